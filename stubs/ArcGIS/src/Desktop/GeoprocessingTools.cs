// Stand-in for the host's geoprocessing tools (the toolboxes that Geoprocessing.ExecuteToolAsync
// runs), for the tools and parameters the program calls. The vector tools compute their output
// with NetTopologySuite: Select, Generate Near Table, Delete, Feature To Raster, Raster To
// Polygon, Zonal Statistics and Clip; Idw interpolates its points; Flow Direction (D8), Flow
// Accumulation, Flow Length, Basin and Watershed follow the flow from cell to cell; Slope takes
// Horn's plane. The other raster tools write a plain raster of the input's grid: Fill a copy of
// its input, Snap Pour Point the points where they lie (not moved), the Raster Calculator zeros.
// Rasters are ESRI ASCII grids (.asc) or 32-bit float TIFFs (any other name) placed by a world
// file (.tfw), with a .prj beside them.
using System.Globalization;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using BitMiracle.LibTiff.Classic;
using NetTopologySuite.Features;
using IOPath = System.IO.Path;
using Nts = NetTopologySuite.Geometries;

namespace ArcGIS.Desktop.Core.Geoprocessing
{
    internal static class GeoprocessingTools
    {
        /// <summary>The tools here, by the names the program calls them; each takes the tool's values and returns its output.</summary>
        public static readonly Dictionary<string, Func<IReadOnlyList<string>, string>> Tools = new(StringComparer.OrdinalIgnoreCase)
        {
            ["analysis.Select"] = Select,
            ["analysis.GenerateNearTable"] = GenerateNearTable,
            ["management.Delete"] = Delete,
            ["Clip_management"] = Clip,
            ["Conversion.FeatureToRaster"] = v => Rasterize(v[0], v[1], null, v.Count > 3 && double.TryParse(v[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var size) ? size : 0).Write(v[2]),
            ["Conversion.RasterToPolygon"] = RasterToPolygon,
            ["Idw_3d"] = Idw,
            ["Idw_sa"] = Idw,
            ["Fill_sa"] = v => RasterGrid.Read(v[0]).Write(v[1]),
            ["FlowDirection_sa"] = v => FlowDirection(RasterGrid.Read(v[0])).Write(v[1]),
            ["FlowAccumulation_sa"] = FlowAccumulation,
            ["FlowLength_sa"] = FlowLength,
            ["Slope_sa"] = Slope,
            ["Basin_sa"] = Basin,
            ["Watershed_sa"] = Watershed,
            ["SnapPourPoint_sa"] = v => Rasterize(v[0], v[4], RasterGrid.Read(v[1]), 0).Write(v[2]),
            ["RasterCalculator_sa"] = v => RasterGrid.Read(v[0].Split('"')[1]).With(_ => 0).Write(v[1]),
            ["ZonalStatistics_sa"] = ZonalStatistics,
        };

        /// <summary>Runs a tool; a fault in its inputs fails the result with the fault's message, as the host's tools do.</summary>
        public static IGPResult Run(string toolPath, IReadOnlyList<string> values, GPToolExecuteEventHandler? callback)
        {
            try
            {
                var output = Tools[toolPath](values);
                var done = new GPMessage(GPMessageType.Informative, 0, $"{toolPath} succeeded.");
                callback?.Invoke("OnMessage", done);
                return new GPResult { ReturnValue = output, Values = new[] { output }, Messages = new IGPMessage[] { done } };
            }
            catch (Exception exception) when (exception is not OutOfMemoryException)
            {
                var message = new GPMessage(GPMessageType.Error, 1, $"{toolPath} failed: {exception.Message}");
                callback?.Invoke("OnMessage", message);
                return new GPResult { IsFailed = true, ErrorCode = 1, Messages = new IGPMessage[] { message } };
            }
        }

        /// <summary>A path as this machine writes it: the program joins paths with backslashes.</summary>
        internal static string Local(string path) => IOPath.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;

        /// <summary>A table named by a layer of the active map, or by its path such as C:\data\water.gdb\Pipes.</summary>
        private static Table OpenTable(string name)
        {
            var layer = Mapping.MapView.Active?.Map.FindLayers(name, true).OfType<Mapping.BasicFeatureLayer>().FirstOrDefault();
            return layer?.GetTable() ?? Mapping.LayerDataSource.Open(new Uri(IOPath.GetFullPath(Local(name))))!;
        }

        /// <summary>A new dataset at a path inside a geodatabase, replacing one of that name; the project's default geodatabase is made when it is not there yet.</summary>
        private static StoredDataset Create(string path, IEnumerable<FieldDescription> fields, ShapeDescription? shape)
        {
            var full = IOPath.GetFullPath(Local(path)).TrimEnd('/', '\\');
            var parent = IOPath.GetDirectoryName(full)!;
            var store = StoredGeodatabase.Open(parent, true, IOPath.GetExtension(parent).Equals(".gdb", StringComparison.OrdinalIgnoreCase));
            var stored = new StoredDataset(IOPath.GetFileName(full), fields.ToList(), shape, null);
            lock (store.Datasets) store.Datasets[stored.Name] = stored;
            store.Changed();
            return stored;
        }

        private static void Add(StoredDataset stored, IDictionary<string, object?> values)
        {
            var row = stored.Rows.NewRow();
            row[stored.ObjectIdField] = stored.NextId++;
            foreach (var (name, value) in values) row[name] = Table.Convert(value, stored.Rows.Columns[name].DataType);
            stored.Rows.Rows.Add(row);
        }

        /// <summary>analysis.Select (in_features, out_feature_class, where_clause): copies the features the clause keeps.</summary>
        private static string Select(IReadOnlyList<string> values)
        {
            var source = OpenTable(values[0]);
            var output = Create(values[1], source.Stored.Fields.Select(field => new FieldDescription(field)), source.Stored.Shape);
            foreach (var row in source.Rows(new QueryFilter { WhereClause = values.Count > 2 ? values[2] : "" }))
                Add(output, source.Stored.Fields.Where(field => field.FieldType != FieldType.OID).ToDictionary(field => field.Name, field => (object?)row[field.Name]));
            Flush(values[1]);
            return values[1];
        }

        private static void Flush(string path) => StoredGeodatabase.Open(IOPath.GetDirectoryName(IOPath.GetFullPath(Local(path)).TrimEnd('/', '\\'))!, false, false).Flush();

        /// <summary>
        /// analysis.GenerateNearTable (in_features, near_features, out_table, search_radius, location,
        /// angle, closest "ALL" or "CLOSEST", closest_count, method): for each input feature the near
        /// features within the radius, as IN_FID, NEAR_FID, NEAR_DIST and NEAR_RANK, nearest first.
        /// Distances are planar, in the unit of the coordinates (meters here).
        /// </summary>
        private static string GenerateNearTable(IReadOnlyList<string> values)
        {
            var (input, near) = (OpenTable(values[0]), OpenTable(values[1]));
            var radius = double.PositiveInfinity;
            if (values.Count > 3 && values[3].Split(' ') is { Length: > 0 } words && double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                radius = number * (words.Length > 1 && words[1].StartsWith("Feet", StringComparison.OrdinalIgnoreCase) ? 0.3048 : 1);
            var all = values.Count > 6 && values[6].Equals("ALL", StringComparison.OrdinalIgnoreCase);
            var count = values.Count > 7 && int.TryParse(values[7], out var n) && n > 0 ? n : int.MaxValue;
            var nearShapes = near.Rows(null).Where(row => row[near.Stored.ShapeField!] is Geometry).Select(row => ((long)row[near.Stored.ObjectIdField], (Geometry)row[near.Stored.ShapeField!])).ToList();
            var output = Create(values[2], new[] { new FieldDescription("IN_FID", FieldType.Integer), new FieldDescription("NEAR_FID", FieldType.Integer), new FieldDescription("NEAR_DIST", FieldType.Double), new FieldDescription("NEAR_RANK", FieldType.Integer) }, null);
            foreach (var row in input.Rows(null))
            {
                if (row[input.Stored.ShapeField!] is not Geometry shape) continue;
                var found = nearShapes.Select(item => (Id: item.Item1, Distance: GeometryEngine.Instance.Distance(shape, item.Item2))).Where(item => item.Distance <= radius).OrderBy(item => item.Distance).Take(all ? count : 1);
                var rank = 1;
                foreach (var (id, distance) in found)
                    Add(output, new Dictionary<string, object?> { ["IN_FID"] = row[input.Stored.ObjectIdField], ["NEAR_FID"] = id, ["NEAR_DIST"] = distance, ["NEAR_RANK"] = rank++ });
            }
            Flush(values[2]);
            return values[2];
        }

        /// <summary>management.Delete (in_data): a raster or shapefile with its side files, or a dataset of a geodatabase.</summary>
        private static string Delete(IReadOnlyList<string> values)
        {
            var full = IOPath.GetFullPath(Local(values[0])).TrimEnd('/', '\\');
            if (File.Exists(full))
            {
                foreach (var side in new[] { ".tfw", ".prj", ".shx", ".dbf", ".cpg" }) File.Delete(IOPath.ChangeExtension(full, side));
                File.Delete(full);
                return values[0];
            }
            var store = StoredGeodatabase.Open(IOPath.GetDirectoryName(full)!, false, false);
            lock (store.Datasets)
                if (!store.Datasets.Remove(IOPath.GetFileName(full))) throw new FileNotFoundException("The dataset does not exist.", values[0]);
            store.Changed();
            store.Flush();
            return values[0];
        }

        /// <summary>
        /// Conversion.FeatureToRaster (in_features, field, out_raster, cell_size), and the grid of
        /// Snap Pour Point: each feature's value in the cells it covers (a point in the cell it lies
        /// in). Without a template the grid spans the features, its cells the shorter side / 250.
        /// </summary>
        private static RasterGrid Rasterize(string features, string field, RasterGrid? template, double cellSize)
        {
            var table = OpenTable(features);
            var rows = table.Rows(null).Where(row => row[table.Stored.ShapeField!] is Geometry { IsEmpty: false } && row[field] is not DBNull).ToList();
            var grid = template?.With(_ => RasterGrid.NoData) ?? RasterGrid.Over(rows.Select(row => ((Geometry)row[table.Stored.ShapeField!]).Extent), cellSize, table.Stored.Shape?.SpatialReference);
            foreach (var row in rows)
            {
                var shape = (Geometry)row[table.Stored.ShapeField!];
                var value = Convert.ToDouble(row[field], CultureInfo.InvariantCulture);
                if (shape is MapPoint point) grid.Set(point.X, point.Y, value);
                else for (var cell = 0; cell < grid.Cells.Length; cell++)
                        if (GeometryEngine.Instance.Contains(shape, grid.Center(cell))) grid.Cells[cell] = value;
            }
            return grid;
        }

        /// <summary>Idw (in_point_features, z_field, out_raster, cell_size): inverse distance weighting of power 2 over all the points.</summary>
        private static string Idw(IReadOnlyList<string> values)
        {
            var table = OpenTable(values[0]);
            var points = table.Rows(null).Where(row => row[table.Stored.ShapeField!] is MapPoint { IsEmpty: false } && row[values[1]] is not DBNull)
                .Select(row => ((MapPoint)row[table.Stored.ShapeField!], Convert.ToDouble(row[values[1]], CultureInfo.InvariantCulture))).ToList();
            if (points.Count == 0) throw new InvalidOperationException("The input has no points with a value.");
            var size = values.Count > 3 && double.TryParse(values[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var given) ? given : 0;
            var grid = RasterGrid.Over(points.Select(p => p.Item1.Extent), size, table.Stored.Shape?.SpatialReference);
            for (var cell = 0; cell < grid.Cells.Length; cell++)
            {
                var center = grid.Center(cell);
                double weights = 0, sum = 0;
                foreach (var (point, value) in points)
                {
                    var squared = (point.X - center.X) * (point.X - center.X) + (point.Y - center.Y) * (point.Y - center.Y);
                    if (squared == 0) { weights = 1; sum = value; break; }
                    weights += 1 / squared; sum += value / squared;
                }
                grid.Cells[cell] = sum / weights;
            }
            return grid.Write(values[2]);
        }

        /// <summary>
        /// Slope_sa (in_raster, out_raster, output_measurement): the rise of each cell's plane by
        /// Horn's 3 by 3 weights (a neighbour outside the raster or NoData counts as the cell), in
        /// percent (PERCENT_RISE) or else degrees.
        /// </summary>
        private static string Slope(IReadOnlyList<string> values)
        {
            var surface = RasterGrid.Read(values[0]);
            var percent = values.Count > 2 && values[2].Equals("PERCENT_RISE", StringComparison.OrdinalIgnoreCase);
            return surface.With(cell =>
            {
                var (column, row, z) = (cell % surface.Width, cell / surface.Width, surface.Cells[cell]);
                if (z == RasterGrid.NoData) return RasterGrid.NoData;
                double At(int dx, int dy) => column + dx is var x && row + dy is var y && x >= 0 && y >= 0 && x < surface.Width && y < surface.Height && surface.Cells[y * surface.Width + x] != RasterGrid.NoData ? surface.Cells[y * surface.Width + x] : z;
                var east = (At(1, -1) + 2 * At(1, 0) + At(1, 1) - At(-1, -1) - 2 * At(-1, 0) - At(-1, 1)) / (8 * surface.CellSize);
                var south = (At(-1, 1) + 2 * At(0, 1) + At(1, 1) - At(-1, -1) - 2 * At(0, -1) - At(1, -1)) / (8 * surface.CellSize);
                var rise = Math.Sqrt(east * east + south * south);
                return percent ? rise * 100 : Math.Atan(rise) * 180 / Math.PI;
            }).Write(values[1]);
        }

        /// <summary>The D8 codes of the eight neighbours: east, south east, south, south west, west, north west, north, north east.</summary>
        private static readonly (int Code, int Column, int Row)[] Directions = { (1, 1, 0), (2, 1, 1), (4, 0, 1), (8, -1, 1), (16, -1, 0), (32, -1, -1), (64, 0, -1), (128, 1, -1) };

        /// <summary>
        /// FlowDirection_sa (in_surface_raster, out_flow_direction_raster): each cell's D8 code
        /// towards its steepest downslope neighbour; an edge cell with none flows out of the
        /// raster, an inner one is a sink (0).
        /// </summary>
        private static RasterGrid FlowDirection(RasterGrid surface) => surface.With(cell =>
        {
            var (column, row, z) = (cell % surface.Width, cell / surface.Width, surface.Cells[cell]);
            if (z == RasterGrid.NoData) return RasterGrid.NoData;
            var (code, steepest, outward) = (0, 0.0, 0);
            foreach (var (direction, dx, dy) in Directions)
            {
                var (x, y) = (column + dx, row + dy);
                if (x < 0 || y < 0 || x >= surface.Width || y >= surface.Height || surface.Cells[y * surface.Width + x] == RasterGrid.NoData) { if (outward == 0) outward = direction; continue; }
                var drop = (z - surface.Cells[y * surface.Width + x]) / (dx != 0 && dy != 0 ? Math.Sqrt(2) : 1);
                if (drop > steepest) (code, steepest) = (direction, drop);
            }
            return code != 0 ? code : outward;
        });

        /// <summary>The cell each cell flows into, or -1 where the flow leaves the raster or ends in a sink.</summary>
        private static int[] Downstream(RasterGrid directions) => Enumerable.Range(0, directions.Cells.Length).Select(cell =>
        {
            var step = Directions.FirstOrDefault(direction => direction.Code == directions.Cells[cell]);
            var (x, y) = (cell % directions.Width + step.Column, cell / directions.Width + step.Row);
            return step.Code == 0 || x < 0 || y < 0 || x >= directions.Width || y >= directions.Height ? -1 : y * directions.Width + x;
        }).ToArray();

        /// <summary>Follows the flow from a cell until the function gives a value for a cell on its way (or for the cell where it ends); NoData in a loop.</summary>
        private static double Follow(int[] next, int cell, Func<int, bool, double?> valueAt)
        {
            for (var steps = 0; cell >= 0 && steps <= next.Length; steps++, cell = next[cell])
                if (valueAt(cell, next[cell] < 0) is { } value) return value;
            return RasterGrid.NoData;
        }

        /// <summary>FlowAccumulation_sa (in_flow_direction_raster, out_accumulation_raster): the number of cells that flow into each cell.</summary>
        private static string FlowAccumulation(IReadOnlyList<string> values)
        {
            var directions = RasterGrid.Read(values[0]);
            var next = Downstream(directions);
            var accumulation = directions.With(cell => directions.Cells[cell] == RasterGrid.NoData ? RasterGrid.NoData : 0);
            for (var cell = 0; cell < next.Length; cell++)
                if (directions.Cells[cell] != RasterGrid.NoData)
                    for (int downstream = next[cell], steps = 0; downstream >= 0 && steps < next.Length; downstream = next[downstream], steps++) accumulation.Cells[downstream]++;
            return accumulation.Write(values[1]);
        }

        /// <summary>
        /// FlowLength_sa (in_flow_direction_raster, out_raster, direction_measurement): the length
        /// of the longest flow path into each cell (UPSTREAM), or of the path from it out of the
        /// raster or into a sink (DOWNSTREAM), a diagonal step being √2 cells long.
        /// </summary>
        private static string FlowLength(IReadOnlyList<string> values)
        {
            var directions = RasterGrid.Read(values[0]);
            var next = Downstream(directions);
            var upstream = values.Count < 3 || !values[2].Equals("DOWNSTREAM", StringComparison.OrdinalIgnoreCase);
            var length = directions.With(cell => directions.Cells[cell] == RasterGrid.NoData ? RasterGrid.NoData : 0);
            for (var cell = 0; cell < next.Length; cell++)
            {
                if (directions.Cells[cell] == RasterGrid.NoData) continue;
                var travelled = 0.0;
                for (int at = cell, steps = 0; next[at] >= 0 && steps < next.Length; at = next[at], steps++)
                {
                    travelled += directions.CellSize * ((int)directions.Cells[at] is 2 or 8 or 32 or 128 ? Math.Sqrt(2) : 1);
                    if (upstream) length.Cells[next[at]] = Math.Max(length.Cells[next[at]], travelled);
                }
                if (!upstream) length.Cells[cell] = travelled;
            }
            return length.Write(values[1]);
        }

        /// <summary>Basin_sa (in_flow_direction_raster, out_raster): the drainage basins, numbered from 1 by the cell where each ends.</summary>
        private static string Basin(IReadOnlyList<string> values)
        {
            var directions = RasterGrid.Read(values[0]);
            var next = Downstream(directions);
            var outlets = new Dictionary<int, int>();
            return directions.With(cell => directions.Cells[cell] == RasterGrid.NoData ? RasterGrid.NoData
                : Follow(next, cell, (at, last) => last ? outlets.TryGetValue(at, out var basin) ? basin : outlets[at] = outlets.Count + 1 : null)).Write(values[1]);
        }

        /// <summary>
        /// Watershed_sa (in_flow_direction_raster, in_pour_point_data, out_raster): each cell whose
        /// flow reaches a pour point cell takes that cell's value. The pour point raster is named
        /// by its path, with or without ".tif", and has the flow direction raster's grid.
        /// </summary>
        private static string Watershed(IReadOnlyList<string> values)
        {
            var directions = RasterGrid.Read(values[0]);
            var pour = RasterGrid.Read(new[] { values[1], values[1] + ".tif" }.FirstOrDefault(path => File.Exists(Local(path))) ?? values[1]);
            var next = Downstream(directions);
            return directions.With(cell => directions.Cells[cell] == RasterGrid.NoData ? RasterGrid.NoData
                : Follow(next, cell, (at, last) => pour.Cells[at] != RasterGrid.NoData ? pour.Cells[at] : last ? RasterGrid.NoData : null)).Write(values[2]);
        }

        /// <summary>
        /// ZonalStatistics_sa (in_zone_data, zone_field, in_value_raster, out_raster, statistics_type):
        /// each cell of a zone (the polygon holding its center) gets the statistic of the zone's
        /// cells: MEAN, MAXIMUM, MINIMUM or SUM.
        /// </summary>
        private static string ZonalStatistics(IReadOnlyList<string> values)
        {
            var zones = OpenTable(values[0]);
            var shapes = zones.Rows(null).Select(row => row[zones.Stored.ShapeField!]).OfType<Geometry>().ToList();
            var grid = RasterGrid.Read(values[2]);
            var zoneOf = Enumerable.Range(0, grid.Cells.Length).Select(cell => shapes.FindIndex(shape => GeometryEngine.Instance.Contains(shape, grid.Center(cell)))).ToArray();
            var statistic = values.Count > 4 ? values[4].ToUpperInvariant() : "MEAN";
            var results = zoneOf.Where(zone => zone >= 0).Distinct().ToDictionary(zone => zone, zone =>
            {
                var cells = Enumerable.Range(0, grid.Cells.Length).Where(cell => zoneOf[cell] == zone && grid.Cells[cell] != RasterGrid.NoData).Select(cell => grid.Cells[cell]).DefaultIfEmpty(RasterGrid.NoData).ToList();
                return statistic switch { "MAXIMUM" => cells.Max(), "MINIMUM" => cells.Min(), "SUM" => cells.Sum(), _ => cells.Average() };
            });
            return grid.With(cell => zoneOf[cell] < 0 ? RasterGrid.NoData : results[zoneOf[cell]]).Write(values[3]);
        }

        /// <summary>
        /// Clip_management (in_raster, rectangle, out_raster, in_template_dataset, nodata_value,
        /// clipping_geometry): the cells within the template's extent; with "ClippingGeometry" those
        /// outside its shapes become NoData.
        /// </summary>
        private static string Clip(IReadOnlyList<string> values)
        {
            var grid = RasterGrid.Read(values[0]);
            if (values.Count < 4 || values[3].Length == 0 || values[3] == "#") return grid.Write(values[2]);
            var table = OpenTable(values[3]);
            var shapes = table.Rows(null).Select(row => row[table.Stored.ShapeField!]).OfType<Geometry>().ToList();
            var extent = shapes.Select(shape => shape.Extent).Aggregate((a, b) => a.Union(b));
            var (left, top) = grid.Cell(extent.XMin, extent.YMax);
            var (right, bottom) = grid.Cell(extent.XMax, extent.YMin);
            (left, top, right, bottom) = (Math.Max(left, 0), Math.Max(top, 0), Math.Min(right, grid.Width - 1), Math.Min(bottom, grid.Height - 1));
            if (right < left || bottom < top) throw new InvalidOperationException("The clip extent does not overlap the raster.");
            var clipped = new RasterGrid(right - left + 1, bottom - top + 1, grid.Left + left * grid.CellSize, grid.Bottom + (grid.Height - 1 - bottom) * grid.CellSize, grid.CellSize) { Projection = grid.Projection };
            clipped = clipped.With(cell => grid.Cells[(top + cell / clipped.Width) * grid.Width + left + cell % clipped.Width]);
            var mask = values.Count > 5 && values[5].Equals("ClippingGeometry", StringComparison.OrdinalIgnoreCase);
            return clipped.With(cell => !mask || shapes.Any(shape => GeometryEngine.Instance.Contains(shape, clipped.Center(cell))) ? clipped.Cells[cell] : RasterGrid.NoData).Write(values[2]);
        }

        /// <summary>
        /// Conversion.RasterToPolygon (in_raster, out_polygon_features): a shapefile of one polygon
        /// for each connected area of cells of one value, holding the value in "gridcode".
        /// </summary>
        private static string RasterToPolygon(IReadOnlyList<string> values)
        {
            var grid = RasterGrid.Read(values[0]);
            var factory = new Nts.GeometryFactory();
            var features = new List<IFeature>();
            var id = 1;
            foreach (var group in Enumerable.Range(0, grid.Cells.Length).Where(cell => grid.Cells[cell] != RasterGrid.NoData).GroupBy(cell => grid.Cells[cell]).OrderBy(group => group.Key))
            {
                var union = NetTopologySuite.Operation.Union.CascadedPolygonUnion.Union(group.Select(cell =>
                {
                    var center = grid.Center(cell);
                    return (Nts.Geometry)factory.ToGeometry(new Nts.Envelope(center.X - grid.CellSize / 2, center.X + grid.CellSize / 2, center.Y - grid.CellSize / 2, center.Y + grid.CellSize / 2));
                }).ToList());
                for (var part = 0; part < union.NumGeometries; part++)
                    features.Add(new NetTopologySuite.Features.Feature(union.GetGeometryN(part), new AttributesTable { { "Id", id++ }, { "gridcode", (int)Math.Round(group.Key) } }));
            }
            var path = Local(values[1]);
            Directory.CreateDirectory(IOPath.GetDirectoryName(IOPath.GetFullPath(path))!);
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(features, path, grid.Projection);
            return values[1];
        }
    }

    /// <summary>A single-band raster: its cells row by row from the top, and where its lower left corner lies.</summary>
    internal sealed class RasterGrid
    {
        public const double NoData = -9999;

        public RasterGrid(int width, int height, double left, double bottom, double cellSize)
        {
            (Width, Height, Left, Bottom, CellSize) = (width, height, left, bottom, cellSize);
            Cells = new double[width * height];
        }

        public int Width { get; }
        public int Height { get; }
        public double Left { get; }
        public double Bottom { get; }
        public double CellSize { get; }
        public double[] Cells { get; private set; }
        /// <summary>The well-known text of the spatial reference, kept in a .prj beside the raster.</summary>
        public string? Projection { get; init; }

        /// <summary>A grid spanning the extents, of cells given or else the shorter side / 250 (the longer where the shorter is 0), all NoData.</summary>
        public static RasterGrid Over(IEnumerable<Envelope> extents, double cellSize, SpatialReference? reference)
        {
            var extent = extents.Aggregate((a, b) => a.Union(b));
            if (cellSize <= 0) cellSize = Math.Min(extent.Width, extent.Height) > 0 ? Math.Min(extent.Width, extent.Height) / 250 : Math.Max(extent.Width, extent.Height) > 0 ? Math.Max(extent.Width, extent.Height) / 250 : 1;
            var grid = new RasterGrid(Math.Max(1, (int)Math.Ceiling(extent.Width / cellSize)), Math.Max(1, (int)Math.Ceiling(extent.Height / cellSize)), extent.XMin, extent.YMin, cellSize) { Projection = reference is { Wkt.Length: > 0 } ? reference.Wkt : null };
            return grid.With(_ => NoData);
        }

        /// <summary>A grid of the same shape whose cells the function gives, by index.</summary>
        public RasterGrid With(Func<int, double> value)
        {
            var grid = new RasterGrid(Width, Height, Left, Bottom, CellSize) { Projection = Projection };
            for (var cell = 0; cell < Cells.Length; cell++) grid.Cells[cell] = value(cell);
            return grid;
        }

        public (int Column, int Row) Cell(double x, double y) => ((int)Math.Floor((x - Left) / CellSize), (int)Math.Floor((Bottom + Height * CellSize - y) / CellSize));

        public void Set(double x, double y, double value)
        {
            var (column, row) = Cell(x, y);
            // A point on the right or bottom edge lies in the last cell.
            if (column == Width && x <= Left + Width * CellSize) column--;
            if (row == Height && y >= Bottom) row--;
            if (column >= 0 && row >= 0 && column < Width && row < Height) Cells[row * Width + column] = value;
        }

        public MapPoint Center(int cell) => MapPointBuilderEx.CreateMapPoint(Left + (cell % Width + 0.5) * CellSize, Bottom + (Height - cell / Width - 0.5) * CellSize);

        /// <summary>
        /// Reads an ESRI ASCII grid (ncols, nrows, xllcorner or xllcenter, yllcorner or yllcenter,
        /// cellsize, NODATA_value, then the rows from the top) or a TIFF placed by its world file.
        /// </summary>
        public static RasterGrid Read(string path)
        {
            path = GeoprocessingTools.Local(path);
            var prj = IOPath.ChangeExtension(path, ".prj");
            var projection = File.Exists(prj) ? File.ReadAllText(prj).Trim() : null;
            if (IOPath.GetExtension(path).Equals(".asc", StringComparison.OrdinalIgnoreCase))
            {
                var tokens = File.ReadAllText(path).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
                var header = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                var next = 0;
                for (; next + 1 < tokens.Length && char.IsLetter(tokens[next][0]); next += 2)
                    header[tokens[next]] = double.Parse(tokens[next + 1], CultureInfo.InvariantCulture);
                var size = header["cellsize"];
                // A grid given by the centre of its lower left cell starts half a cell further down and left.
                var grid = new RasterGrid((int)header["ncols"], (int)header["nrows"], header.TryGetValue("xllcorner", out var x) ? x : header["xllcenter"] - size / 2,
                    header.TryGetValue("yllcorner", out var y) ? y : header["yllcenter"] - size / 2, size) { Projection = projection };
                var noData = header.TryGetValue("NODATA_value", out var given) ? given : NoData;
                var cells = tokens.Skip(next).Take(grid.Cells.Length).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
                return grid.With(cell => cells[cell] == noData ? NoData : cells[cell]);
            }
            if (IOPath.GetExtension(path) is { Length: > 0 } extension && !extension.StartsWith(".tif", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException($"Reading the raster {path} needs the ArcGIS Pro raster engine, which is not available in this stand-in.");
            using var tiff = Tiff.Open(path, "r") ?? throw new FileNotFoundException("The raster could not be read.", path);
            int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(), height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            var bits = tiff.GetField(TiffTag.BITSPERSAMPLE)?[0].ToInt() ?? 8;
            var format = (SampleFormat)(tiff.GetField(TiffTag.SAMPLEFORMAT)?[0].ToInt() ?? (int)SampleFormat.UINT);
            // The world file gives the cell size and the centre of the top left cell.
            var world = IOPath.ChangeExtension(path, ".tfw");
            var place = File.Exists(world) ? File.ReadAllLines(world).Where(line => line.Trim().Length > 0).Select(line => double.Parse(line, CultureInfo.InvariantCulture)).ToArray() : new double[] { 1, 0, 0, -1, 0.5, height - 0.5 };
            var tif = new RasterGrid(width, height, place[4] - place[0] / 2, place[5] + place[0] / 2 - height * place[0], place[0]) { Projection = projection };
            var line = new byte[tiff.ScanlineSize()];
            for (var row = 0; row < height; row++)
            {
                tiff.ReadScanline(line, row);
                for (var column = 0; column < width; column++)
                    tif.Cells[row * width + column] = (bits, format) switch
                    {
                        (32, SampleFormat.IEEEFP) => BitConverter.ToSingle(line, column * 4),
                        (64, SampleFormat.IEEEFP) => BitConverter.ToDouble(line, column * 8),
                        (32, SampleFormat.INT) => BitConverter.ToInt32(line, column * 4),
                        (32, _) => BitConverter.ToUInt32(line, column * 4),
                        (16, SampleFormat.INT) => BitConverter.ToInt16(line, column * 2),
                        (16, _) => BitConverter.ToUInt16(line, column * 2),
                        _ => line[column]
                    };
            }
            return tif;
        }

        /// <summary>Writes the grid where the path says, as an ASCII grid (.asc) or else a 32-bit float TIFF with its world file; returns the path.</summary>
        public string Write(string path)
        {
            var local = GeoprocessingTools.Local(path);
            Directory.CreateDirectory(IOPath.GetDirectoryName(IOPath.GetFullPath(local))!);
            var prj = IOPath.ChangeExtension(local, ".prj");
            if (Projection is not null) File.WriteAllText(prj, Projection); else File.Delete(prj);
            string Text(double number) => number.ToString("R", CultureInfo.InvariantCulture);
            if (IOPath.GetExtension(local).Equals(".asc", StringComparison.OrdinalIgnoreCase))
            {
                File.WriteAllLines(local, new[] { $"ncols {Width}", $"nrows {Height}", $"xllcorner {Text(Left)}", $"yllcorner {Text(Bottom)}", $"cellsize {Text(CellSize)}", $"NODATA_value {Text(NoData)}" }
                    .Concat(Enumerable.Range(0, Height).Select(row => string.Join(" ", Cells.Skip(row * Width).Take(Width).Select(Text)))));
                return path;
            }
            using (var tiff = Tiff.Open(local, "w"))
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, Width);
                tiff.SetField(TiffTag.IMAGELENGTH, Height);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 32);
                tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.IEEEFP);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tiff.SetField(TiffTag.ROWSPERSTRIP, Height);
                var line = new byte[Width * 4];
                for (var row = 0; row < Height; row++)
                {
                    Buffer.BlockCopy(Cells.Skip(row * Width).Take(Width).Select(cell => (float)cell).ToArray(), 0, line, 0, line.Length);
                    tiff.WriteScanline(line, row);
                }
            }
            File.WriteAllLines(IOPath.ChangeExtension(local, ".tfw"), new[] { CellSize, 0, 0, -CellSize, Left + CellSize / 2, Bottom + Height * CellSize - CellSize / 2 }.Select(Text));
            return path;
        }
    }
}
