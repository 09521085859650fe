using UnityEngine;

namespace Galtenor {
	public static class MathExtensions {
		/// <summary>
		/// A random number from range.x to range.y.
		/// </summary>
		public static float RandomRange(this Vector2 range) {
			return Random.Range(range.x, range.y);
		}

		/// <summary>
		/// A random number from value - scatter to value + scatter.
		/// </summary>
		public static float RandomScattered(float value, float scatter) {
			return value + Random.Range(-scatter, scatter);
		}

		/// <summary>
		/// Quadratic spline from a to c with b as its control point.
		/// </summary>
		public static Vector3 BiSpline(Vector3 a, Vector3 b, Vector3 c, float t) {
			return Bezier.GetPoint(a, b, c, t);
		}

		/// <summary>
		/// The point at t of the way from a to b, moved in a random direction by up to scatter times the distance.
		/// </summary>
		public static Vector3 RandomPointBetween(Vector3 a, Vector3 b, float t, float scatter) {
			return Vector3.Lerp(a, b, t) + Random.onUnitSphere * (Random.value * scatter * Vector3.Distance(a, b));
		}
	}
}
