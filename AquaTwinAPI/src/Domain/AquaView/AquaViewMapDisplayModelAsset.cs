/*
 * Carries one asset's map display data as an immutable record: its identity and type, topology
 * links, geometry and cross-section, diagnostics, and output values with their units.
 * StaticAttributes hides the nullable RegisteredAttributes behind a non-null view.
 */
using System;
using System.Collections.Generic;
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// The trailing parameters are optional: when omitted, NetworkIndex is 0,
/// HasInvalidSuppliedCoordinates is false, and the others are null.
/// </summary>
internal sealed record AquaViewMapDisplayModelAsset(
    string AssetId,
    int ObjectTypeId,
    string ObjectTypeName,
    bool IsTopologyNode,
    bool Active,
    string? FromAssetId,
    string? ToAssetId,
    string GeometryKind,
    IReadOnlyList<AquaViewMapDisplayPoint2D> Coordinates,
    IReadOnlyList<AquaViewMapDisplayDimension> Dimensions,
    string CrossSectionShape,
    string CrossSectionProvenance,
    string GeometryProvenance,
    IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics,
    IReadOnlyList<IReadOnlyDictionary<string, float>> Output,
    IReadOnlyDictionary<string, AquaViewMapDisplayUnit> FieldUnits,
    int NetworkIndex = 0,
    IReadOnlyDictionary<string, AquaViewMapDisplayStaticAttribute>? RegisteredAttributes = null,
    bool HasInvalidSuppliedCoordinates = false,
    IReadOnlyList<AquaViewMapDisplayPoint2D>? CrossSectionProfile = null,
    IReadOnlyList<AquaViewMapDisplayOutputField>? OutputFields = null,
    IReadOnlyList<IReadOnlyDictionary<string, object?>>? TypedOutput = null,
    AquaViewMapDisplayStructure3D? Structure = null)
{
    /// <summary>
    /// Returns RegisteredAttributes when it was supplied, otherwise the shared empty dictionary, so
    /// lookups and enumeration need no null check.
    /// </summary>
    internal IReadOnlyDictionary<string, AquaViewMapDisplayStaticAttribute> StaticAttributes
        => RegisteredAttributes ?? EmptyStaticAttributes;

    /// <summary>
    /// One static instance is shared by every record without registered attributes; its ordinal
    /// comparer matches keys by exact, case-sensitive characters.
    /// </summary>
    private static IReadOnlyDictionary<string, AquaViewMapDisplayStaticAttribute> EmptyStaticAttributes { get; }
        = new Dictionary<string, AquaViewMapDisplayStaticAttribute>(StringComparer.Ordinal);
}
