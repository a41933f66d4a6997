// Stand-in for the Android platform, written for this project: Android.Animation and Android.Views.Animations.
// Animators run to their end at once: Start() tells the start listeners, and the next UI-thread message sets the
// final value, tells the update listeners and then the end listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Animation
{
    public interface ITimeInterpolator : IJavaObject { }
    public interface ITypeEvaluator : IJavaObject { }

    public abstract class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener : IJavaObject
        {
            void OnAnimationStart(Animator animation); void OnAnimationEnd(Animator animation);
            void OnAnimationCancel(Animator animation); void OnAnimationRepeat(Animator animation);
        }
        readonly List<IAnimatorListener> _listeners = new List<IAnimatorListener>();
        protected Animator() { }
        protected Animator(IntPtr h, JniHandleOwnership t) : base(h, t) { }
        public abstract long Duration { get; }
        public abstract Animator SetDuration(long duration);
        public abstract void SetInterpolator(ITimeInterpolator value);
        public abstract long StartDelay { get; set; }
        public abstract bool IsRunning { get; }
        public virtual ITimeInterpolator Interpolator => null;
        public virtual IList<IAnimatorListener> Listeners => _listeners.ToList();
        public virtual void AddListener(IAnimatorListener listener) { if (listener != null) _listeners.Add(listener); }
        public virtual void RemoveListener(IAnimatorListener listener) => _listeners.Remove(listener);
        public virtual void RemoveAllListeners() => _listeners.Clear();
        public virtual void Start() { }
        public virtual void Cancel() { }
        public virtual void End() { }
        public virtual void SetupStartValues() { }
        public virtual void SetTarget(Java.Lang.Object target) { }
        protected void NotifyStart() { foreach (var l in _listeners.ToList()) l.OnAnimationStart(this); }
        protected void NotifyEnd() { foreach (var l in _listeners.ToList()) l.OnAnimationEnd(this); }
        protected void NotifyCancel() { foreach (var l in _listeners.ToList()) l.OnAnimationCancel(this); }
        public event EventHandler AnimationEnd { add => AddListener(new Relay(this, 1, value)); remove => RemoveRelay(1, value); }
        void RemoveRelay(int kind, EventHandler h) { var r = Listeners.OfType<Relay>().FirstOrDefault(x => x.Kind == kind && x.Handler == h); if (r != null) RemoveListener(r); }
        sealed class Relay : Java.Lang.Object, IAnimatorListener
        {
            readonly Animator _sender; public readonly int Kind; public readonly EventHandler Handler;
            public Relay(Animator s, int k, EventHandler h) { _sender = s; Kind = k; Handler = h; }
            void Fire(int k) { if (k == Kind) Handler?.Invoke(_sender, EventArgs.Empty); }
            public void OnAnimationStart(Animator a) => Fire(0); public void OnAnimationEnd(Animator a) => Fire(1);
            public void OnAnimationCancel(Animator a) => Fire(2); public void OnAnimationRepeat(Animator a) => Fire(3);
        }
    }

    public class ValueAnimator : Animator
    {
        public interface IAnimatorUpdateListener : IJavaObject { void OnAnimationUpdate(ValueAnimator animation); }
        readonly List<IAnimatorUpdateListener> _updates = new List<IAnimatorUpdateListener>();
        Java.Lang.Object[] _values = new Java.Lang.Object[0];
        ITimeInterpolator _interpolator;
        long _duration = 300; bool _running; object _run;
        public ValueAnimator() { }
        public static ValueAnimator OfFloat(params float[] values) { var a = new ValueAnimator(); a.SetFloatValues(values); return a; }
        public static ValueAnimator OfInt(params int[] values) { var a = new ValueAnimator(); a.SetIntValues(values); return a; }
        /// <summary>
        /// The evaluator is ignored in this stub, since the value only jumps from the first to the
        /// last object. Android uses it to compute each frame's value between the given objects.
        /// </summary>
        public static ValueAnimator OfObject(ITypeEvaluator evaluator, params Java.Lang.Object[] values) { var a = new ValueAnimator(); a.SetObjectValues(values); return a; }
        public virtual void SetFloatValues(params float[] values) { _values = values.Select(v => (Java.Lang.Object)new Java.Lang.Float(v)).ToArray(); AnimatedValue = _values.FirstOrDefault(); }
        public virtual void SetIntValues(params int[] values) { _values = values.Select(v => (Java.Lang.Object)new Java.Lang.Integer(v)).ToArray(); AnimatedValue = _values.FirstOrDefault(); }
        public virtual void SetObjectValues(params Java.Lang.Object[] values) { _values = values ?? new Java.Lang.Object[0]; AnimatedValue = _values.FirstOrDefault(); }
        public Java.Lang.Object AnimatedValue { get; private set; }
        public float AnimatedFraction { get; private set; }
        public override long Duration => _duration;
        public override Animator SetDuration(long duration) { _duration = duration; return this; }
        public override void SetInterpolator(ITimeInterpolator value) => _interpolator = value;
        public override ITimeInterpolator Interpolator => _interpolator;
        public override long StartDelay { get; set; }
        public override bool IsRunning => _running;
        public void AddUpdateListener(IAnimatorUpdateListener listener) { if (listener != null) _updates.Add(listener); }
        public override void Start()
        {
            if (_running) return;
            _running = true;
            AnimatedFraction = 0; AnimatedValue = _values.FirstOrDefault();
            NotifyStart();
            var run = _run = new object();
            // The animator finishes on the next main-Looper message, whatever Duration, StartDelay
            // or the interpolator say. Android, by contrast, waits out the start delay and then
            // steps the value frame by frame over Duration.
            Looper.MainLooper.Post(() => { if (_run == run) Finish(); });
        }
        public override void End() { if (!_running) Start(); Finish(); }
        public override void Cancel() { if (!_running) return; _running = false; _run = null; NotifyCancel(); NotifyEnd(); }
        void Finish()
        {
            if (!_running) return;
            _running = false; _run = null;
            AnimatedFraction = 1; AnimatedValue = _values.LastOrDefault();
            ApplyValue();
            // Update listeners are called exactly once, with AnimatedFraction 1 and the last
            // value. On Android they are called on every frame with the interpolated value.
            foreach (var u in _updates.ToList()) u.OnAnimationUpdate(this);
            NotifyEnd();
        }
        protected virtual void ApplyValue() { }
    }

    /// <summary>Sets the named property of the target to the last value when it ends.</summary>
    public sealed class ObjectAnimator : ValueAnimator
    {
        public Java.Lang.Object Target { get; set; }
        public string PropertyName { get; set; }
        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) { var a = new ObjectAnimator { Target = target, PropertyName = propertyName }; a.SetFloatValues(values); return a; }
        public override void SetTarget(Java.Lang.Object target) => Target = target;
        protected override void ApplyValue()
        {
            if (Target == null || PropertyName == null || AnimatedValue == null) return;
            var t = Target.GetType(); const BindingFlags f = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase;
            var p = t.GetProperty(PropertyName, f);
            if (p != null && p.CanWrite) { p.SetValue(Target, JavaConvert.FromJavaObject(AnimatedValue, p.PropertyType)); return; }
            var m = t.GetMethods(f).FirstOrDefault(x => string.Equals(x.Name, "Set" + PropertyName, StringComparison.OrdinalIgnoreCase) && x.GetParameters().Length == 1);
            m?.Invoke(Target, new[] { JavaConvert.FromJavaObject(AnimatedValue, m.GetParameters()[0].ParameterType) });
        }
    }

    public sealed class AnimatorSet : Animator
    {
        readonly List<Animator> _children = new List<Animator>();
        long _duration = -1; bool _running; object _run;
        public override long Duration => _duration;
        public override Animator SetDuration(long duration) { _duration = duration; foreach (var c in _children) c.SetDuration(duration); return this; }
        public override void SetInterpolator(ITimeInterpolator value) { foreach (var c in _children) c.SetInterpolator(value); }
        public override long StartDelay { get; set; }
        public override bool IsRunning => _running;
        public override void Start()
        {
            if (_running) return;
            _running = true; NotifyStart();
            var run = _run = new object();
            // Every child is ended together on the next message, whatever its order or timing.
            // Android's AnimatorSet plays its children in the sequence and with the delays set up
            // for them.
            Looper.MainLooper.Post(() => { if (_run == run) End(); });
        }
        public override void End()
        {
            if (!_running) { _running = true; NotifyStart(); }
            _run = null;
            foreach (var c in _children.ToList()) c.End();
            _running = false; NotifyEnd();
        }
        public override void Cancel() { if (!_running) return; _run = null; foreach (var c in _children.ToList()) c.Cancel(); _running = false; NotifyCancel(); NotifyEnd(); }
    }

    /// <summary>
    /// This stub has no Evaluate method, unlike Android's ArgbEvaluator, which blends two ARGB
    /// colours channel by channel.
    /// </summary>
    public sealed class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator
    {
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator : Android.Animation.ITimeInterpolator { }
    public class BaseInterpolator : Java.Lang.Object, IInterpolator { public virtual float GetInterpolation(float input) => input; }
    public class LinearInterpolator : BaseInterpolator { public LinearInterpolator() { } }
    public class AccelerateInterpolator : BaseInterpolator
    {
        readonly float _f = 1; public AccelerateInterpolator() { }
        public override float GetInterpolation(float t) => (float)Math.Pow(t, 2 * _f);
    }
    public class DecelerateInterpolator : BaseInterpolator
    {
        readonly float _f = 1; public DecelerateInterpolator() { }
        public override float GetInterpolation(float t) => (float)(1 - Math.Pow(1 - t, 2 * _f));
    }
    public class AccelerateDecelerateInterpolator : BaseInterpolator { public override float GetInterpolation(float t) => (float)(Math.Cos((t + 1) * Math.PI) / 2 + 0.5); }
    public class AnticipateInterpolator : BaseInterpolator
    {
        readonly float _k = 2; public AnticipateInterpolator() { } public AnticipateInterpolator(float tension) { _k = tension; }
        public override float GetInterpolation(float t) => t * t * ((_k + 1) * t - _k);
    }
    public class OvershootInterpolator : BaseInterpolator
    {
        readonly float _k = 2; public OvershootInterpolator() { } public OvershootInterpolator(float tension) { _k = tension; }
        public override float GetInterpolation(float t) { t -= 1; return t * t * ((_k + 1) * t + _k) + 1; }
    }
    public class AnticipateOvershootInterpolator : BaseInterpolator
    {
        public AnticipateOvershootInterpolator() { }
        public override float GetInterpolation(float t) => t < 0.5f ? new AnticipateInterpolator(3).GetInterpolation(t * 2) / 2 : (new OvershootInterpolator(3).GetInterpolation(t * 2 - 1) + 1) / 2;
    }
    public class BounceInterpolator : BaseInterpolator
    {
        static float B(float t) => t * t * 8f;
        public override float GetInterpolation(float t) { t *= 1.1226f; return t < 0.3535f ? B(t) : t < 0.7408f ? B(t - 0.54719f) + 0.7f : t < 0.9644f ? B(t - 0.8526f) + 0.9f : B(t - 1.0435f) + 0.95f; }
    }
}
