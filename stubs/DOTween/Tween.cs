// Stand-in for DOTween (DG.Tweening): tweens, sequences and the manager that drives them from Host.TweenTick.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    /// <summary>
    /// There are only two modes here, and DOTween's WorldAxisAdd and LocalAxisAdd modes are absent.
    /// </summary>
    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    public abstract class Tween
    {
        public object target;
        public object id;
        public TweenCallback onComplete;

        internal bool alive = true;
        internal bool playing = true;
        internal bool completed;
        internal bool independentUpdate;
        internal bool autoKill = true;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal float duration;
        internal float elapsed;
        internal Sequence parent;

        protected Tween(float duration, Ease ease)
        {
            this.duration = Math.Max(0f, duration);
            this.ease = ease;
            TweenManager.Add(this);
        }

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

        internal void Update(float dt)
        {
            elapsed += dt;
            if (elapsed > FullDuration - 0.0001f)
            {
                elapsed = FullDuration;
            }
            Goto(elapsed);
            if (alive && elapsed >= FullDuration)
            {
                Finish();
            }
        }

        internal void Goto(float position)
        {
            int loop;
            float time;
            if (duration <= 0f)
            {
                loop = Math.Max(loops, 1) - 1;
                time = 0f;
            }
            else
            {
                loop = (int)(position / duration);
                time = position - loop * duration;
                if (loops > 0 && loop >= loops)
                {
                    loop = loops - 1;
                    time = duration;
                }
            }
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            Render(backwards ? duration - time : time, loop, !backwards);
        }

        protected abstract void Render(float time, int loop, bool forward);

        internal virtual bool TargetDestroyed()
        {
            return false;
        }

        internal void CompleteNow()
        {
            if (!alive || completed || parent != null || loops < 0)
            {
                return;
            }
            elapsed = FullDuration;
            Goto(elapsed);
            if (alive)
            {
                Finish();
            }
        }

        private void Finish()
        {
            completed = true;
            playing = false;
            TweenManager.SafeInvoke(onComplete);
            if (autoKill && alive)
            {
                KillInternal();
            }
        }

        internal void KillInternal()
        {
            if (!alive)
            {
                return;
            }
            Despawn();
            TweenManager.Remove(this);
        }

        internal virtual void Despawn()
        {
            alive = false;
            playing = false;
        }
    }

    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply;
        internal bool rawProgress;
        private bool started;

        internal Tweener(float duration) : base(duration, Ease.OutQuad)
        {
        }

        protected override void Render(float time, int loop, bool forward)
        {
            if (!started)
            {
                started = true;
                startup?.Invoke();
            }
            float p = duration > 0f ? time / duration : 1f;
            if (rawProgress)
            {
                apply(p);
                return;
            }
            float e = Easing.Evaluate(ease, p);
            apply(loopType == LoopType.Incremental ? loop + e : e);
        }

        internal override bool TargetDestroyed()
        {
            return target is UnityEngine.Object o && o == null;
        }
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public float last = -1f;
        }

        private readonly List<Item> items = new List<Item>();
        private int lastLoop = -1;
        internal float lastInsert;

        internal Sequence() : base(0f, Ease.Linear)
        {
        }

        internal void AddTween(float at, Tween t)
        {
            if (t == null || !t.alive || t.parent != null || t == this)
            {
                return;
            }
            TweenManager.Remove(t);
            t.parent = this;
            t.autoKill = false;
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            Insert(new Item { start = at, tween = t });
            duration = Math.Max(duration, at + t.FullDuration);
        }

        internal void AddCallback(float at, TweenCallback callback)
        {
            if (callback != null)
            {
                Insert(new Item { start = at, callback = callback });
            }
            duration = Math.Max(duration, at);
        }

        private void Insert(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].start > item.start)
            {
                i--;
            }
            items.Insert(i, item);
            lastInsert = item.start;
        }

        protected override void Render(float time, int loop, bool forward)
        {
            if (lastLoop >= 0 && loop != lastLoop)
            {
                bool wasForward = loopType != LoopType.Yoyo || lastLoop % 2 == 0;
                RenderItems(wasForward ? duration : 0f, wasForward);
                foreach (Item item in items)
                {
                    if (item.callback != null)
                    {
                        item.last = -1f;
                    }
                }
            }
            lastLoop = loop;
            if (ease != Ease.Linear && duration > 0f)
            {
                time = Easing.Evaluate(ease, time / duration) * duration;
            }
            RenderItems(time, forward);
        }

        private void RenderItems(float time, bool forward)
        {
            for (int n = 0; n < items.Count && alive; n++)
            {
                Item item = items[forward ? n : items.Count - 1 - n];
                if (item.callback != null)
                {
                    if (forward && time >= item.start && item.last < item.start)
                    {
                        item.last = time;
                        TweenManager.SafeInvoke(item.callback);
                    }
                    continue;
                }
                Tween t = item.tween;
                float full = t.FullDuration;
                float local = Math.Clamp(time - item.start, 0f, full);
                if ((item.last < 0f && time < item.start) || local == item.last)
                {
                    continue;
                }
                bool reachedEnd = local >= full && item.last < full;
                item.last = local;
                if (t.TargetDestroyed())
                {
                    continue;
                }
                try
                {
                    t.Goto(local);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    continue;
                }
                if (reachedEnd && forward)
                {
                    TweenManager.SafeInvoke(t.onComplete);
                }
            }
        }

        internal override void Despawn()
        {
            base.Despawn();
            foreach (Item item in items)
            {
                item.tween?.Despawn();
            }
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Host.TweenTick += Tick;
            Host.ResetAll += KillEverything;
        }

        internal static void Add(Tween t)
        {
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static List<Tween> Snapshot()
        {
            return new List<Tween>(tweens);
        }

        internal static void KillEverything()
        {
            foreach (Tween t in tweens.ToArray())
            {
                t.Despawn();
            }
            tweens.Clear();
        }

        internal static void SafeInvoke(TweenCallback callback)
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
                Debug.LogException(e);
            }
        }

        private static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.alive || !t.playing || t.parent != null)
                {
                    continue;
                }
                if (t.TargetDestroyed())
                {
                    t.KillInternal();
                    continue;
                }
                try
                {
                    t.Update(t.independentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.KillInternal();
                }
            }
        }
    }
}
