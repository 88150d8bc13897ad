/*
 * Exports the open dashboard as a package folder and then lets the user open the result.
 * ExportDashboardPackageAsync checks the viewer's JSON request, then builds dashboard-specific
 * data on a background thread through BuildDashboardExportData. It hands that data, with the
 * project state, to DashboardExportPackageService, while a Progress callback carries percent
 * updates back to the viewer's loading state. Map Display data is assembled mostly as deferred
 * delegates that share one cancellation token, whereas CCTV data is read and shaped at once. On
 * success a small modal dialog offers to open index.html or the output folder through the shell.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO.Pipes;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using AquaTwinAPI;
using CyneTra.AquaView.Contracts;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AquaView.WebHost;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    public partial class frmDashboardViewer : Form
    {
        /// <summary>
        /// Every await uses ConfigureAwait(true), so message boxes and loading-state updates resume
        /// on the form's context, and only data building and packaging move to Task.Run. Each
        /// validation failure returns before any loading state is set, so there is nothing to reset
        /// on those paths.
        /// </summary>
        private async Task ExportDashboardPackageAsync(JsonElement root)
        {
            if (!_projectOpened)
            {
                MessageBox.Show("Open a dashboard project before exporting.", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // A missing property and a non-string value both become an empty string, so the
            // whitespace check below treats them alike. Surrounding spaces are trimmed, so "
            // map-display " becomes "map-display".
            var dashboardId = root.TryGetProperty("dashboardId", out var dashboardIdElement) && dashboardIdElement.ValueKind == JsonValueKind.String
                ? dashboardIdElement.GetString()?.Trim() ?? string.Empty
                : string.Empty;
            if (string.IsNullOrWhiteSpace(dashboardId))
            {
                MessageBox.Show("Choose a dashboard to export.", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var destinationFolder = root.TryGetProperty("destinationFolder", out var destinationFolderElement) && destinationFolderElement.ValueKind == JsonValueKind.String
                ? destinationFolderElement.GetString()?.Trim() ?? string.Empty
                : string.Empty;
            if (string.IsNullOrWhiteSpace(destinationFolder))
            {
                MessageBox.Show("Enter a destination folder before exporting.", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Re-parsing the raw text yields a JsonObject that does not depend on root's backing
            // document. Any value that is not a JSON object gives null.
            var requestedDashboardData = root.TryGetProperty("dashboardData", out var dashboardDataElement) && dashboardDataElement.ValueKind == JsonValueKind.Object
                ? JsonNode.Parse(dashboardDataElement.GetRawText()) as JsonObject
                : null;

            try
            {
                await SetViewerLoadingStateAsync("buffering", "Exporting dashboard package...", "Preparing export", 5).ConfigureAwait(true);
                // Only these four ids get step-by-step progress from the builder. Others, such as
                // water-udf, receive a null reporter, so their bar moves 5, 20, then 65.
                var hasDetailedProgress = string.Equals(dashboardId, "water-valve-criticality", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(dashboardId, "sewer-cctv-drilldown", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(dashboardId, "sewer-system-performance", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(dashboardId, "map-display", StringComparison.OrdinalIgnoreCase);
                // Progress<T> captures the synchronization context where it is created, so each
                // report is posted back to this form's context. The loading-state task it starts
                // is discarded rather than awaited.
                IProgress<DashboardExportProgressUpdate> exportProgress = new Progress<DashboardExportProgressUpdate>(update =>
                    _ = SetViewerLoadingStateAsync("buffering", "Exporting dashboard package...", update.Message, update.Percent));
                await SetViewerLoadingStateAsync("buffering", "Exporting dashboard package...", "Collecting dashboard data", hasDetailedProgress ? 10 : 20).ConfigureAwait(true);
                // The builder runs on a thread-pool thread. Reports from detailed dashboards still
                // reach the UI through exportProgress.
                object dashboardData = await Task.Run(() => BuildDashboardExportData(dashboardId, requestedDashboardData, hasDetailedProgress ? exportProgress : null)).ConfigureAwait(true);
                // Map Display skips this step, so its bar keeps the builder's last reported value
                // until packaging reports.
                if (dashboardId != "map-display")
                {
                    await SetViewerLoadingStateAsync("buffering", "Exporting dashboard package...", "Preparing package files", hasDetailedProgress ? 86 : 65).ConfigureAwait(true);
                }
                var dashboardTitle = GetDashboardExportTitle(dashboardId);
                DashboardExportPackageResult result;
                try
                {
                    // Packaging also runs off the UI thread. The service's (message, percent)
                    // callback is wrapped into exportProgress for every dashboard, so
                    // package-stage updates appear even when the builder got no reporter.
                    // DateTime.UtcNow stamps the request when it is built.
                    result = await Task.Run(() => new DashboardExportPackageService().Export(
                        new DashboardExportPackageRequest(destinationFolder, dashboardId, dashboardTitle, _projectType, _selectedProjectFolder, DateTime.UtcNow, dashboardData),
                        (message, percent) => exportProgress.Report(new DashboardExportProgressUpdate(message, percent)))).ConfigureAwait(true);
                }
                finally
                {
                    // Clears this method's reference to the possibly large export object, whether
                    // packaging succeeds or throws. The object is then not held by this frame
                    // through the remaining awaits and the completion dialog.
                    dashboardData = null!;
                }
                // If the form began closing during the awaits, return without touching its
                // controls or opening dialogs.
                if (_isClosing)
                {
                    return;
                }

                await SetViewerLoadingStateAsync("buffering", "Exporting dashboard package...", "Finishing export", 95).ConfigureAwait(true);
                // The viewer goes back to idle before the modal dialog opens, so it is not left
                // showing the buffering state behind it.
                await SetViewerLoadingStateAsync("idle", string.Empty).ConfigureAwait(true);
                ShowDashboardExportCompletedDialog(result);
            }
            catch (Exception ex)
            {
                // Same closing guard as on success: once closing has begun there is no reset, no
                // log and no message box.
                if (_isClosing)
                {
                    return;
                }

                await SetViewerLoadingStateAsync("idle", string.Empty).ConfigureAwait(true);
                // Unsupported ids rejected by BuildDashboardExportData also end up here and are
                // logged like any other failure.
                LogDashboardDiagnostic("dashboard-export-error", new
                {
                    dashboardId,
                    destinationFolder,
                    ex.Message,
                    exceptionType = ex.GetType().FullName
                });
                MessageBox.Show($"Dashboard export failed: {ex.Message}", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Built by hand instead of with MessageBox so that Open and Open Folder buttons can sit
        /// beside OK.
        /// </summary>
        private void ShowDashboardExportCompletedDialog(DashboardExportPackageResult result)
        {
            // Copied into locals so the button handlers capture only the two paths, not the result
            // object.
            var outputFolder = result.OutputFolder;
            var indexPath = result.IndexPath;
            using var dialog = new Form
            {
                Text = "AquaView",
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(450, 210)
            };
            var icon = new PictureBox
            {
                Image = SystemIcons.Information.ToBitmap(),
                SizeMode = PictureBoxSizeMode.CenterImage,
                Location = new Point(24, 32),
                Size = new Size(40, 40)
            };
            var message = new Label
            {
                AutoSize = false,
                Location = new Point(76, 30),
                Size = new Size(340, 120),
                Text = $"Dashboard export completed.\r\n\r\nFolder:\r\n{outputFolder}\r\nOpen: index.html"
            };
            var openButton = new Button
            {
                Text = "Open",
                Location = new Point(166, 166),
                Size = new Size(78, 26)
            };
            // Open and Open Folder set no DialogResult, so clicking them launches the target and
            // leaves the dialog open.
            openButton.Click += (_, _) => OpenExportedDashboard(indexPath, outputFolder);
            var folderButton = new Button
            {
                Text = "Open Folder",
                Location = new Point(250, 166),
                Size = new Size(92, 26)
            };
            folderButton.Click += (_, _) => OpenDashboardExportFolder(outputFolder);
            var okButton = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(348, 166),
                Size = new Size(78, 26)
            };
            dialog.Controls.Add(icon);
            dialog.Controls.Add(message);
            dialog.Controls.Add(openButton);
            dialog.Controls.Add(folderButton);
            dialog.Controls.Add(okButton);
            // OK is both the accept and the cancel button, so Enter and Escape each close the
            // dialog with DialogResult.OK.
            dialog.AcceptButton = okButton;
            dialog.CancelButton = okButton;
            // Shown modally with this form as owner. The using declaration disposes the dialog,
            // and with it its child controls, when the method returns.
            dialog.ShowDialog(this);
        }

        private void OpenExportedDashboard(string indexPath, string outputFolder)
        {
            try
            {
                // Checking first gives a message that names the missing path instead of a shell
                // error.
                if (!File.Exists(indexPath))
                {
                    MessageBox.Show($"Exported dashboard was not found: {indexPath}", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // UseShellExecute hands the path to the shell, which opens the file with its
                // default handler, using the export folder as working directory.
                Process.Start(new ProcessStartInfo { FileName = indexPath, WorkingDirectory = outputFolder, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Unable to open dashboard: {ex.Message}", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void OpenDashboardExportFolder(string outputFolder)
        {
            try
            {
                if (!Directory.Exists(outputFolder))
                {
                    MessageBox.Show($"Dashboard export folder was not found: {outputFolder}", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // With shell execute, a folder path opens in the system's file browser.
                Process.Start(new ProcessStartInfo { FileName = outputFolder, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Unable to open export folder: {ex.Message}", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Matches the exact, case-sensitive id. Only sewer-system-performance, map-display,
        /// water-valve-criticality and water-udf receive the caller's dashboard JSON. Any other id
        /// throws InvalidOperationException, which the export's catch block reports as a failed
        /// export.
        /// </summary>
        private object BuildDashboardExportData(string dashboardId, JsonObject? requestedDashboardData = null, IProgress<DashboardExportProgressUpdate>? progress = null) => dashboardId switch
        {
            "sewer-cctv-drilldown" => BuildSewerCctvDashboardExportData(progress),
            "sewer-system-performance" => BuildSewerSystemPerformanceDashboardExportData(requestedDashboardData, progress),
            "map-display" => BuildMapDisplayDashboardExportData(requestedDashboardData, progress),
            "water-valve-criticality" => BuildWaterValveCriticalityDashboardExportData(requestedDashboardData, progress),
            "water-udf" => BuildWaterUdfDashboardExportData(requestedDashboardData),
            _ => throw new InvalidOperationException($"Dashboard '{dashboardId}' is not supported for export.")
        };

        /// <summary>
        /// An unknown id becomes its own title, so "custom-x" stays "custom-x".
        /// </summary>
        private static string GetDashboardExportTitle(string dashboardId) => dashboardId switch
        {
            "sewer-cctv-drilldown" => "Sewer: CCTV Drilldown",
            "sewer-system-performance" => "Sewer System Performance",
            "map-display" => "Map Display",
            "water-valve-criticality" => "Water: Valve Criticality",
            "water-udf" => "Unidirectional Flushing (UDF)",
            _ => dashboardId
        };

        /// <summary>
        /// Reads run metadata, 2D geometry and any classification statistics now. Frames, 3D
        /// geometry, asset properties and other layers are wrapped in delegates that run only when
        /// invoked. definition can arrive null because the dispatcher passes requestedDashboardData
        /// straight through, which is why it is checked first.
        /// </summary>
        private object BuildMapDisplayDashboardExportData(JsonObject definition, IProgress<DashboardExportProgressUpdate>? progress = null)
        {
            if (definition == null)
            {
                throw new InvalidOperationException("The current Map Display definition is unavailable for export.");
            }

            progress?.Report(new DashboardExportProgressUpdate("Reading Map Display run metadata", 10));
            // The same token is checked here and after the statistics read, and it is handed to
            // the stream and the other-layers enumerator. Cancelling it can therefore stop work
            // both now and during deferred reads.
            var cancellation = _exportCancellation.Token;
            cancellation.ThrowIfCancellationRequested();
            var metadata = ReadRequiredApiPayload<AquaViewMapDisplayRunMetadataV1>("aquaview.mapDisplay.runMetadata.read");
            // Built once from the metadata and used for both the 2D geometry read now and the
            // deferred 3D read.
            var runRequest = new AquaViewMapDisplayRunRequestV1(
                metadata.Contract,
                metadata.Version,
                metadata.ProjectId,
                metadata.Domain,
                metadata.ScenarioId,
                metadata.RunId,
                metadata.RunRevision,
                metadata.GeometryVersion);
            var geometry = ReadRequiredApiPayload<AquaViewMapDisplayStaticGeometryV1>(
                "aquaview.mapDisplay.staticGeometry.read",
                new Dictionary<string, object?> { ["payload"] = runRequest });
            // A missing window value defaults to the run's own bound. If the run spans 0–23, a
            // saved window of 5–30 throws because 30 exceeds 23, and 20–5 throws because start is
            // after end.
            var startIndex = ReadJsonInt(definition, "timestepWindow", "startIndex", metadata.StartIndex);
            var endIndex = ReadJsonInt(definition, "timestepWindow", "endIndex", metadata.EndIndex);
            if (startIndex < metadata.StartIndex || endIndex > metadata.EndIndex || startIndex > endIndex)
            {
                throw new InvalidOperationException("The saved Map Display timestep window is not compatible with the current run.");
            }

            // The planner sorts the definition's layers into frame, property and classified
            // layers. Without a frame layer there is nothing to export frame by frame, so the
            // export stops here.
            var layerPlan = MapDisplayExportLayerPlanner.Build(definition, metadata);
            if (layerPlan.FrameLayers.Count == 0)
            {
                throw new InvalidOperationException("The saved Map Display definition does not contain a supported dynamic result layer for export.");
            }

            // The planner's property layers are every ready dynamic field of the exported object
            // types; the property frames carry them.
            var propertyOnlyLayers = layerPlan.PropertyLayers.ToArray();
            // Frame layers come first, followed by the property layers.
            var exportLayers = layerPlan.FrameLayers.Concat(propertyOnlyLayers).ToArray();
            // The window is inclusive, so startIndex 5 and endIndex 10 give 6 frames.
            var frameCount = endIndex - startIndex + 1;
            var catalogRequest = new AquaViewMapDisplayPropertyCatalogRequestV1(
                metadata.Contract,
                metadata.Version,
                metadata.ProjectId,
                metadata.Domain,
                metadata.ScenarioId,
                metadata.RunId,
                metadata.RunRevision,
                metadata.GeometryVersion);
            // The batch request is sent only when some layer needs classification; otherwise an
            // empty array skips the API call. Each entry carries that layer's object type, field,
            // method and class count, computed over the same timestep window.
            var statistics = layerPlan.ClassifiedLayers.Count == 0
                ? Array.Empty<AquaViewMapDisplayStatisticsV1>()
                : ReadRequiredApiPayload<AquaViewMapDisplayStatisticsBatchV1>(
                    "aquaview.mapDisplay.statistics.batch.read",
                    new Dictionary<string, object?>
                    {
                        ["payload"] = new AquaViewMapDisplayStatisticsBatchRequestV1(
                            metadata.Contract,
                            metadata.Version,
                            metadata.ProjectId,
                            metadata.Domain,
                            "export-statistics-batch",
                            0,
                            metadata.ScenarioId,
                            metadata.RunId,
                            metadata.RunRevision,
                            metadata.GeometryVersion,
                            startIndex,
                            endIndex,
                            layerPlan.ClassifiedLayers.Select(layer => new AquaViewMapDisplayStatisticsLayerRequestV1(
                                layer.ObjectTypeId,
                                layer.FieldId,
                                layer.Method,
                                layer.ClassCount)).ToArray())
                    }).Statistics;
            cancellation.ThrowIfCancellationRequested();
            // The null argument and the empty frame, property-frame and asset-property arrays
            // leave those parts unfilled here. Stream's delegates produce frames, 3D geometry,
            // asset properties and other layers on demand, after this method returns. The frame
            // request reads metadata.Timesteps[startIndex] only when its delegate runs, and its
            // own layer list stays empty because exportLayers is passed alongside.
            return new MapDisplayExportData(definition, metadata, geometry, null, Array.Empty<AquaViewMapDisplayFrameV1>(), Array.Empty<MapDisplayExportPropertyFrame>(), Array.Empty<MapDisplayExportAssetProperty>(), statistics)
            {
                Stream = new MapDisplayExportStream(
                    () => ReadRequiredApiPayload<AquaViewMapDisplayStaticGeometry3DV1>(
                        "aquaview.mapDisplay.staticGeometry3d.read",
                        new Dictionary<string, object?> { ["payload"] = runRequest }),
                    () => EnumerateMapDisplayExportFrames(new AquaViewMapDisplayFrameRequestV1(
                        metadata.Contract,
                        metadata.Version,
                        metadata.ProjectId,
                        metadata.Domain,
                        "export-frame",
                        0,
                        metadata.ScenarioId,
                        metadata.RunId,
                        metadata.RunRevision,
                        metadata.GeometryVersion,
                        startIndex,
                        metadata.Timesteps[startIndex].TimestampUtc,
                        Array.Empty<AquaViewMapDisplayLayerRequest>()), exportLayers, startIndex, endIndex, frameCount, progress, layerPlan.FrameLayers.Count, metadata.Timesteps),
                    () => EnumerateMapDisplayExportAssetProperties(catalogRequest),
                    () => ArcGisMapDisplayOtherLayers.EnumerateExport(definition["otherLayers"] as JsonArray, cancellation),
                    cancellation)
            };
        }

        /// <summary>
        /// Returns root[objectName][propertyName] as an int, or fallback when the outer object or
        /// the property is absent or null. A value that GetValue&lt;int&gt; cannot convert, such as
        /// a string, throws InvalidOperationException, which also yields fallback.
        /// </summary>
        private static int ReadJsonInt(JsonObject root, string objectName, string propertyName, int fallback)
        {
            try
            {
                return root[objectName] is JsonObject outer && outer[propertyName]?.GetValue<int>() is { } value
                    ? value
                    : fallback;
            }
            catch (InvalidOperationException)
            {
                return fallback;
            }
        }

        /// <summary>
        /// Reads three secondary tables and reshapes their rows into tuples, dropping incomplete
        /// rows. It then adds system length, network assets and inspection layers, reporting
        /// progress from 10 to 85 in fixed bands.
        /// </summary>
        private object BuildSewerCctvDashboardExportData(IProgress<DashboardExportProgressUpdate>? progress = null)
        {
            progress?.Report(new DashboardExportProgressUpdate("Reading active CCTV inspections", 10));
            // activeOnly limits this read to active inspections; the array names the columns to
            // fetch.
            var inspections = ReadDashboardSecondaryRows("inspection",
                new[] { "InspectionID", "PipeID", "PeakScore", "QuickScore", "TotalScore", "MeanScore", "StructuralPeakScore", "StructuralQuickScore", "StructuralTotalScore", "StructuralMeanScore", "OMPeakScore", "OMQuickScore", "OMTotalScore", "OMMeanScore", "Date", "Time", "Direction", "Length_Surveyed", "Active" },
                new Dictionary<string, object?> { ["activeOnly"] = true });
            progress?.Report(new DashboardExportProgressUpdate($"Read {inspections.Count:N0} active CCTV inspections; reading defects", 18));
            var defects = ReadDashboardSecondaryRows("defect",
                new[] { "PipeID", "Score", "Code", "Length" });
            progress?.Report(new DashboardExportProgressUpdate($"Read {defects.Count:N0} defects; reading draft rehabilitation", 25));
            var draftRehabilitation = ReadDashboardSecondaryRows("draftRehab",
                new[] { "DraftRehabMethod", "Cost", "Length" });
            // Each field tries the PascalCase column, then the camelCase one. Missing numbers
            // become 0 and a missing Active flag counts as true. Rows without a pipe id are
            // dropped, and this pass reports within 28–38.
            var inspectionRows = TransformDashboardRows(
                inspections,
                row => (
                    inspectionId: ReadFirstNumber(row, "InspectionID", "inspectionId") ?? 0,
                    pipeId: ReadFirstString(row, "PipeID", "pipeId"),
                    active: ReadFirstBoolean(row, "Active", "active") ?? true,
                    peakScore: ReadFirstNumber(row, "PeakScore", "peakScore") ?? 0,
                    quickScore: ReadFirstString(row, "QuickScore", "quickScore"),
                    totalScore: ReadFirstNumber(row, "TotalScore", "totalScore") ?? 0,
                    meanScore: ReadFirstNumber(row, "MeanScore", "meanScore") ?? 0,
                    structuralPeakScore: ReadFirstNumber(row, "StructuralPeakScore", "structuralPeakScore") ?? 0,
                    structuralQuickScore: ReadFirstString(row, "StructuralQuickScore", "structuralQuickScore"),
                    structuralTotalScore: ReadFirstNumber(row, "StructuralTotalScore", "structuralTotalScore") ?? 0,
                    structuralMeanScore: ReadFirstNumber(row, "StructuralMeanScore", "structuralMeanScore") ?? 0,
                    omPeakScore: ReadFirstNumber(row, "OMPeakScore", "omPeakScore") ?? 0,
                    omQuickScore: ReadFirstString(row, "OMQuickScore", "omQuickScore"),
                    omTotalScore: ReadFirstNumber(row, "OMTotalScore", "omTotalScore") ?? 0,
                    omMeanScore: ReadFirstNumber(row, "OMMeanScore", "omMeanScore") ?? 0,
                    date: ReadFirstString(row, "Date", "date"),
                    time: ReadFirstString(row, "Time", "time"),
                    direction: ReadFirstString(row, "Direction", "direction"),
                    lengthSurveyed: ReadFirstNumber(row, "Length_Surveyed", "lengthSurveyed") ?? 0),
                row => row.pipeId.Length > 0,
                progress,
                "Processing CCTV inspections",
                28,
                38);
            // Defects without a code are dropped, with progress reported within 38–44.
            var defectRows = TransformDashboardRows(
                defects,
                row => (
                    code: ReadFirstString(row, "Code", "code"),
                    score: ReadFirstNumber(row, "Score", "score") ?? 0,
                    length: ReadFirstNumber(row, "Length", "length") ?? 0),
                row => row.code.Length > 0,
                progress,
                "Processing CCTV defects",
                38,
                44);
            // Rehabilitation rows without a method are dropped, with progress reported within
            // 44–47.
            var draftRehabilitationRows = TransformDashboardRows(
                draftRehabilitation,
                row => (
                    method: ReadFirstString(row, "DraftRehabMethod", "draftRehabMethod"),
                    cost: ReadFirstNumber(row, "Cost", "cost") ?? 0,
                    length: ReadFirstNumber(row, "Length", "length") ?? 0),
                row => row.method.Length > 0,
                progress,
                "Processing draft rehabilitation",
                44,
                47);
            // Sums surveyed length over the kept inspections only: rows of 120.5 and 80 give
            // 200.5.
            var mileageSurveyedMeters = inspectionRows.Sum(row => row.lengthSurveyed);
            progress?.Report(new DashboardExportProgressUpdate("Calculating CCTV mileage", 47));
            // Each remaining step gets a progress wrapper for its own band (47–55, 55–70, 70–85),
            // and a plain report marks the start of each band.
            var totalSystemLengthFeet = ReadDashboardTotalSystemLength(mileageSurveyedMeters, CreateDashboardNetworkProgress(progress, 47, 55));
            progress?.Report(new DashboardExportProgressUpdate("Collecting sewer network assets", 55));
            var networkAssets = BuildDashboardExportNetworkAssets(progress: CreateDashboardNetworkProgress(progress, 55, 70));
            progress?.Report(new DashboardExportProgressUpdate("Preparing CCTV inspection layers", 70));
            var cctvLayers = BuildDashboardExportInspectionLayers(CreateDashboardInspectionProgress(progress, 70, 85));
            progress?.Report(new DashboardExportProgressUpdate("CCTV dashboard data collected", 85));
            // The surveyed sum itself is not returned; only the total system length read with it
            // is included, next to the filtered rows, network assets and layers.
            return new
            {
                totalSystemLengthFeet,
                inspections = inspectionRows,
                defects = defectRows,
                draftRehabilitation = draftRehabilitationRows,
                networkAssets,
                cctvLayers
            };
        }
    }
}
