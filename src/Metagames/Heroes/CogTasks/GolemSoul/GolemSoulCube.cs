/*
 * The task calls Init on each stone, pooled ones included, before using it. From then on, cursor
 * events check the task's CanInteract to pick the material and the cursor look, while clicks go to
 * the task whatever CanInteract says. Materials are swapped through sharedMaterial, so the task's
 * own materials are assigned directly.
 */
using Galtenor.Engine.Audio;
using Galtenor.Engine.Input.Cursor;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    /// <summary>
    /// One stone of the figure: it lights up under the cursor while the task accepts answers and
    /// reports clicks to the task.
    /// </summary>
    public class GolemSoulCube : MonoBehaviour, ICursorHandler
    {
        public float size = 1f;
        public Renderer cubeRenderer;
        public AudioSpeaker speaker;

        /// <summary>
        /// This is cached in Awake, which must run before Init because Init scales through it.
        /// Unity does not serialize it.
        /// </summary>
        [System.NonSerialized]
        public Transform myTransform;

        private GolemSoulTask task;
        private bool isOver;

        public CubicCoords Coords { get; private set; }
        public bool IsAdded { get; private set; }
        public CubeSide SidePreferred { get; set; }

        void Awake()
        {
            myTransform = transform;
        }

        /// <summary>
        /// Pooled stones come back shrunk by the removal animation, so the scale is reset here.
        /// </summary>
        public void Init(GolemSoulTask task, bool additional, CubicCoords c)
        {
            this.task = task;
            IsAdded = additional;
            Coords = c;
            SidePreferred = CubeSide.Invalid;
            isOver = false;
            myTransform.localScale = Vector3.one;
            UpdateColor();
        }

        public void SetWrong()
        {
            cubeRenderer.sharedMaterial = task.cubeWrongMaterial;
        }

        public void UpdateColor()
        {
            // A material set by SetWrong stays until the next call here.
            cubeRenderer.sharedMaterial = isOver && task.CanInteract ? task.cubeHighlightedMaterial : task.cubeStdMaterial;
        }

        #region ICursorHandler implementation

        public void OnCursorOver()
        {
            // This is kept even while interaction is off, so a later UpdateColor shows the
            // highlight if the cursor is still over the stone.
            isOver = true;
            if (task.CanInteract)
            {
                UpdateColor();
                task.OnCubeHighlight(this);
            }
        }

        public void OnCursorOut()
        {
            isOver = false;
            if (task.CanInteract)
            {
                UpdateColor();
            }
        }

        public void OnCursorClick()
        {
            task.OnCubeClicked(this);
        }

        public CursorState GetCursorState()
        {
            return task.CanInteract ? CursorState.Active : CursorState.Default;
        }

        #endregion
    }
}
