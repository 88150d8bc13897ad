/*
 * Immutable record carrying one asset analysis capability's identifier, display text, description,
 * domain, object type and example.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

using System.Text.Json;

namespace AquaTwinAPI.Domain.SecondaryData;

internal sealed record AssetAnalysisCapabilitySpec(
    string CapabilityId,
    string DisplayName,
    string Description,
    string Domain,
    string ObjectType,
    object Example);
