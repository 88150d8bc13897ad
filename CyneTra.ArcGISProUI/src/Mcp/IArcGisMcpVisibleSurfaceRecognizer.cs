using AquaTwinAPI.ApiSurface.HostInteraction;
using CyneTra.ArcGISProUI.VisibleSurfaces;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Classifies one visible form. Returns null for a form it does not claim.
/// </summary>
internal interface IArcGisMcpVisibleSurfaceRecognizer
{
    HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface);
}
