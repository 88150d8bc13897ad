/*
 * Defines the five outcomes a static export can report, from success to failure.
 */
using System.Text.Json.Serialization;

namespace CyneTra.AquaView.WebHost;

public enum FloodViewerStaticExportOutcome
{
    Succeeded,
    Busy,
    DestinationCancelled,
    Cancelled,
    Failed,
}
