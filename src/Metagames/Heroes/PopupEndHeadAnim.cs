/*
 * Animates a header group of five parts, each of which needs a CanvasGroup. Start records their
 * rest local transforms, and ResetAnim then hides them in offset poses. StartAnim tweens each part
 * back to its recorded pose while fading it in. PopupEnd sets parentSpeed, calls ResetAnim, and
 * later calls StartAnim from its sequence.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

namespace Galtenor.Metagames.Heroes
{
    public class PopupEndHeadAnim : MonoBehaviour
    {
        public RectTransform back;
        public RectTransform arrow;
        public RectTransform left;
        public RectTransform right;
        public RectTransform text;

        /// <summary>
        /// Same snapshot as in the buy popup: SetParam stores a transform's local pose, and
        /// GetParam writes it back.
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

        defaultTransform backDefault;
        defaultTransform rightDefault;
        defaultTransform arrowDefault;
        defaultTransform leftDefault;
        defaultTransform textDefault;

        public Sequence startSequence;
        [HideInInspector] public float parentSpeed = 1;
        public Ease alphaEase = Ease.Linear;
        public Ease elasticEase = Ease.Linear;
        public Ease fadeEase = Ease.Linear;

        private void Start()
        {
            // Taken before ResetAnim alters the parts, so that the rest pose, not the hidden pose,
            // becomes the tween target.
            backDefault.SetParam(back);
            rightDefault.SetParam(right);
            arrowDefault.SetParam(arrow);
            leftDefault.SetParam(left);
            textDefault.SetParam(text);

            ResetAnim();
        }

        public void ResetAnim()
        {
            // Stops a running intro before the parts are put back in their start pose.
            startSequence.Kill();

            CanvasGroup arrowAlpha = arrow.GetComponent<CanvasGroup>();
            CanvasGroup leftAlpha = left.GetComponent<CanvasGroup>();
            CanvasGroup rightAlpha = right.GetComponent<CanvasGroup>();
            CanvasGroup textAlpha = text.GetComponent<CanvasGroup>();
            CanvasGroup backAlpha = back.GetComponent<CanvasGroup>();

            // The side pieces start tilted -30 and +30 degrees about Z, the text lowered, the
            // arrow raised and the back collapsed to zero width, all of them transparent.
            leftAlpha.alpha = 0;
            left.SetLocalRotationEulerZ(-30);

            rightAlpha.alpha = 0;
            right.SetLocalRotationEulerZ(30);

            textAlpha.alpha = 0;
            text.SetLocalPositionY(-22);

            backAlpha.alpha = 0;
            back.localScale = new Vector3(0, 1, 1);

            arrowAlpha.alpha = 0;
            arrow.SetLocalPositionY(33);
        }

        public void StartAnim()
        {
            CanvasGroup rightAlpha = right.GetComponent<CanvasGroup>();
            CanvasGroup textAlpha = text.GetComponent<CanvasGroup>();
            CanvasGroup arrowAlpha = arrow.GetComponent<CanvasGroup>();
            CanvasGroup leftAlpha = left.GetComponent<CanvasGroup>();
            CanvasGroup backAlpha = back.GetComponent<CanvasGroup>();

            startSequence = DOTween.Sequence();
            // With parentSpeed 3 from PopupEnd, back widens over 0.75 s and fades in over about
            // 0.43 s; arrow and text follow at 0.2 s and 0.4 s. From 0.7 s, left and right rotate
            // back over 0.6 s and fade over about 0.33 s, so the sequence ends near 1.3 s.
            // RotateMode.Fast turns each piece the shortest way to its recorded angle.
            startSequence.Append(back.DOScaleX(backDefault.d_scale.x, parentSpeed / 4).SetEase(elasticEase))
                        .Join(backAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Insert(0.2f, arrow.DOLocalMoveY(arrowDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                        .Insert(0.2f, arrowAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Insert(0.4f, text.DOLocalMoveY(textDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                        .Insert(0.4f, textAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Insert(0.7f, left.DOLocalRotate(leftDefault.d_rotation.eulerAngles, parentSpeed / 5, RotateMode.Fast).SetEase(elasticEase))
                        .Insert(0.7f, leftAlpha.DOFade(1, parentSpeed / 9).SetEase(alphaEase))
                        .Insert(0.7f, right.DOLocalRotate(rightDefault.d_rotation.eulerAngles, parentSpeed / 5, RotateMode.Fast).SetEase(elasticEase))
                        .Insert(0.7f, rightAlpha.DOFade(1, parentSpeed / 9).SetEase(alphaEase));
        }
    }
}
