using System.Collections.Generic;
using Galtenor.Engine.Input;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Input as the program joins it: InputController.Instance picks the source of the environment's
    // input type (the Daydream controller) and feeds it the registered listeners each frame.
    public class InputTests
    {
        private class Listener : IInputClickListener, IInputBackListener, IInputSwipeListener
        {
            public readonly List<string> Got = new List<string>();
            public void OnClick() { Got.Add("click"); }
            public void OnBackClick() { Got.Add("back"); }
            public void OnSwipeLeft() { Got.Add("left"); }
            public void OnSwipeRight() { Got.Add("right"); }
            public void OnSwipeUp() { Got.Add("up"); }
            public void OnSwipeDown() { Got.Add("down"); }
        }

        private static Listener Begin()
        {
            Host.Reset();
            var listener = new Listener();
            InputController.Instance.AddListener(listener);
            Host.RunFrame();
            return listener;
        }

        private static void Tap()
        {
            Host.ButtonsUp.Add("Tap");
            Host.RunFrame();
        }

        private static void Touch(float x, float y)
        {
            Host.Axes["Horizontal"] = x;
            Host.Axes["Vertical"] = y;
            Host.RunFrame();
        }

        [Fact]
        public void ATapOfTheControllerClicksOnceAndNothingPressedRaisesNothing()
        {
            Listener listener = Begin();
            Host.RunFrames(3);
            Assert.Empty(listener.Got);

            Tap();
            Host.RunFrames(3);
            Assert.Equal(new[] { "click" }, listener.Got);
        }

        [Fact]
        public void TouchpadSwipesGoByTheFingersTravelAndTheAppButtonGoesBack()
        {
            Listener listener = Begin();
            Touch(-0.6f, 0.1f);
            Touch(0.1f, 0.2f);
            Touch(0.5f, 0f);
            Touch(0f, 0f);
            Touch(0.1f, 0.4f);
            Touch(0.2f, -0.5f);
            Touch(0f, 0f);
            // A short travel is no swipe.
            Touch(0.2f, 0.2f);
            Touch(0.4f, 0.1f);
            Touch(0f, 0f);
            Host.KeysDown.Add(KeyCode.Escape);
            Host.RunFrame();
            Assert.Equal(new[] { "right", "down", "back" }, listener.Got);
        }

        [Fact]
        public void FiltersLetTheClickThroughOnlyToTheListenersTheyNameOrExcept()
        {
            Listener listener = Begin();
            var other = new Listener();
            InputController.Instance.AddListener(other);

            InputController.Instance.AddFilter(other, InputType.Click);
            Tap();
            Assert.Empty(listener.Got);
            Assert.Single(other.Got);

            InputController.Instance.AddFiltersException(listener);
            Tap();
            Assert.Single(listener.Got);

            InputController.Instance.ClearFilters();
            InputController.Instance.InputEnabled = false;
            Tap();
            Assert.Single(listener.Got);
            Assert.Equal(2, other.Got.Count);
        }
    }
}
