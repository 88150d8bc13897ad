/*
 * Answers sewer-simulation read requests by combining the loaded SWMM model, the SWMM status
 * report text file and the SWMM binary output file. ReadSewerSimulation checks the project
 * category, fetches the model, then sends each capability id to the geometry builder or to the
 * context, pump-runtime or inflow-timeseries reader. Each reader resolves a scenario name from the
 * request or the active scenario and asks the asset service for that scenario's report or output
 * path. Report parsing yields start and end dates, pump summary rows and warnings. A missing file
 * or parse failure becomes a warning or a not-ready result instead of escaping as an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using CyneTra.Application;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using AquaTwinAPI.Clients.AquaView;

namespace AquaTwinAPI.Domain.AquaView
{
    public sealed partial class AquaViewModelModuleRuntimeDataSource : IAquaViewDataSource, IAquaViewTerrainPreparer, IAquaViewFloodViewerExporter
    {
        public AquaViewReadResult ReadSewerSimulation(AquaViewReadRequest request)
        {
            // The category check runs outside the try block, so a non-sewer project gets an
            // invalid-request result rather than a not-ready one.
            if (!string.Equals(ResolveAssetCategory(request), "sewer", StringComparison.OrdinalIgnoreCase))
            {
                return AquaViewReadResult.InvalidRequest(
                    request.CapabilityId,
                    "Sewer simulation reads are only available for sewer projects.");
            }

            try
            {
                // Both a missing service instance and a missing model collapse to null here and
                // give the same not-ready answer.
                var modelInfo = ModelService.GetInstance()?.SWMMModelInfo;
                if (modelInfo == null)
                {
                    return NotReady(request, "SWMM model data is not available.");
                }

                // Capability ids are matched exactly and case-sensitively; any other id yields
                // NotSupported. For geometry, a request without a requestId is answered with id 0.
                return request.CapabilityId switch
                {
                    "aquaview.sewerSimulation.geometry.read" =>
                        AquaViewReadResult.Success(
                            request.CapabilityId,
                            nameof(AquaViewModelModuleRuntimeDataSource),
                            new AquaViewNetworkAssetsPayload(
                                request.GetInt32("requestId") ?? 0,
                                AquaViewSewerGeometry.BuildJson(modelInfo, request.HostKind, request.MapDisplayAssetProgress))),
                    "aquaview.sewerSimulation.context.read" =>
                        ReadSewerSimulationContext(request, modelInfo),
                    "aquaview.sewerSimulation.pumpRuntime.read" =>
                        ReadSewerSimulationPumpRuntime(request),
                    "aquaview.sewerSimulation.inflowTimeseries.read" =>
                        ReadSewerSimulationInflowTimeseries(request, modelInfo),
                    _ => AquaViewReadResult.NotSupported(request.CapabilityId)
                };
            }
            catch (Exception ex)
            {
                // Any exception from the readers below ends up here, so callers see a not-ready
                // result carrying the exception message instead of a thrown error.
                return NotReady(request, "Sewer simulation data could not be read: " + ex.Message);
            }
        }

        private AquaViewReadResult ReadSewerSimulationContext(
            AquaViewReadRequest request,
            SWMMModelInfo modelInfo)
        {
            var assetService = AssetService.GetInstance();
            var assetRegInfo = assetService?.AssetRegInfo;
            var scenarioName = ResolveSewerScenarioName(request, assetRegInfo?.ActiveScenario);
            // When the path lookup throws, SafeGetPath returns null, and the report reader treats
            // that like a missing file: dates come back null and a warning is added.
            var reportData = ReadSewerSimulationReport(SafeGetPath(() => AssetService.GetInstance()?.GetModelReportPath(scenarioName, true)));
            // Report dates win; the model's start day and time are used only when the report has
            // no parsable Starting Date. The ending date follows the same rule.
            var startingDate = reportData.StartingDate ??
                CombineDateAndTime(
                    modelInfo.OptionSimulation?.OptionDates?.StartDay,
                    modelInfo.OptionSimulation?.OptionDates?.StartTime);
            var endingDate = reportData.EndingDate ??
                CombineDateAndTime(
                    modelInfo.OptionSimulation?.OptionDates?.EndDay,
                    modelInfo.OptionSimulation?.OptionDates?.EndTime);
            // With no general options the flow unit falls back to the enum's default value, so a
            // unit label is always produced.
            var flowUnit = modelInfo.OptionSimulation?.OptionGeneral?.FlowUnit ?? default;
            var payload = new SewerSimulationContextPayload(
                ResolveSewerProjectTitle(),
                scenarioName,
                new SewerSimulationDuration(
                    startingDate,
                    endingDate,
                    FormatSewerDuration(startingDate, endingDate)),
                SWMMModelInfo.GetUnitLabel(
                    flowUnit,
                    "Total Inflow",
                    null,
                    "",
                    assetRegInfo?.SWMMUnitInfos,
                    false),
                modelInfo.OptionSimulation?.OptionGeneral?.InfilModel.ToString() ?? string.Empty,
                modelInfo.OptionSimulation?.OptionGeneral?.RoutingModel.ToString() ?? string.Empty,
                modelInfo.ErrRunoff,
                modelInfo.ErrFlow,
                modelInfo.ErrQuality,
                ResolveSewerReportStep(modelInfo).ToString(),
                (int)ResolveSewerReportStep(modelInfo).TotalSeconds,
                modelInfo.Conduits?.Count ?? 0,
                modelInfo.Junctions?.Count ?? 0,
                modelInfo.Outfalls?.Count ?? 0,
                modelInfo.Pumps?.Count ?? 0,
                reportData.Warnings);

            return AquaViewReadResult.Success(
                request.CapabilityId,
                nameof(AquaViewModelModuleRuntimeDataSource),
                payload);
        }

        private static string ResolveSewerProjectTitle()
        {
            var projectFolder = ProjectService.GetInstance()?.GetProjectFolder(false);
            // Trailing separators are trimmed first because Path.GetFileName returns an empty
            // string for a path ending in a separator. For example, ".../Basin.Sewer/" yields
            // "Basin.Sewer".
            var projectName = string.IsNullOrWhiteSpace(projectFolder)
                ? string.Empty
                : Path.GetFileName(projectFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

            if (projectName.EndsWith(".Sewer", StringComparison.OrdinalIgnoreCase))
            {
                // Strips the suffix case-insensitively, so "Basin.Sewer" becomes "Basin" and the
                // result is "Project: Basin".
                projectName = projectName[..^".Sewer".Length];
            }

            // An empty folder name, or one that was only ".Sewer", gets the fixed fallback title.
            return string.IsNullOrWhiteSpace(projectName)
                ? "Project: Benchmark_Case_1"
                : $"Project: {projectName}";
        }

        private AquaViewReadResult ReadSewerSimulationPumpRuntime(AquaViewReadRequest request)
        {
            // Pump runtime comes only from the status report, so this reader needs no model info.
            // When the report is missing it returns success with no rows and one warning.
            var scenarioName = ResolveSewerScenarioName(request, AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario);
            var reportData = ReadSewerSimulationReport(SafeGetPath(() => AssetService.GetInstance()?.GetModelReportPath(scenarioName, true)));
            var payload = new SewerSimulationPumpRuntimePayload(
                scenarioName,
                ResolveSewerFlowUnits(),
                reportData.PumpRows,
                reportData.Warnings);

            return AquaViewReadResult.Success(
                request.CapabilityId,
                nameof(AquaViewModelModuleRuntimeDataSource),
                payload);
        }

        private AquaViewReadResult ReadSewerSimulationInflowTimeseries(
            AquaViewReadRequest request,
            SWMMModelInfo modelInfo)
        {
            var assetRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            var scenarioName = ResolveSewerScenarioName(request, assetRegInfo?.ActiveScenario);
            var outputPath = SafeGetPath(() => AssetService.GetInstance()?.GetModelOutputPath(scenarioName, "", false));
            // Unlike the report-based readers, a missing binary output file is reported as not
            // ready rather than as a warning.
            if (string.IsNullOrWhiteSpace(outputPath) || !File.Exists(outputPath))
            {
                return NotReady(request, "SWMM output binary is not available.");
            }

            var reportStep = ResolveSewerReportStep(modelInfo);
            // Time labels here always start from the model's start day and time, not from the
            // report's Starting Date used by the context reader.
            var startingDate = CombineDateAndTime(
                modelInfo.OptionSimulation?.OptionDates?.StartDay,
                modelInfo.OptionSimulation?.OptionDates?.StartTime);
            var unitInfos = assetRegInfo?.SWMMUnitInfos;
            var warnings = new List<string>();
            var series = new List<SewerSimulationTimeseries>();

            IReadOnlyList<string> timesteps = Array.Empty<string>();
            var outfallValues = new List<double>();
            var systemValues = new List<double>();
            var systemOutput = new List<Dictionary<string, float>>();
            var systemGraphSeries = new List<SewerSimulationTimeseries>();
            var systemErrMsg = string.Empty;
            // Reads the system-wide output series first. On success its row count sets the time
            // labels that every later series reuses.
            if (ModelService.GetInstance().ReadSWMMsystemOutputTSData(
                    outputPath,
                    ref systemOutput,
                    ref systemErrMsg,
                    assetRegInfo?.FlowPrecision ?? 2,
                    assetRegInfo?.OutputPrecision ?? 2,
                    unitInfos))
            {
                timesteps = BuildSewerTimestepLabels(systemOutput.Count, startingDate, reportStep);
                systemValues = systemOutput
                    .Select(row => row.TryGetValue("Total Inflow", out var value) ? (double)value : 0d)
                    .ToList();
                systemGraphSeries = BuildSewerSystemGraphSeries(
                    systemOutput,
                    timesteps,
                    ResolveSewerFlowUnits()).ToList();
            }
            else
            {
                // A failed system read is not fatal: the outfall loop can still supply labels, and
                // the summed outfall flow replaces the system series further down.
                warnings.Add($"System Total Inflow could not be read: {systemErrMsg}");
            }

            // Only active outfalls are considered. When outfallIds are given, they filter that set
            // but do not change its order.
            var outfalls = SelectSewerOutfalls(modelInfo, request.GetStringList("outfallIds"));
            var maxAssets = request.GetInt32("maxAssets") ?? SewerSimulationDefaultMaxTimeseriesAssets;
            // The cap never drops below one. A maxAssets of 0 or a negative value still reads the
            // first outfall, and a cap of 3 over five outfalls keeps the first three.
            outfalls = outfalls.Take(Math.Max(1, maxAssets)).ToArray();

            foreach (var outfall in outfalls)
            {
                var outputSeries = new List<Dictionary<string, float>>();
                var readOutputErrMsg = string.Empty;
                var outputIndex = ModelService.GetInstance().GetAssetOutputIndex(
                    outputPath,
                    SWMMOutputSectionType.Outfall,
                    outfall.AssetId ?? string.Empty,
                    ref readOutputErrMsg);
                // A negative index means the outfall was not found in the output file. It is
                // recorded as a warning and skipped, leaving no series for it.
                if (outputIndex < 0)
                {
                    warnings.Add($"{outfall.AssetId}: {readOutputErrMsg}");
                    continue;
                }

                if (!ModelService.GetInstance().ReadSWMMOutputTSData(
                        outputPath,
                        (int)SWMMOutputSectionType.Outfall,
                        outputIndex,
                        ref outputSeries,
                        ref readOutputErrMsg,
                        0,
                        0,
                        assetRegInfo?.FlowPrecision ?? 2,
                        assetRegInfo?.OutputPrecision ?? 2,
                        unitInfos))
                {
                    warnings.Add($"{outfall.AssetId}: {readOutputErrMsg}");
                    continue;
                }

                // When the system read failed, the first outfall that reads successfully sets the
                // labels and the length of the running sum.
                if (timesteps.Count == 0)
                {
                    timesteps = BuildSewerTimestepLabels(outputSeries.Count, startingDate, reportStep);
                    outfallValues = Enumerable.Repeat(0d, outputSeries.Count).ToList();
                }
                else if (outfallValues.Count == 0)
                {
                    outfallValues = Enumerable.Repeat(0d, outputSeries.Count).ToList();
                }

                var values = outputSeries
                    .Select(row => row.TryGetValue("Total Inflow", out var value) ? (double)value : 0d)
                    .ToArray();
                // Adds only over the shorter of the two lengths. If the sum has 96 slots and an
                // outfall has 100 values, its last 4 values are left out of the total.
                for (var index = 0; index < Math.Min(outfallValues.Count, values.Length); index++)
                {
                    outfallValues[index] += values[index];
                }

                // Every outfall series reuses the shared labels, even when its own value count
                // differs from the label count.
                series.Add(new SewerSimulationTimeseries(
                    outfall.AssetId ?? string.Empty,
                    $"Outfall {outfall.AssetId}: Total Inflow",
                    timesteps,
                    values,
                    ResolveSewerFlowUnits()));
            }

            // The summed outfall flow stands in for the system total only when the system read
            // gave no values. If no outfall was read either, the system series is empty.
            if (systemValues.Count == 0)
            {
                systemValues = outfallValues;
            }

            var payload = new SewerSimulationInflowTimeseriesPayload(
                scenarioName,
                "Total Inflow",
                ResolveSewerFlowUnits(),
                new SewerSimulationTimeseries(
                    "system",
                    "System: Total Inflow",
                    timesteps,
                    systemValues,
                    ResolveSewerFlowUnits()),
                series,
                systemGraphSeries,
                warnings);

            return AquaViewReadResult.Success(
                request.CapabilityId,
                nameof(AquaViewModelModuleRuntimeDataSource),
                payload);
        }

        /// <summary>
        /// A lazy iterator that yields two series, total inflow and reported rainfall. It walks
        /// systemOutput again each time the sequence is enumerated, and the caller materializes it
        /// with ToList.
        /// </summary>
        private static IEnumerable<SewerSimulationTimeseries> BuildSewerSystemGraphSeries(
            IReadOnlyList<Dictionary<string, float>> systemOutput,
            IReadOnlyList<string> timesteps,
            string units)
        {
            yield return new SewerSimulationTimeseries(
                "system",
                "System: Total Inflow",
                timesteps,
                systemOutput.Select(row =>
                    TryGetSewerSystemOutputValue(
                        row,
                        ["Total Inflow", "DAILY INFLOW TO SYSTEM"],
                        out var value)
                        ? value
                        : 0d).ToArray(),
                units);

            yield return new SewerSimulationTimeseries(
                "system",
                "System: Reported Average Rainfall",
                timesteps,
                systemOutput.Select(row =>
                    TryGetSewerSystemOutputValue(
                        row,
                        ["Reported Average Rainfall", "Rain Gage 1:18.5 GB Reno NV", "#RG_MSJ", "RG_MSJ"],
                        out var value)
                        ? value
                        : 0d).ToArray(),
                "IN");
        }

        private static bool TryGetSewerSystemOutputValue(
            IReadOnlyDictionary<string, float> row,
            IReadOnlyList<string> sourceNames,
            out double value)
        {
            foreach (var sourceName in sourceNames)
            {
                // An exact key lookup comes first, and only then a case-insensitive scan for the
                // same name. So each name is fully checked before the next name is tried.
                if (row.TryGetValue(sourceName, out var directValue))
                {
                    value = directValue;
                    return true;
                }

                var matching = row.FirstOrDefault(item =>
                    string.Equals(item.Key, sourceName, StringComparison.OrdinalIgnoreCase));
                // FirstOrDefault returns a default pair with a null key when nothing matches, and
                // this check tells that apart from a real match. A key that is blank in the row is
                // treated as no match as well.
                if (!string.IsNullOrWhiteSpace(matching.Key))
                {
                    value = matching.Value;
                    return true;
                }
            }

            value = 0;
            return false;
        }

        private static string ResolveSewerScenarioName(
            AquaViewReadRequest request,
            string activeScenario)
        {
            // The "scenarioName" key takes precedence over "scenario". A value that is only
            // whitespace counts as absent and falls through to the active scenario.
            var requested = request.GetString("scenarioName") ?? request.GetString("scenario");
            if (!string.IsNullOrWhiteSpace(requested)) return requested.Trim();
            // When neither the request nor the active scenario gives a name, the class's
            // DefaultScenarioName is used. Any name that is used has its whitespace trimmed.
            return string.IsNullOrWhiteSpace(activeScenario)
                ? DefaultScenarioName
                : activeScenario.Trim();
        }

        private static string? SafeGetPath(Func<string?> resolve)
        {
            try
            {
                return resolve();
            }
            catch
            {
                return null;
            }
        }

        private static SewerSimulationReportData ReadSewerSimulationReport(string? reportPath)
        {
            var warnings = new List<string>();
            // The warnings list is created before any work so that both failure paths below can
            // return the warning text with the empty result.
            if (string.IsNullOrWhiteSpace(reportPath) || !File.Exists(reportPath))
            {
                warnings.Add("SWMM status report file is not available.");
                return new SewerSimulationReportData(null, null, Array.Empty<SewerSimulationPumpRuntimeRow>(), warnings);
            }

            try
            {
                // The whole file is read into memory, and the date and pump searches each scan
                // these lines separately.
                var lines = File.ReadAllLines(reportPath);
                return new SewerSimulationReportData(
                    FindSewerReportDate(lines, "Starting Date"),
                    FindSewerReportDate(lines, "Ending Date"),
                    ParseSewerPumpRuntimeRows(lines),
                    warnings);
            }
            catch (Exception ex)
            {
                warnings.Add("SWMM status report could not be parsed: " + ex.Message);
                return new SewerSimulationReportData(null, null, Array.Empty<SewerSimulationPumpRuntimeRow>(), warnings);
            }
        }

        private static DateTime? FindSewerReportDate(IReadOnlyList<string> lines, string label)
        {
            foreach (var line in lines)
            {
                // Uses the first line that contains the label and whose remainder parses as a
                // date. A line that contains the label but fails to parse does not stop the
                // search.
                var index = line.IndexOf(label, StringComparison.OrdinalIgnoreCase);
                if (index < 0) continue;

                // Trimming spaces, dots, colons and tabs strips dotted leaders, so "Starting Date
                // ...... <value>" leaves just the value. The value is then parsed with invariant
                // culture as local time.
                var value = line[(index + label.Length)..].Trim(' ', '.', ':', '\t');
                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var parsed))
                {
                    return parsed;
                }
            }

            return null;
        }

        private static IReadOnlyList<SewerSimulationPumpRuntimeRow> ParseSewerPumpRuntimeRows(IReadOnlyList<string> lines)
        {
            var rows = new List<SewerSimulationPumpRuntimeRow>();
            // A two-state scan: lines are ignored until one trims to exactly "Pumping Summary" (in
            // any case), and only the lines after it are parsed as rows.
            var inPumpSummary = false;
            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                if (!inPumpSummary)
                {
                    inPumpSummary = trimmed.Equals("Pumping Summary", StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                // Blank lines, star-banner lines and dash rules inside the section are skipped
                // without ending it.
                if (trimmed.Length == 0 || trimmed.StartsWith("*", StringComparison.Ordinal)) continue;
                if (trimmed.StartsWith("-", StringComparison.Ordinal)) continue;
                // Since && binds tighter than ||, the scan stops at a line that mentions
                // "Pollutant", or at one that mentions "Summary" without "Pumping", which marks
                // the next report section.
                if (trimmed.Contains("Pollutant", StringComparison.OrdinalIgnoreCase) ||
                    trimmed.Contains("Summary", StringComparison.OrdinalIgnoreCase) &&
                    !trimmed.Contains("Pumping", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                var tokens = Regex.Split(trimmed, @"\s+")
                    .Where(token => token.Length > 0)
                    .ToArray();
                // Only lines with at least eight tokens are treated as pump rows. Column headings
                // and other text fail the numeric checks below and are skipped.
                if (tokens.Length < 8) continue;

                // The first token is taken as the pump name and all the rest are parsed as
                // numbers, with unparsable tokens becoming null. Because eight values are needed,
                // a row must in effect hold a name plus eight numbers.
                var values = tokens.Skip(1).Select(ParseSewerNullableDouble).ToArray();
                // The first, second and fourth numbers are required, while the others may be null.
                // For example, a name followed by eight numbers fills values[0] to values[7] and
                // leaves the ninth slot null.
                if (values.Length < 8 || values[0] == null || values[1] == null || values[3] == null) continue;

                rows.Add(new SewerSimulationPumpRuntimeRow(
                    tokens[0],
                    values[0] ?? 0,
                    (int)Math.Round(values[1] ?? 0),
                    values[2],
                    values[3] ?? 0,
                    values[4],
                    values[5],
                    values[6],
                    values[7],
                    values.Length > 8 ? values[8] : null));
            }

            return rows;
        }

        private static IReadOnlyList<Outfall> SelectSewerOutfalls(
            SWMMModelInfo modelInfo,
            IReadOnlyList<string>? requestedOutfallIds)
        {
            // Inactive outfalls are never returned, even when requested by id. A null outfall list
            // yields an empty array.
            var active = modelInfo.Outfalls?
                .Where(outfall => outfall.Active)
                .ToArray() ?? Array.Empty<Outfall>();
            if (requestedOutfallIds == null || requestedOutfallIds.Count == 0) return active;

            // Ids are matched case-insensitively. Requested ids that match no active outfall are
            // silently ignored, so the result can be empty.
            var requested = requestedOutfallIds.ToHashSet(StringComparer.OrdinalIgnoreCase);
            return active.Where(outfall => requested.Contains(outfall.AssetId ?? string.Empty)).ToArray();
        }

        private static IReadOnlyList<string> BuildSewerTimestepLabels(
            int count,
            DateTime? start,
            TimeSpan reportStep)
        {
            var labels = new string[count];
            for (var index = 0; index < count; index++)
            {
                // Labels begin one report step after the start, marking the end of each step. For
                // example, a start at midnight with a 15-minute step and three rows gives 00:15,
                // 00:30 and 00:45, each prefixed by month and day. With no start, labels are plain
                // indexes "0", "1" and so on.
                labels[index] = start == null
                    ? index.ToString(CultureInfo.InvariantCulture)
                    : (start.Value + TimeSpan.FromTicks(reportStep.Ticks * (index + 1)))
                        .ToString("M/d HH:mm", CultureInfo.InvariantCulture);
            }

            return labels;
        }

        private static TimeSpan ResolveSewerReportStep(SWMMModelInfo modelInfo)
        {
            var reportStep = modelInfo.OptionSimulation?.OptionTimeSteps?.ReportStep;
            // A step that is missing, unparsable, zero or negative becomes 15 minutes. A value of
            // "01:00:00" parses to one hour.
            return TimeSpan.TryParse(reportStep, CultureInfo.InvariantCulture, out var parsed) && parsed > TimeSpan.Zero
                ? parsed
                : TimeSpan.FromMinutes(15);
        }

        private static DateTime? CombineDateAndTime(DateTime? day, string? timeText)
        {
            if (day == null) return null;
            // Time text that is null or unparsable counts as midnight, so a known day always
            // yields a date. For example, "06:30:00" yields that day at 06:30.
            if (!TimeSpan.TryParse(timeText, CultureInfo.InvariantCulture, out var time))
            {
                time = TimeSpan.Zero;
            }

            // The day's own time part is discarded in favour of the parsed time.
            return day.Value.Date + time;
        }

        private static string FormatSewerDuration(DateTime? start, DateTime? end)
        {
            if (start == null || end == null) return string.Empty;

            // The year appears once at the end when both dates share a year, following the pattern
            // M/d-M/d yyyy. Otherwise each date carries its own year.
            return start.Value.Year == end.Value.Year
                ? $"{start.Value:M/d}-{end.Value:M/d yyyy}"
                : $"{start.Value:M/d/yyyy}-{end.Value:M/d/yyyy}";
        }

        private static string ResolveSewerFlowUnits()
        {
            // The services are looked up again on every call rather than passed in, so the label
            // follows the currently loaded model and unit settings.
            var assetRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            var modelInfo = ModelService.GetInstance()?.SWMMModelInfo;
            var flowUnit = modelInfo?.OptionSimulation?.OptionGeneral?.FlowUnit ?? default;
            return SWMMModelInfo.GetUnitLabel(
                flowUnit,
                "Total Inflow",
                null,
                "",
                assetRegInfo?.SWMMUnitInfos,
                false);
        }

        private static double? ParseSewerNullableDouble(string value)
        {
            // Parsing uses invariant culture with the Float style, so exponents are accepted,
            // while thousands separators or a decimal comma make the token null.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
                ? parsed
                : null;
        }

        /// <summary>
        /// Shared serializer settings for the class that write property names in camelCase.
        /// </summary>
        static readonly JsonSerializerOptions ExportJsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        /// <summary>
        /// A fixed 45-second limit held as a class-wide constant value.
        /// </summary>
        static readonly TimeSpan NetworkAssetsReadTimeout = TimeSpan.FromSeconds(45);

        /// <summary>
        /// An exception type that carries only a message, nested inside this class.
        /// </summary>
        sealed class MapDisplayFrameUnavailableException : Exception
        { public MapDisplayFrameUnavailableException(string message) : base(message) { } }
    }
}
