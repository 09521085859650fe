/*
 * Manages the in-game currency balance and the purchase items the player owns, and records every
 * purchase and income as a signed row in the account database. The constructor reads item
 * descriptions from Purchases.xml and collects purchase definitions from every provider in
 * PurchasesList. It then replays the stored transactions to rebuild the balance, the per-item
 * counts and the per-category income totals. Buying branches on the price currency: in-game prices
 * are charged against the balance straight away, while real-money prices go through the VR
 * platform and finish in a callback. Each outcome is reported through a TransactionResultDelegate.
 */
using System;
using System.Collections.Generic;
using Galtenor.Analytics;
using Galtenor.Engine.Account;
using Galtenor.Engine.Database;
using Galtenor.Metagames.Spaceship;
using Galtenor.Metagames.Spaceship.Quests;
using SQLite4Unity3d;
using Galtenor.Engine.Tools;
using UnityEngine;

namespace Galtenor.Engine.Purchases
{
    public class PurchasesManager
    {
        /// <summary>
        /// Shared resource folder, used both for the XML description file and for icon sprites in
        /// LoadIcon.
        /// </summary>
        private const string c_ResourcesPath = "Purchases";

        /// <summary>
        /// The money argument is the amount charged or credited on success and the required price
        /// on FailedNoMoney; the other failures pass 0.
        /// </summary>
        public delegate void TransactionResultDelegate(string itemId, int money, TransactionResult result, object context);

        public enum TransactionResult
        {
            FailedUnknown,
            FailedCancelled,
            FailedNotAvailable,
            FailedServiceUnavailable,
            FailedNoMoney,
            AlreadyBoughtConsumable,
            Succeeded,
        }

        /// <summary>
        /// One entry for TakeMultiIncome. The setters are private, so a value can only be filled
        /// through the constructor.
        /// </summary>
        public struct IncomeItem
        {
            private string incomeCategory;
            private string itemId;
            private int income;
            private object context;

            public string IncomeCategory
            {
                get { return incomeCategory; }
                private set { incomeCategory = value; }
            }

            public string ItemId
            {
                get { return itemId; }
                private set { itemId = value; }
            }

            public int Income
            {
                get { return income; }
                private set { income = value; }
            }

            public object Context
            {
                get { return context; }
                private set { context = value; }
            }

            public IncomeItem(string incomeCategory, string itemId, int income, object context)
            {
                this.incomeCategory = incomeCategory;
                this.itemId = itemId;
                this.income = income;
                this.context = context;
            }
        }

        #region Fields

        private readonly GaltenorEnvironment env;
        private readonly Database.Database db;
        private readonly VRPlatform vrPlatform;
        private readonly PurchasesAnalytics purchAnalytics;

        private readonly PurchasesXml purchasesXml;
        /// <summary>
        /// Descriptions from the XML, keyed by entry id. It is filled independently of
        /// purchasesDict, so an id can appear in one and not the other.
        /// </summary>
        private readonly Dictionary<string, PurchaseDesc> descDict;

        /// <summary>
        /// Runtime state for each purchase id; the item counts are rebuilt from stored transactions
        /// in AccountDbEntities.
        /// </summary>
        private readonly Dictionary<string, PurchaseContainer> purchasesDict;
        /// <summary>
        /// Each list is sorted by group index in LoadPurchases, which GetLastBoughtPurchaseInGroup
        /// relies on.
        /// </summary>
        private readonly Dictionary<string, List<PurchaseContainer>> purchasesByGroups;
        private readonly Dictionary<string, List<PurchaseContainer>> purchasesByTags;
        /// <summary>
        /// Running income total per category; it is rebuilt during the replay and then extended by
        /// each successful TakeIncome.
        /// </summary>
        private readonly Dictionary<string, int> incomesByCategory;

        private MoneyAmount ingameMoneyAmount;

        #endregion

        #region Constructors

