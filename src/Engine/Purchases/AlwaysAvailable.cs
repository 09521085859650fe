/*
 * Availability rule that allows every purchase in every environment.
 */
using UnityEngine;

namespace Galtenor.Engine.Purchases
{
    public class AlwaysAvailable : IPurchaseAvailability
    {
        public bool GetIsAvailable(GaltenorEnvironment env, IPurchaseDefinition purchaseDefinition)
        {
            return true;
        }
    }
}
