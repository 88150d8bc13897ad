/*
 * Button whose click brings the property dock pane forward through DockPanePropertyViewModel.Show.
 */
using ArcGIS.Desktop.Framework.Contracts;

namespace CyneTra.ArcGISProUI
{
    internal class DockPaneProperty_ShowButton : Button
    {
        protected override void OnClick()
        {
            DockPanePropertyViewModel.Show();
        }
    }
}
