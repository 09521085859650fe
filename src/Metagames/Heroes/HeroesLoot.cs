/*
 * Runs one loot item placed on a path section or in a side's cave, from its spawn animation to its
 * return to the pool. Spawn registers the loot in its owner's slot array, attaches a pooled item
 * model and initialises HeroesLootAnimator, whose completion callbacks come back through
 * HeroesLootAnimatorDelegate. Treasure loot can be upgraded or downgraded: a replacement model is
 * spawned next to the current one, and DeltaUpdate swaps it in once animator.upgradeDuration has
 * elapsed. Remove and Own free the slot and play an exit with an effect, and their completion
 * callbacks set ToDelete and recycle the models and the loot.
 */
using Galtenor.Engine.Audio;
using Galtenor.Tools;
using Galtenor.Tutorial;
using System;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
    public class HeroesLoot : Recyclable, HeroesLootAnimatorDelegate
    {
        [Header("References")]
        public HeroesLootAnimator animator;
        public TutorialHighlight tutorialHighlight;
        public AudioSpeaker speaker;

        [Header("Props")]
        public float radius = 0.5f;
        [Header("Treasure")]
        public float[] treasureUpgradeTimings = new float[]
        {
            20, 30
        };

        [Header("Debug")]
        public bool debugHoldUpgrading;

        // spawned
        LootKind kind;
        LootKind nextKind;
        HeroSide side;
        HeroesPath path;
        HeroesLoot[] lootsArray;
        int sectionIndex;
        HeroesLootPrefabs lootPrefabs;
        Transform lootItem;
        Transform upgradedItem;
        IHeroesCallbacks callbacks;

        int treasureIndex;
        int treasureMax;
        float treasureTimer;
        bool isAvailable;
        bool isUpgradeAnimating;
        bool isDowngrading;
        bool isFence;
        bool isInCave;

        // round

        public bool IsFence
        {
            get
            {
                return isFence;
            }
        }

        public bool IsInCave
        {
            get
            {
                return isInCave;
            }
        }

        public LootKind Kind
        {
            get
            {
                return kind;
            }
        }

        public HeroSide Side
        {
            get
            {
                return side;
            }
        }

        public HeroesPath Path
        {
            get
            {
                return path;
            }
        }

        public int SectionIndex
        {
            get
            {
                return sectionIndex;
            }
        }

        public float Coordinate { get; private set; }

        public bool ToDelete { get; private set; }

        // life cycle

        public void SpawnAtPath(LootKind kind, int sectionIndex, HeroesPath path, HeroesLootPrefabs lootPrefabs, IAudioProvider audioProvider, IHeroesCallbacks callbacks)
        {
            HeroesPathPoint point = path.GetPoint(sectionIndex);
            // Coordinate is the section's midpoint along the path: distance 10 and length 4 give
            // 12.
            float coordinate = point.distance + point.length * 0.5f;
            Vector3 position = point.midPosition;
            // Only path spawns set callbacks, which OnLootSpawningComplete uses to announce the
            // loot.
            this.callbacks = callbacks;
            Spawn(kind, path.loots, sectionIndex, path, position, coordinate, lootPrefabs, audioProvider, false, false, false);
        }

        public void SpawnAtCave(LootKind kind, HeroSide side, HeroesPath path, HeroesLootPrefabs lootPrefabs, IAudioProvider audioProvider, int treasureMax, bool instant)
        {
            int sideIndex = (int)side;
            // -1 marks a loot that has no path coordinate.
            float coordinate = -1;
            Vector3 position = path.caveLootPositions[sideIndex].position;
            this.side = side;
            this.treasureMax = treasureMax;
            // Cave slots are indexed by side; the player's cave loot is flagged as a fence and the
            // enemy's as in cave.
            Spawn(kind, path.caveLoots, sideIndex, path, position, coordinate, lootPrefabs, audioProvider, side == HeroSide.Player, side == HeroSide.Enemy, instant);
        }

        public void Spawn(LootKind kind, HeroesLoot[] lootsArray, int sectionIndex, HeroesPath path, Vector3 position, float coordinate, HeroesLootPrefabs lootPrefabs, IAudioProvider audioProvider, bool isBarrier, bool isInCave, bool instant)
        {
            this.kind = kind;
            this.lootsArray = lootsArray;
            this.sectionIndex = sectionIndex;
            this.path = path;
            this.lootPrefabs = lootPrefabs;
            // The loot holds this slot until Remove or Own clears it.
            this.lootsArray[sectionIndex] = this;
            Coordinate = coordinate;

            transform.position = position;
            // A negative index makes ShouldBeCollected false.
            treasureIndex = kind.GetTreasureIndex();
            Debug.Log(string.Format("treasureIndex {0} kind {1}", treasureIndex, kind));
            treasureTimer = 0;
            ToDelete = false;

            // Pooled instances keep state from their last use, so per-spawn flags are reset here.
            HeroCollector = null;
            isAvailable = true;
            isUpgradeAnimating = false;

            isFence = isBarrier;

            this.isInCave = isInCave;

            SpawnLootItem();
            // Treasure kinds pass an extra string to the animator, and ShouldBeCollected is read
            // once, at spawn.
            animator.Init(lootItem, this, audioProvider, speaker, kind.IsTreasure () ? "flying_crystals" : null, ShouldBeCollected);
            // With instant set, the spawn animation is skipped.
            if (!instant)
            {
                animator.Spawn();
            }
        }

        void SpawnLootItem()
        {
            lootItem = lootPrefabs.SpawnLootItem(kind);
            lootItem.SetParent(transform, false);
        }

        public void DeltaUpdate(float deltaTime)
        {
            animator.Animate(deltaTime);

            // Upgrade progress stops once Remove, Own or Recycle clears isAvailable.
            if (isAvailable && isUpgradeAnimating)
            {
                treasureTimer += deltaTime;
                if (treasureTimer >= animator.upgradeDuration)
                {
                    treasureTimer = 0;
                    // The index moves one step per completed upgrade or downgrade.
                    treasureIndex = isDowngrading ? treasureIndex - 1 : treasureIndex + 1;
                    UpgradeTreasureComplete(isDowngrading);
                    isUpgradeAnimating = false;
                }
            }
        }

        void AnimateUpgrade()
        {
            // The next model is parented next to the current one until the swap completes.
            nextKind = kind.UpgradeTreasure();
            upgradedItem = lootPrefabs.SpawnLootItem(nextKind);
            upgradedItem.SetParent(transform, false);
            animator.Upgrade(upgradedItem);
        }

        void AnimateDowngrade(int damage)
        {
            nextKind = kind.DowngradeTreasure(damage);
            upgradedItem = lootPrefabs.SpawnLootItem(nextKind);
            upgradedItem.SetParent(transform, false);
            animator.Upgrade(upgradedItem);
        }

        void UpgradeTreasureComplete(bool isdwn)
        {
            animator.ResetParams();
            // The old model returns to the pool and the upgraded one becomes current, leaving
            // upgradedItem empty for the next upgrade.
            lootPrefabs.RecycleLootItem(lootItem);
            kind = nextKind;
            lootItem = upgradedItem;
            upgradedItem = null;
            animator.Reinit(lootItem);
        }

        /// <summary>
        /// Non-treasure kinds throw InvalidOperationException; a treasure that CanUpgrade rejects
        /// for treasureMax returns false and nothing changes.
        /// </summary>
        public bool UpgradeTreasure()
        {
            if (kind.IsTreasure())
            {
                if (kind.CanUpgrade(treasureMax))
                {
                    isDowngrading = false;
                    isUpgradeAnimating = true;
                    AnimateUpgrade();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Returns false when CanDowngrade rejects this damage; non-treasure kinds throw
        /// InvalidOperationException.
        /// </summary>
        public bool DowngradeTreasure(int damage)
        {
            if (kind.IsTreasure())
            {
                if (kind.CanDowngrade(damage))
                {
                    AnimateDowngrade(damage);
                    isDowngrading = true;
                    isUpgradeAnimating = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        public void Collect()
        {
            animator.Collect();
        }

        ParticleSystem SpawnEffect()
        {
            var effect = lootPrefabs.SpawnEffectDestroy(kind);
            effect.transform.position = transform.position + lootPrefabs.effectsOffset;
            return effect;
        }

        /// <summary>
        /// The slot is cleared at once, so the section is free while the exit animation plays.
        /// </summary>
        public void Remove()
        {
            lootsArray[sectionIndex] = null;
            isAvailable = false;
            animator.Remove(SpawnEffect());
            CancelUpgradeIfNeeded();
        }

        public void Own()
        {
            lootsArray[sectionIndex] = null;
            isAvailable = false;
            animator.Own(SpawnEffect());
            CancelUpgradeIfNeeded();
        }

        /// <summary>
        /// Immediate teardown with no exit animation: both models and the loot itself go straight
        /// back to their pools.
        /// </summary>
        public void Recycle()
        {
            isAvailable = false;
            animator.ResetParams();
            lootPrefabs.RecycleLootItem(lootItem);
            RecycleUpgraded();
            SelfRecycle();
        }

        void CancelUpgradeIfNeeded()
        {
            // Only the animation stops here; the spare model is recycled later by RecycleUpgraded
            // in the completion callbacks.
            if (upgradedItem != null && isUpgradeAnimating)
            {
                animator.CancelUpgrade();
            }
        }

        void RecycleUpgraded()
        {
            if (upgradedItem != null)
            {
                if (isUpgradeAnimating)
                {
                    animator.CancelUpgrade();
                }
                lootPrefabs.RecycleLootItem(upgradedItem);
                upgradedItem = null;
            }
        }

        public void OnShouldRecycleEffect(ParticleSystem effect)
        {
            lootPrefabs.RecycleEffect(effect);
        }

        public void OnLootUpgradeComplete()
        {

        }

        public void OnLootSpawningComplete()
        {
            if (callbacks != null)
            {
                callbacks.OnLootSpawn(this);
            }
        }

        /// <summary>
        /// ToDelete is set before recycling so owners can tell that this loot is finished.
        /// </summary>
        public void OnLootRemovingComplete()
        {
            ToDelete = true;
            lootPrefabs.RecycleLootItem(lootItem);
            RecycleUpgraded();
            SelfRecycle();
        }

        public void OnLootOwningComplete()
        {
            ToDelete = true;
            lootPrefabs.RecycleLootItem(lootItem);
            RecycleUpgraded();
            SelfRecycle();
        }

        /// <summary>
        /// Non-negative treasure index; updated through upgrades and downgrades, but the animator
        /// got its value at spawn.
        /// </summary>
        public bool ShouldBeCollected
        {
            get
            {
                return treasureIndex >= 0;
            }
        }

        public HeroesHero HeroCollector { get; set; }
    }
}
