/*
 * Shows one table of model records in an editable DevExpress grid and writes the edits back to the
 * caller's data. Init turns the data it is given into a bound row list, chosen by EditTableType,
 * and sets the title and which toolbar buttons show. Grid edits, pasting, Add, Delete, Clear and
 * Rows mark the form dirty and enable Save. SaveData passes the row list back through each record
 * type's own SaveData, either from the Save button or from the prompt shown on closing. For timed
 * simple controls, two zoom buttons look up the focused row's link or node in the water model and
 * select that asset on the map.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using CyneTra.Core.Water;
using CyneTra.AssetModule.Utl;
using UIArmor;
using ArcGIS.Core.Geometry;

namespace CyneTra.AssetModule
{
	/// <summary>
	/// Every toolbar handler depends on the fields that Init sets, so Init has to succeed before
	/// the form is shown.
	/// </summary>
	public class frmEditTable : Form
	{

		/// <summary>
		/// The caller's data exactly as it was passed to Init, which SaveData later hands back to
		/// the record type's SaveData.
		/// </summary>
		private object m_pList;
		/// <summary>
		/// The list bound to the grid. For header tables and timed controls it is the caller's own
		/// object, and for the other types it is a list built by GetList. Its runtime type decides
		/// which branch Add, Delete, Clear and Rows take.
		/// </summary>
		private object m_pRecList;
		/// <summary>
		/// Set by every edit and cleared only by Init or a successful Save click. The close prompt
		/// reads it.
		/// </summary>
		private bool m_bDirty = false;
		private EditTableType m_nTableType;
		/// <summary>
		/// Cleared for header, details and timed-control tables, which hides Rows, Add, Delete and
		/// Clear.
		/// </summary>
		private bool m_bAppendable = true;
		/// <summary>
		/// Cleared for the tables whose grid is bound straight to the caller's objects, where cell
		/// edits change those objects at once. It also suppresses the close prompt.
		/// </summary>
		private bool m_bSaveButton = true;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton btnRows;
		private System.Windows.Forms.ToolStripButton btnAdd;
		private System.Windows.Forms.ToolStripButton btnDelete;
		private System.Windows.Forms.ToolStripButton btnClear;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private DevExpress.XtraGrid.GridControl gridControl1;
		private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
		private System.Windows.Forms.ToolStripButton btnSave;
		private System.Windows.Forms.ToolStripButton btnCopy;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton btnFieldStatistics;
		private System.Windows.Forms.ToolStripSplitButton btnBulkEditing;
		private System.Windows.Forms.ToolStripMenuItem mnuFieldCalculator;
		private System.Windows.Forms.ToolStripButton btnZoom;
		private System.Windows.Forms.ToolStripButton btnZoomNode;

		/// <summary>
		/// Returns the clipboard as text, or an empty string when the clipboard holds nothing or
		/// holds no text format.
		/// </summary>
		private string ClipboardData {

			get {
				IDataObject iData = Clipboard.GetDataObject();

				// Determines whether the data is in a format you can use.
				if (iData == null)
					return "";
				else
				{
					if (iData.GetDataPresent(DataFormats.Text))
						return (String)iData.GetData(DataFormats.Text);
				}

				return "";
			}

			set {
				Clipboard.SetDataObject(value);
			}

		}

		public frmEditTable()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns false when asset registration info is missing, when pData is null, or when no
		/// branch bound a data source. For the Infiltration, Groundwater and SoilStorage types,
		/// pData has to be a List&lt;Subcatchment&gt;, or the cast throws.
		/// </summary>
		public bool Init(EditTableType nTableType, object pData)
		{

			AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pAssetRegInfo == null) return false;

			if (pData == null) return false;

			m_pList = pData;
			m_nTableType = nTableType;


			if (nTableType == EditTableType.InflowsDirect)
			{
				m_pRecList = InflowDirectRecord.GetList(pData);
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Inflows - Direct";
			}
			else if (nTableType == EditTableType.InflowsDWF)
			{
				m_pRecList = InflowDWFRecord.GetList(pData);
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Inflows - DWF";
			}
			else if (nTableType == EditTableType.InflowsRDII)
			{
				m_pRecList = InflowRDIIRecord.GetList(pData);
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Inflows - RDII";
			}
			else if (nTableType == EditTableType.Infiltration)
			{
				m_pRecList = InfiltrationRecord.GetList((List<Subcatchment>)pData);
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Infiltration";
			}
			else if (nTableType == EditTableType.Groundwater)
			{
				m_pRecList = GroundwaterRecord.GetList((List<Subcatchment>)pData);
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Groundwater";
			}
			else if (nTableType == EditTableType.SoilStorage)
			{
				m_pRecList = SoilStorageRecord.GetList((List<Subcatchment>)pData);
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Soil Storage";
			}
			else if (nTableType == EditTableType.SimpleControlsTimed)
			{
				// The grid is bound to the caller's list directly, so there is no separate row
				// list to write back.
				m_pRecList = pData;
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Simple Controls";
				m_bAppendable = false;
				m_bSaveButton = false;
			}
			else if (nTableType == EditTableType.PatternsHeaders)
			{
				m_pRecList = pData;
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Patterns - Header";
				m_bAppendable = false;
				m_bSaveButton = false;
			}
			else if (nTableType == EditTableType.PatternsDetails)
			{
				// Whether Water or SWMM pattern records are used depends on IsWater. SaveData
				// makes the same check, and the two have to pick the same type.
				if (pAssetRegInfo.IsWater())
					m_pRecList = CyneTra.Core.Water.PatternDataRec.GetList((List<CyneTra.Core.Water.Pattern>)pData);
				else
					m_pRecList = CyneTra.Editor.SWMM.PatternDataRec.GetList((List<CyneTra.Editor.SWMM.Pattern>)pData);
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Patterns - Details";
				// Details tables keep Save, because their rows are built copies that have to be
				// written back, but they cannot add or remove rows.
				m_bAppendable = false;
			}
			else if (nTableType == EditTableType.UHHeader)
			{
				m_pRecList = pData;
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Unit Hydrograph - Header";
				m_bAppendable = false;
				m_bSaveButton = false;
			}
			else if (nTableType == EditTableType.UHDetails)
			{
				m_pRecList = UHDataRec.GetList((List<UHGroup>)pData);
				gridControl1.DataSource = m_pRecList;
				this.Text = "Edit Table - Unit Hydrograph - Details";
				m_bAppendable = false;
			}
			
			// DataSource stays null when nTableType matched none of the branches.
			if (gridControl1.DataSource == null) return false;

			// Set the grid view's properties
			gridView1.OptionsView.ShowIndicator = true;
			// Wide enough to hold the row numbers drawn by gridView_CustomDrawRowIndicator.
			gridView1.IndicatorWidth = 60;

            gridView1.OptionsSelection.MultiSelect = true;
            // Cell selection lets the user mark blocks of cells rather than whole rows.
            gridView1.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;

            // Plain Ctrl+C copies values only; btnCopy_Click turns headers on just for its own
            // copy.
            gridView1.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.OptionsCustomization.AllowSort = true;
            gridView1.OptionsView.ColumnAutoWidth = false;           
            gridView1.CustomDrawRowIndicator += gridView_CustomDrawRowIndicator;
            gridView1.BestFitColumns();

            // Catches Ctrl+V so that tab-separated text pastes across several cells and rows.
            gridControl1.ProcessGridKey += gridControl1_ProcessGridKey;

			// Binding is not an edit, so the form starts clean with Save disabled.
			m_bDirty = false;
			btnSave.Enabled = false;

			btnRows.Visible = m_bAppendable;
			btnAdd.Visible = m_bAppendable;
			btnDelete.Visible = m_bAppendable;
			btnClear.Visible = m_bAppendable;

			btnSave.Visible = m_bSaveButton;
			// The zoom buttons are shown only for timed controls, the only table whose rows the
			// zoom handlers cast to Control.
			btnZoom.Visible = nTableType == EditTableType.SimpleControlsTimed;
			btnZoomNode.Visible = nTableType == EditTableType.SimpleControlsTimed;

			return true;
		}

		/// <summary>
		/// Numbers the data rows starting at 1, so row handle 0 shows "1". Negative handles are
		/// skipped.
		/// </summary>
		private void gridView_CustomDrawRowIndicator(object sender, DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventArgs e)
		{
			if (e.Info.IsRowIndicator && e.RowHandle >= 0)
			{
				e.Info.DisplayText = (e.RowHandle + 1).ToString();
			}
		}

		/// <summary>
		/// Each clipboard line is written into successive rows, starting at the focused row. Empty
		/// entries are dropped, so a CRLF pair counts as one break. Pasting never adds rows. For
		/// example, three lines pasted at handle 8 of a 10-row grid fill handles 8 and 9, then stop
		/// because handle 10 is not valid. Any exception is swallowed, and the key is then left
		/// unmarked as handled.
		/// </summary>
		private void gridControl1_ProcessGridKey(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Control && e.KeyCode == Keys.V)
				{
					string[] sRows = this.ClipboardData.Split(new[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
					if (sRows.Length < 1) return;
					int nRowHandle = gridView1.FocusedRowHandle;
					foreach (string sRow in sRows)
					{
						this.AddRow(sRow, nRowHandle++);
						if (!gridView1.IsValidRowHandle(nRowHandle))
						{
							break;
						}
					}
					// Marking the key handled stops the grid from running its own paste for the
					// same keypress.
					e.SuppressKeyPress = true;
					e.Handled = true;
				}
			}
			catch { }

		}

		/// <summary>
		/// Fills existing cells in one row and never creates a row. Tab-separated values go into
		/// visible columns starting at the focused column's visible index. For example, "a\tb\tc"
		/// pasted at visible index 2 of 4 puts a and b in columns 2 and 3 and drops c. Values are
		/// passed in as strings.
		/// </summary>
		void AddRow(string data, int rowHandle)
		{
			if (data == string.Empty) return;
			String[] cols = data.Split('\t');

			int col = gridView1.FocusedColumn.VisibleIndex;

			for(int i=0; i<cols.Length; i++)
			{
				if(col + i >= gridView1.VisibleColumns.Count) 
					return;

				gridView1.SetRowCellValue(rowHandle, gridView1.VisibleColumns[col + i], cols[i]);
			}
		}

		/// <summary>
		/// Appends a default record to whichever of the six record lists m_pRecList is. Any other
		/// list type gains nothing but is still marked dirty.
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			if (m_pRecList == null) return;

			if (m_pRecList is List<InflowDirectRecord>)
				((List<InflowDirectRecord>)m_pRecList).Add(new InflowDirectRecord());
			else if (m_pRecList is List<InflowDWFRecord>)
				((List<InflowDWFRecord>)m_pRecList).Add(new InflowDWFRecord());
			else if (m_pRecList is List<InflowRDIIRecord>)
				((List<InflowRDIIRecord>)m_pRecList).Add(new InflowRDIIRecord());
			else if (m_pRecList is List<InfiltrationRecord>)
				((List<InfiltrationRecord>)m_pRecList).Add(new InfiltrationRecord());
			else if (m_pRecList is List<GroundwaterRecord>)
				((List<GroundwaterRecord>)m_pRecList).Add(new GroundwaterRecord());
			else if (m_pRecList is List<SoilStorageRecord>)
				((List<SoilStorageRecord>)m_pRecList).Add(new SoilStorageRecord());

			m_bDirty = true;
			this.btnSave.Enabled = true;
            // A plain List<T> sends no change notifications, so the grid has to be refreshed by
            // hand.
            gridView1.RefreshData();
		}

		/// <summary>
		/// Removes only the focused record, matched by reference, even when several cells are
		/// selected. The form is marked dirty even if the row's type matched no branch.
		/// </summary>
		private void btnDelete_Click(object sender, EventArgs e)
		{
			if(gridView1.GetFocusedRow() == null)
				return;

            if (gridView1.GetFocusedRow() is InflowDirectRecord)
            {
                InflowDirectRecord pRecord = gridView1.GetFocusedRow() as InflowDirectRecord;
                if (pRecord == null) return;
                if (m_pRecList != null)
                {
                    ((List<InflowDirectRecord>)m_pRecList).Remove(pRecord);
                    gridView1.RefreshData();
                }
            }
            else if (gridView1.GetFocusedRow() is InflowDWFRecord)
            {
                InflowDWFRecord pRecord = gridView1.GetFocusedRow() as InflowDWFRecord;
                if (pRecord == null) return;
				if (m_pRecList != null)
				{
					((List<InflowDWFRecord>)m_pRecList).Remove(pRecord);
					gridView1.RefreshData();
				}
			}
            else if (gridView1.GetFocusedRow() is InflowRDIIRecord)
            {
                InflowRDIIRecord pRecord = gridView1.GetFocusedRow() as InflowRDIIRecord;
                if (pRecord == null) return;
                if (m_pRecList != null)
                {
                    ((List<InflowRDIIRecord>)m_pRecList).Remove(pRecord);
                    gridView1.RefreshData();
                }
            }
            else if (gridView1.GetFocusedRow() is InfiltrationRecord)
            {
                InfiltrationRecord pRecord = gridView1.GetFocusedRow() as InfiltrationRecord;
                if (pRecord == null) return;
                if (m_pRecList != null)
                {
                    ((List<InfiltrationRecord>)m_pRecList).Remove(pRecord);
                    gridView1.RefreshData();
                }
            }
            else if (gridView1.GetFocusedRow() is GroundwaterRecord)
            {
                GroundwaterRecord pRecord = gridView1.GetFocusedRow() as GroundwaterRecord;
                if (pRecord == null) return;
                if (m_pRecList != null)
                {
                    ((List<GroundwaterRecord>)m_pRecList).Remove(pRecord);
                    gridView1.RefreshData();
                }
            }
            else if (gridView1.GetFocusedRow() is SoilStorageRecord)
            {
                SoilStorageRecord pRecord = gridView1.GetFocusedRow() as SoilStorageRecord;
                if (pRecord == null) return;
                if (m_pRecList != null)
                {
                    ((List<SoilStorageRecord>)m_pRecList).Remove(pRecord);
                    gridView1.RefreshData();
                }
            }

			this.btnSave.Enabled = true;
			m_bDirty = true;
		}

		/// <summary>
		/// Empties the row list in place for the six record types, and leaves other list types
		/// untouched.
		/// </summary>
		private void btnClear_Click(object sender, EventArgs e)
		{
			if (m_pRecList == null) return;
			
			if (m_pRecList is List<InflowDirectRecord>)	((List<InflowDirectRecord>)m_pRecList).Clear();
			else if (m_pRecList is List<InflowDWFRecord>) ((List<InflowDWFRecord>)m_pRecList).Clear();
			else if (m_pRecList is List<InflowRDIIRecord>) ((List<InflowRDIIRecord>)m_pRecList).Clear();
			else if (m_pRecList is List<InfiltrationRecord>) ((List<InfiltrationRecord>)m_pRecList).Clear();
			else if (m_pRecList is List<GroundwaterRecord>) ((List<GroundwaterRecord>)m_pRecList).Clear();
			else if (m_pRecList is List<SoilStorageRecord>) ((List<SoilStorageRecord>)m_pRecList).Clear();
			

			gridView1.RefreshData();

			this.btnSave.Enabled = true;
			m_bDirty = true;
		}

		/// <summary>
		/// Resizes the row list to the number entered, trimming from the end or appending default
		/// records. For example, with 7 rows, entering 4 removes indices 6, 5 and 4, and entering
		/// 10 adds 3 rows. Entering the current count returns without marking the form dirty.
		/// </summary>
		private void btnRows_Click(object sender, EventArgs e)
		{
			if (m_pRecList == null) return;

			string sCount = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "10");
			// The InputBox returns an empty string when cancelled, so cancelling ends here.
			if (string.IsNullOrEmpty(sCount)) return;

			// Input that is not numeric becomes 0, so it is reported as invalid along with
			// negative numbers.
			int nCount = StringHandling.Str2Int(sCount, 0);
			if (nCount <= 0)
			{
				ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
				return;
			}

			switch (m_pRecList)
			{
				case List<InflowDirectRecord> iptDirect_List:
					var iptDirect_Count = iptDirect_List.Count;
					if (iptDirect_Count == nCount)
						return;
					else if (iptDirect_Count > nCount)
					{
						// Removing from the highest index downward keeps the lower indices valid
						// while the loop runs.
						for (var i = 0; i < iptDirect_Count - nCount; i += 1)
							iptDirect_List.RemoveAt(iptDirect_Count - i - 1);
					}
					else
					{
						for (var i = 0; i < nCount - iptDirect_Count; i += 1)
							iptDirect_List.Add(new InflowDirectRecord());
					}
					break;
				case List<InflowDWFRecord> iptDW_List:
					var iptDW_Count = iptDW_List.Count;
					if (iptDW_Count == nCount)
						return;
					else if (iptDW_Count > nCount)
					{
						for (var i = 0; i < iptDW_Count - nCount; i += 1)
							iptDW_List.RemoveAt(iptDW_Count - i - 1);
					}
					else
					{
						for (var i = 0; i < nCount - iptDW_Count; i += 1)
							iptDW_List.Add(new InflowDWFRecord());
					}
					break;
				case List<InflowRDIIRecord> iptRDII_List:
					var iptRDII_RDIICount = iptRDII_List.Count;
					if (iptRDII_RDIICount == nCount)
						return;
					else if (iptRDII_RDIICount > nCount)
					{
						for (var i = 0; i < iptRDII_RDIICount - nCount; i += 1)
							iptRDII_List.RemoveAt(iptRDII_RDIICount - i - 1);
					}
					else
					{
						for (var i = 0; i < nCount - iptRDII_RDIICount; i += 1)
							iptRDII_List.Add(new InflowRDIIRecord());
					}
					break;
				case List<InfiltrationRecord> infil_List:
					var infil_Count = infil_List.Count;
					if (infil_Count == nCount)
						return;
					else if (infil_Count > nCount)
					{
						for (var i = 0; i < infil_Count - nCount; i += 1)
							infil_List.RemoveAt(infil_Count - i - 1);
					}
					else
					{
						for (var i = 0; i < nCount - infil_Count; i += 1)
							infil_List.Add(new InfiltrationRecord());
					}
					break;
				case List<GroundwaterRecord> gw_List:
					var gw_Count = gw_List.Count;
					if (gw_Count == nCount)
						return;
					else if (gw_Count > nCount)
					{
						for (var i = 0; i < gw_Count - nCount; i += 1)
							gw_List.RemoveAt(gw_Count - i - 1);
					}
					else
					{
						for (var i = 0; i < nCount - gw_Count; i += 1)
							gw_List.Add(new GroundwaterRecord());
					}
					break;
				case List<SoilStorageRecord> ss_List:
					var ss_Count = ss_List.Count;
					if (ss_Count == nCount)
						return;
					else if (ss_Count > nCount)
					{
						for (var i = 0; i < ss_Count - nCount; i += 1)
							ss_List.RemoveAt(ss_Count - i - 1);
					}
					else
					{
						for (var i = 0; i < nCount - ss_Count; i += 1)
							ss_List.Add(new SoilStorageRecord());
					}
					break;
			}

			m_bDirty = true;
			this.btnSave.Enabled = true;
			gridView1.RefreshData();
		}

		/// <summary>
		/// Calls the record type's SaveData with the original data and the edited rows. Header
		/// tables and timed controls have no branch because their edits already sit in the caller's
		/// objects. The result is true whenever these calls finish.
		/// </summary>
		private bool SaveData()
		{
			this.UseWaitCursor = true;

			if (m_nTableType == EditTableType.InflowsDirect)
				InflowDirectRecord.SaveData(m_pList, (List<InflowDirectRecord>)m_pRecList);
			else if (m_nTableType == EditTableType.InflowsDWF)
				InflowDWFRecord.SaveData(m_pList, (List<InflowDWFRecord>)m_pRecList);
			else if (m_nTableType == EditTableType.InflowsRDII)
				InflowRDIIRecord.SaveData(m_pList, (List<InflowRDIIRecord>)m_pRecList);
			else if (m_nTableType == EditTableType.Infiltration)
				InfiltrationRecord.SaveData((List<Subcatchment>)m_pList, (List<InfiltrationRecord>)m_pRecList);
			else if (m_nTableType == EditTableType.Groundwater)
				GroundwaterRecord.SaveData((List<Subcatchment>)m_pList, (List<GroundwaterRecord>)m_pRecList);
			else if (m_nTableType == EditTableType.SoilStorage)
				SoilStorageRecord.SaveData((List<Subcatchment>)m_pList, (List<SoilStorageRecord>)m_pRecList);
			else if (m_nTableType == EditTableType.PatternsDetails)
			{
				// The type is chosen by the same IsWater check that Init used, so the cast matches
				// the list Init built.
				AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
				if (pAssetRegInfo.IsWater())
					CyneTra.Core.Water.PatternDataRec.SaveData((List<CyneTra.Core.Water.Pattern>)m_pList, (List<CyneTra.Core.Water.PatternDataRec>)m_pRecList);
				else
					CyneTra.Editor.SWMM.PatternDataRec.SaveData((List<CyneTra.Editor.SWMM.Pattern>)m_pList, (List<CyneTra.Editor.SWMM.PatternDataRec>)m_pRecList);
			}
			else if (m_nTableType == EditTableType.UHDetails)
				UHDataRec.SaveData((List<UHGroup>)m_pList, (List<UHDataRec>)m_pRecList);

			this.UseWaitCursor = false;
			return true;
		}

		/// <summary>
		/// Asks only when there are unsaved edits and the table has a Save button. Yes saves and
		/// logs the save, No closes without saving, and Cancel keeps the form open.
		/// </summary>
		private void frmEditTable_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!m_bDirty) return;
			if (!m_bSaveButton) return;

			DialogResult iResult = MessageBox.Show("Do you want to save data changes?", "Edit Table", MessageBoxButtons.YesNoCancel);
			if (iResult == DialogResult.Yes)
			{
				if (!SaveData())
				{
					ServiceModule.ShowMsg("Failed to save data.", MessageCategory.Error);
					// Keeps the form open so the edits are not lost when the save reports failure.
					e.Cancel = true;
				}
				else Logger.AddLog(LogArea.Data, LogAction.Save, m_nTableType.ToString(), "", this.Text);

			}
			else if (iResult == DialogResult.Cancel)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Raised for cell edits, so grid edits mark the form dirty as well as the toolbar actions
		/// do.
		/// </summary>
		private void gridView1_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
		{
			m_bDirty = true;
			this.btnSave.Enabled = true;
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			// The dirty flag is cleared only after SaveData reports success. A save from this
			// button is not logged, unlike a save from the close prompt.
			if (SaveData())
			{
				m_bDirty = false;
				this.btnSave.Enabled = false;
			}
		}

#region "Edit Section"

		/// <summary>
		/// Copies every cell with headers, then switches headers off again so later Ctrl+C copies
		/// stay value-only. All cells stay selected afterward.
		/// </summary>
		private void btnCopy_Click(object sender, EventArgs e)
		{
			gridView1.OptionsSelection.MultiSelect = true;
			gridView1.OptionsBehavior.CopyToClipboardWithColumnHeaders = true;

			gridView1.SelectAll();
			gridView1.CopyToClipboard();
			gridView1.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
		}

		/// <summary>
		/// The statistics dialog is built on the live grid view and is shown only when its Init
		/// accepts that view.
		/// </summary>
		private void btnFieldStatistics_Click(object sender, EventArgs e)
		{
			frmFieldStatistics frmFieldStatistics = new frmFieldStatistics();

			if (frmFieldStatistics.Init(gridView1))
			{
				frmFieldStatistics.ShowDialog(this);
			}
		}
		
		/// <summary>
		/// Opens bulk editing on the live grid view, and stops if the dialog's Init rejects it.
		/// </summary>
		private void btnBulkEditing_ButtonClick(object sender, EventArgs e)
		{
			frmBulkEditing pForm = new frmBulkEditing();

			if (!pForm.Init(gridView1))
				return;
			
			pForm.ShowDialog(this);
		}

		/// <summary>
		/// The field calculator gets the same grid view and the same Init gate as bulk editing.
		/// </summary>
		private void mnuFieldCalculator_Click(object sender, EventArgs e)
		{
			frmFieldCalculator pForm = new frmFieldCalculator();

			if (!pForm.Init(gridView1))
				return;

			pForm.ShowDialog(this);
		}

		/// <summary>
		/// Resolves the focused control's AssetId through the model's FindLink into an asset type
		/// and an asset id. It then selects that feature on the map and loads it into the property
		/// window.
		/// </summary>
		private async void btnZoom_Click(object sender, EventArgs e)
		{
			if(this.gridView1.GetFocusedRow() == null)
				return;

			if (this.m_nTableType != EditTableType.SimpleControlsTimed)
				return;

			CyneTra.Core.Water.Control pRec = gridView1.GetFocusedRow() as CyneTra.Core.Water.Control;
			if (pRec == null) return;

			string sID = pRec.AssetId;
			if (string.IsNullOrEmpty(sID)) return;

			WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
			if (pModelInfo == null) return;

			string sAssetID = "";
			int nType = -1;
			string sFromID = "";
			string sToID = "";
			if (!pModelInfo.FindLink(sID, ref nType, ref sAssetID, ref sFromID, ref sToID)) return;

			// A negative type means FindLink found no asset type for the id, so there is nothing
			// to select.
			if (nType < 0)
			{
				return;
			}
			
			var pFeature = await AssetModule.SelectAssetByID(nType, sAssetID, true, true);
			if (pFeature != null)
			{
				// The layer name comes from the registration's layer mapping for the same asset
				// type that was used for selection.
				string sLayer = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nType).LayerName;
				await DocWinProperty.Instance.ReadAssetData(nType, sAssetID, pFeature, sLayer);
			}
		}

		/// <summary>
		/// Works like btnZoom_Click, but resolves the row's NodeId through FindNode.
		/// </summary>
		private async void btnZoomNode_Click(object sender, EventArgs e)
		{
			if (this.gridView1.GetFocusedRow() == null)
				return;

			if (this.m_nTableType != EditTableType.SimpleControlsTimed)
				return;

			CyneTra.Core.Water.Control pRec = gridView1.GetFocusedRow() as CyneTra.Core.Water.Control;
			if (pRec == null) return;

			string sID = pRec.NodeId;
			if (string.IsNullOrEmpty(sID)) return;

			WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
			if (pModelInfo == null) return;

			string sAssetID = "";
			int nType = -1;
			if (!pModelInfo.FindNode(sID, ref nType, ref sAssetID)) return;

			if (nType < 0)
			{
				return;
			}

			var pFeature = await AssetModule.SelectAssetByID(nType, sAssetID, true, true);
			if (pFeature != null)
			{
				string sLayer = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nType).LayerName;
				await DocWinProperty.Instance.ReadAssetData(nType, sAssetID, pFeature, sLayer);
			}
		}

#endregion

		/// <summary>
		/// Disposes the designer's component container before the base form disposes its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the toolbar and the grid, with the AddRange order setting the button order.
		/// CellValueChanged and FormClosing are wired here, while the row-indicator and key
		/// handlers are attached in Init.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditTable));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnCopy = new System.Windows.Forms.ToolStripButton();
			this.btnRows = new System.Windows.Forms.ToolStripButton();
			this.btnAdd = new System.Windows.Forms.ToolStripButton();
			this.btnDelete = new System.Windows.Forms.ToolStripButton();
			this.btnClear = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnBulkEditing = new System.Windows.Forms.ToolStripSplitButton();
			this.mnuFieldCalculator = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.btnFieldStatistics = new System.Windows.Forms.ToolStripButton();
			this.btnSave = new System.Windows.Forms.ToolStripButton();
			this.gridControl1 = new DevExpress.XtraGrid.GridControl();
			this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.btnZoom = new System.Windows.Forms.ToolStripButton();
			this.btnZoomNode = new System.Windows.Forms.ToolStripButton();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnCopy,
			this.btnRows,
			this.btnAdd,
			this.btnDelete,
			this.btnClear,
			this.toolStripSeparator1,
			this.btnBulkEditing,
			this.toolStripSeparator2,
			this.btnFieldStatistics,
			this.btnSave,
			this.btnZoom,
			this.btnZoomNode});
			this.toolStrip1.Location = new System.Drawing.Point(10, 5);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(942, 27);
			this.toolStrip1.TabIndex = 25;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// btnCopy
			// 
			this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
			this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnCopy.Name = "btnCopy";
			this.btnCopy.Size = new System.Drawing.Size(29, 24);
			this.btnCopy.Text = "Copy";
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			// 
			// btnRows
			// 
			this.btnRows.Image = ((System.Drawing.Image)(resources.GetObject("btnRows.Image")));
			this.btnRows.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRows.Name = "btnRows";
			this.btnRows.Size = new System.Drawing.Size(68, 24);
			this.btnRows.Text = "Rows";
			this.btnRows.Click += new System.EventHandler(this.btnRows_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
			this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(61, 24);
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
			this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(77, 24);
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnClear
			// 
			this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
			this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnClear.Name = "btnClear";
			this.btnClear.Size = new System.Drawing.Size(67, 24);
			this.btnClear.Text = "Clear";
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
			// 
			// btnBulkEditing
			// 
			this.btnBulkEditing.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuFieldCalculator});
			this.btnBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnBulkEditing.Image")));
			this.btnBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnBulkEditing.Name = "btnBulkEditing";
			this.btnBulkEditing.Size = new System.Drawing.Size(127, 24);
			this.btnBulkEditing.Text = "Bulk Editing";
			this.btnBulkEditing.ButtonClick += new System.EventHandler(this.btnBulkEditing_ButtonClick);
			// 
			// mnuFieldCalculator
			// 
			this.mnuFieldCalculator.Image = ((System.Drawing.Image)(resources.GetObject("mnuFieldCalculator.Image")));
			this.mnuFieldCalculator.Name = "mnuFieldCalculator";
			this.mnuFieldCalculator.Size = new System.Drawing.Size(195, 26);
			this.mnuFieldCalculator.Text = "Field Calculator";
			this.mnuFieldCalculator.Click += new System.EventHandler(this.mnuFieldCalculator_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
			// 
			// btnFieldStatistics
			// 
			this.btnFieldStatistics.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnFieldStatistics.Image = ((System.Drawing.Image)(resources.GetObject("btnFieldStatistics.Image")));
			this.btnFieldStatistics.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnFieldStatistics.Name = "btnFieldStatistics";
			this.btnFieldStatistics.Size = new System.Drawing.Size(29, 24);
			this.btnFieldStatistics.Text = "Field Statistics";
			this.btnFieldStatistics.Click += new System.EventHandler(this.btnFieldStatistics_Click);
			// 
			// btnSave
			// 
			this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
			this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(64, 24);
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// gridControl1
			// 
			this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridControl1.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
			this.gridControl1.Location = new System.Drawing.Point(10, 32);
			this.gridControl1.MainView = this.gridView1;
			this.gridControl1.Margin = new System.Windows.Forms.Padding(4);
			this.gridControl1.Name = "gridControl1";
			this.gridControl1.Size = new System.Drawing.Size(942, 437);
			this.gridControl1.TabIndex = 26;
			this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
			this.gridView1});
			// 
			// gridView1
			// 
			this.gridView1.DetailHeight = 431;
			this.gridView1.GridControl = this.gridControl1;
			this.gridView1.Name = "gridView1";
			this.gridView1.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView1_CellValueChanged);
			// 
			// btnZoom
			// 
			this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
			this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnZoom.Name = "btnZoom";
			this.btnZoom.Size = new System.Drawing.Size(121, 24);
			this.btnZoom.Text = "Zoom to Link";
			this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
			// 
			// btnZoomNode
			// 
			this.btnZoomNode.Image = ((System.Drawing.Image)(resources.GetObject("btnZoomNode.Image")));
			this.btnZoomNode.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnZoomNode.Name = "btnZoomNode";
			this.btnZoomNode.Size = new System.Drawing.Size(132, 24);
			this.btnZoomNode.Text = "Zoom to Node";
			this.btnZoomNode.Click += new System.EventHandler(this.btnZoomNode_Click);
			// 
			// frmEditTable
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(962, 479);
			this.Controls.Add(this.gridControl1);
			this.Controls.Add(this.toolStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmEditTable";
			this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Edit Table";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmEditTable_FormClosing);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

	}
}
