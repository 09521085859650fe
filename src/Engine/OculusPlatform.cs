/*
 * Implements the VR platform contract on the Oculus Platform SDK: initialization with an
 * entitlement check, loading the logged-in user, counting the viewer's purchases and launching
 * checkout. Each call starts an asynchronous request whose OnComplete callback runs only when
 * Update pumps Request.RunCallbacks. Failed responses go through TryHandleError, which raises the
 * base Error event; for every call except Purchase the caller's callback is then skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Oculus.Platform;
using Oculus.Platform.Models;
using Newtonsoft.Json;

namespace Galtenor.Engine {
    public class OculusPlatform : VRPlatform {
        public OculusPlatform() { }

        public override void Init(Action onComplete = null)
        {
            Core.Initialize();
            // If the entitlement check fails, onComplete is never invoked; the failure shows up
            // only through the Error event.
            Entitlements.IsUserEntitledToApplication().OnComplete((Message message) => {
                if (TryHandleError(message)) { return; }
                if (onComplete != null) { onComplete(); }
            });
        }

        public override void Update()
        {
            Oculus.Platform.Request.RunCallbacks();
        }

        public override void GetUser(UserLoaded onComplete)
        {
            Users.GetLoggedInUser().OnComplete((Message<Oculus.Platform.Models.User> message) =>
            {
                if (TryHandleError(message)) { return; }
                Oculus.Platform.Models.User platformUser = message.Data;
                // The numeric user ID becomes a string and the OculusID serves as the display
                // name.
                onComplete(new VRPlatform.User(platformUser.ID.ToString(), platformUser.OculusID));
            });
        }

        public override void GetPurchases(PurchasesLoaded onComplete)
        {
            IAP.GetViewerPurchases().OnComplete((Message<PurchaseList> message) =>
            {
                if (TryHandleError(message)) { return; }

                // Counts purchases per SKU: two purchases with SKU "x" and one with "y" give {"x":
                // 2, "y": 1}.
                Dictionary<string, int> purchasesDict = new Dictionary<string, int>();
                foreach (Purchase platformPurchase in message.Data) {
                    string itemId = platformPurchase.Sku;

                    if (purchasesDict.ContainsKey(itemId)) {
                        purchasesDict[itemId] += 1;
                    }
                    else {
                        purchasesDict[itemId] = 1;
                    }
                }

                onComplete(purchasesDict);
            });
        }

        public override void Purchase(string id, PurchaseComplete onComplete = null)
        {
            IAP.LaunchCheckoutFlow(id).OnComplete((Message<Purchase> message) => {
                // On failure the callback still runs, with false and a null purchase id, after the
                // error has been raised.
                bool isSuccessful = !TryHandleError(message);
                string purchaseId = isSuccessful ? message.Data.ID.ToString() : null;
                if (onComplete != null) {
                    onComplete(isSuccessful, purchaseId);
                }
            });
        }

        /// <summary>
        /// Returns true after reporting the error code, message and the message type name as the
        /// action; returns false for a successful message.
        /// </summary>
        private bool TryHandleError(Message message) {
            if (message.IsError) {
                Oculus.Platform.Models.Error error = message.GetError();
                HandleError(error.Code, error.Message, message.Type.ToString());
                return true;
            }
            return false;
        }
    }    
}
