/*
 * Adds an icon to the text hint. The reported size covers both text and icon, longer strings shift
 * the container left, and the icon fades together with the text.
 */
using Galtenor.Tools.Animations;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
	public class IconHintAnimator : HintAnimator {
		[Header("Icon Hint Animator")]
		public Transform container;
		
		public SpriteRenderer icon;
		
		public float offsetPerChar = 0.5f;
		public int lengthNoOffset = 2;
		
		public override Vector3 GetSize() {
			Vector3 textSize = base.GetSize();
			Vector3 iconSize = icon.bounds.size;
			
			// The text's local x offset from the icon counts toward the total width.
			float width = textSize.x + iconSize.x + textMesh.transform.localPosition.x;
			float height = Mathf.Max(textSize.y, iconSize.y);
			
			return new Vector3(width, height, 0);
		}
		
		public override void SetValue(int value) {
			SetValue(value.ToString());
		}
		
		public override void SetValue(string value) {
			base.SetValue(value);
			
			Vector3 containerPos = container.localPosition;
			// With the defaults, a 3-character value moves the container to -0.5, 2 characters
			// leave it at 0, and 1 character moves it to +0.5.
			containerPos.x = -offsetPerChar * (value.Length - lengthNoOffset);
			container.localPosition = containerPos;
		}
		
		protected override void Animate(float progress) {
			base.Animate(progress);
			
			Color iconColor = icon.color;
			iconColor.a = 1 - progress;
			icon.color = iconColor;
		}
	}
}
