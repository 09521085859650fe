/*
 * Spawns loot on random free path segments at random intervals. DeltaUpdate advances a timer, and
 * once it passes nextSpawnTime, Spawn picks a track and then a segment weighted by that track's
 * table, skipping segments that hold loot or are occupied. Run resets the timer and draws the
 * first delay. Only a successful spawn draws the next delay, so a failed try repeats every frame
 * until a segment is free.
 */
using System;
using Galtenor.Engine.Audio;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesRandomTreasuresSpawner : HeroesBaseTreasuresSpawner
	{
		[Header("Loots")]
		public LootKind[] lootKinds = new LootKind[] { LootKind.TreasureSmall };
		
		[Header("References")]
		public WeightDistributionTable[] weightsForTracks;
		
		[Header("Timings")]
		public Vector2 firstSpawnTimeRange = new Vector2(15f, 30f);
		public Vector2 nextSpawnTimeRange = new Vector2(10f, 20f);
		
		public bool IsCrystalSpawner
		{
			// True whenever TreasureSmall is among the kinds, even alongside others.
			get { return Array.IndexOf(lootKinds, LootKind.TreasureSmall) >= 0; }
		}

		public override void Init(HeroesTrackController[] tracks, HeroesLootPrefabs lootPrefabs, IHeroesCallbacks callbacks, IAudioProvider audioProvider)
		{
			base.Init(tracks, lootPrefabs, callbacks, audioProvider);
		}

		public override void Run()
		{
			base.Run();
			timer = 0;
			nextSpawnTime = MathExtensions.RandomRange(firstSpawnTimeRange);
		}

		/// <summary>
		/// Replaces both ranges, so later plain Run calls keep them.
		/// </summary>
		public void Run(Vector2 firstSpawnTimeRange, Vector2 nextSpawnTimeRange)
		{
			this.firstSpawnTimeRange = firstSpawnTimeRange;
			this.nextSpawnTimeRange	= nextSpawnTimeRange;
			this.Run();
		}
		
		public override void Clean()
		{
			base.Clean();
			timer = 0;
		}
		
		public override void DeltaUpdate(float deltaTime)
		{
			timer += deltaTime;
			if (timer >= nextSpawnTime)
			{
				if (this.Spawn())
				{
					timer = 0;
					nextSpawnTime = MathExtensions.RandomRange(nextSpawnTimeRange);
				}
			}
			
			base.DeltaUpdate(deltaTime);
		}
		
		private float timer, nextSpawnTime;
		
		private bool Spawn()
		{
			// Only tracks below the shorter array length can be chosen; with 3 tracks and 2
			// tables, only track 0 or 1.
			int trackIndex = UnityEngine.Random.Range(0, Mathf.Min(this.weightsForTracks.Length, tracks.Length));
			HeroesTrackController track = tracks[trackIndex];
			WeightDistributionTable weights = weightsForTracks[trackIndex];
			
			int segmentIndex = weights.WeightedRandom(
				p=> track.path.loots[p] == null
				&& !track.path.IsOccupied(p));
			
			// A negative index means no segment passed the filter, and Spawn reports failure.
			if (segmentIndex >= 0 )
			{
				HeroesLoot loot = lootPrefabs.rootsPool.Spawn<HeroesLoot>(0);
				LootKind lootKind = lootKinds[UnityEngine.Random.Range(0, lootKinds.Length)];
				loot.SpawnAtPath(lootKind, segmentIndex, track.path, lootPrefabs, audioProvider, callbacks);
				lootsList.Add(loot);

				if (this.audioProvider != null)
				{
					if (lootKind.IsTreasure())
						this.audioProvider.PlayAudio("crystal_appearing", loot.speaker);
					else
						this.audioProvider.PlayAudio("bonus_appearing", loot.speaker);
				}

				return true;
			}
			else
				return false;
		}
	}
}
