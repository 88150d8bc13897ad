/*
 * Loads sensor readings from configured telemetry data sources into lists of TMDataPoint, and
 * derives lookups and time series from them. The sources are CSV files, ArcGIS tables or feature
 * layers. Every read goes through the URL-based ReadTelemetryData overload. It sends CSV sources
 * to a synchronous CsvHelper reader and table or layer sources to an async ArcGIS reader, which it
 * waits for while pumping WinForms messages. GetTMDataList wraps that read with file checks and
 * optional date rebasing, and GetLiveTSData and GetTMDataDictionary build on it. The
 * parameter-based ReadTelemetryData overload caches whole per-type lists in
 * ModelService.m_pTelemetryDataList, so each type is read once and then filtered by asset.
 */
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using CyneTra.Application;
using CyneTra.Core.Calibration;
using CyneTra.Core.Utl;

using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CsvHelper;

namespace CyneTra.AssetModule.Telemetry
{
    public class TMUtl
    {
        /// <summary>
        /// Maps every non-empty asset ID found in any telemetry source to the type code that
        /// ModelService.GetTelemetryIDType gives for that source's parameter. It returns null when
        /// there is no asset registry info or no source list. Sources with an empty URL or a
        /// missing CSV file are skipped without a message, and sources that fail to read are
        /// reported as errors and skipped.
        /// </summary>
        public static Dictionary<string, int> GetTelemetryAssetIDs()
        {
            var pAssetInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetInfo == null) return null;

            var pDataSourceList = AssetService.GetInstance().GetTelemetryDatasources();
            if (pDataSourceList == null) return null;

            var pDict = new Dictionary<string, int>();

            foreach (var pTMInfo in pDataSourceList)
            {
                var sTMFile = pTMInfo.URL;
                if (string.IsNullOrEmpty(sTMFile)) continue;

                if (pTMInfo.DataType == TelemetryDatasourceType.CSVFile)
                {
                    // Only CSV sources are checked on disk, because for table and layer sources
                    // the URL is passed to LayerWrapper rather than opened as a file.
                    if (!System.IO.File.Exists(sTMFile)) continue; 
                }

                var sMessage = "";
                var pDataList = new List<TMDataPoint>();
                
                if (!ReadTelemetryData(sTMFile, pTMInfo, pTMInfo.GetTelemetryDictionary(), pTMInfo.Parameter, ref pDataList, ref sMessage))
                {
                    ServiceModule.ShowMsg(sMessage,  CyneTra.Core.Common.MessageCategory.Error);
                    continue;
                }

                // One type code per source is enough, since every point read from the source
                // belongs to that source's parameter.
                var nAssetType = CyneTra.Application.ModelService.GetInstance().GetTelemetryIDType(pAssetInfo.IsWater(), pTMInfo.Parameter);
                foreach (var pData in pDataList)
                {
                    var sID = pData.AssetID;
                    if (string.IsNullOrEmpty(sID)) continue;

                    // Assignment by indexer lets an ID that appears in several sources or rows
                    // overwrite the earlier entry instead of throwing, so the last source read
                    // decides its type.
                    pDict[sID] = nAssetType;
                }
            }

            return pDict;
        }

