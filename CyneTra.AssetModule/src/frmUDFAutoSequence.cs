/*
 * Builds a flushing pipe sequence that runs from one or two hydrants back to a chosen source node.
 * Init stores the hydrant IDs and loads the shared UDF asset model. Find Path turns each hydrant
 * into a start node, runs an A* search over a map built from the water model, merges the resulting
 * asset IDs into the list box and passes them to the asset selection. Accept copies the list and
 * source node into public fields for the caller, and first saves the UDF model if the path lookups
 * changed it. Init must run before Find Path, because GetPathAsync reads m_pUDFModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using CyneTra.Core.Water;

using System.Threading.Tasks;
using System.Linq;
using System.Windows.Forms;
using Point = System.Drawing.Point;

namespace CyneTra.AssetModule
{
    public class frmUDFAutoSequence : Form
    {
        private Button btnFindPath;
        private Button btnStartNode;
        private TextBox txtSourceNode;
        private Label label1;
        private ListBox lstAssets;
        private Button btnAccept;

        string m_sHydrantID = "";
        /// <summary>
        /// The second hydrant is optional; when it is empty only one path is searched.
        /// </summary>
        string m_sHydrantID2 = "";

        UDFAssetModelInfo m_pUDFModel = null;
        /// <summary>
        /// Set when GetPathAsync adds a hydrant entry or caches its pipe ID; Accept saves the model
        /// only when this is set.
        /// </summary>
        bool m_bUDFModelDirty = false;

        /// <summary>
        /// These are the results the caller reads; m_pAssetList stays null unless Accept succeeds.
        /// </summary>
        public List<string> m_pAssetList = null;
        public string m_sSourceNode = "";

        private IContainer components = null;

        public frmUDFAutoSequence()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Always returns true; falls back to an empty UDFAssetModelInfo when the service has none,
        /// so GetPathAsync can add hydrants to it.
        /// </summary>
        public bool Init(string sHydrant, string sHydrant2="", string sSourceNode="")
        {
            m_sHydrantID = sHydrant;
            m_sHydrantID2 = sHydrant2;
            m_sSourceNode = sSourceNode;

            txtSourceNode.Text = sSourceNode;

            m_pUDFModel = Application.AssetService.GetInstance().GetUDFAssetModelInfo();
            if (m_pUDFModel == null) m_pUDFModel = new UDFAssetModelInfo();
            return true;
        }

        private void btnStartNode_Click(object sender, EventArgs e)
        {
            // Clears any pending live selection before asking for a new one; FormClosing does the
            // same.
            AssetModule.CancelLiveSelect();

            Application.ServiceModule.ShowMsg("Please select a source node.");

            string sNode = AssetModule.GetLiveSelectAsset(this, AssetIDType.StartNode);
            // An empty result leaves the current source node unchanged.
            if (string.IsNullOrEmpty(sNode)) return;
            txtSourceNode.Text = sNode;
        }

        /// <summary>
        /// Returns the asset IDs of the path from the hydrant's start node to the source node, or
        /// null when the pipe, start node, graph or path cannot be found.
        /// </summary>
        private async Task<List<string>> GetPathAsync(string sHydrantID, UDFOptions pUDFOptions, WaterModelInfo pWaterModelInfo)
        {
            string sSourceNode = txtSourceNode.Text;
            string sStartNode = "";

            // A freshly created or loaded model may have no hydrant dictionary yet.
            if (m_pUDFModel.Hydrants == null) m_pUDFModel.Hydrants = new Dictionary<string, UDFHydrant>();
            UDFHydrant pHydrant = null;
            if (m_pUDFModel.Hydrants.ContainsKey(sHydrantID)) pHydrant = m_pUDFModel.Hydrants[sHydrantID];
            if (pHydrant == null )
            {
                // An unknown hydrant gets the default emitter coefficient and unit flag and is
                // stored in the model so Accept can save it.
                pHydrant = new UDFHydrant(pUDFOptions.DefaultEmitterCoeff, pWaterModelInfo.IsUSUnit() );
                pHydrant.AssetId = sHydrantID;
                m_pUDFModel.Hydrants[sHydrantID] = pHydrant;
                m_bUDFModelDirty = true;
            }

            // In DigitalTwin mode the hydrant ID is itself a graph node; otherwise the search
            // starts at an end node of the pipe the hydrant sits on.
            if ( pUDFOptions.HydrantDatasource == UDFHydrantDatasource.DigitalTwin )
            {
                sStartNode = sHydrantID;
            }
            else
            {
                string sPipeID = pHydrant.PipeID;
                if (string.IsNullOrEmpty(sPipeID))
                {
                    // The pipe ID is looked up once and then cached on the hydrant; with no pipe
                    // the method returns null and the caller shows its generic message.
                    string pipeID = await UDFUtl.GetHydrantPipeAsync(pUDFOptions, pHydrant);
                    sPipeID = pipeID;
                    if (string.IsNullOrEmpty(sPipeID)) return null;
                    pHydrant.PipeID = sPipeID;
                    m_bUDFModelDirty = true;
                }
                Pipe pPipeInfo = pWaterModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sPipeID);
                if (pPipeInfo == null)
                {
                    Application.ServiceModule.ShowMsg($"Could not locate the record of Pipe '{sPipeID}' in DB.");
                    return null;
                }

                // If the source node is this pipe's to-node, the search starts from the from-node.
                // In every other case it starts from the to-node.
                if (sSourceNode == pPipeInfo.ToNodeId)  sStartNode = pPipeInfo.FromNodeId;
                else sStartNode = pPipeInfo.ToNodeId;
            }

            // The source node can be empty if the text box was cleared, and the start node is
            // empty if the pipe has no node ID on that end.
            if (string.IsNullOrEmpty(sSourceNode) || string.IsNullOrEmpty(sStartNode)) return null;

            // Get the path from current node
            Map pGraph = Map.BuildModelMap(pWaterModelInfo, null, null, false);
            if (pGraph == null) return null;

            // Example: for pipe P1 from N1 to N2 with source N2, the search runs from N1 to N2.
            pGraph.SetStartNode(sStartNode);
            pGraph.SetEndNode(sSourceNode);

            SearchEngine search = new SearchEngine(pGraph);

            List<Node> pNodeList = null;
            // Any exception from the search is treated like an empty result and leads to the
            // "Could not find the path" message.
            try
            {
                pNodeList = search.GetShortestPathAstart();
            }
            catch
            {
            }
            if (pNodeList == null || pNodeList.Count < 1)
            {
                Application.ServiceModule.ShowMsg("Could not find the path.  The network may not be connected properly.");
                return null;
            }

            return Map.GetPathLinkList(pWaterModelInfo, pNodeList);
        }

        private async void btnFindPath_Click(object sender, EventArgs e)
        {
            // Init must have set the first hydrant.
            if (string.IsNullOrEmpty(m_sHydrantID))
            {
                Application.ServiceModule.ShowMsg($"The 1st flushing hydrant is empty.");
                return;
            }

            string sSourceNode = txtSourceNode.Text;
            if (string.IsNullOrEmpty(sSourceNode))
            {
                Application.ServiceModule.ShowMsg("Please select a source node.");
                return;
            }

            AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            UDFOptions pUDFOptions = Application.AssetService.GetInstance().GetUDFOptions();
            if (pUDFOptions == null) return;

            WaterModelInfo pWaterModelInfo = Application.ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null || pWaterModelInfo.Pipes == null)
            {
                Application.ServiceModule.ShowMsg("The digital twin data is empty.");
                return;
            }

            // Any failure returns before the list box is cleared, so it keeps its earlier
            // contents.
            List<string> pPath = await GetPathAsync(m_sHydrantID, pUDFOptions, pWaterModelInfo);
            if ( pPath == null || pPath.Count < 1 )
            {
                Application.ServiceModule.ShowMsg("Could not find the path.  The network may not be connected properly.");
                return;
            }

            List<string> pPath2 = null;
            if (!string.IsNullOrEmpty(m_sHydrantID2))
            {
                pPath2 = await GetPathAsync(m_sHydrantID2, pUDFOptions, pWaterModelInfo);
                if (pPath2 == null || pPath2.Count < 1)
                {
                    Application.ServiceModule.ShowMsg("Could not find the path.  The network may not be connected properly.");
                    return ;
                }
            }

            if (pPath2 != null)
            {
                // Union drops duplicates and keeps the first path's order: ["P1","P2"] with
                // ["P3","P2"] gives ["P1","P2","P3"].
                pPath = pPath.Union(pPath2).ToList();
            }

            lstAssets.Items.Clear();
            foreach (var c in pPath)  lstAssets.Items.Add(c);

            await AssetModule.AddAssetListSelection(false, pPath,true);
        }

        private void frmUDFAutoSequence_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs whether or not Accept was used, so no live selection stays pending after the
            // dialog closes.
            AssetModule.CancelLiveSelect();
        }

        private void btnAccept_Click(object sender, EventArgs e)
        {
            // Accept needs at least one listed asset, so Find Path must have succeeded first.
            if ( lstAssets.Items.Count < 1 )
            {
                Application.ServiceModule.ShowMsg($"The flushing pipe sequence is empty.");
                return;
            }

            m_pAssetList = new List<string>();
            foreach (var item in lstAssets.Items)
            {
                if (item == null) continue;
                m_pAssetList.Add((string)item);
            }

            // The model is written back only when path lookups changed it.
            if ( m_bUDFModelDirty && m_pUDFModel != null)
            {
                Application.AssetService.GetInstance().SaveUDFAssetModelInfo(m_pUDFModel);
            }

            // Read from the text box, which the user can also type into directly.
            m_sSourceNode = txtSourceNode.Text;   

            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the source-node row at the top, the asset list in the middle and Find Path and
        /// Accept at the bottom, and wires the Click and FormClosing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmUDFAutoSequence));
            this.btnFindPath = new Button();
            this.btnStartNode = new Button();
            this.txtSourceNode = new TextBox();
            this.label1 = new Label();
            this.lstAssets = new ListBox();
            this.btnAccept = new Button();
            this.SuspendLayout();
            // 
            // btnFindPath
            // 
            this.btnFindPath.Location = new Point(13, 275);
            this.btnFindPath.Name = "btnFindPath";
            this.btnFindPath.Size = new Size(98, 29);
            this.btnFindPath.TabIndex = 20;
            this.btnFindPath.Text = "Find Path";
            this.btnFindPath.UseVisualStyleBackColor = true;
            this.btnFindPath.Click += new EventHandler(this.btnFindPath_Click);
            // 
            // btnStartNode
            // 
            this.btnStartNode.Image = (Image)resources.GetObject("btnStartNode.Image");
            this.btnStartNode.Location = new Point(238, 10);
            this.btnStartNode.Name = "btnStartNode";
            this.btnStartNode.Size = new Size(34, 27);
            this.btnStartNode.TabIndex = 16;
            this.btnStartNode.UseVisualStyleBackColor = true;
            this.btnStartNode.Click += new EventHandler(this.btnStartNode_Click);
            // 
            // txtSourceNode
            // 
            this.txtSourceNode.Location = new Point(114, 10);
            this.txtSourceNode.Name = "txtSourceNode";
            this.txtSourceNode.Size = new Size(118, 27);
            this.txtSourceNode.TabIndex = 15;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(95, 20);
            this.label1.TabIndex = 14;
            this.label1.Text = "Source node:";
            // 
            // lstAssets
            // 
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.ItemHeight = 20;
            this.lstAssets.Location = new Point(13, 43);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new Size(259, 224);
            this.lstAssets.TabIndex = 21;
            // 
            // btnAccept
            // 
            this.btnAccept.Location = new Point(174, 275);
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new Size(98, 29);
            this.btnAccept.TabIndex = 22;
            this.btnAccept.Text = "Accept";
            this.btnAccept.UseVisualStyleBackColor = true;
            this.btnAccept.Click += new EventHandler(this.btnAccept_Click);
            // 
            // frmUDFAutoSequence
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(285, 319);
            this.Controls.Add(this.btnAccept);
            this.Controls.Add(this.lstAssets);
            this.Controls.Add(this.btnFindPath);
            this.Controls.Add(this.btnStartNode);
            this.Controls.Add(this.txtSourceNode);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmUDFAutoSequence";
            this.Padding = new Padding(10, 0, 10, 12);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Auto Flushing Sequence";
            this.FormClosing += new FormClosingEventHandler(this.frmUDFAutoSequence_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
