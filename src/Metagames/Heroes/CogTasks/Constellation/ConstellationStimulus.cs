/*
 * Drives one pooled sphere of the constellation game. The owning ConstellationTask calls Init on
 * each sphere it takes from the pool, then animates it frame by frame through MoveScale, MoveTo,
 * ScaleTo or Explode, passing a progress value t from 0 to 1. Each of these lerps from the stored
 * Position or Scale and writes the result back only when t reaches 1, so the start point stays
 * fixed for the whole animation. Cursor callbacks play hover particles. A click becomes
 * SelectRight or SelectWrong on the task, judged by whether this sphere's colour index is in the
 * task's StarterSet.
 */
using UnityEngine;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Tutorial;
using Galtenor.Tools;

namespace Galtenor.Metagames.Heroes.CogTasks.Constellation
{
    public class ConstellationStimulus : MonoBehaviour, ICursorHandler, IFilteredListener
    {
        [Header("References")]
        public Renderer Renderer;
        public TutorialHighlight Highlight;
        public Renderer symbolRenderer;

        [Header("Effects")]
        public ParticleSystem[] psIdle;
        public ParticleSystem[] psHover;
        public ParticleSystem[] psFire;

        public int Index { get; private set; }
        public Vector3 Position { get; private set; }
        public int PositionIndex { get; private set; }
        public bool IsHighlightable
        {
            get { return isHighlightable; }
            set { isHighlightable = value; }
        }
        public Vector3 TargetPosition { get; set; } // position where star should move to

        private float Scale; // we store default scale, then change localScale
        private ConstellationTask Task;
        private bool isHighlightable = false;
        /// <summary>
        /// Sizes captured once in Awake and passed back into every SetScale call for the matching
        /// effect array.
        /// </summary>
        private float[] psIdleSizes;
        private float[] psHoverSizes;
        private float[] psFireSizes;
        private Transform cameraTransform;

        #region Monobehaviour

        void Awake()
        {
            psIdle.StoreSizes(ref psIdleSizes);
            psHover.StoreSizes(ref psHoverSizes);
            psFire.StoreSizes(ref psFireSizes);
            // Camera.main is cached once, so a camera tagged MainCamera must exist when the sphere
            // awakes; Update turns the sphere to face it every frame.
            cameraTransform = Camera.main.transform;
        }

        private void Update()
        {
            transform.LookAt(cameraTransform);
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Resets a pooled instance for reuse. Highlighting is always switched off here, so a
        /// caller that wants a clickable sphere sets IsHighlightable after Init, as SpawnBranches
        /// does.
        /// </summary>
        public void Init(ConstellationTask task, int index, Material material, Material symbolMaterial, Vector3 position, int positionIndex, float scale, bool playIdle)
        {
            Task = task;
            Index = index;
            Scale = scale;
            transform.localScale = Vec3.UniformScale(scale);
            // Position is the lerp origin for MoveTo and MoveScale, so it has to match the
            // transform at the start of every move.
            Position = transform.localPosition = position;
            PositionIndex = positionIndex;
            isHighlightable = false;
            // Effects
            psIdle.SetColor(material.color);
            psIdle.SetScale(scale, psIdleSizes);
            psHover.SetScale(scale, psHoverSizes);
            psFire.SetScale(scale, psFireSizes);
            if (playIdle) psIdle.Play(); else psIdle.Stop(true);
            SetMaterial(material, symbolMaterial);
        }

        public void FireEffect()
        {
            psFire.Play();
        }

        public void IdleEffect()
        {
            psIdle.Play();
        }

        public void StopAllEffects()
        {
            psIdle.Stop();
            psHover.Stop();
            psFire.Stop();
        }

        public void SetMaterial(Material material, Material symbolMaterial = null)
        {
            Renderer.material = material;
            symbolRenderer.enabled = symbolMaterial != null;
            symbolRenderer.material = symbolMaterial;
        }

        /// <summary>
        /// Scale is set to t itself, not to a fraction of Scale. The spawn phase passes values from
        /// 0.1 to 1, so the sphere ends at unit scale. Example: t = 0.55 puts the sphere 55% of the
        /// way from Position to TargetPosition at scale 0.55.
        /// </summary>
        public void MoveScale(float t)
        {
            var newPos = Vector3.Lerp(Position, TargetPosition, t);
            transform.localPosition = newPos;
            transform.localScale = Vec3.UniformScale(t);

            if (t >= 1f)
            {
                Position = newPos;
            }
        }

        /// <summary>
        /// positionIndex is stored at once, while Position only updates at t &gt;= 1; until then
        /// each call interpolates from the same start point.
        /// </summary>
        public void MoveTo(Vector3 dest, float t, int positionIndex)
        {
            PositionIndex = positionIndex;
            transform.localPosition = Vector3.Lerp(Position, dest, t);
            if (t >= 1f)
            {
                Position = transform.localPosition;
            }
        }

        /// <summary>
        /// Keeps the idle particles in step with the new size. Example: Scale 1, size 1.2 and t 0.5
        /// give 1.1, and Scale becomes 1.2 only at t = 1.
        /// </summary>
        public void ScaleTo(float size, float t)
        {
            var newScale = Mathf.Lerp(Scale, size, t);;
            transform.localScale = Vec3.UniformScale(newScale);
            psIdle.SetScale(newScale, psIdleSizes);
            if (t >= 1f)
            {
                Scale = newScale;
            }
        }

        /// <summary>
        /// Scale is never committed here, so the shrink always runs from the last committed Scale
        /// down to zero. SpawnBranches later returns the sphere to the pool instead of restoring
        /// its size.
        /// </summary>
        public void Explode(float t)
        {
            transform.localScale = Vec3.UniformScale(Mathf.Lerp(Scale, 0f, t));
        }
        #endregion
        #region ICursorHandler
        public void OnCursorOver()
        {
            if (isHighlightable) psHover.Play();
        }

        public void OnCursorOut()
        {
            psHover.Stop(false);
        }

        public void OnCursorClick()
        {
            // Clicks count only during Select while highlightable, and the current node cannot be
            // picked as its own answer.
            if (Task.State != ConstellationTask.TaskState.Select || !isHighlightable || Task.NodeStimulus == this)
            {
                return;
            }

            // The pick is right when this sphere's colour index is one of the remembered starter
            // colours. GenerateBranchIndices inserts one starter colour among the branches.
            if (Task.StarterSet.IndexOf(Index) >= 0)
            {
                Task.SelectRight(this);
            }
            else
            {
                Task.SelectWrong(this);
            }
        }

        /// <summary>
        /// Shows the active cursor under the same state and highlight conditions that let a click
        /// through; the node check is left out because ChangeNode already clears the node's
        /// highlight.
        /// </summary>
        public CursorState GetCursorState()
        {
            return Task.State == ConstellationTask.TaskState.Select && isHighlightable ? CursorState.Active : CursorState.Default;
        }
        #endregion
        #region IFilteredListener
        #endregion
    }
}
