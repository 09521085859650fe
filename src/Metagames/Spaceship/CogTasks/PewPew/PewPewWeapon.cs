/*
 * Drives the player's pew-pew cannon. ActivateWeapon spawns one pooled fireball per fire source,
 * and Update moves each one toward its target over fireBallFlyTime. On arrival, Shoot reports
 * damage through the delegate given to SetDealDamageDelegate and returns the fireball to the pool.
 * Only the cannon-0 fireball of each volley deals damage. If that hit kills the enemy, fireballs
 * from other volleys aimed at the same enemy are dropped early. Show starts a self-repeating
 * coroutine that floats the connection drone up and back, and Hide stops it once the base hide
 * finishes. SetDealDamageDelegate must be called before the first fireball lands, because
 * InvokeShoot calls the delegate directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galtenor.Tools;
using Galtenor.Tools.Animations;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.PewPew
{
    public class PewPewWeapon : BaseWeapon
    {
        public delegate void DealDamageDelegate(EnemyId enemyId);
        
        [Header("PewPewWeapon")]
        public ParticleSystem[] ShootFXs;
        public ParticleSystem GlowFX;
        public Transform connectionPoint;
        public Transform connectionDrone;
        public PrefabsPool fireballsPool;
        public Transform[] fireSources;
        public ShakeAnimator shaker;

        public float ColorChangeTime = 0.2f;
        public float FloatingTime = 5f;
        public Vector2 FloatingRange = new Vector2(0.15f, 0.25f);
        public float fireBallFlyTime = 0.75f;

        /// <summary>
        /// Fireballs in flight. Entries flagged toRemove are pruned in Update after each shooting
        /// pass.
        /// </summary>
        private FastList <PewPewFireball> fireballs = new FastList <PewPewFireball>(8);

        [Header("Upgrades")]
        public GameObject[] upgradedWeaponsL;
        public GameObject[] upgradedWeaponsR;

        /// <summary>
        /// Resting local position of the drone, captured in Init. Floating heights are measured
        /// from it, and Show resets the drone to it.
        /// </summary>
        private Vector3 InitPosition;
        private IEnumerator FloatingRoutine;
        private WaitForEndOfFrame WaitEndFrame;
        private DealDamageDelegate onDealDamage;
        /// <summary>
        /// Incremented once per ActivateWeapon call, so all fireballs of one volley share an id
        /// that Shoot uses to tell volleys apart.
        /// </summary>
        private int shootIdCounter;
        
        protected override void Init()
        {
            InitPosition = connectionDrone.localPosition;
            WaitEndFrame = new WaitForEndOfFrame();
            
            base.Init();
        }

        public override void Disable()
        {
            base.Disable();

            RemoveFireballs();
        }

        /// <summary>
        /// Returns every spawned fireball to the pool and empties the list, so Update stops moving
        /// them.
        /// </summary>
        private void RemoveFireballs()
        {
            fireballsPool.RecycleAll();
            fireballs.Clear();
        }

        public void AnimateWrong()
        {
            shaker.Play();
            
            analyticsMistakeEvent.Report();
        }

        public void SetDealDamageDelegate(DealDamageDelegate onDealDamage)
        {
            this.onDealDamage = onDealDamage;
        }

        public override void Show(Action onComplete = null)
        {
            Awake();
            // The drone goes back to rest first, so the first Floating(false) rises from
            // InitPosition to a random height.
            connectionDrone.localPosition = InitPosition;
            
            base.Show(onComplete);
            
            GlowFX.Play();
            
            FloatingRoutine = Floating(false);
            StartCoroutine(FloatingRoutine);
        }

        public override void Hide(Action onComplete = null)
        {
            RemoveFireballs();

            GlowFX.Stop();
            
            // The floating routine is stopped only in the completion callback, so the drone keeps
            // bobbing while the hide animation plays.
            base.Hide(
                () =>
                {
                    StopCoroutine(FloatingRoutine);

                    if (onComplete != null)
                    {
                        onComplete();
                    }
                }
            );
        }

        protected override void ApplyUpgrade(int index)
        {
            ShowUpgradedWeapon(upgradedWeaponsL, index);
            ShowUpgradedWeapon(upgradedWeaponsR, index);
        }

        /// <summary>
        /// Hides every variant, then shows element index-1. Index 2 shows element 1; index 0 or
        /// below leaves all hidden.
        /// </summary>
        private void ShowUpgradedWeapon(GameObject[] upgradedWeapons, int index)
        {
            foreach (var weapon in upgradedWeapons)
                weapon.SetActive(false);

            if (index <= 0)
                return;

            upgradedWeapons[index - 1].SetActive(true);
        }
        
        public void ShootPrepare()
        {
            foreach (var shootFX in ShootFXs)
            {
                // Stopping a playing effect before Play makes a new shot replay it from the start.
                if (shootFX.isPlaying)
                    shootFX.Stop();
                
                shootFX.Play();
            }
            
            analyticsFireEvent.Report();
        }

        public void ActivateWeapon(EnemyDesc target)
        {
            shootIdCounter++;
            int shootId = shootIdCounter;
            
            for (int i = 0; i < fireSources.Length; i++)
            {
                var fireball = fireballsPool.Spawn <PewPewFireball>(0);

                fireball.myTransform.position = fireSources[i].position;
                fireball.particles.Play();
                // Only the first cannon's fireball carries the damage call; the others are visual.
                fireball.shooterBall = (i == 0);
                fireball.timer = 0f;
                fireball.cannonIndex = i;
                fireball.toRemove = false;
                fireball.toShoot = false;
                fireball.target = target;
                fireball.shootId = shootId;

                fireballs.Add(fireball);
            }
        }

        public void DisactivateWeapon()
        {
        }

        public void UpdateWeapon(float progress)
        {
        }

        protected override void Update()
        {
            base.Update();
            
            if (fireballs.Count > 0)
            {
                var dt = Time.deltaTime;
                
                int readyToShoot = 0;
                foreach (var fb in fireballs)
                {
                    fb.timer += dt;
                    // For example, with fireBallFlyTime 0.75 and timer 0.3, p is 0.4. Both ends
                    // are read each frame, so the fireball follows a moving target and a moving
                    // cannon.
                    var p = Mathf.Clamp01(fb.timer / fireBallFlyTime);
                    var start = fireSources[fb.cannonIndex].position;
                    fb.myTransform.position = Vector3.Lerp(start, fb.target.Transform.position, p);

                    if (fb.timer >= fireBallFlyTime)
                    {
                        fb.toShoot = true;
                        readyToShoot++;
                    }
                }

                // Shooting and pruning happen in separate passes because Shoot flags fireballs,
                // including other volleys', while the list is being enumerated. RemoveAll then
                // drops every flagged entry.
                if (readyToShoot > 0)
                {
                    foreach (var fb in fireballs)
                    {
                        if (fb.toShoot)
                        {
                            Shoot(fb);
                        }
                    }

                    int numRemoved = fireballs.RemoveAll(fb => fb.toRemove);
                    Debug.LogFormat("numToRemove = {0}, numRemoved = {1}", readyToShoot, numRemoved);
                }
            }
        }

        void Shoot(PewPewFireball fb)
        {
            if (fb.shooterBall)
            {
                InvokeShoot(fb.target.Id);
                fb.shooterBall = false;
                if (!fb.target.Alive)
                {
                    foreach (var otherFb in fireballs)
                    {
                        // Fireballs from the same volley keep flying and are recycled on arrival;
                        // their shooterBall is false, so they deal no further damage.
                        if (otherFb.shootId == fb.shootId)
                        {
                            continue;
                        }
                        if (otherFb.target.Id == fb.target.Id)
                        {
                            otherFb.toRemove = true;
                            // Clearing toShoot keeps the outer loop in Update from shooting or
                            // recycling this fireball a second time in the same pass.
                            otherFb.toShoot = false;
                            otherFb.particles.Stop();
                            fireballsPool.Recycle(otherFb);
                            Debug.LogWarning("Fireball can't reach target enemy since enemy was already killed", otherFb);
                        }
                    }
                }
            }

            fb.particles.Stop();
            fireballsPool.Recycle(fb);
            fb.toRemove = true;
        }

        void InvokeShoot(EnemyId enemyId)
        {
            onDealDamage(enemyId);
            Debug.Log("InvokeShoot " + enemyId);
        }

        /// <summary>
        /// Rising, y is picked from FloatingRange. Returning, y is the current height above rest.
        /// Duration scales with y: for example, y 0.2, FloatingTime 5 and range max 0.25 give 4
        /// seconds. The midpoint is shifted sideways by y/2, left going up and right coming down,
        /// so BiSpline draws a curved path.
        /// </summary>
        IEnumerator Floating(bool revers = false)
        {
            var elapsed = 0f;
            var from = connectionDrone.localPosition;
            var y = revers? (from-InitPosition).y
                : FloatingRange.RandomRange();
            var time = FloatingTime * (y / FloatingRange.y);
            var to = revers? InitPosition: InitPosition + Vector3.up * y;
            var mid = from + (to-from)/2f;
            mid.x += (y/2)* (revers? 1: -1);
            
            while (elapsed < time)
            {
                elapsed += Time.deltaTime;
                
                connectionDrone.localPosition = MathExtensions.BiSpline(from, mid, to, Mathf.Clamp01(elapsed/time));
                
                yield return WaitEndFrame;
            }
            
            // The routine restarts itself with the direction flipped and stores the new instance,
            // so it loops until Hide stops the current one.
            FloatingRoutine = Floating(!revers);
            StartCoroutine(FloatingRoutine);
        }
    }
}
