/*
 * Simulates one lane of the Heroes battle. Player heroes spawn at cell 0 and invade past the last
 * cell, while enemies spawn at the last cell and invade past cell 0. The controller resolves loot
 * pickup, pushing stacks, melee and ranged combat, and removal. DeltaUpdate runs Move and then
 * MoveBullets each frame, and returns 1 when an enemy left play so the caller can check for the
 * end of the wave. Heroes that die, invade or are disrupted move to offsideHeroes, keep animating
 * until their animator stops, and are then recycled. toRemove is scratch space reused by several
 * steps of a frame.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Galtenor.Metagames.Heroes.Quests;
using Galtenor.Tools;
using Galtenor.Tutorial;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesTrackController : MonoBehaviour
	{
		/// <summary>
		/// Index 0 of each side list is its front hero, the one that fights and is targeted;
		/// CalcList and the fight code rely on this order.
		/// </summary>
		private readonly FastList<HeroesHero> enemyHeroes = new FastList<HeroesHero>(20);
		private readonly FastList<HeroesHero> playerHeroes = new FastList<HeroesHero>(20);
		private readonly FastList<HeroesHero> toRemove = new FastList<HeroesHero>(4);
		private readonly FastList<HeroesHero> offsideHeroes = new FastList<HeroesHero>(10);
		/// <summary>
		/// Bullets in flight; used ones stay listed until the RemoveAll in DeltaUpdate.
		/// </summary>
		private readonly FastList<RangeWeaponBullet> bullets = new FastList<RangeWeaponBullet>(40);

		[Header("References")]
		public HeroesPath path;
		public TutorialHighlight tutorialHighlight;

		[Header("UI")]
		public HeroesTrackButton trackButton;

		private HeroesController controller;
		private float speedFactor;
		private Func<float, float> heroScaleFunc;
		private HeroesAbilityProvider[] abilitiesProviders;
		private bool hasBulletsToRemove;
		private HeroInfoPanelsController infoPanelsController;
		private IHeroesCallbacks callbacks;
		/// <summary>
		/// Reset at the start of each DeltaUpdate and set by enemy death, invasion or disruption.
		/// </summary>
		private bool shouldCheckWaveEndThisFrame;

		/// <summary>
		/// Rewritten on every Move: CalcList fills the force and stack values, and summSpeed holds
		/// the last push speed of a front-line clash.
		/// </summary>
		[Header("Debug")] 
		public float totalEnemyForce;
		public int enemyStackLength;
		public float totalPlayerForce;
		public int playerStackLength;
		public float summSpeed;

		public Tools.PrefabsPool RangeWeaponsPool { get; private set; }

		/// <summary>
		/// Must run before any update. It stores the shared services and subscribes the controller
		/// to ownership changes of path cells.
		/// </summary>
		public void Init(HeroesController controller, int index, HeroesAbilityProvider[] abilitiesProviders, HeroInfoPanelsController infoPanelsController, Tools.PrefabsPool rangeWeaponsPool, float speedFactor, Func<float, float> heroScaleFunc, IHeroesCallbacks callbacks)
		{
			this.controller = controller;
			this.infoPanelsController = infoPanelsController;
			this.abilitiesProviders = abilitiesProviders;
			RangeWeaponsPool = rangeWeaponsPool;
			this.heroScaleFunc = heroScaleFunc;
			this.speedFactor = speedFactor;
			this.callbacks = callbacks;

			trackButton.SetAudioProvider(controller, "path_selection");
			path.Init(controller, this, index, trackButton);
			path.ownage.OnCellOwned += controller.OnCellOwned;
		}

		/// <summary>
		/// Stops lane selection and pauses heroes on both sides; offside heroes and bullets are not
		/// touched here.
		/// </summary>
		public void Pause()
		{
			trackButton.IsInteractable = false;
			var enemyEnumerator = enemyHeroes.GetEnumerator();

			while (enemyEnumerator.MoveNext())
				enemyEnumerator.Current.Pause();

			var playerEnumerator = playerHeroes.GetEnumerator();

			while (playerEnumerator.MoveNext())
				playerEnumerator.Current.Pause();
		}

		public void Resume()
		{
			trackButton.IsInteractable = true;
			var enemyEnumerator = enemyHeroes.GetEnumerator();

			while (enemyEnumerator.MoveNext())
				enemyEnumerator.Current.Resume();

			var playerEnumerator = playerHeroes.GetEnumerator();

			while (playerEnumerator.MoveNext())
				playerEnumerator.Current.Resume();
		}

		public void Run()
		{
		}

		void CleanList(FastList<HeroesHero> list)
		{
			foreach (var hero in list)
			{
				hero.Recycle();
			};

			list.Clear();
		}

		/// <summary>
		/// Full teardown between runs: all three hero lists are recycled and emptied, and the path
		/// is cleaned.
		/// </summary>
		public void Clean()
		{
			CleanList(enemyHeroes);
			CleanList(playerHeroes);
			CleanList(offsideHeroes);

			// Bullets still in flight go back to their pool, so none reach the next run's heroes.
			foreach (var bullet in bullets)
			{
				bullet.Cancel();
			}
			bullets.Clear();

			toRemove.Clear();
			path.Clean();
		}

		/// <summary>
		/// Indexes the array by the HeroSide enum value, so the array order must match the enum.
		/// </summary>
		public HeroesAbilityProvider GetAbilityProvider(HeroSide side)
		{
			return abilitiesProviders[(int) side];
		}

		/// <returns>0 if nothing changed; 1 if summons list should be cheked for wave end</returns>
		public int DeltaUpdate(float deltaTime)
		{
			// Both flags are per-frame and are set by methods that Move and MoveBullets call.
			hasBulletsToRemove = false;
			shouldCheckWaveEndThisFrame = false;

			// Move runs first, and its last step cancels bullets whose victim has died before
			// MoveBullets advances the rest.
			Move(deltaTime);
			MoveBullets(deltaTime);

			if (hasBulletsToRemove)
			{
				// Removal waits until both passes are done, so the bullet list is never changed
				// while it is being enumerated.
				bullets.RemoveAll(bullet => { return bullet.ToRemove; });
			}

			return (shouldCheckWaveEndThisFrame ? 1 : 0);
		}

		/// <summary>
		/// Only animates heroes already out of play; recycling finished ones is left to Move.
		/// </summary>
		public void UpdateOffsideHeroesOnly(float deltaTime)
		{
			var heroEnumerator = offsideHeroes.GetEnumerator();

			while (heroEnumerator.MoveNext())
			{
				heroEnumerator.Current.Animate(deltaTime);
			}
		}

		/// <summary>
		/// The index selects which bullet prefab the pool spawns; MoveBullets advances the bullet
		/// on later frames.
		/// </summary>
		public void RangeFire(int weaponBulletIndex, float damage, HeroesHero agressor, HeroesHero victim)
		{
			var rangeWeaponBullet = RangeWeaponsPool.Spawn<RangeWeaponBullet>(weaponBulletIndex);
			rangeWeaponBullet.Fire(damage, agressor, victim);
			bullets.Add(rangeWeaponBullet);
		}

		/// <summary>
		/// Applies the hits of arriving bullets, then resolves the deaths they caused after the
		/// pass. Side lists are therefore not changed during bullet enumeration.
		/// </summary>
		void MoveBullets(float deltaTime)
		{
			toRemove.Clear();

			var bulletsEnumerator = bullets.GetEnumerator();

            while (bulletsEnumerator.MoveNext())
			{
				var bullet = bulletsEnumerator.Current;
				if (bullet.ToRemove)
				{
					continue;;
				}
				// A bullet whose Animate returns true is skipped this frame; only a false return
				// applies its damage and blows it up.
				if (bullet.Animate(deltaTime))
				{
					continue;
				}

				var victim = bullet.Victim;
				var agressor = bullet.Agressor;
				// A victim already killed by another bullet this frame is listed only once.
				if (!victim.TakeDamage(agressor, bullet.Damage, true) && !toRemove.Contains(victim))
				{
					toRemove.Add(victim);
				}
				// Damage is reported even when the hit kills the victim.
				controller.HandleHeroDamage(victim, bullet.Damage);
				bullet.BlowUp();

				hasBulletsToRemove = true;
			}

			if (toRemove.Count > 0)
			{
				var removeEnumerator = toRemove.GetEnumerator();

				while (removeEnumerator.MoveNext())
				{
					var hero = removeEnumerator.Current;
					OnHeroDied(hero);
					var heroesList = HeroesList(hero.side);
					int i = heroesList.IndexOf(hero);

					// When the dead hero was at the front and touched the opposite front hero,
					// that hero is released from its fight.
					if (i == 0)
					{
						var enemy = FirstHero(hero.side.Opposite());
						if (enemy != null)
						{
							if (HeroesOverlap(hero, enemy) >= 0 && !enemy.HasDied)
							{
								enemy.NoFight(0f);
							}
						}
					}

					// OnHeroDied only adds the hero to offsideHeroes, so its side-list entry is
					// removed here.
					heroesList.RemoveAt(i);
				}
			}

		}

		/// <summary>
		/// Walks a side list front to back and measures the stack behind the front hero. Each
		/// following hero counts while it overlaps the one ahead; after the first gap no more force
		/// is added. Any overlapping hero is still slowed to the speed of the hero ahead. Pushes 3,
		/// 2, 4, with heroes 0 and 1 touching and 1 and 2 apart, give force 5 and length 2.
		/// </summary>
		private void CalcList(FastList<HeroesHero> list, out float totalForce, out int stackLength)
		{
			totalForce = 0;
			stackLength = 0;
			if (list.Count <= 0)
			{
				return;
			}

			var stackState = (byte) 0; //0 - начальное состояние 1 - стояк 2 - стояка нет 

			for (int i = 0; i < list.Count; i++)
			{
				var hero = list[i];

				if (i > 0)
				{
					var last = list[i - 1];
					var overlap = HeroesOverlap(hero, last);

					if (overlap >= 0f)
					{
						hero.CurrentSpeed = Mathf.Min(hero.CurrentSpeed, last.CurrentSpeed);
						
						if (stackState < 2)
						{
							if (stackState == 0)
								stackState = 1;

							totalForce += hero.PushForce;
							stackLength++;
						}
					}
					else
					{
						if (stackState <= 1)
							stackState = 2;
					}
				}
				else
				{
					// Assigned rather than added: the front hero starts the sum.
					totalForce = hero.PushForce;
					stackLength++;
				}
			}
		}

		/// <summary>
		/// Only positive pending damage is applied. A killing blow removes the victim from index 0,
		/// since only front heroes fight, sends it offside and releases the attacker.
		/// </summary>
		private void CheckDealDamage(HeroesHero attacker, HeroesHero victim)
		{
			var dmgValue = attacker.PopDamageToDeal();
			if (dmgValue > 0f)
			{
				var dead = !victim.TakeDamage(attacker, dmgValue, false);
				if (dead)
				{
					HeroesList(victim.side).RemoveAt(0);
					OnHeroDied(victim);
					attacker.NoFight(0f);
				}

				controller.HandleHeroDamage(victim, dmgValue);
			}
		}

		/// <summary>
		/// Both heroes advance their fight state before either deals damage. The enemy strikes
		/// first, and the player's check still runs even if that blow was fatal.
		/// </summary>
		private void Fighting(HeroesHero enemyFrontHero, HeroesHero playerFrontHero, float deltaTime)
		{
			enemyFrontHero.Figth(deltaTime);
			playerFrontHero.Figth(deltaTime);

			CheckDealDamage(enemyFrontHero, playerFrontHero);
			CheckDealDamage(playerFrontHero, enemyFrontHero);
		}

		/// <returns>true if hero is collecting loot now</returns>
		private bool ProcessLoot(float deltaTime, HeroesHero hero, HeroesLoot loot)
		{
			// Collectable loot is claimed by the first hero to reach it and collected over later
			// frames while that hero stays on it. A different hero reaching claimed loot removes
			// it. Other loot is owned and taken at once without stopping the hero.
			if (loot.ShouldBeCollected)
			{
				if (loot.HeroCollector == null)
				{
					loot.HeroCollector = hero;
					hero.BeginCollectLoot(loot);
					return true;
				}
				else if (ReferenceEquals(loot.HeroCollector, hero))
				{
					hero.CollectLoot(deltaTime);
					return true;
				}
				else
				{
					loot.Remove();
					return false;
				}
			}
			else
			{
				loot.Own();
				hero.TakeLoot(loot);
				return false;
			}
		}

		/// <summary>
		/// Checks only loot in the hero's current cell, using the distance against the sum of
		/// radii. Otherwise a player in the last cell within caveLootingDistance of the end uses
		/// caveLoots[1], and an enemy in cell 0 near the start uses caveLoots[0].
		/// </summary>
		private void CalcLoots(FastList<HeroesHero> list, float deltaTime)
		{
			for (int i = 0; i < list.Count; i++)
			{
				var hero = list[i];

				var cellIndex = hero.CellIndex;
				var loot = path.loots[cellIndex];
				bool heroIsCollectingLoot = false;
				bool lootInFront = false;

				if (loot != null)
				{
					float dist = Mathf.Abs(hero.Coordinate - loot.Coordinate);
					var overlap = hero.Radius + loot.radius;

					if (dist <= overlap)
					{
						lootInFront = true;
						heroIsCollectingLoot = ProcessLoot(deltaTime, hero, loot);
					}
				}

				if (!lootInFront)
				{
					switch (hero.side)
					{
						case HeroSide.Player:
						{
							if (hero.CellIndex == path.NumCells - 1 && hero.Coordinate + hero.Radius > path.totalLength - path.caveLootingDistance)
							{
								loot = path.caveLoots[1];
							}
							break;
						}
						case HeroSide.Enemy:
						{
							if (hero.CellIndex == 0 && hero.Coordinate - hero.Radius < path.caveLootingDistance)
							{
								loot = path.caveLoots[0];
							}
							break;
						}
					}

					if (loot != null)
					{
						heroIsCollectingLoot = ProcessLoot(deltaTime, hero, loot);
						// A hero that has just broken the barrier leaves its side list here, right
						// after its cave loot is processed.
						if (hero.HasJustBreakBarrier)
						{
							RemoveHero(hero);
						}
					}
				}

				// Speed is reset each frame here; CalcList and the fight step may then lower or
				// override it.
				hero.CurrentSpeed = heroIsCollectingLoot ? 0f : hero.Speed;
			}
		}

		public void Move(float deltaTime)
		{
			CalcLoots(enemyHeroes, deltaTime);
			CalcLoots(playerHeroes, deltaTime);

			// Runs after CalcLoots, so stack speed limits apply on top of loot stops.
			CalcList(enemyHeroes, out totalEnemyForce, out enemyStackLength);
			CalcList(playerHeroes, out totalPlayerForce, out playerStackLength);
			// Both forces are positive only when each side has a front hero adding push force.
			if (totalEnemyForce > 0f && totalPlayerForce > 0f)
			{
				var enemyHero = FirstHero(HeroSide.Enemy);
				var playerHero = FirstHero(HeroSide.Player);

				var overlap = HeroesOverlap(enemyHero, playerHero);
				if (overlap >= 0)
				{
					// With enemy force 6 and player force 4, delta is 2 and k = 2 / 6 ≈ 0.33, so
					// heroSpeed is 0.33 times the player front hero's Speed. The player stack gets
					// its negative and the enemy stack gets it. Equal forces give 0 and hold both
					// stacks in place.
					var delta = totalEnemyForce - totalPlayerForce;
					var k = delta / Mathf.Max(totalPlayerForce, totalEnemyForce);
					var heroSpeed = k * (k > 0f ? playerHero.Speed : enemyHero.Speed);
					summSpeed = heroSpeed;

					//only FirstHero controls movement of other heroes
					for (int i = 0; i < playerStackLength; i++)
					{
						playerHeroes[i].CurrentSpeed = -heroSpeed;
					}

					for (int i = 0; i < enemyStackLength; i++)
					{
						enemyHeroes[i].CurrentSpeed = heroSpeed;
					}

					Fighting(enemyHero, playerHero, deltaTime);
				}
				else
				{
					enemyHero.NoFight(deltaTime);
					playerHero.NoFight(deltaTime);
				};
			}

            // Cleared before MoveHero fills it with heroes whose Move returned false.
            if (toRemove.Count > 0)
				toRemove.Clear();

			float moveAmount = speedFactor * deltaTime;
			var playerHeroesEnumerator = playerHeroes.GetEnumerator();

            while (playerHeroesEnumerator.MoveNext())
			{
				var hero = playerHeroesEnumerator.Current;
				hero.Animate(deltaTime);
				MoveHero(hero, moveAmount);
			}

			var enemyHeroesEnumerator = enemyHeroes.GetEnumerator();

            while (enemyHeroesEnumerator.MoveNext())
			{
				var hero = enemyHeroesEnumerator.Current;
				hero.Animate(deltaTime);
				MoveHero(hero, moveAmount);
			}

			// RemoveHero runs only after both side loops, so neither list is changed while being
			// enumerated.
			if (toRemove.Count > 0)
			{
				var removeEnumerator = toRemove.GetEnumerator();

				while (removeEnumerator.MoveNext())
				{
					RemoveHero(removeEnumerator.Current);
				}

				toRemove.Clear();
			}

			// Offside heroes are recycled once their animator stops; toRemove is left filled, and
			// its next user clears it first.
			var offsideEnumerator = offsideHeroes.GetEnumerator();

            while (offsideEnumerator.MoveNext())
			{
				var hero = offsideEnumerator.Current;
				hero.Animate(deltaTime);
				if (!hero.animator.IsStateAnimating)
				{
					toRemove.Add(hero);
				}
			}

			if (toRemove.Count > 0)
			{
				var removeOffsideEnumerator = toRemove.GetEnumerator();

				while (removeOffsideEnumerator.MoveNext())
				{
					var hero = removeOffsideEnumerator.Current;
					offsideHeroes.Remove(hero);
					hero.Recycle();
				}
			}

			// Player ranged attacks resolve before enemy ones, each aimed at the opposite front
			// hero.
			ProcessRangeAttack(playerHeroes, enemyHeroes, deltaTime);
			ProcessRangeAttack(enemyHeroes, playerHeroes, deltaTime);

			// Bullets aimed at a hero that has already died are cancelled and flagged for removal.
			var bulletsEnumerator = bullets.GetEnumerator();

            while (bulletsEnumerator.MoveNext())
			{
				var bullet = bulletsEnumerator.Current;
				if (bullet.Victim.HasDied)
				{
					hasBulletsToRemove = true;
					bullet.Cancel();
				}
			}
		}
		
		/// <summary>
		/// Range is damageRangeDistance in uniform path lengths, so 2 with uniformLength 1.5
		/// reaches 3 coordinate units. Moving out of range cancels a ranged attack in progress.
		/// </summary>
		private bool DoRangeAttack(HeroesHero agressor, HeroesHero victim, float deltaTime)
		{
			if (!agressor.CanDoRangeAttach())
				return false;

			var dist = Mathf.Abs(agressor.Coordinate - victim.Coordinate);
			var attackRange = agressor.damageRangeDistance*path.uniformLength;

			if (dist <= attackRange)
			{
				agressor.ProcessRangeAttack(victim, deltaTime);
				return true;
			}
			else
			{
				agressor.CancelRangeAttack();
				return false;
			}
		}

		/// <summary>
		/// Heroes locked in melee cancel any ranged attack; the rest target only the opposite
		/// side's front hero.
		/// </summary>
		private void ProcessRangeAttack(FastList<HeroesHero> agressors, FastList<HeroesHero> victims, float deltaTime)
		{
			if (agressors.Count <= 0 || victims.Count <= 0)
			{
				return;
			}

			var firstVictim = victims[0];

			var heroEnumerator = agressors.GetEnumerator();

			while (heroEnumerator.MoveNext())
			{
				var agressor = heroEnumerator.Current;
				if (!agressor.MeleeFighting)
				{
					DoRangeAttack(agressor, firstVictim, deltaTime);
				}
				else
				{
					if (agressor.RangeFighting)
					{
						agressor.CancelRangeAttack();
					}
				}
			}
		}

		/// <summary>
		/// moveAmount arrives as speedFactor × deltaTime and is scaled by the hero's signed
		/// CurrentSpeed. A false return from hero.Move queues the hero for removal. On a cell
		/// change, the cell left behind becomes owned by the hero's side and the hero records its
		/// new cell's owner.
		/// </summary>
		void MoveHero(HeroesHero hero, float moveAmount)
		{
			int lastCell = hero.CellIndex;

			moveAmount *= hero.CurrentSpeed;
			if (!hero.Move(moveAmount))
			{
				toRemove.Add(hero);
				controller.PlayAudio("hero_disappearing");
			}

			int curCell = hero.CellIndex;
			if (lastCell != curCell)
			{
				path.ownage[lastCell] = hero.side.ToCellOwner();
				hero.CellOwner = path.ownage[curCell];

				if (hero.side == HeroSide.Enemy && curCell == path.NumCells - 2)
				{
					controller.TutorialStepPathSelect();
				}
			}
		}

		/// <summary>
		/// An enemy with Coordinate &gt; 0 that has not just broken the barrier counts as
		/// disrupted; otherwise it invaded and cell 0 turns enemy-owned. A player hero with
		/// Coordinate not above 0 counts as disrupted; otherwise it invaded and the last cell turns
		/// player-owned.
		/// </summary>
		void RemoveHero(HeroesHero hero)
		{
			var list = HeroesList(hero.side);
			list.Remove(hero);

			switch(hero.side)
			{
				case HeroSide.Enemy:
					if (hero.Coordinate > 0 && !hero.HasJustBreakBarrier)
					{
						OnEnemyHeroDisrupted(hero);
						hero.DoDisrupt();
					}
					else
					{
						OnEnemyHeroInvades(hero);
						path.ownage[0] = PathCellOwner.Enemy;
						hero.DoInvade();
					}
					break;
				case HeroSide.Player:
					if (!(hero.Coordinate > 0))
					{
						OnPlayerHeroDisrupted(hero);
						hero.DoDisrupt();
					}
					else
					{
						OnPlayerHeroInvades(hero);
						path.ownage[path.NumCells - 1] = PathCellOwner.Player;
						hero.DoInvade();
					}
					break;
			}
		}

		/// <summary>
		/// Rewards whoever killed the hero and sends it offside; only enemy deaths flag the
		/// wave-end check.
		/// </summary>
		void OnHeroDied(HeroesHero hero)
		{
		    controller.HandleGesheftForKill(hero.WhoKilledMe, hero);
            offsideHeroes.Add(hero);

			if (hero.side == HeroSide.Enemy)
				shouldCheckWaveEndThisFrame = true;
		}

		void OnPlayerHeroInvades(HeroesHero hero)
		{
			offsideHeroes.Add(hero);
		    controller.HandleGesheftCaveIncome(path);
		}

		void OnPlayerHeroDisrupted(HeroesHero hero)
		{
			offsideHeroes.Add(hero);
		}

		/// <summary>
		/// The invade callback is skipped for a hero that just broke the barrier, but the wave-end
		/// check is still flagged.
		/// </summary>
		void OnEnemyHeroInvades(HeroesHero hero)
		{
			if (!hero.HasJustBreakBarrier)
				callbacks.OnEnemyHeroInvade(hero);
			offsideHeroes.Add(hero);
			shouldCheckWaveEndThisFrame = true;
		}

		void OnEnemyHeroDisrupted(HeroesHero hero)
		{
			offsideHeroes.Add(hero);
			shouldCheckWaveEndThisFrame = true;
		}

		/// <summary>
		/// Unlike Clean, this empties only the two side lists, through SelfRecycle; offside heroes,
		/// bullets and the path are left as they are.
		/// </summary>
		public void Reset()
		{
			var enemyEnumerator = enemyHeroes.GetEnumerator();

			while (enemyEnumerator.MoveNext())
				enemyEnumerator.Current.SelfRecycle();

			enemyHeroes.Clear();
			
			var playerEnumerator = playerHeroes.GetEnumerator();

			while (playerEnumerator.MoveNext())
				playerEnumerator.Current.SelfRecycle();

			playerHeroes.Clear();
		}

		/// <summary>
		/// Visual scale comes from heroScaleFunc applied to scoreFactor, and the hero joins the
		/// back of its side list. The quest event is reported each time the player list reaches
		/// exactly three heroes.
		/// </summary>
		public void AssignHero(HeroesHero hero, Tools.PrefabsPool effectsPool, HeroSide side, float scoreFactor, float powerFactor = 1f)
		{
			float realScaleFactor = heroScaleFunc(scoreFactor);
			hero.Init(this, effectsPool, infoPanelsController, side, scoreFactor, powerFactor, realScaleFactor, controller);

			HeroesList(side).Add(hero);

			controller.PlayAudio("hero_appearing_road", hero.speaker);
		    controller.HandleGesheftForHero(side, path, scoreFactor);
		    if (side == HeroSide.Player && HeroesList(side).Count == 3)
		    {
			    QuestReporter.ReportEvent(QuestEvent.Train, 1d, 1);
		    }
		}

		/// <summary>
		/// Spawning needs the side's entry cell to be free: cell 0 for players and the last cell
		/// for enemies. Any other side value throws.
		/// </summary>
		public bool CanSpawn(HeroSide side, float radius)
		{
			switch (side)
			{
				case HeroSide.Player:
					return !path.IsOccupied(0);
				case HeroSide.Enemy:
					return !path.IsOccupied(path.NumCells - 1);
			}

			throw new IndexOutOfRangeException();
		}

		/// <summary>
		/// A side value other than Enemy or Player yields the total of both lists.
		/// </summary>
		public int HeroesCount(HeroSide side)
		{
			switch (side)
			{
				case HeroSide.Enemy:
					return enemyHeroes.Count;
				case HeroSide.Player:
					return playerHeroes.Count;
			}

			return HeroesCount();
		}

		/// <summary>
		/// Read-only wrappers over the live lists, so later list changes show through them.
		/// </summary>
		public ReadOnlyCollection<HeroesHero> EnemyHeroes
		{
			get { return enemyHeroes.AsReadOnly(); }
		}
		public ReadOnlyCollection<HeroesHero> PlayerHeroes
		{
			get { return playerHeroes.AsReadOnly(); }
		}

		public int HeroesCount()
		{
			return enemyHeroes.Count + playerHeroes.Count;
		}

		/// <summary>
		/// Zero or positive when the two heroes touch: radii 1 and 1.5 at distance 2 give 0.5.
		/// </summary>
		float HeroesOverlap(HeroesHero hero1, HeroesHero hero2)
		{
			float dist = Mathf.Abs(hero1.Coordinate - hero2.Coordinate);
			float minDist = hero1.Radius + hero2.Radius;

			return minDist - dist;
		}

		List<HeroesHero> HeroesList(HeroSide side)
		{
			switch (side)
			{
				case HeroSide.Enemy:
					return enemyHeroes;
				case HeroSide.Player:
					return playerHeroes;
			}

			return null;
		}

		HeroesHero FirstHero(HeroSide side)
		{
			var list = HeroesList(side);
			return (list.Count > 0 ? list[0] : null);
		}

		HeroesHero LastHero(HeroSide side)
		{
			var list = HeroesList(side);
			return (list.Count > 0 ? list[list.Count - 1] : null);
		}
	}
}
