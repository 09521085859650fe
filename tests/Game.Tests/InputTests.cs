/*
 * Drives the input pipeline through the test Host. Each test resets it, registers Listener
 * instances with InputController.Instance, feeds button, axis and key state, steps frames, and
 * then compares the callbacks each listener recorded in order. The tests cover tap clicks,
 * touchpad swipes, the back key, listener filters, the input switch, input after a level load
 * requested in the first frame, and VRCursor over, out and click events on a SimpleButton.
 */
using System.Collections.Generic;
using Galtenor.Engine;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Engine.Metagames;
using Galtenor.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Input as the program joins it: InputController.Instance picks the source of the environment's
    // input type (the Daydream controller) and feeds it the registered listeners each frame; the
    // VR cursor raycasts along the controller's pointer.
    public class InputTests
    {
        /// <summary>
        /// Records each callback by name in arrival order, so each test can compare the whole
        /// sequence.
        /// </summary>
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
            // Every test starts from a reset Host with one registered listener and one frame run
            // before any input is fed.
            Host.Reset();
            var listener = new Listener();
            InputController.Instance.AddListener(listener);
            Host.RunFrame();
            return listener;
        }

        private static void Tap()
        {
            // One frame with Tap in the released-buttons set counts as one tap; the tests expect
            // exactly one click from it.
            Host.ButtonsUp.Add("Tap");
            Host.RunFrame();
        }

        /// <summary>
        /// Holds the touchpad at a position for one frame; the tests end each gesture with both
        /// axes at zero.
        /// </summary>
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
            // Idle frames on both sides of the tap show that no input raises nothing and that a
            // tap clicks once, not once per frame.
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
            // The first gesture travels x from -0.6 to 0.5, a distance of 1.1, and gives right.
            // The next travels y from 0.4 to -0.5, a distance of 0.9, and gives down.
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
            // Escape pressed as a key down reaches listeners as the back callback.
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

            // With a click filter naming only other, the first tap reaches other and not listener.
            InputController.Instance.AddFilter(other, InputType.Click);
            Tap();
            Assert.Empty(listener.Got);
            Assert.Single(other.Got);

            // The exception lets listener through alongside the filter, so the second tap reaches
            // both and other now holds two clicks.
            InputController.Instance.AddFiltersException(listener);
            Tap();
            Assert.Single(listener.Got);

            InputController.Instance.ClearFilters();
            // Filters are cleared but input is disabled, so the third tap reaches neither listener
            // and the counts stay at one and two.
            InputController.Instance.InputEnabled = false;
            Tap();
            Assert.Single(listener.Got);
            Assert.Equal(2, other.Got.Count);
        }

        private class HubLoader : MonoBehaviour
        {
            /// <summary>
            /// Asks for Prinoza on every Update until it is the loaded level, so the first request
            /// falls in the very first frame run.
            /// </summary>
            void Update()
            {
                if (Application.loadedLevelName != "Prinoza")
                    GaltenorApplication.LoadLevel(GaltenorLevel.Prinoza);
            }
        }

        [Fact]
        public void ALevelAskedForInTheFrameThatMadeTheControllerLoadsCleanlyAndItsInputWorks()
        {
            Host.Reset();
            new GameObject("loader").AddComponent<HubLoader>();
            // Logged returns the text logged while the frames ran; the load must finish within two
            // frames without any logged exception.
            string log = ServicesTests.Logged(() => Host.RunFrames(2));
            Assert.Equal("Prinoza", Application.loadedLevelName);
            Assert.DoesNotContain("Exception", log);

            var listener = new Listener();
            InputController.Instance.AddListener(listener);
            Host.RunFrame();
            Tap();
            Assert.Equal(new[] { "click" }, listener.Got);
        }

        [Fact]
        public void TheCursorSendsOverAndOutAsThePointerTurnsAndATapClicksWhatItPointsAt()
        {
            Host.Reset();
            new GameObject("Main Camera").AddComponent<Camera>();
            // The cursor's prefab: front and back sprites in a container, inactive until set up.
            var cursorObject = new GameObject("Cursor");
            // The object stays inactive while its fields are set, so VRCursor's Awake and OnEnable
            // run only once everything is assigned.
            cursorObject.SetActive(false);
            var cursor = cursorObject.AddComponent<VRCursor>();
            cursor.container = new GameObject("Container").transform;
            cursor.container.SetParent(cursorObject.transform);
            var front = new GameObject("Front").AddComponent<SpriteRenderer>();
            front.transform.SetParent(cursor.container);
            front.transform.localPosition = new Vector3(0.1f, 0f, 0f);
            var back = new GameObject("Back").AddComponent<SpriteRenderer>();
            back.transform.SetParent(cursor.container);
            cursor.renderers = new[] { front, back };
            cursor.front = new[] { front };
            cursor.back = new[] { back };
            cursor.spritesMaterial = new Material((Shader)null);
            cursor.fpsText = new GameObject("Fps").AddComponent<TextMesh>();
            cursor.colors = new[] { new VRCursor.CursorColor { metagame = MetagameKind.Unknown } };
            cursorObject.SetActive(true);

            // Three metres along the pointer, which the cursor tilts 15 degrees below the controller.
            var button = new GameObject("Button").AddComponent<SimpleButton>();
            button.gameObject.AddComponent<BoxCollider>();
            button.transform.position = Quaternion.Euler(15f, 0f, 0f) * Vector3.forward * 3f;
            var got = new List<string>();
            button.Over += b => got.Add("over");
            button.Out += b => got.Add("out");
            button.Click += b => got.Add("click");

            // After two frames the pointer rests on the button's collider, and only over has been
            // raised.
            Host.RunFrames(2);
            Assert.Equal(new[] { "over" }, got);
            Tap();
            Assert.Equal(new[] { "over", "click" }, got);
            // Turning the controller 90 degrees about y swings the pointer off the button, which
            // raises out, and the tap that follows clicks nothing.
            GvrController.Orientation = Quaternion.Euler(0f, 90f, 0f);
            Host.RunFrame();
            Tap();
            Assert.Equal(new[] { "over", "click", "out" }, got);
        }
    }
}
