/*
 * Plays the show and hide animation of a panel built from several RectTransform pieces, using
 * DOTween. Start records each piece's editor-placed local pose into defaultTransform fields, then
 * ResetAnim moves the pieces to a hidden start pose. StartAnim builds one sequence that tweens
 * each recorded piece back to its saved values, and FadeAnim shrinks and fades only the root self.
 * NewLevel sets parentSpeed from its sequenceSpeed and calls ResetAnim right before StartAnim. All
 * three methods share startSequence.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Heroes {
    public class NewLevelAnim : MonoBehaviour {
        // Все анимированные части целиком
        public RectTransform self;

        // Задний фон без анимации движения, только увеличение
        public RectTransform back;

        // Задний фон текста  NEW LEVEL
        public RectTransform top;

        // Задний фон подписи
        public RectTransform down;

        // Номер волны
        public RectTransform textWave;

        // Номер уровня
        public RectTransform backWave;

        // Дополнительные
        public RectTransform left;
        public RectTransform right;
        public RectTransform text;
        public RectTransform shadow;
        public RectTransform leftDown;
        public RectTransform rightDown;

        /// <summary>
        /// Snapshot of a transform's local position, rotation and scale. It is a struct kept in
        /// fields, so calling SetParam on a field updates that field in place; calling it on a
        /// local copy would update only the copy.
        /// </summary>
        public struct defaultTransform {
            public Vector3 d_position;
            public Quaternion d_rotation;
            public Vector3 d_scale;

            public void SetParam(Transform parent) {
                d_position = parent.localPosition;
                d_rotation = parent.localRotation;
                d_scale = parent.localScale;
            }
            /// <summary>
            /// This is the inverse of SetParam: it writes the saved local values back, undoing both
            /// ResetAnim's start pose and any tween.
            /// </summary>
            public void GetParam(Transform parent) {
                parent.localPosition = d_position;
                parent.localRotation = d_rotation;
                parent.localScale = d_scale;
            }
        }
        // Позиция и размер задних фонов
        defaultTransform backDefault;

        // Позиция и размер номера волны
        defaultTransform textWaveDefault;

        // Позиция и размер номера уровня
        defaultTransform backWaveDefault;

        // Позиция и размер левого и правого геометрического объекта
        defaultTransform leftDefault;
        defaultTransform rightDefault;

        // Исходная позиция верхнего и нижнего блоков
        defaultTransform topDefault;
        defaultTransform downDefault;

        // Дополнительные Default
        defaultTransform textDefault;
        defaultTransform shadowDefault;
        defaultTransform leftDownDefault;
        defaultTransform rightDownDefault;

        // Основной объект для управления анимациями
        public Sequence startSequence;

        // Множитель скорости работы анимаций для общего элемента управления
        [HideInInspector]
        public float parentSpeed = 1;

        // Кривые скорости для анимации
        public Ease alphaEase = Ease.Linear;
        /// <summary>
        /// elasticEase shapes every move, scale and rotation in StartAnim, alphaEase every fade,
        /// and fadeEase only the shrink in FadeAnim.
        /// </summary>
        public Ease elasticEase = Ease.Linear;
        public Ease fadeEase = Ease.Linear;

        // Запоминаем изначальное положение объектов. Могут быть старые координаты, если обьекты выставленны в редакторе
        void Start() {
            // Recording has to happen before the ResetAnim call below moves the pieces away.
            // StartAnim takes its targets only from these fields.
            backDefault.SetParam(back);
            leftDefault.SetParam(left);
            rightDefault.SetParam(right);
            topDefault.SetParam(top);
            downDefault.SetParam(down);
            textDefault.SetParam(text);
            textWaveDefault.SetParam(textWave);
            backWaveDefault.SetParam(backWave);
            shadowDefault.SetParam(shadow);
            leftDownDefault.SetParam(leftDown);
            rightDownDefault.SetParam(rightDown);
            ResetAnim();
        }

        /// <summary>
        /// Прогоняем анимацию в позицию начала анимации
        /// </summary>
        public void ResetAnim() {
            // Если сиквенс запущен, убиваем его
            startSequence.Kill();

            // Загружаем все CanvasGroup
            var backGroup = back.GetComponent<CanvasGroup>();
            // Every piece, self included, needs a CanvasGroup, because its alpha fades the piece
            // together with all its children. A missing one leaves null, and the alpha assignment
            // below then throws.
            var topGroup = top.GetComponent<CanvasGroup>();
            var downGroup = down.GetComponent<CanvasGroup>();
            var leftGroup = left.GetComponent<CanvasGroup>();
            var rightGroup = right.GetComponent<CanvasGroup>();
            var textGroup = text.GetComponent<CanvasGroup>();
            var textWaveGroup = textWave.GetComponent<CanvasGroup>();
            var backWaveGroup = backWave.GetComponent<CanvasGroup>();
            var selfGroup = self.GetComponent<CanvasGroup>();
            var shadowGroup = shadow.GetComponent<CanvasGroup>();
            var leftDownGroup = leftDown.GetComponent<CanvasGroup>();
            var rightDownGroup = rightDown.GetComponent<CanvasGroup>();

            // Подготавливаем значения для анимации
            backGroup.alpha = 0;
            // Only X collapses to 0, so back and shadow open sideways. Y and Z are forced to 1,
            // and StartAnim restores X alone from the recorded scale.
            back.localScale = new Vector3(0, 1, 1);
            shadowGroup.alpha = 0;
            shadow.localScale = new Vector3(0, 1, 1);

            textGroup.alpha = 0;
            text.SetLocalScale(2);

            // The side pieces start turned 100 degrees about Z in opposite directions, with left
            // and leftDown at +100 and right and rightDown at -100. This makes them swing back
            // mirrored, and RotateMode.Fast takes the shorter way to the recorded angle.
            leftGroup.alpha = 0;
            left.SetLocalRotationEulerZ(100);
            rightGroup.alpha = 0;
            right.SetLocalRotationEulerZ(-100);

            leftDownGroup.alpha = 0;
            leftDown.SetLocalRotationEulerZ(100);
            rightDownGroup.alpha = 0;
            rightDown.SetLocalRotationEulerZ(-100);

            backWaveGroup.alpha = 0;
            backWave.SetLocalPositionY(15);
            textWaveGroup.alpha = 0;
            textWave.SetLocalScale(2);

            topGroup.alpha = 0;
            top.SetLocalPositionY(50);
            downGroup.alpha = 0;
            down.SetLocalPositionY(-96);

            // This undoes FadeAnim's half scale and zero alpha on the root, so the panel can
            // appear again after a hide.
            selfGroup.alpha = 1;
            self.SetLocalScale(1);
        }

        /// <summary>
        /// Анимация при скрытии
        /// </summary>
        public void FadeAnim() {
            // Only the root animates. With parentSpeed 3 it shrinks to half size over 0.75 s,
            // while the fade starts at 0.4 s and lasts about 0.43 s, so the root is invisible at
            // about 0.83 s. The child pieces keep their shown values.
            var selfGroup = self.GetComponent<CanvasGroup>();

            // Held in startSequence, so the next ResetAnim kills it before the pieces are
            // repositioned.
            startSequence = DOTween.Sequence();

            startSequence
                .Append(self.DOScale(0.5f, parentSpeed / 4).SetEase(fadeEase))
                .Insert(0.4f, selfGroup.DOFade(0, parentSpeed / 7).SetEase(alphaEase));
        }

        /// <summary>
        /// Основная анимация появления текста New Level
        /// </summary>
        public void StartAnim() {
            // Запоминаем состояние всех составных элементов, анимируемых индивидуально
            var backGroup = back.GetComponent<CanvasGroup>();
            var leftGroup = left.GetComponent<CanvasGroup>();
            var rightGroup = right.GetComponent<CanvasGroup>();
            var textGroup = text.GetComponent<CanvasGroup>();
            var textWaveGroup = textWave.GetComponent<CanvasGroup>();
            var backWaveGroup = backWave.GetComponent<CanvasGroup>();
            var topGroup = top.GetComponent<CanvasGroup>();
            var downGroup = down.GetComponent<CanvasGroup>();
            var shadowGroup = shadow.GetComponent<CanvasGroup>();
            var leftDownGroup = leftDown.GetComponent<CanvasGroup>();
            var rightDownGroup = rightDown.GetComponent<CanvasGroup>();

            // Запускаем анимацию
            startSequence = DOTween.Sequence();

            // Insert start times are fixed seconds, while durations scale with parentSpeed. With
            // parentSpeed 3, moves and scales take 0.75 s, fades about 0.43 s, rotations 0.6 s and
            // their fades about 0.33 s. Back and shadow start at 0, text and top at 0.4, backWave
            // and down at 0.5, and textWave and the four side pieces at 0.7. The sequence
            // therefore ends at 1.45 s with textWave's scale.
            startSequence
                .Append(back.DOScaleX(backDefault.d_scale.x, parentSpeed / 4).SetEase(elasticEase))
                .Join(backGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                .Join(shadow.DOScaleX(shadowDefault.d_scale.x, parentSpeed / 4).SetEase(elasticEase))
                .Join(shadowGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))

                .Insert(0.4f, text.DOScale(textDefault.d_scale, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.4f, textGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))

                .Insert(0.5f, backWave.DOLocalMoveY(backWaveDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.5f, backWaveGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                .Insert(0.4f, top.DOLocalMoveY(topDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.4f, topGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                .Insert(0.5f, down.DOLocalMoveY(downDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.5f, downGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))

                .Insert(0.7f, textWave.DOScale(textWaveDefault.d_scale, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.7f, textWaveGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))

                .Insert(0.7f, left.DOLocalRotate(leftDefault.d_rotation.eulerAngles, parentSpeed / 5, RotateMode.Fast).SetEase(elasticEase))
                .Insert(0.7f, leftGroup.DOFade(1, parentSpeed / 9).SetEase(alphaEase))
                .Insert(0.7f, right.DOLocalRotate(rightDefault.d_rotation.eulerAngles, parentSpeed / 5, RotateMode.Fast).SetEase(elasticEase))
                .Insert(0.7f, rightGroup.DOFade(1, parentSpeed / 9).SetEase(alphaEase))

                .Insert(0.7f, leftDown.DOLocalRotate(leftDownDefault.d_rotation.eulerAngles, parentSpeed / 5, RotateMode.Fast).SetEase(elasticEase))
                .Insert(0.7f, leftDownGroup.DOFade(1, parentSpeed / 9).SetEase(alphaEase))
                .Insert(0.7f, rightDown.DOLocalRotate(rightDownDefault.d_rotation.eulerAngles, parentSpeed / 5, RotateMode.Fast).SetEase(elasticEase))
                .Insert(0.7f, rightDownGroup.DOFade(1, parentSpeed / 9).SetEase(alphaEase))
                ;
        }
    }
}
