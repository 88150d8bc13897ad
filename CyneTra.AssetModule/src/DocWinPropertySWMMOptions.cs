/*
 * Runs a modal options dialog over three tabs: visibility flags held in an AssetRegInfo,
 * per-asset-type information-table fields shown in a grid, and a meter point layer with its
 * junction and pipe ID fields held in a DemandManagementInfo. InitAsync must be called before the
 * dialog is shown. It stores both objects, fills the layer and asset-type combos, then
 * ReadDataAsync copies the stored values into the controls. The m_bInit flag, set for that whole
 * sequence, keeps the two combo handlers from refilling fields or rebinding the grid mid-load. OK
 * runs SaveData, which writes the controls back and persists the demand info through AssetService,
 * while the grid toolbar passes the InfoTable that ModelService returns for the selected
 * asset-type index to separate field, import and table dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Extensions;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Core.Data;
using ArcGIS.Core.Editing;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.AssetModule.Utl;

namespace CyneTra.AssetModule
{
	internal class DocWinPropertySWMMOptions : Form
	{
		/// <summary>
		/// Set by InitAsync. Its IsWater result picks water or sewer asset names and the seed-field
		/// flag, and SaveData writes the checkboxes into its PropertyVisible array.
		/// </summary>
		private AssetRegInfo m_pAssetRegInfo;

		/// <summary>
		/// Holds the meter layer name and its two field names. SaveData writes the combo texts here
		/// and hands the object to AssetService.
		/// </summary>
		private DemandManagementInfo m_pDemandMgrInfo;

		/// <summary>
		/// Set while InitAsync and ReadDataAsync run so the SelectedIndexChanged handlers ignore
		/// programmatic selections. Only ReadDataAsync clears it, at its end.
		/// </summary>
		private bool m_bInit = false;

		/// <summary>
		/// Stays -1 unless InitAsync sets it. A value of 0 or more becomes the asset-type combo
		/// position in ReadDataAsync, so it must be below the number of names InitAsync added, or
		/// the assignment throws ArgumentOutOfRangeException.
		/// </summary>
		private int m_nAssetType = -1;

		private Button button1;

		private Button okButton;

		private TabControl tabControl1;

		private TabPage tabPageMeterAssignment;

		private ComboBox cmbMeterPipeIDFld;

		private Label lblPipeIDFld;

		private ComboBox cmbMeterJunctionIDFld;

		private Label lblDemandJunctionIDFld;

		private ComboBox cmbMeterLayer;

		private Label lblDataLayer;

		private TabPage tabPageDataVisibility;

		private TabPage tabPageInformation;

		private CheckBox chkInformationTable;

		private CheckBox chkRunoff;

		private CheckBox chkQuality;

		private CheckBox chkSummary;

		private CheckBox chkOutput;

		private CheckBox chkHydraulic;

		private CheckBox chkGeometry;

		private CheckBox chk2DConnect;

		private GroupBox groupInformation;

		private DevExpress.XtraGrid.GridControl gridControl1;

		private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

		private ToolStrip toolStrip1;

		private ToolStripLabel toolStripLabel1;

		private ToolStripComboBox cmbAssetType;

		private ToolStripSeparator toolStripSeparator2;

		private ToolStripButton btnAdd;

		private ToolStripButton btnDelete;

		private ToolStripButton btnTable;

		private ToolStripSplitButton btnImport;

		private ToolStripMenuItem mnuImportDBF;

		private ToolStripMenuItem mnuImportGIS;

		private IContainer components = null;

		/// <summary>
		/// Builds the controls only. Nothing is filled until InitAsync runs.
		/// </summary>
		public DocWinPropertySWMMOptions()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns ReadDataAsync's result, which is always true. A null pAssetRegInfo throws at the
		/// IsWater call, after the layer combo has already been filled.
		/// </summary>
		public async Task<bool> InitAsync(int nAssetType, AssetRegInfo pAssetRegInfo, DemandManagementInfo pDemandMgrInfo)
		{
			m_bInit = true;
			m_nAssetType = nAssetType;
			m_pAssetRegInfo = pAssetRegInfo;
			m_pDemandMgrInfo = pDemandMgrInfo;
			PopulateSystemValveLayerCombo();
			PopulateCustomerLayerCombo();
			// Must fill the layer list before ReadDataAsync selects the saved layer by name.
			PopulateMeterLayerCombo();
			// Cleared so a repeated InitAsync call does not append the names a second time.
			cmbAssetType.Items.Clear();
			if (m_pAssetRegInfo.IsWater())
			{
				// Names are added in enum order, so a combo position is the index passed to
				// GetInfoTable and held in m_nAssetType.
				for (WaterAssetType watertype = WaterAssetType.Junction; (int)watertype <= 5; watertype++)
				{
					cmbAssetType.Items.Add(watertype.ToString());
				}
			}
			else
			{
				for (SewerAssetType sewertype = SewerAssetType.Junction; (int)sewertype <= 10; sewertype++)
				{
					cmbAssetType.Items.Add(sewertype.ToString());
				}
			}

			// Raises cmbAssetType_SelectedIndexChanged, but m_bInit is still set, so the grid is
			// bound once, at the end of ReadDataAsync.
			cmbAssetType.SelectedIndex = 0;
            return await ReadDataAsync();
        }

		/// <summary>
		/// Lists only the point feature layers of the active map. The flattened list includes
		/// layers nested inside group layers. With no active map view, the combo keeps whatever it
		/// held.
		/// </summary>
		private void PopulateMeterLayerCombo()
		{
			if (MapView.Active == null)
			{
				return;
			}
			IEnumerable<FeatureLayer> featureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
			cmbMeterLayer.Items.Clear();
			// The blank first entry lets the user pick no meter layer.
			cmbMeterLayer.Items.Add("");
			foreach (FeatureLayer layer in featureLayers)
			{
				if (layer.ShapeType != esriGeometryType.esriGeometryPoint)
				{
					continue;
				}
				cmbMeterLayer.Items.Add(layer.Name);
				// Case-insensitive match. When several point layers match, the last one listed
				// stays selected.
				if (layer.Name.ToUpper().IndexOf("METER") >= 0)
				{
					// Raises cmbMeterLayer_SelectedIndexChanged, which m_bInit mutes during
					// InitAsync. The saved layer is selected later, in ReadDataAsync, after this
					// guess.
					cmbMeterLayer.SelectedIndex = cmbMeterLayer.Items.Count - 1;
				}
			}
		}

		private void PopulateSystemValveLayerCombo()
		{
			if (MapView.Active != null)
			{
				IEnumerable<FeatureLayer> featureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
			}
		}

		private void PopulateCustomerLayerCombo()
		{
			if (MapView.Active != null)
			{
				IEnumerable<FeatureLayer> featureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
			}
		}

		/// <summary>
		/// Binds the grid to the field list of the InfoTable for the selected index. A null table
		/// leaves the grid's current binding in place. TableInfo is created on first view, so
		/// merely showing an asset type can add seed fields to its table. For example, a sewer
		/// model at index 0 calls AddSeadFields(true), while a water model at index 0 calls it with
		/// false.
		/// </summary>
		private void SetDataSource()
		{
			int nAssetType = cmbAssetType.SelectedIndex;
			if (nAssetType < 0)
			{
				// With nothing selected, the first asset type's table is shown.
				nAssetType = 0;
			}
			InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable(nAssetType);
			if (!(pInfoTable == null))
			{
				if (pInfoTable.TableInfo == null)
				{
					pInfoTable.TableInfo = new TableInfo();
					// Seed fields get the true flag only for the first sewer asset type.
					pInfoTable.TableInfo.AddSeadFields(!m_pAssetRegInfo.IsWater() && nAssetType == 0);
				}
				gridControl1.DataSource = pInfoTable.TableInfo.Fields;
				gridControl1.RefreshDataSource();
			}
		}

		/// <summary>
		/// PropertyVisible must have at least eight entries, or the indexing below throws.
		/// </summary>
		private async Task<bool> ReadDataAsync()
		{
			chkGeometry.Checked = m_pAssetRegInfo.PropertyVisible[0];
			chkHydraulic.Checked = m_pAssetRegInfo.PropertyVisible[1];
			chkQuality.Checked = m_pAssetRegInfo.PropertyVisible[2];
			chk2DConnect.Checked = m_pAssetRegInfo.PropertyVisible[3];
			// Index 4 is neither read nor written by this dialog, so its value passes through
			// unchanged.
			chkOutput.Checked = m_pAssetRegInfo.PropertyVisible[5];
			chkSummary.Checked = m_pAssetRegInfo.PropertyVisible[6];
			chkRunoff.Checked = m_pAssetRegInfo.PropertyVisible[7];
			chkInformationTable.Checked = m_pAssetRegInfo.InforTableEnable;

			WinControl.SelectComboItem(cmbMeterLayer, m_pDemandMgrInfo.MeterLayer);
			// Must run before the saved field names are selected, because it refills both field
			// combos. The layer combo's own handler is muted by m_bInit, so it is awaited here.
			await ResetMeterLayerControls();
			WinControl.SelectComboItem(cmbMeterJunctionIDFld, m_pDemandMgrInfo.MeterJunctionIDField);
			WinControl.SelectComboItem(cmbMeterPipeIDFld, m_pDemandMgrInfo.MeterPipeIDField);
			// A negative value keeps the index 0 chosen in InitAsync.
			if (m_nAssetType >= 0)
			{
				cmbAssetType.SelectedIndex = m_nAssetType;
			}
			SetDataSource();
			// Setting Checked to its current value raises no CheckedChanged, so the group's
			// enabled state is synced by hand.
			chkInformationTable_CheckedChanged(null, null);

			// If any earlier step throws, the flag stays set and both combo handlers remain muted
			// for the life of the form.
			m_bInit = false;
			return true;
		}

		/// <summary>
		/// Writes back in the same index layout that ReadDataAsync reads from.
		/// </summary>
		private bool SaveData()
		{
			m_pAssetRegInfo.PropertyVisible[0] = chkGeometry.Checked;
			m_pAssetRegInfo.PropertyVisible[1] = chkHydraulic.Checked;
			m_pAssetRegInfo.PropertyVisible[2] = chkQuality.Checked;
			m_pAssetRegInfo.PropertyVisible[3] = chk2DConnect.Checked;
			m_pAssetRegInfo.PropertyVisible[5] = chkOutput.Checked;
			m_pAssetRegInfo.PropertyVisible[6] = chkSummary.Checked;
			m_pAssetRegInfo.PropertyVisible[7] = chkRunoff.Checked;
			m_pAssetRegInfo.InforTableEnable = chkInformationTable.Checked;

			// Text is stored rather than the selected item, so typed names are saved as-is, and
			// blank means none.
			m_pDemandMgrInfo.MeterLayer = cmbMeterLayer.Text;
			m_pDemandMgrInfo.MeterJunctionIDField = cmbMeterJunctionIDFld.Text;
			m_pDemandMgrInfo.MeterPipeIDField = cmbMeterPipeIDFld.Text;

			// Only the demand management info is persisted here. AssetRegInfo changes are made on
			// the passed object.
			AssetService.GetInstance().SaveDemandManagementInfo(m_pDemandMgrInfo);
			return true;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// SaveData always returns true, so OK always closes. Cancel closes through its
			// DialogResult without saving.
			if (SaveData())
			{
				Close();
			}
		}

		/// <summary>
		/// Runs only for user changes. Because the handler is async void, an exception from
		/// ResetMeterLayerControls is raised on the UI context rather than returned to a caller.
		/// </summary>
		private async void cmbMeterLayer_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!m_bInit)
			{
				await ResetMeterLayerControls();
			}
		}

		/// <summary>
		/// Finds the layer in the active map by the combo's text, takes the first feature layer
		/// with that name, and lists its fields through LayerWrapper.GetFields. Once the text is
		/// non-empty, an active map view is required.
		/// </summary>
		private async Task ResetMeterLayerControls()
		{
			// Cleared first so fields of a previous layer never linger when the layer is blank or
			// not found.
			cmbMeterJunctionIDFld.Items.Clear();
			cmbMeterPipeIDFld.Items.Clear();

			string sLayer = cmbMeterLayer.Text;
			if (string.IsNullOrEmpty(sLayer))
			{
				return;
			}
			FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer).OfType<FeatureLayer>().FirstOrDefault();
			if (layer == null)
			{
				return;
			}

			IReadOnlyList<ArcGIS.Core.Data.Field> oList = await LayerWrapper.GetFields(layer);
			// The blank entries are added only when the layer is found, so an unknown name leaves
			// both combos empty. For example, a layer with OBJECTID, METERID (string) and JUNC
			// (string) gives each combo "", METERID and JUNC.
			cmbMeterJunctionIDFld.Items.Add("");
			cmbMeterPipeIDFld.Items.Add("");
			foreach (ArcGIS.Core.Data.Field fld in oList)
			{
				// Only string fields are offered for both the junction and pipe ID, each after a
				// blank "none" entry.
				if (fld.FieldType == FieldType.String)
					cmbMeterJunctionIDFld.Items.Add(fld.Name);
				if (fld.FieldType == FieldType.String)
					cmbMeterPipeIDFld.Items.Add(fld.Name);
			}
		}

		/// <summary>
		/// Rebinds the grid only for user changes, so it switches to the newly chosen asset type's
		/// fields.
		/// </summary>
		private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!m_bInit)
			{
				SetDataSource();
			}
		}

		/// <summary>
		/// Checks the service's current AssetRegInfo, not m_pAssetRegInfo, and takes the water flag
		/// from it. Nothing happens when no asset type is selected or the table is missing, and the
		/// grid is refreshed only when Init accepts.
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pAssetRegInfo == null)
			{
				return;
			}
			int nAssetType = cmbAssetType.SelectedIndex;
			if (nAssetType >= 0)
			{
				InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable(nAssetType);
				if (pInfoTable != null)
				{
					frmCreateNewField dlg = new frmCreateNewField();
					if (dlg.Init(pInfoTable, pAssetRegInfo.IsWater(), nAssetType))
					{
						dlg.ShowDialog(this);
						gridView1.RefreshData();
					}
				}
			}
		}

		/// <summary>
		/// Acts only on a focused row that is a FieldInfo. Other row types are ignored.
		/// </summary>
		private void btnDelete_Click(object sender, EventArgs e)
		{
			if (gridView1.GetFocusedRow() != null)
			{
				FieldInfo pRow=gridView1.GetFocusedRow() as FieldInfo;
				if (pRow != null)
				{
					if (!string.IsNullOrEmpty(pRow.Name))
					{
						DialogResult ret = MessageBox.Show("Are you sure you want to delete the selected field and its data?", "Information Table"
							, MessageBoxButtons.YesNoCancel);
						// No and Cancel both leave the field in place.
						if (ret == DialogResult.Yes)
						{
							int nAssetType = cmbAssetType.SelectedIndex;
							if (nAssetType >= 0)
							{
								InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable(nAssetType);
								if (pInfoTable != null)
								{
									// Removed from the info table by name, then from the grid's
									// list. A row whose name is blank is never deleted.
									pInfoTable.RemoveField(pRow.Name);
								}
								// Removes the row from the list bound by SetDataSource. If the
								// view's source is not a List<FieldInfo>, the row stays visible
								// even though it was removed from the table.
								List<FieldInfo> pList = gridView1.DataSource as List<FieldInfo>;
								if (pList != null)
								{
									pList.Remove(pRow);
									gridView1.RefreshData();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Disabling the group also disables the grid and its toolbar, so fields cannot be edited
		/// while the table is off.
		/// </summary>
		private void chkInformationTable_CheckedChanged(object sender, EventArgs e)
		{
			groupInformation.Enabled = chkInformationTable.Checked;
		}

		/// <summary>
		/// bGIS picks the GIS import dialog over the DBF one. The grid is refreshed after the
		/// dialog closes, whatever its result.
		/// </summary>
		private void ImportData(bool bGIS)
		{
			// As in btnAdd_Click, the guard and water flag come from the service's AssetRegInfo.
			AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pAssetRegInfo == null)
			{
				return;
			}
			int nAssetType = cmbAssetType.SelectedIndex;
			if (nAssetType >= 0)
			{
				InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable(nAssetType);
				if (pInfoTable != null)
				{
					if (bGIS)
					{
						frmImportInforTableGIS dlg = new frmImportInforTableGIS();
						if (dlg.Init(pInfoTable, pAssetRegInfo.IsWater(), nAssetType))
						{
							dlg.ShowDialog(this);
							gridView1.RefreshData();
						}
					}
					else
					{
						frmImportInforTable dlg = new frmImportInforTable();
						if (dlg.Init(pInfoTable, pAssetRegInfo.IsWater(), nAssetType))
						{
							dlg.ShowDialog(this);
							gridView1.RefreshData();
						}
					}
				}
			}
		}

		/// <summary>
		/// Also handles "Import from DBF", so clicking the split button itself imports from DBF.
		/// </summary>
		private void btnImport_Click(object sender, EventArgs e)
		{
			ImportData(false);
		}

		/// <summary>
		/// Unlike Add and Import, this passes no water flag and does not refresh the grid
		/// afterward.
		/// </summary>
		private void btnTable_Click(object sender, EventArgs e)
		{
			AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pAssetRegInfo == null)
			{
				return;
			}
			int nAssetType = cmbAssetType.SelectedIndex;
			if (nAssetType >= 0)
			{
				InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable(nAssetType);
				if (pInfoTable != null)
				{
					frmEditDataTable dlg = new frmEditDataTable();
					if (dlg.Init(pInfoTable, nAssetType))
					{
						dlg.ShowDialog(this);
					}
				}
			}
		}

		private void mnuImportGIS_Click(object sender, EventArgs e)
		{
			ImportData(true);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// cmbAssetType is a drop-down list, so its text is always one of the names. The three
		/// meter combos accept typing, which is why SaveData reads their Text. OK is wired to
		/// okButton_Click, while button1 closes the form only through its Cancel DialogResult.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocWinPropertySWMMOptions));
			this.button1 = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageDataVisibility = new System.Windows.Forms.TabPage();
			this.chk2DConnect = new System.Windows.Forms.CheckBox();
			this.chkRunoff = new System.Windows.Forms.CheckBox();
			this.chkQuality = new System.Windows.Forms.CheckBox();
			this.chkSummary = new System.Windows.Forms.CheckBox();
			this.chkOutput = new System.Windows.Forms.CheckBox();
			this.chkHydraulic = new System.Windows.Forms.CheckBox();
			this.chkGeometry = new System.Windows.Forms.CheckBox();
			this.tabPageInformation = new System.Windows.Forms.TabPage();
			this.groupInformation = new System.Windows.Forms.GroupBox();
			this.gridControl1 = new DevExpress.XtraGrid.GridControl();
			this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
			this.cmbAssetType = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.btnAdd = new System.Windows.Forms.ToolStripButton();
			this.btnDelete = new System.Windows.Forms.ToolStripButton();
			this.btnTable = new System.Windows.Forms.ToolStripButton();
			this.chkInformationTable = new System.Windows.Forms.CheckBox();
			this.tabPageMeterAssignment = new System.Windows.Forms.TabPage();
			this.cmbMeterPipeIDFld = new System.Windows.Forms.ComboBox();
			this.lblPipeIDFld = new System.Windows.Forms.Label();
			this.cmbMeterJunctionIDFld = new System.Windows.Forms.ComboBox();
			this.lblDemandJunctionIDFld = new System.Windows.Forms.Label();
			this.cmbMeterLayer = new System.Windows.Forms.ComboBox();
			this.lblDataLayer = new System.Windows.Forms.Label();
			this.btnImport = new System.Windows.Forms.ToolStripSplitButton();
			this.mnuImportDBF = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuImportGIS = new System.Windows.Forms.ToolStripMenuItem();
			this.tabControl1.SuspendLayout();
			this.tabPageDataVisibility.SuspendLayout();
			this.tabPageInformation.SuspendLayout();
			this.groupInformation.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
			this.toolStrip1.SuspendLayout();
			this.tabPageMeterAssignment.SuspendLayout();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(18, 384);
			this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(100, 34);
			this.button1.TabIndex = 33;
			this.button1.Text = "&Cancel";
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.Location = new System.Drawing.Point(440, 384);
			this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(100, 34);
			this.okButton.TabIndex = 32;
			this.okButton.Text = "&OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPageDataVisibility);
			this.tabControl1.Controls.Add(this.tabPageInformation);
			this.tabControl1.Controls.Add(this.tabPageMeterAssignment);
			this.tabControl1.Location = new System.Drawing.Point(14, 17);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(524, 357);
			this.tabControl1.TabIndex = 42;
			// 
			// tabPageDataVisibility
			// 
			this.tabPageDataVisibility.Controls.Add(this.chk2DConnect);
			this.tabPageDataVisibility.Controls.Add(this.chkRunoff);
			this.tabPageDataVisibility.Controls.Add(this.chkQuality);
			this.tabPageDataVisibility.Controls.Add(this.chkSummary);
			this.tabPageDataVisibility.Controls.Add(this.chkOutput);
			this.tabPageDataVisibility.Controls.Add(this.chkHydraulic);
			this.tabPageDataVisibility.Controls.Add(this.chkGeometry);
			this.tabPageDataVisibility.Location = new System.Drawing.Point(4, 29);
			this.tabPageDataVisibility.Name = "tabPageDataVisibility";
			this.tabPageDataVisibility.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageDataVisibility.Size = new System.Drawing.Size(516, 324);
			this.tabPageDataVisibility.TabIndex = 2;
			this.tabPageDataVisibility.Text = "Data Visibility";
			this.tabPageDataVisibility.UseVisualStyleBackColor = true;
			// 
			// chk2DConnect
			// 
			this.chk2DConnect.AutoSize = true;
			this.chk2DConnect.Location = new System.Drawing.Point(19, 135);
			this.chk2DConnect.Name = "chk2DConnect";
			this.chk2DConnect.Size = new System.Drawing.Size(162, 24);
			this.chk2DConnect.TabIndex = 14;
			this.chk2DConnect.Text = "1D - 2D Connection";
			this.chk2DConnect.UseVisualStyleBackColor = true;
			// 
			// chkRunoff
			// 
			this.chkRunoff.AutoSize = true;
			this.chkRunoff.Location = new System.Drawing.Point(19, 75);
			this.chkRunoff.Name = "chkRunoff";
			this.chkRunoff.Size = new System.Drawing.Size(122, 24);
			this.chkRunoff.TabIndex = 13;
			this.chkRunoff.Text = "Runoff Model";
			this.chkRunoff.UseVisualStyleBackColor = true;
			// 
			// chkQuality
			// 
			this.chkQuality.AutoSize = true;
			this.chkQuality.Location = new System.Drawing.Point(19, 105);
			this.chkQuality.Name = "chkQuality";
			this.chkQuality.Size = new System.Drawing.Size(119, 24);
			this.chkQuality.TabIndex = 12;
			this.chkQuality.Text = "Water quality";
			this.chkQuality.UseVisualStyleBackColor = true;
			// 
			// chkSummary
			// 
			this.chkSummary.AutoSize = true;
			this.chkSummary.Location = new System.Drawing.Point(18, 195);
			this.chkSummary.Name = "chkSummary";
			this.chkSummary.Size = new System.Drawing.Size(139, 24);
			this.chkSummary.TabIndex = 11;
			this.chkSummary.Text = "Summary results";
			this.chkSummary.UseVisualStyleBackColor = true;
			// 
			// chkOutput
			// 
			this.chkOutput.AutoSize = true;
			this.chkOutput.Location = new System.Drawing.Point(18, 165);
			this.chkOutput.Name = "chkOutput";
			this.chkOutput.Size = new System.Drawing.Size(123, 24);
			this.chkOutput.TabIndex = 10;
			this.chkOutput.Text = "Output results";
			this.chkOutput.UseVisualStyleBackColor = true;
			// 
			// chkHydraulic
			// 
			this.chkHydraulic.AutoSize = true;
			this.chkHydraulic.Location = new System.Drawing.Point(19, 45);
			this.chkHydraulic.Name = "chkHydraulic";
			this.chkHydraulic.Size = new System.Drawing.Size(184, 24);
			this.chkHydraulic.TabIndex = 9;
			this.chkHydraulic.Text = "Hydrology && Hydraulic";
			this.chkHydraulic.UseVisualStyleBackColor = true;
			// 
			// chkGeometry
			// 
			this.chkGeometry.AutoSize = true;
			this.chkGeometry.Location = new System.Drawing.Point(19, 15);
			this.chkGeometry.Name = "chkGeometry";
			this.chkGeometry.Size = new System.Drawing.Size(96, 24);
			this.chkGeometry.TabIndex = 8;
			this.chkGeometry.Text = "Geometry";
			this.chkGeometry.UseVisualStyleBackColor = true;
			// 
			// tabPageInformation
			// 
			this.tabPageInformation.Controls.Add(this.groupInformation);
			this.tabPageInformation.Controls.Add(this.chkInformationTable);
			this.tabPageInformation.Location = new System.Drawing.Point(4, 29);
			this.tabPageInformation.Name = "tabPageInformation";
			this.tabPageInformation.Size = new System.Drawing.Size(516, 324);
			this.tabPageInformation.TabIndex = 3;
			this.tabPageInformation.Text = "Information";
			this.tabPageInformation.UseVisualStyleBackColor = true;
			// 
			// groupInformation
			// 
			this.groupInformation.Controls.Add(this.gridControl1);
			this.groupInformation.Controls.Add(this.toolStrip1);
			this.groupInformation.Location = new System.Drawing.Point(19, 45);
			this.groupInformation.Name = "groupInformation";
			this.groupInformation.Padding = new System.Windows.Forms.Padding(5);
			this.groupInformation.Size = new System.Drawing.Size(479, 253);
			this.groupInformation.TabIndex = 12;
			this.groupInformation.TabStop = false;
			this.groupInformation.Text = "Information Fields";
			// 
			// gridControl1
			// 
			this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridControl1.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
			this.gridControl1.Location = new System.Drawing.Point(5, 53);
			this.gridControl1.MainView = this.gridView1;
			this.gridControl1.Margin = new System.Windows.Forms.Padding(4);
			this.gridControl1.Name = "gridControl1";
			this.gridControl1.Size = new System.Drawing.Size(469, 195);
			this.gridControl1.TabIndex = 28;
			this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
			this.gridView1});
			// 
			// gridView1
			// 
			this.gridView1.DetailHeight = 431;
			this.gridView1.GridControl = this.gridControl1;
			this.gridView1.Name = "gridView1";
			// 
			// toolStrip1
			// 
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripLabel1,
			this.cmbAssetType,
			this.toolStripSeparator2,
			this.btnAdd,
			this.btnDelete,
			this.btnImport,
			this.btnTable});
			this.toolStrip1.Location = new System.Drawing.Point(5, 25);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(469, 28);
			this.toolStrip1.TabIndex = 27;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Name = "toolStripLabel1";
			this.toolStripLabel1.Size = new System.Drawing.Size(82, 25);
			this.toolStripLabel1.Text = "Asset Type:";
			// 
			// cmbAssetType
			// 
			this.cmbAssetType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbAssetType.Name = "cmbAssetType";
			this.cmbAssetType.Size = new System.Drawing.Size(100, 28);
			this.cmbAssetType.SelectedIndexChanged += new System.EventHandler(this.cmbAssetType_SelectedIndexChanged);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
			this.toolStripSeparator2.Visible = false;
			// 
			// btnAdd
			// 
			this.btnAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
			this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(29, 25);
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
			this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(29, 25);
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnTable
			// 
			this.btnTable.Image = ((System.Drawing.Image)(resources.GetObject("btnTable.Image")));
			this.btnTable.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnTable.Name = "btnTable";
			this.btnTable.Size = new System.Drawing.Size(68, 25);
			this.btnTable.Text = "Table";
			this.btnTable.Click += new System.EventHandler(this.btnTable_Click);
			// 
			// chkInformationTable
			// 
			this.chkInformationTable.AutoSize = true;
			this.chkInformationTable.Location = new System.Drawing.Point(19, 15);
			this.chkInformationTable.Name = "chkInformationTable";
			this.chkInformationTable.Size = new System.Drawing.Size(196, 24);
			this.chkInformationTable.TabIndex = 10;
			this.chkInformationTable.Text = "Enable information table";
			this.chkInformationTable.UseVisualStyleBackColor = true;
			this.chkInformationTable.CheckedChanged += new System.EventHandler(this.chkInformationTable_CheckedChanged);
			// 
			// tabPageMeterAssignment
			// 
			this.tabPageMeterAssignment.Controls.Add(this.cmbMeterPipeIDFld);
			this.tabPageMeterAssignment.Controls.Add(this.lblPipeIDFld);
			this.tabPageMeterAssignment.Controls.Add(this.cmbMeterJunctionIDFld);
			this.tabPageMeterAssignment.Controls.Add(this.lblDemandJunctionIDFld);
			this.tabPageMeterAssignment.Controls.Add(this.cmbMeterLayer);
			this.tabPageMeterAssignment.Controls.Add(this.lblDataLayer);
			this.tabPageMeterAssignment.Location = new System.Drawing.Point(4, 29);
			this.tabPageMeterAssignment.Name = "tabPageMeterAssignment";
			this.tabPageMeterAssignment.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageMeterAssignment.Size = new System.Drawing.Size(516, 324);
			this.tabPageMeterAssignment.TabIndex = 1;
			this.tabPageMeterAssignment.Text = "Meter Assignment";
			this.tabPageMeterAssignment.UseVisualStyleBackColor = true;
			// 
			// cmbMeterPipeIDFld
			// 
			this.cmbMeterPipeIDFld.FormattingEnabled = true;
			this.cmbMeterPipeIDFld.Location = new System.Drawing.Point(155, 85);
			this.cmbMeterPipeIDFld.Name = "cmbMeterPipeIDFld";
			this.cmbMeterPipeIDFld.Size = new System.Drawing.Size(211, 28);
			this.cmbMeterPipeIDFld.TabIndex = 36;
			// 
			// lblPipeIDFld
			// 
			this.lblPipeIDFld.AutoSize = true;
			this.lblPipeIDFld.Location = new System.Drawing.Point(10, 88);
			this.lblPipeIDFld.Name = "lblPipeIDFld";
			this.lblPipeIDFld.Size = new System.Drawing.Size(94, 20);
			this.lblPipeIDFld.TabIndex = 35;
			this.lblPipeIDFld.Text = "Pipe ID field:";
			// 
			// cmbMeterJunctionIDFld
			// 
			this.cmbMeterJunctionIDFld.FormattingEnabled = true;
			this.cmbMeterJunctionIDFld.Location = new System.Drawing.Point(154, 48);
			this.cmbMeterJunctionIDFld.Name = "cmbMeterJunctionIDFld";
			this.cmbMeterJunctionIDFld.Size = new System.Drawing.Size(212, 28);
			this.cmbMeterJunctionIDFld.TabIndex = 34;
			// 
			// lblDemandJunctionIDFld
			// 
			this.lblDemandJunctionIDFld.AutoSize = true;
			this.lblDemandJunctionIDFld.Location = new System.Drawing.Point(10, 51);
			this.lblDemandJunctionIDFld.Name = "lblDemandJunctionIDFld";
			this.lblDemandJunctionIDFld.Size = new System.Drawing.Size(119, 20);
			this.lblDemandJunctionIDFld.TabIndex = 33;
			this.lblDemandJunctionIDFld.Text = "Junction ID field:";
			// 
			// cmbMeterLayer
			// 
			this.cmbMeterLayer.FormattingEnabled = true;
			this.cmbMeterLayer.Location = new System.Drawing.Point(154, 14);
			this.cmbMeterLayer.Name = "cmbMeterLayer";
			this.cmbMeterLayer.Size = new System.Drawing.Size(212, 28);
			this.cmbMeterLayer.TabIndex = 32;
			this.cmbMeterLayer.SelectedIndexChanged += new System.EventHandler(this.cmbMeterLayer_SelectedIndexChanged);
			// 
			// lblDataLayer
			// 
			this.lblDataLayer.AutoSize = true;
			this.lblDataLayer.Location = new System.Drawing.Point(10, 17);
			this.lblDataLayer.Name = "lblDataLayer";
			this.lblDataLayer.Size = new System.Drawing.Size(87, 20);
			this.lblDataLayer.TabIndex = 31;
			this.lblDataLayer.Text = "Meter layer:";
			// 
			// btnImport
			// 
			this.btnImport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuImportDBF,
			this.mnuImportGIS});
			this.btnImport.Image = ((System.Drawing.Image)(resources.GetObject("btnImport.Image")));
			this.btnImport.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnImport.Name = "btnImport";
			this.btnImport.Size = new System.Drawing.Size(93, 25);
			this.btnImport.Text = "Import";
			this.btnImport.ButtonClick += new System.EventHandler(this.btnImport_Click);
			// 
			// mnuImportDBF
			// 
			this.mnuImportDBF.Name = "mnuImportDBF";
			this.mnuImportDBF.Size = new System.Drawing.Size(224, 26);
			this.mnuImportDBF.Text = "Import from DBF";
			this.mnuImportDBF.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// mnuImportGIS
			// 
			this.mnuImportGIS.Name = "mnuImportGIS";
			this.mnuImportGIS.Size = new System.Drawing.Size(224, 26);
			this.mnuImportGIS.Text = "Import from GIS";
			this.mnuImportGIS.Click += new System.EventHandler(this.mnuImportGIS_Click);
			// 
			// DocWinPropertySWMMOptions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(559, 437);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DocWinPropertySWMMOptions";
			this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.tabControl1.ResumeLayout(false);
			this.tabPageDataVisibility.ResumeLayout(false);
			this.tabPageDataVisibility.PerformLayout();
			this.tabPageInformation.ResumeLayout(false);
			this.tabPageInformation.PerformLayout();
			this.groupInformation.ResumeLayout(false);
			this.groupInformation.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.tabPageMeterAssignment.ResumeLayout(false);
			this.tabPageMeterAssignment.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
