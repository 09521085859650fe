/*
 * Binds the shared tutorial executor to the Heroes metagame: it finds the scene's
 * HeroesTutorialController, reads steps from HeroesTutorial.Steps and reports MetagameKind.Heroes.
 */
using System.Collections.Generic;
using Galtenor.Engine.Events;
using Galtenor.Engine.Tutorials;
using Galtenor.Tutorial;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesTutorialController : BaseTutorialController
	{
	}

	public class HeroesTutorialExecutor : BaseTutorialExecutor
	{
		protected override BaseTutorialController FindController()
		{
			// Gives null when no active HeroesTutorialController is loaded.
			return Object.FindObjectOfType<HeroesTutorialController>();
		}

		protected override Dictionary<string, TutorialStep> TutorialSteps
		{
			get { return HeroesTutorial.Steps; }
		}

		protected override Engine.Metagames.MetagameKind GetMetagameKind()
		{
			return Engine.Metagames.MetagameKind.Heroes;
		}
	}
}
