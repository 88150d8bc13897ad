/*
 * Normalizes raw request input into canonical strings and bounded row limits, and records where
 * aggregate secondary data came from. Dataset types, tokens and optional text are trimmed or
 * lowercased so later comparisons are consistent. Page limits become scan limits that read one row
 * past the page's end, and some requests lift the scan cap entirely. Asset-type checks choose
 * between the manhole and general inspection sources. Each provenance list starts with the
 * caller's source name and then adds entries according to dataset type and table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using CyneTra.Core;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule.Service
{
    public sealed partial class AssetSecondaryDataService : IAssetSecondaryDataService
    {
        /// <summary>
        /// A blank datasetId is reported as "selected by active" and any other value as explicit.
        /// Risk adds a LOF/COF note only for the components and build-up tables. Rehab names trace
        /// JSON for the trace and path tables and info JSON otherwise. Any other dataset type gets
        /// just the first entry.
        /// </summary>
        private static List<AssetDataProvenance> BuildAggregateProvenance(string datasetType, string table, string datasetId, string sourceName)
        {
            var provenance = new List<AssetDataProvenance> { new AssetDataProvenance(sourceName, "Secondary aggregate source") };
            if (datasetType == RiskDataset)
            {
                provenance.Add(new AssetDataProvenance("AssetRegInfo.GetActiveAssetAnalysis", string.IsNullOrWhiteSpace(datasetId) ? "risk selected by active" : "risk selected by explicit datasetId"));
                if (table == ComponentsTable || table == AssetBuildUpTable)
                {
                    provenance.Add(new AssetDataProvenance("RiskInfo.LOFList / RiskInfo.COFList", "LOF/COF selected by inferredFromRisk"));
                }
            }
            else if (datasetType == RehabDataset)
            {
                provenance.Add(new AssetDataProvenance("AssetRegInfo.GetActiveAssetAnalysis", string.IsNullOrWhiteSpace(datasetId) ? "rehab selected by active" : "rehab selected by explicit datasetId"));
                provenance.Add(new AssetDataProvenance(table == TraceTable || table == PathTable ? "RehabTrace persisted JSON" : "RehabInfo persisted JSON", "No R&R calculation was run"));
            }
            else if (datasetType == LofDataset || datasetType == CofDataset)
            {
                provenance.Add(new AssetDataProvenance("AssetService.GetAssetAnalysisFiles", "LOF/COF selected by explicit datasetId; no active LOF/COF concept is used"));
            }
            return provenance;
        }

        private static bool IsSupportedConditionMediaType(string mediaType)
        {
            return string.Equals(mediaType, "image", StringComparison.OrdinalIgnoreCase)
                || string.Equals(mediaType, "video", StringComparison.OrdinalIgnoreCase);
        }

        private static string NormalizeOptional(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        private static string NormalizeDatasetType(string value)
        {
            return (value ?? string.Empty).Trim().ToLowerInvariant();
        }

        private static string NormalizeToken(string value)
        {
            // Keeps only letters and digits, lowercased, so "Pipe_Number" becomes "pipenumber";
            // null gives an empty string.
            return new string((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }

        private static int NormalizeLimit(int limit)
        {
            // Zero or negative means unlimited, using the int.MaxValue sentinel that
            // IsUnlimitedLimit tests. Positive values are capped, so 5000 becomes 1000.
            return limit <= 0 ? int.MaxValue : Math.Min(limit, 1000);
        }

        private static bool IsUnlimitedLimit(int limit)
        {
            return limit == int.MaxValue;
        }

        private static int ScanLimitForPage(int offset, int limit)
        {
            if (IsUnlimitedLimit(limit))
            {
                return int.MaxValue;
            }

            // The sum is done in long so a large offset cannot overflow. A negative offset counts
            // as 0, so offset 20 with limit 10 gives 31, one row beyond the page.
            long scanLimit = (long)Math.Max(0, offset) + limit + 1L;
            return scanLimit >= int.MaxValue ? int.MaxValue : (int)scanLimit;
        }

        private static int InspectionScanLimitForPage(string table, int offset, int limit)
        {
            // The defect table is always scanned in full, whatever the page bounds.
            return string.Equals(table, DefectTable, StringComparison.OrdinalIgnoreCase)
                ? int.MaxValue
                : ScanLimitForPage(offset, limit);
        }

        private static int ScanLimitForRequest(AssetSecondaryRowsRequest request, int offset, int limit)
        {
            // A request with no asset id but at least one filter scans without a cap. A null
            // Filters compares as false and falls back to the page limit.
            return string.IsNullOrWhiteSpace(request.AssetId) && request.Filters?.Count > 0
                ? int.MaxValue
                : ScanLimitForPage(offset, limit);
        }

        private static int InspectionScanLimitForRequest(AssetSecondaryRowsRequest request, string table, int offset, int limit)
        {
            return string.IsNullOrWhiteSpace(request.AssetId) && request.Filters?.Count > 0
                ? int.MaxValue
                : InspectionScanLimitForPage(table, offset, limit);
        }

        private static int NormalizeQueryLimit(int limit)
        {
            // Non-positive input defaults to 100, and unlike NormalizeLimit there is no upper cap.
            return Math.Max(limit <= 0 ? 100 : limit, 1);
        }

        private static int ProbeLimit(int offset, int limit)
        {
            // Comparing against int.MaxValue - offset before adding avoids overflow, so offset 0
            // with limit 50 gives 51.
            return limit >= int.MaxValue - offset ? int.MaxValue : offset + limit + 1;
        }

        private static int NormalizeMaxRows(int maxRows)
        {
            // Non-positive means no cap; positive values pass through unchanged.
            return maxRows <= 0 ? int.MaxValue : Math.Max(maxRows, 1);
        }

        private static int NormalizeMaxGroups(int maxGroups)
        {
            // Defaults to 1000 and is clamped to the range 1 to 10000, so 20000 becomes 10000.
            return Math.Min(Math.Max(maxGroups <= 0 ? 1000 : maxGroups, 1), 10000);
        }

        private static object NormalizeValue(object value)
        {
            // Enum values become their names; null and other values are returned as they are.
            return value?.GetType().IsEnum == true ? value.ToString() : value;
        }

        private static object GetPropertyValue(object source, string propertyName)
        {
            // Returns null when no public instance property has that name; source itself must not
            // be null.
            return source.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance)?.GetValue(source);
        }

        private static bool IsConduitContext(AssetSecondarySourceContext context)
        {
            return context.AssetTypeId == 8;
        }

        private static bool IsManholeContext(AssetSecondarySourceContext context)
        {
            return context.AssetTypeId == 0;
        }

        private static bool IsInspectionContext(AssetSecondarySourceContext context)
        {
            return IsConduitContext(context) || IsManholeContext(context);
        }

        private bool InspectionDatasetExists(AssetSecondarySourceContext context, string datasetId)
        {
            // Only manhole contexts use the manhole check, and every other context goes to the
            // general inspection check.
            return IsManholeContext(context)
                ? _source.ManholeInspectionDatasetExists(datasetId)
                : _source.InspectionDatasetExists(datasetId);
        }

        /// <summary>
        /// Casing variants are listed as separate entries, such as assetId, AssetId and AssetID.
        /// </summary>
        private static readonly string[] AssetIdentityFieldAliases =
        {
            "assetId", "AssetId", "AssetID", "FACILITYID", "FacilityID", "PipeID",
            "ConduitID", "LinkID", "PipeNumber", "Pipe_Number"
        };

        /// <summary>
        /// Read once when the type initializes, so later lookups reuse the same array.
        /// </summary>
        private static readonly PropertyInfo[] RiskResultProperties = typeof(RiskResult).GetProperties(BindingFlags.Public | BindingFlags.Instance);
    }
}
