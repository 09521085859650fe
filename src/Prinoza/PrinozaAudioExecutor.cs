using System;

using UnityEngine;

using Galtenor.Engine.Audio;

namespace Galtenor.Prinoza;


public class PrinozaAudioExecutor : BaseAudioExecutor
{
    /// <summary>
    /// Finds the first active PrinozaAudioController in the loaded scenes; returns null if none
    /// exists.
    /// </summary>
    protected override BaseAudioController FindController()
    {
        return UnityEngine.Object.FindObjectOfType<PrinozaAudioController>();
    }
}
