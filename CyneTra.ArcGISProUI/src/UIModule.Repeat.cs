/*
 * Prism module that registers UIService as the IUIService implementation and hands the Unity
 * container to BaseService.
 */
using System.ComponentModel;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;

using CyneTra.Core.Interface;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Windows.Threading;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Framework.Events;

namespace CyneTra.ArcGISProUI
{   
    public class UIModule : IModule 
    {
        private IUnityContainer m_pContainer;

        public void Initialize()
        {

        }

        /// <summary>
        /// Prism
        /// 注册服务
        /// </summary>
        /// <param name="containerRegistry"></param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_pContainer = containerRegistry.GetContainer();
            containerRegistry.Register<IUIService, UIService>();

            // Container is set through the type name, so it is a static shared by BaseService
            // code.
            CyneTra.Application.BaseService.Container = m_pContainer;

            // Resolving builds a UIService, whose constructor subscribes to the message,
            // inspection and model command events.
            var aUIService = (UIService)m_pContainer.Resolve(typeof(UIService), "UIService");
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {

        }
    }
}
