/*
 * Runs a pipe outage analysis through files. CreateInputFile writes a tab-separated input of the
 * selected pipes with start hour and duration, followed by pressure threshold lines.
 * ReadOutputFile parses a tab-separated report into one OutagePipeInfo per pipe, each with nested
 * per-tank results, and stores the list on the PipeOutageInfo passed to it. ClearResults empties
 * that list. Tank and junction selections narrow which IDs are written or kept.
 */
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyneTra.Core.Info
{
    public class PipeOutageInfo
    {        
        public double MinPressure { get; set; } = 20;
        public string OutageTime { get; set; } = "00:00";
        public double Duration { get; set; } = 12;

        public bool TankSelection { get; set; }
        public string TankSelectionID { get; set; }

        public bool NodeSelection { get; set; }
        public string NodeSelectionID { get; set; }

        public string PipeSelectionID { get; set; }

        public List<OutagePipeInfo> OutagePipes { get; set; }


        /// <summary>
        /// Empties the existing list in place rather than replacing it, so every holder of the same
        /// list sees it empty; a null list stays null.
        /// </summary>
        public void ClearResults()
        {
            if (OutagePipes != null) OutagePipes.Clear();
        }

        /// <summary>
        /// Reads all settings from pOutageInfo rather than from this instance. It returns false
        /// when pOutageInfo, the pipe selection or the model is null, or when writing fails. Lines
        /// follow the model's pipe and junction order, not the selection order, and selected IDs
        /// missing from the model are left out.
        /// </summary>
        public bool CreateInputFile(WaterModelInfo pModelInfo, PipeOutageInfo pOutageInfo, SelectionInfo pPipeSelInfo, SelectionInfo pJunctionSelInfo, string sInpFile)
        {
            if (pOutageInfo == null || pPipeSelInfo == null) return false;
            if (pModelInfo == null) return false;
            // The outage start is converted to hours once and repeated on every pipe line.
            double dStartHour = ModelUtl.GetHours(pOutageInfo.OutageTime);

            StringBuilder sw = new StringBuilder();
            // Pipe IDs come from the selection called with argument 5. Each model pipe in that set
            // gives one line of ID, start hour and duration, so start hour 6 and duration 12 turn
            // pipe P1 into P1, 6 and 12 separated by tabs.
            HashSet<string> pipes = pPipeSelInfo.GetAssetIDs(5);
            if (pipes != null && pModelInfo.Pipes != null)
            {
                foreach (Pipe p in pModelInfo.Pipes)
                {
                    if (!pipes.Contains(p.AssetId)) continue; ;

                    // InvariantCulture keeps the decimal point as '.' whatever the machine locale,
                    // so 1.5 is never written as 1,5.
                    string sLine = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\t{1}\t{2}", p.AssetId, dStartHour, pOutageInfo.Duration);

                    sw.AppendLine(sLine);

                }
            }

            HashSet<string> nodes = null;
            if (pJunctionSelInfo != null) nodes = pJunctionSelInfo.GetAssetIDs(0);

            // With no junction selection, or an empty one, a single ALL line applies the minimum
            // pressure to every junction. Otherwise one line is written per selected model
            // junction, and none at all when the model has no junction list.
            if (nodes == null || nodes.Count < 1)
            {
                string sLine = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\t{1}", "ALL", pOutageInfo.MinPressure);
                sw.AppendLine(sLine);
            }
            else if (pModelInfo.Junctions != null)
            {
                foreach (Junction n in pModelInfo.Junctions)
                {
                    if (!nodes.Contains(n.AssetId)) continue;

                    string sLine = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\t{1}", n.AssetId, pOutageInfo.MinPressure);

                    sw.AppendLine(sLine);

                }

            }

            // The text is built in memory first and written in one call, which replaces any
            // existing file.
            try
            {
                System.IO.File.WriteAllText(sInpFile, sw.ToString());
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ensures the pipe entry has a tank dictionary and an entry for sTankID, then sets its
        /// AssetId. This lets the separate report lines for one pipe and tank fill the same
        /// TankOutageInfo. The pipe entry must already exist in pOutagePipeDict.
        /// </summary>
        private void InitTankOutageInfo(Dictionary<string, OutagePipeInfo> pOutagePipeDict, string sPipeID, string sTankID)
        {

            if (pOutagePipeDict[sPipeID].OutageTankDict == null)
                pOutagePipeDict[sPipeID].OutageTankDict = new Dictionary<string, TankOutageInfo>();

            if (!pOutagePipeDict[sPipeID].OutageTankDict.ContainsKey(sTankID))
                pOutagePipeDict[sPipeID].OutageTankDict[sTankID] = new TankOutageInfo();

            pOutagePipeDict[sPipeID].OutageTankDict[sTankID].AssetId = sTankID;
        }
        /// <summary>
        /// Returns false with a message when the file is missing or reading throws. Each line is
        /// read as pipe ID, attribute name, then attribute values, all tab-separated. Blank lines
        /// and lines lacking either leading field are skipped.
        /// </summary>
        public bool ReadOutputFile(WaterModelInfo pModelInfo, PipeOutageInfo pPipeOutageInfo, SelectionInfo pTankSelInfo, string sFile, ref string sErrMessage)
        {
            sErrMessage = "";

            if (!System.IO.File.Exists(sFile))
            {
                sErrMessage = "Output report file doesn't exist.";
                return false;
            }

            HashSet<string> tanks = null;
            // With a tank selection only tanks in it are recorded; with none, every tank in the
            // report is recorded.
            if (pTankSelInfo != null) tanks = pTankSelInfo.GetAssetIDs(1);
            Dictionary<string, Tank> pTankDict = pModelInfo.GetTankDictionary();
            
            Dictionary<string, OutagePipeInfo> pOutgePipeDict = new Dictionary<string, OutagePipeInfo>();

            try
            {
                // FileShare.ReadWrite lets the report be opened even while another process still
                // holds it open for writing.
                using (System.IO.FileStream fs = new System.IO.FileStream(sFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                    {
                        string sLine;
                        while ((sLine = sr.ReadLine()) != null)
                        {

                            sLine = sLine.Trim();
                            if (sLine.Length < 1) continue;

                            string sPipeID = StringHandling.GetFirstToken(sLine, "\t");
                            if (string.IsNullOrEmpty(sPipeID)) continue;

                            sLine = StringHandling.TrimFirstToken(sLine, "\t");

                            string sAttName = StringHandling.GetFirstToken(sLine, "\t");
                            if (string.IsNullOrEmpty(sAttName)) continue;

                            // An entry is created for every pipe seen with any attribute name,
                            // including names not handled below, so such a pipe appears with
                            // default values.
                            if (!pOutgePipeDict.ContainsKey(sPipeID)) pOutgePipeDict[sPipeID] = new OutagePipeInfo();
                            pOutgePipeDict[sPipeID].AssetID = sPipeID;


                            if (sAttName == "TankSupplyduringOutage")
                            {
                                // Layout: pipe, attribute, tank ID, supply volume; the volume is
                                // kept to three decimals.
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                                string sTankID = StringHandling.GetFirstToken(sLine, "\t");
                                if (string.IsNullOrEmpty(sTankID)) continue;
                                if (tanks != null && !tanks.Contains(sTankID)) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                                double dSupplyVol = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                                dSupplyVol = Math.Round(dSupplyVol, 3);

                                InitTankOutageInfo(pOutgePipeDict, sPipeID, sTankID);
                                pOutgePipeDict[sPipeID].OutageTankDict[sTankID].OutageVol = dSupplyVol;
                            }
                            else if (sAttName == "TankEmptyingStartandEndTime")
                            {
                                // Layout: pipe, attribute, tank ID, start time, one skipped
                                // column, end time. The stored value is the draining duration, end
                                // minus start, floored at 0 and rounded to two decimals; start 3.5
                                // and end 7.25 give 3.75.
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                                string sTankID = StringHandling.GetFirstToken(sLine, "\t");
                                if (string.IsNullOrEmpty(sTankID)) continue; 
                                if (tanks != null && !tanks.Contains(sTankID)) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                                double dStartTime = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                                dStartTime = Math.Round(dStartTime, 3);

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                double dEndTime = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                                dStartTime = dEndTime - dStartTime;
                                if (dStartTime < 0) dStartTime = 0;
                                dStartTime = Math.Round(dStartTime, 2);

                                InitTankOutageInfo(pOutgePipeDict, sPipeID, sTankID);                                
                                pOutgePipeDict[sPipeID].OutageTankDict[sTankID].OutageEmpty = dStartTime;
                            }
                            else if (sAttName == "TANKLEVEL")
                            {
                                // Layout: pipe, attribute, tank ID, pre-outage level, post-outage
                                // level. Tanks absent from the model's tank dictionary are skipped
                                // because their minimum level is needed.
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                string sTankID = StringHandling.GetFirstToken(sLine, "\t");
                                if (string.IsNullOrEmpty(sTankID)) continue;
                                if (tanks != null && !tanks.Contains(sTankID)) continue;
                                if (!pTankDict.ContainsKey(sTankID)) continue;
                                double dMinuLevel = StringHandling.DBObj2Dbl(pTankDict[sTankID].MinLevel);

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                double dPreLevel = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                double dPostLevel = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);


                                InitTankOutageInfo(pOutgePipeDict, sPipeID, sTankID);
                                pOutgePipeDict[sPipeID].OutageTankDict[sTankID].PreLevel = Math.Round(dPreLevel, 2);
                                pOutgePipeDict[sPipeID].OutageTankDict[sTankID].PostLevel = Math.Round(dPostLevel, 2);

                                // A tank counts as empty when its unrounded post-outage level is
                                // less than 0.01 above the minimum level. With a minimum of 1.0, a
                                // post level of 1.005 is empty and 1.02 is not.
                                pOutgePipeDict[sPipeID].OutageTankDict[sTankID].Empty = (dPostLevel - dMinuLevel) < 0.01;

                            }

                            else if (sAttName == "LowPressureJunctionNumber")
                            {
                                // Layout: pipe, attribute, count of junctions reported below the
                                // pressure threshold.
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                                int nCount = StringHandling.Str2Int((StringHandling.GetFirstToken(sLine, "\t")), 0);

                                pOutgePipeDict[sPipeID].LowPressNode = nCount;
                            }
                            else if (sAttName == "MinPressure")
                            {
                                // Layout: pipe, attribute, junction ID, pressure. These become the
                                // pipe's critical junction and its pressure rounded to two
                                // decimals. A line without a junction ID changes nothing, and a
                                // later such line for the same pipe overwrites the earlier one.
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");

                                string sNode = StringHandling.GetFirstToken(sLine, "\t");                                
                                if (string.IsNullOrEmpty(sNode)) continue;
                                pOutgePipeDict[sPipeID].CriticalNodeID = sNode;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                double dPressure = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                dPressure = Math.Round(dPressure, 2);
                                pOutgePipeDict[sPipeID].CriticalPressure = dPressure;
                            }

                        }
                    }
                }

                // Assigned only after the whole file is read, so a failure part-way leaves the
                // previous result in place.
                pPipeOutageInfo.OutagePipes = pOutgePipeDict.Values.ToList();
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }

            return true;

        }


    }
}
