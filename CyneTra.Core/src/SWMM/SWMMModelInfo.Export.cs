/*
 * Turns the in-memory SWMM model into the text of a SWMM5 input file. ExportInpFile calls one
 * writer per group of sections in a fixed order, and every writer appends to the same
 * StringBuilder. The file goes to disk once, after the whole text is built. Writers leave out a
 * section when its collection is null or empty. Every field passes through Field, so numbers,
 * booleans, dates and enum keywords come out the same whatever the thread culture. The node-based
 * quality and inflow sections share one node enumeration, so they list nodes in the same order.
 * Any exception during building or writing makes the export return false.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Writes the model as a SWMM5 input file. Fields are tab-separated and follow the column
    /// order that SWMMInpReader reads, so a written file reads back to the same network; a
    /// description goes after ';' at the end of its asset's line.
    /// </summary>
    public partial class SWMMModelInfo
    {
        /// <summary>
        /// Writes the .inp file. sPrjLoc is the project folder that relative file names in [FILES],
        /// raingage and temperature files are resolved against. bRelativePath keeps those names as
        /// they are instead. pSWMMOutageInfo adds its pipe outage rules to [CONTROLS].
        /// </summary>
        public bool ExportInpFile(string sInpFile, string sPrjLoc, bool bRelativePath = false, TemperatureModelInfo pTempModelInfo = null, TwoDAreaInfo p2DAreaInfo = null, SWMMOutageInfo pSWMMOutageInfo = null)
        {
            // An empty target name returns false before anything is built or written.
            if (string.IsNullOrEmpty(sInpFile)) return false;
            try
            {
                // The whole file is built in memory first. A failure in any writer therefore
                // leaves an existing file at sInpFile as it was.
                StringBuilder sb = new StringBuilder();
                // The order of these calls sets the order of the sections in the file. Curves,
                // series and controls come after the assets that refer to them.
                WriteOptions(sb);
                WriteFiles(sb, sPrjLoc, bRelativePath);
                WriteClimate(sb, sPrjLoc, bRelativePath);
                WriteRaingages(sb, sPrjLoc, bRelativePath);
                WriteSubcatchments(sb);
                WriteNodes(sb);
                WriteLinks(sb);
                WriteQuality(sb);
                WriteInflows(sb);
                WriteCurvesAndSeries(sb);
                WriteControls(sb, pSWMMOutageInfo);

                // The report block is fixed: input and control echoes are off, and results are
                // reported for every subcatchment, node and link.
                Section(sb, "REPORT");
                Line(sb, "INPUT", "NO");
                Line(sb, "CONTROLS", "NO");
                Line(sb, "SUBCATCHMENTS", "ALL");
                Line(sb, "NODES", "ALL");
                Line(sb, "LINKS", "ALL");

                WriteMap(sb);

                // GetFullPath resolves a relative sInpFile against the process's current
                // directory. A missing folder is created before the write.
                string sFolder = Path.GetDirectoryName(Path.GetFullPath(sInpFile));
                if (!Directory.Exists(sFolder)) Directory.CreateDirectory(sFolder);
                // WriteAllText replaces any existing file with the same name.
                File.WriteAllText(sInpFile, sb.ToString());
                return true;
            }
            catch (Exception)
            {
                // Every failure, from a null sub-object to an IO error, is reported only as false.
                // The exception itself is dropped.
                return false;
            }
        }

        #region Formatting

        private static void Section(StringBuilder sb, string sName)
        {
            // The blank line goes before the header, so sections are separated by one empty line
            // and no line follows the last one.
            sb.AppendLine();
            sb.AppendLine("[" + sName + "]");
        }

        private static void Line(StringBuilder sb, params object[] pFields)
        {
            // A caller that passes one object[] has that array used as the params array, so each
            // element becomes its own tab-separated field.
            sb.AppendLine(string.Join("\t", pFields.Select(Field)));
        }

        /// <summary>A data line with the description after ';' when there is one.</summary>
        private static void DescribedLine(StringBuilder sb, string sDescription, params object[] pFields)
        {
            // Fields are formatted exactly as in Line. The description is only appended when there
            // is one.
            string sLine = string.Join("\t", pFields.Select(Field));
            // Line breaks in a description are turned into spaces. Otherwise the rest of the text
            // would start a new line that the reader would take as data.
            if (!string.IsNullOrEmpty(sDescription)) sLine += "\t;" + sDescription.Replace("\r", " ").Replace("\n", " ");
            sb.AppendLine(sLine);
        }

        private static string Field(object oValue)
        {
            // The type pattern chooses the format from the runtime type of the value, so a boxed
            // double and a string holding the same digits can come out differently.
            switch (oValue)
            {
                // A null value becomes an empty field, and the tab separators around it stay in
                // place.
                case null: return "";
                // "R" with the invariant culture gives a round-trip string with a '.' decimal
                // point. For example, 1.5 is written "1.5" even when the thread culture uses a
                // comma.
                case double r: return r.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                // Booleans use the YES/NO words of the input format rather than True/False.
                case bool b: return b ? "YES" : "NO";
                // An enum is matched before the default case, so it is written by its upper-case
                // keyword and not by its plain C# name.
                case Enum e: return Keyword(e);
                // A date is written as two-digit month, two-digit day and four-digit year with '/'
                // separators. The time of day is dropped.
                case DateTime d: return d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                default: return Convert.ToString(oValue, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The file keyword of an enum value: the first upper-case member with that value, since
        /// several enums give one value more names.
        /// </summary>
        private static string Keyword(Enum eValue)
        {
            // The public static fields of an enum type are its members, so this walks the members
            // in declaration order.
            foreach (var pField in eValue.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                // The test keeps only names that are already upper case. "TABULAR_DEPTH" passes
                // and a mixed-case name such as "DropGrate" fails. Among aliases with the same
                // value, the first upper-case one wins.
                if (pField.Name == pField.Name.ToUpperInvariant() && Equals(pField.GetValue(null), eValue))
                    return pField.Name;
            }
            // When no upper-case member has the value, the default enum name is used, including
            // mixed-case names.
            return eValue.ToString();
        }

        private static string FilePath(string sFile, string sPrjLoc, bool bRelativePath)
        {
            // An empty name is written as a pair of quotes, so the field is still there and empty.
            if (string.IsNullOrEmpty(sFile)) return "\"\"";
            // Only a relative name is joined to the project folder, and only when absolute paths
            // are wanted. For example, "rain.dat" with project folder P becomes P joined with
            // rain.dat. Rooted paths pass through unchanged.
            if (!bRelativePath && !string.IsNullOrEmpty(sPrjLoc) && !Path.IsPathRooted(sFile))
                sFile = Path.Combine(sPrjLoc, sFile);
            // The path is quoted so that one containing spaces is still read as a single field.
            return "\"" + sFile + "\"";
        }

        private static string Name(string sName)
        {
            // "*" is the placeholder for an empty reference, such as a subcatchment with no rain
            // gage or a pump with no curve.
            return string.IsNullOrEmpty(sName) ? "*" : sName;
        }

        #endregion

        #region Sections

        private void WriteOptions(StringBuilder sb)
        {
            // Missing option groups are replaced by newly constructed defaults, so an empty model
            // still writes a complete OPTIONS block.
            OptionSimulation o = OptionSimulation ?? new OptionSimulation();
            OptionGeneral g = o.OptionGeneral ?? new OptionGeneral();
            OptionDates d = o.OptionDates ?? new OptionDates();
            OptionTimeSteps t = o.OptionTimeSteps ?? new OptionTimeSteps();
            // Implicit routing changes both the routing keyword and which option group supplies
            // the solver settings further down.
            bool bImplicit = g.RoutingModel == RoutingModel.Implicit_FSGI;

            // [TITLE] is written without Section's leading blank line because it opens the file.
            // It stays empty, and the next Section call adds the separating blank line.
            sb.AppendLine("[TITLE]");
            Section(sb, "OPTIONS");
            // The flow unit is passed as the plain enum name from ToString, not through Keyword.
            Line(sb, "FLOW_UNITS", g.FlowUnit.ToString());
            Line(sb, "INFILTRATION", g.InfilModel);
            // Dynamic wave is the default. Any routing model not matched below writes DYNWAVE.
            string sRouting = "DYNWAVE";
            if (g.RoutingModel == RoutingModel.Steady_Flow) sRouting = "STEADY";
            else if (g.RoutingModel == RoutingModel.Kinematic_Wave) sRouting = "KINWAVE";
            else if (bImplicit) sRouting = "IMPLICIT";
            Line(sb, "FLOW_ROUTING", sRouting);
            // Any offset setting other than Elevation is written as DEPTH.
            Line(sb, "LINK_OFFSETS", g.LinkOffsets == LinkOffsets.Elevation ? "ELEVATION" : "DEPTH");
            Line(sb, "MIN_SLOPE", g.MinSlope);
            Line(sb, "ALLOW_PONDING", g.AllowPonding);
            Line(sb, "SKIP_STEADY_STATE", t.SkipSteadyFlow);
            // The model stores "include" switches while the file stores "ignore" switches, so each
            // one is negated. IncludeRainfall true becomes IGNORE_RAINFALL NO.
            Line(sb, "IGNORE_RAINFALL", !g.IncludeRainfall);
            Line(sb, "IGNORE_SNOWMELT", !g.IncludeSnowMelt);
            Line(sb, "IGNORE_GROUNDWATER", !g.IncludeGroundwater);
            Line(sb, "IGNORE_RDII", !g.IncludeRDII);
            Line(sb, "IGNORE_ROUTING", !g.IncludeRouting);
            Line(sb, "IGNORE_QUALITY", !g.IncludeQuality);
            // Dates and times are formatted by Field according to their runtime type. A DateTime
            // drops its time part, and anything else is written through Convert.ToString.
            Line(sb, "START_DATE", d.StartDay);
            Line(sb, "START_TIME", d.StartTime);
            Line(sb, "REPORT_START_DATE", d.ReportStartDay);
            Line(sb, "REPORT_START_TIME", d.ReportStartTime);
            Line(sb, "END_DATE", d.EndDay);
            Line(sb, "END_TIME", d.EndTime);
            Line(sb, "SWEEP_START", d.SweepingStart);
            Line(sb, "SWEEP_END", d.SweepingEnd);
            Line(sb, "DRY_DAYS", d.DryDays);
            Line(sb, "REPORT_STEP", t.ReportStep);
            Line(sb, "WET_STEP", t.WetStep);
            Line(sb, "DRY_STEP", t.DryStep);
            Line(sb, "ROUTING_STEP", t.RoutingStep);
            Line(sb, "RULE_STEP", t.RuleStep);
            Line(sb, "SYS_FLOW_TOL", t.SysFlowTol);
            Line(sb, "LAT_FLOW_TOL", t.LatFlowTol);

            OptionDynamicWave dw = o.OptionDynamicWave ?? new OptionDynamicWave();
            // BOTH is written for every criterion not matched below.
            string sLimited = "BOTH";
            if (dw.NormalFlowCriterion == NormalFlowCriterion.Slope) sLimited = "SLOPE";
            else if (dw.NormalFlowCriterion == NormalFlowCriterion.Froude_Number) sLimited = "FROUDE";
            else if (dw.NormalFlowCriterion == NormalFlowCriterion.None) sLimited = "NONE";
            Line(sb, "NORMAL_FLOW_LIMITED", sLimited);
            // Any surcharge method other than Slot writes EXTRAN.
            Line(sb, "SURCHARGE_METHOD", dw.SurchargeMethod == SurchargeMethod.Slot ? "SLOT" : "EXTRAN");
            // The reader sends these keys to the implicit group when routing is implicit.
            if (bImplicit)
            {
                // Implicit routing needs OptionImplicit to be set. There is no default for it
                // here, and a null group makes the export fail through the catch in ExportInpFile.
                OptionImplicit im = o.OptionImplicit;
                // Only Darcy_Weisbach maps to D-W. Every other force-main equation writes H-W.
                Line(sb, "FORCE_MAIN_EQUATION", im.FMEquation == ForceMainEquation.Darcy_Weisbach ? "D-W" : "H-W");
                Line(sb, "VARIABLE_STEP", im.VariableStepAdjusted);
                Line(sb, "LENGTHENING_STEP", im.LengtheningStep);
                Line(sb, "MIN_SURFAREA", im.MinSurfArea);
                Line(sb, "MAX_TRIALS", im.MaxTrials);
                Line(sb, "MINIMUM_STEP", im.VariableMinStep);
                Line(sb, "THREADS", im.Threads);
            }
            else
            {
                // The three damping keywords map as follows: Keep writes NONE (no damping), Ignore
                // writes FULL, and anything else writes PARTIAL.
                string sDamping = "PARTIAL";
                if (dw.InertialTerms == InertialTerm.Keep) sDamping = "NONE";
                else if (dw.InertialTerms == InertialTerm.Ignore) sDamping = "FULL";
                Line(sb, "INERTIAL_DAMPING", sDamping);
                Line(sb, "FORCE_MAIN_EQUATION", dw.FMEquation == ForceMainEquation.Darcy_Weisbach ? "D-W" : "H-W");
                Line(sb, "VARIABLE_STEP", dw.VariableStepAdjusted);
                Line(sb, "LENGTHENING_STEP", dw.LengtheningStep);
                Line(sb, "MIN_SURFAREA", dw.MinSurfArea);
                Line(sb, "MAX_TRIALS", dw.MaxTrials);
                // HEAD_TOLERANCE is written only for non-implicit routing. The implicit group
                // writes no such key.
                Line(sb, "HEAD_TOLERANCE", dw.HeadTol);
                Line(sb, "MINIMUM_STEP", dw.VariableMinStep);
                Line(sb, "THREADS", dw.Threads);
            }
        }

        private void WriteFiles(StringBuilder sb, string sPrjLoc, bool bRelativePath)
        {
            // With no interface files, the FILES section is left out entirely.
            if (InterfaceFiles == null || InterfaceFiles.Count == 0) return;
            Section(sb, "FILES");
            foreach (InterfaceFile f in InterfaceFiles)
                sb.AppendLine(Keyword(f.Mode) + "\t" + Keyword(f.FileType) + "\t" + FilePath(f.File, sPrjLoc, bRelativePath).Trim('"'));
        }

        private void WriteClimate(StringBuilder sb, string sPrjLoc, bool bRelativePath)
        {
            // Without climatology data, EVAPORATION, TEMPERATURE and ADJUSTMENTS are all omitted.
            if (Climatology == null) return;
            Evaporation ev = Climatology.Evaporation;
            if (ev != null)
            {
                Section(sb, "EVAPORATION");
                // An evaporation type not listed here writes no source line, but RECOVERY and
                // DRY_ONLY are still written.
                switch (ev.Type)
                {
                    case EvapOption.CONSTANT: Line(sb, "CONSTANT", ev.evap); break;
                    // Monthly values are padded or cut to exactly 12 by Months, so a short array
                    // still yields a full line.
                    case EvapOption.MONTHLY: Line(sb, new object[] { "MONTHLY" }.Concat(Months(ev.MonthlyAvg, 12)).ToArray()); break;
                    case EvapOption.TIMESERIES: Line(sb, "TIMESERIES", ev.TimeSeries); break;
                    case EvapOption.TEMPERATURE: Line(sb, "TEMPERATURE"); break;
                    case EvapOption.FILE:
                        // The FILE source lists its 12 pan coefficients only when there are any.
                        // Otherwise the keyword stands alone.
                        if (ev.FileCoeff != null) Line(sb, new object[] { "FILE" }.Concat(Months(ev.FileCoeff, 12)).ToArray());
                        else Line(sb, "FILE");
                        break;
                }
                if (!string.IsNullOrEmpty(ev.RecoveryPattern)) Line(sb, "RECOVERY", ev.RecoveryPattern);
                Line(sb, "DRY_ONLY", ev.DryOnly);
            }

            Temperature tp = Climatology.Temperature;
            if (tp != null)
            {
                Section(sb, "TEMPERATURE");
                // Only time-series and file temperature sources write a source line. Any other
                // type writes none.
                if (tp.Type == TempOption.TIMESERIES) Line(sb, "TIMESERIES", tp.TimeSeries);
                else if (tp.Type == TempOption.FILE) sb.AppendLine("FILE\t" + FilePath(tp.File, sPrjLoc, bRelativePath) + "\t" + Field(tp.Start) + "\t" + Keyword(tp.TempUnit));
                // Monthly wind speed needs its array. When there is none and temperature comes
                // from a file, wind speed is read from that same file.
                if (tp.WindSpeedOption == WindSpeedOption.MONTHLY && tp.WSMothlyAvg != null)
                    Line(sb, new object[] { "WINDSPEED", "MONTHLY" }.Concat(Months(tp.WSMothlyAvg, 12)).ToArray());
                else if (tp.Type == TempOption.FILE)
                    Line(sb, "WINDSPEED", "FILE");
                // The six snowmelt values are written in the order the SNOWMELT line expects.
                if (tp.SnowMelt != null)
                    Line(sb, "SNOWMELT", tp.SnowMelt.Stemp, tp.SnowMelt.ATIwt, tp.SnowMelt.RNM, tp.SnowMelt.Elev, tp.SnowMelt.Lat, tp.SnowMelt.DTLong);
                // Areal depletion curves have 10 points each, so these arrays are padded or cut to
                // 10 rather than 12.
                if (tp.ADCImpervious != null) Line(sb, new object[] { "ADC", "IMPERVIOUS" }.Concat(Months(tp.ADCImpervious, 10)).ToArray());
                if (tp.ADCPervious != null) Line(sb, new object[] { "ADC", "PERVIOUS" }.Concat(Months(tp.ADCPervious, 10)).ToArray());
            }

            Adjustment adj = Climatology.Adjustment;
            if (adj != null)
            {
                Section(sb, "ADJUSTMENTS");
                // Each monthly adjustment line appears only when its array exists, and each is
                // padded to 12 values.
                if (adj.Temperature != null) Line(sb, new object[] { "TEMPERATURE" }.Concat(Months(adj.Temperature, 12)).ToArray());
                if (adj.Evaporation != null) Line(sb, new object[] { "EVAPORATION" }.Concat(Months(adj.Evaporation, 12)).ToArray());
                if (adj.Rainfall != null) Line(sb, new object[] { "RAINFALL" }.Concat(Months(adj.Rainfall, 12)).ToArray());
                if (adj.Conductivity != null) Line(sb, new object[] { "CONDUCTIVITY" }.Concat(Months(adj.Conductivity, 12)).ToArray());
            }
        }

        private static IEnumerable<object> Months(double[] pValues, int nCount)
        {
            // Missing entries become 0.0 and extra entries are ignored. For example, a 10-value
            // array read with nCount 12 gives its 10 values and then two zeros.
            for (int i = 0; i < nCount; i++)
                yield return pValues != null && i < pValues.Length ? pValues[i] : 0.0;
        }

        private void WriteRaingages(StringBuilder sb, string sPrjLoc, bool bRelativePath)
        {
            // Like every section writer, this one writes nothing when the list is null or empty.
            if (Raingages == null || Raingages.Count == 0) return;
            Section(sb, "RAINGAGES");
            // Lines beginning with ";;" are comments in the input format. This header row only
            // labels the columns.
            sb.AppendLine(";;Name\tFormat\tInterval\tSCF\tSource");
            foreach (Raingage g in Raingages)
            {
                // A time-series gage names its series. A file gage writes the resolved, quoted
                // path, then the station and units.
                if (g.Datasource == RainDatasource.TIMESERIES)
                    DescribedLine(sb, g.Description, g.AssetId, g.Form, g.Interval, g.SnowCatchFactor, g.Datasource, g.TimeSeries);
                else
                    DescribedLine(sb, g.Description, g.AssetId, g.Form, g.Interval, g.SnowCatchFactor, g.Datasource, FilePath(g.FileName, sPrjLoc, bRelativePath), g.Station, g.Units);
            }
        }

        private void WriteSubcatchments(StringBuilder sb)
        {
            if (Subcatchments == null || Subcatchments.Count == 0) return;
            Section(sb, "SUBCATCHMENTS");
            sb.AppendLine(";;Name\tRain Gage\tOutlet\tArea\t%Imperv\tWidth\t%Slope\tCurbLen\tSnowPack");
            // Empty rain gage and outlet references become "*" so the column count stays fixed.
            foreach (Subcatchment s in Subcatchments)
                DescribedLine(sb, s.Description, s.AssetId, Name(s.Raingage), Name(s.Outlet), s.Area, s.Imperv, s.Width, s.Slope, s.CurbLength, s.SnowPack);

            // SUBAREAS lists every subcatchment, while INFILTRATION below lists only those that
            // have infiltration data.
            Section(sb, "SUBAREAS");
            foreach (Subcatchment s in Subcatchments)
                Line(sb, s.AssetId, s.Nimp, s.Nperv, s.DstoreImp, s.DstorePerv, s.PercentZero, s.RouteTo, s.PercentRouted);

            Section(sb, "INFILTRATION");
            foreach (Subcatchment s in Subcatchments.Where(p => p.Infiltration != null))
            {
                Infiltration f = s.Infiltration;
                // P1 to P5 are written in order, followed by the infiltration method keyword.
                Line(sb, s.AssetId, f.P1, f.P2, f.P3, f.P4, f.P5, f.InfilType);
            }

            if (LIDControls != null && LIDControls.Count > 0)
            {
                Section(sb, "LID_CONTROLS");
                foreach (LIDControl c in LIDControls)
                {
                    // This first line only declares the LID type. The layer lines below refer back
                    // to it by the same ID.
                    Line(sb, c.AssetId, c.Type);
                    // The layers the engine reads for each LID type; the others keep their defaults.
                    string sLayers = LIDLayers(Keyword(c.Type));
                    if (c.Surface != null && sLayers.Contains("S")) Line(sb, c.AssetId, "SURFACE", c.Surface.StorHt, c.Surface.VegFrac, c.Surface.Rough, c.Surface.Slope, c.Surface.Xslope);
                    if (c.Soil != null && sLayers.Contains("L")) Line(sb, c.AssetId, "SOIL", c.Soil.Thick, c.Soil.Por, c.Soil.FC, c.Soil.WP, c.Soil.Ksat, c.Soil.Kcoeff, c.Soil.Suct);
                    if (c.Pavement != null && sLayers.Contains("P")) Line(sb, c.AssetId, "PAVEMENT", c.Pavement.Thick, c.Pavement.Vratio, c.Pavement.FracImp, c.Pavement.Perm, c.Pavement.Vclog, c.Pavement.Treg, c.Pavement.Freg);
                    if (c.Storage != null && sLayers.Contains("T")) Line(sb, c.AssetId, "STORAGE", c.Storage.Height, c.Storage.Vratio, c.Storage.Seepage, c.Storage.Vclog, c.Storage.Covrd);
                    if (c.Drain != null && sLayers.Contains("D")) Line(sb, c.AssetId, "DRAIN", c.Drain.Coeff, c.Drain.Expon, c.Drain.Offset, c.Drain.Delay, c.Drain.Hopen, c.Drain.Hclose, c.Drain.Qcurve);
                    if (c.DrainMat != null && sLayers.Contains("M")) Line(sb, c.AssetId, "DRAINMAT", c.DrainMat.Thick, c.DrainMat.Vratio, c.DrainMat.Rough);
                    if (c.PollutRmvs != null && c.PollutRmvs.Count > 0)
                        Line(sb, new object[] { c.AssetId, "REMOVALS" }.Concat(c.PollutRmvs.SelectMany(r => new object[] { r.Pollut, r.Rmv })).ToArray());
                }
            }

            // Only subcatchments with at least one LID unit take part, and the section is written
            // only when there is one.
            var pLIDs = Subcatchments.Where(p => p.LIDUsage?.LIDs != null && p.LIDUsage.LIDs.Count > 0).ToList();
            if (pLIDs.Count > 0)
            {
                Section(sb, "LID_USAGE");
                foreach (Subcatchment s in pLIDs)
                    foreach (LIDItem i in s.LIDUsage.LIDs)
                        Line(sb, s.AssetId, i.LID, i.Number, i.Area, i.Width, i.InitSat, i.FromImp, i.ToPerv ? "1" : "0", string.IsNullOrEmpty(i.RptFile) ? "*" : i.RptFile, string.IsNullOrEmpty(i.DrainTo) ? "*" : i.DrainTo, i.FromPerv);
            }

            if (Aquifers != null && Aquifers.Count > 0)
            {
                Section(sb, "AQUIFERS");
                foreach (Aquifer a in Aquifers)
                    Line(sb, a.AssetId, a.Por, a.WP, a.FC, a.Ks, a.Kslp, a.Tslp, a.ETu, a.ETs, a.Seep, a.Ebot, a.Egw, a.Umc, a.Epat);
            }

            // The groundwater list is built once and reused for the GWF check below.
            var pGW = Subcatchments.Where(p => p.Groundwater != null).ToList();
            if (pGW.Count > 0)
            {
                Section(sb, "GROUNDWATER");
                foreach (Subcatchment s in pGW)
                {
                    Groundwater w = s.Groundwater;
                    Line(sb, s.AssetId, w.Aquifer, w.Node, w.Esurf, w.A1, w.B1, w.A2, w.B2, w.A3, w.Dsw, w.Egwt, w.Ebot, w.Egw, w.Umc);
                }
                // GWF lines are needed only for subcatchments with a custom lateral or deep flow
                // expression. Each expression gets its own line.
                var pGWF = pGW.Where(p => !string.IsNullOrEmpty(p.Groundwater.LatExpr) || !string.IsNullOrEmpty(p.Groundwater.DeepExpr)).ToList();
                if (pGWF.Count > 0)
                {
                    Section(sb, "GWF");
                    foreach (Subcatchment s in pGWF)
                    {
                        if (!string.IsNullOrEmpty(s.Groundwater.LatExpr)) Line(sb, s.AssetId, "LATERAL", s.Groundwater.LatExpr);
                        if (!string.IsNullOrEmpty(s.Groundwater.DeepExpr)) Line(sb, s.AssetId, "DEEP", s.Groundwater.DeepExpr);
                    }
                }
            }

            if (SnowPacks != null && SnowPacks.Count > 0)
            {
                Section(sb, "SNOWPACKS");
                foreach (SnowPack p in SnowPacks)
                {
                    // Each snow pack writes one line per sub-area that is set. The plowable line
                    // ends with SNN0, while the other two end with SD100.
                    if (p.Plowable != null) Line(sb, p.AssetId, "PLOWABLE", p.Plowable.Cmin, p.Plowable.Cmax, p.Plowable.Tbase, p.Plowable.FWF, p.Plowable.SD0, p.Plowable.FW0, p.Plowable.SNN0);
                    if (p.Impervious != null) Line(sb, p.AssetId, "IMPERVIOUS", p.Impervious.Cmin, p.Impervious.Cmax, p.Impervious.Tbase, p.Impervious.FWF, p.Impervious.SD0, p.Impervious.FW0, p.Impervious.SD100);
                    if (p.Pervious != null) Line(sb, p.AssetId, "PERVIOUS", p.Pervious.Cmin, p.Pervious.Cmax, p.Pervious.Tbase, p.Pervious.FWF, p.Pervious.SD0, p.Pervious.FW0, p.Pervious.SD100);
                    if (p.Removal != null) Line(sb, p.AssetId, "REMOVAL", p.Removal.Dplow, p.Removal.Fout, p.Removal.Fimp, p.Removal.Fperv, p.Removal.Fimelt, p.Removal.Fsub, p.Removal.Scatch);
                }
            }
        }

        /// <summary>
        /// Layer letters of an LID type: Surface, soiL, Pavement, sTorage, Drain, drain Mat.
        /// </summary>
        private static string LIDLayers(string sType)
        {
            // The type keyword picks the layers. For example, "VS" gives "S", so only a SURFACE
            // line follows, and "PP" gives all layers except the drain mat.
            switch (sType)
            {
                case "BC": return "SLTD";
                case "RG": return "SLT";
                case "GR": return "SLM";
                case "IT": return "STD";
                case "PP": return "SPLTD";
                case "RB": return "TD";
                case "RD": return "SD";
                case "VS": return "S";
            }
            // A type not listed is allowed every layer, so any layer object that is set gets
            // written.
            return "SLPTDM";
        }

        private void WriteNodes(StringBuilder sb)
        {
            if (Junctions != null && Junctions.Count > 0)
            {
                Section(sb, "JUNCTIONS");
                sb.AppendLine(";;Name\tElevation\tMaxDepth\tInitDepth\tSurDepth\tAponded");
                // Junction depths and the ponded area follow the column order shown in the header
                // line.
                foreach (Junction j in Junctions)
                    DescribedLine(sb, j.Description, j.AssetId, j.Elevation, j.DepthMax, j.DepthInit, j.DepthSur, j.PondedArea);
            }

            if (Outfalls != null && Outfalls.Count > 0)
            {
                Section(sb, "OUTFALLS");
                foreach (Outfall o in Outfalls)
                {
                    // A null route target is written as an empty trailing field.
                    string sRoute = string.IsNullOrEmpty(o.RouteTo) ? "" : o.RouteTo;
                    // The third data field depends on the outfall type: a stage for FIXED, a curve
                    // for TIDAL and a series for TIMESERIES. Any other type goes straight to the
                    // gate flag.
                    switch (o.Type)
                    {
                        case OutfallType.FIXED: DescribedLine(sb, o.Description, o.AssetId, o.Elevation, o.Type, o.Stage, o.Gated, sRoute); break;
                        case OutfallType.TIDAL: DescribedLine(sb, o.Description, o.AssetId, o.Elevation, o.Type, o.TidalCurve, o.Gated, sRoute); break;
                        case OutfallType.TIMESERIES: DescribedLine(sb, o.Description, o.AssetId, o.Elevation, o.Type, o.TimeSeries, o.Gated, sRoute); break;
                        default: DescribedLine(sb, o.Description, o.AssetId, o.Elevation, o.Type, o.Gated, sRoute); break;
                    }
                }
            }

            if (Dividers != null && Dividers.Count > 0)
            {
                Section(sb, "DIVIDERS");
                foreach (Divider d in Dividers)
                {
                    // The fields after the divider type depend on that type. CUTOFF adds a minimum
                    // flow, TABULAR a curve, and WEIR a minimum flow, height and coefficient. The
                    // depth fields always close the line.
                    List<object> pFields = new List<object> { d.AssetId, d.Elevation, d.DivLink, d.Type };
                    if (d.Type == DividerType.CUTOFF) pFields.Add(d.FlowMin);
                    else if (d.Type == DividerType.TABULAR) pFields.Add(d.Curve);
                    else if (d.Type == DividerType.WEIR) pFields.AddRange(new object[] { d.FlowMin, d.Height, d.Coefficient });
                    pFields.AddRange(new object[] { d.DepthMax, d.DepthInit, d.DepthSur, d.PondedArea });
                    DescribedLine(sb, d.Description, pFields.ToArray());
                }
            }

            if (Storages != null && Storages.Count > 0)
            {
                Section(sb, "STORAGE");
                foreach (Storage s in Storages)
                {
                    List<object> pFields = new List<object> { s.AssetId, s.Elevation, s.DepthMax, s.DepthInit, s.Shape };
                    // TABULAR storage names its area curve. FUNCTIONAL writes A1, A2 and then A0.
                    // Every other shape writes the three dimensions L, W and Z.
                    if (s.Shape == StorageType.TABULAR) pFields.Add(s.Acurve);
                    else if (s.Shape == StorageType.FUNCTIONAL) pFields.AddRange(new object[] { s.A1, s.A2, s.A0 });
                    else pFields.AddRange(new object[] { s.L, s.W, s.Z });
                    // The fields from the surcharge depth to the initial deficit are written for
                    // every shape, after its shape-specific values.
                    pFields.AddRange(new object[] { s.DepthSur, s.EvapFactor, s.SuctionHead, s.Conductivity, s.InitDeficit });
                    DescribedLine(sb, s.Description, pFields.ToArray());
                }
            }
        }

        private void WriteLinks(StringBuilder sb)
        {
            if (Conduits != null && Conduits.Count > 0)
            {
                Section(sb, "CONDUITS");
                sb.AppendLine(";;Name\tFrom Node\tTo Node\tLength\tRoughness\tInOffset\tOutOffset\tInitFlow\tMaxFlow");
                foreach (Conduit c in Conduits)
                    DescribedLine(sb, c.Description, c.AssetId, c.FromNodeId, c.ToNodeId, c.Length, c.Roughness, c.InletOffset, c.OutletOffset, c.FlowInit, c.FlowMax);
            }

            if (Pumps != null && Pumps.Count > 0)
            {
                Section(sb, "PUMPS");
                foreach (Pump p in Pumps)
                    DescribedLine(sb, p.Description, p.AssetId, p.FromNodeId, p.ToNodeId, Name(p.Curve), p.Status == PumpStatus.OFF ? "OFF" : "ON", p.Startup, p.Shutoff);
            }

            if (Orifices != null && Orifices.Count > 0)
            {
                Section(sb, "ORIFICES");
                foreach (Orifice o in Orifices)
                    DescribedLine(sb, o.Description, o.AssetId, o.FromNodeId, o.ToNodeId, o.Type == OrificeType.BOTTOM ? "BOTTOM" : "SIDE", o.Offset, o.Coefficient, o.Gated, o.OpenRate);
            }

            if (Weirs != null && Weirs.Count > 0)
            {
                Section(sb, "WEIRS");
                foreach (Weir w in Weirs)
                {
                    // V-NOTCH is spelled out by hand because a hyphen cannot appear in an enum
                    // member name. Other weir types use their keyword.
                    List<object> pFields = new List<object> { w.AssetId, w.FromNodeId, w.ToNodeId, w.Type == WeirType.VNOTCH ? "V-NOTCH" : Keyword(w.Type), w.Offset, w.Coefficient, w.Gated, w.EndContract, w.TrapezoidalCoef, w.CanSur };
                    // Only roadway weirs add the road width and surface. Any surface other than
                    // GRAVEL writes PAVED.
                    if (w.Type == WeirType.ROADWAY) pFields.AddRange(new object[] { w.Width, w.Surf == RoadwayType.GRAVEL ? "GRAVEL" : "PAVED" });
                    DescribedLine(sb, w.Description, pFields.ToArray());
                }
            }

            if (Outlets != null && Outlets.Count > 0)
            {
                Section(sb, "OUTLETS");
                foreach (Outlet o in Outlets)
                {
                    // An underscore in the rating keyword becomes '/', so TABULAR_DEPTH is written
                    // as TABULAR/DEPTH.
                    List<object> pFields = new List<object> { o.AssetId, o.FromNodeId, o.ToNodeId, o.Offset, Keyword(o.RatingCurveType).Replace("_", "/") };
                    // Tabular ratings name a curve. Functional ratings write a coefficient and an
                    // exponent instead.
                    if (o.RatingCurveType == OutletRatingCurveType.TABULAR_DEPTH || o.RatingCurveType == OutletRatingCurveType.TABULAR_HEAD) pFields.Add(o.Curve);
                    else pFields.AddRange(new object[] { o.Coefficient, o.Exponent });
                    pFields.Add(o.Gated);
                    DescribedLine(sb, o.Description, pFields.ToArray());
                }
            }

            // Cross-sections of conduits, weirs and orifices are collected into one list, so the
            // XSECTIONS header appears once and only when at least one exists.
            List<string> pXSections = new List<string>();
            foreach (Conduit c in Conduits ?? new List<Conduit>())
            {
                XSection x = c.XSection;
                if (x == null) continue;
                // Irregular shapes refer to a transect and street shapes to a street, by name,
                // instead of giving geometry values.
                if (x.Shape == XsectType.IRREGULAR) pXSections.Add(c.AssetId + "\t" + Keyword(x.Shape) + "\t" + x.Tsect);
                else if (x.Shape == XsectType.STREET) pXSections.Add(c.AssetId + "\t" + Keyword(x.Shape) + "\t" + x.Street);
                else if (x.Shape == XsectType.MODBASKETHANDLE) pXSections.Add(string.Join("\t", new object[] { c.AssetId, x.Shape, x.G1, x.Curve, x.G3, x.G4, x.Barrels }.Select(Field)));
                else pXSections.Add(string.Join("\t", new object[] { c.AssetId, x.Shape, x.G1, x.G2, x.G3, x.G4, x.Barrels, x.Culvert }.Select(Field)));
            }
            foreach (Weir w in Weirs ?? new List<Weir>())
            {
                // The weir opening shape comes from the weir type: TRAPEZOIDAL stays TRAPEZOIDAL,
                // VNOTCH becomes TRIANGULAR, and every other type is RECT_OPEN.
                string sShape = w.Type == WeirType.TRAPEZOIDAL ? "TRAPEZOIDAL" : (w.Type == WeirType.VNOTCH ? "TRIANGULAR" : "RECT_OPEN");
                pXSections.Add(string.Join("\t", new object[] { w.AssetId, sShape, w.Height, w.Length, w.SideSlope, w.SideSlope }.Select(Field)));
            }
            foreach (Orifice o in Orifices ?? new List<Orifice>())
            {
                // Every orifice shape other than RECT_CLOSED is written as CIRCULAR. The last two
                // geometry values are always 0.
                string sShape = o.Shape == OrificeShape.RECT_CLOSED ? "RECT_CLOSED" : "CIRCULAR";
                pXSections.Add(string.Join("\t", new object[] { o.AssetId, sShape, o.Height, o.Width, 0.0, 0.0 }.Select(Field)));
            }
            if (pXSections.Count > 0)
            {
                Section(sb, "XSECTIONS");
                pXSections.ForEach(s => sb.AppendLine(s));
            }

            // Only conduits with a non-zero loss, a flap gate or seepage are listed. The others
            // are left to the reader's defaults.
            var pLosses = (Conduits ?? new List<Conduit>()).Where(c => c.EntryLoss != 0 || c.ExitLoss != 0 || c.AvgLoss != 0 || c.Gated || c.Seepage != 0).ToList();
            if (pLosses.Count > 0)
            {
                Section(sb, "LOSSES");
                foreach (Conduit c in pLosses)
                    Line(sb, c.AssetId, c.EntryLoss, c.ExitLoss, c.AvgLoss, c.Gated, c.Seepage);
            }

            if (Streets != null && Streets.Count > 0)
            {
                Section(sb, "STREETS");
                foreach (Street s in Streets)
                    Line(sb, s.AssetId, s.Tcrown, s.Hcurb, s.Sx, s.nRoad, s.a, s.W, s.Sides == StreetSides.RIGHT ? "1" : "2", s.Tback, s.Sback, s.nBack);
            }

            if (Inlets != null && Inlets.Count > 0)
            {
                Section(sb, "INLETS");
                foreach (Inlet i in Inlets)
                {
                    InletType t = i.Type;
                    // Each inlet type writes its own parameter set. An inlet type not named here
                    // writes no line at all.
                    if (t == InletType.DropGrate || t == InletType.SlottedDrain)
                        Line(sb, i.AssetId, t, i.Length, i.Width, Regex.Replace(Keyword(i.GrateType), "_([0-9])", "-$1"), i.Aopen, i.Vsplash);
                    else if (t == InletType.CurbOpening || t == InletType.VerticalCurbOpening)
                        Line(sb, i.AssetId, t, i.CurbLength, i.Height, i.Throat);
                    else if (t == InletType.Slotted)
                        Line(sb, i.AssetId, t, i.Length, i.Width);
                    else if (t == InletType.CustomInlet)
                        Line(sb, i.AssetId, t, i.Curve);
                }
            }

            // Inlet usage is stored on the conduit. Each line names the conduit, its inlet design
            // and the capture node.
            var pInletUsage = (Conduits ?? new List<Conduit>()).Where(c => c.Inlet != null).ToList();
            if (pInletUsage.Count > 0)
            {
                Section(sb, "INLET_USAGE");
                foreach (Conduit c in pInletUsage)
                    Line(sb, c.AssetId, c.Inlet.Inlet, c.Inlet.Node, c.Inlet.Number, c.Inlet.Clogged, c.Inlet.Qmax, c.Inlet.aLocal, c.Inlet.wLocal, c.Inlet.Placement);
            }

            // Transects are written with the links because irregular cross-sections refer to them
            // by name.
            if (Transects != null && Transects.Count > 0)
                WriteTransects(sb);
        }

        private void WriteQuality(StringBuilder sb)
        {
            if (Pollutants != null && Pollutants.Count > 0)
            {
                Section(sb, "POLLUTANTS");
                foreach (Pollutant p in Pollutants)
                    Line(sb, p.AssetId, p.Units, p.Crain, p.Cgw, p.Cii, p.Kdecay, p.Sflag, Name(p.CoPoll), p.CoFract, p.Cdwf, p.Cinit);
            }

            if (Landuses != null && Landuses.Count > 0)
            {
                Section(sb, "LANDUSES");
                foreach (Landuse l in Landuses)
                    Line(sb, l.AssetId, l.SweepInterval, l.Availability, l.LastSweep);
            }

            // The coverage, loading, buildup and washoff sections are each written only when at
            // least one asset has entries for them.
            var pCover = (Subcatchments ?? new List<Subcatchment>()).Where(s => s.Coverage?.Landuses != null && s.Coverage.Landuses.Count > 0).ToList();
            if (pCover.Count > 0)
            {
                Section(sb, "COVERAGES");
                foreach (Subcatchment s in pCover)
                    foreach (CovItem c in s.Coverage.Landuses)
                        Line(sb, s.AssetId, c.Landuse, c.Percent);
            }

            var pLoad = (Subcatchments ?? new List<Subcatchment>()).Where(s => s.Loading?.Buildups != null && s.Loading.Buildups.Count > 0).ToList();
            if (pLoad.Count > 0)
            {
                Section(sb, "LOADINGS");
                foreach (Subcatchment s in pLoad)
                    foreach (LoadItem l in s.Loading.Buildups)
                        Line(sb, s.AssetId, l.Pollut, l.InitBuildup);
            }

            var pBuildup = (Landuses ?? new List<Landuse>()).Where(l => l.Buildups != null && l.Buildups.Count > 0).ToList();
            if (pBuildup.Count > 0)
            {
                Section(sb, "BUILDUP");
                foreach (Landuse l in pBuildup)
                    foreach (Buildup b in l.Buildups)
                        Line(sb, l.AssetId, b.Pollutant, b.FuncType, b.C1, b.C2, string.IsNullOrEmpty(b.C3) ? "0" : b.C3, b.PerUnit);
            }

            var pWashoff = (Landuses ?? new List<Landuse>()).Where(l => l.Washoffs != null && l.Washoffs.Count > 0).ToList();
            if (pWashoff.Count > 0)
            {
                Section(sb, "WASHOFF");
                foreach (Landuse l in pWashoff)
                    foreach (Washoff w in l.Washoffs)
                        Line(sb, l.AssetId, w.Pollutant, w.FuncType, w.C1, w.C2, w.SweepRmvl, w.BmpRmvl);
            }

            List<string> pTreatments = new List<string>();
            // Treatment lines come from junctions, storages, outfalls and dividers, in that order,
            // as GetNodeTreatments yields them.
            foreach (var n in GetNodeTreatments())
                if (n.Treatment?.Treatments != null)
                    foreach (TreatItem t in n.Treatment.Treatments)
                        pTreatments.Add(n.ID + "\t" + t.Pollut + "\t" + t.Func);
            if (pTreatments.Count > 0)
            {
                Section(sb, "TREATMENT");
                pTreatments.ForEach(s => sb.AppendLine(s));
            }
        }

        private IEnumerable<(string ID, Inflow Inflows, Treatment Treatment)> GetNodeTreatments()
        {
            // The four node kinds are yielded as (ID, inflows, treatment) tuples in a fixed order.
            // WriteQuality and WriteInflows both use this, so their sections follow the same node
            // order. A null list is skipped.
            if (Junctions != null) foreach (Junction p in Junctions) yield return (p.AssetId, p.Inflows, p.Treatment);
            if (Storages != null) foreach (Storage p in Storages) yield return (p.AssetId, p.Inflows, p.Treatment);
            if (Outfalls != null) foreach (Outfall p in Outfalls) yield return (p.AssetId, p.Inflows, p.Treatment);
            if (Dividers != null) foreach (Divider p in Dividers) yield return (p.AssetId, p.Inflows, p.Treatment);
        }

        private void WriteInflows(StringBuilder sb)
        {
            // One pass over the nodes fills all three lists. Each list then becomes its own
            // section, but only when it is non-empty.
            List<string> pInflows = new List<string>(), pDWFs = new List<string>(), pRDIIs = new List<string>();
            foreach (var n in GetNodeTreatments())
            {
                // A node without inflow data writes nothing to any of the three sections.
                if (n.Inflows == null) continue;
                if (n.Inflows.Inflows != null)
                {
                    foreach (InflowItem i in n.Inflows.Inflows)
                    {
                        // The FLOW constituent is special. Its type is written as FLOW and its
                        // mass factor as 1.0 whatever is stored, so a FLOW item with Mfactor 2.5
                        // still writes 1.
                        bool bFlow = i.Pollut == "FLOW";
                        // An empty series name is written as a pair of quotes, so the fields after
                        // it keep their columns.
                        string sSeries = string.IsNullOrEmpty(i.Tseries) ? "\"\"" : i.Tseries;
                        pInflows.Add(string.Join("\t", new object[] { n.ID, i.Pollut, sSeries, bFlow ? "FLOW" : Keyword(i.Type), bFlow ? 1.0 : i.Mfactor, i.Sfactor, i.Base, i.Pat }.Select(Field)));
                    }
                }
                if (n.Inflows.DWFs != null)
                    foreach (DWF d in n.Inflows.DWFs)
                        pDWFs.Add(string.Join("\t", new object[] { n.ID, d.Pollut, d.Base, Quote(d.Pat1), Quote(d.Pat2), Quote(d.Pat3), Quote(d.Pat4) }.Select(Field)));
                // A node gets an RDII line only when it names a unit hydrograph group. The sewer
                // area goes through Field for invariant formatting.
                if (n.Inflows.RDII != null && !string.IsNullOrEmpty(n.Inflows.RDII.UHgroup))
                    pRDIIs.Add(n.ID + "\t" + n.Inflows.RDII.UHgroup + "\t" + Field(n.Inflows.RDII.SewerArea));
            }
            if (pInflows.Count > 0) { Section(sb, "INFLOWS"); pInflows.ForEach(s => sb.AppendLine(s)); }
            if (pDWFs.Count > 0) { Section(sb, "DWF"); pDWFs.ForEach(s => sb.AppendLine(s)); }
            if (pRDIIs.Count > 0) { Section(sb, "RDII"); pRDIIs.ForEach(s => sb.AppendLine(s)); }
        }

        private static string Quote(string sName)
        {
            // Unlike FilePath, this never resolves against the project folder. A null name gives
            // an empty quoted field.
            return "\"" + (sName ?? "") + "\"";
        }

        private void WriteCurvesAndSeries(StringBuilder sb)
        {
            // Unit hydrograph groups are written before the curves.
            if (UHGroups != null && UHGroups.Count > 0)
                WriteHydrographs(sb);

            if (Curves != null && Curves.Count > 0)
            {
                Section(sb, "CURVES");
                foreach (Curve c in Curves)
                {
                    // Pump curves take their type from the pump type keyword with "TYPE" replaced
                    // by "PUMP", so a keyword such as TYPE3 becomes PUMP3. Other curves use the
                    // curve-type keyword.
                    string sType = c.Type == CurveType.PUMP ? Keyword(c.PumpType).Replace("TYPE", "PUMP") : Keyword(c.Type);
                    float[][] pValues = c.Values ?? new float[0][];
                    // A curve with no points still writes its name and type, so references to it
                    // do not fail.
                    if (pValues.Length == 0)
                    {
                        DescribedLine(sb, c.Description, c.AssetId, sType);
                        continue;
                    }
                    for (int i = 0; i < pValues.Length; i++)
                    {
                        // Only the first point line carries the type and the description. Later
                        // lines repeat just the ID. Every point array needs at least two entries.
                        if (i == 0) DescribedLine(sb, c.Description, c.AssetId, sType, pValues[i][0], pValues[i][1]);
                        else Line(sb, c.AssetId, pValues[i][0], pValues[i][1]);
                    }
                }
            }

            if (TimeSeries != null && TimeSeries.Count > 0)
                WriteTimeSeries(sb);

            if (Patterns != null && Patterns.Count > 0)
            {
                Section(sb, "PATTERNS");
                foreach (Pattern p in Patterns)
                {
                    float[] pValues = p.Values ?? new float[0];
                    // Six factors a line; the first line names the pattern type.
                    for (int i = 0; i == 0 || i < pValues.Length; i += 6)
                    {
                        List<object> pFields = new List<object> { p.AssetId };
                        if (i == 0) pFields.Add(p.Type);
                        pFields.AddRange(pValues.Skip(i).Take(6).Cast<object>());
                        if (i == 0) DescribedLine(sb, p.Description, pFields.ToArray());
                        else Line(sb, pFields.ToArray());
                    }
                }
            }

            if (TimeEvents != null && TimeEvents.Count > 0)
            {
                Section(sb, "EVENTS");
                // Each event's start and end are split into a date field and a 24-hour HH:mm
                // field.
                foreach (TimeEvent e in TimeEvents)
                    Line(sb, e.Start.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), e.Start.ToString("HH:mm", CultureInfo.InvariantCulture),
                        e.End.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), e.End.ToString("HH:mm", CultureInfo.InvariantCulture));
            }
        }

        private void WriteTimeSeries(StringBuilder sb)
        {
            Section(sb, "TIMESERIES");
            foreach (TimeSeries s in TimeSeries)
            {
                // A file-based series writes a single FILE line. Its path is quoted but not
                // resolved against the project folder.
                if (s.UseFile)
                {
                    sb.AppendLine(s.AssetId + "\tFILE\t" + Quote(s.File));
                    continue;
                }
                // A series with neither a file nor values writes nothing, so it does not appear in
                // the section.
                if (s.Values == null) continue;
                foreach (string[] pValue in s.Values)
                {
                    // Each row is read as date, time and value. Rows with fewer than three entries
                    // are skipped.
                    if (pValue == null || pValue.Length < 3) continue;
                    // A series without dates gives only the time and the value.
                    if (string.IsNullOrEmpty(pValue[0])) Line(sb, s.AssetId, pValue[1], pValue[2]);
                    else Line(sb, s.AssetId, pValue[0], pValue[1], pValue[2]);
                }
            }
        }

        private void WriteTransects(StringBuilder sb)
        {
            Section(sb, "TRANSECTS");
            foreach (Transect t in Transects)
            {
                // Values holds (station, elevation) pairs; a GR line gives elevation first.
                float[][] pPoints = t.Values ?? new float[0][];
                // NC sets the roughness of the left bank, right bank and channel for the transect
                // that follows.
                Line(sb, "NC", t.Nleft, t.Nright, t.Nchannel);
                // X1 gives the point count and the bank stations. The three fields after Xright
                // are always 0, followed by the length, width and elevation factors.
                Line(sb, "X1", t.AssetId, pPoints.Length, t.Xleft, t.Xright, 0.0, 0.0, 0.0, t.Lfactor, t.Wfactor, t.Eoffset);
                // Points are written five to a GR line. For example, 12 points give lines of 5, 5
                // and 2, each point as elevation then station.
                for (int i = 0; i < pPoints.Length; i += 5)
                    Line(sb, new object[] { "GR" }.Concat(pPoints.Skip(i).Take(5).SelectMany(p => new object[] { p[1], p[0] })).ToArray());
            }
        }

        private void WriteHydrographs(StringBuilder sb)
        {
            Section(sb, "HYDROGRAPHS");
            foreach (UHGroup g in UHGroups)
            {
                // The first line of a group names its rain gage, or "*" when there is none. The
                // hydrograph lines below carry month, response term and parameters.
                Line(sb, g.AssetId, Name(g.Raingage));
                foreach (UnitHydrograph u in g.UHs ?? new List<UnitHydrograph>())
                    Line(sb, g.AssetId, u.Month, u.Term, u.R, u.T, u.K, u.Dmax, u.Drec, u.D0);
            }
        }

        private void WriteControls(StringBuilder sb, SWMMOutageInfo pSWMMOutageInfo)
        {
            // A null outage info adds nothing. CONTROLS is written only when there are user rules
            // or outage rules.
            string sOutage = pSWMMOutageInfo?.GetControlStatement() ?? "";
            if (string.IsNullOrWhiteSpace(RuleBasedControls) && string.IsNullOrEmpty(sOutage)) return;
            Section(sb, "CONTROLS");
            // User rules come before the outage rules. Trailing whitespace is trimmed so the next
            // section's blank separator is not doubled.
            if (!string.IsNullOrWhiteSpace(RuleBasedControls)) sb.AppendLine(RuleBasedControls.TrimEnd());
            if (!string.IsNullOrEmpty(sOutage)) sb.AppendLine(sOutage.TrimEnd());
        }

        private void WriteMap(StringBuilder sb)
        {
            List<string> pTags = new List<string>();
            // Tags are grouped by the category words Gage, Subcatch, Node and Link. Only assets
            // with a tag are listed.
            foreach (Raingage g in Raingages ?? new List<Raingage>()) if (!string.IsNullOrEmpty(g.Tag)) pTags.Add("Gage\t" + g.AssetId + "\t" + g.Tag);
            foreach (Subcatchment s in Subcatchments ?? new List<Subcatchment>()) if (!string.IsNullOrEmpty(s.Tag)) pTags.Add("Subcatch\t" + s.AssetId + "\t" + s.Tag);
            foreach (Junction p in Junctions ?? new List<Junction>()) if (!string.IsNullOrEmpty(p.Tag)) pTags.Add("Node\t" + p.AssetId + "\t" + p.Tag);
            foreach (Outfall p in Outfalls ?? new List<Outfall>()) if (!string.IsNullOrEmpty(p.Tag)) pTags.Add("Node\t" + p.AssetId + "\t" + p.Tag);
            foreach (Divider p in Dividers ?? new List<Divider>()) if (!string.IsNullOrEmpty(p.Tag)) pTags.Add("Node\t" + p.AssetId + "\t" + p.Tag);
            foreach (Storage p in Storages ?? new List<Storage>()) if (!string.IsNullOrEmpty(p.Tag)) pTags.Add("Node\t" + p.AssetId + "\t" + p.Tag);
            foreach (Conduit p in Conduits ?? new List<Conduit>()) if (!string.IsNullOrEmpty(p.Tag)) pTags.Add("Link\t" + p.AssetId + "\t" + p.Tag);
            foreach (Pump p in Pumps ?? new List<Pump>()) if (!string.IsNullOrEmpty(p.Tag)) pTags.Add("Link\t" + p.AssetId + "\t" + p.Tag);
            foreach (Orifice p in Orifices ?? new List<Orifice>()) if (!string.IsNullOrEmpty(p.Tag)) pTags.Add("Link\t" + p.AssetId + "\t" + p.Tag);
            foreach (Weir p in Weirs ?? new List<Weir>()) if (!string.IsNullOrEmpty(p.Tag)) pTags.Add("Link\t" + p.AssetId + "\t" + p.Tag);
            foreach (Outlet p in Outlets ?? new List<Outlet>()) if (!string.IsNullOrEmpty(p.Tag)) pTags.Add("Link\t" + p.AssetId + "\t" + p.Tag);
            if (pTags.Count > 0) { Section(sb, "TAGS"); pTags.ForEach(s => sb.AppendLine(s)); }

            // GetNodes supplies each node asset with its X and Y. The list is built once to test
            // for emptiness and then written.
            var pNodes = GetNodes().ToList();
            if (pNodes.Count > 0)
            {
                Section(sb, "COORDINATES");
                foreach (var n in pNodes) Line(sb, n.Asset.AssetId, n.X, n.Y);
            }

            List<string> pVertices = new List<string>();
            // This local function appends straight into pVertices, so vertices of every link kind
            // end up under one VERTICES header.
            void AddVertices(string sID, List<Vertix> pPoints)
            {
                if (pPoints == null) return;
                foreach (Vertix v in pPoints) pVertices.Add(sID + "\t" + Field(v.X) + "\t" + Field(v.Y));
            }
            foreach (Conduit p in Conduits ?? new List<Conduit>()) AddVertices(p.AssetId, p.Points);
            foreach (Pump p in Pumps ?? new List<Pump>()) AddVertices(p.AssetId, p.Points);
            foreach (Orifice p in Orifices ?? new List<Orifice>()) AddVertices(p.AssetId, p.Points);
            foreach (Weir p in Weirs ?? new List<Weir>()) AddVertices(p.AssetId, p.Points);
            foreach (Outlet p in Outlets ?? new List<Outlet>()) AddVertices(p.AssetId, p.Points);
            if (pVertices.Count > 0) { Section(sb, "VERTICES"); pVertices.ForEach(s => sb.AppendLine(s)); }

            // Only subcatchments with outline points get POLYGONS lines, one line per point.
            var pPolygons = (Subcatchments ?? new List<Subcatchment>()).Where(s => s.Points != null && s.Points.Count > 0).ToList();
            if (pPolygons.Count > 0)
            {
                Section(sb, "POLYGONS");
                foreach (Subcatchment s in pPolygons)
                    foreach (Vertix v in s.Points) Line(sb, s.AssetId, v.X, v.Y);
            }

            // Raingage positions go in SYMBOLS rather than COORDINATES, which holds node positions
            // only.
            if (Raingages != null && Raingages.Count > 0)
            {
                Section(sb, "SYMBOLS");
                foreach (Raingage g in Raingages) Line(sb, g.AssetId, g.X, g.Y);
            }
        }

        #endregion
    }
}
