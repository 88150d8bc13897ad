/*
 * Reads the 2D flood output binary against the static mesh it belongs to. Initialize must run
 * first: it projects the mesh, sets both sets of bounds and loads the persisted maxima. Every
 * later frame read checks that the file's mesh count equals the loaded one. The file holds two
 * Int32 counts (steps, meshes), then per step an 8-byte OLE date and nine floats per mesh, then
 * optionally four floats per mesh whose second is the maximum depth. Each read reopens the file
 * and positions itself under _outputGate.
 */
using System.Globalization;
using CyneTra.Application;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule;

/// <summary>
/// The mesh and flood-output half of DataLoader: static mesh arrays in longitude/latitude, bounds,
/// frames read from the 2D output binary, maximum depths and export leases.
/// </summary>
public sealed partial class DataLoader
{
    /// <summary>
    /// This many floats are stored per mesh in each frame record; ReadFrame keeps seven of them.
    /// </summary>
    private const int ValuesPerMesh = 9;
    /// <summary>
    /// This many floats are stored per mesh in the trailing maxima block; only the second is used.
    /// </summary>
    private const int MaximaPerMesh = 4;
    /// <summary>
    /// Serializes the positioned reads of ReadFrame and ReadPersistedMaxDepths across threads.
    /// </summary>
    private readonly object _outputGate = new();
    private StaticMeshData? _staticMesh;
    private IReadOnlyList<string> _timelineLabels = Array.Empty<string>();
    /// <summary>
    /// Holds the per-mesh maximum depths, taken from the file's maxima block or from
    /// ComputeGlobalMaxDepth. It is null until one of them succeeds.
    /// </summary>
    private float[]? _maxDepths;

    public int TotalTimesteps { get; private set; }
    public double GlobalMaxDepth { get; private set; }
    public bool HasPersistedGlobalMaxDepth { get; private set; }
    public bool HasBounds { get; private set; }
    public bool HasWGS84Bounds { get; private set; }
    public double MinX { get; private set; }
    public double MaxX { get; private set; }
    public double MinY { get; private set; }
    public double MaxY { get; private set; }
    public double MinLon { get; private set; }
    public double MaxLon { get; private set; }
    public double MinLat { get; private set; }
    public double MaxLat { get; private set; }

    /// <summary>
    /// The 2D output binary: the given source output file, else the scenario's (or the active
    /// scenario's) output path with "2D" appended, as the 2D run writes it.
    /// </summary>
    public string OutputFilePath => !string.IsNullOrWhiteSpace(SourceOutputFilePath)
        ? SourceOutputFilePath
        : ResolveScenarioOutputPath(ScenarioName);

    /// <summary>
    /// True when the file is missing, unreadable, too short, or has a step or mesh count that is
    /// not positive.
    /// </summary>
    public bool IsSourceOutputUnavailable => ReadHeader(OutputFilePath) is null;

    /// <summary>The period count of the active scenario's 2D output; 0 when there is none.</summary>
    public static int GetTotalTimesteps() => ReadHeader(ResolveScenarioOutputPath(string.Empty))?.Steps ?? 0;

    private static string ResolveScenarioOutputPath(string scenarioName)
    {
        var assetService = AssetService.GetInstance();
        // Without registered assets no path can be formed, and the empty result makes ReadHeader
        // return null.
        if (assetService?.AssetRegInfo is null) return string.Empty;
        string scenario = string.IsNullOrWhiteSpace(scenarioName) ? assetService.AssetRegInfo.ActiveScenario : scenarioName;
        return assetService.GetModelOutputPath(scenario, "", false) + "2D";
    }

