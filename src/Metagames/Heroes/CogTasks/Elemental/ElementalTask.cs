/*
 * Runs a spatial puzzle in which a stack of cube layers is first shown as a figure and then moved
 * aside. The same layers are randomized and laid out around a ring. The player turns the active
 * layer with up and down swipes and steps along the ring with left and right swipes, then clicks
 * to fold the layers into a stack, which is scored against the figure. Control is a timer-driven
 * state machine: Update dispatches on State, each Update method advances Timer and calls SetState
 * once its duration has passed, and SetState resets Timer for the next state. LayerdMaps (the
 * player's layers), FigureMaps (the target), ActiveLayer and FoldTimings are the state these steps
 * share. BeginTask must run before any state does work, and EndTask returns every cube to the
 * pool.
 */
using System;
using UnityEngine;
using Galtenor.Engine.Events;
using Galtenor.Engine.Tutorials;
using Galtenor.Engine.Input;
using Galtenor.Engine.CogTasks;
using Galtenor.Tools;
using Galtenor.Engine.Audio;
using Galtenor.Tutorial;

namespace Galtenor.Metagames.Heroes.CogTasks.Elemental {
    public class ElementalTask : BaseHeroTask, IInputListener, IFilteredListener, IInputSwipeListener, IInputClickListener {

        /// <summary>
        /// The flow is SpawnAnimation, Remember, MoveFigure, then WatingInput, which loops through
        /// RotatingRing or RotatingLayer or goes on to PreFolding, Folding, ShowResult and
        /// FinalAnimation. EndTask sets Idle, and Update does nothing in that state.
        /// </summary>
        private enum TaskState { Idle, Remember, MoveFigure, WatingInput, RotatingRing, RotatingLayer, PreFolding, Folding, ShowResult, FinalAnimation, SpawnAnimation }

        [Tooltip("Level of Difficulty. If > 0 then get grid size and num of cubes from the table, else - from above fields")]
        public int DiffLevel = 0;
        [Header("Difficulty Params")]
        public int GridSize = 7;
        /// <summary>
        /// Its length becomes NumLayers and each entry is that layer's cube count. It must not be
        /// longer than LAYERS_MAX, because only that many layer objects exist and Layers is indexed
        /// by layer.
        /// </summary>
        public int[] CubesInLayers = new int[LAYERS_MAX];
        [Header("Timings")]
        public float RememberTime = 2.0f;              // time to remember
        public float MoveFigureTime = 0.5f;           // time to move figure to top  
        public float RingRotationTime = 0.5f;         // time of rotation 90 deg CW or CCW
        public float LayerRotationTime = 0.5f;        // time of flipping the layer
        public float StackPreFoldingTime = 1.0f;      // time of pre-folding ring of layers to stack
        public float StackFoldingTime = 1.0f;         // time of folding layers into stack
        /// <summary>
        /// Both overlap values are only used when NumLayers is 3 or more. With fewer layers,
        /// progress is a plain linear Timer divided by the duration.
        /// </summary>
        public float StackPreFoldingOverlap = 0.5f;     // overlap time for staggered folding, 0 - no overlap, 1 - full overlap
        public float StackFoldingOverlap = 0.5f;     // overlap time for staggered folding, 0 - no overlap, 1 - full overlap
        public float ShowResultTime = 2.0f;           // time of showing result
        public float FinalAnimationTime = 1.5f;       // time of playing final animation
        public float SpawnAnimationTime = 1.5f;       // time of spawning prop animation
        /// <summary>
        /// Maps the clamped fraction of elapsed time to animation progress for the spawn and final
        /// animations. With these keys, 30% of the time already gives 0.75.
        /// </summary>
        public AnimationCurve scaleCurve = new AnimationCurve(
            new Keyframe(0.0f, 0.0f), new Keyframe(0.3f, 0.75f), new Keyframe(1.0f, 1.0f));
        [Header("Animations")]
        public ParticleSystem spawnPartSystem;
        public ParticleSystem blowPartSystem;
        [Header("Factors")]
        public float RingScale = 5.0f;                // distance from center to a layer           
        public int RingAngleStep = 90;               // angle between layers 
        /// <summary>
        /// A pre-folded layer l sits at radius RingScale - l*(1+LayerGap); with 5 and 0.25, layer 2
        /// sits at 2.5.
        /// </summary>
        public float LayerGap = 0.25f;                // gaps between layers (squashing factor)
        /// <summary>
        /// Spawn grows the figure to p*0.95 and the final animation shrinks the layers to 1 -
        /// p*0.95, so at p = 1 they end at 0.05.
        /// </summary>
        public float animationFactor = 0.95f;           // animation factor (squashing)
        [Header("Figure")]
        public float FigureGap = 4;                   // gap between layers area and figure
        public float FigureDepth = -5.0f;             // depth (Z distance) of the figure from the layers 
        public float FigureScale = 0.5f;              // scale of the figure
        [Header("Content")]
        public PrefabsPool CubesPool;
        public ElementalFigure FigureCont;
        public Transform LayersCont;
        public ElementalLayer LayerPrefab;
        public Material DefaultMaterial;
        public Difficulties Difficulties;
        public Canvas BackCanvas;

