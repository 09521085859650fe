/*
 * One tile of the memory cube. It keeps the material it was initialised with, so a temporary look
 * set through SetMaterial can be undone by RestoreMaterial. It raises Click on cursor clicks only
 * while it is active and not yet revealed. Reveal marks the tile so that later clicks on it are
 * ignored.
 */
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Proto.MemCube
{
    public class MemCubeStimulus : MonoBehaviour, ICursorHandler, IFilteredListener
    {
        public Renderer Renderer;

        public bool IsTarget { get; set; }
        public bool IsRevealed { get; private set; }
        public Vector2 Position { get; private set; }

        private bool IsActive;
        private Material Material;

        public void Init(Material material, Vector2 position, bool isActive)
        {
            IsActive = isActive;
            Position = position;
            Material = material;
            IsTarget = false;
            IsRevealed = false;

            SetMaterial(material);
        }

        public void SetMaterial(Material material)
        {
            Renderer.material = material;
        }

        public void RestoreMaterial()
        {
            SetMaterial(Material);
        }

        public void Reveal(Material material)
        {
            IsRevealed = true;
            SetMaterial(material);
        }

        public void OnCursorOver() { }
        public void OnCursorOut() { }

        /// <summary>
        /// Inactive and revealed tiles stay silent, so each target can score at most once.
        /// </summary>
        public void OnCursorClick()
        {
            if (IsActive && !IsRevealed)
                if (Click != null)
                    Click(this);
        }

        public CursorState GetCursorState()
        {
            return CursorState.Active;
        }

        public event Action<MemCubeStimulus> Click;
    }
}
