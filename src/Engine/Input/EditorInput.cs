/*
 * Keyboard and mouse back end: Escape raises back and the left mouse button raises a click, both
 * on the frame the key goes down, and the arrow keys stand in for swipes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Galtenor.Engine.Input
{
    public class EditorInput : BaseInput
    {
        public override void Start()
        {
        }

        public override void Update(List<IInputListener> listeners)
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                OnBack(listeners);

            if (UnityEngine.Input.GetMouseButtonDown(0))
                OnClick(listeners);

            #region Key-based Swiping

            // The chain raises at most one swipe per frame, preferring left, then right, up and
            // down when several arrows go down together.
            if (UnityEngine.Input.GetKeyDown(KeyCode.LeftArrow))
            {
                OnSwipe(listeners, InputType.SwipeLeft);
            }
            else if (UnityEngine.Input.GetKeyDown(KeyCode.RightArrow))
            {
                OnSwipe(listeners, InputType.SwipeRight);
            }
            else if (UnityEngine.Input.GetKeyDown(KeyCode.UpArrow))
            {
                OnSwipe(listeners, InputType.SwipeUp);
            }
            else if (UnityEngine.Input.GetKeyDown(KeyCode.DownArrow))
            {
                OnSwipe(listeners, InputType.SwipeDown);
            }

            #endregion
        }
    }
}
