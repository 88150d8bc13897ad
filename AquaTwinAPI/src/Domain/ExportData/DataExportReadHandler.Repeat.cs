/*
 * Exports the rows of another read capability to a JSON Lines file in the current project's
 * mcpExport folder, with a JSON metadata file beside it. Read validates the arguments and resolves
 * the project folder. It then calls the source capability through the injected read gateway page
 * by page, rewriting offset and limit on a copy of the source arguments each time and appending
 * every row as one line. Rows come from the source payload's Rows property via reflection, and
 * paging state comes from its optional Returned, TotalAvailable and Truncated properties. A source
 * failure deletes the partial file; on success the metadata is written last and also returned as
 * the payload.
 */
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.Application;

namespace AquaTwinAPI.Domain.ExportData;

public sealed class DataExportReadHandler : IReadHandler
{
    public const string ExportCapabilityId = "data.export";
    private const string JsonLinesFormat = "jsonl";
    /// <summary>
    /// Page size defaults to 1000 and is clamped to 1..5000; total rows default to 100000 and are
    /// clamped to 1..1000000.
    /// </summary>
    private const int DefaultPageSize = 1000;
    private const int MaxPageSize = 5000;
    private const int DefaultMaxRows = 100000;
    private const int MaxExportRows = 1000000;
    /// <summary>
    /// Compact output keeps each serialized row on a single line, as JSON Lines requires. The
    /// camel-case policy renames properties of typed objects such as DataExportResult but not
    /// dictionary keys, so row keys keep the source's spelling.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false
    };

    private readonly IReadGateway _sourceGateway;
    /// <summary>
    /// Called once per Read, so a project opened or changed between calls is picked up.
    /// </summary>
    private readonly Func<string?> _projectFolderResolver;

    public DataExportReadHandler(IReadGateway sourceGateway)
        : this(sourceGateway, ResolveCurrentProjectFolder)
    {
    }

    public DataExportReadHandler(IReadGateway sourceGateway, Func<string?> projectFolderResolver)
    {
        _sourceGateway = sourceGateway ?? throw new ArgumentNullException(nameof(sourceGateway));
        _projectFolderResolver = projectFolderResolver ?? throw new ArgumentNullException(nameof(projectFolderResolver));
    }

    /// <summary>
    /// Unlike the asset query handler, this match ignores case and does not trim.
    /// </summary>
    public bool CanHandle(string capabilityId)
        => string.Equals(capabilityId, ExportCapabilityId, StringComparison.OrdinalIgnoreCase);

    public ReadResult Read(ReadRequest request)
    {
        var parsed = ParseRequest(request.Arguments);
        if (!parsed.IsValid)
            return ReadResult.InvalidRequest(ExportCapabilityId, parsed.ErrorMessage!);

        // Checked only after the arguments, so a malformed request is reported as invalid even
        // when no project is open.
        var projectFolder = _projectFolderResolver()?.Trim();
        if (string.IsNullOrWhiteSpace(projectFolder))
            return ReadResult.NotReady(new { ready = false }, CreateProvenance(), "AquaTwin project folder is not available.");

        var exportRoot = Path.GetFullPath(Path.Combine(projectFolder, "mcpExport"));
        Directory.CreateDirectory(exportRoot);

        // A UTC timestamp to the second plus a random GUID keeps ids ordered by time and distinct
        // even for exports started in the same second.
        var artifactId = $"data-export-{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}";
        var exportPath = Path.Combine(exportRoot, artifactId + ".jsonl");
        var metadataPath = Path.Combine(exportRoot, artifactId + ".meta.json");
        // Both paths are compared as full paths against the root with a trailing separator added.
        if (!IsUnderDirectory(exportPath, exportRoot) || !IsUnderDirectory(metadataPath, exportRoot))
            return ReadResult.InvalidRequest(ExportCapabilityId, "Resolved export path is outside the project mcpExport folder.");

        var stopwatch = Stopwatch.StartNew();
        var rowCount = 0;
        var offset = parsed.Offset;
        var truncated = false;

        using (var stream = new StreamWriter(exportPath, false, new System.Text.UTF8Encoding(false)))
        {
            while (rowCount < parsed.MaxRows)
            {
                // Example: pageSize 1000 and maxRows 2500 request limits of 1000, 1000 and 500, as
                // long as the source keeps reporting more rows.
                var limit = Math.Min(parsed.PageSize, parsed.MaxRows - rowCount);
                var pageArguments = BuildPagedArguments(parsed.SourceArguments, offset, limit);
                var sourceResult = _sourceGateway.Read(new ReadRequest
                {
                    CapabilityId = parsed.SourceCapabilityId,
                    HostKind = request.HostKind,
                    Arguments = pageArguments
                });

                // Any outcome other than exactly 'success' aborts the whole export, even after
                // earlier pages were written. The writer is disposed first to release the file
                // before deleting it.
                if (!string.Equals(sourceResult.Outcome, "success", StringComparison.Ordinal))
                {
                    stream.Dispose();
                    TryDeleteFile(exportPath);
                    return SourceFailure(sourceResult, parsed.SourceCapabilityId);
                }

                // A payload without a usable Rows property means the source cannot be exported, so
                // the partial file is removed here as well.
                if (sourceResult.Payload is null || !TryGetRows(sourceResult.Payload, out var rows))
                {
                    stream.Dispose();
                    TryDeleteFile(exportPath);
                    return ReadResult.InvalidRequest(
                        ExportCapabilityId,
                        $"Source capability '{parsed.SourceCapabilityId}' did not return a row-style payload.");
                }

                foreach (var row in rows)
                    stream.WriteLine(JsonSerializer.Serialize(row, JsonOptions));

                // The offset advances by the larger of the reported and actual counts, so a source
                // whose Returned lags the rows it sent still moves forward. Example: offset 0 with
                // 1000 rows and Returned 1000 gives a next offset of 1000.
                var returned = GetIntProperty(sourceResult.Payload, "Returned") ?? rows.Count;
                var totalAvailable = GetIntProperty(sourceResult.Payload, "TotalAvailable");
                rowCount += rows.Count;
                offset += Math.Max(returned, rows.Count);

                // When a Truncated property is present, it decides on its own, even if false.
                // Otherwise more rows are assumed while offset is below TotalAvailable. Reaching
                // maxRows also marks the export truncated. Example: TotalAvailable 2300 with pages
                // of 1000 gives offsets 1000, 2000 and 2300, and only the last is not below 2300.
                truncated = (GetBoolProperty(sourceResult.Payload, "Truncated") ??
                             (totalAvailable.HasValue && offset < totalAvailable.Value)) ||
                            rowCount >= parsed.MaxRows;

                // An empty page or a non-positive Returned also stops the loop, so a source that
                // keeps claiming more data while sending nothing cannot loop forever.
                if (rows.Count == 0 || returned <= 0 || !truncated)
                    break;
            }
        }

        // ElapsedMs covers only the paging loop and row writing; parsing and folder setup came
        // before the stopwatch started, and the metadata write comes after.
        stopwatch.Stop();
        var result = new DataExportResult
        {
            Ready = true,
            ArtifactId = artifactId,
            Path = exportPath,
            MetadataPath = metadataPath,
            ExportRoot = exportRoot,
            Format = JsonLinesFormat,
            RowCount = rowCount,
            SourceCapabilityId = parsed.SourceCapabilityId,
            PageSize = parsed.PageSize,
            MaxRows = parsed.MaxRows,
            Truncated = truncated,
            CreatedAtUtc = DateTimeOffset.UtcNow,
            ElapsedMs = stopwatch.ElapsedMilliseconds
        };

        // Written only after the row file is complete and closed, so an existing metadata file
        // means the rows finished.
        File.WriteAllText(metadataPath, JsonSerializer.Serialize(result, JsonOptions), new System.Text.UTF8Encoding(false));
        return ReadResult.Success(result, CreateProvenance());
    }

    /// <summary>
    /// Returns an invalid request carrying the first problem found, checked in this order: object
    /// shape, source id, self-export, source arguments, format.
    /// </summary>
    private static DataExportRequest ParseRequest(JsonElement arguments)
    {
        if (arguments.ValueKind != JsonValueKind.Object)
            return DataExportRequest.Invalid("data.export arguments must be a JSON object.");

        var sourceCapabilityId = ReadString(arguments, "sourceCapabilityId") ?? ReadString(arguments, "capabilityId");
        if (string.IsNullOrWhiteSpace(sourceCapabilityId))
            return DataExportRequest.Invalid("data.export requires sourceCapabilityId or capabilityId.");
        if (string.Equals(sourceCapabilityId, ExportCapabilityId, StringComparison.OrdinalIgnoreCase))
            return DataExportRequest.Invalid("data.export cannot export data.export recursively.");

        // sourceArguments takes precedence and arguments is the fallback; either one must be a
        // JSON object.
        if (!TryReadObject(arguments, "sourceArguments", out var sourceArguments) &&
            !TryReadObject(arguments, "arguments", out sourceArguments))
        {
            return DataExportRequest.Invalid("data.export requires sourceArguments or arguments.");
        }

        var format = ReadString(arguments, "format") ?? JsonLinesFormat;
        if (!string.Equals(format, JsonLinesFormat, StringComparison.OrdinalIgnoreCase))
            return DataExportRequest.Invalid("data.export currently supports only jsonl format.");

        var pageSize = Clamp(ReadInt(arguments, "pageSize") ?? DefaultPageSize, 1, MaxPageSize);
        var maxRows = Clamp(ReadInt(arguments, "maxRows") ?? DefaultMaxRows, 1, MaxExportRows);
        // The starting offset comes from the source arguments, not the export arguments, and
        // negatives become 0. The source's own limit is ignored and replaced on each page.
        var offset = Math.Max(ReadInt(sourceArguments, "offset") ?? 0, 0);

        return new DataExportRequest
        {
            SourceCapabilityId = sourceCapabilityId.Trim(),
            SourceArguments = sourceArguments,
            PageSize = pageSize,
            MaxRows = maxRows,
            Offset = offset
        };
    }

    /// <summary>
    /// Copies every source property except offset and limit, matched in any case, then appends the
    /// handler's own values, so the source sees exactly one of each. The result is cloned because
    /// the parsed document is disposed when the method returns.
    /// </summary>
    private static JsonElement BuildPagedArguments(JsonElement sourceArguments, int offset, int limit)
    {
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            foreach (var property in sourceArguments.EnumerateObject())
            {
                if (string.Equals(property.Name, "offset", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(property.Name, "limit", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                property.WriteTo(writer);
            }

            writer.WriteNumber("offset", offset);
            writer.WriteNumber("limit", limit);
            writer.WriteEndObject();
        }

        using var document = JsonDocument.Parse(stream.ToArray());
        return document.RootElement.Clone();
    }

    /// <summary>
    /// Looks up a public instance property named Rows on the payload's runtime type. A typed
    /// sequence of read-only dictionaries is copied as is. Any other sequence is accepted only if
    /// every element is a read-only dictionary or a non-generic IDictionary; a single other element
    /// rejects the whole payload. A missing or null Rows also fails.
    /// </summary>
    private static bool TryGetRows(object payload, out IReadOnlyList<IReadOnlyDictionary<string, object?>> rows)
    {
        rows = Array.Empty<IReadOnlyDictionary<string, object?>>();
        var rowsProperty = payload.GetType().GetProperty("Rows");
        var rowsValue = rowsProperty?.GetValue(payload);
        if (rowsValue is IEnumerable<IReadOnlyDictionary<string, object?>> typedRows)
        {
            rows = typedRows.ToList();
            return true;
        }

        if (rowsValue is IEnumerable enumerable)
        {
            var converted = new List<IReadOnlyDictionary<string, object?>>();
            foreach (var row in enumerable)
            {
                if (row is IReadOnlyDictionary<string, object?> readOnlyDictionary)
                {
                    converted.Add(readOnlyDictionary);
                    continue;
                }

                if (row is IDictionary dictionary)
                {
                    converted.Add(DictionaryToRow(dictionary));
                    continue;
                }

                return false;
            }

            rows = converted;
            return true;
        }

        return false;
    }

    private static IReadOnlyDictionary<string, object?> DictionaryToRow(IDictionary dictionary)
    {
        // Keys are case-insensitive, so keys that differ only in case collapse to the last one;
        // non-string keys are dropped.
        var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in dictionary)
        {
            if (entry.Key is string key)
                row[key] = entry.Value;
        }

        return row;
    }

    private static ReadResult SourceFailure(ReadResult sourceResult, string sourceCapabilityId)
    {
        // notReady keeps the source's payload and message, with provenance naming the source.
        // notSupported and every other outcome become invalid requests for data.export.
        if (string.Equals(sourceResult.Outcome, "notReady", StringComparison.Ordinal))
            return ReadResult.NotReady(sourceResult.Payload, CreateProvenance(sourceCapabilityId), sourceResult.Message);

        if (string.Equals(sourceResult.Outcome, "notSupported", StringComparison.Ordinal))
            return ReadResult.InvalidRequest(ExportCapabilityId, $"Source capability '{sourceCapabilityId}' is not supported.");

        return ReadResult.InvalidRequest(ExportCapabilityId, sourceResult.Message ?? $"Source capability '{sourceCapabilityId}' could not be exported.");
    }

    private static string? ReadString(JsonElement value, string propertyName)
        => value.TryGetProperty(propertyName, out var property) && property.ValueKind == JsonValueKind.String
            ? property.GetString()
            : null;

    private static bool TryReadObject(JsonElement value, string propertyName, out JsonElement property)
    {
        if (value.TryGetProperty(propertyName, out property) && property.ValueKind == JsonValueKind.Object)
        {
            property = property.Clone();
            return true;
        }

        property = default;
        return false;
    }

    /// <summary>
    /// Only whole JSON numbers that fit in an int give a value; a fraction or an out-of-range
    /// number gives null, so the caller's default applies.
    /// </summary>
    private static int? ReadInt(JsonElement value, string propertyName)
        => value.TryGetProperty(propertyName, out var property) && property.TryGetInt32(out var result)
            ? result
            : null;

    /// <summary>
    /// Only a boxed int matches, so a nullable int property with a value works, while long or
    /// string properties give null.
    /// </summary>
    private static int? GetIntProperty(object payload, string propertyName)
        => payload.GetType().GetProperty(propertyName)?.GetValue(payload) is int value ? value : null;

    private static bool? GetBoolProperty(object payload, string propertyName)
        => payload.GetType().GetProperty(propertyName)?.GetValue(payload) is bool value ? value : null;

    private static int Clamp(int value, int min, int max)
        => Math.Min(Math.Max(value, min), max);

    private static bool IsUnderDirectory(string path, string directory)
    {
        // The appended separator stops a sibling such as mcpExport2 from passing as inside
        // mcpExport on prefix alone.
        var normalizedDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var normalizedPath = Path.GetFullPath(path);
        return normalizedPath.StartsWith(normalizedDirectory, StringComparison.OrdinalIgnoreCase);
    }

    private static void TryDeleteFile(string path)
    {
        // Errors are swallowed so a failed cleanup never replaces the failure being reported.
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
        }
    }

    private static string? ResolveCurrentProjectFolder()
    {
        // The project location is preferred; the folder lookup is used only when the location is
        // blank.
        var projectService = ProjectService.GetInstance();
        var location = projectService?.GetProjectLocation();
        if (!string.IsNullOrWhiteSpace(location))
            return location;

        return projectService?.GetProjectFolder(false);
    }

    private static ReadProvenance CreateProvenance(string sourceCapabilityId = "")
    {
        return new ReadProvenance
        {
            CapabilityId = ExportCapabilityId,
            Source = string.IsNullOrWhiteSpace(sourceCapabilityId) ? "ReadGateway" : "ReadGateway:" + sourceCapabilityId,
            Handler = nameof(DataExportReadHandler)
        };
    }

    private sealed class DataExportRequest
    {
        public bool IsValid => ErrorMessage is null;
        public string? ErrorMessage { get; private init; }
        public string SourceCapabilityId { get; init; } = string.Empty;
        public JsonElement SourceArguments { get; init; }
        public int PageSize { get; init; }
        public int MaxRows { get; init; }
        public int Offset { get; init; }

        public static DataExportRequest Invalid(string message)
            => new() { ErrorMessage = message };
    }
}

/// <summary>
/// Serialized both into the metadata file and as the success payload, with camel-case property
/// names.
/// </summary>
public sealed class DataExportResult
{
    public bool Ready { get; init; }
    public string ArtifactId { get; init; } = string.Empty;
    public string Path { get; init; } = string.Empty;
    public string MetadataPath { get; init; } = string.Empty;
    public string ExportRoot { get; init; } = string.Empty;
    public string Format { get; init; } = string.Empty;
    public int RowCount { get; init; }
    public string SourceCapabilityId { get; init; } = string.Empty;
    public int PageSize { get; init; }
    public int MaxRows { get; init; }
    public bool Truncated { get; init; }
    public DateTimeOffset CreatedAtUtc { get; init; }
    public long ElapsedMs { get; init; }
}
