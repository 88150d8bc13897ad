/*
 * Pairs a numeric object ID with an asset ID string as an immutable record.
 */
namespace AquaTwinAPI.Domain.SecondaryData;

public sealed record SewerInspectionDrawDefectsTarget(long ObjectId, string AssetId);
