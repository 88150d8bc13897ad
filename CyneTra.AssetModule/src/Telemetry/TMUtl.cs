/*
 * Reads telemetry (sensor time series) from configured data sources and reshapes it for the model.
 * CSV files are parsed directly. Standalone tables and feature layers are queried asynchronously,
 * while the synchronous caller keeps the UI message loop running. Every reader returns flat lists
 * of TMDataPoint rows: asset ID, time string, numeric value and optional sensor name. Higher-level
 * helpers filter these rows by asset, prefix IDs for live series, and rebase multi-day timestamps.
 * Other helpers build per-parameter dictionaries or sort asset IDs into node, link and
 * subcatchment sets. The water-or-SWMM read path keeps one cached list per data-type slot in
 * ModelService.m_pTelemetryDataList.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CsvHelper;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace CyneTra.AssetModule.Telemetry
{
    public class TMUtl
    {
        #region read telemetry asset ids
        /// <summary>
        /// Maps every asset ID found in any readable data source to the ID type that ModelService
        /// assigns to that source's parameter. If an ID appears under several sources, the last
        /// source in the list decides its type. Returns null when no asset registration info or no
        /// data source list exists.
        /// </summary>
        public static Dictionary<string, int> GetTelemetryAssetIDs()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) { return null; }

            List<TelemetryDataSourceInfo> dataList = AssetService.GetInstance().GetTelemetryDatasources();
            if (dataList == null) { return null; }

            Dictionary<string, int> holdList = new Dictionary<string, int>();
            int nTelemetryIDType;

            foreach (TelemetryDataSourceInfo item in dataList)
            {
                string sDataURL = item.URL;
                if (string.IsNullOrEmpty(sDataURL)) { continue; }

                // A CSV source whose file is missing is skipped silently, whereas a read failure
                // below is reported to the user.
                if (item.DataType == TelemetryDatasourceType.CSV && File.Exists(sDataURL) == false)
                {
                    continue;
                }

                List<TMDataPoint> pSenTMList = new List<TMDataPoint>();
                string sErrMessage = "";

                // Each source is read with its own parameter and telemetry dictionary, so a Status
                // source parses its values as statuses rather than plain numbers.
                if (ReadTelemetryData(sDataURL, item, item.GetTelemetryDictionary(), item.Parameter, ref pSenTMList, ref sErrMessage) == false)
                {
                    ServiceModule.ShowMsg(sErrMessage, MessageCategory.Alert, null);
                    continue;
                }

                // The ID type depends only on the network kind and the source parameter, so it is
                // computed once per source and applied to all of that source's points.
                nTelemetryIDType = ModelService.GetInstance().GetTelemetryIDType(pRegInfo.IsWater(), item.Parameter);
                foreach (TMDataPoint oPoint in pSenTMList)
                {
                    string sID = oPoint.AssetID;
                    if (string.IsNullOrEmpty(sID)) { continue; }

                    holdList[sID] = nTelemetryIDType;
                }
            }

            return holdList;

        }

        #endregion


        #region Live Time series

        /// <summary>
        /// read live telemetry data of the given items
        /// </summary>
        /// <param name="pOptItems"></param>
        /// <param name="rMaxTime"></param>
        /// <param name="bSeperateDateTime">separate date and time of the points</param>
        public static List<TMDataPoint> GetLiveTSData(List<LiveDataItem> pOptItems, ref double rMaxTime, bool bSeperateDateTime = true)
        {
            // rMaxTime is reset first so it always reflects this call only: the largest time in
            // hours among the points that were kept, or 0 if none matched.
            rMaxTime = 0;

            if (pOptItems == null || pOptItems.Count < 1) { return null; }

            List<TelemetryDataSourceInfo> dataList = AssetService.GetInstance().GetTelemetryDatasources();
            if (dataList == null) { return null; }

            List<TMDataPoint> allPointList = new List<TMDataPoint>();

            foreach (LiveDataItem item in pOptItems)
            {
                string sOptParameter = item.Parameter;
                string sAssetID = item.AssetID;

                // Items lacking a parameter or asset ID are skipped individually.
                if (string.IsNullOrEmpty(sOptParameter) || string.IsNullOrEmpty(sAssetID)) { continue; }

                TelemetryDataSourceInfo pDataSource = dataList.FirstOrDefault(p => p.Parameter == sOptParameter);
                // An item whose parameter has no matching data source ends the whole call with
                // null, discarding points already gathered.
                if (pDataSource == null) { return null; }

                // The source is read again for every item, so two items with the same parameter
                // read it twice.
                List<TMDataPoint> pTMList = GetTMDataList(pDataSource, bSeperateDateTime);
                if (pTMList == null) continue;

                // The first letter of the parameter, upper-cased, prefixes each asset ID so that
                // series of different parameters stay distinct. For example, "Pressure" with asset
                // "J12" yields "PJ12".
                string sCategory = sOptParameter.Substring(0, 1).ToUpper();

                foreach (TMDataPoint pSP in pTMList)
                {
                    if (pSP.AssetID != sAssetID) { continue; }

                    string sTime = pSP.Time;
                    double rTime = ModelUtl.GetHours(sTime);

                    if (rTime > rMaxTime)
                        rMaxTime = rTime;

                    // For Status series a value of 2 gives status "0" and any other value gives
                    // "1"; other parameters leave Status unset.
                    if (sOptParameter == "Status")
                        allPointList.Add(new TMDataPoint()
                        {
                            AssetID = sCategory + pSP.AssetID,
                            Time = sTime,
                            Value = pSP.Value,
                            Status = pSP.Value == 2 ? "0" : "1"
                        });
                    else
                        allPointList.Add(new TMDataPoint()
                        {
                            AssetID = sCategory + pSP.AssetID,
                            Time = sTime,
                            Value = pSP.Value,
                        });
                }

            }

            return allPointList;
        }



        /// <summary>
        /// Returns a new list of points built by GetSeperatedDateTimePoint, with each EpochDate
        /// made relative to the earliest one. An empty or null input is returned unchanged.
        /// </summary>
        public static List<TMDataPoint> SeperateDateTime(List<TMDataPoint> pTMList)
        {
            if (pTMList == null || pTMList.Count < 1) { return pTMList; }

            List<TMDataPoint> pList = new List<TMDataPoint>();
            foreach (TMDataPoint pSP in pTMList)
            {
                pList.Add(pSP.GetSeperatedDateTimePoint());
            }


            // Subtracting the minimum makes the earliest date offset 0. For example, epoch dates
            // 19000 and 19002 become 0 and 2, so only the second point's time is passed to
            // ModelUtl.AddDate, with offset 2.
            int nMinEpochDate = pList.Min(p => p.EpochDate);

            foreach (TMDataPoint pSP in pList)
            {
                pSP.EpochDate -= nMinEpochDate;

                // Points on the earliest date keep their time string as produced by the split.
                if (pSP.EpochDate > 0)
                {
                    pSP.Time = ModelUtl.AddDate(pSP.Time, pSP.EpochDate);
                }
            }

            return pList;
        }

        #endregion

         

        #region dynamo methods
        /// <summary>
        /// Turns a parameter name into the slot index of the telemetry cache. Water and SWMM use
        /// separate numbering. A water parameter not listed falls back to 4, the Quality slot. An
        /// unknown SWMM parameter stays -1, which the caller reports as an invalid parameter.
        /// </summary>
        private static int GetTelemetryDataType(bool bIsWater, string sParameter)
        {
            //Type 0:Demand, 1:Head, 2:Pressure, 3:Level, 4:Quality, 5: Flow, 6: Velocity, 7:Status
            int nDataType = -1;
            if (bIsWater)
            {
                switch (sParameter)
                {
                    case "Demand": nDataType = 0; break;
                    case "Head": nDataType = 1; break;
                    case "Pressure": nDataType = 2; break;
                    case "Level": nDataType = 3; break;
                    case "Quality": nDataType = 4; break;
                    case "Flow": nDataType = 5; break;
                    case "Velocity": nDataType = 6; break;
                    case "Status": nDataType = 7; break;
                    // Both spellings of pump speed share slot 8, and both spellings of valve
                    // setting share slot 9.
                    case "Speed":
                    case "Pump Speed":
                        nDataType = 8; break;
                    case "Setting":
                    case "Valve Settings":
                        nDataType = 9; break;
                    default: nDataType = 4; break;
                }
            }
            else
            {
                //swmm
                switch (sParameter)
                {
                    case "Runoff": nDataType = 0; break;
                    case "Depth": nDataType = 1; break;
                    case "Flow": nDataType = 2; break;
                    case "LateralInflow": nDataType = 3; break;
                    // TotalInflow takes slot 10, so the cache list must have at least 11 entries
                    // for SWMM reads.
                    case "TotalInflow": nDataType = 10; break;
                    case "Flooding": nDataType = 4; break;
                    case "GroundWaterFlow": nDataType = 5; break;
                    case "GroundWaterElv": nDataType = 6; break;
                    case "SnowDepth": nDataType = 7; break;
                    case "LinkWaterDepth": nDataType = 8; break;
                    case "Velocity": nDataType = 9; break;
                }
            }
            return nDataType;
        }


        /// <summary>
        /// Returns the points of one asset for one parameter, reading the data source into the
        /// shared cache slot when needed. On success pList holds only that asset's rows, possibly
        /// none. With bRereadData true, the default, the source is read on every call; with false,
        /// a filled slot is reused and no source is touched.
        /// </summary>
        public static bool ReadTelemetryData(bool bIsWater, string sParameter, string sAssetID,
            ref string sSensorName, ref List<TMDataPoint> pList, ref string sErrMessage, bool bRereadData = true)
        {
            sErrMessage = "";
            int nDataType = GetTelemetryDataType(bIsWater, sParameter);
            if (nDataType < 0)
            {
                sErrMessage = "Invalid parameter";
                return false;
            }

            string sProperty = sParameter;
            // Any water parameter that fell into the Quality slot is read from the "Quality" data
            // source. For example, "Chlorine" maps to slot 4 and so reads "Quality".
            if (bIsWater && nDataType == 4) { sProperty = "Quality"; }
            var pTelemetryDataList = ModelService.GetInstance().m_pTelemetryDataList;
            // The non-short-circuit | evaluates both sides, but the result is the same: read when
            // the slot is empty or a reread is requested.
            if (pTelemetryDataList[nDataType] == null | bRereadData)
            {
                TelemetryDataSourceInfo pInfo = AssetService.GetInstance().GetTelemetryDatasource(sProperty);
                // A missing data source or URL fails without setting an error message.
                if (pInfo == null || string.IsNullOrEmpty(pInfo.URL)) return false;

                if (pInfo.DataType == TelemetryDatasourceType.CSV)
                {
                    if (!File.Exists(pInfo.URL))
                    {
                        sErrMessage = "Could not find SCADA datasource '" + pInfo.URL + "'.";
                        return false;
                    }
                }


                List<TMDataPoint> pSenTMList = new List<TMDataPoint>();
                Dictionary<string, TelemetryInfo> pTMItems = pInfo.GetTelemetryDictionary();
                if (ReadTelemetryData(pInfo.URL, pInfo, pTMItems, sProperty, ref pSenTMList, ref sErrMessage) == false)
                {
                    return false;
                }

                // The sensor name is updated only on this read path, and only when the dictionary
                // has a non-empty name for the asset; otherwise the caller's value is left as it
                // was.
                if (pTMItems != null && pTMItems.ContainsKey(sAssetID))
                {
                    if (!string.IsNullOrEmpty(pTMItems[sAssetID].Name))
                        sSensorName = pTMItems[sAssetID].Name;
                }

                //validate telemetry data
                if (pSenTMList == null || pSenTMList.Count < 1) return false;

                pTelemetryDataList[nDataType] = pSenTMList;
            }

            // Filtering happens after caching, so one cached read serves every asset of that
            // parameter.
            pList = pTelemetryDataList[nDataType].Where(p => p.AssetID == sAssetID).ToList();

            return true;
        }

        /// <summary>
        /// Dispatches on the source type: CSV is read synchronously, while tables and feature
        /// layers go through the async database reader. Any other type returns false without a
        /// message.
        /// </summary>
        public static bool ReadTelemetryData(string sURL, TelemetryDataSourceInfo pDataSourceInfo, Dictionary<string, TelemetryInfo> pTMDict,
            string sParameter, ref List<TMDataPoint> pList, ref string sErrMessage)
        {
            if (pDataSourceInfo.DataType == TelemetryDatasourceType.CSV)
            {
                return ReadCSVTelemetryData(sURL, pTMDict, sParameter, ref pList, ref sErrMessage);
            }
            else if (pDataSourceInfo.DataType == TelemetryDatasourceType.Table ||
              pDataSourceInfo.DataType == TelemetryDatasourceType.FeatureLayer)
            {
                Task<List<TMDataPoint>> task = ReadDBTelemetryData(sURL, pDataSourceInfo, pTMDict, sParameter);
                // Waiting in 100 ms steps while calling DoEvents keeps the Windows Forms message
                // loop pumping until the async read finishes.
                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                // The database reader signals every failure with null, so a null result becomes
                // false and pList is left as passed in.
                List<TMDataPoint> pList2 = task.Result;
                if (pList2 != null)
                {
                    pList = pList2;
                    return true;
                }
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Expects columns in the order asset ID, time, value, and an optional sensor name. Rows
        /// are appended to the caller's list rather than replacing it. Any exception, such as a row
        /// with fewer than three fields, sets the exception message and returns false, and rows
        /// appended before the failure stay in pList.
        /// </summary>
        private static bool ReadCSVTelemetryData(string sTMFile, Dictionary<string, TelemetryInfo> pTMDict, string sParameter, ref List<TMDataPoint> pList, ref string sErrMessage)
        {
            sErrMessage = "";

            try
            {

                using (FileStream fileStream = new FileStream(sTMFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fileStream))
                using (var csv = new CsvReader(sr, CultureInfo.InvariantCulture, false))
                {

                    if (!csv.Read())
                    {
                        sErrMessage = "Failed to read sensor data.";
                        return false;
                    }

                    // The field count of the first row decides, for every later row, whether
                    // column 3 is read as the sensor name.
                    int nColumnCnt = csv.Parser.Count;

                    if (nColumnCnt == 0)
                    {
                        sErrMessage = "Invalid format.";
                        return false;
                    }

                    // The first row is kept as data only when its third field is numeric;
                    // otherwise it is taken as a header and dropped. For example, "J1,00:00,5.2"
                    // is kept, while "ID,Time,Value" is skipped.
                    if (StringHandling.IsNumeric(csv[2]))//first row holds data, not a column header
                    {

                        TMDataPoint pSP = new TMDataPoint();

                        pSP.AssetID = csv[0];
                        pSP.Time = csv[1];
                        // A value that cannot be parsed becomes 0.
                        pSP.Value = StringHandling.Str2Dbl(csv[2], 0);
                        if (nColumnCnt > 3)
                            pSP.Sensor = csv[3];
                        else
                        {
                            if (!string.IsNullOrEmpty(pSP.AssetID))
                            {
                                if (pTMDict != null && pTMDict.ContainsKey(pSP.AssetID))
                                {
                                    pSP.Sensor = pTMDict[pSP.AssetID].Name;
                                }
                            }
                        }

                        pList.Add(pSP);
                    }

                    while (csv.Read())
                    {
                        TMDataPoint pSP = new TMDataPoint();
                        pSP.AssetID = csv[0];
                        pSP.Time = csv[1];
                        // Status data goes through the status parser with 3 as its default, so
                        // text states can be stored as numbers.
                        if (sParameter == "Status")
                            pSP.Value = StringHandling.Str2Status(csv[2], 3);
                        else
                            pSP.Value = StringHandling.Str2Dbl(csv[2], 0);

                        // With only three columns, the sensor name comes from the telemetry
                        // dictionary entry of the asset, if one exists.
                        if (nColumnCnt > 3)
                            pSP.Sensor = csv[3];
                        else
                        {
                            if (!string.IsNullOrEmpty(pSP.AssetID))
                            {
                                if (pTMDict != null && pTMDict.ContainsKey(pSP.AssetID))
                                {
                                    pSP.Sensor = pTMDict[pSP.AssetID].Name;
                                }
                            }
                        }

                        pList.Add(pSP);
                    }
                    csv.Dispose();

                    sr.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads asset ID, time and value columns from a standalone table or feature layer found by
        /// sURL, filtered by the source's Query. Returns null when there is no active map view,
        /// when a field name is empty, when the layer or table or any field is not found, when the
        /// search yields no cursor, or when any exception occurs. Sensor names are not filled on
        /// this path.
        /// </summary>
        private static async Task<List<TMDataPoint>> ReadDBTelemetryData(string sURL, TelemetryDataSourceInfo pDataSourceInfo, Dictionary<string, TelemetryInfo> pTMDict, string sParameter)
        {
            try
            {
                if (string.IsNullOrEmpty(sURL)) return null;

                if (MapView.Active == null) { return null; }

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

                // Field indexes start at -1 so that a failed lookup, which also returns a negative
                // index, ends the read.
                int nIDFld = -1;
                int nDatetimeFld = -1;
                int nValueFld = -1;

                RowCursor pRowCursor = null;
                if (pDataSourceInfo.DataType == TelemetryDatasourceType.Table)
                {
                    StandaloneTable pStdTable = LayerWrapper.GetTable(sURL);
                    if (pStdTable == null)
                    {
                        return null;
                    }

                    nIDFld = await LayerWrapper.FindFieldAsync(pStdTable, pDataSourceInfo.AssetIDField);
                    if (nIDFld < 0) return null;
                    nDatetimeFld = await LayerWrapper.FindFieldAsync(pStdTable, pDataSourceInfo.DateTimeField);
                    if (nDatetimeFld < 0) return null;
                    nValueFld = await LayerWrapper.FindFieldAsync(pStdTable, pDataSourceInfo.ValueField);
                    if (nValueFld < 0) return null;

                    RowCursor pPlanRowCursor = await LayerWrapper.Search(pStdTable, pDataSourceInfo.Query, "");
                    pRowCursor = pPlanRowCursor;
                }
                else
                {
                    FeatureLayer pFLayer = LayerWrapper.GetFeatureLayer(sURL);
                    if (pFLayer == null)
                    {
                        return null;
                    }

                    nIDFld = await LayerWrapper.FindFieldAsync(pFLayer, pDataSourceInfo.AssetIDField);
                    if (nIDFld < 0) return null;
                    nDatetimeFld = await LayerWrapper.FindFieldAsync(pFLayer, pDataSourceInfo.DateTimeField);
                    if (nDatetimeFld < 0) return null;
                    nValueFld = await LayerWrapper.FindFieldAsync(pFLayer, pDataSourceInfo.ValueField);
                    if (nValueFld < 0) return null;

                    RowCursor pPlanRowCursor = await LayerWrapper.Search(pFLayer, pDataSourceInfo.Query, "");
                    pRowCursor = pPlanRowCursor;
                }

                if (pRowCursor == null) return null;

                List<TMDataPoint> pList = new List<TMDataPoint>();

                // Iterating the cursor inside QueuedTask.Run keeps row access on the ArcGIS Pro
                // queued worker. The using disposes the cursor, and each row is disposed once it
                // has been read.
                await QueuedTask.Run(() =>
                {
                    using (pRowCursor)
                    while (pRowCursor.MoveNext())
                    {
                        using Row pRow = pRowCursor.Current;

                        string sID = StringHandling.DBObj2Str(pRow[nIDFld]);

                        // Rows without an asset ID are dropped, since every point must be
                        // attributable to an asset.
                        if (string.IsNullOrEmpty(sID))
                        {
                            continue;
                        }

                        TMDataPoint pSP = new TMDataPoint();

                        pSP.AssetID = sID;

                        // Times stay as the database value converted to text; no parsing is done
                        // here.
                        pSP.Time = StringHandling.DBObj2Str(pRow[nDatetimeFld]);

                        if (sParameter == "Status")
                        {
                            string sStatus = StringHandling.DBObj2Str(pRow[nValueFld]);
                            pSP.Value = StringHandling.Str2Status(sStatus, 3);
                        }
                        else
                        {
                            pSP.Value = StringHandling.DBObj2Dbl(pRow[nValueFld]);
                        }

                        pList.Add(pSP);

                    }
                });

                return pList;
            }
            catch (Exception)
            {
                return null;
            }
           
        }

        #endregion

        /// <summary>
        /// Turns a compact SWMM telemetry parameter name into the spaced label used for output. For
        /// example, "GroundWaterElv" becomes "GW Elv" and "LinkWaterDepth" becomes "Depth". Other
        /// names pass through unchanged.
        /// </summary>
        public static string GetOutputParameter(string sTMParameter)
        {
            string sParameter = sTMParameter;
            if (sParameter == "LinkWaterDepth")
                sParameter = "Depth";
            else if (sParameter == "LateralInflow")
                sParameter = "Lateral Inflow";
            else if (sParameter == "TotalInflow")
                sParameter = "Total Inflow";
            else if (sParameter == "GroundWaterFlow")
                sParameter = "GW Flow";
            else if (sParameter == "GroundWaterElv")
                sParameter = "GW Elv";
            else if (sParameter == "SnowDepth")
                sParameter = "Snow Depth";

            return sParameter;

        }

        /// <summary>
        /// Reverses GetOutputParameter. "Depth" needs bIsNode to choose a side: a node keeps
        /// "Depth", while a link becomes "LinkWaterDepth". Unknown labels pass through unchanged.
        /// </summary>
        public static string GetTMParameter(string sOutputParameter, bool bIsNode)
        {
            string sParameter = sOutputParameter;
            if (sParameter == "Depth" && !bIsNode)
                sParameter = "LinkWaterDepth";
            else if (sParameter == "Lateral Inflow")
                sParameter = "LateralInflow";
            else if (sParameter == "Total Inflow")
                sParameter = "TotalInflow";
            else if (sParameter == "GW Flow")
                sParameter = "GroundWaterFlow";
            else if (sParameter == "GW Elv")
                sParameter = "GroundWaterElv";
            else if (sParameter == "Snow Depth")
                sParameter = "SnowDepth";

            return sParameter;

        }

        /// <summary>
        /// Reads each data source and keys its points by parameter. Sources that fail to read are
        /// left out, and a later source with the same parameter replaces an earlier one. The result
        /// can be empty but is null only for a null or empty input.
        /// </summary>
        public static Dictionary<string, List<TMDataPoint>> GetTMDataDictionary(List<TelemetryDataSourceInfo> pDataList)
        {
            if (pDataList == null || pDataList.Count < 1) return null;

            Dictionary<string, List<TMDataPoint>> dict = new Dictionary<string, List<TMDataPoint>>();
            foreach (var p in pDataList)
            {
                List<TMDataPoint> pList = GetTMDataList(p);
                if (pList == null) continue;
                dict[p.Parameter] = pList;
            }

            return dict;
        }

        /// <summary>
        /// Reads all points of one data source, returning null when the source, its URL or its CSV
        /// file is missing or the read fails. Dates are split and rebased only on request; this
        /// defaults to off here, while GetLiveTSData passes true by default.
        /// </summary>
        public static List<TMDataPoint> GetTMDataList(TelemetryDataSourceInfo pItem, bool bSeperateDateTime = false)
        {
            if (pItem == null) return null;

            string sDataURL = pItem.URL;
            if (string.IsNullOrEmpty(sDataURL)) { return null; }

            if (pItem.DataType == TelemetryDatasourceType.CSV && File.Exists(sDataURL) == false)
            {
                return null;
            }

            List<TMDataPoint> pSenTMList = new List<TMDataPoint>();
            string sErrMessage = "";

            if (ReadTelemetryData(sDataURL, pItem, pItem.GetTelemetryDictionary(), pItem.Parameter, ref pSenTMList, ref sErrMessage) == false)
            {
                return null;
            }

            if (bSeperateDateTime)
            {
                pSenTMList = SeperateDateTime(pSenTMList);
            }

            return pSenTMList;

        }

        /// <summary>
        /// Sorts the asset IDs of each parameter's points into node, link or subcatchment sets
        /// according to the parameter key. Keys such as "Status" match no case and are ignored. The
        /// three sets must be non-null. Returns false only for a null or empty dictionary, even
        /// when no ID is added.
        /// </summary>
        public static bool GetIDList(Dictionary<string, List<TMDataPoint>> pDataDict, ref HashSet<string> pNodeList, ref HashSet<string> pLinkList, ref HashSet<string> pSubcatchList)
        {
            if (pDataDict == null || pDataDict.Count < 1) return false;

            foreach (var itor in pDataDict)
            {
                if (itor.Value == null || itor.Value.Count < 1) continue;

                // Grouping by asset ID yields one list per distinct ID, so each ID is considered
                // once per parameter.
                List<List<TMDataPoint>> pAssetTMList = itor.Value.GroupBy(p => p.AssetID).Select(grp => grp.ToList()).ToList();

                switch (itor.Key)
                {
                    // "Depth" is the node depth key; link depth arrives as "LinkWaterDepth",
                    // matching GetTMParameter.
                    case "Depth":
                    case "LateralInflow":
                    case "TotalInflow":
                    case "Flooding":
                        foreach (List<TMDataPoint> item in pAssetTMList)
                        {
                            if (item.Count < 1) continue;
                            if (pNodeList.Contains(item[0].AssetID))
                            {
                                continue;
                            }

                            pNodeList.Add(item[0].AssetID);
                        }
                        break;
                    case "Flow":
                    case "LinkWaterDepth":
                    case "Velocity":
                        foreach (List<TMDataPoint> item in pAssetTMList)
                        {
                            if (item.Count < 1) continue;
                            if (pLinkList.Contains(item[0].AssetID))
                            {
                                continue;
                            }

                            pLinkList.Add(item[0].AssetID);
                        }
                        break;
                    case "Runoff":
                    case "GroundWaterFlow":
                    case "GroundWaterElv":
                    case "SnowDepth":
                        foreach (List<TMDataPoint> item in pAssetTMList)
                        {
                            if (item.Count < 1) continue;
                            if (pSubcatchList.Contains(item[0].AssetID))
                            {
                                continue;
                            }

                            pSubcatchList.Add(item[0].AssetID);
                        }
                        break;
                }
            }

            return true;
        }
    }
}
