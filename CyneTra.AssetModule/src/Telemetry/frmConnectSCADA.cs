/*
 * Lets the user pick where telemetry readings come from: a file on disk, a standalone table, or a
 * feature layer in the active map. The choice is written into the TelemetryDataSourceInfo held in
 * m_pDatasourceInfo. The caller creates the form and awaits InitAsync before showing it; InitAsync
 * fills the table and layer lists, then loads the stored choice into the controls. Choosing a
 * table or layer reloads its field lists, and the three radio buttons decide which controls are
 * visible. Connect runs SaveData, and only when every check passes does it set m_bConnect and
 * close the form.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Internal.Mapping;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Calibration;
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Telemetry
{
    internal partial class frmConnectSCADA: Form
    {
    	// Declared variable(s)
    	public TelemetryDataSourceInfo m_pDatasourceInfo;
    	/// <summary>
    	/// Reset to false by InitAsync and set to true only by btnConnect_Click after SaveData
    	/// succeeds, so the caller can tell a confirmed connect from a dialog closed any other way.
    	/// </summary>
    	public bool m_bConnect = false;

        // Constructor
        public frmConnectSCADA()
        {
            // This call is required by the designer.
            InitializeComponent();
        }

        // Methods
        public async Task<bool> InitAsync(TelemetryDataSourceInfo pImportSettings)
        {
            // Local variable(s)
            bool bOK = false;

            // Set data source
            this.m_pDatasourceInfo = pImportSettings;
            // Clears the flag so a reused form does not report an earlier Connect.
            this.m_bConnect = false;

            // Initialize form's control(s)
            bOK = this.InitControl();
            // InitControl returns true on every path shown, so ReadDataAsync always runs after the
            // lists are filled.
            if (bOK)
            {
             	// Must come after InitControl, because the stored table or layer can only be
             	// selected once the combo boxes hold the names.
             	bOK = await this.ReadDataAsync();
            }

            // Return value
            return bOK;
        }
        
        /// <summary>
        /// Checking File fires optDatatype_CheckedChanged, which sets the first visibility state.
        /// The designer checks no option, so without this every table and layer control would start
        /// visible.
        /// </summary>
        private bool InitControl()
        {
        	// Set file is default
        	this.optFile.Checked = true;
        	
        	// Retrieve table list
        	this.cmbTable.Items.Clear();
        	List<string> lTable = LayerWrapper.GetTableList();
        	foreach (string sTable in lTable)
        	{
        		// Add table to combo box
        		this.cmbTable.Items.Add(sTable);
        	}
        	
        	// Retrieve layer list
        	this.cmbLayer.Items.Clear();
        	// The combo holds plain layer names; ResetFieldCombo later looks each one up by name
        	// in the active map.
        	List<string> lLayer = LayerWrapper.GetLayerList(-1);
        	foreach (string sLayer in lLayer)
        	{
        		// Add layer to combo box
        		this.cmbLayer.Items.Add(sLayer);
        	}
        	
        	// Return value
        	return true;
        }
        
        /// <summary>
        /// For Table and Layer, the source name is selected first and ResetFieldCombo is awaited
        /// before the stored field names are selected, so the field combo boxes already hold items
        /// to match. The query text is loaded for every type, including File, where its box is
        /// hidden.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
        	// Assign UI with value
        	switch (this.m_pDatasourceInfo.DataType)
        	{
        		// A File source uses only URL, as the file path; the stored field names are not
        		// shown.
        		case TelemetryDatasourceType.File:
        			
        			// Set Data source = File
        			this.optFile.Checked = true;
        			
        			// Set file control(s)
        			this.txtFile.Text = this.m_pDatasourceInfo.URL;
        			
        			break;
        		case TelemetryDatasourceType.Table:
        			
        			// Set Data source = Table
        			this.optTable.Checked = true;
        			
        			// Set Table value
        			WinControl.SelectComboItem(this.cmbTable, this.m_pDatasourceInfo.URL, "");
        			
        			// Populate Asset ID field
        			await this.ResetFieldCombo(true);
        			
        			// Set param(s) value
        			WinControl.SelectComboItem(this.cmbTableAssetIDFld, this.m_pDatasourceInfo.AssetIDField, "");
        			WinControl.SelectComboItem(this.cmbTableDatetimeFld, this.m_pDatasourceInfo.DateTimeField, "");
        			WinControl.SelectComboItem(this.cmbTableValueFld, this.m_pDatasourceInfo.ValueField, "");
        			
        			break;
        		// Mirrors the Table case, using the layer combo boxes and ResetFieldCombo(false).
        		case TelemetryDatasourceType.Layer:
        			
        			// Set Data source = Layer
        			this.optLayer.Checked = true;
        			
        			// Set Layer value
        			WinControl.SelectComboItem(this.cmbLayer, this.m_pDatasourceInfo.URL, "");
        			
        			// Populate Asset ID field
        			await this.ResetFieldCombo(false);
        			
        			// Set param(s) value
        			WinControl.SelectComboItem(this.cmbLayerAssetIDFld, this.m_pDatasourceInfo.AssetIDField, "");
        			WinControl.SelectComboItem(this.cmbLayerDatetimeFld, this.m_pDatasourceInfo.DateTimeField, "");
        			WinControl.SelectComboItem(this.cmbLayerValueFld, this.m_pDatasourceInfo.ValueField, "");
        			
        			break;
        	}
        	
        	// Set query param.
        	this.txtQuery.Text = this.m_pDatasourceInfo.Query;
        	
        	// Return value
        	return true;
        }
        
        /// <summary>
        /// Checks only the controls of the checked option and stops at the first empty value with a
        /// message, returning false. Each branch assigns to m_pDatasourceInfo only after all of its
        /// checks pass, so a failed check leaves the stored settings as they were.
        /// </summary>
        private bool SaveData()
        {
        	// Declared variable(s)
        	string sValue = "";
        	
        	// Save param(s)
        	if (this.optFile.Checked)
        	{
        		// Get file value
        		sValue = this.txtFile.Text.Trim();
        		// The path is trimmed first, so a path of only spaces counts as empty.
        		if (string.IsNullOrEmpty(sValue))
        		{
        			// Warning
        			MessageBox.Show("SCADA file is empty.", "SCADA Data Manager");
        			return false;
        		}
        		// Check file existed?
        		if (!File.Exists(sValue))
        		{
        			// Warning
        			MessageBox.Show("SCADA file doesn't exist.", "SCADA Data Manager");
        			return false;
        		}
        		
        		// Set param(s)
        		this.m_pDatasourceInfo.URL = sValue;
        		// The AssetIDField, DateTimeField and ValueField values are left unchanged for a
        		// File source.
        		this.m_pDatasourceInfo.DataType = TelemetryDatasourceType.File;
        	}
        	else if (this.optTable.Checked)
        	{
        		// Get table value
        		sValue = this.cmbTable.Text;
        		// The combo text is checked rather than the selected item, so a typed name passes
        		// as long as it is not empty. Unlike the file path, it is not trimmed.
        		if (string.IsNullOrEmpty(sValue))
        		{
        			// Warning
        			MessageBox.Show("SCADA table is empty.", "SCADA Data Manager");
        			return false;
        		}
        		// Get Asset ID field
        		string sAssetIDField = this.cmbTableAssetIDFld.Text;
        		if (string.IsNullOrEmpty(sAssetIDField))
        		{
        			// Warning
        			MessageBox.Show("Asset ID field is empty.", "SCADA Data Manager");
        			return false;
        		}
        		// Get Datetime field
        		string sDateTimeField = this.cmbTableDatetimeFld.Text;
        		if (string.IsNullOrEmpty(sDateTimeField))
        		{
        			// Warning
        			MessageBox.Show("Sensor date & time field is empty.", "SCADA Data Manager");
        			return false;
        		}
        		// Get Value field
        		string sValueField = this.cmbTableValueFld.Text;
        		if (string.IsNullOrEmpty(sValueField))
        		{
        			// Warning
        			MessageBox.Show("Sensor value field is empty.", "SCADA Data Manager");
        			return false;
        		}
        		
        		// Set param(s)
        		this.m_pDatasourceInfo.URL = sValue;
        		this.m_pDatasourceInfo.AssetIDField = sAssetIDField;
        		this.m_pDatasourceInfo.DateTimeField = sDateTimeField;
        		this.m_pDatasourceInfo.ValueField = sValueField;
        		this.m_pDatasourceInfo.DataType = TelemetryDatasourceType.Table;
        	}
        	else if (this.optLayer.Checked)
        	{
        		// Get layer value
        		sValue = this.cmbLayer.Text;
        		if (string.IsNullOrEmpty(sValue))
        		{
        			// Warning
        			MessageBox.Show("SCADA layer is empty.", "SCADA Data Manager");
        			return false;
        		}
        		// Get Asset ID field
        		string sAssetIDField = this.cmbLayerAssetIDFld.Text;
        		if (string.IsNullOrEmpty(sAssetIDField))
        		{
        			// Warning
        			MessageBox.Show("Asset ID field is empty.", "SCADA Data Manager");
        			return false;
        		}
        		// Get Datetime field
        		string sDateTimeField = this.cmbLayerDatetimeFld.Text;
        		if (string.IsNullOrEmpty(sDateTimeField))
        		{
        			// Warning
        			MessageBox.Show("Sensor date & time field is empty.", "SCADA Data Manager");
        			return false;
        		}
        		// Get Value field
        		string sValueField = this.cmbLayerValueFld.Text;
        		if (string.IsNullOrEmpty(sValueField))
        		{
        			// Warning
        			MessageBox.Show("Sensor value field is empty.", "SCADA Data Manager");
        			return false;
        		}
        		
        		// Set param(s)
        		this.m_pDatasourceInfo.URL = sValue;
        		this.m_pDatasourceInfo.AssetIDField = sAssetIDField;
        		this.m_pDatasourceInfo.DateTimeField = sDateTimeField;
        		this.m_pDatasourceInfo.ValueField = sValueField;
        		this.m_pDatasourceInfo.DataType = TelemetryDatasourceType.Layer;
        	}
        	
        	// Set common param(s)
        	this.m_pDatasourceInfo.Query = this.txtQuery.Text.Trim();
        	
        	// Return value
        	return true;
        }
        
        /// <summary>
        /// Reads the name from the combo box that bTable selects and returns early when the name is
        /// empty, leaving the old field lists in place. Otherwise it finds the first standalone
        /// table or feature layer with that name in the active map and awaits
        /// LayerWrapper.GetFields. It then clears the three field combo boxes and refills them.
        /// Only String fields go into the Asset ID list, while every field goes into the date/time
        /// and value lists. Example: for fields Tag (String), Time (Date) and Reading (Double), the
        /// Asset ID list holds only Tag and the other two lists hold all three.
        /// </summary>
        private async Task ResetFieldCombo(bool bTable)
        {
        	// Declared variable(s)
			string sLayer = bTable ? this.cmbTable.Text : this.cmbLayer.Text;
			
        	// Reset fields combo box
        	if (string.IsNullOrEmpty(sLayer))
        	{
        		return;	
        	}
        	
        	// Get table fields
        	if (bTable)
        	{
        		// FirstOrDefault yields null when no standalone table has that name, and that
        		// value goes to GetFields as it is.
        		var oTable = MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
				var oList = await LayerWrapper.GetFields(oTable);
        		
        		// Add fields to combo box
        		this.cmbTableAssetIDFld.Items.Clear();
        		this.cmbTableDatetimeFld.Items.Clear();
    			this.cmbTableValueFld.Items.Clear();
        		// When no field list comes back, the three combo boxes stay empty after being
        		// cleared.
        		if (oList != null)
        		{
        			foreach (var fld in oList)
        			{
        				// Asset ID field must be string
        				if (fld.FieldType == FieldType.String)
        				{
	    					this.cmbTableAssetIDFld.Items.Add(fld.Name);
        				}
    					this.cmbTableDatetimeFld.Items.Add(fld.Name);
    					this.cmbTableValueFld.Items.Add(fld.Name);
        			}
        		}
        	}
        	else
        	{
        		// The true argument also searches inside group layers, and OfType drops layers
        		// with the same name that are not feature layers.
        		var oLayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
				var oList = await LayerWrapper.GetFields(oLayer);
        		
        		// Add fields to combo box
        		this.cmbLayerAssetIDFld.Items.Clear();
        		this.cmbLayerDatetimeFld.Items.Clear();
    			this.cmbLayerValueFld.Items.Clear();
        		if (oList != null)
        		{
        			foreach (var fld in oList)
        			{
        				// Asset ID field must be string
        				if (fld.FieldType == FieldType.String)
        				{
	    					this.cmbLayerAssetIDFld.Items.Add(fld.Name);
        				}
    					this.cmbLayerDatetimeFld.Items.Add(fld.Name);
    					this.cmbLayerValueFld.Items.Add(fld.Name);
        			}
        		}
        	}
        }
        
        // Event(s) handler
        private void cmbTable_SelectedIndexChanged(object sender, EventArgs e)
        {
        	// Asset ID field populate
        	this.ResetFieldCombo(true);
		}
        
        /// <summary>
        /// As with the table handler, the returned task is not awaited, so the handler returns
        /// before the field lists are filled.
        /// </summary>
        private void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
        	// Asset ID field populate
        	this.ResetFieldCombo(false);
		}

        /// <summary>
        /// Shared by all three radio buttons, so it runs for both the button being unchecked and
        /// the one being checked. Each visibility is recomputed from the current state, so both
        /// runs give the same result. The table and layer field combo boxes sit at the same
        /// positions, and only the set for the checked option is shown. The labels are shared by
        /// both sets.
        /// </summary>
        private void optDatatype_CheckedChanged(object sender, EventArgs e)
        {
        	// Adjust GUI
        	this.txtFile.Visible = this.optFile.Checked;
        	this.btnFile.Visible = this.optFile.Checked;
        	
        	this.lblTable.Visible = this.optTable.Checked;
        	this.cmbTable.Visible = this.optTable.Checked;
        	
        	this.lblLayer.Visible = this.optLayer.Checked;
        	this.cmbLayer.Visible = this.optLayer.Checked;
        	
        	// The query and field labels apply to both the Table and Layer options, so they show
        	// when either is checked.
        	this.lblQuery.Visible = (this.optTable.Checked || this.optLayer.Checked);
        	this.txtQuery.Visible = (this.optTable.Checked || this.optLayer.Checked);
        	
        	this.lblAssetIDFld.Visible = (this.optTable.Checked || this.optLayer.Checked);
        	this.cmbTableAssetIDFld.Visible = this.optTable.Checked;
        	this.cmbLayerAssetIDFld.Visible = this.optLayer.Checked;
        	
        	this.lblDatetimeFld.Visible = (this.optTable.Checked || this.optLayer.Checked);
        	this.cmbTableDatetimeFld.Visible = this.optTable.Checked;
        	this.cmbLayerDatetimeFld.Visible = this.optLayer.Checked;
        	
        	this.lblValueFld.Visible = (this.optTable.Checked || this.optLayer.Checked);
        	this.cmbTableValueFld.Visible = this.optTable.Checked;
        	this.cmbLayerValueFld.Visible = this.optLayer.Checked;
		}

        /// <summary>
        /// The filter lists .csv and .dat files first, then all files.
        /// </summary>
        private void btnFile_Click(object sender, EventArgs e)
        {
        	// Open File dialog
        	OpenFileDialog od = new OpenFileDialog();
        	od.Filter = "SCADA data (*.csv;*.dat)|*.csv;*.dat|All files (*.*)|*.*";
        	// Cancelling the dialog leaves the current path text untouched.
        	if (od.ShowDialog() != DialogResult.OK) return;
        	
        	// Get file name/folder
        	string sPath = od.FileName;
        	if (string.IsNullOrEmpty(sPath)) return;
        	
        	// Show selected path
        	this.txtFile.Text = sPath;
		}

        /// <summary>
        /// If SaveData fails, the dialog stays open so the user can correct the input after the
        /// warning.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
        	// Save data source
        	bool bOK = this.SaveData();
        	if (bOK)
        	{
        		this.m_bConnect = true;
        		// Set before closing so the caller sees the confirmed state as soon as the form
        		// closes.
        		this.Close();
        	}
		}
    }
}
