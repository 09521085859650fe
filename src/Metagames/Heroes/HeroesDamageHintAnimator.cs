/*
 * Shows a floating damage number that fades out while flying. The value is turned into text and
 * shifted left to look centred. It can also be turned to face away from the main camera before the
 * base flight starts. Animate sets only the text alpha from curveAlpha.
 */
using Galtenor.Tools.Animations;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	using Spaceship;

	public class HeroesDamageHintAnimator : HintAnimator
	{
		public float offsetPerChar = 0.5f;
		public AnimationCurve curveAlpha = AnimationCurve.Linear(0, 1, 1, 0);

		public void Fire(Vector3 sourcePosition, int value, bool lookAtTheCamera = false)
		{
			SetValue(value);

			if (lookAtTheCamera)
			{
				var cameraPosition = Camera.main.transform.position;
				var towardsCamera = sourcePosition - cameraPosition;
				towardsCamera.y = 0f;
				transform.forward = towardsCamera;
			}

			Fire(sourcePosition);
		}

		/// <summary>
		/// Integer values go through the string overload, so centring happens for both.
		/// </summary>
		public override void SetValue(int value)
		{
			SetValue(value.ToString());
		}

		public override void SetValue(string value)
		{
			base.SetValue(value);

			// Move to the left, so that it looks centered
			var pos = textMesh.transform.localPosition;
			// Each extra character shifts the text left by offsetPerChar. For example, "42" with
			// 0.5 gives x = -0.5, and a single digit stays at 0.
			pos.x = -offsetPerChar * (value.Length - 1);
			textMesh.transform.localPosition = pos;
		}

		protected override void Animate(float progress)
		{
			// Flying
			var force = curveAlpha.Evaluate(progress);
			var color = textMesh.color;
			color.a = force;
			textMesh.color = color;
		}
	}
}
