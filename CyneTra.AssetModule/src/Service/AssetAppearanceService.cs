/*
 * Declares immutable positional record types that carry asset reference data: a source context, a
 * text wrapper, curve points and time-series points, all with value-based equality.
 */
using System;
using System.Collections.Concurrent;
using System.Text.Json;


namespace CyneTra.AssetModule.Service
{
    /// <summary>
    /// ScenarioName is optional and defaults to an empty string; equality compares all eight
    /// properties.
    /// </summary>
    public sealed record AssetReferenceSourceContext(
        bool Ready,
        string AssetDomain,
        int AssetTypeId,
        string AssetType,
        string AssetTypeName,
        bool UsedActiveAssetTypeDefault,
        string Reason,
        string ScenarioName = "");

    public sealed record RuleBasedControlText(string Text);

    public sealed record ReferenceCurvePoint(string ID, string Type, int Seq, float X, float Y);

    /// <summary>
    /// Date, Time and Value stay as strings; nothing here parses them.
    /// </summary>
    public sealed record ReferenceTimeSeriesPoint(string ID, int Seq, string Date, string Time, string Value);
}
