/*
 * Drives one selectable drone: the group moves it along its own RandomSpline by calling Move(t),
 * while the drone's Update only advances timers in the Fade and Return states. Init must run
 * before any other call, because it sets Params, and every color fade writes Params.Material's
 * "_Color_Change" float. CreateSpline must run before Move or Return. SetState zeroes the shared
 * Timer on every mode change. The cursor callbacks show or hide the selection circle and raise
 * Click.
 */
using System.Collections;
using System;

using UnityEngine;

using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Tools;
using Galtenor.Tutorial;

namespace Galtenor.Metagames.Spaceship.CogTasks.Drones
{
public class Drone : MonoBehaviour, ICursorHandler, IFilteredListener
{
	public MeshRenderer Renderer;
	public SelectionCircle highlightCircle;

    [Header("Effects")]
    public ParticleSystem ShootFX;
    public ParticleSystem SelectFX;

    [Header("Tutorial")]
	public TutorialHighlight Hightlight;
	public TutorialHintContainer hintContainer;

	private bool _highlightable;
	public bool Highlightable
	{
		get { return _highlightable; }
		// Turning highlighting off hides the circle at once; turning it on shows nothing until the
		// cursor next passes over the drone.
		set
		{
			_highlightable = value;
			if (!_highlightable)
			{
				highlightCircle.Hide(true);
			}
		}
	}

	public event EventHandler Click;

	public int Color
	{
		get;
		private set;
	}

	public RandomSpline Spline
	{
		get;
		private set;
	}

	// Local
	public float ColorChangeTime = 0.2f;
	public float ScaleChangeTime = 0.5f;
	public Vector3 InitScale = new Vector3(0.3f, 0.3f, 0.3f);

	private float Timer;

	private DroneParams Params;
	private Vector3 InitPosition;
	private bool IsStartMoving;
	private WaitForEndOfFrame WaitEndFrame;
	private DroneState State;

	void Awake()
	{
		WaitEndFrame = new WaitForEndOfFrame();
	}

	// SetState() changes mode; Update() moves/fades as needed
	void Update()
	{
		switch (State)
		{
			case DroneState.Fade:
				// Fade only counts time here, since the visible fade runs in the FadeColor
				// coroutine that Fade() starts; after FadeTime the state drops to Idle.
				Timer += Time.deltaTime;
				if (Timer > Params.FadeTime)
				{
					SetState(DroneState.Idle);
				}
				break;
			case DroneState.Return:
				Timer += Time.deltaTime;
				// Return drives its own progress as Timer / ReturnTime: with ReturnTime 0.5 and
				// Timer 0.25, t is 0.5. On the last frame t can pass 1 before the switch to Idle,
				// and Move does not clamp it.
				Move(Timer / Params.ReturnTime);
				if (Timer > Params.ReturnTime)
				{
					SetState(DroneState.Idle);
				}
				break;
		}
	}

	// Mode setter
	private void SetState(DroneState state)
	{
		Timer = 0;
		State = state;
	}

	// Initialize
	public void Init(Vector3 initialPosition, int color, DroneParams droneParams)
	{
		InitPosition = initialPosition;
		Color = color;
		Params = droneParams;
		IsStartMoving = false;

		gameObject.SetActive(true);
		highlightCircle.Hide(true);

		Renderer.material = Params.Material;

		transform.position = InitPosition;
		transform.localScale = InitScale;
		transform.localRotation = Quaternion.Euler(-90, 0, 0);

		// Each Init resets the color intensity to 1, so a fade left over from an earlier use does
		// not carry into the new spawn.
		SetMaterialColorIntensity(1);

        ShootFX.Stop();
        SelectFX.Stop();

		SetState(DroneState.Spawn);
	}

	public void Reset()
	{
		StopAllCoroutines();
		SetState(DroneState.Idle);
	}

