using DG.Tweening;
using UnityEngine;

namespace Galtenor.Metagames.Heroes {
    /// <summary>
    /// Shows the New Level banner and forwards its speed setting to the banner animation.
    /// </summary>
    public class NewLevel : MonoBehaviour {
        // Анимация появления текста New Leve
        public NewLevelAnim newLevelAnim;

        // Содержимое для отображения/скрытия
        public GameObject content;

        // Основной объект для управления анимациями
        public Sequence startSequence;

        // Множитель скорости работы всех анимаций
        public float sequenceSpeed = 3;

        /// <summary>
        /// Запускаем анимацию с начала
        /// </summary>
        public void ShowAnim() {
            // Включаем отображение элементов
            content.SetActive(true);

            // Подготавливаем анимации к запуску
            newLevelAnim.ResetAnim();

            // Запускаем анимацию
            newLevelAnim.StartAnim();
        }

        /// <summary>
        /// Запускаем анимацию исчезновения
        /// </summary>
        public void HideAnim() {
            // Only shrinks and fades the banner; content stays active until ShowAnim or other code
            // changes it.
            newLevelAnim.FadeAnim();
        }

        private void Awake() {
            // При запуске скрываем элементы
            content.SetActive(false);

            // Set in Awake so the value is in place before the animation's Start and any later
            // StartAnim call reads it.
            newLevelAnim.parentSpeed = sequenceSpeed;
        }
    }
}
