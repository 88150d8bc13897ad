/*
 * Runs a valve replacement prioritization inside ArcGIS Pro. Init loads the map's layers and the
 * saved settings from AssetRegInfo into the dialog, and SaveData writes the user's choices back
 * before each run. Run hands the work to a progress form whose BackgroundWorker calls DoWorkRun.
 * DoWorkRun can map pipes and valves that touch closed valves, then splits the model pipes while
 * collecting customers per pipe. It then isolates every active pipe once normally and once for
 * each valve that isolation closes, with that valve assumed to fail. A valve's score is the
 * largest number of extra distinct customers its failure puts out of service; the result lands in
 * m_pDataInfo, which feeds the report, the GIS export and the save prompt on closing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Extensions;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using Geometry = ArcGIS.Core.Geometry.Geometry;
using Polyline = ArcGIS.Core.Geometry.Polyline;
using Pipe = CyneTra.Core.Water.Pipe;
using Map = CyneTra.Core.GraphTree.Map;

using CyneTra.AquaView.Contracts;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// A dialog that collects the valve and customer layer settings, runs the valve prioritization,
    /// and shows, exports or saves the ranked results.
    /// </summary>
    internal class frmValvePrioritization : Form
    {
        /// <summary>
        /// Settings shared with the rest of the module. ReadDataAsync reads them into the controls
        /// and SaveData writes them back. Both GetValvePipeInfos overloads read the isolation valve
        /// layer and its ID field from here, so Init must set this field before any run or handler
        /// uses it.
        /// </summary>
        private AssetRegInfo m_pRegInfo = null;
        /// <summary>
        /// Latest prioritization result. A successful run replaces it, and Report, Export and the
        /// closing prompt all read it. It stays null until a run succeeds, unless Init was given an
        /// existing result.
        /// </summary>
        private ValvePrioritizationInfo m_pDataInfo = null;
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
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbValveIDFld;
        private System.Windows.Forms.Label lblValveIDFld;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtCloseValveClause;
        private System.Windows.Forms.CheckBox chkSelection;
        /// <summary>
        /// True only between the start of Init and the end of ReadDataAsync. ReadDataAsync returns
        /// early when the model is empty, and in that case the flag is not cleared.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Set only after a run stores new results. FormClosing checks it together with m_pDataInfo
        /// to decide whether to offer saving.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Designer container for components; Dispose releases it when the form is disposed.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds only the controls. Init must be awaited afterwards to fill the combos and apply
        /// the saved settings.
        /// </summary>
        public frmValvePrioritization()
        {
            // Creates every control and wires the event handlers, so the combo and option handlers
            // can fire from here on.
            InitializeComponent();
        }

        /// <summary>
        /// Returns the result of ReadDataAsync, which is false when the model is missing. The layer
        /// combos are filled from the active map first, so the saved layer names applied later can
        /// match list items.
        /// </summary>
        public async Task<bool> Init(AssetRegInfo pRegInfo, ValvePrioritizationInfo pDataInfo)
        {
            // m_bInit stops the combo SelectedIndexChanged handlers from reloading field lists
            // while saved settings are applied. ReadDataAsync clears it at the end.
            m_bInit = true;
            // A fresh Init starts with no unsaved results, even when pDataInfo is not null.
            // Closing does not prompt until a new run has stored results.
            m_bDirty = false;
            m_pRegInfo = pRegInfo;
            m_pDataInfo = pDataInfo;
            cmbClosablePipes.Items.Clear();
            // The blank first entry allows choosing no selection file. Files are listed by name
            // without their extension.
            cmbClosablePipes.Items.Add("");

            // A null list leaves the combo holding only its blank entry.
            string[] filePaths = AssetService.GetInstance().GetSelectionFiles();
            if (filePaths != null)
            {
                foreach (string sPath in filePaths)
                {
                    string sName = System.IO.Path.GetFileNameWithoutExtension(sPath);
                    // Skips paths with no file name part, such as a path ending in a separator, so
                    // no second blank entry is added.
                    if (string.IsNullOrEmpty(sName)) continue;
                    cmbClosablePipes.Items.Add(sName);
                }
            }

            // Each populate call returns early when there is no active map view, leaving its combo
            // as it was. Because m_bInit is already set, any preselection they make does not
            // trigger a field reload.
            PopulateSystemValveLayerCombo();
            PopulateCustomerLayerCombo();
            PopulateLateralLayerCombo();

            return await ReadDataAsync();
        }

        private void PopulateSystemValveLayerCombo()
        {
            // With no active map view the combo keeps whatever items it already had.
            if (MapView.Active == null)
                return;
            // The flattened list includes layers inside group layers, so nested feature layers are
            // offered too.
            IEnumerable<FeatureLayer> featureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            // Every feature layer is listed whatever its geometry; only the preselection depends
            // on the name.
            cmbSystemValve.Items.Clear();
            foreach (var featureLayer in featureLayers)
            {
                cmbSystemValve.Items.Add(featureLayer.Name);
                // The last matching layer wins. The substring checks need a match after position
                // 0, so a name starting with "SYSTEM VALVE" matches only when it equals "SYSTEM
                // VALVES".
                if (featureLayer.Name.ToUpper() == "SYSTEM VALVES" || featureLayer.Name.ToUpper() == "SYSTEMVALVES" || featureLayer.Name.ToUpper().IndexOf("SYSTEM VALVE") > 0 || featureLayer.Name.ToUpper().IndexOf("SYSTEMVALVE") > 0)
                {
                    // Selects the item just added, so a later match moves the selection forward.
                    cmbSystemValve.SelectedIndex = cmbSystemValve.Items.Count - 1;
                }
            }
        }

        private void PopulateCustomerLayerCombo()
        {
            if (MapView.Active == null)
                return;
            // Flattened as above, so customer layers nested in groups are listed too.
            IEnumerable<FeatureLayer> featureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbCustomer.Items.Clear();
            foreach (var featureLayer in featureLayers)
            {
                cmbCustomer.Items.Add(featureLayer.Name);
                // SERVICECONNECTION matches at any position, but CUSTOMER only after position 0.
                // So "CUSTOMERS" is not preselected, while "WATER CUSTOMERS" is. The last match
                // wins.
                if (featureLayer.Name.ToUpper() == "METER" || featureLayer.Name.ToUpper() == "METERS" || featureLayer.Name.ToUpper().IndexOf("SERVICECONNECTION") > -1 || featureLayer.Name.ToUpper().IndexOf("CUSTOMER") > 0)
                {
                    // Selects the item just added; with several matches the last one stays
                    // selected.
                    cmbCustomer.SelectedIndex = cmbCustomer.Items.Count - 1;
                }
            }
        }

        private void PopulateLateralLayerCombo()
        {
            if (MapView.Active == null)
                return;
            // The same flattened list, but the loop below keeps only polyline layers.
            IEnumerable<FeatureLayer> featureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbLateral.Items.Clear();
            // The blank first entry means no lateral layer. Only polyline layers are offered, and
            // one named exactly "LATERAL" is preselected.
            cmbLateral.Items.Add("");

            foreach (var featureLayer in featureLayers)
            {
                // FeatureLayer derives from BasicFeatureLayer, so this cast succeeds for every
                // item the OfType filter let through.
                var shapeType = ((ArcGIS.Desktop.Mapping.BasicFeatureLayer)featureLayer).ShapeType;
                // Point and polygon layers are not listed, so they cannot be chosen as the lateral
                // layer.
                if (shapeType != esriGeometryType.esriGeometryPolyline)
                {
                    continue;
                }
                cmbLateral.Items.Add(featureLayer.Name);
                // The comparison is exact after upper-casing. "Lateral" and "lateral" match, but
                // "Laterals" does not.
                if (featureLayer.Name.ToUpper() == "LATERAL")
                {
                    cmbLateral.SelectedIndex = cmbLateral.Items.Count - 1;
                }
            }
        }

        private async Task<bool> ReadDataAsync()
        {
            // When the model is missing this returns before touching any control, so the combos
            // keep their populate defaults.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.");
                return false;
            }
            // Creates IsolationInfo if it is missing, so the handlers that read
            // m_pRegInfo.IsolationInfo, such as btnJunctionReport_Click, find an object.
            if (m_pRegInfo.IsolationInfo == null)
                m_pRegInfo.IsolationInfo = new IsolationInfo();

            // The layer text is set before ResetValveLayerControls, so the field list belongs to
            // the saved layer before the saved ID field is selected.
            cmbSystemValve.Text = m_pRegInfo.IsolationValveLayer;
            // The enabled valve query and the closed valve query are restored as plain text and
            // are not checked here.
            txtWhereClause.Text = m_pRegInfo.IsolationValveWhereClause;
            txtCloseValveClause.Text = m_pRegInfo.IsolationClosedValveClause;
            // Fills the valve ID field list from the layer named in the combo text. With no active
            // map, or a layer that is not found, the list is left empty.
            await ResetValveLayerControls();
            // Runs after the await, so the list already holds the saved layer's string fields when
            // the saved field name is looked up.
            WinControl.SelectComboItem(cmbValveIDFld, m_pRegInfo.IsolationValveIDFld, "");
            // Checking a radio button raises its CheckedChanged handler, which calls
            // SetControlStatus and enables only the matching input. Any other stored method falls
            // back to the search-distance option.
            if (m_pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.CONNECTEDTOLATERAL)
                optLateral.Checked = true;
            else if (m_pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.ASSOCIATEDPIPEIDFIELD)
                optPipeIDField.Checked = true;
            else
                optSearchDistance.Checked = true;
            // Same order here: the customer layer is set first, the pipe ID field list is filled,
            // and then the saved field is applied.
            cmbCustomer.Text = m_pRegInfo.IsolationCustomerLayer;
            // m_bInit is still true, so this call is the only field reload for the customer layer;
            // the SelectedIndexChanged handler returns at once.
            await ResetCustomerLayerControls();
            // The combos use the default DropDown style, so a saved name that is not in the list
            // still appears as text. SaveData then writes that text back unchanged.
            cmbLateral.Text = m_pRegInfo.IsolationLateralLayer;
            // Formatted with the current culture; SaveData parses it back with Str2Dbl.
            txtDistance.Text = m_pRegInfo.IsolationCustomerSearchDistance.ToString();
            // Set after ResetCustomerLayerControls has filled the list, so a listed field name
            // selects its item.
            cmbPipeIDField.Text = m_pRegInfo.IsolationPipeIDField;

            // A non-zero selected pipe count enables the selection option and checks it.
            int nCount = (int)await AssetModule.AssetModule.GetSelectionCount(AssetIDType.Pipe);
            // The check box is both ticked and enabled only when at least one pipe is selected.
            // With zero selected pipes it is unticked and disabled, and DoWorkRun then ignores it.
            chkSelection.Checked = (nCount > 0);
            chkSelection.Enabled = (nCount > 0);
            if (nCount > 0)
            {
                // With no selection the label keeps its designer text.
                chkSelection.Text = "Apply to selected pipes only (" + nCount.ToString() + " selected).";
            }

            // Cleared only here, after every saved value is applied, so from now on a user change
            // of layer reloads the field lists.
            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Lists only string fields, with a blank first item. The list is cleared first, so a
        /// missing layer leaves it empty.
        /// </summary>
        private async Task ResetCustomerLayerControls()
        {
            // Without an active map view the list is not even cleared, so stale field names stay.
            if (MapView.Active == null) return;
            cmbPipeIDField.Items.Clear();
            string sLayer = cmbCustomer.Text;
            if (string.IsNullOrEmpty(sLayer))
                return;
            // FindLayers with true also searches group layers. When several layers share the name,
            // the first feature layer found is used.
            FeatureLayer pFeatLyr = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pFeatLyr == null)
                return;

            List<string> oAssetField = new List<string>();

            // A null field list returns before the blank entry is added, so the combo ends up
            // completely empty.
            IReadOnlyList<ArcGIS.Core.Data.Field> oList = await LayerWrapper.GetFields(pFeatLyr);
            if (oList == null) return;

            // The blank first entry lets the user choose no field. Only string fields follow, so
            // numeric ID fields cannot be picked.
            cmbPipeIDField.Items.Add("");
            foreach (var fld in oList)
            {
                if (fld.FieldType == ArcGIS.Core.Data.FieldType.String)
                    cmbPipeIDField.Items.Add(fld.Name);
            }
        }

        /// <summary>
        /// Copies every control value into m_pRegInfo. It always returns true, so the check in
        /// btnRun_Click goes on to the run.
        /// </summary>
        private bool SaveData()
        {
            // The combo Text is stored, so a typed layer name that is not in the list is kept as
            // typed.
            m_pRegInfo.IsolationValveLayer = cmbSystemValve.Text;
            m_pRegInfo.IsolationValveWhereClause = txtWhereClause.Text;
            // Stored even though the closable pipe controls start hidden in the designer layout.
            m_pRegInfo.IsolationClosablePipes = cmbClosablePipes.Text;
            m_pRegInfo.IsolationValveIDFld = cmbValveIDFld.Text;
            m_pRegInfo.IsolationClosedValveClause = txtCloseValveClause.Text;
            // The order of checks matters only if more than one option were checked at once; the
            // radios share groupBox3, so only one can be checked.
            if (optLateral.Checked)
                m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.CONNECTEDTOLATERAL;
            else if (optPipeIDField.Checked)
                m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.ASSOCIATEDPIPEIDFIELD;
            else
                m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.SEARCHDISTANCE;
            // Customer and lateral layer names are stored as text, like the valve layer above.
            m_pRegInfo.IsolationCustomerLayer = cmbCustomer.Text;
            m_pRegInfo.IsolationLateralLayer = cmbLateral.Text;
            // A non-numeric distance is stored as 0.
            m_pRegInfo.IsolationCustomerSearchDistance = StringHandling.Str2Dbl(txtDistance.Text, 0d);
            // Stores the field text even when the pipe ID field option is not the one checked.
            m_pRegInfo.IsolationPipeIDField = cmbPipeIDField.Text;

            return true;
        }

        /// <summary>
        /// Nothing here is awaited. The run itself happens in DoWorkRun, which is attached to the
        /// progress form's BackgroundWorker; starting that worker is left to the progress form.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            // Settings are written into m_pRegInfo before the run, because the valve scans read
            // the layer names and ID fields from it.
            if (!SaveData()) return;

            // The status object is shared with the model service below, so other code can read the
            // run's progress through it.
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Valve Prioritization Run Status");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            // Set before Init, so the progress form has this setting from the start.
            frm.AutoClose = true;
            // Attached before Init, so the handler is in place before the progress form can start
            // its worker.
            frm.BackgroundWorker.DoWork += DoWorkRun;
            // If the progress form fails to initialise, nothing runs and the shared
            // ProgressStatusInfo is left unchanged.
            if (!frm.Init(pProgressInfo, true))
                return;
            // Published only after the progress form initialised. DoWorkRun sets it back to null
            // as its last step.
            ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
            // Show is non-modal, so this handler returns while the work goes on.
            frm.Show();
        }

        /// <summary>
        /// Expands selected pipe IDs with the "_PART2" and "_PART3" suffixes so pieces of split
        /// pipes still match. For example, "P1" gives "P1", "P1_PART2" and "P1_PART3". Only these
        /// two suffixes are added. Null or empty input returns null, which later means no selection
        /// filter.
        /// </summary>
        private HashSet<string> AddSplitedPipes(List<string> pList)
        {
            // An empty list and a null list are treated alike.
            if (pList == null || pList.Count < 1)
                return null;

            // The set lets the later selection test in GetValvePrioritizationInfo run in constant
            // time per pipe.
            HashSet<string> pHashset = new HashSet<string>();
            foreach (string sPipe in pList)
            {
                // Duplicate IDs in pList collapse to a single entry, because each ID is added only
                // once.
                if (!pHashset.Contains(sPipe))
                    pHashset.Add(sPipe);
                if (!pHashset.Contains(sPipe + "_PART2"))
                    pHashset.Add(sPipe + "_PART2");
                if (!pHashset.Contains(sPipe + "_PART3"))
                    pHashset.Add(sPipe + "_PART3");
            }

            // Holds three entries for each distinct input ID, for example 6 entries for the input
            // "P1", "P2".
            return pHashset;
        }

        /// <summary>
        /// Runs the whole prioritization: maps closed valves, splits pipes, scores valves, then
        /// stores the result in m_pDataInfo and marks it unsaved.
        /// </summary>
        private void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            // Uses the service's unsplit model. The split copy used for scoring is built further
            // down.
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null || pWaterModelInfo.Pipes == null || pWaterModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("The digital twin is empty.");
                return;
            }
            // The closed valve query and the buffer distance come from this service object, while
            // the valve scans read the layer names and ID fields from m_pRegInfo.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Read once at the start. The box is disabled when no pipes were selected when the
            // form loaded.
            bool bApplySelection = (chkSelection.Enabled && chkSelection.Checked);

            // Null when the sender is not a BackgroundWorker. In that case the split call gets no
            // worker, and the final progress push is skipped.
            BackgroundWorker worker = sender as BackgroundWorker;

            // Maps a pipe or valve ID to the asset ID of the closed valve that touches it. When no
            // closed valve query is set, it stays empty and is passed empty to every isolation
            // call.
            Dictionary<string, string> pZoneValvePipe = new Dictionary<string, string>();

            // The closed-valve mapping is built only when a closed valve query is given. It maps
            // each found ID to the asset ID of the closed valve and is passed to every isolation
            // call. The pipe pass runs first and the valve pass second; a later entry for the same
            // ID overwrites an earlier one.
            if (!string.IsNullOrEmpty(pRegInfo.IsolationClosedValveClause))
            {
                // Only IDs that are keys in this dictionary pass the scan's ContainsKey filter, so
                // pipes not in the model are dropped.
                Dictionary<string, Pipe> pPipeDict = pWaterModelInfo.GetPipeDictionary(false);
                // The worker is passed as null, so this pass reports no progress and cannot be
                // cancelled.
                Task<List<ValvePipeInfo>> pResult = GetValvePipeInfos(null, e, pPipeDict, pRegInfo.EditValveLatDist, pRegInfo.IsolationClosedValveClause);
                // Blocks this handler until the task ends, pumping Windows messages every 100 ms
                // so the forms keep processing messages in the meantime.
                while (!pResult.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                // Wait has returned true, so the task has finished. Result returns its list or, if
                // the task faulted, throws an AggregateException.
                List<ValvePipeInfo> pClosedValvePipeList = pResult.Result;
                // A null list, which the scan returns on any setup failure, simply adds nothing to
                // the mapping.
                if (pClosedValvePipeList != null && pClosedValvePipeList.Count > 0)
                {
                    foreach (ValvePipeInfo pInfo in pClosedValvePipeList)
                    {
                        if (pInfo.ClosedPipes == null || pInfo.ClosedPipes.Count < 1)
                            continue;

                        foreach (string sPipe in pInfo.ClosedPipes)
                        {
                            if (string.IsNullOrEmpty(sPipe))
                                continue;
                            // The indexer overwrites, so a pipe touched by two closed valves maps
                            // to the one scanned last.
                            pZoneValvePipe[sPipe] = pInfo.AssetID;
                        }
                    }
                }

                // The valve overload intersects the buffers with a different layer and filters by
                // this dictionary.
                Dictionary<string, Valve> pValveDict = pWaterModelInfo.GetValveDictionary();
                // The same closed valve query filters the scanned valves, so both passes look at
                // the same set of closed valves.
                Task<List<ValvePipeInfo>> pResultValve = GetValvePipeInfos(null, e, pValveDict, pRegInfo.EditValveLatDist, pRegInfo.IsolationClosedValveClause);
                while (!pResultValve.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // Reuses the list variable, so the pipe pass results are no longer reachable here;
                // they are already copied into pZoneValvePipe.
                pClosedValvePipeList = pResultValve.Result;
                if (pClosedValvePipeList != null && pClosedValvePipeList.Count > 0)
                {
                    foreach (ValvePipeInfo pInfo in pClosedValvePipeList)
                    {
                        if (pInfo.ClosedPipes == null || pInfo.ClosedPipes.Count < 1)
                            continue;

                        foreach (string sPipe in pInfo.ClosedPipes)
                        {
                            if (string.IsNullOrEmpty(sPipe))
                                continue;
                            pZoneValvePipe[sPipe] = pInfo.AssetID;
                        }
                    }
                }
                // Reset so the later phases compare their percentages against 0 again. Progress is
                // reported only when a percentage rises above this value.
                frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = 0;
            }

            // Filled by the split call as split pipe ID to a list of customer IDs.
            // GetPondedAffectedCustomers reads it to count outages.
            Dictionary<string, List<long>> pPipeCustomList = new Dictionary<string, List<long>>();

            // Splitting fills pPipeCustomList with the customer IDs of each pipe. It must finish
            // before the consequence pass, which reads that dictionary.
            Task<WaterModelInfo> pSplitModelResult = IsolationUtl.GetPipeSplitModel(worker, e, pWaterModelInfo, bApplySelection, null, null, pPipeCustomList);
            while (!pSplitModelResult.Wait(100))
            {
                System.Windows.Forms.Application.DoEvents();
            }

            // A null model stops the run before any results are stored, so m_pDataInfo keeps its
            // earlier value.
            WaterModelInfo pModelInfo = pSplitModelResult.Result;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Could not split the pipes.");
                return;
            }

            HashSet<string> pSelectedPipeSet = null;
            // Reads the current selection again here, since it may have changed since the form
            // loaded.
            if (bApplySelection)
            {
                // Waited on with the same 100 ms message-pumping loop as the other tasks.
                var pSelResult = ModelWrapper.GetSelectionIDListAsync(5);
                while (!pSelResult.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                List<string> pList = pSelResult.Result;
                if (pList != null && pList.Count > 0)
                {
                    // An empty selection list leaves the set null, so every pipe is evaluated.
                    pSelectedPipeSet = AddSplitedPipes(pList);
                }
            }

            // Set on this form while the consequence pass runs.
            this.UseWaitCursor = true;
            // Runs on the split model rather than the original one, which is why the selection set
            // carries the split suffixes.
            Task<ValvePrioritizationInfo> pValveConqResult = GetValvePrioritizationInfo(null, e, pSelectedPipeSet, pModelInfo, pZoneValvePipe, pPipeCustomList, pRegInfo.EditValveLatDist, pRegInfo.IsolationClosedValveClause);
            while (!pValveConqResult.Wait(100))
            {
                System.Windows.Forms.Application.DoEvents();
            }

            ValvePrioritizationInfo pVavleConqInfo = pValveConqResult.Result;
            // Null covers every missing prerequisite: no pipes, no water source nodes, no closable
            // valves or no graph map.
            if (pVavleConqInfo == null)
            {
                ServiceModule.ShowMsg("No valve consequence has been calculated.");
                return;
            }
            this.UseWaitCursor = false;
            // Replaces any earlier result. The form now holds results that have not been saved.
            m_pDataInfo = pVavleConqInfo;
            m_bDirty = true;

            // The m_pDataInfo test always passes here, since a null result returned above.
            if (worker != null && m_pDataInfo != null)
            {
                // Pushes progress to 100 once if the phases stopped short. A failed report is
                // ignored so the report still opens.
                if (frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached < 100)
                {
                    frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = 100;
                    try
                    {
                        worker.ReportProgress(100);
                    }
                    catch
                    {
                    }
                }
            }

            // The report dialog and the log entry go through the application dispatcher, because
            // this method runs inside a worker callback.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                btnReport_Click(null, null);
                Logger.AddLog(LogArea.WaterModel, LogAction.Edit, "Valve Replacement Prioritization", "", "Run Valve Replacement Prioritization.");
            });
            // Cleared only on this path; the returns above leave the published status in place.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// For each valve matching sFilter, buffers its shape by rValveLatDistance in the units of
        /// its spatial reference. It lists the intersecting pipe-layer IDs that also exist in
        /// pPipeDict. Valves with a blank ID, an empty shape or no such pipe are left out. Returns
        /// null on any setup failure or on cancellation.
        /// </summary>
        private async Task<List<ValvePipeInfo>> GetValvePipeInfos(BackgroundWorker worker, DoWorkEventArgs e, Dictionary<string, Pipe> pPipeDict, double rValveLatDistance = 0.1,string sFilter = "")
        {
            // The pipe layer comes from the asset module, while the pipe ID field name comes from
            // m_pRegInfo.
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate pipe layer.");
                return null;
            }
            string sPipeIDField = m_pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.");
                return null;
            }
            // A negative index means the field was not found in the layer.
            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nPipeIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate pipe ID field.");
                return null;
            }

            string sValveLayer = m_pRegInfo.IsolationValveLayer;
            if (string.IsNullOrEmpty(sValveLayer))
            {
                ServiceModule.ShowMsg("Valve layer is empty.");
                return null;
            }
            FeatureLayer pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
            if (pValveLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate valve layer.");
                return null;
            }
            string sValveIDField = m_pRegInfo.IsolationValveIDFld;
            if (string.IsNullOrEmpty(sValveIDField))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.");
                return null;
            }
            int nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDField);
            if (nValveIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate valve ID field.");
                return null;
            }

            // The count and the cursor use the same filter, so NumberToCompute and the percentage
            // base match the rows the cursor returns.
            long nValveCount = await LayerWrapper.GetCount(pValveLayer, sFilter);
            if (nValveCount < 1)
            {
                ServiceModule.ShowMsg("There are no system valves in the valve layer.");
                return null;
            }
            // One cursor over all the matching valves; each valve then gets its own spatial query
            // below.
            RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer, sFilter, "");
            if (pValveCursor == null)
                return null;

            if (worker != null)
            {
                // Skipped in DoWorkRun, which passes a null worker.
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = (int)nValveCount;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Obtaining valve information...";
            }
            int nCounter = 0;
            // Collects one entry per valve that has at least one matching pipe.
            List<ValvePipeInfo> pValvePipeList = new List<ValvePipeInfo>();

            bool bCancel = false;
            // Cursor reads and geometry work run through QueuedTask, as the ArcGIS Pro SDK
            // requires for data access.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                // The loop ends when the cursor is exhausted or the cancel check breaks out.
                while (pValveCursor.MoveNext())
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }
                    // Uses the count before it is incremented, so the first valve reports 0 and
                    // the last stays below 100. Integer division truncates, so 2 of 3 gives 66.
                    int percentComplete = (100 * nCounter) / (int)nValveCount;
                    if (worker != null)
                    {
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }
                    // Counted before the skip checks, so skipped valves still advance progress.
                    nCounter++;
                    Feature pValveFeature = (Feature)pValveCursor.Current;
                    // The ID is read through DBObj2Str, so a whitespace-only value is treated the
                    // same as a blank one.
                    string sValveID = StringHandling.DBObj2Str(pValveFeature[nValveIDFld]);
                    if (string.IsNullOrWhiteSpace(sValveID))
                        continue;

                    Geometry pGeo = pValveFeature.GetShape();
                    if (pGeo == null || pGeo.IsEmpty)
                    {
                        continue;
                    }
                    // Buffering a point gives a small polygon, so pipes that pass within the
                    // distance are found, not only pipes that touch the valve exactly.
                    Geometry pValveBuffer = GeometryEngine.Instance.Buffer(pGeo, rValveLatDistance);

                    // One spatial query per valve, so the running time grows with the number of
                    // matching valves.
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pValveBuffer, SpatialRelationship.Intersects, "");

                    if (pPipeCursor != null)
                    {
                        if (pPipeCursor.MoveNext())
                        {
                            // An entry is created only when the buffer hits at least one row, and
                            // it is kept only if a hit survives the filters.
                            ValvePipeInfo pVlvPipe = new ValvePipeInfo();
                            pVlvPipe.AssetID = sValveID;
                            pVlvPipe.ClosedPipes = new List<string>();
                            // Inside a do-while, continue jumps to the MoveNext condition, so
                            // skipped rows still advance the cursor.
                            do
                            {
                                Row pRow = pPipeCursor.Current;
                                if (pRow == null)
                                    continue;
                                string sPipeID = StringHandling.DBObj2Str(pRow[nPipeIDFld]);
                                if (string.IsNullOrWhiteSpace(sPipeID))
                                    continue;
                                if (!pPipeDict.ContainsKey(sPipeID))
                                    continue;
                                // A pipe hit by several rows under the same ID would be listed
                                // more than once; the later dictionary assignment in DoWorkRun
                                // absorbs this.
                                pVlvPipe.ClosedPipes.Add(sPipeID);
                            }
                            while (pPipeCursor.MoveNext());
                            if (pVlvPipe.ClosedPipes.Count > 0)
                            {
                                pValvePipeList.Add(pVlvPipe);
                            }
                        }
                        // Each per-valve cursor is disposed before the next valve is read.
                        pPipeCursor.Dispose();
                    }
                }
            }, System.Threading.Tasks.TaskCreationOptions.None);
            // Cancellation drops all collected entries instead of returning a partial list.
            if (bCancel)
                return null;

            return pValvePipeList;
        }

        /// <summary>
        /// The same scan, but intersecting IDs are read from the layer and ID field given by
        /// LayerMappingInfo(4). Only IDs present in the valve dictionary are kept. Despite their
        /// names, sPipeIDField and nPipeIDFld refer to that layer's ID field.
        /// </summary>
        private async Task<List<ValvePipeInfo>> GetValvePipeInfos(BackgroundWorker worker, DoWorkEventArgs e, Dictionary<string, Valve> pPipeDict, double rValveLatDistance = 0.1, string sFilter = "")
        {
            // Read from the service rather than m_pRegInfo, because the layer mapping lives on
            // that object.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;

            // LayerMappingInfo(4) is called twice, once here for the layer name and once below for
            // its ID field.
            string sLayer = pRegInfo.LayerMappingInfo(4).LayerName;
            if (string.IsNullOrEmpty(sLayer))
            {
                ServiceModule.ShowMsg("Valve layer is empty.");
                return null;
            }
            // The layer is looked up by name, so a missing or renamed layer stops the scan with a
            // message.
            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate valve layer.");
                return null;
            }
            string sPipeIDField = pRegInfo.LayerMappingInfo(4).IDField;
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.");
                return null;
            }
            // As in the pipe overload, a negative index means the field is missing.
            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nPipeIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate valve ID field.");
                return null;
            }

            // The valves scanned still come from the isolation valve layer and its ID field,
            // exactly as in the pipe overload.
            string sValveLayer = m_pRegInfo.IsolationValveLayer;
            if (string.IsNullOrEmpty(sValveLayer))
            {
                ServiceModule.ShowMsg("Valve layer is empty.");
                return null;
            }
            FeatureLayer pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
            if (pValveLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate valve layer.");
                return null;
            }
            string sValveIDField = m_pRegInfo.IsolationValveIDFld;
            if (string.IsNullOrEmpty(sValveIDField))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.");
                return null;
            }
            int nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDField);
            if (nValveIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate valve ID field.");
                return null;
            }

            // Uses the closed valve query from DoWorkRun, so only closed valves are buffered.
            long nValveCount = await LayerWrapper.GetCount(pValveLayer, sFilter);
            if (nValveCount < 1)
            {
                ServiceModule.ShowMsg("There are no system valves in the valve layer.");
                return null;
            }
            // From here on the loop matches the pipe overload; only the layer searched and the
            // dictionary filter differ.
            RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer, sFilter, "");
            if (pValveCursor == null)
                return null;

            if (worker != null)
            {
                // Skipped when the worker is null, as it is in DoWorkRun.
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = (int)nValveCount;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Obtaining valve information...";
            }
            int nCounter = 0;
            List<ValvePipeInfo> pValvePipeList = new List<ValvePipeInfo>();

            bool bCancel = false;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                while (pValveCursor.MoveNext())
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }
                    // Same percentage rule as the pipe overload: the value is taken before the
                    // counter rises.
                    int percentComplete = (100 * nCounter) / (int)nValveCount;
                    if (worker != null)
                    {
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }
                    nCounter++;
                    Feature pValveFeature = (Feature)pValveCursor.Current;
                    string sValveID = StringHandling.DBObj2Str(pValveFeature[nValveIDFld]);
                    if (string.IsNullOrWhiteSpace(sValveID))
                        continue;

                    Geometry pGeo = pValveFeature.GetShape();
                    if (pGeo == null || pGeo.IsEmpty)
                    {
                        continue;
                    }
                    // Uses the same buffer distance as the pipe pass, so both passes search the
                    // same area around each valve.
                    Geometry pValveBuffer = GeometryEngine.Instance.Buffer(pGeo, rValveLatDistance);

                    // Intersects the buffer with the mapped layer instead of the pipe layer.
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pValveBuffer, SpatialRelationship.Intersects, "");

                    if (pPipeCursor != null)
                    {
                        if (pPipeCursor.MoveNext())
                        {
                            ValvePipeInfo pVlvPipe = new ValvePipeInfo();
                            pVlvPipe.AssetID = sValveID;
                            pVlvPipe.ClosedPipes = new List<string>();
                            // Here too, continue goes to the MoveNext condition, so skipped rows
                            // still advance the cursor.
                            do
                            {
                                Row pRow = pPipeCursor.Current;
                                if (pRow == null)
                                    continue;
                                string sPipeID = StringHandling.DBObj2Str(pRow[nPipeIDFld]);
                                if (string.IsNullOrWhiteSpace(sPipeID))
                                    continue;
                                // Keeps only IDs that are keys of the model's valve dictionary.
                                if (!pPipeDict.ContainsKey(sPipeID))
                                    continue;
                                pVlvPipe.ClosedPipes.Add(sPipeID);
                            }
                            while (pPipeCursor.MoveNext());
                            if (pVlvPipe.ClosedPipes.Count > 0)
                            {
                                pValvePipeList.Add(pVlvPipe);
                            }
                        }
                        // Disposed for each valve, as in the pipe overload.
                        pPipeCursor.Dispose();
                    }
                }
            }, System.Threading.Tasks.TaskCreationOptions.None);
            // A cancelled scan returns null; DoWorkRun then adds nothing from this pass.
            if (bCancel)
                return null;

            return pValvePipeList;
        }

        /// <summary>
        /// Counts the distinct customers served by the given pipes, using the pipe-to-customer
        /// lists filled while the pipes were split.
        /// </summary>
        private int GetPondedAffectedCustomers(HashSet<string> pPipeSet, Dictionary<string, List<long>> pPipeCostomList)
        {
            // Only a null set short-circuits; an empty set loops zero times and also returns 0.
            if (pPipeSet == null)
                return 0;

            // Customers are de-duplicated across pipes. Pipe A with customers 1 and 2 and pipe B
            // with customers 2 and 3 count as 3. A null set gives 0, and pipes without an entry
            // add nothing.
            HashSet<long> pCustomerSet = new HashSet<long>();
            int nCustomer = 0;

            foreach (string sPipe in pPipeSet)
            {
                // Keys come from the split pass, so they line up with the IDs of pipes isolated on
                // the split model.
                if (!pPipeCostomList.ContainsKey(sPipe))
                    continue;

                List<long> pList = pPipeCostomList[sPipe];
                if (pList == null || pList.Count < 1) continue;
                foreach (long nCust in pList)
                {
                    if (pCustomerSet.Contains(nCust))
                        continue;
                    pCustomerSet.Add(nCust);
                }
            }

            // The distinct customer count, never the sum of the list lengths.
            return pCustomerSet.Count;
        }

        /// <summary>
        /// Reads the connected customer count stored as text in the pipe's Description. Null pipes,
        /// empty text and non-numeric text all give 0.
        /// </summary>
        int GetPipeAffectedCustomers(Pipe pPipe)
        {
            if (pPipe == null) return 0;
            if (string.IsNullOrEmpty(pPipe.Description)) return 0;

            // Str2Int falls back to 0 on text that does not parse; for example "12" gives 12 and
            // "12a" gives 0.
            return StringHandling.Str2Int(pPipe.Description, 0);
        }

        /// <summary>
        /// Ranks valves by simulating the isolation of each pipe in the split model. It returns
        /// per-pipe connected customer counts and, for each valve, its worst extra outage. Returns
        /// null on cancellation.
        /// </summary>
        private async Task<ValvePrioritizationInfo> GetValvePrioritizationInfo(BackgroundWorker worker, DoWorkEventArgs e, HashSet<string> pSelectedPipeSet, WaterModelInfo pModelInfo, Dictionary<string, string> pZoneValvePipe, Dictionary<string, List<long>> pPipeCostomList, double rValveLatDistance = 0.1, string sClosedValveFilter = "")
        {

            // Any missing prerequisite returns null, which the caller reports as no consequence
            // calculated.
            if (pModelInfo.Pipes == null) return null;
            // The pipe count of the split model sets the progress base for this loop.
            int nPipeCount = pModelInfo.Pipes.Count;
            if (nPipeCount < 1) return null;

            // An empty source set returns null before any graph is built.
            HashSet<string> pWaterSourceSet = pModelInfo.GetWaterSourceNodeSet();
            if (pWaterSourceSet == null || pWaterSourceSet.Count < 1)
                return null;

            // Built once from the split model and passed to every isolation call.
            Dictionary<string, string> pClosableValveDict = IsolationUtl.GetClosableValveNodeDict(pModelInfo);
            if (pClosableValveDict == null || pClosableValveDict.Count < 1)
                return null;

            Map pGraphMap = null;
            // The graph is built once and shared by every isolation call in the loop, so all pipes
            // are isolated against the same network state.
            pGraphMap = Map.BuildModelMap(pModelInfo, null, null, false, false);

            if (pGraphMap == null)
                return null;

            // Node lookup built once alongside the graph, for the isolation calls.
            Dictionary<string, Node> pGraphNodeDict = pGraphMap.GetNodeDictionary();

            // These progress settings apply only when a worker is given.
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = 0;
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = nPipeCount;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Obtaining valve consequence information...";
            }
            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
            // Both result dictionaries are created empty, so a run where nothing qualifies still
            // returns an object rather than null.
            ValvePrioritizationInfo pValvePrioInfo = new ValvePrioritizationInfo();
            pValvePrioInfo.ValveConsequences = new Dictionary<string, ValveConsequence>();
            pValvePrioInfo.PipeConsequences = new Dictionary<string, PipeConsequence>();

            int nCounter = 0;
            List<ValvePipeInfo> pValvePipeList = new List<ValvePipeInfo>();

            bool bCancel = false;

            // Walks every pipe of the split model, including split pieces with their suffixed IDs.
            foreach (Pipe pPipe in pModelInfo.Pipes)
            {
                if (worker != null)
                {
                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        bCancel = true;
                        break;
                    }
                }
                nCounter++;
                // The counter is incremented before the percentage is taken, so the last pipe
                // yields exactly 100.
                int percentComplete = (100 * nCounter) / nPipeCount;
                if (worker != null)
                {
                    if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                    {
                        frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                        worker.ReportProgress(percentComplete);
                    }
                }

                // Inactive pipes still count toward progress, because the counter has already
                // moved.
                if (!pPipe.Active) continue;

                // The asset ID, not a row position, keys both the selection check and the results.
                string sPipeID = StringHandling.DBObj2Str(pPipe.AssetId);
                if (string.IsNullOrWhiteSpace(sPipeID))
                    continue;
                // A null selection set means every pipe is evaluated.
                if (pSelectedPipeSet != null && !pSelectedPipeSet.Contains(sPipeID))
                    continue;
                // When several pipes share an asset ID, only the first one is evaluated.
                if (pValvePrioInfo.PipeConsequences.ContainsKey(sPipeID))
                    continue;
                // The entry is created before isolation runs, so every evaluated pipe appears in
                // PipeConsequences even when it scores no valve.
                pValvePrioInfo.PipeConsequences[sPipeID] = new PipeConsequence();
                pValvePrioInfo.PipeConsequences[sPipeID].AssetID = sPipeID;
                // Comes from the pipe's Description text, not from the customer lists used for
                // valve scores.
                pValvePrioInfo.PipeConsequences[sPipeID].ConnectedCustomers = GetPipeAffectedCustomers(pPipe);

                // Filled by the call below with the valves that the normal isolation closes.
                HashSet<string> pClosedValveset = new HashSet<string>();

                // This is the normal isolation of the pipe, and pClosedValveset receives the
                // valves it closes. When the result is empty the pipe is skipped, but its
                // PipeConsequence entry created above is kept.
                HashSet<string> pIsolatePipeSet = IsolationUtl.IsolateBrokenPipe(pPipe, pGraphMap, pGraphNodeDict, pClosedValveset, pWaterSourceSet, pClosableValveDict, pZoneValvePipe, "");

                if (pIsolatePipeSet == null || pIsolatePipeSet.Count < 1)
                {
                    continue;
                }
                // Valves are scored only from pipes whose normal isolation closed at least one
                // valve.
                if (pClosedValveset.Count > 0)
                {
                    // Computed once per pipe and reused as the baseline for each valve closed
                    // around it.
                    int nPondAffected = GetPondedAffectedCustomers(pIsolatePipeSet, pPipeCostomList);
                    // Each valve closed for this pipe is tried in turn as the one that fails.
                    foreach (string sValveID in pClosedValveset)
                    {
                        List<string> pExtraValveList = new List<string>();
                        PipeConsequence pPipeConseqInfo = new PipeConsequence();
                        pPipeConseqInfo.AssetID = sPipeID;
                        HashSet<string> pNewClosedValveset = new HashSet<string>();
                        // Isolates the same pipe again with this valve ID as the last argument and
                        // a fresh closed-valve set. The result is the pipe set that goes out of
                        // service when this valve is the one that fails to close.
                        HashSet<string> pNewIsolatedPipeSet = IsolationUtl.IsolateBrokenPipe(pPipe, pGraphMap, pGraphNodeDict, pNewClosedValveset, pWaterSourceSet, pClosableValveDict, pZoneValvePipe, sValveID);
                        // A null result counts as 0 customers, which the clamp below turns into a
                        // consequence of 0.
                        int nMaxAffected = GetPondedAffectedCustomers(pNewIsolatedPipeSet, pPipeCostomList);
                        // The consequence is the number of extra distinct customers beyond the
                        // normal isolation. For example, 40 customers out normally and 65 with
                        // this valve failing gives 25. It is clamped to 0 below, so a smaller
                        // alternate isolation never produces a negative score.
                        int nConseq = nMaxAffected - nPondAffected;
                        // For example, 30 normally and 28 with the valve failing gives -2, stored
                        // as 0.
                        if (nConseq < 0) nConseq = 0;

                        // Each valve keeps its worst case over every pipe it helps isolate.
                        // Because the comparison is strict, the first pipe to reach a given
                        // maximum stays as ClosedPipe. AffectedCustomers holds the normal
                        // isolation count for that same pipe, not the count for the failure case.
                        if (pValvePrioInfo.ValveConsequences.ContainsKey(sValveID))
                        {
                            // A later pipe replaces the stored values only when its consequence is
                            // strictly larger.
                            if (pValvePrioInfo.ValveConsequences[sValveID].Consequence < nConseq)
                            {
                                pValvePrioInfo.ValveConsequences[sValveID].AffectedCustomers = nPondAffected;
                                pValvePrioInfo.ValveConsequences[sValveID].Consequence = nConseq;
                                pValvePrioInfo.ValveConsequences[sValveID].ClosedPipe = sPipeID;
                            }
                        }
                        else
                        {
                            // The first pipe that closes this valve creates its entry, even when
                            // its consequence is 0.
                            pValvePrioInfo.ValveConsequences[sValveID] = new ValveConsequence();
                            // The dictionary stays keyed by the full valve ID. The displayed
                            // AssetID has every "ATVALVE_" occurrence removed, so lookups must use
                            // the key, not AssetID.
                            pValvePrioInfo.ValveConsequences[sValveID].AssetID = sValveID.Replace("ATVALVE_", "");
                            pValvePrioInfo.ValveConsequences[sValveID].AffectedCustomers = nPondAffected;
                            pValvePrioInfo.ValveConsequences[sValveID].Consequence = nConseq;
                            pValvePrioInfo.ValveConsequences[sValveID].ClosedPipe = sPipeID;
                        }
                    }
                }
            }

            // Cancellation drops the partial results and returns null.
            if (bCancel)
                return null;

            return pValvePrioInfo;

        }


        private void btnClear_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Hands off to ModelModule.RangeReport with argument 1; it reads no state from this form.
        /// </summary>
        private void btnTankReport_Click(object sender, EventArgs e)
        {
            ModelModule.RangeReport(1);
        }

        private void btnJunctionReport_Click(object sender, EventArgs e)
        {
            // OutageTime is converted to hours first. Duration is then added as it is, so 2 hours
            // plus a duration of 3 asks for the index at 5.
            double rOutageTime = ModelUtl.GetHours(m_pRegInfo.IsolationInfo.OutageTime);
            // The time index comes from the outage hours plus the duration. A negative index means
            // that time is out of range.
            int nTimeIndex = ModelWrapper.GetTimeIndex(rOutageTime + m_pRegInfo.IsolationInfo.Duration);
            if (nTimeIndex < 0)
            {
                ServiceModule.ShowMsg("Outage time index is out of range.");
                return;
            }
            // Returns silently when the service has no AssetRegInfo.
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return;

            if (DocWinData.Instance != null)
            {
                // The time step is set before the category flags change and the editor opens.
                DocWinData.Instance.SetActiveTimeStep(nTimeIndex);
                // All categories are hidden, and then only the one at index 5 is shown before the
                // editor opens.
                for (int i = 0; i < pAssetRegInfo.WaterCategaryVisible.Length; i++)
                {
                    // Changes the flags on the service's AssetRegInfo rather than on m_pRegInfo.
                    pAssetRegInfo.WaterCategaryVisible[i] = false;
                }
                pAssetRegInfo.WaterCategaryVisible[5] = true;
                // Opened only when DocWinData has an instance; otherwise the button does nothing
                // after the index check.
                ModelModule.TwinEditor(0, null);
            }
        }

        private void btnSummary_Click(object sender, EventArgs e)
        {
        }

        private async void btnExport_Click(object sender, EventArgs e)
        {
            // Export needs at least one valve consequence, while Report accepts a result with
            // none.
            if (m_pDataInfo == null || m_pDataInfo.ValveConsequences == null || m_pDataInfo.ValveConsequences.Count < 1)
            {
                ServiceModule.ShowMsg("Results of valve replacement prioritization are empty.");
                return;
            }
            // The export works on this list built from the stored results.
            List<ValveConsequence> pDataList = m_pDataInfo.GetValveConsequenceList();

            // Defaults to the valve layer and valve ID field only the first time. After that, the
            // settings kept on m_pDataInfo are reused.
            if (m_pDataInfo.GISExportSettings == null)
            {
                m_pDataInfo.GISExportSettings = new GISExportSettings();
                m_pDataInfo.GISExportSettings.Table = m_pRegInfo.IsolationValveLayer;
                m_pDataInfo.GISExportSettings.IDField = m_pRegInfo.IsolationValveIDFld;
            }

            frmExportToGIS frm = new frmExportToGIS();
            // AssetID is named as the key column; it holds the valve ID with "ATVALVE_" removed. A
            // false Init return ends here without showing the dialog.
            if (!await frm.Init(pDataList, "AssetID", m_pDataInfo.GISExportSettings)) return;
            // Modal and owned by this form. Changes to GISExportSettings stay on m_pDataInfo for
            // the next export.
            frm.ShowDialog(this);
        }

        private async Task OpenCustomerTable(List<string> pPipeIDList)
        {
            // Awaited first, so its customer work finishes before the layer is chosen and the
            // table opens.
            List<long> pList = await AssetModule.AssetModule.SelectAffectedCustomersAsync(pPipeIDList);
            FeatureLayer pCustomerLayer;
            // Falls back to the pipe layer when no customer layer has been set.
            if (!string.IsNullOrEmpty(m_pRegInfo.IsolationCustomerLayer))
            {
                pCustomerLayer = LayerWrapper.GetFeatureLayer(m_pRegInfo.IsolationCustomerLayer);
            }
            else
            {
                // The pipe layer is used in place of a customer layer when none has been set.
                pCustomerLayer = AssetModule.AssetModule.GetPipeLayer();
            }
            if (pCustomerLayer == null)
            {
                ServiceModule.ShowMsg("Could not find customer layer.");
                return;
            }
            // SelectLayers takes a list of Layer, hence the conversion when it is passed below.
            List<FeatureLayer> pLyrList = new List<FeatureLayer>();
            pLyrList.Add(pCustomerLayer);
            // The layer is selected in the map view so the open-table command acts on it.
            MapView.Active.SelectLayers(pLyrList.ToList<ArcGIS.Desktop.Mapping.Layer>());

            //Create the command object:
            System.Windows.Input.ICommand openTableBtnCmd = FrameworkApplication.GetPlugInWrapper("esri_editing_table_openTablePaneButton", true) as System.Windows.Input.ICommand;
            if (openTableBtnCmd != null)
            {
                //Check if the command is enabled and then execute:
                if (openTableBtnCmd.CanExecute(null))
                {
                    openTableBtnCmd.Execute(null);
                }
            }
        }

        private async void mnuIsolated_Click(object sender, EventArgs e)
        {
            // Returns silently when Init has not set m_pRegInfo or it has no IsolationInfo.
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null)
                return;

            if (m_pRegInfo.IsolationInfo.IsolatedPipes == null || m_pRegInfo.IsolationInfo.IsolatedPipes.Count<1)
            {
                ServiceModule.ShowMsg("Isolated pipes are empty.");
                return;
            }
            // The wait cursor spans both awaits below.
            this.UseWaitCursor = true;
            // Clears the map selection first, so only the pipes from this list end up selected.
            GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, m_pRegInfo.IsolationInfo.IsolatedPipes, true);

            await OpenCustomerTable(m_pRegInfo.IsolationInfo.IsolatedPipes);
            this.UseWaitCursor = false;
        }

        private async void mnuServiceInterrupted_Click(object sender, EventArgs e)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null)
                return;

            // The flag is false here and true in mnuLowPressure_Click; the rest of the two
            // handlers is the same.
            List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes(false);
            if (pPipeList == null || pPipeList.Count < 1)
            {
                ServiceModule.ShowMsg("Service disrupted pipes are empty.");
                return;
            }
            // Same sequence as mnuIsolated_Click: clear the selection, select the pipes, then open
            // the customer table.
            this.UseWaitCursor = true;
            GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);

            await OpenCustomerTable(pPipeList);
            this.UseWaitCursor = false;
        }

        private async void mnuLowPressure_Click(object sender, EventArgs e)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null)
                return;

            // Passing true gives the low-pressure pipe list used for this menu item.
            List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes(true);
            if (pPipeList == null || pPipeList.Count < 1)
            {
                ServiceModule.ShowMsg("Low pressure pipes are empty.");
                return;
            }
            this.UseWaitCursor = true;
            GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);

            await OpenCustomerTable(pPipeList);
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// async void, so a caller cannot await it; the selection and the customer count update
        /// after the caller has moved on.
        /// </summary>
        private async void HighlightIsolationResults(bool bClearSelection)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;
            List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes(false);
            if (pPipeList == null || pPipeList.Count < 1)
                return;
            // When bClearSelection is false, ClearSelection is not called before the pipes are
            // selected.
            if (bClearSelection) GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);

            List<long> pCustomerList = await AssetModule.AssetModule.SelectAffectedCustomersAsync(pPipeList);
            // The customer count is updated only when a list comes back.
            if (pCustomerList != null) m_pRegInfo.IsolationInfo.IsolatedCustomers = pCustomerList.Count;
        }

        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            // SetSelection must run through QueuedTask.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                // Runs only when a map is active. Passing null with New replaces the selection
                // with nothing.
                if (MapView.Active?.Map != null)
                    MapView.Active.Map.SetSelection(null, SelectionCombinationMethod.New);
            });
        }

        private void btnReport_Click(object sender, EventArgs e)
        {
            // Checks only for null, so a result with no valve consequences still opens the report.
            if (m_pDataInfo == null)
            {
                ServiceModule.ShowMsg("Results of valve replacement prioritization are empty.");
                return;
            }
            frmValvePrioritizationReport frmPrioReport = new frmValvePrioritizationReport();
            // A false Init return ends here without showing the report.
            if (!frmPrioReport.Init(m_pDataInfo)) return;
            // Modal and owned by this form. When called from DoWorkRun it opens at the end of the
            // run.
            frmPrioReport.ShowDialog(this);
        }

        private async void cmbCustomer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while Init applies saved settings, so ReadDataAsync controls the single
            // reload.
            if (m_bInit) return;
            await ResetCustomerLayerControls();
        }

        private void SetControlStatus()
        {
            // Each input is enabled only while its matching option is checked.
            cmbClosablePipes.Enabled = optClosablePipes.Checked;
            // The lateral, distance and pipe ID field inputs follow the three customer options.
            txtDistance.Enabled = optSearchDistance.Checked;
            cmbLateral.Enabled = optLateral.Checked;
            cmbPipeIDField.Enabled = optPipeIDField.Checked;
        }

        /// <summary>
        /// Every option handler calls SetControlStatus, so all inputs are recomputed whichever
        /// radio changed.
        /// </summary>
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
        /// Same steps as ResetCustomerLayerControls, but it fills the valve ID field list from
        /// cmbSystemValve.
        /// </summary>
        private async Task ResetValveLayerControls()
        {
            if (MapView.Active == null) return;
            // Cleared before the layer checks, so an empty or unknown layer leaves no stale field
            // names.
            cmbValveIDFld.Items.Clear();
            string sLayer = cmbSystemValve.Text;
            if (string.IsNullOrEmpty(sLayer))
                return;
            FeatureLayer pFeatLyr = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pFeatLyr == null)
                return;

            List<string> oAssetField = new List<string>();

            // A null field list returns before the blank entry is added, leaving the combo empty.
            IReadOnlyList<ArcGIS.Core.Data.Field> oList = await LayerWrapper.GetFields(pFeatLyr);
            if (oList == null) return;

            cmbValveIDFld.Items.Add("");
            foreach (var fld in oList)
            {
                if (fld.FieldType == ArcGIS.Core.Data.FieldType.String)
                    cmbValveIDFld.Items.Add(fld.Name);
            }
        }

        /// <summary>
        /// Unlike the customer combo handler, this one catches exceptions from the field reload.
        /// </summary>
        private async void cmbSystemValve_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            // An exception escaping an async void handler would reach the message loop, so it is
            // shown as a message instead.
            try
            {
                await ResetValveLayerControls();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
            }
        }

        private void frmValvePrioritization_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Asks only after a successful run in this session. Yes saves, No closes without
            // saving, and Cancel keeps the form open.
            if (m_bDirty && m_pDataInfo!=null)
            {
                // Asked on every close attempt while results are unsaved, including a close the
                // user has just cancelled.
                DialogResult dr = MessageBox.Show("Do you want to save Valve Replacement Prioritization results to DB?","Valve Replacement Prioritization",MessageBoxButtons.YesNoCancel);
                if (dr == DialogResult.Yes)
                {
                    // Yes saves, and the close then goes ahead.
                    AssetService.GetInstance().SaveValvePrioritizationInfoToDB(m_pDataInfo);
                }
                else if (dr == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Releases the designer components, then the form itself.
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
        /// Designer layout. Several controls start hidden: the closable pipe option and combo, the
        /// system valve option, the Clear and Summary buttons, the second separator and the minimum
        /// pressure inputs. Run, Report, Export, Clear and Summary, the two layer combos, four of
        /// the option buttons and FormClosing are wired to handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmValvePrioritization));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtCloseValveClause = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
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
            this.pictureBox1.Size = new System.Drawing.Size(268, 397);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtCloseValveClause);
            this.groupBox1.Controls.Add(this.label1);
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
            this.groupBox1.Size = new System.Drawing.Size(478, 169);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Isolation Options";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(5, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(136, 20);
            this.label2.TabIndex = 64;
            this.label2.Text = "Closed valve query:";
            // 
            // txtCloseValveClause
            // 
            this.txtCloseValveClause.Location = new System.Drawing.Point(157, 88);
            this.txtCloseValveClause.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCloseValveClause.Name = "txtCloseValveClause";
            this.txtCloseValveClause.Size = new System.Drawing.Size(315, 27);
            this.txtCloseValveClause.TabIndex = 63;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(133, 20);
            this.label1.TabIndex = 62;
            this.label1.Text = "System valve layer:";
            // 
            // cmbValveIDFld
            // 
            this.cmbValveIDFld.FormattingEnabled = true;
            this.cmbValveIDFld.Location = new System.Drawing.Point(235, 122);
            this.cmbValveIDFld.Name = "cmbValveIDFld";
            this.cmbValveIDFld.Size = new System.Drawing.Size(236, 28);
            this.cmbValveIDFld.TabIndex = 61;
            // 
            // lblValveIDFld
            // 
            this.lblValveIDFld.AutoSize = true;
            this.lblValveIDFld.Location = new System.Drawing.Point(5, 130);
            this.lblValveIDFld.Name = "lblValveIDFld";
            this.lblValveIDFld.Size = new System.Drawing.Size(150, 20);
            this.lblValveIDFld.TabIndex = 60;
            this.lblValveIDFld.Text = "System valve ID field:";
            // 
            // lblWhereClause
            // 
            this.lblWhereClause.AutoSize = true;
            this.lblWhereClause.Location = new System.Drawing.Point(6, 55);
            this.lblWhereClause.Name = "lblWhereClause";
            this.lblWhereClause.Size = new System.Drawing.Size(145, 20);
            this.lblWhereClause.TabIndex = 59;
            this.lblWhereClause.Text = "Enabled valve query:";
            // 
            // txtWhereClause
            // 
            this.txtWhereClause.Location = new System.Drawing.Point(157, 52);
            this.txtWhereClause.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtWhereClause.Name = "txtWhereClause";
            this.txtWhereClause.Size = new System.Drawing.Size(315, 27);
            this.txtWhereClause.TabIndex = 58;
            // 
            // cmbClosablePipes
            // 
            this.cmbClosablePipes.FormattingEnabled = true;
            this.cmbClosablePipes.Location = new System.Drawing.Point(234, 122);
            this.cmbClosablePipes.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbClosablePipes.Name = "cmbClosablePipes";
            this.cmbClosablePipes.Size = new System.Drawing.Size(237, 28);
            this.cmbClosablePipes.TabIndex = 53;
            this.cmbClosablePipes.Visible = false;
            // 
            // optClosablePipes
            // 
            this.optClosablePipes.AutoSize = true;
            this.optClosablePipes.Location = new System.Drawing.Point(8, 126);
            this.optClosablePipes.Name = "optClosablePipes";
            this.optClosablePipes.Size = new System.Drawing.Size(130, 24);
            this.optClosablePipes.TabIndex = 52;
            this.optClosablePipes.TabStop = true;
            this.optClosablePipes.Text = "Closable pipes:";
            this.optClosablePipes.UseVisualStyleBackColor = true;
            this.optClosablePipes.Visible = false;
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
            this.optSystemValve.Visible = false;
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
            this.btnExport});
            this.toolStrip1.Location = new System.Drawing.Point(283, 4);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(231, 27);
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
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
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
            this.groupBox3.Location = new System.Drawing.Point(295, 209);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(478, 157);
            this.groupBox3.TabIndex = 59;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Affected Customers";
            // 
            // optPipeIDField
            // 
            this.optPipeIDField.AutoSize = true;
            this.optPipeIDField.Location = new System.Drawing.Point(9, 120);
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
            this.cmbPipeIDField.Location = new System.Drawing.Point(235, 118);
            this.cmbPipeIDField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbPipeIDField.Name = "cmbPipeIDField";
            this.cmbPipeIDField.Size = new System.Drawing.Size(236, 28);
            this.cmbPipeIDField.TabIndex = 64;
            // 
            // optSearchDistance
            // 
            this.optSearchDistance.AutoSize = true;
            this.optSearchDistance.Location = new System.Drawing.Point(9, 58);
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
            this.optLateral.Location = new System.Drawing.Point(9, 88);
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
            this.cmbLateral.Location = new System.Drawing.Point(235, 86);
            this.cmbLateral.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLateral.Name = "cmbLateral";
            this.cmbLateral.Size = new System.Drawing.Size(236, 28);
            this.cmbLateral.TabIndex = 61;
            // 
            // txtDistance
            // 
            this.txtDistance.Location = new System.Drawing.Point(235, 54);
            this.txtDistance.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtDistance.Name = "txtDistance";
            this.txtDistance.Size = new System.Drawing.Size(236, 27);
            this.txtDistance.TabIndex = 59;
            // 
            // cmbCustomer
            // 
            this.cmbCustomer.FormattingEnabled = true;
            this.cmbCustomer.Location = new System.Drawing.Point(235, 21);
            this.cmbCustomer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbCustomer.Name = "cmbCustomer";
            this.cmbCustomer.Size = new System.Drawing.Size(236, 28);
            this.cmbCustomer.TabIndex = 57;
            this.cmbCustomer.SelectedIndexChanged += new System.EventHandler(this.cmbCustomer_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(9, 24);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(170, 20);
            this.label6.TabIndex = 56;
            this.label6.Text = "Affected customer layer:";
            // 
            // lblPressureUnit
            // 
            this.lblPressureUnit.AutoSize = true;
            this.lblPressureUnit.Location = new System.Drawing.Point(745, 376);
            this.lblPressureUnit.Name = "lblPressureUnit";
            this.lblPressureUnit.Size = new System.Drawing.Size(28, 20);
            this.lblPressureUnit.TabIndex = 62;
            this.lblPressureUnit.Text = "psi";
            this.lblPressureUnit.Visible = false;
            // 
            // txtMinPressure
            // 
            this.txtMinPressure.Location = new System.Drawing.Point(552, 373);
            this.txtMinPressure.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMinPressure.Name = "txtMinPressure";
            this.txtMinPressure.Size = new System.Drawing.Size(187, 27);
            this.txtMinPressure.TabIndex = 61;
            this.txtMinPressure.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(317, 376);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(219, 20);
            this.label5.TabIndex = 60;
            this.label5.Text = "Minimum pressure requirement:";
            this.label5.Visible = false;
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(295, 373);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(222, 24);
            this.chkSelection.TabIndex = 63;
            this.chkSelection.Text = "Apply to selected pipes only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // frmValvePrioritization
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(785, 413);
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
            this.Name = "frmValvePrioritization";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Valve Replacement Prioritization";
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
