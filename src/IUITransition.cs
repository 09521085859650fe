using System;
using UnityEngine;

/// <summary>
/// Interface for the basic functionality of standalone ui transitions.
/// </summary>
public interface IUITransition
{
    /// <summary>
    /// Both directions take the same pair of callbacks, one for completion and one for
    /// interruption.
    /// </summary>
    void TransitionIn(Transform toTransition, Action completeCallback, Action interruptCallback);

    void TransitionOut(Transform toTransition, Action completeCallback, Action interruptCallback);
}
