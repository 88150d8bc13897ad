/*
 * Reads dashboard data for the embedded viewer through two gateways and turns the returned JSON
 * into typed values. Secondary inspection rows are requested with fixed sewer-main settings,
 * passed through BuildDashboardReadArguments, sent to _readGateway, and their "rows" array is
 * cloned out. AquaView capabilities go to _viewerGateway through ReadApiResult, and
 * ReadRequiredApiPayload turns a failed or mistyped result into an exception. The row helpers read
 * strings, numbers, booleans, arrays and number maps, accepting differently cased field names and
 * values stored as strings. Total-length aggregate requests get their generic "length" field
 * remapped, extra diagnostic logging, and a fallback result built from a cached or freshly read
 * network summary.
 */
#nullable enable
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.Application;
using CyneTra.AquaView.Contracts.HostViewer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    public partial class frmDashboardViewer : Form
    {
        /// <summary>
        /// Reads every row of one secondary inspection table, keeping only the named fields. It
        /// returns an empty list when the payload has no "rows" array, and throws when the outcome
        /// is not exactly "success".
        /// </summary>
        private List<JsonElement> ReadDashboardSecondaryRows(
            string table,
            string[] fields,
            Dictionary<string, object?>? extraArguments = null)
        {
            // A limit of 0 is sent with every request from this method.
            var arguments = new JsonObject
            {
                ["assetDomain"] = "sewer",
                ["assetType"] = "Sewer Gravity Mains",
                ["datasetType"] = "inspection",
                ["table"] = table,
                ["viewMode"] = "raw",
                ["fields"] = new JsonArray(fields.Select(field => JsonValue.Create(field)).ToArray()),
                ["limit"] = 0
            };

            if (extraArguments != null)
            {
                // Extra arguments are applied after the fixed settings, so a key such as "table"
                // or "assetType" overrides the default value.
                foreach (var item in extraArguments)
                {
                    // Only bool, int, double and string keep their JSON type. Anything else is
                    // stored as its ToString text, so a long of 5 becomes the string "5", and a
                    // null value becomes a JSON null.
                    arguments[item.Key] = item.Value switch
                    {
                        bool booleanValue => booleanValue,
                        int intValue => intValue,
                        double doubleValue => doubleValue,
                        string stringValue => stringValue,
                        _ => item.Value?.ToString()
                    };
                }
            }

            // The JsonObject is round-tripped into a JsonElement because
            // BuildDashboardReadArguments takes an element.
            using var document = JsonDocument.Parse(arguments.ToJsonString());
            var apiArguments = BuildDashboardReadArguments("asset.secondaryRows.read", document.RootElement);
            var result = _readGateway.Read(new ReadRequest
            {
                CapabilityId = "asset.secondaryRows.read",
                HostKind = "arcgis",
                Arguments = apiArguments
            });
            if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
            {
                throw new InvalidOperationException(result.Message ?? $"Could not read dashboard table '{table}'.");
            }

            // The payload object is serialized with JsonOptions and parsed again so that its rows
            // can be walked as JSON whatever its runtime type.
            using var payloadDocument = JsonDocument.Parse(JsonSerializer.Serialize(result.Payload, JsonOptions));
            // Each row is cloned because payloadDocument is disposed when the method returns, and
            // elements that are not cloned would become unusable.
            return payloadDocument.RootElement.TryGetProperty("rows", out var rowsElement) && rowsElement.ValueKind == JsonValueKind.Array
                ? rowsElement.EnumerateArray().Select(row => row.Clone()).ToList()
                : new List<JsonElement>();
        }

        /// <summary>
        /// Maps each row with transform and keeps the rows that include accepts. Progress is
        /// reported in the range from startPercent to endPercent, and only when the whole-number
        /// percent changes. Empty input returns an empty array and reports nothing.
        /// </summary>
        private static T[] TransformDashboardRows<T>(
            IReadOnlyList<JsonElement> rows,
            Func<JsonElement, T> transform,
            Func<T, bool> include,
            IProgress<DashboardExportProgressUpdate>? progress,
            string stage,
            int startPercent,
            int endPercent)
        {
            var result = new List<T>(rows.Count);
            var lastPercent = -1;
            for (var index = 0; index < rows.Count; index++)
            {
                // transform runs on every row, including rows that include then rejects, and every
                // row counts toward progress.
                var transformed = transform(rows[index]);
                if (include(transformed))
                {
                    result.Add(transformed);
                }

                if (progress != null)
                {
                    // Example: with startPercent 10, endPercent 50 and 4 rows, the four rows
                    // report 20, 30, 40 and 50. Math.Round uses banker's rounding, so a midpoint
                    // such as 2.5 rounds to 2.
                    var percent = startPercent + (int)Math.Round((index + 1) / (double)Math.Max(1, rows.Count) * (endPercent - startPercent));
                    // With many rows, several rows share a percent, so at most one update is sent
                    // for each distinct value.
                    if (percent != lastPercent)
                    {
                        lastPercent = percent;
                        progress.Report(new DashboardExportProgressUpdate($"{stage}: {index + 1:N0} / {rows.Count:N0}", percent));
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the first string value among the candidate fields, trimmed, or an empty string
        /// when none is found. An exact-case match is tried first, in the order of fields; a field
        /// that holds a non-string value is passed over.
        /// </summary>
        private static string ReadFirstString(JsonElement row, params string[] fields)
        {
            foreach (var field in fields)
            {
                if (row.TryGetProperty(field, out var value) && value.ValueKind == JsonValueKind.String)
                {
                    return value.GetString()?.Trim() ?? string.Empty;
                }
            }

            // In the case-insensitive pass, only the first property in object order whose name
            // matches is checked. When nothing matches, the default JsonProperty has an Undefined
            // value, which leads to an empty string.
            var property = row.ValueKind == JsonValueKind.Object
                ? row.EnumerateObject().FirstOrDefault(property => fields.Any(field => string.Equals(field, property.Name, StringComparison.OrdinalIgnoreCase)))
                : default;
            return property.Value.ValueKind == JsonValueKind.String
                ? property.Value.GetString()?.Trim() ?? string.Empty
                : string.Empty;
        }

        /// <summary>
        /// Returns the first finite number among the fields, or null. It tries exact-case names in
        /// field order first, then every property whose name matches ignoring case, in object
        /// order, until one parses. A string such as "12.5" counts as a number.
        /// </summary>
        private static double? ReadFirstNumber(JsonElement row, params string[] fields)
        {
            foreach (var field in fields)
            {
                if (row.TryGetProperty(field, out var value) && TryReadDoubleValue(value, out var number))
                {
                    return number;
                }
            }

            if (row.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            foreach (var property in row.EnumerateObject())
            {
                if (fields.Any(field => string.Equals(field, property.Name, StringComparison.OrdinalIgnoreCase)) &&
                    TryReadDoubleValue(property.Value, out var number))
                {
                    return number;
                }
            }

            return null;
        }

        /// <summary>
        /// Same two-pass lookup as ReadFirstNumber, with the wider boolean rules of
        /// TryReadBooleanValue, so 1, "0" or "True" all give a result.
        /// </summary>
        private static bool? ReadFirstBoolean(JsonElement row, params string[] fields)
        {
            foreach (var field in fields)
            {
                if (row.TryGetProperty(field, out var value) && TryReadBooleanValue(value, out var boolean))
                {
                    return boolean;
                }
            }

            if (row.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            foreach (var property in row.EnumerateObject())
            {
                if (fields.Any(field => string.Equals(field, property.Name, StringComparison.OrdinalIgnoreCase)) &&
                    TryReadBooleanValue(property.Value, out var boolean))
                {
                    return boolean;
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts a JSON number, or a string parsed with the invariant culture that may use
        /// thousands separators, an exponent and surrounding spaces. Non-finite results are
        /// rejected. For example, "1,234.5" gives 1234.5, while "NaN" gives false.
        /// </summary>
        private static bool TryReadDoubleValue(JsonElement value, out double number)
        {
            number = 0;
            return value.ValueKind switch
            {
                JsonValueKind.Number => value.TryGetDouble(out number) && double.IsFinite(number),
                JsonValueKind.String => double.TryParse(value.GetString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number) && double.IsFinite(number),
                _ => false
            };
        }

        /// <summary>
        /// JSON true and false map directly. Any number is accepted, with non-zero meaning true, so
        /// 0 gives false and -2 gives true. Strings are handed to TryParseBooleanString, and every
        /// other kind, such as null, fails.
        /// </summary>
        private static bool TryReadBooleanValue(JsonElement value, out bool boolean)
        {
            boolean = false;
            // In the True arm, the assignment sets boolean and also returns true. In the Number
            // arm, "|| true" makes the read succeed whatever the number's truth value is.
            return value.ValueKind switch
            {
                JsonValueKind.True => boolean = true,
                JsonValueKind.False => true,
                JsonValueKind.Number when value.TryGetDouble(out var number) => (boolean = Math.Abs(number) > double.Epsilon) || true,
                JsonValueKind.String => TryParseBooleanString(value.GetString(), out boolean),
                _ => false
            };
        }

        /// <summary>
        /// Whitespace-only or null text fails. Otherwise "true" or "false" in any letter case is
        /// accepted, and then any numeric text, where non-zero means true. Text such as "yes"
        /// fails.
        /// </summary>
        private static bool TryParseBooleanString(string? value, out bool boolean)
        {
            boolean = false;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            var text = value.Trim();
            if (bool.TryParse(text, out boolean))
            {
                return true;
            }

            // This parse passes no culture, so the current culture applies, unlike the invariant
            // parsing in TryReadDoubleValue.
            if (double.TryParse(text, out var number))
            {
                boolean = Math.Abs(number) > double.Epsilon;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the items of the first field, matched by exact case only, that holds an array.
        /// Items that are not strings use their JSON text, for example 42 becomes "42". Blank items
        /// are dropped, and an empty array is returned when no field matches.
        /// </summary>
        private static string[] ReadStringArray(JsonElement row, params string[] fields)
        {
            foreach (var field in fields)
            {
                if (!row.TryGetProperty(field, out var value) || value.ValueKind != JsonValueKind.Array)
                {
                    continue;
                }

                return value.EnumerateArray()
                    .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString()?.Trim() : item.ToString().Trim())
                    .Where(item => !string.IsNullOrWhiteSpace(item))
                    .Cast<string>()
                    .ToArray();
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// Returns the numeric properties of the first field, matched by exact case only, that
        /// holds an object, as a case-insensitive map. Values that are not numeric are skipped. Two
        /// keys that differ only in case make ToDictionary throw.
        /// </summary>
        private static Dictionary<string, double> ReadNumberObject(JsonElement row, params string[] fields)
        {
            foreach (var field in fields)
            {
                if (!row.TryGetProperty(field, out var value) || value.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                return value.EnumerateObject()
                    .Where(property => TryReadDoubleValue(property.Value, out _))
                    .ToDictionary(
                        property => property.Name,
                        property =>
                        {
                            // The value already passed the filter, so this second parse always
                            // succeeds.
                            TryReadDoubleValue(property.Value, out var number);
                            return number;
                        },
                        StringComparer.OrdinalIgnoreCase);
            }

            return new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Throws when the read is not successful, or when its payload is not a TPayload. The
        /// result's message is used as the exception text when one is present.
        /// </summary>
        private TPayload ReadRequiredApiPayload<TPayload>(string capabilityId, Dictionary<string, object?>? arguments = null)
            where TPayload : class
        {
            var result = ReadApiResult(capabilityId, arguments);
            if (!IsSuccess(result) || result.Payload is not TPayload payload)
            {
                throw new InvalidOperationException(result.Message ?? $"AquaView capability '{capabilityId}' was not ready.");
            }

            return payload;
        }

        private AquaViewReadResult ReadApiResult(
            string capabilityId,
            Dictionary<string, object?>? arguments = null,
            Action<string, int, int>? mapDisplayAssetProgress = null)
        {
            // A null arguments dictionary becomes an empty case-insensitive one. The optional
            // progress callback is passed through unchanged.
            return _viewerGateway.Read(new AquaViewReadRequest
            {
                CapabilityId = capabilityId,
                HostKind = AquaViewHostKind.ArcGisEmbeddedWebView,
                Arguments = arguments ?? new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase),
                MapDisplayAssetProgress = mapDisplayAssetProgress
            });
        }

        /// <summary>
        /// Membership in AquaViewCapabilityIds.All is checked ignoring case.
        /// </summary>
        private static bool IsAquaViewCapability(string capabilityId)
        {
            return AquaViewCapabilityIds.All.Contains(capabilityId, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Converts a JSON arguments object into a case-insensitive dictionary of plain CLR values.
        /// A value that is not an object gives an empty dictionary. When names clash ignoring case,
        /// the later property wins.
        /// </summary>
        private static Dictionary<string, object?> ToArgumentDictionary(JsonElement arguments)
        {
            var result = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            if (arguments.ValueKind != JsonValueKind.Object)
            {
                return result;
            }

            foreach (var property in arguments.EnumerateObject())
            {
                // A property named "payload", in any casing, is kept as raw text or as a cloned
                // element rather than converted, so nested JSON reaches the handler unchanged.
                var isPayload = string.Equals(property.Name, "payload", StringComparison.OrdinalIgnoreCase);
                result[property.Name] = isPayload
                    ? property.Value.ValueKind == JsonValueKind.String
                        ? property.Value.GetString()
                        : property.Value.Clone()
                    : ToArgumentValue(property.Value);
            }

            return result;
        }

        /// <summary>
        /// A number becomes the narrowest of int, long or double that reads it: 5 becomes an int,
        /// 3000000000 becomes a long, and 1.5 becomes a double. A nested object becomes a
        /// case-insensitive dictionary, and null or undefined becomes null.
        /// </summary>
        private static object? ToArgumentValue(JsonElement element)
        {
            return element.ValueKind switch
            {
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Number when element.TryGetInt32(out var intValue) => intValue,
                JsonValueKind.Number when element.TryGetInt64(out var longValue) => longValue,
                JsonValueKind.Number when element.TryGetDouble(out var doubleValue) => doubleValue,
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Array => ToArgumentList(element),
                JsonValueKind.Object => element.EnumerateObject()
                    .ToDictionary(property => property.Name, property => ToArgumentValue(property.Value), StringComparer.OrdinalIgnoreCase),
                _ => null
            };
        }

        private static object? ToArgumentList(JsonElement element)
        {
            var values = element.EnumerateArray().Select(ToArgumentValue).ToList();
            // An array made only of strings becomes a List<string>, and any other array becomes a
            // List<object?>. An empty array passes All, so it becomes an empty List<string>.
            return values.All(value => value is string) ? values.Cast<string>().ToList() : values;
        }

        /// <summary>
        /// Copies the caller's arguments and adds project context. When
        /// DashboardPrimaryReadArguments.Apply handles the capability, its changes stand and the
        /// project path, type and inspection name are not added here.
        /// </summary>
        private JsonElement BuildDashboardReadArguments(string capabilityId, JsonElement arguments)
        {
            JsonObject dashboardArguments;
            try
            {
                // A parse failure, or a root that is not an object, starts from an empty object
                // instead.
                dashboardArguments = JsonNode.Parse(arguments.GetRawText()) as JsonObject ?? new JsonObject();
            }
            catch
            {
                dashboardArguments = new JsonObject();
            }

            if (DashboardPrimaryReadArguments.Apply(capabilityId, dashboardArguments, _projectType))
            {
                ApplyDashboardAggregateLengthFieldMapping(capabilityId, dashboardArguments);
                using var document = JsonDocument.Parse(dashboardArguments.ToJsonString());
                return document.RootElement.Clone();
            }

            // The zones read is sent without a project path. Every other capability gets the
            // selected folder, which replaces any path the caller gave.
            if (string.Equals(capabilityId, "aquaview.waterUdf.zones.read", StringComparison.OrdinalIgnoreCase))
            {
                dashboardArguments.Remove("projectPath");
            }
            else
            {
                dashboardArguments["projectPath"] = _selectedProjectFolder;
            }
            dashboardArguments["assetCategory"] = _projectType;
            dashboardArguments["projectType"] = _projectType;
            // The active inspection name is sent only when one is set, so a stale empty value
            // never overrides server-side defaults.
            if (!string.IsNullOrWhiteSpace(_activeInspectionName))
            {
                dashboardArguments["activeInspectionName"] = _activeInspectionName;
            }
            ApplyDashboardAggregateLengthFieldMapping(capabilityId, dashboardArguments);

            // The element is cloned before finalDocument is disposed, so the returned value stays
            // usable.
            using var finalDocument = JsonDocument.Parse(dashboardArguments.ToJsonString());
            return finalDocument.RootElement.Clone();
        }

        /// <summary>
        /// Changes, in place, each "totalLength" metric whose field is the generic "length" so that
        /// it uses the primary network length field, or "Shape_Length" when that field is unknown.
        /// For example, {alias:"totalLength", field:"Length"} becomes {alias:"totalLength",
        /// field:"Shape_Length"}.
        /// </summary>
        private static void ApplyDashboardAggregateLengthFieldMapping(string capabilityId, JsonObject arguments)
        {
            // The capability check is case-sensitive, unlike the zones check in
            // BuildDashboardReadArguments.
            if (!string.Equals(capabilityId, "asset.aggregate.read", StringComparison.Ordinal) ||
                arguments["metrics"] is not JsonArray metrics)
            {
                return;
            }

            var primaryLengthField = GetDashboardPrimaryNetworkLengthField() ?? "Shape_Length";
            var replaced = false;
            foreach (var metricNode in metrics)
            {
                if (metricNode is not JsonObject metric ||
                    !IsTotalLengthMetric(metric) ||
                    !IsGenericLengthField(metric["field"]))
                {
                    continue;
                }

                metric["field"] = primaryLengthField;
                replaced = true;
            }

            // One diagnostic is logged per call, no matter how many metrics were remapped.
            if (replaced)
            {
                LogDashboardDiagnostic("dashboard-aggregate-length-field", new { primaryLengthField });
            }
        }

        private static bool IsTotalLengthMetric(JsonObject metric)
        {
            return string.Equals(GetJsonString(metric["alias"]), "totalLength", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsGenericLengthField(JsonNode? fieldNode)
        {
            return string.Equals(GetJsonString(fieldNode), "length", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// GetValue&lt;string&gt; throws for non-string values and for object or array nodes. Those
        /// cases, and a null node, all give null.
        /// </summary>
        private static string? GetJsonString(JsonNode? node)
        {
            try
            {
                return node?.GetValue<string>();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Logs the outcome of total-length aggregate reads only: the requested field, the
        /// extracted total and the payload's runtime type. Other requests are ignored.
        /// </summary>
        private static void LogDashboardAggregateLengthResult(string capabilityId, JsonElement arguments, ReadResult result)
        {
            if (!IsDashboardTotalLengthAggregateRequest(capabilityId, arguments))
            {
                return;
            }

            LogDashboardDiagnostic("dashboard-aggregate-length-result", new
            {
                outcome = result.Outcome,
                message = result.Message,
                field = TryReadTotalLengthMetricField(arguments),
                value = TryReadTotalLengthMetricValue(result.Payload),
                payloadType = result.Payload?.GetType().FullName
            });
        }

        private static void LogDashboardAggregateLengthProbe(
            string capabilityId,
            JsonElement arguments,
            string selectedProjectFolder,
            string projectType)
        {
            if (!IsDashboardTotalLengthAggregateRequest(capabilityId, arguments))
            {
                return;
            }

            // Each service lookup is null-conditional, so a missing project, asset registry or
            // pipe type leaves the logged fields null rather than throwing.
            var activeProjectFolder = ProjectService.GetInstance()?.GetProjectFolder(false) ?? string.Empty;
            var assetRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            var pipeAssetType = assetRegInfo?.GetPipeAssetType();
            var lineLayer = pipeAssetType.HasValue ? assetRegInfo?.LayerMappingInfo(pipeAssetType.Value) : null;
            LogDashboardDiagnostic("dashboard-aggregate-length-probe", new
            {
                hostKind = "arcgis",
                selectedProjectFolder,
                activeProjectFolder,
                requestedProjectType = projectType,
                field = TryReadTotalLengthMetricField(arguments),
                pipeAssetType,
                primaryLineCatalog = lineLayer == null ? null : new
                {
                    catalogName = lineLayer.LayerName,
                    lengthField = lineLayer.LengthField
                }
            });
        }

        /// <summary>
        /// Builds a total-length aggregate result without an aggregate query. It uses the cached
        /// network summary when there is one, and otherwise reads and summarizes every primary
        /// network asset. A failed network read throws from ReadRequiredApiPayload.
        /// </summary>
        private ReadResult BuildDashboardTotalLengthAggregateFallbackResult(
            string capabilityId,
            IProgress<CyneTra.ModelModule.NetworkOverlayProgress>? progress = null)
        {
            var lengthField = GetDashboardPrimaryNetworkLengthField();
            var summary = _lastPrimaryNetworkSummary;
            var source = "cached-network-assets";
            if (summary == null)
            {
                var networkArguments = BuildPrimaryNetworkRequestArguments(0);
                if (progress != null)
                {
                    // The progress sink is passed inside the argument dictionary, so it reaches
                    // the network read together with the other arguments.
                    networkArguments["progress"] = progress;
                }

                var networkPayload = ReadRequiredApiPayload<AquaViewNetworkAssetsPayload>(
                    "aquaview.networkAssets.read",
                    networkArguments);
                var json = NormalizeDashboardNetworkPayloadJson(networkPayload.Json, lengthField, progress);
                summary = SummarizePrimaryNetworkAsset(json, lengthField);
                source = "network-assets-read";
            }
            // A null summary results in a total of 0.
            var totalLength = summary?.TotalLength ?? 0;
            // The miles figure divides feet by 5280, so a total of 10560 is logged as 2 miles.
            LogDashboardDiagnostic("dashboard-aggregate-length-fallback", new
            {
                source,
                lengthField,
                totalLength,
                totalLengthMiles = totalLength / 5280d,
                lastPrimaryNetworkSummary = summary
            });

            // The result mimics an aggregate payload: a single group with an empty groupKey and a
            // totalLength metric. This is the groups/metrics/totalLength layout that
            // TryReadTotalLengthMetricValue reads back.
            return ReadResult.Success(new
            {
                groups = new object[]
                {
                    new
                    {
                        groupKey = new { },
                        metrics = new
                        {
                            totalLength = totalLength
                        }
                    }
                }
            }, new ReadProvenance
            {
                CapabilityId = capabilityId,
                Source = "AquaViewArcGisDashboard",
                Handler = "requestAquaTwinRead"
            });
        }

        /// <summary>
        /// The request covers the full longitude range and latitudes from -85 to 85 at a fixed
        /// zoom, with only the primary line asset enabled.
        /// </summary>
        private Dictionary<string, object?> BuildPrimaryNetworkRequestArguments(int requestId)
        {
            return new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
            {
                ["requestId"] = requestId,
                ["viewerContext"] = "dashboard",
                ["minLon"] = -180,
                ["minLat"] = -85,
                ["maxLon"] = 180,
                ["maxLat"] = 85,
                ["zoom"] = 18,
                ["enabledAssetIds"] = BuildPrimaryNetworkAssetIds()
            };
        }

        private string[] BuildPrimaryNetworkAssetIds()
        {
            // Only a project type of "water", in any casing, selects "water-pipe". Any other
            // value, including null, selects "sewer-conduit".
            return new[] { string.Equals(_projectType, "water", StringComparison.OrdinalIgnoreCase) ? "water-pipe" : "sewer-conduit" };
        }

        /// <summary>
        /// True for an "asset.aggregate.read" request whose metrics array holds at least one object
        /// aliased "totalLength", matched ignoring case.
        /// </summary>
        private static bool IsDashboardTotalLengthAggregateRequest(string capabilityId, JsonElement arguments)
        {
            return string.Equals(capabilityId, "asset.aggregate.read", StringComparison.Ordinal) &&
                   arguments.TryGetProperty("metrics", out var metrics) &&
                   metrics.ValueKind == JsonValueKind.Array &&
                   metrics.EnumerateArray().Any(metric =>
                       metric.ValueKind == JsonValueKind.Object &&
                       metric.TryGetProperty("alias", out var alias) &&
                       alias.ValueKind == JsonValueKind.String &&
                       string.Equals(alias.GetString(), "totalLength", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the field of the first "totalLength" metric that has a string field. Any
        /// exception, such as arguments that are not an object, is swallowed and gives null.
        /// </summary>
        private static string? TryReadTotalLengthMetricField(JsonElement arguments)
        {
            try
            {
                if (!arguments.TryGetProperty("metrics", out var metrics) || metrics.ValueKind != JsonValueKind.Array)
                {
                    return null;
                }

                foreach (var metric in metrics.EnumerateArray())
                {
                    if (metric.ValueKind == JsonValueKind.Object &&
                        metric.TryGetProperty("alias", out var alias) &&
                        alias.ValueKind == JsonValueKind.String &&
                        string.Equals(alias.GetString(), "totalLength", StringComparison.OrdinalIgnoreCase) &&
                        metric.TryGetProperty("field", out var field) &&
                        field.ValueKind == JsonValueKind.String)
                    {
                        return field.GetString();
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Serializes the payload with JsonOptions and returns the totalLength from the first group
        /// whose metrics object has one readable through TryReadDouble. A null payload, a missing
        /// groups array, or any exception gives null.
        /// </summary>
        private static double? TryReadTotalLengthMetricValue(object? payload)
        {
            try
            {
                if (payload == null)
                {
                    return null;
                }

                using var document = JsonDocument.Parse(JsonSerializer.Serialize(payload, JsonOptions));
                if (!document.RootElement.TryGetProperty("groups", out var groups) ||
                    groups.ValueKind != JsonValueKind.Array)
                {
                    return null;
                }

                foreach (var group in groups.EnumerateArray())
                {
                    if (group.ValueKind == JsonValueKind.Object &&
                        group.TryGetProperty("metrics", out var metrics) &&
                        metrics.ValueKind == JsonValueKind.Object &&
                        TryReadDouble(metrics, "totalLength", out var totalLength))
                    {
                        return totalLength;
                    }
                }
            }
            catch
            {
            }

            return null;
        }
    }
}
