/*
 * Supplies a set of purchase definitions under one tag.
 */
using System.Collections.Generic;

namespace Galtenor.Engine.Purchases
{
    public interface IPurchasesProvider
    {
        string GetTag();

        IEnumerable<IPurchaseDefinition> GetPurchases();
    }
}
