/*
 * Immutable records for network assets, a request-tagged payload response and a longitude-latitude
 * bounding box.
 */
namespace CyneTra.AquaView;

public sealed record StandaloneNetworkAsset(
    string Id,
    string Label,
    string GeometryKind,
    bool Enabled,
    string GeoJson);

public sealed record StandaloneNetworkAssetResponse(
    int RequestId,
    string PayloadJson);

public sealed record StandaloneDataBounds(
    double MinLon,
    double MaxLon,
    double MinLat,
    double MaxLat);
