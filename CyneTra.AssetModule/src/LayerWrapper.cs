/*
 * Static helpers that connect ArcGIS Pro map layers and tables to the application's model objects.
 * Layers and tables are found by name in the active map. Most feature layer Search and GetCount
 * overloads then build attribute or spatial filters, walk joined tables back to their origin
 * table, and fall back on the layer's definition query when no where clause is given. The cursors
 * they return are read by the list, dictionary, selection and nearest-feature methods, while row
 * values move into and out of model objects by reflection, driven by dictionaries that pair
 * property names with field names. Most data calls are wrapped in QueuedTask.Run; the synchronous
 * ones (row mapping, DeleteRows, GetRowData) expect the caller to be on the main CIM thread
 * already, and the rest set layer time extents and raster colorizers and add fields through schema
 * edits.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace CyneTra.AssetModule
{
    /// <summary>
    /// Every member is static and no field is kept, so nothing is shared between calls but the
    /// active map view; callers pass a layer or a name each time.
    /// </summary>
    public  class LayerWrapper
    {
        /// <summary>
        /// 根据图层名获得图层
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public static FeatureLayer GetFeatureLayer(string sName)
        {
            if (MapView.Active == null) return null;

            if (string.IsNullOrEmpty(sName))
            {
                return null;
            }

            // Returns null when no map view is active or the name is empty. Otherwise it returns
            // the first layer of that name that is a feature layer, so a raster or group layer
            // with the same name is passed over.
            var oLayer = MapView.Active.Map.FindLayers(sName).OfType<FeatureLayer>().FirstOrDefault();

            return oLayer;
        }

        /// <summary>
        /// The first feature layer of the active map with the given name, group layers included;
        /// null when there is no active map or no such layer.
        /// </summary>
        public static FeatureLayer GetLayerByCustomName(string sName)
        {
            if (MapView.Active?.Map == null || string.IsNullOrEmpty(sName)) return null;
            return MapView.Active.Map.FindLayers(sName, true).OfType<FeatureLayer>().FirstOrDefault();
        }

        /// <summary>
        /// Finds the first feature that has the spatial relation to the geometry (or to a buffer of
        /// rSearchDistance around it when that is positive) and meets the where clause, makes it
        /// the layer's selection, and zooms to or flashes it when asked. Its ID (when bReadID) and
        /// shape come back in an AssetInfo; null when no feature is found.
        /// </summary>
        public static async Task<AssetInfo> SelectFeature(FeatureLayer layer, Geometry pGeometry, SpatialRelationship nSpatialRelate,
            string sWhereClause, bool bZoom, bool bFlash, bool bReadAttributes, string sIDField, bool bReadID, double rSearchDistance)
        {
            if (layer == null || pGeometry == null) return null;
            // A positive distance turns the input into a buffer polygon, so a click point with a
            // distance of 2 map units matches features up to 2 units away. Zero or a negative
            // distance searches with the geometry as given.
            Geometry pSearchGeo = rSearchDistance > 0 ? GeometryEngine.Instance.Buffer(pGeometry, rSearchDistance) : pGeometry;
            // A null where clause becomes an empty one, which makes Search fall back on the
            // layer's active definition query, so features that query hides are not picked.
            RowCursor pCursor = await Search(layer, pSearchGeo, sWhereClause ?? "", nSpatialRelate);
            if (pCursor == null) return null;
            // The cursor is read inside a queued task because MoveNext, GetShape, Select and
            // FlashFeature all need the main CIM thread.
            return await QueuedTask.Run(() =>
            {
                // Only the first hit is used; when several features match, the cursor's order
                // decides which one is returned.
                if (!pCursor.MoveNext()) return null;
                Feature pFeature = (Feature)pCursor.Current;
                if (pFeature == null) return null;
                AssetInfo pAssetInfo = new AssetInfo();
                if (bReadID && !string.IsNullOrEmpty(sIDField))
                {
                    int nIndex = pFeature.FindField(sIDField);
                    // A missing ID field leaves AssetID unset instead of failing. Convert.ToString
                    // turns a null value into an empty string.
                    if (nIndex >= 0) pAssetInfo.AssetID = Convert.ToString(pFeature[nIndex]);
                }
                Geometry pShape = pFeature.GetShape();
                pAssetInfo.SetGeometry(pShape);
                long nObjectID = pFeature.GetObjectID();
                // The found feature replaces any existing selection on the layer, because the
                // combination method is New.
                layer.Select(new QueryFilter { ObjectIDs = new List<long> { nObjectID } }, SelectionCombinationMethod.New);
                if (bZoom) AssetModule.ZoomToGeometry(pShape);
                // The flash is skipped without error when no map view is active.
                if (bFlash) MapView.Active?.FlashFeature(layer, nObjectID);
                return pAssetInfo;
            });
        }

        /// <summary>
        /// 根据图层名获得图层
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public static RasterLayer GetRasterLayer(string sName)
        {
            if (MapView.Active == null) return null;

            if (string.IsNullOrEmpty(sName))
            {
                return null;
            }

            // Same lookup as GetFeatureLayer, but only raster layers are kept, so a feature layer
            // with the same name is passed over.
            var oLayer = MapView.Active.Map.FindLayers(sName).OfType<RasterLayer>().FirstOrDefault();

            return oLayer;
        }

        /// <summary>
        /// 根据图层名获得图层
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public static StandaloneTable GetTable(string sName)
        {
            if (MapView.Active == null) return null;

            if (string.IsNullOrEmpty(sName))
            {
                return null;
            }

            // Standalone tables are kept in a separate collection from layers, so they are looked
            // up with FindStandaloneTables instead of FindLayers.
            var oLayer = MapView.Active.Map.FindStandaloneTables(sName).OfType<StandaloneTable>().FirstOrDefault();

            return oLayer;
        }

        /// <summary>
        /// 图层几何类型
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <returns></returns>
        public static esriGeometryType ShapeType(FeatureLayer pFeatureLayer)
        {
            // FeatureLayer derives from BasicFeatureLayer, so the cast cannot fail for a real
            // layer; a null layer throws when ShapeType is read.
            BasicFeatureLayer oBasicFeatureLayer = (BasicFeatureLayer)pFeatureLayer;

            return oBasicFeatureLayer.ShapeType;
        }

        /// <summary>
        /// Turns time filtering on or off for a named feature layer by editing its CIM definition.
        /// The work is queued and not awaited, so the method returns before the layer changes, and
        /// any exception stays inside the task. With bShowTime false it only switches off an
        /// existing time definition. With true it builds a fixed extent either for the current day
        /// (bIsWater) or from the active scenario's SWMM output times.
        /// </summary>
        public static void SetTimeDefinition(bool bIsWater, string sLayer, bool bShowTime = true)
        {
            QueuedTask.Run(() =>
            {
                #region 原代码
                // The layer lookup runs inside the queued task. An unknown name ends the task
                // quietly, without a message.
                FeatureLayer pLayer = GetFeatureLayer(sLayer);
                if (pLayer == null) return;

                CIMBaseLayer oModLayerDef = pLayer.GetDefinition();

                CIMTimeDataDefinition pTimeDef = null;
                CIMTimeDisplayDefinition pTimeDisplay = null;
                CIMTimeTableDefinition pTimeField = null;
                CIMTimeDimensionDefinition pTimeDimField = null;

                // The layer definition is read as a basic feature layer definition, because its
                // display table is what holds the time settings.
                ICIMBasicFeatureLayer
                    oFeatureLayer = (ICIMBasicFeatureLayer)oModLayerDef;
                CIMDisplayTable
                    pDisTable = oFeatureLayer.FeatureTable;

                if (pDisTable != null)
                {
                    // Existing time objects are reused, so any settings not overwritten below keep
                    // their values; only the missing objects are created.
                    pTimeDef = pDisTable.TimeDefinition;
                    pTimeDisplay = pDisTable.TimeDisplayDefinition;
                    pTimeField = pDisTable.TimeFields;
                    pTimeDimField = pDisTable.TimeDimensionFields;
                }

                if (!bShowTime)
                {
                    // When the layer has no time definition there is nothing to switch off, and
                    // SetDefinition is not called at all.
                    if (pTimeDef != null)
                    {
                        pTimeDef.UseTime = false;
                        pLayer.SetDefinition(oModLayerDef);
                    }
                }
                else
                {
                    if (bIsWater)
                    {
                        if (pTimeDef == null) pTimeDef = new CIMTimeDataDefinition();
                        if (pTimeDisplay == null) pTimeDisplay = new CIMTimeDisplayDefinition();
                        if (pTimeField == null) pTimeField = new CIMTimeTableDefinition();
                        if (pTimeDimField == null) pTimeDimField = new CIMTimeDimensionDefinition();

                        TimeReference pTimeRef = null;
                        // The extent covers the current calendar day: a call made at 15:30 gives
                        // an extent from 00:00 of that day to 00:00 of the next.
                        var pTimeExtent = new TimeExtent();
                        pTimeExtent.StartTime = DateTime.Now.Date;
                        pTimeExtent.StartTimeSpecified = true;
                        pTimeExtent.EndTime = DateTime.Now.Date.AddHours(24);
                        pTimeExtent.EndTimeSpecified = true;

                        // The time reference stays null on both the extent and the definition.
                        pTimeExtent.TimeReference = pTimeRef;

                        pTimeDef.TimeReference = pTimeRef;
                        pTimeDef.CustomTimeExtent = pTimeExtent;
                        pTimeDef.UseTime = true;
                        pTimeDef.HasLiveData = false;
                        pTimeDef.TimeExtentCanChange = false;

                        // Only a start-time field is set, and it is named Time, so the layer needs
                        // a field with that name for the time filter to apply.
                        pTimeField.StartTimeField = "Time";

                        // A layer with no display table gets no time objects attached, yet
                        // SetDefinition below still writes back the unchanged definition.
                        if (pDisTable != null)
                        {
                            pDisTable.TimeDefinition = pTimeDef;
                            pDisTable.TimeDisplayDefinition = pTimeDisplay;
                            pDisTable.TimeFields = pTimeField;
                            pDisTable.TimeDimensionFields = pTimeDimField;
                        }

                        pLayer.SetDefinition(oModLayerDef);
                    }
                    else
                    {
                        // These are the ref targets of ReadSWMMOutputTimeInfo. That call supplies
                        // the start time, the reporting interval and the step count of the active
                        // scenario's output.
                        long nInterv = 3600;
                        double rStartTime = 0;
                        double hrIntv = 0;

                        string sScenario = AssetService.
                            GetInstance().AssetRegInfo.ActiveScenario;
                        long nStep = 0;
                        string sMsg = "";

                        // A failed read shows its message as an error, and the layer is left
                        // untouched.
                        if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref rStartTime,
                            ref nInterv, ref nStep, ref sMsg))
                        {
                            ServiceModule.ShowMsg(sMsg, Core.Common.MessageCategory.Error);
                            return;
                        }

                        // 86400 is the number of seconds in a day, so the interval becomes a
                        // fraction of a day that can be added to the start value. An interval of
                        // 3600 gives 1/24, about 0.0417.
                        hrIntv = nInterv / 86400.0;

                        // The first reported step sits at offset zero from the start time.
                        double rCurTime = rStartTime + hrIntv * 0;
                        string sTime = Core.SWMM.SWMMModelInfo.GetSWMMTime(rCurTime);
                        // An empty time string ends the task before any definition is built.
                        if (string.IsNullOrEmpty(sTime)) return;
                        DateTime oStart = sTime.ToDateTime();

                        // The last step lies nStep - 1 intervals after the start. For example, 97
                        // steps of 900 seconds give 96 × 900 / 86400 = 1.0, so the extent spans
                        // exactly one day.
                        rCurTime = rStartTime + hrIntv * (nStep - 1);
                        sTime = Core.SWMM.SWMMModelInfo.GetSWMMTime(rCurTime);
                        DateTime oEnd = sTime.ToDateTime();


                        // From here on the steps are the same as in the water branch, only with
                        // the start and end taken from the SWMM output.
                        if (pTimeDef == null) pTimeDef = new CIMTimeDataDefinition();
                        if (pTimeDisplay == null) pTimeDisplay = new CIMTimeDisplayDefinition();
                        if (pTimeField == null) pTimeField = new CIMTimeTableDefinition();
                        if (pTimeDimField == null) pTimeDimField = new CIMTimeDimensionDefinition();

                        TimeReference pTimeRef = null;
                        var pTimeExtent = new TimeExtent();
                        pTimeExtent.StartTime = oStart;
                        pTimeExtent.StartTimeSpecified = true;
                        pTimeExtent.EndTime = oEnd;
                        pTimeExtent.EndTimeSpecified = true;

                        pTimeExtent.TimeReference = pTimeRef;

                        pTimeDef.TimeReference = pTimeRef;
                        pTimeDef.CustomTimeExtent = pTimeExtent;
                        pTimeDef.UseTime = true;
                        pTimeDef.HasLiveData = false;
                        pTimeDef.TimeExtentCanChange = false;

                        pTimeField.StartTimeField = "Time";

                        if (pDisTable != null)
                        {
                            pDisTable.TimeDefinition = pTimeDef;
                            pDisTable.TimeDisplayDefinition = pTimeDisplay;
                            pDisTable.TimeFields = pTimeField;
                            pDisTable.TimeDimensionFields = pTimeDimField;
                        }

                        pLayer.SetDefinition(oModLayerDef);

                    }
                }
                #endregion
            });
        }

        /// <summary>
        /// First sets the property named by sAssetIDField from the row field sGIDIDField, then
        /// copies the mapped fields through the three-argument ReadRowObject. Any failure in this
        /// ID step returns null, so a null result means the object got no usable ID; otherwise the
        /// filled object itself is returned.
        /// </summary>
        public static object ReadRowObject(ArcGIS.Core.Data.Row row,
            object pTypeObject, Dictionary<string, string> pDataMapping, string sAssetIDField, string sGIDIDField)
        {
            try
            {
                // Reflection finds the property by its exact public name, and the match is
                // case-sensitive.
                PropertyInfo oProp = pTypeObject.GetType().GetProperty(sAssetIDField);
                if (oProp == null) return null;

                var value = row[sGIDIDField];

                if (value == null) return null;

                // Convert.ChangeType turns the field value into the property's type, for example
                // an integer ID field into a string property. A conversion that cannot be done
                // throws, and the catch turns it into a null result.
                oProp.SetValue(pTypeObject, Convert.ChangeType(value, oProp.PropertyType), null);
            }
            catch { return null; }


            // The ID property is not taken out of the mapping, so if the mapping also names it,
            // the general pass may set it a second time.
            return ReadRowObject(row, pTypeObject, pDataMapping);
        }

        /// <summary>
        /// Copies values between rows by field name: each key is a field of the target buffer and
        /// each value is the source field in row. A field that is missing or refuses the value is
        /// skipped, and the rest are still copied. The buffer is returned, unchanged when the
        /// mapping is null or empty.
        /// </summary>
        public static object MapRowObject(Row row,
            RowBuffer rowBuffer, Dictionary<string, string> pDataMapping)
        {

            if (pDataMapping == null || pDataMapping.Count < 1) return rowBuffer;

            foreach (var item in pDataMapping)
            {
                try
                {
                    rowBuffer[item.Key] = row[item.Value];

                }
                catch
                {
                    continue;
                }
            }
            return rowBuffer;

        }

        /// <summary>
        /// The same copy into an existing Row, but target fields are looked up with FindField, so
        /// absent fields are skipped before any assignment. Nothing is stored, so the caller still
        /// has to save the row.
        /// </summary>
        public static object MapRowObject(Row row,
            Row rowBuffer, Dictionary<string, string> pDataMapping)
        {
            if (pDataMapping == null || pDataMapping.Count < 1) return rowBuffer;

            foreach (var item in pDataMapping)
            {
                try
                {
                    int nFldIndex = rowBuffer.FindField(item.Key);
                    if (nFldIndex < 0) continue;

                    rowBuffer[nFldIndex] = row[item.Value];

                }
                catch
                {
                    continue;
                }
            }
            return rowBuffer;

        }

        /// <summary>
        /// Demand2 获取索引值
        /// </summary>
        /// <param name="sDemandFld"></param>
        /// <returns></returns>
        private static int GetDemandIndex(string sDemandFld)
        {
            // Reads the number that follows the Demand prefix of a mapping key; for Demand2, the
            // text left after the prefix is handed to Str2Int. Empty names and names without the
            // case-sensitive prefix give -1.
            int nIndex = -1;

            if (string.IsNullOrEmpty(sDemandFld)) return nIndex;

            if (!sDemandFld.StartsWith("Demand")) return nIndex;

            nIndex = sDemandFld.TrimFirstToken("Demand").Str2Int();

            return nIndex;

        }
        /// <summary>
        /// 设置第2,3,...个Demand
        /// </summary>
        /// <param name="pJunction"></param>
        /// <param name="nDmdIndex"></param>
        /// <param name="row"></param>
        /// <param name="pDataMapping"></param>
        private static void SetAdditionalDemand(Junction pJunction, int nDmdIndex, Row row, Dictionary<string, string> pDataMapping)
        {
            // Adds the nth demand of a junction read from the row, where n picks the mapping keys:
            // with n = 3 they are Demand3, Pattern3 and Category3. Nothing happens when the demand
            // key is not mapped or its value is zero. An unmapped pattern or category becomes an
            // empty string.
            string sKey = "Demand" + nDmdIndex;
            if (!pDataMapping.ContainsKey(sKey)) return;

            float rDemand = row[pDataMapping[sKey]].DBObj2Float();
            if (rDemand == 0) return;

            string sPattern = "";
            string sKey1 = "Pattern" + nDmdIndex;
            if (pDataMapping.ContainsKey(sKey1))
            {
                sPattern = row[pDataMapping[sKey1]].DBObj2Str();
            }
            string sDname = "";
            string sKey2 = "Category" + nDmdIndex;
            if (pDataMapping.ContainsKey(sKey2))
            {
                sDname = row[pDataMapping[sKey2]].DBObj2Str();
            }
            //至少有一个Demand不能为空
            if (pJunction.BaseDemand == 0 && string.IsNullOrEmpty(pJunction.Pattern)
                && string.IsNullOrEmpty(pJunction.BaseDemandName))
            {
                // A junction whose base demand, pattern and base demand name are all still empty
                // takes this demand as its base one, so an empty first demand leaves no gap. Any
                // later demand goes to the category list.
                pJunction.BaseDemand = rDemand;
                pJunction.Pattern = sPattern;
                pJunction.BaseDemandName = sDname;
            }
            else
            {
                // The category list is created the first time it is needed.
                if (pJunction.Category == null) pJunction.Category = new List<Category>();

                pJunction.Category.Add(new Category() { Demand = rDemand,
                    Pattern = sPattern, Name = sDname });
            }


        }

        /// <summary>
        /// Fills a model object from a row by reflection. The keys are property names and the
        /// values are row field names. Each property is converted according to its type: bool,
        /// float?, double?, enum, ValveStatus?, any other nullable enum, and Convert.ChangeType for
        /// everything else. Each property has its own try block, so a missing field or a failed
        /// conversion skips only that property while the rest still load. The same object is
        /// returned.
        /// </summary>
        public static object ReadRowObject(Row row, object pTypeObject, Dictionary<string, string> pDataMapping)
        {

            // A null or empty mapping leaves the object unchanged.
            if (pDataMapping == null || pDataMapping.Count < 1) return pTypeObject;

            foreach (var item in pDataMapping)
            {
                try
                {
                    PropertyInfo oProp = pTypeObject.GetType().GetProperty(item.Key);
                    // Unknown or read-only properties are passed over instead of failing the whole
                    // object.
                    if (oProp == null) {continue; }

                    if (!oProp.CanWrite) {continue; }

                    var value = row[item.Value];

                    // A null field value leaves the property as it was, so defaults the caller set
                    // beforehand are kept.
                    if (value == null)
                    {
                        continue;
                    }

                    if (oProp.PropertyType == typeof(bool))
                    {
                        // Booleans are read through their text, so numeric and string storage are
                        // handled the same way. Text that Str2Bool cannot read falls back to
                        // false.
                        string sValue = value.DBObj2Str();
                        bool bValue = sValue.Str2Bool(false);

                        oProp.SetValue(pTypeObject, Convert.ChangeType(bValue, oProp.PropertyType), null);

                        continue;

                    }
                    if (oProp.PropertyType == typeof(float?))
                    {
                        if (value == null)
                        {
                            oProp.SetValue(pTypeObject, null);

                        }
                        else
                        {
                            // The value is converted to the plain type first and then wrapped,
                            // because Convert.ChangeType is given float and not float? as the
                            // target type.
                            oProp.SetValue(pTypeObject, (float?)Convert.ChangeType(value, typeof(float)));
                        }
                        continue;
                    }
                    if (oProp.PropertyType == typeof(double?))
                    {
                        if (value == null)
                        {
                            oProp.SetValue(pTypeObject, null);
                        }
                        else
                        {
                            oProp.SetValue(pTypeObject, (double?)Convert.ChangeType(value, typeof(double)));
                        }
                        continue;
                    }
                    // An enum code is accepted only as a boxed int that the enum defines, or as
                    // text matching a member name, parsed here with case-sensitivity. Any other
                    // value, such as a short, leaves the property unchanged.
                    if (oProp.PropertyType.IsEnum)
                    {
                        if (value is int)
                        {
                            var enumValue = (int)value;
                            if (Enum.IsDefined(oProp.PropertyType, enumValue))
                            {
                                oProp.SetValue(pTypeObject, Enum.ToObject(oProp.PropertyType, enumValue), null);
                            }
                        }
                        else if (null != value as string)
                        {
                            var strValue = (string)value;
                            if (Enum.TryParse(oProp.PropertyType, strValue, out object enumValue))
                            {
                                oProp.SetValue(pTypeObject, enumValue, null);
                            }
                        }
                        continue;
                    }
                    // This branch comes before the general nullable-enum one and parses text
                    // without regard to case, so ValveStatus? properties accept member names in
                    // any letter case.
                    if (oProp.PropertyType == typeof(ValveStatus?))
                    {
                        if (value is int)
                        {
                            var enumValue = (int)value;
                            if (Enum.IsDefined(typeof(ValveStatus), enumValue))
                            {
                                oProp.SetValue(pTypeObject, Enum.ToObject(typeof(ValveStatus), enumValue), null);
                            }
                        }
                        else if (null != value as string)
                        {
                            var strValue = (string)value;
                            if (Enum.TryParse(strValue, true, out ValveStatus enumValue))
                            {
                                oProp.SetValue(pTypeObject, enumValue, null);
                            }
                        }
                        continue;
                    }
                    // Other nullable enums follow the same rules, also ignoring case when they
                    // parse names.
                    if (Nullable.GetUnderlyingType(oProp.PropertyType)?.IsEnum == true)
                    {
                        var underLyingType = Nullable.GetUnderlyingType(oProp.PropertyType);
                        if (value is int)
                        {
                            var enumValue = (int)value;
                            if (Enum.IsDefined(underLyingType, enumValue))
                            {
                                oProp.SetValue(pTypeObject, Enum.ToObject(underLyingType, enumValue), null);
                            }
                        }
                        else if (null != value as string)
                        {
                            var strValue = (string)value;
                            if (Enum.TryParse(underLyingType, strValue, true, out var enumValue))
                            {
                                oProp.SetValue(pTypeObject, enumValue, null);
                            }
                        }
                        continue;
                    }
                    // Everything else, such as strings and non-nullable numbers, goes through
                    // Convert.ChangeType, so a double field can fill an int property. Convert
                    // rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
                    oProp.SetValue(pTypeObject, Convert.ChangeType(value, oProp.PropertyType), null);

                }
                catch (Exception e)
                {

                }
            }
            return pTypeObject;

        }

        /// <summary>
        /// Copies mapped row values into the info table's entry for sAssetID, keyed by the
        /// mapping's keys. It returns false, without changing anything, when the ID, the mapping,
        /// the table info or its field list is missing. Otherwise it returns true, even when every
        /// single field read failed.
        /// </summary>
        public static bool ReadRowInformationRecord(Row row, string sAssetID,
            InfoTable pInfoTable, Dictionary<string, string> pDataMapping)
        {
            if (string.IsNullOrEmpty(sAssetID)) return false;

            if (pDataMapping == null || pDataMapping.Count < 1) return false;

            if (pInfoTable == null || pInfoTable.TableInfo == null) return false;

            var fieldInfos = pInfoTable.TableInfo.Fields;

            if (fieldInfos == null) return false;

            // The element dictionary and this asset's entry are created on demand, and a null
            // entry is replaced, so repeated calls for the same asset keep updating one
            // ElementInfo.
            if (pInfoTable.ElmInfos == null) pInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();

            if (!pInfoTable.ElmInfos.ContainsKey(sAssetID)) pInfoTable.ElmInfos[sAssetID] = new ElementInfo();

            else if (pInfoTable.ElmInfos[sAssetID] == null) pInfoTable.ElmInfos[sAssetID] = new ElementInfo();

            foreach (var item in pDataMapping)
            {
                try
                {
                    // Blank keys are skipped because they cannot name an info item.
                    if (string.IsNullOrEmpty(item.Key)) { continue; }
                    var value = row[item.Value];

                    // A null value removes the item instead of storing null, so a field that is
                    // now empty also clears a value left over from an earlier read.
                    if (value == null) pInfoTable.ElmInfos[sAssetID].ElmInfo.Remove(item.Key);

                    else pInfoTable.ElmInfos[sAssetID].ElmInfo[item.Key] = value;

                }
                catch (Exception e)
                {

                }
            }

            return true;
        }

        /// <summary>
        /// The reverse of ReadRowObject. For each mapping entry, the property named by the key is
        /// read and written to the field named by the value. Missing properties or fields are
        /// skipped, and a value the field refuses is dropped silently. The row is changed in memory
        /// only and returned for the caller to store.
        /// </summary>
        public static Row SetRowValues(Row row, object pTypeObject, Dictionary<string, string> pDataMapping)
        {
            if (pDataMapping == null || pDataMapping.Count < 1) return row;

            foreach (var item in pDataMapping)
            {
                try
                {
                    PropertyInfo oProp = pTypeObject.GetType().GetProperty(item.Key);
                    if (oProp == null) { continue; }

                    int nFldIndex = row.FindField(item.Value);
                    if (nFldIndex < 0) { continue; }

                    var value = oProp.GetValue(pTypeObject, null);

                    row[nFldIndex] = value;

                }
                catch (Exception e)
                {

                }
            }

            return row;
        }

        /// <summary>
        /// 写通用参数
        /// </summary>
        /// <param name="row"></param>
        /// <param name="pTypeObject"></param>
        /// <returns></returns>
        public static object WriteRowObject(RowBuffer row, object pTypeObject)
        {
            // Writes every public property whose name equals a field name of the buffer, without a
            // mapping. Properties with no matching field, and assignments that fail, are skipped.
            foreach (var item in pTypeObject.GetType().GetProperties())
            {
                try
                {
                    if (item == null) { continue; }

                    int nFldIndex = row.FindField(item.Name);
                    if (nFldIndex < 0) { continue; }

                    var value = item.GetValue(pTypeObject, null);

                    row[nFldIndex] = value;

                }
                catch { continue; }
            }

            return row;

        }

        #region ArcGIS 辅助方法
        /// <summary>
        /// 获得图层的OBJECTID字段
        /// </summary>
        /// <returns></returns>
        public static async Task<string> GetObjectIDFieldAsync(FeatureLayer pLayer)
        {
            // The definition comes from the origin table behind any join, so the name returned is
            // that table's object ID field. An empty string means the layer had no feature class.
            var pDef = await GetFeatureClassDefinition(pLayer);
            if (pDef == null) return "";

            return await QueuedTask.Run(() =>
            {
                return pDef.GetObjectIDField();
            });

        }

        public static async Task<Feature> GetFeatureByObjectID(FeatureLayer pLayer,
            string sObjectIDField, int nObjectID)
        {

            // The clause is built as field=number, so OBJECTID and 12 give OBJECTID=12. The first
            // matching feature is returned, or null when there is none.
            return await QueuedTask.Run(async () =>
            {
                var pCursor = await Search(pLayer,
                    sObjectIDField + "=" + nObjectID.ToString(), "");

                if (pCursor == null) return null;
                if (!pCursor.MoveNext()) return null;
                return (Feature)pCursor.Current;

            });
        }

        public static async Task<Feature> GetFirstFeature(FeatureLayer pLayer,
            string sWhereClause)
        {
            // An empty where clause makes Search use the layer's active definition query, so the
            // result is then the first feature that query lets through.
            return await QueuedTask.Run(async () =>
            {
                var pCursor = await Search(pLayer, sWhereClause, "");

                if (pCursor == null) return null;
                if (!pCursor.MoveNext()) return null;
                return (Feature)pCursor.Current;

            });
        }

        public static Task<Feature> GetFeatureByID(FeatureLayer pLayer, string sIDField,
            string sID)
        {
            // Single quotes inside the ID are doubled for the SQL string literal: field NAME with
            // ID O'B gives NAME='O''B'. A null ID gives NAME='', which matches only empty strings.
            return GetFirstFeature(pLayer, sIDField + "='" + sID?.Replace("'", "''") + "'");
        }

        public static Task<Feature> GetFeatureByID(FeatureLayer pLayer, string sIDField,
          int nID)
        {
            // Numeric IDs are written without quotes.
            return GetFirstFeature(pLayer, sIDField + "=" + nID.ToString());
        }

        public static async Task<Geometry> GetGeometryByID(FeatureLayer pLayer, string sIDField,
            string sID)
        {
            return await QueuedTask.Run(async () =>
            {
                // Uses the same quoted lookup as the string GetFeatureByID and returns only the
                // shape, or null when no feature matches.
                var pFeature = await GetFirstFeature(pLayer, sIDField + "='" + sID?.Replace("'", "''") + "'");

                if (pFeature == null) return null;

                return pFeature.GetShape();
            });
        }

        /// <summary>
        /// 根据路径创建图层
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="sLayerName"></param>
        /// <returns></returns>
        public async static Task<FeatureLayer> CreateFeatureLayerAsync(string sPath, string sLayerName = "")
        {
            // Needs an active map view. sPath must be an absolute path, because the Uri
            // constructor throws on a relative one. The created layer is cast directly, so a path
            // that yields a layer other than a feature layer throws an InvalidCastException.
            if (MapView.Active == null) return null;
            var uri = new Uri(sPath);

            return (FeatureLayer)await QueuedTask.Run(() =>
                LayerFactory.Instance.CreateLayer(uri, MapView.Active.Map, layerName: sLayerName));
        }
        #endregion

        #region 查询图层相关信息
        /// <summary>
        /// 图层定义
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <returns></returns>
        public static Task<TableDefinition> GetDefinition(FeatureLayer pFeatureLayer)
        {

            // Joined tables are walked back to their origin, so the definition, and any field
            // index taken from it, describes the layer's own table without the joined fields. The
            // loop repeats until it reaches a plain table, which also covers joins of joins.
            return QueuedTask.Run(() =>
            {
                FeatureClass featureClass = pFeatureLayer.GetFeatureClass();
                if (featureClass == null) return null;

                Table displayTable = featureClass;

                while (displayTable.IsJoinedTable())
                {

                    displayTable = displayTable.GetJoin().GetOriginTable();
                }

                return displayTable.GetDefinition();

            });

        }

        /// <summary>
        /// 图层定义
        /// </summary>
        /// <param name="pFeatureClass"></param>
        /// <returns></returns>
        public static Task<TableDefinition> GetDefinition(FeatureClass pFeatureClass)
        {

           // The same join unwrapping for a feature class passed in directly; the argument must
           // not be null.
           return QueuedTask.Run(() =>
            {
                Table displayTable = pFeatureClass;

                while (displayTable.IsJoinedTable())
                {

                    displayTable = displayTable.GetJoin().GetOriginTable();
                }

                return displayTable.GetDefinition();

            });

        }

        public static Task<TableDefinition> GetDefinition(StandaloneTable pTable)
        {

                return QueuedTask.Run(() =>
                {
                    // A table view with no underlying table gives null.
                    Table displayTable = pTable.GetTable();
                    if (displayTable == null) return null;

                    while (displayTable.IsJoinedTable())
                    {

                        displayTable = displayTable.GetJoin().GetOriginTable();
                    }

                    return displayTable.GetDefinition();
                });
             
        }

        /// <summary>
        /// 获取图层定义
        /// </summary>
        /// <returns></returns>
        public static Task<FeatureClassDefinition> GetFeatureClassDefinition(FeatureLayer pFeatureLayer)
        {
            // The origin table is cast back to a feature class definition, which carries the shape
            // and object ID details that a plain table definition lacks.
            return QueuedTask.Run(() =>
            {
                FeatureClass featureClass = pFeatureLayer.GetFeatureClass();
                if (featureClass == null) return null;

                Table displayTable = featureClass;

                while (displayTable.IsJoinedTable())
                {

                    displayTable = displayTable.GetJoin().GetOriginTable();
                }

                return (FeatureClassDefinition)displayTable.GetDefinition();

            });
        }

        /// <summary>
        /// 获取图层定义
        /// </summary>
        /// <returns></returns>
        public static Task<FeatureClassDefinition> GetFeatureClassDefinition(FeatureClass pFeatureClass)
        {
            return QueuedTask.Run(() =>
            {
                if (pFeatureClass == null) return null;

                Table displayTable = pFeatureClass;

                while (displayTable.IsJoinedTable())
                {

                    displayTable = displayTable.GetJoin().GetOriginTable();
                }

                return (FeatureClassDefinition)displayTable.GetDefinition();

            });
        }

        /// <summary>
        /// 查找图层中字段
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <param name="sFieldName"></param>
        /// <returns></returns>
        public static async Task<int> FindFieldAsync(FeatureLayer pFeatureLayer, string sFieldName)
        {
            // -1 comes back both when the layer has no feature class and when the field is absent,
            // because FindField returns -1 for a name it does not find.
            var tableDef = await GetDefinition(pFeatureLayer);
            if (tableDef == null) return -1;

            return await QueuedTask.Run(() =>
            {
                return
                tableDef.FindField(sFieldName);
            });
        }

        /// <summary>
        /// 获取图层中字段类型
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <param name="nFldIndex"></param>
        /// <returns></returns>
        public static async Task<FieldType> GetFieldType(FeatureLayer pFeatureLayer, int nFldIndex)
        {
            // Double is the fallback result when no definition exists or the index is past the end
            // of the field list, so the result alone cannot tell a real double field from a failed
            // lookup.
            FieldType nResultType = FieldType.Double;
            var tableDef = await GetDefinition(pFeatureLayer);
            if (tableDef == null) return nResultType;
            await QueuedTask.Run(() =>
            {
                var fields = tableDef.GetFields();

                if (fields != null && fields.Count > nFldIndex)
                    nResultType = fields[nFldIndex].FieldType;
            });

            return nResultType;
        }

        /// <summary>
        /// 查找图层中字段
        /// </summary>
        /// <param name="pFeatureClass"></param>
        /// <param name="sFieldName"></param>
        /// <returns></returns>
        public static async Task<int> FindFieldAsync(FeatureClass pFeatureClass, string sFieldName)
        {
            // The index refers to the base table's field list, the same list that GetFieldType and
            // GetField index into.
            var tableDef = await GetDefinition(pFeatureClass);


            return await QueuedTask.Run(() =>
            {
                return
                tableDef.FindField(sFieldName);
            });

        }
        /// <summary>
        /// 查找图层中字段
        /// </summary>
        /// <param name="pTable"></param>
        /// <param name="sFieldName"></param>
        /// <returns></returns>
        public static async Task<int> FindFieldAsync(StandaloneTable pTable, string sFieldName)
        {
            var tableDef = await GetDefinition(pTable);


            return await QueuedTask.Run(() =>
            {
                return
                tableDef.FindField(sFieldName);
            });

        }


        /// <summary>
        /// 查找图层中字段
        /// </summary>
        /// <param name="pCursor"></param>
        /// <param name="sFieldName"></param>
        /// <returns></returns>
        public static async Task<int> FindFieldAsync(RowCursor pCursor, string sFieldName)
        {
            // A cursor index refers to the cursor's own field list, which can differ from the
            // table definition when the search limited the subfields.
            return await QueuedTask.Run(() =>
            {
                return
                pCursor.FindField(sFieldName);

            });

        }
        /// <summary>
        /// 获得表字段集合
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <returns></returns>
        public static Task<System.Collections.Generic.IReadOnlyList<Field>> GetFields(FeatureLayer pFeatureLayer)
        {
           // Returns the base table's fields, leaving out joined fields. The result is null for a
           // null layer or a layer with no feature class.
           return QueuedTask.Run(() =>
            {
                if (pFeatureLayer == null) return null;

                FeatureClass featureClass = pFeatureLayer.GetFeatureClass();
                if (featureClass == null) return null;

                Table displayTable = featureClass;

                while (displayTable.IsJoinedTable())
                {

                    displayTable = displayTable.GetJoin().GetOriginTable();
                }
                return displayTable.GetDefinition().GetFields();
            });
        }

        /// <summary>
        /// 获得表字段集合
        /// </summary>
        /// <param name="pStandaloneTable"></param>
        /// <returns></returns>
        public static Task<IReadOnlyList<Field>> GetFields(StandaloneTable pStandaloneTable)
        {
                return QueuedTask.Run(() =>
                {
                    // Unlike the feature layer overload, the table from GetTable is used as it is,
                    // without walking back through joins.
                    Table pTable = pStandaloneTable.GetTable();
                    if (pTable == null) return null;

                    return pTable.GetDefinition().GetFields();
                });
        }

        /// <summary>
        /// 获取图层属性字段名数组
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <returns></returns>
        public static async Task<string[]> GetGISFieldArray(FeatureLayer pFeatureLayer,
            string sAssetIdField = "", int nFieldType = -1)
        {
            // Builds field names for pick lists. It leaves out the field named exactly Shape
            // (case-sensitive) and the asset ID field. A type filter applies only when nFieldType
            // is above zero, so type code 0 cannot be filtered for here, while PopulateFieldCombo
            // accepts 0 as a filter.
            List<string> oCOFField = new List<string>();

            var oList = await GetFields(pFeatureLayer);

            if (oList != null)
            {
                foreach (ArcGIS.Core.Data.Field fld in oList)
                {
                    if (nFieldType > 0)
                    {
                        if (fld.FieldType != (FieldType)nFieldType) continue;
                    }

                    if (fld.Name != "Shape" && fld.Name != sAssetIdField)
                    {
                        oCOFField.Add(fld.Name);
                    }
                }
            }

            return oCOFField.ToArray();
        }

        /// <summary>
        /// 获取图层属性字段名数组
        /// </summary>
        /// <param name="pTable"></param>
        /// <returns></returns>
        public static async Task<string[]> GetGISFieldArray(StandaloneTable pTable,
            string sAssetIdField = "", int nFieldType = -1)
        {
            // Table version: there is no shape field to drop, only the asset ID field.
            List<string> oCOFField = new List<string>();

            var oList = await GetFields(pTable);

            if (oList != null)
            {
                foreach (ArcGIS.Core.Data.Field fld in oList)
                {
                    if (nFieldType > 0)
                    {
                        if (fld.FieldType != (FieldType)nFieldType) continue;
                    }

                    if (fld.Name != sAssetIdField)
                    {
                        oCOFField.Add(fld.Name);
                    }
                }
            }

            return oCOFField.ToArray();
        }

        /// <summary>
        /// 将图层字段集合填入combox控件
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <param name="oCombo"></param>
        /// <param name="sDefault"></param>
        /// <param name="bBlankFirstItem"></param>
        /// <param name="nFldType"></param>
        /// <returns></returns>
        public static async Task PopulateFieldCombo(FeatureLayer pFeatureLayer, ComboBox oCombo,
            string sDefault = "", bool bBlankFirstItem = false, int nFldType = -1)
        {
            // The combo is cleared before the await, so it stays empty while the fields load and
            // also when the layer yields no fields. Shape is skipped in any letter case, a blank
            // first item is optional, and an nFldType of 0 or more filters by that field type.
            oCombo.Items.Clear();

            var oList = await GetFields(pFeatureLayer);

            if (oList == null) return;

            if (bBlankFirstItem) oCombo.Items.Add("");

            foreach (ArcGIS.Core.Data.Field fld in oList)
            {
                if (string.IsNullOrEmpty(fld.Name)) { continue; }

                if (fld.Name.ToUpper() == "SHAPE") { continue; }

                if (nFldType >= 0)
                {
                    if (fld.FieldType != (FieldType)nFldType) { continue; }
                }

                oCombo.Items.Add(fld.Name);

                // The default name is matched without regard to case; if several names match, the
                // last one added ends up selected.
                if (!string.IsNullOrEmpty(sDefault))
                {
                    if (fld.Name.ToUpper() == sDefault.ToUpper())
                    {
                        oCombo.SelectedIndex = oCombo.Items.Count - 1;
                    }
                }
            }
        }

        /// <summary>
        /// 将图层字段集合填入combox控件
        /// </summary>
        /// <param name="pTable"></param>
        /// <param name="oCombo"></param>
        /// <param name="sDefault"></param>
        /// <param name="nFldType"></param>
        /// <returns></returns>
        public static async Task PopulateFieldCombo(StandaloneTable pTable, ComboBox oCombo,
            string sDefault = "", int nFldType = -1)
        {
            // Table version: Shape is not skipped and there is no blank first item.
            oCombo.Items.Clear();

            var oList = await GetFields(pTable);

            if (oList == null) return;

            foreach (ArcGIS.Core.Data.Field fld in oList)
            {
                if (nFldType >= 0)
                {
                    if (fld.FieldType != (FieldType)nFldType) { continue; }
                }

                oCombo.Items.Add(fld.Name);

                if (!string.IsNullOrEmpty(sDefault))
                {
                    if (fld.Name.ToUpper() == sDefault.ToUpper())
                    {
                        oCombo.SelectedIndex = oCombo.Items.Count - 1;
                    }
                }
            }
        }
        /// <summary>
        /// 将图层字段集合填入combox控件
        /// </summary>
        /// <param name="sLayer"></param>
        /// <param name="oCombo"></param>
        /// <param name="sDefault"></param>
        /// <param name="bBlankFirstItem"></param>
        /// <param name="nFldType"></param>
        /// <returns></returns>
        public static Task PopulateFieldCombo(string sLayer, ComboBox oCombo,
            string sDefault = "", bool bBlankFirstItem = false, int nFldType = -1)
        {
            // Returns null instead of a task when the layer is not found, so a caller awaiting the
            // result must check for null first. An active map view is required.
            FeatureLayer pLayer = MapView.Active.Map.FindLayers(sLayer).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer == null) return null;

            return PopulateFieldCombo(pLayer, oCombo, sDefault, bBlankFirstItem, nFldType);

        }

        public static Task PopulateTableFieldCombo(string sTable, ComboBox oCombo,
            string sDefault = "", int nFldType = -1)
        {
            // Same null-instead-of-task rule when the standalone table is not found.
            var pTable = MapView.Active.Map.FindStandaloneTables(sTable).FirstOrDefault();
            if (pTable == null) return null;

            return PopulateFieldCombo(pTable, oCombo, sDefault, nFldType);
        }

        /// <summary>
        /// 获取图层字段
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <param name="sField"></param>
        /// <returns></returns>
        public static async Task<Field> GetField(FeatureLayer pFeatureLayer, string sField)
        {
            // The field is looked up in the definition without joins, so the name of a joined
            // field gives null.
            var pDef = await GetDefinition(pFeatureLayer);
            if (pDef == null) return null;


            return await QueuedTask.Run(() =>
            {
                var nFldIndex = pDef.FindField(sField);
                if (nFldIndex < 0) return null;

                return pDef.GetFields()[nFldIndex];
            });
        }
        #endregion

        #region 查询图层字段
        /// <summary>
        /// 获得图层中某字段已有字段集合
        /// </summary>
        /// <param name="pAssetLayer">图层</param>
        /// <param name="sAssetIDField">字段名</param>
        /// <returns></returns>
        public static async Task<List<string>> GetFieldValueList(FeatureLayer pAssetLayer, string sAssetIDField,
            FeatureLayer pFeatureLayer, SpatialRelType pSpatialRelType, double rSearchDistance, string sWhereClause = "")
        {
            // Collects the distinct string values of sAssetIDField from pAssetLayer features that
            // have the given spatial relation to some feature of pFeatureLayer. It returns null
            // only when the asset layer has no definition; a missing or non-string field gives an
            // empty list.
            var pDef = await GetDefinition(pAssetLayer);
            if (pDef == null) return null;

            HashSet<string> result = new HashSet<string>();

            await QueuedTask.Run(async () =>
            {
                var nFldIndex = pDef.FindField(sAssetIDField);
                if (nFldIndex < 0) return;
                Field pField = pDef.GetFields()[nFldIndex];
                if (pField.FieldType != FieldType.String) return;

                RowCursor pCursor;

                // Without a where clause, the source layer's own Search is used; with one, the
                // Search helper that walks back through joins is used.
                if (string.IsNullOrEmpty(sWhereClause))
                    pCursor = pFeatureLayer.Search();
                else
                    pCursor = await  Search(pFeatureLayer, sWhereClause, "");
                
                if (pCursor == null) return;

                // Buffer maps to Intersects, so buffered source shapes are matched by
                // intersection.
                var nRelationship = GetSpatialRelationship(pSpatialRelType);

                // Each source feature runs its own asset search, so the work grows with the number
                // of source features.
                while (pCursor.MoveNext())
                {
                    var pFeature = (Feature)pCursor.Current;
                    var pGeo = pFeature.GetShape();
                    if (pGeo == null || pGeo.IsEmpty) continue;

                    // With Buffer, each source shape is widened by rSearchDistance first; a line
                    // buffered by 5 picks up assets up to 5 map units away from it.
                    if (pSpatialRelType == SpatialRelType.Buffer)
                    {
                        pGeo = GeometryEngine.Instance.Buffer(pGeo, rSearchDistance);
                    }
                        // The asset search passes an empty where clause, so it falls back on the
                        // asset layer's definition query.
                        var pAssetCursor = await Search(pAssetLayer, pGeo, nRelationship);

                        if (pAssetCursor==null) continue;

                        while (pAssetCursor.MoveNext())
                        {
                            var pRow = pAssetCursor.Current;
                            // Null values are dropped, and the set keeps each remaining value
                            // once, so an asset that touches several source features is listed
                            // once.
                            if (pRow[nFldIndex] == null) continue;

                            string sValue = "";
                            if (pRow[nFldIndex] != null) sValue = pRow[nFldIndex].ToString();

                            if (result.Contains(sValue)) continue;
                            result.Add(sValue);
                        }

                }

            });

            // The list is built from the set without any sorting.
            return result.ToList();
        }
        /// <summary>
        /// 获得图层中某字段已有字段集合
        /// </summary>
        /// <param name="pFeatureLayer">图层</param>
        /// <param name="sField">字段名</param>
        /// <returns></returns>
        public static async Task<List<string>> GetFieldValueList(FeatureLayer pFeatureLayer, string sField, string sWhereClause = "")
        {

            // Returns the distinct non-null values of a string field, optionally filtered, with
            // the same null and empty-list rules as the spatial overload.
            var pDef = await GetDefinition(pFeatureLayer);
            if (pDef == null) return null;

            HashSet<string> result = new HashSet<string>();

            await QueuedTask.Run(async () =>
            {
                var nFldIndex = pDef.FindField(sField);
                if (nFldIndex < 0) return;
                Field pField = pDef.GetFields()[nFldIndex];
                if (pField.FieldType != FieldType.String) return;

                RowCursor pCursor;
                if (string.IsNullOrEmpty(sWhereClause))
                    pCursor = pFeatureLayer.Search();
                else
                    pCursor = await Search(pFeatureLayer, sWhereClause, "");

                if (pCursor == null) return;

                while (pCursor.MoveNext())
                {
                    var pRow = pCursor.Current;
                    if (pRow[nFldIndex] == null) continue;

                    string sValue = "";
                    if (pRow[nFldIndex] != null) sValue = pRow[nFldIndex].ToString();

                    if (result.Contains(sValue)) continue;
                    result.Add(sValue);
                }
            
            });

            return result.ToList();
        }

        /// <summary>
        /// 获得图层中某字段已有字段集合
        /// </summary>
        /// <param name="pTable">图层</param>
        /// <param name="sField">字段名</param>
        /// <returns></returns>
        public static async Task<List<string>> GetFieldValueList(StandaloneTable pTable, string sField, string sWhereClause = "")
        {

            // Table version with the same rules; the plain search reads every row of the table.
            var pDef = await GetDefinition(pTable);
            if (pDef == null) return null;

            HashSet<string> result = new HashSet<string>();

            await QueuedTask.Run(async () =>
            {
                var nFldIndex = pDef.FindField(sField);
                if (nFldIndex < 0) return;
                Field pField = pDef.GetFields()[nFldIndex];
                if (pField.FieldType != FieldType.String) return;

                RowCursor pCursor;
                if (string.IsNullOrEmpty(sWhereClause))
                    pCursor = pTable.Search();
                else
                    pCursor = await Search(pTable, sWhereClause, "");

                if (pCursor == null) return;

                while (pCursor.MoveNext())
                {
                    var pRow = pCursor.Current;
                    if (pRow[nFldIndex] == null) continue;

                    string sValue = "";
                    if (pRow[nFldIndex] != null) sValue = pRow[nFldIndex].ToString();

                    if (result.Contains(sValue)) continue;
                    result.Add(sValue);
                }

            });

            return result.ToList();
        }

        #region 获得字段和值字典
        /// <summary>
        /// Maps the ID text of each selected feature to its sField value. Empty IDs are dropped,
        /// and for a repeated ID the first row wins. Date values are replaced by what DBObj2Year
        /// returns, and a null value is kept as null. An error on a row skips only that row.
        /// </summary>
        public static async Task<Dictionary<string, object>> GetSelectionFieldValuePairs(FeatureLayer pFeatureLayer,
              string sIDField, string sField)
        {
            var pDef = await GetDefinition(pFeatureLayer);
            if (pDef == null) return null;

            Dictionary<string, object> result = new Dictionary<string, object>();

            await QueuedTask.Run(() =>
            {
                Selection pSelect = pFeatureLayer.GetSelection();

                // No selection gives an empty dictionary, not null; null means the layer had no
                // definition.
                if (pSelect == null || pSelect.GetCount() < 1) return;


                int nFldIndex = pDef.FindField(sIDField);
                if (nFldIndex < 0) return;

                int nValueFldIndex = pDef.FindField(sField);
                if (nValueFldIndex < 0) return;

                // Selection.Search without a filter reads every selected row.
                var pCursor = pSelect.Search();
                if (pCursor == null) return;
                while (pCursor.MoveNext())
                {
                    try
                    {
                        Row pRow = pCursor.Current;

                        if (pRow[nFldIndex] == null) continue;

                        string sID = pRow[nFldIndex].DBObj2Str();

                        if (string.IsNullOrEmpty(sID)) continue;
                        if (result.ContainsKey(sID)) continue;

                        var oFieldValue = pRow[nValueFldIndex];

                        if (oFieldValue != null && oFieldValue is DateTime)
                        {
                            result.Add(sID, oFieldValue.DBObj2Year());
                        }
                        else result.Add(sID, oFieldValue);

                    }
                    catch { continue; }
                }
            });

            return result;
        }

        /// <summary>
        /// The same pairing as GetSelectionFieldValuePairs, but over every feature returned by the
        /// layer's Search.
        /// </summary>
        public static async Task<Dictionary<string, object>> GetFieldValuePairs(FeatureLayer pFeatureLayer,
             string sIDField, string sField)
        {
            var pDef = await GetDefinition(pFeatureLayer);
            if (pDef == null) return null;

            Dictionary<string, object> result = new Dictionary<string, object>();

            await QueuedTask.Run(() =>
            {
                int nFldIndex = pDef.FindField(sIDField);
                if (nFldIndex < 0) return;

                int nValueFldIndex = pDef.FindField(sField);
                if (nValueFldIndex < 0) return;

                RowCursor pCursor = pFeatureLayer.Search();
                if (pCursor == null) return;
                while (pCursor.MoveNext())
                {
                    try
                    {
                        Row pRow = pCursor.Current;

                        if (pRow[nFldIndex] == null) continue;

                        string sID = pRow[nFldIndex].DBObj2Str();

                        if (string.IsNullOrEmpty(sID)) continue;
                        if (result.ContainsKey(sID)) continue;

                        var oFieldValue = pRow[nValueFldIndex];

                        if (oFieldValue != null && oFieldValue is DateTime)
                        {
                            result.Add(sID, oFieldValue.DBObj2Year());
                        }
                        else result.Add(sID, pRow[nValueFldIndex]);

                    }
                    catch { continue; }
                }
            });

            return result;
        }


        /// <summary>
        /// Table version. It has no per-row try block, so an exception on any row propagates out of
        /// the awaited task.
        /// </summary>
        public static async Task<Dictionary<string, object>> GetFieldValuePairs(StandaloneTable pTable,
            string sIDField, string sField)
        {
            var pDef = await GetDefinition(pTable);
            if (pDef == null) return null;

            Dictionary<string, object> result = new Dictionary<string, object>();

            await QueuedTask.Run(() =>
            {
                int nFldIndex = pDef.FindField(sIDField);
                if (nFldIndex < 0) return;

                int nValueFldIndex = pDef.FindField(sField);
                if (nValueFldIndex < 0) return;

                RowCursor pCursor = pTable.Search();
                if (pCursor == null) return;
                while (pCursor.MoveNext())
                {
                    Row pRow = pCursor.Current;
                    if (pRow[nFldIndex] == null) continue;
                    string sID = pRow[nFldIndex].DBObj2Str();

                    if (string.IsNullOrEmpty(sID)) continue;
                    if (result.ContainsKey(sID)) continue;

                    var oFieldValue = pRow[nValueFldIndex];

                    if (oFieldValue!=null && oFieldValue is DateTime)
                    {
                        result.Add(sID, oFieldValue.DBObj2Year());
                    }
                    else result.Add(sID, pRow[nValueFldIndex]);
                }
            });

            return result;
        }
        #endregion
        #endregion

        #region 填加删除图层和要素
        /// <summary>
        /// Copies the layer into pMap at position nIndex, which defaults to 0, and renames the
        /// copy; the source layer is not changed.
        /// </summary>
        public static Task<FeatureLayer> CopyLayer(FeatureLayer pFeatureLayer, ArcGIS.Desktop.Mapping.Map pMap, string sName, int nIndex = 0)
        {
            return QueuedTask.Run(() =>
            {
                var oLayer = (FeatureLayer)LayerFactory.Instance.CopyLayer(pFeatureLayer, pMap, nIndex);
                // Layer names need not be unique, so after renaming, name lookups return whichever
                // match FindLayers lists first.
                oLayer.SetName(sName);

                return oLayer;
            });

        }

        #endregion

        #region 服务图层
        /// <summary>
        /// 获取图层的空间参考
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <returns></returns>
        public static Task<SpatialReference> GetSpatialReference(FeatureLayer pFeatureLayer)
        {
            // Thin queued wrappers for callers that are not on the main CIM thread.
            return QueuedTask.Run(() =>
            {
                return
                pFeatureLayer.GetSpatialReference();
            });

        }

        /// <summary>
        /// 获取图层操作类
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <returns></returns>
        public static Task<FeatureClass> GetFeatureClass(FeatureLayer pFeatureLayer)
        {
            return QueuedTask.Run(() =>
            {
                return
                pFeatureLayer.GetFeatureClass();
            });

        }
        #endregion

        #region 本地数据
        /// <summary>
        /// 读取本地shapefile数据
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static Task<FeatureClass> GetShapefileFeatureClass(string sPath, string sFileName)
        {
            return QueuedTask.Run(() =>
            {
                // sPath is the folder that holds the shapefile and must be absolute for the Uri;
                // sFileName is the dataset name inside that folder.
                var folderPath = new FileSystemConnectionPath(new Uri(sPath), FileSystemDatastoreType.Shapefile);
                using (var dataStore = new FileSystemDatastore(folderPath))
                {
                    return dataStore.OpenDataset<FeatureClass>(sFileName);
                }
            });

        }
        /// <summary>
        /// 读取本地geodatabase数据
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static Task<FeatureClass> GetGeoDatabaseFeatureClass(string sPath, string sFileName)
        {
            return QueuedTask.Run(() =>
            {
                // sPath is the file geodatabase folder, and the feature class is opened by its
                // name. The geodatabase handle is disposed when the using block ends.
                using (var geodatabase = new Geodatabase(
                    new FileGeodatabaseConnectionPath(new Uri(sPath))))
                {
                    return geodatabase.OpenDataset<FeatureClass>(sFileName);
                }
            });
        }
        #endregion

        #region 查询图层庾件

        public static FeatureLayer FindLayer(string sLayer)
        {
            // Same lookup as GetFeatureLayer.
            if (MapView.Active == null) return null;

            if (string.IsNullOrEmpty(sLayer)) return null;

            return MapView.Active.Map.FindLayers(sLayer).OfType<FeatureLayer>().FirstOrDefault();
        }

        /// <summary>
        /// 获取指定类型的图层列表
        /// </summary>
        /// <param name="nShapeType">小于0不取类型</param>
        /// <returns></returns>
        public static List<string> GetLayerList(int nShapeType = -1)
        {
            // Returns null when there is no map. Otherwise the list starts with an empty entry for
            // a blank choice, followed by feature layer names from the flattened layer tree, so
            // layers inside groups are included. A shape type code of 0 or more keeps only layers
            // of that geometry type.
            if (MapView.Active == null || MapView.Active.Map == null) return null;

            var pList = new List<string>();

            var oLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            pList.Add("");
            foreach (var layer in oLayers)
            {
                if (nShapeType > -1)
                {
                    if (layer.ShapeType != (esriGeometryType)nShapeType) { continue; }
                }

                pList.Add(layer.Name);
            }

            return pList;
        }

        /// <summary>
        /// Same as GetLayerList for standalone tables, also led by an empty entry.
        /// </summary>
        public static List<string> GetTableList()
        {
            if (MapView.Active == null || MapView.Active.Map == null) return null;

            var pList = new List<string>();

            var oTables = MapView.Active.Map.GetStandaloneTablesAsFlattenedList();
            pList.Add("");
            foreach (var layer in oTables)
            {
                pList.Add(layer.Name);
            }

            return pList;
        }
        #endregion

        #region 查询图层记录--射线相关
        /// <summary>
        /// 搜索图表全部记录
        /// </summary>
        /// <param name="pStandaloneTale"></param>
        /// <param name="sWhereClause"></param>
        /// <param name="sSubFields"></param>
        /// <returns></returns>
        public static Task<RowCursor> Search(StandaloneTable pStandaloneTale,  string sWhereClause, string sSubFields = "")
        {
            // An empty where clause runs the unfiltered table search. Any exception, such as one
            // from a bad clause, gives a null cursor instead of propagating.
            if (string.IsNullOrEmpty(sWhereClause)) return Search(pStandaloneTale);

            return QueuedTask.Run(() =>
            {
                try
                {
                    Table pTable = pStandaloneTale.GetTable();

                    QueryFilter queryFilter = new QueryFilter()
                    {
                        WhereClause = sWhereClause,
                        SubFields = sSubFields
                    };

                    return
                    pTable.Search(queryFilter);

                }
                catch { return null; }
            });
        }

        /// <summary>
        /// 搜索图表全部记录
        /// </summary>
        /// <param name="pStandaloneTale"></param>
        /// <returns></returns>
        public static Task<RowCursor>  Search(StandaloneTable pStandaloneTale)
        {
            return QueuedTask.Run(() =>
            {
                try
                {
                    Table pTable = pStandaloneTale.GetTable();

                    return pTable.Search();

                }
                catch { return null; }
            });

        }

        public static Task<RowCursor> Search(FeatureLayer pFeatureLayer,
            string sWhereClause, string sSubFields = "")
        {
            // An empty clause goes to Search(layer), which applies the layer's definition query. A
            // non-empty clause is used in its place and not combined with that query. Errors give
            // a null cursor.
            if (string.IsNullOrEmpty(sWhereClause))
            {
                return Search(pFeatureLayer);
            }

            return QueuedTask.Run(() =>
            {
                try
                {
                    FeatureClass featureClass = pFeatureLayer.GetFeatureClass();
                    if (featureClass == null) return null;

                    Table displayTable = featureClass;

                    // Because the origin table is searched, the clause may use only the layer's
                    // own fields, not joined ones.
                    while (displayTable.IsJoinedTable())
                    {

                        displayTable = displayTable.GetJoin().GetOriginTable();
                    }

                    QueryFilter queryFilter = new QueryFilter()
                    {
                        WhereClause = sWhereClause,
                        SubFields = sSubFields
                    };

                    return displayTable.Search(queryFilter);
                }
                catch { return null; }

            });
        }

        public static Task<RowCursor> Search(FeatureClass pFeatureClass,
            string sWhereClause, string sSubFields = "")
        {
            // Feature class version: an empty clause is passed on as it is, and no definition
            // query is involved.
            return QueuedTask.Run(() =>
            {
                try
                {
                    Table displayTable = pFeatureClass;

                    while (displayTable.IsJoinedTable())
                    {

                        displayTable = displayTable.GetJoin().GetOriginTable();
                    }

                    QueryFilter queryFilter = new QueryFilter()
                    {
                        WhereClause = sWhereClause,
                        SubFields = sSubFields
                    };

                    return displayTable.Search(queryFilter);
                }
                catch { return null; }
            });
        }

        public static Task<RowCursor> Search(ArcGIS.Core.Data.Selection pSelection,
            string sWhereClause, string sSubFields = "")
        {
            // An empty clause returns every selected row through a recycling cursor.
            if (string.IsNullOrEmpty(sWhereClause)) return Search(pSelection, true);

            return QueuedTask.Run(() =>
            {
                QueryFilter queryFilter = new QueryFilter()
                {
                    WhereClause = sWhereClause,
                    SubFields = sSubFields
                };

                return pSelection.Search(queryFilter);
            });
        }

        public static Task<RowCursor> Search(ArcGIS.Core.Data.Selection pSelection, bool bUseRecycling = true)
        {
            return QueuedTask.Run(() =>
            {
                // A recycling cursor reuses one row object, so each row's values must be copied
                // out before the next MoveNext. Pass false to keep separate rows.
                return pSelection.Search(null, bUseRecycling);
            });
        }

        /// <summary>
        /// Buffer and any unlisted value map to Intersects, because buffer searches widen the
        /// geometry first and then test for intersection.
        /// </summary>
        private static SpatialRelationship GetSpatialRelationship(SpatialRelType nRelType)
        {
            switch (nRelType)
            {
                case SpatialRelType.Intersect:
                    return SpatialRelationship.Intersects;
                case SpatialRelType.Buffer:
                    return SpatialRelationship.Intersects;
                case SpatialRelType.Within:
                    return SpatialRelationship.Within;
                case SpatialRelType.Contain:
                    return SpatialRelationship.Contains;
                default:
                    return SpatialRelationship.Intersects;
            }
        }

        /// <summary>
        /// 搜索 射线相关的记录
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <param name="pGeometry"></param>
        /// <param name="rDistance"></param>
        /// <param name="nRelType"></param>
        /// <param name="sWhereClause"></param>
        /// <returns></returns>
        public static Task<RowCursor> Search(FeatureLayer pFeatureLayer, Geometry pGeometry,
            double rDistance, SpatialRelType nRelType, string sWhereClause = "")
        {
            // The geometry is buffered only for the Buffer type with a positive distance; a
            // distance passed with any other relation type is ignored. With a null geometry, null
            // is returned instead of a task.
            Geometry pSearchGeo = pGeometry;
            if (nRelType == SpatialRelType.Buffer && rDistance > 0)
            {
                pSearchGeo = GeometryEngine.Instance.Buffer(pSearchGeo, rDistance);
            }
            if (pSearchGeo == null ) return null;

            var nRDType = GetSpatialRelationship(nRelType);

            return Search(pFeatureLayer, pSearchGeo, nRDType, sWhereClause);

        }

        public static async Task<Feature> GetFeature(FeatureLayer pFeatureLayer, Geometry pGeometry,
            double rDistance, SpatialRelType nRelType, string sWhereClause = "")
        {
            // Returns the first feature of the relation search, or null when there is no cursor or
            // no hit.
            var pCurosr = await Search(pFeatureLayer, pGeometry, rDistance, nRelType, sWhereClause);

            if (pCurosr == null) return null;
            if (!pCurosr.MoveNext()) return null;

            return (Feature)pCurosr.Current;

        }

        /// <summary>
        /// The first feature that intersects the geometry, or a buffer of rDistance around it when
        /// rDistance is positive; null when none does.
        /// </summary>
        public static async Task<Feature> GetFeature(FeatureLayer pFeatureLayer, Geometry pGeometry, double rDistance = 0)
        {
            var pCursor = await Search(pFeatureLayer, pGeometry, rDistance);
            if (pCursor == null || !pCursor.MoveNext()) return null;
            return (Feature)pCursor.Current;
        }

        public static Task<RowCursor> Search(FeatureLayer pFeatureLayer, Geometry pGeometry,
            double rDistance, string sWhereClause = "")
        {
            // Only a strictly positive distance buffers; 0 searches with the geometry unchanged.
            // Both branches test for intersection.
            if (rDistance > 0)
            {
                var pBuffer = GeometryEngine.Instance.Buffer(pGeometry, rDistance);
                return Search(pFeatureLayer, pBuffer, sWhereClause);
            }
            else
            {
                return Search(pFeatureLayer, pGeometry, sWhereClause);
            }
        }

        public static Task<RowCursor> Search(ArcGIS.Core.Data.Selection pSelection,
            Geometry pGeometry, double rDistance)
        {
            // The selection version always buffers, even for a distance of 0.
            var pBuffer = GeometryEngine.Instance.Buffer(pGeometry, rDistance);
            return Search(pSelection, pBuffer, "");
        }
        public static Task<RowCursor> Search(FeatureLayer pFeatureLayer, Geometry pGeometry,

            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects, string sWhereClause = "")
        {
            // The arguments are reordered to reach the overload that takes the where clause before
            // the relation.
            return Search(pFeatureLayer, pGeometry, sWhereClause, nSpatilRelate);
        }

        public static Task<RowCursor> Search(ArcGIS.Core.Data.Selection pSelection, Geometry pGeometry,
            SpatialRelationship nSpatRel = SpatialRelationship.Intersects, string sWhereClause = "")
        {
            return Search(pSelection, pGeometry, sWhereClause, nSpatRel);
        }

        public static Task<RowCursor> Search(ArcGIS.Core.Data.Selection pSelection, Geometry pGeometry,
            string sWhereClause, SpatialRelationship nSpatRel = SpatialRelationship.Intersects)
        {
            return QueuedTask.Run(() =>
            {
                // Selection searches never fall back on a definition query; the clause given is
                // the only attribute filter.
                SpatialQueryFilter queryFilter = new SpatialQueryFilter()
                {
                    WhereClause = sWhereClause,
                    FilterGeometry = pGeometry,
                    SpatialRelationship = nSpatRel
                };

                return pSelection.Search(queryFilter);
            });
        }

        public static Task<RowCursor> Search(FeatureLayer pFeatureLayer, long nObjectID)
        {
            return QueuedTask.Run(() =>
            {
                // This searches through the layer itself, not its origin table.
                List<long> pObjectIDs = new List<long>();
                pObjectIDs.Add(nObjectID);

                QueryFilter queryFilter = new QueryFilter()
                {
                    ObjectIDs = pObjectIDs
                };

                return pFeatureLayer.Search(queryFilter);
            });
        }

        public static void DeleteRows(FeatureClass pFeatureClass, string sWhereClause)
        {
            // Runs on the caller's thread, so it must be called inside a QueuedTask. Every error,
            // including one from a bad clause, is swallowed, so the caller cannot tell whether any
            // rows were deleted.
            try
            {
                QueryFilter queryFilter = new QueryFilter()
                {
                    WhereClause = sWhereClause
                };

                pFeatureClass.DeleteRows(queryFilter);
            }
            catch { }
        }

        public static Task<List<Geometry>> GetGeometryList(FeatureLayer pFeatureLayer, string sIDField, List<string> pIDList)
        {
            return QueuedTask.Run(() =>
            {
                // The wanted IDs go into a set, so each feature is checked with a hash lookup, but
                // every feature of the layer is still read.
                HashSet<string> pIDSet = new HashSet<string>(pIDList);
                List<Geometry> result = new List<Geometry>();

                RowCursor pCursor = pFeatureLayer.Search();
                while (pCursor.MoveNext())
                {
                    var pFeature = (Feature)pCursor.Current;
                    // IDs are compared as the text that DBObj2Str returns, and blank ones never
                    // match.
                    string sID = pFeature[sIDField].DBObj2Str();
                    if (string.IsNullOrWhiteSpace(sID)) continue;

                    if (!pIDSet.Contains(sID)) continue;

                    var pGeo = pFeature.GetShape();
                    if (pGeo == null || pGeo.IsEmpty) continue;

                    result.Add(pFeature.GetShape());
                }

                return result;
            });
        }

        /// <summary>
        /// Builds one OR clause over all the IDs, quoting each and doubling inner single quotes:
        /// field NAME with IDs A and B'C gives NAME='A' or NAME='B''C'. An empty list leaves the
        /// clause empty.
        /// </summary>
        public static Task<RowCursor> Search(FeatureLayer pFeatureLayer, string sIDField, List<string> pIDList)
        {
            return QueuedTask.Run(() =>
            {
                string sWhere = "";

                foreach (var sID in pIDList)
                {
                    if (string.IsNullOrEmpty(sWhere))
                    {
                        sWhere = sIDField + "='" + sID?.Replace("'", "''") + "'";
                    }
                    else
                    {
                        sWhere = sWhere + " or " + sIDField + "='" + sID?.Replace("'", "''") + "'";
                    }
                }

                QueryFilter queryFilter = new QueryFilter()
                {
                    WhereClause = sWhere
                };

                return pFeatureLayer.Search(queryFilter);
            });
        }

        public static Task<RowCursor> Search(FeatureLayer pFeatureLayer, Geometry pGeometry,
            string sWhereClause, SpatialRelationship nSpatRel = SpatialRelationship.Intersects)
        {
            // The definition query is used only when no clause is given, and it is read before the
            // work moves onto the queued task.
            string sFilter = sWhereClause;
            if (string.IsNullOrEmpty(sFilter))
            {
                var oDefQuery = pFeatureLayer.ActiveDefinitionQuery;
                if (oDefQuery != null) sFilter = oDefQuery.WhereClause;
            }

            return QueuedTask.Run(() =>
            {
                FeatureClass featureClass = pFeatureLayer.GetFeatureClass();
                if (featureClass == null) return null;

                Table displayTable = featureClass;

                while (displayTable.IsJoinedTable())
                {

                    displayTable = displayTable.GetJoin().GetOriginTable();
                }

                SpatialQueryFilter queryFilter = new SpatialQueryFilter()
                {
                    WhereClause = sFilter,
                    FilterGeometry = pGeometry,
                    SpatialRelationship = nSpatRel
                };

                return displayTable.Search(queryFilter);

            });
        }

        public static async void Delete(FeatureLayer pFeatureLayer, Geometry pGeometry,
           string sWhereClause,
           SpatialRelationship nSpatRel = SpatialRelationship.Intersects)
        {
            // Declared async void, so the caller can neither await completion nor see exceptions.
            // Rows are deleted directly from the layer's feature class, with no join unwrapping
            // and no definition query.
            await QueuedTask.Run(() =>
            {
                FeatureClass featureClass = pFeatureLayer.GetFeatureClass();
                if (featureClass == null) return;

                SpatialQueryFilter queryFilter = new SpatialQueryFilter()
                {
                    WhereClause = sWhereClause,
                    FilterGeometry = pGeometry,
                    SpatialRelationship = nSpatRel
                };

                featureClass.DeleteRows(queryFilter);
            });
        }

        /// <summary>
        /// 统计Selection的记录数
        /// </summary>
        /// <param name="pSelection"></param>
        /// <returns></returns>
        public static Task<long> GetCount(ArcGIS.Core.Data.Selection pSelection)
        {
            return QueuedTask.Run(() =>
            {
                // A null selection counts as 0.
                if (pSelection == null) return 0;

                return pSelection.GetCount();
            });
        }

        public static Task<long> GetCount(StandaloneTable pTable)
        {
            return QueuedTask.Run(() =>
            {
                if (pTable == null) return 0;

                Table pDBTable = pTable.GetTable();
                if (pDBTable == null) return 0;

                return pDBTable.GetCount();
            });
        }

        public static Task<long> GetCount(FeatureLayer pFeatureLayer, Geometry pGeometry,
            string sWhereClause = "",
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects)
        {
            // Counts with the same filter rules as the spatial Search: the definition query is
            // used only when no clause is given.
            string sFilter = sWhereClause;
            if (string.IsNullOrEmpty(sFilter))
            {
                var oDefQuery = pFeatureLayer.ActiveDefinitionQuery;
                if (oDefQuery != null) sFilter = oDefQuery.WhereClause;
            }

            return QueuedTask.Run(() =>
            {
                FeatureClass featureClass = pFeatureLayer.GetFeatureClass();
                if (featureClass == null) return 0;

                Table displayTable = featureClass;

                while (displayTable.IsJoinedTable())
                {

                    displayTable = displayTable.GetJoin().GetOriginTable();
                }

                SpatialQueryFilter queryFilter = new SpatialQueryFilter()
                {
                    WhereClause = sFilter,
                    FilterGeometry = pGeometry,
                    SpatialRelationship = nSpatilRelate
                };
                var rowCount = displayTable.GetCount(queryFilter);

                return rowCount;
            });
        }
        #endregion

        #region 查询图层记录--Selection相关
        /// <summary>
        /// 搜索Selection相关的记录
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <returns></returns>
        public static Task<RowCursor> SearchSelection(FeatureLayer pFeatureLayer)
        {
            return QueuedTask.Run(() =>
            {
                var pSelect = pFeatureLayer.GetSelection();
                if (pSelect == null || pSelect.GetCount() < 1) return null;

                return pSelect.Search();
            });
        }

        /// <summary>
        /// With no definition query, the whole origin table is searched. Otherwise the query's
        /// clause goes through Search(layer, where), which searches the origin table with it.
        /// </summary>
        public static Task<RowCursor> Search(FeatureLayer pFeatureLayer)
        {
            var oActDef = pFeatureLayer.ActiveDefinitionQuery;
            if(oActDef == null || string.IsNullOrEmpty(oActDef.WhereClause))
            {
                return QueuedTask.Run(() =>
                {
                    FeatureClass featureClass = pFeatureLayer.GetFeatureClass();
                    if (featureClass == null) return null;

                    Table displayTable = featureClass;

                    while (displayTable.IsJoinedTable())
                    {

                        displayTable = displayTable.GetJoin().GetOriginTable();
                    }

                    return displayTable.Search();
                });
            }
           else
            {
                return Search(pFeatureLayer, oActDef.WhereClause, "");
            }
        }

      

        /// <summary>
        /// Counts the rows that the layer's definition query lets through. Calling GetCount(layer,
        /// where) cannot loop back, because that method calls back here only for an empty clause
        /// and this one delegates only a non-empty one.
        /// </summary>
        public static Task<long> GetCount(FeatureLayer pFeatureLayer)
        {
            var oActDef = pFeatureLayer.ActiveDefinitionQuery;
            if (oActDef == null || string.IsNullOrEmpty(oActDef.WhereClause))
            {
                return QueuedTask.Run(() =>
                {
                    FeatureClass featureClass = pFeatureLayer.GetFeatureClass();
                    if (featureClass == null) return 0;

                    Table displayTable = featureClass;

                    while (displayTable.IsJoinedTable())
                    {

                        displayTable = displayTable.GetJoin().GetOriginTable();
                    }

                    return displayTable.GetCount();
                });
            }
            else
            {
                return GetCount(pFeatureLayer, oActDef.WhereClause);
            }
            
        }

        /// <summary>
        /// 根据规则统计记录行数
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <param name="sWhereClause"></param>
        /// <returns></returns>
        public static Task<long> GetCount(FeatureLayer pFeatureLayer, string sWhereClause)
        {
             // An empty clause counts through GetCount(layer), so the definition query applies.
             if(string.IsNullOrEmpty(sWhereClause)) return GetCount(pFeatureLayer);

            return QueuedTask.Run(() =>
            {
                FeatureClass featureClass = pFeatureLayer.GetFeatureClass();
                if (featureClass == null) return 0;

                Table displayTable = featureClass;

                while (displayTable.IsJoinedTable())
                {

                    displayTable = displayTable.GetJoin().GetOriginTable();
                }

                QueryFilter queryFilter = new QueryFilter()
                {
                    WhereClause = sWhereClause

                };
                var rowCount = displayTable.GetCount(queryFilter);

                return rowCount;

            });

        }

        /// <summary>
        /// 是否手触发的选择
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <returns></returns>
        public static Task<bool> HasSelection(FeatureLayer pFeatureLayer)
        {
            // True only when the layer has a selection with at least one row.
            return QueuedTask.Run(() =>
            {
                var pSelect = pFeatureLayer.GetSelection();
                if (pSelect == null) return false;

                return pSelect.GetCount() > 0;
            });
        }
        /// <summary>
        /// 是否手触发的选择
        /// </summary>
        /// <param name="pTable"></param>
        /// <returns></returns>
        public static Task<bool> HasSelection(StandaloneTable pTable)
        {
            return QueuedTask.Run(() =>
            {
                var pSelect = pTable.GetSelection();
                if (pSelect == null) return false;

                return pSelect.GetCount() > 0;
            });
        }


        public static Task<long> SelectionCount(FeatureLayer pFeatureLayer)
        {
            return QueuedTask.Run(() =>
            {
                var pSelect = pFeatureLayer.GetSelection();
                if (pSelect == null) return 0;

                return pSelect.GetCount();
            });
        }

        public static Task<ArcGIS.Core.Data.Selection> GetSelection(FeatureLayer pFeatureLayer)
        {
            return QueuedTask.Run(() =>
            {
                return
                pFeatureLayer.GetSelection();
            });
        }

        /// <summary>
        /// Returns the IDs of the selected features as text, in cursor order, keeping duplicates
        /// and dropping empty ones. The list is empty when nothing is selected or the field is
        /// missing. The field index comes from the definition without joins and is then used on
        /// rows of the selection cursor.
        /// </summary>
        public static Task<List<string>> GetSelectionIDList(FeatureLayer pFeatureLayer, string sIDField)
        {
            return QueuedTask.Run(async () =>
            {
                List<string> selectionIDList =  new List<string>();
                var pSelection = pFeatureLayer.GetSelection();
                if (pSelection == null || pSelection.GetCount() < 1) return selectionIDList;

                var nFldIndex = await FindFieldAsync(pFeatureLayer, sIDField);
                if (nFldIndex < 0) return selectionIDList;


                // Search(pSelection) returns a recycling cursor, so each ID is copied out as text
                // before the next MoveNext.
                var pCursor = await Search(pSelection);
                if (pCursor == null) return selectionIDList;
                while (pCursor.MoveNext())
                {
                    var pRow = pCursor.Current;
                    var sId = pRow[nFldIndex].DBObj2Str();
                    if (string.IsNullOrEmpty(sId))
                    {
                        continue;
                    }
                    selectionIDList.Add(sId);
                }
                return selectionIDList;


            });
        }

        public static Task<HashSet<string>> GetSelectionIDSet(FeatureLayer pFeatureLayer, string sIDField)
        {
            // Same as GetSelectionIDList, but each ID is kept only once.
            return QueuedTask.Run(async () =>
            {
                HashSet<string> selectionIDList = new HashSet<string>();
                var pSelection = pFeatureLayer.GetSelection();
                if (pSelection == null || pSelection.GetCount() < 1) return selectionIDList;


                var nFldIndex = await FindFieldAsync(pFeatureLayer, sIDField);
                if (nFldIndex < 0) return selectionIDList;

                var pCursor = await Search(pSelection);
                if (pCursor == null) return selectionIDList;
                while (pCursor.MoveNext())
                {
                    var pRow = pCursor.Current;
                    var sId = pRow[nFldIndex].DBObj2Str();
                    if (string.IsNullOrEmpty(sId))
                    {
                        continue;
                    }
                    if (selectionIDList.Contains(sId)) continue;
                    selectionIDList.Add(sId);
                }
                return selectionIDList;


            });
        }

        /// <summary>
        /// Unlike the ID list methods, this returns null and not an empty set when nothing is
        /// selected.
        /// </summary>
        public static Task<HashSet<long>> GetSelectionObjectIDs(FeatureLayer pFeatureLayer)
        {
            return QueuedTask.Run(async () =>
            {

                var pSelection = pFeatureLayer.GetSelection();
                if (pSelection == null || pSelection.GetCount() < 1) return null;




                var pCursor = await Search(pSelection);
                if (pCursor == null) return null;
                HashSet<long> selectionIDList = new HashSet<long>();
                while (pCursor.MoveNext())
                {
                    var pRow = pCursor.Current;

                    selectionIDList.Add(pRow.GetObjectID());

                }
                return selectionIDList;


            });
        }


        /// <summary>
        /// Returns the object IDs of every feature whose asset ID text is in pAssetIDList, found by
        /// scanning the whole layer instead of using a where clause. The cursor is opened and read
        /// outside QueuedTask, so the caller must already be on the main CIM thread.
        /// </summary>
        public static async Task<List<long>> GetObjectIDList(FeatureLayer pLayer, HashSet<string> pAssetIDList, string sAssetIDFld)
        {
            var pCursor = pLayer.Search();
            if (pCursor == null) return null;

            var nFldIndex = await FindFieldAsync(pLayer, sAssetIDFld);
            if (nFldIndex < 0) return null;

            List<long> pObjectIDList = new List<long>();
            while (pCursor.MoveNext())
            {
                var pRow = pCursor.Current;
                var sID = pRow[nFldIndex].DBObj2Str();
                if (string.IsNullOrEmpty(sID))
                {
                    continue;
                }
                if (!pAssetIDList.Contains(sID)) continue;
                pObjectIDList.Add(pRow.GetObjectID());
            }

            return pObjectIDList;
        }

        /// <summary>
        /// Returns the non-empty IDs of features that match sFilter; an empty filter means every
        /// feature the definition query allows.
        /// </summary>
        public static Task<List<string>> GetSearchIDList(FeatureLayer pFeatureLayer, string sFilter,string sIDField)
        {
            return QueuedTask.Run(async () =>
            {
                List<string> selectionIDList = new List<string>();
 
                var nFldIndex = await FindFieldAsync(pFeatureLayer, sIDField);
                if (nFldIndex < 0) return selectionIDList;

                var pCursor = await Search(pFeatureLayer, sFilter,"");
                if (pCursor == null) return selectionIDList;
                while (pCursor.MoveNext())
                {
                    var pRow = pCursor.Current;
                    var sId = pRow[nFldIndex].DBObj2Str();
                    if (string.IsNullOrEmpty(sId))
                    {
                        continue;
                    }
                    selectionIDList.Add(sId);
                }
                return selectionIDList;


            });
        }

        /// <summary>
        /// 获得图层Selection对象ObjectID集合
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <param name="bAllAssets"></param>
        /// <returns></returns>
        public static Task<HashSet<long>> GetObjectIDSet(FeatureLayer pFeatureLayer, bool bAllAssets)
        {
            // With bAllAssets true, every feature the definition query allows is read. With false,
            // only the current selection is read, and the set is empty when there is none.
            return QueuedTask.Run(async () =>
            {
                HashSet<long> selectionIDList = new HashSet<long>();

                RowCursor pCursor;

                if (bAllAssets)
                {
                    pCursor = await Search(pFeatureLayer);
                }
                else
                {
                    var pSelection = pFeatureLayer.GetSelection();
                    if (pSelection == null || pSelection.GetCount() < 1) return selectionIDList;

                    pCursor = await Search(pSelection);
                }
                  
                if (pCursor == null) return selectionIDList;
                while (pCursor.MoveNext())
                {
                    var pRow = pCursor.Current;
                    var nObjID = pRow.GetObjectID();
                    if (selectionIDList.Contains(nObjID))
                    {
                        continue;
                    }
                    selectionIDList.Add(nObjID);
                }
                return selectionIDList;


            });
        }

        /// <summary>
        /// 获得图层Selection对象ObjectID和AssetID集合
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <param name="sIDField"></param>
        /// <returns></returns>
        public static Task<List<(long ObjectID, string AssetID)>> GetAssetSelectionList(FeatureLayer pFeatureLayer, 
            string sIDField,bool bAllAssets=false)
        {
            // Returns pairs of object ID and asset ID text for the selection or, with bAllAssets,
            // for all features. Rows with an empty asset ID are left out, so the list can be
            // shorter than the selection count.
            return QueuedTask.Run(async () =>
            {

                List<(long ObjectID, string AssetID)> selectionIDList = new 
                    List<(long ObjectID, string AssetID)>();
                var nFldIndex = await FindFieldAsync(pFeatureLayer, sIDField);
                if (nFldIndex < 0) return selectionIDList;

                RowCursor pCursor;

                if (bAllAssets)
                {
                    pCursor = await Search(pFeatureLayer);
                }
                else
                {
                    var pSelection = pFeatureLayer.GetSelection();
                    if (pSelection == null || pSelection.GetCount() < 1) return selectionIDList;

                    pCursor = await Search(pSelection);
                }
                if (pCursor == null) return selectionIDList;
                while (pCursor.MoveNext())
                {
                    var pRow = pCursor.Current;
                    var sId = pRow[nFldIndex].DBObj2Str();
                    if (string.IsNullOrEmpty(sId))
                    {
                        continue;
                    }
                    selectionIDList.Add((pRow.GetObjectID(),sId));
                }
                return selectionIDList;


            });
        }


        /// <summary>
        /// 选择符合具体规则的对象
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <param name="pGeometry"></param>
        /// <param name="sWhereClause"></param>
        /// <param name="pCombineMethod"></param>
        /// <param name="nSpatilRelate"></param>
        /// <returns></returns>
        public static Task<ArcGIS.Core.Data.Selection> Select(FeatureLayer pFeatureLayer, Geometry pGeometry,
            string sWhereClause,
            SelectionCombinationMethod pCombineMethod = SelectionCombinationMethod.Add,
            SpatialRelationship nSpatilRelate = SpatialRelationship.Intersects)
        {
            // The default combination, Add, extends the current selection instead of replacing it;
            // pass New to replace it.
            return QueuedTask.Run(() =>
            {
                SpatialQueryFilter queryFilter = new SpatialQueryFilter()
                {
                    WhereClause = sWhereClause,
                    FilterGeometry = pGeometry,
                    SpatialRelationship = nSpatilRelate
                };

                var selection = pFeatureLayer.Select(queryFilter, pCombineMethod);

                return selection;
            });

        }

        public static Task<ArcGIS.Core.Data.Selection> Select(FeatureLayer pFeatureLayer, List<long> pObjectIDs,

            SelectionCombinationMethod pCombineMethod = SelectionCombinationMethod.Add)
        {
            return QueuedTask.Run(() =>
            {
                // Only the object IDs are set on the filter, so no geometry test is involved.
                SpatialQueryFilter queryFilter = new SpatialQueryFilter()
                {
                    ObjectIDs = pObjectIDs
                };

                var selection = pFeatureLayer.Select(queryFilter, pCombineMethod);

                return selection;

            });
        }
        public static async Task<Feature> SelectFeatureByID(FeatureLayer layer,
          string sIDField, string sID, bool bZoom=false, bool bFlash=true)
        {
           // Finds the first feature with the quoted ID, then zooms to it and flashes it as asked;
           // the layer's selection itself is not changed.
           var oCursor= await Search(layer, sIDField+"='"+sID?.Replace("'", "''")+"'", "");
            if(oCursor == null) return null;

            return await QueuedTask.Run(()=> {

                if (oCursor.MoveNext())
                {
                    Feature pFeature = (Feature)oCursor.Current;
                    if (pFeature == null) return null;

                    if (bZoom) AssetModule.ZoomToGeometry(pFeature.GetShape());
                    if (bFlash) MapView.Active.FlashFeature(layer, pFeature.GetObjectID());

                    return pFeature;
                } else return null;
            });
        }
        #endregion

        /// <summary>
        /// 图层排序
        /// </summary>
        /// <param name="pFeatureClass"></param>
        /// <param name="sField"></param>
        /// <returns></returns>
        public static Task<RowCursor> Sort(FeatureClass pFeatureClass, string sField)
        {
            // Sorts the origin table in descending, case-sensitive order of sField. The field name
            // is matched without regard to case, and First throws an InvalidOperationException
            // when no such field exists.
            return QueuedTask.Run(() =>
            {
                Table displayTable = pFeatureClass;

                while (displayTable.IsJoinedTable())
                {

                    displayTable = displayTable.GetJoin().GetOriginTable();
                }

                var featureClassDefinition = displayTable.GetDefinition();
                var pField = featureClassDefinition.GetFields().First(x => x.Name.Equals(sField, StringComparison.OrdinalIgnoreCase));

                ArcGIS.Core.Data.SortDescription pSortDescription = new ArcGIS.Core.Data.SortDescription(pField)
                {
                    CaseSensitivity = CaseSensitivity.Sensitive,
                    SortOrder = ArcGIS.Core.Data.SortOrder.Descending
                };

                var tableSortDescription =
                    new ArcGIS.Core.Data.TableSortDescription(new List<ArcGIS.Core.Data.SortDescription>() {pSortDescription});

                return displayTable.Sort(tableSortDescription);
            });
        }

        /// <summary>
        /// 表排序
        /// </summary>
        /// <param name="pTable"></param>
        /// <param name="sField"></param>
        /// <returns></returns>
        public static Task<RowCursor> Sort(Table pTable, string sField)
        {
            return QueuedTask.Run(() =>
            {
                // Table version; the definition is disposed once the sort has been started.
                using (TableDefinition pDef = pTable.GetDefinition())
                {
                    var pField = pDef.GetFields().First(x => x.Name.Equals(sField, StringComparison.OrdinalIgnoreCase));

                    ArcGIS.Core.Data.SortDescription pSortDescription = new ArcGIS.Core.Data.SortDescription(pField)
                    {
                        CaseSensitivity = CaseSensitivity.Sensitive,
                        SortOrder = ArcGIS.Core.Data.SortOrder.Descending
                    };

                    var tableSortDescription =
                        new ArcGIS.Core.Data.TableSortDescription(new List<ArcGIS.Core.Data.SortDescription>() { pSortDescription });

                    return pTable.Sort(tableSortDescription);
                }
            });
        }

        #region 操作图层数据源
        /// <summary>
        /// Splits the datastore connection string on '=' and returns the second piece, so
        /// DATABASE=x gives x. With several pairs, only the text between the first and second '='
        /// comes back. With no '=', the index throws and the catch returns an empty string.
        /// </summary>
        public static async Task<string> GetDatasource(ArcGIS.Desktop.Mapping.FeatureLayer featureLayer)
        {
            try
            {
                return await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                {
                    var name = featureLayer.Name;

                    // Get the FeatureClass to determine the path to the fgdb
                    var featureClass = featureLayer.GetTable();

                    if (featureClass == null || featureClass == null) return String.Empty;

                    //get datastore
                    var dataStore = featureClass.GetDatastore();

                    // From the datastore connection string (still need to strip out path)
                    var filegdbConnection = dataStore.GetConnectionString();

                    var fgdbPathArr = filegdbConnection.Split('=');

                    var fgdbPath = fgdbPathArr[1];

                    return fgdbPath;

                });

            }
            catch (Exception ex)
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// 获取栅格图层数据源
        /// </summary>
        /// <param name="pLayer"></param>
        /// <returns></returns>
        public static async Task<string> GetDatasource(RasterLayer pLayer)
        {
            try
            {
                return await QueuedTask.Run(() =>
                {
                    var path = string.Empty;

                    var dc = pLayer.GetDataConnection();

                    // Only standard data connections give a path: the text after '=' in the
                    // workspace connection, joined with the dataset name, so DATABASE=dir with
                    // dataset b.tif gives dir\b.tif on Windows. Any other connection type gives an
                    // empty string.
                    if (dc is CIMStandardDataConnection)
                    {
                        var dataConn = dc as CIMStandardDataConnection;
                        var workspaceConn = dataConn.WorkspaceConnectionString;

                        var folderPathArr = workspaceConn.Split('=');

                        var folderPath = folderPathArr[1];

                        var fileName = dataConn.Dataset;

                        path = Path.Combine(folderPath, fileName);

                    }
                    return path;

                });

            }
            catch (Exception ex)
            {
                return string.Empty;
            }

        }

        #region 洪水
        /// <summary>
        /// Gives a flood raster a stretch renderer using the Bathymetry #5 ramp from the project's
        /// ArcGIS Colors style. First and the [0] index throw when the style or the ramp cannot be
        /// found. The result true only means the call completed, since a layer without a stretch
        /// option is left unchanged.
        /// </summary>
        public static async Task<bool> SetFloodStretchColorizer(RasterLayer rasterLayer)
        {
            string colorBrewerSchemesName = "ArcGIS Colors";

            var style =
                Project.Current.GetItems<StyleProjectItem>().First(s => s.Name == colorBrewerSchemesName);

            var colorRampName = "Bathymetry #5";

            var colorRampList = await QueuedTask.Run(() => StyleHelper.SearchColorRamps(style, colorRampName));

            var colorRamp = colorRampList[0];

            await QueuedTask.Run(async () =>
            {

                // Only layers that can take a stretch colorizer are changed.
                if (rasterLayer.GetApplicableColorizers().Contains(ArcGIS.Desktop.Mapping.RasterColorizerType.StretchColorizer))
                {
                    var stretchColorizerDef_custom = new StretchColorizerDefinition(1, (RasterStretchType)9, 2, colorRamp.ColorRamp);

                    // The created colorizer is then adjusted: the ramp is inverted, gamma is set
                    // to 2, and cells equal to 0 are drawn as background with no color. The
                    // stretch type set here replaces the one passed to the definition.
                    var newStretchColorizer_custom =
                        await rasterLayer.CreateColorizerAsync(stretchColorizerDef_custom) as CIMRasterStretchColorizer;

                    newStretchColorizer_custom.Invert = true;
                    newStretchColorizer_custom.GammaValue = 2;
                    newStretchColorizer_custom.BackgroundColor = ArcGIS.Core.CIM.CIMColor.NoColor();
                    newStretchColorizer_custom.BackgroundValue = 0;
                    newStretchColorizer_custom.DisplayBackgroundValue = true;
                    newStretchColorizer_custom.ColorRamp = colorRamp.ColorRamp;
                    newStretchColorizer_custom.StretchType = RasterStretchType.StandardDeviations;

                    rasterLayer.SetColorizer(newStretchColorizer_custom);
                }
            });

            return true;
        }

        public static async Task<bool> SetFloodClassifyColorizer(RasterLayer rasterLayer)
        {
            await QueuedTask.Run(async () =>
            {
                // Classifies the Value field into five classes with upper bounds 0, 1, 3, 5 and
                // 9999. The class up to 0 has no color and the label Dry, and the others shade
                // from cyan to blue, so a cell of 2 falls in the class bounded by 3, labelled < 3.
                // The fourth color argument, 100, is the alpha.
                var newClassifyColorizer = new CIMRasterClassifyColorizer();
                newClassifyColorizer.Field = "Value";
                newClassifyColorizer.ClassBreaks = new CIMRasterClassBreak[5];
                newClassifyColorizer.ClassBreaks[0] = new CIMRasterClassBreak();
                newClassifyColorizer.ClassBreaks[0].Color = CIMColor.NoColor();
                newClassifyColorizer.ClassBreaks[0].UpperBound = 0;
                newClassifyColorizer.ClassBreaks[0].Label = "Dry";
                newClassifyColorizer.ClassBreaks[1] = new CIMRasterClassBreak();
                newClassifyColorizer.ClassBreaks[1].Color = CIMColor.CreateRGBColor(0, 255, 255, 100);
                newClassifyColorizer.ClassBreaks[1].UpperBound = 1;
                newClassifyColorizer.ClassBreaks[1].Label = "< 1";
                newClassifyColorizer.ClassBreaks[2] = new CIMRasterClassBreak();
                newClassifyColorizer.ClassBreaks[2].Color = CIMColor.CreateRGBColor(0, 191, 255, 100);
                newClassifyColorizer.ClassBreaks[2].UpperBound = 3;
                newClassifyColorizer.ClassBreaks[2].Label = "< 3";
                newClassifyColorizer.ClassBreaks[3] = new CIMRasterClassBreak();
                newClassifyColorizer.ClassBreaks[3].Color = CIMColor.CreateRGBColor(0, 128, 255, 100);
                newClassifyColorizer.ClassBreaks[3].UpperBound = 5;
                newClassifyColorizer.ClassBreaks[3].Label = "< 5";
                newClassifyColorizer.ClassBreaks[4] = new CIMRasterClassBreak();
                newClassifyColorizer.ClassBreaks[4].Color = CIMColor.CreateRGBColor(0, 0, 255, 100);
                newClassifyColorizer.ClassBreaks[4].UpperBound = 9999;
                newClassifyColorizer.ClassBreaks[4].Label = ">= 5";
                rasterLayer.SetColorizer(newClassifyColorizer);
            });

            return true;
        }


        public static async Task<bool> AddRasterLayerAsync(string sRaterPath)
        {
            if (MapView.Active == null) return false;

            if (MapView.Active.Map == null) return false;

            // The raster goes in at index 10, lowered to the last index when the map has fewer
            // layers, so with 4 top-level layers it lands at index 3.
            var nLayerIndex = 10;

            var nLayerCount = MapView.Active.Map.Layers.Count;

            if (nLayerIndex > nLayerCount - 1) { nLayerIndex = nLayerCount - 1; }
            return await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {

                var uri = new Uri(sRaterPath);

                // sRaterPath must be absolute for the Uri. The result is true only when a raster
                // layer was created.
                var layer = LayerFactory.Instance.CreateLayer(uri, MapView.Active.Map, nLayerIndex) as RasterLayer;

                return layer != null;
            });
        }



        #endregion

        /// <summary>
        /// 添加要素类型字符类型字段
        /// </summary>
        /// <param name="featureLayer"></param>
        /// <param name="sFiledName"></param>
        /// <param name="nFieldType"></param>
        /// <param name="nFieldLen"></param>
        /// <returns></returns>
        public static async Task<bool> AddValueField(ArcGIS.Desktop.Mapping.FeatureLayer featureLayer,
            string sFiledName, FieldType nFieldType,
            int nFieldLen = 60)
        {
            // Adds one field to the layer's feature class through SchemaBuilder. The current
            // description is copied, its field list is extended, and the rebuilt description is
            // passed to Modify and Build. String fields get nFieldLen characters (60 by default),
            // and other types ignore the length. An unknown datastore or any exception gives
            // false, and the messages from a failed build are not passed on.
            return await QueuedTask.Run(() =>
            {
                try
                {
                    using (var fclass = featureLayer.GetFeatureClass())
                    using (var datastore = fclass.GetDatastore())
                    {
                        if (datastore is UnknownDatastore) return false;

                        var workspace = datastore as Geodatabase;


                        FeatureClassDefinition def_origin = fclass.GetDefinition();

                        FeatureClassDescription def_src = new FeatureClassDescription(def_origin);


                        FieldDescription pFieldDes = null;

                        if (nFieldType == FieldType.String)

                            pFieldDes =
                            FieldDescription.CreateStringField(sFiledName, nFieldLen);
                        else
                            pFieldDes =
                            new FieldDescription(sFiledName, nFieldType);

                        var fields = new List<FieldDescription>() { pFieldDes };


                        //这个很重要如果直接使用FieldDescriptions.Add，或抛错admin connection administrator 
                        List<FieldDescription> pFields =
                            new List<FieldDescription>(def_src.FieldDescriptions);
                        pFields.AddRange(fields);


                        // The new description keeps the original name and shape description, so
                        // Modify targets the existing class.
                        FeatureClassDescription def_Update = new FeatureClassDescription(def_src.Name, pFields, def_src.ShapeDescription);


                        SchemaBuilder schemaBulider = new SchemaBuilder(workspace);
                        schemaBulider.Modify(def_Update);



                        // Build applies the change; false means the schema was not changed, and
                        // the reasons are in ErrorMessages.
                        bool bResult = schemaBulider.Build();

                        if (!bResult)
                        {
                            IReadOnlyList<string> errors = schemaBulider.ErrorMessages;
                        }


                        return bResult;

                    }
                }
                catch
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Shortcut that adds either a double field named NumValueField or a 60-character string
        /// field named ValueField.
        /// </summary>
        public static Task<bool> AddValueField(ArcGIS.Desktop.Mapping.FeatureLayer featureLayer, bool bIsNumeric = true)
        {
            return AddValueField(featureLayer, bIsNumeric ? "NumValueField" : "ValueField", bIsNumeric ?
                FieldType.Double : FieldType.String, 60);
        }

        /// <summary>
        /// The same schema change for a feature class named in a geodatabase; here an exception
        /// shows a message box before false is returned.
        /// </summary>
        public static async Task<bool> AddValueField(

            Geodatabase pGeodatabase,
             string sFeatureclassName,
            bool bIsNumeric = true)
        {
            try
            {

                return await QueuedTask.Run(() =>
                {
                    FeatureClassDefinition def_origin = pGeodatabase.GetDefinition<FeatureClassDefinition>(sFeatureclassName);


                    FeatureClassDescription def_src = new FeatureClassDescription(def_origin);

                    FieldDescription pFieldDes = null;

                    if (bIsNumeric)
                        pFieldDes
                            = new FieldDescription("NumValueField", FieldType.Double);
                    else pFieldDes
                    = FieldDescription.CreateStringField("ValueField", 60);

                    var fields = new List<FieldDescription>() { pFieldDes };


                    //这个很重要如果直接使用FieldDescriptions.Add，或抛错admin connection administrator 
                    List<FieldDescription> pFields =
                        new List<FieldDescription>(def_src.FieldDescriptions);
                    pFields.AddRange(fields);


                    FeatureClassDescription def_Update = new FeatureClassDescription(def_src.Name, pFields, def_src.ShapeDescription);


                    SchemaBuilder schemaBulider = new SchemaBuilder(pGeodatabase);
                    schemaBulider.Modify(def_Update);



                    bool bResult = schemaBulider.Build();

                    if (!bResult)
                    {
                        IReadOnlyList<string> errors = schemaBulider.ErrorMessages;
                        return false;
                    }
                    else return true;

                });

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());

                return false;
            }

        }
        #endregion

        /// <summary>
        /// Returns the ID text of the feature nearest to pSelGeo among those within
        /// rSearchDistance, measured with GeometryWrapper.GetDistance. The comparison is strict and
        /// starts at the search distance, so a feature exactly at that distance is never chosen,
        /// and with no closer feature the result is empty. With distance 10 and hits at 7 and then
        /// 4, 7 replaces 10 and 4 replaces 7.
        /// </summary>
        public static async Task<string> GetClosestIDAsync(Geometry pSelGeo,
            FeatureLayer pLayer,
            int nIDFldIndex,
            double rSearchDistance)
        {
            double rDist = rSearchDistance;
            RowCursor pCursor = await Search(pLayer, pSelGeo, rSearchDistance);

            var sID = "";
            while (pCursor.MoveNext())
            {
                Row pRow = pCursor.Current;

                Geometry pGeo = ((Feature)pRow).GetShape();

                double rD = rSearchDistance;
                rD = GeometryWrapper.GetDistance(pSelGeo, pGeo);

                if (rD < rDist)
                {
                    sID = ((Row)pRow)[nIDFldIndex].DBObj2Str();
                    rDist = rD;
                }
            }

            return sID;
        }

        public static async Task<string> GetClosestIDAsync(Geometry pSelGeo,
            ArcGIS.Core.Data.Selection pSelection,
            int nIDFldIndex,
            double rSearchDistance)
        {
            double rDist = rSearchDistance;

            // Selection version: the search always buffers, and distances come straight from
            // GeometryEngine.
            RowCursor pCursor = await Search(pSelection, pSelGeo, rSearchDistance);

            var sID = "";
            while (pCursor.MoveNext())
            {
                Row pRow = pCursor.Current;

                Geometry pGeo = ((Feature)pRow).GetShape();

                double rD = rSearchDistance;

                // Spatial references are compared by name only; when the names differ, the hit is
                // projected into pSelGeo's reference before measuring.
                if (pSelGeo.SpatialReference.Name == pGeo.SpatialReference.Name)
                {
                    rD = GeometryEngine.Instance.Distance(pSelGeo, pGeo);
                }
                else
                {
                    pGeo = GeometryEngine.Instance.Project(pGeo, pSelGeo.SpatialReference);
                    rD = GeometryEngine.Instance.Distance(pSelGeo, pGeo);
                }

                if (rD < rDist)
                {
                    sID = ((Row)pRow)[nIDFldIndex].DBObj2Str();
                    rDist = rD;
                }
            }

            return sID;
        }

        /// <summary>
        /// Returns the object ID of the nearest feature within rDistance, or -1 when there is none.
        /// Ties go to the later row, because the test is &lt;=. Polygons are measured to their
        /// centroid.
        /// </summary>
        public static async Task<long> GetClosestObjectID(
            Geometry pSelGeo,
            FeatureLayer pLayer,
            double rDistance,
            string sWhereClause = "")
        {
            double rDist = rDistance;

            RowCursor pCursor = await Search(pLayer, pSelGeo, rDistance, sWhereClause);
            long nObjID = -1;
            await QueuedTask.Run(() =>
            {
                while (pCursor.MoveNext())
                {
                    Row pRow = pCursor.Current;

                    Geometry pGeo = ((Feature)pRow).GetShape();

                    double rD = rDistance;
                    if (pGeo is Polygon)
                    {
                        rD = GeometryWrapper.GetDistance(pSelGeo,
                            (Geometry)GeometryEngine.Instance.Centroid(pGeo));
                        if (rD > rDistance && rDist == rDistance)
                        {
                            rDist = rD;
                        }
                    }
                    else
                    {
                        rD = GeometryWrapper.GetDistance(pSelGeo, pGeo);
                    }

                    if (rD <= rDist)
                    {
                        nObjID = pRow.GetObjectID();
                        rDist = rD;
                    }
                }

            });

            return nObjID;
        }

        /// <summary>
        /// 获取一行的信息
        /// </summary>
        /// <param name="pRow"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetRowData(Row pRow)
        {
            // Collects a row's non-null values by field name. It leaves out the shape, object ID,
            // shape length and area, ACTIVE, FROMNODEID and TONODEID fields, compared in upper
            // case so that letter case does not matter.
            Dictionary<string, object> rowData = new Dictionary<string, object>();
            IReadOnlyList<Field> fields1 = pRow.GetFields();
            for (int index = 0; index < fields1.Count; ++index)
            {
                string upper = fields1[index].Name.ToUpper();
                if (!(upper == "SHAPE"))
                {
                    #region ignore
                    if (upper == "OBJECTID") continue;
                    if (upper == "SHAPE_LENGTH" || upper == "SHAPE_AREA")
                        continue;
                    if (upper == "ACTIVE") continue;
                    #endregion

                    if (upper == "FROMNODEID") continue;
                    if (upper == "TONODEID") continue;
                    if (pRow[index] == null) continue;
                    rowData[fields1[index].Name] = pRow[index];
                }
            }
            return rowData;
        }


        /// <summary>
        /// 获取图表图层内容（如：节点、管道图层）
        /// </summary>
        /// <param name="pLayer"></param>
        /// <param name="sIDField"></param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, object>> GetLayerData(
            FeatureLayer pLayer, string sIDField)
        {
            // Reads every feature of the layer into a dictionary keyed by the ID field's text,
            // each entry holding the row's other non-null values. The queued task is waited on
            // synchronously, so the caller blocks until the whole layer is read. An exception
            // leaves the result with whatever rows were read before it.
            var layerData = new Dictionary<string, Dictionary<string, object>>();

            try
            {
                QueuedTask.Run(() =>
                {
                    var pCursor = pLayer.Search();
                    if (pCursor == null) return;

                    IReadOnlyList<ArcGIS.Core.Data.Field> oFieldList = null;

                    while (pCursor.MoveNext())
                    {
                        string sID = "";
                        Dictionary<string, object> rowData = new Dictionary<string, object>();

                        Row pRow = pCursor.Current;
                        // The field list is taken from the first row and reused for the rest,
                        // since all rows of one cursor share a schema.
                        if (oFieldList == null)
                            oFieldList = pRow.GetFields();

                        for (int i = 0; i < oFieldList.Count; i++)
                        {
                            string upper = oFieldList[i].Name.ToUpper();
                            if (upper == "OBJECTID") continue;
                            #region ignore
                            if (upper == "SHAPE_LENGTH" || upper == "SHAPE_AREA")
                                continue;
                            if (upper == "ACTIVE") continue;

                            // Besides the system fields, these model attributes are also left out
                            // of the row data.
                            if (upper == "ELEVATION" || upper == "BASEDEMAND" ||
                                upper == "FIRESAFTYRATING" || upper == "SIZE" ||
                                upper == "ROUGHNESS") continue;
                            #endregion

                            // The ID check comes after the skips, so an ID field that has one of
                            // the skipped names is never read, and every row is then dropped. A
                            // row with an empty ID stops its field loop at once.
                            if (upper == sIDField.ToUpper())
                            {
                                sID = pRow[i].DBObj2Str();
                                if (string.IsNullOrEmpty(sID))
                                {
                                    break;
                                }
                                continue;
                            }
                                
                            if (pRow[i] == null) continue;

                            rowData[oFieldList[i].Name] = pRow[i];
                        }

                        // Rows with no ID, or with nothing but the ID, are not stored; a repeated
                        // ID keeps the last row read.
                        if (string.IsNullOrWhiteSpace(sID))
                        {
                            continue;
                        }

                        if (rowData.Count < 1)
                        {
                            continue;
                        }

                        layerData[sID] = rowData;

                    }

                }).Wait();

            }
            catch (Exception oEx)
            {
            }

            return layerData;
        }
    }
}
