/*
 * Availability rule that requires each listed purchase id to have been bought: every id needs a
 * GetItemsAmount above zero. An empty list makes the purchase always available.
 */
using Galtenor.Engine;

namespace Galtenor.Engine.Purchases
{
    public class DependentPurchaseAvailability : IPurchaseAvailability
    {
        string[] listOfMustHavePurchases; // each of those must be bought at least once

        public DependentPurchaseAvailability(params string[] listOfMustHavePurchases)
        {
            this.listOfMustHavePurchases = listOfMustHavePurchases;
        }

        public bool GetIsAvailable(GaltenorEnvironment env, IPurchaseDefinition purchaseDefinition)
        {
            PurchasesManager pm = env.PurchasesManager;

            // Stops at the first id with zero or fewer items.
            foreach (string prchId in listOfMustHavePurchases)
            {
                if (pm.GetItemsAmount(prchId) <= 0)
                    return false;
            }

            return true;
        }
    }
}
