// Stand-in for the DOTween shortcut extensions (DG.Tweening, DOTween package and its UI/Audio modules):
// DOFade tweens that move a component's value, with the component as their target.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
        {
            return TweenManager.FloatTween(() => target.volume, x => target.volume = x, endValue, duration, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return TweenManager.FloatTween(() => target.alpha, x => target.alpha = x, endValue, duration, target);
        }
    }
}
