using UnityEngine;

namespace Galtenor.Extensions {
	public static class GizmosExtensions {
		/// <summary>
		/// A wire circle around center in the XZ plane, as 32 lines.
		/// </summary>
		public static void DrawWiredCircleXZ(Vector3 center, float radius) {
			const int segments = 32;
			Vector3 prev = center + new Vector3(radius, 0f, 0f);
			for (int i = 1; i <= segments; i++) {
				float angle = i * 2f * Mathf.PI / segments;
				Vector3 next = center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
				Gizmos.DrawLine(prev, next);
				prev = next;
			}
		}
	}
}
