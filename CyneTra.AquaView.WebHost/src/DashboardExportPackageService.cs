/*
 * Exports a dashboard as a self-contained static web folder, validating the request, resolving the
 * destination to a full path and creating it. It writes the web shell first, which marks the
 * dashboard as the initial app and points at assets/static-data.js. It then fills that data file,
 * either through the Map Display writer or as serialized JSON, and finally writes a manifest.
 */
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

/// <summary>
/// IndexPath is always index.html inside OutputFolder, which holds the resolved full path rather
/// than the path as requested.
/// </summary>
public sealed record DashboardExportPackageResult(
    string OutputFolder,
    string IndexPath);

/// <summary>
/// Writes a dashboard as a static package: the web shell (index.html with the static runtime),
/// assets/static-data.js holding the dashboard data, and dashboard-manifest.json. Map Display data
/// is written as lazy gzip chunks by MapDisplayPortableDataWriter.
/// </summary>
public sealed class DashboardExportPackageService
{
    /// <summary>
    /// The camel-case policy also applies to the properties of the caller's DashboardData object,
    /// so they match the lower-case names of the anonymous wrappers.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
    };

    private readonly StaticAquaViewWebPackageWriter _shell;

    /// <summary>
    /// Web assets are taken from the assembly that contains the marker type.
    /// </summary>
    public DashboardExportPackageService() : this(typeof(CyneTra.AquaView.WebAssets.AquaViewWebAssetsAssemblyMarker).Assembly)
    {
    }

    public DashboardExportPackageService(System.Reflection.Assembly webAssetsAssembly)
    {
        _shell = new StaticAquaViewWebPackageWriter(webAssetsAssembly);
    }

    public DashboardExportPackageResult Export(
        DashboardExportPackageRequest request,
        Action<string, int>? progress = null)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (string.IsNullOrWhiteSpace(request.OutputFolder)) throw new ArgumentException("Export destination is required.", nameof(request));
        ArgumentNullException.ThrowIfNull(request.DashboardData);

        // A relative path is resolved against the current directory, and this resolved path is
        // what the result reports.
        var folder = Path.GetFullPath(request.OutputFolder);
        Directory.CreateDirectory(folder);
        progress?.Invoke("Writing dashboard page", 88);
        // The shell names assets/static-data.js, which is written in the next step, so the page is
        // not complete until that write succeeds.
        _shell.WriteShell(folder, "assets/static-data.js", "<script>window.__AquaViewInitialApp='dashboard';</script>", null, request.DashboardTitle, null);

        progress?.Invoke("Writing dashboard data", 90);
        // The branch is chosen by the data's runtime type, and only MapDisplayExportData takes the
        // chunked path.
        if (request.DashboardData is MapDisplayExportData mapDisplay)
        {
            MapDisplayPortableDataWriter.Write(request, mapDisplay, folder, mapDisplay.Definition);
        }
        else
        {
            // The output is a script statement that assigns the JSON to a global and ends with a
            // semicolon, and mapStyles is always empty here.
            StaticAquaViewWebPackageWriter.WriteText(
                Path.Combine(folder, "assets", "static-data.js"),
                "window.__AquaViewStaticData=" + System.Text.Json.JsonSerializer.Serialize(new
                {
                    dashboard = new
                    {
                        format = "aquaview-dashboard-data",
                        schemaVersion = 2,
                        dashboardId = request.DashboardId,
                        dashboardTitle = request.DashboardTitle,
                        projectCategory = request.ProjectCategory,
                        exportedAtUtc = request.ExportedAtUtc,
                        data = request.DashboardData
                    },
                    mapStyles = new Dictionary<string, object[]>()
                }, Json) + ";");
        }

        progress?.Invoke("Writing dashboard manifest", 94);
        // The manifest is written for both data branches and always names the same entry point and
        // data file.
        StaticAquaViewWebPackageWriter.WriteText(
            Path.Combine(folder, "dashboard-manifest.json"),
            System.Text.Json.JsonSerializer.Serialize(new
            {
                format = "aquaview-dashboard-export",
                version = 1,
                dashboardId = request.DashboardId,
                dashboardTitle = request.DashboardTitle,
                projectCategory = request.ProjectCategory,
                exportedAtUtc = request.ExportedAtUtc,
                entryPoint = "index.html",
                data = "assets/static-data.js"
            }, Json));
        return new DashboardExportPackageResult(folder, Path.Combine(folder, "index.html"));
    }
}
