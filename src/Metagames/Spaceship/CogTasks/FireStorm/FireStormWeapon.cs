/*
 * Runs the FireStorm weapon's visuals. Spawn starts a coroutine that plays the shoot effect, then
 * the spawn effect, and then shows the progress bar and rings before calling back. After each
 * delay the coroutine waits while this component is disabled. Pause and Resume toggle the particle
 * systems, the explosion and the enabled flags of the bar and rings. Shoot passes damage to the
 * explosion and reports analytics. IsRingsHided is set by HideRings and cleared by Spawn, so Hide
 * does not hide the rings twice.
 */
using System;
using System.Collections;

using DG.Tweening;

using Galtenor.Engine;
using Galtenor.Engine.CogTasks;
using Galtenor.Tools;

using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    public class FireStormWeapon : BaseWeapon
    {
        public FireStormRing[] Rings;
        public FireStormProgress ProgressBar;

        [Space(10)]
        public ParticleSystem ShootFX;
        public ParticleSystem SpawnFX;

        [Space(10)]
        public float FXDelay = 0.5f;

        public FireStormExplosion Explosion;

        [Header("Upgrades")]
        public GameObject[] upgradedWeapons;
        
        public Vector3 ShootingPoint { get; private set; }
        
        private bool IsRingsHided;

        private WaitForSeconds WaitFX;

        protected override void Init()
        {
            // The wait is built once from FXDelay, so changing FXDelay after Init does not change
            // the spawn timing.
            WaitFX = new WaitForSeconds(FXDelay);
            // Captured once; moving the progress bar later does not move ShootingPoint.
            ShootingPoint = ProgressBar.transform.position;

            base.Init();
        }

        public override void Show(Action onComplete = null)
        {
            base.Show(onComplete);
        }

        public override void Hide(Action onComplete = null)
        {
            // Skipped when HideRings already ran since the last Spawn.
            if (!IsRingsHided)
            {
                HideRings();
            }

            base.Hide(onComplete);
        }

        protected override void ApplyUpgrade(int index)
        {
            // Activates each upgrade object up to and including index and deactivates the rest;
            // with three objects, index 1 turns on 0 and 1 and turns off 2.
            for (int i = 0; i < upgradedWeapons.Length; ++i)
            {
                upgradedWeapons[i].SetActive(i <= index);
            }
        }

        public override void Pause()
        {
            ShootFX.TryPause();
            SpawnFX.TryPause();
            Explosion.Pause();

            ProgressBar.enabled = false;
            foreach (var ring in Rings)
            {
                ring.enabled = false;
            }

            base.Pause();
        }

        public override void Resume()
        {
            ShootFX.TryResume();
            SpawnFX.TryResume();
            Explosion.Resume();

            ProgressBar.enabled = true;
            foreach (var ring in Rings)
            {
                ring.enabled = true;
            }

            base.Resume();
        }

        public void StopAnimations()
        {
            // Stopping coroutines on this weapon halts a Spawning sequence before it shows the
            // rings or calls onComplete.
            StopAllCoroutines();
            foreach (var ring in Rings)
            {
                ring.StopAllCoroutines();
            }

            ProgressBar.StopAllCoroutines();

            Explosion.StopAllCoroutines();
        }

        public override void Disable()
        {
            StopAnimations();

            base.Disable();
        }

        public void Spawn(Action onComplete)
        {
            IsRingsHided = false;

            StartCoroutine(Spawning(onComplete));
        }

        private IEnumerator Spawning(Action onComplete)
        {
            ShootFX.Play();
            yield return WaitFX;
            // Disabling a component does not stop its coroutines, so the sequence polls here until
            // the weapon is enabled again.
            while (!enabled)
            {
                yield return null;
            }

            SpawnFX.Play();
            yield return WaitFX;
            while (!enabled)
            {
                yield return null;
            }

            ProgressBar.Show();

            foreach (var ring in Rings)
            {
                ring.Show();
            }

            if (onComplete != null)
                onComplete();
        }

        public void Shoot(float demage)
        {
            Explosion.Explode(demage);

            analyticsFireEvent.Report();
        }

        public void HideRings(bool instant = false)
        {
            IsRingsHided = true;

            ProgressBar.Hide(instant);

            foreach (var ring in Rings)
            {
                ring.Hide(instant: instant);
            }
        }

        #region Selection

        public void MarkRing(int index, bool value)
        {
            if (value)
            {
                Rings[index].Select();
            }
            else
            {
                Rings[index].Deselect();
            }
        }

        #endregion // Selection
    }
}
