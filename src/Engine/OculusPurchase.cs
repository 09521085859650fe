/*
 * Defines a permanent store item priced in real currency from an id and a price; every instance
 * shares one AlwaysAvailable object as its availability.
 */
using Galtenor.Engine.Purchases;

namespace Galtenor.Engine
{
    public class OculusPurchase : SimplePurchaseDefinition
    {
        static private readonly IPurchaseAvailability s_Availability = new AlwaysAvailable();

        public OculusPurchase(string id, int price) : base(id, PurchaseKind.Permanent, null, 0, new RealCurrencyPriceDefinition(new MoneyAmount(price)), s_Availability)
        {}
    }
}