    private static (int Steps, int Meshes)? ReadHeader(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
        try
        {
            // ReadWrite sharing lets the header be read while a writer still holds the file open.
            using var reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            int steps = reader.ReadInt32(), meshes = reader.ReadInt32();
            return steps > 0 && meshes > 0 ? (steps, meshes) : null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// Projects the mesh records to longitude/latitude, sets the bounds, and reads the persisted
    /// maxima when the output carries them. Mesh ids are the record positions, as on the mesh layer.
    /// </summary>
    public void Initialize(List<MeshRecord> meshes, int totalTimesteps, IReadOnlyList<string>? timelineLabels)
    {
        if (meshes is null || meshes.Count == 0) throw new ArgumentException("The 2D mesh is empty.", nameof(meshes));
        // Mesh ids are simply 0 to n-1, so id i always indexes record i in every per-mesh array.
        var mesh = new StaticMeshData { MeshIds = Enumerable.Range(0, meshes.Count).ToArray(), Elevations = new float[meshes.Count] };
        // Bounds start inverted so that the first point sets them. With no points at all they stay
        // inverted, and HasBounds comes out false.
        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
        double minLon = double.MaxValue, minLat = double.MaxValue, maxLon = double.MinValue, maxLat = double.MinValue;
        for (int index = 0; index < meshes.Count; index++)
        {
            // A null record, or one without points, yields an empty ring but keeps its position
            // and id.
            var points = meshes[index]?.Points ?? new List<CyneTra.Core.Common.Vertix>();
            var ring = points.Select(point => ProjectCoordinateToLngLat(point.X, point.Y)).ToArray();
            foreach (var point in points)
            {
                minX = Math.Min(minX, point.X); maxX = Math.Max(maxX, point.X);
                minY = Math.Min(minY, point.Y); maxY = Math.Max(maxY, point.Y);
            }
            foreach (var lngLat in ring)
            {
                minLon = Math.Min(minLon, lngLat[0]); maxLon = Math.Max(maxLon, lngLat[0]);
                minLat = Math.Min(minLat, lngLat[1]); maxLat = Math.Max(maxLat, lngLat[1]);
            }
            mesh.PolygonCoords.Add(ring);
            // The closed ring repeats the first vertex at the end, so a four-point ring becomes
            // five points.
            mesh.ClosedPolygonCoords.Add(ring.Length > 0 ? ring.Concat(new[] { ring[0] }).ToArray() : ring);
            // The centroid is the plain average of the ring's vertices, not an area centroid. An
            // empty ring gets NaN for both values.
            mesh.CentroidCoords.Add(ring.Length > 0
                ? new[] { ring.Average(point => point[0]), ring.Average(point => point[1]) }
                : new[] { double.NaN, double.NaN });
            mesh.Elevations[index] = (float)(meshes[index]?.Z ?? 0d);
        }

        _staticMesh = mesh;
        TotalTimesteps = totalTimesteps;
        _timelineLabels = timelineLabels ?? Array.Empty<string>();
        HasBounds = maxX >= minX && maxY >= minY;
        (MinX, MaxX, MinY, MaxY) = HasBounds ? (minX, maxX, minY, maxY) : (0, 0, 0, 0);
        // Lon/lat bounds count only when _mapSpatialReference is set and the box lies within
        // -180..180 and -90..90. Otherwise they are zeroed, like the projected bounds.
        HasWGS84Bounds = _mapSpatialReference is not null && maxLon >= minLon && maxLat >= minLat
            && minLon >= -180 && maxLon <= 180 && minLat >= -90 && maxLat <= 90;
        (MinLon, MaxLon, MinLat, MaxLat) = HasWGS84Bounds ? (minLon, maxLon, minLat, maxLat) : (0, 0, 0, 0);
        // This must follow the assignment of _staticMesh, because the maxima read compares the
        // file's mesh count with it.
        _maxDepths = ReadPersistedMaxDepths();
        HasPersistedGlobalMaxDepth = _maxDepths is not null;
        // Without persisted maxima, GlobalMaxDepth stays 0 until ComputeGlobalMaxDepth runs.
        GlobalMaxDepth = _maxDepths is { Length: > 0 } ? _maxDepths.Max() : 0d;
    }

    public StaticMeshData? GetStaticMeshData() => _staticMesh;

    public double[] GetPolygonCoordsFlat() =>
        _staticMesh?.PolygonCoords.SelectMany(ring => ring.SelectMany(point => point)).ToArray() ?? Array.Empty<double>();

    /// <summary>The start of each mesh polygon in the flat coordinate array, in coordinate values.</summary>
    public uint[] GetPolygonRingOffsetsFlat()
    {
        var offsets = new List<uint>();
        uint offset = 0;
        foreach (var ring in _staticMesh?.PolygonCoords ?? new List<double[][]>())
        {
            offsets.Add(offset);
            // Offsets count doubles, two per point, so rings of 4 and 5 points give offsets 0 and
            // 8.
            offset += (uint)(ring.Length * 2);
        }
        return offsets.ToArray();
    }

    public double[] GetCentroidCoordsFlat() =>
        _staticMesh?.CentroidCoords.SelectMany(point => point).ToArray() ?? Array.Empty<double>();

    public string GetTimestampLabel(int frameIndex)
    {
        // The caller's label comes first, then the date stored in the frame, then the index
        // itself, such as "12".
        if (frameIndex >= 0 && frameIndex < _timelineLabels.Count && !string.IsNullOrWhiteSpace(_timelineLabels[frameIndex]))
            return _timelineLabels[frameIndex];
        // This reads a whole frame from disk only to get its date.
        return ReadFrame(frameIndex)?.Timestamp ?? frameIndex.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>The frame's values with the per-mesh maxima; null when the frame is out of range or unreadable.</summary>
    public FloodFrameValues? BuildFrameValues(int frameIndex, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var frame = ReadFrame(frameIndex);
        if (frame is null) return null;
        // Without maxima, the frame's own depths stand in, so the maximum shown equals the current
        // depth.
        frame.MaxDepths = _maxDepths ?? frame.Depths;
        // Labels override the stored date. A negative index never reaches this point, because
        // ReadFrame has already returned null for it.
        if (frameIndex < _timelineLabels.Count && !string.IsNullOrWhiteSpace(_timelineLabels[frameIndex]))
            frame.Timestamp = _timelineLabels[frameIndex];
        return frame;
    }

    /// <summary>When the output holds no maxima, the largest depth of any cell over every frame.</summary>
    public void ComputeGlobalMaxDepth()
    {
        var maxima = ComputeMaxDepths(CancellationToken.None);
        // If any frame is unreadable, the previous maxima and GlobalMaxDepth stay as they were.
        if (maxima is null) return;
        _maxDepths = maxima;
        GlobalMaxDepth = maxima.Length > 0 ? maxima.Max() : 0d;
    }

    /// <summary>The persisted per-mesh maxima, else the maxima over every frame.</summary>
    public float[] GetAuthoritativeMaxDepths(CancellationToken cancellationToken) =>
        ReadPersistedMaxDepths() ?? ComputeMaxDepths(cancellationToken)
        ?? throw new InvalidOperationException("2D output maximum depths are unavailable.");

    public float[] GetExportElevations(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return _staticMesh?.Elevations ?? throw new InvalidOperationException("Static mesh is unavailable.");
    }

    /// <summary>A frame whose every per-mesh array covers the whole mesh, else null.</summary>
    public FloodFrameValues? GetCompleteExportFrame(int frameIndex, CancellationToken cancellationToken)
    {
        var frame = BuildFrameValues(frameIndex, cancellationToken);
        // The count is -1 when no mesh is loaded, which no array length can match.
        int count = _staticMesh?.MeshCount ?? -1;
        // All seven per-mesh arrays must have exactly the mesh count.
        return frame is not null && new[] { frame.Depths, frame.Velocities, frame.Angles, frame.Outflows,
            frame.Infiltrations, frame.Rainfalls, frame.Evaporations }.All(values => values.Length == count)
            ? frame : null;
    }

    /// <summary>
    /// Holds the 2D output open for reading and bars writers until disposed, so a new run cannot
    /// replace the results an export is reading.
    /// </summary>
    public IDisposable AcquireExportSourceLease(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (IsSourceOutputUnavailable) throw new InvalidOperationException("The 2D output is unavailable.");
        // Read sharing lets ReadFrame and other readers keep opening the file while this handle is
        // open. Any open that asks for write access fails until the caller disposes the returned
        // stream.
        return new FileStream(OutputFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    private FloodFrameValues? ReadFrame(int frameIndex)
    {
        int meshCount = _staticMesh?.MeshCount ?? 0;
        var header = ReadHeader(OutputFilePath);
        // Before Initialize the expected count is 0, and ReadHeader rejects a zero mesh count, so
        // every read returns null.
        if (header is not { } counts || frameIndex < 0 || frameIndex >= counts.Steps || counts.Meshes != meshCount) return null;
        lock (_outputGate)
        {
            try
            {
                using var reader = new BinaryReader(new FileStream(OutputFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                // Each frame takes 8 bytes of date plus 36 bytes per mesh, after the 8-byte
                // header. With 1000 meshes, frame 2 starts at 8 + 2 * 36008 = 72024. The 4L keeps
                // the arithmetic in 64 bits, so large files do not overflow int.
                reader.BaseStream.Seek(8 + frameIndex * (8 + 4L * ValuesPerMesh * meshCount), SeekOrigin.Begin);
                double date = reader.ReadDouble();
                var frame = new FloodFrameValues
                {
                    Index = frameIndex,
                    Depths = new float[meshCount], Velocities = new float[meshCount], Angles = new float[meshCount],
                    Outflows = new float[meshCount], Infiltrations = new float[meshCount],
                    Rainfalls = new float[meshCount], Evaporations = new float[meshCount],
                    Timestamp = date > 0 && date < 2958466 ? DateTime.FromOADate(date).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) : null
                };
                for (int mesh = 0; mesh < meshCount; mesh++)
                {
                    frame.Depths[mesh] = reader.ReadSingle();
                    // Each record holds depth, two values not read here, velocity, angle, outflow,
                    // infiltration, rainfall and evaporation, in that order. The two skipped reads
                    // keep the stream aligned.
                    reader.ReadSingle(); reader.ReadSingle();
                    frame.Velocities[mesh] = reader.ReadSingle();
                    frame.Angles[mesh] = reader.ReadSingle();
                    frame.Outflows[mesh] = reader.ReadSingle();
                    frame.Infiltrations[mesh] = reader.ReadSingle();
                    frame.Rainfalls[mesh] = reader.ReadSingle();
                    frame.Evaporations[mesh] = reader.ReadSingle();
                }
                return frame;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }

    private float[]? ReadPersistedMaxDepths()
    {
        int meshCount = _staticMesh?.MeshCount ?? 0;
        if (ReadHeader(OutputFilePath) is not { } counts || counts.Meshes != meshCount) return null;
        // The maxima block begins right after the last frame, at the offset a frame with index
        // Steps would have.
        long start = 8 + counts.Steps * (8 + 4L * ValuesPerMesh * meshCount);
        lock (_outputGate)
        {
            using var reader = new BinaryReader(new FileStream(OutputFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            // A file that ends before the full block of 16 bytes per mesh has no persisted maxima.
            if (reader.BaseStream.Length < start + 4L * MaximaPerMesh * meshCount) return null;
            reader.BaseStream.Seek(start, SeekOrigin.Begin);
            var maxima = new float[meshCount];
            for (int mesh = 0; mesh < meshCount; mesh++)
            {
                reader.ReadSingle();
                // Of the four floats per mesh, only the second is kept, as the maximum depth.
                maxima[mesh] = reader.ReadSingle();
                reader.ReadSingle(); reader.ReadSingle();
            }
            return maxima;
        }
    }

    private float[]? ComputeMaxDepths(CancellationToken cancellationToken)
    {
        int steps = ReadHeader(OutputFilePath)?.Steps ?? 0;
        float[]? maxima = null;
        // With zero steps the loop never runs and null is returned, the same result as an
        // unreadable frame.
        for (int step = 0; step < steps; step++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var frame = ReadFrame(step);
            if (frame is null) return null;
            // Maxima start at zero, so a cell that is never wet reports 0, and negative depths
            // never lower it.
            maxima ??= new float[frame.Depths.Length];
            for (int mesh = 0; mesh < maxima.Length; mesh++) maxima[mesh] = Math.Max(maxima[mesh], frame.Depths[mesh]);
        }
        return maxima;
    }
}