        /// <param name="pOptItems">[parameter, assetid]</param>
        public static List<TMDataPoint> GetLiveTSData(List<LiveDataItem> pOptItems, ref double rMaxTime, bool bSeperateDateTime=true)
        {
            // Gathers the points of each requested (parameter, asset) pair into one list, with
            // asset IDs prefixed by the parameter's first letter. rMaxTime is reset first and ends
            // as the largest hour value seen. It returns null for null or empty input or a missing
            // source list, and items with an empty parameter or asset ID are skipped.
            rMaxTime = 0;
            if (pOptItems == null || pOptItems.Count < 1) return null;

            var pDataSourceList = AssetService.GetInstance().GetTelemetryDatasources();
            if (pDataSourceList == null) return null;

            var pLiveList = new List<TMDataPoint>();
            foreach (var pLiveInfo in pOptItems)
            {
                var sParameter=pLiveInfo.Parameter;
                var sAssetID = pLiveInfo.AssetID;
                if (string.IsNullOrEmpty(sParameter) || string.IsNullOrEmpty(sAssetID)) continue;
                
                // The first source whose Parameter matches exactly is used; if no source matches,
                // the whole call returns null and any points already gathered for earlier items
                // are dropped.
                var pTMInfo = pDataSourceList.FirstOrDefault(p => p.Parameter == sParameter);
                if (pTMInfo == null) return null;

                // Each item reads its source again through GetTMDataList, with no caching here,
                // and by default the dates are rebased through SeperateDateTime.
                var pDataList = GetTMDataList(pTMInfo, bSeperateDateTime);
                if (pDataList == null) continue;

                // For example, parameter "Flow" and asset "12" give ID "F12"; parameters that
                // start with the same letter, such as "Flow" and "Flooding", give the same prefix.
                var sPrefix = sParameter.Substring(0, 1).ToUpper();

                foreach (var pDataPoint in pDataList)
                {
                    if (pDataPoint.AssetID != sAssetID) continue;
                    var sTime = pDataPoint.Time;

                    // The hour value comes from ModelUtl.GetHours applied to the point's time
                    // string, and only the largest one is kept in rMaxTime.
                    var dTime = ModelUtl.GetHours(sTime);
                    if (dTime > rMaxTime) rMaxTime = dTime;

                    // Status points also set Status to "0" when the value is 2 and to "1" for any
                    // other value; the value itself is copied unchanged.
                    if(sParameter== "Status")
                       pLiveList.Add(new TMDataPoint() {AssetID = sPrefix+ pDataPoint.AssetID, Time = sTime, Value= pDataPoint.Value, Status= pDataPoint.Value==2? "0" : "1" });
                    else
                       pLiveList.Add(new TMDataPoint() { AssetID = sPrefix + pDataPoint.AssetID, Time = sTime, Value = pDataPoint.Value });
                }
            }

            return pLiveList;
        }

        /// <summary>
        /// Converts each point with GetSeperatedDateTimePoint, then rebases EpochDate so that the
        /// smallest becomes 0, and shifts Time through ModelUtl.AddDate by the remaining offset.
        /// For example, EpochDate values 5, 6 and 8 become 0, 1 and 3, and only the last two get
        /// AddDate calls. A null or empty list is returned as given, which also keeps Min from
        /// running on an empty sequence.
        /// </summary>
        public static List<TMDataPoint> SeperateDateTime(List<TMDataPoint> pTMList)
        {
            if (pTMList == null || pTMList.Count < 1) return pTMList;

            var pList = new List<TMDataPoint>();
            foreach (var pPoint in pTMList)
            {
                pList.Add(pPoint.GetSeperatedDateTimePoint());
            }

            int nMinYear = pList.Min(p => p.EpochDate);
            foreach (var pPoint in pList)
            {
                pPoint.EpochDate -= nMinYear;
                if (pPoint.EpochDate > 0)
                {
                    pPoint.Time = ModelUtl.AddDate(pPoint.Time, pPoint.EpochDate);
                }
            }

            return pList;
        }

