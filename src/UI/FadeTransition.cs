using System;
using UnityEngine;

namespace Galtenor.UI
{
    /// <summary>
    /// Fade of this object's renderer through its "_Fade" material float, as SceneTransition fades
    /// the scene but without touching input, sound or levels: FadeIn darkens to 1, FadeOut clears
    /// to 0 and hides the renderer. The component stays disabled between fades.
    /// </summary>
    public class FadeTransition : MonoBehaviour
    {
        public float fadeTime = 0.5f;

        private Renderer rend;
        private float timer = 0.0f;
        private int fadeDirection = 1;
        private Action onComplete;

        private void Awake()
        {
            rend = GetComponent<Renderer>();
            enabled = false;
        }

        void Update()
        {
            timer += Time.deltaTime;
            float f = Mathf.Clamp01(timer / fadeTime);
            rend.material.SetFloat("_Fade", fadeDirection < 0 ? 1.0f - f : f);
            if (timer >= fadeTime)
            {
                // Disabled before the callback, so the callback may start the next fade.
                enabled = false;
                if (fadeDirection < 0) rend.enabled = false;
                if (onComplete != null) onComplete();
            }
        }

        public void FadeIn(Action onComplete = null)
        {
            Fade(1, onComplete);
        }

        public void FadeOut(Action onComplete = null)
        {
            Fade(-1, onComplete);
        }

        private void Fade(int direction, Action onComplete)
        {
            this.onComplete = onComplete;
            fadeDirection = direction;
            timer = 0.0f;
            enabled = true;
            rend.enabled = true;
            rend.material.SetFloat("_Fade", direction < 0 ? 1.0f : 0.0f);
        }
    }
}
