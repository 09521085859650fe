/*
 * Purchase panel for the Heroes item, using the FadeablePanel fade. Each Show writes the price
 * from the purchase definition. Buy first tests connectivity by downloading a web page. It then
 * asks PurchasesManager to buy one unit, and the transaction result comes back through the Bought
 * event. Init must be called to set up the buttons' audio and the base fade state.
 */
using UnityEngine;
using System.Collections;
using Galtenor.UI;
using System;
using Galtenor.Engine.Purchases;
using Galtenor.Engine;
using Galtenor.Prinoza.Purchases;
using Galtenor.Engine.Audio;
using Galtenor.Prinoza.GuiAnim;
using UnityEngine.UI;

namespace Galtenor.Prinoza {
	public class HeroesBuyPanel : FadeablePanel {
		public SimpleUiButton buyButton;
		public SimpleUiButton closeButton;
		public Text priceText;

		public event Action<PurchasesManager.TransactionResult> Bought;

		void Start() {
			// Starts hidden; Show activates the object again.
			gameObject.SetActive(false);

			buyButton.Click += OnClickBuy;
			closeButton.Click += OnClickClose;
		}

		public void Init(IAudioProvider audioProvider) {
			buyButton.SetAudioProvider(audioProvider);
			closeButton.SetAudioProvider(audioProvider);

            base.Init();
        }

		protected override void OnShow() {
			var mgr = GaltenorEnvironment.Current.PurchasesManager;
			var purchase = mgr.GetPurchaseDefinition(Purchase.Heroes);
			// The price value is in hundredths: 499 becomes 4.99 and shows as "BUY FOR $4.99".
			// Because "##.00" has optional integer digits, 50 would show as "$.50".
			var priceInUsd = purchase.GetPrice().GetPrice().Value / 100f;
			priceText.text = "BUY FOR $" + priceInUsd.ToString("##.00");
		}

		protected override void OnHide() {
			// Nothing to do
		}

		protected override void SetButtonsEnabled(bool value) {
			buyButton.IsInteractable = value;
			closeButton.IsInteractable = value;
		}

		void OnClickClose(SimpleButton btn) {
			Hide();
		}

		void OnClickBuy(SimpleButton btn) {
			SetButtonsEnabled(false);

			// Buttons stay off during the connectivity check and come back on whatever the result.
			// A failed request ends the attempt without buying.
			StartCoroutine(CheckInternet((bool result) => {
				SetButtonsEnabled(true);
				if (result == false) return;

				var mgr = GaltenorEnvironment.Current.PurchasesManager;
				mgr.BuyPurchase(Purchase.Heroes, 1, OnBuyComplete, this);
			}));
		}

		void OnBuyComplete (string itemid, int money, PurchasesManager.TransactionResult result, object context) {
			if (Bought != null) {
				Bought(result);
			}
		}

		IEnumerator CheckInternet(Action<bool> onComplete) {
			var www = new WWW("http://google.com");
			yield return www;
			// A null error counts as being online.
			onComplete(www.error == null);
		}
	}
}
