/*
 * Shakes the object's local position around the spot it held when Play was called, then puts it
 * back there. Play picks a first target at radius on a sphere or circle, scales it per axis and
 * enables the component. Update then moves the object from one point to the next, with each leg
 * lasting duration divided by numShakes. Each new target points roughly back the way the last leg
 * came, nudged randomly. The final leg returns to the original position, after which the component
 * disables itself.
 */
using UnityEngine;

namespace Galtenor.Tools.Animations
{
	/// <summary>
	/// Shakes the animated object.
	/// </summary>
	public class ShakeAnimator : MonoBehaviour
	{
		// Public

		public enum CoordsSet
		{
			XYZ,
			XY,
			XZ,
			YZ
		}
		public CoordsSet coordsSet;
		public float radius = 1f;
		public float duration = 0.5f;
		public int numShakes = 10;
		/// <summary>
		/// Factor of how much next shake should be different from previous one.
		/// </summary>
		public float shakeOffsetFactor = 0.25f;
		public Vector3 coordsScale = Vector3.one;
		public bool playOnStart;

		// Private

		private Transform myTransform;
		private Vector3 origPosition, sourcePosition, destPosition;
		private float timer, oneShakeDuration;
		private int shakesCount;

		void Awake()
		{
			myTransform = transform;
		}

		void Start()
		{
			// While disabled, Update does not run; Play enables the component again.
			if (playOnStart)
				Play();
			else
				enabled = false;
		}

		public void Play()
		{
			origPosition = myTransform.localPosition;
			sourcePosition = origPosition;
			var offset = RandomPointOnSphere(radius);
			offset.Scale(coordsScale);
			destPosition = origPosition + offset;
			timer = 0;
			// For example, a duration of 0.5 with 10 shakes gives 0.05 seconds per leg.
			oneShakeDuration = duration / numShakes;
			shakesCount = 0;
			enabled = true;
		}

		void Update()
		{
			timer += Time.deltaTime;
			float nt = timer / oneShakeDuration;
			if (nt <= 1)
			{
				myTransform.localPosition = Vector3.Lerp(sourcePosition, destPosition, nt);
			}
			else
			{
				// A long frame can span several legs, so the loop uses up each whole leg and the
				// shake keeps pace with elapsed time.
				while (timer >= oneShakeDuration)
				{
					timer -= oneShakeDuration;
					shakesCount++;
					if (shakesCount == numShakes)
					{
						myTransform.localPosition = origPosition;
						enabled = false;
						return;
					}
					else if (shakesCount == numShakes - 1)
					{
						// One leg before the end, the last target becomes the start and the path
						// heads back to the original position.
						sourcePosition = destPosition;
						destPosition = origPosition;
					}
					else
					{
						// Saved first, because GenerateNewDestPosition reads the current source
						// and destination to find the direction back.
						var dest = destPosition;
						GenerateNewDestPosition();
						sourcePosition = dest;
					}
				}
				myTransform.localPosition = Vector3.Lerp(sourcePosition, destPosition, timer / oneShakeDuration);
			}
		}

		/// <summary>
		/// Returns a random point on a unit circle.
		/// </summary>
		private static Vector2 RandomPointOnCircle()
		{
			var a = Random.Range(0, 2 * Mathf.PI);
			return new Vector2(-Mathf.Cos(a), Mathf.Sin(a));
		}

		/// <summary>
		/// Returns a random point on the sphere, according to coordsSet.
		/// </summary>
		private Vector3 RandomPointOnSphere(float radius)
		{
			Vector2 v2;
			Vector3 v3;
			switch (coordsSet)
			{
				case CoordsSet.XY:
					// A Vector2 converts to a Vector3 with a z of zero, so this case stays in the
					// XY plane.
					v3 = RandomPointOnCircle() * radius;
					break;
				case CoordsSet.XZ:
					v2 = RandomPointOnCircle() * radius;
					v3 = new Vector3(v2.x, 0, v2.y);
					break;
				case CoordsSet.YZ:
					v2 = RandomPointOnCircle() * radius;
					v3 = new Vector3(0, v2.x, v2.y);
					break;
				default:
					v3 = Random.onUnitSphere * radius;
					break;
			}
			return v3;
		}

		/// <summary>
		/// Generates new destination position.
		/// </summary>
		private void GenerateNewDestPosition()
		{
			// Pointing from the reached target back toward the previous start makes successive
			// targets fall roughly opposite each other.
			var direction = (sourcePosition - destPosition).normalized;
			lastReflected = direction * radius;
			var offset = RandomPointOnSphere(shakeOffsetFactor * radius);
			var offsetDirection = direction + offset;
			offsetDirection.Normalize();
			offsetDirection.Scale(coordsScale);
			destPosition = origPosition + offsetDirection * radius;
		}

		// For debugging purposes

		private Vector3 lastReflected;

		void OnValidate()
		{
			// Three legs is the least: one outward, one from GenerateNewDestPosition, and one back
			// home.
			if (numShakes < 3)
				numShakes = 3;
		}

		void OnDrawGizmosSelected()
		{
			if (enabled && Application.isPlaying)
			{
				var parent = myTransform.parent;
				var parentPos = parent == null ? Vector3.zero : parent.TransformPoint(Vector3.zero);
				Gizmos.color = Color.white;
				Gizmos.DrawRay(parentPos + origPosition, lastReflected);
				Gizmos.color = Color.green;
				Gizmos.DrawWireSphere(parentPos + origPosition, radius);
				Gizmos.color = Color.yellow;
				Gizmos.DrawWireSphere(parentPos + destPosition, radius * shakeOffsetFactor);
				Gizmos.color = Color.white;
				Gizmos.DrawWireSphere(parentPos + destPosition, radius * shakeOffsetFactor * 0.1f);
			}
		}
	}
}
