/*
 * Lets the game's cursor drive a standard UI Button. Each cursor over, out and click handled by
 * the SimpleButton base is replayed on the Button and, when present, on an EventTrigger, using one
 * PointerEventData created in Awake and reset after every dispatch, so Awake must run before any
 * cursor callback. In the editor, OnValidate, also run on Reset, keeps the required BoxCollider
 * matched to the button's rect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Galtenor.UI {

    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(BoxCollider))]
    public class SimpleUiButton : SimpleButton {
        [Header("Simple UI Button")]
        public Button uiButton;
        public CanvasGroup contentGroup;
        public bool autoSizeCollider = true;

        private PointerEventData ped;
        private EventTrigger evtTrigger;

        protected virtual void Awake() {
            ped = new PointerEventData(EventSystem.current);
            evtTrigger = GetComponent<EventTrigger>();
        }

        private void Reset() {
            OnValidate();
        }

        /// <summary>
        /// Disabling also dims the optional content group to half opacity, and enabling restores
        /// full opacity.
        /// </summary>
        public void SetEnabled(bool value) {
            uiButton.interactable = value;
            if (contentGroup != null)
                contentGroup.alpha = (value ? 1.0f : 0.5f);
        }

        private void OnValidate() {
            if (autoSizeCollider) {
                if (uiButton == null)
                    uiButton = GetComponent<Button>();
                var rectTransform = uiButton.transform as RectTransform;
                if (rectTransform != null) {
                    var col = GetComponent<BoxCollider>();
                    var rectSize = rectTransform.GetSize();
                    var colSize = col.size;
                    // The collider is rewritten only when its width and height are at least one
                    // unit from the rect's, so a 100 by 40 rect with a 100 by 40.5 collider is
                    // left as is. The depth is set to 1.
                    if (Vector2.Distance(rectSize, colSize) >= 1.0f)
                        col.size = new Vector3(rectSize.x, rectSize.y, 1.0f);
                }
            }
        }

        public override void OnCursorOver() {
            if (IsInteractable) {
                base.OnCursorOver();
                uiButton.OnPointerEnter(ped);
                if (evtTrigger != null)
                    evtTrigger.OnPointerEnter(ped);
                ResetEvent();
            }
        }

        public override void OnCursorOut() {
            if (IsInteractable) {
                base.OnCursorOut();
                uiButton.OnPointerExit(ped);
                if (evtTrigger != null)
                    evtTrigger.OnPointerExit(ped);
                ResetEvent();
            }
        }

        public override void OnCursorClick() {
            // Clicks need IsClickable as well as IsInteractable, and the Button gets OnSubmit
            // rather than a pointer click.
            if (IsInteractable && IsClickable) {
                base.OnCursorClick();
                uiButton.OnSubmit(ped);
                if (evtTrigger != null)
                    evtTrigger.OnPointerClick(ped);
                ResetEvent();
            }
        }

        private void ResetEvent() {
            ped.Reset();
        }
    }

}
