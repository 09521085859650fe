/*
 * Plays a popup's entrance animation. Start records each element's laid-out local position,
 * rotation and scale. ResetAnim then hides every element and moves it to an offset start pose, and
 * StartAnim builds a DOTween sequence that fades each element in while tweening it back to its
 * recorded pose. Start must have run before StartAnim, because the recorded poses are the tween
 * targets. Each of the six RectTransforms needs a CanvasGroup, since both methods read and write
 * its alpha.
 */
using DG.Tweening;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
    public class PopupEndScoreAnim : MonoBehaviour
    {
        public RectTransform back;
        public RectTransform button;
        public RectTransform left;
        public RectTransform right;
        public RectTransform score;
        public RectTransform money;
        
        /// <summary>
        /// These poses are captured in Start. They are mutable struct fields, so SetParam called on
        /// them writes into the field itself, not into a copy.
        /// </summary>
        private defaultTransform backDefault;
        private defaultTransform rightDefault;
        private defaultTransform buttonDefault;
        private defaultTransform leftDefault;
        private defaultTransform scoreDefault;
        private defaultTransform moneyDefault;

        /// <summary>
        /// Every tween duration is derived from this value, so raising it slows each tween, while
        /// the Insert start times stay fixed in seconds.
        /// </summary>
        [HideInInspector]
        public float parentSpeed = 1;

        public Ease alphaEase = Ease.Linear;
        public Ease elasticEase = Ease.Linear;
        public Ease fadeEase = Ease.Linear;
        /// <summary>
        /// Holds the sequence built by StartAnim so ResetAnim can stop it before snapping the
        /// elements back.
        /// </summary>
        public Sequence startSequence;

        private void Start()
        {
            backDefault.SetParam(back);
            rightDefault.SetParam(right);
            buttonDefault.SetParam(button);
            leftDefault.SetParam(left);
            scoreDefault.SetParam(score);
            moneyDefault.SetParam(money);
            // The capture must come first; resetting before it would record the hidden, offset
            // pose as the target.
            ResetAnim();
        }
        public void ResetAnim()
        {
            // Killing first stops a still-running sequence from moving elements away from the
            // reset pose.
            startSequence.Kill();

            var buttonCanvas = button.GetComponent<CanvasGroup>();
            var leftCanvas = left.GetComponent<CanvasGroup>();
            var rightCanvas = right.GetComponent<CanvasGroup>();
            var scoreCanvas = score.GetComponent<CanvasGroup>();
            var backCanvas = back.GetComponent<CanvasGroup>();
            var moneyCanvas = money.GetComponent<CanvasGroup>();

            // Left and right start tilted 50 degrees in opposite directions and rotate back to
            // their recorded angles.
            leftCanvas.alpha = 0;
            left.SetLocalRotationEulerZ(50);
            rightCanvas.alpha = 0;
            right.SetLocalRotationEulerZ(-50);
            scoreCanvas.alpha = 0;
            score.SetLocalPositionY(39);
            moneyCanvas.alpha = 0;
            money.SetLocalPositionY(0);
            backCanvas.alpha = 0;
            // Only X is zeroed, so the back panel grows horizontally out of zero width.
            back.localScale = new Vector3(0,1,1);
            buttonCanvas.alpha = 0;
            button.SetLocalScale(1.4f);
        }
        public void StartAnim()
        {
            var rightCanvas = right.GetComponent<CanvasGroup>();
            var scoreCanvas = score.GetComponent<CanvasGroup>();
            var buttonCanvas = button.GetComponent<CanvasGroup>();
            var leftCanvas = left.GetComponent<CanvasGroup>();
            var backCanvas = back.GetComponent<CanvasGroup>();
            var moneyCanvas = money.GetComponent<CanvasGroup>();

            //控制顺序
            startSequence = DOTween.Sequence();
            // With parentSpeed 1, the back scales over 0.25 s and fades over about 0.14 s from
            // time 0. Score starts at 0.3 s, money at 0.5 s and the button at 0.7 s. Left and
            // right start at 0.8 s with 0.2 s rotations, so the sequence ends at 1.0 s. With
            // parentSpeed 2, the stagger is unchanged but the last rotation ends at 1.2 s.
            startSequence.Append(back.DOScaleX(backDefault.d_scale.x, parentSpeed/4).SetEase(elasticEase))
            .Join(backCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase))
            .Insert(0.3f,score.DOLocalMoveY(scoreDefault.d_position.y,parentSpeed/4).SetEase(elasticEase))
            .Insert(0.3f,scoreCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase))
            .Insert(0.5f,money.DOLocalMoveY(moneyDefault.d_position.y,parentSpeed/4).SetEase(elasticEase))
            .Insert(0.5f,moneyCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase))
            .Insert(0.7f,button.DOScale(buttonDefault.d_scale,parentSpeed/4).SetEase(elasticEase))
            .Insert(0.7f,buttonCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase))
            .Insert(0.8f,left.DOLocalRotate(leftDefault.d_rotation.eulerAngles,parentSpeed/5).SetEase(elasticEase))
            .Insert(0.8f,leftCanvas.DOFade(1,parentSpeed/9).SetEase(alphaEase))
            .Insert(0.8f,right.DOLocalRotate(rightDefault.d_rotation.eulerAngles,parentSpeed/5).SetEase(elasticEase))
            .Insert(0.8f,rightCanvas.DOFade(1,parentSpeed/9).SetEase(alphaEase));
        }

        /// <summary>
        /// A snapshot of a transform's local position, rotation and scale; SetParam reads it from a
        /// transform and GetParam writes it back.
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
    }

}
