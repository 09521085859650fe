/*
 * A SimpleButton that also keeps the cell colliders and cursor handlers registered through
 * AddSubButton. Setting IsInteractable turns each collider on or off before passing the value to
 * the base button, so the cells stop taking input together with the button.
 */
using System.Collections.Generic;
using Galtenor.Engine.Input.Cursor;
using Galtenor.UI;
using UnityEngine;

namespace Galtenor.Metagames.Heroes {
    public class HeroesTrackButton : SimpleButton {

        public struct SubButton {
            public ICursorHandler cursorHandler;
            public Collider collider;
            public SubButton(ICursorHandler cursorHandler, Collider collider) {
                this.cursorHandler = cursorHandler;
                this.collider = collider;
            }
        }

        /// <summary>
        /// The list starts with room for 16 sub-buttons.
        /// </summary>
        private FastList<SubButton> subButtons = new FastList<SubButton>(16);

        public override bool IsInteractable {
            get {
                return base.IsInteractable;
            }
            set {
                foreach (var subButton in subButtons) {
                    subButton.collider.enabled = value;
                }
                base.IsInteractable = value;
            }
        }

        public void AddSubButton(ICursorHandler btn, Collider c) {
            this.subButtons.Add(new SubButton(btn, c));
        }

        public IEnumerable<SubButton> SubButtons {
            get {
                return this.subButtons;
            }
        }

    }
}
