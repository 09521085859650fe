/*
 * Animates a two-group panel in. Start records the laid-out local pose of nine RectTransforms, and
 * ResetAnim hides them and moves them to offset start poses. StartAnim only builds a short outer
 * sequence whose two callbacks, both at time 0, create a status-group sequence (back, shadow,
 * score icon and text, top, down) and a money-group sequence when it plays. Each group fades its
 * elements in while tweening them back to their recorded poses. Start must run before StartAnim,
 * and every element needs a CanvasGroup.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Heroes
{
    public class ScoreAnim : MonoBehaviour
    {
        public RectTransform back;
        public RectTransform top;
        public RectTransform down;
        public RectTransform shadow;
        public RectTransform iconScore;
        public RectTransform textScore;
        public RectTransform backMoney;
        public RectTransform iconMoney;
        public RectTransform textMoney;
        
        /// <summary>
        /// These are mutable struct fields, so SetParam called on them in Start stores into the
        /// field itself.
        /// </summary>
        private defaultTransform backDefault;
        private defaultTransform iconScoreDefault;
        private defaultTransform iconMoneyDefault;
        private defaultTransform shadowDefault;
        private defaultTransform backMoneyDefault;
        private defaultTransform textMoneyDefault;
        private defaultTransform textScoreDefault;
        private defaultTransform topDefault;
        private defaultTransform downDefault;

        /// <summary>
        /// Every tween duration is derived from this value, so raising it slows each tween, while
        /// the Insert start times stay fixed in seconds.
        /// </summary>
        [HideInInspector]
        public float parentSpeed = 1;

        public Ease alphaEase = Ease.Linear;
        public Ease elasticEase = Ease.Linear;
        public Ease lineEase = Ease.Linear;
        /// <summary>
        /// Ends up pointing at whichever group sequence was created last, since both callbacks
        /// overwrite it. After that, the outer sequence from StartAnim is no longer held here.
        /// </summary>
        public Sequence startSequence;
        /// <summary>
        /// Keeps the status group's sequence reachable independently of startSequence.
        /// </summary>
        private Sequence statusSequence;

        private void Start()
        {
            backDefault.SetParam(back);
            iconScoreDefault.SetParam(iconScore);
            iconMoneyDefault.SetParam(iconMoney);
            shadowDefault.SetParam(shadow);
            backMoneyDefault.SetParam(backMoney);
            textMoneyDefault.SetParam(textMoney);
            textScoreDefault.SetParam(textScore);
            topDefault.SetParam(top);
            downDefault.SetParam(down);
            // Capturing must precede the reset, or the hidden start pose would become the target.
            ResetAnim();
        }
        public void ResetAnim()
        {
            // The field is reassigned in StatusAnim and MoneyAnim; the status group's sequence is
            // also kept in statusSequence, so both are killed here.
            startSequence.Kill();
            statusSequence.Kill();

            var backCanvas = back.GetComponent<CanvasGroup>();
            var topCanvas = top.GetComponent<CanvasGroup>();
            var downCanvas = down.GetComponent<CanvasGroup>();
            var shadowCanvas = shadow.GetComponent<CanvasGroup>();
            var iconScoreCanvas = iconScore.GetComponent<CanvasGroup>();
            var textScoreCanvas = textScore.GetComponent<CanvasGroup>();
            var backMoneyCanvas = backMoney.GetComponent<CanvasGroup>();
            var iconMoneyCanvas = iconMoney.GetComponent<CanvasGroup>();
            var textMoneyCanvas = textMoney.GetComponent<CanvasGroup>();

            backCanvas.alpha = 0;
            // Back and shadow start at 40% of their width and grow horizontally back to the
            // recorded X scale.
            back.localScale = new Vector3(0.4f,1,1);
            shadowCanvas.alpha = 0;
            shadow.localScale = new Vector3(0.4f,1,1);

            iconScoreCanvas.alpha = 0;
            iconScore.SetLocalScale(1.6f);
            textScoreCanvas.alpha = 0;
            textScore.SetLocalPositionY(-10);
            iconMoneyCanvas.alpha = 0;
            iconMoney.SetLocalScale(1.6f);
            backMoneyCanvas.alpha = 0;
            // The money background starts with zero height and grows vertically in MoneyAnim.
            backMoney.localScale = new Vector3(1,0,1);
            textMoneyCanvas.alpha = 0;
            textMoney.SetLocalPositionY(-47);

            topCanvas.alpha = 0;
            // Top and down start at half size, tilted 50 degrees in opposite directions;
            // StatusAnim restores scale and rotation together.
            top.SetLocalRotationEulerZ(-50);
            top.SetLocalScale(0.5f);
            downCanvas.alpha = 0;
            down.SetLocalRotationEulerZ(50);
            down.SetLocalScale(0.5f);
        }
        public void StartAnim()
        {
            //控制顺序
            startSequence = DOTween.Sequence();
            // Both callbacks sit at time 0, so the two groups start together and run in parallel
            // rather than one after the other.
            startSequence.AppendCallback(StatusAnim).InsertCallback(0,MoneyAnim);
        }

        private void MoneyAnim()
        {
            var backMoneyCanvas = backMoney.GetComponent<CanvasGroup>();
            var iconMoneyCanvas = iconMoney.GetComponent<CanvasGroup>();
            var textMoneyCanvas = textMoney.GetComponent<CanvasGroup>();

            // Overwrites startSequence, replacing the reference to the outer sequence that invoked
            // this callback.
            startSequence = DOTween.Sequence();
            // With parentSpeed 1, the background grows over 0.25 s and fades over about 0.14 s
            // from time 0. The icon shrinks from 1.6 to its recorded scale starting at 0.4 s, and
            // the text moves from Y -47 starting at 0.5 s, so the group ends at 0.75 s.
            startSequence.Append(backMoney.DOScaleY(backMoneyDefault.d_scale.y, parentSpeed/4).SetEase(elasticEase))
            .Insert(0,backMoneyCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase))
            .Insert(0.4f,iconMoney.DOScale(iconMoneyDefault.d_scale,parentSpeed/4).SetEase(elasticEase))
            .Insert(0.4f,iconMoneyCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase))
            .Insert(0.5f,textMoney.DOLocalMoveY(textMoneyDefault.d_position.y,parentSpeed/4).SetEase(elasticEase))
            .Insert(0.5f,textMoneyCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase));
        }   
        private void StatusAnim()
        {
            var backCanvas = back.GetComponent<CanvasGroup>();
            var topCanvas = top.GetComponent<CanvasGroup>();
            var downCanvas = down.GetComponent<CanvasGroup>();
            var shadowCanvas = shadow.GetComponent<CanvasGroup>();
            var iconScoreCanvas = iconScore.GetComponent<CanvasGroup>();
            var textScoreCanvas = textScore.GetComponent<CanvasGroup>();

            // Stored in both fields so ResetAnim can still reach this sequence after MoneyAnim has
            // replaced startSequence.
            startSequence = statusSequence = DOTween.Sequence();
            // Insert positions are absolute, so the call order does not matter. At parentSpeed 1,
            // back and shadow start at 0, the score icon at 0.5 s, top at 0.6 s, the text at 0.7 s
            // and down at 0.8 s. Down's 0.25 s scale ends the group at 1.05 s, later than the
            // money group's 0.75 s.
            startSequence.Append(back.DOScaleX(backDefault.d_scale.x, parentSpeed/4).SetEase(elasticEase))
            .Insert(0,backCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase))
            .Insert(0,shadow.DOScaleX(shadowDefault.d_scale.x, parentSpeed/4).SetEase(elasticEase))
            .Insert(0,shadowCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase))
            .Insert(0.5f,iconScore.DOScale(iconScoreDefault.d_scale,parentSpeed/4).SetEase(elasticEase))
            .Insert(0.5f,iconScoreCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase))
            .Insert(0.7f,textScore.DOLocalMoveY(textScoreDefault.d_position.y,parentSpeed/4).SetEase(elasticEase))
            .Insert(0.7f,textScoreCanvas.DOFade(1,parentSpeed/7).SetEase(alphaEase))
            .Insert(0.6f,top.DOScale(topDefault.d_scale,parentSpeed/4).SetEase(elasticEase))
            .Insert(0.6f,top.DOLocalRotate(topDefault.d_rotation.eulerAngles,parentSpeed/5).SetEase(elasticEase))
            .Insert(0.6f,topCanvas.DOFade(1,parentSpeed/9).SetEase(alphaEase))
            .Insert(0.8f,down.DOScale(downDefault.d_scale,parentSpeed/4).SetEase(elasticEase))
            .Insert(0.8f,down.DOLocalRotate(downDefault.d_rotation.eulerAngles,parentSpeed/5).SetEase(elasticEase))
            .Insert(0.8f,downCanvas.DOFade(1,parentSpeed/9).SetEase(alphaEase));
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
