/*
 * Publishes a single read-lane capability descriptor, data.export. It lets a caller name another
 * row-style read capability together with that capability's arguments, plus an output format and a
 * page size. GetCapabilities builds a new one-element array on every call.
 */
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.ExportData
{
    public sealed class DataExportCapabilityProvider : ICapabilityProvider
    {
        public IReadOnlyList<CapabilityInfo> GetCapabilities()
        {
            return new[]
            {
                new CapabilityInfo
                {
                    // SchemaVersion is set on each descriptor separately, so this value is
                    // independent of the versions used by other providers.
                    SchemaVersion = "2026-05-20",
                    CapabilityId = "data.export",
                    DisplayName = "Export read data",
                    Description = "Exports row-style read capability results to the project mcpExport folder and returns a file artifact reference.",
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
                            Label = "Export conduit attributes",
                            ArgumentsJson = "{\"capabilityId\":\"asset.attributes.read\",\"arguments\":{\"assetDomain\":\"sewer\",\"assetType\":\"Conduit\",\"fields\":[\"FACILITYID\",\"FROMMH\",\"TOMH\",\"UPELEV\",\"DOWNELEV\"]},\"format\":\"jsonl\",\"pageSize\":1000}"
                        }
                    }
                }
            };
        }
    }
}
