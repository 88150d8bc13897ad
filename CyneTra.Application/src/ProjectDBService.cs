/*
 * Keeps the most recently constructed ProjectDBService in a static field that GetInstance returns,
 * and stores the event aggregator when one is injected.
 */
using CyneTra.Core.Info;
using Prism.Events;

namespace CyneTra.Application
{
    public class ProjectDBService : BaseService, IProjectDBService
    {
        private IEventAggregator m_pEventAggregator;
        private static ProjectDBService m_pService;

        /// <summary>
        /// Returns null until a constructor has run. Each new construction replaces the stored
        /// instance.
        /// </summary>
        public static ProjectDBService GetInstance()
        {
            return m_pService;
        }

        public ProjectDBService(IEventAggregator eventAggregator)
        {
            m_pEventAggregator = eventAggregator;

            m_pService = this;
        }

        public ProjectDBService()
        {
            m_pService = this;
        }
    }
}
