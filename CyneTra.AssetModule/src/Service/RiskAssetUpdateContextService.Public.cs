/*
 * Captures a snapshot of the context needed to update one Risk analysis of the registered active
 * asset. The active asset must be physical or critical-contribution, and the Risk ID must name an
 * existing Risk analysis file. Capture finds the asset layer in the active map and checks that its
 * source is a local feature class holding the ID field. It then derives the Risk CSV output path
 * and a SHA-256 fingerprint of all those inputs. Read makes sure Capture runs on the ArcGIS Pro
 * worker thread.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.Service;

public static class RiskAssetUpdateContextService
{
    public static IReadOnlyList<string> GetRiskIds() => GetAnalysisIds(AssetNameType.Risk);

    /// <summary>
    /// Ids are analysis file names without their extension, sorted ordinally, and a null file list
    /// gives no ids. A missing asset type becomes -1 and is rejected, along with any other asset
    /// category.
    /// </summary>
    internal static IReadOnlyList<string> GetAnalysisIds(AssetNameType kind)
    {
        var assets = AssetService.GetInstance();
        var info = assets?.AssetRegInfo;
        var typeId = info?.GetActiveAssetType() ?? -1;
        if (info is not { AssetCategory: AssetCategory.Physical or AssetCategory.CriticalContribution } || typeId < 0)
            throw new InvalidOperationException("Open a project with a registered active asset first.");
        return (assets!.GetAssetAnalysisFiles(typeId, kind) ?? Array.Empty<string>())
            .Select(path => Path.GetFileNameWithoutExtension(path)!)
            .OrderBy(id => id, StringComparer.Ordinal)
            .ToArray();
    }

    /// <summary>
    /// The caller's thread blocks until the queued capture finishes. GetAwaiter().GetResult
    /// rethrows the capture's exception directly rather than wrapped in an AggregateException.
    /// </summary>
    public static RiskAssetUpdateContext Read(string riskId)
    {
        var trace = NotebookReadDiagnostics.Current.Value;
        // When already on the worker thread, Capture runs inline instead of queuing a second task
        // behind the current one.
        if (QueuedTask.OnWorker) return Capture(riskId, trace);
        NotebookReadDiagnostics.Write(trace, "risk_context_mct_enqueue");
        return QueuedTask.Run(() => Capture(riskId, trace)).GetAwaiter().GetResult();
    }

    private static RiskAssetUpdateContext Capture(string riskId, Action<string> trace)
    {
        NotebookReadDiagnostics.Write(trace, "risk_context_mct_begin");
        var project = ProjectService.GetInstance();
        if (project is null || string.IsNullOrWhiteSpace(project.GetProjectKey()))
            throw new InvalidOperationException("Open an AquaTwin project before reading the Risk update context.");
        var assets = AssetService.GetInstance();
        var info = assets?.AssetRegInfo;
        // The Risk ID must match an existing id exactly, including case. GetRiskIds repeats the
        // active-asset checks.
        if (info is null
            || !GetRiskIds().Contains(riskId, StringComparer.Ordinal))
            throw new InvalidOperationException("Choose an existing Risk ID for the registered active asset.");
        var map = MapView.Active?.Map;
        string? layerName = info.GetActiveAssetLayer(), idField = info.GetActiveAssetIDField();
        if (map is null || string.IsNullOrWhiteSpace(layerName) || string.IsNullOrWhiteSpace(idField))
            throw new InvalidOperationException("The active map must contain the registered asset layer and ID field.");
        NotebookReadDiagnostics.Write(trace, "risk_context_layer_lookup");
        // The search includes layers nested in groups. Zero matches or several matches are both
        // rejected.
        var layers = map.FindLayers(layerName, true).OfType<FeatureLayer>().ToArray();
        if (layers.Length != 1) throw new InvalidOperationException("The registered asset layer must resolve to exactly one feature layer in the active map.");
        var layer = layers[0];
        NotebookReadDiagnostics.Write(trace, "risk_context_layer_path");
        var layerUri = layer.GetPath();
        // Only absolute local file paths are accepted. Service or relative sources are refused.
        if (layerUri is null || !layerUri.IsAbsoluteUri || !layerUri.IsFile)
            throw new InvalidOperationException("This example requires a local existing asset feature class.");
        NotebookReadDiagnostics.Write(trace, "risk_context_feature_class");
        using var featureClass = layer.GetFeatureClass();
        NotebookReadDiagnostics.Write(trace, "risk_context_feature_definition");
        using var definition = featureClass?.GetDefinition();
        if (definition is null || definition.FindField(idField) < 0)
            throw new InvalidOperationException("The registered asset ID field is missing from the feature class.");
        var typeId = info.GetActiveAssetType();
        var domain = info.IsWater() ? "water" : "sewer";
        var assetType = typeId.ToString(CultureInfo.InvariantCulture);
        // The output file is the Risk data folder plus the id with a .csv extension, so "R1" gives
        // ".../R1.csv".
        var outputPath = Path.Combine(assets!.GetAssetDataPath(typeId, AssetNameType.Risk, false), riskId + ".csv");
        if (!Path.IsPathFullyQualified(outputPath)) throw new InvalidOperationException("The native Risk output folder is not available for this project.");
        var layerPath = layerUri.LocalPath;
        // The last segment of the layer's path must equal the feature class name, ignoring case.
        if (!string.Equals(Path.GetFileName(layerPath), Path.GetFileName(featureClass!.GetName()), StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("The asset layer source did not resolve to its exact local feature class.");
        // A change to any listed value changes the hash, including the project, asset and
        // registration revisions, the map and layer URIs, the paths, the ID field or the Risk ID.
        // The result is 64 upper-case hex characters.
        var fingerprintInput = JsonSerializer.Serialize(new object[] {
            Project.Current?.URI ?? "", project.GetProjectKey(),
            project.ContextRevision, assets.ContextRevision, info.ContextRevision,
            domain, assetType, map.URI, layer.URI, layerPath, idField, riskId, outputPath });
        var fingerprint = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fingerprintInput)));
        NotebookReadDiagnostics.Write(trace, "risk_context_analysis_catalogs");
        // The parameter-calculation and measure id lists each repeat the active-asset checks, and
        // either one can throw.
        return new(
            riskId, domain, assetType, layer.Name, layer.URI, map.URI, layerPath,
            idField, outputPath, fingerprint,
            GetAnalysisIds(AssetNameType.ParameterCalculation),
            GetAnalysisIds(AssetNameType.Measure));
    }
}
