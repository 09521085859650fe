/*
 * Holds the battle state of one enemy: components taken from its transform, health points with
 * randomized armor, an alive flag and the weapon kinds that have hit it. Damage goes through
 * ReceiveDamage: HealthPointsValue computes the hit flags, the ship reacts to them, and alive
 * follows flags.Died. The transform must already carry an EnemyShip whose collider has been
 * cached, because the constructor reads ship.myCollider.
 */
using System.Collections.Generic;
using Galtenor.Engine.CogTasks;
using Galtenor.Metagames.Spaceship.Quests;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
    [System.Serializable]
    public class EnemyDesc
    {
        private EnemyId id;
        private Transform tr;
        private GameObject gameObject;
        private EnemyShip ship;
        private Collider collider;
        private bool alive;

        private HealthPointsValue healthPoints;
        /// <summary>
        /// Set of weapon kinds that have dealt damage; repeated hits by the same kind collapse into
        /// one entry.
        /// </summary>
        private HashSet <CogTaskKind> hsHitBy;
        private int initialArmor;

        public EnemyDesc(EnemyId id, 
            Transform tr, 
            int armorSpreadMinPercent,
            int armorSpreadMaxPercent)
        {
            this.id = id;
            this.tr = tr;
            this.gameObject = tr.gameObject;
            this.ship = tr.GetComponent<EnemyShip>();
            this.collider = ship.myCollider;
            this.alive = true;

            if (hsHitBy == null)
            {
                hsHitBy = new HashSet<CogTaskKind>();
            }
            else
            {
                hsHitBy.Clear();
            }

            initialArmor = ship.armor;
            // Armor stays exact only when both percents are 100. Otherwise the integer
            // Random.Range excludes the max: with armor 100, min 80 and max 120, alpha is 0.80 to
            // 1.19, for example 0.95, giving 95. Shields are never spread.
            if (armorSpreadMaxPercent != 100 || armorSpreadMinPercent != 100)
            {
                float alpha = 0.01f * Random.Range(armorSpreadMinPercent, armorSpreadMaxPercent);
                initialArmor = Mathf.RoundToInt(alpha * initialArmor);
            }
            this.healthPoints = new HealthPointsValue(ship.shields, initialArmor);
        }

        public EnemyId Id
        {
            get { return id; }
        }

        public Transform Transform
        {
            get { return tr; }
        }

        public EnemyShip Ship
        {
            get { return ship; }
        }

        public GameObject GameObject
        {
            get { return gameObject; }
        }

        public Collider Collider
        {
            get { return collider; }
        }

        public bool Alive
        {
            get { return alive; }
        }

        public HealthPointsValue HealthPoints
        {
            get { return healthPoints; }
            set { healthPoints = value; }
        }

        public int InitialArmor
        {
            get { return initialArmor; }
        }

        public HitEventFlags ReceiveDamage(DamageEvent evt)
        {
            HitEventFlags flags = healthPoints.ReceiveDamage(evt.ShieldDamage, evt.ArmorDamage, evt.ArmorFactor);

            hsHitBy.Add(evt.WeaponKind);

            ship.OnReceivedDamage(flags, healthPoints);
            // Once flags.Died is reported the enemy is marked dead, and PewPewWeapon uses this
            // flag to cancel other fireballs aimed at it.
            alive = !flags.Died;
            return flags;
        }

        /// <summary>
        /// True only when the set of kinds that hit equals the given kinds, ignoring order and
        /// duplicates. An enemy hit by A and B returns false for HitByEquals(A).
        /// </summary>
        public bool HitByEquals(params CogTaskKind[] weapons)
        {
            return hsHitBy.SetEquals(weapons);
        }
    }
}
