// Stand-in for Prism.Events (Prism library): an event aggregator whose events publish to their subscribers.
namespace Prism.Events
{
    /// <summary>Hands out one shared instance of each event type.</summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> m_pEvents = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (m_pEvents)
            {
                if (!m_pEvents.TryGetValue(typeof(TEventType), out EventBase pEvent))
                {
                    pEvent = new TEventType();
                    m_pEvents[typeof(TEventType)] = pEvent;
                }
                return (TEventType)pEvent;
            }
        }
    }

    public abstract class EventBase
    {
    }

    /// <summary>Identifies one subscription.</summary>
    public sealed class SubscriptionToken
    {
    }

    /// <summary>An event carrying a payload of type <typeparamref name="TPayload"/>.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> m_pSubscribers =
            new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        /// <summary>Adds a subscriber; it is called on the publisher's thread.</summary>
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            ArgumentNullException.ThrowIfNull(action);
            var pToken = new SubscriptionToken();
            lock (m_pSubscribers) m_pSubscribers.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(pToken, action));
            return pToken;
        }

        /// <summary>Calls every subscriber, in subscription order, with the payload.</summary>
        public void Publish(TPayload payload)
        {
            KeyValuePair<SubscriptionToken, Action<TPayload>>[] pSubscribers;
            lock (m_pSubscribers) pSubscribers = m_pSubscribers.ToArray();
            foreach (var pSubscriber in pSubscribers) pSubscriber.Value(payload);
        }
    }
}
