/*
 * Plays the title sequence as a chain of timed phases. Coroutines wait fixed delays and set flags,
 * and Update advances each flagged phase with a timer that drives a Lerp, starting the next step
 * when that timer passes its limit. The headphone image tints in and back out. Then the line
 * material's cut values, the text colours and the logo's _Animation value ramp up, a sound plays
 * once, and a scene fade is started. FadeImmediate lets callers jump straight to that fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Galtenor.Engine.Input;

namespace Galtenor.TitleScreen
{
    public class GUI_TitleScreen_Animation : MonoBehaviour
    {
        public Renderer rendererLine;
        public Image imageLogo;
        public Image text;
        public Image text_text;
        public SceneTransition sceneTransition;

        public Image headphonesImage;
        public Color headphonesImageColor00;
        public Color headphonesImageColor01;
        float timerHeadphonesColorChange;
        bool headphonesAnimation00;
        bool headphonesAnimation01;
        bool phase01Animation;
        bool phase02Animation;
        bool phase03Animation;
        bool phase04Animation;
        bool isLoadingPrinoza;

        public float materialCut1;
        public float materialCut2;
        float timerMaterialCut1;
        float timerMaterialCut2;

        Color textColor;
        public Color textColor00;
        public Color textColor01;
        float textColorTimer;

        Color text_textColor;
        public Color text_textColor00;
        public Color text_textColor01;
        float text_textColorTimer;

        public float soundPredelay = 0.87f;

        AudioSource audio;
        bool audioPlay;

        Material materialLogo;
        Material materialLine;

        int idCut1;
        int idCut2;
        int idAnimation;

        bool isAlreadyFading = false;

        void Start()
        {
            audio = GetComponent<AudioSource>();
            StartCoroutine(StartHeadPhonesAnimation());
            headphonesImage.color = headphonesImageColor00;
            materialLine = rendererLine.material;
            // The logo material is copied so that setting _Animation does not change a shared
            // material that other Images may use.
            materialLogo = new Material(imageLogo.material);
            imageLogo.material = materialLogo;

            // Property ids are looked up once and reused by every SetFloat in Update.
            idCut1 = Shader.PropertyToID("_Cut1");
            idCut2 = Shader.PropertyToID("_Cut2");
            idAnimation = Shader.PropertyToID("_Animation");

            materialLine.SetFloat(idCut2, 0.0f);
            materialLine.SetFloat(idCut1, 0.0f);
            materialLogo.SetFloat(idAnimation, 0.0f);
            text.color = textColor00;
            text_text.color = text_textColor00;
        }

        void Update()
        {
            if (headphonesAnimation00 == true)
            {
                // Subtracting a negative adds, so the timer rises by 0.87 per second. It reaches 1
                // after about 1.15 s, when the tint is fully headphonesImageColor01.
                timerHeadphonesColorChange -= -Time.deltaTime * 0.87f;
                headphonesImage.color = Color.Lerp(headphonesImageColor00, headphonesImageColor01, timerHeadphonesColorChange);
                if (timerHeadphonesColorChange > 1.0f || timerHeadphonesColorChange == 1.0f)
                {
                    headphonesAnimation00 = false;
                    StartCoroutine(HeadphonesPause());
                }
            }
            if (headphonesAnimation01 == true)
            {
                // The fade back runs the same timer down at 0.7 per second, about 1.4 s from 1 to
                // 0. It then queues the title phases 0.7 s later.
                timerHeadphonesColorChange -= (Time.deltaTime * 0.7f);
                headphonesImage.color = Color.Lerp(headphonesImageColor00, headphonesImageColor01, timerHeadphonesColorChange);
                if (timerHeadphonesColorChange < 0 || timerHeadphonesColorChange == 0)
                {
                    headphonesAnimation01 = false;
                    StartCoroutine(StartTitleScreenAnimation());
                }
            }
            if (phase01Animation == true)
            {
                timerMaterialCut1 -= -Time.deltaTime * 0.87f;
                materialCut1 = Mathf.Lerp(0.0f, 1.0f, timerMaterialCut1);
                materialLine.SetFloat(idCut2, materialCut1);
                // audioPlay flips to true on the first phase-one frame, so PlaySound starts once
                // and the clip plays soundPredelay seconds later.
                if (audioPlay == false)
                {
                    StartCoroutine(PlaySound());
                    audioPlay = !audioPlay;
                }
            }
            // The first cut timer passing 1, about 1.15 s at 0.87 per second, starts the second
            // and third phases together.
            if (timerMaterialCut1 > 1)
            {
                phase01Animation = false;
                phase02Animation = true;
                phase03Animation = true;
            }
            if (phase02Animation == true)
            {
                timerMaterialCut2 -= -(Time.deltaTime * 0.5f);
                // _Cut1 tops out at 0.985 because Mathf.Lerp clamps the timer to 1; at 0.5 per
                // second, that takes 2 s.
                materialCut2 = Mathf.Lerp(0.0f, 0.985f, timerMaterialCut2);
                materialLine.SetFloat(idCut1, materialCut2);
            }
            if (timerMaterialCut2 > 1.0f)
            {
                phase02Animation = false;
            }
            if (phase03Animation == true)
            {
                // At 0.3 per second, the text and the logo's _Animation value take about 3.3 s to
                // reach their end values.
                textColorTimer -= -(Time.deltaTime * 0.3f);
                textColor = Color.Lerp(textColor00, textColor01, textColorTimer);
                materialLogo.SetFloat(idAnimation, textColorTimer);
                text.color = textColor;
            }
            if (textColorTimer > 1)
            {
                phase03Animation = false;
                phase04Animation = true;
            }
            if (phase04Animation == true)
            {
                text_textColorTimer -= -(Time.deltaTime * 1.7f);
                text_textColor = Color.Lerp(text_textColor00, text_textColor01, text_textColorTimer);
                text_text.color = text_textColor;
            }
            // isLoadingPrinoza makes this branch start LoadPrinoza only once.
            if (text_textColorTimer > 1 && isLoadingPrinoza == false)
            {
                StartCoroutine(LoadPrinoza());
                phase04Animation = false;
                isLoadingPrinoza = true;
            }
        }

        /// <summary>
        /// Shares isAlreadyFading with LoadPrinoza so the fade is only started once, whichever
        /// call comes first.
        /// </summary>
        public void FadeImmediate()
        {
            if (isAlreadyFading)
                return;

            sceneTransition.FadeIn(null);
            isAlreadyFading = true;
        }

        IEnumerator StartHeadPhonesAnimation()
        {

            yield return new WaitForSeconds(1.7f);
            headphonesAnimation00 = true;
        }

        IEnumerator HeadphonesPause()
        {

            yield return new WaitForSeconds(2.3f);
            headphonesAnimation01 = true;
        }

        IEnumerator StartTitleScreenAnimation()
        {

            yield return new WaitForSeconds(0.7f);
            phase01Animation = true;
        }

        /// <summary>
        /// The flag is set before the 1.87 s wait. A FadeImmediate call during that wait therefore
        /// returns without fading, and the fade comes only after the delay.
        /// </summary>
        IEnumerator LoadPrinoza()
        {
            if (isAlreadyFading)
                yield break;
                
            isAlreadyFading = true;

            yield return new WaitForSeconds(1.87f);
            sceneTransition.FadeIn(null);
        }

        IEnumerator PlaySound()
        {
            yield return new WaitForSeconds(soundPredelay);
            audio.Play();
        }

    }
}
