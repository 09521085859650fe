/*
 * Hands the configured back material to the store view once, in Start.
 */
using UnityEngine;

namespace Galtenor.UI.Store {

    public class StoreInitialiser : MonoBehaviour
    {
        [Header("Store")]
        public StoreView store;

        [Header("Materials")]
        public Material backMaterial;

        private void Start() {
            store.Init(backMaterial);
        }

    }

}
