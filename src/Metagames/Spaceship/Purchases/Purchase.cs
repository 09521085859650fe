/*
 * Defines the spaceship store's catalogue of upgrades and looks up what the player currently owns.
 * Purchase holds the IDs of nine levels for each of five upgrade lines. SpaceshipPurchasesProvider
 * lists every level as a definition with its group tag, index within the group, price and combat
 * values, and hands that list to the purchases manager through GetTag and GetPurchases. GetDefense
 * and GetWeaponDamage ask the manager for the last bought purchase in a group. When the answer is
 * not of the expected type, they fall back to built-in base values.
 */
using System.Collections.Generic;

using Galtenor.Engine;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Purchases;

namespace Galtenor.Metagames.Spaceship.Purchases
{
    using UpgradesImpl;

    /// <summary>
    /// IDs of every upgrade level. Each is used once in s_PurchasesLists, and the level number in
    /// the ID equals that entry's group index plus one.
    /// </summary>
    public static class Purchase
    {
        public static readonly string ArmorUpgradeLevel1 = "Spaceship.ArmorUpgradeLevel1";
        public static readonly string ArmorUpgradeLevel2 = "Spaceship.ArmorUpgradeLevel2";
        public static readonly string ArmorUpgradeLevel3 = "Spaceship.ArmorUpgradeLevel3";
        public static readonly string ArmorUpgradeLevel4 = "Spaceship.ArmorUpgradeLevel4";
        public static readonly string ArmorUpgradeLevel5 = "Spaceship.ArmorUpgradeLevel5";
        public static readonly string ArmorUpgradeLevel6 = "Spaceship.ArmorUpgradeLevel6";
        public static readonly string ArmorUpgradeLevel7 = "Spaceship.ArmorUpgradeLevel7";
        public static readonly string ArmorUpgradeLevel8 = "Spaceship.ArmorUpgradeLevel8";
        public static readonly string ArmorUpgradeLevel9 = "Spaceship.ArmorUpgradeLevel9";
        public static readonly string ShieldUpgradeLevel1 = "Spaceship.ShieldUpgradeLevel1";
        public static readonly string ShieldUpgradeLevel2 = "Spaceship.ShieldUpgradeLevel2";
        public static readonly string ShieldUpgradeLevel3 = "Spaceship.ShieldUpgradeLevel3";
        public static readonly string ShieldUpgradeLevel4 = "Spaceship.ShieldUpgradeLevel4";
        public static readonly string ShieldUpgradeLevel5 = "Spaceship.ShieldUpgradeLevel5";
        public static readonly string ShieldUpgradeLevel6 = "Spaceship.ShieldUpgradeLevel6";
        public static readonly string ShieldUpgradeLevel7 = "Spaceship.ShieldUpgradeLevel7";
        public static readonly string ShieldUpgradeLevel8 = "Spaceship.ShieldUpgradeLevel8";
        public static readonly string ShieldUpgradeLevel9 = "Spaceship.ShieldUpgradeLevel9";
        public static readonly string LaserDronesUpgradeLevel1 = "Spaceship.LaserDronesUpgradeLevel1";
        public static readonly string LaserDronesUpgradeLevel2 = "Spaceship.LaserDronesUpgradeLevel2";
        public static readonly string LaserDronesUpgradeLevel3 = "Spaceship.LaserDronesUpgradeLevel3";
        public static readonly string LaserDronesUpgradeLevel4 = "Spaceship.LaserDronesUpgradeLevel4";
        public static readonly string LaserDronesUpgradeLevel5 = "Spaceship.LaserDronesUpgradeLevel5";
        public static readonly string LaserDronesUpgradeLevel6 = "Spaceship.LaserDronesUpgradeLevel6";
        public static readonly string LaserDronesUpgradeLevel7 = "Spaceship.LaserDronesUpgradeLevel7";
        public static readonly string LaserDronesUpgradeLevel8 = "Spaceship.LaserDronesUpgradeLevel8";
        public static readonly string LaserDronesUpgradeLevel9 = "Spaceship.LaserDronesUpgradeLevel9";
        public static readonly string PewPewUpgradeLevel1 = "Spaceship.PewPewUpgradeLevel1";
        public static readonly string PewPewUpgradeLevel2 = "Spaceship.PewPewUpgradeLevel2";
        public static readonly string PewPewUpgradeLevel3 = "Spaceship.PewPewUpgradeLevel3";
        public static readonly string PewPewUpgradeLevel4 = "Spaceship.PewPewUpgradeLevel4";
        public static readonly string PewPewUpgradeLevel5 = "Spaceship.PewPewUpgradeLevel5";
        public static readonly string PewPewUpgradeLevel6 = "Spaceship.PewPewUpgradeLevel6";
        public static readonly string PewPewUpgradeLevel7 = "Spaceship.PewPewUpgradeLevel7";
        public static readonly string PewPewUpgradeLevel8 = "Spaceship.PewPewUpgradeLevel8";
        public static readonly string PewPewUpgradeLevel9 = "Spaceship.PewPewUpgradeLevel9";
        public static readonly string FireStormUpgradeLevel1 = "Spaceship.FireStormUpgradeLevel1";
        public static readonly string FireStormUpgradeLevel2 = "Spaceship.FireStormUpgradeLevel2";
        public static readonly string FireStormUpgradeLevel3 = "Spaceship.FireStormUpgradeLevel3";
        public static readonly string FireStormUpgradeLevel4 = "Spaceship.FireStormUpgradeLevel4";
        public static readonly string FireStormUpgradeLevel5 = "Spaceship.FireStormUpgradeLevel5";
        public static readonly string FireStormUpgradeLevel6 = "Spaceship.FireStormUpgradeLevel6";
        public static readonly string FireStormUpgradeLevel7 = "Spaceship.FireStormUpgradeLevel7";
        public static readonly string FireStormUpgradeLevel8 = "Spaceship.FireStormUpgradeLevel8";
        public static readonly string FireStormUpgradeLevel9 = "Spaceship.FireStormUpgradeLevel9";
    }

