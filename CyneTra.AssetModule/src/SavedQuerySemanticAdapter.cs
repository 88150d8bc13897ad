/*
 * Opens the saved-query editor dialog for an external caller and converts the caller's text
 * arguments into native query settings, throwing structured errors when input is wrong. The
 * launcher either finds an existing QueryInfo by name (edit) or builds a new one from the asset
 * type, data source and detail table strings. It then initializes the form, binds the launch
 * token, applies any editor mode and expression, shows the form modally and hands it to a callback
 * once shown. The plain option, state, condition and result classes carry data between caller and
 * form. SavedQuerySemanticInput validates single values and builds every error through one helper
 * that attaches a code, path, expected value, JSON of the actual value and a hint.
 */
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Risk;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The launcher accepts only the exact texts "create" or "edit" for Operation, and applies
    /// EditorMode and Expression only when they are nonblank.
    /// </summary>
    public sealed class SavedQueryDialogOpenOptions
    {
        public string Operation { get; init; } = "create"; public string QueryName { get; init; } = string.Empty;
        public string AssetType { get; init; } = string.Empty; public string DataSource { get; init; } = string.Empty;
        public string DetailTable { get; init; } = string.Empty; public string EditorMode { get; init; } = string.Empty;
        public string Expression { get; init; } = string.Empty;
    }

    /// <summary>
    /// Every string starts empty and every list starts as an empty array rather than null, except
    /// LifecycleState, which starts as "closed".
    /// </summary>
    public sealed class SavedQuerySemanticState
    {
        public string LifecycleState { get; init; } = "closed"; public string Operation { get; init; } = string.Empty;
        public string LaunchToken { get; init; } = string.Empty; public string AssetDomain { get; init; } = string.Empty;
        public string Name { get; init; } = string.Empty; public string Comment { get; init; } = string.Empty;
        public string Parent { get; init; } = string.Empty; public IReadOnlyList<string> AvailableParents { get; init; } = Array.Empty<string>();
        public string AssetType { get; init; } = string.Empty; public IReadOnlyList<string> AvailableAssetTypes { get; init; } = Array.Empty<string>();
        public string DataSource { get; init; } = string.Empty; public IReadOnlyList<string> AvailableDataSources { get; init; } = Array.Empty<string>();
        public string DetailTable { get; init; } = string.Empty; public IReadOnlyList<string> AvailableDetailTables { get; init; } = Array.Empty<string>();
        public string EditorMode { get; init; } = string.Empty; public string Expression { get; init; } = string.Empty;
        public string ValidationMessage { get; init; } = string.Empty; public IReadOnlyList<string> AvailableFields { get; init; } = Array.Empty<string>();
        public IReadOnlyList<SavedQueryConditionValue> Conditions { get; init; } = Array.Empty<SavedQueryConditionValue>();
        public bool ActiveOnly { get; init; } public bool SupportsExpression { get; init; } public bool ValidationPassed { get; init; }
    }

    /// <summary>
    /// ReadCondition fills this from JSON text. Value and CompareField start as null, while the
    /// other strings start non-null.
    /// </summary>
    public sealed class SavedQueryConditionValue
    {
        public int Index { get; set; } public string Field { get; set; } = string.Empty;
        public string Operator { get; set; } = "Equal";
        public string RightOperandType { get; set; } = "Value";
        public string Value { get; set; } public string CompareField { get; set; }
        public IReadOnlyList<string> AvailableCompareFields { get; set; } = Array.Empty<string>();
    }

    /// <summary>
    /// Code and Message default to empty, so readers need no null checks.
    /// </summary>
    public sealed class SavedQuerySemanticCommandResult
    {
        public bool Succeeded { get; init; } public bool Closed { get; init; }
        public string Code { get; init; } = string.Empty; public string Message { get; init; } = string.Empty;
    }

    public static class SavedQueryDialogLauncher
    {
        /// <summary>
        /// ShowDialog blocks until the dialog closes, so onDialogReady is the only point at which
        /// the caller gets the open form. The task completes after close, with the form's m_bOK
        /// flag.
        /// </summary>
        public static async Task<bool> OpenFromMcpAsync(SavedQueryDialogOpenOptions options, string launchToken,
            Action<ISavedQuerySemantic> onDialogReady)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (onDialogReady == null) throw new ArgumentNullException(nameof(onDialogReady));
            var service = AssetService.GetInstance();
            // A null service and a null registry both end in this exception before any lookup.
            var registry = service?.AssetRegInfo ?? throw new InvalidOperationException("The asset registry is not ready.");
            bool addNew;
            QueryInfo query;
            // Operation matching is ordinal, so "Edit" or "CREATE" reach the final else and throw.
            if (string.Equals(options.Operation, "edit", StringComparison.Ordinal))
            {
                addNew = false;
                if (string.IsNullOrWhiteSpace(options.QueryName))
                    throw SavedQuerySemanticInput.Error("queryName is required when operation is edit.", "required",
                        "arguments.queryName", "a nonblank existing query name", options.QueryName);
                // The first name matching without regard to case wins. Surrounding spaces are not
                // trimmed, and a null query list is reported as not found.
                query = service.GetQueryInfos()?.FirstOrDefault(item =>
                    string.Equals(item.Name, options.QueryName, StringComparison.OrdinalIgnoreCase));
                if (query == null)
                    throw SavedQuerySemanticInput.Error($"Saved query '{options.QueryName}' was not found.", "unknown",
                        "arguments.queryName", "an existing saved query name", options.QueryName,
                        "Use a current saved query name. Native lookup ignores case but does not trim the name.");
            }
            else if (string.Equals(options.Operation, "create", StringComparison.Ordinal))
            {
                addNew = true;
                int assetType = ResolveAssetType(registry, options.AssetType);
                query = new QueryInfo(assetType)
                {
                    Name = string.IsNullOrWhiteSpace(options.QueryName) ? AssetModule.GetNextQueryName() : options.QueryName,
                    DataSourceType = ResolveDataSource(options.DataSource), ConditionTable = false,
                    DetailTableType = DetailTableType.Standard
                };
                ApplyDetailTable(query, options.DetailTable);
            }
            else throw new InvalidOperationException("operation must be exactly create or edit.");
            var form = new frmCreateQuery();
            // Init must succeed before the launch binding and semantic values are applied to the
            // form.
            if (!await form.Init(query, addNew))
                throw new InvalidOperationException("The Saved Query editor could not initialize.");
            form.BindSavedQuerySemanticLaunch(launchToken, addNew);
            // A blank editorMode or expression leaves the value set by Init unchanged. The mode is
            // set before the expression.
            if (!string.IsNullOrWhiteSpace(options.EditorMode))
                await form.SetSavedQuerySemanticValueAsync("editorMode", options.EditorMode);
            if (!string.IsNullOrWhiteSpace(options.Expression))
                await form.SetSavedQuerySemanticValueAsync("expression", options.Expression);
            EventHandler onShown = null;
            // The handler removes itself before calling back, so onDialogReady runs once per
            // launch.
            onShown = (sender, args) => { form.Shown -= onShown; onDialogReady(form); };
            form.Shown += onShown;
            form.ShowDialog(WinControl.GetMainWindow());
            return form.m_bOK;
        }

        static int ResolveAssetType(CyneTra.Core.Info.AssetRegInfo registry, string requested)
        {
            // Blank input picks index 5 for a water registry and 8 otherwise. Water projects
            // search indexes 0–5 and others 0–9. An index matches by its exact registry name or
            // its decimal text. "3" returns 3, but "7" throws on a water project unless some type
            // is named "7".
            if (string.IsNullOrWhiteSpace(requested)) return registry.IsWater() ? 5 : 8;
            int count = registry.IsWater() ? 6 : 10;
            for (int index = 0; index < count; index++)
                if (string.Equals(registry.GetAssetTypeName(index), requested, StringComparison.Ordinal) ||
                    string.Equals(index.ToString(), requested, StringComparison.Ordinal)) return index;
            throw SavedQuerySemanticInput.Error($"Unknown assetType '{requested}' for the active project.", "unknown",
                "arguments.assetType", "a native asset type name or index for the active project", requested);
        }

        static DataSourceType ResolveDataSource(string requested)
        {
            if (string.IsNullOrWhiteSpace(requested)) return DataSourceType.FeatureLayer;
            // Spaces are removed and case must match. "Feature Layer" parses to FeatureLayer,
            // "featurelayer" throws, and blank input yields FeatureLayer.
            if (Enum.TryParse(requested.Replace(" ", string.Empty), false, out DataSourceType result)) return result;
            throw SavedQuerySemanticInput.Error($"Unknown dataSource '{requested}'.", "invalidValue", "arguments.dataSource",
                "a native DataSourceType string", requested,
                "Use the exact enum casing. Native parsing removes literal spaces and accepts its existing numeric forms.");
        }

        static void ApplyDetailTable(QueryInfo query, string requested)
        {
            // Unlike the data source, this parse ignores case. Blank or "none" keeps the Standard
            // default with ConditionTable false. Any parsed value turns ConditionTable on, so an
            // explicit "Standard" still sets it to true.
            if (string.IsNullOrWhiteSpace(requested) || string.Equals(requested, "none", StringComparison.OrdinalIgnoreCase)) return;
            if (!Enum.TryParse(requested.Replace(" ", string.Empty), true, out DetailTableType result))
                throw SavedQuerySemanticInput.Error($"Unknown detailTable '{requested}'.", "invalidValue",
                    "arguments.detailTable", "none or a native DetailTableType string", requested);
            query.ConditionTable = true;
            query.DetailTableType = result;
        }
    }

    /// <summary>
    /// Each reader either returns the typed value or throws the exception built by Error. None
    /// falls back to a default.
    /// </summary>
    internal static class SavedQuerySemanticInput
    {
        internal static string RequireString(object value, string elementId, bool allowEmpty = false)
        {
            // Non-string values such as numbers are rejected. Whitespace-only text fails unless
            // allowEmpty is true, in which case even an empty string passes. elementId only shapes
            // the message.
            if (!(value is string text) || (!allowEmpty && string.IsNullOrWhiteSpace(text)))
                throw Error($"{elementId} must be {(allowEmpty ? "a string" : "a nonempty string")}.", "invalidType", "value",
                    allowEmpty ? "a string" : "a nonempty string", value);
            return text;
        }
        /// <summary>
        /// Only a real bool passes. The text "true" or the number 1 throws.
        /// </summary>
        internal static bool Boolean(object value) => value is bool flag ? flag : throw Error("activeOnly must be a boolean.",
            "invalidType", "value", "a JSON Boolean", value, "Send true or false without quotes; this editor does not coerce text or numbers to Boolean.");

        internal static SavedQueryConditionValue ReadCondition(object value)
        {
            // The condition must arrive as JSON text, so an already-parsed object is rejected
            // here.
            if (!(value is string json)) throw Error("condition must be an object.", "invalidType", "value",
                "a condition object or its JSON text", value);
            try
            {
                // A JSON null literal deserializes to null and gets the same invalidType error.
                // That error is an InvalidOperationException, so the JsonException catch below
                // does not wrap it.
                return JsonSerializer.Deserialize<SavedQueryConditionValue>(json,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                    ?? throw Error("condition must be an object.", "invalidType", "value",
                        "a condition object or its JSON text", value);
            }
            catch (JsonException exception)
            {
                // A JsonException path such as "$.index" becomes "value.index", naming the failing
                // field under value. Without a path the error path is just "value".
                throw Error($"Invalid condition object: {exception.Message}", "invalidValue",
                    "value" + (exception.Path?.StartsWith("$", StringComparison.Ordinal) == true ? exception.Path.Substring(1) : string.Empty),
                    "condition JSON with Int32 index and correctly typed textual fields", json,
                    "Correct the reported JSON field. Property matching ignores case; unknown properties are ignored.");
            }
        }
        internal static CompareFieldOperation ReadOperator(string value)
        {
            // Case must match, and IsDefined rejects a numeric string that names no member, while
            // the number of a defined member passes.
            if (!Enum.TryParse(value, false, out CompareFieldOperation result) || !Enum.IsDefined(typeof(CompareFieldOperation), result))
                throw Error($"Unknown comparison operator '{value}'.", "invalidValue", "value.operator",
                    "a defined CompareFieldOperation name or numeric string", value,
                    "Prefer the exact enum name, such as Less. Native enum parsing is case-sensitive.");
            return result;
        }
        internal static QueryRightOperandType ReadOperandType(string value)
        {
            // Same rules as ReadOperator, applied to QueryRightOperandType.
            if (!Enum.TryParse(value, false, out QueryRightOperandType result) || !Enum.IsDefined(typeof(QueryRightOperandType), result))
                throw Error("rightOperandType must be Value or Field.", "invalidValue", "value.rightOperandType",
                    "a defined QueryRightOperandType name or numeric string", value,
                    "Prefer Value or Field with this casing. Native enum parsing remains authoritative.");
            return result;
        }
        /// <summary>
        /// actual is serialized as JSON, so a string appears quoted and null appears as null. The
        /// default hint applies when none is given. The built exception is returned for the caller
        /// to throw.
        /// </summary>
        internal static System.InvalidOperationException Error(string message, string code, string path,
            string expected, object actual, string hint = null) =>
            ScoringInputDiagnostic.Attach<System.InvalidOperationException>(new System.InvalidOperationException(message), code, path, expected,
                JsonSerializer.Serialize(actual), hint ?? "Read the current Saved Query session for enabled controls, native choices and condition fields.");
    }
}
