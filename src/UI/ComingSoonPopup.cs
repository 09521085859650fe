using System.Collections;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using UnityEngine;

namespace Galtenor.UI
{
    /**
     * Controls a simple popup panel that contains a "coming soon" message and reacts to button clicks and to camera rotation.
     */
    public class ComingSoonPopup : MonoBehaviour, ICursorHandler, IFilteredListener
    {
        /**
         * Available states.
         */
        private enum PopupState
        {
            Closed,
            Opened,
            Showing,
            Hiding
        }

        /**
         * How many seconds will take to show/hide the popup.
         */
        public float fadeTime = 1.0f;

        /**
         * The angle the camera needs to rotate to hide the popup.
         */
        public float hideAngleThreshold = 80.0f;

        /**
         * The panel CanvasGroup to animate.
         */
        public CanvasGroup panel;

        private PopupState state;
        private float startAngle;
        private Transform cameraTransform;
        private IAudioProvider audioProvider;
        private WaitForEndOfFrame waitEndFrame;

        /**
         * Extra initializations.
         */
        private void Awake()
        {
            waitEndFrame = new WaitForEndOfFrame();
            cameraTransform = Camera.main.transform;
        }

        /**
         * Sets up extra requirements.
         */
        public void Init(IAudioProvider audioProvider)
        {
            state = PopupState.Closed;
            gameObject.SetActive(false);
            this.audioProvider = audioProvider;
        }

        /**
         * Shows the popup.
         */
        public void Show()
        {
            state = PopupState.Showing;
            startAngle = float.NaN;
            gameObject.SetActive(true);
            // Stops a fade still in progress so two fades never write alpha at once.
            StopAllCoroutines();
            StartCoroutine(FadeAnimation());
        }

        /**
         * Hides the popup.
         */
        public void Hide()
        {
            state = PopupState.Hiding;
            StopAllCoroutines();
            StartCoroutine(FadeAnimation());
        }

        /**
         * Checks if the popup needs to be hidden, due to the camera rotating.
         */
        private void Update()
        {
            if (state != PopupState.Opened && state != PopupState.Showing)
            {
                return;
            }

            float angle = Mathf.DeltaAngle(startAngle, cameraTransform.rotation.eulerAngles.y);

            // startAngle is NaN after Show, so the first active frame records the camera yaw as the
            // reference.
            if (float.IsNaN(startAngle))
            {
                startAngle = cameraTransform.rotation.eulerAngles.y;
            }
            else if (Mathf.Abs(angle) >= hideAngleThreshold)
            {
                Hide();
            }
        }

        /**
         * Controls the fading animation of the panel.
         */
        private IEnumerator FadeAnimation()
        {
            float elapsed = 0;

            while (elapsed < fadeTime)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / fadeTime);
                // Direction is read every frame, so a Hide during a show fades out from the start,
                // not from the current alpha.
                panel.alpha = state == PopupState.Hiding ? 1.0f - t : t;
                yield return waitEndFrame;
            }

            // Only Showing and Hiding settle here; the object is deactivated only after a full
            // fade out.
            switch (state)
            {
                case PopupState.Showing:
                    state = PopupState.Opened;
                    break;

                case PopupState.Hiding:
                    state = PopupState.Closed;
                    gameObject.SetActive(false);
                    break;
            }
        }

        #region ICursorHandler Members

        /**
         * Button handling.
         */
        public void OnCursorOver()
        {
        }

        /**
         * Button handling.
         */
        public void OnCursorOut()
        {
        }

        /**
         * Button handling.
         */
        public void OnCursorClick()
        {
            // Clicks during a fade are ignored.
            if (state != PopupState.Opened)
            {
                return;
            }

            Hide();
            audioProvider.PlayAudio("button_click");
        }

        /**
         * Returns the cursor state.
         */
        public CursorState GetCursorState()
        {
            return CursorState.Active;
        }

        #endregion
    }
}
