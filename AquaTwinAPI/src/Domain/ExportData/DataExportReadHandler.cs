/*
 * Exports the rows of another read capability to a JSON Lines file and a JSON metadata file in the
 * project's mcpExport folder. Read validates the arguments through ParseRequest. It then streams
 * rows from an IRowReadSession when the gateway is an IStreamingReadGateway whose OpenRows returns
 * a result; otherwise it pages through the gateway's Read, using arguments that
 * BuildPagedArguments rewrites for each page. Both files are first written as ".partial" files and
 * renamed only after all steps succeed, and the finally block removes leftovers. Reflection
 * helpers read rows, counts and metadata from payloads whose types are not known here.
 */
using System.Diagnostics;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.Application;

namespace AquaTwinAPI.Domain.ExportData;

/// <summary>
/// Keeps no per-request state: its only fields are the injected gateway and the folder resolver, so
/// one instance can serve repeated Read calls.
/// </summary>
public sealed class DataExportReadHandler : IReadHandler
{
    /// <summary>
    /// Compared case-insensitively, both in CanHandle and in the check that stops an export from
    /// using itself as its source.
    /// </summary>
    public const string ExportCapabilityId = "data.export";

    private const string JsonLinesFormat = "jsonl";
    /// <summary>
    /// A requested pageSize is clamped to 1..MaxPageSize, and DefaultPageSize is used when it is
    /// absent or not an Int32.
    /// </summary>
    private const int DefaultPageSize = 1000;
    private const int MaxPageSize = 5000;
    /// <summary>
    /// Used when maxRows is absent, except on the streaming path, where the limit becomes the
    /// session's remaining rows capped at MaxExportRows.
    /// </summary>
    private const int DefaultMaxRows = 100000;
    private const int MaxExportRows = 100000000;

