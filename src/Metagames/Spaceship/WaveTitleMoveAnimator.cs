/*
 * Flies the wave title out of the wormhole. The title starts at the wormhole's position at one
 * tenth scale, then grows and moves to the scale and world position it had at init. It stays
 * hidden until OnEnter.
 */
using Galtenor.Animations;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
	public class WaveTitleMoveAnimator : SimpleAnimator
	{
		[Header("WaveTitleAnimator")]
		public Transform WaveTitle;
		public Transform Wormhole;
		Vector3 InitScale;
		Vector3 InitPosition;
		Vector3 Position;
		Vector3 Scale;
		
		
		protected override void OnInit()
		{
			WaveTitle.gameObject.SetActive(false);
			InitScale = WaveTitle.localScale;
			InitPosition = WaveTitle.position;
		}
		
		protected override void OnEnter()
		{
			WaveTitle.gameObject.SetActive(true);
			Scale = Vector3.one * 0.1f;
			// Read once per play, so the start point does not follow the wormhole if it moves
			// during the animation.
			Position = Wormhole.position;
		}

		protected override void OnUpdate (float progress)
		{
			WaveTitle.localScale = Vector3.Lerp(Scale,InitScale,progress);
			WaveTitle.position = Vector3.Lerp(Position,InitPosition,progress);
		}
	}
}
