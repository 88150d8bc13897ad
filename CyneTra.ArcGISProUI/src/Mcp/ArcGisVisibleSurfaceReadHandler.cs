/*
 * Answers the visible surface registry read capability. It validates the request arguments, turns
 * the optional filters into a registry request, and returns the resolver's snapshot with
 * provenance and a count of the surfaces found. Requests for any other capability ID are refused.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Domain.HostInteraction;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Reads the visible WinForms surfaces (host.interaction.surfaceRegistry.read) through the
/// resolver that the interaction adapters attach to, with the request's filters.
/// </summary>
internal sealed class ArcGisVisibleSurfaceReadHandler : IReadHandler
{
    private readonly ArcGisMcpVisibleSurfaceResolver _resolver;

    internal ArcGisVisibleSurfaceReadHandler(ArcGisMcpVisibleSurfaceResolver resolver)
    {
        _resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
    }

    public bool CanHandle(string capabilityId) =>
        string.Equals(capabilityId, HostInteractionCapabilityProvider.SurfaceRegistryReadCapabilityId, StringComparison.Ordinal);

    public ReadResult Read(ReadRequest request)
    {
        // Reads for other capabilities are refused before any argument is looked at.
        if (!CanHandle(request.CapabilityId))
            return ReadResult.NotSupported(request.CapabilityId);
        var validationError = HostReadArguments.Validate(request.CapabilityId, request.Arguments);
        if (validationError is not null)
            return ReadResult.InvalidRequest(request.CapabilityId, validationError.Message, validationError);

        JsonElement arguments = request.Arguments;
        // Filters that are absent or of the wrong JSON type become null rather than errors.
        // CanAttach can therefore stay unset, while IncludeUnsupported defaults to false.
        var snapshot = _resolver.Snapshot(new HostVisibleSurfaceRegistryRequest
        {
            SurfaceId = ReadString(arguments, "surfaceId"),
            SurfaceKind = ReadString(arguments, "surfaceKind"),
            SemanticKey = ReadString(arguments, "semanticKey"),
            CanAttach = ReadBoolean(arguments, "canAttach"),
            IncludeUnsupported = ReadBoolean(arguments, "includeUnsupported") ?? false,
        });
        return ReadResult.Success(snapshot, new ReadProvenance
        {
            CapabilityId = request.CapabilityId,
            Source = "ArcGIS Pro visible WinForms surfaces",
            Handler = nameof(ArcGisVisibleSurfaceReadHandler)
        }, $"Read {snapshot.Surfaces.Count} visible host surface(s).");
    }

    /// <summary>
    /// Returns null unless arguments is an object holding a string under name, so a number or a
    /// JSON null reads as missing.
    /// </summary>
    private static string? ReadString(JsonElement arguments, string name) =>
        arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>
    /// Only literal JSON true or false count; a string "true" or a number yields null.
    /// </summary>
    private static bool? ReadBoolean(JsonElement arguments, string name) =>
        arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty(name, out var value)
            && value.ValueKind is JsonValueKind.True or JsonValueKind.False
            ? value.GetBoolean()
            : null;
}
