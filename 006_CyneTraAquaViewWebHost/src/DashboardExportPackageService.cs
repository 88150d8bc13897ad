namespace CyneTra.AquaView.WebHost;

/// <summary>
/// Only OutputFolder, ExportedAtUtc and DashboardData are non-nullable; the other identifying
/// fields may be absent.
/// </summary>
public sealed record DashboardExportPackageRequest(
    string OutputFolder,
    string? DashboardId,
    string? DashboardTitle,
    string? ProjectCategory,
    string? ProjectFolder,
    DateTime ExportedAtUtc,
    object DashboardData);

public sealed record DashboardExportPackageResult(
    string OutputFolder,
    string IndexPath);
