/*
 * Pooled enemy ship. Init binds it to an EnemyDesc, a fire target and pools. Update counts down a
 * reload timer, starts the fire animation, and after firePredelay spawns an EnemyWeapon and
 * reports the shot to the target. Damage arrives through EnemyDesc.ReceiveDamage, which calls
 * OnReceivedDamage; that method sets animation flags, may call Die, refreshes the HP display and
 * spawns damage hints. Cursor callbacks forward the desc to the target. Recycle returns the ship
 * to the pool only after it has died.
 */
using Galtenor.Engine.Audio;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Metagames.Spaceship.Quests;
using Galtenor.Tools;
using UnityEngine;
using Galtenor.Tutorial;

namespace Galtenor.Metagames.Spaceship
{
    public class EnemyShip : Recyclable, ICursorHandler, IFilteredListener
    {
        public Transform myTransform { get; private set; }

        public Collider myCollider { get; private set; }

        public EnemyType type;
        public EnemyDesc myDesc { get; private set; }

        [Tooltip("Index of prefab in pool"), Header("Weapon kind")]
        public int weaponIndex;

        [Header("Initial HP")]
        public int shields = 100;

        public int armor = 100;

        [Header("Fire Power")]
        public int damage = 100;

        public float reloadTime = 5f;

        [Header("Timings")]
        public float firePredelay = 0.5f;

        [Header("Content")]
        public Transform fireSource;

        public Transform damageHintSource;
        public EnemyShipHealthBar healthBar;
        public SpaceShip_Animations_Ship shipAnimations;
        public Transform selectionFrameParent;
        public AudioSpeaker speaker;
        public Transform overFrame;
        
        [Header("Tutorial")]
        public TutorialHighlight Hightlight;
        public TutorialHintContainer hintContainer;
        
        [Header("Stats")]
        public TextMesh hpText;

        [Header("Debug")]
        public bool debugDealDamage;
        public bool fireNow;

        private IFireTarget target;
        private PrefabsPool weaponsPool;
        private PrefabsPool dmgHintPool;

        private bool hasDied;

        private float timer;
        /// <summary>
        /// -1 means no shot is pending; a value of 0 or more is time elapsed since the fire
        /// animation started.
        /// </summary>
        private float fireTimer = -1f;

        private Vector3 lastHintsSize;

        /// <summary>
        /// EnemyDesc reads myCollider in its constructor, so Awake must run before a desc is built
        /// for this ship.
        /// </summary>
        private void Awake()
        {
            myTransform = transform;
            myCollider = GetComponent<Collider>();
        }

        public void Init(IFireTarget target, 
            EnemyDesc desc, 
            PrefabsPool weaponsPool, 
            PrefabsPool dmgHintPool)
        {
            shipAnimations.Clean();
            // The shield animation state is set up only when the desc starts with shields above 0.
            shipAnimations.Init(desc.HealthPoints.InitialShield > 0);
            
            this.myDesc = desc;
            this.target = target;
            this.weaponsPool = weaponsPool;
            this.dmgHintPool = dmgHintPool;
            UpdateHP();
            // The first shot lands at a random point between one and two reload times, for example
            // 5 to 10 seconds for reloadTime 5, so ships spread their fire.
            timer = Random.Range(reloadTime, reloadTime* 2f);
            hasDied = false;
            enabled = true;
            fireTimer = -1f;
        }

        public HealthPointsValue GetHealthPoints()
        {
            return myDesc.HealthPoints;
        }

        public void ApplySelectionFrame(Transform selFrameTransform)
        {
            HideOverFrame();

            selFrameTransform.SetParent(selectionFrameParent);
            selFrameTransform.localPosition = Vector3.zero;
            selFrameTransform.localScale = Vector3.one;
            selFrameTransform.forward = Vector3.forward;
        }

        public void ShowOverFrame()
        {
            ApplySelectionFrame(overFrame);
            overFrame.gameObject.SetActive(true);
        }

        public void HideOverFrame()
        {
            overFrame.gameObject.SetActive(false);
        }

        private int RandomArmor()
        {
            // The integer Random.Range excludes the max, so ratio is 75 to 124. Armor 100 gives 75
            // to 124.
            int ratio = 100 + Random.Range(-25, 25);
            return armor * ratio / 100;
        }

        private void FireAnimation()
        {
            shipAnimations.shoot = true;
        }


        private void Update()
        {
            if (hasDied)
            {
                return;
            }


            timer -= Time.deltaTime;
            // fireNow forces an immediate shot. Adding reloadTime instead of resetting keeps the
            // cadence: a timer of -0.02 with reload 5 becomes 4.98.
            if (timer <= 0 || fireNow)
            {
                fireNow = false;
                FireAnimation();
                fireTimer = 0;
                timer += reloadTime;
            }


            // The weapon fires firePredelay seconds after the animation starts; resetting
            // fireTimer to -1 makes it fire once.
            if (fireTimer >= 0)
            {
                fireTimer += Time.deltaTime;
                if (fireTimer >= firePredelay)
                {
                    fireTimer = -1f;
                    FireWeapon();
                }
            }

            // Debug path that halves the current shield and armor, writes the value back into the
            // desc, and refreshes the display.
            if (debugDealDamage)
            {
                debugDealDamage = false;
                var hp = myDesc.HealthPoints;
                hp.FakeDamage(myDesc.HealthPoints.Shield / 2, myDesc.HealthPoints.Armor / 2);
                myDesc.HealthPoints = hp;

                UpdateHP();
            }
        }

