/*
 * Charts surge time series for several assets of one type, one line per asset, and lets the user
 * choose which output parameter to plot. Load reads each asset's results into m_pOutputs and keeps
 * the matching ID at the same index in m_pAssetIDs. RefreshChart rebuilds every series from those
 * two lists whenever the parameter changes. Both InitAsync overloads and the workspace refresh go
 * through Load, and each redraw raises WorkspacePresentationChanged. CaptureWorkspaceGraphInfo
 * stores the asset type, asset list and parameter, which InitAsync(GraphInfo) reads back.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using DevExpress.XtraCharts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Surge
{
    /// <summary>
    /// Surge results of several assets of one type in one chart, one series per asset: the
    /// assets selected on the map, or the asset list of a saved graph.
    /// </summary>
    public class frmSurgeGraphMultiple : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable
    {
        private readonly Panel panel1 = new Panel();
        private readonly Label lblParameter = new Label();
        private readonly ComboBox cmbParameter = new ComboBox();
        private readonly ChartControl chart = new ChartControl();

        private WaterAssetType m_nAssetType = WaterAssetType.Junction;
        private string m_sScenario = "";
        /// <summary>
        /// Parallel lists. Entry i of m_pAssetIDs names the asset whose series is m_pOutputs[i].
        /// Each series is a list of timesteps, and each timestep maps a parameter name to its
        /// value.
        /// </summary>
        private readonly List<string> m_pAssetIDs = new List<string>();
        private readonly List<List<Dictionary<string, float>>> m_pOutputs = new List<List<Dictionary<string, float>>>();
        /// <summary>
        /// A single start time and step are shared by all series. They come from the last asset
        /// loaded, and RefreshChart places step j at start plus j times step for every asset.
        /// </summary>
        private double m_rStartTime;
        private double m_rTimeStep = 1;

        public frmSurgeGraphMultiple()
        {
            Text = "Surge Multiple Graph";
            Size = new Size(900, 560);
            lblParameter.Text = "Parameter:";
            lblParameter.AutoSize = true;
            lblParameter.Location = new Point(8, 10);
            cmbParameter.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbParameter.Location = new Point(80, 6);
            cmbParameter.Width = 200;
            // Changing the parameter redraws the chart. Setting SelectedIndex inside Load can also
            // fire this handler before Load's own RefreshChart call.
            cmbParameter.SelectedIndexChanged += (sender, e) => RefreshChart();
            panel1.Dock = DockStyle.Top;
            panel1.Height = 34;
            panel1.Controls.Add(lblParameter);
            panel1.Controls.Add(cmbParameter);
            chart.Dock = DockStyle.Fill;
            // The fill control is added before the top-docked panel. WinForms docks controls in
            // reverse z-order, so the panel takes the top strip and the chart fills the rest.
            Controls.Add(chart);
            Controls.Add(panel1);
        }

        /// <summary>
        /// Takes the assets selected on the map, from the first asset type (Junction to Pipe) that
        /// has a selection. False when nothing is selected or no selected asset has surge results.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            // Without an asset registry nothing can be mapped to layers, so the method returns
            // false at once.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            for (WaterAssetType nType = WaterAssetType.Junction; nType <= WaterAssetType.Pipe; nType++)
            {
                var pLayer = AssetModule.GetAssetLayer((int)nType);
                if (pLayer == null) continue;
                List<string> pIDs = await LayerWrapper.GetSelectionIDList(pLayer, pRegInfo.LayerMappingInfo((int)nType).IDField);
                // The first type with a non-empty selection returns Load's result directly. A type
                // whose selected assets have no surge results therefore returns false without
                // trying the later types. Types whose layer is missing are skipped.
                if (pIDs != null && pIDs.Count > 0)
                    return Load(nType, pIDs, "");
            }
            return false;
        }

        /// <summary>Reopens a saved surge multiple graph: its asset type, assets and parameter.</summary>
        public Task<bool> InitAsync(GraphInfo pGraphInfo)
        {
            if (pGraphInfo?.AssetList == null || pGraphInfo.AssetList.Count < 1)
                return Task.FromResult(false);
            // The saved AssetType integer is cast back to the enum. The saved Parameter selects
            // its combo entry when that entry still exists.
            return Task.FromResult(Load((WaterAssetType)pGraphInfo.AssetType, pGraphInfo.AssetList, pGraphInfo.Parameter));
        }

        /// <summary>
        /// Rebuilds both lists from scratch, so it also serves as the refresh path. At most
        /// GraphMaxAsset assets are read, and at least one even when that setting is zero or
        /// negative. Assets that are inactive, missing from the model or without output are skipped
        /// silently. The method fails only when none remain or when the first output has no
        /// parameter other than Status.
        /// </summary>
        private bool Load(WaterAssetType nAssetType, List<string> pAssetIDs, string sParameter)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pRegInfo == null || pModelInfo == null) return false;

            m_nAssetType = nAssetType;
            // An empty active scenario falls back to Base. The same name is passed to the output
            // reader and shown in every series label.
            m_sScenario = string.IsNullOrEmpty(pRegInfo.ActiveScenario) ? "Base" : pRegInfo.ActiveScenario;
            FlowUnit nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            PressureUnit nPressureUnit = ModelService.GetInstance().GetPressureUnit();
            m_pAssetIDs.Clear();
            m_pOutputs.Clear();
            foreach (string sID in pAssetIDs.Take(Math.Max(1, pRegInfo.GraphMaxAsset)))
            {
                if (!TryGetAsset(pModelInfo, nAssetType, sID, out float rDiameter, out float rElevation))
                    continue;
                // Fresh defaults are set for each asset, and the reader overwrites them through
                // ref.
                double rTimeStep = 1, rStartTime = 0;
                var pOutput = SurgeUtl.ReadSurgeOutputTSData(m_sScenario, (int)nAssetType, sID, rDiameter, rElevation, ref rTimeStep, ref rStartTime,
                    nFlowUnit, nPressureUnit, pRegInfo.FlowPrecision, 2);
                if (pOutput == null || pOutput.Count < 1)
                    continue;
                // Each successful asset overwrites the shared start and step, so the last asset
                // read decides the time axis for all series.
                m_rTimeStep = rTimeStep;
                m_rStartTime = rStartTime;
                m_pAssetIDs.Add(sID);
                m_pOutputs.Add(pOutput);
            }
            if (m_pOutputs.Count < 1)
                return false;

            cmbParameter.Items.Clear();
            // Parameter names come from the first timestep of the first asset only. Another asset
            // that lacks one of these keys just draws fewer points.
            foreach (string sKey in m_pOutputs[0][0].Keys)
            {
                // Status is left out of the choices, so it is never plotted.
                if (sKey != "Status") cmbParameter.Items.Add(sKey);
            }
            if (cmbParameter.Items.Count < 1)
                return false;
            // A saved name is looked up first. The stored per-type default is used only when no
            // name was given at all. A saved name that no longer exists, or a missing default,
            // gives -1, and Math.Max then selects the first entry.
            int nIndex = string.IsNullOrEmpty(sParameter) ? -1 : cmbParameter.Items.IndexOf(sParameter);
            if (nIndex < 0 && string.IsNullOrEmpty(sParameter))
                nIndex = cmbParameter.Items.IndexOf(pRegInfo.GetActiveSurgeGraphParameter((int)nAssetType) ?? "");
            cmbParameter.SelectedIndex = Math.Max(0, nIndex);
            Text = "Surge Multiple Graph - " + nAssetType.ToString();
            RefreshChart();
            return true;
        }

        /// <summary>Active assets only; pipes and valves give their diameter, nodes their elevation.</summary>
        private static bool TryGetAsset(WaterModelInfo pModelInfo, WaterAssetType nAssetType, string sID, out float rDiameter, out float rElevation)
        {
            // Both outputs start at 0, so a pump or a failed lookup reports zero diameter and zero
            // elevation.
            rDiameter = 0;
            rElevation = 0;
            switch (nAssetType)
            {
                case WaterAssetType.Junction:
                    var pJunction = pModelInfo.Junctions?.FirstOrDefault(p => p.AssetId == sID);
                    if (pJunction == null || !pJunction.Active) return false;
                    rElevation = pJunction.Elevation;
                    return true;
                case WaterAssetType.Tank:
                    var pTank = pModelInfo.Tanks?.FirstOrDefault(p => p.AssetId == sID);
                    if (pTank == null || !pTank.Active) return false;
                    rElevation = pTank.Elevation;
                    return true;
                case WaterAssetType.Reservoir:
                    var pReservoir = pModelInfo.Reservoirs?.FirstOrDefault(p => p.AssetId == sID);
                    if (pReservoir == null || !pReservoir.Active) return false;
                    rElevation = pReservoir.Elevation;
                    return true;
                case WaterAssetType.Pump:
                    var pPump = pModelInfo.Pumps?.FirstOrDefault(p => p.AssetId == sID);
                    return pPump != null && pPump.Active;
                case WaterAssetType.Valve:
                    var pValve = pModelInfo.Valves?.FirstOrDefault(p => p.AssetId == sID);
                    if (pValve == null || !pValve.Active) return false;
                    rDiameter = pValve.Diameter == null ? 0 : (float)pValve.Diameter;
                    return true;
                case WaterAssetType.Pipe:
                    var pPipe = pModelInfo.Pipes?.FirstOrDefault(p => p.AssetId == sID);
                    if (pPipe == null || !pPipe.Active) return false;
                    rDiameter = pPipe.Diameter;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clears and rebuilds all series from the stored outputs without reading any data again.
        /// Timesteps that lack the chosen parameter are skipped, but X still uses the step index j,
        /// so later points keep their true time. Example: start 0, step 0.5 and j = 4 give X = 2.0
        /// seconds.
        /// </summary>
        private void RefreshChart()
        {
            chart.Series.Clear();
            string sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;
            for (int i = 0; i < m_pOutputs.Count; i++)
            {
                var pPoints = new List<TSPoint>();
                for (int j = 0; j < m_pOutputs[i].Count; j++)
                {
                    if (m_pOutputs[i][j].TryGetValue(sParameter, out float rValue))
                        pPoints.Add(new TSPoint { X = m_rStartTime + j * m_rTimeStep, Y = rValue });
                }
                // The series label is the asset ID followed by the scenario in brackets, so two
                // assets with the same ID cannot be told apart by label alone.
                Series pSeries = new Series(m_pAssetIDs[i] + " (" + m_sScenario + ")", ViewType.ScatterLine);
                pSeries.DataSource = pPoints;
                pSeries.ArgumentScaleType = ScaleType.Numerical;
                pSeries.ArgumentDataMember = "X";
                pSeries.ValueScaleType = ScaleType.Numerical;
                pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                chart.Series.Add(pSeries);
            }
            // Axis titles are set only when the chart's diagram is an XYDiagram. The Y title
            // follows the chosen parameter.
            if (chart.Diagram is XYDiagram pDiagram)
            {
                pDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                pDiagram.AxisX.Title.Text = "Time (seconds)";
                pDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                pDiagram.AxisY.Title.Text = sParameter;
            }
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stores the type, a copy of the asset list and the current parameter. Only assets that
        /// produced output are saved, because m_pAssetIDs holds only those.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo()
        {
            return new GraphInfo
            {
                GraphType = GraphType.SurgeMultiple,
                AssetType = (int)m_nAssetType,
                AssetList = new List<string>(m_pAssetIDs),
                Parameter = cmbParameter.Text
            };
        }

        Form IGraphWorkspaceDocument.WorkspaceForm => this;

        /// <summary>
        /// Example: three junction series with parameter P selected give 'Surge - Junction (3) —
        /// P'.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption => "Surge - " + m_nAssetType.ToString() + " (" + m_pAssetIDs.Count + ") — " + cmbParameter.Text;

        string IGraphWorkspaceDocument.WorkspaceTabTooltip => "Surge Multiple Graph - " + string.Join(", ", m_pAssetIDs);

        public event EventHandler WorkspacePresentationChanged;

        /// <summary>
        /// Hiding the parameter panel gives the chart the whole form. PerformLayout applies the new
        /// docking at once.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            panel1.Visible = visible;
            PerformLayout();
        }

        void IGraphWorkspaceDocument.OnWorkspaceActivated()
        {
            Focus();
        }

        Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            string sParameter = cmbParameter.Text;
            // The ID list is copied because Load clears m_pAssetIDs before it walks its argument.
            // Passing the field itself would leave nothing to load. Load's result is not checked,
            // so a failed reload leaves the chart as Load left it.
            Load(m_nAssetType, new List<string>(m_pAssetIDs), sParameter);
            return Task.CompletedTask;
        }

        void IGraphWorkspaceDocument.OnWorkspaceClosing()
        {
        }
    }
}