        private float Timer = 0.0f;
        private TaskState State = TaskState.Idle;
        /// <summary>
        /// Constructed with LAYERS_MAX*LAYERS_MAX, that is 16. Each DistributeOverlapped call
        /// spreads one duration over the layers about to move, and ProgressFor(r, Timer) returns
        /// the staggered progress of the r-th of them.
        /// </summary>
        private TimingDistributor FoldTimings = new TimingDistributor(LAYERS_MAX * LAYERS_MAX);
        /// <summary>
        /// x is half the grid span and y is half the layer span; GridSize 7 and 4 layers give (3,
        /// 1.5). Subtracting them centres cubes on x and z, which both use Offset.x, and centres
        /// the figure vertically.
        /// </summary>
        private Vector2 Offset;
        private int NumLayers;
        /// <summary>
        /// The index the player acts on. It starts at 0, changes with ring rotations and stays
        /// within 0..NumLayers-1.
        /// </summary>
        private int ActiveLayer;
        private ElementalLayer[] Layers;
        /// <summary>
        /// The player's maps are indexed like Layers. FigureMaps is a copy taken before the
        /// player's maps are randomized.
        /// </summary>
        private LayerMap[] LayerdMaps;
        private LayerMap[] FigureMaps;
        private Quaternion FromRotation;
        private Quaternion ToRotation;
        /// <summary>
        /// -1 for counter-clockwise and +1 for clockwise. RotateRing and RotateLayer set it, and
        /// the two rotation updates read it.
        /// </summary>
        private int RotationDir;
        /// <summary>
        /// The materials are created once and reused across runs. layerColors keeps their original
        /// colours because ShowResult fades the materials, and BeginTask restores them.
        /// </summary>
        private Material[] layerMaterials;
        private Color[] layerColors;
        [Header("References")]
        public AudioSpeaker speaker;

        public override void SetupDifficulties(ParamsVector taskParams) {
            base.SetupDifficulties(taskParams);
            // A level of 0 or less keeps the GridSize and CubesInLayers set in the inspector.
            DiffLevel = taskParams.GetAsFloorToInt(KnownParams.Elemental.DiffLevel);
        }

        /// <summary>
        /// Only the rotation, move-figure and folding states play a sound. Resetting Timer lets
        /// each state's update measure its own time from zero.
        /// </summary>
        private void SetState(TaskState state) {
            switch (state) {
                case TaskState.RotatingRing:
                case TaskState.RotatingLayer:
                    PlayAudio("elemental_unity_rotating_cubes");
                    break;
                case TaskState.MoveFigure:
                    PlayAudio("elemental_unity_cubes_disappearing");
                    break;
                case TaskState.Folding:
                    PlayAudio("elemental_unity_end");
                    break;
            }
            Timer = 0.0f;
            State = state;
        }

