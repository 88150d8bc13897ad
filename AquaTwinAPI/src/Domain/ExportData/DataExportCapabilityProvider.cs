/*
 * Registers one read capability, data.export, whose argument schema comes from
 * DataExportArguments.Schema, together with its description, domains, host modes, risk level and
 * two example requests.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using System.Text.Json;

namespace AquaTwinAPI.Domain.ExportData;

/// <summary>
/// Declares the data.export capability, which exports row-style source read
/// results to a project file as JSONL.
/// </summary>
public sealed class DataExportCapabilityProvider : ICapabilityProvider
{
    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // A fresh array and a freshly built schema element are produced on each call.
        return new[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                ArgumentSchema = DataExportArguments.Schema(),
                CapabilityId = "data.export",
                DisplayName = "Export read data",
                Description = "Exports row-style read results as JSONL to project mcpExport with source arguments, metadata and completeness. Saved water outputs stream through asset.digitalTwin.rows.read with outputOnly:true and timeRange:{mode:allSaved}; fields and assetIds select the outputs. Saved-output exports default to the full selected result set (up to 100 million rows); explicit maxRows can truncate, reported as complete:false.",
                Lane = CapabilityLane.Read,
                Domain = { "data", "asset" },
                ObjectType = "dataExportArtifact",
                HostMode = { "arcgis", "standalone" },
                Risk = CapabilityRisk.VerifiedRead,
                Availability = CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // This example uses the legacy capabilityId and arguments keys, while the
                        // next one uses the canonical sourceCapabilityId and sourceArguments keys,
                        // so both alias paths that validation accepts are shown.
                        Label = "Export conduit attributes",
                        ArgumentsJson = "{\"capabilityId\":\"asset.attributes.read\",\"arguments\":{\"assetDomain\":\"sewer\",\"assetType\":\"Conduit\",\"fields\":[\"FACILITYID\",\"FROMMH\",\"TOMH\",\"UPELEV\",\"DOWNELEV\"]},\"format\":\"jsonl\",\"pageSize\":1000}",
                    },
                    new CapabilityExample
                    {
                        Label = "Export all saved junction pressures from a scenario",
                        ArgumentsJson = "{\"sourceCapabilityId\":\"asset.digitalTwin.rows.read\",\"sourceArguments\":{\"assetDomain\":\"water\",\"assetType\":\"Junction\",\"scenarioName\":\"Base\",\"outputOnly\":true,\"fields\":[\"Pressure\",\"Demand\"],\"timeRange\":{\"mode\":\"allSaved\"}},\"format\":\"jsonl\"}",
                    },
                },
            },
        };
    }
}
