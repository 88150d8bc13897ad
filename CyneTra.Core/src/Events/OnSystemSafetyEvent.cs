/*
 * Prism pub-sub event whose subscribers receive a FireflowOption payload.
 */
using CyneTra.Core.Water;
using Prism.Events;

namespace CyneTra.Core.Events;

public class OnSystemSafetyEvent : PubSubEvent<FireflowOption>
{
}
