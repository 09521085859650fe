/*
 * Forwards every cursor callback to another component. That component can be assigned in the
 * inspector as a MonoBehaviour, or set directly on the handler field. Each forwarding method calls
 * handler without a check, so handler must be set before any cursor event arrives.
 */
using UnityEngine;

using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;

namespace Galtenor.Tools
{
    /// <summary>
    /// Redirects methods of ICursorHandler to another MonoBehaviour that also implements ICursorHandler
    /// </summary>
    public class RedirectingCursorHandler : MonoBehaviour, ICursorHandler, IFilteredListener
    {

        [Tooltip("Inject a MonoBehaviour implementing ICursorHandler here.")]
        public MonoBehaviour monoBehaviourHandler;
        
        public ICursorHandler handler;
        
        /// <summary>
        /// Runs in the editor when values change. It clears an assigned component that does not
        /// implement ICursorHandler, so only valid targets stay serialized.
        /// </summary>
        void OnValidate()
        {
            if (monoBehaviourHandler != null)
            {
                ICursorHandler cursorHandler = monoBehaviourHandler as ICursorHandler;
                if (cursorHandler == null)
                {
                    monoBehaviourHandler = null;
                    Debug.LogError("Can't assign a MonoBehaviour that does not implements ICursorHandler!");
                    return;
                }
            }
        }

        /// <summary>
        /// Overwrites handler only when the inspector field casts successfully. Otherwise handler
        /// keeps any value already assigned to it.
        /// </summary>
        void Awake()
        {
            ICursorHandler handler = monoBehaviourHandler as ICursorHandler;
            if (handler != null)
            {
                this.handler = handler;
            }
        }
    
        public void OnCursorOver()
        {
            handler.OnCursorOver();
        }
    
        public void OnCursorOut()
        {
            handler.OnCursorOut();
        }
    
        public void OnCursorClick()
        {
            handler.OnCursorClick();
        }
    
        public CursorState GetCursorState()
        {
            return handler.GetCursorState();
        }
    }
}
