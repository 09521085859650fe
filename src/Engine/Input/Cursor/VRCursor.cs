/*
 * Gaze or controller cursor for VR. Each frame it casts a ray from a pointer transform, finds the
 * nearest ICursorHandler up the hierarchy of whatever was hit, and places and scales its sprites
 * according to Mode. Changes of hovered handler are sent as CursorOut and CursorOver through
 * InputController's filters; an over that the filters block is held in NotPassedOver and delivered
 * later, when the controller reports a CursorOver refilter. Clicks arrive through
 * IInputClickListener and are forwarded to the hovered handler as CursorClick. The handler's
 * cursor state drives a looping coroutine that pushes the front sprites outward and back.
 */
using System.Collections;
using Galtenor.Engine.Metagames;
using UnityEngine;

namespace Galtenor.Engine.Input.Cursor
{
    public class VRCursor : MonoBehaviour, ICursor, IFilteredListener, IInputClickListener, IInputListener
    {
        public enum CursorMode
        {
            Dynamic,      // projectable surface
            DynamicLayer, // projectable surfaces of selected LAYER
            FixedDepth,   // fixed distance
            Mixed         // mixed mode
        };

        [System.Serializable]
        public class CursorColor
        {
            /// <summary>
            /// Colour pair for one metagame; an entry with MetagameKind.Unknown acts as the
            /// fallback in GetColor.
            /// </summary>
            public MetagameKind metagame;
            public Color back;
            public Color front;
        }

        [Header("Props")]
        public Transform container;
        public SpriteRenderer[] renderers;

        public TextMesh fpsText;

        [Header("Coloring")]
        public Material spritesMaterial;
        public SpriteRenderer[] back;
        public SpriteRenderer[] front;
        public CursorColor[] colors;

        [Header("Mode & Settings")]
        public CursorMode Mode = CursorMode.FixedDepth;
        public float FixedDepth = 3f;
        public float TargetOffset = 0.1f;
        /// <summary>
        /// Unity layer index (not a mask), compared with the hit object's layer in DynamicLayer
        /// mode.
        /// </summary>
        public int TargetLayer = 8;

        [Header("Smoothing")]
        public bool smoothingEnabled = true;
        public float smoothTime = 0.05f;
        /// <summary>
        /// When set, smoothTime is scaled by the measured frame rate relative to expectedFps; see
        /// the Mixed case in Update.
        /// </summary>
        public bool smoothTimeFramerateAdjust = true;
        public float expectedFps = 30;

        [Header("Animation")]
        public float animationTime = 0.3f;
        /// <summary>
        /// Factor by which each front sprite's rest offset is stretched for the far animation key.
        /// </summary>
        public float animationMult = 1.3f;

        [Header("FPS Counter")]
        public bool fpsEnableCounter;
        public float fpsUpdateInterval = 0.5f;

        private IPointerTransform pointerTransform;

        /// <summary>
        /// Handler currently under the ray; NotPassedOver is a handler whose CursorOver the filters
        /// refused and that still awaits delivery.
        /// </summary>
        private ICursorHandler Target = null;
        private ICursorHandler NotPassedOver = null;

        private Transform myTransform;
        private Vector3 initScale;
        /// <summary>
        /// Velocities carried between frames by Vector3.SmoothDamp for position and container
        /// scale.
        /// </summary>
        private Vector3 cursorVelocity;
        private Vector3 cursorScaleVelocity;
        /// <summary>
        /// Smoothed frame time; -1 means no sample yet, so the first smoothed Mixed frame seeds it
        /// directly.
        /// </summary>
        private float deltaTime = -1;

        /// <summary>
        /// -1 makes the first UpdateFpsCounter call reset the counters instead of counting.
        /// </summary>
        private int fpsFramesCounter = -1;
        private int fpslastValue;
        private float fpsFramesDeltaTime;

        private InputController inputController;
        private GvrController gvrController;

        private interface IPointerTransform
        {
            Vector3 Forward { get; }
            Vector3 Position { get; }
            void Update();
        }