        /// <summary>
        /// Always instantiates LAYERS_MAX layers under LayersCont, at heights 0 to 3, whatever
        /// NumLayers is. The objects are made once and reused by later BeginTask calls.
        /// </summary>
        private void CreateLayersGO() {
            Layers = new ElementalLayer[LAYERS_MAX];
            for (int i = 0; i < LAYERS_MAX; ++i) {
                ElementalLayer layer = GameObject.Instantiate(LayerPrefab);
                layer.name = String.Format("Layer {0}", i);
                layer.transform.SetParent(LayersCont);
                layer.transform.localPosition = new Vector3(0, i, 0);
                Layers[i] = layer;
            }
        }

        /// <summary>
        /// The difficulty must be applied before NumLayers is read from CubesInLayers.Length. Spawn
        /// must run last because it depends on GridSize and NumLayers.
        /// </summary>
        public override void BeginTask() {
            base.BeginTask();
            if (Layers == null) {
                CreateLayersGO();
            }
            if (layerMaterials == null) {
                // On the first run the coloured materials are created and their colours saved; on
                // later runs those saved colours are put back after ShowResult faded them.
                ColorsProvider.AssignColoredMaterials(gameObject, DefaultMaterial, out layerMaterials);
                layerColors = new Color[layerMaterials.Length];
                for (int i = 0; i < layerColors.Length; i++) {
                    layerColors[i] = layerMaterials[i].color;
                }
            } else {
                for (int i = 0; i < layerColors.Length; i++) {
                    layerMaterials[i].color = layerColors[i];
                }
            }
            if (DiffLevel > 0 && Difficulties != null) {
                var diffLevel = Difficulties.DifficultyTable[DiffLevel - 1];
                GridSize = diffLevel.GridSize;
                // The table's array is assigned itself, not copied, so NumLayers follows that
                // row's length.
                CubesInLayers = diffLevel.CubesInLayers;
            }
            Timer = 0f;
            ActiveLayer = 0;
            NumLayers = CubesInLayers.Length;
            InputController.Instance.AddListener(this);
            BackCanvas.gameObject.SetActive(false);
            (BackCanvas.transform as RectTransform).sizeDelta = Vector2.one * 100.0f * GridSize;
            HideLayerBorders();
            // These Click subscriptions are undone in EndTask. The two calls must stay paired, or
            // OnLayerClick runs more than once per click. Resetting the scale undoes the final
            // animation's shrink.
            foreach (ElementalLayer layer in Layers) {
                layer.Click += OnLayerClick;
                layer.transform.localScale = Vector3.one;
            }
            Spawn();
        }

        public override void EndTask(bool wasTerminated) {
            // Idle is set first so Update stops driving any animation before the cubes are
            // recycled.
            SetState(TaskState.Idle);
            InputController.Instance.RemoveListener(this);
            foreach (ElementalLayer layer in Layers) {
                layer.Click -= OnLayerClick;
            }
            FigureCont.StopRotation();
            RecycleAll();
            HideLayerBorders();
            BackCanvas.gameObject.SetActive(false);
            base.EndTask(wasTerminated);
        }

        public override void TerminateTask() {
            base.TerminateTask();
            EndTask(true);
        }

        public override double GetScore() {
            // Divides LayerMap.Compare's result by the total cube count; for example, 9 with 3+4+5
            // cubes gives 0.75.
            int cubesCnt = 0;
            foreach (int n in CubesInLayers) {
                cubesCnt += n;
            }
            int score = LayerMap.Compare(LayerdMaps, FigureMaps, NumLayers);
            return score / (double)cubesCnt;
        }

        public override Vector3 GetFinalPosition() {
            // After the final animation the stacked result is built on Layers[0].
            return Layers[0].transform.position;
        }

        protected override void Update() {
            base.Update();
            // WatingInput has no per-frame work; it waits for swipe and click callbacks.
            switch (State) {
                case TaskState.Remember: UpdateRemember(); break;
                case TaskState.MoveFigure: UpdateMoveFigure(); break;
                case TaskState.RotatingRing: UpdateRingRotation(); break;
                case TaskState.RotatingLayer: UpdateLayerRotation(); break;
                case TaskState.PreFolding: UpdatePreFolding(); break;
                case TaskState.Folding: UpdateFolding(); break;
                case TaskState.ShowResult: UpdateShowResult(); break;
                case TaskState.FinalAnimation: UpdateFinalAnimation(); break;
                case TaskState.SpawnAnimation: UpdateSpawnAnimation(); break;
            }
        }

