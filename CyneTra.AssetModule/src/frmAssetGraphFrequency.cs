/*
 * Charts how the values of one result parameter are spread across a list of water assets
 * (junctions, pipes) or sewer assets (junctions, conduits, subcatchments). Init stores the list,
 * works out the asset type from the list's runtime element type, fills the parameter combo from
 * the first asset's first output record (plus its MSX results for water assets), and then draws.
 * Each redraw goes through RefreshChart, which calls GetDatapoints to count how often each
 * distinct value occurs and binds either a cumulative line or a per-value bar series. The fields
 * that Init sets are read by every later redraw, so Init must run before the form is used. The
 * scenario tree helpers mark the active scenario with gray text, and the tree handlers compare
 * against that color to keep the node from being selected or checked.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using CyneTra.Application;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule
{
    public partial class frmAssetGraphFrequency : Form
    {
        /// <summary>
        /// True draws per-value percentage bars and false draws the cumulative percentage line. Set
        /// by Init and read by RefreshChart.
        /// </summary>
        private bool m_bIsDistribution = false;
        /// <summary>
        /// Picks the water or sewer branch in Init, GetDatapoints and RefreshChart. The same
        /// m_nAssetType number is read as WaterAssetType or SewerAssetType depending on this flag.
        /// </summary>
        private bool m_bIsWater = true;

        /// <summary>
        /// Stored as object. Init tests its List&lt;T&gt; type to set m_nAssetType, and
        /// GetDatapoints casts it back according to that code.
        /// </summary>
        private object m_pAssetList;
        private int m_nAssetType;

        /// <summary>
        /// Unit codes read from ModelService in Init and cast back to enums for the X-axis unit
        /// label. The pressure unit is only assigned on the water path.
        /// </summary>
        private int m_nFlowUnit;
        private int m_nPressureUnit;

        public frmAssetGraphFrequency()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false without drawing if the list is null, holds an unsupported element type, is
        /// empty, or if the first asset's output is null or empty. Only the first asset decides
        /// which parameters are offered.
        /// </summary>
        public bool Init(object pAssetList, bool bIsDistricbution, bool bIsWater = true)
        {
            m_pAssetList = pAssetList;
            m_bIsDistribution = bIsDistricbution;
            m_bIsWater = bIsWater;
            if (m_pAssetList == null)
                return false;

            List<Dictionary<string, float>> pDatalist = null;
            Dictionary<string, double> pMsxResults = null;

            if (m_bIsWater)
            {
                // A list of any other element type falls through to the else branch and returns
                // false.
                if (m_pAssetList is List<CyneTra.Core.Water.Junction>)
                {
                    m_nAssetType = (int)WaterAssetType.Junction;
                    List<CyneTra.Core.Water.Junction> pList = m_pAssetList as List<CyneTra.Core.Water.Junction>;
                    if (pList.Count < 1)
                        return false;

                    // Only the first asset's output and MSX results supply parameter names; the
                    // other assets are read later in GetDatapoints.
                    pDatalist = pList[0].Output;
                    pMsxResults = pList[0].GetMSXResults();
                }
                else if (m_pAssetList is List<CyneTra.Core.Water.Pipe>)
                {
                    m_nAssetType = (int)WaterAssetType.Pipe;
                    List<CyneTra.Core.Water.Pipe> pList = m_pAssetList as List<CyneTra.Core.Water.Pipe>;
                    if (pList.Count < 1)
                        return false;

                    pDatalist = pList[0].Output;
                    pMsxResults = pList[0].GetMSXResults();
                }
                else
                    return false;

                if (pDatalist == null)
                    return false;

                m_nFlowUnit = (int)ModelService.GetInstance().GetFlowUnit();
                m_nPressureUnit = (int)ModelService.GetInstance().GetPressureUnit();
                // The enum name is appended to the title, e.g. a pipe list in frequency mode gives
                // "Graph - Frequency - Pipe".
                this.Text = (m_bIsDistribution ? "Graph - Distribution - " : "Graph - Frequency - ") + ((WaterAssetType)m_nAssetType).ToString();
            }
            else
            {
                if (m_pAssetList is List<CyneTra.Core.SWMM.Junction>)
                {
                    m_nAssetType = (int)SewerAssetType.Junction;
                    List<CyneTra.Core.SWMM.Junction> pList = m_pAssetList as List<CyneTra.Core.SWMM.Junction>;
                    if (pList.Count < 1)
                        return false;

                    pDatalist = pList[0].Output;
                }
                else if (m_pAssetList is List<CyneTra.Core.SWMM.Conduit>)
                {
                    m_nAssetType = (int)SewerAssetType.Conduit;
                    List<CyneTra.Core.SWMM.Conduit> pList = m_pAssetList as List<CyneTra.Core.SWMM.Conduit>;
                    if (pList.Count < 1)
                        return false;

                    pDatalist = pList[0].Output;
                }
                else if (m_pAssetList is List<CyneTra.Core.SWMM.Subcatchment>)
                {
                    m_nAssetType = (int)SewerAssetType.Subcatchment;
                    List<CyneTra.Core.SWMM.Subcatchment> pList = m_pAssetList as List<CyneTra.Core.SWMM.Subcatchment>;
                    if (pList.Count < 1)
                        return false;

                    pDatalist = pList[0].Output;
                }
                else
                    return false;

                if (pDatalist == null)
                    return false;

                // The sewer path reads only the flow unit; SWMM labels take no pressure unit.
                m_nFlowUnit = (int)ModelService.GetInstance().GetFlowUnit();
                this.Text = (m_bIsDistribution ? "Graph - Distribution - " : "Graph - Frequency - ") + ((SewerAssetType)m_nAssetType).ToString();
            }

            // Guards the pDatalist[0] access below.
            if (pDatalist.Count < 1)
                return false;

            cmbParameter.Items.Clear();

            // Each key of the first output record becomes a choice, except "Status".
            foreach (var pData in pDatalist[0])
            {
                if (pData.Key == "Status")
                    continue;

                cmbParameter.Items.Add(pData.Key);
            }

            // MSX result names are added after the output keys. A name present in both sources
            // appears twice.
            if (pMsxResults != null && pMsxResults.Count > 0)
            {
                foreach (var pData in pMsxResults)
                {
                    cmbParameter.Items.Add(pData.Key);
                }
            }

            // Setting SelectedIndex raises SelectedIndexChanged, which redraws through
            // cmbParameter_SelectedIndexChanged.
            if (cmbParameter.Items.Count > 0)
                cmbParameter.SelectedIndex = 0;

            // If the combo stayed empty, GetDatapoints receives empty text, returns false, and the
            // chart is left unchanged.
            RefreshChart();
            return true;
        }

        /// <summary>
        /// Builds the scenario tree depth-first. Each named entry in pList becomes a child of
        /// pParentNode, and its own children are found by comparing Parenent with its name,
        /// case-insensitively, across all scenarios. An entry with an empty name is skipped
        /// together with its subtree.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios,
            List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (var pData in pList)
            {
                string sName = pData.Name;
                if (string.IsNullOrEmpty(sName))
                    continue;

                TreeNode pNode = new TreeNode
                {
                    Name = sName,
                    Text = sName
                };

                if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    // Gray text marks the active scenario. The BeforeSelect, BeforeCheck and
                    // AfterCheck handlers test this color to recognise it.
                    pNode.ForeColor = System.Drawing.SystemColors.GrayText;
                    pNode.Checked = true;
                    pNode.Text = sName + " (Current)";
                }

                pParentNode.Nodes.Add(pNode);

                List<ScenarioInfo> pChildren = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pChildren == null || pChildren.Count < 1)
                {
                    // 자식Row가 입력되지 않음
                    continue;
                }

                // 자식 개체를 재귀호출해서 추가합니다.
                this.AddBranchNodes(pAllScenarios, pChildren, pNode, sActiveScenario);
            }
        }

        /// <summary>
        /// Collects one value per asset from that asset's first output record. Water pipes are
        /// rounded to 3 decimals, conduits and subcatchments to 2, and water junctions are not
        /// rounded. Water assets without the key fall back to their MSX results. Returns false for
        /// empty text or an empty asset list; otherwise it fills the two ref lists.
        /// </summary>
        private bool GetDatapoints(
            string sParameter,
            ref List<TSPoint> pFreqList, ref List<TSPoint> pDistList)
        {
            if (string.IsNullOrEmpty(sParameter))
                return false;

            // New lists replace whatever the caller passed in by ref.
            pFreqList = new List<TSPoint>();
            pDistList = new List<TSPoint>();

            List<double> pSortedlist = new List<double>();

            // Counts assets, not collected values. A water asset without the parameter is still
            // counted, so its share stays in the denominator.
            int nCount = 0;
            if (m_bIsWater)
            {
                if (m_nAssetType == (int)WaterAssetType.Junction)
                {
                    List<CyneTra.Core.Water.Junction> pList = m_pAssetList as List<CyneTra.Core.Water.Junction>;
                    nCount = pList.Count;
                    foreach (CyneTra.Core.Water.Junction pJunction in pList)
                    {
                        if (pJunction.Output != null &&
                            pJunction.Output.Count > 0 &&
                            pJunction.Output[0].ContainsKey(sParameter))
                        {
                            pSortedlist.Add(pJunction.Output[0][sParameter]);
                        }
                        else
                        {
                            Dictionary<string, double> pMsxResults = pJunction.GetMSXResults();
                            if (pMsxResults != null && pMsxResults.ContainsKey(sParameter))
                                pSortedlist.Add(pJunction.GetMSXResults()[sParameter]);
                        }
                    }
                }
                else if (m_nAssetType == (int)WaterAssetType.Pipe)
                {
                    List<CyneTra.Core.Water.Pipe> pList = m_pAssetList as List<CyneTra.Core.Water.Pipe>;
                    nCount = pList.Count;
                    foreach (CyneTra.Core.Water.Pipe pPipe in pList)
                    {
                        if (pPipe.Output != null &&
                            pPipe.Output.Count > 0 &&
                            pPipe.Output[0].ContainsKey(sParameter))
                        {
                            pSortedlist.Add(Math.Round(pPipe.Output[0][sParameter], 3));
                        }
                        else
                        {
                            Dictionary<string, double> pMsxResults = pPipe.GetMSXResults();
                            if (pMsxResults != null && pMsxResults.ContainsKey(sParameter))
                                pSortedlist.Add(pPipe.GetMSXResults()[sParameter]);
                        }
                    }
                }
            }
            else
            {
                if (m_nAssetType == (int)SewerAssetType.Junction)
                {
                    List<CyneTra.Core.SWMM.Junction> pList = m_pAssetList as List<CyneTra.Core.SWMM.Junction>;
                    nCount = pList.Count;
                    foreach (CyneTra.Core.SWMM.Junction pJunction in pList)
                    {
                        if (pJunction.Output != null &&
                            pJunction.Output.Count > 0)
                        {
                            pSortedlist.Add(pJunction.Output[0][sParameter]);
                        }
                    }
                }
                else if (m_nAssetType == (int)SewerAssetType.Conduit)
                {
                    List<CyneTra.Core.SWMM.Conduit> pList = m_pAssetList as List<CyneTra.Core.SWMM.Conduit>;
                    nCount = pList.Count;
                    foreach (CyneTra.Core.SWMM.Conduit pPipe in pList)
                    {
                        if (pPipe.Output != null &&
                            pPipe.Output.Count > 0)
                        {
                            pSortedlist.Add(Math.Round(pPipe.Output[0][sParameter], 2));
                        }
                    }
                }
                else if (m_nAssetType == (int)SewerAssetType.Subcatchment)
                {
                    List<CyneTra.Core.SWMM.Subcatchment> pList = m_pAssetList as List<CyneTra.Core.SWMM.Subcatchment>;
                    nCount = pList.Count;
                    foreach (CyneTra.Core.SWMM.Subcatchment pSubCatchment in pList)
                    {
                        if (pSubCatchment.Output != null &&
                            pSubCatchment.Output.Count > 0)
                        {
                            pSortedlist.Add(Math.Round(pSubCatchment.Output[0][sParameter], 2));
                        }
                    }
                }
            }

            // Also reached when m_nAssetType matches no branch, because nCount then stays 0.
            if (nCount < 1)
                return false;

            // 소트 리스트 카운팅. 흔한 값들의 리스트는 높은 빈도 수++ 를 갖는다
            var results = pSortedlist.GroupBy(r => r)
                .Select(g => new { Count = g.Count(), Value = g.Key });

            // 값이 작은 것부터  (중복 제거)
            var sortedResults = results.OrderBy(s => s.Value).ToList();

            // x= 값 Y=전체 발생 횟수에 대한 누적 백분율, 전체 빈도= 100%
            int nTotalCnt = 0;
            // Equal values are grouped and visited in ascending order. Example: values 1, 2, 2, 5
            // from nCount = 5 (one water asset lacked the parameter) give cumulative Y of 20, 60
            // and 80, and per-value Y of 20, 40 and 20. The cumulative line then ends below 100.
            foreach (var pSubResult in sortedResults)
            {
                nTotalCnt = nTotalCnt + pSubResult.Count;
                // Multiplying by 100.0 first keeps this a floating-point division of the two ints.
                double dFreq = 100.0 * nTotalCnt / nCount;
                pFreqList.Add(new TSPoint { X = pSubResult.Value, Y = dFreq });
                pDistList.Add(new TSPoint { X = pSubResult.Value, Y = 100.0 * pSubResult.Count / nCount });
            }

            return true;
        }

        /// <summary>
        /// Returns the root followed by all its descendants in preorder, by recursing into each
        /// child.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            List<TreeNode> nodeList = new List<TreeNode>();
            nodeList.Add(root);

            foreach (TreeNode pNode in root.Nodes)
            {
                nodeList.AddRange(GetAllNodes(pNode));
            }

            return nodeList;
        }

        /// <summary>
        /// Redraws the chart for the parameter shown in the combo. If there are no data points or
        /// no AssetRegInfo, it returns before clearing, so the previous series stays on screen.
        /// </summary>
        private void RefreshChart()
        {
            List<TSPoint> pFreqList = new List<TSPoint>();
            List<TSPoint> pDistList = new List<TSPoint>();
            if (GetDatapoints(cmbParameter.Text, ref pFreqList, ref pDistList) == false)
                return;


            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return;

            string sUnit = "";
            // Water labels use the flow and pressure units plus the asset type code. Sewer labels
            // use the flow unit and whether the asset type is a node.
            if (m_bIsWater)
                sUnit = WaterModelInfo.GetUnitLabel((CyneTra.Core.Water.FlowUnit)m_nFlowUnit, (CyneTra.Core.Water.PressureUnit)m_nPressureUnit, cmbParameter.Text, null, pAssetRegInfo.WaterUnitInfos, m_nAssetType);
            else
                sUnit = SWMMModelInfo.GetUnitLabel((SWMMFlowUnit)m_nFlowUnit, cmbParameter.Text, null, "",  pAssetRegInfo.SWMMUnitInfos, pAssetRegInfo.IsNode(m_nAssetType, false));
            // Clearing first leaves exactly one series on the chart.
            chart.Series.Clear();
            if (m_bIsDistribution)
            {
                // Distribution mode shows each distinct value's own percentage as a bar.
                DevExpress.XtraCharts.Series pSeries = new DevExpress.XtraCharts.Series(cmbParameter.Text + " - Distribution", DevExpress.XtraCharts.ViewType.Bar);
                pSeries.DataSource = pDistList;

                chart.Series.Add(pSeries);

                // The series reads TSPoint's X and Y properties from the bound list, both on
                // numerical scales.
                pSeries.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                pSeries.ArgumentDataMember = "X";
                pSeries.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
            }
            else
            {
                // Frequency mode joins the cumulative points in ascending X order into one rising
                // line.
                DevExpress.XtraCharts.Series pSeries = new DevExpress.XtraCharts.Series(cmbParameter.Text + " - Frequency", DevExpress.XtraCharts.ViewType.ScatterLine);
                pSeries.DataSource = pFreqList;

                chart.Series.Add(pSeries);

                pSeries.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                pSeries.ArgumentDataMember = "X";
                pSeries.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
            }

            // Bottom, Left 영역 정보
            DevExpress.XtraCharts.XYDiagram pDiagram = (DevExpress.XtraCharts.XYDiagram)this.chart.Diagram;

            // The Y axis is the share of all assets in the list, as GetDatapoints computes it.
            pDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pDiagram.AxisY.Title.Alignment = System.Drawing.StringAlignment.Center;
            pDiagram.AxisY.Title.Text = "% of Network";

            pDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pDiagram.AxisX.Title.Alignment = System.Drawing.StringAlignment.Center;
            // The unit is added in parentheses only when a label was found, e.g. parameter "Flow"
            // with unit "LPS" gives "Flow (LPS)".
            pDiagram.AxisX.Title.Text = cmbParameter.Text + (string.IsNullOrEmpty(sUnit)?"":" (" + sUnit + ")");
            // The X range is recomputed from the new data on each redraw.
            pDiagram.AxisX.WholeRange.Auto = true;

            chart.Legend.Visibility = DevExpress.Utils.DefaultBoolean.False;
        }

        private void chartResults_CustomDrawSeriesPoint(object sender, DevExpress.XtraCharts.CustomDrawSeriesPointEventArgs e)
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

        /// <summary>
        /// Changing the parameter rebuilds the series from the same asset list.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }
        /// <summary>
        /// Cancels selection of the grayed (active) scenario node.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // 현재 선택된 시나리오는 선택할 수 없다
            if (System.Drawing.SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }
        /// <summary>
        /// Keeps the active scenario's check state from being changed by the user.
        /// </summary>
        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            // 현재 선택된 시나리오는 선택할 수 없다
            if (System.Drawing.SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        /// <summary>
        /// A check change on any non-active node triggers a redraw.
        /// </summary>
        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // 현재 선택된 시나리오는 선택할 수 없다
            if (System.Drawing.SystemColors.GrayText != e.Node.ForeColor)
            {
                RefreshChart();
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

        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
        }

        // Y축 최대, 최소값 변경
        private void SetMaxMinRange(double rMax, double rMin)
        {
            // The direct cast throws if the diagram is not an XYDiagram; the null check covers a
            // chart that has no diagram yet.
            DevExpress.XtraCharts.XYDiagram pDiagram = (DevExpress.XtraCharts.XYDiagram)this.chart.Diagram;
            if (pDiagram == null)
                return;

            // Both ends of the Y axis are fixed to the given values.
            pDiagram.AxisY.WholeRange.MaxValue = rMax;
            pDiagram.AxisY.WholeRange.MinValue = rMin;
            pDiagram.AxisY.WholeRange.SideMarginsValue = 0;    // 정확히 설정한 값이 출력되도록 한다.
        }
    }
}
