/*
 * Drives a badge popup on SimpleAnimator's timing. Show fades the popup in; Hide fades it out and
 * deactivates it. Pulse loops forever, scaling up to scaleMax and back. The type field picks which
 * property OnUpdate changes and in which direction.
 */
using UnityEngine;

namespace Galtenor.Animations
{
	public class BadgeAnimator : SimpleAnimator
	{
		private enum AnimationType
		{
			Show,
			Hide,
			ScaleIn,
			ScaleOut
		}

		[Header("Badge Animator")]
		public Transform popup;
		public CanvasGroup popupGroup;

		public float scaleMax = 1.2f;

		AnimationType type;

		public void Show( System.Action onComplete = null )
		{
			type = AnimationType.Show;
			popup.gameObject.SetActive( true );
			Play( onComplete );
		}

		public void Hide( System.Action onComplete = null )
		{
			type = AnimationType.Hide;
			Play( onComplete );
		}

		public void Pulse()
		{
			type = AnimationType.ScaleIn;
			// Pulse and ScaleInComplete pass each other as completion callbacks, so the pulse
			// repeats until Terminate or another Play replaces the callback.
			Play( ScaleInComplete );
		}

		void ScaleInComplete()
		{
			type = AnimationType.ScaleOut;
			Play( Pulse );
		}

		override protected void OnUpdate( float progress )
		{
			base.OnUpdate( progress );

			switch (type)
			{
			case AnimationType.Show:
			case AnimationType.ScaleIn:
				Animate( progress );
				break;
			case AnimationType.Hide:
			case AnimationType.ScaleOut:
				Animate( 1 - progress );
				break;
			}
		}

		override protected void OnExit()
		{
			base.OnExit();

			switch (type)
			{
			case AnimationType.Hide:
				// Resets the scale so a pulse that was cut short does not leave the next Show
				// enlarged.
				popup.localScale = Vector3.one;
				popup.gameObject.SetActive( false );
				break;
			}
		}

		void Animate( float progress )
		{
			switch (type)
			{
			case AnimationType.Show:
			case AnimationType.Hide:
				popupGroup.alpha = progress;
				break;
			case AnimationType.ScaleIn:
			case AnimationType.ScaleOut:
				popup.localScale = Vector3.Lerp( Vector3.one, Vector3.one * scaleMax, progress );
				break;
			}
		}
	}
}
