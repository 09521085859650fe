/*
 * A Unity memory task shows a row of stimuli, each a monster prefab index in a coloured box, with
 * a fixed number of identical pairs. A timed state machine in Update then pops the stimuli out,
 * pushes them back in and marks two of them with beams, and the player answers Equals or
 * NotEquals. A right answer fires the weapon, which deals damage through a registered delegate.
 * Afterwards some stimuli may be reinitialised and shown again, with recently solved ones changed
 * first. A wrong answer adds a penalty and replays the whole row as a hint. SetState zeroes
 * StateTimer for each phase, and the task ends when numMoves reaches NumMovesInSession or
 * TaskTimer reaches TaskTime.
 */
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Metagames.Spaceship.Quests;
using Galtenor.Primitives;
using Galtenor.Tools;
using Galtenor.Tutorial;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.PewPew
/*
 * PEW PEW
 * */
{
    /// <summary>
    /// Base-class calls (BeginTask, TrialStart, TrialFinish, DealDamage, EndTaskNormally) frame
    /// each question, while this class owns the per-frame state machine and the stimulus layout.
    /// </summary>
    public class PewPewTask : BaseSpaceshipTask {
        /// <summary>
        /// Smallest stimulus count covered by c_PairsPerNumStimulis; that table's index 0
        /// corresponds to four stimuli.
        /// </summary>
        const int c_BaseNumStimuli = 4;
        [Header("Timings")]
        public float TaskTime = 10.0f;
        /// <summary>
        /// Phase durations in seconds; each animating phase passes StateTimer / duration as
        /// progress, which can slightly exceed 1 on the frame that ends the phase.
        /// </summary>
        public float PopoutTime = 1.0f;
        public float PushinTime = 1.0f;
        public float RememberTime = 2.0f;
        public float ChangePopoutTime = 0.5f;
        public float ChangePushinTime = 0.5f;
        public float ChangeRememberTime = 1.0f;
        public float HintTime = 1.0f;
        public float ShootPrepareTime = 0.5f;
        public float ShootCooldownTime = 0.25f;
        [Range(0.0f, 1.0f)]
        public float PopoutOldBlowTimeFactor = 0.8f;
        public float WrongShootPenaltyTime = 1.0f;
        public float DisappearTime = 1.0f;
        [Header("Difficulties")]
        public int NumMovesInSession = 7;
        /// <summary>
        /// Overwritten by SetupDifficulties; Spawn grows or shrinks Stimuli to exactly this count
        /// and it also selects the number of identical pairs.
        /// </summary>
        public int StimuliCount = 4;
        /// <summary>
        /// Colours are drawn from [0, ColorsCount) and used to index StimuliMaterials, so every
        /// colour needs a material there.
        /// </summary>
        public int ColorsCount = 3;
        /// <summary>
        /// Stimuli reinitialised per change round, capped at StimuliCount - 1 in ChangeStimuli.
        /// </summary>
        public int ChangeCount = 1;
        /// <summary>
        /// Compared with Random.value using &lt;=, so 1 changes stimuli after every shot and 0
        /// almost never does.
        /// </summary>
        public float ChangeChance = 0.5f;
        [Header("References")]
        public PewPewButtons  Buttons;
        public AnimatedBeam[] beams;
        [Header("Prefabs")]
        public Transform       StimuliContainer;
        public PrefabsPool boxesPool;
        public PrefabsPool monstersPool;
        public PrefabsPool particlesPool;
        public Material        BlankMaterial;


        [Header("Visualisation")]
        public float circleRadius = 4.0f;
        public float fullAngle = 20;
        public int maxStimuli = 9;

        [Header("Tutorial")]
        public TutorialHighlight EqualsHightlight;
        public TutorialHighlight NotEqualsHightlight;
        public TutorialHintContainer equalsHintContainer, notEqualsHintContainer;

        [Header("Extras")]
        public bool debug;
        /// <summary>
        /// Only the stimulus count, change count and change chance come from the parameter vector;
        /// ColorsCount and NumMovesInSession keep their inspector values.
        /// </summary>
        public override void SetupDifficulties(Galtenor.Engine.CogTasks.ParamsVector taskParams)
        {
            base.SetupDifficulties(taskParams);
            StimuliCount = taskParams.GetAsFloorToInt(KnownParams.PewPew.NumStimuli);
            ChangeCount = taskParams.GetAsFloorToInt(KnownParams.PewPew.NumStimuliChanges);
            ChangeChance = taskParams.GetAsFloat(KnownParams.PewPew.ChangeChance);
        }

        /// <summary>
        /// Set by BeginTask from the base weapon argument and used for audio, beams and shooting.
        /// </summary>
        private PewPewWeapon weapon;
        private float TaskTimer;
        /// <summary>
        /// Time spent in the current state; SetState sets it back to zero.
        /// </summary>
        private float StateTimer;
        /// <summary>
        /// Counts answers in this session; reset in BeginTask and incremented on each click
        /// accepted in Select.
        /// </summary>
        private int numMoves;
        /// <summary>
        /// Set once the particle burst of UpdateChangePopOutOld has played.
        /// </summary>
        private bool popoutOldBlown;
        /// <summary>
        /// Slot indexes into Stimuli that the current change round reinitialised; the Change*
        /// phases animate only these.
        /// </summary>
        private readonly List<int> ChangedIndexes = new List<int>(16);
        /// <summary>
        /// Identical pairs per stimulus count starting at four: 4 and 5 give 1, 6 to 8 give 2, 9
        /// gives 3.
        /// </summary>
        private readonly static int[] c_PairsPerNumStimulis = { 1, 1, 2, 2, 2, 3 };
        /// <summary>
        /// Slots in display order; during ChangeStimuli one slot is briefly null, so the helpers it
        /// calls skip nulls.
        /// </summary>
        private FastList<PewPewStimulus> Stimuli;
        /// <summary>
        /// The two stimuli being compared in the current question, set by SetMarker.
        /// </summary>
        private PewPewStimulus[] MarkedStimuli;
        private TaskState State = TaskState.None;
        private Material[] StimuliMaterials;
        /// <summary>
        /// Label passed to TrialFinish, set by CalcLure before each answer is judged.
        /// </summary>
        private string lastLure = null;
        /// <summary>
        /// Kept so TerminateTask can stop the change sound; SetMarker clears it once the change has
        /// finished.
        /// </summary>
        private SpaceshipAudio changeSound;
        /// <summary>
        /// Set through OnShipSelected; while undefined, shots go to the first enemy.
        /// </summary>
        private EnemyId selectedShipId = EnemyId.Undefined;
        /// <summary>
        /// Scratch list reused by SetMarker to collect candidate index pairs.
        /// </summary>
        private readonly List<Pair<int>> pairedList = new List<Pair<int>>(10);
        /// <summary>
        /// Slot indexes of the previous question, used by SetMarker to avoid showing the same slots
        /// twice in a row; (-1, -1) means none.
        /// </summary>
        private Pair<int> lastShownPair = new Pair<int>(-1, -1);
        /// <summary>
        /// Hides the buttons and empties the solved history before the first BeginTask.
        /// </summary>
        void Start()
        {
            solvedStack.Clear();
            Buttons.SetActive(false);
        }

        /// <summary>
        /// Resets per-session state and then calls Spawn, which starts the PopOut phase; the
        /// explicit cast throws InvalidCastException if the weapon is not a PewPewWeapon.
        /// </summary>
        public override void BeginTask(EnemyCollection enemies, BaseWeapon weapon)
        {
            base.BeginTask(enemies, weapon);
            {   // weapon registration
                this.weapon = (PewPewWeapon)weapon;
                this.weapon.SetDealDamageDelegate(DealDamageToEnemy);
            }
            // Materials are created once and reused by later sessions.
            if (StimuliMaterials == null)
            {
                ColorsProvider.AssignColoredMaterials(gameObject, BlankMaterial, out StimuliMaterials);
            }
            Buttons.RegisterHandlers(OnClickEquals, OnClickNotEquals);
            Buttons.SetActive(true);
            numMoves = 0;
            lastShownPair = new Pair<int>(-1, -1);
            lastLure = null;
            solvedStack.Clear();
            ChangedIndexes.Clear();
            Spawn();
        }
        /// <summary>
        /// Returns both the monster and the box to their pools, then resets the stimulus.
        /// </summary>
        private void RecycleStimuli(PewPewStimulus sti)
        {
            if (sti.Monster != null)
            {
                monstersPool.Recycle(sti.Monster);
            }
            boxesPool.Recycle(sti);
            sti.Reset();
        }
        /// <summary>
        /// Returns only the monster; the box stays in Stimuli so the next Spawn can reuse it.
        /// </summary>
        private void RecycleMonster(PewPewStimulus sti)
        {
            monstersPool.Recycle(sti.Monster);
            sti.Reset();
        }
        /// <summary>
        /// Keeps the boxes in Stimuli (only the monsters go back to the pool), so the next session
        /// reuses the same list.
        /// </summary>
        public override void EndTask(bool wasTerminated)
        {
            foreach (var sti in Stimuli)
            {
                if (sti != null)
                {
                    RecycleMonster(sti);
                }
            }
            Buttons.UnregisterHandlers();
            Buttons.SetActive(false);
            HideMarkers();
            SetState(TaskState.Complete);
            base.EndTask(wasTerminated);
        }
        /// <summary>
        /// Unlike EndTask, this recycles boxes as well and drops the list, so the next Spawn
        /// allocates a new FastList.
        /// </summary>
        public override void TerminateTask()
        {
            if(changeSound != null)
            {
                StopAudio(changeSound);
            }
            foreach (var sti in Stimuli)
            {
                if (sti != null)
                {
                    RecycleStimuli(sti);
                }
            }
            Stimuli.Clear();
            Stimuli = null;
            Buttons.UnregisterHandlers();
            Buttons.SetActive(false);
            HideMarkers();
            SetState(TaskState.Complete);
            base.TerminateTask();
        }
        public void OnShipSelected(EnemyId id)
        {
            selectedShipId = id;
        }
        /// <summary>
        /// Entering ShootLaser reports one fire event; every state change also zeroes StateTimer so
        /// each timed phase starts from zero.
        /// </summary>
        private void SetState(TaskState state)
        {
            switch (state)
            {
                case TaskState.ShootLaser:

                    QuestReporter.ReportEvent(QuestEvent.FirePewPew, 1, 1);
                    break;
            }
            State = state;
            StateTimer = 0;
        }

        /// <summary>
        /// Slot indexes of correctly answered pairs, pushed by OnSelectRight and popped by
        /// ChangeStimuli so recently solved stimuli are changed first.
        /// </summary>
        private readonly Stack<int> solvedStack = new Stack<int>(16);
        protected override void Update()
        {
            base.Update();
            // None and Complete return before the task-timer block, so the session clock stops
            // once the task ends; Select has no timed work and waits for button callbacks.
            switch (State)
            {
                case TaskState.None:
                case TaskState.Complete:
                    return;
                case TaskState.PopOut:    UpdatePopOut(TaskState.Remember); break;
                case TaskState.Remember:  UpdateRemember(); break;
                case TaskState.PushIn:    UpdatePushIn(); break;
                case TaskState.Select:    UpdateSelect(); break;
                case TaskState.ShootPrepare:  UpdateShootPrepare(); break;
                case TaskState.ShootLaser:    UpdateShootLaser(); break;
                case TaskState.WrongPenalty:  UpdateWrongPenalty(); break;
                case TaskState.PopOutHint:    UpdatePopOut(TaskState.Hint); break;
                case TaskState.Hint:      UpdateHint(); break;
                case TaskState.PushInHint: UpdatePushIn(); break;
                case TaskState.ChangePopOutOld: UpdateChangePopOutOld(); break;
                case TaskState.ChangeCloseCap:  UpdateChangeCloseCap(); break;
                case TaskState.ChangePopOutNew: UpdateChangePopOutNew(); break;
                case TaskState.ChangeRemember:  UpdateChangeRemember(); break;
                case TaskState.ChangePushInNew: UpdateChangePushInNew(); break;
            }
            if (IsTaskTimerEnabled)
            {
                // The remaining time is reported before this frame's delta is added.
                UpdateTaskTime(TaskTime - TaskTimer);
                TaskTimer += Time.deltaTime;
                if (TaskTimer >= TaskTime)
                {
                    OnComplete();
                }
            }
        }
        /// <summary>
        /// Shared by the first reveal (next state Remember) and the hint replay (next state Hint);
        /// the tutorial spawn step is shown at the end of both.
        /// </summary>
        private void UpdatePopOut(TaskState nextState)
        {
            StateTimer += Time.deltaTime;
            var part = StateTimer / PopoutTime;
            foreach (PewPewStimulus sti in Stimuli)
            {
                sti.AnimatePop(part);
            }
            if (StateTimer >= PopoutTime)
            {
                // The quest event fires only when exactly eight stimuli are shown.
                if (StimuliCount == 8)
                {
                    QuestReporter.ReportEvent(QuestEvent.See8Creatures, 1, 1);
                }
                SetState(nextState);
                TutorialStepSpawn();
            }
        }
        /// <summary>
        /// Shared by PushIn and PushInHint; both end in SetMarker, so after a hint a fresh pair is
        /// chosen.
        /// </summary>
        private void UpdatePushIn()
        {
            StateTimer += Time.deltaTime;
            var part = StateTimer / PushinTime;
            foreach (PewPewStimulus sti in Stimuli)
            {
                sti.AnimatePush(part);
            }
            if (StateTimer >= PushinTime)
            {
                SetMarker();
            }
        }
        private void UpdateRemember()
        {
            StateTimer += Time.deltaTime;
            if (StateTimer >= RememberTime)
            {
                SetState(TaskState.PushIn);

                PlayAudio(new SpaceshipAudio(Galtenor.Engine.Events.EventSource.CogTask, "pew_pew_four_littledudes_godown", weapon.Speaker));
            }
        }
        /// <summary>
        /// Once the penalty has elapsed, the task either completes or replays the full row as a
        /// hint.
        /// </summary>
        private void UpdateWrongPenalty()
        {
            StateTimer += Time.deltaTime;
            if (StateTimer > WrongShootPenaltyTime)
            {
                Buttons.SetNormal();
                if (!CheckMovesOut())
                {
                    ShowHint();
                }
            }
        }
        private void MakeShoot()
        {
            SetState(TaskState.ShootPrepare);
            weapon.ShootPrepare();
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "pew_pew_fires", weapon.Speaker));
        }
        /// <summary>
        /// After the wind-up the laser targets the selected ship, or Enemies[0] if none was picked.
        /// </summary>
        private void UpdateShootPrepare()
        {
            StateTimer += Time.deltaTime;
            if (StateTimer >= ShootPrepareTime)
            {
                SetState(TaskState.ShootLaser);
                EnemyDesc enemy;
                if (selectedShipId.IsUndefined)
                {
                    enemy = Enemies[0];
                }
                else
                {
                    enemy = Enemies[selectedShipId];
                }

                weapon.ActivateWeapon(enemy);
            }
        }
        /// <summary>
        /// Laser progress is StateTimer / ShootCooldownTime. After the cooldown the task either
        /// completes, changes stimuli (with probability ChangeChance) or asks the next question
        /// directly.
        /// </summary>
        private void UpdateShootLaser()
        {
            StateTimer += Time.deltaTime;
            weapon.UpdateWeapon(StateTimer / ShootCooldownTime);
            if (StateTimer >= ShootCooldownTime)
            {
                weapon.DisactivateWeapon();
                if (!CheckMovesOut())
                {
                    if (UnityEngine.Random.value <= ChangeChance)
                    {
                        ChangeStimuli();
                        changeSound = new SpaceshipAudio(EventSource.CogTask, "pew_pew_changing_stimulus", weapon.Speaker);
                        PlayAudio(changeSound);
                    }
                    else
                    {
                        SetMarker();
                    }
                }
                // Runs after every shot, including the one that ends the session.
                TutorialStepFinal();

            }
        }
        private void UpdateHint()
        {
            StateTimer += Time.deltaTime;
            if (StateTimer >= HintTime)
            {
                SetState(TaskState.PushInHint);

                PlayAudio(new SpaceshipAudio(EventSource.CogTask, "pew_pew_four_littledudes_godown", weapon.Speaker));
            }
        }
        /// <summary>
        /// Pops only the changed stimuli; at PopoutOldBlowTimeFactor of the phase a particle is
        /// spawned once at each of them. At the end each one gets a monster matching its current
        /// Index and Color, its old monster is recycled and its cap starts closed.
        /// </summary>
        private void UpdateChangePopOutOld()
        {
            StateTimer += Time.deltaTime;
            float part = StateTimer / ChangePopoutTime;
            bool blow = false;
            if (!popoutOldBlown)
            {
                if (StateTimer >= ChangePopoutTime * PopoutOldBlowTimeFactor)
                {
                    popoutOldBlown = true;
                    blow = true;
                }
            }
            foreach (var i in ChangedIndexes)
            {
                PewPewStimulus sti = Stimuli[i];
                sti.AnimatePop(part);
                if (blow)
                {
                    var particle = particlesPool.Spawn<ParticleSystem>(0);
                    particle.transform.position = sti.transform.position;
                    particle.Play();
                }

            }
            if (StateTimer >= ChangePopoutTime)
            {
                foreach (var i in ChangedIndexes)
                {
                    PewPewStimulus sti = Stimuli[i];
                    Transform old = sti.Monster;
                    Transform next = monstersPool.Spawn(sti.Index);
                    sti.Init(sti.Index, sti.Color, StimuliMaterials[sti.Color], next, debug);
                    sti.SetPopped(false);
                    sti.AnimateCapClose(0.0f);
                    monstersPool.Recycle(old);
                }
                SetState(TaskState.ChangeCloseCap);
            }
        }
        /// <summary>
        /// Particles are returned to their pool only once the caps have closed.
        /// </summary>
        private void UpdateChangeCloseCap()
        {
            StateTimer += Time.deltaTime;
            float part = StateTimer / ChangePushinTime;
            foreach (var i in ChangedIndexes)
            {
                Stimuli[i].AnimateCapClose(part);
            }
            if (StateTimer >= ChangePushinTime)
            {
                foreach (var i in ChangedIndexes)
                {
                    PewPewStimulus sti = Stimuli[i];
                    sti.SetVisibility(true);
                    sti.SetPopped(false);
                }
                SetState(TaskState.ChangePopOutNew);
                particlesPool.RecycleAll();

            }
        }
        /// <summary>
        /// The new contents of changed slots are then shown for ChangeRememberTime and pushed back
        /// in by UpdateChangePushInNew, which ends in SetMarker.
        /// </summary>
        private void UpdateChangePopOutNew()
        {
            StateTimer += Time.deltaTime;
            float part = StateTimer / ChangePopoutTime;
            foreach (var i in ChangedIndexes)
            {
                PewPewStimulus sti = Stimuli[i];
                sti.AnimatePop(part);
            }
            if (StateTimer >= ChangePopoutTime)
            {
                SetState(TaskState.ChangeRemember);
            }
        }
        private void UpdateChangePushInNew()
        {
            StateTimer += Time.deltaTime;
            float part = StateTimer / ChangePushinTime;
            foreach (var i in ChangedIndexes)
            {
                PewPewStimulus sti = Stimuli[i];
                sti.AnimatePush(part);
            }
            if (StateTimer >= ChangePushinTime)
            {
                SetMarker();
            }
        }
        private void UpdateChangeRemember()
        {
            StateTimer += Time.deltaTime;
            if (StateTimer >= ChangeRememberTime)
            {
                SetState(TaskState.ChangePushInNew);
            }
        }
        /// <summary>
        /// XOR marks a trial as a lure when exactly one feature matches. For example, the same
        /// colour with a different monster gives true ^ false, so "lure"; both matching or both
        /// differing gives null.
        /// </summary>
        private void CalcLure()
        {
            var lure = (MarkedStimuli[0].Color == MarkedStimuli[1].Color) 
                ^ (MarkedStimuli[0].Index == MarkedStimuli[1].Index)
                ;
            lastLure = lure ? "lure" : null;
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method outside the editor; the
        /// back-quote key submits the correct answer.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void UpdateSelectDebug()
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.BackQuote))
            {
                if (IsMarkedEquals)
                {
                    OnClickEquals();
                }
                else
                {
                    OnClickNotEquals();
                }
            }
        }
        private void UpdateSelect()
        {
        }
        /// <summary>
        /// Clicks outside Select, such as during animations or the penalty, are ignored. Every
        /// accepted click counts as a move, right or wrong.
        /// </summary>
        private void OnClickEquals()
        {
            if(State != TaskState.Select) { return; }
            numMoves++;
            HideMarkers();
            CalcLure();
            if (IsMarkedEquals)
            {
                OnSelectRight();
            }
            else
            {
                OnSelectWrong(true);

            }
        }
        private void OnClickNotEquals()
        {
            if (State != TaskState.Select) { return; }
            numMoves++;
            HideMarkers();
            CalcLure();
            if (IsMarkedEquals)
            {
                OnSelectWrong(false);
            }
            else
            {
                OnSelectRight();
            }
        }
        /// <summary>
        /// Both slot indexes are pushed in random order, so ChangeStimuli pops either one first
        /// with even odds.
        /// </summary>
        private void OnSelectRight()
        {
            MakeShoot();
            TrialFinish(1, 0, lastLure);
            int itemIndex1 = Stimuli.IndexOf(MarkedStimuli[0]);
            int itemIndex2 = Stimuli.IndexOf(MarkedStimuli[1]);
            bool useFirstAsStart = UnityEngine.Random.value < 0.5f ? true : false;
            solvedStack.Push(useFirstAsStart ? itemIndex1 : itemIndex2);
            solvedStack.Push(useFirstAsStart ? itemIndex2 : itemIndex1);

            this.PlayMiaReaction(new SpaceshipMiaReactions(EventSource.CogTask, "RightAnswer"));
        }
        private void DealDamage_int()
        {
            DamageEvent damage = new DamageEvent(null, weapon.ShieldDamage, weapon.ArmorDamage, weapon.armorFactor, CogTaskKind.PewPew, SpaceBonusKind.Unknown);
            base.DealDamage(damage);
        }
        /// <summary>
        /// Registered with the weapon in BeginTask; the damage event targets only the given enemy.
        /// </summary>
        private void DealDamageToEnemy(EnemyId enemyId)
        {
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "pew_pew_hit", weapon.Speaker));
            DamageEvent damage = new DamageEvent(new EnemyId[]{enemyId}, weapon.ShieldDamage, weapon.ArmorDamage, weapon.armorFactor, CogTaskKind.PewPew, SpaceBonusKind.Unknown);
            base.DealDamage(damage);
        }
        /// <summary>
        /// The flag chooses which button is shown as the mistake; the penalty phase is followed by
        /// a hint or by completion.
        /// </summary>
        private void OnSelectWrong(bool equals)
        {
            StateTimer = 0;
            Buttons.SetMistake(equals? 
                PewPewButtons.ButtonKind.Equals
                :
                PewPewButtons.ButtonKind.NotEquals);
            TrialFinish(0, 1, lastLure);
            SetState(TaskState.WrongPenalty);
            weapon.AnimateWrong();
            this.PlayMiaReaction(new SpaceshipMiaReactions(EventSource.CogTask, "WrongAnswer"));
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "pew_pew_wrong_answer", weapon.Speaker));
            TutorialStepWrong();

        }
        /// <summary>
        /// Places sti in the random-th empty slot: with numLeft 3 and a draw of 2, it skips the
        /// first null slot and fills the second.
        /// </summary>
        private void PutToListAtRandomPosition(PewPewStimulus sti, ref int numLeft)
        {
            int random = UnityEngine.Random.Range(0, numLeft) + 1;
            for (int i = 0; i < Stimuli.Count; i++)
            {
                if (Stimuli[i] != null)
                {
                    continue;
                }
                random--;
                if (random <= 0)
                {
                    Stimuli[i] = sti;
                    --numLeft;
                    break;
                }
            }
        }
        /// <summary>
        /// The count is clamped to 4..9 before lookup: 12 stimuli clamp to 9 and give 3 pairs, and
        /// 3 stimuli clamp to 4 and give 1 pair.
        /// </summary>
        private int GetNumPairsOfIdenticalStimuli()
        {
            int limitedNumStimuli = UnityEngine.Mathf.Clamp(StimuliCount, c_BaseNumStimuli, c_BaseNumStimuli + c_PairsPerNumStimulis.Length - 1);
            return c_PairsPerNumStimulis[limitedNumStimuli - c_BaseNumStimuli];
        }
        /// <summary>
        /// Chooses randomly among slots whose stimulus is not yet initialised.
        /// </summary>
        private PewPewStimulus PickNotInitedStimulus()
        {
            return RandomPicker<PewPewStimulus>.PickRandomElement(Stimuli,
                (sti2) => { return !sti2.IsInited; }
            );
        }
        /// <summary>
        /// Resizes Stimuli to StimuliCount, initialises numPairs identical pairs in random slots,
        /// fills the remaining slots at random and then lays the row out on an arc.
        /// </summary>
        private void Spawn()
        {
            SetState(TaskState.PopOut);
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "pew_pew_four_littledudes_popup", weapon.Speaker));
            TaskTimer = 0;
            int numPairs = GetNumPairsOfIdenticalStimuli();

            if(Stimuli == null)
            {
                Stimuli = new FastList<PewPewStimulus>(StimuliCount);
            }
            while (Stimuli.Count < StimuliCount)
            {
                var boxed = boxesPool.Spawn<PewPewStimulus>(0);
                Stimuli.Add(boxed);
            }

            while (Stimuli.Count > StimuliCount)
            {
                int index = Stimuli.Count - 1;
                var stimul = Stimuli[index];
                RecycleStimuli(stimul);
                Stimuli.RemoveAt(index);
            }
            int numLeft = StimuliCount;

            // allSameDetection stays true while every stimulus so far shares one index and one
            // colour; the last free slot is then forced to differ so the row is not all identical.
            int allSameIndex = -1;
            int allSameColor = -1;
            bool allSameDetection = true;


            for (int i = 0; i < numPairs; ++i)
            {
                CreateStimulusPair(out PewPewStimulus first, out PewPewStimulus second);
                numLeft -= 2;


                if (allSameIndex < 0)
                {
                    allSameIndex = first.Index;
                    allSameColor = first.Color;
                }
                else if (allSameDetection)
                {
                    if (allSameIndex != first.Index || allSameColor != first.Color)
                    {
                        allSameDetection = false;
                    }
                }

            }
            while (numLeft > 0)
            {
                PewPewStimulus stimulus = PickNotInitedStimulus();
                // Only the final single slot is forced; earlier random fills may still repeat the
                // shared look.
                if(numLeft == 1 && allSameDetection)
                {
                    CreateStimulusExcept(stimulus, allSameIndex, allSameColor);
                    UnityEngine.Debug.LogWarning("CreateStimulusExcept()");
                }
                else
                {
                    CreateStimulusRandom(stimulus);
                }
                --numLeft;
                if (allSameDetection)
                {
                    if (allSameIndex != stimulus.Index || allSameColor != stimulus.Color)
                    {
                        allSameDetection = false;
                    }
                }
            }
            // Positions are assigned by slot order only after all slots are initialised.
            for (int i = 0; i < Stimuli.Count; i++)
            {
                PewPewStimulus stimulus = Stimuli[i];
                SetStimuliPosition(stimulus, i);
                stimulus.SetPopped(false);
            }
            TutorialStepStart();
        }
        /// <summary>
        /// Places slots on an arc centred at -90 degrees. With 4 stimuli and a 2.5 degree step, the
        /// first angle is -93.75 and the last is -86.25. At -90 the offset is (0, 0, r), so
        /// subtracting circleRadius puts the middle of the row at the local origin, and forward
        /// points away from the circle centre at (0, 0, -r).
        /// </summary>
        private void SetStimuliPosition(PewPewStimulus sti, int i)
        {
            float step = fullAngle / (maxStimuli - 1);
            float firstAngle = -90 - step * (Stimuli.Count - 1) / 2;
            float angle = (Mathf.Deg2Rad) * (firstAngle + step * i);
            float x = Mathf.Cos(angle) * circleRadius;
            float z = -Mathf.Sin(angle) * circleRadius;
            Transform stimulusTransform = sti.transform;
            stimulusTransform.localPosition = new Vector3(x, 0, z - circleRadius);
            Vector3 forward = new Vector3(x, 0, z);
            stimulusTransform.forward = forward;
        }
        private void TranslateStimuli(Vector3 translation)
        {
            foreach (var stimul in Stimuli)
            {
                stimul.transform.Translate(translation);
            }
        }
        /// <summary>
        /// The candidate must differ from the shared look in both monster index and colour, not
        /// just one.
        /// </summary>
        private void CreateStimulusExcept(PewPewStimulus stimulus, int oneIndex, int oneColor)
        {
            Pair<int> pair = RandomIndexPairPicker.PickRandomPair(monstersPool.PrefabsCount, ColorsCount,
                (p) => { return p.First != oneIndex && p.Second != oneColor; }
            );
            Transform monstre = monstersPool.Spawn(pair.First);
            stimulus.Init(pair.First, pair.Second, StimuliMaterials[pair.Second], monstre, debug);
        }
        /// <summary>
        /// Monster and colour are drawn independently, so a random fill can form an extra identical
        /// pair by chance.
        /// </summary>
        private void CreateStimulusRandom(PewPewStimulus stimulus)
        {
            int index;
            Transform monstre = monstersPool.SpawnRandomOne(out index);
            int color = UnityEngine.Random.Range(0, ColorsCount);
            stimulus.Init(index, color, StimuliMaterials[color], monstre, debug);
        }

        /// <summary>
        /// Picks values differing from this stimulus's own previous index and colour, and treats a
        /// negative component as failure. Reinit changes only the values; the monster is swapped
        /// afterwards by ChangeStimuli.
        /// </summary>
        private PewPewStimulus ReinitStimulusWithNotEquals(PewPewStimulus sti)
        {
            Pair<int> pair = RandomIndexPairPicker.PickRandomPair(monstersPool.PrefabsCount, ColorsCount,
                (p) => { return p.First != sti.Index && p.Second != sti.Color; }
            );
            if (pair.First < 0 || pair.Second < 0)
            {
                throw new Exception("ReinitStimulusWithNotEquals() failed");
            }
            sti.Reinit(pair.First, pair.Second);
            return sti;
        }
        /// <summary>
        /// The second stimulus spawns the same prefab index with the same colour, making the two
        /// identical.
        /// </summary>
        private void CreateStimulusPair(out PewPewStimulus s1, out PewPewStimulus s2)
        {
            int index;
            int color = UnityEngine.Random.Range(0, ColorsCount);
            s1 = PickNotInitedStimulus();
            var firstMonster = monstersPool.SpawnRandomOne(out index);
            s1.Init(index, color, StimuliMaterials[color], firstMonster, debug);
            s2 = PickNotInitedStimulus();
            var secondMonster = monstersPool.Spawn(index);
            s2.Init(index, color, StimuliMaterials[color], secondMonster, debug);
        }
        /// <summary>
        /// Null slots and sti itself (by reference) are skipped.
        /// </summary>
        private bool IsStimulPaired(PewPewStimulus sti)
        {
            foreach (PewPewStimulus other in Stimuli)
            {
                if (other == null) { continue; }
                if (!ReferenceEquals(other, sti) && StimuliEquals(other, sti))
                {
                    return true;
                }
            }
            return false;
        }
        private bool StimuliEquals(PewPewStimulus s1, PewPewStimulus s2)
        {
            return s1.Color == s2.Color && s1.Index == s2.Index;
        }
        /// <summary>
        /// Counts equal slot pairs i &lt; j that avoid the given slot, so three identical stimuli
        /// count as three pairs. With slots A A B B and slot 0 excluded, only (2, 3) counts, giving
        /// 1.
        /// </summary>
        private int NumPairedExcept(int index)
        {
            int num = 0;
            for (int i = 0; i < Stimuli.Count - 1; i++)
            {
                for (int j = i + 1; j < Stimuli.Count; j++)
                {
                    if (i != index 
                        && j != index 
                        && Stimuli[i] != null 
                        && Stimuli[j] != null
                        && StimuliEquals(Stimuli[i], Stimuli[j]))
                    {
                        num++;
                    }
                }
            }
            return num;
        }
        /// <summary>
        /// Each change takes a solved slot from the stack, skipping ones already changed, or else a
        /// random unchanged slot. If the other slots hold fewer pairs than the target, the slot
        /// copies an unpaired stimulus to restore the pair count; otherwise it takes values unlike
        /// its own. Example with 4 stimuli and a target of 1: changing a member of the pair gives 0
        /// &lt; 1, so it copies another stimulus.
        /// </summary>
        private void ChangeStimuli()
        {
            int numPairs = GetNumPairsOfIdenticalStimuli();

            ChangedIndexes.Clear();
            int resultChangeCount = UnityEngine.Mathf.Min(ChangeCount, StimuliCount - 1);
            for (int i = 0; i < resultChangeCount; ++i)
            {
                int index = -1;
                while(solvedStack.Count > 0)
                {
                    int solvedIndex = solvedStack.Pop();
                    if(!ChangedIndexes.Contains(solvedIndex))
                    {
                        index = solvedIndex;
                        break;
                    }
                    
                }
                if(index < 0)
                {
                    index = RandomIndexPicker.PickRandomIndex(Stimuli.Count,
                        (i2) => { return !ChangedIndexes.Contains(i2); }
                    );
                }
                if (index < 0)
                {
                    UnityEngine.Debug.LogError("ChangeStimuli() : index < 0, nothing to change");
                    break;
                }
                // A changed slot may appear in the next question again.
                if (index == lastShownPair.First || index == lastShownPair.Second)
                {
                    lastShownPair = new Pair<int>(-1, -1);
                }
                int numPaired = NumPairedExcept(index);
                PewPewStimulus sti = Stimuli[index];
                if (numPaired < numPairs)
                {
                    // Vacating the slot keeps the picker and IsStimulPaired from counting the
                    // stimulus being changed.
                    Stimuli[index] = null;
                    var otherSti = RandomPicker<PewPewStimulus>.PickRandomElement(Stimuli,
                        (s) => { return s != null && !StimuliEquals(sti, s) && !IsStimulPaired(s); }
                    );
                    if(otherSti != null)
                    {
                        sti.Reinit(otherSti.Index, otherSti.Color);
                        Stimuli[index] = sti;
                    }
                    else
                    {
                        Stimuli[index] = ReinitStimulusWithNotEquals(sti);
                        UnityEngine.Debug.LogWarning("WAT");
                    }
                }
                else
                {
                    Stimuli[index] = ReinitStimulusWithNotEquals(sti);
                }
                ChangedIndexes.Add(index);
            }
            // Swaps each changed slot's monster for one matching its new index; the colour
            // material is applied through Init.
            foreach (var i in ChangedIndexes)
            {
                PewPewStimulus sti = Stimuli[i];
                Transform old = sti.Monster;
                Transform next = monstersPool.Spawn(sti.Index);
                sti.Init(sti.Index, sti.Color, StimuliMaterials[sti.Color], next, debug);
                monstersPool.Recycle(old);
            }
            SetState(TaskState.ChangePopOutNew);
        }
        /// <summary>
        /// Compared with &gt;=, so a count at or above NumMovesInSession ends the task and stops
        /// the caller's next step.
        /// </summary>
        private bool CheckMovesOut()
        {
            if (numMoves >= NumMovesInSession)
            {
                StateTimer = 0;
                OnComplete();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Enters Select and then picks the pair. With even odds it first tries an equal pair, and
        /// falls back to an unequal one when no equal pair qualifies.
        /// </summary>
        private void SetMarker()
        {
            changeSound = null;
            if (CheckMovesOut()) { return; }
            this.SetState(TaskState.Select);
            bool preferredPair = UnityEngine.Random.value < 0.5f;
            Pair<int> pair;
            if (preferredPair)
            {
                pairedList.Clear();
                for (int i = 0; i < Stimuli.Count - 1; i++)
                {
                    for (int j = i + 1; j < Stimuli.Count; j++)
                    {
                        // A candidate is skipped when it shares the last question's first slot as
                        // i or its second slot as j.
                        if(lastShownPair.First == i || lastShownPair.Second == j)
                        {
                            continue;
                        }
                        if (StimuliEquals(Stimuli[i], Stimuli[j]))
                        {
                            pairedList.Add(new Pair<int>(i, j));
                        }
                    }
                }
                if (pairedList.Count < 1)
                {
                    preferredPair = false;
                    UnityEngine.Debug.LogWarning("pairedList.Count < 1");
                }
            }
            if (preferredPair)
            {
                int pairIndex = UnityEngine.Random.Range(0, pairedList.Count);
                pair = pairedList[pairIndex];
            }
            else
            {
                // The last question's slots are excluded as partners only when index1 is itself
                // one of them.
                int index1 = UnityEngine.Random.Range(0, Stimuli.Count);
                var first = Stimuli[index1];
                bool lastContains = lastShownPair.First == index1 || lastShownPair.Second == index1;
                pairedList.Clear();
                for (int i = 0; i < Stimuli.Count; i++)
                {               
                    bool noLast = !lastContains || i != lastShownPair.First && i != lastShownPair.Second;
                    if (i != index1 
                        && noLast
                        && !StimuliEquals(first, Stimuli[i]))
                    {
                        pairedList.Add(new Pair<int>(i, 0));
                    }                 
                }
                int index2 = -1;
                if(pairedList.Count > 0)
                {
                    index2 = UnityEngine.Random.Range(0, pairedList.Count);
                    index2 = pairedList[index2].First;
                }
                else
                {
                    // When no unequal partner exists, any other slot is used, which may give an
                    // equal pair.
                    UnityEngine.Debug.LogErrorFormat("PewPew : find inequal pair : pairedList.Count = {0}", pairedList.Count);
                    index2 = RandomIndexPicker.PickRandomIndex(Stimuli.Count,
                        (ri) => { return ri != index1; }
                    );
                }

                pair = new Pair<int>(index1, index2);
            }
            lastShownPair = pair;
            int k = pair.First;
            int l = pair.Second;
            // Beams run from the weapon's connection point to each marked stimulus until
            // HideMarkers stops them.
            MarkedStimuli = new PewPewStimulus[] { Stimuli[k], Stimuli[l] };
            for (int m = 0; m < 2; ++m)
            {
                AnimatedBeam beam = beams[m];
                beam.Init(weapon.connectionPoint, MarkedStimuli[m].beamPivot);
            }
            TrialStart();
            TrialWaitAnswer();
            TutorialStepSelect();
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "pew_pew_new_question", this.weapon.Speaker));
        }
        private void OnComplete()
        {
            SetState(TaskState.Complete);
            EndTaskNormally();
        }
        /// <summary>
        /// The hint replays the whole row: PopOutHint, then Hint, then PushInHint, and finally a
        /// new question.
        /// </summary>
        private void ShowHint()
        {
            SetState(TaskState.PopOutHint);
            HideMarkers();
            PlayAudio(new SpaceshipAudio(EventSource.CogTask, "pew_pew_four_littledudes_popup", weapon.Speaker));
        }
        private void HideHint()
        {
        }
        private void HideMarkers()
        {
            foreach (AnimatedBeam beam in beams)
            {
                beam.Stop();
            }
        }
        /// <summary>
        /// Input is disabled while this first step shows, and completing it chains to the
        /// enemy-targeting step.
        /// </summary>
        private void TutorialStepStart()
        {
            SpaceshipTutorial step = new SpaceshipTutorial(EventSource.CogTask, "PewPew_001AboutWeapon");
            step.Start += () =>
            {
                TutorialStarted();
                ClearSelection();
                Engine.Input.InputController.Instance.DisableAllInput();
            };
            step.Complete += TutorialStepAbout;

            ShowTutorial(step);
        }
        /// <summary>
        /// Points at a random enemy and, while waiting, limits input to that enemy's cursor events,
        /// with the click acting as the trigger.
        /// </summary>
        private void TutorialStepAbout()
        {
            EnemyShip enemy = Enemies[UnityEngine.Random.Range(0, Enemies.Count)].Ship;
            TutorialMarker marker = new TutorialMarker(enemy.Hightlight, default(Vector3));
            SpaceshipTutorial step = new SpaceshipTutorial(EventSource.CogTask, "PewPew_001_2AboutWeapon", marker, enemy.hintContainer);
            step.Waiting += () =>
            {
                Engine.Input.InputController.Instance.ClearFilters();
                Engine.Input.InputController.Instance.AddFilter(new Engine.Input.InputFilter()
                {
                    Listener = enemy,
                    Type = Engine.Input.InputType.CursorOut,
                }, false);
                Engine.Input.InputController.Instance.AddFilter(new Engine.Input.InputFilter()
                {
                    Listener = enemy,
                    Type = Engine.Input.InputType.CursorOver,
                }, false);
                Engine.Input.InputController.Instance.AddFilter(new Engine.Input.InputFilter()
                {
                    Listener = enemy,
                    Type = Engine.Input.InputType.CursorClick,
                    IsTrigger = true,
                }, false);
            };
            ShowTutorial(step);
        }
        /// <summary>
        /// Highlights every stimulus, with the marker at the first stimulus's position moved to x =
        /// 0.
        /// </summary>
        private void TutorialStepSpawn()
        {
            TutorialHighlight[] highlights = new TutorialHighlight[Stimuli.Count];
            for (int i = 0; i < Stimuli.Count; ++i)
            {
                highlights[i] = Stimuli[i].Hightlight;
            }
            Vector3 pos = Stimuli[0].transform.position;
            pos.x = 0;
            TutorialMarker marker = new TutorialMarker(highlights, pos, Vector3.one * 0.2f, default(Quaternion));
            ShowTutorial(new SpaceshipTutorial(EventSource.CogTask, "PewPew_002_AboutTask", marker));
        }
        /// <summary>
        /// Highlights the button that is correct for the current pair and, while waiting, accepts
        /// input only from it.
        /// </summary>
        private void TutorialStepSelect()
        {
            PewPewButtons.ButtonKind kind = IsMarkedEquals ? 
                PewPewButtons.ButtonKind.Equals 
                :
                PewPewButtons.ButtonKind.NotEquals;
            TutorialHighlight hightlight = kind == PewPewButtons.ButtonKind.Equals ?
                EqualsHightlight
                :
                NotEqualsHightlight;
            TutorialMarker marker = new TutorialMarker(hightlight, default(Vector3));
            TutorialHintContainer hintContainer = kind == PewPewButtons.ButtonKind.Equals ?
                equalsHintContainer
                :
                notEqualsHintContainer;
            SpaceshipTutorial step = new SpaceshipTutorial(EventSource.CogTask, "PewPew_003_UsingButtons", marker, hintContainer);
            step.Waiting += () =>
            {
                Engine.Input.InputController.Instance.ClearFilters();
                Buttons.AddInputFilters(kind);
            };
            ShowTutorial(step);
        }
        private void TutorialStepWrong()
        {
            ShowTutorial(new SpaceshipTutorial(EventSource.CogTask, "PewPew_004_WrongAnswer"));
        }
        /// <summary>
        /// Input is disabled when the step starts, and filters are cleared when it completes.
        /// </summary>
        private void TutorialStepFinal()
        {
            SpaceshipTutorial step = new SpaceshipTutorial(EventSource.CogTask, "PewPew_005_RightAnswer");
            step.Start += () =>
            {
                Engine.Input.InputController.Instance.DisableAllInput();
                step.Complete += Engine.Input.InputController.Instance.ClearFilters;
            };
            ShowTutorial(step);
        }


        /// <summary>
        /// Uses PewPewStimulus.Equals rather than StimuliEquals, and assumes MarkedStimuli is
        /// already set.
        /// </summary>
        private bool IsMarkedEquals
        {
            get
            {
                return MarkedStimuli[0].Equals(MarkedStimuli[1]);
            }
        }

        /// <summary>
        /// Flow: PopOut, Remember, PushIn, Select, then ShootPrepare and ShootLaser, or
        /// WrongPenalty followed by the hint states; Change* states follow a shot.
        /// </summary>
        private enum TaskState
        {
            None,
            PopOut,
            Remember,
            PushIn,
            Select,
            ShootPrepare,
            ShootLaser,
            WrongPenalty,
            PopOutHint,
            Hint,
            PushInHint,
            ChangePopOutOld,
            ChangeCloseCap,
            ChangePopOutNew,
            ChangePushInNew,
            ChangeRemember,
            Complete,
        }

        public override CogTaskKind GetKind()
        {
            return CogTaskKind.PewPew;
        }
    }
}
