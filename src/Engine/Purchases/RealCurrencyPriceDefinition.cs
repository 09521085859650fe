/*
 * Price definition for amounts in real money. The currency is fixed, and the stored MoneyAmount is
 * returned as a struct copy.
 */
namespace Galtenor.Engine.Purchases
{
    public class RealCurrencyPriceDefinition : IPriceDefinition
    {
        protected MoneyAmount Price { get; private set; }
        
        public RealCurrencyPriceDefinition(MoneyAmount price)
        {
            this.Price = price;
        }
        
        public CurrencyKind GetCurrency()
        {
            return CurrencyKind.Realmoney;
        }

        public MoneyAmount GetPrice()
        {
            return this.Price;
        }
    }
}
