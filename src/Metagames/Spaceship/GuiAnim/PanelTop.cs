/*
 * Plays an entrance animation for a top bar made of a button, three rendered panels, three texts
 * and two side shapes. Start records each piece's local position, rotation and scale, and the
 * panels' shared materials, then calls ResetAnim, which hides every piece and moves it away from
 * its recorded pose. StartAnim resets again and builds one DOTween sequence that fades each piece
 * in and tweens it back to the recorded pose. Every start time and duration is a fraction of
 * parentSpeed. When the sequence completes, the panels are switched back to the materials captured
 * in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Galtenor.Metagames.Spaceship.GuiAnim
{
    public class PanelTop : MonoBehaviour
    {
        public RectTransform buttonPrinoza;
        public Transform panelTop;
        public Transform panelLeft;
        public Transform panelRight;
        public RectTransform textScore;
        public RectTransform textMoney;
        public RectTransform textWave;
        public RectTransform shapeLeft;
        public RectTransform shapeRight;

        public RectTransform parentRectTransform;
        /// <summary>
        /// Scales the whole timeline linearly, because each Insert time and duration below is
        /// parentSpeed divided by a constant. A value of 2 makes the intro twice as long, so a
        /// larger value is slower. It is hidden from the Inspector, so only code or the initializer
        /// sets it.
        /// </summary>
        [HideInInspector]
        public float parentSpeed = 1f;

        public Ease alphaEase = Ease.Linear;
        public Ease elasticEase = Ease.Linear;
        public Ease lineEase = Ease.Linear;

        /// <summary>
        /// Snapshot of one transform's local pose. The fields below are struct fields of the
        /// component, so calling SetParam on them fills them in place. Copying one into a local
        /// variable first would fill only the copy.
        /// </summary>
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
        /// These stay all zero until Start records them. StartAnim tweens toward them, so calling
        /// it before Start would send pieces to the local origin at zero scale.
        /// </summary>
        defaultTransform buttonPrinozaDefault;
        defaultTransform panelTopDefault;
        defaultTransform panelLeftDefault;
        defaultTransform panelRightDefault;
        defaultTransform textScoreDefault;
        defaultTransform textMoneyDefault;
        defaultTransform textWaveDefault;
        defaultTransform shapeLeftDefault;
        defaultTransform shapeRightDefault;

        Material matPanelTop;
        Material matPanelLeft;
        Material matPanelRight;

        void Start()
        {
            // This must run before ResetAnim. ResetAnim reads Renderer.material, which gives each
            // renderer its own instance, and reading sharedMaterial after that would capture the
            // instance instead of the original.
            matPanelTop = panelTop.GetComponent<Renderer>().sharedMaterial;
            matPanelLeft = panelLeft.GetComponent<Renderer>().sharedMaterial;
            matPanelRight = panelRight.GetComponent<Renderer>().sharedMaterial;

            buttonPrinozaDefault.SetParam(buttonPrinoza);
            panelTopDefault.SetParam(panelTop);
            panelLeftDefault.SetParam(panelLeft);
            panelRightDefault.SetParam(panelRight);
            textScoreDefault.SetParam(textScore);
            textMoneyDefault.SetParam(textMoney);
            textWaveDefault.SetParam(textWave);
            shapeLeftDefault.SetParam(shapeLeft);
            shapeRightDefault.SetParam(shapeRight);

            ResetAnim();
        }

        /// <summary>
        /// Sets the hidden start state: alpha 0, plus a Z offset, a Y rotation or a tiny scale per
        /// piece. The previous sequence is killed first so it can't keep overwriting these values.
        /// </summary>
        void ResetAnim()
        {
            startSequence.Kill();

            var buttonPrinozaGroup = buttonPrinoza.GetComponent<CanvasGroup>();
            var textScoreGroup = textScore.GetComponent<CanvasGroup>();
            var textMoneyGroup = textMoney.GetComponent<CanvasGroup>();
            var textWaveGroup = textWave.GetComponent<CanvasGroup>();
            var shapeLeftGroup = shapeLeft.GetComponent<CanvasGroup>();
            var shapeRightGroup = shapeRight.GetComponent<CanvasGroup>();

            var panelTopMat = panelTop.GetComponent<Renderer>().material;
            var panelLeftMat = panelLeft.GetComponent<Renderer>().material;
            var panelRightMat = panelRight.GetComponent<Renderer>().material;

            buttonPrinozaGroup.alpha = 0;
            buttonPrinoza.SetLocalPositionZ(-60);
            var color = panelTopMat.color;
            color.a = 0;
            panelTopMat.color = color;
            panelTop.SetLocalPositionZ(0.1f);
            color = panelLeftMat.color;
            color.a = 0;
            panelLeftMat.color = color;
            // The side panels start turned 15 degrees about Y in opposite directions and swing
            // back to their recorded rotations.
            panelLeft.SetLocalRotationEulerY(15);
            panelLeft.SetLocalPositionZ(0.1f);
            color = panelRightMat.color;
            color.a = 0;
            panelRightMat.color = color;
            panelRight.SetLocalRotationEulerY(-15);
            panelRight.SetLocalPositionZ(0.1f);
            textScoreGroup.alpha = 0;
            textScore.SetLocalScale(0.005f);
            textMoneyGroup.alpha = 0;
            textMoney.SetLocalScale(0.005f);
            textWaveGroup.alpha = 0;
            textWave.SetLocalScale(0.005f);
            shapeLeftGroup.alpha = 0;
            shapeLeft.SetLocalPositionZ(0.1f);
            shapeRightGroup.alpha = 0;
            shapeRight.SetLocalPositionZ(0.1f);
        }

        public Sequence startSequence;
        /// <summary>
        /// Can be called again after Start. ResetAnim kills the previous sequence and hides
        /// everything before the new sequence is built.
        /// </summary>
        public void StartAnim()
        {
            ResetAnim();

            var buttonPrinozaGroup = buttonPrinoza.GetComponent<CanvasGroup>();
            var textScoreGroup = textScore.GetComponent<CanvasGroup>();
            var textMoneyGroup = textMoney.GetComponent<CanvasGroup>();
            var textWaveGroup = textWave.GetComponent<CanvasGroup>();
            var shapeLeftGroup = shapeLeft.GetComponent<CanvasGroup>();
            var shapeRightGroup = shapeRight.GetComponent<CanvasGroup>();

            var panelTopMat = panelTop.GetComponent<Renderer>().material;
            var panelLeftMat = panelLeft.GetComponent<Renderer>().material;
            var panelRightMat = panelRight.GetComponent<Renderer>().material;

            // Insert places each tween at an absolute time from the sequence start, so the order
            // of the calls doesn't change the timing. With parentSpeed 1, the button moves over
            // 0.5 s and fades in from 0.125. The top panel starts at 0.2, the side panels at 0.25,
            // the shapes at about 0.333, the score and money texts at 0.4 and the wave text at
            // about 0.435. Panel rotations last a full parentSpeed, so the sequence ends at 1.25
            // s.
            startSequence = DOTween.Sequence()
                .Append(buttonPrinoza.DOLocalMove(buttonPrinozaDefault.d_position, parentSpeed / 2).SetEase(elasticEase))
                .Insert(parentSpeed / 8, buttonPrinozaGroup.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 5, panelTopMat.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 5, panelTop.DOLocalMove(panelTopDefault.d_position, parentSpeed / 4).SetEase(lineEase))
                .Insert(parentSpeed / 5, panelTop.DOLocalRotate(panelTopDefault.d_rotation.eulerAngles, parentSpeed / 1, RotateMode.Fast).SetEase(elasticEase))
                .Insert(parentSpeed / 4, panelLeftMat.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 4, panelLeft.DOLocalMove(panelLeftDefault.d_position, parentSpeed / 4).SetEase(lineEase))
                .Insert(parentSpeed / 4, panelLeft.DOLocalRotate(panelLeftDefault.d_rotation.eulerAngles, parentSpeed / 1, RotateMode.Fast).SetEase(elasticEase))
                .Insert(parentSpeed / 4, panelRightMat.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 4, panelRight.DOLocalMove(panelRightDefault.d_position, parentSpeed / 4).SetEase(lineEase))
                .Insert(parentSpeed / 4, panelRight.DOLocalRotate(panelRightDefault.d_rotation.eulerAngles, parentSpeed / 1, RotateMode.Fast).SetEase(elasticEase))
                .Insert(parentSpeed / 2.5f, textScoreGroup.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 2.5f, textScore.DOScale(textScoreDefault.d_scale, parentSpeed / 6).SetEase(lineEase))
                .Insert(parentSpeed / 2.5f, textMoneyGroup.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 2.5f, textMoney.DOScale(textMoneyDefault.d_scale, parentSpeed / 6).SetEase(lineEase))
                .Insert(parentSpeed / 2.3f, textWaveGroup.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 2.3f, textWave.DOScale(textWaveDefault.d_scale, parentSpeed / 6).SetEase(lineEase))
                .Insert(parentSpeed / 3, shapeLeftGroup.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 3, shapeLeft.DOLocalMove(shapeLeftDefault.d_position, parentSpeed / 2).SetEase(elasticEase))
                .Insert(parentSpeed / 3, shapeRightGroup.DOFade(1, parentSpeed / 4).SetEase(alphaEase))
                .Insert(parentSpeed / 3, shapeRight.DOLocalMove(shapeRightDefault.d_position, parentSpeed / 2).SetEase(elasticEase));
            // Runs once the whole timeline finishes and swaps the per-renderer material instances
            // back for the materials saved in Start. From then on the panels show whatever alpha
            // those shared materials hold.
            startSequence.OnComplete(()=> 
            {
                panelTop.GetComponent<Renderer>().sharedMaterial = matPanelTop;
                panelLeft.GetComponent<Renderer>().sharedMaterial = matPanelLeft;
                panelRight.GetComponent<Renderer>().sharedMaterial = matPanelRight;
            });
        }
    }
}
