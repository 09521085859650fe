/*
 * Pays out in-game currency through the PurchasesManager for enemy kills and for loot pickups, and
 * reports each payout to quests as a CollectCogbit event. Kill payouts are random: a chance roll
 * decides whether anything is paid, then the amount is drawn from a per-hero-type range scaled by
 * the enemy's power.
 */
using System.Collections.Generic;
using Galtenor.Engine;
using Galtenor.Engine.Purchases;
using Galtenor.Metagames.Heroes.Quests;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.Purchases {

    public static class Income {

        private struct IncomeParams {
            public string itemId;
            public float chance;
            public int min, max;
        }

        private static readonly Dictionary<HeroesHero.HeroTypeName, IncomeParams> enemyIncomes;

        static Income() {
            enemyIncomes = new Dictionary<HeroesHero.HeroTypeName, IncomeParams> {
                { HeroesHero.HeroTypeName.Zipsy, new IncomeParams { itemId = "KillDjinn", chance = 0.75f, min = 16, max = 36} },
                { HeroesHero.HeroTypeName.Anu, new IncomeParams { itemId = "KillElemental", chance = 0.75f, min = 36, max = 60} },
                { HeroesHero.HeroTypeName.Shedu, new IncomeParams { itemId = "KillGolem", chance = 0.75f, min = 12, max = 20} }
            };
        }

        public static void CollectKillIncome(GaltenorEnvironment env, HeroesHero enemy, PurchasesManager.TransactionResultDelegate onTransactionResult) {
            // The Dictionary indexer throws KeyNotFoundException for a hero type that has no
            // entry.
            IncomeParams ip = enemyIncomes[enemy.heroType];

            // With a chance of 0.75, about three kills in four pay out.
            if (UnityEngine.Random.value < ip.chance) {
                // The int overload of Random.Range excludes its maximum, so the +1 makes max
                // reachable. For example, a roll of 20 with a PowerFactor of 1.5 gives 30.
                int value = Mathf.RoundToInt(UnityEngine.Random.Range(ip.min, ip.max + 1) * enemy.PowerFactor);
                env.PurchasesManager.TakeIncome("Heroes", ip.itemId, new MoneyAmount(value), onTransactionResult, enemy);

                QuestReporter.ReportEvent(QuestEvent.CollectCogbit, 1, value);
            }
        }

        public static void CollectLootIncome(GaltenorEnvironment env, int value, HeroesLoot loot, PurchasesManager.TransactionResultDelegate onTransactionResult) {
            env.PurchasesManager.TakeIncome("Heroes", "CollectCogbitPowerup", new MoneyAmount(value), onTransactionResult, loot);

            QuestReporter.ReportEvent(QuestEvent.CollectCogbit, 1, value);
        }
    }
}
