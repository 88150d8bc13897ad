/*
 * Copies analysis results held by AssetService (LOF, COF, RUL and pipe or manhole inspections)
 * into feature classes of a file geodatabase, and creates or opens a geodatabase that holds a
 * point class for DDM defects. Each export follows the same path. It reads a results dictionary
 * keyed by asset ID text and finds the asset layer and its ID field. It builds a row cursor over
 * the layer's selection when there is one, or else over the whole layer. Then, on the QueuedTask,
 * it opens an existing target feature class by name, deletes all of its rows, and inserts one row
 * per matching asset (one per inspection for pipes) through a single reused RowBuffer.
 * ExportToGeodatabase opens the geodatabase and runs the chosen exports in a fixed order, and
 * CreateInspectionFeaturesAsync picks the manhole or pipe path from the active asset type.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;

using CyneTra.ArcGISNative;


using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;

using ArcGIS.Core.Geometry;

using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using ArcGIS.Desktop.Extensions;

using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;

using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.CIM;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Windows;
using CyneTra.Core.Survey;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using Newtonsoft.Json.Linq;
using System.Runtime;

using System.IO;
using Microsoft.CSharp;
using System.Numerics;

using DevExpress.Charts.Native;
using ArcGIS.Desktop.Mapping.Events;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Writes the LOF result set (bIsCOF false) or the COF result set (bIsCOF true) named sName
        /// into a feature class for the active asset type. It returns false on an early check
        /// failure. Once the asset cursor exists it always returns true, even if the target class
        /// was missing or nothing was inserted.
        /// </summary>
        public static async Task<bool> CreateLOFCOFFeaturesAsync(Geodatabase geodatabase, bool bIsCOF, string sName = "")
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            // A missing registry returns false without showing any message.
            if (regInfo == null) return false;

            // The active asset type decides which layer is read, and sName decides which result
            // set is looked up.
            int nAssetType = regInfo.GetActiveAssetType();
            COFItemInfo pItemInfo = null;
            if (bIsCOF)
                pItemInfo = AssetService.GetInstance().GetCOFInfo(sName);
            else 
                pItemInfo = AssetService.GetInstance().GetLOFInfo(sName);

            // The null-conditional turns a missing item into a null dictionary, so an unknown
            // sName falls into the same "results are empty" branch as an empty result set.
            Dictionary<string, COFResult> pResultDict = pItemInfo?.GetResultDict();
            bool bHasResults = (pResultDict != null) && pResultDict.Count > 0;
            if (!bHasResults)
            {
                ServiceModule.ShowMsg((bIsCOF ? "COF" : "LOF") + " results are empty.", MessageCategory.Error);
                return false;
            }

            // When HasSelectionAsync reports a selection, only the selected features of the asset
            // layer are exported. Otherwise the whole layer is read.
            bool bApplySelection = await AssetModule.HasSelectionAsync();

            string sAssetType = regInfo.GetAssetTypeName(nAssetType);
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(nAssetType);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", MessageCategory.Error);
                return false;
            }

            // get asset ID - untagged 
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, regInfo.LayerMappingInfo(nAssetType).IDField);
            // FindFieldAsync gives a field index, and a negative index means the mapped ID field
            // is not on the layer. The index is later used to read each feature's ID directly.
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", MessageCategory.Error);
                return false;
            }

            RowCursor pAssetCursor = null;
            if (bApplySelection)
            {
                ArcGIS.Core.Data.Selection pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                // An empty or unavailable selection ends the export with false and no message,
                // unlike the other early exits.
                if (pSelection == null) return false;

                long nCnt = await LayerWrapper.GetCount(pSelection);
                if (nCnt < 1) return false;

                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
            {
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }

            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", MessageCategory.Error);
                return false;
            }

            // Incremented inside the QueuedTask lambda and read after the await, so the final
            // message shows how many rows were actually inserted.
            int nTotal = 0;

            try
            {
                // Geodatabase access in the ArcGIS Pro SDK has to run on the QueuedTask thread, so
                // opening the class, deleting rows and inserting all happen inside this call.
                await QueuedTask.Run(async () =>
                {
                    // Conduit layers are exported under the standard "Pipe" name
                    if (string.IsNullOrEmpty(sAssetType) || sAssetType == "Conduit") sAssetType = "Pipe";
                    // Because of the rename above, a "Conduit" layer and a layer with no type name
                    // both resolve the table name as if the type were "Pipe".
                    string sTableName = GetLOFCOFFeatureClassName(sAssetType, bIsCOF, sName);

                    FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>(sTableName);
                    if (pFeatureClass == null)
                    {
                        // Leaving the lambda here skips the export, but the method still shows a
                        // total of 0 and returns true.
                        return;
                    }

                    // clear any rows left over from a previous export (preserves the schema)
                    pFeatureClass.DeleteRows(new QueryFilter());

                    // One cursor and one buffer serve the whole loop. The buffer keeps its values
                    // between inserts, so every schema field has to be assigned for each row.
                    using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer pOutputRow = pFeatureClass.CreateRowBuffer())
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            try
                            {
                                Feature pFeature = (Feature)pAssetCursor.Current;

                                // The ID is matched as the text DBObj2Str produces, so the keys of
                                // the result dictionary must use that same text form.
                                string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDField]);

                                if (string.IsNullOrEmpty(sAssetId))
                                {
                                    continue;
                                }

                                // Assets without a result are skipped, so with a selection only
                                // the selected assets that also have results are written.
                                if (!pResultDict.ContainsKey(sAssetId))
                                {
                                    continue;
                                }

                                COFResult pResult = pResultDict[sAssetId];
                                if (pResult == null)
                                {
                                    continue;
                                }
                                // write only the attributes of the pre-defined LOF/COF schema
                                pOutputRow["Shape"] = DisableZAware(pFeature.GetShape());
                                pOutputRow["AssetId"] = pResult.AssetId;
                                pOutputRow["Score"] = pResult.Score;
                                // OriginalValue is stored as text whatever type the result value
                                // has.
                                pOutputRow["OriginalValue"] = StringHandling.DBObj2Str(pResult.Value);

                                // Each Insert writes the buffer's current values as a new row, and
                                // nTotal counts only rows that got this far.
                                pInsertCursor.Insert(pOutputRow);
                                nTotal++;
                            }
                            catch
                            {
                                // An exception for one asset, for example a missing schema field,
                                // skips that asset alone and the loop goes on to the next feature.
                                continue;
                            }
                        }

                        // Flush runs before the cursor is disposed so the buffered inserts are
                        // written to the feature class.
                        pInsertCursor.Flush();
                    }
                });
            }
            catch (Exception e)
            {
                // Failures outside the per-asset catch, such as opening, deleting or flushing, are
                // shown here, and the method then carries on to the total message.
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
            }

            // This message shows whatever happened inside the task, and the method returns true
            // whenever it got past the checks above.
            ServiceModule.ShowMsg("Total " + (bIsCOF ? "COF" : "LOF") + " records exported: " + nTotal.ToString(), MessageCategory.Error);
            return true;
        }


        /// <summary>
        /// Writes one line feature per pipe inspection into the "PipeInspection" class. Each row's
        /// geometry is the part of the pipe that was surveyed, taken from the surveyed length and
        /// the direction of travel.
        /// </summary>
        private static async Task<bool> CreatePipeInspectionFeaturesAsync(Geodatabase geodatabase)
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // The dictionary maps a pipe's asset ID text to its list of inspections, so a pipe
            // with several inspections produces several rows.
            Dictionary<string, List<Inspection>> pPipeList = AssetService.GetInstance().GetPipeInspectionDictionary(true);
            bool bHasPipes = (pPipeList != null) && (pPipeList.Count > 0);
            if (!bHasPipes)
            {
                ServiceModule.ShowMsg("Pipe inspection results are empty.", MessageCategory.Error);
                return false;
            }

            bool bApplySelection = await AssetModule.HasSelectionAsync();

            // The pipe asset type is used whatever the active asset type is.
            string sAssetType = regInfo.GetAssetTypeName(regInfo.GetPipeAssetType());
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(regInfo.GetPipeAssetType());
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", MessageCategory.Error);
                return false;
            }

            // get asset ID - untagged 
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, regInfo.LayerMappingInfo(regInfo.GetPipeAssetType()).IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", MessageCategory.Error);
                return false;
            }

            RowCursor pAssetCursor = null;
            if (bApplySelection)
            {
                ArcGIS.Core.Data.Selection pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null) return false;

                long nCnt = await LayerWrapper.GetCount(pSelection);
                if (nCnt < 1) return false;

                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
            {
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }

            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", MessageCategory.Error);
                return false;
            }

            int nTotal = 0;

            try
            {
                await QueuedTask.Run(async () =>
                {
                    // The target name is fixed. A null dataset leaves the lambda, and the method
                    // still reports a total of 0 and returns true.
                    FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>("PipeInspection");
                    if (pFeatureClass == null) return;
                    // All existing rows are removed first, so each export replaces the previous
                    // one rather than adding to it.
                    pFeatureClass.DeleteRows(new QueryFilter());
                    using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer pOutputRow = pFeatureClass.CreateRowBuffer())
                    {
                        // Both indexes are looked up once for the schema. A value of -1 means the
                        // class lacks the field, and that value is then not written.
                        int nIspIDFld = pOutputRow.FindField("InspectionID");
                        int nSurveyLenFld = pOutputRow.FindField("Length_Surveyed");

                        // This loop has no per-asset catch. An exception from the cast or from
                        // GetSurveyLine leaves the loop for the outer catch, and the Flush below
                        // does not run.
                        while (pAssetCursor.MoveNext())
                        {
                            Feature pFeature = (Feature)pAssetCursor.Current;

                            string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDField]);

                            if (string.IsNullOrEmpty(sAssetId))
                            {
                                continue;
                            }
                            if (!pPipeList.ContainsKey(sAssetId))
                            {
                                continue;
                            }

                            var pInspList = pPipeList[sAssetId];
                            if (pInspList == null || pInspList.Count < 1)
                            {
                                continue;
                            }

                            // A direct cast throws rather than returning null when the shape is
                            // not a polyline. The null check only covers a null result from
                            // DisableZAware.
                            Polyline pPipeLine = (Polyline)DisableZAware(pFeature.GetShape());
                            if (pPipeLine == null)
                            {
                                continue;
                            }

                            // One length reference is built per pipe and reused for all of that
                            // pipe's inspections.
                            LineLengthReference pPipeRef = new LineLengthReference(pPipeLine);

                            Polyline pSurveLine = null;

                            foreach (var pInsp in pInspList)
                            {
                                if (pInsp == null)
                                {
                                    continue;
                                }
                                // An inspection with Length_Surveyed of 0 or less produces no row.
                                if (pInsp.Length_Surveyed <= 0)
                                {
                                    continue;
                                }
                                
                                // downstream by default
                                bool bDownstream = true;
                                // Direction is matched case-insensitively, and only "U" or
                                // "UPSTREAM" selects upstream. For example "upstream" becomes
                                // "UPSTREAM" and is upstream, "Up" becomes "UP" and stays
                                // downstream, and null or empty stays downstream.
                                string sDirectin = pInsp.Direction;
                                if (!string.IsNullOrEmpty(sDirectin))
                                {
                                    sDirectin = sDirectin.ToUpper();
                                    if (sDirectin == "U" || sDirectin == "UPSTREAM") bDownstream = false;
                                }

                                // Asks the pipe's length reference for the line covering the
                                // surveyed length from the chosen end. A null line skips only this
                                // inspection.
                                pSurveLine = pPipeRef.GetSurveyLine(pInsp.Length_Surveyed, bDownstream);
                                if (pSurveLine == null)
                                {
                                    continue;
                                }

                                // The stored shape is the surveyed part of the pipe rather than
                                // the whole pipe feature, and AssetId comes from the inspection's
                                // PipeID.
                                pOutputRow["Shape"] = pSurveLine;
                                pOutputRow["AssetId"] = pInsp.PipeID;
                                // Dynamically set all properties
                                foreach (var prop in pInsp.GetType().GetProperties())
                                {
                                    try
                                    {
                                        // UID and Shape are never copied from the inspection.
                                        // InspectionID and Length_Surveyed are written by index
                                        // after this loop instead.
                                        if (prop.Name == "UID" || prop.Name == "Shape" ||
                                            prop.Name == "InspectionID" ||
                                            prop.Name == "Length_Surveyed")
                                            continue;

                                        // A property without a same-named field is skipped rather
                                        // than raising an error.
                                        if (pOutputRow.FindField(prop.Name) < 0)
                                            continue; // if the field is not found, skip it
                                        object oValue = prop.GetValue(pInsp);
                                        if (oValue == null)
                                        {
                                            // Null is written explicitly so the reused buffer does
                                            // not keep the previous inspection's value in this
                                            // field.
                                            pOutputRow[prop.Name] = null;
                                        }
                                        else
                                        {
                                            // A DateTime named Time is stored as short time text
                                            // in the current culture, and the date part is
                                            // dropped. For example 14:05 becomes "2:05 PM" under
                                            // en-US settings.
                                            if (prop.Name == "Time" && prop.PropertyType == typeof(DateTime))
                                            {
                                                DateTime pDateTime = (DateTime)prop.GetValue(pInsp);
                                                pOutputRow[prop.Name] = pDateTime.ToShortTimeString();
                                            }
                                            else if (prop.Name == "VideoName")
                                            {
                                                string sVideo = StringHandling.DBObj2Str(prop.GetValue(pInsp));
                                                // The video name is expanded with VideoLocation only
                                                // when FullMediaPath is on and both strings are
                                                // non-empty. Otherwise the stored name is kept as it
                                                // is.
                                                if (regInfo.FullMediaPath)
                                                {
                                                if (!string.IsNullOrEmpty(sVideo) &&
                                                    !string.IsNullOrEmpty(regInfo.VideoLocation))
                                                    sVideo = StringHandling.GetMediaFullPath(regInfo.VideoLocation, sVideo);

                                                }
                                                pOutputRow[prop.Name] = sVideo;
                                            }
                                            else
                                                pOutputRow[prop.Name] = prop.GetValue(pInsp);
                                        }
                                    }
                                    catch
                                    {
                                        // if the property cannot be set, skip it
                                        continue;
                                    }
                                }
                                // These two fields are set from the typed properties after the
                                // reflection loop, and only when the schema has them.
                                if (nSurveyLenFld >= 0)
                                    pOutputRow[nSurveyLenFld] = pInsp.Length_Surveyed;
                                if (nIspIDFld >= 0)
                                    pOutputRow[nIspIDFld] = pInsp.InspectionID;
                                // One row per valid inspection, so nTotal counts inspections
                                // rather than pipes. A pipe with three usable inspections adds 3.
                                pInsertCursor.Insert(pOutputRow);
                                nTotal++;
                            }
                        }
                        // Flush runs only when the loop ends normally.
                        pInsertCursor.Flush();
                    }
                });
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
            }

            // Shown whether or not an exception ended the loop early, and the method returns true.
            ServiceModule.ShowMsg("Total Inspection records exported: " + nTotal.ToString(), MessageCategory.Error);
            return true;
        }


        /// <summary>
        /// Writes one feature per manhole inspection into the "JunctionInspection" class, using the
        /// junction's own geometry and copying the inspection's properties onto matching fields.
        /// </summary>
        private static async Task<bool> CreateManholeInspectionFeaturesAsync(Geodatabase geodatabase)
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // The dictionary maps each junction asset ID to a single inspection, so each junction
            // gives at most one row.
            Dictionary<string, ManholeInspection> pManholeList = AssetService.GetInstance().GetManholeInspectionDictionary(true);
            bool bHasInspections = (pManholeList != null) && (pManholeList.Count > 0);
            if (!bHasInspections)
            {
                ServiceModule.ShowMsg("Manhole inspection results are empty.", MessageCategory.Error);
                return false;
            }

            bool bApplySelection = await AssetModule.HasSelectionAsync();

            // The junction asset type is used whatever the active asset type is.
            string sAssetType = regInfo.GetAssetTypeName(regInfo.GetJunctionAssetType());
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(regInfo.GetJunctionAssetType());
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", MessageCategory.Error);
                return false;
            }
            // get asset ID - untagged 
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, regInfo.LayerMappingInfo(regInfo.GetJunctionAssetType()).IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", MessageCategory.Error);
                return false;
            }

            RowCursor pAssetCursor = null;
            if (bApplySelection)
            {
                ArcGIS.Core.Data.Selection pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null) return false;

                long nCnt = await LayerWrapper.GetCount(pSelection);
                if (nCnt < 1) return false;

                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
            {
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }

            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", MessageCategory.Error);
                return false;
            }

            int nTotal = 0;

            try
            {
                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>("JunctionInspection");
                    if (pFeatureClass == null)
                    {
                        return;
                    }
                    // Existing rows are deleted first, so the class holds only this export's rows.
                    pFeatureClass.DeleteRows(new QueryFilter());

                    using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer pOutputRow = pFeatureClass.CreateRowBuffer())
                    {
                        // Only InspectionID is set by index. Every other exported value comes from
                        // the property loop.
                        int nIspIDFld = pOutputRow.FindField("InspectionID");

                        // As in the pipe export, there is no per-asset catch, so one failing
                        // feature ends the loop and the Flush below is skipped.
                        while (pAssetCursor.MoveNext())
                        {
                            Feature pFeature = (Feature)pAssetCursor.Current;

                            string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDField]);

                            if (string.IsNullOrEmpty(sAssetId))
                            {
                                continue;
                            }
                            if (!pManholeList.ContainsKey(sAssetId))
                            {
                                continue;
                            }

                            ManholeInspection pInsp = pManholeList[sAssetId];
                            if (pInsp == null)
                            {
                                continue;
                            }

                            // The geometry is the junction feature's own shape, taken through
                            // DisableZAware.
                            pOutputRow["Shape"] = DisableZAware(pFeature.GetShape());
                            pOutputRow["AssetId"] = pInsp.AssetId;

                            // Dynamically set all properties
                            foreach (var prop in pInsp.GetType().GetProperties())
                            {
                                try
                                {
                                    // UID and Shape are never copied, and InspectionID is written
                                    // by index below. Unlike the pipe export, Time and VideoName
                                    // get no special handling and are copied as they are.
                                    if (prop.Name == "UID" || prop.Name == "Shape" ||
                                        prop.Name == "InspectionID")
                                        continue;
                                    if (pOutputRow.FindField(prop.Name) < 0)
                                        continue; // if the field is not found, skip it
                                    object oValue = prop.GetValue(pInsp);
                                    if (oValue == null)
                                    {
                                        // Null is written so a value from the previous junction's
                                        // inspection does not stay in the reused buffer.
                                        pOutputRow[prop.Name] = null;
                                    }
                                    else
                                    {
                                        pOutputRow[prop.Name] = prop.GetValue(pInsp);
                                    }
                                }
                                catch
                                {
                                    // if the property cannot be set, skip it
                                    continue;
                                }
                            }
                            // Set only when the class has an InspectionID field.
                            if (nIspIDFld >= 0)
                                pOutputRow[nIspIDFld] = pInsp.InspectionID;

                            // Each junction that has an inspection adds exactly one row to the
                            // total.
                            pInsertCursor.Insert(pOutputRow);
                            nTotal++;
                        }

                        pInsertCursor.Flush();
                    }
                });
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
            }
            ServiceModule.ShowMsg("Total inspection records exported: " + nTotal.ToString(), MessageCategory.Error);
            return true;
        }

        /// <summary>
        /// Sends the inspection export to the manhole path or the pipe path, and returns that
        /// path's result.
        /// </summary>
        public static async Task<bool> CreateInspectionFeaturesAsync(Geodatabase geodatabase)
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            // Water systems return false here with no message and export nothing.
            if (regInfo.IsWater()) return false;
            // An active type for which IsNode(type, false) is true goes to the manhole export.
            // Every other type goes to the pipe export.
            int nAssetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();

            // check for pipe OR manhole inspection
            if (regInfo.IsNode(nAssetType, false))
                return await CreateManholeInspectionFeaturesAsync(geodatabase);
            else
                return await CreatePipeInspectionFeaturesAsync(geodatabase);
        }

        /// <summary>
        /// Writes the remaining-useful-life results for the active asset type into the
        /// "&lt;type&gt;RUL" feature class, one row per asset that has a result, with the asset's
        /// own geometry.
        /// </summary>
        public static async Task<bool> CreateRULFeaturesAsync(Geodatabase geodatabase)
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            int nAssetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();

            // Keyed by asset ID text, and matched against the ID field of the active asset type's
            // layer.
            Dictionary<string, RULResult> pRULList = AssetService.GetInstance().GetRULDictionary();
            bool bHasRUL = (pRULList != null) && (pRULList.Count > 0);
            if (!bHasRUL)
            {
                ServiceModule.ShowMsg("RUL results are empty.", MessageCategory.Error);
                return false;
            }

            bool bApplySelection = await AssetModule.HasSelectionAsync();

            // The active asset type chooses both the layer that is read and the name of the target
            // class.
            string sAssetType = regInfo.GetAssetTypeName(regInfo.GetActiveAssetType());
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(regInfo.GetActiveAssetType());
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", MessageCategory.Error);
                return false;
            }

            // get asset ID - untagged 
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, regInfo.LayerMappingInfo(regInfo.GetActiveAssetType()).IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", MessageCategory.Error);
                return false;
            }

            RowCursor pAssetCursor = null;
            if (bApplySelection)
            {
                ArcGIS.Core.Data.Selection pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null) return false;

                long nCnt = await LayerWrapper.GetCount(pSelection);
                if (nCnt < 1) return false;

                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
            {
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }

            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", MessageCategory.Error);
                return false;
            }

            int nTotal = 0;

            try
            {
                await QueuedTask.Run(async () =>
                {
                    // Conduit layers are exported under the standard "Pipe" name
                    if (string.IsNullOrEmpty(sAssetType) || sAssetType == "Conduit") sAssetType = "Pipe";

                    // The class name is the type name with "RUL" added, so "Conduit" becomes
                    // "PipeRUL" and "Manhole" becomes "ManholeRUL".
                    FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>(sAssetType + "RUL");
                    if (pFeatureClass == null)
                    {
                        return;
                    }

                    // clear any rows left over from a previous export (preserves the schema)
                    pFeatureClass.DeleteRows(new QueryFilter());

                    // One buffer is reused for every row. All six value fields and the shape are
                    // assigned for each asset, so no value carries over from the previous row.
                    using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer pOutputRow = pFeatureClass.CreateRowBuffer())
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            try
                            {
                                Feature pFeature = (Feature)pAssetCursor.Current;

                                string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDField]);

                                if (string.IsNullOrEmpty(sAssetId))
                                {
                                    continue;
                                }

                                if (!pRULList.ContainsKey(sAssetId))
                                {
                                    continue;
                                }

                                RULResult pResult = pRULList[sAssetId];
                                if (pResult == null)
                                {
                                    continue;
                                }
                                // write only the attributes of the pre-defined RUL schema
                                pOutputRow["Shape"] = DisableZAware(pFeature.GetShape());
                                pOutputRow["AssetId"] = pResult.AssetId;
                                pOutputRow["RUL"] = pResult.RUL;
                                // The field name "Expetancy" must match the schema's field name
                                // exactly as spelled, or the catch below skips every asset.
                                pOutputRow["Expetancy"] = pResult.Expetancy;
                                pOutputRow["InstallYear"] = pResult.InstallYear;
                                pOutputRow["Age"] = pResult.Age;
                                pOutputRow["LOF"] = pResult.LOF;

                                pInsertCursor.Insert(pOutputRow);
                                nTotal++;
                            }
                            catch (Exception)
                            {
                                // A failing asset is skipped and not counted, and the loop goes
                                // on.
                                continue;
                            }
                        }

                        // Flush writes the buffered inserts before the cursor is disposed.
                        pInsertCursor.Flush();
                    }
                });

            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
            }

            // Shown after any outcome of the task, and the method returns true.
            ServiceModule.ShowMsg("Total RUL records exported: " + nTotal.ToString(), MessageCategory.Error);
            return true;
        }


        /// <summary>
        /// Each flag runs one export, one after another. sDataName is used only by the LOF and COF
        /// exports.
        /// </summary>
        public static async Task<bool> ExportToGeodatabase(string sGeoDBPath, bool bFailurePredict, bool bRisk, bool bLCCA, bool bRehab, bool bInspection, bool bRUL, bool bDigitalTwin, string sDataName = "", bool bLOF = false, bool bCOF = false)
        {
            // Opening the geodatabase and every export runs inside one QueuedTask call, because
            // geodatabase objects are used on that thread.
            return await QueuedTask.Run(async () =>
            {
                // new Uri needs an absolute path. A relative string throws UriFormatException,
                // which is not caught here and ends the task.
                var geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                if (geodatabase == null)
                {
                    ServiceModule.ShowMsg("Could not open file geodatabase.", MessageCategory.Error);
                    return false;
                }
                // create feature classes
                if (bFailurePredict)
                {
                    // The exports run in a fixed order: failure prediction, risk, LOF, COF, LCCA,
                    // rehab, inspection, RUL, digital twin. Their bool results are not checked, so
                    // one export returning false does not stop the ones after it.
                    await CreateFailurePredictFeaturesAsync(geodatabase);
                }
                if (bRisk)
                {
                    await CreateRiskFeaturesAsync(geodatabase);
                }
                if (bLOF)
                {
                    // LOF and COF are looked up with the same sDataName, so when both flags are
                    // set the name has to identify a set of each kind.
                    await CreateLOFCOFFeaturesAsync(geodatabase, false, sDataName);
                }
                if (bCOF)
                {
                    await CreateLOFCOFFeaturesAsync(geodatabase, true, sDataName);
                }
                if (bLCCA)
                {
                    await CreateLCCAFeaturesAsync(geodatabase);
                }
                if (bRehab)
                {
                    await CreateRehabFeaturesAsync(geodatabase);
                }
                if (bInspection)
                {
                    // Exports pipe or manhole inspections depending on the active asset type, and
                    // does nothing for water systems.
                    await CreateInspectionFeaturesAsync(geodatabase);
                }
                if (bRUL)
                {
                    await CreateRULFeaturesAsync(geodatabase);
                }
                if (bDigitalTwin)
                {
                    await CreateTwinFeaturesAsync(geodatabase);
                }
                // Each export above is awaited in turn, so true here means they have all run.
                // Each export reports its own outcome through its messages.
                return true;
            });

        }


        // DDM Defect Geodatabase
        public static async Task<bool> CreateDDMDefectGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            // Runs on the QueuedTask because the geodatabase and schema calls need that thread.
            return await QueuedTask.Run(() =>
            {
                // does gdb exist?
                Geodatabase geodatabase = null;
                // A file geodatabase is a folder, so an existing folder at the path is opened as
                // it is and the new class is added to it.
                if(Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                }
                else
                {
                    var geodatabasePath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                    // When the folder does not exist, an empty file geodatabase is created there
                    // first.
                    geodatabase = SchemaBuilder.CreateGeodatabase(geodatabasePath);
                }

                var schemaBuilder = new SchemaBuilder(geodatabase);

                // Describes a point class named "DCIDefect" whose fields come from
                // GetDDMDefectFields and whose geometry uses the given spatial reference.
                var FCDefinition = new FeatureClassDescription("DCIDefect", GetDDMDefectFields(), new ShapeDescription(GeometryType.Point, pSpatialRef));

                // Create only queues the definition. Nothing is written to the geodatabase until
                // Build runs the queued operations.
                var FCDefinitionCreated = schemaBuilder.Create(FCDefinition);
                bool success = schemaBuilder.Build();

                // The task returns true whether or not Build succeeded, so callers cannot tell a
                // failed build from the result.
                if (!success)
                {
                    // see Errors property            
                    return true;
                }
                return true;
            });
        }
    }
}
