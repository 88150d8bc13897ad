using DevExpress.XtraCharts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using CyneTra.Core.Calibration;
using CyneTra.AssetModule.Report;
using CyneTra.AssetModule.Telemetry;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Application;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.Surge
{
    public class frmSurgeGraph : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable
    {
        private object m_pAsset;
        private string m_sID;
        private string m_sDescription;
        private WaterAssetType m_nAssetType;
        private List<Dictionary<string, float>> m_pSurgeOutput;
        private FlowUnit m_nFlowUnit = FlowUnit.LPS;
        private PressureUnit m_nPressureUnit = PressureUnit.Meters;
        private double m_rSurgeStartTime = 0;
        private double m_rSurgeTimeStep = 1;
        private GraphOptionInfo m_pGraphOptions;
        private List<Dictionary<string, float>> m_pOtherAssetOutput;
        private string m_sOtherAssetID;
        private WaterAssetType m_nOtherAssetType;
        private List<TMDataPoint> m_pTelemetryData;
        private List<Dictionary<string, float>> m_pOutputData;
        private int m_nStartTime = 0;
        private int m_nTimeStep = 3600;
        private bool m_bAbsoluteValue = false;
        private bool m_bSurgeTank = false;
        private bool m_bCloseStateApplied;

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TreeView treeScenario;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbParameter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkShowZero;
        private System.Windows.Forms.ComboBox cmbCompareParameter;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkSimulationData;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnGraphOptions;
        private System.Windows.Forms.ToolStripSplitButton btnReport;
        private System.Windows.Forms.ToolStripMenuItem mnuAllParameterReport;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.CheckBox chkOtherAsset;
        private System.Windows.Forms.Button btnOtherAsset;
        private System.Windows.Forms.Label lblOtherAsset;
        private System.Windows.Forms.ComboBox cmbOtherAssetParameter;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnGraphStyle;
        private System.Windows.Forms.CheckBox chkTelemetryData;
        private System.ComponentModel.IContainer components = null;

        public frmSurgeGraph()
        {
            InitializeComponent();
            this.KeyPreview = true;
        }

        Form IGraphWorkspaceDocument.WorkspaceForm
        {
            get { return this; }
        }

        string IGraphWorkspaceDocument.WorkspaceTabCaption
        {
            get
            {
                string asset = string.IsNullOrWhiteSpace(m_sID) ? "Surge" : "Surge - " + m_nAssetType.ToString() + " - " + m_sID;
                string compare = chkOtherAsset.Checked ? cmbOtherAssetParameter.Text : cmbCompareParameter.Text;
                string plot = string.Join(" vs ", new[] { cmbParameter.Text, compare }.Where(value => !string.IsNullOrWhiteSpace(value)));
                return string.IsNullOrWhiteSpace(plot) ? asset : asset + " — " + plot;
            }
        }

        string IGraphWorkspaceDocument.WorkspaceTabTooltip
        {
            get { return "Time Series - " + ((IGraphWorkspaceDocument)this).WorkspaceTabCaption; }
        }

        public event EventHandler WorkspacePresentationChanged;

        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            panel1.Visible = visible;
            toolStrip1.Visible = false;
            PerformLayout();
        }

        void IGraphWorkspaceDocument.OnWorkspaceActivated()
        {
            Focus();
        }

        Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            string selectedParameter = cmbParameter.Text;
            string selectedCompareParameter = cmbCompareParameter.Text;
            string selectedOtherAssetParameter = cmbOtherAssetParameter.Text;
            HashSet<string> checkedScenarioIDs = treeScenario.Nodes.Count < 1
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(
                    GetAllNodes(treeScenario.Nodes[0])
                        .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText)
                        .Select(node => node.Name),
                    StringComparer.OrdinalIgnoreCase);

            if (Init(m_pAsset, true, null, m_bSurgeTank))
            {
                WinControl.SelectComboItem(cmbParameter, selectedParameter);
                WinControl.SelectComboItem(cmbCompareParameter, selectedCompareParameter);
                WinControl.SelectComboItem(cmbOtherAssetParameter, selectedOtherAssetParameter);
                if (treeScenario.Nodes.Count > 0)
                {
                    foreach (TreeNode node in GetAllNodes(treeScenario.Nodes[0]))
                    {
                        if (node.ForeColor != SystemColors.GrayText && checkedScenarioIDs.Contains(node.Name))
                        {
                            node.Checked = true;
                        }
                    }
                }

                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }

            return Task.CompletedTask;
        }

        void IGraphWorkspaceDocument.OnWorkspaceClosing()
        {
            ApplyCloseState();
        }

        public GraphInfo CaptureWorkspaceGraphInfo()
        {
            GraphInfo pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = GraphType.Surge;
            pGraphInfo.AssetType = (int)m_nAssetType;
            pGraphInfo.AssetId = m_sID;
            pGraphInfo.Parameter = cmbParameter.Text;
            pGraphInfo.SurgeTank = m_bSurgeTank;
            pGraphInfo.ShowSCADAData = chkTelemetryData.Checked;
            pGraphInfo.Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, allowLabelPositionCapture: true);
            if (chkOtherAsset.Checked)
            {
                pGraphInfo.CompareAssetType = (int)m_nOtherAssetType;
                pGraphInfo.CompareAssetId = m_sOtherAssetID;
                pGraphInfo.CompareParameter = cmbOtherAssetParameter.Text;
            }
            else
            {
                pGraphInfo.CompareParameter = cmbCompareParameter.Text;
            }
            pGraphInfo.Scenarios = treeScenario.Nodes.Count < 1
                ? new List<string>()
                : GetAllNodes(treeScenario.Nodes[0])
                    .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText && !string.IsNullOrWhiteSpace(node.Name))
                    .Select(node => node.Name)
                    .ToList();
            return pGraphInfo;
        }

        private void NotifyWorkspacePresentationChanged()
        {
            if (WorkspacePresentationChanged != null)
                WorkspacePresentationChanged(this, EventArgs.Empty);
        }

        private string GetWorkspaceScenarioCaption()
        {
            if (treeScenario.Nodes.Count < 1)
                return string.Empty;

            return string.Join(", ", GetAllNodes(treeScenario.Nodes[0])
                .Where(node => node.Checked && !string.IsNullOrWhiteSpace(node.Name))
                .Select(node => node.Name)
                .Distinct(StringComparer.OrdinalIgnoreCase));
        }

        public bool Init(GraphInfo pGraphInfo)
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return false;
            object pAsset = pModelInfo.GetModelElmInfo((WaterAssetType)pGraphInfo.AssetType, pGraphInfo.AssetId);
            if (pAsset == null)
                return false;
            this.m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            this.m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();
            if (!string.IsNullOrEmpty(pGraphInfo.CompareAssetId))
            {
                if (SetOtherAsset(pGraphInfo.CompareAssetType, pGraphInfo.CompareAssetId))
                {
                    chkOtherAsset.Checked = true;
                }
            }
            return Init(pAsset, true, pGraphInfo, pGraphInfo.SurgeTank);
        }

        public bool Init(object pAsset, bool bPopulateTree = true, GraphInfo pGraphInfo = null, bool bSurgeTank = false)
        {
            WaterModelInfo pModelInfo;

            this.m_pAsset = pAsset;
            if (this.m_pAsset == null)
                return false;
            this.m_bSurgeTank = bSurgeTank;

            int nNetworkIndex = 0;
            float rLength = 0f;
            float rElevation = 0f;
            float rDiameter = 0;
            bool bActive = true;
            if (this.m_pAsset is Junction)
            {
                Junction pJunction = (Junction)this.m_pAsset;
                this.m_sID = pJunction.AssetId;
                this.m_sDescription = pJunction.Description;
                this.m_nAssetType = WaterAssetType.Junction;
                nNetworkIndex = pJunction.NetworkIndex;
                bActive = pJunction.Active;
                rElevation = pJunction.Elevation;
            }
            else if (this.m_pAsset is Tank)
            {
                Tank pTank = (Tank)this.m_pAsset;
                this.m_sID = pTank.AssetId;
                this.m_sDescription = pTank.Description;
                this.m_nAssetType = WaterAssetType.Tank;
                nNetworkIndex = pTank.NetworkIndex;
                bActive = pTank.Active;
                rElevation = pTank.Elevation;
            }
            else if (this.m_pAsset is Reservoir)
            {
                Reservoir pReservoir = (Reservoir)this.m_pAsset;
                this.m_sID = pReservoir.AssetId;
                this.m_sDescription = pReservoir.Description;
                this.m_nAssetType = WaterAssetType.Reservoir;
                nNetworkIndex = pReservoir.NetworkIndex;
                bActive = pReservoir.Active;
                rElevation = pReservoir.Elevation;
            }
            else if (this.m_pAsset is Pump)
            {
                Pump pPump = (Pump)this.m_pAsset;
                this.m_sID = pPump.AssetId;
                this.m_sDescription = pPump.Description;
                this.m_nAssetType = WaterAssetType.Pump;
                nNetworkIndex = pPump.NetworkIndex;
                bActive = pPump.Active;
            }
            else if (this.m_pAsset is Valve)
            {
                Valve pValve = (Valve)this.m_pAsset;
                this.m_sID = pValve.AssetId;
                this.m_sDescription = pValve.Description;
                this.m_nAssetType = WaterAssetType.Valve;
                nNetworkIndex = pValve.NetworkIndex;
                bActive = pValve.Active;
                if (pValve.Diameter == null)
                    rDiameter = 0;
                else
                    rDiameter = (float)pValve.Diameter;
            }
            else if (this.m_pAsset is Pipe)
            {
                Pipe pPipe = (Pipe)this.m_pAsset;
                this.m_sID = pPipe.AssetId;
                this.m_sDescription = pPipe.Description;
                this.m_nAssetType = WaterAssetType.Pipe;
                nNetworkIndex = pPipe.NetworkIndex;
                rLength = (float)pPipe.Length;
                bActive = pPipe.Active;
                rDiameter = pPipe.Diameter;
            }
            else
            {
                ServiceModule.ShowMsg("Please select a node or link to view graph.", MessageCategory.Information);
                return false;
            }
            if (this.m_sDescription != null)
                this.m_sDescription = this.m_sDescription.Trim();
            if(!bActive)
            {
                ServiceModule.ShowMsg("Please select an active asset to view graph.", MessageCategory.Information);
                return false;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;
            if (this.m_pGraphOptions == null || pGraphInfo?.Options != null)
                this.m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, pRegInfo);
            this.m_bAbsoluteValue = this.m_pGraphOptions.AbsoluteValues.Value;

            string sScenario = pRegInfo.ActiveScenario;
            this.m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            this.m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();
            if (m_bSurgeTank)
                this.m_pSurgeOutput = SurgeUtl.ReadSurgeTankOutputTSData(sScenario, this.m_sID, ref this.m_rSurgeTimeStep, ref this.m_rSurgeStartTime, this.m_nFlowUnit, pRegInfo.FlowPrecision, 2, pGraphInfo == null);
            else
                this.m_pSurgeOutput = SurgeUtl.ReadSurgeOutputTSData(sScenario, (int)this.m_nAssetType, this.m_sID, rDiameter, rElevation, ref this.m_rSurgeTimeStep, ref this.m_rSurgeStartTime, this.m_nFlowUnit, m_nPressureUnit, pRegInfo.FlowPrecision, 2, pGraphInfo == null);
            bool bExisting = this.m_pSurgeOutput != null && this.m_pSurgeOutput.Count > 0;

            if (!bExisting && pGraphInfo == null)
            {
                return false;
            }

            pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo != null)
            {
                this.m_nStartTime = pModelInfo.OptionTime.GetReportStartTime();
                this.m_nTimeStep = pModelInfo.OptionTime.GetReportTimeStep();
            }

            this.m_pOutputData = AssetModule.ReadOutputTSData(sScenario, (int)this.m_nAssetType, nNetworkIndex, rLength, rElevation, true, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.MSXPrecision, false);
            this.chkSimulationData.Enabled = this.m_pOutputData != null && this.m_pOutputData.Count > 0;
            cmbParameter.Items.Clear();
            if (bExisting)
            {
                foreach (KeyValuePair<string, float> pair in this.m_pSurgeOutput[0])
                {
                    if (pair.Key == "Status")
                        continue; 
                    cmbParameter.Items.Add(pair.Key);
                }                
            }
            else if (pGraphInfo != null)
            {
                EnsureComboItem(cmbParameter, pGraphInfo.Parameter);
            }
            if (cmbParameter.Items.Count > 0)
            {
                string sSurgeGraphParameter = pRegInfo.GetActiveSurgeGraphParameter((int)this.m_nAssetType);
                if (!string.IsNullOrEmpty(sSurgeGraphParameter))
                    WinControl.SelectComboItem(cmbParameter, sSurgeGraphParameter);
                if (cmbParameter.SelectedIndex < 0)
                    cmbParameter.SelectedIndex = 0;
            }
            if (bPopulateTree)
                this.PopulateTree();
            this.RefreshChart();

            this.Text = "Surge Graph - Time Series - " + this.m_nAssetType.ToString() + " - " + this.m_sID + (string.IsNullOrEmpty(this.m_sDescription) ? "" : ", " + this.m_sDescription);

            lblOtherAsset.Text = "";
            this.SetCompareParameterControls();
            if (pGraphInfo != null)
            {
                EnsureComboItem(cmbParameter, pGraphInfo.Parameter);
                WinControl.SelectComboItem(cmbParameter, pGraphInfo.Parameter);
                if (!string.IsNullOrEmpty(pGraphInfo.CompareAssetId))
                {
                    EnsureComboItem(cmbOtherAssetParameter, pGraphInfo.CompareParameter);
                    WinControl.SelectComboItem(cmbOtherAssetParameter, pGraphInfo.CompareParameter);
                }
                else
                {
                    EnsureComboItem(cmbCompareParameter, pGraphInfo.CompareParameter);
                    WinControl.SelectComboItem(cmbCompareParameter, pGraphInfo.CompareParameter);
                }

                if (pGraphInfo.Scenarios != null && pGraphInfo.Scenarios.Count > 0)
                {
                    if (this.treeScenario.Nodes.Count > 0)
                    {
                        List<TreeNode> pAllNodes = GetAllNodes(this.treeScenario.Nodes[0]);
                        foreach (TreeNode pNode in pAllNodes)
                        {
                            if (pNode.Checked)
                                continue;
                            if (pNode.ForeColor == SystemColors.GrayText)
                                continue;
                            string sID = pNode.Name;
                            if (string.IsNullOrEmpty(sID))
                                continue;
                            if (pGraphInfo.Scenarios.Contains(sID))
                                pNode.Checked = true;
                        }
                    }
                }
                this.chkTelemetryData.Checked = pGraphInfo.ShowSCADAData;
            }

            return true;
        }

        private static void EnsureComboItem(ComboBox comboBox, string value)
        {
            if (comboBox == null || string.IsNullOrWhiteSpace(value))
                return;
            if (!comboBox.Items.Cast<object>().Any(item => string.Equals(Convert.ToString(item), value, StringComparison.OrdinalIgnoreCase)))
                comboBox.Items.Add(value);
        }

        private void PopulateTree()
        {
            List<ScenarioInfo> pScenarioInfos = AssetService.GetInstance().GetScenarioInfos();
            if (pScenarioInfos == null || pScenarioInfos.Count < 1)
                return;
            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            this.treeScenario.Nodes.Clear();
            this.treeScenario.CheckBoxes = true;
            TreeNode pBaseNode = new TreeNode() { Name = "Base", Text = "Base" };
            if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
            {
                pBaseNode.ForeColor = SystemColors.GrayText;
                pBaseNode.Checked = true;
                pBaseNode.Text = "Base (Current)";
            }
            this.treeScenario.Nodes.Add(pBaseNode);
            List<ScenarioInfo> pBranchNodes = pScenarioInfos.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
            if (pBranchNodes.Count < 1)
                return;
            AddBranchNodes(pScenarioInfos, pBranchNodes, pBaseNode, sActiveScenario);
            this.treeScenario.ExpandAll();
        }

        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (ScenarioInfo pInfo in pList)
            {
                string sName = pInfo.Name;
                if (string.IsNullOrEmpty(sName))
                    continue;
                TreeNode pNewNode = new TreeNode() { Name = sName, Text = sName };
                if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    pNewNode.ForeColor = SystemColors.GrayText;
                    pNewNode.Checked = true;
                    pNewNode.Text = sName + " (Current)";
                }
                pParentNode.Nodes.Add(pNewNode);
                List<ScenarioInfo> pChildList = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pChildList == null || pChildList.Count < 1)
                    continue;
                AddBranchNodes(pAllScenarios, pChildList, pNewNode, sActiveScenario);
            }
        }

        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> m_pOutput, string sParameter, string sParameter2, double nStartTime = 0, double nTimeStep = 3600)
        {
            if (string.IsNullOrEmpty(sParameter))
                return null;
            try
            {
                List<TSPoint> pPointList = new List<TSPoint>();
                double nStartTime2 = nStartTime;
                double nTimeStep2 = nTimeStep;
                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    if (m_pOutput[0].ContainsKey(sParameter))
                    {
                        for (int i = 0; i < m_pOutput.Count; i++)
                        {
                            float rValue1 = m_pOutput[i][sParameter];
                            if(this.m_bAbsoluteValue)
                            {
                                rValue1 = Math.Abs(rValue1);
                            }
                            float rValue2 = 0;
                            if (!string.IsNullOrEmpty(sParameter2))
                            {
                                rValue2 = m_pOutput[i][sParameter2];
                                if (this.m_bAbsoluteValue)
                                {
                                    rValue2 = Math.Abs(rValue2);
                                }
                            }
                            double nTime = nStartTime2 + i * nTimeStep2;
                            pPointList.Add(new TSPoint() { X = nTime, Y = rValue1, Y2 = rValue2 });
                        }
                    }
                }
                return pPointList;
            }
            catch (Exception pException)
            {
                ServiceModule.ShowMsg(pException.Message, MessageCategory.Information);
                return null;
            }
        }

        private List<TSPoint> GetDatapoints(string sScenario, WaterAssetType nAssetType, string sID, string sParameter, string sParameter2)
        {
            List<Dictionary<string, float>> m_pOutput = null;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;
            WaterModelInfo pModelInfo = AssetService.GetInstance().OpenModelInfo(sScenario);
            if (pModelInfo == null)
                return null;
            float rDiameter = 0;
            float rElevation = 0;
            int nNetworkIndex = pModelInfo.GetNetworkIndex(sID, (int)nAssetType, ref rDiameter, ref rElevation);
            double nTimeStep = 1;
            double nStartTime = 0;
            if (m_bSurgeTank)
                m_pOutput = SurgeUtl.ReadSurgeTankOutputTSData(sScenario, sID, ref nTimeStep, ref nStartTime, this.m_nFlowUnit, pRegInfo.FlowPrecision, 2, true);
            else
                m_pOutput = SurgeUtl.ReadSurgeOutputTSData(sScenario, (int)nAssetType, sID, rDiameter, rElevation, ref nTimeStep, ref nStartTime, this.m_nFlowUnit, m_nPressureUnit, pRegInfo.FlowPrecision, 2, true);
            if (m_pOutput == null || m_pOutput.Count < 1)
                return null;
            return GetDatapoints(m_pOutput, sParameter, sParameter2, nStartTime, nTimeStep);
        }

        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            List<TreeNode> allNodes = new List<TreeNode>();
            allNodes.Add(root);

            foreach (TreeNode node in root.Nodes)
            {
                allNodes.AddRange(GetAllNodes(node));
            }
            return allNodes;
        }


        private Color GetRandomColor()
        {
            Random rand = new Random();
            KnownColor[] values = (KnownColor[])Enum.GetValues(typeof(KnownColor));
            KnownColor randomColor = values[rand.Next(28, values.Length - 1)];
            return Color.FromKnownColor(randomColor);
        }

        private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            string sUnit = "";
            string sUnit2 = "";
            string sParameter = "";
            string sParameter2 = "";
            if (chkOtherAsset.Checked)
            {
                sParameter2 = this.cmbOtherAssetParameter.Text;
            }
            else
            {
                sParameter = this.cmbCompareParameter.Text;
            }
            List<TSPoint> pPoints = GetDatapoints(this.m_pSurgeOutput, this.cmbParameter.Text, sParameter, this.m_rSurgeStartTime, this.m_rSurgeTimeStep);
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            OptionQuality pQuality = null;
            if (pModelInfo != null)
                pQuality = pModelInfo.OptionQuality;
            sUnit = WaterModelInfo.GetUnitLabel(this.m_nFlowUnit, this.m_nPressureUnit, this.cmbParameter.Text, pQuality, pRegInfo.WaterUnitInfos, (int)this.m_nAssetType);
            if (chkOtherAsset.Checked)
                sUnit2 = WaterModelInfo.GetUnitLabel(this.m_nFlowUnit, this.m_nPressureUnit, sParameter2, pQuality, pRegInfo.WaterUnitInfos, (int)this.m_nOtherAssetType);
            else
                sUnit2 = WaterModelInfo.GetUnitLabel(this.m_nFlowUnit, this.m_nPressureUnit, sParameter, pQuality, pRegInfo.WaterUnitInfos, (int)this.m_nAssetType);
            bool bCompareData = !string.IsNullOrWhiteSpace(sParameter);
            bool bCompareData2 = !string.IsNullOrWhiteSpace(sParameter2);
            chart.Series.Clear();
            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario))
                sScenario = "Base";

            SecondaryAxisY pSecondaryAxisY = new SecondaryAxisY("SecondaryY");
            if (bCompareData || (bCompareData2 && sParameter2 != this.cmbParameter.Text))
            {
                pSecondaryAxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                pSecondaryAxisY.Title.Alignment = StringAlignment.Center;
                pSecondaryAxisY.Title.Text = (bCompareData2 ? WaterModelInfo.GetParameterTitle(sParameter2, pQuality) : WaterModelInfo.GetParameterTitle(sParameter, pQuality)) + (string.IsNullOrEmpty(sUnit2) ? "" : " (" +  sUnit2 + ")");
                pSecondaryAxisY.WholeRange.AlwaysShowZeroLevel = this.chkShowZero.Checked;
            }

            Series pSeries = new Series(this.cmbParameter.Text + " (" + sScenario + ")", ViewType.ScatterLine);
            pSeries.DataSource = pPoints;
            this.chart.Series.Add(pSeries);
            pSeries.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            pSeries.ArgumentDataMember = "X";
            pSeries.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
            if (bCompareData || bCompareData2)
                pSeries.View.Color = Color.DeepSkyBlue;

            string sScenarioCaption = "";
            if (bCompareData2)
            {
                string sOtherAssetID = this.m_sOtherAssetID;
                if (this.m_pGraphOptions != null && this.m_pGraphOptions.LegendLabelField == GraphLegendLabelField.Description)
                {
                    string sDescription = pModelInfo.GetAssetDescription(this.m_nOtherAssetType, this.m_sOtherAssetID);
                    if (!string.IsNullOrEmpty(sDescription))
                        sOtherAssetID = sDescription;
                }
                sScenarioCaption = this.m_nOtherAssetType.ToString() + " - " + sOtherAssetID + ": ";
            }
            sScenarioCaption += (bCompareData2 ? sParameter2 : sParameter) + " (" + sScenario + ")";
            Series pSeries2 = new Series(sScenarioCaption, ViewType.ScatterLine);
            if (chkOtherAsset.Checked)
            {
                if (bCompareData2)
                {
                    List<TSPoint> pPoints2 = GetDatapoints(this.m_pOtherAssetOutput, sParameter2, "", this.m_rSurgeStartTime, this.m_rSurgeTimeStep);
                    pSeries2.DataSource = pPoints2;
                    this.chart.Series.Add(pSeries2);
                    pSeries2.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries2.ArgumentDataMember = "X";
                    pSeries2.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries2.ValueDataMembers.AddRange(new string[] { "Y" });
                    pSeries2.ValueDataMembersSerializable = "Y";
                    pSeries2.View.Color = pSeries.View.Color;
                    ((LineSeriesView)pSeries2.View).LineStyle.DashStyle = DashStyle.Dot;
                }
            }
            else
            {
                if (bCompareData)
                {
                    pSeries2.DataSource = pPoints;
                    this.chart.Series.Add(pSeries2);
                    pSeries2.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries2.ArgumentDataMember = "X";
                    pSeries2.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries2.ValueDataMembers.AddRange(new string[] { "Y2" });
                    pSeries2.ValueDataMembersSerializable = "Y2";
                    pSeries2.View.Color = pSeries.View.Color;
                    ((LineSeriesView)pSeries2.View).LineStyle.DashStyle = DashStyle.Dot;
                }
            }

            XYDiagram pDiagram = (XYDiagram)this.chart.Diagram;
            pDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pDiagram.AxisX.Title.Alignment = StringAlignment.Center;
            pDiagram.AxisX.Title.Text = "Time (seconds)";
            pDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pDiagram.AxisY.Title.Alignment = StringAlignment.Center;
            pDiagram.AxisY.Title.Text = WaterModelInfo.GetParameterTitle(this.cmbParameter.Text, pQuality) + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
            pDiagram.AxisY.WholeRange.AlwaysShowZeroLevel = this.chkShowZero.Checked;
            pDiagram.SecondaryAxesY.Clear();
            if (bCompareData || (bCompareData2 && sParameter2 != this.cmbParameter.Text))
            {
                pDiagram.SecondaryAxesY.Add(pSecondaryAxisY);
                ((LineSeriesView)pSeries2.View).AxisY = pSecondaryAxisY;
            }

            // Other scenario results
            if (treeScenario.Nodes.Count > 0)
            {
                List<TreeNode> pAllNodes = GetAllNodes(this.treeScenario.Nodes[0]);
                foreach (TreeNode pNode in pAllNodes)
                {
                    if (!pNode.Checked)
                        continue;
                    if (pNode.ForeColor == SystemColors.GrayText)
                        continue;
                    string sScenarioID = pNode.Name;
                    if (string.IsNullOrEmpty(sScenarioID))
                        continue;

                    // Check data
                    string sPath = AssetService.GetInstance().GetModelRunPath(sScenarioID, true);
                    if (!File.Exists(sPath))
                        continue;
                    List<TSPoint> pCompareScenarioPoints = GetDatapoints(sScenarioID, this.m_nAssetType, this.m_sID, this.cmbParameter.Text, sParameter);
                    if (pCompareScenarioPoints == null || pCompareScenarioPoints.Count < 1)
                        continue;

                    Series pCompareScenarioSeries = new Series(this.cmbParameter.Text + " (" + sScenarioID + ")", ViewType.ScatterLine);
                    pCompareScenarioSeries.DataSource = pCompareScenarioPoints;
                    this.chart.Series.Add(pCompareScenarioSeries);
                    pCompareScenarioSeries.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pCompareScenarioSeries.ArgumentDataMember = "X";
                    pCompareScenarioSeries.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pCompareScenarioSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                    if (bCompareData || bCompareData2)
                        pCompareScenarioSeries.View.Color = GetRandomColor();

                    if (bCompareData)
                    {
                        Series pCompareScenarioSeries2 = new Series(sParameter + " (" + sScenarioID + ")", ViewType.ScatterLine);
                        pCompareScenarioSeries2.DataSource = pCompareScenarioPoints;
                        this.chart.Series.Add(pCompareScenarioSeries2);
                        pCompareScenarioSeries2.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                        pCompareScenarioSeries2.ArgumentDataMember = "X";
                        pCompareScenarioSeries2.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                        pCompareScenarioSeries2.ValueDataMembers.AddRange(new string[] { "Y2" });
                        pCompareScenarioSeries2.View.Color = pCompareScenarioSeries.View.Color;
                        ((LineSeriesView)pCompareScenarioSeries2.View).LineStyle.DashStyle = DashStyle.Dot;
                        ((LineSeriesView)pCompareScenarioSeries2.View).AxisY = pSecondaryAxisY;
                    }
                    else if (bCompareData2)
                    {
                        List<TSPoint> pOtherAssetPoints = GetDatapoints(sScenarioID, this.m_nOtherAssetType, this.m_sOtherAssetID, sParameter2, "");
                        if (pOtherAssetPoints == null || pOtherAssetPoints.Count < 1)
                            continue;

                        Series pOtherSeries = new Series(this.m_nOtherAssetType.ToString() + " " + this.m_sOtherAssetID + ": " + sParameter2 + " (" + sScenarioID + ")", ViewType.ScatterLine);
                        pOtherSeries.DataSource = pOtherAssetPoints;
                        this.chart.Series.Add(pOtherSeries);
                        pOtherSeries.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                        pOtherSeries.ArgumentDataMember = "X";
                        pOtherSeries.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                        pOtherSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                        pOtherSeries.View.Color = pCompareScenarioSeries.View.Color;
                        ((LineSeriesView)pOtherSeries.View).LineStyle.DashStyle = DashStyle.Dot;
                        if (sParameter2 != this.cmbParameter.Text)
                            ((LineSeriesView)pOtherSeries.View).AxisY = pSecondaryAxisY;
                    }
                }
            }

            // Telelmetric data or logger data
            if (this.chkTelemetryData.Enabled && this.chkTelemetryData.Checked)
            {
                List<TSPoint> pPoints2 = GetDatapoints(m_pTelemetryData, this.cmbParameter.Text, 1);
                if (pPoints2 != null && pPoints2.Count > 0)
                {
                    string sSuffix = " (Logger)";
                    Series pSeries3 = new Series(this.cmbParameter.Text + sSuffix, ViewType.ScatterLine);
                    pSeries3.DataSource = pPoints2;
                    this.chart.Series.Add(pSeries3);
                    pSeries3.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries3.ArgumentDataMember = "X";
                    pSeries3.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries3.ValueDataMembers.AddRange(new string[] { "Y" });
                    ((LineSeriesView)pSeries3.View).LineStyle.DashStyle = DashStyle.Dash;
                }
            }

            // Simulation data
            if (this.chkSimulationData.Enabled && this.chkSimulationData.Checked)
            {
                List<TSPoint> pPoints2 = GetDatapoints(m_pOutputData, this.cmbParameter.Text, "", (double)this.m_nStartTime, (double)this.m_nTimeStep);
                if (pPoints2 != null && pPoints2.Count > 0)
                {
                    Series pSeries3 = new Series(this.cmbParameter.Text + " (Standard Simulation)", ViewType.ScatterLine);
                    pSeries3.DataSource = pPoints2;
                    this.chart.Series.Add(pSeries3);
                    pSeries3.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries3.ArgumentDataMember = "X";
                    pSeries3.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries3.ValueDataMembers.AddRange(new string[] { "Y" });
                    ((LineSeriesView)pSeries3.View).LineStyle.DashStyle = DashStyle.Dash;
                }
            }

            ((XYDiagram2D)pDiagram).EnableAxisXZooming = true;
            if (bSetRange)
            {
                pDiagram.AxisY.WholeRange.MaxValue = rMax;
                pDiagram.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                pDiagram.AxisY.WholeRange.Auto = true;
            }
        }

        private List<TSPoint> GetDatapoints(List<TMDataPoint> pList, string sParameter, int nTimeStep = 3600)
        {
            if (string.IsNullOrEmpty(sParameter))
                return null;
            try
            {
                List<TSPoint> pPointList = new List<TSPoint>();
                if (pList != null && pList.Count > 0)
                {
                    for (int i = 0; i < pList.Count; i++)
                    {
                        float rValue = (float)pList[i].Value;
                        if (this.m_bAbsoluteValue)
                        {
                            rValue = Math.Abs(rValue);
                        }

                        if (StringHandling.IsNumeric(pList[i].Time))
                        {
                            double nTime = StringHandling.Str2Dbl(pList[i].Time);
                            pPointList.Add(new TSPoint() { X = nTime, Y = rValue });
                        }
                        else
                        {
                            int nSeconds = ModelUtl.GetSeconds(pList[i].Time);
                            double nTime = (double)nSeconds / (double)nTimeStep;
                            pPointList.Add(new TSPoint() { X = nTime, Y = rValue });
                        }
                    }
                }
                return pPointList;
            }
            catch (Exception pException)
            {
                ServiceModule.ShowMsg(pException.Message, MessageCategory.Information);
                return null;
            }
        }
        
        #region Events
        private void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {            
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
        }

        private async void btnMap_Click(object sender, EventArgs e)
        {
        }

        private async void btnZoom_Click(object sender, EventArgs e)
        {
        }

        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetCompareCombo();
            ResetTelemetryData();
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        private void ResetTelemetryData()
        {
            this.m_pTelemetryData = null;
            string sParameter = this.cmbParameter.Text;
            if (!string.IsNullOrEmpty(sParameter))
            {
                List<TMDataPoint> pPointList = new List<TMDataPoint>();
                string sHeader = "";
                string sDateTime = "";
                string sAssetType = sParameter;
                if (sParameter == "Speed")
                {
                    sAssetType = "Pump Speed";
                }
                else if (sParameter == "Setting")
                {
                    sAssetType = "Valve Settings";
                }
                if (TMUtl.ReadTelemetryData(true, sAssetType, this.m_sID, ref sHeader, ref pPointList, ref sDateTime))
                {
                    if (pPointList != null && pPointList.Count > 0)
                        pPointList = TMUtl.SeperateDateTime(pPointList);
                    this.m_pTelemetryData = pPointList;
                }
            }
            chkTelemetryData.Enabled = this.m_pTelemetryData != null && this.m_pTelemetryData.Count > 0;
        }

        private void ResetCompareCombo()
        {
            if (m_pSurgeOutput == null || m_pSurgeOutput.Count < 1)
                return;
            string sCompareParameter = this.cmbCompareParameter.Text;
            cmbCompareParameter.Items.Clear();
            cmbCompareParameter.Items.Add("");
            foreach (KeyValuePair<string, float> pair in this.m_pSurgeOutput[0])
            {
                if (pair.Key == "Status")
                    continue;
                if (pair.Key == this.cmbParameter.Text)
                    continue;
                cmbCompareParameter.Items.Add(pair.Key);
            }
            WinControl.SelectComboItem(cmbCompareParameter, sCompareParameter);
        }

        private void ResetOtherAssetCompareCombo()
        {
            if (m_pOtherAssetOutput == null || m_pOtherAssetOutput.Count < 1)
                return;
            string sCompareParameter = this.cmbOtherAssetParameter.Text;
            cmbOtherAssetParameter.Items.Clear();
            cmbOtherAssetParameter.Items.Add("");
            foreach (KeyValuePair<string, float> pair in this.m_pOtherAssetOutput[0])
            {
                if (pair.Key == "Status")
                    continue;
                cmbOtherAssetParameter.Items.Add(pair.Key);
            }
            WinControl.SelectComboItem(cmbOtherAssetParameter, sCompareParameter);
            if (this.cmbOtherAssetParameter.Items.Count > 1 && this.cmbOtherAssetParameter.SelectedIndex < 1)
                this.cmbOtherAssetParameter.SelectedIndex = 1;
        }

        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (SystemColors.GrayText != e.Node.ForeColor)
            {
                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }
        }

        private void chkAbsoluteValue_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        private void GraphOptions()
        {
            XYDiagram pDiagram = (XYDiagram)this.chart.Diagram;
            if (pDiagram == null)
                return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            GraphLegendLabelField? originalLabelField = this.m_pGraphOptions.LegendLabelField;
            GraphOptionInfo currentOptions = GraphOptionPersistence.Capture(this.chart, this.m_bAbsoluteValue, this.m_pGraphOptions, allowLabelPositionCapture: true);
            frmAssetGraphOptions frm = new frmAssetGraphOptions();
            if (!frm.Init(currentOptions, this.m_bAbsoluteValue))
                return;
            frm.ShowDialog(this);
            if (!frm.m_bOK)
                return;

            this.m_pGraphOptions = currentOptions.Copy();
            if (this.m_bAbsoluteValue != frm.m_bAbsoluteValue
                || originalLabelField != this.m_pGraphOptions.LegendLabelField)
            {
                this.m_bAbsoluteValue = frm.m_bAbsoluteValue;
                RefreshChart(true, currentOptions.Max, currentOptions.Min);                
            }
            else
            {
                pDiagram.AxisY.WholeRange.MaxValue = currentOptions.Max;
                pDiagram.AxisY.WholeRange.MinValue = currentOptions.Min;
            }
            if (currentOptions.MaxX > currentOptions.MinX)
            {
                pDiagram.AxisX.WholeRange.MaxValue = currentOptions.MaxX;
                pDiagram.AxisX.WholeRange.MinValue = currentOptions.MinX;
            }
        }

        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                return;

            GraphOptions();
        }

        private void SetMaxMinRange(double rMax, double rMin)
        {
            XYDiagram pDiagram = (XYDiagram)this.chart.Diagram;
            if (pDiagram == null)
                return;
            pDiagram.AxisY.WholeRange.MaxValue = rMax;
            pDiagram.AxisY.WholeRange.MinValue = rMin;
            pDiagram.AxisY.WholeRange.SideMarginsValue = 0.0;
        }

        private void cmbCompareParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        private void btnReport_Click(object sender, EventArgs e)
        {
            if (m_pSurgeOutput == null || m_pSurgeOutput.Count < 1)
                return;
            string sParameter = this.cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter))
                return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            string sUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, this.cmbParameter.Text, null, pRegInfo.WaterUnitInfos, (int)this.m_nAssetType);
            string sUnit2 = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, this.cmbCompareParameter.Text, null, pRegInfo.WaterUnitInfos, (int)this.m_nAssetType);
            bool bCompareData = !string.IsNullOrWhiteSpace(this.cmbCompareParameter.Text);
            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario))
                sScenario = "Base";
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return;

            try
            {
                List<TSDataInfo> pList = new List<TSDataInfo>();
                double nStartTime = this.m_rSurgeStartTime;
                double nTimeStep = this.m_rSurgeTimeStep;
                if (m_pSurgeOutput != null && m_pSurgeOutput.Count > 0)
                {
                    for (int i = 0; i < this.m_pSurgeOutput.Count; i++)
                    {
                        double nTime = nStartTime + i * nTimeStep;

                        TSDataInfo pInfo = new TSDataInfo();
                        pInfo.ID = nTime.ToString("F3");
                        pInfo.Field1 = this.m_pSurgeOutput[i][sParameter];
                        if (bCompareData)
                        {
                            pInfo.Field2 = this.m_pSurgeOutput[i][this.cmbCompareParameter.Text];
                        }
                        pList.Add(pInfo);
                    }
                }
                FieldDisplayInfo[] pFieldInfos = new FieldDisplayInfo[21];
                for (int i = 0; i < 21; i++)
                {
                    pFieldInfos[i] = new FieldDisplayInfo();
                    pFieldInfos[i].Visible = false;
                }
                pFieldInfos[0].Visible = true;
                pFieldInfos[0].Caption = "Time (sec)";
                pFieldInfos[1].Visible = true;
                pFieldInfos[1].Caption = this.cmbParameter.Text + " - " + sScenario + (string.IsNullOrEmpty(sUnit)? "" : " (" + sUnit + ")");
                if (bCompareData)
                {
                    pFieldInfos[2].Visible = true;
                    pFieldInfos[2].Caption = this.cmbCompareParameter.Text + " - " + sScenario + (string.IsNullOrEmpty(sUnit2) ? "" : " (" + sUnit2 + ")"); ;
                }

                frmGraphDataReport pForm = new frmGraphDataReport();
                if (!pForm.Init("Surge Report - Time Series - " + this.m_nAssetType.ToString() + " - " + this.m_sID, pList, pFieldInfos))
                    return;
                pForm.ShowDialog();
            }
            catch (Exception pException)
            {
                ServiceModule.ShowMsg(pException.Message, MessageCategory.Information);
            }
        }

        private void btnGraphOptions_Click(object sender, EventArgs e)
        {
            GraphOptions();
        }

        private void chkCompareData_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        private void mnuAllParameterReport_Click(object sender, EventArgs e)
        {
            if (m_pSurgeOutput == null || m_pSurgeOutput.Count < 1)
                return;
            string sParameter = this.cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter))
                return;

            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario))
                sScenario = "Base";
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return;
            int nFieldCount = m_pSurgeOutput[0].Count;
            if (m_pSurgeOutput[0].ContainsKey("Status"))
                nFieldCount = nFieldCount - 1;
            if (nFieldCount < 1)
                return;
            string[] sParameters = new string[nFieldCount];

            int nCount = 0;
            foreach (KeyValuePair<string, float> pair in this.m_pSurgeOutput[0])
            {
                if (pair.Key == "Status")
                    continue;
                sParameters[nCount] = pair.Key;
                nCount += 1;
            }

            FieldDisplayInfo[] pFieldInfos = new FieldDisplayInfo[21];
            for (int i = 0; i < 21; i++)
            {
                pFieldInfos[i] = new FieldDisplayInfo();
                pFieldInfos[i].Visible = false;
            }
            pFieldInfos[0].Visible = true;
            pFieldInfos[0].Caption = "Time";

            for (int i = 1; i <= nFieldCount; i++)
            {
                string sUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, sParameters[i - 1], pModelInfo.OptionQuality);
                pFieldInfos[i].Visible = true;
                pFieldInfos[i].Caption = sParameters[i - 1] + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                pFieldInfos[i].DecimalPlaces = 2;
            }

            try
            {
                List<TSDataInfo> pList = new List<TSDataInfo>();
                double nStartTime = this.m_rSurgeStartTime;
                double nTimeStep = this.m_rSurgeTimeStep;
                if (m_pSurgeOutput != null && m_pSurgeOutput.Count > 0)
                {
                    for (int i = 0; i < this.m_pSurgeOutput.Count; i++)
                    {
                        double nTime = nStartTime + i * nTimeStep;
                        TSDataInfo pInfo = new TSDataInfo();
                        pInfo.ID = nTime.ToString("F3");

                        for(int j = 1; j <= nFieldCount; j++)
                        {
                            string sParam = sParameters[j - 1];
                            if (string.IsNullOrEmpty(sParam))
                                continue;
                            switch(j)
                            {
                                case 1:
                                    pInfo.Field1 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 2:
                                    pInfo.Field2 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 3:
                                    pInfo.Field3 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 4:
                                    pInfo.Field4 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 5:
                                    pInfo.Field5 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 6:
                                    pInfo.Field6 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 7:
                                    pInfo.Field7 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 8:
                                    pInfo.Field8 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 9:
                                    pInfo.Field9 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 10:
                                    pInfo.Field10 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 11:
                                    pInfo.Field11 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 12:
                                    pInfo.Field12 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 13:
                                    pInfo.Field13 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 14:
                                    pInfo.Field14 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 15:
                                    pInfo.Field15 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 16:
                                    pInfo.Field16 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 17:
                                    pInfo.Field17 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 18:
                                    pInfo.Field18 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 19:
                                    pInfo.Field19 = this.m_pSurgeOutput[i][sParam];
                                    break;
                                case 20:
                                    pInfo.Field20 = this.m_pSurgeOutput[i][sParam];
                                    break;
                            }
                        }
                        pList.Add(pInfo);
                    }
                }

                frmGraphDataReport pForm = new frmGraphDataReport();
                if (!pForm.Init("Surge Report - Time Series - " + this.m_nAssetType.ToString() + " - " + this.m_sID, pList, pFieldInfos))
                    return;
                pForm.ShowDialog();
            }
            catch (Exception pException)
            {
                ServiceModule.ShowMsg(pException.Message, MessageCategory.Information);
            }
        }
        #endregion
        #region Zooming and Selecting
        private void AfterAssetSelected(int nAssetType, string sAssetID)
        {
            string sID = sAssetID;
            if (string.IsNullOrEmpty(sID))
                return;
            bool bCreateGraph = this.m_pAsset == null || string.IsNullOrWhiteSpace(this.m_sID);
            if (sID == this.m_sID && nAssetType == (int)this.m_nAssetType)
                return;
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return;
            if (!bCreateGraph && nAssetType == (int)this.m_nAssetType)
            {
                float rDiameter = 0;
                float rElevation = 0;
                int nNetworkIndex = pModelInfo.GetNetworkIndex(sID, nAssetType, ref rDiameter, ref rElevation);
                this.m_sID = sID;
                this.m_sDescription = pModelInfo.GetAssetDescription((WaterAssetType)nAssetType, sID);
                this.m_pAsset = pModelInfo.GetModelElmInfo((WaterAssetType)nAssetType, sID);
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo != null)
                {
                    float rLength = this.m_pAsset is Pipe ? (float)((Pipe)this.m_pAsset).Length : 0f;
                    this.m_pOutputData = AssetModule.ReadOutputTSData(pRegInfo.ActiveScenario, nAssetType, nNetworkIndex, rLength, rElevation, true, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.MSXPrecision, false);
                    this.chkSimulationData.Enabled = this.m_pOutputData != null && this.m_pOutputData.Count > 0;
                }
                ResetTelemetryData();
                RefreshOutput(nAssetType, this.m_sID, rDiameter, rElevation);
                this.Text = "Surge Graph - Time Series - " + this.m_nAssetType.ToString() + " - " + this.m_sID + (string.IsNullOrEmpty(this.m_sDescription) ? "" : ", " + this.m_sDescription);
            }
            else
            {
                object pAsset = pModelInfo.GetModelElmInfo((WaterAssetType)nAssetType, sID);
                if (pAsset == null)
                    return;
                GraphInfo pGraphInfo = bCreateGraph ? new GraphInfo
                {
                    GraphType = GraphType.Surge,
                    AssetType = nAssetType,
                    AssetId = sID
                } : null;
                Init(pAsset, bCreateGraph, pGraphInfo, false);
            }
        }

        private void RefreshOutput(int nAssetType, string sAssetID, float rDiameter, float rElevation)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;
            this.m_pSurgeOutput = SurgeUtl.ReadSurgeOutputTSData(pRegInfo.ActiveScenario, nAssetType, sAssetID, rDiameter, rElevation, ref this.m_rSurgeTimeStep, ref this.m_rSurgeStartTime, this.m_nFlowUnit, this.m_nPressureUnit, pRegInfo.FlowPrecision, 2, true);
            if (this.m_pSurgeOutput == null || this.m_pSurgeOutput.Count < 1)
                return;
            RefreshChart();
        }
            
        private async void btnSelect_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection())
            {
                return;
            }

            ServiceModule.ShowMsg("Please select an asset on the map. Press Esc to cancel.", CyneTra.Core.Common.MessageCategory.Information);
            try
            {
                await GraphWorkspaceService.SelectOneAssetWithWorkspaceHiddenAsync(this, AssetIDType.AllAssets, AfterAssetSelected);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }
        }

        private void frmAssetGraph_FormClosing(object sender, FormClosingEventArgs e)
        {
            ApplyCloseState();
        }

        private void ApplyCloseState()
        {
            if (m_bCloseStateApplied)
            {
                return;
            }

            m_bCloseStateApplied = true;
            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo != null)
            {
                string sParameter = this.cmbParameter.Text;
                if (!string.IsNullOrEmpty(sParameter))
                    pRegInfo.SetActiveSurgeGraphParameter((int)this.m_nAssetType, sParameter);
            }
        }

        private bool SetOtherAsset(int nAssetType, string sID)
        {
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            float rDiameter = 0;
            float rElevation = 0;
            int nNetworkIndex = pModelInfo.GetNetworkIndex(sID, nAssetType, ref rDiameter, ref rElevation);
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;
            string sScenario = pRegInfo.ActiveScenario;
            this.m_pOtherAssetOutput = SurgeUtl.ReadSurgeOutputTSData(sScenario, nAssetType, sID, rDiameter, rElevation, ref this.m_rSurgeTimeStep, ref this.m_rSurgeStartTime, this.m_nFlowUnit, this.m_nPressureUnit, pRegInfo.FlowPrecision, 2, true);
            if (this.m_pOtherAssetOutput == null || this.m_pOtherAssetOutput.Count < 1)
                return false;
            this.m_nOtherAssetType = (WaterAssetType)nAssetType;
            this.m_sOtherAssetID = sID;
            ResetOtherAssetCompareCombo();
            this.lblOtherAsset.Text = this.m_nOtherAssetType.ToString() + " " + sID + " selected.";
            return true;
        }

        private async void btnStartNode_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection())
            {
                return;
            }

            ServiceModule.ShowMsg("Please select any asset to compare.", CyneTra.Core.Common.MessageCategory.Information);
            string sID;
            try
            {
                sID = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(this, AssetIDType.AllAssets);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }
            if (string.IsNullOrEmpty(sID))
                return;
            int nAssetType = AssetModule.GetSelectedAssetType();
            if (nAssetType < 0)
                return;
            if(this.SetOtherAsset(nAssetType, sID))
                RefreshChart();
        }

        private bool TryAcquireSelection()
        {
            GraphSelectionCoordinator coordinator = GraphWorkspaceService.SelectionCoordinator;
            if (coordinator.TryAcquire(this))
            {
                return true;
            }

            IGraphWorkspaceDocument owner = coordinator.Owner;
            if (owner != null)
            {
                GraphWorkspaceService.ActivateGraph(owner);
            }

            ServiceModule.ShowMsg(
                "Another graph is currently selecting assets. Finish or cancel that selection first.",
                CyneTra.Core.Common.MessageCategory.Information);
            return false;
        }

        private void SetCompareParameterControls()
        {
            cmbCompareParameter.Visible = !chkOtherAsset.Checked;
            this.cmbOtherAssetParameter.Visible = chkOtherAsset.Checked;
            this.btnOtherAsset.Enabled = chkOtherAsset.Checked;
        }

        private void chkOtherAsset_CheckedChanged(object sender, EventArgs e)
        {
            SetCompareParameterControls();
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        private void cmbOtherAssetParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }
        #endregion

        private void btnSave_Click(object sender, EventArgs e)
        {
            GraphInfo pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = GraphType.Surge;
            pGraphInfo.AssetType = (int)this.m_nAssetType;
            pGraphInfo.AssetId = this.m_sID;
            pGraphInfo.Parameter = this.cmbParameter.Text;
            pGraphInfo.SurgeTank = this.m_bSurgeTank;
            if (chkOtherAsset.Checked)
            {
                pGraphInfo.CompareAssetType = (int)this.m_nOtherAssetType;
                pGraphInfo.CompareAssetId = this.m_sOtherAssetID;
                pGraphInfo.CompareParameter = this.cmbOtherAssetParameter.Text;
            }
            else
            {
                pGraphInfo.CompareParameter = this.cmbCompareParameter.Text;
            }
            pGraphInfo.ShowSCADAData = this.chkTelemetryData.Checked;
            pGraphInfo.Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, allowLabelPositionCapture: true);
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);
            frmCreateSavedGraph pForm = new frmCreateSavedGraph();
            if (pForm.Init(pGraphInfo))
            {
                pForm.ShowDialog();
                if (!pForm.m_bOK)
                    return;
                if (string.IsNullOrEmpty(pGraphInfo.Name))
                    return;
                List<GraphInfo> pGraphInfos = AssetService.GetInstance().GetGraphInfos();
                if (pGraphInfos == null)
                    pGraphInfos = new List<GraphInfo>();
                int nIndex = pGraphInfos.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
                bool bAdd = true;
                if (nIndex >= 0)
                {
                    pGraphInfos[nIndex] = pGraphInfo;
                    bAdd = false;
                }
                else
                    pGraphInfos.Add(pGraphInfo);

                if (this.treeScenario.Nodes.Count > 0)
                {
                    List<TreeNode> pAllNodes = GetAllNodes(this.treeScenario.Nodes[0]);
                    foreach (TreeNode pNode in pAllNodes)
                    {
                        if (pNode.ForeColor == SystemColors.GrayText)
                            continue;
                        if (!pNode.Checked)
                            continue;
                        string sID = pNode.Name;
                        if (string.IsNullOrEmpty(sID))
                            continue;
                        if (pGraphInfo.Scenarios == null)
                            pGraphInfo.Scenarios = new List<string>();
                        pGraphInfo.Scenarios.Add(sID);
                    }
                }

                if (AssetService.GetInstance().SaveGraphInfoToDB(pGraphInfos))
                {
                    if (DocWinData.Instance != null)
                    {
                        if (bAdd)
                            DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else
                            DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        private void frmAssetGraph_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
                AssetModule.ShowHelp(this, 78);
        }

        private void chart_MouseClick(object sender, MouseEventArgs e)
        {
            if (chart.Diagram == null)
                return;
            if (chart.Diagram.GetType() == typeof(XYDiagram3D))
                return;
            ChartHitInfo hitInfo = chart.CalcHitInfo(e.X, e.Y);
            if (hitInfo == null)
                return;
            if (!hitInfo.InLegend)
                return;
            SeriesBase pSeries = hitInfo.Series;
            if (pSeries == null)
                return;

            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void btnGraphStyle_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSurgeGraph));
            this.toolStrip1 = new ClickThroughToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.treeScenario = new System.Windows.Forms.TreeView();
            this.panel3 = new System.Windows.Forms.Panel();
            this.chkTelemetryData = new System.Windows.Forms.CheckBox();
            this.cmbOtherAssetParameter = new System.Windows.Forms.ComboBox();
            this.lblOtherAsset = new System.Windows.Forms.Label();
            this.btnOtherAsset = new System.Windows.Forms.Button();
            this.chkOtherAsset = new System.Windows.Forms.CheckBox();
            this.chkSimulationData = new System.Windows.Forms.CheckBox();
            this.cmbCompareParameter = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbParameter = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkShowZero = new System.Windows.Forms.CheckBox();
            this.toolStrip2 = new ClickThroughToolStrip();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnReport = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuAllParameterReport = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnGraphOptions = new System.Windows.Forms.ToolStripButton();
            this.btnGraphStyle = new System.Windows.Forms.ToolStripButton();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnZoom,
            this.btnMap,
            this.toolStripSeparator2,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(852, 27);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.Visible = false;
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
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
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 550);
            this.panel1.TabIndex = 21;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.treeScenario);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 281);
            this.panel2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(10, 6, 10, 0);
            this.panel2.Size = new System.Drawing.Size(240, 269);
            this.panel2.TabIndex = 5;
            // 
            // treeScenario
            // 
            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScenario.Location = new System.Drawing.Point(10, 6);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(220, 263);
            this.treeScenario.TabIndex = 0;
            this.treeScenario.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeCheck);
            this.treeScenario.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeScenario_AfterCheck);
            this.treeScenario.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeSelect);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.chkTelemetryData);
            this.panel3.Controls.Add(this.cmbOtherAssetParameter);
            this.panel3.Controls.Add(this.lblOtherAsset);
            this.panel3.Controls.Add(this.btnOtherAsset);
            this.panel3.Controls.Add(this.chkOtherAsset);
            this.panel3.Controls.Add(this.chkSimulationData);
            this.panel3.Controls.Add(this.cmbCompareParameter);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Controls.Add(this.cmbParameter);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.chkShowZero);
            this.panel3.Controls.Add(this.toolStrip2);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(240, 281);
            this.panel3.TabIndex = 4;
            // 
            // chkTelemetryData
            // 
            this.chkTelemetryData.AutoSize = true;
            this.chkTelemetryData.Location = new System.Drawing.Point(10, 181);
            this.chkTelemetryData.Name = "chkTelemetryData";
            this.chkTelemetryData.Size = new System.Drawing.Size(149, 24);
            this.chkTelemetryData.TabIndex = 26;
            this.chkTelemetryData.Text = "Show logger data";
            this.chkTelemetryData.UseVisualStyleBackColor = true;
            this.chkTelemetryData.CheckedChanged += new System.EventHandler(this.chkCompareData_CheckedChanged);
            // 
            // cmbOtherAssetParameter
            // 
            this.cmbOtherAssetParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOtherAssetParameter.FormattingEnabled = true;
            this.cmbOtherAssetParameter.Location = new System.Drawing.Point(111, 72);
            this.cmbOtherAssetParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbOtherAssetParameter.Name = "cmbOtherAssetParameter";
            this.cmbOtherAssetParameter.Size = new System.Drawing.Size(119, 28);
            this.cmbOtherAssetParameter.TabIndex = 25;
            this.cmbOtherAssetParameter.SelectedIndexChanged += new System.EventHandler(this.cmbOtherAssetParameter_SelectedIndexChanged);
            // 
            // lblOtherAsset
            // 
            this.lblOtherAsset.AutoSize = true;
            this.lblOtherAsset.Location = new System.Drawing.Point(11, 151);
            this.lblOtherAsset.Name = "lblOtherAsset";
            this.lblOtherAsset.Size = new System.Drawing.Size(64, 20);
            this.lblOtherAsset.TabIndex = 24;
            this.lblOtherAsset.Text = "selected";
            // 
            // btnOtherAsset
            // 
            this.btnOtherAsset.Image = ((System.Drawing.Image)(resources.GetObject("btnOtherAsset.Image")));
            this.btnOtherAsset.Location = new System.Drawing.Point(196, 112);
            this.btnOtherAsset.Name = "btnOtherAsset";
            this.btnOtherAsset.Size = new System.Drawing.Size(34, 27);
            this.btnOtherAsset.TabIndex = 23;
            this.btnOtherAsset.UseVisualStyleBackColor = true;
            this.btnOtherAsset.Click += new System.EventHandler(this.btnStartNode_Click);
            // 
            // chkOtherAsset
            // 
            this.chkOtherAsset.AutoSize = true;
            this.chkOtherAsset.Location = new System.Drawing.Point(11, 114);
            this.chkOtherAsset.Name = "chkOtherAsset";
            this.chkOtherAsset.Size = new System.Drawing.Size(183, 24);
            this.chkOtherAsset.TabIndex = 22;
            this.chkOtherAsset.Text = "Other network element";
            this.chkOtherAsset.UseVisualStyleBackColor = true;
            this.chkOtherAsset.CheckedChanged += new System.EventHandler(this.chkOtherAsset_CheckedChanged);
            // 
            // chkSimulationData
            // 
            this.chkSimulationData.AutoSize = true;
            this.chkSimulationData.Location = new System.Drawing.Point(11, 211);
            this.chkSimulationData.Name = "chkSimulationData";
            this.chkSimulationData.Size = new System.Drawing.Size(202, 24);
            this.chkSimulationData.TabIndex = 10;
            this.chkSimulationData.Text = "Show standard simulation";
            this.chkSimulationData.UseVisualStyleBackColor = true;
            this.chkSimulationData.CheckedChanged += new System.EventHandler(this.chkCompareData_CheckedChanged);
            // 
            // cmbCompareParameter
            // 
            this.cmbCompareParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCompareParameter.FormattingEnabled = true;
            this.cmbCompareParameter.Location = new System.Drawing.Point(111, 72);
            this.cmbCompareParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbCompareParameter.Name = "cmbCompareParameter";
            this.cmbCompareParameter.Size = new System.Drawing.Size(119, 28);
            this.cmbCompareParameter.TabIndex = 9;
            this.cmbCompareParameter.SelectedIndexChanged += new System.EventHandler(this.cmbCompareParameter_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(91, 20);
            this.label3.TabIndex = 8;
            this.label3.Text = "Compare to:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 257);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 20);
            this.label2.TabIndex = 5;
            this.label2.Text = "Scenarios:";
            // 
            // cmbParameter
            // 
            this.cmbParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbParameter.FormattingEnabled = true;
            this.cmbParameter.Location = new System.Drawing.Point(111, 33);
            this.cmbParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbParameter.Name = "cmbParameter";
            this.cmbParameter.Size = new System.Drawing.Size(119, 28);
            this.cmbParameter.TabIndex = 4;
            this.cmbParameter.SelectedIndexChanged += new System.EventHandler(this.cmbParameter_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 20);
            this.label1.TabIndex = 3;
            this.label1.Text = "Parameter:";
            // 
            // chkShowZero
            // 
            this.chkShowZero.AutoSize = true;
            this.chkShowZero.Location = new System.Drawing.Point(11, 250);
            this.chkShowZero.Name = "chkShowZero";
            this.chkShowZero.Size = new System.Drawing.Size(197, 24);
            this.chkShowZero.TabIndex = 7;
            this.chkShowZero.Text = "Show zero level on Y axis";
            this.chkShowZero.UseVisualStyleBackColor = true;
            this.chkShowZero.Visible = false;
            this.chkShowZero.CheckedChanged += new System.EventHandler(this.chkShowZero_CheckedChanged);
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelect,
            this.btnReport,
            this.btnSave,
            this.btnGraphOptions,
            this.btnGraphStyle});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(240, 27);
            this.toolStrip2.TabIndex = 21;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 24);
            this.btnSelect.Text = "Select";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnReport
            // 
            this.btnReport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAllParameterReport});
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(93, 24);
            this.btnReport.Text = "Report";
            this.btnReport.ButtonClick += new System.EventHandler(this.btnReport_Click);
            // 
            // mnuAllParameterReport
            // 
            this.mnuAllParameterReport.Name = "mnuAllParameterReport";
            this.mnuAllParameterReport.Size = new System.Drawing.Size(246, 26);
            this.mnuAllParameterReport.Text = "Report (All Parameters)";
            this.mnuAllParameterReport.Click += new System.EventHandler(this.mnuAllParameterReport_Click);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 24);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnGraphOptions
            // 
            this.btnGraphOptions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGraphOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphOptions.Image")));
            this.btnGraphOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphOptions.Name = "btnGraphOptions";
            this.btnGraphOptions.Size = new System.Drawing.Size(29, 24);
            this.btnGraphOptions.Text = "Options";
            this.btnGraphOptions.Click += new System.EventHandler(this.btnGraphOptions_Click);
            // 
            // btnGraphStyle
            // 
            this.btnGraphStyle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGraphStyle.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphStyle.Image")));
            this.btnGraphStyle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphStyle.Name = "btnGraphStyle";
            this.btnGraphStyle.Size = new System.Drawing.Size(29, 24);
            this.btnGraphStyle.Text = "Chart Designer";
            this.btnGraphStyle.ToolTipText = "Change graph style";
            this.btnGraphStyle.Click += new System.EventHandler(this.btnGraphStyle_Click);
            // 
            // chart
            // 
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(250, 0);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.RuntimeHitTesting = true;
            this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chart.Size = new System.Drawing.Size(697, 550);
            this.chart.TabIndex = 29;
            this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
            this.chart.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chart_MouseClick);
            this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);
            // 
            // frmSurgeGraph
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(957, 562);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmSurgeGraph";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Graph";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAssetGraph_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmAssetGraph_KeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