        private void UpdateSpawnAnimation() {
            Timer += Time.deltaTime;
            float p = GetAnimationProgress(SpawnAnimationTime);
            FigureCont.transform.localScale = Vector3.one * p * animationFactor;
            // Tests the curve value, not Timer, so the state changes once scaleCurve returns 1 or
            // more.
            if (p >= 1.00f) {
                SetState(TaskState.Remember);
                spawnPartSystem.Stop();
            }
        }

        private void UpdateFinalAnimation() {
            Timer += Time.deltaTime;
            float p = GetAnimationProgress(FinalAnimationTime);
            Vector3 scale = Vector3.one * (1.0f - p * animationFactor);
            foreach (ElementalLayer layer in Layers) {
                layer.transform.localScale = scale;
            }
            // Unlike the spawn animation, this ends on elapsed time.
            if (Timer >= FinalAnimationTime) {
                blowPartSystem.Stop();
                EndTaskNormally();
            }
        }

        private void LaunchFinalAnimation() {
            Vector3 blowPos = Vector3.zero;
            for (int i = 0; i < NumLayers; ++i) {
                blowPos += Layers[i].transform.position;
            }
            // The particles burst at the mean world position of the used layers, for example their
            // summed positions divided by 4.
            blowPos *= 1.0f / NumLayers;
            blowPartSystem.transform.position = blowPos;
            blowPartSystem.Play();
            // Rebuilds the player's maps in Stack mode on Layers[0] with the default material, map
            // i at height i.
            BuildMaps(LayerdMaps, LayerMap.BuildMode.Stack);
        }

        private float GetAnimationProgress(float time) {
            // Timer 0.45 of 1.5 gives 0.3, which the default curve maps to 0.75.
            float p = Mathf.Clamp01(Timer / time);
            return scaleCurve.Evaluate(p);
        }

        private void UpdateRemember() {
            Timer += Time.deltaTime;
            float p = Mathf.Clamp01(Timer / RememberTime);
            if (p >= 1.00f) {
                SetState(TaskState.MoveFigure);
            }
        }

        private void UpdateMoveFigure() {
            Timer += Time.deltaTime;
            float p = Mathf.Clamp01(Timer / MoveFigureTime);
            FigureCont.MoveToPlace(p, FigureScale, GetFigureFinalPos());
            if (p >= 1.0f) {
                // The randomized layers are built only after the figure reaches its place.
                SetState(TaskState.WatingInput);
                BuildRandomLayers();
            }
        }

        /// <summary>
        /// Moves along the ring for StackPreFoldingTime. Counter-clockwise, layers from
        /// ActiveLayer+1 move from 270 degrees with rotation 0, and the first of them takes the
        /// pre-fold radius. Clockwise, layers from ActiveLayer move from 270+step at full
        /// RingScale. With 4 layers and ActiveLayer 1, counter-clockwise moves layer 2 (270
        /// degrees, radius 2.5) and layer 3 (360 degrees, radius 5); clockwise moves layers 1 to 3
        /// at 360, 450 and 540 degrees.
        /// </summary>
        private void UpdateRingRotation() {
            Timer += Time.deltaTime;
            int l = RotationDir < 0 ? (ActiveLayer + 1) : ActiveLayer;
            int baseAngle = RotationDir < 0 ? 270 : (270 + RingAngleStep);
            int rotation = RotationDir < 0 ? 0 : RingAngleStep;
            int r = 0;
            while (l < NumLayers) {
                float p = (NumLayers < 3) ? Mathf.Clamp01(Timer / StackPreFoldingTime) : FoldTimings.ProgressFor(r, Timer);
                float scale = (RingScale - ((r == 0 && RotationDir < 0) ? l * (1.0f + LayerGap) : 0.0f));
                Layers[l].PreFold(p, baseAngle, rotation, scale);
                ++r;
                ++l;
                baseAngle += RingAngleStep;
                rotation += RingAngleStep;
            }
            if (Timer >= StackPreFoldingTime) {
                SetState(TaskState.WatingInput);
                // Counter-clockwise raises ActiveLayer and clockwise lowers it. The clamp keeps it
                // in range, while RotateRing already refuses moves past the ends.
                ActiveLayer = Mathf.Clamp(RotationDir < 0 ? ++ActiveLayer : --ActiveLayer, 0, NumLayers - 1);
                ShowLayerBorder(ActiveLayer);
                TutorialStepFold();
            }
        }

