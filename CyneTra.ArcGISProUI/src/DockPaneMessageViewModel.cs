using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// The message pane (CyneTra_ArcGISProUI_DockPaneMessage): messages, validations and script run
    /// output that the services publish.
    /// </summary>
    internal class DockPaneMessageViewModel : DockPane
    {
        private const string _dockPaneID = "CyneTra_ArcGISProUI_DockPaneMessage";

        protected DockPaneMessageViewModel() { }

        /// <summary>
        /// Activates the pane. Does nothing if it is not found.
        /// </summary>
        internal static void Show()
        {
            DockPane pane = FrameworkApplication.DockPaneManager.Find(_dockPaneID);
            if (pane == null)
                return;
            pane.Activate();
        }
    }
}
