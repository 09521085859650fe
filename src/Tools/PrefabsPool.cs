using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

namespace Galtenor.Tools
{
    /// <summary>
    /// Pooling of prefabs.
    /// </summary>
    public class PrefabsPool : MonoBehaviour, IEqualityComparer<int>
    {
        /// <summary>
        /// Collection of unique prefabs
        /// </summary>
        [Header("Prefabs Pool")]
        [Tooltip("Collection of unique prefabs")]
        public Transform[] prefabs;
        /// <summary>
        /// A number of instances of each prefab prepared at start
        /// </summary>
        [Tooltip("A number of instances of each prefab prepared at start")]
        public int numPreparedAtStart = 1;
        /// <summary>
        /// A number of instances of each individual prefab prepared at start.
        /// Can contain less items than prefabs. When individual num &lt; numPreparedAtStart, the last is preferred.
        /// </summary>
        [Tooltip("A number of instances of each individual prefab prepared at start. Can contain less items than prefabs. When individual num < numPreparedAtStart, the last is preferred.")]
        public int[] numPreparedIndividual;
        /// <summary>
        /// Reset transform when spawning
        /// </summary>
        [Tooltip("Reset transform when spawning")]
        public bool resetTransform = true;
        /// <summary>
        /// A parent transform for the instance (or this transform if null)
        /// </summary>
        [Tooltip("A parent transform for the instance (or this transform if null)")]
        public Transform parentTransform;
        /// <summary>
        /// A set of spawned instances
        /// </summary>
        private HashSet<Transform> spawned;
        /// <summary>
        /// An array of all collections of recycled instances by id
        /// </summary>
        private Stack<Transform>[] recycled;
        /// <summary>
        /// A HashTable mapping prefab instance id to its index 
        /// </summary>
        private Dictionary<int, int> mapIdToIndex;
        /// <summary>
        /// Scratch buffer of prefab indices for SpawnNumUnique_int; picked slots are set to -1.
        /// Sized to prefabs.Length on first use.
        /// </summary>
        private int[] tempArray;
        /// <summary>
        /// Awake and Start may be called early by EnsureAwakedStarted when another object spawns
        /// before Unity runs them; these flags keep each one to a single run.
        /// </summary>
        private bool isAwaked;
        private bool isStarted;

        /// <summary>
        /// The pool acts as its own comparer for instance ids, so the dictionary hashes an int id
        /// as the id itself.
        /// </summary>
        bool IEqualityComparer<int>.Equals(int x, int y)
        {
            return x == y;
        }

        int IEqualityComparer<int>.GetHashCode(int obj)
        {
            return obj;
        }

        void Awake()
        {
            if (isAwaked)
                return;
            
            isAwaked = true;
            
            // With no prefabs, prefabs is set to null so Start and PrefabsCount see an empty pool.
            // Spawn calls will then throw.
            if (prefabs == null || prefabs.Length <= 0)
            {
                prefabs = null;
                Debug.LogError("No prefabs defined in PrefabsPool", this);
                return;
            }
            
            spawned = new HashSet<Transform>();
            recycled = new Stack<Transform>[prefabs.Length];
            
            int totalNumPrepared = 0;
            // The total sums max(numPreparedAtStart, individual) only over the individual entries,
            // but it is used solely to size the dictionary capacity.
            if (numPreparedIndividual != null && numPreparedIndividual.Length > 0)
            {
                foreach (int nextNum in numPreparedIndividual)
                    totalNumPrepared += Mathf.Max(numPreparedAtStart, nextNum);
            }
            else
            {
                totalNumPrepared = numPreparedAtStart;
            }
            
            // Capacity is prefabs.Length * bins, e.g. 3 prefabs with totalNumPrepared 5 gives 3 *
            // 10 = 30. A zero or negative start count falls back to 4 bins per prefab.
            int mapBinsPerIndex = (numPreparedAtStart <= 0 ? 4 : totalNumPrepared * 2);
            mapIdToIndex = new Dictionary<int, int>(prefabs.Length * mapBinsPerIndex, this);
            
            if (parentTransform == null)
                parentTransform = transform;
        }

