using DG.Tweening;
using UnityEngine;

namespace Galtenor.Metagames.Heroes {
    /// <summary>
    /// Drives the four status-display parts from one timeline, so they can be restarted together
    /// and share one speed setting.
    /// </summary>
    public class MainGui : MonoBehaviour {
        // Ссылки на анимации отдельных частей на экране
        public EnergyAnim energyAnim;
        public PrinozaAnim prinozaAnim;
        public ScoreAnim scoreAnim;
        public WaveAnim waveAnim;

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
            energyAnim.ResetAnim();
            prinozaAnim.ResetAnim();
            scoreAnim.ResetAnim();
            waveAnim.ResetAnim();

            // Each call kills the previous sequence and builds a new one; the parts' own tweens
            // are restarted by their ResetAnim calls above.
            startSequence.Kill();
            startSequence = DOTween.Sequence();

            // Прогоем анимации
            startSequence
                .AppendInterval(0.5f)
                .InsertCallback(0, energyAnim.StartAnim)
                .InsertCallback(0.8f, prinozaAnim.StartAnim)
                .InsertCallback(0.6f, scoreAnim.StartAnim)
                .InsertCallback(0.6f, waveAnim.StartAnim);
        }

        /// <summary>
        /// Запускаем анимацию исчезновения
        /// </summary>
        public void HideAnim() {
        }

        private void Awake() {
            // При запуске скрываем элементы
            content.SetActive(false);

            // Copied once in Awake, so changing sequenceSpeed later has no effect on the parts.
            energyAnim.parentSpeed = sequenceSpeed;
            prinozaAnim.parentSpeed = sequenceSpeed;
            scoreAnim.parentSpeed = sequenceSpeed;
            waveAnim.parentSpeed = sequenceSpeed;
        }

        /// <summary>
        /// Keypad1 and Keypad2 trigger show and hide directly, checked every frame.
        /// </summary>
        private void Update() {
            if (Input.GetKeyDown(KeyCode.Keypad1)) {
                ShowAnim();
            }
            if (Input.GetKeyDown(KeyCode.Keypad2)) {
                HideAnim();
            }
        }
    }
}