    public class SpaceshipPurchasesProvider : IPurchasesProvider
    {
        public const string Tag = "Spaceship";
        /// <summary>
        /// Store title stamped on each income item that Income.GatherRandomIncomeForKill queues.
        /// </summary>
        public const string StoreTitle = "Stardust";

        /// <summary>
        /// Group tags. Each entry in s_PurchasesLists carries one, and GetDefense and
        /// GetWeaponDamage query groups by these same constants, so a change here applies to both
        /// sides.
        /// </summary>
        public const string c_ArmorTag = "Spaceship.ArmorUpgrades";
        public const string c_ShieldTag = "Spaceship.ShieldUpgrades";
        public const string c_LaserDronesTag = "Spaceship.LaserDronesUpgrades";
        public const string c_PewPewTag = "Spaceship.PewPewUpgrades";
        public const string c_FireStormTag = "Spaceship.FireStormUpgrades";

        /// <summary>
        /// Maps each weapon kind to its group tag and to the base values used when nothing in that
        /// group is owned. The base entries have no ID or tag, and zero price and index. Only
        /// LaserDrones, PewPew and FireStorm are keyed, so any other kind makes the lookup in
        /// GetWeaponDamage throw. Base values sit below level 1: for example, PewPew has 500
        /// against armor and 210 against shields, versus 600 and 250 at level 1.
        /// </summary>
        static Dictionary<CogTaskKind, KeyValuePair<string, OffenseUpgrade>> s_WeaponUpgrades = new Dictionary<CogTaskKind, KeyValuePair<string, OffenseUpgrade>>()
        {
            { CogTaskKind.LaserDrones, new KeyValuePair<string, OffenseUpgrade>(c_LaserDronesTag, new OffenseUpgrade(null, null, 0, 0, 300, 120)) },
            { CogTaskKind.PewPew, new KeyValuePair<string, OffenseUpgrade>(c_PewPewTag, new OffenseUpgrade(null, null, 0, 0, 500, 210)) },
            { CogTaskKind.FireStorm, new KeyValuePair<string, OffenseUpgrade>(c_FireStormTag, new OffenseUpgrade(null, null, 0, 0, 150, 800)) },
        };

        /// <summary>
        /// Base defense when no armor or shield level is owned. Each sits one step below level 1:
        /// 7000 against 8000 for armor, and 1600 against 1800 for shields.
        /// </summary>
        static readonly DefenseUpgrade c_DefaultArmor = new DefenseUpgrade(null, null, 0, 0, 7000);
        static readonly DefenseUpgrade c_DefaultShield = new DefenseUpgrade(null, null, 0, 0, 1600);

