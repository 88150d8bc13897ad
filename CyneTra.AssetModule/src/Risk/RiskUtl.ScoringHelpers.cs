/*
 * Scores risk factors and prepares spatial-matching data for risk calculation. GetCOFValue turns a
 * list of attribute values into one weighted score through the unique-value or class-break
 * lookups, which also count hits on the matching class. The Aggregate methods fold raw crossing or
 * proximity matches into one SpatialFeature per trimmed, case-insensitive key. The remaining
 * helpers convert and format distances, build object-ID where clauses, resolve join field names,
 * test asset scope and read a layer's source path.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Editor;
using Prism.Ioc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Core;
using System.Collections.Concurrent;
namespace CyneTra.AssetModule.Risk
{
    public partial class RiskUtl
    {
        #region 计算某一指标属性，例如原生指标
        /// <summary>
        /// Returns the highest weighted score among the values and puts the value that produced it
        /// in oFieldValue. For example, with weight 2 and class scores 3 and 5, the weighted scores
        /// are 6 and 10, so it returns 10 with the second value. An empty or null list sets
        /// oFieldValue to null and returns NullValueScore times Weight when ApplyNullValue is set,
        /// otherwise 0.
        /// </summary>
        private static float GetCOFValue(COFItemInfo pCOFItemInfo, List<object> oValueList, ref object oFieldValue)
        {
            // Any exception, including a dynamic value that cannot bind to double in the
            // class-break branch, falls to the empty catch and returns 0.
            try
            {
                if (oValueList == null || oValueList.Count < 1)
                {
                    oFieldValue = null;
                    if (pCOFItemInfo.ApplyNullValue)
                    {
                        return pCOFItemInfo.NullValueScore * pCOFItemInfo.Weight;
                    }
                    return 0;
                }
                else
                {
                    // The running maximum starts at 0, so only a strictly positive score replaces
                    // it, and on a tie the earlier value keeps its place.
                    float fRiskValue = 0;
                    // UniqueValue picks exact text matching; otherwise values are scored by
                    // numeric class breaks.
                    if (pCOFItemInfo.UniqueValue)
                    {
                        int index = 0;
                        foreach (dynamic oValue in oValueList)
                        {
                            float fValue = fRiskValue;
                            if (oValue == null)
                            {
                                if (pCOFItemInfo.ApplyNullValue)
                                    fValue = pCOFItemInfo.NullValueScore * pCOFItemInfo.Weight;
                                else fValue = GetUniqueValueCOF(pCOFItemInfo, "") * pCOFItemInfo.Weight;
                            }
                            else fValue = GetUniqueValueCOF(pCOFItemInfo, Convert.ToString(oValue)) * pCOFItemInfo.Weight;
                            index++;
                            if (fValue > fRiskValue)
                            {
                                fRiskValue = fValue;
                                oFieldValue = oValue;
                            }
                            else if (index == 0) oFieldValue = oValue;
                        }
                    }
                    else
                    {
                        foreach (dynamic oValue in oValueList)
                        {
                            float fValue = fRiskValue;
                            int index = 0;
                            if (oValue == null)
                            {
                                if (pCOFItemInfo.ApplyNullValue)
                                    fValue = pCOFItemInfo.NullValueScore * pCOFItemInfo.Weight;
                                else fValue = GetClassBreakCOF(pCOFItemInfo, 0) * pCOFItemInfo.Weight;
                            }
                            else fValue = GetClassBreakCOF(pCOFItemInfo, oValue) * pCOFItemInfo.Weight;
                            index++;
                            if (fValue > fRiskValue)
                            {
                                fRiskValue = fValue;
                                oFieldValue = oValue;
                            }
                            else if (index == 0) oFieldValue = oValue;
                        }
                    }
                    return fRiskValue;
                }
            }
            catch { }
            return 0;
        }
        /// <summary>
        /// Returns the score of the first class whose name equals the value by exact,
        /// case-sensitive comparison, or DefaultScore if none does. A hit also increments that
        /// class's Amount, so repeated calls keep counting.
        /// </summary>
        private static float GetUniqueValueCOF(COFItemInfo pClassifyInfo, string sValue)
        {
            float fScore = pClassifyInfo.DefaultScore;
            foreach (ClassInfo pClassify in pClassifyInfo.Classes)
            {
                if (pClassify.Class == sValue)
                {
                    pClassify.Amount = pClassify.Amount + 1;
                    fScore = pClassify.Score;
                    break;
                }
            }
            return fScore;
        }
        /// <summary>
        /// Returns the score of the first class whose Breaker is at least the value, so the result
        /// depends on the order of Classes. With breakers 10, 20, 30 in that order, 15 lands in the
        /// second class. A value above every breaker gets DefaultScore. A hit increments the
        /// class's Amount.
        /// </summary>
        private static float GetClassBreakCOF(COFItemInfo pClassifyInfo, double rValue)
        {
            float fScore = pClassifyInfo.DefaultScore;
            try
            {
                foreach (ClassInfo pClassify in pClassifyInfo.Classes)
                {
                    if (rValue <= pClassify.Breaker)
                    {
                        pClassify.Amount = pClassify.Amount + 1;
                        fScore = pClassify.Score;
                        break;
                    }
                }
            }
            catch { }
            return fScore;
        }
        #region LOFCOF
        ///内容  :  获取LOFCOF因子的查询列表
        ///参数  :  pLOFCOFItem LOFCOF因子
        ///返回值：  类型为HashSet<string>的查询列表
        private static HashSet<string> GetLOFCOFQueryList(COFItemInfo pLOFCOFItem)
        {
            // Returns null for a null item, for any type other than LofCOF, and when there are no
            // classes; otherwise returns the distinct non-empty class names.
            if (pLOFCOFItem == null) return null;

            HashSet<string> sClassList = new HashSet<string>();
            if (pLOFCOFItem.COFType != COFType.LofCOF) return null;

            else if (pLOFCOFItem.Classes == null || pLOFCOFItem.Classes.Count < 1) return null;

            else
            {
                foreach (ClassInfo pClassInfo in pLOFCOFItem.Classes)
                {
                    if (!string.IsNullOrEmpty(pClassInfo.Class) && !sClassList.Contains(pClassInfo.Class))
                    {
                        sClassList.Add(pClassInfo.Class);
                    }
                }
                return sClassList;
            }
        }
        /// <summary>
        /// Groups matches by trimmed key, ignoring case, and skips blank keys. Each group counts
        /// its matches. In field mode every field value is collected into a list; otherwise the
        /// first match's value is kept. Distance is always 0 for crossings.
        /// </summary>
        internal static Dictionary<string, SpatialFeature> AggregateCrossingMatches(
            IEnumerable<(string keyCode, object fieldValue)> matches,
            bool fieldBased)
        {
            Dictionary<string, SpatialFeature> result = new Dictionary<string, SpatialFeature>(StringComparer.OrdinalIgnoreCase);
            foreach ((string keyCode, object fieldValue)in matches ?? Enumerable.Empty<(string, object)>())
            {
                string normalizedKey = keyCode?.Trim();
                if (string.IsNullOrWhiteSpace(normalizedKey))
                    continue;

                if (!result.TryGetValue(normalizedKey, out SpatialFeature existing))
                {
                    existing = new SpatialFeature
                    {
                        Distance = 0,
                        FeatureValue = fieldBased ? new List<object>() : fieldValue
                    };
                    result.Add(normalizedKey, existing);
                }

                existing.Count++;
                if (fieldBased)
                {
                    ((List<object>)existing.FeatureValue).Add(fieldValue);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when no field is requested or when the target layer already has that field.
        /// Otherwise it returns the output field's own spelling that matches the request ignoring
        /// case, or null when none does.
        /// </summary>
        internal static string ResolveSpatialJoinValueFieldName(
            IEnumerable<string> outputFieldNames,
            IEnumerable<string> targetFieldNames,
            string requestedFieldName)
        {
            if (string.IsNullOrWhiteSpace(requestedFieldName))
                return null;

            HashSet<string> currentTargetFields = new HashSet<string>(
                targetFieldNames ?? Enumerable.Empty<string>(),
                StringComparer.OrdinalIgnoreCase);

            // If the requested field exists on the target layer, disable field mode.
            if (currentTargetFields.Contains(requestedFieldName))
                return null;

            return (outputFieldNames ?? Enumerable.Empty<string>()).FirstOrDefault(fieldName =>
                string.Equals(fieldName, requestedFieldName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds up the counts per trimmed key, ignoring case. Blank keys and counts below 1 are
        /// skipped, so a key whose rows are all skipped never appears in the result.
        /// </summary>
        internal static Dictionary<string, SpatialFeature> AggregateBinaryCrossingCounts(
            IEnumerable<(string keyCode, int count)> matches)
        {
            Dictionary<string, SpatialFeature> result = new Dictionary<string, SpatialFeature>(
                StringComparer.OrdinalIgnoreCase);

            foreach ((string keyCode, int count)in matches ?? Enumerable.Empty<(string, int)>())
            {
                string normalizedKey = keyCode?.Trim();
                if (string.IsNullOrWhiteSpace(normalizedKey) || count < 1)
                    continue;

                if (!result.TryGetValue(normalizedKey, out SpatialFeature existing))
                {
                    existing = new SpatialFeature { Distance = 0 };
                    result.Add(normalizedKey, existing);
                }

                existing.Count += count;
            }

            return result;
        }

        /// <summary>
        /// Skips blank keys and negative, infinite or NaN distances. In field mode each group's
        /// Distance is fixed at maxDistance and all field values are collected. Otherwise the group
        /// keeps the nearest value, with its distance capped at maxDistance.
        /// </summary>
        internal static Dictionary<string, SpatialFeature> AggregateProximityMatches(
            IEnumerable<(string keyCode, double distance, object fieldValue)> matches,
            bool fieldBased,
            double maxDistance)
        {
            Dictionary<string, SpatialFeature> result = new Dictionary<string, SpatialFeature>(StringComparer.OrdinalIgnoreCase);
            foreach ((string keyCode, double distance, object fieldValue)in matches ?? Enumerable.Empty<(string, double, object)>())
            {
                string normalizedKey = keyCode?.Trim();
                if (string.IsNullOrWhiteSpace(normalizedKey) ||
                    !double.IsFinite(distance) ||
                    distance < 0)
                {
                    continue;
                }

                if (!result.TryGetValue(normalizedKey, out SpatialFeature existing))
                {
                    existing = new SpatialFeature
                    {
                        Distance = fieldBased ? maxDistance : Math.Min(distance, maxDistance),
                        FeatureValue = fieldBased ? new List<object>() : fieldValue
                    };
                    result.Add(normalizedKey, existing);
                }

                existing.Count++;
                if (fieldBased)
                {
                    ((List<object>)existing.FeatureValue).Add(fieldValue);
                }
                else if (existing.Distance > distance)
                {
                    existing.Distance = Math.Min(distance, maxDistance);
                    existing.FeatureValue = fieldValue;
                }
            }

            return result;
        }

        internal static string GetSystemDistanceUnitAbbreviation(AssetUnitType unitType)
        {
            // English units use feet; every other unit type uses metres.
            return unitType == AssetUnitType.English ? "ft" : "m";
        }

        // Builds the search radius keyword with the unit name: Feet or Meters.
        internal static string FormatProximitySearchRadius(
            double maxDistance,
            AssetUnitType unitType)
        {
            if (!double.IsFinite(maxDistance) || maxDistance < 0)
                throw new ArgumentOutOfRangeException(
                    nameof(maxDistance),
                    "The Proximity maximum distance must be a finite, non-negative value.");

            // The "R" format with the invariant culture keeps full precision and a dot as decimal
            // separator, so 152.4 with English units gives "152.4 Feet".
            return maxDistance.ToString("R", CultureInfo.InvariantCulture) +
                (unitType == AssetUnitType.English ? " Feet" : " Meters");
        }

        // Converts a distance in the layer's projected linear unit through meters
        // and the international foot.
        internal static double ConvertProximityDistanceToSystemUnit(
            double distance,
            double sourceMetersPerUnit,
            AssetUnitType unitType)
        {
            if (!double.IsFinite(distance) || distance < 0)
                throw new ArgumentOutOfRangeException(
                    nameof(distance),
                    "The Proximity distance must be a finite, non-negative value.");
            if (!double.IsFinite(sourceMetersPerUnit) || sourceMetersPerUnit <= 0)
                throw new ArgumentOutOfRangeException(
                    nameof(sourceMetersPerUnit),
                    "The asset layer must have a valid projected linear unit.");

            // Example: 100 units at 0.3048 metres per unit is 30.48 m, which English units turn
            // into 100 ft; any other unit type returns 30.48.
            double meters = distance * sourceMetersPerUnit;
            return unitType == AssetUnitType.English ? meters / 0.3048 : meters;
        }

        // Splits the object IDs into IN lists joined with OR.
        internal static string BuildObjectIdWhereClause(
            string objectIdField,
            IEnumerable<long> objectIds,
            int chunkSize = 900)
        {
            if (string.IsNullOrWhiteSpace(objectIdField))
                throw new ArgumentException("An object ID field is required.", nameof(objectIdField));
            if (chunkSize < 1)
                throw new ArgumentOutOfRangeException(nameof(chunkSize));

            // Duplicates are removed and IDs sorted, so the same set always gives the same clause.
            List<long> ids = (objectIds ?? Enumerable.Empty<long>())
                .Distinct()
                .OrderBy(id => id)
                .ToList();
            // An empty list yields a condition that matches no rows rather than an empty clause.
            if (ids.Count < 1)
                return "1 = 0";

            List<string> chunks = new List<string>();
            for (int offset = 0; offset < ids.Count; offset += chunkSize)
            {
                string values = string.Join(
                    ",",
                    ids.Skip(offset).Take(chunkSize).Select(id =>
                        id.ToString(CultureInfo.InvariantCulture)));
                chunks.Add($"{objectIdField} IN ({values})");
            }

            // With the default size, 2000 IDs make three IN lists of 900, 900 and 200. Several
            // lists are wrapped in parentheses so the OR group stays intact when combined with
            // other conditions.
            return chunks.Count == 1 ?
                chunks[0] :
                "(" + string.Join(" OR ", chunks) + ")";
        }

        internal static string GetSpatialReferenceWhereClause(string whereClause)
        {
            // Null or blank input becomes an empty string; anything else is trimmed.
            return string.IsNullOrWhiteSpace(whereClause) ? string.Empty : whereClause.Trim();
        }

        internal static bool IsAssetIncludedInScope(
            RiskScope scope,
            long objectId,
            string assetId,
            ISet<long> selectedObjectIds,
            ISet<string> savedAssetIds)
        {
            // SelectedAsset needs the object ID in the selected set. SelectedRecord and AllRecords
            // need a non-blank asset ID in the saved set. A null set excludes the asset, and any
            // other scope includes every asset.
            switch (scope)
            {
                case RiskScope.SelectedAsset:
                    return selectedObjectIds?.Contains(objectId) == true;
                case RiskScope.SelectedRecord:
                case RiskScope.AllRecords:
                    return !string.IsNullOrWhiteSpace(assetId) && savedAssetIds?.Contains(assetId) == true;
                default:
                    return true;
            }
        }

        private static string GetLayerSource(FeatureLayer layer)
        {
            // A null layer or path gives an empty string; a file URI gives its local path, and any
            // other URI its full text.
            Uri path = layer?.GetPath();
            return path == null
                ? string.Empty
                : path.IsFile ? path.LocalPath : path.ToString();
        }
        #endregion

        #endregion

    }
}
