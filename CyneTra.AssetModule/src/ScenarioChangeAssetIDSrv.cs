/*
 * Renames asset IDs of one asset type in every scenario other than the active one, doing the work
 * on a progress dialog's background worker. ChangeScenarioAssetID stores the type and the rename
 * records in fields and publishes the progress record on ModelService. DoWorkChangeID walks the
 * scenarios as the deletion worker does and calls the ChangeModelAssetID overload that matches the
 * model kind. A scenario is saved only when at least one rename in it succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.AssetModule.Utl;

namespace CyneTra.AssetModule
{
    public class ScenarioChangeAssetIDSrv
    {
        /// <summary>
        /// Integer asset type, cast to WaterAssetType or SewerAssetType depending on which model
        /// kind is open.
        /// </summary>
        public int m_nAssetType;
        /// <summary>
        /// Rename records from OriginalID to NewID, applied in list order to each scenario's model.
        /// </summary>
        public List<Record> m_pList;

        public void ChangeScenarioAssetID(int nAssetType, List<Record> pIDList)
        {
            m_nAssetType = nAssetType;
            m_pList = pIDList;
            var psInfo = new ProgressStatusInfo("Change Asset ID");

            var frmManager = new frmCreateProgressStatus();
            psInfo.Message = "changing asset IDs from scenarios...";
            frmManager.BackgroundWorker.DoWork += DoWorkChangeID;
            if (!frmManager.Init(psInfo, true))
                return;

            ModelService.GetInstance().ProgressStatusInfo = psInfo;

            frmManager.Show();
        }

        /// <summary>
        /// Applies the records to one water model and returns true when at least one rename
        /// succeeded, which is what triggers the save in DoWorkChangeID. A record is skipped when
        /// either ID is empty, the new ID fails validation, both IDs are equal ignoring case, the
        /// new ID already exists for this type, or ChangeAssetID returns false.
        /// </summary>
        public bool ChangeModelAssetID(WaterModelInfo pModelInfo, string sScenario)
        {
            var nCounter = 0;
            foreach (var pRecord in m_pList)
            {
                string sOriginalID = pRecord.OriginalID;
                if (string.IsNullOrEmpty(sOriginalID))
                    continue;
                if (string.IsNullOrEmpty(pRecord.NewID))
                    continue;
                if (!ModelWrapper.AssetIDValid(pRecord.NewID))
                {
                    // Since this method runs once per scenario, an invalid ID is reported again
                    // for each scenario.
                    ServiceModule.ShowMsg($"Asset {pRecord.NewID} is invalid.");
                    continue;
                }
                // Compared after ToUpper, so renaming "abc" to "ABC" counts as no change and is
                // skipped.
                if (pRecord.OriginalID.ToUpper() == pRecord.NewID.ToUpper())
                    continue;
                if (ModelWrapper.IsAssetIDDuplicated(pModelInfo, m_nAssetType, pRecord.NewID))
                    continue;

                bool bRes = pModelInfo.ChangeAssetID((WaterAssetType)m_nAssetType, sOriginalID, pRecord.NewID);
                if (!bRes)
                    continue;

                nCounter++;
            }

            // Reported for every scenario, including a count of zero.
            ServiceModule.ShowMsg($"Total changed IDs in scenario {sScenario}: {nCounter}");
            return nCounter > 0;
        }

        /// <summary>
        /// Same rules and return value as the water overload, applied to a sewer model.
        /// </summary>
        public bool ChangeModelAssetID(SWMMModelInfo pModelInfo, string sScenario)
        {
            var nCounter = 0;
            foreach (var pRecord in m_pList)
            {
                string sOriginalID = pRecord.OriginalID;
                if (string.IsNullOrEmpty(sOriginalID))
                    continue;
                if (string.IsNullOrEmpty(pRecord.NewID))
                    continue;
                if (!ModelWrapper.AssetIDValid(pRecord.NewID))
                {
                    ServiceModule.ShowMsg($"Asset {pRecord.NewID} is invalid.");
                    continue;
                }
                if (pRecord.OriginalID.ToUpper() == pRecord.NewID.ToUpper())
                    continue;
                if (ModelWrapper.IsAssetIDDuplicated(pModelInfo, m_nAssetType, pRecord.NewID))
                    continue;

                bool bRes = pModelInfo.ChangeAssetID((SewerAssetType)m_nAssetType, sOriginalID, pRecord.NewID);
                if (!bRes)
                    continue;

                nCounter++;
            }

            ServiceModule.ShowMsg($"Total changed IDs in scenario {sScenario}: {nCounter}");
            return nCounter > 0;
        }

        /// <summary>
        /// Same early exits, scenario loop, progress mapping and cancel handling as the deletion
        /// worker, but no closing message is shown after the loop.
        /// </summary>
        public void DoWorkChangeID(object sender, DoWorkEventArgs e)
        {
            var pARegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pARegInfo is null)
                return;
            var pCurrentScenario = AssetService.GetInstance().GetActiveScenarioInfo();
            if (pCurrentScenario is null)
            {
                ServiceModule.ShowMsg("Could not get current scenario information.");
                return;
            }

            var pScenarios = AssetService.GetInstance().GetScenarioInfos();
            if (pScenarios is null || pScenarios.Count < 2)
                return;

            var worker = sender as BackgroundWorker;
            var psInfo = ModelService.GetInstance().ProgressStatusInfo;
            psInfo.Worker = worker;
            psInfo.WorkEventArgs = e;
            var nCount = pScenarios.Count;
            var nCurr = 0;
            foreach (var pScenario in pScenarios)
            {
                if (psInfo.Worker.CancellationPending)
                {
                    psInfo.WorkEventArgs.Cancel = true;
                    return;
                }

                int progressValue = 50 + ((100 * nCurr) / (nCount * 2));
                if (progressValue > psInfo.HighestPercentageReached)
                {
                    psInfo.HighestPercentageReached = progressValue;
                    psInfo.Worker.ReportProgress(progressValue);
                }

                nCurr++;

                if (pScenario is null)
                    continue;

                var sName = pScenario.Name;
                if (string.IsNullOrEmpty(sName))
                    continue;
                if (sName == pCurrentScenario.Name)
                    continue;
                bool bChanged = false;
                if (pARegInfo.IsWater())
                {
                    var pModelInfo = AssetService.GetInstance().OpenModelInfo(sName);
                    if (pModelInfo is null)
                    {
                        ServiceModule.ShowMsg($"Could not open scenario {sName}.");
                        continue;
                    }

                    // This result alone decides saving, so a scenario where every record was
                    // skipped is left unwritten.
                    bChanged = ChangeModelAssetID(pModelInfo, sName);
                    if (bChanged)
                    {
                        AssetService.GetInstance().SaveScenarioData(pScenario, pModelInfo);
                        ServiceModule.ShowMsg($"Scenario {sName} has been updated.");
                    }
                }
                else
                {
                    var pModelInfo = AssetService.GetInstance().OpenSWMMModelInfo(sName);
                    if (pModelInfo is null)
                    {
                        ServiceModule.ShowMsg($"Could not open scenario {sName}.");
                        continue;
                    }

                    bChanged = ChangeModelAssetID(pModelInfo, sName);
                    if (bChanged)
                    {
                        AssetService.GetInstance().SaveScenarioData(pScenario, pModelInfo);
                        ServiceModule.ShowMsg($"Scenario {sName} has been updated.");
                    }
                }
            }
        }
    }
}
