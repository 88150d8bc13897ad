/*
 * Exposes a stateful water-model API over process-wide singleton services. InitApplication runs
 * the bootstrapper, loads the engine libraries and reads license info. InitProject then resolves a
 * project's registration file, binds this instance to the project folder and opens a scenario,
 * whose model and output become the shared ModelService state that the run, refresh and CSV export
 * calls read. The required order is InitApplication, then InitProject, then scenario and output
 * calls, and ResetProject and ResetApplication undo them. The UDF methods read zone settings and
 * sequence results under the bound project's UDFData folder, stream out only the pipe results a
 * sequence needs, and serve pipe, valve, hydrant and catch-basin GeoJSON from ArcGIS queries or
 * from file caches under .aquaview/dashboard, which are written to a temporary name and then moved
 * over the target.
 */
using Newtonsoft.Json;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.License;
using CyneTra.Core.UDF;
using CyneTra.Core.Water;
using System.Collections.Generic;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Security.Cryptography;
using CyneTra.Application;
using CyneTra.AssetModule.Service;

namespace CyneTra.API
{
    /// <summary>
    /// API for water projects and models.
    /// </summary>
    public class AquaTwinWaterAPI
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AquaTwinWaterAPI()
        {
            
        }
        #region Public Methods
        /// <summary>
        /// Init application.
        /// </summary>
        /// <returns>true if success; false if fail.</returns>
        public bool InitApplication()
        {
            Bootstrapper bootstraper = new Bootstrapper();
            bootstraper.Run();

            // AppInfo is stored before ConnectToLicenseManager because that method reads it and
            // returns early when it is null, so reordering these lines would leave LoginUser
            // unset.
            AppService.GetInstance().AppInfo = AppInfo.ReadData();
            AppService.GetInstance().LoadDlls();
            ConnectToLicenseManager();
            // The method returns true whenever it gets here. A failure in the bootstrapper,
            // AppInfo reading or DLL loading surfaces as an exception rather than false, while
            // license failures are swallowed inside ConnectToLicenseManager.
            m_bAppInit = true;
            return true;
        }

        /// <summary>
        /// Read the floating license and validate its token for the login user.
        /// </summary>
        private static void ConnectToLicenseManager()
        {
            // Every exception in this block is swallowed, so a missing or unreadable license
            // leaves LoginUser unchanged and startup continues. A null service or a null AppInfo
            // simply ends the method early.
            try
            {
                if (AppService.GetInstance() == null)
                    return;

                AppInfo appInfo = AppService.GetInstance().AppInfo;
                if (appInfo == null)
                    return;

                if (LicenseService.GetInstance() == null)
                    return;

                // The floating license read replaces any previous LicenseInfo. LoginUser is set,
                // to whatever ValidateToken returns, only when a non-empty token is present.
                LicenseService.GetInstance().LicenseInfo = FloatingLicenseInfo.ReadData();
                if (LicenseService.GetInstance().LicenseInfo != null && !string.IsNullOrEmpty(LicenseService.GetInstance().LicenseInfo.Token))
                {
                    appInfo.LoginUser = LicenseService.GetInstance().ValidateToken(LicenseService.GetInstance().LicenseInfo.Token);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Initialize the process-scoped API session for an exact Water project folder.
        /// </summary>
        /// <param name="projectPath">The concurrency-safe Water project folder.</param>
        /// <param name="openActiveScenario">Whether to open the project's current scenario.</param>
        /// <returns>True if the Water session was initialized.</returns>
        public bool InitProject(string projectPath, bool openActiveScenario = true)
        {
            // Each project-level call checks m_bAppInit first, so InitApplication must have run on
            // this same instance.
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }

            AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null)
                return false;

            if (string.IsNullOrEmpty(projectPath))
                return false;
                                     
            // To avoid recover backups by default.
            if (projectPath.IndexOf("\\.backups") > 0)
            {
                // Example: C:\Proj\.backups\City.Water becomes C:\Proj\City.Water, so a path
                // pointing into the backups folder opens the live project instead. The check needs
                // an index above zero, so a path that begins with that segment is left unchanged.
                projectPath = projectPath.Replace("\\.backups", "");
            }

            // Sibling paths are derived from one input. For C:\Proj\City.Water the folder is
            // C:\Proj and the name is City, giving registration file C:\Proj\City.ATD, project key
            // C:\Proj\City and project path C:\Proj\City.Water, whatever extension the caller
            // passed.
            string projectFolder = Path.GetDirectoryName(projectPath);
            string projectName = Path.GetFileNameWithoutExtension(projectPath);
            string assetRegInfoPath = projectFolder + "\\" + projectName + ".ATD";
            AssetRegInfo assetRegInfo = File.Exists(assetRegInfoPath) ? AssetRegInfo.ReadData(assetRegInfoPath) : new AssetRegInfo();
            // A project without a registration file starts a new one; if the file cannot be read,
            // the project is not initialized.
            if (assetRegInfo == null)
                return false;
            // The registration becomes shared AssetService state, and its category is forced to
            // All on every init regardless of what the file held.
            AssetService.GetInstance().AssetRegInfo = assetRegInfo;

            AssetService.GetInstance().AssetRegInfo.AssetCategory = AssetCategory.All;

            ProjectService.GetInstance().SetProjectKey(projectFolder + "\\" + projectName);
            ProjectService.GetInstance().SetProjectPath(projectFolder + "\\" + projectName + ".Water");
            // Initialize and live-bind this API instance to exactly the requested project folder.
            BindProjectSession(ProjectService.GetInstance().GetProjectFolder(false));

            // The project flag is set before the scenario opens because OpenScenario throws unless
            // it is true. If OpenScenario then throws, the flag and the session binding both
            // remain set.
            m_bProjectInit = true;
            if (openActiveScenario)
            {
                // Open the current scenario specified in the asset registration file.
                string activeScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                // An empty ActiveScenario is passed through as is, and OpenScenario then records
                // it as Base.
                OpenScenario(activeScenario);
            }
            return true;
        }

        /// <summary>
        /// Open a Scenario
        /// </summary>
        /// <param name="scenarioName">Scenario name. Base will be used if this input is empty.</param>
        /// <returns>Open scenario data, and returns null if fails.</returns>
        public WaterModelInfo OpenScenario(String scenarioName = "")
        {
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }
            if (!m_bProjectInit)
            {
                throw new Exception("Project not initialized.");
            }

            // A model.run file in the asset data folder takes priority over the registered model
            // input. Only when it is absent is the input opened through OpenEPANET, with every run
            // flag false and empty output and break-asset arguments. If neither file exists, the
            // method throws Scenario not found.
            bool bOpened = false;
            // Use "model.run" in the asset data folder if existing.
            string modelRunPath = AssetService.GetInstance().GetModelRunPath(scenarioName, true);
            if (File.Exists(modelRunPath))
            {
                ModelService.GetInstance().ModelInfo = WaterModelInfo.ReadData(modelRunPath);
                bOpened = true;
            }
            else  // If no mode.run file, use the model file specified in the asset registration.
            {
                string modelPath = AssetService.GetInstance().GetModelPath(scenarioName, true);
                if(File.Exists(modelPath))
                {
                    ModelService.GetInstance().OpenEPANET(modelPath, false, false, false, false, false, "", "" );
                    bOpened = true;
                }
            }

            if (!bOpened)
            {
                throw new Exception("Scenario not found.");
            }
            // The active scenario is updated only after a model has loaded, so a failed open keeps
            // the previous name. An empty name is stored as Base.
            if (String.IsNullOrEmpty(scenarioName))
                AssetService.GetInstance().AssetRegInfo.ActiveScenario = "Base";
            else
                AssetService.GetInstance().AssetRegInfo.ActiveScenario = scenarioName;
            // Alternative data is applied to the freshly loaded model before any output is read.
            // Then the summary and time step 0 are refreshed from the scenario's existing output
            // file. Their false results, such as when there is no output file yet, are ignored,
            // and the model is still returned.
            AssetService.GetInstance().ReadAlternativeModelData(ModelService.GetInstance().ModelInfo);
            RefreshSummaryOutput();
            RefreshTimeStepOutput(0);
            return ModelService.GetInstance().ModelInfo;
        }
        