	public void CreateSpline(Transform cont, RandomSpline.SplineParams splineParams)
	{
		if (Spline == null)
		{
			// The first call builds the spline from InitPosition; later calls reuse the same
			// spline and reset it to InitPosition.
			Spline = new RandomSpline(cont, InitPosition, splineParams);
		}
		else
		{
			Spline.Reset(InitPosition, true);
		}
	}

	public void Move(float t)
	{
		if (Spline == null)
		{
			return;
		}

		// The first positive t starts the one-time scale-up from InitScale to full size; only Init
		// clears IsStartMoving again.
		if (t > 0 && !IsStartMoving)
		{
			IsStartMoving = true;
			ScaleIn();
		}

		transform.position = Spline.GetPoint(t);
	}

	public void Fade()
	{
		SetState(DroneState.Fade);
		StartCoroutine(FadeColor(Params.FadeTime));
	}

	public void ShowHint()
	{
		SetState(DroneState.Hint);
		StartCoroutine(FadeColor(ColorChangeTime, 0, 1));
	}

	public void HideHint()
	{
		SetState(DroneState.Idle);
		StartCoroutine(FadeColor(ColorChangeTime, 1, 0));
	}

	public void Return()
	{
		SetState(DroneState.Return);
		// Restarts the spline at the current position and appends End curves back to InitPosition;
		// Update then advances t each frame.
		Spline.Reset(transform.position, true);
		Spline.AddCurves(InitPosition, Spline.GenCurvesData(transform.position, InitPosition, false), RandomSpline.CurvesType.End);
	}

	public void Explode()
	{
		SetState(DroneState.Explode);
		// Deactivating the GameObject also stops any running Scale or FadeColor coroutines.
		gameObject.SetActive(false);
	}

	private void ScaleIn()
	{
		StartCoroutine(Scale(InitScale, Vector3.one, ScaleChangeTime));
	}

	public void ScaleOut(float time)
	{
		StartCoroutine(Scale(Vector3.one, InitScale, time));
	}

	private IEnumerator Scale(Vector3 from, Vector3 to, float time)
	{
		float elapsed = 0;

		while (elapsed < time)
		{
			// Time is not counted while the component is disabled, so the scale resumes where it
			// paused.
			while (!enabled)
				yield return null;

			elapsed += Time.deltaTime;
			// The clamp makes the last step land exactly on 'to' even when elapsed overshoots
			// time.
			transform.localScale = Vector3.Lerp(from, to, Mathf.Clamp01(elapsed / time));
			yield return WaitEndFrame;
		}
	}

	/// <summary>
	/// The defaults fade from 1 to 0; ShowHint runs 0 to 1 and HideHint runs 1 to 0. With time 0
	/// the loop never runs and the intensity stays as it was.
	/// </summary>
	private IEnumerator FadeColor(float time, float from = 1, float to = 0)
	{
		float elapsed = 0;

		while (elapsed < time)
		{
			elapsed += Time.deltaTime;
			SetMaterialColorIntensity(Mathf.Lerp(from, to, Mathf.Clamp01(elapsed / time)));
			yield return WaitEndFrame;
		}
	}
	
	public void OnCursorOver()
	{
		if (_highlightable)
		{
			highlightCircle.Show();
		}
	}

	public void OnCursorOut()
	{
		highlightCircle.Hide(false);	
	}

	public void OnCursorClick()
	{
		// The circle is hidden before Click is raised, so handlers start from a hidden highlight.
		highlightCircle.Hide(true);

		if (Click != null)
		{
			Click(this, EventArgs.Empty);
		}
	}

	public CursorState GetCursorState()
	{
		return _highlightable ? CursorState.Active : CursorState.Default;
	}

	private void SetMaterialColorIntensity(float value)
	{
		Params.Material.SetFloat("_Color_Change", value);
	}

	public struct DroneParams
	{
		public Material Material;
		public float ReturnTime;
		public float FadeTime;
		public DroneWeapon Weapon;
	}

    private enum DroneState
    {
        Idle,
        Spawn,
        Fade,
        Hint,
        Return,
        Explode
    }
}
}
