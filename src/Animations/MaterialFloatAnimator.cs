/*
 * Animates one float shader property on every target renderer, lerping from valueSource to
 * valueTarget as SimpleAnimator's progress goes from 0 to 1.
 */
using System;
using UnityEngine;

namespace Galtenor.Animations
{
	public class MaterialFloatAnimator : SimpleAnimator
	{
		[Header("MaterialFloatAnimator")]
		public Renderer[] targetRenderers;
		public string materialPropertyName;
		public float valueSource = 0f;
		public float valueTarget = 1f;
		[NonSerialized, HideInInspector]
		public Material material;
		private int propId;

		public void SetRenderersEnabled(bool enabled)
		{
			foreach (var renderer in targetRenderers)
			{
				renderer.enabled = enabled;
			}
		}

		protected override void OnInit()
		{
			// The property name is turned into an ID once, in OnInit, which SimpleAnimator runs
			// before the first play.
			propId = Shader.PropertyToID(materialPropertyName);
		}

		protected override void OnUpdate(float progress)
		{
			var value = Mathf.Lerp(valueSource, valueTarget, progress);
			foreach (var renderer in targetRenderers)
			{
				// Reading renderer.material gives each renderer its own material instance, so the
				// change does not touch the shared asset.
				renderer.material.SetFloat(propId, value);
			}
		}
	}
}
