/*
 * Checks whether the AquaView flood viewer and dashboards can open inside ArcGIS Pro, opens them,
 * and reports the outcome through a small result object. The availability checks read the loaded
 * asset registration and project location from the AquaTwin singleton services and return a
 * CapabilityAvailability that carries a reason. The launch methods repeat those checks. When one
 * fails, they warn through ServiceModule, and dashboard failures also raise a modal box; otherwise
 * they build and show the viewer form. The flood viewer launch collects the active 2D model, its
 * meshes, timestep labels, output folder and a best-effort source spatial reference, and hands
 * them to the form in one binding. Dashboard launches append JSON diagnostic lines to a log file
 * under the local application data folder.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.ModelModule;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CyneTra.Core.Info;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    /// <summary>
    /// Static entry points that ArcGIS Pro UI code uses to test for and open AquaView windows. The
    /// class holds no state of its own; every call reads the current services and ArcGIS project
    /// afresh.
    /// </summary>
    internal static class ArcGisAquaViewLauncher
    {
        /// <summary>
        /// The live dashboard needs a loaded registration that is a water project. It also needs at
        /// least one usable project location: folder, key or .aprx path.
        /// </summary>
        public static CapabilityAvailability GetDashboardAvailability()
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (assetRegInfo == null)
                return CapabilityAvailability.Unavailable("No AquaTwin project is loaded.");

            if (!assetRegInfo.IsWater())
                return CapabilityAvailability.Unavailable("The live UDF Dashboard requires a water project.");

            string projectFolder = ProjectService.GetInstance()?.GetProjectFolder() ?? string.Empty;
            string projectKey = ProjectService.GetInstance()?.GetProjectKey() ?? string.Empty;
            string aprxPath = ResolveCurrentProjectAprxPath();
            // Unavailable only when all three locations are blank; any single non-blank one is
            // enough, because LaunchDashboard can fall back through them in turn.
            return string.IsNullOrWhiteSpace(projectFolder) && string.IsNullOrWhiteSpace(projectKey) && string.IsNullOrWhiteSpace(aprxPath)
                ? CapabilityAvailability.Unavailable("No AquaTwin project folder is available.")
                : CapabilityAvailability.Available();
        }

        /// <summary>
        /// Same rules as GetDashboardAvailability, except that sewer projects are also accepted.
        /// </summary>
        public static CapabilityAvailability GetGenericDashboardAvailability()
        {
            if (AssetService.GetInstance()?.AssetRegInfo == null)
                return CapabilityAvailability.Unavailable("No AquaTwin project is loaded.");

            string projectFolder = ProjectService.GetInstance()?.GetProjectFolder() ?? string.Empty;
            string projectKey = ProjectService.GetInstance()?.GetProjectKey() ?? string.Empty;
            string aprxPath = ResolveCurrentProjectAprxPath();
            return string.IsNullOrWhiteSpace(projectFolder) && string.IsNullOrWhiteSpace(projectKey) && string.IsNullOrWhiteSpace(aprxPath)
                ? CapabilityAvailability.Unavailable("No AquaTwin project folder is available.")
                : CapabilityAvailability.Available();
        }

        /// <summary>
        /// Answers availability for the Sewer 2D flood viewer without opening anything. The checks
        /// run in order (license, model file on disk, model info, named model file), and the first
        /// failure supplies the reason text.
        /// </summary>
        public static CapabilityAvailability GetFloodViewerAvailability()
        {
            if (!AssetModule.AssetModule.IsSewer2DLicenseEligible())
                return CapabilityAvailability.Unavailable("This function requires an AquaTwin Sewer 2D license.");

            string hdfPath = AssetService.GetInstance().Get2DModelFile("");
            if (!File.Exists(hdfPath))
                return CapabilityAvailability.Unavailable("No 2D model found.");

            var activeModel = AssetService.GetInstance().Get2DModelInfo("");
            if (activeModel == null)
                return CapabilityAvailability.Unavailable("No 2D model loaded.");

            // If the model has no name, the lookup uses the literal "Unknown Model". The available
            // result then depends on Get2DModelFile returning a non-empty path for that name.
            string requestedModelName = activeModel.Name ?? "Unknown Model";
            string modelPath = AssetService.GetInstance().Get2DModelFile(requestedModelName);
            if (string.IsNullOrEmpty(modelPath))
                return CapabilityAvailability.Unavailable($"Could not find flood model files for '{requestedModelName}'.");

            return CapabilityAvailability.Available();
        }

        /// <summary>
        /// Opens the flood viewer for the active 2D model in the active scenario. The scenario
        /// falls back to "Base" when the registration gives a blank value; for example, "  Storm5 "
        /// becomes "Storm5". Each failed precondition goes through NotReady, so the user sees a
        /// warning and the caller gets Opened = false.
        /// </summary>
        public static ArcGisAquaViewLaunchResult LaunchFloodViewer()
        {
            if (!AssetModule.AssetModule.IsSewer2DLicenseEligible())
                return NotReady("This function requires an AquaTwin Sewer 2D license.");

            AssetService assetService = AssetService.GetInstance();
            string? scenarioValue = assetService.AssetRegInfo?.ActiveScenario;
            string scenarioName = string.IsNullOrWhiteSpace(scenarioValue) ? "Base" : scenarioValue.Trim();
            string requestedModelName = assetService.GetActive2DModelName();
            if (string.IsNullOrWhiteSpace(requestedModelName))
                return NotReady("No 2D model found.");

            string hdfPath = assetService.Get2DModelFile(requestedModelName);
            if (!File.Exists(hdfPath))
                return NotReady("No 2D model found.");

            TwoDModelInfo? activeModel = assetService.Get2DModelInfo(requestedModelName);
            if (activeModel == null)
                return NotReady("No 2D model loaded.");

            // The name taken from the model info, not the requested name, is used for the file
            // lookup and is reported in the result. A model that has no name is looked up as
            // "Unknown Model".
            string requestedModelForLookup = (activeModel.Name ?? "Unknown Model");
            string modelPath = assetService.Get2DModelFile(requestedModelForLookup);
            if (string.IsNullOrEmpty(modelPath))
                return NotReady($"Could not find flood model files for '{requestedModelForLookup}'.");

            // Only the first 2D area's meshes are passed on. A model with no areas, or with an
            // empty first area, leaves the timeline at zero steps and no labels.
            List<MeshRecord>? meshRecords = activeModel.TwoDAreas?.FirstOrDefault()?.Meshes;
            int timestepCount = 0;
            IReadOnlyList<string> timeRows = Array.Empty<string>();

            if (meshRecords != null && meshRecords.Count > 0)
            {
                // The ComboBox is never shown. It only gathers the timestep labels that
                // ModelWrapper fills in, so their count and their text can be copied into the
                // timeline. For example, 24 items gives timestepCount 24 and 24 label strings,
                // with null items turned into empty strings.
                var timeCombo = new ComboBox();
                ModelWrapper.PopulateTimeCombo(timeCombo, scenarioName, false);
                timestepCount = timeCombo.Items.Count;
                timeRows = Array.AsReadOnly(timeCombo.Items.Cast<object>().Select(item => item?.ToString() ?? string.Empty).ToArray());
            }

            // "2D" is appended straight to the scenario output path with no separator. A returned
            // path of "X\" therefore gives "X\2D".
            string outDir = $"{assetService.GetModelOutputPath(scenarioName)}2D";
            AquaViewSourceSpatialReferenceHint? sourceSpatialReference = null;
            // A failed lookup is not an error here: the binding simply carries a null hint, and
            // the viewer still opens.
            if (TryResolveAquaViewSourceSpatialReference(modelPath, activeModel.TwoDAreas?.FirstOrDefault()?.DEM, out AquaViewSourceSpatialReferenceHint resolvedSpatialReference))
            {
                sourceSpatialReference = resolvedSpatialReference;
            }

            var viewData = new FloodViewerLaunchBinding(
                scenarioName,
                requestedModelForLookup,
                modelPath,
                meshRecords,
                outDir,
                new FloodViewerTimeline(timestepCount, timeRows),
                sourceSpatialReference);

            var form = new frmFloodViewer(viewData);
            form.Show();
            // The form is always shown, but flood data is loaded only when there is at least one
            // mesh and at least one timestep. Otherwise the window opens without data.
            if (meshRecords != null && meshRecords.Count > 0 && timestepCount > 0)
            {
                form.LoadFloodData();
            }

            return ArcGisAquaViewLaunchResult.Success(
                requestedModelForLookup,
                modelPath);
        }

        /// <summary>
        /// Opens the map-display dashboard. It reuses an already open viewer when one exists;
        /// otherwise it launches a new viewer that starts on the "map-display" dashboard. Any
        /// exception, including one from the awaited open, ends up in a warning box rather than
        /// reaching the caller.
        /// </summary>
        public static async Task LaunchMapDisplayDashboardAsync()
        {
            try
            {
                frmDashboardViewer? viewer = frmDashboardViewer.TryGetOpenViewer();
                if (viewer == null)
                {
                    ArcGisAquaViewLaunchResult launch = LaunchDashboard(mapDisplayAutomationOwned: false, initialDashboardId: "map-display");
                    // On failure LaunchDashboard has already warned through its own channels; this
                    // box adds the message under the map-display title and stops.
                    if (!launch.Opened)
                    {
                        MessageBox.Show(launch.Message, "Map Display Dashboard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    viewer = launch.DashboardViewer;
                }

                // DashboardViewer can be null even after a successful launch, because the result's
                // factory allows it, so the open call is skipped in that case.
                if (viewer != null)
                    await viewer.OpenMapDisplayDashboardAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Map Display Dashboard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Opens the AquaView dashboard viewer for the current project. The optional arguments pass
        /// through unchanged to DashboardViewerThreadHost.Launch. On success the result carries the
        /// viewer, so callers such as LaunchMapDisplayDashboardAsync can drive it further.
        /// </summary>
        public static ArcGisAquaViewLaunchResult LaunchDashboard(bool mapDisplayAutomationOwned = false, string? initialDashboardId = null)
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (assetRegInfo == null)
                return DashboardNotReady("No AquaTwin project is loaded.");

            string projectFolder = ProjectService.GetInstance()?.GetProjectFolder() ?? string.Empty;
            string projectKey = ProjectService.GetInstance()?.GetProjectKey() ?? string.Empty;
            string aprxPath = ResolveCurrentProjectAprxPath();
            // Picks the first non-blank location in this precedence: the .aprx path, then the
            // project folder, then the project key. With a folder of "D:\Proj" and no .aprx,
            // projectPath is "D:\Proj".
            string projectPath = !string.IsNullOrWhiteSpace(aprxPath)
                ? aprxPath
                : !string.IsNullOrWhiteSpace(projectFolder)
                    ? projectFolder
                    : projectKey;
            if (string.IsNullOrWhiteSpace(projectPath))
            {
                LogDashboardLaunch("not-ready", new { reason = "No AquaTwin project folder is available.", aprxPath, projectFolder, projectKey });
                return DashboardNotReady("No AquaTwin project folder is available.");
            }

            // Bind to whichever module the active project is.
            string moduleName = assetRegInfo.IsWater() ? "water" : "sewer";
            // One JSON line is written per stage: starting, then started or exception. A failed
            // launch can therefore be traced in the log with the inputs that were used.
            LogDashboardLaunch("starting", new { projectPath, projectType = moduleName, aprxPath, projectFolder, projectKey, win32Owner = "arcgis-form" });

            frmDashboardViewer viewer;
            try
            {
                viewer = DashboardViewerThreadHost.Launch(projectPath, moduleName, mapDisplayAutomationOwned, initialDashboardId);
                LogDashboardLaunch("started", new { projectPath, projectType = moduleName, win32Owner = "arcgis-form" });
            }
            catch (Exception ex)
            {
                LogDashboardLaunch("exception", new { error = ex.Message, stack = ex.ToString(), projectPath, projectType = moduleName });
                // The exception text is shown to the user; the full stack goes only to the
                // diagnostic log.
                return DashboardNotReady("AquaView dashboard could not be opened: " + ex.Message);
            }

            // The display name comes from the key when it is set, otherwise from projectPath.
            // Trailing slashes are trimmed so that a folder path yields its last segment. For
            // example, "D:\Proj\" gives "Proj" and "D:\Work\Site.aprx" gives "Site".
            string projectName = Path.GetFileNameWithoutExtension((!string.IsNullOrWhiteSpace(projectKey) ? projectKey : projectPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            if (string.IsNullOrWhiteSpace(projectName))
                projectName = "AquaTwin Project";

            return ArcGisAquaViewLaunchResult.Success("Dashboard was opened.", projectName, projectPath, viewer);
        }

        /// <summary>
        /// Returns the local file path of the open ArcGIS Pro project, but only when that file
        /// exists and has an .aprx extension (case-insensitive). In every other case, including a
        /// thrown exception, it returns an empty string.
        /// </summary>
        private static string ResolveCurrentProjectAprxPath()
        {
            try
            {
                string? projectUri = Project.Current?.URI?.ToString();
                if (string.IsNullOrWhiteSpace(projectUri))
                    return string.Empty;

                string localPath = projectUri;
                // File URIs are turned into local paths. Any other URI text is checked as a path
                // just as it is.
                if (Uri.TryCreate(projectUri, UriKind.Absolute, out Uri? uri) && uri.IsFile)
                    localPath = uri.LocalPath;

                return File.Exists(localPath) && string.Equals(Path.GetExtension(localPath), ".aprx", StringComparison.OrdinalIgnoreCase)
                    ? localPath
                    : string.Empty;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[AquaView ArcGIS] Current project .aprx could not be resolved: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Appends one JSON object per line to aquaview-arcgis-dashboard-launch.log under
        /// LocalApplicationData\AquaTwin\Logs, creating the folder when it is missing. The
        /// anonymous object serializes with the keys "at" (UTC time), "event" and "details". Any
        /// failure is written only to debug output, so logging never breaks a launch.
        /// </summary>
        private static void LogDashboardLaunch(string eventName, object details)
        {
            try
            {
                string logDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "AquaTwin", "Logs");
                Directory.CreateDirectory(logDir);
                string logPath = Path.Combine(logDir, "aquaview-arcgis-dashboard-launch.log");
                string content = JsonSerializer.Serialize(new { at = DateTime.UtcNow, @event = eventName, details });
                File.AppendAllText(logPath, content + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[AquaView ArcGIS] Dashboard launch diagnostic log failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Flood-viewer failures are reported only through ServiceModule's warning message, then
        /// returned as a not-opened result.
        /// </summary>
        private static ArcGisAquaViewLaunchResult NotReady(string message)
        {
            ServiceModule.ShowMsg(message, MessageCategory.Warning, null);
            return ArcGisAquaViewLaunchResult.NotReady(message);
        }

        /// <summary>
        /// Dashboard failures are reported twice: through ServiceModule and in a modal MessageBox
        /// that blocks until dismissed.
        /// </summary>
        private static ArcGisAquaViewLaunchResult DashboardNotReady(string message)
        {
            ServiceModule.ShowMsg(message, MessageCategory.Warning, null);
            MessageBox.Show(message, "AquaTwin Dashboard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return ArcGisAquaViewLaunchResult.NotReady(message);
        }

        /// <summary>
        /// Finds a spatial reference hint for flood data by trying five sources in order and
        /// returning at the first hit. The order is: the active map, a project map that contains
        /// the named elevation raster, that raster in the active map, a positive model WKID, and
        /// project files. The hint's last argument names the winning source. The out value is an
        /// all-null hint when the method returns false.
        /// </summary>
        internal static bool TryResolveAquaViewSourceSpatialReference(string? modelPath, string? elevationLayerName, out AquaViewSourceSpatialReferenceHint sourceSpatialReference)
        {
            sourceSpatialReference = new AquaViewSourceSpatialReferenceHint(null, null, null, null);

            if (TryResolveActiveMapSpatialReference(out SpatialReference activeMapSpatialReference))
            {
                Debug.WriteLine($"[AquaView ArcGIS] Flood source spatial reference from active map project: {activeMapSpatialReference.Name} (WKID={activeMapSpatialReference.Wkid}).");
                sourceSpatialReference = new AquaViewSourceSpatialReferenceHint(
                    null,
                    activeMapSpatialReference,
                    null,
                    "arcgis-active-map-project");
                return true;
            }

            if (TryResolveProjectMapSpatialReferenceForElevationLayer(elevationLayerName, out SpatialReference projectMapSpatialReference))
            {
                Debug.WriteLine($"[AquaView ArcGIS] Flood source spatial reference from project map containing elevation layer: {projectMapSpatialReference.Name} (WKID={projectMapSpatialReference.Wkid}).");
                sourceSpatialReference = new AquaViewSourceSpatialReferenceHint(
                    null,
                    projectMapSpatialReference,
                    null,
                    "arcgis-project-elevation-map");
                return true;
            }

            if (TryResolveCurrentElevationLayerSpatialReference(elevationLayerName, out SpatialReference spatialReference))
            {
                Debug.WriteLine($"[AquaView ArcGIS] Flood source spatial reference from elevation layer: {spatialReference.Name} (WKID={spatialReference.Wkid}).");
                sourceSpatialReference = new AquaViewSourceSpatialReferenceHint(
                    null,
                    spatialReference,
                    null,
                    "arcgis-elevation-layer");
                return true;
            }

            // Any exception from the model WKID lookup is swallowed, so the search moves on to the
            // project-file fallback. A WKID of zero or less is also skipped.
            try
            {
                bool isWater = AssetService.GetInstance().AssetRegInfo?.IsWater() ?? false;
                int modelWkid = ModelService.GetInstance()?.GetWKid(isWater) ?? 0;
                if (modelWkid > 0)
                {
                    Debug.WriteLine($"[AquaView ArcGIS] Flood source spatial reference from model WKID={modelWkid}.");
                    sourceSpatialReference = new AquaViewSourceSpatialReferenceHint(
                        modelWkid,
                        null,
                        null,
                        "arcgis-model-wkid");
                    return true;
                }
            }
            catch
            {
            }

            if (TryResolveProjectFileSourceSpatialReference(modelPath, out sourceSpatialReference))
            {
                return true;
            }

            Debug.WriteLine("[AquaView ArcGIS] Flood source spatial reference unavailable from active map project, project elevation map, elevation layer, model WKID, or project file fallback.");
            return false;
        }

        /// <summary>
        /// Asks AquaViewSourceSpatialReferenceResolver about each candidate in turn: the project
        /// folder, then the model path. Blank candidates are dropped, and duplicates are removed
        /// ignoring case, so a model path equal to the folder is tried only once.
        /// </summary>
        private static bool TryResolveProjectFileSourceSpatialReference(string? modelPath, out AquaViewSourceSpatialReferenceHint sourceSpatialReference)
        {
            sourceSpatialReference = new AquaViewSourceSpatialReferenceHint(null, null, null, null);

            bool isWater = AssetService.GetInstance().AssetRegInfo?.IsWater() ?? false;
            string? projectFolder = ProjectService.GetInstance()?.GetProjectFolder();
            string[] projectCandidates = new[] { projectFolder, modelPath }
                .Where(candidate => !string.IsNullOrWhiteSpace(candidate))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();

            foreach (string? projectCandidate in projectCandidates)
            {
                AquaViewSourceSpatialReferenceResolution resolution = AquaViewSourceSpatialReferenceResolver.Resolve(
                    new AquaViewSourceSpatialReferenceRequest(
                        modelPath,
                        isWater,
                        null,
                        projectCandidate,
                        true,
                        true));

                // Only results whose Source starts with "project-" count. Any other resolved
                // source, like an unresolved one, moves on to the next candidate.
                if (!resolution.Resolved || !resolution.Source.StartsWith("project-", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // When the resolver gives only WKT and no WKID, the debug line shows "<wkt>" and
                // the hint carries the WKT text instead.
                Debug.WriteLine($"[AquaView ArcGIS] Flood source spatial reference from {resolution.Source}: WKID={resolution.Wkid?.ToString() ?? "<wkt>"}.");
                sourceSpatialReference = new AquaViewSourceSpatialReferenceHint(resolution.Wkid, null, resolution.Wkt, resolution.Source);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks in the active map view only for a raster layer whose name matches the elevation
        /// name, ignoring case, and returns that layer's spatial reference. A blank name, no active
        /// view, no match or any exception all give false.
        /// </summary>
        private static bool TryResolveCurrentElevationLayerSpatialReference(string? elevationLayerName, out SpatialReference spatialReference)
        {
            spatialReference = null!;
            if (string.IsNullOrWhiteSpace(elevationLayerName))
                return false;

            try
            {
                SpatialReference? resolved = null;
                // ArcGIS Pro map and layer objects are read inside QueuedTask.Run. Wait blocks the
                // calling thread until that work finishes, so resolved is set before it is
                // checked.
                QueuedTask.Run(() =>
                {
                    MapView? mapView = MapView.Active;
                    RasterLayer? layer = mapView?.Map
                        .GetLayersAsFlattenedList()
                        .OfType<RasterLayer>()
                        .FirstOrDefault(layer => layer.Name.Equals(elevationLayerName!, StringComparison.OrdinalIgnoreCase));
                    resolved = layer?.GetSpatialReference();
                }).Wait();

                if (resolved == null)
                    return false;

                spatialReference = resolved!;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the spatial reference of the active map view's map. No view, no map, a null
        /// reference or any exception gives false.
        /// </summary>
        private static bool TryResolveActiveMapSpatialReference(out SpatialReference spatialReference)
        {
            spatialReference = null!;
            try
            {
                SpatialReference? resolved = null;
                QueuedTask.Run(() =>
                {
                    resolved = MapView.Active?.Map?.SpatialReference;
                }).Wait();

                if (resolved == null)
                    return false;

                spatialReference = resolved;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Searches every map in the current project, in the order GetItems yields them. It returns
        /// the spatial reference of the first map that has one and also contains a raster layer
        /// matching the elevation name, ignoring case.
        /// </summary>
        private static bool TryResolveProjectMapSpatialReferenceForElevationLayer(string? elevationLayerName, out SpatialReference spatialReference)
        {
            spatialReference = null!;
            if (string.IsNullOrWhiteSpace(elevationLayerName))
                return false;

            try
            {
                SpatialReference? resolved = null;
                QueuedTask.Run(() =>
                {
                    foreach (MapProjectItem item in Project.Current.GetItems<MapProjectItem>())
                    {
                        Map? map = item.GetMap();
                        // Maps without a spatial reference are skipped before their layers are
                        // scanned. A match in such a map therefore never ends the search.
                        if (map?.SpatialReference == null)
                            continue;

                        bool containsElevationLayer = map
                            .GetLayersAsFlattenedList()
                            .OfType<RasterLayer>()
                            .Any(layer => layer.Name.Equals(elevationLayerName, StringComparison.OrdinalIgnoreCase));
                        if (!containsElevationLayer)
                            continue;

                        resolved = map.SpatialReference;
                        break;
                    }
                }).Wait();

                if (resolved == null)
                    return false;

                spatialReference = resolved;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Immutable outcome of a launch attempt. Opened separates success from a NotReady result, and
    /// only the dashboard path fills DashboardViewer.
    /// </summary>
    internal sealed class ArcGisAquaViewLaunchResult
    {
        private ArcGisAquaViewLaunchResult(bool opened, string message, string? modelName, string? modelPath)
        {
            Opened = opened;
            Message = message;
            ModelName = modelName;
            ModelPath = modelPath;
        }

        public bool Opened { get; }
        public string Message { get; }
        public string? ModelName { get; }
        public string? ModelPath { get; }
        /// <summary>
        /// Init-only with a private setter, so only the four-argument Success factory can attach a
        /// viewer.
        /// </summary>
        public frmDashboardViewer? DashboardViewer { get; private init; }

        /// <summary>
        /// Flood viewer success always carries the fixed "Sewer 2D Flood Viewer was opened."
        /// message.
        /// </summary>
        public static ArcGisAquaViewLaunchResult Success(string modelName, string modelPath)
        {
            return new ArcGisAquaViewLaunchResult(true, "Sewer 2D Flood Viewer was opened.", modelName, modelPath);
        }

        /// <summary>
        /// Lets the caller supply its own message and, optionally, the opened dashboard viewer.
        /// LaunchDashboard passes the project display name and path as modelName and modelPath.
        /// </summary>
        public static ArcGisAquaViewLaunchResult Success(string message, string modelName, string modelPath, frmDashboardViewer? dashboardViewer = null)
        {
            return new ArcGisAquaViewLaunchResult(true, message, modelName, modelPath)
            {
                DashboardViewer = dashboardViewer
            };
        }

        /// <summary>
        /// Failure results carry only the message. ModelName, ModelPath and DashboardViewer are all
        /// null.
        /// </summary>
        public static ArcGisAquaViewLaunchResult NotReady(string message)
        {
            return new ArcGisAquaViewLaunchResult(false, message, null, null);
        }
    }
}
