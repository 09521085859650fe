/*
 * Purchase definition fixed to the Permanent kind; all other fields pass through to
 * SimplePurchaseDefinition.
 */
using UnityEngine;

namespace Galtenor.Engine.Purchases
{
    public class PermanentPurchase : SimplePurchaseDefinition
    {
        public PermanentPurchase(string id, string groupTag, int groupIndex, IPriceDefinition price, IPurchaseAvailability availability)
            : base(id, PurchaseKind.Permanent, groupTag, groupIndex, price, availability)
        {
        }
    }
}
