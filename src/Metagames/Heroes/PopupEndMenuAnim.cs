/*
 * Animates a row of three buttons and two side pieces, each of which needs a CanvasGroup. Start
 * records their rest transforms, and ResetAnim hides the parts, enlarging the buttons and tilting
 * the sides. StartAnim shrinks the buttons back to size and rotates the sides into place while
 * fading everything in. PopupEnd sets parentSpeed and calls ResetAnim and then StartAnim.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

namespace Galtenor.Metagames.Heroes
{
    public class PopupEndMenuAnim : MonoBehaviour
    {
        public RectTransform replay;
        public RectTransform prinoza;
        public RectTransform left;
        public RectTransform right;
        public RectTransform next;

        /// <summary>
        /// Snapshot of one transform's local position, rotation and scale: SetParam captures the
        /// values, and GetParam restores them.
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

        defaultTransform replayDefault;
        defaultTransform rightDefault;
        defaultTransform prinozaDefault;
        defaultTransform leftDefault;
        defaultTransform nextDefault;

        public Sequence startSequence;
        [HideInInspector] public float parentSpeed = 1;
        public Ease alphaEase = Ease.Linear;
        public Ease elasticEase = Ease.Linear;
        public Ease fadeEase = Ease.Linear;

        private void Start()
        {
            // Recorded before ResetAnim enlarges and tilts the parts; otherwise StartAnim would
            // tween them to their hidden pose.
            replayDefault.SetParam(replay);
            rightDefault.SetParam(right);
            prinozaDefault.SetParam(prinoza);
            leftDefault.SetParam(left);
            nextDefault.SetParam(next);

            ResetAnim();
        }

        public void ResetAnim()
        {
            // Stops a running intro so that it cannot overwrite the start values set below.
            startSequence.Kill();

            CanvasGroup prinozaAlpha = prinoza.GetComponent<CanvasGroup>();
            CanvasGroup leftAlpha = left.GetComponent<CanvasGroup>();
            CanvasGroup rightAlpha = right.GetComponent<CanvasGroup>();
            CanvasGroup replayAlpha = replay.GetComponent<CanvasGroup>();
            CanvasGroup nextAlpha = next.GetComponent<CanvasGroup>();

            // The side pieces start transparent and tilted -30 and +30 degrees about Z.
            leftAlpha.alpha = 0;
            left.SetLocalRotationEulerZ(-30);

            rightAlpha.alpha = 0;
            right.SetLocalRotationEulerZ(30);

            // The buttons start at 1.4 times size, so StartAnim's DOScale to the recorded scale
            // shrinks them into place as they fade in.
            replayAlpha.alpha = 0;
            replay.SetLocalScale(1.4f);

            prinozaAlpha.alpha = 0;
            prinoza.SetLocalScale(1.4f);

            nextAlpha.alpha = 0;
            next.SetLocalScale(1.4f);
        }

        /// <summary>
        /// Intro. The button offsets step by 0.2 s in the order replay, prinoza, next. The side
        /// pieces follow at 0.6 s.
        /// </summary>
        public void StartAnim()
        {
            CanvasGroup rightAlpha = right.GetComponent<CanvasGroup>();
            CanvasGroup prinozaAlpha = prinoza.GetComponent<CanvasGroup>();
            CanvasGroup leftAlpha = left.GetComponent<CanvasGroup>();
            CanvasGroup replayAlpha = replay.GetComponent<CanvasGroup>();
            CanvasGroup nextAlpha = next.GetComponent<CanvasGroup>();

            // With parentSpeed 3, each button scales over 0.75 s and fades over about 0.43 s. The
            // side pieces start at 0.6 s, rotate over 0.6 s and fade over about 0.33 s, so the
            // sequence ends at about 1.2 s, slightly after next's scale ends at 0.4 + 0.75 = 1.15
            // s.
            startSequence = DOTween.Sequence();
            startSequence.Append(replay.DOScale(replayDefault.d_scale, parentSpeed / 4).SetEase(elasticEase))
                        .Join(replayAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Insert(0.2f, prinoza.DOScale(prinozaDefault.d_scale, parentSpeed / 4).SetEase(elasticEase))
                        .Insert(0.2f, prinozaAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Insert(0.4f, next.DOScale(nextDefault.d_scale, parentSpeed / 4).SetEase(elasticEase))
                        .Insert(0.4f, nextAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Insert(0.6f, left.DOLocalRotate(leftDefault.d_rotation.eulerAngles, parentSpeed / 5, RotateMode.Fast).SetEase(elasticEase))
                        .Insert(0.6f, leftAlpha.DOFade(1, parentSpeed / 9).SetEase(alphaEase))
                        .Insert(0.6f, right.DOLocalRotate(rightDefault.d_rotation.eulerAngles, parentSpeed / 5, RotateMode.Fast).SetEase(elasticEase))
                        .Insert(0.6f, rightAlpha.DOFade(1, parentSpeed / 9).SetEase(alphaEase));
        }
    }
}