        public PurchasesManager(GaltenorEnvironment env, VRPlatform vrPlatform)
        {
            this.env = env;
            this.vrPlatform = vrPlatform;
            this.db = env.Account.Database;

            this.purchasesXml = new PurchasesXml(c_ResourcesPath, "Purchases.xml");
            this.descDict = new Dictionary<string, PurchaseDesc>(64);

            this.purchasesDict = new Dictionary<string, PurchaseContainer>(64);
            this.purchasesByGroups = new Dictionary<string, List<PurchaseContainer>>(16);
            this.purchasesByTags = new Dictionary<string, List<PurchaseContainer>>(16);
            this.incomesByCategory = new Dictionary<string, int>(16);
            this.ingameMoneyAmount = new MoneyAmount(0);
            this.purchAnalytics = new PurchasesAnalytics(this);

            // Dictionary.Add throws if two XML entries share an id, even when they sit under
            // different tags.
            foreach (var pair in purchasesXml.ItemsByTag)
            {
                foreach (var descEntry in pair.Value)
                {
                    descDict.Add(descEntry.id, descEntry);
                }
            }

            // Must run last, because the replay in AccountDbEntities updates containers, category
            // totals and the balance object created above.
            this.LoadPurchases();
        }

        #endregion

        /// <summary>
        /// Subscriptions are forwarded to the balance object, so handlers react to every change of
        /// ingameMoneyAmount.Value made here.
        /// </summary>
        public event MoneyAmount.AmountChangedDelegate OnIngameCurrencyAmountChanged
        {
            add { ingameMoneyAmount.OnAmountChanged += value; }
            remove { ingameMoneyAmount.OnAmountChanged -= value; }
        }

        #region Methods

        public PurchaseDesc GetDesc(string id)
        {
            PurchaseDesc desc;
            if (!descDict.TryGetValue(id, out desc))
            {
                return null;
            }

            return desc;
        }

        public Sprite LoadIcon(PurchaseDesc desc)
        {
            return SpriteLoader.LoadIcon(c_ResourcesPath, desc.spritesheet, desc.icon);
        }

        public int GetIngameCurrencyAmount()
        {
            return ingameMoneyAmount.Value;
        }

        public bool BuyPurchase(string purchaseId, int itemsAmount, TransactionResultDelegate onTransactionResult, object context)
        {
            return BuyPurchase_int(purchaseId, itemsAmount, onTransactionResult, context);
        }

        public bool TakeIncome(string incomeCategory,
            string itemId,
            MoneyAmount income,
            TransactionResultDelegate onTransactionResult,
            object context = null)
        {
            return TakeIncome_int(incomeCategory, itemId, income, onTransactionResult, context);
        }

        /// <summary>
        /// All incomes are processed inside one db.RunInTransaction call. A failed item clears
        /// allOk, but the loop continues, and the callback fires once for each item.
        /// </summary>
        public bool TakeMultiIncome(IEnumerable<IncomeItem> incomes, TransactionResultDelegate onTransactionResult)
        {
            bool allOk = true;
            db.RunInTransaction("PurchasesManager.TakeMultiIncome",
                () =>
                {
                    foreach (var income in incomes)
                    {
                        if (!TakeIncome_int(income.IncomeCategory, income.ItemId, new MoneyAmount(income.Income),
                            onTransactionResult, income.Context))
                        {
                            allOk = false;
                        }
                    }
                });

            return allOk;
        }

        public bool CanBuyPurchaseForIngameCurrency(string purchaseId, int itemsAmount = 1)
        {
            // Throws rather than returning false, so callers must pass a positive count for a
            // known id.
            if (itemsAmount <= 0)
            {
                throw new ArgumentException("itemsCount");
            }

            var pc = GetPurchaseContainer(purchaseId);
            if (pc == null)
            {
                throw new ArgumentException("unknown purchaseId = " + purchaseId);
            }

            var price = pc.purch.GetPrice();
            // A real-money price can never be paid from the in-game balance, so it returns false.
            if (price.GetCurrency() != CurrencyKind.Ingame)
            {
                return false;
            }

            // Example: a price of 25 with itemsAmount 3 gives 75, which is affordable only if the
            // balance is at least 75.
            var totalPrice = itemsAmount*price.GetPrice().Value;
            return ingameMoneyAmount.Value >= totalPrice;
        }

        public bool GetIsPurchaseAvailable(string purchaseId)
        {
            var pc = GetPurchaseContainer(purchaseId);
            if (pc == null)
            {
                throw new ArgumentException("unknown purchaseId = " + purchaseId);
            }

            return pc.purch.GetAvailability().GetIsAvailable(env, pc.purch);
        }

        public int GetItemsAmount(string purchaseId)
        {
            var pc = GetPurchaseContainer(purchaseId);
            if (pc == null)
            {
                throw new ArgumentException("unknown purchaseId = " + purchaseId);
            }

            return pc.itemsCount;
        }

