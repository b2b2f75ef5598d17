// Stands in for DOTween's shortcut extensions (Transform, Component, UI and TextMesh Pro targets) the game calls.
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored in this stub; in DOTween, true rounds the tweened
        /// values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(() => target.position, x => target.position = x, endValue, duration, TweenMath.Lerp, target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(() => target.localPosition, x => target.localPosition = x, endValue, duration, TweenMath.Lerp, target);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(() => target.position.y, y => { Vector3 p = target.position; p.y = y; target.position = p; }, endValue, duration, TweenMath.Lerp, target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(() => target.localScale, x => target.localScale = x, endValue, duration, TweenMath.Lerp, target);
        }

        // Springs the scale out by punch and back to where it was, vibrato times, each rebound scaled by elasticity.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = Vector3.zero;
            ValueTweener t = new ValueTweener(duration, target, () => start = target.localScale, e =>
            {
                float s = (float)Math.Sin(e * Math.PI * Math.Max(1, vibrato)) * (1f - e);
                if (s < 0f) s *= elasticity;
                target.localScale = start + punch * s;
            });
            t.ease = Ease.Linear;
            DOTween.Add(t);
            return t;
        }

        // Moves the local position to random offsets within strength, vibrato times a second, fading out, and back to where it was.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            // The randomness and snapping arguments are ignored in this stub, so every offset is a
            // fresh random point inside a sphere of radius strength. In DOTween, randomness (0 to
            // 180) limits how far each shake's direction may turn from the last one, and snapping
            // rounds the positions to whole numbers.
            Vector3 start = Vector3.zero, offset = Vector3.zero;
            int segment = -1;
            ValueTweener t = new ValueTweener(duration, target, () => start = target.localPosition, e =>
            {
                if (e >= 1f) { target.localPosition = start; return; }
                int s = (int)(e * Math.Max(1f, vibrato * duration));
                if (s != segment) { segment = s; offset = UnityEngine.Random.insideUnitSphere * strength; }
                target.localPosition = start + offset * (fadeOut ? 1f - e : 1f);
            });
            t.ease = Ease.Linear;
            DOTween.Add(t);
            return t;
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        static readonly System.Random rng = new System.Random();

        // Reveals endValue from the left; the part not yet revealed shows the old text, or random digits (Numerals).
        internal static Tweener DOText(object target, DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration, ScrambleMode scrambleMode)
        {
            string start = string.Empty, end = endValue ?? string.Empty;
            ValueTweener t = new ValueTweener(duration, target, () => start = getter() ?? string.Empty, e =>
            {
                int n = Math.Max(0, Math.Min(end.Length, (int)Math.Round(end.Length * e)));
                if (n >= end.Length) { setter(end); return; }
                string rest = start.Length > n ? start.Substring(n) : string.Empty;
                if (scrambleMode == ScrambleMode.Numerals)
                {
                    char[] r = new char[end.Length - n];
                    for (int i = 0; i < r.Length; i++) r[i] = (char)('0' + rng.Next(10));
                    rest = new string(r);
                }
                setter(end.Substring(0, n) + rest);
            });
            DOTween.Add(t);
            return t;
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Make(() => target.alpha, x => target.alpha = x, endValue, duration, TweenMath.Lerp, target);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return DOTween.Make(() => target.color.a, x => { Color c = target.color; c.a = x; target.color = c; }, endValue, duration, TweenMath.Lerp, target);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return DOTween.Make(() => target.color, x => target.color = x, endValue, duration, TweenMath.Lerp, target);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, TweenMath.Lerp, target);
        }

        /// <summary>
        /// The richTextEnabled argument is ignored in this stub, so tags are revealed character by
        /// character like plain text. In DOTween, true makes rich-text tags be handled correctly
        /// while the text is animated.
        /// </summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None)
        {
            return ShortcutExtensions.DOText(target, () => target.text, x => target.text = x, endValue, duration, scrambleMode);
        }
    }

    public static class ShortcutExtensionsTextMeshPro
    {
        public static Tweener DOText(this TMPro.TextMeshProUGUI target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None)
        {
            return ShortcutExtensions.DOText(target, () => target.text, x => target.text = x, endValue, duration, scrambleMode);
        }
    }
}
