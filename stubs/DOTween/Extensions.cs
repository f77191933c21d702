// Stand-in for DOTween (DG.Tweening): the DOTween facade, settings/control extensions and the shortcut tweens.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (t.alive && targetOrId != null && (ReferenceEquals(t.target, targetOrId) || Equals(t.id, targetOrId)))
                {
                    TweenExtensions.Kill(t, complete);
                    count++;
                }
            }
            return count;
        }

        public static int KillAll(bool complete = false)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (t.alive)
                {
                    TweenExtensions.Kill(t, complete);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Both arguments are ignored and nothing happens, unlike DOTween, which uses them to size
        /// its tween pools.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            t.id = objectId;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t.parent == null)
            {
                t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
                t.loopType = loopType;
            }
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.AddTween(s.duration, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.AddTween(s.lastInsert, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.AddTween(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.lastInsert = s.duration;
            s.duration += Math.Max(0f, interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.AddCallback(s.duration, callback);
            return s;
        }

    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.alive || t.parent != null)
            {
                return;
            }
            if (complete)
            {
                t.CompleteNow();
            }
            t.KillInternal();
        }

    }

    internal static class Tweens
    {
        internal static Tweener To<T>(object target, Func<T> getter, Action<T> setter, T end, float duration,
            Func<T, T, float, T> lerp)
        {
            Tweener tween = new Tweener(duration) { target = target };
            T start = default(T);
            tween.startup = () => start = getter();
            tween.apply = v => setter(lerp(start, end, v));
            return tween;
        }

        internal static Vector3 Snap(Vector3 v)
        {
            return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
        }

        // Offsets from the start value, walked segment by segment (each segment eased on its own); used by punch and shake.
        internal static Tweener Path(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3[] offsets,
            float[] durations, bool snapping)
        {
            float total = 0f;
            foreach (float d in durations)
            {
                total += d;
            }
            Tweener tween = new Tweener(total) { target = target, rawProgress = true };
            Vector3 start = Vector3.zero;
            tween.startup = () => start = getter();
            tween.apply = p =>
            {
                float time = p * total;
                Vector3 from = Vector3.zero;
                Vector3 offset = offsets[offsets.Length - 1];
                for (int i = 0; i < offsets.Length; i++)
                {
                    if (time < durations[i] && durations[i] > 0f)
                    {
                        offset = Vector3.LerpUnclamped(from, offsets[i], Easing.Evaluate(tween.ease, time / durations[i]));
                        break;
                    }
                    time -= durations[i];
                    from = offsets[i];
                }
                Vector3 v = start + offset;
                setter(snapping ? Snap(v) : v);
            };
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Tweens.To(target, () => target.position, v => target.position = snapping ? Tweens.Snap(v) : v,
                endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Tweens.To(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 end = endValue;
            return Tweens.To(target, () =>
            {
                Vector3 start = target.eulerAngles;
                if (mode == RotateMode.Fast)
                {
                    end = new Vector3(start.x + Mathf.DeltaAngle(start.x, endValue.x), start.y + Mathf.DeltaAngle(start.y, endValue.y),
                        start.z + Mathf.DeltaAngle(start.z, endValue.z));
                }
                return start;
            }, v => target.rotation = Quaternion.Euler(v.x, v.y, v.z), endValue, duration, (a, b, t) => Vector3.LerpUnclamped(a, end, t));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            elasticity = Math.Clamp(elasticity, 0f, 1f);
            float strength = punch.magnitude;
            int count = Math.Max(2, (int)(vibrato * duration));
            float decay = strength / count;
            float[] durations = new float[count];
            Vector3[] offsets = new Vector3[count];
            float sum = 0f;
            for (int i = 0; i < count; i++)
            {
                durations[i] = duration * (i + 1) / count;
                sum += durations[i];
            }
            for (int i = 0; i < count; i++)
            {
                durations[i] = sum > 0f ? durations[i] * duration / sum : 0f;
                if (i == count - 1)
                {
                    offsets[i] = Vector3.zero;
                    continue;
                }
                if (i == 0)
                {
                    offsets[i] = punch;
                }
                else if (i % 2 != 0)
                {
                    offsets[i] = -Vector3.ClampMagnitude(punch, strength * elasticity);
                }
                else
                {
                    offsets[i] = Vector3.ClampMagnitude(punch, strength);
                }
                strength -= decay;
            }
            return Tweens.Path(target, () => target.localScale, v => target.localScale = v, offsets, durations, false);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            float decay = strength / count;
            float[] durations = new float[count];
            Vector3[] offsets = new Vector3[count];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < count; i++)
            {
                durations[i] = duration / count;
                if (i == count - 1)
                {
                    offsets[i] = Vector3.zero;
                    continue;
                }
                if (i > 0)
                {
                    angle = angle - 180f + UnityEngine.Random.Range(-randomness, randomness);
                }
                float rad = angle * Mathf.Deg2Rad;
                offsets[i] = new Vector3(Mathf.Cos(rad) * strength, Mathf.Sin(rad) * strength, 0f);
                if (fadeOut)
                {
                    strength -= decay;
                }
            }
            return Tweens.Path(target, () => target.position, v => target.position = v, offsets, durations, snapping);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            int count = 0;
            object transform = target != null ? target.transform : null;
            object gameObject = target != null ? target.gameObject : null;
            foreach (Tween t in TweenManager.Snapshot())
            {
                object o = t.target;
                if (t.alive && o != null && (ReferenceEquals(o, target) || ReferenceEquals(o, transform) || ReferenceEquals(o, gameObject)))
                {
                    TweenExtensions.Kill(t, complete);
                    count++;
                }
            }
            return count;
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Tweens.To(target, () => target.alpha, v => target.alpha = v, endValue, duration, Mathf.LerpUnclamped);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return Tweens.To(target, () => target.color, v => target.color = v, endValue, duration, Color.LerpUnclamped);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return Tweens.To(target, () => target.color, v => target.color = v, endValue, duration, Color.LerpUnclamped);
        }
    }
}
