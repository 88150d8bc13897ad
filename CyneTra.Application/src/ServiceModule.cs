/*
 * Prism module that maps four service interfaces to their implementations in the Unity container
 * and publishes that container through the static BaseService.Container. It then exposes static
 * helpers that resolve MessageService or HoloViewService from that container for callers that have
 * no injection. RegisterTypes has to run first, because the helpers read BaseService.Container on
 * every call and keep no reference to a service.
 */
using System;
using System.Linq;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;

namespace CyneTra.Application
{
    //서비스 모듈은 모듈간 컴포넌트 의존성 해결하기 위해서 서비스 초기화 시점에 한 번만 로딩
    /// <summary>
    /// 서비스 모듈
    /// </summary>
    public class ServiceModule : IModule
    {
        private IUnityContainer m_pContainer;
        public void Initialize()
        {

        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_pContainer = containerRegistry.GetContainer();

            // Add all interfaces & implementations
            containerRegistry.Register<IMessageService, MessageService>();
            // Assigned before the resolve below so that services deriving from BaseService, as
            // ProjectService does, find the container already set when built; the same assignment
            // repeats before each later resolve.
            BaseService.Container = m_pContainer;
            var pMessageService = (MessageService)m_pContainer.Resolve(typeof(MessageService), "MessageService");

            containerRegistry.Register<IHoloViewService, HoloViewService>();
            BaseService.Container = m_pContainer;
            var pHoloViewService = (HoloViewService)m_pContainer.Resolve(typeof(HoloViewService), "HoloViewService");
            containerRegistry.Register<IAppService, AppService>();
            BaseService.Container = m_pContainer;
            var pAppService = (AppService)m_pContainer.Resolve(typeof(AppService), "AppService");

            containerRegistry.Register<IProjectService, ProjectService>();
            BaseService.Container = m_pContainer;
            // Either ProjectService constructor stores the new instance in its static field, so
            // after this line ProjectService.GetInstance returns it, and any later ProjectService
            // the container builds replaces that reference.
            var pProjectService = (ProjectService)m_pContainer.Resolve(typeof(ProjectService), "ProjectService");
        }   


        public void OnInitialized(IContainerProvider containerProvider)
        {

        }

        #region 인스턴스 연결

        /// <summary>
        /// 메세지 출력
        /// </summary>
        public static void ShowMsg(string message, MessageCategory category = MessageCategory.Warning, object data = null)
        {
            // The service is resolved anew on each call, so the message goes to whatever instance
            // the container hands out at that moment.
            var pMessageService = (MessageService)BaseService.Container.Resolve(typeof(MessageService), "MessageService");
            pMessageService.Show(message, category,  data);
        }

        /// <summary>
        /// 메세지 출력
        /// </summary>
        public static void ShowMsg(MsgInfo pMsgInfo)
        {
            var pMessageService = (MessageService)BaseService.Container.Resolve(typeof(MessageService), "MessageService");
            pMessageService.Show(pMsgInfo);
        }

        /// <summary>
        /// 여러 메세지 출력
        /// </summary>
        /// <remarks>
        /// null 항목을 제외하고 남은 메세지가 없으면 출력하지 않습니다.
        /// </remarks>
        public static void ShowMsgs(System.Collections.Generic.IEnumerable<MsgInfo> messages)
        {
            // A null sequence, or one whose items are all null, returns before anything is
            // resolved; for example [null, a, null] shows only a.
            if (messages == null) return;

            // ToList enumerates the input once, so a lazy sequence is not run again by both the
            // count check and the Show call.
            var valid = messages.Where(m => m != null).ToList();
            if (valid.Count < 1) return;

            var pMessageService = (MessageService)BaseService.Container.Resolve(typeof(MessageService), "MessageService");
            // The Show overload that takes a read-only list passes all messages in one call.
            pMessageService.Show(valid);
        }

        /// <summary>
        /// 메세지 초기화.
        /// </summary>
        public static void ClearMessage()
        {
            var pMessageService = (MessageService)BaseService.Container.Resolve(typeof(MessageService), "MessageService");
            pMessageService.ClearMessage();
        }


        #region HoloView Service Adapter

        public static void DrawInspection(HoloViewInfo pHoloViewInfo)
        {
            var pHoloView = (HoloViewService)BaseService.Container.Resolve(typeof(HoloViewService), "HoloViewService");
            pHoloView.DrawInspection(pHoloViewInfo);
        }
            
        /// <summary>
        /// Forwards to the same DrawInspection method as the helper above, so both draw identically
        /// for the same HoloViewInfo.
        /// </summary>
        public static void DrawManholeInspection(HoloViewInfo pHoloViewInfo)
        {
            var pHoloView = (HoloViewService)BaseService.Container.Resolve(typeof(HoloViewService), "HoloViewService");
            pHoloView.DrawInspection(pHoloViewInfo);
        }

        #endregion
        #endregion
    }
}
