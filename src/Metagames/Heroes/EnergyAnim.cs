/*
 * Plays a staged intro for an energy status widget with DOTween. Start records each part's local
 * pose, then ResetAnim hides every part through its CanvasGroup and pushes it away from that pose;
 * StartAnim later tweens the parts back to the recorded pose. The status stage (backs, icons,
 * bars, number) and the text stage (panel, text, side pieces) each build their own sequence. Each
 * stage's sequence is stored both in its own field and in startSequence, so ResetAnim can stop
 * whatever is running. Every referenced RectTransform must carry a CanvasGroup, because each alpha
 * is reached through GetComponent.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Galtenor.Metagames.Heroes
{
    public class EnergyAnim : MonoBehaviour
    {
        public RectTransform back;
        public RectTransform iconBack;
        public RectTransform iconFront;
        public RectTransform bar;
        public RectTransform backBar;
        public RectTransform textPanel;
        public RectTransform text;
        public RectTransform left;
        public RectTransform right;
        public RectTransform number;

        /// <summary>
        /// Snapshot of a transform's local position, rotation and scale; SetParam copies from the
        /// transform into the struct, GetParam writes it back.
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
        /// One snapshot per animated part, filled in Start; the stage tweens use these as their end
        /// values.
        /// </summary>
        private defaultTransform backDefault;
        private defaultTransform iconBackDefault;
        private defaultTransform iconFrontDefault;
        private defaultTransform barDefault;
        private defaultTransform backBarDefault;
        private defaultTransform textPanelDefault;
        private defaultTransform textDefault;
        private defaultTransform leftDefault;
        private defaultTransform rightDefault;
        private defaultTransform numberDefault;

        /// <summary>
        /// Points at whichever sequence was built last: first the outer sequence, then the status
        /// stage, then the text stage once its callback fires at 0.5 s.
        /// </summary>
        public Sequence startSequence;
        /// <summary>
        /// Kept separately so ResetAnim can kill every stage, since startSequence only holds the
        /// most recent one.
        /// </summary>
        private Sequence outerSequence, statusSequence, textSequence;

        /// <summary>
        /// Divides every tween duration, while the insert offsets in the stage sequences stay fixed
        /// in seconds; with the default 1 an elastic move lasts 0.25 s and a fade about 0.14 s.
        /// </summary>
        [HideInInspector]
        public float parentSpeed = 1;
        /// <summary>
        /// alphaEase shapes the fades, elasticEase the moves, rotations and icon scales, and
        /// lineEase the bar and number tweens.
        /// </summary>
        public Ease alphaEase = Ease.Linear, elasticEase = Ease.Linear, lineEase = Ease.Linear;
        void Start()
        {
            // The snapshots must be taken before ResetAnim moves and shrinks the parts; in the
            // other order the recorded poses would be the hidden ones and the intro would animate
            // to nothing.
            backDefault.SetParam(back);
            iconBackDefault.SetParam(iconBack);
            iconFrontDefault.SetParam(iconFront);
            barDefault.SetParam(bar);
            backBarDefault.SetParam(backBar);
            textPanelDefault.SetParam(textPanel);
            textDefault.SetParam(text);
            leftDefault.SetParam(left);
            rightDefault.SetParam(right);
            numberDefault.SetParam(number);
            ResetAnim();
        }

        public void ResetAnim()
        {
            // Stops any sequence still running so its tweens do not keep writing to the parts
            // after the reset.
            startSequence.Kill();
            outerSequence.Kill();
            statusSequence.Kill();
            textSequence.Kill();

            CanvasGroup backAlpha = back.GetComponent<CanvasGroup>();
            CanvasGroup iconBackAlpha = iconBack.GetComponent<CanvasGroup>();
            CanvasGroup iconFrontAlpha = iconFront.GetComponent<CanvasGroup>();
            CanvasGroup backBarAlpha = backBar.GetComponent<CanvasGroup>();
            CanvasGroup barAlpha = bar.GetComponent<CanvasGroup>();
            CanvasGroup textPanelAlpha = textPanel.GetComponent<CanvasGroup>();
            CanvasGroup textAlpha = text.GetComponent<CanvasGroup>();
            CanvasGroup leftAlpha = left.GetComponent<CanvasGroup>();
            CanvasGroup rightAlpha = right.GetComponent<CanvasGroup>();
            CanvasGroup numberAlpha = number.GetComponent<CanvasGroup>();

            //Status----
            backAlpha.alpha = 0;
            // X scale 0 collapses the back horizontally; StatusAnim grows it back to the recorded
            // X scale.
            back.localScale = new Vector3(0, 1, 1);

            iconBackAlpha.alpha = 0;
            // Icons start enlarged and shrink to their recorded scale while fading in.
            iconBack.SetLocalScale(1.6f);


            iconFrontAlpha.alpha = 0;
            iconFront.SetLocalScale(1.6f);


            backBarAlpha.alpha = 0;
            // Both bars are collapsed in X like the back and extend later in the status stage, at
            // 0.6 s and 0.9 s.
            backBar.localScale = new Vector3(0, 1, 1);

            barAlpha.alpha = 0;
            bar.localScale = new Vector3(0, 1, 1);

            //Text-----
            textPanelAlpha.alpha = 0;
            // Vertical start positions for the text stage, which slides each part up to its
            // recorded Y.
            textPanel.SetLocalPositionY(-15);
                
            textAlpha.alpha = 0;
            text.SetLocalPositionY(-25);


            //QuestText--
            numberAlpha.alpha = 0;
            number.SetLocalPositionY(-5);

            //ICON--
            leftAlpha.alpha = 0;
            // The side pieces start turned 100 degrees in opposite directions and rotate back to
            // their recorded rotation.
            left.SetLocalRotationEulerZ(-100);
                
            rightAlpha.alpha = 0;
            right.SetLocalRotationEulerZ(100);
        }

        /// <summary>
        /// The outer sequence only schedules the two stage callbacks, StatusAnim at 0 and TextAnim
        /// at 0.5 s. Each callback then replaces startSequence with its own sequence; ResetAnim
        /// stops the outer sequence and both stage sequences.
        /// </summary>
        public void StartAnim()
        {
            startSequence = outerSequence = DOTween.Sequence();
            startSequence
                .AppendCallback(StatusAnim)
                .InsertCallback(0.5f,TextAnim);
        }

        /// <summary>
        /// Text stage, started 0.5 s into the outer sequence. The panel slides and fades in at
        /// once, the text follows at 0.4 s and the side pieces at 0.6 s, so with parentSpeed 1 the
        /// side rotations end 0.8 s into this sequence, 1.3 s after StartAnim.
        /// </summary>
        void TextAnim()
        {
            CanvasGroup textPanelAlpha = textPanel.GetComponent<CanvasGroup>();
            CanvasGroup textAlpha = text.GetComponent<CanvasGroup>();
            CanvasGroup leftAlpha = left.GetComponent<CanvasGroup>();
            CanvasGroup rightAlpha = right.GetComponent<CanvasGroup>();

            // Assigning startSequence here replaces the status sequence reference, which is why
            // textSequence and statusSequence are kept as well.
            startSequence = textSequence = DOTween.Sequence();
            startSequence.Append(textPanel.DOLocalMoveY(textPanelDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                    .Join(textPanelAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                    .Insert(0.4f, text.DOLocalMoveY(textDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                    .Insert(0.4f, textAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                    .Insert(0.6f, left.DOLocalRotate(leftDefault.d_rotation.eulerAngles, parentSpeed / 5).SetEase(elasticEase))
                    .Insert(0.6f, leftAlpha.DOFade(1, parentSpeed / 9).SetEase(alphaEase))
                    .Insert(0.6f, right.DOLocalRotate(rightDefault.d_rotation.eulerAngles, parentSpeed / 5).SetEase(elasticEase))
                    .Insert(0.6f, rightAlpha.DOFade(1, parentSpeed / 9).SetEase(alphaEase));
        }

        /// <summary>
        /// Status stage, started at 0 s. By offset: back at 0, front icon 0.3, back icon 0.5, bar
        /// background 0.6, number 0.8, bar 0.9; with parentSpeed 1 the bar runs 1/3 s and ends
        /// about 1.23 s in, the last tween to finish.
        /// </summary>
        void StatusAnim()
        {
            CanvasGroup backAlpha = back.GetComponent<CanvasGroup>();
            CanvasGroup iconBackAlpha = iconBack.GetComponent<CanvasGroup>();
            CanvasGroup iconFrontAlpha = iconFront.GetComponent<CanvasGroup>();
            CanvasGroup backBarAlpha = backBar.GetComponent<CanvasGroup>();
            CanvasGroup barAlpha = bar.GetComponent<CanvasGroup>();
            CanvasGroup numberAlpha = number.GetComponent<CanvasGroup>();

            startSequence = statusSequence = DOTween.Sequence();
            startSequence
                .Append(back.DOScaleX(backDefault.d_scale.x, parentSpeed / 4).SetEase(elasticEase))
                .Join(backAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                .Insert(0.5f,iconBack.DOScale(iconBackDefault.d_scale, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.5f,iconBackAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                .Insert(0.3f, iconFront.DOScale(iconFrontDefault.d_scale, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.3f, iconFrontAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                .Insert(0.6f, backBar.DOScaleX(backBarDefault.d_scale.x, parentSpeed / 4).SetEase(lineEase))
                .Insert(0.6f, backBarAlpha.DOFade(1, parentSpeed / 6).SetEase(alphaEase))
                .Insert(0.9f, bar.DOScaleX(barDefault.d_scale.x, parentSpeed / 3).SetEase(lineEase))
                .Insert(0.9f, barAlpha.DOFade(1, parentSpeed / 6).SetEase(alphaEase))
                .Insert(0.8f, number.DOLocalMoveY(numberDefault.d_position.y, parentSpeed / 3).SetEase(lineEase))
                .Insert(0.8f, numberAlpha.DOFade(1, parentSpeed / 6).SetEase(alphaEase));
        }
    }
}
