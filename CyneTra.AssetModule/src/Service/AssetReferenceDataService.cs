/*
 * Answers three kinds of query over a fixed catalog of reference tables: asset defect codes and
 * R&R costs, plus water and sewer model options, curves, patterns, controls and related lists.
 * Each request maps its table text to a canonical key through NormalizeTable and finds the
 * matching descriptor in ReferenceTables. It then checks that the table belongs to the requested
 * domain and resolves a source context, which comes from the injected source for the two asset
 * tables and is built locally for model tables. Field metadata is derived from the public
 * properties of each table's source type. For rows, items are fetched, flattened into
 * case-insensitive dictionaries, filtered, paged and projected. Failures are returned as results
 * with Ready set to false and a Reason, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

using CyneTra.Core.Survey;

namespace CyneTra.AssetModule.Service;

/// <summary>
/// Holds no mutable state beyond the injected source, and the descriptor catalog is rebuilt on
/// every lookup, so each public call stands alone and needs no prior call.
/// </summary>
public sealed class AssetReferenceDataService : IAssetReferenceDataService
{
    /// <summary>
    /// The two private keys are the only tables that GetReferenceRows reads through
    /// asset-type-aware source calls. Every key below is internal, so other code in the same
    /// assembly can use it. Keys that start with "water" or "sewer" also fix the table's domain
    /// through InferAssetDomain, so renaming a key with a different prefix moves it to another
    /// domain.
    /// </summary>
    private const string DefectCodeTable = "defectCode";
    private const string RehabCostTable = "rehabCost";
    /// <summary>
    /// Besides naming the table, this key is the Table value of the water run-option section rows
    /// that WaterRunOptionSections builds from the keys below it.
    /// </summary>
    internal const string WaterRunOptionsTable = "waterRunOptions";
    internal const string WaterHydraulicsTable = "waterHydraulics";
    internal const string WaterQualityTable = "waterQuality";
    internal const string WaterReactionTable = "waterReaction";
    internal const string WaterTimesTable = "waterTimes";
    internal const string WaterEnergyTable = "waterEnergy";
    internal const string WaterPatternsTable = "waterPatterns";
    internal const string WaterPatternValuesTable = "waterPatternValues";
    internal const string WaterCurvesTable = "waterCurves";
    internal const string WaterCurvePointsTable = "waterCurvePoints";
    internal const string WaterPumpCurvesTable = "waterPumpCurves";
    internal const string WaterSimpleControlsTable = "waterSimpleControls";
    internal const string WaterRuleBasedControlsTable = "waterRuleBasedControls";
    internal const string WaterSystemHeadCurveOptionsTable = "waterSystemHeadCurveOptions";
    /// <summary>
    /// Used both as a table key and as the target of "runoptions" when the request's domain is
    /// sewer.
    /// </summary>
    internal const string SewerRunOptionsTable = "sewerRunOptions";
    internal const string SewerGeneralTable = "sewerGeneral";
    internal const string SewerDatesTable = "sewerDates";
    internal const string SewerTimeStepsTable = "sewerTimeSteps";
    internal const string SewerDynamicWaveTable = "sewerDynamicWave";
    internal const string SewerImplicitFsgiTable = "sewerImplicitFsgi";
    internal const string SewerInterfaceFilesTable = "sewerInterfaceFiles";
    internal const string SewerEventsTable = "sewerEvents";
    internal const string SewerClimatologyTable = "sewerClimatology";
    internal const string SewerAquifersTable = "sewerAquifers";
    internal const string SewerSnowPacksTable = "sewerSnowPacks";
    internal const string SewerUnitHydrographsTable = "sewerUnitHydrographs";
    internal const string SewerLidControlsTable = "sewerLidControls";
    internal const string SewerStreetsTable = "sewerStreets";
    internal const string SewerInletsTable = "sewerInlets";
    internal const string SewerTransectsTable = "sewerTransects";
    internal const string SewerControlsTable = "sewerControls";
    internal const string SewerPollutantsTable = "sewerPollutants";
    internal const string SewerLandUsesTable = "sewerLandUses";
    internal const string SewerH2STable = "sewerH2S";
    internal const string SewerCurvesTable = "sewerCurves";
    internal const string SewerCurvePointsTable = "sewerCurvePoints";
    internal const string SewerPumpCurvesTable = "sewerPumpCurves";
    internal const string SewerRatingCurvesTable = "sewerRatingCurves";
    internal const string SewerStorageCurvesTable = "sewerStorageCurves";
    internal const string SewerTimeSeriesTable = "sewerTimeSeries";
    internal const string SewerTimeSeriesValuesTable = "sewerTimeSeriesValues";
    internal const string SewerPatternsTable = "sewerPatterns";
    internal const string SewerPatternValuesTable = "sewerPatternValues";

    /// <summary>
    /// Every lookup that reaches outside this class goes through this source: context resolution,
    /// defect codes, rehab costs and the generic model rows keyed by table name.
    /// </summary>
    private readonly IAssetReferenceDataSource _source;

    /// <summary>
    /// Wires in AssetServiceReferenceDataSource as the default source. The other constructor lets
    /// callers supply a different one.
    /// </summary>
    public AssetReferenceDataService()
        : this(new AssetServiceReferenceDataSource())
    {
    }

    /// <summary>
    /// Rejects a null source at construction, so later calls can use _source without checking it.
    /// </summary>
    public AssetReferenceDataService(IAssetReferenceDataSource source)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
    }

    /// <summary>
    /// Lists the tables visible for a domain, or only the one named table when Table is given. A
    /// blank Table lists every table that applies, so the only not-ready outcomes are a null
    /// request or a named table that either is unknown or is filtered out by the domain. Context
    /// problems do not fail the result. Each item instead carries its own QueryReady flag and
    /// NotReadyReason.
    /// </summary>
    public AssetReferenceRegistryResult GetReferenceRegistry(AssetReferenceRegistryRequest request)
    {
        if (request == null)
        {
            return NotReadyRegistry(null, null, "AssetReferenceRegistryRequest is required.");
        }

        // A blank Table normalizes to null, which turns off the name filter below. An unknown name
        // comes back trimmed and simply matches nothing.
        var requestedTable = NormalizeTable(request.Table, request.AssetDomain);
        var tables = ReferenceTables()
            .Where(table => TableAppliesToDomain(table, request.AssetDomain))
            .Where(table => requestedTable == null || string.Equals(table.Table, requestedTable, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // Context is resolved once per listed table, so the source's ResolveContext runs once for
        // each listed table that needs asset context, while model tables get a locally built,
        // always-ready context.
        var descriptors = tables
            .Select(table => ToRegistryItem(table, ResolveContext(request.AssetDomain, request.AssetType, request.ScenarioName, table)))
            .ToList();
        // This covers both an unrecognized name and a real table that is hidden by the domain
        // check, for example "waterCurves" with assetDomain "sewer". Both produce the same
        // "Unsupported" message.
        if (requestedTable != null && descriptors.Count == 0)
        {
            return NotReadyRegistry(
                request.AssetDomain,
                request.AssetType,
                $"Unsupported reference table '{request.Table}'.");
        }

        // UsedActiveAssetTypeDefault and its warning come from the request here, not from the
        // resolved contexts: they are set when any listed table needs asset context and assetType
        // is blank. Provenance always names the defect-code and R&R sources, even when only a
        // model table is listed.
        return new AssetReferenceRegistryResult
        {
            Ready = true,
            AssetDomain = request.AssetDomain ?? string.Empty,
            AssetType = request.AssetType ?? string.Empty,
            ScenarioName = ResolveScenarioName(request.ScenarioName),
            ScenarioSensitive = tables.Any(table => table.ScenarioSensitive),
            SourceName = "AssetService and ModelService reference sources",
            Tables = descriptors,
            UsedActiveAssetTypeDefault = tables.Any(table => table.RequiresAssetContext)
                && string.IsNullOrWhiteSpace(request.AssetType),
            Warnings = tables.Any(table => table.RequiresAssetContext)
                && string.IsNullOrWhiteSpace(request.AssetType)
                ? new List<string> { "assetType was not supplied; source context defaulted to AssetRegInfo.GetActiveAssetType()." }
                : new List<string>(),
            Provenance = Provenance(
                    "AssetService.GetDefectCodes",
                    "Defect code reference registry")
                .Concat(Provenance(
                    "AssetService.GetRehabCosts",
                    "R&R cost reference registry"))
                .ToList()
        };
    }

    /// <summary>
    /// Describes the fields of one table. The order of checks matters: descriptor lookup, then the
    /// domain check, then context. Each failure returns its own reason, and only the context
    /// failure carries the scenario name from the context.
    /// </summary>
    public AssetReferenceMetadataResult GetReferenceMetadata(AssetReferenceMetadataRequest request)
    {
        if (request == null)
        {
            return NotReadyMetadata(null, null, string.Empty, "AssetReferenceMetadataRequest is required.");
        }

        // A blank Table normalizes to null. ResolveDescriptor then finds nothing, because no key
        // equals null, and the call falls into the "Unsupported" branch.
        var normalizedTable = NormalizeTable(request.Table, request.AssetDomain);
        var descriptor = ResolveDescriptor(normalizedTable);
        if (descriptor == null)
        {
            return NotReadyMetadata(
                request.AssetDomain,
                request.AssetType,
                request.Table,
                $"Unsupported reference table '{request.Table}'.");
        }

        // Stops an explicit water table from being described under a sewer domain, and the
        // reverse. The defect and R&R tables pass for any domain.
        if (!TableAppliesToDomain(descriptor, request.AssetDomain))
        {
            return NotReadyMetadata(
                request.AssetDomain,
                request.AssetType,
                descriptor.Table,
                $"Reference table '{descriptor.Table}' is not available for assetDomain '{request.AssetDomain}'.");
        }

        // For the two asset tables this can fail, for example when the source cannot resolve the
        // asset type. Model-table contexts are always ready.
        var context = ResolveContext(request.AssetDomain, request.AssetType, request.ScenarioName, descriptor);
        if (!context.Ready)
        {
            return NotReadyMetadata(
                request.AssetDomain,
                request.AssetType,
                descriptor.Table,
                context.Reason ?? "Asset reference source is not ready.",
                context.ScenarioName);
        }

        // DefaultProjectionFields and VisibleFields are built from the same list and always match.
        // RawFields holds every property left out of that list.
        var fields = BuildFields(descriptor);
        return new AssetReferenceMetadataResult
        {
            Ready = true,
            AssetDomain = context.AssetDomain,
            AssetType = context.AssetType,
            AssetTypeId = context.AssetTypeId,
            AssetTypeName = context.AssetTypeName,
            Table = descriptor.Table,
            DisplayName = descriptor.DisplayName,
            SourceName = descriptor.SourceName,
            ScenarioName = context.ScenarioName,
            ScenarioSensitive = descriptor.ScenarioSensitive,
            Fields = fields,
            DefaultProjectionFields = GetVisibleFieldNames(descriptor).ToList(),
            VisibleFields = GetVisibleFieldNames(descriptor).ToList(),
            RawFields = fields.Where(field => !field.Visible).Select(field => field.Name).ToList(),
            UsedActiveAssetTypeDefault = context.UsedActiveAssetTypeDefault,
            Warnings = context.UsedActiveAssetTypeDefault
                ? new List<string> { "assetType was not supplied; source context defaulted to AssetRegInfo.GetActiveAssetType()." }
                : new List<string>(),
            Provenance = Provenance(descriptor.SourceName, $"{descriptor.DisplayName} metadata from {descriptor.SourceType.Name} public properties")
        };
    }

    /// <summary>
    /// Returns one page of rows. Offset and limit are normalized before any check, so every
    /// not-ready result reports the values that would have been used. The only exception is a null
    /// request, which reports 0 and 100 directly.
    /// </summary>
    public AssetReferenceRowsResult GetReferenceRows(AssetReferenceRowsRequest request)
    {
        if (request == null)
        {
            return NotReadyRows(null, null, string.Empty, 0, 100, "AssetReferenceRowsRequest is required.");
        }

        var normalizedTable = NormalizeTable(request.Table, request.AssetDomain);
        var descriptor = ResolveDescriptor(normalizedTable);
        // A negative offset is clamped to 0. Requests with offset 0 can still come back Partial
        // when they are truncated.
        var offset = Math.Max(0, request.Offset);
        // For example, a limit of 0 becomes 100 and a limit of 5000 becomes 1000; see
        // NormalizeLimit.
        var limit = NormalizeLimit(request.Limit);
        if (descriptor == null)
        {
            return NotReadyRows(
                request.AssetDomain,
                request.AssetType,
                request.Table,
                offset,
                limit,
                $"Unsupported reference table '{request.Table}'.");
        }

        if (!TableAppliesToDomain(descriptor, request.AssetDomain))
        {
            return NotReadyRows(
                request.AssetDomain,
                request.AssetType,
                descriptor.Table,
                offset,
                limit,
                $"Reference table '{descriptor.Table}' is not available for assetDomain '{request.AssetDomain}'.");
        }

        var context = ResolveContext(request.AssetDomain, request.AssetType, request.ScenarioName, descriptor);
        if (!context.Ready)
        {
            return NotReadyRows(
                request.AssetDomain,
                request.AssetType,
                descriptor.Table,
                offset,
                limit,
                context.Reason ?? "Asset reference source is not ready.",
                context.ScenarioName);
        }

        // The allowed names are every public property of the source type, matched
        // case-insensitively. Requested fields, additional fields and filter fields may name
        // hidden "raw" properties as well as visible ones.
        var fields = BuildFields(descriptor);
        var fieldNames = fields.Select(field => field.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The checks short-circuit, so fieldError holds the message from the first one that fails:
        // Fields, then AdditionalFields, then Filters.
        if (!ValidateRequestedFields(request.Fields, fieldNames, out var fieldError)
            || !ValidateRequestedFields(request.AdditionalFields, fieldNames, out fieldError)
            || !ValidateFilters(request.Filters, fieldNames, out fieldError))
        {
            return NotReadyRows(
                request.AssetDomain,
                request.AssetType,
                descriptor.Table,
                offset,
                limit,
                fieldError,
                context.ScenarioName);
        }

        // Picks where the items come from. Defect codes and rehab costs come from the source with
        // the resolved asset context. The two run-option tables are the fixed section lists built
        // in this class, so the scenario never changes them. Every other table is fetched from the
        // source by its canonical key. Items are treated as plain objects because ToRawRow reads
        // them only through the descriptor's property list.
        var items = descriptor.Table switch
        {
            DefectCodeTable => _source.GetDefectCodes(context).Cast<object>().ToList(),
            RehabCostTable => _source.GetRehabCosts(context).Cast<object>().ToList(),
            WaterRunOptionsTable => WaterRunOptionSections().Cast<object>().ToList(),
            SewerRunOptionsTable => SewerRunOptionSections().Cast<object>().ToList(),
            _ => _source.GetModelReferenceRows(descriptor.Table, context).ToList()
        };
        // Single-object option tables, such as hydraulics or sewer dates, are flagged
        // RequiresSourceRow. For them an empty result means the scenario has no such section, so
        // it is reported as not ready. Tables without the flag return Ready with zero rows.
        if (descriptor.RequiresSourceRow && items.Count == 0)
        {
            return NotReadyRows(
                request.AssetDomain,
                request.AssetType,
                descriptor.Table,
                offset,
                limit,
                $"{descriptor.SourceName} is not available for scenario '{context.ScenarioName}'.",
                context.ScenarioName);
        }

        // Every row is flattened over all properties, not just the projected ones, so filters can
        // match fields that the response will not show.
        var rawRows = items
            .Select(item => ToRawRow(item, descriptor.Properties))
            .ToList();
        // Field names were validated above, so the only error left here is an unsupported
        // operator.
        var filtered = ApplyFilters(rawRows, request.Filters, out var filterError);
        if (filterError != null)
        {
            return NotReadyRows(
                request.AssetDomain,
                request.AssetType,
                descriptor.Table,
                offset,
                limit,
                filterError,
                context.ScenarioName);
        }

        // Decides which columns each row keeps. Explicit Fields win, then raw view mode, then
        // visible fields plus additional fields; see ResolveProjection.
        var projectedFieldNames = ResolveProjection(descriptor, request, fieldNames);
        // Metadata follows the property order of the source type, not the order in which fields
        // were requested.
        var projectedMetadata = fields.Where(field => projectedFieldNames.Contains(field.Name, StringComparer.OrdinalIgnoreCase)).ToList();
        // Taking one row more than the limit shows whether anything lies beyond this page. For
        // example, with 150 filtered rows, offset 0 and limit 100, 101 rows are taken, truncated
        // is true and the page is cut back to 100. With offset 100, only 50 remain and truncated
        // is false.
        var outputTake = limit + 1;
        var selectedRows = filtered
            .Skip(offset)
            .Take(outputTake)
            .ToList();
        var truncated = selectedRows.Count > limit;
        if (truncated)
        {
            selectedRows = selectedRows.Take(limit).ToList();
        }

        var projectedRows = selectedRows
            .Select(row => ProjectRow(row, projectedFieldNames))
            .Cast<IReadOnlyDictionary<string, object>>()
            .ToList();

        // TotalAvailable counts rows after filtering but before paging. Partial is true when this
        // page does not cover every filtered row: for example, offset 100 with 50 rows returned
        // gives Partial true even though Truncated is false. Field metadata is sent only when
        // IncludeMetadata is set.
        return new AssetReferenceRowsResult
        {
            Ready = true,
            AssetDomain = context.AssetDomain,
            AssetType = context.AssetType,
            AssetTypeId = context.AssetTypeId,
            AssetTypeName = context.AssetTypeName,
            Table = descriptor.Table,
            DisplayName = descriptor.DisplayName,
            SourceName = descriptor.SourceName,
            ScenarioName = context.ScenarioName,
            ScenarioSensitive = descriptor.ScenarioSensitive,
            Offset = offset,
            Limit = limit,
            Returned = projectedRows.Count,
            TotalAvailable = filtered.Count,
            Truncated = truncated,
            Partial = truncated || offset > 0 || projectedRows.Count < filtered.Count,
            Fields = request.IncludeMetadata ? projectedMetadata : new List<AssetFieldMetadata>(),
            Rows = projectedRows,
            UsedActiveAssetTypeDefault = context.UsedActiveAssetTypeDefault,
            Warnings = context.UsedActiveAssetTypeDefault
                ? new List<string> { "assetType was not supplied; source context defaulted to AssetRegInfo.GetActiveAssetType()." }
                : new List<string>(),
            Provenance = Provenance(
                descriptor.SourceName,
                $"{descriptor.DisplayName} rows from existing reference source")
        };
    }

    /// <summary>
    /// Builds one registry entry from a descriptor and its resolved context. Model-table contexts
    /// use -1 as the asset type id, and it is reported as null. SupportedFilters lists the four
    /// operator spellings that NormalizeOperator accepts, which fold to three operators.
    /// SupportedSorts is empty because the rows path applies no ordering beyond the order the
    /// source returns.
    /// </summary>
    private static AssetReferenceTableRegistryItem ToRegistryItem(
        ReferenceTableDescriptor descriptor,
        AssetReferenceSourceContext context)
    {
        var fields = BuildFields(descriptor);
        var rawFields = fields.Where(field => !field.Visible).Select(field => field.Name).ToList();
        return new AssetReferenceTableRegistryItem
        {
            Table = descriptor.Table,
            DisplayName = descriptor.DisplayName,
            SourceName = descriptor.SourceName,
            AssetDomain = context.AssetDomain,
            AssetType = context.AssetType,
            AssetTypeId = context.AssetTypeId < 0 ? null : context.AssetTypeId,
            AssetTypeName = context.AssetTypeName,
            QueryReady = context.Ready,
            NotReadyReason = context.Ready ? null : context.Reason,
            RequiredArguments = new List<string> { "table" },
            SupportedFilters = new List<string> { "eq", "equals", "contains", "startsWith" },
            SupportedSorts = new List<string>(),
            DefaultProjectionFields = GetVisibleFieldNames(descriptor).ToList(),
            VisibleFields = GetVisibleFieldNames(descriptor).ToList(),
            RawFields = rawFields,
            ProjectableFields = fields.Select(field => field.Name).ToList()
        };
    }

    /// <summary>
    /// Builds the whole catalog on every call, including reflection over each source type in
    /// CreateDescriptor, and the array order is the order the registry lists tables in. Only the
    /// defect and R&amp;R tables need asset context. Every model table is scenario sensitive.
    /// Single-object option sections and the system head curve options need a source row. An empty
    /// default-field array means "show browsable properties".
    /// </summary>
    private static IReadOnlyList<ReferenceTableDescriptor> ReferenceTables()
    {
        return new[]
        {
            CreateDescriptor(
                DefectCodeTable,
                "Defect Code",
                "AssetService.GetDefectCodes",
                typeof(DefectCode),
                new[] { "Code", "Description", "DefectType", "DefaultScore", "RehabMethod" },
                requiresAssetContext: true),
            CreateDescriptor(
                RehabCostTable,
                "R&R Cost",
                "AssetService.GetRehabCosts",
                typeof(CyneTra.Core.Rehab.RehabCost),
                new[] { "Name", "Description", "AssetMaterial", "CostOption", "CostEach", "CostPerSize", "CostPerLength", "SetupCost", "MaterialCost", "LaborCost" },
                requiresAssetContext: true),
            CreateDescriptor(
                WaterRunOptionsTable,
                "Water Run Options",
                "ModelService.ModelInfo run option sections",
                typeof(ModelOptionSection),
                new[] { "Table", "DisplayName", "AssetDomain", "SourceName" },
                scenarioSensitive: true),
            CreateDescriptor(
                WaterHydraulicsTable,
                "Water Hydraulics",
                "ModelService.ModelInfo.OptionHydraulic",
                typeof(CyneTra.Core.Water.OptionHydraulic),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                WaterQualityTable,
                "Water Quality",
                "ModelService.ModelInfo.OptionQuality",
                typeof(CyneTra.Core.Water.OptionQuality),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                WaterReactionTable,
                "Water Reaction",
                "ModelService.ModelInfo.OptionReaction",
                typeof(CyneTra.Core.Water.OptionReaction),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                WaterTimesTable,
                "Water Times",
                "ModelService.ModelInfo.OptionTime",
                typeof(CyneTra.Core.Water.OptionTime),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                WaterEnergyTable,
                "Water Energy",
                "ModelService.ModelInfo.OptionEnergy",
                typeof(CyneTra.Core.Water.OptionEnergy),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                WaterPatternsTable,
                "Water Patterns",
                "ModelService.ModelInfo.Patterns",
                typeof(CyneTra.Core.Water.Pattern),
                new[] { "ID", "Description", "Tag", "Type" },
                scenarioSensitive: true),
            CreateDescriptor(
                WaterPatternValuesTable,
                "Water Pattern Values",
                "ModelService.ModelInfo.Patterns Values",
                typeof(CyneTra.Core.Water.PatternDataRec),
                new[] { "ID", "Seq", "Multiplier" },
                scenarioSensitive: true),
            CreateDescriptor(
                WaterCurvesTable,
                "Water Curves",
                "ModelService.ModelInfo.Curves",
                typeof(CyneTra.Core.Water.Curve),
                new[] { "ID", "Description", "Tag", "Type" },
                scenarioSensitive: true),
            CreateDescriptor(
                WaterCurvePointsTable,
                "Water Curve Points",
                "ModelService.ModelInfo.Curves Values",
                typeof(ReferenceCurvePoint),
                new[] { "ID", "Type", "Seq", "X", "Y" },
                scenarioSensitive: true),
            CreateDescriptor(
                WaterPumpCurvesTable,
                "Water Pump Curves",
                "ModelService.ModelInfo.Curves filtered by WaterCurveType.Pump",
                typeof(CyneTra.Core.Water.Curve),
                new[] { "ID", "Description", "Tag", "Type" },
                scenarioSensitive: true),
            CreateDescriptor(
                WaterSimpleControlsTable,
                "Water Simple Controls",
                "ModelService.ModelInfo.Controls",
                typeof(CyneTra.Core.Water.Control),
                new[] { "AssetId", "ControlType", "Setting", "NodeId", "NodeSetting", "Hours", "Statement" },
                scenarioSensitive: true),
            CreateDescriptor(
                WaterRuleBasedControlsTable,
                "Water Rule-Based Controls",
                "ModelService.ModelInfo.RuleBasedControls",
                typeof(RuleBasedControlText),
                new[] { "Text" },
                scenarioSensitive: true),
            CreateDescriptor(
                WaterSystemHeadCurveOptionsTable,
                "Water System Head Curve Options",
                "ModelService.ModelInfo.OptionSystemCurve",
                typeof(CyneTra.Core.Water.OptionSystemCurve),
                new[] { "PumpID", "MaxFlow", "MaxInterval" },
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                SewerRunOptionsTable,
                "Sewer Run Options",
                "ModelService.SWMMModelInfo run option sections",
                typeof(ModelOptionSection),
                new[] { "Table", "DisplayName", "AssetDomain", "SourceName" },
                scenarioSensitive: true),
            CreateDescriptor(
                SewerGeneralTable,
                "Sewer General",
                "ModelService.SWMMModelInfo.OptionSimulation.OptionGeneral",
                typeof(CyneTra.Core.SWMM.OptionGeneral),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                SewerDatesTable,
                "Sewer Dates",
                "ModelService.SWMMModelInfo.OptionSimulation.OptionDates",
                typeof(CyneTra.Core.SWMM.OptionDates),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                SewerTimeStepsTable,
                "Sewer Time Steps",
                "ModelService.SWMMModelInfo.OptionSimulation.OptionTimeSteps",
                typeof(CyneTra.Core.SWMM.OptionTimeSteps),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                SewerDynamicWaveTable,
                "Sewer Dynamic Wave",
                "ModelService.SWMMModelInfo.OptionSimulation.OptionDynamicWave",
                typeof(CyneTra.Core.SWMM.OptionDynamicWave),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                SewerImplicitFsgiTable,
                "Sewer Implicit FSGI",
                "ModelService.SWMMModelInfo.OptionSimulation.OptionImplicit",
                typeof(CyneTra.Core.SWMM.OptionImplicit),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                SewerInterfaceFilesTable,
                "Sewer Interface Files",
                "ModelService.SWMMModelInfo.InterfaceFiles",
                typeof(CyneTra.Editor.SWMM.InterfaceFile),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerEventsTable,
                "Sewer Events",
                "ModelService.SWMMModelInfo.TimeEvents",
                typeof(CyneTra.Editor.SWMM.TimeEvent),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerClimatologyTable,
                "Sewer Climatology",
                "ModelService.SWMMModelInfo.Climatology",
                typeof(CyneTra.Editor.SWMM.Climatology),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                SewerAquifersTable,
                "Sewer Aquifers",
                "ModelService.SWMMModelInfo.Aquifers",
                typeof(CyneTra.Editor.SWMM.Aquifer),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerSnowPacksTable,
                "Sewer Snow Packs",
                "ModelService.SWMMModelInfo.SnowPacks",
                typeof(CyneTra.Editor.SWMM.SnowPack),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerUnitHydrographsTable,
                "Sewer Unit Hydrographs",
                "ModelService.SWMMModelInfo.UHGroups",
                typeof(CyneTra.Editor.SWMM.UHDataRec),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerLidControlsTable,
                "Sewer LID Controls",
                "ModelService.SWMMModelInfo.LIDControls",
                typeof(CyneTra.Editor.SWMM.LIDControl),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerStreetsTable,
                "Sewer Streets",
                "ModelService.SWMMModelInfo.Streets",
                typeof(CyneTra.Editor.SWMM.Street),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerInletsTable,
                "Sewer Inlets",
                "ModelService.SWMMModelInfo.Inlets",
                typeof(CyneTra.Editor.SWMM.Inlet),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerTransectsTable,
                "Sewer Transects",
                "ModelService.SWMMModelInfo.Transects",
                typeof(CyneTra.Editor.SWMM.Transect),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerControlsTable,
                "Sewer Controls",
                "ModelService.SWMMModelInfo.RuleBasedControls",
                typeof(RuleBasedControlText),
                new[] { "Text" },
                scenarioSensitive: true),
            CreateDescriptor(
                SewerPollutantsTable,
                "Sewer Pollutants",
                "ModelService.SWMMModelInfo.Pollutants",
                typeof(CyneTra.Editor.SWMM.Pollutant),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerLandUsesTable,
                "Sewer Land Uses",
                "ModelService.SWMMModelInfo.Landuses",
                typeof(CyneTra.Editor.SWMM.Landuse),
                Array.Empty<string>(),
                scenarioSensitive: true),
            CreateDescriptor(
                SewerH2STable,
                "Sewer H2S",
                "ModelService.SWMMModelInfo.H2S",
                typeof(CyneTra.Editor.SWMM.H2S),
                Array.Empty<string>(),
                requiresSourceRow: true,
                scenarioSensitive: true),
            CreateDescriptor(
                SewerCurvesTable,
                "Sewer Curves",
                "ModelService.SWMMModelInfo.Curves",
                typeof(CyneTra.Editor.SWMM.Curve),
                new[] { "AssetId", "Description", "Tag", "Type", "PumpType" },
                scenarioSensitive: true),
            CreateDescriptor(
                SewerCurvePointsTable,
                "Sewer Curve Points",
                "ModelService.SWMMModelInfo.Curves Values",
                typeof(ReferenceCurvePoint),
                new[] { "ID", "Type", "Seq", "X", "Y" },
                scenarioSensitive: true),
            CreateDescriptor(
                SewerPumpCurvesTable,
                "Sewer Pump Curves",
                "ModelService.SWMMModelInfo.Curves filtered by CurveType.PUMP",
                typeof(CyneTra.Editor.SWMM.Curve),
                new[] { "AssetId", "Description", "Tag", "Type", "PumpType" },
                scenarioSensitive: true),
            CreateDescriptor(
                SewerRatingCurvesTable,
                "Sewer Rating Curves",
                "ModelService.SWMMModelInfo.Curves filtered by CurveType.RATING",
                typeof(CyneTra.Editor.SWMM.Curve),
                new[] { "AssetId", "Description", "Tag", "Type", "PumpType" },
                scenarioSensitive: true),
            CreateDescriptor(
                SewerStorageCurvesTable,
                "Sewer Storage Curves",
                "ModelService.SWMMModelInfo.Curves filtered by CurveType.STORAGE",
                typeof(CyneTra.Editor.SWMM.Curve),
                new[] { "AssetId", "Description", "Tag", "Type", "PumpType" },
                scenarioSensitive: true),
            CreateDescriptor(
                SewerTimeSeriesTable,
                "Sewer Time Series",
                "ModelService.SWMMModelInfo.TimeSeries",
                typeof(CyneTra.Editor.SWMM.TimeSeries),
                new[] { "AssetId", "File", "UseFile", "Tag" },
                scenarioSensitive: true),
            CreateDescriptor(
                SewerTimeSeriesValuesTable,
                "Sewer Time Series Values",
                "ModelService.SWMMModelInfo.TimeSeries Values",
                typeof(ReferenceTimeSeriesPoint),
                new[] { "ID", "Seq", "Date", "Time", "Value" },
                scenarioSensitive: true),
            CreateDescriptor(
                SewerPatternsTable,
                "Sewer Patterns",
                "ModelService.SWMMModelInfo.Patterns",
                typeof(CyneTra.Editor.SWMM.Pattern),
                new[] { "AssetId", "Description", "Tag", "Type" },
                scenarioSensitive: true),
            CreateDescriptor(
                SewerPatternValuesTable,
                "Sewer Pattern Values",
                "ModelService.SWMMModelInfo.Patterns Values",
                typeof(CyneTra.Editor.SWMM.PatternDataRec),
                new[] { "ID", "Seq", "Multiplier" },
                scenarioSensitive: true)
        };
    }

    /// <summary>
    /// Matches the normalized name against the catalog keys case-insensitively, so "WATERCURVES"
    /// and "waterCurves" find the same entry. A null or unknown name returns null.
    /// </summary>
    private static ReferenceTableDescriptor ResolveDescriptor(string table)
    {
        return ReferenceTables().FirstOrDefault(item =>
            string.Equals(item.Table, table, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Decides whether a table may be used with a requested domain. A blank domain allows
    /// everything, and tables that need asset context are allowed under any domain. Otherwise the
    /// table's key prefix must equal the trimmed domain. For example, "sewerH2S" passes with "
    /// Sewer " and fails with "water". With domain "gas", only the defect and R&amp;R tables
    /// remain.
    /// </summary>
    private static bool TableAppliesToDomain(ReferenceTableDescriptor descriptor, string assetDomain)
    {
        if (string.IsNullOrWhiteSpace(assetDomain) || descriptor.RequiresAssetContext)
        {
            return true;
        }

        var tableDomain = InferAssetDomain(descriptor.Table);
        return string.IsNullOrWhiteSpace(tableDomain)
               || string.Equals(tableDomain, assetDomain.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Takes a snapshot of the source type's property descriptors once per descriptor. That list
    /// then drives field metadata, the raw row keys and the set of valid field names.
    /// </summary>
    private static ReferenceTableDescriptor CreateDescriptor(
        string table,
        string displayName,
        string sourceName,
        Type sourceType,
        IReadOnlyList<string> defaultFields,
        bool requiresAssetContext = false,
        bool requiresSourceRow = false,
        bool scenarioSensitive = false)
    {
        return new ReferenceTableDescriptor(
            table,
            displayName,
            sourceName,
            sourceType,
            TypeDescriptor.GetProperties(sourceType).Cast<PropertyDescriptor>().ToList(),
            defaultFields,
            requiresAssetContext,
            requiresSourceRow,
            scenarioSensitive);
    }

    /// <summary>
    /// Builds the context used for counts, warnings and the scenario name. Asset tables delegate to
    /// the source and then replace its ScenarioName with a non-destructive record copy. Model
    /// tables get a locally built context that is always ready: AssetTypeId is -1, the asset type
    /// is echoed back, and the domain is taken from the request or else inferred from the table
    /// key.
    /// </summary>
    private AssetReferenceSourceContext ResolveContext(string assetDomain, string assetType, string scenarioName, ReferenceTableDescriptor descriptor)
    {
        if (descriptor.RequiresAssetContext)
        {
            var context = _source.ResolveContext(assetDomain, assetType);
            return context with { ScenarioName = ResolveScenarioName(scenarioName) };
        }

        // For example, a blank domain with "sewerInlets" gives "sewer", while an explicit "Water "
        // is trimmed to "Water" and kept in that casing.
        var domain = string.IsNullOrWhiteSpace(assetDomain) ? InferAssetDomain(descriptor.Table) : assetDomain.Trim();
        var scenario = descriptor.ScenarioSensitive ? ResolveScenarioName(scenarioName) : string.Empty;
        return new AssetReferenceSourceContext(
            Ready: true,
            AssetDomain: domain,
            AssetTypeId: -1,
            AssetType: assetType ?? string.Empty,
            AssetTypeName: string.Empty,
            UsedActiveAssetTypeDefault: false,
            Reason: null,
            ScenarioName: scenario);
    }

    /// <summary>
    /// Passes the requested name together with the active scenario of the AssetService singleton to
    /// AssetDataService.ResolveScenarioName. The null-conditional chain passes null when there is
    /// no instance or no registry info.
    /// </summary>
    private static string ResolveScenarioName(string scenarioName)
    {
        return AssetDataService.ResolveScenarioName(
            scenarioName,
            global::CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario);
    }

    /// <summary>
    /// Reads the domain from the key prefix, ignoring case: "waterTimes" gives "water",
    /// "sewerDates" gives "sewer", and "defectCode" or "rehabCost" gives an empty string.
    /// </summary>
    private static string InferAssetDomain(string table)
    {
        return table.StartsWith("water", StringComparison.OrdinalIgnoreCase)
            ? "water"
            : table.StartsWith("sewer", StringComparison.OrdinalIgnoreCase) ? "sewer" : string.Empty;
    }

    /// <summary>
    /// Makes one metadata entry per source property, in property order. A missing display name, or
    /// one equal to the property name, is replaced with AssetFieldDisplay.HumanizeFieldName.
    /// Visible fields keep their property category, except that a blank category or the "Misc"
    /// category (the usual PropertyDescriptor default) becomes "default". Hidden fields are always
    /// put in the "raw" category. The visibility flag and the source type's name are passed along
    /// with each entry.
    /// </summary>
    private static List<AssetFieldMetadata> BuildFields(ReferenceTableDescriptor descriptor)
    {
        var visibleFields = GetVisibleFieldNames(descriptor).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return descriptor.Properties
            .Select(property => new AssetFieldMetadata(
                property.Name,
                string.IsNullOrWhiteSpace(property.DisplayName) || string.Equals(property.DisplayName, property.Name, StringComparison.Ordinal)
                    ? AssetFieldDisplay.HumanizeFieldName(property.Name)
                    : property.DisplayName,
                visibleFields.Contains(property.Name)
                    ? string.IsNullOrWhiteSpace(property.Category) || string.Equals(property.Category, "Misc", StringComparison.OrdinalIgnoreCase) ? "default" : property.Category
                    : "raw",
                visibleFields.Contains(property.Name),
                null,
                descriptor.SourceType.Name,
                true))
            .ToList();
    }

    /// <summary>
    /// An explicit default list is returned as given, without checking it against the properties.
    /// ProjectRow simply skips any name that has no matching row key. Without such a list, every
    /// browsable property is visible.
    /// </summary>
    private static IReadOnlyList<string> GetVisibleFieldNames(ReferenceTableDescriptor descriptor)
    {
        if (descriptor.DefaultFields.Count > 0)
        {
            return descriptor.DefaultFields.ToList();
        }

        return descriptor.Properties
            .Where(property => property.IsBrowsable)
            .Select(property => property.Name)
            .ToList();
    }

    /// <summary>
    /// Reads every descriptor property from the item into a case-insensitive dictionary, so later
    /// lookups by field name ignore case.
    /// </summary>
    private static Dictionary<string, object> ToRawRow(object item, IReadOnlyList<PropertyDescriptor> properties)
    {
        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var property in properties)
        {
            try
            {
                // Enum values are stored by name through NormalizeValue, so both filters and
                // output see text such as the member name rather than a number.
                row[property.Name] = NormalizeValue(property.GetValue(item));
            }
            catch
            {
                // A getter that throws leaves this column null instead of failing the whole
                // request, and that null then compares as an empty string in MatchesFilter.
                row[property.Name] = null;
            }
        }

        return row;
    }

    /// <summary>
    /// Returns column names in priority order. A non-empty Fields list is used as given, and
    /// AdditionalFields is ignored. Raw view mode returns every property name and also ignores
    /// AdditionalFields. Otherwise the visible names are used, with additional names appended when
    /// they are not already present, ignoring case. For example, visible [ID, Seq, Multiplier] plus
    /// additional ["seq", "Tag"] gives [ID, Seq, Multiplier, Tag].
    /// </summary>
    private static IReadOnlyList<string> ResolveProjection(
        ReferenceTableDescriptor descriptor,
        AssetReferenceRowsRequest request,
        ISet<string> fieldNames)
    {
        if (request.Fields != null && request.Fields.Count > 0)
        {
            // Names keep the caller's casing, so the projected row keys use the requested spelling
            // even though lookups into the raw row ignore case.
            return request.Fields.ToList();
        }

        if (string.Equals(request.ViewMode, "raw", StringComparison.OrdinalIgnoreCase))
        {
            return fieldNames.ToList();
        }

        var fields = GetVisibleFieldNames(descriptor).ToList();
        if (request.AdditionalFields != null && request.AdditionalFields.Count > 0)
        {
            foreach (var field in request.AdditionalFields)
            {
                if (!fields.Contains(field, StringComparer.OrdinalIgnoreCase))
                {
                    fields.Add(field);
                }
            }
        }

        return fields;
    }

    /// <summary>
    /// Copies only the requested columns into a new case-insensitive dictionary. A name without a
    /// key in the row is left out rather than set to null.
    /// </summary>
    private static Dictionary<string, object> ProjectRow(
        IReadOnlyDictionary<string, object> row,
        IReadOnlyList<string> fields)
    {
        var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var field in fields)
        {
            if (row.TryGetValue(field, out var value))
            {
                result[field] = value;
            }
        }

        return result;
    }

    /// <summary>
    /// Filters are combined with AND. Each one narrows the deferred sequence, and the result is
    /// materialized once at the end. An unsupported operator anywhere in the list returns an empty
    /// list with an error, even when earlier filters were fine.
    /// </summary>
    private static List<IReadOnlyDictionary<string, object>> ApplyFilters(
        IReadOnlyList<IReadOnlyDictionary<string, object>> rows,
        IReadOnlyList<AssetDataFilter> filters,
        out string error)
    {
        error = null;
        if (filters == null || filters.Count == 0)
        {
            // With no filters, the rows are still copied into a new list so that the caller always
            // gets a List.
            return rows.ToList();
        }

        IEnumerable<IReadOnlyDictionary<string, object>> filtered = rows.AsEnumerable();
        foreach (var filter in filters)
        {
            var op = NormalizeOperator(filter.Operator);
            // Only the three normalized operators pass. "equals" has already been folded into
            // "eq", and anything else, such as "=" or "gt", is rejected.
            if (op != "eq" && op != "contains" && op != "startswith")
            {
                error = $"Unsupported reference filter operator '{filter.Operator}'.";
                return new List<IReadOnlyDictionary<string, object>>();
            }

            filtered = filtered.Where(row => MatchesFilter(row, filter.Field, op, filter.Value));
        }

        return filtered.ToList();
    }

    /// <summary>
    /// Compares the invariant-culture text of the row value with the invariant text of the expected
    /// value, ignoring case. A null value becomes an empty string, so "eq" with an empty expected
    /// value matches nulls, and "contains" with an empty value matches every row. For example, a
    /// double 12.5 matches an expected "12.5" or an expected 12.50.
    /// </summary>
    private static bool MatchesFilter(
        IReadOnlyDictionary<string, object> row,
        string field,
        string op,
        object expected)
    {
        // Lookups ignore case because raw rows use a case-insensitive comparer. Validated filter
        // fields are always present, so this branch covers only field names that were not
        // validated.
        if (!row.TryGetValue(field, out var value))
        {
            return false;
        }

        var actual = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        var expectedText = Convert.ToString(expected, CultureInfo.InvariantCulture) ?? string.Empty;
        return op switch
        {
            "eq" => string.Equals(actual, expectedText, StringComparison.OrdinalIgnoreCase),
            "contains" => actual.Contains(expectedText, StringComparison.OrdinalIgnoreCase),
            "startswith" => actual.StartsWith(expectedText, StringComparison.OrdinalIgnoreCase),
            _ => false
        };
    }

    /// <summary>
    /// A null list is accepted, and so is an empty one. Otherwise the first name missing from the
    /// table's property names is reported, ignoring case, and the rest are not checked.
    /// </summary>
    private static bool ValidateRequestedFields(
        IReadOnlyList<string> requestedFields,
        ISet<string> fieldNames,
        out string error)
    {
        error = null;
        if (requestedFields == null)
        {
            return true;
        }

        var unknownField = requestedFields.FirstOrDefault(field => !fieldNames.Contains(field));
        if (unknownField == null)
        {
            return true;
        }

        error = $"Unknown reference field '{unknownField}'.";
        return false;
    }

    /// <summary>
    /// Checks only the field names of filters. Operators are checked later in ApplyFilters, after
    /// the rows have been fetched. A null filter list is accepted.
    /// </summary>
    private static bool ValidateFilters(IReadOnlyList<AssetDataFilter> filters, ISet<string> fieldNames, out string error)
    {
        error = null;
        if (filters == null)
        {
            return true;
        }

        var unknownFilter = filters.FirstOrDefault(filter => !fieldNames.Contains(filter.Field));
        if (unknownFilter != null)
        {
            error = $"Unknown reference filter field '{unknownFilter.Field}'.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Turns loose table text into a catalog key. All characters except letters and digits are
    /// removed and the rest is lowercased, so "R&amp;R Cost" becomes "rrcost" and "Pump-Curves"
    /// becomes "pumpcurves". Bare names shared by both domains resolve to the sewer table only when
    /// the domain is "sewer", and to the water table otherwise. Bare names that exist in one domain
    /// only ignore the domain, so "times" with domain sewer still gives waterTimes, which the
    /// domain check then rejects.
    /// </summary>
    private static string NormalizeTable(string table, string assetDomain = null)
    {
        if (string.IsNullOrWhiteSpace(table))
        {
            return null;
        }

        var normalized = new string(table.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        // Only the exact word "sewer", after trimming and ignoring case, selects sewer variants.
        // Null, "water" or any other text selects water variants.
        var sewerContext = string.Equals(assetDomain?.Trim(), "sewer", StringComparison.OrdinalIgnoreCase);
        // An unknown name falls through to the trimmed original text. ResolveDescriptor then
        // matches nothing, which gives the "Unsupported" message.
        return normalized switch
        {
            "defectcode" or "defectcodes" => DefectCodeTable,
            "rehabcost" or "rehabcosts" or "rrcost" or "rrcosttable" => RehabCostTable,
            "runoptions" => sewerContext ? SewerRunOptionsTable : WaterRunOptionsTable,
            "waterrunoption" or "waterrunoptions" => WaterRunOptionsTable,
            "hydraulic" or "hydraulics" or "waterhydraulic" or "waterhydraulics" => WaterHydraulicsTable,
            "quality" or "waterquality" or "waterqualityoption" or "waterqualityoptions" => WaterQualityTable,
            "reaction" or "reactions" or "waterreaction" or "waterreactions" => WaterReactionTable,
            "time" or "times" or "watertime" or "watertimes" => WaterTimesTable,
            "energy" or "waterenergy" => WaterEnergyTable,
            "pattern" or "patterns" => sewerContext ? SewerPatternsTable : WaterPatternsTable,
            "waterpattern" or "waterpatterns" => WaterPatternsTable,
            "patternvalue" or "patternvalues" => sewerContext ? SewerPatternValuesTable : WaterPatternValuesTable,
            "waterpatternvalue" or "waterpatternvalues" => WaterPatternValuesTable,
            "curve" or "curves" => sewerContext ? SewerCurvesTable : WaterCurvesTable,
            "watercurve" or "watercurves" => WaterCurvesTable,
            "curvepoint" or "curvepoints" => sewerContext ? SewerCurvePointsTable : WaterCurvePointsTable,
            "watercurvepoint" or "watercurvepoints" => WaterCurvePointsTable,
            "pumpcurve" or "pumpcurves" => sewerContext ? SewerPumpCurvesTable : WaterPumpCurvesTable,
            "waterpumpcurve" or "waterpumpcurves" => WaterPumpCurvesTable,
            "simplecontrol" or "simplecontrols" or "watersimplecontrol" or "watersimplecontrols" => WaterSimpleControlsTable,
            "rulebasedcontrol" or "rulebasedcontrols" or "waterrulebasedcontrol" or "waterrulebasedcontrols" => WaterRuleBasedControlsTable,
            "systemheadcurve" or "systemheadcurveoption" or "systemheadcurveoptions"
                or "watersystemheadcurve" or "watersystemheadcurveoption" or "watersystemheadcurveoptions" => WaterSystemHeadCurveOptionsTable,
            "sewerrunoption" or "sewerrunoptions" => SewerRunOptionsTable,
            "general" or "sewergeneral" => SewerGeneralTable,
            "date" or "dates" or "sewerdate" or "sewerdates" => SewerDatesTable,
            "timestep" or "timesteps" or "sewertimestep" or "sewertimesteps" => SewerTimeStepsTable,
            "dynamicwave" or "sewerdynamicwave" => SewerDynamicWaveTable,
            "implicit" or "fsgi" or "implicitfsgi" or "sewerimplicit" or "sewerfsgi" or "sewerimplicitfsgi" => SewerImplicitFsgiTable,
            "interfacefile" or "interfacefiles" or "sewerinterfacefile" or "sewerinterfacefiles" => SewerInterfaceFilesTable,
            "event" or "events" or "timeevent" or "timeevents" or "sewerevent" or "sewerevents" => SewerEventsTable,
            "climatology" or "sewerclimatology" => SewerClimatologyTable,
            "aquifer" or "aquifers" or "seweraquifer" or "seweraquifers" => SewerAquifersTable,
            "snowpack" or "snowpacks" or "sewersnowpack" or "sewersnowpacks" => SewerSnowPacksTable,
            "unithydrograph" or "unithydrographs" or "sewerunithydrograph" or "sewerunithydrographs" => SewerUnitHydrographsTable,
            "lidcontrol" or "lidcontrols" or "sewerlidcontrol" or "sewerlidcontrols" => SewerLidControlsTable,
            "street" or "streets" or "sewerstreet" or "sewerstreets" => SewerStreetsTable,
            "inlet" or "inlets" or "sewerinlet" or "sewerinlets" => SewerInletsTable,
            "transect" or "transects" or "sewertransect" or "sewertransects" => SewerTransectsTable,
            "control" or "controls" => sewerContext ? SewerControlsTable : WaterSimpleControlsTable,
            "sewercontrol" or "sewercontrols" => SewerControlsTable,
            "pollutant" or "pollutants" or "sewerpollutant" or "sewerpollutants" => SewerPollutantsTable,
            "landuse" or "landuses" or "sewerlanduse" or "sewerlanduses" => SewerLandUsesTable,
            "h2s" or "sewerh2s" => SewerH2STable,
            "sewercurve" or "sewercurves" => SewerCurvesTable,
            "sewercurvepoint" or "sewercurvepoints" => SewerCurvePointsTable,
            "sewerpumpcurve" or "sewerpumpcurves" => SewerPumpCurvesTable,
            "ratingcurve" or "ratingcurves" or "sewerratingcurve" or "sewerratingcurves" => SewerRatingCurvesTable,
            "storagecurve" or "storagecurves" or "sewerstoragecurve" or "sewerstoragecurves" => SewerStorageCurvesTable,
            "timeseries" or "sewertimeseries" => SewerTimeSeriesTable,
            "timeseriesvalue" or "timeseriesvalues" or "sewertimeseriesvalue" or "sewertimeseriesvalues" => SewerTimeSeriesValuesTable,
            "sewerpattern" or "sewerpatterns" => SewerPatternsTable,
            "sewerpatternvalue" or "sewerpatternvalues" => SewerPatternValuesTable,
            _ => table.Trim()
        };
    }

    /// <summary>
    /// Removes characters other than letters and digits and lowercases the rest, so "Starts With"
    /// and "starts_with" both become "startswith", and "Equals" becomes "eq". Anything unrecognized
    /// is returned as the original text, for example "=" or "gt", so that ApplyFilters rejects it.
    /// A null operator becomes an empty string.
    /// </summary>
    private static string NormalizeOperator(string op)
    {
        return new string((op ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray()) switch
        {
            "equals" => "eq",
            "startswith" => "startswith",
            "contains" => "contains",
            "eq" => "eq",
            _ => op ?? string.Empty
        };
    }

    /// <summary>
    /// Zero or negative limits default to 100, and everything is capped at 1000. For example, 0
    /// gives 100, 37 gives 37 and 5000 gives 1000.
    /// </summary>
    private static int NormalizeLimit(int limit)
    {
        var normalizedLimit = limit <= 0 ? 100 : limit;
        return Math.Min(Math.Max(normalizedLimit, 1), 1000);
    }

    /// <summary>
    /// Only enum values are changed, and they become their names. Other values, including null,
    /// pass through unchanged.
    /// </summary>
    private static object NormalizeValue(object value)
    {
        return value?.GetType().IsEnum == true ? value.ToString() : value;
    }

    /// <summary>
    /// Wraps one source and detail pair in a new list, which the registry method concatenates for
    /// its two fixed entries.
    /// </summary>
    private static List<AssetDataProvenance> Provenance(string source, string detail)
    {
        return new List<AssetDataProvenance> { new AssetDataProvenance(source, detail) };
    }

    /// <summary>
    /// Rows of the water run-options table. Each row names a queryable option table by its
    /// canonical key and gives its source path. The rows are built here rather than fetched, so
    /// they are the same for every scenario and every call.
    /// </summary>
    private static IReadOnlyList<ModelOptionSection> WaterRunOptionSections()
    {
        return new[]
        {
            new ModelOptionSection(WaterHydraulicsTable, "Hydraulics", "water", "ModelService.ModelInfo.OptionHydraulic"),
            new ModelOptionSection(WaterQualityTable, "Water Quality", "water", "ModelService.ModelInfo.OptionQuality"),
            new ModelOptionSection(WaterReactionTable, "Reactions", "water", "ModelService.ModelInfo.OptionReaction"),
            new ModelOptionSection(WaterTimesTable, "Times", "water", "ModelService.ModelInfo.OptionTime"),
            new ModelOptionSection(WaterEnergyTable, "Energy", "water", "ModelService.ModelInfo.OptionEnergy")
        };
    }

    /// <summary>
    /// Rows of the sewer run-options table. These are seven sections, including interface files and
    /// events, which are list tables with no RequiresSourceRow flag, while the first five are
    /// single-object option sections.
    /// </summary>
    private static IReadOnlyList<ModelOptionSection> SewerRunOptionSections()
    {
        return new[]
        {
            new ModelOptionSection(SewerGeneralTable, "General", "sewer", "ModelService.SWMMModelInfo.OptionSimulation.OptionGeneral"),
            new ModelOptionSection(SewerDatesTable, "Dates", "sewer", "ModelService.SWMMModelInfo.OptionSimulation.OptionDates"),
            new ModelOptionSection(SewerTimeStepsTable, "Time Steps", "sewer", "ModelService.SWMMModelInfo.OptionSimulation.OptionTimeSteps"),
            new ModelOptionSection(SewerDynamicWaveTable, "Dynamic Wave", "sewer", "ModelService.SWMMModelInfo.OptionSimulation.OptionDynamicWave"),
            new ModelOptionSection(SewerImplicitFsgiTable, "Implicit FSGI", "sewer", "ModelService.SWMMModelInfo.OptionSimulation.OptionImplicit"),
            new ModelOptionSection(SewerInterfaceFilesTable, "Interface Files", "sewer", "ModelService.SWMMModelInfo.InterfaceFiles"),
            new ModelOptionSection(SewerEventsTable, "Events", "sewer", "ModelService.SWMMModelInfo.TimeEvents")
        };
    }

    /// <summary>
    /// Failure result for the registry. The scenario is resolved with a null requested name, and no
    /// table list is set.
    /// </summary>
    private static AssetReferenceRegistryResult NotReadyRegistry(string assetDomain, string assetType, string reason)
    {
        return new AssetReferenceRegistryResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain ?? string.Empty,
            AssetType = assetType ?? string.Empty,
            ScenarioName = ResolveScenarioName(null),
            SourceName = "AssetService and ModelService reference sources"
        };
    }

    /// <summary>
    /// Failure result for metadata. scenarioName is passed only on context failures. Earlier
    /// failures resolve it from null, like the registry failure.
    /// </summary>
    private static AssetReferenceMetadataResult NotReadyMetadata(
        string assetDomain,
        string assetType,
        string table,
        string reason,
        string scenarioName = null)
    {
        return new AssetReferenceMetadataResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain ?? string.Empty,
            AssetType = assetType ?? string.Empty,
            Table = table ?? string.Empty,
            ScenarioName = ResolveScenarioName(scenarioName),
            SourceName = "AssetService and ModelService reference sources"
        };
    }

    /// <summary>
    /// Failure result for rows. It echoes the normalized offset and limit so the caller can see the
    /// paging that would have been applied.
    /// </summary>
    private static AssetReferenceRowsResult NotReadyRows(
        string assetDomain,
        string assetType,
        string table,
        int offset,
        int limit,
        string reason,
        string scenarioName = null)
    {
        return new AssetReferenceRowsResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain ?? string.Empty,
            AssetType = assetType ?? string.Empty,
            Table = table ?? string.Empty,
            Offset = offset,
            Limit = limit,
            ScenarioName = ResolveScenarioName(scenarioName),
            SourceName = "AssetService and ModelService reference sources"
        };
    }

    /// <summary>
    /// Immutable description of one catalog table. Properties is the property snapshot of
    /// SourceType. An empty DefaultFields means that browsable properties are visible.
    /// RequiresAssetContext sends context resolution to the source and exempts the table from the
    /// domain check. RequiresSourceRow turns an empty fetch into a not-ready result.
    /// ScenarioSensitive makes the context carry a resolved scenario name.
    /// </summary>
    private sealed record ReferenceTableDescriptor(
        string Table,
        string DisplayName,
        string SourceName,
        Type SourceType,
        IReadOnlyList<PropertyDescriptor> Properties,
        IReadOnlyList<string> DefaultFields,
        bool RequiresAssetContext,
        bool RequiresSourceRow,
        bool ScenarioSensitive);

    /// <summary>
    /// Row type for both run-options tables. Its four properties are exactly the default fields
    /// that those descriptors declare.
    /// </summary>
    private sealed record ModelOptionSection(
        string Table,
        string DisplayName,
        string AssetDomain,
        string SourceName);
}
