/*
 * Pays out mineral income to one side every harvestPeriod seconds. It counts the path cells owned
 * by that side and the owned treasure loots on each track. The total goes to the controller, and
 * per-track amounts can appear as floating hints. The path highlighter's harvest animation starts
 * early, so it ends just as the payout happens. Init must run before DeltaUpdate, because it sets
 * the animation timing and sizes the per-track buffer.
 */
using System;
using UnityEngine;
using Galtenor.Tools;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesTracksGesheftController : MonoBehaviour
	{
		public HeroSide harverterSide;

		[Header("Harvesting")]
		public bool harvestingAnimationEnabled = true;
		public float harvestPeriod = 10f;
		public float harvestBaseGesheft = 1f;
		public float harvestAnimGap = 0.25f;

		[Header("Gesheft")]
		public float[] gesheftForOwnage = { 1f, 2f, 3f };

		[Header("Hints")]
		public PrefabsPool incomeHintsPool;

		public Vector3 incomeHintInitialOffset = new Vector3(0f, 4f, 0f);

		private HeroesController controller;

		private HeroesTrackController[] tracks;

		private HeroesBaseTreasuresSpawner[] spawners;

		/// <summary>
		/// Counts up to harvestPeriod and then wraps, so payouts stay on a fixed rhythm.
		/// </summary>
		private float timer;
		private float animTiming;

		private bool animLaunched;

		/// <summary>
		/// Income per track for the latest harvest. It is cleared at the start of each harvest.
		/// </summary>
		private float[] trackGeshefts;

		public void Init(HeroesController controller, HeroesTrackController[] tracks, HeroesBaseTreasuresSpawner[] spawners)
		{
			this.controller = controller;
			this.tracks = tracks;
			this.spawners = spawners;

			timer = 0f;

			// The animation is preemptive (the way of dealing with the one-frame delay)
			animLaunched = false;
			// For example, with a period of 10, a harvest duration of 1 and a gap of 0.25, the
			// highlight starts at 8.75. The duration is read from the controller's first track and
			// is used for all tracks.
			animTiming = harvestPeriod - controller.tracks[0].path.highlighter.harvestDuration - harvestAnimGap;

			// The buffer has one slot per track, so it can be indexed by track order and by each
			// loot's pathIndex.
			trackGeshefts = trackGeshefts.EnsureLength(tracks.Length, true);
		}

		public void Clean()
		{
			timer = 0f;
			animLaunched = false;
		}

		public void Run()
		{
			timer = 0f;
		}

		/// <summary>
		/// Each owned cell adds harvestBaseGesheft. Each owned loot adds gesheftForOwnage at its
		/// kind's index, credited to the loot's own path.
		/// </summary>
		private void Harvest()
		{
			var baseCollected = 0f;
			var treasuresCollected = 0f;

			Array.Clear(trackGeshefts, 0, trackGeshefts.Length);

			var ownership = harverterSide.ToCellOwner();
			int i = 0;
			foreach (var track in tracks)
			{
				for (int h = 0; h < track.path.NumCells; h++)
				{
					if (track.path.ownage[h] == ownership)
					{
						baseCollected += harvestBaseGesheft;
						trackGeshefts[i] += harvestBaseGesheft;
					}
				}
				i++;
			}

			foreach (var spawner in spawners)
			{
				var owned = spawner.GetLootsNowOwned(harverterSide);
				if (owned != null)
				{
					foreach (var loot in owned)
					{
						var gesheft = gesheftForOwnage[(int)loot.kind];
						treasuresCollected += gesheft;
						trackGeshefts[loot.pathIndex] += gesheft;
					}
				}
			}

			var totalCollected = baseCollected + treasuresCollected;
			controller.HandleGesheftMineralsIncome(harverterSide, totalCollected);

			if (harvestingAnimationEnabled)
			{
				SpawnGesheftHints();
			}
		}

		private void SpawnGesheftHints()
		{
			var cameraPosition = Camera.main.transform.position;

			for (int i = 0; i < tracks.Length; i++)
			{
				var track = tracks[i];

				var source = incomeHintInitialOffset + track.path.caveLootPositions[(int)harverterSide].position;
				var gesheft = trackGeshefts[i];
				// Tracks that earned less than 1 show no hint. Others show the amount rounded to
				// the nearest whole number, for example 2.5 shows as 2.
				if (gesheft >= 1f)
				{
					var hint = incomeHintsPool.Spawn<HeroesMineralIncomeHintAnimator>(0);
					var towardsCamera = source - cameraPosition;
					towardsCamera.y = 0f;
					// Facing is set here, because Fire is called without its own camera turn.
					hint.transform.forward = towardsCamera;
					hint.Fire(source, Mathf.RoundToInt(gesheft));
				}
			}
		}

		public void DeltaUpdate(float deltaTime)
		{
			timer += deltaTime;

			if (harvestingAnimationEnabled)
			{
				// animLaunched makes sure the highlight starts only once per period.
				if (!animLaunched && timer >= animTiming)
				{
					animLaunched = true;

					foreach (var track in tracks)
					{
						track.path.highlighter.Harvest(harverterSide);
					}
				}
			}

			if (timer >= harvestPeriod)
			{
				animLaunched = false;
				// Overshoot is carried into the next period. For example, a timer of 10.03 becomes
				// 0.03, and the early animation flag is re-armed before the payout.
				timer -= harvestPeriod;
				Harvest();
			}
		}
	}
}
