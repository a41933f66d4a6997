/*
 * Forwards the animator members it overrides to a wrapped native animator, each call guarded so
 * that a missing animator gives defaults: 0 for duration and delay, false for IsRunning, an empty
 * list for Listeners, and no action otherwise.
 */
using System;
using System.Collections.Generic;
using Android.Animation;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid
{
    /// <summary>
    /// Wraps the platform circular reveal: every animator call goes to the native animator, which
    /// is also held strongly, as ArcAnimator does with its ValueAnimator, so it lives as long as
    /// this object.
    /// </summary>
    public class SupportAnimatorLollipop : SupportAnimator
    {
        private WeakReference<Animator> _native;

        private Animator _nativeHold;

        public SupportAnimatorLollipop(Animator native, IRevealAnimator target) : base(target)
        {
            // The strong reference keeps the native animator alive as long as this wrapper, so the
            // weak reference resolves for that whole time.
            _nativeHold = native;
            _native = new WeakReference<Animator>(native);
        }

        private Animator Native
        {
            get
            {
                _native.TryGetTarget(out Animator animator);
                return animator;
            }
        }

        public override long StartDelay
        {
            get { return Native?.StartDelay ?? 0; }
            set { if (Native != null) Native.StartDelay = value; }
        }

        public override long Duration => Native?.Duration ?? 0;

        public override Animator SetDuration(long duration)
        {
            Native?.SetDuration(duration);
            // Returns the wrapper, not the native animator, so chained calls keep going through
            // it.
            return this;
        }

        public override void SetInterpolator(ITimeInterpolator value) => Native?.SetInterpolator(value);

        public override void AddListener(IAnimatorListener listener) => Native?.AddListener(listener);

        public override void RemoveListener(IAnimatorListener listener) => Native?.RemoveListener(listener);

        public override void RemoveAllListeners() => Native?.RemoveAllListeners();

        /// <summary>
        /// Without a native animator a new empty list is returned, so listeners added to it are not
        /// kept.
        /// </summary>
        public override IList<IAnimatorListener> Listeners => Native?.Listeners ?? new List<IAnimatorListener>();

        public override bool IsRunning => Native != null && Native.IsRunning;

        public override void Start() => Native?.Start();

        public override void Cancel() => Native?.Cancel();

        public override void End() => Native?.End();

        public override void SetupStartValues() => Native?.SetupStartValues();
    }
}
