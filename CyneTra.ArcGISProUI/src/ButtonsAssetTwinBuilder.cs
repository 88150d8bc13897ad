/*
 * Two ribbon buttons start work on the digital twin geodatabase, a folder named Model.gdb inside
 * the project folder. Both first make sure a map exists; when no map view is active they create a
 * Streets basemap map and a pane for it. Create New offers to reload an existing Model.gdb and
 * otherwise builds a new project into the map. Load Existing only loads layers, and it stops with
 * a message when the geodatabase is missing.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Layouts.Events;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Framework.Threading.Tasks;


namespace CyneTra.ArcGISProUI
{
    internal class ButtonsAssetCreateNew : Button
    {
        protected override async void OnClick()
        {
            Map pMap = null;

            if (MapView.Active != null)
                pMap = MapView.Active.Map;

            if (pMap == null)
            {
                // With no active map view, a Streets basemap map is created on the MCT, as
                // MapFactory requires, then opened in a new pane on the UI thread; pMap is set
                // inside the lambda.
                await QueuedTask.Run(() =>
                {
                    pMap = MapFactory.Instance.CreateMap("Map", MapType.Map, MapViewingMode.Map, Basemap.Streets);
                });
                await FrameworkApplication.Panes.CreateMapPaneAsync(pMap);
            }

            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            // Directory.Exists is used because a file geodatabase is a folder on disk. It returns
            // false for a missing path instead of throwing.
            bool bGeoDBExists = System.IO.Directory.Exists(sProjectFolder + "\\Model.gdb");
            if (bGeoDBExists)
            {
                MessageBoxResult pResult = MessageBox.Show("An existing digital twin GeoDatabase has been found in this project.  Do you want to reload it?", 
                                                                "Twin Builder", MessageBoxButton.YesNoCancel);
                // Only Yes reloads. No and Cancel both end the click, so this button never builds
                // a new project over an existing geodatabase.
                if (pResult != MessageBoxResult.Yes)
                    return;

                // No await is applied here, so the handler does not wait on any task the call
                // returns, and this branch returns without calling SetDirty.
                CyneTra.ModelModule.ModelModule.LoadExistingTwinLayersAsync(pMap);

                return;
            }

            // Reached only when no Model.gdb exists. The new project is built into the map found
            // or created above.
            CyneTra.ModelModule.ModelModule.CreateNewAquaTwinProject(pMap);
            Project.Current.SetDirty(true);
        }
    }

    internal class ButtonsAssetLoadExisting : Button
    {
        protected override async void OnClick()
        {
            Map pMap = null;

            if (MapView.Active != null)
                pMap = MapView.Active.Map;

            if (pMap == null)
            {
                // Same fallback as Create New: a new Streets map is made on the MCT and then shown
                // in a new pane.
                await QueuedTask.Run(() =>
                {
                    pMap = MapFactory.Instance.CreateMap("Map", MapType.Map, MapViewingMode.Map, Basemap.Streets);
                });
                await FrameworkApplication.Panes.CreateMapPaneAsync(pMap);
            }

            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            bool bGeoDBExists = System.IO.Directory.Exists(sProjectFolder + "\\Model.gdb");
            if (!bGeoDBExists)
            {
                MessageBox.Show("No digital twin Geodatabase has been found in this project.", "Project");
                return;
            }

            // Unlike the reload branch of Create New, this path marks the project dirty after
            // starting the load.
            CyneTra.ModelModule.ModelModule.LoadExistingTwinLayersAsync(pMap);

            Project.Current.SetDirty(true);
        }
    }
}