        void OnDealDamage()
        {
            target.DealDamage(damage);
        }

        private void FireWeapon()
        {
            var weapon = weaponsPool.Spawn<EnemyWeapon>(weaponIndex);
            weapon.Fire(fireSource, target, damage);

            // Reports the attacking enemy to the target in addition to spawning the visual weapon.
            target.DealEnemyFire(myDesc);
        }

        private void Die()
        {
            shipAnimations.AnimateDestroyShip(() => { 
                shipAnimations.gameObject.SetActive(false);
            });
            hasDied = true;
            
            QuestReporter.ReportEvent(QuestEvent.DestroyOneShip, 1);
        }

        public void Recycle()
        {
            // Ships that are still alive ignore Recycle. Otherwise the animation object hidden by
            // Die is re-enabled before the ship returns to the pool.
            if (!hasDied)
            {
                return;
            }

            shipAnimations.gameObject.SetActive(true);
            SelfRecycle();
        }

        private void UpdateHP()
        {
            // Negative health values are shown as 0.
            if (hpText != null)
            {
                hpText.text = string.Format("S:{0} A:{1}",
                    Mathf.Max(0, myDesc.HealthPoints.Shield),
                    Mathf.Max(0, myDesc.HealthPoints.Armor));
            }

            healthBar.Set(myDesc.HealthPoints.Armor,
                myDesc.HealthPoints.InitialArmor,
                myDesc.HealthPoints.Shield,
                myDesc.HealthPoints.InitialShield);
        }

        public void OnReceivedDamage(HitEventFlags flags, HealthPointsValue healthPoints)
        {
            if (flags.ArmorHit)
            {
                shipAnimations.hitShip = true;
            }

            if (flags.ShieldHit)
            {
                shipAnimations.hitShield = true;
            }

            if (flags.ShieldDestroyed)
            {
                shipAnimations.destroyShield = true;
            }

            if (flags.Died)
            {
                // The hit animation flag is cleared so only the destroy animation plays on the
                // killing blow.
                shipAnimations.hitShip = false;
                Die();
            }

            UpdateHP();

            SpawnHint(flags.ArmorDamage, flags.ShieldDamage);
        }

        public void SpawnRewardHint(int income)
        {
            var hint = dmgHintPool.Spawn<IconHintAnimator>(2);
            hint.SetValue(income);

            Vector3 pos = damageHintSource.position;
            // The reward hint is raised 1.2 times the height of the last damage hints, so it sits
            // above them.
            pos += new Vector3(0, lastHintsSize.y * 1.2f, 0);
            hint.Fire(pos);
        }

        /// <summary>
        /// Pool slot 1 holds armor hints, 0 shield hints and 2 reward hints. When both kinds of
        /// damage occur, armor goes left and shield right, each offset by 0.6 of its own width.
        /// lastHintsSize records the larger size for SpawnRewardHint. With no damage, nothing
        /// spawns.
        /// </summary>
        private void SpawnHint(int dmgArmor, int dmgShield)
        {
            if (dmgArmor > 0 && dmgShield > 0)
            {
                var hintArmor = dmgHintPool.Spawn<HintAnimator>(1);
                var hintShield = dmgHintPool.Spawn<HintAnimator>(0);

                hintArmor.SetValue(dmgArmor);
                hintShield.SetValue(dmgShield);

                var basePosition = damageHintSource.position;
                var sizeArmor = hintArmor.GetSize();
                var sizeShield = hintShield.GetSize();

                var posArmor = basePosition - new Vector3(sizeArmor.x * 0.6f, 0, 0);
                var posShield = basePosition + new Vector3(sizeShield.x * 0.6f, 0, 0);

                hintArmor.Fire(posArmor);
                hintShield.Fire(posShield);

                lastHintsSize = Vector3.Max(sizeArmor, sizeShield);
            }
            else if (dmgArmor > 0)
            {
                var hintArmor = dmgHintPool.Spawn<HintAnimator>(1);
                hintArmor.SetValue(dmgArmor);

                lastHintsSize = hintArmor.GetSize();
                hintArmor.Fire(damageHintSource.position);
            }
            else if (dmgShield > 0)
            {
                var hintShield = dmgHintPool.Spawn<HintAnimator>(0);
                hintShield.SetValue(dmgShield);

                lastHintsSize = hintShield.GetSize();
                hintShield.Fire(damageHintSource.position);
            }
        }

        #region cursor handler

        public void OnCursorOver()
        {
            target.OverEnemy(myDesc);
        }

        public void OnCursorOut()
        {
            target.OutEnemy(myDesc);
        }

        public void OnCursorClick()
        {
            target.Clicked(myDesc);
        }

        /// <summary>
        /// Ships always report an active cursor state.
        /// </summary>
        public CursorState GetCursorState()
        {
            return CursorState.Active;
        }

        #endregion
    }
}
