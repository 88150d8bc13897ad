/*
 * Lists and loads secondary datasets for one asset type: inspection, LOF, COF, risk and rehab
 * analysis files, plus runtime feature files that a catalog describes. Every lookup goes through
 * the AssetService singleton, and a missing service gives an empty or null result. Query methods
 * turn a dataset id into an analysis name with ResolveAnalysisName, using either the explicit id
 * or the active analysis, and accept the name only if a matching analysis file exists. They then
 * read JSON or XML under the asset data path. Risk info is kept in a static cache shared by every
 * instance, keyed by file path, checked against file length and write time, and trimmed to four
 * entries by least recent access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using System.Collections.Concurrent;
using System.Threading;

namespace CyneTra.AssetModule.Service
{
    internal sealed class AssetServiceSecondaryDataSource : IAssetSecondaryDataSource
    {
        /// <summary>
        /// Most risk files kept after a trim. The file just loaded is never evicted, so a trim
        /// never drops below this count because of that file.
        /// </summary>
        private const int RiskInfoCacheCapacity = 4;
        /// <summary>
        /// Keys are full risk file paths compared case-insensitively. The cache is static, so every
        /// instance and thread shares the same entries.
        /// </summary>
        private static readonly ConcurrentDictionary<string, RiskInfoCacheEntry> RiskInfoCache =
            new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds one lock object per risk file path, so loads of the same file run one at a time.
        /// Entries are added here but never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> RiskInfoCacheLocks =
            new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Process-wide counter used as a clock for recency. Each Touch takes the next value, so a
        /// higher number means a more recent access.
        /// </summary>
        private static long _riskInfoCacheAccessSequence;

        /// <summary>
        /// Passes the flag true and a fixed failure message to the resolver, then copies readiness,
        /// domain, type id, type, type name and reason into the context object.
        /// </summary>
        public AssetSecondarySourceContext ResolveContext(string assetDomain, string assetType)
        {
            AssetServiceContextResolution resolution = AssetServiceContextResolver.Resolve(
                assetDomain,
                assetType,
                true,
                "Asset type must resolve to an active AquaTwin asset type.");
            return new AssetSecondarySourceContext(
                resolution.Ready,
                resolution.AssetDomain,
                resolution.AssetTypeId,
                resolution.AssetType,
                resolution.AssetTypeName,
                resolution.Reason);
        }

        /// <summary>
        /// Builds the registry in this order: inspection (sewer only), LOF, COF, risk, rehab, then
        /// the runtime catalog items. Each analysis kind adds at least one item, because a kind
        /// with no files adds a placeholder. With no service the whole list is empty.
        /// </summary>
        public IReadOnlyList<AssetSecondaryDatasetRegistryItem> GetRegistryItems(AssetSecondarySourceContext context)
        {
            var service = AssetService.GetInstance();
            if (service == null)
            {
                return Array.Empty<AssetSecondaryDatasetRegistryItem>();
            }

            // Type id 0 is labelled with the manhole inspection source and any other id with the
            // pipe source. For example, id 8 gives "AssetService.GetPipeInspectionInfo".
            var inspectionSourceName = context.AssetTypeId == 0 ? "AssetService.GetManholeInspectionInfo" : "AssetService.GetPipeInspectionInfo";

            IEnumerable<AssetSecondaryDatasetRegistryItem> items = AnalysisDatasetItems(context,
                "lof", AssetNameType.LOF, "AssetService.GetLOFInfo")
                .Concat(AnalysisDatasetItems(context, "cof", AssetNameType.COF, "AssetService.GetCOFInfo"))
                .Concat(AnalysisDatasetItems(context, "risk", AssetNameType.TOTAL, "AssetService.GetRiskInfo"))
                .Concat(AnalysisDatasetItems(context, "rehab", AssetNameType.REHAB, "AssetService.GetRehabInfo"));

            // Inspection entries exist only for the sewer domain, compared case-insensitively, and
            // are placed ahead of the other analysis kinds.
            if (string.Equals(context.AssetDomain, "sewer", StringComparison.OrdinalIgnoreCase))
            {
                items = AnalysisDatasetItems(context, "inspection", AssetNameType.INSPECTION, inspectionSourceName).Concat(items);
            }

            // The catalog gets a callback that lists dataset ids for each descriptor, so the ids
            // come from the files the service currently reports.
            var runtimeRegistry = AssetSecondaryDatasetCatalog.RegistryItems(
                context,
                null,
                descriptor => GetFeatureDatasetIds(context, descriptor));

            return items.Concat(runtimeRegistry).ToList();
        }

        /// <summary>
        /// Maps a descriptor's dataset type to the matching service listing and returns bare names.
        /// </summary>
        private static IReadOnlyList<string> GetFeatureDatasetIds(
            AssetSecondarySourceContext context,
            AssetSecondaryDatasetDescriptor descriptor)
        {
            var service = AssetService.GetInstance();
            if (service == null)
            {
                return Array.Empty<string>();
            }

            // File lists lose their extensions, while UDF folder names are used as they are. Blank
            // names are dropped. A null listing or an unknown dataset type gives an empty array.
            return descriptor.DatasetType switch
            {
                "rdiiCalibration" => service.GetRDIIFiles()?
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name!)
                    .ToArray() ?? Array.Empty<string>(),
                "subcatchmentSensitivity" => service.GetSubcatchCalibrationFiles()?
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name!)
                    .ToArray() ?? Array.Empty<string>(),
                "rdiiSensitivity" => service.GetRDIISensitivityFiles()?
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name!)
                    .ToArray() ?? Array.Empty<string>(),
                "temperatureModeling" => service.GetTemperatureModelFiles()?
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name!)
                    .ToArray() ?? Array.Empty<string>(),
                "msx" => service.GetMSXFiles()?
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name!)
                    .ToArray() ?? Array.Empty<string>(),
                "udf" => service.GetUDFFolders()?
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .ToArray() ?? Array.Empty<string>(),
                "surge" => service.GetSurgeFiles()?
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name!)
                    .ToArray() ?? Array.Empty<string>(),
                "systemSafetyFireFlow" => service.GetFireflowFiles()?
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name!)
                    .ToArray() ?? Array.Empty<string>(),
                "hydrantFlowCalibration" => service.GetFireflowTestFiles()?
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name!)
                    .ToArray() ?? Array.Empty<string>(),
                "waterCalibration" => service.GetWaterCalibrationFiles()?
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name!)
                    .ToArray() ?? Array.Empty<string>(),
                "atLive" => service.GetLiveFiles()?
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => name!)
                    .ToArray() ?? Array.Empty<string>(),
                _ => Array.Empty<string>()
            };
        }

        /// <summary>
        /// Turns the analysis files of one kind into registry items, one per file name without its
        /// extension.
        /// </summary>
        private static IReadOnlyList<AssetSecondaryDatasetRegistryItem> AnalysisDatasetItems(
            AssetSecondarySourceContext context,
            string datasetType,
            AssetNameType analysisType,
            string sourceName)
        {
            var service = AssetService.GetInstance();
            // A missing service or a null file list gives no files, which leads to the placeholder
            // item below.
            var files = service?.GetAssetAnalysisFiles(context.AssetTypeId, analysisType) ?? Array.Empty<string>();
            // The active analysis is looked up only for inspection, risk and rehab, so LOF and COF
            // items keep Active null. For the other kinds, Active is true when the file name
            // matches the active name case-insensitively.
            var activeName = (datasetType == "inspection" || datasetType == "risk" || datasetType == "rehab")
                ? service?.AssetRegInfo?.GetActiveAssetAnalysis(context.AssetTypeId, analysisType)
                : null;
            // Other kinds are always queryable. Inspection is queryable only for type ids 0 or 8,
            // so an inspection item for type id 3 gets QueryReady false and the reason text.
            var canQuery = !string.Equals(datasetType, "inspection", StringComparison.Ordinal)
                || context.AssetTypeId is 0 or 8;

            var items = files
                .Select(Path.GetFileNameWithoutExtension)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Select(name => new AssetSecondaryDatasetRegistryItem
                {
                    DatasetType = datasetType,
                    DatasetId = name!,
                    AssetDomain = context.AssetDomain,
                    AssetType = context.AssetType,
                    AssetTypeId = context.AssetTypeId,
                    AssetTypeName = context.AssetTypeName,
                    SourceName = sourceName,
                    QueryReady = canQuery,
                    NotReadyReason = canQuery ? null : "Inspection rows are supported for Conduit and Junction assets.",
                    RowCount = null,
                    Active = activeName == null ? null : string.Equals(name, activeName, StringComparison.OrdinalIgnoreCase)
                })
                .ToList();

            // With no usable files, a single placeholder without a DatasetId is returned. For
            // example, datasetType "rehab" yields "No rehab analysis datasets are available."
            return items.Count > 0
                ? items
                : new[]
                {
                    new AssetSecondaryDatasetRegistryItem
                    {
                        DatasetType = datasetType,
                        AssetDomain = context.AssetDomain,
                        AssetType = context.AssetType,
                        AssetTypeId = context.AssetTypeId,
                        AssetTypeName = context.AssetTypeName,
                        SourceName = sourceName,
                        QueryReady = false,
                        NotReadyReason = "No " + datasetType + " analysis datasets are available.",
                        RowCount = null
                    }
                };
        }

        /// <summary>
        /// Registry fields come from the service, or from the inspection defaults when the service
        /// or its registry is missing. A non-empty layout from the dataset's XML file takes
        /// precedence over them.
        /// </summary>
        public IReadOnlyList<FieldDisplayInfo> GetInspectionFields(string datasetId)
        {
            var service = AssetService.GetInstance();
            var registryFields = service?.AssetRegInfo?.PipeInspFldInfos ?? CyneTra.Core.Survey.Inspection.GetDefaultFieldInfos();
            var layoutFields = GetInspectionLayoutFields(service, datasetId, registryFields);

            return layoutFields.Count > 0 ? layoutFields : registryFields;
        }

        /// <summary>
        /// Returns the first inspection whose PipeID equals assetId by ordinal comparison. It
        /// returns null when the dataset does not resolve or has no inspections.
        /// </summary>
        public CyneTra.Core.Survey.Inspection GetInspectionByAssetId(string assetId, string datasetId)
        {
            var info = GetPipeInspectionInfo(datasetId);
            return info?.Inspections?.FirstOrDefault(item => item.PipeID == assetId);
        }

        /// <summary>
        /// A negative maxRows is clamped to 0, which returns an empty list. A dataset that does not
        /// resolve also gives an empty list, never null.
        /// </summary>
        public IReadOnlyList<CyneTra.Core.Survey.Inspection> GetInspectionsByAssetId(string assetId, string datasetId, int maxRows)
        {
            var info = GetPipeInspectionInfo(datasetId);
            return info?.Inspections?
                .Where(item => item.PipeID == assetId)
                .Take(Math.Max(0, maxRows))
                .ToList() ?? new List<CyneTra.Core.Survey.Inspection>();
        }

        public IReadOnlyList<CyneTra.Core.Survey.Inspection> GetInspections(string datasetId, int maxRows)
        {
            var info = GetPipeInspectionInfo(datasetId);
            return info?.Inspections?.Take(Math.Max(0, maxRows)).ToList() ?? new List<CyneTra.Core.Survey.Inspection>();
        }

        /// <summary>
        /// Manhole inspections resolve against asset type id 0, while pipe inspections use id 8.
        /// </summary>
        public IReadOnlyList<ManholeInspection> GetManholeInspections(string datasetId, int maxRows)
        {
            var info = GetManholeInspectionInfo(datasetId);
            return info?.Inspections?.Take(Math.Max(0, maxRows)).ToList() ?? new List<ManholeInspection>();
        }

        /// <summary>
        /// Uses type id 8, the same id as the pipe inspection lookups.
        /// </summary>
        public IReadOnlyList<DraftRehabResult> GetDraftRehabResults(string datasetId, int maxRows)
        {
            return GetDraftRehabResults(8, datasetId, maxRows);
        }

        /// <summary>
        /// Uses type id 0, the same id as the manhole inspection lookups.
        /// </summary>
        public IReadOnlyList<DraftRehabResult> GetManholeDraftRehabResults(string datasetId, int maxRows)
        {
            return GetDraftRehabResults(0, datasetId, maxRows);
        }

        /// <summary>
        /// Resolves the name against the inspection analysis files, then reads
        /// DraftRehab/&lt;name&gt;.json under the asset data path. A missing service, name, path or
        /// file gives an empty result, and so does a read that throws.
        /// </summary>
        private static IReadOnlyList<DraftRehabResult> GetDraftRehabResults(int assetTypeId, string datasetId, int maxRows)
        {
            var service = AssetService.GetInstance();
            var name = ResolveAnalysisName(service, assetTypeId, AssetNameType.INSPECTION, datasetId);
            if (service == null || string.IsNullOrWhiteSpace(name))
            {
                return Array.Empty<DraftRehabResult>();
            }

            var dataPath = service.GetAssetDataPath(assetTypeId, false);
            if (string.IsNullOrWhiteSpace(dataPath))
            {
                return Array.Empty<DraftRehabResult>();
            }

            var draftFile = Path.Combine(dataPath, "DraftRehab", name + ".json");
            if (!File.Exists(draftFile))
            {
                return Array.Empty<DraftRehabResult>();
            }

            try
            {
                // A null deserialization is treated as an empty list before the row limit is
                // applied.
                return (JsonUtl.ReadFile<List<DraftRehabResult>>(draftFile) ?? new List<DraftRehabResult>())
                    .Take(Math.Max(0, maxRows))
                    .ToList();
            }
            catch
            {
                return Array.Empty<DraftRehabResult>();
            }
        }

        /// <summary>
        /// Returns the COF and LOF label lists whenever risk info loads, even when assetId is blank
        /// and no result is searched. Both lists are null if the context is not ready or the
        /// dataset is missing.
        /// </summary>
        public RiskResult GetRiskResult(
            AssetSecondarySourceContext context,
            string assetId,
            string datasetId,
            out IReadOnlyList<string> cofLabels,
            out IReadOnlyList<string> lofLabels)
        {
            List<string> cofLabelList = null;
            List<string> lofLabelList = null;
            RiskResult result = null;

            var riskInfo = context.Ready ? GetRiskInfo(context.AssetTypeId, datasetId) : null;
            cofLabelList = riskInfo?.COFList;
            lofLabelList = riskInfo?.LOFList;

            if (!string.IsNullOrWhiteSpace(assetId))
            {
                // Picks the first result whose AssetId equals assetId by ordinal comparison.
                result = riskInfo?.RiskResults?.FirstOrDefault(item => item.AssetId == assetId);
            }

            cofLabels = cofLabelList;
            lofLabels = lofLabelList;
            return result;
        }

        /// <summary>
        /// Reads with the context's type id without checking Ready, unlike GetRiskInfo(context,
        /// datasetId).
        /// </summary>
        public IReadOnlyList<RiskResult> GetRiskResults(
            AssetSecondarySourceContext context,
            string datasetId,
            int maxRows)
        {
            var info = GetRiskInfo(context.AssetTypeId, datasetId);
            return info?.RiskResults?.Take(Math.Max(0, maxRows)).ToList() ?? new List<RiskResult>();
        }

        /// <summary>
        /// The returned object can be the same instance held in the shared cache, so all callers of
        /// the same unchanged file see one RiskInfo.
        /// </summary>
        public RiskInfo GetRiskInfo(AssetSecondarySourceContext context, string datasetId)
        {
            return context.Ready ? GetRiskInfo(context.AssetTypeId, datasetId) : null;
        }

        /// <summary>
        /// Needs an explicit dataset id: a blank id returns null instead of falling back to the
        /// active analysis. It reads &lt;path&gt;/&lt;name&gt;.json, where the path comes from the
        /// three-argument GetAssetDataPath overload for LOF or COF, and it stamps the resolved name
        /// on the result.
        /// </summary>
        public COFItemInfo GetLofCofInfo(AssetSecondarySourceContext context, bool isLof, string datasetId)
        {
            if (!context.Ready || string.IsNullOrWhiteSpace(datasetId))
            {
                return null;
            }

            var service = AssetService.GetInstance();
            var analysisType = isLof ? AssetNameType.LOF : AssetNameType.COF;
            var name = ResolveAnalysisName(service, context.AssetTypeId, analysisType, datasetId);
            var dataPath = service?.GetAssetDataPath(context.AssetTypeId, analysisType, true);
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(dataPath))
            {
                return null;
            }

            var file = Path.Combine(dataPath, name + ".json");
            if (!File.Exists(file))
            {
                return null;
            }

            try
            {
                var info = JsonUtl.ReadFile<COFItemInfo>(file);
                if (info != null)
                {
                    info.Name = name;
                }
                return info;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Rehab info itself is loaded by the service using the resolved rehab analysis name.
        /// </summary>
        public RehabInfo GetRehabInfo(AssetSecondarySourceContext context, string datasetId)
        {
            if (!context.Ready)
            {
                return null;
            }

            var service = AssetService.GetInstance();
            var name = ResolveAnalysisName(service, context.AssetTypeId, AssetNameType.REHAB, datasetId);
            return service == null || string.IsNullOrWhiteSpace(name)
                ? null
                : service.GetRehabInfo(context.AssetTypeId, name);
        }

        /// <summary>
        /// Reads RehabTrace/&lt;name&gt;.json under the asset data path. Any missing step, or a
        /// read that throws, gives an empty list.
        /// </summary>
        public IReadOnlyList<RehabDecisionTrace> GetRehabDecisionTraces(AssetSecondarySourceContext context, string datasetId)
        {
            if (!context.Ready)
            {
                return Array.Empty<RehabDecisionTrace>();
            }

            var service = AssetService.GetInstance();
            var name = ResolveAnalysisName(service, context.AssetTypeId, AssetNameType.REHAB, datasetId);
            if (service == null || string.IsNullOrWhiteSpace(name))
            {
                return Array.Empty<RehabDecisionTrace>();
            }

            var dataPath = service.GetAssetDataPath(context.AssetTypeId, false);
            if (string.IsNullOrWhiteSpace(dataPath))
            {
                return Array.Empty<RehabDecisionTrace>();
            }

            var traceFile = Path.Combine(dataPath, "RehabTrace", name + ".json");
            if (!File.Exists(traceFile))
            {
                return Array.Empty<RehabDecisionTrace>();
            }

            try
            {
                // A null deserialization becomes an empty list, so callers never receive null
                // here.
                return JsonUtl.ReadFile<List<RehabDecisionTrace>>(traceFile) ?? new List<RehabDecisionTrace>();
            }
            catch
            {
                return Array.Empty<RehabDecisionTrace>();
            }
        }

        /// <summary>
        /// An explicit id is returned as given, with no check against files. A blank id falls back
        /// to the active analysis of the matching kind, which must have a file. For example, "risk"
        /// with a blank id returns the active TOTAL analysis name when its file is listed. Unknown
        /// kinds return null.
        /// </summary>
        public string GetResolvedDatasetId(AssetSecondarySourceContext context, string datasetType, string datasetId)
        {
            if (!string.IsNullOrWhiteSpace(datasetId))
            {
                return datasetId;
            }

            switch (datasetType)
            {
                case "inspection":
                    return ResolveAnalysisName(AssetService.GetInstance(), context.AssetTypeId, AssetNameType.INSPECTION, null);
                case "risk":
                    return ResolveAnalysisName(AssetService.GetInstance(), context.AssetTypeId, AssetNameType.TOTAL, null);
                case "rehab":
                    return ResolveAnalysisName(AssetService.GetInstance(), context.AssetTypeId, AssetNameType.REHAB, null);
                case "lof":
                    return ResolveAnalysisName(AssetService.GetInstance(), context.AssetTypeId, AssetNameType.LOF, null);
                case "cof":
                    return ResolveAnalysisName(AssetService.GetInstance(), context.AssetTypeId, AssetNameType.COF, null);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Existence is decided by loading the full inspection dataset, so a file that fails to
        /// load counts as missing.
        /// </summary>
        public bool InspectionDatasetExists(string datasetId)
        {
            return GetPipeInspectionInfo(datasetId) != null;
        }

        public bool ManholeInspectionDatasetExists(string datasetId)
        {
            return GetManholeInspectionInfo(datasetId) != null;
        }

        /// <summary>
        /// Loads, or takes from the cache, the whole risk info to decide existence.
        /// </summary>
        public bool RiskDatasetExists(AssetSecondarySourceContext context, string datasetId)
        {
            return context.Ready && GetRiskInfo(context.AssetTypeId, datasetId) != null;
        }

        public bool RehabDatasetExists(AssetSecondarySourceContext context, string datasetId)
        {
            return context.Ready && GetRehabInfo(context, datasetId) != null;
        }

        /// <summary>
        /// Pipe inspections resolve against asset type id 8.
        /// </summary>
        private static PipeInspectionInfo GetPipeInspectionInfo(string datasetId)
        {
            var service = AssetService.GetInstance();
            var name = ResolveAnalysisName(service, 8, AssetNameType.INSPECTION, datasetId);
            return string.IsNullOrWhiteSpace(name) ? null : service?.GetPipeInspectionInfo(name);
        }

        private static ManholeInspectionInfo GetManholeInspectionInfo(string datasetId)
        {
            var service = AssetService.GetInstance();
            var name = ResolveAnalysisName(service, 0, AssetNameType.INSPECTION, datasetId);
            return string.IsNullOrWhiteSpace(name) ? null : service?.GetManholeInspectionInfo(name);
        }

        /// <summary>
        /// Reads &lt;inspection data path&gt;/&lt;name&gt;.xml and keeps property elements whose
        /// iskey attribute is exactly "true". Each is converted to a visible field, and the fields
        /// are sorted by VisibleIndex and then by name. Any exception returns an empty list, so
        /// GetInspectionFields falls back to the registry fields.
        /// </summary>
        private static List<FieldDisplayInfo> GetInspectionLayoutFields(
            AssetService service,
            string datasetId,
            IReadOnlyList<FieldDisplayInfo> registryFields)
        {
            var name = ResolveAnalysisName(service, 8, AssetNameType.INSPECTION, datasetId);
            if (service == null || string.IsNullOrWhiteSpace(name))
            {
                return new List<FieldDisplayInfo>();
            }

            var path = service.GetAssetDataPath(8, AssetNameType.INSPECTION, true);
            var runtimeLayoutFile = Path.Combine(path, name + ".xml");
            if (!File.Exists(runtimeLayoutFile))
            {
                return new List<FieldDisplayInfo>();
            }

            try
            {
                // Both lookups ignore blank names and compare names case-insensitively. When names
                // repeat, the first field wins.
                var defaultByName = CyneTra.Core.Survey.Inspection.GetDefaultFieldInfos()
                    .Where(field => !string.IsNullOrWhiteSpace(field.Name))
                    .GroupBy(field => field.Name, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
                var registryByName = registryFields
                    .Where(field => !string.IsNullOrWhiteSpace(field.Name))
                    .GroupBy(field => field.Name, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

                // Descendants also matches nested property elements. Only those flagged iskey are
                // treated as column entries.
                return XDocument.Load(runtimeLayoutFile)
                    .Descendants("property")
                    .Where(element => element.Attribute("iskey")?.Value == "true")
                    .Select(element => TryReadInspectionLayoutField(element, registryByName, defaultByName))
                    .Where(item => item != null)
                    .Select(item => item!)
                    .OrderBy(item => item.VisibleIndex)
                    .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(item => item.Field)
                    .ToList();
            }
            catch
            {
                return new List<FieldDisplayInfo>();
            }
        }

        /// <summary>
        /// Carries the sort keys next to the field that is finally returned.
        /// </summary>
        private sealed record InspectionLayoutField(string Name, int VisibleIndex, FieldDisplayInfo Field);

        /// <summary>
        /// Returns null for any column without a usable name, a Visible value that parses to true,
        /// or an integer VisibleIndex. Otherwise it builds a displayed field with a caption and
        /// category.
        /// </summary>
        private static InspectionLayoutField TryReadInspectionLayoutField(
            XElement item,
            IReadOnlyDictionary<string, FieldDisplayInfo> registryByName,
            IReadOnlyDictionary<string, FieldDisplayInfo> defaultByName)
        {
            var properties = item.Elements("property").ToList();
            // The name comes from the child property named FieldName. When that is blank, the code
            // falls back to a Name child that starts with "col".
            var name = properties.FirstOrDefault(element => element.Attribute("name")?.Value == "FieldName")?.Value;
            if (string.IsNullOrWhiteSpace(name))
            {
                var layoutName = properties.FirstOrDefault(element => element.Attribute("name")?.Value == "Name")?.Value;
                if (string.IsNullOrWhiteSpace(layoutName) || !layoutName.StartsWith("col", StringComparison.Ordinal))
                {
                    return null;
                }

                // Strips the three-letter prefix, so "colDepth" becomes "Depth". A value of just
                // "col" becomes empty and is rejected below.
                name = layoutName.Substring(3);
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var visibleValue = properties.FirstOrDefault(element => element.Attribute("name")?.Value == "Visible")?.Value;
            // bool.TryParse ignores case. A missing value or "False" both hide the column.
            if (!bool.TryParse(visibleValue, out var visible) || !visible)
            {
                return null;
            }

            var visibleIndexValue = properties.FirstOrDefault(element => element.Attribute("name")?.Value == "VisibleIndex")?.Value;
            // Parsed with the invariant culture, so the index does not depend on the machine's
            // regional settings.
            if (!int.TryParse(visibleIndexValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var visibleIndex))
            {
                return null;
            }

            registryByName.TryGetValue(name, out var registryField);
            defaultByName.TryGetValue(name, out var defaultField);

            // A caption in the layout wins. Otherwise ResolveCaption works from the name and the
            // registry and default fields, either of which may be null.
            var caption = properties.FirstOrDefault(element => element.Attribute("name")?.Value == "Caption")?.Value;
            var resolvedCaption = !string.IsNullOrWhiteSpace(caption)
                ? caption
                : AssetFieldDisplay.ResolveCaption(name, registryField, defaultField);
            // The category comes only from the registry field and is empty when the field is not
            // in the registry.
            var category = registryField?.Category ?? string.Empty;

            return new InspectionLayoutField(name, visibleIndex, new FieldDisplayInfo(name, resolvedCaption, true, category));
        }

        /// <summary>
        /// Resolves the TOTAL analysis name, then loads &lt;path&gt;/&lt;name&gt;.json through the
        /// shared cache. A missing or unreadable file clears that path's entry and returns null.
        /// </summary>
        private RiskInfo GetRiskInfo(int assetTypeId, string datasetId)
        {
            var service = AssetService.GetInstance();
            var name = ResolveAnalysisName(service, assetTypeId, AssetNameType.TOTAL, datasetId);
            if (service == null || string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var dataPath = service.GetAssetDataPath(assetTypeId, AssetNameType.TOTAL, true);
            var file = Path.Combine(dataPath, name + ".json");
            var fileInfo = new FileInfo(file);
            if (!fileInfo.Exists)
            {
                // Drops a stale cache entry when the file has gone, so a deleted file is never
                // served from memory.
                RiskInfoCache.TryRemove(file, out _);
                return null;
            }

            // Locks per path, so two threads asking for the same file load it once, while
            // different files load in parallel.
            var cacheLock = RiskInfoCacheLocks.GetOrAdd(file, _ => new object());
            lock (cacheLock)
            {
                // Re-reads the file's metadata after taking the lock, because the file may have
                // changed or vanished while this thread waited.
                fileInfo.Refresh();
                if (!fileInfo.Exists)
                {
                    RiskInfoCache.TryRemove(file, out _);
                    return null;
                }

                var length = fileInfo.Length;
                var lastWriteTimeUtcTicks = fileInfo.LastWriteTimeUtc.Ticks;
                // An entry counts as current only when both length and last-write ticks match.
                // Rewriting the file changes the write time, so the next call reloads it.
                if (RiskInfoCache.TryGetValue(file, out var cached) &&
                    cached.Length == length &&
                    cached.LastWriteTimeUtcTicks == lastWriteTimeUtcTicks)
                {
                    // Marks the entry as recently used so the trim evicts other files first.
                    cached.Touch();
                    return cached.Value;
                }

                try
                {
                    var info = JsonUtl.ReadFile<RiskInfo>(file);
                    if (info == null)
                    {
                        RiskInfoCache.TryRemove(file, out _);
                        return null;
                    }

                    // Stamps the resolved name before caching, so cached hits carry it too.
                    info.Name = name;
                    RiskInfoCache[file] = new RiskInfoCacheEntry(length, lastWriteTimeUtcTicks, info);
                    // Trims after the insert and spares the file just loaded.
                    TrimRiskInfoCache(file);
                    return info;
                }
                catch
                {
                    RiskInfoCache.TryRemove(file, out _);
                    return null;
                }
            }
        }

        /// <summary>
        /// For example, with 6 entries and capacity 4 the excess is 2, so the two entries with the
        /// lowest access sequence, other than currentFile, are removed.
        /// </summary>
        private static void TrimRiskInfoCache(string currentFile)
        {
            var excess = RiskInfoCache.Count - RiskInfoCacheCapacity;
            if (excess <= 0)
            {
                return;
            }

            foreach (var item in RiskInfoCache
                         .Where(entry => !string.Equals(entry.Key, currentFile, StringComparison.OrdinalIgnoreCase))
                         .OrderBy(entry => entry.Value.LastAccessSequence)
                         .Take(excess))
            {
                RiskInfoCache.TryRemove(item.Key, out _);
            }
        }

        /// <summary>
        /// Takes the explicit id or, when it is blank, the active analysis for the type and kind.
        /// The name must pass IsSafeAnalysisName and match a listed file name without extension,
        /// case-insensitively. The name is returned as given, not in the file's casing.
        /// </summary>
        private static string ResolveAnalysisName(
            AssetService service,
            int assetTypeId,
            AssetNameType analysisType,
            string datasetId)
        {
            var name = !string.IsNullOrWhiteSpace(datasetId)
                ? datasetId
                : service?.AssetRegInfo?.GetActiveAssetAnalysis(assetTypeId, analysisType);

            if (!IsSafeAnalysisName(name))
            {
                return null;
            }

            var files = service?.GetAssetAnalysisFiles(assetTypeId, analysisType) ?? Array.Empty<string>();
            return files
                .Select(Path.GetFileNameWithoutExtension)
                .Any(fileName => string.Equals(fileName, name, StringComparison.OrdinalIgnoreCase))
                ? name
                : null;
        }

        /// <summary>
        /// Rejects blank names, rooted paths, characters the platform marks invalid in file names,
        /// and any "..", so the name can only refer to a file inside the data folder.
        /// </summary>
        private static bool IsSafeAnalysisName(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && !Path.IsPathRooted(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && !name.Contains("..", StringComparison.Ordinal);
        }

        /// <summary>
        /// Records the length and write time seen when the value was read, and the last access
        /// sequence used for eviction.
        /// </summary>
        private sealed class RiskInfoCacheEntry
        {
            private long _lastAccessSequence;

            public RiskInfoCacheEntry(long length, long lastWriteTimeUtcTicks, RiskInfo value)
            {
                Length = length;
                LastWriteTimeUtcTicks = lastWriteTimeUtcTicks;
                Value = value;
                Touch();
            }

            public long Length { get; }
            public long LastWriteTimeUtcTicks { get; }
            public RiskInfo Value { get; }
            /// <summary>
            /// Interlocked.Read gives an atomic 64-bit read even when another thread is touching
            /// the entry.
            /// </summary>
            public long LastAccessSequence => Interlocked.Read(ref _lastAccessSequence);

            public void Touch()
            {
                // Takes the next global sequence number and stores it, so each access ranks this
                // entry above every earlier access.
                Interlocked.Exchange(ref _lastAccessSequence, Interlocked.Increment(ref _riskInfoCacheAccessSequence));
            }
        }
    }
}
