// Stand-in for DG.Tweening.Core and DG.Tweening.Plugins.Options (the DOTween package): the tweener that
// reads a value through its getter when it starts and writes the eased value through its setter.
using System;

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly Func<T1> _getter;
        readonly Action<T1> _setter;
        readonly T2 _endValue;
        readonly Func<T1, T2, float, T1> _interpolate;
        T1 _startValue;
        bool _isStarted;

        internal TweenerCore(Func<T1> getter, Action<T1> setter, T2 endValue, float duration,
            Func<T1, T2, float, T1> interpolate, object target)
        {
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            _interpolate = interpolate;
            this.duration = Math.Max(0f, duration);
            this.target = target;
        }

        internal override void GoTo(double time, bool withCallbacks)
        {
            if (!_isStarted)
            {
                // The start value is the one the target holds when the tween first plays.
                _startValue = _getter();
                _isStarted = true;
            }

            float ratio = duration <= 0f ? 1f : (float) Math.Min(1.0, Math.Max(0.0, time / duration));
            float eased = ratio >= 1f ? 1f : Evaluate(ease, ratio);
            _setter(_interpolate(_startValue, _endValue, eased));
        }
    }
}
