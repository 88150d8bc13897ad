/*
 * Builds a complete EPANET-style text input for the model held by this partial class and writes it
 * to one file. The single method walks the model's collections in a fixed section order and
 * appends tab-separated lines to one StringBuilder: junctions, reservoirs, tanks, pipes, pumps,
 * valves, patterns, curves, controls and option groups. Optional arguments splice in scenario
 * data: fire-flow laterals, surge devices and events, calibration groups and targets, live-data
 * feeds, isolation timing and caller-built text. Most sections drop elements whose Active flag is
 * false, and bStandardInp withholds several extension keys and sections. Besides the file, the
 * only model state it changes is the quality type in one multi-trace case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water.Surge;

namespace CyneTra.Core.Water
{
    public partial class WaterModelInfo
    {
        /// <summary>
        /// Each optional argument adds output only when it is non-null or, for rMinPressure,
        /// non-negative. With the default of -1, no MINIMUM PRESSURE line is written unless the
        /// demand model is PDA. sAdditionSection, pAdditionCurve and pAdditionControl are copied
        /// verbatim, so their text must already be in final form. Returns true once the file has
        /// been written and false if File.WriteAllText throws. Exceptions raised while the text is
        /// being built propagate to the caller.
        /// </summary>
        public bool ExportEPANETInpFile(string sInpFile, StringBuilder sAdditionSection = null, StringBuilder pAdditionCurve = null, StringBuilder pAdditionControl = null, double rMinPressure = -1, bool bForceSteadState = false, FireflowZoneInfo pFFZoneInfo = null, SurgeModelInfo pSurgeModelInfo = null, CyneTra.Core.Calibration.WaterCalibrationInfo pWaterCalInfo = null, CyneTra.Core.Calibration.FireflowTestCalInfo pFireflowTestCalInfo = null, CyneTra.Core.Calibration.LiveModelInfo pLiveModelInfo = null, IsolationInfo pIsolationInfo = null, bool bStandardInp = false)
        {
            // All sections accumulate in this one buffer and nothing reaches the disk until the
            // end, so the order of the blocks below is exactly the order in the file.
            // String.Format uses the current culture, so numeric columns follow that culture's
            // decimal separator.
            StringBuilder szINP = new StringBuilder();
            // [TITLE]
            szINP.AppendLine("[TITLE]");
            // The title header is always present but left empty.
            szINP.AppendLine();

            // pFFJuncs stays null and bFFOn stays false unless the fire-flow lateral option is
            // fully set. Both hydrant loops below test the two together before touching the
            // records.
            Dictionary<string, Junction> pFFJuncs = null;
            // These lateral dimensions are read only by the lateral pipe loop, which runs only
            // after the block below has overwritten them from the zone's option.
            double rFFDiameter = 6, rFFLength = 100, rFFRoughness = 130, rFFLossCoeff = 0;
            bool bFFOn = false;
            // Laterals need every link of this chain: a zone, its option object, ApplyLateral set
            // and at least one fire-flow record. If any link is missing, no hydrant nodes or pipes
            // are written.
            if (pFFZoneInfo != null && pFFZoneInfo.FireflowOption != null && pFFZoneInfo.FireflowOption.ApplyLateral && pFFZoneInfo.FireflowRecords != null && pFFZoneInfo.FireflowRecords.Count > 0)
            {
                // Looking up by asset id lets each fire-flow record find its junction's elevation
                // and Active flag without scanning the junction list again.
                pFFJuncs = GetJunctionDictionary();
                rFFDiameter = pFFZoneInfo.FireflowOption.Diameter;
                rFFLength = pFFZoneInfo.FireflowOption.Length;
                rFFRoughness = pFFZoneInfo.FireflowOption.Roughness;
                rFFLossCoeff = pFFZoneInfo.FireflowOption.Loss;
                bFFOn = true;
            }
            // szLine is a shared scratch line reused by every section below. Each branch reassigns
            // it before appending.
            string szLine = "";


            // [JUNCTIONS]
            szINP.AppendLine("[JUNCTIONS]");
            if (Junctions != null)
            {
                // Each junction line is id, elevation, base demand and pattern. Only the first
                // demand category appears here; all ten categories, including the first, are
                // repeated in the DEMANDS section.
                foreach (Junction pItem in Junctions)
                {
                    // Inactive junctions are also skipped by DEMANDS, EMITTERS, QUALITY, SOURCES
                    // and COORDINATES, so an inactive junction leaves no trace in the file.
                    if (!pItem.Active) continue;

                    szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                        pItem.AssetId /* 0 */ , pItem.Elevation /* 1 */,
                        pItem.BaseDemand /* 2 */ , pItem.Pattern /* 3 */);

                    szINP.AppendLine(szLine);
                }

                // add firehydrant tapping point junctions
                if (bFFOn && pFFJuncs != null)
                {
                    // Every record whose asset is a known active junction gets a tapping node
                    // named with the "_AQUAHYD" suffix. The node has the parent's elevation, zero
                    // demand and an empty pattern. For example, record J10 produces node
                    // J10_AQUAHYD.
                    foreach (FireflowRecord pRecord in pFFZoneInfo.FireflowRecords)
                    {
                        // Records for unknown or inactive junctions are skipped. The lateral pipe
                        // loop applies the same two checks in the same order, so each lateral pipe
                        // written later has its end node defined here.
                        if (!pFFJuncs.ContainsKey(pRecord.AssetId)) continue;
                        if (!pFFJuncs[pRecord.AssetId].Active) continue;

                        // Nothing here removes repeats, so two records for the same junction
                        // produce two identical tapping-node lines.
                        szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                            pRecord.AssetId + "_AQUAHYD" /* 0 */ , pFFJuncs[pRecord.AssetId].Elevation/* 1 */,
                            0 /* 2 */ , ""/* 3 */);

                        szINP.AppendLine(szLine);
                    }
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [RESERVOIRS]
            szINP.AppendLine("[RESERVOIRS]");
            if (Reservoirs != null)
            {
                // Reservoir lines are id, elevation and HeadPatternId; a null or empty pattern id
                // leaves the third column blank.
                foreach (Reservoir pItem in Reservoirs)
                {
                    if (!pItem.Active) continue;

                    szLine = String.Format("{0}\t{1}\t{2}",
                        pItem.AssetId /* 0 */ , pItem.Elevation /* 1 */,
                        pItem.HeadPatternId /* 2 */);

                    szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [TANKS]
            szINP.AppendLine("[TANKS]");
            if (Tanks != null)
            {
                // Null initial, minimum and maximum levels and a null minimum volume are written
                // as 0. An empty volume curve becomes "*", and CanOverflow becomes Yes or No. For
                // example, tank T1 at elevation 100 with only InitLevel 5 and diameter 20 writes
                // T1 100 5 0 0 20 0 * No followed by its level pattern.
                foreach (Tank pItem in Tanks)
                {
                    if (!pItem.Active) continue;

                    szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}",
                        pItem.AssetId /* 0 */ , pItem.Elevation /* 1 */,
                        pItem.InitLevel == null ? 0 : pItem.InitLevel /* 2 */ ,
                        pItem.MinLevel == null ? 0 : pItem.MinLevel/* 3 */ ,
                        pItem.MaxLevel == null ? 0 : pItem.MaxLevel /* 4 */ ,
                        pItem.Diameter /* 5 */ ,
                        pItem.MinVolume == null ? 0 : pItem.MinVolume /* 6 */ ,
                        string.IsNullOrEmpty(pItem.VolumeCurveId) ? "*" : pItem.VolumeCurveId /* 7 */ ,
                        pItem.CanOverflow ? "Yes" : "No" /* 8 */ , pItem.LevelPattern /* 9 */);

                    szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [PIPES]
            szINP.AppendLine("[PIPES]");
            if (Pipes != null)
            {
                // Pipe columns are id, from node, to node, length, diameter, roughness, minor loss
                // and status. The hydrant laterals below use the same order.
                foreach (Pipe pItem in Pipes)
                {
                    if (!pItem.Active) continue;

                    // The status column is the name of InitialStatus, but a pipe flagged
                    // CheckValve always writes CV, whatever status it holds.
                    String szStatus = pItem.InitialStatus.ToString();
                    if (pItem.CheckValve) szStatus = "CV";

                    szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                        pItem.AssetId /* 0 */ , pItem.FromNodeId /* 1 */,
                        pItem.ToNodeId /* 2 */ , pItem.Length /* 3 */ ,
                        pItem.Diameter /* 4 */ , pItem.Roughness /* 5 */ ,
                        pItem.MinorLoss /* 6 */ , szStatus /* 7 */);

                    szINP.AppendLine(szLine);
                }

                // add firehydrant lateral pipes
                if (bFFOn && pFFJuncs != null)
                {
                    // Each lateral is named with the "_AQUAHYDLAT" suffix and runs from the parent
                    // junction to its "_AQUAHYD" node. It uses the zone's length, diameter,
                    // roughness and loss and is always Open. For example, J10 gives pipe
                    // J10_AQUAHYDLAT from J10 to J10_AQUAHYD.
                    foreach (FireflowRecord pRecord in pFFZoneInfo.FireflowRecords)
                    {
                        if (!pFFJuncs.ContainsKey(pRecord.AssetId)) continue;
                        if (!pFFJuncs[pRecord.AssetId].Active) continue;

                        szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                            pRecord.AssetId + "_AQUAHYDLAT" /* 0 */ , pRecord.AssetId /* 1 */,
                            pRecord.AssetId + "_AQUAHYD" /* 2 */ , rFFLength /* 3 */ ,
                            rFFDiameter /* 4 */ , rFFRoughness /* 5 */ ,
                            rFFLossCoeff /* 6 */ , "Open" /* 7 */);

                        szINP.AppendLine(szLine);
                    }
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [PUMPS]
            szINP.AppendLine("[PUMPS]");
            if (Pumps != null)
            {
                // The group dictionary exists only during auto calibration. Any pump found in it
                // has its speed replaced by the single shared PumpValue, so all grouped pumps get
                // the same speed.
                Dictionary<string, CyneTra.Core.Calibration.PumpGroup> pDic = null;
                if (pWaterCalInfo != null && pWaterCalInfo.AutoCalibration)
                    pDic = pWaterCalInfo.GetPumpGroupDictionary();

                foreach (Pump pItem in Pumps)
                {
                    if (!pItem.Active) continue;
                    // Pumps without an id are skipped. This also keeps a null key away from
                    // Dictionary.ContainsKey, which throws on null.
                    if (string.IsNullOrEmpty(pItem.AssetId)) continue;

                    // The fourth column is built from space-separated keyword/value pairs in the
                    // order HEAD, POWER, SPEED, PATTERN, each added only when set. For example,
                    // curve C1, power 0, speed 0.9 and pattern PT give HEAD C1 SPEED 0.9 PATTERN
                    // PT.
                    string szInfo = "";
                    if (!string.IsNullOrEmpty(pItem.PumpCurveId)) szInfo = "HEAD " + pItem.PumpCurveId;
                    float _SpeedSetting = pItem.SpeedSetting;
                    if (pDic != null && pDic.ContainsKey(pItem.AssetId))
                    {
                        _SpeedSetting = (float)pWaterCalInfo.PumpValue;
                    }
                    if (pItem.Power > 0) szInfo = szInfo + (string.IsNullOrEmpty(szInfo) ? "" : " ") + "POWER " + pItem.Power.ToString();
                    if (_SpeedSetting > 0) szInfo = szInfo + (string.IsNullOrEmpty(szInfo) ? "" : " ") + "SPEED " + _SpeedSetting.ToString();
                    if (!string.IsNullOrEmpty(pItem.SpeedPatternId)) szInfo = szInfo + (string.IsNullOrEmpty(szInfo) ? "" : " ") + "PATTERN " + pItem.SpeedPatternId;

                    // A pump with none of the four values set still gets a line, with an empty
                    // fourth column.
                    szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                        pItem.AssetId /* 0 */ , pItem.FromNodeId /* 1 */,
                        pItem.ToNodeId /* 2 */ , szInfo /* 3 */);

                    szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [VALVES]
            szINP.AppendLine("[VALVES]");
            if (Valves != null)
            {
                // This mirrors the pump case. During auto calibration, a TCV found in a
                // calibration valve group takes the shared ValveValue as its setting.
                Dictionary<string, CyneTra.Core.Calibration.ValveGroup> pDic = null;
                if (pWaterCalInfo != null && pWaterCalInfo.AutoCalibration)
                    pDic = pWaterCalInfo.GetValveGroupDictionary();

                foreach (Valve pItem in Valves)
                {
                    if (!pItem.Active) continue;
                    if (string.IsNullOrEmpty(pItem.AssetId)) continue;

                    // Column layouts depend on the valve type. PCV puts the valve curve after the
                    // minor loss, and GPV puts the curve where the setting would go. FCV and PSV
                    // end with Pattern, PRV ends with a pattern or a curve, and TCV ends with the
                    // curve. Any other type stops at the minor loss.
                    if (pItem.ValveType == ValveType.PCV)
                        szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                            pItem.AssetId /* 0 */ , pItem.FromNodeId /* 1 */,
                            pItem.ToNodeId /* 2 */ , pItem.Diameter /* 3 */ ,
                            pItem.ValveType.ToString() /* 4 */ , pItem.InitialSetting /* 5 */,
                            pItem.MinorLoss /* 6 */ , pItem.ValveCurveId /* 7 */);
                    else if (pItem.ValveType == ValveType.GPV)
                        szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}",
                            pItem.AssetId /* 0 */ , pItem.FromNodeId /* 1 */,
                            pItem.ToNodeId /* 2 */ , pItem.Diameter /* 3 */ ,
                            pItem.ValveType.ToString() /* 4 */ , pItem.ValveCurveId /* 5 */,
                            pItem.MinorLoss /* 6 */);
                    else if (pItem.ValveType == ValveType.FCV || pItem.ValveType == ValveType.PSV)
                        szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                            pItem.AssetId /* 0 */ , pItem.FromNodeId /* 1 */,
                            pItem.ToNodeId /* 2 */ , pItem.Diameter /* 3 */ ,
                            pItem.ValveType.ToString() /* 4 */ , pItem.InitialSetting /* 5 */,
                            pItem.MinorLoss /* 6 */ , pItem.Pattern /* 7 */);
                    else if (pItem.ValveType == ValveType.PRV)
                    {
                        // For a PRV, a non-empty Pattern takes precedence over ValveCurveId in the
                        // eighth column; with neither set, the column is empty.
                        string value = !string.IsNullOrEmpty(pItem.Pattern) ? pItem.Pattern : pItem.ValveCurveId;
                        szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                            pItem.AssetId /* 0 */ , pItem.FromNodeId /* 1 */,
                            pItem.ToNodeId /* 2 */ , pItem.Diameter /* 3 */ ,
                            pItem.ValveType.ToString() /* 4 */ , pItem.InitialSetting /* 5 */,
                            pItem.MinorLoss /* 6 */ , value /* 7 */);
                    }
                    else if (pItem.ValveType == ValveType.TCV)
                    {
                        // A null InitialSetting formats as an empty column. The calibration value
                        // replaces it only for valves found in the group dictionary.
                        float? setting = pItem.InitialSetting;
                        if (pDic != null && pDic.ContainsKey(pItem.AssetId))
                        {
                            setting = (float)pWaterCalInfo.ValveValue;
                        }

                        szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                            pItem.AssetId /* 0 */ , pItem.FromNodeId /* 1 */,
                            pItem.ToNodeId /* 2 */ , pItem.Diameter /* 3 */ ,
                            pItem.ValveType.ToString() /* 4 */ , setting /* 5 */,
                            pItem.MinorLoss /* 6 */ , pItem.ValveCurveId /* 7 */);
                    }
                    else
                        szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}",
                            pItem.AssetId /* 0 */ , pItem.FromNodeId /* 1 */,
                            pItem.ToNodeId /* 2 */ , pItem.Diameter /* 3 */ ,
                            pItem.ValveType.ToString() /* 4 */ , pItem.InitialSetting /* 5 */,
                            pItem.MinorLoss /* 6 */);

                    // Exactly one layout is chosen per valve, so each active valve with an id
                    // produces exactly one line.
                    szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [TAGS] - go with a empty
            szINP.AppendLine("[TAGS]");
            // The TAGS header is always written, with no entries.
            szINP.AppendLine();

            // [DEMANDS]
            szINP.AppendLine("[DEMANDS]");
            if (Junctions != null)
            {
                foreach (Junction pItem in Junctions)
                {
                    if (!pItem.Active) continue;

                    // Ten demand categories are checked in turn. Each becomes its own line when
                    // its demand is non-zero or its pattern is not blank, so a zero demand with a
                    // pattern still gets a line. For example, Demand2 0 with Pattern2 P2 writes J1
                    // 0 P2.
                    if (pItem.BaseDemand != 0 || !String.IsNullOrWhiteSpace(pItem.Pattern))
                    {
                        string szName = "";
                        // Only the first category carries a name. It is appended after a semicolon
                        // so that it trails the line as a comment.
                        if (!String.IsNullOrWhiteSpace(pItem.BaseDemandName)) szName = ";" + pItem.BaseDemandName;
                        szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                            pItem.AssetId /* 0 */ , pItem.BaseDemand /* 1 */,
                            pItem.Pattern /* 2 */ , szName /* 3 */);

                        szINP.AppendLine(szLine);
                    }

                    // Categories two to ten have no name column, only id, demand and pattern.
                    if (pItem.Demand2 != 0 || !String.IsNullOrWhiteSpace(pItem.Pattern2))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.AssetId /* 0 */ , pItem.Demand2 /* 1 */,
                            pItem.Pattern2 /* 2 */);

                        szINP.AppendLine(szLine);
                    }

                    if (pItem.Demand3 != 0 || !String.IsNullOrWhiteSpace(pItem.Pattern3))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.AssetId /* 0 */ , pItem.Demand3 /* 1 */,
                            pItem.Pattern3 /* 2 */);

                        szINP.AppendLine(szLine);
                    }

                    if (pItem.Demand4 != 0 || !String.IsNullOrWhiteSpace(pItem.Pattern4))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.AssetId /* 0 */ , pItem.Demand4 /* 1 */,
                            pItem.Pattern4 /* 2 */);

                        szINP.AppendLine(szLine);
                    }

                    if (pItem.Demand5 != 0 || !String.IsNullOrWhiteSpace(pItem.Pattern5))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.AssetId /* 0 */ , pItem.Demand5 /* 1 */,
                            pItem.Pattern5 /* 2 */);

                        szINP.AppendLine(szLine);
                    }

                    if (pItem.Demand6 != 0 || !String.IsNullOrWhiteSpace(pItem.Pattern6))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.AssetId /* 0 */ , pItem.Demand6 /* 1 */,
                            pItem.Pattern6 /* 2 */);

                        szINP.AppendLine(szLine);
                    }

                    if (pItem.Demand7 != 0 || !String.IsNullOrWhiteSpace(pItem.Pattern7))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.AssetId /* 0 */ , pItem.Demand7 /* 1 */,
                            pItem.Pattern7 /* 2 */);

                        szINP.AppendLine(szLine);
                    }

                    if (pItem.Demand8 != 0 || !String.IsNullOrWhiteSpace(pItem.Pattern8))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.AssetId /* 0 */ , pItem.Demand8 /* 1 */,
                            pItem.Pattern8 /* 2 */);

                        szINP.AppendLine(szLine);
                    }

                    if (pItem.Demand9 != 0 || !String.IsNullOrWhiteSpace(pItem.Pattern9))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.AssetId /* 0 */ , pItem.Demand9 /* 1 */,
                            pItem.Pattern9 /* 2 */);

                        szINP.AppendLine(szLine);
                    }

                    if (pItem.Demand10 != 0 || !String.IsNullOrWhiteSpace(pItem.Pattern10))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.AssetId /* 0 */ , pItem.Demand10 /* 1 */,
                            pItem.Pattern10 /* 2 */);

                        szINP.AppendLine(szLine);
                    }
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [STATUS]
            szINP.AppendLine("[STATUS]");
            if (Pumps != null)
            {
                foreach (Pump pItem in Pumps)
                {
                    if (!pItem.Active) continue;

                    // An Open pump with zero speed writes nothing. An Open pump with a non-zero
                    // speed writes that speed as its status, and any other status writes its enum
                    // name. For example, Open at 0.8 gives P1 0.8.
                    float rSpeedSetting = (float)pItem.SpeedSetting;

                    if (pItem.InitialStatus == Common.LinkStatus.Open && Math.Abs(rSpeedSetting) == 0.0f) continue;

                    String szStatus = pItem.InitialStatus.ToString();
                    if (pItem.InitialStatus == Common.LinkStatus.Open && Math.Abs(rSpeedSetting) > 0.0f) szStatus = rSpeedSetting.ToString();
                    // Any line whose status text is still Open is dropped, so an open pump never
                    // appears here.
                    if (szStatus == "Open") continue;

                    szLine = String.Format("{0}\t{1}",
                        pItem.AssetId /* 0 */, szStatus /* 1 */);

                    szINP.AppendLine(szLine);
                }
            }
            if (Valves != null)
            {
                foreach (Valve pItem in Valves)
                {
                    if (!pItem.Active) continue;

                    // Valves with no status, or with status None, are left out of STATUS entirely.
                    if (!pItem.InitialStatus.HasValue || pItem.InitialStatus.Value == ValveStatus.None) continue;

                    float _setting = 0;

                    // A missing InitialSetting counts as 0 in the checks below.
                    if (pItem.InitialSetting.HasValue)
                        _setting = (float)pItem.InitialSetting.Value;

                    // An Open GPV is omitted when it has a curve or a non-zero setting. FCV, TCV,
                    // PRV and PSV are always listed once they have a status. Every other type is
                    // omitted only when it is Open with a non-zero setting. For example, an Open
                    // PCV with setting 0 is written, while one with setting 50 is not.
                    if (pItem.ValveType == ValveType.GPV)
                    {
                        if (pItem.InitialStatus.Value == ValveStatus.Open && !string.IsNullOrEmpty(pItem.ValveCurveId)) continue;
                        else if (pItem.InitialStatus.Value == ValveStatus.Open && Math.Abs(_setting) > 0.0f) continue;
                    }
                    else if (!(pItem.ValveType == ValveType.FCV || pItem.ValveType == ValveType.TCV
                         || pItem.ValveType == ValveType.PRV || pItem.ValveType == ValveType.PSV))
                    {
                        if (pItem.InitialStatus.Value == ValveStatus.Open && Math.Abs(_setting) > 0.0f) continue;
                    }

                    // ToString on the nullable enum returns the name of the value it holds; nulls
                    // were already excluded above.
                    String szStatus = pItem.InitialStatus.ToString();

                    szLine = String.Format("{0}\t{1}",
                        pItem.AssetId /* 0 */, szStatus /* 1 */);

                    szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [PATTERNS]
            szINP.AppendLine("[PATTERNS]");
            if (Patterns != null)
            {
                foreach (Pattern pItem in Patterns)
                {
                    // Values are written six per line, and each line restarts with the pattern id.
                    // For example, 14 values give lines of 6, 6 and 2. Exactly 12 values give two
                    // lines and no empty tail, because rCount returns to 0.
                    int rCount = 0;
                    szLine = pItem.ID;
                    // Patterns with null Values are skipped. An empty array writes nothing, since
                    // rCount never rises above 0.
                    if (pItem.Values == null) continue;

                    for (int i = 0; i < pItem.Values.Length; i++)
                    {
                        szLine = szLine + "\t" + pItem.Values[i];
                        if (++rCount > 5)
                        {
                            szINP.AppendLine(szLine);
                            szLine = pItem.ID;
                            rCount = 0;
                        }
                    }

                    if (rCount > 0 && !String.IsNullOrEmpty(szLine)) szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [CURVES]
            szINP.AppendLine("[CURVES]");
            if (Curves != null)
            {
                foreach (Curve pItem in Curves)
                {
                    // Each curve point becomes one line of id, x and y, read from indices 0 and 1
                    // of that point's array. Curves with null Values are skipped.
                    if (pItem.Values == null) continue;

                    for (int i = 0; i < pItem.Values.Length; i++)
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.ID /* 0 */ , pItem.Values[i][0] /* 1 */,
                            pItem.Values[i][1] /* 2 */);
                        szINP.AppendLine(szLine);
                    }
                }
            }

            // The caller's curve lines are appended under the same CURVES header without
            // reformatting, before the blank line that closes the section.
            if (pAdditionCurve != null)
                szINP.Append(pAdditionCurve);

            // Make New Line
            szINP.AppendLine();
            

            // [CONTROLS]
            bool hasVS = sAdditionSection != null && Pumps != null;

            szINP.AppendLine("[CONTROLS]");
            if (Controls != null && Controls.Count > 0)
            {
                // A control is kept only when its AssetId maps to true in this link dictionary.
                // Ids that are missing or map to false are skipped, as are controls with no id.
                Dictionary<string, bool> pLinkStatus = GetLinkStatusDictionary();
                foreach (var cItem in Controls)
                {
                    if (string.IsNullOrEmpty(cItem.AssetId)) continue;

                    if (!pLinkStatus.ContainsKey(cItem.AssetId)) continue;

                    if (!pLinkStatus[cItem.AssetId]) continue;

                    if (hasVS)
                    {
                        // Controls that target fixed-pressure pumps are dropped here. Those pumps
                        // appear later in the VSPUMPS section when HasVSPumps returns true.
                        if (Pumps.Any(p => p.AssetId == cItem.AssetId && p.FixedPressurePump)) continue;
                    }

                    // Each control renders its own statement text; an empty result writes nothing.
                    string szStatement = cItem.GetStatement();
                    if (!string.IsNullOrEmpty(szStatement))
                    {
                        szINP.AppendLine(szStatement);
                    }
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [EVENTCONTROLS]
            if (pAdditionControl != null)
            {
                // The EVENTCONTROLS section exists only when control text is passed in. The text
                // is copied as given and followed by a blank line.
                szINP.AppendLine("[EVENTCONTROLS]");
                szINP.Append(pAdditionControl);
                szINP.AppendLine();
            }

            // [RULES]
            szINP.AppendLine("[RULES]");
            // The RULES header is always written. Any rule text follows after a blank line,
            // verbatim.
            if (!string.IsNullOrWhiteSpace(RuleBasedControls))
            {
                szINP.AppendLine();
                szINP.Append(RuleBasedControls);
            }

            // Make New Line
            szINP.AppendLine();
                      

            // [ENERGY]
            szINP.AppendLine("[ENERGY]");
            // The global efficiency, price and demand-charge lines are always written. The
            // demand-charge line carries both the charge and its pattern, which may be empty.
            szLine = String.Format("{0}\t{1}", "Global Efficiency", OptionEnergy.GlobalPumpEfficiency);
            szINP.AppendLine(szLine);

            szLine = String.Format("{0}\t{1}", "Global Price", OptionEnergy.GlobalEnergyPrice);
            szINP.AppendLine(szLine);

            // The global price pattern line appears only when a price pattern id is set.
            if (!string.IsNullOrEmpty(OptionEnergy.PricePatternId))
            {
                szLine = String.Format("{0}\t{1}", "Global Pattern", OptionEnergy.PricePatternId);
                szINP.AppendLine(szLine);
            }
            szLine = String.Format("{0}\t{1}\t{2}", "Demand Charge", OptionEnergy.DemandCharge, OptionEnergy.DemandChargePattern);
            szINP.AppendLine(szLine);

            if (Pumps != null)
            {
                foreach (Pump pItem in Pumps)
                {
                    if (!pItem.Active) continue;

                    // Each active pump can add up to three separate lines of the form Pump id
                    // keyword value. Efficiency and Pattern appear when their ids are set, and
                    // Price only when the price is above zero.
                    if (!String.IsNullOrEmpty(pItem.EfficCurveId))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                            "Pump" /* 0 */ , pItem.AssetId /* 1 */,
                            "Efficiency" /* 2 */ , pItem.EfficCurveId /* 3 */);

                        szINP.AppendLine(szLine);
                    }
                    if (pItem.EnergyPrice > 0.0f)
                    {
                        szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                            "Pump" /* 0 */ , pItem.AssetId /* 1 */,
                            "Price" /* 2 */ , pItem.EnergyPrice /* 3 */);

                        szINP.AppendLine(szLine);
                    }

                    if (!String.IsNullOrEmpty(pItem.EnergyPatternId))
                    {
                        szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                            "Pump" /* 0 */ , pItem.AssetId /* 1 */,
                            "Pattern" /* 2 */ , pItem.EnergyPatternId /* 3 */);

                        szINP.AppendLine(szLine);
                    }
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [EMITTERS]
            szINP.AppendLine("[EMITTERS]");
            // Only active junctions with a positive emitter coefficient are listed; zero or
            // negative coefficients write nothing.
            foreach (Junction pItem in Junctions)
            {
                if (!pItem.Active) continue;

                if (pItem.EmitFlowCoeff > 0)
                {
                    szLine = String.Format("{0}\t{1}",
                        pItem.AssetId /* 0 */ , pItem.EmitFlowCoeff /* 1 */);

                    szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [QUALITY]
            szINP.AppendLine("[QUALITY]");
            if (Junctions != null)
            {
                foreach (Junction pItem in Junctions)
                {
                    if (!pItem.Active) continue;

                    // QUALITY covers junctions, then reservoirs, then tanks. A line is written
                    // wherever InitQuality is not null, so a stored zero is still written.
                    if (pItem.InitQuality != null)
                    {
                        szLine = String.Format("{0}\t{1}",
                            pItem.AssetId /* 0 */ , pItem.InitQuality /* 1 */);
                        szINP.AppendLine(szLine);
                    }
                }
            }
            if (Reservoirs != null)
            {
                foreach (Reservoir pItem in Reservoirs)
                {
                    if (!pItem.Active) continue;

                    if (pItem.InitQuality != null)
                    {
                        szLine = String.Format("{0}\t{1}",
                            pItem.AssetId /* 0 */ , pItem.InitQuality /* 1 */);
                        szINP.AppendLine(szLine);
                    }
                }
            }
            if (Tanks != null)
            {
                foreach (Tank pItem in Tanks)
                {
                    if (!pItem.Active) continue;

                    if (Tanks != null && pItem.InitQuality != null)
                    {
                        szLine = String.Format("{0}\t{1}",
                            pItem.AssetId /* 0 */ , pItem.InitQuality /* 1 */);
                        szINP.AppendLine(szLine);
                    }
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [SOURCES]
            szINP.AppendLine("[SOURCES]");
            if (Junctions != null)
            {
                foreach (Junction pItem in Junctions)
                {
                    if (!pItem.Active) continue;

                    // A source line needs a value. A zero value with no pattern is dropped, while
                    // a zero value with a pattern is kept. The type column is the SourceType enum
                    // name in upper case.
                    if (pItem.SourceQuality == null || !pItem.SourceQuality.HasValue)
                        continue;

                    if (pItem.SourceQuality == 0 && String.IsNullOrEmpty(pItem.SourcePatternId))
                        continue;

                    szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                        pItem.AssetId /* 0 */ , pItem.SourceType.ToString().ToUpper() /* 1 */,
                        pItem.SourceQuality /* 2 */ , pItem.SourcePatternId /* 3 */);

                    szINP.AppendLine(szLine);
                }
            }

            if (Reservoirs != null)
            {
                foreach (Reservoir pItem in Reservoirs)
                {
                    if (!pItem.Active) continue;

                    // Reservoir sources follow the same rules as junction sources.
                    if (pItem.SourceQuality == null || !pItem.SourceQuality.HasValue) continue;

                    if (pItem.SourceQuality == 0 && String.IsNullOrEmpty(pItem.SourcePatternId)) continue;

                    szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                        pItem.AssetId /* 0 */ , pItem.SourceType.ToString().ToUpper() /* 1 */,
                        pItem.SourceQuality /* 2 */ , pItem.SourcePatternId /* 3 */);

                    szINP.AppendLine(szLine);
                }
            }
            if (Tanks != null)
            {
                foreach (Tank pItem in Tanks)
                {
                    if (!pItem.Active) continue;

                    // Tank sources follow the same rules as junction sources.
                    if (pItem.SourceQuality == null || !pItem.SourceQuality.HasValue) continue;

                    if (pItem.SourceQuality == 0 && String.IsNullOrEmpty(pItem.SourcePatternId)) continue;

                    szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                        pItem.AssetId /* 0 */ , pItem.SourceType.ToString().ToUpper() /* 1 */,
                        pItem.SourceQuality /* 2 */ , pItem.SourcePatternId /* 3 */);

                    szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [REACTIONS]
            szINP.AppendLine("[REACTIONS]");
            // All seven global reaction lines are always written, with values taken from
            // OptionReaction as stored.
            szLine = String.Format("{0}\t{1}", "Order Bulk", OptionReaction.BulkOrder);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Order Tank", OptionReaction.TankOrder);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Order Wall", OptionReaction.WallOrder);
            szINP.AppendLine(szLine);

            szLine = String.Format("{0}\t{1}", "Global Bulk", OptionReaction.GlobalBulk);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Global Wall", OptionReaction.GlobalWall);
            szINP.AppendLine(szLine);

            szLine = String.Format("{0}\t{1}", "Limiting Potensial", OptionReaction.Concenlimit);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Roughness Correlation", OptionReaction.WallCoeffCorrelation);
            szINP.AppendLine(szLine);

            // Tank BULK lines and pipe BULK and WALL lines are written only for non-null, non-zero
            // coefficients. Both pipe loops sit inside this tank-list null check, so pipe
            // coefficients appear only when the tank list exists.
            if (Tanks != null)
            {
                foreach (Tank pItem in Tanks)
                {
                    if (!pItem.Active) continue;

                    if (pItem.BulkReactionCoeff == null || pItem.BulkReactionCoeff == 0.0f) continue;

                    szLine = String.Format("{0}\t{1}\t{2}",
                        "TANK", pItem.AssetId /* 1 */,
                        pItem.BulkReactionCoeff /* 2 */);
                    szINP.AppendLine(szLine);
                }

                // The first pipe pass writes every BULK line. The second pass writes every WALL
                // line, so all bulk entries come before all wall entries.
                foreach (Pipe pItem in Pipes)
                {
                    if (!pItem.Active) continue;

                    if (pItem.BulkCoeff == null || pItem.BulkCoeff == 0.0f) continue;

                    szLine = String.Format("{0}\t{1}\t{2}",
                        "BULK", pItem.AssetId /* 1 */,
                        pItem.BulkCoeff /* 2 */);
                    szINP.AppendLine(szLine);
                }

                foreach (Pipe pItem in Pipes)
                {
                    if (!pItem.Active) continue;

                    if (pItem.WallCoeff == null || pItem.WallCoeff == 0.0f) continue;

                    szLine = String.Format("{0}\t{1}\t{2}",
                        "WALL", pItem.AssetId /* 1 */,
                        pItem.WallCoeff /* 2 */);
                    szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [MIXING]
            szINP.AppendLine("[MIXING]");
            if (Tanks != null)
            {
                foreach (Tank pItem in Tanks)
                {
                    if (!pItem.Active) continue;

                    // Two_Comp writes 2COMP plus the mixing fraction. Every other model writes its
                    // enum name in upper case, with no fraction.
                    if (pItem.MixingModel == MixType.Two_Comp)
                    {
                        szLine = String.Format("{0}\t{1}\t{2}",
                            pItem.AssetId /* 0 */ , "2COMP" /* 1 */,
                            pItem.MixingFraction /* 2 */);
                        szINP.AppendLine(szLine);
                    }
                    else
                    {
                        szLine = String.Format("{0}\t{1}",
                            pItem.AssetId /* 0 */ , pItem.MixingModel.ToString().ToUpper() /* 1 */);
                        szINP.AppendLine(szLine);
                    }
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [TIMES]
            szINP.AppendLine("[TIMES]");
            // Duration is chosen in this order. A forced steady state, or a fire-flow test
            // calibration that is steady-state with boundary conditions, writes 0. Next, a live
            // model with a hotstart path writes its own duration. Otherwise the model's duration
            // is used.
            if (bForceSteadState)
                szLine = String.Format("{0}\t{1}", "Duration", 0);
            else if (pFireflowTestCalInfo != null && pFireflowTestCalInfo.SteadyState && pFireflowTestCalInfo.ApplyBoundaryCondition)
                szLine = String.Format("{0}\t{1}", "Duration", 0);
            else if (pLiveModelInfo != null && !string.IsNullOrEmpty(pLiveModelInfo.HotstartFilePath))
                szLine = String.Format("{0}\t{1}", "Duration", pLiveModelInfo.Duration);
            else
                szLine = String.Format("{0}\t{1}", "Duration", OptionTime.Duration);

            szINP.AppendLine(szLine);

            // The remaining time steps and start times come from OptionTime. The start clock time
            // comes from its GetStartClockTime method.
            szLine = String.Format("{0}\t{1}", "Hydraulic Timestep", OptionTime.HydraulicStep);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Quality Timestep", OptionTime.QualStep);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Pattern Timestep", OptionTime.PatternStep);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Pattern Start", OptionTime.PatternStart);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Report Timestep", OptionTime.ReportStep);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Report Start", OptionTime.ReportStart);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Start ClockTime", OptionTime.GetStartClockTime());
            szINP.AppendLine(szLine);
            // Statistic is always written as the None value in upper case.
            szLine = String.Format("{0}\t{1}", "Statistic", StatisticType.None.ToString().ToUpper());
            szINP.AppendLine(szLine);

            // EVENTSTART is written only for an isolation run that has an outage time.
            if (pIsolationInfo != null && !string.IsNullOrEmpty(pIsolationInfo.OutageTime))
            {
                szLine = String.Format("{0}\t{1}", "EVENTSTART", pIsolationInfo.OutageTime);
                szINP.AppendLine(szLine);
            }

            // Fire-flow start and duration are written whenever a fire-flow option exists, even
            // without laterals. An empty start becomes 00:00.
            if (pFFZoneInfo != null && pFFZoneInfo.FireflowOption != null)
            {
                string szFFStart = pFFZoneInfo.FireflowOption.StartTime;
                if (String.IsNullOrEmpty(szFFStart)) szFFStart = "00:00";
                szLine = String.Format("{0}\t{1}", "FIREFLOWSTART", szFFStart);
                szINP.AppendLine(szLine);

                // A positive Duration is multiplied by 3600 and truncated to an integer for
                // ModelUtl.GetTime. For example, 1.5 becomes 5400 and 0.25 becomes 900. Zero or
                // less keeps 00:00.
                string szFFDuration = "00:00";
                if (pFFZoneInfo.FireflowOption.Duration > 0)
                    szFFDuration = ModelUtl.GetTime((int)(pFFZoneInfo.FireflowOption.Duration * 3600), true);
                szLine = String.Format("{0}\t{1}", "FIREFLOWDURA", szFFDuration);
                szINP.AppendLine(szLine);
            }

            // Surge duration and start are added only when surge options exist.
            if (pSurgeModelInfo != null && pSurgeModelInfo.Options != null)
            {
                szLine = String.Format("{0}\t{1}", "SURGEDURATION", pSurgeModelInfo.Options.Duration);
                szINP.AppendLine(szLine);
                szLine = String.Format("{0}\t{1}", "SURGESTART", pSurgeModelInfo.Options.Start);
                szINP.AppendLine(szLine);
            }

            // Make New Line
            szINP.AppendLine();

            // [REPORT]
            szINP.AppendLine("[REPORT]");
            // Status is FULL when FullStatusReport is set, otherwise Yes. Summary is always No and
            // Page is always 0.
            szLine = String.Format("{0}\t{1}", "Status", OptionHydraulic.FullStatusReport ? "FULL" : "Yes");
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Summary", "No");
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Page", 0);
            szINP.AppendLine(szLine);

            // Make New Line
            szINP.AppendLine();

            // [OPTIONS]
            szINP.AppendLine("[OPTIONS]");
            // Units is the FlowUnit enum name, written unchanged.
            szLine = String.Format("{0}\t{1}", "Units", OptionHydraulic.FlowUnit.ToString());
            szINP.AppendLine(szLine);

            // Any head-loss model other than the three listed falls back to H-W.
            String szHeadModel = "H-W";
            switch (OptionHydraulic.HeadlossModel)
            {
                case HeadLossType.Hazen_Williams:
                    szHeadModel = "H-W";
                    break;
                case HeadLossType.Darcy_Weisbach:
                    szHeadModel = "D-W";
                    break;
                case HeadLossType.Chezy_Manning:
                    szHeadModel = "C-M";
                    break;
            }
            szLine = String.Format("{0}\t{1}", "Headloss", szHeadModel);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Specify Gravity", OptionHydraulic.SpecificGravity);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Viscosity", OptionHydraulic.SpecificViscosity);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Trials", OptionHydraulic.MaxTrials);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "Accuracy", OptionHydraulic.Accuracy);
            szINP.AppendLine(szLine);

            // CHECKFREQ, MAXCHECK, DAMPLIMIT
            szLine = String.Format("{0}\t{1}", "CHECKFREQ", OptionHydraulic.CheckFrequency);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "MAXCHECK", OptionHydraulic.MaxTrialCheck);
            szINP.AppendLine(szLine);
            szLine = String.Format("{0}\t{1}", "DAMPLIMIT", OptionHydraulic.DampLimit);
            szINP.AppendLine(szLine);

            // Only Continue writes Continue 10; every other value writes the Stop name.
            String szContinue = Unbalanced.Stop.ToString();
            if (OptionHydraulic.Unbalanced == Unbalanced.Continue)
                szContinue = OptionHydraulic.Unbalanced.ToString() + " 10";
            szLine = String.Format("{0}\t{1}", "Unbalanced", szContinue);
            szINP.AppendLine(szLine);
            // aTraceId is filled only in the multi-trace branch below.
            List<string> aTraceId = null;
            szLine = String.Format("{0}\t{1}", "Pattern", OptionHydraulic.DefaultDemandPatternId);
            szINP.AppendLine(szLine);

            szLine = String.Format("{0}\t{1}", "Demand Multiplier", OptionHydraulic.DemandMultiplier);
            szINP.AppendLine(szLine);

            szLine = String.Format("{0}\t{1}", "Emitter Exponent", OptionHydraulic.EmitterExponent);
            szINP.AppendLine(szLine);

            // The quality line is built by type. None and Age carry the unit. Trace uses the first
            // id of the comma-separated TraceNodeId. Multi_Trace writes Trace with the first id,
            // or None when the list is empty. Any other type writes CHEMICAL with the quality name
            // and unit.
            if (OptionQuality.QualityType == QualType.None)
                szLine = String.Format("{0}\t{1}", "Quality",
                    "None " + OptionQuality.QualityUnit);
            else if (OptionQuality.QualityType == QualType.Age)
                szLine = String.Format("{0}\t{1}", "Quality",
                    "Age " + OptionQuality.QualityUnit);
            else if (OptionQuality.QualityType == QualType.Trace)
            {
                String szSourceId = StringHandling.GetFirstToken(OptionQuality.TraceNodeId, ",");
                szLine = String.Format("{0}\t{1}", "Quality",
                    OptionQuality.QualityType.ToString() + " " + szSourceId);
            }
            else if (OptionQuality.QualityType == QualType.Multi_Trace)
            {
                aTraceId = StringHandling.Str2List(OptionQuality.TraceNodeId, ",");
                if (aTraceId == null || aTraceId.Count < 1)
                {
                    szLine = String.Format("{0}\t{1}", "Quality", "None " + OptionQuality.QualityUnit);
                }
                else
                {
                    // Only the first id of a multi-trace list is written to the file.
                    szLine = String.Format("{0}\t{1}", "Quality", QualType.Trace.ToString() + " " + aTraceId[0]);

                    if (aTraceId.Count < 2)
                    {
                        // With a single trace id, the model's own QualityType is switched to
                        // Trace. This change persists after the export.
                        OptionQuality.QualityType = QualType.Trace;
                    }
                }
            }
            else
                szLine = String.Format("{0}\t{1}\t{2}", "Quality",
                    "CHEMICAL" /*Chlorine/Chloramines//Trihalomethanes/VOC*/,
                    OptionQuality.QualityName + " " + OptionQuality.QualityUnit);
            szINP.AppendLine(szLine);

            szLine = String.Format("{0}\t{1}", "Diffusivity", OptionQuality.SpecificDiffusivity);
            szINP.AppendLine(szLine);

            szLine = String.Format("{0}\t{1}", "Tolerance", OptionHydraulic.Tolerance);
            szINP.AppendLine(szLine);

            // PDA writes all four pressure-dependent lines. Otherwise a non-negative rMinPressure
            // writes only MINIMUM PRESSURE, and the default -1 writes nothing.
            if (OptionHydraulic.DemandModel == DemandModel.PDA)
            {
                szLine = String.Format("{0}\t{1}", "DEMAND MODEL", "PDA");
                szINP.AppendLine(szLine);
                szLine = String.Format("{0}\t{1}", "MINIMUM PRESSURE", OptionHydraulic.MinPressure);
                szINP.AppendLine(szLine);
                szLine = String.Format("{0}\t{1}", "REQUIRED PRESSURE", OptionHydraulic.RequiredPressure);
                szINP.AppendLine(szLine);
                szLine = String.Format("{0}\t{1}", "PRESSURE EXPONENT", OptionHydraulic.PressureExponent);
                szINP.AppendLine(szLine);
            }
            else if (rMinPressure >= 0)
            {
                szLine = String.Format("{0}\t{1}", "MINIMUM PRESSURE", rMinPressure);
                szINP.AppendLine(szLine);
            }

            PressureUnit nPressureUnit = OptionHydraulic.PressureUnit;
            // A PRESSURE line is written unless the flow unit's ordinal is below 5 with psi, or 5
            // or above with m. ft maps to FEET and m to METERS; any other unit writes its enum
            // name in upper case.
            bool bSI = ((int)OptionHydraulic.FlowUnit < 5);
            if (!(bSI && nPressureUnit == PressureUnit.psi) && !(!bSI && nPressureUnit == PressureUnit.m))
            {
                String szUnitPres = nPressureUnit.ToString().ToUpper();
                if (nPressureUnit == PressureUnit.ft)
                    szUnitPres = "FEET";
                else if (nPressureUnit == PressureUnit.m)
                    szUnitPres = "METERS";
                szLine = String.Format("{0}\t{1}", "PRESSURE", szUnitPres);
                szINP.AppendLine(szLine);
            }

            // The hydraulics and quality file options apply only when no live model is given.
            // Their paths come from replacing ".inp" in the output name, so model.inp gives
            // model.hyd and model.wqf. string.Replace is case-sensitive and replaces every
            // occurrence.
            if (pLiveModelInfo == null)
            {
                string szHydFile = sInpFile.Replace(".inp", ".hyd");
                // USE needs the file to exist already; otherwise no HYDRAULICS line is written.
                // SAVE is written regardless.
                if (OptionHydraulic.UseOrSaveHydFile == HydFileType.USE)
                {
                    if (File.Exists(szHydFile))
                    {
                        szLine = String.Format("{0}\t{1}\t\"{2}\"", "HYDRAULICS", "USE", szHydFile);
                        szINP.AppendLine(szLine);
                    }
                }
                else if (OptionHydraulic.UseOrSaveHydFile == HydFileType.SAVE)
                {
                    szLine = String.Format("{0}\t{1}\t\"{2}\"", "HYDRAULICS", "SAVE", szHydFile);
                    szINP.AppendLine(szLine);
                }

                // A configured hotstart file path takes the place of the derived .wqf path.
                string szQualityFile = sInpFile.Replace(".inp", ".wqf");
                if (!string.IsNullOrEmpty(OptionQuality.HotstartFile))
                    szQualityFile = OptionQuality.HotstartFile;

                // SAVE is written unconditionally. USE and USE_SAVE are written only when the
                // quality file already exists.
                if (OptionQuality.HotstartOption == HotstartOption.SAVE)
                {
                    szLine = String.Format("{0}\t{1}\t\"{2}\"", "WATERQUAL", "SAVE", szQualityFile);
                    szINP.AppendLine(szLine);
                }
                else if (OptionQuality.HotstartOption == HotstartOption.USE)
                {
                    if (File.Exists(szQualityFile))
                    {
                        szLine = String.Format("{0}\t{1}\t\"{2}\"", "WATERQUAL", "USE", szQualityFile);
                        szINP.AppendLine(szLine);
                    }
                }
                else if (OptionQuality.HotstartOption == HotstartOption.USE_SAVE)
                {
                    if (File.Exists(szQualityFile))
                    {
                        szLine = String.Format("{0}\t{1}\t\"{2}\"", "WATERQUAL", "USE_SAVE", szQualityFile);
                        szINP.AppendLine(szLine);
                    }
                }
            }

            // NODEMANDIFDISCONNECTED is an extension key, so it is left out when standard output
            // is requested.
            if (OptionHydraulic.ExcludeIsolatedDmd && !bStandardInp)
            {
                szLine = String.Format("{0}\t{1}", "NODEMANDIFDISCONNECTED", "Yes");
                szINP.AppendLine(szLine);
            }


            // For a live run, the same hotstart path is written twice, once for SAVE and once for
            // USE.
            if (pLiveModelInfo != null && !string.IsNullOrEmpty(pLiveModelInfo.HotstartFilePath))
            {
                szLine = String.Format("{0}\t{1}\t\"{2}\"", "HOTSTART", "SAVE", pLiveModelInfo.HotstartFilePath);
                szINP.AppendLine(szLine);

                szLine = String.Format("{0}\t{1}\t\"{2}\"", "HOTSTART", "USE", pLiveModelInfo.HotstartFilePath);
                szINP.AppendLine(szLine);
            }

            if (pSurgeModelInfo != null && pSurgeModelInfo.Options != null)
            {
                // The surge option lines appear only when surge options exist.
                szLine = String.Format("{0}\t{1}", "WAVESPEED", pSurgeModelInfo.Options.PipeWaveSpeed);
                szINP.AppendLine(szLine);
                szLine = String.Format("{0}\t{1}", "CAVITATIONHEAD", pSurgeModelInfo.Options.CavitationHead);
                szINP.AppendLine(szLine);
                szLine = String.Format("{0}\t{1}", "SURGEMINLEN", pSurgeModelInfo.Options.MinPipeLength);
                szINP.AppendLine(szLine);
                szLine = String.Format("{0}\t{1}", "SURGEVALVELOSS", pSurgeModelInfo.Options.ValveLoss);
                szINP.AppendLine(szLine);
                szLine = String.Format("{0}\t{1}", "SURGEMAXTIMESTEP", pSurgeModelInfo.Options.MaxTimeStep);
                szINP.AppendLine(szLine);

                // POWER is the default pump curve function; only Quadratic switches it.
                // AIRCOMPRESSIBLE is always Yes.
                string _szPumpCurveFunction = "POWER";
                if (pSurgeModelInfo.Options.PumpCurveFunction == SurgePumpCurveFunctionType.Quadratic)
                    _szPumpCurveFunction = "QUADRATIC";
                szLine = String.Format("{0}\t{1}", "SURGEPUMPCURVE", _szPumpCurveFunction);
                szINP.AppendLine(szLine);

                szLine = String.Format("{0}\t{1}", "AIRCOMPRESSIBLE", "Yes");
                szINP.AppendLine(szLine);

                szLine = String.Format("{0}\t{1}", "SURGEINTRUSIONC", pSurgeModelInfo.Options.Intrusion);
                szINP.AppendLine(szLine);

            }

            // Water calibration takes precedence over fire-flow test calibration. The
            // RoughnessGroup count is written even when it is 0.
            if (pWaterCalInfo != null)
            {
                int rGroupCount = 0;
                if (pWaterCalInfo.RoughnessGroups != null) rGroupCount = pWaterCalInfo.RoughnessGroups.Count;
                szLine = String.Format("{0}\t{1}", "RoughnessGroup", rGroupCount);
                szINP.AppendLine(szLine);

                // Auto calibration writes GENERATION, POPULATION and GAACCURACY. Manual
                // calibration writes the pump and valve group counts instead.
                if (pWaterCalInfo.AutoCalibration)
                {
                    szLine = String.Format("{0}\t{1}", "GENERATION", pWaterCalInfo.Options.AutoCalGeneration);
                    szINP.AppendLine(szLine);
                    szLine = String.Format("{0}\t{1}", "POPULATION", pWaterCalInfo.Options.AutoCalPopulation);
                    szINP.AppendLine(szLine);
                    szLine = String.Format("{0}\t{1}", "GAACCURACY", pWaterCalInfo.Options.AutoCalDeviation);
                    szINP.AppendLine(szLine);
                }
                else
                {
                    rGroupCount = 0;
                    if (pWaterCalInfo.PumpGroups != null) rGroupCount = pWaterCalInfo.PumpGroups.Count;
                    szLine = String.Format("{0}\t{1}", "PUMPSPEEDGROUP", rGroupCount);
                    szINP.AppendLine(szLine);

                    rGroupCount = 0;
                    if (pWaterCalInfo.ValveGroups != null) rGroupCount = pWaterCalInfo.ValveGroups.Count;
                    szLine = String.Format("{0}\t{1}", "VALVELOSSGROUP", rGroupCount);
                    szINP.AppendLine(szLine);
                }
            }
            else if (pFireflowTestCalInfo != null && pFireflowTestCalInfo.AssetGroupInfo != null)
            {
                // Fire-flow test calibration writes only the roughness group count and, under auto
                // calibration, the same three search settings.
                int rGroupCount = 0;
                if (pFireflowTestCalInfo.AssetGroupInfo.RoughnessGroups != null) rGroupCount = pFireflowTestCalInfo.AssetGroupInfo.RoughnessGroups.Count;
                szLine = String.Format("{0}\t{1}", "RoughnessGroup", rGroupCount);
                szINP.AppendLine(szLine);
                if (pFireflowTestCalInfo.AutoCalibration)
                {
                    szLine = String.Format("{0}\t{1}", "GENERATION", pFireflowTestCalInfo.Options.AutoCalGeneration);
                    szINP.AppendLine(szLine);
                    szLine = String.Format("{0}\t{1}", "POPULATION", pFireflowTestCalInfo.Options.AutoCalPopulation);
                    szINP.AppendLine(szLine);
                    szLine = String.Format("{0}\t{1}", "GAACCURACY", pFireflowTestCalInfo.Options.AutoCalDeviation);
                    szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [COORDINATES]
            szINP.AppendLine("[COORDINATES]");
            // Coordinates cover junctions, reservoirs and tanks only. The hydrant tapping nodes
            // added earlier get no coordinate line.
            if (Junctions != null)
            {
                foreach (Junction pItem in Junctions)
                {
                    if (!pItem.Active) continue;

                    szLine = String.Format("{0}\t{1}\t{2}",
                        pItem.AssetId /* 0 */ , pItem.X /* 1 */,
                        pItem.Y /* 2 */);
                    szINP.AppendLine(szLine);
                }
            }
            if (Reservoirs != null)
            {
                foreach (Reservoir pItem in Reservoirs)
                {
                    if (!pItem.Active) continue;

                    szLine = String.Format("{0}\t{1}\t{2}",
                        pItem.AssetId /* 0 */ , pItem.X /* 1 */,
                        pItem.Y /* 2 */);
                    szINP.AppendLine(szLine);
                }
            }
            if (Tanks != null)
            {
                foreach (Tank pItem in Tanks)
                {
                    if (!pItem.Active) continue;

                    szLine = String.Format("{0}\t{1}\t{2}",
                        pItem.AssetId /* 0 */ , pItem.X /* 1 */,
                        pItem.Y /* 2 */);
                    szINP.AppendLine(szLine);
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [VERTICES]
            szINP.AppendLine("[VERTICES]");
            if (Pipes != null)
            {
                foreach (Pipe pItem in Pipes)
                {
                    if (!pItem.Active) continue;

                    if (pItem.Points == null) continue;
                    List<Vertix> vertices = pItem.Points;
                    // Only interior points are written; the first and last points are skipped. A
                    // list of 4 points writes indices 1 and 2, and lists of two or fewer points
                    // write nothing.
                    for (int i = 1; i < vertices.Count - 1; i++)
                    {
                        szLine = String.Format("{0}\t{1}\t{2}", pItem.AssetId, vertices[i].X, vertices[i].Y);
                        szINP.AppendLine(szLine);
                    }
                }
            }

            if (Pumps != null)
            {
                foreach (Pump pItem in Pumps)
                {
                    if (!pItem.Active) continue;

                    if (pItem.Points == null) continue;
                    List<Vertix> vertices = pItem.Points;
                    // Pump vertices use the same interior-only rule as pipes.
                    for (int i = 1; i < vertices.Count - 1; i++)
                    {
                        szLine = String.Format("{0}\t{1}\t{2}", pItem.AssetId, vertices[i].X, vertices[i].Y);
                        szINP.AppendLine(szLine);
                    }
                }
            }

            if (Valves != null)
            {
                foreach (Valve pItem in Valves)
                {
                    if (!pItem.Active) continue;

                    if (pItem.Points == null) continue;
                    List<Vertix> vertices = pItem.Points;
                    // Valve vertices use the same interior-only rule as pipes.
                    for (int i = 1; i < vertices.Count - 1; i++)
                    {
                        szLine = String.Format("{0}\t{1}\t{2}", pItem.AssetId, vertices[i].X, vertices[i].Y);
                        szINP.AppendLine(szLine);
                    }
                }
            }

            // Make New Line
            szINP.AppendLine();

            // [LABELS] - empty
            szINP.AppendLine("[LABELS]");
            // LABELS and BACKDROP are always written empty.
            szINP.AppendLine();

            // [BACKDROP] - empty
            szINP.AppendLine("[BACKDROP]");
            szINP.AppendLine();



            // VSPUMPS needs HasVSPumps to return true and non-standard output. Only active
            // fixed-pressure pumps are listed.
            if (HasVSPumps() && !bStandardInp)
            {
                szINP.AppendLine("[VSPUMPS]");

                foreach (Pump p in Pumps)
                {
                    if (!p.Active) continue;
                    if (p.FixedPressurePump)
                    {
                        // An empty TargetNode falls back to the pump's ToNodeId. When both are
                        // blank, the pump is skipped.
                        string szTargetNode = p.TargetNode;
                        if (string.IsNullOrWhiteSpace(szTargetNode))
                        {
                            szTargetNode = p.ToNodeId;
                        }
                        if (string.IsNullOrWhiteSpace(szTargetNode))
                        {
                            continue;
                        }
                        // A positive Parallel value adds a PARALLEL n column. For example, P1 J5
                        // 40 PARALLEL 2.
                        if (p.Parallel > 0)
                            szLine = String.Format("{0}\t{1}\t{2}\tPARALLEL {3}", p.AssetId, szTargetNode, p.TargetPressure, p.Parallel);
                        else
                            szLine = String.Format("{0}\t{1}\t{2}", p.AssetId, szTargetNode, p.TargetPressure);

                        szINP.AppendLine(szLine);
                    }
                }
                szINP.AppendLine();
            }

            // Additional Values
            if (sAdditionSection != null)
            {
                // The caller's text is appended as is, after VSPUMPS and before any
                // CONTINUOUSPATTERNS section, so it has to carry its own headers and blank lines.
                szINP.Append(sAdditionSection);
            }

            if (Patterns != null && Patterns.Count > 0 && !bStandardInp)
            {
                // Each pattern of type Continuous is listed with YES, skipping empty ids. The
                // section is left out when no such pattern exists or for standard output.
                var patterns = Patterns.Where(p => p.Type == PatternType.Continuous).ToList();
                if (patterns != null && patterns.Count > 0)
                {
                    szINP.AppendLine("[CONTINUOUSPATTERNS]");

                    foreach (var p in patterns)
                    {
                        if (string.IsNullOrEmpty(p.ID)) continue;
                        szLine = String.Format("{0}\t{1}", p.ID, "YES");
                        szINP.AppendLine(szLine);
                    }

                    szINP.AppendLine();
                }
            }

            // surge
            if (pSurgeModelInfo != null)
            {
                // WAVESPEED lists a speed per pipe; entries with no id are skipped.
                if (pSurgeModelInfo.PipeWaveSpeeds != null && pSurgeModelInfo.PipeWaveSpeeds.Count > 0)
                {
                    szINP.AppendLine("[WAVESPEED]");

                    foreach (PipeWaveSpeed pItem in pSurgeModelInfo.PipeWaveSpeeds)
                    {
                        if (string.IsNullOrEmpty(pItem.AssetID)) continue;

                        szLine = String.Format("{0}\t{1}", pItem.AssetID, pItem.Speed);
                        szINP.AppendLine(szLine);
                    }

                    // Make New Line
                    szINP.AppendLine();
                }

                if (pSurgeModelInfo.SurgeTanks != null && pSurgeModelInfo.SurgeTanks.Count > 0)
                {
                    szINP.AppendLine("[SURGEDEVICE]");

                    foreach (SurgeTank pItem in pSurgeModelInfo.SurgeTanks)
                    {
                        // Inactive devices and devices without an id write nothing.
                        if (!pItem.Active) continue;

                        if (string.IsNullOrEmpty(pItem.AssetID)) continue;

                        // The defaults OPENTANK, "*****" and VERTICAL hold unless the type branch
                        // changes them. Only closed and bladder tanks take their shape. Only the
                        // four tank types take a non-empty volume curve.
                        String szType = "OPENTANK";
                        String szCurveValue = "*****";
                        String szShape = "VERTICAL";

                        if (pItem.Type == SurgeTankType.Open_Tank)
                        {
                            szType = "OPENTANK";
                            if (!string.IsNullOrEmpty(pItem.VolumeCurveId))
                                szCurveValue = pItem.VolumeCurveId;
                        }
                        else if (pItem.Type == SurgeTankType.One_Way_Tank)
                        {
                            szType = "ONEWAYTANK";
                            if (!string.IsNullOrEmpty(pItem.VolumeCurveId))
                                szCurveValue = pItem.VolumeCurveId;
                        }
                        else if (pItem.Type == SurgeTankType.Closed_Tank)
                        {
                            szType = "CLOSETANK";
                            szShape = pItem.TankShape.ToString().ToUpper();
                            if (!string.IsNullOrEmpty(pItem.VolumeCurveId))
                                szCurveValue = pItem.VolumeCurveId;
                        }
                        else if (pItem.Type == SurgeTankType.Bladder_Tank)
                        {
                            szType = "BLADDERTANK";
                            szShape = pItem.TankShape.ToString().ToUpper();
                            if (!string.IsNullOrEmpty(pItem.VolumeCurveId))
                                szCurveValue = pItem.VolumeCurveId;
                        }
                        else if (pItem.Type == SurgeTankType.Air_Valve || pItem.Type == SurgeTankType.Air_Valve_3Stage)
                            szType = "AIRVALVE";
                        else if (pItem.Type == SurgeTankType.PRV)
                            szType = "PRV";
                        else if (pItem.Type == SurgeTankType.SAV)
                            szType = "SAV";
                        else if (pItem.Type == SurgeTankType.HSAV)
                            szType = "HSAV";
                        else if (pItem.Type == SurgeTankType.ESAV)
                            szType = "ESAV";
                        else if (pItem.Type == SurgeTankType.Rupture_Disk)
                            szType = "RUPTUREDISK";

                        // A zero or negative minor loss is written as 0.1. For example, -2 gives
                        // 0.1, while 0.5 stays 0.5.
                        double _Minorloss = pItem.Minorloss;
                        if (_Minorloss <= 0) _Minorloss = 0.1;

                        // Each device type has its own fixed column layout. The columns are
                        // positional, so their order here defines the record.
                        if (pItem.Type == SurgeTankType.PRV || pItem.Type == SurgeTankType.SAV)
                        {
                            // PRV/SAV
                            string szNode = pItem.NodeID;
                            // When NodeID is empty, the device's own AssetID is used as its node.
                            if (string.IsNullOrEmpty(szNode)) szNode = pItem.AssetID;
                            // PRV and SAV share one layout: node, open, close and external
                            // pressures, open and close times, open duration, loss and the two
                            // diameters.
                            szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}",
                                    pItem.AssetID /*0*/, szType /*1*/, szNode /*2*/, pItem.OpenPressure /*3*/,
                                    pItem.ClosePressure /*4*/, pItem.ExternalPressure /*5*/, pItem.OpenTime /*6*/,
                                    pItem.CloseTime /*7*/, pItem.OpenDuration /*8*/, _Minorloss /*9*/,
                                    pItem.InletDiameter /*10*/, pItem.OutletDiameter /*11*/, pItem.ExpansionConstant /*12*/);

                        }
                        else if (pItem.Type == SurgeTankType.Air_Valve)
                        {
                            // The plain air valve layout ends with shape and curve value. For an
                            // air valve these are still the VERTICAL and "*****" defaults.
                            szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}",
                                    pItem.AssetID /*0*/, szType /*1*/, pItem.InletDiameter /*2*/, pItem.OutletDiameter /*3*/,
                                    pItem.TankVol /*4*/, pItem.InitAVAirVol /*5*/, _Minorloss /*6*/,
                                    pItem.InitLevel /*7*/, pItem.PresetPressure /*8*/, pItem.MaxLevel /*9*/,
                                    pItem.TankDiameter /*10*/, pItem.ExpansionConstant /*11*/, szShape /*12*/, szCurveValue /*13*/);
                        }
                        else if (pItem.Type == SurgeTankType.Air_Valve_3Stage)
                        {
                            string _szSwitchType = "AIRVOLUME";
                            // The switch type is the enum name with underscores removed, in upper
                            // case. For example, a name Air_Volume becomes AIRVOLUME.
                            _szSwitchType = pItem.SwitchType.ToString().Replace("_", "").ToUpper();

                            // The three-stage layout repeats the air valve columns, then adds
                            // switch delay, switch outlet diameter, switch type and switch value.
                            szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15}\t{16}\t{17}",
                                    pItem.AssetID, szType, pItem.InletDiameter, pItem.OutletDiameter,
                                    pItem.TankVol, pItem.InitAVAirVol, _Minorloss,
                                    pItem.InitLevel, pItem.PresetPressure, pItem.MaxLevel,
                                    pItem.TankDiameter, pItem.ExpansionConstant, szShape, szCurveValue,
                                    pItem.SwitchDelay, pItem.SwitchOutletDiameter, _szSwitchType, pItem.SwitchValue);
                        }
                        else if (pItem.Type == SurgeTankType.HSAV)
                        {
                            string szNode = pItem.NodeID;
                            if (string.IsNullOrEmpty(szNode)) szNode = pItem.AssetID;
                            // The valve type column is the enum name in upper case plus VALVE.
                            string szValveType = pItem.ValveType.ToString().ToUpper() + "VALVE";

                            // HSAV writes LPPPressure in both pressure columns and a fixed 0.0 in
                            // column 8, then HPPPressure twice after the diameters.
                            szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15}\t{16}",
                                    pItem.AssetID /*0*/, szType /*1*/, szNode /*2*/, pItem.LPPPressure /*3*/, pItem.LPPPressure /*4*/,
                                    pItem.ExternalPressure /*5*/, pItem.LPPOpenTime /*6*/, pItem.LPPCloseTime /*7*/, 0.0 /*8*/,
                                    _Minorloss /*9*/, pItem.InletDiameter /*10*/, pItem.OutletDiameter /*11*/, pItem.HPPPressure /*12*/,
                                    pItem.HPPPressure /*13*/, pItem.OpenTime /*14*/, pItem.CloseTime /*15*/, szValveType /*16*/);
                        }
                        else if (pItem.Type == SurgeTankType.ESAV)
                        {
                            string szNode = pItem.NodeID;
                            if (string.IsNullOrEmpty(szNode)) szNode = pItem.AssetID;
                            string szValveType = pItem.ValveType.ToString().ToUpper() + "VALVE";

                            // ESAV writes HPPPressure in both pressure columns and ends with
                            // switch delay, open and close times and valve type.
                            szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15}",
                                    pItem.AssetID /*0*/, szType /*1*/, szNode /*2*/, pItem.HPPPressure /*3*/, pItem.HPPPressure /*4*/,
                                    pItem.ExternalPressure /*5*/, pItem.DownOpenTime /*6*/, pItem.DownCloseTime /*7*/, pItem.FullTime /*8*/,
                                    _Minorloss /*9*/, pItem.InletDiameter /*10*/, pItem.OutletDiameter /*11*/, pItem.SwitchDelay /*12*/,
                                    pItem.OpenTime /*13*/, pItem.CloseTime /*14*/, szValveType /*15*/);
                        }
                        else if (pItem.Type == SurgeTankType.Rupture_Disk)
                            szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}",
                                pItem.AssetID /*0*/, szType /*1*/, pItem.InletDiameter /*2*/, pItem.OutletDiameter /*3*/,
                                pItem.TankVol /*4*/, pItem.InitAirVol /*5*/, _Minorloss /*6*/,
                                pItem.InitLevel /*7*/, pItem.PresetPressure /*8*/, pItem.MaxLevel /*9*/,
                                pItem.TankDiameter /*10*/, pItem.ExpansionConstant /*11*/, szShape /*12*/,
                                szCurveValue /*13*/, pItem.OpenPressure /*14*/);
                        else if (pItem.Type == SurgeTankType.Closed_Tank)
                            szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}",
                                    pItem.AssetID /*0*/, szType /*1*/, pItem.InletDiameter /*2*/, pItem.OutletDiameter /*3*/,
                                    pItem.TankVol /*4*/, pItem.InitAirVol /*5*/, _Minorloss /*6*/,
                                    pItem.CalInitLevel ? -1 : pItem.InitLevel /*7*/, pItem.PresetPressure /*8*/,
                                    pItem.MaxLevel /*9*/, pItem.TankDiameter /*10*/, pItem.ExpansionConstant /*11*/, szShape/*12*/
                                    , szCurveValue /*13*/, pItem.Hybrid ? "HYBRID" : "NONHYBRID" /*14*/);
                        else if (pItem.Type == SurgeTankType.Bladder_Tank)
                            szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}",
                                    pItem.AssetID /*0*/, szType /*1*/, pItem.InletDiameter /*2*/, pItem.OutletDiameter /*3*/,
                                    pItem.TankVol /*4*/, pItem.InitAirVol /*5*/, _Minorloss /*6*/,
                                    pItem.CalInitLevel ? -1 : pItem.InitLevel /*7*/, pItem.PresetPressure /*8*/,
                                    pItem.MaxLevel /*9*/, pItem.TankDiameter /*10*/, pItem.ExpansionConstant /*11*/, szShape/*12*/
                                    , szCurveValue /*13*/);
                        else
                            szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15}\t{16}",
                                    pItem.AssetID /*0*/, szType /*1*/, pItem.InletDiameter /*2*/, pItem.OutletDiameter /*3*/,
                                    pItem.TankVol /*4*/, pItem.InitAirVol /*5*/, _Minorloss /*6*/,
                                    pItem.InitLevel /*7*/, pItem.PresetPressure /*8*/, pItem.MaxLevel /*9*/,
                                    pItem.TankDiameter /*10*/, pItem.ExpansionConstant /*11*/, szShape/*12*/
                                    , szCurveValue /*13*/, pItem.CVDiameter /*14*/, pItem.CVLossCoefficient /*15*/, pItem.CVTime /*16*/);

                        // Closed and bladder tanks write -1 as the initial level when CalInitLevel
                        // is set, and closed tanks add HYBRID or NONHYBRID. Types with no explicit
                        // layout use the last layout, which ends with check-valve diameter, loss
                        // and time.
                        szINP.AppendLine(szLine);
                    }

                    szINP.AppendLine();
                }

                if (pSurgeModelInfo.OperationChanges != null && pSurgeModelInfo.OperationChanges.Count > 0)
                {
                    // The curve method defaults to the Linear name in upper case and is replaced
                    // by the options' CurveMethod when options exist.
                    String szMethod = SurgeCurveMethod.Linear.ToString().ToUpper();
                    if (pSurgeModelInfo.Options != null)
                        szMethod = pSurgeModelInfo.Options.CurveMethod.ToString().ToUpper();

                    szINP.AppendLine("[SURGEANALYSIS]");

                    foreach (SurgeOperationChange pItem in pSurgeModelInfo.OperationChanges)
                    {
                        if (!pItem.Active) continue;

                        if (string.IsNullOrEmpty(pItem.AssetID)) continue;

                        // PUMP is the starting label; the valve and demand branches change it.
                        String szItemType = "PUMP"; //("PUMP/VALVE/DEMAND");

                        if (pItem.Type == SurgeOperationChangeType.Pump)
                        {
                            // Pump events always write YESCV. YESREOPEN needs both CVInstalled and
                            // ReopenCV. An installed bypass appends its diameter and loss
                            // coefficient, and an empty curve id becomes "*".
                            String szCV = "YESCV";
                            String szReopen = "NOREOPEN";
                            if (pItem.CVInstalled)
                            {
                                if (pItem.ReopenCV)
                                    szReopen = "YESREOPEN";
                            }

                            if (pItem.BypassInstalled)
                                szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}",
                                    szItemType, pItem.AssetID, String.IsNullOrEmpty(pItem.CurveID) ? "*" : pItem.CurveID,
                                    szMethod, szCV, szReopen, pItem.CVDiameter, pItem.CVCoeff, pItem.CVTime, pItem.BypassDiameter, pItem.BypassLossCoeff);
                            else
                                szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}",
                                    szItemType, pItem.AssetID, String.IsNullOrEmpty(pItem.CurveID) ? "*" : pItem.CurveID,
                                    szMethod, szCV, szReopen, pItem.CVDiameter, pItem.CVCoeff, pItem.CVTime);
                            szINP.AppendLine(szLine);
                        }
                        else if (pItem.Type == SurgeOperationChangeType.Valve)
                        {
                            szItemType = "VALVE";// ("PUMP/VALVE/DEMAND")
                            // The valve event type is the enum name plus VALVE, except PCV, which
                            // becomes USERPCV. Stem changes write STEM and all other changes write
                            // OPEN. An empty PCV curve becomes "*".
                            String szValveType = pItem.ValveType.ToString().ToUpper() + "VALVE";
                            if (pItem.ValveType == ValveOperationType.PCV)
                                szValveType = "USERPCV";
                            String szMethodChange = (pItem.ValveChangeType == ValveChangeType.Stem) ? "STEM" : "OPEN";
                            String szCurveChange = String.IsNullOrEmpty(pItem.PCVCurve) ? "*" : pItem.PCVCurve;


                            // The check-valve columns are appended only when a check valve is
                            // installed. Its reopen flag works as it does for pumps.
                            if (pItem.CVInstalled)
                            {
                                string szCV = "YESCV";
                                String szReopen = "NOREOPEN";

                                if (pItem.ReopenCV)
                                    szReopen = "YESREOPEN";

                                szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}",
                                   szItemType, pItem.AssetID, String.IsNullOrEmpty(pItem.CurveID) ? "*" : pItem.CurveID, szMethod,
                                   szValveType, szMethodChange, szCurveChange, szCV, szReopen, pItem.CVDiameter, pItem.CVCoeff, pItem.CVTime);
                            }
                            else
                            {
                                szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}",
                                szItemType, pItem.AssetID, String.IsNullOrEmpty(pItem.CurveID) ? "*" : pItem.CurveID, szMethod,
                                szValveType, szMethodChange, szCurveChange);
                            }

                            szINP.AppendLine(szLine);
                        }
                        else
                        {
                            // Demand
                            if (pItem.Type == SurgeOperationChangeType.Demand)
                                szItemType = "JUNCTION"; //("PUMP/VALVES/DEMAND/JUNCTION")

                            // Demand events are labelled JUNCTION; any other type that is neither
                            // pump nor valve keeps the PUMP label. Here the curve id is written as
                            // stored, not replaced with "*".
                            szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                                szItemType, pItem.AssetID, pItem.CurveID, szMethod);
                            szINP.AppendLine(szLine);
                        }

                    }
                    szINP.AppendLine();
                }

                // Only the first leak is exported, and only when it has an id. Its third column is
                // a fixed constant.
                if (pSurgeModelInfo.SurgeLeaks != null && pSurgeModelInfo.SurgeLeaks.Count > 0 && !string.IsNullOrEmpty(pSurgeModelInfo.SurgeLeaks[0].AssetID))
                {
                    szINP.AppendLine("[SURGELEAK]");
                    szLine = String.Format("{0}\t{1}\t{2}\t{3}",
                                    pSurgeModelInfo.SurgeLeaks[0].AssetID, pSurgeModelInfo.SurgeLeaks[0].Size, 2.8, pSurgeModelInfo.SurgeLeaks[0].DelayTime);
                    szINP.AppendLine(szLine);
                    szINP.AppendLine();
                }
            }

            // ROUGHNESS Group
            if (pWaterCalInfo != null && pWaterCalInfo.RoughnessGroups != null && pWaterCalInfo.RoughnessGroups.Count > 0 &&
               pWaterCalInfo.PipeGroups != null && pWaterCalInfo.PipeGroups.Count > 0)
            {
                // A pipe with an empty group uses the "*" group, and a pipe whose group is not in
                // the roughness dictionary is skipped. Each line gives the group's index,
                // roughness, minimum and maximum.
                Dictionary<string, CyneTra.Core.Calibration.RoughnessGroup> pRGDic = pWaterCalInfo.GetRoughnessGroupDictionary();
                szINP.AppendLine("[ROUGHNESS]");

                foreach (var p in pWaterCalInfo.PipeGroups)
                {
                    if (string.IsNullOrEmpty(p.AssetId)) continue;

                    string g = p.Group;
                    if (string.IsNullOrEmpty(g)) g = "*";

                    if (!pRGDic.ContainsKey(g)) continue;

                    szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                        p.AssetId, pRGDic[g].Index, pRGDic[g].Roughness, pRGDic[g].Min, pRGDic[g].Max);
                    szINP.AppendLine(szLine);
                }

                szINP.AppendLine();
            }
            else if (pFireflowTestCalInfo != null && pFireflowTestCalInfo.AssetGroupInfo != null && pFireflowTestCalInfo.AssetGroupInfo.RoughnessGroups != null && pFireflowTestCalInfo.AssetGroupInfo.RoughnessGroups.Count > 0 &&
               pFireflowTestCalInfo.AssetGroupInfo.PipeGroups != null && pFireflowTestCalInfo.AssetGroupInfo.PipeGroups.Count > 0)
            {
                // Fire-flow test roughness groups use the same line format as water calibration,
                // read from its asset group info.
                Dictionary<string, CyneTra.Core.Calibration.RoughnessGroup> pRGDic = pFireflowTestCalInfo.GetRoughnessGroupDictionary();
                szINP.AppendLine("[ROUGHNESS]");

                foreach (var p in pFireflowTestCalInfo.AssetGroupInfo.PipeGroups)
                {
                    if (string.IsNullOrEmpty(p.AssetId)) continue;

                    string g = p.Group;
                    if (string.IsNullOrEmpty(g)) g = "*";

                    if (!pRGDic.ContainsKey(g)) continue;

                    szLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                        p.AssetId, pRGDic[g].Index, pRGDic[g].Roughness, pRGDic[g].Min, pRGDic[g].Max);
                    szINP.AppendLine(szLine);
                }

                szINP.AppendLine();
            }

            // PUMPSPEED
            if (pWaterCalInfo != null && !pWaterCalInfo.AutoCalibration && pWaterCalInfo.PumpGroups != null && pWaterCalInfo.PumpGroups.Count > 0)
            {
                // Only calibration pump groups that match an active pump are written. Every line
                // carries the group number held in gid, which starts at 1.
                Dictionary<string, Pump> pPumpDic = this.GetPumpDictionary();
                szINP.AppendLine("[PUMPSPEED]");

                int gid = 1;
                foreach (var p in pWaterCalInfo.PumpGroups)
                {
                    if (string.IsNullOrEmpty(p.AssetId)) continue;

                    if (!pPumpDic.ContainsKey(p.AssetId)) continue;
                    if (!pPumpDic[p.AssetId].Active) continue;

                    double setting = pPumpDic[p.AssetId].SpeedSetting;
                    // A speed of 0 or less is written as 1.0. For example, 0 becomes 1.0, while
                    // 0.85 stays 0.85.
                    if (setting <= 0) setting = 1.0;

                    szLine = String.Format("{0}\t{1}\t{2}", p.AssetId, gid, setting);
                    szINP.AppendLine(szLine);
                }

                szINP.AppendLine();
            }

            // VALVELOSS
            if (pWaterCalInfo != null && !pWaterCalInfo.AutoCalibration && pWaterCalInfo.ValveGroups != null && pWaterCalInfo.ValveGroups.Count > 0)
            {
                // Only valve groups that match an active valve are written, with the valve's
                // current setting.
                Dictionary<string, Valve> pValveDic = GetValveDictionary();
                szINP.AppendLine("[VALVELOSS]");

                int gid = 1;
                foreach (var p in pWaterCalInfo.ValveGroups)
                {
                    if (string.IsNullOrEmpty(p.AssetId)) continue;

                    if (!pValveDic.ContainsKey(p.AssetId)) continue;
                    if (!pValveDic[p.AssetId].Active) continue;

                    // A null InitialSetting writes an empty third column.
                    szLine = String.Format("{0}\t{1}\t{2}", p.AssetId, gid, pValveDic[p.AssetId].InitialSetting);
                    szINP.AppendLine(szLine);
                }

                szINP.AppendLine();
            }

            // Online Calibration
            if (pWaterCalInfo != null && pWaterCalInfo.AutoCalibration && pWaterCalInfo.OptimizeItems != null && pWaterCalInfo.OptimizeItems.Count > 0)
            {
                // Each optimization item writes a NODE line whose symbol is the parameter's first
                // letter in upper case plus the id. For example, Demand on J1 gives NODE J1 DEMAND
                // DJ1.
                szINP.AppendLine("[CALROUGHNESS]");
                foreach (var p in pWaterCalInfo.OptimizeItems)
                {
                    if (string.IsNullOrEmpty(p.AssetID)) continue;

                    string param = p.Parameter;
                    // An empty parameter is skipped before Substring, which needs at least one
                    // character.
                    if (string.IsNullOrEmpty(param)) continue;

                    string sym = param.Substring(0, 1).ToUpper();
                    szLine = String.Format("NODE {0}\t{1}\t{2}", p.AssetID, param.ToUpper(), sym + p.AssetID);
                    szINP.AppendLine(szLine);
                }
                szINP.AppendLine();

                if (pWaterCalInfo.AutoCalTSList != null && pWaterCalInfo.AutoCalTSList.Count > 0)
                {
                    // Target time series follow, one line per point with id, time and value;
                    // entries with no id are skipped.
                    szINP.AppendLine("[TIMESERIES]");

                    foreach (var tsitem in pWaterCalInfo.AutoCalTSList)
                    {
                        if (string.IsNullOrEmpty(tsitem.AssetID)) continue;

                        szLine = String.Format("{0}\t{1}\t{2}", tsitem.AssetID, tsitem.Time, tsitem.Value);
                        szINP.AppendLine(szLine);
                    }
                    szINP.AppendLine();
                }
            }
            else if (pFireflowTestCalInfo != null && pFireflowTestCalInfo.AutoCalibration && pFireflowTestCalInfo.FireflowTests != null && pFireflowTestCalInfo.FireflowTests.Count > 0)
            {
                // Fire-flow tests without pressure data are skipped. The time of day comes from
                // the test time, or 00:00 for steady-state boundary runs.
                szINP.AppendLine("[CALFIREFLOWTEST]");
                foreach (var p in pFireflowTestCalInfo.FireflowTests)
                {
                    if (string.IsNullOrEmpty(p.AssetID)) continue;

                    if (p.PressureData == null || p.PressureData.Count < 1) continue;

                    string time = StringHandling.GetTimeOfDay(p.Time);
                    if (pFireflowTestCalInfo.SteadyState && pFireflowTestCalInfo.ApplyBoundaryCondition) time = "00:00";

                    szLine = String.Format("{0}\t{1}\t{2}\t{3}", p.AssetID, p.Demand, p.Duration, time);
                    foreach (var pressitem in p.PressureData)
                    {
                        // Each pressure reading appends a node id and measurement pair, so the
                        // line length grows with the readings.
                        szLine = szLine + "\t" + pressitem.NodeID + "\t" + pressitem.Measurement;
                    }

                    // A boundary condition file, when set, is appended last and wrapped in quotes.
                    if (!string.IsNullOrEmpty(p.BoundaryConditionFile)) szLine = szLine + "\t\"" + p.BoundaryConditionFile + "\"";

                    szINP.AppendLine(szLine);
                }
                szINP.AppendLine();
            }

            if (pLiveModelInfo != null && pLiveModelInfo.LiveDataItems != null && pLiveModelInfo.LiveDataItems.Count > 0)
            {
                szINP.AppendLine("[LIVEDATA]");
                foreach (var p in pLiveModelInfo.LiveDataItems)
                {
                    if (string.IsNullOrEmpty(p.AssetID)) continue;

                    string param = p.Parameter;
                    if (string.IsNullOrEmpty(param)) continue;

                    // Level writes a NODE line and Status writes a LINK line. Pump Speed and Valve
                    // Settings write a LINK line with "*". For example, Level on T1 gives NODE T1
                    // LEVEL LT1.
                    string sym = param.Substring(0, 1).ToUpper();

                    if (param == "Level")
                        szLine = String.Format("NODE {0}\tLEVEL\t{1}", p.AssetID, sym + p.AssetID);
                    else if (param == "Status")
                        szLine = String.Format("LINK {0}\t{1}", p.AssetID, sym + p.AssetID);
                    else if (param == "Pump Speed")
                        szLine = String.Format("LINK {0}\t*\t{1}", p.AssetID, sym + p.AssetID);
                    else if (param == "Valve Settings")
                        szLine = String.Format("LINK {0}\t*\t{1}", p.AssetID, sym + p.AssetID);

                    szINP.AppendLine(szLine);
                }
                szINP.AppendLine();

                if (pLiveModelInfo.LiveTSList != null && pLiveModelInfo.LiveTSList.Count > 0)
                {
                    szINP.AppendLine("[TIMESERIES]");

                    foreach (var tsitem in pLiveModelInfo.LiveTSList)
                    {
                        if (string.IsNullOrEmpty(tsitem.AssetID)) continue;

                        // A non-empty Status string is written in place of the numeric value.
                        // Otherwise the value is concatenated with an empty string to form the
                        // column.
                        szLine = String.Format("{0}\t{1}\t{2}", tsitem.AssetID, tsitem.Time, string.IsNullOrEmpty(tsitem.Status) ? tsitem.Value + "" : tsitem.Status);
                        szINP.AppendLine(szLine);
                    }
                    szINP.AppendLine();
                }
            }

            // End
            szINP.AppendLine("[END]");

            // Make New Line
            szINP.AppendLine();

            // Write into the file
            try
            {
                // WriteAllText replaces any existing file. Any exception it throws, such as for a
                // bad path or denied access, is swallowed and reported as false.
                File.WriteAllText(sInpFile, szINP.ToString());
            }
            catch
            {
                return false;
            }

            return true;
        }



    }
}
