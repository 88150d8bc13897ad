/*
 * Packs static 3D map geometry into a compact form. Repeated strings go into one shared string
 * list, and every 3D point is written as three doubles into one byte buffer. Each asset collection
 * becomes a table of object rows that point to strings and coordinates by index. Pack reads the
 * collections in a fixed order, and that order sets the string and point indices. The header is
 * the source with its collections removed, keeping only a merged map of structures by asset key.
 */
using System.Text;

namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed record AquaViewMapDisplayPackedGeometry(
    string GeometryEncoding,
    AquaViewMapDisplayStaticGeometry3DV1 Header,
    string[] Strings,
    Dictionary<string, object[][]> Tables,
    byte[] Coordinates)
{
    public const string Encoding = "map-display-geometry-f64-v1";

    public static AquaViewMapDisplayPackedGeometry Pack(AquaViewMapDisplayStaticGeometry3DV1 source)
    {
        List<string> strings = [];
        Dictionary<string, int> indices = new(StringComparer.Ordinal);
        // Adds each distinct string once and returns its position, using ordinal comparison; for
        // example "A", "B", "A" gives 0, 1, 0.
        int String(string value)
        {
            if (indices.TryGetValue(value, out int existing))
                return existing;

            indices.Add(value, strings.Count);
            strings.Add(value);
            return strings.Count - 1;
        }

        using MemoryStream bytes = new();
        using BinaryWriter writer = new(bytes);
        // The index counts whole points written so far, at 24 bytes each: after two points the
        // length is 48, so the next point gets index 2. The checked cast throws if the count
        // exceeds the int range.
        int Point(AquaViewMapDisplayPoint3D point)
        {
            int index = checked((int)(bytes.Length / (sizeof(double) * 3)));
            writer.Write(point.X);
            writer.Write(point.Y);
            writer.Write(point.Z);
            return index;
        }

        // Writes the points one after another and returns the index of the first. Rows store the
        // point count beside it so a reader can slice the buffer. An empty path returns the next
        // free index with a count of 0.
        int Path(IReadOnlyList<AquaViewMapDisplayPoint3D> path)
        {
            int index = checked((int)(bytes.Length / (sizeof(double) * 3)));
            foreach (AquaViewMapDisplayPoint3D point in path)
                Point(point);
            return index;
        }

        // Column order in each row is the layout a reader relies on. The Select calls run when
        // ToArray runs, in this initializer order, with array elements evaluated left to right, so
        // this order fixes the string and point indices.
        Dictionary<string, object[][]> tables = new(StringComparer.Ordinal)
        {
            ["junctions"] = source.Junctions.Select(
                item => (object[])[String(item.AssetKey), String(item.AssetId), Point(item.Invert), item.RimElevation, item.RimProvenance, item.Diagnostics]).ToArray(),
            ["conduits"] = source.Conduits.Select(
                item => (object[])[String(item.AssetKey), String(item.AssetId), String(item.FromAssetKey), String(item.ToAssetKey), Path(item.Centerline), item.Centerline.Count, item.PhysicalDiameter, item.CrossSectionShape, item.Provenance, item.Diagnostics, item.SectionOutline, item.FilledDepth]).ToArray(),
            ["rimSamples"] = source.RimSamples.Select(
                item => (object[])[String(item.AssetKey), Point(item.Position), item.Provenance]).ToArray(),
            ["orderedAssetKeys"] = source.OrderedAssetKeys.Select(item => (object[])[String(item)]).ToArray()
        };
        // Optional tables are added only for non-null collections, so a missing key means null and
        // an empty table means an empty collection.
        if (source.OtherNodes is not null)
            tables["otherNodes"] = source.OtherNodes.Select(
                item => (object[])[String(item.AssetKey), String(item.AssetId), String(item.ObjectTypeName), Point(item.Invert), item.TopElevation, item.Diagnostics]).ToArray();
        if (source.OtherLinks is not null)
            tables["otherLinks"] = source.OtherLinks.Select(
                item => (object[])[String(item.AssetKey), String(item.AssetId), String(item.ObjectTypeName), String(item.FromAssetKey), String(item.ToAssetKey), Path(item.ConnectionPath), item.ConnectionPath.Count, Point(item.SymbolPosition), item.CrossSectionShape, item.Diagnostics]).ToArray();
        if (source.WaterNodes is not null)
            tables["waterNodes"] = source.WaterNodes.Select(
                item => (object[])[String(item.AssetKey), String(item.AssetId), String(item.ObjectTypeName), Point(item.Position), item.Active]).ToArray();
        if (source.WaterLinks is not null)
            tables["waterLinks"] = source.WaterLinks.Select(
                item => (object[])[String(item.AssetKey), String(item.AssetId), String(item.ObjectTypeName), String(item.FromAssetKey), String(item.ToAssetKey), Path(item.Centerline), item.Centerline.Count, item.PhysicalDiameter, item.Active]).ToArray();
        if (source.AssetCatalog is not null)
            tables["assetCatalog"] = source.AssetCatalog.Select(
                item => (object[])[String(item.AssetKey), String(item.AssetId), item.ObjectTypeId, String(item.ObjectTypeName), item.Active, item.StaticAttributes]).ToArray();
        if (source.Subcatchments is not null)
            tables["subcatchments"] = source.Subcatchments.Select(
                item =>
                {
                    // Boundaries are 2D, so Z is set to 0 to share the same buffer. The offset is
                    // taken before writing, as in Path.
                    int offset = checked((int)(bytes.Length / (sizeof(double) * 3)));
                    foreach (AquaViewMapDisplayPoint2D point in item.Boundary)
                        Point(new AquaViewMapDisplayPoint3D(point.X, point.Y, 0));
                    return (object[])[String(item.AssetKey), String(item.AssetId), offset, item.Boundary.Count];
                }).ToArray();
        // Starts from a copy of the explicit map, then applies node structures and then link
        // structures. For the same key, a later entry replaces an earlier one.
        Dictionary<string, AquaViewMapDisplayStructure3D> structuresByAsset = source.StructureByAssetKey?.ToDictionary(
            item => item.Key, item => item.Value, StringComparer.Ordinal)
            ?? new(StringComparer.Ordinal);
        foreach (AquaViewMapDisplaySewerSymbolNode3D item in source.OtherNodes ?? [])
            if (item.Structure is not null)
                structuresByAsset[item.AssetKey] = item.Structure;
        foreach (AquaViewMapDisplaySewerSymbolLink3D item in source.OtherLinks ?? [])
            if (item.Structure is not null)
                structuresByAsset[item.AssetKey] = item.Structure;

        // The with expression keeps the scalar fields and empties the collections, since they now
        // live in the tables. The map is null when no structures were found.
        AquaViewMapDisplayStaticGeometry3DV1 header = source with
        {
            Junctions = [],
            Conduits = [],
            RimSamples = [],
            OrderedAssetKeys = [],
            OtherNodes = null,
            OtherLinks = null,
            WaterNodes = null,
            WaterLinks = null,
            AssetCatalog = null,
            Subcatchments = null,
            StructureByAssetKey = structuresByAsset.Count > 0 ? structuresByAsset : null
        };
        // Each string's position in this array matches the string index stored in the table rows.
        return new AquaViewMapDisplayPackedGeometry(Encoding, header, strings.ToArray(), tables, bytes.ToArray());
    }
}
