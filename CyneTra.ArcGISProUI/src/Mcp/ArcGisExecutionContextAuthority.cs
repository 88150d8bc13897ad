/*
 * Builds an execution-context snapshot from the current ArcGIS Pro project, the project, asset and
 * model services, and the active map. The context value is "opaque:" followed by a SHA-256 hash of
 * a pipe-joined state string, tagged with the generation ID and the runtime gate's context
 * version. For Python runs it also captures a narrower run-scope snapshot. That scope and the
 * capture method itself are handed to PythonRunScope.CreateOptionalCheck, whose predicate is
 * returned. Object identities use reference hash codes, so a replaced instance with identical
 * values still changes the fingerprint.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using CyneTra.Application;
using CyneTra.ArcGISProUI.Python;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Derives an opaque ArcGIS Pro execution context fingerprint
/// from the existing project/model/asset/map state.
/// </summary>
internal sealed class ArcGisExecutionContextAuthority : IExecutionContextAuthority, IPythonRunScopeAuthority
{
    private readonly string _generationId;
    private readonly ICapabilityRuntimeGate _runtimeGate;

    internal ArcGisExecutionContextAuthority(string generationId, ICapabilityRuntimeGate runtimeGate)
    {
        // Trimming means " abc " and "abc" yield the same generation ID in every snapshot; null,
        // empty or whitespace-only input throws instead.
        _generationId = string.IsNullOrWhiteSpace(generationId) ? throw new ArgumentException("Generation ID is required.", nameof(generationId)) : generationId.Trim();
        _runtimeGate = runtimeGate ?? throw new ArgumentNullException(nameof(runtimeGate));
    }

    public Func<bool> CapturePythonRunScope(out ExecutionContextSnapshot snapshot)
    {
        PythonRunScopeSnapshot scope = CaptureRunScope();
        snapshot = Capture();
        return PythonRunScope.CreateOptionalCheck(scope, CaptureRunScope);
    }

    private PythonRunScopeSnapshot CaptureRunScope()
    {
        ProjectService project = ProjectService.GetInstance();
        AssetService? asset = AssetService.GetInstance();
        CyneTra.Core.Info.AssetRegInfo? assetInfo = asset?.AssetRegInfo;
        ArcGIS.Desktop.Core.Project? current = ArcGIS.Desktop.Core.Project.Current;
        // A missing object collapses to an empty string or revision 0, so a null service and a
        // service at revision 0 look the same in those slots; the object references are passed
        // too, which keeps them distinct.
        return new PythonRunScopeSnapshot(
            _generationId,
            current,
            current?.URI ?? string.Empty,
            project,
            project?.ContextRevision ?? 0,
            asset,
            asset?.ContextRevision ?? 0,
            assetInfo,
            assetInfo?.ContextRevision ?? 0,
            assetInfo?.AssetCategory.ToString() ?? string.Empty,
            asset?.GetModelPath() ?? string.Empty,
            asset?.GetAssetDataPath() ?? string.Empty);
    }

    public ExecutionContextSnapshot Capture()
    {
        ProjectService project = ProjectService.GetInstance();
        AssetService? asset = AssetService.GetInstance();
        CyneTra.Core.Info.AssetRegInfo? assetInfo = asset?.AssetRegInfo;
        CyneTra.Application.ModelService model = ModelService.GetInstance();
        ArcGIS.Desktop.Core.Project? arcGisProject = ArcGIS.Desktop.Core.Project.Current;
        ArcGIS.Desktop.Mapping.Map? map = ArcGIS.Desktop.Mapping.MapView.Active?.Map;
        // Each value becomes text and is joined with '|'. With no project, asset, model or map,
        // the state is just empty strings and zeros between the separators. The Identity slots
        // change when an instance is swapped even if its revision number is unchanged.
        string state = string.Join(
            '|',
            arcGisProject?.URI ?? string.Empty,
            Identity(arcGisProject),
            project?.GetProjectKey() ?? string.Empty,
            project?.ContextRevision ?? 0,
            Identity(project),
            asset?.ContextRevision ?? 0,
            Identity(asset),
            assetInfo?.ContextRevision ?? 0,
            Identity(assetInfo),
            assetInfo?.ActiveScenario ?? string.Empty,
            assetInfo?.AssetCategory.ToString() ?? string.Empty,
            model?.ContextRevision ?? 0,
            Identity(model),
            Identity(model?.ModelInfo),
            Identity(model?.SWMMModelInfo),
            map?.Name ?? string.Empty,
            Identity(map));

        // The provider version goes into the snapshot as its own argument rather than into the
        // hash.
        string providerVersion = _runtimeGate.GetContextVersion();
        return ExecutionContextSnapshot.Create(
            _generationId,
            "arcgis",
            providerVersion,
            "opaque:" + Hash(state));
    }

    /// <summary>
    /// RuntimeHelpers.GetHashCode ignores any GetHashCode override and hashes by reference;
    /// distinct objects can still collide, and null maps to 0.
    /// </summary>
    private static int Identity(object? value)
        => value is null ? 0 : RuntimeHelpers.GetHashCode(value);

    private static string Hash(string value)
    {
        using SHA256 algorithm = SHA256.Create();
        // The state is hashed as UTF-8, and Convert.ToHexString renders the 32-byte digest as 64
        // uppercase hex characters.
        return Convert.ToHexString(algorithm.ComputeHash(Encoding.UTF8.GetBytes(value)));
    }
}
