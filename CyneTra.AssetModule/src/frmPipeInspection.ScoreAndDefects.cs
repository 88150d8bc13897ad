/*
 * Scores each pipe inspection's defects and drives the inspection form's zoom, save, delete, close
 * and map-drawing actions. CalculateConditionScore scores every coded condition against the defect
 * code table and tracks the two highest score tiers with their counts. It does this three ways:
 * over all conditions, over structural ones and over O&M ones. GetQuickScore turns those tiers
 * into compact strings, and totals, means and peaks are written back onto each Inspection. Saving
 * and closing both call SavePipeInspectionInfoToDB, save the grid layout only on success, and
 * flush queued logs, with m_bDirty deciding whether anything needs saving. Drawing runs on a
 * BackgroundWorker hosted by frmCreateProgressStatus, whose Completion task the caller awaits.
 */
using DevExpress.XtraEditors;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using CyneTra.Application;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using System.Collections.Generic;
using CyneTra.Core.Survey;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils.Drag;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : Form
    {
        /// <summary>
        /// Changes each Inspection and its Condition objects in place and always returns true. When
        /// bOverwriteScore is false, nonzero stored condition scores are kept. pPipeLengthDict maps
        /// a PipeID to the length passed to the draft rehab cost step.
        /// </summary>
        private bool CalculateConditionScore(List<Inspection> pInspections, List<DefectCode> pDefectCodes, List<RehabCost> pRehabCosts, bool bOverwriteScore = true, Dictionary<string, double> pPipeLengthDict = null)
        {
            // The default rehab cost method is read once from the asset register settings and used
            // for every inspection in the list.
            RehabCostOption nActivity = (RehabCostOption)AssetService.GetInstance().AssetRegInfo.DefaultRehabCostMethod;
            foreach (Inspection pInspection in pInspections)
            {
                // Three parallel sets of accumulators follow: all scored conditions, structural
                // only, and O&M only. Each set has a count, a total and two peak tiers, each tier
                // holding a score and how many conditions reached it.
                int nCount = 0;
                double nTotalScore = 0;
                string strQuickScore = "";
                double nPeakScore = 0.0;
                int nPeakCount1 = 0;
                double nPeakScore2 = 0.0;
                int nPeakCount2 = 0;
                int nStructuralDefects = 0;
                double nStructuralTotalScore = 0;
                string strStructuralQuickScore = "";
                double nPeakStructuralScore = 0.0;
                int nPeakStructuralCount1 = 0;
                double nPeakStructuralScore2 = 0.0;
                int nPeakStructuralCount2 = 0;
                int nOMDefects = 0;
                double nOMTotalScore = 0;
                string strOMQuickScore = "";
                double nPeakOMScore = 0.0;
                int nPeakOMCount1 = 0;
                double nPeakOMScore2 = 0.0;
                int nPeakOMCount2 = 0;

                var pConditions = pInspection.Conditions;
                // An inspection with no condition list is skipped entirely, so its summary fields
                // keep whatever values they already had.
                if (pConditions == null) continue;

                var conditionList = new List<Condition>(); //컨디션 리스트
                var combinedRehabs = new List<CombinedRehab>(); //조치리스트, 스타트핀 매칭으로 획득함
                // pipeLength stays 0 when PipeID is blank, when no dictionary is given, or when
                // the dictionary has no entry for this pipe.
                var pipeLength = 0.0;
                //검사 단위로 pipelength 추가
                if (!string.IsNullOrWhiteSpace(pInspection.PipeID)) if (pPipeLengthDict != null && pPipeLengthDict.ContainsKey(pInspection.PipeID)) pipeLength = pPipeLengthDict[pInspection.PipeID];
                CalculateDraftRehabCost(true, pInspection, pDefectCodes, pRehabCosts, nActivity, conditionList, combinedRehabs, pipeLength); //컨디션리스트 업데이트
                foreach (Condition pCondition in pConditions)
                {
                    string sCode = pCondition.PACP_Code;
                    // Conditions without a code are neither counted nor scored.
                    if (string.IsNullOrEmpty(sCode)) continue;

                    // The count goes up before the code lookup, so a code missing from the table
                    // still adds to the MeanScore divisor but adds nothing to the total. For
                    // example, a known code scoring 4 plus an unknown code gives TotalScore 4 and
                    // MeanScore 2.0.
                    nCount++;

                    // find defect
                    if (!pDefectCodes.Any(x => x.Code == sCode))
                    {
                        // An unknown code raises a validation message tied to the inspection ID,
                        // and the condition is skipped without being scored.
                        MsgInfo aError = new MsgInfo();
                        aError.IsValidation = true;
                        aError.ValidationCategory = "Inspection";
                        aError.Table = "Condition";
                        aError.AssetID = pInspection.InspectionID.ToString();
                        aError.WarningLevel = "1";
                        aError.Field = "Code";
                        aError.Description = "Could not find '" + sCode + "' in Defect Code table.";
                        ServiceModule.ShowMsg(aError);
                        continue;
                    }
                    var pDefect = pDefectCodes.FirstOrDefault(x => x.Code == sCode);
                    if (pDefect == null) continue;

                    var nClockSize = pCondition.GetClockSize();
                    var nScore = 0.0;
                    // When keeping scores, only a nonzero stored score is kept; a stored score of
                    // 0 is always recomputed from the defect code.
                    if (bOverwriteScore == false && pCondition.Score != 0) nScore = pCondition.Score;
                    else
                    {
                        nScore = pDefect.GetScore(pCondition.Value_Percent, nClockSize);
                    }
                    // The score and the defect's draft rehab method are written back to the
                    // condition on every pass, including when the kept score is unchanged.
                    pCondition.Score = nScore;
                    pCondition.DraftRehabMethod = pDefect.RehabMethod;
                    nTotalScore += nScore;
                    // Find Peak score and count
                    if (nScore > nPeakScore)
                    {
                        nPeakScore2 = nPeakScore;
                        nPeakCount2 = nPeakCount1;
                        nPeakScore = nScore;
                        nPeakCount1 = 1;
                    }
                    else if (nScore == nPeakScore)
                    {
                        nPeakCount1++;
                    }
                    else if (nScore > nPeakScore2)
                    {
                        nPeakScore2 = nScore;
                        nPeakCount2 = 1;
                    }
                    else if (nScore == nPeakScore2)
                    {
                        nPeakCount2++;
                    }
                    // Structural and O&M tiers follow the same rules. A defect of any other type
                    // counts only toward the overall totals and peaks.
                    if (pDefect.DefectType == DefectCodeType.Structural)
                    {
                        nStructuralDefects++;
                        nStructuralTotalScore += nScore;
                        // Find Peak Structural score and count
                        if (nScore > nPeakStructuralScore)
                        {
                            nPeakStructuralScore2 = nPeakStructuralScore;
                            nPeakStructuralCount2 = nPeakStructuralCount1;
                            nPeakStructuralScore = nScore;
                            nPeakStructuralCount1 = 1;
                        }
                        else if (nScore == nPeakStructuralScore)
                        {
                            nPeakStructuralCount1++;
                        }
                        else if (nScore > nPeakStructuralScore2)
                        {
                            nPeakStructuralScore2 = nScore;
                            nPeakStructuralCount2 = 1;
                        }
                        else if (nScore == nPeakStructuralScore2)
                        {
                            nPeakStructuralCount2++;
                        }
                    }
                    else if (pDefect.DefectType == DefectCodeType.OM)
                    {
                        nOMDefects++;
                        nOMTotalScore += nScore;
                        // Find Peak OM score and count
                        if (nScore > nPeakOMScore)
                        {
                            nPeakOMScore2 = nPeakOMScore;
                            nPeakOMCount2 = nPeakOMCount1;
                            nPeakOMScore = nScore;
                            nPeakOMCount1 = 1;
                        }
                        else if (nScore == nPeakOMScore)
                        {
                            nPeakOMCount1++;
                        }
                        else if (nScore > nPeakOMScore2)
                        {
                            nPeakOMScore2 = nScore;
                            nPeakOMCount2 = 1;
                        }
                        else if (nScore == nPeakOMScore2)
                        {
                            nPeakOMCount2++;
                        }
                    }
                }

                // Each quick score encodes the peak score and count followed by the second score
                // and count of its group.
                strQuickScore = GetQuickScore(nPeakScore, nPeakCount1, nPeakScore2, nPeakCount2);
                strStructuralQuickScore = GetQuickScore(nPeakStructuralScore, nPeakStructuralCount1, nPeakStructuralScore2, nPeakStructuralCount2);
                strOMQuickScore = GetQuickScore(nPeakOMScore, nPeakOMCount1, nPeakOMScore2, nPeakOMCount2);

                pInspection.TotalScore = nTotalScore;
                pInspection.MeanScore = 0;
                // Means are rounded to one decimal place and stay 0 when the group has no counted
                // conditions, which avoids dividing by zero.
                if (nCount > 0) pInspection.MeanScore = Math.Round(nTotalScore / nCount, 1);
                pInspection.QuickScore = strQuickScore;
                pInspection.PeakScore = nPeakScore;
                pInspection.StructuralTotalScore = nStructuralTotalScore;
                pInspection.StructuralMeanScore = 0;
                if (nStructuralDefects > 0) pInspection.StructuralMeanScore = Math.Round(nStructuralTotalScore / nStructuralDefects, 1);
                pInspection.StructuralQuickScore = strStructuralQuickScore;
                pInspection.StructuralPeakScore = nPeakStructuralScore;
                pInspection.OMTotalScore = nOMTotalScore;
                pInspection.OMMeanScore = 0;
                if (nOMDefects > 0) pInspection.OMMeanScore = Math.Round(nOMTotalScore / nOMDefects, 1);
                pInspection.OMQuickScore = strOMQuickScore;
                pInspection.OMPeakScore = nPeakOMScore;
            }
            return true;
        }

        //스타트핀 매칭되는 콘디션 리턴해주는 기능
        Condition GetStartContinuos(Condition pFinishCondition, List<Condition> conditions)
        {
            //인자로 받은 컨디션이 없거나 연속이 안되어 있으면 null
            if (pFinishCondition == null) return null;
            // Every F in the label becomes S, and matching ignores case. For example, "f12" is
            // looked for as "S12", and the first condition in list order whose label matches is
            // returned.
            var sT = pFinishCondition.Continuous;
            if (string.IsNullOrEmpty(sT)) return null;
            //인자로 받은 컨디션의 continuous값에서 F를 S로 바꾸어서 시작핀 스트링을 만듬
            var sStartLabel = sT.ToUpper().Replace("F", "S");

            //인자로 받은 리스트에서 값이 있으면서 그 값을 대문자로 바꾸어서 시작핀과 같은 컨디션을 찾음
            var pStartCondition = conditions.FirstOrDefault(p => !string.IsNullOrEmpty(p.Continuous) && p.Continuous.ToUpper() == sStartLabel);

            // Returns null when no condition carries the matching start label.
            return pStartCondition;
        }

        /// <summary>
        /// Builds the string as peak score, peak count, second score, second count, with each score
        /// formatted by double.ToString in the current culture. Counts from 10 up are written as
        /// letters starting at 'A' (65), so 10 becomes A and 12 becomes C. For example, peak 5
        /// twice with second 4 once gives "5241", and peak 5 with count 12 and second 0 with count
        /// 0 gives "5C00".
        /// </summary>
        private string GetQuickScore(double nHighestScore, int nHighestCount, double n2ndScore, int n2ndCount)
        {
            string sQuickScore = "";
            sQuickScore = nHighestScore.ToString();
            if (nHighestCount > 9)
                sQuickScore += Convert.ToChar(65 + nHighestCount - 10).ToString();
            else
                sQuickScore += nHighestCount.ToString();
            sQuickScore += n2ndScore.ToString();
            if (n2ndCount > 9)
                sQuickScore += Convert.ToChar(65 + n2ndCount - 10).ToString();
            else
                sQuickScore += n2ndCount.ToString();
            return sQuickScore;
        }

        /// <summary>
        /// Selects the focused inspection's pipe on the map by PipeID and loads that feature's
        /// data, together with the inspection, into the property window. Nothing further happens
        /// when no feature is found.
        /// </summary>
        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            if (gridMaster.GetFocusedRow() == null) return;
            var insp = gridMaster.GetFocusedRow() as Inspection;
            if (insp == null) return;
            if (string.IsNullOrEmpty(insp.PipeID))
            {
                ServiceModule.ShowMsg("Pipe ID is empty.", MessageCategory.Error);
                return;
            }

            Feature pFeature = await AssetModule.SelectPipeByID(insp.PipeID);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(pFeature, insp);
            }

        }
        /// <summary>
        /// Writes out the items queued on m_pLogger, such as delete and options entries, and adds a
        /// save entry only when m_bEdit is set.
        /// </summary>
        private void UpdateLogs()
        {
            Logger.FlushLogs(m_pLogger);
            if (m_bEdit) Logger.AddLog(LogArea.UI, LogAction.Save, "Pipe Inspection", m_pInspectionInfo.Name, "Edit inspection data");

        }
        private void frmInspection_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Validate commits any value still held in an editor, so m_bDirty reflects it before
            // the form decides whether to prompt.
            this.Validate();
            // A clean form closes without asking and sets m_bOK.
            if (m_bDirty == false)
            {
                m_bOK = true;
                return;
            }

            DialogResult dr = MessageBox.Show("Do you want to save inspection data to DB?", "Inspection", MessageBoxButtons.YesNoCancel);
            // After Yes the logs are written; a failed DB save keeps the form open. The layout is
            // saved only on success.
            if (dr == DialogResult.Yes)
            {
                if (AssetService.GetInstance().SavePipeInspectionInfoToDB(m_pInspectionInfo))
                {
                    SaveLayout();
                    m_bOK = true;
                }
                else
                {
                    e.Cancel = true;
                }
                UpdateLogs();
            }
            else if (dr == DialogResult.Cancel)
            {
                // Cancel keeps the form open; answering No closes it without saving and leaves
                // m_bOK unchanged.
                e.Cancel = true;
            }
        }
        private void SaveLayout()
        {
            // The layout file is named after the inspection info's Name. Without a name, or
            // without a data path, nothing is written.
            if (m_pInspectionInfo == null || string.IsNullOrEmpty(m_pInspectionInfo.Name)) return;
            string sSurveyPath = AssetService.GetInstance().GetAssetDataPath(8, AssetNameType.Worktank);
            if (string.IsNullOrEmpty(sSurveyPath)) return;
            string sTagetPath = Path.Combine(sSurveyPath, m_pInspectionInfo.Name + ".xml");
            try
            {
                // Any exception is swallowed, so a failure to write the layout never blocks saving
                // or closing.
                gridMaster.SaveLayoutToXml(sTagetPath);
            }
            catch { }
        }
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Validate commits pending editor values first; if nothing has changed, no save is
            // attempted and no logs are written.
            this.Validate();
            if (!m_bDirty) return;
            bool bSaved = AssetService.GetInstance().SavePipeInspectionInfoToDB(m_pInspectionInfo);
            if (bSaved)
            {
                SaveLayout();
            }

            // Logs are flushed whether or not the save succeeded.
            UpdateLogs();
            // A failed save keeps the edits dirty, so closing still asks to save them.
            if (!bSaved) return;
            m_bDirty = false;
            btnSave.Enabled = false;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            string sMsg = "";
            // With several rows selected, the grid deletes them itself; with one, the focused
            // inspection is removed from the Inspections list and the grid is refreshed. Any
            // answer other than Yes aborts.
            if (gridMaster.SelectedRowsCount > 1)
            {    // 다중 선택 레코드 삭제
                DialogResult dr1 = MessageBox.Show("Do you want to delete selected inspections and their defect records?", "Inspection", MessageBoxButtons.YesNoCancel);
                if (dr1 != DialogResult.Yes) return;
                gridMaster.DeleteSelectedRows();
                sMsg = "Delete selected inspections.";
            }
            else
            { // 현재행 삭제
                if (gridMaster.GetFocusedRow() == null) return;
                var insp = gridMaster.GetFocusedRow() as Inspection;
                if (insp == null) return;
                DialogResult dr1 = MessageBox.Show("Do you want to delete Inspection " + insp.InspectionID.ToString() + " and its defect records?", "Inspection", MessageBoxButtons.YesNoCancel);
                if (dr1 != DialogResult.Yes) return;
                m_pInspectionInfo.Inspections.Remove(insp);
                gridMaster.RefreshData();
                sMsg = "Delete inspection " + insp.InspectionID.ToString() + ".";
            }
            // Deletion only changes the in-memory data and marks it dirty, so the database changes
            // only on a later save. The log item is queued until UpdateLogs flushes it.
            m_bDirty = true;
            btnSave.Enabled = true;
            m_pLogger.AddLogItem(LogArea.UI, LogAction.Edit, "Pipe Inspection", m_pInspectionInfo.Name, sMsg);
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            frmInspectionOptions F = new frmInspectionOptions();
            // The dialog appears only if Init succeeds, and the options log item is queued
            // whatever the dialog returns.
            if (F.Init(AssetService.GetInstance().AssetRegInfo))
            {
                F.ShowDialog(this);
                m_pLogger.AddLogItem(LogArea.UI, LogAction.Save, "Pipe Inspection", m_pInspectionInfo.Name, "Change options.");
            }
        }


        /// <summary>
        /// Runs on the worker thread and blocks on the asynchronous map call. Unless the work is
        /// cancelled, it always leaves a ProgressOperationCompletion in e.Result, and a blank
        /// message from the draw result is replaced by a default text.
        /// </summary>
        private void DoWorkDrawDefect(object sender, DoWorkEventArgs e)
        {
            ProgressStatusInfo? pStatusInfo = e.Argument as ProgressStatusInfo;
            if (pStatusInfo == null)
            {
                e.Result = ProgressOperationCompletion.Failed("Drawing pipe defects did not receive its progress context.");
                return;
            }

            if (!(sender is BackgroundWorker worker))
            {
                e.Result = ProgressOperationCompletion.Failed("Drawing pipe defects did not receive its background worker.");
                return;
            }

            // The worker and event args are stored on the status info, so code receiving
            // pStatusInfo can reach the worker and event args.
            pStatusInfo.Worker = worker;
            pStatusInfo.WorkEventArgs = e;
            if (CancelProgressIfRequested(worker, pStatusInfo, e)) return;

            var drawResult = InspectionUtl.CreatePipeDefectsAsync(
                m_pInspectionInfo.Name,
                m_pInspectionInfo.Inspections,
                pStatusInfo,
                selectNewFeatures: true).GetAwaiter().GetResult();
            // Cancellation is checked again after the long map operation; a cancelled run returns
            // without setting e.Result.
            if (CancelProgressIfRequested(worker, pStatusInfo, e)) return;
            e.Result = drawResult.Success
                ? ProgressOperationCompletion.Completed(string.IsNullOrWhiteSpace(drawResult.Message) ? "Drawing pipe defects completed." : drawResult.Message)
                : ProgressOperationCompletion.Failed(string.IsNullOrWhiteSpace(drawResult.Message) ? "Drawing pipe defects failed." : drawResult.Message);
        }
        private async void btnDrawDefects_Click(object sender, EventArgs e)
        {
            // Exceptions are caught here because one escaping an async void handler would be
            // rethrown on the UI context. A failed or cancelled outcome is shown as an error.
            try
            {
                var completion = await DrawDefectsSemanticAsync();
                if (completion.Outcome != ProgressOperationOutcome.Completed)
                    ServiceModule.ShowMsg(completion.Message, MessageCategory.Error);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg($"Drawing pipe defects failed. {ex.Message}", MessageCategory.Error);
            }
        }

        public async Task<ProgressOperationCompletion> DrawDefectsSemanticAsync()
        {
            // Returns a failure without opening any window when there are no inspections to draw.
            if (m_pInspectionInfo?.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
            {
                return ProgressOperationCompletion.Failed("Draw Defects requires at least one inspection record.");
            }

            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Draw Defect Status");
            pProgressInfo.Message = $"Populating defects on the map ...";
            frmCreateProgressStatus frm = new frmCreateProgressStatus
            {
                CloseOnNonSuccess = true
            };
            frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkDrawDefect);
            // If Init fails, the progress form is disposed and never shown.
            if (!frm.Init(pProgressInfo))
            {
                frm.Dispose();
                return ProgressOperationCompletion.Failed("Drawing pipe defects progress could not be initialized.");
            }
            frm.Show();
            frm.StartWork(pProgressInfo);
            // The form is shown modeless and its work started, and the caller resumes when the
            // form's Completion task finishes.
            return await frm.Completion;
        }

        private static bool CancelProgressIfRequested(BackgroundWorker worker, ProgressStatusInfo progressInfo, DoWorkEventArgs workEventArgs)
        {
            // Any one of the worker's pending flag, the status info's Canceled flag or the event
            // args' Cancel flag counts as a cancel request. All three places are then set to
            // cancelled so they agree, and true tells the caller to return at once.
            if (!worker.CancellationPending && !progressInfo.Canceled && !workEventArgs.Cancel)
                return false;

            progressInfo.Canceled = true;
            workEventArgs.Cancel = true;
            return true;
        }

        private void DoWorkDrawRehab(object sender, DoWorkEventArgs e)
        {
            ProgressStatusInfo? pStatusInfo = e.Argument as ProgressStatusInfo;
            if (pStatusInfo == null)
            {
                e.Result = ProgressOperationCompletion.Failed("Drawing draft rehabilitation did not receive its progress context.");
                return;
            }

            if (!(sender is BackgroundWorker worker))
            {
                e.Result = ProgressOperationCompletion.Failed("Drawing draft rehabilitation did not receive its background worker.");
                return;
            }

            pStatusInfo.Worker = worker;
            pStatusInfo.WorkEventArgs = e;
            if (CancelProgressIfRequested(worker, pStatusInfo, e)) return;
            // Unlike the defect drawing, no result is read back from this call, so a run that is
            // not cancelled always reports Completed.
            CreateDraftRehabsAsync(m_pInspectionInfo.Name, m_pInspectionInfo.Inspections, pStatusInfo).GetAwaiter().GetResult();
            if (CancelProgressIfRequested(worker, pStatusInfo, e)) return;
            e.Result = ProgressOperationCompletion.Completed("Drawing draft rehabilitation completed.");
        }
    }
}
