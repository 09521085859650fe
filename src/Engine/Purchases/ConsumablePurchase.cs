/*
 * Purchase definition fixed to the Consumable kind; all other fields pass through to
 * SimplePurchaseDefinition.
 */
using UnityEngine;

namespace Galtenor.Engine.Purchases
{
    public class ConsumablePurchase: SimplePurchaseDefinition
    {
        public ConsumablePurchase(string id, string groupTag, int groupIndex, IPriceDefinition price, IPurchaseAvailability availability)
            : base(id, PurchaseKind.Consumable, groupTag, groupIndex, price, availability)
        {
        }
    }
}
