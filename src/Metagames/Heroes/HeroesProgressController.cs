/*
 * Tracks the score and money earned in one run and shows them in two UI texts. The money text
 * shows the total in-game currency from the purchases manager, not the run's earnings. Init must
 * be called before Run or any Add call, because the visuals refresh reads that manager.
 */
using Galtenor.Engine;
using Galtenor.Engine.Purchases;
using Galtenor.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesProgressController : MonoBehaviour
	{
		public Text scoreText;
		public Text moneyText;

		private int currentScore;
		private int currentMoney;

		private PurchasesManager purchasesManager;

		public int ScoreEarned
		{
			get
			{
				return currentScore;
			}
		}

		public int MoneyEarned
		{
			get
			{
				return currentMoney;
			}
		}

		public int MoneyTotal
		{
			get
			{
				return purchasesManager.GetIngameCurrencyAmount();
			}
		}

		/// <summary>
		/// Takes the purchases manager from the current environment, which MoneyTotal and
		/// UpdateVisuals depend on.
		/// </summary>
		public void Init()
		{
			purchasesManager = GaltenorEnvironment.Current.PurchasesManager;
		}

		public void Run()
		{
			currentScore = 0;
			currentMoney = 0;

			UpdateVisuals();
		}

		public void AddScore(int amount)
		{
			currentScore += amount;
			UpdateVisuals();
		}

		public void AddMoney(int amount)
		{
			currentMoney += amount;
			UpdateVisuals();
		}

		private void UpdateVisuals()
		{
			scoreText.text = currentScore.ToString();
			// Shows the stored currency total, so AddMoney changes this text only if the purchases
			// manager's amount has changed too.
			moneyText.text = MoneyTotal.ToString();
		}

		/// <summary>
		/// Resets the counters without refreshing the texts, so the old values stay on screen until
		/// Run or an Add call.
		/// </summary>
		public void Clean()
		{
			currentScore = 0;
			currentMoney = 0;
		}

		public void DeltaUpdate(float deltaTime)
		{
		}
	}
}
