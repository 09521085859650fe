/*
 * Binds the shared tutorial executor to Prinoza. It supplies the PrinozaTutorial step table, finds
 * the scene's PrinozaTutorialController and reports MetagameKind.Unknown.
 */
using Galtenor.Engine.Audio;
using Galtenor.Engine.Events;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Tutorials;
using Galtenor.Tutorial;
using System.Collections.Generic;
using UnityEngine;

namespace Galtenor.Prinoza
{
    public class PrinozaTutorialExecutor : BaseTutorialExecutor
    {
        /// <summary>
        /// Takes the first PrinozaTutorialController in the scene, or null if there is none.
        /// </summary>
        protected override BaseTutorialController FindController()
        {
            return GameObject.FindObjectOfType<PrinozaTutorialController>();
        }

        /// <summary>
        /// Returns the shared static table itself rather than a copy.
        /// </summary>
        protected override Dictionary<string, TutorialStep> TutorialSteps
        {
            get
            {
                return PrinozaTutorial.Steps;
            }
        }

        protected override MetagameKind GetMetagameKind()
        {
            return MetagameKind.Unknown;
        }
    }
}
