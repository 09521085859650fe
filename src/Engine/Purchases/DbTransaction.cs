using SQLite4Unity3d;
using System;
using Galtenor.Engine.Tools;

namespace Galtenor.Engine.Purchases 
{
    /// <summary>
    /// One stored currency transaction. TransactionSecurity signs most of its fields, so changing a
    /// signed field after signing breaks verification.
    /// </summary>
    [TableAttribute("transactions")]
    public class DbTransaction
    {
        [PrimaryKeyAttribute, ColumnAttribute("Id"), AutoIncrementAttribute]
        public int DbId { set; get; }   // Primary key

        [UniqueAttribute] // This field should be provided by GoogleStore and AppleStore as 'transaction.TransactionIdentifier'
        public byte[] TransactionId { set; get; }   // Must be provided when transaction is made from stores (Google, Apple)
        public byte[] TransactionSignature { set; get; }    // Signature of transaction data

        /// <summary>
        /// Signed by its Ticks, so the stored value must keep full tick precision to verify.
        /// </summary>
        public System.DateTime DateTime { set; get; }
        public CurrencyKind Currency { set; get; }   // which currency was used in the transaction
        public DbTransactionKind Kind { set; get; }  // kind of transaction (income/spend/store purchase)
        public int MoneyAmount { set; get; }    // Amount of money payed for this transaction
        public string CategoryId { set; get; }  // GroupTag or Spendings category id or Store Purchase category id
        public string ItemId { set; get; }  // Purchase or product id
        public int ItemsAmount { set; get; }  // Transaction purchased item or products amount

        /// <summary>
        /// Not covered by the transaction signature.
        /// </summary>
        public string ExternalTransactionData { get; set; } // Extra information provided by store

        public override string ToString()
        {
            // Byte arrays are shown as hex. CategoryId is not part of this text.
            return string.Format("[DbTransaction: DbId={0}, TransactionId={1}, TransactionSignature={2}, DateTime={3}, Currency={4}, Kind={5}, MoneyAmount={6}, ItemId='{7}', ItemsAmount={8}, ExternalTransactionData='{9}']", DbId, Crypto.ByteArrayToHexString(TransactionId), Crypto.ByteArrayToHexString(TransactionSignature), DateTime, Currency, Kind, MoneyAmount, ItemId, ItemsAmount, ExternalTransactionData);
        }
    }
}
