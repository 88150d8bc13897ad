/*
 * Defines the data shapes of a standalone viewer model: metadata, a polygon mesh, a timeline,
 * per-frame result arrays, and network and terrain sections. The classes hold values only and
 * contain no logic. Sections typed as nullable may be absent. Array properties start empty, so an
 * array the JSON omits reads as length zero rather than null.
 */
using System.Text.Json;

namespace CyneTra.AquaView;

internal sealed class AquaViewStandaloneModel
{
    public string? Format { get; set; }
    public int Version { get; set; }
    public AquaViewStandaloneMetadata? Metadata { get; set; }
    public AquaViewStandaloneMesh? Mesh { get; set; }
    public AquaViewStandaloneTimeline? Timeline { get; set; }
    public List<AquaViewStandaloneFrame>? Frames { get; set; }
    public AquaViewStandaloneNetwork? Network { get; set; }
    public AquaViewStandaloneTerrain? Terrain { get; set; }
}

internal sealed class AquaViewStandaloneMetadata
{
    public int TotalFrames { get; set; }
    /// <summary>
    /// Both precisions are 2 when the JSON omits them.
    /// </summary>
    public int OutputPrecision { get; set; } = 2;
    public int FlowPrecision { get; set; } = 2;
    public float GlobalMaxDepth { get; set; }
    /// <summary>
    /// Bounds, the network Config and the terrain Manifest are kept as raw JsonElement, so their
    /// inner shape is not fixed by these types. A JsonElement that was never set has ValueKind
    /// Undefined.
    /// </summary>
    public JsonElement Bounds { get; set; }
    public AquaViewStandaloneParameterUnits? ParameterUnits { get; set; }
}

internal sealed class AquaViewStandaloneMesh
{
    public int[] MeshIds { get; set; } = Array.Empty<int>();
    public float[] Elevations { get; set; } = Array.Empty<float>();
    public float[] PolygonCoordsFlat { get; set; } = Array.Empty<float>();
    public uint[] PolygonRingOffsets { get; set; } = Array.Empty<uint>();
    public float[] CentroidCoordsFlat { get; set; } = Array.Empty<float>();
}

internal sealed class AquaViewStandaloneTimeline
{
    public string[] Labels { get; set; } = Array.Empty<string>();
    public double[] ElapsedHours { get; set; } = Array.Empty<double>();
    public string[] ClockLabels { get; set; } = Array.Empty<string>();
    public string[] DateTimeLabels { get; set; } = Array.Empty<string>();
}

internal sealed class AquaViewStandaloneFrame
{
    public int Index { get; set; }
    public string? Timestamp { get; set; }
    /// <summary>
    /// Each frame holds one array per result parameter. Nothing here ties the lengths of these
    /// arrays to the mesh or to each other.
    /// </summary>
    public float[] Depths { get; set; } = Array.Empty<float>();
    public float[] Velocities { get; set; } = Array.Empty<float>();
    public float[] Angles { get; set; } = Array.Empty<float>();
    public float[] Outflows { get; set; } = Array.Empty<float>();
    public float[] Infiltrations { get; set; } = Array.Empty<float>();
    public float[] Rainfalls { get; set; } = Array.Empty<float>();
    public float[] Evaporations { get; set; } = Array.Empty<float>();
    public float[] MaxDepths { get; set; } = Array.Empty<float>();
}

internal sealed class AquaViewStandaloneParameterUnits
{
    public string? Depth { get; set; }
    public string? Velocity { get; set; }
    public string? Head { get; set; }
    public string? Outflow { get; set; }
    public string? Infiltration { get; set; }
    public string? Rainfall { get; set; }
    public string? Evaporation { get; set; }
    public string? MaxDepth { get; set; }
}

internal sealed class AquaViewStandaloneNetwork
{
    public JsonElement Config { get; set; }
}

internal sealed class AquaViewStandaloneTerrain
{
    public string? CacheStatus { get; set; }
    public string? TilePath { get; set; }
    public JsonElement Manifest { get; set; }
}
