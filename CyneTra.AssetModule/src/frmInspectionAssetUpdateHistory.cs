/*
 * Shows recorded asset update batches in an upper grid and the field changes of the focused batch
 * in a lower grid, with client-side paging of the changes. Paging works through a hidden grid:
 * FilterDetails copies the visible grid's filter, find text and sort onto filterView, reads back
 * the matching rows in display order into filteredRows, and ShowPage puts one page of them into
 * pageRows. The visible grid's CustomRowFilter then hides every row outside pageRows. Flags keep
 * the event handlers from re-entering each other while grids are rebuilt. Revert is offered only
 * for the first batch that ReadAll returns.
 */
namespace CyneTra.AssetModule
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using DevExpress.Data.Filtering; using DevExpress.XtraGrid; using DevExpress.XtraGrid.Columns; using DevExpress.XtraGrid.Views.Base; using DevExpress.XtraGrid.Views.Grid;
    using CyneTra.AssetModule.ServiceInspection;
    using Direction = System.Windows.Forms.FlowDirection;

    sealed partial class frmInspectionAssetUpdateHistory : Form
    {
        private readonly InspectionAssetUpdateHistory store;
        /// <summary>
        /// Optional callback that reverts a batch by its Id; when it is null the revert button
        /// stays disabled.
        /// </summary>
        private readonly Func<Guid, Task> revertUpdate;
        private readonly Button revert = new() { Text = "Revert Selected Update…", AutoSize = true };
        private List<InspectionAssetHistoryBatch> history = new();
        private readonly GridControl batches = new() { Dock = DockStyle.Fill };
        private readonly GridView batchView = new();
        private readonly GridControl changes = new() { Dock = DockStyle.Fill };
        private readonly GridView changeView = new();
        private readonly GridControl filterGrid = new();
        private readonly GridView filterView = new();
        /// <summary>
        /// Rows of the focused batch; it is replaced, not cleared, each time ShowChanges runs.
        /// </summary>
        private DataTable detailTable = DetailTable();
        /// <summary>
        /// Rows passing the current filter, find text and sort, in display order; pages are cut
        /// from this list.
        /// </summary>
        private List<DataRow> filteredRows = new();
        /// <summary>
        /// Rows of the current page; CustomRowFilter hides every detail row not in this set.
        /// </summary>
        private HashSet<DataRow> pageRows = new();
        private readonly ComboBox pageSize = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 70 };
        private readonly Button firstPage = new() { Text = "First", AutoSize = true };
        private readonly Button previousPage = new() { Text = "Previous", AutoSize = true };
        private readonly Button nextPage = new() { Text = "Next", AutoSize = true };
        private readonly Button lastPage = new() { Text = "Last", AutoSize = true };
        private readonly Label pageNumber = new() { AutoSize = true, Padding = new Padding(12, 6, 12, 0) };
        private readonly Label pageRange = new() { AutoSize = true, Padding = new Padding(12, 6, 0, 0) };
        private int currentPage;
        /// <summary>
        /// loadingBatches silences focus changes during Reload, rebuilding silences filter and sort
        /// events during programmatic updates, refreshPending merges queued refreshes into one, and
        /// reverting blocks closing and the revert button.
        /// </summary>
        private bool loadingBatches, rebuilding, refreshPending, reverting;
        public frmInspectionAssetUpdateHistory(InspectionAssetUpdateHistory store) : this(store, null) { }
        public frmInspectionAssetUpdateHistory(InspectionAssetUpdateHistory store, Func<Guid, Task>? revertUpdate)
        {
            // The window icon is taken from the resources of frmPipeInspection.
            this.store = store; this.revertUpdate = revertUpdate; Text = "Asset Update History"; Size = new(1250, 760); MinimumSize = new(900, 550); StartPosition = FormStartPosition.CenterParent; Icon = new System.ComponentModel.ComponentResourceManager(typeof(frmPipeInspection)).GetObject("$this.Icon") as Icon;
            ConfigureGrid(batches, batchView, new[] { "Date", "User", "Inspection Dataset", "Asset Layer", "Outcome", "Assets", "Field Values" });
            // The batch grid has no find panel, sorting, filtering, grouping or column menu, so
            // its rows stay in the order ReadAll returned them.
            batchView.OptionsFind.AllowFindPanel = false; batchView.OptionsFind.AlwaysVisible = false; batchView.OptionsCustomization.AllowSort = false; batchView.OptionsCustomization.AllowFilter = false;
            batchView.OptionsCustomization.AllowGroup = false; batchView.OptionsMenu.EnableColumnMenu = false;
            foreach (GridColumn column in batchView.Columns) { column.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False; column.OptionsFilter.AllowFilter = false; }
            // The "g" format shows the local date and time in the short general form.
            batchView.Columns["Date"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime; batchView.Columns["Date"].DisplayFormat.FormatString = "g";
            var columns = detailTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            ConfigureGrid(changes, changeView, columns);
            ConfigureGrid(filterGrid, filterView, columns);
            filterGrid.BindingContext = new();
            // filterGrid is never added to the form, so it gets its own BindingContext and a
            // forced handle and initialization to make it process data; FindDelay 0 applies the
            // copied find text at once.
            _ = filterGrid.Handle; filterGrid.ForceInitialize(); filterView.OptionsFind.FindDelay = 0;
            // Focus changes made by Reload are ignored here, because Reload calls ShowChanges
            // itself once it has finished.
            batchView.FocusedRowChanged += (_, _) => { if (!loadingBatches) ShowChanges(); };
            changeView.ColumnFilterChanged += (_, _) => NativeDetailsChanged(); changeView.EndSorting += (_, _) => NativeDetailsChanged();
            // ListSourceRow indexes detailTable.DefaultView; the bounds check skips indexes
            // outside it, and any other row not in pageRows is hidden.
            changeView.CustomRowFilter += (_, e) => { if (e.ListSourceRow >= 0 && e.ListSourceRow < detailTable.DefaultView.Count && !pageRows.Contains(detailTable.DefaultView[e.ListSourceRow].Row)) { e.Visible = false; e.Handled = true; } };
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, Padding = new Padding(12) };
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 35f)); layout.RowStyles.Add(new RowStyle(SizeType.Percent, 65f)); layout.RowStyles.Add(new RowStyle()); layout.RowStyles.Add(new RowStyle());
            layout.Controls.Add(batches, 0, 0); layout.Controls.Add(changes, 0, 1);
            var footer = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, Padding = new Padding(0, 6, 0, 6) };
            footer.Controls.Add(new Label { Text = "Rows per page:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            // A new page size returns to the first page, since the old page index may no longer
            // exist.
            pageSize.Items.AddRange(new object[] { 100, 250, 500 }); pageSize.SelectedIndex = 0; pageSize.AccessibleName = "History detail rows per page"; pageSize.SelectedIndexChanged += (_, _) => { currentPage = 0; ShowPage(); };
            // Targets outside the valid range are clamped by ShowPage, so Previous on page 0 stays
            // on page 0.
            firstPage.Click += (_, _) => GoToPage(0); previousPage.Click += (_, _) => GoToPage(currentPage - 1); nextPage.Click += (_, _) => GoToPage(currentPage + 1); lastPage.Click += (_, _) => GoToPage(PageCount - 1);
            footer.Controls.AddRange(new Control[] { pageSize, firstPage, previousPage, pageNumber, nextPage, lastPage, pageRange });
            layout.Controls.Add(footer, 0, 2);
            var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = Direction.RightToLeft };
            var close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, AutoSize = true };
            revert.Click += async (_, _) =>
            {
                await RevertSelectedAsync();
            };
            buttons.Controls.Add(close); buttons.Controls.Add(revert);
            // Reload runs last, when the grids and buttons it fills already exist.
            layout.Controls.Add(buttons, 0, 3); Controls.Add(layout); CancelButton = close; Reload();
        }
        /// <summary>
        /// Null when no row is focused, for example when the history is empty.
        /// </summary>
        private Guid? SelectedBatch => batchView.GetFocusedRow() is DataRowView view ? (Guid)view["Batch"] : null;
        private void Reload()
        {
            try
            {
                var selected = SelectedBatch;
                // Files that could not be read are returned as warnings and reported after the
                // grids are filled.
                history = store.ReadAll(out var warnings);
                var summary = new DataTable();
                summary.Columns.Add("Batch", typeof(Guid)); summary.Columns.Add("Date", typeof(DateTime)); summary.Columns.Add("User"); summary.Columns.Add("Inspection Dataset"); summary.Columns.Add("Asset Layer"); summary.Columns.Add("Outcome"); summary.Columns.Add("Assets", typeof(int)); summary.Columns.Add("Field Values", typeof(int));
                // Assets counts distinct object ids and Field Values counts changes; three changes
                // on objects 5, 5 and 7 give 2 assets and 3 field values.
                foreach (var batch in history) summary.Rows.Add(batch.Id, batch.StartedUtc.LocalDateTime, batch.User, batch.InspectionDataset, batch.AssetLayer, batch.Outcome, batch.Changes.Select(c => c.ObjectId).Distinct().Count(), batch.Changes.Count);
                // The previously selected batch is found again by its Guid; with no earlier
                // selection int.MinValue is used, and any negative result focuses the first
                // visible row.
                loadingBatches = true; try { batches.DataSource = summary; batches.ForceInitialize(); int row = selected is { } id ? batchView.LocateByValue("Batch", id) : int.MinValue; batchView.FocusedRowHandle = row >= 0 ? row : batchView.GetVisibleRowHandle(0); } finally { loadingBatches = false; }
                ShowChanges();
                if (warnings.Count > 0) MessageBox.Show(this, $"{warnings.Count} history files could not be read:\n{string.Join("\n", warnings)}", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception exception) { MessageBox.Show(this, exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }
        private static DataTable DetailTable()
        {
            var table = new DataTable();
            table.Columns.Add("Asset"); table.Columns.Add("Inspection", typeof(long)); table.Columns.Add("Inspection Field"); table.Columns.Add("Asset Field"); table.Columns.Add("Previous Value"); table.Columns.Add("Update Value"); table.Columns.Add("Original Inspection Value"); table.Columns.Add("Conversion Factor", typeof(double)); table.Columns.Add("Converted Inspection Value"); table.Columns.Add("Resolved Value");
            return table;
        }
        private void ShowChanges()
        {
            var detail = DetailTable();
            var selected = history.FirstOrDefault(b => b.Id == SelectedBatch);
            // Revert needs a callback, no revert in progress, and a selected batch that is the
            // first entry of history, has the outcome "Succeeded" and has at least one change.
            revert.Enabled = !reverting && revertUpdate != null && selected != null && ReferenceEquals(selected, history.FirstOrDefault()) && selected.Outcome == "Succeeded" && selected.Changes.Count > 0;

            if (selected != null)
                foreach (var change in selected.Changes)
                {
                    // Without conversion details, the factor cell is DBNull and the converted
                    // value is empty.
                    var hasConversion = InspectionAssetUpdateHistory.HasConversionDetails(change, selected.InspectionKind);
                    detail.Rows.Add(change.Asset, change.Inspection, change.InspectionField, change.AssetField,
                        InspectionAssetUpdateHistory.Display(change.PreviousValue), InspectionAssetUpdateHistory.Display(change.WrittenValue),
                        InspectionAssetUpdateHistory.Display(change.SourceValue), hasConversion ? change.ConversionFactor : DBNull.Value,
                        hasConversion ? InspectionAssetUpdateHistory.Display(change.InspectionValue) : "",
                        change.HasResolution ? InspectionAssetUpdateHistory.Display(change.ResolvedValue) : "");
                }

            rebuilding = true;
            try
            {
                // Filter, find text, sort and page are reset for the new batch while rebuilding is
                // set, so the resulting events do not call NativeDetailsChanged; pageRows briefly
                // holds every row until FilterDetails replaces it.
                detailTable = detail; currentPage = 0; changeView.ActiveFilterCriteria = null; changeView.ApplyFindFilter(""); changeView.SortInfo.Clear(); changes.DataSource = detailTable; changes.ForceInitialize(); pageRows = detailTable.Rows.Cast<DataRow>().ToHashSet(); changeView.RefreshData();
                changeView.OptionsView.BestFitMaxRowCount = -1; changeView.BestFitColumns();
            }
            finally { rebuilding = false; }
            // This runs after rebuilding is cleared, because FilterDetails returns at once while
            // the flag is set.
            FilterDetails();
        }
        private async Task RevertSelectedAsync()
        {
            // Both the button state and the focused batch are checked again, since either may have
            // changed since the click.
            if (!revert.Enabled || revertUpdate is null || SelectedBatch is not { } batch) return;
            // The second button, No, is the default choice.
            if (MessageBox.Show(this, "This will restore asset values recorded before this update, overwrite any later changes to those fields, and permanently delete this update history record. All pending ArcGIS edits will also be saved. Continue?", "Revert Asset Update", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            reverting = true; UseWaitCursor = true;
            // Every top-level control is disabled while the callback is awaited, so no other
            // action can start during the revert.
            foreach (Control control in Controls) control.Enabled = false;
            // Reload runs after success and after failure, so the grids show the store's state
            // either way; the wait cursor is cleared before the message box opens.
            try { await revertUpdate(batch); Reload(); UseWaitCursor = false; MessageBox.Show(this, "Asset values were restored and saved automatically. The update history record was deleted.", "Revert Asset Update", MessageBoxButtons.OK, MessageBoxIcon.Information); }
            catch (Exception exception) { Reload(); UseWaitCursor = false; MessageBox.Show(this, exception.Message, "Revert Asset Update", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            finally { reverting = false; UseWaitCursor = false; foreach (Control control in Controls) control.Enabled = true; ShowChanges(); }
        }
        /// <summary>
        /// Closing is refused while a revert is being awaited.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) { if (reverting) e.Cancel = true; base.OnFormClosing(e); }
        private void FilterDetails()
        {
            // The rebuilding check stops a filter pass from starting while the grids are being
            // changed, including from inside another pass.
            if (rebuilding || IsDisposed || Disposing) return;
            rebuilding = true;
            try
            {
                filterView.BeginDataUpdate();
                try
                {
                    filterGrid.DataSource = detailTable;
                    filterView.ActiveFilterCriteria = changeView.ActiveFilterCriteria;
                    filterView.ActiveFilterEnabled = changeView.ActiveFilterEnabled;
                    filterView.ApplyFindFilter(changeView.FindFilterText);
                    filterView.SortInfo.Clear();
                    // Sorted columns are matched by FieldName, which works because both views were
                    // built from the same column names.
                    foreach (GridColumnSortInfo sortedColumn in changeView.SortInfo)
                        filterView.SortInfo.Add(filterView.Columns[sortedColumn.Column.FieldName], sortedColumn.SortOrder);
                }
                finally { filterView.EndDataUpdate(); }
                // DataRowCount and GetVisibleRowHandle give the rows that pass the filter in
                // sorted order; each one is turned back into its DataRow.
                filteredRows = Enumerable.Range(0, filterView.DataRowCount)
                    .Select(i => filterView.GetRow(filterView.GetVisibleRowHandle(i))).OfType<DataRowView>().Select(r => r.Row).ToList();
                ShowPage();
            }
            finally { rebuilding = false; }
        }
        private void NativeDetailsChanged()
        {
            // If a refresh is already queued, later events are dropped, so one pass covers them
            // all.
            if (rebuilding || refreshPending || IsDisposed || Disposing) return;
            currentPage = 0;
            // BeginInvoke needs a window handle, so before the form has one the pass runs
            // synchronously.
            if (!IsHandleCreated) { FilterDetails(); return; }
            refreshPending = true;
            BeginInvoke(() => { refreshPending = false; if (!IsDisposed && !Disposing) FilterDetails(); });
        }
        /// <summary>
        /// Uses 100 when no page size is selected.
        /// </summary>
        private int RowsPerPage => pageSize.SelectedItem is int rows ? rows : 100;
        /// <summary>
        /// Rounds up: 250 rows at 100 per page give (250 + 99) / 100 = 3 pages, and 0 rows give 0
        /// pages.
        /// </summary>
        private int PageCount => (filteredRows.Count + RowsPerPage - 1) / RowsPerPage;
        private void GoToPage(int page) { currentPage = page; ShowPage(); }
        private void ShowPage()
        {
            // With no pages, Math.Max keeps the upper bound at 0 so the page stays 0 and is not
            // clamped to -1.
            currentPage = Math.Clamp(currentPage, 0, Math.Max(0, PageCount - 1));
            int start = currentPage * RowsPerPage;
            pageRows = filteredRows.Skip(start).Take(RowsPerPage).ToHashSet();
            // The caller's rebuilding value is restored because ShowPage runs both inside
            // FilterDetails, where the flag is already set, and straight from the paging controls.
            bool wasRebuilding = rebuilding; rebuilding = true;
            try { changeView.RefreshData(); } finally { rebuilding = wasRebuilding; }
            pageNumber.Text = $"Page {(PageCount == 0 ? 0 : currentPage + 1)} of {PageCount}";
            // Page index 2 at 100 per page with 250 rows gives start 200 and "Showing 201–250 of
            // 250".
            pageRange.Text = $"Showing {(filteredRows.Count == 0 ? 0 : start + 1):N0}–{Math.Min(start + RowsPerPage, filteredRows.Count):N0} of {filteredRows.Count:N0}";
            firstPage.Enabled = previousPage.Enabled = currentPage > 0; nextPage.Enabled = lastPage.Enabled = currentPage + 1 < PageCount;
        }
        /// <summary>
        /// filterGrid is not in Controls, so the base Dispose does not reach it and it is disposed
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) filterGrid.Dispose(); base.Dispose(disposing); }
    }
}
