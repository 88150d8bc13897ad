/*
 * Keeps one zone's fireflow records and the options for a fireflow analysis, and moves data
 * between those records and tab-separated text files. CreateInputFile writes one line per active
 * target node with its demand and minimum pressure, and can add check lines for chosen junctions
 * and pipes. The four Read methods each parse a result file line by line and map the first field
 * of each line back to a record, either directly, through the "HYDRANT_" naming, or by removing
 * the "_AQUAHYD" suffix. They then fill that record's pressure, flow and critical-element fields.
 * PopulateFFRating grades each record by comparing available flow with its demand, scaled by the
 * category factors. All methods share FireflowRecords and FireflowOption, and every method except
 * the dictionary helpers replaces a null FireflowOption with a default one before reading it.
 */
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static System.Math;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Methods that need both the records and the option return false when FireflowRecords is null.
    /// Lookup dictionaries are rebuilt on each call, so they always match the current list.
    /// </summary>
    public class FireflowZoneInfo
    {

        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Records are matched to file lines by AssetId. When two records share an AssetId, only
        /// the later one in the list is reachable through GetFireflowDictionary.
        /// </summary>
        public List<FireflowRecord> FireflowRecords { get; set; }
        /// <summary>
        /// Starts as a default instance. Because the setter accepts null, each method that reads
        /// the option replaces null with a new default first.
        /// </summary>
        public FireflowOption FireflowOption { get; set; } = new FireflowOption();

        /// <summary>
        /// Builds a new AssetId-to-record map on every call. It uses the indexer rather than Add,
        /// so a duplicate AssetId does not throw: the last record with that id wins. A null list
        /// gives an empty map.
        /// </summary>
        public Dictionary<string, FireflowRecord> GetFireflowDictionary()
        {
            Dictionary<string, FireflowRecord> FireflowDict = new Dictionary<string, FireflowRecord>();
            if (FireflowRecords != null)
            {
                foreach (var firebook in FireflowRecords)
                {
                    FireflowDict[firebook.AssetId] = firebook;
                }
            }
            return FireflowDict;
        }

        /// <summary>
        /// Resets FireflowDemand to zero and then calls each record's own ClearFireflowResult. This
        /// leaves the records ready for PopulateFFRating and the Read methods to fill again. A null
        /// list is a no-op.
        /// </summary>
        public void ClearFireflowResults()
        {
            if (FireflowRecords == null) return;
            foreach(var firebok in FireflowRecords)
            {
                firebok.FireflowDemand = 0;
                firebok.ClearFireflowResult();
            }
        }

        /// <summary>
        /// Maps a junction's description to that junction's AssetId, for every non-null junction
        /// whose description contains "HYDRANT_" anywhere. CreateInputFile uses this map to turn
        /// "HYDRANT_" + record id into a model node id. If two junctions share a description, the
        /// later one in enumeration order wins.
        /// </summary>
        public Dictionary<string, string> GetJunctionHydrantDictionary(Dictionary<string, Junction> pJunctionDict)
        {
            Dictionary<string, string> junHydDic = new Dictionary<string, string>();
            if (pJunctionDict != null)
            {
                foreach (var pair in pJunctionDict)
                {
                    if (pair.Value == null) continue;
                    string sDescription = pair.Value.Description;
                    if (string.IsNullOrEmpty(sDescription) || sDescription.IndexOf("HYDRANT_") < 0) continue;
                    junHydDic[sDescription] = pair.Value.AssetId;
                }
            }
            return junHydDic;
        }

        /// <summary>
        /// Builds the reverse of GetJunctionHydrantDictionary: junction AssetId maps to the part of
        /// its description that TrimFirstToken returns after "HYDRANT_". Junctions where that
        /// result is empty are left out. For a junction J12 described "HYDRANT_H7", the first map
        /// holds "HYDRANT_H7" to "J12", and the output readers look up "J12" here to recover the
        /// record id.
        /// </summary>
        public Dictionary<string, string> GetHydrantJunctionDictionary(Dictionary<string, Junction> pJunctionDict)
        {
            Dictionary<string, string> junHydDic = new Dictionary<string, string>();
            if (pJunctionDict != null)
            {
                foreach (var pair in pJunctionDict)
                {
                    if (pair.Value == null) continue;
                    string sDescription = pair.Value.Description;
                    if (string.IsNullOrEmpty(sDescription) || sDescription.IndexOf("HYDRANT_") < 0) continue;
                    string sAssetId = StringHandling.TrimFirstToken(sDescription, "HYDRANT_");
                    if (string.IsNullOrEmpty(sAssetId)) continue;
                    junHydDic[pair.Value.AssetId] = sAssetId;
                }
            }
            return junHydDic;
        }

        /// <summary>
        /// Returns false without writing when the records or the model are missing, or when the
        /// file write throws. An empty record list still writes an empty file and returns true.
        /// Each line has three tab-separated columns: node id, demand and minimum pressure, or for
        /// check lines, id, limit and "JUNCTION" or "PIPE".
        /// </summary>
        public bool CreateInputFile(WaterModelInfo pModelInfo, string sInpFile, bool bIncludeCriticalCheck = false, HashSet<string> pNodeCheckList = null, HashSet<string> pLinkCheckList = null)
        {
            if (FireflowRecords == null) return false;
            if (pModelInfo == null) return false;
            if (FireflowOption == null) FireflowOption = new FireflowOption();
            float stdMinPressure = FireflowOption.MinPressure;
            // Junction lookup shared by the target lines and the node check lines. Records whose
            // node is absent or inactive are skipped silently rather than failing the run.
            var junDict = pModelInfo.GetJunctionDictionary();
            Dictionary<string, string> hydJuncDict = null;
            // The hydrant map is built only in hydrant mode. In every other mode the record's
            // AssetId is used directly as the junction id.
            if (FireflowOption.FireflowTarget == FireflowTarget.Hydrants)
            {
                hydJuncDict = GetJunctionHydrantDictionary(junDict);
            }
            StringBuilder strBld = new StringBuilder();
            foreach (var Firerec in FireflowRecords)
            {
                if (Firerec == null) continue;
                if (string.IsNullOrEmpty(Firerec.AssetId)) continue;
                if (FireflowOption.FireflowTarget == FireflowTarget.Hydrants)
                {
                    string sHydId = "HYDRANT_" + Firerec.AssetId;
                    string sNodeId = "";
                    // When no junction carries a matching "HYDRANT_" description, the "HYDRANT_" +
                    // AssetId name is tried as a junction id itself. If that is not a junction
                    // either, the record is skipped.
                    if (hydJuncDict != null && hydJuncDict.ContainsKey(sHydId)) sNodeId = hydJuncDict[sHydId];
                    else sNodeId = sHydId;
                    if (!junDict.ContainsKey(sNodeId)) continue;
                    if (!junDict[sNodeId].Active) continue;
                    string sLine = string.Format("{0}\t{1}\t{2}", sNodeId, Firerec.Demand, stdMinPressure);
                    strBld.AppendLine(sLine);
                }
                else
                {
                    if (!junDict.ContainsKey(Firerec.AssetId)) continue;
                    if (!junDict[Firerec.AssetId].Active) continue;
                    // With ApplyLateral, existence and Active are checked on the plain AssetId,
                    // but the line names the node AssetId + "_AQUAHYD". The Read methods strip
                    // that suffix again to find the record.
                    if (FireflowOption.ApplyLateral)
                    {
                        string sDemYellJunc = string.Format("{0}\t{1}\t{2}", Firerec.AssetId + "_AQUAHYD", Firerec.Demand, stdMinPressure);
                        strBld.AppendLine(sDemYellJunc);
                    }
                    else
                    {
                        string sLine = string.Format("{0}\t{1}\t{2}", Firerec.AssetId, Firerec.Demand, stdMinPressure);
                        strBld.AppendLine(sLine);
                    }
                }
            }
            // Check lines are written only when bIncludeCriticalCheck is set. Each set may be null
            // or empty. Ids that are empty, unknown or inactive are skipped, so the file can hold
            // fewer check lines than ids passed in.
            if (bIncludeCriticalCheck)
            {
                if (pNodeCheckList != null && pNodeCheckList.Count > 0)
                {
                    // The pressure limit for junction checks depends on ApplyMaxVelocity:
                    // LimitingPressure when it is set, otherwise MaxFlowMinPressure.
                    double dMinPress = FireflowOption.ApplyMaxVelocity ? FireflowOption.LimitingPressure : FireflowOption.MaxFlowMinPressure;
                    foreach (var sNodeId in pNodeCheckList)
                    {
                        if (string.IsNullOrEmpty(sNodeId)) continue;
                        if (!junDict.ContainsKey(sNodeId)) continue;
                        if (!junDict[sNodeId].Active) continue;
                        string sLine = string.Format("{0}\t{1}\t{2}", sNodeId, dMinPress, "JUNCTION");
                        strBld.AppendLine(sLine);
                    }
                }
                // The pipe dictionary is fetched only when critical checks are requested, and it
                // is used only for pLinkCheckList.
                var pipeDict = pModelInfo.GetPipeDictionary();
                if (pLinkCheckList != null && pLinkCheckList.Count > 0)
                {
                    // The velocity limit for pipe checks is picked by the same flag: MaxVelocity
                    // when ApplyMaxVelocity is set, otherwise LimitingVelocity.
                    double dMaxVelocity = FireflowOption.ApplyMaxVelocity ? FireflowOption.MaxVelocity : FireflowOption.LimitingVelocity;
                    foreach (var sLinkId in pLinkCheckList)
                    {
                        if (string.IsNullOrEmpty(sLinkId)) continue;
                        if (!pipeDict.ContainsKey(sLinkId)) continue;
                        if (!pipeDict[sLinkId].Active) continue;
                        string sLine = string.Format("{0}\t{1}\t{2}", sLinkId, dMaxVelocity, "PIPE");
                        strBld.AppendLine(sLine);
                    }
                }
            }
            // Any exception from the write, such as a bad path or a locked file, is swallowed and
            // reported only as false.
            try
            {
                File.WriteAllText(sInpFile, strBld.ToString());
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Copies Demand into FireflowDemand for every record, even in an extend run. Ratings are
        /// assigned only when ExtendRun is off; otherwise each record keeps whatever
        /// FireSaftyRating it already had. A null entry in the list would throw.
        /// </summary>
        public bool PopulateFFRating()
        {
            if (FireflowRecords == null) return false;
            if (FireflowOption == null) FireflowOption = new FireflowOption();
            FireflowOption option = FireflowOption;
            foreach (var FireBook in FireflowRecords)
            {
                FireBook.FireflowDemand = FireBook.Demand;
                if (option.ExtendRun) continue;
                float fAvllFlow = FireBook.FireAvailableFlow;
                // A max-flow result from ReadMaxFlowOutputFile or ReadDualConstraintOutputFile,
                // when present, takes precedence over the plain available flow.
                if (FireBook.MFFlow.HasValue) fAvllFlow = (float)FireBook.MFFlow.Value;
                // Thresholds are tested from Category1 down, and the first one met wins, so the
                // factors are expected to decrease. With demand 1000, Category1 1.2 and Category2
                // 1.0, an available flow of 1100 fails 1200, passes 1000 and rates "Good". With
                // zero demand, any non-negative flow rates "Excellent".
                if (fAvllFlow >= FireBook.FireflowDemand * option.Category1)
                {
                    FireBook.FireSaftyRating = "Excellent";
                }
                else if (fAvllFlow >= FireBook.FireflowDemand * option.Category2)
                {
                    FireBook.FireSaftyRating = "Good";
                }
                else if (fAvllFlow >= FireBook.FireflowDemand * option.Category3)
                {
                    FireBook.FireSaftyRating = "Fair";
                }
                else if (fAvllFlow >= FireBook.FireflowDemand * option.Category4)
                {
                    FireBook.FireSaftyRating = "Poor";
                }
                else
                {
                    FireBook.FireSaftyRating = "High Risk";
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the result file of an extend run. A missing file returns false with a message.
        /// Null records return false with an empty message. Any parse or IO exception returns false
        /// with the exception text, and records already updated before the failure keep their new
        /// values.
        /// </summary>
        public bool ReadExtendFFOutputFile(WaterModelInfo pModelInfo, string sFile, ref string sErrMessage)
        {
            sErrMessage = "";
            if (!File.Exists(sFile))
            {
                sErrMessage = "Output report file doesn't exist.";
                return false;
            }
            if (FireflowRecords == null) return false;
            if (FireflowOption == null) FireflowOption = new FireflowOption();
            FireflowOption option = FireflowOption;
            // Ids are resolved against this snapshot. Lines whose resolved id has no record are
            // ignored, and a later line for the same record overwrites the earlier values.
            Dictionary<string, FireflowRecord> FireflowDict = GetFireflowDictionary();
            try
            {
                Dictionary<string, string> hydJuncDict = null;
                // The model is used here only to build the hydrant map, so outside hydrant mode
                // pModelInfo is never read.
                if (FireflowOption.FireflowTarget == FireflowTarget.Hydrants)
                {
                    var junDict = pModelInfo.GetJunctionDictionary();
                    hydJuncDict = GetHydrantJunctionDictionary(junDict);
                }
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length < 1) continue;
                        // The first tab-separated field is the node id that CreateInputFile wrote.
                        // Each later field is read with GetFirstToken and then removed with
                        // TrimFirstToken, so field order in the file must match the order of these
                        // statements exactly.
                        string sId = StringHandling.GetFirstToken(line, "\t");
                        if (string.IsNullOrEmpty(sId)) continue;
                        if (option.FireflowTarget == FireflowTarget.Hydrants)
                        {
                            // An id containing "HYDRANT_" has it removed to give the record id.
                            // Otherwise a junction id is translated through the
                            // junction-to-hydrant map, and ids not in that map are kept as they
                            // are.
                            if (sId.IndexOf("HYDRANT_") >= 0)
                                sId = StringHandling.TrimFirstToken(sId, "HYDRANT_");
                            else
                            {
                                if (hydJuncDict != null && hydJuncDict.ContainsKey(sId))
                                    sId = hydJuncDict[sId];
                            }
                        }
                        else
                        {
                            if (option.ApplyLateral)
                            {
                                // Removes the "_AQUAHYD" suffix that CreateInputFile appended in
                                // lateral mode, recovering the record's AssetId.
                                sId = StringHandling.GetFirstToken(sId, "_AQUAHYD");
                            }
                        }
                        if (!FireflowDict.ContainsKey(sId)) continue;
                        FireflowRecord pFfRec = FireflowDict[sId];
                        line = StringHandling.TrimFirstToken(line, "\t");
                        // Second field: static pressure, rounded to two decimals.
                        pFfRec.StaticPressure = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"),0);
                        pFfRec.StaticPressure = (float)Round(pFfRec.StaticPressure, 2);

                        line = StringHandling.TrimFirstToken(line, "\t");
                        // Third field: available flow. The value -99999 becomes 0. In an extend
                        // run the flow is always zeroed, which matches PopulateFFRating skipping
                        // ratings for extend runs.
                        pFfRec.FireAvailableFlow = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (pFfRec.FireAvailableFlow == -99999) pFfRec.FireAvailableFlow = 0f;
                        if (option.ExtendRun) pFfRec.FireAvailableFlow = 0f;
                        
                        line = StringHandling.TrimFirstToken(line, "\t");
                        // Fourth field: residual pressure, with -99999 mapped to 0 and the result
                        // rounded to two decimals.
                        pFfRec.ResPress = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (pFfRec.ResPress == -99999) pFfRec.ResPress = 0f;
                        pFfRec.ResPress = (float)Round(pFfRec.ResPress, 2);
                        // With ReportMinResidual the line carries more fields in this order:
                        // critical junction, its pressure, a time, critical pipe, its velocity, a
                        // second time, and a final residual pressure. Each time is truncated to
                        // int before ModelUtl.GetTime formats it.
                        if (option.ReportMinResidual)
                        {
                            line = StringHandling.TrimFirstToken(line, "\t");
                            pFfRec.CJnt = StringHandling.GetFirstToken(line, "\t");
                            line = StringHandling.TrimFirstToken(line, "\t");
                            pFfRec.CPress = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                            pFfRec.CPress = (float)Round(pFfRec.CPress, 2);
                            line = StringHandling.TrimFirstToken(line, "\t");
                            float fMinPressTime = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                            pFfRec.MinPressTime = ModelUtl.GetTime((int)fMinPressTime, true);
                            line = StringHandling.TrimFirstToken(line, "\t");
                            pFfRec.CPipe = StringHandling.GetFirstToken(line, "\t");
                            line = StringHandling.TrimFirstToken(line, "\t");
                            pFfRec.CVel = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                            pFfRec.CVel = (float)Round(pFfRec.CVel, 2);
                            line = StringHandling.TrimFirstToken(line, "\t");
                            fMinPressTime = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                            pFfRec.MaxVelTime = ModelUtl.GetTime((int)fMinPressTime, true);
                            if (option.ReportMinResidual)
                            {
                                line = StringHandling.TrimFirstToken(line, "\t");
                                // The trailing residual pressure replaces the value read from the
                                // fourth field, with the same -99999 and rounding handling.
                                pFfRec.ResPress = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                                if (pFfRec.ResPress == -99999) pFfRec.ResPress = 0f;
                                pFfRec.ResPress = (float)Round(pFfRec.ResPress, 2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shares the existence checks, id resolution and error handling of ReadExtendFFOutputFile,
        /// but reads a fixed eight-field layout: id, static pressure, available flow, residual
        /// pressure, critical junction, critical pressure, critical pipe and critical velocity.
        /// </summary>
        public bool ReadOutputFile(WaterModelInfo pModelInfo, string sFile, ref string sErrMessage)
        {
            sErrMessage = "";
            if (!File.Exists(sFile))
            {
                sErrMessage = "Output report file doesn't exist.";
                return false;
            }
            if (FireflowRecords == null) return false;
            if (FireflowOption == null) FireflowOption = new FireflowOption();
            FireflowOption option = FireflowOption;
            Dictionary<string, FireflowRecord> FireflowDict = GetFireflowDictionary();
            try
            {
                Dictionary<string, string> hydJuncDict = null;
                if (FireflowOption.FireflowTarget == FireflowTarget.Hydrants)
                {
                    var junDict = pModelInfo.GetJunctionDictionary();
                    hydJuncDict = GetHydrantJunctionDictionary(junDict);
                }
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length < 1) continue;
                        string sId = StringHandling.GetFirstToken(line, "\t");
                        if (string.IsNullOrEmpty(sId)) continue;
                        if (option.FireflowTarget == FireflowTarget.Hydrants)
                        {
                            if (sId.IndexOf("HYDRANT_") >= 0)
                                sId = StringHandling.TrimFirstToken(sId, "HYDRANT_");
                            else
                            {
                                if (hydJuncDict != null && hydJuncDict.ContainsKey(sId))
                                    sId = hydJuncDict[sId];
                            }
                        }
                        else
                        {
                            if (option.ApplyLateral)
                            {
                                sId = StringHandling.GetFirstToken(sId, "_AQUAHYD");
                            }
                        }
                        if (!FireflowDict.ContainsKey(sId)) continue;
                        FireflowRecord pFfRec = FireflowDict[sId];
                        line = StringHandling.TrimFirstToken(line, "\t");
                        // Static pressure is rounded to two decimals here, while the critical
                        // pressure and velocity below are stored unrounded.
                        pFfRec.StaticPressure = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"), 0);
                        pFfRec.StaticPressure = (float)Round(pFfRec.StaticPressure, 2);

                        line = StringHandling.TrimFirstToken(line, "\t");
                        pFfRec.FireAvailableFlow = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (pFfRec.FireAvailableFlow == -99999) pFfRec.FireAvailableFlow = 0f;
                        if (option.ExtendRun) pFfRec.FireAvailableFlow = 0f;

                        line = StringHandling.TrimFirstToken(line, "\t");
                        pFfRec.ResPress = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (pFfRec.ResPress == -99999) pFfRec.ResPress = 0f;
                        pFfRec.ResPress = (float)Round(pFfRec.ResPress, 2);

                        line = StringHandling.TrimFirstToken(line, "\t");
                        // The critical ids use "***" as a placeholder, which is stored as an empty
                        // string.
                        pFfRec.CJnt = StringHandling.GetFirstToken(line, "\t");
                        if (pFfRec.CJnt == "***") pFfRec.CJnt = "";

                        line = StringHandling.TrimFirstToken(line, "\t");
                        pFfRec.CPress = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        // The critical pressure and velocity use 999999 as a placeholder, which is
                        // stored as 0. This is a different value from the -99999 used for flow and
                        // residual pressure.
                        if (pFfRec.CPress == 999999) pFfRec.CPress = 0f;

                        line = StringHandling.TrimFirstToken(line, "\t");
                        pFfRec.CPipe = StringHandling.GetFirstToken(line, "\t");
                        if (pFfRec.CPipe == "***") pFfRec.CPipe = "";
                        
                        line = StringHandling.TrimFirstToken(line, "\t");
                        pFfRec.CVel = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        // Nothing stops a record from being updated by more than one line; the
                        // last matching line in the file wins.
                        if (pFfRec.CVel == 999999) pFfRec.CVel = 0f;
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a max-flow result file whose first critical quantity is either a pipe velocity or
        /// a junction pressure, depending on ApplyMaxVelocity. The second critical quantity is the
        /// other one. Each record's MFFlow is also set here, and PopulateFFRating then prefers it
        /// over FireAvailableFlow.
        /// </summary>
        public bool ReadMaxFlowOutputFile(WaterModelInfo pModelInfo, string sFile, ref string sErrMessage)
        {
            sErrMessage = "";
            if (!File.Exists(sFile))
            {
                sErrMessage = "Output report file doesn't exist.";
                return false;
            }
            if (FireflowRecords == null) return false;
            if (FireflowOption == null) FireflowOption = new FireflowOption();
            FireflowOption option = FireflowOption;
            string sUnit = "";
            // Unlike the earlier readers, the model is dereferenced here before the try block, so
            // its unit queries run for every call.
            bool bUSUnit = pModelInfo.IsUSUnit();
            // sUnit labels LimitingValue, which reports the second constraint. With
            // ApplyMaxVelocity that constraint is pressure, so the model's pressure unit is used.
            // Otherwise it is velocity, shown as "ft/s" or "m/s" according to IsUSUnit.
            if (option.ApplyMaxVelocity)
            {
                sUnit = pModelInfo.GetPressureUnit().ToString();
            }
            else
            {
                sUnit = bUSUnit ? "ft/s" : "m/s";
            }
            Dictionary<string, FireflowRecord> FireflowDict = GetFireflowDictionary();
            try
            {
                Dictionary<string, string> hydJuncDict = null;
                if (FireflowOption.FireflowTarget == FireflowTarget.Hydrants)
                {
                    var junDict = pModelInfo.GetJunctionDictionary();
                    hydJuncDict = GetHydrantJunctionDictionary(junDict);
                }
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length < 1) continue;
                        string sId = StringHandling.GetFirstToken(line, "\t");
                        if (string.IsNullOrEmpty(sId)) continue;
                        if (option.FireflowTarget == FireflowTarget.Hydrants)
                        {
                            if (sId.IndexOf("HYDRANT_") >= 0)
                                sId = StringHandling.TrimFirstToken(sId, "HYDRANT_");
                            else
                            {
                                if (hydJuncDict != null && hydJuncDict.ContainsKey(sId))
                                    sId = hydJuncDict[sId];
                            }
                        }
                        else
                        {
                            if (option.ApplyLateral)
                            {
                                sId = StringHandling.GetFirstToken(sId, "_AQUAHYD");
                            }
                        }
                        if (!FireflowDict.ContainsKey(sId)) continue;
                        FireflowRecord pFfRec = FireflowDict[sId];
                        line = StringHandling.TrimFirstToken(line, "\t");
                        // Static pressure is stored as read, without rounding, in this reader.
                        pFfRec.StaticPressure = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));

                        line = StringHandling.TrimFirstToken(line, "\t");
                        pFfRec.FireAvailableFlow = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (pFfRec.FireAvailableFlow == -99999) pFfRec.FireAvailableFlow = 0f;
                        if (option.ExtendRun) pFfRec.FireAvailableFlow = 0f;

                        line = StringHandling.TrimFirstToken(line, "\t");
                        //CPipe or C_Joint
                        string sCPipeOrCJnt = StringHandling.GetFirstToken(line, "\t");
                        if (sCPipeOrCJnt == "***") sCPipeOrCJnt = "";
                        // With ApplyMaxVelocity the first critical id is a pipe. Otherwise it is a
                        // junction, with any "HYDRANT_" removed so it reads as a hydrant id.
                        if (option.ApplyMaxVelocity) pFfRec.CPipe = sCPipeOrCJnt;
                        else
                        {
                            if (sCPipeOrCJnt.IndexOf("HYDRANT_") >= 0)
                                sCPipeOrCJnt = StringHandling.TrimFirstToken(sCPipeOrCJnt, "HYDRANT_");
                            pFfRec.CJnt = sCPipeOrCJnt;
                        }

                        // Removes the critical-id field just read.
                        line = StringHandling.TrimFirstToken(line, "\t");

                        // Removes one further field that this reader does not store, so the next
                        // value read is the current pressure or velocity.
                        line = StringHandling.TrimFirstToken(line, "\t");
                        float fCurJuncPressOrLinkVel = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (fCurJuncPressOrLinkVel == 999999) fCurJuncPressOrLinkVel = 0f;
                        //CPress or CVel
                        if (option.ApplyMaxVelocity) pFfRec.CVel = fCurJuncPressOrLinkVel;
                        else pFfRec.CPress = fCurJuncPressOrLinkVel;

                        line = StringHandling.TrimFirstToken(line, "\t");
                        // Next field: the maximum value of the first constraint, with 999999
                        // mapped to 0. It goes to MaxFFCVel or MaxFFCPress by the same flag.
                        float fMaxFFCPresOrVel = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (fMaxFFCPresOrVel == 999999) fMaxFFCPresOrVel = 0f;
                        if (option.ApplyMaxVelocity) pFfRec.MaxFFCVel = fMaxFFCPresOrVel;
                        else pFfRec.MaxFFCPress = fMaxFFCPresOrVel;

                        line = StringHandling.TrimFirstToken(line, "\t");
                        // MFFlow is taken as parsed, with no placeholder mapping. From here on
                        // PopulateFFRating rates this record on MFFlow.
                        pFfRec.MFFlow = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));

                        line = StringHandling.TrimFirstToken(line, "\t");
                        string sCpCjId = StringHandling.GetFirstToken(line, "\t");
                        
                        line = StringHandling.TrimFirstToken(line, "\t");
                        // The second constraint's maximum and current values are rounded to two
                        // decimals. The second critical id has "***" blanked but, unlike the
                        // first, keeps any "HYDRANT_".
                        float fMaxFFCPresOrVel2 = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (fMaxFFCPresOrVel2 == 999999) fMaxFFCPresOrVel2 = 0f;
                        fMaxFFCPresOrVel2 = (float)Round(fMaxFFCPresOrVel2, 2);

                        line = StringHandling.TrimFirstToken(line, "\t");
                        string sCpCjId2 = StringHandling.GetFirstToken(line, "\t");
                        if (sCpCjId2 == "***") sCpCjId2 = "";
                        
                        line = StringHandling.TrimFirstToken(line, "\t");
                        float fCurVel = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (fCurVel == 999999) fCurVel = 0f;
                        fCurVel = (float)Round(fCurVel, 2);
                        // Fills the opposite quantity and tests its limit. For pressure, a maximum
                        // of 18.5 against a LimitingPressure of 20 gives "Yes", because pressure
                        // falling below the limit counts as exceeded. For velocity, a maximum of
                        // 3.2 against a LimitingVelocity of 3 gives "Yes", because velocity rising
                        // above the limit counts as exceeded.
                        if (option.ApplyMaxVelocity)
                        {
                            pFfRec.CJnt = sCpCjId2;
                            pFfRec.CPress = fCurVel;
                            pFfRec.MaxFFCPress = fMaxFFCPresOrVel2;
                            pFfRec.LimitingValue = option.LimitingPressure.ToString() + " " + sUnit;
                            pFfRec.LimitExceeded = (pFfRec.MaxFFCPress < option.LimitingPressure ) ? "Yes" : "No";
                        }
                        else
                        {
                            pFfRec.CPipe = sCpCjId2;
                            pFfRec.CVel = fCurVel;
                            pFfRec.MaxFFCVel = fMaxFFCPresOrVel2;
                            pFfRec.LimitingValue = option.LimitingVelocity.ToString() + " " + sUnit;
                            pFfRec.LimitExceeded = (pFfRec.MaxFFCVel > option.LimitingVelocity) ? "Yes" : "No";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same file handling as ReadMaxFlowOutputFile, but the layout is fixed rather than
        /// switched by ApplyMaxVelocity. The first critical element is always a junction with
        /// pressures, and the second is always a pipe with velocities. sUnit is computed, but this
        /// reader does not set LimitingValue or LimitExceeded.
        /// </summary>
        public bool ReadDualConstraintOutputFile(WaterModelInfo pModelInfo, string sFile, ref string sErrMessage)
        {
            sErrMessage = "";
            if (!File.Exists(sFile))
            {
                sErrMessage = "Output report file doesn't exist.";
                return false;
            }
            if (FireflowRecords == null) return false;
            if (FireflowOption == null) FireflowOption = new FireflowOption();
            FireflowOption option = FireflowOption;
            string sUnit = "";
            bool bUSUnit = pModelInfo.IsUSUnit();
            if (option.ApplyMaxVelocity)
            {
                sUnit = pModelInfo.GetPressureUnit().ToString();
            }
            else
            {
                sUnit = bUSUnit ? "ft/s" : "m/s";
            }
            Dictionary<string, FireflowRecord> FireflowDict = GetFireflowDictionary();
            try
            {
                Dictionary<string, string> hydJuncDict = null;
                if (FireflowOption.FireflowTarget == FireflowTarget.Hydrants)
                {
                    var junDict = pModelInfo.GetJunctionDictionary();
                    hydJuncDict = GetHydrantJunctionDictionary(junDict);
                }
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length < 1) continue;
                        string sId = StringHandling.GetFirstToken(line, "\t");
                        if (string.IsNullOrEmpty(sId)) continue;
                        if (option.FireflowTarget == FireflowTarget.Hydrants)
                        {
                            if (sId.IndexOf("HYDRANT_") >= 0)
                                sId = StringHandling.TrimFirstToken(sId, "HYDRANT_");
                            else
                            {
                                if (hydJuncDict != null && hydJuncDict.ContainsKey(sId))
                                    sId = hydJuncDict[sId];
                            }
                        }
                        else
                        {
                            if (option.ApplyLateral)
                            {
                                sId = StringHandling.GetFirstToken(sId, "_AQUAHYD");
                            }
                        }
                        if (!FireflowDict.ContainsKey(sId)) continue;
                        FireflowRecord pFfRec = FireflowDict[sId];

                        line = StringHandling.TrimFirstToken(line, "\t");
                        pFfRec.StaticPressure = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        
                        line = StringHandling.TrimFirstToken(line, "\t");
                        pFfRec.FireAvailableFlow = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (pFfRec.FireAvailableFlow == -99999) pFfRec.FireAvailableFlow = 0f;
                        if (option.ExtendRun) pFfRec.FireAvailableFlow = 0f;

                        line = StringHandling.TrimFirstToken(line, "\t");
                        string sCPipeOrCJnt = StringHandling.GetFirstToken(line, "\t");
                        if (sCPipeOrCJnt == "***") sCPipeOrCJnt = "";
                        // The critical junction id is blanked when it is "***" and has "HYDRANT_"
                        // removed, as in the max-flow reader.
                        if (sCPipeOrCJnt.IndexOf("HYDRANT_") >= 0)
                            sCPipeOrCJnt = StringHandling.TrimFirstToken(sCPipeOrCJnt, "HYDRANT_");
                        pFfRec.CJnt = sCPipeOrCJnt;

                        // Removes the junction-id field.
                        line = StringHandling.TrimFirstToken(line, "\t");

                        // Removes one more unused field before the current junction pressure.
                        line = StringHandling.TrimFirstToken(line, "\t");
                        float fCurJuncPressOrLinkVel = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (fCurJuncPressOrLinkVel == 999999) fCurJuncPressOrLinkVel = 0f;
                        
                        pFfRec.CPress = fCurJuncPressOrLinkVel;

                        line = StringHandling.TrimFirstToken(line, "\t");
                        // Maximum junction pressure, with 999999 mapped to 0 and left unrounded.
                        float fMaxFFCPres = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (fMaxFFCPres == 999999) fMaxFFCPres = 0f;

                        pFfRec.MaxFFCPress = fMaxFFCPres;

                        line = StringHandling.TrimFirstToken(line, "\t");
                        // MFFlow is stored as parsed, so later ratings use it instead of
                        // FireAvailableFlow.
                        pFfRec.MFFlow = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));

                        line = StringHandling.TrimFirstToken(line, "\t");
                        // The critical pipe id is stored as read, without the "***" blanking
                        // applied to the junction id.
                        string sCpCjId = StringHandling.GetFirstToken(line, "\t");
                        pFfRec.CPipe = sCpCjId;

                        // Removes the pipe-id field.
                        line = StringHandling.TrimFirstToken(line, "\t");

                        // Removes one more unused field, so the two velocity values follow.
                        line = StringHandling.TrimFirstToken(line, "\t");
                        // Both velocity fields have 999999 mapped to 0 and are rounded to two
                        // decimals before being stored on the record.
                        float fMaxFFCPresOrVel2 = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (fMaxFFCPresOrVel2 == 999999) fMaxFFCPresOrVel2 = 0f;
                        fMaxFFCPresOrVel2 = (float)Round(fMaxFFCPresOrVel2, 2);

                        line = StringHandling.TrimFirstToken(line, "\t");
                        float fCurVel = StringHandling.Str2Single(StringHandling.GetFirstToken(line, "\t"));
                        if (fCurVel == 999999) fCurVel = 0f;
                        fCurVel = (float)Round(fCurVel, 2);
                        pFfRec.CVel = fMaxFFCPresOrVel2;
                        pFfRec.MaxFFCVel = fCurVel;
                    }
                }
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