        /// <summary>
        /// Full catalogue, with nine entries per group at group index 0 to 8. The arguments are ID,
        /// group tag, group index and price, followed by either the defense value or the values
        /// against armor and shields. Within each group, price and values rise with the index:
        /// armor gains 1000 per level, shields 200, PewPew 100 against armor and 40 against
        /// shields, FireStorm 30 and 160, and LaserDrones 60 against armor. Shield prices run 600,
        /// 2500 and 10000, then rise by 12000 each level up to 82000.
        /// </summary>
        static private readonly IPurchaseDefinition[] s_PurchasesLists = new IPurchaseDefinition[]
        {
            #region Shields

            new DefenseUpgrade(Purchase.ShieldUpgradeLevel1, c_ShieldTag, 0, 600, 1800),
            new DefenseUpgrade(Purchase.ShieldUpgradeLevel2, c_ShieldTag, 1, 2500, 2000),
            new DefenseUpgrade(Purchase.ShieldUpgradeLevel3, c_ShieldTag, 2, 10000, 2200),
            new DefenseUpgrade(Purchase.ShieldUpgradeLevel4, c_ShieldTag, 3, 22000, 2400),
            new DefenseUpgrade(Purchase.ShieldUpgradeLevel5, c_ShieldTag, 4, 34000, 2600),
            new DefenseUpgrade(Purchase.ShieldUpgradeLevel6, c_ShieldTag, 5, 46000, 2800),
            new DefenseUpgrade(Purchase.ShieldUpgradeLevel7, c_ShieldTag, 6, 58000, 3000),
            new DefenseUpgrade(Purchase.ShieldUpgradeLevel8, c_ShieldTag, 7, 70000, 3200),
            new DefenseUpgrade(Purchase.ShieldUpgradeLevel9, c_ShieldTag, 8, 82000, 3400),

            #endregion

            #region Armors

            new DefenseUpgrade(Purchase.ArmorUpgradeLevel1, c_ArmorTag, 0, 150, 8000),
            new DefenseUpgrade(Purchase.ArmorUpgradeLevel2, c_ArmorTag, 1, 500, 9000),
            new DefenseUpgrade(Purchase.ArmorUpgradeLevel3, c_ArmorTag, 2, 1000, 10000),
            new DefenseUpgrade(Purchase.ArmorUpgradeLevel4, c_ArmorTag, 3, 3000, 11000),
            new DefenseUpgrade(Purchase.ArmorUpgradeLevel5, c_ArmorTag, 4, 9000, 12000),
            new DefenseUpgrade(Purchase.ArmorUpgradeLevel6, c_ArmorTag, 5, 19000, 13000),
            new DefenseUpgrade(Purchase.ArmorUpgradeLevel7, c_ArmorTag, 6, 29000, 14000),
            new DefenseUpgrade(Purchase.ArmorUpgradeLevel8, c_ArmorTag, 7, 40000, 15000),
            new DefenseUpgrade(Purchase.ArmorUpgradeLevel9, c_ArmorTag, 8, 50000, 16000),

            #endregion

            #region Weapons

            new OffenseUpgrade(Purchase.LaserDronesUpgradeLevel1, c_LaserDronesTag, 0, 500, 360, 140),
            new OffenseUpgrade(Purchase.LaserDronesUpgradeLevel2, c_LaserDronesTag, 1, 2000, 420, 160),
            new OffenseUpgrade(Purchase.LaserDronesUpgradeLevel3, c_LaserDronesTag, 2, 5000, 480, 200),
            new OffenseUpgrade(Purchase.LaserDronesUpgradeLevel4, c_LaserDronesTag, 3, 10000, 540, 220),
            new OffenseUpgrade(Purchase.LaserDronesUpgradeLevel5, c_LaserDronesTag, 4, 21000, 600, 240),
            new OffenseUpgrade(Purchase.LaserDronesUpgradeLevel6, c_LaserDronesTag, 5, 31000, 660, 260),
            new OffenseUpgrade(Purchase.LaserDronesUpgradeLevel7, c_LaserDronesTag, 6, 42000, 720, 280),
            new OffenseUpgrade(Purchase.LaserDronesUpgradeLevel8, c_LaserDronesTag, 7, 52000, 780, 300),
            new OffenseUpgrade(Purchase.LaserDronesUpgradeLevel9, c_LaserDronesTag, 8, 63000, 840, 320),

            new OffenseUpgrade(Purchase.PewPewUpgradeLevel1, c_PewPewTag, 0, 400, 600, 250),
            new OffenseUpgrade(Purchase.PewPewUpgradeLevel2, c_PewPewTag, 1, 1500, 700, 290),
            new OffenseUpgrade(Purchase.PewPewUpgradeLevel3, c_PewPewTag, 2, 5000, 800, 330),
            new OffenseUpgrade(Purchase.PewPewUpgradeLevel4, c_PewPewTag, 3, 9000, 900, 370),
            new OffenseUpgrade(Purchase.PewPewUpgradeLevel5, c_PewPewTag, 4, 18000, 1000, 410),
            new OffenseUpgrade(Purchase.PewPewUpgradeLevel6, c_PewPewTag, 5, 27000, 1100, 450),
            new OffenseUpgrade(Purchase.PewPewUpgradeLevel7, c_PewPewTag, 6, 36000, 1200, 490),
            new OffenseUpgrade(Purchase.PewPewUpgradeLevel8, c_PewPewTag, 7, 45000, 1300, 530),
            new OffenseUpgrade(Purchase.PewPewUpgradeLevel9, c_PewPewTag, 8, 54000, 1400, 570),

            new OffenseUpgrade(Purchase.FireStormUpgradeLevel1, c_FireStormTag, 0, 200, 180, 960),
            new OffenseUpgrade(Purchase.FireStormUpgradeLevel2, c_FireStormTag, 1, 800, 210, 1120),
            new OffenseUpgrade(Purchase.FireStormUpgradeLevel3, c_FireStormTag, 2, 2000, 240, 1280),
            new OffenseUpgrade(Purchase.FireStormUpgradeLevel4, c_FireStormTag, 3, 5000, 270, 1440),
            new OffenseUpgrade(Purchase.FireStormUpgradeLevel5, c_FireStormTag, 4, 12000, 300, 1600),
            new OffenseUpgrade(Purchase.FireStormUpgradeLevel6, c_FireStormTag, 5, 20000, 330, 1760),
            new OffenseUpgrade(Purchase.FireStormUpgradeLevel7, c_FireStormTag, 6, 29000, 360, 1920),
            new OffenseUpgrade(Purchase.FireStormUpgradeLevel8, c_FireStormTag, 7, 38000, 390, 2080),
            new OffenseUpgrade(Purchase.FireStormUpgradeLevel9, c_FireStormTag, 8, 47000, 420, 2240),

            #endregion
        };

