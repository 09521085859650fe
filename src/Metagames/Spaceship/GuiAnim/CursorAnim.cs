/*
 * Animates the cursor shape in. ResetAnim stops any running sequence, makes the material fully
 * transparent and turns the shape to -90 degrees on Z. StartAnim then builds a DOTween sequence
 * that fades the shape in and rotates it to 0.
 */
using UnityEngine;
using DG.Tweening;

namespace Galtenor.Metagames.Spaceship.GuiAnim
{
    public class CursorAnim : MonoBehaviour
    {
        public Transform cursorShape;
        [HideInInspector]
        public float parentSpeed = 1;
        public Ease alphaEase = Ease.Linear;
        public Ease lineEase = Ease.Linear;
        public Sequence startSequence;

        void Start()
        {
            ResetAnim();
        }

        private void ResetAnim()
        {
            startSequence.Kill();
            Material material = cursorShape.GetComponent<Renderer>().material;
            Color c = material.color;
            c.a = 0;
            material.color = c;
            cursorShape.SetLocalRotationEulerZ(-90);
        }

        public void StartAnim()
        {
            if (!enabled)
                return;
            ResetAnim();
            Material mat = cursorShape.GetComponent<Renderer>().material;
            startSequence = DOTween.Sequence();
            // Both tweens start at time 0; with parentSpeed 3, the fade takes 0.75 s and the
            // rotation 1.5 s.
            startSequence
                .Append(mat.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(0, cursorShape.DOLocalRotate(new Vector3(0, 0, 0), parentSpeed / 2, RotateMode.Fast).SetEase(lineEase));
        }
    }
}
