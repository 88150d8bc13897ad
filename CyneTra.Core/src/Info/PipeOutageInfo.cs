/*
 * Sets up a pipe outage analysis and collects its results. CreateInputFile writes a tab-separated
 * text file that lists the selected pipes with the outage start and duration, followed by the
 * critical junction pressures. ReadOutputFile parses a tab-separated result file into one
 * OutagePipeInfo per pipe ID, with per-tank details, and stores the list in the given
 * PipeOutageInfo's OutagePipes. Both methods take the PipeOutageInfo to use as a parameter rather
 * than reading this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;

namespace CyneTra.Core.Info
{
    public class PipeOutageInfo
    {
        public bool TankSelection { get; set; }
        public string TankSelectionID { get; set; }
        public bool NodeSelection { get; set; }
        public string NodeSelectionID { get; set; }
        public string PipeSelectionID { get; set; }
        //Min pressure for  input file auto creation
        public double MinPressure { get; set; } = 20;
        //Outage time
        public string OutageTime { get; set; } = "00:00"; //from time 00:00 hr:min  
        public double Duration { get; set; } = 12;
        public List<OutagePipeInfo> OutagePipes { get; set; }

        /// <summary>
        /// The list is emptied in place and keeps its reference; a null list stays null.
        /// </summary>
        public void ClearResults()
        {
            if(OutagePipes != null)
                OutagePipes.Clear();
        }

        /// <summary>
        /// Returns false without writing when pOutageInfo, pPipeSelInfo or pModelInfo is null.
        /// pJunctionSelInfo may be null. The time, duration and pressure all come from pOutageInfo.
        /// </summary>
        public bool CreateInputFile(WaterModelInfo pModelInfo, PipeOutageInfo pOutageInfo, SelectionInfo pPipeSelInfo, SelectionInfo pJunctionSelInfo, string sInpFile)
        {
            if(pOutageInfo == null || pPipeSelInfo == null)
                return false;
            if (pModelInfo == null)
                return false; //valid solution info
            // Every pipe line uses this same start time in hours and the same duration.
            double dTimeInHours = ModelUtl.GetHours(pOutageInfo.OutageTime);
            var sb = new System.Text.StringBuilder();

            //#Outage Pipe ID		Time	Duration
            //P-1157			    1.00	12
            HashSet<string>? pipeIDs = pPipeSelInfo.GetAssetIDs((int)WaterAssetType.Pipe);
            if (pipeIDs != null && pModelInfo.Pipes != null)
            {
                foreach (Pipe pipe in pModelInfo.Pipes)
                {
                    if (pipeIDs.Contains(pipe.AssetId) == false)
                        continue;
                    // Numbers use the invariant culture, so the engine always reads a point.
                    string sPipeOutage = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\t{1}\t{2}", pipe.AssetId, dTimeInHours, pOutageInfo.Duration);
                    sb.AppendLine(sPipeOutage);
                }
            }
            //#Critical Junction ID	 Critical Pressure
            //J-35828		        20
            HashSet<string>? junctionIDs = null;
            if (pJunctionSelInfo != null)
                junctionIDs = pJunctionSelInfo.GetAssetIDs((int)WaterAssetType.Junction);
            // Without a junction selection, or with an empty one, a single "ALL" line is written,
            // for example "ALL\t20" with the default MinPressure, instead of per-junction lines.
            if (junctionIDs == null || junctionIDs.Count < 1)
            {
                string sPressLine = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\t{1}", "ALL", pOutageInfo.MinPressure);
                sb.AppendLine(sPressLine);
            }
            else if (pModelInfo.Junctions != null)
            {
                foreach (Junction j in pModelInfo.Junctions)
                {
                    if (junctionIDs.Contains(j.AssetId) == false)
                        continue;
                    string sPressLine = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\t{1}", j.AssetId, pOutageInfo.MinPressure);
                    sb.AppendLine(sPressLine);
                }
            }
            try
            {
                // Overwrites any existing file. Any write failure returns false with no message.
                System.IO.File.WriteAllText(sInpFile, sb.ToString());
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the pipe's tank dictionary on first use and an entry for this tank if absent.
        /// The pipe entry must already exist in pOutagePipeDict, which ReadOutputFile ensures by
        /// adding it before any tag is handled.
        /// </summary>
        private void InitTankOutageInfo(Dictionary<string, OutagePipeInfo> pOutagePipeDict, string sPipeID, string sTankID)
        {
            if(pOutagePipeDict[sPipeID].OutageTankDict == null)
                pOutagePipeDict[sPipeID].OutageTankDict = new Dictionary<string, TankOutageInfo>();
            if(!pOutagePipeDict[sPipeID].OutageTankDict.ContainsKey(sTankID))
                pOutagePipeDict[sPipeID].OutageTankDict[sTankID] = new TankOutageInfo();
            pOutagePipeDict[sPipeID].OutageTankDict[sTankID].AssetId = sTankID;
        }
        /// <summary>
        /// Each non-blank line begins with a pipe ID and a tag, followed by tag-specific
        /// tab-separated values. Values from several lines are merged into one record per pipe, and
        /// a later line with the same pipe, tag and tank overwrites earlier values. OutagePipes on
        /// pPipeOutageInfo is replaced only after the whole file has been read; on an exception it
        /// is left as it was.
        /// </summary>
        public bool ReadOutputFile(WaterModelInfo pModelInfo, PipeOutageInfo pPipeOutageInfo, SelectionInfo pTankSelInfo, string sFile, ref string sErrMessage)
        {
            sErrMessage = "";
            if (System.IO.File.Exists(sFile) == false)
            {
                sErrMessage = "Output report file doesn't exist.";
                return false;
            }
            HashSet<string>? tankIDs = null;
            // A null tank selection means tank lines are kept for every tank.
            if (pTankSelInfo != null)
                tankIDs = pTankSelInfo.GetAssetIDs((int)WaterAssetType.Tank);
            // The model's tanks are looked up here only to get each tank's MinLevel for TANKLEVEL
            // lines.
            Dictionary<string, Tank> tankDict = pModelInfo.GetTankDictionary();
            Dictionary<string, OutagePipeInfo> pOutagePipeDict = new Dictionary<string, OutagePipeInfo>();
            try
            {
                // FileShare.ReadWrite allows the file to be opened while another process still
                // holds it open for writing.
                using (System.IO.FileStream fs = new System.IO.FileStream(sFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                {
                    string? line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        //read a line of pipe status
                        line = line.Trim();
                        if (line.Length < 1)
                            continue;

                        // The line is consumed from the left: GetFirstToken reads the next
                        // tab-separated value and TrimFirstToken removes it before the next read.
                        string sPipeID = StringHandling.GetFirstToken(line, "\t");
                        if (String.IsNullOrEmpty(sPipeID))
                            continue;
                        line = StringHandling.TrimFirstToken(line, "\t");
                        string sOpTag = StringHandling.GetFirstToken(line, "\t");
                        if (String.IsNullOrEmpty(sOpTag))
                            continue;
                        //init pipe outage info
                        if (!pOutagePipeDict.ContainsKey(sPipeID))
                            pOutagePipeDict[sPipeID] = new OutagePipeInfo();
                        pOutagePipeDict[sPipeID].AssetID = sPipeID;
                        //assign pipe outage info based on operation tag
                        if (sOpTag == "TankSupplyduringOutage") //outage tank volume
                        {
                            line = StringHandling.TrimFirstToken(line, "\t");
                            string sTankID = StringHandling.GetFirstToken(line, "\t");
                            if (String.IsNullOrEmpty(sTankID))
                                continue;
                            if (tankIDs != null && !tankIDs.Contains(sTankID))
                                continue;
                            line = StringHandling.TrimFirstToken(line, "\t");
                            // The volume follows the tank ID, is parsed with 0 given as the
                            // fallback, and is rounded to three decimals before being stored as
                            // OutageVol.
                            double valume = StringHandling.Str2Dbl(StringHandling.GetFirstToken(line, "\t"), 0);
                            valume = Math.Round(valume, 3);
                            //init pipe/tank Outage info
                            InitTankOutageInfo(pOutagePipeDict, sPipeID, sTankID);
                            pOutagePipeDict[sPipeID].OutageTankDict[sTankID].OutageVol = valume;
                        }
                        else if (sOpTag == "TankEmptyingStartandEndTime")
                        {
                            // The fields read are tank ID, start time, one skipped value, and end
                            // time. The stored OutageEmpty is end minus start, clamped at 0 and
                            // rounded to two decimals. For example, a start of 1.25 and an end of
                            // 5.5 give 4.25, while an end before the start gives 0.
                            line = StringHandling.TrimFirstToken(line, "\t");
                            string sTankID = StringHandling.GetFirstToken(line, "\t");
                            if (String.IsNullOrEmpty(sTankID))
                                continue;
                            if (tankIDs != null && !tankIDs.Contains(sTankID))
                                continue;
                            line = StringHandling.TrimFirstToken(line, "\t");
                            double pipeFullTime = StringHandling.Str2Dbl(StringHandling.GetFirstToken(line, "\t"), 0);
                            pipeFullTime = Math.Round(pipeFullTime, 3);
                            // The first trim drops the start value already read and the second
                            // drops the value that follows it, so the next read takes the end
                            // time.
                            line = StringHandling.TrimFirstToken(line, "\t");
                            line = StringHandling.TrimFirstToken(line, "\t");
                            double tankEmptyTime = StringHandling.Str2Dbl(StringHandling.GetFirstToken(line, "\t"), 0);
                            pipeFullTime = tankEmptyTime - pipeFullTime;
                            if (pipeFullTime < 0)
                                pipeFullTime = 0;
                            pipeFullTime = Math.Round(pipeFullTime, 2);
                            //init pipe/tank Outage info
                            InitTankOutageInfo(pOutagePipeDict, sPipeID, sTankID);
                            pOutagePipeDict[sPipeID].OutageTankDict[sTankID].OutageEmpty = pipeFullTime;
                        }
                        else if (sOpTag == "TANKLEVEL") //empty
                        {
                            line = StringHandling.TrimFirstToken(line, "\t");
                            string sTankID = StringHandling.GetFirstToken(line, "\t");
                            if (String.IsNullOrEmpty(sTankID))
                                continue;
                            if (tankIDs != null && !tankIDs.Contains(sTankID))
                                continue;
                            // Tanks missing from the model are skipped, because their minimum
                            // level is needed.
                            if (tankDict.ContainsKey(sTankID) == false)
                                continue;
                            double minLevel = StringHandling.DBObj2Dbl(tankDict[sTankID].MinLevel);
                            line = StringHandling.TrimFirstToken(line, "\t");
                            double preLevel = StringHandling.Str2Dbl(StringHandling.GetFirstToken(line, "\t"), 0);
                            line = StringHandling.TrimFirstToken(line, "\t");
                            double postLevel = StringHandling.Str2Dbl(StringHandling.GetFirstToken(line, "\t"), 0);
                            //init pipe/tank Outage info
                            InitTankOutageInfo(pOutagePipeDict, sPipeID, sTankID);
                            pOutagePipeDict[sPipeID].OutageTankDict[sTankID].PreLevel = Math.Round(preLevel, 2);
                            pOutagePipeDict[sPipeID].OutageTankDict[sTankID].PostLevel = Math.Round(postLevel, 2);
                            // Empty is decided from the unrounded levels. For example, with
                            // MinLevel 2.0 a post level of 2.005 counts as empty, 2.02 does not,
                            // and any post level below the minimum also counts as empty.
                            pOutagePipeDict[sPipeID].OutageTankDict[sTankID].Empty = (postLevel - minLevel < 0.01) ? true : false;
                        }
                        else if (sOpTag == "LowPressureJunctionNumber")
                        {
                            // Stores the count of low-pressure junctions for this pipe; a later
                            // line for the same pipe replaces it.
                            line = StringHandling.TrimFirstToken(line, "\t");
                            int lowPressNodes = StringHandling.Str2Int(StringHandling.GetFirstToken(line, "\t"), 0);
                            pOutagePipeDict[sPipeID].LowPressNode = lowPressNodes;
                        }
                        else if (sOpTag == "MinPressure")
                        {
                            // Stores the critical junction ID and its minimum pressure, rounded to
                            // two decimals. A line without a junction ID is skipped entirely, and
                            // the last line for a pipe wins.
                            line = StringHandling.TrimFirstToken(line, "\t");
                            string sJunID = StringHandling.GetFirstToken(line, "\t");
                            if (String.IsNullOrEmpty(sJunID))
                                continue;
                            pOutagePipeDict[sPipeID].CriticalNodeID = sJunID;
                            line = StringHandling.TrimFirstToken(line, "\t");
                            double minPressure = StringHandling.Str2Dbl(StringHandling.GetFirstToken(line, "\t"), 0);
                            minPressure = Math.Round(minPressure, 2);
                            pOutagePipeDict[sPipeID].CriticalPressure = minPressure;
                        }
                    } //end while
                }
                //Return the pipe outage result to class for easy access
                pPipeOutageInfo.OutagePipes = pOutagePipeDict.Values.ToList();
            }
            catch (Exception ex)
            {
                // The exception text is returned through sErrMessage and the existing results are
                // not changed.
                sErrMessage = ex.Message;
                return false;
            }
            return true;
        }
    }
}
