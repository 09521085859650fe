/*
 * Flying text hint that measures itself from the text renderer's world bounds, displays a number
 * or string, and fades the text out as animation progress rises.
 */
using Galtenor.Tools.Animations;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
	public class HintAnimator : FlyingObjectAnimator {
		[Header("Hint Animator")]
		public TextMesh textMesh;
		
		public override Vector3 GetSize() {
			return textMesh.GetComponent<Renderer>().bounds.size;
		}
		
		public virtual void SetValue(int value) {
			string hintString = value.ToString();
			if ( textMesh != null ) {
				textMesh.text = hintString;
			}
		}
		
		public virtual void SetValue(string value) {
			if ( textMesh != null ) {
				textMesh.text = value;
			}
		}
		
		protected override void Animate(float progress) {
			base.Animate(progress);
			
			if ( textMesh != null ) {
				Color textColor = textMesh.color;
				// Progress 0 leaves the text opaque, 0.5 makes it half transparent and 1 makes it
				// invisible.
				textColor.a = 1 - progress;
				textMesh.color = textColor;
			}
		}
	}
}
