using UnityEngine;
using UnityEngine.EventSystems;

/// Provides an interface for receiving gaze hover events from with the
/// PointerInputModule if they target the GameObject this script is
/// attached to.
///
/// IGvrPointerHoverHandler functions must have this signature:
///   public void OnGvrPointerHover(PointerEventData eventData)
public interface IGvrPointerHoverHandler : IEventSystemHandler {
  /// Called when gaze is hovering over the element that this
  /// IGvrPointerHoverHandler is attached to.
  void OnGvrPointerHover(PointerEventData eventData);
}
