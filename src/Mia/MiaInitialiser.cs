/*
 * On Start, passes the pack's current scenarios and a base material to the assigned MiaCore's
 * Init, once per component lifetime.
 */
using UnityEngine;

namespace Galtenor.Mia
{
    public class MiaInitialiser : MonoBehaviour
    {
        [Header("Mia")]
        public MiaCore mia;
        [Header("Scenarios")]
        public ScenarioPack scenarioPack;
        [Header("Materials")]
        public Material baseMaterial;

        // Use this for initialization
        void Start()
        {
            mia.Init(scenarioPack.currentScenarios, baseMaterial);
        }
    }
}
