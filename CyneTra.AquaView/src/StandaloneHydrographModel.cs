/*
 * Plain data classes that System.Text.Json fills from a payload. The root holds format and
 * version, metadata, a mesh of flat arrays, a timeline of label sets, a list of frames of float
 * arrays, and network and terrain sections. No behaviour lives here, and every member is a
 * settable property. Members typed JsonElement keep their JSON subtree unparsed for later reading.
 */
namespace CyneTra.AquaView;

using System.Collections.Generic;
using System.Text.Json;

internal sealed class AquaViewStandaloneModel
{
    public string? Format { get; set; }
    /// <summary>
    /// Version is 0 when the payload omits it; nothing here compares it with a supported value.
    /// </summary>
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
    public float GlobalMaxDepth { get; set; }
    /// <summary>
    /// When Bounds is absent from the JSON it stays default(JsonElement), whose ValueKind is
    /// Undefined, so reading it without checking that kind throws; Config and Manifest below behave
    /// the same way.
    /// </summary>
    public JsonElement Bounds { get; set; }
    /// <summary>
    /// Both precisions default to 2 only when the JSON omits them; an explicit value, including 0
    /// or a negative number, is kept unchecked.
    /// </summary>
    public int OutputPrecision { get; set; } = 2;
    public int FlowPrecision { get; set; } = 2;
    public AquaViewStandaloneParameterUnits? ParameterUnits { get; set; }
}

internal sealed class AquaViewStandaloneMesh
{
    /// <summary>
    /// Arrays start empty, so an omitted JSON property leaves an empty array rather than null,
    /// though an explicit JSON null still assigns null.
    /// </summary>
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
