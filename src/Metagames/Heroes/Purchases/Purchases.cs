/*
 * Declares the Heroes store. It holds nine-level upgrade lines for three heroes plus lives and
 * energy, each line grouped under its own tag. HeroesPurchasesProvider hands the fixed definition
 * list to the purchases system. Its static helpers read back the last bought upgrade in a group,
 * or a default Upgrade with no id or tag when that group yields none. Those defaults carry 1 for
 * hero power, 3 for lives and 100 for energy as their last argument, the base that each line's
 * levels raise.
 */
using Galtenor.Engine;
using Galtenor.Engine.Purchases;
using System.Collections.Generic;

namespace Galtenor.Metagames.Heroes.Purchases
{
    /// <summary>
    /// Purchase ids, one per level of each line; each is used by exactly one entry in
    /// s_PurchasesLists and starts with the same Heroes. prefix as the group tags.
    /// </summary>
    internal static class Purchase
    {
        public static readonly string AnuUpgradeLevel1      = "Heroes.AnuUpgradeLevel1";
        public static readonly string AnuUpgradeLevel2      = "Heroes.AnuUpgradeLevel2";
        public static readonly string AnuUpgradeLevel3      = "Heroes.AnuUpgradeLevel3";
        public static readonly string AnuUpgradeLevel4      = "Heroes.AnuUpgradeLevel4";
        public static readonly string AnuUpgradeLevel5      = "Heroes.AnuUpgradeLevel5";
        public static readonly string AnuUpgradeLevel6      = "Heroes.AnuUpgradeLevel6";
        public static readonly string AnuUpgradeLevel7      = "Heroes.AnuUpgradeLevel7";
        public static readonly string AnuUpgradeLevel8      = "Heroes.AnuUpgradeLevel8";
        public static readonly string AnuUpgradeLevel9      = "Heroes.AnuUpgradeLevel9";

        public static readonly string SheduUpgradeLevel1    = "Heroes.SheduUpgradeLevel1";
        public static readonly string SheduUpgradeLevel2    = "Heroes.SheduUpgradeLevel2";
        public static readonly string SheduUpgradeLevel3    = "Heroes.SheduUpgradeLevel3";
        public static readonly string SheduUpgradeLevel4    = "Heroes.SheduUpgradeLevel4";
        public static readonly string SheduUpgradeLevel5    = "Heroes.SheduUpgradeLevel5";
        public static readonly string SheduUpgradeLevel6    = "Heroes.SheduUpgradeLevel6";
        public static readonly string SheduUpgradeLevel7    = "Heroes.SheduUpgradeLevel7";
        public static readonly string SheduUpgradeLevel8    = "Heroes.SheduUpgradeLevel8";
        public static readonly string SheduUpgradeLevel9    = "Heroes.SheduUpgradeLevel9";

        public static readonly string ZipsyUpgradeLevel1    = "Heroes.ZipsyUpgradeLevel1";
        public static readonly string ZipsyUpgradeLevel2    = "Heroes.ZipsyUpgradeLevel2";
        public static readonly string ZipsyUpgradeLevel3    = "Heroes.ZipsyUpgradeLevel3";
        public static readonly string ZipsyUpgradeLevel4    = "Heroes.ZipsyUpgradeLevel4";
        public static readonly string ZipsyUpgradeLevel5    = "Heroes.ZipsyUpgradeLevel5";
        public static readonly string ZipsyUpgradeLevel6    = "Heroes.ZipsyUpgradeLevel6";
        public static readonly string ZipsyUpgradeLevel7    = "Heroes.ZipsyUpgradeLevel7";
        public static readonly string ZipsyUpgradeLevel8    = "Heroes.ZipsyUpgradeLevel8";
        public static readonly string ZipsyUpgradeLevel9    = "Heroes.ZipsyUpgradeLevel9";

        public static readonly string LivesUpgradeLevel1    = "Heroes.LivesUpgradeLevel1";
        public static readonly string LivesUpgradeLevel2    = "Heroes.LivesUpgradeLevel2";
        public static readonly string LivesUpgradeLevel3    = "Heroes.LivesUpgradeLevel3";
        public static readonly string LivesUpgradeLevel4    = "Heroes.LivesUpgradeLevel4";
        public static readonly string LivesUpgradeLevel5    = "Heroes.LivesUpgradeLevel5";
        public static readonly string LivesUpgradeLevel6    = "Heroes.LivesUpgradeLevel6";
        public static readonly string LivesUpgradeLevel7    = "Heroes.LivesUpgradeLevel7";
        public static readonly string LivesUpgradeLevel8    = "Heroes.LivesUpgradeLevel8";
        public static readonly string LivesUpgradeLevel9    = "Heroes.LivesUpgradeLevel9";

