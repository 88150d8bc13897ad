/*
 * Runs a two-step dialog that copies inspection values onto asset fields. On the setup page the
 * user picks the inspection scope, maps inspection fields to asset fields with optional conversion
 * factors, and chooses overwrite rules. The review page then lists the changes proposed by the
 * workflow's preview. Inspections of either supported kind are adapted into InspectionAssetRecord
 * values, so the rest of the form works on one type. Any change to scope, options or mappings
 * discards the current plan and returns to setup, which keeps Update Assets disabled until a new
 * preview is built. The review grid shows one page at a time: a hidden grid replays the visible
 * grid's filters, find text and sort to get the ordered row list, and the visible grid hides every
 * row that is not on the current page.
 */
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Desktop.Core;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace CyneTra.AssetModule
{
    internal sealed class frmInspectionAssetUpdate : Form
    {
        private readonly InspectionAssetUpdateWorkflow workflow;
        /// <summary>
        /// Adapted inspections for the second scope entry; only those with Active set are used
        /// there.
        /// </summary>
        private readonly List<InspectionAssetRecord> all;
        /// <summary>
        /// Adapted inspections for the first scope entry, used exactly as passed in.
        /// </summary>
        private readonly List<InspectionAssetRecord> selected;
        /// <summary>
        /// Supplies the inspection field keys, the default mappings and the Kind written into
        /// settings, and is passed to validation and to the factor check.
        /// </summary>
        private readonly InspectionAssetSource source;
        private readonly List<InspectionAssetField> fields;
        private readonly ComboBox scope = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 280 };
        private readonly RadioButton updateEmpty = new RadioButton { Text = "Update empty values only", Checked = true, AutoSize = true };
        private readonly RadioButton overwriteExisting = new RadioButton { Text = "Overwrite existing values", AutoSize = true };
        private readonly RadioButton ignoreBlank = new RadioButton { Text = "Ignore", Checked = true, AutoSize = true };
        private readonly RadioButton overwriteBlank = new RadioButton { Text = "Overwrite with empty values", AutoSize = true, Enabled = false };
        private readonly GridControl mappings = new GridControl { Dock = DockStyle.Fill };
        private readonly GridView mappingView = new GridView();
        private readonly GridControl preview = new GridControl { Dock = DockStyle.Fill };
        private readonly GridView previewView = new GridView();
        /// <summary>
        /// Never added to the form's controls. It exists only to replay the preview grid's filter,
        /// find text and sort, so that the ordered list of matching rows can be read and split into
        /// pages. Because it has no parent, Dispose releases it explicitly.
        /// </summary>
        private readonly GridControl filterGrid = new GridControl();
        private readonly GridView filterView = new GridView();
        /// <summary>
        /// The status-filtered list that is currently bound to the preview grid. CustomRowFilter
        /// uses it to map a grid list index back to its entry.
        /// </summary>
        private List<InspectionAssetChange> sourceEntries = new List<InspectionAssetChange>();
        /// <summary>
        /// Entries on the current page. The preview grid hides every bound row that is not in this
        /// set.
        /// </summary>
        private HashSet<InspectionAssetChange> pageEntries = new HashSet<InspectionAssetChange>();
        /// <summary>
        /// rebuildingPreview blocks re-entry while the grids are rebound or refreshed, because
        /// those steps raise the filter and sort events that would otherwise start another rebuild.
        /// nativeRefreshPending lets only one queued rebuild exist at a time.
        /// </summary>
        private bool rebuildingPreview, nativeRefreshPending;
        private readonly Button apply = new Button { Text = "Update Assets", AutoSize = true, Enabled = false };
        private readonly Label summary = new Label { AutoSize = true, Text = "Choose fields, then preview the proposed changes." };
        private readonly TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(12) };
        private readonly TableLayoutPanel setupPage = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3 };
        private readonly TableLayoutPanel reviewPage = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, Visible = false };
        private readonly Label setupStep = new Label { Text = "1  Field Mapping", AutoSize = true, Padding = new Padding(0, 8, 0, 12) };
        private readonly Label reviewStep = new Label { Text = "2  Review Changes", AutoSize = true, Padding = new Padding(0, 8, 0, 12) };
        private readonly Button previewButton = new Button { Text = "Preview Changes", AutoSize = true };
        private readonly Button backButton = new Button { Text = "Back", AutoSize = true, Visible = false };
        private readonly Button closeButton = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
        private BindingList<InspectionAssetMapping> binding = new BindingList<InspectionAssetMapping>();
        /// <summary>
        /// Null whenever there is no current preview. It is set by BuildPreviewAsync and cleared by
        /// InvalidatePreview and after a successful apply. Resolving and applying both do nothing
        /// while it is null.
        /// </summary>
        private List<InspectionAssetChange> plan;
        /// <summary>
        /// JSON of the non-empty mappings as of the last invalidation. MappingValuesChanged
        /// compares against it, so list events that leave the serialized mappings unchanged do not
        /// throw away a preview.
        /// </summary>
        private string mappingState = "";
        /// <summary>
        /// Number of inspections sent to the last preview. The summary subtracts the inspections
        /// found in the plan from it to report ignored ones.
        /// </summary>
        private int previewInspectionCount;
        /// <summary>
        /// normalizingFactors stops MappingValuesChanged from re-entering itself.
        /// factorRefreshPending limits factor-cell repaints to one queued call at a time.
        /// </summary>
        private bool normalizingFactors, factorRefreshPending;
        private readonly ComboBox statusFilter = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        /// <summary>
        /// The rows the review page draws from: the plan after a preview, otherwise an empty list.
        /// </summary>
        private List<InspectionAssetChange> previewEntries = new List<InspectionAssetChange>();
        /// <summary>
        /// Set while the status drop-down is being repopulated, so its SelectedIndexChanged handler
        /// does not reset the page or rebuild the view.
        /// </summary>
        private bool refreshingStatusFilter;
        private readonly ComboBox pageSize = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 70 };
        private readonly Label pageNumber = new Label { AutoSize = true, Padding = new Padding(8, 6, 8, 0) };
        private readonly Label pageRange = new Label { AutoSize = true, Padding = new Padding(12, 6, 0, 0) };
        private readonly Button firstPage = new Button { Text = "First", AutoSize = true }, previousPage = new Button { Text = "Previous", AutoSize = true };
        private readonly Button nextPage = new Button { Text = "Next", AutoSize = true }, lastPage = new Button { Text = "Last", AutoSize = true };
        /// <summary>
        /// Rows that pass the status filter, column filters and find text, in display sort order,
        /// as read from the hidden grid. Paging slices this list.
        /// </summary>
        private List<InspectionAssetChange> filteredEntries = new List<InspectionAssetChange>();
        /// <summary>
        /// Zero-based. ShowPreviewPage clamps it into range before use.
        /// </summary>
        private int currentPage;

        /// <summary>
        /// Adapts CCTV inspections with the Cctv source and forwards them to the shared
        /// constructor.
        /// </summary>
        public frmInspectionAssetUpdate(InspectionAssetUpdateWorkflow workflow, List<Inspection> all, List<Inspection> selected,
            List<InspectionAssetField> fields, LayerMappingInfo defaults)
            : this(workflow, all.Select(InspectionAssetSource.Cctv.Adapt).ToList(), selected.Select(InspectionAssetSource.Cctv.Adapt).ToList(),
                fields, defaults, InspectionAssetSource.Cctv)
        {
        }

        /// <summary>
        /// Adapts manhole inspections with the Manhole source and forwards them to the shared
        /// constructor.
        /// </summary>
        public frmInspectionAssetUpdate(InspectionAssetUpdateWorkflow workflow, List<ManholeInspection> all, List<ManholeInspection> selected,
            List<InspectionAssetField> fields, LayerMappingInfo defaults)
            : this(workflow, all.Select(InspectionAssetSource.Manhole.Adapt).ToList(), selected.Select(InspectionAssetSource.Manhole.Adapt).ToList(),
                fields, defaults, InspectionAssetSource.Manhole)
        {
        }

        /// <summary>
        /// Builds both pages and wires every event. The mapping grid is filled last, through
        /// SetMappings, and ShowStep(false) then shows the setup page.
        /// </summary>
        private frmInspectionAssetUpdate(InspectionAssetUpdateWorkflow workflow, List<InspectionAssetRecord> all,
            List<InspectionAssetRecord> selected, List<InspectionAssetField> fields, LayerMappingInfo defaults, InspectionAssetSource source)
        {
            this.workflow = workflow;
            this.all = all;
            this.selected = selected;
            this.fields = fields;
            this.source = source;
            Text = "Update Asset Data from Inspections";
            Size = new Size(1100, 780);
            MinimumSize = new Size(850, 600);
            StartPosition = FormStartPosition.CenterParent;

            // Index 0 is the selected list and index 1 is all active inspections;
            // BuildPreviewAsync relies on this order. With nothing selected, the dialog starts on
            // all active inspections.
            scope.Items.Add($"Selected inspections ({selected.Count})");
            scope.Items.Add($"All active inspections ({all.Count(i => i.Active)})");
            scope.SelectedIndex = selected.Count > 0 ? 0 : 1;

            var stepHeader = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
            setupStep.Font = new Font(Font, FontStyle.Bold);
            reviewStep.Font = new Font(Font, FontStyle.Bold);
            stepHeader.Controls.Add(setupStep); stepHeader.Controls.Add(new Label { Text = "→", AutoSize = true, Padding = new Padding(12, 8, 12, 12) }); stepHeader.Controls.Add(reviewStep);
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.Controls.Add(stepHeader, 0, 0);
            // Both pages fill the same panel. ShowStep switches between them with Visible and
            // BringToFront.
            var pages = new Panel { Dock = DockStyle.Fill };
            pages.Controls.Add(reviewPage);
            pages.Controls.Add(setupPage);
            layout.Controls.Add(pages, 0, 1);

            setupPage.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            setupPage.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            setupPage.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            var options = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, Padding = new Padding(0, 0, 0, 10) };
            options.Controls.Add(new Label { Text = "Inspection scope:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            options.Controls.Add(scope);
            setupPage.Controls.Add(options, 0, 0);

            var conduitFieldCombo = new RepositoryItemComboBox { TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor };
            // Holds a leading empty entry, so a field can be cleared, followed by the source's
            // field keys in sorted order. This editor is attached to the Inspection Field column
            // below, and typing is disabled so only listed names can be chosen.
            conduitFieldCombo.Items.AddRange(new[] { "" }.Concat(source.Fields.Keys.OrderBy(s => s)).ToArray());
            var inspectionFieldCombo = new RepositoryItemComboBox { TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor };
            // Holds a leading empty entry followed by the asset field names from fields. It is
            // attached to the Asset Field column, whose value FactorAllowed looks up in the same
            // list.
            inspectionFieldCombo.Items.AddRange(new[] { "" }.Concat(fields.Select(f => f.Name).OrderBy(s => s)).ToArray());
            // Factors are non-negative decimals. A row that does not support a factor keeps 1, and
            // its editor is blocked by ShowingEditor.
            var factorEdit = new RepositoryItemSpinEdit { IsFloatValue = true, MinValue = 0, MaxValue = decimal.MaxValue };
            mappings.RepositoryItems.AddRange(new RepositoryItem[] { conduitFieldCombo, inspectionFieldCombo, factorEdit });
            mappingView.Columns.Add(new GridColumn { Caption = "Inspection Field", FieldName = "InspectionField", Visible = true, VisibleIndex = 0, Width = 310, ColumnEdit = conduitFieldCombo });
            mappingView.Columns.Add(new GridColumn { Caption = "Asset Field", FieldName = "ConduitField", Visible = true, VisibleIndex = 1, Width = 310, ColumnEdit = inspectionFieldCombo });
            mappingView.Columns.Add(new GridColumn { Caption = "Conversion Factor", FieldName = "Factor", Visible = true, VisibleIndex = 2, Width = 160, ColumnEdit = factorEdit });
            mappings.MainView = mappingView;
            mappings.ViewCollection.Add(mappingView);
            mappingView.OptionsBehavior.AutoPopulateColumns = false;
            mappingView.OptionsCustomization.AllowSort = false;
            mappingView.OptionsCustomization.AllowGroup = false;
            mappingView.OptionsCustomization.AllowFilter = false;
            mappingView.OptionsFind.AllowFindPanel = false;
            mappingView.OptionsFind.AlwaysVisible = false;
            mappingView.OptionsView.ShowGroupPanel = false;
            mappingView.OptionsView.ShowAutoFilterRow = false;
            mappingView.OptionsView.ColumnAutoWidth = false;
            // The new-item row at the bottom lets the user add mappings. A row typed there joins
            // binding only once it is committed.
            mappingView.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            mappingView.OptionsNavigation.EnterMoveNextColumn = true;
            mappingView.Columns["InspectionField"].ShowButtonMode = ShowButtonModeEnum.ShowAlways;
            mappingView.Columns["ConduitField"].ShowButtonMode = ShowButtonModeEnum.ShowAlways;
            foreach (GridColumn column in mappingView.Columns) column.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            // PostEditor pushes each drop-down or spin choice into the row straight away, so
            // CellValueChanged and the factor rules react without the user leaving the cell.
            conduitFieldCombo.EditValueChanged += (a, b) => mappingView.PostEditor();
            inspectionFieldCombo.EditValueChanged += (a, b) => mappingView.PostEditor();
            factorEdit.EditValueChanged += (a, b) => mappingView.PostEditor();
            mappings.ForceInitialize();

            var mappingGroup = new GroupBox { Text = "Field Mapping", Dock = DockStyle.Fill, Padding = new Padding(8) };
            var mappingLayout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
            mappingLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            mappingLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            var toolbar = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden };
            // The form icon and toolbar images are read from frmPipeInspection's resources. The
            // remove image falls back to btnDelete when mnuDeleteDefect has none.
            var resources = new ComponentResourceManager(typeof(frmPipeInspection));
            Icon = resources.GetObject("$this.Icon") as Icon;
            AddMappingTool(toolbar, "Remove Mapping", (resources.GetObject("mnuDeleteDefect.Image") as Image) ?? resources.GetObject("btnDelete.Image") as Image, () =>
            {
                // Closing the editor first ends any open edit. An uncommitted new-item row is
                // cancelled, because it is not yet in binding; a committed row is removed from
                // binding, which raises ListChanged and so reaches MappingValuesChanged.
                mappingView.CloseEditor();
                if (mappingView.IsNewItemRow(mappingView.FocusedRowHandle)) mappingView.CancelUpdateCurrentRow();
                else if (mappingView.GetFocusedRow() is InspectionAssetMapping mapping) binding.Remove(mapping);
            });
            toolbar.Items.Add(new ToolStripSeparator());
            AddMappingTool(toolbar, "Save Mapping", resources.GetObject("btnSave.Image") as Image, SaveMapping);
            AddMappingTool(toolbar, "Load Mapping", resources.GetObject("mnuOpen.Image") as Image, LoadMapping);
            mappingLayout.Controls.Add(toolbar, 0, 0);
            mappingLayout.Controls.Add(mappings, 0, 1);
            mappingGroup.Controls.Add(mappingLayout);
            setupPage.Controls.Add(mappingGroup, 0, 1);
            var optionsGroup = new GroupBox { Text = "Update Options", Dock = DockStyle.Fill, AutoSize = true, Padding = new Padding(10) };
            var optionLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, AutoSize = true };
            optionLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            optionLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            optionLayout.Controls.Add(OptionGroup("Existing asset values", updateEmpty, overwriteExisting), 0, 0);
            optionLayout.Controls.Add(OptionGroup("Blank inspection values", ignoreBlank, overwriteBlank), 1, 0);
            optionsGroup.Controls.Add(optionLayout);
            setupPage.Controls.Add(optionsGroup, 0, 2);
            previewButton.Click += async (_, _) => await BuildPreviewAsync();

            reviewPage.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            reviewPage.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            reviewPage.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            reviewPage.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            var filters = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, Padding = new Padding(0, 0, 0, 8) };
            filters.Controls.Add(new Label { Text = "Status:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            // Initial filter choices. RefreshStatusFilter rebuilds this list after each preview or
            // resolution.
            statusFilter.Items.AddRange(new object[] { "All", "Ready", "Invalid", "Unchanged", "Ignored" });
            statusFilter.SelectedIndex = 0;
            // A user choice restarts at the first page and rebuilds the view. Repopulation is
            // skipped through refreshingStatusFilter.
            statusFilter.SelectedIndexChanged += (a, b) => { if (!refreshingStatusFilter) { currentPage = 0; FilterPreview(); } };
            statusFilter.DropDownWidth = 420;
            statusFilter.AccessibleName = "Preview status filter";
            filters.Controls.Add(statusFilter);
            reviewPage.Controls.Add(filters, 0, 0);
            (string Header, string Field)[] columns =
            {
                ("Asset", "Conduit"), ("Inspection", "Inspection"), ("Asset Field", "Field"), ("Asset Value", "CurrentValue"),
                ("Inspection Value", "InspectionValue"), ("Resolved Value", "ResolvedValue"), ("Status", "StatusLabel"), ("Description", "Description")
            };
            // Each column is added to both views under the same field name. This lets the
            // preview's filter criteria and sort entries be looked up in the hidden view by
            // FieldName.
            foreach (var (Header, Field) in columns)
            {
                previewView.Columns.Add(new GridColumn
                {
                    Caption = Header,
                    FieldName = Field,
                    Visible = true,
                    VisibleIndex = previewView.Columns.Count,
                    Width = Field == "Description" ? 260 : 110,
                    ToolTip = Field == "InspectionValue" ? "Original inspection value after any conversion factor; resolving a value does not change this column." :
                        (Field == "ResolvedValue" ? "Replacement chosen with Resolve Value, in asset units. Used for updates if valid." : "")
                });
                filterView.Columns.Add(new GridColumn { Caption = Header, FieldName = Field, Visible = true, VisibleIndex = filterView.Columns.Count });
            }
            preview.MainView = previewView;
            preview.ViewCollection.Add(previewView);
            filterGrid.MainView = filterView;
            filterGrid.ViewCollection.Add(filterView);
            // The hidden grid has no parent, so it is given its own BindingContext and its handle
            // is created here, which lets it bind and filter data while never shown.
            filterGrid.BindingContext = new BindingContext();
            _ = filterGrid.Handle;
            previewView.OptionsBehavior.Editable = false;
            previewView.OptionsBehavior.ReadOnly = true;
            previewView.OptionsBehavior.AutoPopulateColumns = false;
            filterView.OptionsBehavior.AutoPopulateColumns = false;
            previewView.OptionsFilter.ShowAllTableValuesInFilterPopup = true;
            previewView.OptionsView.ShowAutoFilterRow = false;
            previewView.OptionsView.ShowGroupPanel = true;
            previewView.OptionsFind.AlwaysVisible = true;
            previewView.OptionsFind.FindDelay = 100;
            // The find panel searches every preview column. The hidden view gets the same column
            // list, so find text matches the same rows in both.
            previewView.OptionsFind.FindFilterColumns = string.Join(";", previewView.Columns.Select(c => c.FieldName));
            filterView.OptionsFind.FindFilterColumns = previewView.OptionsFind.FindFilterColumns;
            // With no find delay, ApplyFindFilter on the hidden view takes effect before its rows
            // are read back in FilterPreview.
            filterView.OptionsFind.FindDelay = 0;
            preview.ForceInitialize();
            filterGrid.ForceInitialize();
            // A column filter or sort made by the user in the preview grid changes the row order,
            // so paging restarts through NativePreviewChanged.
            previewView.ColumnFilterChanged += (a, b) => NativePreviewChanged();
            previewView.EndSorting += (a, b) => NativePreviewChanged();
            // Rows not on the current page are hidden and marked handled. Rows on the page fall
            // through to the grid's own column and find filters. An index outside sourceEntries is
            // left to normal filtering.
            previewView.CustomRowFilter += (a, e) =>
            {
                if (e.ListSourceRow >= 0 && e.ListSourceRow < sourceEntries.Count && !pageEntries.Contains(sourceEntries[e.ListSourceRow]))
                {
                    e.Visible = false;
                    e.Handled = true;
                }
            };
            reviewPage.Controls.Add(preview, 0, 1);
            var pager = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
            pager.Controls.Add(new Label { Text = "Rows per page:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            // Sizes are stored as ints, which RowsPerPage reads back. A new size returns to the
            // first page.
            pageSize.Items.AddRange(new object[] { 100, 250, 500 });
            pageSize.SelectedIndex = 0;
            pageSize.AccessibleName = "Preview rows per page";
            pageSize.SelectedIndexChanged += (a, b) => { currentPage = 0; ShowPreviewPage(); };
            // Previous and Next can ask for page -1 or PageCount; ShowPreviewPage clamps both into
            // range.
            firstPage.Click += (a, b) => GoToPage(0); previousPage.Click += (a, b) => GoToPage(currentPage - 1);
            nextPage.Click += (a, b) => GoToPage(currentPage + 1); lastPage.Click += (a, b) => GoToPage(PageCount - 1);
            pager.Controls.Add(pageSize); pager.Controls.Add(firstPage); pager.Controls.Add(previousPage);
            pager.Controls.Add(pageNumber); pager.Controls.Add(nextPage); pager.Controls.Add(lastPage); pager.Controls.Add(pageRange);
            reviewPage.Controls.Add(pager, 0, 2);
            // Run once with no data so the pager starts at "Page 0 of 0" with every navigation
            // button disabled.
            ShowPreviewPage();
            var contextMenu = new ContextMenuStrip();
            var resolveMenu = contextMenu.Items.Add("Resolve Value…");
            resolveMenu.Click += async (_, _) => await ResolveValueAsync();
            // Only a right-click on a data row whose change CanResolve opens the menu. That row,
            // and the clicked column, get focus first, so ResolveValueAsync acts on the row that
            // was clicked.
            preview.MouseDown += (_, e) =>
            {
                if (e.Button != MouseButtons.Right) return;
                var hit = previewView.CalcHitInfo(e.Location);
                if (!hit.InDataRow || previewView.GetRow(hit.RowHandle) is not InspectionAssetChange { CanResolve: true }) return;
                previewView.FocusedRowHandle = hit.RowHandle;
                if (hit.Column != null) previewView.FocusedColumn = hit.Column;
                contextMenu.Show(preview, e.Location);
            };
            // The grid's own row menu is suppressed, so the resolve menu is the only one shown on
            // rows.
            previewView.PopupMenuShowing += (a, e) => { if (e.MenuType == GridMenuType.Row) e.Allow = false; };
            FormClosed += (a, b) => contextMenu.Dispose();
            // A second check at open time: the menu is cancelled when no plan exists or the
            // focused row cannot be resolved.
            contextMenu.Opening += (a, e) => e.Cancel = plan == null || previewView.GetFocusedRow() as InspectionAssetChange is not { CanResolve: true };
            summary.Padding = new Padding(0, 8, 0, 8);
            reviewPage.Controls.Add(summary, 0, 3);

            // RightToLeft flow puts the first-added control rightmost, so Cancel/Close sits at the
            // far right with Update Assets, Back and Preview to its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(closeButton);
            buttons.Controls.Add(apply);
            buttons.Controls.Add(backButton);
            buttons.Controls.Add(previewButton);
            backButton.Click += (a, b) => ShowStep(false);
            layout.Controls.Add(buttons, 0, 2);
            Controls.Add(layout);
            // Escape maps to closeButton, whose DialogResult of Cancel closes the dialog.
            CancelButton = closeButton;
            apply.Click += async (_, _) => await ApplyAsync();
            // Scope and blank-value choices invalidate the preview directly; the existing-value
            // choices go through UpdateOptionsChanged, which also adjusts the blank-value radios.
            scope.SelectedIndexChanged += (a, b) => InvalidatePreview();
            updateEmpty.CheckedChanged += (a, b) => UpdateOptionsChanged();
            overwriteExisting.CheckedChanged += (a, b) => UpdateOptionsChanged();
            ignoreBlank.CheckedChanged += (a, b) => InvalidatePreview();
            overwriteBlank.CheckedChanged += (a, b) => InvalidatePreview();
            // Committed rows already reach MappingValuesChanged through binding's ListChanged. The
            // new-item row is not in binding yet, so a non-empty value typed there invalidates the
            // preview directly.
            mappingView.CellValueChanged += (a, e) =>
            {
                MappingValuesChanged();
                if (mappingView.IsNewItemRow(e.RowHandle) && mappingView.GetRow(e.RowHandle) is InspectionAssetMapping item && !IsEmptyMapping(item)) InvalidatePreview();
            };
            // The factor editor does not open when there is no mapping row or when the row's field
            // pair does not support a factor.
            mappingView.ShowingEditor += (a, e) => { if (mappingView.FocusedColumn?.FieldName == "Factor" && (mappingView.GetFocusedRow() as InspectionAssetMapping is not { } item || !FactorAllowed(item))) e.Cancel = true; };
            mappingView.CustomColumnDisplayText += (a, e) =>
            {
                if (e.Column.FieldName != "Factor") return;
                // A list index outside binding means the grid is drawing the new-item row, which
                // is fetched by its handle instead.
                var item = e.ListSourceRowIndex >= 0 && e.ListSourceRowIndex < binding.Count ? binding[e.ListSourceRowIndex]
                    : mappingView.GetRow(GridControl.NewItemRowHandle) as InspectionAssetMapping;
                if (item == null || !FactorAllowed(item)) e.DisplayText = "";
            };
            // Factor cells that cannot be edited are painted in the control colour, alongside the
            // blank text set above.
            mappingView.RowCellStyle += (a, e) => { if (e.Column.FieldName == "Factor" && !(mappingView.GetRow(e.RowHandle) is InspectionAssetMapping item && FactorAllowed(item))) e.Appearance.BackColor = SystemColors.Control; };
            // Starts from the source's default mappings for these fields and the given layer
            // defaults.
            SetMappings(source.DefaultMappings(fields, defaults).ToList());
            ShowStep(false);
        }

        /// <summary>
        /// Adds a toolbar button showing image and text; a click runs the given action.
        /// </summary>
        private static void AddMappingTool(ToolStrip parent, string text, Image image, Action action)
        {
            var button = new ToolStripButton(text, image) { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText, ToolTipText = text };
            button.Click += (_, _) => action();
            parent.Items.Add(button);
        }

        /// <summary>
        /// Stacks the given radios top to bottom in a titled group. Radios in one group share a
        /// container, so they are mutually exclusive.
        /// </summary>
        private static GroupBox OptionGroup(string text, params RadioButton[] radios)
        {
            var group = new GroupBox { Text = text, Dock = DockStyle.Fill, AutoSize = true, Padding = new Padding(10) };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            foreach (var radio in radios) panel.Controls.Add(radio);
            group.Controls.Add(panel);
            return group;
        }

        /// <summary>
        /// Blank inspection values may overwrite only when existing values are overwritten.
        /// Switching back to empty-only disables that choice and forces Ignore. Both radios of the
        /// pair raise CheckedChanged on a switch, so this runs twice per click, and each run
        /// invalidates the preview.
        /// </summary>
        private void UpdateOptionsChanged()
        {
            overwriteBlank.Enabled = overwriteExisting.Checked;
            if (!overwriteExisting.Checked) ignoreBlank.Checked = true;
            InvalidatePreview();
        }

        /// <summary>
        /// Switches between the setup page (false) and the review page (true), along with the
        /// buttons, step highlighting and the button that Enter triggers.
        /// </summary>
        private void ShowStep(bool review)
        {
            setupPage.Visible = !review;
            reviewPage.Visible = review;
            if (review) reviewPage.BringToFront(); else setupPage.BringToFront();
            previewButton.Visible = !review;
            apply.Visible = review;
            backButton.Visible = review;
            closeButton.Text = review ? "Close" : "Cancel";
            setupStep.ForeColor = review ? SystemColors.GrayText : SystemColors.Highlight;
            reviewStep.ForeColor = review ? SystemColors.Highlight : SystemColors.GrayText;
            // Enter runs Preview Changes on setup and Update Assets on review.
            AcceptButton = review ? apply : previewButton;
            RequestFactorCellRefresh();
        }

        /// <summary>
        /// Used for the default mappings and for loaded files. Factors not allowed for a row are
        /// reset to 1 before binding. mappingState is taken after InvalidatePreview, so later edits
        /// are compared against exactly these mappings.
        /// </summary>
        private void SetMappings(List<InspectionAssetMapping> items)
        {
            foreach (var item in items) if (!FactorAllowed(item)) item.Factor = 1;
            binding = new BindingList<InspectionAssetMapping>(items);
            binding.ListChanged += (_, __) => MappingValuesChanged();
            mappings.DataSource = binding;
            InvalidatePreview();
            mappingState = GetMappingState();
        }

        /// <summary>
        /// A row counts as empty only when both fields are blank and the factor is 1. Such rows are
        /// left out of settings, the snapshot and saved files. A row with blank fields but a factor
        /// of 2 is not empty, so it is passed to validation.
        /// </summary>
        private static bool IsEmptyMapping(InspectionAssetMapping mapping) => string.IsNullOrEmpty(mapping.InspectionField) &&
            string.IsNullOrEmpty(mapping.ConduitField) && mapping.Factor == 1;

        /// <summary>
        /// Serializes the non-empty mappings. Two lists produce equal strings when their mapping
        /// values and order match.
        /// </summary>
        private string GetMappingState() => JsonConvert.SerializeObject(binding.Where(m => !IsEmptyMapping(m)));

        /// <summary>
        /// Resetting factors calls ResetItem, which raises ListChanged and re-enters this method;
        /// the flag turns that nested call into a no-op. The snapshot comparison runs after the
        /// flag clears, so the preview is dropped only when the non-empty mappings really differ,
        /// for example a new asset field, and not for a repaint or a factor that is already 1.
        /// </summary>
        private void MappingValuesChanged()
        {
            if (normalizingFactors) return;
            normalizingFactors = true;
            string state;
            try
            {
                for (int i = 0; i < binding.Count; i++)
                    if (!FactorAllowed(binding[i]) && binding[i].Factor != 1) { binding[i].Factor = 1; binding.ResetItem(i); }
                RequestFactorCellRefresh();
            }
            finally { normalizingFactors = false; }
            state = GetMappingState();
            if (state == mappingState) return;
            mappingState = state;
            InvalidatePreview();
        }

        /// <summary>
        /// Queues a single factor-cell refresh on the UI thread; further requests are dropped until
        /// it runs. BeginInvoke needs a window handle, so calls made before one exists are skipped,
        /// and OnHandleCreated queues the first refresh instead.
        /// </summary>
        private void RequestFactorCellRefresh()
        {
            if (factorRefreshPending || !IsHandleCreated || IsDisposed || Disposing) return;
            factorRefreshPending = true;
            BeginInvoke((Action)(() =>
            {
                factorRefreshPending = false;
                if (!IsDisposed && !Disposing) RefreshFactorCells();
            }));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            RequestFactorCellRefresh();
        }

        /// <summary>
        /// Re-reading the data reruns CustomColumnDisplayText and RowCellStyle, so blanked and
        /// greyed factor cells follow the current field choices.
        /// </summary>
        private void RefreshFactorCells()
        {
            mappingView.RefreshData();
            mappings.Invalidate();
        }

        /// <summary>
        /// Looks up the asset field's ValueType by name in fields. A blank or unknown asset field
        /// passes a null type to SupportsConversionFactor.
        /// </summary>
        private bool FactorAllowed(InspectionAssetMapping item) => InspectionAssetUpdatePlan.SupportsConversionFactor(
            item.InspectionField, fields.FirstOrDefault(f => f.Name == item.ConduitField)?.ValueType, source);

        /// <summary>
        /// Clears the plan and the preview rows, rebuilds the now-empty paged view, disables Update
        /// Assets and returns to the setup page. It runs before every preview build and after any
        /// failed preview or apply.
        /// </summary>
        private void InvalidatePreview()
        {
            plan = null;
            previewEntries = new List<InspectionAssetChange>();
            currentPage = 0;
            FilterPreview();
            apply.Enabled = false;
            summary.Text = "Choose fields, then preview the proposed changes.";
            ShowStep(false);
        }

        /// <summary>
        /// Commits the grid and builds settings from the current controls. It throws on an invalid
        /// row, and Validate checks the result before it is returned, so callers catch and show the
        /// message.
        /// </summary>
        private InspectionAssetUpdateSettings Settings()
        {
            mappingView.CloseEditor();
            // UpdateCurrentRow returns false when the focused row cannot be committed. Throwing
            // here stops the save or preview.
            if (!mappingView.UpdateCurrentRow()) throw new ArgumentException("Complete or remove the invalid mapping row.");
            var settings = new InspectionAssetUpdateSettings
            {
                InspectionKind = source.Kind,
                IgnoreBlanks = ignoreBlank.Checked,
                UpdateEmptyOnly = updateEmpty.Checked,
                Mappings = binding.Where(m => !IsEmptyMapping(m)).Select(m => new InspectionAssetMapping
                {
                    InspectionField = m.InspectionField,
                    ConduitField = m.ConduitField,
                    Factor = m.Factor
                }).ToList()
            };
            InspectionAssetUpdatePlan.Validate(settings, fields, source);
            return settings;
        }

        /// <summary>
        /// Settings are built and validated before the save dialog opens, so an invalid mapping
        /// shows an error and no file is offered.
        /// </summary>
        private void SaveMapping()
        {
            try
            {
                var settings = Settings();
                using var dialog = new SaveFileDialog { Filter = "Inspection field mappings (*.json)|*.json", DefaultExt = "json", FileName = "InspectionAssetMapping.json" };
                if (dialog.ShowDialog(this) == DialogResult.OK) File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
            catch (Exception ex) { ShowError(ex); }
        }

        /// <summary>
        /// The file is deserialized and validated before any control changes, so a bad file leaves
        /// the current mappings and options as they were.
        /// </summary>
        private void LoadMapping()
        {
            using var dialog = new OpenFileDialog { Filter = "Inspection field mappings (*.json)|*.json" };
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                var settings = JsonConvert.DeserializeObject<InspectionAssetUpdateSettings>(File.ReadAllText(dialog.FileName));
                InspectionAssetUpdatePlan.Validate(settings, fields, source);
                // The existing-value radios are set before the blank-value ones, because
                // UpdateOptionsChanged may force Ignore; setting the blank option afterwards lets
                // the loaded value stand.
                updateEmpty.Checked = settings.UpdateEmptyOnly;
                overwriteExisting.Checked = !settings.UpdateEmptyOnly;
                ignoreBlank.Checked = settings.IgnoreBlanks;
                overwriteBlank.Checked = !settings.IgnoreBlanks;
                SetMappings(settings.Mappings);
            }
            catch (Exception ex) { ShowError(ex); }
        }

        /// <summary>
        /// Builds settings, chooses the inspections and asks the workflow for a plan, then fills
        /// the review page. On any failure the preview is cleared and the message shown.
        /// </summary>
        private async Task BuildPreviewAsync()
        {
            try
            {
                var settings = Settings();
                // Index 0 uses the selected inspections as given; index 1 uses every active one.
                var inspections = scope.SelectedIndex == 0 ? selected : all.Where(i => i.Active).ToList();
                if (inspections.Count == 0) throw new ArgumentException("There are no inspections in this scope.");
                // The old plan is cleared before the await, so a failure leaves nothing that can
                // be applied.
                InvalidatePreview();
                // The layout is disabled and the wait cursor set during the await; OnFormClosing
                // refuses to close while the wait cursor is on.
                layout.Enabled = false;
                UseWaitCursor = true;
                plan = await workflow.PreviewAsync(inspections, fields, settings);
                previewEntries = plan;
                RefreshStatusFilter();
                previewInspectionCount = inspections.Count;
                RefreshPreviewSummary();
                ShowStep(true);
            }
            catch (Exception ex) { InvalidatePreview(); ShowError(ex); }
            finally { layout.Enabled = true; UseWaitCursor = false; }
        }

        /// <summary>
        /// Counts inspections by distinct (ObjectId, Inspection) pair among entries that name a
        /// field. For example, with 10 inspections in scope and 8 such pairs, it reports 2 ignored.
        /// Update Assets is enabled only when at least one entry CanApply.
        /// </summary>
        private void RefreshPreviewSummary()
        {
            if (plan == null) return;
            var changes = plan.Where(change => change.CanApply).ToList();
            var valueEntries = plan.Where(change => !string.IsNullOrEmpty(change.Field)).ToList();
            var inspectionCount = valueEntries.Select(change => (change.ObjectId, change.Inspection)).Distinct().Count();
            var ignoredInspections = previewInspectionCount - inspectionCount;
            var ignoredText = ignoredInspections > 0 ? $" ({ignoredInspections} inspections were ignored because another inspection was chosen or they have ID/link issues.)" : "";
            summary.Text = $"Source: {inspectionCount} inspections; {valueEntries.Count} field values.{ignoredText}\n" +
                $"Assets to update: {changes.Select(change => change.ObjectId).Distinct().Count()}. Field values to update: {changes.Count}.\n";
            summary.Text += RemainingValueSummary(plan);
            apply.Enabled = changes.Count > 0;
        }

        /// <summary>
        /// Counts field entries by Status: "Unchanged" must match exactly, while invalid and
        /// ignored entries are matched by the "Invalid:" and "Ignored:" prefixes.
        /// </summary>
        private static string RemainingValueSummary(List<InspectionAssetChange> entries)
        {
            var values = entries.Where(change => !string.IsNullOrEmpty(change.Field)).ToList();
            int unchanged = values.Count(change => change.Status == "Unchanged");
            int invalid = values.Count(change => change.Status.StartsWith("Invalid:"));
            int ignored = values.Count(change => change.Status.StartsWith("Ignored:"));
            return $"Unchanged field values: {unchanged}; invalid field values: {invalid}; ignored field values: {ignored}.";
        }

        /// <summary>
        /// Rebuilds the status choices as the five fixed ones plus every StatusLabel found in the
        /// rows, keeping the current choice when it still exists. Otherwise it falls back to All on
        /// the first page, and then rebuilds the view.
        /// </summary>
        private void RefreshStatusFilter()
        {
            string selectedFilter = statusFilter.SelectedItem as string ?? "All";
            refreshingStatusFilter = true;
            try
            {
                statusFilter.Items.Clear();
                var filters = new[] { "All", "Ready", "Invalid", "Unchanged", "Ignored" }
                    .Concat(previewEntries.Select(c => c.StatusLabel).Distinct().OrderBy(s => s)).Distinct().ToList();
                statusFilter.Items.AddRange(filters.Cast<object>().ToArray());
                if (!filters.Contains(selectedFilter)) { selectedFilter = "All"; currentPage = 0; }
                statusFilter.SelectedItem = selectedFilter;
            }
            finally { refreshingStatusFilter = false; }
            FilterPreview();
        }

        /// <summary>
        /// Applies the status choice, replays the preview grid's filter, find text and sort on the
        /// hidden grid, and reads back the matching rows in order for paging. The visible grid is
        /// then bound to the whole status-filtered list, and CustomRowFilter trims it to the
        /// current page.
        /// </summary>
        private void FilterPreview()
        {
            if (rebuildingPreview || IsDisposed || Disposing) return;
            rebuildingPreview = true;
            try
            {
            string filter = statusFilter.SelectedItem as string ?? "All";
                var filtered = previewEntries.Where(c => filter == "All" || c.StatusLabel == filter).ToList();
                filterView.BeginDataUpdate();
                try
                {
                    filterGrid.DataSource = filtered;
                    // The preview grid's column filter, find text and sort order are copied so the
                    // hidden grid produces rows in the same order the user sees.
                    filterView.ActiveFilterCriteria = previewView.ActiveFilterCriteria;
                    filterView.ActiveFilterEnabled = previewView.ActiveFilterEnabled;
                    filterView.ApplyFindFilter(previewView.FindFilterText);
                    filterView.SortInfo.Clear();
                    foreach (GridColumnSortInfo sort in previewView.SortInfo) filterView.SortInfo.Add(filterView.Columns[sort.Column.FieldName], sort.SortOrder);
                }
                finally { filterView.EndDataUpdate(); }
            // Visible row handles are walked in display order, so filteredEntries follows the
            // current sort. Group rows are dropped by the type filter.
            filteredEntries = Enumerable.Range(0, filterView.DataRowCount).Select(i => filterView.GetRow(filterView.GetVisibleRowHandle(i)))
                .OfType<InspectionAssetChange>().ToList();
                sourceEntries = filtered;
            preview.DataSource = sourceEntries;
            ShowPreviewPage();
            }
            finally { rebuildingPreview = false; }
        }

        /// <summary>
        /// Restarts paging after a user filter or sort. The rebuild is queued on the UI thread so
        /// the grid finishes its own update first, and repeated events before it runs collapse into
        /// one.
        /// </summary>
        private void NativePreviewChanged()
        {
            if (rebuildingPreview || nativeRefreshPending || IsDisposed || Disposing) return;
            currentPage = 0;
            // Without a handle BeginInvoke cannot be used, so the rebuild runs at once.
            if (!IsHandleCreated) { FilterPreview(); return; }
            nativeRefreshPending = true;
            BeginInvoke((Action)(() =>
            {
                nativeRefreshPending = false;
                if (!IsDisposed && !Disposing) FilterPreview();
            }));
        }

        /// <summary>
        /// Falls back to 100 when no size is selected.
        /// </summary>
        private int RowsPerPage => pageSize.SelectedItem is int size ? size : 100;
        /// <summary>
        /// Ceiling division: 250 rows at 100 per page gives (250 + 99) / 100 = 3 pages, and 0 rows
        /// gives 0 pages.
        /// </summary>
        private int PageCount => (filteredEntries.Count + RowsPerPage - 1) / RowsPerPage;

        private void GoToPage(int page)
        {
            currentPage = page;
            ShowPreviewPage();
        }

        /// <summary>
        /// Clamps the page, takes its slice of filteredEntries, refreshes the grid so
        /// CustomRowFilter hides other rows, and updates the labels and buttons.
        /// </summary>
        private void ShowPreviewPage()
        {
            // With 0 pages the upper bound is Math.Max(0, -1) = 0, so the page stays at 0.
            currentPage = Math.Clamp(currentPage, 0, Math.Max(0, PageCount - 1));
            int start = currentPage * RowsPerPage;
            pageEntries = filteredEntries.Skip(start).Take(RowsPerPage).ToHashSet();
            // RefreshData raises filter events, so the flag is set for the refresh and then
            // restored to its earlier value, because this method also runs inside FilterPreview.
            bool wasRebuilding = rebuildingPreview; rebuildingPreview = true;
            try { previewView.RefreshData(); }
            finally { rebuildingPreview = wasRebuilding; }
            pageNumber.Text = $"Page {(PageCount == 0 ? 0 : currentPage + 1)} of {PageCount}";
            // For page index 2 at 100 per page with 250 rows, this shows "Showing 201–250 of 250".
            pageRange.Text = $"Showing {(filteredEntries.Count == 0 ? 0 : start + 1):N0}–{Math.Min(start + RowsPerPage, filteredEntries.Count):N0} of {filteredEntries.Count:N0}";
            firstPage.Enabled = previousPage.Enabled = currentPage > 0;
            nextPage.Enabled = lastPage.Enabled = currentPage + 1 < PageCount;
        }

        /// <summary>
        /// Loads resolution options for the focused change and shows the resolution dialog. When it
        /// is confirmed, the replacement is resolved for that change or for every matching change,
        /// and each result updates its entry's value and status before the filter and summary are
        /// rebuilt.
        /// </summary>
        private async Task ResolveValueAsync()
        {
            if (plan == null || previewView.GetFocusedRow() is not InspectionAssetChange { CanResolve: true } change) return;
            try
            {
                layout.Enabled = false;
                UseWaitCursor = true;
                var options = await workflow.GetResolutionOptionsAsync(change);
                // The wait cursor is turned off while the modal dialog is open and turned back on
                // for the resolve call.
                UseWaitCursor = false;
                // Count of the changes that match this one, passed to the dialog.
                int matching = InspectionAssetUpdatePlan.ResolutionTargets(plan, change, true).Count;
                using (var dialog = new frmInspectionValueResolution(change, options, matching))
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    UseWaitCursor = true;
                    // ApplyToMatching picks between this change alone and every change that
                    // matches it.
                    var targets = InspectionAssetUpdatePlan.ResolutionTargets(plan, change, dialog.ApplyToMatching);
                    var results = await workflow.ResolveAsync(targets, dialog.Replacement);
                    foreach (var result in results) result.Change.SetResolution(result.Value, result.Status);
                    RefreshStatusFilter();
                    RefreshPreviewSummary();
                    int invalid = results.Count(r => r.Status.StartsWith("Invalid:"));
                    // Results whose status is still "Invalid:" are counted and reported after the
                    // refresh.
                    if (invalid > 0) MessageBox.Show(this, $"{invalid} entries remain invalid. Each replacement is checked against its asset field and subtype domain.",
                        "Resolve Inspection Value", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception exception) { ShowError(exception); }
            finally { layout.Enabled = true; UseWaitCursor = false; }
        }

        /// <summary>
        /// Enables editing when it is off, has the workflow write the plan, marks applied entries
        /// Updated and clears the plan so it cannot be applied or resolved again. The review page
        /// stays open to show the result. On failure the preview is cleared; in both cases any
        /// HistoryWarning is shown.
        /// </summary>
        private async Task ApplyAsync()
        {
            if (plan == null) return;
            try
            {
                layout.Enabled = false;
                UseWaitCursor = true;
                if (!Project.Current.IsEditingEnabled && !await Project.Current.SetIsEditingEnabledAsync(true))
                    throw new InvalidOperationException("Editing could not be enabled for the asset layer.");
                int updated = await workflow.ApplyAsync(plan, "Dialog");
                // Counted after the write but before statuses change, so it covers exactly the
                // entries that were applicable when applied.
                int changedValues = plan.Count(change => change.CanApply);
                // The remaining-value counts are taken before entries are marked Updated.
                string remainingSummary = RemainingValueSummary(plan);
                foreach (var change in plan.Where(change => change.CanApply)) change.Status = "Updated";
                RefreshStatusFilter();
                plan = null;
                apply.Enabled = false;
                summary.Text = $"Assets updated: {updated}. Field values written: {changedValues}.\n" + remainingSummary + "\nArcGIS edits were saved automatically.";
                if (workflow.HistoryWarning != null) MessageBox.Show(this, workflow.HistoryWarning, "Update History", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception exception) { InvalidatePreview(); ShowError(exception); if (workflow.HistoryWarning != null) MessageBox.Show(this, workflow.HistoryWarning, "Update History", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            finally { layout.Enabled = true; UseWaitCursor = false; }
        }

        private void ShowError(Exception ex) => MessageBox.Show(this, ex.Message, "Update Asset Data", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        /// <summary>
        /// Closing is refused while the wait cursor is on, which is set during preview, resolution
        /// and apply calls.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) { if (UseWaitCursor) e.Cancel = true; base.OnFormClosing(e); }
        /// <summary>
        /// filterGrid is never placed in Controls, so it is not disposed along with the form's
        /// child controls and is disposed here.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) filterGrid.Dispose(); base.Dispose(disposing); }
    }
}
