/*
 * Draws attention to a scene object with a pooled particle effect and can turn or move that object
 * relative to the main camera. Start caches the camera, and Init places the object. Show spawns
 * and plays an effect, which Hide stops and returns to its pool, either when called or after the
 * effect's duration. Setting disable makes Init, Show and the effect part of Hide do nothing.
 */
using UnityEngine;
using System.Collections;
using Galtenor.Tools;
using UnityEngine.UI;

namespace Galtenor.Tutorial
{
    public class TutorialHighlight : MonoBehaviour
    {
        [Header("Identity")]
        public string highlightId;
        public bool disable;

        [Header("Appearance")]
        public float StartSize = 7f;

        [Header("Positioning")]
        public bool cameraLook;
        public bool alignAnchor;
        public Transform anchor;
        /// <summary>
        /// How far from the anchor, toward the camera, the highlight is placed when alignAnchor is
        /// set.
        /// </summary>
        public float alignRadius = 0.5f;

        private ParticleSystem Effect;
        private PrefabsPool EffectsPool;
        private WaitForSeconds WaitForHide;

        private Transform cameraTransform;

        public virtual Vector3 MarkerPosition
        {
            get {
                return transform.position;
            }
        }

        public virtual Quaternion MarkerRotation
        {
            get {
                return transform.rotation;
            }
        }

        void Start()
        {
            cameraTransform = Camera.main.transform;
        }

        #region Public API

        public void Init()
        {
            if (disable) return;
            SetPosition();
        }

        /// <summary>
        /// With alignAnchor, the object sits on the line from the anchor to the camera, e.g. a
        /// radius of 0.5 puts it half a unit in front of the anchor as seen from the camera. Start
        /// must have run so that cameraTransform is set.
        /// </summary>
        void SetPosition()
        {
            if (cameraLook)
            {
                transform.LookAt(cameraTransform);
            }

            if (alignAnchor && anchor != null)
            {
                var distance = cameraTransform.position - anchor.position;
                transform.position = anchor.position + distance.normalized * alignRadius;
            }
        }

        public void Show(PrefabsPool pool)
        {
            if (disable) return;

            EffectsPool = pool;
            Effect = pool.SpawnRandomOne<ParticleSystem>();
            // Passing false keeps the effect's local transform, so the effect is placed relative
            // to the highlight.
            Effect.transform.SetParent(transform, false);

            // AutoHide waits for the length of one run of the effect.
            WaitForHide = new WaitForSeconds(Effect.duration);
            SetStartSize(StartSize);

            Effect.Play();
            StartCoroutine(AutoHide());
        }

        /// <summary>
        /// Applies the size to the spawned system and to every nested one.
        /// </summary>
        void SetStartSize(float value)
        {
            var systems = Effect.GetComponentsInChildren<ParticleSystem>();
            foreach(var system in systems)
            {
                system.startSize = value;
            }
        }

        IEnumerator AutoHide()
        {
            yield return WaitForHide;
            Hide();
        }

        public void Hide()
        {
            // Stops the pending AutoHide even when disabled, so a manual Hide cancels it.
            StopAllCoroutines();

            if (disable) return;

            if (Effect != null)
            {
                Effect.Stop();
                EffectsPool.Recycle(Effect);
                Effect = null;
            }
        }
        #endregion
    }
}
