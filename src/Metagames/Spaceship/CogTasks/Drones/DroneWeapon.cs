/*
 * Drives the visuals of the player's laser drones weapon: tinting it to the marker color,
 * restoring its original colors, playing shoot and mistake effects, and bobbing while shown.
 * Materials are read lazily from colorRenderer into a cache, which SetColor, ResetColor and
 * ApplyUpgrade clear so the next access reads the current renderer. Color changes run as
 * ChangeColor coroutines over ColorChangeTime. Floating runs as a chain of Floating coroutines,
 * each leg starting the next, and the current leg is kept in FloatingRoutine so Hide can stop it.
 */
using System.Collections;
using UnityEngine;
using Galtenor.Tools;
using Galtenor.Tools.Animations;
using Galtenor.Tutorial;

namespace Galtenor.Metagames.Spaceship.CogTasks.Drones
{
    /// <summary>
    /// Описывает завязанное на задание в Laser Drones оружие главного героя.
    /// </summary>
    public class DroneWeapon : BaseWeapon
    {
        /// <summary>
        /// ShootFX restarts on each Shoot, ColorFX plays while shown and is tinted along with the
        /// weapon, and ColorChangeFX plays on each SetColor.
        /// </summary>
        [Header("Effects")]
        public ParticleSystem ShootFX;
        public ParticleSystem GlowFX;
        public ParticleSystem ColorFX;
        public ParticleSystem ColorChangeFX;

        /// <summary>
        /// Only the upgrade at the chosen index stays active, and its Renderer becomes
        /// colorRenderer.
        /// </summary>
        [Header("Upgrades")]
        public GameObject[] upgradedWeapons;

        public Renderer colorRenderer;
        public int colorRendererMaterialIndex = 1;

        public Transform dronesAppearancePoint;
        public ShakeAnimator shaker;
        public float ColorChangeTime = .2f;
        /// <summary>
        /// FloatingTime is the duration of a full-height leg; shorter legs take proportionally less
        /// time.
        /// </summary>
        public float FloatingTime = 5f;

        /// <summary>
        /// X - from, Y - to
        /// </summary>
        public Vector2 FloatingRange = new Vector2(.15f, .25f);
        public Vector2 ReflectionPower = new Vector2(1, 7);

        public TutorialHighlight droneCannonHighlight;

        /// <summary>
        /// Cache of colorRenderer.materials. Unity returns per-renderer material instances, so
        /// tinting does not change the shared assets. Setting the cache to null forces a fresh
        /// read.
        /// </summary>
        private Material[] colorRdrMaterials;
        private Material[] Materials
        {
            get { return colorRdrMaterials ?? (colorRdrMaterials = colorRenderer.materials); }
        }

        /// <summary>
        /// Начальное состояние цвета. Для востановления после окончания задания.
        /// </summary>
        private Color[] initialColors;

        private Color FXInitColor;

        private Vector3 InitPosition;

        private IEnumerator FloatingRoutine;
        private WaitForEndOfFrame WaitEndFrame;

        /// <summary>
        /// Инициализация оружия героя.
        /// </summary>
        protected override void Init()
        {
            GlowFX.Stop();
            GlowFX.gameObject.SetActive(false);

            // Captures the colors before any tint, so ResetColor has something to restore.
            InitColors();

            InitPosition = transform.localPosition;

            WaitEndFrame = new WaitForEndOfFrame();

            base.Init();
        }

        private void InitColors()
        {
            initialColors = new Color[Materials.Length];
            for (int i = 0; i < Materials.Length; i++)
                initialColors[i] = Materials[i].color;
            FXInitColor = ColorFX.startColor;
        }

        private void OnDestroy()
        {
            ResetColor(true);
        }

