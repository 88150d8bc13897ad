/*
 * Runs a valve criticality analysis from a dialog. Init loads the isolation and customer settings
 * from the asset registry info into the controls, and Run writes them back. The progress form's
 * background worker then builds or takes a water model, splits its pipes, and walks each pipe to
 * find the group of pipes (a pond) that closing the nearest valves would cut off. Each pond
 * records its closed valves, pipes, length and customer count, and per-pipe and per-valve tables
 * point back to pond IDs. For digital-twin runs a hydraulic simulation adds low-pressure
 * customers. Results are held in m_pDataInfo for the report, map and export buttons, and the form
 * offers to save them when it closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.AssetModule;
using System.IO;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.GraphTree;
using ArcGIS.Desktop.Core;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using CyneTra.Core.Water;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Catalog;
using DevExpress.Utils;
using CyneTra.AssetModule.GISData;
using CyneTra.Core.Water.Surge;
using ArcGIS.Desktop.Editing;
using CyneTra.AssetModule.WQ;
using CyneTra.Core.Pipe.Break;
using System.Net.Sockets;
using ArcGIS.Desktop.Core.Geoprocessing;
using CyneTra.Core.CSV;

namespace CyneTra.ModelModule
{
	internal class frmValveCriticality : Form
	{
		/// <summary>
		/// Registry settings that the controls show and edit; SaveData writes the control values
		/// back into this same object before each run.
		/// </summary>
		CyneTra.Core.Info.AssetRegInfo m_pRegInfo;

		/// <summary>
		/// Latest results, either passed to Init or replaced by a finished run; the report, map,
		/// export and options buttons and the close prompt all read it.
		/// </summary>
		ValveCriticalityInfo m_pDataInfo;

		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton btnClear;
		private System.Windows.Forms.ToolStripButton btnRun;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton btnSummary;
		private System.Windows.Forms.ToolStripButton btnExport;
		private System.Windows.Forms.ComboBox cmbSystemValve;
		private System.Windows.Forms.ToolStripButton btnReport;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ComboBox cmbClosablePipes;
		private System.Windows.Forms.RadioButton optClosablePipes;
		private System.Windows.Forms.RadioButton optSystemValve;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.RadioButton optPipeIDField;
		private System.Windows.Forms.ComboBox cmbPipeIDField;
		private System.Windows.Forms.RadioButton optSearchDistance;
		private System.Windows.Forms.RadioButton optLateral;
		private System.Windows.Forms.ComboBox cmbLateral;
		private System.Windows.Forms.TextBox txtDistance;
		private System.Windows.Forms.ComboBox cmbCustomer;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label lblWhereClause;
		private System.Windows.Forms.TextBox txtWhereClause;
		private System.Windows.Forms.Label lblPressureUnit;
		private System.Windows.Forms.TextBox txtMinPressure;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cmbValveIDFld;
		private System.Windows.Forms.Label lblValveIDFld;
		private System.Windows.Forms.CheckBox chkSelection;
		private System.Windows.Forms.ToolStripButton btnMap;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripButton btnOptions;
		private System.Windows.Forms.TextBox txtValveSizeCutoff;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cmbValveSizeField;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// True while Init and ReadDataAsync fill the controls, so the SelectedIndexChanged
		/// handlers return at once instead of rebuilding the field combos from half-set values.
		/// </summary>
		bool m_bInit = false;

		/// <summary>
		/// Set when a run finishes or the report dialog reports changes; FormClosing only offers to
		/// save when this is true and results exist.
		/// </summary>
		bool m_bDirty = false;

		private System.ComponentModel.IContainer components = null;

		public frmValveCriticality()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills the closable-pipe, valve-layer, customer-layer and lateral-layer combos, then
		/// copies the saved settings into them. m_bInit is raised first and only cleared at the end
		/// of ReadDataAsync, so combo events fired while loading are ignored.
		/// </summary>
		public async Task<bool> Init(AssetRegInfo pRegInfo, ValveCriticalityInfo pDataInfo)
		{
			m_bInit = true;

			m_bDirty = false;

			m_pRegInfo = pRegInfo;

			m_pDataInfo = pDataInfo;

			// The blank first item lets the user pick no closable-pipe selection set; each saved
			// selection file adds its name without folder or extension, and empty names are
			// skipped.
			this.cmbClosablePipes.Items.Clear();

			cmbClosablePipes.Items.Add("");

			string[] filePaths = AssetService.GetInstance().GetSelectionFiles();
			if( filePaths != null)
			{
				foreach( string fn in filePaths )
				{
					string sName = Path.GetFileNameWithoutExtension( fn );
					if( string.IsNullOrEmpty( sName )) continue;

					cmbClosablePipes.Items.Add(sName);
				}
			}

			PopulateSystemValveLayerCombo( );
			PopulateCustomerLayerCombo();
			PopulateLateralLayerCombo();

			return await ReadDataAsync();
		}

		/// <summary>
		/// Lists every feature layer of the active map and preselects a valve layer by name. A
		/// layer named exactly "SYSTEM VALVES" or "SYSTEMVALVES" matches, and so does one that
		/// contains either text after its first character, because IndexOf &gt; 0 misses a match at
		/// position 0. If several layers match, the last one stays selected.
		/// </summary>
		void PopulateSystemValveLayerCombo()
		{
			// With no active map view the combo keeps its old items.
			if (MapView.Active == null) return;

			IEnumerable<FeatureLayer>  allFeatureLayers = from layer in MapView.Active.Map.GetLayersAsFlattenedList()
															  where layer is FeatureLayer
															  select layer as FeatureLayer;

			cmbSystemValve.Items.Clear();

            foreach (FeatureLayer layer in allFeatureLayers)
            {
                cmbSystemValve.Items.Add(layer.Name);
				if ((layer.Name.ToUpper() == "SYSTEM VALVES") || (layer.Name.ToUpper() == "SYSTEMVALVES") || (layer.Name.ToUpper().IndexOf("SYSTEM VALVE") > 0) || (layer.Name.ToUpper().IndexOf("SYSTEMVALVE") > 0))
                {
                    cmbSystemValve.SelectedIndex = cmbSystemValve.Items.Count - 1;
                }
			}
		}

		/// <summary>
		/// Same layer listing for the customer combo. "METER" and "METERS" must match exactly,
		/// "SERVICECONNECTION" matches anywhere in the name (&gt; -1), and "CUSTOMER" only after
		/// the first character (&gt; 0); the last match in map order wins.
		/// </summary>
		void PopulateCustomerLayerCombo()
		{
			if (MapView.Active == null) return;

			IEnumerable<FeatureLayer> allFeatureLayers = from layer in MapView.Active.Map.GetLayersAsFlattenedList()
														 where layer is FeatureLayer
														 select layer as FeatureLayer;

			cmbCustomer.Items.Clear();

			foreach (FeatureLayer layer in allFeatureLayers)
			{
				cmbCustomer.Items.Add(layer.Name);

				// Make "Meters" selected by default.
				if ((layer.Name.ToUpper() == "METER") ||
					(layer.Name.ToUpper() == "METERS") ||
					(layer.Name.ToUpper().IndexOf("SERVICECONNECTION") > -1) ||
					(layer.Name.ToUpper().IndexOf("CUSTOMER") > 0))
				{
					cmbCustomer.SelectedIndex = cmbCustomer.Items.Count - 1;
				}
			}
		}

		/// <summary>
		/// Offers only polyline feature layers as laterals, after a blank first item that means no
		/// lateral layer; a layer named exactly "LATERAL" in any case is preselected.
		/// </summary>
		void PopulateLateralLayerCombo()
		{
			if (MapView.Active == null) return;

			IEnumerable<FeatureLayer> allFeatureLayers = from layer in MapView.Active.Map.GetLayersAsFlattenedList()
														 where layer is FeatureLayer
														 select layer as FeatureLayer;

			cmbLateral.Items.Clear();

			cmbLateral.Items.Add("");

			foreach (FeatureLayer layer in allFeatureLayers)
			{
				if (layer.ShapeType != esriGeometryType.esriGeometryPolyline) continue;

				cmbLateral.Items.Add(layer.Name);

				// Put "Lateral" in as the default
				if (layer.Name.ToUpper() == "LATERAL")
				{
					cmbLateral.SelectedIndex = cmbLateral.Items.Count - 1;
				}
			}
		}

		/// <summary>
		/// Copies the saved settings into the controls. The order matters: each layer name is set
		/// before its Reset…Controls call, because those methods read the combo text to find the
		/// layer and refill the field combos, and the field names can only be selected once those
		/// lists exist.
		/// </summary>
		async Task<bool> ReadDataAsync()
		{
			// Creates an empty IsolationInfo so the pipe-list menu handlers never find it null
			// after the form has loaded.
			if( m_pRegInfo.IsolationInfo == null ) m_pRegInfo.IsolationInfo = new IsolationInfo();

			// Any method other than ClosablePipes is shown as the system valve option.
			if (m_pRegInfo.IsolationMethod == ValveIsolationMethod.ClosablePipes)
				optClosablePipes.Checked = true;
			else
				optSystemValve.Checked = true;

            cmbSystemValve.Text = m_pRegInfo.IsolationValveLayer;
            txtWhereClause.Text = m_pRegInfo.IsolationValveWhereClause;

            await ResetValveLayerControls();
            WinControl.SelectComboItem(this.cmbValveIDFld, m_pRegInfo.IsolationValveIDFld, "");
			WinControl.SelectComboItem(this.cmbValveSizeField, m_pRegInfo.IsolationValveSizeFld, "");

			WinControl.SelectComboItem(this.cmbClosablePipes, m_pRegInfo.IsolationClosablePipes, "");
			txtValveSizeCutoff.Text = m_pRegInfo.IsolationValveSizeCutoff.ToString();

            // Any select method other than LateralLayer or PipeIDField falls back to the
            // search-distance option.
            if (m_pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.LateralLayer)
                optLateral.Checked = true;
            else if (m_pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.PipeIDField)
                optPipeIDField.Checked = true;
            else
                optSearchDistance.Checked = true;


            cmbCustomer.Text = m_pRegInfo.IsolationCustomerLayer;
			await ResetCustomerLayerControls();

			cmbLateral.Text = m_pRegInfo.IsolationLateralLayer;

			txtDistance.Text = m_pRegInfo.IsolationCustomerSearchDistance.ToString();

			cmbPipeIDField.Text = m_pRegInfo.IsolationPipeIDField;
		
			// The pipe selection count is read each time the form loads; with nothing selected the
			// checkbox is disabled, and SaveData and DoWorkRun then treat it as unchecked even
			// when the saved flag is true.
			int nCount = (int)await AssetModule.AssetModule.GetSelectionCount(AssetIDType.Pipe);
			chkSelection.Checked = m_pRegInfo.IsolationApplyPipeSelection;
			chkSelection.Enabled = nCount > 0;
			if (nCount > 0)
			{
				// For example, 12 selected pipes give "Apply to selected pipes only (12
				// selected).".
				chkSelection.Text = "Apply to selected pipes only (" + nCount.ToString() + " selected).";
			}

			m_bInit = false;

			return true;
		}

		/// <summary>
		/// Rebuilds the pipe-ID-field choices from the customer layer named in cmbCustomer. Only
		/// string fields are offered, after a blank first item. If the layer name is empty, the
		/// layer isn't found or its fields can't be read, the combo is left cleared.
		/// </summary>
		async Task ResetCustomerLayerControls()
		{
			if (MapView.Active == null) return;

			cmbPipeIDField.Items.Clear();

			string sLayer = this.cmbCustomer.Text;
			if (string.IsNullOrEmpty(sLayer)) return;

			// FindLayers is given true so layers inside group layers are searched too; only the
			// first feature layer with that name is used.
			var layer = MapView.Active.Map.FindLayers(sLayer,true).OfType<FeatureLayer>().FirstOrDefault();
			if (layer == null) return;

			List<string> oAssetField = new List<string>();

			var oList = await LayerWrapper.GetFields(layer);
			if (oList == null) return;

			cmbPipeIDField.Items.Add("");
 
			foreach (ArcGIS.Core.Data.Field fld in oList)
			{
				if (fld.FieldType == ArcGIS.Core.Data.FieldType.String)
					cmbPipeIDField.Items.Add(fld.Name);
			}
		}

		/// <summary>
		/// Writes every control back into m_pRegInfo and always returns true. Text that Str2Dbl
		/// cannot read is passed with 0 as its default, so a blank cutoff or distance is stored as
		/// 0.
		/// </summary>
		private bool SaveData()
		{
			if (optClosablePipes.Checked)
				m_pRegInfo.IsolationMethod = ValveIsolationMethod.ClosablePipes;
			else
				m_pRegInfo.IsolationMethod = ValveIsolationMethod.SystemValve;

			m_pRegInfo.IsolationValveLayer = this.cmbSystemValve.Text;
			m_pRegInfo.IsolationValveWhereClause = this.txtWhereClause.Text;

			m_pRegInfo.IsolationClosablePipes = this.cmbClosablePipes.Text;
			m_pRegInfo.IsolationValveIDFld = this.cmbValveIDFld.Text;
			m_pRegInfo.IsolationValveSizeFld = this.cmbValveSizeField.Text;

            m_pRegInfo.IsolationValveSizeCutoff =  StringHandling.Str2Dbl(this.txtValveSizeCutoff.Text, 0);

			if (optLateral.Checked)
                m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.LateralLayer;
            else if (optPipeIDField.Checked)
                m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.PipeIDField;
            else
                m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.SearchDistance;

            m_pRegInfo.IsolationCustomerLayer = this.cmbCustomer.Text;
            m_pRegInfo.IsolationLateralLayer = this.cmbLateral.Text;
            m_pRegInfo.IsolationCustomerSearchDistance =  StringHandling.Str2Dbl(this.txtDistance.Text, 0);

			m_pRegInfo.IsolationPipeIDField = this.cmbPipeIDField.Text;

			// Stored only when the box is both checked and enabled, matching the test DoWorkRun
			// uses.
			m_pRegInfo.IsolationApplyPipeSelection = chkSelection.Checked && chkSelection.Enabled;

            return true;
		}

		/// <summary>
		/// Saves the settings, then hands the run to the progress form. DoWorkRun is attached to
		/// that form's BackgroundWorker, and the form is shown without blocking so the worker can
		/// report progress and close itself when done (AutoClose).
		/// </summary>
		private async void btnRun_Click(object sender, EventArgs e)
		{
			if( !SaveData() ) return;

			ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Valve Criticality Run Status");

			// A GIS-based run starts by building connectivity, so the first status message says
			// so.
			if( m_pRegInfo.IsolationBasedOn == IsolationBased.GISNetwork )
				pProgressInfo.Message = "Building connectivity…";

			frmCreateProgressStatus frm = new frmCreateProgressStatus();
			frm.AutoClose = true;
			frm.BackgroundWorker.DoWork += DoWorkRun;

			if (!frm.Init(pProgressInfo, true)) return;

			// Registering the status object with ModelService lets other code update the same
			// progress display.
			ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
			frm.Show();
		}

		/// <summary>
		/// Expands a list of pipe IDs so that it also covers the pieces made when a pipe is split.
		/// For example, "P7" yields "P7", "P7_PART2" and "P7_PART3". Returns null for a null or
		/// empty list.
		/// </summary>
		private HashSet<string> AddSplitedPipes( List<string> pList )
		{
			if( pList == null || pList.Count < 1 )
				return null;

			HashSet<string> oResults = new HashSet<string>();
			foreach( string sPipeID in pList )
			{
				if( !oResults.Contains( sPipeID )) oResults.Add(sPipeID); 
				if (!oResults.Contains(sPipeID + "_PART2")) oResults.Add(sPipeID + "_PART2");
				if (!oResults.Contains(sPipeID + "_PART3")) oResults.Add(sPipeID + "_PART3");
            }

			return oResults;
        }

		/// <summary>
		/// Looks up a saved selection set by ID and returns its pipe asset IDs. Returns null when
		/// the ID is empty, the set isn't found or it holds no pipes. The model argument is not
		/// read.
		/// </summary>
		private HashSet<string> GetValvePipeSet( string sSelSetID, CyneTra.Core.Water.WaterModelInfo pModelInfo )
		{
			if( string.IsNullOrEmpty( sSelSetID ) ) return null;

			var pSelSetInfo = AssetService.GetInstance().GetSelectionInfo( sSelSetID );
			if (pSelSetInfo == null)
				return null;
			var pPipeSet = pSelSetInfo.GetAssetIDs((int)AssetType.Pipe);
			if (pPipeSet != null && pPipeSet.Count < 1)
				return null;

			return pPipeSet;
		}

		/// <summary>
		/// The background run. It gets a water model (built from GIS or taken from the digital
		/// twin), optionally loads closable pipes, splits the model's pipes, and computes the
		/// ponds. It then adds customer categories and, for digital-twin runs, low-pressure
		/// customers, stores the result and opens the report on the UI thread. Each early return
		/// shows an error and leaves m_pDataInfo unchanged.
		/// </summary>
		private void DoWorkRun(object sender, DoWorkEventArgs e)
		{
			bool bApplySelection = chkSelection.Enabled && chkSelection.Checked;

			WaterModelInfo pWaterModelInfo;
			// Build GIS connectivity when based on GIS. 
			if (m_pRegInfo.IsolationBasedOn == IsolationBased.GISNetwork)
			{
				ModelBuilder pModelBuilder = new ModelBuilder();
				var pModelBldResult = pModelBuilder.CreateWaterModelAsync(bApplySelection);
				// Each awaited step is polled in 100 ms waits with DoEvents between them, so
				// queued Windows messages keep being processed while the task runs; the same
				// pattern is used for every step below.
				while (!pModelBldResult.Wait(100))
				{
					System.Windows.Forms.Application.DoEvents();
				}
				pWaterModelInfo = pModelBldResult.Result;

				// A model with no pipes is treated the same as a failed build.
				if (pWaterModelInfo == null || pWaterModelInfo.Pipes == null || pWaterModelInfo.Pipes.Count < 1)
				{
					ServiceModule.ShowMsg("Could not build GIS connectivity.", MessageCategory.Error);
					return;
				}
			}
			else
			{
				pWaterModelInfo = ModelService.GetInstance().ModelInfo;

				if (pWaterModelInfo == null || pWaterModelInfo.Pipes == null || pWaterModelInfo.Pipes.Count < 1)
				{
					ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Error);
					return;
				}
			}

			// From here the settings are read from the AssetService's registry info rather than
			// from m_pRegInfo.
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return;

			HashSet<string> pValvePipeSet = null;
			// In closable-pipe mode the chosen selection set supplies the pipes that act as
			// valves; the run stops if that set is missing or empty.
			if ( pRegInfo.IsolationMethod == ValveIsolationMethod.ClosablePipes)
			{
				pValvePipeSet = GetValvePipeSet(pRegInfo.IsolationClosablePipes, pWaterModelInfo);
				if (pValvePipeSet == null || pValvePipeSet.Count < 1)
				{
					ServiceModule.ShowMsg("Closable pipe selection set is empty.", MessageCategory.Error);
					return;
				}
			}

			BackgroundWorker worker = sender as BackgroundWorker;

			// pValveSizeDict and pPipeCustomCatDict start empty and are filled by the split step;
			// the valve sizes are later used to sort closed valves into small and large, and the
			// customer categories are used for the customer totals.
			Dictionary<string, string> pZoneValvePipe = new Dictionary<string, string>();
			Dictionary<string, double> pValveSizeDict = new Dictionary<string, double>();
			Dictionary<string, Dictionary<string, CustomerCount>> pPipeCustomCatDict = new Dictionary<string, Dictionary<string, CustomerCount>>();

			CyneTra.Core.Water.WaterModelInfo pModelInfo;
			// The split method depends on the isolation mode: the null third-to-last argument goes
			// with the system-valve split, while the closable-pipe split also receives the set of
			// valve pipes.
			if (pValvePipeSet == null)
			{
				var pSplitModelResult = IsolationUtl.GetPipeSplitModel(worker, e, pWaterModelInfo, bApplySelection, pValveSizeDict, pPipeCustomCatDict, null);
				while (!pSplitModelResult.Wait(100))
				{
					System.Windows.Forms.Application.DoEvents();
				}
				pModelInfo = pSplitModelResult.Result;
			}
			else
			{
				var pSplitModelResult = IsolationUtl.GetPipeSplitModelByClosablePipes(worker, e, pWaterModelInfo, bApplySelection, pValvePipeSet, pValveSizeDict, pPipeCustomCatDict);
				while (!pSplitModelResult.Wait(100))
				{
					System.Windows.Forms.Application.DoEvents();
				}
				pModelInfo = pSplitModelResult.Result;
			}
			if (pModelInfo == null)
			{
				ServiceModule.ShowMsg("Could not split the pipes.", MessageCategory.Error);
				return;
			}

			HashSet<string> pSelectedPipeSet = null;
			// The selected pipe IDs are expanded with their _PART2 and _PART3 names so that pipes
			// split in the step above still count as selected.
			if (bApplySelection)
			{
				var pSelectedPipeResult = ModelWrapper.GetSelectionIDListAsync((int)AssetType.Pipe);
				while (!pSelectedPipeResult.Wait(100))
				{
					System.Windows.Forms.Application.DoEvents();
				}
				List<string> pSelectedPipeIDList = pSelectedPipeResult.Result;
				if (pSelectedPipeIDList != null && pSelectedPipeIDList.Count > 0)
				{
					pSelectedPipeSet = AddSplitedPipes(pSelectedPipeIDList);
				}
			}

            this.UseWaitCursor = true;
            // The worker argument is passed as null, so progress reporting and cancellation checks
            // inside GetValveCriticalityInfo are skipped for this call.
            var pValveCriticalResult = GetValveCriticalityInfo( null, e, pSelectedPipeSet, pModelInfo, pValvePipeSet, pValveSizeDict, pRegInfo.EditValveLatDist, pRegInfo.IsolationClosedValveClause);
			while (!pValveCriticalResult.Wait(100))
			{
				System.Windows.Forms.Application.DoEvents();
			}
			ValveCriticalityInfo pVavleCriticalityInfo = pValveCriticalResult.Result;
			if (pVavleCriticalityInfo == null)
			{
				ServiceModule.ShowMsg("No valve criticality has been calculated.", MessageCategory.Error);
				return;
			}

			// Only digital-twin runs are simulated; any other basis gets only the categorized
			// customer counts.
			if (m_pRegInfo.IsolationBasedOn == IsolationBased.DigitalTwin)
			{
				string sErrMsg = "";

				// Run hydraulic simulation to find any low pressure pipes
				Dictionary<string, List<string>> pPoundLowPressPipeDict = null;
				// The low-pressure pipe dictionary is only created when there are customer
				// categories; otherwise null is passed to the simulation.
				if (pPipeCustomCatDict != null && pPipeCustomCatDict.Count > 0)
					pPoundLowPressPipeDict = new Dictionary<string, List<string>>();

				if (!RunValveCriticalitySimulation(pVavleCriticalityInfo, pPoundLowPressPipeDict, ref sErrMsg))
				{
					ServiceModule.ShowMsg("Could not run Valve Criticality simulation. " + sErrMsg, MessageCategory.Error);
					return;
				}

				// Calculate the categorized customers
				pVavleCriticalityInfo.CalculateCategorizedCustomers(pPipeCustomCatDict);

				// Calculate the customers with low pressure
				pVavleCriticalityInfo.CalculateLowPressureCustomers(pPipeCustomCatDict, pPoundLowPressPipeDict);
			}
			else
			{
				pVavleCriticalityInfo.CalculateCategorizedCustomers(pPipeCustomCatDict);
			}
			this.UseWaitCursor = false;

			// Save the results and show the report.
			m_pDataInfo = pVavleCriticalityInfo;
			m_bDirty = true;

			// Forces the progress display to 100 percent so the auto-closing progress form can
			// finish even when the last reported step was lower. Any exception from ReportProgress
			// here is ignored.
			if (worker != null && m_pDataInfo != null)
			{
				if (frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached < 100)
				{
					frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = 100;
					try { worker.ReportProgress(100); } catch { }
				}
			}

			// The report dialog and the log entry run through the WPF dispatcher, which hands them
			// to the application's UI thread instead of this worker thread.
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				btnReport_Click(null, null);
				CyneTra.Application.Logger.AddLog(LogArea.Scenario, LogAction.RunScenario, "Valve Criticality Analysis", "", "Run Valve Criticality Analysis.");
			});
		}

		/// <summary>
		/// Writes the result's model to "Base.inp" in the valve criticality data folder and runs
		/// the simulation from that file through ModelService. Returns false when the result has no
		/// model or the file was not produced; otherwise it returns ModelService's result, which
		/// may also fill sErrMsg and the low-pressure pipe dictionary.
		/// </summary>
		private bool RunValveCriticalitySimulation(ValveCriticalityInfo pDataInfo, Dictionary<string, List<string>> pPoundLowPressPipeDict, ref string sErrMsg)
		{
			if (pDataInfo.ModelInfo == null) return false;

			string sDataPath = CyneTra.Application.AssetService.GetInstance().GetValveCriticalityDataPath(true);

			string sInpFileName = Path.Combine(sDataPath, "Base.inp");
			pDataInfo.ModelInfo.ExportEPANETInpFile(sInpFileName);
			if (!File.Exists(sInpFileName)) return false;

			bool bRet = CyneTra.Application.ModelService.GetInstance().RunValveCriticality(sInpFileName, pDataInfo, pPoundLowPressPipeDict, ref sErrMsg, "");

			return bRet;
		}

		/// <summary>
		/// Adds up the customer counts of the pond's pipes, as read by GetPipeAffectedCustomers;
		/// IDs missing from the pipe dictionary add nothing and a null set gives 0.
		/// </summary>
		private int GetPondedAffectedCustomers(HashSet<string> pPipeSet, Dictionary<string, Pipe> pPipeDict )
		{
			if( pPipeSet == null ) return 0;

			int nAffectedCustomers = 0;
			foreach( string sPipeID in pPipeSet )
			{
				if( !pPipeDict.ContainsKey( sPipeID ) )
					continue;

				int nPipeAffectedCustomers = GetPipeAffectedCustomers( pPipeDict[sPipeID] );
				nAffectedCustomers += nPipeAffectedCustomers;
			}

			return nAffectedCustomers;
		}

		/// <summary>
		/// Adds up the lengths of the pond's pipes and rounds to one decimal place; for example
		/// 12.34 + 5.02 = 17.36 becomes 17.4. IDs missing from the dictionary are skipped.
		/// </summary>
		private double GetPondedPipeLength(HashSet<string> pPipeSet, Dictionary<string, Pipe> pPipeDict )
		{
			if( pPipeSet == null ) return 0;
			double rPipeLength = 0;
			foreach( string sPipeID in pPipeSet )
			{
				if( !pPipeDict.ContainsKey( sPipeID ) )
					continue;

				rPipeLength += pPipeDict[sPipeID].Length;
			}

			rPipeLength = Math.Round(rPipeLength, 1);
			
			return rPipeLength;
		}

		/// <summary>
		/// The customer count for a pipe is read from its Description text, with 0 passed as the
		/// default; a null pipe or an empty Description gives 0. For example "15" gives 15.
		/// </summary>
		private int GetPipeAffectedCustomers( Pipe pPipe )
		{
			if( pPipe == null ) return 0;
			if( string.IsNullOrEmpty( pPipe.Description ) ) return 0;

			return StringHandling.Str2Int( pPipe.Description, 0 );
		}

		/// <summary>
		/// Counts closed valves by size: a size at or below the cutoff is small and anything larger
		/// is large. With a cutoff of 8 and sizes 6, 8 and 12, the result is 2 small and 1 large.
		/// Valves with no recorded size are not counted, and both counts are reset to 0 first, so a
		/// null or empty input returns 0 and 0.
		/// </summary>
		private void CategorizeValves(HashSet<string> pValveSet, Dictionary<string, double> pValveDict, double rSizeCutoff, ref int nSmallValves, ref int nLargeValve)
		{
			nSmallValves = 0;
			nLargeValve = 0;
			if (pValveSet == null || pValveDict == null || pValveDict.Count < 1) return;

			foreach( string sValveID in pValveSet )
			{
				if (!pValveDict.ContainsKey(sValveID)) continue;

				if (pValveDict[sValveID] <= rSizeCutoff)
					nSmallValves++;
				else
					nLargeValve++;
			}
		}

		/// <summary>
		/// Walks every pipe and, for each one not yet placed in a pond, asks IsolationUtl which
		/// pipes would be cut off and which valves must close. Each result with at least one closed
		/// valve becomes a new pond, numbered from 1 in pipe order. Every pond pipe is mapped to
		/// its pond, and every closed valve gets the pond's totals added to its own. Returns null
		/// on missing settings, an empty model, no closable valves, a failed graph build or
		/// cancellation.
		/// </summary>
		private async Task<ValveCriticalityInfo> GetValveCriticalityInfo(BackgroundWorker worker, DoWorkEventArgs e, HashSet<string> pSelectedPipeSet, WaterModelInfo pModelInfo, HashSet<string> pValvePipeSet, Dictionary<string, double> pValveDict, double rValveLatDistance = 0.1, string sClosedValveFilter = "")
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return null;

			if (pModelInfo.Pipes == null) return null;
			int nPipeCount = pModelInfo.Pipes.Count;
			if (nPipeCount < 1) return null;

			// Maps closable valve nodes in the model to valve IDs; without any closable valve no
			// pond can form, so the method stops.
			Dictionary<string, string> pClosableValveDict = IsolationUtl.GetClosableValveNodeDict(pModelInfo);
			if (pClosableValveDict == null || pClosableValveDict.Count < 1) return null;

			CyneTra.Core.GraphTree.Map pGraphMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pModelInfo, null, null, false, false);
			if (pGraphMap == null) return null;

			Dictionary<string, CyneTra.Core.GraphTree.Node> pGraphNodeDict = pGraphMap.GetNodeDictionary();

			if (worker != null)
			{
				frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = 0;
				frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = nPipeCount;
				frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Obtaining valve criticality information...";
			}

			Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
			Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();

			ValveCriticalityInfo pValveCriticalityInfo = new ValveCriticalityInfo();
			pValveCriticalityInfo.PoundInfos = new List<PoundInfo>();
			pValveCriticalityInfo.ValvePoundInfos = new Dictionary<string, ValvePoundInfo>();
			pValveCriticalityInfo.PipePoundInfos = new Dictionary<string, PipePoundInfo>();
			// Options set earlier with the Options button are carried into the new result, so they
			// survive a rerun.
			if (m_pDataInfo != null) pValveCriticalityInfo.BreakConsequenceOption = m_pDataInfo.BreakConsequenceOption;
			if (pValveCriticalityInfo.BreakConsequenceOption == null) pValveCriticalityInfo.BreakConsequenceOption = new OptionBreakConsequence();

			// Get pipes on transmission lines
			HashSet<string> pTransmissionPipes = null;
			if (!string.IsNullOrEmpty(pRegInfo.IsolationTransmSel))
			{
				SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(pRegInfo.IsolationTransmSel);
				if (pSelInfo != null)
				{
					pTransmissionPipes = pSelInfo.GetAssetIDs((int)AssetType.Pipe);
				}
			}

			HashSet<string> pTargetPipes = null;
			if (!string.IsNullOrEmpty(pRegInfo.IsolationTargetSel))
			{
				SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(pRegInfo.IsolationTargetSel);
				if (pSelInfo != null)
				{
					pTargetPipes = pSelInfo.GetAssetIDs((int)AssetType.Pipe);
				}
			}

			int nCounter = 0;
			int nPoundIndex = 0;
			List<ValvePipeInfo> pValvePipeList = new List<ValvePipeInfo>();

			bool bCancel = false;

			foreach (CyneTra.Core.Water.Pipe pPipe in pModelInfo.Pipes)
			{
				if (worker != null)
				{
					if (worker.CancellationPending)
					{
						e.Cancel = true;
						bCancel = true;
						break;
					}
				}

				nCounter++;
				// Integer percentage: for example, pipe 3 of 7 gives 300 / 7 = 42. Progress is
				// only reported when that value rises.
				int percentComplete = 100 * nCounter / nPipeCount;

				if (worker != null)
				{
					if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
					{
						frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
						worker.ReportProgress(percentComplete);
					}
				}

				// Pipe must be active
				if (!pPipe.Active)
				{
					continue;
				}

				string sPipeID = StringHandling.DBObj2Str(pPipe.AssetId);
				if (string.IsNullOrWhiteSpace(sPipeID))
				{
					continue;
				}

				// Check if pipe is selected
				if (pSelectedPipeSet != null && !pSelectedPipeSet.Contains(sPipeID))
				{
					continue;
				}

				// Check if it is target pipe
				if (pTargetPipes != null)
				{
					if (!pTargetPipes.Contains(sPipeID))
					{
						continue;
					}
				}

				// See if the pipe is already counted.
				if (pValveCriticalityInfo.PipePoundInfos.ContainsKey(sPipeID))
				{
					continue;
				}

				// Skip if this pipe is a closable valve
				if (pValvePipeSet != null && pValvePipeSet.Contains(sPipeID))
				{
					continue;
				}

				// Count this pipe
				HashSet<string> pClosedValveset = new HashSet<string>();
				HashSet<string> pIsolatePipeSet = IsolationUtl.IsolateBrokenPipeWithoughtSource(pPipe, pTransmissionPipes, pGraphMap, pGraphNodeDict, pClosedValveset, pClosableValveDict, "", pSelectedPipeSet);

				if (pIsolatePipeSet == null || pIsolatePipeSet.Count < 1)
				{
					continue;
				}

				if (pClosedValveset.Count > 0)
				{
					nPoundIndex++;

					int nPondAffected = GetPondedAffectedCustomers(pIsolatePipeSet, pPipeDict);
					double rPondLength = GetPondedPipeLength(pIsolatePipeSet, pPipeDict);

					PoundInfo pPondInfo = new PoundInfo();
					int nSmallVavles = 0;
					int nLargeVavles = 0;

					pPondInfo.PoundID = nPoundIndex.ToString();
					pPondInfo.ValveIDs = pClosedValveset;
					if (!string.IsNullOrEmpty(m_pRegInfo.IsolationValveSizeFld))
						CategorizeValves(pClosedValveset, pValveDict, m_pRegInfo.IsolationValveSizeCutoff, ref nSmallVavles, ref nLargeVavles);

					pPondInfo.SmallValves = nSmallVavles;
					pPondInfo.LargeValves = nLargeVavles;
					pPondInfo.PipeIDs = pIsolatePipeSet;
					pPondInfo.CustomerCount = nPondAffected;
					pPondInfo.PipeLength = rPondLength;

					pValveCriticalityInfo.PoundInfos.Add(pPondInfo);

					// Each pond pipe points to this pond only if no earlier pond has claimed it;
					// its own customer count is stored with it.
					foreach (string sAssetID in pIsolatePipeSet)
					{
						if (string.IsNullOrEmpty(sAssetID) || !pPipeDict.ContainsKey(sAssetID))
							continue;

						if (pValveCriticalityInfo.PipePoundInfos.ContainsKey(sAssetID))
							continue;

						Pipe pPipeRec = pPipeDict[sAssetID];
						if (pPipeRec == null)
							continue;

						pValveCriticalityInfo.PipePoundInfos[sAssetID] = new PipePoundInfo();
						pValveCriticalityInfo.PipePoundInfos[sAssetID].AssetID = sAssetID;
						pValveCriticalityInfo.PipePoundInfos[sAssetID].PoundID = pPondInfo.PoundID;
						pValveCriticalityInfo.PipePoundInfos[sAssetID].ConnectedCustomers = GetPipeAffectedCustomers(pPipeRec);
					}

					// Compute Valve int count
					foreach (string sAssetID in pClosedValveset)
					{
						if (string.IsNullOrEmpty(sAssetID))
							continue;

						if (!pClosableValveDict.ContainsKey(sAssetID))
							continue;

						// Closed-valve entries are node IDs; the dictionary turns them into valve
						// IDs, and entries that are not listed there are skipped.
						string sValveID = pClosableValveDict[sAssetID];
						if (string.IsNullOrEmpty(sValveID))
							continue;

						// See if demand is connecetd to valve node
						if (pJunctionDict.ContainsKey(sValveID))
						{
							Junction junction = pJunctionDict[sValveID];
							if (junction.HasDemand())
							{
								// Get all conections
								if (pGraphNodeDict.ContainsKey(sValveID))
								{
									CyneTra.Core.GraphTree.Node graphNode = pGraphNodeDict[sValveID];
									if (graphNode != null && graphNode.Connections != null)
									{
										foreach (CyneTra.Core.GraphTree.Edge connection in graphNode.Connections)
										{
											// If service pipe is not in already isolated pipes, add it to DemandPipes
											if (pPondInfo.PipeIDs != null && pPondInfo.PipeIDs.Contains(connection.Name))
												continue;

											if (pPondInfo.DemandPipes == null) pPondInfo.DemandPipes = new HashSet<string>();
											if (pPondInfo.DemandPipes.Contains(connection.Name))
												continue;
											pPondInfo.DemandPipes.Add(connection.Name);
										}
									}
								}
							}
						}

						// The "ATVALVE_" prefix is removed before keying the valve table; for
						// example "ATVALVE_V12" is stored as "V12". A valve closed for several
						// ponds collects every pond ID and the sum of their lengths and customers,
						// and its length is rounded to one decimal after each addition.
						sValveID = sValveID.Replace("ATVALVE_", "");
						if (!pValveCriticalityInfo.ValvePoundInfos.ContainsKey(sValveID))
						{
							pValveCriticalityInfo.ValvePoundInfos[sValveID] = new ValvePoundInfo();
							pValveCriticalityInfo.ValvePoundInfos[sValveID].AssetID = sValveID;
						}
						if (pValveCriticalityInfo.ValvePoundInfos[sValveID].PoundIDs == null) pValveCriticalityInfo.ValvePoundInfos[sValveID].PoundIDs = new List<string>();
						pValveCriticalityInfo.ValvePoundInfos[sValveID].PoundIDs.Add(pPondInfo.PoundID);
						pValveCriticalityInfo.ValvePoundInfos[sValveID].PipeCount += pPondInfo.PipeCount;
						pValveCriticalityInfo.ValvePoundInfos[sValveID].PipeLength += pPondInfo.PipeLength;
						pValveCriticalityInfo.ValvePoundInfos[sValveID].PipeLength = Math.Round(pValveCriticalityInfo.ValvePoundInfos[sValveID].PipeLength, 1);
						pValveCriticalityInfo.ValvePoundInfos[sValveID].CustomerCount += pPondInfo.CustomerCount;
					}

					// In closable-pipe mode, the closable pipes that bound the pond are added to
					// it along with their customers and length; these additions come after the
					// per-valve totals above, so those totals do not include them. A pipe already
					// tied to another pond gets both IDs, for example "3" becomes "3,5".
					if (pValvePipeSet != null && pPondInfo.PipeIDs != null)
					{
						foreach (string sNodeID in pClosedValveset)
						{
							if (string.IsNullOrEmpty(sNodeID))
								continue;

							if (!pClosableValveDict.ContainsKey(sNodeID))
								continue;

							string sID = pClosableValveDict[sNodeID];
							if (string.IsNullOrEmpty(sID) || !pPipeDict.ContainsKey(sID))
								continue;

							if (pPondInfo.PipeIDs.Contains(sID))
								continue;

							Pipe pPipeRec = pPipeDict[sID];
							if (pPipeRec == null)
								continue;

							int nAddCustomers = 0;
							if (pValveCriticalityInfo.PipePoundInfos.ContainsKey(sID))
							{
								pValveCriticalityInfo.PipePoundInfos[sID].PoundID = pValveCriticalityInfo.PipePoundInfos[sID].PoundID + "," + pPondInfo.PoundID;
								nAddCustomers = pValveCriticalityInfo.PipePoundInfos[sID].ConnectedCustomers;
							}
							else
							{
								pValveCriticalityInfo.PipePoundInfos[sID] = new PipePoundInfo();
								pValveCriticalityInfo.PipePoundInfos[sID].AssetID = sID;
								pValveCriticalityInfo.PipePoundInfos[sID].PoundID = pPondInfo.PoundID;
								nAddCustomers = GetPipeAffectedCustomers(pPipeRec);
								pValveCriticalityInfo.PipePoundInfos[sID].ConnectedCustomers = nAddCustomers;
							}
							pPondInfo.CustomerCount += nAddCustomers;
							pPondInfo.PipeLength += pPipeRec.Length;
							pPondInfo.PipeIDs.Add(sID);
						}
					}
				}
			}

			// A cancelled walk discards the partial results.
			if (bCancel) return null;

			// The model is attached so the hydraulic simulation can export it later.
			pValveCriticalityInfo.ModelInfo = pModelInfo;

			return pValveCriticalityInfo;
		}

		private void btnClear_Click(object sender, EventArgs e)
		{
		}

		private void btnTankReport_Click(object sender, EventArgs e)
		{
			ModelModule.RangeReport((int)AssetType.Reservoir);
		}

		private void btnSummary_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Exports the per-valve pond results to GIS. On the first export, the target table and ID
		/// field default to the saved valve layer and valve ID field; the settings object is then
		/// kept on the result, so later exports reuse any changes. Rows are matched on their
		/// "AssetID" value.
		/// </summary>
		private async void btnExport_Click(object sender, EventArgs e)
		{
			if (m_pDataInfo == null || m_pDataInfo.ValvePoundInfos == null || m_pDataInfo.ValvePoundInfos.Count < 1)
			{
				ServiceModule.ShowMsg("Results of valve criticality are empty.", MessageCategory.Error);
				return;
			}

			List<ValvePoundInfo> pList = m_pDataInfo.GetValvePondInfoList();

			if (m_pDataInfo.GISExportSettings == null)
			{
				m_pDataInfo.GISExportSettings = new GISExportSettings();
				m_pDataInfo.GISExportSettings.Table = m_pRegInfo.IsolationValveLayer;
				m_pDataInfo.GISExportSettings.IDField = m_pRegInfo.IsolationValveIDFld;
			}

			var frm = new CyneTra.AssetModule.Utl.frmExportToGIS();
			if( !await frm.Init( pList, "AssetID", m_pDataInfo.GISExportSettings )) return;

			frm.ShowDialog(this);
		}

		/// <summary>
		/// Selects the customers affected by the given pipes, then makes the customer layer (or the
		/// pipe layer when no customer layer is set) the selected layer and runs ArcGIS Pro's
		/// open-table command, so the attribute table opens for that layer.
		/// </summary>
		async Task OpenCustomerTable(List<string> pPipeIDList)
		{
			List<long> pOIDList = await AssetModule.AssetModule.SelectAffectedCustomersAsync(pPipeIDList);

			FeatureLayer pCustomerLayer;
			if (!string.IsNullOrEmpty(m_pRegInfo.IsolationCustomerLayer))
			{
				pCustomerLayer = LayerWrapper.GetFeatureLayer(m_pRegInfo.IsolationCustomerLayer);
			}
			else
			{
				// Use the pipe layer if pRegInfo.IsolationCustomerLayer is empty.
				pCustomerLayer = AssetModule.AssetModule.GetPipeLayer();
			}
			if (pCustomerLayer == null)
			{
				ServiceModule.ShowMsg("Could not find customer layer.", MessageCategory.Error);
				return;
			}

			List<FeatureLayer> pLyrList = new List<FeatureLayer>();
			pLyrList.Add(pCustomerLayer);

			MapView.Active.SelectLayers(pLyrList.ToList());

			System.Windows.Input.ICommand openTableBtnCmd = ArcGIS.Desktop.Framework.FrameworkApplication.GetPlugInWrapper("esri_editing_table_openTablePaneButton", true) as System.Windows.Input.ICommand;
			if (openTableBtnCmd != null)
			{
				if (openTableBtnCmd.CanExecute(null))
				{
					openTableBtnCmd.Execute(null);
				}
			}
		}

		/// <summary>
		/// Selects the isolated pipes on the map, replacing the current selection, and opens the
		/// customer table for them; an empty list only shows a message.
		/// </summary>
		private async void mnuIsolated_Click(object sender, EventArgs e)
		{
			if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null ) return;
			if (m_pRegInfo.IsolationInfo.IsolatedPipes == null || m_pRegInfo.IsolationInfo.IsolatedPipes.Count < 1)
			{
				ServiceModule.ShowMsg("Isolated pipes are empty.", MessageCategory.Error);
				return;
			}

			this.UseWaitCursor = true;
			GISTools.ClearSelection();
			await AssetModule.AssetModule.AddAssetListSelection(false, m_pRegInfo.IsolationInfo.IsolatedPipes, true);
			await OpenCustomerTable(m_pRegInfo.IsolationInfo.IsolatedPipes);
			this.UseWaitCursor = false;
		}

		/// <summary>
		/// Same steps for the service-disrupted pipes, which GetDisruptedPipes returns when given
		/// false.
		/// </summary>
		private async void mnuServiceInterrupted_Click(object sender, EventArgs e)
		{
			if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;
			List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes(false);
			if (pPipeList == null || pPipeList.Count < 1)
			{
				ServiceModule.ShowMsg("Service disrupted pipes are empty.", MessageCategory.Error);
				return;
			}

			this.UseWaitCursor = true;
			GISTools.ClearSelection();
			await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);
			await OpenCustomerTable(pPipeList);
			this.UseWaitCursor = false;
		}

		/// <summary>
		/// Same steps for the low-pressure pipes, which GetDisruptedPipes returns when given true.
		/// </summary>
		private async void mnuLowPressure_Click(object sender, EventArgs e)
		{
			if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;
			List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes(true);
			if (pPipeList == null || pPipeList.Count < 1)
			{
				ServiceModule.ShowMsg("Low pressure pipes are empty.", MessageCategory.Error);
				return;
			}

			this.UseWaitCursor = true;

			GISTools.ClearSelection();
			await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);

			await OpenCustomerTable(pPipeList);
			this.UseWaitCursor = false;
		}

		/// <summary>
		/// Selects the disrupted pipes, optionally after clearing the current selection, and stores
		/// the number of affected customers found in IsolationInfo.IsolatedCustomers.
		/// </summary>
		private async void HighlightIsolationResults(bool bClearSelection)
		{
			if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;
			List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes(false);
			if (pPipeList == null || pPipeList.Count < 1) return;

			if (bClearSelection) GISTools.ClearSelection();

			await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);


			List<long> pCustomerList = await AssetModule.AssetModule.SelectAffectedCustomersAsync(pPipeList);
			if (pCustomerList != null) m_pRegInfo.IsolationInfo.IsolatedCustomers = pCustomerList.Count;
		}

		private async void btnClearSelection_Click(object sender, EventArgs e)
		{
			// Map selection changes go through QueuedTask.Run, which runs them on ArcGIS Pro's
			// main CIM thread as the Pro SDK requires.
			await QueuedTask.Run(() =>
			{
				if (MapView.Active?.Map != null)
				{
					MapView.Active.Map.SetSelection(null);
				}
			});
		}


		/// <summary>
		/// Opens the report for the current results as a modal dialog; if the report marks them
		/// changed, this form also becomes dirty so closing will offer to save. DoWorkRun also
		/// calls this after a run, with null arguments.
		/// </summary>
		private void btnReport_Click(object sender, EventArgs e)
		{
			if (m_pDataInfo == null)
			{
				ServiceModule.ShowMsg("Results of Valve Criticality are empty.", MessageCategory.Error);
				return;
			}

			frmValveCriticalityReport frm = new frmValveCriticalityReport();
			if (!frm.Init(m_pDataInfo, false)) return;

			frm.ShowDialog(this);

			if (frm.m_bDirty) m_bDirty = true;

		}

		/// <summary>
		/// After loading, a new customer layer refreshes the pipe-ID-field choices; the previously
		/// chosen field is not restored.
		/// </summary>
		private async void cmbCustomer_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_bInit) return;

			await ResetCustomerLayerControls();
		}

		/// <summary>
		/// Enables only the input paired with each checked option: the closable-pipe combo, the
		/// search distance, the lateral combo or the pipe ID field.
		/// </summary>
		private void SetControlStatus()
		{
			cmbClosablePipes.Enabled = optClosablePipes.Checked;
			txtDistance.Enabled = optSearchDistance.Checked;
			cmbLateral.Enabled = optLateral.Checked;
			cmbPipeIDField.Enabled = optPipeIDField.Checked;
		}

		private void optSystemValve_CheckedChanged(object sender, EventArgs e)
		{
			SetControlStatus();
		}

		private void optClosablePipes_CheckedChanged(object sender, EventArgs e)
		{
			SetControlStatus();
		}

		private void optSearchDistance_CheckedChanged(object sender, EventArgs e)
		{
			SetControlStatus();
		}

		private void optLateral_CheckedChanged(object sender, EventArgs e)
		{
			SetControlStatus();
		}

		private void optPipeIDField_CheckedChanged(object sender, EventArgs e)
		{
			SetControlStatus();
		}

		/// <summary>
		/// Refills the valve ID and valve size combos from the fields of the layer named in
		/// cmbSystemValve. String fields go to the ID combo, which gets a blank first item;
		/// Integer, Double and Single fields go to the size combo, which does not. Both combos stay
		/// cleared if there is no map, name or layer.
		/// </summary>
		private async Task ResetValveLayerControls()
		{
			if (MapView.Active == null) return;

			cmbValveIDFld.Items.Clear();
			cmbValveSizeField.Items.Clear();

			string sLayer = this.cmbSystemValve.Text;
			if (string.IsNullOrEmpty(sLayer)) return;

			var layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
			if (layer == null) return;

			List<string> oAssetField = new List<string>();

			var oList = await LayerWrapper.GetFields(layer);
			if (oList == null) return;

			cmbValveIDFld.Items.Add("");

			foreach (ArcGIS.Core.Data.Field fld in oList)
			{
				if (fld.FieldType == ArcGIS.Core.Data.FieldType.String)
					cmbValveIDFld.Items.Add(fld.Name);
				else if( fld.FieldType == ArcGIS.Core.Data.FieldType.Integer || fld.FieldType == ArcGIS.Core.Data.FieldType.Double || fld.FieldType == ArcGIS.Core.Data.FieldType.Single)
					cmbValveSizeField.Items.Add(fld.Name);
			}
		}


		/// <summary>
		/// Errors from reading the layer's fields are shown as a message, so they are not thrown
		/// out of the async void handler.
		/// </summary>
		private async void cmbSystemValve_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_bInit) return;
			try
			{
				await ResetValveLayerControls();
			}
			catch(Exception ex)
			{
				ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
			}
		}

		/// <summary>
		/// Yes saves the results to the database and closes, No closes without saving, and Cancel
		/// keeps the form open.
		/// </summary>
		private void frmValvePrioritization_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (m_bDirty && m_pDataInfo != null)
			{
				DialogResult iRet = MessageBox.Show("Do you want to save Valve Criticality results to DB?", "Valve Criticality", MessageBoxButtons.YesNoCancel);
				if (iRet == DialogResult.Yes)
				{
					AssetService.GetInstance().SaveValveCriticalityInfoToDB(m_pDataInfo);
				}
				else if (iRet == DialogResult.Cancel)
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Builds the pond map from the current results, and needs at least one pond.
		/// </summary>
		private async void btnMap_Click(object sender, EventArgs e)
		{
			if (m_pDataInfo == null || m_pDataInfo.PoundInfos == null || m_pDataInfo.PoundInfos.Count < 1)
			{
				ServiceModule.ShowMsg("Valve Criticality results are empty.", MessageCategory.Error);
				return;
			}

			this.UseWaitCursor = true;

			await IsolationUtl.CreatePundAreaMapAsync(m_pDataInfo);

			this.UseWaitCursor = false;
		}

		/// <summary>
		/// Makes sure a result object and its break-consequence options exist, so that changes made
		/// in the options dialog are kept in m_pDataInfo and carried into the next run. The dialog
		/// receives the combos' current layer names, which may not have been saved yet.
		/// </summary>
		private async void btnOptions_Click(object sender, EventArgs e)
		{
			if( m_pDataInfo == null ) m_pDataInfo = new ValveCriticalityInfo();
			if (m_pDataInfo.BreakConsequenceOption == null) m_pDataInfo.BreakConsequenceOption = new OptionBreakConsequence();

			frmValveCriticalityOptions frm = new frmValveCriticalityOptions();
			if (!await frm.Init(m_pDataInfo.BreakConsequenceOption, m_pRegInfo, cmbCustomer.Text, cmbLateral.Text)) return;
			frm.ShowDialog(this);
		}

		/// <summary>
		/// Standard form disposal: the designer's component container is disposed along with the
		/// form.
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
		/// Creates and lays out the dialog's controls and connects their events. The Clear, Summary
		/// and Export buttons, one separator and the minimum-pressure row start hidden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmValveCriticality));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtValveSizeCutoff = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cmbValveSizeField = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbValveIDFld = new System.Windows.Forms.ComboBox();
			this.lblValveIDFld = new System.Windows.Forms.Label();
			this.lblWhereClause = new System.Windows.Forms.Label();
			this.txtWhereClause = new System.Windows.Forms.TextBox();
			this.cmbClosablePipes = new System.Windows.Forms.ComboBox();
			this.optClosablePipes = new System.Windows.Forms.RadioButton();
			this.optSystemValve = new System.Windows.Forms.RadioButton();
			this.cmbSystemValve = new System.Windows.Forms.ComboBox();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnClear = new System.Windows.Forms.ToolStripButton();
			this.btnRun = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnSummary = new System.Windows.Forms.ToolStripButton();
			this.btnReport = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.btnExport = new System.Windows.Forms.ToolStripButton();
			this.btnMap = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.btnOptions = new System.Windows.Forms.ToolStripButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.optPipeIDField = new System.Windows.Forms.RadioButton();
			this.cmbPipeIDField = new System.Windows.Forms.ComboBox();
			this.optSearchDistance = new System.Windows.Forms.RadioButton();
			this.optLateral = new System.Windows.Forms.RadioButton();
			this.cmbLateral = new System.Windows.Forms.ComboBox();
			this.txtDistance = new System.Windows.Forms.TextBox();
			this.cmbCustomer = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.lblPressureUnit = new System.Windows.Forms.Label();
			this.txtMinPressure = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.chkSelection = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.InitialImage = null;
			this.pictureBox1.Location = new System.Drawing.Point(12, 4);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(268, 479);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.txtValveSizeCutoff);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.cmbValveSizeField);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.cmbValveIDFld);
			this.groupBox1.Controls.Add(this.lblValveIDFld);
			this.groupBox1.Controls.Add(this.lblWhereClause);
			this.groupBox1.Controls.Add(this.txtWhereClause);
			this.groupBox1.Controls.Add(this.cmbClosablePipes);
			this.groupBox1.Controls.Add(this.optClosablePipes);
			this.groupBox1.Controls.Add(this.optSystemValve);
			this.groupBox1.Controls.Add(this.cmbSystemValve);
			this.groupBox1.Location = new System.Drawing.Point(295, 34);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(478, 245);
			this.groupBox1.TabIndex = 15;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Isolation Options";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(50, 186);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(303, 20);
			this.label1.TabIndex = 67;
			this.label1.Text = "-------------------------------------------------";
			// 
			// txtValveSizeCutoff
			// 
			this.txtValveSizeCutoff.Location = new System.Drawing.Point(358, 211);
			this.txtValveSizeCutoff.Name = "txtValveSizeCutoff";
			this.txtValveSizeCutoff.Size = new System.Drawing.Size(112, 27);
			this.txtValveSizeCutoff.TabIndex = 66;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(233, 214);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(119, 20);
			this.label3.TabIndex = 65;
			this.label3.Text = "Valve cutoff size:";
			// 
			// cmbValveSizeField
			// 
			this.cmbValveSizeField.FormattingEnabled = true;
			this.cmbValveSizeField.Location = new System.Drawing.Point(235, 118);
			this.cmbValveSizeField.Name = "cmbValveSizeField";
			this.cmbValveSizeField.Size = new System.Drawing.Size(236, 28);
			this.cmbValveSizeField.TabIndex = 64;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(50, 126);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(110, 20);
			this.label2.TabIndex = 63;
			this.label2.Text = "Valve size field:";
			// 
			// cmbValveIDFld
			// 
			this.cmbValveIDFld.FormattingEnabled = true;
			this.cmbValveIDFld.Location = new System.Drawing.Point(234, 84);
			this.cmbValveIDFld.Name = "cmbValveIDFld";
			this.cmbValveIDFld.Size = new System.Drawing.Size(236, 28);
			this.cmbValveIDFld.TabIndex = 61;
			// 
			// lblValveIDFld
			// 
			this.lblValveIDFld.AutoSize = true;
			this.lblValveIDFld.Location = new System.Drawing.Point(51, 87);
			this.lblValveIDFld.Name = "lblValveIDFld";
			this.lblValveIDFld.Size = new System.Drawing.Size(150, 20);
			this.lblValveIDFld.TabIndex = 60;
			this.lblValveIDFld.Text = "System valve ID field:";
			// 
			// lblWhereClause
			// 
			this.lblWhereClause.AutoSize = true;
			this.lblWhereClause.Location = new System.Drawing.Point(50, 55);
			this.lblWhereClause.Name = "lblWhereClause";
			this.lblWhereClause.Size = new System.Drawing.Size(145, 20);
			this.lblWhereClause.TabIndex = 59;
			this.lblWhereClause.Text = "Enabled valve query:";
			// 
			// txtWhereClause
			// 
			this.txtWhereClause.Location = new System.Drawing.Point(235, 52);
			this.txtWhereClause.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.txtWhereClause.Name = "txtWhereClause";
			this.txtWhereClause.Size = new System.Drawing.Size(237, 27);
			this.txtWhereClause.TabIndex = 58;
			// 
			// cmbClosablePipes
			// 
			this.cmbClosablePipes.FormattingEnabled = true;
			this.cmbClosablePipes.Location = new System.Drawing.Point(234, 154);
			this.cmbClosablePipes.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmbClosablePipes.Name = "cmbClosablePipes";
			this.cmbClosablePipes.Size = new System.Drawing.Size(237, 28);
			this.cmbClosablePipes.TabIndex = 53;
			// 
			// optClosablePipes
			// 
			this.optClosablePipes.AutoSize = true;
			this.optClosablePipes.Location = new System.Drawing.Point(9, 155);
			this.optClosablePipes.Name = "optClosablePipes";
			this.optClosablePipes.Size = new System.Drawing.Size(130, 24);
			this.optClosablePipes.TabIndex = 52;
			this.optClosablePipes.TabStop = true;
			this.optClosablePipes.Text = "Closable pipes:";
			this.optClosablePipes.UseVisualStyleBackColor = true;
			this.optClosablePipes.CheckedChanged += new System.EventHandler(this.optClosablePipes_CheckedChanged);
			// 
			// optSystemValve
			// 
			this.optSystemValve.AutoSize = true;
			this.optSystemValve.Location = new System.Drawing.Point(9, 21);
			this.optSystemValve.Name = "optSystemValve";
			this.optSystemValve.Size = new System.Drawing.Size(154, 24);
			this.optSystemValve.TabIndex = 51;
			this.optSystemValve.TabStop = true;
			this.optSystemValve.Text = "System valve layer:";
			this.optSystemValve.UseVisualStyleBackColor = true;
			// 
			// cmbSystemValve
			// 
			this.cmbSystemValve.FormattingEnabled = true;
			this.cmbSystemValve.Location = new System.Drawing.Point(235, 20);
			this.cmbSystemValve.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmbSystemValve.Name = "cmbSystemValve";
			this.cmbSystemValve.Size = new System.Drawing.Size(237, 28);
			this.cmbSystemValve.TabIndex = 50;
			this.cmbSystemValve.SelectedIndexChanged += new System.EventHandler(this.cmbSystemValve_SelectedIndexChanged);
			// 
			// toolStrip1
			// 
			this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnClear,
			this.btnRun,
			this.toolStripSeparator1,
			this.btnSummary,
			this.btnReport,
			this.toolStripSeparator2,
			this.btnExport,
			this.btnMap,
			this.toolStripSeparator3,
			this.btnOptions});
			this.toolStrip1.Location = new System.Drawing.Point(283, 4);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(354, 27);
			this.toolStrip1.TabIndex = 22;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// btnClear
			// 
			this.btnClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
			this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnClear.Name = "btnClear";
			this.btnClear.Size = new System.Drawing.Size(29, 24);
			this.btnClear.Text = "Clear Results";
			this.btnClear.Visible = false;
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			// 
			// btnRun
			// 
			this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
			this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(58, 24);
			this.btnRun.Text = "Run";
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
			// 
			// btnSummary
			// 
			this.btnSummary.Image = ((System.Drawing.Image)(resources.GetObject("btnSummary.Image")));
			this.btnSummary.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnSummary.Name = "btnSummary";
			this.btnSummary.Size = new System.Drawing.Size(95, 24);
			this.btnSummary.Text = "Summary";
			this.btnSummary.ToolTipText = "Outage Summary";
			this.btnSummary.Visible = false;
			this.btnSummary.Click += new System.EventHandler(this.btnSummary_Click);
			// 
			// btnReport
			// 
			this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
			this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnReport.Name = "btnReport";
			this.btnReport.Size = new System.Drawing.Size(78, 24);
			this.btnReport.Text = "Report";
			this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
			this.toolStripSeparator2.Visible = false;
			// 
			// btnExport
			// 
			this.btnExport.Image = ((System.Drawing.Image)(resources.GetObject("btnExport.Image")));
			this.btnExport.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new System.Drawing.Size(76, 24);
			this.btnExport.Text = "Export";
			this.btnExport.ToolTipText = "Export results to GIS";
			this.btnExport.Visible = false;
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// btnMap
			// 
			this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
			this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnMap.Name = "btnMap";
			this.btnMap.Size = new System.Drawing.Size(108, 24);
			this.btnMap.Text = "Color Code";
			this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
			// 
			// btnOptions
			// 
			this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
			this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOptions.Name = "btnOptions";
			this.btnOptions.Size = new System.Drawing.Size(85, 24);
			this.btnOptions.Text = "Options";
			this.btnOptions.ToolTipText = "Options";
			this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.optPipeIDField);
			this.groupBox3.Controls.Add(this.cmbPipeIDField);
			this.groupBox3.Controls.Add(this.optSearchDistance);
			this.groupBox3.Controls.Add(this.optLateral);
			this.groupBox3.Controls.Add(this.cmbLateral);
			this.groupBox3.Controls.Add(this.txtDistance);
			this.groupBox3.Controls.Add(this.cmbCustomer);
			this.groupBox3.Controls.Add(this.label6);
			this.groupBox3.Location = new System.Drawing.Point(295, 296);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(478, 157);
			this.groupBox3.TabIndex = 59;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Affected Customers";
			// 
			// optPipeIDField
			// 
			this.optPipeIDField.AutoSize = true;
			this.optPipeIDField.Location = new System.Drawing.Point(9, 119);
			this.optPipeIDField.Name = "optPipeIDField";
			this.optPipeIDField.Size = new System.Drawing.Size(192, 24);
			this.optPipeIDField.TabIndex = 65;
			this.optPipeIDField.TabStop = true;
			this.optPipeIDField.Text = "Associated pipe ID field:";
			this.optPipeIDField.UseVisualStyleBackColor = true;
			this.optPipeIDField.CheckedChanged += new System.EventHandler(this.optPipeIDField_CheckedChanged);
			// 
			// cmbPipeIDField
			// 
			this.cmbPipeIDField.FormattingEnabled = true;
			this.cmbPipeIDField.Location = new System.Drawing.Point(235, 117);
			this.cmbPipeIDField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmbPipeIDField.Name = "cmbPipeIDField";
			this.cmbPipeIDField.Size = new System.Drawing.Size(236, 28);
			this.cmbPipeIDField.TabIndex = 64;
			// 
			// optSearchDistance
			// 
			this.optSearchDistance.AutoSize = true;
			this.optSearchDistance.Location = new System.Drawing.Point(9, 57);
			this.optSearchDistance.Name = "optSearchDistance";
			this.optSearchDistance.Size = new System.Drawing.Size(181, 24);
			this.optSearchDistance.TabIndex = 63;
			this.optSearchDistance.TabStop = true;
			this.optSearchDistance.Text = "Within search distance:";
			this.optSearchDistance.UseVisualStyleBackColor = true;
			this.optSearchDistance.CheckedChanged += new System.EventHandler(this.optSearchDistance_CheckedChanged);
			// 
			// optLateral
			// 
			this.optLateral.AutoSize = true;
			this.optLateral.Location = new System.Drawing.Point(9, 87);
			this.optLateral.Name = "optLateral";
			this.optLateral.Size = new System.Drawing.Size(204, 24);
			this.optLateral.TabIndex = 62;
			this.optLateral.TabStop = true;
			this.optLateral.Text = "Connected to lateral layer:";
			this.optLateral.UseVisualStyleBackColor = true;
			this.optLateral.CheckedChanged += new System.EventHandler(this.optLateral_CheckedChanged);
			// 
			// cmbLateral
			// 
			this.cmbLateral.FormattingEnabled = true;
			this.cmbLateral.Location = new System.Drawing.Point(235, 85);
			this.cmbLateral.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmbLateral.Name = "cmbLateral";
			this.cmbLateral.Size = new System.Drawing.Size(236, 28);
			this.cmbLateral.TabIndex = 61;
			// 
			// txtDistance
			// 
			this.txtDistance.Location = new System.Drawing.Point(235, 53);
			this.txtDistance.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.txtDistance.Name = "txtDistance";
			this.txtDistance.Size = new System.Drawing.Size(236, 27);
			this.txtDistance.TabIndex = 59;
			// 
			// cmbCustomer
			// 
			this.cmbCustomer.FormattingEnabled = true;
			this.cmbCustomer.Location = new System.Drawing.Point(235, 20);
			this.cmbCustomer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmbCustomer.Name = "cmbCustomer";
			this.cmbCustomer.Size = new System.Drawing.Size(236, 28);
			this.cmbCustomer.TabIndex = 57;
			this.cmbCustomer.SelectedIndexChanged += new System.EventHandler(this.cmbCustomer_SelectedIndexChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(9, 23);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(170, 20);
			this.label6.TabIndex = 56;
			this.label6.Text = "Affected customer layer:";
			// 
			// lblPressureUnit
			// 
			this.lblPressureUnit.AutoSize = true;
			this.lblPressureUnit.Location = new System.Drawing.Point(745, 463);
			this.lblPressureUnit.Name = "lblPressureUnit";
			this.lblPressureUnit.Size = new System.Drawing.Size(28, 20);
			this.lblPressureUnit.TabIndex = 62;
			this.lblPressureUnit.Text = "psi";
			this.lblPressureUnit.Visible = false;
			// 
			// txtMinPressure
			// 
			this.txtMinPressure.Location = new System.Drawing.Point(552, 460);
			this.txtMinPressure.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.txtMinPressure.Name = "txtMinPressure";
			this.txtMinPressure.Size = new System.Drawing.Size(187, 27);
			this.txtMinPressure.TabIndex = 61;
			this.txtMinPressure.Visible = false;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(317, 463);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(219, 20);
			this.label5.TabIndex = 60;
			this.label5.Text = "Minimum pressure requirement:";
			this.label5.Visible = false;
			// 
			// chkSelection
			// 
			this.chkSelection.AutoSize = true;
			this.chkSelection.Location = new System.Drawing.Point(295, 460);
			this.chkSelection.Name = "chkSelection";
			this.chkSelection.Size = new System.Drawing.Size(222, 24);
			this.chkSelection.TabIndex = 63;
			this.chkSelection.Text = "Apply to selected pipes only.";
			this.chkSelection.UseVisualStyleBackColor = true;
			// 
			// frmValveCriticality
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(785, 495);
			this.Controls.Add(this.chkSelection);
			this.Controls.Add(this.lblPressureUnit);
			this.Controls.Add(this.txtMinPressure);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmValveCriticality";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Valve Criticality Analysis";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmValvePrioritization_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
}
