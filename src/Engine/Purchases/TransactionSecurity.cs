/*
 * Creates transaction ids, and computes and checks signatures for stored transactions. A signature
 * is a hash over the user's local id and the transaction's fields, serialized in a fixed order and
 * interleaved with fixed constants. A change to any signed field therefore makes the stored
 * signature fail to match. Serialization reuses one static stream and one static writer.
 */
namespace Galtenor.Engine.Purchases
{
    using System;
    using System.IO;
    using Galtenor.Engine.Account;
    using Galtenor.Engine.Tools;

    public static class TransactionSecurity
    {
        static System.IO.MemoryStream s_MemoryStream = new MemoryStream(1024);
        static BinaryWriter s_BinaryWriter = null;

        /// <summary>
        /// A fresh 16-byte GUID; a transaction needs a non-empty id for GetTransactionSignature to
        /// accept it.
        /// </summary>
        public static byte[] GenerateTransactionId()
        {
            return Guid.NewGuid().ToByteArray();
        }

        /// <summary>
        /// A missing or empty signature fails without any hashing. Otherwise the signature is
        /// recomputed and compared, and an invalid transaction makes that recomputation throw.
        /// </summary>
        public static bool CheckTransactionSignature(User user, DbTransaction tr)
        {
            byte[] trSig = tr.TransactionSignature;
            if (trSig == null || trSig.Length <= 0)
                return false;

            byte[] trGoodSignature = GetTransactionSignature(user, tr);
            return Crypto.ByteHashesEquals(trGoodSignature, trSig);
        }

        public static byte[] GetTransactionSignature(User user, DbTransaction tr)
        {
            // Every check below throws ArgumentException, so only fully populated income or
            // purchase records can be signed.
            if (tr.TransactionId == null || tr.TransactionId.Length <= 0)
                throw new ArgumentException("tr.TransactionId");

            switch (tr.Currency)
            {
                case CurrencyKind.Ingame:
                case CurrencyKind.Realmoney:
                    break;
                default:
                    throw new ArgumentException("tr.Currency");
            }

            switch (tr.Kind)
            {
                case DbTransactionKind.InappPurchase:
                case DbTransactionKind.IngameIncome:
                case DbTransactionKind.IngamePurchase:
                    break;
                default:
                    throw new ArgumentException("tr.Kind");
            }

            if (tr.ItemsAmount <= 0)
                throw new ArgumentException("tr.PurchaseItemsAmount");

            if (tr.MoneyAmount <= 0)
                throw new ArgumentException("tr.MoneyAmount");

            if (string.IsNullOrEmpty(tr.ItemId))
                throw new ArgumentException("tr.ItemId");

            if (tr.ItemsAmount <= 0)
                throw new ArgumentException("tr.ItemsAmount");

            // The writer is created on first use. SetLength and Seek clear the shared stream, so
            // bytes from the previous call don't enter this hash.
            if (s_BinaryWriter == null)
                s_BinaryWriter = new BinaryWriter(s_MemoryStream);

            MemoryStream ms = s_MemoryStream;
            ms.SetLength(0);
            s_BinaryWriter.Seek(0, SeekOrigin.Begin);

            BinaryWriter writer = s_BinaryWriter;
            writer.Write(0xa40bac4eU);
            // The field order, the field types and the constants define the signature; changing
            // any of them makes every stored signature fail to verify.
            writer.Write(user.LocalUniqueId);

            writer.Write(0xe12a33c4U);
            // BinaryWriter writes byte arrays raw, with no length prefix.
            writer.Write(tr.TransactionId);

            writer.Write(0xb92af13cU);
            writer.Write(tr.DateTime.Ticks);

            writer.Write(0x3e9ca923U);
            writer.Write((int)tr.Currency);

            writer.Write(0x9284f12bU);
            writer.Write((int)tr.Kind);

            writer.Write(0xaf38ec4dU);
            writer.Write(tr.MoneyAmount);

            writer.Write(0xb0a9d5fdU);
            // Characters are written one by one, encoded with the writer's default UTF-8 encoding,
            // and without the length prefix that Write(string) would add.
            foreach (var ch in tr.ItemId)
                writer.Write(ch);

            writer.Write(0x78ce3320U);
            // The constant after the category is written only when a category is present.
            if (!string.IsNullOrEmpty(tr.CategoryId))
            {
                foreach (var ch in tr.CategoryId)
                    writer.Write(ch);

                writer.Write(0x93f7ac9dU);
            }

            writer.Write(tr.ItemsAmount);

            writer.Write(0xb0a9d5fdU);
            writer.Write(0xb1a1c14eU);
            writer.Write(0x7e61a7aaU);

            s_BinaryWriter.Flush();

            // GetBuffer can return more than the written data, so only Length bytes are hashed.
            return Crypto.CalculateMD5Hash(ms.GetBuffer(), 0, (int)ms.Length);
        }

    }
}
