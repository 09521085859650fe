/*
 * Runs one laser drones round as a per-frame state machine, driven by Update and by callbacks from
 * DroneGroup, the drones and tutorial steps. Spawn runs when the opening tutorial step completes.
 * The drones show their colors for RememberTime, fade, and fly; when a flight ends, SetMarker
 * tints the weapon with one active drone's color and the player must click a drone of that color.
 * A right pick fires lasers and deals damage; a wrong one shows a hint. EndTrial then starts
 * another flight until Trials runs out or TaskTimer reaches TaskTime. OnComplete then recalls the
 * group, and EndTask unhooks events and recycles the drones.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Input;
using Galtenor.Engine.Tutorials;
using Galtenor.Tools;
using Galtenor.Mia;
using Galtenor.Tutorial;
using Galtenor.Metagames.Spaceship.Quests;

namespace Galtenor.Metagames.Spaceship.CogTasks.Drones
{
    /// <summary>
    /// Describe an implementation of a laser drones task.
    /// </summary>
    public class DroneTask : BaseSpaceshipTask
    {
        /// <summary>
        /// Internal types describing behaviour of <see cref="DroneTask"/>.
        /// </summary>
        public enum TaskState
        {
            /// <summary>
            /// Update does nothing in None or Complete, not even the task timer. Spawn and Fly have
            /// no per-frame handler, so only the timer advances in them. Clicks are judged only in
            /// Select.
            /// </summary>
            None,
            Spawn,
            Remember,
            Fly,
            Select,
            Shoot,
            Hint,
            Complete,
        }
        /// <summary>
        /// Drones are spawned from this pool in CreateDrones and recycled into it in EndTask.
        /// </summary>
        [Space]
        public PrefabsPool dronesPrefabs;
        /// <summary>
        /// Lasers come from this pool only to grow Lasers up to the enemy count, and the list keeps
        /// them between runs.
        /// </summary>
        public PrefabsPool lasersPrefabs;
        public DroneGroup Group;
        [Space]
        public Material BlankMaterial;
        [Header("Tutorial Highlight")]
        public TutorialHighlight WeaponButtonHightlight;
        public TutorialHighlight WeaponSelectorHightlight;
        [Space]
        public float TaskTime = 10f;
        public float RememberTime = 1.5f;
        public float HintTime = 1f;
        public float ShootTime = 1f;
        /// <summary>
        /// DroneCount is also the number of trials. SetupDifficulties overwrites it, ColorsCount
        /// and the group speed from the task parameters.
        /// </summary>
        public int DroneCount = 3;
        public int ColorsCount = 2;
        public float DroneReturnTime = 2f;
        public float DroneFadeTime = 0.5f;
        public DroneGroup.GroupParams GroupParams = DroneGroup.DefaultParams;

        public TaskState State { get; private set; } = TaskState.None;
        private DroneWeapon weapon;
        /// <summary>
        /// Indexed by color index: a drone of color c uses Materials[c], and the weapon is tinted
        /// with Materials[MarkerColor].color.
        /// </summary>
        private Material[] Materials;
        private Drone[] Drones;
        private float TaskTimer;
        /// <summary>
        /// TaskTimer runs across the whole task from Spawn. StateTimer restarts at zero on every
        /// SetState, so each state measures only its own duration.
        /// </summary>
        private float StateTimer;
        private RandomDistributor randomDistributor = new RandomDistributor(16);
        private List<int> colorIndicesList = new List<int>(16);
        /// <summary>
        /// Color the player must match in the current trial, taken from a drone still in
        /// ActiveDrones.
        /// </summary>
        private int MarkerColor;
        private Drone ShootingDrone;
        private List<AnimatedLaser> Lasers;
        /// <summary>
        /// Working copy of Drones. ReturnDrone and ExplodeDrone remove drones from it without
        /// touching Drones, which EndTask recycles in full.
        /// </summary>
        private List<Drone> ActiveDrones;
        /// <summary>
        /// Trials left: set to DroneCount in Spawn and decremented once per answer in EndTrial.
        /// </summary>
        private int Trials;
        private SpaceshipAudio flyingSound;

        /// <summary>
        /// Consecutive right picks, reset in BeginTask and on any wrong pick, so a streak does not
        /// carry over between runs. Reaching exactly 12 reports a quest event once per streak.
        /// </summary>
        private int numCorrectAnswersInaRow = 0;

        /// <summary>
        /// Parameters are floored to ints, so 4.9 orbs gives 4 drones; the drone speed is floored
        /// as well. At three drones or fewer, ColorsCount is forced to DroneCount: 3 orbs with 2
        /// colors gives 3 colors.
        /// </summary>
        public override void SetupDifficulties(ParamsVector taskParams)
        {
            base.SetupDifficulties(taskParams);
            DroneCount = taskParams.GetAsFloorToInt(KnownParams.LaserDrones.NumOrbs);

            ColorsCount = taskParams.GetAsFloorToInt(KnownParams.LaserDrones.NumColors);
            GroupParams.DroneSpeed = taskParams.GetAsFloorToInt(KnownParams.LaserDrones.OrbsSpeed);
            if (DroneCount <= 3)
                ColorsCount = DroneCount;
        }
        /// <summary>
        /// Disabling the group and drone components stops their Unity updates while paused. Drones
        /// is null before Spawn and after EndTask, hence the check.
        /// </summary>
        public override void Pause()
        {
            base.Pause();
            Group.enabled = false;
            if (Drones != null)
                foreach (var drone in Drones)
                    drone.enabled = false;
        }

        public override void Resume()
        {
            base.Resume();
            Group.enabled = true;
            if (Drones != null)
                foreach (var drone in Drones)
                    drone.enabled = true;
        }

        /// <summary>
        /// The weapon must be a DroneWeapon, or the cast throws. Materials are built once and kept
        /// for later runs. Nothing spawns here: Spawn runs from the opening tutorial step's
        /// Complete event.
        /// </summary>
        public override void BeginTask(EnemyCollection enemies, BaseWeapon weapon)
        {
            base.BeginTask(enemies, weapon);
            this.weapon = (DroneWeapon)weapon;
            if (Materials == null)
                ColorsProvider.AssignColoredMaterials(gameObject, BlankMaterial, out Materials);
            // At least two materials are required, and at least DroneCount - 1; with 6 drones that
            // is 5.
            if (Materials.Length < 2 || Materials.Length < DroneCount - 1)
                throw new Exception("Not enough materials!");
            numCorrectAnswersInaRow = 0;
            TutorialStepStart();
        }
        /// <summary>
        /// Undoes what Spawn and the flights set up, whatever the current state. It unhooks group
        /// events so a later run does not receive them twice, restores the weapon color at once,
        /// unhooks and recycles every drone, and stops all lasers. Setting Complete before the base
        /// call keeps Update from running state handlers or the timer.
        /// </summary>
        public override void EndTask(bool wasTerminated)
        {
            if (Group != null)
            {
                Group.ReturnComplete -= EndTaskNormally;
                Group.FlyingComplete -= SetMarker;
                Group.SpawnComplete -= OnSpawnComplete;
                Group.Reset();
            }
            if (weapon != null)
                weapon.ResetColor(true);
            if (Drones != null)
            {
                foreach (var drone in Drones)
                {
                    drone.Reset();
                    drone.Click -= OnClickDrone;
                    dronesPrefabs.Recycle(drone);
                }
                // Null tells Pause and Resume that no drones are out.
                Drones = null;
            }
            if (Lasers != null)
            {
                foreach (var beam in Lasers)
                    beam.StopShooting();
            }
            SetState(TaskState.Complete);
            Debug.Log("DroneTask Complete");
            base.EndTask(wasTerminated);
        }
        /// <summary>
        /// The flying sound is stopped only if a flight is still running, because SetMarker clears
        /// the reference when a flight ends. The task then ends as terminated.
        /// </summary>
        public override void TerminateTask()
        {
            base.TerminateTask();

            if (flyingSound != null)
                StopAudio(flyingSound);

            EndTask(true);
        }
        /// <summary>
        /// Besides recording the state and restarting StateTimer, this toggles drone highlighting.
        /// Select turns it on; Shoot reports the fire quest event and leaves highlighting as it
        /// was; every other state turns it off.
        /// </summary>
        private void SetState(TaskState state)
        {
            State = state;
            StateTimer = 0;
            switch (State)
            {
                case TaskState.Select:
                    if (ActiveDrones != null)
                        foreach (var drone in ActiveDrones)
                            drone.Highlightable = true;
                    break;
                case TaskState.Shoot:
                    QuestReporter.ReportEvent(QuestEvent.FireLaserDrones);
                    break;
                default:
                    if (ActiveDrones != null)
                        foreach (var drone in ActiveDrones)
                            drone.Highlightable = false;
                    break;
            }
        }

        /// <summary>
        /// Runs the current state's handler, then advances the overall timer. The remaining time is
        /// shown before the increment. With TaskTime 10, a frame at TaskTimer 9.99 shows 0.01 and
        /// then adds deltaTime; reaching 10 calls OnComplete. Its Complete state makes later frames
        /// return early, so OnComplete fires once.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            switch (State)
            {
                case TaskState.None:
                case TaskState.Complete:
                    return;
                case TaskState.Remember:
                    UpdateRemember(); break;
                case TaskState.Select:
                    UpdateSelect(); break;
                case TaskState.Shoot:
                    UpdateShoot(); break;
                case TaskState.Hint:
                    UpdateHint(); break;
            }
            if (IsTaskTimerEnabled)
            {
                UpdateTaskTime(TaskTime - TaskTimer);
                TaskTimer += Time.deltaTime;
                if (TaskTimer >= TaskTime)
                    OnComplete();
            }
        }

        /// <summary>
        /// Once the drones have been shown for RememberTime, this fades them and starts the first
        /// flight. FlyingComplete is hooked only once, because StartFlying leaves Remember straight
        /// away. It stays hooked for the later flights started by EndTrial until EndTask unhooks
        /// it.
        /// </summary>
        private void UpdateRemember()
        {
            StateTimer += Time.deltaTime;

            if (StateTimer >= RememberTime)
            {
                foreach (var drone in ActiveDrones)
                    drone.Fade();

                Group.FlyingComplete += SetMarker;
                StartFlying();
            }
        }

        /// <summary>
        /// Fires one laser from the chosen drone to each enemy. CreateLasers has already grown
        /// Lasers to at least Enemies.Count entries.
        /// </summary>
        private void ActivateLasers()
        {
            ShootingDrone.ShootFX.Play();
            for (int i = 0; i < Enemies.Count; i++)
            {
                Lasers[i].StartShooting(ShootingDrone.transform.position, Enemies[i].Transform.position);
            }
        }

        /// <summary>
        /// After ShootTime, stops the effect and every laser, spare ones included. It then closes
        /// the trial before dealing damage to all enemies and showing the right-answer tutorial
        /// step.
        /// </summary>
        private void UpdateShoot()
        {
            StateTimer += Time.deltaTime;
            if (StateTimer > ShootTime)
            {
                ShootingDrone.ShootFX.Stop();
                foreach (var beam in Lasers)
                    beam.StopShooting();
                EndTrial();
                DealDamage_int();
                TutorialStepRight();
            }
        }

        /// <summary>
        /// After HintTime, hides the hint and moves on; a wrong pick costs a trial but deals no
        /// damage.
        /// </summary>
        private void UpdateHint()
        {
            StateTimer += Time.deltaTime;
            if (StateTimer >= HintTime)
            {
                HideHint();
                EndTrial();
            }
        }

        /// <summary>
        /// Recalls the group, and EndTaskNormally runs when the return finishes. This is reached
        /// when trials run out, when the timer expires, or when SetMarker finds no active drones.
        /// </summary>
        private void OnComplete()
        {
            SetState(TaskState.Complete);
            Group.ReturnComplete += EndTaskNormally;
            Group.Return();
        }

        /// <summary>
        /// Restores the weapon color on the animated path, then either completes the task or starts
        /// another flight. With DroneCount 3, the third answer brings Trials to 0 and completes the
        /// task.
        /// </summary>
        private void EndTrial()
        {
            weapon.ResetColor();
            Trials--;

            if (Trials <= 0)
                OnComplete();
            else
                StartFlying();
        }

        /// <summary>
        /// Each flight opens a new trial for the reporter and plays a movement sound; SetMarker
        /// clears that sound's reference when the flight ends.
        /// </summary>
        private void StartFlying()
        {
            TrialStart();
            SetState(TaskState.Fly);
            Group.StartFlying(Enemies);

            flyingSound = new SpaceshipAudio(EventSource.CogTask, "laser_drones_moves", weapon.Speaker);
            PlayAudio(flyingSound);
        }

        /// <summary>
        /// Resets the timer and trial count and creates drones and lasers. It asks the distributor
        /// to fill colorIndicesList for DroneCount drones and ColorsCount colors, and drone i takes
        /// entry i. Each drone starts at the weapon's appearance point with its color's material.
        /// OnSpawnComplete runs when the group finishes spawning.
        /// </summary>
        private void Spawn()
        {
            SetState(TaskState.Spawn);
            TaskTimer = 0;
            Trials = DroneCount;
            CreateDrones();
            CreateLasers();
            colorIndicesList.Clear();
            randomDistributor.Distribute(DroneCount, ColorsCount, colorIndicesList);

            int ind = 0;
            foreach (var drone in ActiveDrones)
            {
                int color = colorIndicesList[ind++];

                colorIndicesList.Add(color);
                drone.Init(weapon.dronesAppearancePoint.position, color, new Drone.DroneParams()
                {
                    Material = Materials[color],
                    FadeTime = DroneFadeTime,
                    ReturnTime = DroneReturnTime,
                    Weapon = weapon,
                });
            }
            Group.SpawnComplete += OnSpawnComplete;
            Group.Spawn(ActiveDrones, GroupParams, weapon.dronesAppearancePoint);
            weapon.Shoot();
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "laser_drones_appears", weapon.Speaker));
        }

        /// <summary>
        /// Starts the remember phase; a round with seven drones also reports a quest event.
        /// </summary>
        private void OnSpawnComplete()
        {
            SetState(TaskState.Remember);
            if (DroneCount == 7)
            {
                QuestReporter.ReportEvent(QuestEvent.See7Drones);
            }
            TutorialStepSpawn();
        }
        /// <summary>
        /// Each drone gets its Click handler here. EndTask removes it before recycling, so a pooled
        /// drone does not keep a handler from an earlier run.
        /// </summary>
        private void CreateDrones()
        {
            Drones = new Drone[DroneCount];
            for (int i = 0; i < Drones.Length; i++)
            {
                var drone = dronesPrefabs.Spawn<Drone>(0);
                drone.Click += OnClickDrone;
                Drones[i] = drone;
            }
            ActiveDrones = Drones.ToList();
        }
        /// <summary>
        /// The list only grows and earlier lasers are reused, so one more enemy adds just one
        /// laser.
        /// </summary>
        private void CreateLasers()
        {
            if (Lasers == null)
                Lasers = new List<AnimatedLaser>();
            while (Lasers.Count < Enemies.Count)
            {
                var laser = lasersPrefabs.SpawnRandomOne<AnimatedLaser>();
                Lasers.Add(laser);
            }
        }

        /// <summary>
        /// A single damage event covers every enemy, using the weapon's shield, armor and armor
        /// factor values.
        /// </summary>
        private void DealDamage_int()
        {
            var ids = new EnemyId[Enemies.Count];
            for (int i = 0; i < ids.Length; i++)
                ids[i] = Enemies[i].Id;
            var dmg = new DamageEvent(ids, weapon.ShieldDamage, weapon.ArmorDamage, weapon.armorFactor, CogTaskKind.LaserDrones, SpaceBonusKind.Unknown);
            DealDamage(dmg);
        }

        private void UpdateSelect()
        {
            UpdateSelectDebug();
        }

        /// <summary>
        /// Editor-only: the Conditional attribute removes calls to this method in other builds.
        /// Pressing backquote answers correctly with the first drone of the marker color.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void UpdateSelectDebug()
        {
            if (Input.GetKeyDown(KeyCode.BackQuote)) // for testing
            {
                var d = Array.Find(Drones, (Drone dr) => dr.Color == MarkerColor);
                SelectedCorrect(d);
            }
        }

        /// <summary>
        /// Switches to Shoot first so further clicks are ignored, then records a correct trial and
        /// extends the streak.
        /// </summary>
        private void SelectedCorrect(Drone drone)
        {
            SetState(TaskState.Shoot);
            ShootingDrone = drone;
            ActivateLasers();
            TrialFinish(1, 0, null);

            PlayMiaReaction(new SpaceshipMiaReactions(EventSource.CogTask, "RightAnswer"));
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "laser_drones_fires", weapon.Speaker));

            ++numCorrectAnswersInaRow;
            
            if(numCorrectAnswersInaRow == 12)
            {
                QuestReporter.ReportEvent(QuestEvent.LaserDrones12MatchesSeq);
            }

            weapon.analyticsFireEvent.Report();
        }

        /// <summary>
        /// Clicks count only in Select. The state change in either branch makes further clicks
        /// ignored until the next Select. The selection effect is hidden after either answer.
        /// </summary>
        private void OnClickDrone(object sender, EventArgs e)
        {
            if (State != TaskState.Select)
                return;
            var drone = (Drone)sender;
            if (drone.Color == MarkerColor)
                SelectedCorrect(drone);
            else
            {
                SetState(TaskState.Hint);
                numCorrectAnswersInaRow = 0;
                ShowHint();
                TrialFinish(0, 1, null);

                PlayMiaReaction(new SpaceshipMiaReactions(EventSource.CogTask, "WrongAnswer"));
                PlayAudio(new SpaceshipAudio(EventSource.CogTask, "laser_drones_wrong_answer", weapon.Speaker));
                weapon.AnimateWrong();
                TutorialStepWrong();
            }
            HideSelection();
        }

        /// <summary>
        /// Runs when a flight ends. The marker color comes from a random active drone, so at least
        /// one drone matches it. Random.Range excludes its upper bound, so with 3 drones it picks
        /// index 0, 1 or 2.
        /// </summary>
        private void SetMarker()
        {
            flyingSound = null;

            if (ActiveDrones.Count == 0)
            {
                OnComplete();
                return;
            }
            SetState(TaskState.Select);
            MarkerColor = ActiveDrones[UnityEngine.Random.Range(0, ActiveDrones.Count)].Color;
            weapon.SetColor(Materials[MarkerColor].color);
            TrialWaitAnswer();
            ShowSelection();
            TutorialStepWeapon();
        }
        /// <summary>
        /// The hint is shown on every active drone, not only on matching ones.
        /// </summary>
        private void ShowHint()
        {
            foreach (var drone in ActiveDrones)
                drone.ShowHint();
        }
        private void HideHint()
        {
            foreach (var drone in ActiveDrones)
                drone.HideHint();
        }
        private void ShowSelection()
        {
            foreach (var drone in ActiveDrones)
                drone.SelectFX.Play();
        }
        private void HideSelection()
        {
            foreach (var drone in ActiveDrones)
                drone.SelectFX.Stop();
        }

        /// <summary>
        /// Takes a drone out of play: it stops being a marker candidate and leaves the group before
        /// drone.Return is called.
        /// </summary>
        private void ReturnDrone(Drone drone)
        {
            ActiveDrones.Remove(drone);
            Group.RemoveFromGroup(drone);
            drone.Return();
        }

        private void ExplodeDrone(Drone drone)
        {
            ActiveDrones.Remove(drone);
            Group.RemoveFromGroup(drone);
            drone.Explode();
        }

        /// <summary>
        /// Counts the items equal to target using Equals; an empty list gives 0.
        /// </summary>
        private int CountSame<T>(T target, List<T> array)
        {
            int count = 0;
            foreach (var item in array)
                if (item.Equals(target))
                    count++;
            return count;
        }

        /// <summary>
        /// Opening step: it disables all input when it starts, and its completion spawns the
        /// drones.
        /// </summary>
        private void TutorialStepStart()
        {
            TutorialMarker WeaponButton = new TutorialMarker(WeaponButtonHightlight);
            var step = new SpaceshipTutorial(EventSource.CogTask, "Laser_003_ChooseWeapon", WeaponButton);
            step.Start += () =>
            {
                TutorialStarted();
                InputController.Instance.DisableAllInput();
            };
            step.Complete += Spawn;
            ShowTutorial(step);
        }

        /// <summary>
        /// Highlights every active drone. The marker sits at the first drone's position with x set
        /// to 0, so it is centered horizontally, at 0.2 scale.
        /// </summary>
        private void TutorialStepSpawn()
        {
            TutorialHighlight[] drones = new TutorialHighlight[ActiveDrones.Count];
            for (int i = 0; i < ActiveDrones.Count; i++)
            {
                drones[i] = ActiveDrones[i].Hightlight;
            }
            Vector3 pos = ActiveDrones[0].transform.position;
            pos.x = 0;
            TutorialMarker marker = new TutorialMarker(drones, pos,
                Vector3.one*0.2f);
            ShowTutorial(new SpaceshipTutorial(EventSource.CogTask, "Laser_004_AboutTask", marker));
        }

        /// <summary>
        /// Points at the weapon's cannon; completing this step leads to the select step.
        /// </summary>
        private void TutorialStepWeapon()
        {
            TutorialMarker marker = new TutorialMarker(weapon.droneCannonHighlight);
            var step = new SpaceshipTutorial(EventSource.CogTask, "Laser004_2AboutTask", marker);
            step.Complete += TutorialStepSelect;
            ShowTutorial(step);
        }

        /// <summary>
        /// The loop finds a drone because SetMarker took MarkerColor from ActiveDrones. While the
        /// step waits, the input filters are replaced with filters naming only this drone, for
        /// cursor out, cursor over and a triggering click.
        /// </summary>
        private void TutorialStepSelect()
        {
            Drone drone = null;
            for (int i = 0; i < ActiveDrones.Count; i++)
                if (ActiveDrones[i].Color == MarkerColor)
                {
                    drone = ActiveDrones[i];
                    break;
                }
            TutorialMarker marker = new TutorialMarker(drone.Hightlight);
            var step = new SpaceshipTutorial(EventSource.CogTask, "Laser004_3AboutTask", marker, drone.hintContainer);
            step.Waiting += () =>
            {
                InputController.Instance.ClearFilters();
                var filter = new InputFilter { Listener = drone, Type = InputType.CursorOut };
                InputController.Instance.AddFilter(filter);
                filter = new InputFilter { Listener = drone, Type = InputType.CursorOver };
                InputController.Instance.AddFilter(filter);
                filter = new InputFilter { Listener = drone, Type = InputType.CursorClick, IsTrigger = true };
                InputController.Instance.AddFilter(filter);
            };

            ShowTutorial(step);
        }

        private void TutorialStepWrong()
        {
            ShowTutorial(new SpaceshipTutorial(EventSource.CogTask, "Laser_005_WrongAnswer"));
        }
        /// <summary>
        /// Input is disabled as this step starts, and the final step follows it.
        /// </summary>
        private void TutorialStepRight()
        {
            var step = new SpaceshipTutorial(EventSource.CogTask, "Laser_006_RightAnswer");
            step.Start += InputController.Instance.DisableAllInput;
            step.Complete += TutorialStepFinal;
            ShowTutorial(step);
        }

        /// <summary>
        /// The handler that clears input filters is attached when this step starts, so the filters
        /// are cleared once it completes.
        /// </summary>
        private void TutorialStepFinal()
        {
            TutorialMarker marker = new TutorialMarker(WeaponSelectorHightlight, Vector3.one * 0.2f);
            var step = new SpaceshipTutorial(EventSource.CogTask, "Laser007_2BackButton", marker);
            step.Start += () =>
            {
                step.Complete += InputController.Instance.ClearFilters;
            };
            ShowTutorial(step);
        }

        public override CogTaskKind GetKind()
        {
            return CogTaskKind.LaserDrones;
        }
    }
}
