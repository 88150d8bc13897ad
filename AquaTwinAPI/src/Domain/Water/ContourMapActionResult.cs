/*
 * Carries a contour map run's outcome into the response: the resolved field and scope, how many
 * points were used or skipped, the output raster's name and path, the added layer, the
 * interpolation tool, and a failure reason.
 */
namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// Result of a Contour Map run for the response payload.
/// </summary>
public sealed class ContourMapActionResult
{
    public string Field { get; init; } = string.Empty;

    public string Scope { get; init; } = "all";

    public int ScopeCount { get; init; }

    public int PointCount { get; init; }

    public int SkippedCount { get; init; }

    public string OutputRasterName { get; init; } = "Contour.tif";

    public string OutputRasterPath { get; init; } = string.Empty;

    public bool Is3DAnalystAvailable { get; init; }

    public string LayerName { get; init; } = string.Empty;

    public string IdwTool { get; init; } = string.Empty;
    public string FailureReason { get; init; } = string.Empty;
}