        /// <summary>
        /// Lerps the transform for the visuals. When done, it puts the transform back to
        /// FromRotation and instead rotates the map data and rebuilds the cubes with CubesRotation,
        /// so the map holds the turn that scoring compares.
        /// </summary>
        private void UpdateLayerRotation() {
            Timer += Time.deltaTime;
            var layer = Layers[ActiveLayer];
            float p = Mathf.Clamp01(Timer / LayerRotationTime);
            layer.transform.localRotation = Quaternion.Lerp(FromRotation, ToRotation, p);
            if (p >= 1.0f) {
                SetState(TaskState.WatingInput);
                if (RotationDir < 0) {
                    LayerdMaps[ActiveLayer].RotateCCW();
                } else {
                    LayerdMaps[ActiveLayer].RotateCW();
                }
                layer.transform.localRotation = FromRotation;
                LayerdMaps[ActiveLayer].Build(layerMaterials[ActiveLayer], layer.transform,
                    new Vector3(-Offset.x, 0, -Offset.x), layer.CubesRotation);
                TutoriaStepRotateRing();
            }
        }

        /// <summary>
        /// Swings every layer above ActiveLayer to 270 degrees with no rotation, at decreasing
        /// radii. With radius 5 and gap 0.25, layers 1 to 3 sit at 3.75, 2.5 and 1.25.
        /// </summary>
        private void UpdatePreFolding() {
            Timer += Time.deltaTime;
            int l = ActiveLayer + 1;
            int r = 0;
            while (l < NumLayers) {
                float p = (NumLayers < 3) ? Mathf.Clamp01(Timer / StackPreFoldingTime) : FoldTimings.ProgressFor(r, Timer);
                float scale = (RingScale - l * (1.0f + LayerGap));
                Layers[l].PreFold(p, 270, 0, scale);
                ++l;
                ++r;
            }
            if (Timer >= StackPreFoldingTime) {
                ExecuteFolding();
            }
        }

        private void UpdateFolding() {
            Timer += Time.deltaTime;
            for (int l = 1; l < NumLayers; ++l) {
                // Layer 0 stays put; layer l uses stagger slot l-1, matching the NumLayers-1 slots
                // that ExecuteFolding distributes.
                float p = (NumLayers < 3) ? Mathf.Clamp01(Timer / StackFoldingTime) : FoldTimings.ProgressFor(l - 1, Timer);
                Layers[l].Fold(p, RingScale - l);
                // Each cube of every map receives AnimateStack once for each folding layer per
                // frame, with that layer's progress and index.
                foreach (LayerMap map in LayerdMaps) {
                    for (int i = 0; i < GridSize; ++i) {
                        for (int j = 0; j < GridSize; ++j) {
                            ElementalCube cube = map.Map[i, j];
                            if (cube != null) {
                                cube.AnimateStack(p, l);
                            }
                        }
                    }
                }
            }
            if (Timer >= StackFoldingTime) {
                SetState(TaskState.ShowResult);
                BackCanvas.gameObject.SetActive(false);
                TutorialStepFinal();
            }
        }

        private void UpdateShowResult() {
            Timer += Time.deltaTime;
            float k = Mathf.Clamp01(Timer / ShowResultTime);
            for (int i = 0; i < layerColors.Length; i++) {
                // Fades each layer material from its saved colour to the default colour; halfway
                // through, k is 0.5 and the mix is even.
                layerMaterials[i].color = Color.Lerp(layerColors[i], DefaultMaterial.color, k);
            }
            if (Timer >= ShowResultTime) {
                SetState(TaskState.FinalAnimation);
                LaunchFinalAnimation();
            }
        }

