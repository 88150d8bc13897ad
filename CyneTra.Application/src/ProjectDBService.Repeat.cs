/*
 * Keeps the most recently constructed instance in a static field for GetInstance; both
 * constructors overwrite it, and the parameterless one leaves the event aggregator unset.
 */
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using TelraTec.Model.Interface;
using Prism.Events;

namespace CyneTra.Application
{
	public class ProjectDBService : BaseService, IProjectDBService
	{
		private IEventAggregator m_pEventAggregator;

		private static ProjectDBService m_pService = null;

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
