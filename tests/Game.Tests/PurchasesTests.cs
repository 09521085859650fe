/*
 * Exercises PurchasesManager against a real database for each test: a fresh temporary data
 * directory, a new user and a GaltenorEnvironment, all closed and deleted by Dispose. Tests take
 * income and buy items, then read the balance, owned items and stored transactions. LoginAgain
 * rebuilds the environment for the same user, so balance and ownership are recomputed from the
 * stored, signed transactions. Callbacks reach OnResult, which records each one as a line of item,
 * money, result and context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galtenor.Engine;
using Galtenor.Engine.Account;
using Galtenor.Engine.Database;
using Galtenor.Engine.Purchases;
using Xunit;
using Result = Galtenor.Engine.Purchases.PurchasesManager.TransactionResult;

namespace Game.Tests
{
    public class PurchasesTests : IDisposable
    {
        private const string Armor1 = "Spaceship.ArmorUpgradeLevel1";
        private const string Armor2 = "Spaceship.ArmorUpgradeLevel2";
        private const string ArmorGroup = "Spaceship.ArmorUpgrades";

        private readonly string dir;
        private readonly User user;
        private GaltenorEnvironment env;
        private readonly List<string> results = new List<string>();

        public PurchasesTests()
        {
            // A GUID-named directory keeps each test's database apart from any other run.
            dir = Path.Combine(Path.GetTempPath(), "purchases-tests-" + Guid.NewGuid().ToString("N"));
            UnityEngine.Host.PersistentDataPath = dir;
            user = Database.CreateNewUser();
            env = new GaltenorEnvironment(user);
        }

        public void Dispose()
        {
            env.Close();
            // Everything holding the database is closed and the Host reset before the directory is
            // deleted.
            Database.ForceCloseAllInstances();
            UnityEngine.Host.Reset();
            Directory.Delete(dir, true);
        }

        private PurchasesManager Purchases { get { return env.PurchasesManager; } }

        private void OnResult(string itemId, int money, Result result, object context)
        {
            // A null context formats as empty and leaves a trailing space, as in "KillEnemy 700
            // Succeeded ".
            results.Add(string.Format("{0} {1} {2} {3}", itemId, money, result, context));
        }

        private void LoginAgain()
        {
            // The old environment is closed first, so the new one must load the user's state from
            // the database.
            env.Close();
            env = new GaltenorEnvironment(user);
        }

        [Fact]
        public void IncomeAndPurchasesAreSignedAndReloaded()
        {
            var heard = new List<int>();
            Purchases.OnIngameCurrencyAmountChanged += heard.Add;

            Assert.True(Purchases.TakeIncome("Stardust", "KillEnemy", new MoneyAmount(700), OnResult));
            Assert.True(Purchases.TakeMultiIncome(new[] {
                new PurchasesManager.IncomeItem("Stardust", "KillEnemy", 100, null),
                new PurchasesManager.IncomeItem("Quest", "Spaceship.Quest1", 200, "q") }, OnResult));
            Assert.True(Purchases.BuyPurchase(Armor1, 1, OnResult, "store"));

            Assert.Equal(new[] { "KillEnemy 700 Succeeded ", "KillEnemy 100 Succeeded ", "Spaceship.Quest1 200 Succeeded q", Armor1 + " 150 Succeeded store" }, results);
            // The event fires once per change with the new balance: 700, then +100 gives 800, +200
            // gives 1000, and the armor at 150 brings it to 850.
            Assert.Equal(new[] { 700, 800, 1000, 850 }, heard);
            Assert.Equal(850, Purchases.GetIngameCurrencyAmount());
            Assert.Equal(1, Purchases.GetItemsAmount(Armor1));

            Database db = env.Account.Database;
            IList<DbTransaction> stored = db.SelectPurchaseTransactions();
            Assert.Equal(4, stored.Count);
            Assert.All(stored, tr => Assert.True(TransactionSecurity.CheckTransactionSignature(db.User, tr)));
            // Income rows keep their category, while the purchase row has none.
            Assert.Equal(new[] { "Stardust", "Stardust", "Quest", null }, stored.Select(tr => tr.CategoryId));

            LoginAgain();
            Assert.Equal(850, Purchases.GetIngameCurrencyAmount());
            Assert.True(Purchases.IsPurchaseBought(Armor1));
            int index;
            // The index is the position within the group, 0 for level 1; owning level 1 makes
            // level 2 available.
            Assert.Equal(Armor1, Purchases.GetLastBoughtPurchaseInGroup(ArmorGroup, out index).GetId());
            Assert.Equal(0, index);
            Assert.True(Purchases.GetIsPurchaseAvailable(Armor2));
        }

        [Fact]
        public void AvailabilityAndBalanceGateBuying()
        {
            Purchases.TakeIncome("Stardust", "KillEnemy", new MoneyAmount(1000), null);

            // Upgrades of a group are bought in order.
            Assert.False(Purchases.GetIsPurchaseAvailable(Armor2));
            Assert.False(Purchases.BuyPurchase(Armor2, 1, OnResult, null));
            Assert.True(Purchases.CanBuyPurchaseForIngameCurrency("Spaceship.ShieldUpgradeLevel1"));
            // Shield level 1 costs 600 each, as the FailedNoMoney line reports 1200 for two
            // against a balance of 1000.
            Assert.False(Purchases.CanBuyPurchaseForIngameCurrency("Spaceship.ShieldUpgradeLevel1", 2));
            Assert.False(Purchases.BuyPurchase("Spaceship.ShieldUpgradeLevel1", 2, OnResult, null));
            // A not-available refusal reports money 0. Neither failure changes the balance or
            // writes a transaction, so only the income row is stored.
            Assert.Equal(new[] { Armor2 + " 0 FailedNotAvailable ", "Spaceship.ShieldUpgradeLevel1 1200 FailedNoMoney " }, results);
            Assert.Equal(1000, Purchases.GetIngameCurrencyAmount());
            Assert.Single(env.Account.Database.SelectPurchaseTransactions());

            Assert.True(Purchases.BuyPurchase(Armor1, 1, null, null));
            Assert.True(Purchases.BuyPurchase(Armor2, 1, null, null));
            int index;
            Purchases.GetLastBoughtPurchaseInGroup(ArmorGroup, out index);
            Assert.Equal(1, index);
            // 1000 - 150 - 500 = 350, so level 2 costs 500. Level 4 stays unavailable because
            // level 3 is not owned.
            Assert.Equal(350, Purchases.GetIngameCurrencyAmount());
            Assert.False(Purchases.GetIsPurchaseAvailable("Spaceship.ArmorUpgradeLevel4"));

            Assert.Throws<ArgumentException>(() => Purchases.BuyPurchase("Spaceship.NoSuchUpgrade", 1, null, null));
            Assert.Throws<ArgumentException>(() => Purchases.BuyPurchase(Armor1, 0, null, null));
            Assert.Throws<ArgumentException>(() => Purchases.TakeIncome("Stardust", "KillEnemy", new MoneyAmount(0), null));
            // ToList enumerates the sequence, so an error raised only during enumeration is still
            // caught inside the lambda.
            Assert.Throws<ArgumentException>(() => Purchases.GetPurchasesByGroupTag("Spaceship.NoSuchUpgrades").ToList());
            Assert.Equal(350, Purchases.GetIngameCurrencyAmount());
        }

        [Fact]
        public void InappPurchaseAnswersServiceUnavailable()
        {
            Purchases.TakeIncome("Stardust", "KillEnemy", new MoneyAmount(5000), null);

            // The definition has a price of 599, but the item is not payable in in-game currency.
            // The buy reports FailedServiceUnavailable with money 0 and writes nothing.
            Assert.Equal(599, Purchases.GetPurchaseDefinition("PRINOZA_HEROES_01").GetPrice().GetPrice().Value);
            Assert.False(Purchases.CanBuyPurchaseForIngameCurrency("PRINOZA_HEROES_01"));
            Assert.False(Purchases.BuyPurchase("PRINOZA_HEROES_01", 1, OnResult, "panel"));

            Assert.Equal(new[] { "PRINOZA_HEROES_01 0 FailedServiceUnavailable panel" }, results);
            Assert.False(Purchases.IsPurchaseBought("PRINOZA_HEROES_01"));
            Assert.Equal(5000, Purchases.GetIngameCurrencyAmount());
            Assert.Single(env.Account.Database.SelectPurchaseTransactions());
        }

        [Fact]
        public void TamperedTransactionsAreSkippedOnReload()
        {
            Purchases.TakeIncome("Stardust", "KillEnemy", new MoneyAmount(500), null);
            Purchases.TakeIncome("Quest", "Spaceship.Quest1", new MoneyAmount(300), null);
            Purchases.BuyPurchase(Armor1, 1, null, null);
            // 500 + 300 - 150 = 650.
            Assert.Equal(650, Purchases.GetIngameCurrencyAmount());

            // Changing a stored amount breaks that row's signature, so the reload skips the
            // KillEnemy income: 300 - 150 = 150. The armor purchase still counts.
            env.Account.Database.RunInTransaction("tamper", sqc => sqc.Execute("UPDATE transactions SET MoneyAmount = 5000 WHERE ItemId = 'KillEnemy'"));
            LoginAgain();
            Assert.Equal(150, Purchases.GetIngameCurrencyAmount());
            Assert.True(Purchases.IsPurchaseBought(Armor1));

            // The category is signed too; with no valid income left the balance stops at zero.
            env.Account.Database.RunInTransaction("tamper", sqc => sqc.Execute("UPDATE transactions SET CategoryId = 'Bank' WHERE CategoryId = 'Quest'"));
            LoginAgain();
            Assert.Equal(0, Purchases.GetIngameCurrencyAmount());
            Assert.True(Purchases.IsPurchaseBought(Armor1));
        }
    }
}
