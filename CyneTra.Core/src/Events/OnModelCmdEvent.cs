/*
 * Prism pub-sub event whose subscribers receive a ModelCmdInfo payload.
 */
using CyneTra.Core.Water;
using Prism.Events;

namespace CyneTra.Core.Events;

public class OnModelCmdEvent : PubSubEvent<ModelCmdInfo>
{
}
