/*
 * Declares immutable message records: a startup frame result, raw JSON text for network, assets,
 * inspection layers and valve criticality, readiness flags with optional messages, terrain
 * capabilities, and terrain status.
 */
using System.Text.Json.Serialization;

namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed record AquaViewStartupFramePayload(
    int FrameIndex,
    bool FoundWetFrame);

public sealed record AquaViewNetworkConfigPayload(string Json);

public sealed record AquaViewNetworkAssetsPayload(int RequestId, string Json);

public sealed record AquaViewInspectionLayersPayload(string Json);

public sealed record AquaViewInspectionReadinessPayload(
    bool Ready,
    string? Message = null);

/// <summary>
/// PoundLayerJson defaults to an empty string rather than null when omitted.
/// </summary>
public sealed record AquaViewValveCriticalityPayload(
    string Json,
    string PoundLayerJson = "");

public sealed record AquaViewValveCriticalityReadinessPayload(
    bool Ready,
    string? Message = null);

public sealed record AquaViewTerrainCapabilityPayload(
    bool CanGenerate,
    bool CanServeTiles,
    bool CanUseExistingCache);

/// <summary>
/// The property: target puts JsonPropertyName on the generated property, so System.Text.Json always
/// uses "baselineElevation" for it, whatever naming policy the serializer options set for the other
/// members.
/// </summary>
public sealed record AquaViewTerrainStatusPayload(
    string State,
    string Message,
    string? TileUrl,
    string? BoundsJson,
    [property: JsonPropertyName("baselineElevation")] double? BaselineElevation = null);
