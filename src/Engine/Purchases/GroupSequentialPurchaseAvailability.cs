/*
 * Availability rule that opens the purchases of a group in the order of their group index.
 */
namespace Galtenor.Engine.Purchases
{
    public class GroupSequentialPurchaseAvailability : IPurchaseAvailability
    {
        public GroupSequentialPurchaseAvailability()
        {
        }
        
        public bool GetIsAvailable(GaltenorEnvironment env, IPurchaseDefinition purchaseDefinition)
        {
            string groupTag = purchaseDefinition.GetGroupTag();
            int groupIndex = purchaseDefinition.GetGroupIndex();
            PurchasesManager pm = env.PurchasesManager;
            
            // Walks the group in the order returned. Any entry with a lower index and a value of 0
            // or less blocks the purchase; reaching its own index allows it; never finding that
            // index denies it. For example, with values 1 and 0 at indices 0 and 1, index 2 is
            // blocked.
            foreach (var kv in pm.GetPurchasesByGroupTag(groupTag))
            {
                int prchGroupIndex = kv.Key.GetGroupIndex();
                
                if (prchGroupIndex < groupIndex && kv.Value <= 0) return false;
                if (prchGroupIndex == groupIndex) return true; 
            }
            
            return false;
        }
    }
}
