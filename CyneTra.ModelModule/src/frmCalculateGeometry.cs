/*
 * Dialog that recomputes pipe lengths and, for non-water registries, subcatchment areas in the
 * in-memory model from feature geometry in the map. Init stores the registry info, sets the
 * checkbox defaults and shows the length and area scale factors. Calculate writes the factors back
 * to the registry, then starts CalculateLength, CalculateArea or both. Each routine reads features
 * from a layer, or from its selection, on the ArcGIS QueuedTask and matches each feature by asset
 * ID to a model element. It then overwrites that element's Length or Area and marks the digital
 * twin dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.AssetModule;

namespace CyneTra.ModelModule
{
    internal partial class frmCalculateGeometry : Form
    {
        /// <summary>
        /// Default taken from the asset service; Init replaces it with the caller's object.
        /// </summary>
        private AssetRegInfo m_pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
        private string m_sTraceStopNode = "";

        private ArcGIS.Core.Data.Raster.Raster m_pRaster = null;
        private double m_rRasterWidth = 0;
        private double m_rRasterHeight = 0;

        public frmCalculateGeometry()
        {
            InitializeComponent();
        }

        public bool Init(AssetRegInfo pRegInfo)
        {
            m_pRegInfo = pRegInfo;

            if (InitControls() == false) return false;

            return ReadData();
        }
        private bool InitControls()
        {
            chkCalcaulateLength.Checked = true;
            // Area applies only to SWMM subcatchments, so the area checkbox, label and factor are
            // disabled for water registries.
            chkCalculateArea.Enabled = m_pRegInfo.IsWater() == false;
            lblAreaScaling.Enabled = m_pRegInfo.IsWater() == false;
            txtAreaFactor.Enabled = m_pRegInfo.IsWater() == false;
            
            return true;
        }
        private bool ReadData()
        {
            txtLengthFactor.Text = m_pRegInfo.LengthScale.ToString();
            txtAreaFactor.Text = m_pRegInfo.AreaScale.ToString();
            return true;
        }
        private bool SaveData()
        {
            // Unparsable or empty text is stored as the default 0.
            m_pRegInfo.LengthScale = StringHandling.Str2Dbl(txtLengthFactor.Text, 0);
            m_pRegInfo.AreaScale = StringHandling.Str2Dbl(txtAreaFactor.Text, 0);

            return true;
        }
        /// <summary>
        /// Declared async void, so callers cannot await it. Any exception raised inside is caught
        /// below and shown as a message instead.
        /// </summary>
        private async void CalculateLength()
        {
            try
            {
                ArcGIS.Desktop.Mapping.FeatureLayer pLayer = AssetModule.AssetModule.GetPipeLayer();
                if (pLayer == null)
                {
                    Application.ServiceModule.ShowMsg("Could not find pipe layer.", CyneTra.Core.Common.MessageCategory.Error);
                    return;
                }

                WaterModelInfo pWaterModelInfo = null;
                var pPipeDict = new Dictionary<string, Pipe>();
                CyneTra.Core.SWMM.SWMMModelInfo pSWMMModelInfo = null;
                var pConduitDict = new Dictionary<string, CyneTra.Core.SWMM.Conduit>();

                // The model is chosen by registry type. Each branch builds a dictionary keyed by
                // asset ID and stops early when the model has no pipes or conduits.
                if (m_pRegInfo.IsWater())
                {
                    pWaterModelInfo = Application.ModelService.GetInstance().ModelInfo;
                    if (pWaterModelInfo == null || pWaterModelInfo.Pipes == null || pWaterModelInfo.Pipes.Count < 1)
                    {
                        Application.ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error);
                        return;
                    }
                    pPipeDict = pWaterModelInfo.GetPipeDictionary();
                }
                else
                {
                    pSWMMModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                    if (pSWMMModelInfo == null || pSWMMModelInfo.Conduits == null || pSWMMModelInfo.Conduits.Count < 1)
                    {
                        Application.ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error);
                        return;
                    }
                    pConduitDict = pSWMMModelInfo.GetPipeDictionary();
                }

                // The ID field name comes from the asset service's registry, not from m_pRegInfo.
                string sIDField = Application.AssetService.GetInstance().AssetRegInfo.GetPipeAssetIDField();
                if (string.IsNullOrEmpty(sIDField)) return;

                // A negative index means the layer lacks the ID field. The method then returns
                // without any message.
                int nIDFldIndex = await LayerWrapper.FindFieldAsync(pLayer, sIDField);
                if (nIDFldIndex < 0) return;

                // Set only after the early returns, and cleared after the try/catch, so failures
                // also restore the cursor.
                this.UseWaitCursor = true;
                // see if we are limiting to selection:
                bool bUseSelection = chkSelection.Enabled && chkSelection.Checked;

                System.Collections.Generic.Dictionary<string, double> pSlopes = new Dictionary<string, double>();
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                {
                    ArcGIS.Core.Data.RowCursor pRowCursor = null;
                    if (bUseSelection)
                    {
                        ArcGIS.Core.Data.Selection pSelection = pLayer.GetSelection();
                        // This exits only the lambda. The completion message and dirty flag after
                        // the await still run.
                        if (pSelection == null || pSelection.GetCount() < 1) return;

                        pRowCursor = await LayerWrapper.Search(pSelection);
                    }
                    else
                    {
                        pRowCursor = await LayerWrapper.Search(pLayer);
                    }
                    if (pRowCursor == null) return;

                    while (pRowCursor.MoveNext())
                    {
                        var pFeature = (ArcGIS.Core.Data.Feature)pRowCursor.Current;

                        // The ID value is cast to string, and features with an empty ID are
                        // skipped.
                        string sId = (string)pFeature[nIDFldIndex];
                        if (string.IsNullOrEmpty(sId)) { continue; }

                        var pLine = pFeature.GetShape();
                        if (pLine == null || pLine.IsEmpty) continue;
                        if (m_pRegInfo.IsWater())
                        {
                            // Features whose ID is not in the model are skipped. Model pipes with
                            // no matching feature keep their previous length.
                            if (pPipeDict.ContainsKey(sId) == false) continue;
                            // Water pipes store length as float, while SWMM conduits (below) take
                            // the double directly.
                            pPipeDict[sId].Length = (float)GISTools.GetPipeLength(pLine, true);
                        }
                        else
                        {
                            if (pConduitDict.ContainsKey(sId) == false) continue;
                            pConduitDict[sId].Length = GISTools.GetPipeLength(pLine, true);
                        }
                    }
                });

                Application.ServiceModule.ShowMsg("Pipe length has been populated.", CyneTra.Core.Common.MessageCategory.Error);
                // The flag makes the rest of the application treat the model as changed.
                Application.AssetService.GetInstance().IsDigitalTwinDirty = true; // set dirty flag
               
            }
            catch (System.Exception ex)
            {
                Application.ServiceModule.ShowMsg(ex.Message, CyneTra.Core.Common.MessageCategory.Error);
            }
            this.UseWaitCursor = false;
        }
        private async void CalculateArea()
        {
            try
            {
                ArcGIS.Desktop.Mapping.FeatureLayer pLayer = AssetModule.AssetModule.GetSubcatchmentLayer();
                if (pLayer == null)
                {
                    Application.ServiceModule.ShowMsg("Could not find subcatchment layer.", CyneTra.Core.Common.MessageCategory.Error);
                    return;
                }

                CyneTra.Core.SWMM.SWMMModelInfo pSWMMModelInfo = null;
                var pSubcatchDict = new Dictionary<string, CyneTra.Core.SWMM.Subcatchment>();

                pSWMMModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null || pSWMMModelInfo.Conduits == null || pSWMMModelInfo.Conduits.Count < 1)
                {
                    Application.ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error);
                    return;
                }

                // Subcatchments are keyed by ID, the same way conduits are in CalculateLength.
                pSubcatchDict = pSWMMModelInfo.GetSubcatchmentDictionary();

                // The ID field comes from the subcatchment layer's mapping, not from the pipe
                // asset ID field.
                string sIDField = Application.AssetService.GetInstance().AssetRegInfo.GetSubcatchmentLayerMappingInfo().IDField;
                if (string.IsNullOrEmpty(sIDField)) return;

                int nIDFldIndex = await LayerWrapper.FindFieldAsync(pLayer, sIDField);
                if (nIDFldIndex < 0) return;

                this.UseWaitCursor = true;
                // see if we are limiting to selection:
                bool bUseSelection = chkSelection.Enabled && chkSelection.Checked;

                System.Collections.Generic.Dictionary<string, double> pSlopes = new Dictionary<string, double>();
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                {
                    ArcGIS.Core.Data.RowCursor pRowCursor = null;
                    if (bUseSelection)
                    {
                        ArcGIS.Core.Data.Selection pSelection = pLayer.GetSelection();
                        if (pSelection == null || pSelection.GetCount() < 1) return;

                        pRowCursor = await LayerWrapper.Search(pSelection);
                    }
                    else
                    {
                        pRowCursor = await LayerWrapper.Search(pLayer);
                    }
                    if (pRowCursor == null) return;

                    while (pRowCursor.MoveNext())
                    {
                        var pFeature = (ArcGIS.Core.Data.Feature)pRowCursor.Current;
                        string sId = (string)pFeature[nIDFldIndex];
                        if (string.IsNullOrEmpty(sId)) { continue; }

                        var pPolygon = pFeature.GetShape();
                        if (pPolygon == null || pPolygon.IsEmpty) continue;

                        // Unmatched IDs are skipped, leaving those subcatchments' areas unchanged.
                        if (pSubcatchDict.ContainsKey(sId) == false) continue;
                        pSubcatchDict[sId].Area = ModelWrapper.GetSubcatchArea(pPolygon, true);

                    }
                });

                Application.ServiceModule.ShowMsg("Subcatchment areas have been populated.", CyneTra.Core.Common.MessageCategory.Error);
                Application.AssetService.GetInstance().IsDigitalTwinDirty = true; // set dirty flag

            }
            catch (System.Exception ex)
            {
                Application.ServiceModule.ShowMsg(ex.Message, CyneTra.Core.Common.MessageCategory.Error);
            }
            this.UseWaitCursor = false;
        }
        #region Event Handlers
        /// <summary>
        /// At least one checkbox must be ticked. The factors are saved before either calculation
        /// starts. Neither call is awaited, so when both boxes are checked the area pass starts
        /// while the length pass is still awaiting. Each pass clears the wait cursor when it
        /// finishes.
        /// </summary>
        private async void btnCalculate_Click(object sender, EventArgs e)
        {
            if (chkCalcaulateLength.Checked == false && chkCalculateArea.Checked == false)
            {
                Application.ServiceModule.ShowMsg("Either Calculate Length or Calcualte Area need to be selected.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }
            // SaveData currently always returns true, so the calculations always follow.
            if (SaveData() == false) return;

            if (chkCalcaulateLength.Checked)
                CalculateLength();

            if (chkCalculateArea.Checked)
                CalculateArea();
        }
        #endregion
    }
}
