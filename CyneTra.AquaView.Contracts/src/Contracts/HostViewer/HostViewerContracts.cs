/*
 * Immutable records carrying map display metadata: units with default scale 1 and offset 0,
 * timesteps with elapsed seconds, and per-object-type capability flags.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed record AquaViewMapDisplayUnit(string Quantity, string Symbol, string System, double ScaleToContract = 1d, double OffsetToContract = 0d);
public sealed record AquaViewMapDisplayTimestep(int Index, DateTimeOffset TimestampUtc, string DisplayLabel, double ElapsedSeconds);
/// <summary>
/// UnavailableReason and GeometryKind are null unless a caller supplies them.
/// </summary>
public sealed record AquaViewMapDisplayObjectCapability(int ObjectTypeId, string ObjectTypeName, int ObjectCount, bool HasModelGeometry, string? UnavailableReason = null, string? GeometryKind = null);
