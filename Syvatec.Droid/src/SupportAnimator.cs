using System;
using Android.Animation;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid
{
    /// <summary>
    /// A reveal animator bound to the layout that clips the revealed view; the layout is held
    /// weakly, so the animator does not keep a removed layout alive.
    /// </summary>
    public abstract class SupportAnimator : Animator
    {
        protected WeakReference<IRevealAnimator> _target;

        protected SupportAnimator(IRevealAnimator target)
        {
            _target = new WeakReference<IRevealAnimator>(target);
        }
    }
}
