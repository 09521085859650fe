/*
 * A base timer for simple component animations. Play resets the timer and enables the component.
 * Update then adds frame time and passes a 0–1 progress to OnUpdate, reshaped by progressCurve
 * when useProgressCurve is set. A run ends with OnUpdate(1), OnExit and the stored callback.
 * Subclasses override OnInit, OnEnter, OnUpdate and OnExit. The component stays enabled only while
 * playing, so Update does not run at other times.
 */
using UnityEngine;

namespace Galtenor.Animations
{
	public class SimpleAnimator : MonoBehaviour
	{
		[Header("SimpleAnimator")]
		public float duration = 1;
		public bool useProgressCurve = false;
		public AnimationCurve progressCurve = AnimationCurve.EaseInOut( 0, 0, 1, 1 );

		private System.Action onStopped;

		private bool isInitialised;

		public bool IsPlaying { get; private set; }

		public float Timer { get; private set; }
		public float Duration { get { return duration; } }
		/// <summary>
		/// This is the raw timer ratio; progressCurve is not applied to it.
		/// </summary>
		public float Progress { get { return Timer / Duration; } }

		private void Update()
		{
			if (!IsPlaying)
			{
				enabled = false;
				return;
			}

			Timer += Time.deltaTime;

			if (Timer < duration)
			{
				var progress = Timer / duration;
				if (useProgressCurve)
				{
					progress = progressCurve.Evaluate( progress );
				}
				OnUpdate( progress );
			}
			else
			{
				// Clamping sends exactly 1, without the curve, on the last frame however far the
				// timer overshot.
				Timer = duration;
				OnUpdate( 1 );
				Stop();
			}
		}

		public void Play( System.Action onStopped = null )
		{
			// Play can be called before Unity's Start, so initialisation is forced here to make
			// OnInit run first.
			if (!isInitialised)
				Start();
			this.onStopped = onStopped;
			OnEnter();
			enabled = true;
			IsPlaying = true;
			Timer = 0;
			// OnUpdate(0) applies the starting state at once instead of waiting a frame.
			OnUpdate( 0 );
		}

		public void Stop()
		{
			OnExit();
			enabled = false;
			IsPlaying = false;
			Timer = 0;
			if (onStopped != null)
			{
				// The callback is cleared before it is invoked, so a callback that calls Play
				// again keeps its new callback.
				var onStop = onStopped;
				onStopped = null;
				onStop();
			}
		}

		public void Terminate()
		{
			// Stops without invoking the completion callback.
			onStopped = null;
			Stop();
		}

		/// <summary>
		/// Only Update is halted; IsPlaying stays true and the timer keeps its value.
		/// </summary>
		virtual public void Pause()
		{
			enabled = false;
		}
		
		virtual public void Resume()
		{
			enabled = true;
		}

		virtual protected void OnInit()
		{
		}

		virtual protected void OnEnter()
		{
		}

		virtual protected void OnUpdate( float progress )
		{
		}

		virtual protected void OnExit()
		{
		}

		void Start()
		{
			if (isInitialised)
				return;

			enabled = false;
			IsPlaying = false;
			Timer = 0;
			OnInit();
			isInitialised = true;
		}
	}
}
