/*
 * Extends the popup animation so the weapon buttons fade and shrink as it runs, starting from the
 * scale they had at init. The buttons are switched on when a hide starts and off once a show
 * finishes.
 */
using UnityEngine;
using Galtenor.Animations;

namespace Galtenor.Metagames.Spaceship
{
	public class ExitPopupAnimator : PopupAnimator
	{
		const float c_MinScale = 0.05f;
		const float c_OneMinusMinScale = 1 - c_MinScale;
		
		[Header("Exit Popup Animator")]
		public Transform	weaponBtns;
		public CanvasGroup	weaponBtnsGroup;
		
		Vector3	btnsInitialScale;
		
		protected override void OnInit()
		{
			base.OnInit();
			
			btnsInitialScale = weaponBtns.localScale;
		}
		
		protected override void OnEnter()
		{
			base.OnEnter();
			
			switch (dir)
			{
			case Direction.Hide:
				weaponBtns.gameObject.SetActive(true);
				break;
			}
		}
		
		protected override void OnExit()
		{
			base.OnExit();
			
			switch (dir)
			{
			case Direction.Show:
				weaponBtns.gameObject.SetActive(false);
				break;
			}
		}
			
		protected override void Animate(float progress, float scaleProgress)
		{
			base.Animate(progress, scaleProgress);
			
			
			weaponBtnsGroup.alpha	= 1 - progress;
			// At scaleProgress 0.5 the buttons are half their initial scale, and at 1 they are
			// shrunk to nothing.
			weaponBtns.localScale	= (1 - scaleProgress) * btnsInitialScale;
		}
	}
}