    /// <summary>
    /// Shared by row lines and the metadata file; indenting must stay off so each serialized row
    /// fits on one JSON Lines line.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false
    };

    private readonly IReadGateway _sourceGateway;
    /// <summary>
    /// Called once per Read; a null or whitespace result makes Read return NotReady before any file
    /// is touched.
    /// </summary>
    private readonly Func<string?> _projectFolderResolver;

    /// <summary>
    /// Uses ResolveCurrentProjectFolder, so the folder follows whatever project is current at each
    /// Read.
    /// </summary>
    public DataExportReadHandler(IReadGateway sourceGateway)
        : this(sourceGateway, ResolveCurrentProjectFolder)
    {
    }

    public DataExportReadHandler(IReadGateway sourceGateway, Func<string?> projectFolderResolver)
    {
        _sourceGateway = sourceGateway ?? throw new ArgumentNullException(nameof(sourceGateway));
        _projectFolderResolver = projectFolderResolver ?? throw new ArgumentNullException(nameof(projectFolderResolver));
    }

    public bool CanHandle(string capabilityId)
    {
        return string.Equals(
            capabilityId,
            ExportCapabilityId,
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns InvalidRequest for bad arguments or source errors, and NotReady when there is no
    /// project folder, a stream ends early, or I/O fails; any other exception, including
    /// cancellation, propagates after the finally cleanup.
    /// </summary>
    public ReadResult Read(ReadRequest request)
    {
        DataExportRequest exportRequest = ParseRequest(request.Arguments);
        if (!exportRequest.IsValid)
        {
            return ReadResult.InvalidRequest(
                ExportCapabilityId,
                exportRequest.Validation!.Message,
                exportRequest.Validation);
        }

        string? projectFolder = _projectFolderResolver()?.Trim();
        if (string.IsNullOrWhiteSpace(projectFolder))
        {
            return ReadResult.NotReady(
                false,
                CreateProvenance(),
                "AquaTwin project folder is not available.");
        }

        // The folder is created on demand; CreateDirectory does nothing if it already exists.
        string exportRoot = Path.GetFullPath(Path.Combine(projectFolder, "mcpExport"));
        Directory.CreateDirectory(exportRoot);

        // A UTC timestamp to the second plus a hyphen-free GUID keeps names unique even for
        // exports started in the same second.
        string artifactId = $"data-export-{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}";
        string path = Path.Combine(exportRoot, artifactId + ".jsonl");
        string metadataPath = Path.Combine(exportRoot, artifactId + ".meta.json");
        // Containment check on the resolved full paths, done before anything is written.
        if (!IsUnderDirectory(path, exportRoot) || !IsUnderDirectory(metadataPath, exportRoot))
        {
            return ReadResult.InvalidRequest(
                ExportCapabilityId,
                "Resolved export path is outside the project mcpExport folder.");
        }

        Stopwatch stopwatch = Stopwatch.StartNew();
        long rowCount = 0;
        int offset = exportRequest.Offset;
        bool truncated = false;
        // Starts as the parsed MaxRows; the streaming path may replace it, and the final value is
        // reported as MaxRows in the result.
        long limit = exportRequest.MaxRows;
        object? sourceMetadata = null;
        long? totalAvailable = null;
        IRowReadSession? rowSession = null;
        bool completed = false;
        // Writing to ".partial" names means a reader never sees a half-written file under the
        // final names.
        string temporaryPath = path + ".partial";
        string temporaryMetadataPath = metadataPath + ".partial";
        var sourceRequest = new ReadRequest
        {
            CapabilityId = exportRequest.SourceCapabilityId,
            HostKind = request.HostKind,
            Arguments = exportRequest.SourceArguments,
            CancellationToken = request.CancellationToken,
            TrustedCallerId = request.TrustedCallerId
        };
        try
        {
            request.CancellationToken.ThrowIfCancellationRequested();
            // A null from OpenRows, or a gateway that does not stream, falls through to the paging
            // loop.
            var streamingGateway = _sourceGateway as IStreamingReadGateway;
            ReadResult? opened = streamingGateway?.OpenRows(sourceRequest);
            if (opened is not null)
            {
                if (!string.Equals(opened.Outcome, "success", StringComparison.Ordinal))
                    return SourceFailure(opened, exportRequest.SourceCapabilityId, exportRequest.SourceArgumentsKey);
                rowSession = opened.Payload as IRowReadSession;
                if (rowSession is null)
                    return ReadResult.InvalidRequest(ExportCapabilityId, "The streaming source did not return a row session.");
                sourceMetadata = rowSession.Metadata;
                totalAvailable = rowSession.TotalRows;
                // Example: TotalRows 250 and offset 100 give a limit of 150; an offset of 300
                // gives 0, so no rows are written.
                if (!exportRequest.MaxRowsSpecified)
                    limit = Math.Min(Math.Max(0L, rowSession.TotalRows - offset), MaxExportRows);
            }
            // Opened with overwrite and UTF-8 without a byte-order mark.
            using (var stream = new StreamWriter(temporaryPath, false, new UTF8Encoding(false)))
            {
                if (rowSession is not null)
                {
                    using var rows = rowSession.ReadRows(request.CancellationToken).GetEnumerator();
                    long skipped = 0;
                    // Skips offset rows by reading them; skipped counts only the rows actually
                    // consumed, which the early-end check below relies on.
                    for (; skipped < offset && rows.MoveNext(); skipped++)
                        request.CancellationToken.ThrowIfCancellationRequested();
                    while (rowCount < limit && rows.MoveNext())
                    {
                        request.CancellationToken.ThrowIfCancellationRequested();
                        stream.WriteLine(JsonSerializer.Serialize(rows.Current, JsonOptions));
                        rowCount++;
                    }
                    // Example: TotalRows 250, offset 100 and limit 100 write 100 rows; 200 < 250,
                    // so the export is truncated.
                    truncated = offset + rowCount < rowSession.TotalRows;
                    // The enumerator stopped before the limit and before the declared TotalRows,
                    // so the session delivered fewer rows than it claimed.
                    if (rowCount < limit && skipped + rowCount < rowSession.TotalRows)
                        throw new InvalidDataException("The saved-output stream ended before its declared row count.");
                }
                else while (rowCount < limit)
                {
                    // Paging path: each pass asks the source for the next window and stops at the
                    // limit, on an empty page, or when the source reports no more rows.
                    request.CancellationToken.ThrowIfCancellationRequested();
                    // Example: PageSize 1000, limit 2500 and 2000 rows already written give a last
                    // page of 500.
                    int pageLimit = (int)Math.Min(exportRequest.PageSize, limit - rowCount);
                    JsonElement pagedArguments = BuildPagedArguments(exportRequest.SourceArguments, offset, pageLimit);
                    ReadResult sourceResult = _sourceGateway.Read(new ReadRequest
                    {
                        CapabilityId = exportRequest.SourceCapabilityId,
                        HostKind = request.HostKind,
                        Arguments = pagedArguments,
                        CancellationToken = request.CancellationToken,
                        TrustedCallerId = request.TrustedCallerId
                    });

                    if (!string.Equals(sourceResult.Outcome, "success", StringComparison.Ordinal))
                        return SourceFailure(sourceResult, exportRequest.SourceCapabilityId, exportRequest.SourceArgumentsKey);

                    // A missing payload, or rows that are not dictionaries, rejects the export,
                    // and the rows written so far are deleted in finally.
                    if (sourceResult.Payload is null || !TryGetRows(sourceResult.Payload, out var pageRows))
                        return ReadResult.InvalidRequest(ExportCapabilityId, $"Source capability '{exportRequest.SourceCapabilityId}' did not return a row-style payload.");

                    // An int Returned property must match the row count, and a page may not exceed
                    // the requested size.
                    int returnedRows = GetIntProperty(sourceResult.Payload, "Returned") ?? pageRows.Count;
                    if (pageRows.Count > pageLimit || returnedRows != pageRows.Count)
                        return ReadResult.InvalidRequest(ExportCapabilityId, "Source pagination returned an inconsistent row count.");
                    // Metadata is taken from the first page only; TotalAvailable is refreshed on
                    // every page that reports it as an int.
                    sourceMetadata ??= GetSourceMetadata(sourceResult.Payload);
                    totalAvailable = GetIntProperty(sourceResult.Payload, "TotalAvailable") is int total ? total : totalAvailable;

                    foreach (IReadOnlyDictionary<string, object?> row in pageRows)
                    {
                        request.CancellationToken.ThrowIfCancellationRequested();
                        stream.WriteLine(JsonSerializer.Serialize(row, JsonOptions));
                    }
                    rowCount += pageRows.Count;
                    // Advancing offset by the rows received makes the next page start right after
                    // them.
                    offset += pageRows.Count;
                    // An explicit Truncated flag wins; otherwise more rows are assumed while
                    // offset is below TotalAvailable, for example 1000 < 2500.
                    truncated = GetBoolProperty(sourceResult.Payload, "Truncated")
                        ?? (totalAvailable.HasValue && offset < totalAvailable.Value);
                    // Without this check the loop would request the same offset again with nothing
                    // to show for it.
                    if (pageRows.Count == 0 && truncated)
                        throw new InvalidDataException("The source returned an empty page while declaring more rows.");
                    if (pageRows.Count == 0 || !truncated)
                        break;
                }
            }

            // Checked again so a cancellation during the last page does not produce metadata.
            request.CancellationToken.ThrowIfCancellationRequested();
            stopwatch.Stop();
            // Complete is defined as the inverse of Truncated, and MaxRows carries the effective
            // limit rather than the requested one.
            var result = new DataExportResult
            {
                Ready = true,
                ArtifactId = artifactId,
                Path = path,
                MetadataPath = metadataPath,
                ExportRoot = exportRoot,
                Format = JsonLinesFormat,
                RowCount = rowCount,
                SourceCapabilityId = exportRequest.SourceCapabilityId,
                SourceArguments = exportRequest.SourceArguments,
                SourceMetadata = sourceMetadata,
                TotalAvailable = totalAvailable,
                PageSize = exportRequest.PageSize,
                MaxRows = limit,
                Truncated = truncated,
                Complete = !truncated,
                CreatedAtUtc = DateTimeOffset.UtcNow,
                ElapsedMs = stopwatch.ElapsedMilliseconds
            };

            File.WriteAllText(
                temporaryMetadataPath,
                JsonSerializer.Serialize(result, JsonOptions),
                new UTF8Encoding(false));
            // Last cancellation point; after it only the two renames remain.
            request.CancellationToken.ThrowIfCancellationRequested();
            // The data file is renamed before the metadata file, and completed is set only after
            // both renames succeed.
            File.Move(temporaryPath, path);
            File.Move(temporaryMetadataPath, metadataPath);
            completed = true;

            return ReadResult.Success(
                result,
                CreateProvenance());
        }
        catch (InvalidDataException exception)
        {
            // Raised for a stream that ends early or an empty page that still declares more rows,
            // and reported as NotReady with its message.
            return ReadResult.NotReady(
                null,
                CreateProvenance(),
                $"Export could not be completed: {exception.Message}");
        }
        catch (IOException exception)
        {
            // Covers write and rename failures; File.Move throws IOException if the destination
            // already exists.
            return ReadResult.NotReady(
                null,
                CreateProvenance(),
                $"Export could not be completed: {exception.Message}");
        }
        finally
        {
            // Partial files are always deleted (after a success they have already been moved
            // away); the final files are deleted only when the export did not complete.
            rowSession?.Dispose();
            TryDeleteFile(temporaryPath);
            TryDeleteFile(temporaryMetadataPath);
            if (!completed)
            {
                TryDeleteFile(path);
                TryDeleteFile(metadataPath);
            }
        }
    }

    /// <summary>
    /// Returns either an invalid request that carries the first validation error found or a fully
    /// parsed request; DataExportArguments.Validate also reports which property names hold the
    /// source capability and its arguments.
    /// </summary>
    private static DataExportRequest ParseRequest(JsonElement arguments)
    {
        ArgumentValidationError? requirementError = DataExportArguments.Validate(
            arguments,
            out string sourceCapabilityProperty,
            out string sourceArgumentsProperty);
        if (requirementError is not null)
            return DataExportRequest.Invalid(requirementError);

        string? sourceCapabilityId = arguments
            .GetProperty(sourceCapabilityProperty)
            .GetString();

        // The trimmed capability id is compared case-insensitively, so " DATA.EXPORT " is also
        // rejected.
        if (string.Equals(
                sourceCapabilityId!.Trim(),
                ExportCapabilityId,
                StringComparison.OrdinalIgnoreCase))
        {
            return DataExportRequest.Invalid(
                DataExportArguments.Invalid(
                    $"arguments.{sourceCapabilityProperty}",
                    $"a source capability other than {ExportCapabilityId}",
                    sourceCapabilityId,
                    $"{ExportCapabilityId} cannot export {ExportCapabilityId} recursively."));
        }

        // A format that is not a string is ignored and defaults to jsonl; a string is compared
        // without trimming, so " jsonl" is rejected.
        string? explicitFormat = ReadString(arguments, "format");
        string format = explicitFormat ?? JsonLinesFormat;
        if (!string.Equals(format, JsonLinesFormat, StringComparison.OrdinalIgnoreCase))
        {
            return DataExportRequest.Invalid(
                DataExportArguments.Invalid(
                    "arguments.format",
                    "jsonl (case-insensitive, without trimming)",
                    JsonSerializer.Serialize(format),
                    $"{ExportCapabilityId} currently supports only jsonl format."));
        }

        // maxRows must be a JSON number that fits in an Int32 and lies in 1..MaxExportRows; for
        // example 0 or 1.5 is rejected.
        if (arguments.TryGetProperty("maxRows", out JsonElement maxRowsProperty))
        {
            if (maxRowsProperty.ValueKind != JsonValueKind.Number ||
                !maxRowsProperty.TryGetInt32(out int requestedMaxRows))
            {
                return DataExportRequest.Invalid(
                    ArgumentReader.WrongType(
                        "arguments.maxRows",
                        "32-bit integer",
                        maxRowsProperty));
            }

            if (requestedMaxRows < 1 || requestedMaxRows > MaxExportRows)
            {
                return DataExportRequest.Invalid(
                    DataExportArguments.Invalid(
                        "arguments.maxRows",
                        $"integer between 1 and {MaxExportRows}",
                        maxRowsProperty.GetRawText(),
                        $"maxRows must be an integer between 1 and {MaxExportRows}; split larger exports into time ranges."));
            }
        }

        // Cloned so the element stays valid after the caller's JSON document is disposed.
        var sourceArguments = arguments.GetProperty(sourceArgumentsProperty).Clone();
        // Offset comes from the source arguments' own "offset"; a negative or non-Int32 value
        // becomes 0.
        return new DataExportRequest
        {
            SourceCapabilityId = sourceCapabilityId.Trim(),
            SourceArguments = sourceArguments,
            SourceArgumentsKey = sourceArgumentsProperty,
            PageSize = Clamp(ReadInt(arguments, "pageSize") ?? DefaultPageSize, 1, MaxPageSize),
            MaxRows = Clamp(ReadInt(arguments, "maxRows") ?? DefaultMaxRows, 1, MaxExportRows),
            MaxRowsSpecified = arguments.TryGetProperty("maxRows", out _),
            Offset = Math.Max(ReadInt(sourceArguments, "offset") ?? 0, 0)
        };
    }

    /// <summary>
    /// Copies every property except offset and limit (matched case-insensitively) and appends fresh
    /// values. Example: {"offset":5,"x":1} with offset 1000 and limit 500 becomes
    /// {"x":1,"offset":1000,"limit":500}.
    /// </summary>
    private static JsonElement BuildPagedArguments(JsonElement sourceArguments, int offset, int limit)
    {
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            foreach (JsonProperty property in sourceArguments.EnumerateObject())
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

        using JsonDocument document = JsonDocument.Parse(stream.ToArray());
        // Cloned because the parsed document is disposed when the method returns.
        return document.RootElement.Clone();
    }

    /// <summary>
    /// Reads a public Rows property by reflection and copies it to a list. Typed rows are taken as
    /// they are; otherwise each element must be a read-only dictionary or a non-generic
    /// IDictionary, and any other element fails the whole page. A missing or null Rows also returns
    /// false.
    /// </summary>
    private static bool TryGetRows(object payload, out IReadOnlyList<IReadOnlyDictionary<string, object?>> rows)
    {
        rows = Array.Empty<IReadOnlyDictionary<string, object?>>();
        PropertyInfo? rowsProperty = payload.GetType().GetProperty("Rows");
        object? value = rowsProperty?.GetValue(payload);
        if (value is IEnumerable<IReadOnlyDictionary<string, object?>> typedRows)
        {
            rows = typedRows.ToList();
            return true;
        }

        if (value is not IEnumerable enumerableValue)
            return false;

        var materializedRows = new List<IReadOnlyDictionary<string, object?>>();
        foreach (object? rawRow in enumerableValue)
        {
            if (rawRow is IReadOnlyDictionary<string, object?> row)
            {
                materializedRows.Add(row);
                continue;
            }

            if (rawRow is IDictionary dictionary)
            {
                materializedRows.Add(DictionaryToRow(dictionary));
                continue;
            }

            return false;
        }

        rows = materializedRows;
        return true;
    }

    /// <summary>
    /// Keeps only string keys, in a case-insensitive dictionary, so a later key that differs only
    /// in case overwrites an earlier one.
    /// </summary>
    private static IReadOnlyDictionary<string, object?> DictionaryToRow(IDictionary dictionary)
    {
        var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in dictionary)
        {
            if (entry.Key is string key)
            {
                row[key] = entry.Value;
            }
        }
        return row;
    }

    /// <summary>
    /// notReady passes the source payload and message through, with provenance that names the
    /// source. notSupported becomes an InvalidRequest. Any other outcome has its validation error
    /// rebased under the export's source-arguments property.
    /// </summary>
    private static ReadResult SourceFailure(
        ReadResult sourceResult,
        string sourceCapabilityId,
        string sourceArgumentsKey)
    {
        if (string.Equals(sourceResult.Outcome, "notReady", StringComparison.Ordinal))
        {
            return ReadResult.NotReady(
                sourceResult.Payload,
                CreateProvenance(sourceCapabilityId),
                sourceResult.Message);
        }

        if (string.Equals(sourceResult.Outcome, "notSupported", StringComparison.Ordinal))
        {
            return ReadResult.InvalidRequest(
                ExportCapabilityId,
                $"Source capability '{sourceCapabilityId}' is not supported.");
        }

        string detail = sourceResult.Message
            ?? $"Source capability '{sourceCapabilityId}' could not be exported.";
        ArgumentValidationError? validation = sourceResult.Validation;
        if (validation is not null)
        {
            string outerPrefix = $"arguments.{sourceArgumentsKey}";
            // Example with key sourceArguments: "arguments.start" becomes
            // "arguments.sourceArguments.start", "arguments[0]" becomes
            // "arguments.sourceArguments[0]", and "arguments" becomes "arguments.sourceArguments";
            // other paths are unchanged.
            string path = validation.Path == "arguments"
                ? outerPrefix
                : validation.Path.StartsWith("arguments.", StringComparison.Ordinal)
                  || validation.Path.StartsWith("arguments[", StringComparison.Ordinal)
                    ? outerPrefix + validation.Path["arguments".Length..]
                    : validation.Path;
            // The Hint text gets the same prefix rewrite, so its references match the rebased
            // path.
            return ReadResult.InvalidRequest(
                ExportCapabilityId,
                $"{path}: {detail}",
                new ArgumentValidationError
                {
                    Code = validation.Code,
                    Path = path,
                    Expected = validation.Expected,
                    Actual = validation.Actual,
                    Hint = validation.Hint?.Replace("arguments.", $"{outerPrefix}.", StringComparison.Ordinal)
                        .Replace("arguments[", $"{outerPrefix}[", StringComparison.Ordinal),
                    Message = validation.Message
                });
        }

        // Used when the source gave no validation detail; the message falls back to a generic text
        // naming the source capability.
        return ReadResult.InvalidRequest(ExportCapabilityId, detail);
    }

    private static string? ReadString(JsonElement value, string propertyName)
    {
        return value.TryGetProperty(propertyName, out JsonElement property)
            && property.ValueKind == JsonValueKind.String
            ? property.GetString()
            : null;
    }

    /// <summary>
    /// Null unless the property is a JSON number that fits in an Int32, so 1.5 or 3000000000 yields
    /// null.
    /// </summary>
    private static int? ReadInt(JsonElement value, string propertyName)
    {
        return value.TryGetProperty(propertyName, out JsonElement property)
            && property.ValueKind == JsonValueKind.Number
            && property.TryGetInt32(out int output)
                ? output
                : null;
    }

    /// <summary>
    /// Yields a value only when the runtime value is a boxed int; a long or nullable property
    /// holding null gives null.
    /// </summary>
    private static int? GetIntProperty(object payload, string propertyName)
    {
        return payload.GetType().GetProperty(propertyName)?.GetValue(payload) is int value
            ? value
            : null;
    }

    private static bool? GetBoolProperty(object payload, string propertyName)
    {
        return payload.GetType().GetProperty(propertyName)?.GetValue(payload) is bool value
            ? value
            : null;
    }

    /// <summary>
    /// Collects whichever of these payload properties exist, under camelCase keys; a property that
    /// exists but holds null is still added.
    /// </summary>
    private static object? GetSourceMetadata(object payload)
    {
        string[] metadataNames = new[]
        {
            "Fields",
            "ScenarioName",
            "TimeStep",
            "AssetDomain",
            "AssetType",
            "DatasetType",
            "DatasetId",
            "Table",
            "Warnings",
            "Provenance",
            "SourceMetadata"
        };

        var metadata = new Dictionary<string, object?>();
        foreach (string name in metadataNames)
        {
            PropertyInfo? property = payload.GetType().GetProperty(name);
            if (property is not null)
                metadata[JsonNamingPolicy.CamelCase.ConvertName(name)] = property.GetValue(payload);
        }

        return metadata;
    }

    /// <summary>
    /// Example: Clamp(9000, 1, 5000) returns 5000 and Clamp(0, 1, 5000) returns 1.
    /// </summary>
    private static int Clamp(int value, int min, int max)
    {
        return Math.Min(Math.Max(value, min), max);
    }

    /// <summary>
    /// The trailing separator stops a sibling such as "mcpExport2" from passing as a prefix match;
    /// the comparison ignores case.
    /// </summary>
    private static bool IsUnderDirectory(string path, string directory)
    {
        string directoryPath = Path.GetFullPath(directory).TrimEnd(
            Path.DirectorySeparatorChar,
            Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(directoryPath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Deletes the file only if it exists and swallows any exception.
    /// </summary>
    private static void TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // Export artifact cleanup must not hide the original failure.
        }
    }

    /// <summary>
    /// Prefers the project location and falls back to GetProjectFolder(false) when the location is
    /// null or whitespace.
    /// </summary>
    private static string? ResolveCurrentProjectFolder()
    {
        ProjectService projectService = ProjectService.GetInstance();
        string? projectLocation = projectService?.GetProjectLocation();
        return string.IsNullOrWhiteSpace(projectLocation)
            ? projectService?.GetProjectFolder(false)
            : projectLocation;
    }

    /// <summary>
    /// With no source id, Source is "ReadGateway"; otherwise it is "ReadGateway:" followed by the
    /// id.
    /// </summary>
    private static ReadProvenance CreateProvenance(string sourceCapabilityId = "")
    {
        return new ReadProvenance
        {
            CapabilityId = ExportCapabilityId,
            Source = string.IsNullOrWhiteSpace(sourceCapabilityId) ? "ReadGateway" : $"ReadGateway:{sourceCapabilityId}",
            Handler = nameof(DataExportReadHandler)
        };
    }

    /// <summary>
    /// Either invalid, carrying only Validation (which only Invalid can set), or valid with every
    /// parsed field filled in.
    /// </summary>
    private sealed class DataExportRequest
    {
        public bool IsValid => Validation is null;

        public ArgumentValidationError? Validation { get; private init; }

        public string SourceCapabilityId { get; init; } = string.Empty;

        public JsonElement SourceArguments { get; init; }

        /// <summary>
        /// Name of the argument property that held the source arguments, used to rebase the
        /// source's validation paths.
        /// </summary>
        public string SourceArgumentsKey { get; init; } = "sourceArguments";

        public int PageSize { get; init; }

        public int MaxRows { get; init; }

        /// <summary>
        /// Lets the streaming path tell an explicit maxRows apart from the default.
        /// </summary>
        public bool MaxRowsSpecified { get; init; }

        public int Offset { get; init; }

        public static DataExportRequest Invalid(ArgumentValidationError validation) => new()
        {
            Validation = validation
        };
    }
}
