/*
 * Initializes DOTween on Awake with tween recycling and safe mode on and default logging.
 */
using UnityEngine;
using DG.Tweening;

namespace Galtenor.Metagames.Spaceship.GuiAnim
{
    public class DOTweenAwake : MonoBehaviour
    {
        void Awake()
        {
            DOTween.Init(true, true, LogBehaviour.Default);
        }
    }
}
