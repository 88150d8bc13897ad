/*
 * Turns survey inspections and conditions, their media, risk results and settings, LOF/COF
 * definitions and rehab plans into case-insensitive string-keyed dictionaries ("rows"), and lists
 * the field metadata for the tables those rows fill. Each builder sets its named columns
 * explicitly first. Several builders then add every other public property through reflection and
 * pass those extra values through NormalizeValue, so an explicit entry wins when names clash. Risk
 * component and build-up rows join a RiskInfo's LOF and COF name lists with their definitions or
 * values and mark them "inferredFromRisk". RiskFieldsForTable loads a RiskInfo through _source
 * only when a table's fields depend on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyneTra.Core.Survey;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;

namespace CyneTra.AssetModule.Service;

public sealed partial class AssetSecondaryDataService : IAssetSecondaryDataService
{
    /// <summary>
    /// Builds a row from an Inspection: the listed columns hold raw property values, and any
    /// remaining public instance property is appended afterwards. Because the key comparer ignores
    /// case, a property whose name differs from a listed key only by case is treated as already
    /// present and is not added again.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToInspectionRow(CyneTra.Core.Survey.Inspection inspection)
    {
        // Values set here are stored as-is and do not go through NormalizeValue; only the
        // reflection pass below normalizes.
        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["InspectionID"] = inspection.InspectionID,
            ["Active"] = inspection.Active,
            ["PipeID"] = inspection.PipeID,
            ["Pipe_Segment_Reference"] = inspection.Pipe_Segment_Reference,
            ["Date"] = inspection.Date,
            ["Time"] = inspection.Time,
            ["Direction"] = inspection.Direction,
            ["Length_Surveyed"] = inspection.Length_Surveyed,
            ["VideoName"] = inspection.VideoName,
            ["QuickScore"] = inspection.QuickScore,
            ["PeakScore"] = inspection.PeakScore,
            ["TotalScore"] = inspection.TotalScore,
            ["MeanScore"] = inspection.MeanScore,
            ["StructuralQuickScore"] = inspection.StructuralQuickScore,
            ["StructuralPeakScore"] = inspection.StructuralPeakScore,
            ["StructuralTotalScore"] = inspection.StructuralTotalScore,
            ["StructuralMeanScore"] = inspection.StructuralMeanScore,
            ["OMQuickScore"] = inspection.OMQuickScore,
            ["OMPeakScore"] = inspection.OMPeakScore,
            ["OMTotalScore"] = inspection.OMTotalScore,
            ["OMMeanScore"] = inspection.OMMeanScore,
            ["TotalCost"] = inspection.TotalCost
        };

        foreach (PropertyInfo property in typeof(CyneTra.Core.Survey.Inspection).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // The ContainsKey guard keeps the explicit value. For example, "PeakScore" is already
            // present, so the reflection pass does not replace it with a normalized copy.
            if (!row.ContainsKey(property.Name))
                row[property.Name] = NormalizeValue(property.GetValue(inspection));
        }

        return row;
    }

    /// <summary>
    /// Uses the same pattern as ToInspectionRow for a Condition: explicit raw columns first, then
    /// any other public instance properties, normalized.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToConditionRow(Condition condition)
    {
        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["ConditionID"] = condition.ConditionID,
            ["InspectionID"] = condition.InspectionID,
            ["Distance"] = condition.Distance,
            ["Counter"] = condition.Counter,
            ["PACP_Code"] = condition.PACP_Code,
            ["Continuous"] = condition.Continuous,
            ["Clock_At_From"] = condition.Clock_At_From,
            ["Clock_To"] = condition.Clock_To,
            ["Score"] = condition.Score,
            ["Cost"] = condition.Cost,
            ["Image"] = condition.Image,
            ["Image_Loc"] = condition.Image_Loc
        };

        foreach (PropertyInfo property in typeof(Condition).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!row.ContainsKey(property.Name))
                row[property.Name] = NormalizeValue(property.GetValue(condition));
        }

        return row;
    }

    /// <summary>
    /// Returns at most one media row. It runs only when mediaType is blank or equals "image" in any
    /// case, so a request such as "video" yields an empty list. It also needs either Image or
    /// Image_Loc to be non-blank.
    /// </summary>
    private static IReadOnlyList<IReadOnlyDictionary<string, object>> ToConditionMediaRows(Condition condition, string mediaType)
    {
        var rows = new List<IReadOnlyDictionary<string, object>>();
        if ((string.IsNullOrWhiteSpace(mediaType) || string.Equals(mediaType, "image", StringComparison.OrdinalIgnoreCase)) &&
            (!string.IsNullOrWhiteSpace(condition.Image) || !string.IsNullOrWhiteSpace(condition.Image_Loc)))
        {
            // The media row is synthesized from the condition itself, so MediaCondID reuses
            // ConditionID and there can be only one image row per condition.
            rows.Add(ToConditionMediaRow(new ConditionMedia
            {
                MediaCondID = condition.ConditionID,
                ConditionID = condition.ConditionID,
                Image_Reference = condition.Image,
                Image_Path = condition.Image_Loc
            }));
        }

        return rows;
    }

    /// <summary>
    /// The video columns are not assigned when ToConditionMediaRows builds the ConditionMedia, so
    /// in that path they carry the object's default values.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToConditionMediaRow(ConditionMedia media)
    {
        return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["MediaCondID"] = media.MediaCondID,
            ["ConditionID"] = media.ConditionID,
            ["Image_Reference"] = media.Image_Reference,
            ["Image_Path"] = media.Image_Path,
            ["Video_File"] = media.Video_File,
            ["Video_File_Path"] = media.Video_File_Path
        };
    }

    private static IReadOnlyList<IReadOnlyDictionary<string, object>> ToInspectionMediaRows(CyneTra.Core.Survey.Inspection inspection)
    {
        // When both the video name and the location are blank, the result is empty. Otherwise it
        // is exactly one row whose MediaID repeats the InspectionID, because the media row is
        // derived from the inspection rather than stored separately.
        if (string.IsNullOrWhiteSpace(inspection.VideoName) && string.IsNullOrWhiteSpace(inspection.VideoLocation)) return Array.Empty<IReadOnlyDictionary<string, object>>();
        return new[] { ToInspectionMediaRow(new InspectionMedia { MediaID = inspection.InspectionID, InspectionID = inspection.InspectionID, Video_Name = inspection.VideoName, Video_Location = inspection.VideoLocation }) };
    }

    private static IReadOnlyDictionary<string, object> ToInspectionMediaRow(InspectionMedia media)
    {
        return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["MediaID"] = media.MediaID,
            ["InspectionID"] = media.InspectionID,
            ["Video_Name"] = media.Video_Name,
            ["Video_Location"] = media.Video_Location
        };
    }

    /// <summary>
    /// The level columns are stored as strings. LOFLevel and COFLevel use ?. so a missing level
    /// stays null, while RiskLevel is converted directly. The remaining properties come from
    /// RiskResultProperties and go through the same ContainsKey guard, so these explicit columns
    /// are not overwritten.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToRiskRow(RiskResult risk)
    {
        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["AssetId"] = risk.AssetId,
            ["TotalLOF"] = risk.TotalLOF,
            ["LOF"] = risk.LOF,
            ["COF"] = risk.COF,
            ["RiskScore"] = risk.RiskScore,
            ["NormalizedRisk"] = risk.NormalizedRisk,
            ["LOFLevel"] = risk.LOFLevel?.ToString(),
            ["COFLevel"] = risk.COFLevel?.ToString(),
            ["RiskLevel"] = risk.RiskLevel.ToString()
        };

        foreach (PropertyInfo property in RiskResultProperties)
        {
            if (!row.ContainsKey(property.Name))
                row[property.Name] = NormalizeValue(property.GetValue(risk));
        }

        return row;
    }

    /// <summary>
    /// Flattens the risk settings into one row keyed by the dataset name. A null LOFList or COFList
    /// becomes a count of 0 and an empty string array. Otherwise the list is copied with ToArray,
    /// so later changes to the RiskInfo list do not show in the row.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToRiskDefinitionRow(RiskInfo riskInfo, string selectedBy)
    {
        return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["DatasetId"] = riskInfo.Name,
            ["SelectedBy"] = selectedBy,
            ["Comment"] = riskInfo.Comment,
            ["RiskScope"] = riskInfo.RiskScope.ToString(),
            ["SavedSelection"] = riskInfo.SavedSelection,
            ["SavedQuery"] = riskInfo.SavedQuery,
            ["LOFDataSource"] = riskInfo.LOFDataSource,
            ["RiskCaculationMethod"] = riskInfo.RiskCaculationMethod,
            ["RiskMatrixType"] = riskInfo.RiskMatrixType,
            ["DividedByValue"] = riskInfo.DividedByValue,
            ["LOFVeryLowDivider"] = riskInfo.LOFVeryLowDivider,
            ["LOFLowDivider"] = riskInfo.LOFLowDivider,
            ["LOFHighDivider"] = riskInfo.LOFHighDivider,
            ["LOFVeryHighDivider"] = riskInfo.LOFVeryHighDivider,
            ["COFVeryLowDivider"] = riskInfo.COFVeryLowDivider,
            ["COFLowDivider"] = riskInfo.COFLowDivider,
            ["COFHighDivider"] = riskInfo.COFHighDivider,
            ["COFVeryHighDivider"] = riskInfo.COFVeryHighDivider,
            ["LOFVeryLowBreaker"] = riskInfo.LOFVeryLowBreaker,
            ["LOFLowBreaker"] = riskInfo.LOFLowBreaker,
            ["LOFHighBreaker"] = riskInfo.LOFHighBreaker,
            ["LOFVeryHighBreaker"] = riskInfo.LOFVeryHighBreaker,
            ["COFVeryLowBreaker"] = riskInfo.COFVeryLowBreaker,
            ["COFLowBreaker"] = riskInfo.COFLowBreaker,
            ["COFHighBreaker"] = riskInfo.COFHighBreaker,
            ["COFVeryHighBreaker"] = riskInfo.COFVeryHighBreaker,
            ["LOFUsePeakValue"] = riskInfo.LOFUsePeakValue,
            ["COFUsePeakValue"] = riskInfo.COFUsePeakValue,
            ["ApplyRiskWeighting"] = riskInfo.ApplyRiskWeighting,
            ["LOFTotalWeighting"] = riskInfo.LOFTotalWeighting,
            ["COFTotalWeighting"] = riskInfo.COFTotalWeighting,
            ["RiskRatingUseAbsoluteValues"] = riskInfo.RiskRatingUseAbsoluteValues,
            ["RiskCategory1"] = riskInfo.RiskCategory1,
            ["RiskCategory2"] = riskInfo.RiskCategory2,
            ["RiskCategory3"] = riskInfo.RiskCategory3,
            ["RiskCategory4"] = riskInfo.RiskCategory4,
            ["RiskBreaker1"] = riskInfo.RiskBreaker1,
            ["RiskBreaker2"] = riskInfo.RiskBreaker2,
            ["RiskBreaker3"] = riskInfo.RiskBreaker3,
            ["RiskBreaker4"] = riskInfo.RiskBreaker4,
            ["LOFCount"] = riskInfo.LOFList?.Count ?? 0,
            ["COFCount"] = riskInfo.COFList?.Count ?? 0,
            ["LOFList"] = riskInfo.LOFList == null ? Array.Empty<string>() : riskInfo.LOFList.ToArray(),
            ["COFList"] = riskInfo.COFList == null ? Array.Empty<string>() : riskInfo.COFList.ToArray()
        };
    }

    /// <summary>
    /// Converts each LOF cell of the matrix to text with ToString, while ID and COFLevel are stored
    /// unchanged.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToRiskMatrixRow(RiskMatrix matrix)
    {
        return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["ID"] = matrix.ID,
            ["COFLevel"] = matrix.COFLevel,
            ["VeryLowLOF"] = matrix.VeryLowLOF.ToString(),
            ["LowLOF"] = matrix.LowLOF.ToString(),
            ["MediumLOF"] = matrix.MediumLOF.ToString(),
            ["HighLOF"] = matrix.HighLOF.ToString(),
            ["VeryHighLOF"] = matrix.VeryHighLOF.ToString()
        };
    }

    /// <summary>
    /// Produces LOF rows first and COF rows after them, then keeps only the first maxSourceRows. A
    /// negative limit is clamped to 0 and gives no rows. Example: 3 LOF names, 2 COF names and a
    /// limit of 4 give the 3 LOF rows plus the first COF row. Definitions are resolved for every
    /// name before the list is truncated.
    /// </summary>
    private List<IReadOnlyDictionary<string, object>> RiskComponentRows(AssetSecondarySourceContext context, RiskInfo riskInfo, int maxSourceRows)
    {
        var rows = new List<IReadOnlyDictionary<string, object>>();
        // The boolean passed to GetLofCofInfo is true for the LOF lookup and false for the COF
        // lookup below.
        AddRiskComponentRows(rows, "LOF", riskInfo.LOFList, riskInfo.LOFItems, name => _source.GetLofCofInfo(context, true, name));
        AddRiskComponentRows(rows, "COF", riskInfo.COFList, riskInfo.COFItems, name => _source.GetLofCofInfo(context, false, name));
        return rows.Take(Math.Max(0, maxSourceRows)).ToList();
    }

    private static void AddRiskComponentRows(List<IReadOnlyDictionary<string, object>> rows, string componentType, IReadOnlyList<string> names, IReadOnlyList<COFItemInfo> items, Func<string, COFItemInfo> resolveDefinition)
    {
        // A null name list adds nothing. Items may be null separately, and then every definition
        // comes from resolveDefinition.
        if (names == null) return;
        for (int index = 0; index < names.Count; index++)
        {
            // Takes the first item whose name matches ignoring case, so with duplicate names in
            // items the later duplicates are ignored.
            COFItemInfo item = items != null
                ? items.FirstOrDefault(candidate => string.Equals(candidate.Name, names[index], StringComparison.OrdinalIgnoreCase))
                : null;
            // The callback is consulted only when no inline item matched. It may also return null,
            // and the row is then built without definition columns.
            item ??= resolveDefinition(names[index]);
            IReadOnlyDictionary<string, object> definitionRow = item == null ? null : ToLofCofDefinitionRow(item);
            // The definition row is copied into a mutable dictionary so that the provenance keys
            // below can be added or overwritten.
            var row = definitionRow == null
                ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                : definitionRow.ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);
            row["ComponentType"] = componentType;
            row["Index"] = index + 1;
            // This overwrites the DatasetId taken from the definition, so the row keeps the
            // spelling used in the name list rather than the item's own name.
            row["DatasetId"] = names[index];
            // The 1-based SourceField, for example "LOF2" for the second LOF name, follows the
            // naming that AddRiskBuildUpValues uses for risk properties.
            row["SourceField"] = $"{componentType}{index + 1}";
            row["SelectedBy"] = "inferredFromRisk";
            row["DefinitionAvailable"] = item != null;
            // Pads every column from LofCofDefinitionFields with null when it is missing. This
            // gives rows without a resolved definition the same key set as rows that have one.
            foreach (AssetFieldMetadata field in LofCofDefinitionFields())
            {
                if (!row.ContainsKey(field.Name)) row[field.Name] = null;
            }
            rows.Add(row);
        }
    }

    private static IReadOnlyDictionary<string, object> ToRiskAssetBuildUpRow(RiskResult risk, RiskInfo riskInfo, string selectedBy)
    {
        // Starts from a copy of the full risk row. The indexer assignments below overwrite any
        // same-named key from that copy.
        var row = ToRiskRow(risk).ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);
        // These keys are written after the copy, so DatasetId and the provenance columns always
        // reflect riskInfo and selectedBy.
        row["DatasetId"] = riskInfo.Name;
        row["RiskSelectedBy"] = selectedBy;
        row["LOFSelectedBy"] = "inferredFromRisk";
        row["COFSelectedBy"] = "inferredFromRisk";
        // Only the first 40 LOF names and the first 60 COF names become components; any names
        // beyond these caps are left out of the row.
        AddRiskBuildUpValues(row, risk, "LOF", riskInfo.LOFList, 40);
        AddRiskBuildUpValues(row, risk, "COF", riskInfo.COFList, 60);
        return row;
    }

    /// <summary>
    /// Builds a nested component list stored under "&lt;prefix&gt;Components". The loop runs from 1
    /// to min(name count, maxCount), and a null name list runs zero times. Example: 45 LOF names
    /// with a cap of 40 produce LOF1 to LOF40, and each Value is read from the risk property with
    /// that name through GetPropertyValue.
    /// </summary>
    private static void AddRiskBuildUpValues(Dictionary<string, object> row, RiskResult risk, string prefix, IReadOnlyList<string> names, int maxCount)
    {
        var components = new List<Dictionary<string, object>>();
        for (int index = 1; index <= Math.Min(names?.Count ?? 0, maxCount); index++)
        {
            string fieldName = $"{prefix}{index}";
            components.Add(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                ["Index"] = index,
                ["DatasetId"] = names[index - 1],
                ["SourceField"] = fieldName,
                ["Value"] = GetPropertyValue(risk, fieldName),
                ["SelectedBy"] = "inferredFromRisk"
            });
        }

        // The key is written even when the list is empty, so every build-up row has both
        // LOFComponents and COFComponents.
        row[prefix + "Components"] = components;
    }

    /// <summary>
    /// DatasetId and Name both come from item.Name. COFType and Scope are stored as text, and
    /// ClassCount falls back to 0 when Classes is null.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToLofCofDefinitionRow(COFItemInfo item)
    {
        return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["DatasetId"] = item.Name,
            ["Name"] = item.Name,
            ["Enable"] = item.Enable,
            ["Weight"] = item.Weight,
            ["COFType"] = item.COFType.ToString(),
            ["FieldName"] = item.FieldName,
            ["LayerName"] = item.LayerName,
            ["LayerFieldName"] = item.LayerFieldName,
            ["MaxDistance"] = item.MaxDistance,
            ["UniqueValue"] = item.UniqueValue,
            ["DefaultScore"] = item.DefaultScore,
            ["TimeStep"] = item.TimeStep,
            ["WhereClause"] = item.WhereClause,
            ["IDField"] = item.IDField,
            ["FieldType"] = item.FieldType,
            ["ApplyNullValue"] = item.ApplyNullValue,
            ["NullValueScore"] = item.NullValueScore,
            ["Comment"] = item.Comment,
            ["Scope"] = item.Scope.ToString(),
            ["SavedSelection"] = item.SavedSelection,
            ["SavedQuery"] = item.SavedQuery,
            ["SourceNames"] = item.GetSourceNameList(),
            ["ClassCount"] = item.Classes?.Count ?? 0
        };
    }

    /// <summary>
    /// DatasetId and Index are supplied by the caller, so the row can be tied back to its parent
    /// definition; the rest is copied from the class.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToClassRow(ClassInfo classInfo, string datasetId, int index)
    {
        return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["DatasetId"] = datasetId,
            ["Index"] = index,
            ["UID"] = classInfo.UID,
            ["ID"] = classInfo.ID,
            ["SEQ"] = classInfo.SEQ,
            ["Score"] = classInfo.Score,
            ["Class"] = classInfo.Class,
            ["Breaker"] = classInfo.Breaker,
            ["Label"] = classInfo.Label,
            ["Amount"] = classInfo.Amount
        };
    }

    /// <summary>
    /// Copies only the asset id, score and value of a single LOF/COF result.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToLofCofResultRow(COFResult result)
    {
        return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["AssetId"] = result.AssetId,
            ["Score"] = result.Score,
            ["Value"] = result.Value
        };
    }

    /// <summary>
    /// The three counts summarize the rehab lists and fall back to 0 when a list is null.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToRehabDefinitionRow(RehabInfo info, string selectedBy)
    {
        return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["DatasetId"] = info.Name,
            ["Name"] = info.Name,
            ["Comment"] = info.Comment,
            ["SelectedBy"] = selectedBy,
            ["NodeCount"] = info.RehabProcesses?.Count ?? 0,
            ["ConnectorCount"] = info.ConnectorInfos?.Count ?? 0,
            ["ResultCount"] = info.RehabPlans?.Count ?? 0
        };
    }

    /// <summary>
    /// Nests a definition row and two lists of property rows. A null process or connector list
    /// becomes an empty list, and SelectedBy appears both at the top level and inside Definition.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToRehabDiagramRow(RehabInfo info, string selectedBy)
    {
        return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["Definition"] = ToRehabDefinitionRow(info, selectedBy),
            ["Nodes"] = (info.RehabProcesses ?? new List<ProcessInfo>()).Select(ToRehabNodeRow).ToList(),
            ["Connectors"] = (info.ConnectorInfos ?? new List<ConnectorInfo>()).Select(ToRehabConnectorRow).ToList(),
            ["SelectedBy"] = selectedBy
        };
    }

    /// <summary>
    /// Node, connector, result and trace rows are all built by reflection through ToPropertyRow, so
    /// their columns follow whatever public properties the runtime object exposes.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToRehabNodeRow(ProcessInfo process)
    {
        return ToPropertyRow(process);
    }

    private static IReadOnlyDictionary<string, object> ToRehabConnectorRow(ConnectorInfo connector)
    {
        return ToPropertyRow(connector);
    }

    private static IReadOnlyDictionary<string, object> ToRehabResultRow(RehabPlan plan)
    {
        return ToPropertyRow(plan);
    }

    private static IReadOnlyDictionary<string, object> ToRehabTraceRow(RehabDecisionTrace trace)
    {
        return ToPropertyRow(trace);
    }

    /// <summary>
    /// A missing trace is allowed: TraceAvailable becomes false and the three trace columns become
    /// null. plan and process are read directly, so both must be non-null.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToRehabPathRow(string assetId, RehabPlan plan, ProcessInfo process, int index, RehabDecisionTrace trace)
    {
        return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["AssetId"] = assetId,
            ["PathIndex"] = index,
            ["NodeId"] = process.ID,
            ["NodeDescription"] = process.Description,
            ["IsAction"] = process.IsAction,
            ["Action"] = process.Action,
            ["DecisionPath"] = plan.DecisionPath,
            ["Reason"] = plan.Reason,
            ["TraceAvailable"] = trace != null,
            ["BranchResult"] = trace?.BranchResult,
            ["QueryText"] = trace?.QueryText,
            ["DataSource"] = trace?.DataSource
        };
    }

    /// <summary>
    /// Reads the properties of the runtime type, so a derived object adds its own properties.
    /// Indexers are skipped because GetValue with no index arguments cannot read them. A null
    /// source cannot be handled because GetType is called on it.
    /// </summary>
    private static IReadOnlyDictionary<string, object> ToPropertyRow(object source)
    {
        return source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(property => property.GetIndexParameters().Length == 0)
            .ToDictionary(property => property.Name, property => NormalizeValue(SafeGetPropertyValue(property, source)), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Any exception from a getter turns into null, so a null value here can mean either a real
    /// null or a getter that failed.
    /// </summary>
    private static object SafeGetPropertyValue(PropertyInfo property, object source)
    {
        try
        {
            return property.GetValue(source);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Only the result and build-up field lists depend on a RiskInfo, and it is fetched from
    /// _source when the caller did not pass one. The table name is compared ordinally and with
    /// case, both here and in the switch, and an unknown table gives an empty list.
    /// </summary>
    private List<AssetFieldMetadata> RiskFieldsForTable(AssetSecondarySourceContext context, string datasetId, string table, RiskInfo riskInfo = null)
    {
        if ((table == ResultTable || table == AssetBuildUpTable) && riskInfo == null)
            riskInfo = _source.GetRiskInfo(context, datasetId);
        return table switch
        {
            ResultTable => RiskFields(riskInfo),
            AssetBuildUpTable => RiskBuildUpFields(riskInfo),
            DefinitionTable => RiskDefinitionFields(),
            MatrixTable => RiskMatrixFields(),
            ComponentsTable => RiskComponentFields(),
            _ => new List<AssetFieldMetadata>()
        };
    }

    /// <summary>
    /// The node, connector, result and trace fields are derived from their types by
    /// BuildFieldMetadata, each labelled with the source it describes. The path, diagram and
    /// definition tables use hand-written lists, and an unknown table gives an empty list.
    /// </summary>
    private static List<AssetFieldMetadata> RehabFieldsForTable(string table)
    {
        return table switch
        {
            DefinitionTable => RehabDefinitionFields(),
            NodesTable => BuildFieldMetadata(typeof(CyneTra.Core.Rehab.ProcessInfo), null, "RehabInfo.RehabProcesses", null),
            ConnectorsTable => BuildFieldMetadata(typeof(CyneTra.Core.Rehab.ConnectorInfo), null, "RehabInfo.ConnectorInfos", null),
            ResultTable => BuildFieldMetadata(typeof(RehabPlan), null, "RehabInfo.RehabPlans", null),
            TraceTable => BuildFieldMetadata(typeof(RehabDecisionTrace), null, "RehabTrace persisted JSON", null),
            PathTable => RehabPathFields(),
            DiagramTable => RehabDiagramFields(),
            _ => new List<AssetFieldMetadata>()
        };
    }

    /// <summary>
    /// These seven keys match those written by ToRehabDefinitionRow, so renaming a column requires
    /// changing both methods.
    /// </summary>
    private static List<AssetFieldMetadata> RehabDefinitionFields()
    {
        return new List<AssetFieldMetadata>
        {
            Field("DatasetId", "Rehab Dataset", "(ID)", "RehabInfo.Name"),
            Field("Name", "Name", "(ID)", "RehabInfo.Name"),
            Field("Comment", "Comment", "Definition", "RehabInfo.Comment"),
            Field("SelectedBy", "Selected By", "Provenance", "asset.secondaryRows.read"),
            Field("NodeCount", "Node Count", "Definition", "RehabInfo.RehabProcesses"),
            Field("ConnectorCount", "Connector Count", "Definition", "RehabInfo.ConnectorInfos"),
            Field("ResultCount", "Result Count", "Result", "RehabInfo.RehabPlans")
        };
    }

    /// <summary>
    /// These four fields match the keys of ToRehabDiagramRow; Definition, Nodes and Connectors hold
    /// nested values rather than scalars.
    /// </summary>
    private static List<AssetFieldMetadata> RehabDiagramFields()
    {
        return new List<AssetFieldMetadata>
        {
            Field("Definition", "Definition", "Definition", "RehabInfo"),
            Field("Nodes", "Nodes", "Diagram", "RehabInfo.RehabProcesses"),
            Field("Connectors", "Connectors", "Diagram", "RehabInfo.ConnectorInfos"),
            Field("SelectedBy", "Selected By", "Provenance", "asset.secondaryRows.read")
        };
    }

    /// <summary>
    /// These twelve fields match the keys that ToRehabPathRow writes, so a new or renamed path
    /// column must change both places.
    /// </summary>
    private static List<AssetFieldMetadata> RehabPathFields()
    {
        return new List<AssetFieldMetadata>
        {
            Field("AssetId", "Asset ID", "(ID)", "RehabPlan.AssetId"),
            Field("PathIndex", "Path Index", "(ID)", "RehabPlan.DecisionPath"),
            Field("NodeId", "Node ID", "(ID)", "ProcessInfo.ID"),
            Field("NodeDescription", "Node Description", "Path", "ProcessInfo.Description"),
            Field("IsAction", "Is Action", "Path", "ProcessInfo.IsAction"),
            Field("Action", "Action", "Path", "ProcessInfo.Action"),
            Field("DecisionPath", "Decision Path", "Result", "RehabPlan.DecisionPath"),
            Field("Reason", "Reason", "Result", "RehabPlan.Reason"),
            Field("TraceAvailable", "Trace Available", "Trace", "RehabDecisionTrace"),
            Field("BranchResult", "Branch Result", "Trace", "RehabDecisionTrace.BranchResult"),
            Field("QueryText", "Query Text", "Trace", "RehabDecisionTrace.QueryText"),
            Field("DataSource", "Data Source", "Trace", "RehabDecisionTrace.DataSource")
        };
    }
}
