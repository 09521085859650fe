/*
 * Places a group of enemy ships on a hex layout, bends the group along a depth curve and can fly
 * each ship in along its own curve. Spawn recycles the previous ships, takes a random enemy hex
 * preset sized to the total ship count and hands it to SpawnGroup. SpawnGroup assigns shuffled
 * ship types, centres the group, applies curving and builds the emergence curves. Update then
 * moves the ships in one after another, using the Curves array kept parallel to the enemies list,
 * raises SpawnComplete and disables itself. Other code reads and trims the live ship list through
 * Enemies, FindEnemy, RemoveEnemy and RemoveDied.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Settworks.Hexagons;
using Galtenor.Tools;

namespace Galtenor.Metagames.Spaceship
{
    /// <summary>
    /// Спаун врагов.
    /// 
    /// </summary>

    public class EnemySpawner : MonoBehaviour
    {
        /// <summary>
        /// Ships per group; the typical range is advisory only and GroupSize is not read anywhere.
        /// </summary>
        public int GroupSize = 3;       // типично: [1, 12]
        /// <summary>
        /// Spacing factor applied to hex coordinates before SpawnAt turns them into local
        /// positions.
        /// </summary>
        public float HexScale = 6.0f;   // типично [1, 5.3]
        /// <summary>
        /// Used as the z of the middle control point in ApplyCurving; both end control points have
        /// z 0.
        /// </summary>
        public float CurveDepth = -50;
        /// <summary>
        /// Ships are spawned from this pool by ship type index and are returned to it on the next
        /// Spawn.
        /// </summary>
        public PrefabsPool shipsPool;
        /// <summary>
        /// Passed, together with damageHintsPool, to each ship's Init.
        /// </summary>
        public PrefabsPool weaponsPool;
        public PrefabsPool damageHintsPool;

        /// <summary>
        /// процентная границы расброса прочности брони
        /// </summary>
        [Header("Health factors")]
        public int armorSpreadMinPercent = 75;
        /// <summary>
        /// Both bounds are passed to every EnemyDesc created in SpawnAt.
        /// </summary>
        public int armorSpreadMaxPercent = 125;

        /// <summary>
        /// Ships turn toward this after curving, and again when they near the end of their
        /// emergence curve. ApplyCurving skips the turn when it is null.
        /// </summary>
        public Transform LookTarget;

        [Header("Emergence")]
        public bool AnimateEmergence = true;
        /// <summary>
        /// Seconds each ship spends travelling its emergence curve.
        /// </summary>
        public float EmergenceTime = 2f;
        /// <summary>
        /// Gap in seconds between the starts of consecutive ships.
        /// </summary>
        public float EmergenceDelay = 0.25f;
        /// <summary>
        /// Shifts the curve's middle point in z, and in x with the sign set by which side of x = 0
        /// the ship ends on.
        /// </summary>
        public float EmergenceCurveDepth = 25f;
        /// <summary>
        /// Start x is plus or minus OffsetX. Start y is random within plus or minus OffsetY. Start
        /// z is the ship's final z plus OffsetZ.
        /// </summary>
        public float OffsetX = 100;
        public float OffsetY = 100;
        public float OffsetZ = 100;
        /// <summary>
        /// Multiplied by Time.deltaTime to give the per-frame Slerp fraction toward the wanted
        /// facing.
        /// </summary>
        public float RotationSpeed = 10f;

        /// <summary>
        /// Live ships in spawn order; Curves[i] belongs to enemies[i].
        /// </summary>
        private readonly List<EnemyDesc> enemies = new List<EnemyDesc>(16);
        /// <summary>
        /// Raised from Update when emergence ends. When AnimateEmergence is off, it is raised on
        /// the first Update after Spawn.
        /// </summary>
        public event Action SpawnComplete = null;
        public int EnemiesCount
        {
            get
            {
                return enemies.Count;
            }
        }
        private EnemyCollection collection = null;
        public EnemyCollection Enemies
        {
            get
            {
                // Built once on first access over the enemies list and reused afterwards.
                if (collection == null)
                {
                    collection = new EnemyCollection(enemies);
                }
                return collection;
            }
        }

        /// <summary>
        /// Removes only the first ship with a matching id and reports whether one was found.
        /// </summary>
        public bool RemoveEnemy(EnemyId id)
        {
            for (int i = 0; i < enemies.Count; i++)
            {
                if (enemies[i].Id == id)
                {
                    enemies.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear search that returns null when no ship has the id.
        /// </summary>
        public EnemyDesc FindEnemy(EnemyId id)
        {
            foreach (var enemy in enemies)
            {
                if (enemy.Id == id)
                {
                    return enemy;
                }
            }
            return null;
        }

        /// <summary>
        /// Drops every ship whose Alive is false and returns how many were dropped. Their
        /// transforms are not recycled here.
        /// </summary>
        public int RemoveDied()
        {
            return enemies.RemoveAll(enemy => !enemy.Alive);
        }

        #region Emergence (curves)
        /// <summary>
        /// Seconds since Spawn; Spawn resets it together with Emerged.
        /// </summary>
        private float Timer = 0f;
        /// <summary>
        /// Number of ships, counted from index 0, that have started their flight. It grows by at
        /// most one per frame.
        /// </summary>
        private int Emerged = 0;
        private struct EmergenceCurve
        {
            public readonly Vector3 Start;
            public readonly Vector3 End;
            public readonly Vector3 Mid;

            /// <summary>
            /// A ship ending at negative x has right set, so it starts at -OffsetX and enters from
            /// its own side. Example with OffsetX 100, OffsetZ 100, depth 25 and end (-6, 3, -2):
            /// Start is (-100, y, 98), the halfway point is (-53, ..., 48), and Mid becomes (-28,
            /// ..., 73).
            /// </summary>
            public EmergenceCurve(Transform enemy, EnemySpawner spawner)
            {
                bool right = enemy.localPosition.x < 0;
                float x = spawner.OffsetX * (right ? -1 : 1);
                float y = UnityEngine.Random.Range(-spawner.OffsetY, spawner.OffsetY);
                float z = enemy.localPosition.z + spawner.OffsetZ;

                End = enemy.localPosition;
                Start = new Vector3(x, y, z);
                Mid = Start + (End - Start) / 2;
                Mid.z += spawner.EmergenceCurveDepth;
                Mid.x += spawner.EmergenceCurveDepth * (right ? 1 : -1);
            }

            /// <summary>
            /// t runs from 0 at Start to 1 at End; Update clamps it to that range.
            /// </summary>
            public Vector3 GetPoint(float t)
            {
                return MathExtensions.BiSpline(Start, Mid, End, t);
            }
        }
        private EmergenceCurve[] Curves = null;
        #endregion

        void Update()
        {
            if (enemies == null)
            {
                return;
            }

            // Total run time is EmergenceTime plus one delay per ship. With time 2, delay 0.25 and
            // 4 ships, it ends once Timer reaches 3.
            if (!AnimateEmergence || Timer >= (EmergenceTime + EmergenceDelay * enemies.Count))
            {
                if (SpawnComplete != null)
                {
                    SpawnComplete();
                }
                enabled = false;
                return;
            }

            Timer += Time.deltaTime;
            // On the first frame Timer is already above 0, so ship 0 starts at once. Ship i starts
            // on the first frame after Timer passes i delays.
            if (Timer > EmergenceDelay * Emerged)
            {
                Emerged++;
            }

            for (int i = 0; i < enemies.Count; i++)
            {
                if (Emerged <= i)
                    continue;

                EmergenceCurve curve = Curves[i];
                EnemyDesc enemy = enemies[i];

                // Each ship's clock lags by i delays. With delay 0.25 and time 2, ship 2 reaches
                // its end at Timer 2.5.
                float t = Timer - EmergenceDelay * i; // delayed time
                Vector3 next = curve.GetPoint(Mathf.Clamp01(t / EmergenceTime));
                Vector3 direction = next - enemy.Transform.localPosition;
                // Within one unit of the end, the ship turns toward LookTarget instead of along
                // its path, so it settles facing the target.
                if (Vector3.Distance(enemy.Transform.localPosition, curve.End) < 1.0f)
                {
                    direction = LookTarget.position - enemy.Transform.position;
                }

                // CreateEmergenceCurves hid the ships; each one is shown only once its turn comes.
                enemy.GameObject.SetActive(true);
                enemy.Transform.localPosition = next;
                enemy.Transform.localRotation = Quaternion.Slerp(enemy.Transform.localRotation, GetLookRotation(direction), RotationSpeed * Time.deltaTime);
            }
        }

        /// <summary>
        /// Editor view of the emergence curves: a grey control polygon, a white sphere at each end
        /// point, and the curve drawn in about ten sampled segments. Curve points are local, hence
        /// TransformPoint.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (Curves == null)
            {
                return;
            }

            foreach (EmergenceCurve curve in Curves)
            {
                Vector3 start = transform.TransformPoint(curve.Start);
                Vector3 mid = transform.TransformPoint(curve.Mid);
                Vector3 end = transform.TransformPoint(curve.End);

                Gizmos.color = Color.grey;
                Gizmos.DrawLine(start, mid);
                Gizmos.DrawLine(mid, end);

                Gizmos.color = Color.white;
                Gizmos.DrawSphere(end, 1f);

                float s = 0f;
                Vector3 prev = curve.GetPoint(s);
                while (s < 1f)
                {
                    s += 0.1f;
                    Vector3 current = curve.GetPoint(s);
                    Gizmos.DrawLine(transform.TransformPoint(prev), transform.TransformPoint(current));
                    prev = current;
                }
            }
        }

        /// <summary>
        /// Relies on the target field that Spawn sets beforehand.
        /// </summary>
        private void InitEnemy(EnemyDesc enemy)
        {
            enemy.Ship.Init(target, enemy, weaponsPool, damageHintsPool);
        }

        private IFireTarget target = null;
        /// <summary>
        /// Resets the timer and re-enables Update before the new ships are created. Old ships are
        /// recycled here, and SpawnGroup then clears the list.
        /// </summary>
        public void Spawn(int[] countsOfTypes, IFireTarget target)
        {
            this.target = target;

            Timer = 0f;
            Emerged = 0;
            enabled = true;

            if (enemies != null)
            {
                foreach (var enemy in enemies)
                {
                    shipsPool.Recycle(enemy.Transform);
                }
            }

            // The preset is requested for the total ship count so that each hex can draw one type
            // entry.
            int count = countsOfTypes.Sum();
            int[,] preset = HexMapPresets.GetRandomPreset(count, HexMapPresets.PresetType.Enemy);
            SpawnGroup(countsOfTypes, HexMap.FromPreset(preset));
        }

        private int enemyIdCounter;

        private void SpawnGroup(int[] countsOfTypes, HashSet<HexCoord> hexMap)
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue);
            Vector3 max = new Vector3(float.MinValue, float.MinValue);

            enemies.Clear();
            var typesMap = new List<int>(hexMap.Count); // the same sequence as in hexMap, bug denotating indexes of ships types

            // заполнить типы кораблей для каждой ячейки
            for (int shipTypeIndex = 0; shipTypeIndex < countsOfTypes.Length; shipTypeIndex++)
            {
                int shipsCount = countsOfTypes[shipTypeIndex];
                for (int j = 0; j < shipsCount; j++)
                {
                    // Example: counts {2, 1} give the entries [0, 0, 1].
                    typesMap.Add(shipTypeIndex);
                }
            }

            // создать вражеский корабль в каждой ячейке
            foreach (var hex in hexMap)
            {
                // Draws without replacement, so types are shuffled over the hexes while each type
                // keeps its count.
                int randomIndex = UnityEngine.Random.Range(0, typesMap.Count);
                int shipType = typesMap[randomIndex];
                typesMap.RemoveAt(randomIndex);

                EnemyDesc enemy = SpawnAt(shipType, hex);
                InitEnemy(enemy);
                enemies.Add(enemy);

                // The bounds track only x and y; z of min and max stays 0.
                if (enemy.Transform.localPosition.x < min.x)
                {
                    min.x = enemy.Transform.localPosition.x;
                }
                if (enemy.Transform.localPosition.y < min.y)
                {
                    min.y = enemy.Transform.localPosition.y;
                }
                if (enemy.Transform.localPosition.x > max.x)
                {
                    max.x = enemy.Transform.localPosition.x;
                }
                if (enemy.Transform.localPosition.y > max.y)
                {
                    max.y = enemy.Transform.localPosition.y;
                }
            }

            // перенести в центр
            Vector3 mid = min + (max - min) / 2;
            foreach (var enemy in enemies)
            {
                // Example: x from -6 to 12 gives mid.x 3, and the ships end up spanning -9 to 9.
                // min and max are then shifted the same way.
                enemy.Transform.Translate(mid * -1, Space.World);
            }
            max -= mid;
            min -= mid;
            mid = Vector3.zero;

            // A zero width, as with a single ship or a single column, would divide by zero in
            // ApplyCurving, so curving is skipped.
            if ((max - min).x > 0)
            {
                ApplyCurving(min, mid, max);
            }
            // Curves are built after curving, so each curve ends at the ship's curved position.
            if (AnimateEmergence)
            {
                CreateEmergenceCurves();
            }
        }

        /// <summary>
        /// Places the pooled ship at the scaled hex position on the z = 0 plane, turned 180 degrees
        /// around the up axis, with the hex text prefixed to its name. Ids come from a counter that
        /// is never reset, so they keep increasing across Spawn calls.
        /// </summary>
        private EnemyDesc SpawnAt(int shipTypeIndex, HexCoord hex)
        {
            string hexStr = hex.ToString();
            Vector2 pos = hex.Scale(HexScale).Position();
            Quaternion orientation = Quaternion.AngleAxis(180.0f, Vector3.up);
            Vector3 position = new Vector3(pos.x, pos.y, 0.0f);

            Transform transform = shipsPool.Spawn(shipTypeIndex);
            transform.localPosition = position;
            transform.localRotation = orientation;
            transform.name = transform.name.Insert(0, hexStr + ' ');
            enemyIdCounter++;
            int uniqueId = enemyIdCounter;

            return new EnemyDesc(new EnemyId(uniqueId), transform, armorSpreadMinPercent, armorSpreadMaxPercent);
        }

        private void ApplyCurving(Vector3 min, Vector3 mid, Vector3 max)
        {
            // The middle control point sits at the group's centre in x and y, with z set to
            // CurveDepth.
            mid.z = CurveDepth;
            float width = (max - min).x;

            foreach (EnemyDesc enemy in enemies)
            {
                // ratio is 0 at the leftmost ship and 1 at the rightmost. With x from -9 to 9, a
                // ship at 0 gets 1 - 9/18 = 0.5.
                float ratio = 1f - (max - enemy.Transform.localPosition).x / width;
                // The spline's z at that ratio is added to the ship's z.
                enemy.Transform.Translate(0, 0, MathExtensions.BiSpline(min, mid, max, ratio).z);
                if (LookTarget != null)
                {
                    enemy.Transform.localRotation = GetLookRotation(LookTarget.position - enemy.Transform.position);
                }
            }
        }

        private void CreateEmergenceCurves()
        {
            // Rebuilt on every Spawn that has AnimateEmergence on, with one curve per ship in list
            // order.
            Curves = new EmergenceCurve[enemies.Count];
            for (int i = 0; i < enemies.Count; i++)
            {
                EnemyDesc enemy = enemies[i];
                EmergenceCurve curve = new EmergenceCurve(enemy.Transform, this);
                Curves[i] = curve;
                // Each ship is parked at its curve start and hidden until Update releases it.
                enemy.Transform.localPosition = curve.Start;
                enemy.GameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Keeps the y and z euler angles and zeroes x, so ships never pitch toward the target.
        /// </summary>
        private Quaternion GetLookRotation(Vector3 dir)
        {
            Quaternion toLook = Quaternion.LookRotation(dir);
            toLook.eulerAngles = new Vector3(0f, toLook.eulerAngles.y, toLook.eulerAngles.z);
            return toLook;
        }
    }
}
