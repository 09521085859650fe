/*
 * Holds a render scale, 1 by default, as a public component field.
 */
using UnityEngine;

public class VrScaleSetter : MonoBehaviour
{
    public float vrRenderScale = 1f;

}