        public static readonly string EnergyUpgradeLevel1    = "Heroes.EnergyUpgradeLevel1";
        public static readonly string EnergyUpgradeLevel2    = "Heroes.EnergyUpgradeLevel2";
        public static readonly string EnergyUpgradeLevel3    = "Heroes.EnergyUpgradeLevel3";
        public static readonly string EnergyUpgradeLevel4    = "Heroes.EnergyUpgradeLevel4";
        public static readonly string EnergyUpgradeLevel5    = "Heroes.EnergyUpgradeLevel5";
        public static readonly string EnergyUpgradeLevel6    = "Heroes.EnergyUpgradeLevel6";
        public static readonly string EnergyUpgradeLevel7    = "Heroes.EnergyUpgradeLevel7";
        public static readonly string EnergyUpgradeLevel8    = "Heroes.EnergyUpgradeLevel8";
        public static readonly string EnergyUpgradeLevel9    = "Heroes.EnergyUpgradeLevel9";
    }

    public class HeroesPurchasesProvider : IPurchasesProvider
    {
        /// <summary>
        /// GetTag reports this value to the purchases system; StoreTitle happens to hold the same
        /// text.
        /// </summary>
        public const string Tag = "Heroes";
        public const string StoreTitle = "Heroes";

        /// <summary>
        /// Group tags: every definition in s_PurchasesLists carries one of these five, and the
        /// static helpers query GetLastBoughtPurchaseInGroup with them.
        /// </summary>
        public const string c_AnuTag = "Heroes.AnuUpgrades";
        public const string c_SheduTag = "Heroes.SheduUpgrades";
        public const string c_ZipsyTag = "Heroes.ZipsyUpgrades";
        public const string c_LivesTag = "Heroes.LivesUpgrades";
        public const string c_EnergyTag = "Heroes.EnergyUpgrades";

        /// <summary>
        /// Only the three hero lines are reachable by hero type; lives and energy are read through
        /// GetPlayerUpgrades instead.
        /// </summary>
        static readonly Dictionary<HeroesHero.HeroTypeName, string> heroTypeToTag = new Dictionary<HeroesHero.HeroTypeName, string>
        {
            { HeroesHero.HeroTypeName.Anu,  c_AnuTag },
            { HeroesHero.HeroTypeName.Zipsy, c_ZipsyTag },
            { HeroesHero.HeroTypeName.Shedu, c_SheduTag }
        };

        /// <summary>
        /// Same text as Tag.
        /// </summary>
        public string GetTag()
        {
            return Tag;
        }


