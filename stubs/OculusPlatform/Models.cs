// Stand-in for the Oculus Platform SDK's models (Oculus.Platform.Models): the error, purchase and user records its messages carry.
using System.Collections.Generic;

namespace Oculus.Platform.Models
{
    public class Error
    {
        internal Error(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }
        public string Message { get; }
    }

    public class Purchase
    {
        public ulong ID { get; }
        public string Sku { get; }
    }

    public class User
    {
        public ulong ID { get; }
        public string OculusID { get; }
    }

    public class DeserializableList<T>
    {
        private readonly List<T> items = new List<T>();

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class PurchaseList : DeserializableList<Purchase>
    {
    }
}
