/*
 * Imports gridded radar rainfall from an Excel or CSV table into the active SWMM model. The user
 * picks a grid polygon layer, its grid ID field and a data file, and SaveData checks these and
 * writes them to the shared AssetRegInfo. On Import, a progress form's BackgroundWorker runs
 * DoWorkRun, which calls ImportRainfallData. That method reads the table into one time series per
 * grid column. For each subcatchment it then intersects the polygon with the grid cells, builds an
 * area-weighted series and attaches it to a raingage and a model time series, creating either when
 * needed. One ProgressStatusInfo carries progress and cancellation: reading fills roughly the
 * first half of the bar and assignment the second.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CsvHelper;
using CyneTra.ArcGISNative;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// InitAsync must be awaited before the form is used, because m_pAssetRegInfo stays null until
    /// then and SaveData dereferences it.
    /// </summary>
    internal class frmImportRainfall : System.Windows.Forms.Form
    {
        /// <summary>
        /// Registry settings captured in InitAsync; SaveData writes the chosen grid layer, ID field
        /// and data file back here, and ImportRainfallData reads the data source from it.
        /// </summary>
        private CyneTra.Core.Info.AssetRegInfo m_pAssetRegInfo = null;
        string m_sMessage = "";

        public frmImportRainfall()
        {
            InitializeComponent();

            // EPPlus 4.5 (LGPL), the version the build uses, has no license context to set.
        }

        /// <summary>
        /// initialize the form
        /// </summary>
        /// <returns></returns>
        public async Task<bool> InitAsync()
        {
            // Without the shared registry info the form cannot be set up, so false is returned
            // before any control is touched.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            m_pAssetRegInfo = pRegInfo;

            // Controls are filled first so that ReadDataAsync can find the saved layer and field
            // among the combo items.
            if (!await InitControlsAsync()) return false;
            return await ReadDataAsync();
        }

        /// <summary>
        /// Initialize combos
        /// </summary>
        /// <returns></returns>
        private async Task<bool> InitControlsAsync()
        {
            // Both readers expect this layout: column one holds the date and time, and every later
            // column header is a grid ID matched exactly against the grid layer's ID field values.
            txtDescription.Text = "Import rainfall from radar data. Format:" + Environment.NewLine +
                "Date & Time, Grid 1, Grid 2, Grid 3, ...";

            string[] sLyrs = LayerWrapper.GetLayerList(4).ToArray();
            cmbLayer.Items.Clear();
            foreach (string sName in sLyrs)
            {
                // A layer named exactly "Subcatchment" is left out of the grid choices; the
                // comparison is case-sensitive.
                if( sName == "Subcatchment")
                {
                    continue;
                }
                cmbLayer.Items.Add(sName);
            }

            return true;
        }

        private async Task ResetFieldsCombo()
        {
            // Called on a layer change and during ReadDataAsync; the ID field combo is cleared
            // whenever a layer name is present, even when no matching layer is found.
            string sLayer = cmbLayer.Text;
            if( string.IsNullOrEmpty(sLayer)) return;

            string[] sFields = null;
            // The layer is looked up by name in the active map view, including layers nested in
            // groups, and the first feature layer match is used.
            FeatureLayer pLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer != null) sFields = await LayerWrapper.GetGISFieldArray(pLayer);

            cmbIDField.Items.Clear();
            if (sFields == null) return;

            foreach (string sFld in sFields)
            {
                cmbIDField.Items.Add(sFld);
            }
        }

        private async Task<bool> ReadDataAsync()
        {
            // The saved layer is selected before the field list is rebuilt, so that the saved ID
            // field can then be selected from the fields of that layer.
            WinControl.SelectComboItem(cmbLayer, m_pAssetRegInfo.RainfallGridLayer);
            await ResetFieldsCombo();

            WinControl.SelectComboItem(cmbIDField, m_pAssetRegInfo.RainfallIDField);
            txtDataource.Text = m_pAssetRegInfo.RainfallDatasource;

            // The count of selected subcatchments decides whether "selected only" is offered. The
            // box is always checked, but it is disabled when nothing is selected, and DoWorkRun
            // honours it only while it is enabled, so the whole layer is then processed.
            int nCount = (int)await AssetModule.GetSelectionCount(CyneTra.Core.Info.AssetIDType.Subcatchment);
            chkSelection.Checked = true;
            chkSelection.Enabled = nCount > 0;

            if (nCount > 0)
            {
                chkSelection.Text = "Apply to selected subcatchments only (" + nCount.ToString() + " selected).";
            }

            return true;
        }

        /// <summary>
        /// Checks grid layer, ID field, a non-blank data source and that file's existence, in that
        /// order. The first failure is shown in lblError and returns false. The settings are stored
        /// only when all checks pass.
        /// </summary>
        private bool SaveData()
        {
            if(string.IsNullOrWhiteSpace(cmbLayer.Text))
            {
                lblError.Text = "Grid layer can not be empty.";
                lblError.Visible = true;

                return false;
            }

            if (string.IsNullOrWhiteSpace(cmbIDField.Text))
            {
                lblError.Text = "Gid ID field can not be empty.";
                lblError.Visible = true;

                return false;
            }

            if (string.IsNullOrWhiteSpace(txtDataource.Text))
            {
                lblError.Text = "Please specify a rainfall data source.";
                lblError.Visible = true;

                return false;
            }
            else
            {
                // Only existence is checked here; the file's format is decided later by its
                // extension in ImportRainfallData.
                if (!File.Exists(txtDataource.Text))
                {
                    lblError.Text = "Rainfall data source doesn't exist.";
                    lblError.Visible = true;
                    return false;
                }
            }

            m_pAssetRegInfo.RainfallGridLayer = cmbLayer.Text;
            m_pAssetRegInfo.RainfallIDField = cmbIDField.Text;
            m_pAssetRegInfo.RainfallDatasource = txtDataource.Text;
            return true;
        }

        /// <summary>
        /// Reads the first worksheet with EPPlus. Row 1, from column 2 on, gives one TimeSeries per
        /// grid ID. Every later row adds one point to each series. A sheet with a date column,
        /// three grid columns and five rows yields three series of up to four points each. Null is
        /// returned for a missing file, fewer than two rows or columns, or a cancellation.
        /// </summary>
        private List<CyneTra.Editor.SWMM.TimeSeries> ReadExcelRainfallData(string sDatasource, CyneTra.Core.Info.ProgressStatusInfo pStatusInfo = null)
        {
            if (!File.Exists(sDatasource)) return null;

            var pResult = new List<CyneTra.Editor.SWMM.TimeSeries>();

            //assume data sits in first worksheet
            using (var package = new ExcelPackage(new FileInfo(sDatasource)))
            {
                ExcelWorksheet pWS = package.Workbook.Worksheets[0];
                int nRows = pWS.Dimension.Rows;
                int nCols = pWS.Dimension.Columns;

                // A header row and at least one data row, and a date column plus at least one grid
                // column, are required.
                if (nCols < 2 || nRows < 2)
                    return null;

                // Get the grid id [col name]
                for (int j = 2; j <= nCols; j++)
                {
                    // A blank header cell gives a series with a null AssetId, which no grid
                    // feature ID can match.
                    var cellValue = pWS.Cells[1, j].Value;

                    string gridId = cellValue?.ToString();
                    CyneTra.Editor.SWMM.TimeSeries pTS = new CyneTra.Editor.SWMM.TimeSeries();
                    pTS.AssetId = gridId;
                    pResult.Add(pTS);
                }

                // Get rainfall values
                int nCounter = 0;
                for (int i = 2; i <= nRows; i++)
                {
                    if (pStatusInfo != null)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return null;
                        }
                        // Reading is counted as the first half of the progress bar, hence the
                        // doubled row count. With 101 rows, the 51st data row has a counter of 50,
                        // giving 100*50/202 = 24. A value is reported only when it exceeds the
                        // highest one so far.
                        int percentComplete = 100 * nCounter / (nRows * 2);
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    // Text is the cell's displayed text, so the cell's date format decides the
                    // date string. A blank first cell skips the row for every column, which keeps
                    // all series the same length.
                    string sDT = pWS.Cells[i, 1].Text;
                    if (string.IsNullOrEmpty(sDT)) continue;

                    // The text is split at the first space into a date part and a time part. A
                    // time part containing AM or PM is handed to ModelUtl.ConvertTo24HourFormat.
                    string sDate = StringHandling.GetFirstToken(sDT, " ");
                    string sTime = StringHandling.TrimFirstToken(sDT, " ");
                    if (!string.IsNullOrEmpty(sTime))
                    {
                        if (sTime.ToUpper().IndexOf("AM") >= 0 || sTime.ToUpper().IndexOf("PM") >= 0)
                        {
                            sTime = ModelUtl.ConvertTo24HourFormat(sTime);
                        }
                    }

                    for (int j = 2; j <= nCols; j++)
                    {
                        // Value, not Text, is used for rainfall, so the raw cell value is turned
                        // into a string. An empty cell passes null to AddPoint.
                        var value = pWS.Cells[i, j].Value;
                        string sRainfall = value?.ToString();

                        // Sheet column j feeds list index j - 2, because column 1 is the date and
                        // the list was filled from column 2.
                        pResult[j - 2].AddPoint(sDate, sTime, sRainfall);
                    }
                }
            }

            return pResult;
        }

        /// <summary>
        /// The CSV counterpart of ReadExcelRainfallData, read with CsvHelper under the invariant
        /// culture. It returns the same shape of result, with header index j mapped to list index j
        /// - 1.
        /// </summary>
        private List<CyneTra.Editor.SWMM.TimeSeries> ReadCSVRainfallData(string sDatasource, CyneTra.Core.Info.ProgressStatusInfo pStatusInfo = null)
        {
            if (!File.Exists(sDatasource)) return null;

            var pResult = new List<CyneTra.Editor.SWMM.TimeSeries>();

            using (var reader = new StreamReader(sDatasource))
            using (var csv = new CsvHelper.CsvReader(reader, CultureInfo.InvariantCulture))
            {
                // The first row has to be read before ReadHeader can take it as the header record.
                csv.Read();
                csv.ReadHeader();

                string[] headers = csv.HeaderRecord;
                if (headers == null || headers.Length < 2)
                {
                    // no valid headers
                    return null;
                }

                // Get the grid id [col name]
                // header row index starts at 0; skip the first column
                for (int j = 1; j < headers.Length; j++)
                {
                    // Headers are trimmed, so a header written as "Grid 1, Grid 2" still gives IDs
                    // without a leading space.
                    string gridId = headers[j]?.Trim();
                    var pTS = new CyneTra.Editor.SWMM.TimeSeries { AssetId = gridId };
                    pResult.Add(pTS);
                }

                // Get rainfall values
                int rowCount = File.ReadLines(sDatasource).Count() - 1; // lines minus header
                int progressCounter = 0;

                while (csv.Read())
                {
                    if (pStatusInfo != null)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return null;
                        }

                        // The guard avoids a division by zero for a file holding only its header
                        // line.
                        int percentComplete = rowCount > 0 ? 100 * progressCounter / (rowCount * 2) : 0;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        progressCounter++;
                    }

                    // Rows with an empty date/time field add no points to any series, which keeps
                    // the series aligned.
                    var cell = csv.GetField(0)?.Trim(); // first column is date/time
                    if (string.IsNullOrEmpty(cell)) continue;

                    string sDate = StringHandling.GetFirstToken(cell, " ");
                    string sTime = StringHandling.TrimFirstToken(cell, " ");
                    if (!string.IsNullOrEmpty(sTime))
                    {
                        if (sTime.ToUpper().Contains("AM") || sTime.ToUpper().Contains("PM"))
                            sTime = ModelUtl.ConvertTo24HourFormat(sTime);
                    }

                    // iterate over the rainfall columns
                    for (int j = 1; j < headers.Length; j++)
                    {
                        string rainVal = csv.GetField(j)?.Trim();

                        // Header index j feeds list index j - 1, because index 0 is the date
                        // column.
                        pResult[j - 1].AddPoint(sDate, sTime, rainVal);
                    }
                }
            }

            return pResult;
        }

        /// <summary>
        /// Probes RG&lt;n&gt; from nNextID upward until no model raingage has that name, and leaves
        /// nNextID on the number found. If RG1 and RG2 exist and nNextID is 1, RG3 is returned and
        /// nNextID becomes 3. The caller adds the gauge before the next call, so that call moves
        /// past it.
        /// </summary>
        private string GetNextRaingageID(SWMMModelInfo pModelInfo, ref int nNextID)
        {
            string sID = $"RG{nNextID}";
            while (pModelInfo.Raingages.Any(p => p.AssetId == sID))
            {
                nNextID++;
                sID = $"RG{nNextID}";
            }

            return sID;
        }

        /// <summary>
        /// Probes TS&lt;n&gt; names against the model's time series in the same way as
        /// GetNextRaingageID.
        /// </summary>
        private string GetNextTSID(SWMMModelInfo pModelInfo, ref int nNextID)
        {
            string sID = $"TS{nNextID}";
            while (pModelInfo.TimeSeries.Any(p => p.AssetId == sID))
            {
                nNextID++;
                sID = $"TS{nNextID}";
            }

            return sID;
        }

        /// <summary>
        /// Builds the rainfall series for one subcatchment polygon from the grid cells it overlaps.
        /// With a single cell it returns a copy of that cell's series. With several, each cell's
        /// weight is its overlap area divided by the total overlap. Overlaps of 30 and 10 square
        /// units give weights of 0.75 and 0.25, and GetAverageTS combines the series. Null means no
        /// usable overlap.
        /// </summary>
        private async Task<CyneTra.Editor.SWMM.TimeSeries> GetSubcatchmentTS(Polygon pPolygon, FeatureLayer pGridLayer, int nGridIDFld, List<CyneTra.Editor.SWMM.TimeSeries> pTSList)
        {
            long nTotal = await LayerWrapper.GetCount(pGridLayer, pPolygon);
            if (nTotal < 1) return null;

            RowCursor pRowCursor = await LayerWrapper.Search(pGridLayer, pPolygon);
            if (pRowCursor == null) return null;

            if (nTotal == 1)
            {
                if (!pRowCursor.MoveNext()) return null;
                Row pRow = pRowCursor.Current;
                // The value in the grid ID field must equal a column header of the data file for a
                // series to be found.
                string sGridID = StringHandling.DBObj2Str(pRow[nGridIDFld]);
                if (string.IsNullOrEmpty(sGridID)) return null;

                CyneTra.Editor.SWMM.TimeSeries pTS = pTSList.FirstOrDefault(p => p.AssetId == sGridID);
                if (pTS == null) return null;

                // A JSON round trip gives a separate object, so the series attached to the model
                // is not the same instance as the entry in pTSList that other subcatchments read.
                return JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.TimeSeries>(JsonConvert.SerializeObject(pTS));
            }

            // The arrays are sized by the intersect count, but only the first nCounter slots are
            // filled, because cells rejected by the checks below add no entry.
            double[] rRatio = new double[nTotal];
            CyneTra.Editor.SWMM.TimeSeries[] pTSs = new CyneTra.Editor.SWMM.TimeSeries[nTotal];

            int nCounter = 0;
            while (pRowCursor.MoveNext())
            {
                Feature pFeature = (Feature)pRowCursor.Current;
                string sGridID = StringHandling.DBObj2Str(pFeature[nGridIDFld]);
                // An empty grid ID on any overlapping cell abandons the whole subcatchment, while
                // the other checks skip only that one cell.
                if (string.IsNullOrEmpty(sGridID)) return null;

                Geometry pGridPolygon = pFeature.GetShape();
                if (pGridPolygon == null) continue;

                if (pGridPolygon is not Polygon) continue;

                double rGridArea = Math.Abs(((Polygon)pGridPolygon).Area);
                if (rGridArea <= 0) continue;

                CyneTra.Editor.SWMM.TimeSeries pTS = pTSList.FirstOrDefault(p => p.AssetId == sGridID);
                if (pTS == null) continue;

                // The weight is the area of the subcatchment that falls inside the cell. The
                // cell's own area serves only to reject degenerate cells.
                Geometry pCut = GeometryEngine.Instance.Intersection(pPolygon, pGridPolygon);
                if (pCut == null) continue;
                if (pCut is not Polygon) continue;
                double rCutArea = Math.Abs(((Polygon)pCut).Area);
                if (rCutArea <= 0) continue;

                rRatio[nCounter] = rCutArea;
                pTSs[nCounter] = pTS;
                nCounter++;
            }

            if (nCounter > 0)
            {
                double rTotalArea = 0;
                for (int i = 0; i < nCounter; i++)
                {
                    rTotalArea += rRatio[i];
                }
                if (rTotalArea <= 0) return null;

                for (int i = 0; i < nCounter; i++)
                {
                    // After this loop the first nCounter ratios add up to 1.
                    rRatio[i] = rRatio[i] / rTotalArea;
                }

                return GetAverageTS(nCounter, rRatio, pTSs);
            }

            return null;
        }

        /// <summary>
        /// Copies the first series as a template, which keeps its dates and times and its number of
        /// points. Rainfall, item 2 of each point, is replaced by the weighted sum across all
        /// series. Row j of each series is combined with row j of the first, so the series are
        /// matched by position, not by timestamp.
        /// </summary>
        private CyneTra.Editor.SWMM.TimeSeries GetAverageTS(int nCounter, double[] rRatio, CyneTra.Editor.SWMM.TimeSeries[] pTSs)
        {
            CyneTra.Editor.SWMM.TimeSeries pAvgTS = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.TimeSeries>(JsonConvert.SerializeObject(pTSs[0]));
            if (pAvgTS == null || pAvgTS.Values == null) return null;

            int nCount = pAvgTS.Values.Count;

            for (int j = 0; j < nCount; j++)
            {
                double rSum = 0;
                for (int i = 0; i < nCounter; i++)
                {
                    // With weights 0.75 and 0.25 and rainfall values 2 and 4, the sum is 1.5 + 1.0
                    // = 2.5. It is rounded to six decimals before being stored as a string.
                    rSum += (float)StringHandling.Str2Dbl(pTSs[i].Values[j][2]) * rRatio[i];
                }
                rSum = Math.Round(rSum, 6);
                pAvgTS.Values[j][2] = rSum.ToString();
            }

            return pAvgTS;
        }

        /// <summary>
        /// Returns how many subcatchments received a rainfall series. Any missing layer, field or
        /// data file returns 0 before work starts. Cursor and geometry work runs inside
        /// QueuedTask.Run, the ArcGIS Pro thread for such calls. Raingages and time series are
        /// added to the shared model info in place.
        /// </summary>
        private async Task<int> ImportRainfallData(bool bOverWrite, ProgressStatusInfo pStatusInfo = null, bool bUseSelection = true)
        {
            m_sMessage = "";
            int nComputed = 0;

            // Layer and field settings come from the service's current registry info, while the
            // data source comes from m_pAssetRegInfo.
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            string sAssetIDFld = pAssetReginfo.GetSubcatchmentLayerMappingInfo().IDField;
            FeatureLayer pAssetLayer = AssetModule.GetSubcatchmentLayer();
            if (pAssetLayer == null) return nComputed;

            int nIDFldIndex = await LayerWrapper.FindFieldAsync(pAssetLayer, sAssetIDFld);
            if (nIDFldIndex < 0) return nComputed;

            string sRainfallIDField = pAssetReginfo.RainfallIDField;
            if (string.IsNullOrWhiteSpace(sRainfallIDField)) return nComputed;

            FeatureLayer pGridLayer = LayerWrapper.GetFeatureLayer(pAssetReginfo.RainfallGridLayer);
            if (pGridLayer == null) return nComputed;

            int nGridIDFldIndex = await LayerWrapper.FindFieldAsync(pGridLayer, sRainfallIDField);
            if (nGridIDFldIndex < 0) return nComputed;

            CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            string sDatasource = m_pAssetRegInfo.RainfallDatasource;
            if (!File.Exists(sDatasource)) return nComputed;

            if(pModelInfo.Raingages == null) pModelInfo.Raingages = new List<Raingage>();
            if (pModelInfo.TimeSeries == null) pModelInfo.TimeSeries = new List<CyneTra.Editor.SWMM.TimeSeries>();
            // Both counters start at 1 on every run; the probing in GetNextRaingageID and
            // GetNextTSID moves them past names that are already taken.
            int nNextRaingageID = 1;
            int nNextTSId = 1;
            // Gauge names handed to subcatchments during this run. A second subcatchment that
            // names one of them gets a new gauge instead, so that it does not overwrite the first
            // one's series.
            HashSet<string> pAssignedGages = new HashSet<string>();

            // Unit system is read once; new gauges get inches in US-unit models and millimetres
            // otherwise.
            bool bIsUSUnit = ModelWrapper.IsUSUnit();
            int nTotal = 0;

            await QueuedTask.Run(async () =>
            {
                RowCursor? pRowCursor = null;
                if (bUseSelection)
                {
                    var pSelection = pAssetLayer.GetSelection();
                    if (pSelection != null)
                    {
                        nTotal = (int)pSelection.GetCount();
                        if (nTotal > 0) pRowCursor = await LayerWrapper.Search(pSelection);
                    }
                }

                // Falls back to the whole subcatchment layer when selection is off, or when the
                // selection is absent or empty.
                if (pRowCursor == null)
                {
                    pRowCursor = await LayerWrapper.Search(pAssetLayer);
                    nTotal = (int)await LayerWrapper.GetCount(pAssetLayer);
                }

                if (nTotal < 1) return;

                List<CyneTra.Editor.SWMM.TimeSeries> pRainList;

                // Only .xlsx and .xls go to the Excel reader; every other extension is parsed as
                // CSV.
                string sExt = Path.GetExtension(sDatasource).ToLower();
                if (sExt == ".xlsx" || sExt == ".xls")
                {
                    pStatusInfo.Message = $"Reading rainfall data from Excel...";
                    pRainList = ReadExcelRainfallData(sDatasource, pStatusInfo);
                }
                else
                {
                    pStatusInfo.Message = $"Reading rainfall data from csv file...";
                    pRainList = ReadCSVRainfallData(sDatasource, pStatusInfo);
                }

                if (pRainList == null || pRainList.Count < 1)
                {
                    return;
                }

                pStatusInfo.Message = $"Assigning rainfall data to subctchments...";
                if (pStatusInfo != null) pStatusInfo.NumberToCompute = nTotal;

                int nCounter = 0;
                while (pRowCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }
                        // Assignment fills the second half of the bar. With 40 features, the 21st
                        // has a counter of 20, giving 50 + 2000/80 = 75.
                        int percentComplete = 50 + 100 * nCounter / (nTotal * 2);
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    Feature pFeature = (Feature)pRowCursor.Current;
                    Polygon pPolyon = (Polygon )pFeature.GetShape();
                    if (pPolyon == null || pPolyon.IsEmpty) continue;

                    string sId = StringHandling.DBObj2Str(pFeature[nIDFldIndex]);
                    if (string.IsNullOrEmpty(sId)) continue;

                    // Features are matched to model subcatchments by the mapped ID field value;
                    // features with no model counterpart are skipped and not counted.
                    Subcatchment? pItem = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sId);
                    if (pItem == null) continue;

                    // Without overwrite, subcatchments that already name a raingage are left
                    // unchanged.
                    if (!bOverWrite && !string.IsNullOrEmpty(pItem.Raingage)) continue;

                    CyneTra.Editor.SWMM.TimeSeries pTS = await GetSubcatchmentTS(pPolyon, pGridLayer, nGridIDFldIndex, pRainList);
                    if (pTS == null) continue;

                    // An existing gauge name is reused unless another subcatchment already took it
                    // in this import. If the model has no gauge with that name,
                    // one is created under it, so the lookup below always finds the gauge.
                    string sRaingageID = pItem.Raingage;
                    if (!string.IsNullOrEmpty(sRaingageID) && pAssignedGages.Contains(sRaingageID)) sRaingageID = "";
                    if( string.IsNullOrEmpty(sRaingageID))
                    {
                        sRaingageID = GetNextRaingageID(pModelInfo, ref nNextRaingageID);
                        Raingage pRaingage = new Core.SWMM.Raingage();
                        pRaingage.AssetId = sRaingageID;
                        pRaingage.Units = bIsUSUnit ? RainUnit.INCHES : RainUnit.MM;   
                        pModelInfo.Raingages.Add(pRaingage);
                    }
                    else
                    {
                        Raingage? pRaingage = pModelInfo.Raingages.FirstOrDefault(p => p.AssetId == sRaingageID);
                        if (pRaingage == null)
                        {
                            pRaingage = new Core.SWMM.Raingage();
                            pRaingage.AssetId = sRaingageID;
                            pRaingage.Units = bIsUSUnit ? RainUnit.INCHES : RainUnit.MM;
                            pModelInfo.Raingages.Add(pRaingage);
                        }
                    }

                    // The gauge is placed at the subcatchment polygon's centroid, so a reused
                    // gauge is moved there too.
                    Raingage pRaingageItem = pModelInfo.Raingages.FirstOrDefault(p => p.AssetId == sRaingageID);
                    MapPoint pPt = GeometryEngine.Instance.Centroid(pPolyon);
                    pRaingageItem.X = pPt.X;
                    pRaingageItem.Y = pPt.Y;

                    pItem.Raingage = sRaingageID;
                    pAssignedGages.Add(sRaingageID);

                    string sTSID = pRaingageItem!.TimeSeries;
                    // A gauge that names no series gets a new one, added under the next free TS
                    // number. A named series missing from the model is created under that name.
                    if (string.IsNullOrEmpty(sTSID))
                    {
                        sTSID = GetNextTSID(pModelInfo, ref nNextRaingageID);
                        CyneTra.Editor.SWMM.TimeSeries pTimeSeries = new Editor.SWMM.TimeSeries();
                        pTimeSeries.AssetId = sTSID;
                        pModelInfo.TimeSeries.Add(pTimeSeries);
                    }
                    else
                    {
                        CyneTra.Editor.SWMM.TimeSeries pTimeSeries = pModelInfo.TimeSeries.FirstOrDefault(p => p.AssetId == sTSID);
                        if (pTimeSeries == null)
                        {
                            pTimeSeries = new Editor.SWMM.TimeSeries();
                            pTimeSeries.AssetId = sTSID;
                            pModelInfo.TimeSeries.Add(pTimeSeries);
                        }
                    }

                    CyneTra.Editor.SWMM.TimeSeries pItemTS = pModelInfo.TimeSeries.FirstOrDefault(p => p.AssetId == sTSID);
                    // Existing points of the model series are replaced as a whole by the computed
                    // values.
                    pItemTS.Values = pTS.Values;

                    pRaingageItem.TimeSeries = sTSID;
                    // The interval is derived from the first two timestamps of the computed
                    // series.
                    pRaingageItem.Interval = GetTimeInterval(pTS);  
                    nComputed++;
                }

            });

            return nComputed;
        }

        /// <summary>
        /// Takes the time of the first two points, converts each to seconds with
        /// ModelUtl.GetSeconds and formats their absolute difference with ModelUtl.GetTime. Dates
        /// are not used. An empty string comes back for fewer than two points, an empty first time
        /// or equal times.
        /// </summary>
        public string GetTimeInterval(CyneTra.Editor.SWMM.TimeSeries pTS)
        {
            if (pTS == null || pTS.Values == null || pTS.Values.Count < 2) return "";

            string sTime1 = pTS.Values[0][1];
            string sTime2 = pTS.Values[1][1];

            if(string.IsNullOrEmpty(sTime1) || string.IsNullOrEmpty(sTime1)) return "";

            int nSeconds1 = ModelUtl.GetSeconds(sTime1);
            int nSeconds2 = ModelUtl.GetSeconds(sTime2);
            int nDiff = Math.Abs(nSeconds2 - nSeconds1);
            if (nDiff == 0) return "";

            return ModelUtl.GetTime(nDiff, true);
        }

        /// <summary>
        /// Runs as the progress form's BackgroundWorker DoWork handler. The checkbox states are
        /// read first. The worker and its event args are put on the shared status info, through
        /// which ImportRainfallData checks cancellation and reports progress.
        /// </summary>
        private async void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            bool bOverWrite = chkOverwrite.Checked;
            // Selection is used only when the box is both checked and enabled, that is, when
            // subcatchments were selected as the form loaded.
            bool bUseSelection = chkSelection.Checked && chkSelection.Enabled;

            BackgroundWorker? worker = sender as BackgroundWorker;
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                String sMessage = "Importing rainfall data ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMessage;
            }

            try
            {
                // The task is polled every 100 ms while Application.DoEvents pumps pending
                // messages; once it completes, the await only unwraps the count.
                var pResult = ImportRainfallData(bOverWrite, frmCreateProgressStatus.GetInstance().StatusInfo, bUseSelection);
                while (!pResult.Wait(100)) System.Windows.Forms.Application.DoEvents();

                int nComputed = await pResult;

                // Label updates, the model tree refresh and the map redraw go through the
                // dispatcher of the current WPF application, and the refresh and redraw happen
                // only when at least one series was imported.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    lblOK.Text = $"{nComputed} time series imported successfully.";
                    lblOK.Visible = true;

                    if (nComputed > 0)
                    {
                        if (DocWinData.Instance != null)
                        {
                            DocWinData.Instance.UpdateModelTree();
                        }
                        CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.RedrawAllMap, AssetType = 10 });
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception is reported as an error message, and the code after the catch
                // still runs.
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }

            // Clears the progress info that btnRun_Click set on the model service, after success
            // and after an error alike.
            CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Saves and checks the settings, then requires a model with subcatchments and a
        /// subcatchment ID field. A water registry returns without any message. A progress form is
        /// then created with DoWorkRun hooked to its BackgroundWorker, and it is shown only if its
        /// Init succeeds.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            lblOK.Visible = false;
            lblError.Visible = false;

            if (!SaveData()) return;

            CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1)
            {
                lblError.Text = "Subcatchment data is empty.";
                lblError.Visible = true;
                return;
            }

            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo.IsWater()) return;

            string sAssetIDFld = pAssetReginfo.GetSubcatchmentLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sAssetIDFld))
            {
                lblError.Text = "Subcatchment ID field is empty.";
                lblError.Visible = true;
                return;
            }

            ProgressStatusInfo pProgressInfo = new("Import Status");
            pProgressInfo.Message = "Importing rainfall data...";
            var frm = new frmCreateProgressStatus();
            frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkRun);
            if (!frm.Init(pProgressInfo, true)) return;

            // The service keeps this progress info until DoWorkRun clears it.
            CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
            frm.Show();
        }

        /// <summary>
        /// Joins the subcatchment layer's data source path with the mapped layer name. An empty
        /// string comes back when the layer is missing, the registry is water or no layer name is
        /// mapped.
        /// </summary>
        private async Task<string> GetSubcatchmentDatasourceAsync()
        {
            FeatureLayer pLayer = AssetModule.GetSubcatchmentLayer();
            if (pLayer == null) return "";
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo.IsWater()) return "";
            string sAssetLayer = pAssetReginfo.GetSubcatchmentLayerMappingInfo().LayerName;
            if (string.IsNullOrEmpty(sAssetLayer)) return "";

            string sDatasource = await LayerWrapper.GetDatasource(pLayer);
            sDatasource = Path.Combine(sDatasource, sAssetLayer);

            return sDatasource;
        }

        /// <summary>
        /// Close saves the settings first, so invalid input keeps the dialog open with the error
        /// shown.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            this.Close();
        }

        private void frmFlowDirection_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {

        }

        /// <summary>
        /// Only the chosen path is stored; SaveData checks that the file exists, and the extension
        /// picks the reader at import time.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog pFileDialog = new System.Windows.Forms.OpenFileDialog();
            pFileDialog.Filter = "Rainfall Data Files(xlsx,csv)|*.xlsx;*.csv|All Files|*.*";
            bool bRet = (pFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK);
            if (bRet == false) return;
            txtDataource.Text = pFileDialog.FileName;
        }

        /// <summary>
        /// The returned task is not awaited, so the handler returns while the field list is still
        /// loading.
        /// </summary>
        private void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetFieldsCombo();
        }

        /// <summary>
        /// Designer component container; Dispose releases it when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. lblOK and lblError are disabled TextBoxes placed at the same location
        /// and size, so the code shows only one of them at a time.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmImportRainfall));
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.cmbIDField = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDataource = new System.Windows.Forms.TextBox();
            this.lblOK = new System.Windows.Forms.TextBox();
            this.chkOverwrite = new System.Windows.Forms.CheckBox();
            this.btnOpen = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbLayer = new System.Windows.Forms.ComboBox();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.lblError = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.Location = new System.Drawing.Point(16, 7);
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(182, 319);
            this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.logoPictureBox.TabIndex = 13;
            this.logoPictureBox.TabStop = false;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(546, 337);
            this.btnClose.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 34);
            this.btnClose.TabIndex = 35;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnRun
            // 
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRun.Location = new System.Drawing.Point(654, 337);
            this.btnRun.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(100, 34);
            this.btnRun.TabIndex = 34;
            this.btnRun.Text = "Import";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // cmbIDField
            // 
            this.cmbIDField.FormattingEnabled = true;
            this.cmbIDField.Location = new System.Drawing.Point(354, 73);
            this.cmbIDField.Name = "cmbIDField";
            this.cmbIDField.Size = new System.Drawing.Size(183, 28);
            this.cmbIDField.TabIndex = 36;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(205, 76);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 20);
            this.label1.TabIndex = 37;
            this.label1.Text = "Grid ID field:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(205, 7);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(143, 20);
            this.label2.TabIndex = 38;
            this.label2.Text = "Rainfall data source:";
            // 
            // txtDataource
            // 
            this.txtDataource.Location = new System.Drawing.Point(354, 4);
            this.txtDataource.Name = "txtDataource";
            this.txtDataource.Size = new System.Drawing.Size(360, 27);
            this.txtDataource.TabIndex = 39;
            // 
            // lblOK
            // 
            this.lblOK.Enabled = false;
            this.lblOK.ForeColor = System.Drawing.Color.LimeGreen;
            this.lblOK.Location = new System.Drawing.Point(205, 282);
            this.lblOK.Multiline = true;
            this.lblOK.Name = "lblOK";
            this.lblOK.Size = new System.Drawing.Size(546, 46);
            this.lblOK.TabIndex = 41;
            this.lblOK.Text = "OK";
            this.lblOK.Visible = false;
            // 
            // chkOverwrite
            // 
            this.chkOverwrite.AutoSize = true;
            this.chkOverwrite.Location = new System.Drawing.Point(221, 111);
            this.chkOverwrite.Name = "chkOverwrite";
            this.chkOverwrite.Size = new System.Drawing.Size(247, 24);
            this.chkOverwrite.TabIndex = 45;
            this.chkOverwrite.Text = "Overwrite existing raingage data";
            this.chkOverwrite.UseVisualStyleBackColor = true;
            // 
            // btnOpen
            // 
            this.btnOpen.Image = ((System.Drawing.Image)(resources.GetObject("btnOpen.Image")));
            this.btnOpen.Location = new System.Drawing.Point(720, 2);
            this.btnOpen.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(32, 30);
            this.btnOpen.TabIndex = 46;
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(205, 42);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(135, 20);
            this.label3.TabIndex = 48;
            this.label3.Text = "Grid polygon layer:";
            // 
            // cmbLayer
            // 
            this.cmbLayer.FormattingEnabled = true;
            this.cmbLayer.Location = new System.Drawing.Point(354, 39);
            this.cmbLayer.Name = "cmbLayer";
            this.cmbLayer.Size = new System.Drawing.Size(398, 28);
            this.cmbLayer.TabIndex = 47;
            this.cmbLayer.SelectedIndexChanged += new System.EventHandler(this.cmbLayer_SelectedIndexChanged);
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(14, 343);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(284, 24);
            this.chkSelection.TabIndex = 64;
            this.chkSelection.Text = "Apply to selected subcatchments only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // lblError
            // 
            this.lblError.Enabled = false;
            this.lblError.ForeColor = System.Drawing.Color.Crimson;
            this.lblError.Location = new System.Drawing.Point(205, 282);
            this.lblError.Multiline = true;
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(546, 46);
            this.lblError.TabIndex = 65;
            this.lblError.Text = "Error";
            this.lblError.Visible = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtDescription);
            this.groupBox1.Controls.Add(this.pictureBox1);
            this.groupBox1.Location = new System.Drawing.Point(208, 141);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(546, 150);
            this.groupBox1.TabIndex = 68;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Description";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(13, 26);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ReadOnly = true;
            this.txtDescription.Size = new System.Drawing.Size(515, 55);
            this.txtDescription.TabIndex = 69;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(13, 87);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(515, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 68;
            this.pictureBox1.TabStop = false;
            // 
            // frmImportRainfall
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(771, 390);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbLayer);
            this.Controls.Add(this.btnOpen);
            this.Controls.Add(this.chkOverwrite);
            this.Controls.Add(this.txtDataource);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbIDField);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.logoPictureBox);
            this.Controls.Add(this.lblOK);
            this.Controls.Add(this.lblError);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmImportRainfall";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Spatial Radar Rainfall Data";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmFlowDirection_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.ComboBox cmbIDField;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Holds the rainfall data file path that SaveData checks and stores as the registry's
        /// rainfall data source.
        /// </summary>
        private System.Windows.Forms.TextBox txtDataource;
        private System.Windows.Forms.TextBox lblOK;
        private System.Windows.Forms.CheckBox chkOverwrite;
        private System.Windows.Forms.Button btnOpen;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbLayer;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.TextBox lblError;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
