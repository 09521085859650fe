/*
 * Keeps a pending list of currency income from destroyed enemy ships and sends it in one batch.
 * Each kill has a 70% chance to add an item with a random amount for that ship's type.
 * CollectIncome passes the whole list to the purchases manager and then clears it, and does
 * nothing when the list is empty.
 */
using System;
using System.Collections.Generic;
using Galtenor.Engine;
using Galtenor.Engine.Purchases;

namespace Galtenor.Metagames.Spaceship.Purchases
{
    public static class Income
    {
        const float c_IncomeProbability = 0.7f;

        struct Range
        {
            public string itemId;
            public int min, max;
        }

        static Dictionary<EnemyType, Range> s_Incomes = new Dictionary<EnemyType, Range>
        {
            { EnemyType.Fighter, new Range { itemId = "KillFighter", min = 10, max = 26, } },
            { EnemyType.Cruiser, new Range { itemId = "KillCruiser", min = 30, max = 78, } },
            { EnemyType.Battleship, new Range { itemId = "KillBattleship", min = 100, max = 188, } },
        };

        private static FastList<PurchasesManager.IncomeItem> s_IncomesList = new FastList<PurchasesManager.IncomeItem>();

        public static void CollectIncome(GaltenorEnvironment env, PurchasesManager.TransactionResultDelegate onTransactionResult)
        {
            if (s_IncomesList.Count <= 0)
                return;
            env.PurchasesManager.TakeMultiIncome(s_IncomesList, onTransactionResult);
            s_IncomesList.Clear();
        }

        /// <returns>Gathered income</returns>
        public static int GatherRandomIncomeForKill(EnemyShip ship)
        {
            if (UnityEngine.Random.value < c_IncomeProbability)
            {
                // Any ship type missing from s_Incomes makes this indexer throw.
                Range range = s_Incomes[ship.type];
                // Unity's int Range excludes its upper bound, so the +1 makes max reachable; a
                // fighter yields 10 to 26.
                int count = UnityEngine.Random.Range(range.min, range.max + 1);
                s_IncomesList.Add(new PurchasesManager.IncomeItem(SpaceshipPurchasesProvider.StoreTitle, range.itemId, count, ship));

                return count;
            }

            return 0;
        }
    }
}
