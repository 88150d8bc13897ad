/*
 * Builds the 3D view of a run's static geometry; water runs take their own path, and sewer runs
 * are built here. Nodes are placed at their invert, with a rim when one can be resolved. Links are
 * drawn between the inverts of their end nodes, with elevation spread along plan length, and
 * conduits also need a section height and outline. Subcatchments are passed on as 2D boundaries.
 * Assets that cannot be resolved become diagnostics instead of exceptions, and only assets that
 * reach the output keep their place in the ordered key list.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed partial class AquaViewMapDisplayReadEngine
{
    /// <summary>
    /// 3D geometry of the run: water networks from node elevations, sewer networks from node
    /// inverts, rims, link offsets and conduit cross-sections.
    /// </summary>
    internal AquaViewMapDisplayStaticGeometry3DV1 BuildGeometry3D(AquaViewMapDisplayRunRequestV1 request)
    {
        // The 2D geometry is built first so both branches share the same objects, units and
        // coordinate reference.
        var geometry = BuildGeometry(request);
        // Only the exact string "water" selects the water path; every other domain value is
        // treated as sewer.
        return _snapshot.Domain == "water" ? BuildWaterGeometry3D(geometry) : BuildSewerGeometry3D(geometry);
    }

    /// <summary>
    /// The node pass must finish before the link pass, because links look up their end points in
    /// the invert dictionary the node pass fills.
    /// </summary>
    private AquaViewMapDisplayStaticGeometry3DV1 BuildSewerGeometry3D(AquaViewMapDisplayStaticGeometryV1 geometry)
    {
        var unit = geometry.ContractElevationUnit;
        var wkid = geometry.CoordinateReference.Wkid;
        var diagnostics = new List<AquaViewMapDisplayDiagnostic>();
        var junctions = new List<AquaViewMapDisplaySewerJunction3D>();
        var otherNodes = new List<AquaViewMapDisplaySewerSymbolNode3D>();
        var rims = new List<AquaViewMapDisplayRimSample>();
        // Keyed by AssetKey with ordinal comparison; a later node with the same key overwrites the
        // stored point, but both are still appended to their output lists.
        var inverts = new Dictionary<string, AquaViewMapDisplayPoint3D>(StringComparer.Ordinal);
        // Junction 0, outfall 1, divider 2, storage 3; links: pump 4, orifice 5, weir 6, outlet 7,
        // conduit 8; subcatchment 9.
        foreach (var item in geometry.Objects.Where(item => item.ObjectTypeId is >= 0 and <= 3))
        {
            // Only the first 2D coordinate places a node; any further coordinates are ignored.
            var point = item.Coordinates2D.FirstOrDefault();
            var invert = Dimension(item, "Elevation");
            if (point is null || !IsFinite(point) || invert is not { } elevation || !double.IsFinite(elevation))
            {
                diagnostics.Add(new("unresolved-sewer-node-invert",
                    $"{item.ObjectTypeName} '{item.AssetId}' has no finite model XY and invert Elevation in {unit}."));
                continue;
            }
            // The rim is the model rim elevation, else the invert plus the node's maximum depth.
            var rim = Dimension(item, "RimElv") is > 0d and var rimElv ? rimElv
                : Dimension(item, "DepthMax") is > 0d and var depth ? elevation + depth : (double?)null;
            var point3D = new AquaViewMapDisplayPoint3D(point.X, point.Y, elevation);
            inverts[item.AssetKey] = point3D;
            // A rim sample is recorded only when a rim was resolved. For example, with RimElv 0,
            // invert 10.0 and DepthMax 2.5 the rim is 12.5; if neither value is positive, no rim
            // is recorded and the junction is marked "unresolved".
            if (rim is { } top) rims.Add(new(item.AssetKey, new(point.X, point.Y, top), "model-rim"));
            if (item.ObjectTypeId == 0)
                junctions.Add(new(item.AssetKey, item.AssetId, point3D, rim, rim is null ? "unresolved" : "model-derived", []));
            else
                otherNodes.Add(new(item.AssetKey, item.AssetId, item.ObjectTypeName, point3D, rim, []));
        }

        var conduits = new List<AquaViewMapDisplaySewerConduit3D>();
        var otherLinks = new List<AquaViewMapDisplaySewerSymbolLink3D>();
        foreach (var item in geometry.Objects.Where(item => item.ObjectTypeId is >= 4 and <= 8))
        {
            // A link whose end node was skipped in the node pass is skipped here as well, with its
            // own diagnostic.
            if (item.FromAssetKey is null || item.ToAssetKey is null
                || !inverts.TryGetValue(item.FromAssetKey, out var from) || !inverts.TryGetValue(item.ToAssetKey, out var to))
            {
                diagnostics.Add(new("unresolved-sewer-link-endpoint",
                    $"{item.ObjectTypeName} '{item.AssetId}' does not connect two nodes with a model invert."));
                continue;
            }
            // Offsets raise each end above its node's invert.
            var start = from.Z + (Dimension(item, "InletOffset") ?? 0d);
            var end = to.Z + (Dimension(item, "OutletOffset") ?? 0d);
            // The plan path starts at the from-node's XY, adds the link's finite vertices while
            // skipping any that repeat the previous point, and ends at the to-node only if that
            // point differs from the last one added.
            var plan = new List<AquaViewMapDisplayPoint2D> { new(from.X, from.Y) };
            foreach (var point in item.Coordinates2D.Where(IsFinite))
                if (point.X != plan[^1].X || point.Y != plan[^1].Y) plan.Add(point);
            if (to.X != plan[^1].X || to.Y != plan[^1].Y) plan.Add(new(to.X, to.Y));
            var distances = new double[plan.Count];
            for (var index = 1; index < plan.Count; index++)
                distances[index] = distances[index - 1] + PlanDistance(plan[index - 1], plan[index], wkid);
            var length = distances[^1];
            var path = plan.Select((point, index) => new AquaViewMapDisplayPoint3D(point.X, point.Y,
                length > 0 ? start + distances[index] / length * (end - start) : start)).ToArray();
            if (item.ObjectTypeId != 8)
            {
                // The label point is path[Length / 2]: for a two-point path that is the end point,
                // and for three points it is the middle vertex.
                var middle = path[path.Length / 2];
                otherLinks.Add(new(item.AssetKey, item.AssetId, item.ObjectTypeName, item.FromAssetKey, item.ToAssetKey,
                    path, middle, item.CrossSectionShape ?? string.Empty, []));
                continue;
            }
            // A coded section size, when one exists, supplies the height (Item2) and a value
            // passed to the outline (Item1); without one, the height falls back to the G1
            // dimension.
            var coded = StandardCodedSectionSize(item, unit);
            var height = coded?.Item2 ?? Dimension(item, "G1");
            // A missing or NaN height fails the "> 0" pattern, and an infinite height fails the
            // finite check, so the conduit is left out.
            if (height is not > 0d || !double.IsFinite(height.Value))
            {
                diagnostics.Add(new("unresolved-conduit-section", $"Conduit '{item.AssetId}' has no positive section height."));
                continue;
            }
            var profile = _assetsByKey.TryGetValue(item.AssetKey, out var source) ? source.Source.CrossSectionProfile : null;
            var outline = ConduitSectionOutline(item, height.Value, profile, coded?.Item1);
            // A null outline means the conduit is drawn with a circular section; the diagnostic is
            // attached to the conduit and also to the run-level list.
            var conduitDiagnostics = outline is null
                ? new[] { new AquaViewMapDisplayDiagnostic("symbolic-conduit-section", $"Conduit '{item.AssetId}' is drawn with a circular section.") }
                : Array.Empty<AquaViewMapDisplayDiagnostic>();
            diagnostics.AddRange(conduitDiagnostics);
            conduits.Add(new(item.AssetKey, item.AssetId, item.FromAssetKey, item.ToAssetKey, path, height.Value,
                item.CrossSectionShape ?? "CIRCULAR", item.CrossSectionProvenance ?? "model-derived", conduitDiagnostics, outline));
        }

        var subcatchments = geometry.Objects
            .Where(item => item.ObjectTypeId == 9 && ValidSurfaceBoundary(item.Coordinates2D))
            .Select(item => new AquaViewMapDisplaySubcatchment3D(item.AssetKey, item.AssetId, item.Coordinates2D))
            .ToArray();
        // A conduit dropped for its height is not added here, so its key disappears from the
        // ordered asset keys.
        var present = new HashSet<string>(inverts.Keys, StringComparer.Ordinal);
        present.UnionWith(conduits.Select(item => item.AssetKey));
        present.UnionWith(otherLinks.Select(item => item.AssetKey));
        present.UnionWith(subcatchments.Select(item => item.AssetKey));
        // The horizontal unit is degrees only for WKID 4326 and metres otherwise, and the vertical
        // datum is always flagged as unverified.
        var reference = geometry.CoordinateReference with
        {
            HorizontalUnit = wkid == 4326 ? "degrees" : "m",
            DatumStatus = "unverified-vertical-datum"
        };
        // The ordered keys keep the 2D geometry's order, filtered to present assets. The count
        // dictionary groups diagnostics by code, for example two "unresolved-conduit-section"
        // entries give a count of 2.
        return new AquaViewMapDisplayStaticGeometry3DV1("aquaview-map-display", 1,
            geometry.ProjectId, geometry.Domain, geometry.ScenarioId, geometry.RunId,
            geometry.RunRevision, geometry.GeometryVersion, reference, geometry.ContractLengthUnit,
            unit, "depth", "model-rim-elevations-not-dem", junctions, conduits, rims,
            geometry.OrderedAssetKeys.Where(present.Contains).ToArray(), diagnostics,
            diagnostics.GroupBy(item => item.Code, StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => group.Count(), StringComparer.Ordinal),
            otherNodes, otherLinks, null, null, BuildAssetCatalog(geometry), subcatchments, null);
    }
}
