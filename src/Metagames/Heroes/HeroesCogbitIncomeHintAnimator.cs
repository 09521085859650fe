/*
 * Shows a floating number with an icon that fades out as it flies from a source point. Fire sets
 * the value and can turn the hint to face away from the main camera before launching the base
 * flight. Animate then sets the text and icon alpha from curveAlpha at each progress step.
 */
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	using Spaceship;

	public class HeroesCogbitIncomeHintAnimator : IconHintAnimator
	{
		/// <summary>
		/// The default runs from alpha 1 at progress 0 to alpha 0 at progress 1, so the hint fades
		/// out over its flight.
		/// </summary>
		public AnimationCurve curveAlpha = AnimationCurve.Linear(0, 1, 1, 0);

		public void Fire(Vector3 sourcePosition, int value, bool lookAtTheCamera = false)
		{
			SetValue(value);

			if (lookAtTheCamera)
			{
				var cameraPosition = Camera.main.transform.position;
				var towardsCamera = sourcePosition - cameraPosition;
				// Zeroing the vertical part turns the hint only around the vertical axis, so it
				// stays upright however high the camera is.
				towardsCamera.y = 0f;
				transform.forward = towardsCamera;
			}

			Fire(sourcePosition);
		}

		protected override void Animate(float progress)
		{
			// Flying
			var force = curveAlpha.Evaluate(progress);

			// The text mesh is optional here, but the icon is used without a null check.
			if (textMesh != null)
			{
				var color = textMesh.color;
				color.a = force;
				textMesh.color = color;
			}

			var iconColor = icon.color;
			iconColor.a = force;
			icon.color = iconColor;
		}
	}
}
