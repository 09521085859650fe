/*
 * Plays a one-sequence DOTween intro for a small panel of five parts: back, arrow, text and two
 * side pieces. Start records their local poses, and ResetAnim hides the parts through their
 * CanvasGroups and offsets them. StartAnim then tweens every part back to its recorded pose. Each
 * referenced RectTransform must carry a CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Galtenor.Metagames.Heroes
{
    public class PrinozaAnim : MonoBehaviour
    {
        public RectTransform back;
        public RectTransform arrow;
        public RectTransform text;
        public RectTransform left;
        public RectTransform right;

        /// <summary>
        /// Snapshot of a transform's local position, rotation and scale; SetParam reads it from the
        /// transform, GetParam writes it back.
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
        private defaultTransform backDefault;
        private defaultTransform arrowDefault;
        private defaultTransform textDefault;
        private defaultTransform leftDefault;
        private defaultTransform rightDefault;

        /// <summary>
        /// Holds the running intro so ResetAnim can stop it.
        /// </summary>
        public Sequence startSequence;

        [HideInInspector]
        public float parentSpeed = 1;
        public Ease alphaEase = Ease.Linear, elasticEase = Ease.Linear, lineEase = Ease.Linear;
        void Start()
        {
            // The snapshots come before ResetAnim so they hold the visible pose, not the hidden
            // one.
            backDefault.SetParam(back);
            arrowDefault.SetParam(arrow);
            textDefault.SetParam(text);
            leftDefault.SetParam(left);
            rightDefault.SetParam(right);
            ResetAnim();
        }

        public void ResetAnim()
        {
            // Stops a running intro so it cannot overwrite the reset values.
            startSequence.Kill();

            CanvasGroup backAlpha = back.GetComponent<CanvasGroup>();
            CanvasGroup arrowAlpha = arrow.GetComponent<CanvasGroup>();
            CanvasGroup textAlpha = text.GetComponent<CanvasGroup>();
            CanvasGroup leftAlpha = left.GetComponent<CanvasGroup>();
            CanvasGroup rightAlpha = right.GetComponent<CanvasGroup>();

            //Status----
            backAlpha.alpha = 0;
            // X scale 0 collapses the back; StartAnim widens it back to the recorded X scale.
            back.localScale = new Vector3(0, 1, 1);

            arrowAlpha.alpha = 0;
            // The arrow starts above its recorded position and drops into place, while the text
            // starts below and rises.
            arrow.SetLocalPositionY(10);


            //ICON--
            leftAlpha.alpha = 0;
            // The left piece starts turned +100 degrees and the right -100 degrees; each rotates
            // back to its recorded rotation.
            left.SetLocalRotationEulerZ(100);

            rightAlpha.alpha = 0;
            right.SetLocalRotationEulerZ(-100);


            //Text-----

            textAlpha.alpha = 0;
            text.SetLocalPositionY(-15);
        }

        public void StartAnim()
        {
            
            CanvasGroup backAlpha = back.GetComponent<CanvasGroup>();
            CanvasGroup arrowAlpha = arrow.GetComponent<CanvasGroup>();
            CanvasGroup textAlpha = text.GetComponent<CanvasGroup>();
            CanvasGroup leftAlpha = left.GetComponent<CanvasGroup>();
            CanvasGroup rightAlpha = right.GetComponent<CanvasGroup>();

            // Offsets are back at 0, arrow 0.2, text 0.4 and side pieces 0.7. With parentSpeed 1
            // the side rotations take 0.2 s, so the intro ends at 0.9 s. With parentSpeed 2
            // durations double but offsets stay, so the back (0.5 s) is still growing when the
            // arrow starts.
            startSequence = DOTween.Sequence();
            startSequence
                .Append(back.DOScaleX(backDefault.d_scale.x, parentSpeed / 4).SetEase(elasticEase))
                .Join(backAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                .Insert(0.2f, arrow.DOLocalMoveY(arrowDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.2f, arrowAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                  .Insert(0.4f, text.DOLocalMoveY(textDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                  .Insert(0.4f, textAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                   .Insert(0.7f, left.DOLocalRotate(leftDefault.d_rotation.eulerAngles, parentSpeed / 5).SetEase(elasticEase))
                   .Insert(0.7f, leftAlpha.DOFade(1, parentSpeed / 9).SetEase(alphaEase))
                    .Insert(0.7f, right.DOLocalRotate(rightDefault.d_rotation.eulerAngles, parentSpeed / 5).SetEase(elasticEase))
                    .Insert(0.7f, rightAlpha.DOFade(1, parentSpeed / 9).SetEase(alphaEase));


        }
    }
}
