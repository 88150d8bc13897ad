/*
 * Serialized as the export's metadata file and returned as the success payload; Read sets every
 * property, with Ready always true and Complete always the inverse of Truncated.
 */
using System.Text.Json;

namespace AquaTwinAPI.Domain.ExportData;

public sealed class DataExportResult
{
    public bool Ready { get; init; }

    public string ArtifactId { get; init; } = string.Empty;

    public string Path { get; init; } = string.Empty;

    public string MetadataPath { get; init; } = string.Empty;

    public string ExportRoot { get; init; } = string.Empty;

    public string Format { get; init; } = string.Empty;

    public long RowCount { get; init; }

    public string SourceCapabilityId { get; init; } = string.Empty;

    public JsonElement SourceArguments { get; init; }

    public object? SourceMetadata { get; init; }

    public long? TotalAvailable { get; init; }

    public int PageSize { get; init; }

    public long MaxRows { get; init; }

    public bool Truncated { get; init; }

    public bool Complete { get; init; }

    public DateTimeOffset CreatedAtUtc { get; init; }

    public long ElapsedMs { get; init; }
}
