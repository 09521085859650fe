/*
 * Immutable purchase definition that stores the id, kind, group tag, group index, price and
 * availability rule. It returns each of these through the IPurchaseDefinition getters.
 * GroupSequentialPurchaseAvailability uses the group tag and index to order purchases within a
 * group.
 */
namespace Galtenor.Engine.Purchases
{
    public class SimplePurchaseDefinition : IPurchaseDefinition
    {
        protected string Id { get; private set; }
        protected string GroupTag { get; private set; }
        protected int GroupIndex { get; private set; }
        protected PurchaseKind Kind {get; private set; }
        protected IPriceDefinition Price { get; private set;}
        protected IPurchaseAvailability Availability { get; private set; }
        
        /// <summary>
        /// Values are stored exactly as given, with no checks; a null price or availability is kept
        /// as null.
        /// </summary>
        public SimplePurchaseDefinition(string id, PurchaseKind kind, string groupTag, int groupIndex, IPriceDefinition price, IPurchaseAvailability availability)
        {
            this.Id = id;
            this.Kind = kind;
            this.GroupTag = groupTag;
            this.GroupIndex = groupIndex;
            this.Price = price;
            this.Availability = availability;
        }
        
        public string GetId()
        {
            return Id;
        }

        public string GetGroupTag()
        {
            return GroupTag;
        }

        public int GetGroupIndex()
        {
            return GroupIndex;
        }

        public PurchaseKind GetKind()
        {
            return Kind;
        }

        public IPriceDefinition GetPrice()
        {
            return Price;
        }

        public IPurchaseAvailability GetAvailability()
        {
            return Availability;
        }
    }
}
