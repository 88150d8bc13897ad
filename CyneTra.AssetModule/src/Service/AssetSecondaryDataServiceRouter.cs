/*
 * Picks the secondary data service a caller should use for a host kind and returns it in a route
 * record with the normalized host kind and a provider label. The fixed router returns one injected
 * service on every call. The default router builds a new service on each call: a project-file
 * source for the standalone host and an asset-service source for any other host kind, logging each
 * choice before returning it.
 */
using System;
using System.IO;

namespace CyneTra.AssetModule.Service;

public sealed record AssetSecondaryDataServiceRoute(
    IAssetSecondaryDataService Service,
    string HostKind,
    string ProviderName);

/// <summary>
/// Every Resolve call returns the same injected service, so any state that service holds is shared
/// by all callers.
/// </summary>
public sealed class FixedAssetSecondaryDataServiceRouter : IAssetSecondaryDataServiceRouter
{
    private readonly IAssetSecondaryDataService _service;
    private readonly string _providerName;

    public FixedAssetSecondaryDataServiceRouter(
        IAssetSecondaryDataService service,
        string providerName = "fixed")
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
        // A null, empty or whitespace provider name falls back to the default label, so the route
        // never carries an empty label.
        _providerName = string.IsNullOrWhiteSpace(providerName) ? "fixed" : providerName.Trim();
    }

    public AssetSecondaryDataServiceRoute Resolve(
        string? hostKind,
        string? projectPath,
        string? assetCategory,
        string? activeInspectionName)
    {
        return new AssetSecondaryDataServiceRoute(_service, NormalizeHostKind(hostKind), _providerName);
    }

    /// <summary>
    /// Only trims and lowercases, without alias mapping, so " ArcGISPro " stays "arcgispro" here
    /// but becomes the canonical default kind in the default router.
    /// </summary>
    private static string NormalizeHostKind(string? hostKind)
    {
        return string.IsNullOrWhiteSpace(hostKind) ? "arcgis" : hostKind.Trim().ToLowerInvariant();
    }
}

public sealed class AssetSecondaryDataServiceRouter : IAssetSecondaryDataServiceRouter
{
    public static IAssetSecondaryDataServiceRouter CreateDefault()
    {
        return new AssetSecondaryDataServiceRouter();
    }

    public AssetSecondaryDataServiceRoute Resolve(
        string? hostKind,
        string? projectPath,
        string? assetCategory,
        string? activeInspectionName)
    {
        string normalizedHostKind = NormalizeHostKind(hostKind);

        // Only the standalone kind reads from the project file, and after normalization that
        // includes the "file" alias; any unknown kind falls through to the asset-service source.
        if (string.Equals(normalizedHostKind, "standalone", StringComparison.OrdinalIgnoreCase))
        {
            var source = new ProjectFileSecondaryDataSource(
                projectPath,
                assetCategory,
                activeInspectionName);

            LogRoute(normalizedHostKind, "ProjectFileSecondaryDataSource", projectPath, assetCategory, activeInspectionName);

            return new AssetSecondaryDataServiceRoute(
                new AssetSecondaryDataService(source),
                normalizedHostKind,
                "ProjectFileSecondaryDataSource");
        }

        LogRoute(normalizedHostKind, "AssetServiceSecondaryDataSource", projectPath, assetCategory, activeInspectionName);

        return new AssetSecondaryDataServiceRoute(
            new AssetSecondaryDataService(new AssetServiceSecondaryDataSource()),
            normalizedHostKind,
            "AssetServiceSecondaryDataSource");
    }

    private static string NormalizeHostKind(string? hostKind)
    {
        if (string.IsNullOrWhiteSpace(hostKind))
            return "arcgis";

        string normalized = hostKind.Trim().ToLowerInvariant();
        // Known aliases map onto canonical kinds and any other value passes through lowercased,
        // e.g. "File" becomes "standalone" and "Custom" becomes "custom".
        return normalized switch
        {
            "arcgis" or "arcgispro" or "arc-gis" => "arcgis",
            "standalone" or "file" => "standalone",
            _ => normalized
        };
    }

    private static void LogRoute(
        string hostKind,
        string providerName,
        string? projectPath,
        string? assetCategory,
        string? activeInspectionName)
    {
        // Logging is best effort: a failure to create the folder or append the line is swallowed,
        // so route resolution still returns its result.
        try
        {
            string root = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "AquaTwin",
                "Logs");

            Directory.CreateDirectory(root);

            string logPath = Path.Combine(root, "aquatwin-api-secondary-provider-router.log");
            // Appends one line per resolution with a UTC round-trip timestamp and writes "<null>"
            // for missing inputs, so they can be told apart from empty strings in the log.
            File.AppendAllText(
                logPath,
                $"[{DateTime.UtcNow:O}] hostKind={hostKind}; provider={providerName}; projectPath={projectPath ?? "<null>"}; assetCategory={assetCategory ?? "<null>"}; activeInspectionName={activeInspectionName ?? "<null>"}{Environment.NewLine}");
        }
        catch
        {
        }
    }
}
