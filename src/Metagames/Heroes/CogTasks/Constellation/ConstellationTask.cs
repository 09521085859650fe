/*
 * Runs a memory game. A set of coloured spheres is shown and then collapses into one node sphere.
 * Branches then fan out from that node, one of them carrying a remembered colour. Update
 * dispatches to one method per TaskState; each phase measures its progress with StateTimer, and
 * SetState resets that timer and plays the phase's sound. A right pick makes the clicked branch
 * the new node and grows it, and a wrong pick explodes the other spheres; both paths end in
 * SpawnBranches, which starts the next trial. A shared TaskTime countdown ends the task, and the
 * score is right picks over a limit derived from the timings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.CogTasks.Tools;
using Galtenor.Engine.Input;
using Galtenor.Tools;
using Galtenor.Tutorial;
using Random = UnityEngine.Random;
using FastList = System.Collections.Generic.FastList<int>;

namespace Galtenor.Metagames.Heroes.CogTasks.Constellation
{
    public class ConstellationTask : BaseHeroTask, IFilteredListener, IInputClickListener, IInputListener
    {
        #region Serialized Fields
        [Header("Difficulty Params")]
        public int NumStimuli = 4;
        /// <summary>
        /// Branches spawned per trial: NumBranches - 1 colours from the distributor plus one
        /// starter colour.
        /// </summary>
        public int NumBranches = 3;

        [Header("Timings")]
        public float TaskTime = 8f;
        public float SpawnTime = 1f;
        public float RememberTime = 2f;
        public float MoveInStarterTime = 0.5f;
        public float MoveInTime = 0.5f;
        public float MoveOutTime = 0.5f;
        public float ExplodeTime = 1f;
        public float ScaleInTime = 0.3f;

        [Header("Factors")]
        public float GlobalScale = 1f;
        public float SphereRadius = 10f;
        public float SphereClippingPlane;
        public float SphereScaleZ = 0.3f;
        public float StarterSetStep = 1.5f;
        public float StimuliScaleStep = 0.2f;
        public float StimuliDistMin = 2f;
        /// <summary>
        /// Subtracted from the timing-based trial count in GetMaxSuccesfullTrials.
        /// </summary>
        public int maxTrialsDecrease = 2;

        [Header("Content")]
        public PrefabsPool StimuliPool;
        public Material DefaultMaterial;
        public Material[] stimuliSymbols;

        [Header("Pregenerated Positions")]
        public bool usePregeneratedPositions = true;
        public Vector3[] pregenPositions;
        public float pregenStepX = 1.8f;
        public float pregenStepY = 1.2f;
        public float pregenOffsetY = 0.3f;
        /// <summary>
        /// Editor toggle: OnValidate rebuilds pregenPositions when this is set and clears it again.
        /// </summary>
        public bool doGeneratePositions;

        [Header("References")]
        public AudioSpeaker speaker;
        public ParticleSystem partSystemSpawn;
        public Transform guiTimer;
        public CanvasGroup guiTimerCanvasGroup;
        public Image guiImageTimer;
        public TutorialHighlight startingHighlight;
        public TutorialHintContainer tapToContinueHint;
        public TutorialHintContainer selectSphereHint;

        [Header("Debug")]
        public int debugMaxRndIteration;
        public bool debugDrawPregenPoints;
        #endregion
        #region Public Members
        public enum TaskState
        {
            Idle, Spawn, Remember, MoveInStarter, MoveOut, Select, MoveIn, ScaleIn, Explode
        }
        public TaskState State { get; private set; }
        public FastList StarterSet { get; private set; }
        public ConstellationStimulus NodeStimulus { get; private set; } // node могут быть несколько, тут лежит актуальный
        #endregion
        #region Private Fields
        private float StimuliScale;
        /// <summary>
        /// Spheres other than NodeStimulus; ChangeNode moves spheres between this list and the
        /// node.
        /// </summary>
        private FastList<ConstellationStimulus> Stimuli = new FastList<ConstellationStimulus>();
        private RandomDistributor ColorDistributor = new RandomDistributor(16);
        private Material[] ColoredMaterials;
        private RandomDistributor PositionsDistributor;

        /// <summary>
        /// Destinations for the current branches, each paired with its pregenPositions slot, or
        /// with -1 for random positions; entry i belongs to Stimuli[i].
        /// </summary>
        private FastList<KeyValuePair<int, Vector3>> stimuliPositions = new FastList<KeyValuePair<int, Vector3>>(10);
        /// <summary>
        /// Colour indices for the next branches, filled by GenerateBranchIndices.
        /// </summary>
        private FastList<int> generatedIndices = new FastList<int>(10);

        private float TaskTimer;
        private float StateTimer;
        private int SuccesfullTrials; // сделанные trial
        private int SuccesfullTrialsMax;
        private int trialsCounter;
        /// <summary>
        /// Length of the opening phases. It is subtracted so that the timer fill starts at zero
        /// when the first trial does.
        /// </summary>
        private float prepareTime;
        #endregion
        #region Difficulties
        public override void SetupDifficulties(ParamsVector taskParams)
        {
            base.SetupDifficulties(taskParams);
            NumStimuli = taskParams.GetAsFloorToInt(KnownParams.Constellation.NumColors);
            NumBranches = taskParams.GetAsFloorToInt(KnownParams.Constellation.NumBranches);
        }
        #endregion
        #region BaseCogTask
        void Awake()
        {
            if (usePregeneratedPositions)
            {
                // Sized to the pregenerated table.
                PositionsDistributor = new RandomDistributor(pregenPositions.Length);
            }
            // The timer UI starts hidden; it is shown and parented to the node when the first
            // trial starts.
            guiTimer.localPosition = Vector3.zero;
            guiTimer.gameObject.SetActive(false);
        }

        public override void BeginTask()
        {
            base.BeginTask();
            InputController.Instance.AddListener(this);

            // Materials are assigned once and reused across runs.
            if (ColoredMaterials == null)
            {
                ColorsProvider.AssignColoredMaterials(gameObject, DefaultMaterial, out ColoredMaterials);
            }
            if (StarterSet == null) StarterSet = new FastList();
            // The starter spheres use NumStimuli colours and each trial adds NumBranches - 1 more,
            // so 4 stimuli and 3 branches need at least 6 colours.
            if (NumStimuli + NumBranches - 1 > ColoredMaterials.Length)
            {
                throw new Exception(string.Format("Not enough colors! {0} colors for {1} stimuli and {2} branches", ColoredMaterials.Length, NumStimuli, NumBranches));
            }
            TaskTimer = 0f;
            NodeStimulus = null;
            SuccesfullTrials = 0;
            trialsCounter = 0;
            StimuliScale = 1f;
            Stimuli.Clear();
            StarterSet.Clear();
            // Also sets prepareTime, which Update needs for the timer fill.
            SuccesfullTrialsMax = GetMaxSuccesfullTrials();
            SpawnStarterSet();
        }

        public override void EndTask(bool wasTerminated)
        {
            InputController.Instance.RemoveListener(this);
            // Idle stops both the phase updates and the countdown in Update.
            SetState(TaskState.Idle);
            PlayAudio("constellation_memory_end");
            // Returns every sphere, the node included, to the pool.
            StimuliPool.RecycleAll();
            guiTimer.gameObject.SetActive(false);
            base.EndTask(wasTerminated);
        }

        public override void TerminateTask()
        {
            base.TerminateTask();
            EndTask(true);
        }

        public override double GetScore()
        {
            // Example with the default timings: the limit is 1, so one right pick scores 1 and any
            // further picks are clamped.
            return Convert.ToDouble(Mathf.Clamp01((float)SuccesfullTrials / SuccesfullTrialsMax));
        }

        public override Vector3 GetFinalPosition()
        {
            // Valid only after BeginTask has chosen a node.
            return NodeStimulus.transform.position;
        }
        #endregion
        #region Monobehaviour
        protected override void Update()
        {
            base.Update();
            switch (State)
            {
                case TaskState.Spawn:
                    UpdateSpawn();
                    break;
                case TaskState.Remember:
                    UpdateRemember();
                    break;
                case TaskState.MoveInStarter:
                    UpdateMoveIn(MoveInStarterTime);
                    break;
                case TaskState.MoveOut:
                    UpdateMoveOut();
                    break;
                case TaskState.Select:
                    UpdateSelect();
                    break;
                case TaskState.MoveIn:
                    UpdateMoveIn(MoveInTime);
                    break;
                case TaskState.ScaleIn:
                    UpdateScaleIn();
                    break;
                case TaskState.Explode:
                    UpdateExplode();
                    break;
            }

            // Update Trial Timer Countdown
            if (State == TaskState.Idle)
            {
                return;
            }
            TaskTimer += Time.deltaTime;
            // Example: with TaskTime 8 and prepareTime 4, the fill is 0.5 at TaskTimer 6. Before
            // the first trial starts the value is negative.
            float ratio = (TaskTimer - prepareTime) / (TaskTime - prepareTime);
            guiImageTimer.SetFillAmount(ratio);
            // On time-out the trial in progress is closed and the task ends, whatever the phase.
            if (TaskTimer >= TaskTime)
            {
                TrialTerminate();
                EndTaskNormally();
            }
        }
        #endregion
        #region Updates
        /// <summary>
        /// Leaves the memorising phase after RememberTime; OnClick and the spawn tutorial step can
        /// leave it sooner.
        /// </summary>
        private void UpdateRemember()
        {
            StateTimer += Time.deltaTime;
            if (StateTimer >= RememberTime)
            {
                SetState(TaskState.MoveInStarter);
            }
        }

        /// <summary>
        /// Shared by MoveInStarter and MoveIn. Every non-node sphere flies to the node while the
        /// timer fades out, and position index -1 marks these spheres as holding no pregenerated
        /// slot.
        /// </summary>
        private void UpdateMoveIn(float time)
        {
            StateTimer += Time.deltaTime;
            var t = Mathf.Clamp01(StateTimer / time);
            foreach (var stimulus in Stimuli)
            {
                stimulus.MoveTo(NodeStimulus.Position, t, -1);
            }
            guiTimerCanvasGroup.alpha = 1f - t;

            if (t >= 1f)
            {
                // start trial
                guiTimer.gameObject.SetActive(true);
                // The timer rides on the node, so it follows whichever sphere is the node now.
                guiTimer.SetParent(NodeStimulus.transform, false);
                guiTimerCanvasGroup.alpha = 0f;
                // After the starter set the branches spawn right away; after a right pick the node
                // first grows in ScaleIn.
                if (State == TaskState.MoveInStarter)
                {
                    SpawnBranches();
                }
                else
                {
                    SetState(TaskState.ScaleIn);
                    // StimuliScale grows by one step on each right pick, for example from 1.0 to
                    // 1.2 with the default step. UpdateScaleIn lerps the node to this value, and
                    // new branches are created at it.
                    StimuliScale += StimuliScaleStep;
                }
            }
        }

        /// <summary>
        /// Moves branch i to stimuliPositions[i]; both lists hold NumBranches entries after
        /// SpawnBranches. The slot is recorded on the sphere so the next trial can single out the
        /// node's slot.
        /// </summary>
        private void UpdateMoveOut()
        {
            StateTimer += Time.deltaTime;
            var t = Mathf.Clamp01(StateTimer / MoveOutTime);
            for (int i = 0; i < NumBranches; ++i)
            {
                var pair = stimuliPositions[i];
                Stimuli[i].MoveTo(pair.Value, t, pair.Key);
            }
            guiTimerCanvasGroup.alpha = t;

            if (t >= 1f)
            {
                // Clicks are accepted only from here on, once the branches have arrived.
                SetState(TaskState.Select);
                TrialWaitAnswer();
                TutorialStepSelect();
            }
        }

        private void UpdateSelect()
        {
        }

        /// <summary>
        /// Editor-only shortcut: the backquote key picks the first branch that has a starter colour
        /// as a right answer.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void UpdateSelectDebug()
        {
            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                SelectRight(Stimuli.Find(stimulus => StarterSet.IndexOf(stimulus.Index) >= 0));
            }
        }

        /// <summary>
        /// Lerps the node from its committed Scale to StimuliScale; ScaleTo commits the new value
        /// at t = 1, before the next trial spawns.
        /// </summary>
        private void UpdateScaleIn()
        {
            StateTimer += Time.deltaTime;
            var t = Mathf.Clamp01(StateTimer / ScaleInTime);
            NodeStimulus.ScaleTo(StimuliScale, t);
            if (t >= 1f)
            {
                SpawnBranches();
            }
        }

        /// <summary>
        /// After a wrong pick every non-node sphere, the old node included, shrinks to nothing, and
        /// SpawnBranches then recycles them. The node keeps its size.
        /// </summary>
        private void UpdateExplode()
        {
            StateTimer += Time.deltaTime;
            var t = Mathf.Clamp01(StateTimer / ExplodeTime);
            foreach (var stimulus in Stimuli)
            {
                stimulus.Explode(t);
            }
            guiTimerCanvasGroup.alpha = 1f - t;

            if (t >= 1f)
            {
                // start trial
                guiTimer.gameObject.SetActive(true);
                guiTimer.SetParent(NodeStimulus.transform, false);
                guiTimerCanvasGroup.alpha = 0f;
                SpawnBranches();
            }
        }

        /// <summary>
        /// Starter spheres fly from the origin to their TargetPosition while growing from scale 0.1
        /// to 1; for example, t = 0.5 gives scale 0.55.
        /// </summary>
        private void UpdateSpawn()
        {
            StateTimer += Time.deltaTime;
            var t = Mathf.Clamp01(StateTimer / SpawnTime);
            var scale = 0.1f + t * 0.9f;
            foreach (var stimulus in Stimuli)
            {
                stimulus.MoveScale(scale);
            }
            // ChangeNode removed the node from Stimuli, so it is animated separately here.
            NodeStimulus.MoveScale(scale);

            if (t >= 1f)
            {
                foreach (var stimulus in Stimuli)
                {
                    stimulus.FireEffect();
                    stimulus.IdleEffect();
                }
                NodeStimulus.FireEffect();
                NodeStimulus.IdleEffect();

                partSystemSpawn.Clear();
                partSystemSpawn.Stop();

                SetState(TaskState.Remember);
                TutorialStepSpawn();
            }
        }
        #endregion
        #region Spawn
        /// <summary>
        /// Fills StarterSet with NumStimuli colour indices and spawns one sphere per colour. With
        /// pregenerated positions the spheres take table slots counted from the tail. Otherwise
        /// they are spaced along X around the centre, so 4 spheres with step 1.5 sit at -2.25,
        /// -0.75, 0.75 and 2.25.
        /// </summary>
        private void SpawnStarterSet()
        {
            var start = (NumStimuli - 1) * StarterSetStep * 0.5f;
            ColorDistributor.Distribute(NumStimuli, ColoredMaterials.Length, StarterSet);
            for (int i = 0; i < NumStimuli; i++)
            {
                int index = StarterSet[i];
                Vector3 dest;
                int destIndex = i;

                if (usePregeneratedPositions)
                {
                    // destIndex comes back as the actual table slot and is stored as the sphere's
                    // PositionIndex.
                    dest = GetPregenPosition(ref destIndex, true);
                }
                else
                {
                    dest = Vector3.right * (i * StarterSetStep - start);
                }

                var stimulus = StimuliPool.SpawnRandomOne<ConstellationStimulus>();
                // The colour index selects both the material and the symbol, so stimuliSymbols
                // needs an entry for every colour index used.
                stimulus.Init(this, index, ColoredMaterials[index], stimuliSymbols[index], Vector3.zero, destIndex, StimuliScale, true);
                stimulus.TargetPosition = dest;
                Stimuli.Add(stimulus);
            }

            // The node is a random starter sphere, so on the first trial its colour is a starter
            // colour.
            ChangeNode(Stimuli[Random.Range(0, Stimuli.Count)]);
            partSystemSpawn.Play();
            SetState(TaskState.Spawn);
        }

        /// <summary>
        /// Starts a trial: clears the previous spheres, spawns NumBranches new ones at the node and
        /// picks their destinations. It is reached at the end of MoveInStarter, ScaleIn and
        /// Explode.
        /// </summary>
        private void SpawnBranches()
        {
            SetState(TaskState.MoveOut);
            TrialStart();

            // The node turns neutral, so only the branch colours are on show.
            NodeStimulus.StopAllEffects();
            NodeStimulus.SetMaterial(DefaultMaterial);
            // The remaining non-node spheres, such as the old node or the unchosen branches, go
            // back to the pool.
            foreach (var stimulus in Stimuli)
            {
                StimuliPool.Recycle(stimulus);
            }
            Stimuli.Clear();

            GenerateBranchIndices();
            for (int i = 0; i < NumBranches; i++)
            {
                int index = generatedIndices[i];

                var stimulus = StimuliPool.SpawnRandomOne<ConstellationStimulus>();
                stimulus.Init(this, index, ColoredMaterials[index], stimuliSymbols[index], NodeStimulus.Position, -1, StimuliScale, true);
                // Set after Init, because Init resets it to false.
                stimulus.IsHighlightable = true;
                Stimuli.Add(stimulus);
            }

            // Fills stimuliPositions for UpdateMoveOut; until then the branches sit at the node.
            GeneratePositionsOnSphere(NumBranches, SphereRadius);
        }

        /// <summary>
        /// Builds NumBranches colour indices: the distributor chooses NumBranches - 1 of them, and
        /// one starter colour is then inserted at a random slot so that the right answer's place
        /// varies.
        /// </summary>
        private void GenerateBranchIndices()
        {
            generatedIndices.Clear();

            // With spare colours the node's own colour is also added to the condition. After a
            // wrong pick the node holds a colour outside the starter set, which this check covers.
            if (NumStimuli + NumBranches < ColoredMaterials.Length)
            {
                ColorDistributor.RandomSet(
                    ColoredMaterials.Length,
                    NumBranches - 1,
                    generatedIndices,
                    (index) => StarterSet.IndexOf(index) >= 0 || index == NodeStimulus.Index
                );
            }
            else
            {
                ColorDistributor.RandomSet(
                    ColoredMaterials.Length,
                    NumBranches - 1,
                    generatedIndices,
                    (index) => StarterSet.IndexOf(index) >= 0
                );
            }

            // Integer Random.Range excludes its upper bound. Example: 3 branches give two
            // generated indices and an insertPoint of 0, 1 or 2.
            int insertPoint = Random.Range(0, NumBranches);
            int insertIndex = StarterSet[Random.Range(0, StarterSet.Count)];
            generatedIndices.Insert(insertPoint, insertIndex);
        }
        #endregion
        #region UserInput
        /// <summary>
        /// Called from the clicked branch. The chosen branch becomes the node, and the old node
        /// joins the other spheres that MoveIn pulls into it.
        /// </summary>
        public void SelectRight(ConstellationStimulus stimulus)
        {
            SetState(TaskState.MoveIn);
            TrialFinish(1, 0);
            SuccesfullTrials++;

            ChangeNode(stimulus);
            stimulus.FireEffect();

            TutorialStepFinal();
            PlayAudio("constellation_memory_right_answer");
            PlayMiaReaction(new HeroesMiaReactions(Galtenor.Engine.Events.EventSource.CogTask, "RightAnswer"));
        }

        /// <summary>
        /// The wrong branch still becomes the node, so the next trial grows from it while the other
        /// spheres explode.
        /// </summary>
        public void SelectWrong(ConstellationStimulus stimulus)
        {
            SetState(TaskState.Explode);
            TrialFinish(0, 1);

            ChangeNode(stimulus);
            foreach (var s in Stimuli)
            {
                s.StopAllEffects();
            }
            PlayAudio("constellation_memory_wrong_answer");
            PlayMiaReaction(new HeroesMiaReactions(Galtenor.Engine.Events.EventSource.CogTask, "WrongAnswer"));
        }
        #endregion
        #region Utils
        /// <summary>
        /// Every transition resets StateTimer, which each phase update uses as its elapsed time.
        /// </summary>
        private void SetState(TaskState state)
        {
            switch (state)
            {
                case TaskState.Spawn:
                    PlayAudio("constellation_memory_first_spheres");
                    break;
                case TaskState.MoveOut:
                    PlayAudio("constellation_memory_spheres_out");
                    break;
                case TaskState.MoveInStarter:
                case TaskState.MoveIn:
                    PlayAudio("constellation_memory_spheres_in");
                    break;
            }

            StateTimer = 0f;
            State = state;
        }

        /// <summary>
        /// Swaps the node. The old node goes back into Stimuli so it animates and is recycled with
        /// the other spheres; the new node leaves Stimuli and stops being clickable. On the first
        /// call NodeStimulus is null and nothing is re-added.
        /// </summary>
        private void ChangeNode(ConstellationStimulus stimulus)
        {
            if (NodeStimulus != null)
            {
                Stimuli.Add(NodeStimulus);
            }

            Stimuli.Remove(stimulus);
            NodeStimulus = stimulus;
            NodeStimulus.IsHighlightable = false;
            NodeStimulus.StopAllEffects();
        }

        /// <summary>
        /// With fromTail, slot i counts back from the end, so in a table of 20 entries i = 0 maps
        /// to 19. The mapped slot is written back through index, and Z is squashed by SphereScaleZ.
        /// </summary>
        private Vector3 GetPregenPosition(ref int index, bool fromTail = false)
        {
            if (fromTail)
            {
                index = pregenPositions.Length - 1 - index;
            }

            var p = pregenPositions[index];
            p.z *= SphereScaleZ;

            return p;
        }

        private void AddStimuliWithPredefinedPosition(int index)
        {
            var pos = GetPregenPosition(ref index);
            stimuliPositions.Add(new KeyValuePair<int, Vector3>(index, pos));
        }

        /// <summary>
        /// Condition that matches the table slot the node occupies.
        /// </summary>
        private bool FilterNodePositionIndex(int index)
        {
            return NodeStimulus.PositionIndex == index;
        }

        private void GeneratePositionsOnSphere(int numPositions, float radius)
        {
            stimuliPositions.Clear();

            if (usePregeneratedPositions)
            {
                int n;
                // While trialsCounter is 0, the last NumBranches table slots are left out of the
                // range; otherwise the whole table is used.
                if (trialsCounter == 0)
                {
                    n = pregenPositions.Length - NumBranches;
                }
                else
                {
                    n = pregenPositions.Length;
                }
                RandomDistributor.ElementCondition filter = null;
                // The filter applies only when the node holds a table slot.
                if (NodeStimulus != null && NodeStimulus.PositionIndex >= 0)
                {
                    filter = FilterNodePositionIndex;
                }

                // AddStimuliWithPredefinedPosition is the callback that appends a chosen slot
                // together with its position.
                PositionsDistributor.RandomSet(n, numPositions, AddStimuliWithPredefinedPosition,  filter);
            }
            else
            {
                // Random mode uses rejection sampling on the sphere surface. A point is redrawn if
                // its squashed Z lies below SphereClippingPlane or it is closer than
                // StimuliDistMin to a point already chosen for this trial; the loop has no attempt
                // limit.
                Vector3 v;
                for (int i = 0; i < numPositions; ++i)
                {
                    int iteration = 0;
                    for (; ; )
                    {
                        ++iteration;
                        v = Random.onUnitSphere * radius;
                        v.z *= SphereScaleZ;
                        if (v.z < SphereClippingPlane)
                        {
                            continue;
                        }
                        if (IsDistant(v))
                        {
                            break;
                        }
                    }
                    stimuliPositions.Add(new KeyValuePair<int, Vector3>(-1, v));
                    if (iteration > debugMaxRndIteration)
                    {
                        debugMaxRndIteration = iteration;
                    }
                }
            }
        }

        /// <summary>
        /// Compares only against this trial's stimuliPositions, not against the node or other
        /// spheres.
        /// </summary>
        private bool IsDistant(Vector3 position)
        {
            foreach (var pair in stimuliPositions)
            {
                if (Vector3.Distance(pair.Value, position) < StimuliDistMin)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Example with defaults: prepareTime = 1 + 2 + 0.5 + 0.5 = 4, active time = 8 - 4 = 4,
        /// time per trial = 0.5 + 0.5 + 0.3 = 1.3, and floor(4 / 1.3) = 3, minus 2 gives 1.
        /// </summary>
        private int GetMaxSuccesfullTrials()
        {
            prepareTime = SpawnTime + RememberTime + MoveInStarterTime + MoveOutTime;
            float activeTime = TaskTime - prepareTime;
            float timePerTrial = MoveInTime + MoveOutTime + ScaleInTime;
            return Mathf.FloorToInt(activeTime / timePerTrial) - maxTrialsDecrease;
        }
        #endregion
        #region TutorialSteps
        /// <summary>
        /// A click during Remember skips straight to MoveInStarter.
        /// </summary>
        public void OnClick()
        {
            if (State == TaskState.Remember)
            {
                SetState(TaskState.MoveInStarter);
            }
        }

        private void TutorialStepSpawn()
        {
            var marker = new TutorialMarker(startingHighlight, Vector3.one * 0.05f);
            var step = new HeroesTutorial(Galtenor.Engine.Events.EventSource.CogTask, "Constellation001AboutTask", marker, tapToContinueHint);
            // Input is disabled when the step starts, and on completion the memorising phase ends
            // at once.
            step.Start += InputController.Instance.DisableAllInput;
            step.ExecutedComplete += () =>
            {
                SetState(TaskState.MoveInStarter);
            };
            ShowTutorial(step);
        }

        /// <summary>
        /// Marks the first branch with a starter colour. While the step waits, input is filtered so
        /// only that sphere gets cursor over, out and click, with the click as the trigger.
        /// </summary>
        private void TutorialStepSelect()
        {
            ConstellationStimulus target = null;
            for (int i = 0; i < Stimuli.Count; ++i)
            {
                if (StarterSet.IndexOf(Stimuli[i].Index) >= 0)
                {
                    target = Stimuli[i];
                    break;
                }
            }

            var marker = new TutorialMarker(target.Highlight);
            var step = new HeroesTutorial(Galtenor.Engine.Events.EventSource.CogTask, "Constellation002AboutTask", marker, selectSphereHint);
            step.Waiting += () =>
            {
                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(new InputFilter()
                {
                    Listener = target, Type = InputType.CursorOut
                });
                InputController.Instance.AddFilter(new InputFilter()
                {
                    Listener = target, Type = InputType.CursorOver
                });
                InputController.Instance.AddFilter(new InputFilter()
                {
                    Listener = target, Type = InputType.CursorClick, IsTrigger = true
                });
            };

            ShowTutorial(step);
        }

        private void TutorialStepFinal()
        {
            var step = new HeroesTutorial(Galtenor.Engine.Events.EventSource.CogTask, "Constellation002RightAnswer");
            step.Start += () =>
            {
                // The filters set by the select step are cleared when this step completes.
                step.Complete += InputController.Instance.ClearFilters;
            };
            ShowTutorial(step);
        }
        #endregion

        #region Audio
        /// <summary>
        /// Falls back to the task's own speaker.
        /// </summary>
        private void PlayAudio(string audioName, AudioSpeaker pspeaker = null)
        {
            if (pspeaker == null) pspeaker = speaker;
            PlayAudio(new HeroesAudio(Galtenor.Engine.Events.EventSource.CogTask, audioName, pspeaker));
        }
        #endregion

        public override CogTaskKind GetKind()
        {
            return CogTaskKind.Constellation;
        }

        #region Pregen
        /// <summary>
        /// Builds the pregenerated table. Rows are spaced pregenStepY across the diameter, and
        /// points are spaced pregenStepX along each row inside the circle at that height. Each
        /// point is lifted to the front surface with z = sqrt(R² - x² - y²). Example: with R 10 and
        /// steps 1.8 and 1.2 there are 16 rows starting at y = -9, where the half-width sqrt(19) ≈
        /// 4.36 gives points at x = ±0.9 and ±2.7.
        /// </summary>
        private void GeneratePositions()
        {
            var positions = new FastList<Vector3>();
            float r2 = SphereRadius * SphereRadius;

            int yCount = Mathf.FloorToInt(SphereRadius * 2f / this.pregenStepY);
            float d = (yCount - 1) * pregenStepY;
            float y = -d * 0.5f;
            for (int i = 0; i < yCount; ++i, y += pregenStepY)
            {
                float s = r2 - y * y;
                float l = s < 0f ? 0f  : Mathf.Sqrt(s);
                int xCount;
                xCount = Mathf.FloorToInt(2 * l / pregenStepX);
                xCount = (xCount + 1) / 2 * 2; // ceil to the nearest even
                if (i % 2 == 1) xCount++; // shift every second row a bit to the right
                float d2 = (xCount - 1) * pregenStepX;
                float x = -d2 * 0.5f;
                for (int j = 0; j < xCount; ++j, x += pregenStepX)
                {
                    // Odd rows gain a point and can reach past the circle's edge; those points are
                    // dropped.
                    if (x < -l || x > l) continue;
                    s = r2 - (x * x + y * y);
                    float z = s < 0f ? 0f : Mathf.Sqrt(s);
                    positions.Add(new Vector3(x, y, z));
                }
            }

            // sort by distance from center; should make spawning more convinient as off-center ones are unavoidable
            positions.Sort((v1, v2) =>
                -((Vector2)v1).magnitude.CompareTo(((Vector2)v2).magnitude)
            );
            // The comparison is negated, so points with the largest XY distance come first and the
            // tail holds the most central ones, which SpawnStarterSet takes through fromTail.
            pregenPositions = positions.ToArray();
        }
        #endregion
        #region Editor
        /// <summary>
        /// Draws the positioning volume: the sphere, scaled by GlobalScale and squashed in Z by
        /// SphereScaleZ around the pool, plus a square at the clipping plane.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.matrix = Matrix4x4.TRS(StimuliPool.transform.position, Quaternion.identity, GlobalScale * new Vector3(1f, 1f, SphereScaleZ));
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(Vector3.zero, SphereRadius);

            float d = SphereRadius * 2;
            var clipPos = new Vector3(0f, 0f, SphereClippingPlane);
            Gizmos.DrawWireCube(clipPos, new Vector3(d, d, 0f));
        }

        private void OnValidate()
        {
            // Keeps the clipping plane inside the front half of the sphere.
            SphereClippingPlane = Mathf.Clamp(SphereClippingPlane, 0f, SphereRadius);
            if (doGeneratePositions)
            {
                doGeneratePositions = false;
                GeneratePositions();
            }
            // GlobalScale is applied through the pool's transform; only the X scale is compared
            // before all three axes are reset.
            if (StimuliPool != null)
            {
                var scale = StimuliPool.transform.localScale.x;
                if (scale != GlobalScale)
                {
                    StimuliPool.transform.localScale = Vector3.one * GlobalScale;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Registers the Constellation kind; its executor wraps the ConstellationTask found in the
    /// loaded scene.
    /// </summary>
    public class Builder : ICogTaskBuilder
    {
        public CogTaskKind GetKind()
        {
            return CogTaskKind.Constellation;
        }

        public ICogTaskExecutor CreateExecutor()
        {
            // FindObjectOfType returns null when no active ConstellationTask is in the scene.
            var task = GameObject.FindObjectOfType<ConstellationTask>();
            return new Constellation.Executor(task);
        }

        public ICogTaskDifficultyAdapter CreateDifficultyAdapter()
        {
            return new SequentialDifficultyAdapter(CogTaskKind.Constellation, 3, 2, 1.0);
        }
    }
}
