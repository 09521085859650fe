/*
 * Plays its SimpleAnimators one after another, starting each from the previous one's completion
 * callback. The completion action runs after the last one finishes, or whenever Stop is called.
 */
using UnityEngine;

namespace Galtenor.Animations
{
	public class SimpleSequence : MonoBehaviour
	{
		public SimpleAnimator[] Animations;
		private int CurrentIndex;

		private System.Action OnComplete;
		private bool IsStopping;

		public void Play( System.Action onComplete = null )
		{
			CurrentIndex = 0;
			OnComplete = onComplete;
			PlayNext();
		}

		void PlayNext()
		{
			PlayAnimation( Animations[CurrentIndex] );
		}

		virtual protected void PlayAnimation( SimpleAnimator animation )
		{
			animation.Play( OnAnimationComplete );
		}

		protected void OnAnimationComplete()
		{
			// Stopping running animators fires their callbacks; this flag keeps those callbacks
			// from advancing the index.
			if (IsStopping)
				return;

			CurrentIndex++;
			if (CurrentIndex >= Animations.Length)
			{
				Stop();
			}
			else
			{
				PlayNext();
			}
		}

		public void Stop()
		{
			IsStopping = true;
			foreach (var anim in Animations)
			{
				if (anim.IsPlaying)
				{
					anim.Stop();
				}
			}
			IsStopping = false;

			// OnComplete runs on every Stop, whether the sequence finished or was stopped early.
			if (OnComplete != null)
				OnComplete();
		}

		public void Pause()
		{
			// Pause and Resume act only on the current animator.
			if (!IsPlaying)
				return;

			Animations[CurrentIndex].Pause();
		}

		public void Resume()
		{
			if (!IsPlaying)
				return;

			Animations[CurrentIndex].Resume();
		}

		public bool IsPlaying
		{
			get
			{
				foreach (var anim in Animations)
				{
					if (anim.IsPlaying)
						return true;
				}
				return false;
			}
		}
	}
}
