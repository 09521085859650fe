/*
 * Runs the store screen for one metagame kind at a time. Show resets the purchase count, blocks
 * the exit-game popup, pauses badge spawning, registers input filters for every control and fills
 * the item views. The scene fade-in then activates the store and limits camera and cursor to its
 * layers, and input is enabled with this view as listener only after the store fade-out. Hide
 * undoes these steps through the two fades and reports the count through HideComplete. Item
 * purchase results come back to OnItemBought, which refreshes the page and reports quest events or
 * plays an error flash.
 */
using System;
using System.Collections;
using Galtenor.Engine;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Purchases;
using Galtenor.UI.Achievements;
using UnityEngine;
using UnityEngine.UI;
using Galtenor.Engine.Audio;

namespace Galtenor.UI.Store  {

    public class StoreView : MonoBehaviour, IFilteredListener, IInputBackListener {
        [Header("Content")]
        public Text titleTF;
        public Text moneyTF;
        public SimpleButton backButton;
        public SimpleButton prevButton;
        public SimpleButton nextButton;
        public Renderer backRenderer;
        public Image headerImage;

        [Header("References")]
        public SceneTransition sceneTransition;
        public FadeTransition storeTransition;
        public Galtenor.Engine.Input.Cursor.Cursor cursor;
        public AchieveBadgeSpawner badgeSpawner;
        public StoreItemView[] items;

        [Header("Sprites")]
        public Sprite headerSingle;
        public Sprite headerMultiple;
        
        [Header("Error Animation")]
        public Image moneyPanel;
        public Color errorColor = Color.red;
        public float errorAnimTime = 1f;
        public int errorAnimRepeat = 3;

        private MetagameKind currentKind;

        /// <summary>
        /// Created on the first Show and reused afterwards, so they keep referring to the controls
        /// present at that time.
        /// </summary>
        private InputFilter[] filters;

        private PurchasesManager manager;

        private WaitForSeconds waitForError;
        
        public delegate void HideCompleteDelegate(int numItemsBought);

        public event HideCompleteDelegate HideComplete;

        private IAudioProvider audioProvider;

        /// <summary>
        /// Counts successful purchases since the last Show and is passed to HideComplete.
        /// </summary>
        private int numItemsBought = 0;

        /// <summary>
        /// Set by Hide and cleared only by Show, so repeated back clicks during the fade do
        /// nothing.
        /// </summary>
        private bool isHiding;

        private void Start() {
            // Each repeat waits twice, once for the error colour and once for white: with a 1 s
            // time and 3 repeats, each wait is 1/6 s and the whole flash lasts 1 s.
            waitForError = new WaitForSeconds(errorAnimTime / (errorAnimRepeat * 2));
            backButton.Click += OnClickBack;
            prevButton.Click += OnClickPrev;
            nextButton.Click += OnClickNext;
            foreach (var item in items) {
                item.ItemPurchaseResult += OnItemBought;
            }
        }

        private void OnClickBack(SimpleButton btn) {
            Hide();
        }

        private void OnClickNext(SimpleButton btn) {
            ChangePage(1);
        }

        private void OnClickPrev(SimpleButton btn) {
            ChangePage(-1);
        }

        public void Init(Material backMaterial) {
            // The renderer gets its own copy of the material, which leaves the passed asset
            // unchanged.
            var material = new Material(backMaterial);
            backRenderer.material = material;
            backRenderer.materials[0] = material;
        }

        /// <summary>
        /// AnimateError plays its sound through this provider, so it must be set before a purchase
        /// can fail.
        /// </summary>
        public void SetAudioProvider(IAudioProvider audioProvider) {
            this.audioProvider = audioProvider;
            backButton.SetAudioProvider(audioProvider);
            prevButton.SetAudioProvider(audioProvider);
            nextButton.SetAudioProvider(audioProvider);
            foreach (var i in items)
                i.buyButton.SetAudioProvider(audioProvider);
        }

        public void Show(MetagameKind kind = MetagameKind.Spaceship) {
            currentKind = kind;
            numItemsBought = 0;
            isHiding = false;
            // Hide pops this state again, so each Show is paired with one Hide.
            InputController.Instance.PushAllowExitGamePopupState(false);
            if (badgeSpawner != null)
                badgeSpawner.Pause();
            manager = GaltenorEnvironment.Current.PurchasesManager;
            if (filters == null) {
                CreateFilters();
            }
            foreach (var filter in filters) {
                InputController.Instance.AddFilter(filter);
            }
            FillItems();
            sceneTransition.FadeIn(OnSceneFadeIn);
        }

