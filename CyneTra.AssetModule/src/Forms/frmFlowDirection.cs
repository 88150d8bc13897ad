#nullable disable
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SubcatchmentTool
{
    /// <summary>
    /// Second step of the catchment delineation (after Fill Sinks): runs the Flow Direction tool
    /// on the filled elevation raster of the active map, adds the output raster to the map and
    /// remembers the chosen layer and output name in the shared SubcatchmentToolInfo.
    /// frmFlowAccumulation is the next step, the same dialog on the flow direction raster.
    /// </summary>
    internal partial class frmFlowDirection : Form
    {
        protected SubcatchmentToolInfo m_pSubcatchToolInfo = null;

        public frmFlowDirection()
        {
            InitializeComponent();
        }

        /// <summary>The geoprocessing tool this step runs, and its name in the messages.</summary>
        protected virtual string ToolName => "FlowDirection_sa";
        protected virtual string StepName => "Flow Direction";
        protected virtual string Description => "Creates a raster of flow direction from each cell to its steepest downslope neighbor, from the filled elevation raster.";
        protected virtual string InputName => "Filled elevation layer";

        /// <summary>The step's input layer and output name in the shared settings.</summary>
        protected virtual string InputLayer { get => m_pSubcatchToolInfo.FilledLyr; set => m_pSubcatchToolInfo.FilledLyr = value; }
        protected virtual string OutputName { get => m_pSubcatchToolInfo.OutputFlowDirection; set => m_pSubcatchToolInfo.OutputFlowDirection = value; }

        /// <summary>False when there is no asset registration info, so the caller does not show the dialog.</summary>
        public bool Init()
        {
            AssetRegInfo pAssetInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetInfo == null) return false;
            if (pAssetInfo.SubcatchToolInfo == null) pAssetInfo.SubcatchToolInfo = new SubcatchmentToolInfo();
            m_pSubcatchToolInfo = pAssetInfo.SubcatchToolInfo;

            Text = StepName;
            label1.Text = InputName + ":";
            txtDescription.Text = Description;
            PopulateRasterCombo();
            if (!string.IsNullOrEmpty(InputLayer)) WinControl.SelectComboItem(cmbInput, InputLayer);
            txtOutput.Text = OutputName;
            return true;
        }

        private void PopulateRasterCombo()
        {
            var pRasterLayerList = MapView.Active?.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();
            if (pRasterLayerList == null) return;

            cmbInput.Items.Clear();
            foreach (RasterLayer pLayer in pRasterLayerList)
                cmbInput.Items.Add(pLayer.Name);
            if (cmbInput.Items.Count > 0) cmbInput.SelectedIndex = 0;
        }

        private bool SaveData()
        {
            if (string.IsNullOrWhiteSpace(cmbInput.Text))
            {
                ShowError(InputName + " can not be empty.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtOutput.Text))
            {
                ShowError("Please specify an output layer.");
                return false;
            }
            InputLayer = cmbInput.Text;
            OutputName = txtOutput.Text;
            return true;
        }

        protected void ShowError(string sMessage)
        {
            lblOK.Visible = false;
            lblError.Text = sMessage;
            lblError.Visible = true;
        }

        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            lblOK.Visible = false;
            lblError.Visible = false;
            try
            {
                var pRasterLayer = MapView.Active?.Map.FindLayers(InputLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer == null)
                {
                    ShowError("Could not locate the input layer.");
                    return;
                }

                string sInputRaster = await LayerWrapper.GetDatasource(pRasterLayer);
                if (string.IsNullOrEmpty(sInputRaster))
                {
                    ShowError("Could not locate the datasource of the input layer.");
                    return;
                }

                string sMessage = await RunAsync(sInputRaster, GetOutputPath(OutputName));
                if (sMessage == null) return;
                lblOK.Text = sMessage;
                lblOK.Visible = true;
            }
            catch (Exception ex)
            {
                ShowError(StepName + " failed.");
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>A raster in the project's geoprocessing folder, as a .tif file.</summary>
        protected static string GetOutputPath(string sName)
        {
            string sOutputPath = Path.Combine(AssetService.GetInstance().GetGPFilePath(), sName);
            if (sOutputPath.ToUpper().IndexOf(".TIF") < 0) sOutputPath += ".tif";
            return sOutputPath;
        }

        /// <summary>Runs the step's tool and adds its output to the map; the message to show, or null after a failure.</summary>
        protected virtual async Task<string> RunAsync(string sInputRaster, string sOutputPath)
        {
            if (!await RunToolAsync(ToolName, Geoprocessing.MakeValueArray(sInputRaster, sOutputPath))) return null;
            if (!await LayerWrapper.AddRasterLayerAsync(sOutputPath))
            {
                ShowError("Failed to add output layer.");
                return null;
            }
            return StepName + " ran successfully.";
        }

        /// <summary>Runs one geoprocessing tool; on failure shows the error and the tool's messages.</summary>
        protected async Task<bool> RunToolAsync(string sTool, IReadOnlyList<string> parameters)
        {
            IGPResult results = await Geoprocessing.ExecuteToolAsync(sTool, parameters, null,
                                new CancellationTokenSource().Token, (eventName, o) => { }, GPExecuteToolFlags.None);
            if (!results.IsFailed) return true;
            ShowError(StepName + " failed.");
            ServiceModule.ShowMsg("Failed to run " + sTool + ". Error " + results.ErrorCode, MessageCategory.Error);
            foreach (var message in results.Messages ?? Enumerable.Empty<IGPMessage>())
                ServiceModule.ShowMsg(message.Text, MessageCategory.Error);
            return false;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            Close();
        }
    }
}
