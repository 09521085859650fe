using DG.Tweening;
using UnityEngine;

namespace Galtenor.Metagames.Heroes {
    /// <summary>
    /// Shows the purchase popup and forwards its speed setting to the popup animation.
    /// </summary>
    public class PopupBuy : MonoBehaviour {
        // Анимация появления окна покупки
        public PopupBuyAnim popupBuyAnim;

        // Содержимое для отображения/скрытия
        public GameObject content;

        // Основной объект для управления анимациями
        public Sequence startSequence;

        // Множитель скорости работы всех анимаций
        public float sequenceSpeed = 3;

        // Длительность анимации
        public float Duration { get { return popupBuyAnim.startSequence.Duration(); } }

        /// <summary>
        /// Запускаем анимацию с начала
        /// </summary>
        public void ShowAnim() {
            // Включаем отображение элементов
            content.SetActive(true);

            // Подготавливаем анимации к запуску
            popupBuyAnim.ResetAnim();

            // Запускаем анимацию
            popupBuyAnim.StartAnim();
        }

        /// <summary>
        /// Запускаем анимацию исчезновения
        /// </summary>
        public void HideAnim() {
            // Only shrinks and fades the popup; content stays active.
            popupBuyAnim.FadeAnim();
        }

        private void Awake() {
            // При запуске скрываем элементы
            content.SetActive(false);

            // Set in Awake so the value is in place before the animation's Start and any later
            // StartAnim call reads it.
            popupBuyAnim.parentSpeed = sequenceSpeed;
        }
    }
}
