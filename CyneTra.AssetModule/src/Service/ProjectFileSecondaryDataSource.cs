/*
 * Serves sewer inspection data and draft rehab results by reading JSON files from a project's
 * sewer folder, while the risk, rehab-info and manhole queries answer with an empty list, null or
 * false. Each lookup first turns the project path into an asset folder through ResolveAssetFolder,
 * then searches its Conduit and 8 inspection subfolders. A dataset id is chosen by falling back
 * from the requested name to the active inspection name, then "Base", then the most recently
 * written file. Inspection queries go through GetInspectionInfo, which keeps the last dataset read
 * in three fields and rereads only when the resolved id changes. Nothing is written to the
 * project; diagnostic lines are appended to a log file under the user's local application data
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule.Service
{
    /// <summary>
    /// Read-only secondary data provider that reads only inspection JSON datasets
    /// that already exist under the requested project folder.
    /// </summary>
    internal sealed class ProjectFileSecondaryDataSource : IAssetSecondaryDataSource
    {
        /// <summary>
        /// Trimmed project path, or null when blank; every folder lookup starts from it through
        /// ResolveAssetFolder.
        /// </summary>
        private readonly string _projectPath;
        private readonly string _assetCategory;
        /// <summary>
        /// Preferred dataset name from the caller, kept only if it passes IsSafeDatasetName; it is
        /// second in the fallback order of ResolveInspectionDatasetId.
        /// </summary>
        private readonly string _activeInspectionName;
        /// <summary>
        /// Single-entry cache used by GetInspectionInfo: the parsed dataset, the resolved id it was
        /// loaded for, and whether a load has been attempted. A failed or empty load is cached as
        /// null for that id, so repeated calls with the same id do not reread the file.
        /// </summary>
        private PipeInspectionInfo _inspectionInfo;
        private string _inspectionDatasetId;
        private bool _inspectionLoaded;

        public ProjectFileSecondaryDataSource(
            string projectPath,
            string assetCategory,
            string activeInspectionName)
        {
            _projectPath = string.IsNullOrWhiteSpace(projectPath) ? null : projectPath.Trim();
            // Any value other than "water" (case-insensitive), including null, becomes "sewer".
            _assetCategory = string.Equals(assetCategory, "water", StringComparison.OrdinalIgnoreCase) ? "water" : "sewer";
            // The name is checked before trimming; a name that fails the check leaves no active
            // inspection, so resolution falls back to "Base".
            _activeInspectionName = IsSafeDatasetName(activeInspectionName) ? activeInspectionName?.Trim() : null;
        }

        public AssetSecondarySourceContext ResolveContext(string assetDomain, string assetType)
        {
            // A water category is always reported not ready, before the domain or folder is looked
            // at.
            if (!string.Equals(_assetCategory, "sewer", StringComparison.OrdinalIgnoreCase))
            {
                return NotReadyContext(assetDomain, assetType, "Standalone file-backed secondary data currently supports sewer inspection datasets.");
            }

            // A blank domain defaults to sewer; any other domain, for example "water", yields a
            // not-ready context whose reason quotes the caller's original value.
            var resolvedDomain = string.IsNullOrWhiteSpace(assetDomain) ? "sewer" : assetDomain.Trim().ToLowerInvariant();
            if (!string.Equals(resolvedDomain, "sewer", StringComparison.OrdinalIgnoreCase))
            {
                return NotReadyContext(assetDomain, assetType, "Standalone file-backed secondary data does not support assetDomain '" + assetDomain + "'.");
            }

            // The folder is resolved here only to decide readiness; each data method resolves it
            // again, so a folder created or removed later is picked up.
            if (string.IsNullOrWhiteSpace(ResolveAssetFolder()))
            {
                return NotReadyContext(assetDomain, assetType, "Standalone file-backed secondary data could not resolve an asset folder from projectPath '" + _projectPath + "'.");
            }

            // A ready context always reports the domain as lowercase "sewer", the fixed id 8 and
            // the name "Conduit", with the caller's asset type or a default when blank.
            return new AssetSecondarySourceContext(
                true,
                "sewer",
                8,
                string.IsNullOrWhiteSpace(assetType) ? "Sewer Gravity Mains" : assetType.Trim(),
                "Conduit",
                null);
        }

        public IReadOnlyList<AssetSecondaryDatasetRegistryItem> GetRegistryItems(AssetSecondarySourceContext context)
        {
            // Files are gathered from both inspection folders; a dataset name present in both
            // folders yields two registry items.
            var files = EnumerateInspectionFiles().ToArray();
            if (files.Length == 0)
            {
                // With no files, one placeholder item without a DatasetId tells the caller why
                // nothing can be queried.
                return new[]
                {
                    new AssetSecondaryDatasetRegistryItem
                    {
                        DatasetType = "inspection",
                        AssetDomain = context.AssetDomain,
                        AssetType = context.AssetType,
                        AssetTypeId = context.AssetTypeId,
                        AssetTypeName = context.AssetTypeName,
                        SourceName = "Project file-backed inspection JSON",
                        QueryReady = false,
                        NotReadyReason = "No inspection JSON datasets are available.",
                        RowCount = null
                    }
                };
            }

            // Passing null skips the requested-name step, so the active flag marks the active
            // inspection name, else "Base", else the newest file.
            var activeDatasetId = ResolveInspectionDatasetId(null);
            return files
                .Select(path => Path.GetFileNameWithoutExtension(path))
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Select(name => new AssetSecondaryDatasetRegistryItem
                {
                    DatasetType = "inspection",
                    DatasetId = name,
                    AssetDomain = context.AssetDomain,
                    AssetType = context.AssetType,
                    AssetTypeId = context.AssetTypeId,
                    AssetTypeName = context.AssetTypeName,
                    SourceName = "Project file-backed inspection JSON",
                    QueryReady = true,
                    RowCount = null,
                    Active = string.Equals(name, activeDatasetId, StringComparison.OrdinalIgnoreCase)
                })
                .ToList();
        }

        public IReadOnlyList<FieldDisplayInfo> GetInspectionFields(string datasetId)
        {
            // Field metadata is the library default whatever datasetId is given.
            return CyneTra.Core.Survey.Inspection.GetDefaultFieldInfos();
        }

        public CyneTra.Core.Survey.Inspection GetInspectionByAssetId(string assetId, string datasetId)
        {
            // Returns the first inspection whose PipeID matches case-insensitively, or null when
            // the dataset cannot be loaded or no row matches.
            var info = GetInspectionInfo(datasetId);
            return info?.Inspections?.FirstOrDefault(item => string.Equals(item.PipeID, assetId, StringComparison.OrdinalIgnoreCase));
        }

        public IReadOnlyList<CyneTra.Core.Survey.Inspection> GetInspectionsByAssetId(string assetId, string datasetId, int maxRows)
        {
            var info = GetInspectionInfo(datasetId);
            // A negative maxRows is clamped to zero, giving an empty list; a missing dataset also
            // gives an empty list rather than null.
            return info?.Inspections?
                .Where(item => string.Equals(item.PipeID, assetId, StringComparison.OrdinalIgnoreCase))
                .Take(Math.Max(0, maxRows))
                .ToList() ?? new List<CyneTra.Core.Survey.Inspection>();
        }

        public IReadOnlyList<CyneTra.Core.Survey.Inspection> GetInspections(string datasetId, int maxRows)
        {
            var info = GetInspectionInfo(datasetId);
            // Rows are taken in file order, up to maxRows.
            return info?.Inspections?
                .Take(Math.Max(0, maxRows))
                .ToList() ?? new List<CyneTra.Core.Survey.Inspection>();
        }

        public IReadOnlyList<ManholeInspection> GetManholeInspections(string datasetId, int maxRows)
        {
            // Manhole inspections are not read by this source.
            return Array.Empty<ManholeInspection>();
        }

        public IReadOnlyList<DraftRehabResult> GetDraftRehabResults(string datasetId, int maxRows)
        {
            // Uses the same fallback as inspections, so draft results follow the inspection
            // dataset chosen for the same request.
            var resolvedDatasetId = ResolveInspectionDatasetId(datasetId);
            var assetFolder = ResolveAssetFolder();
            if (string.IsNullOrWhiteSpace(resolvedDatasetId) || string.IsNullOrWhiteSpace(assetFolder))
            {
                return Array.Empty<DraftRehabResult>();
            }

            // The Conduit folder is checked before the numbered one; the first existing file wins.
            var candidates = new[]
            {
                Path.Combine(assetFolder, "AssetData", "Conduit", "DraftRehab", resolvedDatasetId + ".json"),
                Path.Combine(assetFolder, "AssetData", 8.ToString(), "DraftRehab", resolvedDatasetId + ".json")
            };
            foreach (var candidate in candidates)
            {
                if (!File.Exists(candidate))
                {
                    continue;
                }

                try
                {
                    // A JSON null becomes an empty list; a read or parse failure returns empty
                    // without trying the second candidate.
                    return (JsonUtl.ReadFile<List<DraftRehabResult>>(candidate) ?? new List<DraftRehabResult>())
                        .Take(Math.Max(0, maxRows))
                        .ToList();
                }
                catch
                {
                    return Array.Empty<DraftRehabResult>();
                }
            }

            return Array.Empty<DraftRehabResult>();
        }

        public IReadOnlyList<DraftRehabResult> GetManholeDraftRehabResults(string datasetId, int maxRows)
        {
            return Array.Empty<DraftRehabResult>();
        }

        public RiskResult GetRiskResult(
            AssetSecondarySourceContext context,
            string assetId,
            string datasetId,
            out IReadOnlyList<string> cofLabels,
            out IReadOnlyList<string> lofLabels)
        {
            // Risk data is not read here; both label outputs are null alongside the null result.
            cofLabels = null;
            lofLabels = null;
            return null;
        }

        public IReadOnlyList<RiskResult> GetRiskResults(AssetSecondarySourceContext context, string datasetId, int maxRows)
        {
            return Array.Empty<RiskResult>();
        }

        public RiskInfo GetRiskInfo(AssetSecondarySourceContext context, string datasetId)
        {
            return null;
        }

        public COFItemInfo GetLofCofInfo(AssetSecondarySourceContext context, bool isLof, string datasetId)
        {
            return null;
        }

        public RehabInfo GetRehabInfo(AssetSecondarySourceContext context, string datasetId)
        {
            return null;
        }

        public IReadOnlyList<RehabDecisionTrace> GetRehabDecisionTraces(AssetSecondarySourceContext context, string datasetId)
        {
            return Array.Empty<RehabDecisionTrace>();
        }

        public string GetResolvedDatasetId(AssetSecondarySourceContext context, string datasetType, string datasetId)
        {
            // Only inspection ids are resolved with fallback; other dataset types pass the
            // caller's id through unchanged.
            return string.Equals(datasetType, "inspection", StringComparison.OrdinalIgnoreCase)
                ? ResolveInspectionDatasetId(datasetId)
                : datasetId;
        }

        public bool InspectionDatasetExists(string datasetId)
        {
            // Because resolution falls back, this is true whenever any inspection file exists: for
            // example, "Missing" with only Base.json present resolves to "Base" and returns true.
            var resolvedDatasetId = ResolveInspectionDatasetId(datasetId);
            return !string.IsNullOrWhiteSpace(ResolveInspectionFile(resolvedDatasetId));
        }

        public bool ManholeInspectionDatasetExists(string datasetId)
        {
            return false;
        }

        public bool RiskDatasetExists(AssetSecondarySourceContext context, string datasetId)
        {
            return false;
        }

        public bool RehabDatasetExists(AssetSecondarySourceContext context, string datasetId)
        {
            return false;
        }

        private PipeInspectionInfo GetInspectionInfo(string datasetId)
        {
            var resolvedDatasetId = ResolveInspectionDatasetId(datasetId);
            // Cache hit only when a load has been attempted for the same resolved id; a different
            // id discards the cached dataset.
            if (_inspectionLoaded && string.Equals(_inspectionDatasetId, resolvedDatasetId, StringComparison.OrdinalIgnoreCase))
            {
                return _inspectionInfo;
            }

            // Marking the load before reading means a missing or unreadable file is remembered as
            // null for this id.
            _inspectionLoaded = true;
            _inspectionDatasetId = resolvedDatasetId;
            _inspectionInfo = null;

            var file = ResolveInspectionFile(resolvedDatasetId);
            if (string.IsNullOrWhiteSpace(file))
            {
                LogSource("inspection dataset not found datasetId=" + (datasetId ?? "<null>") + " projectPath=" + (_projectPath ?? "<null>"));
                return null;
            }

            try
            {
                var parsed = JsonUtl.ReadFile<PipeInspectionInfo>(file);
                if (parsed == null)
                {
                    return null;
                }

                // The dataset's Name is overwritten with the file name, and a missing Inspections
                // list becomes empty so callers can query it without null checks.
                parsed.Name = Path.GetFileNameWithoutExtension(file);
                parsed.Inspections ??= new List<CyneTra.Core.Survey.Inspection>();
                _inspectionInfo = parsed;
                LogSource("inspection dataset loaded datasetId=" + parsed.Name +
                          " inspections=" + parsed.Inspections.Count +
                          " file=" + file);
                return _inspectionInfo;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into null, leaving the cache marked as loaded
                // with no data.
                LogSource("inspection dataset load failed datasetId=" + (datasetId ?? "<null>") +
                          " file=" + file +
                          " error=" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Worked order: requested "Q1" is used if Q1.json exists in an inspection folder;
        /// otherwise the active name, say "Spring", then "Base"; otherwise the file with the latest
        /// write time, ties broken by path ignoring case. Returns null only when no JSON file
        /// exists.
        /// </summary>
        private string ResolveInspectionDatasetId(string datasetId)
        {
            if (IsSafeDatasetName(datasetId) && !string.IsNullOrWhiteSpace(ResolveInspectionFile(datasetId)))
            {
                return datasetId.Trim();
            }

            foreach (var candidate in new[] { _activeInspectionName, "Base" })
            {
                if (IsSafeDatasetName(candidate) && !string.IsNullOrWhiteSpace(ResolveInspectionFile(candidate)))
                {
                    return candidate.Trim();
                }
            }

            // The id returned here is the file name without extension, so it can be passed back to
            // ResolveInspectionFile.
            var first = EnumerateInspectionFiles()
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .ThenBy(path => path, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
            return string.IsNullOrWhiteSpace(first) ? null : Path.GetFileNameWithoutExtension(first);
        }

        private string ResolveInspectionFile(string datasetId)
        {
            // Blank or rooted names, names containing "..", and names with characters from
            // Path.GetInvalidFileNameChars resolve to no file.
            if (!IsSafeDatasetName(datasetId))
            {
                return null;
            }

            // Folders are tried in the order EnumerateInspectionFolders yields them, so Conduit
            // wins over the numbered folder.
            return EnumerateInspectionFolders()
                .Select(folder => Path.Combine(folder, datasetId.Trim() + ".json"))
                .FirstOrDefault(File.Exists);
        }

        private IEnumerable<string> EnumerateInspectionFiles()
        {
            // Only files directly inside each folder are listed; subfolders are not searched. The
            // sequence is lazy and reads the disk each time it is enumerated.
            return EnumerateInspectionFolders()
                .SelectMany(folder => Directory.EnumerateFiles(folder, "*.json", SearchOption.TopDirectoryOnly));
        }

        private IEnumerable<string> EnumerateInspectionFolders()
        {
            // As an iterator, this runs only when enumerated, and yields nothing when no asset
            // folder resolves.
            var assetFolder = ResolveAssetFolder();
            if (string.IsNullOrWhiteSpace(assetFolder))
            {
                yield break;
            }

            // Only existing folders are yielded, so an empty result means neither layout is
            // present.
            var candidates = new[]
            {
                Path.Combine(assetFolder, "AssetData", "Conduit", "Inspection"),
                Path.Combine(assetFolder, "AssetData", 8.ToString(), "Inspection")
            };
            foreach (var candidate in candidates.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (Directory.Exists(candidate))
                {
                    yield return candidate;
                }
            }
        }

        /// <summary>
        /// Worked cases: "C:\Proj\City.aprx" maps to the sibling "C:\Proj\City.Sewer" if it exists,
        /// else null; a folder ending in .Sewer with an AssetData child is used as is; for folder
        /// "C:\Proj" the nested "C:\Proj\Proj.Sewer" is tried, then the alphabetically first
        /// *.Sewer subfolder.
        /// </summary>
        private string ResolveAssetFolder()
        {
            if (string.IsNullOrWhiteSpace(_projectPath))
            {
                return null;
            }

            var path = _projectPath;
            // An existing .aprx file never falls through to the folder checks; a missing sibling
            // returns null.
            if (File.Exists(path) && string.Equals(Path.GetExtension(path), ".aprx", StringComparison.OrdinalIgnoreCase))
            {
                var parent = Path.GetDirectoryName(path) ?? string.Empty;
                var sibling = Path.Combine(parent, Path.GetFileNameWithoutExtension(path) + ".Sewer");
                return Directory.Exists(sibling) ? sibling : null;
            }

            if (!Directory.Exists(path))
            {
                return null;
            }

            var fullPath = Path.GetFullPath(path);
            if (fullPath.EndsWith(".Sewer", StringComparison.OrdinalIgnoreCase) &&
                Directory.Exists(Path.Combine(fullPath, "AssetData")))
            {
                return fullPath;
            }

            var nested = Path.Combine(fullPath, Path.GetFileName(fullPath) + ".Sewer");
            if (Directory.Exists(nested))
            {
                return nested;
            }

            // Returns null when no *.Sewer subfolder exists.
            return Directory.EnumerateDirectories(fullPath, "*.Sewer", SearchOption.TopDirectoryOnly)
                .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
        }

        /// <summary>
        /// Same defaults as a ready context, but the domain keeps the caller's casing and the
        /// reason is passed on to the caller.
        /// </summary>
        private static AssetSecondarySourceContext NotReadyContext(
            string assetDomain,
            string assetType,
            string reason)
        {
            return new AssetSecondarySourceContext(
                false,
                string.IsNullOrWhiteSpace(assetDomain) ? "sewer" : assetDomain.Trim(),
                8,
                string.IsNullOrWhiteSpace(assetType) ? "Sewer Gravity Mains" : assetType.Trim(),
                "Conduit",
                reason);
        }

        private static bool IsSafeDatasetName(string name)
        {
            // Rejects rooted names and any character from Path.GetInvalidFileNameChars; ".." is
            // rejected anywhere, even inside a name like "a..b".
            return !string.IsNullOrWhiteSpace(name) &&
                   !Path.IsPathRooted(name) &&
                   name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
                   !name.Contains("..", StringComparison.Ordinal);
        }

        private static void LogSource(string message)
        {
            // Every failure, including an unwritable log folder, is swallowed so logging never
            // affects a data call.
            try
            {
                var logDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "AquaTwin",
                    "Logs");
                // CreateDirectory does nothing when the folder exists, so calling it for each
                // message is harmless.
                Directory.CreateDirectory(logDir);
                // Each line is prefixed with the UTC time in round-trip "O" format.
                File.AppendAllText(
                    Path.Combine(logDir, "aquatwin-api-secondary-file-provider.log"),
                    "[" + DateTime.UtcNow.ToString("O") + "] " + message + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
