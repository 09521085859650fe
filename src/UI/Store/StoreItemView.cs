/*
 * One store tile that shows either a single purchase or the next tier of a purchase group, and
 * buys it through the PurchasesManager. Fill stores the manager, looks up the description, then
 * fills the fields directly or inside a shrink, refill and grow animation. Hover events on the buy
 * button are forwarded to the tile's own cursor handlers. A buy passes this view as context, and
 * the result is re-raised through ItemPurchaseResult, which StoreView handles.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Galtenor.Engine.Purchases;

namespace Galtenor.UI.Store {

    public class StoreItemView : SimpleButton
    {
        [Header("Content")]
        public Text titleTF;
        public Text descriptionTF;
        public Text priceTF;
        public Image iconImage;
        public Image progressImage;
        [Header("Panels")]

        public GameObject descriptionPanel;
        public GameObject fullPanel;
        [Header("Price field adjuster")]
        public RectTransform priceContainer;
        public float minPriceTFWidth = 90;
        public float stepPriceTFWidth = 30;


        [Header("Buttons")]
        public SimpleButton buyButton;

        [Header("Animation")]
        public float scaleMax = 1.1f;
        public float scaleAnimTime = 0.3f;

        private bool isAvailable;
        private string purchaseId;
        private PurchasesManager manager;
        private WaitForEndOfFrame waitEndFrame;

        public event PurchasesManager.TransactionResultDelegate ItemPurchaseResult;

        private void Start() {
            waitEndFrame = new WaitForEndOfFrame();
            descriptionPanel.SetActive(false);
            buyButton.Click += OnClickBuy;
            buyButton.Out += (b) => OnCursorOut();
            buyButton.Over += (b) => OnCursorOver();
            Over += (x) => {
                descriptionPanel.SetActive(true);
                StartCoroutine(AnimateScale(Vector3.one * scaleMax));
            };
            Out += (x) => {
                descriptionPanel.SetActive(false);
                StartCoroutine(AnimateScale(Vector3.one));
            };
        }

        private void OnClickBuy(SimpleButton btn) {
            // Nothing is bought until Fill has set an id and the purchase is available and not at
            // full progress.
            if (!isAvailable || purchaseId == null)
                return;
            manager.BuyPurchase(purchaseId, 1, OnItemBought, this);
        }

        private void OnItemBought(string itemId, int money, PurchasesManager.TransactionResult result, object context) {
            if (ItemPurchaseResult != null)
                ItemPurchaseResult(itemId, money, result, context);
        }

        public void Fill(PurchasesManager pm, IPurchaseDefinition purchase, bool animate = false) {
            manager = pm;
            PurchaseDesc desc = pm.GetDesc(purchase.GetId());
            if (animate) {
                StartCoroutine(AnimateFill(desc, purchase));
            } else {
                Fill(desc, purchase);
            }
        }

        public void Fill(PurchasesManager pm, string groupTag, bool animate = false) {
            manager = pm;
            PurchaseDesc desc = pm.GetDesc(groupTag);
            var purchases = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<IPurchaseDefinition, int>>();
            purchases.AddRange(pm.GetPurchasesByGroupTag(groupTag));
            int lastBought;
            pm.GetLastBoughtPurchaseInGroup(groupTag, out lastBought);
            // Shows the tier after the last one bought, staying on the last tier once it is
            // bought. With four tiers and lastBought 1, idx is 2 and progress is 2/4 = 0.5; with
            // lastBought 3, idx stays 3 and progress is 1, which Fill treats as complete. The
            // group needs at least one purchase for the index to exist.
            int idx = (lastBought < purchases.Count - 1 ? lastBought + 1 : lastBought);
            var purchase = purchases[idx].Key;
            var progressWeight = (float)(lastBought + 1) / (float)purchases.Count;
            if (animate) {
                StartCoroutine(AnimateFill(desc, purchase, progressWeight));
            } else {
                Fill(desc, purchase, progressWeight);
            }
        }

        /// <summary>
        /// The default progress of -1 marks a single purchase; a progress of 1 or more disables
        /// buying, shows the full panel and hides the buy button.
        /// </summary>
        private void Fill(PurchaseDesc desc, IPurchaseDefinition purchase, float progress = -1) {
            purchaseId = purchase.GetId();
            isAvailable = manager.GetIsPurchaseAvailable(purchaseId);
            if (progress >= 1)
                isAvailable = false;
            titleTF.text = desc.title.ToUpper();
            descriptionTF.text = desc.description;

            var priceText = purchase.GetPrice().GetPrice().Value.ToString();
            priceTF.text = priceText;
            // The price box grows per extra character, so a three-character price gives 90 + 2 *
            // 30 = 150 with the default widths.
            priceContainer.SetWidth(minPriceTFWidth + (priceText.Length - 1) * stepPriceTFWidth);
            var filledProgress = progress;
            // Low values round down and high ones round up to a tenth, so 0.25 shows as 0.2 and
            // 0.75 as 0.8, while 0.5 is kept.
            if (filledProgress < 0.4f)
                filledProgress = Mathf.Floor(progress * 10) / 10;
            else if (filledProgress > 0.7f)
                filledProgress = Mathf.Ceil(progress * 10) / 10;
            progressImage.SetFillAmount(filledProgress);
            iconImage.sprite = manager.LoadIcon(desc);

            fullPanel.SetActive(progress >= 1);
            buyButton.gameObject.SetActive(progress < 1 && isAvailable);
        }
        
        /// <summary>
        /// Shrinks the tile to zero, swaps its contents while it is hidden, then grows it back to
        /// normal size.
        /// </summary>
        private IEnumerator AnimateFill(PurchaseDesc desc, IPurchaseDefinition purchase, float progress = -1) {
            yield return AnimateScale(Vector3.zero);
            Fill(desc, purchase, progress);
            yield return AnimateScale(Vector3.one);
        }

        /// <summary>
        /// Interpolates from the current scale once per end of frame; Vector3.Lerp clamps its
        /// factor, so an overshooting last step still lands exactly on the target.
        /// </summary>
        private IEnumerator AnimateScale(Vector3 scale) {
            var elapsed = 0f;
            var from = transform.localScale;
            var to = scale;
            yield return waitEndFrame;
            while (elapsed < scaleAnimTime) {
                elapsed += Time.deltaTime;
                transform.localScale = Vector3.Lerp(from, to, elapsed / scaleAnimTime);
                yield return waitEndFrame;
            }
        }

    }

}
