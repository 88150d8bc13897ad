/*
 * Builds the read-only capability descriptors that expose asset secondary data (inspection, LOF,
 * COF, Risk, Rehab/R&R and feature datasets) through the capability surface. GetCapabilities first
 * works out one shared availability from the service's secondary registry, then builds two sets of
 * example argument JSON from that same registry, and passes these to Create for every capability.
 * The registry is queried separately by the availability check and by each example builder, so one
 * GetCapabilities call hits the service three times. Registry failures never escape: availability
 * turns them into an unavailable state, and the example builders fall back to fixed default
 * examples. Create attaches the argument schema, license, host modes and domain tags to each
 * capability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class AssetSecondaryDataCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// Source of the secondary registry. It is used only for readiness and for choosing example
    /// dataset ids, never for reading rows here.
    /// </summary>
    private readonly IAssetSecondaryDataService _service;

    /// <summary>
    /// Parameterless path that builds its own concrete AssetSecondaryDataService. Use the other
    /// constructor to inject a different service.
    /// </summary>
    public AssetSecondaryDataCapabilityProvider()
        : this(new AssetSecondaryDataService())
    {
    }

    public AssetSecondaryDataCapabilityProvider(IAssetSecondaryDataService service)
    {
        // A null service is rejected here, so every later registry call can dereference _service
        // without a check.
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    /// Returns a new array on each call; nothing is cached, so availability and examples reflect
    /// the registry at call time. Every entry shares the same availability instance, so when the
    /// registry is not ready all of these capabilities report unavailable together, with the same
    /// reason.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // Computed once and handed to every Create call below, so readiness is checked a single
        // time per listing, not once per capability.
        var availability = GetAvailability();
        // Registry, metadata, rows and aggregate examples use a real query-ready dataset and table
        // when one exists, otherwise fixed defaults.
        var examples = BuildGenericExamples();
        // Inspection rows/DraftRehab and LOF/COF definition, classes and result examples reuse
        // real dataset ids when found. Other capabilities below use literal JSON examples.
        var semanticExamples = BuildSemanticExamples();
        // The description text is returned to callers verbatim, and the objectType strings are
        // passed through unchanged. Keep each capabilityId stable, because Create and DomainsFor
        // branch on its exact text and segments.
        return new[]
        {
            Create(
                "asset.risk.updateContext.read",
                "Read Risk asset update context",
                "Read the current registered asset layer, exact ID field, and native CSV path for an existing Risk ID. ArcGIS active project only; no path overrides or writes. Re-read before writing and require the same contextKey.",
                "assetRiskUpdateContext",
                """{"datasetId":"Risk ID"}""",
                availability),
            Create(
                "asset.secondaryRegistry.read",
                "Read secondary data registry",
                "Use this first to discover available secondary datasets and valid tables for Inspection, LOF, COF, Risk, Rehab/R&R, sewer feature outputs/configs, and water feature outputs/configs. Returns dataset ids, active markers where supported, table names, relationships, readiness, and source provenance. Read-only: does not open UI, switch active analyses, run calculations, or write data.",
                "assetSecondaryRegistry",
                examples.Registry,
                availability),
            Create(
                "asset.secondaryMetadata.read",
                "Read secondary data metadata",
                "Use this to inspect fields for one secondary dataset table before choosing projections, filters, or aggregates. Requires datasetType; omitted table retains the existing dataset-specific default. Supported core tables: inspection inspection|condition|conditionMedia|inspectionMedia; lof/cof definition|classes|result; risk definition|matrix|components|result|assetBuildUp; rehab definition|nodes|connectors|result|trace|path. Water/sewer feature dataset tables are discoverable from registry. Read-only: does not calculate or mutate.",
                "assetSecondaryMetadata",
                examples.Metadata,
                availability),
            Create(
                "asset.secondaryRows.read",
                "Read secondary data rows",
                "Use this to read optionally limited rows from a secondary dataset table. Requires datasetType; omitted table retains the existing dataset-specific default. LOF/COF require datasetId or a supported name alias because they have no active dataset; Risk/Rehab may omit datasetId to use the active dataset. Water/sewer feature datasets use datasetId when the UI feature has saved items and singleton ids when the UI feature is singleton. Use fields for exact projection, additionalFields for UI-visible plus extras, or viewMode=raw for all source fields. Read-only: no UI, no active switching, no calculation.",
                "assetSecondaryRows",
                examples.Rows,
                availability),
            Create(
                "asset.secondaryAggregate.read",
                "Aggregate secondary data",
                "Use this to compute optionally limited count/distinct/sum/avg/min/max metrics over already available secondary rows. Requires datasetType; table, groupBy and metrics are optional under the existing dataset defaults. Omitted/empty metrics use count. Returns notReady instead of calculating missing core or feature results. Read-only: does not run or persist analyses.",
                "assetSecondaryAggregate",
                examples.Aggregate,
                availability),
            Create(
                "asset.inspection.summary.read",
                "Read inspection summary",
                "Use this to read one asset's active inspection summary row. Requires assetId. Equivalent to datasetType=inspection, activeOnly=true, limit=1. Read-only: does not open inspection UI or change active inspection.",
                "assetInspectionSummary",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","assetId":"47507"}""",
                availability),
            Create(
                "asset.risk.current.read",
                "Read current risk result",
                "Use this to read one asset's active Risk build-up. Requires assetId. Equivalent to datasetType=risk, table=assetBuildUp, limit=1. LOF/COF values are inferredFromRisk from the active Risk definition. Read-only: does not run Risk, switch active Risk, or write results.",
                "assetRiskResult",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","assetId":"47507","viewMode":"raw"}""",
                availability),
            Create(
                "asset.inspection.catalog.read",
                "Read inspection catalog",
                "Use this to discover available inspection datasets and active inspection status for the requested asset type. Returns dataset ids, tables, relationships, readiness, and provenance. Read-only: does not open inspection UI or change active inspection.",
                "assetInspectionCatalog",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains"}""",
                availability),
            Create(
                "asset.inspection.current.read",
                "Read current inspection",
                "Use this to read the active inspection row for one asset. Requires assetId. Returns one inspection row with UI-visible fields unless viewMode or additionalFields are supplied. Read-only: does not open inspection UI or change active inspection.",
                "assetInspectionCurrent",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","assetId":"47507"}""",
                availability),
            Create(
                "asset.inspection.rows.read",
                "Read inspection rows",
                "Use this to read optionally limited inspection rows. datasetId is optional when active/current inspection behavior is available. table is fixed to inspection by this semantic capability. Read-only: does not open inspection UI, import media, or edit inspection data.",
                "assetInspectionRows",
                semanticExamples.InspectionRows,
                availability),
            Create(
                "asset.inspection.draftRehab.read",
                "Read inspection DraftRehab rows",
                "Use this to read optionally limited persisted inspection DraftRehab JSON rows. datasetId is optional when active/current inspection behavior is available. table is fixed to draftRehab by this semantic capability. assetId and inspectionId are optional filters. Read-only: does not run inspection scoring, open inspection UI, calculate rehab, or write results.",
                "assetInspectionDraftRehab",
                semanticExamples.InspectionDraftRehab,
                availability),
            Create(
                "asset.inspection.defectScore.read",
                "Read defect score rows",
                "Use this to read persisted pipe inspection defect score rows from secondary inspection data. Optional defectScore filters Score to a 1-5 score bucket. assetId is optional. Returns optionally limited rows from table=defect. Read-only: does not run inspection scoring, open inspection UI, or write results.",
                "assetDefectScore",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","defectScore":5,"limit":100}""",
                availability),
            Create(
                "asset.inspection.pipeInspectionScore.read",
                "Read pipe inspection score rows",
                "Use this to read persisted pipe inspection score rows from secondary inspection data. Optional pipeInspectionScore filters PeakScore to a 1-5 score bucket. assetId is optional. Returns optionally limited rows from table=inspection. Read-only: does not run inspection scoring, open inspection UI, or write results.",
                "assetPipeInspectionScore",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","pipeInspectionScore":5,"limit":100}""",
                availability),
            Create(
                "asset.lof.catalog.read",
                "Read LOF catalog",
                "Use this to discover available Likelihood of Failure datasets. Returns LOF dataset ids and supported tables. LOF has no active dataset concept, so subsequent LOF row reads require datasetId. Read-only: does not run LOF or switch analysis state.",
                "assetLofCatalog",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains"}""",
                availability),
            Create(
                "asset.lof.definition.read",
                "Read LOF definition",
                "Use this to read the definition for a known Likelihood of Failure dataset. Requires datasetId because LOF has no active dataset concept. Returns the persisted LOF definition row. Read-only: does not calculate LOF, switch active analysis, or write results.",
                "assetLofDefinition",
                semanticExamples.LofDefinition,
                availability),
            Create(
                "asset.lof.classes.read",
                "Read LOF classes",
                "Use this to read class breaks/classes for a known Likelihood of Failure dataset. Requires datasetId because LOF has no active dataset concept. Returns persisted LOF class rows. Read-only: does not calculate LOF, edit classes, or write results.",
                "assetLofClasses",
                semanticExamples.LofClasses,
                availability),
            Create(
                "asset.lof.result.read",
                "Read LOF result",
                "Use this to read persisted Likelihood of Failure result rows for a known LOF dataset. Requires datasetId; assetId is optional to filter to one asset. Returns notReady if persisted result rows are unavailable. Read-only: does not calculate LOF, switch active analysis, or write results.",
                "assetLofResult",
                semanticExamples.LofResult,
                availability),
            Create(
                "asset.cof.catalog.read",
                "Read COF catalog",
                "Use this to discover available Consequence of Failure datasets. Returns COF dataset ids and supported tables. COF has no active dataset concept, so subsequent COF row reads require datasetId. Read-only: does not run COF or switch analysis state.",
                "assetCofCatalog",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains"}""",
                availability),
            Create(
                "asset.cof.definition.read",
                "Read COF definition",
                "Use this to read the definition for a known Consequence of Failure dataset. Requires datasetId because COF has no active dataset concept. Returns the persisted COF definition row. Read-only: does not calculate COF, switch active analysis, or write results.",
                "assetCofDefinition",
                semanticExamples.CofDefinition,
                availability),
            Create(
                "asset.cof.classes.read",
                "Read COF classes",
                "Use this to read class breaks/classes for a known Consequence of Failure dataset. Requires datasetId because COF has no active dataset concept. Returns persisted COF class rows. Read-only: does not calculate COF, edit classes, or write results.",
                "assetCofClasses",
                semanticExamples.CofClasses,
                availability),
            Create(
                "asset.cof.result.read",
                "Read COF result",
                "Use this to read persisted Consequence of Failure result rows for a known COF dataset. Requires datasetId; assetId is optional to filter to one asset. Returns notReady if persisted result rows are unavailable. Read-only: does not calculate COF, switch active analysis, or write results.",
                "assetCofResult",
                semanticExamples.CofResult,
                availability),
            Create(
                "asset.risk.catalog.read",
                "Read risk catalog",
                "Use this to discover available Risk datasets and the active Risk dataset for the requested asset type. Returns dataset ids, supported tables, active marker, relationships, readiness, and provenance. Read-only: does not open Risk UI, switch active Risk, or run Risk.",
                "assetRiskCatalog",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains"}""",
                availability),
            Create(
                "asset.risk.definition.read",
                "Read risk definition",
                "Use this to read a Risk definition. datasetId is optional; when omitted, the active Risk dataset is used and provenance reports active selection. Returns persisted RiskInfo definition data. Read-only: does not run Risk, switch active Risk, or infer new LOF/COF beyond persisted RiskInfo.",
                "assetRiskDefinition",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains"}""",
                availability),
            Create(
                "asset.risk.matrix.read",
                "Read risk matrix",
                "Use this to read the Risk matrix for a Risk dataset. datasetId is optional; when omitted, the active Risk dataset is used. Returns persisted RiskMatrix rows. Read-only: does not recalculate matrix values or switch active Risk.",
                "assetRiskMatrix",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains"}""",
                availability),
            Create(
                "asset.risk.components.read",
                "Read risk components",
                "Use this to read the LOF and COF component list used by a Risk dataset. datasetId is optional; when omitted, the active Risk dataset is used. LOF/COF are selected by inferredFromRisk from RiskInfo.LOFList and RiskInfo.COFList. Read-only: does not open LOF/COF, run Risk, or switch active analyses.",
                "assetRiskComponents",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains"}""",
                availability),
            Create(
                "asset.risk.result.read",
                "Read risk result",
                "Use this to read persisted Risk result rows. datasetId is optional; when omitted, the active Risk dataset is used. assetId is optional to filter to one asset. Returns notReady if persisted results are unavailable. Read-only: does not run Risk or write results.",
                "assetRiskResultRows",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","assetId":"47507"}""",
                availability),
            Create(
                "asset.risk.assetBuildUp.read",
                "Read risk asset build-up",
                "Use this to explain one asset's persisted Risk build-up from RiskResult LOF1..LOF40 and COF1..COF60 values. Requires assetId. datasetId is optional; when omitted, the active Risk dataset is used. LOF/COF labels are inferredFromRisk. Read-only: does not run Risk or switch active Risk.",
                "assetRiskAssetBuildUp",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","assetId":"47507","viewMode":"raw"}""",
                availability),
            Create(
                "asset.rehab.catalog.read",
                "Read R&R Diagram catalog",
                "Use this to discover available Rehab/R&R Diagram datasets and the active Rehab dataset for the requested asset type. Returns dataset ids, supported diagram/result/trace/path tables, relationships, readiness, and provenance. Read-only: does not open diagrams, switch active Rehab, or run R&R.",
                "assetRehabCatalog",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains"}""",
                availability),
            Create(
                "asset.rehab.diagram.read",
                "Read R&R Diagram",
                "Use this to read one persisted Rehab/R&R Diagram. datasetId is optional; when omitted, the active Rehab dataset is used. Returns definition, nodes, and connectors from persisted Rehab JSON. Read-only: does not open the diagram, switch active Rehab, run R&R, or save changes.",
                "assetRehabDiagram",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains"}""",
                availability),
            Create(
                "asset.rehab.result.read",
                "Read Rehab result",
                "Use this to read persisted Rehab/R&R result rows from RehabPlan data. datasetId is optional; when omitted, the active Rehab dataset is used. assetId is optional to filter to one asset. Returns notReady if persisted RehabPlan rows are unavailable. Read-only: does not run R&R, draft rehab, reports, or save results.",
                "assetRehabResult",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","assetId":"47507"}""",
                availability),
            Create(
                "asset.rehab.trace.read",
                "Read Rehab trace",
                "Use this to read persisted RehabDecisionTrace JSON for a Rehab/R&R dataset. datasetId is optional; when omitted, the active Rehab dataset is used. assetId is optional to filter trace rows. Returns notReady if persisted trace JSON is unavailable. Read-only: does not run R&R or generate trace data.",
                "assetRehabTrace",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","assetId":"47507"}""",
                availability),
            Create(
                "asset.rehab.path.explain",
                "Explain Rehab path",
                "Use this to explain the persisted R&R decision path for a specific asset. Requires assetId. datasetId is optional; when omitted, the active Rehab dataset is used. Reads persisted RehabPlan.DecisionPath and persisted trace data when available. Returns notReady if the path is unavailable. Read-only: does not open the diagram, switch active Rehab, or run R&R.",
                "assetRehabPathExplain",
                """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","assetId":"47507"}""",
                availability)
        };
    }

    /// <summary>
    /// Maps registry readiness onto CapabilityAvailability. A ready registry gives Available. A
    /// not-ready registry gives Unavailable with the registry's own reason, or a generic message
    /// when that reason is null. A thrown exception gives Unavailable carrying the exception
    /// message.
    /// </summary>
    private CapabilityAvailability GetAvailability()
    {
        try
        {
            // The request passes null for every filter and false for the flag, so readiness is
            // judged on the unfiltered registry rather than on one asset domain or type.
            var registry = _service.GetSecondaryRegistry(new AssetSecondaryRegistryRequest(null, null, null, false, null, null));
            return registry.Ready
                ? CapabilityAvailability.Available()
                : CapabilityAvailability.Unavailable(registry.Reason ?? "Asset secondary data registry is not ready.");
        }
        catch (Exception ex)
        {
            // Catches every exception type, so a broken service only marks the capabilities
            // unavailable and never makes GetCapabilities throw.
            return CapabilityAvailability.Unavailable($"Asset secondary data readiness check failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Picks a dataset/table pair for the generic examples. It returns Default when the registry is
    /// not ready, holds no usable pair, or throws.
    /// </summary>
    private SecondaryGenericExamples BuildGenericExamples()
    {
        try
        {
            // Same unfiltered request as GetAvailability, issued again, so readiness can change
            // between the two calls. The Ready check below guards this second read on its own.
            var registry = _service.GetSecondaryRegistry(new AssetSecondaryRegistryRequest(null, null, null, false, null, null));
            if (!registry.Ready)
            {
                return SecondaryGenericExamples.Default;
            }

            // Walks datasets in registry order and keeps the first query-ready dataset that has at
            // least one query-ready table, using that table. Example: if dataset A is query-ready
            // but all its tables are not, A is skipped and dataset B with query-ready table "t2"
            // is chosen.
            var datasetWithTable = registry.Datasets
                .Where(item => item.QueryReady)
                .Select(item => new { Dataset = item, Table = item.Tables.FirstOrDefault(table => table.QueryReady) })
                .FirstOrDefault(item => item.Table != null);
            // Covers both an empty dataset list and the case where no query-ready dataset has a
            // query-ready table.
            if (datasetWithTable == null)
            {
                return SecondaryGenericExamples.Default;
            }

            // Table is non-null here because the FirstOrDefault predicate above filtered out null
            // tables, which is what the null-forgiving operator relies on. Blank DatasetType or
            // DatasetId values are handled inside SecondaryGenericExamples.Create, which drops
            // those keys from the JSON.
            return SecondaryGenericExamples.Create(
                datasetWithTable.Dataset.AssetDomain,
                datasetWithTable.Dataset.DatasetType,
                datasetWithTable.Dataset.DatasetId,
                datasetWithTable.Table!.Name);
        }
        catch
        {
            // Bare catch: any failure while reading the registry yields the default examples
            // instead of propagating.
            return SecondaryGenericExamples.Default;
        }
    }

    /// <summary>
    /// Looks up a real dataset id for inspection, LOF and COF separately. Each one falls back to
    /// its own default constant, so a registry with an LOF dataset but no COF dataset mixes a real
    /// LOF id with the default COF id.
    /// </summary>
    private SecondarySemanticExamples BuildSemanticExamples()
    {
        try
        {
            // A third unfiltered registry read; its readiness is checked again below.
            var registry = _service.GetSecondaryRegistry(new AssetSecondaryRegistryRequest(null, null, null, false, null, null));
            if (!registry.Ready)
            {
                // Not ready means none of the three lookups are tried, and all examples use the
                // default ids.
                return SecondarySemanticExamples.Default;
            }

            // Inspection is matched on its "inspection" table, and LOF and COF on their
            // "definition" table, so a dataset lacking that query-ready table is not used as an
            // example.
            return SecondarySemanticExamples.Create(
                FindDatasetId(registry, "inspection", "inspection") ?? SecondarySemanticExamples.DefaultInspectionDatasetId,
                FindDatasetId(registry, "lof", "definition") ?? SecondarySemanticExamples.DefaultLofDatasetId,
                FindDatasetId(registry, "cof", "definition") ?? SecondarySemanticExamples.DefaultCofDatasetId);
        }
        catch
        {
            // Any exception from the registry or the lookups gives the all-default semantic
            // examples.
            return SecondarySemanticExamples.Default;
        }
    }

    /// <summary>
    /// Returns the id of the first dataset, in registry order, that meets three conditions: it is
    /// query-ready, it has a non-blank id, and its type equals datasetType. It must also own a
    /// query-ready table named requiredTable. Type and table names compare case-insensitively, so
    /// "LOF" matches "lof". Returns null when none match, and callers substitute a default id.
    /// </summary>
    private static string? FindDatasetId(AssetSecondaryRegistryResult registry, string datasetType, string requiredTable)
    {
        return registry.Datasets
            .Where(dataset => dataset.QueryReady
                && !string.IsNullOrWhiteSpace(dataset.DatasetId)
                && string.Equals(dataset.DatasetType, datasetType, StringComparison.OrdinalIgnoreCase))
            .Where(dataset => dataset.Tables.Any(table => table.QueryReady
                && string.Equals(table.Name, requiredTable, StringComparison.OrdinalIgnoreCase)))
            .Select(dataset => dataset.DatasetId)
            .FirstOrDefault();
    }

    /// <summary>
    /// Builds one read-lane descriptor. The argument schema is looked up from
    /// SecondaryReadArguments by capabilityId and may be null, which changes SchemaVersion. Every
    /// capability gets the "asset" license, both host modes, VerifiedRead risk, and one example
    /// labelled with the display name. Domain tags are added after construction.
    /// </summary>
    private static CapabilityInfo Create(
        string capabilityId,
        string displayName,
        string description,
        string objectType,
        string exampleArgumentsJson,
        CapabilityAvailability availability)
    {
        // A null schema means SecondaryReadArguments has no schema for this id. The capability is
        // still published, with ArgumentSchema null and the alternate schema version string.
        var schema = SecondaryReadArguments.GetSchema(capabilityId);
        // Licenses, HostMode and Examples use collection-initializer syntax, which calls Add on
        // the collections the CapabilityInfo instance already holds rather than assigning new
        // ones.
        var capability = new CapabilityInfo
        {
            SchemaVersion = schema != null ? "2026-10-13" : "2026-05-14",
            CapabilityId = capabilityId,
            DisplayName = displayName,
            Description = description,
            Lane = CapabilityLane.Read,
            ObjectType = objectType,
            ArgumentSchema = schema,
            Licenses = { "asset" },
            HostMode = { "arcgis", "standalone" },
            Risk = CapabilityRisk.VerifiedRead,
            Availability = availability,
            Examples = { new CapabilityExample { Label = displayName, ArgumentsJson = exampleArgumentsJson } }
        };

        // The update-context capability is the one exception to the defaults: it drops the
        // standalone host mode, leaving only "arcgis", and gains a "water" domain.
        if (capabilityId == "asset.risk.updateContext.read")
        {
            capability.HostMode.Remove("standalone");
            // Added before the DomainsFor loop, so "water" comes first in this capability's domain
            // list, ahead of "asset", "sewer" and "risk".
            capability.Domain.Add("water");
        }

        // DomainsFor dedupes only its own list; values already in capability.Domain, such as the
        // "water" added above, are not compared against it here.
        foreach (var domain in DomainsFor(capabilityId))
        {
            capability.Domain.Add(domain);
        }

        return capability;
    }

    /// <summary>
    /// Every capability gets "asset" and "sewer". A tag is added for each dotted segment the id
    /// contains. Ids starting with "asset.secondary" also get the full set including "water" and
    /// "secondaryFeature". Example: "asset.risk.assetBuildUp.read" yields asset, sewer, risk.
    /// "asset.secondaryRows.read" matches no dotted marker and yields asset, sewer, water,
    /// inspection, lof, cof, risk, rehab, secondaryFeature.
    /// </summary>
    private static IReadOnlyList<string> DomainsFor(string capabilityId)
    {
        var domains = new List<string> { "asset", "sewer" };
        // Markers include both surrounding dots, so only a whole dotted segment matches.
        // "asset.inspection.rows.read" matches ".inspection.", while
        // "asset.secondaryRegistry.read" matches none of these markers.
        AddDomainIfMatches(capabilityId, domains, ".inspection.", "inspection");
        AddDomainIfMatches(capabilityId, domains, ".lof.", "lof");
        AddDomainIfMatches(capabilityId, domains, ".cof.", "cof");
        AddDomainIfMatches(capabilityId, domains, ".risk.", "risk");
        AddDomainIfMatches(capabilityId, domains, ".rehab.", "rehab");
        // Prefix test, so it covers secondaryRegistry, secondaryMetadata, secondaryRows and
        // secondaryAggregate, but no id that has another segment before "secondary".
        if (capabilityId.StartsWith("asset.secondary", StringComparison.OrdinalIgnoreCase))
        {
            domains.AddRange(new[] { "water", "inspection", "lof", "cof", "risk", "rehab", "secondaryFeature" });
        }

        // Distinct keeps the first occurrence and ignores case, so a tag added both by a marker
        // and by the secondary set appears once, in its first position.
        return domains.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// Appends the domain when the id contains the marker anywhere, ignoring case. It does not
    /// check whether the domain is already in the list; DomainsFor's final Distinct removes
    /// repeats.
    /// </summary>
    private static void AddDomainIfMatches(string capabilityId, List<string> domains, string marker, string domain)
    {
        if (capabilityId.Contains(marker, StringComparison.OrdinalIgnoreCase))
        {
            domains.Add(domain);
        }
    }

    /// <summary>
    /// Holds the four generic example JSON strings, in the order registry, metadata, rows,
    /// aggregate, matching how GetCapabilities reads them by name.
    /// </summary>
    private sealed record SecondaryGenericExamples(
        string Registry,
        string Metadata,
        string Rows,
        string Aggregate)
    {
        /// <summary>
        /// Fallback built through the same Create path with fixed values, so the default examples
        /// have the same shape as generated ones.
        /// </summary>
        public static SecondaryGenericExamples Default { get; } = Create("water", "surge", "Base", "devices");

        /// <summary>
        /// Shapes each example from the chosen dataset. The registry example drops datasetType when
        /// it is blank. The metadata, rows and aggregate examples drop datasetId when it is blank
        /// but always keep datasetType and table. Example with Default's values: rows serializes to
        /// {"assetDomain":"water","datasetType":"surge","datasetId":"Base","table":"devices","viewMode":"raw"}.
        /// </summary>
        public static SecondaryGenericExamples Create(string assetDomain, string datasetType, string datasetId, string table)
        {
            var registry = string.IsNullOrWhiteSpace(datasetType)
                ? Example(new { assetDomain })
                : Example(new { assetDomain, datasetType });
            var metadata = string.IsNullOrWhiteSpace(datasetId)
                ? Example(new { assetDomain, datasetType, table })
                : Example(new { assetDomain, datasetType, datasetId, table });
            var rows = string.IsNullOrWhiteSpace(datasetId)
                ? Example(new { assetDomain, datasetType, table, viewMode = "raw" })
                : Example(new { assetDomain, datasetType, datasetId, table, viewMode = "raw" });
            // The aggregate example always requests one count metric over "*", serialized as
            // "metrics":[{"op":"count","field":"*"}].
            var aggregate = string.IsNullOrWhiteSpace(datasetId)
                ? Example(new { assetDomain, datasetType, table, metrics = new[] { new { op = "count", field = "*" } } })
                : Example(new { assetDomain, datasetType, datasetId, table, metrics = new[] { new { op = "count", field = "*" } } });
            return new SecondaryGenericExamples(registry, metadata, rows, aggregate);
        }

        /// <summary>
        /// Serializes with default JsonSerializer options, so anonymous-type property names keep
        /// their declared casing, and any null value is written as JSON null rather than omitted.
        /// </summary>
        private static string Example(object value)
        {
            return JsonSerializer.Serialize(value);
        }
    }

    /// <summary>
    /// Holds eight semantic example strings. Their order must match the positional arguments in
    /// Create, because both are positional and all eight are strings, so a swap would not be caught
    /// by the type system.
    /// </summary>
    private sealed record SecondarySemanticExamples(
        string InspectionRows,
        string InspectionDraftRehab,
        string LofDefinition,
        string LofClasses,
        string LofResult,
        string CofDefinition,
        string CofClasses,
        string CofResult)
    {
        /// <summary>
        /// Fallback ids used both by Default and, one at a time, by BuildSemanticExamples when the
        /// registry has no matching dataset.
        /// </summary>
        public const string DefaultInspectionDatasetId = "Inspection1";
        public const string DefaultLofDatasetId = "LOF Base";
        public const string DefaultCofDatasetId = "COF Base";

        /// <summary>
        /// Built from the three default ids, giving every semantic example a non-empty datasetId
        /// even when the registry is unusable.
        /// </summary>
        public static SecondarySemanticExamples Default { get; } = Create(
            DefaultInspectionDatasetId,
            DefaultLofDatasetId,
            DefaultCofDatasetId);

        /// <summary>
        /// All eight examples share the same fixed sewer domain and asset type and differ only in
        /// datasetId, assetId and limit. Inspection rows and DraftRehab add limit 100, and
        /// DraftRehab plus the LOF and COF result examples add an assetId. Definition and classes
        /// examples for the same type serialize identically.
        /// </summary>
        public static SecondarySemanticExamples Create(string inspectionDatasetId, string lofDatasetId, string cofDatasetId)
        {
            return new SecondarySemanticExamples(
                Example(new { assetDomain = "sewer", assetType = "Sewer Gravity Mains", datasetId = inspectionDatasetId, limit = 100 }),
                Example(new { assetDomain = "sewer", assetType = "Sewer Gravity Mains", datasetId = inspectionDatasetId, assetId = "47507", limit = 100 }),
                Example(new { assetDomain = "sewer", assetType = "Sewer Gravity Mains", datasetId = lofDatasetId }),
                Example(new { assetDomain = "sewer", assetType = "Sewer Gravity Mains", datasetId = lofDatasetId }),
                Example(new { assetDomain = "sewer", assetType = "Sewer Gravity Mains", datasetId = lofDatasetId, assetId = "47507" }),
                Example(new { assetDomain = "sewer", assetType = "Sewer Gravity Mains", datasetId = cofDatasetId }),
                Example(new { assetDomain = "sewer", assetType = "Sewer Gravity Mains", datasetId = cofDatasetId }),
                Example(new { assetDomain = "sewer", assetType = "Sewer Gravity Mains", datasetId = cofDatasetId, assetId = "47507" }));
        }

        /// <summary>
        /// Same serialization as the generic record's helper: default options, declared property
        /// names kept, nulls written out.
        /// </summary>
        private static string Example(object value)
        {
            return JsonSerializer.Serialize(value);
        }
    }
}