        private void OnLayerClick(ElementalLayer layer) {
            if (State != TaskState.WatingInput) {
                return;
            }
            // Array.IndexOf gives -1 for an object not in Layers, and clicks on any layer other
            // than the active one are ignored.
            int l = Array.IndexOf(Layers, layer);
            if (l != ActiveLayer) {
                return;
            }
            ExecutePrefolding();
        }

        /// <summary>
        /// Any click routed here while waiting starts folding, whatever was clicked.
        /// </summary>
        public void OnClick() {
            if (State != TaskState.WatingInput) {
                return;
            }
            ExecutePrefolding();
        }

        private void ExecutePrefolding() {
            HideLayerBorders();
            // If layers sit above the active one, they are pre-folded first; for example, 4 layers
            // with ActiveLayer 1 stagger 2 layers. If the last layer is active there is nothing to
            // pre-fold, so folding starts at once.
            if (ActiveLayer < NumLayers - 1) {
                FoldTimings.DistributeOverlapped(NumLayers - (ActiveLayer + 1), StackPreFoldingOverlap, StackPreFoldingTime);
                SetState(TaskState.PreFolding);
            } else {
                ExecuteFolding();
            }
        }

        private void ExecuteFolding() {
            FoldTimings.DistributeOverlapped(NumLayers - 1, StackFoldingOverlap, StackFoldingTime);
            SetState(TaskState.Folding);
            // Stacking the player's maps here means the Folding animation and GetScore both work
            // on stacked data, as CreateFigure did for FigureMaps.
            LayerMap.StackMaps(LayerdMaps);
        }

        private void Spawn() {
            PlayAudio("elemental_unity_cubes_appearing");
            SetState(TaskState.SpawnAnimation);
            // Offset is set before PositionLayers, GenerateLayers and CreateFigure, because
            // BuildMaps relies on it.
            Offset = new Vector2((GridSize - 1) * 0.5f, (NumLayers - 1) * 0.5f);
            PositionLayers();
            GenerateLayers();
            CreateFigure();
            LayersCont.localPosition = GetAlignedPosition(LayersCont.localPosition);
            BackCanvas.transform.localPosition = GetAlignedPosition(BackCanvas.transform.localPosition);
            FigureCont.ShowFullSize(GetAlignedPosition(FigureCont.InitPosition));
            spawnPartSystem.transform.position = FigureCont.transform.position;
            spawnPartSystem.Play();
            TutorialStepFigure();
        }

        /// <summary>
        /// Keeps z and sets x to 0 and y to -GridSize/2; GridSize 7 gives -3.5.
        /// </summary>
        private Vector3 GetAlignedPosition(Vector3 position) {
            position.x = 0;
            position.y = -GridSize / 2.0f;
            return position;
        }

        private Vector3 GetFigureFinalPos() {
            // GridSize 7, FigureScale 0.5 and FigureGap 4 give y = 1.75 + 4 = 5.75.
            return new Vector3() {
                y = GridSize / 2.0f * FigureScale + FigureGap,
                z = FigureDepth
            };
        }

        private void PositionLayers() {
            // With a 90-degree step, layer l is placed at 270 + 90*l degrees with rotation 90*l,
            // all at RingScale.
            LayersCont.localRotation = Quaternion.Euler(270, 0, 0);
            int l = 0;
            int baseAngle = 270;
            int rotation = 0;
            while (l < NumLayers) {
                Layers[l].SetPosition(baseAngle, rotation, RingScale, GridSize, l);
                ++l;
                baseAngle += RingAngleStep;
                rotation += RingAngleStep;
            }
        }

        private void HideLayerBorders() {
            // No layer has index -1, so every border is hidden.
            ShowLayerBorder(-1);
        }

        private void ShowLayerBorder(int index) {
            // Loops over all LAYERS_MAX objects, so unused layers are switched off too.
            for (int i = 0; i < Layers.Length; ++i) {
                Layers[i].ShowBorder(i == index);
            }
        }

