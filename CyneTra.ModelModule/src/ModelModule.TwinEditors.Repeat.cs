/*
 * Opens modal editors for the active asset model and writes junction fire values back to an asset
 * layer. Most entry points first read the asset registration from AssetService and branch on
 * IsWater, so water and sewer projects use different model objects, forms and license checks.
 * TwinEditor and EditTable take the current model from ModelService and pass it to a form's Init,
 * and show the dialog only when Init returns true. UpdateFireSaftyValuesAsync gets the layer
 * definition and a row cursor first, then walks the rows inside QueuedTask.Run, matching each row
 * ID to a model junction and storing one value per row.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Application;
using Prism.Modularity;
using System;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.ModelModule.SWMM;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        #region Twin Editor

        /// <summary>
        /// Twin Editor 호출 함수 
        /// </summary>
        /// <param name="nType">Asset Type</param>
        public static async void TwinEditor(int nType, ReportInfo pReportInfo = null)
        {
            // Without registration info there is no way to choose the water or sewer path, so the
            // method returns without a message.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if(pRegInfo.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;

                if (!CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible())
                {
                    CyneTra.Application.ServiceModule.ShowMsg("It requires an AquaTwin Water license to launch Twin Editor.");
                    return;
                }

                frmTwinEditor frm = new frmTwinEditor();
                // The active time step and the display units are read at call time and handed to
                // Init, so the editor opens with the current result step and units.
                int nTimeStep = ModelWrapper.GetActiveTimeStep();
                CyneTra.Core.Water.FlowUnit nFlowUnit = CyneTra.Application.ModelService.GetInstance().GetFlowUnit();
                CyneTra.Core.Water.PressureUnit nPressUnit = CyneTra.Application.ModelService.GetInstance().GetPressureUnit();
                // nType is cast straight to WaterAssetType, so the caller must pass a value of
                // that enum; the dialog is shown only when Init returns true.
                if (await frm.Init((WaterAssetType)nType, pModelInfo, nTimeStep, nFlowUnit, nPressUnit, false, pReportInfo))
                {
                    IWin32Window pMainWin = WinControl.GetMainWindow();
                    frm.ShowDialog(pMainWin);
                }

                // The property window is refreshed and an edit is logged whenever
                // DocWinProperty.Instance exists, even if Init failed and no dialog was shown.
                if (DocWinProperty.Instance != null)
                {
                    DocWinProperty.Instance.RefreshTwinData();
                    CyneTra.Application.Logger.AddLog(LogArea.Attribute, LogAction.Edit, "Attribute", "", "Edit attributes.");
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return;

                if (!AssetModule.AssetModule.IsSewerLicenseEligible())
                {
                    CyneTra.Application.ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to launch Twin Editor.");
                    return;
                }

                frmSWMMTwinEditor frm = new frmSWMMTwinEditor();
                int nTimeStep = ModelWrapper.GetActiveTimeStep();
                // The sewer flow unit comes from ModelWrapper rather than ModelService, and the
                // sewer form takes no pressure unit.
                CyneTra.Core.SWMM.SWMMFlowUnit nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
                if (await frm.Init((SewerAssetType)nType, pModelInfo, nTimeStep, nFlowUnit, false, pReportInfo))
                {
                    // Unlike the water path, this dialog is shown without the main window as
                    // owner.
                    frm.ShowDialog();
                }

                if (DocWinProperty.Instance != null)
                {
                    DocWinProperty.Instance.RefreshTwinData();
                    CyneTra.Application.Logger.AddLog(LogArea.Attribute, LogAction.Edit, "Attribute", "", "Edit attributes.");
                }
            }
        }

        /// <summary>
        /// Table 수정 함수 
        /// </summary>
        public static void EditTable(EditTableType nTableType)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // CONTROL tables exist only for water models, so a sewer project returns here without
            // a message.
            if (nTableType == EditTableType.CONTROL)
            {
                if (!pRegInfo.IsWater()) return;

                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null || pModelInfo.Controls == null) return;

                // Control descriptions are populated before the Controls list is handed to the
                // form.
                pModelInfo.PopulateControlDescription();
                EditTable(nTableType, pModelInfo.Controls);
            }
            else if (nTableType == EditTableType.PATTERN || nTableType == EditTableType.CURVE)
            {
                // PATTERN and CURVE both pass the model's Patterns object, and only nTableType
                // differs between the two calls.
                if(pRegInfo.IsWater())
                {
                    WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                    if (pModelInfo == null || pModelInfo.Patterns == null) return;

                    EditTable(nTableType, pModelInfo.Patterns);
                }
                else
                {
                    SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (pModelInfo == null || pModelInfo.Patterns == null) return;

                    EditTable(nTableType, pModelInfo.Patterns);
                }    
            }
            else if (nTableType == EditTableType.UH_GROUP || nTableType == EditTableType.UH_TIME)
            {
                // Unit hydrograph tables ignore IsWater and always read the SWMM model, so the
                // method returns if that model or its UHGroups is null.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null || pModelInfo.UHGroups == null) return;

                EditTable(nTableType, pModelInfo.UHGroups);
            }
        }

        /// <summary>
        /// The table data arrives as an untyped object, and frmEditTable.Init decides whether it
        /// can use it; the dialog opens only when Init returns true.
        /// </summary>
        private static void EditTable(EditTableType nTableType, object pData)
        {
            frmEditTable frm = new frmEditTable();
            if (!frm.Init(nTableType, pData)) return;

            frm.ShowDialog();
        }

        /// <summary>
        /// TwinSet Editor 호출 함수
        /// </summary>
        public static void TwinSetEditor(int nType, string sTwinSetID,bool bIsDemand = false)
        {
            // No registration, model or license check runs here; frmTwinSetEditor.Init alone
            // decides whether the dialog opens.
            frmTwinSetEditor frm = new frmTwinSetEditor();
            if (frm.Init(nType, sTwinSetID, bIsDemand))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// nFireField chooses the value: 1 writes FireAvailableFlow and 2 writes ResPress into
        /// NumValueField, and any other value writes FireSaftyRating into the FireSaftyRating
        /// field. Returns false when the model, layer or a field is missing or when an exception is
        /// caught.
        /// </summary>
        public static async Task<bool> UpdateFireSaftyValuesAsync(int nFireField=0)
        {
            CyneTra.Core.Water.WaterModelInfo pWaterModel = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pWaterModel == null) return false;

            // Both the layer and its ID field mapping are taken at index 0, so the two must refer
            // to the same asset layer.
            FeatureLayer pAssetLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer(0);
            if (pAssetLayer == null) return false;

            try
            {
                CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                string sIDField = pAssetReginfo.LayerMappingInfo(0).IDField;
                // The definition and cursor are obtained before QueuedTask.Run, and the closure
                // below uses them.
                TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(pAssetLayer);
                RowCursor pAssetCursor = null;
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

                return await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                {
                    int nIDFldIndex = pAssetDefinition.FindField(sIDField);
                    if (nIDFldIndex < 0)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Could not find asset ID field.");
                        return false;
                    }

                    int nSaftyFldIndex = -1;
                    if( nFireField == 1 || nFireField == 2)
                    {
                        nSaftyFldIndex = pAssetDefinition.FindField("NumValueField");
                    }
                    else
                    {
                        nSaftyFldIndex = pAssetDefinition.FindField("FireSaftyRating");
                    }    
                    if (nSaftyFldIndex < 0)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Could not find FireSaftyRating field.");
                        return false;
                    }
                    try
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            Row pRow = pAssetCursor.Current;

                            string sID = "";
                            // The cast assumes the ID field holds strings; any other type throws
                            // and is caught by the inner catch below.
                            if (nIDFldIndex > -1) sID = (string)pRow[nIDFldIndex];

                            // Clearing the field first means a row with an empty ID or no matching
                            // junction is stored with null rather than keeping an old value.
                            pRow[nSaftyFldIndex] = null;

                            if (!string.IsNullOrEmpty(sID))
                            {
                                // The junction list is scanned once per row, and when several
                                // junctions share an AssetId the first one wins.
                                CyneTra.Core.Water.Junction pAsset = pWaterModel.Junctions.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                if (pAsset != null)
                                {
                                    if (nFireField == 1)
                                    {
                                        pRow[nSaftyFldIndex] = pAsset.FireAvailableFlow;
                                    }
                                    else if (nFireField == 2)
                                    {
                                        pRow[nSaftyFldIndex] = pAsset.ResPress;
                                    }
                                    else
                                    {
                                        pRow[nSaftyFldIndex] = pAsset.FireSaftyRating;
                                    }
                                }
                            }

                            // Every row is stored, whether or not a junction matched.
                            pRow.Store();
                        }
                    }
                    catch (Exception pe)
                    {
                        // An exception stops the loop, but rows stored before it keep their new
                        // values, so the layer can be left partly updated.
                        CyneTra.Application.ServiceModule.ShowMsg("Could not update fire flow data. " + pe.Message);
                        return false;
                    }
                    return true;
                });
            }
            catch (Exception e)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not update fire flow field. " + e.Message);
                return false;
            }
        }
        #endregion
    }

}
