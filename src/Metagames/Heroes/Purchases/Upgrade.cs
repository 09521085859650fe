/*
 * A permanent purchase priced in in-game currency that carries a float Value. Every Upgrade shares
 * the same sequential group availability object.
 */
using Galtenor.Engine.Purchases;

namespace Galtenor.Metagames.Heroes.Purchases {

    public class Upgrade : SimplePurchaseDefinition {

        private static readonly IPurchaseAvailability s_Availability = new GroupSequentialPurchaseAvailability();

        public Upgrade(string id, string groupTag, int groupIndex, int price, float value) 
            : base(id, PurchaseKind.Permanent, groupTag, groupIndex,
                   new IngameCurrenyPriceDefinition(new MoneyAmount(price)),
                    s_Availability) {

            Value = value;
        }

        public float Value { get; private set; }
    }

}
