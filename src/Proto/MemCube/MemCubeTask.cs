/*
 * Runs a spatial memory round on a cube of tiles. Spawn builds all six faces, gives the first
 * ActiveEdges side faces a connected cluster of targets, and starts RotateToEdge. RotateToEdge
 * shows each face's targets as blank tiles for a moment, turns the cube, then hides all targets
 * and enters Select. The player swipes to turn the cube and clicks tiles; OnStimulusClick counts
 * hits and spends one trial per click until none remain, and then OnComplete runs EndTask and
 * BeginTask for a new round. Later faces get either fresh clusters or a turned and shifted copy of
 * the previous face's pattern kept in Map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galtenor.Engine.Input;
using Galtenor.Proto.MemCube;
using Galtenor.Tools;
using UnityEngine;
using UnityEngine.UI;

using Rand = UnityEngine.Random;

namespace Galtenor.Proto.MemCube
{
    public class MemCubeTask : MonoBehaviour, IFilteredListener, IInputListener, IInputSwipeListener
    {
        public Material BlankMaterial;
        [Space(10)]
        public PrefabsPool Cube;
        [Space(10)]
        public Text TrialsText;
        public Text ProgressText;

        public int Size = 5;
        public int ActiveEdges = 4;
        public int TargetsPerEdge = 3;
        public bool IsTargetsUnique = true;
        [Space(10)]
        public float RememberTime = 1f;
        [Space(10)]
        public float RotationAngle = 90f;
        public float RotationTime = 0.5f;

        /// <summary>
        /// Trials is the clicks left and Revealed is the targets found; SetTrials and SetRevealed
        /// keep the on-screen texts in step with them.
        /// </summary>
        int Trials;
        int Revealed;
        int TrialsTotal;

        /// <summary>
        /// Set while RotateCube runs, so a swipe cannot start a second, overlapping turn.
        /// </summary>
        private bool IsRotating;
        TaskState State = TaskState.Idle;

        private Material[] EdgeMaterials;
        /// <summary>
        /// Indexed [edge, x, y], and only active edges are stored.
        /// </summary>
        MemCubeStimulus[,,] Stimuli;

        /// <summary>
        /// Target pattern of the last edge that got fresh targets; SetMapOnEdge transforms it in
        /// place for the edges that follow.
        /// </summary>
        TargetsMap Map;

        const int MAX_ACTIVE_EDGES = 4;
        List<MemCubeStimulus> Neighbours = new List<MemCubeStimulus>();

        #region Task Flow

        private void Awake()
        {
            ColorsProvider.AssignColoredMaterials(gameObject, BlankMaterial, out EdgeMaterials);
        }

        void Start()
        {
            BeginTask();
        }

        void BeginTask()
        {
            InputController.Instance.AddListener(this);
            // ActiveEdges is held to the four side faces, and TargetsPerEdge to the cells of one
            // face, which is at most 25 for Size 5.
            ActiveEdges = Mathf.Clamp(ActiveEdges, 0, MAX_ACTIVE_EDGES);
            TargetsPerEdge = Mathf.Clamp(TargetsPerEdge, 0, Size * Size);
            Spawn();
        }

        void EndTask()
        {
            InputController.Instance.RemoveListener(this);
            // Click is removed so that a tile the pool hands out again does not call
            // OnStimulusClick twice once Spawn subscribes anew.
            Cube.RecycleAll();
            foreach (var stimulus in Stimuli)
            {
                stimulus.Click -= OnStimulusClick;
            }
        }

        #endregion

        void SetState(TaskState state)
        {
            State = state;
        }

        void Spawn()
        {
            SetState(TaskState.Remember);
            IsRotating = false;
            // TrialsTotal must be set before SetRevealed prints it. For example, 4 edges with 3
            // targets each give 12 clicks and a 0/12 display.
            TrialsTotal = ActiveEdges * TargetsPerEdge;

            Cube.transform.localRotation = Quaternion.identity;

            SetRevealed(0);
            SetTrials(TrialsTotal);
            if (Stimuli == null || Stimuli.GetLength(0) != ActiveEdges || Stimuli.GetLength(1) != Size)
                Stimuli = new MemCubeStimulus[ActiveEdges, Size, Size];

            // Faces are built in enum order, so edge 0 (Front) has its targets and Map before any
            // later edge copies that Map.
            foreach (CubeSide side in Enum.GetValues(typeof(CubeSide)))
                CreateEdge(side);

            StartCoroutine(RotateToEdge());
        }

        /// <summary>
        /// The enum value is the edge index. Since ActiveEdges is at most 4, Top and Bottom are
        /// only ever built as blank tiles.
        /// </summary>
        enum CubeSide
        {
            Front,
            Right,
            Back,
            Left,
            Top,
            Bottom
        }

        enum TaskState
        {
            Idle,
            Remember,
            Select,
            Complete
        }

        void CreateEdge(CubeSide side)
        {
            int index = (int)side;
            // Inactive sides get BlankMaterial, no Click handler and no slot in Stimuli.
            bool isActive = index < ActiveEdges;

            // Tiles are one unit apart and centred; for Size 5, halfExtent is 2, giving coordinates
            // -2..2, and faces sit at ±2.5.
            float z = Size / 2f;
            float halfExtent = (Size - 1) * 0.5f;

            for (int x = 0; x < Size; x++)
                for (int y = 0; y < Size; y++)
                {
                    var stimulus = Cube.SpawnRandomOne<MemCubeStimulus>();
                    var tileTransform = stimulus.transform;

                    stimulus.name += string.Format(" {0} ({1},{2})", side, x, y);

                    // On the four side faces, these mappings make x grow rightward and y grow
                    // downward as seen from outside the face.
                    switch (side)
                    {
                        case CubeSide.Front: { tileTransform.localPosition = new Vector3(x - halfExtent, halfExtent - y, -z); } break;
                        case CubeSide.Back:
                            {
                                tileTransform.localRotation = Quaternion.Euler(0, 180, 0);
                                tileTransform.localPosition = new Vector3(halfExtent - x, halfExtent - y, z);
                            }
                            break;
                        case CubeSide.Left:
                            {
                                tileTransform.localRotation = Quaternion.Euler(0, 90, 0);
                                tileTransform.localPosition = new Vector3(-z, halfExtent - y, halfExtent - x);
                            }
                            break;
                        case CubeSide.Right:
                            {
                                tileTransform.localRotation = Quaternion.Euler(0, -90, 0);
                                tileTransform.localPosition = new Vector3(z, halfExtent - y, x - halfExtent);
                            }
                            break;
                        case CubeSide.Top:
                            {
                                tileTransform.localRotation = Quaternion.Euler(90, 0, 0);
                                tileTransform.localPosition = new Vector3(halfExtent - x, z, halfExtent - y);
                            }
                            break;
                        case CubeSide.Bottom:
                            {
                                tileTransform.localRotation = Quaternion.Euler(-90, 0, 0);
                                tileTransform.localPosition = new Vector3(halfExtent - x, -z, halfExtent - y);
                            }
                            break;
                    }

                    // The edge material passed here is what RestoreMaterial brings back when
                    // targets are hidden.
                    stimulus.Init(isActive ? EdgeMaterials[index] : BlankMaterial, new Vector2(x, y), isActive);

                    if (isActive)
                    {
                        stimulus.Click += OnStimulusClick;
                        Stimuli[index, x, y] = stimulus;
                    }
                }

            if (isActive)
            {
                // Edge 0 always gets a fresh pattern. Later edges get one only when
                // IsTargetsUnique is set; otherwise they reuse Map.
                if ((index == 0) || IsTargetsUnique)
                    SetTargetsOnEdge(index);
                else
                    SetMapOnEdge(index);
            }

        }

        /// <summary>
        /// Grows one connected cluster of TargetsPerEdge cells. The first is a random cell; each
        /// next one is drawn from the neighbours of cells already chosen, and redrawn while the
        /// pick is already a target. On Size 5, a first pick at (2,2) offers (1,2), (3,2), (2,1)
        /// and (2,3) for the second.
        /// </summary>
        void SetTargetsOnEdge(int index)
        {
            int remainingTargets = TargetsPerEdge;
            Neighbours.Clear();
            Map = new TargetsMap(Size);

            while (remainingTargets > 0)
            {
                remainingTargets--;

                MemCubeStimulus current;
                do
                {
                    if (Neighbours.Count == 0)
                        current = Stimuli[index, Rand.Range(0, Size), Rand.Range(0, Size)];
                    else
                        current = Neighbours[Rand.Range(0, Neighbours.Count)];
                }
                while (current.IsTarget);

                current.IsTarget = true;

                int x = (int)current.Position.x;
                int y = (int)current.Position.y;

                if (x > 0)
                    AddNeighbour(Stimuli[index, x - 1, y]);
                if (x < (Size - 1))
                    AddNeighbour(Stimuli[index, x + 1, y]);
                if (y > 0)
                    AddNeighbour(Stimuli[index, x, y - 1]);
                if (y < (Size - 1))
                    AddNeighbour(Stimuli[index, x, y + 1]);
                Map.Set(x, y);
            }
        }

        void AddNeighbour(MemCubeStimulus stimulus)
        {
            // Duplicates are skipped, but entries that later become targets stay in the list; the
            // do-while in SetTargetsOnEdge redraws past them.
            if (Neighbours.IndexOf(stimulus) < 0)
                Neighbours.Add(stimulus);
        }

        /// <summary>
        /// Map is changed in place, so with shared patterns edge 2 comes from edge 1's moved
        /// pattern, not straight from edge 0's.
        /// </summary>
        void SetMapOnEdge(int index)
        {
            Map.RandTransform();
            for (int x = 0; x < Size; x++)
                for (int y = 0; y < Size; y++)
                    Stimuli[index, x, y].IsTarget = Map.Check(x, y);

        }
        #region Rotation

        /// <summary>
        /// After RememberTime, an edge that is not the last triggers a left turn. The last edge
        /// instead spins the cube to an absolute 360 and hides all targets, and then Select begins.
        /// With RotationAngle 90 and 4 edges, three turns leave y at 270, so the last spin goes
        /// from 270 to 360, a quarter turn back to the start.
        /// </summary>
        IEnumerator RotateToEdge(int index = 0)
        {
            SetTargetsVisibilityOnEdge(index, true);
            yield return new WaitForSeconds(RememberTime);

            if (index < ActiveEdges - 1)
            {
                RotateLeft();
            }
            else
            {
                StartCoroutine(RotateCube(360, RotationTime, false));
                HideAllTargets();
            }

            yield return new WaitForSeconds(RotationTime);

            if (index < ActiveEdges - 1)
                StartCoroutine(RotateToEdge(++index));
            else
                SetState(TaskState.Select);
        }

        void HideAllTargets()
        {
            for (int z = 0; z < ActiveEdges; z++)
                SetTargetsVisibilityOnEdge(z, false);   // hide targets
        }

        /// <summary>
        /// Visible means blank: targets show as blank tiles among coloured ones, and hiding
        /// restores each tile's edge colour.
        /// </summary>
        void SetTargetsVisibilityOnEdge(int index, bool visible)
        {
            for (int x = 0; x < Size; x++)
                for (int y = 0; y < Size; y++)
                {
                    var current = Stimuli[index, x, y];
                    if (current.IsTarget)
                    {
                        if (visible)
                            current.SetMaterial(BlankMaterial);
                        else
                            current.RestoreMaterial();
                    }
                }
        }

        #endregion

        void OnStimulusClick(MemCubeStimulus stimulus)
        {
            if (State != TaskState.Select)
                return;
            if (stimulus.IsTarget)
            {
                SetRevealed(++Revealed);
                stimulus.Reveal(BlankMaterial);
            }
            // Every click in Select costs a trial, hit or miss. A hit tile is revealed and stops
            // raising Click, while a missed tile can be clicked again.
            SetTrials(--Trials);
            if (Trials == 0)
                StartCoroutine(OnComplete());
        }

        /// <summary>
        /// State stays Complete through both waits, so clicks do nothing until Spawn sets Remember.
        /// </summary>
        IEnumerator OnComplete()
        {
            SetState(TaskState.Complete);

            yield return new WaitForSeconds(1f);
            EndTask();
            yield return new WaitForSeconds(2f);
            BeginTask();
        }

        public void OnSwipeLeft()
        {
            if (State == TaskState.Select)
            {
                if (!IsRotating)
                {
                    RotateLeft();
                }
            }
        }

        public void OnSwipeRight()
        {
            if (State == TaskState.Select)
            {
                if (!IsRotating)
                {
                    RotateRight();
                }
            }
        }

        public void OnSwipeUp() { }

        public void OnSwipeDown() { }

        void RotateLeft()
        {
            StartCoroutine(RotateCube(RotationAngle, RotationTime));
        }

        void RotateRight()
        {
            StartCoroutine(RotateCube(-RotationAngle, RotationTime));
        }

        #region Common

        /// <summary>
        /// Lerps the Y Euler angle from its current value to angle, adding the current value first
        /// when relative. Clamping elapsed / time makes the last frame land exactly on the target.
        /// </summary>
        IEnumerator RotateCube(float angle, float time, bool relative = true)
        {
            IsRotating = true;

            float elapsed = 0f;
            Vector3 vect = Vector3.zero;
            float from = Cube.transform.localEulerAngles.y;

            if (relative)
                angle += from;

            while (elapsed < time)
            {
                elapsed += Time.deltaTime;

                vect.y = Mathf.Lerp(from, angle, Mathf.Clamp01(elapsed / time));
                Cube.transform.localRotation = Quaternion.Euler(vect);

                yield return new WaitForEndOfFrame();
            }

            IsRotating = false;
        }

        void SetTrials(int trials)
        {
            Trials = trials;
            TrialsText.text = trials.ToString();
        }

        void SetRevealed(int revealed)
        {
            Revealed = revealed;
            ProgressText.text = string.Format("{0}/{1}", revealed, TrialsTotal);
        }

        #endregion
    }

    /// <summary>
    /// Simple 2d grid of bits, with disordered data
    /// </summary>
    public struct TargetsMap
    {
        /// <summary>
        /// Cells hold 1 for a target and are indexed [x, y]. Rotate swaps in a new array, while the
        /// shifts edit this one.
        /// </summary>
        int[,] Map;
        int Size;

        public TargetsMap(int size)
        {
            Size = size;
            Map = new int[size, size];
        }

        public void Set(int x, int y)
        {
            Map[x, y] = 1;
        }

        public bool Check(int x, int y)
        {
            return Map[x, y] > 0;
        }

        public void RandTransform()
        {
            // Int Range excludes its maximum, so this makes 1 to 3 quarter turns, then 1 to Size/2
            // - 1 shifts. That is exactly one shift for Size 5, in one of four directions with
            // equal odds.
            int amount = Rand.Range(1, 4);
            while (amount > 0)
            {
                --amount;
                Rotate();
            }
            amount = Rand.Range(1, Size / 2);
            while (amount > 0)
            {
                --amount;
                if (Rand.value > 0.5f)
                    if (Rand.value > 0.5f)
                        TranslateUp();
                    else
                        TranslateDown();
                else if (Rand.value > 0.5f)
                    TranslateLeft();
                else
                    TranslateRight();
            }
        }

        /// <summary>
        /// Quarter turn: result[x, y] = Map[Size - 1 - y, x], so on Size 5 the cell at (4,0) moves
        /// to (0,0).
        /// </summary>
        void Rotate()
        {
            var result = new int[Size, Size];
            for (int x = 0; x < Size; x++)
                for (int y = 0; y < Size; y++)
                    result[x, y] = Map[Size - y - 1, x];
            Map = result;
        }

        /// <summary>
        /// Moves cells one step toward y = 0 and clears the last row. The shift is refused when row
        /// y = 0 holds a target, so no target is dropped and the edge keeps its count.
        /// </summary>
        void TranslateUp()
        {
            if (!CanTranslateUp) return;

            for (int x = 0; x < Size; x++)
                for (int y = 0; y < Size; y++)
                    Map[x, y] = (y < (Size - 1)) ? Map[x, y + 1] : 0;
        }

        void TranslateDown()
        {
            if (!CanTranslateDown) return;

            for (int x = 0; x < Size; x++)
                for (int y = Size - 1; y >= 0; y--)
                    Map[x, y] = (y > 0) ? Map[x, y - 1] : 0;
        }

        /// <summary>
        /// The same shift along the first index, toward x = 0, refused when that column holds a
        /// target; here the loop's y is the first index.
        /// </summary>
        void TranslateLeft()
        {
            if (!CanTranslateLeft) return;

            for (int x = 0; x < Size; x++)
                for (int y = 0; y < Size; y++)
                    Map[y, x] = (y < (Size - 1)) ? Map[y + 1, x] : 0;
        }

        void TranslateRight()
        {
            if (!CanTranslateRight) return;

            for (int x = 0; x < Size; x++)
                for (int y = Size - 1; y >= 0; y--)
                    Map[y, x] = (y > 0) ? Map[y - 1, x] : 0;
        }

        bool CanTranslateUp
        {
            get
            {
                for (int x = 0; x < Size; x++)
                    if (Map[x, 0] > 0) return false;
                return true;
            }
        }

        bool CanTranslateDown
        {
            get
            {
                for (int x = 0; x < Size; x++)
                    if (Map[x, Size - 1] > 0) return false;
                return true;
            }
        }

        bool CanTranslateLeft
        {
            get
            {
                for (int x = 0; x < Size; x++)
                    if (Map[0, x] > 0) return false;
                return true;
            }
        }

        bool CanTranslateRight
        {
            get
            {
                for (int x = 0; x < Size; x++)
                    if (Map[Size - 1, x] > 0) return false;
                return true;
            }
        }
    }
}
