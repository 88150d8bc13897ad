// Stand-in for Prism namespaces that the code names in using lines but takes no member from
// (Prism, Prism.Mvvm, Prism.Commands, Prism.Common, Prism.Logging, Prism.Navigation,
// Prism.Services.Dialogs, Prism.Regions, Prism.Unity.Regions, Prism.Unity.Wpf): each holds one
// empty type of the library so that the namespace exists.
namespace Prism
{
    public interface IActiveAware { }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase { }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase { }
}

namespace Prism.Common
{
    public static class UriParsingHelper { }
}

namespace Prism.Logging
{
    public interface ILoggerFacade { }
}

namespace Prism.Navigation
{
    public interface INavigationParameters { }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogService { }
}

namespace Prism.Regions
{
    public interface IRegionManager { }
}

namespace Prism.Unity.Regions
{
    public static class UnityRegionNavigationContentLoader { }
}

namespace Prism.Unity.Wpf
{
    public static class PrismBootstrapperExtensions { }
}
