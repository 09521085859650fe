/*
 * Runs a spatial memory task in which the player memorizes a figure of cubes, watches it shrink
 * and regrow with extra cubes, and then clicks the extra ones. Update calls one handler per
 * TaskState. The handlers hand off through SetState, which also zeroes the shared timer that each
 * handler measures its phase against. A click counts as correct when the sample figure can still
 * be found, by translation alone, among the remaining coordinates. A chain of tutorial steps,
 * started from the state handlers and the rotation animation, narrows input through
 * InputController filters while it shows each step.
 */
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Input;
using Galtenor.Metagames.Heroes.CogTasks;
using Galtenor.Tools;
using Galtenor.Tutorial;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;


namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    /// <summary>
    /// Listens for clicks and swipes directly, and exposes cube callbacks that tutorial filters and
    /// the cubes themselves use.
    /// </summary>
    public class GolemSoulTask : BaseHeroTask, IInputClickListener, IInputListener, IInputSwipeListener, IFilteredListener
    {
        #region Editor params

        [Header("Content")]
        public Transform cubesRoot;
        /// <summary>
        /// Pool for cube prefabs; MakeCube always spawns prefab index 0.
        /// </summary>
        public PrefabsPool cubesPrefabs;
        /// <summary>
        /// Pool for particle effects, indexed by the integer value of EffectType, so the prefab
        /// order must match the enum order.
        /// </summary>
        public PrefabsPool effectsPrefabs;
        public Material cubeStdMaterial;
        public Material cubeHighlightedMaterial;
        public Material cubeWrongMaterial;
        public TutorialHighlight highlight;

        [Header("References")]
        public AudioSpeaker speaker;

        [Header("Tutorial Hints")]
        public TutorialHintContainer tapToContinueHint;
        public TutorialHintContainer swipeLeftRightHint;
        public TutorialHintContainer swipeUpDownHint;
        public TutorialHintContainer selectExtraStoneHint;
        public TutorialHintContainer findExtraStoneHint;

        [Header("Difficulty Params")]
        public int numCubesInitial = 7;
        public int numCubesAdditional = 4;
        public float rememberTime = 7f;

        [Header("Timings")]
        public float timeSpawn = 1f;
        public float timeShrink = 0.5f;
        public float timeExpand = 0.5f;
        public float timeRotate = 0.15f;
        public float timeWrong = 1f;
        public float timeFinalAnimation = 2f;

        [Header("Animation")]
        public AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        public AnimationCurve finalScaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Header("Factors")]
        public Vector3 minScale = Vector3.one * 0.05f;
        /// <summary>
        /// Easing applied to the 45 degree swipe rotation over timeRotate seconds.
        /// </summary>
        public AnimationCurve curveRotation = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        #endregion

        #region Debug
        [Header("Debug")]
        public bool respawn;
        /// <summary>
        /// BeginTask forces this off, so a fixed figure only appears through a later respawn while
        /// it is set.
        /// </summary>
        public bool debugEnableFixedFigure = false;
        /// <summary>
        /// Sample figure used by the fixed debug mode; each vector is rounded to whole cube
        /// coordinates.
        /// </summary>
        public Vector3[] debugFixedFigure = new Vector3[]
        {
            new Vector3(0, 0, -1), new Vector3(0, 0, 0), new Vector3(0, 0, 1),
        };
        /// <summary>
        /// Extra cubes appended after the fixed sample; their count replaces numCubesAdditional.
        /// </summary>
        public Vector3[] debugFixedAdd = new Vector3[]
        {
            new Vector3(0, 0, -2), new Vector3(0, 0, 2),
        };
        public Transform debugSampleFigureRoot;

        /// <summary>
        /// Conditional on UNITY_EDITOR, so calls to it are removed from player builds.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        void SetSampleFigureRotation(Quaternion q)
        {
            if (debugSampleFigureRoot != null)
            {
                debugSampleFigureRoot.localRotation = q;
            }
        }
        #endregion

        #region Model

        /// <summary>
        /// Live cube components in spawn order; used for recoloring, tutorial targeting and the
        /// debug pick.
        /// </summary>
        FastList<GolemSoulCube> cubes = new FastList<GolemSoulCube>(32);
        /// <summary>
        /// Scratch list that TryCube refills on every check with the coordinates left after
        /// removing the tested one.
        /// </summary>
        FastList<CubicCoords> coordsTemp = new FastList<CubicCoords>(32);
        /// <summary>
        /// Coordinates of the sample figure only, i.e. the first numCubesInitial generated
        /// coordinates.
        /// </summary>
        FastList<CubicCoords> coordsSource = new FastList<CubicCoords>(32);

        /// <summary>
        /// Pairs of an added cube and a side it is visible from, filled by SpawnAdditional and read
        /// by FindOrientation.
        /// </summary>
        FastList<KeyValuePair<GolemSoulCube, CubeSide>> visibleList = new FastList<KeyValuePair<GolemSoulCube, CubeSide>>(16);

        /// <summary>
        /// Current state of the task.
        /// </summary>
        public TaskState State
        {
            get { return state; }
        }

        /// <summary>
        /// Changed only through SetState, so the timer reset and state audio are never skipped.
        /// </summary>
        TaskState state;
        /// <summary>
        /// Timer for timings-related calculations.
        /// </summary>
        float timer;
        /// <summary>
        /// Offset for all cubes so they could rotate in center.
        /// </summary>
        Vector3 currentOffset;
        /// <summary>
        /// True if is currently rotating. Short animation.
        /// </summary>
        bool isRotating;
        /// <summary>
        /// True if we rotate vertically (from top to bottom).
        /// </summary>
        bool rotatingVert;
        /// <summary>
        /// Elapsed time of the current swipe rotation, kept apart from timer so rotation can
        /// overlap any state.
        /// </summary>
        float rotateTimer;
        /// <summary>
        /// Rotation source for animation.
        /// </summary>
        Quaternion rotSrc;
        /// <summary>
        /// Rotation destination for animation.
        /// </summary>
        Quaternion rotDest;
        /// <summary>
        /// The player selected stone.
        /// Could be correct or wrong.
        /// </summary>
        GolemSoulCube selectedCube;

        /// <summary>
        /// Generates set of coords based on initial configuration.
        /// </summary>
        IGolemSoulCubesGenerator generator;
        /// <summary>
        /// List of all cube coordinates that must be found.
        /// </summary>
        IList<CubicCoords> coordsList;

        /// <summary>
        /// Answers given so far, right or wrong; the task ends once it reaches numCubesAdditional.
        /// </summary>
        int numTrials;
        /// <summary>
        /// Right answers; the score divides this by numCubesAdditional.
        /// </summary>
        int numCubesFound;

        /// <summary>
        /// True if next addition must be oriented to player (rotated to visible cubes)
        /// </summary>
        bool nextAdditionOrient;


        /// <summary>
        /// Added cube that the last orientation turned toward the player; TutorialStepSelect
        /// highlights it when set.
        /// </summary>
        GolemSoulCube frontOrientedCube;

        /// <summary>
        /// Six entries indexed by CubeSide: first visibility counts per side, then reused by
        /// FindOrientation for outstanding distances.
        /// </summary>
        int[] sidesArray;

        /// <summary>
        /// Nearest visible added cube per side, indexed by the CubeSide integer value.
        /// </summary>
        GolemSoulCube[] sidesNearestCubes;

        /// <summary>
        /// Each value is the prefab index passed to effectsPrefabs, so reordering members changes
        /// which effect spawns.
        /// </summary>
        enum EffectType
        {
            Spawn,
            FigureChange,
            HideCube,
            WrongCube,
            Destroy,
        }

        /// <summary>
        /// States of the task.
        /// </summary>
        public enum TaskState
        {
            Idle,
            Spawn,
            Remember,
            Shrink,
            Add,
            Expand,
            Solve,
            SelectedWrong,
            SelectedCorrect,
            FinalAnimation,

        }
        #endregion
        #region Logic
        /// <summary>
        /// Rotation of the whole figure; swipes, orientation and random turns all go through this.
        /// </summary>
        Quaternion CubesRootLocalRotation
        {
            get { return cubesRoot.localRotation; }
            set { cubesRoot.localRotation = value; }
        }
        /// <summary>
        /// Cube counts are floored to integers; the remember time is taken as is.
        /// </summary>
        public override void SetupDifficulties(ParamsVector taskParams)
        {
            base.SetupDifficulties(taskParams);

            numCubesInitial = taskParams.GetAsFloorToInt(KnownParams.GolemSoul.NumCubes);
            numCubesAdditional = taskParams.GetAsFloorToInt(KnownParams.GolemSoul.NumCubesAdd);
            rememberTime = taskParams.GetAsFloat(KnownParams.GolemSoul.RememberTime);
        }

        /// <summary>
        /// The input listener is registered before Run so swipes and clicks reach the task from its
        /// first frame.
        /// </summary>
        public override void BeginTask()
        {
            base.BeginTask();
            InputController.Instance.AddListener(this);

            // The generator is created once and kept for later runs of the same component.
            if (generator == null)
            {
                // Using sequential cube generation
                // You can easily select another method if it is more suitable
                generator = new GolemSoulSequentialGenerator();
            }

            debugEnableFixedFigure = false;
            Run();
        }

        public override void EndTask(bool wasTerminated)
        {
            // Switching to Idle first makes later Update calls do nothing while the task shuts
            // down.
            SetState(TaskState.Idle);

            PlayAudio(new HeroesAudio(EventSource.CogTask, "golem_soul_end", speaker));
            InputController.Instance.RemoveListener(this);

            // Stops any swipe animation so UpdateRotation stops writing to the recycled figure.
            isRotating = false;
            cubesPrefabs.RecycleAll();
            effectsPrefabs.RecycleAll();

            base.EndTask(wasTerminated);
        }

        /// <summary>
        /// Terminating always ends the task with wasTerminated set to true.
        /// </summary>
        public override void TerminateTask()
        {
            base.TerminateTask();
            EndTask(true);
        }

        /// <summary>
        /// Both operands are doubles, so zero additional cubes gives NaN or infinity rather than an
        /// exception; with 4 additional and 3 found the score is 0.75.
        /// </summary>
        public override double GetScore()
        {
            return (double)(numCubesFound) / (double)(numCubesAdditional);
        }

        public override Vector3 GetFinalPosition()
        {
            return cubesRoot.transform.position;
        }

        /// <summary>
        /// Launch new random task
        /// </summary>
        public void Run()
        {
            // Counters are reset before Spawn so a new run starts from zero trials and zero finds.
            numTrials = 0;
            numCubesFound = 0;
            Spawn();

            SetState(TaskState.Spawn);

            respawn = false;
        }


        /// <summary>
        /// Places a cube at its grid coordinates scaled by the cube size, plus currentOffset;
        /// coords (1, 0, -2) with size 2 give local position (2, 0, -4) plus the offset. Only
        /// reparents when a parent is given.
        /// </summary>
        GolemSoulCube MakeCube(CubicCoords c, Transform parent = null)
        {
            GolemSoulCube cube = cubesPrefabs.Spawn<GolemSoulCube>(0);

            Vector3 pos = new Vector3(c.i, c.j, c.k);
            pos *= cube.size;

            if (parent != null)
            {
                cube.transform.SetParent(parent, false);
            }
            cube.transform.localPosition = currentOffset + pos;

            return cube;
        }
        /// <summary>
        /// Spawns a cube in set position
        /// </summary>
        /// <param name="c">Coords of cube.</param>
        /// <param name="additional">True if new cube must get actual color for refreshing.</param>
        /// <returns>Spawned cube.</returns>
        GolemSoulCube AddCube(CubicCoords c, bool additional)
        {
            // The cube joins the cubes list before Init, so every tracked cube is initialized with
            // this task and its coords.
            GolemSoulCube cube = MakeCube(c, null);
            cubes.Add(cube);

            cube.Init(this, additional, c);

            return cube;
        }

        /// <summary>
        /// Spawns an effect by enum index; with a target, converts the target's world position into
        /// the pool's local space so the effect appears on it.
        /// </summary>
        ParticleSystem GetEffect(EffectType type, Transform target = null)
        {
            ParticleSystem p = effectsPrefabs.Spawn<ParticleSystem>((int)type);
            if (target != null)
            {
                p.transform.localPosition = effectsPrefabs.transform.InverseTransformPoint(target.position);
            }
            return p;
        }

        /// <summary>
        /// Rounds each component to the nearest integer, e.g. (0.6, -1.4, 2.2) becomes (1, -1, 2).
        /// </summary>
        CubicCoords CubicCoordsFromVector(Vector3 v)
        {
            return new CubicCoords(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
        }

        /// <summary>
        /// Generates a new random figure and spawns it.
        /// </summary>
        void Spawn()
        {
            // Rotation and scale are reset so a previous final animation or swipe does not carry
            // over into the new figure.
            CubesRootLocalRotation = Quaternion.identity;
            cubesRoot.localScale = Vector3.one;

            cubesPrefabs.RecycleAll();
            effectsPrefabs.RecycleAll();

            cubes.Clear();

            // Must be zero while the sample cubes are made so CenterCubes measures their raw grid
            // positions.
            currentOffset = Vector3.zero;

            // Each component lies in -5 to 4; this shift is only applied to the fixed debug
            // figure.
            CubicCoords offset = new CubicCoords(UnityEngine.Random.Range(-5, 5), UnityEngine.Random.Range(-5, 5), UnityEngine.Random.Range(-5, 5));

            // The fixed figure replaces both cube counts with the lengths of the debug arrays.
            if (debugEnableFixedFigure)
            {
                coordsList = new List<CubicCoords>();

                numCubesInitial = debugFixedFigure.Length;
                foreach (var v in debugFixedFigure)
                {
                    coordsList.Add(CubicCoordsFromVector(v) + offset);
                }
                numCubesAdditional = debugFixedAdd.Length;
                foreach (var v in debugFixedAdd)
                {
                    coordsList.Add(CubicCoordsFromVector(v) + offset);
                }
            }
            else
            {
                // The generated list holds the sample first and the additions after it;
                // SpawnAdditional reads the tail by index.
                coordsList = generator.Generate(numCubesInitial + numCubesAdditional);
            }

            // Only the first numCubesInitial coordinates become visible cubes and the reference
            // sample for TryCube.
            coordsSource.Clear();
            for (int i = 0; i < numCubesInitial; ++i)
            {
                CubicCoords c = coordsList[i];
                AddCube(c, false);
                coordsSource.Add(c);
            }

            // Centers the sample around the root and keeps the shift so additions made later by
            // MakeCube line up with it.
            currentOffset = CenterCubes(cubesPrefabs.AllSpawned);

            ParticleSystem p = GetEffect(EffectType.Spawn, null);
            p.Play();
        }


        /// <summary>
        /// Adds additional generated cubes.
        /// </summary>
        /// <param name="orientAdditionalToPlayer">True to rotate to player.</param>
        void SpawnAdditional(bool orientAdditionalToPlayer = true)
        {
            // Grid of generated cubes, queried for which sides each new cube can be seen from.
            CubicArray cubes = generator.GetCubes();
            // Visibility data is only gathered when the additions must be turned toward the
            // player.
            if (orientAdditionalToPlayer)
            {
                visibleList.Clear();
                sidesArray = CollectionsExtensions.EnsureLength(sidesArray, 6, true);
            }
            // Additional cubes come from coordsList right after the sample, so index
            // numCubesInitial + i.
            for (int i = 0; i < numCubesAdditional; ++i)
            {
                CubicCoords c = coordsList[numCubesInitial + i];
                GolemSoulCube cube = AddCube(c, true);
                if (!orientAdditionalToPlayer)
                {
                    continue;
                }

                // Each side returned by RaycastSides raises that side's count and records the
                // cube-side pair for FindOrientation.
                foreach (var side in cubes.RaycastSides(c))
                {
                    sidesArray[(int)side] += 1;
                    visibleList.Add(new KeyValuePair<GolemSoulCube, CubeSide>(cube, side));
                }
            }

            // Cleared so the tutorial falls back to the nearest added cube when no orientation was
            // chosen.
            frontOrientedCube = null;

            if (orientAdditionalToPlayer)
            {
                GolemSoulCube bestCube; CubeSide bestSide;
                FindOrientation(out bestCube, out bestSide);
                if (bestSide != CubeSide.Invalid)
                {
                    frontOrientedCube = bestCube;
                    RotateToCubeSide(bestCube, bestSide);
                }
            }
            else if (!debugEnableFixedFigure)
            {
                // Without orientation the figure gets a random turn, so the player must recognize
                // the sample from a new angle.
                RotateRandom();
            }
        }

        /// <summary>
        /// Chooses a side to face the player: for each visible side, the added cube closest to that
        /// side, then the sides whose cube sticks out furthest from the figure's bound, with ties
        /// picked at random.
        /// </summary>
        void FindOrientation(out GolemSoulCube cubeSelected, out CubeSide sideSelected)
        {
            var cubes = generator.GetCubes();

            // Slots indexed by CubeSide; a side with no visible cube keeps whatever entry this
            // array holds for it.
            sidesNearestCubes = CollectionsExtensions.EnsureLength(sidesNearestCubes, 6, true);

            // First pass: for each side seen at least once, keep the visible cube with the
            // smallest DistanceFromSide.
            for (int i = 0; i < sidesArray.Length; ++i)
            {
                if (sidesArray[i] <= 0)
                {
                    sidesArray[i] = -1;
                    continue;
                }

                int nearestDist = -1;
                foreach (KeyValuePair<GolemSoulCube, CubeSide> pair in visibleList)
                {
                    if ((int)pair.Value != i) { continue; }
                    CubicCoords c = pair.Key.Coords;
                    int dist = c.DistanceFromSide(pair.Value, cubes.Size);
                    if (nearestDist == -1 || nearestDist > dist)
                    {
                        nearestDist = dist;
                        sidesNearestCubes[i] = pair.Key;
                    }
                }
            }

            // Second pass overwrites sidesArray with outstanding distances; a side only keeps its
            // value when it is at least the running maximum. Values [2, _, 3, 1, 3, _] leave [2,
            // Min, 3, Min, 3, Min] with max 3.
            int maxOutstand = int.MinValue;
            int j = 0;
            foreach (GolemSoulCube c in sidesNearestCubes)
            {
                sidesArray[j] = int.MinValue;
                if (c != null)
                {
                    CubeSide side = (CubeSide)j;
                    int bound = cubes.BoundOfSide(side);
                    int outstand = c.Coords.OutstandingDistance(side, bound);
                    if (maxOutstand <= outstand)
                    {
                        maxOutstand = outstand;
                        sidesArray[j] = outstand;
                    }
                }
                ++j;
            }

            int newSide;
            // Only entries equal to the final maximum qualify, so in the example sides 2 and 4 are
            // candidates and side 0, though it holds 2, is not.
            RandomPicker<int>.PickRandomElement(sidesArray, (int val) => { return val == maxOutstand; }, out newSide);
            // A negative index from the picker means no side was chosen; the method logs an error
            // and returns Invalid.
            if (newSide >= 0)
            {
                cubeSelected = sidesNearestCubes[newSide];
                sideSelected = (CubeSide)newSide;

                // The chosen side is stored on the cube as its preferred side.
                cubeSelected.SidePreferred = sideSelected;

                RotateToCubeSide(cubeSelected, sideSelected);
            }
            else
            {
                UnityEngine.Debug.LogError("WTF WTF WTF WTF WTF Nearest cube not found");
                cubeSelected = null;
                sideSelected = CubeSide.Invalid;
            }
        }

        /// <summary>
        /// Rotates the whole figure to look at specified side.
        /// </summary>
        /// <param name="cube"></param>
        /// <param name="side"></param>
        void RotateToCubeSide(GolemSoulCube cube, CubeSide side)
        {
            // The rotation depends only on the side; Back keeps the identity rotation and the
            // other sides turn by 90 or 180 degrees.
            switch (side)
            {
                case CubeSide.Left:
                    CubesRootLocalRotation = Quaternion.Euler(0f, -90f, 0f);
                    break;
                case CubeSide.Right:
                    CubesRootLocalRotation = Quaternion.Euler(0f, 90f, 0f);
                    break;
                case CubeSide.Bottom:
                    CubesRootLocalRotation = Quaternion.Euler(90f, 0f, 0f);
                    break;
                case CubeSide.Top:
                    CubesRootLocalRotation = Quaternion.Euler(-90f, 0f, 0f);
                    break;
                case CubeSide.Forward:
                    CubesRootLocalRotation = Quaternion.Euler(0f, 180f, 0f);
                    break;
                case CubeSide.Back:
                    CubesRootLocalRotation = Quaternion.Euler(0f, 0f, 0f);
                    break;
                default: break;
            }
        }

        void RotateRandom()
        {
            // Random.Range with ints excludes 8, so each angle is a multiple of 45 from 0 to 315,
            // e.g. 3 gives 135.
            float rotY = UnityEngine.Random.Range(0, 8) * 45;
            float rotX = UnityEngine.Random.Range(0, 8) * 45;

            var rotCurr = CubesRootLocalRotation;

            Quaternion dY = Quaternion.AngleAxis(rotY, Vector3.up);
            Quaternion dX = Quaternion.AngleAxis(rotX, Vector3.left);

            // Premultiplying applies the pitch and then the yaw in the parent's axes, on top of
            // the current rotation.
            CubesRootLocalRotation = dY * dX * rotCurr;
        }

        /// <summary>
        /// Set current state of the task.
        /// Automatically resets timer and plays audio.
        /// </summary>
        /// <param name="newState"></param>
        void SetState(TaskState newState)
        {
            // Only Spawn, Shrink and Expand have a sound on entry.
            string audioKey = null;
            switch (newState)
            {
                case TaskState.Spawn: audioKey = "golem_soul_sample_cubes_appearing"; break;
                case TaskState.Shrink: audioKey = "golem_soul_cubes_disappearing"; break;
                case TaskState.Expand: audioKey = "golem_soul_task_cubes_appearing"; break;
            }

            if (audioKey != null)
            {
                PlayAudio(new HeroesAudio(EventSource.CogTask, audioKey, speaker));
            }

            // Zeroing the timer here is what lets each Update handler measure its phase from the
            // moment of the switch.
            state = newState;
            timer = 0f;

            // Entering Shrink also plays the figure-change effect.
            if (newState == TaskState.Shrink)
            {
                ParticleSystem p = GetEffect(EffectType.FigureChange, null);
                p.Play();
            }
        }

        /// <summary>
        /// Recalculates positions of cubes to make them rotate around center.
        /// </summary>
        /// <param name="cubes">Cubes to center.</param>
        Vector3 CenterCubes(IEnumerable<Transform> cubes)
        {
            // Computes the bounding box of the local positions; the first cube seeds min and max.
            // With no cubes the shift is zero.
            Vector3 min = Vector3.zero;
            Vector3 max = Vector3.zero;

            bool first = true;
            foreach (var cube in cubes)
            {
                Vector3 pos = cube.localPosition;
                if (first)
                {
                    min = max = pos;
                    first = false;
                    continue;
                }
                min = Vector3.Min(min, pos);
                max = Vector3.Max(max, pos);
            }
            // The shift that moves the box center to the origin: x positions 0 to 4 give -2,
            // moving the cubes to -2..2.
            var newCenter = -0.5f * (max + min);
            foreach (var cube in cubes)
            {
                cube.Translate(newCenter);
            }

            return newCenter;
        }


        /// <summary>
        /// Runs the debug respawn if requested, advances the shared timer, dispatches to the
        /// current state's handler, then advances any swipe rotation.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            // Respawn skips the state handlers for this frame and leaves the task in Idle.
            if (respawn)
            {
                respawn = false;
                Spawn();
                SetState(TaskState.Idle);

                return;
            }

            timer += Time.deltaTime;

            switch (state)
            {
                case TaskState.Idle: break;
                case TaskState.Spawn: UpdateSpawn(); break;
                case TaskState.Remember: UpdateRemember(); break;
                case TaskState.Shrink: UpdateShrink(); break;
                case TaskState.Add: UpdateAdd(); break;
                case TaskState.Expand: UpdateExpand(); break;
                case TaskState.Solve: UpdateSolve(); break;
                case TaskState.SelectedWrong: UpdateSelectedWrong(); break;
                case TaskState.SelectedCorrect: UpdateSelectedCorrect(); break;
                case TaskState.FinalAnimation: UpdateFinalAnimation(); break;
                default: break;
            }

            // Rotation advances outside the state switch so a swipe animation finishes whatever
            // state follows.
            UpdateRotation();
        }

        /// <summary>
        /// Shrinks the whole figure from the current state and plays the destroy effect before the
        /// task ends.
        /// </summary>
        void LaunchFinalAnimation()
        {
            SetState(TaskState.FinalAnimation);
            timer = 0f;

            var particles = GetEffect(EffectType.Destroy);
            particles.Play();
        }
        /// <summary>
        /// Scales the root from full size toward minScale over timeFinalAnimation and ends the task
        /// once that time has passed.
        /// </summary>
        void UpdateFinalAnimation()
        {
            // Clamped so the curve is never evaluated past its end; 1 second into 2 gives t = 0.5.
            var t = Mathf.Clamp01(timer / timeFinalAnimation);

            float scale = finalScaleCurve.Evaluate(t);

            cubesRoot.localScale = Vector3.Lerp(Vector3.one, minScale, scale);

            if (timer >= timeFinalAnimation)
            {
                EndTaskNormally();
            }
        }

        /// <summary>
        /// Grows the figure from minScale to full size over timeSpawn, then snaps to full scale,
        /// enters Remember and shows the first tutorial step.
        /// </summary>
        void UpdateSpawn()
        {
            // With timeSpawn at zero and a positive frame time, t is infinite, so the branch below
            // runs on the first frame.
            float t = timer / timeSpawn;
            if (t < 1f)
            {
                cubesRoot.localScale = Vector3.Lerp(minScale, Vector3.one, scaleCurve.Evaluate(t));
            }
            else
            {
                cubesRoot.localScale = Vector3.one;
                SetState(TaskState.Remember);

                TutorialStepSpawn();
            }
        }

        /// <summary>
        /// Moves to Shrink once rememberTime has elapsed; OnClick can cut this short.
        /// </summary>
        void UpdateRemember()
        {
            if (timer >= rememberTime)
            {
                SetState(TaskState.Shrink);
            }


        }

        /// <summary>
        /// Shrinks the sample to minScale over timeSpawn, then enters Add while the figure is at
        /// its smallest.
        /// </summary>
        void UpdateShrink()
        {
            float t = timer / timeSpawn;
            if (t < 1f)
            {
                cubesRoot.localScale = Vector3.Lerp(Vector3.one, minScale, scaleCurve.Evaluate(t));
            }
            else
            {
                cubesRoot.localScale = minScale;
                SetState(TaskState.Add);
            }
        }

        /// <summary>
        /// Runs for a single frame: spawns the additions while the figure is shrunk, then starts
        /// Expand.
        /// </summary>
        void UpdateAdd()
        {
            SpawnAdditional(nextAdditionOrient);
            // The orientation request set by the tutorial only applies to the addition right after
            // it.
            nextAdditionOrient = false;
            SetState(TaskState.Expand);
        }

        /// <summary>
        /// Regrows the figure with the additions over timeSpawn, then recolors cubes, opens the
        /// first trial and shows the selection step.
        /// </summary>
        void UpdateExpand()
        {
            float t = timer / timeSpawn;
            if (t < 1f)
            {
                cubesRoot.localScale = Vector3.Lerp(minScale, Vector3.one, scaleCurve.Evaluate(t));
            }
            else
            {
                // The scale is snapped to exactly one since the last frame of the curve may stop
                // short of it.
                cubesRoot.localScale = Vector3.one;
                RefreshCubesColors();
                SetState(TaskState.Solve);

                TrialStart();
                TrialWaitAnswer();

                TutorialStepSelect();
            }
        }

        /// <summary>
        /// Solve only waits; progress comes from OnCubeClicked.
        /// </summary>
        void UpdateSolve()
        {

        }

        /// <summary>
        /// Editor only: the back-quote key clicks the first added cube found in the cubes list.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        void UpdateSelectDebug()
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.BackQuote))
            {
                OnCubeClicked(cubes.Find((GolemSoulCube cube) => { return cube.IsAdded; }));
            }
        }

        /// <summary>
        /// Keeps the wrong cube shown for timeWrong seconds, then closes the trial.
        /// </summary>
        void UpdateSelectedWrong()
        {
            if (timer >= timeWrong)
            {
                EndTrial();
            }
        }

        /// <summary>
        /// Shrinks only the selected cube over timeSpawn; afterwards it is recycled and removed,
        /// and a tutorial step whose completion calls EndTrial is shown.
        /// </summary>
        void UpdateSelectedCorrect()
        {
            float t = timer / timeSpawn;
            if (t < 1f)
            {
                selectedCube.myTransform.localScale = Vector3.Lerp(Vector3.one, minScale, scaleCurve.Evaluate(t));
            }
            else
            {
                cubesPrefabs.Recycle(selectedCube);
                cubes.Remove(selectedCube);
                // The first find shows the longer guidance step; later finds show the short
                // right-answer step.
                if (numCubesFound == 1)
                {
                    TutorialStepFind();
                }
                else
                {
                    TutorialStepRight();
                }

            }
        }

        /// <summary>
        /// Recolors all cubes, counts the answer, and either starts the next trial in Solve or
        /// shows the closing step. With 4 additions and 3 right plus 1 wrong answer, the fourth
        /// call ends the task.
        /// </summary>
        void EndTrial()
        {
            RefreshCubesColors();
            numTrials++;
            if (numTrials >= numCubesAdditional)
            {
                TutorialStepFinal();
            }
            else
            {
                SetState(TaskState.Solve);
                TrialStart();
                TrialWaitAnswer();
            }
        }

        /// <summary>
        /// Interpolates from rotSrc to rotDest over timeRotate with curveRotation, then snaps to
        /// the target and advances the tutorial by swipe direction.
        /// </summary>
        void UpdateRotation()
        {
            if (isRotating)
            {
                // Uses its own timer, so state changes during a swipe do not restart the
                // animation.
                rotateTimer += Time.deltaTime;

                float t = (rotateTimer / timeRotate);
                if (t < 1f)
                {
                    CubesRootLocalRotation = Quaternion.Lerp(rotSrc, rotDest, curveRotation.Evaluate(t));
                }
                else
                {
                    CubesRootLocalRotation = rotDest;
                    isRotating = false;

                    if (rotatingVert)
                    {
                        TutorialStepAdd();
                    }
                    else
                    {
                        TutorialStepRotateVert();
                    }

                }
            }
        }

        /// <summary>
        /// Calls UpdateColor on every tracked cube.
        /// </summary>
        void RefreshCubesColors()
        {
            foreach (var cube in cubes)
            {
                cube.UpdateColor();
            }
        }
        #endregion

        #region Game
        /// <summary>
        /// True if player can interact with cubes at this moment.
        /// </summary>
        public bool CanInteract
        {
            // True only in Solve.
            get { return state == TaskState.Solve; }
        }

        /// <summary>
        /// Checks whether the player can rotate the cube root.
        /// </summary>
        /// <returns>True if player can rotate figure now.</returns>
        bool CanRotate()
        {
            // Swipes during an animation are ignored, not queued.
            if (isRotating)
            {
                return false;
            }
            // Rotation is allowed only while memorizing or solving.
            switch (state)
            {
                case TaskState.Remember:
                case TaskState.Solve: return true;
                default: return false;
            }

        }

        /// <summary>
        /// Plays the selection sound on the hovered cube's own speaker.
        /// </summary>
        public void OnCubeHighlight(GolemSoulCube cube)
        {
            PlayAudio(new HeroesAudio(EventSource.CogTask, "golem_soul_selecting_soul", cube.speaker));
        }


        /// <summary>
        /// Removes the tested coordinate from the current figure and checks whether the sample
        /// still fits at some translation. Any cube, sample or added, is right when the sample
        /// survives its removal.
        /// </summary>
        bool TryCube(CubicCoords cc)
        {
            // Every coordinate equal to the tested one is skipped; the rest form the candidate
            // figure and its bounds.
            coordsTemp.Clear();
            CubicCoords minA = new CubicCoords(int.MaxValue);
            CubicCoords maxA = new CubicCoords(int.MinValue);
            foreach (var c in coordsList)
            {
                if (c == cc) { continue; }
                coordsTemp.Add(c);
                minA.AllMin(c);
                maxA.AllMax(c);
            }


            // Bounds of the sample figure, recomputed on each check.
            CubicCoords minB = new CubicCoords(int.MaxValue);
            CubicCoords maxB = new CubicCoords(int.MinValue);
            foreach (var c in coordsSource)
            {
                minB.AllMin(c);
                maxB.AllMax(c);
            }

            // If the remaining figure is smaller than the sample along any axis, no translation
            // can fit it.
            CubicCoords szB = CubicCoords.SizeOfBounds(minB, maxB);
            CubicCoords szA = CubicCoords.SizeOfBounds(minA, maxA);

            if (szA.i < szB.i || szA.j < szB.j || szA.k < szB.k)
            {
                return false;
            }

            // Shift ranges per axis: a sample spanning x 0..1 inside a figure spanning x 3..5
            // gives i from 3 to 4, two candidate shifts.
            int startI = minA.i - minB.i, endI = maxA.i - maxB.i;
            int startJ = minA.j - minB.j, endJ = maxA.j - maxB.j;
            int startK = minA.k - minB.k, endK = maxA.k - maxB.k;

            // Tries every shift in the box; only translations are checked, so the sample must
            // appear in its original orientation.
            for (int i = startI; i <= endI; ++i)
            {
                for (int j = startJ; j <= endJ; ++j)
                {
                    for (int k = startK; k <= endK; ++k)
                    {
                        bool fail = false;
                        // A shift works only if every sample coordinate, offset by it, is present
                        // in the remaining figure.
                        foreach (var c in coordsSource)
                        {
                            if (!CubicCoords.CoordInList(c, coordsTemp, i, j, k))
                            {
                                fail = true;
                                break;
                            }
                        }
                        if (!fail) { return true; }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Called when any cube is clicked.
        /// </summary>
        /// <param name="cube">Cube that was clicked.</param>
        public void OnCubeClicked(GolemSoulCube cube)
        {
            // Clicks outside Solve are ignored, so one answer is taken per trial.
            if (state != TaskState.Solve) { return; }
            bool correct = TryCube(cube.Coords);

            ParticleSystem p;

            if (correct)
            {
                // Only the first matching coordinate is removed, so later checks run on the figure
                // without this cube.
                int cubeIndex = -1;
                for (int i = 0; i < coordsList.Count; ++i)
                {
                    if (coordsList[i] == cube.Coords)
                    {
                        cubeIndex = i;
                        break;
                    }
                }
                // Removing it here makes the next TryCube test against the reduced figure.
                coordsList.RemoveAt(cubeIndex);

                selectedCube = cube;
                SetState(TaskState.SelectedCorrect);

                numCubesFound++;
                PlayAudio(new HeroesAudio(EventSource.CogTask, "golem_soul_destroy_stone", cube.speaker));
                PlayMiaReaction(new HeroesMiaReactions(EventSource.CogTask, "RightAnswer"));

                // The base task records one right answer; the wrong branch records one wrong
                // answer with (0, 1).
                TrialFinish(1, 0);

                p = GetEffect(EffectType.HideCube, cube.transform);

            }
            else
            {
                selectedCube = cube;
                cube.SetWrong();
                SetState(TaskState.SelectedWrong);

                PlayAudio(new HeroesAudio(EventSource.CogTask, "golem_soul_wrong_stone", cube.speaker));
                PlayMiaReaction(new HeroesMiaReactions(EventSource.CogTask, "WrongAnswer"));

                TrialFinish(0, 1);

                p = GetEffect(EffectType.WrongCube, cube.transform);
            }

            p.Play();
        }

        /// <summary>
        /// Rotates cube root by 45 degrees around axis.
        /// </summary>
        /// <param name="axis"></param>
        void StartRotating(Vector3 axis, bool vert = false)
        {
            PlayAudio(new HeroesAudio(EventSource.CogTask, "golem_soul_rotating_cubes", speaker));

            // Each swipe turns the figure 45 degrees more about the given axis.
            var rotCurr = CubesRootLocalRotation;
            var rot45 = Quaternion.AngleAxis(45, axis);

            rotSrc = CubesRootLocalRotation;
            // Premultiplying applies the turn in the parent's axes, so a swipe acts the same way
            // however the figure is already turned.
            rotDest = rot45 * rotCurr;
            rotateTimer = 0f;
            isRotating = true;
            rotatingVert = vert;
        }

        /// <summary>
        /// Left swipe turns about up, right about down, up swipe about left, down about right;
        /// vertical swipes set the flag that picks the next tutorial step.
        /// </summary>
        public void OnSwipeLeft()
        {
            if (!CanRotate()) { return; }
            StartRotating(Vector3.up);
        }

        public void OnSwipeRight()
        {
            if (!CanRotate()) { return; }
            StartRotating(Vector3.down);
        }

        public void OnSwipeUp()
        {
            if (!CanRotate()) { return; }
            StartRotating(Vector3.left, true);
        }

        public void OnSwipeDown()
        {
            if (!CanRotate()) { return; }
            StartRotating(Vector3.right, true);
        }

        /// <summary>
        /// A click only works while memorizing and skips the rest of rememberTime.
        /// </summary>
        public void OnClick()
        {
            if (state != TaskState.Remember) { return; }

            SetState(TaskState.Shrink);
        }

        #endregion

        #region Tutorial

        /// <summary>
        /// First tutorial step, marked at the origin; it disables all input on start and leads into
        /// the horizontal rotation step.
        /// </summary>
        void TutorialStepSpawn()
        {
            TutorialMarker marker = new TutorialMarker(highlight, Vector3.zero);
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "GolemSoul001AboutTask", marker);

            step.Start += InputController.Instance.DisableAllInput;
            step.Complete += TutorialStepRotateHor;

            ShowTutorial(step);
        }

        /// <summary>
        /// Lets only left and right swipes on this task through, marked as triggers; the finished
        /// rotation then leads to the vertical step through UpdateRotation.
        /// </summary>
        void TutorialStepRotateHor()
        {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "GolemSoul002AboutTask", null,swipeLeftRightHint);

            step.Waiting += () =>
            {
                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(new InputFilter { Listener = this, Type = InputType.SwipeLeft, IsTrigger =  true}, false);
                InputController.Instance.AddFilter(new InputFilter { Listener = this, Type = InputType.SwipeRight, IsTrigger = true }, false);
            };

            ShowTutorial(step);
        }

        /// <summary>
        /// Same as the horizontal step, but for up and down swipes; a finished vertical rotation
        /// leads to TutorialStepAdd.
        /// </summary>
        void TutorialStepRotateVert()
        {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "GolemSoul003AboutTask", null,swipeUpDownHint);

            step.Start += InputController.Instance.DisableAllInput;
            step.Waiting += () =>
            {
                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(new InputFilter { Listener = this, Type = InputType.SwipeUp, IsTrigger = true }, false);
                InputController.Instance.AddFilter(new InputFilter { Listener = this, Type = InputType.SwipeDown, IsTrigger = true }, false);
            };

            ShowTutorial(step);
        }

        /// <summary>
        /// On start, asks that the next addition be turned toward the player, and then lets only a
        /// click through so OnClick can start Shrink.
        /// </summary>
        void TutorialStepAdd()
        {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "GolemSoul004AboutTask", null, tapToContinueHint);

            step.Start += () =>
            {
                InputController.Instance.DisableAllInput();
                nextAdditionOrient = true;
            };
            step.Waiting += () =>
            {
                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(this, InputType.Click, true);
            };

            ShowTutorial(step);
        }

        /// <summary>
        /// Points the highlight at the oriented added cube or, without one, at the added cube
        /// nearest the main camera, and lets only hover and click events for that cube through.
        /// </summary>
        void TutorialStepSelect()
        {
            GolemSoulCube target = frontOrientedCube;

            if (target == null)
            {
                Vector3 camPos = Camera.main.transform.position;

                float dist = -1f;

                foreach (var cube in cubes)
                {
                    if (!cube.IsAdded) { continue; }
                    float d = Vector3.Distance(cube.myTransform.position, camPos);
                    if (dist < 0 || d < dist)
                    {
                        dist = d;
                        target = cube;
                    }
                }
            }

            Vector3 tPos = target.myTransform.position;
            highlight.transform.position = tPos;
            highlight.StartSize = 3f;
            TutorialMarker marker = new TutorialMarker(new TutorialHighlight[] { highlight }, tPos);
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "GolemSoul005AboutTask", marker, selectExtraStoneHint);

            step.Start += InputController.Instance.DisableAllInput;
            // Unlike the other steps, filters are added without clearing existing ones first.
            step.Waiting += () =>
            {
                InputController.Instance.AddFilter(new InputFilter { Listener = target, Type = InputType.CursorOut }, false);
                InputController.Instance.AddFilter(new InputFilter { Listener = target, Type = InputType.CursorOver }, false);
                InputController.Instance.AddFilter(new InputFilter { Listener = target, Type = InputType.CursorClick, IsTrigger = true  }, false);

            };

            ShowTutorial(step);
        }

        /// <summary>
        /// After the first find, opens all input for this task and for every added cube still
        /// present, and resumes trials through EndTrial on completion.
        /// </summary>
        void TutorialStepFind()
        {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "GolemSoul006AboutTask", null, findExtraStoneHint);

            step.Start += InputController.Instance.DisableAllInput;
            step.Waiting += () =>
            {
                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(this, InputType.Any, false);
                foreach (var c in cubes)
                {
                    if (!c.IsAdded) { continue; }
                    InputController.Instance.AddFilter(c, InputType.Any, false);
                }

            };
            // EndTrial continues the trial loop once the step is done.
            step.Complete += EndTrial;

            ShowTutorial(step);
        }

        /// <summary>
        /// Short confirmation after a later right answer; completion resumes trials through
        /// EndTrial.
        /// </summary>
        void TutorialStepRight()
        {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "GolemSoul007RightAnswer");
            
            step.Complete += EndTrial;

            ShowTutorial(step);
        }

        /// <summary>
        /// Shows the wrong-answer step and resumes trials through EndTrial when it completes.
        /// </summary>
        void TutorialStepWrong()
        {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "GolemSoul009WrongAnswer");

            step.Complete += EndTrial;

            ShowTutorial(step);
        }

        /// <summary>
        /// Closing step: when it completes, the final animation starts and input filters are
        /// cleared.
        /// </summary>
        void TutorialStepFinal()
        {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "GolemSoul008TaskEnd");

            // Subscribed only when the step starts, so on completion ClearFilters runs after
            // LaunchFinalAnimation, which was added first.
            step.Start += () =>
            {
                step.Complete += InputController.Instance.ClearFilters;
            };

            step.Complete += LaunchFinalAnimation;
            ShowTutorial(step);
        }
        #endregion

        #region deprecated
        /// <summary>
        /// Reports this task as the GolemSoul kind.
        /// </summary>
        public override CogTaskKind GetKind()
        {
            return CogTaskKind.GolemSoul;
        }
        #endregion
    }
}
