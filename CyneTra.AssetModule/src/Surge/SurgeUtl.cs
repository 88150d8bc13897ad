using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Windows;
using CyneTra.Core.Water.Surge;

namespace CyneTra.AssetModule.Surge
{
    /// <summary>
    /// Each reader derives the surge results path from the scenario's model output path.
    /// </summary>
    public class SurgeUtl
    {

        /// <summary>
        /// Returns null when asset registration info is absent, when the results file is missing,
        /// or when reading fails; only the last two tell the user, and only when bShowErrMsg is set.
        /// </summary>
        public static List<Dictionary<string, float>> ReadSurgeOutputTSData(string sScenario,
            int nAssetType, string sAssetID, float rDiameter, float rElevation, ref double rTimeStep, ref double rStartTime,
            FlowUnit nFlowUnit, PressureUnit nPressUnit, int nFlowPrecision = 2, int nOutputPrecision = 2, bool bShowErrMsg = true)
        {
            var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return null;

            // Read surge output time series for the asset.
            var sOutputPath = AssetService.GetInstance().GetModelOutputPath(sScenario);
            // Replace swaps every ".out" in the whole path, not just the extension, so a folder
            // name containing ".out" would be altered too.
            sOutputPath = sOutputPath.Replace(".out", ".surgeout");
            if (!System.IO.File.Exists(sOutputPath))
            {
                if (bShowErrMsg) ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error);
                return null;
            }

            var trTSResult = new List<Dictionary<string, float>>();
            var sErrMessage = "";
            // rTimeStep and rStartTime are passed through by ref, so the caller's values are
            // updated by the reader; on failure the error text it fills is shown as is.
            if (!ModelService.GetInstance().ReadSurgeOutputTSData(sOutputPath, nAssetType, sAssetID, rDiameter, rElevation,
                ref trTSResult, ref sErrMessage, ref rTimeStep, ref rStartTime, nFlowUnit, nPressUnit,
                nFlowPrecision, nOutputPrecision, assetRegInfo.WaterUnitInfos))
            {
                if (bShowErrMsg) ServiceModule.ShowMsg(sErrMessage, MessageCategory.Error);
                return null;
            }

            return trTSResult;
        }

        /// <summary>
        /// Same flow as ReadSurgeOutputTSData but takes no pressure unit, diameter or elevation,
        /// since only flow units are passed to the tank reader.
        /// </summary>
        public static List<Dictionary<string, float>> ReadSurgeTankOutputTSData(string sScenario,
            string sAssetID, ref double rTimeStep, ref double rStartTime,
            FlowUnit nFlowUnit, int nFlowPrecision = 2, int nOutputPrecision = 2, bool bShowErrMsg = true)
        {
            var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return null;

            // Read surge output time series for surge tank.
            var sOutputPath = AssetService.GetInstance().GetModelOutputPath(sScenario);
            sOutputPath = sOutputPath.Replace(".out", ".surgeout");
            if (!System.IO.File.Exists(sOutputPath))
            {
                if (bShowErrMsg) ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error);
                return null;
            }

            var trTSResult = new List<Dictionary<string, float>>();
            var sErrMessage = "";
            if (!ModelService.GetInstance().ReadSurgeTankOutputTSData(sOutputPath, sAssetID,
                ref trTSResult, ref sErrMessage, ref rTimeStep, ref rStartTime, nFlowUnit, 
                nFlowPrecision, nOutputPrecision, assetRegInfo.WaterUnitInfos))
            {
                if (bShowErrMsg) ServiceModule.ShowMsg(sErrMessage, MessageCategory.Error);
                return null;
            }

            return trTSResult;
        }

        /// <summary>
        /// Unlike the series readers, this leaves the reader's error text in sErrMessage for the
        /// caller to show; only a missing file is reported here.
        /// </summary>
        public static bool ReadSurgeOutputTimeInfo(string sScenario, ref double nStartTime, ref double rStepTime,
            ref long nTotalStep, ref string sErrMessage)
        {
            // Read surge output time info.
            var sOutputPath = AssetService.GetInstance().GetModelOutputPath(sScenario);
            sOutputPath = sOutputPath.Replace(".out", ".surgeout");
            if (!System.IO.File.Exists(sOutputPath))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error);
                return false;
            }

            return ModelService.GetInstance().ReadSurgeOutputTimeInfo(sOutputPath, ref nStartTime, ref rStepTime, 
                ref nTotalStep, ref sErrMessage);
        }

        /// <summary>
        /// The named pump file from the project's pump-file folder, else the built-in pump file
        /// of that ID; null when neither exists.
        /// </summary>
        public static SurgePumpFile GetPumpFile(string sName)
        {
            if (string.IsNullOrEmpty(sName)) return null;
            var pFile = SurgePumpFile.ReadData(AssetService.GetInstance().GetSurgePumpFileDataPath(false), sName);
            return pFile ?? SurgePumpFile.GetSeeds().Find(p => string.Equals(p.ID, sName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Writes each built-in pump file that the project's pump-file folder lacks, so the surge
        /// engine finds every pump file the operation changes can name. False when the folder
        /// cannot be made or a file cannot be written.
        /// </summary>
        public static bool CreatePumpFiles()
        {
            try
            {
                string sPath = AssetService.GetInstance().GetSurgePumpFileDataPath(true);
                if (string.IsNullOrEmpty(sPath)) return false;
                foreach (SurgePumpFile pFile in SurgePumpFile.GetSeeds())
                {
                    if (!System.IO.File.Exists(System.IO.Path.Combine(sPath, pFile.ID + ".txt"))) pFile.SaveData(sPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not create the pump files. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Yields 0.0 when the scenario has no surge model info or no options, so callers cannot
        /// tell that case from a configured start of zero.
        /// </summary>
        public static double GetSurgeStartTime(string sName)
        {
            var rStartTime = 0.0;
            SurgeModelInfo info = AssetService.GetInstance().GetSurgeModelInfo(sName);
            if (info == null || info.Options == null) return rStartTime;

            rStartTime = info.Options.GetStartTime();

            return rStartTime;
        }
    }
}
