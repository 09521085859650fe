// Stand-in for DOTween's extension methods: shortcut tweens on transforms, materials and UI, and tween settings/controls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return Make(target, duration, () => start = target.localScale,
                f => target.localScale = Step(start, endValue, f));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            float start = 0f;
            return Make(target, duration, () => start = target.localScale.x,
                f =>
                {
                    Vector3 scale = target.localScale;
                    scale.x = Step(start, endValue, f);
                    target.localScale = scale;
                });
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            float start = 0f;
            return Make(target, duration, () => start = target.localScale.y,
                f =>
                {
                    Vector3 scale = target.localScale;
                    scale.y = Step(start, endValue, f);
                    target.localScale = scale;
                });
        }

        /// <summary>
        /// The snapping flag is ignored, so values are never rounded to whole numbers, unlike
        /// DOTween, which snaps them when it is true.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 start = Vector3.zero;
            return Make(target, duration, () => start = target.localPosition,
                f => target.localPosition = Step(start, endValue, f));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0f;
            return Make(target, duration, () => start = target.localPosition.y,
                f =>
                {
                    Vector3 position = target.localPosition;
                    position.y = Step(start, endValue, f);
                    target.localPosition = position;
                });
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion start = Quaternion.identity;
            Quaternion end = Quaternion.Euler(endValue);
            return Make(target, duration, () => start = target.localRotation,
                f => target.localRotation = f >= 1f ? end : Quaternion.Slerp(start, end, f));
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            float start = 0f;
            return Make(target, duration, () => start = target.color.a,
                f =>
                {
                    Color color = target.color;
                    color.a = Step(start, endValue, f);
                    target.color = color;
                });
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        internal static Tweener Make(UnityEngine.Object target, float duration, Action capture, Action<float> apply)
        {
            Tweener tweener = new Tweener(target, duration, capture, apply);
            DOTween.Add(tweener);
            return tweener;
        }

        internal static float Step(float start, float end, float fraction)
        {
            return fraction >= 1f ? end : start + (end - start) * fraction;
        }

        private static Vector3 Step(Vector3 start, Vector3 end, float fraction)
        {
            return new Vector3(Step(start.x, end.x, fraction), Step(start.y, end.y, fraction), Step(start.z, end.z, fraction));
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float start = 0f;
            return ShortcutExtensions.Make(target, duration, () => start = target.alpha,
                f => target.alpha = ShortcutExtensions.Step(start, endValue, f));
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return FadeGraphic(target, endValue, duration);
        }

        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return FadeGraphic(target, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            float start = 0f;
            return ShortcutExtensions.Make(target, duration, () => start = target.fillAmount,
                f => target.fillAmount = ShortcutExtensions.Step(start, endValue, f));
        }

        private static Tweener FadeGraphic(Graphic target, float endValue, float duration)
        {
            float start = 0f;
            return ShortcutExtensions.Make(target, duration, () => start = target.color.a,
                f =>
                {
                    Color color = target.color;
                    color.a = ShortcutExtensions.Step(start, endValue, f);
                    target.color = color;
                });
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed)
            {
                return;
            }
            if (complete && !t.completed)
            {
                t.Goto(t.delay + t.Length);
            }
            t.killed = true;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            return t == null ? 0f : t.Length;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && !t.killed && !t.completed;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Place(s.End, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Place(s.LastStart, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Place(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.PlaceInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.PlaceCallback(s.End, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            s.PlaceCallback(atPosition, callback);
            return s;
        }
    }
}
