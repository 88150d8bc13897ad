using System.Collections.Generic;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Source-neutral map display asset identity used for semantic filter option
/// discovery. Clients may receive stable identifiers and public static
/// attribute bags, but must not infer source implementation ownership.
/// </summary>
/// <param name="AssetKey">
/// Immutable host product key. Clients must not construct, parse, compare, or
/// sort this value.
/// </param>
/// <param name="AssetId">
/// Opaque business identifier usually rendered as the primary display text.
/// </param>
/// <param name="ObjectTypeId">Semantic object type id.</param>
/// <param name="ObjectTypeName">Semantic object type name.</param>
/// <param name="Active">
/// Whether the source row is active under its defining user.
/// </param>
/// <param name="StaticAttributes">
/// Safe code-to-public-string attributes. Codes are wire identifiers; labels
/// and localized values belong in catalog/resource/enum contracts.
/// </param>
public sealed record AquaViewMapDisplayAssetCatalogEntry(
    string AssetKey,
    string AssetId,
    int ObjectTypeId,
    string ObjectTypeName,
    bool Active,
    IReadOnlyDictionary<string, object> StaticAttributes);
