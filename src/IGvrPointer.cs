using UnityEngine;
using UnityEngine.EventSystems;

/// Provides an interface for receiving pointer events from the PointerInputModule to control a
/// pointer reticle GameObject.
///
/// This class should be attached to the GameObject that you would like to move around in response
/// to user input.
public interface IGvrPointer {
  /// Called by the IGvrInputModule when this pointer is active.
  void OnInputModuleEnabled();

  /// Called by the IGvrInputModule when this pointer is inactive.
  void OnInputModuleDisabled();

  /// Called by the IGvrInputModule when this pointer is pointing at a QuadTransform.
  void OnPointerEnter(
      GameObject targetObject, Vector3 intersectionPosition, Ray intersectionRay,
      bool isInteractive);

  /// Called by the IGvrInputModule while this pointer is pointing at a QuadTransform.
  void OnPointerHover(
      GameObject targetObject, Vector3 intersectionPosition, Ray intersectionRay,
      bool isInteractive);

  /// Called by the IGvrInputModule when this pointer stops pointing at a QuadTransform.
  void OnPointerExit(GameObject targetObject);

  /// Called by the IGvrInputModule when the user begins a click/tap.
  void OnPointerClickDown();

  /// Called by the IGvrInputModule when the user ends a click/tap.
  void OnPointerClickUp();

  /// Gets the maximum distance that this pointer could find a target.
  float GetMaxPointerDistance();

  /// Returns a transform to use for the IGvrInputModule's ray origin.
  ///
  /// Return a null pointer to fall back to using the main camera's transform.
  Transform GetPointerTransform();

  /// Returns the inner and outer radius of the pointer ring, in meters.
  void GetPointerRadius(out float innerRadius, out float outerRadius);
}
