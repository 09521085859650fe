/*
 * Plays an entrance animation for a user panel made of a text backing, a text, a bar with a fill
 * line, and the panel itself. Start records each piece's local pose and calls ResetAnim. ResetAnim
 * hides the groups, offsets the backing and the bar in Z, halves the text's scale, empties the
 * fill and tips the panel 90 degrees about X. StartAnim resets, then tweens everything back in one
 * DOTween sequence timed by parentSpeed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Spaceship.GuiAnim
{
    public class PanelUser : MonoBehaviour
    {
        public RectTransform textBack;
        public RectTransform text;
        public RectTransform bar;
        public RectTransform self;
        public Image barLine;

        public struct defaultTransform
        {
            public Vector3 d_position;
            public Quaternion d_rotation;
            public Vector3 d_scale;
            public void SetParam(Transform parent)
            {
                this.d_position = parent.localPosition;
                this.d_rotation = parent.localRotation;
                this.d_scale = parent.localScale;
            }
            public void GetParam(Transform parent)
            {
                parent.localPosition = this.d_position;
                parent.localRotation = this.d_rotation;
                parent.localScale = this.d_scale;
            }
        }
        /// <summary>
        /// These stay zero until Start records them, and StartAnim tweens toward them, so StartAnim
        /// must run after Start.
        /// </summary>
        defaultTransform textDefault;
        defaultTransform textBackDefault;
        defaultTransform barDefault;
        defaultTransform selfDefault;

        [HideInInspector]
        public float parentSpeed = 1f;

        public Ease alphaEase = Ease.Linear;
        public Ease elasticEase = Ease.Linear;
        public Ease lineEase = Ease.Linear;

        void Start()
        {
            textDefault.SetParam(text);
            textBackDefault.SetParam(textBack);
            barDefault.SetParam(bar);
            selfDefault.SetParam(self);

            ResetAnim();
        }
        void ResetAnim()
        {
            // Stops a previous intro so it can't keep writing over the hidden state set below.
            startSequence.Kill();
            var textBackGroup = textBack.GetComponent<CanvasGroup>();
            var textGroup = text.GetComponent<CanvasGroup>();
            var barGroup = bar.GetComponent<CanvasGroup>();

            textBackGroup.alpha = 0;
            textBack.SetLocalPositionZ(30);
            textGroup.alpha = 0;
            text.SetLocalScale(0.5f);
            barGroup.alpha = 0;
            bar.SetLocalPositionZ(15);
            barLine.SetFillAmount(0);
            self.SetLocalRotationEulerX(90);
        }

        public Sequence startSequence;
        public void StartAnim()
        {
            ResetAnim();
            var textBackGroup = textBack.GetComponent<CanvasGroup>();
            var textGroup = text.GetComponent<CanvasGroup>();
            var barGroup = bar.GetComponent<CanvasGroup>();

            // With parentSpeed 1, the backing moves over 0.5 s. The text fades and scales, and the
            // panel rotates upright, from about 0.167. The bar enters at 0.2 over 0.5 s. The fill
            // runs from about 0.333 to about 0.833, where the sequence ends.
            startSequence = DOTween.Sequence()
                .Append(textBack.DOLocalMove(textBackDefault.d_position, parentSpeed / 2).SetEase(elasticEase))
                .Insert(parentSpeed / 8, textBackGroup.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 6, textGroup.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 6, text.DOScale(textDefault.d_scale, parentSpeed / 6).SetEase(lineEase))
                .Insert(parentSpeed / 6, self.DOLocalRotate(selfDefault.d_rotation.eulerAngles, parentSpeed / 3, RotateMode.Fast).SetEase(lineEase))
                .Insert(parentSpeed / 5, barGroup.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 5, bar.DOLocalMove(barDefault.d_position, parentSpeed / 2).SetEase(elasticEase))
                .Insert(parentSpeed / 3, barLine.DOFillAmount(1, parentSpeed / 2).SetEase(lineEase));
        }
    }
}