        /// <summary>
        /// Turns a parameter name into its telemetry enum value as an int, for the water model or
        /// the SWMM model. An unknown water name falls back to Quality, while an unknown SWMM name
        /// leaves the result at -1.
        /// </summary>
        private static int GetTelemetryDataType(bool bIsWater, string sParameter)
        {
            var nType = -1;
            if (bIsWater)
            {
                switch (sParameter)
                {
                    case "Demand":
                        nType = (int)WaterTelemetryType.Demand; 
                        break;
                    case "Head":
                        nType = (int)WaterTelemetryType.Head;
                        break;
                    case "Pressure":
                        nType = (int)WaterTelemetryType.Pressure;
                        break;
                    case "Level":
                        nType = (int)WaterTelemetryType.Level;
                        break;
                    case "Quality":
                        nType = (int)WaterTelemetryType.Quality;
                        break;
                    case "Flow":
                        nType = (int)WaterTelemetryType.Flow;
                        break;
                    case "Velocity":
                        nType = (int)WaterTelemetryType.Velocity;
                        break;
                    case "Status":
                        nType = (int)WaterTelemetryType.Status;
                        break;
                    case "Speed":
                    case "Pump Speed":
                        nType = (int)WaterTelemetryType.Speed;
                        break;
                    case "Setting":
                    case "Valve Settings":
                        nType = (int)WaterTelemetryType.Setting;
                        break;
                    // Any unlisted water parameter, for example a named constituent, shares the
                    // Quality slot.
                    default:
                        nType = (int)WaterTelemetryType.Quality;
                        break;
                }
            }
            else
            {
                switch (sParameter)
                {
                    case "Runoff":
                        nType = (int)SWMMTelemetryType.Runoff;
                        break;
                    case "Depth":
                        nType = (int)SWMMTelemetryType.Depth;
                        break;
                    case "Flow":
                        nType = (int)SWMMTelemetryType.Flow;
                        break;
                    case "LateralInflow":
                        nType = (int)SWMMTelemetryType.LateralInflow;
                        break;
                    case "TotalInflow":
                        nType = (int)SWMMTelemetryType.TotalInflow;
                        break;
                    case "Flooding":
                        nType = (int)SWMMTelemetryType.Flooding;
                        break;
                    case "GroundWaterFlow":
                        nType = (int)SWMMTelemetryType.GroundWaterFlow;
                        break;
                    case "GroundWaterElv":
                        nType = (int)SWMMTelemetryType.GroundWaterElv;
                        break;
                    case "SnowDepth":
                        nType = (int)SWMMTelemetryType.SnowDepth;
                        break;
                    case "LinkWaterDepth":
                        nType = (int)SWMMTelemetryType.LinkWaterDepth;
                        break;
                    case "Velocity":
                        nType = (int)SWMMTelemetryType.Velocity;
                        break;
                }
            }

            return nType;
        }

        /// <summary>
        /// Returns one asset's points for a parameter, reading the matching source only when the
        /// per-type cache slot in ModelService.m_pTelemetryDataList is empty. On a cache miss, the
        /// whole source for all assets is read, sSensorName is filled from the source's dictionary,
        /// and the full list is stored. The cached list is then filtered by asset ID. It returns
        /// false with "Invalid parameter" only for an unknown SWMM name, and returns false with no
        /// message when the source or its URL is missing.
        /// </summary>
        public static bool ReadTelemetryData(bool bIsWater, string sParameter, string sAssetID, ref string sSensorName, ref List<TMDataPoint> pList, ref string sErrMessage)
        {
            sErrMessage = "";

            var nType = GetTelemetryDataType(bIsWater, sParameter);
            if (nType<0)
            {
                sErrMessage = "Invalid parameter";
                return false;
            }

            var sTypeKey = sParameter;
            // Every water-quality parameter is looked up under the single source key "Quality";
            // for example, "Chlorine" maps to the Quality type and the "Quality" source.
            if (bIsWater && nType == (int)WaterTelemetryType.Quality) {

                sTypeKey = "Quality";
            }

            // The cache is keyed only by type, so later calls for other assets of the same type
            // reuse this list without touching the source.
            if(ModelService.GetInstance().m_pTelemetryDataList[nType]==null)
            {
                var pDataSource = AssetService.GetInstance().GetTelemetryDatasource(sTypeKey);
                if (pDataSource == null || string.IsNullOrEmpty(pDataSource.URL)) return false;

                if (pDataSource.DataType == TelemetryDatasourceType.CSVFile)
                {
                    if (!System.IO.File.Exists(pDataSource.URL))
                    {
                        sErrMessage = "Could not find SCADA datasource '"+ pDataSource.URL+ "'.";
                        return false;
                    }
                }

                var pDataList = new List<TMDataPoint>();
                var pDict = pDataSource.GetTelemetryDictionary();

                if (!ReadTelemetryData(pDataSource.URL, pDataSource, pDict, sTypeKey, ref pDataList, ref sErrMessage))
                {
                    return false;
                }

                // The sensor name is set only on a cache miss; on a hit, sSensorName keeps
                // whatever the caller passed in.
                if (pDict != null && pDict.ContainsKey(sAssetID))
                {
                    if (!string.IsNullOrEmpty(pDict[sAssetID].Name))
                        sSensorName = pDict[sAssetID].Name;
                }

                // An empty read is not cached, so the next call for this type tries the source
                // again.
                if (pDataList == null || pDataList.Count<1) return false;

                ModelService.GetInstance().m_pTelemetryDataList[nType] = pDataList;
            }
            // Succeeds even when the asset has no points, in which case pList is an empty list.
            pList = ModelService.GetInstance().m_pTelemetryDataList[nType].Where(p => p.AssetID==sAssetID).ToList();
            return true;
        }

