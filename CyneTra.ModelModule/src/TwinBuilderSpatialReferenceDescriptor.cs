/*
 * Describes a spatial reference as trimmed strings and ids plus a SHA-256 of its JSON definition,
 * and pairs a native reference object with such a descriptor. Create validates and normalizes the
 * inputs. Matches compares field by field, and WriteTo serializes the fields. GetExactReference
 * returns the stored native object only when the caller's descriptor matches the stored one.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CyneTra.ModelModule;

internal sealed record TwinBuilderSpatialReferenceDescriptor
{
    internal string Mode { get; init; } = string.Empty;
    internal string Source { get; init; } = string.Empty;
    internal string Name { get; init; } = string.Empty;
    internal int Wkid { get; init; }
    internal string Unit { get; init; } = string.Empty;
    internal int VcsWkid { get; init; }
    internal string VerticalUnit { get; init; } = string.Empty;
    internal string ArcGisJson { get; init; } = string.Empty;
    internal string DefinitionSha256 { get; init; } = string.Empty;

    internal static TwinBuilderSpatialReferenceDescriptor Create(
        string mode, string source, string name, int wkid, string unit,
        int vcsWkid, string verticalUnit, string arcGisJson)
    {
        // Mode, source and the JSON throw ArgumentException when null, empty or whitespace, and
        // are trimmed. Name and units become empty when null. The hash covers the trimmed JSON as
        // UTF-8, so surrounding whitespace does not change it.
        string json = Required(arcGisJson, nameof(arcGisJson));
        return new()
        {
            Mode = Required(mode, nameof(mode)),
            Source = Required(source, nameof(source)),
            Name = name?.Trim() ?? string.Empty,
            Wkid = wkid,
            Unit = unit?.Trim() ?? string.Empty,
            VcsWkid = vcsWkid,
            VerticalUnit = verticalUnit?.Trim() ?? string.Empty,
            ArcGisJson = json,
            DefinitionSha256 = Convert.ToHexString(
                SHA256.HashData(Encoding.UTF8.GetBytes(json)))
                .ToLowerInvariant()
        };
    }

    /// <summary>
    /// The JSON text is compared only through DefinitionSha256. A null argument gives false.
    /// </summary>
    internal bool Matches(TwinBuilderSpatialReferenceDescriptor? other) =>
        other is not null
        && string.Equals(Mode, other.Mode, StringComparison.Ordinal)
        && string.Equals(Source, other.Source, StringComparison.Ordinal)
        && string.Equals(Name, other.Name, StringComparison.Ordinal)
        && Wkid == other.Wkid
        && string.Equals(Unit, other.Unit, StringComparison.Ordinal)
        && VcsWkid == other.VcsWkid
        && string.Equals(VerticalUnit, other.VerticalUnit, StringComparison.Ordinal)
        && string.Equals(DefinitionSha256, other.DefinitionSha256, StringComparison.Ordinal);

    /// <summary>
    /// Blank names and units get defaults, non-positive ids print as custom or none, and at most 16
    /// hash characters appear; for example, Wkid 0 with an empty Unit gives "WKID=custom,
    /// unit=unknown".
    /// </summary>
    internal string SafeSummary =>
        $"{(string.IsNullOrWhiteSpace(Name) ? "Spatial reference" : Name)} " +
        $"(WKID={(Wkid > 0 ? Wkid.ToString() : "custom")}, unit={(string.IsNullOrWhiteSpace(Unit) ? "unknown" : Unit)}, " +
        $"VCS WKID={(VcsWkid > 0 ? VcsWkid.ToString() : "none")}, vertical unit={(string.IsNullOrWhiteSpace(VerticalUnit) ? "none" : VerticalUnit)}, " +
        $"definition={DefinitionSha256[..Math.Min(16, DefinitionSha256.Length)]})";

    /// <summary>
    /// Fields go out in a fixed order as length-prefixed strings and 4-byte ints, so reordering
    /// these calls changes the bytes produced.
    /// </summary>
    internal void WriteTo(BinaryWriter writer)
    {
        writer.Write(Mode);
        writer.Write(Source);
        writer.Write(Name);
        writer.Write(Wkid);
        writer.Write(Unit);
        writer.Write(VcsWkid);
        writer.Write(VerticalUnit);
        writer.Write(ArcGisJson);
        writer.Write(DefinitionSha256);
    }

    private static string Required(string value, string argumentName)
    {
        if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException(argumentName + " is required.", argumentName);
        return value.Trim();
    }
}

internal sealed class TwinBuilderApprovedSpatialReference<TReference> where TReference : class
{
    private readonly TReference _reference;

    internal TwinBuilderApprovedSpatialReference(
        TReference reference, TwinBuilderSpatialReferenceDescriptor descriptor)
    {
        _reference = reference ?? throw new ArgumentNullException(nameof(reference));
        Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
    }

    internal TwinBuilderSpatialReferenceDescriptor Descriptor { get; }

    /// <summary>
    /// Returns the retained native definition only after proving its immutable
    /// descriptor matches the approved request.
    /// </summary>
    internal TReference GetExactReference(TwinBuilderSpatialReferenceDescriptor approvedDescriptor)
    {
        // Throws rather than returning when the descriptors differ, so the native object is never
        // handed out under a descriptor other than the stored one.
        if (!Descriptor.Matches(approvedDescriptor))
            throw new InvalidOperationException(
                "The retained spatial-reference definition no longer matches the approved descriptor.");
        return _reference;
    }
}
