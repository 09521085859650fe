/*
 * Gives a WeaponBtn a Unity UI Button face. The interactable and selected states are kept in two
 * flags and written into the Button's ColorBlock. Clicks reach the base handler only while the
 * button is interactable. Start saves the Button's starting colours before any state change, so
 * the plain look can be put back later.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Galtenor.Metagames.Spaceship
{
    public class WeaponUiBtn : WeaponBtn
    {
        [Header("WeaponUiBtn")]
        public Graphic uiCooldown;
        public Button uiButton;

        private Vector2 cooldownSize;

        private Color normalColor;
        private Color disabledColor;
        private Color highlightedColor;
        private Color pressedColor;

        public Color selectedColor = Color.yellow;

        private bool isSelected;
        private bool isInteractible;
        public bool disableOnStart = true;

        private void Start()
        {
            cooldownSize = uiButton.image.rectTransform.GetSize();
            // The starting colours are read once here. UpdateColors overwrites uiButton.colors, so
            // reading them after a state change would pick up the overridden tint.
            ColorBlock cb = uiButton.colors;
            normalColor = cb.normalColor;
            disabledColor = cb.disabledColor;
            highlightedColor = cb.highlightedColor;
            pressedColor = cb.highlightedColor;

            if (disableOnStart)
                SetInteractable(false);
        }

        public override void SetInteractable(bool interactable)
        {
            // This sets both button.IsClickable and isInteractible, and HandleClick checks
            // isInteractible as a second gate.
            button.IsClickable = interactable;
            isInteractible = interactable;
            UpdateColors();
        }

        public override void SetSelected(bool selected)
        {
            isSelected = selected;
            UpdateColors();
        }

        protected override void HandleClick(WeaponBtn weaponBtn)
        {
            if (isInteractible)
                base.HandleClick(weaponBtn);
        }

        /// <summary>
        /// Selection wins over interactivity, so a selected but disabled button shows selectedColor
        /// in all three states. ColorBlock is a struct, so cb must be assigned back for the change
        /// to take effect.
        /// </summary>
        void UpdateColors()
        {
            ColorBlock cb = uiButton.colors;
            if (isSelected)
            {
                cb.normalColor = selectedColor;
                cb.highlightedColor = selectedColor;
                cb.pressedColor = selectedColor;
            }
            else if (isInteractible)
            {
                cb.normalColor = normalColor;
                cb.highlightedColor = highlightedColor;
                cb.pressedColor = pressedColor;
            }
            else
            {
                cb.normalColor = disabledColor;
                cb.highlightedColor = disabledColor;
                cb.pressedColor = disabledColor;
            }
            uiButton.colors = cb;
        }

        public override void SetCooldown(float cooldown)
        {
        }
    }
}
