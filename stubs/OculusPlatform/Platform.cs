// Stand-in for the Oculus Platform SDK (Oculus.Platform): no store here, so entitlement is refused and every request answers an error on RunCallbacks.
using System;
using System.Collections.Generic;
using Oculus.Platform.Models;

namespace Oculus.Platform
{
    public enum MessageType
    {
        Entitlement_GetIsViewerEntitled,
        IAP_GetViewerPurchases,
        IAP_LaunchCheckoutFlow,
        User_GetLoggedInUser
    }

    public class Message
    {
        public delegate void Callback(Message message);

        private readonly Error error;

        internal Message(MessageType type, Error error)
        {
            Type = type;
            this.error = error;
        }

        public MessageType Type { get; }

        public bool IsError
        {
            get { return error != null; }
        }

        public Error GetError()
        {
            return error;
        }
    }

    public class Message<T> : Message
    {
        public new delegate void Callback(Message<T> message);

        internal Message(MessageType type, Error error) : base(type, error)
        {
        }

        public T Data
        {
            // Always the default (null for these classes) here, while the SDK gives the message's
            // payload.
            get { return default(T); }
        }
    }

    public class Request
    {
        private static readonly List<Request> pending = new List<Request>();

        private readonly Message answer;
        private Action<Message> handler;

        internal Request(Message answer)
        {
            this.answer = answer;
            pending.Add(this);
        }

        public Request OnComplete(Message.Callback callback)
        {
            handler = m => callback(m);
            return this;
        }

        internal void SetHandler(Action<Message> handler)
        {
            this.handler = handler;
        }

        public static void RunCallbacks(uint limit = 0)
        {
            int count = limit == 0 ? pending.Count : Math.Min(pending.Count, (int)limit);
            List<Request> due = pending.GetRange(0, count);
            pending.RemoveRange(0, count);
            foreach (Request request in due)
            {
                if (request.handler != null)
                {
                    request.handler(request.answer);
                }
            }
        }

        internal static Error Unavailable()
        {
            return new Error(1, "The Oculus platform is not available here.");
        }
    }

    public class Request<T> : Request
    {
        internal Request(MessageType type) : base(new Message<T>(type, Unavailable()))
        {
        }

        public Request<T> OnComplete(Message<T>.Callback callback)
        {
            SetHandler(m => callback((Message<T>)m));
            return this;
        }
    }

    public static class Core
    {
        /// <summary>
        /// Does nothing here and ignores appId, unlike the SDK, which starts the platform.
        /// </summary>
        public static void Initialize(string appId = null)
        {
        }
    }

    public static class Entitlements
    {
        public static Request IsUserEntitledToApplication()
        {
            return new Request(new Message(MessageType.Entitlement_GetIsViewerEntitled,
                new Error(2, "The user is not entitled to this application.")));
        }
    }

    public static class IAP
    {
        public static Request<PurchaseList> GetViewerPurchases()
        {
            return new Request<PurchaseList>(MessageType.IAP_GetViewerPurchases);
        }

        public static Request<Purchase> LaunchCheckoutFlow(string sku)
        {
            return new Request<Purchase>(MessageType.IAP_LaunchCheckoutFlow);
        }
    }

    public static class Users
    {
        public static Request<User> GetLoggedInUser()
        {
            return new Request<User>(MessageType.User_GetLoggedInUser);
        }
    }
}
