/*
 * Codes for currency type and for kinds of stored transaction, the latter starting at 1.
 */
namespace Galtenor.Engine.Purchases
{
    public enum CurrencyKind
    {
        Ingame = 0,
        Realmoney,
    }

    public enum DbTransactionKind
    {
        InappPurchase = 1,
        IngameIncome = 2,
        IngamePurchase = 3,
        IngameConsume = 4,
    }
}
