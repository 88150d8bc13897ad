/*
 * Declares immutable records for a saved asset reference, a source with its detail, and an asset
 * context. SavedAssetContext is built through two factories: a ready context carries a domain and
 * water flag with no reason, and a not-ready one carries only a reason.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace CyneTra.AssetModule.SavedItems;

public sealed record SavedAssetRef(
    string SourceName,
    string AssetDomain,
    string AssetType,
    int AssetTypeId,
    string AssetId,
    long? ObjectId,
    string FacilityId,
    string Tag,
    string Comment,
    string Source,
    string DataSourceType = null);

public sealed record SavedAssetSourceProvenance(string Source, string Detail);

internal sealed record SavedAssetContext(bool Ready, string AssetDomain, bool IsWater, string Reason)
{
    public static SavedAssetContext CreateReady(string assetDomain, bool isWater) =>
        new(true, assetDomain, isWater, null);

    /// <summary>
    /// A not-ready context gets an empty AssetDomain and IsWater false, so read those values only
    /// when Ready is true.
    /// </summary>
    public static SavedAssetContext NotReady(string reason) =>
        new(false, string.Empty, false, reason);
}
