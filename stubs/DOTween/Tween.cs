// Stand-in for DOTween's Tween, Tweener and Sequence: linear tweens and timelines stepped on the Unity stand-in's clock.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal float delay;
        internal float elapsed;
        internal Ease ease;
        internal bool killed;
        internal bool completed;
        internal Sequence owner;
        internal object target;
        internal TweenCallback onComplete;

        // Own length without its delay.
        internal abstract float Length { get; }

        // Moves the tween to `time` seconds after it was placed (its delay included), running what
        // lies between its last position and that time.
        internal abstract void Goto(float time);

        internal void Complete()
        {
            completed = true;
            Fire(onComplete);
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }

    public class Tweener : Tween
    {
        private readonly float duration;
        private readonly Action capture;
        private readonly Action<float> apply;
        private bool started;

        internal Tweener(UnityEngine.Object target, float duration, Action capture, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.capture = capture;
            this.apply = apply;
        }

        internal override float Length
        {
            get { return duration; }
        }

        internal override void Goto(float time)
        {
            if (killed || completed)
            {
                return;
            }
            float position = time - delay;
            if (position < 0f)
            {
                return;
            }
            // As DOTween's safe mode: a tween whose target was destroyed dies silently.
            if (target is UnityEngine.Object obj && obj == null)
            {
                killed = true;
                return;
            }
            try
            {
                if (!started)
                {
                    started = true;
                    capture();
                }
                // Position maps to the fraction linearly, so the ease set by SetEase changes
                // nothing here, unlike DOTween, which shapes the motion with it and uses OutQuad
                // by default.
                apply(position >= duration ? 1f : position / duration);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            if (position >= duration)
            {
                Complete();
            }
        }
    }

    public class Sequence : Tween
    {
        private class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        private readonly List<Item> items = new List<Item>();
        private float duration;
        private float lastStart;

        internal Sequence()
        {
        }

        internal override float Length
        {
            get { return duration; }
        }

        internal void Place(float start, Tween tween)
        {
            if (tween == null)
            {
                return;
            }
            tween.owner = this;
            Add(new Item { start = start, tween = tween });
            duration = Math.Max(duration, start + tween.delay + tween.Length);
        }

        internal void PlaceCallback(float start, TweenCallback callback)
        {
            Add(new Item { start = start, callback = callback });
            duration = Math.Max(duration, start);
        }

        internal void PlaceInterval(float interval)
        {
            lastStart = duration;
            duration += interval;
        }

        internal float End
        {
            get { return duration; }
        }

        internal float LastStart
        {
            get { return lastStart; }
        }

        // Items stay sorted by start time; items at the same time keep the order they were added.
        private void Add(Item item)
        {
            int index = items.Count;
            while (index > 0 && items[index - 1].start > item.start)
            {
                index--;
            }
            items.Insert(index, item);
            lastStart = item.start;
        }

        internal override void Goto(float time)
        {
            if (killed || completed)
            {
                return;
            }
            float position = time - delay;
            if (position < 0f)
            {
                return;
            }
            if (position > duration)
            {
                position = duration;
            }
            foreach (Item item in items.ToArray())
            {
                if (killed)
                {
                    return;
                }
                if (item.start > position)
                {
                    break;
                }
                if (item.tween != null)
                {
                    item.tween.Goto(position - item.start);
                }
                else if (!item.fired)
                {
                    item.fired = true;
                    Fire(item.callback);
                }
            }
            if (!killed && position >= duration)
            {
                Complete();
            }
        }
    }
}
