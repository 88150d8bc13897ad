using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using GP = ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Editing;
using ArcGIS.Core.Internal.CIM;
using System.Windows.Controls;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Desktop.Core;

namespace CyneTra.ArcGISProUI
{
  /// <summary>
  /// A dockpane's view model is a specialized presenter class that has various responsibilities:
  /// - providing view properties to be used by the dockpane view for data binding
  /// - handling presentation logic of the dockpane view
  /// - performing validation 
  /// - participate in communicating with the back-end systems to retrieve or send data
  /// to via the Controller for this module.
  /// <para>
  /// To see a code sample that uses this DockPane, please visit https://github.com/Esri/arcgis-pro-sdk/wiki/ProGuide-Embedding-in-a-Pane
  /// </para> 
  /// </summary>
  internal class DocPaneProfileViewModel : ArcGIS.Desktop.Framework.Contracts.DockPane
  {
    /// <summary>
    /// These IDs must match the dock pane and menu IDs the add-in registers; otherwise Find returns
    /// null and Show, Hide and SetTitle do nothing.
    /// </summary>
    private const string _dockPaneID = "CyneTra_ArcGISProUI_DocPaneProfile";
    private const string _menuID = "CyneTra_ArcGISProUI_DocPaneProfile_Menu";

    protected DocPaneProfileViewModel()
    {
    }

    /// <summary>
    /// Show the DockPane.
    /// </summary>
    internal static void Show()
    {
      var pPane = FrameworkApplication.DockPaneManager.Find(_dockPaneID);
      if (pPane == null)
        return;

      // Activate brings the pane forward and creates its content if it is not open yet.
      pPane.Activate();
    }
    internal static void Hide()
    {
      var pPane = FrameworkApplication.DockPaneManager.Find(_dockPaneID);
      if (pPane == null)
        return;

      pPane.Hide();
    }
    //only for the start time
    public static void SetTitle(string sTitle)
    {
      var pPane = FrameworkApplication.DockPaneManager.Find(_dockPaneID);
      if (pPane == null)
        return;

      pPane.Caption = sTitle;
    }

    private string _heading = "My DockPane";
    /// <summary>
    /// Text shown near the top of the DockPane.
    /// </summary>
    public string Heading
    {
      get => _heading;
      // SetProperty raises change notification so the bound heading refreshes.
      set => SetProperty(ref _heading, value, () => Heading);
    }
    public string BurgerButtonTooltip => "Options";

    /// <summary>
    /// A new context menu is built from _menuID on every read of this property.
    /// </summary>
    public ContextMenu BurgerButtonMenu => FrameworkApplication.CreateContextMenu(_menuID);
  }

  /// <summary>
  /// Button implementation to show the DockPane.
  /// </summary>
  internal class DocPaneProfile_ShowButton : ArcGIS.Desktop.Framework.Contracts.Button
  {
    protected override void OnClick()
    {
      DocPaneProfileViewModel.Show();
    }
  }

  internal class DocPaneProfile_MenuButton : ArcGIS.Desktop.Framework.Contracts.Button
  {
    protected override void OnClick()
    {
    }
  }
}
