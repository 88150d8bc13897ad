/*
 * The view model of the Data Explorer dock pane, plus a button that brings the pane forward. Show
 * finds the pane by its fixed ID through the framework's DockPaneManager and activates it, doing
 * nothing when no pane is registered under that ID.
 */
using ArcGIS.Desktop.Framework.Contracts;

namespace CyneTra.ArcGISProUI
{
    internal class DockPaneDataViewModel : DockPane
    {
        /// <summary>
        /// Show finds the pane only by this exact ID string.
        /// </summary>
        private const string _dockPaneID = "CyneTra_ArcGISProUI_DockPaneData";

        private string _heading = "Data Explorer";

        protected DockPaneDataViewModel() { }

        internal static void Show()
        {
            var pane = ArcGIS.Desktop.Framework.FrameworkApplication.DockPaneManager.Find(_dockPaneID);
            if (pane == null)
                return;
            pane.Activate();
        }

        public string Heading
        {
            get { return _heading; }
            set
            {
                // SetProperty updates the field and raises the property-change notification for
                // any binding on Heading.
                SetProperty(ref _heading, value, () => Heading);
            }
        }
    }

    /// <summary>
    /// Button implementation to show the DockPane.
    /// </summary>
    internal class DockPaneData_ShowButton : Button
    {
        protected override void OnClick()
        {
            DockPaneDataViewModel.Show();
        }
    }
}
