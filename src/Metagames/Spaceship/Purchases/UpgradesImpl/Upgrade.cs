/*
 * Catalogue entry types for spaceship upgrades. Each is a permanent purchase priced in in-game
 * currency, and the defense and offense variants add the combat values that the purchase provider
 * reads.
 */
using Galtenor.Engine.Purchases;
using Galtenor.Engine.CogTasks;

namespace Galtenor.Metagames.Spaceship.Purchases.UpgradesImpl
{
    public class Upgrade : SimplePurchaseDefinition
    {
        /// <summary>
        /// One availability object shared by every upgrade instance, whatever its group.
        /// </summary>
        static readonly IPurchaseAvailability s_SharedAvailability = new GroupSequentialPurchaseAvailability();

        public Upgrade(string id, string groupTag, int groupIndex, int price)
            : base(id, PurchaseKind.Permanent, groupTag, groupIndex,
                  new IngameCurrenyPriceDefinition(new MoneyAmount(price)),
                  s_SharedAvailability)
        {
        }
    }

    public class DefenseUpgrade : Upgrade
    {
        public DefenseUpgrade(string id, string groupTag, int groupIndex, int price, int defenseValue)
            : base(id, groupTag, groupIndex, price)
        {
            DefenseValue = defenseValue;
        }

        public int DefenseValue { get; private set; }
    }

    public class OffenseUpgrade : Upgrade
    {
        public int VersusArmor { get; private set; }
        public int VersusShields { get; private set; }

        /// <summary>
        /// vsArmor and vsShield are stored unchanged; for example, PewPew level 1 passes 600 and
        /// 250.
        /// </summary>
        public OffenseUpgrade(string id, string groupTag, int groupIndex, int price, int vsArmor, int vsShield)
            : base(id, groupTag, groupIndex, price)
        {
            VersusArmor = vsArmor;
            VersusShields = vsShield;
        }
    }
}