        /// <summary>
        /// Pointer that follows a transform's own forward and position; used when the editor
        /// override points the cursor with the main camera.
        /// </summary>
        private class SimplePointerTransform : IPointerTransform
        {
            private Transform tr;

            public SimplePointerTransform(Transform tr)
            {
                this.tr = tr;
            }

            public Vector3 Forward { get { return tr.forward; } }
            public void Update() { }
            public Vector3 Position { get { return tr.position; } }
        }

        private IPointerTransform AcquireGoogleVrControllerTransform(Transform camTransform)
        {
            return new GvrPointerTransform(camTransform);
        }

        private void CreatePointerTransfor(Camera camera)
        {
            pointerTransform = AcquireGoogleVrControllerTransform(camera.transform);
        }

        public void SetEditorOverridePointerTransform(bool @override)
        {
            if (@override) {
                pointerTransform = new SimplePointerTransform(Camera.main.transform);
            }
            else {
                // Editor un-overridden, use the controller pointer
                CreatePointerTransfor(Camera.main);
            }
        }

        /// <summary>
        /// Controller pointer: the ray starts at the camera's position, and its direction is the
        /// camera rotation captured at construction, rotated by the controller orientation and then
        /// by a fixed 15 degree pitch about X.
        /// </summary>
        private class GvrPointerTransform : IPointerTransform
        {
            private Transform camTransform;
            private Quaternion camInitialOrientation;
            private Quaternion cursorDelta = Quaternion.Euler(15, 0, 0);

            public GvrPointerTransform(Transform camTransform)
            {
                this.camTransform = camTransform;
                camInitialOrientation = camTransform.rotation;
            }

            private Vector3 GetForward()
            {
                var rot = camInitialOrientation * GvrController.Orientation * cursorDelta;
                return rot * Vector3.forward;
            }

            public Vector3 Forward { get { return GetForward(); } }
            /// <summary>
            /// Recentering re-captures the camera rotation as the new base, so the controller's
            /// reset orientation lines up with where the camera now faces.
            /// </summary>
            public void Update()
            {
                if (GvrController.Recentered)
                {
                    camInitialOrientation = camTransform.rotation;
                }
            }

            public Vector3 Position { get { return camTransform.position; } }
        }

        private void Awake()
        {
            myTransform = transform;
            initScale = container.localScale;

            Camera cam = Camera.main;

            // The pointer must exist before the first Update reads it, so Awake builds the
            // controller version from the main camera.
            CreatePointerTransfor(cam);

            // Works on a copy, so changing its render queue does not alter the shared asset; queue
            // 5000 draws the cursor sprites after anything in a lower queue.
            spritesMaterial = new Material(spritesMaterial);
            spritesMaterial.renderQueue = 5000;

            // Assign the loaded material
            foreach (SpriteRenderer renderer in renderers)
                renderer.sharedMaterial = spritesMaterial;

            // Cache the animation keys
            animationKeys = new Vector3[front.Length, 2];
            // Each front sprite gets two keys: its rest position, and the same XY direction with
            // its length times animationMult, z dropped. Example: rest (0.1, 0.1, 0) with
            // multiplier 1.3 gives (0.13, 0.13, 0).
            for (int i = 0; i < front.Length; i++)
            {
                Vector3 key0 = front[i].transform.localPosition;
                float angle = Mathf.Atan2(key0.y, key0.x);
                float length = key0.magnitude * animationMult;
                animationKeys[i, 0] = key0;
                animationKeys[i, 1] = new Vector3(length * Mathf.Cos(angle), length * Mathf.Sin(angle), 0);
            }

            waitEndFrame = new WaitForEndOfFrame();

            // Registers as a click listener and subscribes to filter changes; OnDestroy undoes all
            // three.
            inputController = InputController.Instance;
            inputController.AddListener(this);
            inputController.OnRefiltered += HandleInputRefiltered;
            inputController.OnFiltersAdded += HandleFiltersAdded;

            fpsText.gameObject.SetActive(fpsEnableCounter);
            if (fpsEnableCounter)
                AttachFpsCounterToCamera();

            SetColor(MetagameKind.Unknown);
        }

