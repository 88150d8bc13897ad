/*
 * Reads two sections that add per-pollutant data to objects already in the model: washoff
 * functions on land uses and treatment expressions on nodes. Both walk their lines in order and
 * take the first column as the owner's ID. They look the owner up in pModelInfo and skip the line
 * when none matches, so land uses and nodes must be loaded first. Washoff lines are split into a
 * function type and four numbers; treatment lines keep everything after the pollutant as one
 * unparsed expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;

namespace CyneTra.Core.SWMM
{
    public partial class SWMMInpReader
    {

        /// <summary>
        ///  处理污染物分摊数据
        /// </summary>
        /// <param name="pLineList"></param>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        private bool ReadWashoffs(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            // Each valid line appends one Washoff to its land use, so entries keep file order and
            // repeated pollutants are all kept.
            foreach (var sLine in pLineList)
            {
                var sLine2 = sLine;
                if (string.IsNullOrEmpty(sLine2)) continue;
                var sAssetID = StringHandling.GetFirstToken(sLine2);
                if (string.IsNullOrEmpty(sAssetID)) continue;
                // The owner is looked up before the rest of the line is parsed, and an unknown
                // land use drops the line.
                var sLanduse = pModelInfo.Landuses.FirstOrDefault(p => p.AssetId == sAssetID);
                if (sLanduse == null) continue;
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                var sPollut = StringHandling.GetFirstToken(sLine2);           //污染物名称
                if (string.IsNullOrEmpty(sPollut)) continue;
                // The list is created before the Washoff is filled in, so any land use with at
                // least one line that names a pollutant ends up with a non-null list.
                if (sLanduse.Washoffs == null) sLanduse.Washoffs = new List<Washoff>();
                Washoff sWashoff = new Washoff();
                sWashoff.Pollutant = sPollut;
                sLine2 = StringHandling.TrimFirstToken(sLine2);
               
                var sPollutType = StringHandling.GetFirstToken(sLine2);
                // There is no upper-casing here, unlike the curve and hydrograph readers, so the
                // function name must match the enum member's case exactly; otherwise the zero
                // value is used.
                if (!Enum.TryParse(sPollutType, out WashoffFunctionType sFuncType)) sFuncType = 0;
                sWashoff.FuncType = sFuncType;
               
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                // Four numbers follow in fixed positions: C1, C2, SweepRmvl, then BmpRmvl.
                sWashoff.C1 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                sWashoff.C2 = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                sWashoff.SweepRmvl = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                sWashoff.BmpRmvl = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine2));
                sLanduse.Washoffs.Add(sWashoff);
            }
            return true;
        }

      
        /// <summary>
        /// 读取处理模型的污染物去除数据
        /// </summary>
        /// <param name="pLineList"></param>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        private bool ReadTreatments(List<string> pLineList, SWMMModelInfo pModelInfo)
        {
            foreach (var sLine in pLineList)
            {
                var sLine2 = sLine;
                if (string.IsNullOrEmpty(sLine2)) continue;

                var sAssetID = StringHandling.GetFirstToken(sLine2);
                if (string.IsNullOrEmpty(sAssetID)) continue;
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                var sPollut = StringHandling.GetFirstToken(sLine2);
                if (string.IsNullOrEmpty(sPollut)) continue;
                sLine2 = StringHandling.TrimFirstToken(sLine2);
                // The whole remainder after the pollutant is kept as the function text, so an
                // expression containing spaces is stored intact.
                var sFunc = sLine2;
                if (string.IsNullOrEmpty(sFunc)) continue;
                // Uses the same search order as the inflow readers: Junctions, Storages, Outfalls,
                // then Dividers, with the first matching node getting the item.
                if (pModelInfo.Junctions.Count > 0)
                {
                    var sJunct = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sJunct != null)
                    {
                        if (sJunct.Treatment == null) sJunct.Treatment = new Treatment();
                        // The Treatment is created on demand. Each line adds one TreatItem, so a
                        // node can hold entries for several pollutants.
                        sJunct.Treatment.Treatments.Add(new TreatItem() { Pollut = sPollut, Func = sFunc });
                        continue;
                    }
                }
                if (pModelInfo.Storages.Count > 0)
                {
                    var sStorage = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sStorage != null)
                    {
                        if (sStorage.Treatment == null) sStorage.Treatment = new Treatment();
                        sStorage.Treatment.Treatments.Add(new TreatItem() { Pollut = sPollut, Func = sFunc });
                        continue;
                    }
                }
                 
                if (pModelInfo.Outfalls.Count > 0)
                {
                    var sOutfall = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sOutfall != null)
                    {
                        if (sOutfall.Treatment == null) sOutfall.Treatment = new Treatment();
                        sOutfall.Treatment.Treatments.Add(new TreatItem() { Pollut = sPollut, Func = sFunc });
                        continue;
                    }
                }
                if (pModelInfo.Dividers.Count > 0)
                {
                    var sDivider = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (sDivider != null)
                    {
                        if (sDivider.Treatment == null) sDivider.Treatment = new Treatment();
                        // This is the last candidate; with no match in any collection, the line is
                        // discarded.
                        sDivider.Treatment.Treatments.Add(new TreatItem() { Pollut = sPollut, Func = sFunc });
                    }
                }
            }
            return true;
        }

        
    }
}
