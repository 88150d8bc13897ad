/*
 * Abstracts twin-set model and file work: getting water and sewer model handles, listing and
 * locating alternatives, saving a model or a selection to a file, merging files, file checks and
 * copies, and logging water actions. Save and merge report success as a bool.
 */
using System.Collections.Generic;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.Service
{
    public interface ITwinSetOperations
    {
        TwinSetModelHandle GetWaterModel();
        TwinSetModelHandle GetSewerModel();
        /// <summary>
        /// Alternative kinds are plain ints here, while save and merge take the
        /// WaterAlternativeType or SewerAlternativeType enums.
        /// </summary>
        List<string> GetAlternativeList(bool isWater, int type);
        string GetAlternativeFile(int type, string name);
        bool SaveWater(TwinSetModelHandle model, WaterAlternativeType type, string file);
        bool SaveWaterSelection(TwinSetModelHandle model, WaterAlternativeType type, List<string> selection, string file);
        bool SaveSewer(TwinSetModelHandle model, SewerAlternativeType type, string file);
        bool SaveSewerSelection(TwinSetModelHandle model, SewerAlternativeType type, List<string> selection, string file);
        bool MergeWater(TwinSetModelHandle model, WaterAlternativeType type, string sourceFile, string targetFile);
        bool MergeSewer(TwinSetModelHandle model, SewerAlternativeType type, string sourceFile, string targetFile);
        bool FileExists(string file);
        void DeleteFile(string file);
        void CopyFile(string sourceFile, string targetFile, bool overwrite);
        void LogWaterCreate(string name, bool fromSelection);
        void LogWaterMerge(string sourceName, string targetName);
        void LogWaterClone(string name);
    }
}