        private void AttachFpsCounterToCamera()
        {
            var tr = fpsText.transform;
            // Parents to the camera without keeping world position, so the counter sits FixedDepth
            // ahead of the view.
            tr.SetParent(Camera.main.transform, false);
            tr.localPosition = new Vector3(0, 0, FixedDepth);
        }

        private void OnDestroy()
        {
            inputController.OnRefiltered -= HandleInputRefiltered;
            inputController.OnFiltersAdded -= HandleFiltersAdded;
            inputController.RemoveListener(this);
        }

        public void SetAlpha(float alpha)
        {
            foreach (SpriteRenderer renderer in renderers)
            {
                Color color = renderer.color;
                color.a = alpha;
                renderer.color = color;
            }
        }

        public void SetColor(MetagameKind metagame)
        {
            CursorColor color = GetColor(metagame);
            foreach (SpriteRenderer renderer in front)
            {
                renderer.color = color.front;
            }
            foreach (SpriteRenderer renderer in back)
            {
                renderer.color = color.back;
            }
        }

        /// <summary>
        /// Returns the first entry whose metagame matches; without one, the last Unknown entry
        /// seen, or null if there is none.
        /// </summary>
        private CursorColor GetColor(MetagameKind metagame)
        {
            CursorColor defaultClr = null;
            foreach (var clr in colors)
            {
                if (clr.metagame == metagame)
                    return clr;

                if (clr.metagame == MetagameKind.Unknown)
                    defaultClr = clr;
            }
            return defaultClr;
        }

        public void SetLayerMask(int layerMask)
        {
            this.layerMask = layerMask;
        }

        public void SetDefaultLayerMask()
        {
            layerMask = -1 - (1 << 2); // -1 - (all layer minus IngnoreRaycast layer)
        }

        /// <summary>
        /// Walks from the hit transform up through its parents and returns the nearest
        /// ICursorHandler, so a collider on a child still reaches a handler on an ancestor.
        /// </summary>
        private ICursorHandler GetCursorHandlerInParent(Transform tr)
        {
            do
            {
                ICursorHandler handler = tr.GetComponent<ICursorHandler>();
                if (handler != null)
                    return handler;

                tr = tr.parent;
            } while (tr != null);
            return null;
        }

        /// <summary>
        /// The first call resets; later calls count frames and time, and once fpsUpdateInterval has
        /// passed show frames over time with one decimal, e.g. 59.84 fps becomes 598 and the text
        /// 59.8.
        /// </summary>
        private void UpdateFpsCounter()
        {
            if (fpsFramesCounter < 0)
            {
                fpsFramesCounter = 0;
                fpsFramesDeltaTime = 0;
                fpslastValue = 0;
                fpsText.text = "0";
            }
            else
            {
                fpsFramesCounter++;
                fpsFramesDeltaTime += Time.deltaTime;
                if (fpsFramesDeltaTime >= fpsUpdateInterval)
                {
                    float fps = (float)fpsFramesCounter / fpsFramesDeltaTime;
                    if (fps != fpslastValue)
                    {
                        fpslastValue = Mathf.RoundToInt(fps * 10);
                        fpsText.text = string.Format("{0}.{1}", fpslastValue / 10, fpslastValue % 10);
                    }
                    fpsFramesCounter = 0;
                    fpsFramesDeltaTime = 0;
                }
            }
        }

