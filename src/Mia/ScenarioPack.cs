/*
 * Holds the scenarios handed to MiaCore at startup and a selected pack language.
 */
using UnityEngine;

namespace Galtenor.Mia
{ 
	public class ScenarioPack : MonoBehaviour
	{
		public PackLanguage currentLanguage;

		public Scenario[] currentScenarios;

		public enum PackLanguage
		{
			English = 1000,
			EnglishDaydream = 1100,
			Russian = 3000,
			RussianTablet = 3100
		}

	}
}
