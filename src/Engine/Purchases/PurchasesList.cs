/*
 * Static list of purchase providers for the Spaceship and Heroes metagames and for Prinoza,
 * exposed through AllProviders. Each provider is a single shared instance.
 */
using System.Collections.Generic;
using Galtenor.Metagames.Spaceship.Purchases;
using Galtenor.Engine.Purchases;
using Galtenor.Metagames.Heroes.Purchases;
using Galtenor.Prinoza.Purchases;

namespace Galtenor.Engine.Purchases
{
    public static class PurchasesList
    {
        static readonly IPurchasesProvider[] s_PurchaseProviders =
        {
            new SpaceshipPurchasesProvider(),
            new HeroesPurchasesProvider(),
            new PrinozaPurchaseProvider()
        };

        public static IEnumerable<IPurchasesProvider> AllProviders { get { return s_PurchaseProviders; } }
    }
}