        void Update()
        {
            if (fpsEnableCounter)
                UpdateFpsCounter();

            // Updated before Forward is read, so a recenter takes effect this frame.
            pointerTransform.Update();

            Vector3 forward = pointerTransform.Forward;
            Vector3 position = pointerTransform.Position;

            RaycastHit hitResult;
            // Infinite-length ray filtered by layerMask; a miss clears the target through
            // HandleTarget(null).
            bool hit = Physics.Raycast(new Ray(position, forward), out hitResult, Mathf.Infinity, layerMask);
            if (hit)
            {
                ICursorHandler handler = GetCursorHandlerInParent(hitResult.transform);
                HandleTarget(handler);
            }
            else
            {
                HandleTarget(null);
            }
            // Renderers are turned on each frame, and the Dynamic modes turn them off again when
            // they have nothing to sit on.
            EnableRenderers();

            switch (Mode)
            {
                case CursorMode.Dynamic:
                    if (hit)
                    {
                        // Pulls the cursor back along the ray by TargetOffset so it is drawn in
                        // front of the hit surface.
                        myTransform.position = hitResult.point + -forward * TargetOffset;
                        myTransform.forward = forward;
                    }
                    else
                        EnableRenderers(false);
                    break;
                case CursorMode.DynamicLayer:
                    if (hit && hitResult.transform.gameObject.layer == TargetLayer)
                    {
                        myTransform.position = hitResult.point + -forward * TargetOffset;
                        myTransform.forward = forward;
                    }
                    else
                        EnableRenderers(false);
                    break;
                case CursorMode.FixedDepth:
                    myTransform.position = position + forward * FixedDepth;
                    myTransform.forward = forward;
                    break;
                case CursorMode.Mixed:
                    // Distance to the hit minus the offset, clamped to at most FixedDepth; with
                    // no hit the cursor sits at FixedDepth, so dist is FixedDepth.
                    float dist = hit ? Mathf.Clamp(Vector3.Distance(position, hitResult.point) - TargetOffset, 0, FixedDepth) : FixedDepth;
                    Vector3 targetPosition;
                    // Example with FixedDepth 3 and TargetOffset 0.1: a hit at distance 2 gives
                    // dist 1.9, so the cursor sits 0.1 before the hit; a hit at 5 clamps dist to 3
                    // and the cursor stays at the fixed depth.
                    if (hit && dist < FixedDepth)
                    {
                        targetPosition = hitResult.point + -forward * TargetOffset;
                    }
                    else
                    {
                        targetPosition = position + forward * FixedDepth;
                    }
                    // Scale grows in proportion to distance, so the cursor keeps the same apparent
                    // size: dist 1.9 gives initScale times about 0.63, and FixedDepth gives
                    // initScale.
                    Vector3 scale = initScale * dist / FixedDepth;
                    if (smoothingEnabled)
                    {
                        float timeStep;
                        if (smoothTimeFramerateAdjust)
                        {
                            if (deltaTime < 0)
                            {
                                deltaTime = Time.deltaTime;
                            }
                            else
                            {
                                // Exponential moving average of frame time, moving 5% toward each
                                // new sample.
                                deltaTime += (Time.deltaTime - deltaTime) * 0.05f;
                            }
                            float fps = 1 / deltaTime;
                            // Example: smoothTime 0.05, expectedFps 30 and a measured 60 fps give
                            // a time step of 0.025.
                            timeStep = smoothTime * expectedFps / fps;
                        }
                        else
                        {
                            timeStep = smoothTime;
                        }
                        myTransform.position = Vector3.SmoothDamp(myTransform.position, targetPosition, ref cursorVelocity, timeStep);
                        container.localScale = Vector3.SmoothDamp(container.localScale, scale, ref cursorScaleVelocity, timeStep);
                    }
                    else
                    {
                        myTransform.position = targetPosition;
                        container.localScale = scale;
                    }
                    myTransform.forward = forward;
                    break;
            }
        }

        private void EnableRenderers(bool enable = true)
        {
            foreach (SpriteRenderer renderer in renderers)
                renderer.enabled = enable;
        }

        /// <summary>
        /// Delivers a postponed CursorOver only if the handler it was refused for is still the
        /// target, then applies that handler's cursor state.
        /// </summary>
        private void TryPostponedOver()
        {
            if (Target != null && NotPassedOver != null && object.ReferenceEquals(Target, NotPassedOver))
            {
                InputController.Instance.FilterAction(Target, InputType.CursorOver, Target.OnCursorOver);
                NotPassedOver = null;
                SetState(Target.GetCursorState());
            }
        }

