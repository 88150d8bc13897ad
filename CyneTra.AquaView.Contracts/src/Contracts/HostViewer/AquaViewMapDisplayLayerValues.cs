/*
 * Holds one layer's values for a frame, keyed by object type and field, with TypedValues
 * defaulting to null when not passed.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// One layer's values in a map-display frame.
/// </summary>
public sealed record AquaViewMapDisplayLayerValues(
    int ObjectTypeId,
    string FieldId,
    AquaViewMapDisplayUnit Unit,
    IReadOnlyList<string> AssetOrder,
    IReadOnlyList<double?> Values,
    IReadOnlyList<string> ValueStates,
    IReadOnlyList<object?>? TypedValues = null)
{
    /// <summary>
    /// Omitted from the written JSON when null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? AssetOrderReference { get; init; }

    /// <summary>
    /// Omitted when null; nothing here ties its int keys to the lists above.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<int, string>? StateOverrides { get; init; }
}
