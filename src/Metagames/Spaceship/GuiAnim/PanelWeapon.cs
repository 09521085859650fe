/*
 * Plays an entrance animation for a weapon panel made of a back piece and left, lower and right
 * pieces, each with a CanvasGroup. Start records each piece's local pose. ResetAnim hides all four
 * pieces, sets the side pieces' X to -65 and 65 and the lower piece's Y to -25, and tilts and
 * shifts the back piece. StartAnim resets, then builds one DOTween sequence that fades the pieces
 * in and returns them to their recorded poses, timed by parentSpeed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Spaceship.GuiAnim
{
    public class PanelWeapon : MonoBehaviour
    {
        public RectTransform weaponBack;
        public RectTransform weaponLeft;
        public RectTransform weaponDown;
        public RectTransform weaponRight;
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
        /// These stay all zero until Start fills them. StartAnim tweens toward them, so calling it
        /// earlier would send the pieces to the local origin.
        /// </summary>
        defaultTransform weaponBackDefault;
        defaultTransform weaponLeftDefault;
        defaultTransform weaponDownDefault;
        defaultTransform weaponRightDefault;

        [HideInInspector]
        public float parentSpeed = 1f;

        public Ease alphaEase = Ease.Linear;
        public Ease elasticEase = Ease.Linear;
        public Ease lineEase = Ease.Linear;

        void Start()
        {
            weaponBackDefault.SetParam(weaponBack);
            weaponLeftDefault.SetParam(weaponLeft);
            weaponDownDefault.SetParam(weaponDown);
            weaponRightDefault.SetParam(weaponRight);

            ResetAnim();
        }
        /// <summary>
        /// Hidden start state: alpha 0 on every group plus the offsets below. The running sequence
        /// is killed first so it can't overwrite them.
        /// </summary>
        void ResetAnim()
        {
            startSequence.Kill();
            var weaponBackGroup = weaponBack.GetComponent<CanvasGroup>();
            var weaponLeftGroup = weaponLeft.GetComponent<CanvasGroup>();
            var weaponDownGroup = weaponDown.GetComponent<CanvasGroup>();
            var weaponRightGroup = weaponRight.GetComponent<CanvasGroup>();

            weaponBackGroup.alpha = 0;
            weaponBack.SetLocalRotationEulerX(-30);
            weaponBack.SetLocalPositionZ(-15);
            weaponBack.SetLocalPositionY(5);
            weaponLeftGroup.alpha = 0;
            weaponLeft.SetLocalPositionX(-65);
            weaponDownGroup.alpha = 0;
            weaponDown.SetLocalPositionY(-25);
            weaponRightGroup.alpha = 0;
            weaponRight.SetLocalPositionX(65);
        }

        public Sequence startSequence;
        public void StartAnim()
        {
            ResetAnim();
            var weaponBackGroup = weaponBack.GetComponent<CanvasGroup>();
            var weaponLeftGroup = weaponLeft.GetComponent<CanvasGroup>();
            var weaponDownGroup = weaponDown.GetComponent<CanvasGroup>();
            var weaponRightGroup = weaponRight.GetComponent<CanvasGroup>();

            // The back piece's rotation is appended at time 0 with its own delay of parentSpeed/4,
            // and every other tween is inserted at an absolute time. With parentSpeed 1, the back
            // piece moves and fades from 0.25. The side and lower pieces move from 0.25 over about
            // 0.333, ending near 0.583. They fade from about 0.286 over 0.2, ending near 0.486.
            startSequence = DOTween.Sequence()
                .Append(weaponBack.DOLocalRotate(weaponBackDefault.d_rotation.eulerAngles, parentSpeed / 4, RotateMode.Fast).SetDelay(parentSpeed / 4).SetEase(elasticEase))
                .Insert(parentSpeed / 4, weaponBack.DOLocalMove(weaponBackDefault.d_position, parentSpeed / 4).SetEase(lineEase))
                .Insert(parentSpeed / 4, weaponBackGroup.DOFade(1, parentSpeed / 5).SetEase(alphaEase))
                .Insert(parentSpeed / 3.5f, weaponLeftGroup.DOFade(1, parentSpeed / 5).SetEase(alphaEase))
                .Insert(parentSpeed / 4, weaponLeft.DOLocalMove(weaponLeftDefault.d_position, parentSpeed / 3).SetEase(lineEase))
                .Insert(parentSpeed / 3.5f, weaponDownGroup.DOFade(1, parentSpeed / 5).SetEase(alphaEase))
                .Insert(parentSpeed / 4, weaponDown.DOLocalMove(weaponDownDefault.d_position, parentSpeed / 3).SetEase(lineEase))
                .Insert(parentSpeed / 3.5f, weaponRightGroup.DOFade(1, parentSpeed / 5).SetEase(alphaEase))
                .Insert(parentSpeed / 4, weaponRight.DOLocalMove(weaponRightDefault.d_position, parentSpeed / 3).SetEase(lineEase));
        }

    }
}