        private void OnSceneFadeIn() {
            SetInteractable(true);
            gameObject.SetActive(true);
            // With the store on layer 8 and the cursor on layer 9, the mask is 256 | 512 = 768.
            // Camera and cursor then see only those two layers until Hide restores -1, which means
            // all layers.
            var layerMask = (1 << gameObject.layer) | (1 << cursor.gameObject.layer);
            Camera.main.cullingMask = layerMask;
            cursor.SetLayerMask(layerMask);
            storeTransition.FadeOut(() => {
                InputController.Instance.InputEnabled = true;
                InputController.Instance.AddListener(this);
            });
        }

        public void Hide() {
            if (isHiding)
                return;
            isHiding = true;
            SetInteractable(false);
            // Runs after the store transition's fade-in completes. Coroutines on this view and on
            // every item are stopped, ending any error flash or scale animation. The store is
            // deactivated and unregistered at once, while badges resume and HideComplete fires
            // only after the scene fade-out.
            storeTransition.FadeIn(() => {
                InputController.Instance.PopAllowExitGamePopupState();
                StopAllCoroutines();
                foreach (var item in items) {
                    item.StopAllCoroutines();
                }
                sceneTransition.FadeOut(() => {
                    if (badgeSpawner != null)
                        badgeSpawner.Resume();

                    if (HideComplete != null)
                        HideComplete(numItemsBought);
                });
                gameObject.SetActive(false);
                Camera.main.cullingMask = -1;
                cursor.SetDefaultLayerMask();
                InputController.Instance.RemoveListener(this);
                foreach (var filter in filters) {
                    InputController.Instance.RemoveFilter(filter);
                }

            });


        }

        private void CreateFilters() {
            // Four fixed slots come first, then two per item: 0 to 2 hold back, next and prev, and
            // 3 routes only back clicks to this view. Each item then takes a tile and buy-button
            // pair, so three items give 10 filters with the pairs at 4-5, 6-7 and 8-9.
            filters = new InputFilter[items.Length * 2 + 4];
			filters[0] = new InputFilter() { Listener = backButton };
			filters[1] = new InputFilter() { Listener = nextButton };
			filters[2] = new InputFilter() { Listener = prevButton };
            filters[3] = new InputFilter() { Listener = this, Type = InputType.BackClick};
            for (int i = 0, j = 4; i < items.Length; i++) {
                var it = items[i];
                filters[j] = new InputFilter() { Listener = it };
                filters[j + 1] = new InputFilter() { Listener = it.buyButton };
                j += 2;
			}
		}

        private void SetInteractable(bool interactable) {
            backButton.IsInteractable = interactable;
            nextButton.IsInteractable = interactable;
            prevButton.IsInteractable = interactable;
            foreach (var it in items) {
                it.IsInteractable = interactable;
                it.buyButton.IsInteractable = interactable;
            }
        }

        private void ChangePage(int dir) {
            var kind = (int)currentKind;
            // Pages run over the integer values 1 to count minus one and wrap around, so value 0
            // is never shown; with three enum values, next from 2 goes to 1 and prev from 1 goes
            // to 2.
            var min = 1;
            var max = Enum.GetValues(typeof(MetagameKind)).Length - 1;
            kind += dir;
            if (kind < min)
                kind = max;
            else if (kind > max)
                kind = min;
            currentKind = (MetagameKind)kind;
            FillItems(true);
        }

        /// <summary>
        /// Fills slots in purchase order. Each purchase without a group tag takes its own slot,
        /// while a group takes one slot at its first purchase and later purchases with the same tag
        /// are skipped. Filling stops once every slot is used.
        /// </summary>
        private void FillItems(bool animate = false) {
            titleTF.text = StoreUtils.GetTitle(currentKind).ToUpper();
            moneyTF.text = manager.GetIngameCurrencyAmount().ToString();
            var purchases = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<IPurchaseDefinition, int>>();
            purchases.AddRange(manager.GetPurchasesByProviderTag(StoreUtils.GetProviderTag(currentKind)));
            var i = 0;
            var groupTags = new System.Collections.Generic.List<string>();
            foreach (var pd in purchases) {
                var itemView = items[i];
                var gt = pd.Key.GetGroupTag();
                if (gt == null) {
                    i++;
                    itemView.Fill(manager, pd.Key, animate);
                } else {
                    if (groupTags.IndexOf(gt) < 0) {
                        groupTags.Add(gt);
                        i++;
                        itemView.Fill(manager, gt, animate);
                    }
                }
                if (i >= items.Length)
                   break;
            }
        }

