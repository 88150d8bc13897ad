/*
 * Opens a scenario's result file for Map Display and reads single-timestep frames, whole-run
 * summaries, timelines and change-detection tokens from it. Each public entry first resolves the
 * output path through AssetService.GetModelOutputPath and fails, with a reason or a null result,
 * when that path is blank or the file is absent. FrameReader holds one opened Water or Sewer model
 * together with the resolved path. It remembers the last timestep it loaded, so a repeated request
 * for the same frame skips the native read. Tokens built from file size and last-write ticks let
 * callers notice that result files changed between reads, and TryCreateSummaryModel compares
 * tokens taken before and after loading.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule.Service
{
    /// <summary>
    /// Owns approved scenario-result reads for isolated Map Display.
    /// </summary>
    public static class MapDisplayRunResultService
    {
        /// <summary>
        /// Leading marker of every token built by CreateArtifactToken. IsTrustedArtifactToken looks
        /// for it with an ordinal prefix match.
        /// </summary>
        private const string ArtifactPrefix = "run-artifact-v1:";

        /// <summary>
        /// Holds one opened model for a scenario and reads timesteps into it on demand. Each read
        /// mutates that model in place, so a returned model reflects the latest successful read.
        /// TryCreateFrameReader sets only one of the Water and Sewer models, so the shared timestep
        /// cache never mixes the two.
        /// </summary>
        public sealed class FrameReader
        {
            private readonly AssetService _assetService;
            private readonly AssetRegInfo _registration;
            private readonly string _scenarioName;
            private readonly string _outputPath;
            private readonly WaterModelInfo _waterModel;
            private readonly SWMMModelInfo _sewerModel;
            /// <summary>
            /// Timestep the model currently holds. Null means nothing has been loaded yet, or that
            /// a summary read has invalidated the loaded frame.
            /// </summary>
            private int? _loadedTimestepIndex;
            /// <summary>
            /// Set once the sewer output summary has been read, so later requests with
            /// includeOutputSummary skip that read.
            /// </summary>
            private bool _sewerOutputSummaryLoaded;

            internal FrameReader(
                AssetService assetService,
                AssetRegInfo registration,
                string scenarioName,
                string outputPath,
                WaterModelInfo waterModel,
                SWMMModelInfo sewerModel)
            {
                _assetService = assetService;
                _registration = registration;
                _scenarioName = scenarioName;
                _outputPath = outputPath;
                _waterModel = waterModel;
                _sewerModel = sewerModel;
            }

            public WaterModelInfo TryReadWaterFrame(int timestepIndex, out string reason)
            {
                reason = string.Empty;
                if (_waterModel == null)
                {
                    reason = "The isolated Water model is unavailable for the requested Map Display frame.";
                    return null;
                }

                // Same timestep as the last successful read: the model already holds that frame
                // and its supplemental results, so it is returned without touching the file.
                // Comparing the null int? to an int is false, so the first call always reads.
                if (_loadedTimestepIndex == timestepIndex)
                    return _waterModel;

                var nativeReason = string.Empty;
                // The native read reports failure through a ref string. A blank string falls back
                // to a message that names the timestep.
                if (!_waterModel.ReadOutputBinary(
                        _outputPath,
                        timestepIndex,
                        ref nativeReason,
                        _registration.FlowPrecision,
                        _registration.OutputPrecision,
                        _registration.WaterUnitInfos))
                {
                    reason = string.IsNullOrWhiteSpace(nativeReason)
                        ? $"Water result timestep '{timestepIndex}' could not be read."
                        : nativeReason;
                    return null;
                }

                // Optional companion results are layered onto the frame only after the base read
                // succeeds. Their failures never make this method fail.
                TryApplyWaterSupplementalResults(
                    _waterModel,
                    _assetService,
                    _registration,
                    _scenarioName,
                    _outputPath,
                    timestepIndex);
                // Cached only after both steps finish, so a failed read is attempted again on the
                // next request for that index.
                _loadedTimestepIndex = timestepIndex;
                return _waterModel;
            }

            public SWMMModelInfo TryReadSewerFrame(
                int timestepIndex,
                out string reason,
                bool includeOutputSummary = false)
            {
                reason = string.Empty;
                if (_sewerModel == null)
                {
                    reason = "The isolated Sewer model is unavailable for the requested Map Display frame.";
                    return null;
                }

                // The summary is loaded at most once per reader, and only when a caller asks for
                // it, because the q/Q capacity view depends on it.
                if (includeOutputSummary && !_sewerOutputSummaryLoaded)
                {
                    var summaryReason = string.Empty;
                    if (!_sewerModel.ReadOutputSummary(
                            _outputPath,
                            ref summaryReason,
                            _registration.FlowPrecision,
                            _registration.OutputPrecision,
                            _registration.SWMMUnitInfos))
                    {
                        reason = string.IsNullOrWhiteSpace(summaryReason)
                            ? "Sewer capacity output required for q/Q is unavailable."
                            : summaryReason;
                        return null;
                    }

                    _sewerOutputSummaryLoaded = true;
                    // Clearing the cache forces the timestep read below to run even for the index
                    // already held. The frame is therefore read again after the summary load, and
                    // UpdateDesignDD is applied again.
                    _loadedTimestepIndex = null;
                }

                if (_loadedTimestepIndex == timestepIndex)
                    return _sewerModel;

                var nativeReason = string.Empty;
                if (!_sewerModel.ReadOutputBinary(
                        _outputPath,
                        timestepIndex,
                        ref nativeReason,
                        false,
                        _registration.FlowPrecision,
                        _registration.OutputPrecision,
                        _registration.SWMMUnitInfos))
                {
                    reason = string.IsNullOrWhiteSpace(nativeReason)
                        ? $"Sewer result timestep '{timestepIndex}' could not be read."
                        : nativeReason;
                    return null;
                }

                // Recomputed after each fresh timestep read, using the registration's MaxDD and
                // ConduitCapacities. Cached frames skip this because the model already holds the
                // result.
                _sewerModel.UpdateDesignDD(_registration.MaxDD, _registration.ConduitCapacities);
                _loadedTimestepIndex = timestepIndex;
                return _sewerModel;
            }
        }

        /// <summary>
        /// Resolves and checks the output path, then opens the isolated model for the requested
        /// network type. Water needs a non-null modelService, while Sewer never uses it. On
        /// failure, reader is null and reason names the failing step. An exception from path
        /// resolution becomes a reason carrying the exception message.
        /// </summary>
        public static bool TryCreateFrameReader(
            AssetService assetService,
            ModelService modelService,
            AssetRegInfo registration,
            string scenarioName,
            bool isWater,
            out FrameReader reader,
            out string reason)
        {
            reader = null;
            reason = string.Empty;

            string outputPath;
            try
            {
                outputPath = assetService.GetModelOutputPath(scenarioName, string.Empty, false);
            }
            catch (Exception ex)
            {
                reason = $"The result artifact path is unavailable for Map Display: {ex.Message}";
                return false;
            }

            // A blank path and a missing file are both reported as an unavailable artifact, with
            // the network type named in the message.
            if (string.IsNullOrWhiteSpace(outputPath) || !File.Exists(outputPath))
            {
                reason = $"The {(isWater ? "Water" : "Sewer")} result artifact is unavailable for the requested Map Display frame.";
                return false;
            }

            WaterModelInfo waterModel = null;
            SWMMModelInfo sewerModel = null;
            if (isWater)
            {
                if (modelService == null)
                {
                    reason = "The active Water model session is not ready for Map Display reads.";
                    return false;
                }

                waterModel = AssetDataService.OpenWaterModelInfoForRead(assetService, modelService, scenarioName);
                if (waterModel == null)
                {
                    reason = "The isolated Water model is unavailable for the requested Map Display frame.";
                    return false;
                }
            }
            else
            {
                sewerModel = AssetDataService.OpenSewerModelInfoForRead(assetService, scenarioName);
                if (sewerModel == null)
                {
                    reason = "The isolated Sewer model is unavailable for the requested Map Display frame.";
                    return false;
                }
            }

            reader = new FrameReader(
                assetService,
                registration,
                scenarioName,
                outputPath,
                waterModel,
                sewerModel);
            return true;
        }

        /// <summary>
        /// Loads whole-run summaries rather than one timestep. It returns the model as object: a
        /// WaterModelInfo when isWater is true, otherwise a SWMMModelInfo. A token taken before
        /// loading is compared with one taken afterwards, so summaries built from files rewritten
        /// mid-load are discarded.
        /// </summary>
        public static bool TryCreateSummaryModel(
            AssetService assetService,
            ModelService modelService,
            AssetRegInfo registration,
            string scenarioName,
            bool isWater,
            out object summaryModel,
            out string reason)
        {
            summaryModel = null;
            reason = string.Empty;

            var outputPath = assetService.GetModelOutputPath(scenarioName, string.Empty, false);
            if (!File.Exists(outputPath))
            {
                reason = "The Map Display result artifact is unavailable for run summaries.";
                return false;
            }

            // Taken before any read. If this is null (missing file or error), the final check
            // fails even when loading succeeds.
            var artifactToken = TryReadArtifactToken(assetService, scenarioName);
            if (isWater)
            {
                var waterModel = AssetDataService.OpenWaterModelInfoForRead(assetService, modelService, scenarioName);
                if (waterModel == null
                    || !waterModel.ReadOutputSummary(
                        outputPath,
                        ref reason,
                        registration.FlowPrecision,
                        registration.OutputPrecision,
                        registration.WaterUnitInfos))
                {
                    if (string.IsNullOrWhiteSpace(reason))
                        reason = "Water run summaries could not be read.";
                    return false;
                }

                summaryModel = waterModel;
            }
            else
            {
                // Sewer summaries come from the companion report beside the output file, with the
                // extension swapped, e.g. run.out gives run.rpt2.
                var rptPath = Path.ChangeExtension(outputPath, ".rpt2");
                if (!File.Exists(rptPath))
                {
                    reason = "The sewer run summary report is unavailable.";
                    return false;
                }

                var sewerModel = AssetDataService.OpenSewerModelInfoForRead(assetService, scenarioName);
                // The same reason string passes through both native calls. A non-blank reason left
                // after both calls return true is still treated as failure.
                if (sewerModel == null
                    || !sewerModel.PopulateNetworkIndex(outputPath, ref reason)
                    || !sewerModel.ReadAdditionReport(
                        rptPath,
                        registration.FlowPrecision,
                        registration.OutputPrecision,
                        ref reason,
                        registration.SWMMUnitInfos)
                    || !string.IsNullOrWhiteSpace(reason))
                {
                    if (string.IsNullOrWhiteSpace(reason))
                        reason = "Sewer run summaries could not be read.";
                    return false;
                }

                // Capacity figures are derived from the registration's MaxDD, ConduitCapacities,
                // flow precision and SWMM units before the model is handed out.
                sewerModel.UpdateDesignCapacity(
                    registration.MaxDD,
                    registration.ConduitCapacities,
                    registration.FlowPrecision,
                    registration.SWMMUnitInfos);
                summaryModel = sewerModel;
            }

            // For Sewer the token also covers the report file, so a rewritten .rpt2 alone also
            // fails this check and clears summaryModel.
            if (artifactToken == null
                || artifactToken != TryReadArtifactToken(assetService, scenarioName))
            {
                summaryModel = null;
                reason = "The Map Display result files changed while summaries were loading.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null rather than a reason on any failure: a path error, a missing file, or a
        /// time header that cannot be used. Unlike the frame readers, both network types go through
        /// modelService here.
        /// </summary>
        public static MapDisplayRunTimeline TryReadTimeline(
            AssetService assetService,
            ModelService modelService,
            string scenarioName,
            bool isWater)
        {
            string outputPath;
            try
            {
                outputPath = assetService.GetModelOutputPath(scenarioName, string.Empty, false);
            }
            catch
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(outputPath) || !File.Exists(outputPath))
                return null;

            return isWater
                ? TryReadWaterTimeline(modelService, outputPath)
                : TryReadSewerTimeline(modelService, outputPath);
        }

        /// <summary>
        /// The category comes from the service's own registration rather than from the caller, so a
        /// Sewer registration yields a token that includes the report file. Any exception collapses
        /// to null, which TryCreateSummaryModel treats as no usable token.
        /// </summary>
        public static string TryReadArtifactToken(AssetService assetService, string scenarioName)
        {
            try
            {
                var outputPath = assetService.GetModelOutputPath(scenarioName, string.Empty, false);
                return string.IsNullOrWhiteSpace(outputPath) || !File.Exists(outputPath)
                    ? null
                    : CreateArtifactToken(outputPath, assetService.AssetRegInfo?.AssetCategory == AssetCategory.Water);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a new FrameReader on every call, so nothing is cached between calls. Repeated
        /// frames are cheaper through a reader kept from TryCreateFrameReader.
        /// </summary>
        public static WaterModelInfo TryReadWaterFrame(
            AssetService assetService,
            ModelService modelService,
            AssetRegInfo registration,
            string scenarioName,
            int timestepIndex,
            out string reason)
        {
            if (!TryCreateFrameReader(
                    assetService,
                    modelService,
                    registration,
                    scenarioName,
                    isWater: true,
                    out var reader,
                    out reason))
            {
                return null;
            }

            return reader.TryReadWaterFrame(timestepIndex, out reason);
        }

        /// <summary>
        /// Sewer counterpart that passes no modelService, since the Sewer path of
        /// TryCreateFrameReader never uses it. It does not request the output summary.
        /// </summary>
        public static SWMMModelInfo TryReadSewerFrame(
            AssetService assetService,
            AssetRegInfo registration,
            string scenarioName,
            int timestepIndex,
            out string reason)
        {
            reason = string.Empty;
            if (!TryCreateFrameReader(
                    assetService,
                    null,
                    registration,
                    scenarioName,
                    isWater: false,
                    out var reader,
                    out reason))
            {
                reason = string.IsNullOrWhiteSpace(reason)
                    ? "The active AquaTwin model session is not ready for Map Display reads."
                    : reason;
                return null;
            }

            return reader.TryReadSewerFrame(timestepIndex, out reason);
        }

        /// <summary>
        /// True only for a non-null string that starts with the prefix under ordinal comparison. A
        /// null token yields null from the ?. call, and the == true comparison turns that into
        /// false.
        /// </summary>
        public static bool IsTrustedArtifactToken(string artifactToken)
            => artifactToken?.StartsWith(ArtifactPrefix, StringComparison.Ordinal) == true;

        private static MapDisplayRunTimeline TryReadWaterTimeline(
            ModelService modelService,
            string outputPath)
        {
            int startSeconds = 0;
            int stepSeconds = 0;
            int endSeconds = 0;
            var reason = string.Empty;
            // Rejects a failed header read, a non-positive step, or an end before the start. Each
            // of these would make the period arithmetic below meaningless.
            if (!modelService.ReadOutputTimeInfo(
                    outputPath,
                    ref startSeconds,
                    ref stepSeconds,
                    ref endSeconds,
                    ref reason)
                || stepSeconds <= 0
                || endSeconds < startSeconds)
            {
                return null;
            }

            int periodCount;
            try
            {
                // Example: start 0, step 3600 and end 86400 give 86400/3600 + 1 = 25 periods.
                // Integer division drops a partial final step, and checked turns an overflow into
                // null instead of a wrapped count.
                periodCount = checked(((endSeconds - startSeconds) / stepSeconds) + 1);
            }
            catch (OverflowException)
            {
                return null;
            }

            var declaredPeriodCount = ReadWaterOutputPeriodCount(outputPath);
            if (!declaredPeriodCount.HasValue)
                return null;

            // The count declared in the file's trailer caps the computed count, so no label points
            // past the periods actually stored. For example, 25 computed and 24 declared gives 24.
            periodCount = Math.Min(periodCount, declaredPeriodCount.Value);

            if (periodCount <= 0)
                return null;

            // Offsets are widened to long before multiplying, so index times step cannot overflow
            // int. Each timestamp is elapsed seconds placed on the Unix epoch at UTC.
            var timestamps = Enumerable.Range(0, periodCount)
                .Select(index => DateTimeOffset.UnixEpoch.AddSeconds(
                    startSeconds + ((long)index * stepSeconds)))
                .ToArray();
            // Labels show elapsed hh:mm:ss, and the hours do not wrap at 24: an offset of 90000
            // seconds gives 25:00:00.
            var labels = Enumerable.Range(0, periodCount)
                .Select(index =>
                {
                    var timestamp = startSeconds + ((long)index * stepSeconds);
                    return string.Format(
                        CultureInfo.InvariantCulture,
                        "{0:00}:{1:00}:{2:00}",
                        timestamp / 3_600L,
                        (timestamp / 60L) % 60L,
                        timestamp % 60L);
                })
                .ToArray();

            return new MapDisplayRunTimeline(
                timestamps,
                labels,
                CreateArtifactToken(outputPath, true));
        }

        /// <summary>
        /// Validates the Water output file's trailer magic and length before
        /// trusting the period count it declares.
        /// </summary>
        internal static int? ReadWaterOutputPeriodCount(string outputPath)
        {
            // The trailer is three ints read from the end of the file: the declared period count,
            // one skipped value, and a closing marker.
            const long fileTrailerSize = 12L;
            try
            {
                // FileShare.ReadWrite lets this open succeed while another handle holds the file
                // open for writing.
                using var stream = new FileStream(
                    outputPath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite);
                using var reader = new BinaryReader(stream);

                const long headerSize = 48L;
                // A file shorter than header plus trailer, or whose first int does not match the
                // expected marker, is rejected before any further reads.
                if (stream.Length < headerSize + fileTrailerSize
                    || reader.ReadInt32() != 516114521)
                {
                    return null;
                }

                // Skipped value; only the four counts that follow feed the size checks.
                reader.ReadInt32();
                var nodeCount = reader.ReadInt32();
                var tankCount = reader.ReadInt32();
                var linkCount = reader.ReadInt32();
                var pumpCount = reader.ReadInt32();
                if (nodeCount < 0 || tankCount < 0 || linkCount < 0 || pumpCount < 0)
                    return null;

                // Minimum byte count before the period data, built from a fixed part plus per-item
                // sizes. For example, 10 nodes and 5 links with no tanks or pumps give 888 + 360 +
                // 260 = 1508.
                var expectedStaticSize = 888L
                    + (36L * nodeCount)
                    + (52L * linkCount)
                    + (8L * tankCount)
                    + (28L * pumpCount);

                // Bytes each stored period occupies. With 10 nodes and 5 links this is 160 + 160 =
                // 320.
                var bytesPerPeriod = (16L * nodeCount) + (32L * linkCount);

                stream.Position = stream.Length - fileTrailerSize;
                var declaredPeriodCount = reader.ReadInt32();
                reader.ReadInt32();
                var trailingMagic = reader.ReadInt32();

                // The declared count is accepted only if the static part plus that many periods
                // fits before the trailer. With 1508 and 320 bytes, 24 periods need 9188 bytes
                // ahead of the trailer. A network with no nodes and no links fails through
                // bytesPerPeriod.
                if (trailingMagic != 516114521
                    || declaredPeriodCount <= 0
                    || bytesPerPeriod <= 0
                    || expectedStaticSize + (bytesPerPeriod * declaredPeriodCount) > stream.Length - fileTrailerSize)
                {
                    return null;
                }

                return declaredPeriodCount;
            }
            catch (IOException)
            {
                // Short reads throw EndOfStreamException, which is an IOException, so truncated
                // files also end up here as null.
                return null;
            }
        }

        private static MapDisplayRunTimeline TryReadSewerTimeline(
            ModelService modelService,
            string outputPath)
        {
            var startDay = 0D;
            var stepSeconds = 0L;
            var periodCount = 0L;
            var reason = string.Empty;
            // A period count above int.MaxValue is rejected, so the int casts below cannot
            // truncate it.
            if (!modelService.ReadSWMMOutputTimeInfo(
                    outputPath,
                    ref startDay,
                    ref stepSeconds,
                    ref periodCount,
                    ref reason)
                || stepSeconds <= 0
                || periodCount <= 0
                || periodCount > int.MaxValue)
            {
                return null;
            }

            try
            {
                // The start is a day-based date, so the step is converted to days. For example,
                // 900 seconds is 900/86400, about 0.0104 days.
                var stepDays = stepSeconds / 86_400D;
                // Period index 0 sits one step after the start rather than at it: with a
                // 900-second step, the first timestamp is the start plus 15 minutes. Labels below
                // use the same formula, so both arrays stay aligned.
                var timestamps = Enumerable.Range(0, (int)periodCount)
                    .Select(index => ToUtcTimestamp(
                        startDay + (stepDays * (index + 1L))))
                    .ToArray();
                var labels = Enumerable.Range(0, (int)periodCount)
                    .Select(index =>
                        SWMMModelInfo.GetSWMMTime(
                            startDay + (stepDays * (index + 1L))))
                    .ToArray();
                return new MapDisplayRunTimeline(
                    timestamps,
                    labels,
                    CreateArtifactToken(outputPath, false));
            }
            catch
            {
                // Any failure while building times returns null, such as a date outside the range
                // DateTime.FromOADate accepts.
                return null;
            }
        }

        private static DateTimeOffset ToUtcTimestamp(double swmmDate)
        {
            // The day-based value is read as an OLE Automation date, then given a zero offset. The
            // wall-clock value is kept unchanged and labelled as UTC.
            var elapsed = DateTime.FromOADate(swmmDate);
            return new DateTimeOffset(
                DateTime.SpecifyKind(elapsed, DateTimeKind.Unspecified),
                TimeSpan.Zero);
        }

        /// <summary>
        /// Fingerprints result files by size and last-write ticks written in invariant culture,
        /// e.g. a 2048-byte file gives run-artifact-v1:2048:&lt;ticks&gt;. A rewrite that changes
        /// either size or write time changes the token. Sewer tokens append the .rpt2 report's size
        /// and ticks, or :summary-missing, so the appearance of the report also changes the token.
        /// </summary>
        private static string CreateArtifactToken(string outputPath, bool isWater)
        {
            var outputInfo = new FileInfo(outputPath);
            var tokenBuilder = new StringBuilder();
            tokenBuilder.Append(ArtifactPrefix)
                .Append(outputInfo.Length.ToString(CultureInfo.InvariantCulture))
                .Append(':')
                .Append(outputInfo.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture));
            var artifactToken = tokenBuilder.ToString();

            if (isWater)
                return artifactToken;

            var rptPath = Path.ChangeExtension(outputPath, ".rpt2");
            if (!File.Exists(rptPath))
                return artifactToken + ":summary-missing";

            var reportInfo = new FileInfo(rptPath);
            return artifactToken +
                ":summary:" +
                reportInfo.Length.ToString(CultureInfo.InvariantCulture) +
                ":" +
                reportInfo.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the three optional companions in turn. Each sits in its own try, so one failing
        /// does not skip the others. Their shared reason string is never surfaced.
        /// </summary>
        private static void TryApplyWaterSupplementalResults(
            WaterModelInfo model,
            AssetService assetService,
            AssetRegInfo registration,
            string scenarioName,
            string outputPath,
            int timestepIndex)
        {
            var supplementalReason = string.Empty;

            // These companions are optional. The base hydraulic frame
            // remains usable even when reading them fails.
            try
            {
                var multiTracePath = assetService.GetModelMultiTraceOutputPath(scenarioName);
                model.ReadOutputMultiTraceResults(multiTracePath, timestepIndex, ref supplementalReason);
            }
            catch
            {
                // The result frame remains renderable without trace results.
            }

            try
            {
                // The water-quality companion sits beside the output file with a .msxout
                // extension. It is read only if that file exists, at the registration's MSX
                // precision.
                var msxPath = Path.ChangeExtension(outputPath, ".msxout");
                if (File.Exists(msxPath))
                {
                    model.ReadMSXOutputBinary(
                        msxPath,
                        timestepIndex,
                        ref supplementalReason,
                        registration.MSXPrecision);
                }
            }
            catch
            {
                // Water-quality results are optional.
            }

            try
            {
                var reportPath = Path.ChangeExtension(outputPath, ".rpt2");
                if (File.Exists(reportPath))
                {
                    // Blank-disconnect handling applies only to WaterAddition runs that have the
                    // registration flag set. Every other run type passes false.
                    var blankDisconnect =
                        registration.WaterRunType == WaterRunType.WaterAddition
                        && registration.WaterBlankDisconnect;
                    model.ReadAdditionReportTimeStep(
                        reportPath,
                        timestepIndex,
                        ref supplementalReason,
                        blankDisconnect,
                        registration.WaterUnitInfos);
                }
            }
            catch
            {
                // Addition-report results are optional.
            }
        }
    }
}
