using UnityEngine;
using System.Collections.Generic;

namespace Galtenor.Engine.Input
{
    /// <summary>
    /// Gear VR touchpad as Unity reports it: a touch is mouse button 0 moving the mouse position,
    /// the back button is Escape. A touch released after moving far enough swipes in its main
    /// direction, otherwise it clicks.
    /// </summary>
    public class GearInput : BaseInput
    {
        private const float SwipeDistance = 100f;

        private Vector3 touchStart;

        public override void Start()
        {
        }

        public override void Update(List<IInputListener> listeners)
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                OnBack(listeners);

            if (UnityEngine.Input.GetMouseButtonDown(0))
                touchStart = UnityEngine.Input.mousePosition;

            if (UnityEngine.Input.GetMouseButtonUp(0) && !OnSwipe(listeners, UnityEngine.Input.mousePosition - touchStart, SwipeDistance))
                OnClick(listeners);
        }
    }
}
