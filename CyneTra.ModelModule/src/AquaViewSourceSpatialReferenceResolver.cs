using CyneTra.Core.SWMM;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule;

/// <summary>
/// Resolves the coordinate system of an AquaView source from a request: the explicit hint (a
/// built spatial reference, WKT text or a WKID, in that order), or, where the request allows it,
/// the WKID saved in the project's model file. A request that prefers the project file tries it
/// before the hint.
/// </summary>
public static class AquaViewSourceSpatialReferenceResolver
{
    public static AquaViewSourceSpatialReferenceResolution Resolve(AquaViewSourceSpatialReferenceRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        AquaViewSourceSpatialReferenceResolution? fromProject = request.AllowProjectFileFallback ? ResolveProjectFile(request) : null;
        if (fromProject != null && request.PreferProjectFileFallback)
            return fromProject;

        AquaViewSourceSpatialReferenceHint? hint = request.ExplicitHint;
        if (hint != null)
        {
            if (hint.SpatialReference is ArcGIS.Core.Geometry.SpatialReference spatialReference)
                return new AquaViewSourceSpatialReferenceResolution(true, hint.Source ?? "hint-spatial-reference",
                    spatialReference.Wkid > 0 ? spatialReference.Wkid : null, spatialReference, string.IsNullOrEmpty(spatialReference.Wkt) ? null : spatialReference.Wkt);
            if (!string.IsNullOrWhiteSpace(hint.Wkt))
                return new AquaViewSourceSpatialReferenceResolution(true, hint.Source ?? "hint-wkt", hint.Wkid, null, hint.Wkt);
            if (hint.Wkid is > 0)
                return new AquaViewSourceSpatialReferenceResolution(true, hint.Source ?? "hint-wkid", hint.Wkid);
        }

        return fromProject ?? new AquaViewSourceSpatialReferenceResolution(false, "none",
            Message: "AquaView source spatial reference is not available.");
    }

    /// <summary>
    /// The WKID of the first saved model file among the project path and the model path (water
    /// or SWMM as the request says); null when neither is a model file with a WKID.
    /// </summary>
    private static AquaViewSourceSpatialReferenceResolution? ResolveProjectFile(AquaViewSourceSpatialReferenceRequest request)
    {
        foreach (string? sFile in new[] { request.ProjectFolderOrPath, request.ModelPath })
        {
            if (string.IsNullOrWhiteSpace(sFile) || !File.Exists(sFile)) continue;
            int nWkid = request.IsWater ? WaterModelInfo.ReadData(sFile)?.WKid ?? 0 : SWMMModelInfo.ReadData(sFile)?.WKid ?? 0;
            if (nWkid > 0)
                return new AquaViewSourceSpatialReferenceResolution(true, "project-model-file", nWkid);
        }
        return null;
    }
}
