using UnityEngine;
using System.Collections.Generic;

namespace Galtenor.Engine.Input
{
    /// <summary>
    /// Touch screen: Unity reports the first touch as mouse button 0 and the Android back button as
    /// Escape. A touch is first offered to the drag listeners; if none starts dragging, its release
    /// is a swipe when it moved far enough, otherwise a click.
    /// </summary>
    public class TouchInput : BaseInput
    {
        private const float SwipeDistance = 100f;

        private Vector3 touchStart;
        private bool dragging;

        public override void Start()
        {
        }

        public override void Update(List<IInputListener> listeners)
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                OnBack(listeners);

            Vector3 position = UnityEngine.Input.mousePosition;
            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                touchStart = position;
                dragging = OnDragStart(listeners, position, Camera.main.ScreenPointToRay(position));
            }

            if (UnityEngine.Input.GetMouseButtonUp(0))
            {
                if (dragging)
                    OnDragFinish(listeners, position, Camera.main.ScreenPointToRay(position));
                else if (!OnSwipe(listeners, position - touchStart, SwipeDistance))
                    OnClick(listeners);
                dragging = false;
            }
            else if (dragging)
            {
                OnDragMoved(listeners, position, Camera.main.ScreenPointToRay(position));
            }
        }
    }
}
