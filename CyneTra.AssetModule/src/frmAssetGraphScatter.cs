/*
 * Shows a scatter plot that compares two result quantities across a list of water junctions or
 * pipes, or sewer junctions, conduits or subcatchments. Init records the list and works out the
 * asset type from the list's runtime type. It then fills both axis combo boxes from the first
 * asset's first output row, plus its MSX results for water, and draws the chart. RefreshChart
 * pairs each asset's X and Y values through GetDatapoints, looks up unit labels and rebuilds a
 * single point series. The fields set in Init are the state every later redraw reads, so Init has
 * to run first.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Embed;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Editor.Water;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class frmAssetGraphScatter : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds whichever of the five supported list types Init was given. Later methods cast it
        /// back according to m_nAssetType.
        /// </summary>
        private object m_pAssetList;
        /// <summary>
        /// Holds a WaterAssetType value when m_bIsWater is true, otherwise a SewerAssetType value,
        /// stored as int so one field serves both.
        /// </summary>
        private int m_nAssetType;
        private bool m_bIsWater = true;
        /// <summary>
        /// Holds a FlowUnit for water or a SWMMFlowUnit for sewer, cast to int. RefreshChart casts
        /// it back according to m_bIsWater.
        /// </summary>
        private int m_nFlowUnit;
        /// <summary>
        /// Set only on the water path of Init, because sewer unit labels take no pressure unit.
        /// </summary>
        private int m_nPressureUnit;        
        public frmAssetGraphScatter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false and draws nothing when the list is null, empty, of an unsupported type, or
        /// when its first asset has no output rows. In those cases the title keeps its designer
        /// text. Axis choices come only from the first asset, so the rest of the list is expected
        /// to share its keys.
        /// </summary>
        public bool Init(object pAssetList, bool bIsWater = true)
        {
            m_pAssetList = pAssetList;
            m_bIsWater = bIsWater;

            if (m_pAssetList == null)
                return false;

            // Sample values taken from the first asset only; their keys decide which quantities
            // can be plotted.
            List<Dictionary<string, float>> pOutputPoints = null;            
            Dictionary<string, double> pMsxMap = null;

            if (m_bIsWater == true)
            {
                if (m_pAssetList is List<Junction>)
                {
                    m_nAssetType = (int)WaterAssetType.WaterJunction;

                    List<Junction> list = m_pAssetList as List<Junction>;
                    if (list.Count < 1)
                        return false;

                    pOutputPoints = list[0].Output;
                    pMsxMap = list[0].GetMSXResults();

                }
                else if (m_pAssetList is List<Pipe>)
                {
                    m_nAssetType = (int)WaterAssetType.WaterPipe;

                    List<Pipe> list = m_pAssetList as List<Pipe>;
                    if (list.Count < 1)
                        return false;

                    pOutputPoints = list[0].Output;
                    pMsxMap = list[0].GetMSXResults();
                }
                else
                {
                    return false;
                }

                // Checked once after the type branches, so a first asset with a null or empty
                // Output list is rejected for either water type.
                if (pOutputPoints == null || pOutputPoints.Count < 1)
                    return false;

                // Water labels can need both the flow and the pressure unit, so both are read from
                // the model service.
                m_nFlowUnit = (int)ModelService.GetInstance().GetFlowUnit();
                m_nPressureUnit = (int)ModelService.GetInstance().GetPressureUnit();

                this.Text = "Scatter Plot - " + (CyneTra.Core.Common.WaterAssetType)m_nAssetType;
            }
            else
            {
                if (m_pAssetList is List<CyneTra.Core.SWMM.Junction>)
                {
                    m_nAssetType = (int)SewerAssetType.SewerJunction;

                    List<CyneTra.Core.SWMM.Junction> list = m_pAssetList as List<CyneTra.Core.SWMM.Junction>;
                    if (list.Count < 1)
                        return false;

                    pOutputPoints = list[0].Output;                    
                }
                else if (m_pAssetList is List<CyneTra.Core.SWMM.Conduit>)
                {
                    m_nAssetType = (int)SewerAssetType.SewerConduit;

                    List<CyneTra.Core.SWMM.Conduit> list = m_pAssetList as List<CyneTra.Core.SWMM.Conduit>;
                    if (list.Count < 1)
                        return false;

                    pOutputPoints = list[0].Output;                    
                }
                else if (m_pAssetList is List<CyneTra.Core.SWMM.Subcatchment>)
                {
                    m_nAssetType = (int)SewerAssetType.SewerSubcatchment;

                    List<CyneTra.Core.SWMM.Subcatchment> list = m_pAssetList as List<CyneTra.Core.SWMM.Subcatchment>;
                    if (list.Count < 1)
                        return false;

                    pOutputPoints = list[0].Output;                    
                }
                else
                {
                    return false;
                }

                if (pOutputPoints == null || pOutputPoints.Count < 1)
                    return false;

                // Sewer labels need only a flow unit, which comes from the SWMM wrapper.
                m_nFlowUnit = (int)ModelWrapper.GetSWMMFlowUnit();

                this.Text = "Scatter Plot - " + (CyneTra.Core.Common.SewerAssetType)m_nAssetType;
            }

            // Cleared first so that calling Init again does not append duplicate axis names.
            cmbX.Items.Clear();
            cmbY.Items.Clear();
            

            // Only the keys of the first output row are offered, and Status is skipped. Both boxes
            // get the same names in the dictionary's order.
            foreach (KeyValuePair<string, float> kPair in pOutputPoints[0])
            {
                if (kPair.Key == "Status")
                    continue;

                cmbX.Items.Add(kPair.Key);
                cmbY.Items.Add(kPair.Key);
            }
            // MSX result names are appended after the output keys. This only happens for water,
            // since pMsxMap stays null on the sewer path.
            if (pMsxMap != null && pMsxMap.Count > 0)
            {
                foreach (KeyValuePair<string, double> kPair in pMsxMap)
                {
                    cmbX.Items.Add(kPair.Key);
                    cmbY.Items.Add(kPair.Key);
                }
            }

            // Setting SelectedIndex raises SelectedIndexChanged, which already calls RefreshChart.
            // At that moment cmbY has no selection, so GetDatapoints gets an empty Y name, returns
            // false, and nothing is drawn yet.
            if (cmbX.Items.Count > 0)
                cmbX.SelectedIndex = 0;

            // Y defaults to the second quantity so the two axes differ. With only one quantity, Y
            // stays unselected and the chart stays empty.
            if (cmbY.Items.Count > 1)
                cmbY.SelectedIndex = 1;

            // Draws with both selections in place. This repeats the draw already raised by the Y
            // selection.
            RefreshChart();

            return true;
        }

        /// <summary>
        /// Builds one point per asset from that asset's first output row and replaces pDataList
        /// through the ref parameter. Returns false for an empty axis name, or when the asset list
        /// is empty or of an unmatched type, since nCount then stays 0. It can return true with an
        /// empty pDataList when no asset has both values.
        /// </summary>
        private bool GetDatapoints(string sX, string sY, ref List<TSPoint> pDataList)
        {
            if (string.IsNullOrEmpty(sX) || string.IsNullOrEmpty(sY))
                return false;

            pDataList = new List<TSPoint>();            
            int nCount = 0;

            if (m_bIsWater == true)
            {
                if (m_nAssetType == (int)WaterAssetType.WaterJunction)
                {
                    List<Junction> junctionList = m_pAssetList as List<Junction>;
                    nCount = junctionList.Count;

                    foreach (Junction pJunction in junctionList)
                    {
                        double dVal1 = 0;
                        double dVal2 = 0;

                        bool bVal1 = false;
                        bool bVal2 = false;

                        // Each axis name is looked up in the output row first and then in the MSX
                        // results, so MSX names chosen in the combo boxes still resolve.
                        if (pJunction.Output != null && pJunction.Output.Count > 0 && pJunction.Output[0].ContainsKey(sX))
                        {
                            dVal1 = pJunction.Output[0][sX];
                            bVal1 = true;
                        }
                        else
                        {
                            Dictionary<string, double> pMSXResult = pJunction.GetMSXResults();
                            if (pMSXResult != null && pMSXResult.ContainsKey(sX))
                            {
                                dVal1 = pMSXResult[sX];
                                bVal1 = true;
                            }
                        }

                        if (pJunction.Output != null && pJunction.Output.Count > 0 && pJunction.Output[0].ContainsKey(sY))
                        {
                            dVal2 = pJunction.Output[0][sY];
                            bVal2 = true;
                        }
                        else
                        {
                            Dictionary<string, double> pMSXResult = pJunction.GetMSXResults();
                            if (pMSXResult != null && pMSXResult.ContainsKey(sY))
                            {
                                dVal2 = pMSXResult[sY];
                                bVal2 = true;
                            }
                        }

                        // An asset is dropped rather than plotted at 0 unless both values were
                        // found. For example, three junctions where one lacks the selected MSX key
                        // give two points.
                        if (bVal1 == true && bVal2 == true)
                            pDataList.Add(new TSPoint() { X = dVal1, Y = dVal2 });
                    }
                }
                else if (m_nAssetType == (int)CyneTra.Core.Common.WaterAssetType.WaterPipe)
                {
                    List<Pipe> pipeList = m_pAssetList as List<Pipe>;
                    nCount = pipeList.Count;

                    foreach (Pipe pPipe in pipeList)
                    {
                        double dVal1 = 0;
                        double dVal2 = 0;

                        bool bVal1 = false;
                        bool bVal2 = false;

                        // Uses the same lookup order as the junction branch: output row first,
                        // then MSX results.
                        if (pPipe.Output != null && pPipe.Output.Count > 0 && pPipe.Output[0].ContainsKey(sX))
                        {
                            dVal1 = pPipe.Output[0][sX];
                            bVal1 = true;
                        }
                        else
                        {
                            Dictionary<string, double> pMSXResult = pPipe.GetMSXResults();
                            if (pMSXResult != null && pMSXResult.ContainsKey(sX))
                            {
                                dVal1 = pMSXResult[sX];
                                bVal1 = true;
                            }
                        }

                        if (pPipe.Output != null && pPipe.Output.Count > 0 && pPipe.Output[0].ContainsKey(sY))
                        {
                            dVal2 = pPipe.Output[0][sY];
                            bVal2 = true;
                        }
                        else
                        {
                            Dictionary<string, double> pMSXResult = pPipe.GetMSXResults();
                            if (pMSXResult != null && pMSXResult.ContainsKey(sY))
                            {
                                dVal2 = pMSXResult[sY];
                                bVal2 = true;
                            }
                        }

                        if (bVal1 == true && bVal2 == true)
                            pDataList.Add(new TSPoint() { X = dVal1, Y = dVal2 });
                    }
                }
            }
            else
            {
                List<CyneTra.Core.SWMM.Junction> junctionList = null;
                List<CyneTra.Core.SWMM.Conduit> conduitList = null;
                List<CyneTra.Core.SWMM.Subcatchment> subList = null;
                if (m_nAssetType == (int)CyneTra.Core.Common.SewerAssetType.SewerJunction)
                {
                    junctionList = m_pAssetList as List<CyneTra.Core.SWMM.Junction>;
                    nCount = junctionList.Count;

                    foreach (CyneTra.Core.SWMM.Junction pJunction in junctionList)
                    {
                        // Sewer assets have no MSX fallback. Both names are read straight from the
                        // first output row, so each asset with output must carry both keys that
                        // Init took from the first asset.
                        if (pJunction.Output != null && pJunction.Output.Count > 0)
                        {
                            double dVal1 = 0;
                            double dVal2 = 0;

                            dVal1 = pJunction.Output[0][sX];
                            dVal2 = pJunction.Output[0][sY];

                            pDataList.Add(new TSPoint() { X = dVal1, Y = dVal2 });
                        }
                       
                    }
                }
                else if (m_nAssetType == (int)CyneTra.Core.Common.SewerAssetType.SewerConduit)
                {
                    conduitList = m_pAssetList as List<CyneTra.Core.SWMM.Conduit>;
                    nCount = conduitList.Count;

                    foreach (CyneTra.Core.SWMM.Conduit pConduit in conduitList)
                    {
                        if (pConduit.Output != null && pConduit.Output.Count > 0)
                        {
                            double dVal1 = 0;
                            double dVal2 = 0;

                            dVal1 = pConduit.Output[0][sX];
                            dVal2 = pConduit.Output[0][sY];

                            pDataList.Add(new TSPoint() { X = dVal1, Y = dVal2 });
                        }
                    }
                }
                else if (m_nAssetType == (int)CyneTra.Core.Common.SewerAssetType.SewerSubcatchment)
                {
                    subList = m_pAssetList as List<CyneTra.Core.SWMM.Subcatchment>;
                    nCount = subList.Count;

                    foreach (CyneTra.Core.SWMM.Subcatchment pSub in subList)
                    {
                        if (pSub.Output != null && pSub.Output.Count > 0)
                        {
                            double dVal1 = 0;
                            double dVal2 = 0;

                            dVal1 = pSub.Output[0][sX];
                            dVal2 = pSub.Output[0][sY];

                            pDataList.Add(new TSPoint() { X = dVal1, Y = dVal2 });
                        }
                    }
                }
            }

            
            // This tests the number of assets, not the number of points collected.
            if (nCount < 1)
                return false;

            return true;
        }
        /// <summary>
        /// Flattens a tree in pre-order. A root with child A, where A has child B, yields [root, A,
        /// B].
        /// </summary>
        private List<System.Windows.Forms.TreeNode> GetAllNodes(System.Windows.Forms.TreeNode root)
        {
            List<System.Windows.Forms.TreeNode> nodes = new List<System.Windows.Forms.TreeNode>();
            nodes.Add(root);

            foreach (System.Windows.Forms.TreeNode child in root.Nodes)
            {
                nodes.AddRange(GetAllNodes(child));
            }

            return nodes;
        }      
        /// <summary>
        /// Rebuilds the chart from the current combo texts on every call. If points or the asset
        /// registration info cannot be obtained, the method returns before touching the chart and
        /// the previous plot stays.
        /// </summary>
        private void RefreshChart()
        {
            List<TSPoint> pDataList = new List<TSPoint>();
            
            if (GetDatapoints(cmbX.Text, cmbY.Text, ref pDataList) == false)
                return;

            {                                
                // The unit metadata lives in the asset registration info, so without it no axis
                // titles can be built.
                CyneTra.Core.Info.AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

                if (pAssetRegInfo == null)
                    return;
                
                String sUnit = "";

                // The X unit label depends on the selected quantity name and the asset type. Water
                // passes both flow and pressure units; sewer passes the flow unit and whether the
                // asset type is a node.
                if(m_bIsWater)
                    sUnit = WaterModelInfo.GetUnitLabel((FlowUnit)m_nFlowUnit, (PressureUnit)m_nPressureUnit, cmbX.Text, null, pAssetRegInfo.WaterUnitInfos, m_nAssetType);
                else
                    sUnit = CyneTra.Core.SWMM.SWMMModelInfo.GetUnitLabel((CyneTra.Core.SWMM.SWMMFlowUnit)m_nFlowUnit, cmbX.Text, null, "", pAssetRegInfo.SWMMUnitInfos, pAssetRegInfo.IsNode(m_nAssetType));


                String sUnit2 = "";
                if (m_bIsWater)
                    sUnit2 = WaterModelInfo.GetUnitLabel((FlowUnit)m_nFlowUnit, (PressureUnit)m_nPressureUnit, cmbY.Text, null, pAssetRegInfo.WaterUnitInfos, m_nAssetType);
                else
                    sUnit2 = CyneTra.Core.SWMM.SWMMModelInfo.GetUnitLabel((CyneTra.Core.SWMM.SWMMFlowUnit)m_nFlowUnit, cmbY.Text, null, "", pAssetRegInfo.SWMMUnitInfos, pAssetRegInfo.IsNode(m_nAssetType));


                // Clearing first keeps exactly one series on the chart across redraws.
                chart.Series.Clear();
                DevExpress.XtraCharts.Series series1 = new DevExpress.XtraCharts.Series(cmbX.Text + " - Scatter", DevExpress.XtraCharts.ViewType.Point);
                series1.DataSource = pDataList;

                chart.Series.Add(series1);
                // Both scales are numeric. The member names "X" and "Y" must match TSPoint's
                // property names for the data binding to find the values.
                series1.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                series1.ArgumentDataMember = "X";
                series1.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;                
                series1.ValueDataMembers.AddRange(new string[] { "Y" });
                
                // The cast to XYDiagram is done after the point series has been added to the
                // chart.
                DevExpress.XtraCharts.XYDiagram xyDiagram = (DevExpress.XtraCharts.XYDiagram)chart.Diagram;
                xyDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                xyDiagram.AxisY.Title.Alignment = StringAlignment.Center;                
                // A unit is appended only when one was found. For example, Y text "Flow" with unit
                // label "L/s" gives "Flow (L/s)", and with no unit the title is just "Flow".
                xyDiagram.AxisY.Title.Text = cmbY.Text + (string.IsNullOrEmpty(sUnit2) ? "" : " (" + sUnit2 + ")");

                xyDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                xyDiagram.AxisX.Title.Alignment = StringAlignment.Center;
                xyDiagram.AxisX.Title.Text = cmbX.Text + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                                                
                // Only the X range is set to automatic; the Y range is left as the diagram has it.
                xyDiagram.AxisX.WholeRange.Auto = true;
                chart.Legend.Visibility = DevExpress.Utils.DefaultBoolean.False;
            }             
        }
        #region Events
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
        /// Every axis change redraws the whole chart.
        /// </summary>
        private void cmbX_SelectedIndexChanged(object sender, EventArgs e)
        {            
            RefreshChart();
        }
        
        private void cmbY_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Nodes drawn in the system gray text color count as disabled, so they cannot be selected.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        /// <summary>
        /// Checking is blocked for the same gray nodes.
        /// </summary>
        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }
        /// <summary>
        /// Gray nodes are ignored here too, so a check change on them does not trigger a redraw.
        /// </summary>
        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                return;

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

        #endregion
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Fixes the Y axis to the range rMin to rMax with zero side margins, so points can sit on
        /// the ends of the axis. Does nothing if the chart's diagram is not an XYDiagram.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {            
			DevExpress.XtraCharts.XYDiagram pDiagram = chart.Diagram as DevExpress.XtraCharts.XYDiagram;
            if (null == pDiagram)
                return; 

            pDiagram.AxisY.WholeRange.MaxValue = rMax;
            pDiagram.AxisY.WholeRange.MinValue = rMin;
            pDiagram.AxisY.WholeRange.SideMarginsValue = 0;            
		}
    }
}
