// Stand-in for DOTween (Demigiant): tweens move their target to the end value over their duration on the engine clock, one step each engine frame (delay, id, loops and OnComplete honoured; every ease plays linear).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        OutQuart,
        InOutExpo,
        OutCirc,
        InBack,
        OutBack,
        InOutBack,
        OutElastic,
        InOutElastic,
        OutBounce,
    }

    public enum RotateMode
    {
        /// <summary>The shortest way round, never beyond 360 degrees.</summary>
        Fast,
        /// <summary>Straight to the given angles, so a full turn or more is possible.</summary>
        FastBeyond360,
    }

    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly,
    }

    public interface IDOTweenInit
    {
    }

    /// <summary>
    /// Something that plays over time. Run advances it; the subclasses say what one loop does.
    /// </summary>
    public abstract class Tween
    {
        internal object id;
        internal object target;
        internal float delay;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;

        internal bool active = true;
        private bool started;
        private float delayLeft;
        private bool delayTaken;
        private int completedLoops;

        /// <summary>Called once, when the tween starts after its delay (reads the start values).</summary>
        protected abstract void Begin();

        /// <summary>Plays the current loop for dt seconds: the time left over once it ends, else -1.</summary>
        protected abstract float Step(float dt);

        /// <summary>Goes back to the start of a loop.</summary>
        protected abstract void Rewind();

        /// <summary>Jumps to the end of the current loop.</summary>
        protected abstract void Finish();

        /// <summary>
        /// Plays the tween for dt seconds: the time left over once it has ended, else -1.
        /// </summary>
        internal float Run(float dt)
        {
            if (!active)
            {
                return 0f;
            }
            if (!delayTaken)
            {
                delayTaken = true;
                delayLeft = delay;
            }
            if (delayLeft > 0f)
            {
                delayLeft -= dt;
                if (delayLeft > 0f)
                {
                    return -1f;
                }
                dt = -delayLeft;
                delayLeft = 0f;
            }
            Start();
            while (true)
            {
                float left = Step(dt);
                if (left < 0f)
                {
                    return -1f;
                }
                completedLoops++;
                if (loops >= 0 && completedLoops >= Math.Max(1, loops))
                {
                    End();
                    return left;
                }
                Rewind();
                if (left <= 0f)
                {
                    return -1f;
                }
                dt = left;
            }
        }

        /// <summary>
        /// Jumps to the end and ends the tween, calling OnComplete.
        /// </summary>
        internal void Complete()
        {
            if (!active)
            {
                return;
            }
            Start();
            Finish();
            End();
        }

        /// <summary>
        /// Makes the tween play again from its start (used when a sequence loops).
        /// </summary>
        internal void Restart()
        {
            active = true;
            delayTaken = false;
            completedLoops = 0;
            if (started)
            {
                Rewind();
            }
        }

        private void Start()
        {
            if (!started)
            {
                started = true;
                Begin();
            }
        }

        private void End()
        {
            active = false;
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>
    /// A tween of one value: setup reads the start value and gives back how to set the value at a
    /// share (0 to 1) of the way to the end.
    /// </summary>
    internal sealed class ValueTweener : Tweener
    {
        private readonly Func<Action<float>> setup;
        private readonly float duration;
        private Action<float> apply;
        private float elapsed;

        internal ValueTweener(object target, float duration, Func<Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
        }

        protected override void Begin()
        {
            apply = setup();
        }

        protected override float Step(float dt)
        {
            elapsed += dt;
            if (elapsed >= duration)
            {
                apply(1f);
                float left = elapsed - duration;
                elapsed = 0f;
                return left;
            }
            apply(elapsed / duration);
            return -1f;
        }

        protected override void Rewind()
        {
            elapsed = 0f;
            apply(0f);
        }

        protected override void Finish()
        {
            apply(1f);
        }
    }

    /// <summary>
    /// Plays its appended tweens one after another.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> items = new List<Tween>();
        private int index;

        internal void Add(Tween t)
        {
            items.Add(t);
        }

        protected override void Begin()
        {
        }

        protected override float Step(float dt)
        {
            while (index < items.Count)
            {
                float left = items[index].Run(dt);
                if (left < 0f)
                {
                    return -1f;
                }
                dt = left;
                index++;
            }
            return dt;
        }

        protected override void Rewind()
        {
            index = 0;
            foreach (Tween t in items)
            {
                t.Restart();
            }
        }

        protected override void Finish()
        {
            for (; index < items.Count; index++)
            {
                items[index].Complete();
            }
        }
    }

    public static class DOTween
    {
        private class Settings : IDOTweenInit
        {
        }

        private static readonly List<Tween> running = new List<Tween>();
        private static bool hooked;
        private static int lastFrame;

        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            return new Settings();
        }

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            Play(s);
            return s;
        }

        /// <summary>
        /// Tweens a float from startValue to endValue, handing each value to the setter.
        /// </summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            ValueTweener t = new ValueTweener(null, duration, () => p => setter(startValue + (endValue - startValue) * p));
            Play(t);
            return t;
        }

        /// <summary>
        /// Tweens the alpha of a colour from its value at the start to endValue.
        /// </summary>
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            ValueTweener t = new ValueTweener(null, duration, () =>
            {
                float from = getter().a;
                return p =>
                {
                    Color c = getter();
                    c.a = from + (endValue - from) * p;
                    setter(c);
                };
            });
            Play(t);
            return t;
        }

        /// <summary>
        /// Stops every playing tween whose id or target is targetOrId (completing it first when
        /// asked); returns how many were stopped.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null)
            {
                return 0;
            }
            int count = 0;
            foreach (Tween t in running.ToArray())
            {
                if (t.active && (targetOrId.Equals(t.id) || targetOrId.Equals(t.target)))
                {
                    if (complete)
                    {
                        t.Complete();
                    }
                    t.active = false;
                    count++;
                }
            }
            running.RemoveAll(t => !t.active);
            return count;
        }

        internal static Tweener Shortcut(object target, float duration, Func<Action<float>> setup)
        {
            ValueTweener t = new ValueTweener(target, duration, setup);
            Play(t);
            return t;
        }

        /// <summary>
        /// A tween put in a sequence is played by the sequence, no longer on its own.
        /// </summary>
        internal static void Adopt(Tween t)
        {
            running.Remove(t);
        }

        private static void Play(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                Engine.Frame += Update;
            }
            DropAfterReset();
            running.Add(t);
        }

        /// <summary>
        /// The frame count going back means Engine.Reset ran: tweens from before it are dropped.
        /// </summary>
        private static void DropAfterReset()
        {
            if (Time.frameCount < lastFrame)
            {
                running.Clear();
            }
            lastFrame = Time.frameCount;
        }

        /// <summary>
        /// Advances every tween by the frame's time; a tween whose target was destroyed is dropped,
        /// and an error in one tween is reported (as the engine reports errors) without stopping
        /// the others.
        /// </summary>
        private static void Update()
        {
            DropAfterReset();
            float dt = Time.deltaTime;
            foreach (Tween t in running.ToArray())
            {
                if (!t.active)
                {
                    continue;
                }
                if (t.target is UnityEngine.Object obj && obj == null)
                {
                    t.active = false;
                    continue;
                }
                try
                {
                    t.Run(dt);
                }
                catch (Exception e)
                {
                    t.active = false;
                    Engine.Report(e);
                }
            }
            running.RemoveAll(t => !t.active);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Shortcut(target, duration, () =>
            {
                Vector3 from = target.localPosition;
                return p => target.localPosition = from + (endValue - from) * p;
            });
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Shortcut(target, duration, () =>
            {
                float from = target.localPosition.x;
                return p =>
                {
                    Vector3 v = target.localPosition;
                    v.x = from + (endValue - from) * p;
                    target.localPosition = v;
                };
            });
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Shortcut(target, duration, () =>
            {
                float from = target.localPosition.y;
                return p =>
                {
                    Vector3 v = target.localPosition;
                    v.y = from + (endValue - from) * p;
                    target.localPosition = v;
                };
            });
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.Shortcut(target, duration, () =>
            {
                Vector3 from = target.localRotation.eulerAngles;
                Vector3 change = Turn(from, endValue, mode);
                return p => target.localRotation = Quaternion.Euler(from + change * p);
            });
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.Shortcut(target, duration, () =>
            {
                Vector3 from = target.eulerAngles;
                Vector3 change = Turn(from, endValue, mode);
                return p => target.eulerAngles = from + change * p;
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Shortcut(target, duration, () =>
            {
                Vector3 from = target.localScale;
                return p => target.localScale = from + (endValue - from) * p;
            });
        }

        /// <summary>
        /// The turn from one set of angles to another: Fast takes the short way round each axis,
        /// FastBeyond360 goes to the given angles as they are (so -360 is a full turn from 0).
        /// </summary>
        private static Vector3 Turn(Vector3 from, Vector3 to, RotateMode mode)
        {
            if (mode == RotateMode.FastBeyond360)
            {
                return to - from;
            }
            return new Vector3(ShortAngle(to.x - from.x), ShortAngle(to.y - from.y), ShortAngle(to.z - from.z));
        }

        private static float ShortAngle(float a)
        {
            a %= 360f;
            if (a > 180f)
            {
                a -= 360f;
            }
            else if (a < -180f)
            {
                a += 360f;
            }
            return a;
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Adds the tween to the end of the sequence, which then plays it.
        /// </summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            DOTween.Adopt(t);
            s.Add(t);
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>
        /// The ease is kept, but every tween plays linear here.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        /// <summary>
        /// How many times the tween plays; -1 plays forever. Each loop starts over from the start.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }
    }
}