        /// <summary>
        /// Runs after a frame in which filters were added or input was disabled. If the target can
        /// no longer receive CursorOut, it is told directly, bypassing the filters, and dropped.
        /// The check passes false so the Filtered event is not raised.
        /// </summary>
        private void HandleFiltersAdded(FilteredInput input)
        {
            if (Target != null && !input.PassFilters(Target, InputType.CursorOut, false))
            {
                Target.OnCursorOut();
                Target = null;
            }
        }

        private void HandleInputRefiltered(IFilteredListener listener, InputType inputType)
        {
            // Only CursorOver refilters, including the one raised when input is re-enabled, can
            // unblock a postponed over.
            if (inputType == InputType.CursorOver)
            {
                TryPostponedOver();
            }
        }

        /// <summary>
        /// A new handler first causes CursorOut for the old one and a reset state, then CursorOver;
        /// the same handler again does nothing.
        /// </summary>
        private void HandleTarget(ICursorHandler handler)
        {
            if (handler != null)
            {
                if (handler != Target)
                {
                    if (Target != null)
                    {
                        InputController.Instance.FilterAction(Target, InputType.CursorOut, Target.OnCursorOut);
                        SetState(CursorState.Default);
                    }
                    Target = handler;
                    // A refused over is remembered rather than dropped, and the state stays at
                    // default until TryPostponedOver delivers it.
                    if (!InputController.Instance.FilterAction(Target, InputType.CursorOver, Target.OnCursorOver))
                    {
                        NotPassedOver = handler;
                    }
                    else
                    {
                        SetState(Target.GetCursorState());
                    }
                }
            }
            else if (Target != null)
            {
                InputController.Instance.FilterAction(Target, InputType.CursorOut, Target.OnCursorOut);
                Target = null;
                SetState(CursorState.Default);
            }
        }

        private int layerMask = -1 - (1 << 2);

        #region State

        /// <summary>
        /// Per front sprite: index 0 is the rest position and index 1 the stretched position;
        /// filled in Awake.
        /// </summary>
        private Vector3[,] animationKeys;
        private Coroutine animationRoutine;
        private WaitForEndOfFrame waitEndFrame;

        void SetState(CursorState state)
        {
            // Stopping mid-animation snaps the sprites back to rest, so a new state starts from
            // the rest pose.
            if (animationRoutine != null)
            {
                StopCoroutine(animationRoutine);
                for (int i = 0; i < front.Length; i++)
                    front[i].transform.localPosition = animationKeys[i, 0];
            }

            // Only Active animates; any other state leaves the sprites at rest.
            switch (state)
            {
                case CursorState.Active:
                    animationRoutine = StartCoroutine(AnimationRoutine(animationTime));
                    break;
            }
        }

        /// <summary>
        /// Loops until stopped, moving between the keys over time seconds and then reversing.
        /// elapsed keeps the overshoot past each leg, so with time 0.3 an elapsed of 0.32 starts
        /// the return leg at 0.02.
        /// </summary>
        IEnumerator AnimationRoutine(float time, int dir = 1)
        {
            float elapsed = 0;
            while (true)
            {
                while (elapsed < time)
                {
                    elapsed += Time.deltaTime;
                    float t = Mathf.Clamp01(elapsed / time);
                    if (dir < 0)
                        t = 1f - t;
                    for (int i = 0; i < front.Length; i++)
                        front[i].transform.localPosition = Vector3.Lerp(animationKeys[i, 0], animationKeys[i, 1], t);
                    // Yields once per frame, resuming after rendering.
                    yield return waitEndFrame;
                }
                elapsed -= time;
                dir *= -1;
            }
        }


        #endregion State

        /// <summary>
        /// The click reaches the hovered handler only if it passes the CursorClick filter.
        /// </summary>
        public void OnClick()
        {
            if (Target != null)
            {
                InputController.Instance.FilterAction(Target, InputType.CursorClick, Target.OnCursorClick);
            }
        }
    }
}
