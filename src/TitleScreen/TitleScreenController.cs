/*
 * Checks a PlayerPrefs flag at startup to decide whether this is the first launch. Otherwise it
 * waits for one left click or Return and then skips the intro through guiAnimator.FadeImmediate.
 */
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.TitleScreen
{
    public class TitleScreenController : MonoBehaviour
    {
        [Header("References")]
        public GUI_TitleScreen_Animation guiAnimator;

        [Header("Debug")]
        public bool forceFirstTime = false;

        //------ [Private] ------
        private const string c_key_AlreadyLaunched = "Galtenor.TitleScreenController.AlreadyLaunched";
        private bool isFirstLaunch;


        void Start()
        {
            // A missing key reads as 0, so a fresh install counts as a first launch.
            isFirstLaunch = PlayerPrefs.GetInt(c_key_AlreadyLaunched, 0) == 0;
            if (forceFirstTime)
            {
                isFirstLaunch = true;
            }

            // first time ? Show about screen
            if (isFirstLaunch)
            {
                // The key is written even when forceFirstTime forced this path. Disabling the
                // component stops Update, so on a first launch clicks never reach FadeImmediate.
                PlayerPrefs.SetInt(c_key_AlreadyLaunched, 1);
                enabled = false;

                // Show about screen
                SmartLevelLoader.SetShowAboutScreen();
            }


            GoogleVrExitGameBehaviour.Create();
        }


        void Update()
        {
            if (Input.GetMouseButtonDown(0)
                || Input.GetKeyDown(KeyCode.Return))
            {
                this.enabled = false;           // just one click allowed

                HandleClick();
            }
        }

        void HandleClick()
        {
            // Fade out immediate (from Unity scene animation)
            guiAnimator.FadeImmediate();
        }
    }
}
