/*
 * Runs a timed intro as a chain of stages. After a delay, the headphones image fades to a second
 * color and back. Then the main logo fades in while a sound plays after soundPredelay, then the
 * second logo fades in, and finally the scene transition fades. Each stage is a bool flag that
 * Update advances every frame, and short coroutines wait fixed delays before setting the next
 * flag. Colors come from Color.Lerp on per-stage timers, and Lerp clamps each timer to 0..1.
 * FadeImmediate shares isAlreadyFading with LoadPrinoza, so this class requests FadeIn at most
 * once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Galtenor.TitleScreen
{
    public class GUI_TitleScreen_Animation_DayDream : MonoBehaviour
    {
        public Image logoGaltenor;
        public Image logoGaltenor_Games;
        public SceneTransition sceneTransition;
        public float soundPredelay = 0f;
        public Image headphonesImage;
        public Color headphonesImageColor00;
        public Color headphonesImageColor01;

        //--------------------- [Private] ---------------------
        private float timerHeadphonesColorChange = 0f;
        /// <summary>
        /// headphonesAnimation00 drives the fade toward headphonesImageColor01 and
        /// headphonesAnimation01 drives the fade back; both move the same timer.
        /// </summary>
        private bool headphonesAnimation00 = false;
        private bool headphonesAnimation01 = false;
        private bool phase00Animation = false;
        private bool phase03Animation = false;
        private bool isLoadingPrinoza;
        private Color logoGaltenorColor;
        public Color logoGaltenorColor00;
        public Color logoGaltenorColor01;
        private float logoGaltenorColorTimer = 0f;
        private Color logoGaltenorColor_Games;
        public Color logoGaltenorColor_Games00;
        public Color logoGaltenorColor_Games01;
        private float logoGaltenorColor_GamesTimer = 0f;
        private AudioSource audio;
        private bool audioPlay = false;

        private bool isAlreadyFading = false;


        //======================== [ Unity's methods ] ========================

        void Start()
        {
            // sound manager
            audio = GetComponent<AudioSource>();

            // start headphones animation 
            StartCoroutine(StartHeadPhonesAnimation());

            // init colors
            headphonesImage.color = headphonesImageColor00;
            // The headphones coroutine started above first waits 0.7 s, so these starting colors
            // are in place before any fade touches them.
            logoGaltenor.color = logoGaltenorColor00;
            logoGaltenor_Games.color = logoGaltenorColor_Games00;
        }


        void Update()
        {
            //------ Headphones color-----------
            if (headphonesAnimation00)
            {
                // Subtracting a negative step makes the timer grow by 0.87 per second, so the fade
                // from 0 to 1 lasts about 1.15 s.
                timerHeadphonesColorChange -= (-Time.deltaTime) * 0.87f;
                headphonesImage.color = Color.Lerp(headphonesImageColor00, headphonesImageColor01, timerHeadphonesColorChange);
                // This test is timer >= 1. The timer usually overshoots 1 slightly, which Lerp
                // clamps, and the reverse stage then counts down from that value.
                if (timerHeadphonesColorChange > 1 || timerHeadphonesColorChange == 1)
                {
                    headphonesAnimation00 = false;
                    StartCoroutine(HeadphonesPause());
                }
            }

            if (headphonesAnimation01)
            {
                // Counts down at 0.7 per second, taking about 1.43 s to go from 1 back to 0 and
                // return the image to headphonesImageColor00.
                timerHeadphonesColorChange -= (Time.deltaTime) * 0.7f;
                headphonesImage.color = Color.Lerp(headphonesImageColor00, headphonesImageColor01, timerHeadphonesColorChange);
                if (timerHeadphonesColorChange < 0 || timerHeadphonesColorChange == 0)
                {
                    headphonesAnimation01 = false;
                    StartCoroutine(StartTitleScreenAnimation());
                }
            }


            //------------ LOGO ---------------
            if (phase00Animation)
            {
                // sound manager
                if (!audioPlay)
                {
                    // audioPlay becomes true on the first frame of the logo stage, so PlaySound
                    // starts only once.
                    StartCoroutine(PlaySound());
                    audioPlay = !audioPlay;
                }


                // The main logo timer rises by 0.7 per second and reaches 1 after about 1.43 s.
                logoGaltenorColorTimer -= (-Time.deltaTime) * 0.7f;
                logoGaltenorColor = Color.Lerp(logoGaltenorColor00, logoGaltenorColor01, logoGaltenorColorTimer);
                logoGaltenor.color = logoGaltenorColor;
            }

            // This check runs every frame outside the phase00 block; once the main logo timer
            // passes 1, it hands over to the second logo stage.
            if (logoGaltenorColorTimer > 1)
            {
                phase00Animation = false;
                phase03Animation = true;
            }

            if (phase03Animation)
            {
                // The second logo timer rises by 1.87 per second and reaches full color in about
                // 0.53 s.
                logoGaltenorColor_GamesTimer -= (-Time.deltaTime) * 1.87f;
                logoGaltenorColor_Games = Color.Lerp(logoGaltenorColor_Games00, logoGaltenorColor_Games01, logoGaltenorColor_GamesTimer);
                logoGaltenor_Games.color = logoGaltenorColor_Games;
            }

            // isLoadingPrinoza makes LoadPrinoza start only once, even though the timer stays above 1.
            if (logoGaltenorColor_GamesTimer > 1 && !isLoadingPrinoza)
            {
                StartCoroutine(LoadPrinoza());
                phase03Animation = false;
                isLoadingPrinoza = true;
            }
        }

        /// <summary>
        /// Used when click to start before the end of the animation
        /// </summary>
        public void FadeImmediate()
        {
            // The flag is shared with LoadPrinoza, so the scene fade starts once, whichever comes
            // first.
            if (isAlreadyFading)
            {
                return;
            }
            
            // This path skips the 1.87 s delay that LoadPrinoza waits before making the same call.
            sceneTransition.FadeIn(null);
            isAlreadyFading = true;
        }


        //======================== [ Headphones ] ========================

        IEnumerator StartHeadPhonesAnimation()
        {
            // Waits 0.7 s before the headphones fade; HeadphonesPause and
            // StartTitleScreenAnimation use the same delay between the later stages.
            yield return new WaitForSeconds(0.7f);
            headphonesAnimation00 = true;
        }


        IEnumerator HeadphonesPause()
        {
            yield return new WaitForSeconds(0.7f);
            headphonesAnimation01 = true;
        }

        //======================== [ Title screen ] ========================

        IEnumerator StartTitleScreenAnimation()
        {
            yield return new WaitForSeconds(0.7f);
            phase00Animation = true;
        }

        //======================== [ Load scene ] ========================

        IEnumerator LoadPrinoza()
        {
            // FadeImmediate sets this flag if the player clicked first, and the automatic fade is
            // then dropped.
            if (isAlreadyFading)
            {
                yield break;
            }

            // The flag is set before the wait, so a click during the 1.87 s delay is ignored by
            // FadeImmediate and the fade still runs when the delay ends.
            isAlreadyFading = true;

            yield return new WaitForSeconds(1.87f);

            sceneTransition.FadeIn(null);
        }


        IEnumerator PlaySound()
        {
            // soundPredelay offsets the sound from the start of the main logo fade.
            yield return new WaitForSeconds(soundPredelay);

            audio.Play();
        }
    }
}
