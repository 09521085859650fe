/*
 * Abstract base for the platform input back ends. A subclass polls its device in Update and turns
 * what it sees into back, click, swipe and drag events by calling the protected On* helpers with
 * the listener list it was given. Each helper picks the listeners of the matching interface and
 * copies them into a reused list. It then delivers the event through
 * InputController.Instance.FilterAction, so the active filters decide who receives it; drag moves
 * and clicks on the Cursor type skip that gate. InputController pushes the exit-popup flag in
 * through SetAllowExitGamePopup.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Galtenor.Engine.Input.Cursor;

namespace Galtenor.Engine.Input
{
    public abstract class BaseInput
    {
        public abstract void Start();
        public abstract void Update(List<IInputListener> listeners);
        public virtual void Destroy() { }
        /// <summary>
        /// Read by subclasses; its only writer is SetAllowExitGamePopup, which InputController
        /// calls when its own flag changes.
        /// </summary>
        protected bool AllowExitGamePopup { get; private set; }

        public void SetAllowExitGamePopup(bool allowExitGamePopup)
        {
            this.AllowExitGamePopup = allowExitGamePopup;
        }


        /// <summary>
        /// Reused per-kind snapshots, cleared and refilled on each dispatch, so no new list is
        /// allocated per event and listeners may change the shared list from inside a callback
        /// without disturbing the loop.
        /// </summary>
        private List<IInputClickListener> clickListeners = new List<IInputClickListener>(32);
        private List<IInputBackListener> backListeners = new List<IInputBackListener>(32);
        private List<IInputSwipeListener> swipeListeners = new List<IInputSwipeListener>(32);
        private List<IInputDragListener> dragListeners = new List<IInputDragListener>(32);


        protected void OnDragMoved(List<IInputListener> listeners, Vector3 DragPosition, Ray cameraRay)
        {
            var values = listeners.OfType<IInputDragListener>();

            dragListeners.Clear();
            dragListeners.AddRange(values);
            // Moves go to every drag listener without passing through the filters.
            foreach (var listener in dragListeners)
            {
                listener.OnDragMoved(DragPosition, cameraRay);
            }
        }

        protected bool OnDragStart(List<IInputListener> listeners, Vector3 DragPosition, Ray cameraRay)
        {
            var values = listeners.OfType<IInputDragListener>();

            dragListeners.Clear();
            dragListeners.AddRange(values);

            bool ret = false;
            // Every listener is asked, under the Click filter type, and the loop does not stop
            // early; the result is true if any listener that passed agreed to start dragging.
            foreach (var listener in dragListeners)
            {
                IInputDragListener l = listener;
                InputController.Instance.FilterAction(l, InputType.Click, () =>
                {
                    if (l.OnShouldStartDragging(DragPosition, cameraRay))
                        ret = true;
                });
            }
            return ret;
        }

        protected void OnDragFinish(List<IInputListener> listeners, Vector3 DragPosition, Ray cameraRay)
        {
            var values = listeners.OfType<IInputDragListener>();

            dragListeners.Clear();
            dragListeners.AddRange(values);

            foreach (var listener in dragListeners)
            {
                IInputDragListener l = listener;
                InputController.Instance.FilterAction(l, InputType.StopDrag, () =>
                {
                    l.OnDragFinished(DragPosition, cameraRay);
                });
            }
        }

        protected void OnBack(List<IInputListener> listeners)
        {
            var values = listeners.OfType<IInputBackListener>();

            backListeners.Clear();
            backListeners.AddRange(values);

            foreach (var listener in backListeners)
            {
                InputController.Instance.FilterAction(listener, InputType.BackClick, listener.OnBackClick);
            }
        }

        protected void OnClick(List<IInputListener> listeners)
        {
            var values = listeners.OfType<IInputClickListener>();

            clickListeners.Clear();
            clickListeners.AddRange(values);

            foreach (var listener in clickListeners)
            {
                // A listener of the Cursor type gets the click directly, whatever the filters or
                // the enabled state.
                if (listener is Galtenor.Engine.Input.Cursor.Cursor)
                {
                    listener.OnClick();
                }
                else
                {
                    InputController.Instance.FilterAction(listener, InputType.Click, listener.OnClick);
                }
            }
        }

        protected void OnSwipe(List<IInputListener> listeners, InputType type)
        {
            var values = listeners.OfType<IInputSwipeListener>();

            swipeListeners.Clear();
            swipeListeners.AddRange(values);

            foreach (var listener in swipeListeners)
            {
                // Types other than the four swipes fall through and deliver nothing.
                switch (type)
                {
                    case InputType.SwipeLeft:
                        InputController.Instance.FilterAction(listener, type, listener.OnSwipeLeft);
                        break;
                    case InputType.SwipeRight:
                        InputController.Instance.FilterAction(listener, type, listener.OnSwipeRight);
                        break;
                    case InputType.SwipeUp:
                        InputController.Instance.FilterAction(listener, type, listener.OnSwipeUp);
                        break;
                    case InputType.SwipeDown:
                        InputController.Instance.FilterAction(listener, type, listener.OnSwipeDown);
                        break;
                }
            }
        }

        /// <summary>
        /// Raises the swipe of a gesture's main direction; a gesture shorter than minDistance
        /// raises nothing and returns false.
        /// </summary>
        protected bool OnSwipe(List<IInputListener> listeners, Vector2 delta, float minDistance)
        {
            if (delta.magnitude < minDistance)
                return false;

            // Ties go horizontal. Example: delta (-30, 10) with minDistance 20 has magnitude about
            // 31.6, |x| 30 >= |y| 10 and x < 0, so SwipeLeft is raised.
            if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
                OnSwipe(listeners, delta.x < 0 ? InputType.SwipeLeft : InputType.SwipeRight);
            else
                OnSwipe(listeners, delta.y < 0 ? InputType.SwipeDown : InputType.SwipeUp);
            return true;
        }
    }

}
