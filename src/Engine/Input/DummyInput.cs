/*
 * Back end that reads no device and raises no input events.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Galtenor.Engine.Input
{
    public class DummyInput : BaseInput
    {
        public override void Start() { }

        public override void Update(List<IInputListener> listeners) { }
    }
}
