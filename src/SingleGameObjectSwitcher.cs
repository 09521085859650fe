/*
 * On each click of the required SimpleButton, flips gameObj between active and inactive; with no
 * target set it toggles its own object.
 */
using Galtenor.UI;
using UnityEngine;

[RequireComponent(typeof(SimpleButton))]
public class SingleGameObjectSwitcher : MonoBehaviour
{
    public GameObject gameObj;

    void Start()
    {
        if (gameObj == null)
        {
            gameObj = gameObject;
        }

        GetComponent<SimpleButton>().Click += Switch;
    }

    void Switch(SimpleButton btn)
    {
        gameObj.SetActive(!gameObj.activeSelf);
    }
}
