/*
 * Drives the read gateway the way a host would: each test builds a gateway, sends ReadRequest
 * values carrying a capability id and JSON arguments, and checks the Outcome string and the typed
 * Payload. The first test wires one catalog handler over a fixed project snapshot. The second
 * builds a real ArcGIS project, geodatabase and map pane and points the asset service at them
 * before it creates the gateway, so all of that setup has to finish before any read is sent.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Domain.Model;
using CyveVel.Agent.Contracts;
using Xunit;

namespace AquaTwinAPI.Tests;

/// <summary>
/// read_data as the read application port hands it to the gateway: the handler that owns the
/// capability parses the arguments and asks the host for the open project's data.
/// </summary>
public class ReadGatewayTests
{
    /// <summary>
    /// Shared by every test; the catalog result's ProjectDisplayName is expected to echo the first
    /// argument, "Small network".
    /// </summary>
    private static readonly HostProjectContextSnapshot SmallProject =
        HostProjectContextSnapshot.ProjectReady("Small network", "Base", "water");

    [Fact]
    public void CatalogReadReturnsTheOpenProjectsTwinSets()
    {
        // Only the catalog handler is registered, so any other capability id has nothing to route
        // to.
        var gateway = new ReadGateway([new TwinSetsCatalogReadHandler(new AquaTwinTestHost.TwinSetsCatalog(SmallProject))], AquaTwinTestHost.HostKind);

        // A limit of 600 is asked for, yet the result is expected to carry MaximumLimit, so an
        // oversized request comes back at the cap instead of failing.
        var read = gateway.Read(new ReadRequest { CapabilityId = TwinSetsCatalogReadCapabilityProvider.CapabilityId, Arguments = Json("""{"view":"types","limit":600}""") });
        // An unregistered id is answered with the outcome "notSupported" rather than an exception.
        var unknown = gateway.Read(new ReadRequest { CapabilityId = "model.twinBuilder.inp.import", Arguments = Json("{}") });

        Assert.Equal("success", read.Outcome);
        var catalog = Assert.IsType<TwinSetsCatalogReadResult>(read.Payload);
        Assert.Equal("Small network", catalog.ProjectDisplayName);
        Assert.Equal("types", catalog.View);
        Assert.Equal(TwinSetsCatalogReadOptions.MaximumLimit, catalog.Limit);
        Assert.Equal("notSupported", unknown.Outcome);
    }

    [Fact]
    public void AssetReadsAnswerOnAWaterProject()
    {
        // A water project whose pipe layer holds three mains.
        string folder = Path.Combine(Path.GetTempPath(), "water-reads-" + Guid.NewGuid().ToString("N"));
        // A fresh GUID-named folder under the temp path keeps runs from reusing an earlier project
        // or geodatabase.
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Site.aprx"), "");
        // An empty project file is opened and waited on, so the later map and pane calls run
        // against it.
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(folder, "Site.aprx")).Wait();
        using var gdb = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(new ArcGIS.Core.Data.FileGeodatabaseConnectionPath(new Uri(Path.Combine(folder, "water.gdb"))));
        var schema = new ArcGIS.Core.Data.DDL.SchemaBuilder(gdb);
        schema.Create(new ArcGIS.Core.Data.DDL.FeatureClassDescription("Mains", new[] { ArcGIS.Core.Data.DDL.FieldDescription.CreateStringField("FacilityID", 20) },
            new ArcGIS.Core.Data.DDL.ShapeDescription(ArcGIS.Core.Geometry.GeometryType.Polyline, ArcGIS.Core.Geometry.SpatialReferences.WebMercator)));
        Assert.True(schema.Build());
        var mains = gdb.OpenDataset<ArcGIS.Core.Data.FeatureClass>("Mains");
        foreach (string id in new[] { "P1", "P2", "P3" })
        {
            using var buffer = mains.CreateRowBuffer();
            buffer["FacilityID"] = id;
            // All three mains share one 100-unit line from (0,0) to (100,0); only FacilityID tells
            // them apart.
            buffer["SHAPE"] = ArcGIS.Core.Geometry.PolylineBuilderEx.CreatePolyline(new[] { ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(0, 0), ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(100, 0) }, ArcGIS.Core.Geometry.SpatialReferences.WebMercator);
            mains.CreateRow(buffer).Dispose();
        }
        var map = ArcGIS.Desktop.Mapping.MapFactory.Instance.CreateMap("Network");
        ArcGIS.Desktop.Mapping.LayerFactory.Instance.CreateFeatureLayer(mains, map, 0, "Mains");
        ArcGIS.Desktop.Mapping.PaneExtensions.CreateMapPaneAsync(ArcGIS.Desktop.Framework.FrameworkApplication.Panes, map).Wait();
        // Reuses the existing singleton when there is one, otherwise constructs a service with its
        // own event aggregator.
        var service = CyneTra.Application.AssetService.GetInstance() ?? new CyneTra.Application.AssetService(new Prism.Events.EventAggregator());
        service.AssetRegInfo = new CyneTra.Core.Info.AssetRegInfo { AssetCategory = CyneTra.Core.Common.AssetCategory.Water, AssetDataPath = folder };
        // The pipe mapping returned here is changed in place on the next line to read the Mains
        // layer keyed by FacilityID; the asset reads below depend on it.
        var pipes = service.AssetRegInfo.LayerMappingInfo((int)CyneTra.Core.Common.WaterAssetType.Pipe);
        (pipes.LayerName, pipes.IDField) = ("Mains", "FacilityID");
        // Built with an empty handler list; the asset capabilities are still expected to answer.
        var gateway = ReadGatewayFactory.CreateArcGis([]);

        var status = gateway.Read(new ReadRequest { CapabilityId = "asset.registryStatus.read", Arguments = Json("""{"assetDomain":"water"}""") });
        var query = gateway.Read(new ReadRequest { CapabilityId = "asset.query.read", Arguments = Json("""{"assetDomain":"water","assetType":"Pipe"}""") });
        var count = gateway.Read(new ReadRequest { CapabilityId = "asset.aggregate.read", Arguments = Json("""{"assetDomain":"water","assetType":"Pipe","metrics":[{"op":"count"}]}""") });

        Assert.Equal("success", status.Outcome);
        Assert.Equal(new[] { "Junction", "Tank", "Reservoir", "Pump", "Valve", "Pipe" }, ((CyneTra.AssetModule.Service.AssetRegistryStatusResult)status.Payload!).AssetTypes.Select(t => t.AssetTypeName));
        Assert.Equal("success", query.Outcome);
        // Three rows, one for each inserted main: P1, P2 and P3.
        Assert.Equal(3, ((CyneTra.AssetModule.Service.AssetQueryResult)query.Payload!).Rows.Count);
        Assert.Equal("success", count.Outcome);
    }

    /// <summary>
    /// Clone detaches the element from the parsed document so it stays usable on its own.
    /// </summary>
    private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement.Clone();
}
