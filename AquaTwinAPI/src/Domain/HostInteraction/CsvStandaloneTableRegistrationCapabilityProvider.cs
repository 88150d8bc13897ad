/*
 * Exposes a mutating ArcGIS action that registers local CSV files as standalone tables in the
 * active map, and the parsing that guards it. The provider publishes a capability record that
 * requires approval. The handler runs the preview-then-run flow against an injected runner.
 * Preview parses the arguments and returns the runner's preview payload. Run first requires
 * execution authorization that carries that preview, then parses the arguments again and passes
 * both to the runner. The request parser normalizes each path and name, checks them against the
 * file system, rejects duplicates and enforces a count of 1 to 20. The parse-result type carries
 * either the request or an indexed validation error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.HostInteraction
{
    public sealed class CsvStandaloneTableRegistrationCapabilityProvider :
        ICapabilityProvider,
        ICapabilityDefinitionProvider
    {
        /// <summary>
        /// Null under the parameterless constructor. GetCapabilities then reports the capability as
        /// unavailable, not available as the feature-layer read provider does.
        /// </summary>
        private readonly Func<CapabilityAvailability> _availabilityResolver;

        public CsvStandaloneTableRegistrationCapabilityProvider()
        {
        }

        public CsvStandaloneTableRegistrationCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
        {
            _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
        }

        /// <summary>
        /// Runtime availability comes from the resolver when there is one. A missing resolver, or a
        /// null result, reports Unavailable with the same message the handler's Blocked result
        /// uses.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilities() =>
            CreateCapabilities(_availabilityResolver?.Invoke()
                ?? CapabilityAvailability.Unavailable("CSV standalone-table registration requires an ArcGIS host action runner."));

        /// <summary>
        /// Definitions always report Available, so the static catalogue lists the capability even
        /// without a host.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() =>
            CreateCapabilities(CapabilityAvailability.Available());

        private static IReadOnlyList<CapabilityInfo> CreateCapabilities(
            CapabilityAvailability availability)
        {
            return new[]
            {
                new CapabilityInfo
                {
                    SchemaVersion = "2026-10-13",
                    CapabilityId = "host.table.csv.register",
                    ArgumentSchema = CsvStandaloneTableRegistrationRequest.CreateSchema(),
                    DisplayName = "Register CSV Standalone Tables",
                    Description =
                        "Registers one or more local CSV files as named standalone tables in the active ArcGIS map " +
                        "without opening an ArcGIS dialog.",
                    Lane = CapabilityLane.Action,
                    Domain = { "host", "arcgis", "table", "csv" },
                    ObjectType = "standaloneTable",
                    HostMode = { "arcgis" },
                    Risk = CapabilityRisk.MutatingAction,
                    RequiresApproval = true,
                    Availability = availability,
                    Examples =
                    {
                        new CapabilityExample
                        {
                            Label = "Register a paired CCTV CSV export",
                            ArgumentsJson =
                                "{\"tables\":[" +
                                "{\"path\":\"C:\\\\Temp\\\\Inspection.csv\",\"name\":\"Inspection_Source\"}," +
                                "{\"path\":\"C:\\\\Temp\\\\Inspection_Conditions.csv\",\"name\":\"Inspection_Source_Conditions\"}" +
                                "]}"
                        },
                        new CapabilityExample
                        {
                            Label = "Reuse the exact same tables if already registered",
                            ArgumentsJson =
                                "{\"tables\":[{\"path\":\"C:\\\\Temp\\\\Inspection.csv\",\"name\":\"Inspection_Source\"}]," +
                                "\"existingTablePolicy\":\"reuse\"}"
                        }
                    }
                }
            };
        }
    }

    public sealed class CsvStandaloneTableRegistrationActionHandler : IActionHandler
    {
        public const string CapabilityId = "host.table.csv.register";
        /// <summary>
        /// Null under the parameterless constructor. Preview and Run then return Blocked without
        /// parsing the arguments.
        /// </summary>
        private readonly ICsvStandaloneTableRegistrationRunner _runner;

        public CsvStandaloneTableRegistrationActionHandler()
        {
        }

        public CsvStandaloneTableRegistrationActionHandler(ICsvStandaloneTableRegistrationRunner runner)
        {
            _runner = runner ?? throw new ArgumentNullException(nameof(runner));
        }

        /// <summary>
        /// Ordinal, case-sensitive match. "HOST.TABLE.CSV.REGISTER" is not handled.
        /// </summary>
        public bool CanHandle(string capabilityId) =>
            string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);

        /// <summary>
        /// Order of checks: capability id, then whether a runner exists, then argument parsing. The
        /// runner sees only a request that has passed parsing.
        /// </summary>
        public ActionResult Preview(ActionPreviewRequest request)
        {
            if (!CanHandle(request.CapabilityId))
            {
                return ActionResult.NotSupported(request.CapabilityId);
            }

            if (_runner is null)
            {
                return Blocked();
            }

            var parsed = CsvStandaloneTableRegistrationRequest.Parse(
                request.Arguments,
                request.CancellationToken);
            if (!parsed.IsValid)
            {
                return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage, parsed.Validation);
            }

            var result = _runner.Preview(parsed.Request);
            // Any runner outcome other than the exact string "success" is passed through to the
            // caller unchanged.
            if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
            {
                return result;
            }

            // A successful outcome still has to carry a CsvStandaloneTableRegistrationPreview. Any
            // other payload type is reported as NotReady, because Run's authorization guard
            // expects this type.
            if (result.Payload is not CsvStandaloneTableRegistrationPreview preview)
            {
                return ActionResult.NotReady(
                    CapabilityId,
                    "CSV standalone-table preview did not resolve an executable target.",
                    null);
            }

            return ActionResult.Success(
                CapabilityId,
                nameof(CsvStandaloneTableRegistrationActionHandler),
                preview,
                "CSV standalone tables are ready to register. Use the returned short-lived confirmationToken with run_action.");
        }

        /// <summary>
        /// The confirm step is not served by this handler. It always answers with the same NotReady
        /// result as a missing runner.
        /// </summary>
        public ActionResult Confirm(ActionConfirmation request) => Blocked();

        public ActionResult Run(ActionRunRequest request)
        {
            if (!CanHandle(request.CapabilityId))
            {
                return ActionResult.NotSupported(request.CapabilityId);
            }

            // Authorization is checked before the runner exists check and before parsing. It
            // yields the preview and authorization objects that are passed to the runner. A
            // non-null result here is a rejection and is returned as it is.
            var authorization = ActionExecutionAuthorizationGuard.Require<CsvStandaloneTableRegistrationPreview>(
                request,
                CapabilityId,
                out var preview,
                out var executionAuthorization);
            if (authorization is not null)
            {
                return authorization;
            }

            if (_runner is null)
            {
                return Blocked();
            }

            // Arguments are parsed again at run time instead of reusing the preview's parse, so
            // path resolution, extension and file-existence checks run a second time before
            // registration.
            var parsed = CsvStandaloneTableRegistrationRequest.Parse(
                request.Arguments,
                request.CancellationToken);
            if (!parsed.IsValid)
            {
                return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage, parsed.Validation);
            }

            // Last cancellation check before control passes to the runner. The parsed request also
            // carries the token for later checks.
            request.CancellationToken.ThrowIfCancellationRequested();
            return _runner.Run(parsed.Request, preview, executionAuthorization);
        }

        /// <summary>
        /// Shared NotReady result. Its payload states that nothing was created or updated.
        /// </summary>
        private static ActionResult Blocked() =>
            ActionResult.NotReady(
                CapabilityId,
                "CSV standalone-table registration requires an ArcGIS host action runner.",
                new
                {
                    resourceCreated = false,
                    resourceUpdated = false
                });
    }

    public sealed class CsvStandaloneTableRegistrationRequest
    {
        /// <summary>
        /// Top-level property names permitted by the object check. TableFields plays the same part
        /// for each entry of the tables array.
        /// </summary>
        private static readonly string[] Fields =
        {
            "tables",
            "existingTablePolicy"
        };

        private static readonly string[] TableFields =
        {
            "path",
            "name"
        };

        /// <summary>
        /// Kept out of JSON serialization. It only carries the caller's token through to the
        /// runner.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public System.Threading.CancellationToken CancellationToken { get; init; }

        /// <summary>
        /// Validates in this order: envelope shape, tables present and an array, policy, then each
        /// item in order, then the count. Each failure returns at once with an error that names its
        /// field path, for example arguments.tables[2].path.
        /// </summary>
        internal static CsvStandaloneTableRegistrationRequestParseResult Parse(
            JsonElement arguments,
            System.Threading.CancellationToken cancellationToken = default)
        {
            var invalid = AquaTwinAPI.ApiSurface.Arguments.ArgumentReader.Object(
                arguments,
                "arguments",
                Fields);
            if (invalid is not null) return CsvStandaloneTableRegistrationRequestParseResult.Invalid(invalid.Message, invalid);
            // A missing tables property gets its own "missing" diagnostic. A present but non-array
            // value is reported as a wrong type instead.
            if (!arguments.TryGetProperty("tables", out var tables))
                return CsvStandaloneTableRegistrationRequestParseResult.Invalid(
                    "tables is required and must be an array.",
                    "arguments.tables",
                    "array of CSV table definitions",
                    "missing",
                    "missing");
            if (tables.ValueKind != JsonValueKind.Array)
            {
                invalid = AquaTwinAPI.ApiSurface.Arguments.ArgumentReader.WrongType(
                    "arguments.tables",
                    "array of CSV table definitions",
                    tables,
                    null);
                return CsvStandaloneTableRegistrationRequestParseResult.Invalid(invalid.Message, invalid);
            }

            invalid = AquaTwinAPI.ApiSurface.Arguments.ArgumentReader.String(
                arguments,
                "existingTablePolicy",
                "arguments",
                false,
                null);
            if (invalid is not null) return CsvStandaloneTableRegistrationRequestParseResult.Invalid(invalid.Message, invalid);
            // The string check runs first, so ReadString only sees a string or nothing. Missing or
            // null gives "fail". Trimming and invariant lowercasing mean " Reuse " is accepted as
            // "reuse", while a blank string trims to "" and is rejected.
            var policy = ReadString(arguments, "existingTablePolicy") ?? "fail";
            policy = policy.Trim().ToLowerInvariant();
            if (policy is not ("fail" or "reuse"))
                return CsvStandaloneTableRegistrationRequestParseResult.Invalid(
                    "existingTablePolicy must be fail or reuse.",
                    "arguments.existingTablePolicy",
                    "fail or reuse after trimming (case-insensitive)",
                    JsonSerializer.Serialize(policy),
                    "invalidValue");

            var parsed = new List<CsvStandaloneTableRequestItem>();
            // Both sets compare ignoring case. Paths are added after full-path normalization, so
            // C:\Temp\a.csv and c:\TEMP\A.CSV count as duplicates.
            var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var index = 0;
            foreach (var item in tables.EnumerateArray())
            {
                // Checked once per item, because each item touches the file system.
                cancellationToken.ThrowIfCancellationRequested();
                var fieldPath = $"arguments.tables[{index}]";
                invalid = AquaTwinAPI.ApiSurface.Arguments.ArgumentReader.Object(item, fieldPath, TableFields)
                          ?? AquaTwinAPI.ApiSurface.Arguments.ArgumentReader.String(item, "path", fieldPath, true, null);
                if (invalid is not null) return CsvStandaloneTableRegistrationRequestParseResult.Invalid(invalid.Message, invalid);
                // Relies on the required-string check just above, so the path property is a
                // non-null string here.
                var rawPath = item.GetProperty("path").GetString().Trim();
                string fullPath;
                try
                {
                    // Only the path-format exceptions named in the filter become a validation
                    // error. Any other exception propagates to the caller.
                    fullPath = System.IO.Path.GetFullPath(rawPath);
                }
                catch (Exception exception) when (
                    exception is System.ArgumentException or System.NotSupportedException or System.IO.PathTooLongException)
                {
                    return CsvStandaloneTableRegistrationRequestParseResult.Invalid(
                        $"tables[{index}].path is invalid. {exception.Message}",
                        fieldPath + ".path",
                        "a valid local path",
                        JsonSerializer.Serialize(rawPath),
                        "invalidValue");
                }

                // Tested on the trimmed raw input, not on fullPath. GetFullPath resolves a
                // relative path against the current directory, so fullPath would always look
                // rooted and "Inspection.csv" would slip through.
                if (!System.IO.Path.IsPathRooted(rawPath))
                    return CsvStandaloneTableRegistrationRequestParseResult.Invalid(
                        $"tables[{index}].path must be an absolute local path.",
                        fieldPath + ".path",
                        "a rooted local path",
                        JsonSerializer.Serialize(rawPath),
                        "invalidValue");
                // The extension is compared ignoring case on the resolved path, so ".CSV" passes.
                if (!string.Equals(System.IO.Path.GetExtension(fullPath), ".csv", StringComparison.OrdinalIgnoreCase))
                    return CsvStandaloneTableRegistrationRequestParseResult.Invalid(
                        $"tables[{index}].path must identify a .csv file.",
                        fieldPath + ".path",
                        "a .csv file path",
                        JsonSerializer.Serialize(rawPath),
                        "invalidValue");
                // The file must exist when parsing happens. The error reports the resolved path,
                // not the raw input.
                if (!System.IO.File.Exists(fullPath))
                    return CsvStandaloneTableRegistrationRequestParseResult.Invalid(
                        "CSV file does not exist: " + fullPath,
                        fieldPath + ".path",
                        "an existing CSV file",
                        JsonSerializer.Serialize(fullPath),
                        "invalidValue");

                invalid = AquaTwinAPI.ApiSurface.Arguments.ArgumentReader.String(item, "name", fieldPath, false, null);
                if (invalid is not null) return CsvStandaloneTableRegistrationRequestParseResult.Invalid(invalid.Message, invalid);
                // An omitted, null or blank name falls back to the file name without its
                // extension. For example, C:\Temp\Inspection.csv with no name becomes the table
                // "Inspection".
                var rawName = ReadString(item, "name")?.Trim();
                var tableName = string.IsNullOrWhiteSpace(rawName)
                    ? System.IO.Path.GetFileNameWithoutExtension(fullPath)
                    : rawName;
                // The limit applies to the resolved name in UTF-16 code units. A 129-character
                // name, or any name that contains a control character such as a tab, is rejected.
                if (tableName.Length > 128 || tableName.Any(char.IsControl))
                    return CsvStandaloneTableRegistrationRequestParseResult.Invalid(
                        $"tables[{index}].name must contain 1 to 128 printable characters.",
                        fieldPath + ".name",
                        "resolved name at most 128 UTF-16 code units without control characters",
                        JsonSerializer.Serialize(tableName),
                        "invalidValue");
                // The duplicate-path check comes before the duplicate-name check, so an item that
                // repeats both reports the path.
                if (!paths.Add(fullPath))
                    return CsvStandaloneTableRegistrationRequestParseResult.Invalid(
                        "CSV path is duplicated in tables: " + fullPath,
                        fieldPath + ".path",
                        "distinct normalized CSV paths (case-insensitive)",
                        JsonSerializer.Serialize(fullPath),
                        "duplicateValue");
                if (!names.Add(tableName))
                    return CsvStandaloneTableRegistrationRequestParseResult.Invalid(
                        "Standalone-table name is duplicated in tables: " + tableName,
                        fieldPath + ".name",
                        "distinct resolved table names (case-insensitive)",
                        JsonSerializer.Serialize(tableName),
                        "duplicateValue");
                parsed.Add(new CsvStandaloneTableRequestItem(fullPath, tableName));
                index++;
            }

            // The count is checked only after every item has parsed. An empty array reports actual
            // "0", and a 21-item list has already been checked file by file before it is rejected
            // here.
            if (parsed.Count is < 1 or > 20)
                return CsvStandaloneTableRegistrationRequestParseResult.Invalid(
                    "tables must contain between 1 and 20 CSV table definitions.",
                    "arguments.tables",
                    "1 to 20 CSV table definitions",
                    parsed.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    "invalidValue");
            // Tables keeps input order and is wrapped as read-only. The token travels with the
            // request so the runner can observe cancellation.
            return CsvStandaloneTableRegistrationRequestParseResult.Valid(new CsvStandaloneTableRegistrationRequest
            {
                Tables = parsed.AsReadOnly(),
                ExistingTablePolicy = policy,
                CancellationToken = cancellationToken
            });
        }

        internal static JsonElement CreateSchema() =>
            JsonSerializer.SerializeToElement(new
            {
                type = "object",
                additionalProperties = false,
                required = new[] { "tables" },
                properties = new
                {
                    tables = new
                    {
                        type = "array",
                        minItems = 1,
                        maxItems = 20,
                        items = new
                        {
                            type = "object",
                            additionalProperties = false,
                            required = new[] { "path" },
                            properties = new
                            {
                                path = new
                                {
                                    type = "string",
                                    pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]",
                                    description = "Local CSV path, trimmed by the existing owner before GetFullPath, Path.IsPathRooted, .csv extension and file-existence checks. Static metadata does not predict file availability or tighten accepted Windows rooted forms."
                                },
                                name = new
                                {
                                    type = new[] { "string", "null" },
                                    description = "Optional table name. Existing Trim applies; omission/null/blank defaults to filename without extension. After file/path resolution the owner checks resolved name length (at most 128 UTF-16 code units) and control characters; raw input length and filename-derived emptiness are not new restrictions."
                                }
                            }
                        },
                        description = "Input order is retained. Existing count check follows file/item parsing; normalized paths and resolved names must be distinct ignoring case. Native file and map/table policies remain with their existing owners."
                    },
                    existingTablePolicy = new
                    {
                        type = new[] { "string", "null" },
                        @default = "fail",
                        pattern = @"^[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]*(?:[fF][aA][iI][lL]|[rR][eE][uU][sS][eE])[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]*(?![\s\S])",
                        description = "Omission/null defaults fail. Existing Trim and invariant lowercase accept fail/reuse; blank strings are invalid. No table existence/reuse policy is duplicated by this metadata."
                    }
                },
                description = "CSV registration envelope, ordinal case-sensitive. Runtime owned duplicate keys and file/name/resource checks carry indexed diagnostics. Runner readiness, authorization, per-table cancellation and file-bound confirmation fingerprints retain their existing order."
            });

        /// <summary>
        /// Returns null both when the property is missing and when it is not a string, so callers
        /// must run the typed ArgumentReader check first to tell these cases apart.
        /// </summary>
        private static string ReadString(JsonElement element, string propertyName)
        {
            if (!element.TryGetProperty(propertyName, out var property))
            {
                return null;
            }

            return property.ValueKind == JsonValueKind.String ? property.GetString() : null;
        }

        /// <summary>
        /// The defaults match an empty request, which is what a failed parse carries.
        /// </summary>
        public IReadOnlyList<CsvStandaloneTableRequestItem> Tables { get; init; } = Array.Empty<CsvStandaloneTableRequestItem>();
        public string ExistingTablePolicy { get; init; } = "fail";
    }

    public sealed record CsvStandaloneTableRequestItem(string Path, string Name);
    /// <summary>
    /// Either IsValid is true with a real Request, or it is false with ErrorMessage and, usually, a
    /// structured Validation.
    /// </summary>
    internal sealed class CsvStandaloneTableRegistrationRequestParseResult
    {
        private CsvStandaloneTableRegistrationRequestParseResult(
            bool isValid,
            CsvStandaloneTableRegistrationRequest request,
            string errorMessage,
            AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError validation = null)
        {
            IsValid = isValid;
            Request = request;
            ErrorMessage = errorMessage;
            Validation = validation;
        }

        public bool IsValid { get; }
        public CsvStandaloneTableRegistrationRequest Request { get; }
        public string ErrorMessage { get; }
        public AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError Validation { get; }

        public static CsvStandaloneTableRegistrationRequestParseResult Valid(
            CsvStandaloneTableRegistrationRequest request) =>
            new(true, request, string.Empty);

        /// <summary>
        /// A failed parse still carries an empty request rather than null, so reading Request never
        /// yields null.
        /// </summary>
        public static CsvStandaloneTableRegistrationRequestParseResult Invalid(
            string errorMessage,
            AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError validation = null) =>
            new(false, new CsvStandaloneTableRegistrationRequest(), errorMessage, validation);
        /// <summary>
        /// Builds the structured error from parts. The human message is reused as the error's
        /// Message, so the two stay identical.
        /// </summary>
        public static CsvStandaloneTableRegistrationRequestParseResult Invalid(
            string message,
            string path,
            string expected,
            string actual,
            string code = "invalidValue") =>
            Invalid(message, new AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError
            {
                Code = code,
                Path = path,
                Expected = expected,
                Actual = actual,
                Message = message
            });
    }
}
