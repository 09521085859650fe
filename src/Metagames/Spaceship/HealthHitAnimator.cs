/*
 * Animates a health bar and its number as fractions of a starting value. Reset fixes that value
 * and the fill. AnimateToValue plays from the last drawn fill to hp/initialValue. While it plays,
 * the text changes only when the value crosses into another multiple of amountUpdateStep, and
 * OnExit writes the exact final amount.
 */
using Galtenor.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Spaceship
{
	public class HealthHitAnimator : SimpleAnimator
	{
		[Header("HealthHitAnimator")]
		public Image	barImage;
		public int		amountUpdateStep	= 10;
		public Text		amountText;
		
		int 	initialValue;
		float	sourceProg	= 1;
		float	targetProg	= 1;
		float	lastProg	= 1;
		
		int 	lastValueDiv;
		int		lastAmount;
		
		public void Reset(int initialValue, float prog = 1)
		{
			this.initialValue	= initialValue;
			this.lastAmount		= initialValue;
			// The +1 keeps this from matching the bucket reached at full fill, so the OnUpdate
			// below rewrites the text. For example, initialValue 95 and step 10 give 10 here, and
			// at fill 1 the bucket is 9, so the text shows "90".
			this.lastValueDiv	= initialValue / amountUpdateStep + 1;
			
			this.sourceProg = prog;
			this.targetProg = prog;
			this.lastProg	= prog;
			
			OnUpdate(prog);
		}
		
		public void AnimateToValue(int hpAmount)
		{
			sourceProg		= lastProg;
			targetProg		= hpAmount / (float)initialValue;
			lastAmount		= hpAmount;
			Play();
		}

		protected override void OnExit()
		{
			//no matter what progress, at the end the value is the same
			amountText.text	= lastAmount.ToString();
		}

		protected override void OnUpdate(float progress)
		{
			lastProg	= Mathf.Lerp(sourceProg, targetProg, progress);
			barImage.SetFillAmount(lastProg);
		
			//количество так же может меняться в реальном времени
			int hpAmount		= Mathf.RoundToInt(initialValue * lastProg);
			int hpAmountDiv		= hpAmount / amountUpdateStep;
			if (hpAmountDiv != lastValueDiv)
			{
				amountText.text	= (hpAmountDiv * amountUpdateStep).ToString();
				lastValueDiv	= hpAmountDiv;
			}
		}
	}
}