        public IPurchaseDefinition GetPurchaseDefinition(string purchaseId)
        {
            var pc = GetPurchaseContainer(purchaseId);
            if (pc == null)
            {
                throw new ArgumentException("unknown purchaseId = " + purchaseId);
            }
            return pc.purch;
        }

        /// <summary>
        /// This is an iterator, so the exception for an unknown tag is thrown on the first
        /// enumeration, not at the call.
        /// </summary>
        public IEnumerable<KeyValuePair<IPurchaseDefinition, int>> GetPurchasesByProviderTag(
            string providerTag)
        {
            List<PurchaseContainer> list;
            if (purchasesByTags.TryGetValue(providerTag, out list))
            {
                foreach (var pc in list)
                {
                    yield return new KeyValuePair<IPurchaseDefinition, int>(pc.purch, pc.itemsCount);
                }
            }
            else
            {
                throw new ArgumentException("unknown providerTag = " + providerTag);
            }
        }

        /// <summary>
        /// Pairs each definition with its provider tag. Ungrouped purchases are included, because
        /// every purchase sits in some tag list.
        /// </summary>
        public IEnumerable<KeyValuePair<string, IPurchaseDefinition>> GetAllPurchaseDefinitions()
        {
            foreach (var kv in purchasesByTags)
            {
                foreach (var pc in kv.Value)
                {
                    yield return new KeyValuePair<string, IPurchaseDefinition>(kv.Key, pc.purch);
                }
            }
        }

        /// <summary>
        /// Also an iterator, so an unknown group tag throws only when enumeration starts.
        /// </summary>
        public IEnumerable<KeyValuePair<IPurchaseDefinition, int>> GetPurchasesByGroupTag(string groupTag)
        {
            List<PurchaseContainer> list;
            if (purchasesByGroups.TryGetValue(groupTag, out list))
            {
                foreach (var pc in list)
                {
                    yield return new KeyValuePair<IPurchaseDefinition, int>(pc.purch, pc.itemsCount);
                }
            }
            else
            {
                throw new ArgumentException("unknown groupTag = " + groupTag);
            }
        }

        /// <summary>
        /// Walks the group in ascending group index and stops at the first entry with no items.
        /// Example: counts [1, 1, 0, 1] return the second entry and its index. If the first entry
        /// is unowned, it returns null and -1.
        /// </summary>
        public IPurchaseDefinition GetLastBoughtPurchaseInGroup(string groupTag, out int purchaseGroupIndex)
        {
            List<PurchaseContainer> list;
            if (purchasesByGroups.TryGetValue(groupTag, out list))
            {
                int lastGroupIndex = -1;
                IPurchaseDefinition lastPurchase = null;
                foreach (var pc in list)
                {
                    if (pc.itemsCount > 0)
                    {
                        lastGroupIndex = pc.purch.GetGroupIndex();
                        lastPurchase = pc.purch;
                    }
                    else
                    {
                        break;
                    }
                }
                purchaseGroupIndex = lastGroupIndex;
                return lastPurchase;
            }

            throw new ArgumentException("unknown groupTag = " + groupTag);
        }

        /// <summary>
        /// Unlike the other lookups, an unknown id returns false instead of throwing.
        /// </summary>
        public bool IsPurchaseBought(string purchaseId)
        {
            PurchaseContainer pc;
            if (purchasesDict.TryGetValue(purchaseId, out pc))
            {
                return pc.itemsCount > 0;
            }

            return false;
        }

        /// <summary>
        /// Sets items count for provided buckets of purchases with its identifiers
        /// </summary>
        public void RestoreInappPurchases(Dictionary<string, int> dict)
        {
            // Counts are overwritten, not added. Non-positive counts and unknown ids are skipped.
            // Nothing is written to the database, and the balance is unchanged.
            foreach (var pair in dict)
            {
                var purchaseId = pair.Key;
                var itemsCount = pair.Value;
                if (itemsCount <= 0)
                {
                    continue;
                }

                var pc = GetPurchaseContainer(purchaseId);
                if (pc == null)
                {
                    continue;
                }

                pc.itemsCount = itemsCount;
            }
        }

        #endregion

        #region Private Impl

        private bool TakeIncome_int(string incomeCategory,
            string itemId,
            MoneyAmount income,
            TransactionResultDelegate onTransactionResult,
            object context)
        {
            // Throws for zero or negative income before anything is built or stored.
            int incomeMoneyAmount = income.Value;
            if (income.Value <= 0)
            {
                throw new ArgumentException("income");
            }

