/*
 * A ring that uses FireStormConnection's opacity fades and reports cursor hover through the Over
 * event. Show fades from 0 to 1 rather than to OpacityMax. Select and Deselect move between 1 and
 * OpacityMax and keep running even while the component is disabled. Cursor out and click do
 * nothing, and the cursor stays default.
 */
using System;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    public class FireStormRing : FireStormConnection, ICursorHandler, IFilteredListener
    {
        public UnityEngine.MeshFilter meshFilter;
        public UnityEngine.Collider collider;

        public event Action<FireStormRing> Over;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Unlike the base Show, this does not stop running fades and always starts from 0.
        /// </summary>
        public override void Show()
        {
            StartCoroutine(ChangeOpacity(0f, 1f));
        }

        public void Select()
        {
            // ignorePause keeps selection feedback animating even while the component is disabled.
            StartCoroutine(ChangeOpacity(1f, OpacityMax, ignorePause: true));
        }

        public void Deselect()
        {
            StartCoroutine(ChangeOpacity(OpacityMax, 1f, ignorePause: true));
        }
        
        public void OnCursorOver()
        {
            if (Over != null)
            {
                Over(this);
            }
        }

        public void OnCursorOut()
        {
        }

        public void OnCursorClick()
        {
        }

        public CursorState GetCursorState()
        {
            return CursorState.Default;
        }
    }
}
