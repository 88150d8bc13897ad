/*
 * Holds the current HoloViewInfo and broadcasts inspection draw requests. DrawInspection stores
 * the info, raises the static DrawInspectionRequested event, then publishes OnDrawInspectionEvent
 * through Prism when an aggregator was injected. Every constructor registers itself as the static
 * instance, so GetInstance returns the most recently constructed service, or null before any
 * exists.
 */
using CyneTra.Core;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using Prism.Events;
using System;

namespace CyneTra.Application
{
    public class HoloViewService : BaseService, IHoloViewService
    {
        public HoloViewInfo HoloViewInfo { set; get; }
        private IEventAggregator? m_pEventAggregator;
        private static HoloViewService? m_pService = null;

        public static HoloViewService? GetInstance()
        {
            return m_pService;
        }

        public static event Action<HoloViewInfo>? DrawInspectionRequested;
        public void DrawInspection(HoloViewInfo pHoloViewInfo)
        {
            HoloViewInfo = pHoloViewInfo;

            DrawInspectionRequested?.Invoke(pHoloViewInfo);

            if (m_pEventAggregator == null) return;
            OnDrawInspectionEvent? eventRequest =
                m_pEventAggregator.GetEvent<OnDrawInspectionEvent>();
            eventRequest.Publish(pHoloViewInfo);
        }

        public HoloViewService(IEventAggregator eventAggregator)
        {
            HoloViewInfo = new HoloViewInfo(new Core.Survey.Inspection(), new Core.Survey.FaultViewPipe(), true, 0, true);

            m_pEventAggregator = eventAggregator;
            m_pService = this;
        }

        /// <summary>
        /// Without an aggregator, DrawInspection reaches only DrawInspectionRequested subscribers.
        /// </summary>
        public HoloViewService()
        {
            HoloViewInfo = new HoloViewInfo(new Core.Survey.Inspection(), new Core.Survey.FaultViewPipe(), true, 0, true);
            m_pService = this;
        }
    }
}