            var tr = new DbTransaction {
                TransactionId = TransactionSecurity.GenerateTransactionId(),
                TransactionSignature = null,
                DateTime = DateTime.UtcNow,
                Currency = CurrencyKind.Ingame,
                Kind = DbTransactionKind.IngameIncome,
                MoneyAmount = income.Value,                // added income value
                CategoryId = incomeCategory,
                ItemId = itemId,
                ItemsAmount = 1,
                ExternalTransactionData = null
            };
            // The signature is computed only after every other field is set, and the same check is
            // applied on load in AccountDbEntities.
            tr.TransactionSignature = TransactionSecurity.GetTransactionSignature(db.User, tr);

            var insertOk = InsertTransaction(tr);
            // The balance and category totals change only once the row is stored. Otherwise a
            // restart would rebuild a different balance from the database.
            if (insertOk)
            {
                ingameMoneyAmount.Value += incomeMoneyAmount;

                // Passes report=true, so live incomes reach analytics while replayed ones do not.
                AddCategorizedIncome(incomeCategory, incomeMoneyAmount, true);

                if (onTransactionResult != null)
                {
                    onTransactionResult(itemId, incomeMoneyAmount, TransactionResult.Succeeded, context);
                }
            }
            else
            {
                if (onTransactionResult != null)
                {
                    onTransactionResult(itemId, 0, TransactionResult.FailedServiceUnavailable, context);
                }
            }
            return insertOk;
        }

        private bool BuyPurchase_int(string purchaseId, int itemsAmount, TransactionResultDelegate onTransactionResult, object context)
        {
            // Validation order matters: bad arguments throw, unavailable items fail through the
            // callback, and owned consumables short-circuit before any currency branch.
            if (itemsAmount <= 0)
            {
                throw new ArgumentException("itemsAmount");
            }

            var pc = GetPurchaseContainer(purchaseId);
            if (pc == null)
            {
                throw new ArgumentException("unknown purchaseId = " + purchaseId);
            }

            if (!pc.purch.GetAvailability().GetIsAvailable(env, pc.purch))
            {
                if (onTransactionResult != null)
                {
                    onTransactionResult(purchaseId, 0, TransactionResult.FailedNotAvailable, context);
                }
                return false;
            }

            // A consumable that is still held blocks another purchase. The caller gets
            // AlreadyBoughtConsumable with a true return, and no transaction is recorded.
            if (pc.purch.GetKind() == PurchaseKind.Consumable && pc.itemsCount > 0)
            {
                // Can't buy already bought consumable purchase
                if (onTransactionResult != null)
                {
                    onTransactionResult(purchaseId, 0, TransactionResult.AlreadyBoughtConsumable, context);
                }
                return true;
            }

            // Any currency other than Ingame or Realmoney throws InvalidOperationException.
            switch (pc.purch.GetPrice().GetCurrency())
            {
                case CurrencyKind.Ingame:
                    return BuyPurchase_Ingame_int(purchaseId, pc, itemsAmount, onTransactionResult, context);
                case CurrencyKind.Realmoney:
                    return BuyPurchase_Inapp_int(purchaseId, pc, itemsAmount, onTransactionResult, context);
                default:
                    throw new InvalidOperationException("price.GetCurrency()");
            }
        }

        private bool BuyPurchase_Inapp_int(string purchaseId, PurchaseContainer pc, int itemsAmount, TransactionResultDelegate onTransactionResult, object context)
        {
            // With no platform, real-money purchases fail at once with FailedServiceUnavailable.
            if (vrPlatform == null)
            {
                if (onTransactionResult != null)
                {
                    onTransactionResult(purchaseId, 0, TransactionResult.FailedServiceUnavailable, context);
                }
                return false;
            }

            // The platform reports back later through this callback. The id it passes is kept as
            // ExternalTransactionData on the stored row.
            vrPlatform.Purchase(purchaseId, (isSuccessful, id) =>
            {
                if (isSuccessful)
                {
                    var purchPrice = pc.purch.GetPrice();
                    // Stored as a real-money row; AccountDbEntities does not add or subtract it
                    // from the in-game balance.
                    var realPrice = itemsAmount * purchPrice.GetPrice().Value;
                    var tr = new DbTransaction {
                        TransactionId = TransactionSecurity.GenerateTransactionId(),
                        TransactionSignature = null,
                        DateTime = DateTime.UtcNow,
                        Currency = purchPrice.GetCurrency(),
                        Kind = DbTransactionKind.InappPurchase,
                        MoneyAmount = realPrice,
                        ItemId = purchaseId,
                        ItemsAmount = itemsAmount,
                        ExternalTransactionData = id };
                    tr.TransactionSignature = TransactionSecurity.GetTransactionSignature(db.User, tr);
                    InsertTransaction(tr);

                    // The count grows, but the balance does not, since real money was paid.
                    pc.itemsCount += itemsAmount;

                    Galtenor.Analytics.Logger.ReportEvent("Purchase", purchaseId);

                    if (onTransactionResult != null)
                    {
                        onTransactionResult(purchaseId, realPrice, TransactionResult.Succeeded, context);
                    }
                }
                else
                {
                    if (onTransactionResult != null)
                    {
                        onTransactionResult(purchaseId, 0, TransactionResult.FailedUnknown, context);
                    }
                }
            });

            // Returns true as soon as the request is handed to the platform; the real outcome
            // arrives only through onTransactionResult.
            return true;
        }

