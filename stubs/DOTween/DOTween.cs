// Stand-in for DG.Tweening.DOTween (the DOTween package): creating and killing tweens, and the loop
// that advances them once a frame from UnityEngine.FrameDriver.AfterUpdate.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static TweenerCore<float, float, FloatOptions> To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return TweenManager.FloatTween(getter, setter, endValue, duration, null);
        }

        /// <summary>Kills the running tweens of a target, completing them first (onComplete fires) when asked.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in TweenManager.Snapshot())
            {
                if (!tween.isKilled && ReferenceEquals(tween.target, targetOrId))
                {
                    tween.Kill(complete);
                    ++count;
                }
            }

            return count;
        }
    }

    /// <summary>The running tweens that are not inside a sequence.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> _tweens = new List<Tween>();

        internal static void Add(Tween tween)
        {
            Hook();
            _tweens.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            _tweens.Remove(tween);
        }

        internal static Tween[] Snapshot()
        {
            return _tweens.ToArray();
        }

        internal static TweenerCore<float, float, FloatOptions> FloatTween(Func<float> getter, Action<float> setter,
            float endValue, float duration, object target)
        {
            return new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration,
                (start, end, t) => start + (end - start) * t, target);
        }

        /// <summary>A failing callback is logged as a warning and does not stop the other tweens.</summary>
        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback();
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + exception);
            }
        }

        // Subscribing again each time is harmless and survives a driver that drops its listeners on reset.
        static void Hook()
        {
            UnityEngine.FrameDriver.AfterUpdate -= Update;
            UnityEngine.FrameDriver.AfterUpdate += Update;
            UnityEngine.FrameDriver.Resetting -= Clear;
            UnityEngine.FrameDriver.Resetting += Clear;
        }

        // Tweens created during this pass start on the next frame.
        static void Update()
        {
            float scaledDeltaTime = UnityEngine.Time.deltaTime;
            float unscaledDeltaTime = UnityEngine.Time.unscaledDeltaTime;
            foreach (Tween tween in Snapshot())
            {
                if (tween.isKilled)
                {
                    continue;
                }

                try
                {
                    tween.Advance(tween.isIndependentUpdate ? unscaledDeltaTime : scaledDeltaTime);
                }
                catch (Exception exception)
                {
                    UnityEngine.Debug.LogWarning("DOTween: a tween failed and was killed: " + exception);
                    tween.Kill();
                }
            }
        }

        static void Clear()
        {
            foreach (Tween tween in _tweens)
            {
                tween.isKilled = true;
            }

            _tweens.Clear();
        }
    }
}
