/*
 * Answers read requests for asset secondary data. It recognises a fixed set of capability ids,
 * validates the JSON arguments, picks a data service through a router, and maps the service result
 * onto a ReadResult that carries provenance. Read is the single entry point. The risk update
 * context id takes a short path to RiskAssetUpdateContextService. Every other id goes through
 * envelope validation, router resolution and payload validation, then a switch picks a registry,
 * metadata, rows, aggregate, specialised, domain or score reader. The readers share static
 * argument helpers that hand back either a parsed value or an InvalidRequest result through out
 * parameters, and the first failure stops the chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class AssetSecondaryDataReadHandler : IReadHandler
{
    /// <summary>
    /// Capability ids are matched by exact, case-sensitive equality after Read trims the incoming
    /// id. An id added here is only served once it is listed in CanHandle and given an arm in the
    /// switch in Read.
    /// </summary>
    public const string RiskUpdateContextCapabilityId = "asset.risk.updateContext.read";
    public const string RegistryCapabilityId = "asset.secondaryRegistry.read";
    public const string MetadataCapabilityId = "asset.secondaryMetadata.read";
    public const string RowsCapabilityId = "asset.secondaryRows.read";
    public const string AggregateCapabilityId = "asset.secondaryAggregate.read";
    public const string InspectionSummaryCapabilityId = "asset.inspection.summary.read";
    public const string RiskCurrentCapabilityId = "asset.risk.current.read";
    public const string InspectionCatalogCapabilityId = "asset.inspection.catalog.read";
    public const string InspectionCurrentCapabilityId = "asset.inspection.current.read";
    public const string InspectionRowsCapabilityId = "asset.inspection.rows.read";
    public const string InspectionDraftRehabCapabilityId = "asset.inspection.draftRehab.read";
    public const string DefectScoreCapabilityId = "asset.inspection.defectScore.read";
    public const string PipeInspectionScoreCapabilityId = "asset.inspection.pipeInspectionScore.read";
    public const string LofCatalogCapabilityId = "asset.lof.catalog.read";
    public const string LofDefinitionCapabilityId = "asset.lof.definition.read";
    public const string LofClassesCapabilityId = "asset.lof.classes.read";
    public const string LofResultCapabilityId = "asset.lof.result.read";
    public const string CofCatalogCapabilityId = "asset.cof.catalog.read";
    public const string CofDefinitionCapabilityId = "asset.cof.definition.read";
    public const string CofClassesCapabilityId = "asset.cof.classes.read";
    public const string CofResultCapabilityId = "asset.cof.result.read";
    public const string RiskCatalogCapabilityId = "asset.risk.catalog.read";
    public const string RiskDefinitionCapabilityId = "asset.risk.definition.read";
    public const string RiskMatrixCapabilityId = "asset.risk.matrix.read";
    public const string RiskComponentsCapabilityId = "asset.risk.components.read";
    public const string RiskResultCapabilityId = "asset.risk.result.read";
    public const string RiskAssetBuildUpCapabilityId = "asset.risk.assetBuildUp.read";
    public const string RehabCatalogCapabilityId = "asset.rehab.catalog.read";
    public const string RehabDiagramCapabilityId = "asset.rehab.diagram.read";
    public const string RehabResultCapabilityId = "asset.rehab.result.read";
    public const string RehabTraceCapabilityId = "asset.rehab.trace.read";
    /// <summary>
    /// This id is routed like the other rehab domain reads, to the fixed rehab table "path", with
    /// the extra rule that assetId is required.
    /// </summary>
    public const string RehabPathExplainCapabilityId = "asset.rehab.path.explain";

    /// <summary>
    /// The router is held for the handler's lifetime and asked afresh on each request, so the
    /// service used can differ per host kind, project and inspection.
    /// </summary>
    private readonly IAssetSecondaryDataServiceRouter _serviceRouter;

    /// <summary>
    /// Convenience constructor that wraps a single service in a
    /// FixedAssetSecondaryDataServiceRouter under the given provider label, so every request
    /// resolves through that router.
    /// </summary>
    public AssetSecondaryDataReadHandler(IAssetSecondaryDataService service)
        : this(new FixedAssetSecondaryDataServiceRouter(service, "fixed-secondary-data-service"))
    {
    }

    public AssetSecondaryDataReadHandler(IAssetSecondaryDataServiceRouter serviceRouter)
    {
        // A null router is rejected here, at construction, rather than on the first Read.
        _serviceRouter = serviceRouter ?? throw new ArgumentNullException(nameof(serviceRouter));
    }

    /// <summary>
    /// The pattern list makes the match exact and case-sensitive: "Asset.Risk.Current.Read" is not
    /// handled, and surrounding spaces are only tolerated because Read trims before calling this.
    /// </summary>
    public bool CanHandle(string capabilityId) =>
        capabilityId is RiskUpdateContextCapabilityId or RegistryCapabilityId or MetadataCapabilityId or RowsCapabilityId or AggregateCapabilityId or InspectionSummaryCapabilityId
            or RiskCurrentCapabilityId
            or InspectionCatalogCapabilityId or InspectionCurrentCapabilityId or InspectionRowsCapabilityId or InspectionDraftRehabCapabilityId or DefectScoreCapabilityId or PipeInspectionScoreCapabilityId
            or LofCatalogCapabilityId or LofDefinitionCapabilityId or LofClassesCapabilityId or LofResultCapabilityId
            or CofCatalogCapabilityId or CofDefinitionCapabilityId or CofClassesCapabilityId or CofResultCapabilityId
            or RiskCatalogCapabilityId or RiskDefinitionCapabilityId or RiskMatrixCapabilityId or RiskComponentsCapabilityId or RiskResultCapabilityId or RiskAssetBuildUpCapabilityId
            or RehabCatalogCapabilityId or RehabDiagramCapabilityId or RehabResultCapabilityId or RehabTraceCapabilityId or RehabPathExplainCapabilityId;

    public ReadResult Read(ReadRequest request)
    {
        // A null id becomes an empty string, which CanHandle rejects, so the NotSupported result
        // reports an empty id instead of throwing.
        var capabilityId = request.CapabilityId?.Trim() ?? string.Empty;
        if (!CanHandle(capabilityId))
        {
            return ReadResult.NotSupported(capabilityId);
        }

        // The update context read bypasses the envelope, router and payload checks used by every
        // other capability, and applies its own stricter argument rule instead.
        if (capabilityId is RiskUpdateContextCapabilityId)
        {
            var contextArguments = request.Arguments;
            // The arguments must be an object with exactly one property, datasetId, holding a
            // nonblank string. For example, {"datasetId":"x","extra":1} fails on the count even
            // though datasetId is valid.
            if (contextArguments.ValueKind is not JsonValueKind.Object
                || contextArguments.EnumerateObject().Count() != 1
                || !contextArguments.TryGetProperty("datasetId", out var datasetIdProperty)
                || datasetIdProperty.ValueKind is not JsonValueKind.String
                || string.IsNullOrWhiteSpace(datasetIdProperty.GetString()))
            {
                return ReadResult.InvalidRequest(capabilityId, "Supply only one exact nonblank datasetId string.");
            }
            // The host check runs after argument validation. A well-formed request from a
            // non-ArcGIS host therefore gets NotReady, not InvalidRequest. The comparison ignores
            // case, so "ArcGIS" also passes.
            if (!string.Equals(request.HostKind, "arcgis", StringComparison.OrdinalIgnoreCase))
            {
                return ReadResult.NotReady(null, ReadProvenance.ForCapability(capabilityId), "Risk asset update context requires the active ArcGIS host.");
            }
            // Only InvalidOperationException is turned into NotReady with its message. Any other
            // exception from the service propagates to the caller.
            try
            {
                return ReadResult.Success(RiskAssetUpdateContextService.Read(datasetIdProperty.GetString()!), ReadProvenance.ForCapability(capabilityId));
            }
            catch (InvalidOperationException ex)
            {
                return ReadResult.NotReady(null, ReadProvenance.ForCapability(capabilityId), ex.Message);
            }
        }

        // The envelope is checked against the raw arguments before the object-shape check below,
        // so its own error takes precedence when both would fail.
        var validationError = SecondaryReadArguments.ValidateEnvelope(capabilityId, request.Arguments);
        if (validationError is not null)
        {
            return ReadResult.InvalidRequest(capabilityId, validationError.Message, validationError);
        }
        // From here on, every helper can call TryGetProperty on arguments, which needs a JSON
        // object. On success this call also leaves invalidResult null, and the switch's out
        // arguments rely on that starting value.
        if (!TryGetArgumentsObject(capabilityId, request.Arguments, out var arguments, out var invalidResult))
        {
            return invalidResult!;
        }

        // The router sees the host kind and three optional strings. assetCategory takes
        // precedence, and projectType is used only when assetCategory is absent or blank, because
        // GetOptionalString returns null for blank text.
        var serviceRoute = _serviceRouter.Resolve(
            request.HostKind,
            GetOptionalString(arguments, "projectPath"),
            GetOptionalString(arguments, "assetCategory") ?? GetOptionalString(arguments, "projectType"),
            GetOptionalString(arguments, "activeInspectionName"));
        var service = serviceRoute.Service;

        // Payload validation runs only after the route is resolved, against the same arguments
        // object.
        validationError = SecondaryReadArguments.ValidatePayload(capabilityId, arguments);
        if (validationError is not null)
        {
            return ReadResult.InvalidRequest(capabilityId, validationError.Message, validationError);
        }

        // The six catalog ids all call GetSecondaryRegistry and differ only in the dataset type.
        // Registry passes the caller's datasetType, while the inspection, lof, cof, risk and rehab
        // catalogs force their own value and ignore any datasetType argument. The other arms
        // delegate to readers that report argument failures through invalidResult.
        AssetSecondaryResultBase? result = capabilityId switch
        {
            RegistryCapabilityId => service.GetSecondaryRegistry(new AssetSecondaryRegistryRequest(
                GetOptionalString(arguments, "assetDomain"),
                GetOptionalString(arguments, "assetType"),
                GetOptionalString(arguments, "datasetType"),
                GetOptionalBool(arguments, "includeInactive"),
                GetOptionalString(arguments, "datasetId"),
                GetOptionalString(arguments, "table"))),
            InspectionCatalogCapabilityId => service.GetSecondaryRegistry(new AssetSecondaryRegistryRequest(
                GetOptionalString(arguments, "assetDomain"),
                GetOptionalString(arguments, "assetType"),
                "inspection",
                GetOptionalBool(arguments, "includeInactive"),
                GetOptionalString(arguments, "datasetId"),
                GetOptionalString(arguments, "table"))),
            LofCatalogCapabilityId => service.GetSecondaryRegistry(new AssetSecondaryRegistryRequest(
                GetOptionalString(arguments, "assetDomain"),
                GetOptionalString(arguments, "assetType"),
                "lof",
                GetOptionalBool(arguments, "includeInactive"),
                GetOptionalString(arguments, "datasetId"),
                GetOptionalString(arguments, "table"))),
            CofCatalogCapabilityId => service.GetSecondaryRegistry(new AssetSecondaryRegistryRequest(
                GetOptionalString(arguments, "assetDomain"),
                GetOptionalString(arguments, "assetType"),
                "cof",
                GetOptionalBool(arguments, "includeInactive"),
                GetOptionalString(arguments, "datasetId"),
                GetOptionalString(arguments, "table"))),
            RiskCatalogCapabilityId => service.GetSecondaryRegistry(new AssetSecondaryRegistryRequest(
                GetOptionalString(arguments, "assetDomain"),
                GetOptionalString(arguments, "assetType"),
                "risk",
                GetOptionalBool(arguments, "includeInactive"),
                GetOptionalString(arguments, "datasetId"),
                GetOptionalString(arguments, "table"))),
            RehabCatalogCapabilityId => service.GetSecondaryRegistry(new AssetSecondaryRegistryRequest(
                GetOptionalString(arguments, "assetDomain"),
                GetOptionalString(arguments, "assetType"),
                "rehab",
                GetOptionalBool(arguments, "includeInactive"),
                GetOptionalString(arguments, "datasetId"),
                GetOptionalString(arguments, "table"))),
            MetadataCapabilityId => ReadMetadata(service, capabilityId, arguments, out invalidResult),
            RowsCapabilityId => ReadRows(service, capabilityId, arguments, out invalidResult),
            AggregateCapabilityId => ReadAggregate(service, capabilityId, arguments, out invalidResult),
            InspectionSummaryCapabilityId => ReadSpecializedRows(service, capabilityId, arguments, "inspection", out invalidResult),
            InspectionCurrentCapabilityId => ReadSpecializedRows(service, capabilityId, arguments, "inspection", out invalidResult),
            InspectionRowsCapabilityId    => ReadDomainRows(service, capabilityId, arguments, "inspection", "inspection",    out invalidResult),
            InspectionDraftRehabCapabilityId => ReadDomainRows(service, capabilityId, arguments, "inspection", "draftRehab", out invalidResult),
            DefectScoreCapabilityId => ReadScoreRows(service, capabilityId, arguments, "defect", "defectScore", "Score", out invalidResult),
            PipeInspectionScoreCapabilityId => ReadScoreRows(service, capabilityId, arguments, "inspection", "pipeInspectionScore", "PeakScore", out invalidResult),
            LofDefinitionCapabilityId => ReadDomainRows(service, capabilityId, arguments, "lof", "definition", out invalidResult),
            LofClassesCapabilityId    => ReadDomainRows(service, capabilityId, arguments, "lof", "classes",    out invalidResult),
            LofResultCapabilityId     => ReadDomainRows(service, capabilityId, arguments, "lof", "result",     out invalidResult),
            CofDefinitionCapabilityId => ReadDomainRows(service, capabilityId, arguments, "cof", "definition", out invalidResult),
            CofClassesCapabilityId    => ReadDomainRows(service, capabilityId, arguments, "cof", "classes",    out invalidResult),
            CofResultCapabilityId     => ReadDomainRows(service, capabilityId, arguments, "cof", "result",     out invalidResult),
            RiskCurrentCapabilityId => ReadSpecializedRows(service, capabilityId, arguments, "risk", out invalidResult, "assetBuildUp"),
            RiskDefinitionCapabilityId  => ReadDomainRows(service, capabilityId, arguments, "risk", "definition",  out invalidResult),
            RiskMatrixCapabilityId      => ReadDomainRows(service, capabilityId, arguments, "risk", "matrix",      out invalidResult),
            RiskComponentsCapabilityId  => ReadDomainRows(service, capabilityId, arguments, "risk", "components",  out invalidResult),
            RiskResultCapabilityId      => ReadDomainRows(service, capabilityId, arguments, "risk", "result",      out invalidResult),
            RiskAssetBuildUpCapabilityId => ReadDomainRows(service, capabilityId, arguments, "risk", "assetBuildUp", out invalidResult),
            RehabDiagramCapabilityId => ReadDomainRows(service, capabilityId, arguments, "rehab", "diagram", out invalidResult,
                limitDefault: 1, includeMetadataDefault: true),
            RehabResultCapabilityId  => ReadDomainRows(service, capabilityId, arguments, "rehab", "result",  out invalidResult),
            RehabTraceCapabilityId   => ReadDomainRows(service, capabilityId, arguments, "rehab", "trace",   out invalidResult),
            RehabPathExplainCapabilityId => ReadDomainRows(service, capabilityId, arguments, "rehab", "path", out invalidResult,
                requireAssetId: true),
            _ => null
        };

        // A reader that rejected its arguments leaves result null and sets invalidResult. That
        // rejection is returned here, before the result is used.
        if (invalidResult is not null)
        {
            return invalidResult;
        }

        // The provenance records the route actually taken, so two identical requests resolved to
        // different providers are distinguishable in the output.
        return FromServiceResult(result!, CreateProvenance(capabilityId, serviceRoute));
    }


    /// <summary>
    /// Needs a nonblank datasetType string, then a dataset id that passes the shape rules for that
    /// type. It does not require assetId, and it forwards only the registry-style fields plus the
    /// resolved dataset id.
    /// </summary>
    private AssetSecondaryMetadataResult? ReadMetadata(
        IAssetSecondaryDataService service,
        string capabilityId,
        JsonElement arguments,
        out ReadResult? invalid)
    {
        invalid = null;
        // TryGetRequiredString trims and treats a blank or non-string datasetType as missing, so
        // {"datasetType": 3} fails here with the "required" message.
        if (!TryGetRequiredString(capabilityId, arguments, "datasetType", out var datasetType, out invalid))
        {
            return null;
        }
        if (!ValidateDatasetIdShape(capabilityId, arguments, datasetType, out invalid))
        {
            return null;
        }

        // The dataset id comes from AssetAnalysisNameArguments using datasetType rather than from
        // a plain "datasetId" read, so the same lookup is used here as in the shape check above.
        return service.GetSecondaryMetadata(new AssetSecondaryMetadataRequest(
            GetOptionalString(arguments, "assetDomain"),
            GetOptionalString(arguments, "assetType"),
            datasetType,
            GetOptionalBool(arguments, "includeInactive"),
            GetOptionalDatasetId(arguments, datasetType),
            GetOptionalString(arguments, "table")));
    }

    /// <summary>
    /// A general rows read in which the caller chooses datasetType, table, paging, fields and
    /// filters. The || chain stops at the first failing parser, and that parser's InvalidRequest is
    /// what the caller receives.
    /// </summary>
    private AssetSecondaryRowsResult? ReadRows(
        IAssetSecondaryDataService service,
        string capabilityId,
        JsonElement arguments,
        out ReadResult? invalid)
    {
        invalid = null;
        if (!TryGetRequiredString(capabilityId, arguments, "datasetType", out var datasetType, out invalid) ||
            !TryGetOptionalStringArray(capabilityId, arguments, "fields", out var fields, out invalid) ||
            !TryGetOptionalStringArray(capabilityId, arguments, "additionalFields", out var additionalFields, out invalid) ||
            !TryGetOptionalFilters(capabilityId, arguments, out var filters, out invalid))
        {
            return null;
        }
        if (!ValidateDatasetIdShape(capabilityId, arguments, datasetType, out invalid))
        {
            return null;
        }

        // Missing numbers default to 0 for offset and limit, missing booleans to false, and
        // viewMode to "uiVisible". inspectionId and conditionId accept either JSON numbers or
        // numeric strings through GetOptionalLong.
        return service.GetSecondaryRows(new AssetSecondaryRowsRequest(
            GetOptionalString(arguments, "assetDomain"),
            GetOptionalString(arguments, "assetType"),
            datasetType,
            GetOptionalString(arguments, "assetId"),
            GetOptionalDatasetId(arguments, datasetType),
            GetOptionalBool(arguments, "activeOnly"),
            GetOptionalBool(arguments, "includeInactive"),
            filters,
            fields,
            GetOptionalInt(arguments, "offset"),
            GetOptionalInt(arguments, "limit"),
            GetOptionalBool(arguments, "includeMetadata"),
            additionalFields,
            GetOptionalString(arguments, "viewMode") ?? "uiVisible",
            GetOptionalString(arguments, "table"),
            GetOptionalLong(arguments, "inspectionId"),
            GetOptionalLong(arguments, "conditionId"),
            GetOptionalString(arguments, "mediaType")));
    }

    /// <summary>
    /// Builds an aggregate request from datasetType, groupBy columns, filters and metrics. Argument
    /// parsing stops at the first error, as in ReadRows.
    /// </summary>
    private AssetSecondaryAggregateResult? ReadAggregate(
        IAssetSecondaryDataService service,
        string capabilityId,
        JsonElement arguments,
        out ReadResult? invalid)
    {
        invalid = null;
        if (!TryGetRequiredString(capabilityId, arguments, "datasetType", out var datasetType, out invalid) ||
            !TryGetOptionalStringArray(capabilityId, arguments, "groupBy", out var groupBy, out invalid) ||
            !TryGetOptionalFilters(capabilityId, arguments, out var filters, out invalid) ||
            !TryGetOptionalMetrics(capabilityId, arguments, out var metrics, out invalid))
        {
            return null;
        }
        if (!ValidateDatasetIdShape(capabilityId, arguments, datasetType, out invalid))
        {
            return null;
        }

        // scanMode defaults to "bounded" and maxGroups to 1000 when absent or not an Int32.
        // maxRows falls back to 0, which is passed to the service as is.
        return service.GetSecondaryAggregate(new AssetSecondaryAggregateRequest(
            GetOptionalString(arguments, "assetDomain"),
            GetOptionalString(arguments, "assetType"),
            datasetType,
            GetOptionalDatasetId(arguments, datasetType),
            filters,
            groupBy,
            metrics,
            GetOptionalString(arguments, "scanMode") ?? "bounded",
            GetOptionalInt(arguments, "maxRows"),
            GetOptionalInt(arguments, "maxGroups", 1000),
            GetOptionalString(arguments, "table")));
    }

    /// <summary>
    /// Serves the summary and current reads for one asset. assetId is required, and the paging and
    /// activity options are fixed rather than taken from the caller: active rows only, offset 0,
    /// limit 1, metadata included. An optional fixed table is enforced against any caller-supplied
    /// table.
    /// </summary>
    private AssetSecondaryRowsResult? ReadSpecializedRows(
        IAssetSecondaryDataService service, string capabilityId, JsonElement arguments,
        string datasetType, out ReadResult? invalid, string? table = null)
    {
        invalid = null;
        // assetId is checked before the array and filter arguments. A request missing assetId and
        // also carrying a malformed filters value reports only the missing assetId.
        if (!TryGetRequiredString(capabilityId, arguments, "assetId", out var assetId, out invalid))
        {
            return null;
        }
        if (!TryGetOptionalStringArray(capabilityId, arguments, "additionalFields", out var additionalFields, out invalid) ||
            !TryGetOptionalFilters(capabilityId, arguments, out var filters, out invalid))
        {
            return null;
        }
        // For RiskCurrent the table is fixed to "assetBuildUp". A caller table of "assetBuildUp"
        // in any case passes, and "result" is rejected. With no fixed table, the caller's table is
        // used unchecked.
        if (!ValidateDatasetIdShape(capabilityId, arguments, datasetType, out invalid) ||
            !ValidateFixedTable(capabilityId, arguments, table, out invalid))
        {
            return null;
        }

        // Fields is null here, and any caller "fields", "offset", "limit", "activeOnly" or
        // "includeInactive" arguments are ignored, so the caller only shapes the result through
        // additionalFields, filters, viewMode and, when no table is fixed, table.
        return service.GetSecondaryRows(new AssetSecondaryRowsRequest(
            GetOptionalString(arguments, "assetDomain"),
            GetOptionalString(arguments, "assetType"),
            datasetType,
            assetId,
            GetOptionalDatasetId(arguments, datasetType),
            ActiveOnly: true,
            IncludeInactive: false,
            Filters: filters,
            Fields: null,
            Offset: 0,
            Limit: 1,
            IncludeMetadata: true,
            AdditionalFields: additionalFields,
            ViewMode: GetOptionalString(arguments, "viewMode") ?? "uiVisible",
            Table: table ?? GetOptionalString(arguments, "table"),
            InspectionId: null,
            ConditionId: null,
            MediaType: null));
    }

    /// <summary>
    /// Shared reader for capabilities that pin both the dataset type and the table. The optional
    /// parameters let a caller require assetId, give limit a non-zero default, or force metadata
    /// on.
    /// </summary>
    private AssetSecondaryRowsResult? ReadDomainRows(
        IAssetSecondaryDataService service, string capabilityId, JsonElement arguments,
        string datasetType, string table, out ReadResult? invalid,
        bool requireAssetId = false, int limitDefault = 0, bool includeMetadataDefault = false)
    {
        invalid = null;
        if (!TryGetOptionalStringArray(capabilityId, arguments, "fields", out var fields, out invalid) ||
            !TryGetOptionalStringArray(capabilityId, arguments, "additionalFields", out var additionalFields, out invalid) ||
            !TryGetOptionalFilters(capabilityId, arguments, out var filters, out invalid))
        {
            return null;
        }
        // assetId is read here only to enforce presence. The request below reads assetId again
        // through GetOptionalString, which yields the same trimmed value.
        if (requireAssetId && !TryGetRequiredString(capabilityId, arguments, "assetId", out var assetId, out invalid))
        {
            return null;
        }
        // The fixed table is always non-empty for these callers, so a caller-supplied table that
        // differs, ignoring case, is rejected instead of being silently replaced.
        if (!ValidateDatasetIdShape(capabilityId, arguments, datasetType, out invalid) ||
            !ValidateFixedTable(capabilityId, arguments, table, out invalid))
        {
            return null;
        }

        // For rehab diagram, limitDefault 1 means an absent or non-Int32 limit becomes 1 instead
        // of 0. An explicit limit of 10 is still honoured.
        return service.GetSecondaryRows(new AssetSecondaryRowsRequest(
            GetOptionalString(arguments, "assetDomain"),
            GetOptionalString(arguments, "assetType"),
            datasetType,
            GetOptionalString(arguments, "assetId"),
            GetOptionalDatasetId(arguments, datasetType),
            GetOptionalBool(arguments, "activeOnly"),
            GetOptionalBool(arguments, "includeInactive"),
            filters,
            fields,
            GetOptionalInt(arguments, "offset"),
            GetOptionalInt(arguments, "limit", limitDefault),
            GetOptionalBool(arguments, "includeMetadata") || includeMetadataDefault,
            additionalFields,
            GetOptionalString(arguments, "viewMode") ?? "uiVisible",
            table,
            GetOptionalLong(arguments, "inspectionId"),
            GetOptionalLong(arguments, "conditionId"),
            GetOptionalString(arguments, "mediaType")));
    }

    /// <summary>
    /// Reads inspection rows from a fixed table and optionally narrows them to one score bucket.
    /// scoreArgumentName is the argument the caller supplies, and scoreFieldName is the row field
    /// that the bucket is compared against. For the defect score read these are "defectScore" and
    /// "Score" on table "defect".
    /// </summary>
    private AssetSecondaryRowsResult? ReadScoreRows(
        IAssetSecondaryDataService service,
        string capabilityId,
        JsonElement arguments,
        string table,
        string scoreArgumentName,
        string scoreFieldName,
        out ReadResult? invalid)
    {
        invalid = null;
        if (!TryGetOptionalStringArray(capabilityId, arguments, "fields", out var fields, out invalid) ||
            !TryGetOptionalStringArray(capabilityId, arguments, "additionalFields", out var additionalFields, out invalid) ||
            !TryGetOptionalFilters(capabilityId, arguments, out var filters, out invalid) ||
            !TryGetOptionalScoreBucket(capabilityId, arguments, scoreArgumentName, out var scoreBucket, out invalid))
        {
            return null;
        }
        // The dataset type is fixed to "inspection" here, regardless of which table is read, and
        // the dataset id shape is checked under that type.
        if (!ValidateDatasetIdShape(capabilityId, arguments, "inspection", out invalid) ||
            !ValidateFixedTable(capabilityId, arguments, table, out invalid))
        {
            return null;
        }

        // The score filter is appended after the caller's filters. With filters
        // [{field:"Status",operator:"eq",value:"Open"}] and defectScore 3, the service receives
        // Status eq "Open" followed by Score eq 3.
        filters = AppendScoreFilter(filters, scoreFieldName, scoreBucket);
        return service.GetSecondaryRows(new AssetSecondaryRowsRequest(
            GetOptionalString(arguments, "assetDomain"),
            GetOptionalString(arguments, "assetType"),
            "inspection",
            GetOptionalString(arguments, "assetId"),
            GetOptionalDatasetId(arguments, "inspection"),
            GetOptionalBool(arguments, "activeOnly"),
            GetOptionalBool(arguments, "includeInactive"),
            filters,
            fields,
            GetOptionalInt(arguments, "offset"),
            GetOptionalInt(arguments, "limit"),
            GetOptionalBool(arguments, "includeMetadata"),
            additionalFields,
            GetOptionalString(arguments, "viewMode") ?? "uiVisible",
            table,
            GetOptionalLong(arguments, "inspectionId"),
            GetOptionalLong(arguments, "conditionId"),
            GetOptionalString(arguments, "mediaType"),
            scoreBucket.HasValue));
    }

    /// <summary>
    /// With no bucket, the caller's list, or null, is returned unchanged. Otherwise ToList makes a
    /// new list, so the list parsed from the request is not modified.
    /// </summary>
    private static IReadOnlyList<AssetDataFilter>? AppendScoreFilter(
        IReadOnlyList<AssetDataFilter>? filters,
        string scoreFieldName,
        int? scoreBucket)
    {
        if (!scoreBucket.HasValue)
        {
            return filters;
        }

        var result = filters is null
            ? new List<AssetDataFilter>()
            : filters.ToList();
        // The bucket is stored as an int with the "eq" operator. Integer filter values parsed from
        // JSON are longs, so these two sources differ in boxed type.
        result.Add(new AssetDataFilter(scoreFieldName, "eq", scoreBucket.Value));
        return result;
    }

    /// <summary>
    /// Applies two rules in order: a supplied dataset id must not look like a file path, and the
    /// lof and cof types must have a dataset id at all. The first failure is returned, with its
    /// path taken from SecondaryReadArguments.DatasetIdPath.
    /// </summary>
    private static bool ValidateDatasetIdShape(string capabilityId, JsonElement arguments, string datasetType, out ReadResult? invalidResult)
    {
        invalidResult = null;
        // The type is trimmed and lower-cased only for the lof/cof comparison, so " LOF " triggers
        // the requirement. The error message below upper-cases the untrimmed value.
        var normalizedDatasetType = datasetType.Trim().ToLowerInvariant();
        var datasetId = GetOptionalDatasetId(arguments, datasetType);
        // A blank or missing id skips the path check, so an absent id is never reported as unsafe.
        // It can still fail the lof/cof rule below.
        if (!string.IsNullOrWhiteSpace(datasetId) && !IsSafeDatasetId(datasetId))
        {
            var datasetIdPath = SecondaryReadArguments.DatasetIdPath(arguments, datasetType);
            var message = datasetIdPath + ": Asset secondary data argument 'datasetId' must be a catalog dataset id, not a file path.";
            invalidResult = ReadResult.InvalidRequest(
                capabilityId,
                message,
                new ArgumentValidationError
                {
                    Code = "invalidValue",
                    Path = datasetIdPath,
                    Expected = "catalog dataset id, not a file path",
                    Actual = "unsafe dataset name",
                    Message = message
                });
            return false;
        }
        // This rule applies only to lof and cof. For inspection, risk and rehab a missing id is
        // accepted, and the service decides what to read.
        if ((normalizedDatasetType is "lof" or "cof") && string.IsNullOrWhiteSpace(datasetId))
        {
            var datasetIdPath = SecondaryReadArguments.DatasetIdPath(arguments, datasetType);
            var message = datasetIdPath + ": " + datasetType.ToUpperInvariant() + " secondary reads require datasetId. LOF/COF have no active concept.";
            invalidResult = ReadResult.InvalidRequest(
                capabilityId,
                message,
                new ArgumentValidationError
                {
                    Code = "missing",
                    Path = datasetIdPath,
                    Expected = "nonblank datasetId or supported name alias",
                    Actual = "missing or blank dataset name",
                    Message = message
                });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Every reader and the shape check go through this one lookup, so they agree on which argument
    /// or alias supplies the id for a given dataset type.
    /// </summary>
    private static string? GetOptionalDatasetId(JsonElement arguments, string datasetType) =>
        AssetAnalysisNameArguments.GetDatasetId(arguments, datasetType);

    /// <summary>
    /// Rejects rooted paths, any character the runtime reports as invalid in a file name, and any
    /// "..". For example, "../x" fails on "..", and "C:\\data" fails as rooted on Windows. The
    /// invalid character set is supplied by the platform the code runs on.
    /// </summary>
    private static bool IsSafeDatasetId(string value) =>
        !Path.IsPathRooted(value) &&
        value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
        !value.Contains("..", StringComparison.Ordinal);

    /// <summary>
    /// Passes when no table is fixed, when the caller sent no table or a blank one, or when the two
    /// match ignoring case. Only a real conflict fails, for example fixed "classes" against
    /// requested "result".
    /// </summary>
    private static bool ValidateFixedTable(string capabilityId, JsonElement arguments, string? fixedTable, out ReadResult? invalidResult)
    {
        invalidResult = null;
        var requestedTable = GetOptionalString(arguments, "table");
        if (string.IsNullOrWhiteSpace(fixedTable) || string.IsNullOrWhiteSpace(requestedTable) ||
            string.Equals(requestedTable, fixedTable, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var message = $"arguments.table: Capability '{capabilityId}' is fixed to table='{fixedTable}' and does not accept table='{requestedTable}'.";
        invalidResult = ReadResult.InvalidRequest(
            capabilityId,
            message,
            new ArgumentValidationError
            {
                Code = "invalidValue",
                Path = "arguments.table",
                Expected = fixedTable,
                Actual = "conflicting table",
                Message = message
            });
        return false;
    }

    /// <summary>
    /// The service's Ready flag decides the outcome. A not-ready result is still passed through
    /// with its Reason, so callers receive the partial payload alongside the explanation.
    /// </summary>
    private static ReadResult FromServiceResult(
        AssetSecondaryResultBase result,
        ReadProvenance provenance)
    {
        return result.Ready
            ? ReadResult.Success(result, provenance)
            : ReadResult.NotReady(result, provenance, result.Reason);
    }

    /// <summary>
    /// Source joins the service interface name, the route's provider name and its host kind with
    /// colons, in the form "IAssetSecondaryDataService:{provider}:{host}".
    /// </summary>
    private static ReadProvenance CreateProvenance(string capabilityId, AssetSecondaryDataServiceRoute route)
    {
        return new ReadProvenance
        {
            CapabilityId = capabilityId,
            Source = $"{nameof(IAssetSecondaryDataService)}:{route.ProviderName}:{route.HostKind}",
            Handler = nameof(AssetSecondaryDataReadHandler)
        };
    }

    /// <summary>
    /// Accepts only a JSON object. Arrays, strings and an undefined element all yield the same
    /// InvalidRequest.
    /// </summary>
    private static bool TryGetArgumentsObject(
        string capabilityId,
        JsonElement arguments,
        out JsonElement objectArguments,
        out ReadResult? invalidResult)
    {
        if (arguments.ValueKind == JsonValueKind.Object)
        {
            objectArguments = arguments;
            invalidResult = null;
            return true;
        }

        objectArguments = default;
        invalidResult = ReadResult.InvalidRequest(
            capabilityId,
            "Asset secondary data arguments must be a JSON object.");
        return false;
    }

    /// <summary>
    /// A property that is missing, not a string, or blank after trimming counts as absent. In that
    /// case value is the empty string and the message names the property. For filter and metric
    /// entries, the same check runs on the entry object instead of the top-level arguments.
    /// </summary>
    private static bool TryGetRequiredString(
        string capabilityId,
        JsonElement arguments,
        string propertyName,
        out string value,
        out ReadResult? invalidResult)
    {
        value = GetOptionalString(arguments, propertyName) ?? string.Empty;
        if (value.Length > 0)
        {
            invalidResult = null;
            return true;
        }

        invalidResult = ReadResult.InvalidRequest(
            capabilityId,
            $"Asset secondary data argument '{propertyName}' is required.");
        return false;
    }

    /// <summary>
    /// Non-string values such as numbers or true are treated as absent rather than converted. The
    /// result is trimmed, and whitespace-only text becomes null, so callers never see "".
    /// </summary>
    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        if (!arguments.TryGetProperty(propertyName, out var value) || value.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        var result = value.GetString()?.Trim();
        return string.IsNullOrWhiteSpace(result) ? null : result;
    }

    /// <summary>
    /// Any value that is missing, not a number, or outside Int32, such as 2.5 or 3000000000,
    /// silently falls back to defaultValue; no error is raised.
    /// </summary>
    private static int GetOptionalInt(JsonElement arguments, string propertyName, int defaultValue = 0)
    {
        if (arguments.TryGetProperty(propertyName, out var value) &&
            value.ValueKind == JsonValueKind.Number &&
            value.TryGetInt32(out var result))
        {
            return result;
        }

        return defaultValue;
    }

    /// <summary>
    /// Accepts a JSON number that fits Int64, or a string that parses as a long, so 42 and "42"
    /// both give 42. Anything else, including "abc" or a fractional number, yields null.
    /// </summary>
    private static long? GetOptionalLong(JsonElement arguments, string propertyName)
    {
        if (!arguments.TryGetProperty(propertyName, out var value))
        {
            return null;
        }
        if (value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var result))
        {
            return result;
        }
        if (value.ValueKind == JsonValueKind.String && long.TryParse(value.GetString(), out var parsed))
        {
            return parsed;
        }
        return null;
    }

    /// <summary>
    /// Absent means no bucket and success. A present value must be a JSON number that fits Int32
    /// and lies in 1–5. Everything else fails, including JSON null and "3" as a string. Type errors
    /// use code "wrongType" and out-of-range values use "range".
    /// </summary>
    private static bool TryGetOptionalScoreBucket(
        string capabilityId,
        JsonElement arguments,
        string propertyName,
        out int? value,
        out ReadResult? invalidResult)
    {
        value = null;
        invalidResult = null;
        if (!arguments.TryGetProperty(propertyName, out var element))
        {
            return true;
        }
        if (element.ValueKind != JsonValueKind.Number || !element.TryGetInt32(out var scoreBucket))
        {
            invalidResult = ReadResult.InvalidRequest(
                capabilityId,
                $"Asset secondary data argument '{propertyName}' must be an integer score bucket from 1 to 5.",
                ScoreValidation(propertyName, element, "wrongType",
                    $"Asset secondary data argument '{propertyName}' must be an integer score bucket from 1 to 5."));
            return false;
        }
        if (scoreBucket < 1 || scoreBucket > 5)
        {
            invalidResult = ReadResult.InvalidRequest(
                capabilityId,
                $"Asset secondary data argument '{propertyName}' must be between 1 and 5.",
                ScoreValidation(propertyName, element, "range",
                    $"Asset secondary data argument '{propertyName}' must be between 1 and 5."));
            return false;
        }
        value = scoreBucket;
        return true;
    }

    /// <summary>
    /// Actual carries the raw JSON text, so a string "3" is reported with its quotes and a null as
    /// the literal null.
    /// </summary>
    private static ArgumentValidationError ScoreValidation(string key, JsonElement value, string code, string message) => new()
    {
        Code = code,
        Path = ArgumentReader.PropertyPath("arguments", key),
        Expected = "JSON Int32 score bucket from 1 to 5",
        Actual = value.GetRawText(),
        Message = message,
        Hint = "Supply a whole JSON integer from 1 to 5, or omit this field for no score filter. Null is not omission."
    };

    /// <summary>
    /// Only a JSON true gives true. Absent, false, null, "true" as a string and 1 all give false.
    /// </summary>
    private static bool GetOptionalBool(JsonElement arguments, string propertyName) =>
        arguments.TryGetProperty(propertyName, out var value)
        && value.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => false
        };

    /// <summary>
    /// Absent gives success with a null list. Present but not an array, which includes JSON null,
    /// is an error. An empty array gives an empty list, not null. Each item must be a string that
    /// is not blank after trimming, and items are stored trimmed.
    /// </summary>
    private static bool TryGetOptionalStringArray(
        string capabilityId,
        JsonElement arguments,
        string propertyName,
        out IReadOnlyList<string>? values,
        out ReadResult? invalidResult)
    {
        values = null;
        invalidResult = null;
        if (!arguments.TryGetProperty(propertyName, out var value))
        {
            return true;
        }

        if (value.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(
                capabilityId,
                $"Asset secondary data argument '{propertyName}' must be an array of strings.");
            return false;
        }

        var result = new List<string>();
        foreach (var element in value.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.String)
            {
                invalidResult = ReadResult.InvalidRequest(
                    capabilityId,
                    $"Asset secondary data argument '{propertyName}' must contain only strings.");
                return false;
            }

            var text = element.GetString()?.Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                invalidResult = ReadResult.InvalidRequest(
                    capabilityId,
                    $"Asset secondary data argument '{propertyName}' must not contain empty strings.");
                return false;
            }
            result.Add(text);
        }

        values = result;
        return true;
    }

    /// <summary>
    /// Absent gives success with null. Otherwise each array entry is read for a nonblank string
    /// "field" and "operator", and an optional "value". The operator text is passed on unchanged
    /// apart from trimming.
    /// </summary>
    private static bool TryGetOptionalFilters(
        string capabilityId,
        JsonElement arguments,
        out IReadOnlyList<AssetDataFilter>? filters,
        out ReadResult? invalidResult)
    {
        filters = null;
        invalidResult = null;
        if (!arguments.TryGetProperty("filters", out var value))
        {
            return true;
        }

        if (value.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(
                capabilityId,
                "Asset secondary data argument 'filters' must be an array.");
            return false;
        }

        var result = new List<AssetDataFilter>();
        foreach (var element in value.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.Object ||
                !TryGetRequiredString(capabilityId, element, "field", out var field, out invalidResult) ||
                !TryGetRequiredString(capabilityId, element, "operator", out var op, out invalidResult))
            {
                return false;
            }

            object? filterValue = null;
            // A missing "value" and an explicit null both produce a null filter value, so the two
            // cannot be told apart downstream.
            if (element.TryGetProperty("value", out var valueElement))
            {
                filterValue = ToPrimitiveValue(valueElement);
            }

            result.Add(new AssetDataFilter(field, op, filterValue));
        }

        filters = result;
        return true;
    }

    /// <summary>
    /// Each metric entry must give a nonblank "op". "field" and "alias" are optional and become
    /// null when absent or blank, so a count-style metric can omit the field.
    /// </summary>
    private static bool TryGetOptionalMetrics(
        string capabilityId,
        JsonElement arguments,
        out IReadOnlyList<AssetAggregateMetricRequest>? metrics,
        out ReadResult? invalidResult)
    {
        metrics = null;
        invalidResult = null;
        if (!arguments.TryGetProperty("metrics", out var value))
        {
            return true;
        }

        if (value.ValueKind != JsonValueKind.Array)
        {
            invalidResult = ReadResult.InvalidRequest(
                capabilityId,
                "Asset secondary aggregate argument 'metrics' must be an array.");
            return false;
        }

        var result = new List<AssetAggregateMetricRequest>();
        foreach (var element in value.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.Object ||
                !TryGetRequiredString(capabilityId, element, "op", out var op, out invalidResult))
            {
                return false;
            }

            result.Add(new AssetAggregateMetricRequest(op, GetOptionalString(element, "field"), GetOptionalString(element, "alias")));
        }

        metrics = result;
        return true;
    }

    /// <summary>
    /// Integers that fit Int64 become long, and other numbers become double: 3 gives 3L, while 2.5
    /// and 1e20 give doubles. Arrays and objects fall through to ToString, which yields their JSON
    /// text rather than a structured value.
    /// </summary>
    private static object? ToPrimitiveValue(JsonElement value)
    {
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number when value.TryGetInt64(out var l) => l,
            JsonValueKind.Number when value.TryGetDouble(out var d) => d,
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            _ => value.ToString()
        };
    }
}
