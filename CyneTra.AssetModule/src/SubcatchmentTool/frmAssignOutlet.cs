/*
 * A Windows Forms dialog that fills in the receiving outlet of each SWMM subcatchment from map
 * geometry. For every subcatchment feature it searches up to four node layers inside the
 * subcatchment polygon, optionally buffered, and keeps the node whose invert or rim elevation in
 * the model is lowest. Options live in a SubcatchmentToolInfo object kept on the asset
 * registration info, so they persist between openings. InitAsync must run before the form is shown
 * because it binds that object. ReadData then copies it into the controls, and SaveData copies the
 * controls back before every run and on close. Results are written straight onto the in-memory
 * model subcatchments.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SubcatchmentTool
{
    /// <summary>
    /// Modal dialog whose Assign button writes the chosen node ID into each subcatchment's Outlet
    /// and reports how many were set.
    /// </summary>
    internal class frmAssignOutlet : Form
    {
        private Button btnClose;
        private Button btnRun;
        private GroupBox groupBox1;
        private TextBox txtDescription;
        private Label lblOK;
        private Label lblError;
        private GroupBox groupBox2;
        private RadioButton optLowestRim;
        private RadioButton optLowestInvert;
        private CheckBox chkOverwrite;
        private CheckBox chkApplySelection;
        private TextBox txtDistance;
        private Label label3;

        /// <summary>
        /// Shared options object set by InitAsync; ReadData, SaveData and btnRun_Click dereference
        /// it, so none of them may run before InitAsync succeeds.
        /// </summary>
        private SubcatchmentToolInfo m_pSubcatchToolInfo = null;

        private System.ComponentModel.IContainer components = null;

        public frmAssignOutlet()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when no asset registration is loaded, leaving the options unbound; the
        /// caller should not show the form in that case.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (pRegInfo == null) return false;

            // Creating the options object on the registration info, not locally, is what lets
            // later openings of the dialog see the saved settings.
            if (pRegInfo.SubcatchToolInfo == null) 
                pRegInfo.SubcatchToolInfo = new SubcatchmentToolInfo();

            m_pSubcatchToolInfo = pRegInfo.SubcatchToolInfo;

            if (!await InitControlsAsync()) return false;

            if (!ReadData()) return false;

            return true;
        }

        private async Task<bool> InitControlsAsync()
        {
            txtDescription.Text = "Automatically assign receiving outlets to subcatchments.";

            // The selection-only option is offered only if manholes were selected when the dialog
            // opened; btnRun_Click checks this Enabled state again, so a stale checked value saved
            // earlier has no effect.
            chkApplySelection.Enabled = await AssetModule.HasSelectionAsync(AssetIDType.Manhole);

            return true;
        }

        private bool ReadData()
        {
            // Setting both radio buttons from one boolean guarantees exactly one of them is
            // checked.
            optLowestInvert.Checked = m_pSubcatchToolInfo.OutletLowestInvert;
            optLowestRim.Checked = !m_pSubcatchToolInfo.OutletLowestInvert;

            chkOverwrite.Checked = m_pSubcatchToolInfo.OutletOverwrite;

            chkApplySelection.Checked = m_pSubcatchToolInfo.OutletSelectedNode;

            txtDistance.Text = m_pSubcatchToolInfo.SubcatchBuffer.ToString();

            return true;
        }

        /// <summary>
        /// Reverse of ReadData; the rim option needs no field of its own, because it is simply "not
        /// lowest invert".
        /// </summary>
        private bool SaveData()
        {
            m_pSubcatchToolInfo.OutletLowestInvert = optLowestInvert.Checked;
            m_pSubcatchToolInfo.OutletOverwrite = chkOverwrite.Checked;

            m_pSubcatchToolInfo.OutletSelectedNode = chkApplySelection.Checked;

            // Text that does not parse falls back to 0, for example "abc" gives 0, which
            // btnRun_Click treats as "no buffer".
            m_pSubcatchToolInfo.SubcatchBuffer = StringHandling.Str2Dbl(txtDistance.Text, 0d);

            return true;
        }

        /// <summary>
        /// Scans node slots 0 to 3 and returns the ID of the lowest node that intersects the
        /// polygon, or an empty string if there is none. Slot i is cast to SewerAssetType, so the
        /// slot order in pNodeLayers and nNodeIDFields must line up with that enum's values.
        /// </summary>
        private async Task<string> GetLowestPoint(SWMMModelInfo pModelInfo,
                                                 FeatureLayer[] pNodeLayers,
                                                 int[] nNodeIDFields,
                                                 Geometry pPolygon,
                                                 bool bInvert = true,
                                                 bool bApplySelection = false)
        {
            // An empty sOutlet marks "no candidate yet", so the first valid node becomes the
            // baseline whatever its elevation.
            string sOutlet = "";

            double rElevation = 0;

            for (int i = 0; i <= 3; i++)
            {
                if (pNodeLayers[i] == null) continue;

                RowCursor pRowCursor;

                // In selection mode only the selected features that intersect the polygon are
                // searched, and a layer with nothing selected contributes no candidates.
                if (bApplySelection)
                {
                    var pSelection = pNodeLayers[i].GetSelection();

                    if (pSelection == null || pSelection.GetCount() < 1) continue;

                    pRowCursor = await LayerWrapper.Search(pSelection,
                                                           pPolygon,
                                                           SpatialRelationship.Intersects,
                                                           "");
                }
                else{
                    pRowCursor = await LayerWrapper.Search(pNodeLayers[i],
                                                           pPolygon,
                                                           SpatialRelationship.Intersects,
                                                           "");
                }

                if (pRowCursor == null) continue;

                while (pRowCursor.MoveNext())
                {
                    Row pRow = pRowCursor.Current;

                    // The ID field index for this slot was resolved in btnRun_Click from the
                    // matching layer mapping entry.
                    string sID = StringHandling.DBObj2Str(pRow[nNodeIDFields[i]]);

                    if (string.IsNullOrEmpty(sID)) continue;

                    // A node with no elevation in the model is not a candidate.
                    if (double.IsNaN(GetElevation(pModelInfo, (SewerAssetType)i, sID, bInvert))) continue;

                    if (string.IsNullOrEmpty(sOutlet))
                    {
                        sOutlet = sID;
                        rElevation = GetElevation(pModelInfo, (SewerAssetType)i, sID, bInvert);
                    }
                    else
                    {
                        double rElv = GetElevation(pModelInfo, (SewerAssetType)i, sID, bInvert);

                        // The strict comparison keeps the first node found on a tie. For example,
                        // with A at 10.2, B at 9.8 and then C at 9.8, B wins.
                        if (rElv < rElevation)
                        {
                            sOutlet = sID;
                            rElevation = rElv;
                        }
                    }
                }
            }

            return sOutlet;
        }

        /// <summary>
        /// Looks up a node by asset ID in the model list for its type and returns its invert
        /// (Elevation) or rim (RimElv) elevation. The match is by linear search, so the first entry
        /// with that ID is used.
        /// </summary>
        private double GetElevation(SWMMModelInfo pModelInfo, SewerAssetType nAssetType, string sAssetID, bool bInvert = true)
        {
            // A node missing from its model list, or a null list, yields NaN. GetLowestPoint skips
            // such a node, so it never takes part in the lowest-elevation comparison.
            double rElevation = double.NaN;

            // Any asset type without a case here also leaves the result as NaN.
            switch (nAssetType)
            {
                case SewerAssetType.Junction:
                    if (pModelInfo.Junctions != null)
                    {
                        var pNode = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                        if (pNode != null)
                        {
                            if (bInvert) rElevation = pNode.Elevation;
                            else rElevation = pNode.RimElv;
                        }
                    }
                    break;
                case SewerAssetType.Outfall:
                    if (pModelInfo.Outfalls != null)
                    {
                        var pNode = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                        if (pNode != null)
                        {
                            if (bInvert) rElevation = pNode.Elevation;
                            else rElevation = pNode.RimElv;
                        }
                    }
                    break;
                case SewerAssetType.Divider:
                    if (pModelInfo.Dividers != null)
                    {
                        var pNode = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                        if (pNode != null)
                        {
                            if (bInvert) rElevation = pNode.Elevation;
                            else rElevation = pNode.RimElv;
                        }
                    }
                    break;
                case SewerAssetType.Storage:
                    if (pModelInfo.Storages != null)
                    {
                        var pNode = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                        if (pNode != null)
                        {
                            if (bInvert) rElevation = pNode.Elevation;
                            else rElevation = pNode.RimElv;
                        }
                    }
                    break;
            }

            return rElevation;
        }

        /// <summary>
        /// Saves the options, checks that subcatchments, their layer and its ID field exist, and
        /// resolves the four node layers. It then walks every subcatchment feature on the ArcGIS
        /// worker thread and assigns outlets. Each problem with a single subcatchment is reported
        /// and skipped without stopping the loop.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            // Saving first means the loop below reads the current control values through
            // m_pSubcatchToolInfo and not the values loaded at open.
            if (!SaveData()) return;

            // Both labels sit at the same position, so hiding both before each run keeps an old
            // result from overlapping the new one.
            lblOK.Visible = false;
            lblError.Visible = false;

            try
            {
                AssetRegInfo? regInfo = AssetService.GetInstance().AssetRegInfo;

                if (regInfo == null) return;

                SWMMModelInfo? pModelInfo = ModelService.GetInstance().SWMMModelInfo;

                if (pModelInfo == null || pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1)
                {
                    lblError.Text = "Subcatchment data is empty.";
                    lblError.Visible = true;
                    return;
                }

                var pSubcatchLayer = AssetModule.GetSubcatchmentLayer();

                if (pSubcatchLayer == null)
                {
                    lblError.Text = "Could not locate subcatchment layer.";
                    lblError.Visible = true;
                    return;
                }

                int nAssetIDField = await LayerWrapper.FindFieldAsync(pSubcatchLayer,
                                                                      regInfo.GetSubcatchmentLayerMappingInfo().IDField);
                if (nAssetIDField < 0)
                {
                    lblError.Text = "Could not find subcatchment asset ID field.";
                    lblError.Visible = true;
                    return;
                }

                // This cursor is read later inside QueuedTask.Run; the closure captures it, so it
                // must stay non-null, as the check below ensures.
                RowCursor? pAssetCursor = null;
                pAssetCursor = await LayerWrapper.Search(pSubcatchLayer);

                if (pAssetCursor == null)
                {
                    lblError.Text = "Subcatchment layer is empty or invalid.";
                    lblError.Visible = true;
                    return;
                }

                // Slots 0 to 3 hold the junction, outfall, divider and storage layers, matching
                // LayerMappingInfo(0) to (3). A slot stays null when the model has no nodes of
                // that type or the mapping is blank, and GetLowestPoint then skips it.
                FeatureLayer[] pNodeLayers = new FeatureLayer[4];
                int[] nNodeIDFields = new int[4];

                string sLayer = "";
                string sIDField = "";

                if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                {
                    sLayer = regInfo.LayerMappingInfo(0).LayerName;
                    sIDField = regInfo.LayerMappingInfo(0).IDField;

                    if (!string.IsNullOrEmpty(sLayer) && !string.IsNullOrEmpty(sIDField))
                    {
                        pNodeLayers[0] = LayerWrapper.GetFeatureLayer(sLayer);

                        if (pNodeLayers[0] != null)
                        {
                            nNodeIDFields[0] = await LayerWrapper.FindFieldAsync(pNodeLayers[0], sIDField);
                        }  
                    }
                }

                if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0)
                {
                    sLayer = regInfo.LayerMappingInfo(1).LayerName;
                    sIDField = regInfo.LayerMappingInfo(1).IDField;

                    if (!string.IsNullOrEmpty(sLayer) && !string.IsNullOrEmpty(sIDField))
                    {
                        pNodeLayers[1] = LayerWrapper.GetFeatureLayer(sLayer);

                        if (pNodeLayers[1] != null)
                        {
                            nNodeIDFields[1] = await LayerWrapper.FindFieldAsync(pNodeLayers[1], sIDField);
                        }
                    }
                }

                if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0)
                {
                    sLayer = regInfo.LayerMappingInfo(2).LayerName;
                    sIDField = regInfo.LayerMappingInfo(2).IDField;

                    if (!string.IsNullOrEmpty(sLayer) && !string.IsNullOrEmpty(sIDField))
                    {
                        pNodeLayers[2] = LayerWrapper.GetFeatureLayer(sLayer);

                        if (pNodeLayers[2] != null)
                        {
                            nNodeIDFields[2] = await LayerWrapper.FindFieldAsync(pNodeLayers[2], sIDField);
                        }
                    }
                }

                if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0)
                {
                    sLayer = regInfo.LayerMappingInfo(3).LayerName;
                    sIDField = regInfo.LayerMappingInfo(3).IDField;

                    if (!string.IsNullOrEmpty(sLayer) && !string.IsNullOrEmpty(sIDField))
                    {
                        pNodeLayers[3] = LayerWrapper.GetFeatureLayer(sLayer);

                        if (pNodeLayers[3] != null)
                        {
                            nNodeIDFields[3] = await LayerWrapper.FindFieldAsync(pNodeLayers[3], sIDField); ;
                        }
                    }
                }

                // Selection mode needs both the saved preference and a manhole selection at open
                // time.
                bool bSelection = m_pSubcatchToolInfo.OutletSelectedNode && chkApplySelection.Enabled;

                int nTotal = 0;

                // Row cursors and geometry calls go through the ArcGIS worker queue here, and only
                // the label updates after the await touch the form controls.
                await QueuedTask.Run(async () =>
                {
                    while (pAssetCursor.MoveNext())
                    {
                        Row pAssetRow = pAssetCursor.Current;

                        string sAssetID = StringHandling.DBObj2Str(pAssetRow[nAssetIDField]);

                        if (string.IsNullOrEmpty(sAssetID)) continue;

                        // The map feature is joined to the model by asset ID; features with an ID
                        // unknown to the model are reported and left alone.
                        Subcatchment? pAsset = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);

                        if (pAsset == null)
                        {
                            ServiceModule.ShowMsg("Could not find subcatchment " + sAssetID + " in digital twin.", MessageCategory.Error);
                            continue;
                        }

                        // Without overwrite, a subcatchment whose outlet already holds non-blank
                        // text is skipped and does not add to the total.
                        if (!m_pSubcatchToolInfo.OutletOverwrite && !string.IsNullOrWhiteSpace(pAsset.Outlet))
                        {
                            continue;
                        }

                        Feature pFeature = (Feature)pAssetRow;

                        Polygon? pPolygon = (Polygon)pFeature.GetShape();

                        if (pPolygon == null)
                        {
                            ServiceModule.ShowMsg("Subcatchment " + sAssetID + " has an invalid geometry.", MessageCategory.Error);
                            continue;
                        }

                        Geometry pSearchGeo;

                        // A buffer widens the search past the polygon edge so nodes just outside
                        // it can qualify; a zero or negative value searches the bare polygon.
                        if (m_pSubcatchToolInfo.SubcatchBuffer > 0)
                        {
                            pSearchGeo = GeometryEngine.Instance.Buffer(pPolygon, m_pSubcatchToolInfo.SubcatchBuffer);
                        }
                        else
                        {
                            pSearchGeo = pPolygon;
                        }

                        string sOutlet;

                        // The saved invert-or-rim choice decides which elevation GetLowestPoint
                        // compares.
                        sOutlet = await GetLowestPoint(pModelInfo,
                                                        pNodeLayers,
                                                        nNodeIDFields,
                                                        pSearchGeo,
                                                        m_pSubcatchToolInfo.OutletLowestInvert,
                                                        bSelection);


                        if (string.IsNullOrEmpty(sOutlet))
                        {
                            ServiceModule.ShowMsg("Subcatchment " + sAssetID + ": no receiving outlet found.", MessageCategory.Error);
                            continue;
                        }

                        // This changes the shared in-memory model object directly; nothing here
                        // writes the change back to the feature layer.
                        pAsset.Outlet = sOutlet;

                        nTotal++;
                    }
                });

                // nTotal counts only the subcatchments that received an outlet, not skipped or
                // failed ones.
                lblOK.Text = "Total number of outlets assigned: " + nTotal.ToString();
                lblOK.Visible = true;
            }
            catch (Exception ex)
            {
                // An exception ends the whole run. Outlets assigned before it stay set, but the
                // count is not shown.
                lblError.Text = "Failed to assign subcatchment outlets.";
                lblError.Visible = true;
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Closing also saves the options, so edits persist even if Assign was never pressed.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            Close();
        }

        /// <summary>
        /// KeyPreview, set in InitializeComponent, lets the form see F1 even while a child control
        /// has focus.
        /// </summary>
        private void frmAssignOutlet_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1) AssetModule.ShowHelp(this, 79);
        }

        /// <summary>
        /// Standard designer dispose; components is never assigned in InitializeComponent, so only
        /// the base disposal does work here.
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
        /// Designer layout: option radios at the top, then the buffer field and two checkboxes, a
        /// description box, overlapping status labels, and Close and Assign anchored to the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            btnClose = new Button();
            btnRun = new Button();
            groupBox1 = new GroupBox();
            txtDescription = new TextBox();
            lblOK = new Label();
            lblError = new Label();
            groupBox2 = new GroupBox();
            optLowestRim = new RadioButton();
            optLowestInvert = new RadioButton();
            chkOverwrite = new CheckBox();
            chkApplySelection = new CheckBox();
            txtDistance = new TextBox();
            label3 = new Label();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            SuspendLayout();
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new Point(15, 315);
            btnClose.Margin = new Padding(4, 5, 4, 5);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(100, 34);
            btnClose.TabIndex = 35;
            btnClose.Text = "Close";
            btnClose.Click += btnClose_Click;
            // 
            // btnRun
            // 
            btnRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnRun.Location = new Point(259, 315);
            btnRun.Margin = new Padding(4, 5, 4, 5);
            btnRun.Name = "btnRun";
            btnRun.Size = new Size(100, 34);
            btnRun.TabIndex = 34;
            btnRun.Text = "Assign";
            btnRun.Click += btnRun_Click;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(txtDescription);
            groupBox1.Location = new Point(15, 186);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(344, 93);
            groupBox1.TabIndex = 40;
            groupBox1.TabStop = false;
            groupBox1.Text = "Description";
            // 
            // txtDescription
            // 
            txtDescription.Location = new Point(16, 26);
            txtDescription.Multiline = true;
            txtDescription.Name = "txtDescription";
            txtDescription.Size = new Size(305, 51);
            txtDescription.TabIndex = 40;
            // 
            // lblOK
            // 
            lblOK.AutoSize = true;
            lblOK.ForeColor = Color.DarkGreen;
            lblOK.Location = new Point(31, 282);
            lblOK.Name = "lblOK";
            lblOK.Size = new Size(29, 20);
            lblOK.TabIndex = 41;
            lblOK.Text = "OK";
            lblOK.Visible = false;
            // 
            // lblError
            // 
            lblError.AutoSize = true;
            lblError.ForeColor = Color.OrangeRed;
            lblError.Location = new Point(31, 282);
            lblError.Name = "lblError";
            lblError.Size = new Size(44, 20);
            lblError.TabIndex = 42;
            lblError.Text = "Error:";
            lblError.Visible = false;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(optLowestRim);
            groupBox2.Controls.Add(optLowestInvert);
            groupBox2.Location = new Point(15, 17);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(344, 68);
            groupBox2.TabIndex = 43;
            groupBox2.TabStop = false;
            groupBox2.Text = "Receiving Node Option";
            // 
            // optLowestRim
            // 
            optLowestRim.AutoSize = true;
            optLowestRim.Location = new Point(145, 26);
            optLowestRim.Name = "optLowestRim";
            optLowestRim.Size = new Size(167, 24);
            optLowestRim.TabIndex = 1;
            optLowestRim.TabStop = true;
            optLowestRim.Text = "Lowest rim elevation";
            optLowestRim.UseVisualStyleBackColor = true;
            // 
            // optLowestInvert
            // 
            optLowestInvert.AutoSize = true;
            optLowestInvert.Location = new Point(16, 26);
            optLowestInvert.Name = "optLowestInvert";
            optLowestInvert.Size = new Size(117, 24);
            optLowestInvert.TabIndex = 0;
            optLowestInvert.TabStop = true;
            optLowestInvert.Text = "Lowest invert";
            optLowestInvert.UseVisualStyleBackColor = true;
            // 
            // chkOverwrite
            // 
            chkOverwrite.AutoSize = true;
            chkOverwrite.Location = new Point(31, 129);
            chkOverwrite.Name = "chkOverwrite";
            chkOverwrite.Size = new Size(218, 24);
            chkOverwrite.TabIndex = 44;
            chkOverwrite.Text = "Overwrite existing outlet IDs";
            chkOverwrite.UseVisualStyleBackColor = true;
            // 
            // chkApplySelection
            // 
            chkApplySelection.AutoSize = true;
            chkApplySelection.Location = new Point(31, 159);
            chkApplySelection.Name = "chkApplySelection";
            chkApplySelection.Size = new Size(223, 24);
            chkApplySelection.TabIndex = 45;
            chkApplySelection.Text = "Apply to selected nodes only";
            chkApplySelection.UseVisualStyleBackColor = true;
            // 
            // txtDistance
            // 
            txtDistance.Location = new Point(274, 94);
            txtDistance.Margin = new Padding(3, 4, 3, 4);
            txtDistance.Name = "txtDistance";
            txtDistance.Size = new Size(62, 27);
            txtDistance.TabIndex = 47;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(15, 97);
            label3.Name = "label3";
            label3.Size = new Size(230, 20);
            label3.TabIndex = 46;
            label3.Text = "Subcatchment buffering distance:";
            // 
            // frmAssignOutlet
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(375, 368);
            Controls.Add(txtDistance);
            Controls.Add(chkApplySelection);
            Controls.Add(label3);
            Controls.Add(chkOverwrite);
            Controls.Add(groupBox2);
            Controls.Add(lblOK);
            Controls.Add(groupBox1);
            Controls.Add(btnClose);
            Controls.Add(btnRun);
            Controls.Add(lblError);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmAssignOutlet";
            Padding = new Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Assign Outlet";
            KeyDown += frmAssignOutlet_KeyDown;
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