        void Start()
        {
            if (isStarted)
                return;
            isStarted = true;
            
            if (prefabs == null || prefabs.Length <= 0)
                return;
            
            // -1 when there is no individual array, so the check p < numIndividual is false for
            // every prefab.
            int numIndividual = (numPreparedIndividual != null ? numPreparedIndividual.Length : -1);
            
            for (int p = 0; p < prefabs.Length; p++)
            {
                int numInst = numPreparedAtStart;
                
                if (p < numIndividual)
                    numInst = Mathf.Max(numInst, numPreparedIndividual[p]);
                
                for (int i = 0; i < numInst; i++)
                {
                    Transform ins = InstantiatePrefab(p);
                    // Prepared instances are deactivated and pushed straight to the recycled
                    // stack. The spawned check is suppressed because they were never in the
                    // spawned set.
                    ins.gameObject.SetActive(false);
                    // must call complex method to put in recycled...
                    Recycle_int(ins, true);
                }
            }
        }

        /// <summary>
        /// Lets spawning and recycling work even when called before this component's own Awake or
        /// Start has run.
        /// </summary>
        void EnsureAwakedStarted()
        {
            if (!isAwaked)
            {
                Awake();
            }
            if (!isStarted)
            {
                Start();
            }
        }

        /// <summary>
        /// A simple property that acts as an interface for the collection length
        /// </summary>
        public int PrefabsCount
        {
            get
            {
                return (prefabs != null ? prefabs.Length : 0);
            }
        }

        /// <summary>
        /// A property returning a random prefab index that could be spawned from this pool
        /// </summary>
        public int RandomIndex
        {
            get
            {
                // Returns -1 for an empty pool. Otherwise the value is in [0, prefabs.Length),
                // since the int overload of Random.Range excludes the max.
                return (prefabs == null || prefabs.Length <= 0 ? -1 : UnityEngine.Random.Range(0, prefabs.Length));
            }
        }
        
        /// <summary>
        /// This is the live set, so callers must not recycle while enumerating it.
        /// </summary>
        public IEnumerable<Transform> AllSpawned
        {
            get
            {
                return spawned;
            }
        }

        public T GetPrefab<T>(int prefabIndex) where T : Component
        {
            Transform pr = prefabs[prefabIndex];
            if (pr != null)
                return pr.GetComponent<T>();
            else
                return null;
        }
        
        public Transform GetPrefab(int prefabIndex)
        {
            Transform pr = prefabs[prefabIndex];
            return pr;
        }
        
        /// <summary>
        /// Spawn a random number of unique instances (but no more than number of prefabs!), 
        /// optionally filling out specified collection.
        /// </summary>
        public void SpawnRandomAllUnique<T>(ICollection<T> outCollection) where T : Component
        {
            SpawnNumUnique_int<T>(prefabs.Length, outCollection);
        }
        
        /// <summary>
        /// Spawn a random number of unique instances (but no more than number of prefabs!), 
        /// optionally filling out specified collection.
        /// </summary>
        public void SpawnRandomNumUnique<T>(int numUnique, ICollection<T> outCollection) where T : Component
        {
            // Requests larger than the prefab count are split into full rounds of all prefabs plus
            // a remainder. For example, 7 with 3 prefabs gives 3 + 3 + 1, and uniqueness holds
            // only within a round.
            while (numUnique > prefabs.Length)
            {
                int roundSize = prefabs.Length;
                SpawnNumUnique_int<T>(roundSize, outCollection);
                numUnique -= roundSize;
            }
            SpawnNumUnique_int<T>(numUnique, outCollection);
        }
        
        /// <summary>
        /// Spawn a random instance
        /// </summary>
        public T SpawnRandomOne<T>() where T : Component
        {
            int randomIndex = UnityEngine.Random.Range(0, prefabs.Length);
            return Spawn<T>(randomIndex);
        }

        /// <summary>
        /// Spawn a random instance, filling out the prefab index
        /// </summary>
        public T SpawnRandomOne<T>(out int prefabIndex) where T : Component
        {
            int randomIndex = UnityEngine.Random.Range(0, prefabs.Length);
            prefabIndex = randomIndex;
            return Spawn<T>(randomIndex);
        }
        
