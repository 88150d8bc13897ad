/*
 * Describes one read-only asset query capability for capability discovery. GetCapabilities builds
 * a new single-element list on every call. The list holds the capability's identifier, lane,
 * domains, licences, host modes, risk level and availability, plus three example argument
 * payloads. The identifier equals AssetQueryReadHandler.QueryCapabilityId, the only id that
 * handler accepts, and it matches exactly and case-sensitively, so the two strings must stay
 * identical. The description text and the examples tell callers which argument shapes to send, so
 * they must keep matching what the query request parser accepts.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.AssetQuery;

/// <summary>
/// Holds no state or dependencies, so one instance can serve any number of calls.
/// </summary>
public sealed class AssetQueryCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// Nothing is cached: each call allocates the array and every nested object again, so each
    /// caller gets its own instances.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities()
        => new[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-06-09",
                CapabilityId = "asset.query.read",
                DisplayName = "Query assets by criteria",
                Description = "Return assets matching read-only structured criteria through AquaTwinAPI. Supports primary attributes, digital twin fields, secondary rows, row-local numeric computed fields, all/any/not boolean groups, in/notIn array membership, and one-field orderBy sorting. Computed fields V1 supports numeric-only add/subtract/multiply/divide/negate/abs/min/max; date math and computed-to-computed refs are not supported. Invalid numeric input and divide-by-zero return null. Secondary computed refs require exactly one matching row per asset; zero rows return null and multiple rows fail the query. Dataset registry/catalog capabilities are excluded from query execution.",
                Lane = CapabilityLane.Read,
                Domain = { "asset", "water", "sewer" },
                ObjectType = "assetQuery",
                Licenses = { "asset" },
                HostMode = { "arcgis", "standalone" },
                Risk = CapabilityRisk.VerifiedRead,
                Availability = CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // The three examples grow in complexity. The first is a single
                        // primary-field filter. The second is an all group nesting an any group
                        // that mixes digital twin and secondary-dataset conditions, with secondary
                        // output fields keyed by dataset type, id and table. The third defines a
                        // computed field once, then refers to it by name in where, fields and
                        // orderBy.
                        Label = "Find small gravity mains",
                        ArgumentsJson = "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"where\":{\"all\":[{\"source\":\"primary\",\"field\":\"diameter\",\"operator\":\"lessThanOrEqual\",\"value\":8}]},\"fields\":{\"primary\":[\"assetId\",\"diameter\",\"material\"]},\"limit\":100}"
                    },
                    new CapabilityExample
                    {
                        Label = "Check one PVC asset for risk or pressure",
                        ArgumentsJson = "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"where\":{\"all\":[{\"source\":\"primary\",\"field\":\"assetId\",\"operator\":\"eq\",\"value\":\"C-1\"},{\"source\":\"primary\",\"field\":\"material\",\"operator\":\"eq\",\"value\":\"PVC\"},{\"any\":[{\"source\":\"digitalTwin\",\"field\":\"Pressure\",\"operator\":\"gte\",\"value\":50},{\"source\":\"secondary\",\"datasetType\":\"risk\",\"datasetId\":\"Base\",\"table\":\"summary\",\"field\":\"RiskScore\",\"operator\":\"gte\",\"value\":10}]}]},\"fields\":{\"primary\":[\"assetId\",\"material\"],\"digitalTwin\":[\"Pressure\"],\"secondary\":[{\"datasetType\":\"risk\",\"datasetId\":\"Base\",\"table\":\"summary\",\"fields\":[\"RiskScore\"]}]},\"limit\":100}"
                    },
                    new CapabilityExample
                    {
                        Label = "Filter and sort by computed pressure delta",
                        ArgumentsJson = "{\"assetDomain\":\"water\",\"assetType\":\"Pipe\",\"computedFields\":[{\"name\":\"pressureDelta\",\"expression\":{\"op\":\"subtract\",\"args\":[{\"source\":\"digitalTwin\",\"field\":\"MaxPressure\"},{\"source\":\"digitalTwin\",\"field\":\"MinPressure\"}]}}],\"where\":{\"source\":\"computed\",\"field\":\"pressureDelta\",\"operator\":\"gte\",\"value\":10},\"fields\":{\"primary\":[\"assetId\"],\"computed\":[\"pressureDelta\"]},\"orderBy\":{\"source\":\"computed\",\"field\":\"pressureDelta\",\"direction\":\"desc\"},\"limit\":25}"
                    }
                }
            }
        };
}
