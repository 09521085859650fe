/*
 * Abstract contract for a VR platform service: initialization, per-frame Update, loading the user,
 * loading purchases as a count per item id, and starting a purchase, each reporting through a
 * callback delegate. Subclasses report failures through HandleError, which forwards them to Error
 * subscribers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Galtenor.Engine {
    public abstract class VRPlatform {
        public delegate void UserLoaded(User user);
        public delegate void PurchasesLoaded(Dictionary<string, int> purchasesDict);
        public delegate void PurchaseComplete(bool isSuccessful, string purchaseId);

        public delegate void PlatformError(int code, string message, string action);

        public abstract void Init(Action onComplete = null);
        public abstract void Update();
        public abstract void GetUser(UserLoaded onComplete);
        public abstract void GetPurchases(PurchasesLoaded onComplete);
        public abstract void Purchase(string id, PurchaseComplete onComplete = null);

        protected VRPlatform() { }

        public event PlatformError Error;

        /// <summary>
        /// With no subscribers the error is dropped silently.
        /// </summary>
        protected void HandleError(int code, string message, string action) {
            if (Error != null) {
                Error(code, message, action);
            }
        }

        /// <summary>
        /// Platform user with an id and display name that round-trips through JSON; deserialization
        /// goes through the constructor, whose parameters match the ID and Name properties by name.
        /// </summary>
        public class User {
            public User(string id, string name) {
                ID = id;
                Name = name;
            }

            public string ID { get; private set; }
            public string Name { get; private set; }

            public string Serialize() {
                return JsonConvert.SerializeObject(this);
            }

            public static User Deserialize(string value) {
                return JsonConvert.DeserializeObject<User>(value);
            }
        }
    }
}
