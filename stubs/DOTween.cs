// Stand-in for the DOTween animation package (DG.Tweening), which no registry here serves. A tween
// changes what is drawn over time and nothing is drawn here, so a tween is kept as it was told and
// not played.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        InCubic
    }

    public class Tweener
    {
        internal Material target;
        internal float endValue, duration;
        internal Ease ease;
    }

    public static class ShortcutExtensions
    {
        static readonly List<Tweener> tweens = new List<Tweener>();

        /// <summary>Removes the material's tweens and returns how many there were.</summary>
        public static int DOKill(this Material target) => tweens.RemoveAll(t => t.target == target);

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            var tween = new Tweener { target = target, endValue = endValue, duration = duration };
            tweens.Add(tween);
            return tween;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Tweener SetEase(this Tweener tween, Ease ease)
        {
            tween.ease = ease;
            return tween;
        }
    }
}
