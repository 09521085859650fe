/*
 * Integer money value stored XORed with a random per-instance salt. A change event is raised only
 * when the value actually changes.
 */
using UnityEngine;

namespace Galtenor.Engine.Purchases
{
    public struct MoneyAmount
    {
        int amount; // real_amount ^ salt

        int salt;
        
        public delegate void AmountChangedDelegate(int newAmount);
        public event AmountChangedDelegate OnAmountChanged;
        
        public MoneyAmount(int amount)
        {
            salt = Random.Range(int.MinValue, int.MaxValue);
            this.amount = 0;
            this.OnAmountChanged = null;
            this.Value = amount;
        }
        
        public int Value { 
            get {
                // For example, a salt of 5 and a value of 3 store 6; reading gives 6 ^ 5 = 3.
                return amount ^ salt;
            } 
            set {
                SetValue_int(value);
            }
        }
        
        void SetValue_int(int value)
        {
            // Assigning the current value again raises no event.
            int oldAmount = amount ^ salt;
            if (oldAmount != value)
            {
                amount = value ^ salt;
                if (OnAmountChanged != null)
                    OnAmountChanged(value);
            }
        }
    }
}
