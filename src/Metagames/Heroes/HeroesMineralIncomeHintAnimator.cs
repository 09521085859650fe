/*
 * Shows a mineral income number that flies and fades. Text and an optional renderer fade together:
 * the text through its colour alpha, the renderer through an _Alpha shader value set in a property
 * block. Fire sets the text, centres the container, and can face the hint away from the main
 * camera before launching.
 */
using Galtenor.Tools.Animations;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesMineralIncomeHintAnimator : FlyingObjectAnimator
	{
		[Header("Mineral Income Hint Animator")]
		public TextMesh textMesh;
		public new Renderer renderer;
		public Transform container;

		private MaterialPropertyBlock mpb;

		private int idAlpha;

		public float offsetPerChar = 0.5f;
		public AnimationCurve curveAlpha = AnimationCurve.Linear(0, 1, 1, 0);

		/// <summary>
		/// The property ID and block are made once per instance, with alpha starting at 1 so the
		/// renderer is fully visible before the first Animate call.
		/// </summary>
		protected override void OnAwake()
		{
			base.OnAwake();
			idAlpha = Shader.PropertyToID("_Alpha");
			mpb = new MaterialPropertyBlock();
			mpb.SetFloat(idAlpha, 1);
		}

		public void Fire(Vector3 sourcePosition, int value, bool lookAtTheCamera = false)
		{
			var text = value.ToString();

			if (textMesh != null)
			{
				textMesh.text = text;
				// Move to the left, so that it looks centered
				var pos = container.localPosition;
				// The whole container moves, not only the text. For example, "123" with
				// offsetPerChar 0.5 gives x = -1.0.
				pos.x = -offsetPerChar * (text.Length - 1);
				container.localPosition = pos;
			}

			if (lookAtTheCamera)
			{
				var cameraPosition = Camera.main.transform.position;
				var towardsCamera = sourcePosition - cameraPosition;
				towardsCamera.y = 0f;
				transform.forward = towardsCamera;
			}

			Fire(sourcePosition);
		}

		protected override void Animate(float progress)
		{
			// The base animation runs first, then alpha is applied from curveAlpha at the same
			// progress.
			base.Animate(progress);

			// Flying
			var force = curveAlpha.Evaluate(progress);

			if (textMesh != null)
			{
				var color = textMesh.color;
				color.a = force;
				textMesh.color = color;
			}

			if (renderer != null)
			{
				mpb.SetFloat(idAlpha, force);
				// A property block changes alpha for this renderer without editing the shared
				// material.
				renderer.SetPropertyBlock(mpb);
			}
		}
	}
}
