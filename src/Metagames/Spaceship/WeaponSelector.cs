/*
 * Previews weapon damage on enemy health bars and forwards weapon choices from a set of weapon
 * buttons. Start subscribes to each button's click, hover and leave events, and Init must supply
 * the callback, enemy list and audio before hovering. Hovering starts a blink that Update drives,
 * switching every bar between its damaged preview and its current value each period. Leaving the
 * button restores the bars, and clicking calls the stored callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Galtenor.Engine.CogTasks;

namespace Galtenor.Metagames.Spaceship {

    public class WeaponSelector : MonoBehaviour
    {
        public WeaponBtn[] buttons;
        public WeaponHintController hintController;
        public float enemyBarsBlinkPeriod = 0.4f;

        #region private

        /// <summary>
        /// Called on click with the button's task kind and weapon; clicks do nothing until Init
        /// sets it.
        /// </summary>
        private Action<CogTaskKind, BaseWeapon> onWeaponSelected;

        // enemy health bars blinking
        private EnemyCollection enemiesList;
        /// <summary>
        /// Reduced by the period instead of reset, so leftover frame time carries into the next
        /// phase.
        /// </summary>
        private float blinkTimer;
        /// <summary>
        /// Passed as the hit flag on the next toggle, so phases alternate between real and damaged
        /// bars.
        /// </summary>
        private bool blinkOut;
        /// <summary>
        /// Non-null while a hovered button's preview is running; Update blinks only then.
        /// </summary>
        private BaseWeapon blinkingWeapon;

        #endregion

        #region public

        /// <summary>
        /// The hover and leave handlers read enemiesList and hintController, so this must run
        /// before any pointer event.
        /// </summary>
        public void Init(Action<CogTaskKind, BaseWeapon> onWeaponSelected, EnemyCollection enemiesList,
                         Engine.Audio.IAudioProvider audioProvider)
        {
            this.enemiesList = enemiesList;
            this.onWeaponSelected = onWeaponSelected;

            // set weapon buttons audioProvider
            foreach (WeaponBtn btn in buttons)
                btn.button.SetAudioProvider(audioProvider, null);

            hintController.Init(this);
        }

        /// <summary>
        /// Only the first button of the given kind gets the cooldown; with no match nothing
        /// happens.
        /// </summary>
        public void SetButtonCooldown(CogTaskKind taskKind, float cooldown)
        {
            foreach (WeaponBtn btn in buttons)
            {
                if (btn.cogTaskKind == taskKind)
                {
                    btn.SetCooldown(cooldown);
                    return;
                }
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public WeaponBtn FindWeaponBtn(CogTaskKind kind)
        {
            foreach (WeaponBtn btn in buttons)
            {
                if (btn.cogTaskKind == kind)
                {
                    return btn;
                }
            }

            // Callers get null when no button has this kind.
            return null;
        }

        public void DisableAllButtons()
        {
            foreach (WeaponBtn btn in buttons)
            {
                btn.SetInteractable(false);
            }
        }

        /// <summary>
        /// Matching buttons are shown selected and can't be clicked; every other button is
        /// deselected and takes the given interactable flag.
        /// </summary>
        public void SetButtonSelected(CogTaskKind kind, bool interactable)
        {
            foreach (WeaponBtn btn in buttons)
            {
                if (btn.cogTaskKind == kind)
                {
                    btn.SetInteractable(false);
                    btn.SetSelected(true);
                }
                else
                {
                    btn.SetInteractable(interactable);
                    btn.SetSelected(false);
                }
            }
        }

        #endregion

        #region Unity lifecycle

        void Start ()
        {
            foreach (WeaponBtn btn in buttons)
            {
                btn.Click += OnClick;
                btn.Over += OnOver;
                btn.Out += OnOut;
            }
        }
        
        void Update()
        {
            if (blinkingWeapon != null)
            {
                blinkTimer += Time.deltaTime;
                // With a 0.4 period and 0.15 frames, the timer reaches 0.45, toggles, and keeps
                // 0.05.
                if (blinkTimer >= enemyBarsBlinkPeriod)
                {
                    blinkTimer -= enemyBarsBlinkPeriod;
                    AllBlink(blinkingWeapon, blinkOut);
                    blinkOut = !blinkOut;
                }
            }
        }

        #endregion

        #region event handlers

        private void OnOver(WeaponBtn weaponBtn)
        {
            hintController.OnWeaponBtnOver(weaponBtn);

            // With no enemies only the hint updates and no blink starts.
            if (enemiesList.Count <= 0)
            {
                return;
            }

            BaseWeapon weapon = weaponBtn.weapon;
            blinkingWeapon = weapon;
            blinkOut = false;
            blinkTimer = 0f;
            // The damaged preview shows at once; blinkOut is false, so the first toggle in Update
            // restores real values.
            AllBlink(weapon, true);
        }

        private void AllBlink(BaseWeapon weapon, bool hit)
        {
            foreach (EnemyDesc ed in enemiesList)
            {
                Blink(ed, weapon, hit);
            }
        }

        /// <summary>
        /// When hit is true, the weapon's shield damage, armor damage and armor factor are applied
        /// to the value read from the enemy before it goes to the bar; otherwise the bar shows that
        /// value as read.
        /// </summary>
        private void Blink(EnemyDesc enemy, BaseWeapon weapon, bool hit)
        {
            HealthPointsValue hpOrig = enemy.HealthPoints;
            if (hit)
                hpOrig.ReceiveDamage(weapon.ShieldDamage, weapon.ArmorDamage, weapon.armorFactor);
            enemy.Ship.healthBar.Set(hpOrig);
        }
        
        private void OnOut(WeaponBtn weaponBtn)
        {
            hintController.OnWeaponBtnOut(weaponBtn);

            if (enemiesList.Count <= 0)
            {
                return;
            }

            // Restores real values on every bar and stops the blinking in Update.
            if (blinkingWeapon != null)
            {
                AllBlink(blinkingWeapon, false);
                blinkingWeapon = null;
            }
        }
        
        private void OnClick(WeaponBtn weaponBtn)
        {
            if (onWeaponSelected != null)
            {
                onWeaponSelected(weaponBtn.cogTaskKind, weaponBtn.weapon);
            }
        }

        #endregion
    }
}
