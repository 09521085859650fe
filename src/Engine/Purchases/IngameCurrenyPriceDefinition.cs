/*
 * Price definition for amounts in the in-game currency. The currency is fixed, and the stored
 * MoneyAmount is returned as a struct copy.
 */
namespace Galtenor.Engine.Purchases
{
    public class IngameCurrenyPriceDefinition : IPriceDefinition
    {
        protected MoneyAmount Price { get; private set; }
        
        public IngameCurrenyPriceDefinition(MoneyAmount price)
        {
            this.Price = price;
        }
        
        public CurrencyKind GetCurrency()
        {
            return CurrencyKind.Ingame;
        }

        public MoneyAmount GetPrice()
        {
            return this.Price;
        }
    }
}
