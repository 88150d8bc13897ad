/*
 * Computes invert elevations for the junctions and dividers of the SWMM model held by the model
 * service, then marks the digital twin dirty. InitAsync fills the controls with defaults and then
 * overwrites them with the options stored in the registry info object; the calculate button writes
 * them back first through SaveData. The calculation works in one of two ways. It can collect one
 * slope per conduit and walk upstream recursively from outfalls or a chosen node, adding length
 * times slope plus a drop at each step. Or it can set each junction to the lowest offset of its
 * connected pipes. A raster layer, loaded into shared fields before the walk, can supply rim
 * elevations, and a second button zeroes inverts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data.Raster;
using System.Windows.Forms;
using ArcGIS.Core.Geometry;
using System.Linq.Expressions;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.AssetModule;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Dialog whose controls are the only input to the calculation. The option radio buttons and
    /// checkboxes are read directly inside the worker-thread lambdas and inside
    /// AssignJunctionInvert, so their state at click time decides every branch.
    /// </summary>
    internal class frmCalculateInvert : System.Windows.Forms.Form
    {
        #region "Class constructor/destructor"
        /// <summary>
        /// Constructor
        /// </summary>
        public frmCalculateInvert()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Holds the persisted invert options. InitAsync replaces this default instance with the
        /// one passed in, and ReadData and SaveData map it to and from the controls.
        /// </summary>
        Core.Info.AssetRegInfo m_pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
        /// <summary>
        /// Node at which the upstream walk stops. It is set from the between-nodes result just
        /// before each walk and is empty in the other modes.
        /// </summary>
        string m_sTraceStopNode = "";
        /// <summary>
        /// Loaded only when rim elevation assignment is checked, and reset to null at the start of
        /// every calculation. Width and height are read from the same raster and passed along with
        /// it to every elevation lookup.
        /// </summary>
        ArcGIS.Core.Data.Raster.Raster m_pRaster = null;
        double m_rRasterWidth = 0;
        double m_rRasterHeight = 0;


        /// <summary>
        /// Order matters: InitControlsAsync sets defaults and fills the combos first, so ReadData
        /// can then select stored items and override the defaults. Returns false without reading
        /// settings when the slope fields cannot be listed, which happens when there is no active
        /// map or no conduit layer.
        /// </summary>
        public async Task<bool> InitAsync(CyneTra.Core.Info.AssetRegInfo pRegInfo)
        {
            m_pRegInfo = pRegInfo;
            if (!await InitControlsAsync()) return false;
            return ReadData();
        }

        private async Task<bool> InitControlsAsync()
        {
            // Default options. ReadData will replace them when stored option codes exist.
            optSlopeFld.Checked = true;
            optTraceOutfall.Checked = true;
            if (!await PopulateSlopeFields()) return false;
            PopulateElevationDataCombo();
            txtConstantSlope.Text = "0.001";

            // With no selected conduits the checkbox is both unchecked and disabled. The
            // calculation only honours the selection when the box is enabled, so a later selection
            // has no effect until the dialog is reopened.
            int nSelCount = (int)await AssetModule.AssetModule.GetSelectionCount(Core.Info.AssetIDType.Conduit);
            chkSelection.Checked = nSelCount > 0;
            chkSelection.Enabled = nSelCount > 0;
            if (nSelCount > 0) { chkSelection.Text = "Apply to selected conduits only (" + nSelCount.ToString() + " conduit(s)).";  }

            // The lowest-pipe-invert option is only offered when link offsets are absolute
            // elevations. The calculate handler re-checks this against the model's own option.
            var nLinkOffset = AssetModule.ModelWrapper.GetSWMMLinkOffset();
            chkConnectedPipeInvert.Enabled = nLinkOffset == Core.SWMM.LinkOffsets.Elevation;

            return true;
        }


        /// <summary>
        /// Lists every raster layer in the active map by name, including layers nested in groups
        /// because the flattened list is used. The chosen name is later resolved again with
        /// FindLayers, so two layers with the same name resolve to the first match.
        /// </summary>
        private void PopulateElevationDataCombo()
        {
            if (MapView.Active == null) return;
            var rasterLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();
            cmbElevationData.Items.Clear();
            foreach (var rasterLayer in rasterLayers)
            {
                cmbElevationData.Items.Add(rasterLayer.Name);
            }
            if (cmbElevationData.Items.Count > 0) cmbElevationData.SelectedIndex = 0;
        }

        /// <summary>
        /// Offers only fields of type Double as slope candidates. Returns false when there is no
        /// active map or no conduit layer, which makes InitAsync fail.
        /// </summary>
        private async Task<bool> PopulateSlopeFields()
        {
            if (MapView.Active == null) return false;

            cmbFlopeField.Items.Clear();
            var pLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pLayer == null)
            {
                Application.ServiceModule.ShowMsg("Could not find conduit layer.", Core.Common.MessageCategory.Warning);
                return false;
            }
            var oList = await AssetModule.LayerWrapper.GetFields(pLayer);

            foreach (var fld in oList)
            {
                if (fld.FieldType == FieldType.Double)
                {
                    cmbFlopeField.Items.Add(fld.Name);
                }
            }
            if (cmbFlopeField.Items.Count > 0) cmbFlopeField.SelectedIndex = 0;
            return true;
        }

        /// <summary>
        /// Option codes must match SaveData: slope option 1 is constant, 2 is between nodes, and
        /// any other value selects the slope field. Trace option 1 is a selected node, and any
        /// other value means outfalls.
        /// </summary>
        bool ReadData()
        {
            // A stored name is applied only when non-empty, so otherwise the first double field
            // chosen by PopulateSlopeFields stays selected.
            if (!string.IsNullOrEmpty(m_pRegInfo.PipeSlopeField)) AssetModule.WinControl.SelectComboItem(cmbFlopeField, m_pRegInfo.PipeSlopeField, "");
            txtConstantSlope.Text = m_pRegInfo.ConstantPipeSlope.ToString();
            txtStartNode.Text = m_pRegInfo.InvertSlopeFromID;
            txtEndNode.Text = m_pRegInfo.InvertSlopeToID;

            if (m_pRegInfo.InvertSlopeOption == 1) optConstantSlope.Checked = true;
            else if (m_pRegInfo.InvertSlopeOption == 2) optSlopeBetween.Checked = true;
            else optSlopeFld.Checked = true;

            txtTraceNode.Text = m_pRegInfo.InvertTraceID;
            if (m_pRegInfo.InvertTraceOption == 1) optTraceNode.Checked = true;
            else optTraceOutfall.Checked = true;

            // Same pattern for the raster combo: an empty stored name keeps the first raster layer
            // selected.
            if (!string.IsNullOrEmpty(m_pRegInfo.ElevationLayer)) AssetModule.WinControl.SelectComboItem(cmbElevationData, m_pRegInfo.ElevationLayer, "");
            chkAssignRimElevation.Checked = m_pRegInfo.InvertCalculateRimElv;
            chkOverwrite.Checked= m_pRegInfo.InvertCalculateOverwrite;
            txtInvertDrop.Text = m_pRegInfo.InvertDrop.ToString();
            chkConnectedPipeInvert.Checked = m_pRegInfo.InvertCalculateLowestPipeInvert;
            return true;
        }

        /// <summary>
        /// Writes every control back into m_pRegInfo and always returns true. It runs before
        /// validation in the calculate handler, so options persist even when the calculation is
        /// then refused.
        /// </summary>
        private bool SaveData() 
        {
            m_pRegInfo.PipeSlopeField = cmbFlopeField.Text;
            // Text is parsed with Str2Dbl. The parsed constant slope and invert drop are what the
            // calculation reads later, not the text boxes.
            m_pRegInfo.ConstantPipeSlope = Core.Utl.StringHandling.Str2Dbl(txtConstantSlope.Text); 
            m_pRegInfo.InvertSlopeFromID = txtStartNode.Text;
            m_pRegInfo.InvertSlopeToID = txtEndNode.Text;

            if (optConstantSlope.Checked) m_pRegInfo.InvertSlopeOption = 1;
            else if (optSlopeBetween.Checked) m_pRegInfo.InvertSlopeOption = 2;
            else m_pRegInfo.InvertSlopeOption = 0;

            m_pRegInfo.InvertTraceID = txtTraceNode.Text;
            m_pRegInfo.InvertTraceOption = optTraceNode.Checked ? 1 : 0;
            m_pRegInfo.InvertDrop = Core.Utl.StringHandling.Str2Dbl(txtInvertDrop.Text);
            m_pRegInfo.ElevationLayer = cmbElevationData.Text;
            m_pRegInfo.InvertCalculateRimElv = chkAssignRimElevation.Checked;
            m_pRegInfo.InvertCalculateOverwrite = chkOverwrite.Checked;
            m_pRegInfo.InvertCalculateLowestPipeInvert = chkConnectedPipeInvert.Checked;
            return true;
        }

        /// <summary>
        /// Depth-first upstream walk from sToID. For each link whose to-node is sToID, it derives
        /// the from-node invert, stores it through AssignJunctionInvert, then recurses from that
        /// node. Conduits add length times slope plus the drop: to-invert 10.00, length 50, slope
        /// 0.002 and drop 0.05 give 10.00 + 0.10 + 0.05 = 10.15. Pumps, orifices, weirs and outlets
        /// carry the to-invert unchanged unless the from-node is a storage. The shared visited list
        /// means each node is assigned once, by whichever branch reaches it first.
        /// </summary>
        void CalculateUpstreamInvert(Core.SWMM.SWMMModelInfo pModelInfo, List<string> pVisitedList, string sToID, double rToInvert, Dictionary<string, double> pSlopes,
                                    double rInvertDrop = 0, bool bElevationOffset = false)
        {
            // An empty ID ends the branch before the stop-node test, so an empty stop node never
            // matches.
            if (string.IsNullOrEmpty(sToID)) return;
            // In between-nodes mode the walk ends at the far end of the measured path instead of
            // continuing upstream past it.
            if (m_sTraceStopNode == sToID) return;
            if (pModelInfo.Conduits != null)
            {
                var linkList = pModelInfo.Conduits.Where(p => p.ToNodeId == sToID); 
                if (linkList != null && linkList.Count() > 0)
                {
                    foreach (var link in linkList)
                    {
                        // A node already assigned from another branch is skipped, which also
                        // prevents endless recursion around loops.
                        if (pVisitedList.Contains(link.FromNodeId)) continue;
                        string sLinkId = link.AssetId;
                        // Conduits with no slope entry are skipped, along with everything
                        // reachable only through them. This covers conduits outside the selection
                        // and those without a matching layer row.
                        if (!pSlopes.ContainsKey(sLinkId)) continue; 
                        double rSlope = pSlopes[sLinkId];
                        double rInvert = rToInvert + link.Length * rSlope + rInvertDrop;
                        double rJunctionInvert = rInvert;
                        // When an existing non-zero elevation is kept, rJunctionInvert returns
                        // that stored value, and the assignment at the end of this iteration makes
                        // it the base for the next upstream step.
                        AssignJunctionInvert(pModelInfo, link.FromNodeId, rInvert, out rJunctionInvert);

                        // With elevation offsets the inlet is the computed invert and the outlet
                        // is the to-invert plus the drop, both rounded to two decimals: to-invert
                        // 10.00 with drop 0.05 gives an outlet offset of 10.05. In depth mode the
                        // inlet is 0 and the outlet is the drop itself. The inlet uses the
                        // computed value even when the junction kept its old invert.
                        if (bElevationOffset)
                        {
                            link.InletOffset = Math.Round(rInvert, 2);
                            link.OutletOffset = Math.Round(rToInvert + rInvertDrop, 2);
                        }
                        else
                        {
                            link.InletOffset = 0;
                            link.OutletOffset = rInvertDrop;
                        }

                        rInvert = rJunctionInvert;

                        // The node is marked visited before recursing, so any path that loops back
                        // to it stops at the visited check.
                        pVisitedList.Add(link.FromNodeId);
                        CalculateUpstreamInvert(pModelInfo, pVisitedList, link.FromNodeId, rInvert, pSlopes, rInvertDrop, bElevationOffset);
                    }
                }
            }
            if (pModelInfo.Pumps != null)
            {
                // Pumps have no length or slope, and their offsets are left untouched.
                var linkList = pModelInfo.Pumps.Where(p => p.ToNodeId == sToID);
                if (linkList != null && linkList.Count() > 0)
                {
                    foreach (var link in linkList)
                    {
                        if (pVisitedList.Contains(link.FromNodeId)) continue;
                        double rInvert = rToInvert;

                        if (pModelInfo.Storages != null)
                        {
                            // A storage's own elevation becomes the base for everything upstream
                            // of it. AssignJunctionInvert only edits junctions and dividers, so
                            // the storage itself is not changed.
                            var frm = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == link.FromNodeId);
                            if (frm != null) rInvert = frm.Elevation;
                        }

                        double rJunctionInvert = rInvert;
                        AssignJunctionInvert(pModelInfo, link.FromNodeId, rInvert, out rJunctionInvert);
                        rInvert = rJunctionInvert;

                        pVisitedList.Add(link.FromNodeId);
                        CalculateUpstreamInvert(pModelInfo, pVisitedList, link.FromNodeId, rInvert, pSlopes, rInvertDrop, bElevationOffset);
                    }
                }
            }
            if (pModelInfo.Orifices != null)
            {
                var linkList = pModelInfo.Orifices.Where(p => p.ToNodeId == sToID);
                if (linkList != null && linkList.Count() > 0)
                {
                    foreach (var link in linkList)
                    {
                        if (pVisitedList.Contains(link.FromNodeId)) continue;

                        double rInvert = rToInvert;
                        if (pModelInfo.Storages != null)
                        {
                            var frm = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == link.FromNodeId);
                            if (frm != null) rInvert = frm.Elevation;
                        }

                        double rJunctionInvert = rInvert;
                        AssignJunctionInvert(pModelInfo, link.FromNodeId, rInvert, out rJunctionInvert);
                        rInvert = rJunctionInvert;

                        pVisitedList.Add(link.FromNodeId);
                        CalculateUpstreamInvert(pModelInfo, pVisitedList, link.FromNodeId, rInvert, pSlopes, rInvertDrop, bElevationOffset);
                    }
                }
            }
            if (pModelInfo.Weirs != null)
            {
                var linkList = pModelInfo.Weirs.Where(p => p.ToNodeId == sToID);
                if (linkList != null && linkList.Count() > 0)
                {
                    foreach (var link in linkList)
                    {
                        if (pVisitedList.Contains(link.FromNodeId)) continue;

                        double rInvert = rToInvert;
                        if (pModelInfo.Storages != null)
                        {
                            var frm = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == link.FromNodeId);
                            if (frm != null) rInvert = frm.Elevation;
                        }

                        double rJunctionInvert = rInvert;
                        AssignJunctionInvert(pModelInfo, link.FromNodeId, rInvert, out rJunctionInvert);
                        rInvert = rJunctionInvert;

                        pVisitedList.Add(link.FromNodeId);
                        CalculateUpstreamInvert(pModelInfo, pVisitedList, link.FromNodeId,  rInvert, pSlopes, rInvertDrop, bElevationOffset);
                    }
                }
            }
            if (pModelInfo.Outlets != null)
            {
                var linkList = pModelInfo.Outlets.Where(p => p.ToNodeId == sToID);
                if (linkList != null && linkList.Count() > 0)
                {
                    foreach (var link in linkList)
                    {
                        if (pVisitedList.Contains(link.FromNodeId)) continue;

                        double rInvert = rToInvert;
                        if (pModelInfo.Storages != null)
                        {
                            var frm = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == link.FromNodeId);
                            if (frm != null) rInvert = frm.Elevation;
                        }

                        double rJunctionInvert = rInvert;
                        AssignJunctionInvert(pModelInfo, link.FromNodeId, rInvert, out rJunctionInvert);
                        rInvert = rJunctionInvert;

                        pVisitedList.Add(link.FromNodeId);
                        CalculateUpstreamInvert(pModelInfo, pVisitedList, link.FromNodeId,  rInvert, pSlopes, rInvertDrop, bElevationOffset);

                    }
                }
            }
        }

        /// <summary>
        /// Writes a computed invert into the junction or divider with ID sID and reports the invert
        /// the walk should continue from. rNewInvert starts as the input, so for nodes that are
        /// neither a junction nor a divider, such as storages, the computed value passes through
        /// unchanged. A stored elevation of 0 is treated as unset: a non-zero value is kept and
        /// returned unless overwrite is checked.
        /// </summary>
        void AssignJunctionInvert(Core.SWMM.SWMMModelInfo pModelInfo, string sID, double rInvert, out double rNewInvert)
        {
            rNewInvert = rInvert;
            if (string.IsNullOrEmpty(sID)) return; 
            if (pModelInfo.Junctions != null)
            {
                var pItem = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                if (pItem != null)
                {
                    if (!chkOverwrite.Checked && pItem.Elevation != 0)
                    {
                        rNewInvert = pItem.Elevation;
                    } else
                    {
                        // Stored value is rounded to two decimals, but the caller continues
                        // upstream with its unrounded value.
                        pItem.Elevation = Math.Round(rInvert, 2);

                        // The rim is sampled only when the invert is actually written, rim
                        // assignment is checked, and a raster was loaded. The current rim is
                        // passed as the last argument.
                        if (chkAssignRimElevation.Checked)
                        {
                            if (m_pRaster != null)
                            {
                                var pPt = MapPointBuilderEx.CreateMapPoint(pItem.X, pItem.Y);
                                double rElv = AssetModule.GISTools.GetPointElevation(m_pRaster, pPt, m_rRasterWidth, m_rRasterHeight, pItem.RimElv);
                                pItem.RimElv = rElv;
                            }
                        }
                    }

                    // Returning here means an ID found among junctions is never looked up among
                    // dividers.
                    return;
                }
            }

            if (pModelInfo.Dividers != null)
            {
                var pItem = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sID);
                if (pItem != null)
                {
                    // For dividers the rim is resampled before the overwrite test, so it is
                    // updated even when the existing invert is kept.
                    var pPt = MapPointBuilderEx.CreateMapPoint(pItem.X, pItem.Y);
                    double rElv = AssetModule.GISTools.GetPointElevation(m_pRaster, pPt, m_rRasterWidth, m_rRasterHeight, pItem.RimElv);
                    pItem.RimElv = rElv;
                    if (!chkOverwrite.Checked && pItem.Elevation != 0)
                    {
                        rNewInvert = pItem.Elevation;
                    } 
                    else pItem.Elevation = Math.Round(rInvert, 2);
                }
            }
        }

        /// <summary>
        /// Runs every validation before changing anything: slope field, conduit layer, model,
        /// offset mode, ID field, outfalls or slope field index, and the raster. Only then does it
        /// pick one of the two calculation branches. Model objects are edited in place, and the
        /// twin is marked dirty at the end.
        /// </summary>
        private async void btnCalculateInvert_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            // This check runs for every slope option, so a slope field name must be present even
            // in constant or between-nodes mode.
            string sSlopeField = cmbFlopeField.Text;
            if (string.IsNullOrEmpty(sSlopeField))
            {
                System.Windows.Forms.MessageBox.Show("Please select a slope field.", "Calcualte Invert");
                return;
            }

            try
            {
                var pLayer = AssetModule.AssetModule.GetPipeLayer();
                if (pLayer == null)
                {
                    Application.ServiceModule.ShowMsg("Could not find conduit layer.", Core.Common.MessageCategory.Warning);
                    return;
                }
                var pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    Application.ServiceModule.ShowMsg("The digital twin is empty.", Core.Common.MessageCategory.Warning);
                    return;
                }
                // Decides whether conduit offsets are absolute elevations or depths. It stays
                // false when the simulation or general options are missing.
                bool bElevationOffset = false;
                if (pModelInfo != null && pModelInfo.OptionSimulation != null && pModelInfo.OptionSimulation.OptionGeneral != null)
                    bElevationOffset = pModelInfo.OptionSimulation.OptionGeneral.LinkOffsets == Core.SWMM.LinkOffsets.Elevation;
                
                // The option counts only when it is both checked and enabled. Enabled reflects the
                // offset setting read at dialog start, while bElevationOffset reflects the model
                // now, and both must agree.
                bool bBasedOnLowestPipeInvert = chkConnectedPipeInvert.Checked && chkConnectedPipeInvert.Enabled;
                if (bBasedOnLowestPipeInvert && !bElevationOffset)
                {
                    Application.ServiceModule.ShowMsg("Cannot calculate junction inverts from pipe offset depths.", Core.Common.MessageCategory.Warning);
                    return;
                }

                // The ID field index is resolved once here and then used to read rows inside the
                // worker-thread lambdas.
                string sIDField = Application.AssetService.GetInstance().AssetRegInfo.GetPipeAssetIDField();
                if (string.IsNullOrEmpty(sIDField)) return;
                int nIDFldIndex = await AssetModule.LayerWrapper.FindFieldAsync(pLayer, sIDField);
                if (nIDFldIndex < 0) return;

                // Stays -1 unless the slope field option is chosen. In that case the row loop only
                // reads it under the same option.
                int nSlopeFldIndex = -1;
                if (!bBasedOnLowestPipeInvert)
                {
                    if (optTraceOutfall.Checked)
                    {
                        if (pModelInfo.Outfalls == null || pModelInfo.Outfalls.Count() == 0)
                        {
                            Application.ServiceModule.ShowMsg("Could not find any outfalls in the model.", Core.Common.MessageCategory.Warning);
                            return;
                        }
                    }
                    if (optSlopeFld.Checked) {
                        nSlopeFldIndex = await AssetModule.LayerWrapper.FindFieldAsync(pLayer, sSlopeField);
                        if (nSlopeFldIndex < 0) return;
                    }
                }
                
                // Reset each run so a raster from an earlier run is not reused when rim assignment
                // is now unchecked. The lowest-pipe branch relies on this, because it samples
                // whenever a raster is present.
                m_pRaster = null;
                if (chkAssignRimElevation.Checked)
                {
                    string sRasterLayer = cmbElevationData.Text;
                    if (string.IsNullOrWhiteSpace(sRasterLayer))
                    {
                        Application.ServiceModule.ShowMsg("Elevation layer is empty.", Core.Common.MessageCategory.Warning);
                        return;
                    }
                    var pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                    if (pRasterLayer != null)
                    {
                        // Getting the raster and its dimensions runs on QueuedTask, the ArcGIS Pro
                        // worker thread that these Core calls require.
                        await QueuedTask.Run(() =>
                        {
                            m_pRaster = pRasterLayer.GetRaster();
                            if (m_pRaster != null)
                            {
                                m_rRasterWidth = m_pRaster.GetWidth();
                                m_rRasterHeight = m_pRaster.GetHeight();
                            }
                        });
                    }
                    if (m_pRaster == null)
                    {
                        Application.ServiceModule.ShowMsg("Elevation data is empty.", Core.Common.MessageCategory.Warning);
                        return;
                    }
                }

                // Cleared again in the finally block, including on the early returns below.
                this.UseWaitCursor = true;
                // Uses the selection only when the box is both enabled and checked. See
                // InitControlsAsync for why it may be disabled.
                bool bUseSelection = chkSelection.Enabled && chkSelection.Checked;
                if (!bBasedOnLowestPipeInvert)
                {
                    double rCaculatedSlope = 0;
                    string sTraceNode = "";
                    string sStopNode = "";
                    var pSlopes = new Dictionary<string, double>();
                    // In between-nodes mode one average slope is computed for every conduit, and
                    // the same call decides the start and stop nodes of the walk.
                    if (optSlopeBetween.Checked)
                    {
                        if (!CalculateSlope(ref rCaculatedSlope, ref sTraceNode, ref sStopNode))
                        {
                            Application.ServiceModule.ShowMsg("Failed to calcualte the average slope between two selected nodes.", Core.Common.MessageCategory.Warning);
                            return;
                        }
                    } else if (optTraceNode.Checked)
                    {
                        sTraceNode = txtTraceNode.Text;
                        if (string.IsNullOrEmpty(sTraceNode))
                        {
                            Application.ServiceModule.ShowMsg("Please select a tracing node.", Core.Common.MessageCategory.Warning);
                            return;
                        }
                    }

                    // Set on the UI thread before the walk so CalculateUpstreamInvert sees the
                    // stop node from the worker thread.
                    m_sTraceStopNode = sStopNode;
                    // Builds a slope per conduit asset ID from the layer rows, or from the
                    // selection only. Rows with an empty ID or no matching model conduit are
                    // skipped. A repeated ID keeps the last row's slope.
                    await QueuedTask.Run(async () =>
                    {
                        RowCursor pRowCursor; 
                        if (bUseSelection)
                        {
                            var pSelection = pLayer.GetSelection();
                            // Returning here leaves pSlopes empty, which triggers the "Slope data
                            // is empty" message below.
                            if (pSelection == null || pSelection.GetCount() < 1) return;
                            pRowCursor = await AssetModule.LayerWrapper.Search(pSelection, true);
                        } else
                        {
                            pRowCursor = await AssetModule.LayerWrapper.Search(pLayer);
                        }

                        if (pRowCursor == null) return;

                        while (pRowCursor.MoveNext())
                        {
                            Feature pFeature = (Feature)pRowCursor.Current;
                            string sId = (string)pFeature[nIDFldIndex];
                            if (string.IsNullOrEmpty(sId)) continue;
                            double rSlope = 0;
                            // The slope source follows the option: the row's field value, the
                            // saved constant, or the between-nodes average.
                            if (optSlopeFld.Checked) rSlope = Core.Utl.StringHandling.DBObj2Dbl(pFeature[nSlopeFldIndex]);
                            else if (optConstantSlope.Checked) rSlope = m_pRegInfo.ConstantPipeSlope;
                            else rSlope = rCaculatedSlope;

                            var pItem = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sId);
                            if (pItem == null) continue;
                            pSlopes[sId] = rSlope;
                        }
                    });
                    // Nothing has been modified yet at this point, so stopping here leaves the
                    // model unchanged.
                    if (pSlopes.Count() < 1)
                    {
                        Application.ServiceModule.ShowMsg("Slope data is empty.", Core.Common.MessageCategory.Warning);
                        return;
                    }

                    var pVisitedList = new List<string>();
                    // Node-based modes start from the trace node's current invert in the model.
                    // The start node is seeded into the visited list so the walk never reassigns
                    // it.
                    if (optSlopeBetween.Checked || optTraceNode.Checked)
                    {
                        var rTraceNodeInvert = pModelInfo.GetNodeInvertElevation(sTraceNode);
                        pVisitedList.Add(sTraceNode);
                        await QueuedTask.Run(() =>
                        {
                            CalculateUpstreamInvert(pModelInfo, pVisitedList, sTraceNode, rTraceNodeInvert, pSlopes, m_pRegInfo.InvertDrop, bElevationOffset);
                        });
                    }
                    else
                    {
                        // Outfall mode starts from each outfall's own elevation. The visited list
                        // is shared, so a node reached from an earlier outfall is not recomputed
                        // from a later one, and the outfall order therefore decides which path
                        // wins.
                        await QueuedTask.Run(() =>
                        {
                            foreach (var pNode in pModelInfo.Outfalls)
                            {
                                var sID = pNode.AssetId;
                                pVisitedList.Add(sID);
                                CalculateUpstreamInvert(pModelInfo, pVisitedList, sID, pNode.Elevation, pSlopes, m_pRegInfo.InvertDrop, bElevationOffset);
                            }
                        });
                    }
                } else
                {
                    // Lowest-pipe mode: no slopes or tracing. Each junction is set from the
                    // offsets already stored on its connected pipes.
                    var pPipeDict = pModelInfo.GetPipeDictionary();
                    var pJunctionDict = pModelInfo.GetJunctionDictionary(false);

                    var pInvertDict = new Dictionary<string, double>();
                    await QueuedTask.Run(async () =>
                    {
                        RowCursor pRowCursor;
                        if (bUseSelection)
                        {
                            var pSelection = pLayer.GetSelection();
                            if (pSelection == null || pSelection.GetCount() < 1) return;
                            pRowCursor = await AssetModule.LayerWrapper.Search(pSelection, true);
                        }
                        else
                        {
                            pRowCursor = await AssetModule.LayerWrapper.Search(pLayer);
                        }

                        if (pRowCursor == null) return;

                        while (pRowCursor.MoveNext())
                        {
                            Feature pFeature = (Feature)pRowCursor.Current;
                            string sId = (string)pFeature[nIDFldIndex];
                            if (string.IsNullOrEmpty(sId)) continue;
                            if (!pPipeDict.ContainsKey(sId)) continue;

                            var pPipe = pPipeDict[sId];
                            // Keeps the minimum offset seen per node: inlet offsets for from-nodes
                            // and outlet offsets for to-nodes. For example, a pipe entering J1
                            // with outlet 12.30 and a pipe leaving J1 with inlet 12.10 give J1 a
                            // value of 12.10.
                            if (!string.IsNullOrEmpty(pPipe.FromNodeId)) {
                                if (!pInvertDict.ContainsKey(pPipe.FromNodeId))
                                {
                                    pInvertDict[pPipe.FromNodeId] = pPipe.InletOffset;
                                } else
                                {
                                    if (pInvertDict[pPipe.FromNodeId] > pPipe.InletOffset) pInvertDict[pPipe.FromNodeId] = pPipe.InletOffset;
                                }
                            }

                            if (!string.IsNullOrEmpty(pPipe.ToNodeId)) {
                                if (!pInvertDict.ContainsKey(pPipe.ToNodeId))
                                {
                                    pInvertDict[pPipe.ToNodeId] = pPipe.OutletOffset;
                                }
                                else
                                {
                                    if (pInvertDict[pPipe.ToNodeId] > pPipe.OutletOffset) pInvertDict[pPipe.ToNodeId] = pPipe.OutletOffset;
                                }
                            }
                        }

                        // Only IDs found in the junction dictionary are updated. As in the walk, a
                        // non-zero elevation is kept unless overwrite is checked. Values are
                        // stored without rounding.
                        if (pInvertDict.Count > 0)
                        {
                            foreach (var KeyValue in pInvertDict)
                            {
                                string sId = KeyValue.Key;
                                if (!pJunctionDict.ContainsKey(sId)) continue;
                                var pJunction = pJunctionDict[sId];
                                if (!chkOverwrite.Checked && pJunction.Elevation != 0) continue;
                                pJunction.Elevation = KeyValue.Value;
                                // The rim is sampled whenever a raster was loaded, which happens
                                // only when rim assignment was checked.
                                if (m_pRaster != null)
                                {
                                    var pPt = MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                                    double rElv = AssetModule.GISTools.GetPointElevation(m_pRaster, pPt, m_rRasterWidth, m_rRasterHeight, pJunction.RimElv);
                                    pJunction.RimElv = rElv;
                                }
                            }
                        }
                    });
                    
                }
                // Shown and the twin marked dirty whenever no exception occurred, even if the
                // branch returned early or changed nothing.
                Application.ServiceModule.ShowMsg("Junction inverts have been populated.", Core.Common.MessageCategory.Warning);
                Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            catch (Exception ex)
            {
                Application.ServiceModule.ShowMsg(ex.Message, Core.Common.MessageCategory.Warning);
            }
            finally
            {
                this.UseWaitCursor = false;
            }

        }

        /// <summary>
        /// After a Yes confirmation, sets invert elevations to 0, which the calculation treats as
        /// unset. With a conduit selection only the end nodes of the selected conduits are cleared;
        /// without one, every junction and divider is cleared. The selection test here does not
        /// consult chkSelection.
        /// </summary>
        private async void btnBlank_Click(object sender, EventArgs e)
        {
            DialogResult pResult = System.Windows.Forms.MessageBox.Show("Are you sure you want to blank inverts?", "Calculate Inverts",
                MessageBoxButtons.YesNoCancel);
            if (pResult != DialogResult.Yes) return;

            var pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null)
            {
                Application.ServiceModule.ShowMsg("The digital twin is empty.", Core.Common.MessageCategory.Warning);
                return;
            }
            var pLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pLayer == null)
            {
                Application.ServiceModule.ShowMsg("Could not find conduit layer.", Core.Common.MessageCategory.Warning);
                return;
            }

            string sIDField = Application.AssetService.GetInstance().AssetRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sIDField)) return;
            int nIDFldIndex = await AssetModule.LayerWrapper.FindFieldAsync(pLayer, sIDField);
            if (nIDFldIndex < 0) return;


            // The selection is queried afresh here, independent of the dialog's checkbox.
            bool bUseSelection = await AssetModule.AssetModule.HasSelectionAsync(Core.Info.AssetIDType.Conduit);
            if (bUseSelection) 
            {
                await QueuedTask.Run(async () =>
                {
                    var pSelection = pLayer.GetSelection();
                    if (pSelection == null || pSelection.GetCount() < 1) return;
                    var pRowCursor = await AssetModule.LayerWrapper.Search(pSelection, true);
                    if (pRowCursor == null) return;

                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = (Feature)pRowCursor.Current;
                        string sId = (string)pFeature[nIDFldIndex];
                        if (string.IsNullOrEmpty(sId)) continue;

                        Core.SWMM.Conduit pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sId);
                        if (pAsset == null) continue;

                        if (pModelInfo.Junctions != null)
                        {
                            var pFromJnt = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pAsset.FromNodeId);
                            if (pFromJnt != null) pFromJnt.Elevation = 0;

                            var pToJnt = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pAsset.ToNodeId);
                            if (pToJnt != null) pToJnt.Elevation = 0;
                            // When both ends were found as junctions the divider lookup is
                            // skipped. Otherwise dividers are searched for both ends.
                            if (pFromJnt != null && pToJnt != null) continue;
                        }

                        if (pModelInfo.Dividers != null)
                        {
                            var pFromJnt = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == pAsset.FromNodeId);
                            if (pFromJnt != null) pFromJnt.Elevation = 0;

                            var pToJnt = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == pAsset.ToNodeId);
                            if (pToJnt != null) pToJnt.Elevation = 0;
                        }
                    }
                });
            } else
            {
                if (pModelInfo.Junctions != null)
                {
                    foreach (var pItem in pModelInfo.Junctions)
                    {
                        pItem.Elevation = 0;
                    }
                }
                if (pModelInfo.Dividers != null)
                {
                    foreach (var pItem in pModelInfo.Dividers)
                    {
                        pItem.Elevation = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Cancels any live selection in progress before starting a new one. An empty pick leaves
        /// the text box unchanged.
        /// </summary>
        private void btnStartNode_Click(object sender, EventArgs e)
        {
            AssetModule.AssetModule.CancelLiveSelect();

            Application.ServiceModule.ShowMsg("Please select a start node.", Core.Common.MessageCategory.Warning);
            // The returned ID is the node later used as the path start in CalculateSlope.
            var sNode = AssetModule.AssetModule.GetLiveSelectAsset(this, Core.Info.AssetIDType.Junction);
            if (string.IsNullOrEmpty(sNode)) return;
            txtStartNode.Text = sNode;
        }

        private void btnEndNode_Click(object sender, EventArgs e)
        {
            AssetModule.AssetModule.CancelLiveSelect();

            Application.ServiceModule.ShowMsg("Please select an end node.", Core.Common.MessageCategory.Warning);
            // The returned ID becomes the path end used by CalculateSlope.
            var sNode = AssetModule.AssetModule.GetLiveSelectAsset(this, Core.Info.AssetIDType.Junction);
            if (string.IsNullOrEmpty(sNode)) return;
            txtEndNode.Text = sNode;
        }

        /// <summary>
        /// Finds the shortest path between the two entered nodes with the graph search and sums the
        /// lengths of the conduits on it; other link types add nothing. The slope is the invert
        /// difference over that length: 105.0 and 100.0 over 2500 give 0.002. It then sets the
        /// walk's start and stop nodes from the direction of the first path link. Returns false
        /// with a message on any failure.
        /// </summary>
        private bool CalculateSlope(ref double rSlope, ref string sTraceNode, ref string sStopNode)
        {
            string sFromID = txtStartNode.Text;
            string sToID = txtEndNode.Text;
            if (string.IsNullOrEmpty(sFromID) || string.IsNullOrEmpty(sToID)) return false;

            var pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null) return false;
            var pMap = Core.GraphTree.Map.BuildModelMap(pModelInfo, false);
            if (pMap == null) return false;
            pMap.SetStartNode(sFromID);
            pMap.SetEndNode(sToID);

            var pSearchEngine = new Core.GraphTree.SearchEngine(pMap);
            List<Core.GraphTree.Node> pPathNodeList = null;
            try
            {
                // Any exception from the search is discarded and handled like an empty path.
                pPathNodeList = pSearchEngine.GetShortestPathAstart();
            } catch { }
            if (pPathNodeList == null || pPathNodeList.Count < 1)
            {
                Application.ServiceModule.ShowMsg("Could not find the path.  The network may not be connected properly.", Core.Common.MessageCategory.Warning);
                return false;
            }

            var pPathLinkList = Core.GraphTree.Map.GetPathLinkList(pModelInfo, pPathNodeList, false);
            if (pPathLinkList == null || pPathLinkList.Count < 1)
            {
                Application.ServiceModule.ShowMsg("Could not find the path.  The network may not be connected properly.", Core.Common.MessageCategory.Warning);
                return false;
            }

            double rTotalLength = 0;
            foreach(var sLinkID in pPathLinkList)
            {
                var pLink = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sLinkID);
                if (pLink != null) rTotalLength += pLink.Length;
            }
            // Guards the division below. A path made only of non-conduit links, or conduits of
            // length 0, ends here.
            if (rTotalLength <= 0)
            {
                Application.ServiceModule.ShowMsg("Could not calculate slope.  The total length of the path is 0.", Core.Common.MessageCategory.Warning);
                return false;
            }

            double rFromNodeInvert = pModelInfo.GetNodeInvertElevation(sFromID);
            double rToNodeInvert = pModelInfo.GetNodeInvertElevation(sToID);
            rSlope = (rFromNodeInvert - rToNodeInvert)/ rTotalLength;

            string sFirstLinkID = pPathLinkList[0];
            int nType = 0;
            string sNodeFrom = "";
            string sNodeTo = "";
            string sEndNode = "";
            if (!pModelInfo.FindLink(sFirstLinkID, ref nType, ref sNodeFrom, ref sNodeTo, ref sEndNode))
            {
                Application.ServiceModule.ShowMsg("Could not locate the first link of the path.", Core.Common.MessageCategory.Warning);
                return false;
            }

            // If the first link's to-node is the start node, the walk starts at the end node and
            // stops at the start node. Otherwise it starts at the start node and stops at the end
            // node.
            if (sNodeTo == sFromID)
            {
                sTraceNode = sToID;
                sStopNode = sFromID;
            } else
            {
                sTraceNode = sFromID;
                sStopNode = sToID;
            }

            return true;
        }

        /// <summary>
        /// Enables only the inputs used by the current options. Between-nodes mode disables the
        /// trace-node choice because it supplies its own start node. When the lowest-pipe option is
        /// active (checked and enabled), the slope group, the trace group and the invert drop are
        /// disabled because that branch ignores them.
        /// </summary>
        private void SetControlStatus()
        {
            cmbFlopeField.Enabled = optSlopeFld.Checked;
            txtConstantSlope.Enabled = optConstantSlope.Checked;
            txtStartNode.Enabled = optSlopeBetween.Checked;
            btnStartNode.Enabled = optSlopeBetween.Checked;
            txtEndNode.Enabled = optSlopeBetween.Checked;
            btnEndNode.Enabled = optSlopeBetween.Checked;

            // Between-nodes mode disables the trace-node choice. The handler below has already
            // forced the outfall option on.
            optTraceNode.Enabled = !optSlopeBetween.Checked;
            txtTraceNode.Enabled = !optSlopeBetween.Checked && optTraceNode.Checked;
            btnTraceNode.Enabled = !optSlopeBetween.Checked && optTraceNode.Checked;

            // The same active test as the bElevationOffset branch in the calculate handler:
            // checked and enabled.
            groupSlopeDatasource.Enabled = !chkConnectedPipeInvert.Checked || !chkConnectedPipeInvert.Enabled;
            groupTrace.Enabled = !chkConnectedPipeInvert.Checked || !chkConnectedPipeInvert.Enabled;
            lblInvertDrop.Enabled = !chkConnectedPipeInvert.Checked || !chkConnectedPipeInvert.Enabled;
            txtInvertDrop.Enabled = !chkConnectedPipeInvert.Checked || !chkConnectedPipeInvert.Enabled;
        }

        private void btnTraceNode_Click(object sender, EventArgs e)
        {
            AssetModule.AssetModule.CancelLiveSelect();

            Application.ServiceModule.ShowMsg("Please select a tracing node.", Core.Common.MessageCategory.Warning);
            var sNode = AssetModule.AssetModule.GetLiveSelectAsset(this, Core.Info.AssetIDType.Junction);
            if (string.IsNullOrEmpty(sNode)) return;
            txtTraceNode.Text = sNode;
        }

        /// <summary>
        /// Forces the outfall option so the trace-node radio cannot stay selected while it is
        /// disabled.
        /// </summary>
        private void optSlopeBetween_CheckedChanged(object sender, EventArgs e)
        {
            if (optSlopeBetween.Checked) optTraceOutfall.Checked = true;
            SetControlStatus();
        }

        private void optSlopeFld_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optConstantSlope_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optTraceOutfall_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optTraceNode_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void chkConnectedPipeInvert_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Container for designer-created components, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox groupSlopeDatasource;
        private System.Windows.Forms.ComboBox cmbFlopeField;
        private System.Windows.Forms.Button btnBlank;
        private System.Windows.Forms.Button btnCalculateInvert;
        private System.Windows.Forms.Label lblInvertDrop;
        private System.Windows.Forms.TextBox txtInvertDrop;
        private System.Windows.Forms.CheckBox chkOverwrite;
        private System.Windows.Forms.RadioButton optSlopeBetween;
        private System.Windows.Forms.TextBox txtConstantSlope;
        private System.Windows.Forms.RadioButton optConstantSlope;
        private System.Windows.Forms.RadioButton optSlopeFld;
        private System.Windows.Forms.Button btnEndNode;
        private System.Windows.Forms.TextBox txtEndNode;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnStartNode;
        private System.Windows.Forms.TextBox txtStartNode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupTrace;
        private System.Windows.Forms.Button btnTraceNode;
        private System.Windows.Forms.TextBox txtTraceNode;
        private System.Windows.Forms.RadioButton optTraceNode;
        private System.Windows.Forms.RadioButton optTraceOutfall;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.CheckBox chkAssignRimElevation;
        private System.Windows.Forms.ComboBox cmbElevationData;
        private System.Windows.Forms.CheckBox chkConnectedPipeInvert;
        private System.Windows.Forms.TextBox txtDescription;

        /// <summary>
        /// Disposes the components container only on explicit disposal, then defers to the base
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
        /// Creates and lays out every control and wires the click and CheckedChanged handlers. The
        /// options and the calculation depend on these handlers being connected.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCalculateInvert));
            this.groupSlopeDatasource = new System.Windows.Forms.GroupBox();
            this.btnEndNode = new System.Windows.Forms.Button();
            this.txtEndNode = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnStartNode = new System.Windows.Forms.Button();
            this.txtStartNode = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.optSlopeBetween = new System.Windows.Forms.RadioButton();
            this.txtConstantSlope = new System.Windows.Forms.TextBox();
            this.optConstantSlope = new System.Windows.Forms.RadioButton();
            this.optSlopeFld = new System.Windows.Forms.RadioButton();
            this.cmbFlopeField = new System.Windows.Forms.ComboBox();
            this.btnBlank = new System.Windows.Forms.Button();
            this.btnCalculateInvert = new System.Windows.Forms.Button();
            this.lblInvertDrop = new System.Windows.Forms.Label();
            this.txtInvertDrop = new System.Windows.Forms.TextBox();
            this.chkOverwrite = new System.Windows.Forms.CheckBox();
            this.groupTrace = new System.Windows.Forms.GroupBox();
            this.btnTraceNode = new System.Windows.Forms.Button();
            this.txtTraceNode = new System.Windows.Forms.TextBox();
            this.optTraceNode = new System.Windows.Forms.RadioButton();
            this.optTraceOutfall = new System.Windows.Forms.RadioButton();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.chkAssignRimElevation = new System.Windows.Forms.CheckBox();
            this.cmbElevationData = new System.Windows.Forms.ComboBox();
            this.chkConnectedPipeInvert = new System.Windows.Forms.CheckBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.groupSlopeDatasource.SuspendLayout();
            this.groupTrace.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupSlopeDatasource
            // 
            this.groupSlopeDatasource.Controls.Add(this.btnEndNode);
            this.groupSlopeDatasource.Controls.Add(this.txtEndNode);
            this.groupSlopeDatasource.Controls.Add(this.label3);
            this.groupSlopeDatasource.Controls.Add(this.btnStartNode);
            this.groupSlopeDatasource.Controls.Add(this.txtStartNode);
            this.groupSlopeDatasource.Controls.Add(this.label2);
            this.groupSlopeDatasource.Controls.Add(this.optSlopeBetween);
            this.groupSlopeDatasource.Controls.Add(this.txtConstantSlope);
            this.groupSlopeDatasource.Controls.Add(this.optConstantSlope);
            this.groupSlopeDatasource.Controls.Add(this.optSlopeFld);
            this.groupSlopeDatasource.Controls.Add(this.cmbFlopeField);
            this.groupSlopeDatasource.Location = new System.Drawing.Point(15, 2);
            this.groupSlopeDatasource.Name = "groupSlopeDatasource";
            this.groupSlopeDatasource.Size = new System.Drawing.Size(430, 215);
            this.groupSlopeDatasource.TabIndex = 14;
            this.groupSlopeDatasource.TabStop = false;
            this.groupSlopeDatasource.Text = "Conduit Slope Datasource";
            // 
            // btnEndNode
            // 
            this.btnEndNode.Image = (System.Drawing.Image)resources.GetObject("btnEndNode.Image");
            this.btnEndNode.Location = new System.Drawing.Point(370, 170);
            this.btnEndNode.Name = "btnEndNode";
            this.btnEndNode.Size = new System.Drawing.Size(34, 27);
            this.btnEndNode.TabIndex = 45;
            this.btnEndNode.UseVisualStyleBackColor = true;
            this.btnEndNode.Click += new System.EventHandler(this.btnEndNode_Click);
            // 
            // txtEndNode
            // 
            this.txtEndNode.Location = new System.Drawing.Point(251, 170);
            this.txtEndNode.Name = "txtEndNode";
            this.txtEndNode.Size = new System.Drawing.Size(113, 27);
            this.txtEndNode.TabIndex = 44;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(98, 173);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(134, 20);
            this.label3.TabIndex = 43;
            this.label3.Text = "Downstream node:";
            // 
            // btnStartNode
            // 
            this.btnStartNode.Image = (System.Drawing.Image)resources.GetObject("btnStartNode.Image");
            this.btnStartNode.Location = new System.Drawing.Point(370, 137);
            this.btnStartNode.Name = "btnStartNode";
            this.btnStartNode.Size = new System.Drawing.Size(34, 27);
            this.btnStartNode.TabIndex = 42;
            this.btnStartNode.UseVisualStyleBackColor = true;
            this.btnStartNode.Click += new System.EventHandler(this.btnStartNode_Click);
            // 
            // txtStartNode
            // 
            this.txtStartNode.Location = new System.Drawing.Point(251, 137);
            this.txtStartNode.Name = "txtStartNode";
            this.txtStartNode.Size = new System.Drawing.Size(113, 27);
            this.txtStartNode.TabIndex = 41;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(98, 140);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(114, 20);
            this.label2.TabIndex = 40;
            this.label2.Text = "Upstream node:";
            // 
            // optSlopeBetween
            // 
            this.optSlopeBetween.AutoSize = true;
            this.optSlopeBetween.Location = new System.Drawing.Point(17, 105);
            this.optSlopeBetween.Name = "optSlopeBetween";
            this.optSlopeBetween.Size = new System.Drawing.Size(241, 24);
            this.optSlopeBetween.TabIndex = 39;
            this.optSlopeBetween.TabStop = true;
            this.optSlopeBetween.Text = "Constant Slope Between Nodes:";
            this.optSlopeBetween.UseVisualStyleBackColor = true;
            this.optSlopeBetween.CheckedChanged += new System.EventHandler(this.optSlopeBetween_CheckedChanged);
            // 
            // txtConstantSlope
            // 
            this.txtConstantSlope.Location = new System.Drawing.Point(231, 65);
            this.txtConstantSlope.Name = "txtConstantSlope";
            this.txtConstantSlope.Size = new System.Drawing.Size(173, 27);
            this.txtConstantSlope.TabIndex = 38;
            // 
            // optConstantSlope
            // 
            this.optConstantSlope.AutoSize = true;
            this.optConstantSlope.Location = new System.Drawing.Point(17, 66);
            this.optConstantSlope.Name = "optConstantSlope";
            this.optConstantSlope.Size = new System.Drawing.Size(173, 24);
            this.optConstantSlope.TabIndex = 3;
            this.optConstantSlope.TabStop = true;
            this.optConstantSlope.Text = "Constant Slope Value:";
            this.optConstantSlope.UseVisualStyleBackColor = true;
            this.optConstantSlope.CheckedChanged += new System.EventHandler(this.optConstantSlope_CheckedChanged);
            // 
            // optSlopeFld
            // 
            this.optSlopeFld.AutoSize = true;
            this.optSlopeFld.Location = new System.Drawing.Point(17, 26);
            this.optSlopeFld.Name = "optSlopeFld";
            this.optSlopeFld.Size = new System.Drawing.Size(107, 24);
            this.optSlopeFld.TabIndex = 2;
            this.optSlopeFld.TabStop = true;
            this.optSlopeFld.Text = "Slope Field:";
            this.optSlopeFld.UseVisualStyleBackColor = true;
            this.optSlopeFld.CheckedChanged += new System.EventHandler(this.optSlopeFld_CheckedChanged);
            // 
            // cmbFlopeField
            // 
            this.cmbFlopeField.FormattingEnabled = true;
            this.cmbFlopeField.Location = new System.Drawing.Point(231, 26);
            this.cmbFlopeField.Name = "cmbFlopeField";
            this.cmbFlopeField.Size = new System.Drawing.Size(173, 28);
            this.cmbFlopeField.TabIndex = 1;
            // 
            // btnBlank
            // 
            this.btnBlank.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnBlank.Location = new System.Drawing.Point(13, 575);
            this.btnBlank.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnBlank.Name = "btnBlank";
            this.btnBlank.Size = new System.Drawing.Size(100, 34);
            this.btnBlank.TabIndex = 35;
            this.btnBlank.Text = "Blank Inverts";
            this.btnBlank.Click += new System.EventHandler(this.btnBlank_Click);
            // 
            // btnCalculateInvert
            // 
            this.btnCalculateInvert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCalculateInvert.Location = new System.Drawing.Point(287, 575);
            this.btnCalculateInvert.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCalculateInvert.Name = "btnCalculateInvert";
            this.btnCalculateInvert.Size = new System.Drawing.Size(159, 34);
            this.btnCalculateInvert.TabIndex = 34;
            this.btnCalculateInvert.Text = "Calculate Inverts";
            this.btnCalculateInvert.Click += new System.EventHandler(this.btnCalculateInvert_Click);
            // 
            // lblInvertDrop
            // 
            this.lblInvertDrop.AutoSize = true;
            this.lblInvertDrop.Location = new System.Drawing.Point(15, 356);
            this.lblInvertDrop.Name = "lblInvertDrop";
            this.lblInvertDrop.Size = new System.Drawing.Size(170, 20);
            this.lblInvertDrop.TabIndex = 36;
            this.lblInvertDrop.Text = "Invert drop at manholes:";
            // 
            // txtInvertDrop
            // 
            this.txtInvertDrop.Location = new System.Drawing.Point(266, 353);
            this.txtInvertDrop.Name = "txtInvertDrop";
            this.txtInvertDrop.Size = new System.Drawing.Size(179, 27);
            this.txtInvertDrop.TabIndex = 37;
            // 
            // chkOverwrite
            // 
            this.chkOverwrite.AutoSize = true;
            this.chkOverwrite.Location = new System.Drawing.Point(15, 420);
            this.chkOverwrite.Name = "chkOverwrite";
            this.chkOverwrite.Size = new System.Drawing.Size(195, 24);
            this.chkOverwrite.TabIndex = 39;
            this.chkOverwrite.Text = "Overwrite existing values";
            this.chkOverwrite.UseVisualStyleBackColor = true;
            // 
            // groupTrace
            // 
            this.groupTrace.Controls.Add(this.btnTraceNode);
            this.groupTrace.Controls.Add(this.txtTraceNode);
            this.groupTrace.Controls.Add(this.optTraceNode);
            this.groupTrace.Controls.Add(this.optTraceOutfall);
            this.groupTrace.Location = new System.Drawing.Point(15, 223);
            this.groupTrace.Name = "groupTrace";
            this.groupTrace.Size = new System.Drawing.Size(430, 92);
            this.groupTrace.TabIndex = 40;
            this.groupTrace.TabStop = false;
            this.groupTrace.Text = "Trace Upstream of";
            // 
            // btnTraceNode
            // 
            this.btnTraceNode.Image = (System.Drawing.Image)resources.GetObject("btnTraceNode.Image");
            this.btnTraceNode.Location = new System.Drawing.Point(370, 53);
            this.btnTraceNode.Name = "btnTraceNode";
            this.btnTraceNode.Size = new System.Drawing.Size(34, 27);
            this.btnTraceNode.TabIndex = 44;
            this.btnTraceNode.UseVisualStyleBackColor = true;
            this.btnTraceNode.Click += new System.EventHandler(this.btnTraceNode_Click);
            // 
            // txtTraceNode
            // 
            this.txtTraceNode.Location = new System.Drawing.Point(251, 53);
            this.txtTraceNode.Name = "txtTraceNode";
            this.txtTraceNode.Size = new System.Drawing.Size(113, 27);
            this.txtTraceNode.TabIndex = 43;
            // 
            // optTraceNode
            // 
            this.optTraceNode.AutoSize = true;
            this.optTraceNode.Location = new System.Drawing.Point(17, 56);
            this.optTraceNode.Name = "optTraceNode";
            this.optTraceNode.Size = new System.Drawing.Size(131, 24);
            this.optTraceNode.TabIndex = 1;
            this.optTraceNode.TabStop = true;
            this.optTraceNode.Text = "Selected Node:";
            this.optTraceNode.UseVisualStyleBackColor = true;
            this.optTraceNode.CheckedChanged += new System.EventHandler(this.optTraceNode_CheckedChanged);
            // 
            // optTraceOutfall
            // 
            this.optTraceOutfall.AutoSize = true;
            this.optTraceOutfall.Location = new System.Drawing.Point(17, 26);
            this.optTraceOutfall.Name = "optTraceOutfall";
            this.optTraceOutfall.Size = new System.Drawing.Size(81, 24);
            this.optTraceOutfall.TabIndex = 0;
            this.optTraceOutfall.TabStop = true;
            this.optTraceOutfall.Text = "Outfalls";
            this.optTraceOutfall.UseVisualStyleBackColor = true;
            this.optTraceOutfall.CheckedChanged += new System.EventHandler(this.optTraceOutfall_CheckedChanged);
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(15, 450);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(242, 24);
            this.chkSelection.TabIndex = 41;
            this.chkSelection.Text = "Apply to selected conduits only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // chkAssignRimElevation
            // 
            this.chkAssignRimElevation.AutoSize = true;
            this.chkAssignRimElevation.Location = new System.Drawing.Point(15, 390);
            this.chkAssignRimElevation.Name = "chkAssignRimElevation";
            this.chkAssignRimElevation.Size = new System.Drawing.Size(240, 24);
            this.chkAssignRimElevation.TabIndex = 42;
            this.chkAssignRimElevation.Text = "Assign rim elevation from layer:";
            this.chkAssignRimElevation.UseVisualStyleBackColor = true;
            // 
            // cmbElevationData
            // 
            this.cmbElevationData.FormattingEnabled = true;
            this.cmbElevationData.Location = new System.Drawing.Point(266, 388);
            this.cmbElevationData.Name = "cmbElevationData";
            this.cmbElevationData.Size = new System.Drawing.Size(179, 28);
            this.cmbElevationData.TabIndex = 43;
            // 
            // chkConnectedPipeInvert
            // 
            this.chkConnectedPipeInvert.AutoSize = true;
            this.chkConnectedPipeInvert.Location = new System.Drawing.Point(15, 321);
            this.chkConnectedPipeInvert.Name = "chkConnectedPipeInvert";
            this.chkConnectedPipeInvert.Size = new System.Drawing.Size(414, 24);
            this.chkConnectedPipeInvert.TabIndex = 44;
            this.chkConnectedPipeInvert.Text = "Set invert elev. = the lowest connected pipe's invert elev. *";
            this.chkConnectedPipeInvert.UseVisualStyleBackColor = true;
            this.chkConnectedPipeInvert.CheckedChanged += new System.EventHandler(this.chkConnectedPipeInvert_CheckedChanged);
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(15, 480);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ReadOnly = true;
            this.txtDescription.Size = new System.Drawing.Size(430, 87);
            this.txtDescription.TabIndex = 70;
            this.txtDescription.Text = "* This option allows users to calculate junction inverts based on the offset elevations of connected pipes. Use the Elevation Manager if you want to assign invert elevations directly from a DEM.";
            // 
            // frmCalculateInvert
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 628);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.chkConnectedPipeInvert);
            this.Controls.Add(this.cmbElevationData);
            this.Controls.Add(this.chkAssignRimElevation);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.groupTrace);
            this.Controls.Add(this.chkOverwrite);
            this.Controls.Add(this.txtInvertDrop);
            this.Controls.Add(this.lblInvertDrop);
            this.Controls.Add(this.btnBlank);
            this.Controls.Add(this.btnCalculateInvert);
            this.Controls.Add(this.groupSlopeDatasource);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCalculateInvert";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Calculate Inverts";
            this.groupSlopeDatasource.ResumeLayout(false);
            this.groupSlopeDatasource.PerformLayout();
            this.groupTrace.ResumeLayout(false);
            this.groupTrace.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
