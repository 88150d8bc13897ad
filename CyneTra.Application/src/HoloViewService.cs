/*
 * Holds the current HoloViewInfo and announces draw-inspection requests on two channels: the
 * static DrawInspectionRequested event and, when an event aggregator was injected, the Prism
 * OnDrawInspectionEvent. Both constructors seed a default HoloViewInfo and register themselves as
 * the static instance, so GetInstance returns the most recently constructed service.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using Prism.Events;
using System;
using Unity;

namespace CyneTra.Application
{
    public class HoloViewService : BaseService, IHoloViewService
    {
        private IEventAggregator m_pEventAggregator;

        public HoloViewInfo HoloViewInfo { get; set; }

        public static event Action<HoloViewInfo> DrawInspectionRequested;


        static HoloViewService m_pService;
        public static HoloViewService GetInstance() { return m_pService; }

        public void DrawInspection(HoloViewInfo pHoloViewInfo)
        {
            // The info is stored before notifying, so handlers that read HoloViewInfo see the new
            // value.
            HoloViewInfo = pHoloViewInfo;

            DrawInspectionRequested?.Invoke(pHoloViewInfo);


            // Notify subscribers who use the event bus
            if (m_pEventAggregator != null)
            {
                // The parameterless constructor leaves the aggregator null, and in that case only
                // the static event fires.
                var evt = m_pEventAggregator.GetEvent<OnDrawInspectionEvent>();
                evt.Publish(pHoloViewInfo);
            }
        }

        public HoloViewService(IEventAggregator eventAggregator)
        {
            HoloViewInfo = new HoloViewInfo(new Inspection(), new FaultViewPipe(), true);
            m_pEventAggregator = eventAggregator;
            m_pService = this;
        }

        public HoloViewService()
        {
            HoloViewInfo = new HoloViewInfo(new Inspection(), new FaultViewPipe(), true);
            m_pEventAggregator = null;
            m_pService = this;
        }
    }
}
