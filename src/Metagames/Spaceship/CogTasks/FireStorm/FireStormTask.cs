/*
 * Runs one round of a ring-puzzle weapon task: colored drones sit on concentric rings, stored as
 * Stimuli[ring][line], and the player rotates the selected ring or swaps it with a neighbor, then
 * fires. Update drives a state machine. After the opening tutorial step, Spawn generates a board,
 * plays the spawn animation, and then runs a background permutation search whose MaxMatches drives
 * the progress bar. Select then accepts swipes, ring hovers and random recolors. Firing scores
 * matches against MaxMatches, explodes unmatched drones, shows lasers and deals damage. SetState
 * resets the shared StateTimer on every transition, and input is acted on only in Select.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Input;
using Galtenor.Metagames.Spaceship.Quests;
using Galtenor.Tools;
using Galtenor.Tutorial;
using Galtenor.Engine.Tools;
using Galtenor.UI;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    /// <summary>
    /// Drag input is used only at its start, to pick a screen area and forward ring hovers. Swipes
    /// drive the rotate and swap moves.
    /// </summary>
    public class FireStormTask : BaseSpaceshipTask, IFilteredListener, IInputDragListener, IInputSwipeListener
    {
        [Header("References")]
        public Material BlankMaterial;

        /// <summary>
        /// Pool for the drones; CreateStimuli spawns from its entry 0 and EndTask recycles every
        /// drone back into it.
        /// </summary>
        public PrefabsPool dronesPrefabs;
        /// <summary>
        /// One LineRenderer per enemy is drawn from this pool by CreateLasers.
        /// </summary>
        public PrefabsPool lasersPrefabs;
        /// <summary>
        /// Holds the lines drawn between matched neighbors; ClearConnections hides every spawned
        /// one.
        /// </summary>
        public PrefabsPool connectionPrefabs;
		public Transform ringsCenter;
        public Transform fireStormElements;
		public Transform stimuli;

        [Header("Timings")]
        public float TaskTime = 10;

        public float SpawnTime = 1;
        public float RotationTime = 1;
        public float SwapTime = 1;
        public float ShootJoinTime = 1;
        public float ShootLaserTime = 1;

        [Header("Factors")]
        public int LinesCount = 6;

        public int RingsCount = 4;
        /// <summary>
        /// Gap between successive rings, and also the distance a drone travels during a swap. With
        /// the defaults, rings sit at 8, 12, 16 and 20 from the center.
        /// </summary>
        public float RingsStep = 4;
        /// <summary>
        /// Radius of ring 0, the innermost ring.
        /// </summary>
        public float FirstRingsStep = 8;
        public float MaxDamage = 800;
        /// <summary>
        /// Number of distinct drones recolored each time a change check succeeds. It must not
        /// exceed RingsCount * LinesCount, or the selection loop in UpdateSelect cannot finish.
        /// </summary>
        public int ChangeCount= 1;
        /// <summary>
        /// Probability from 0 to 1, compared against UnityEngine.Random.value at each check.
        /// </summary>
        public float ChangeChance = 0.5f;
        /// <summary>
        /// Seconds between recolor checks during Select.
        /// </summary>
        public float ChangeInterval = 1;
        public int ColorsCount = 3; 
        /// <summary>
        /// Passed to each drone's Swap, with its sign flipped by SwapDirection so the curve bends
        /// the way the ring moves.
        /// </summary>
        public float SwapCurveDepth = 5; 

        [Header("Tutorial")]
        public TutorialHintContainer swapHintContainer;
        public TutorialHintContainer rotateHintContainer;

        private FireStormWeapon weapon;

        /// <summary>
        /// Indexed by color id; created once and reused by later rounds.
        /// </summary>
        private Material[] StimuliMaterials;
        /// <summary>
        /// Seconds elapsed in the round. It advances only while IsTaskTimerEnabled and is reset by
        /// Spawn.
        /// </summary>
        private float TaskTimer;
        /// <summary>
        /// Reset by every SetState. It serves as animation progress in the timed states and as the
        /// recolor-check timer in Select.
        /// </summary>
        private float StateTimer;
        /// <summary>
        /// Index into the first dimension of Stimuli, and into weapon.Rings, for the ring the
        /// player has selected.
        /// </summary>
        private int CurrentRing;

        /// <summary>
        /// matches / maxMatches from ShootMatches, in the range 0 to 1. It scales damage and is
        /// returned as the score.
        /// </summary>
        private float DamageFactor;
        /// <summary>
        /// Degrees between neighboring lines: 360 / LinesCount, so 6 lines give 60.
        /// </summary>
        private float AngleStep;
        /// <summary>
        /// +1 swaps outward to the next ring and -1 swaps inward; read through SwapRing.
        /// </summary>
        private int SwapDirection;
        /// <summary>
        /// Sign of the rotation, +1 or -1, set by SwipeUp or SwipeDown.
        /// </summary>
        private int RotationDirection;

        /// <summary>
        /// Live drones as [ring][line]. It is null until CreateStimuli runs and again after
        /// EndTask, which is why the loops over it check for null.
        /// </summary>
        private FireStormStimulus[][] Stimuli;
        private TaskState State;
        /// <summary>
        /// Holds the state that was active when the latest transition happened; UpdatePermutations
        /// reads it to pick the next tutorial step.
        /// </summary>
        private TaskState PrevState;

        /// <summary>
        /// Copied from the most recent permutation search; it is the denominator for the progress
        /// bar and the shot's score.
        /// </summary>
        private int MaxMatches;
        private bool IsShooting;
        /// <summary>
        /// Cleared when a search starts and set once its worker task is done; UpdatePermutations
        /// waits on it.
        /// </summary>
        private bool PermutationsComplete;

        private List<LineRenderer> Lasers;
        /// <summary>
        /// Single-worker queue, created lazily, that runs the permutation search off the main
        /// thread.
        /// </summary>
        private ThreadedTasksQueue tasksQueue;
        /// <summary>
        /// Chosen from where the latest drag started; the OnSwipe handlers use it to remap gesture
        /// directions.
        /// </summary>
        private ScreenArea screenArea;
        /// <summary>
        /// Screen-space position of the ring center, computed once in BeginTask.
        /// </summary>
        private Vector3 centerVect;
        /// <summary>
        /// Maps each raycast-hit transform to the FireStormRing found on it or on a parent. Only
        /// successful lookups are cached.
        /// </summary>
        private Dictionary<Transform, FireStormRing> cachedRings = new Dictionary<Transform, FireStormRing>( 8 );

        #region BaseTask

        public override void SetupDifficulties(ParamsVector taskParams)
        {
            base.SetupDifficulties(taskParams);
            LinesCount = taskParams.GetAsFloorToInt(KnownParams.FireStorm.NumLines);
            ColorsCount = taskParams.GetAsFloorToInt(KnownParams.FireStorm.NumColors);
            ChangeChance = taskParams.GetAsFloat(KnownParams.FireStorm.ChangeChance);
            // Converts a check frequency into seconds between checks, so 0.5 checks per second
            // gives 2. A frequency of 0 gives float infinity, and the check in UpdateSelect then
            // never passes.
            ChangeInterval = 1 / taskParams.GetAsFloat(KnownParams.FireStorm.ChangeCheckFrequency);
            ChangeCount = taskParams.GetAsFloorToInt(KnownParams.FireStorm.NumOrbsChangesColor);
        }

        public override void BeginTask(EnemyCollection enemies, BaseWeapon weapon)
        {
            base.BeginTask(enemies, weapon);

            this.weapon = (FireStormWeapon) weapon;
            // Computed once per task, so CalculateArea measures swipes from where the rings
            // appeared on screen when the task began.
            centerVect = Camera.main.WorldToScreenPoint(ringsCenter.position);
			if (StimuliMaterials == null)
			{
				// Runs only once per component, so the colored materials persist across rounds.
				ColorsProvider.AssignColoredMaterials(gameObject, BlankMaterial, out StimuliMaterials);
			}

            CreateLasers();
            // Each subscription made here is removed again in EndTask.
            this.weapon.ProgressBar.Click += OnFireClick;
            this.weapon.ProgressBar.ProgressBtnOver += OnFireOver;

            foreach (var ring in this.weapon.Rings)
            {
                ring.Over += OnCursorOverRing;
            }

            InputController.Instance.AddListener(this);

            // The round does not begin here: Spawn is attached to this tutorial step's Complete
            // event.
            TutorialStepStart();
        }

        public override void EndTask(bool wasTerminated)
        {
            InputController.Instance.RemoveListener(this);

            if (Lasers != null)
            {
                foreach (var laser in Lasers)
                {
                    // Zero vertices hides a laser while leaving it in the list for reuse.
                    laser.SetVertexCount(0);
                }
            }

            if (Stimuli != null)
            {
                foreach (var row in Stimuli)
                {
                    // Drones go back to the pool before Stimuli is cleared below, since nothing
                    // else keeps a reference to them.
                    foreach(var item in row)
                        dronesPrefabs.Recycle(item);
                    
                }
            }
            ClearConnections();
			weapon.ProgressBar.Click -= OnFireClick;
            weapon.ProgressBar.ProgressBtnOver -= OnFireOver;

            foreach (var ring in weapon.Rings)
            {
                ring.Over -= OnCursorOverRing;
            }

            // From here on, Pause, Resume and ClearConnections skip the drone loops.
            Stimuli = null;
			weapon.StopAnimations();
            // Complete makes Update return at once, stopping the state machine and the task timer.
            SetState(TaskState.Complete);

            base.EndTask(wasTerminated);
        }

        public override void TerminateTask()
        {
            base.TerminateTask();
            // Hides the rings before the shared cleanup in EndTask.
            weapon.HideRings(true);
			EndTask(true);
        }

        public override void Pause()
        {
            base.Pause();
            if (Stimuli != null)
            {
                foreach (var row in Stimuli)
                {
                    foreach (var stim in row)
                        stim.Pause();
                    
                }
            }
            
        }

        public override void Resume()
        {
            base.Resume();
            if (Stimuli != null)
            {
                foreach (var row in Stimuli)
                {
                    foreach (var stim in row)
                        stim.Resume();
                    
                }
            }
        }

        public override double GetScore()
        {
            // Score in the range 0 to 1; it stays at its previous value until ShootMatches runs.
            return DamageFactor;
        }

        /// <summary>
        /// The single transition point. It records the previous state, restarts StateTimer, and
        /// plays entry audio or reports the quest event for some states.
        /// </summary>
        private void SetState(TaskState state)
        {
            PrevState = State;
            State = state;
            StateTimer = 0;

            switch (state)
            {
                case TaskState.Rotate:
                    PlayAudio(new SpaceshipAudio(EventSource.CogTask, "firestorm_rotating_rings", weapon.Speaker));
                    break;
                case TaskState.Swap:
                    PlayAudio(new SpaceshipAudio(EventSource.CogTask, "firestorm_swapping_rings", weapon.Speaker));
                    break;
                case TaskState.ShootLasers:
                    QuestReporter.ReportEvent(QuestEvent.FireFireStorm, 1, 1);
                    break;
            }
        }

        private void CreateLasers()
        {
            if (Lasers == null)
            {
                Lasers = new List<LineRenderer>();
            }

            // The pool only grows, so a later round with fewer enemies keeps its extra lasers.
            while (Lasers.Count < Enemies.Count)
            {
                var laser = lasersPrefabs.SpawnRandomOne<LineRenderer>();
                Lasers.Add(laser);
            }
        }

        #endregion

        #region Task

        protected override void Update()
        {
            base.Update();

            switch (State)
            {
                case TaskState.None:
                case TaskState.Complete:
                    // Returning here keeps the task timer frozen before the round starts and after
                    // it ends.
                    return;
                case TaskState.Spawn:
                    UpdateSpawn();
                    // Also returns, so the task timer does not advance during the spawn animation.
                    return;
                case TaskState.Select:
                    UpdateSelect();
                    break;
                case TaskState.Rotate:
                    UpdateRotation();
                    break;
                case TaskState.Swap:
                    UpdateSwap();
                    break;
                case TaskState.Permutations:
                    UpdatePermutations();
                    break;
                case TaskState.ShootJoin:
                    UpdateShootJoin();
                    break;
            }

            // Every other state, including Permutations and ShootLasers, counts against the time
            // limit. Reaching it ends the round through OnComplete whatever is animating.
            if (IsTaskTimerEnabled)
            {
                UpdateTaskTime(TaskTime - TaskTimer);
                TaskTimer += Time.deltaTime;
                if (TaskTimer >= TaskTime)
                {
                    OnComplete();
                }
            }
        }

        private void UpdateSpawn()
        {
            StateTimer += Time.deltaTime;
            // Animation progress from 0 to 1; for example, 0.25 s into a 1 s SpawnTime gives 0.25.
            float value = Mathf.Clamp01(StateTimer / SpawnTime);

            for (int y = 0; y < RingsCount; y++)
            {
                foreach (var stimulus in Stimuli[y])
                {
                    stimulus.Spawn(stimulus.transform.position, value);
                }
            }

            // The test is strictly greater, and value was already clamped to 1 above, so the final
            // frame draws the drones fully spawned before the search starts.
            if (StateTimer > SpawnTime)
            {
                // The state becomes Permutations with Spawn as the previous state, so the finished
                // search starts the second tutorial step and TrialWaitAnswer.
                MakePermutations();
                TrialStart();
            }
        }

        /// <summary>
        /// Calls are compiled only in editor builds. The back-quote key fires a perfect 10/10 shot,
        /// or 5/10 with left shift held.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private void UpdateSelectDebug()
        {
            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    ShootMatches(5, 10);
                }
                else
                {
                    ShootMatches(10, 10);
                }
            }
        }

        private void UpdateSelect()
        {
            StateTimer += Time.deltaTime;

            // Checks run once per ChangeInterval, not every frame; the timer restarts whether or
            // not the chance roll succeeds.
            if (StateTimer >= ChangeInterval)
            {
                StateTimer = 0;

                if (UnityEngine.Random.value <= ChangeChance)
                {
                    List<FireStormStimulus> changed = new List<FireStormStimulus>();
                    // Picks random drones and skips repeats until ChangeCount distinct drones have
                    // been recolored.
                    while (changed.Count < ChangeCount)
                    {
                        int ringId = UnityEngine.Random.Range(0, Stimuli.Length);
                        int itemId = UnityEngine.Random.Range(0, Stimuli[ringId].Length);
                        var stim = Stimuli[ringId][itemId];
                        if (changed.IndexOf(stim) < 0)
                        {
                            changed.Add(stim);
                            ChangeStimulus(stim);
                        }
                    }
                    // Colors changed, so the reachable matches are searched again; input is
                    // blocked until that search finishes.
                    MakePermutations();
                }
            }
        }

        private void ChangeStimulus(FireStormStimulus stimulus)
        {
            int id;
            // Rerolls until the color differs from the current one, which needs ColorsCount of at
            // least 2.
            do
            {
                id = UnityEngine.Random.Range(0, ColorsCount);
            } while (id == stimulus.Color);

            stimulus.Change(id, StimuliMaterials[id]);
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "firestorm_orb_changes_color", weapon.Speaker));
        }

        private void UpdateRotation()
        {
            StateTimer += Time.deltaTime;
            // Progress from 0 to 1 of the visual turn by one AngleStep.
            float value = Mathf.Clamp01(StateTimer / RotationTime);

            foreach (var stimulus in Stimuli[CurrentRing])
            {
                stimulus.Rotate(AngleStep * RotationDirection, value);
            }

            if (StateTimer > RotationTime)
            {
                // The logical array is rotated only after the animation finishes, so each drone's
                // indices match where it now sits.
                Galtenor.Tools.Permutations<FireStormStimulus>.RotateRing(Stimuli, CurrentRing, RotationDirection);
                MakePermutations();
            }
        }

        private void UpdateSwap()
        {
            StateTimer += Time.deltaTime;
            float value = Mathf.Clamp01(StateTimer / SwapTime);

            // Each drone on the selected ring moves by one RingsStep toward the target ring,
            // bending around that ring's drone on the same line. The target ring's drones slide
            // the opposite way at the same time.
            for (int x = 0; x < Stimuli[CurrentRing].Length; x++)
            {
                Stimuli[CurrentRing][x].Swap(RingsStep * SwapDirection, value, Stimuli[SwapRing][x].transform, SwapCurveDepth * SwapDirection);
            }

            foreach (var stimulus in Stimuli[SwapRing])
            {
                stimulus.Translate(RingsStep * -SwapDirection, value);
            }

            if (StateTimer > SwapTime)
            {
                // SwapRing is still based on the old CurrentRing here; after the assignment below,
                // the selection follows the ring that moved.
                Galtenor.Tools.Permutations<FireStormStimulus>.SwapRings(Stimuli, CurrentRing, SwapRing);
                CurrentRing = SwapRing;
                SetRingMarker(CurrentRing, true);
                MakePermutations();
            }
        }

        private void ShootMatches(int matches, int maxMatches)
        {
            // Float division, so 3 of 4 gives 0.75. Above 0.6 plays the perfect reaction, above
            // 0.3 the medium one, and any other positive value the low one. A factor of 0 plays
            // neither the fire sound nor a reaction.
            DamageFactor = (float) matches/ maxMatches;
            TrialFinish(matches, maxMatches - matches);
            SetRingMarker(CurrentRing, false);
            weapon.HideRings(false);

            if (DamageFactor > 0)
            {
                PlayAudio(new SpaceshipAudio(EventSource.CogTask, "firestorm_fires", weapon.Speaker));

                if (DamageFactor > 0.6f)
                {
                    PlayMiaReaction(new SpaceshipMiaReactions(EventSource.CogTask, "FirestormDemagePerfect"));
                }
                else if (DamageFactor > 0.3f)
                {
                    PlayMiaReaction(new SpaceshipMiaReactions(EventSource.CogTask, "FirestormDemageMedium"));
                }
                else
                {
                    PlayMiaReaction(new SpaceshipMiaReactions(EventSource.CogTask, "FirestormDemageLow"));
                }
            }

            // Analytics buckets: a full score, below 0.5, or 0.5 and above (a factor of exactly
            // 0.5 counts as Over50).
            if (matches == maxMatches)
            {
                QuestReporter.ReportEvent(QuestEvent.FireStormFullScore, 1, 1);
                Galtenor.Analytics.Logger.ReportEvent("Stardust", "Weapon.FireStorm.Efficiency", "Hundred");
            }
            else if (DamageFactor < 0.5f)
            {
                Galtenor.Analytics.Logger.ReportEvent("Stardust", "Weapon.FireStorm.Efficiency", "Less50");
            }
            else
            {
                Galtenor.Analytics.Logger.ReportEvent("Stardust", "Weapon.FireStorm.Efficiency", "Over50");
            }

            SetState(TaskState.ShootJoin);
        }

        private void UpdatePermutations()
        {
            // Waits, frame by frame, for the background search started by MakePermutations.
            if (!PermutationsComplete)
            {
                return;
            }

            if (IsShooting)
            {
                // The shooting pass draws no connections and explodes each drone that matches
                // neither neighbor.
                int matches = MakeMatches();
                ShootMatches(matches, MaxMatches);
            }
            else
            {
                // The non-shooting pass draws connection lines and sets the progress bar to
                // matches over the searched MaxMatches.
                int matches = MakeMatches(true);
                weapon.ProgressBar.SetProgress((float)matches / MaxMatches);

                // PrevState is the state that called MakePermutations. Spawn, Rotate and Swap each
                // advance the tutorial one step, while a recolor from Select advances nothing.
                switch (PrevState)
                {
                    case TaskState.Spawn:
                        TutorialStepSpawn();
                        TrialWaitAnswer();
                        break;
                    case TaskState.Rotate:
                        TutorialStepSwap();
                        break;
                    case TaskState.Swap:
                        TutorialStepFinal();
                        break;
                }

                SetState(TaskState.Select);
            }
        }
        
        private void DealDamage_int(float factor)
        {
            // Every enemy in the collection is targeted, each with the same scaled amounts.
            EnemyId[] enemies = new EnemyId[Enemies.Count];
            for (int index = 0; index < enemies.Length; index++)
            {
                enemies[index] = Enemies[index].Id;
            }

            // Both damage amounts are scaled and rounded; for example, a ShieldDamage of 100 at
            // factor 0.75 gives 75.
            var damage = new DamageEvent(
               enemies, 
               Mathf.RoundToInt(weapon.ShieldDamage*factor),
               Mathf.RoundToInt(weapon.ArmorDamage * factor),
               weapon.armorFactor,
               CogTaskKind.FireStorm,
               SpaceBonusKind.Unknown);

            DealDamage(damage);
        }

        private void UpdateShootJoin()
        {
            StateTimer += Time.deltaTime;
            float value = Mathf.Clamp01(StateTimer / ShootJoinTime);

            for (int y = 0; y < RingsCount; y++)
            {
                foreach (var stimulus in Stimuli[y])
                {
                    stimulus.Join(value);
                }
            }

            // StartCoroutine runs Shooting up to its first yield at once, and the ShootLasers
            // state set there stops this method from being called again.
            if (StateTimer > ShootJoinTime)
            {
                if(DamageFactor > 0)
                    StartCoroutine(Shooting());
                else OnComplete();
            }
        }

        private IEnumerator Shooting()
        {
            SetState(TaskState.ShootLasers);
            weapon.Shoot(DamageFactor);
            // Gives the weapon's shot ShootLaserTime seconds before the damage is applied.
            yield return new WaitForSeconds(ShootLaserTime);

            // Holds the damage back while the component is disabled and resumes once it is enabled
            // again.
            while (!enabled)
            {
                yield return null;
            }

            foreach (LineRenderer laser in Lasers)
            {
                laser.SetVertexCount(0);
            }
            
            // The damage is sent before completion, which unsubscribes the executor's damage
            // handler.
            DealDamage_int(DamageFactor);
            OnComplete();
        }

        private void ActivateLasers()
        {
            // Draws a straight two-point line from the shooting point to each enemy; Lasers must
            // already hold at least Enemies.Count entries.
            Vector3 shootPoint = weapon.ShootingPoint;
            for (int i = 0; i < Enemies.Count; i++)
            {
                LineRenderer laser = Lasers[i];
                laser.SetVertexCount(2);
                laser.SetPosition(0, shootPoint);
                laser.SetPosition(1, Enemies[i].Transform.position);
            }
        }

        #endregion

        /// <summary>
        /// Counts, along each radial line, the neighboring ring pairs that Equals reports as equal.
        /// A line colored A, A, A, B from ring 0 outward counts 2. In the non-drawing pass the B
        /// drone, equal to neither neighbor, explodes.
        /// </summary>
        private int MakeMatches(bool drawConnections = false)
        {
            int matches = 0;

            // Lines from any earlier pass are removed first, so only the current matches stay
            // drawn.
            ClearConnections();

            for (int x = 0; x < LinesCount; x++)
            {
                int lineMatches = 0;

                for (int y = 0; y < RingsCount; y++)
                {
                    var item = Stimuli[y][x];
                    var pItem = y == 0 ? null : Stimuli[y - 1][x];
                    var nItem = y == RingsCount - 1 ? null : Stimuli[y + 1][x];

                    if (!drawConnections)
                    {
                        // A drone is kept only if it equals the drone on the ring inside it or the
                        // one outside it; an edge ring has one neighbor to test.
                        if (pItem == null || !item.Equals(pItem))
                        {
                            if (nItem == null || !item.Equals(nItem))
                            {
                                item.Explode();
                            }
                        }
                    }

                    if (y != RingsCount - 1 && item.Equals(nItem))
                    {
                        lineMatches++;

                        // Both drones in a pair are flagged, so a drone in a run of three is
                        // flagged by two pairs.
                        if (drawConnections)
                        {
                            nItem.SetConnected(true);
                            item.SetConnected(true);
                            AddConnection(item.transform.position, nItem.transform.position);
                        }
                    }
                }

                matches += lineMatches;
            }

            return matches;
        }

        private void AddConnection(Vector3 point1, Vector3 point2)
        {
            var connection = connectionPrefabs.SpawnRandomOne<FireStormConnection>();
            LineRenderer line = connection.Renderer as LineRenderer;
            line.SetVertexCount(2);
            line.SetPosition(0, point1);
            line.SetPosition(1, point2);
            connection.Show();
        }

        private void ClearConnections()
        {
            // Iterates a snapshot of the spawned set rather than the live collection, since each
            // Hide is given the connection's SelfRecycle callback.
            var trArray = connectionPrefabs.AllSpawned.ToArray();
            foreach (var tr in trArray)
            {
                var connection = tr.GetComponent<FireStormConnection>();
                connection.Hide(connection.SelfRecycle, false);
            }

            if (Stimuli != null)
            {
                foreach (var row in Stimuli)
                {
                    foreach (var item in row)
                    {
                        item.SetConnected(false);
                    }
                }
            }
        }

        /// <summary>
        /// Plain color holder that the permutation search works on instead of the scene's drones;
        /// equality compares Color only.
        /// </summary>
        private class Stimulus
        {
            public byte Color;

            public override bool Equals(object obj)
            {
                return obj is Stimulus && ((Stimulus) obj).Color == Color;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// The state is set first so input is locked; the marker and connection lines are cleared
        /// while the rings move.
        /// </summary>
        private void Swap(int direction = 1)
        {
            SetState(TaskState.Swap);
            SwapDirection = direction;
            SetRingMarker(CurrentRing, false);
            ClearConnections();
        }

        /// <summary>
        /// Resets per-round values before generating a board. AngleStep is fixed here for the rest
        /// of the round.
        /// </summary>
        private void Spawn()
        {
            TaskTimer = 0;
            CurrentRing = 0;
            AngleStep = 360f / LinesCount;
            IsShooting = false;
            PreGenerate();
        }

        /// <summary>
        /// Builds a color grid in which no two neighboring rings share a color on the same line, so
        /// the starting board has no matches. It keeps the grid only if a permutation search over
        /// it reports a positive count, and otherwise starts over with a new grid.
        /// </summary>
        private void PreGenerate()
        {
            Stimulus[][] stimuli = new Stimulus[RingsCount][];

            for (int i = 0; i < RingsCount; i++)
            {
                stimuli[i] = new Stimulus[LinesCount];
            }

            for (int x = 0; x < LinesCount; x++)
            {
                int type;
                int prevType = -1;

                for (int y = 0; y < RingsCount; y++)
                {
                    // Rerolls until the color differs from the ring just inside; this needs
                    // ColorsCount of at least 2.
                    do
                    {
                        type = UnityEngine.Random.Range(0, ColorsCount);

                    } while (type == prevType);

                    prevType = type;
                    stimuli[y][x] = new Stimulus { Color = (byte)type };
                }
            }

            var permutations = new Galtenor.Tools.Permutations<Stimulus>();
            // Subscribed before Permute is called. Here the search runs on the calling thread, not
            // on tasksQueue.
            permutations.Complete += (int matches, int permutes) =>
            {
                if (matches > 0)
                {
                    // The weapon's spawn sequence is handed CreateStimuli as its callback, so the
                    // drones appear only when the weapon calls it.
                    weapon.Spawn(() => CreateStimuli(stimuli));
                }
                else
                {
                    PreGenerate();
                }
            };
            permutations.Permute(stimuli);
        }


        /// <summary>
        /// Turns the accepted grid into drones. Each drone is placed at angle AngleStep * line and
        /// at a distance that grows outward: FirstRingsStep for ring 0 plus RingsStep for each ring
        /// after it.
        /// </summary>
        private void CreateStimuli(Stimulus[][] stimuli)
        {
            Stimuli = new FireStormStimulus[RingsCount][];
            for (int y = 0; y < RingsCount; y++)
            {
                Stimuli[y] = new FireStormStimulus[LinesCount];
            }

            for (int x = 0; x < LinesCount; x++)
            {
                float distance = 0;

                for (int y = 0; y < RingsCount; y++)
                {
                    distance += y == 0 ? FirstRingsStep : RingsStep;
                    int type = stimuli[y][x].Color;
                    var stimulus = dronesPrefabs.Spawn<FireStormStimulus>(0);
                    stimulus.Init(AngleStep * x, distance, type, StimuliMaterials[type]);
                    Stimuli[y][x] = stimulus;
                }
            }

			SetRingMarker(CurrentRing);
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "firestorm_drones_appears", weapon.Speaker));
			SetState(TaskState.Spawn);
        }

        /// <summary>
        /// Listed in the order one round moves through them. Permutations follows Spawn and each
        /// rotate, swap, recolor or fire.
        /// </summary>
        private enum TaskState
        {
            None,
            Spawn,
            Select,
            Rotate,
            Swap,
            Permutations,
            ShootJoin,
            ShootLasers,
            Complete
        }

        /// <summary>
        /// Hovering a ring selects it, but only during Select. The ring's index in weapon.Rings
        /// must correspond to its index in Stimuli.
        /// </summary>
        private void OnCursorOverRing(FireStormRing ring)
        {
            if (State != TaskState.Select)
            {
                return;
            }

            int id = Array.IndexOf(weapon.Rings, ring);

            if (id != CurrentRing)
            {
                SetRingMarker(id);
                SetRingMarker(CurrentRing, false);
                CurrentRing = id;
                PlayAudio(new SpaceshipAudio(EventSource.CogTask, "firestorm_line_selection", weapon.Speaker));
            }
        }

        /// <summary>
        /// Setting Complete before the task is ended stops Update from running any state logic
        /// afterward.
        /// </summary>
        private void OnComplete()
        {
            SetState(TaskState.Complete);
            EndTaskNormally();
        }

        private void SetRingMarker(int ring, bool value = true)
        {
            weapon.MarkRing(ring, value);
        }

        /// <summary>
        /// Returns 0 both for a drone on ring 0 and for a drone that is on no ring.
        /// </summary>
        private int GetRingIndex(FireStormStimulus stimulus)
        {
            for (int i = 0; i < RingsCount; i++)
            {
                if (Array.IndexOf(Stimuli[i], stimulus) >= 0)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Entering Permutations locks out input, since the move handlers require Select. The copy
        /// holds only colors in plain Stimulus objects, which the worker thread reads instead of
        /// the scene's components.
        /// </summary>
        private void MakePermutations()
        {
            SetState(TaskState.Permutations);

            Stimulus[][] copy = new Stimulus[Stimuli.Length][];

            for (int y = 0; y < Stimuli.Length; y++)
            {
                copy[y] = new Stimulus[Stimuli[y].Length];

                for (int x = 0; x < Stimuli[y].Length; x++)
                {
                    copy[y][x] = new Stimulus {Color = (byte) Stimuli[y][x].Color};
                }
            }
            
            StartCoroutine(PermutationsRoutine(copy));
        }

        private IEnumerator PermutationsRoutine(Stimulus[][] copy)
        {
            if (tasksQueue == null)
            {
                tasksQueue = new ThreadedTasksQueue(1, false);
            }

            // Runs synchronously within StartCoroutine, so the flag is already false before
            // UpdatePermutations can see a result left by an earlier search.
            PermutationsComplete = false;
            Galtenor.Tools.Permutations<Stimulus> permutations = new Galtenor.Tools.Permutations<Stimulus>();
            // The coroutine continues from here with the value returned by AddTask, and only then
            // reads the result and raises the flag.
            yield return tasksQueue.AddTask(() => { permutations.Permute(copy); });

            MaxMatches = permutations.MaxMatches;

            PermutationsComplete = true;
        }

        /// <summary>
        /// Has an effect only during Select. The flag makes the coming search result be treated as
        /// a shot rather than a progress update.
        /// </summary>
        private void DoFire()
        {
            if (State == TaskState.Select)
            {
                IsShooting = true;
                MakePermutations();
            }
        }

        private void OnFireClick(SimpleButton btn)
        {
            DoFire();
        }

        private void OnFireOver()
        {
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "firestorm_fire_button", weapon.Speaker));
        }

        #region IInputListener

        /// <summary>
        /// The four OnSwipe handlers reinterpret each gesture by the screen area where the drag
        /// began. At Top a left swipe counts as up; at Bottom it counts as down; at Right left and
        /// right, and up and down, trade places; at Left or None gestures pass through unchanged.
        /// </summary>
        public void OnSwipeLeft()
        {
            switch (screenArea)
            {
                case ScreenArea.Top:
                    SwipeUp();
                    break;
                case ScreenArea.Bottom:
                    SwipeDown();
                    break;
                case ScreenArea.Right:
                    SwipeRight();
                    break;
                case ScreenArea.None:
                case ScreenArea.Left:
                    SwipeLeft();
                    break;
            }
        }

        public void OnSwipeRight()
        {
            switch (screenArea)
            {
                case ScreenArea.Top:
                    SwipeDown();
                    break;
                case ScreenArea.Bottom:
                    SwipeUp();
                    break;
                case ScreenArea.Right:
                    SwipeLeft();
                    break;
                case ScreenArea.None:
                case ScreenArea.Left:
                    SwipeRight();
                    break;
            }
        }

        public void OnSwipeUp()
        {
            switch (screenArea)
            {
                case ScreenArea.Top:
                    SwipeRight();
                    break;
                case ScreenArea.Bottom:
                    SwipeLeft();
                    break;
                case ScreenArea.Right:
                    SwipeDown();
                    break;
                case ScreenArea.None:
                case ScreenArea.Left:
                    SwipeUp();
                    break;
            }
        }

        public void OnSwipeDown()
        {
            switch (screenArea)
            {
                case ScreenArea.Top:
                    SwipeLeft();
                    break;
                case ScreenArea.Bottom:
                    SwipeRight();
                    break;
                case ScreenArea.Right:
                    SwipeUp();
                    break;
                case ScreenArea.None:
                case ScreenArea.Left:
                    SwipeDown();
                    break;
            }
        }

        /// <summary>
        /// -1 rotation; takes effect only in Select.
        /// </summary>
        private void SwipeDown()
        {
            if (State == TaskState.Select)
            {
                RotationDirection = -1;
                SetState(TaskState.Rotate);
            }
        }

        private void SwipeUp()
        {
            if (State == TaskState.Select)
            {
                RotationDirection = 1;
                SetState(TaskState.Rotate);
            }
        }

        /// <summary>
        /// Swaps inward with the ring at CurrentRing - 1; ring 0 has no inner neighbor.
        /// </summary>
        private void SwipeRight()
        {
            if (State == TaskState.Select)
            {
                if (CurrentRing > 0)
                {
                    Swap(-1);
                }
            }
        }

        /// <summary>
        /// Swaps outward with the ring at CurrentRing + 1, unless the selection is already on the
        /// outermost ring.
        /// </summary>
        private void SwipeLeft()
        {
            if (State == TaskState.Select)
            {
                if (CurrentRing < RingsCount - 1)
                {
                    Swap();
                }
            }
        }

        #endregion

        /// <summary>
        /// Used only at the start of a drag: it picks the screen area for the swipe mapping and
        /// forwards a cursor-over to any ring under the pointer. It returns false, so no drag
        /// follows.
        /// </summary>
        public bool OnShouldStartDragging(Vector3 dragPosition, Ray cameraRay)
        {
            CalculateArea(dragPosition);
            RaycastHit hit;

            if (Physics.Raycast(cameraRay, out hit, float.MaxValue, -5))
            {
                FireStormRing ring;
                if (!cachedRings.TryGetValue( hit.transform, out ring ))
                {
                    // Misses are not cached, so transforms without a ring are searched up their
                    // parents again on every hit.
                    ring = GetCursorHandlerInParent(hit.transform);
                    if (ring != null)
                    {
                        cachedRings.Add( hit.transform, ring );
                    }
                }

                if (ring != null)
                {
                    InputController.Instance.FilterAction( ring, InputType.CursorOver, ring.OnCursorOver );
                }
            }
            
            return false;
        }

        private void CalculateArea(Vector3 dragPos)
        {
            var direction = dragPos - centerVect;
            float angle = 0;
            // точка лежит на вертикалльной оси
            if (direction.x == 0)
            {
                screenArea = direction.y < 0 ? ScreenArea.Bottom : ScreenArea.Top;
            }
            // точка лежит на горизонтальной оси 
            else if (direction.y == 0)
            {
                screenArea = direction.x > 0 ? ScreenArea.Right : ScreenArea.Left;
            }
            // точка в области
            else
            {
                // The axis is turned 45 degrees, so each area is a quarter bounded by diagonals.
                // For direction (-1, 2), atan2 gives about 116.6 degrees, minus 45 is 71.6, which
                // is Top. For (-1, -1), -135 minus 45 is -180, plus 360 is 180, which is Bottom.
                angle = Mathf.Atan2(direction.y, direction.x) - Mathf.PI*0.25f;
                angle = angle*180/Mathf.PI;
                if (angle < 0)
                {
                    angle += 360f;
                }
                
                // A shifted angle of exactly 90 falls in Top because this test comes first, and an
                // angle of exactly 0 falls through to Right.
                if (angle > 0 && angle <= 90)
                {
                    screenArea = ScreenArea.Top;
                }
                else if (angle >= 90 && angle < 180)
                {
                    screenArea = ScreenArea.Left;
                }
                else if (angle >= 180 && angle < 270)
                {
                    screenArea = ScreenArea.Bottom;
                }
                else
                {
                    screenArea = ScreenArea.Right;
                }
            }
        }

        private FireStormRing GetCursorHandlerInParent(Transform tr)
        {
            // Walks from the hit transform up to the root and returns the first FireStormRing
            // found, or null.
            do
            {
                var handler = tr.GetComponent<FireStormRing>();
                if (handler != null)
                {
                    return handler;
                }
                tr = tr.parent;
            } while (tr != null);

            return null;
        }

        public void OnDragMoved(Vector3 dragPosition, Ray cameraRay)
        {
        }

        public void OnDragFinished(Vector3 dragPosition, Ray cameraRay)
        {
        }

        #region Tutorial

        private void TutorialStepStart()
        {
            var step = new SpaceshipTutorial(EventSource.CogTask, "Firestorm_001_AboutWeapon");
            step.Start += () =>
            {
                TutorialStarted();
                // Input stays off while the first step is shown; its Complete event starts the
                // round through Spawn.
                InputController.Instance.DisableAllInput();
            };
            step.Complete += Spawn;
            ShowTutorial(step);
        }

        private void TutorialStepSpawn()
        {
            var step = new SpaceshipTutorial(EventSource.CogTask, "Firestorm001_2AboutTask");
            step.Complete += TutorialStepSelect;
            ShowTutorial(step);
        }

        private void TutorialStepSelect()
        {
            var step = new SpaceshipTutorial(EventSource.CogTask, "Firestorm002SelectingCircle");
            step.Waiting += () =>
            {
                InputController.Instance.ClearFilters();

                // Starts at 1, so every ring except ring 0, the one selected at spawn, is a
                // trigger and the player must hover a different ring.
                for (int index = 1; index < weapon.Rings.Length; index++)
                {
                    InputController.Instance.AddFilter(new InputFilter
                    {
                        Listener = weapon.Rings[index],
                        Type = InputType.CursorOver,
                        IsTrigger = true
                    }, true);
                }
            };
            step.Complete += TutorialStepRotate;
            ShowTutorial(step);
        }

        private void TutorialStepSwap()
        {
            // Shown after the first rotation finishes; only left and right swipes are let through
            // as triggers.
            var step = new SpaceshipTutorial(EventSource.CogTask, "Firestorm002_2SwappingCircle", null, swapHintContainer);
            step.Start += () =>
            {
                InputController.Instance.DisableAllInput();
            };
            step.Waiting += () =>
            {

                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(new InputFilter
                {
                    Listener = this,
                    Type = InputType.SwipeLeft,
                    IsTrigger = true
                }, false);

                InputController.Instance.AddFilter(new InputFilter
                {
                    Listener = this,
                    Type = InputType.SwipeRight,
                    IsTrigger = true
                }, false);

            };
            ShowTutorial(step);
        }

        private void TutorialStepRotate()
        {
            // Started when the ring-selection step completes; only up and down swipes are let
            // through.
            var step = new SpaceshipTutorial(EventSource.CogTask, "Firestorm_003_RotatingCircle", null, rotateHintContainer);
            step.Start += () =>
            {
                InputController.Instance.DisableAllInput();
            };
            step.Waiting += () =>
            {
                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(new InputFilter
                {
                    Listener = this,
                    Type = InputType.SwipeUp,
                    IsTrigger = true
                }, false);

                InputController.Instance.AddFilter(new InputFilter
                {
                    Listener = this,
                    Type = InputType.SwipeDown,
                    IsTrigger = true
                }, false);
            };
            ShowTutorial(step);
        }

        private void TutorialStepFinal()
        {
            var step = new SpaceshipTutorial(EventSource.CogTask, "Firestorm_004_FinishingTask");
            // The handler that clears the filters is attached only when the step starts, so input
            // stays filtered until this final step completes.
            step.Start += () => step.Complete += InputController.Instance.ClearFilters;
            ShowTutorial(step);
        }

        #endregion

        /// <summary>
        /// The neighbor ring a swap moves toward, chosen by the sign of SwapDirection. It is in
        /// range only because SwipeLeft and SwipeRight check the bounds before starting a swap.
        /// </summary>
        private int SwapRing
        {
            get { return CurrentRing + (SwapDirection > 0 ? 1 : -1); }
        }

        private enum ScreenArea
        {
            None,
            Top,
            Bottom,
            Left,
            Right
        }



        public override CogTaskKind GetKind()
        {
            return CogTaskKind.FireStorm;
        }
    }
}
