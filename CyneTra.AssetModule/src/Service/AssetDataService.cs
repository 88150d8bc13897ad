/*
 * Answers asset queries for water and sewer networks by combining the asset registry (AssetRegInfo
 * with its layer mappings and field display settings), feature layers read through
 * IAssetFeatureSource, and hydraulic model objects taken from ModelService or from a scenario
 * model opened from disk. Each public method resolves domain and asset type through
 * AssetServiceContextResolver. It then either maps field names and filters onto one feature query
 * (attributes, metadata, aggregates, registry status) or finds model objects, copies them and
 * exposes their browsable properties as digital twin sections. Most failures come back as results
 * with Ready false, a Reason and the provenance gathered so far. The feature source is the only
 * instance state; the asset and model services are fetched as singletons on each call.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTraApplication = CyneTra.Application;

namespace CyneTra.AssetModule.Service;

public sealed class AssetDataService : IAssetDataService
{
    /// <summary>
    /// Labels written into result provenance lists to name the component a value or failure came
    /// from; they are plain text and are not resolved or invoked anywhere.
    /// </summary>
    private const string AssetRegInfoSource = "AssetService.AssetRegInfo";
    private const string FieldDisplayInfoSource = "AssetRegInfo.GetFieldDisplayInfo";
    private const string LayerSchemaSource = "IAssetFeatureSource.GetSchema";
    private const string ModelServiceSource = "ModelService";
    private const string WaterHiddenFieldsSource = "WaterModelInfo.GetHiddenFields";
    private const string SewerHiddenFieldsSource = "SWMMModelInfo.GetHiddenFields";
    private const string FeatureSource = "IAssetFeatureSource.Query";
    /// <summary>
    /// Upper bound for digital twin row page sizes in NormalizeDigitalTwinRowsLimit, and the cap
    /// quoted in the source-wide scan warning text.
    /// </summary>
    private const int DigitalTwinFilterScanLimit = 5000;
    /// <summary>
    /// Shape-length field names tried in order when the registered LengthField is blank or missing
    /// from the layer schema. Lookups are case-insensitive and also match normalized tokens, so
    /// these spellings can reach the same schema field.
    /// </summary>
    private static readonly string[] LengthFieldFallbacks =
    [
        "SHAPE_Length",
        "Shape_Length",
        "Shape__Length"
    ];

    /// <summary>
    /// Every schema read and feature query in this class goes through this source; any
    /// IAssetFeatureSource can be injected through the second constructor.
    /// </summary>
    private readonly IAssetFeatureSource _featureSource;

    /// <summary>
    /// Parameterless constructor wires the ArcGIS-backed feature source built by
    /// AssetFeatureSourceFactory.
    /// </summary>
    public AssetDataService()
        : this(AssetFeatureSourceFactory.CreateArcGis())
    {
    }

    public AssetDataService(IAssetFeatureSource featureSource)
    {
        // A null feature source is rejected at construction, so later calls use _featureSource
        // without null checks.
        _featureSource = featureSource ?? throw new ArgumentNullException(nameof(featureSource));
    }

    /// <summary>
    /// Reports, for every asset type of one domain, whether its layer is mapped, whether its schema
    /// loads, whether attributes can be read and which semantic fields resolve. A blank requested
    /// domain defaults to the registry's active one, and a different domain is refused, so only the
    /// active registry is ever inspected.
    /// </summary>
    public AssetRegistryStatusResult GetRegistryStatus(AssetRegistryStatusRequest request)
    {
        if (request == null)
        {
            return new AssetRegistryStatusResult
            {
                Ready = false,
                Reason = "AssetRegistryStatusRequest is required.",
                Provenance = CreateProvenance("AssetRegistryStatusRequest", "missing request")
            };
        }

        var provenance = CreateProvenance(AssetRegInfoSource, "Asset registry status source resolution");
        // Both the AssetService singleton and its registry may be null; either case gives a
        // not-ready result that still echoes the normalized requested domain.
        var regInfo = CyneTraApplication.AssetService.GetInstance()?.AssetRegInfo;
        var requestedDomain = NormalizeDomain(request.AssetDomain);
        if (regInfo == null)
        {
            return new AssetRegistryStatusResult
            {
                Ready = false,
                Reason = "AssetService.AssetRegInfo is not available.",
                AssetDomain = requestedDomain,
                ActiveDomain = string.Empty,
                Provenance = provenance
            };
        }

        var activeDomain = GetDomain(regInfo);
        // A blank requested domain falls back to the registry's active domain: requesting an empty
        // domain while the active one is sewer reports on sewer.
        var assetDomain = string.IsNullOrWhiteSpace(requestedDomain) ? activeDomain : requestedDomain;
        if (!IsSupportedDomain(assetDomain))
        {
            return new AssetRegistryStatusResult
            {
                Ready = false,
                Reason = "Asset domain must be water or sewer.",
                AssetDomain = assetDomain,
                ActiveDomain = activeDomain,
                Provenance = provenance
            };
        }

        if (!string.Equals(assetDomain, activeDomain, StringComparison.OrdinalIgnoreCase))
        {
            return new AssetRegistryStatusResult
            {
                Ready = false,
                Reason = "Requested asset domain does not match AssetService.AssetRegInfo.AssetCategory.",
                AssetDomain = assetDomain,
                ActiveDomain = activeDomain,
                Provenance = provenance
            };
        }

        // Clamps the sample size to 1..25: 0 becomes 1, 10 stays 10 and 100 becomes 25. The value
        // only matters when IncludeSample is true.
        var sampleLimit = Math.Min(Math.Max(request.SampleLimit, 1), 25);
        // Each asset type id gets its own status, which may cost one schema read and one sample
        // query per type, so the work grows with the number of enum values enumerated.
        var assetTypes = EnumerateAssetTypeIds(assetDomain)
            .Select(assetTypeId => GetAssetTypeRegistryStatus(regInfo, assetDomain, assetTypeId, request.IncludeSample, sampleLimit))
            .ToList();

        // AttributeReadReady is a bool?, so the ready count compares it with true explicitly;
        // SchemaReadyCount uses the plain bool.
        return new AssetRegistryStatusResult
        {
            Ready = true,
            AssetDomain = assetDomain,
            ActiveDomain = activeDomain,
            TotalAssetTypes = assetTypes.Count,
            SchemaReadyCount = assetTypes.Count(assetType => assetType.SchemaReady),
            AttributeReadReadyCount = assetTypes.Count(assetType => assetType.AttributeReadReady == true),
            AssetTypes = assetTypes,
            Provenance = provenance
        };
    }

    /// <summary>
    /// Describes the fields of one asset type. Live layer schema is preferred, decorated with the
    /// registry's display settings; only when the layer yields no fields does it fall back to the
    /// registry FieldDisplayInfo list on its own.
    /// </summary>
    public AssetPropertyMetadataResult GetPropertyMetadata(AssetPropertyMetadataRequest request)
    {
        if (request == null)
        {
            return new AssetPropertyMetadataResult
            {
                Ready = false,
                Reason = "AssetPropertyMetadataRequest is required.",
                Provenance = CreateProvenance("AssetPropertyMetadataRequest", "missing request")
            };
        }

        var provenance = CreateProvenance(AssetRegInfoSource, "Property metadata source resolution");
        // Resolution checks domain and type through the resolver. On failure the request's raw
        // asset type text is echoed, and the type name is looked up from the resolver's domain and
        // id.
        var source = ResolveAssetSource(request.AssetDomain, request.AssetType);
        if (!source.Ready)
        {
            return NotReadyMetadata(
                source.AssetDomain,
                request.AssetType,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerName: null,
                source.Reason ?? "Asset source is not ready.",
                provenance);
        }

        var fields = source.AssetRegInfo.GetFieldDisplayInfo(source.AssetTypeId);
        // The display infos are materialized once: the array feeds the registry-only fallback
        // list, while the case-insensitive dictionary (first entry per name wins) decorates layer
        // fields.
        CyneTra.Core.FieldDisplayInfo[] fieldDisplayInfos = fields?.ToArray();
        var fieldDisplayByName = GetFieldDisplayDictionary(fields);
        var layerMapping = source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId);
        // Without a mapped layer name no schema call is made and the method goes straight to the
        // registry fields.
        var layerSchema = string.IsNullOrWhiteSpace(layerMapping?.LayerName)
            ? null
            : _featureSource.GetSchema(layerMapping.LayerName);
        // Geometry fields are always dropped and hidden fields are dropped unless IncludeHidden. A
        // field is hidden when its display info says so or, with no display info, when its name
        // contains 'SHAPE_'.
        var layerFields = layerSchema != null
            ? layerSchema.Fields
                .Where(field => !field.IsGeometry)
                .Select(field => ToMetadata(field, fieldDisplayByName))
                .Where(field => request.IncludeHidden || field.Visible)
                .ToList()
            : null;
        // An empty list counts as no layer fields, so a layer whose every field is hidden also
        // falls through to the registry list below, which is filtered by its own Visible flags.
        if (layerFields is { Count: > 0 })
        {
            provenance.Add(new AssetDataProvenance(LayerSchemaSource, $"Mapped layer '{layerMapping?.LayerName}' fields"));
            return new AssetPropertyMetadataResult
            {
                Ready = true,
                AssetDomain = source.AssetDomain,
                AssetType = source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                AssetTypeId = source.AssetTypeId,
                AssetTypeName = GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                LayerName = layerMapping?.LayerName,
                Fields = layerFields,
                Provenance = provenance
            };
        }

        // Only a null display list is an error; an empty registry list still returns Ready with
        // zero fields.
        if (fieldDisplayInfos == null)
        {
            return NotReadyMetadata(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping?.LayerName,
                $"Mapped layer schema for asset type '{GetAssetTypeName(source.AssetDomain, source.AssetTypeId)}' ({source.AssetTypeId}) is not available.",
                provenance);
        }

        // Registry-only metadata marks each field with FieldDisplayInfoSource and adds no
        // provenance entry, unlike the layer path above.
        return new AssetPropertyMetadataResult
        {
            Ready = true,
            AssetDomain = source.AssetDomain,
            AssetType = source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
            AssetTypeId = source.AssetTypeId,
            AssetTypeName = GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
            LayerName = layerMapping?.LayerName,
            Fields = fieldDisplayInfos
                .Where(field => request.IncludeHidden || field.Visible)
                .Select(ToMetadata)
                .ToList(),
            Provenance = provenance
        };
    }

    /// <summary>
    /// Attribute read whose page size defaults to 100 and is capped at 1000 by NormalizeLimit.
    /// </summary>
    public AssetAttributesResult GetAttributes(AssetAttributesRequest request)
    {
        return GetAttributesCore(request, NormalizeLimit);
    }

    /// <summary>
    /// Same pipeline as GetAttributes, but NormalizeQueryLimit only turns 0 or less into 100 and
    /// sets no upper cap, so a Limit of 20000 reaches the feature query unchanged.
    /// </summary>
    public AssetAttributesResult GetQueryAttributes(AssetAttributesRequest request)
    {
        return GetAttributesCore(request, NormalizeQueryLimit);
    }

    /// <summary>
    /// Shared attribute read: resolve the asset source, its mapped layer and schema, build a field
    /// lookup, resolve requested fields and filters against it, then run one paged feature query.
    /// Each early exit returns a not-ready result carrying the already normalized offset and limit
    /// plus the provenance collected so far.
    /// </summary>
    private AssetAttributesResult GetAttributesCore(AssetAttributesRequest request, Func<int, int> normalizeLimit)
    {
        if (request == null)
        {
            return new AssetAttributesResult
            {
                Ready = false,
                Reason = "AssetAttributesRequest is required.",
                Provenance = CreateProvenance("AssetAttributesRequest", "missing request")
            };
        }

        var limit = normalizeLimit(request.Limit);
        // Negative offsets are treated as 0.
        var offset = Math.Max(0, request.Offset);
        var provenance = CreateProvenance(AssetRegInfoSource, "Attribute source resolution");
        var source = ResolveAssetSource(request.AssetDomain, request.AssetType);
        if (!source.Ready)
        {
            return NotReadyAttributes(source.AssetDomain, request.AssetType, null, string.Empty, null, request.AssetId, offset, limit, source.Reason ?? "Asset source is not ready.", provenance);
        }

        var layerMapping = source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId);
        if (string.IsNullOrWhiteSpace(layerMapping?.LayerName))
        {
            return NotReadyAttributes(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                null,
                request.AssetId,
                offset,
                limit,
                $"Mapped layer for asset type '{GetAssetTypeName(source.AssetDomain, source.AssetTypeId)}' ({source.AssetTypeId}) is not configured.",
                provenance);
        }

        // The schema is needed twice: to pick the default fields and to build the alias lookup
        // that guards requested fields and filters.
        var schema = _featureSource.GetSchema(layerMapping.LayerName);
        if (!schema.Ready)
        {
            provenance.Add(new AssetDataProvenance(FeatureSource, schema.Reason ?? "Feature schema not ready."));
            return NotReadyAttributes(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping.LayerName,
                request.AssetId,
                offset,
                limit,
                schema.Reason ?? "Mapped layer schema is not available.",
                provenance);
        }

        var fieldDisplayByName = GetFieldDisplayDictionary(source.AssetRegInfo.GetFieldDisplayInfo(source.AssetTypeId));
        // Default projection when the request lists no fields: each non-geometry field that
        // display settings mark visible or, lacking display info, whose name has no 'SHAPE_'.
        // IncludeHidden keeps every non-geometry field.
        var defaultFields = schema.Fields
            .Where(field => !field.IsGeometry)
            .Where(field => request.IncludeHidden || IsDefaultVisibleField(field, fieldDisplayByName))
            .ToList();
        // The lookup covers all schema fields, hidden and geometry ones included, so explicit
        // field requests and filters may name fields outside the default projection.
        var fieldLookup = CreateFieldLookup(schema.Fields, fieldDisplayByName);
        // Registered semantic names such as 'asset id' or 'diameter' are added after the schema
        // names and replace any schema key they collide with.
        AddRegisteredFieldAliases(fieldLookup, layerMapping);
        // Fails on the first blank or unknown requested field; names that resolve to the same
        // schema field are kept once.
        var fieldResolution = ResolveRequestedFields(request.Fields, defaultFields, fieldLookup);
        if (!fieldResolution.Ready)
        {
            return NotReadyAttributes(source.AssetDomain, source.AssetTypeId.ToString(CultureInfo.InvariantCulture), source.AssetTypeId, GetAssetTypeName(source.AssetDomain, source.AssetTypeId), layerMapping.LayerName, request.AssetId, offset, limit, fieldResolution.Reason, provenance);
        }

        var filters = new List<AssetDataFilter>();
        // An AssetId becomes an equals filter on the registered IDField, ANDed with any caller
        // filters. Without a registered IDField the id cannot be applied, so the request is
        // refused rather than run unfiltered.
        if (!string.IsNullOrWhiteSpace(request.AssetId))
        {
            if (string.IsNullOrWhiteSpace(layerMapping.IDField))
            {
                return NotReadyAttributes(source.AssetDomain, source.AssetTypeId.ToString(CultureInfo.InvariantCulture), source.AssetTypeId, GetAssetTypeName(source.AssetDomain, source.AssetTypeId), layerMapping.LayerName, request.AssetId, offset, limit, $"Mapped layer '{layerMapping.LayerName}' does not define an asset ID field.", provenance);
            }

            filters.Add(new AssetDataFilter(layerMapping.IDField, "equals", request.AssetId));
        }

        if (request.Filters != null)
        {
            filters.AddRange(request.Filters);
        }

        // Every filter field must resolve through the lookup, so only schema field names reach the
        // WHERE text; values are rendered as SQL literals.
        if (!TryBuildWhereClause(filters, fieldLookup, out var whereClause, out var filterReason))
        {
            return NotReadyAttributes(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping.LayerName,
                request.AssetId,
                offset,
                limit,
                filterReason ?? "Asset attribute filter is invalid.",
                provenance);
        }

        // One query with the caller's offset and limit; Truncated in the result is taken from the
        // feature source, not computed here.
        var query = new AssetFeatureQuery(layerMapping.LayerName, whereClause, fieldResolution.Fields, offset, limit);
        var result = _featureSource.Query(query);
        // Query provenance is appended before the readiness check, so a failed query still shows
        // which layer call was made.
        provenance.AddRange(result.Provenance);
        if (!result.Ready)
        {
            return NotReadyAttributes(source.AssetDomain, source.AssetTypeId.ToString(CultureInfo.InvariantCulture), source.AssetTypeId, GetAssetTypeName(source.AssetDomain, source.AssetTypeId), layerMapping.LayerName, request.AssetId, offset, limit, result.Reason ?? "Mapped layer query is not ready.", provenance);
        }

        // When the request listed a field named assetId, rows also get an 'assetId' key copied
        // from the registered IDField value; for example a FACILITYID of 'P-12' also appears as
        // assetId 'P-12'.
        var rows = AddCanonicalAssetIdAlias(result.Rows, request.Fields, layerMapping.IDField);
        return new AssetAttributesResult
        {
            Ready = true,
            AssetDomain = source.AssetDomain,
            AssetType = source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
            AssetTypeId = source.AssetTypeId,
            AssetTypeName = GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
            LayerName = layerMapping.LayerName,
            AssetId = request.AssetId,
            Offset = offset,
            Limit = limit,
            Returned = rows.Count,
            Truncated = result.Truncated,
            Rows = rows,
            Provenance = provenance
        };
    }

    /// <summary>
    /// Computes grouped metrics over at most maxRows matching features. Rows are fetched in one
    /// query starting at offset 0 and aggregated in memory; the result is marked Partial when
    /// either the row cap or the group cap was reached.
    /// </summary>
    public AssetAggregateResult GetAggregate(AssetAggregateRequest request)
    {
        if (request == null)
        {
            return new AssetAggregateResult
            {
                Ready = false,
                Reason = "AssetAggregateRequest is required.",
                Provenance = CreateProvenance("AssetAggregateRequest", "missing request")
            };
        }

        var provenance = CreateProvenance(AssetRegInfoSource, "Aggregate source resolution");
        var source = ResolveAssetSource(request.AssetDomain, request.AssetType);
        if (!source.Ready)
        {
            // NormalizeScanMode is applied on early failures too, so the echoed scan mode is the
            // same text that validation later checks.
            return NotReadyAggregate(
                source.AssetDomain,
                request.AssetType,
                null,
                string.Empty,
                null,
                NormalizeScanMode(request.ScanMode),
                request.MaxRows,
                request.MaxGroups,
                source.Reason ?? "Asset source is not ready.",
                provenance);
        }

        var layerMapping = source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId);
        if (string.IsNullOrWhiteSpace(layerMapping?.LayerName))
        {
            return NotReadyAggregate(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                null,
                NormalizeScanMode(request.ScanMode),
                request.MaxRows,
                request.MaxGroups,
                $"Mapped layer for asset type '{GetAssetTypeName(source.AssetDomain, source.AssetTypeId)}' ({source.AssetTypeId}) is not configured.",
                provenance);
        }

        var schema = _featureSource.GetSchema(layerMapping.LayerName);
        if (!schema.Ready)
        {
            provenance.Add(new AssetDataProvenance(FeatureSource, schema.Reason ?? "Feature schema not ready."));
            return NotReadyAggregate(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping.LayerName,
                NormalizeScanMode(request.ScanMode),
                request.MaxRows,
                request.MaxGroups,
                schema.Reason ?? "Mapped layer schema is not available.",
                provenance);
        }

        // Only 'bounded' is accepted: a blank mode becomes 'bounded' and any other text, such as
        // 'full', is kept trimmed and refused.
        var scanMode = NormalizeScanMode(request.ScanMode);
        if (!string.Equals(scanMode, "bounded", StringComparison.OrdinalIgnoreCase))
        {
            return NotReadyAggregate(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping.LayerName,
                scanMode,
                request.MaxRows,
                request.MaxGroups,
                "Asset aggregate scanMode must be bounded. Full layer scans are not exposed in V1; increase maxRows within the bounded cap and use partial/truncated metadata.",
                provenance);
        }

        // Row and group caps are normalized before field resolution, so every later not-ready
        // result echoes the effective values rather than the raw request.
        var maxRows = NormalizeAggregateMaxRows(request.MaxRows);
        var maxGroups = NormalizeAggregateMaxGroups(request.MaxGroups);
        var fieldDisplayByName = GetFieldDisplayDictionary(source.AssetRegInfo.GetFieldDisplayInfo(source.AssetTypeId));
        var fieldLookup = CreateFieldLookup(schema.Fields, fieldDisplayByName);
        AddRegisteredFieldAliases(fieldLookup, layerMapping);
        // Resolves groupBy and metric fields through the same alias lookup as attribute filters
        // and yields the deduplicated list of fields the query has to return.
        if (!TryResolveAggregateFields(request.GroupBy, request.Metrics, fieldLookup, out var groupFields, out var metrics, out var queryFields, out var fieldReason))
        {
            return NotReadyAggregate(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping.LayerName,
                scanMode,
                maxRows,
                maxGroups,
                fieldReason ?? "Asset aggregate fields are invalid.",
                provenance);
        }

        // Aggregates take only caller filters; there is no AssetId shortcut as in attribute reads.
        var filters = request.Filters?.ToList() ?? new List<AssetDataFilter>();
        if (!TryBuildWhereClause(filters, fieldLookup, out var whereClause, out var filterReason))
        {
            return NotReadyAggregate(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping.LayerName,
                scanMode,
                maxRows,
                maxGroups,
                filterReason ?? "Asset aggregate filter is invalid.",
                provenance);
        }

        // Offset is fixed at 0, so every call scans the same first maxRows matches; aggregates
        // cannot page through a layer.
        var query = new AssetFeatureQuery(layerMapping.LayerName, whereClause, queryFields, 0, maxRows);
        var result = _featureSource.Query(query);
        provenance.AddRange(result.Provenance);
        if (!result.Ready)
        {
            return NotReadyAggregate(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping.LayerName,
                scanMode,
                maxRows,
                maxGroups,
                result.Reason ?? "Asset aggregate query is not ready.",
                provenance);
        }

        // Groups are built from the fetched rows in returned order; new groups met after maxGroups
        // is reached are dropped.
        var aggregateResult = BuildAggregateGroups(result.Rows, groupFields, metrics, maxGroups);
        var warnings = new List<string>();
        if (result.Truncated)
        {
            // Truncated means the feature source reported rows beyond maxRows; the warning quotes
            // the cap, for example 'scanned 50000 matching rows'.
            warnings.Add($"Aggregate scanned {maxRows} matching rows; result may be partial.");
        }

        if (aggregateResult.GroupsTruncated)
        {
            warnings.Add($"Aggregate reached the maxGroups limit of {maxGroups}; some groups were omitted.");
        }

        // RowsScanned is the number of rows actually returned, which is below maxRows when fewer
        // features match the filters.
        return new AssetAggregateResult
        {
            Ready = true,
            AssetDomain = source.AssetDomain,
            AssetType = source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
            AssetTypeId = source.AssetTypeId,
            AssetTypeName = GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
            LayerName = layerMapping.LayerName,
            ScanMode = scanMode,
            MaxRows = maxRows,
            MaxGroups = maxGroups,
            RowsScanned = result.Rows.Count,
            Truncated = result.Truncated,
            Partial = result.Truncated || aggregateResult.GroupsTruncated,
            Groups = aggregateResult.Groups,
            Warnings = warnings,
            Provenance = provenance
        };
    }

    /// <summary>
    /// Digital twin properties from the loaded model, or from a scenario model opened from disk;
    /// passing fields as null means every readable property.
    /// </summary>
    public AssetDigitalTwinPropertiesResult GetDigitalTwinProperties(AssetDigitalTwinPropertiesRequest request)
    {
        return GetDigitalTwinProperties(request, fields: null, runModel: null);
    }

    /// <summary>
    /// Reads from the supplied model instead; runModel must be a WaterModelInfo or SWMMModelInfo
    /// for the resolved domain, otherwise ResolveDigitalTwinSource reports the model as
    /// unavailable.
    /// </summary>
    public AssetDigitalTwinPropertiesResult GetDigitalTwinPropertiesFromRun(AssetDigitalTwinPropertiesRequest request, object runModel)
    {
        return GetDigitalTwinProperties(request, fields: null, runModel: runModel);
    }

    /// <summary>
    /// Materializes the section enumeration into a dictionary with ordinal, case-sensitive keys;
    /// when two objects share an id the later one wins. InvalidOperationException from the
    /// enumeration surfaces here.
    /// </summary>
    public IReadOnlyDictionary<string, IReadOnlyList<AssetDataSection>> GetDigitalTwinPropertySectionsBatch(string assetDomain, int assetTypeId, object runModel, int timeStep = 0)
    {
        var result = new Dictionary<string, IReadOnlyList<AssetDataSection>>(StringComparer.Ordinal);
        foreach (var item in EnumerateDigitalTwinPropertySections(assetDomain, assetTypeId, runModel, timeStep))
            result[item.Key] = item.Value;
        return result;
    }

    /// <summary>
    /// Default overload keeps all sections rather than only summary ones.
    /// </summary>
    public IEnumerable<KeyValuePair<string, IReadOnlyList<AssetDataSection>>> EnumerateDigitalTwinPropertySections(string assetDomain, int assetTypeId, object runModel, int timeStep = 0)
        => EnumerateDigitalTwinPropertySections(assetDomain, assetTypeId, runModel, timeStep, summaryOnly: false);

    /// <summary>
    /// Streams property sections for every model object of one type. Being an iterator, none of its
    /// body runs, including the readiness checks that throw InvalidOperationException, until the
    /// caller starts enumerating. Objects without an AssetId are skipped and hidden fields always
    /// apply.
    /// </summary>
    public IEnumerable<KeyValuePair<string, IReadOnlyList<AssetDataSection>>> EnumerateDigitalTwinPropertySections(string assetDomain, int assetTypeId, object runModel, int timeStep, bool summaryOnly)
    {
        var resolved = ResolveAssetSource(assetDomain, assetTypeId.ToString(CultureInfo.InvariantCulture));
        if (!resolved.Ready || resolved.AssetRegInfo is null)
            throw new InvalidOperationException(resolved.Reason ?? "Asset source is not ready.");

        var registration = resolved.AssetRegInfo;
        var modelService = CyneTraApplication.ModelService.GetInstance();
        // The InfoTable is used only when the registry enables it; EnsureSeedTableInfo then gives
        // it a TableInfo if it has none.
        InfoTable infoTable = registration.InforTableEnable ? modelService?.GetInfoTable(assetTypeId) : null;
        EnsureSeedTableInfo(infoTable);

        IEnumerable<object> objects;
        HashSet<string> hiddenFields;
        if (string.Equals(resolved.AssetDomain, AssetServiceContextResolver.WaterDomain, StringComparison.OrdinalIgnoreCase))
        {
            // A runModel of the right type is used as is and a null runModel falls back to the
            // model loaded in ModelService; a runModel of the other domain's type leaves model
            // null and throws.
            var model = runModel as WaterModelInfo ?? (runModel == null ? modelService?.ModelInfo : null);
            if (model is null) throw new InvalidOperationException("Water model properties are unavailable.");
            // Each object is shallow-copied before units, time step, unit infos and element info
            // are set, so those setters act on the copy rather than on the object held by the
            // model. The Select is lazy, so copies are made one at a time as the loop below
            // advances.
            objects = GetWaterModelObjects(model, (WaterAssetType)assetTypeId)?.Select(item => { var x = CloneModelObjectForRead(item); ApplyWaterDigitalTwinContext(x, model, timeStep, infoTable, registration.WaterUnitInfos); return x; });
            hiddenFields = WaterModelInfo.GetHiddenFields((WaterAssetType)assetTypeId, registration.PropertyVisible, registration.DemandCats);
        }
        else
        {
            var model = runModel as SWMMModelInfo ?? (runModel == null ? modelService?.SWMMModelInfo : null);
            if (model is null) throw new InvalidOperationException("Sewer model properties are unavailable.");
            objects = GetSewerModelObjects(model, (SewerAssetType)assetTypeId)?.Select(item => { var x = CloneModelObjectForRead(item); ApplySewerDigitalTwinContext(x, model, timeStep, infoTable, registration.SWMMUnitInfos); return x; });
            hiddenFields = SWMMModelInfo.GetHiddenFields((SewerAssetType)assetTypeId, registration.PropertyVisible);
        }
        if (objects is null)
            throw new InvalidOperationException($"Model properties for object type '{assetTypeId}' are unavailable.");

        foreach (var modelObject in objects)
        {
            var assetId = GetModelObjectAssetId(modelObject);
            if (string.IsNullOrWhiteSpace(assetId)) continue;
            // The descriptor exposes the object's properties together with InfoTable columns,
            // minus the hidden fields, which this method never lifts.
            var descriptor = new CustomerClassDescriptor(modelObject, infoTable?.TableInfo, hiddenFields);
            // Output and summary categories are included only when a runModel was supplied;
            // summaryOnly keeps only categories whose normalized name starts with 'Summary'.
            yield return new KeyValuePair<string, IReadOnlyList<AssetDataSection>>(
                assetId,
                ToDigitalTwinSections(modelObject, descriptor, runModel != null, null, summaryOnly));
        }
    }

    /// <summary>
    /// Single-asset digital twin read shared by the public wrappers and GetDigitalTwinRowsCore. A
    /// non-empty fields set limits sections to properties with those names; runModel, when given,
    /// replaces both the loaded and the scenario model.
    /// </summary>
    private AssetDigitalTwinPropertiesResult GetDigitalTwinProperties(
        AssetDigitalTwinPropertiesRequest request,
        ISet<string> fields,
        object runModel = null)
    {
        if (request == null)
        {
            return new AssetDigitalTwinPropertiesResult
            {
                Ready = false,
                Reason = "AssetDigitalTwinPropertiesRequest is required.",
                Provenance = CreateProvenance("AssetDigitalTwinPropertiesRequest", "missing request")
            };
        }

        var provenance = CreateProvenance(AssetRegInfoSource, "Digital twin property source resolution");
        provenance.Add(new AssetDataProvenance(ModelServiceSource, "Digital twin model object source"));
        var source = ResolveAssetSource(request.AssetDomain, request.AssetType);
        if (!source.Ready)
        {
            return NotReadyDigitalTwin(
                source.AssetDomain,
                request.AssetType,
                null,
                string.Empty,
                null,
                request.AssetId,
                source.Reason ?? "Asset source is not ready.",
                provenance);
        }

        var assetService = CyneTraApplication.AssetService.GetInstance();
        var modelService = CyneTraApplication.ModelService.GetInstance();
        // Scenario precedence is the requested name, then the registry's active scenario, then
        // 'Base'. When the result differs from the active scenario (blank and any casing of 'Base'
        // compare equal), the model is opened from that scenario's files instead of the loaded
        // one.
        var scenarioName = ResolveScenarioName(request.ScenarioName, source.AssetRegInfo.ActiveScenario);
        var useIsolatedScenarioModel = !IsSameScenario(scenarioName, ResolveScenarioName(null, source.AssetRegInfo.ActiveScenario));
        // A negative explicit TimeStep is rejected; an omitted one defaults to the active time
        // step, with a negative active value clamped to 0.
        if (request.TimeStep is < 0)
        {
            return NotReadyDigitalTwin(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId)?.LayerName,
                request.AssetId,
                "Digital twin timeStep must be zero or greater.",
                provenance);
        }

        var timeStep = request.TimeStep ?? Math.Max(0, source.AssetRegInfo.ActiveTimeStep);
        // The InfoTable comes from the loaded ModelService even when an isolated scenario model
        // supplies the object.
        var infoTable = source.AssetRegInfo.InforTableEnable ? modelService?.GetInfoTable(source.AssetTypeId) : null;
        var warnings = new List<string>();
        // Passing request.TimeStep != null enables range checking against the object's Output
        // collection, which ResolveDigitalTwinSource applies only when no runModel is given.
        var twinSource = ResolveDigitalTwinSource(
            source.AssetDomain,
            source.AssetTypeId,
            request.AssetId,
            scenarioName,
            timeStep,
            useIsolatedScenarioModel,
            request.TimeStep != null,
            assetService,
            modelService,
            infoTable,
            source.AssetRegInfo,
            provenance,
            runModel);
        if (!twinSource.Ready)
        {
            return NotReadyDigitalTwin(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId)?.LayerName,
                request.AssetId,
                twinSource.Reason ?? "Digital twin model source is not ready.",
                provenance);
        }

        // A ready source can still hold a null object: the model was available but no object
        // carried the requested AssetId (ordinal, case-sensitive match).
        if (twinSource.ModelObject == null)
        {
            return NotReadyDigitalTwin(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId)?.LayerName,
                request.AssetId,
                $"Digital twin model object lookup for asset id '{request.AssetId}' returned no result.",
                provenance);
        }

        // Seeding runs before the descriptor is built, so InfoTable columns exist when it reads
        // them.
        EnsureSeedTableInfo(infoTable);
        // IncludeHidden passes no hidden set to the descriptor, so hidden properties are exposed
        // too.
        var descriptor = new CustomerClassDescriptor(
            twinSource.ModelObject,
            infoTable?.TableInfo,
            request.IncludeHidden ? null : twinSource.HiddenFields);
        var sections = ToDigitalTwinSections(
            twinSource.ModelObject,
            descriptor,
            request.IncludeOutputSummary,
            fields);

        // When no section has fields, the result holds no sections unless IncludeEmptySections is
        // set, in which case one empty 'Digital Twin' section stands in so callers always see at
        // least one.
        return new AssetDigitalTwinPropertiesResult
        {
            Ready = true,
            AssetDomain = source.AssetDomain,
            AssetType = source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
            AssetTypeId = source.AssetTypeId,
            AssetTypeName = GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
            LayerName = source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId)?.LayerName,
            AssetId = request.AssetId,
            ScenarioName = scenarioName,
            TimeStep = timeStep,
            ScenarioSensitive = true,
            TimeStepSensitive = true,
            Sections = sections.Count <= 0 && !request.IncludeEmptySections
                ? []
                : sections.Count > 0 ? sections : [new AssetDataSection("Digital Twin", [])],
            Provenance = provenance,
            Warnings = warnings
        };
    }

    /// <summary>
    /// Paged digital twin rows with the page size clamped to 1..5000 (0 becomes 100); per-asset ids
    /// are paged through GetAttributes.
    /// </summary>
    public AssetDigitalTwinRowsResult GetDigitalTwinRows(AssetDigitalTwinRowsRequest request)
    {
        return GetDigitalTwinRowsCore(request, NormalizeDigitalTwinRowsLimit, useQueryAttributesForAssetIds: false);
    }

    /// <summary>
    /// Variant whose page size has no upper cap and whose per-asset id paging uses
    /// GetQueryAttributes.
    /// </summary>
    public AssetDigitalTwinRowsResult GetQueryDigitalTwinRows(AssetDigitalTwinRowsRequest request)
    {
        return GetDigitalTwinRowsCore(request, NormalizeQueryLimit, useQueryAttributesForAssetIds: true);
    }

    /// <summary>
    /// Builds one flat row per asset: AssetId plus every property value keyed by property name. It
    /// first tries a fast path that reads all model objects of the type at once; failing that, it
    /// pages asset ids from the feature layer and reads each asset separately. Requests with
    /// filters use only the fast path, and a per-asset listing without an AssetId must be allowed
    /// by the request.
    /// </summary>
    private AssetDigitalTwinRowsResult GetDigitalTwinRowsCore(
        AssetDigitalTwinRowsRequest request,
        Func<int, int> normalizeLimit,
        bool useQueryAttributesForAssetIds)
    {
        if (request == null)
        {
            return new AssetDigitalTwinRowsResult
            {
                Ready = false,
                Reason = "AssetDigitalTwinRowsRequest is required.",
                Provenance = CreateProvenance("AssetDigitalTwinRowsRequest", "missing request")
            };
        }

        var offset = Math.Max(0, request.Offset);
        var limit = normalizeLimit(request.Limit);
        // projectionFields are the output columns; sourceFields adds filter fields so rows still
        // hold the values the filters test. With no projection the loop stops at once and
        // sourceFields stays empty, which means every property is read.
        var projectionFields = NormalizeRequestedFields(request.Fields);
        var sourceFields = new HashSet<string>(projectionFields, StringComparer.OrdinalIgnoreCase);
        foreach (var filterField in request.Filters?.Select(filter => filter.Field) ?? [])
        {
            if (projectionFields.Count == 0)
                break;
            // AssetId is not a property to read: every row gets it from the model object's id.
            if (!string.Equals(filterField, "AssetId", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(filterField, "AssetID", StringComparison.OrdinalIgnoreCase))
                sourceFields.Add(filterField);
        }
        var rows = new List<IReadOnlyDictionary<string, object>>();
        var fieldsByName = new Dictionary<string, AssetFieldMetadata>(StringComparer.OrdinalIgnoreCase);
        var warnings = new List<string>();
        var provenance = CreateProvenance(AssetRegInfoSource, "Digital twin rows source resolution");
        provenance.Add(new AssetDataProvenance(ModelServiceSource, "Digital twin model object source"));
        // Filters are checked for a field, a known operator and a value (unless isNull or
        // isNotNull) before any model is touched.
        if (!ValidateDigitalTwinFilters(request.Filters, out var filterError))
        {
            return new AssetDigitalTwinRowsResult
            {
                Ready = false,
                Reason = filterError,
                Offset = offset,
                Limit = limit,
                Provenance = provenance
            };
        }

        var assetId = string.IsNullOrWhiteSpace(request.AssetId) ? null : request.AssetId.Trim();
        // Requests with filters and no AssetId depend on the fast source-wide path and never use
        // the per-asset fallback below.
        var useSourceWideFilterScan = assetId is null && request.Filters is { Count: > 0 };
        // TryGetSourceWideDigitalTwinRows returns true for success and for definite failures such
        // as a bad time step; false means the fast path could not start and the checks below
        // decide what happens.
        if (assetId is null && TryGetSourceWideDigitalTwinRows(request, offset, limit, sourceFields, projectionFields, provenance, out var sourceWideResult))
        {
            return sourceWideResult;
        }

        if (useSourceWideFilterScan)
        {
            var source = ResolveAssetSource(request.AssetDomain, request.AssetType);
            return new AssetDigitalTwinRowsResult
            {
                Ready = false,
                Reason = "Source-wide Digital Twin filters require fast source-wide Digital Twin rows; the fast model source is not available and broad per-asset fallback is disabled for filtered requests.",
                AssetDomain = source.AssetDomain,
                AssetType = source.Ready
                    ? source.AssetTypeId.ToString(CultureInfo.InvariantCulture)
                    : request.AssetType,
                AssetTypeId = source.Ready ? source.AssetTypeId : null,
                AssetTypeName = source.Ready
                    ? GetAssetTypeName(source.AssetDomain, source.AssetTypeId)
                    : string.Empty,
                LayerName = source.Ready ? source.AssetRegInfo?.LayerMappingInfo(source.AssetTypeId)?.LayerName : null,
                Offset = offset,
                Limit = limit,
                Provenance = provenance
            };
        }

        // Without an AssetId the per-asset fallback reads every asset separately, so the request
        // has to opt in through AllowSourceWidePerAssetFallback.
        if (assetId is null && !request.AllowSourceWidePerAssetFallback)
        {
            var source = ResolveAssetSource(request.AssetDomain, request.AssetType);
            return new AssetDigitalTwinRowsResult
            {
                Ready = false,
                Reason = "Source-wide Digital Twin rows are not available from the fast model source, and per-asset source-wide fallback is disabled for this request.",
                AssetDomain = source.AssetDomain,
                AssetType = source.Ready
                    ? source.AssetTypeId.ToString(CultureInfo.InvariantCulture)
                    : request.AssetType,
                AssetTypeId = source.Ready ? source.AssetTypeId : null,
                AssetTypeName = source.Ready
                    ? GetAssetTypeName(source.AssetDomain, source.AssetTypeId)
                    : string.Empty,
                LayerName = source.Ready ? source.AssetRegInfo?.LayerMappingInfo(source.AssetTypeId)?.LayerName : null,
                Offset = offset,
                Limit = limit,
                Provenance = provenance
            };
        }

        // With an AssetId this yields that single id; otherwise one page of ids read from the
        // feature layer.
        var attributesForIds = ResolveDigitalTwinRowAssetIds(request, offset, limit, useQueryAttributesForAssetIds);
        if (!attributesForIds.Ready)
        {
            return new AssetDigitalTwinRowsResult
            {
                Ready = false,
                Reason = attributesForIds.Reason,
                AssetDomain = attributesForIds.AssetDomain,
                AssetType = attributesForIds.AssetType,
                AssetTypeId = attributesForIds.AssetTypeId,
                AssetTypeName = attributesForIds.AssetTypeName,
                LayerName = attributesForIds.LayerName,
                Offset = offset,
                Limit = limit,
                Provenance = provenance
            };
        }

        string scenarioName = string.Empty;
        int? timeStep = null;
        var scenarioSensitive = true;
        var timeStepSensitive = false;
        // Each id costs a full GetDigitalTwinProperties call, including scenario resolution and
        // possibly reading a scenario model from disk.
        foreach (var candidateAssetId in attributesForIds.AssetIds)
        {
            AssetDigitalTwinPropertiesResult properties;
            try
            {
                // IncludeEmptySections is forced so an asset without readable properties still
                // produces a row; sourceFields narrows the read when a projection was requested.
                properties = GetDigitalTwinProperties(
                    new AssetDigitalTwinPropertiesRequest(
                        request.AssetDomain,
                        request.AssetType,
                        candidateAssetId,
                        request.IncludeHidden,
                        IncludeEmptySections: true,
                        request.ScenarioName,
                        request.TimeStep,
                        request.IncludeOutputSummary),
                    fields: sourceFields.Count > 0 ? sourceFields : null);
            }
            catch (Exception exception) when (request.AssetId is null)
            {
                // Exceptions become warnings only when listing without an AssetId; for a single
                // requested asset they propagate to the caller.
                AddDigitalTwinRowWarning(warnings, $"Digital twin properties for asset '{candidateAssetId}' were skipped: {exception.GetType().Name}: {exception.Message}");
                continue;
            }
            // Assets whose properties are not ready are skipped with a warning, so Returned can be
            // smaller than the page size.
            if (!properties.Ready)
            {
                AddDigitalTwinRowWarning(warnings, $"Digital twin properties for asset '{candidateAssetId}' were skipped: {properties.Reason}");
                continue;
            }

            // The reported scenario and time step are those of the last asset that succeeded; if
            // none succeeds the starting values remain: empty scenario, null time step, not
            // time-step sensitive.
            scenarioName = properties.ScenarioName;
            timeStep = properties.TimeStep;
            scenarioSensitive = properties.ScenarioSensitive;
            timeStepSensitive = properties.TimeStepSensitive;
            foreach (var warning in properties.Warnings)
            {
                AddDigitalTwinRowWarning(warnings, warning);
            }

            // Row keys are case-insensitive: a property name repeated in a later section
            // overwrites the earlier value, while the field metadata keeps the first section's
            // entry.
            var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
            {
                ["AssetId"] = candidateAssetId
            };
            fieldsByName.TryAdd("AssetId", new AssetFieldMetadata("AssetId", "Asset ID", "Digital Twin", true, null, ModelServiceSource, true));
            foreach (var section in properties.Sections)
            {
                foreach (var field in section.Fields)
                {
                    row[field.Name] = field.Value;
                    fieldsByName.TryAdd(field.Name, new AssetFieldMetadata(
                        field.Name,
                        field.DisplayName,
                        section.Name,
                        true,
                        field.Unit,
                        field.Source,
                        true));
                }
            }

            rows.Add(row);
        }

        // With no filters this returns all rows unchanged.
        var filteredRows = ApplyDigitalTwinFilters(rows, request.Filters, out var filterReason);
        if (filterReason is not null)
        {
            return new AssetDigitalTwinRowsResult
            {
                Ready = false,
                Reason = filterReason,
                AssetDomain = attributesForIds.AssetDomain,
                AssetType = attributesForIds.AssetType,
                AssetTypeId = attributesForIds.AssetTypeId,
                AssetTypeName = attributesForIds.AssetTypeName,
                LayerName = attributesForIds.LayerName,
                AssetId = request.AssetId,
                ScenarioName = scenarioName,
                TimeStep = timeStep,
                ScenarioSensitive = scenarioSensitive,
                TimeStepSensitive = timeStepSensitive,
                Offset = offset,
                Limit = limit,
                Provenance = provenance
            };
        }

        var pagedRows = useSourceWideFilterScan
            ? filteredRows.Skip(offset).Take(limit).ToList()
            : filteredRows;
        // Projection keeps AssetId plus the requested fields, and the field metadata list follows
        // the same rule.
        var projectedRows = ProjectDigitalTwinRows(pagedRows, projectionFields);
        var projectedFields = fieldsByName.Values
            .Where(field => projectionFields.Count == 0 || string.Equals(field.Name, "AssetId", StringComparison.OrdinalIgnoreCase) || projectionFields.Contains(field.Name))
            .ToList();

        if (useSourceWideFilterScan && attributesForIds.Truncated)
        {
            warnings.Add($"Digital twin source-wide filter scan reached the bounded cap of {DigitalTwinFilterScanLimit} primary rows; more matching digital twin rows may exist beyond the scanned window.");
        }

        return new AssetDigitalTwinRowsResult
        {
            Ready = true,
            AssetDomain = attributesForIds.AssetDomain,
            AssetType = attributesForIds.AssetType,
            AssetTypeId = attributesForIds.AssetTypeId,
            AssetTypeName = attributesForIds.AssetTypeName,
            LayerName = attributesForIds.LayerName,
            AssetId = assetId,
            ScenarioName = scenarioName,
            TimeStep = timeStep,
            ScenarioSensitive = scenarioSensitive,
            TimeStepSensitive = timeStepSensitive,
            Offset = offset,
            Limit = limit,
            Returned = projectedRows.Count,
            Truncated = attributesForIds.Truncated || (useSourceWideFilterScan && filteredRows.Count > offset + limit),
            Fields = projectedFields,
            Rows = projectedRows,
            Warnings = warnings,
            Provenance = provenance
        };
    }

    /// <summary>
    /// Picks the ids for one page of per-asset rows. A requested id is returned as given after a
    /// one-row attribute query that only requires the layer to be queryable, not that the id
    /// exists. Without an id, pages larger than GetAttributes allows are read straight from the
    /// primary layer.
    /// </summary>
    private DigitalTwinRowAssetIdSource ResolveDigitalTwinRowAssetIds(
        AssetDigitalTwinRowsRequest request,
        int offset,
        int limit,
        bool useQueryAttributes)
    {
        var assetId = string.IsNullOrWhiteSpace(request.AssetId) ? null : request.AssetId.Trim();
        // limit > NormalizeLimit(limit) holds only above 1000, for example 2000 against 1000,
        // where GetAttributes would shorten the page; such pages query the id field directly.
        if (assetId is null && limit > NormalizeLimit(limit))
        {
            return ResolveDigitalTwinRowAssetIdsFromPrimarySource(request, offset, limit);
        }

        // IncludeHidden is true so the default projection keeps the id field even when display
        // settings hide it.
        var attributes = useQueryAttributes
            ? GetQueryAttributes(new AssetAttributesRequest(
                request.AssetDomain,
                request.AssetType,
                AssetId: assetId,
                Filters: null,
                Fields: null,
                Offset: assetId is null ? offset : 0,
                Limit: assetId is null ? limit : 1,
                IncludeHidden: true))
            : GetAttributes(new AssetAttributesRequest(
                request.AssetDomain,
                request.AssetType,
                AssetId: assetId,
                Filters: null,
                Fields: null,
                Offset: assetId is null ? offset : 0,
                Limit: assetId is null ? limit : 1,
                IncludeHidden: true));
        if (!attributes.Ready)
        {
            return DigitalTwinRowAssetIdSource.NotReady(
                attributes.AssetDomain,
                attributes.AssetType,
                attributes.AssetTypeId,
                attributes.AssetTypeName,
                attributes.LayerName,
                attributes.Reason ?? "Asset attributes are not ready for digital twin row id paging.");
        }

        // Ids are taken from the registered IDField first, then from common id column names; rows
        // without a usable id are dropped, so a page can hold fewer ids than rows.
        var assetIds = assetId is null
            ? attributes.Rows.Select(row => ExtractAssetId(row, GetPreferredAssetIdField(request))).Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value!).ToList()
            : [assetId];

        return DigitalTwinRowAssetIdSource.ReadySource(
            attributes.AssetDomain,
            attributes.AssetType,
            attributes.AssetTypeId,
            attributes.AssetTypeName,
            attributes.LayerName,
            assetIds,
            attributes.Truncated);
    }

    /// <summary>
    /// Large-page id source: one unfiltered query returning only the id column at the given offset
    /// and limit.
    /// </summary>
    private DigitalTwinRowAssetIdSource ResolveDigitalTwinRowAssetIdsFromPrimarySource(
        AssetDigitalTwinRowsRequest request,
        int offset,
        int limit)
    {
        var source = ResolveAssetSource(request.AssetDomain, request.AssetType);
        if (!source.Ready)
        {
            return DigitalTwinRowAssetIdSource.NotReady(
                source.AssetDomain,
                request.AssetType,
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                null,
                source.Reason ?? "Asset source is not ready.");
        }

        var layerMapping = source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId);
        if (string.IsNullOrWhiteSpace(layerMapping?.LayerName))
        {
            return DigitalTwinRowAssetIdSource.NotReady(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                null,
                $"Mapped layer for asset type '{GetAssetTypeName(source.AssetDomain, source.AssetTypeId)}' ({source.AssetTypeId}) is not configured.");
        }

        var schema = _featureSource.GetSchema(layerMapping.LayerName);
        if (!schema.Ready)
        {
            return DigitalTwinRowAssetIdSource.NotReady(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping.LayerName,
                schema.Reason ?? "Mapped layer schema is not available.");
        }

        // Uses the registered IDField, or else the first non-geometry schema field named like an
        // asset id.
        var assetIdField = ResolveAssetIdField(layerMapping, schema.Fields);
        if (assetIdField is null)
        {
            return DigitalTwinRowAssetIdSource.NotReady(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping.LayerName,
                $"Mapped layer '{layerMapping.LayerName}' does not expose an asset ID field.");
        }

        var result = _featureSource.Query(new AssetFeatureQuery(
            layerMapping.LayerName,
            null,
            [assetIdField],
            offset,
            limit));
        if (!result.Ready)
        {
            return DigitalTwinRowAssetIdSource.NotReady(
                source.AssetDomain,
                source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                source.AssetTypeId,
                GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                layerMapping.LayerName,
                result.Reason ?? "Mapped layer query is not ready.");
        }

        var assetIds = result.Rows
            .Select(row => ExtractAssetId(row, assetIdField))
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(value => value!)
            .ToList();
        return DigitalTwinRowAssetIdSource.ReadySource(
            source.AssetDomain,
            source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
            source.AssetTypeId,
            GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
            layerMapping.LayerName,
            assetIds,
            result.Truncated);
    }

    /// <summary>
    /// A registered IDField wins even when the schema lacks it; otherwise the candidates are tried
    /// in order with case-insensitive matching, and the schema's own spelling is returned.
    /// </summary>
    private static string? ResolveAssetIdField(LayerMappingInfo layerMapping, IReadOnlyList<AssetFeatureField> fields)
    {
        if (!string.IsNullOrWhiteSpace(layerMapping.IDField))
            return layerMapping.IDField.Trim();

        foreach (var candidate in new[] { "AssetID", "AssetId", "assetId", "ID", "Id" })
        {
            var match = fields.FirstOrDefault(field => !field.IsGeometry && string.Equals(field.Name, candidate, StringComparison.OrdinalIgnoreCase));
            if (match != null)
                return match.Name;
        }
        return null;
    }

    /// <summary>
    /// Fast path: reads all model objects of the type once, builds rows, filters them, then pages.
    /// Returns false when the source or model is unavailable so the caller can choose a fallback,
    /// and true with a not-ready result for time-step or filter errors.
    /// </summary>
    private static bool TryGetSourceWideDigitalTwinRows(
        AssetDigitalTwinRowsRequest request,
        int offset,
        int limit,
        ISet<string> sourceFields,
        ISet<string> projectionFields,
        List<AssetDataProvenance> provenance,
        out AssetDigitalTwinRowsResult result)
    {
        // The out value starts as an empty result so every false return still leaves it non-null.
        result = new AssetDigitalTwinRowsResult();
        var source = ResolveAssetSource(request.AssetDomain, request.AssetType);
        if (!source.Ready || source.AssetRegInfo is null)
            return false;

        var assetService = CyneTraApplication.AssetService.GetInstance();
        var modelService = CyneTraApplication.ModelService.GetInstance();
        // Scenario and time-step rules match the single-asset path in GetDigitalTwinProperties.
        var scenarioName = ResolveScenarioName(request.ScenarioName, source.AssetRegInfo.ActiveScenario);
        var useIsolatedScenarioModel = !IsSameScenario(scenarioName, ResolveScenarioName(null, source.AssetRegInfo.ActiveScenario));
        if (request.TimeStep is < 0)
        {
            result = new AssetDigitalTwinRowsResult
            {
                Ready = false,
                Reason = "Digital twin timeStep must be zero or greater.",
                AssetDomain = source.AssetDomain,
                AssetType = source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                AssetTypeId = source.AssetTypeId,
                AssetTypeName = GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                LayerName = source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId)?.LayerName,
                Offset = offset,
                Limit = limit,
                Provenance = provenance
            };
            return true;
        }

        var timeStep = request.TimeStep ?? Math.Max(0, source.AssetRegInfo.ActiveTimeStep);
        var useIsolatedModel = useIsolatedScenarioModel;
        var infoTable = source.AssetRegInfo.InforTableEnable ? modelService?.GetInfoTable(source.AssetTypeId) : null;
        EnsureSeedTableInfo(infoTable);
        var modelObjects = ResolveSourceWideDigitalTwinObjects(
            source.AssetDomain,
            source.AssetTypeId,
            scenarioName,
            timeStep,
            useIsolatedModel,
            assetService,
            modelService,
            infoTable,
            source.AssetRegInfo,
            provenance,
            out var hiddenFields);
        if (modelObjects is null)
            return false;

        // Sewer requests with a projection, no filters and no explicit time step page the objects
        // before building rows, so only offset + limit + 1 objects with ids are copied; the extra
        // one shows whether more exist. For offset 20 and limit 10: skip 20, take up to 11, build
        // 10 rows, and report Truncated when 11 were found.
        var bypassPagingForCompactedSewer = string.Equals(source.AssetDomain, AssetServiceContextResolver.SewerDomain, StringComparison.OrdinalIgnoreCase) &&
                                            projectionFields.Count > 0 &&
                                            request.Filters is not { Count: > 0 } &&
                                            request.TimeStep is null;
        // All other requests copy every model object, because filters and time-step checks run
        // over the full set before paging.
        var materializedModelObjects = bypassPagingForCompactedSewer
            ? modelObjects.Where(item => !string.IsNullOrWhiteSpace(GetModelObjectAssetId(item))).Skip(offset).Take(limit + 1).ToList()
            : modelObjects.ToList();
        var hasMoreMaterialized = bypassPagingForCompactedSewer && materializedModelObjects.Count > limit;
        // An explicit time step is valid when at least one object's Output collection is long
        // enough: timeStep 5 needs some Output with 6 or more entries.
        if (request.TimeStep != null && !HasRequestedTimeStep(materializedModelObjects, timeStep))
        {
            result = new AssetDigitalTwinRowsResult
            {
                Ready = false,
                Reason = $"Digital twin timeStep '{timeStep}' is out of range for the requested model object type.",
                AssetDomain = source.AssetDomain,
                AssetType = source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                AssetTypeId = source.AssetTypeId,
                AssetTypeName = GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                LayerName = source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId)?.LayerName,
                Offset = offset,
                Limit = limit,
                Provenance = provenance
            };
            return true;
        }

        var rows = new List<IReadOnlyDictionary<string, object>>();
        var fieldsByName = new Dictionary<string, AssetFieldMetadata>(StringComparer.OrdinalIgnoreCase)
        {
            ["AssetId"] = new AssetFieldMetadata("AssetId", "Asset ID", "Digital Twin", true, null, ModelServiceSource, true)
        };
        // Objects without an AssetId produce no row, so in the full path offset and limit count
        // only rows that have ids.
        foreach (var modelObject in bypassPagingForCompactedSewer ? materializedModelObjects.Take(limit) : materializedModelObjects)
        {
            var candidateAssetId = GetModelObjectAssetId(modelObject);
            if (string.IsNullOrWhiteSpace(candidateAssetId))
                continue;
            var descriptor = new CustomerClassDescriptor(
                modelObject,
                infoTable?.TableInfo,
                request.IncludeHidden ? null : hiddenFields);
            // sourceFields narrows properties only when a projection was requested; an empty set
            // reads them all.
            var sections = ToDigitalTwinSections(modelObject, descriptor, request.IncludeOutputSummary, sourceFields);
            var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
            {
                ["AssetId"] = candidateAssetId
            };
            foreach (var section in sections)
            {
                foreach (var field in section.Fields)
                {
                    row[field.Name] = field.Value;
                    fieldsByName.TryAdd(field.Name, new AssetFieldMetadata(
                        field.Name,
                        field.DisplayName,
                        section.Name,
                        true,
                        field.Unit,
                        field.Source,
                        true));
                }
            }
            rows.Add(row);
        }

        // Filters run over all built rows before paging, so Truncated reflects the filtered count:
        // 350 matches with offset 300 and limit 100 give 50 rows, not truncated; offset 200 gives
        // 100 rows, truncated.
        var filteredRows = ApplyDigitalTwinFilters(rows, request.Filters, out var filterReason);
        if (filterReason != null)
        {
            result = new AssetDigitalTwinRowsResult
            {
                Ready = false,
                Reason = filterReason,
                AssetDomain = source.AssetDomain,
                AssetType = source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
                AssetTypeId = source.AssetTypeId,
                AssetTypeName = GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
                LayerName = source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId)?.LayerName,
                Offset = offset,
                Limit = limit,
                Provenance = provenance
            };
            return true;
        }

        var pagedRows = bypassPagingForCompactedSewer ? filteredRows : filteredRows.Skip(offset).Take(limit).ToList();
        var projectedRows = ProjectDigitalTwinRows(pagedRows, projectionFields);
        var projectedFields = fieldsByName.Values
            .Where(field => projectionFields.Count == 0 || string.Equals(field.Name, "AssetId", StringComparison.OrdinalIgnoreCase) || projectionFields.Contains(field.Name))
            .ToList();
        var warnings = new List<string>();
        result = new AssetDigitalTwinRowsResult
        {
            Ready = true,
            AssetDomain = source.AssetDomain,
            AssetType = source.AssetTypeId.ToString(CultureInfo.InvariantCulture),
            AssetTypeId = source.AssetTypeId,
            AssetTypeName = GetAssetTypeName(source.AssetDomain, source.AssetTypeId),
            LayerName = source.AssetRegInfo.LayerMappingInfo(source.AssetTypeId)?.LayerName,
            ScenarioName = scenarioName,
            TimeStep = timeStep,
            ScenarioSensitive = true,
            TimeStepSensitive = true,
            Offset = offset,
            Limit = limit,
            Returned = projectedRows.Count,
            Truncated = bypassPagingForCompactedSewer ? hasMoreMaterialized : filteredRows.Count > offset + limit,
            Fields = projectedFields,
            Rows = projectedRows,
            Warnings = warnings,
            Provenance = provenance
        };
        return true;
    }

    /// <summary>
    /// Picks the water or sewer model to read (the scenario model from disk when isolated,
    /// otherwise the loaded one) and returns a lazy sequence of per-object copies with digital twin
    /// context applied. Returns null when no model is available, and sets hiddenFields only when a
    /// model was found. Each enumeration of the result copies again and reapplies context.
    /// </summary>
    private static IEnumerable<object> ResolveSourceWideDigitalTwinObjects(
        string assetDomain,
        int assetTypeId,
        string scenarioName,
        int timeStep,
        bool useIsolatedModel,
        CyneTraApplication.AssetService assetService,
        CyneTraApplication.ModelService modelService,
        InfoTable infoTable,
        AssetRegInfo regInfo,
        List<AssetDataProvenance> provenance,
        out HashSet<string> hiddenFields)
    {
        hiddenFields = null;
        if (string.Equals(assetDomain, AssetServiceContextResolver.WaterDomain, StringComparison.OrdinalIgnoreCase))
        {
            provenance.Add(new AssetDataProvenance(WaterHiddenFieldsSource, "Hidden digital twin properties"));
            var modelInfo = useIsolatedModel
                ? OpenWaterModelInfoForRead(assetService, modelService, scenarioName)
                : modelService?.ModelInfo;
            if (modelInfo == null)
            {
                return null;
            }

            hiddenFields = WaterModelInfo.GetHiddenFields(
                (WaterAssetType)assetTypeId,
                regInfo.PropertyVisible,
                regInfo.DemandCats);
            return GetWaterModelObjects(modelInfo, (WaterAssetType)assetTypeId)?
                .Select(modelObject =>
                {
                    var read = CloneModelObjectForRead(modelObject);
                    ApplyWaterDigitalTwinContext(
                        read,
                        modelInfo,
                        timeStep,
                        infoTable,
                        regInfo.WaterUnitInfos);
                    return read;
                });
        }

        provenance.Add(new AssetDataProvenance(SewerHiddenFieldsSource, "Hidden digital twin properties"));
        var swmmModelInfo = useIsolatedModel
            ? OpenSewerModelInfoForRead(assetService, scenarioName)
            : modelService?.SWMMModelInfo;
        if (swmmModelInfo == null)
        {
            return null;
        }

        hiddenFields = SWMMModelInfo.GetHiddenFields((SewerAssetType)assetTypeId, regInfo.PropertyVisible);
        return GetSewerModelObjects(swmmModelInfo, (SewerAssetType)assetTypeId)?
            .Select(modelObject =>
            {
                var read = CloneModelObjectForRead(modelObject);
                ApplySewerDigitalTwinContext(
                    read,
                    swmmModelInfo,
                    timeStep,
                    infoTable,
                    regInfo.SWMMUnitInfos);
                return read;
            });
    }

    /// <summary>
    /// Maps the water asset type to its model collection; unmapped types and null collections give
    /// null, which callers treat as unavailable.
    /// </summary>
    private static IEnumerable<object> GetWaterModelObjects(WaterModelInfo modelInfo, WaterAssetType assetType)
    {
        return assetType switch
        {
            WaterAssetType.Junction => modelInfo.Junctions?.Cast<object>(),
            WaterAssetType.Tank => modelInfo.Tanks?.Cast<object>(),
            WaterAssetType.Reservoir => modelInfo.Reservoirs?.Cast<object>(),
            WaterAssetType.Pump => modelInfo.Pumps?.Cast<object>(),
            WaterAssetType.Valve => modelInfo.Valves?.Cast<object>(),
            WaterAssetType.Pipe => modelInfo.Pipes?.Cast<object>(),
            _ => null
        };
    }

    /// <summary>
    /// Sewer Pipe reads Conduits and Gage reads Raingages; unmapped types and null collections give
    /// null.
    /// </summary>
    private static IEnumerable<object> GetSewerModelObjects(SWMMModelInfo modelInfo, SewerAssetType assetType)
    {
        return assetType switch
        {
            SewerAssetType.Junction => modelInfo.Junctions?.Cast<object>(),
            SewerAssetType.Outfall => modelInfo.Outfalls?.Cast<object>(),
            SewerAssetType.Divider => modelInfo.Dividers?.Cast<object>(),
            SewerAssetType.Storage => modelInfo.Storages?.Cast<object>(),
            SewerAssetType.Pump => modelInfo.Pumps?.Cast<object>(),
            SewerAssetType.Orifice => modelInfo.Orifices?.Cast<object>(),
            SewerAssetType.Weir => modelInfo.Weirs?.Cast<object>(),
            SewerAssetType.Outlet => modelInfo.Outlets?.Cast<object>(),
            SewerAssetType.Pipe => modelInfo.Conduits?.Cast<object>(),
            SewerAssetType.SubCatchment => modelInfo.Subcatchments?.Cast<object>(),
            SewerAssetType.Gage => modelInfo.Raingages?.Cast<object>(),
            _ => null
        };
    }

    /// <summary>
    /// Missing hydraulic options default to LPS flow and meters pressure. Setters are found by
    /// reflection and silently skipped when the object's type lacks them.
    /// </summary>
    private static void ApplyWaterDigitalTwinContext(object modelObject, WaterModelInfo modelInfo, int timeStep, InfoTable infoTable, UnitInfo[] unitInfos)
    {
        var flowUnit = modelInfo.OptionHydraulic?.FlowUnit ?? FlowUnit.LPS;
        var pressureUnit = modelInfo.OptionHydraulic?.PressureUnit ?? PressureUnit.Meters;
        InvokeMethodIfPresent(modelObject, "SetFlowUnit", flowUnit);
        InvokeMethodIfPresent(modelObject, "SetPressureUnit", pressureUnit);
        SetPropertyIfPresent(modelObject, "TimeStep", timeStep);
        SetPropertyIfPresent(modelObject, "UnitInfos", unitInfos);
        ApplyElementInfo(modelObject, infoTable);
    }

    private static void ApplySewerDigitalTwinContext(object modelObject, SWMMModelInfo modelInfo, int timeStep, InfoTable infoTable, UnitInfo[] unitInfos)
    {
        // The flow unit is passed as its int value, 0 when the general simulation options are
        // missing.
        var flowUnit = 0;
        if (modelInfo.OptionSimulation?.OptionGeneral != null)
        {
            flowUnit = (int)modelInfo.OptionSimulation.OptionGeneral.FlowUnit;
        }

        InvokeMethodIfPresent(modelObject, "SetFlowUnit", flowUnit);
        SetPropertyIfPresent(modelObject, "TimeStep", timeStep);
        InvokeMethodIfPresent(modelObject, "SetDisplayUnit", true);
        SetPropertyIfPresent(modelObject, "UnitInfos", unitInfos);
        ApplyElementInfo(modelObject, infoTable);
    }

    /// <summary>
    /// Gives the object its ElementInfo from the InfoTable, creating and storing an empty one for
    /// ids not yet present; entries created here stay in the shared table for later calls. Objects
    /// without an id, or a null table, are left alone.
    /// </summary>
    private static void ApplyElementInfo(object modelObject, InfoTable infoTable)
    {
        var assetId = GetModelObjectAssetId(modelObject);
        if (string.IsNullOrWhiteSpace(assetId) || infoTable == null)
        {
            return;
        }

        infoTable.ElmInfos ??= new Dictionary<string, ElementInfo>();
        if (!infoTable.ElmInfos.TryGetValue(assetId, out var elementInfo) || elementInfo == null)
        {
            elementInfo = new ElementInfo();
            infoTable.ElmInfos[assetId] = elementInfo;
        }

        SetPropertyIfPresent(modelObject, "ElmInfo", elementInfo);
    }

    /// <summary>
    /// Reads a public AssetId property by reflection; a missing property or null value yields an
    /// empty string, which callers treat as no id.
    /// </summary>
    private static string GetModelObjectAssetId(object modelObject)
    {
        var property = modelObject.GetType().GetProperty("AssetId");
        return Convert.ToString(property?.GetValue(modelObject), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Looks up a public method whose single parameter matches the value's runtime type (object for
    /// null) and calls it when found; otherwise nothing happens.
    /// </summary>
    private static void InvokeMethodIfPresent(object target, string methodName, object value)
    {
        var method = target.GetType().GetMethod(methodName, [value?.GetType() ?? typeof(object)]);
        if (method != null)
        {
            method.Invoke(target, [value]);
        }
    }

    /// <summary>
    /// Sets a public writable property when present; missing or read-only properties are ignored.
    /// </summary>
    private static void SetPropertyIfPresent(object target, string propertyName, object value)
    {
        var property = target.GetType().GetProperty(propertyName);
        if (property is { CanWrite: true })
        {
            property.SetValue(target, value);
        }
    }

    /// <summary>
    /// Resolves the asset source again to read the registered IDField; null when the source is not
    /// ready.
    /// </summary>
    private string GetPreferredAssetIdField(AssetDigitalTwinRowsRequest request)
    {
        var source = ResolveAssetSource(request.AssetDomain, request.AssetType);
        return source.Ready ? source.AssetRegInfo?.LayerMappingInfo(source.AssetTypeId)?.IDField : null;
    }

    /// <summary>
    /// Tries the preferred field (trimmed), then fixed id names in order, returning the first
    /// non-blank value as text, or null when none has one.
    /// </summary>
    private static string ExtractAssetId(IReadOnlyDictionary<string, object> row, string preferredField = null)
    {
        if (!string.IsNullOrWhiteSpace(preferredField) &&
            row.TryGetValue(preferredField.Trim(), out var preferredValue) &&
            !string.IsNullOrWhiteSpace(preferredValue?.ToString()))
        {
            return preferredValue.ToString();
        }
        foreach (var key in new[] { "AssetID", "AssetId", "assetId", "ID", "Id" })
        {
            if (row.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value?.ToString()))
            {
                return value.ToString();
            }
        }
        return null;
    }

    /// <summary>
    /// Blank names are dropped and the rest trimmed into a case-insensitive set; null gives an
    /// empty set, meaning no projection.
    /// </summary>
    private static HashSet<string> NormalizeRequestedFields(IReadOnlyList<string> fields)
    {
        return fields?
                .Where(field => !string.IsNullOrWhiteSpace(field))
                .Select(field => field.Trim())
                .ToHashSet(StringComparer.OrdinalIgnoreCase)
            ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Keeps at most 10 warnings and skips repeats that differ only in case, so a page of failing
    /// assets cannot flood the result.
    /// </summary>
    private static void AddDigitalTwinRowWarning(List<string> warnings, string warning)
    {
        const int MaxWarnings = 10;
        if (warnings.Count >= MaxWarnings || warnings.Contains(warning, StringComparer.OrdinalIgnoreCase))
            return;

        warnings.Add(warning);
    }

    /// <summary>
    /// Checks only the shape of each filter; whether the field exists is checked later against the
    /// built rows.
    /// </summary>
    private static bool ValidateDigitalTwinFilters(IReadOnlyList<AssetDataFilter> filters, out string error)
    {
        error = null;
        if (filters == null || filters.Count == 0)
        {
            return true;
        }

        foreach (var filter in filters)
        {
            if (filter == null || string.IsNullOrWhiteSpace(filter.Field))
            {
                error = "Digital twin filters require a field.";
                return false;
            }

            // Operator spellings are normalized to lowercase letters and digits, so
            // 'greater_than', 'GreaterThan' and 'greater than' all become 'greaterthan'.
            var op = NormalizeFieldToken(filter.Operator);
            if (!IsSupportedDigitalTwinFilterOp(op))
            {
                error = $"Unsupported digital twin filter operator '{filter.Operator}'.";
                return false;
            }

            if (filter.Value == null && op is not ("isnull" or "isnotnull"))
            {
                error = $"Digital twin filter '{filter.Field}' uses operator '{filter.Operator}' without a value. Use isNull or isNotNull for null checks.";
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Applies filters one after another, so they combine with AND. A field absent from every row
    /// is an error; when there are no rows at all, unknown fields go undetected.
    /// </summary>
    private static List<IReadOnlyDictionary<string, object>> ApplyDigitalTwinFilters(
        IReadOnlyList<IReadOnlyDictionary<string, object>> rows,
        IReadOnlyList<AssetDataFilter> filters,
        out string error)
    {
        error = null;
        if (filters == null || filters.Count == 0)
        {
            return rows.ToList();
        }

        var filtered = rows.ToList();
        foreach (var filter in filters)
        {
            if (rows.Count > 0 && !rows.Any(row => row.ContainsKey(filter.Field)))
            {
                error = $"Unknown digital twin field '{filter.Field}'.";
                return [];
            }

            var op = NormalizeFieldToken(filter.Operator);
            filtered = filtered
                .Where(row => MatchesDigitalTwinFilter(row, filter.Field, op, filter.Value))
                .ToList();
        }

        return filtered;
    }

    /// <summary>
    /// AssetId is always kept, and a requested field missing from a row is omitted rather than set
    /// to null. Output keys use the requested spelling: asking for 'diameter' when the row holds
    /// 'Diameter' yields key 'diameter'.
    /// </summary>
    private static List<IReadOnlyDictionary<string, object>> ProjectDigitalTwinRows(
        IReadOnlyList<IReadOnlyDictionary<string, object>> rows,
        ISet<string> selectedFields)
    {
        if (selectedFields.Count == 0)
        {
            return rows.ToList();
        }

        return rows
            .Select(row =>
            {
                var projected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                if (row.TryGetValue("AssetId", out var assetId))
                {
                    projected["AssetId"] = assetId;
                }

                foreach (var field in selectedFields)
                {
                    if (row.TryGetValue(field, out var value))
                    {
                        projected[field] = value;
                    }
                }

                return (IReadOnlyDictionary<string, object>)projected;
            })
            .ToList();
    }

    /// <summary>
    /// The same operator set TryBuildWhereClause accepts, in normalized form.
    /// </summary>
    private static bool IsSupportedDigitalTwinFilterOp(string op)
    {
        return op is "equals" or "eq" or "notequals" or "ne"
            or "contains" or "startswith"
            or "greaterthan" or "gt"
            or "greaterthanorequal" or "gte"
            or "lessthan" or "lt"
            or "lessthanorequal" or "lte"
            or "isnull" or "isnotnull";
    }

    /// <summary>
    /// Ordering operators use CompareDigitalTwinFilterValue; contains and startswith compare
    /// invariant text ignoring case, and a null actual value never matches them. Actual 'PVC-U'
    /// contains 'pvc' is true.
    /// </summary>
    private static bool MatchesDigitalTwinFilter(
        IReadOnlyDictionary<string, object> row,
        string field,
        string op,
        object expected)
    {
        row.TryGetValue(field, out var actual);
        var comparison = CompareDigitalTwinFilterValue(actual, expected);
        return op switch
        {
            "equals" or "eq" => comparison == 0,
            "notequals" or "ne" => comparison != 0,
            "contains" => Convert.ToString(actual, CultureInfo.InvariantCulture)?.IndexOf(Convert.ToString(expected, CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0,
            "startswith" => Convert.ToString(actual, CultureInfo.InvariantCulture)?.StartsWith(Convert.ToString(expected, CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase) == true,
            "greaterthan" or "gt" => comparison > 0,
            "greaterthanorequal" or "gte" => comparison >= 0,
            "lessthan" or "lt" => comparison < 0,
            "lessthanorequal" or "lte" => comparison <= 0,
            "isnull" => actual == null,
            "isnotnull" => actual != null,
            _ => false
        };
    }

    /// <summary>
    /// Nulls sort before any value. When both sides read as decimals they compare numerically,
    /// otherwise as invariant text ignoring case: '200 mm' against 150 gives 200 &gt; 150, while
    /// 'PVC' against 'pe' compares as text and is greater.
    /// </summary>
    private static int CompareDigitalTwinFilterValue(object actual, object expected)
    {
        if (actual == null && expected == null)
        {
            return 0;
        }

        if (actual == null)
        {
            return -1;
        }

        if (expected == null)
        {
            return 1;
        }

        if (TryConvertDecimal(actual, out var actualDecimal) &&
            TryConvertDecimal(expected, out var expectedDecimal))
        {
            return actualDecimal.CompareTo(expectedDecimal);
        }

        return string.Compare(
            Convert.ToString(actual, CultureInfo.InvariantCulture),
            Convert.ToString(expected, CultureInfo.InvariantCulture),
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Boxed numbers go through invariant text, strings through TryParseLeadingDecimal, and
    /// anything else (bool, DateTime, null) counts as not numeric.
    /// </summary>
    private static bool TryConvertDecimal(object value, out decimal result)
    {
        return value switch
        {
            decimal decimalValue => SetResult(decimalValue, out result),
            byte or sbyte or short or ushort or int or uint or long or ulong or float or double =>
                decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result),
            string stringValue => TryParseLeadingDecimal(stringValue, out result),
            _ => SetResult(0m, out result, false)
        };
    }

    /// <summary>
    /// Parses the numeric prefix of a string: an optional sign, then digits, dots and commas. '12.5
    /// m' gives 12.5, '-3,000kg' gives -3000, while 'abc' and '.' give false. Commas are read as
    /// thousands separators under the invariant culture.
    /// </summary>
    private static bool TryParseLeadingDecimal(string value, out decimal result)
    {
        result = 0m;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var trimmed = value.Trim();
        var index = 0;
        if (index < trimmed.Length && (trimmed[index] == '-' || trimmed[index] == '+'))
        {
            index++;
        }

        var hasDigit = false;
        while (index < trimmed.Length && (char.IsDigit(trimmed[index]) || trimmed[index] == '.' || trimmed[index] == ','))
        {
            hasDigit |= char.IsDigit(trimmed[index]);
            index++;
        }

        return hasDigit &&
               decimal.TryParse(
                   trimmed[..index],
                   NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                   CultureInfo.InvariantCulture,
                   out result);
    }

    /// <summary>
    /// Lets switch arms set an out value and return a flag in a single expression.
    /// </summary>
    private static bool SetResult(decimal value, out decimal result, bool success = true)
    {
        result = value;
        return success;
    }

    /// <summary>
    /// Finds one model object by AssetId (ordinal match) in the chosen model. A supplied runModel
    /// of the wrong type yields no model rather than a fallback. A missing object is not an error
    /// here: the source is ready with a null object and the caller reports it. Found objects are
    /// range-checked, copied and given context.
    /// </summary>
    private static DigitalTwinSource ResolveDigitalTwinSource(
        string assetDomain,
        int assetTypeId,
        string assetId,
        string scenarioName,
        int timeStep,
        bool useIsolatedModel,
        bool validateTimeStep,
        CyneTraApplication.AssetService assetService,
        CyneTraApplication.ModelService modelService,
        InfoTable infoTable,
        AssetRegInfo regInfo,
        List<AssetDataProvenance> provenance,
        object runModel = null)
    {
        if (string.Equals(assetDomain, AssetServiceContextResolver.WaterDomain, StringComparison.OrdinalIgnoreCase))
        {
            provenance.Add(new AssetDataProvenance(WaterHiddenFieldsSource, "Hidden digital twin properties"));
            var modelInfo = runModel as WaterModelInfo
                ?? (runModel != null
                    ? null
                    : useIsolatedModel
                        ? OpenWaterModelInfoForRead(assetService, modelService, scenarioName)
                        : modelService?.ModelInfo);
            if (modelInfo == null)
            {
                return DigitalTwinSource.NotReady("ModelService.ModelInfo is not available.");
            }

            var modelObject = GetWaterModelObjects(modelInfo, (WaterAssetType)assetTypeId)?
                .FirstOrDefault(item => string.Equals(GetModelObjectAssetId(item), assetId, StringComparison.Ordinal));
            if (modelObject != null)
            {
                // Time-step validation is skipped for supplied run models and for requests that
                // relied on the default time step.
                if (validateTimeStep && runModel == null && !HasRequestedTimeStep(modelObject, timeStep))
                {
                    return DigitalTwinSource.NotReady($"Digital twin timeStep '{timeStep}' is out of range for asset '{assetId}'.");
                }
                modelObject = CloneModelObjectForRead(modelObject);
                ApplyWaterDigitalTwinContext(modelObject, modelInfo, timeStep, infoTable, regInfo.WaterUnitInfos);
            }

            var hiddenFields = WaterModelInfo.GetHiddenFields(
                (WaterAssetType)assetTypeId,
                regInfo.PropertyVisible,
                regInfo.DemandCats);
            return DigitalTwinSource.ReadySource(
                modelObject,
                hiddenFields);
        }

        provenance.Add(new AssetDataProvenance(SewerHiddenFieldsSource, "Hidden digital twin properties"));
        var swmmModelInfo = runModel as SWMMModelInfo
            ?? (runModel != null
                ? null
                : useIsolatedModel
                    ? OpenSewerModelInfoForRead(assetService, scenarioName)
                    : modelService?.SWMMModelInfo);
        if (swmmModelInfo == null)
        {
            return DigitalTwinSource.NotReady("ModelService.SWMMModelInfo is not available.");
        }

        var sewerModelObject = GetSewerModelObjects(swmmModelInfo, (SewerAssetType)assetTypeId)?
            .FirstOrDefault(item => string.Equals(GetModelObjectAssetId(item), assetId, StringComparison.Ordinal));
        if (sewerModelObject != null)
        {
            if (validateTimeStep && runModel == null && !HasRequestedTimeStep(sewerModelObject, timeStep))
            {
                return DigitalTwinSource.NotReady($"Digital twin timeStep '{timeStep}' is out of range for asset '{assetId}'.");
            }
            sewerModelObject = CloneModelObjectForRead(sewerModelObject);
            ApplySewerDigitalTwinContext(sewerModelObject, swmmModelInfo, timeStep, infoTable, regInfo.SWMMUnitInfos);
        }

        var sewerHiddenFields = SWMMModelInfo.GetHiddenFields((SewerAssetType)assetTypeId, regInfo.PropertyVisible);
        return DigitalTwinSource.ReadySource(
            sewerModelObject,
            sewerHiddenFields);
    }

    /// <summary>
    /// Calls object.MemberwiseClone through reflection, giving a shallow copy: fields are copied,
    /// but referenced objects such as collections are shared with the model.
    /// </summary>
    private static object CloneModelObjectForRead(object modelObject)
    {
        var clone = typeof(object)
            .GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)
            ?.Invoke(modelObject, null);
        return clone ?? throw new InvalidOperationException($"Unable to create an isolated Digital Twin read object for '{modelObject.GetType().Name}'.");
    }

    /// <summary>
    /// A time step is in range when it is below the item count of the object's Output property;
    /// objects without an enumerable Output never pass. Sequences that are not collections are
    /// counted by enumerating them.
    /// </summary>
    private static bool HasRequestedTimeStep(object modelObject, int timeStep)
    {
        if (timeStep < 0)
            return false;
        var output = modelObject.GetType().GetProperty("Output")?.GetValue(modelObject);
        if (output is not System.Collections.IEnumerable enumerable)
            return false;
        var count = enumerable is System.Collections.ICollection collection ? collection.Count : enumerable.Cast<object>().Count();
        return timeStep < count;
    }

    /// <summary>
    /// True when any object supports the step, so one object with enough output validates the whole
    /// type.
    /// </summary>
    private static bool HasRequestedTimeStep(IEnumerable<object> modelObjects, int timeStep)
        => modelObjects.Any(modelObject => HasRequestedTimeStep(modelObject, timeStep));

    /// <summary>
    /// Loads a water model for a named scenario from disk, apart from the loaded one. Returns null
    /// when the active registry is sewer, the scenario is unknown, or neither the run file nor the
    /// model file exists. A run file is read directly; otherwise the model file is read through
    /// ModelService with its output path. Scenario alternative data is applied last.
    /// </summary>
    internal static WaterModelInfo OpenWaterModelInfoForRead(
        CyneTraApplication.AssetService assetService,
        CyneTraApplication.ModelService modelService,
        string scenarioName)
    {
        if (assetService?.AssetRegInfo?.AssetCategory == AssetCategory.Sewer)
            return null;

        var scenarioInfo = assetService?.GetScenarioInfo(scenarioName);
        if (scenarioInfo == null)
            return null;

        WaterModelInfo modelInfo = null;
        var modelRunPath = assetService.GetModelRunPath(scenarioName);
        if (File.Exists(modelRunPath))
        {
            modelInfo = WaterModelInfo.ReadData(modelRunPath);
        }
        else
        {
            var modelPath = assetService.GetModelPath(scenarioName);
            if (File.Exists(modelPath))
            {
                // bAutoCreate is false, so the output path is only looked up, not created.
                var modelOutputPath = assetService.GetModelOutputPath(scenarioName, bAutoCreate: false);
                modelInfo = modelService?.GetEPANETModelInfo(modelPath, modelOutputPath, bSkipENOpen: false, bSkipAddOnData: true, bCreateNew: true);
            }
        }

        if (modelInfo == null)
            return null;

        assetService.ReadAlternativeModelData(modelInfo, scenarioInfo);
        return modelInfo;
    }

    /// <summary>
    /// Sewer counterpart: null when the active registry is water or the scenario is unknown; reads
    /// the run file if present, otherwise the model file, then applies scenario alternative data.
    /// </summary>
    internal static SWMMModelInfo OpenSewerModelInfoForRead(
        CyneTraApplication.AssetService assetService,
        string scenarioName)
    {
        if (assetService?.AssetRegInfo?.AssetCategory == AssetCategory.Water)
            return null;

        var scenarioInfo = assetService?.GetScenarioInfo(scenarioName);
        if (scenarioInfo == null)
            return null;

        SWMMModelInfo modelInfo = null;
        var modelRunPath = assetService.GetModelRunPath(scenarioName);
        if (File.Exists(modelRunPath))
        {
            modelInfo = SWMMModelInfo.ReadData(modelRunPath);
        }
        else
        {
            var modelPath = assetService.GetModelPath(scenarioName);
            if (File.Exists(modelPath))
            {
                // GetSWMMModelInfo needs a ref argument; the value it returns there is not used.
                var keepOwner = string.Empty;
                modelInfo = SWMMModelInfo.GetSWMMModelInfo(modelPath, ref keepOwner);
            }
        }

        if (modelInfo == null)
            return null;

        assetService.ReadAlternativeModelData(modelInfo, scenarioInfo);
        return modelInfo;
    }

    /// <summary>
    /// Combines one attributes row and the digital twin properties of the same asset. Both reads
    /// always run; the profile is ready only when both are, and their reasons, provenance and
    /// warnings are merged.
    /// </summary>
    public AssetProfileResult GetProfile(AssetProfileRequest request)
    {
        if (request == null)
        {
            return new AssetProfileResult
            {
                Ready = false,
                Reason = "AssetProfileRequest is required.",
                Provenance = CreateProvenance("AssetProfileRequest", "missing request")
            };
        }

        var attributes = GetAttributes(new AssetAttributesRequest(
            request.AssetDomain,
            request.AssetType,
            request.AssetId,
            Filters: null,
            Fields: null,
            Offset: 0,
            Limit: 1,
            IncludeHidden: request.IncludeHidden));
        var digitalTwin = GetDigitalTwinProperties(new AssetDigitalTwinPropertiesRequest(
            request.AssetDomain,
            request.AssetType,
            request.AssetId,
            request.IncludeHidden,
            request.IncludeEmptySections));

        var ready = attributes.Ready && digitalTwin.Ready;
        var provenance = new List<AssetDataProvenance>();
        provenance.AddRange(attributes.Provenance);
        provenance.AddRange(digitalTwin.Provenance);
        var warnings = new List<string>();
        warnings.AddRange(attributes.Warnings);
        warnings.AddRange(digitalTwin.Warnings);

        // Identity fields prefer the attributes result, then the digital twin one, then the
        // normalized request domain. A part that is not ready is left out unless
        // IncludeEmptySections is set.
        return new AssetProfileResult
        {
            Ready = ready,
            Reason = ready ? null : string.Join("; ", new[] { attributes.Reason, digitalTwin.Reason }.Where(reason => !string.IsNullOrWhiteSpace(reason))),
            AssetDomain = !string.IsNullOrWhiteSpace(attributes.AssetDomain) ? attributes.AssetDomain : (!string.IsNullOrWhiteSpace(digitalTwin.AssetDomain) ? digitalTwin.AssetDomain : NormalizeDomain(request.AssetDomain)),
            AssetType = attributes.AssetType,
            AssetTypeId = attributes.AssetTypeId ?? digitalTwin.AssetTypeId,
            AssetTypeName = !string.IsNullOrWhiteSpace(attributes.AssetTypeName) ? attributes.AssetTypeName : digitalTwin.AssetTypeName,
            LayerName = attributes.LayerName ?? digitalTwin.LayerName,
            AssetId = request.AssetId,
            Attributes = attributes.Ready || request.IncludeEmptySections ? attributes : null,
            DigitalTwin = digitalTwin.Ready || request.IncludeEmptySections ? digitalTwin : null,
            Provenance = provenance,
            Warnings = warnings
        };
    }

    /// <summary>
    /// Builds a property-grid descriptor for the active domain from the loaded model through
    /// GetModelElmInfo, without copying. Any missing piece (source, ModelService, model or object)
    /// yields null instead of a reason, and hidden fields always apply.
    /// </summary>
    public CustomerClassDescriptor GetNativeDigitalTwinPropertyGridSource(int assetType, string assetId, int timeStep)
    {
        // A null domain lets the resolver fall back to the registry's active domain.
        var source = ResolveAssetSource(null, assetType.ToString(CultureInfo.InvariantCulture));
        if (!source.Ready || source.AssetRegInfo == null)
            return null;

        var modelService = CyneTraApplication.ModelService.GetInstance();
        if (modelService == null)
            return null;

        var regInfo = source.AssetRegInfo;
        var infoTable = regInfo.InforTableEnable ? modelService.GetInfoTable(assetType) : null;
        if (string.Equals(source.AssetDomain, AssetServiceContextResolver.WaterDomain, StringComparison.OrdinalIgnoreCase))
        {
            var modelInfo = modelService.ModelInfo;
            if (modelInfo == null)
                return null;

            var modelObject = modelInfo.GetModelElmInfo(
                (WaterAssetType)assetType,
                assetId,
                timeStep,
                infoTable,
                regInfo.WaterUnitInfos);
            if (modelObject == null)
                return null;

            var hiddenFields = WaterModelInfo.GetHiddenFields(
                (WaterAssetType)assetType,
                regInfo.PropertyVisible,
                regInfo.DemandCats);
            EnsureSeedTableInfo(infoTable);
            return new CustomerClassDescriptor(modelObject, infoTable?.TableInfo, hiddenFields);
        }

        var swmmModelInfo = modelService.SWMMModelInfo;
        if (swmmModelInfo == null)
            return null;

        var sewerModelObject = swmmModelInfo.GetModelElmInfo(
            (SewerAssetType)assetType,
            assetId,
            timeStep,
            true,
            infoTable,
            regInfo.SWMMUnitInfos);
        if (sewerModelObject == null)
            return null;

        var sewerHiddenFields = SWMMModelInfo.GetHiddenFields((SewerAssetType)assetType, regInfo.PropertyVisible);
        EnsureSeedTableInfo(infoTable);
        return new CustomerClassDescriptor(sewerModelObject, infoTable?.TableInfo, sewerHiddenFields);
    }

    /// <summary>
    /// Not-ready factories keep whatever identity data was known at the failure point. Here
    /// AssetTypeId is parsed from the type text, so a non-numeric type such as 'pipe' gives null.
    /// </summary>
    private static AssetPropertyMetadataResult NotReadyMetadata(
        string assetDomain,
        string assetType,
        string assetTypeName,
        string layerName,
        string reason,
        List<AssetDataProvenance> provenance)
    {
        return new AssetPropertyMetadataResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain,
            AssetType = assetType,
            AssetTypeId = int.TryParse(assetType, NumberStyles.Integer, CultureInfo.InvariantCulture, out var assetTypeId) ? assetTypeId : null,
            AssetTypeName = assetTypeName,
            LayerName = layerName,
            Provenance = provenance
        };
    }

    private static AssetDigitalTwinPropertiesResult NotReadyDigitalTwin(
        string assetDomain,
        string assetType,
        int? assetTypeId,
        string assetTypeName,
        string layerName,
        string assetId,
        string reason,
        List<AssetDataProvenance> provenance)
    {
        return new AssetDigitalTwinPropertiesResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain,
            AssetType = assetType,
            AssetTypeId = assetTypeId,
            AssetTypeName = assetTypeName,
            LayerName = layerName,
            AssetId = assetId,
            Provenance = provenance
        };
    }

    private static AssetAttributesResult NotReadyAttributes(
        string assetDomain,
        string assetType,
        int? assetTypeId,
        string assetTypeName,
        string layerName,
        string assetId,
        int offset,
        int limit,
        string reason,
        List<AssetDataProvenance> provenance)
    {
        return new AssetAttributesResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain,
            AssetType = assetType,
            AssetTypeId = assetTypeId,
            AssetTypeName = assetTypeName,
            LayerName = layerName,
            AssetId = assetId,
            Offset = offset,
            Limit = limit,
            Returned = 0,
            Truncated = false,
            Provenance = provenance
        };
    }

    private static AssetAggregateResult NotReadyAggregate(
        string assetDomain,
        string assetType,
        int? assetTypeId,
        string assetTypeName,
        string layerName,
        string scanMode,
        int maxRows,
        int maxGroups,
        string reason,
        List<AssetDataProvenance> provenance)
    {
        return new AssetAggregateResult
        {
            Ready = false,
            Reason = reason,
            AssetDomain = assetDomain,
            AssetType = assetType,
            AssetTypeId = assetTypeId,
            AssetTypeName = assetTypeName,
            LayerName = layerName,
            ScanMode = scanMode,
            MaxRows = maxRows,
            MaxGroups = maxGroups,
            RowsScanned = 0,
            Truncated = false,
            Partial = false,
            Provenance = provenance
        };
    }

    /// <summary>
    /// Registry-only field metadata: the caption is the title when present, else the name; no unit
    /// is known.
    /// </summary>
    private static AssetFieldMetadata ToMetadata(CyneTra.Core.FieldDisplayInfo field)
    {
        var title = string.IsNullOrWhiteSpace(field.Caption) ? field.Name : field.Caption;
        return new AssetFieldMetadata(
            field.Name,
            title,
            field.Category ?? string.Empty,
            field.Visible,
            null,
            FieldDisplayInfoSource,
            true);
    }

    /// <summary>
    /// Layer field metadata: the title comes from the display caption, then the layer alias, then
    /// the field name. Visibility comes from display info, else a field is hidden only when
    /// geometry or named with 'SHAPE_'; the category defaults to 'Asset Attributes'. 'SHAPE_Length'
    /// without display info is hidden.
    /// </summary>
    private static AssetFieldMetadata ToMetadata(AssetFeatureField field, IReadOnlyDictionary<string, CyneTra.Core.FieldDisplayInfo> displayByName)
    {
        displayByName.TryGetValue(field.Name, out var display);
        var title = display != null && !string.IsNullOrWhiteSpace(display.Caption)
            ? display.Caption
            : (string.IsNullOrWhiteSpace(field.AliasName) ? field.Name : field.AliasName);
        var visible = display?.Visible ?? (!field.IsGeometry && !field.Name.Contains("SHAPE_", StringComparison.OrdinalIgnoreCase));
        return new AssetFieldMetadata(field.Name, title, display?.Category ?? "Asset Attributes", visible, null, LayerSchemaSource, true);
    }

    /// <summary>
    /// Case-insensitive name map of display infos: blank names are skipped, the first of duplicate
    /// names wins, and null input gives an empty map.
    /// </summary>
    private static Dictionary<string, CyneTra.Core.FieldDisplayInfo> GetFieldDisplayDictionary(IEnumerable<CyneTra.Core.FieldDisplayInfo> fields)
    {
        return fields?
            .Where(field => !string.IsNullOrWhiteSpace(field.Name))
            .GroupBy(field => field.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase)
            ?? new Dictionary<string, CyneTra.Core.FieldDisplayInfo>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Status of one asset type: layer mapping, schema and registered semantic fields, plus an
    /// attribute-read signal that is either a real sample query or, without sampling, schema
    /// readiness.
    /// </summary>
    private AssetTypeRegistryStatus GetAssetTypeRegistryStatus(
        AssetRegInfo regInfo,
        string assetDomain,
        int assetTypeId,
        bool includeSample,
        int sampleLimit)
    {
        var assetTypeName = GetAssetTypeName(assetDomain, assetTypeId);
        var layerMapping = regInfo.LayerMappingInfo(assetTypeId);
        var aliases = GetAssetTypeAliases(assetTypeName, layerMapping?.LayerName);
        var layerConfigured = !string.IsNullOrWhiteSpace(layerMapping?.LayerName);
        AssetFeatureSchemaResult schema = null;
        if (layerConfigured)
        {
            schema = _featureSource.GetSchema(layerMapping.LayerName);
        }
        var fieldDisplayByName = GetFieldDisplayDictionary(regInfo.GetFieldDisplayInfo(assetTypeId));
        // Without a ready schema the lookup stays empty, so every registered field reports as not
        // found in the schema.
        var fieldLookup = schema?.Ready == true
            ? CreateFieldLookup(schema.Fields, fieldDisplayByName)
            : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var registeredFields = GetRegisteredFieldStatuses(layerMapping, fieldLookup);

        bool? attributeReadReady = null;
        string attributeReadUnavailableReason = null;
        int? sampleReturned = null;
        bool? sampleTruncated = null;

        // The sample reads the default visible fields with an empty WHERE clause and fetches at
        // most sampleLimit rows.
        if (includeSample && layerConfigured && schema?.Ready == true)
        {
            var defaultVisibleFields = schema.Fields
                .Where(field => !field.IsGeometry)
                .Where(field => IsDefaultVisibleField(field, fieldDisplayByName))
                .Select(field => field.Name)
                .ToList();
            if (defaultVisibleFields.Count == 0)
            {
                attributeReadReady = false;
                attributeReadUnavailableReason = $"Mapped feature layer '{layerMapping.LayerName}' has no readable non-geometry fields.";
            }
            else
            {
                var sample = _featureSource.Query(new AssetFeatureQuery(
                    layerMapping.LayerName,
                    string.Empty,
                    defaultVisibleFields,
                    0,
                    sampleLimit));
                attributeReadReady = sample.Ready;
                attributeReadUnavailableReason = sample.Ready ? null : sample.Reason;
                sampleReturned = sample.Ready ? sample.Rows.Count : null;
                sampleTruncated = sample.Ready ? sample.Truncated : null;
            }
        }
        else if (includeSample)
        {
            attributeReadReady = false;
            attributeReadUnavailableReason = !layerConfigured
                ? "Mapped layer is not configured."
                : schema?.Reason ?? "Mapped layer schema is not ready.";
        }
        else if (!includeSample)
        {
            // Without sampling, attribute readiness equals schema readiness and no query is sent.
            attributeReadReady = schema?.Ready == true;
            attributeReadUnavailableReason = schema?.Ready == true ? null : (!layerConfigured ? "Mapped layer is not configured." : schema?.Reason);
        }

        // FieldCount counts the non-geometry fields of a ready schema, hidden ones included, and
        // is 0 otherwise.
        return new AssetTypeRegistryStatus
        {
            AssetDomain = assetDomain,
            AssetType = assetTypeId.ToString(CultureInfo.InvariantCulture),
            AssetTypeId = assetTypeId,
            AssetTypeName = assetTypeName,
            LayerName = layerMapping?.LayerName,
            Aliases = aliases,
            LayerConfigured = layerConfigured,
            SchemaReady = schema?.Ready ?? false,
            SchemaUnavailableReason = !layerConfigured ? "Mapped layer is not configured." : schema?.Reason,
            FieldCount = schema?.Ready == true ? schema.Fields.Count(field => !field.IsGeometry) : 0,
            AttributeReadReady = attributeReadReady,
            AttributeReadUnavailableReason = attributeReadUnavailableReason,
            SampleReturned = sampleReturned,
            SampleTruncated = sampleTruncated,
            RegisteredFields = registeredFields
        };
    }

    /// <summary>
    /// Water ids above Pipe and sewer ids above Gage are left out, and each id comes once (many
    /// names share one). Any domain other than water is enumerated as sewer.
    /// </summary>
    private static IEnumerable<int> EnumerateAssetTypeIds(string assetDomain)
    {
        return (string.Equals(assetDomain, AssetServiceContextResolver.WaterDomain, StringComparison.OrdinalIgnoreCase)
            ? Enum.GetValues(typeof(WaterAssetType)).Cast<WaterAssetType>().Select(value => (int)value).Where(value => value <= (int)WaterAssetType.Pipe)
            : Enum.GetValues(typeof(SewerAssetType)).Cast<SewerAssetType>().Select(value => (int)value).Where(value => value <= (int)SewerAssetType.Gage)).Distinct();
    }

    /// <summary>
    /// Type name first, then the layer name unless it equals the type name ignoring case; blank
    /// values are skipped.
    /// </summary>
    private static List<string> GetAssetTypeAliases(string assetTypeName, string layerName)
    {
        var aliases = new List<string>();
        if (!string.IsNullOrWhiteSpace(assetTypeName))
        {
            aliases.Add(assetTypeName);
        }

        if (!string.IsNullOrWhiteSpace(layerName) &&
            !aliases.Contains(layerName, StringComparer.OrdinalIgnoreCase))
        {
            aliases.Add(layerName);
        }

        return aliases;
    }

    /// <summary>
    /// One status per semantic field the registry can map, in a fixed order. Each lists its
    /// registration property, the registered name, whether it resolves in the schema and the alias
    /// words that map to it; only length has schema fallbacks.
    /// </summary>
    private static List<RegisteredSemanticFieldStatus> GetRegisteredFieldStatuses(LayerMappingInfo layerMapping, IReadOnlyDictionary<string, string> fieldLookup)
    {
        return
        [
            CreateRegisteredFieldStatus("assetId", nameof(LayerMappingInfo.IDField), layerMapping?.IDField, fieldLookup, "id", "asset id", "assetId"),
            CreateRegisteredFieldStatus("fromNodeId", nameof(LayerMappingInfo.FromIDField), layerMapping?.FromIDField, fieldLookup, "from node id", "fromNodeId", "from id", "fromId"),
            CreateRegisteredFieldStatus("toNodeId", nameof(LayerMappingInfo.ToIDField), layerMapping?.ToIDField, fieldLookup, "to node id", "toNodeId", "to id", "toId"),
            CreateRegisteredFieldStatus("diameter", nameof(LayerMappingInfo.SizeField), layerMapping?.SizeField, fieldLookup, "diameter", "diameter size", "size"),
            CreateRegisteredFieldStatus("material", nameof(LayerMappingInfo.MaterialField), layerMapping?.MaterialField, fieldLookup, "material"),
            CreateRegisteredFieldStatus("installationYear", nameof(LayerMappingInfo.InstallYearField), layerMapping?.InstallYearField, fieldLookup, "installation year", "install year", "installed year"),
            CreateRegisteredFieldStatus("length", nameof(LayerMappingInfo.LengthField), layerMapping?.LengthField, fieldLookup, LengthFieldFallbacks, "length", "shape length", "shapeLength"),
            CreateRegisteredFieldStatus("buriedDepth", nameof(LayerMappingInfo.DepthField), layerMapping?.DepthField, fieldLookup, "buried depth", "depth")
        ];
    }

    /// <summary>
    /// Overload for semantic fields that have no schema fallbacks.
    /// </summary>
    private static RegisteredSemanticFieldStatus CreateRegisteredFieldStatus(
        string semanticName,
        string registrationProperty,
        string registeredFieldName,
        IReadOnlyDictionary<string, string> fieldLookup,
        params string[] aliases)
    {
        return CreateRegisteredFieldStatus(
            semanticName,
            registrationProperty,
            registeredFieldName,
            fieldLookup,
            [],
            aliases);
    }

    /// <summary>
    /// A registered name that resolves wins; otherwise the first fallback found in the schema is
    /// used, even when nothing is registered. A blank LengthField with schema field 'Shape__Length'
    /// reports Configured false, ExistsInSchema true and ResolvedFieldName 'Shape__Length', found
    /// through its normalized token.
    /// </summary>
    private static RegisteredSemanticFieldStatus CreateRegisteredFieldStatus(
        string semanticName,
        string registrationProperty,
        string registeredFieldName,
        IReadOnlyDictionary<string, string> fieldLookup,
        IReadOnlyList<string> fallbackFieldNames,
        params string[] aliases)
    {
        var configured = !string.IsNullOrWhiteSpace(registeredFieldName);
        string resolvedFieldName = null;
        var exists = configured && TryResolveFieldName(registeredFieldName, fieldLookup, out resolvedFieldName);
        if (!exists)
        {
            foreach (var fallbackFieldName in fallbackFieldNames)
            {
                if (!TryResolveFieldName(fallbackFieldName, fieldLookup, out resolvedFieldName))
                {
                    continue;
                }

                exists = true;
                break;
            }
        }

        return new RegisteredSemanticFieldStatus
        {
            SemanticName = semanticName,
            RegistrationProperty = registrationProperty,
            RegisteredFieldName = configured ? registeredFieldName : null,
            Configured = configured,
            ExistsInSchema = exists,
            ResolvedFieldName = exists ? resolvedFieldName : null,
            Aliases = aliases.Concat(fallbackFieldNames).ToList()
        };
    }

    /// <summary>
    /// Visible by default when display info marks it visible or, without display info, when the
    /// name lacks 'SHAPE_'; geometry is never visible.
    /// </summary>
    private static bool IsDefaultVisibleField(AssetFeatureField field, IReadOnlyDictionary<string, CyneTra.Core.FieldDisplayInfo> displayByName)
    {
        return !field.IsGeometry && (displayByName.TryGetValue(field.Name, out var display)
            ? display.Visible
            : !field.Name.Contains("SHAPE_", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Maps every way a caller may name a field to the schema name: field name, layer alias,
    /// display caption and display name, each trimmed and as a normalized token. Field 'INSTALL_YR'
    /// with alias 'Install Year' adds 'INSTALL_YR', 'installyr', 'Install Year' and 'installyear'.
    /// Later fields overwrite earlier ones on shared keys.
    /// </summary>
    private static Dictionary<string, string> CreateFieldLookup(
        IEnumerable<AssetFeatureField> fields,
        IReadOnlyDictionary<string, CyneTra.Core.FieldDisplayInfo> displayByName)
    {
        var lookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var field in fields.Where(field => !string.IsNullOrWhiteSpace(field.Name)))
        {
            AddFieldAlias(lookup, field.Name, field.Name);
            AddFieldAlias(lookup, field.AliasName, field.Name);
            if (displayByName.TryGetValue(field.Name, out var display))
            {
                AddFieldAlias(lookup, display.Caption, field.Name);
                AddFieldAlias(lookup, display.Name, field.Name);
            }
        }

        return lookup;
    }

    /// <summary>
    /// Two keys per alias, the trimmed text and its letters-and-digits token, so 'Install-Year'
    /// resolves the same as 'install year'.
    /// </summary>
    private static void AddFieldAlias(Dictionary<string, string> lookup, string alias, string fieldName)
    {
        if (string.IsNullOrWhiteSpace(alias)) return;
        lookup[alias.Trim()] = fieldName;
        lookup[NormalizeFieldToken(alias)] = fieldName;
    }

    /// <summary>
    /// Adds semantic alias words for each registered field that resolves in the lookup: IDField
    /// 'FACILITYID' makes 'id', 'asset id' and 'assetId' resolve to FACILITYID.
    /// </summary>
    private static void AddRegisteredFieldAliases(Dictionary<string, string> lookup, LayerMappingInfo layerMapping)
    {
        AddRegisteredFieldAliases(lookup, layerMapping.IDField, "id", "asset id", "assetId");
        AddRegisteredFieldAliases(lookup, layerMapping.FromIDField, "from node id", "fromNodeId", "from id", "fromId");
        AddRegisteredFieldAliases(lookup, layerMapping.ToIDField, "to node id", "toNodeId", "to id", "toId");
        AddRegisteredFieldAliases(lookup, layerMapping.SizeField, "diameter", "diameter size", "size");
        AddRegisteredFieldAliases(lookup, layerMapping.MaterialField, "material");
        AddRegisteredFieldAliases(lookup, layerMapping.InstallYearField, "installation year", "install year", "installed year");
        AddRegisteredFieldAliasesWithFallback(lookup, layerMapping.LengthField, LengthFieldFallbacks, "length", "shape length", "shapeLength");
        AddRegisteredFieldAliases(lookup, layerMapping.DepthField, "buried depth", "depth");
    }

    /// <summary>
    /// Registered names that are blank or absent from the schema add nothing.
    /// </summary>
    private static void AddRegisteredFieldAliases(Dictionary<string, string> lookup, string registeredFieldName, params string[] aliases)
    {
        if (string.IsNullOrWhiteSpace(registeredFieldName) || !TryResolveFieldName(registeredFieldName, lookup, out var resolvedFieldName))
        {
            return;
        }

        foreach (var alias in aliases)
        {
            AddFieldAlias(lookup, alias, resolvedFieldName);
        }
    }

    /// <summary>
    /// Adds an 'assetId' key only when a requested field is literally assetId in any case and an
    /// IDField is registered. Rows that already have an 'assetId' key or lack the id value pass
    /// through; changed rows are copied into new case-insensitive dictionaries.
    /// </summary>
    private static List<IReadOnlyDictionary<string, object>> AddCanonicalAssetIdAlias(
        IReadOnlyList<IReadOnlyDictionary<string, object>> rows,
        IReadOnlyList<string> requestedFields,
        string idField)
    {
        if (string.IsNullOrWhiteSpace(idField) || requestedFields?.Any(field => string.Equals(field, "assetId", StringComparison.OrdinalIgnoreCase)) != true)
        {
            return rows.ToList();
        }

        var updatedRows = new List<IReadOnlyDictionary<string, object>>(rows.Count);
        foreach (var row in rows)
        {
            if (!TryGetRowValue(row, idField, out var assetIdValue) || row.ContainsKey("assetId"))
            {
                updatedRows.Add(row);
                continue;
            }

            var updatedRow = row.ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);
            updatedRow["assetId"] = assetIdValue;
            updatedRows.Add(updatedRow);
        }

        return updatedRows;
    }

    /// <summary>
    /// Exact key first, using the row's own comparer, then a scan comparing normalized tokens, so
    /// 'FACILITY_ID' matches a key 'FacilityID'.
    /// </summary>
    private static bool TryGetRowValue(IReadOnlyDictionary<string, object> row, string field, out object value)
    {
        if (row.TryGetValue(field, out value))
        {
            return true;
        }

        var normalizedField = NormalizeFieldToken(field);
        foreach (var entry in row)
        {
            if (NormalizeFieldToken(entry.Key) != normalizedField)
            {
                continue;
            }

            value = entry.Value;
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Length variant: aliases go to the registered field if it resolves, otherwise to the first
    /// fallback that resolves; nothing is added when neither does.
    /// </summary>
    private static void AddRegisteredFieldAliasesWithFallback(Dictionary<string, string> lookup, string registeredFieldName, IReadOnlyList<string> fallbackFieldNames, params string[] aliases)
    {
        if (!string.IsNullOrWhiteSpace(registeredFieldName) && TryResolveFieldName(registeredFieldName, lookup, out var resolvedFieldName))
        {
            foreach (var alias in aliases)
            {
                AddFieldAlias(lookup, alias, resolvedFieldName);
            }

            return;
        }

        foreach (var fallbackFieldName in fallbackFieldNames)
        {
            if (!TryResolveFieldName(fallbackFieldName, lookup, out resolvedFieldName))
            {
                continue;
            }

            foreach (var alias in aliases)
            {
                AddFieldAlias(lookup, alias, resolvedFieldName);
            }

            return;
        }
    }

    /// <summary>
    /// No requested fields means the default projection. Otherwise each name must resolve and the
    /// first blank or unknown one fails the request; duplicates after resolution are dropped in
    /// first-seen order, so ['id', 'FACILITYID'] becomes ['FACILITYID'] when IDField is FACILITYID.
    /// </summary>
    private static FieldResolutionResult ResolveRequestedFields(
        IReadOnlyList<string> requestedFields,
        IReadOnlyList<AssetFeatureField> defaultFields,
        IReadOnlyDictionary<string, string> fieldLookup)
    {
        if (requestedFields == null || requestedFields.Count == 0)
        {
            return new FieldResolutionResult(true, null, defaultFields.Select(field => field.Name).ToList());
        }

        var resolved = new List<string>();
        foreach (var field in requestedFields)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return new FieldResolutionResult(false, "Asset attribute field names must be non-empty strings.", Array.Empty<string>());
            }

            if (!TryResolveFieldName(field, fieldLookup, out var resolvedField))
            {
                return new FieldResolutionResult(false, $"Unknown asset attribute field '{field}'.", Array.Empty<string>());
            }

            if (!resolved.Contains(resolvedField, StringComparer.OrdinalIgnoreCase))
            {
                resolved.Add(resolvedField);
            }
        }

        return new FieldResolutionResult(true, null, resolved);
    }

    /// <summary>
    /// Validates groupBy and metrics in one pass, returning empty outputs plus an error at the
    /// first problem. Fields resolve like attribute fields, and with no metrics a single 'count' is
    /// used. queryFields lists the group fields, then the metric fields, without duplicates.
    /// </summary>
    private static bool TryResolveAggregateFields(
        IReadOnlyList<string> requestedGroupBy,
        IReadOnlyList<AssetAggregateMetricRequest> requestedMetrics,
        IReadOnlyDictionary<string, string> fieldLookup,
        out IReadOnlyList<string> groupFields,
        out IReadOnlyList<ResolvedAggregateMetric> metrics,
        out IReadOnlyList<string> queryFields,
        out string error)
    {
        var resolvedGroupFields = new List<string>();
        foreach (var field in requestedGroupBy ?? Array.Empty<string>())
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                groupFields = Array.Empty<string>();
                metrics = Array.Empty<ResolvedAggregateMetric>();
                queryFields = Array.Empty<string>();
                error = "Asset aggregate groupBy fields must be non-empty strings.";
                return false;
            }

            if (!TryResolveFieldName(field, fieldLookup, out var resolvedField))
            {
                groupFields = Array.Empty<string>();
                metrics = Array.Empty<ResolvedAggregateMetric>();
                queryFields = Array.Empty<string>();
                error = $"Unknown asset aggregate groupBy field '{field}'.";
                return false;
            }

            AddDistinct(resolvedGroupFields, resolvedField);
        }

        var metricRequests = requestedMetrics is { Count: > 0 }
            ? requestedMetrics
            : new[] { new AssetAggregateMetricRequest("count", "*", "count") };
        var resolvedMetrics = new List<ResolvedAggregateMetric>();
        foreach (var metric in metricRequests)
        {
            if (metric == null || string.IsNullOrWhiteSpace(metric.Op))
            {
                groupFields = Array.Empty<string>();
                metrics = Array.Empty<ResolvedAggregateMetric>();
                queryFields = Array.Empty<string>();
                error = "Asset aggregate metrics require an op.";
                return false;
            }

            var op = NormalizeAggregateOp(metric.Op);
            if (string.IsNullOrWhiteSpace(op))
            {
                groupFields = Array.Empty<string>();
                metrics = Array.Empty<ResolvedAggregateMetric>();
                queryFields = Array.Empty<string>();
                error = $"Unsupported asset aggregate metric op '{metric.Op}'.";
                return false;
            }

            string resolvedField = null;
            // count ignores its field, so 'count' over '*' or any name counts rows; every other op
            // needs a field that resolves.
            if (op != "count")
            {
                if (string.IsNullOrWhiteSpace(metric.Field) || metric.Field == "*")
                {
                    groupFields = Array.Empty<string>();
                    metrics = Array.Empty<ResolvedAggregateMetric>();
                    queryFields = Array.Empty<string>();
                    error = $"Asset aggregate metric '{metric.Op}' requires a field.";
                    return false;
                }

                if (!TryResolveFieldName(metric.Field, fieldLookup, out resolvedField))
                {
                    groupFields = Array.Empty<string>();
                    metrics = Array.Empty<ResolvedAggregateMetric>();
                    queryFields = Array.Empty<string>();
                    error = $"Unknown asset aggregate metric field '{metric.Field}'.";
                    return false;
                }
            }

            // A default alias is "op_field", such as "sum_LENGTH", or just "count". Aliases must
            // be unique case-insensitively, because ToResult keys metrics by alias. Two "count"
            // metrics, for example, are rejected here.
            var alias = string.IsNullOrWhiteSpace(metric.Alias)
                ? CreateMetricAlias(op, resolvedField)
                : metric.Alias.Trim();
            if (resolvedMetrics.Any(existing => string.Equals(existing.Alias, alias, StringComparison.OrdinalIgnoreCase)))
            {
                groupFields = Array.Empty<string>();
                metrics = Array.Empty<ResolvedAggregateMetric>();
                queryFields = Array.Empty<string>();
                error = $"Asset aggregate metric alias '{alias}' is used more than once.";
                return false;
            }

            resolvedMetrics.Add(new ResolvedAggregateMetric(op, resolvedField, alias));
        }

        var resolvedQueryFields = new List<string>();
        foreach (var field in resolvedGroupFields)
        {
            AddDistinct(resolvedQueryFields, field);
        }

        foreach (var metric in resolvedMetrics.Where(metric => !string.IsNullOrWhiteSpace(metric.Field)))
        {
            AddDistinct(resolvedQueryFields, metric.Field);
        }

        groupFields = resolvedGroupFields;
        metrics = resolvedMetrics;
        queryFields = resolvedQueryFields;
        error = null;
        return true;
    }

    /// <summary>
    /// Groups rows in first-seen order. Once maxGroups distinct groups exist, rows of new groups
    /// are skipped and flagged, while rows of known groups still count. With no groupBy fields
    /// every row shares the empty key and forms one group.
    /// </summary>
    private static AggregateBuildResult BuildAggregateGroups(
        IReadOnlyList<IReadOnlyDictionary<string, object>> rows,
        IReadOnlyList<string> groupFields,
        IReadOnlyList<ResolvedAggregateMetric> metrics,
        int maxGroups)
    {
        var groups = new Dictionary<string, AggregateGroupState>(StringComparer.Ordinal);
        var orderedGroups = new List<AggregateGroupState>();
        var groupsTruncated = false;
        foreach (var row in rows)
        {
            var key = CreateGroupKey(row, groupFields);
            if (!groups.TryGetValue(key, out var state))
            {
                if (groups.Count >= maxGroups)
                {
                    groupsTruncated = true;
                    continue;
                }

                state = new AggregateGroupState(CreateGroupValues(row, groupFields), metrics);
                groups[key] = state;
                orderedGroups.Add(state);
            }

            state.Add(row);
        }

        return new AggregateBuildResult(
            orderedGroups.Select(group => group.ToResult()).ToList(),
            groupsTruncated);
    }

    /// <summary>
    /// The key joins each value's invariant text with a separator character, with nulls written as
    /// '&lt;null&gt;'. Because values are compared as text, int 5 and string '5' fall into one
    /// group.
    /// </summary>
    private static string CreateGroupKey(IReadOnlyDictionary<string, object> row, IReadOnlyList<string> groupFields)
    {
        return string.Join("\u001F", groupFields.Select(field => NormalizeAggregateKey(GetRowValue(row, field))));
    }

    /// <summary>
    /// Key values shown in results are the raw values of each group's first row.
    /// </summary>
    private static Dictionary<string, object> CreateGroupValues(IReadOnlyDictionary<string, object> row, IReadOnlyList<string> groupFields)
    {
        return groupFields.ToDictionary(field => field, field => GetRowValue(row, field), StringComparer.OrdinalIgnoreCase);
    }

    private static object GetRowValue(IReadOnlyDictionary<string, object> row, string field)
    {
        return row.TryGetValue(field, out var value) ? value : null;
    }

    private static string NormalizeAggregateKey(object value)
    {
        return value == null ? "<null>" : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
    }

    /// <summary>
    /// Accepts op spellings in any case and punctuation: 'Count_Distinct' gives 'countDistinct' and
    /// 'average' gives 'avg'. Unknown ops give an empty string, which the caller rejects.
    /// </summary>
    private static string NormalizeAggregateOp(string op)
    {
        return NormalizeFieldToken(op) switch
        {
            "count" => "count",
            "countdistinct" => "countDistinct",
            "distinct" => "distinct",
            "sum" => "sum",
            "avg" or "average" => "avg",
            "min" => "min",
            "max" => "max",
            _ => string.Empty
        };
    }

    private static string CreateMetricAlias(string op, string field)
    {
        return op == "count" ? "count" : $"{op}_{field}";
    }

    /// <summary>
    /// Blank gives 'bounded', 'Bounded ' gives 'bounded', and other text is returned trimmed so the
    /// error can echo it.
    /// </summary>
    private static string NormalizeScanMode(string scanMode)
    {
        return string.IsNullOrWhiteSpace(scanMode) ? "bounded" : scanMode.Trim().Equals("bounded", StringComparison.OrdinalIgnoreCase) ? "bounded" : scanMode.Trim();
    }

    /// <summary>
    /// 0 or less means 50000, then clamped to 1..250000: 300000 gives 250000 and 20 stays 20.
    /// </summary>
    private static int NormalizeAggregateMaxRows(int maxRows)
    {
        return Math.Min(Math.Max(maxRows <= 0 ? 50000 : maxRows, 1), 250000);
    }

    /// <summary>
    /// 0 or less means 1000, then clamped to 1..10000: 50000 gives 10000 and 5 stays 5.
    /// </summary>
    private static int NormalizeAggregateMaxGroups(int maxGroups)
    {
        return Math.Min(Math.Max(maxGroups <= 0 ? 1000 : maxGroups, 1), 10000);
    }

    /// <summary>
    /// Case-insensitive containment, so the first spelling of a field is kept.
    /// </summary>
    private static void AddDistinct(List<string> values, string value)
    {
        if (!values.Contains(value, StringComparer.OrdinalIgnoreCase))
        {
            values.Add(value);
        }
    }

    /// <summary>
    /// Builds an AND-joined WHERE text whose field names come only from the lookup and whose values
    /// are SQL literals. MATERIAL equals "O'Brien" gives MATERIAL = 'O''Brien', and contains PVC
    /// gives MATERIAL LIKE '%PVC%'. No filters give an empty string.
    /// </summary>
    private static bool TryBuildWhereClause(
        IReadOnlyList<AssetDataFilter> filters,
        IReadOnlyDictionary<string, string> fieldLookup,
        out string whereClause,
        out string error)
    {
        var clauses = new List<string>();
        foreach (var filter in filters)
        {
            if (filter == null || string.IsNullOrWhiteSpace(filter.Field))
            {
                whereClause = string.Empty;
                error = "Asset attribute filters require a field.";
                return false;
            }

            if (!TryResolveFieldName(filter.Field, fieldLookup, out var fieldName))
            {
                whereClause = string.Empty;
                error = $"Unknown asset attribute filter field '{filter.Field}'.";
                return false;
            }
            var op = NormalizeFieldToken(filter.Operator);
            // Only isNull and isNotNull may omit a value.
            if (filter.Value == null && op is not ("isnull" or "isnotnull"))
            {
                whereClause = string.Empty;
                error = $"Asset attribute filter '{filter.Field}' uses operator '{filter.Operator}' without a value. Use isNull or isNotNull for null checks.";
                return false;
            }
            var literal = ToSqlLiteral(filter.Value);
            switch (op)
            {
                case "equals" or "eq":
                    clauses.Add($"{fieldName} = {literal}");
                    break;
                case "notequals" or "ne":
                    clauses.Add($"{fieldName} <> {literal}");
                    break;
                case "contains":
                    // LIKE patterns use the value's text with single quotes doubled, so numbers
                    // are matched as text here.
                    clauses.Add($"{fieldName} LIKE '%{EscapeLikeValue(filter.Value)}%'");
                    break;
                case "startswith":
                    clauses.Add($"{fieldName} LIKE '{EscapeLikeValue(filter.Value)}%'");
                    break;
                case "isnull":
                    clauses.Add($"{fieldName} IS NULL");
                    break;
                case "isnotnull":
                    clauses.Add($"{fieldName} IS NOT NULL");
                    break;
                case "greaterthan" or "gt":
                    clauses.Add($"{fieldName} > {literal}");
                    break;
                case "greaterthanorequal" or "gte":
                    clauses.Add($"{fieldName} >= {literal}");
                    break;
                case "lessthan" or "lt":
                    clauses.Add($"{fieldName} < {literal}");
                    break;
                case "lessthanorequal" or "lte":
                    clauses.Add($"{fieldName} <= {literal}");
                    break;
                default:
                    whereClause = string.Empty;
                    error = $"Unsupported asset attribute filter operator '{filter.Operator}'.";
                    return false;
            }
        }

        whereClause = string.Join(" AND ", clauses);
        error = null;
        return true;
    }

    /// <summary>
    /// Exact trimmed key first, then the normalized token, so 'Install Year', 'install_year' and
    /// 'INSTALLYEAR' reach the same field.
    /// </summary>
    private static bool TryResolveFieldName(string requestedField, IReadOnlyDictionary<string, string> fieldLookup, out string fieldName)
    {
        return fieldLookup.TryGetValue(requestedField.Trim(), out fieldName) ||
               fieldLookup.TryGetValue(NormalizeFieldToken(requestedField), out fieldName);
    }

    /// <summary>
    /// Booleans become 1 or 0, numbers unquoted invariant text, DateTime the round-trip 'O' format
    /// in quotes, anything else its quoted ToString with single quotes doubled. 2.5 gives 2.5, true
    /// gives 1 and "A'B" gives 'A''B'.
    /// </summary>
    private static string ToSqlLiteral(object value)
    {
        return value switch
        {
            null => "NULL",
            bool boolValue => boolValue ? "1" : "0",
            byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "NULL",
            DateTime dateTimeValue => $"'{dateTimeValue:O}'",
            _ => $"'{EscapeSqlString(value.ToString())}'"
        };
    }

    private static string EscapeSqlString(string value)
    {
        return (value ?? string.Empty).Replace("'", "''");
    }

    private static string EscapeLikeValue(object value)
    {
        return EscapeSqlString(value?.ToString());
    }

    /// <summary>
    /// Lowercases and drops every character that is not a letter or digit: 'Asset_ID' and 'asset
    /// id' both become 'assetid', and null gives an empty string.
    /// </summary>
    private static string NormalizeFieldToken(string value)
    {
        return new string((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }

    /// <summary>
    /// Turns the descriptor's readable properties into sections named after their categories, in
    /// first-seen order, with values read from modelObject.
    /// </summary>
    private static List<AssetDataSection> ToDigitalTwinSections(
        object modelObject,
        CustomerClassDescriptor propertySource,
        bool includeOutputSummary,
        ISet<string> fields,
        bool summaryOnly = false)
    {
        return propertySource.GetProperties()
            .Cast<PropertyDescriptor>()
            .Where(property => IsReadableDigitalTwinProperty(property, includeOutputSummary, fields))
            .Where(property => !summaryOnly || NormalizeDigitalTwinCategory(property.Category).StartsWith("Summary", StringComparison.OrdinalIgnoreCase))
            .GroupBy(GetDigitalTwinSectionName)
            .Select(group => new AssetDataSection(
                group.Key,
                group.Select(property => ToDigitalTwinField(modelObject, property)).ToList()))
            .ToList();
    }

    /// <summary>
    /// Non-browsable properties are always out. A non-empty fields set keeps only those names, by
    /// the set's own comparer. Output and Summary categories are skipped unless
    /// includeOutputSummary.
    /// </summary>
    private static bool IsReadableDigitalTwinProperty(PropertyDescriptor property, bool includeOutputSummary, ISet<string> fields)
    {
        if (!property.IsBrowsable)
        {
            return false;
        }

        if (fields != null && fields.Count > 0 && !fields.Contains(property.Name))
        {
            return false;
        }

        if (includeOutputSummary)
        {
            return true;
        }

        var category = NormalizeDigitalTwinCategory(property.Category);
        return !string.Equals(category, "Output", StringComparison.OrdinalIgnoreCase) &&
               !category.StartsWith("Summary", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Section names keep the category as given, trimmed, so a numeric prefix such as '2:' stays in
    /// the name even though category filtering ignores it.
    /// </summary>
    private static string GetDigitalTwinSectionName(PropertyDescriptor property)
    {
        return string.IsNullOrWhiteSpace(property.Category) ? "Digital Twin" : property.Category.Trim();
    }

    /// <summary>
    /// Strips a numeric ordering prefix: '3:Summary Flow' gives 'Summary Flow', while 'Output',
    /// ':x' and 'A1:Foo' come back unchanged.
    /// </summary>
    private static string NormalizeDigitalTwinCategory(string category)
    {
        var value = category?.Trim() ?? string.Empty;
        var separatorIndex = value.IndexOf(':');
        if (separatorIndex <= 0)
        {
            return value;
        }

        var prefix = value[..separatorIndex];
        return prefix.All(char.IsDigit) ? value[(separatorIndex + 1)..].Trim() : value;
    }

    /// <summary>
    /// Requested name, else active, else 'Base', trimmed; a blank request with a null active
    /// scenario gives 'Base'.
    /// </summary>
    internal static string ResolveScenarioName(string requestedScenario, string activeScenario)
    {
        var scenarioName = string.IsNullOrWhiteSpace(requestedScenario)
            ? activeScenario
            : requestedScenario;
        return string.IsNullOrWhiteSpace(scenarioName) ? "Base" : scenarioName.Trim();
    }

    /// <summary>
    /// Blank counts as Base and case is ignored, so 'base' and null name the same scenario.
    /// </summary>
    internal static bool IsSameScenario(string left, string right)
    {
        return string.Equals(
            NormalizeScenarioToken(left),
            NormalizeScenarioToken(right),
            StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalizeScenarioToken(string value)
    {
        var normalized = string.IsNullOrWhiteSpace(value) ? "Base" : value.Trim();
        return string.Equals(normalized, "Base", StringComparison.OrdinalIgnoreCase) ? "Base" : normalized;
    }

    /// <summary>
    /// Unit is always null; the status separates 'null' values from 'missing' ones whose getter
    /// threw, and the source is the property's component type name.
    /// </summary>
    private static AssetDataFieldValue ToDigitalTwinField(object modelObject, PropertyDescriptor property)
    {
        var (rawValue, valueStatus) = SafeGetValue(modelObject, property);
        return new AssetDataFieldValue(
            property.Name,
            string.IsNullOrWhiteSpace(property.DisplayName) ? property.Name : property.DisplayName,
            NormalizeValue(rawValue),
            null,
            valueStatus,
            property.ComponentType?.FullName);
    }

    /// <summary>
    /// Getter exceptions are swallowed so one failing property does not fail the whole object.
    /// </summary>
    private static (object Value, string Status) SafeGetValue(object modelObject, PropertyDescriptor property)
    {
        try
        {
            var value = property.GetValue(modelObject);
            return value == null ? (null, "null") : (value, string.Empty);
        }
        catch
        {
            return (null, "missing");
        }
    }

    /// <summary>
    /// Primitives, strings, DateTime, decimal, Guid and TimeSpan stay as they are; enums become
    /// their names and other objects their ToString text, so results hold plain values.
    /// </summary>
    private static object NormalizeValue(object value)
    {
        if (value == null)
        {
            return null;
        }

        var type = value.GetType();
        if (type.IsEnum)
        {
            return value.ToString();
        }

        return Type.GetTypeCode(type) == TypeCode.Object && value is not Guid && value is not TimeSpan
            ? value.ToString()
            : value;
    }

    /// <summary>
    /// Gives an InfoTable without a TableInfo a new one with seed fields; a null table or one that
    /// already has a TableInfo is left alone. This changes the table shared with ModelService.
    /// </summary>
    private static void EnsureSeedTableInfo(InfoTable infoTable)
    {
        if (infoTable?.TableInfo != null)
        {
            return;
        }

        if (infoTable == null)
        {
            return;
        }

        infoTable.TableInfo = new TableInfo();
        infoTable.TableInfo.AddSeadFields();
    }

    private static string NormalizeDomain(string assetDomain)
    {
        return AssetServiceContextResolver.NormalizeDomain(assetDomain);
    }

    private static string GetDomain(AssetRegInfo regInfo)
    {
        return AssetServiceContextResolver.GetDomain(regInfo);
    }

    private static bool IsSupportedDomain(string assetDomain)
    {
        return AssetServiceContextResolver.IsSupportedDomain(assetDomain);
    }

    private static bool IsDefinedAssetType(string assetDomain, int assetTypeId)
    {
        return AssetServiceContextResolver.IsDefinedAssetType(assetDomain, assetTypeId);
    }

    private static string GetAssetTypeEnumName(string assetDomain)
    {
        return AssetServiceContextResolver.GetAssetTypeEnumName(assetDomain);
    }

    /// <summary>
    /// Non-numeric type text gives an empty name.
    /// </summary>
    private static string GetAssetTypeName(string assetDomain, string assetType)
    {
        return int.TryParse(assetType, NumberStyles.Integer, CultureInfo.InvariantCulture, out var assetTypeId)
            ? GetAssetTypeName(assetDomain, assetTypeId)
            : string.Empty;
    }

    private static string GetAssetTypeName(string assetDomain, int assetTypeId)
    {
        return AssetServiceContextResolver.GetAssetTypeName(assetDomain, assetTypeId);
    }

    /// <summary>
    /// Copies the resolver result into the local record used throughout this class.
    /// </summary>
    private static ResolvedAssetSource ResolveAssetSource(string assetDomain, string assetType)
    {
        var resolved = AssetServiceContextResolver.Resolve(assetDomain, assetType);
        return new ResolvedAssetSource(resolved.Ready, resolved.AssetDomain, resolved.AssetTypeId, resolved.AssetRegInfo, resolved.Reason);
    }

    /// <summary>
    /// 0 or less gives 100; otherwise capped at 1000.
    /// </summary>
    private static int NormalizeLimit(int limit)
    {
        return limit <= 0
            ? 100
            : Math.Min(limit, 1000);
    }

    /// <summary>
    /// 0 or less gives 100, then clamped to 1..5000.
    /// </summary>
    private static int NormalizeDigitalTwinRowsLimit(int limit)
    {
        return Math.Min(Math.Max(limit <= 0 ? 100 : limit, 1), DigitalTwinFilterScanLimit);
    }

    /// <summary>
    /// 0 or less gives 100; there is no upper cap.
    /// </summary>
    private static int NormalizeQueryLimit(int limit)
    {
        return Math.Max(limit <= 0 ? 100 : limit, 1);
    }

    /// <summary>
    /// Each provenance list starts with one entry naming where resolution began.
    /// </summary>
    private static List<AssetDataProvenance> CreateProvenance(string source, string detail)
    {
        return new List<AssetDataProvenance>
        {
            new AssetDataProvenance(source, detail)
        };
    }

    /// <summary>
    /// AssetTypeId and AssetRegInfo are meaningful only when Ready is true.
    /// </summary>
    private sealed record ResolvedAssetSource(
        bool Ready,
        string AssetDomain,
        int AssetTypeId,
        CyneTra.Core.Info.AssetRegInfo AssetRegInfo,
        string Reason);

    /// <summary>
    /// Ready with a null ModelObject means the model was found but no object had the asset id.
    /// </summary>
    private sealed record DigitalTwinSource(
        bool Ready,
        object ModelObject,
        HashSet<string> HiddenFields,
        string Reason)
    {
        public static DigitalTwinSource ReadySource(object modelObject, HashSet<string> hiddenFields)
        {
            return new DigitalTwinSource(true, modelObject, hiddenFields, null);
        }

        public static DigitalTwinSource NotReady(string reason)
        {
            return new DigitalTwinSource(false, null, null, reason);
        }
    }

    /// <summary>
    /// Truncated mirrors the feature query: more rows exist beyond this page of ids.
    /// </summary>
    private sealed record DigitalTwinRowAssetIdSource(
        bool Ready,
        string AssetDomain,
        string AssetType,
        int? AssetTypeId,
        string AssetTypeName,
        string LayerName,
        List<string> AssetIds,
        bool Truncated,
        string Reason)
    {
        public static DigitalTwinRowAssetIdSource ReadySource(
            string assetDomain,
            string assetType,
            int? assetTypeId,
            string assetTypeName,
            string layerName,
            List<string> assetIds,
            bool truncated)
        {
            return new DigitalTwinRowAssetIdSource(
                true,
                assetDomain,
                assetType,
                assetTypeId,
                assetTypeName,
                layerName,
                assetIds,
                truncated,
                null);
        }

        public static DigitalTwinRowAssetIdSource NotReady(
            string assetDomain,
            string assetType,
            int? assetTypeId,
            string assetTypeName,
            string layerName,
            string reason)
        {
            return new DigitalTwinRowAssetIdSource(
                false,
                assetDomain,
                assetType,
                assetTypeId,
                assetTypeName,
                layerName,
                [],
                false,
                reason);
        }
    }

    private sealed record FieldResolutionResult(
        bool Ready,
        string Reason,
        IReadOnlyList<string> Fields);

    /// <summary>
    /// Field is null for count metrics, which read no values.
    /// </summary>
    private sealed record ResolvedAggregateMetric(
        string Op,
        string Field,
        string Alias);

    private sealed record AggregateBuildResult(
        List<AssetAggregateGroupResult> Groups,
        bool GroupsTruncated);

    /// <summary>
    /// Running state of one group: its key values plus one accumulator per metric; each added row
    /// goes to all accumulators.
    /// </summary>
    private sealed class AggregateGroupState
    {
        private readonly Dictionary<string, object> _keys;
        private readonly List<AggregateMetricState> _metrics;

        public AggregateGroupState(Dictionary<string, object> keys, IReadOnlyList<ResolvedAggregateMetric> metrics)
        {
            _keys = keys;
            _metrics = metrics.Select(metric => new AggregateMetricState(metric)).ToList();
        }

        public void Add(IReadOnlyDictionary<string, object> row)
        {
            foreach (var metric in _metrics)
            {
                metric.Add(row);
            }
        }

        /// <summary>
        /// Metrics are keyed by alias, which TryResolveAggregateFields keeps unique.
        /// </summary>
        public AssetAggregateGroupResult ToResult()
        {
            return new AssetAggregateGroupResult
            {
                Keys = new Dictionary<string, object>(_keys, StringComparer.OrdinalIgnoreCase),
                Metrics = _metrics.ToDictionary(metric => metric.Alias, metric => metric.GetValue(), StringComparer.OrdinalIgnoreCase)
            };
        }
    }

    /// <summary>
    /// Accumulator for one metric. Count counts every row whatever its value; sum and avg use only
    /// values that parse as decimals; min and max ignore nulls; distinct keeps first-seen raw
    /// values keyed by invariant text.
    /// </summary>
    private sealed class AggregateMetricState
    {
        private readonly ResolvedAggregateMetric _metric;
        private readonly HashSet<string> _distinctKeys = new(StringComparer.Ordinal);
        private readonly List<object> _distinctValues = [];
        private decimal _sum;
        private int _numericCount;
        private object _min;
        private object _max;

        public AggregateMetricState(ResolvedAggregateMetric metric)
        {
            _metric = metric;
        }

        public string Alias => _metric.Alias;

        public int Count { get; private set; }

        public void Add(IReadOnlyDictionary<string, object> row)
        {
            Count++;
            if (_metric.Op == "count")
            {
                return;
            }

            var value = GetRowValue(row, _metric.Field);
            switch (_metric.Op)
            {
                case "distinct" or "countDistinct":
                    AddDistinctValue(value);
                    break;
                // Non-numeric values are skipped, so over 10, 'x' and null the sum is 10 and the
                // average is 10, from one numeric value.
                case "sum" or "avg":
                    if (TryToDecimal(value, out var decimalValue))
                    {
                        _sum += decimalValue;
                        _numericCount++;
                    }
                    break;
                case "min":
                    // Compared with CompareAggregateValues: numerically when both parse as
                    // decimals, else as text ignoring case.
                    if (value != null && (_min == null || CompareAggregateValues(value, _min) < 0))
                    {
                        _min = value;
                    }
                    break;
                case "max":
                    if (value != null && (_max == null || CompareAggregateValues(value, _max) > 0))
                    {
                        _max = value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sum with no numeric values is 0 while avg is null; min and max are null when every value
        /// was null; distinct returns the collected list itself.
        /// </summary>
        public object GetValue()
        {
            return _metric.Op switch
            {
                "count" => Count,
                "countDistinct" => _distinctValues.Count,
                "distinct" => _distinctValues,
                "sum" => _sum,
                "avg" => _numericCount == 0 ? null : _sum / _numericCount,
                "min" => _min,
                "max" => _max,
                _ => null
            };
        }

        /// <summary>
        /// Null counts as one distinct value under '&lt;null&gt;', and 1 and '1' count once,
        /// keeping whichever came first.
        /// </summary>
        private void AddDistinctValue(object value)
        {
            var key = NormalizeAggregateKey(value);
            if (_distinctKeys.Add(key))
            {
                _distinctValues.Add(value);
            }
        }
    }

    /// <summary>
    /// Unlike TryConvertDecimal, strings must parse whole with NumberStyles.Number: '1,200' gives
    /// 1200 but '12 mm' is not numeric.
    /// </summary>
    private static bool TryToDecimal(object value, out decimal decimalValue)
    {
        switch (value)
        {
            case null:
                decimalValue = default;
                return false;
            case decimal decimalItem:
                decimalValue = decimalItem;
                return true;
            case byte or sbyte or short or ushort or int or uint or long or ulong or float or double:
                return decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out decimalValue);
            default:
                return decimal.TryParse(value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimalValue);
        }
    }

    /// <summary>
    /// Nulls sort after values here, unlike the filter comparison; numeric when both sides parse as
    /// decimals, otherwise invariant text ignoring case.
    /// </summary>
    private static int CompareAggregateValues(object left, object right)
    {
        if (left == null && right == null)
        {
            return 0;
        }

        if (left == null)
        {
            return 1;
        }

        if (right == null)
        {
            return -1;
        }

        if (TryToDecimal(left, out var leftDecimal) && TryToDecimal(right, out var rightDecimal))
        {
            return leftDecimal.CompareTo(rightDecimal);
        }

        return string.Compare(
            Convert.ToString(left, CultureInfo.InvariantCulture),
            Convert.ToString(right, CultureInfo.InvariantCulture),
            StringComparison.OrdinalIgnoreCase);
    }
}
