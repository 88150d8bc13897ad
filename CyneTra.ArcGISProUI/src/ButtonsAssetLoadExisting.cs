/*
 * Ribbon button that makes sure a map exists, creating one with its own pane when no map view is
 * active. It then reloads the twin layers from the project's Model.gdb folder, and refuses with a
 * message when that folder is missing.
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
    class ButtonsAssetLoadExisting : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            // Taken from the active view when there is one; null means a new map and pane are
            // created below.
            Map pMap = null;
            if (MapView.Active != null) pMap = MapView.Active.Map;
            if (pMap == null)
            {
                // Map creation must run on ArcGIS Pro's worker thread, so it goes through
                // QueuedTask.Run.
                await QueuedTask.Run(() =>
                {
                    pMap = ArcGIS.Desktop.Mapping.MapFactory.Instance.CreateMap("Map",
                                                                    MapType.Map,
                                                                    MapViewingMode.Map,
                                                                    Basemap.None);
                });
                // Gives the new map a visible pane before the layers are loaded into it.
                await FrameworkApplication.Panes.CreateMapPaneAsync(pMap);
            }
            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            bool bGeoDBExists = System.IO.Directory.Exists(sProjectFolder + "\\Model.gdb");
            // A missing or invalid project folder also makes Directory.Exists return false, which
            // ends the click with the message below.
            if (!bGeoDBExists)
            {
                MessageBox.Show("No digital twin Geodatabase has been found in this project.", "Project");
                return;
            }

            // Reached only when Model.gdb exists, and only this branch marks the project dirty.
            ModelModule.ModelModule.LoadExistingTwinLayersAsync(pMap);
            Project.Current.SetDirty(true);
        }
    }
}
