/*
 * Tracks a ship's shield and armor against their starting values and turns each hit into
 * HitEventFlags. The shield absorbs damage first. Once the shield is at or below zero, hits go to
 * armor, and damage beyond the shield spills onto armor scaled by armorFactor. Both values may go
 * below zero. Because this is a struct, changes made through a copy leave the original untouched.
 */
using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
    public struct HitEventFlags
    {
        public bool ArmorHit { get; set; }
        public bool ShieldHit { get; set; }
        public bool ShieldDestroyed { get; set; }
        public bool Died { get; set; }
        public int ArmorDamage { get; set; }
        public int ShieldDamage { get; set; }

        /// <summary>
        /// All flags are false and both damages zero, the same as default(HitEventFlags).
        /// </summary>
        public static HitEventFlags Empty
        {
            get
            {
                return new HitEventFlags { ArmorHit = false, ShieldHit = false, ShieldDestroyed = false, Died = false, ShieldDamage = 0, ArmorDamage = 0 };
            }
        }
    }

    public struct HealthPointsValue
    {
        private int initialShield;
        private int initialArmor;
        private int currentShield;
        private int currentArmor;

        public HealthPointsValue(int initialShield, int initialArmor)
        {
            this.initialShield = initialShield;
            this.initialArmor = initialArmor;
            currentShield = initialShield;
            currentArmor = initialArmor;
        }

        public int InitialShield { get { return initialShield; } }
        public int InitialArmor { get { return initialArmor; } }
        public int Shield { get { return currentShield; } }
        public int Armor { get { return currentArmor; } }

        /// <summary>
        /// для подсчета в реальном времени до полноценного урона
        /// </summary>
        public void FakeDamage(int shieldDamage, int armorDamage)
        {
            // Lowers both values directly, with no flags and no spill-over, so a later
            // ReceiveDamage starts from the lowered values.
            currentShield -= shieldDamage;
            currentArmor -= armorDamage;
        }

        public HitEventFlags ReceiveDamage(int shieldDamage, int armorDamage, float armorFactor)
        {
            HitEventFlags flags = HitEventFlags.Empty;

            int realArmorDamage = 0;
            int realShieldDamage = 0;

            // With the shield gone, shieldDamage is ignored and the full armorDamage is taken. The
            // reported amount is capped at the armor left, so 30 damage on 20 armor reports 20.
            if (currentShield <= 0)
            {
                realArmorDamage = Mathf.Min(armorDamage, currentArmor);
                currentArmor -= armorDamage;
                flags.ArmorHit = true;
            }
            else
            {
                realShieldDamage = shieldDamage;
                currentShield -= shieldDamage;
                if (currentShield > 0)
                {
                    flags.ShieldHit = true;
                }
                else
                {
                    // Example: shield 10, armor 50, shieldDamage 15 and armorFactor 0.5. The
                    // shield ends at -5 and the reported shield damage is 10. The overflow of 5
                    // becomes Mathf.RoundToInt(2.5) = 2 armor damage, leaving armor at 48. A
                    // shield that ends at exactly 0 has no overflow but still counts as destroyed.
                    int overdamage = Mathf.Abs(currentShield);
                    if (overdamage > 0)
                    {
                        realShieldDamage -= overdamage;

                        if (armorFactor == 1f)
                        {
                            realArmorDamage = overdamage; // overdamage impacts 1:1 on armor
                        }
                        else
                        {
                            realArmorDamage = Mathf.RoundToInt(overdamage * armorFactor);
                        }
                        currentArmor -= realArmorDamage;
                    }
                    flags.ShieldDestroyed = true;
                }
            }

            // Died is set whenever armor ends at or below zero, including hits on a ship whose
            // armor was already at or below zero.
            if (currentArmor <= 0)
            {
                flags.Died = true;
            }

            flags.ShieldDamage = realShieldDamage;
            flags.ArmorDamage = realArmorDamage;

            return flags;
        }
    }
}
