/*
 * Shows one twin set file in a DevExpress grid, where the user can edit it, paste cell blocks,
 * copy it with headers and save it back. The caller runs Init, which reads the asset registry to
 * choose water or sewer handling. InitControls then sets up the grid, and ReadData calls
 * SetDatasource to find the set's file by type and demand flag and bind the list that
 * AlternativeInfo reads. Cell edits, pastes and the inflow table editor set the unsaved flag and
 * enable Save. Save and the close prompt write that same list back to a file chosen by the same
 * rule. The other toolbar buttons open helper dialogs on the grid's data or view.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;


namespace CyneTra.ModelModule;

/// <summary>
/// Grid editor for one twin set file. It keeps an unsaved-changes flag that drives the Save button
/// and the prompt on close.
/// </summary>
public class frmTwinSetEditor : Form
{
    /// <summary>
    /// Set type number. Loading, saving and titles read it as a water or sewer alternative type,
    /// and GetFocusedAssetID reads it as a WaterAssetType. It is passed unchanged to the file
    /// lookup, the asset selection and the registry node check.
    /// </summary>
    private int m_nType;
    /// <summary>
    /// ID of the set. Together with the type it picks the file, and it ends the window title.
    /// </summary>
    private string m_sTwinSetID;
    private GridControl gridReport;
    private GridView gridViewReport;
    private ToolStrip toolStrip1;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripButton btnZoom;
    private ToolStripButton btnGraphFrequency;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripButton btnSave;
    private ToolStripButton btnAllRecords;
    private ToolStripButton btnSelectedRecords;
    private ToolStripComboBox cmbAssetType;
    private ToolStripButton btnGraphDistribution;
    private ToolStripSeparator toolStripSeparator4;

    /// <summary>
    /// Set by cell edits and by the table editor, and cleared after loading and after a save that
    /// returns true. The close prompt appears only while it is true.
    /// </summary>
    private bool m_bDirty = false;
    /// <summary>
    /// Object returned by AlternativeInfo.ReadAlternative. It is bound as the grid's data source
    /// and passed unchanged to SaveAlternative, so what the grid shows is what gets saved.
    /// </summary>
    private object m_pAssetList = null;
    /// <summary>
    /// Replaced in Init by the registry's IsWater. It chooses between the water and sewer enums in
    /// every load, save and title branch.
    /// </summary>
    private bool m_bIsWater = true;
    /// <summary>
    /// Taken from Init's optional argument. When true, loading and saving use the Demand or Inflow
    /// alternative and ignore m_nType.
    /// </summary>
    private bool m_bIsDemand = false;
    private ToolStripButton btnCopy;
    private ToolStripDropDownButton btnEdit;
    private ToolStripMenuItem mnuInflowDirect;
    private ToolStripMenuItem mnuInflowDWF;
    private ToolStripMenuItem mnuInflowRDII;
    private ToolStripSplitButton btnBulkEditing;
    private ToolStripMenuItem mnuFieldCalculator;
    private IContainer components = null;

    // 傳回剪貼簿中的文字
    private string ClipboardData
    {
        // No clipboard object and non-text content both give an empty string. The paste splits
        // that into no lines and stops.
        get
        {
            var obj = Clipboard.GetDataObject();
            if (obj == null)
            {
                return "";
            }

            // Clipboard content that is not text counts as empty, so the paste does nothing.
            return obj.GetDataPresent(DataFormats.Text) ? (string)obj.GetData(DataFormats.Text) : "";
        }
        set => Clipboard.SetDataObject(value);  // 可注入文字至剪貼簿
    }

    public frmTwinSetEditor()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns false and leaves the grid unchanged when the file is missing or the reader gives
    /// null. For example, a water demand set looks up the Demand alternative file for m_sTwinSetID,
    /// and a sewer demand set looks up the Inflow one.
    /// </summary>
    private bool SetDatasource()
    {
        string file = "";
        // A demand set is read from the water Demand file or the sewer Inflow file, whatever
        // m_nType is. SaveData picks its file the same way, so both places must stay in step.
        if (m_bIsDemand)
        {
            file = AssetService.GetInstance().GetAlternativeFile(m_bIsWater
                ? (int)WaterAlternativeType.Demand
                : (int)SewerAlternativeType.Inflow, m_sTwinSetID);
        }
        else
        {
            file = AssetService.GetInstance().GetAlternativeFile(m_nType, m_sTwinSetID);
        }

        // A missing file is reported and nothing is read.
        if (!System.IO.File.Exists(file))
        {
            ServiceModule.ShowMsg("Could not locate file " + file, MessageCategory.Logic);
            return false;
        }

        if (m_bIsWater)
        {
            if (m_bIsDemand)
                m_pAssetList = AlternativeInfo.ReadAlternative(WaterAlternativeType.Demand, file);
            else
                m_pAssetList = AlternativeInfo.ReadAlternative((WaterAlternativeType)m_nType, file);
        }
        else
        {
            if (m_bIsDemand)
                m_pAssetList = AlternativeInfo.ReadAlternative(SewerAlternativeType.Inflow, file);
            else
                m_pAssetList = AlternativeInfo.ReadAlternative((SewerAlternativeType)m_nType, file);
        }

        // A null list counts as an empty set, and the grid keeps its earlier data source.
        if (m_pAssetList == null)
        {
            ServiceModule.ShowMsg("The Twin Set is empty.", MessageCategory.Logic);
            return false;
        }

        gridReport.DataSource = m_pAssetList;

        // Columns are rebuilt from the newly bound list, so the hiding loop below works on this
        // set's columns and not on earlier ones.
        gridViewReport.PopulateColumns();
        // Columns from index 3 on are hidden when read-only, so the first three columns always
        // stay visible even if read-only. Read-only columns in later positions are hidden.
        for (int i = 3; i < gridViewReport.Columns.Count; i++)
        {
            if (gridViewReport.Columns[i].ReadOnly)
            {
                gridViewReport.Columns[i].Visible = false;
            }
        }

        // Auto width is turned off so the best-fit widths stay and the grid scrolls sideways
        // instead of squeezing columns.
        gridViewReport.OptionsView.ColumnAutoWidth = false;
        // Widths are fit to the loaded rows after the hidden columns are set.
        gridViewReport.BestFitColumns();
        gridViewReport.RefreshData();
        return true;
    }

    private void gridViewReport_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
    {
    }

    /// <summary>
    /// Returns false only when the asset registry is missing. Init calls it after m_bIsWater is
    /// set, because the Edit Table visibility below depends on it.
    /// </summary>
    private bool InitControls()
    {
        AssetRegInfo reginfo = AssetService.GetInstance().AssetRegInfo;
        if (reginfo == null)
            return false;

        gridViewReport.OptionsView.ShowIndicator = true; // 顯示RowIndicator
        // Width in pixels, wide enough for the 1-based row numbers that
        // gridView_CustomDrawRowIndicator draws.
        gridViewReport.IndicatorWidth = 60;
        gridViewReport.OptionsSelection.MultiSelect = true;
        // Cell selection lets the user select rectangular blocks of cells, which fits the
        // rows-by-tabs layout the paste reads.
        gridViewReport.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
        // Normal copies leave out column headers, so pasted blocks contain only cell values.
        gridViewReport.OptionsClipboard.CopyColumnHeaders = DevExpress.Utils.DefaultBoolean.False;

        // The key hook on the grid control lets Ctrl+V be caught and marked handled below, so the
        // grid's own key handling does not run for it.
        gridReport.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
        gridViewReport.CustomDrawRowIndicator += new RowIndicatorCustomDrawEventHandler(gridView_CustomDrawRowIndicator);
        // The inflow table menu shows only for sewer sets whose type is a node.
        btnEdit.Visible = (!m_bIsWater && reginfo.IsNode(m_nType));
        return true;
    }

    private void gridView_CustomDrawRowIndicator(object sender, RowIndicatorCustomDrawEventArgs e)
    {
        if (e.Info.IsRowIndicator && e.RowHandle >= 0)
        {
            // Row handles start at 0, while the indicator shows numbers starting at 1. For
            // example, handle 0 shows "1". Negative handles keep their default text.
            int index = e.RowHandle + 1;
            e.Info.DisplayText = index.ToString();
        }
    }

    // 檢查快速鍵
    private void grid_ProcessGridKey(object sender, KeyEventArgs e)
    {
        try
        {
            // Control-V(貼上)鍵的檢查
            if (e.Control && e.KeyCode == Keys.V)
            {
                // 從Clipboard中切割帶來的資料(依行切割)
                string[] splitstring = ClipboardData.Split(new char[] { '\r', '\n' },
                    StringSplitOptions.RemoveEmptyEntries);

                // With nothing to paste, the key is not marked handled, so the grid still gets its
                // normal Ctrl+V.
                if (splitstring.Length < 1) return;

                // Pasting starts at the focused row, one clipboard line per row. For example, with
                // row handle 5 focused, three lines fill rows 5, 6 and 7.
                int rowhandle = gridViewReport.FocusedRowHandle; // 從第一行開始貼,也就是貼到目前指到的那行
                foreach (string text in splitstring)
                {
                    // 進行一行(Row)的資料帶入
                    AddRow(text, rowhandle++);

                    // 如果已經超過我最後一行,就跳出了.
                    if (!gridViewReport.IsValidRowHandle(rowhandle))
                    {
                        break;
                    }
                }

                // 把 Control-V 鍵變成靜音，以免發出通知聲音
                e.SuppressKeyPress = true;

                // 確定將此事件傳遞給基底
                e.Handled = true;
            }
        }
        catch
        {
        }
    }

    // 將剪貼簿中的文字加入gv中
    private void AddRow(string data, int rowhandle)
    {
        if (data == string.Empty) return;

        // 從Clipboard中切割帶來的資料(依Tab切割)每一個(column)
        string[] strValue = data.Split('\t');

        // Fields go into visible columns starting at the focused column.
        int i = gridViewReport.FocusedColumn.VisibleIndex;
        // 設定資料到grid中
        for (int k = 0; k < strValue.Length; k++)
        {
            // Fields past the last visible column are dropped. For example, with the focused
            // column at visible index 4 of 10, only 6 of 8 fields are written.
            if (i + k >= gridViewReport.VisibleColumns.Count)
                break;

            // Clipboard text is written as a string, and each write raises CellValueChanged, so a
            // paste marks the set as unsaved.
            gridViewReport.SetRowCellValue(rowhandle, gridViewReport.VisibleColumns[i + k], strValue[k]);
        }
    }

    /// <summary>
    /// Loads the set, then builds the title. The title uses the enum value's name for ordinary
    /// sets, or the fixed word Demand or Inflow for demand sets.
    /// </summary>
    private bool ReadData()
    {
        SetDatasource();
        if (m_bIsWater)
        {
            if (m_bIsDemand)
                Text = "Twin Attributes - Demand Twin Set - " + m_sTwinSetID;
            else
                Text = "Twin Attributes - " + ((WaterAlternativeType)m_nType) + " Twin Set - " + m_sTwinSetID;
        }
        else
        {
            if (m_bIsDemand)
                Text = "Twin Attributes - Inflow Twin Set - " + m_sTwinSetID;
            else
                Text = "Twin Attributes - " + ((SewerAlternativeType)m_nType) + " Twin Set - " + m_sTwinSetID;
        }

        return true;
    }

    /// <summary>
    /// Chooses the file exactly as SetDatasource does, so a set is written back to the file it was
    /// read from. It returns true once the SaveAlternative call returns.
    /// </summary>
    private bool SaveData()
    {
        string file = "";
        if (m_bIsDemand)
            file = AssetService.GetInstance().GetAlternativeFile(m_bIsWater
                ? (int)WaterAlternativeType.Demand
                : (int)SewerAlternativeType.Inflow, m_sTwinSetID);
        else
            file = AssetService.GetInstance().GetAlternativeFile(m_nType, m_sTwinSetID);
        // Only an empty path stops the save. The file does not need to exist already.
        if (string.IsNullOrEmpty(file))
            return false;

        if (m_bIsWater)
        {
            if (m_bIsDemand)
                AlternativeInfo.SaveAlternative(WaterAlternativeType.Demand, m_pAssetList, file);
            else
                AlternativeInfo.SaveAlternative((WaterAlternativeType)m_nType, m_pAssetList, file);
        }
        else
        {
            if (m_bIsDemand)
                AlternativeInfo.SaveAlternative(SewerAlternativeType.Inflow, m_pAssetList, file);
            else
                AlternativeInfo.SaveAlternative((SewerAlternativeType)m_nType, m_pAssetList, file);
        }

        return true;
    }

    private bool m_bInit = false;

    /// <summary>
    /// This must run before the form is shown. nType is read as a water or sewer type, depending on
    /// the asset registry. It returns false if the registry, controls or data cannot be set up.
    /// </summary>
    public bool Init(int nType, string sID, bool bIsDemand = false)
    {
        m_bInit = true;
        this.m_nType = nType;
        this.m_sTwinSetID = sID;
        AssetRegInfo reginfo = AssetService.GetInstance().AssetRegInfo;
        if (reginfo == null)
            return false;

        // Water or sewer comes from the registry and not from the caller, so the same nType can
        // mean different alternative types in different models.
        m_bIsWater = reginfo.IsWater();
        m_bIsDemand = bIsDemand;
        // Controls are set up before the data is read, so grid options and handlers are in place
        // before rows are bound.
        if (!InitControls())
            return false;

        if (!ReadData())
            return false;

        m_bInit = false;
        // A newly loaded set starts with no unsaved changes. Save becomes enabled only after an
        // edit.
        m_bDirty = false;
        btnSave.Enabled = false;
        return true;
    }

    /// <summary>
    /// Casts the focused row to the class that matches the type. The bound rows must therefore be
    /// of that class, or the cast throws InvalidCastException.
    /// </summary>
    private string GetFocusedAssetID()
    {
        if (gridViewReport.GetFocusedRow() == null) return "";

        string sID = "";
        // Sewer sets give an empty ID, since their rows are not water asset classes.
        if (!m_bIsWater)
            return "";

        // m_nType is read as a WaterAssetType here. Any type not listed below gives an empty ID.
        switch ((WaterAssetType)m_nType)
        {
            case WaterAssetType.Node:
                // In demand sets the node rows are Demand objects, not Junctions.
                if (m_bIsDemand)
                {
                    Demand pDemand = (Demand)gridViewReport.GetFocusedRow();
                    if (pDemand != null)
                        sID = pDemand.AssetId;
                }
                else
                {
                    Junction pJunction = (Junction)gridViewReport.GetFocusedRow();
                    if (pJunction != null)
                        sID = pJunction.AssetId;
                }

                break;
            case WaterAssetType.Tank:
                Tank pTank = (Tank)gridViewReport.GetFocusedRow();
                if (pTank != null)
                    sID = pTank.AssetId;

                break;
            case WaterAssetType.Reservoir:
                Reservoir pReservoir = (Reservoir)gridViewReport.GetFocusedRow();
                if (pReservoir != null)
                    sID = pReservoir.AssetId;

                break;
            case WaterAssetType.Pump:
                Pump pPump = (Pump)gridViewReport.GetFocusedRow();
                if (pPump != null)
                    sID = pPump.AssetId;

                break;
            case WaterAssetType.Valve:
                Valve pValve = (Valve)gridViewReport.GetFocusedRow();
                if (pValve != null)
                    sID = pValve.AssetId;

                break;
            case WaterAssetType.Pipe:
                Pipe pPipe = (Pipe)gridViewReport.GetFocusedRow();
                if (pPipe != null)
                    sID = pPipe.AssetId;

                break;
        }

        if (string.IsNullOrEmpty(sID))
            return "";

        return sID;
    }

    /// <summary>
    /// Selects the focused asset by type and ID, and loads its data into the property window only
    /// if a feature comes back. Sewer sets give an empty ID, so nothing happens for them.
    /// </summary>
    private async void btnZoom_ClickAsync(object sender, EventArgs e)
    {
        if (gridViewReport.GetFocusedRow() == null) return;

        string sID = GetFocusedAssetID();
        if (string.IsNullOrEmpty(sID)) return;

        var pFeature = await CyneTra.AssetModule.AssetModule.SelectAssetByID(m_nType, sID, true, true);
        if (pFeature != null)
        {
            await CyneTra.AssetModule.DocWinProperty.Instance.ReadAssetData(pFeature, null);
        }
    }

    /// <summary>
    /// Save stays enabled if saving fails.
    /// </summary>
    private void btnSave_Click(object sender, EventArgs e)
    {
        // The flag and button change only when SaveData returns true.
        if (SaveData())
        {
            m_bDirty = false;
            btnSave.Enabled = false;
        }
    }

    private void btnAllRecords_Click(object sender, EventArgs e)
    {
    }

    private void btnSelectedRecords_Click(object sender, EventArgs e)
    {
    }

    private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Opens the frequency graph on the grid's current data source. The distribution handler below
    /// differs only in passing true as the second Init argument. Both buttons start hidden in
    /// InitializeComponent.
    /// </summary>
    private void btnGraph_Click(object sender, EventArgs e)
    {
        CyneTra.AssetModule.frmAssetGraphFrequency frmGraphFrequency = new CyneTra.AssetModule.frmAssetGraphFrequency();
        if (frmGraphFrequency.Init(gridViewReport.DataSource, false, true))
        {
            frmGraphFrequency.ShowDialog(this);
        }
    }

    private void btnGraphDistribution_Click(object sender, EventArgs e)
    {
        CyneTra.AssetModule.frmAssetGraphFrequency frmGraphFrequency = new CyneTra.AssetModule.frmAssetGraphFrequency();
        if (frmGraphFrequency.Init(gridViewReport.DataSource, true, true))
        {
            frmGraphFrequency.ShowDialog(this);
        }
    }

    private void btnCopy_Click(object sender, EventArgs e)
    {
        // Column headers are copied only by this button. The setting goes back to False
        // afterwards, so other copies leave headers out. SelectAll leaves every cell selected.
        gridViewReport.OptionsSelection.MultiSelect = true;
        gridViewReport.OptionsClipboard.CopyColumnHeaders = DevExpress.Utils.DefaultBoolean.True;
        gridViewReport.SelectAll();
        gridViewReport.CopyToClipboard();
        gridViewReport.OptionsClipboard.CopyColumnHeaders = DevExpress.Utils.DefaultBoolean.False;
    }

    /// <summary>
    /// With no unsaved changes the form closes without asking.
    /// </summary>
    private void frmTwinSetEditor_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (!m_bDirty)
            return;

        // Yes saves and then closes, No closes without saving, and Cancel keeps the form open.
        DialogResult response = MessageBox.Show("Do you want to save the twin set to DB?", "Twin Sets", MessageBoxButtons.YesNoCancel);
        if (response == DialogResult.Yes)
        {
            SaveData();
        }
        else if (response == DialogResult.Cancel)
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Raised both for user edits and for each SetRowCellValue call made by a paste.
    /// </summary>
    private void gridViewReport_CellValueChanged(object sender, CellValueChangedEventArgs e)
    {
        m_bDirty = true;
        btnSave.Enabled = true;
    }

    /// <summary>
    /// Does nothing when no data is bound or when the table form's Init fails. This is the only
    /// place that also sets the asset service's IsDigitalTwinDirty.
    /// </summary>
    private void EditTable(EditTableType nTableType)
    {
        if (gridReport.DataSource == null) return;

        var frm = new CyneTra.AssetModule.frmEditTable();
        if (!frm.Init(nTableType, gridReport.DataSource))
            return;

        frm.ShowDialog(this);
        // Closing the table editor marks the set, and the asset service, as changed, whether or
        // not anything was edited.
        m_bDirty = true;
        btnSave.Enabled = true;
        AssetService.GetInstance().IsDigitalTwinDirty = true;
    }

    /// <summary>
    /// The three inflow menu items differ only in the EditTableType they pass to EditTable. The
    /// menu is shown only for sewer node sets, as set in InitControls.
    /// </summary>
    private void mnuInflowDirect_Click(object sender, EventArgs e)
    {
        EditTable(EditTableType.InflowsDirect);
    }

    private void mnuInflowDWF_Click(object sender, EventArgs e)
    {
        EditTable(EditTableType.InflowsDWF);
    }

    private void mnuInflowRDII_Click(object sender, EventArgs e)
    {
        EditTable(EditTableType.InflowsRDII);
    }

    /// <summary>
    /// Passes the grid view itself to the bulk editing form. Unlike EditTable, this handler does
    /// not set the unsaved flag.
    /// </summary>
    private void btnBulkEditing_ButtonClick(object sender, EventArgs e)
    {
        CyneTra.AssetModule.Utl.frmBulkEditing frm = new CyneTra.AssetModule.Utl.frmBulkEditing();
        if (!frm.Init(gridViewReport))
            return;

        frm.ShowDialog(this);
    }

    /// <summary>
    /// Passes the grid view to the field calculator and, like bulk editing, does not set the
    /// unsaved flag itself.
    /// </summary>
    private void mnuFieldCalculator_Click(object sender, EventArgs e)
    {
        CyneTra.AssetModule.Utl.frmFieldCalculator frm = new CyneTra.AssetModule.Utl.frmFieldCalculator();
        if (!frm.Init(gridViewReport))
            return;

        frm.ShowDialog(this);
    }

    /// <summary>
    /// components is never assigned, so it stays null and this call releases only what base.Dispose
    /// disposes, such as the child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the docked grid and tool strip and wires the click handlers, CellValueChanged and
    /// FormClosing. The key and row-indicator handlers are added later in InitControls. The combo
    /// box, graph buttons, one separator and the record buttons start hidden. Adding the grid
    /// before the tool strip lets the strip take the top edge while the Fill-docked grid fills the
    /// rest.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(frmTwinSetEditor));
        gridReport = new GridControl();
        gridViewReport = new GridView();
        toolStrip1 = new ToolStrip();
        cmbAssetType = new ToolStripComboBox();
        btnSave = new ToolStripButton();
        btnCopy = new ToolStripButton();
        toolStripSeparator1 = new ToolStripSeparator();
        btnZoom = new ToolStripButton();
        btnGraphDistribution = new ToolStripButton();
        btnGraphFrequency = new ToolStripButton();
        toolStripSeparator4 = new ToolStripSeparator();
        btnAllRecords = new ToolStripButton();
        btnSelectedRecords = new ToolStripButton();
        toolStripSeparator2 = new ToolStripSeparator();
        btnEdit = new ToolStripDropDownButton();
        mnuInflowDirect = new ToolStripMenuItem();
        mnuInflowDWF = new ToolStripMenuItem();
        mnuInflowRDII = new ToolStripMenuItem();
        btnBulkEditing = new ToolStripSplitButton();
        mnuFieldCalculator = new ToolStripMenuItem();
        ((ISupportInitialize)gridReport).BeginInit();
        ((ISupportInitialize)gridViewReport).BeginInit();
        toolStrip1.SuspendLayout();
        SuspendLayout();
        // 
        // gridReport
        // 
        gridReport.Dock = DockStyle.Fill;
        gridReport.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
        gridReport.Location = new System.Drawing.Point(10, 27);
        gridReport.MainView = gridViewReport;
        gridReport.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
        gridReport.Name = "gridReport";
        gridReport.Size = new System.Drawing.Size(1108, 553);
        gridReport.TabIndex = 20;
        gridReport.ViewCollection.AddRange(new BaseView[] { gridViewReport });
        // 
        // gridViewReport
        // 
        gridViewReport.DetailHeight = 437;
        gridViewReport.GridControl = gridReport;
        gridViewReport.Name = "gridViewReport";
        gridViewReport.CellValueChanged += new CellValueChangedEventHandler(gridViewReport_CellValueChanged);
        // 
        // toolStrip1
        // 
        toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
        toolStrip1.Items.AddRange(new ToolStripItem[]
        {
            cmbAssetType, btnSave, btnCopy, toolStripSeparator1, btnZoom, btnGraphDistribution, btnGraphFrequency,
            toolStripSeparator4, btnAllRecords, btnSelectedRecords, toolStripSeparator2, btnEdit, btnBulkEditing
        });
        toolStrip1.Location = new System.Drawing.Point(10, 0);
        toolStrip1.Name = "toolStrip1";
        toolStrip1.Size = new System.Drawing.Size(1108, 27);
        toolStrip1.TabIndex = 22;
        toolStrip1.Text = "toolStrip1";
        // 
        // cmbAssetType
        // 
        cmbAssetType.Name = "cmbAssetType";
        cmbAssetType.Size = new System.Drawing.Size(121, 28);
        cmbAssetType.Visible = false;
        cmbAssetType.SelectedIndexChanged += new EventHandler(cmbAssetType_SelectedIndexChanged);
        // 
        // btnSave
        // 
        btnSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnSave.Image = (System.Drawing.Image)resources.GetObject("btnSave.Image");
        btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnSave.Name = "btnSave";
        btnSave.Size = new System.Drawing.Size(29, 24);
        btnSave.Text = "Save";
        btnSave.ToolTipText = "Save Data";
        btnSave.Click += new EventHandler(btnSave_Click);
        // 
        // btnCopy
        // 
        btnCopy.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnCopy.Image = (System.Drawing.Image)resources.GetObject("btnCopy.Image");
        btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnCopy.Name = "btnCopy";
        btnCopy.Size = new System.Drawing.Size(29, 24);
        btnCopy.Text = "Copy";
        btnCopy.Click += new EventHandler(btnCopy_Click);
        // 
        // toolStripSeparator1
        // 
        toolStripSeparator1.Name = "toolStripSeparator1";
        toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
        // 
        // btnZoom
        // 
        btnZoom.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnZoom.Image = (System.Drawing.Image)resources.GetObject("btnZoom.Image");
        btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnZoom.Name = "btnZoom";
        btnZoom.Size = new System.Drawing.Size(29, 24);
        btnZoom.Text = "Zoom";
        btnZoom.Click += new EventHandler(btnZoom_ClickAsync);
        // 
        // btnGraphDistribution
        // 
        btnGraphDistribution.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnGraphDistribution.Image = (System.Drawing.Image)resources.GetObject("btnGraphDistribution.Image");
        btnGraphDistribution.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnGraphDistribution.Name = "btnGraphDistribution";
        btnGraphDistribution.Size = new System.Drawing.Size(29, 24);
        btnGraphDistribution.Text = "Distribution Graph";
        btnGraphDistribution.Visible = false;
        btnGraphDistribution.Click += new EventHandler(btnGraphDistribution_Click);
        // 
        // btnGraphFrequency
        // 
        btnGraphFrequency.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnGraphFrequency.Image = (System.Drawing.Image)resources.GetObject("btnGraphFrequency.Image");
        btnGraphFrequency.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnGraphFrequency.Name = "btnGraphFrequency";
        btnGraphFrequency.Size = new System.Drawing.Size(29, 24);
        btnGraphFrequency.Text = "Graph";
        btnGraphFrequency.ToolTipText = "Frequency Graph";
        btnGraphFrequency.Visible = false;
        btnGraphFrequency.Click += new EventHandler(btnGraph_Click);
        // 
        // toolStripSeparator4
        // 
        toolStripSeparator4.Name = "toolStripSeparator4";
        toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
        toolStripSeparator4.Visible = false;
        // 
        // btnAllRecords
        // 
        btnAllRecords.Image = (System.Drawing.Image)resources.GetObject("btnAllRecords.Image");
        btnAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnAllRecords.Name = "btnAllRecords";
        btnAllRecords.Size = new System.Drawing.Size(108, 24);
        btnAllRecords.Text = "All Records";
        btnAllRecords.ToolTipText = "Show all records";
        btnAllRecords.Visible = false;
        btnAllRecords.Click += new EventHandler(btnAllRecords_Click);
        // 
        // btnSelectedRecords
        // 
        btnSelectedRecords.Image = (System.Drawing.Image)resources.GetObject("btnSelectedRecords.Image");
        btnSelectedRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnSelectedRecords.Name = "btnSelectedRecords";
        btnSelectedRecords.Size = new System.Drawing.Size(147, 24);
        btnSelectedRecords.Text = "Selected Records";
        btnSelectedRecords.ToolTipText = "Show selected records";
        btnSelectedRecords.Visible = false;
        btnSelectedRecords.Click += new EventHandler(btnSelectedRecords_Click);
        // 
        // toolStripSeparator2
        // 
        toolStripSeparator2.Name = "toolStripSeparator2";
        toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
        // 
        // btnEdit
        // 
        btnEdit.DisplayStyle = ToolStripItemDisplayStyle.Text;
        btnEdit.DropDownItems.AddRange(new ToolStripItem[] { mnuInflowDirect, mnuInflowDWF, mnuInflowRDII });
        btnEdit.Image = (System.Drawing.Image)resources.GetObject("btnEdit.Image");
        btnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnEdit.Name = "btnEdit";
        btnEdit.Size = new System.Drawing.Size(88, 24);
        btnEdit.Text = "Edit Table";
        // 
        // mnuInflowDirect
        // 
        mnuInflowDirect.Name = "mnuInflowDirect";
        mnuInflowDirect.Size = new System.Drawing.Size(187, 26);
        mnuInflowDirect.Text = "Inflow - Direct";
        mnuInflowDirect.Click += new EventHandler(mnuInflowDirect_Click);
        // 
        // mnuInflowDWF
        // 
        mnuInflowDWF.Name = "mnuInflowDWF";
        mnuInflowDWF.Size = new System.Drawing.Size(187, 26);
        mnuInflowDWF.Text = "Inflow - DWF";
        mnuInflowDWF.Click += new EventHandler(mnuInflowDWF_Click);
        // 
        // mnuInflowRDII
        // 
        mnuInflowRDII.Name = "mnuInflowRDII";
        mnuInflowRDII.Size = new System.Drawing.Size(187, 26);
        mnuInflowRDII.Text = "Inflow - RDII";
        mnuInflowRDII.Click += new EventHandler(mnuInflowRDII_Click);
        // 
        // btnBulkEditing
        // 
        btnBulkEditing.DropDownItems.AddRange(new ToolStripItem[] { mnuFieldCalculator });
        btnBulkEditing.Image = (System.Drawing.Image)resources.GetObject("btnBulkEditing.Image");
        btnBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
        btnBulkEditing.Name = "btnBulkEditing";
        btnBulkEditing.Size = new System.Drawing.Size(127, 24);
        btnBulkEditing.Text = "Bulk Editing";
        btnBulkEditing.ButtonClick += new EventHandler(btnBulkEditing_ButtonClick);
        // 
        // mnuFieldCalculator
        // 
        mnuFieldCalculator.Image = (System.Drawing.Image)resources.GetObject("mnuFieldCalculator.Image");
        mnuFieldCalculator.Name = "mnuFieldCalculator";
        mnuFieldCalculator.Size = new System.Drawing.Size(195, 26);
        mnuFieldCalculator.Text = "Field Calculator";
        mnuFieldCalculator.Click += new EventHandler(mnuFieldCalculator_Click);
        // 
        // frmTwinSetEditor
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(1128, 592);
        Controls.Add(gridReport);
        Controls.Add(toolStrip1);
        Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
        Name = "frmTwinSetEditor";
        Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
        StartPosition = FormStartPosition.CenterParent;
        Text = "Report";
        FormClosing += new FormClosingEventHandler(frmTwinSetEditor_FormClosing);
        ((ISupportInitialize)gridReport).EndInit();
        ((ISupportInitialize)gridViewReport).EndInit();
        toolStrip1.ResumeLayout(false);
        toolStrip1.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