        private bool BuyPurchase_Ingame_int(string purchaseId, PurchaseContainer pc, int itemsAmount, TransactionResultDelegate onTransactionResult, object context)
        {
            var purchPrice = pc.purch.GetPrice();
            // Example: price 40 with itemsAmount 2 gives 80. With a balance of 50, the caller gets
            // FailedNoMoney with 80.
            var realPrice = itemsAmount*purchPrice.GetPrice().Value;

            if (ingameMoneyAmount.Value < realPrice)
            {
                // no money
                if (onTransactionResult != null)
                {
                    onTransactionResult(purchaseId, realPrice, TransactionResult.FailedNoMoney, context);
                }
                return false;
            }

            var tr = new DbTransaction {
                TransactionId = TransactionSecurity.GenerateTransactionId(),
                TransactionSignature = null,
                DateTime = DateTime.UtcNow,
                Currency = purchPrice.GetCurrency(),
                Kind = DbTransactionKind.IngamePurchase,
                MoneyAmount = realPrice,
                ItemId = purchaseId,
                ItemsAmount = itemsAmount,
                ExternalTransactionData = null
            };
            tr.TransactionSignature = TransactionSecurity.GetTransactionSignature(db.User, tr);
            
            var insertOk = InsertTransaction(tr);
            // The count and balance change only after the row is stored, so the in-memory state
            // matches what a replay would rebuild.
            if (insertOk)
            {
                pc.itemsCount += itemsAmount;
                ingameMoneyAmount.Value -= realPrice;

                Galtenor.Analytics.Logger.ReportEvent("Purchase", purchaseId);

                if (onTransactionResult != null)
                {
                    onTransactionResult(purchaseId, realPrice, TransactionResult.Succeeded, context);
                }
            }
            else
            {
                if (onTransactionResult != null)
                {
                    onTransactionResult(purchaseId, 0, TransactionResult.FailedServiceUnavailable, context);
                }
            }
            return insertOk;
        }

        /// <summary>
        /// Only SQLiteException is turned into false; any other exception from the database call
        /// propagates to the caller.
        /// </summary>
        private bool InsertTransaction(DbTransaction tr)
        {
            try
            {
                return db.InsertPurchaseTransaction(tr);
            }
            catch (SQLiteException)
            {
                return false;
            }
        }
        private void LoadPurchases()
        {
            var purchasesProviders = PurchasesList.AllProviders;
            foreach (var purchasesProvider in purchasesProviders)
            {
                var tag = purchasesProvider.GetTag();
                // purchasesDict.Add throws if two providers define the same purchase id.
                foreach (var purch in purchasesProvider.GetPurchases())
                {
                    var pc = new PurchaseContainer { purch = purch };
                    purchasesDict.Add(purch.GetId(), pc);

                    // Add purchase container to group
                    var groupTag = purch.GetGroupTag();
                    // A purchase with a null group tag is left out of purchasesByGroups but is
                    // still listed under its provider tag.
                    if (groupTag != null)
                    {
                        purchasesByGroups.AddElementToList(groupTag, pc);
                    }

                    // Add purchase to container
                    purchasesByTags.AddElementToList(tag, pc);
                }
            }
            // Sorting by ascending group index must happen before the replay and before any group
            // query.
            foreach (var pcList in purchasesByGroups.Values)
            {
                pcList.Sort(PurchaseContainerComparision);
            }

            // The replay runs inside one db.RunInTransaction call, after all containers exist so
            // that stored item ids can be matched.
            db.RunInTransaction("PurchasesManager.LoadPurchases", AccountDbEntities);
        }

