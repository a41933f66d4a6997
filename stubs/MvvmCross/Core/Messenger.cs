// Replacement for MvvmCross written for this project: the Messenger plugin (publish/subscribe by message type).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    /// <summary>Disposing the token unsubscribes. A weak subscription stays alive while its token (which holds
    /// the delivery delegate) or the delegate's target is alive.</summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        readonly Action _disposeMe;
        readonly object[] _dependentObjects;

        public MvxSubscriptionToken(Guid id, Action disposeMe, params object[] dependentObjects)
        {
            Id = id;
            _disposeMe = disposeMe;
            _dependentObjects = dependentObjects;
        }

        public Guid Id { get; }

        public void Dispose() => _disposeMe();
    }

    public enum MvxReference { Weak, Strong }

    public interface IMvxMessenger
    {
        /// <summary>Delivery is synchronous on the publishing thread.</summary>
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>Messages go to the subscribers of their concrete type (message.GetType()).</summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        sealed class Subscription
        {
            public Guid Id;
            public Delegate Strong;
            public WeakReference WeakTarget;
            public MethodInfo Method;

            /// <summary>The delegate to call, or null when its weakly held target is gone.</summary>
            public Action<object> Deliverer()
            {
                if (Strong != null) return m => Invoke(Strong.Target, Strong.GetMethodInfo(), m);
                var target = WeakTarget.Target;
                if (target == null) return null;
                return m => Invoke(target, Method, m);
            }

            static void Invoke(object target, MethodInfo method, object message)
            {
                try { method.Invoke(target, new[] { message }); }
                catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();

        /// <summary>
        /// The tag is not kept in this stub; in MvvmCross it only labels the subscription for the
        /// hub's tag queries and does not filter delivery.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            if (deliveryAction == null) throw new ArgumentNullException(nameof(deliveryAction));
            var subscription = new Subscription { Id = Guid.NewGuid() };
            // A static method or a weak reference to nothing cannot die: hold it strongly.
            if (reference == MvxReference.Strong || deliveryAction.Target == null) subscription.Strong = deliveryAction;
            else { subscription.WeakTarget = new WeakReference(deliveryAction.Target); subscription.Method = deliveryAction.GetMethodInfo(); }
            // Here a weak subscription lives as long as the delivery target, even after its token
            // is dropped; in MvvmCross the hub holds the delegate itself weakly, so the
            // subscription ends once the token is collected.
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list)) _subscriptions[typeof(TMessage)] = list = new List<Subscription>();
                list.Add(subscription);
            }
            return new MvxSubscriptionToken(subscription.Id, () => Unsubscribe(typeof(TMessage), subscription.Id), deliveryAction);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            if (subscriptionToken != null) Unsubscribe(typeof(TMessage), subscriptionToken.Id);
        }

        void Unsubscribe(Type messageType, Guid id)
        {
            lock (_subscriptions)
                if (_subscriptions.TryGetValue(messageType, out var list)) list.RemoveAll(s => s.Id == id);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            var deliverers = new List<Action<object>>();
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(message.GetType(), out var list)) return;
                foreach (var subscription in list.ToList())
                {
                    var deliverer = subscription.Deliverer();
                    if (deliverer == null) list.Remove(subscription);
                    else deliverers.Add(deliverer);
                }
            }
            foreach (var deliver in deliverers) deliver(message);
        }
    }
}
