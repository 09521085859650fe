/*
 * Extends the game over popup for level ends: it shows either the game-over or the level-complete
 * title and an optional next-level button that shares the base popup's interactability and input
 * filters. It also blinks the upgrades button when an unowned, available upgrade is affordable.
 */
using UnityEngine;
using Galtenor.Engine;
using Galtenor.Engine.Purchases;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Input;
using Galtenor.UI;
using Galtenor.UI.Store;

namespace Galtenor.UI
{
	/**
	 * Controls the LevelOver popup.
	 */
	public class LeveloverPopupController : GameoverPopupController
	{
		/* -- references -- */
		[Header("Level Over Popup")]
		public RectTransform titleGameOver;
		public RectTransform titleLevelComplete;

		/* -- controls -- */
		public SimpleButton nextLevelButton;
		public SimpleButton.SimpleButtonDelegate OnNextLevel;

		protected override void Start()
		{
			var audioProv = GetAudioProvider();
			nextLevelButton.Click += NextLevel;
			nextLevelButton.SetAudioProvider(audioProv);

			// Subscribed before base.Start adds ShowUpgradesStore, so the blink is stopped before
			// the store opens; this subclass needs upgradesButton assigned.
			upgradesButton.Click += (btn) =>
				{
					StopAllCoroutines();
				};

			base.Start();
		}

		protected override void SetPopupInteractable(bool interactable)
		{
			nextLevelButton.IsInteractable = interactable;

			base.SetPopupInteractable(interactable);
		}

		/** Shows the popup. */
		public void ShowPopup(int score, int money, bool gameOver, bool enableNextLevel, MetagameKind kind = MetagameKind.Spaceship)
		{
			titleGameOver.gameObject.SetActive(gameOver);
			titleLevelComplete.gameObject.SetActive(!gameOver);

			if (enableNextLevel)
				nextLevelButton.gameObject.SetActive(true);
			else
				nextLevelButton.gameObject.SetActive(false);


			// Resolves to the int overload, which is overridden below, so the next-level filter is
			// added as well; the wave number is always 0 here.
			ShowPopup(score, money, 0, kind);

			CheckUpgradesAvailable(StoreUtils.GetProviderTag(kind));
		}

		private void CheckUpgradesAvailable(string providerTag)
		{
			var pm = GaltenorEnvironment.Current.PurchasesManager;
			int money = pm.GetIngameCurrencyAmount();

			var list = pm.GetPurchasesByProviderTag(providerTag);
			foreach (var item in list)
			{
				string id = item.Key.GetId();

				if (item.Value == 0 &&  // item was not owned
					pm.GetIsPurchaseAvailable(id))  // item passed the prerequisites
				{
					int price = item.Key.GetPrice().GetPrice().Value;
					// Strictly greater: with 100 in currency an item priced 100 does not start the
					// blink, one priced 99 does.
					if (money > price)
					{
						// blink the button and stop
						StartCoroutine(AnimateButtonBlink(upgradesButton));
						// Stopping at the first match starts only one blink coroutine per check.
						break;
					}
				}
			}
		}

		public override void ShowPopup(int score, int money, int waveNumber, MetagameKind kind = MetagameKind.Spaceship)
		{
			base.ShowPopup(score, money, waveNumber, kind);
			InputController.Instance.AddFilter(new InputFilter
				{
				Listener = nextLevelButton,
				Type = InputType.Any
			});
		}

		private void NextLevel(SimpleButton btn)
		{
			if (OnNextLevel != null)
				OnNextLevel(btn);

			HidePopup();
		}
	}
}
