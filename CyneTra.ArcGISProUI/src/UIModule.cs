using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity.Resolution;
using Prism.Unity;

namespace CyneTra.ArcGISProUI
{
  // 라이브러리 초기에 동적으로 로딩해주는 부분...
  // 이 부분에 프리즘 모듈을 등록하거나 모듈을 초기화 해줘야 프리즘 모듈을 사용할 수 있다.
  public class UIModule : IModule
  {
    /// <summary>
    /// All setup happens in RegisterTypes, so this method and OnInitialized stay empty.
    /// </summary>
    public void Initialize()
    {
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
      m_pContainer = containerRegistry.GetContainer();
      containerRegistry.Register<IUIService, UIService>();
      
      // The Unity container is published statically through BaseService so code outside Prism
      // injection can resolve from it.
      CyneTra.Application.BaseService.Container = m_pContainer;

      var uiService = (UIService)m_pContainer.Resolve(typeof(UIService), "UIService");
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
    }

    private Unity.IUnityContainer m_pContainer;
  }
}
