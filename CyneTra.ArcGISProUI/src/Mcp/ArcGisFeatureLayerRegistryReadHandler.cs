/*
 * Serves the "host.map.featureLayers.read" capability. Arguments are validated first and an active
 * map is required; then the layer enumeration runs on ArcGIS Pro's QueuedTask worker and each
 * result is copied into the payload records. Any failure except cancellation of the request's own
 * token becomes a NotReady result with an empty layer list. GetAvailability reports the same
 * active-map precondition when capabilities are listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Domain.HostInteraction;
using CyneTra.ArcGISNative;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Reads active-map feature layers from ArcGIS Pro on the CIM thread.
/// </summary>
internal sealed class ArcGisFeatureLayerRegistryReadHandler : IReadHandler
{
    /// <summary>
    /// The map is checked only at call time; it can disappear before Read runs, which is why Read
    /// checks it again.
    /// </summary>
    public static CapabilityAvailability GetAvailability()
    {
        return MapView.Active?.Map is null
            ? CapabilityAvailability.Unavailable("An active ArcGIS map is required to list feature layers.")
            : CapabilityAvailability.Available();
    }

    public bool CanHandle(string capabilityId)
        => string.Equals(capabilityId, "host.map.featureLayers.read", StringComparison.Ordinal);

    public ReadResult Read(ReadRequest request)
    {
        if (!CanHandle(request.CapabilityId))
            return ReadResult.NotSupported(request.CapabilityId);
        if (!ArcGisFeatureLayerRegistryReadOptions.TryParse(
                request.Arguments,
                out ArcGisFeatureLayerRegistryReadOptions options,
                out string? error,
                out ArgumentValidationError? validationError))
        {
            // The structured validation detail is attached only when the parser supplied one; the
            // error text is expected to be set whenever TryParse fails.
            return validationError is null
                ? ReadResult.InvalidRequest(request.CapabilityId, error!)
                : ReadResult.InvalidRequest(request.CapabilityId, error!, validationError);
        }

        // The map reference is taken on the calling thread, and the worker reads layers from this
        // same instance.
        Map? map = MapView.Active?.Map;
        if (map is null)
            return NotReady("An active ArcGIS map is required to list feature layers.");

        try
        {
            // An already-cancelled request returns before any work is queued.
            request.CancellationToken.ThrowIfCancellationRequested();
            // On the worker the read runs inline. Otherwise it is queued and the caller blocks;
            // GetAwaiter().GetResult() rethrows the original exception rather than an
            // AggregateException.
            return QueuedTask.OnWorker
                ? ReadOnWorker(map, options, request.CancellationToken)
                : QueuedTask.Run(
                    () => ReadOnWorker(map, options, request.CancellationToken),
                    System.Threading.Tasks.TaskCreationOptions.None).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            // Only cancellation of this request's token propagates; an OperationCanceledException
            // from any other source falls to the general catch and becomes NotReady.
            throw;
        }
        catch (Exception ex)
        {
            // The exception message is appended, so the caller sees the cause without a thrown
            // error.
            return NotReady("Active-map feature layers could not be read. " + ex.Message);
        }
    }

    private static ReadResult ReadOnWorker(
        Map map,
        ArcGisFeatureLayerRegistryReadOptions options,
        System.Threading.CancellationToken cancellationToken)
    {
        // Filtering by name, geometry type, fields and count happens inside ArcGisLayerService.
        // The ToArray calls copy every layer and field list eagerly, so the payload holds no lazy
        // sequences tied to the worker thread.
        IReadOnlyList<ArcGisFeatureLayerInfo> layers = ArcGisLayerService.ReadFeatureLayersOnWorker(
                map,
                options.IncludeFields,
                options.IncludeCount,
                options.NameContains,
                options.GeometryType,
                cancellationToken)
            .Select(layer => new ArcGisFeatureLayerInfo(
                layer.Name,
                layer.FeatureClassName,
                layer.GeometryType,
                layer.ObjectIdField,
                layer.Visible,
                layer.Readable,
                layer.Source,
                layer.FeatureCount,
                layer.Fields.Select(field => new ArcGisFeatureLayerFieldInfo(
                    field.Name,
                    field.FieldType)).ToArray(),
                layer.Error))
            .ToArray();
        // The result is Ready even when no layer matches; Count equals the number of layers after
        // filtering.
        var payload = new ArcGisFeatureLayerRegistryPayload(true, map.Name, layers.Count, layers);
        return ReadResult.Success(payload, Provenance(), $"Read {layers.Count} active-map feature layer(s).");
    }

    /// <summary>
    /// The map name is read again here, so it can be null or differ from the map used for the read.
    /// </summary>
    private static ReadResult NotReady(string message)
        => ReadResult.NotReady(
            new ArcGisFeatureLayerRegistryPayload(
                false,
                MapView.Active?.Map?.Name,
                0,
                Array.Empty<ArcGisFeatureLayerInfo>()),
            Provenance(),
            message);

    /// <summary>
    /// A new provenance object is built on each call; its capability ID matches the one CanHandle
    /// accepts.
    /// </summary>
    private static ReadProvenance Provenance()
        => new()
        {
            CapabilityId = "host.map.featureLayers.read",
            Source = "ArcGIS Pro active map feature layers",
            Handler = nameof(ArcGisFeatureLayerRegistryReadHandler)
        };
}
