/*
 * Adapts application-wide services and the file system to the twin set operations interface, so
 * callers work through one object. The model getters wrap the current water or sewer model in a
 * TwinSetModelHandle, or return null when none is loaded. The save and merge methods cast the
 * handle's model back to the water or sewer model type and delegate to it. Alternative lists and
 * file paths come from the asset service, file checks and copies go straight to System.IO, and the
 * log methods record twin set actions.
 */
using System.Collections.Generic;
using System.IO;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.Service
{
    internal sealed class TwinSetOperations : ITwinSetOperations
    {
        /// <summary>
        /// Reads the model service's current water model on each call; a missing model yields null
        /// rather than an empty handle, so callers must check before saving or merging.
        /// </summary>
        public TwinSetModelHandle GetWaterModel()
        {
            var model = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            return model == null ? null : new TwinSetModelHandle(model);
        }

        public TwinSetModelHandle GetSewerModel()
        {
            var model = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            return model == null ? null : new TwinSetModelHandle(model);
        }

        public List<string> GetAlternativeList(bool isWater, int type)
        {
            return CyneTra.Application.AssetService.GetInstance().GetAlternativeList(isWater, type);
        }

        public string GetAlternativeFile(int type, string name)
        {
            return CyneTra.Application.AssetService.GetInstance().GetAlternativeFile(type, name);
        }

        public bool SaveWater(TwinSetModelHandle model, WaterAlternativeType type, string file)
        {
            // The handle must come from GetWaterModel: a sewer handle fails the cast with an
            // InvalidCastException, and a null handle throws before anything is saved.
            return ((CyneTra.Core.Water.WaterModelInfo)model.Model).SaveAlternative(type, file);
        }

        public bool SaveWaterSelection(TwinSetModelHandle model, WaterAlternativeType type, List<string> selection, string file)
        {
            return ((CyneTra.Core.Water.WaterModelInfo)model.Model).SaveAlternative(type, selection, file);
        }

        public bool SaveSewer(TwinSetModelHandle model, SewerAlternativeType type, string file)
        {
            return ((CyneTra.Core.SWMM.SWMMModelInfo)model.Model).SaveAlternative(type, file);
        }

        public bool SaveSewerSelection(TwinSetModelHandle model, SewerAlternativeType type, List<string> selection, string file)
        {
            // Saves only the listed selection, unlike SaveSewer, which passes no selection.
            return ((CyneTra.Core.SWMM.SWMMModelInfo)model.Model).SaveAlternative(type, selection, file);
        }

        public bool MergeWater(TwinSetModelHandle model, WaterAlternativeType type, string sourceFile, string targetFile)
        {
            return ((CyneTra.Core.Water.WaterModelInfo)model.Model).MregeAlternatives(type, sourceFile, targetFile);
        }

        public bool MergeSewer(TwinSetModelHandle model, SewerAlternativeType type, string sourceFile, string targetFile)
        {
            return ((CyneTra.Core.SWMM.SWMMModelInfo)model.Model).MregeAlternatives(type, sourceFile, targetFile);
        }

        public bool FileExists(string file)
        {
            return File.Exists(file);
        }

        public void DeleteFile(string file)
        {
            File.Delete(file);
        }

        public void CopyFile(string sourceFile, string targetFile, bool overwrite)
        {
            // With overwrite false, File.Copy throws an IOException if targetFile already exists.
            File.Copy(sourceFile, targetFile, overwrite);
        }

        public void LogWaterCreate(string name, bool fromSelection)
        {
            CyneTra.Application.Logger.AddLog(LogArea.TWIN_SET, LogAction.CREATE, "Twin Set", name, fromSelection ? "Create Twin Set from selection." : "Create a Twin Set.");
        }

        public void LogWaterMerge(string sourceName, string targetName)
        {
            // With source A and target B the message reads "Merge Twin Set A to B."; the source
            // name is the logged item.
            CyneTra.Application.Logger.AddLog(LogArea.TWIN_SET, LogAction.MERGE, "Twin Set", sourceName, "Merge Twin Set " + sourceName + " to " + targetName + ".");
        }

        public void LogWaterClone(string name)
        {
            CyneTra.Application.Logger.AddLog(LogArea.TWIN_SET, LogAction.CLONE, "Twin Set", name, "Clone a Twin Set.");
        }
    }
}