        private void AddCategorizedIncome(string incomeCategory, int incomeMoneyAmount, bool report)
        {
            // A null or empty category is totalled under "Unknown".
            if (string.IsNullOrEmpty(incomeCategory))
            {
                incomeCategory = "Unknown";
            }

            int val;
            if (!incomesByCategory.TryGetValue(incomeCategory, out val))
            {
                val = 0;
            }
            var newValue = val + incomeMoneyAmount;

            // The analytics call receives the added amount, the old total and the new total.
            // Example: an old total of 30 plus 20 passes (category, 20, 30, 50).
            if (report)
            {
                purchAnalytics.TakeCategorizedIncome(incomeCategory, incomeMoneyAmount, val, newValue);
            }

            incomesByCategory[incomeCategory] = newValue;
        }

        private void AccountDbEntities()
        {
            var transactions = db.SelectPurchaseTransactions();
            int moneyAmount = 0;
            foreach (var transaction in transactions)
            {
                // Check the transaction
                if (!TransactionSecurity.CheckTransactionSignature(db.User, transaction))
                {
                    continue;
                }

                // Process the transaction
                switch (transaction.Kind)
                {
                    case DbTransactionKind.IngameIncome:
                        moneyAmount += transaction.MoneyAmount;
                        AddCategorizedIncome(transaction.CategoryId, transaction.MoneyAmount, false);
                        break;
                    case DbTransactionKind.IngamePurchase:
                        moneyAmount -= transaction.MoneyAmount;
                        TransactionRegisterPurchase(transaction);
                        break;
                    case DbTransactionKind.InappPurchase:
                        TransactionRegisterPurchase(transaction);
                        break;
                    case DbTransactionKind.IngameConsume:
                        TransactionConsumePurchase(transaction);
                        break;
                    // An unrecognised transaction kind throws InvalidCastException, which aborts
                    // loading.
                    default:
                        throw new InvalidCastException();
                }
            }
            // Spending above recorded income is clamped. Example: income 100 and purchases 150
            // give -50, which is stored as 0.
            if (moneyAmount < 0)
            {
                moneyAmount = 0;
            }

            ingameMoneyAmount.Value = moneyAmount;
        }

        private PurchaseContainer GetPurchaseContainer(string purchaseId)
        {
            PurchaseContainer pc;
            if (!purchasesDict.TryGetValue(purchaseId, out pc))
            {
                return null;
            }
            return pc;
        }

        private void TransactionRegisterPurchase(DbTransaction tr)
        {
            var pc = GetPurchaseContainer(tr.ItemId);
            if (pc == null)
            {
                return;
            }

            // For a permanent item, each matching row overwrites the count. For a consumable, the
            // amounts accumulate across rows.
            switch (pc.purch.GetKind())
            {
                case PurchaseKind.Permanent:
                    pc.itemsCount = tr.ItemsAmount;
                    break;
                case PurchaseKind.Consumable:
                    pc.itemsCount += tr.ItemsAmount;
                    break;
            }
        }

        private void TransactionConsumePurchase(DbTransaction tr)
        {
            var pc = GetPurchaseContainer(tr.ItemId);
            if (pc == null)
            {
                return;
            }

            switch (pc.purch.GetKind())
            {
                // A consume row for a permanent item throws during loading.
                case PurchaseKind.Permanent:
                    throw new InvalidOperationException(string.Format("Can't consume purchase id={0} since it's permanent", tr.ItemId));
                case PurchaseKind.Consumable:
                    pc.itemsCount -= tr.ItemsAmount;
                    break;
            }
        }

        /// <summary>
        /// Mutable pair of a definition and its owned count; the same instance is shared by
        /// purchasesDict and the group and tag lists.
        /// </summary>
        private class PurchaseContainer
        {
            public IPurchaseDefinition purch;
            public int itemsCount;
        }

        #endregion

        /// <summary>
        /// Orders containers by ascending group index, as used for the group lists.
        /// </summary>
        private static int PurchaseContainerComparision(PurchaseContainer p1, PurchaseContainer p2)
        {
            return p1.purch.GetGroupIndex().CompareTo(p2.purch.GetGroupIndex());
        }
    }
}
