/*
 * Plays the show and hide animation of a panel made of RectTransform pieces, using DOTween. Start
 * records each piece's editor-placed local pose, and ResetAnim hides the pieces at a start pose.
 * StartAnim tweens them back to the recorded pose in one sequence, and FadeAnim shrinks and fades
 * the root self. NewWave sets parentSpeed and calls ResetAnim right before StartAnim. All three
 * methods share startSequence.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Heroes {
    public class NewWaveAnim : MonoBehaviour {
        // Все анимированные части целиком
        public RectTransform self;

        // Задний фон без анимации движения, только увеличение
        public RectTransform back;

        // Задний фон текста Waveve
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
        public RectTransform number;

        /// <summary>
        /// Kept in fields, so SetParam called on a field writes into that field itself. GetParam
        /// puts the stored local values back on a transform.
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
        defaultTransform numberDefault;

        // Основной объект для управления анимациями
        public Sequence startSequence;

        // Множитель скорости работы анимаций для общего элемента управления
        [HideInInspector]
        public float parentSpeed = 1;

        // Кривые скорости для анимации
        public Ease alphaEase = Ease.Linear;
        public Ease elasticEase = Ease.Linear;
        public Ease fadeEase = Ease.Linear;

        // Запоминаем изначальное положение объектов. Могут быть старые координаты, если обьекты выставленны в редакторе
        void Start() {
            // Must run before the ResetAnim call below moves the pieces, because StartAnim's
            // targets come only from these fields.
            backDefault.SetParam(back);
            leftDefault.SetParam(left);
            rightDefault.SetParam(right);
            topDefault.SetParam(top);
            downDefault.SetParam(down);
            numberDefault.SetParam(number);
            textWaveDefault.SetParam(textWave);
            backWaveDefault.SetParam(backWave);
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
            // Each piece needs a CanvasGroup, whose alpha covers all the piece's children. If one
            // is missing, GetComponent gives null and the assignments below throw.
            var topGroup = top.GetComponent<CanvasGroup>();
            var downGroup = down.GetComponent<CanvasGroup>();
            var leftGroup = left.GetComponent<CanvasGroup>();
            var rightGroup = right.GetComponent<CanvasGroup>();
            var numberGroup = number.GetComponent<CanvasGroup>();
            var textWaveGroup = textWave.GetComponent<CanvasGroup>();
            var backWaveGroup = backWave.GetComponent<CanvasGroup>();
            var selfGroup = self.GetComponent<CanvasGroup>();

            // Подготавливаем значения для анимации
            backGroup.alpha = 0;
            // Only X goes to 0, so back opens sideways. StartAnim restores X alone from
            // backDefault, and Y and Z stay at 1.
            back.localScale = new Vector3(0, 1, 1);

            numberGroup.alpha = 0;
            number.SetLocalScale(2);

            // Opposite 100-degree Z turns make left and right swing back mirrored. RotateMode.Fast
            // in StartAnim takes the shorter way to the recorded angle.
            leftGroup.alpha = 0;
            left.SetLocalRotationEulerZ(100);
            rightGroup.alpha = 0;
            right.SetLocalRotationEulerZ(-100);

            // These Y values are where StartAnim's DOLocalMoveY tweens begin. Each one ends at the
            // Y recorded in Start.
            backWaveGroup.alpha = 0;
            backWave.SetLocalPositionY(-15);
            textWaveGroup.alpha = 0;
            textWave.SetLocalScale(2);

            topGroup.alpha = 0;
            top.SetLocalPositionY(50);
            downGroup.alpha = 0;
            down.SetLocalPositionY(-50);

            // This undoes FadeAnim's half scale and zero alpha on the root, so the panel can
            // appear again.
            selfGroup.alpha = 1;
            self.SetLocalScale(1);
        }

        /// <summary>
        /// Анимация при скрытии
        /// </summary>
        public void FadeAnim() {
            // With parentSpeed 3 the root shrinks to 0.5 over 0.75 s, and its fade begins at 0.4
            // s, taking about 0.43 s. The pieces underneath keep their shown state.
            var selfGroup = self.GetComponent<CanvasGroup>();

            // Stored in startSequence, which ResetAnim kills on the next show.
            startSequence = DOTween.Sequence();

            startSequence
                .Append(self.DOScale(0.5f, parentSpeed / 4).SetEase(fadeEase))
                .Insert(0.4f, selfGroup.DOFade(0, parentSpeed / 7).SetEase(alphaEase));
        }

        /// <summary>
        /// Основная анимация появления текста Wave
        /// </summary>
        public void StartAnim() {
            // Запоминаем состояние всех составных элементов, анимируемых индивидуально
            var backGroup = back.GetComponent<CanvasGroup>();
            var leftGroup = left.GetComponent<CanvasGroup>();
            var rightGroup = right.GetComponent<CanvasGroup>();
            var numberGroup = number.GetComponent<CanvasGroup>();
            var textWaveGroup = textWave.GetComponent<CanvasGroup>();
            var backWaveGroup = backWave.GetComponent<CanvasGroup>();
            var topGroup = top.GetComponent<CanvasGroup>();
            var downGroup = down.GetComponent<CanvasGroup>();

            // Запускаем анимацию
            startSequence = DOTween.Sequence();

            // Insert start times stay fixed, while durations scale with parentSpeed. With
            // parentSpeed 3, back starts at 0, backWave at 0.3, number and top at 0.4, down and
            // textWave at 0.5, and left and right at 0.7. Moves and scales take 0.75 s and
            // rotations 0.6 s, so the rotations end last at 1.3 s.
            startSequence
                .Append(back.DOScaleX(backDefault.d_scale.x, parentSpeed / 4).SetEase(elasticEase))
                .Join(backGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))

                .Insert(0.4f, number.DOScale(numberDefault.d_scale, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.4f, numberGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))

                .Insert(0.3f, backWave.DOLocalMoveY(backWaveDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.3f, backWaveGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                .Insert(0.4f, top.DOLocalMoveY(topDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.4f, topGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                .Insert(0.5f, down.DOLocalMoveY(downDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.5f, downGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))

                .Insert(0.5f, textWave.DOScale(textWaveDefault.d_scale, parentSpeed / 4).SetEase(elasticEase))
                .Insert(0.5f, textWaveGroup.DOFade(1, parentSpeed / 7).SetEase(alphaEase))

                .Insert(0.7f, left.DOLocalRotate(leftDefault.d_rotation.eulerAngles, parentSpeed / 5, RotateMode.Fast).SetEase(elasticEase))
                .Insert(0.7f, leftGroup.DOFade(1, parentSpeed / 9).SetEase(alphaEase))
                .Insert(0.7f, right.DOLocalRotate(rightDefault.d_rotation.eulerAngles, parentSpeed / 5, RotateMode.Fast).SetEase(elasticEase))
                .Insert(0.7f, rightGroup.DOFade(1, parentSpeed / 9).SetEase(alphaEase))
                ;
        }
    }
}