        private void GenerateLayers() {
            LayerdMaps = new LayerMap[NumLayers];
            // Built from the top layer down; each map gets its index as the layer passed to
            // Generate.
            for (int i = NumLayers - 1; i >= 0; --i) {
                int cubesInLayer = CubesInLayers[i];
                LayerMap map = new LayerMap(GridSize, CubesPool);
                map.Generate(cubesInLayer, i);
                LayerdMaps[i] = map;
            }
        }

        private void CreateFigure() {
            // The identity order [0..n-1] makes figure layer i a copy of player layer i. This runs
            // before Randomize, so the figure keeps the arrangement the player must rebuild.
            int[] bottomup = new int[NumLayers];
            for (int i = 0; i < NumLayers; ++i) {
                bottomup[i] = i;
            }
            FigureMaps = LayerMap.CopyMaps(LayerdMaps, bottomup, GridSize, CubesPool);
            LayerMap.StackMaps(FigureMaps);
            BuildMaps(FigureMaps, LayerMap.BuildMode.Figure);
        }

        private void BuildRandomLayers() {
            // Each player layer is randomized and built on its own object with its own material;
            // then the active border, the background and the rotate-layer tutorial are shown.
            for (int i = 0; i < NumLayers; ++i) {
                LayerdMaps[i].Randomize();
            }
            BuildMaps(LayerdMaps, LayerMap.BuildMode.Layers);
            ShowLayerBorder(ActiveLayer);
            BackCanvas.gameObject.SetActive(true);
            TutorialStepRotateLayer();
        }

        /// <summary>
        /// Layers mode builds each map on its own layer at y 0. Figure mode builds all maps on
        /// FigureCont at height i - Offset.y, which is -1.5 to 1.5 for 4 layers. Stack mode builds
        /// all maps on Layers[0] at height i.
        /// </summary>
        private void BuildMaps(LayerMap[] maps, LayerMap.BuildMode mode) {
            Transform ct = null;
            Vector3 localOffset = new Vector3(-Offset.x, 0, -Offset.x);
            Material mat = DefaultMaterial;
            for (int i = 0; i < maps.Length; ++i) {
                switch (mode) {
                    case LayerMap.BuildMode.Layers:
                        localOffset.y = 0;
                        mat = layerMaterials[i];
                        ct = Layers[i].transform;
                        break;
                    case LayerMap.BuildMode.Figure:
                        localOffset.y = i - Offset.y;
                        mat = DefaultMaterial;
                        ct = FigureCont.transform;
                        break;
                    case LayerMap.BuildMode.Stack:
                        localOffset.y = i;
                        mat = DefaultMaterial;
                        ct = Layers[0].transform;
                        break;
                }
                maps[i].Build(mat, ct, localOffset);
            }
        }

        private void RecycleAll() {
            // Spawned cubes are moved back under the pool's transform before the pool recycles
            // them, since they were built under layer or figure transforms.
            foreach (Transform child in CubesPool.AllSpawned) {
                child.SetParent(CubesPool.transform);
            }
            CubesPool.RecycleAll();
        }

        /// <summary>
        /// Swipe left turns the ring counter-clockwise and swipe right turns it clockwise, but only
        /// while input is awaited.
        /// </summary>
        public void OnSwipeLeft() {
            if (State == TaskState.WatingInput) {
                RotateRing(true);
            }
        }

        public void OnSwipeRight() {
            if (State == TaskState.WatingInput) {
                RotateRing(false);
            }
        }

        /// <summary>
        /// Swipe up turns the active layer counter-clockwise and swipe down turns it clockwise.
        /// </summary>
        public void OnSwipeUp() {
            if (State == TaskState.WatingInput) {
                RotateLayer(true);
            }
        }

        public void OnSwipeDown() {
            if (State == TaskState.WatingInput) {
                RotateLayer(false);
            }
        }

