/*
 * A controller registers two callbacks, and the buttons' Click events reach them through private
 * forwarders. UnregisterHandlers removes both the subscriptions and the callbacks. Mistake markers
 * are GameObjects toggled per button, and a tutorial can limit cursor input to one button through
 * InputController filters.
 */
using System;
using Galtenor.Engine.Input;
using Galtenor.UI;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.PewPew
{
    /// <summary>
    /// The two answer buttons of PewPew: "equal" and "not equal".
    /// </summary>
    public class PewPewButtons : MonoBehaviour
    {
        public enum ButtonKind
        {
            Equals,
            NotEquals,
        }

        public SimpleButton equalsButton;
        public SimpleButton notEqualsButton;
        [Tooltip("Shown on a button while its wrong answer is penalised")]
        public GameObject equalsMistake;
        public GameObject notEqualsMistake;

        private Action onEquals;
        private Action onNotEquals;

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void RegisterHandlers(Action onEquals, Action onNotEquals)
        {
            // Unsubscribing first stops repeated registration from subscribing the forwarders
            // twice, which would fire each callback twice per click.
            UnregisterHandlers();
            this.onEquals = onEquals;
            this.onNotEquals = onNotEquals;
            equalsButton.Click += OnEqualsClick;
            notEqualsButton.Click += OnNotEqualsClick;
        }

        public void UnregisterHandlers()
        {
            equalsButton.Click -= OnEqualsClick;
            notEqualsButton.Click -= OnNotEqualsClick;
            onEquals = null;
            onNotEquals = null;
        }

        public void SetMistake(ButtonKind kind)
        {
            // Shows the marker of the given kind and hides the other, so at most one button is
            // marked.
            equalsMistake.SetActive(kind == ButtonKind.Equals);
            notEqualsMistake.SetActive(kind == ButtonKind.NotEquals);
        }

        public void SetNormal()
        {
            equalsMistake.SetActive(false);
            notEqualsMistake.SetActive(false);
        }

        /// <summary>
        /// Tutorial: lets the cursor reach only the button of this kind; its click completes the step.
        /// </summary>
        public void AddInputFilters(ButtonKind kind)
        {
            SimpleButton button = kind == ButtonKind.Equals ? equalsButton : notEqualsButton;
            InputController.Instance.AddFilter(button, InputType.CursorOver);
            InputController.Instance.AddFilter(button, InputType.CursorOut);
            InputController.Instance.AddFilter(button, InputType.CursorClick, true);
        }

        private void OnEqualsClick(SimpleButton button)
        {
            // There is no null check here. The forwarder is subscribed only while a callback is
            // set, since both are set and cleared together.
            onEquals();
        }

        private void OnNotEqualsClick(SimpleButton button)
        {
            onNotEquals();
        }
    }
}
