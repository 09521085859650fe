/*
 * Plays an entry animation for a popup made of a background, a text, a bar with a fill line, and
 * the popup root. Start records each part's local transform as its resting pose, then hides the
 * parts. StartAnim hides them again and builds one DOTween sequence that fades, moves, scales,
 * rotates and fills each part back to its recorded pose. StartAnim relies on Start having run
 * first, because every tween target comes from the recorded structs.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Galtenor.Metagames.Spaceship.GuiAnim
{
    public class PopupAnim : MonoBehaviour
    {
        public RectTransform textBack;
        public RectTransform text;
        public RectTransform bar;
        public RectTransform self;
        public Image barLine;

        /// <summary>
        /// Holds one transform's local position, rotation and scale. SetParam copies these from the
        /// given transform, and GetParam writes them back onto it.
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

        /// <summary>
        /// Resting poses captured in Start. Until Start runs they hold default struct values, so an
        /// earlier StartAnim would tween toward zero position and scale.
        /// </summary>
        defaultTransform textDefault;
        defaultTransform textBackDefault;
        defaultTransform barDefault;
        defaultTransform selfDefault;

        /// <summary>
        /// Time scale for the whole sequence: every duration and start offset in StartAnim is a
        /// multiple of it.
        /// </summary>
        [HideInInspector]
        public float parentSpeed = 1f;

        public Ease alphaEase = Ease.Linear;
        public Ease elasticEase = Ease.Linear;
        public Ease lineEase = Ease.Linear;

        public Sequence startSequence;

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
            // Kills any running entry sequence first, so its tweens stop writing to the properties
            // reset below.
            startSequence.Kill();

            var textBackCG = textBack.GetComponent<CanvasGroup>();
            var textCG = text.GetComponent<CanvasGroup>();
            var barCG = bar.GetComponent<CanvasGroup>();

            textBackCG.alpha = 0f;
            textBack.SetLocalPositionZ(30f);

            textCG.alpha = 0f;
            text.SetLocalScale(0.5f);

            barCG.alpha = 0f;
            bar.SetLocalPositionZ(15f);

            barLine.SetFillAmount(0f);

            // Tips the root 90 degrees about X so that the rotate tween can swing it back to the
            // recorded rotation.
            self.SetLocalRotationEulerX(90f);
        }

        public void StartAnim()
        {
            ResetAnim();

            var textBackCG = textBack.GetComponent<CanvasGroup>();
            var textCG = text.GetComponent<CanvasGroup>();
            var barCG = bar.GetComponent<CanvasGroup>();

            // With parentSpeed 1, the parts start in a stagger. The background moves from 0 to 0.5
            // s and fades in from 0.125 s. The text fades and scales from about 0.167 s, and the
            // root rotates from 0.167 to 0.5 s. The bar fades and moves from 0.2 s. The line fills
            // from 0.333 to 0.833 s, which is the end of the sequence.
            startSequence = DOTween.Sequence()
                .Append(textBack.DOLocalMove(textBackDefault.d_position, parentSpeed * 0.5f, false).SetEase(elasticEase))
                .Insert(parentSpeed * 0.125f, textBackCG.DOFade(1f, parentSpeed * 0.25f).SetEase(alphaEase))
                .Insert(parentSpeed / 6f, textCG.DOFade(1f, parentSpeed * 0.25f).SetEase(alphaEase))
                .Insert(parentSpeed / 6f, text.DOScale(textDefault.d_scale, parentSpeed / 6f).SetEase(lineEase))
                .Insert(parentSpeed / 6f, self.DOLocalRotate(selfDefault.d_rotation.eulerAngles, parentSpeed / 3f).SetEase(lineEase))
                .Insert(parentSpeed * 0.2f, barCG.DOFade(1f, parentSpeed * 0.25f).SetEase(alphaEase))
                .Insert(parentSpeed * 0.2f, bar.DOLocalMove(barDefault.d_position, parentSpeed * 0.5f, false).SetEase(elasticEase))
                .Insert(parentSpeed / 3f, barLine.DOFillAmount(1f, parentSpeed * 0.5f).SetEase(lineEase));
        }
    }
}
