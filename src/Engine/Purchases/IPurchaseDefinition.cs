/*
 * Describes a purchasable item: its id, group tag and index within the group, kind, and price in a
 * currency. It also carries an availability object that answers, per environment, whether the item
 * can be bought. The availability and description enums start at 0.
 */
namespace Galtenor.Engine.Purchases
{
    public enum PurchaseAvailabilityKind
    {
        AlwaysAvailable = 0,
        Conditional,
        NotAvailable,
    }

    public enum PurchaseDescType
    {
        Single = 0,
        Group,
    }

    public interface IPriceDefinition
    {
        CurrencyKind GetCurrency();

        MoneyAmount GetPrice();
    }

    public interface IPurchaseAvailability
    {
        bool GetIsAvailable(GaltenorEnvironment env, IPurchaseDefinition purchaseDefinition);
    }

    public interface IPurchaseDefinition
    {
        string GetId();

        string GetGroupTag();

        int GetGroupIndex();

        PurchaseKind GetKind();

        IPriceDefinition GetPrice();

        IPurchaseAvailability GetAvailability();
    }
}
