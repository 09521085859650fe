/*
 * Turns cursor calls into Over, Out and Click events, a click sound and an analytics report. Hover
 * events fire only while interactable, and isOver records an Over not yet matched by an Out, so
 * that disabling the button sends the pending Out first. IsClickable blocks only clicks, while
 * IsInteractable blocks hover, clicks and the custom cursor.
 */
using Galtenor.Engine.Audio;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Analytics;
using System;
using UnityEngine;

namespace Galtenor.UI
{
    /// <summary>
    /// The SimpleButton...does what all SimpleButton(s) will do when activated.
    /// </summary>
    public class SimpleButton : MonoBehaviour, ICursorHandler, IFilteredListener
    {
        // SimpleButton Events
        public delegate void SimpleButtonDelegate(SimpleButton btn);

        // Events
        public event SimpleButtonDelegate Click;
        public event SimpleButtonDelegate Over;
        public event SimpleButtonDelegate Out;

        /// <summary>
        /// Null means the default "button_click" sound.
        /// </summary>
        private string audioEvent;
        private Collider myCollider;
        protected IAudioProvider audioProvider;
        /// <summary>
        /// True between an Over and its matching Out.
        /// </summary>
        private bool isOver;

        /***************************************************************************
          Inspector Properties
        ***************************************************************************/
        [Header("Analytics Event")]
        public EventDesc analyticsEvent = EventDesc.Disabled;
        public CursorState cursorState = CursorState.Active;

        /**
         * Object that's passed along to the event handler
         */
        public object Context
        {
            get; set;
        }

        private bool isInteractable = true;
        public virtual bool IsInteractable
        {
            get
            {
                return isInteractable;
            }
            set
            {
                // Sent while isInteractable still holds the old value, so OnCursorOut does not
                // return early and Out fires before the button turns off.
                if (isOver)
                {
                    OnCursorOut();
                }

                isInteractable = value;
            }
        }

        private bool isClickable = true;
        public bool IsClickable
        {
            get
            {
                return isClickable;
            }
            set
            {
                isClickable = value;
            }
        }

        /// <summary>
        /// Fetched with GetComponent on first read and cached; subclasses may assign another.
        /// </summary>
        public virtual Collider Collider
        {
            get
            {
                return myCollider ?? (myCollider = GetComponent<Collider>()); 
            }

            protected set
            {
                myCollider = value;
            }
        }

        /// <summary>
        /// Each call replaces both values; leaving audioEvent out restores the default click sound.
        /// </summary>
        public void SetAudioProvider(IAudioProvider audioProvider, string audioEvent = null)
        {
            this.audioProvider = audioProvider;
            this.audioEvent = audioEvent;
        }

        public virtual void OnCursorOver()
        {
            if (!IsInteractable)
            {
                return;
            }

            if (Over != null)
            {
                Over(this);
            }

            // Set only after the Over handlers have run, and only when interactable.
            isOver = true;
        }

        public virtual void OnCursorOut()
        {
            if (!IsInteractable)
            {
                return;
            }

            if (Out != null)
            {
                Out(this);
            }

            isOver = false;
        }

        public virtual void OnCursorClick()
        {
            // Checked before IsInteractable; a non-clickable button still reacts to hover.
            if (!IsClickable)
            {
                return;
            }

            if (IsInteractable)
            {
                if (Click != null)
                {
                    // Handlers run before the sound and the analytics report, so a handler that
                    // throws stops both.
                    Click(this);
                }

                if (audioProvider != null)
                {
                    if (audioEvent == null)
                        audioProvider.PlayAudio("button_click");
                    else
                        audioProvider.PlayAudio(audioEvent);
                }

                analyticsEvent.Report();
            }
        }

        public virtual CursorState GetCursorState()
        {
            // A disabled button shows the default cursor whatever cursorState says.
            return (IsInteractable) ? cursorState : CursorState.Default;
        }
    }
}