        /// <summary>
        /// Spawn a random instance, filling out the prefab index
        /// </summary>
        public Transform SpawnRandomOne(out int prefabIndex)
        {
            int randomIndex = UnityEngine.Random.Range(0, prefabs.Length);
            prefabIndex = randomIndex;
            return Spawn(randomIndex);
        }
        
        /// <summary>
        /// Spawn a random instance
        /// </summary>
        public Transform SpawnRandomOne()
        {
            int randomIndex = UnityEngine.Random.Range(0, prefabs.Length);
            return Spawn(randomIndex);
        }

        /// <summary>
        /// Spawn a random number of unique instances (but no more than number of prefabs!), 
        /// optionally filling out specified collection.
        /// </summary>
        private void SpawnNumUnique_int<T>(int numUnique, ICollection<T> outCollection) where T : Component
        {
            // A single pick needs no scratch array.
            if (numUnique == 1)
            {
                T single = SpawnRandomOne<T>();
                if (outCollection != null)
                    outCollection.Add(single);
                return;
            }
            
            // provide the generating
            TempArraySequential();

            int count = numUnique;
            int remaining = prefabs.Length;
            while (count > 0)
            {
                // pick unique one
                int random = UnityEngine.Random.Range(0, remaining);
                // The 1-based rank among the remaining prefabs, 1..remaining. The loop counts down
                // over unpicked slots and stops at the chosen one.
                random += 1;
                int pick = -1;
                for (int i = 0; i < prefabs.Length; i++)
                {
                    // only check elements that are non -1 (not spawned already)
                    if (tempArray[i] >= 0)
                        random--;
                    if (random <= 0)
                    {
                        pick = tempArray[i];
                        tempArray[i] = -1;
                        T inst = Spawn<T>(pick);
                        if (outCollection != null)
                            outCollection.Add(inst);
                        count--;
                        remaining--;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Spawn an instance of a specified index in prefabs
        /// </summary>
        public Transform Spawn(int prefabIndex)
        {
            Transform instance = Spawn_int(prefabIndex);
            instance.gameObject.SetActive(true);
            return instance;
        }

        /// <summary>
        /// Spawn an instance of a specified index in prefabs, cast as a specified type
        /// </summary>
        public T Spawn<T>(int prefabIndex) where T : Component
        {
            Transform instance = Spawn_int(prefabIndex);

            // Throws when the component is missing, after Spawn_int has already moved the instance
            // into the spawned set. The instance then stays spawned but inactive.
            T inst = instance.GetComponent(typeof(T)) as T;
            if (inst == null)
            {
                throw new InvalidCastException(
                                               string.Format("prefab #{0} has no {1} component", prefabIndex, 
                                                             typeof(T).Name)
                                              );
            }
            instance.gameObject.SetActive(true);
            
            return inst;
        }
        
        /// <summary>
        /// Convenient method to spawn multiple instances at once
        /// </summary>
        /// <param name="prefabIndex">A prefab to spawn instances of</param>
        /// <param name="count">Number of instances to spawn</param>
        /// <param name="outCollection">Collection where to store instances (not null)</param>
        /// <typeparam name="T"></typeparam>
        public void Spawn<T>(int prefabIndex, int count, ICollection<T> outCollection) where T : Component
        {
            for (int i = 0; i < count; i++)
            {
                T inst = Spawn<T>(prefabIndex);
                if (outCollection != null)
                    outCollection.Add(inst);
            }
        }
        
        /// <summary>
        /// Recycle a specified instance
        /// </summary>
        public void Recycle(Component instance)
        {
            Transform tr = instance.transform;
            Recycle_int(tr);
            instance.gameObject.SetActive(false);
        }

        /// <summary>
        /// Recycle a specified instance
        /// </summary>
        public void Recycle(Transform transform)
        {
            Recycle_int(transform);
            transform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Recycle all spawned instances
        /// </summary>
        public void RecycleAll()
        {
            // Each Recycle_int call removes the instance from spawned, so the loop ends. Taking
            // First() each time avoids changing the set while enumerating it.
            while (spawned.Count > 0)
            {
                Transform ins = spawned.First();
                ins.gameObject.SetActive(false);
                Recycle_int(ins);
            }
        }
        
        /// <summary>
        /// Check if an instance has been recycled
        /// </summary>
        /// <param name="instance">An instance to check if it can be recycled</param>
        public bool CheckIsRecycled(Transform instance)
        {
            // Throws for foreign instances and also for instances removed by DestroyRecycled. An
            // instance known to the pool counts as recycled when it is not currently spawned.
            int id, prefabIndex;
            id = instance.GetInstanceID();
            if (!mapIdToIndex.TryGetValue(id, out prefabIndex))
                throw new ArgumentException("instance was not spawned by this pool");
            
            if (spawned.Contains(instance))
                return false;
            
            return true;
        }

        /// <summary>
        /// Destroy recycled inctances
        /// </summary>
        /// <returns>A number of destroyed instances</returns>
        public int DestroyRecycled()
        {
            int count = 0;
            // destroy all recycled from all stacks
            foreach (var stack in recycled)
            {
                if (stack == null || stack.Count <= 0)
                    continue;
                
                // Each id is removed from the map, so a later Recycle of a destroyed instance
                // throws ArgumentException.
                foreach (Transform tr in stack)
                {
                    mapIdToIndex.Remove(tr.GetInstanceID());
                    GameObject.Destroy(tr.gameObject);
                    count++;
                }
                stack.Clear();
            }
            return count;
        }
        
        /// <summary>
        /// Instantiate a prefab
        /// </summary>
        private Transform InstantiatePrefab(int index)
        {
            Transform prefab = prefabs[index];
            // The parent is set after instantiation, and the instance id is registered so it can
            // be recycled back to the prefab index it came from.
            Transform instance = Transform.Instantiate<Transform>(prefab.transform);
            instance.SetParent(parentTransform);

            Recyclable recyclable = instance.GetComponent<Recyclable>();
            if (recyclable != null)
            {
                recyclable.InitRecyclable(this);
            }

            mapIdToIndex.Add(instance.GetInstanceID(), index);

            return instance;
        }
        
        private Transform Spawn_int(int index)
        {
            EnsureAwakedStarted();

            Transform instance = null;
            Stack<Transform> stack = recycled[index];
            if (stack == null || stack.Count <= 0)
            {
                instance = InstantiatePrefab(index);
            }
            else
            {
                instance = stack.Pop();
            }
            spawned.Add(instance);
            
            // Only the local position and rotation are reset; the scale is kept.
            if (resetTransform)
            {
                instance.localPosition = Vector3.zero;
                instance.localRotation = Quaternion.identity;
            }
            
            return instance;
        }

        
        /// <summary>
        /// Recycling an instance
        /// </summary>
        private void Recycle_int(Transform instance, bool suppresSpawnedCheck = false)
        {
            EnsureAwakedStarted();

            int id, prefabIndex;
            id = instance.GetInstanceID();
            if (!mapIdToIndex.TryGetValue(id, out prefabIndex))
                throw new ArgumentException("instance was not spawned by this pool");

            // Prevents double recycling, which would push the same instance onto the stack twice
            // and hand it out twice.
            if (!suppresSpawnedCheck && !spawned.Contains(instance))
                throw new InvalidOperationException("instance was already recycled");
            
            Stack<Transform> stack;
            if ((stack = recycled[prefabIndex]) == null)
                recycled[prefabIndex] = stack = new Stack<Transform>();
            
            stack.Push(instance);
            spawned.Remove(instance);
            // Reparents the instance under the pool, since callers may have moved it while it was
            // spawned.
            instance.SetParent(parentTransform);
        }

        private void TempArrayEnsure()
        {
            // Allocated once, so its size stays fixed at the prefab count from first use.
            if (tempArray == null)
                tempArray = new int[prefabs.Length];
        }

        private void TempArraySequential()
        {
            TempArrayEnsure();
            
            for (int i = 0; i < tempArray.Length; i++)
                tempArray[i] = i;
        }
    }
}