        /// <summary>
        /// Sends the read to the CSV or database reader according to DataType, and returns false
        /// without a message for any other type. The CSV path appends to the caller's pList; the
        /// database path replaces pList with a new list and leaves sErrMessage untouched.
        /// </summary>
        public static bool ReadTelemetryData(string sURL, TelemetryDataSourceInfo pDataSourceInfo, Dictionary<string, TelemetryInfo> pTMDict, string sParameter, ref List<TMDataPoint> pList, ref string sErrMessage)
        {
            if(pDataSourceInfo.DataType==TelemetryDatasourceType.CSVFile)
            {
                return ReadCSVTelemetryData(sURL, pTMDict, sParameter, ref pList, ref sErrMessage);
            }
            else if (pDataSourceInfo.DataType == TelemetryDatasourceType.WaterLayer || pDataSourceInfo.DataType == TelemetryDatasourceType.WaterTable)
            {
                var pTask = ReadDBTelemetryData(sURL, pDataSourceInfo, pTMDict, sParameter);
                // Waiting in 100 ms slices while calling DoEvents keeps the WinForms message loop
                // running while the async reader awaits ArcGIS calls and its QueuedTask work.
                while (!pTask.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // A null result means the database reader hit a missing field, layer, map view or
                // cursor, or caught an exception.
                var pTMList = pTask.Result;

                if (pTMList != null)
                {
                    pList = pTMList;
                    return true;
                }
                else return false;
            }

            return false;
        }

        /// <summary>
        /// Reads rows of asset ID, time, value and an optional sensor name from columns 0 to 3. If
        /// the first record's third column is not numeric, it is treated as a header and skipped.
        /// The field count of the first record decides, for every row, whether column 3 supplies
        /// the sensor; otherwise the sensor name comes from pTMDict by asset ID. Points are
        /// appended to pList as they are read.
        /// </summary>
        private static bool ReadCSVTelemetryData(string sTMFile, Dictionary<string, TelemetryInfo> pTMDict, string sParameter, ref List<TMDataPoint> pList, ref string sErrMessage)
        {
            sErrMessage = "";
            try
            {
                // FileShare.ReadWrite allows the file to be opened while another process still has
                // it open for writing.
                using (var pStream = new System.IO.FileStream(sTMFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    using (var pReader = new System.IO.StreamReader(pStream))
                    {
                        // InvariantCulture keeps parsing independent of the machine's regional
                        // settings.
                        using (var pCSVReader = new CsvReader(pReader, System.Globalization.CultureInfo.InvariantCulture, false))
                        {
                            if (!pCSVReader.Read())
                            {
                                sErrMessage = "Failed to read sensor data.";
                                return false;
                            }

                            // The first record's field count is reused for all later rows, so rows
                            // with a different column count are still read by fixed index.
                            int nFldCnt = pCSVReader.Parser.Count;
                            if (nFldCnt == 0)
                            {
                                sErrMessage = "Invalid format.";
                                return false;
                            }

                            if (StringHandling.IsNumeric(pCSVReader[2]))
                            {
                                var pPoint = new TMDataPoint();
                                pPoint.AssetID = pCSVReader[0];
                                pPoint.Time = pCSVReader[1];
                                pPoint.Value = StringHandling.Str2Dbl(pCSVReader[2]);
                                if (nFldCnt > 3)
                                    pPoint.Sensor = pCSVReader[3];
                                else
                                {
                                    if (!string.IsNullOrEmpty(pPoint.AssetID))
                                    {
                                        if (pTMDict != null && pTMDict.ContainsKey(pPoint.AssetID))
                                        {
                                            pPoint.Sensor = pTMDict[pPoint.AssetID].Name;
                                        }
                                    }
                                }

                                pList.Add(pPoint);
                            }
                            while (pCSVReader.Read())
                            {
                                var pPoint = new TMDataPoint();
                                pPoint.AssetID = pCSVReader[0];
                                pPoint.Time = pCSVReader[1];
                                // Status text goes through StringHandling.Str2Status to become a
                                // numeric value; every other parameter is parsed with Str2Dbl.
                                if (sParameter == "Status")
                                    pPoint.Value = StringHandling.Str2Status(pCSVReader[2]);
                                else
                                    pPoint.Value = StringHandling.Str2Dbl(pCSVReader[2]);

                                if (nFldCnt > 3)
                                    pPoint.Sensor = pCSVReader[3];
                                else
                                {
                                    if (!string.IsNullOrEmpty(pPoint.AssetID))
                                    {
                                        if (pTMDict != null && pTMDict.ContainsKey(pPoint.AssetID))
                                        {
                                            pPoint.Sensor = pTMDict[pPoint.AssetID].Name;
                                        }
                                    }
                                }

                                pList.Add(pPoint);
                            }
                            pCSVReader.Dispose();
                            pReader.Close();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception while opening or reading is turned into its message and a false
                // result, and points appended before the exception stay in pList.
                sErrMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads points from an ArcGIS standalone table (WaterTable) or a feature layer named by
        /// sURL, using the asset ID, date-time and value field names from the source info and its
        /// Query. It returns null when the URL, the active map view, a field name, the table or
        /// layer, a field index or the cursor is missing, and also on any exception. The sensor
        /// name is not set on these points.
        /// </summary>
        private static async Task<List<TMDataPoint>> ReadDBTelemetryData(string sURL, TelemetryDataSourceInfo pDataSourceInfo, Dictionary<string, TelemetryInfo> pTMDict, string sParameter)
        {
            try
            {
                if (string.IsNullOrEmpty(sURL)) return null;

                // A map view must be active even though it is used only for this check, so the
                // read fails outside an open map.
                var pMapView = ArcGIS.Desktop.Mapping.MapView.Active;
                if (pMapView == null) return null;

                if (string.IsNullOrEmpty(pDataSourceInfo.AssetIDField))
                {
                    return null;
                }
                if (string.IsNullOrEmpty(pDataSourceInfo.DateTimeField))
                {
                    return null;
                }
                if (string.IsNullOrEmpty(pDataSourceInfo.ValueField))
                {
                    return null;
                }

                int nIDFld = -1;
                int nDatetimeFld = -1;
                int nValueFld = -1;
                ArcGIS.Core.Data.RowCursor pRowCursor=null;
                if (pDataSourceInfo.DataType == TelemetryDatasourceType.WaterTable)
                {
                    var pTable = LayerWrapper.GetTable(sURL);
                    if (pTable == null)
                    {
                        return null;
                    }
                    nIDFld = await LayerWrapper.FindFieldAsync(pTable, pDataSourceInfo.AssetIDField);
                    if (nIDFld < 0) return null;
                    nDatetimeFld = await LayerWrapper.FindFieldAsync(pTable, pDataSourceInfo.DateTimeField);
                    if (nDatetimeFld < 0) return null;
                    nValueFld = await LayerWrapper.FindFieldAsync(pTable, pDataSourceInfo.ValueField);
                    if (nValueFld < 0) return null;

                    var pResult = await LayerWrapper.Search(pTable, pDataSourceInfo.Query);
                    pRowCursor = pResult;
                }
                else
                {
                    var pLayer = LayerWrapper.GetFeatureLayer(sURL);
                    if (pLayer == null)
                    {
                        return null;
                    }
                    nIDFld = await LayerWrapper.FindFieldAsync(pLayer, pDataSourceInfo.AssetIDField);

                    if (nIDFld < 0) return null;
                    nDatetimeFld = await LayerWrapper.FindFieldAsync(pLayer, pDataSourceInfo.DateTimeField);
                    if (nDatetimeFld < 0) return null;
                    nValueFld = await LayerWrapper.FindFieldAsync(pLayer, pDataSourceInfo.ValueField);
                    if (nValueFld < 0) return null;

                    var pResult = await LayerWrapper.Search(pLayer, pDataSourceInfo.Query);
                    pRowCursor = pResult;
                }

                if (pRowCursor == null) return null;

                var pList = new List<TMDataPoint>();
                // Cursor rows are read inside QueuedTask.Run, the ArcGIS Pro worker thread that
                // Core data access needs, and the using block disposes the cursor when the loop
                // ends.
                await QueuedTask.Run(() =>
                {
                    using (pRowCursor)
                    {
                        while (pRowCursor.MoveNext())
                        {
                            // get the row record from the cursor
                            using (var pRow = pRowCursor.Current)
                            {
                                string sID = StringHandling.DBObj2Str(pRow[nIDFld]);
                                // Rows with a null or empty asset ID are dropped.
                                if (string.IsNullOrEmpty(sID)) continue;

                                var pPoint = new TMDataPoint();
                                pPoint.AssetID = sID;
                                // The time is kept as text so that later code handles database and
                                // CSV times the same way.
                                pPoint.Time = StringHandling.DBObj2Str(pRow[nDatetimeFld]);

                                if (sParameter == "Status")
                                {
                                    string sValue = StringHandling.DBObj2Str(pRow[nValueFld]);
                                    pPoint.Value = StringHandling.Str2Status(sValue);
                                }
                                else
                                {
                                    pPoint.Value = StringHandling.DBObj2Dbl(pRow[nValueFld]);
                                }

                                pList.Add(pPoint);
                            }
                        }
                    }
                });
                return pList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Turns compact telemetry names into spaced output names; for example, "LateralInflow"
        /// becomes "Lateral Inflow" and "LinkWaterDepth" becomes "Depth". Any other name is
        /// returned unchanged.
        /// </summary>
        public static string GetOutputParameter(string sTMParameter)
        {
            var sParameter = sTMParameter;
            if (sParameter == "LinkWaterDepth") sParameter = "Depth";
            else if (sParameter == "LateralInflow") sParameter = "Lateral Inflow";
            else if (sParameter == "TotalInflow") sParameter = "Total Inflow";
            else if (sParameter == "GroundWaterFlow") sParameter = "GW Flow";
            else if (sParameter == "GroundWaterElv") sParameter = "GW Elv";
            else if (sParameter == "SnowDepth") sParameter = "Snow Depth";
            return sParameter;
        }

        /// <summary>
        /// Reverses GetOutputParameter. "Depth" becomes "LinkWaterDepth" only for links, so
        /// GetTMParameter("Depth", false) gives "LinkWaterDepth" while a node keeps "Depth".
        /// </summary>
        public static string GetTMParameter(string sOutputParameter, bool bIsNode)
        {
            var sParameter = sOutputParameter;
            if (sParameter == "Depth" && !bIsNode) sParameter = "LinkWaterDepth";
            else if (sParameter == "Lateral Inflow") sParameter = "LateralInflow";
            else if (sParameter == "Total Inflow") sParameter = "TotalInflow";
            else if (sParameter == "GW Flow") sParameter = "GroundWaterFlow";
            else if (sParameter == "GW Elv") sParameter = "GroundWaterElv";
            else if (sParameter == "Snow Depth") sParameter = "SnowDepth";
            return sParameter;
        }

        /// <summary>
        /// Builds a map from each source's Parameter to its points, without date rebasing. Sources
        /// that fail to read are skipped, and a later source with the same Parameter replaces an
        /// earlier one. It returns null for null or empty input.
        /// </summary>
        public static Dictionary<string, List<TMDataPoint>> GetTMDataDictionary(List<TelemetryDataSourceInfo> pDataList)
        {
            if (pDataList == null || pDataList.Count<1) return null;

            var pDataDict = new Dictionary<string, List<TMDataPoint>>();
            foreach (var pDataSetting in pDataList)
            {
                var pTMDataList = GetTMDataList(pDataSetting);
                if (pTMDataList == null) continue;

                pDataDict[pDataSetting.Parameter] = pTMDataList;
            }
            return pDataDict;
        }

        /// <summary>
        /// Reads every point of one source, returning null when the item or URL is missing, a CSV
        /// file does not exist, or the read fails. When bSeperateDateTime is set, the result is
        /// rebased through SeperateDateTime.
        /// </summary>
        public static List<TMDataPoint> GetTMDataList(TelemetryDataSourceInfo pItem, bool bSeperateDateTime=false)
        {
            if (pItem == null) return null;

            var sTMFile = pItem.URL;
            if (string.IsNullOrEmpty(sTMFile))
            {
                return null;
            }

            if (pItem.DataType==TelemetryDatasourceType.CSVFile && !System.IO.File.Exists(sTMFile)) return null; 

            var pTMList = new List<TMDataPoint>();
            var sErrMessage = "";

            // The reader's error message is discarded, so callers only see null on failure.
            if (!ReadTelemetryData(sTMFile, pItem, pItem.GetTelemetryDictionary(), pItem.Parameter, ref pTMList, ref sErrMessage))
            {
                return null;
            }

            if(bSeperateDateTime)
            {
                pTMList=SeperateDateTime(pTMList);
            }

            return pTMList;
        }

        /// <summary>
        /// Adds distinct asset IDs to the node, link and subcatchment sets according to the SWMM
        /// parameter key of each entry. Keys outside these three groups, such as water parameters,
        /// are ignored. The sets must already exist and are added to, not cleared.
        /// </summary>
        public static bool GetIDList(Dictionary<string, List<TMDataPoint>> pDataDict, ref HashSet<string> pNodeList, ref HashSet<string> pLinkList,ref HashSet<string> pSubcatchList)
        {
            if (pDataDict == null || pDataDict.Count < 1) return false;

            foreach (var pKeyValue in pDataDict)
            {
                if (pKeyValue.Value == null || pKeyValue.Value.Count < 1) continue;

                // Grouping by AssetID gives one group per asset, so the first point of each group
                // supplies that asset's ID.
                var pList = pKeyValue.Value.GroupBy(p => p.AssetID).Select(grp => grp.ToList()).ToList();

                switch (pKeyValue.Key)
                {
                    // Here "Depth" means node depth; link depth arrives under "LinkWaterDepth",
                    // matching GetTMParameter.
                    case "Depth":
                    case "LateralInflow":
                    case "TotalInflow":
                    case "Flooding":
                        foreach (var pData in pList)
                        {
                            if (pData.Count < 1) continue;
                            if (pNodeList.Contains(pData[0].AssetID)) continue;
                            pNodeList.Add(pData[0].AssetID);
                        }
                        break;
                    case "Flow":
                    case "LinkWaterDepth":
                    case "Velocity":
                        foreach (var pData in pList)
                        {
                            if (pData.Count < 1) continue;
                            if (pLinkList.Contains(pData[0].AssetID)) continue;
                            pLinkList.Add(pData[0].AssetID);
                        }
                        break;
                    case "Runoff":
                    case "GroundWaterFlow":
                    case "GroundWaterElv":
                    case "SnowDepth":
                        foreach (var pData in pList)
                        {
                            if (pData.Count < 1) continue;
                            if (pSubcatchList.Contains(pData[0].AssetID)) continue;
                            pSubcatchList.Add(pData[0].AssetID);
                        }
                        break;
                }
            }

            // Returns true whenever the dictionary is non-empty, even if no IDs were added.
            return true;
        }
    }
}