        /// <summary>
        /// Snaps back to the rest position before starting a fresh floating chain.
        /// </summary>
        public override void Show(System.Action onComplete = null)
        {
            Awake();
            transform.localPosition = InitPosition;
            base.Show(onComplete);
            ColorFX.Play();
            FloatingRoutine = Floating();
            StartCoroutine(FloatingRoutine);
        }
        /// <summary>
        /// Floating continues until the base hide finishes; then the current leg is stopped before
        /// onComplete runs.
        /// </summary>
        public override void Hide(System.Action onComplete = null)
        {
            ColorFX.Stop();
            base.Hide(() =>
            {
                StopCoroutine(FloatingRoutine);

                if (onComplete != null)
                    onComplete();
            });
        }
        /// <summary>
        /// Switching renderers invalidates the cache and recaptures the initial colors from the new
        /// renderer.
        /// </summary>
        protected override void ApplyUpgrade(int index)
        {
            foreach (GameObject board in upgradedWeapons)
            {
                board.SetActive(false);
            }
            upgradedWeapons[index].SetActive(true);
            colorRenderer = upgradedWeapons[index].GetComponent<Renderer>();
            colorRdrMaterials = null;

            InitColors();
        }

        public void AnimateWrong()
        {
            shaker.Play();
            analyticsMistakeEvent.Report();
        }
        public void Shoot()
        {
            if (ShootFX.isPlaying)
                ShootFX.Stop();
            ShootFX.Play();
        }

        /// <summary>
        /// The instant path restores the colors and the FX color but not the reflection power.
        /// Otherwise ChangeColor animates back, raising reflection from ReflectionPower.x to .y.
        /// </summary>
        public void ResetColor(bool instant = false)
        {
            colorRdrMaterials = null;
            if (instant)
            {
                for (int i = 0; i < Materials.Length; i++)
                    Materials[i].color = initialColors[i];
                ColorFX.startColor = FXInitColor;
            }
            else
            {
                StartCoroutine(ChangeColor(initialColors, FXInitColor, ReflectionPower.x, ReflectionPower.y));
            }
        }

        /// <summary>
        /// Tints every material slot with one color, lowering reflection from ReflectionPower.y to
        /// .x over ColorChangeTime.
        /// </summary>
        public void SetColor(Color color)
        {
            colorRdrMaterials = null;

            var colors = new Color[Materials.Length];
            for (int i = 0; i < Materials.Length; i++)
                colors[i] = color;
            StartCoroutine(ChangeColor(colors, color, ReflectionPower.y, ReflectionPower.x));
            ColorChangeFX.Play();
            ColorChangeFX.startColor = color;
        }

        /// <summary>
        /// Lerps from the colors read when the coroutine starts. With ColorChangeTime 0.2, a frame
        /// at 0.1 s uses t = 0.5. The last frame clamps t to 1, so the targets are reached exactly.
        /// </summary>
        private IEnumerator ChangeColor(Color[] toColors, Color toFxColor, float fromReflect, float toReflect)
        {
            float elapsed = 0;
            var fromColors = new Color[Materials.Length];
            for (int i = 0; i < Materials.Length; i++)
                fromColors[i] = Materials[i].color;
            var fromFxColor = ColorFX.startColor;
            while (elapsed < ColorChangeTime)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / ColorChangeTime);
                for (int i = 0; i < Materials.Length; i++)
                {
                    var mat = Materials[i];
                    mat.color = Color.Lerp(fromColors[i], toColors[i], t);
                    mat.SetFloat("_Reflection_Power", Mathf.Lerp(fromReflect, toReflect, t));
                }
                ColorFX.startColor = Color.Lerp(fromFxColor, toFxColor, t);
                yield return WaitEndFrame;
            }
        }
        /// <summary>
        /// Alternates legs: up to a random height y from FloatingRange, then back to InitPosition.
        /// Duration scales with height: y 0.2 against a maximum of 0.25, with FloatingTime 5, gives
        /// 4 s. The midpoint is shifted by y/2 toward -x going up and toward +x coming down, which
        /// bends the path.
        /// </summary>
        private IEnumerator Floating(bool revers = false)
        {
            float elapsed = 0;
            var from = transform.localPosition;
            float y = revers ? (from - InitPosition).y : FloatingRange.RandomRange();
            float time = FloatingTime * (y / FloatingRange.y);
            var to = revers ? InitPosition : InitPosition + Vector3.up * y;
            var mid = from + (to - from) / 2;
            mid.x += (y / 2) * (revers ? 1 : -1);
            while (elapsed < time)
            {
                elapsed += Time.deltaTime;
                transform.localPosition = MathExtensions.BiSpline(from, mid, to, Mathf.Clamp01(elapsed / time));
                yield return WaitEndFrame;
            }
            FloatingRoutine = Floating(!revers);
            StartCoroutine(FloatingRoutine);
        }
    }
}
