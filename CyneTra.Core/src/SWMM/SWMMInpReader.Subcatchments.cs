/*
 * Parses the subcatchment-related sections of a SWMM .inp file, one line at a time, into the model
 * objects. Each line is consumed left to right: TrimFirstToken drops the field already read and
 * GetFirstToken reads the next one. GetSubcatchments and GetLIDControls build and return new
 * lists. ReadSubareas, ReadInfiltration and ReadLIDUsages instead look up each row's subcatchment
 * in pModelInfo.Subcatchments, so they only take effect after that list has been filled from
 * [SUBCATCHMENTS]. ReadAdjustments fills the twelve monthly climate adjustment arrays on the
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Editor.SWMM;
using CyneTra.Core.Utl;
using System.Net.Http;

namespace CyneTra.Core.SWMM
{
    public partial class SWMMInpReader
    {
        /// <summary>
        /// Применение поправок на климат
        /// </summary>
        /// <param name="pLineList">Список строк из .inp файла</param>
        /// <param name="pModelInfo">Свойства модели</param>
        /// <returns>Всегда возвращает true</returns>
        private bool ReadAdjustments(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            //[ADJUSTMENTS]
            //;;Parameter	Monthly Adjustments
            //;;----------	-------------------
            //TEMPERATURE	2        2        3        4       10        6        5        5        7        6        3        0
            //EVAPORATION	1        1        1        2        2        2        2        2        1        0        0        0
            //RAINFALL	0.9      0.9      0.8      0.7       .8      2        2        3        2        1        1        0.9
            //CONDUCTIVITY 1.1      1.1      1        0.9      0.7       .5       .4       .5       .7       .7       0.8      1

            foreach (var pLine in pLineList)
            {
                var sLine = pLine;
                if (string.IsNullOrEmpty(sLine) == true)
                {
                    continue;
                }
                // The row's parameter name is its first tab-separated token. It is upper-cased
                // before the switch, so "Temperature" and "TEMPERATURE" both match.
                var sParameter = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sParameter) == true)
                {
                    continue;
                }

                // Climatology and Adjustment are created lazily, once a line has a non-empty
                // parameter token. A row with an unrecognised parameter still creates them, even
                // though the switch then ignores it.
                if (pModelInfo.Climatology == null)
                    pModelInfo.Climatology = new CyneTra.Editor.SWMM.Climatology();
                if (pModelInfo.Climatology.Adjustment == null)
                    pModelInfo.Climatology.Adjustment = new CyneTra.Editor.SWMM.Adjustment();
                switch (sParameter.ToUpper())
                {
                    case "TEMPERATURE":
                        // Each row allocates a fresh 12-element array, so a repeated TEMPERATURE
                        // row replaces the earlier values rather than merging with them.
                        pModelInfo.Climatology.Adjustment.Temperature = new double[12];
                        for (var nIndex = 0; nIndex < 12; nIndex++)
                        {
                            // The first pass drops the parameter name and reads the first monthly
                            // value; each later pass drops the previous value. For example,
                            // "TEMPERATURE\t2\t2\t3" gives Temperature[0]=2, [1]=2 and [2]=3.
                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            pModelInfo.Climatology.Adjustment.Temperature[nIndex] = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                        }
                        break;
                    case "EVAPORATION":
                        pModelInfo.Climatology.Adjustment.Evaporation = new double[12];
                        for (var nIndex = 0; nIndex < 12; nIndex++)
                        {
                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            pModelInfo.Climatology.Adjustment.Evaporation[nIndex] = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                        }
                        break;
                    case "RAINFALL":
                        pModelInfo.Climatology.Adjustment.Rainfall = new double[12];
                        for (var nIndex = 0; nIndex < 12; nIndex++)
                        {
                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            pModelInfo.Climatology.Adjustment.Rainfall[nIndex] = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                        }
                        break;
                    case "CONDUCTIVITY":
                        pModelInfo.Climatology.Adjustment.Conductivity = new double[12];
                        for (var nIndex = 0; nIndex < 12; nIndex++)
                        {
                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            pModelInfo.Climatology.Adjustment.Conductivity[nIndex] = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                        }
                        break;
                    default:
                        break;
                }
            }
            // The result is true whatever the lines contain, so a caller cannot detect a malformed
            // section from it.
            return true;
        }

        /// <summary>
        /// 从[SUBCATCHMENTS]段获取汇水区列表
        /// </summary>
        private List<Subcatchment> GetSubcatchments(List<string> pLineList)
        {
            // The list is built fresh and returned. The later readers in this class find
            // subcatchments only through pModelInfo.Subcatchments, so this result must be stored
            // there before they run.
            var oSubcatchments = new List<Subcatchment>();
            //[SUBCATCHMENTS]
            //;;Name    Rain Gage   Outlet Area      %Imperv Width   %Slope  CurbLen Snow
            //;;Pack
            //;;--------------- ---------------- ---------------- -------- -------- -------- -------- -------- --------
            //S1	            rg1	        node3	        50	    25	    500	    1.69	    0	
            foreach (var pLine in pLineList)
            {
                var sLine = pLine;
                if (string.IsNullOrEmpty(sLine) == true)
                {
                    continue;
                }
                // Text after the first ';' is kept as the description, and only the part before it
                // is parsed. An inline comment therefore does not shift the fields.
                var sDescription = StringHandling.TrimFirstToken(sLine, ";");
                sLine = StringHandling.GetFirstToken(sLine, ";");
                var sSeparator = "\t";
                // A line that holds both tabs and spaces is split on spaces to find the name. The
                // name is removed with the same separator, and the fields after it are read by tab.
                if (sLine.IndexOf("\t") >= 0 && sLine.IndexOf(" ") >= 0)
                    sSeparator = " ";
                var sAssetID = StringHandling.GetFirstToken(sLine, sSeparator);
                // A line whose part before ';' yields no name is skipped.
                if (!string.IsNullOrEmpty(sAssetID))
                {
                    var oSubcatchment = new Subcatchment();
                    oSubcatchment.AssetId = sAssetID;
                    oSubcatchment.Description = sDescription;

                    // After the name, fields are read in a fixed order: rain gage, outlet, area,
                    // %imperv, width, %slope, curb length and snow pack. The numeric fields pass 0
                    // as the Str2Dbl fallback.
                    sLine = StringHandling.TrimFirstToken(sLine, sSeparator);
                    oSubcatchment.Raingage = StringHandling.GetFirstToken(sLine, "\t");

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    oSubcatchment.Outlet = StringHandling.GetFirstToken(sLine, "\t");

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    oSubcatchment.Area = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    oSubcatchment.Imperv = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    oSubcatchment.Width = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    oSubcatchment.Slope = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                    // Slope is rounded to 4 decimals; for example, 1.234567 becomes 1.2346.
                    // Math.Round without a mode rounds exact midpoints to the even digit.
                    oSubcatchment.Slope = Math.Round(oSubcatchment.Slope, 4);
                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    oSubcatchment.CurbLength = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                    // The snow pack is stored as raw text; no lookup or validation is done here.
                    oSubcatchment.SnowPack = StringHandling.GetFirstToken(sLine, "\t");

                    // Every named line adds a new object, so a duplicated name gives two entries.
                    // The FirstOrDefault lookups in the later readers then update only the first
                    // of them.
                    oSubcatchments.Add(oSubcatchment);
                }
            }

            return oSubcatchments;
        }

        /// <summary>
        /// 读取[SUBAREAS]段的值
        /// </summary>
        private bool ReadSubareas(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            //[SUBAREAS]
            //;;Subcatchment  N-Imperv  N-Perv  S-Imperv  S-Perv  PctZero  RouteTo  PctRouted
            //;;------------- --------- ------- --------- ------- -------- -------- ---------
            //S1              0.015     0.05    0.05      0.12          0  OUTLET
            foreach (var pLine in pLineList)
            {
                var sLine = pLine;
                if (string.IsNullOrEmpty(sLine) == true)
                {
                    continue;
                }
                // The first tab field is matched against AssetId with ordinary string equality, so
                // the match is case-sensitive.
                var sAssetID = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sAssetID))
                {
                    continue;
                }
                // Rows whose first field names no loaded subcatchment are skipped; this includes
                // ';;' header rows and names absent from [SUBCATCHMENTS]. The lookup is linear for
                // each row, so the work grows with rows times subcatchments.
                var oSubcatchment = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
                if (oSubcatchment == null)
                {
                    continue;
                }
                // The fields are positional, in this order: N-Imperv, N-Perv, S-Imperv, S-Perv,
                // PctZero, RouteTo and PctRouted.
                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oSubcatchment.Nimp = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oSubcatchment.Nperv = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oSubcatchment.DstoreImp = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oSubcatchment.DstorePerv = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oSubcatchment.PercentZero = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                var sRouteTo = StringHandling.GetFirstToken(sLine, "\t");
                // On failure, Enum.TryParse sets the out value to the enum's default, which is why
                // OUTLET is reassigned afterwards. The parse is case-sensitive, so "outlet" or an
                // unknown word falls back to OUTLET, while a numeric token is accepted as the
                // member with that value.
                var routeTo = SubareaRoutingType.OUTLET;
                if (!SubareaRoutingType.TryParse(sRouteTo, out routeTo))
                    routeTo = SubareaRoutingType.OUTLET;
                oSubcatchment.RouteTo = routeTo;

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                // This field passes 100 as its fallback, unlike the others, which pass 0. A row
                // that ends after RouteTo, like the sample, gets 100 if Str2Dbl returns the
                // fallback for an empty token.
                oSubcatchment.PercentRouted = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 100);
            }
            // The result is true whatever the lines contain.
            return true;
        }

        /// <summary>
        /// 读取[INFILTRATION]段的值
        /// </summary>
        private bool ReadInfiltration(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            //[INFILTRATION]
            //;;Subcatchment   MaxRate   MinRate  Decay    DryTime  MaxInfil
            //;;-------------  --------  --------  -------  -------  --------
            //S1               3.0       0.5       4        7  		0

            foreach (var pLine in pLineList)
            {
                var sLine = pLine;
                if (string.IsNullOrEmpty(sLine) == true)
                {
                    continue;
                }
                var sAssetID = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sAssetID))
                {
                    continue;
                }
                // Infiltration rows use the same lookup as subareas, so a row naming an unknown
                // subcatchment is dropped without notice.
                var oSubcatchment = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
                if (oSubcatchment == null)
                {
                    continue;
                }
                // A new Infiltration object replaces any earlier one, so when a subcatchment has
                // repeated rows, the last row wins.
                oSubcatchment.Infiltration = new CyneTra.Editor.SWMM.Infiltration();
                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                // P1 to P5 are taken as the next five positional values. This reader does not give
                // them meaning; the infiltration model type decides how they are used.
                oSubcatchment.Infiltration.P1 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oSubcatchment.Infiltration.P2 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oSubcatchment.Infiltration.P3 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oSubcatchment.Infiltration.P4 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oSubcatchment.Infiltration.P5 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                // The model-wide InfilModel is the starting value, so OptionSimulation and its
                // OptionGeneral must already exist once any row matches a subcatchment. Otherwise
                // this line throws NullReferenceException.
                var infilType = pModelInfo.OptionSimulation.OptionGeneral.InfilModel;
                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                var sInfiType = StringHandling.GetFirstToken(sLine, "\t");
                // A non-empty seventh token is parsed case-sensitively as the model type for this
                // subcatchment alone. An empty token keeps the model-wide choice.
                if (!string.IsNullOrEmpty(sInfiType))
                    Enum.TryParse(sInfiType, out infilType);
                oSubcatchment.Infiltration.InfilType = infilType;
            }

            return true;
        }

        /// <summary>
        /// 从[LID_CONTROLS]段获取LID控制设施列表
        /// </summary>
        private List<LIDControl> GetLIDControls(List<string> pLineList)
        {
            // One LID control can span several lines that share its name: a type line plus one
            // line per layer. These lines are merged into a single object.
            var oLIDControls = new List<LIDControl>();
            foreach (var pLine in pLineList)
            {
                var sLine = pLine;
                if (string.IsNullOrEmpty(sLine) == true)
                {
                    continue;
                }
                var sAssetID = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sAssetID))
                {
                    continue;
                }
                // bNew records whether this line created the object, so it is added to the list
                // once, after the switch. Later lines with the same name edit the object already
                // in the list.
                var bNew = false;
                var oLIDControl = oLIDControls.FirstOrDefault(p => p.AssetId == sAssetID);
                if (oLIDControl == null)
                {
                    oLIDControl = new LIDControl();
                    oLIDControl.AssetId = sAssetID;
                    bNew = true;
                }
                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                var sLayer = StringHandling.GetFirstToken(sLine, "\t");
                // The layer keyword is compared case-sensitively. A second token that matches no
                // layer is handled by the default branch as the control's type.
                switch (sLayer)
                {
                    case "SURFACE":
                        // Each layer line builds a new layer object, so a repeated SURFACE line
                        // replaces the earlier one. The fields are storage height, vegetation
                        // fraction, roughness, slope and cross slope.
                        oLIDControl.Surface = new LIDSurface();
                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Surface.StorHt = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Surface.VegFrac = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Surface.Rough = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Surface.Slope = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Surface.Xslope = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                        break;
                    case "SOIL":
                        // The soil fields, in order, are thickness, porosity, field capacity,
                        // wilting point, Ksat, Kcoeff and suction.
                        oLIDControl.Soil = new LIDSoil();
                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Soil.Thick = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Soil.Por = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Soil.FC = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Soil.WP = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Soil.Ksat = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Soil.Kcoeff = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Soil.Suct = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                        break;
                    case "PAVEMENT":
                        // The pavement fields, in order, are thickness, void ratio, impervious
                        // fraction, permeability, clogging, and the two regeneration values.
                        oLIDControl.Pavement = new LIDPavement();
                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Pavement.Thick = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Pavement.Vratio = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Pavement.FracImp = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Pavement.Perm = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Pavement.Vclog = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Pavement.Treg = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Pavement.Freg = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                        break;
                    case "STORAGE":
                        // The storage fields, in order, are height, void ratio, seepage, clogging
                        // and a covered flag.
                        oLIDControl.Storage = new LIDStorage();
                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Storage.Height = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Storage.Vratio = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Storage.Seepage = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Storage.Vclog = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        // Covered is parsed by Str2Bool with false as its fallback.
                        oLIDControl.Storage.Covrd = StringHandling.Str2Bool(StringHandling.GetFirstToken(sLine, "\t"), false);
                        break;
                    case "DRAIN":
                        // The drain fields, in order, are coefficient, exponent, offset, delay,
                        // open and close heights, and a curve name.
                        oLIDControl.Drain = new LIDDrain();
                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Drain.Coeff = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Drain.Expon = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Drain.Offset = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Drain.Delay = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Drain.Hopen = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.Drain.Hclose = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        // Qcurve is kept as a curve name string and is not resolved here.
                        oLIDControl.Drain.Qcurve = StringHandling.GetFirstToken(sLine, "\t");
                        break;
                    case "DRAINMAT":
                        // The drain mat fields, in order, are thickness, void ratio and roughness.
                        oLIDControl.DrainMat = new LIDDrainMat();
                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.DrainMat.Thick = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.DrainMat.Vratio = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                        sLine = StringHandling.TrimFirstToken(sLine, "\t");
                        oLIDControl.DrainMat.Rough = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                        break;
                    case "REMOVALS":
                        // The list is created only when it is null, so several REMOVALS lines for
                        // the same control append to one list.
                        if (oLIDControl.PollutRmvs == null)
                            oLIDControl.PollutRmvs = new List<LIDRemoval>();
                        // The loop ends when no pollutant name remains, so each pass
                        // consumes a pollutant name and its removal value as a pair; a line with
                        // an odd count leaves the last pollutant with a removal of 0.
                        while (!string.IsNullOrEmpty(sLine))
                        {
                            var oPollutRmv = new LIDRemoval();
                            // On the first pass this drops the REMOVALS keyword; on later passes
                            // it drops the previous removal value. For example,
                            // "REMOVALS\tTSS\t80\tTP\t50" yields (TSS,80) and then (TP,50).
                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            oPollutRmv.Pollut = StringHandling.GetFirstToken(sLine, "\t");
                            if (string.IsNullOrEmpty(oPollutRmv.Pollut))
                                break;

                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            oPollutRmv.Rmv = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                            oLIDControl.PollutRmvs.Add(oPollutRmv);
                        }
                        break;
                    default:
                        //type
                        var sType = sLayer;
                        var type = LIDType.BC;
                        if (!LIDType.TryParse(sType, out type))
                            type = LIDType.BC;
                        oLIDControl.Type = type;
                        break;
                }

                // New controls are appended in the order their names first appear in the section.
                if (bNew)
                    oLIDControls.Add(oLIDControl);
            }
            return oLIDControls;
        }

        /// <summary>
        /// 从[LID_USAGE]段获取汇水区LID使用情况
        /// </summary>
        private bool ReadLIDUsages(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (var pLine in pLineList)
            {
                var sLine = pLine;
                if (string.IsNullOrEmpty(sLine) == true)
                {
                    continue;
                }
                var sAssetID = StringHandling.GetFirstToken(sLine, "\t");
                if (string.IsNullOrEmpty(sAssetID))
                {
                    continue;
                }

                // Usage rows whose subcatchment is not loaded are skipped in the same way as
                // subarea rows.
                var oSubcatchment = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
                if (oSubcatchment == null)
                {
                    continue;
                }
                // LIDUsage and its list are created on the first matching row. Each row appends a
                // new LIDItem, so a subcatchment's LID units accumulate in file order, and a
                // duplicated row is added twice.
                if (oSubcatchment.LIDUsage == null)
                    oSubcatchment.LIDUsage = new LIDUsage();
                if (oSubcatchment.LIDUsage.LIDs == null)
                    oSubcatchment.LIDUsage.LIDs = new List<LIDItem>();

                var oLIDItem = new LIDItem();
                // The fields, in order, are LID name, number of units, area, width, initial
                // saturation, % from impervious, to-pervious flag, report file, drain-to and %
                // from pervious.
                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oLIDItem.LID = StringHandling.GetFirstToken(sLine, "\t");

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oLIDItem.Number = StringHandling.Str2Int(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oLIDItem.Area = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oLIDItem.Width = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oLIDItem.InitSat = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oLIDItem.FromImp = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                // Only the exact token "1" gives true; "0", an empty token or any other text gives
                // false.
                oLIDItem.ToPerv = StringHandling.GetFirstToken(sLine, "\t") == "1";

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                // RptFile and DrainTo are stored as raw strings, without resolving a file or a
                // node.
                oLIDItem.RptFile = StringHandling.GetFirstToken(sLine, "\t");

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oLIDItem.DrainTo = StringHandling.GetFirstToken(sLine, "\t");

                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                oLIDItem.FromPerv = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);

                oSubcatchment.LIDUsage.LIDs.Add(oLIDItem);
            }
            // The result is true whatever the lines contain.
            return true;
        }
    }
}
