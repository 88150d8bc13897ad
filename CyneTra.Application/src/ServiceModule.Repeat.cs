/*
 * Registers application services with the Unity container through Prism and publishes that
 * container as BaseService.Container. Static helpers then resolve MessageService or
 * HoloViewService by name and forward messages or inspection drawings to them. RegisterTypes has
 * to run before any helper, because every helper reads BaseService.Container.
 */
using System.Linq;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using Unity;


namespace CyneTra.Application
{
	public class ServiceModule : IModule
	{
		private IUnityContainer m_pContainer;

		public void Initialize()
		{

		}

		public void RegisterTypes(IContainerRegistry containerRegistry)
		{
			// BaseService.Container is set before each resolve, and the resolved instances are
			// kept only in locals.
			m_pContainer = containerRegistry.GetContainer();
			containerRegistry.Register<IMessageService, MessageService>();
			BaseService.Container = m_pContainer;
			var service = m_pContainer.Resolve(typeof(MessageService), "MessageService") as MessageService;


			containerRegistry.Register<IHoloViewService, HoloViewService>();
			BaseService.Container = m_pContainer;
			var holoViewService = m_pContainer.Resolve(typeof(HoloViewService), "HoloViewService") as HoloViewService;

			containerRegistry.Register<IAppService, AppService>();
			BaseService.Container = m_pContainer;
			var coreService = m_pContainer.Resolve(typeof(AppService), "AppService") as AppService;


			containerRegistry.Register<IProjectService, ProjectService>();
			BaseService.Container = m_pContainer;
			// Resolving ProjectService runs one of its constructors, which stores the instance
			// returned by ProjectService.GetInstance.
			var projectService = m_pContainer.Resolve(typeof(ProjectService), "ProjectService") as ProjectService;

		}

		public void OnInitialized(IContainerProvider containerProvider)
		{

		}

		public static void ShowMsg(string message, MessageCategory category = MessageCategory.Information, object data = null)
		{
			// The service is resolved by name on each call rather than cached.
			var service = BaseService.Container.Resolve(typeof(MessageService), "MessageService") as MessageService;
			service.Show(message, category, data);
		}

		public static void ShowMsg(MsgInfo pMsgInfo)
		{
			var service = BaseService.Container.Resolve(typeof(MessageService), "MessageService") as MessageService;
			service.Show(pMsgInfo);
		}

		public static void ShowMsgs(System.Collections.Generic.IEnumerable<MsgInfo> messages)
		{
			// A null sequence, or one holding only nulls, shows nothing and never resolves the
			// service.
			if (messages == null) return;

			var pList = new System.Collections.Generic.List<MsgInfo>(
				from message in messages where message != null select message);
			if (pList.Count < 1) return;

			var service = BaseService.Container.Resolve(typeof(MessageService), "MessageService") as MessageService;
			// The cast makes overload resolution use the IReadOnlyList<MsgInfo> parameter type.
			service.Show((System.Collections.Generic.IReadOnlyList<MsgInfo>)pList);
		}

		public static void ClearMessage()
		{
			var service = BaseService.Container.Resolve(typeof(MessageService), "MessageService") as MessageService;
			service.ClearMessage();
		}

		public static void DrawInspection(HoloViewInfo pHoloViewInfo)
		{
			var service = BaseService.Container.Resolve(typeof(HoloViewService), "HoloViewService") as HoloViewService;
			service.DrawInspection(pHoloViewInfo);
		}

		public static void DrawManholeInspection(HoloViewInfo pHoloViewInfo)
		{
			var service = BaseService.Container.Resolve(typeof(HoloViewService), "HoloViewService") as HoloViewService;
			service.DrawInspection(pHoloViewInfo);
		}
	}
}
