/*
 * Lists the simple controls of the current Water model, optionally narrowed to one link, and wraps
 * them with provenance in a ReadResult. A capture delegate supplies a SimpleControlReadHostInfo
 * snapshot of project, registry and model state. The dispatch delegate gets the token and the read
 * lambda and returns what that lambda returns. Inside the lambda the adapter captures again and
 * checks availability before it touches the model or registry. Cancellation propagates as an
 * exception, and any other failure becomes a NotReady result.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Domain.Model;
using System;
using System.Linq;
using System.Threading;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisSimpleControlReadAdapter : ISimpleControlReadAdapter
{
    private const string SimpleControlListCapabilityId = "model.simpleControl.list";

    private readonly Func<SimpleControlReadHostInfo> _capture;
    private readonly Func<CancellationToken, Func<ReadResult>, ReadResult> _dispatch;

    /// <summary>
    /// Uses ArcGisSimpleControlHostContext.CaptureCurrent as the capture source.
    /// </summary>
    internal ArcGisSimpleControlReadAdapter(Func<CancellationToken, Func<ReadResult>, ReadResult> dispatch)
        : this(ArcGisSimpleControlHostContext.CaptureCurrent, dispatch)
    {
    }

    internal ArcGisSimpleControlReadAdapter(
        Func<SimpleControlReadHostInfo> capture,
        Func<CancellationToken, Func<ReadResult>, ReadResult> dispatch)
    {
        _capture = capture ?? throw new ArgumentNullException(nameof(capture));
        _dispatch = dispatch ?? throw new ArgumentNullException(nameof(dispatch));
    }

    /// <summary>
    /// Captures anew on each call, so the answer reflects host state at call time.
    /// </summary>
    internal CapabilityAvailability GetAvailability() => ArcGisSimpleControlHostContext.Availability(_capture());

    internal string GetAvailabilityVersion()
    {
        return ArcGisSimpleControlHostContext.Version(_capture());
    }

    public ReadResult Read(SimpleControlReadOptions options, CancellationToken cancellationToken)
    {
        var provenance = new ReadProvenance
        {
            CapabilityId = SimpleControlListCapabilityId,
            Source = "ModelService.ModelInfo.Controls",
            Handler = nameof(ArcGisSimpleControlReadAdapter),
        };
        // Checked before dispatch so an already-cancelled token never reaches the dispatcher, and
        // checked again inside the lambda in case cancellation arrives before it runs.
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            return _dispatch(cancellationToken, () =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                var current = _capture();
                var availability = ArcGisSimpleControlHostContext.Availability(current);
                if (!availability.IsAvailable)
                    return ReadResult.NotReady(null, provenance, availability.UnavailableReason);
                var model = current.Model;
                var registry = current.Registry;
                string? linkUid = null;
                string? assetTypeName = null;
                // The asset filter is all-or-nothing: if either value is present, both must be
                // non-empty, otherwise the request is invalid.
                if (options.AssetType is not null || options.AssetId is not null)
                {
                    if (string.IsNullOrEmpty(options.AssetType) || string.IsNullOrEmpty(options.AssetId))
                        return Invalid("Supply both assetType and assetId, or neither.");
                    var typeIndex = registry.GetAssetType(options.AssetType);
                    var resolvedType = -1;
                    var resolvedUid = string.Empty;
                    var resolvedFrom = string.Empty;
                    var resolvedTo = string.Empty;
                    // A negative index from GetAssetType means an unknown type, so FindLink is
                    // then skipped. The ref values receive the found link's actual type and uid,
                    // and the request is rejected unless that type equals the requested index.
                    var exists = typeIndex >= 0 && model.FindLink(
                        options.AssetId,
                        ref resolvedType,
                        ref resolvedUid,
                        ref resolvedFrom,
                        ref resolvedTo);
                    if (!exists || typeIndex != resolvedType)
                        return Invalid("assetType/assetId must identify the same existing link in the current Water model.");
                    // The filter then uses the uid reported by FindLink, not the AssetId as
                    // supplied. The result echoes this uid and the registry's name for the type.
                    linkUid = resolvedUid;
                    assetTypeName = registry.GetAssetTypeName(resolvedType);
                }

                // linkUid is null when no asset was given. Each control's type index is turned
                // into a registry name when present, or left null.
                var controls = CyneTra.ModelModule.SimpleControlService
                    .Read(model, linkUid)
                    .Select(control => new SimpleControlReadItem
                    {
                        Ordinal = control.Ordinal,
                        Uid = control.Uid,
                        AssetId = control.AssetId,
                        AssetType = control.AssetType is { } type ? registry.GetAssetTypeName(type) : null,
                        ResolvedAssetId = control.ResolvedAssetId,
                        Enable = control.Enable,
                        ControlType = control.ControlType.ToString(),
                        Setting = control.Setting,
                        NodeId = control.NodeId,
                        NodeSetting = control.NodeSetting,
                        TimeSeconds = control.Time,
                        Comments = control.Comments,
                        LinkDescription = control.LinkDescription,
                        NodeDescription = control.NodeDescription,
                        Statement = control.Statement,
                    })
                    .ToArray();
                // Checked again after mapping so a cancellation during the read is not returned as
                // a success.
                cancellationToken.ThrowIfCancellationRequested();
                var data = new SimpleControlListResult
                {
                    ProjectDisplayName = current.ProjectDisplayName,
                    ActiveScenario = current.Registry.ActiveScenario,
                    AssetType = assetTypeName,
                    AssetId = linkUid,
                    Controls = controls,
                };
                return ReadResult.Success(data, provenance);
            });
        }
        catch (OperationCanceledException)
        {
            // Rethrown so callers see cancellation; without this the general catch below would
            // turn it into NotReady.
            throw;
        }
        catch (Exception)
        {
            // Any other exception from capture, dispatch or the read becomes NotReady with a fixed
            // message, and its details are dropped.
            return ReadResult.NotReady(
                null,
                provenance,
                "Authoritative native Simple Controls are unavailable.");
        }
    }

    /// <summary>
    /// Invalid results carry only the capability id and message, not the provenance built in Read.
    /// </summary>
    private static ReadResult Invalid(string message) =>
        ReadResult.InvalidRequest(SimpleControlListCapabilityId, message);
}

/// <summary>
/// Registry and Model are nullable; Read dereferences them only after the availability check has
/// passed.
/// </summary>
internal sealed class SimpleControlReadHostInfo
{
    internal bool ProjectOpen { get; init; }
    internal CyneTra.Core.Info.AssetRegInfo? Registry { get; init; }
    internal CyneTra.Core.Water.WaterModelInfo? Model { get; init; }
    internal bool WaterLicenseEligible { get; init; }
    internal string ProjectIdentity { get; init; } = "";
    internal string ProjectDisplayName { get; init; } = "";
    internal string Version { get; init; } = "";
}
