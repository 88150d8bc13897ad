/*
 * Switches the asset registration's active scenario and reloads the digital twin model stored for
 * it, for either a water or a SWMM network. The scenario combo handler saves pending twin edits,
 * sets ActiveScenario, then calls OpenAssociatedModel, refreshes the property window, optionally
 * redraws the map and marks the project dirty. OpenAssociatedModel reads the scenario's run file,
 * or else its model file, into ModelService, then filters the data, rebuilds unit infos, the
 * summary, tree and time controls. Finally UpdateComboValueList fills EditorComboData.ComboData
 * with one id list per ComboDataType from the loaded model.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

using ArcGIS.Desktop.Core;

using DevExpress.Charts.Model;
using DevExpress.XtraCharts;

using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using CyneTra.Editor.Water;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl
    {
        private void cmbScenario_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection changes while m_bInit or m_bProjectClosing is set are ignored, so filling
            // or clearing the combo during those phases never triggers a scenario switch.
            if (m_bInit || m_bProjectClosing)
                return;
            if (AssetService.GetInstance() == null)
                return;
            if (AssetService.GetInstance().AssetRegInfo == null)
                return;
            // The scenario id is taken from the combo text through GetNodeID; an empty result, or
            // picking the scenario that is already active, ends the handler without reloading
            // anything.
            string strScenario = GetNodeID(cmbScenario.Text);
            if (string.IsNullOrEmpty(strScenario))
                return;
            strScenario = strScenario.Trim();
            if (AssetService.GetInstance().AssetRegInfo.ActiveScenario == strScenario)
                return;

            // Saving happens before ActiveScenario is reassigned, so SaveActiveScenarioData runs
            // while the previous scenario is still the active one.
            if (AssetService.GetInstance().IsDigitalTwinDirty)
            {
                AssetService.GetInstance().SaveActiveScenarioData();
            }

            // ActiveScenario must be set before OpenAssociatedModel, which reads it to build the
            // run and model file paths.
            AssetService.GetInstance().AssetRegInfo.ActiveScenario = strScenario;

            Cursor.Current = Cursors.WaitCursor;
            // Only the reload, refresh, redraw and log steps are inside the try; an exception from
            // SaveActiveScenarioData above is not caught here. After a caught failure
            // ActiveScenario keeps the new id.
            try
            {
                OpenAssociatedModel(); // also updates editor data

                if (DocWinProperty.Instance != null)
                {
                    DocWinProperty.Instance.RefreshTwinData();
                }

                if (AssetService.GetInstance().AssetRegInfo.ScenarioAutoMapRedraw)
                {
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.RedrawScenario, AssetType = -1 });
                }
                Logger.AddLog(LogArea.AssetSystem, LogAction.Modify, "Scenario", strScenario, "Switch scenario to.");
            }
            catch (Exception ex)
            {
                // The wait cursor is reset before the error dialog, and again at the end, so the
                // cursor is restored on both the success and failure paths.
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Failed to open scenario " + strScenario + ": " + ex.Message, "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // run this at the very end to be sure all data are refreshed
            Project.Current.SetDirty(true);

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Rebuilds the unit descriptions for the loaded model's flow unit. Both unit arrays are
        /// cleared first, so if GetCustomUnitInfo returns null they stay null, and afterwards only
        /// the array matching the network type is filled.
        /// </summary>
        private void ReadUnitInfos()
        {
            if (AssetService.GetInstance() == null)
                return;
            AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null)
                return;

            pInfo.WaterUnitInfos = null;
            pInfo.SWMMUnitInfos = null;

            CustomUnitInfo pUnitInfo = AssetService.GetInstance().GetCustomUnitInfo();
            if (pUnitInfo == null)
                return;
            if (pInfo.IsWater())
            {
                // The flow unit comes from the currently loaded model through ModelWrapper, so
                // this method is only meaningful after ModelInfo or SWMMModelInfo has been set, as
                // OpenAssociatedModel does.
                FlowUnit nFlowUnit = ModelWrapper.GetFlowUnit();
                pInfo.WaterUnitInfos = pUnitInfo.GetUnitInfos(nFlowUnit);
            }
            else
            {
                SWMMFlowUnit nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
                pInfo.SWMMUnitInfos = pUnitInfo.GetUnitInfos(nFlowUnit);
            }
        }

        /// <summary>
        /// Loads the active scenario's model into ModelService and refreshes everything that
        /// depends on it. Callers must ensure AssetService and AssetRegInfo are non-null, because
        /// this method does not check them.
        /// </summary>
        public void OpenAssociatedModel()
        {
            // Becomes true only when a file was found and reading it produced a model object, so
            // the success message is not shown when nothing was opened.
            bool bShowMsg = false;
            if (AssetService.GetInstance().AssetRegInfo.IsWater())
            {
                ModelService pModelService = ModelService.GetInstance();
                string strScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                string strModelPath = AssetService.GetInstance().GetModelRunPath(strScenario);
                // The run file is preferred; the plain model file is opened only when no run file
                // exists for the scenario.
                if (File.Exists(strModelPath))
                {
                    // open it
                    ServiceModule.ShowMsg("Opening digital twin data.  Please wait...", MessageCategory.Information);
                    ModelService.GetInstance().ModelInfo = WaterModelInfo.ReadData(strModelPath);
                    bShowMsg = ModelService.GetInstance().ModelInfo != null;
                }
                else
                {
                    // If neither file exists, ModelInfo is not cleared and keeps whatever model
                    // was loaded before, so the null check below can pass with that earlier model.
                    strModelPath = AssetService.GetInstance().GetModelPath(strScenario);
                    if (File.Exists(strModelPath))
                    {
                        // open it
                        ServiceModule.ShowMsg("Opening digital twin data.  Please wait...", MessageCategory.Information);
                        // Unlike the run-file branch, the model file is opened through OpenEPANET,
                        // which is expected to set ModelService.ModelInfo itself; bShowMsg then
                        // checks that property.
                        ModelService.GetInstance().OpenEPANET(strModelPath, false, false, false, false, false, "", "", true);
                        bShowMsg = ModelService.GetInstance().ModelInfo != null;
                    }
                }

                // Returning here also skips UpdateComboValueList and the reset of
                // IsDigitalTwinDirty at the end of the method.
                if (ModelService.GetInstance().ModelInfo == null)
                    return;

                AssetService.GetInstance().ReadAlternativeModelData(ModelService.GetInstance().ModelInfo);
                // The flag is set first and cleared only when filtering runs now. During initial
                // opening (m_bInit) it stays true so the filter can be applied later.
                m_bNeedModelFilter = true;

                if (!m_bInit) // will do it after auto layer map if not initial opening
                {
                    ModelWrapper.FilterModelData(ModelService.GetInstance().ModelInfo); //the init is delayed till after the auto map layout
                    m_bNeedModelFilter = false;
                }

                // Unit infos are read after the model is loaded because ReadUnitInfos asks
                // ModelWrapper for the model's flow unit.
                ReadUnitInfos();

                AssetModule.RefreshSummaryOutput();
                UpdateModelTree();
                UpdateTimeControls();
            }
            else
            {
                // The SWMM branch mirrors the water branch step for step, but reads into
                // SWMMModelInfo and opens the model file with GetSWMMModelInfo instead of
                // OpenEPANET.
                ModelService pModelService = ModelService.GetInstance();
                string strScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

                string strModelPath = AssetService.GetInstance().GetModelRunPath(strScenario);
                if (File.Exists(strModelPath))
                {
                    // open it
                    ServiceModule.ShowMsg("Opening digital twin data.  Please wait...", MessageCategory.Information);
                    ModelService.GetInstance().SWMMModelInfo = SWMMModelInfo.ReadData(strModelPath);
                    bShowMsg = ModelService.GetInstance().SWMMModelInfo != null;
                }
                else
                {
                    strModelPath = AssetService.GetInstance().GetModelPath(strScenario);
                    if (File.Exists(strModelPath))
                    {
                        // open it
                        ServiceModule.ShowMsg("Opening digital twin data.  Please wait...", MessageCategory.Information);
                        string msg = "";
                        ModelService.GetInstance().SWMMModelInfo = SWMMModelInfo.GetSWMMModelInfo(strModelPath, ref msg);
                        bShowMsg = ModelService.GetInstance().SWMMModelInfo != null;
                    }
                }

                if (ModelService.GetInstance().SWMMModelInfo == null)
                    return;

                AssetService.GetInstance().ReadAlternativeModelData(ModelService.GetInstance().SWMMModelInfo);
                m_bNeedModelFilter = true;

                if (!m_bInit) // will do it after auto layer map if not initial opening
                {
                    ModelWrapper.FilterModelData(ModelService.GetInstance().SWMMModelInfo); //the init is delayed till after the auto map layout
                    m_bNeedModelFilter = false;
                }

                ReadUnitInfos();

                AssetModule.RefreshSummaryOutput();
                UpdateModelTree();
                UpdateTimeControls();
            }

            UpdateComboValueList(); // needs to be after all the modelInfo data are read, e.g. curves, patterns
            // The freshly loaded scenario counts as unchanged, so the next scenario switch will
            // not save it again unless it is edited.
            AssetService.GetInstance().IsDigitalTwinDirty = false;
            if (bShowMsg)
            {
                ServiceModule.ShowMsg("Digital twin data opened successfully.", MessageCategory.Information);
            }
        }

        /// <summary>
        /// Fills EditorComboData.ComboData from the loaded model of the current network type; it
        /// does nothing if no registration info or no model is loaded.
        /// </summary>
        public void UpdateComboValueList()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;
                // Loops over every integer value from 0 through ComboDataType.Landuse and casts it
                // to the enum, so slots above Landuse are not rewritten.
                for (ComboDataType nType = 0; nType <= ComboDataType.Landuse; nType++)
                {
                    UpdateComboValueList(pModelInfo, nType);
                }
            }
            else // SWMM
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;
                for (ComboDataType nType = 0; nType <= ComboDataType.Landuse; nType++)
                {
                    UpdateComboValueList(pModelInfo, nType);
                }
            }
        }

        /// <summary>
        /// Water overload: only Patterns and Curves produce a list, made of a leading empty string
        /// followed by each item's ID. Every other type leaves pList null, so its slot is set to
        /// null.
        /// </summary>
        private void UpdateComboValueList(WaterModelInfo pModelInfo, ComboDataType nType)
        {
            List<string> pList = null;
            switch (nType)
            {
                case ComboDataType.Patterns:
                    pList = new List<string>();
                    // The leading empty string gives the editor a blank choice. Example: patterns
                    // "P1" and "P2" give ["", "P1", "P2"], and no patterns give [""].
                    pList.Add("");
                    if (pModelInfo.Patterns != null && pModelInfo.Patterns.Count > 0)
                    {
                        foreach (var item in pModelInfo.Patterns)
                        {
                            pList.Add(item.ID);
                        }
                    }
                    break;
                case ComboDataType.Curves:
                    pList = new List<string>();
                    pList.Add("");
                    if (pModelInfo.Curves != null && pModelInfo.Curves.Count > 0)
                    {
                        foreach (var item in pModelInfo.Curves)
                        {
                            pList.Add(item.ID);
                        }
                    }
                    break;
                default:
                    break;
            }

            // The enum value is used directly as the array index, so ComboData must have at least
            // as many slots as the highest value passed in.
            EditorComboData.ComboData[(int)nType] = pList;
        }

        /// <summary>
        /// SWMM overload: the list starts with an empty string for every type and takes each item's
        /// AssetId, so types without a case, or with empty collections, get [""].
        /// </summary>
        private void UpdateComboValueList(SWMMModelInfo pModelInfo, ComboDataType nType)
        {
            List<string> pList = new List<string>();
            pList.Add("");
            switch (nType)
            {
                case ComboDataType.Patterns:
                    if (pModelInfo.Patterns != null && pModelInfo.Patterns.Count > 0)
                    {
                        foreach (var item in pModelInfo.Patterns)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Curves:
                    if (pModelInfo.Curves != null && pModelInfo.Curves.Count > 0)
                    {
                        foreach (var item in pModelInfo.Curves)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.TimeSeries:
                    if (pModelInfo.TimeSeries != null && pModelInfo.TimeSeries.Count > 0)
                    {
                        foreach (var item in pModelInfo.TimeSeries)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Gage:
                    if (pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0)
                    {
                        foreach (var item in pModelInfo.Raingages)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Aquifer:
                    if (pModelInfo.Aquifers != null && pModelInfo.Aquifers.Count > 0)
                    {
                        foreach (var item in pModelInfo.Aquifers)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Snowpack:
                    if (pModelInfo.SnowPacks != null && pModelInfo.SnowPacks.Count > 0)
                    {
                        foreach (var item in pModelInfo.SnowPacks)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.UHGroup:
                    if (pModelInfo.UHGroups != null && pModelInfo.UHGroups.Count > 0)
                    {
                        foreach (var item in pModelInfo.UHGroups)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.LID:
                    if (pModelInfo.LIDControls != null && pModelInfo.LIDControls.Count > 0)
                    {
                        foreach (var item in pModelInfo.LIDControls)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Street:
                    if (pModelInfo.Streets != null && pModelInfo.Streets.Count > 0)
                    {
                        foreach (var item in pModelInfo.Streets)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Inlet:
                    if (pModelInfo.Inlets != null && pModelInfo.Inlets.Count > 0)
                    {
                        // For Inlet, Transects, Pollutant and Landuse the list is replaced when
                        // items exist, so it has no leading blank. Example: pollutants "TSS" and
                        // "Lead" give ["TSS", "Lead"], while an empty pollutant collection gives
                        // [""].
                        pList = new List<string>();
                        foreach (var item in pModelInfo.Inlets)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Transects:
                    if (pModelInfo.Transects != null && pModelInfo.Transects.Count > 0)
                    {
                        pList = new List<string>();
                        foreach (var item in pModelInfo.Transects)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Pollutant:
                    if (pModelInfo.Pollutants != null && pModelInfo.Pollutants.Count > 0)
                    {
                        pList = new List<string>();
                        foreach (var item in pModelInfo.Pollutants)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                case ComboDataType.Landuse:
                    if (pModelInfo.Landuses != null && pModelInfo.Landuses.Count > 0)
                    {
                        pList = new List<string>();
                        foreach (var item in pModelInfo.Landuses)
                        {
                            pList.Add(item.AssetId);
                        }
                    }
                    break;
                default:
                    break;
            }

            // Every type from 0 through Landuse gets a non-null list here, unlike the water
            // overload, which stores null for types other than Patterns and Curves.
            EditorComboData.ComboData[(int)nType] = pList;
        }
    }
}
