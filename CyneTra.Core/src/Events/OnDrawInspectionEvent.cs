/*
 * Prism pub-sub event whose subscribers receive a HoloViewInfo payload.
 */
using CyneTra.Core.Info;
using Prism.Events;

namespace CyneTra.Core.Events;

public class OnDrawInspectionEvent : PubSubEvent<HoloViewInfo>
{
}