        /// <summary>
        /// Fallbacks built with null id and tag, so they belong to no group and are not among the
        /// definitions offered for sale.
        /// </summary>
        static readonly Upgrade c_DefaultHeroPower = new Upgrade(null, null, 0, 0, 1f);
        static readonly Upgrade c_DefaultLives = new Upgrade(null, null, 0, 0, 3f);
        static readonly Upgrade c_DefaultEnergy = new Upgrade(null, null, 0, 0, 100f);
        /// <summary>
        /// Each entry passes id, group tag, a third argument running 0 to 8 within its group, a
        /// price and a value. Hero lines raise the value from 1.2 by 0.2 per level to 2.2, then
        /// 2.4, 2.7 and 3. Lives go from 4 to 12, one per level, above the default 3. Energy goes
        /// from 105 to 140 by 5, then jumps to 150. Prices roughly double per level, e.g. Anu 250,
        /// 500, 1000 up to 16000, then 35000 and 70000.
        /// </summary>
        static readonly IPurchaseDefinition[] s_PurchasesLists =
        {
            new Upgrade(Purchase.AnuUpgradeLevel1, c_AnuTag, 0, 250, 1.2f),
            new Upgrade(Purchase.AnuUpgradeLevel2, c_AnuTag, 1, 500, 1.4f),
            new Upgrade(Purchase.AnuUpgradeLevel3, c_AnuTag, 2, 1000, 1.6f),
            new Upgrade(Purchase.AnuUpgradeLevel4, c_AnuTag, 3, 2000, 1.8f),
            new Upgrade(Purchase.AnuUpgradeLevel5, c_AnuTag, 4, 4000, 2f),
            new Upgrade(Purchase.AnuUpgradeLevel6, c_AnuTag, 5, 8000, 2.2f),
            new Upgrade(Purchase.AnuUpgradeLevel7, c_AnuTag, 6, 16000, 2.4f),
            new Upgrade(Purchase.AnuUpgradeLevel8, c_AnuTag, 7, 35000, 2.7f),
            new Upgrade(Purchase.AnuUpgradeLevel9, c_AnuTag, 8, 70000, 3f),
            new Upgrade(Purchase.SheduUpgradeLevel1, c_SheduTag, 0, 150, 1.2f),
            new Upgrade(Purchase.SheduUpgradeLevel2, c_SheduTag, 1, 300, 1.4f),
            new Upgrade(Purchase.SheduUpgradeLevel3, c_SheduTag, 2, 600, 1.6f),
            new Upgrade(Purchase.SheduUpgradeLevel4, c_SheduTag, 3, 1200, 1.8f),
            new Upgrade(Purchase.SheduUpgradeLevel5, c_SheduTag, 4, 2400, 2f),
            new Upgrade(Purchase.SheduUpgradeLevel6, c_SheduTag, 5, 4800, 2.2f),
            new Upgrade(Purchase.SheduUpgradeLevel7, c_SheduTag, 6, 10000, 2.4f),
            new Upgrade(Purchase.SheduUpgradeLevel8, c_SheduTag, 7, 25000, 2.7f),
            new Upgrade(Purchase.SheduUpgradeLevel9, c_SheduTag, 8, 45000, 3f),
            new Upgrade(Purchase.ZipsyUpgradeLevel1, c_ZipsyTag, 0, 200, 1.2f),
            new Upgrade(Purchase.ZipsyUpgradeLevel2, c_ZipsyTag, 1, 400, 1.4f),
            new Upgrade(Purchase.ZipsyUpgradeLevel3, c_ZipsyTag, 2, 800, 1.6f),
            new Upgrade(Purchase.ZipsyUpgradeLevel4, c_ZipsyTag, 3, 1600, 1.8f),
            new Upgrade(Purchase.ZipsyUpgradeLevel5, c_ZipsyTag, 4, 3200, 2f),
            new Upgrade(Purchase.ZipsyUpgradeLevel6, c_ZipsyTag, 5, 6400, 2.2f),
            new Upgrade(Purchase.ZipsyUpgradeLevel7, c_ZipsyTag, 6, 13000, 2.4f),
            new Upgrade(Purchase.ZipsyUpgradeLevel8, c_ZipsyTag, 7, 30000, 2.7f),
            new Upgrade(Purchase.ZipsyUpgradeLevel9, c_ZipsyTag, 8, 60000, 3f),
            new Upgrade(Purchase.LivesUpgradeLevel1, c_LivesTag, 0, 140, 4f),
            new Upgrade(Purchase.LivesUpgradeLevel2, c_LivesTag, 1, 280, 5f),
            new Upgrade(Purchase.LivesUpgradeLevel3, c_LivesTag, 2, 550, 6f),
            new Upgrade(Purchase.LivesUpgradeLevel4, c_LivesTag, 3, 1100, 7f),
            new Upgrade(Purchase.LivesUpgradeLevel5, c_LivesTag, 4, 2200, 8f),
            new Upgrade(Purchase.LivesUpgradeLevel6, c_LivesTag, 5, 4400, 9f),
            new Upgrade(Purchase.LivesUpgradeLevel7, c_LivesTag, 6, 8800, 10f),
            new Upgrade(Purchase.LivesUpgradeLevel8, c_LivesTag, 7, 17000, 11f),
            new Upgrade(Purchase.LivesUpgradeLevel9, c_LivesTag, 8, 34000, 12f),
            new Upgrade(Purchase.EnergyUpgradeLevel1, c_EnergyTag, 0, 120, 105f),
            new Upgrade(Purchase.EnergyUpgradeLevel2, c_EnergyTag, 1, 240, 110f),
            new Upgrade(Purchase.EnergyUpgradeLevel3, c_EnergyTag, 2, 480, 115f),
            new Upgrade(Purchase.EnergyUpgradeLevel4, c_EnergyTag, 3, 900, 120f),
            new Upgrade(Purchase.EnergyUpgradeLevel5, c_EnergyTag, 4, 1800, 125f),
            new Upgrade(Purchase.EnergyUpgradeLevel6, c_EnergyTag, 5, 3600, 130f),
            new Upgrade(Purchase.EnergyUpgradeLevel7, c_EnergyTag, 6, 7200, 135f),
            new Upgrade(Purchase.EnergyUpgradeLevel8, c_EnergyTag, 7, 14000, 140f),
            new Upgrade(Purchase.EnergyUpgradeLevel9, c_EnergyTag, 8, 28000, 150f)
        };

        public HeroesPurchasesProvider()
        {
        }

        /// <summary>
        /// The same static array instance is returned on every call.
        /// </summary>
        public IEnumerable<IPurchaseDefinition> GetPurchases()
        {
            return s_PurchasesLists;
        }

        public static void GetPlayerUpgrades(GaltenorEnvironment env, out Upgrade lives, out Upgrade energy)
        {
            // The out count lands in num and is never read.
            var pm = env.PurchasesManager;
            int num;
            // The as cast plus ?? turns both a null result and a non-Upgrade purchase into the
            // default, so neither out value is ever null.
            lives = pm.GetLastBoughtPurchaseInGroup(c_LivesTag, out num) as Upgrade ?? c_DefaultLives;
            energy = pm.GetLastBoughtPurchaseInGroup(c_EnergyTag, out num) as Upgrade ?? c_DefaultEnergy;
        }

        public static Upgrade GetHeroPower(GaltenorEnvironment env, HeroesHero.HeroTypeName heroType)
        {
            // The indexer throws KeyNotFoundException for a hero type without an entry in
            // heroTypeToTag, so this works only for Anu, Zipsy and Shedu.
            var heroTag = heroTypeToTag[heroType];
            int num;
            // With nothing bought in the group, the shared default with value 1 comes back.
            return env.PurchasesManager.GetLastBoughtPurchaseInGroup(heroTag, out num) as Upgrade ?? c_DefaultHeroPower;
        }
    }
}
