/*
 * Ties the inspection grid to map selection, editing dialogs, ITPipes import and an async
 * active-status refresh. The select button switches ArcGIS Pro to a map tool and subscribes to map
 * selection changes, and each change reloads the grid through ReadData(-1). The dialog and import
 * handlers set m_bDirty and enable btnSave once they finish. m_bFormShown keeps column moves from
 * dirtying the form until the Shown event fires, and m_bValidationInProgress blocks a second
 * refresh while one is awaiting. Dispose removes the map subscription.
 */
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Interop;
using DevExpress.XtraGrid.Views.Base;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Core.Survey;
using CyneTra.Core.Info;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : Form
    {
        private void btnSelect_Click(object sender, EventArgs e)
        {

            // The returned task is not awaited, so the lines below run without waiting for the
            // tool to become active.
            ArcGIS.Desktop.Framework.FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");

            // Enables input on the ArcGIS Pro main window through its Win32 handle, so the user
            // can click on the map while this form is open.
            IntPtr mainWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WinAPI.EnableWindow(mainWindowHandle, true);

            // 延迟到MapTool激活后执行
            ArcGIS.Desktop.Mapping.Events.MapSelectionChangedEvent.Unsubscribe(OnMapSelectionChanged);
            // Unsubscribing first means repeated clicks never register the handler twice, which
            // would reload the grid twice per selection change. Passing false means the
            // subscription does not keep this subscriber alive.
            ArcGIS.Desktop.Mapping.Events.MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);
        }

        private void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            // Exceptions from the reload are swallowed so none escape the map event callback.
            try
            {
                ReadData(-1);
            }
            catch { }
        }

        #region Validation

        private void mnuConditionTable_Click(object sender, EventArgs e)
        {
            // Runs only when the grid is bound to a List<Inspection>.
            if (grid.DataSource == null) return;
            if (!(grid.DataSource is List<Inspection>)) return;

            List<Inspection> pInspections = grid.DataSource as List<Inspection>;
            if (pInspections.Count < 1) return;

            // Flattens every inspection's conditions into one list. For example, inspections with
            // 2, 0 and 1 conditions give a list of 3, and the empty one is skipped.
            List<Condition> pConditions = new List<Condition>();
            foreach(Inspection pInspection in pInspections )
            {
                if (pInspection.Conditions == null || pInspection.Conditions.Count < 1) continue;

                foreach(Condition pCond in pInspection.Conditions)
                {
                    pConditions.Add(pCond);
                }
            }

            if (pConditions.Count < 1) return;

            CyneTra.AssetModule.Survey.frmConditionTable frm = new CyneTra.AssetModule.Survey.frmConditionTable();
            // If Init rejects the list, the form is left unchanged.
            if (!frm.Init(pConditions)) return;

            frm.ShowDialog(this);

            // The form is marked dirty and edited once the dialog closes, however it was closed.
            m_bDirty = true;
            m_bEdit = true;
            btnSave.Enabled = true;
        }

        private void btnBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            // Exit if no inspection loaded
            if(m_pInspectionInfo == null ||  m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1) return;

            // Show bulk editing form
            CyneTra.AssetModule.Utl.frmBulkEditing frm = new CyneTra.AssetModule.Utl.frmBulkEditing();
            // The dialog works directly on gridMaster. If Init fails, nothing is logged.
            if (!frm.Init(gridMaster)) return;

            frm.ShowDialog(this);

            // Add log item;
            m_pLogger.AddLogItem(CyneTra.Core.Info.LogArea.AMPipeInspection, CyneTra.Core.Info.LogAction.EditOperation, "Pipe Inspection", m_pInspectionInfo.Name, "Bulk editing.");
        }

        private void mnuFieldCalculator_Click(object sender, EventArgs e)
        {
            // Exit if no inspection loaded
            if (m_pInspectionInfo == null || m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1) return;

            // Show field calculator form
            CyneTra.AssetModule.Utl.frmFieldCalculator frm = new CyneTra.AssetModule.Utl.frmFieldCalculator();
            if (!frm.Init(gridMaster)) return;

            frm.ShowDialog(this);

            // Add log item;
            m_pLogger.AddLogItem(CyneTra.Core.Info.LogArea.AMPipeInspection, CyneTra.Core.Info.LogAction.EditOperation, "Pipe Inspection", m_pInspectionInfo.Name, "Calculate field.");
        }



        #endregion

  

        private void gridMaster_ColumnPositionChanged(object sender, EventArgs e)
        {
            // Column moves raised before the Shown event sets m_bFormShown are ignored, so they do
            // not mark the form dirty.
            if (!m_bFormShown) return;

            m_bDirty = true;
            btnSave.Enabled = true;
        }

        private void frmPipeInspection_Shown(object sender, EventArgs e)
        {
            m_bFormShown = true;
        }

        /// <summary>
        /// 获取当前 grid 中选中的 Asset ID 集合（去重）
        /// </summary>
        /// <param name="bWholeRow">true:仅包含整行选中的记录;false:包含单元格选中的记录</param>
        /// <returns>选中的 Asset ID 集合</returns>
        public HashSet<string> GetSelectedAssetIds(bool bWholeRow = false)
        {
            // Returns an empty set when the main view is not a GridView or has no selected rows.
            HashSet<string> assetIds = new HashSet<string>();

            GridView gridView = grid.MainView as GridView;
            if (gridView != null && gridView.SelectedRowsCount > 0)
            {
                // 获取选中的行句柄
                int[] selectedRowHandles = gridView.GetSelectedRows();

                // 可见列
                List<GridColumn> visibleCols = gridView.VisibleColumns.Cast<GridColumn>().ToList();

                // 选中的单元格（整单元格时才使用）
                GridCell[] selectedCells = gridView.GetSelectedCells();

                // 遍历每个选中的行
                foreach (int rowHandle in selectedRowHandles)
                {
                    // In whole-row mode a row counts only if every visible column has a selected
                    // cell in that row. For example, with 4 visible columns and cells selected in
                    // only 3 of them, the row is skipped.
                    if (bWholeRow)
                    {
                        // Breaking here ends the outer loop, so the method returns the set as it
                        // stands.
                        if (visibleCols == null || selectedCells == null)
                            break; // ✅ 直接跳出外层 foreach

                        bool allSelected = true;
                        foreach (GridColumn col in visibleCols)
                        {
                            // This scans all selected cells for each column of each row.
                            if (!selectedCells.Any(c => c.RowHandle == rowHandle && c.Column == col))
                            {
                                allSelected = false;
                                break;
                            }
                        }
                        if (!allSelected)
                            continue; // 跳过未整行选中的行
                    }


                    // 普通模式：逐行添加 PipeID
                    object rowObj = gridView.GetRow(rowHandle);

                    // 强制类型安全检查，确保只处理 Inspection 类型的行
                    if (rowObj is Inspection inspection)
                    {
                        // Rows that are not Inspection objects, or that have a null or empty
                        // PipeID, add nothing.
                        if (string.IsNullOrEmpty(inspection.PipeID))
                        {
                            continue; // 跳过没有 PipeID 的行
                        }

                        // 不允许重复
                        if (!assetIds.Contains(inspection.PipeID))
                            assetIds.Add(inspection.PipeID);
                    }
                }
            }
            return assetIds;
        }

        private void gridMaster_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            // Any selection change clears the copy flag.
            if (m_bCopy)
                m_bCopy = false;
        }

        private void mnuImportITPipes_Click(object sender, EventArgs e)
        {
            frmInspectionImportITPipes frm = new frmInspectionImportITPipes();
            if (!frm.Init(false)) return;

            frm.ShowDialog(this);
            // When m_bOK is false nothing is imported, logged or marked dirty.
            if (!frm.m_bOK) return;

            ImportData(frm.m_pInspections);
            // The log entry uses m_pInspectionInfo.Name.
            m_pLogger.AddLogItem(CyneTra.Core.Info.LogArea.AMPipeInspection, CyneTra.Core.Info.LogAction.Import, "Pipe Inspection", m_pInspectionInfo.Name, "Import ITPipes.");

            m_bDirty = true;
            btnSave.Enabled = true;
        }

        private async void mnuRefreshActiveStatus_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo == null || m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1) return;

            AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            // The async void handler can be clicked again while it is awaiting. This flag,
            // together with disabling the menu item, stops a second run from overlapping.
            if (m_bValidationInProgress) return;

            m_bValidationInProgress = true;
            mnuRefreshActiveStatus.Enabled = false;
            UseWaitCursor = true;

            try
            {
                PipeInspectionValidationService pValidationService = new PipeInspectionValidationService();
                // If no asset index is available, the method returns before any status is changed,
                // and the finally block still restores the UI.
                PipeInspectionValidationSummary pSummary = await pValidationService.ValidateAsync(m_pInspectionInfo.Inspections, true);
                if (!pSummary.AssetIndexAvailable) return;

                // Active status is refreshed against the asset register using the pipe IDs that
                // validation resolved.
                PipeInspectionActiveStatusService.Refresh(
                    m_pInspectionInfo.Inspections,
                    pRegInfo,
                    pSummary.ResolvedPipeIds);

                // Redraws the grid so the updated statuses appear.
                gridMaster.RefreshData();
                m_bDirty = true;
                btnSave.Enabled = true;
            }
            catch (Exception ex)
            {
                // Any failure is reported as an error message instead of escaping the async void
                // handler.
                Application.ServiceModule.ShowMsg("Inspection active-status refresh failed. " + ex.Message, Core.Common.MessageCategory.Error);
            }
            finally
            {
                // Runs on every exit path, including the early return, so the cursor, the menu
                // item and the flag are always reset.
                UseWaitCursor = false;
                mnuRefreshActiveStatus.Enabled = true;
                m_bValidationInProgress = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Removes the map selection subscription so a disposed form no longer receives
            // selection callbacks.
            if (disposing)
                ArcGIS.Desktop.Mapping.Events.MapSelectionChangedEvent.Unsubscribe(OnMapSelectionChanged);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
