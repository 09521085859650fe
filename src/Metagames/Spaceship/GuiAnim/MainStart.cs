/*
 * Holds inspector settings for appearing panels: six rect transforms, four delays, eight paired
 * parameters, three eases and three speeds, plus two game objects and a main moving rect. Start,
 * ResetParams and StartAnim have empty bodies, so at run time the component tweens nothing.
 */
using UnityEngine;
using DG.Tweening;

namespace Galtenor.Metagames.Spaceship.GuiAnim
{
    public class MainStart : MonoBehaviour
    {
        #region Панели появления
        public RectTransform tr0; public RectTransform tr1; public RectTransform tr2; public RectTransform tr3; public RectTransform tr4; public RectTransform tr5;
        public float dly0 = 0; public float dly1 = 0; public float dly2 = 0; public float dly3 = 0;
        public float param1a = 0; public float param1b = 0; public float param2a = 0; public float param2b = 0;
        public float param3a = 0; public float param3b = 0; public float param4a = 0; public float param4b = 0;
        public Ease twn0 = Ease.Linear;
        public Ease twn1 = Ease.Linear;
        public Ease twn2 = Ease.Linear;
        public float spd0 = 1;
        public float spd1 = 1;
        public float spd2 = 1;

        public GameObject go0;
        public GameObject go1;
        public RectTransform moveRectMain;

        public void Start()
        {

        }

        public void ResetParams()
        {

        }

        public void StartAnim()
        {

        }
        #endregion
    }
}
