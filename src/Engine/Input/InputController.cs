/*
 * Singleton owner of the input pipeline, extending FilteredInput with the list of input listeners
 * and the platform back end. Instance creates a GameObject on first use, whose Awake registers it.
 * Start picks a BaseInput from EnvironmentInfo's input type, and each Update hands the listener
 * list to that back end, which dispatches events through the filters. It also keeps a stack of
 * exit-popup flags that it passes to the back end.
 */
using System.Collections.Generic;
using UnityEngine;
using Galtenor.Engine.Input;

namespace Galtenor.Engine.Input
{
    public class InputController : FilteredInput
    {
        private static InputController instance = null;

        public static InputController Instance
        {
            get
            {
                // AddComponent runs Awake at once, which assigns instance before it is returned.
                if (instance == null)
                {
                    GameObject go = new GameObject("InputController");
                    go.AddComponent<InputController>();
                }
                return instance;
            }
        }

        private BaseInput Input;
        private List<IInputListener> Listeners = new List<IInputListener>();
        private bool allowExitGamePopup = false;

        void Awake()
        {
            // A second controller is destroyed so the first stays the single instance; its
            // OnDestroy skips Close because instance is not this.
            if (instance != null)
            {
                Debug.LogError("InputController.Awake() when instance != null");
                Destroy(gameObject);
                return;
            }

            instance = this;
            Init();
        }

        private void Init()
        {
            InitFilteredInput();
        }

        private void Close()
        {
            DestroyFilteredInput();
            Input.Destroy();
        }

        void OnDestroy()
        {
            if (object.ReferenceEquals(instance, this))
            {
                Close();
                instance = null;
            }
        }

        void Start()
        {
            EnvironmentInfo info = EnvironmentInfo.Acquire(true);
            // Any input type not listed falls back to DummyInput, which raises nothing.
            switch (info.InputType)
            {
                case GaltenorInputType.Editor:
                    Input = new EditorInput();
                    break;
                case GaltenorInputType.Gamepad:
                    Input = new GamepadInput();
                    break;
                case GaltenorInputType.Touch:
                    Input = new TouchInput();
                    break;
                case GaltenorInputType.TouchJoystick:
                    Input = new TouchJoystickInput();
                    break;
                case GaltenorInputType.GearVrTouchpad:
                    Input = new GearInput();
                    break;
                case GaltenorInputType.DaydreamController:
                    Input = new GoogleVrInput(null);
                    break;
                default:
                    Input = new DummyInput();
                    break;
            }
            Input.Start();
            // Passes on a flag that may have been pushed before Start, since SetAllowExitGamePopup
            // skips the back end while Input is null.
            Input.SetAllowExitGamePopup(allowExitGamePopup);
        }

        void Update()
        {
            // Null until Start has run.
            if (Input == null)
                return;
            Input.Update(Listeners);
        }

        public bool AllowExitGamePopup
        {
            get { return allowExitGamePopup; }
        }

        void SetAllowExitGamePopup(bool allow)
        {
            allowExitGamePopup = allow;

            if (Input != null)
            {
                Input.SetAllowExitGamePopup(allowExitGamePopup);
            }
        }

        /// <summary>
        /// Saved flags for Push/PopAllowExitGamePopupState; each pop restores the value from before
        /// the matching push, and popping an empty stack throws InvalidOperationException.
        /// </summary>
        private Stack<bool> exitGamePopupStates = new Stack<bool>(10);
        public void PushAllowExitGamePopupState(bool allow)
        {
            exitGamePopupStates.Push(allowExitGamePopup);
            SetAllowExitGamePopup(allow);
        }

        public void PopAllowExitGamePopupState()
        {
            bool returnState = exitGamePopupStates.Pop();
            SetAllowExitGamePopup(returnState);
        }

        public void ClearListeners()
        {
            Listeners.Clear();
        }

        /// <summary>
        /// Duplicates are ignored; listeners receive events in the order they were added.
        /// </summary>
        public void AddListener(IInputListener listener)
        {
            int index = Listeners.IndexOf(listener);
            if (index < 0)
            {
                Listeners.Add(listener);
            }
        }

        public void RemoveListener(IInputListener listener)
        {
            int index = Listeners.IndexOf(listener);
            if (index >= 0)
            {
                Listeners.Remove(listener);
            }
        }
    }
}
