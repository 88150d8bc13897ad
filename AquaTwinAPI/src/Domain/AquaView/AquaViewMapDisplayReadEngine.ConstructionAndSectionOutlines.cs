/*
 * Builds conduit cross-section outlines from a shape code and named dimensions, looks up coded
 * sizes for elliptical and arch sections, and checks surface boundaries and plan distances for the
 * read engine. ConduitSectionOutline picks a width from a supplied standard width or G2. It then
 * either shifts a referenced irregular profile or generates points for the named shape through a
 * SectionShape object. The constructor fills the lookup tables and metadata that the engine's
 * other members read. When it is given a prepared engine over the same snapshot object, it borrows
 * those tables instead of rebuilding them.
 */
namespace AquaTwinAPI.Domain.AquaView;
internal sealed partial class AquaViewMapDisplayReadEngine
{
    /// <summary>
    /// Keeps the geometry's object order, with one catalog entry per object that copies identity,
    /// type, active flag and static attributes.
    /// </summary>
    private static IReadOnlyList<CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayAssetCatalogEntry> BuildAssetCatalog(CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayStaticGeometryV1 geometry) => geometry.Objects.Select(item => new CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayAssetCatalogEntry(item.AssetKey, item.AssetId, item.ObjectTypeId, item.ObjectTypeName, item.Active, item.StaticAttributes)).ToArray();
    /// <summary>
    /// Requires at least three points, all of them finite, and a non-zero enclosed area. Either
    /// winding direction is accepted because only area != 0 is tested.
    /// </summary>
    private static bool ValidSurfaceBoundary(IReadOnlyList<CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D> boundary)
    {
        if (boundary.Count < 3 || !boundary.All(IsFinite)) return false;
        var origin = boundary[0]; double area = 0.0;
        // Builds a fan of triangles from the first vertex, so the summed cross products equal
        // twice the signed area. For (0,0),(1,0),(0,1) the single term is 1×1 − 0×0 = 1, so the
        // boundary is valid; collinear points sum to 0 and are rejected.
        for (var index = 1; index + 1 < boundary.Count; index++) area += (boundary[index].X - origin.X) * (boundary[index + 1].Y - origin.Y) - (boundary[index + 1].X - origin.X) * (boundary[index].Y - origin.Y);
        // A sum that overflows becomes infinite or NaN and also fails.
        return double.IsFinite(area) && area != 0.0;
    }
    /// <summary>
    /// The first dimension with an exact, case-sensitive name wins; the result is null when no such
    /// dimension is present.
    /// </summary>
    private static double? Dimension(CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayGeometryObject item, string name) => item.Dimensions.FirstOrDefault(value => string.Equals(value.Name, name, StringComparison.Ordinal))?.Value;
    /// <summary>
    /// Returns the outline points for one conduit, or null when the shape code is unknown or its
    /// dimensions are unusable. Generated shapes are centred on x = 0, with y running from
    /// −height/2 to +height/2.
    /// </summary>
    private static IReadOnlyList<CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D>? ConduitSectionOutline(CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayGeometryObject item, double height, IReadOnlyList<CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D>? referencedProfile, double? standardWidth)
    {
        // Irregular and street sections use the referenced profile as given, shifted only so that
        // its lowest point sits at y = 0; they are not re-centred vertically. Without a profile of
        // three or more points they fall through to the switch and end as null.
        if (item.CrossSectionShape is "IRREGULAR" or "STREET" && referencedProfile is { Count: >= 3 })
        {
            var bottom = referencedProfile.Min(point => point.Y);
            return referencedProfile.Select(point => new CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D(point.X, point.Y - bottom)).ToArray();
        }
        // A supplied standard width overrides the G2 dimension.
        double? width = standardWidth ?? Dimension(item, "G2");
        // These shapes need a positive, finite width; without one they yield no outline.
        if (item.CrossSectionShape is "RECT_CLOSED" or "RECT_OPEN" or "TRIANGULAR" or "PARABOLIC" or "POWER" or "RECT_TRIANGULAR" or "RECT_ROUND" or "MODBASKETHANDLE" or "HORIZ_ELLIPSE" or "VERT_ELLIPSE" or "ARCH" or "CUNETTE" or "OVAL" && (!width.HasValue || width.Value <= 0.0 || !double.IsFinite(width.Value))) return null;
        // Trapezoids accept a zero bottom width, but not a negative or missing one.
        if (item.CrossSectionShape == "TRAPEZOIDAL" && (!width.HasValue || width < 0.0 || !double.IsFinite(width.Value))) return null;
        // Shapes without a usable width, such as EGG or HORSESHOE, take the height as their width.
        // A height of 1.2 therefore gives actualWidth 1.2 and halfWidth 0.6.
        var actualWidth = width is >= 0.0 and var value && double.IsFinite(value) ? value : height;
        var halfWidth = actualWidth / 2.0; var halfHeight = height / 2.0;
        // G3 and G4 are read as shape parameters whose use differs from arm to arm below. Missing
        // values read as 0, which sends arms guarded by a positive parameter to null or to their
        // halfWidth default.
        var parameter = Dimension(item, "G3") ?? 0.0; var topParameter = Dimension(item, "G4") ?? 0.0;
        // Shifts every y down by half the height, so y = 0 maps to the bottom edge at −halfHeight.
        Func<double, double, CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D> Point = (x, y) => new(x, y - halfHeight);
        // The forwarding helpers below read their width, height and parameter from this object,
        // not from the locals.
        var shape = new SectionShape { parameter = parameter, width = width, height = height, halfWidth = halfWidth, actualWidth = actualWidth };
        // An arm whose when-guard fails continues to later arms and reaches the null default.
        // Trapezoid example: width 2, height 1, G3 0.5 and G4 1 give (−1.5, 0.5), (−1, −0.5), (1,
        // −0.5), (2, 0.5). SPRUNG_ARCH uses G3 as its base width and the width value, clamped to
        // [0, height], as its wall height. It then adds 11 points at 15° steps on a half-ellipse
        // with semi-axes G3/2 and height minus wall, and closes at the top of the left wall.
        return item.CrossSectionShape switch
        {
            "RECT_CLOSED" => new[] { Point(-halfWidth, 0.0), Point(halfWidth, 0.0), Point(halfWidth, height), Point(-halfWidth, height) },
            "RECT_OPEN" => new[] { Point(-halfWidth, height), Point(-halfWidth, 0.0), Point(halfWidth, 0.0), Point(halfWidth, height) },
            "TRAPEZOIDAL" when parameter >= 0 && topParameter >= 0 && double.IsFinite(parameter) && double.IsFinite(topParameter) => new[] { Point(-halfWidth - parameter * height, height), Point(-halfWidth, 0.0), Point(halfWidth, 0.0), Point(halfWidth + topParameter * height, height) },
            "TRIANGULAR" => new[] { Point(-halfWidth, height), Point(0.0, 0.0), Point(halfWidth, height) },
            "PARABOLIC" => PowerPoints(2.0),
            "POWER" when parameter > 0 && double.IsFinite(parameter) => PowerPoints(parameter),
            "RECT_TRIANGULAR" when parameter > 0 && parameter < height => new[] { Point(-halfWidth, height), Point(-halfWidth, parameter), Point(0.0, 0.0), Point(halfWidth, parameter), Point(halfWidth, height) },
            "RECT_ROUND" => RadiusPoints(parameter > 0 ? parameter : halfWidth),
            "MODBASKETHANDLE" => BasketPoints(parameter > 0 ? parameter : halfWidth),
            "HORIZ_ELLIPSE" or "VERT_ELLIPSE" or "OVAL" => EllipsePoints(halfWidth, halfHeight),
            "ARCH" => BasketPoints(halfWidth),
            "EGG" => ElongatedPoints(2.0 / 3.0, 0.64),
            "HORSESHOE" => ElongatedPoints(1.0, 0.5),
            "GOTHIC" => ElongatedPoints(0.84, 0.45),
            "CATENARY" => ElongatedPoints(0.9, 0.25),
            "SEMIELLIPTICAL" => EllipticalPoints(1.0, 0.15),
            "BASKETHANDLE" => EllipticalPoints(0.944, 0.2),
            "SEMICIRCULAR" => EllipticalPoints(1.64, 0.15),
            "CUNETTE" => RadiusPoints(halfWidth),
            "SPRUNG_ARCH" when parameter > 0 && double.IsFinite(parameter) => new[] { Point(-parameter / 2.0, 0.0), Point(parameter / 2.0, 0.0), Point(parameter / 2.0, System.Math.Clamp(width ?? 0.0, 0.0, height)) }.Concat(Enumerable.Range(1, 11).Select(index => Point(parameter / 2.0 * System.Math.Cos(index * System.Math.PI / 12.0), System.Math.Clamp(width ?? 0.0, 0.0, height) + (height - System.Math.Clamp(width ?? 0.0, 0.0, height)) * System.Math.Sin(index * System.Math.PI / 12.0))))
                .Concat(new[] { Point(-parameter / 2.0, System.Math.Clamp(width ?? 0.0, 0.0, height)) }).ToArray(),
            _ => null
        };
        // Local forwarders to the shape object built above.
        CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D[] PowerPoints(double exponent) => shape.PowerPoints(exponent);
        CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D[] RadiusPoints(double radius) => shape.RadiusPoints(radius);
        CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D[] BasketPoints(double radius) => shape.BasketPoints(radius);
        CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D[] EllipsePoints(double semiWidth, double semiHeight) => shape.EllipsePoints(semiWidth, semiHeight);
        CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D[] ElongatedPoints(double widestAt, double widthRatio) => shape.ElongatedPoints(widestAt, widthRatio);
        CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D[] EllipticalPoints(double radiusFactor, double shoulderFactor) => shape.EllipticalPoints(radiusFactor, shoulderFactor);
    }
    /// <summary>
    /// Resolves a coded size for elliptical and arch sections that have no positive G2. It returns
    /// a pair of lengths scaled to the given unit, or null.
    /// </summary>
    private static (double, double)? StandardCodedSectionSize(CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayGeometryObject item, string unit)
    {
        if (item.CrossSectionShape is not ("HORIZ_ELLIPSE" or "VERT_ELLIPSE" or "ARCH") || Dimension(item, "G2") is > 0.0) return null;
        var rawCode = Dimension(item, "G3");
        // G3 holds the code; when it is missing or not positive, G1 is tried instead.
        if (rawCode is null or <= 0.0) rawCode = Dimension(item, "G1");
        // The code must be a positive, finite whole number; a value such as 2.5, or infinity,
        // yields null.
        if (rawCode is not (> 0.0 and var code) || !double.IsFinite(code) || code != System.Math.Floor(code)) return null;
        var index = (int)code - 1;
        // Table values are multiplied by 1/12 when the unit is "ft" and by 0.0254 for any other
        // unit string.
        var factor = unit == "ft" ? 0.08333333333333333 : 0.0254;
        // Arch codes index the parallel widths and heights tables at code − 1; a code past the end
        // of either table gives null.
        if (item.CrossSectionShape == "ARCH")
        {
            double[] widths = { 11, 13.5, 15.5, 18, 22.5, 26.625, 31.3125, 36, 40, 45, 54, 62, 72, 77.5, 87.125, 96.875, 106.5, 13, 15, 18, 20, 24, 29, 33, 38, 43, 47, 52, 57, 31, 36, 41, 46, 51, 55, 59, 63, 67, 71, 75, 79, 83, 87, 91, 55, 57, 59, 61, 63, 65, 67, 69, 71, 73, 75, 77, 79, 81, 83, 85, 87, 89, 91, 93, 95, 97, 100, 101, 103, 105, 107, 109, 111, 113, 115, 118, 119, 121, 112, 114, 116, 118, 120, 122, 124, 126, 128, 130, 132, 134, 136, 138, 140, 142, 144, 146, 148, 150, 152, 154, 156, 158 };
            double[] heights = { 18, 22, 26, 28.5, 36.25, 43.75, 51.125, 58.5, 65, 73, 88, 102, 115, 122, 138, 154, 168.75, 17, 21, 24, 28, 35, 42, 49, 57, 64, 71, 77, 83, 40, 46, 53, 60, 66, 73, 81, 87, 95, 103, 112, 117, 128, 137, 142, 73, 76, 81, 84, 87, 92, 95, 98, 103, 106, 112, 114, 117, 123, 128, 131, 137, 139, 142, 148, 150, 152, 154, 161, 167, 169, 171, 178, 184, 186, 188, 190, 197, 199, 159, 162, 168, 170, 173, 179, 184, 187, 190, 195, 198, 204, 206, 209, 215, 217, 223, 225, 231, 234, 236, 239, 245, 247 };
            return index < 0 || index >= widths.Length || index >= heights.Length ? null : (widths[index] * factor, heights[index] * factor);
        }
        // The ellipse tables cover codes 1 to 23. HORIZ_ELLIPSE returns (X, Y) and VERT_ELLIPSE
        // the swapped pair; for example, VERT_ELLIPSE code 2 in feet gives (30/12, 19/12) = (2.5,
        // about 1.583).
        double[] ellipseX = { 14, 19, 22, 24, 27, 29, 32, 34, 38, 43, 48, 53, 58, 63, 68, 72, 77, 82, 87, 92, 97, 106, 116 };
        double[] ellipseY = { 23, 30, 34, 38, 42, 45, 49, 53, 60, 68, 76, 83, 91, 98, 106, 113, 121, 128, 136, 143, 151, 166, 180 };
        return index < 0 || index >= ellipseX.Length ? null : (item.CrossSectionShape == "HORIZ_ELLIPSE" ? (ellipseX[index] * factor, ellipseY[index] * factor) : (ellipseY[index] * factor, ellipseX[index] * factor));
    }
    /// <summary>
    /// Returns true when every dimension carrying one of the given names has exactly the expected
    /// unit. An item with none of those dimensions also passes.
    /// </summary>
    private static bool PhysicalDimensionsMatch(CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayGeometryObject item, string expectedUnit, params string[] names) => item.Dimensions.Where(dimension => names.Contains(dimension.Name, StringComparer.Ordinal)).All(dimension => string.Equals(dimension.Unit, expectedUnit, StringComparison.Ordinal));
    private static bool IsFinite(CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D point) => double.IsFinite(point.X) && double.IsFinite(point.Y);
    /// <summary>
    /// Computes a straight-line plan distance in coordinate units. When wkid is 4326, the X
    /// difference is scaled by the cosine of the mean Y, read as degrees: from (0, 60) to (1, 60),
    /// dx becomes 1 × cos 60° = 0.5.
    /// </summary>
    private static double PlanDistance(CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D a, CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayPoint2D b, int wkid) { var dx = b.X - a.X; var dy = b.Y - a.Y; if (wkid == 4326) { var latitude = (a.Y + b.Y) * System.Math.PI / 360.0; dx *= System.Math.Cos(latitude); } return System.Math.Sqrt(dx * dx + dy * dy); }
    /// <summary>
    /// StatisticsCache is cleared from a static method, so the clear affects every engine instance.
    /// </summary>
    internal static void ClearStatisticsCache() => StatisticsCache.Clear();
    /// <summary>
    /// Only the snapshot is required. The other delegates, the cache and the flags are stored as
    /// given, possibly null.
    /// </summary>
    internal AquaViewMapDisplayReadEngine(AquaViewMapDisplayModelSnapshot snapshot, Func<int, AquaViewMapDisplayModelSnapshot>? statisticsSnapshotAtTimestep = null, Func<CyneTra.AssetModule.Service.AssetDigitalTwinPropertiesRequest, CyneTra.AssetModule.Service.AssetDigitalTwinPropertiesResult>? modelInputRead = null, bool runSummaryPinned = false, string? runSummaryUnavailableReason = null, Action<string, int, int>? statisticsProgress = null, Func<CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayLayerRequest, int, CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayLayerValues>? statisticsLayerAtTimestep = null, AquaViewMapDisplayReadEngine? preparedEngine = null, AquaViewMapDisplayDiskCache? statisticsDiskCache = null)
    {
        _snapshot = snapshot ?? throw new ArgumentNullException(nameof(snapshot));
        _statisticsSnapshotAtTimestep = statisticsSnapshotAtTimestep;
        _statisticsProgress = statisticsProgress;
        _statisticsLayerAtTimestep = statisticsLayerAtTimestep;
        _statisticsDiskCache = statisticsDiskCache;
        _modelInputRead = modelInputRead;
        _runSummaryPinned = runSummaryPinned;
        _runSummaryUnavailableReason = runSummaryUnavailableReason;
        // A prepared engine is reused only for the identical snapshot object. Its lookup tables
        // and metadata are then shared by reference, so a change to one engine's tables would show
        // in both.
        if (preparedEngine is not null && ReferenceEquals(snapshot, preparedEngine._snapshot))
        {
            _assets = preparedEngine._assets;
            _assetsByKey = preparedEngine._assetsByKey;
            _assetsByObjectType = preparedEngine._assetsByObjectType;
            _assetOrdersByObjectType = preparedEngine._assetOrdersByObjectType;
            _topologyNodesById = preparedEngine._topologyNodesById;
            _metadata = preparedEngine._metadata;
            return;
        }
        _assets = ResolveAssets(snapshot);
        // ToDictionary throws on a repeated asset key, so asset keys must be unique within the
        // snapshot.
        _assetsByKey = _assets.ToDictionary(item => item.AssetKey, StringComparer.Ordinal);
        // Each group keeps its type's assets in _assets order, and the key arrays on the next line
        // mirror that order.
        _assetsByObjectType = _assets.GroupBy(item => item.Source.ObjectTypeId).ToDictionary(group => group.Key, group => group.ToArray());
        _assetOrdersByObjectType = _assetsByObjectType.ToDictionary(pair => pair.Key, pair => pair.Value.Select(item => item.AssetKey).ToArray());
        // Topology nodes are grouped by asset id because several assets may share one id.
        _topologyNodesById = _assets.Where(item => item.Source.IsTopologyNode).GroupBy(item => item.Source.AssetId, StringComparer.Ordinal).ToDictionary(group => group.Key, group => group.ToArray(), StringComparer.Ordinal);
        // Metadata is built once here, and BuildMetadata returns this same instance.
        _metadata = CreateMetadata(snapshot, _assets);
    }
    internal CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayRunMetadataV1 BuildMetadata() => _metadata;
}
