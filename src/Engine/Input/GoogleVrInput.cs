using System;
using UnityEngine;
using System.Collections.Generic;

namespace Galtenor.Engine.Input
{
    /// <summary>
    /// Daydream controller through the project's input axes: the touchpad click is the "Tap"
    /// button (a click on release), the touch position the Horizontal and Vertical axes (both 0
    /// while untouched) and the app button Escape. A touch that travels far enough swipes in its
    /// main direction. While the exit popup is allowed, the app button opens the given popup
    /// instead of going back; with none given it always goes back.
    /// </summary>
    public class GoogleVrInput : BaseInput
    {
        private const float SwipeDistance = 0.5f;

        private Action exitGamePopup;
        private bool touching;
        private Vector2 touchStart;
        private Vector2 touchLast;

        public GoogleVrInput(Action exitGamePopup)
        {
            this.exitGamePopup = exitGamePopup;
        }

        public override void Start()
        {
        }

        public override void Update(List<IInputListener> listeners)
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            {
                if (AllowExitGamePopup && exitGamePopup != null)
                    exitGamePopup();
                else
                    OnBack(listeners);
            }

            if (UnityEngine.Input.GetButtonUp("Tap"))
                OnClick(listeners);

            Vector2 touch = new Vector2(UnityEngine.Input.GetAxis("Horizontal"), UnityEngine.Input.GetAxis("Vertical"));
            if (touch.x != 0f || touch.y != 0f)
            {
                if (!touching)
                    touchStart = touch;
                touching = true;
                touchLast = touch;
            }
            else if (touching)
            {
                // The swipe is judged when the finger lifts, from the first to the last touched point.
                touching = false;
                OnSwipe(listeners, touchLast - touchStart, SwipeDistance);
            }
        }
    }
}
