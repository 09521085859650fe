/*
 * Rebuilds the cave treasure on one side of a track when a fix is requested. FixFenceAtPath checks
 * whether healing is allowed and starts a fly animation from the loot position to the cave anchor.
 * When the animator reports that the flight is done, FixFence checks again, then spawns a treasure
 * or upgrades the existing one and plays a heal effect. Init must run first, because it sets the
 * track array and passes the completion callback to the animator.
 */
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	using Tools;
	using Galtenor.Engine.Audio;

	public class HeroesFenceController : MonoBehaviour
	{
		[Header("References")]
		public HeroesConstantTreasuresSpawner cavesSpawner;
		public HeroesFenceControllerAnimator animator;

		[Header("Settings")]
		public HeroSide side;

		/// <summary>
		/// Indexed by trackId. Each track's path holds per-side cave slots, indexed by (int)side.
		/// </summary>
		private HeroesTrackController[] tracks;
		private IAudioProvider audioProvider;

		/// <summary>
		/// The animator is given FlyAnimationComplete as its callback, so each finished flight
		/// comes back here with its track id.
		/// </summary>
		public void Init(HeroesTrackController[] tracks, PrefabsPool effectsPool, IAudioProvider audioProvider)
		{
			this.tracks = tracks;
			this.audioProvider = audioProvider;

			animator.Init(this, effectsPool, FlyAnimationComplete);
		}

		public void DeltaUpdate(float deltaTime)
		{
			animator.DeltaUpdate(deltaTime);
		}

		public void FixFenceAtPath(int trackId, Vector3 lootPosition)
		{
			if (!CanHeal(trackId)) return;
			var track = tracks[trackId];
			var path = track.path;
			var side = (int)this.side;
			var anchor = path.caveLootPositions[side].position;
			animator.StartFlyAnimation(lootPosition, anchor, trackId);
		}

		public void Clean()
		{
			animator.Clean();
		}

		private void FlyAnimationComplete(int track)
		{
			FixFence(track);
		}

		/// <summary>
		/// The heal check runs again on arrival, because the cave or the enemies on that track may
		/// have changed during the flight.
		/// </summary>
		private void FixFence(int trackId)
		{
			if (!CanHeal(trackId)) return;

			var track = tracks[trackId];
			var path = track.path;
			var side = (int)this.side;

			var loot = path.caveLoots[side];
			if (loot == null)
			{
				// No treasure - spawn one
				cavesSpawner.Spawn(path, this.side, false);
			}
			else
			{
				// Has treasures - upgrade it
				loot.UpgradeTreasure();
			}

			// The heal effect plays at the cave anchor whether a treasure was spawned or upgraded.
			var pos = path.caveLootPositions[side].position;
			animator.StartHealAnimation(pos);
		}

		/// <summary>
		/// Healing is allowed only if the game has been run, the cave is empty or can still be
		/// upgraded up to TreasureMax, and no opposing hero stands on the cell.
		/// </summary>
		private bool CanHeal(int trackId)
		{
			// Game hasn't been run yet
			var maxTreasure = cavesSpawner.TreasureMax;
			if (maxTreasure < 0)
			{
				return false;
			}

			var side = (int)this.side;
			var track = tracks[trackId];
			var path = track.path;
			var loot = path.caveLoots[side];

			// Cave is upgradeable
			if (loot == null || loot.Kind.CanUpgrade(maxTreasure))
			{
				// No enemies on the cell
				var heroes = side == (int)HeroSide.Player ? track.EnemyHeroes : track.PlayerHeroes;
				// Heroes of the other side are checked, so the Player fence looks at EnemyHeroes
				// and the other side looks at PlayerHeroes.
				var enemyClose = false;

				foreach (var hero in heroes)
				{
					// Enemy is at the cell itself
					if (hero.Coordinate <= 0f)
					{
						enemyClose = true;
						break;
					}
				}

				return !enemyClose;
			}

			return false;
		}
	}
}