        public string GetTag()
        {
            return Tag;
        }

        public IEnumerable<IPurchaseDefinition> GetPurchases()
        {
            // Returns the static array itself, so every provider instance exposes the same
            // definitions.
            return s_PurchasesLists;
        }

        /// <summary>
        /// Gives the last bought armor and shield levels, or c_DefaultArmor and c_DefaultShield for
        /// a group where the lookup yields nothing usable.
        /// </summary>
        public static void GetDefense(GaltenorEnvironment env, out DefenseUpgrade armor, out DefenseUpgrade shield)
        {
            PurchasesManager mgr = env.PurchasesManager;
            int index;
            // The as cast turns both a null result and a definition of another type into null, and
            // ?? then substitutes the base value. The group index output is not used.
            armor = mgr.GetLastBoughtPurchaseInGroup(c_ArmorTag, out index) as DefenseUpgrade ?? c_DefaultArmor;
            shield = mgr.GetLastBoughtPurchaseInGroup(c_ShieldTag, out index) as DefenseUpgrade ?? c_DefaultShield;
        }

        /// <summary>
        /// Gives the offense values for one weapon kind: the last bought level in its group, or the
        /// base values from s_WeaponUpgrades. If the manager reports FireStorm level 3 as last
        /// bought, the result is 240 against armor and 1280 against shields; with nothing owned, it
        /// is 150 and 800.
        /// </summary>
        public static OffenseUpgrade GetWeaponDamage(GaltenorEnvironment env, CogTaskKind weaponKind)
        {
            var prop = s_WeaponUpgrades[weaponKind];
            PurchasesManager mgr = env.PurchasesManager;
            int index;
            string tag = prop.Key;
            // prop.Value is the shared base instance, so every caller with no owned level gets the
            // same object.
            return mgr.GetLastBoughtPurchaseInGroup(tag, out index) as OffenseUpgrade ?? prop.Value;
        }
    }
}