        /// <summary>
        /// On success the page is refilled without animation and a general upgrade quest event is
        /// reported, plus one more event for the listed group tags only. Any other result flashes
        /// the buy button of the tile passed as context, which StoreItemView sets to itself.
        /// </summary>
        private void OnItemBought(string itemId, int money, PurchasesManager.TransactionResult result, object context) {
            switch (result) {
                case PurchasesManager.TransactionResult.Succeeded:
                    numItemsBought++;
                    FillItems();
                    Debug.Log(string.Format("Successfully bought {0}!", itemId));
                    QuestReporter.ReportEvent(Prinoza.Quests.QuestEvent.UpgradeBought, 1);
                    var groupTag = manager.GetPurchaseDefinition(itemId).GetGroupTag();
                    switch (groupTag) {
                        case "Spaceship.ArmorUpgrades":
                            QuestReporter.ReportEvent(Galtenor.Metagames.Spaceship.Quests.QuestEvent.BuyUpgradeDefenceArmor, 1);
                            break;
                        case "Spaceship.ShieldUpgrades":
                            QuestReporter.ReportEvent(Galtenor.Metagames.Spaceship.Quests.QuestEvent.BuyUpgradeDefenceShield, 1);
                            break;
                        case "Spaceship.LaserDronesUpgrades":
                            QuestReporter.ReportEvent(Galtenor.Metagames.Spaceship.Quests.QuestEvent.BuyUpgradeWeaponLaserDrones, 1);
                            break;
                        case "Spaceship.PewPewUpgrades":
                            QuestReporter.ReportEvent(Galtenor.Metagames.Spaceship.Quests.QuestEvent.BuyUpgradeWeaponPewPew, 1);
                            break;
                        case "Spaceship.FireStormUpgrades":
                            QuestReporter.ReportEvent(Galtenor.Metagames.Spaceship.Quests.QuestEvent.BuyUpgradeWeaponFireStorm, 1);
                            break;
                        case "Heroes.SheduUpgrades":
                            QuestReporter.ReportEvent(Galtenor.Metagames.Heroes.Quests.QuestEvent.SheduUpgrade, 1);
                            break;
                        case "Heroes.AnuUpgrades":
                            QuestReporter.ReportEvent(Galtenor.Metagames.Heroes.Quests.QuestEvent.AnuUpgrade, 1);
                            break;
                        case "Heroes.ZipsyUpgrades":
                            QuestReporter.ReportEvent(Galtenor.Metagames.Heroes.Quests.QuestEvent.ZipsyUpgrade, 1);
                            break;
                        case "Heroes.LivesUpgrades":
                            QuestReporter.ReportEvent(Galtenor.Metagames.Heroes.Quests.QuestEvent.LivesUpgrade, 1);
                            break;
                        case "Heroes.EnergyUpgrades":
                            QuestReporter.ReportEvent(Galtenor.Metagames.Heroes.Quests.QuestEvent.EnergyUpgrade, 1);
                            break;
                    }
                    break;
                default:
                    var buyButtonImg = (context as StoreItemView).buyButton.GetComponent<Image>();
                    StartCoroutine(AnimateError(buyButtonImg));
                    Debug.LogError(string.Format("Can't buy {0}! Error {1}", itemId, result));
                    break;
            }
        }

        /// <summary>
        /// Alternates the money panel and the failing buy button between the error colour and white
        /// errorAnimRepeat times, ending on white.
        /// </summary>
        private IEnumerator AnimateError(Image buyButton) {
            audioProvider.PlayAudio("NoMoney");
            int count = errorAnimRepeat;
            while (count > 0) {
                moneyPanel.color = errorColor;
                buyButton.color = errorColor;
                yield return waitForError;
                moneyPanel.color = Color.white;
                buyButton.color = Color.white;
                yield return waitForError;
                count--;
            }
        }

        /// <summary>
        /// Back input reaches this only through the BackClick filter and after the store fade-out
        /// has added the listener; the isHiding check in Hide makes repeats do nothing.
        /// </summary>
        public void OnBackClick() {
            Hide();
        }
    }
}
