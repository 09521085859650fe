/*
 * Runs the Spaceship metagame end to end under xUnit. SpaceshipScene assembles the level's object
 * tree in code: it assigns each script's references by hand, then fills the serialized fields that
 * are still empty through reflection. SpaceshipTests builds that tree from a LevelLoading handler
 * whenever the level named "Spaceship" loads. Each test sets the scene's fields (waves table,
 * research behaviour, default weapon, Setup hook) before launching, then advances frames through
 * Host, simulates clicks and swipes, and asserts on stored sessions, ship health, currency, quests
 * and UI text. The constructor and Dispose reset Host and the frame step around every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Galtenor.Animations;
using Galtenor.Engine;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Metagames;
using Galtenor.Metagames.Spaceship;
using Galtenor.Metagames.Spaceship.CogTasks.Drones;
using Galtenor.Metagames.Spaceship.CogTasks.FireStorm;
using Galtenor.Metagames.Spaceship.CogTasks.PewPew;
using Galtenor.Tools;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The Spaceship level as its scene holds it, built on the stand-in when the level loads: the
    /// game's scripts with their references set, and blank placeholders for the art.
    /// </summary>
    internal class SpaceshipScene
    {
        /// <summary>
        /// Field initializers run when each SpaceshipTests instance is created, so this resource is
        /// read once per test. Tests overwrite the table before launching, because Build only
        /// copies it into the waves manager at level load.
        /// </summary>
        public string WavesTable = Resources.Load<TextAsset>("Spaceship/Waves").text;
        /// <summary>
        /// This field, TimeForEachTask, DefaultWeapon and WavesTable are read only by Build.
        /// Changing them after the level has loaded has no effect on that run.
        /// </summary>
        public SpaceshipResearchScenario.ResearchBehaviour Behaviour = SpaceshipResearchScenario.ResearchBehaviour.EachTaskThenFree2Play;
        public float TimeForEachTask = 300f;
        public CogTaskKind DefaultWeapon = CogTaskKind.LaserDrones;
        /// <summary>
        /// Invoked at the end of Build, after the hand wiring and Fill, while the root is still
        /// inactive. Anything it changes is therefore in place before the scripts wake.
        /// </summary>
        public Action<SpaceshipScene> Setup;

        /// <summary>
        /// Handles to the built objects, assigned by Build so tests can inspect and drive them.
        /// They stay null until the Spaceship level loads.
        /// </summary>
        public SpaceshipController Controller;
        public EnemySpawner Spawner;
        public SpaceWavesManager Waves;
        public SpaceBonusesController Bonuses;
        public WeaponSelector Selector;
        public DroneTask Drones;
        public PewPewTask PewPew;
        public FireStormTask FireStorm;
        public DroneWeapon DroneWeapon;
        public PewPewWeapon PewPewWeapon;
        public FireStormWeapon FireStormWeapon;
        public Galtenor.Mia.MiaBehaviour Mia;
        public Galtenor.Mia.Scenario MiaReactions;
        public Galtenor.Mia.ScenarioTrack MiaGameOverTrack;

        /// <summary>
        /// Inactive holder under the root for every template made by Prefab. Objects beneath it
        /// stay inactive in the hierarchy, so pool templates never run as live objects.
        /// </summary>
        private Transform prefabs;

        public void Build()
        {
            // Unity does not call Awake or OnEnable on components of an inactive object. The
            // scripts therefore start only when the root is activated at the end, after every
            // reference is set.
            var root = new GameObject("Spaceship");
            root.SetActive(false);
            prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            prefabs.SetParent(root.transform);
            Add<Camera>(root.transform, "MainCamera");

            Controller = Add<SpaceshipController>(root.transform, "SpaceshipController");
            Controller.weaponSelectionMode = SpaceshipController.WeaponSelectionMode.Always;
            Controller.defaultCogTask = DefaultWeapon;

            Spawner = Add<EnemySpawner>(root.transform, "Enemies");
            // Each template takes shields, armor, damage and reload in that order: Fighter
            // 0/400/100/5, Cruiser 600/900/200/6, Battleship 1500/2000/400/8. Tests compare health
            // against these figures; for example, 600 - 120 is a cruiser's shield after one drone
            // hit.
            Spawner.shipsPool = Pool(root.transform, "Ships",
                Ship("Fighter", EnemyType.Fighter, 0, 400, 100, 5f).transform,
                Ship("Cruiser", EnemyType.Cruiser, 600, 900, 200, 6f).transform,
                Ship("Battleship", EnemyType.Battleship, 1500, 2000, 400, 8f).transform);
            Spawner.weaponsPool = Pool(root.transform, "Rockets", Prefab<RocketWeapon>("Rocket").transform);
            Spawner.damageHintsPool = Pool(root.transform, "Hints",
                Prefab<HintAnimator>("ShieldHint").transform, Prefab<HintAnimator>("ArmorHint").transform, Prefab<IconHintAnimator>("RewardHint").transform);
            Controller.enemySpawner = Spawner;

            Waves = Add<SpaceWavesManager>(root.transform, "Waves");
            // The waves manager and the spawner share one ship pool.
            Waves.enemyShipsPool = Spawner.shipsPool;
            Waves.wavesTableString = WavesTable;
            Waves.wavesTableToWaves = true;
            // OnValidate is an editor callback that never runs here, so Send calls it by name.
            // Whatever it does with wavesTableString and the flag above happens before the level
            // starts, and before Setup can replace the waves.
            Send(Waves, "OnValidate");
            Controller.wavesManager = Waves;

            Bonuses = Add<SpaceBonusesController>(root.transform, "Bonuses");
            Bonuses.bonusesPool = Pool(root.transform, "BonusesPool", Prefab<SpaceBonusBomb>("Bomb").transform, Prefab<SpaceBonusHealthkit>("HealthKit").transform);
            Bonuses.bonusesEffectsPool = Pool(root.transform, "BonusEffects", Prefab<LineRenderer>("Effect").transform);
            Bonuses.bonusesSlots = new[] { Add<SpaceBonusSlot>(root.transform, "Slot1"), Add<SpaceBonusSlot>(root.transform, "Slot2") };
            Bonuses.nearEnemiesPositions = new[] { Child(root.transform, "NearEnemies") };
            Controller.bonusesController = Bonuses;

            var research = Add<SpaceshipResearchScenario>(root.transform, "Research");
            research.behavior = Behaviour;
            research.timeForEachTask = TimeForEachTask;
            Controller.researchScenario = research;

            DroneWeapon = Add<DroneWeapon>(root.transform, "DroneWeapon");
            DroneWeapon.weaponKind = CogTaskKind.LaserDrones;
            // Four upgrade boards for the drones and three for each other weapon. The upgrades
            // test expects the board at index 1 to be active after one level-1 drone purchase.
            DroneWeapon.upgradedWeapons = Boards(DroneWeapon.transform, 4);
            PewPewWeapon = Add<PewPewWeapon>(root.transform, "PewPewWeapon");
            PewPewWeapon.weaponKind = CogTaskKind.PewPew;
            PewPewWeapon.fireballsPool = Pool(PewPewWeapon.transform, "Fireballs", Prefab<PewPewFireball>("Fireball").transform);
            PewPewWeapon.fireSources = new[] { Child(PewPewWeapon.transform, "CannonL"), Child(PewPewWeapon.transform, "CannonR") };
            PewPewWeapon.upgradedWeaponsL = Boards(PewPewWeapon.transform, 3);
            PewPewWeapon.upgradedWeaponsR = Boards(PewPewWeapon.transform, 3);
            FireStormWeapon = Add<FireStormWeapon>(root.transform, "FireStormWeapon");
            FireStormWeapon.weaponKind = CogTaskKind.FireStorm;
            FireStormWeapon.Rings = Enumerable.Range(0, 4).Select(i => Add<FireStormRing>(FireStormWeapon.transform, "Ring" + i)).ToArray();
            FireStormWeapon.upgradedWeapons = Boards(FireStormWeapon.transform, 3);

            Selector = Add<WeaponSelector>(root.transform, "WeaponSelector");
            // One button per weapon kind, each linked to its weapon; ChooseWeapon finds them by
            // kind through FindWeaponBtn.
            Selector.buttons = new WeaponBtn[]
            {
                WeaponButton(Selector.transform, CogTaskKind.LaserDrones, DroneWeapon),
                WeaponButton(Selector.transform, CogTaskKind.PewPew, PewPewWeapon),
                WeaponButton(Selector.transform, CogTaskKind.FireStorm, FireStormWeapon),
            };
            Controller.weaponSelector = Selector;

            var sequence = Add<EnemySpawningSequence>(root.transform, "SpawningSequence");
            sequence.Animations = new SimpleAnimator[] { Add<EnemySpawningAnimator>(sequence.transform, "EnemiesAppear") };
            Controller.spawningSequence = sequence;

            Drones = Add<DroneTask>(root.transform, "LaserDrones");
            Drones.Group = Add<DroneGroup>(Drones.transform, "Group");
            Drones.dronesPrefabs = Pool(Drones.transform, "DronesPool", Prefab<Drone>("Drone").transform);
            Drones.lasersPrefabs = Pool(Drones.transform, "LasersPool", Prefab<AnimatedLaser>("Laser").transform);

            PewPew = Add<PewPewTask>(root.transform, "PewPew");
            PewPew.boxesPool = Pool(PewPew.transform, "Boxes", Prefab<PewPewStimulus>("Box").transform);
            PewPew.monstersPool = Pool(PewPew.transform, "Monsters", Prefab<MeshRenderer>("Monster1").transform, Prefab<MeshRenderer>("Monster2").transform, Prefab<MeshRenderer>("Monster3").transform);
            PewPew.particlesPool = Pool(PewPew.transform, "Particles", Prefab<ParticleSystem>("Blow").transform);
            PewPew.beams = new[] { Add<AnimatedBeam>(PewPew.transform, "Beam1"), Add<AnimatedBeam>(PewPew.transform, "Beam2") };

            FireStorm = Add<FireStormTask>(root.transform, "FireStorm");
            FireStorm.dronesPrefabs = Pool(FireStorm.transform, "Orbs", Prefab<FireStormStimulus>("Orb").transform);
            FireStorm.lasersPrefabs = Pool(FireStorm.transform, "Lasers", Prefab<LineRenderer>("Laser").transform);
            var connection = Prefab<FireStormConnection>("Connection");
            // The connection's Renderer is assigned to a LineRenderer on its own object. Fill only
            // touches fields that are still empty, so it leaves this one alone.
            connection.Renderer = connection.gameObject.AddComponent<LineRenderer>();
            FireStorm.connectionPrefabs = Pool(FireStorm.transform, "Connections", connection.transform);

            var audio = Add<SpaceshipAudioController>(root.transform, "Audio");
            // Blank clips populate the sound and music lists so neither list is empty.
            audio.SoundsList = Enumerable.Range(0, 40).Select(i => new AudioClip()).ToArray();
            audio.MusicList = new[] { new AudioClip() };

            Mia = Add<Galtenor.Mia.MiaBehaviour>(root.transform, "Mia");
            MiaReactions = Add<Galtenor.Mia.Scenario>(Mia.transform, "Reactions");
            MiaReactions.type = Galtenor.Mia.ScenarioType.Reactions;
            MiaGameOverTrack = Add<Galtenor.Mia.ScenarioTrack>(MiaReactions.transform, "GameOver");
            MiaGameOverTrack.Clip = new AudioClip();
            MiaGameOverTrack.AddState(new Galtenor.Mia.ScenarioTrack.AnimationState());
            // TrackList is a non-public field, so it is set through reflection. The GameOver test
            // later checks that this track's clip reaches the speaker.
            typeof(Galtenor.Mia.Scenario).GetField("TrackList", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(MiaReactions, new List<Galtenor.Mia.ScenarioTrack> { MiaGameOverTrack });
            Mia.scenarios = new[] { MiaReactions };
            Controller.mia = Mia;

            // Runs after all the hand wiring, so only fields still empty get blanks. Inactive
            // components are included because of the true argument, and each component starts at
            // depth 0.
            foreach (var c in root.transform.GetComponentsInChildren<Component>(true))
            {
                Fill(c, 0);
            }
            // Runs after Fill, so any loaders that Fill itself created as blank objects also get
            // the controller as their audio provider.
            foreach (var loader in root.transform.GetComponentsInChildren<Galtenor.UI.Tools.PrinozaLoader>(true))
            {
                loader.audioProvider = Controller;
            }
            // Setup is optional; when none is given the scene activates as built.
            if (Setup != null)
            {
                Setup(this);
            }
            root.SetActive(true);
        }

        /// <summary>
        /// Creates an enemy template in the inactive holder, gives it a BoxCollider and copies the
        /// class stats onto it.
        /// </summary>
        private EnemyShip Ship(string name, EnemyType type, int shields, int armor, int damage, float reload)
        {
            var ship = Prefab<EnemyShip>(name);
            ship.gameObject.AddComponent<BoxCollider>();
            ship.type = type;
            ship.shields = shields;
            ship.armor = armor;
            ship.damage = damage;
            ship.reloadTime = reload;
            return ship;
        }

        /// <summary>
        /// The button object is named after the kind and carries a SimpleButton child; ChooseWeapon
        /// clicks that child.
        /// </summary>
        private WeaponBtn WeaponButton(Transform parent, CogTaskKind kind, BaseWeapon weapon)
        {
            var btn = Add<WeaponBtn>(parent, kind.ToString());
            btn.cogTaskKind = kind;
            btn.weapon = weapon;
            btn.button = Add<Galtenor.UI.SimpleButton>(btn.transform, "Button");
            return btn;
        }

        /// <summary>
        /// Makes count children named Upgrade0, Upgrade1 and so on, each with a MeshRenderer, and
        /// returns their GameObjects in order; a count of 0 gives an empty array.
        /// </summary>
        private static GameObject[] Boards(Transform parent, int count)
        {
            return Enumerable.Range(0, count).Select(i => Add<MeshRenderer>(parent, "Upgrade" + i).gameObject).ToArray();
        }

        private T Prefab<T>(string name) where T : Component
        {
            return Add<T>(prefabs, name);
        }

        /// <summary>
        /// Creates a PrefabsPool child whose templates are the arguments in the order given; with
        /// no templates the array is empty.
        /// </summary>
        private static PrefabsPool Pool(Transform parent, string name, params Transform[] prefabs)
        {
            var pool = Add<PrefabsPool>(parent, name);
            pool.prefabs = prefabs;
            return pool;
        }

        private static T Add<T>(Transform parent, string name) where T : Component
        {
            return Child(parent, name).gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Passing false to SetParent keeps the new transform's local position, rotation and scale
        /// at identity under the parent.
        /// </summary>
        private static Transform Child(Transform parent, string name)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            return t;
        }

        private static void Send(object target, string method)
        {
            // Finds an instance method by name, public or not, and calls it with no arguments. A
            // missing name makes GetMethod return null, so Invoke throws NullReferenceException;
            // an overloaded name throws AmbiguousMatchException.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, null);
        }

        // Scripts that the scene wires by hand; the filler never makes one of its own.
        private static readonly Type[] Wired =
        {
            typeof(SpaceshipController), typeof(EnemySpawner), typeof(WeaponSelector), typeof(BaseWeapon), typeof(SpaceWavesManager),
            typeof(SpaceBonusesController), typeof(SpaceshipResearchScenario), typeof(Galtenor.Engine.CogTasks.BaseTask), typeof(PrefabsPool),
        };

        // Unity serializes every public (or [SerializeField]) field: a reference left empty in the
        // scene gets a blank object of its type here, arrays and lists are empty, strings "".
        private static void Fill(object target, int depth)
        {
            // DeclaredOnly makes each type yield only its own fields; the loop below walks the
            // base types itself, so inherited fields are still covered once each.
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // The walk stops at UnityEngine's own assembly and at object, so fields declared by
            // MonoBehaviour or Component are never filled.
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    // Skips readonly fields, [NonSerialized] fields, and non-public fields without
                    // [SerializeField], following the rule Unity uses to decide what it
                    // serializes.
                    if (f.IsInitOnly || f.Attributes.HasFlag(FieldAttributes.NotSerialized) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
                    {
                        continue;
                    }
                    object value = f.GetValue(target);
                    // A destroyed UnityEngine.Object compares equal to null through its overloaded
                    // operator, so such references count as empty. Any other value is tested
                    // against plain null.
                    if (value is Object o ? o != null : value != null)
                    {
                        continue;
                    }
                    // Make returns null for types it cannot build, and the field is then left
                    // unchanged.
                    object made = Make(f.FieldType, target as Component, f.Name, depth);
                    if (made != null)
                    {
                        f.SetValue(target, made);
                    }
                }
            }
        }

        /// <summary>
        /// Picks a blank value for a field type, and the order of the checks matters. A component
        /// array, for example, hits the first branch and becomes empty rather than receiving
        /// objects.
        /// </summary>
        private static object Make(Type type, Component owner, string name, int depth)
        {
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(string))
            {
                return "";
            }
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                // No blank is made when there is no owning component to parent it to, which is the
                // case while filling a plain serializable class. None is made past depth 4 either:
                // Fill(c, 0) allows blanks at depths 0 through 4 and refuses at 5, so
                // self-referencing types cannot nest without end. Wired types are left for the
                // scene to assign, and abstract types are skipped because AddComponent cannot
                // create them.
                if (owner == null || depth > 4 || Wired.Any(w => w.IsAssignableFrom(type)) || type.IsAbstract)
                {
                    return null;
                }
                // A blank art object: a UI element or a model with its animator.
                Transform child = Child(owner.transform, name);
                GameObject go = child.gameObject;
                // Adding RectTransform replaces the object's Transform. CanvasGroup and Animator
                // are added so scripts that look those up on the object find them.
                go.AddComponent<RectTransform>();
                go.AddComponent<CanvasGroup>();
                go.AddComponent<Animator>();
                // A MeshRenderer is added unless the field asks for a Renderer; in that case the
                // requested renderer type is added further down instead.
                if (!typeof(Renderer).IsAssignableFrom(type))
                {
                    go.AddComponent<MeshRenderer>();
                }
                if (type == typeof(GameObject))
                {
                    return go;
                }
                if (typeof(Transform).IsAssignableFrom(type))
                {
                    return go.transform;
                }
                // If the wanted type is already present, such as CanvasGroup, Animator or
                // MeshRenderer, that component is returned rather than a second one.
                if (go.transform.GetComponent(type) != null)
                {
                    return go.transform.GetComponent(type);
                }
                // AddComponent<T> is called through reflection because the type is only known at
                // run time; the new component is then filled one level deeper.
                var add = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type);
                var made = (Component)add.Invoke(child.gameObject, null);
                Fill(made, depth + 1);
                return made;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                // Other engine assets are looked up with Resources.Load<T>, using the field name
                // as the path. When nothing by that name exists, Load returns null and the field
                // stays empty.
                return typeof(Resources).GetMethod("Load", new[] { typeof(string) }).MakeGenericMethod(type).Invoke(null, new object[] { name });
            }
            if (type == typeof(AnimationCurve))
            {
                // A straight line from (0,0) to (1,1), so evaluating the curve at t returns t.
                return AnimationCurve.Linear(0f, 0f, 1f, 1f);
            }
            // Plain [Serializable] classes are created and filled one level deeper; structs fail
            // IsClass and delegates are excluded. GetConstructor only finds a public parameterless
            // constructor, so a class without one is skipped.
            if (type.IsClass && type.Attributes.HasFlag(TypeAttributes.Serializable) && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object made = Activator.CreateInstance(type);
                Fill(made, depth + 1);
                return made;
            }
            // Enums, numbers, structs and all other types keep their defaults.
            return null;
        }
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so scene and env start fresh every time. Dispose
    /// undoes what the constructor registers.
    /// </summary>
    public class SpaceshipTests : IDisposable
    {
        private readonly SpaceshipScene scene = new SpaceshipScene();
        /// <summary>
        /// Captured before any test changes it, so Dispose can put the value back; the first-wave
        /// quest test sets it to 1 s.
        /// </summary>
        private readonly float frameStep = Host.FrameStep;
        /// <summary>
        /// Null until a test creates an environment; Dispose closes it only in that case.
        /// </summary>
        private GaltenorEnvironment env;

        public SpaceshipTests()
        {
            Host.Reset();
            // A temporary folder named with a fresh GUID gives each test its own persistent data,
            // so accounts, scores and sessions saved by one test are not seen by another.
            Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "SpaceshipTests-" + Guid.NewGuid().ToString("N"));
            Host.LevelLoading += OnLevelLoading;
            // Seeds Unity's random generator with 7, so draws made through it follow the same
            // sequence on every run.
            UnityEngine.Random.InitState(7);
        }

        public void Dispose()
        {
            // The handler is removed first, and Host is reset before the frame step is restored,
            // so the saved step is the final value whatever Reset does to it.
            Host.LevelLoading -= OnLevelLoading;
            if (env != null)
            {
                env.Close();
            }
            Host.Reset();
            Host.FrameStep = frameStep;
        }

        private void OnLevelLoading(string level)
        {
            // Only the Spaceship level is built; other level names are ignored.
            if (level == "Spaceship")
            {
                scene.Build();
            }
        }

        /// <summary>
        /// Creates an environment and makes it current, then launches Spaceship. The scene is built
        /// through OnLevelLoading when that level loads, and one frame is run.
        /// </summary>
        private void Launch()
        {
            env = new GaltenorEnvironment();
            env.SetAsCurrent();
            env.MetagamesManager.Launch(MetagameKind.Spaceship);
            Host.RunFrame();
        }

        private static void RunUntil(Func<bool> done, float seconds = 60f)
        {
            // The frame budget is seconds / FrameStep, truncated; for example, 60 s at a 0.02 s
            // step gives 3000 frames. done runs before each frame and once more for the assertion,
            // so a predicate with side effects, like the players below, runs one extra time at the
            // end.
            for (int frames = (int)(seconds / Host.FrameStep); frames > 0 && !done(); frames--)
            {
                Host.RunFrame();
            }
            Assert.True(done(), "not reached in " + seconds + " s");
        }

        private void RunFor(float seconds)
        {
            // Truncates like RunUntil; 1.5 s at a 0.02 s step runs 75 frames.
            Host.RunFrames((int)(seconds / Host.FrameStep));
        }

        private IList<CogTaskSession> Sessions(CogTaskKind kind)
        {
            // Tests use the Count of this list to notice when a session of that kind has been
            // stored.
            return env.Account.Database.SelectLastCogTaskSessions(kind, 0);
        }

        // The drones the player can pick, and the one whose colour the cannon shows.
        private Drone[] ActiveDrones()
        {
            // Only spawned pool instances whose Drone has Highlightable set are counted.
            return scene.Drones.dronesPrefabs.AllSpawned.Select(t => t.GetComponent<Drone>()).Where(d => d.Highlightable).ToArray();
        }

        private Drone MarkedDrone()
        {
            // Uses the cannon's first material colour and chooses the active drone whose colour is
            // nearest by summed channel difference, so small differences between colours do not
            // matter. First throws if no drone is active.
            Color cannon = scene.DroneWeapon.colorRenderer.materials[0].color;
            return ActiveDrones().OrderBy(d => ColorDistance(d.Renderer.material.color, cannon)).First();
        }

        private static float ColorDistance(Color a, Color b)
        {
            // Alpha is ignored; for example, (1, 0, 0) against (0.9, 0.1, 0) gives 0.1 + 0.1 + 0 =
            // 0.2.
            return Math.Abs(a.r - b.r) + Math.Abs(a.g - b.g) + Math.Abs(a.b - b.b);
        }

        // Answers each LaserDrones trial once the cannon has taken its colour, until done.
        private void PlayDrones(Func<int, bool> rightAnswer, Func<bool> done, float seconds = 120f)
        {
            // trial counts the clicks made and is passed to rightAnswer; selecting is the time
            // spent in the current Select state.
            int trial = 0;
            float selecting = 0f;
            RunUntil(() =>
            {
                if (scene.Drones.State != DroneTask.TaskState.Select)
                {
                    // Leaving Select resets the timer, so the wait starts over for the next trial.
                    selecting = 0f;
                    return done();
                }
                selecting += Host.FrameStep;
                // Waits ColorChangeTime plus 0.1 s so MarkedDrone reads the cannon's settled
                // colour. Each further frame still in Select clicks again and advances trial.
                if (selecting > scene.DroneWeapon.ColorChangeTime + 0.1f)
                {
                    Drone marked = MarkedDrone();
                    // A wrong answer clicks the first active drone whose Color differs from the
                    // marked one; First throws if every drone shares that colour.
                    Drone pick = rightAnswer(trial++) ? marked : ActiveDrones().First(d => d.Color != marked.Color);
                    pick.OnCursorClick();
                }
                return done();
            }, seconds);
        }

        // Picks another weapon on the selector, as the cursor click on its button does.
        private void ChooseWeapon(CogTaskKind kind)
        {
            // Waits up to 60 s until the controller reports the chosen kind as current and is back
            // in PlayCogtask.
            scene.Selector.FindWeaponBtn(kind).button.OnCursorClick();
            RunUntil(() => scene.Controller.CurrentTask == kind && scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);
        }

        // The box a beam points at: its highlight sits on the box's beam pivot.
        private static PewPewStimulus Marked(AnimatedBeam beam)
        {
            Transform t = beam.highlight.transform;
            // Walks up the parents from the highlight; if no ancestor holds a PewPewStimulus, t
            // becomes null and the next call throws.
            while (t.GetComponent<PewPewStimulus>() == null)
            {
                t = t.parent;
            }
            return t.GetComponent<PewPewStimulus>();
        }

        // Answers each PewPew question (the two boxes the beams point at) once asked.
        private void PlayPewPew(Func<int, bool> rightAnswer, int sessions = 1)
        {
            // move counts the answers given and is passed to rightAnswer.
            int move = 0;
            RunUntil(() =>
            {
                AnimatedBeam[] beams = scene.PewPew.beams;
                // Both beams enabled means a question is showing, and "equal" means the same Index
                // and Color. The equals button is clicked when that matches rightAnswer, so a
                // false answer picks the opposite button: equal boxes with a false answer click
                // notEqualsButton.
                if (beams.All(b => b.enabled))
                {
                    var first = Marked(beams[0]);
                    var second = Marked(beams[1]);
                    bool equal = first.Index == second.Index && first.Color == second.Color;
                    PewPewButtons buttons = scene.PewPew.Buttons;
                    (equal == rightAnswer(move++) ? buttons.equalsButton : buttons.notEqualsButton).OnCursorClick();
                }
                // Stops once at least the requested number of PewPew sessions has been stored,
                // within 120 s.
                return Sessions(CogTaskKind.PewPew).Count >= sessions;
            }, 120f);
        }

        // Turns and swaps FireStorm rings as the player's swipes do until the preview bar shows a
        // match, then fires.
        private void PlayFireStorm()
        {
            FireStormWeapon weapon = scene.FireStormWeapon;
            Transform fill = weapon.ProgressBar.FillRenderer.transform;
            // The bar empties when the rings appear.
            RunUntil(() => fill.localScale == Vector3.zero);
            // A fixed seed makes the ring picks and swipes repeat on every run.
            var random = new System.Random(5);
            // Up to 200 moves, each hovering a random ring and then swiping up, down or left,
            // followed by 1.5 s of frames, which is at most 300 simulated seconds. The loop ends
            // as soon as the bar's x scale is above zero.
            for (int move = 0; move < 200 && fill.localScale.x <= 0f; move++)
            {
                weapon.Rings[random.Next(weapon.Rings.Length)].OnCursorOver();
                switch (random.Next(3))
                {
                    case 0: scene.FireStorm.OnSwipeUp(); break;
                    case 1: scene.FireStorm.OnSwipeDown(); break;
                    default: scene.FireStorm.OnSwipeLeft(); break;
                }
                RunFor(1.5f);
            }
            Assert.True(fill.localScale.x > 0f, "no match lined up");
            // Clicking the bar fires the lined-up match.
            weapon.ProgressBar.OnCursorClick();
        }

        [Fact]
        public void LaunchJoinsTheLevelSpawnsTheFirstWaveAndArmsTheDefaultWeapon()
        {
            Launch();
            Assert.Equal("Spaceship", Application.loadedLevelName);

            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);

            // The default table's first wave holds a single fighter, and the weapon comes from
            // DefaultWeapon, which is LaserDrones unless a test changes it.
            Assert.Equal(1, scene.Spawner.Enemies.Count);
            Assert.Equal(EnemyType.Fighter, scene.Spawner.Enemies[0].Ship.type);
            Assert.Equal(CogTaskKind.LaserDrones, scene.Controller.CurrentTask);
            Assert.Same(scene.DroneWeapon, scene.Controller.GetCurrentWeapon());
        }

        [Fact]
        public void LaserDronesSessionHitsTheWholeWaveAndIsStoredWithItsDifficulty()
        {
            scene.WavesTable = "w:22";
            Launch();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);

            // trial != 1 answers the first trial right and the second wrong, which gives the 0.5
            // score asserted below.
            PlayDrones(trial => trial != 1, () => Sessions(CogTaskKind.LaserDrones).Count > 0);

            // First session: the lowest difficulty, two drones of two colours, so two trials.
            CogTaskSession session = Sessions(CogTaskKind.LaserDrones).Single();
            Assert.Equal(0.5, session.Score, 3);
            Assert.Equal(2, session.DifficultyParams.GetAsFloorToInt(KnownParams.LaserDrones.NumOrbs));
            // One right answer: the lasers hit every ship of the wave once.
            foreach (EnemyDesc enemy in scene.Spawner.Enemies)
            {
                // 600 is the Cruiser shield value from Build, and one hit takes 120 off it.
                Assert.Equal(600 - 120, enemy.HealthPoints.Shield);
            }
        }

        [Fact]
        public void PewPewSessionShootsTheSelectedShipAndIsStoredWithItsDifficulty()
        {
            scene.WavesTable = "w:3";
            Launch();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);
            ChooseWeapon(CogTaskKind.PewPew);

            // move != 3 makes only the fourth answer wrong.
            PlayPewPew(move => move != 3);

            // Seven answers a session, one wrong; four boxes at the lowest difficulty.
            CogTaskSession session = Sessions(CogTaskKind.PewPew).Single();
            Assert.Equal(6.0 / 7.0, session.Score, 3);
            Assert.Equal(4, session.DifficultyParams.GetAsFloorToInt(KnownParams.PewPew.NumStimuli));
            // The board holds as many boxes as the stored NumStimuli.
            Assert.Equal(4, scene.PewPew.boxesPool.AllSpawned.Count());
            // Each right answer sends a volley of fireballs at the selected ship.
            RunFor(1f);
            // 1500 is the Battleship shield value from Build; six right answers at 210 each leave
            // 1500 - 1260 = 240.
            Assert.Equal(1500 - 6 * 210, scene.Spawner.Enemies[0].HealthPoints.Shield);
        }

        [Fact]
        public void FireStormVolleyHitsTheWaveBeforeTheSessionEndsAndTheWeaponsAreOffered()
        {
            // The time for each task is up, so the scenario offers the weapons after this session
            // instead of starting another.
            scene.WavesTable = "w:33";
            scene.TimeForEachTask = 0f;
            Launch();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);
            ChooseWeapon(CogTaskKind.FireStorm);

            PlayFireStorm();
            // The volley is fired first, and the session is stored afterwards.
            RunUntil(() => Sessions(CogTaskKind.FireStorm).Count > 0);

            double factor = Sessions(CogTaskKind.FireStorm).Single().Score;
            Assert.InRange(factor, 0.01, 1.0);
            Assert.Equal(factor, scene.FireStorm.GetScore(), 3);
            foreach (EnemyDesc enemy in scene.Spawner.Enemies)
            {
                // Damage is 800 scaled by the score and rounded; a score of 0.5, for example,
                // takes 400 off 1500 and leaves 1100.
                Assert.Equal(1500 - Mathf.RoundToInt(800 * (float)factor), enemy.HealthPoints.Shield);
            }
        }

        [Fact]
        public void KilledShipsPayIncomeIntoTheBalanceAndAddTheirArmourToTheScore()
        {
            scene.WavesTable = "w:11111111\nw:3";
            Launch();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);
            EnemyDesc[] wave = scene.Spawner.Enemies.ToArray();

            // Every trial is answered right until the controller moves on to the second wave.
            PlayDrones(trial => true, () => scene.Controller.CurrentWave == 1);

            // Seven kills in ten pay 10 to 26 cogbits each for a fighter.
            int balance = env.PurchasesManager.GetIngameCurrencyAmount();
            // The lower bound requires at least one paid kill; the upper bound is eight kills at
            // 26, the top of the fighter range.
            Assert.InRange(balance, 10, 8 * 26);
            Assert.Equal(balance.ToString(), scene.Controller.moneyText.text);
            // The score text is the sum of the first wave's initial armour, and each ship's
            // initial armour only has to lie between 300 and 500, not equal the template's 400.
            Assert.Equal(wave.Sum(e => e.InitialArmor).ToString(), scene.Controller.scoreText.text);
            Assert.All(wave, e => Assert.InRange(e.InitialArmor, 300, 500));
        }

        [Fact]
        public void BombFromAKilledShipDamagesEveryShipOfTheWave()
        {
            scene.WavesTable = "w:1 b:100 h:0\nw:22 b:0 h:0";
            Launch();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);
            PlayDrones(trial => true, () => scene.Controller.CurrentWave == 1);
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);

            // The bonus dropped in the first wave lands in the first slot, ready to click once the
            // second wave is playing.
            SpaceBonusSlot slot = scene.Bonuses.bonusesSlots[0];
            Assert.True(slot.button.IsInteractable);
            slot.button.OnCursorClick();
            RunFor(4f);

            // Each ship takes 25 to 49 % of its class's armour, shields first.
            int[] shields = scene.Spawner.Enemies.Select(e => e.HealthPoints.Shield).ToArray();
            Assert.Equal(2, shields.Length);
            Assert.Equal(shields[0], shields[1]);
            // 25 % and 49 % of the Cruiser armour of 900 are 225 and 441. Both ships match because
            // the bomb hits each for the same amount.
            Assert.InRange(600 - shields[0], 225, 441);
            // Using the bomb returns it to the pool, so no bonus stays spawned.
            Assert.Empty(scene.Bonuses.bonusesPool.AllSpawned);
        }

        [Fact]
        public void UpgradesBoughtWithCogbitsRaiseArmourShieldsAndWeaponDamage()
        {
            // The environment is created before launch so the purchases are already owned when the
            // level reads them.
            env = new GaltenorEnvironment();
            env.SetAsCurrent();
            var purchases = env.PurchasesManager;
            purchases.TakeIncome("Test", "Test", new Galtenor.Engine.Purchases.MoneyAmount(2000), null);
            Assert.True(purchases.BuyPurchase(Galtenor.Metagames.Spaceship.Purchases.Purchase.ArmorUpgradeLevel1, 1, null, null));
            Assert.True(purchases.BuyPurchase(Galtenor.Metagames.Spaceship.Purchases.Purchase.ShieldUpgradeLevel1, 1, null, null));
            Assert.True(purchases.BuyPurchase(Galtenor.Metagames.Spaceship.Purchases.Purchase.LaserDronesUpgradeLevel1, 1, null, null));
            // The three prices sum to 1250, leaving 750 cogbits.
            Assert.Equal(2000 - 150 - 600 - 500, purchases.GetIngameCurrencyAmount());

            env.MetagamesManager.Launch(MetagameKind.Spaceship);
            Host.RunFrame();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);

            Assert.Equal(8000, scene.Controller.InitialArmor);
            Assert.Equal(1800, scene.Controller.InitialShields);
            Assert.Equal(360, scene.DroneWeapon.ArmorDamage);
            Assert.Equal(140, scene.DroneWeapon.ShieldDamage);
            // With the level-1 drone upgrade bought, the second upgrade board is shown.
            Assert.True(scene.DroneWeapon.upgradedWeapons[1].activeSelf);
        }

        [Fact]
        public void GameOverStoresTheBestScoreMiaReactsAndRestartPlaysAgain()
        {
            scene.WavesTable = "w:1\nw:3333333333";
            // With the research scenario disabled, the player keeps the default weapon.
            scene.Behaviour = SpaceshipResearchScenario.ResearchBehaviour.Disabled;
            Launch();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);
            int fighterArmour = scene.Spawner.Enemies[0].InitialArmor;
            PlayDrones(trial => true, () => scene.Controller.CurrentWave == 1);

            // The ten battleships of the second wave shoot the ship down.
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.GameOver, 180f);
            // Only the first-wave fighter was killed, so the best score equals its armour.
            Assert.Equal(fighterArmour, env.Account.Database.SelectMetagameScore(MetagameKind.Spaceship).Score);
            Assert.Equal(fighterArmour.ToString(), scene.Controller.gameoverController.textScore.text);
            // The game over shows the wave reached counting from one, so losing on the second wave
            // displays "2".
            Assert.Equal("2", scene.Controller.gameoverController.textWaveNumber.text);
            RunFor(scene.Controller.GameOverReactionDelay + 0.5f);
            Assert.Same(scene.MiaGameOverTrack.Clip, scene.MiaReactions.MiaSpeaker.clip);

            RunUntil(() => scene.Controller.gameoverController.restartButton.IsInteractable);
            scene.Controller.gameoverController.restartButton.OnCursorClick();
            // The restart resets the wave and the armour as part of the click, before any further
            // frame runs.
            Assert.Equal(0, scene.Controller.CurrentWave);
            Assert.Equal(scene.Controller.InitialArmor, scene.Controller.CurrentArmor);
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);
            Assert.Equal(EnemyType.Fighter, scene.Spawner.Enemies.Single().Ship.type);
        }

        [Fact]
        public void ARunResumesThreeWavesBeforeTheSavedOneWithoutGrantingTheTenWavesQuest()
        {
            env = new GaltenorEnvironment();
            env.SetAsCurrent();
            // A saved run that reached wave 13 resumes three waves back, at index 10, which the
            // wave text shows counting from one as "11".
            env.Account.Database.UpdateMetagameData(new MetagameData { MetagameKind = MetagameKind.Spaceship, Data = "{\"LastWaveReached\":13}" });
            var completed = new List<string>();
            env.QuestsManager.QuestComplete += (kind, quest, desc) => completed.Add(quest.GetId());

            env.MetagamesManager.Launch(MetagameKind.Spaceship);
            Host.RunFrame();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);

            Assert.Equal(10, scene.Controller.CurrentWave);
            Assert.Equal("11", scene.Controller.waveNumberText.text);
            Assert.Equal(4, scene.Spawner.Enemies.Count);
            // A resumed run does not count toward the ten-waves quest.
            Assert.DoesNotContain("10 waves without losing armor", completed);
        }

        [Fact]
        public void LosingOnTheFirstWaveCompletesItsQuest()
        {
            scene.WavesTable = "w:3333333333";
            // With research disabled and no input from the test, the battleships shoot the ship
            // down on the first wave.
            scene.Behaviour = SpaceshipResearchScenario.ResearchBehaviour.Disabled;
            env = new GaltenorEnvironment();
            env.SetAsCurrent();
            var completed = new List<string>();
            env.QuestsManager.QuestComplete += (kind, quest, desc) => completed.Add(quest.GetId());

            env.MetagamesManager.Launch(MetagameKind.Spaceship);
            Host.RunFrame();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.GameOver, 180f);
            // One more second of frames lets the quest completion register after the game over.
            RunFor(1f);

            Assert.Contains("Lose on the first wave", completed);

            // The game over leaves the play timer running: half an hour in Stardust completes its quest.
            Host.FrameStep = 1f;
            RunFor(30 * 60f);
            Assert.Contains("Play Stardust 30 minutes in a row", completed);
        }

        [Fact]
        public void AWaveWithoutAnEntryForABonusKindNeverDropsThatKind()
        {
            // A wave made by hand in the scene lists only the health kit.
            scene.Setup = sc => sc.Waves.waves = new[]
            {
                new SpaceWave
                {
                    enemyShips = new[] { EnemyType.Fighter },
                    bonusesParams = new[] { new SpaceWaveBonusParams { bonusKind = SpaceBonusKind.HealthKit, spawnProbability = 100 } },
                },
            };
            Launch();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);

            PlayDrones(trial => true, () => scene.Controller.CurrentWave == 1);

            // Single also asserts that exactly one bonus dropped.
            Transform bonus = scene.Bonuses.bonusesPool.AllSpawned.Single();
            Assert.Equal(SpaceBonusKind.HealthKit, bonus.GetComponent<SpaceBonus>().Kind);
        }

        [Fact]
        public void PewPewBoxesCloseOverThePushInTime()
        {
            scene.DefaultWeapon = CogTaskKind.PewPew;
            // Set through Setup so the task has its push-in time before it wakes.
            scene.Setup = sc => sc.PewPew.PushinTime = 2f;
            Launch();
            RunUntil(() => scene.PewPew.boxesPool.AllSpawned.Count() == 4);

            // Out in 1 s, shown for 2 s, then half way through the 2 s push-in.
            RunFor(scene.PewPew.PopoutTime + scene.PewPew.RememberTime + 1f);

            foreach (Transform box in scene.PewPew.boxesPool.AllSpawned)
            {
                MonsterBoxAnimator animator = box.GetComponent<PewPewStimulus>().box;
                // The range of ±0.1 around -0.5 accepts the position reached by the frame that
                // lands nearest the midpoint.
                Assert.InRange(animator.monsterParent.localPosition.y, -0.6f, -0.4f);
            }
        }

        [Fact]
        public void DebugDamageSwitchHalvesTheShipsHealth()
        {
            scene.WavesTable = "w:2";
            Launch();
            RunUntil(() => scene.Controller.GetState() == SpaceshipController.State.PlayCogtask);
            EnemyDesc enemy = scene.Spawner.Enemies[0];
            int armor = enemy.HealthPoints.Armor;

            enemy.Ship.debugDealDamage = true;
            Host.RunFrame();

            // 300 is half the Cruiser shield value of 600.
            Assert.Equal(300, enemy.HealthPoints.Shield);
            // Integer division rounds the removed half down; 900 leaves 450, and 901 would leave
            // 451.
            Assert.Equal(armor - armor / 2, enemy.HealthPoints.Armor);
        }

        [Fact]
        public void DifficultyTablesStayWithinTheParamRangesAndNeverShrinkTheBoard()
        {
            // Each table is paired with the parameter that sets its board size.
            var tables = new Dictionary<ICogTaskDifficultyTable, ParamDefinition>
            {
                { new DroneDifficultyTable(), KnownParams.LaserDrones.NumOrbs },
                { new PewPewDifficultyTable(), KnownParams.PewPew.NumStimuli },
                { new FireStormDifficultyTable(), KnownParams.FireStorm.NumLines },
            };
            foreach (var table in tables)
            {
                double size = 0;
                // Every value at every level must lie within its parameter's Min and Max, and the
                // size parameter must never go down from one level to the next. size starts at 0,
                // so the first comparison passes for any size that is not negative.
                for (int level = 0; level < table.Key.GetNumLevels(); level++)
                {
                    ParamsVector levelParams = table.Key.GetParamsForLevel(level);
                    foreach (var p in levelParams)
                    {
                        Assert.InRange(p.Value, p.Key.Min, p.Key.Max);
                    }
                    Assert.True(levelParams[table.Value] >= size, table.Key.GetType().Name + " level " + level);
                    size = levelParams[table.Value];
                }
                // The size must start at its Min on level 0 and reach its Max on the last level.
                Assert.Equal(table.Value.Min, table.Key.GetParamsForLevel(0)[table.Value]);
                Assert.Equal(table.Value.Max, size);
            }
        }

        [Theory]
        [InlineData(4, 1)]
        [InlineData(5, 1)]
        [InlineData(6, 2)]
        [InlineData(7, 2)]
        [InlineData(8, 2)]
        [InlineData(9, 3)]
        public void PewPewBoardHoldsTheIdenticalPairsItsSizeCallsFor(int boxes, int pairs)
        {
            env = new GaltenorEnvironment();
            env.SetAsCurrent();
            // The last session played sets the difficulty of the next one.
            var difficulty = new DefaultParams().GetDefaults();
            // Only the box count differs from the defaults, and the 0.5 score is kept with it.
            difficulty[KnownParams.PewPew.NumStimuli] = boxes;
            env.Account.Database.AddCogTaskSession(new CogTaskSession { TaskKind = CogTaskKind.PewPew, DifficultyParams = difficulty, Score = 0.5 });
            scene.DefaultWeapon = CogTaskKind.PewPew;

            env.MetagamesManager.Launch(MetagameKind.Spaceship);
            Host.RunFrame();
            // Waits until the board shows the requested number of boxes.
            RunUntil(() => scene.PewPew.boxesPool.AllSpawned.Count() == boxes);

            var board = scene.PewPew.boxesPool.AllSpawned.Select(t => t.GetComponent<PewPewStimulus>()).ToArray();
            int identical = 0;
            for (int i = 0; i < board.Length; i++)
            {
                for (int j = i + 1; j < board.Length; j++)
                {
                    // Counts unordered pairs with the same Index and Color; the most possible is
                    // n(n - 1) / 2, for example 6 for 4 boxes.
                    identical += board[i].Index == board[j].Index && board[i].Color == board[j].Color ? 1 : 0;
                }
            }
            Assert.InRange(identical, pairs, boxes * (boxes - 1) / 2);
            // At least one box differs from the first, so the board is never made of a single
            // kind.
            Assert.Contains(board, b => b.Index != board[0].Index || b.Color != board[0].Color);
        }

        [Fact]
        public void FormationsPutEveryShipAndDroneOnItsOwnCell()
        {
            // Every preset type, with 1 to 10 units and 30 random picks each, must give exactly
            // count rows and count distinct cells on the hex map, so no two units share a cell.
            foreach (HexMapPresets.PresetType type in Enum.GetValues(typeof(HexMapPresets.PresetType)))
            {
                for (int count = 1; count <= 10; count++)
                {
                    for (int pick = 0; pick < 30; pick++)
                    {
                        int[,] preset = HexMapPresets.GetRandomPreset(count, type);
                        Assert.Equal(count, preset.GetLength(0));
                        Assert.Equal(count, HexMap.FromPreset(preset).Count);
                    }
                }
            }
        }

        [Fact]
        public void KillIncomeIsRolledFromTheShipClassRangeAndCollectedIntoTheBalance()
        {
            env = new GaltenorEnvironment();
            env.SetAsCurrent();
            var ranges = new Dictionary<EnemyType, int[]>
            {
                { EnemyType.Fighter, new[] { 10, 26 } }, { EnemyType.Cruiser, new[] { 30, 78 } }, { EnemyType.Battleship, new[] { 100, 188 } },
            };
            int total = 0, paid = 0;
            foreach (var range in ranges)
            {
                var ship = new GameObject(range.Key.ToString()).AddComponent<EnemyShip>();
                ship.type = range.Key;
                // 200 rolls per class make 600 in all.
                for (int kill = 0; kill < 200; kill++)
                {
                    int income = Galtenor.Metagames.Spaceship.Purchases.Income.GatherRandomIncomeForKill(ship);
                    if (income != 0)
                    {
                        Assert.InRange(income, range.Value[0], range.Value[1]);
                        paid++;
                    }
                    total += income;
                }
            }
            // About seven kills in ten pay.
            Assert.InRange(paid, 360, 480);

            var rewards = new List<int>();
            // The callback runs once per paid kill, and the balance ends up equal to the total of
            // all rolls, zeros included.
            Galtenor.Metagames.Spaceship.Purchases.Income.CollectIncome(env, (id, money, result, context) => rewards.Add(money));
            Assert.Equal(paid, rewards.Count);
            Assert.Equal(total, env.PurchasesManager.GetIngameCurrencyAmount());
        }
    }
}
