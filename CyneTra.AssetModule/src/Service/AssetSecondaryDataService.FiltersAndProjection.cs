/*
 * Describes the columns of several kinds of secondary asset rows, and filters, validates, projects
 * and aggregates those rows in memory. Rows are dictionaries keyed by field name. Validation
 * problems come back as an empty result plus a message in an out parameter rather than as
 * exceptions. ResolveProjection turns a request into a column list: null means keep every column,
 * and empty means an error occurred. ProjectFields and SelectFieldMetadata then shape the rows and
 * their metadata from that same list. BuildGroups splits rows by group-by values and computes the
 * requested metrics for each group, up to a group limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Risk;

namespace CyneTra.AssetModule.Service
{
    public sealed partial class AssetSecondaryDataService : IAssetSecondaryDataService
    {
        /// <summary>
        /// Extends the list from RiskFields with Add, so the six provenance and component columns
        /// always come after every column RiskFields produced for this riskInfo.
        /// </summary>
        private static List<AssetFieldMetadata> RiskBuildUpFields(RiskInfo riskInfo)
        {
            List<AssetFieldMetadata> fields = RiskFields(riskInfo);
            fields.Add(Field("DatasetId", "Risk Dataset", "Provenance", "RiskInfo.Name"));
            fields.Add(Field("RiskSelectedBy", "Risk Selected By", "Provenance", "asset.secondaryRows.read"));
            fields.Add(Field("LOFSelectedBy", "LOF Selected By", "Provenance", "RiskInfo.LOFList"));
            fields.Add(Field("COFSelectedBy", "COF Selected By", "Provenance", "RiskInfo.COFList"));
            fields.Add(Field("LOFComponents", "LOF Components", "LOF", "RiskInfo.LOFList / RiskResult.LOF1..LOF40"));
            fields.Add(Field("COFComponents", "COF Components", "COF", "RiskInfo.COFList / RiskResult.COF1..COF60"));
            return fields;
        }

        /// <summary>
        /// List order is column order. RiskComponentFields inserts into this list by position, so
        /// adding or moving entries among the first few shifts where its inserted provenance
        /// columns land.
        /// </summary>
        private static List<AssetFieldMetadata> LofCofDefinitionFields()
        {
            return new List<AssetFieldMetadata>
            {
                Field("DatasetId", "Dataset", "(ID)", "COFItemInfo.Name"),
                Field("Name", "Name", "(ID)", "COFItemInfo"),
                Field("Enable", "Enable", "Definition", "COFItemInfo"),
                Field("Weight", "Weight", "Definition", "COFItemInfo"),
                Field("COFType", "COF Type", "Definition", "COFItemInfo"),
                Field("FieldName", "Field Name", "Definition", "COFItemInfo"),
                Field("LayerName", "Layer Name", "Definition", "COFItemInfo"),
                Field("LayerFieldName", "Layer Field Name", "Definition", "COFItemInfo"),
                Field("MaxDistance", "Max Distance", "Definition", "COFItemInfo"),
                Field("UniqueValue", "Unique Value", "Definition", "COFItemInfo"),
                Field("DefaultScore", "Default Score", "Definition", "COFItemInfo"),
                Field("TimeStep", "Time Step", "Definition", "COFItemInfo"),
                Field("WhereClause", "Where Clause", "Definition", "COFItemInfo"),
                Field("IDField", "ID Field", "Definition", "COFItemInfo"),
                Field("FieldType", "Field Type", "Definition", "COFItemInfo"),
                Field("ApplyNullValue", "Apply Null Value", "Definition", "COFItemInfo"),
                Field("NullValueScore", "Null Value Score", "Definition", "COFItemInfo"),
                Field("Comment", "Comment", "Definition", "COFItemInfo"),
                Field("Scope", "Scope", "Definition", "COFItemInfo"),
                Field("SavedSelection", "Saved Selection", "Definition", "COFItemInfo"),
                Field("SavedQuery", "Saved Query", "Definition", "COFItemInfo"),
                Field("SourceNames", "Source Names", "Definition", "COFItemInfo.SourceNames"),
                Field("ClassCount", "Class Count", "Definition", "COFItemInfo.Classes")
            };
        }

        /// <summary>
        /// Column set for one class entry of an item, identified by dataset plus its Index within
        /// the item's Classes collection.
        /// </summary>
        private static List<AssetFieldMetadata> ClassFields()
        {
            return new List<AssetFieldMetadata>
            {
                Field("DatasetId", "Dataset", "(ID)", "COFItemInfo.Classes"),
                Field("Index", "Index", "(ID)", "COFItemInfo.Classes"),
                Field("UID", "UID", "(ID)", "ClassInfo"),
                Field("ID", "ID", "(ID)", "ClassInfo"),
                Field("SEQ", "Sequence", "Class", "ClassInfo"),
                Field("Score", "Score", "Class", "ClassInfo"),
                Field("Class", "Class", "Class", "ClassInfo"),
                Field("Breaker", "Breaker", "Class", "ClassInfo"),
                Field("Label", "Label", "Class", "ClassInfo"),
                Field("Amount", "Amount", "Class", "ClassInfo")
            };
        }

        /// <summary>
        /// Only three columns per asset result: the asset, its score, and the value the score came
        /// from.
        /// </summary>
        private static List<AssetFieldMetadata> LofCofResultFields()
        {
            return new List<AssetFieldMetadata>
            {
                Field("AssetId", "Asset ID", "(ID)", "COFResult"),
                Field("Score", "Score", "Result", "COFResult"),
                Field("Value", "Original Value", "Result", "COFResult")
            };
        }

        /// <summary>
        /// Column set for a risk definition row. It is built fresh on each call, so callers may
        /// change the returned list.
        /// </summary>
        private static List<AssetFieldMetadata> RiskDefinitionFields()
        {
            return new List<AssetFieldMetadata>
            {
                Field("DatasetId", "Risk Dataset", "(ID)", "RiskInfo.Name"),
                Field("SelectedBy", "Selected By", "Provenance", "asset.secondaryRows.read"),
                Field("Comment", "Comment", "Definition", "RiskInfo"),
                Field("RiskScope", "Risk Scope", "Definition", "RiskInfo"),
                Field("SavedSelection", "Saved Selection", "Definition", "RiskInfo"),
                Field("SavedQuery", "Saved Query", "Definition", "RiskInfo"),
                Field("LOFDataSource", "LOF Data Source", "Definition", "RiskInfo"),
                Field("RiskCaculationMethod", "Risk Calculation Method", "Definition", "RiskInfo"),
                Field("RiskMatrixType", "Risk Matrix Type", "Definition", "RiskInfo"),
                Field("DividedByValue", "Divided By Value", "Definition", "RiskInfo"),
                Field("LOFVeryLowDivider", "LOF Very Low Divider", "Definition", "RiskInfo"),
                Field("LOFLowDivider", "LOF Low Divider", "Definition", "RiskInfo"),
                Field("LOFHighDivider", "LOF High Divider", "Definition", "RiskInfo"),
                Field("LOFVeryHighDivider", "LOF Very High Divider", "Definition", "RiskInfo"),
                Field("COFVeryLowDivider", "COF Very Low Divider", "Definition", "RiskInfo"),
                Field("COFLowDivider", "COF Low Divider", "Definition", "RiskInfo"),
                Field("COFHighDivider", "COF High Divider", "Definition", "RiskInfo"),
                Field("COFVeryHighDivider", "COF Very High Divider", "Definition", "RiskInfo"),
                Field("LOFVeryLowBreaker", "LOF Very Low Breaker", "Definition", "RiskInfo"),
                Field("LOFLowBreaker", "LOF Low Breaker", "Definition", "RiskInfo"),
                Field("LOFHighBreaker", "LOF High Breaker", "Definition", "RiskInfo"),
                Field("LOFVeryHighBreaker", "LOF Very High Breaker", "Definition", "RiskInfo"),
                Field("COFVeryLowBreaker", "COF Very Low Breaker", "Definition", "RiskInfo"),
                Field("COFLowBreaker", "COF Low Breaker", "Definition", "RiskInfo"),
                Field("COFHighBreaker", "COF High Breaker", "Definition", "RiskInfo"),
                Field("COFVeryHighBreaker", "COF Very High Breaker", "Definition", "RiskInfo"),
                Field("LOFUsePeakValue", "LOF Use Peak Value", "Definition", "RiskInfo"),
                Field("COFUsePeakValue", "COF Use Peak Value", "Definition", "RiskInfo"),
                Field("ApplyRiskWeighting", "Apply Risk Weighting", "Definition", "RiskInfo"),
                Field("LOFTotalWeighting", "LOF Total Weighting", "Definition", "RiskInfo"),
                Field("COFTotalWeighting", "COF Total Weighting", "Definition", "RiskInfo"),
                Field("RiskRatingUseAbsoluteValues", "Risk Rating Use Absolute Values", "Definition", "RiskInfo"),
                Field("RiskCategory1", "Risk Category 1", "Definition", "RiskInfo"),
                Field("RiskCategory2", "Risk Category 2", "Definition", "RiskInfo"),
                Field("RiskCategory3", "Risk Category 3", "Definition", "RiskInfo"),
                Field("RiskCategory4", "Risk Category 4", "Definition", "RiskInfo"),
                Field("RiskBreaker1", "Risk Breaker 1", "Definition", "RiskInfo"),
                Field("RiskBreaker2", "Risk Breaker 2", "Definition", "RiskInfo"),
                Field("RiskBreaker3", "Risk Breaker 3", "Definition", "RiskInfo"),
                Field("RiskBreaker4", "Risk Breaker 4", "Definition", "RiskInfo"),
                Field("LOFCount", "LOF Count", "Definition", "RiskInfo.LOFList"),
                Field("COFCount", "COF Count", "Definition", "RiskInfo.COFList"),
                Field("LOFList", "LOF List", "Definition", "RiskInfo.LOFList"),
                Field("COFList", "COF List", "Definition", "RiskInfo.COFList")
            };
        }

        /// <summary>
        /// One row per risk matrix entry: an ID and COF level, then one column for each of the five
        /// LOF bands.
        /// </summary>
        private static List<AssetFieldMetadata> RiskMatrixFields()
        {
            return new List<AssetFieldMetadata>
            {
                Field("ID", "ID", "(ID)", "RiskInfo.RiskMatrices"),
                Field("COFLevel", "COF Level", "Risk", "RiskInfo.RiskMatrices"),
                Field("VeryLowLOF", "Very Low LOF", "Risk", "RiskInfo.RiskMatrices"),
                Field("LowLOF", "Low LOF", "Risk", "RiskInfo.RiskMatrices"),
                Field("MediumLOF", "Medium LOF", "Risk", "RiskInfo.RiskMatrices"),
                Field("HighLOF", "High LOF", "Risk", "RiskInfo.RiskMatrices"),
                Field("VeryHighLOF", "Very High LOF", "Risk", "RiskInfo.RiskMatrices")
            };
        }

        /// <summary>
        /// Trace of the inserts on the definition list: after Insert(0) it is [ComponentType,
        /// DatasetId, Name, ...]; after Insert(1) it is [ComponentType, Index, DatasetId, Name,
        /// ...]; Insert(3) places SourceField after DatasetId; Insert(4) places SelectedBy after
        /// SourceField. The result starts [ComponentType, Index, DatasetId, SourceField,
        /// SelectedBy, Name, Enable, ...] and ends with DefinitionAvailable. The positions assume
        /// LofCofDefinitionFields starts with DatasetId.
        /// </summary>
        private static List<AssetFieldMetadata> RiskComponentFields()
        {
            List<AssetFieldMetadata> fields = LofCofDefinitionFields();
            fields.Insert(0, Field("ComponentType", "Component Type", "Provenance", "RiskInfo.LOFList / RiskInfo.COFList"));
            fields.Insert(1, Field("Index", "Index", "Provenance", "RiskInfo.LOFList / RiskInfo.COFList"));
            fields.Insert(3, Field("SourceField", "Source Field", "Provenance", "RiskResult.LOF1..LOF40 / COF1..COF60"));
            fields.Insert(4, Field("SelectedBy", "Selected By", "Provenance", "inferredFromRisk"));
            fields.Add(Field("DefinitionAvailable", "Definition Available", "Definition", "COFItemInfo"));
            return fields;
        }

        /// <summary>
        /// Filters are ANDed: each one narrows the survivors of the previous one. Each filter is
        /// validated just before it is applied, so a bad third filter discards the work of the
        /// first two and returns an empty list. Field names are checked against knownFields when
        /// that set is non-empty. Otherwise a field counts as known if at least one of the original
        /// rows (not the narrowed ones) has that key. With no known fields and no rows, any field
        /// name is accepted.
        /// </summary>
        private static List<IReadOnlyDictionary<string, object>> ApplyInMemoryFilters(
            IReadOnlyList<IReadOnlyDictionary<string, object>> rows,
            ISet<string> knownFields,
            IReadOnlyList<AssetDataFilter> filters,
            out string error)
        {
            error = null;
            // Null or empty filters give a new list holding the same row dictionaries, so callers
            // always get a list they can change.
            if (filters == null || filters.Count == 0)
            {
                return rows.ToList();
            }

            // The input list is copied so the caller's rows collection is never changed by the
            // narrowing below.
            var current = rows.ToList();
            foreach (var filter in filters)
            {
                if (string.IsNullOrWhiteSpace(filter.Field))
                {
                    error = "Secondary filters require a field.";
                    return new List<IReadOnlyDictionary<string, object>>();
                }

                // The operator is normalized before the lookup, but the error message quotes the
                // caller's original text so they can recognise it.
                string op = NormalizeToken(filter.Operator);
                if (!IsSupportedFilterOp(op))
                {
                    error = "Unsupported secondary filter operator '" + filter.Operator + "'.";
                    return new List<IReadOnlyDictionary<string, object>>();
                }

                // Only the two null tests may omit a value; every comparison operator needs
                // something to compare with.
                if (filter.Value == null && op != "isnull" && op != "isnotnull")
                {
                    error = $"Secondary filter '{filter.Field}' uses operator '{filter.Operator}' without a value.";
                    return new List<IReadOnlyDictionary<string, object>>();
                }

                // Membership uses whatever comparer the knownFields set was built with, so its
                // case sensitivity decides whether "score" matches "Score".
                if (knownFields != null && knownFields.Count > 0)
                {
                    if (!knownFields.Contains(filter.Field))
                    {
                        error = "Unknown secondary field '" + filter.Field + "'.";
                        return new List<IReadOnlyDictionary<string, object>>();
                    }
                }
                else if (rows.Count > 0 && !rows.Any(row => row.ContainsKey(filter.Field)))
                {
                    error = "Unknown secondary field '" + filter.Field + "'.";
                    return new List<IReadOnlyDictionary<string, object>>();
                }

                // ToList runs the filter inside this iteration, so each pass works on the result
                // of the previous filter.
                current = current.Where(row => Matches(row, filter.Field, op, filter.Value)).ToList();
            }

            return current;
        }

        /// <summary>
        /// This list of normalized operators must stay in step with the switch in Matches. An
        /// operator accepted here but missing there would pass validation yet match no row, because
        /// Matches falls to its default and returns false.
        /// </summary>
        private static bool IsSupportedFilterOp(string op)
        {
            switch (op)
            {
                case "equals":
                case "eq":
                case "notequals":
                case "ne":
                case "contains":
                case "greaterthan":
                case "gt":
                case "greaterthanorequal":
                case "gte":
                case "lessthan":
                case "lt":
                case "lessthanorequal":
                case "lte":
                case "isnull":
                case "isnotnull":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A null field list means no explicit selection and counts as valid, and an empty list
        /// also passes. Names are checked only for membership in knownFields, using that set's
        /// comparer. The check stops at the first unknown name.
        /// </summary>
        private static bool ValidateRequestedFields(IReadOnlyList<string> fields, ISet<string> knownFields, out string error)
        {
            error = null;
            if (fields == null)
            {
                return true;
            }

            foreach (var field in fields)
            {
                if (!knownFields.Contains(field))
                {
                    error = "Unknown secondary field '" + field + "'.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts the normalized ops count, sum, avg, average, min and max. A count with no field
        /// or "*" counts rows and skips the field check, while every other metric needs a known
        /// field. For example, {count, "*"} passes, but {sum, ""} fails with "Unknown secondary
        /// field ''".
        /// </summary>
        private static bool ValidateRequestedMetricFields(IReadOnlyList<AssetAggregateMetricRequest> metrics, ISet<string> knownFields, out string error)
        {
            error = null;
            if (metrics == null)
            {
                return true;
            }

            foreach (var metric in metrics)
            {
                string op = NormalizeToken(metric.Op);
                if (op != "count" && op != "sum" && op != "avg" && op != "average" && op != "min" && op != "max")
                {
                    error = "Unsupported secondary aggregate metric '" + metric.Op + "'.";
                    return false;
                }

                if (op == "count" && (string.IsNullOrWhiteSpace(metric.Field) || metric.Field == "*"))
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(metric.Field) || !knownFields.Contains(metric.Field))
                {
                    error = "Unknown secondary field '" + metric.Field + "'.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// TryGetValue leaves actual null when the row lacks the field, so a missing field behaves
        /// exactly like a null value. For example, isnull is true, and eq against a non-null value
        /// is false. Compare runs once before the switch, even for operators that ignore its
        /// result.
        /// </summary>
        private static bool Matches(IReadOnlyDictionary<string, object> row, string field, string op, object expected)
        {
            row.TryGetValue(field, out var actual);
            int cmp = Compare(actual, expected);
            switch (op)
            {
                case "equals":
                case "eq":
                    return cmp == 0;
                case "notequals":
                case "ne":
                    return cmp != 0;
                case "contains":
                    // Case-insensitive substring test on invariant-culture text. A null actual
                    // value converts to an empty string, so it contains only an empty expected
                    // text. Example: actual "Pipe-Main", expected "main" gives true.
                    return Convert.ToString(actual, System.Globalization.CultureInfo.InvariantCulture)?.IndexOf(Convert.ToString(expected, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;
                case "greaterthan":
                case "gt":
                    return cmp > 0;
                case "greaterthanorequal":
                case "gte":
                    return cmp >= 0;
                case "lessthan":
                case "lt":
                    return cmp < 0;
                case "lessthanorequal":
                case "lte":
                    return cmp <= 0;
                case "isnull":
                    return actual == null;
                case "isnotnull":
                    return actual != null;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns only a sign; callers never rely on its magnitude. A null sorts below any value,
        /// and two nulls are equal. When both sides parse as decimals, they compare numerically.
        /// Otherwise they compare as invariant strings, ordinally and ignoring case.
        /// </summary>
        private static int Compare(object actual, object expected)
        {
            if (actual == null && expected == null) return 0;
            if (actual == null) return -1;
            if (expected == null) return 1;

            // Numeric comparison is tried first so that "10" against 9 gives 1 (10 > 9); as
            // strings, "10" would sort before "9". NumberStyles.Any also accepts thousands
            // separators and currency signs, so the invariant text "1,000" compares as 1000.
            if (decimal.TryParse(Convert.ToString(actual, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal a)
                && decimal.TryParse(Convert.ToString(expected, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal b))
            {
                return a.CompareTo(b);
            }

            // Fallback used when either side is not numeric, for example "10" against "abc". Here
            // "ABC" and "abc" compare as equal.
            return string.Compare(
                Convert.ToString(actual, System.Globalization.CultureInfo.InvariantCulture),
                Convert.ToString(expected, System.Globalization.CultureInfo.InvariantCulture),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null field list returns the rows unchanged in a new list. An empty list turns every
        /// row into an empty dictionary. Each row must contain every requested key. One row missing
        /// a key aborts the whole projection with an error, discarding rows already projected.
        /// </summary>
        private static List<IReadOnlyDictionary<string, object>> ProjectFields(
            IReadOnlyList<IReadOnlyDictionary<string, object>> rows,
            IReadOnlyList<string> fields,
            out string error)
        {
            error = null;
            if (fields == null)
            {
                return rows.ToList();
            }

            var output = new List<IReadOnlyDictionary<string, object>>();
            foreach (var row in rows)
            {
                // Output rows look up keys case-insensitively but keep the spelling the caller
                // requested. If the list holds two spellings of one name, the later spelling
                // writes the same entry.
                var projected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (string field in fields)
                {
                    if (!row.TryGetValue(field, out var value))
                    {
                        error = "Unknown secondary field '" + field + "'.";
                        return new List<IReadOnlyDictionary<string, object>>();
                    }

                    projected[field] = value;
                }

                output.Add(projected);
            }

            return output;
        }

        /// <summary>
        /// Result contract: null means raw, so keep all columns; a non-empty list names the columns
        /// in order; an empty array with error set means a validation failure. An empty list with
        /// no error occurs only when no metadata field is both Visible and CanProject and no
        /// additional fields were given. Explicit Fields replace ViewMode and AdditionalFields
        /// entirely and are returned exactly as sent, duplicates and spelling included.
        /// </summary>
        private static IReadOnlyList<string> ResolveProjection(
            AssetSecondaryRowsRequest request,
            IReadOnlyList<AssetFieldMetadata> fields,
            IReadOnlyList<IReadOnlyDictionary<string, object>> rows,
            out string error)
        {
            error = null;
            if (request.Fields != null && request.Fields.Count > 0)
            {
                return ValidateProjectionFields(request.Fields, fields, out error)
                    ? request.Fields
                    : Array.Empty<string>();
            }

            // A missing view mode defaults to uiVisible. The mode is trimmed and compared ignoring
            // case, so " RAW " selects raw.
            string viewMode = string.IsNullOrWhiteSpace(request.ViewMode) ? "uiVisible" : request.ViewMode.Trim();
            if (string.Equals(viewMode, "raw", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (!string.Equals(viewMode, "uiVisible", StringComparison.OrdinalIgnoreCase))
            {
                error = "Unsupported secondary rows viewMode '" + request.ViewMode + "'.";
                return Array.Empty<string>();
            }

            // Visible, projectable columns come first, in metadata order, followed by any
            // additional fields not already present. Example: visible [Score, Class] plus
            // additional ["score", "Label"] gives [Score, Class, Label], because "score" is a
            // case-insensitive duplicate.
            var projected = new List<string>();
            foreach (var field in fields.Where(field => field.Visible && field.CanProject))
            {
                AddUnique(projected, field.Name);
            }

            if (request.AdditionalFields != null && request.AdditionalFields.Count > 0)
            {
                foreach (var field in request.AdditionalFields)
                {
                    if (string.IsNullOrWhiteSpace(field))
                    {
                        error = "Secondary additionalFields entries must be non-empty field names.";
                        return Array.Empty<string>();
                    }

                    if (!IsProjectableField(field, fields))
                    {
                        error = "Unknown secondary field '" + field + "'.";
                        return Array.Empty<string>();
                    }

                    AddUnique(projected, field);
                }
            }

            return projected;
        }

        /// <summary>
        /// Stops at the first blank or non-projectable entry and reports that entry. It does not
        /// check for duplicates.
        /// </summary>
        private static bool ValidateProjectionFields(IReadOnlyList<string> requestedFields, IReadOnlyList<AssetFieldMetadata> fields, out string error)
        {
            error = null;
            foreach (var field in requestedFields)
            {
                if (string.IsNullOrWhiteSpace(field))
                {
                    error = "Secondary fields entries must be non-empty field names.";
                    return false;
                }

                if (!IsProjectableField(field, fields))
                {
                    error = "Unknown secondary field '" + field + "'.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Matches names ignoring case and requires CanProject. A field marked Visible but not
        /// CanProject is rejected as unknown.
        /// </summary>
        private static bool IsProjectableField(string fieldName, IReadOnlyList<AssetFieldMetadata> fields)
        {
            return fields.Any(field => field.CanProject && string.Equals(field.Name, fieldName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Case-insensitive linear search, so the first spelling added wins and later spellings of
        /// the same name are dropped.
        /// </summary>
        private static void AddUnique(List<string> fields, string field)
        {
            if (!fields.Contains(field, StringComparer.OrdinalIgnoreCase))
            {
                fields.Add(field);
            }
        }

        /// <summary>
        /// Mirrors the ResolveProjection contract: null returns all metadata, and an empty
        /// projection returns none. Otherwise the output follows projection order. When metadata
        /// holds the same name twice (ignoring case), the first entry is used. A projected name
        /// with no metadata gets an entry built from the name alone, so every projected column
        /// still has a description.
        /// </summary>
        private static List<AssetFieldMetadata> SelectFieldMetadata(
            IReadOnlyList<AssetFieldMetadata> fields,
            IReadOnlyList<string> projection)
        {
            if (projection == null)
            {
                return fields.ToList();
            }

            if (projection.Count == 0)
            {
                return new List<AssetFieldMetadata>();
            }

            var byName = fields
                .GroupBy(field => field.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
            var selected = new List<AssetFieldMetadata>();
            foreach (string name in projection)
            {
                selected.Add(byName.TryGetValue(name, out var metadata)
                    ? metadata
                    : new AssetFieldMetadata(name, name, string.Empty, false, null, "Secondary row", true));
            }

            return selected;
        }

        /// <summary>
        /// Rows without group-by fields form a single group, even when there are no rows, giving
        /// one group with count 0. With group-by fields and no rows there are no groups. Groups
        /// appear in order of each key's first occurrence. The limit is checked before each add, so
        /// truncated is set only when a group remains after maxGroups results. Example: 5 groups
        /// with maxGroups 3 gives 3 results and truncated true. With exactly 3 groups, truncated
        /// stays false.
        /// </summary>
        private static List<AssetAggregateGroupResult> BuildGroups(
            IReadOnlyList<IReadOnlyDictionary<string, object>> rows,
            IReadOnlyList<string> groupBy,
            IReadOnlyList<AssetAggregateMetricRequest> requestedMetrics,
            int maxGroups,
            out bool truncated)
        {
            truncated = false;
            IEnumerable<List<IReadOnlyDictionary<string, object>>> groups;

            if (groupBy != null && groupBy.Count > 0)
            {
                // The key joins the field values with the unit separator character, which keeps
                // ("a","bc") distinct from ("ab","c"). string.Join writes nulls as empty text and
                // other values through ToString. As a result, a null and an empty string share a
                // group, and so do the int 1 and the text "1".
                groups = rows
                    .GroupBy(row => string.Join("\u001F", groupBy.Select(field => row.TryGetValue(field, out var value) ? value : null)))
                    .Select(group => group.ToList())
                    .ToList();
            }
            else
            {
                groups = new List<List<IReadOnlyDictionary<string, object>>> { rows.ToList() };
            }

            // With no metrics requested (null or empty), each group reports only a row count under
            // the alias "count".
            IReadOnlyList<AssetAggregateMetricRequest> metrics = requestedMetrics?.Count > 0
                ? requestedMetrics
                : new[] { new AssetAggregateMetricRequest("count", "*", null) };

            var result = new List<AssetAggregateGroupResult>();
            foreach (var group in groups)
            {
                if (result.Count >= maxGroups)
                {
                    truncated = true;
                    break;
                }

                var keyValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                if (groupBy != null && groupBy.Count > 0)
                {
                    foreach (string field in groupBy)
                    {
                        // Key values come from the group's first row. Where different values
                        // joined to the same text, such as 1 and "1", the first row's value is the
                        // one reported.
                        keyValues[field] = group[0].TryGetValue(field, out var value) ? value : null;
                    }
                }

                var metricValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var metric in metrics)
                {
                    string op = NormalizeToken(metric.Op);
                    // Without an alias, a count is named "count" and any other metric is named
                    // op_field, for example "sum_Score". Metrics that end up with the same alias,
                    // ignoring case, overwrite one another, and the last one wins. Two unaliased
                    // counts therefore produce a single "count" entry.
                    string alias = string.IsNullOrWhiteSpace(metric.Alias) ? (op == "count" ? "count" : op + "_" + metric.Field) : metric.Alias;
                    // A count always returns the number of rows in the group, whatever its field.
                    // A count on Score includes rows where Score is null.
                    metricValues[alias] = op == "count" ? group.Count : NumericMetric(group, metric.Field, op);
                }

                result.Add(new AssetAggregateGroupResult
                {
                    Keys = keyValues,
                    Metrics = metricValues
                });
            }

            return result;
        }
    }
}
