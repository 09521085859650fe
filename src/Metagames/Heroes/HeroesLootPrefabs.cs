/*
 * Hands out and takes back pooled loot items and their destroy effects. The item prefab slot is
 * chosen by the loot kind's integer value.
 */
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesLootPrefabs : MonoBehaviour
	{
		[Header("Prefab Pools")]
		public PrefabsPool itemsPool;
		public PrefabsPool rootsPool;
		public PrefabsPool effectsPool;

		[Header("Params")]
		public Vector3 effectsOffset;

		public Transform SpawnLootItem(LootKind kind)
		{
			return itemsPool.Spawn((int)kind);
		}

		public void RecycleLootItem(Transform item)
		{
			itemsPool.Recycle(item);
		}

		public void RecycleEffect(ParticleSystem effect)
		{
			effectsPool.Recycle(effect);
		}

		/// <summary>
		/// Regular loot uses the effect slot equal to its kind value. All treasure kinds share
		/// effect slot 0.
		/// </summary>
		public ParticleSystem SpawnEffectDestroy(LootKind kind)
		{
			if (!kind.IsTreasure())
			{
				// Regular loot
				return effectsPool.Spawn<ParticleSystem>((int)kind);
			}

			// Treasure
			return effectsPool.Spawn<ParticleSystem>(0);
		}
	}
}
