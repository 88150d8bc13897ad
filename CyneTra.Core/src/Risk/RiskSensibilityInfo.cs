/*
 * Holds one sensitivity-analysis setup: name, description, active LOF and COF names, options and
 * per-item weight lists. SetWeights rebuilds the weight lists from the current item lists while
 * keeping weights already edited here. AutoRun reads the option flag, with a default of true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Risk
{
    /// <summary>
    /// 风险敏感性分析信息
    /// </summary>
    public class RiskSensibilityInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string ActiveLOF { get; set; }

        public string ActiveCOF { get; set; }

        public RiskSensibilityOption Options { get; set; } = new RiskSensibilityOption();

        public List<WeightInfo> LOFWeights { get; set; }

        public List<WeightInfo> COFWeights { get; set; }

        /// <summary>
        /// Weights carry over by name: with LOFWeights holding Age at 3 and items Age (weight 1)
        /// and Size (weight 2), the new list is Age 3 and Size 2. Enable always comes from the
        /// item, entries without a name are dropped, and names missing from the items disappear. A
        /// null or empty item list clears the existing list, or leaves it null. Always returns
        /// true.
        /// </summary>
        public bool SetWeights(List<COFItemInfo> pLOFInfos,List<COFItemInfo> pCOFInfos)
        {
            // LOF
            if(pLOFInfos == null || pLOFInfos.Count<1)
            {
                LOFWeights?.Clear();
            }
            else
            {
                var lof = new List<WeightInfo>();
                foreach (var item in pLOFInfos)
                {
                    var sName = item.Name;
                    if (string.IsNullOrEmpty(sName))
                        continue;

                    // When names repeat, FirstOrDefault picks the earliest saved entry.
                    var info = this.LOFWeights?.FirstOrDefault(p => p.Name == sName);
                    var wInfo = new WeightInfo();
                    wInfo.Name = sName;
                    wInfo.Enable = item.Enable;
                    if(info !=null)
                    { 
                        wInfo.Weight = info.Weight;
                    }
                    else
                    {
                        wInfo.Weight = item.Weight;
                    }
                    lof.Add(wInfo);
                }

                // The list is replaced, not merged, so item order sets the saved order.
                this.LOFWeights = lof;
            }
            //COF
            if (pCOFInfos == null || pCOFInfos.Count < 1)
            {
                COFWeights?.Clear();
            }
            else
            {
                var cof = new List<WeightInfo>();
                foreach (var item in pCOFInfos)
                {
                    var sName = item.Name;
                    if (string.IsNullOrEmpty(sName))
                        continue;

                    var info = this.COFWeights?.FirstOrDefault(p => p.Name == sName);
                    var wInfo = new WeightInfo();
                    wInfo.Name = sName;
                    wInfo.Enable = item.Enable;
                    if (info != null)
                    {
                        wInfo.Weight = info.Weight;
                    }
                    else
                    {
                        wInfo.Weight = item.Weight;
                    }

                    cof.Add(wInfo);
                }
                this.COFWeights = cof;

            }

            return true;
        }

        public bool AutoRun
        {
            get
            {
                // Options starts non-null but can be set, so assigning null makes this fall back
                // to true.
                if (this.Options != null)
                    return Options.AutoRun;

                return true;
            }
        }
    }
}
