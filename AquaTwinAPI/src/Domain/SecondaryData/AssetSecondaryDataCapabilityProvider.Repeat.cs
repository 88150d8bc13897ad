/*
 * Publishes a fixed list of read-only capability descriptors for asset secondary data: generic
 * registry, metadata, row and aggregate reads, plus inspection, LOF, COF, risk and rehab views.
 * GetCapabilities runs three helpers, and each one asks the service for its secondary registry
 * separately. The first turns registry readiness into one availability value shared by every
 * descriptor. The other two build generic and semantic example arguments from datasets that the
 * registry reports as query-ready. Create then assembles each descriptor, stamping the shared
 * schema version, license, host modes and risk level, and deriving domain tags from the capability
 * id. If the registry is not ready or a registry call throws, the helpers return default examples
 * or an unavailable state instead of letting the exception escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// Holds no state besides the service, so every GetCapabilities call rebuilds all descriptors and
/// re-reads the registry, and its results follow the service's state at the time of the call.
/// </summary>
public sealed class AssetSecondaryDataCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// Copied by Create into the SchemaVersion of every descriptor, so changing it changes the
    /// version reported by all capabilities at once.
    /// </summary>
    private const string SchemaVersion = "2026-05-14";
    /// <summary>
    /// DomainTag and SewerDomain seed every list built by DomainsFor, so each capability carries
    /// both tags whatever its id contains.
    /// </summary>
    private const string DomainTag = "asset";
    /// <summary>
    /// Even the semantic inspection, LOF, COF, risk and rehab capabilities get only this domain
    /// tag. Only ids starting with asset.secondary also receive the water tag.
    /// </summary>
    private const string SewerDomain = "sewer";
    /// <summary>
    /// This is the single entry Create adds to each descriptor's Licenses collection.
    /// </summary>
    private const string AssetLicenseModule = "asset";

    /// <summary>
    /// This is the only source of registry data. It is assigned once in a constructor and is never
    /// null after construction.
    /// </summary>
    private readonly IAssetSecondaryDataService _service;

    /// <summary>
    /// Convenience constructor that creates a concrete AssetSecondaryDataService itself. The
    /// overload below takes any other implementation, such as a test double.
    /// </summary>
    public AssetSecondaryDataCapabilityProvider()
        : this(new AssetSecondaryDataService())
    {
    }

    public AssetSecondaryDataCapabilityProvider(IAssetSecondaryDataService service)
    {
        // Rejecting null here matters because the helpers catch every exception. A null service
        // would otherwise surface only as an unavailable state or default examples, with no error.
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    /// Builds a new array on each call and caches nothing. Each call therefore costs three registry
    /// reads, one from each helper below.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // Computed once and passed to every Create call, so all capabilities report the same
        // availability: either all available or all unavailable with the same reason.
        var availability = GetAvailability();
        // Generic examples feed only the four asset.secondary* descriptors. Semantic examples feed
        // the inspection rows and draftRehab descriptors and the LOF/COF definition, classes and
        // result descriptors. All other examples are fixed JSON literals.
        var genericExamples = BuildGenericExamples();
        var semanticExamples = BuildSemanticExamples();

        // The array order is the order callers receive. The argument rules written in the
        // descriptions (required datasetType, table, datasetId or assetId) are not checked
        // anywhere in this class. They are plain text passed on with each descriptor.
        return new[]
        {
            Create(
                "asset.secondaryRegistry.read",
                "Read secondary data registry",
                "Use this first to discover available secondary datasets and valid tables for Inspection, LOF, COF, Risk, Rehab/R&R, sewer feature outputs/configs, and water feature outputs/configs. Returns dataset ids, active markers where supported, table names, relationships, readiness, and source provenance. Read-only: does not open UI, switch active analyses, run calculations, or write data.",
                "assetSecondaryRegistry",
                genericExamples.Registry,
                availability),
            Create(
                "asset.secondaryMetadata.read",
                "Read secondary data metadata",
                "Use this to inspect fields for one secondary dataset table before choosing projections, filters, or aggregates. Requires datasetType and table. Supported core tables: inspection inspection|condition|conditionMedia|inspectionMedia; lof/cof definition|classes|result; risk definition|matrix|components|result|assetBuildUp; rehab definition|nodes|connectors|result|trace|path. Water/sewer feature dataset tables are discoverable from registry. Read-only: does not calculate or mutate.",
                "assetSecondaryMetadata",
                genericExamples.Metadata,
                availability),
            Create(
                "asset.secondaryRows.read",
                "Read secondary data rows",
                "Use this to read optionally limited rows from a secondary dataset table. Requires datasetType and table; LOF/COF require datasetId because they have no active dataset; Risk/Rehab may omit datasetId to use the active dataset. Water/sewer feature datasets use datasetId when the UI feature has saved items and singleton ids when the UI feature is singleton. Use fields for exact projection, additionalFields for UI-visible plus extras, or viewMode=raw for all source fields. Read-only: no UI, no active switching, no calculation.",
                "assetSecondaryRows",
                genericExamples.Rows,
                availability),
            Create(
                "asset.secondaryAggregate.read",
                "Aggregate secondary data",
                "Use this to compute optionally limited count/distinct/sum/avg/min/max metrics over already available secondary rows. Requires datasetType, table, and metrics; groupBy is optional. Returns notReady instead of calculating missing core or feature results. Read-only: does not run or persist analyses.",
                "assetSecondaryAggregate",
                genericExamples.Aggregate,
                availability),

            Create(
                "asset.inspection.summary.read",
                "Read inspection summary",
                "Use this to read one asset's active inspection summary row. Requires assetId. Equivalent to datasetType=inspection, activeOnly=true, limit=1. Read-only: does not open inspection UI or change active inspection.",
                "assetInspectionSummary",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"assetId\":\"47507\"}",
                availability),
            Create(
                "asset.risk.current.read",
                "Read current risk result",
                "Use this to read one asset's active Risk build-up. Requires assetId. Equivalent to datasetType=risk, table=assetBuildUp, limit=1. LOF/COF values are inferredFromRisk from the active Risk definition. Read-only: does not run Risk, switch active Risk, or write results.",
                "assetRiskResult",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"assetId\":\"47507\",\"viewMode\":\"raw\"}",
                availability),
            Create(
                "asset.inspection.catalog.read",
                "Read inspection catalog",
                "Use this to discover available inspection datasets and active inspection status for the requested asset type. Returns dataset ids, tables, relationships, readiness, and provenance. Read-only: does not open inspection UI or change active inspection.",
                "assetInspectionCatalog",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\"}",
                availability),
            Create(
                "asset.inspection.current.read",
                "Read current inspection",
                "Use this to read the active inspection row for one asset. Requires assetId. Returns one inspection row with UI-visible fields unless viewMode or additionalFields are supplied. Read-only: does not open inspection UI or change active inspection.",
                "assetInspectionCurrent",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"assetId\":\"47507\"}",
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
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"defectScore\":5,\"limit\":100}",
                availability),
            Create(
                "asset.inspection.pipeInspectionScore.read",
                "Read pipe inspection score rows",
                "Use this to read persisted pipe inspection score rows from secondary inspection data. Optional pipeInspectionScore filters PeakScore to a 1-5 score bucket. assetId is optional. Returns optionally limited rows from table=inspection. Read-only: does not run inspection scoring, open inspection UI, or write results.",
                "assetPipeInspectionScore",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"pipeInspectionScore\":5,\"limit\":100}",
                availability),

            Create(
                "asset.lof.catalog.read",
                "Read LOF catalog",
                "Use this to discover available Likelihood of Failure datasets. Returns LOF dataset ids and supported tables. LOF has no active dataset concept, so subsequent LOF row reads require datasetId. Read-only: does not run LOF or switch analysis state.",
                "assetLofCatalog",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\"}",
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
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\"}",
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
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\"}",
                availability),
            Create(
                "asset.risk.definition.read",
                "Read risk definition",
                "Use this to read a Risk definition. datasetId is optional; when omitted, the active Risk dataset is used and provenance reports active selection. Returns persisted RiskInfo definition data. Read-only: does not run Risk, switch active Risk, or infer new LOF/COF beyond persisted RiskInfo.",
                "assetRiskDefinition",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\"}",
                availability),
            Create(
                "asset.risk.matrix.read",
                "Read risk matrix",
                "Use this to read the Risk matrix for a Risk dataset. datasetId is optional; when omitted, the active Risk dataset is used. Returns persisted RiskMatrix rows. Read-only: does not recalculate matrix values or switch active Risk.",
                "assetRiskMatrix",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\"}",
                availability),
            Create(
                "asset.risk.components.read",
                "Read risk components",
                "Use this to read the LOF and COF component list used by a Risk dataset. datasetId is optional; when omitted, the active Risk dataset is used. LOF/COF are selected by inferredFromRisk from RiskInfo.LOFList and RiskInfo.COFList. Read-only: does not open LOF/COF, run Risk, or switch active analyses.",
                "assetRiskComponents",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\"}",
                availability),
            Create(
                "asset.risk.result.read",
                "Read risk result",
                "Use this to read persisted Risk result rows. datasetId is optional; when omitted, the active Risk dataset is used. assetId is optional to filter to one asset. Returns notReady if persisted results are unavailable. Read-only: does not run Risk or write results.",
                "assetRiskResultRows",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"assetId\":\"47507\"}",
                availability),
            Create(
                "asset.risk.assetBuildUp.read",
                "Read risk asset build-up",
                "Use this to explain one asset's persisted Risk build-up from RiskResult LOF1..LOF40 and COF1..COF60 values. Requires assetId. datasetId is optional; when omitted, the active Risk dataset is used. LOF/COF labels are inferredFromRisk. Read-only: does not run Risk or switch active Risk.",
                "assetRiskAssetBuildUp",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"assetId\":\"47507\",\"viewMode\":\"raw\"}",
                availability),

            Create(
                "asset.rehab.catalog.read",
                "Read R&R Diagram catalog",
                "Use this to discover available Rehab/R&R Diagram datasets and the active Rehab dataset for the requested asset type. Returns dataset ids, supported diagram/result/trace/path tables, relationships, readiness, and provenance. Read-only: does not open diagrams, switch active Rehab, or run R&R.",
                "assetRehabCatalog",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\"}",
                availability),
            Create(
                "asset.rehab.diagram.read",
                "Read R&R Diagram",
                "Use this to read one persisted Rehab/R&R Diagram. datasetId is optional; when omitted, the active Rehab dataset is used. Returns definition, nodes, and connectors from persisted Rehab JSON. Read-only: does not open the diagram, switch active Rehab, run R&R, or save changes.",
                "assetRehabDiagram",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\"}",
                availability),
            Create(
                "asset.rehab.result.read",
                "Read Rehab result",
                "Use this to read persisted Rehab/R&R result rows from RehabPlan data. datasetId is optional; when omitted, the active Rehab dataset is used. assetId is optional to filter to one asset. Returns notReady if persisted RehabPlan rows are unavailable. Read-only: does not run R&R, draft rehab, reports, or save results.",
                "assetRehabResult",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"assetId\":\"47507\"}",
                availability),
            Create(
                "asset.rehab.trace.read",
                "Read Rehab trace",
                "Use this to read persisted RehabDecisionTrace JSON for a Rehab/R&R dataset. datasetId is optional; when omitted, the active Rehab dataset is used. assetId is optional to filter trace rows. Returns notReady if persisted trace JSON is unavailable. Read-only: does not run R&R or generate trace data.",
                "assetRehabTrace",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"assetId\":\"47507\"}",
                availability),
            Create(
                "asset.rehab.path.explain",
                "Explain Rehab path",
                "Use this to explain the persisted R&R decision path for a specific asset. Requires assetId. datasetId is optional; when omitted, the active Rehab dataset is used. Reads persisted RehabPlan.DecisionPath and persisted trace data when available. Returns notReady if the path is unavailable. Read-only: does not open the diagram, switch active Rehab, or run R&R.",
                "assetRehabPathExplain",
                "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"assetId\":\"47507\"}",
                availability)
        };
    }

    /// <summary>
    /// Maps registry readiness to availability. A ready registry gives Available. A not-ready one
    /// gives Unavailable with the registry's Reason, or a fixed message when Reason is null.
    /// </summary>
    private CapabilityAvailability GetAvailability()
    {
        try
        {
            // The request is default-constructed, with no properties set here, so readiness comes
            // from whatever the service does with an empty request.
            var registry = _service.GetSecondaryRegistry(
                new AssetSecondaryRegistryRequest());

            // Example: Ready=false with Reason "locked" gives Unavailable("locked"). Ready=false
            // with Reason=null gives Unavailable with the "not ready" text. Ready=true ignores
            // Reason entirely.
            return registry.Ready
                ? CapabilityAvailability.Available()
                : CapabilityAvailability.Unavailable(registry.Reason ?? "Asset secondary data registry is not ready.");
        }
        catch (Exception ex)
        {
            // Any exception from the service becomes an unavailable state carrying its message.
            // The descriptors are still listed, only marked unavailable, rather than
            // GetCapabilities failing.
            return CapabilityAvailability.Unavailable(
                $"Asset secondary data readiness check failed: {ex.Message}");
        }
    }
    /// <summary>
    /// Tries to fill the four generic examples with a real domain, dataset type, dataset id and
    /// table from the registry, so callers see arguments that can actually be queried.
    /// </summary>
    private SecondaryGenericExamples BuildGenericExamples()
    {
        try
        {
            // This is a separate registry read from the one in GetAvailability. If service state
            // changes between the two calls, availability and examples can reflect different
            // snapshots.
            var registry = _service.GetSecondaryRegistry(
                new AssetSecondaryRegistryRequest());

            // A not-ready registry skips the search and returns the built-in defaults.
            if (!registry.Ready)
            {
                return SecondaryGenericExamples.Default;
            }

            // Datasets are scanned in registry order, keeping only query-ready ones. Each is
            // paired with its first query-ready table, and the first pair that has a table wins.
            // Example: dataset A not ready, and dataset B ready with tables [t1 not ready, t2
            // ready], gives B with t2.
            var preferredDataset = registry.Datasets
                .Where(item => item.QueryReady)
                .Select(item => new
                {
                    Dataset = item,
                    Table = item.Tables.FirstOrDefault(table => table.QueryReady)
                })
                .FirstOrDefault(item => item.Table != null);

            // Reached when no query-ready dataset has any query-ready table, including when the
            // registry lists no datasets.
            if (preferredDataset == null)
            {
                return SecondaryGenericExamples.Default;
            }

            // The null-forgiving operator only silences the compiler. The FirstOrDefault predicate
            // above has already excluded pairs with a null table.
            return SecondaryGenericExamples.Create(
                preferredDataset.Dataset.AssetDomain,
                preferredDataset.Dataset.DatasetType,
                preferredDataset.Dataset.DatasetId,
                preferredDataset.Table!.Name);
        }
        catch
        {
            // The bare catch turns any failure, including one thrown while enumerating datasets or
            // tables, into the default examples.
            return SecondaryGenericExamples.Default;
        }
    }

    /// <summary>
    /// Looks up real inspection, LOF and COF dataset ids so that the semantic examples name
    /// datasets that exist. Each lookup falls back independently.
    /// </summary>
    private SecondarySemanticExamples BuildSemanticExamples()
    {
        try
        {
            var registry = _service.GetSecondaryRegistry(
                new AssetSecondaryRegistryRequest());

            if (!registry.Ready)
            {
                return SecondarySemanticExamples.Default;
            }

            // The fallback literals equal the DefaultInspectionDatasetId, DefaultLofDatasetId and
            // DefaultCofDatasetId constants. Example: a registry with a usable LOF dataset but no
            // COF dataset gives the real LOF id alongside the default COF id.
            return SecondarySemanticExamples.Create(
                FindDatasetId(registry, "inspection", "inspection") ?? "Inspection1",
                FindDatasetId(registry, "lof", "definition") ?? "LOF Base",
                FindDatasetId(registry, "cof", "definition") ?? "COF Base");
        }
        catch
        {
            // Any exception during the lookups replaces all three ids with defaults, not just the
            // one that failed.
            return SecondarySemanticExamples.Default;
        }
    }

    /// <summary>
    /// Returns the id of the first dataset, in registry order, whose type matches and which has a
    /// query-ready table named requiredTable. Returns null when none qualifies, which lets the
    /// caller's ?? fallback apply.
    /// </summary>
    private static string? FindDatasetId(
        AssetSecondaryRegistryResult registry,
        string datasetType,
        string requiredTable)
    {
        // Type and table names are compared ordinal and case-insensitive, so "LOF" matches "lof"
        // and "Definition" matches "definition". Datasets with blank ids are skipped so they never
        // appear in an example.
        return registry.Datasets
            .Where(dataset => dataset.QueryReady
                && !string.IsNullOrWhiteSpace(dataset.DatasetId)
                && string.Equals(dataset.DatasetType, datasetType, StringComparison.OrdinalIgnoreCase)
                && dataset.Tables.Any(table =>
                    table.QueryReady
                    && string.Equals(table.Name, requiredTable, StringComparison.OrdinalIgnoreCase)))
            .Select(dataset => dataset.DatasetId)
            .FirstOrDefault();
    }

    /// <summary>
    /// Builds one read-lane descriptor with the shared schema version, the asset license, two host
    /// modes, VerifiedRead risk, the given availability, and domain tags derived from the id.
    /// </summary>
    private static CapabilityInfo Create(
        string capabilityId,
        string displayName,
        string description,
        string objectType,
        string exampleArgumentsJson,
        CapabilityAvailability availability)
    {
        // Licenses, HostMode and Examples use collection-initializer syntax. This calls Add on the
        // collections the new object already exposes rather than assigning new collections.
        var capability = new CapabilityInfo
        {
            SchemaVersion = SchemaVersion,
            CapabilityId = capabilityId,
            DisplayName = displayName,
            Description = description,
            Lane = CapabilityLane.Read,
            ObjectType = objectType,
            Licenses = { AssetLicenseModule },
            HostMode = { "arcgis", "standalone" },
            Risk = CapabilityRisk.VerifiedRead,
            Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    // Each descriptor gets exactly one example, labelled with its display name, so
                    // the label and the example move together when a display name changes.
                    Label = displayName,
                    ArgumentsJson = exampleArgumentsJson
                }
            }
        };

        // Domain tags are added after construction, in the order DomainsFor returns them.
        foreach (var domain in DomainsFor(capabilityId))
        {
            capability.Domain.Add(domain);
        }

        return capability;
    }

    /// <summary>
    /// Derives domain tags from the capability id text. Example: "asset.lof.result.read" gives
    /// [asset, sewer, lof]. "asset.secondaryRows.read" gives [asset, sewer, water, inspection, lof,
    /// cof, risk, rehab, secondaryFeature].
    /// </summary>
    private static IReadOnlyList<string> DomainsFor(string capabilityId)
    {
        // The base tags come first, so they stay at the front after Distinct.
        var domains = new List<string> { DomainTag, SewerDomain };

        // Markers include both surrounding dots, so only a whole id segment matches.
        // "asset.inspection.draftRehab.read" gets inspection but not rehab, and
        // "asset.risk.current.read" gets risk but not inspection.
        AddDomainIfMatches(capabilityId, domains, ".inspection.", "inspection");
        AddDomainIfMatches(capabilityId, domains, ".lof.", "lof");
        AddDomainIfMatches(capabilityId, domains, ".cof.", "cof");
        AddDomainIfMatches(capabilityId, domains, ".risk.", "risk");
        AddDomainIfMatches(capabilityId, domains, ".rehab.", "rehab");

        // The generic asset.secondary* capabilities span every dataset family, so they receive all
        // family tags, plus water and secondaryFeature, regardless of the markers above.
        if (capabilityId.StartsWith("asset.secondary", StringComparison.OrdinalIgnoreCase))
        {
            domains.AddRange(new[] { "water", "inspection", "lof", "cof", "risk", "rehab", "secondaryFeature" });
        }

        // Distinct keeps the first occurrence of each tag, compared case-insensitively. Tags added
        // twice by the marker checks and the asset.secondary branch therefore appear once, in
        // their original position.
        return domains
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Appends the domain when the marker occurs anywhere in the id. Each call adds at most one
    /// tag, and duplicates are left for DomainsFor to remove.
    /// </summary>
    private static void AddDomainIfMatches(
        string capabilityId,
        List<string> domains,
        string marker,
        string domain)
    {
        // Uses the string.Contains overload that takes a StringComparison, so ids differing from
        // the markers only in letter case still match.
        if (capabilityId.Contains(marker, StringComparison.OrdinalIgnoreCase))
        {
            domains.Add(domain);
        }
    }

    /// <summary>
    /// Carries the serialized example arguments for the four generic capabilities, matched to them
    /// through BuildGenericExamples.
    /// </summary>
    private sealed record SecondaryGenericExamples(
        string Registry,
        string Metadata,
        string Rows,
        string Aggregate)
    {
        /// <summary>
        /// Builds all four examples from one dataset and table so they describe the same data. The
        /// dataset id is omitted from the metadata, rows and aggregate arguments when it is blank.
        /// </summary>
        public static SecondaryGenericExamples Create(
            string assetDomain,
            string datasetType,
            string datasetId,
            string table)
        {
            // The registry example never includes a dataset id or table. It carries only the
            // domain, plus the dataset type when that is not blank.
            var registry = string.IsNullOrWhiteSpace(datasetType)
                ? Example(new { assetDomain })
                : Example(new
                {
                    assetDomain,
                    datasetType
                });

            // The two branches are different anonymous types. Casting one branch to object gives
            // the conditional a common type. A blank datasetId is left out of the JSON entirely
            // rather than serialized as an empty value.
            var metadataArguments = string.IsNullOrWhiteSpace(datasetId)
                ? (object)new { assetDomain, datasetType, table }
                : new
                {
                    assetDomain,
                    datasetType,
                    datasetId,
                    table
                };

            // Rows examples always request viewMode "raw", which the rows description ties to
            // returning all source fields.
            var rowsArguments = string.IsNullOrWhiteSpace(datasetId)
                ? (object)new { assetDomain, datasetType, table, viewMode = "raw" }
                : new
                {
                    assetDomain,
                    datasetType,
                    datasetId,
                    table,
                    viewMode = "raw"
                };

            // The aggregate example always asks for one count metric over field "*". The metrics
            // array serializes as a JSON array of objects with name and field properties.
            var aggregateArguments = string.IsNullOrWhiteSpace(datasetId)
                ? (object)new
                {
                    assetDomain,
                    datasetType,
                    table,
                    metrics = new[]
                    {
                        new { name = "count", field = "*" }
                    }
                }
                : new
                {
                    assetDomain,
                    datasetType,
                    datasetId,
                    table,
                    metrics = new[]
                    {
                        new { name = "count", field = "*" }
                    }
                };

            // The arguments are positional and all strings, so they must follow the parameter
            // order Registry, Metadata, Rows, Aggregate. Swapping two would silently mislabel
            // examples.
            return new SecondaryGenericExamples(
                registry,
                Example(metadataArguments),
                Example(rowsArguments),
                Example(aggregateArguments));
        }

        /// <summary>
        /// Built through Create, so the defaults have exactly the shapes of registry-derived
        /// examples. Example: rows becomes
        /// {"assetDomain":"water","datasetType":"surge","datasetId":"Base","table":"devices","viewMode":"raw"}.
        /// </summary>
        public static SecondaryGenericExamples Default { get; } = Create(
            "water",
            "surge",
            "Base",
            "devices");

        private static string Example(object value)
        {
            // With default JsonSerializer options the output is compact. Property names are kept
            // exactly as declared in the anonymous types, in declaration order, which matches the
            // style of the hand-written literals.
            return JsonSerializer.Serialize(value);
        }
    }

    /// <summary>
    /// Carries eight serialized examples, one per semantic capability that takes a real dataset id
    /// from the registry.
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
        /// These three values back Default. BuildSemanticExamples repeats them as literals in its
        /// ?? fallbacks, so the two should stay equal.
        /// </summary>
        public const string DefaultInspectionDatasetId = "Inspection1";
        public const string DefaultLofDatasetId = "LOF Base";
        public const string DefaultCofDatasetId = "COF Base";

        /// <summary>
        /// Every example uses the same sewer domain, asset type and asset id as the fixed literals
        /// in GetCapabilities. Only the three dataset ids vary.
        /// </summary>
        public static SecondarySemanticExamples Create(
            string inspectionDatasetId,
            string lofDatasetId,
            string cofDatasetId)
        {
            // The arguments are positional in record-parameter order. Inspection rows carry limit
            // 100, and draftRehab adds assetId. The LOF and COF definition and classes arguments
            // are identical, and their result arguments add assetId.
            return new SecondarySemanticExamples(
                Example(new
                {
                    assetDomain = "sewer",
                    assetType = "Sewer Gravity Mains",
                    datasetId = inspectionDatasetId,
                    limit = 100
                }),
                Example(new
                {
                    assetDomain = "sewer",
                    assetType = "Sewer Gravity Mains",
                    datasetId = inspectionDatasetId,
                    assetId = "47507",
                    limit = 100
                }),
                Example(new
                {
                    assetDomain = "sewer",
                    assetType = "Sewer Gravity Mains",
                    datasetId = lofDatasetId
                }),
                Example(new
                {
                    assetDomain = "sewer",
                    assetType = "Sewer Gravity Mains",
                    datasetId = lofDatasetId
                }),
                Example(new
                {
                    assetDomain = "sewer",
                    assetType = "Sewer Gravity Mains",
                    datasetId = lofDatasetId,
                    assetId = "47507"
                }),
                Example(new
                {
                    assetDomain = "sewer",
                    assetType = "Sewer Gravity Mains",
                    datasetId = cofDatasetId
                }),
                Example(new
                {
                    assetDomain = "sewer",
                    assetType = "Sewer Gravity Mains",
                    datasetId = cofDatasetId
                }),
                Example(new
                {
                    assetDomain = "sewer",
                    assetType = "Sewer Gravity Mains",
                    datasetId = cofDatasetId,
                    assetId = "47507"
                }));
        }

        /// <summary>
        /// Evaluated once, when the record type is initialized. It is returned whenever the
        /// registry is not ready or the lookups throw.
        /// </summary>
        public static SecondarySemanticExamples Default { get; } = Create(
            DefaultInspectionDatasetId,
            DefaultLofDatasetId,
            DefaultCofDatasetId);

        private static string Example(object value)
        {
            // Serializes the anonymous argument object exactly as the generic record's Example
            // does: compact JSON with properties named and ordered as declared.
            return JsonSerializer.Serialize(value);
        }
    }
}
