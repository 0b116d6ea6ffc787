// Stand-in for MvvmCross 5's Messenger plugin: a hub that delivers published messages synchronously to the live subscribers of the message type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    /// <summary>
    /// Keeps the delivery action alive for a weak subscription. Disposing it unsubscribes.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _disposeMe;
        // Only held so that a weakly subscribed action lives as long as this token.
        private readonly object _deliveryAction;

        internal MvxSubscriptionToken(Guid id, Action disposeMe, object deliveryAction)
        {
            Id = id;
            _disposeMe = disposeMe;
            _deliveryAction = deliveryAction;
        }

        internal Guid Id { get; }

        public void Dispose()
        {
            _disposeMe();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionId)
            where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message)
            where TMessage : MvxMessage;
    }

    /// <summary>
    /// Subscriptions are kept per message type: a strong one as the action, a weak one as a
    /// WeakReference to it. The token holds the action strongly, so a weak subscription ends once
    /// its token is collected. The tag is not used.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, object>> _subscriptions = new Dictionary<Type, Dictionary<Guid, object>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            var id = Guid.NewGuid();
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var subscriptions))
                    _subscriptions[typeof(TMessage)] = subscriptions = new Dictionary<Guid, object>();
                subscriptions[id] = reference == MvxReference.Strong ? deliveryAction : (object)new WeakReference(deliveryAction);
            }
            return new MvxSubscriptionToken(id, () => Remove(typeof(TMessage), id), deliveryAction);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionId)
            where TMessage : MvxMessage
        {
            Remove(typeof(TMessage), subscriptionId.Id);
        }

        public void Publish<TMessage>(TMessage message)
            where TMessage : MvxMessage
        {
            List<KeyValuePair<Guid, object>> subscriptions;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var current))
                    return;
                subscriptions = current.ToList();
            }

            foreach (var subscription in subscriptions)
            {
                var target = subscription.Value is WeakReference weakAction ? weakAction.Target : subscription.Value;
                if (target is Action<TMessage> deliveryAction)
                    deliveryAction(message);
                else
                    Remove(typeof(TMessage), subscription.Key);
            }
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(messageType, out var subscriptions))
                    subscriptions.Remove(id);
            }
        }
    }
}
