/*
 * Fades the wave title's text from opaque to transparent. On exit it hides the title and restores
 * full opacity for its next showing.
 */
using Galtenor.Animations;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
	public class WaveTitleFadeAnimator : SimpleAnimator
	{
		[Header("WaveTitleAnimator")]
		public Transform WaveTitle;
		public CanvasGroup TitleText;
		
		protected override void OnUpdate (float progress)
		{
			TitleText.alpha = Mathf.Lerp (1,0,progress);
		}

		protected override void OnExit ()
		{
			WaveTitle.gameObject.SetActive (false);
			TitleText.alpha = 1;
		}
	}
}
