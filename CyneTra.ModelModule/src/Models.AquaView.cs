/*
 * Records carrying the inputs (model path, water flag, optional hint, project-file fallback
 * switches) and the result of resolving a model's coordinate system; a resolution can apply itself
 * to a DataLoader, trying the SpatialReference object first, then WKT, then WKID.
 */
namespace CyneTra.ModelModule;

/// <summary>
/// AquaView 档案中可携带的已解析坐标系句柄。
/// </summary>
public sealed record AquaViewSourceSpatialReferenceHint(
    int? Wkid = null,
    object? SpatialReference = null,
    string? Wkt = null,
    string? Source = null);

/// <summary>
/// 延迟解析 AquaView / ProjectFile 坐标系所需要的最小输入。
///
/// 该 request 只描述“模型来自何处、是否水利模型、有哪些可用线索”。
/// 它不负责实际查找本地档案。
/// </summary>
public sealed record AquaViewSourceSpatialReferenceRequest(
    string? ModelPath,
    bool IsWater,
    AquaViewSourceSpatialReferenceHint? ExplicitHint = null,
    string? ProjectFolderOrPath = null,
    bool AllowProjectFileFallback = false,
    bool PreferProjectFileFallback = false);

/// <summary>
/// AquaView / ProjectFile 坐标系解析结果。
/// </summary>
public sealed record AquaViewSourceSpatialReferenceResolution(
    bool Resolved,
    string Source,
    int? Wkid = null,
    ArcGIS.Core.Geometry.SpatialReference? SpatialReference = null,
    string? Wkt = null,
    string? Message = null)
{
    /// <summary>
    /// Returns false when no candidate is set or the chosen loader setter reports failure.
    /// </summary>
    public bool TryApplyTo(DataLoader loader)
    {
        ArgumentNullException.ThrowIfNull(loader);

        if (SpatialReference != null)
        {
            loader.SetMapSpatialReference(SpatialReference);
            return true;
        }

        // A failed WKT attempt returns its result directly, so WKID is not tried afterwards.
        if (!string.IsNullOrWhiteSpace(Wkt))
            return loader.TrySetMapSpatialReferenceFromWkt(Wkt);

        // Reached only with no object and blank WKT; a null Wkid yields false.
        return Wkid is { } wkid &&
               loader.TrySetMapSpatialReferenceFromWkid(wkid);
    }
}
