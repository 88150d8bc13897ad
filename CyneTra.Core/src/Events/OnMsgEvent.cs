/*
 * Prism pub-sub event whose subscribers receive a MsgInfo payload.
 */
using CyneTra.Core.Info;
using Prism.Events;

namespace CyneTra.Core.Events;

public class OnMsgEvent : PubSubEvent<MsgInfo>
{
}
