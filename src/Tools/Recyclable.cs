using UnityEngine;

namespace Galtenor.Tools
{
    /// <summary>
    /// A component denotes a pooled instance that can self-recycle.
    /// </summary>
    public class Recyclable : MonoBehaviour
    {
        /// <summary>
        /// Set by the pool when the instance is created. It is null if the component was added to
        /// an object the pool did not instantiate, and then both methods below throw.
        /// </summary>
        private PrefabsPool prefabsPool;
        
        /// <summary>
        /// Init a recyclable instance with a specified pool for this singular instance.
        /// Remeber to init the pool first.
        /// Shuold be called by a PrefabsPool obviously.
        /// </summary>
        public void InitRecyclable(PrefabsPool prefabsPool)
        {
            this.prefabsPool = prefabsPool;
        }

        /// <summary>
        /// Self-recycling from external code.
        /// </summary>
        public void SelfRecycle()
        {
            // Recycles only while spawned, so calling this repeatedly does not throw.
            if (!prefabsPool.CheckIsRecycled(this.transform))
            {
                prefabsPool.Recycle(this);
            }
        }

        /// <summary>
        /// Better to provide "safe" call to check if it is already recycled, e.g. to avoid exception in Recycle() when already recycled.
        /// </summary>
        public bool GetIsRecycled()
        {
            return prefabsPool.CheckIsRecycled(this.transform);
        }
    }
}