        /// <summary>
        /// Save the data registered for current scenario.
        /// </summary>
        /// <param name="bReCreateInpFile">Generate new inp file for SWMM if it's true.</param>
        /// <returns></returns>
        public bool SaveScenarioData(bool bReCreateInpFile = false)
        {
            // Delegates to the asset service; the flag passes through and selects whether input is
            // regenerated while saving.
            return AssetService.GetInstance().SaveActiveScenarioData(bReCreateInpFile);
        }

        #region Run Methods

        /// <summary>
        /// Run model.
        /// </summary>
        /// <returns></returns>
        public bool RunScenario(ref string statusMessage)
        {
            // Runs the main simulation only: no fire-flow, system-curve, capacity, group,
            // resilience or silent-run options, and work id 0. On success the summary and step 0
            // are reloaded from the new output so GetModelInfo reflects it; the refresh results do
            // not affect the returned value.
            bool bSucceed = RunWaterModel(ref statusMessage, false, false, false, 0, false, false, false, false, false);
            
            if (bSucceed)
            {
                RefreshSummaryOutput();
                RefreshTimeStepOutput(0);
            }
            return bSucceed;
        }

        #endregion

        /// <summary>
        /// Refresh Output Summary.
        /// </summary>
        /// <returns>True if succeeded; false if failed.</returns>
        private bool RefreshSummaryOutput()
        {
            // Reads from the active scenario's main output file, which has an empty suffix. A
            // missing file, a missing model or a failed read each return false without showing a
            // message, unlike RefreshTimeStepOutput, which reports binary read errors.
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }
            if (!m_bProjectInit)
            {
                throw new Exception("Project not initialized.");
            }

            // Return if ModelService not initialized.
            if (ModelService.GetInstance() == null)
                return false;

            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            string outputPath = AssetService.GetInstance().GetModelOutputPath(assetRegInfo.ActiveScenario, "", true);
            if(!File.Exists(outputPath))
            {
                return false;
            }

            WaterModelInfo modelData = ModelService.GetInstance().ModelInfo;
            if (modelData == null)
                return false;
            
            string errMsgs = "";
            if (!modelData.ReadOutputSummary(outputPath, ref errMsgs, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.WaterUnitInfos))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Refresh model data for given timestep with current scenario.
        /// </summary>
        /// <param name="timeStep">Time step to refresh.</param>
        /// <returns>True if successfully updated output; otherwise false.</returns>
        public bool RefreshOutput(int timeStep)
        {
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }
            if (!m_bProjectInit)
            {
                throw new Exception("Project not initialized.");
            }

            // Return if ModelService not initialized.
            if (ModelService.GetInstance() == null)
                return false;
            
            // Unlike RefreshTimeStepOutput, which returns false, a null model is an exception
            // here, so callers can tell an unloaded scenario apart from a missing output file.
            if (ModelService.GetInstance().ModelInfo == null)
            {
                throw new Exception("Model data is empty.");
            }

