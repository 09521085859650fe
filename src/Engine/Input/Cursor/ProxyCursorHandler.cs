/*
 * Forwards cursor over, out and click calls, and the state query, to another component set in the
 * inspector. The target is resolved as an ICursorHandler once in Awake. When it is missing or of
 * another type, each call logs an error instead, and GetCursorState answers Default.
 */
using UnityEngine;

namespace Galtenor.Engine.Input.Cursor
{
    public class ProxyCursorHandler : MonoBehaviour, ICursorHandler, IFilteredListener
    {
        public MonoBehaviour proxiedCursorHandler;

        private ICursorHandler proxied;

        /// <summary>
        /// Members are explicit interface implementations, so they are reachable only through an
        /// ICursorHandler reference.
        /// </summary>
        void ICursorHandler.OnCursorOver()
        {
            if (proxied != null)
            {
                proxied.OnCursorOver();
            }
            else
            {
                LogNull();
            }
        }

        void ICursorHandler.OnCursorOut()
        {
            if (proxied != null)
            {
                proxied.OnCursorOut();
            }
            else
            {
                LogNull();
            }
        }

        void ICursorHandler.OnCursorClick()
        {
            if (proxied != null)
            {
                proxied.OnCursorClick();
            }
            else
            {
                LogNull();
            }
        }

        CursorState ICursorHandler.GetCursorState()
        {
            if (proxied != null)
            {
                return proxied.GetCursorState();
            }
            else
            {
                LogNull();
                return CursorState.Default;
            }
        }

        private void Awake()
        {
            // Read only here, so assigning proxiedCursorHandler after Awake has no effect.
            proxied = proxiedCursorHandler as ICursorHandler;
            if (proxied == null)
            {
                LogNull();
            }
        }

        private void LogNull()
        {
            Debug.LogError("proxiedCursorHandler is null or not ICursorHandler");
        }
    }
}
