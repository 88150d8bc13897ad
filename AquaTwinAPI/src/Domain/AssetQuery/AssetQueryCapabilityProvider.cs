/*
 * Publishes the single asset query read capability with its metadata, risk and availability, the
 * argument schema from AssetQueryArgumentSchema.Create() and three example argument payloads. The
 * capability id must stay equal to AssetQueryReadHandler.QueryCapabilityId, because the handler
 * matches requests to it by ordinal comparison.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.AssetQuery;

public sealed class AssetQueryCapabilityProvider : ICapabilityProvider
{
    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // A new array is built on each call, so the argument schema is regenerated every time
        // capabilities are requested.
        return new[]
        {
            new CapabilityInfo
            {
                // The id below is compared case-sensitively by AssetQueryReadHandler.CanHandle.
                // Any change to the spelling has to be made in both places, or requests for this
                // capability will be reported as not supported.
                SchemaVersion = "2026-10-13",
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
                ArgumentSchema = AssetQueryArgumentSchema.Create(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // The examples progress in complexity. The first uses a one-criterion all
                        // group with a primary projection. The second nests an any group mixing
                        // digitalTwin and secondary sources, with a matching secondary projection.
                        // The third defines a computed field and then uses it in where,
                        // fields.computed and orderBy with desc.
                        Label = "Find small gravity mains",
                        ArgumentsJson = "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"where\":{\"all\":[{\"source\":\"primary\",\"field\":\"diameter\",\"operator\":\"lessThanOrEqual\",\"value\":8}]},\"fields\":{\"primary\":[\"assetId\",\"diameter\",\"material\"]},\"limit\":100}",
                    },
                    new CapabilityExample
                    {
                        Label = "Check one PVC asset for risk or pressure",
                        ArgumentsJson = "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"where\":{\"all\":[{\"source\":\"primary\",\"field\":\"assetId\",\"operator\":\"eq\",\"value\":\"C-1\"},{\"source\":\"primary\",\"field\":\"material\",\"operator\":\"eq\",\"value\":\"PVC\"},{\"any\":[{\"source\":\"digitalTwin\",\"field\":\"Pressure\",\"operator\":\"gte\",\"value\":50},{\"source\":\"secondary\",\"datasetType\":\"risk\",\"datasetId\":\"Base\",\"table\":\"summary\",\"field\":\"RiskScore\",\"operator\":\"gte\",\"value\":10}]}]},\"fields\":{\"primary\":[\"assetId\",\"material\"],\"digitalTwin\":[\"Pressure\"],\"secondary\":[{\"datasetType\":\"risk\",\"datasetId\":\"Base\",\"table\":\"summary\",\"fields\":[\"RiskScore\"]}]},\"limit\":100}",
                    },
                    new CapabilityExample
                    {
                        Label = "Filter and sort by computed pressure delta",
                        ArgumentsJson = "{\"assetDomain\":\"water\",\"assetType\":\"Pipe\",\"computedFields\":[{\"name\":\"pressureDelta\",\"expression\":{\"op\":\"subtract\",\"args\":[{\"source\":\"digitalTwin\",\"field\":\"MaxPressure\"},{\"source\":\"digitalTwin\",\"field\":\"MinPressure\"}]}}],\"where\":{\"source\":\"computed\",\"field\":\"pressureDelta\",\"operator\":\"gte\",\"value\":10},\"fields\":{\"primary\":[\"assetId\"],\"computed\":[\"pressureDelta\"]},\"orderBy\":{\"source\":\"computed\",\"field\":\"pressureDelta\",\"direction\":\"desc\"},\"limit\":25}",
                    },
                },
            },
        };
    }
}
