/*
 * Parses SWMM input sections into the editor's model objects; each section is handed in as a list
 * of lines whose columns are split on tabs. ReadOptions first calls IsImplicit on the whole
 * section, so every solver setting can be sent to the implicit or the dynamic-wave option group
 * before FLOW_ROUTING has been reached. ReadEvaporation and ReadTemperature fill
 * SWMMModelInfo.Climatology and create its sub-objects on demand. A TEMPERATURE key in the
 * temperature section writes the evaporation type, so the evaporation section has to be read
 * first. GetInterfaceFiles and GetRaingages return new lists. Unreadable values fall back to fixed
 * defaults instead of raising an error.
 */
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.IO;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// SWMM的INP文件读写类
    /// </summary>
    public partial class SWMMInpReader
    {
        /// <summary>
        /// 是否是隐式（implicit）的
        /// </summary>
        /// <param name="pLineList"></param>
        /// <returns></returns>
        private bool IsImplicit(List<string> pLineList)
        {
            // A null list counts as not implicit; an empty list falls through the loop to the same
            // false result.
            if (pLineList == null) return false;

            // Only the first line whose key matches FLOW_ROUTING, ignoring case, decides the
            // answer. The method returns from inside the loop at that line, so later FLOW_ROUTING
            // lines are never looked at.
            foreach (var line in pLineList)
            {
                string str = line;
                if (string.IsNullOrEmpty(str)) { continue; }
                string occName = str.GetFirstToken("\t");
                if (string.IsNullOrEmpty(occName)) { continue; }
                if (!occName.StrMatch("FLOW_ROUTING", StringComparison.OrdinalIgnoreCase)) { continue; }
                str = str.TrimFirstToken("\t");
                // The whole text after the key's tab is passed to StrMatch with IMPLICIT and a
                // case-insensitive comparison, so the result depends on that remainder alone.
                return str.StrMatch("IMPLICIT", StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }

        /// <summary>
        /// 读取模拟选项
        /// </summary>
        /// <param name="pLineList"></param>
        /// <returns></returns>
        private bool ReadOptions(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            // Computed before the loop because FORCE_MAIN_EQUATION, VARIABLE_STEP, THREADS and
            // similar keys may come before the FLOW_ROUTING line. Scanning first lets each of them
            // pick its option group wherever FLOW_ROUTING sits in the section.
            bool isImplicit = IsImplicit(pLineList);
            // pLineList must be non-null here: IsImplicit accepts null, but a foreach over null
            // throws.
            foreach (var line in pLineList)
            {
                string str = line;
                if (string.IsNullOrEmpty(str)) { continue; }
                //要先去除注释
                if (str.IndexOf(";") >= 0) str = str.GetFirstToken(";");
                string occName = str.GetFirstToken("\t");
                if (string.IsNullOrEmpty(occName)) { continue; }

                // Everything after the key's tab becomes the value. A line with a key but no value
                // is skipped by the next check and leaves the model's current setting as it was.
                string value = str.TrimFirstToken("\t");
                if (string.IsNullOrEmpty(value)) { continue; }

                //根据字段解析
                switch (occName.ToUpper())
                {
                    case "FLOW_UNITS":
                        {
                            SWMMFlowUnit tmpUnit = SWMMFlowUnit.CFS;
                            // Enum.TryParse sets its out value to the enum's default member on
                            // failure, so the explicit reset is what gives CFS for an unknown
                            // unit. This overload is case-sensitive and also accepts numeric
                            // strings, so a lower-case name falls back to CFS while a digit string
                            // maps to the member with that value.
                            if (!Enum.TryParse(value, out tmpUnit)) tmpUnit = SWMMFlowUnit.CFS;
                            pModelInfo.OptionSimulation.OptionGeneral.FlowUnit = tmpUnit;
                        }
                        break;
                    case "INFILTRATION":
                        {
                            InfiltrationType tmpLoss = InfiltrationType.Horton;
                            // Same pattern: a model name that does not parse ends up as Horton.
                            if (!Enum.TryParse(value, out tmpLoss)) tmpLoss = InfiltrationType.Horton;
                            pModelInfo.OptionSimulation.OptionGeneral.InfilModel = tmpLoss;
                        }
                        break;
                    case "FLOW_ROUTING":
                        {
                            // Dynamic_Wave is the catch-all. The comparisons are exact and
                            // case-sensitive, so only STEADY, KINWAVE and IMPLICIT in upper case
                            // select another model; any other text, DYNWAVE included, keeps
                            // Dynamic_Wave.
                            pModelInfo.OptionSimulation.OptionGeneral.RoutingModel = RoutingModel.Dynamic_Wave;
                            if (value == "STEADY") pModelInfo.OptionSimulation.OptionGeneral.RoutingModel = RoutingModel.Steady_Flow;
                            else if (value == "KINWAVE") pModelInfo.OptionSimulation.OptionGeneral.RoutingModel = RoutingModel.Kinematic_Wave;
                            else if (value == "IMPLICIT") pModelInfo.OptionSimulation.OptionGeneral.RoutingModel = RoutingModel.Implicit_FSGI;
                        }
                        break;
                    case "LINK_OFFSETS":
                        {
                            // Depth unless the value is exactly ELEVATION, in upper case.
                            pModelInfo.OptionSimulation.OptionGeneral.LinkOffsets = LinkOffsets.Depth;
                            if (value == "ELEVATION") pModelInfo.OptionSimulation.OptionGeneral.LinkOffsets = LinkOffsets.Elevation;
                        }
                        break;
                    case "MIN_SLOPE":
                        {
                            // Str2Dbl receives 0 as its fallback, so an unreadable slope is stored
                            // as that fallback rather than rejected. The same holds for every
                            // numeric option below.
                            pModelInfo.OptionSimulation.OptionGeneral.MinSlope = value.Str2Dbl(0);
                        }
                        break;
                    case "ALLOW_PONDING":
                        {
                            pModelInfo.OptionSimulation.OptionGeneral.AllowPonding = value.Str2Bool(false);
                        }
                        break;
                    case "IGNORE_RAINFALL":
                        {
                            // The file names what to ignore, while the model stores what to
                            // include, so each IGNORE_ value is negated. A value Str2Bool reads as
                            // true clears the matching Include flag; the false fallback leaves it
                            // included.
                            pModelInfo.OptionSimulation.OptionGeneral.IncludeRainfall = !value.Str2Bool(false);
                        }
                        break;
                    case "IGNORE_SNOWMELT":
                        {
                            pModelInfo.OptionSimulation.OptionGeneral.IncludeSnowMelt = !value.Str2Bool(false);
                        }
                        break;
                    case "IGNORE_GROUNDWATER":
                        {
                            pModelInfo.OptionSimulation.OptionGeneral.IncludeGroundwater = !value.Str2Bool(false);
                        }
                        break;
                    case "IGNORE_RDII":
                        {
                            pModelInfo.OptionSimulation.OptionGeneral.IncludeRDII = !value.Str2Bool(false);
                        }
                        break;
                    case "IGNORE_ROUTING":
                        {
                            pModelInfo.OptionSimulation.OptionGeneral.IncludeRouting = !value.Str2Bool(false);
                        }
                        break;
                    case "IGNORE_QUALITY":
                        {
                            pModelInfo.OptionSimulation.OptionGeneral.IncludeQuality = !value.Str2Bool(false);
                        }
                        break;
                    case "SKIP_STEADY_STATE":
                        {
                            // Unlike the IGNORE_ keys, this flag is stored without negation.
                            pModelInfo.OptionSimulation.OptionTimeSteps.SkipSteadyFlow = value.Str2Bool(false);
                        }
                        break;
                    #region 设计过（日期型时间型）
                    case "START_DATE":
                        {
                            // A date that fails to parse falls back to today. Parsing depends on
                            // the current culture.
                            DateTime tmpDTime = DateTime.Now.Date;
                            if (!DateTime.TryParse(value, out tmpDTime)) tmpDTime = DateTime.Now.Date;
                            // Only the date part is kept; the time of day arrives on its own
                            // START_TIME line.
                            pModelInfo.OptionSimulation.OptionDates.StartDay = tmpDTime.Date;
                        }
                        break;
                    case "START_TIME":
                        {
                            // Time values are kept as the raw text, with no parsing or checking.
                            pModelInfo.OptionSimulation.OptionDates.StartTime = value;
                        }
                        break;
                    case "REPORT_START_DATE":
                        {
                            // Same fallback as START_DATE: a report start date that does not parse
                            // becomes today's date.
                            DateTime tmpDTime = DateTime.Now.Date;
                            if (!DateTime.TryParse(value, out tmpDTime)) tmpDTime = DateTime.Now.Date;
                            pModelInfo.OptionSimulation.OptionDates.ReportStartDay = tmpDTime.Date;
                        }
                        break;
                    case "REPORT_START_TIME":
                        {
                            pModelInfo.OptionSimulation.OptionDates.ReportStartTime = value;
                        }
                        break;
                    case "END_DATE":
                        {
                            DateTime tmpDTime = DateTime.Now.Date;
                            if (!DateTime.TryParse(value, out tmpDTime)) tmpDTime = DateTime.Now.Date;
                            pModelInfo.OptionSimulation.OptionDates.EndDay = tmpDTime.Date;
                        }
                        break;
                    case "END_TIME":
                        {
                            pModelInfo.OptionSimulation.OptionDates.EndTime = value;
                        }
                        break;
                    #endregion
                    case "SWEEP_START":
                        {
                            // Street-sweeping bounds stay as raw text, like the time values.
                            pModelInfo.OptionSimulation.OptionDates.SweepingStart = value;
                        }
                        break;
                    case "SWEEP_END":
                        {
                            pModelInfo.OptionSimulation.OptionDates.SweepingEnd = value;
                        }
                        break;
                    case "DRY_DAYS":
                        {
                            pModelInfo.OptionSimulation.OptionDates.DryDays = value.Str2Dbl(0);
                        }
                        break;
                    case "REPORT_STEP":
                        {
                            // Step lengths are stored as the text given, without conversion to
                            // numbers.
                            pModelInfo.OptionSimulation.OptionTimeSteps.ReportStep = value;
                        }
                        break;
                    case "WET_STEP":
                        {
                            pModelInfo.OptionSimulation.OptionTimeSteps.WetStep = value;
                        }
                        break;
                    case "DRY_STEP":
                        {
                            pModelInfo.OptionSimulation.OptionTimeSteps.DryStep = value;
                        }
                        break;
                    case "ROUTING_STEP":
                        {
                            pModelInfo.OptionSimulation.OptionTimeSteps.RoutingStep = value;
                        }
                        break;
                    case "RULE_STEP":
                        {
                            pModelInfo.OptionSimulation.OptionTimeSteps.RuleStep = value;
                        }
                        break;
                    case "INERTIAL_DAMPING":
                        {
                            // Inside a switch, continue applies to the enclosing foreach. With
                            // implicit routing this line is therefore dropped entirely, and
                            // InertialTerms keeps its earlier value.
                            if (isImplicit) continue;

                            // NONE maps to Keep and FULL maps to Ignore; any other value, such as
                            // PARTIAL, gives Dampen. Values are compared case-sensitively here.
                            pModelInfo.OptionSimulation.OptionDynamicWave.InertialTerms = InertialTerm.Dampen;
                            if (value == "NONE") pModelInfo.OptionSimulation.OptionDynamicWave.InertialTerms = InertialTerm.Keep;
                            else if (value == "FULL") pModelInfo.OptionSimulation.OptionDynamicWave.InertialTerms = InertialTerm.Ignore;
                        }
                        break;
                    case "NORMAL_FLOW_LIMITED":
                        {
                            // Both is the fallback. The value is upper-cased first, so SLOPE,
                            // FROUDE or NONE match in any case; anything else keeps Both.
                            pModelInfo.OptionSimulation.OptionDynamicWave.NormalFlowCriterion = NormalFlowCriterion.Both;
                            if (!string.IsNullOrEmpty(value)) value = value.ToUpper();
                            if (value == "SLOPE") pModelInfo.OptionSimulation.OptionDynamicWave.NormalFlowCriterion = NormalFlowCriterion.Slope;
                            else if (value == "FROUDE") pModelInfo.OptionSimulation.OptionDynamicWave.NormalFlowCriterion = NormalFlowCriterion.Froude_Number;
                            else if (value == "NONE") pModelInfo.OptionSimulation.OptionDynamicWave.NormalFlowCriterion = NormalFlowCriterion.None;
                        }
                        break;
                    case "FORCE_MAIN_EQUATION":
                        {
                            // Under implicit routing the equation goes to the implicit group,
                            // otherwise to the dynamic-wave group. In either group only D-W, in
                            // any case, selects Darcy_Weisbach; any other value gives
                            // Hazen_Williams.
                            if (isImplicit)
                            {
                                pModelInfo.OptionSimulation.OptionImplicit.FMEquation = ForceMainEquation.Hazen_Williams;
                                if (value.ToUpper() == "D-W") pModelInfo.OptionSimulation.OptionImplicit.FMEquation = ForceMainEquation.Darcy_Weisbach;
                            }
                            else
                            {
                                pModelInfo.OptionSimulation.OptionDynamicWave.FMEquation = ForceMainEquation.Hazen_Williams;
                                if (value.ToUpper() == "D-W") pModelInfo.OptionSimulation.OptionDynamicWave.FMEquation = ForceMainEquation.Darcy_Weisbach;
                            }
                        }
                        break;
                    case "SURCHARGE_METHOD":
                        {
                            // Extran unless the value is SLOT in any case. This key has no
                            // implicit branch and always writes the dynamic-wave group.
                            pModelInfo.OptionSimulation.OptionDynamicWave.SurchargeMethod = SurchargeMethod.Extran;
                            if (value.ToUpper() == "SLOT") pModelInfo.OptionSimulation.OptionDynamicWave.SurchargeMethod = SurchargeMethod.Slot;
                        }
                        break;
                    case "VARIABLE_STEP":
                        {
                            // The four keys from here to MAX_TRIALS, plus MINIMUM_STEP and
                            // THREADS, split the same way as FORCE_MAIN_EQUATION, using Str2Dbl or
                            // Str2Int with a 0 fallback.
                            if (isImplicit)
                                pModelInfo.OptionSimulation.OptionImplicit.VariableStepAdjusted = value.Str2Dbl(0);
                            else
                                pModelInfo.OptionSimulation.OptionDynamicWave.VariableStepAdjusted = value.Str2Dbl(0);
                        }
                        break;
                    case "LENGTHENING_STEP":
                        {
                            if (isImplicit)
                                pModelInfo.OptionSimulation.OptionImplicit.LengtheningStep = value.Str2Dbl(0);
                            else
                                pModelInfo.OptionSimulation.OptionDynamicWave.LengtheningStep = value.Str2Dbl(0);
                        }
                        break;
                    case "MIN_SURFAREA":
                        {
                            if (isImplicit)
                                pModelInfo.OptionSimulation.OptionImplicit.MinSurfArea = value.Str2Dbl(0);
                            else
                                pModelInfo.OptionSimulation.OptionDynamicWave.MinSurfArea = value.Str2Dbl(0);
                        }
                        break;
                    case "MAX_TRIALS":
                        {
                            if (isImplicit)
                                pModelInfo.OptionSimulation.OptionImplicit.MaxTrials = value.Str2Int(0);
                            else
                                pModelInfo.OptionSimulation.OptionDynamicWave.MaxTrials = value.Str2Int(0);
                        }
                        break;
                    case "HEAD_TOLERANCE":
                        {
                            // HEAD_TOLERANCE has no implicit counterpart. Under implicit routing
                            // the line is skipped through continue, and HeadTol keeps its earlier
                            // value.
                            if (isImplicit) continue;
                            pModelInfo.OptionSimulation.OptionDynamicWave.HeadTol = value.Str2Dbl(0);
                        }
                        break;
                    case "SYS_FLOW_TOL":
                        {
                            // Both flow tolerances go to the time-step group, whatever the routing
                            // model.
                            pModelInfo.OptionSimulation.OptionTimeSteps.SysFlowTol = value.Str2Dbl(0);
                        }
                        break;
                    case "LAT_FLOW_TOL":
                        {
                            pModelInfo.OptionSimulation.OptionTimeSteps.LatFlowTol = value.Str2Dbl(0);
                        }
                        break;
                    case "MINIMUM_STEP":
                        {
                            if (isImplicit)
                                pModelInfo.OptionSimulation.OptionImplicit.VariableMinStep = value.Str2Dbl(0);
                            else
                                pModelInfo.OptionSimulation.OptionDynamicWave.VariableMinStep = value.Str2Dbl(0);
                        }
                        break;
                    case "THREADS":
                        {
                            if (isImplicit)
                                pModelInfo.OptionSimulation.OptionImplicit.Threads = value.Str2Int(0);
                            else
                                pModelInfo.OptionSimulation.OptionDynamicWave.Threads = value.Str2Int(0);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Reaching the end returns true; bad values have already been replaced by their
            // fallbacks instead of ending the read.
            return true;
        }

        /// <summary>
        /// 获取所有接口文件
        /// </summary>
        /// <param name="pLineList"></param>
        /// <returns></returns>
        private List<CyneTra.Editor.SWMM.InterfaceFile> GetInterfaceFiles(List<string> pLineList)
        {
            // Builds a new list on each call. Lines are not comment-stripped, and a line missing
            // its mode, type or file name is dropped rather than added half-filled.
            List<CyneTra.Editor.SWMM.InterfaceFile> allIfcFls = new List<CyneTra.Editor.SWMM.InterfaceFile>();
            foreach (var line in pLineList)
            {
                string str = line;
                if (string.IsNullOrEmpty(str)) { continue; }
                string useSave = str.GetFirstToken("\t");
                if (string.IsNullOrEmpty(useSave)) { continue; }
                CyneTra.Editor.SWMM.InterfaceFile ifcFl = new CyneTra.Editor.SWMM.InterfaceFile();
                // The mode is matched after upper-casing, so use or Save are accepted; any other
                // first token skips the line.
                useSave = useSave.ToUpper();
                if (useSave == "USE") ifcFl.Mode = InterfaceFileMode.USE;
                else if (useSave == "SAVE") ifcFl.Mode = InterfaceFileMode.SAVE;
                else continue;

                str = str.TrimFirstToken("\t");
                string rrhi = str.GetFirstToken("\t");
                if (string.IsNullOrEmpty(rrhi)) { continue; }

                rrhi = rrhi.ToUpper();
                // In the default branch, continue moves the outer foreach to the next line, so an
                // unknown file type discards the half-built entry.
                switch (rrhi)
                {
                    case "RAINFALL":
                        ifcFl.FileType = InterfaceFileType.RAINFALL;
                        break;
                    case "RUNOFF":
                        ifcFl.FileType = InterfaceFileType.RUNOFF;
                        break;
                    case "HOTSTART":
                        ifcFl.FileType = InterfaceFileType.HOTSTART;
                        break;
                    case "RDII":
                        ifcFl.FileType = InterfaceFileType.RDII;
                        break;
                    case "INFLOWS":
                        ifcFl.FileType = InterfaceFileType.INFLOWS;
                        break;
                    case "OUTFLOWS":
                        ifcFl.FileType = InterfaceFileType.OUTFLOWS;
                        break;
                    default:
                        continue;
                }

                str = str.TrimFirstToken("\t");
                // Only the text up to the next tab is taken, so any further columns on the line
                // are ignored.
                string file = str.GetFirstToken("\t");
                if (string.IsNullOrEmpty(file)) { continue; }
                ifcFl.File = file;
                // Only entries with mode, type and file name all set reach the list, in the order
                // of their lines.
                allIfcFls.Add(ifcFl);
            }
            return allIfcFls;
        }
        /// <summary>
        /// 获取所有的降雨计
        /// </summary>
        /// <param name="pLineList"></param>
        /// <returns></returns>
        private List<Raingage> GetRaingages(List<string> pLineList)
        {
            // Every non-empty line with an id produces one Raingage, even when later columns are
            // missing; those fields then take their fallbacks.
            List<Raingage> gages = new List<Raingage>();
            foreach (var line in pLineList)
            {
                string str = line;
                if (string.IsNullOrEmpty(str)) { continue; }

                // The id is read before the ';' split, so it is the first tab token of the raw
                // line.
                string id = str.GetFirstToken("\t");
                if (string.IsNullOrEmpty(id)) continue;
                Raingage raingage = new Raingage();
                raingage.AssetId = id;
                // Text after the first ';' becomes the description. The rest of the parse works
                // only on the text before it, so an inline comment does not end up in the fields.
                string desc = str.TrimFirstToken(";");
                str = str.GetFirstToken(";");
                raingage.Description = desc;

                // Columns after the id are read in a fixed order: form, interval, snow catch
                // factor, data source, then either the series name or the file, station and units.
                // Each step trims one token and reads the next.
                str = str.TrimFirstToken("\t");
                string occName = str.GetFirstToken("\t");
                RainFormat tmpRF = RainFormat.INTENSITY;
                // This Enum.TryParse call is case-sensitive and resets to INTENSITY on failure, so
                // a lower-case form name ends up as INTENSITY.
                if (!Enum.TryParse(occName, out tmpRF)) tmpRF = RainFormat.INTENSITY;
                raingage.Form = tmpRF;

                str = str.TrimFirstToken("\t");
                occName = str.GetFirstToken("\t");
                // The interval is kept as text.
                raingage.Interval = occName;

                str = str.TrimFirstToken("\t");
                occName = str.GetFirstToken("\t");
                raingage.SnowCatchFactor = occName.Str2Dbl(0);

                str = str.TrimFirstToken("\t");
                occName = str.GetFirstToken("\t");
                RainDatasource rd = RainDatasource.TIMESERIES;
                // A source that does not parse falls back to TIMESERIES, so the else branch below
                // runs only for a source that parses to another member.
                if (!Enum.TryParse(occName, out rd)) rd = RainDatasource.TIMESERIES;
                raingage.Datasource = rd;

                if (rd == RainDatasource.TIMESERIES)
                {
                    str = str.TrimFirstToken("\t");
                    occName = str.GetFirstToken("\t");
                    // A timeseries source reads only the series name; FileName, Station and Units
                    // are left untouched.
                    raingage.TimeSeries = occName;
                }
                else//FILE
                {
                    str = str.TrimFirstToken("\t");
                    // A quoted file name may contain separators, so it is read between the quotes
                    // instead of up to the next tab.
                    if (str.IndexOf("\"") >= 0)
                    {
                        str = str.TrimFirstToken("\"");
                        raingage.FileName = str.GetFirstToken("\"");
                        // TrimFirstToken also trims the tab after the closing quote, so the
                        // station is read next.
                        str = str.TrimFirstToken("\"");
                    }
                    else
                    {
                        // An unquoted name is a single tab token; trimming it leaves the station
                        // as the next token.
                        raingage.FileName = str.GetFirstToken("\t");
                        str = str.TrimFirstToken("\t");
                    }

                    // The station is the token after the file name.
                    raingage.Station = str.GetFirstToken("\t");

                    str = str.TrimFirstToken("\t");
                    // Units are upper-cased before parsing, so a lower-case unit name can still
                    // match; anything that does not parse becomes IN.
                    occName = str.GetFirstToken("\t").ToUpper();
                    RainUnit r = RainUnit.IN;
                    if (!Enum.TryParse(occName, out r)) r = RainUnit.IN;
                    raingage.Units = r;
                }
                gages.Add(raingage);
            }

            return gages;
        }

        /// <summary>
        /// 读取蒸发设置
        /// </summary>
        /// <param name="pLineList"></param>
        /// <returns></returns>
        private bool ReadEvaporation(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            // Each keyword line updates one part of the evaporation settings. Type is overwritten
            // by every CONSTANT, MONTHLY, TIMESERIES, TEMPERATURE or FILE line, so the last such
            // line wins; RECOVERY and DRY_ONLY leave Type alone.
            foreach (var line in pLineList)
            {
                string str = line;
                if (string.IsNullOrEmpty(str)) { continue; }
                string occName = str.GetFirstToken("\t");
                if (string.IsNullOrEmpty(occName)) { continue; }

                // Climatology and Evaporation are created on the first line that has a key. An
                // empty section leaves them as they were, which may be null.
                if (pModelInfo.Climatology == null) pModelInfo.Climatology = new Climatology();
                if (pModelInfo.Climatology.Evaporation == null) pModelInfo.Climatology.Evaporation = new Editor.SWMM.Evaporation();

                string value = "";
                switch (occName.ToUpper())
                {
                    case "CONSTANT":
                        {
                            // The whole remainder of the line is taken as the constant, not just
                            // its first token.
                            value = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Evaporation.Type = EvapOption.CONSTANT;
                            pModelInfo.Climatology.Evaporation.evap = value.Str2Dbl(0);
                        }
                        break;
                    case "MONTHLY":
                        {
                            pModelInfo.Climatology.Evaporation.Type = EvapOption.MONTHLY;
                            // A new 12-element array replaces any earlier one. str still starts
                            // with the keyword, so each pass trims before it reads; missing months
                            // get the 0 fallback.
                            pModelInfo.Climatology.Evaporation.MonthlyAvg = new double[12];
                            for (int i = 0; i < 12; i++)
                            {
                                str = str.TrimFirstToken("\t");
                                pModelInfo.Climatology.Evaporation.MonthlyAvg[i] = str.GetFirstToken("\t").Str2Dbl(0);
                            }
                        }
                        break;
                    case "TIMESERIES":
                        {
                            value = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Evaporation.Type = EvapOption.TIMESERIES;
                            pModelInfo.Climatology.Evaporation.TimeSeries = value;
                        }
                        break;
                    case "TEMPERATURE":
                        {
                            // Only the type is set; no values are read from this line.
                            pModelInfo.Climatology.Evaporation.Type = EvapOption.TEMPERATURE;
                        }
                        break;
                    case "FILE":
                        {
                            pModelInfo.Climatology.Evaporation.Type = EvapOption.FILE;
                            // Here the keyword is trimmed once up front, so the loop reads first
                            // and trims after. Coefficients are read only when text follows FILE;
                            // otherwise FileCoeff keeps its earlier value.
                            str = str.TrimFirstToken("\t");
                            if (!string.IsNullOrEmpty(str))
                            {
                                pModelInfo.Climatology.Evaporation.FileCoeff = new double[12];
                                for (int i = 0; i < 12; i++)
                                {
                                    pModelInfo.Climatology.Evaporation.FileCoeff[i] = str.GetFirstToken("\t").Str2Dbl(0);
                                    str = str.TrimFirstToken("\t");
                                }
                            }
                        }
                        break;
                    case "RECOVERY":
                        {
                            // Only the first token after the keyword is kept as the pattern name.
                            str = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Evaporation.RecoveryPattern = str.GetFirstToken("\t");
                        }
                        break;
                    case "DRY_ONLY":
                        {
                            str = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Evaporation.DryOnly = str.GetFirstToken("\t").Str2Bool(false);
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// 读取温度设置
        /// </summary>
        /// <param name="pLineList"></param>
        /// <returns></returns>
        private bool ReadTemperature(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (var line in pLineList)
            {
                string str = line;
                if (string.IsNullOrEmpty(str)) { continue; }
                string occName = str.GetFirstToken("\t");
                if (string.IsNullOrEmpty(occName)) { continue; }

                // Temperature is created on demand the same way, but this method never creates
                // Evaporation.
                if (pModelInfo.Climatology == null) pModelInfo.Climatology = new Climatology();
                if (pModelInfo.Climatology.Temperature == null) pModelInfo.Climatology.Temperature = new Temperature();

                string value = "";
                switch (occName.ToUpper())
                {
                    case "TIMESERIES":
                        {
                            pModelInfo.Climatology.Temperature.Type = TempOption.TIMESERIES;
                            // The whole remainder of the line becomes the series name.
                            value = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Temperature.TimeSeries = value;
                        }
                        break;
                    case "FILE":
                        {
                            pModelInfo.Climatology.Temperature.Type = TempOption.FILE;
                            str = str.TrimFirstToken("\t");
                            // With a quoted path, the name between the quotes is taken, and str is
                            // left starting just after the opening quote. The tab-trim that
                            // follows skips the rest of the path before the start column is read.
                            if (str.IndexOf("\"") >= 0)
                            {
                                str = str.TrimFirstToken("\"");
                                pModelInfo.Climatology.Temperature.File = str.GetFirstToken("\"");
                            }
                            else
                            {
                                pModelInfo.Climatology.Temperature.File = str.GetFirstToken("\t");
                            }
                            str = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Temperature.Start = str.GetFirstToken("\t");
                            str = str.TrimFirstToken("\t");

                            string tempUnits = str.GetFirstToken("\t");
                            TempGHCNUnit tgu = TempGHCNUnit.C;
                            // A case-sensitive parse, with C as the fallback for missing or
                            // unknown units.
                            if (!Enum.TryParse(tempUnits, out tgu)) tgu = tgu = TempGHCNUnit.C;
                            pModelInfo.Climatology.Temperature.TempUnit = tgu;
                        }
                        break;
                    case "WINDSPEED":
                        {
                            str = str.TrimFirstToken("\t");
                            occName = str.GetFirstToken("\t");
                            // Case-sensitive: only upper-case FILE or MONTHLY change the option.
                            // For FILE, break leaves the switch at once; any other word leaves
                            // WindSpeedOption as it was.
                            if (occName == "FILE")
                            {
                                pModelInfo.Climatology.Temperature.WindSpeedOption = WindSpeedOption.FILE;
                                break;
                            }
                            if (occName == "MONTHLY")
                            {
                                pModelInfo.Climatology.Temperature.WindSpeedOption = WindSpeedOption.MONTHLY;
                                // The first token of str is still MONTHLY here, so each pass trims
                                // before it reads: 12 values, with the 0 fallback for missing
                                // ones.
                                pModelInfo.Climatology.Temperature.WSMothlyAvg = new double[12];
                                for (int i = 0; i < 12; i++)
                                {
                                    str = str.TrimFirstToken("\t");
                                    pModelInfo.Climatology.Temperature.WSMothlyAvg[i] = str.GetFirstToken("\t").Str2Dbl(0);
                                }
                            }
                        }
                        break;
                    case "TEMPERATURE":
                        {
                            // This key sets the evaporation type, not a temperature field. Because
                            // this method creates only Temperature, Climatology.Evaporation must
                            // already be non-null when such a line is read.
                            pModelInfo.Climatology.Evaporation.Type = CyneTra.Editor.SWMM.EvapOption.TEMPERATURE;
                        }
                        break;
                    case "SNOWMELT":
                        {
                            // A new SnowMelt replaces any earlier one. Six values are then read in
                            // column order, Stemp, ATIwt, RNM, Elev, Lat and DTLong, each with a 0
                            // fallback.
                            pModelInfo.Climatology.Temperature.SnowMelt = new SnowMelt();
                            str = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Temperature.SnowMelt.Stemp = str.GetFirstToken("\t").Str2Dbl(0);
                            str = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Temperature.SnowMelt.ATIwt = str.GetFirstToken("\t").Str2Dbl(0);
                            str = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Temperature.SnowMelt.RNM = str.GetFirstToken("\t").Str2Dbl(0);
                            str = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Temperature.SnowMelt.Elev = str.GetFirstToken("\t").Str2Dbl(0);
                            str = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Temperature.SnowMelt.Lat = str.GetFirstToken("\t").Str2Dbl(0);
                            str = str.TrimFirstToken("\t");
                            pModelInfo.Climatology.Temperature.SnowMelt.DTLong = str.GetFirstToken("\t").Str2Dbl(0);
                        }
                        break;
                    case "ADC":
                        {
                            str = str.TrimFirstToken("\t");
                            occName = str.GetFirstToken("\t");
                            // Only upper-case IMPERVIOUS selects the impervious curve; every other
                            // word fills the pervious one. Each curve gets a new 10-element array,
                            // read after trimming past the surface word.
                            if (occName == "IMPERVIOUS")
                            {
                                pModelInfo.Climatology.Temperature.ADCImpervious = new double[10];
                                for (int i = 0; i < 10; i++)
                                {
                                    str = str.TrimFirstToken("\t");
                                    pModelInfo.Climatology.Temperature.ADCImpervious[i] = str.GetFirstToken("\t").Str2Dbl(0);
                                }
                            }
                            else
                            {
                                pModelInfo.Climatology.Temperature.ADCPervious = new double[10];
                                for (int i = 0; i < 10; i++)
                                {
                                    str = str.TrimFirstToken("\t");
                                    pModelInfo.Climatology.Temperature.ADCPervious[i] = str.GetFirstToken("\t").Str2Dbl(0);
                                }
                            }
                        }
                        break;
                }
            }
            // Like the other Read methods, it ends by returning true.
            return true;
        }
    }
}
