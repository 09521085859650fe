/*
 * On every frame it casts a ray from the main camera through the mouse, up to 1000 units and only
 * against the chosen layers. It stores the hit transform as Over, and the hit point's offset from
 * the collider's bounds centre; that offset keeps its last value when nothing is hit.
 */
using UnityEngine;

namespace Galtenor.Tools
{
	public class ObjectSelector : MonoBehaviour
	{
		public LayerMask selectableLayers = 1;

		Transform selected;
		Transform over;
		Vector3 overHitVector;

		void Update()
		{
			Transform hoverObject;

			Ray hoverRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hoverHit;

			if(Physics.Raycast(hoverRay, out hoverHit, 1000f, selectableLayers.value)) {
				hoverObject = hoverHit.transform;
				overHitVector = hoverHit.point - hoverHit.collider.bounds.center;
			}
			else {
				hoverObject = null;
			}

			over = hoverObject;

			// Selected holds the hovered transform only on the frame the left button is released;
			// on every other frame it is null.
			if (Input.GetMouseButtonUp (0)) {
				selected = hoverObject;
			} else {
				selected = null;
			}
		}
		
		public Transform Selected {
			get { return selected; }
		}

		public Transform Over {
			get { return over; }
		}

		public Vector3 OverHitVector {
			get { return overHitVector; }
		}
	}
}
