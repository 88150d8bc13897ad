/*
 * Holds the settings and results of one RDII calibration and moves them between a SWMM model and
 * tab-separated text files. ExportInpFile builds an input file in SWMM's section layout from the
 * model's options, the rain gauge of the UH group named by UHGroupID, the junctions listed in
 * CalibData and the calibration settings stored here. ReadReportFile reads a report back into
 * CalibUHs (estimated R, T and K per term) and CalibData (measured, dry-weather and wet-weather
 * flows per asset). ReadReport2File reads a second file into DWFPattern and RainfallEvents.
 * CalibData is the shared state: the list it holds when ExportInpFile runs decides which
 * junctions, RDII rows, series, coordinates and RTKCALIB rows are written, and ReadReportFile
 * replaces that list.
 */
namespace CyneTra.Core.Calibration
{
    using CyneTra.Core.Common;
    using CyneTra.Core.SWMM;
    using CyneTra.Core.Utl;
    using CyneTra.Editor.SWMM;
    using Newtonsoft.Json;
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class RDIICalibrationInfo
    {
        // BEGIN: MinRange
        private double _MinRange = 40.0;

        /// <summary>
        /// Lower bound written as the third field of each [RTKCALIB] row by ExportInpFile. Nothing
        /// here checks it against MaxRange.
        /// </summary>
        public double MinRange
        {
            get { return this._MinRange; }
            set { this._MinRange= value; }
        }


        // END: MinRange

        // BEGIN: MaxRange
        private double _MaxRange = 200.0;

        /// <summary>
        /// Fourth field of each [RTKCALIB] row, written next to MinRange. With the defaults a row
        /// reads asset, asset, 40, 200, 50, 100.
        /// </summary>
        public double MaxRange
        {
            get { return this._MaxRange; }
            set { this._MaxRange = value; }
        }


        // END: MaxRange

        // BEGIN: MinRainfallDepth
        private double _MinRainfallDepth = 0.05;

        /// <summary>
        /// Exported as the DRY_RAINFALL option, so this value comes from this object and not from
        /// the model's own options.
        /// </summary>
        public double MinRainfallDepth
        {
            get { return this._MinRainfallDepth; }
            set { this._MinRainfallDepth = value; }
        }


        // END: MinRainfallDepth

        // BEGIN: DryHours
        private double _DryHours = 24;

        /// <summary>
        /// Exported as the DRY_HOURS option just before DRY_RAINFALL. Like most numbers in the
        /// export, it is formatted by string.Format with the current culture.
        /// </summary>
        public double DryHours
        {
            get { return this._DryHours; }
            set { this._DryHours = value; }
        }


        // END: DryHours

        // BEGIN: Population
        private int _Population = 50;

        /// <summary>
        /// Fifth field of each [RTKCALIB] row.
        /// </summary>
        public int Population
        {
            get { return this._Population; }
            set { this._Population = value; }
        }


        // END: Population

        // BEGIN: Generation
        private int _Generation = 100;

        /// <summary>
        /// Sixth and last field of each [RTKCALIB] row.
        /// </summary>
        public int Generation
        {
            get { return this._Generation; }
            set { this._Generation = value; }
        }


        // END: Generation

        // BEGIN: IncludeUpstramSewershed
        private bool _IncludeUpstramSewershed = false;

        public bool IncludeUpstramSewershed
        {
            get { return this._IncludeUpstramSewershed; }
            set { this._IncludeUpstramSewershed = value; }
        }


        // END: IncludeUpstramSewershed

        // BEGIN: Name
        private string _Name = null;

        public string Name
        {
            get { return this._Name; }
            set { this._Name= value; }
        }


        // END: Name

        // BEGIN: Description
        private string _Description = null;

        public string Description
        {
            get { return this._Description; }
            set { this._Description = value; }
        }


        // END: Description

        // BEGIN: DWFPattern
        private List<TSPoint> _DWFPattern = null;

        /// <summary>
        /// Filled only by ReadReport2File, with one point per DWF line: ID holds the date text, X
        /// holds the time field read as a number, and Y and Y2 hold the two data columns. It stays
        /// null until that method succeeds once.
        /// </summary>
        public List<TSPoint> DWFPattern
        {
            get { return this._DWFPattern; }
            set { this._DWFPattern = value; }
        }


        // END: DWFPattern

        // BEGIN: RainfallEvents
        private List<RDIIEvent> _RainfallEvents = null;

        /// <summary>
        /// Filled by ReadReport2File from RDIIEvent lines in file order. The list is replaced as a
        /// whole and never merged with earlier events.
        /// </summary>
        public List<RDIIEvent> RainfallEvents
        {
            get { return this._RainfallEvents; }
            set { this._RainfallEvents = value; }
        }


        // END: RainfallEvents

        // BEGIN: UHGroupID
        private string _UHGroupID = null;

        /// <summary>
        /// Must match the AssetId of a UH group in the model passed to ExportInpFile. That group
        /// supplies the rain gauge, and through it the rain time series, and it is the only group
        /// written to [HYDROGRAPHS]. A null or unmatched ID makes the export stop with an error
        /// message before anything is written.
        /// </summary>
        public string UHGroupID
        {
            get { return this._UHGroupID; }
            set { this._UHGroupID = value; }
        }


        // END: UHGroupID

        // BEGIN: CalibData
        private List<CalibrationData> _CalibData = null;

        /// <summary>
        /// One entry per calibration asset, each holding its data points. ExportInpFile uses this
        /// list to choose junctions, RDII rows, measured-flow series, coordinates and RTKCALIB
        /// rows. ReadReportFile overwrites it with the report's calibrated series.
        /// </summary>
        public List<CalibrationData> CalibData
        {
            get { return this._CalibData; }
            set { this._CalibData = value; }
        }


        // END: CalibData

        // BEGIN: AutoRun
        private bool _AutoRun = true;

        public bool AutoRun
        {
            get { return this._AutoRun; }
            set { this._AutoRun = value; }
        }


        // END: AutoRun

        // BEGIN: RTKValues
        private double[] _RTKValues = new double[9];

        /// <summary>
        /// Starts as nine zeros. The setter accepts an array of any length.
        /// </summary>
        public double[] RTKValues
        {
            get { return this._RTKValues; }
            set { this._RTKValues = value; }
        }


        // END: RTKValues

        // BEGIN: RTKNoChange
        private bool[] _RTKNoChanges = new bool[9];

        /// <summary>
        /// Starts as nine false flags, the same length as the initial RTKValues array. The setter
        /// replaces the array without a length check.
        /// </summary>
        public bool[] RTKNoChanges
        {
            get { return this._RTKNoChanges; }
            set { this._RTKNoChanges = value; }
        }
        

        // END: RTKNoChange

        // BEGIN: CalibUHs
        private List<UnitHydrograph> _CalibUHs = null;

        /// <summary>
        /// Set by ReadRTKResult to exactly three hydrographs for all months, in short, medium, long
        /// order. ExportInpFile does not write these; it writes the UHs of the model's own group.
        /// </summary>
        public List<UnitHydrograph> CalibUHs
        {
            get { return this._CalibUHs; }
            set { this._CalibUHs = value; }
        }


        // END: CalibUHs

        // BEGIN: AreaChange
        private double _AreaChange = 0;

        public double AreaChange
        {
            get { return this._AreaChange; }
            set { this._AreaChange = value; }
        }


        // END: AreaChange

        // BEGIN: AreaNoChanges
        private bool _AreaNoChange = true;

        public bool AreaNoChange
        {
            get { return this._AreaNoChange; }
            set { this._AreaNoChange = value; }
        }


        // END: AreaNoChanges

        // BEGIN: MaxAreaLimit
        private double _MaxAreaLimit = 1.0;

        public double MaxAreaLimit
        {
            get { return this._MaxAreaLimit; }
            set { this._MaxAreaLimit = value; }
        }


        // END: MaxAreaLimit

        // BEGIN: MaxRLimit
        private double _MaxRLimit = 0.3;

        public double MaxRLimit
        {
            get { return this._MaxRLimit; }
            set { this._MaxRLimit = value; }
        }


        // END: MaxRLimit

        // BEGIN: MinRLimit
        private double _MinRLimit = 0;

        public double MinRLimit
        {
            get { return this._MinRLimit; }
            set { this._MinRLimit = value; }
        }


        // END: MinRLimit

        // BEGIN: MaxTLimit
        private double _MaxTLimit = 10;

        public double MaxTLimit
        {
            get { return this._MaxTLimit; }
            set { this._MaxTLimit = value; }
        }


        // END: MaxTLimit

        // BEGIN: MinTLimit
        private double _MinTLimit = 0;

        public double MinTLimit
        {
            get { return this._MinTLimit; }
            set { this._MinTLimit = value; }
        }


        // END: MinTLimit

        // BEGIN: MaxKLimit
        private double _MaxKLimit = 3;

        public double MaxKLimit
        {
            get { return this._MaxKLimit; }
            set { this._MaxKLimit = value; }
        }


        // END: MaxKLimit

        // BEGIN: MinKLimit
        private double _MinKLimit = 0;

        public double MinKLimit
        {
            get { return this._MinKLimit; }
            set { this._MinKLimit = value; }
        }


        // END: MinKLimit

        // BEGIN: ShowGraph
        private bool[] _ShowGraph = Enumerable.Repeat(true, 10).ToArray();

        /// <summary>
        /// Ten flags, all true at the start.
        /// </summary>
        public bool[] ShowGraph
        {
            get { return this._ShowGraph; }
            set { this._ShowGraph= value; }
        }
        

        // END: ShowGraph

        public bool ReadReportFile(string sRptFile, ref string sErrMsg)
        {
            // A missing file returns false without touching sErrMsg or any property.
            if (!File.Exists(sRptFile)) return false;

            SWMMModelInfo pModelInfo = new SWMMModelInfo();
            try
            {
                // Reads the report in one forward pass as a small state machine. sFileType names
                // the block being collected, and pLineList holds that block's lines until the next
                // marker closes it and hands them to the matching parser.
                using (StreamReader pReader = new StreamReader(sRptFile))
                {
                    string sContent;
                    string sLabel = "";
                    string sFileType = "";
                    List<string> pLineList = null;

                    while ((sContent = pReader.ReadLine()) != null)
                    {
                        // Lines are trimmed first, so markers are found whatever the indentation
                        // and the later tab split starts at the first real field.
                        sContent = sContent.Trim();

                        if (sContent.Length < 1) continue;
                        // Lines starting with -- or ; are dropped before any marker test and never
                        // reach a block list.
                        if (sContent.IndexOf("--") == 0) continue;
                        if (sContent.IndexOf(";") == 0) continue;

                        // Start of the RTK block. The fresh list discards anything collected
                        // before, and the marker line itself is not kept.
                        if (sContent.IndexOf("The Original and Calibrated RTK Parameters:") >= 0)
                        {
                            sFileType = "RTK";
                            pLineList = new List<string>();
                            continue;
                        }
                        else if (sContent.IndexOf("Measured Flow") >= 0 && sContent.IndexOf("Calibrated Flow") >= 0)
                        {
                            // The column header of the flow table closes the RTK block, so the RTK
                            // lines are parsed here before the list is replaced. An RTK block that
                            // is never followed by this header is never parsed, and CalibUHs keeps
                            // its old value.
                            if(sFileType == "RTK" && pLineList != null && pLineList.Count > 0)
                            {
                                ReadRTKResult(pLineList);
                            }

                            // From here, every line up to the closing sentence is stored as a row
                            // of the calibrated series.
                            sFileType = "Calibrated TS";
                            pLineList = new List<string>();
                            continue;
                        }
                        else if (sContent.IndexOf("Below are the simulation results with the Estimated RTK parameters.") >= 0)
                        {
                            // The closing sentence ends the series. With rows collected, they are
                            // parsed and the method returns at once, leaving the rest of the file
                            // unread. If no rows were collected, or no series block is open, the
                            // marker line is only skipped and reading goes on.
                            if (sFileType == "Calibrated TS" && pLineList != null && pLineList.Count > 0)
                            {
                                ReadCalibratedTS(pLineList);

                                // The result of ReadCalibratedTS is not checked. With a non-empty
                                // list it returns true and replaces CalibData, even with an empty
                                // list if every row lacked an asset ID or a date.
                                return true;
                            }
                        }
                        else
                        {
                            // Outside the two known blocks, lines are ignored. Inside them, each
                            // line is stored whole for the block's parser; pLineList is non-null
                            // whenever sFileType is set.
                            if (sFileType == "RTK" || sFileType == "Calibrated TS")
                            {
                                pLineList.Add(sContent);
                            }
                        }
                    }
                }

                // Reaching the end of the file without the closing sentence returns false,
                // although CalibUHs may already have been replaced by the RTK parse.
                return false;
            }
            catch(Exception ex)
            {
                // Any read or parse exception ends up only as a false return; sErrMsg is left as
                // the caller passed it.
                return false;
            }
        }

        public bool ReadReport2File(string sRptFile, ref string sErrMsg)
        {
            // A missing file returns false and leaves DWFPattern and RainfallEvents as they were.
            if (!File.Exists(sRptFile)) return false;

            try
            {
                using (StreamReader pReader = new StreamReader(sRptFile))
                {
                    string sContent;
                    string sLabel = "";
                    string sFileType = "";
                    // Results are gathered in local lists and assigned only after the whole file
                    // is read, so an exception part-way leaves both properties unchanged.
                    List<TSPoint> pDWFList = new List<TSPoint>();
                    List<RDIIEvent> pRainfallEvents = new List<RDIIEvent>();

                    while ((sContent = pReader.ReadLine()) != null)
                    {
                        sContent = sContent.Trim();

                        if (sContent.Length < 1) continue;
                        // Only ; comment lines are skipped here. Any other line whose first tab
                        // field is neither DWF nor RDIIEvent falls through both branches and is
                        // ignored.
                        if (sContent.IndexOf(";") == 0) continue;

                        // The first tab-separated field names the record type. Each later field is
                        // read with GetFirstToken and then dropped with TrimFirstToken, so the
                        // next read sees the following field.
                        string sType = CyneTra.Core.Utl.StringHandling.GetFirstToken(sContent, "\t");
                        if(sType == "DWF")
                        {
                            // DWF layout: DWF, date, time, value 1, value 2. A line with no date
                            // is skipped.
                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            string sDate = StringHandling.GetFirstToken(sContent, "\t");
                            if (string.IsNullOrEmpty(sDate)) continue;

                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            string sTime = StringHandling.GetFirstToken(sContent, "\t");
                            // The time field goes through Str2Dbl into X, so it is kept as a
                            // number, while the date is kept as text in ID.
                            double dHours = StringHandling.Str2Dbl(sTime);

                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            double dData1 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            double dData2 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                            // For a tab-separated line DWF, d, 6, 1.5, 0.4, this adds a point with
                            // ID d, X 6, Y 1.5 and Y2 0.4.
                            pDWFList.Add(new TSPoint
                            {
                                ID = sDate,
                                X = dHours,
                                Y = dData1,
                                Y2 = dData2
                            });
                        }
                        else if (sType == "RDIIEvent")
                        {
                            // RDIIEvent layout: RDIIEvent, ID, start date, start time, end date,
                            // end time, rainfall depth, RDII depth, ratio. A line without an ID is
                            // skipped.
                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            string sID = StringHandling.GetFirstToken(sContent, "\t");
                            if (string.IsNullOrEmpty(sID)) continue;

                            RDIIEvent pEvent = new RDIIEvent();
                            pEvent.ID = sID;

                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            // Dates and times are kept as the text written in the file; only the
                            // three trailing fields are parsed as numbers.
                            pEvent.StartDate = StringHandling.GetFirstToken(sContent, "\t");

                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            pEvent.StartTime = StringHandling.GetFirstToken(sContent, "\t");

                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            pEvent.EndDate = StringHandling.GetFirstToken(sContent, "\t");

                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            pEvent.EndTime = StringHandling.GetFirstToken(sContent, "\t");

                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            pEvent.RainfallDepth = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            pEvent.RDIIDepth = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                            sContent = StringHandling.TrimFirstToken(sContent, "\t");
                            pEvent.Ratio = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                            // Events keep file order, and events with duplicate IDs are all kept.
                            pRainfallEvents.Add(pEvent);
                        }
                    }
                    // Both lists are assigned even if empty. A file with no DWF or RDIIEvent lines
                    // therefore replaces earlier data with empty lists and still returns true.
                    DWFPattern = pDWFList;

                    RainfallEvents = pRainfallEvents;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions return false without setting sErrMsg.
                return false;
            }
        }
        
        /// <summary>
        /// Builds three hydrographs for all months, one per term, from the RTK block lines
        /// collected by ReadReportFile.
        /// </summary>
        private bool ReadRTKResult(List<string> pLineList)
        {
            // An empty block returns false and leaves CalibUHs untouched.
            if(pLineList == null || pLineList.Count < 1) return false;

            List<UnitHydrograph> pUHList = new List<UnitHydrograph>();
            // The order short, medium, long matches the column order of the Estimated_ rows, which
            // give the three terms left to right.
            UnitHydrograph pUH1 = new UnitHydrograph { Month = UHMonth.All, Term = UHTerm.Short };
            UnitHydrograph pUH2 = new UnitHydrograph { Month = UHMonth.All, Term = UHTerm.Medium };
            UnitHydrograph pUH3 = new UnitHydrograph { Month = UHMonth.All, Term = UHTerm.Long };

            foreach (string sLine in pLineList)
            {
                string sContent = sLine;
                if (string.IsNullOrEmpty(sContent)) continue;

                string sLabel = CyneTra.Core.Utl.StringHandling.GetFirstToken(sContent, "\t");
                // Only the three Estimated_ labels are read; any other row in the block is passed
                // over.
                if (string.IsNullOrEmpty(sLabel)) continue;

                // For a row Estimated_R:, 0.02, 0.05, 0.10, this sets R to 0.02 on the short term,
                // 0.05 on the medium term and 0.10 on the long term.
                if (sLabel == "Estimated_R:")
                {
                    sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                    pUH1.R = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                    sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                    pUH2.R = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                    sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                    pUH3.R = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));
                }
                else if (sLabel == "Estimated_T:")
                {
                    sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                    pUH1.T = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                    sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                    pUH2.T = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                    sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                    pUH3.T = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));
                }
                else if (sLabel == "Estimated_K:")
                {
                    sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                    pUH1.K = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                    sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                    pUH2.K = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));

                    sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                    pUH3.K = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sContent, "\t"));
                }
            }

            // The three hydrographs are added even if no label matched, so CalibUHs then holds
            // three entries with the values UnitHydrograph starts with. If a label appears twice,
            // the last row wins.
            pUHList.Add(pUH1);
            pUHList.Add(pUH2);
            pUHList.Add(pUH3);

            CalibUHs = pUHList;

            // Always true once the list is non-empty.
            return true;
        }

        /// <summary>
        /// Turns the rows of the calibrated series into one CalibrationData per asset, each holding
        /// its points in row order.
        /// </summary>
        private bool ReadCalibratedTS(List<string> pLineList)
        {
            if (pLineList == null || pLineList.Count < 1) return false;

            List<CalibrationData> pCalibDataList = new List<CalibrationData>();
            int iCount = 0;
            foreach (string sLine in pLineList)
            {
                string sContent = sLine;
                if (string.IsNullOrEmpty(sContent)) continue;

                // Row layout: asset ID, date, time, measured value, DWF, WWF. Rows missing the
                // asset ID or the date are skipped before anything is created.
                string sAssetID = CyneTra.Core.Utl.StringHandling.GetFirstToken(sContent, "\t");
                if (string.IsNullOrEmpty(sAssetID)) continue;
                sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");

                string sDate = CyneTra.Core.Utl.StringHandling.GetFirstToken(sContent, "\t");
                if (string.IsNullOrEmpty(sDate)) continue;

                bool bAdd = false;
                // Looking the asset up in the list being built groups all rows of one asset into a
                // single entry, wherever those rows appear. The lookup is linear in the number of
                // assets.
                CalibrationData pCalibData = pCalibDataList.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pCalibData == null)
                {
                    // iCount is one counter shared by all assets and reset only when a new asset
                    // is first seen. No therefore runs 1, 2, 3 within an asset when its rows are
                    // contiguous; with interleaved rows it continues from the other asset's count.
                    iCount = 0;
                    pCalibData = new CalibrationData();
                    pCalibData.AssetId = sAssetID;
                    pCalibData.DataPoints = new List<CalibrationDataPoint>();
                    bAdd = true;
                }

                iCount++;
                CalibrationDataPoint pDataPoint = new CalibrationDataPoint();
                pDataPoint.Date = sDate;

                sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                pDataPoint.Time = CyneTra.Core.Utl.StringHandling.GetFirstToken(sContent, "\t");

                sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                pDataPoint.Value = StringHandling.Str2Dbl(CyneTra.Core.Utl.StringHandling.GetFirstToken(sContent, "\t"));

                sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                pDataPoint.DWF = StringHandling.Str2Dbl(CyneTra.Core.Utl.StringHandling.GetFirstToken(sContent, "\t"));

                sContent = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sContent, "\t");
                pDataPoint.WWF = StringHandling.Str2Dbl(CyneTra.Core.Utl.StringHandling.GetFirstToken(sContent, "\t"));
                // The model flow is the sum of the dry-weather and wet-weather columns: DWF 0.8
                // and WWF 0.3 give a Model value of 1.1.
                pDataPoint.Model = pDataPoint.DWF + pDataPoint.WWF;
                pDataPoint.No = iCount;

                pCalibData.DataPoints.Add(pDataPoint);
                // A new entry is added only after its first point is attached, so every
                // CalibrationData in the list has at least one point.
                if (bAdd) pCalibDataList.Add(pCalibData);
            }

            // The whole list replaces CalibData. These entries get no SewershedArea from the
            // report, and ExportInpFile writes that field into [RDII].
            CalibData = pCalibDataList;

            return true;
        }

        /// <summary>
        /// Builds the file text in memory, section by section, and writes it in one call at the
        /// end, so nothing is written when the early gauge check fails.
        /// </summary>
        public bool ExportInpFile(SWMMModelInfo pModelInfo, string sInpFile, ref string sErrMsg, bool bRTKSensitivity = false)
        {
            // sErrMsg is cleared first, so a true return always leaves it empty.
            sErrMsg = "";

            string sContent = "";
            string sValue = "";

            string sRainID = "";
            // The group named by UHGroupID supplies the rain gauge. With no such group, or a group
            // with an empty gauge, the export stops here.
            if(pModelInfo.UHGroups != null && pModelInfo.UHGroups.Count > 0)
            {
                UHGroup pGroup = pModelInfo.UHGroups.FirstOrDefault(p => p.AssetId == UHGroupID);

                if (pGroup != null) sRainID = pGroup.Raingage;
            }

            if(string.IsNullOrEmpty(sRainID))
            {
                sErrMsg = "Raingage ID of UH group is empty.";

                return false;
            }

            // The gauge's TimeSeries name selects the single model time series exported later. If
            // the gauge is not found, the name stays empty.
            string sTimeSeriesName = "";
            if (pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0)
            {
                Raingage pRaingage = pModelInfo.Raingages.FirstOrDefault(p => p.AssetId == sRainID);
                if (pRaingage != null) sTimeSeriesName = pRaingage.TimeSeries;
            }

            StringBuilder sbInpContent= new StringBuilder();
            sbInpContent.AppendLine("[TITLE]");
            sbInpContent.AppendLine();

            sbInpContent.AppendLine("[OPTIONS]");

            // Enum options are written with ToString, so the enum member names must be the
            // keywords the file expects.
            sContent = string.Format("{0}\t{1}", "FLOW_UNITS", pModelInfo.OptionSimulation.OptionGeneral.FlowUnit.ToString());
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "INFILTRATION", pModelInfo.OptionSimulation.OptionGeneral.InfilModel.ToString());
            sbInpContent.AppendLine(sContent);

            // STEADY is kept as is; DYNWAVE and any unlisted routing model are exported as
            // KINWAVE.
            sValue = "KINWAVE";
            switch (pModelInfo.OptionSimulation.OptionGeneral.RoutingModel)
            {
                case RoutingModel.STEADY:
                    sValue = "STEADY";
                    break;
                case RoutingModel.KINWAVE:
                case RoutingModel.DYNWAVE:
                    sValue = "KINWAVE";
                    break;
            }
            sContent = string.Format("{0}\t{1}", "FLOW_ROUTING", sValue);
            sbInpContent.AppendLine(sContent);

            // The offset option name is upper-cased, unlike FLOW_UNITS and INFILTRATION above,
            // which are written exactly as ToString returns them.
            sValue = pModelInfo.OptionSimulation.OptionGeneral.LinkOffsets.ToString().ToUpper();
            sContent = string.Format("{0}\t{1}", "LINK_OFFSETS", sValue);
            sbInpContent.AppendLine(sContent);

            // Values without an explicit format, like this one, go through string.Format with the
            // current culture; only the three dates pin InvariantCulture.
            sContent = string.Format("{0}\t{1}", "MIN_SLOPE", pModelInfo.OptionSimulation.OptionGeneral.MinSlope);
            sbInpContent.AppendLine(sContent);

            sValue = pModelInfo.OptionSimulation.OptionGeneral.AllowPonding ? "YES" : "NO";
            sContent = string.Format("{0}\t{1}", "ALLOW_PONDING", sValue);
            sbInpContent.AppendLine(sContent);

            sValue = pModelInfo.OptionSimulation.OptionTimeSteps.SkipSteadyFlow ? "YES" : "NO";
            sContent = string.Format("{0}\t{1}", "SKIP_STEADY_STATE", sValue);
            sbInpContent.AppendLine(sContent);


            // Dates use MM/dd/yyyy with InvariantCulture so the separators do not depend on the
            // machine's settings. Times are written exactly as stored.
            sValue = pModelInfo.OptionSimulation.OptionDates.StartDay.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            sContent = string.Format("{0}\t{1}", "START_DATE", sValue);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "START_TIME", pModelInfo.OptionSimulation.OptionDates.StartTime);
            sbInpContent.AppendLine(sContent);

            sValue = pModelInfo.OptionSimulation.OptionDates.ReportStartDay.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            sContent = string.Format("{0}\t{1}", "REPORT_START_DATE", sValue);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "REPORT_START_TIME", pModelInfo.OptionSimulation.OptionDates.ReportStartTime);
            sbInpContent.AppendLine(sContent);

            sValue = pModelInfo.OptionSimulation.OptionDates.EndDay.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            sContent = string.Format("{0}\t{1}", "END_DATE", sValue);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "END_TIME", pModelInfo.OptionSimulation.OptionDates.EndTime);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "SWEEP_START", pModelInfo.OptionSimulation.OptionDates.SweepingStart);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "SWEEP_END", pModelInfo.OptionSimulation.OptionDates.SweepingEnd);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "DRY_DAYS", pModelInfo.OptionSimulation.OptionDates.DryDays);
            sbInpContent.AppendLine(sContent);


            sContent = string.Format("{0}\t{1}", "REPORT_STEP", pModelInfo.OptionSimulation.OptionTimeSteps.ReportStep);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "WET_STEP", pModelInfo.OptionSimulation.OptionTimeSteps.WetStep);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "DRY_STEP", pModelInfo.OptionSimulation.OptionTimeSteps.DryStep);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "ROUTING_STEP", pModelInfo.OptionSimulation.OptionTimeSteps.RoutingStep);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "RULE_STEP", pModelInfo.OptionSimulation.OptionTimeSteps.RuleStep);
            sbInpContent.AppendLine(sContent);


            // Keep maps to NONE, Dampen to PARTIAL and Ignore to FULL. An unlisted value falls
            // back to PARTIAL.
            sValue = "PARTIAL";
            switch (pModelInfo.OptionSimulation.OptionDynamicWave.InertialTerms)
            {
                case InertialTerm.Keep:
                    sValue = "NONE"; break;
                case InertialTerm.Dampen:
                    sValue = "PARTIAL"; break;
                case InertialTerm.Ignore:
                    sValue = "FULL"; break;
            }
            sContent = string.Format("{0}\t{1}", "INERTIAL_DAMPING", sValue);
            sbInpContent.AppendLine(sContent);

            // Any value not listed falls back to BOTH.
            sValue = "BOTH";
            switch (pModelInfo.OptionSimulation.OptionDynamicWave.NormalFlowCriterion)
            {
                case NormalFlowCriterion.Slope:
                    sValue = "SLOPE"; break;
                case NormalFlowCriterion.Froude_Number:
                    sValue = "FROUDE"; break;
                case NormalFlowCriterion.Both:
                    sValue = "BOTH"; break;
                case NormalFlowCriterion.None:
                    sValue = "NONE"; break;
            }
            sContent = string.Format("{0}\t{1}", "NORMAL_FLOW_LIMITED", sValue);
            sbInpContent.AppendLine(sContent);

            // The force main equation keyword comes from the option object's own method rather
            // than from ToString.
            sValue = pModelInfo.OptionSimulation.OptionDynamicWave.GetFMEquationString();
            sContent = string.Format("{0}\t{1}", "FORCE_MAIN_EQUATION", sValue);
            sbInpContent.AppendLine(sContent);

            sValue = pModelInfo.OptionSimulation.OptionDynamicWave.SurchargeMethod.ToString();
            sValue = sValue.ToUpper();
            sContent = string.Format("{0}\t{1}", "SURCHARGE_METHOD", sValue);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "VARIABLE_STEP", pModelInfo.OptionSimulation.OptionDynamicWave.VariableStepAdjusted);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "LENGTHENING_STEP", pModelInfo.OptionSimulation.OptionDynamicWave.LengtheningStep);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "MIN_SURFAREA", pModelInfo.OptionSimulation.OptionDynamicWave.MinSurfArea);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "MAX_TRIALS", pModelInfo.OptionSimulation.OptionDynamicWave.MaxTrials);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "HEAD_TOLERANCE", pModelInfo.OptionSimulation.OptionDynamicWave.HeadTol);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "SYS_FLOW_TOL", pModelInfo.OptionSimulation.OptionTimeSteps.SysFlowTol);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "LAT_FLOW_TOL", pModelInfo.OptionSimulation.OptionTimeSteps.LatFlowTol);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "MINIMUM_STEP", pModelInfo.OptionSimulation.OptionDynamicWave.VariableMinStep);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "THREADS", pModelInfo.OptionSimulation.OptionDynamicWave.Threads);
            sbInpContent.AppendLine(sContent);

            // The last two options come from this object's calibration settings instead of the
            // model.
            sContent = string.Format("{0}\t{1}", "DRY_HOURS", DryHours);
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "DRY_RAINFALL", MinRainfallDepth);
            sbInpContent.AppendLine(sContent);

            sbInpContent.AppendLine();

            // The [FILES] header is written whenever the model has interface entries, even if all
            // of them have empty paths and are skipped.
            if(pModelInfo.InterfaceFiles != null && pModelInfo.InterfaceFiles.Count > 0)
            {
                sbInpContent.AppendLine("[FILES]");
                foreach(InterfaceFile pInterface in pModelInfo.InterfaceFiles)
                {
                    string sFile = pInterface.File;
                    if (string.IsNullOrEmpty(sFile)) continue;
                    // A path containing a space is wrapped in quotes unless it already has one, so
                    // it stays a single field.
                    if (sFile.IndexOf(" ") >= 0 && sFile.IndexOf("\"") < 0) sFile = "\"" + sFile + "\"";

                    sContent = string.Format("{0}\t{1}\t{2}", pInterface.Mode.ToString().ToUpper(), pInterface.FileType.ToString().ToUpper(), sFile);
                    sbInpContent.AppendLine(sContent);
                }

                sbInpContent.AppendLine();
            }

            // Only the gauge found above is written, although the header depends only on the model
            // having any gauge at all.
            if(pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0)
            {
                sbInpContent.AppendLine("[RAINGAGES]");
                foreach(Raingage pRaingage in pModelInfo.Raingages)
                {
                    if (pRaingage.AssetId != sRainID) continue;

                    // A time-series gauge names its series. Every other gauge is written as FILE
                    // with its file, station and units.
                    if (pRaingage.Datasource == RainDatasource.TIMESERIES)
                        sContent = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", pRaingage.AssetId, pRaingage.Form.ToString(), pRaingage.Interval, pRaingage.SnowCatchFactor, "TIMESERIES", pRaingage.TimeSeries);
                    else
                    {
                        string sStation = pRaingage.Station;
                        // An empty station or file is written as *. A file is quoted whenever it
                        // has no quote, whether or not it contains spaces.
                        if (string.IsNullOrEmpty(sStation)) sStation = "*";

                        string sFile = pRaingage.FileName;
                        if (string.IsNullOrEmpty(sFile))
                        {
                            sFile = "*";
                        }
                        else
                        {
                            if (sFile.IndexOf("\"") < 0)
                            {
                                sFile = "\"" + sFile + "\"";
                            }
                        }

                        sContent = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}", pRaingage.AssetId, pRaingage.Form.ToString(), pRaingage.Interval, pRaingage.SnowCatchFactor, "FILE", sFile, sStation, pRaingage.Units.ToString());
                    }

                    if (!string.IsNullOrWhiteSpace(pRaingage.Description))
                    {
                        // A description is written as a ; comment line directly above its entry;
                        // junctions follow the same pattern.
                        sbInpContent.AppendLine(";" + pRaingage.Description);
                    }
                    sbInpContent.AppendLine(sContent);
                }

                sbInpContent.AppendLine();
            }

            if(pModelInfo.Climatology != null && pModelInfo.Climatology.Temperature != null)
            {
                sbInpContent.AppendLine("[TEMPERATURE]");

                // Only the TIMESERIES and FILE types write a source line. Any other type leaves
                // the section with only the lines that follow.
                switch (pModelInfo.Climatology.Temperature.Type)
                {
                    case TempOption.TIMESERIES:
                        sContent = string.Format("{0}\t{1}", "TIMESERIES", pModelInfo.Climatology.Temperature.TimeSeries);
                        sbInpContent.AppendLine(sContent);
                        break;
                    case TempOption.FILE:
                        string sFile = pModelInfo.Climatology.Temperature.File;
                        if (string.IsNullOrEmpty(sFile))
                        {
                            sFile = "*";
                        }
                        else
                        {
                            if (sFile.IndexOf("\"") < 0)
                            {
                                sFile = "\"" + sFile + "\"";
                            }
                        }

                        // The start and the temperature unit are appended only together, and only
                        // when Start is set.
                        if (!string.IsNullOrEmpty(pModelInfo.Climatology.Temperature.Start))
                        {
                            sFile = sFile + "\t" + pModelInfo.Climatology.Temperature.Start + "\t" + pModelInfo.Climatology.Temperature.TempUnit.ToString();
                        }

                        sContent = string.Format("{0}\t{1}", "FILE", sFile);
                        sbInpContent.AppendLine(sContent);
                        break;
                }

                // A monthly option with no values writes no WINDSPEED line at all; any other
                // option writes WINDSPEED FILE.
                if (pModelInfo.Climatology.Temperature.WindSpeedOption == WindSpeedOption.MONTHLY)
                {
                    if (pModelInfo.Climatology.Temperature.WSMothlyAvg != null && pModelInfo.Climatology.Temperature.WSMothlyAvg.Length > 0) 
                    {
                        string sMonthlyAvg = string.Join("\t", pModelInfo.Climatology.Temperature.WSMothlyAvg.Select(x => x.ToString()));
                        sContent = string.Format("{0}\t{1}\t{2}", "WINDSPEED", "MONTHLY", sMonthlyAvg);
                        sbInpContent.AppendLine(sContent);
                    }
                }
                else{
                    sContent = string.Format("{0}\t{1}", "WINDSPEED", "FILE");
                    sbInpContent.AppendLine(sContent);
                } 
                

                if (pModelInfo.Climatology.Temperature.SnowMelt != null)
                {
                    SnowMelt pSnowMelt = pModelInfo.Climatology.Temperature.SnowMelt;
                    // SNOWMELT fields in this order: Stemp, ATIwt, RNM, Elev, Lat, DTLong.
                    sContent = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", "SNOWMELT", pSnowMelt.Stemp, pSnowMelt.ATIwt, pSnowMelt.RNM, pSnowMelt.Elev, pSnowMelt.Lat, pSnowMelt.DTLong);
                    sbInpContent.AppendLine(sContent);
                }

                // Each ADC line is written only for a non-empty array, with the values joined by
                // tabs.
                if(pModelInfo.Climatology.Temperature.ADCImpervious != null && pModelInfo.Climatology.Temperature.ADCImpervious.Length > 0)
                {
                    string sADCI = string.Join("\t", pModelInfo.Climatology.Temperature.ADCImpervious.Select(x => x.ToString()));
                    sContent = string.Format("{0}\t{1}\t{2}", "ADC", "IMPERVIOUS", sADCI);
                    sbInpContent.AppendLine(sContent);
                }

                if (pModelInfo.Climatology.Temperature.ADCPervious != null && pModelInfo.Climatology.Temperature.ADCPervious.Length > 0)
                {
                    string sADCP = string.Join("\t", pModelInfo.Climatology.Temperature.ADCPervious.Select(x => x.ToString()));
                    sContent = string.Format("{0}\t{1}\t{2}", "ADC", "PERVIOUS", sADCP);
                    sbInpContent.AppendLine(sContent);
                }

                sbInpContent.AppendLine();
            }

            // The header is written whenever an Adjustment object exists. Each of the four arrays
            // adds its line only if non-empty, so the section can end up with no lines.
            if (pModelInfo.Climatology != null && pModelInfo.Climatology.Adjustment != null)
            {
                sbInpContent.AppendLine("[ADJUSTMENTS]");
                if (pModelInfo.Climatology.Adjustment.Temperature != null && pModelInfo.Climatology.Adjustment.Temperature.Length > 0)
                {
                    string sTemp = string.Join("\t", pModelInfo.Climatology.Adjustment.Temperature.Select(x => x.ToString()));
                    sContent = string.Format("{0}\t{1}", "TEMPERATURE", sTemp);
                    sbInpContent.AppendLine(sContent);
                }

                if (pModelInfo.Climatology.Adjustment.Evaporation != null && pModelInfo.Climatology.Adjustment.Evaporation.Length > 0)
                {
                    string sEvap = string.Join("\t", pModelInfo.Climatology.Adjustment.Evaporation.Select(x => x.ToString()));
                    sContent = string.Format("{0}\t{1}", "EVAPORATION", sEvap);
                    sbInpContent.AppendLine(sContent);
                }

                if (pModelInfo.Climatology.Adjustment.Rainfall != null && pModelInfo.Climatology.Adjustment.Rainfall.Length > 0)
                {
                    string sRainfall = string.Join("\t", pModelInfo.Climatology.Adjustment.Rainfall.Select(x => x.ToString()));
                    sContent = string.Format("{0}\t{1}", "RAINFALL", sRainfall);
                    sbInpContent.AppendLine(sContent);
                }

                if (pModelInfo.Climatology.Adjustment.Conductivity != null && pModelInfo.Climatology.Adjustment.Conductivity.Length > 0)
                {
                    string sCond = string.Join("\t", pModelInfo.Climatology.Adjustment.Conductivity.Select(x => x.ToString()));
                    sContent = string.Format("{0}\t{1}", "CONDUCTIVITY", sCond);
                    sbInpContent.AppendLine(sContent);
                }

                sbInpContent.AppendLine();
            }

            // Only calibration assets that exist as junctions in the model are written. The header
            // appears as soon as CalibData has entries, even if none of them match.
            if(CalibData != null && CalibData.Count > 0 && pModelInfo.Junctions != null)
            {
                sbInpContent.AppendLine("[JUNCTIONS]");
                foreach(CalibrationData pCalData in CalibData)
                {
                    Junction pJunc = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pCalData.AssetId);
                    if (pJunc == null) continue;

                    // Junction row: ID, elevation, maximum depth, initial depth, surcharge depth,
                    // ponded area.
                    sContent = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", pJunc.AssetId, pJunc.Elevation, pJunc.DepthMax, pJunc.DepthInit, pJunc.DepthSur, pJunc.PondedArea);
                    if (!string.IsNullOrWhiteSpace(pJunc.Description))
                    {
                        sbInpContent.AppendLine(";" + pJunc.Description);
                    }
                    sbInpContent.AppendLine(sContent);
                }

                sbInpContent.AppendLine();
            }

            // The [RDII] header is always written, even when there are no rows.
            sbInpContent.AppendLine("[RDII]");

            if(CalibData != null && CalibData.Count > 0 && pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
            {
                foreach (CalibrationData pCalData in CalibData)
                {
                    Junction pJunc = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pCalData.AssetId);
                    if (pJunc == null) continue;

                    // A junction without an RDII inflow gets no row.
                    if (pJunc.Inflows == null || pJunc.Inflows.RDII == null) continue;

                    // The UH group comes from the junction's own RDII inflow, while the area comes
                    // from the calibration entry's SewershedArea. Only the group matching
                    // UHGroupID is written to [HYDROGRAPHS].
                    sContent = string.Format("{0}\t{1}\t{2}", pJunc.AssetId, pJunc.Inflows.RDII.UHgroup, pCalData.SewershedArea);
                    sbInpContent.AppendLine(sContent);
                }
            }
            
            sbInpContent.AppendLine();

            if(pModelInfo.UHGroups != null && pModelInfo.UHGroups.Count > 0)
            {
                sbInpContent.AppendLine("[HYDROGRAPHS]");

                // Only the group matching UHGroupID is written, and only if it has hydrographs.
                // The model's UHs are exported here, not CalibUHs.
                foreach(UHGroup pGroup in pModelInfo.UHGroups)
                {
				    if(pGroup.AssetId != UHGroupID) continue;

                    if(pGroup.UHs == null || pGroup.UHs.Count< 1)
                    {
                        continue;
                    }

                    // A group starts with a line holding its ID and gauge, followed by one line
                    // per hydrograph: group, month, term, R, T, K, Dmax, Drec, D0.
                    sContent = string.Format("{0}\t{1}", pGroup.AssetId, pGroup.Raingage);
                    sbInpContent.AppendLine(sContent);

                    foreach(UnitHydrograph pUH in pGroup.UHs)
                    {
                        sContent = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}", pGroup.AssetId, pUH.Month, pUH.Term.ToString(), pUH.R, pUH.T, pUH.K, pUH.Dmax, pUH.Drec, pUH.D0);
                        sbInpContent.AppendLine(sContent);
                    }
                }

                sbInpContent.AppendLine();
            }

            // The section appears if the model has series or there is calibration data, so a model
            // with no series still gets the measured flows.
            if((pModelInfo.TimeSeries != null && pModelInfo.TimeSeries.Count > 0) || (CalibData != null && CalibData.Count > 0))
            {
                sbInpContent.AppendLine("[TIMESERIES]");

                // A null model list is treated as empty. Of the model's series, only the one named
                // by the rain gauge is written.
                foreach(TimeSeries pTimeSeries in pModelInfo.TimeSeries ?? Enumerable.Empty<TimeSeries>())
                {
                    if (pTimeSeries.AssetId != sTimeSeriesName) continue;

                    // A series kept in a file becomes one FILE line, with the path quoted when it
                    // has no quote.
                    if(pTimeSeries.UseFile && !string.IsNullOrWhiteSpace(pTimeSeries.File))
                    {
                        string sFile = pTimeSeries.File;
                        if (string.IsNullOrEmpty(sFile))
                        {
                            sFile = "*";
                        }
                        else
                        {
                            if (sFile.IndexOf("\"") < 0) sFile = "\"" + sFile + "\"";
                        }

                        sContent = string.Format("{0}\t{1}\t{2}", pTimeSeries.AssetId, "FILE", sFile);
                        sbInpContent.AppendLine(sContent);
                    }
                    else
                    {
                        if (pTimeSeries.Values == null || pTimeSeries.Values.Count < 1)
                        {
                            continue;
                        }

                        foreach (string[] arrValue in pTimeSeries.Values)
                        {
                            // Inline rows need at least three entries. The first three are
                            // written, and shorter rows are dropped.
                            if (arrValue == null || arrValue.Length < 3) continue;
                            sContent = string.Format("{0}\t{1}\t{2}\t{3}", pTimeSeries.AssetId, arrValue[0], arrValue[1], arrValue[2]);
                            sbInpContent.AppendLine(sContent);
                        }
                    }
                }

                // Each calibration asset's measured flows are written as a time series named after
                // the asset, whether or not the model has any time series of its own.
                if (CalibData != null)
                {
                    foreach (CalibrationData pCalData in CalibData)
                    {
                        if (pCalData.DataPoints == null || pCalData.DataPoints.Count < 1)
                        {
                            continue;
                        }

                        foreach (CalibrationDataPoint pDataPoint in pCalData.DataPoints)
                        {
                            // Only the measured Value is exported for each point; DWF, WWF, Model
                            // and No are not written.
                            sContent = string.Format("{0}\t{1}\t{2}\t{3}", pCalData.AssetId, pDataPoint.Date, pDataPoint.Time, pDataPoint.Value);
                            sbInpContent.AppendLine(sContent);
                        }
                    }
                }

                sbInpContent.AppendLine();
            }

            // The header is always written, even with no calibration data.
            sbInpContent.AppendLine("[COORDINATES]");
            if(CalibData != null)
            {
                foreach (CalibrationData pCalData in CalibData)
                {
                    // Every calibration asset gets the point 1.0, 1.0, including assets with no
                    // matching junction.
                    sContent = string.Format("{0}\t{1}\t{2}", pCalData.AssetId, 1.0, 1.0);
                    sbInpContent.AppendLine(sContent);
                }
            }
            sbInpContent.AppendLine();

            // When bRTKSensitivity is true, the RTKCALIB section is left out entirely.
            if (!bRTKSensitivity)
            {
                sbInpContent.AppendLine("[RTKCALIB]");
                if (CalibData != null)
                {
                    foreach (CalibrationData pCalData in CalibData)
                    {
                        // Row: the asset ID twice, then MinRange, MaxRange, Population and
                        // Generation. With the defaults, an asset MH1 gives MH1, MH1, 40, 200, 50,
                        // 100.
                        sContent = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", pCalData.AssetId, pCalData.AssetId, this.MinRange, this.MaxRange, this.Population, this.Generation);
                        sbInpContent.AppendLine(sContent);
                    }
                }
                sbInpContent.AppendLine();
            }

            // Writes the X, Y position of the same single gauge that was written to [RAINGAGES].
            if (pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0)
            {
                sbInpContent.AppendLine("[SYMBOLS]");
                foreach (Raingage pRaingage in pModelInfo.Raingages)
                {
                    if (pRaingage.AssetId != sRainID) continue;

                    sContent = string.Format("{0}\t{1}\t{2}", pRaingage.AssetId, pRaingage.X, pRaingage.Y);
                    sbInpContent.AppendLine(sContent);
                }

                sbInpContent.AppendLine();
            }

            // The report section asks for all subcatchments, nodes and links.
            sbInpContent.AppendLine("[REPORT]");

            sContent = string.Format("{0}\t{1}", "SUBCATCHMENTS", "ALL");
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "NODES", "ALL");
            sbInpContent.AppendLine(sContent);

            sContent = string.Format("{0}\t{1}", "LINKS", "ALL");
            sbInpContent.AppendLine(sContent);

            sbInpContent.AppendLine();

            try
            {
                // WriteAllText creates the file or overwrites it in one step.
                File.WriteAllText(sInpFile, sbInpContent.ToString());
            }
            catch(Exception ex)
            {
                // Only the write is inside the try block; exceptions raised while building the
                // text reach the caller instead of setting sErrMsg.
                sErrMsg = ex.Message;

                return false;
            }

            return true;
        }
    }
}
