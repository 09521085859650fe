/*
 * Touch-based cursor that acts on each click the input controller reports. It casts a ray from the
 * main camera through the first touch and sends a click to the nearest cursor handler on the hit
 * object or its parents. It registers itself as a listener in Awake, removes itself in OnDestroy,
 * and hides its visual container at start. The raycast layer mask can be replaced and restored at
 * run time.
 */
using Galtenor.Engine.Metagames;
using UnityEngine;

namespace Galtenor.Engine.Input.Cursor
{
    public class TabletCursor : MonoBehaviour, ICursor, IFilteredListener, IInputClickListener, IInputListener
    {
        [Header("Props")]
        public Transform container;
        public SpriteRenderer[] renderers;
        public TextMesh fpsText;

        [Header("Coloring")]
        public Material spritesMaterial;
        public SpriteRenderer[] back;
        public SpriteRenderer[] front;
        public CursorColor[] colors;

        [System.Serializable]
        public class CursorColor
        {
            public MetagameKind metagame;
            public Color back;
            public Color front;
        }

        public enum CursorMode { Dynamic, DynamicLayer, FixedDepth, Mixed }

        [Header("Mode & Settings")]
        public CursorMode Mode = CursorMode.FixedDepth;

        public float FixedDepth = 3;
        public float TargetOffset = 0.1f;
        public int TargetLayer = 8;

        [Header("Smoothing")]
        public bool smoothingEnabled = true;
        public float smoothTime = 0.05f;
        public bool smoothTimeFramerateAdjust = true;
        public float expectedFps = 30;

        [Header("Animation")]
        public float animationTime = 0.3f;
        public float animationMult = 1.3f;

        [Header("FPS Counter")] 
        public bool fpsEnableCounter = false;
        public float fpsUpdateInterval = 0.5f;

        private InputController inputController;
        /// <summary>
        /// All layers except layer 2, Unity's built-in Ignore Raycast layer.
        /// </summary>
        private int layerMask = ~(1 << 2);

        private void Awake()
        {
            inputController = InputController.Instance;
            inputController.AddListener(this);
            container.gameObject.SetActive(false);
        }

        private ICursorHandler FindTarget()
        {
            // Uses touch index 0 and Camera.main, so it expects an active touch and a camera
            // tagged MainCamera.
            var ray = Camera.main.ScreenPointToRay(UnityEngine.Input.GetTouch(0).position);

            RaycastHit hit;
            // Unlimited distance; the nearest collider hit decides the target.
            var hasHit = Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask);

            if (hasHit)
            {
                return GetCursorHandlerInParent(hit.transform);
            }

            return null;
        }

        /// <summary>
        /// Checks the hit transform itself first, then each ancestor up to the root; returns null
        /// if none carries an ICursorHandler.
        /// </summary>
        private ICursorHandler GetCursorHandlerInParent(Transform tr)
        {
            do
            {
                var handler = tr.GetComponent<ICursorHandler>();

                if (handler != null) return handler;

                tr = tr.parent;
            }
            while (tr != null);

            return null;
        }

        public void OnClick()
        {
            ICursorHandler target = FindTarget();

            if (target != null)
            {
                // The click is not called directly; it goes through the input controller's
                // FilterAction together with the target and the CursorClick input type.
                InputController.Instance.FilterAction(target, InputType.CursorClick, target.OnCursorClick);
            }
        }

        public void SetAlpha(float alpha)
        {
        }

        public void SetColor(MetagameKind metagame)
        {
        }

        /// <summary>
        /// Replaces the mask used by later raycasts until SetDefaultLayerMask restores the default.
        /// </summary>
        public void SetLayerMask(int layerMask)
        {
            this.layerMask = layerMask;
        }

        public void SetDefaultLayerMask()
        {
            layerMask = ~(1 << 2);
        }

        private void OnDestroy()
        {
            inputController.RemoveListener(this);
        }
    }
}
