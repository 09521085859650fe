/*
 * Lists Prinoza's purchasable items under the "Prinoza" tag. The only item is an Oculus purchase
 * for the Heroes product id, and GetPurchases returns the same static array on every call.
 */
using Galtenor.Engine;
using Galtenor.Engine.Purchases;
using System.Collections.Generic;

namespace Galtenor.Prinoza.Purchases
{
    static class Purchase
    {
        public static readonly string Heroes = "PRINOZA_HEROES_01";
    }

    public class PrinozaPurchaseProvider : IPurchasesProvider
    {
        public const string Tag = "Prinoza";

        /// <summary>
        /// Shared by every provider instance; callers receive this array itself.
        /// </summary>
        static readonly IPurchaseDefinition[] s_PurchasesLists = new IPurchaseDefinition[] 
        {
            new OculusPurchase(Purchase.Heroes, 599),
        };

        public string GetTag()
        {
            return Tag;
        }

        public IEnumerable<IPurchaseDefinition> GetPurchases()
        {
            return s_PurchasesLists;
        }
    }
}
