using UnityEngine;
using System.Collections.Generic;

namespace Galtenor.Engine.Input
{
    /// <summary>
    /// Joystick beside a touch screen: pushing the stick past half way swipes in its main
    /// direction, Fire1 (joystick button 0 or a touch) clicks and Escape goes back. As with the
    /// gamepad, a push or press counts once until released; a swipe wins over a click in one frame.
    /// </summary>
    public class TouchJoystickInput : BaseInput
    {
        private const float PushDistance = 0.5f;

        private bool pushed;
        private bool fire;

        public override void Start()
        {
        }

        public override void Update(List<IInputListener> listeners)
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                OnBack(listeners);

            Vector2 stick = new Vector2(UnityEngine.Input.GetAxis("Horizontal"), UnityEngine.Input.GetAxis("Vertical"));
            bool prevPushed = pushed;
            pushed = stick.magnitude >= PushDistance;
            bool prevFire = fire;
            fire = UnityEngine.Input.GetButton("Fire1");

            if (pushed && !prevPushed)
                OnSwipe(listeners, stick, PushDistance);
            else if (fire && !prevFire)
                OnClick(listeners);
        }
    }
}