            return RefreshTimeStepOutput(timeStep);
        }

        /// <summary>
        /// Refresh output and save data to csv file.
        /// </summary>
        /// <param name="timeStep">Time step to refresh.</param>
        /// <param name="sPath">Folder path in which csv files are saved.If empty, use Asset folder.</param>
        /// <returns>True if exported successfully, false if failed.Error message will be set if failed.</returns>
        public bool ExportOutputToCSV(int timeStep, string sPath, bool bIncludeOutputSummary)
        {
            // This overload goes straight to RefreshTimeStepOutput without the init checks and
            // turns its false result into an exception. The init checks run afterwards in the
            // other overload.
            if(!RefreshTimeStepOutput(timeStep))
            {
                throw new Exception("Failed to refresh output.");
            }

            return ExportOutputToCSV(sPath, bIncludeOutputSummary);
        }

        /// <summary>
        /// Save data to csv file.
        /// </summary>
        /// <param name="sPath">Folder path in which csv files are saved.If empty, use Asset folder.</param>
        /// <returns>True if exported successfully, false if failed.Error message will be set if failed.</returns>
        public bool ExportOutputToCSV(string sPath, bool bIncludeOutputSummary)
        {
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }
            if (!m_bProjectInit)
            {
                throw new Exception("Project not initialized.");
            }

            // Return if ModelService not initialized.
            if (ModelService.GetInstance() == null)
                return false;

            WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
            if (modelInfo == null)
            {
                throw new Exception("Model data is empty.");
            }

            // An empty or null folder falls back to the asset data folder. The model info writes
            // the files and decides the returned result.
            string folderPath = sPath;
            if (string.IsNullOrEmpty(folderPath))
            {
                folderPath = AssetService.GetInstance().GetAssetDataPath(true);
            }

            return modelInfo.ExportOutputToCSV(folderPath, bIncludeOutputSummary);
        }

        /// <summary>
        /// Get model info data.
        /// </summary>
        /// <returns>WaterModelInfo if loaded; null if it is empty.</returns>
        public WaterModelInfo GetModelInfo()
        {
            // Returns the shared model, so it reflects whatever scenario was last opened or run
            // through the model service; it is null after ResetProject.
            if (ModelService.GetInstance() == null)
                return null;
            return ModelService.GetInstance().ModelInfo;
        }

        /// <summary>
        /// Bind the current API model session to a Water project without probing slots.
        /// </summary>
        /// <param name="projectFolder">The .Water connector folder to expose through the API.</param>
        public void BindProjectSession(string projectFolder)
        {
            // The folder is trimmed, made absolute and stripped of a trailing separator, so
            // C:\Proj\City.Water\ and " C:\Proj\City.Water" bind the same folder. A blank argument
            // or a folder that does not exist throws before any state changes.
            if (string.IsNullOrWhiteSpace(projectFolder))
                throw new ArgumentException("A water project folder is required.", nameof(projectFolder));

            string boundFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(projectFolder.Trim()));
            if (!Directory.Exists(boundFolder))
                throw new DirectoryNotFoundException("The water project folder does not exist.");

            // Capture the exact registration used for this model load, and do not require it to be active in another process.
            AssetRegInfo boundAssetRegInfo = AssetService.GetInstance()?.AssetRegInfo ??
                                            throw new InvalidOperationException("The active water project registration is not initialized.");
            // The registration is captured before the lock, and both fields are replaced together
            // under m_pProjectSessionGate. This way GetBoundProjectSession never pairs the folder
            // of one binding with the registration of another.
            lock (m_pProjectSessionGate)
            {
                m_sProjectFolder = boundFolder;
                m_pProjectRegInfo = boundAssetRegInfo;
            }
        }

        /// <summary>
        /// Clear the model API session binding.
        /// </summary>
        public void ClearProjectSession()
        {
            // Clearing leaves the folder empty and the registration null, which makes every UDF
            // method throw through GetBoundProjectSession until the next bind.
            lock (m_pProjectSessionGate)
            {
                m_sProjectFolder = string.Empty;
                m_pProjectRegInfo = null;
            }
        }

        /// <summary>
        /// Read the full UDF catalog from the process-bound .Water package.
        /// </summary>
        public IReadOnlyList<UDFZoneInfo> ReadUDFZones(bool includeSequenceResults = true)
        {
            // Align pipe filtering, valve labels, hydrant labels, and sequence results to one process binding.
            (string projectFolder, AssetRegInfo activeAssetRegInfo) = GetBoundProjectSession();
            // Zones are listed and read from the UDFData folder under the bound project, not from
            // whatever project AssetService currently points at. A null folder list gives an empty
            // result, and zones that read as null are dropped.
            string udfDataPath = Path.Combine(projectFolder, "UDFData");
            AssetService assetService = AssetService.GetInstance() ??
                                        throw new InvalidOperationException("The asset service is not initialized.");

            UDFZoneInfo[] zones = (assetService.GetUDFFolders(udfDataPath) ?? new List<string>())
                .Select(zoneName => assetService.GetUDFZoneInfo(udfDataPath, zoneName))
                .Where(zone => zone != null)
                .Select(zone => zone!)
                .ToArray();

            if (!includeSequenceResults)
                return zones;

            // Sequence results are loaded in place on the returned zone objects, one service call
            // per sequence. Zones whose sequence list is null are passed over.
            foreach (UDFZoneInfo zone in zones)
            {
                foreach (UDFSequenceInfo sequence in zone.Sequences ?? new List<UDFSequenceInfo>())
                {
                    sequence.SeqResults = assetService.GetUDFSequenceResult(udfDataPath, zone.Name, sequence.Name);
                }
            }

            return zones;
        }

        /// <summary>
        /// Materialize the map pipes referenced by the returned UDF sequences.
        /// </summary>
        public void PopulateUDFResultPipeResults(IReadOnlyCollection<UDFZoneInfo> zones, bool forceRefresh = false)
        {
            (string projectFolder, _) = GetBoundProjectSession();
            // The full UDFData path plus a trailing separator is the prefix every result file must
            // start with; without the separator a sibling folder such as UDFData2 would match.
            string udfDataPath = Path.GetFullPath(Path.Combine(projectFolder, "UDFData"));
            string udfDataPathPrefix = Path.TrimEndingDirectorySeparator(udfDataPath) + Path.DirectorySeparatorChar;

            foreach (UDFZoneInfo zone in zones)
            {
                // Null zones, zones without sequences or a name, and null or unnamed sequences are
                // skipped and keep whatever SeqResults they already had.
                if (zone?.Sequences == null || string.IsNullOrWhiteSpace(zone.Name))
                    continue;

                foreach (UDFSequenceInfo sequence in zone.Sequences)
                {
                    if (sequence == null || string.IsNullOrWhiteSpace(sequence.Name))
                        continue;

                    // Pipe IDs are trimmed and compared ordinally, so " P1" and "P1" count once
                    // but "p1" is distinct. SeqResults is replaced with an empty list before any
                    // early exit, so a sequence with no flushing pipes, a missing result file or a
                    // path outside UDFData ends with empty pipe results rather than earlier ones.
                    HashSet<string> requiredPipeIds = (sequence.GetFlushingPipes() ?? new List<string>())
                        .Where(id => !string.IsNullOrWhiteSpace(id))
                        .Select(id => id.Trim())
                        .ToHashSet(StringComparer.Ordinal);
                    sequence.SeqResults = new UDFSequenceResult
                    {
                        PipeResults = new List<UDFPipeResult>()
                    };
                    if (requiredPipeIds.Count == 0)
                        continue;

                    // Zone and sequence names are joined into a path and normalised. A name such
                    // as ..\x that lands outside UDFData fails the case-insensitive prefix check
                    // and is skipped like a missing file.
                    string resultPath = Path.GetFullPath(Path.Combine(udfDataPath, zone.Name, sequence.Name + ".json"));
                    if (!resultPath.StartsWith(udfDataPathPrefix, StringComparison.OrdinalIgnoreCase) || !File.Exists(resultPath))
                        continue;

                    // forceRefresh skips only the cache read; a fresh extraction is still written
                    // back and replaces the cache for later calls.
                    string selectionSignature = BuildUdfPipeResultSelectionSignature(sequence, requiredPipeIds);
                    string cachePath = BuildUdfPipeResultCachePath(projectFolder, zone.Name, sequence.Name);
                    if (!forceRefresh && TryReadUdfPipeResultCache(cachePath, resultPath, selectionSignature, out List<UDFPipeResult> cachedResults))
                    {
                        sequence.SeqResults.PipeResults = cachedResults;
                        continue;
                    }

                    // Extract only the required pipes from the original result file.
                    List<UDFPipeResult> extractedResults = ReadUDFResultPipes(resultPath, requiredPipeIds);
                    // Points are cleared before the cache write, so cached entries already lack
                    // geometry for pipes that do not render it, and a cache hit needs no second
                    // pass.
                    foreach (UDFPipeResult pipeResult in extractedResults)
                    {
                        // Geometry is useful only for hydraulics or aligned flushing points.  Trust the active project's
                        // authoritative geometry-mode result and drop spatial series once the pipe is not rendered.
                        if (!WaterUdfPipeGeometryClassifier.RequiresResultGeometry(sequence, pipeResult.AssetId))
                            pipeResult.Points = null;
                    }
                    sequence.SeqResults.PipeResults = extractedResults;
                    // Write failures are swallowed, so the sequence keeps the in-memory results
                    // whether or not the cache was updated.
                    TryWriteUdfPipeResultCache(cachePath, resultPath, selectionSignature, extractedResults);
                }
            }
        }

        /// <summary>
        /// Signature for only the map result pipes and the scalar flushing controls they draw.
        /// </summary>
        private static string BuildUdfPipeResultSelectionSignature(
            UDFSequenceInfo sequence,
            IReadOnlySet<string> flushingPipeIds)
        {
            // IDs are sorted ordinally so set order cannot change the hash, and then both hydrant
            // pipe values are appended trimmed, with null as empty. Example: {P2, P1} with
            // HydrantPipe " H1 " and no HydrantPipe2 joins P1, P2, H1 and an empty string with
            // newlines, hashed by SHA-256 to 64 uppercase hex characters. A change to either
            // hydrant pipe therefore misses the cache even when the pipe set is unchanged.
            string[] orderedSelection = flushingPipeIds.OrderBy(id => id, StringComparer.Ordinal)
                .Concat(new[]
                {
                    sequence.HydrantPipe?.Trim() ?? string.Empty,
                    sequence.HydrantPipe2?.Trim() ?? string.Empty
                })
                .ToArray();
            string source = string.Join("\n", orderedSelection);
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
        }

        /// <summary>
        /// Location of the derived cache, which never modifies the original UDF/Monte Carlo output.
        /// </summary>
        private static string BuildUdfPipeResultCachePath(string projectFolder, string zoneName, string sequenceName)
        {
            // Zone and sequence names are joined with a newline so that (ab, c) and (a, bc) hash
            // differently. Only the first 12 SHA-256 bytes are kept, giving a 24-character
            // lowercase hex file name under .aquaview/dashboard/udf-results in the bound project.
            string identity = zoneName + "\n" + sequenceName;
            string identityHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(identity)).Take(12).ToArray())
                .ToLowerInvariant();
            return Path.Combine(projectFolder, ".aquaview", "dashboard", "udf-results", identityHash + ".json");
        }

        /// <summary>
        /// Reuse an already materialized map-pipe result when its source file and requested asset IDs are unchanged.
        /// </summary>
        private static bool TryReadUdfPipeResultCache(
            string cachePath,
            string resultPath,
            string selectionSignature,
            out List<UDFPipeResult> pipeResults)
        {
            // The out list is never null; every false return leaves it as an empty list.
            pipeResults = new List<UDFPipeResult>();
            try
            {
                FileInfo sourceInfo = new FileInfo(resultPath);
                if (!sourceInfo.Exists || !File.Exists(cachePath))
                    return false;

                UdfPipeResultCacheEntry cache;
                // Reading under the static gate keeps the read from overlapping a cache
                // replacement made by this process; the lock does not cover other processes.
                lock (s_pUdfPipeResultCacheGate)
                {
                    cache = JsonConvert.DeserializeObject<UdfPipeResultCacheEntry>(File.ReadAllText(cachePath));
                }
                // The entry is used only if its version equals UdfPipeResultCacheVersion, its
                // stored length and UTC write ticks equal the result file's current values, and
                // its signature matches exactly. Any difference counts as a miss, and so does a
                // JSON or IO exception.
                if (cache == null ||
                    cache.Version != UdfPipeResultCacheVersion ||
                    cache.SourceLength != sourceInfo.Length ||
                    cache.SourceLastWriteTimeUtcTicks != sourceInfo.LastWriteTimeUtc.Ticks ||
                    !string.Equals(cache.SelectionSignature, selectionSignature, StringComparison.Ordinal))
                {
                    return false;
                }

                // A matching entry with null PipeResults yields an empty list and still counts as
                // a hit.
                pipeResults = cache.PipeResults ?? new List<UDFPipeResult>();
                return true;
            }
            catch
            {
                pipeResults = new List<UDFPipeResult>();
                return false;
            }
        }

        /// <summary>
        /// Serialises outside the lock, then, under the static gate, writes a uniquely named
        /// temporary file and moves it over the target with overwrite, so readers in this process
        /// see either the old file or the new complete one. The source stamp is taken from the
        /// result file at write time.
        /// </summary>
        private static void TryWriteUdfPipeResultCache(
            string cachePath,
            string resultPath,
            string selectionSignature,
            List<UDFPipeResult> pipeResults)
        {
            string tempPath = null;
            try
            {
                FileInfo sourceInfo = new FileInfo(resultPath);
                if (!sourceInfo.Exists)
                    return;

                string cacheDirectory = Path.GetDirectoryName(cachePath);
                Directory.CreateDirectory(cacheDirectory);
                tempPath = cachePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
                UdfPipeResultCacheEntry cache = new UdfPipeResultCacheEntry
                {
                    Version = UdfPipeResultCacheVersion,
                    SourceLength = sourceInfo.Length,
                    SourceLastWriteTimeUtcTicks = sourceInfo.LastWriteTimeUtc.Ticks,
                    SelectionSignature = selectionSignature,
                    PipeResults = pipeResults
                };
                string serializedCache = JsonConvert.SerializeObject(cache, Formatting.None);
                lock (s_pUdfPipeResultCacheGate)
                {
                    File.WriteAllText(tempPath, serializedCache);
                    File.Move(tempPath, cachePath, true);
                }
                // Clearing tempPath marks success, so the finally block deletes only a temporary
                // file left behind by a failed write or move.
                tempPath = null;
            }
            catch
            {
                // Cache writes are opportunistic; failures fall back to extracting from the original result file.
            }
            finally
            {
                if (!string.IsNullOrWhiteSpace(tempPath))
                {
                    try { File.Delete(tempPath); } catch { }
                }
            }
        }

        /// <summary>
        /// Stream a PipeResults array and deserialize only the flushing pipes required by Water.
        /// </summary>
        private static List<UDFPipeResult> ReadUDFResultPipes(string resultPath, IReadOnlySet<string> flushingPipeIds)
        {
            // The scan stops at the first property named PipeResults, matched ignoring case at any
            // nesting depth. If its value is not an array, or once that array ends, no later
            // PipeResults property is read.
            List<UDFPipeResult> pipeResults = new List<UDFPipeResult>();
            try
            {
                using StreamReader streamReader = File.OpenText(resultPath);
                using var reader = new JsonTextReader(streamReader)
                {
                    CloseInput = false
                };

                // Do not build a JValue tree for PipeCT/PipeSF/etc.  Those streaming per-pipe results can be huge.
                while (reader.Read())
                {
                    if (reader.TokenType != JsonToken.PropertyName || !string.Equals(Convert.ToString(reader.Value), nameof(UDFSequenceResult.PipeResults), StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (!reader.Read() || reader.TokenType != JsonToken.StartArray)
                        break;

                    // Each array object is deserialized into a UDFPipeResult and kept only if its
                    // trimmed AssetId is in the requested set. Non-matching objects are discarded
                    // at once, so the list grows only with the requested pipes.
                    JsonSerializer serializer = JsonSerializer.CreateDefault();
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.EndArray)
                            break;

                        // Skip scalar/date array entries defensively; PipeResults normally contains objects only.
                        if (reader.TokenType != JsonToken.StartObject)
                        {
                            // A non-object entry is skipped whole, including any nested content,
                            // so the reader is positioned at the next entry.
                            reader.Skip();
                            continue;
                        }

                        UDFPipeResult pipeResult = serializer.Deserialize<UDFPipeResult>(reader);
                        if (pipeResult != null &&
                            !string.IsNullOrWhiteSpace(pipeResult.AssetId) &&
                            flushingPipeIds.Contains(pipeResult.AssetId.Trim()))
                        {
                            pipeResults.Add(pipeResult);
                        }
                    }
                    break;
                }
            }
            catch
            {
                // Any read or parse error discards what was gathered and returns an empty list, so
                // a truncated file yields no pipes rather than a partial set.
                return new List<UDFPipeResult>();
            }

            return pipeResults;
        }

        /// <summary>
        /// Read a UDF zone settings file from the process-bound project's UDFData folder.
        /// </summary>
        public UDFZoneInfo ReadUDFZone(string zoneName)
        {
            // The zone name is validated and resolved against the bound project before any file
            // access. A missing Settings.zone or a JSON null gives null, while malformed JSON
            // throws from the deserializer.
            string zonePath = ResolveUDFZoneFolder(zoneName);
            string settingsPath = Path.Combine(zonePath, "Settings.zone");
            if (!File.Exists(settingsPath))
                return null;

            string json = File.ReadAllText(settingsPath);
            UDFZoneInfo zone = JsonConvert.DeserializeObject<UDFZoneInfo>(json);
            if (zone == null)
                return null;

            // The stored name is replaced by the requested folder name, and each sequence's
            // parameters are resized after loading.
            zone.Name = zoneName;
            foreach (UDFSequenceInfo sequence in zone.Sequences ?? new List<UDFSequenceInfo>())
            {
                sequence.ResizeParameters();
            }
            return zone;
        }

        /// <summary>
        /// Save a UDF zone definition to the active project's UDFData folder.
        /// </summary>
        public void SaveUDFZone(UDFZoneInfo zone)
        {
            ArgumentNullException.ThrowIfNull(zone);
            // The zone's own Name selects the folder, so it must pass the same validation as
            // ReadUDFZone; the folder is created if missing.
            string zonePath = ResolveUDFZoneFolder(zone.Name);
            Directory.CreateDirectory(zonePath);
            string targetPath = Path.Combine(zonePath, "Settings.zone");
            string temporaryPath = targetPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                // Serialize the completed zone object, not the live collection, so existing readers
                // never observe a half-written Settings.zone while a sequence is being added.
                string json = JsonConvert.SerializeObject(zone);
                File.WriteAllText(temporaryPath, json);
                // After a successful move the temporary file is gone, so the finally cleanup
                // removes it only when writing or moving failed, and the exception still
                // propagates.
                File.Move(temporaryPath, targetPath, true);
            }
            finally
            {
                if (File.Exists(temporaryPath))
                    File.Delete(temporaryPath);
            }
        }

        /// <summary>
        /// Resolve a UDF zone folder without allowing caller-supplied path traversal.
        /// </summary>
        private string ResolveUDFZoneFolder(string zoneName)
        {
            // A name equal to its own file-name part contains no directory separators, so a\b is
            // rejected here. A name such as .. passes this test but normalises to the parent of
            // UDFData and fails the prefix check below.
            if (string.IsNullOrWhiteSpace(zoneName) || !string.Equals(Path.GetFileName(zoneName), zoneName, StringComparison.Ordinal))
            {
                throw new ArgumentException("A valid UDF zone name is required.", nameof(zoneName));
            }

            (string projectFolder, _) = GetBoundProjectSession();
            string udfDataPath = Path.GetFullPath(Path.Combine(projectFolder, "UDFData"));
            string zonePath = Path.GetFullPath(Path.Combine(udfDataPath, zoneName));
            // Adding the separator to the prefix stops a sibling such as UDFData2 from matching.
            // It also rejects "." because that resolves to UDFData itself, which has no trailing
            // separator.
            string prefix = Path.TrimEndingDirectorySeparator(udfDataPath) + Path.DirectorySeparatorChar;
            if (!zonePath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The UDF zone path is outside the active project.");
            }

            return zonePath;
        }

        /// <summary>
        /// Get process-bound, cached network geometry directly from the mapped ArcGIS asset layers.
        /// </summary>
        /// <param name="pipeIds">Only distribution pipe IDs referenced by UDF sequences.</param>
        /// <param name="valveIds">Only valve IDs returned by the current UDF sequences.</param>
        /// <param name="hydrantIds">Only hydrant IDs returned by the current UDF sequences.</param>
        /// <returns>One result per operational water asset type, never falling back to a subset pipe cache.</returns>
        public object[] ReadUDFOperationalNetworkAssets(
            IReadOnlyCollection<string> pipeIds,
            IReadOnlyCollection<string> valveIds,
            IReadOnlyCollection<string> hydrantIds,
            bool forceRefresh = false)
        {
            // Both inclusion flags are on, so pipes, valves, hydrants and catch basins are all
            // considered. Each is still dropped later if its layer or ID field is not configured.
            return ReadUDFOperationalNetworkAssetsCore(pipeIds, valveIds, hydrantIds, forceRefresh, true, true);
        }

        /// <summary>
        /// Read only pipe, valve, and hydrant network geometry, leaving catch basins to a later request.
        /// </summary>
        public object[] ReadUDFCoreOperationalNetworkAssets(
            IReadOnlyCollection<string> pipeIds,
            IReadOnlyCollection<string> valveIds,
            IReadOnlyCollection<string> hydrantIds,
            bool forceRefresh = false)
        {
            // Catch basins are excluded, so no missing-layer diagnostic is logged for them.
            return ReadUDFOperationalNetworkAssetsCore(pipeIds, valveIds, hydrantIds, forceRefresh, true, false);
        }

        /// <summary>
        /// Read only catch basins in the coordinate order expected by monitoring-station alignment.
        /// </summary>
        public object[] ReadUDFCatchBasinNetworkAssets(bool forceRefresh = false)
        {
            // The ID lists are empty and core assets are excluded, so only the catch-basin entry
            // can be returned. It uses OBJECTID and no where clause, reading every feature of the
            // configured layer.
            return ReadUDFOperationalNetworkAssetsCore(
                Array.Empty<string>(),
                Array.Empty<string>(),
                Array.Empty<string>(),
                forceRefresh,
                false,
                true);
        }

        /// <summary>
        /// Builds one tuple per asset kind (id, label, asset type, geometry kind, layer, ID field,
        /// where clause) and returns an anonymous object for each tuple that survives the filters.
        /// The bound session is read once, so all returned layers come from the same project and
        /// registration.
        /// </summary>
        private object[] ReadUDFOperationalNetworkAssetsCore(
            IReadOnlyCollection<string> pipeIds,
            IReadOnlyCollection<string> valveIds,
            IReadOnlyCollection<string> hydrantIds,
            bool forceRefresh,
            bool includeCoreAssets,
            bool includeCatchBasins)
        {
            (string projectFolder, AssetRegInfo assetRegInfo) = GetBoundProjectSession();
            ArcGisNetworkGeometrySource source = new ArcGisNetworkGeometrySource();
            LayerMappingInfo pipeLayer = assetRegInfo.GetPipeLayerMappingInfo();

            // ID clauses are built even for empty ID lists, where they become 1=0, so valves or
            // hydrants with no requested IDs query no features. A configured base valve or hydrant
            // clause is ANDed with the ID filter.
            var definitions = new[]
            {
                (
                    "water-udf-source-pipe",
                    "UDF Pipe Source",
                    (int?)AssetType.DistributionPipe,
                    "line",
                    pipeLayer?.LayerName ?? string.Empty,
                    pipeLayer?.IDField ?? string.Empty,
                    BuildUDFIdWhereClause(pipeLayer?.IDField ?? string.Empty, pipeIds)
                ),
                (
                    "water-udf-source-valve",
                    "UDF Valve Source",
                    (int?)AssetType.Valve,
                    "point",
                    assetRegInfo.GetUDFValveLayer(),
                    assetRegInfo.GetUDFValveIDField(),
                    CombineUDFWhereClauses(
                        assetRegInfo.GetUDFValveWhereClause(),
                        BuildUDFIdWhereClause(assetRegInfo.GetUDFValveIDField(), valveIds))
                ),
                (
                    "water-udf-source-hydrant",
                    "UDF Hydrant Source",
                    (int?)AssetType.Hydrant,
                    "point",
                    assetRegInfo.GetUDFHydrantLayer(),
                    assetRegInfo.GetUDFHydrantIDField(),
                    CombineUDFWhereClauses(
                        assetRegInfo.GetUDFHydrantWhereClause(),
                        BuildUDFIdWhereClause(assetRegInfo.GetUDFHydrantIDField(), hydrantIds))
                ),
                (
                    "water-udf-catchbasins",
                    "Catch Basins",
                    (int?)null,
                    "point",
                    assetRegInfo.UDFOptions?.CatchbasinLayer ?? string.Empty,
                    "OBJECTID",
                    string.Empty
                )
            };
            // The skip is logged only when catch basins were requested; the entry itself is
            // removed by the layer check below.
            if (includeCatchBasins && string.IsNullOrWhiteSpace(assetRegInfo.UDFOptions?.CatchbasinLayer))
            {
                LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-operational-asset-skipped", new
                {
                    assetId = "water-udf-catchbasins",
                    reason = "Catch Basin layer is not configured."
                });
            }

            // Filters in order: without core assets only the catch-basin entry remains, without
            // catch basins that entry is removed, and any entry lacking a layer name or ID field
            // is dropped. The pipe entry takes its geometry from the cached pipe file rather than
            // ArcGIS, so its layer and ID field only decide whether it appears. isCached is false
            // for every entry.
            return definitions
                .Where(definition => includeCoreAssets || string.Equals(definition.Item1, "water-udf-catchbasins", StringComparison.OrdinalIgnoreCase))
                .Where(definition => includeCatchBasins || !string.Equals(definition.Item1, "water-udf-catchbasins", StringComparison.OrdinalIgnoreCase))
                .Where(definition =>
                    !string.IsNullOrWhiteSpace(definition.Item5) &&
                    !string.IsNullOrWhiteSpace(definition.Item6))
                .Select(definition => new
                {
                    id = definition.Item1,
                    label = definition.Item2,
                    isCached = false,
                    geometryKind = definition.Item4,
                    geometry = string.Equals(definition.Item1, "water-udf-source-pipe", StringComparison.OrdinalIgnoreCase)
                        ? ReadUDFFilteredCachedPipeGeoJson(projectFolder, pipeIds)
                        : ReadUDFOperationalGeoJson(
                            source,
                            definition.Item1,
                            definition.Item3,
                            definition.Item2,
                            definition.Item5,
                            definition.Item6,
                            definition.Item7,
                            projectFolder,
                            forceRefresh)
                })
                .ToArray();
        }

        /// <summary>
        /// Returns only the features of the full cached network whose IDs were requested. Example:
        /// requesting P1, P2 and P3 against a cache holding P1 and P3 returns two features and logs
        /// missingCount 1. IDs are trimmed and compared ordinally, and a feature repeated in the
        /// cache is returned each time but counted once.
        /// </summary>
        private static string ReadUDFFilteredCachedPipeGeoJson(string projectFolder, IReadOnlyCollection<string> pipeIds)
        {
            // Reuse the same verified full pipe network that renders the map.  The requested set is used
            // only as an identity condition, never as the boundary of the rendered network.
            HashSet<string> requestedIds = pipeIds
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Select(id => id.Trim())
                .ToHashSet(StringComparer.Ordinal);
            // With no usable IDs there is no file read and no log entry.
            if (requestedIds.Count == 0)
                return EmptyUDFFeatureCollection();

            string pipeCachePath = Path.Combine(
                projectFolder,
                ".aquaview",
                "dashboard",
                "network",
                "water-pipe.geojson");
            try
            {
                if (!File.Exists(pipeCachePath))
                {
                    LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-pipe-base-cache-missing", new
                    {
                        assetId = "water-udf-source-pipe",
                        cachePath = pipeCachePath,
                        requestedCount = requestedIds.Count
                    });
                    return EmptyUDFFeatureCollection();
                }

                JObject cache = JObject.Parse(File.ReadAllText(pipeCachePath));
                // A cache without a features array returns an empty collection without a
                // diagnostic entry.
                if (cache["features"] is not JArray sourceFeatures)
                    return EmptyUDFFeatureCollection();

                HashSet<string> matchedIds = new HashSet<string>(StringComparer.Ordinal);
                JArray features = new JArray();
                foreach (JObject feature in sourceFeatures.OfType<JObject>())
                {
                    string pipeId = ReadUDFGeoJsonFeatureId(feature);
                    if (!requestedIds.Contains(pipeId))
                        continue;

                    // Separate feature/properties objects keep the returned network read-only.
                    features.Add(feature.DeepClone());
                    matchedIds.Add(pipeId);
                }

                LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-pipe-base-cache-filter", new
                {
                    assetId = "water-udf-source-pipe",
                    cachePath = pipeCachePath,
                    requestedCount = requestedIds.Count,
                    featureCount = matchedIds.Count,
                    missingCount = requestedIds.Count - matchedIds.Count
                });
                return new JObject
                {
                    ["type"] = "FeatureCollection",
                    ["features"] = features
                }.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                // Parse and IO errors are logged with the exception type and message, and an empty
                // collection is returned so the caller still gets valid GeoJSON.
                LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-pipe-base-cache-error", new
                {
                    assetId = "water-udf-source-pipe",
                    cachePath = pipeCachePath,
                    exceptionType = ex.GetType().FullName,
                    message = ex.Message
                });
                return EmptyUDFFeatureCollection();
            }
        }

        /// <summary>
        /// Tries the property names in a fixed order and returns the first non-empty trimmed value.
        /// With AssetID set to spaces and PipeID P7, the result is P7. Lookups are exact-case, and
        /// a feature without a properties object gets an empty ID, which never matches because
        /// blank IDs are removed from the requested set.
        /// </summary>
        private static string ReadUDFGeoJsonFeatureId(JObject feature)
        {
            JObject properties = feature["properties"] as JObject;
            if (properties == null)
                return string.Empty;

            foreach (string propertyName in new[] { "assetId", "AssetID", "AssetId", "PipeID", "ID", "id" })
            {
                string value = properties[propertyName]?.ToString()?.Trim() ?? string.Empty;
                if (!string.IsNullOrEmpty(value))
                    return value;
            }

            return string.Empty;
        }

        /// <summary>
        /// This is the same empty-collection text that ReadUDFOperationalGeoJson returns when
        /// nothing is available.
        /// </summary>
        private static string EmptyUDFFeatureCollection() =>
            "{\"type\":\"FeatureCollection\",\"features\":[]}";

        /// <summary>
        /// Return the exact project and registration captured by InitProject or standalone setup.
        /// </summary>
        private (string ProjectFolder, AssetRegInfo AssetRegInfo) GetBoundProjectSession()
        {
            // Reads both fields under the lock that BindProjectSession and ClearProjectSession
            // write with. It throws until a bind has happened, and again after a clear.
            lock (m_pProjectSessionGate)
            {
                if (string.IsNullOrWhiteSpace(m_sProjectFolder) || m_pProjectRegInfo == null)
                    throw new InvalidOperationException("The Water API project session is not initialized.");
                return (m_sProjectFolder, m_pProjectRegInfo);
            }
        }

        /// <summary>
        /// Build a deterministic SQL filter from bounded Water ID chunks.
        /// </summary>
        private static string BuildUDFIdWhereClause(string idField, IReadOnlyCollection<string> ids)
        {
            // Example: field FACILITYID with IDs P1, O'Neil and a blank gives FACILITYID IN
            // ('P1','O''Neil'). Quotes are doubled, blanks are skipped and IDs are not trimmed. A
            // blank field name, an empty list or a list of only blanks gives 1=0, which matches no
            // rows.
            if (string.IsNullOrWhiteSpace(idField) || ids.Count == 0)
                return "1=0";

            string[] literals = ids
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Select(id => "'" + id.Replace("'", "''") + "'")
                .ToArray();
            return literals.Length == 0 ? "1=0" : idField + " IN (" + string.Join(",", literals) + ")";
        }

        /// <summary>
        /// Conjoin server geometry and explicit metadata clauses without losing intentional boundaries.
        /// </summary>
        private static string CombineUDFWhereClauses(params string[] clauses)
        {
            // Blank clauses are dropped, and each remaining one is trimmed and parenthesised
            // before joining. STATUS=1 and ID IN ('V1') become (STATUS=1) AND (ID IN ('V1')), so
            // an OR inside a base clause cannot widen the ID filter. With no usable clauses the
            // result is an empty string.
            string[] usable = clauses
                .Where(clause => !string.IsNullOrWhiteSpace(clause))
                .Select(clause => "(" + clause.Trim() + ")")
                .ToArray();
            return usable.Length == 0 ? string.Empty : string.Join(" AND ", usable);
        }

        /// <summary>
        /// Resolves one asset kind to GeoJSON in this order: a cache file whose name is built from
        /// the asset ID, a field marker and a hash of layer, ID field and where clause; otherwise a
        /// live ArcGIS query; then the same cache as a fallback; and finally an empty collection.
        /// </summary>
        private static string ReadUDFOperationalGeoJson(
            ArcGisNetworkGeometrySource source,
            string assetId,
            int? assetType,
            string label,
            string layerName,
            string idField,
            string whereClause,
            string projectFolder,
            bool forceRefresh = false)
        {
            // Read fields actually rendered/interpreted by valve and hydrant consumers. The isolated 2.0
            // cache ID prevents a pre-field-contract worker candidate from being trusted.
            bool includeUDFGisFields =
                string.Equals(assetId, "water-udf-source-valve", StringComparison.Ordinal) ||
                string.Equals(assetId, "water-udf-source-hydrant", StringComparison.Ordinal) ||
                string.Equals(assetId, "water-udf-catchbasins", StringComparison.Ordinal);
            string cacheIdentity = BuildUDFOperationalCacheIdentity(layerName, idField, whereClause);
            // Example file name: water-udf-source-valve-gis-fields-v2- followed by 16 hex
            // characters and .geojson. The where clause holds the requested IDs, so each distinct
            // ID set gets its own cache file.
            string cachePath = Path.Combine(
                projectFolder,
                ".aquaview",
                "dashboard",
                "network",
                assetId + (includeUDFGisFields ? "-gis-fields-v2" : "") + "-" + cacheIdentity + ".geojson");

            // forceRefresh bypasses only this first read. The cache is still used as a fallback
            // below if the live query fails or returns no features.
            if (!forceRefresh && TryReadUDFOperationalCache(cachePath, out string cachedGeoJson))
            {
                LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-operational-cache-hit", new
                {
                    assetId,
                    layerName,
                    cachePath,
                    featureCount = ReadGeoJsonFeatureCount(cachedGeoJson)
                });
                return cachedGeoJson;
            }

            LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-operational-cache-miss", new
            {
                assetId,
                layerName,
                cachePath,
                forceRefresh
            });
            try
            {
                // The numeric extent and scale arguments and the dashboard context are fixed
                // values passed as they stand, and a null where clause is sent as empty. Source
                // attributes and a complete result are requested only when the asset ID carries
                // the field marker.
                NetworkGeometryRequest request = new NetworkGeometryRequest(
                    assetId,
                    assetType,
                    label,
                    "point",
                    layerName,
                    idField,
                    string.Empty,
                    whereClause ?? string.Empty,
                    -180d,
                    -85d,
                    180d,
                    85d,
                    18d,
                    "dashboard")
                {
                    IncludeSourceAttributes = includeUDFGisFields,
                    RequireComplete = includeUDFGisFields
                };
                // The asynchronous read is waited on synchronously with no cancellation token, so
                // the caller blocks until the query ends.
                string geoJson = source
                    .ReadGeoJsonAsync(request, CancellationToken.None)
                    .GetAwaiter()
                    .GetResult();
                // Only a result with at least one feature is cached and returned. An empty result
                // falls through to the cache fallback, so an earlier non-empty cache is not
                // replaced by an empty one.
                if (HasGeoJsonFeatures(geoJson))
                {
                    TryWriteUDFOperationalCache(cachePath, geoJson, assetId, layerName, projectFolder);
                    return geoJson;
                }
            }
            catch (Exception ex)
            {
                LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-operational-read-error", new
                {
                    assetId,
                    layerName,
                    exceptionType = ex.GetType().FullName,
                    message = ex.Message
                });
            }

            // This is also reached after forceRefresh, so a forced refresh that fails or finds
            // nothing still returns the previously cached features.
            if (TryReadUDFOperationalCache(cachePath, out string fallbackGeoJson))
            {
                LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-operational-cache-fallback", new
                {
                    assetId,
                    layerName,
                    cachePath,
                    featureCount = ReadGeoJsonFeatureCount(fallbackGeoJson)
                });
                return fallbackGeoJson;
            }

            LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-operational-empty-result", new
            {
                assetId,
                layerName,
                cachePath
            });
            return "{\"type\":\"FeatureCollection\",\"features\":[]}";
        }

        /// <summary>
        /// Writes through a uniquely named temporary file in the cache folder and moves it over the
        /// target with overwrite. It logs the feature count on success and the exception on
        /// failure. Unlike the pipe-result cache, no lock is taken here.
        /// </summary>
        private static void TryWriteUDFOperationalCache(
            string cachePath,
            string geoJson,
            string assetId,
            string layerName,
            string projectFolder)
        {
            string temporaryPath = null;
            try
            {
                string cacheDirectory = Path.GetDirectoryName(cachePath);
                Directory.CreateDirectory(cacheDirectory);
                temporaryPath = Path.Combine(cacheDirectory, Path.GetFileName(cachePath) + "." +
                    Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(temporaryPath, geoJson);
                File.Move(temporaryPath, cachePath, true);
                // Clearing the temporary path marks the move as done, so the finally block skips
                // deletion.
                temporaryPath = null;
                LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-operational-cache-write", new
                {
                    assetId,
                    layerName,
                    cachePath,
                    featureCount = ReadGeoJsonFeatureCount(geoJson)
                });
            }
            catch (Exception ex)
            {
                LogUDFOperationalNetworkDiagnostic(projectFolder, "udf-operational-cache-write-error", new
                {
                    assetId,
                    layerName,
                    cachePath,
                    exceptionType = ex.GetType().FullName,
                    message = ex.Message
                });
            }
            finally
            {
                // Avoid leaving orphan temporary files when the atomic replace did not complete.
                if (!string.IsNullOrWhiteSpace(temporaryPath))
                {
                    try { File.Delete(temporaryPath); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Hashes layer, ID field and where clause joined by newlines and keeps the first 8 SHA-256
        /// bytes as 16 lowercase hex characters. Any change to those three inputs, including a
        /// different ID list, gives a different cache file.
        /// </summary>
        private static string BuildUDFOperationalCacheIdentity(string layerName, string idField, string whereClause)
        {
            string source = string.Join("\n", new[] { layerName, idField, whereClause });
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(source));
            return Convert.ToHexString(hash.AsSpan(0, 8)).ToLowerInvariant();
        }

        /// <summary>
        /// Returns true only for a readable file with a non-empty features array, so a cached empty
        /// collection counts as a miss. When the file reads but has no features, the out value
        /// still holds its text.
        /// </summary>
        private static bool TryReadUDFOperationalCache(string cachePath, out string geoJson)
        {
            geoJson = string.Empty;
            try
            {
                if (!File.Exists(cachePath))
                    return false;

                geoJson = File.ReadAllText(cachePath);
                return HasGeoJsonFeatures(geoJson);
            }
            catch
            {
                geoJson = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// True only when the text parses as a JSON object whose features value is an array with at
        /// least one entry. Blank text, a top-level array or invalid JSON all give false.
        /// </summary>
        private static bool HasGeoJsonFeatures(string geoJson)
        {
            if (string.IsNullOrWhiteSpace(geoJson))
                return false;

            try
            {
                JObject payload = JObject.Parse(geoJson);
                return payload["features"] is JArray features && features.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Used only for log fields, so a parse failure counts as 0 instead of throwing.
        /// </summary>
        private static int ReadGeoJsonFeatureCount(string geoJson)
        {
            try
            {
                JObject payload = JObject.Parse(geoJson);
                return payload["features"] is JArray features ? features.Count : 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Appends one JSON line per event, holding a UTC timestamp, the event name and the details
        /// object, to aquaview-dashboard-network.log under .aquaview/dashboard in the given
        /// project. The static lock serialises appends from every instance in this process.
        /// </summary>
        private static void LogUDFOperationalNetworkDiagnostic(
            string projectFolder,
            string eventName,
            object details)
        {
            try
            {
                string projectLogPath = Path.Combine(projectFolder, ".aquaview", "dashboard", "aquaview-dashboard-network.log");
                Directory.CreateDirectory(Path.GetDirectoryName(projectLogPath));
                string record = JsonConvert.SerializeObject(new
                {
                    timestamp = DateTime.UtcNow,
                    eventName,
                    details
                });
                lock (s_pUdfOperationalDiagnosticGate)
                {
                    File.AppendAllText(projectLogPath, record + Environment.NewLine);
                }
            }
            catch
            {
                // Diagnostics must not make a recoverable sequence-card preview fail.
            }
        }
        #endregion

        #region Reset Methods
        /// <summary>
        /// Reset project data of API.
        /// </summary>
        public void ResetProject()
        {
            // Clears the asset service, telemetry and both model objects, then the session binding
            // and the project flag. After this, UDF calls and project-level calls fail until
            // InitProject runs again; m_bAppInit is kept.
            AssetService assetService = AssetService.GetInstance();
            if (assetService != null)
            {
                assetService.Reset();
            }

            ModelService modelservice = ModelService.GetInstance();
            if(modelservice != null)
            {
                modelservice.ResetTelemetryData();
                ModelService.GetInstance().ModelInfo = null;
                ModelService.GetInstance().SWMMModelInfo = null;
            }
            ClearProjectSession();
            m_bProjectInit = false;
        }

        /// <summary>
        /// Reset application data of API.
        /// </summary>
        public void ResetApplication()
        {
            // Only the application flag is cleared. m_bProjectInit and the session binding are
            // left as they are, so ResetProject is needed separately to drop project state.
            AppService.GetInstance().UnloadDlls();
            m_bAppInit = false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Refresh output data fro API.
        /// </summary>
        /// <param name="timeStep">Time step to refresh.</param>
        /// <returns>True if successfully updated output; otherwise false.</returns>
        private bool RefreshTimeStepOutput(int nTimeStepIndex)
        {
            // Return if ModelService not initialized.
            if (ModelService.GetInstance() == null)
                return false;
            // Reads the active scenario's main output. A missing file or a missing model returns
            // false silently, while a failed binary read shows its error messages and returns
            // false.
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            string sPath = AssetService.GetInstance().GetModelOutputPath(assetRegInfo.ActiveScenario, "", true);

            // Return if there is no model data.
            if (!File.Exists(sPath))
            {
                return false;
            }

            WaterModelInfo modelData = ModelService.GetInstance().ModelInfo;
            if (modelData == null)
                return false;
            // The same error string is passed to the binary, multi-trace and report reads.
            string errMsgs = "";
            if (!modelData.ReadOutputBinary(sPath, nTimeStepIndex, ref errMsgs, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.WaterUnitInfos))
            {
                ServiceModule.ShowMsg(errMsgs, MessageCategory.Error);
                return false;
            }

            // Read multi-trace results; a missing multi-trace file is not an error.
            string multiTracePath = AssetService.GetInstance().GetModelMultiTraceOutputPath(assetRegInfo.ActiveScenario);
            // A multi-trace failure is shown only when it produced a message, and it never changes
            // the result.
            if (!modelData.ReadOutputMultiTraceResults(multiTracePath, nTimeStepIndex, ref errMsgs))
            {
                if (!string.IsNullOrEmpty(errMsgs))
                    ServiceModule.ShowMsg(errMsgs, MessageCategory.Error);
            }

            // For EPANET network, read additional report2 file for PRECSIOUR and
            // PRESAVE result data.
            string rpt2Path = "";
            // The report path replaces .out with .rpt2 wherever it appears, so C:\Proj\Base.out
            // becomes C:\Proj\Base.rpt2. A failed report read is shown, but the method still
            // returns true.
            rpt2Path = sPath.Replace(".out", ".rpt2");
            if (File.Exists(rpt2Path))
            {
                if (!modelData.ReadAdditionReportTimeStep(rpt2Path, nTimeStepIndex, ref errMsgs, false, assetRegInfo.WaterUnitInfos))
                {
                    ServiceModule.ShowMsg(errMsgs, MessageCategory.Error);
                }
            }

            return true;
        }

        /// <summary>
        /// Run Water model.
        /// </summary>
        /// <param name="bForceFireflowRun">Force firelow run if it's true.</param>
        /// <param name="bForceRunSystemCurve">Force run system curve if it's true.</param>
        /// <param name="bForceRunFFCapacityCurve">Force fire flow capcacity run if it's true.</param>
        /// <param name="nWKid">Work id as a currenct web process id for fire flow analysis.</param>
        private bool RunWaterModel(ref string returnMessage, bool bForceFireflowRun = false,
            bool bForceRunSystemCurve = false, bool bForceRunFFCapacityCurve = false, int nWKid = 0,
            bool bSilenceRun = false, bool bSkipMainSim = false,
            bool bRunSimuFF = false, bool bRunGroupFF = false,
            bool bRunResilence = false)
        {
            // bModelRun stays false on every early exit and in the catch block, which turns any
            // exception into the returned message. It becomes true only after OpenEPANET reports
            // success.
            bool bModelRun = false;
            try
            {
                if (AssetService.GetInstance() == null)
                    return false;

                // The engine check comes before any path lookup, so a missing engine gives a
                // message without touching scenario data.
                if (!AppService.GetInstance().HasEngineDllLoaded())
                {
                    returnMessage = "Error: engine dll hasn't been loaded.";
                    return false;
                }
                AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
                
                // Get model path.
                string scenarioName = assetRegInfo.ActiveScenario;

                string modelPath = AssetService.GetInstance().GetModelPath(scenarioName,true);


                if (string.IsNullOrEmpty(modelPath))
                {
                    // An empty model path yields a message naming the scenario, unless the
                    // scenario is empty or Base in any letter case, in which case the project is
                    // reported as having no model.
                    if (string.IsNullOrEmpty(scenarioName) || scenarioName.ToUpper() == "BASE")
                        returnMessage = "The project is not associated with any model.";
                    else
                        returnMessage = $"Could not find the associated input file for scenario '{scenarioName}'.";
                    return bModelRun;
                }

                // When RegenerateInput is off, the input file must already exist. The error is
                // shown through ServiceModule, and returnMessage is left unchanged.
                if (!assetRegInfo.RegenerateInput)
                {
                    if (!File.Exists(modelPath))
                    {
                        ServiceModule.ShowMsg($"File '{modelPath}' doesn't exist. To create an input file, " +
                            "please turn on option 'Re-generate input file before model run' on Digital Twin Options dialog box.", MessageCategory.Error);
                        return bModelRun;
                    }
                }

                string retMsg = scenarioName;
                if (String.IsNullOrEmpty(retMsg))
                    retMsg = "Base";
                // Input is recreated unless a model is loaded, its model.run file exists and it
                // holds at least one pipe. Example: a loaded model with a run file but zero pipes
                // still gets a new input. A loaded model that fails validation returns its errors
                // before anything is saved or run.
                bool bRecreateInp = true;
                WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
                string strErrors = "";
                if (modelInfo != null)
                {
                    if(!modelInfo.ValidateModel(ref strErrors))
                    {
                        returnMessage = strErrors;
                        return false;
                    }
                    string filePath = AssetService.GetInstance().GetModelRunPath(scenarioName, true);
                    if (!File.Exists(filePath))
                    {
                        bRecreateInp = true;
                    }
                    else
                    {
                        // can not read pipe data from temporary data.out.
                        if (modelInfo.Pipes != null && modelInfo.Pipes.Count > 0)
                        {
                            bRecreateInp = false;
                        }
                    }
                }

                // Scenario data is saved before the run, regenerating input only when
                // RegenerateInput is on.
                if (assetRegInfo.RegenerateInput)
                {
                    AssetService.GetInstance().SaveActiveScenarioData(true);
                }
                else
                {
                    AssetService.GetInstance().SaveActiveScenarioData(false);
                }

                string mopdelOutputPath = "";
                // Group fire-flow runs write to a separate output with the _GroupFF suffix, so the
                // main output file is left in place.
                if (bRunGroupFF)
                {
                    mopdelOutputPath = AssetService.GetInstance().GetModelOutputPath(scenarioName, "_GroupFF", true);
                }
                else
                {
                    mopdelOutputPath = AssetService.GetInstance().GetModelOutputPath(scenarioName, "", true);
                }

                // Break analysis assets.
                string breakAssetIds = "";
                // Break asset IDs are passed only for the EntireSystem target; other targets send
                // an empty string.
                if(assetRegInfo.RunBreakTarget == ResilienceTarget.EntireSystem)
                {
                    breakAssetIds = assetRegInfo.RunBreakSelectionID;
                }

                // Use reloading in the case demand forecast is updated.
                if (ModelService.GetInstance().OpenEPANET(modelPath,
                    !bSkipMainSim,
                    bRunResilence,
                    bForceFireflowRun, bForceRunSystemCurve, bForceRunFFCapacityCurve,
                    mopdelOutputPath, breakAssetIds, bRecreateInp, bRunSimuFF, bRunGroupFF))
                {
                    // The model is fetched again from the service after the run and its summary is
                    // loaded from the run's output; errors from that summary read are not reported
                    // here.
                    modelInfo = ModelService.GetInstance().ModelInfo;
                    if(modelInfo != null)
                    {
                        modelInfo.ReadOutputSummary(mopdelOutputPath, ref strErrors, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.WaterUnitInfos);
                    }
                        
                    // Save model.run file without temporarry calculation data (out, hydout files).
                    string strPath = "";
                    string folderpath = AssetService.GetInstance().GetAssetDataPath(true);
                    if (string.IsNullOrEmpty(scenarioName) || scenarioName.ToUpper() == "BASE")
                    {
                        strPath = folderpath + "\\" + "Base" + ".run";
                    }
                    else
                    {
                        strPath = folderpath + "\\" + scenarioName + "\\" + "model" + ".run";
                    }
                    AssetService.GetInstance().SaveActiveScenarioData(false);

                    // A canceled run still returns true, with a cancel message. Silent runs skip
                    // the cancel check and name the scenario in the message, using Base when the
                    // name is empty.
                    if (!bSilenceRun)
                    {
                        ProgressStatusInfo status = ModelService.GetInstance().ProgressStatusInfo;
                        if (status != null && status.Canceled)
                        {
                            returnMessage = "Run has been canceled.";
                        }
                        else
                        {
                            returnMessage = "Run was successful.";
                        }
                    }
                    else
                        returnMessage = "Run was successful on scenario '" + retMsg + "'.";
                    // Run Succeed.
                    bModelRun = true;
                }
                else
                {
                    if (!bSilenceRun)
                        returnMessage = "Run failed.";
                    else
                        returnMessage = "Run failed on scenario '" + retMsg + "'.";
                }
            }
            catch (Exception ex)
            {
                returnMessage = "Error on model run. " + ex.Message;
            }
            return bModelRun;
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Stored in every pipe-result cache entry; changing this value makes all existing entries
        /// miss.
        /// </summary>
        private const int UdfPipeResultCacheVersion = 1;
        /// <summary>
        /// Set by InitApplication and cleared by ResetApplication; most public calls throw while it
        /// is false.
        /// </summary>
        private bool m_bAppInit = false;
        /// <summary>
        /// Set by InitProject before the scenario opens and cleared by ResetProject.
        /// </summary>
        private bool m_bProjectInit = false;
        /// <summary>
        /// Guards m_sProjectFolder and m_pProjectRegInfo together. The lock belongs to each
        /// instance, so separate API instances can bind different folders.
        /// </summary>
        private readonly object m_pProjectSessionGate = new object();
        /// <summary>
        /// An empty folder means no session is bound.
        /// </summary>
        private string m_sProjectFolder = string.Empty;
        private AssetRegInfo m_pProjectRegInfo;
        /// <summary>
        /// Static, so diagnostic appends are serialised across all API instances in the process.
        /// </summary>
        private static readonly object s_pUdfOperationalDiagnosticGate = new object();
        /// <summary>
        /// Static gate shared by the pipe-result cache reads and replacements of every instance.
        /// </summary>
        private static readonly object s_pUdfPipeResultCacheGate = new object();

        /// <summary>
        /// Offline cache entry for map-pipe UDF output.  The signature hashes only the requested pipe IDs and
        /// the scalar controls used to draw events; the source file stamp ensures changed output is rebuilt.
        /// </summary>
        private sealed class UdfPipeResultCacheEntry
        {
            /// <summary>
            /// Compared with UdfPipeResultCacheVersion on read.
            /// </summary>
            public int Version { get; set; }
            /// <summary>
            /// Together with the next property, this records the result file's length and UTC write
            /// ticks when the entry was written. A mismatch with the current file means the entry
            /// is stale.
            /// </summary>
            public long SourceLength { get; set; }
            public long SourceLastWriteTimeUtcTicks { get; set; }
            /// <summary>
            /// Must equal, ordinally, the signature built for the current request.
            /// </summary>
            public string SelectionSignature { get; set; } = string.Empty;
            /// <summary>
            /// Extracted pipes, with geometry already removed for the pipes that do not need it.
            /// </summary>
            public List<UDFPipeResult> PipeResults { get; set; } = new List<UDFPipeResult>();
        }
        #endregion
    }
}
