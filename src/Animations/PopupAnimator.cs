/*
 * Animates a popup between hidden and shown. It moves the popup toward popupDest, scales it up
 * from 5% of its initial scale and fades it in, while fading the listed canvas groups the opposite
 * way. Show, Hide and ShowWaitHide set the direction and start the base animator. OnExit then
 * deactivates the popup after a hide, or the other groups after a show. ShowWaitHide splits one
 * run into show, wait and hide phases sized by showHideWaitPart. Subclasses can add effects
 * through the two-argument Animate hook.
 */
using UnityEngine;

namespace Galtenor.Animations
{
	public class PopupAnimator : SimpleAnimator
	{
		/// <summary>
		/// The smallest scale factor, so the popup never collapses to zero scale.
		/// </summary>
		const float c_MinScale = 0.05f;
		const float c_OneMinusMinScale = 1 - c_MinScale;

		protected enum Direction
		{
			Show,
			Hide,
			ShowWaitHide
		}

		private enum SWHState
		{
			Show,
			Wait,
			Hide
		}

		[Header("Popup Animator")]
		public Transform popup;
		public CanvasGroup popupGroup;
		public Transform popupDest;

		[Header("Canvas Groups to Hide")]
		public CanvasGroup[] groupsToHide;

		private Vector3 popupInitialPosition;
		private Vector3 popupDestPosition;
		private Vector3 popupInitialScale;

		private SWHState swhState;
		private float endShow;
		private float endWait;
		private float factorShowHide;

		[Header("Show, Wait, Hide")]
		[Range(0, 0.9f), Tooltip("Part of duration for waiting before hide")]
		public float showHideWaitPart = 0.4f;

		protected Direction dir = Direction.Hide;

		public bool IsShown
		{
			get
			{
				return dir == Direction.Show;
			}
		}

		override protected void OnInit()
		{
			base.OnInit();

			// Positions and scale are captured once, at first play; later moves of the popup or
			// its destination are not picked up.
			popupInitialPosition = popup.position;
			popupInitialScale = popup.localScale;
			// With no destination, the popup only scales and fades in place.
			popupDestPosition = popupDest == null ? popupInitialPosition : popupDest.position;
		}

		/// <summary>
		/// In the ShowWaitHide direction, Switch does nothing.
		/// </summary>
		public void Switch()
		{
			switch (dir)
			{
			case Direction.Show:
				Hide();
				break;
			case Direction.Hide:
				Show();
				break;
			}
		}

		virtual public void ShowWaitHide( System.Action onComplete = null )
		{
			dir = Direction.ShowWaitHide;
			swhState = SWHState.Show;

			// For showHideWaitPart 0.4: endShow is 0.3, endWait 0.7, and the factor about 3.333.
			// The popup shows from 0 to 0.3, waits until 0.7, then hides by 1.0.
			endShow = 0.5f * (1 - showHideWaitPart);
			endWait = endShow + showHideWaitPart;
			factorShowHide = 1f / endShow;

			popup.gameObject.SetActive( true );
			Play( onComplete );
		}

		virtual public void Show( System.Action onComplete = null )
		{
			dir = Direction.Show;
			popup.gameObject.SetActive( true );
			Play( onComplete );
		}

		virtual public void Hide( System.Action onComplete = null )
		{
			dir = Direction.Hide;

			// The groups are reactivated before the hide starts so their fade back in is visible.
			if (groupsToHide != null)
			{
				foreach (var group in groupsToHide)
				{
					group.gameObject.SetActive( true );
				}
			}
			Play( onComplete );
		}

		override protected void OnUpdate( float progress )
		{
			base.OnUpdate( progress );

			switch (dir)
			{
			case Direction.Show:
				Animate( progress );
				break;
			case Direction.Hide:
				Animate( 1 - progress );
				break;
			case Direction.ShowWaitHide:
				UpdateShowWaitHide( progress );
				break;
			}
		}

		private void UpdateShowWaitHide( float progress )
		{
			switch (swhState)
			{
			case SWHState.Show:
				Animate( progress * factorShowHide );
				if (progress >= endShow)
					swhState = SWHState.Wait;
				break;
			case SWHState.Wait:
				if (progress >= endWait)
					swhState = SWHState.Hide;
				break;
			case SWHState.Hide:
				// This gives 1 at endWait and 1 - 0.3*3.333 = 0 at progress 1, when
				// showHideWaitPart is 0.4.
				Animate( 1 - ( progress - endWait ) * factorShowHide );
				break;
			}
		}

		override protected void OnExit()
		{
			base.OnExit();

			switch (dir)
			{
			case Direction.Show:
				if (groupsToHide != null)
				{
					foreach (var group in groupsToHide)
					{
						group.gameObject.SetActive( false );
					}
				}
				break;
			case Direction.Hide:
			case Direction.ShowWaitHide:
				popup.gameObject.SetActive( false );
				break;
			}
		}

		/// <summary>
		/// An empty hook for subclasses. It receives the fade progress and the scale factor applied
		/// to the initial scale.
		/// </summary>
		virtual protected void Animate( float progress, float scaleProgress )
		{
		}

		private void Animate( float progress )
		{
			if (groupsToHide != null)
			{
				foreach (var group in groupsToHide)
				{
					group.alpha = 1 - progress;
				}
			}
			popupGroup.alpha = progress;
			popup.position = Vector3.Lerp( popupInitialPosition, popupDestPosition, progress );
			// At progress 0.5 the scale factor is 0.05 + 0.95*0.5 = 0.525.
			var scaleProgress = c_MinScale + c_OneMinusMinScale * progress;
			popup.localScale = scaleProgress * popupInitialScale;
			Animate( progress, scaleProgress );
		}

		/// <summary>
		/// Parameterless wrappers, usable where a callback without arguments is required.
		/// </summary>
		public void PopupAnimateShow()
		{
			Show();
		}

		public void PopupAnimateHide()
		{
			Hide();
		}

		public void PopupAnimateShowWaitHide()
		{
			ShowWaitHide();
		}
	}
}
