// Stand-in for DG.Tweening (the DOTween package): tweens and sequences that the frame driver advances,
// interpolating for real, with their callbacks, easing, Kill and Complete.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad,
        InCubic,
        InExpo,
    }

    /// <summary>Common part of tweeners and sequences: its clock, its target, its completion.</summary>
    public abstract class Tween
    {
        // Time comparisons allow for the rounding of many float frame deltas summed up.
        internal const double Epsilon = 1e-5;

        public TweenCallback onComplete;

        internal object target;
        internal bool isIndependentUpdate;
        internal bool isKilled;
        internal bool isNested;
        internal double elapsed;

        internal abstract float Length { get; }

        /// <summary>Sets the tween's state at the given time of its own timeline.</summary>
        internal abstract void GoTo(double time, bool withCallbacks);

        internal virtual bool IsTargetGone()
        {
            return target is UnityEngine.Object unityObject && unityObject == null;
        }

        protected Tween()
        {
            TweenManager.Add(this);
        }

        public void Kill(bool complete = false)
        {
            if (isKilled || isNested)
            {
                return;
            }

            if (complete)
            {
                Complete();
                return;
            }

            isKilled = true;
            TweenManager.Remove(this);
        }

        public void Complete()
        {
            Complete(false);
        }

        /// <summary>Jumps to the end. The callbacks inside a sequence fire only when asked; onComplete always does.</summary>
        public void Complete(bool withCallbacks)
        {
            if (isKilled || isNested)
            {
                return;
            }

            if (IsTargetGone())
            {
                Kill();
                return;
            }

            elapsed = Length;
            GoTo(elapsed, withCallbacks);
            Finish();
        }

        /// <summary>One frame of a tween that is not inside a sequence.</summary>
        internal void Advance(float deltaTime)
        {
            if (IsTargetGone())
            {
                Kill();
                return;
            }

            elapsed = Math.Min(elapsed + deltaTime, Length);
            GoTo(elapsed, true);
            if (!isKilled && elapsed >= Length - Epsilon)
            {
                Finish();
            }
        }

        void Finish()
        {
            if (isKilled)
            {
                return;
            }

            isKilled = true;
            TweenManager.Remove(this);
            TweenManager.Invoke(onComplete);
        }
    }

    /// <summary>A tween that moves one value from where it is to an end value.</summary>
    public abstract class Tweener : Tween
    {
        internal Ease ease = Ease.OutQuad;
        internal float duration;

        internal override float Length => duration;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InCubic: return t * t * t;
                case Ease.InExpo: return t <= 0f ? 0f : (float) Math.Pow(2.0, 10.0 * (t - 1.0));
                default: return 1f - (1f - t) * (1f - t); // OutQuad
            }
        }
    }

    /// <summary>A timeline of nested tweens, intervals and callbacks.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public double at;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        readonly List<Item> _items = new List<Item>();
        float _length;

        internal Sequence()
        {
        }

        internal override float Length => _length;

        public Sequence Append(Tween tween)
        {
            if (tween == null || tween.isKilled || tween.isNested)
            {
                return this;
            }

            tween.isNested = true;
            TweenManager.Remove(tween);
            _items.Add(new Item { at = _length, tween = tween });
            _length += tween.Length;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            _length += Math.Max(0f, interval);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            _items.Add(new Item { at = _length, callback = callback });
            return this;
        }

        internal override void GoTo(double time, bool withCallbacks)
        {
            for (int index = 0; index < _items.Count && !isKilled; ++index)
            {
                Item item = _items[index];
                if (item.done || time < item.at - Epsilon)
                {
                    continue;
                }

                if (item.tween == null)
                {
                    item.done = true;
                    if (withCallbacks)
                    {
                        TweenManager.Invoke(item.callback);
                    }

                    continue;
                }

                double local = Math.Min(Math.Max(0.0, time - item.at), item.tween.Length);
                item.tween.elapsed = local;
                item.tween.GoTo(local, withCallbacks);
                if (local >= item.tween.Length - Epsilon)
                {
                    item.done = true;
                    if (withCallbacks)
                    {
                        TweenManager.Invoke(item.tween.onComplete);
                    }
                }
            }
        }

        internal override bool IsTargetGone()
        {
            foreach (Item item in _items)
            {
                if (!item.done && item.tween != null && item.tween.IsTargetGone())
                {
                    return true;
                }
            }

            return false;
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>True runs the tween on unscaled time (Time.unscaledDeltaTime), false on scaled time.</summary>
        public static T SetUpdate<T>(this T tween, bool isIndependentUpdate) where T : Tween
        {
            tween.isIndependentUpdate = isIndependentUpdate;
            return tween;
        }

        public static T SetEase<T>(this T tween, Ease ease) where T : Tweener
        {
            tween.ease = ease;
            return tween;
        }
    }
}
