/*
 * Exposes an entry point that takes a progress-status object plus an input file path and optional
 * run flags, and returns the boolean result of OpenEPANETCore after forwarding them all.
 */
using CyneTra.Core;
using CyneTra.Core.Info;
using Newtonsoft.Json;
using Prism.Ioc;
using System.Collections.Generic;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {
        /// <summary>
        /// Every flag defaults to false except bReadModelInfo, which defaults to true; the two
        /// strings default to empty, and the valve list and zone info default to null.
        /// </summary>
        public bool OpenEPANET(ProgressStatusInfo progressStatusInfo, string inpFile, bool bRunModel = false, bool bRunBreakConsequence = false, bool bRunFireFlow = false
          , bool bRunSystemCurve = false, bool bRunFileflowCapacityCurve = false, string sOutfile = "", string sBreakSelectionID = "", bool bReadModelInfo = true
          , bool bRunSimuFF = false, bool bRunGroupFF = false, List<ValvePipeInfo> pValveList = null, FireflowZoneInfo pFFZoneInfo = null)
        {
            // The progress object moves from the first parameter to second-to-last, and a literal
            // true is always passed as the final argument.
            return OpenEPANETCore(inpFile, bRunModel, bRunBreakConsequence, bRunFireFlow, bRunSystemCurve, bRunFileflowCapacityCurve, sOutfile, sBreakSelectionID, bReadModelInfo,
                bRunSimuFF, bRunGroupFF, pValveList, pFFZoneInfo, progressStatusInfo, true);
        }

    }
}
