using System.Collections.Generic;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {
        /// <summary>
        /// The kind of water run the model results come from.
        /// </summary>
        public WaterRunType ModelRunState { get; set; }

        /// <summary>
        /// Runs the water model written to sInpFile through the engine: the forced fire flow run, or
        /// the hydraulic and quality run (with the simulated or group fire flows when asked) whose
        /// results go to sOutputFile. The given model stays the service's model.
        /// </summary>
        public bool RunHydaulicModel(WaterModelInfo pModelInfo, string sInpFile, bool bForceFireflowRun, bool bSkipMainSim,
            bool bRunSimuFF, bool bRunGroupFF, bool bRunResilence, bool bRunOutage, bool bRunEarthquake, bool bRunIsolation,
            double rMinPressure, bool bFireFlowSolve, List<ValvePipeInfo> pValvePipeList, bool bSkipPopupMsg,
            FireflowZoneInfo pFFZoneInfo, ref string sErrMsg, string sOutputFile)
        {
            if (pModelInfo != null) ModelInfo = pModelInfo;
            if (bForceFireflowRun)
                return RunFireflow(ModelInfo, sInpFile, pFFZoneInfo, ref sErrMsg, sOutputFile);
            return OpenEPANET(sInpFile, !bSkipMainSim, false, bFireFlowSolve, false, false, sOutputFile, "",
                pModelInfo == null, bRunSimuFF, bRunGroupFF, pValvePipeList, pFFZoneInfo);
        }
    }
}
