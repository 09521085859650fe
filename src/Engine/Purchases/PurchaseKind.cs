namespace Galtenor.Engine.Purchases
{
    /// <summary>
    /// Permanent - purchase is made once, usually it's highly ficused on permanent changes in Prinoza
    /// Consumable - purchase is itemstack-wise, e.g. energy drinks, may be revitalizing and caffeinizing
    /// </summary>
    public enum PurchaseKind
    {
        /// <summary>
        /// Permanent is 0, the default value of an unset field.
        /// </summary>
        Permanent = 0,
        Consumable,
    }
}
