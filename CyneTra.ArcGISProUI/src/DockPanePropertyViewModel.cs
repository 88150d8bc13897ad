/*
 * Dock pane view model. Show finds the pane by its ID and activates it, and Heading is a bound
 * title that raises change notification through SetProperty.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

namespace CyneTra.ArcGISProUI
{
    internal class DockPanePropertyViewModel : DockPane
    {
        private const string _dockPaneID = "CyneTra_ArcGISProUI_DockPaneProperty";

        protected DockPanePropertyViewModel() { }

        internal static void Show()
        {
            DockPane pane = FrameworkApplication.DockPaneManager.Find(_dockPaneID);
            // An unregistered ID makes Show do nothing.
            if (pane == null)
                return;

            pane.Activate();
        }

        private string _heading = "Asset Property";
        public string Heading
        {
            get { return _heading; }
            set
            {
                SetProperty(ref _heading, value, () => Heading);
            }
        }
    }
}