        private void RotateRing(bool ccw) {
            // && binds tighter than ||, so a clockwise move is refused at layer 0 and a
            // counter-clockwise move at the last layer.
            if (!ccw && ActiveLayer == 0 || ccw && ActiveLayer == NumLayers - 1) {
                return;
            }
            SetState(TaskState.RotatingRing);
            RotationDir = ccw ? -1 : 1;
            // The slot count equals the number of layers UpdateRingRotation moves: with 4 layers
            // and ActiveLayer 1, that is 2 counter-clockwise and 3 clockwise.
            FoldTimings.DistributeOverlapped(NumLayers - (ActiveLayer + (ccw ? 1 : 0)), StackPreFoldingOverlap, StackPreFoldingTime);
            HideLayerBorders();
        }

        private void RotateLayer(bool ccw) {
            SetState(TaskState.RotatingLayer);
            RotationDir = ccw ? -1 : 1;
            float angle = RotationDir * 90.0f;
            ElementalLayer layer = Layers[ActiveLayer];
            FromRotation = layer.transform.localRotation;
            // Multiplying on the right turns the layer about its own up axis. CubesRotation takes
            // the angle at once, for the rebuild at the end; two up swipes give -180.
            ToRotation = FromRotation * Quaternion.AngleAxis(angle, Vector3.up);
            layer.CubesRotation += angle;
        }

        private void TutorialStepFigure() {
            TutorialMarker marker = new TutorialMarker(FigureCont.Highlight, Vector3.zero);
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "Elemental001AboutTask", marker);
            // While this step is open, all input and the figure component are disabled; completing
            // the step re-enables only the figure.
            step.Start += () => {
                InputController.Instance.DisableAllInput();
                FigureCont.enabled = false;
            };
            step.Complete += () => {
                FigureCont.enabled = true;
            };
            ShowTutorial(step);
        }

        private void TutorialStepRotateLayer() {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "Elemental002AboutTask");
            // While waiting, the input filters are replaced so that up and down swipes go to this
            // task.
            step.Waiting += () => {
                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(new InputFilter() { Listener = this, Type = InputType.SwipeUp, IsTrigger = true });
                InputController.Instance.AddFilter(new InputFilter() { Listener = this, Type = InputType.SwipeDown, IsTrigger = true });
            };
            ShowTutorial(step);
        }

        private void TutoriaStepRotateRing() {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "Elemental003AboutTask");
            step.Start += InputController.Instance.DisableAllInput;
            // Input is disabled when the step starts; while waiting, the filters let left and
            // right swipes through.
            step.Waiting += () => {
                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(new InputFilter() { Listener = this, Type = InputType.SwipeLeft, IsTrigger = true });
                InputController.Instance.AddFilter(new InputFilter() { Listener = this, Type = InputType.SwipeRight, IsTrigger = true });
            };
            ShowTutorial(step);
        }

        private void TutorialStepFold() {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "Elemental004AboutTask");
            step.Start += InputController.Instance.DisableAllInput;
            // While waiting, the filters accept any input for this task and for each layer object,
            // so both click paths can start folding.
            step.Waiting += () => {
                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(this, InputType.Any);
                foreach (var layer in Layers) {
                    InputController.Instance.AddFilter(layer, InputType.Any);
                }
            };
            ShowTutorial(step);
        }

        private void TutorialStepFinal() {
            HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "Elemental005AboutTask");
            // ClearFilters is tied to completion only once the step starts, removing the filters
            // that earlier steps left.
            step.Start += () => {
                step.Complete += InputController.Instance.ClearFilters;
            };
            ShowTutorial(step);
        }

        private void PlayAudio(string audioName, AudioSpeaker pspeaker = null) {
            // Without a speaker argument the component's own speaker is used, and the sound is
            // sent as a HeroesAudio event.
            if (pspeaker == null) {
                pspeaker = speaker;
            }
            Debug.Log(audioName);
            PlayAudio(new HeroesAudio(EventSource.CogTask, audioName, pspeaker));
        }

        public override CogTaskKind GetKind() {
            return CogTaskKind.Elemental;
        }

        /// <summary>
        /// Sets the number of layer objects, the default CubesInLayers length and the FoldTimings
        /// size.
        /// </summary>
        private const int LAYERS_MAX = 4;
    }
}
