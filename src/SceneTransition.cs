/*
 * Runs a full-screen fade overlay that also fades the AudioListener volume and the cursor alpha,
 * and blocks input while it runs. FadeIn drives the material's _Fade from 0 to 1 and then may load
 * a level. FadeOut drives _Fade from 1 to 0, then hides the overlay and re-enables input. Update
 * only advances while the component is enabled. FadeIn and FadeOut enable it, and reaching
 * fadeTime disables it again. With fadeOutOnStart the screen starts covered, and the fade-out
 * waits until the environment reports ready.
 */
using Galtenor.Engine;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Tools;
using System;
using UnityEngine;

public class SceneTransition : AudioFadeBehavior
{

    [Header("Props")]
    public Material sceneTransitionMaterial;
    public Galtenor.Engine.Input.Cursor.Cursor cursor;

    [Header("Sounds")]
    public AudioSource ausFadeIn;
    public bool ausFadeInFade = true;
    public AnimationCurve ausFadeInCurve;

    public AudioSource ausFadeOut;
    public bool ausFadeOutFade = false;
    public AnimationCurve ausFadeOutCurve;

//internal

    private Renderer rend;
    private float timer = 0.0f;
    private int fadeDirection = 1;
    private Action onComplete;

    [Header("Timings")]
    public float fadeTime = 2.0f;
    public float soundFadeTimeFactor = 1.25f;

    [Header("Options")]
    public bool fadeOutOnStart = true;
    public GaltenorLevel loadLevelOnFadein = GaltenorLevel.Unidentified;
    GaltenorLevel overrideLevel = GaltenorLevel.Unidentified;

    private void Start()
    {
        rend = gameObject.GetComponent<Renderer>();
        // Replaces the assigned material with a copy, so later SetFloat calls change only this
        // instance and not the shared asset. The field now refers to the copy.
        rend.sharedMaterial = sceneTransitionMaterial = new Material(sceneTransitionMaterial);
        sceneTransitionMaterial.renderQueue = 10000;
        rend.sortingOrder = 10000;
        // Keeps Update from running until FadeIn or FadeOut enables the component.
        enabled = false;

        if (fadeOutOnStart)
        {
            DisableAllInput();
            SetProgress(1.0f, 0.0f);
        }

        // With no environment, or one already ready, the handler runs at once. Otherwise it waits
        // for the Ready event.
        if (GaltenorEnvironment.Current == null || GaltenorEnvironment.Current.IsReady)
            OnEnironmentReady();
        else
            GaltenorEnvironment.Current.Ready += OnEnironmentReady;
    }

    void OnEnironmentReady()
    {
        // Unsubscribes so that a later Ready event cannot trigger a second fade-out.
        if (GaltenorEnvironment.Current != null) GaltenorEnvironment.Current.Ready -= OnEnironmentReady;

        if (fadeOutOnStart)
        {
            FadeOut();
        }
    }
    void Update()
    {
        timer += Time.deltaTime;
        // f is the overlay's progress and p its complement, and a fade-out inverts f. For example,
        // with fadeTime 2, timer 0.5 and a fade-out, f = 1 - 0.25 = 0.75 and p = 0.25.
        float f = Mathf.Clamp01(timer / fadeTime);
        if (fadeDirection < 0) f = 1.0f - f;
        float p = 1.0f - f;
        SetProgress(f, p);
        if (timer >= fadeTime)
        {
            enabled = false;
            if (fadeDirection < 0)
                FadeOutComplete();
            else
                FadeInComplete();

            // The callback runs after the completion handler, so for a fade-in it runs after the
            // level-load call.
            if (onComplete != null) onComplete();
        }
    }

    void FadeOutComplete()
    {
        rend.enabled = false;
        EnableAllInput();
    }

    void FadeInComplete()
    {
        // A level passed to FadeInLoading takes precedence over loadLevelOnFadein.
        if (overrideLevel != GaltenorLevel.Unidentified)
        {
            GaltenorApplication.LoadLevel(overrideLevel);
        }
        else
        {
            if (loadLevelOnFadein != GaltenorLevel.Unidentified) GaltenorApplication.LoadLevel(loadLevelOnFadein);
        }
    }

    void SetProgress(float transitionProgress, float normalProgress)
    {
        // The volume reaches full once normalProgress is 0.8 with the default factor of 1.25 (0.8
        // × 1.25 = 1). The clamp keeps it within 0 to 1.
        AudioListener.volume = Mathf.Clamp01(normalProgress * soundFadeTimeFactor);
        sceneTransitionMaterial.SetFloat("_Fade", transitionProgress);
        if(cursor!=null) cursor.SetAlpha(normalProgress);
    }

    public void FadeInLoading(GaltenorLevel level, Action onComplete = null)
    {
        overrideLevel = level;
        FadeIn(onComplete);
    }
    public void FadeIn(Action onComplete = null)
    {
        DisableAllInput();

        ausFadeIn.Play();
        // When the flag is set, the clip is also passed to the inherited AudioFade with 1, 0,
        // fadeTime and the curve.
        if (ausFadeInFade) AudioFade(ausFadeIn, 1.0f, 0.0f, fadeTime, ausFadeInCurve);

        this.onComplete = onComplete;
        timer = 0.0f;
        enabled = true;
        rend.enabled = true;
        fadeDirection = 1;
        sceneTransitionMaterial.SetFloat("_Fade", 0.0f);
    }

    public void FadeOut(Action onComplete = null)
    {
        ausFadeOut.Play();
        if (ausFadeOutFade) AudioFade(ausFadeOut, 1.0f, 0.0f, fadeTime, ausFadeOutCurve);

        // Covers the screen and silences audio immediately, so the first frame of the fade-out
        // starts fully covered.
        SetProgress(1.0f, 0.0f);

        this.onComplete = onComplete;
        timer = 0.0f;
        enabled = true;
        rend.enabled = true;
        fadeDirection = -1;
        sceneTransitionMaterial.SetFloat("_Fade", 1.0f);
    }
    private void EnableAllInput()
    {
        InputController.Instance.InputEnabled = true;
    }

    private void DisableAllInput()
    {
        InputController.Instance.InputEnabled = false;
    }
}
