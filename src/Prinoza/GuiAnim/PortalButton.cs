/*
 * Plays hover animations for a button built from three icon layers and three text layers, using
 * DOTween sequences. Start records each layer's local transform and then squeezes and hides the
 * text layers. Hover grows the icon layers and unfolds and fades in the text layers, each starting
 * slightly later than the one before. Normal shrinks and fades everything back to the recorded
 * scales. Each new sequence replaces the one stored in startSequence after that one is killed, so
 * two sequences never drive the same layers. textBack, textShape and text each need a CanvasGroup.
 */
using UnityEngine;
using DG.Tweening;

namespace Galtenor.Prinoza.GuiAnim
{
    public class PortalButton : MonoBehaviour
    {
        public RectTransform iconBack, iconShape, icon, textBack, textShape, text;
        private defaultTransform iconBackDefault, iconShapeDefault, iconDefault, textBackDefault, textShapeDefault, textDefault;
        public Sequence startSequence;

        //sequence parametres
        public float parentSpeed = 1;
        public Ease alphaEase = Ease.Linear, elasticEase = Ease.Linear, lineEase = Ease.Linear;

        /// <summary>
        /// Snapshot of a transform's local position, rotation and scale. SetParam stores the values
        /// and GetParam writes them back. Because the fields below are structs held directly in
        /// fields, SetParam on them updates the stored copy in place.
        /// </summary>
        public struct defaultTransform
        {
            public Vector3 d_position;
            public Quaternion d_rotation;
            public Vector3 d_scale;

            public void SetParam(Transform parent)
            {
                d_position = parent.localPosition;
                d_rotation = parent.localRotation;
                d_scale = parent.localScale;
            }

            public void GetParam(Transform parent)
            {
                parent.localPosition = d_position;
                parent.localRotation = d_rotation;
                parent.localScale = d_scale;
            }
        }

        void Start()
        {
            iconBackDefault.SetParam(iconBack);
            iconShapeDefault.SetParam(iconShape);
            iconDefault.SetParam(icon);
            textBackDefault.SetParam(textBack);
            textShapeDefault.SetParam(textShape);
            textDefault.SetParam(text);
            // Runs after the defaults are recorded, so the snapshots hold the authored scales and
            // not the squeezed ones set by ResetAnim.
            ResetAnim();
        }

        private void ResetAnim()
        {
            startSequence.Kill();

            var tBackCanvas = textBack.GetComponent<CanvasGroup>();
            var tShapeCanvas = textShape.GetComponent<CanvasGroup>();
            var tCanvas = text.GetComponent<CanvasGroup>();

            tBackCanvas.alpha = 0;
            tShapeCanvas.alpha = 0;
            tCanvas.alpha = 0;

            // Text backgrounds start at 40% width and the text at 120% size, so Hover's scale to 1
            // reads as an unfold and a settle.
            textBack.localScale = new Vector3(0.4f, 1f, 1f);
            textShape.localScale = new Vector3(0.4f, 1f, 1f);
            text.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        }

        public void Hover()
        {
            // Hover always replays from the collapsed start, even if the previous animation was
            // only partly done.
            ResetAnim();

            var tBackCanvas = textBack.GetComponent<CanvasGroup>();
            var tShapeCanvas = textShape.GetComponent<CanvasGroup>();
            var tCanvas = text.GetComponent<CanvasGroup>();

            startSequence = DOTween.Sequence();


            // Worked timing with parentSpeed 1: icon grows to 1.05 over 1s from 0s, iconShape to
            // 1.1 from 0.05s, and iconBack to 1.15 from 0.1s. The text layers scale over 0.33s and
            // fade over 0.25s, starting at 0.17s, 0.23s and 0.3s.
            startSequence
            .Append(icon.DOScale(1.05f, parentSpeed).SetEase(elasticEase))
            .Insert(0.05f, iconShape.DOScale(1.1f, parentSpeed).SetEase(elasticEase))
            .Insert(0.1f, iconBack.DOScale(1.15f, parentSpeed).SetEase(elasticEase))
            .Insert(0.17f, textBack.DOScale(1f, parentSpeed / 3).SetEase(lineEase))
            .Insert(0.23f, textShape.DOScale(1f, parentSpeed / 3f).SetEase(lineEase))
            .Insert(0.3f, text.DOScale(1f, parentSpeed / 3f).SetEase(lineEase))
            .Insert(0.17f, tBackCanvas.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
            .Insert(0.23f, tShapeCanvas.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
            .Insert(0.3f, tCanvas.DOFade(1, parentSpeed / 4).SetEase(alphaEase));
        }

        public void Normal()
        {
            // There is no ResetAnim here, so the tweens start from wherever Hover left the layers.
            startSequence.Kill();

            var tBackCanvas = textBack.GetComponent<CanvasGroup>();
            var tShapeCanvas = textShape.GetComponent<CanvasGroup>();
            var tCanvas = text.GetComponent<CanvasGroup>();

            startSequence = DOTween.Sequence();

            // The text layers shrink and fade together over parentSpeed/4 back to the recorded
            // scales, not to the squeezed values. iconBack starts at 0s, and iconShape and icon
            // start at 0.1s, over parentSpeed.
            startSequence
            .Append(textBack.DOScale(textBackDefault.d_scale, parentSpeed / 4).SetEase(lineEase))
            .Insert(0f, textShape.DOScale(textShapeDefault.d_scale, parentSpeed / 4f).SetEase(lineEase))
            .Insert(0f, text.DOScale(textDefault.d_scale, parentSpeed / 4f).SetEase(lineEase))
            .Insert(0f, tBackCanvas.DOFade(0, parentSpeed / 4).SetEase(alphaEase))
            .Insert(0f, tShapeCanvas.DOFade(0, parentSpeed / 4).SetEase(alphaEase))
            .Insert(0f, tCanvas.DOFade(0, parentSpeed / 4).SetEase(alphaEase))
            .Insert(0f, iconBack.DOScale(iconBackDefault.d_scale, parentSpeed).SetEase(elasticEase))
            .Insert(0.1f, iconShape.DOScale(iconShapeDefault.d_scale, parentSpeed).SetEase(elasticEase))
            .Insert(0.1f, icon.DOScale(iconDefault.d_scale, parentSpeed).SetEase(elasticEase));
        }

    }
}
