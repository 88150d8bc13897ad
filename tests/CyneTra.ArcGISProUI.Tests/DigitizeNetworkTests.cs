/*
 * Runs the Digitize Network tool end to end on an empty water network. The test builds point and
 * polyline classes named as the default layers and opens them in a map pane. It signs in a user
 * with a day-long Water licence and installs an empty water model. A click and a reflected
 * double-click each create a junction. A finished sketch between them creates the pipe. Because
 * the tool works asynchronously, the test polls with Until for the model counts and the tool's
 * private from-node and to-node fields. It then checks the pipe's endpoints and the row counts in
 * both layers. The finally block removes the model and user so later tests in the collection start
 * without them.
 */
using System;
using System.IO;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using Xunit;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.ArcGISProUI.Tests;

/// <summary>
/// Digitize Network on an empty water network (the registry's default layers "wFitting" and
/// "wPressurizedMain") with a user signed in with a Water licence: a click, a double-click and the
/// sketch finished between them, as the host hands them to the tool.
/// </summary>
[Collection("AddIn")]
public class DigitizeNetworkTests
{
    /// <summary>
    /// All points use Web Mercator to match the feature classes and the map.
    /// </summary>
    private static MapPoint Point(double x, double y) => MapPointBuilderEx.CreateMapPoint(x, y, SpatialReferences.WebMercator);

    [Fact]
    public void DigitizeNetworkMakesTwoJunctionsAndThePipeBetweenThem()
    {
        string folder = AddInStart.OpenProject();
        using (var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(folder, "digitize.gdb")))))
        {
            var builder = new SchemaBuilder(gdb);
            // Both classes carry only FacilityID besides their shape, so nothing else is needed in
            // a row.
            builder.Create(new FeatureClassDescription("wFitting", new[] { FieldDescription.CreateStringField("FacilityID", 20) }, new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
            builder.Create(new FeatureClassDescription("wPressurizedMain", new[] { FieldDescription.CreateStringField("FacilityID", 20) }, new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
            Assert.True(builder.Build());
            var map = MapFactory.Instance.CreateMap("Digitize");
            foreach (string layer in new[] { "wFitting", "wPressurizedMain" })
                LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>(layer), map, 0, layer);
            // Opening a pane for the Digitize map makes it the active view, which MapToClient and
            // the tool rely on.
            AddInStart.Closing(() => FrameworkApplication.Panes.CreateMapPaneAsync(map).GetAwaiter().GetResult());
        }
        var app = AppService.GetInstance().AppInfo;
        // A checkout for Water that expires a day from now makes the user licensed for the tool.
        app.LoginUser = new CyneTra.Core.License.User { LicenseCheckOutDetails = { new() { ProductId = CyneTra.Core.License.ProductType.Water, ExpirationDateTime = DateTime.Now.AddDays(1) } } };
        // Every collection starts empty, so the counts below reflect only what the tool adds.
        var model = new CyneTra.Core.Water.WaterModelInfo { Junctions = new(), Tanks = new(), Reservoirs = new(), Pumps = new(), Valves = new(), Pipes = new() };
        ModelService.GetInstance().ModelInfo = model;
        try
        {
            AddInStart.Click("ButtonsAssetAbout");
            var shown = AddInStart.Listen();
            // A non-null result means the tool control ran and was activated.
            Assert.NotNull(AddInStart.Click("ToolsAssetEditDigitizeNetwork"));
            var tool = AddInStart.PlugIn<MapTool>("ToolsAssetEditDigitizeNetwork");

            // The click is not awaited. Until polls instead, because the junction and the tool's
            // from-node field appear only after the tool's asynchronous work.
            _ = tool.RaiseClickAsync(MapView.Active.MapToClient(Point(0, 0)));
            var from = tool.GetType().GetField("m_pFromNodeInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True(AddInStart.Until(() => model.Junctions.Count == 1 && from.GetValue(tool) != null), string.Join("; ", shown));
            // OnToolDoubleClick is not public, so it is invoked by reflection with a point at
            // (100,0), which creates the second junction.
            typeof(MapTool).GetMethod("OnToolDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(tool, new object[] { new MapViewMouseButtonEventArgs(MapView.Active, MapView.Active.MapToClient(Point(100, 0)), 0) });
            var to = tool.GetType().GetField("m_pToNodeInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True(AddInStart.Until(() => model.Junctions.Count == 2 && to.GetValue(tool) != null), string.Join("; ", shown));
            // The sketch runs from (0,0) to (100,0), joining the two junctions. Finishing it
            // creates the pipe.
            tool.SetCurrentSketchAsync(PolylineBuilderEx.CreatePolyline(new[] { Point(0, 0), Point(100, 0) }, SpatialReferences.WebMercator)).Wait();
            _ = tool.FinishSketchAsync();
            Assert.True(AddInStart.Until(() => model.Pipes.Count == 1), string.Join("; ", shown));

            var pipe = model.Pipes.Single();
            // The pipe's from-node and to-node are the first and second junctions, in the order
            // they were created.
            Assert.Equal((model.Junctions[0].AssetId, model.Junctions[1].AssetId), (pipe.FromNodeId, pipe.ToNodeId));
            int Count(string layer)
            {
                // Counts rows with a search cursor on the active map's layer of that name.
                using var rows = MapView.Active.Map.FindLayers(layer).OfType<FeatureLayer>().Single().Search();
                int n = 0;
                while (rows.MoveNext()) n++;
                return n;
            }
            // The geodatabase should hold two fittings and one main.
            Assert.Equal((2, 1), (Count("wFitting"), Count("wPressurizedMain")));
        }
        finally
        {
            // Clears the model and user so later tests see no data and no licence.
            ModelService.GetInstance().ModelInfo = null;
            app.LoginUser = null;
            AddInStart.Click("ButtonsAssetAbout");
        }
    }
}
