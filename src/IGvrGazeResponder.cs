using UnityEngine;
using UnityEngine.EventSystems;

/// Interface for elements that respond to gaze events.
public interface IGvrGazeResponder {
  /// Gaze Pointer entered this object or one of its childen.
  void OnGazeEnter();

  /// Gaze Pointer exited this object.
  void OnGazeExit();

  /// Gaze Pointer has hovered for a period of time.
  void OnGazeTrigger();
}
