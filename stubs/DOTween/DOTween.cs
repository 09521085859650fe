// Stand-in for DOTween (DG.Tweening): the entry point, its enums and the clock that steps live tweens once a frame on the Unity stand-in.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear
    }

    public enum RotateMode
    {
        Fast
    }

    public enum LogBehaviour
    {
        Default
    }

    public interface IDOTweenInit
    {
    }

    public class DOTween
    {
        private static readonly List<Tween> liveTweens = new List<Tween>();
        private static bool hooked;

        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            Hook();
            return new InitAnswer();
        }

        public static Sequence Sequence()
        {
            Sequence sequence = new Sequence();
            Add(sequence);
            return sequence;
        }

        // Kills the live tweens (not those inside a sequence) whose target is targetOrId.
        internal static int Kill(object targetOrId, bool complete = false)
        {
            int killed = 0;
            foreach (Tween tween in liveTweens.ToArray())
            {
                if (!tween.killed && tween.owner == null && Equals(tween.target, targetOrId))
                {
                    tween.Kill(complete);
                    killed++;
                }
            }
            return killed;
        }

        internal static void Add(Tween tween)
        {
            Hook();
            liveTweens.Add(tween);
        }

        private static void Hook()
        {
            if (!hooked)
            {
                hooked = true;
                UnityEngine.Host.FrameTick += Step;
            }
        }

        // Tweens added while this runs (from callbacks) start on the next frame.
        private static void Step()
        {
            Tween[] current = liveTweens.ToArray();
            float deltaTime = UnityEngine.Time.deltaTime;
            foreach (Tween tween in current)
            {
                if (!tween.killed && tween.owner == null && !tween.completed)
                {
                    tween.elapsed += deltaTime;
                    tween.Goto(tween.elapsed);
                }
                if (tween.killed || tween.owner != null || tween.completed)
                {
                    liveTweens.Remove(tween);
                }
            }
        }

        private class InitAnswer : IDOTweenInit
        {
        }
    }
}
