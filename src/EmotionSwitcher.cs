/*
 * Drives a character's eye colour and Animator state. Each frame the displayed colour eases toward
 * the target miaColor and is scaled by brightness before being written to the eye material's
 * _Color. SwitchEmotion sets both the Animator integer and the target colour from a scenario
 * state. BrightnessFromSpectrum raises the brightness multiplier from a spectrum sum, and
 * ResetBrightness returns it to 1. Start must run before SwitchEmotion or the key handling,
 * because it fetches the Animator they use.
 */
using Galtenor.Mia;
using UnityEngine;

/// <summary>
/// Lerps the eye colour toward miaColor every frame; number keys switch animation state and colour
/// when animationTest is on.
/// Scenarios switch Mia's emotion and light her eyes while she speaks.
/// </summary>
public class EmotionSwitcher : MonoBehaviour {

	public GameObject mia;
	public int miaEmotion;
	public int miaAnimation;

	public Material miaEyeMaterial;

	Animator anim;
	Color miaColorOld;
	public Color miaColor;
				
	public Color miaColor_Idle;
	public Color miaColor_Nope;
	public Color miaColor_Yes;
	public Color miaColor_SoSo;
	public Color miaColor_Hey;
	public Color miaColor_Waiting;
	public Color miaColor_Sad;
	public Color miaColor_Ashamed;

	public bool animationTest;

	// Eye brightness added per unit of the speech spectrum's sum
	public float spectrumBrightness = 4.0f;
	float brightness = 1.0f;

	void Start () {
		anim = mia.GetComponent<Animator> ();
		miaColorOld = miaColor_Idle;
		miaColor = miaColor_Idle;
		miaAnimation = 0;
	}
	

	void Update () {

		// The blend factor is deltaTime*7. At 60 fps that closes about 0.117 of the remaining gap
		// each frame. Frames longer than about 0.143 s push the factor past 1, and Lerp clamps it,
		// so the colour snaps to the target.
		miaColorOld = Color.Lerp(miaColorOld, miaColor, Time.deltaTime*7.0f);
		// Multiplying a Color by a float scales all four components, alpha included, so brightness
		// above 1 also raises alpha.
		miaEyeMaterial.SetColor ("_Color", miaColorOld * brightness);

		if (animationTest) {

			// Releasing any key from 0 to 5 drops back to state 0 with the idle colour. This check
			// runs before the key-down checks, so a key pressed in the same frame still overrides
			// it.
			if (Input.GetKeyUp ("0") || Input.GetKeyUp ("1") || Input.GetKeyUp ("2") || Input.GetKeyUp ("3") || Input.GetKeyUp ("4") || Input.GetKeyUp ("5")) {
				anim.SetInteger ("miaAnimationState", 0);
				miaAnimation = 0;	
				miaColor = miaColor_Idle;												
			}

			if (Input.GetKeyDown ("1")) {
				anim.SetInteger ("miaAnimationState", 1);
				miaAnimation = 1;	
				miaColor = miaColor_Idle;												
			}
			if (Input.GetKeyDown ("2")) {
				anim.SetInteger ("miaAnimationState", 2);
				miaAnimation = 2;
				miaColor = miaColor_Waiting;									
			}
			if (Input.GetKeyDown ("3")) {
				anim.SetInteger ("miaAnimationState", 3);
				miaAnimation = 3;
				miaColor = miaColor_Hey;									
			}
			if (Input.GetKeyDown ("4")) {
				anim.SetInteger ("miaAnimationState", 4);
				miaAnimation = 4;	
				miaColor = miaColor_Sad;									
			}
			if (Input.GetKeyDown ("5")) {
				anim.SetInteger ("miaAnimationState", 5);
				miaAnimation = 5;	
				miaColor = miaColor_Ashamed;											
			}
		}
	}

	/// <summary>
	/// The Action value is cast to int and used directly as the Animator state. The Eyes value is
	/// stored in miaEmotion and picks the target colour. Any eye value not listed falls back to the
	/// idle colour.
	/// </summary>
	public void SwitchEmotion(ScenarioTrack.AnimationState state) {
		anim.SetInteger ("miaAnimationState", (int)state.Action);
		miaAnimation = (int)state.Action;
		miaEmotion = (int)state.Eyes;

		switch (state.Eyes) {
			case ScenarioTrack.AnimationState.EyesType.Yes: miaColor = miaColor_Yes; break;
			case ScenarioTrack.AnimationState.EyesType.No: miaColor = miaColor_Nope; break;
			case ScenarioTrack.AnimationState.EyesType.Soso: miaColor = miaColor_SoSo; break;
			case ScenarioTrack.AnimationState.EyesType.Hey: miaColor = miaColor_Hey; break;
			case ScenarioTrack.AnimationState.EyesType.Wating: miaColor = miaColor_Waiting; break;
			case ScenarioTrack.AnimationState.EyesType.Sad: miaColor = miaColor_Sad; break;
			case ScenarioTrack.AnimationState.EyesType.Ashamed: miaColor = miaColor_Ashamed; break;
			default: miaColor = miaColor_Idle; break;
		}
	}

	public void BrightnessFromSpectrum(float[] spectrum) {
		float sum = 0.0f;
		foreach (float s in spectrum) {
			sum += s;
		}
		// For example, a spectrum summing to 0.25 with spectrumBrightness 4 gives brightness 2. An
		// empty array gives 1.
		brightness = 1.0f + sum * spectrumBrightness;
	}

	public void ResetBrightness() {
		brightness = 1.0f;
	}
}
