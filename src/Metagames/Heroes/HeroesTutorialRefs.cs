/*
 * Gathers the inspector references to the Heroes tutorial's highlights and hint containers on one
 * component.
 */
using Galtenor.Tutorial;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesTutorialRefs : MonoBehaviour
	{
		[Header("Highlights")]
		public TutorialHighlight crystallHighlight;
		public TutorialHighlight energyHighlight;
		[Header("Hints")]
		public TutorialHintContainer tapToContinueHint;
		public TutorialHintContainer pointAtMiddlePathHint;
		public TutorialHintContainer pointAtMiddleHero;
	}
}
