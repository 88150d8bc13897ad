/*
 * Ribbon button that makes sure a map exists, creating one with its own pane when no map view is
 * active. It then looks for a Model.gdb folder in the project folder. If that folder is found, the
 * user may reload the existing twin layers. Otherwise a new twin project is created on that map.
 */
using System;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.CIM;
using CyneTra.Core.Info;
using CyneTra.Core.Data;
using CyneTra.Core.Common;
using CyneTra.Core.Extensions;
using CyneTra.Core.Utility;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using CyneTra.License;
using System.Windows;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Core;

namespace CyneTra.ArcGISProUI
{
    class ButtonsAssetCreateNew : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            // Taken from the active view when there is one; null here means a new map must be
            // created.
            Map pMap = null;
            if (MapView.Active != null) pMap = MapView.Active.Map;
            if (pMap == null)
            {
                // MapFactory calls must run on ArcGIS Pro's worker thread, so the map is created
                // inside QueuedTask.Run.
                await QueuedTask.Run(() =>
                {
                    pMap = ArcGIS.Desktop.Mapping.MapFactory.Instance.CreateMap("Map",
                                                                    MapType.Map,
                                                                    MapViewingMode.Map,
                                                                    Basemap.None);
                });
                // Opens a pane for the new map so it becomes visible before any layers are added
                // to it.
                await FrameworkApplication.Panes.CreateMapPaneAsync(pMap);
            }

            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            // Directory.Exists returns false for a missing or invalid path, so a bad project
            // folder leads to the create-new branch.
            bool bGeoDBExists = System.IO.Directory.Exists(sProjectFolder + "\\Model.gdb");
            if (bGeoDBExists)
            {
                var pResult = MessageBox.Show("An existing digital twin GeoDatabase has been found in this project.  Do you want to reload it?", "Twin Builder", MessageBoxButton.YesNoCancel);
                // No, Cancel or closing the box all leave the project untouched.
                if (pResult != MessageBoxResult.Yes) return;
                // The reload branch returns without calling SetDirty.
                ModelModule.ModelModule.LoadExistingTwinLayersAsync(pMap);
                return;
            }
            // Runs only when no Model.gdb folder exists, so an existing twin geodatabase is never
            // silently replaced.
            ModelModule.ModelModule.CreateNewAquaTwinProject(pMap);
            Project.Current.SetDirty(true);
        }
    }
}
