/*
 * Turns SWMM model nodes into point features in the project's file geodatabase, then runs the
 * Spatial Analyst Snap Pour Point tool against a chosen flow accumulation raster and adds the
 * resulting raster to the map. InitAsync must be called before the form is used: it binds the form
 * to the settings object kept on AssetRegInfo, fills the controls, and then loads the saved values
 * into them. SaveData checks the inputs and writes the control values back into that same object;
 * both Run and Close call it first. On Run, CreatePourPointsAsync builds the point feature class,
 * the raster's datasource is resolved, and the tool runs, with lblOK or lblError showing the
 * outcome.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.GraphTree;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SubcatchmentTool
{
    internal partial class frmSnapOutlet : Form
    {
        #region Class Private Members

        /// <summary>
        /// Same instance as AssetRegInfo.SubcatchToolInfo, so edits made by SaveData are held by
        /// the registry object. It stays null until InitAsync succeeds, and ReadData and SaveData
        /// use it without a null check.
        /// </summary>
        SubcatchmentToolInfo m_pSubcatchToolInfo = null;
        #endregion

        public frmSnapOutlet()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false if there is no AssetRegInfo. It creates default settings when none exist.
        /// Controls are filled before ReadData so the stored layer name can match an item already
        /// in the combo.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> InitAsync()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;
            if (pRegInfo.SubcatchToolInfo == null)
                pRegInfo.SubcatchToolInfo = new SubcatchmentToolInfo();

            m_pSubcatchToolInfo = pRegInfo.SubcatchToolInfo;
            if (await InitControlsAsync() == false)
                return false;

            return ReadData();
        }


        /// <summary>
        /// Always returns true. The selection checkbox is disabled when no node selection exists,
        /// and Run then ignores its checked state.
        /// </summary>
        private async Task<bool> InitControlsAsync()
        {
            txtDescription.Text = "Creates pour point raster layer from nodes or snaps nodes to the cell of highest flow accumulation.";

            //Popupate combo for flow accum layer
            PopulateElevationDataCombo();

            //Enable selection checkbox if a selection exists
            chkSelection.Enabled = await AssetModule.HasSelectionAsync(AssetIDType.Node);

            return true;
        }

        /// <summary>
        /// The combo holds layer names, not layer objects; Run finds the layer again with
        /// FindLayers by name. With no active map view, the combo is left as it was.
        /// </summary>
        private void PopulateElevationDataCombo()
        {
            if (MapView.Active == null)
                return;

            IEnumerable<RasterLayer> pRasterList = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();

            cmbInput.Items.Clear();
            foreach (var pLayer in pRasterList)
            {
                cmbInput.Items.Add(pLayer.Name);
            }

            if (cmbInput.Items.Count > 0)
                cmbInput.SelectedIndex = 0;
        }


        /// <summary>
        /// The stored flow accumulation layer is only looked up when a name was saved; otherwise
        /// the first raster chosen by PopulateElevationDataCombo stays selected.
        /// </summary>
        private bool ReadData()
        {
            chkSnap.Checked = m_pSubcatchToolInfo.UseSnap;
            txtDistance.Text = m_pSubcatchToolInfo.SnapDist.ToString();
            if (!string.IsNullOrEmpty(m_pSubcatchToolInfo.FlowAccumLyr))
                WinControl.SelectComboItem(cmbInput, m_pSubcatchToolInfo.FlowAccumLyr);
            chkSelection.Checked = m_pSubcatchToolInfo.SnapNodeSelection;
            txtOutput.Text = m_pSubcatchToolInfo.OutPourPoint;

            return true;
        }


        /// <summary>
        /// A raster is required only when snapping is on, while an output name is always required.
        /// Both checks run before any field is written, so a failed check leaves the stored
        /// settings untouched.
        /// </summary>
        private bool SaveData()
        {
            if (chkSnap.Checked)
            {
                if (string.IsNullOrWhiteSpace(cmbInput.Text))
                {
                    lblError.Text = "Flow accumulation layer can not be empty.";
                    lblError.Visible = true;
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(txtOutput.Text))
            {
                lblError.Text = "Please specify an output layer.";
                lblError.Visible = true;
                return false;
            }

            m_pSubcatchToolInfo.UseSnap = chkSnap.Checked;
            m_pSubcatchToolInfo.SnapDist = StringHandling.Str2Dbl(txtDistance.Text, 0);
            // Negative distances are clamped, so an entry of -5 is stored as 0.
            if (m_pSubcatchToolInfo.SnapDist < 0)
                m_pSubcatchToolInfo.SnapDist = 0;
            m_pSubcatchToolInfo.FlowAccumLyr = cmbInput.Text;
            m_pSubcatchToolInfo.OutPourPoint = txtOutput.Text;

            return true;
        }


        /// <summary>
        /// Returns the path of the PourPoints feature class, or an empty string on failure. Most
        /// failure paths set lblError themselves, because the caller shows nothing extra.
        /// </summary>
        private async Task<string> CreatePourPointsAsync()
        {
            //Make pour point layer from selected nodes or create one for all nodes if no selection exists. 

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
                return "";
            if (pModelInfo.HasAssets(true) == false)
            {
                lblError.Text = "Node data is empty.";
                lblError.Visible = true;
                return "";
            }

            //Get selection
            bool bApplySelection = chkSelection.Checked && chkSelection.Enabled;
            HashSet<string> pList = null;
            if (bApplySelection)
            {
                List<string> pNodeIDList = await ModelWrapper.GetSelectionIDListAsync(true);
                if (pNodeIDList == null || pNodeIDList.Count < 1)
                {
                    lblError.Text = "Node selection is empty.";
                    lblError.Visible = true;
                    return "";
                }

                pList = new HashSet<string>(pNodeIDList);
            }

            FeatureLayer pJunctionLayer = AssetModule.GetJunctionLayer();
            if (pJunctionLayer == null)
            {
                lblError.Text = "Could not locate Junction layer.";
                lblError.Visible = true;
                return "";
            }

            // Falls back to the active map's spatial reference when the junction layer does not
            // provide one.
            SpatialReference pSpatialRef = await LayerWrapper.GetSpatialReference(pJunctionLayer);
            if (pSpatialRef == null)
                pSpatialRef = MapView.Active.Map.SpatialReference;
            // The geodatabase path is the project key with ".gdb" added, so a key ending in
            // "Model" gives "Model.gdb".
            string sPrjPath = ProjectService.GetInstance().GetProjectKey();
            if (string.IsNullOrEmpty(sPrjPath))
                return "";
            sPrjPath += ".gdb";

            //Create pour point feature class
            if (await GISTools.CreatePourPointGeodatabase(sPrjPath, pSpatialRef) == false)
            {
                lblError.Text = "Could not create pour point feature class.";
                lblError.Visible = true;
                return "";
            }

            // Keyed by AssetId. Junctions, outfalls, dividers and storages are added in that
            // order, so a later node type with the same ID replaces an earlier one.
            Dictionary<string, Node> pNodeList = new Dictionary<string, Node>();
            if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
            {
                foreach (Junction pJunction in pModelInfo.Junctions)
                {
                    if (bApplySelection && pList.Contains(pJunction.AssetId) == false)
                        continue;

                    Node pNode = new Node(pJunction.AssetId, pJunction.X, pJunction.Y);
                    pNodeList[pJunction.AssetId] = pNode;
                }
            }

            if (pModelInfo.Outfalls != null)
            {
                foreach (Outfall pOutfall in pModelInfo.Outfalls)
                {
                    if (bApplySelection && pList.Contains(pOutfall.AssetId) == false)
                        continue;

                    Node pNode = new Node(pOutfall.AssetId, pOutfall.X, pOutfall.Y);
                    pNodeList[pOutfall.AssetId] = pNode;
                }
            }

            if (pModelInfo.Dividers != null)
            {
                foreach (Divider pDivider in pModelInfo.Dividers)
                {
                    if (bApplySelection && pList.Contains(pDivider.AssetId) == false)
                        continue;

                    Node pNode = new Node(pDivider.AssetId, pDivider.X, pDivider.Y);
                    pNodeList[pDivider.AssetId] = pNode;
                }
            }

            if (pModelInfo.Storages != null)
            {
                foreach (Storage pStorage in pModelInfo.Storages)
                {
                    if (bApplySelection && pList.Contains(pStorage.AssetId) == false)
                        continue;

                    Node pNode = new Node(pStorage.AssetId, pStorage.X, pStorage.Y);
                    pNodeList[pStorage.AssetId] = pNode;
                }
            }

            long nTotal = 0;

            // Geodatabase access runs inside QueuedTask.Run. nTotal is captured by the lambda and
            // read after the await.
            await QueuedTask.Run(() =>
            {
                Geodatabase pGDB = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sPrjPath)));
                if (pGDB == null)
                {
                    ServiceModule.ShowMsg("Could not open file geodatabase.", MessageCategory.Error);
                    return;
                }
                FeatureClass pFC = pGDB.OpenDataset<FeatureClass>("PourPoints");
                if (pFC == null)
                    return;

                //Delete previous results and create new rows
                pFC.DeleteRows(new QueryFilter());
                using (InsertCursor pInserts = pFC.CreateInsertCursor())
                {
                    // One RowBuffer is reused for every row; each Insert writes the values the
                    // buffer holds at that moment.
                    using (RowBuffer pBuff = pFC.CreateRowBuffer())
                    {
                        foreach (KeyValuePair<string, Node> pPair in pNodeList)
                        {
                            string sID = pPair.Key;
                            // Nodes with an empty ID are skipped and not counted in nTotal.
                            if (string.IsNullOrEmpty(sID))
                                continue;

                            pBuff["Shape"] = MapPointBuilderEx.CreateMapPoint(pPair.Value.Point.X, pPair.Value.Point.Y);
                            pBuff["AssetId"] = sID;
                            pInserts.Insert(pBuff);
                            nTotal++;
                        }

                        //Persist edits
                        pInserts.Flush();
                    }
                }
            });

            // nTotal is zero when no node passed the selection filter, the geodatabase did not
            // open, or PourPoints was not found.
            if (nTotal < 1)
            {
                lblError.Text = "Could not create pour point features.";
                lblError.Visible = true;
                return "";
            }

            // This feature class path is the pour point input for the geoprocessing tool.
            var sNodeDatasource = System.IO.Path.Combine(sPrjPath, "PourPoints");
            return sNodeDatasource;
        }

        #region Event Handlers

        /// <summary>
        /// Async void handler, so any exceptions are caught inside the try block. SaveData runs
        /// first, which keeps the settings even if the run later fails. Both status labels are
        /// hidden before the run so an earlier result does not stay on screen.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (SaveData() == false)
                return;

            string sRasterLayer = m_pSubcatchToolInfo.FlowAccumLyr;
            lblOK.Visible = false;
            lblError.Visible = false;

            try
            {
                //Create pour points
                string sNodeDatasource = await CreatePourPointsAsync();
                if (string.IsNullOrEmpty(sNodeDatasource))
                    return; //error already displaed by pour point creating function

                //Select pour point layer as input for "snap pour point" tool
                string sOutputPath = sNodeDatasource;

                // When snapping is off the distance is passed as 0, so the tool does not move the
                // points.
                double rSnapDistance = m_pSubcatchToolInfo.SnapDist;
                if (m_pSubcatchToolInfo.UseSnap == false)
                {
                    rSnapDistance = 0;
                }

                //Get the selected flow accum raster layer
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer == null)
                {
                    lblError.Text = "Could not locate flow accumulation layer.";
                    lblError.Visible = true;
                    return;
                }

                string sIputRaster = await LayerWrapper.GetDatasource(pRasterLayer);
                if (string.IsNullOrEmpty(sIputRaster))
                {
                    lblError.Text = "Could not locate the datasource of the flow accumulation layer.";
                    lblError.Visible = true;
                    return;
                }

                // Output goes to the GP file folder. The ".tif" check ignores case, so "Out"
                // becomes "Out.tif" while "out.TIF" is left as it is.
                string sPath = AssetService.GetInstance().GetGPFilePath(); //save to console folder
                sOutputPath = System.IO.Path.Combine(sPath, m_pSubcatchToolInfo.OutPourPoint);
                if (sOutputPath.ToUpper().IndexOf(".TIF") < 0)
                    sOutputPath += ".tif";

                //Run "Snap Pour Point" tool
                var parameters = Geoprocessing.MakeValueArray(sNodeDatasource, sIputRaster, sOutputPath, rSnapDistance, "OBJECTID");
                var cts = new System.Threading.CancellationTokenSource();
                IGPResult results = await Geoprocessing.ExecuteToolAsync("SnapPourPoint_sa", parameters, null, cts.Token,
                                          (eventName, o) =>
                                          {
                                          },
                                          GPExecuteToolFlags.None);

                // On failure, the label gives a short notice, while the error code and each tool
                // message go to the message window.
                if (results.IsFailed)
                {
                    lblError.Text = "Creating snap outlet failed.";
                    lblError.Visible = true;
                    ServiceModule.ShowMsg("Failed to create snap outlet layer. Error " + results.ErrorCode.ToString(), MessageCategory.Error);

                    // There is a chance that an error message has been generated when the failed is not null
                    // If it does output the message for users to see
                    if (results.Messages != null && results.Messages.Count() > 0)
                    {
                        foreach (var message in results.Messages)
                        {
                            ServiceModule.ShowMsg(message.Text, MessageCategory.Error);
                        }
                    }
                    return;
                }

                //Add output to map
                if (await LayerWrapper.AddRasterLayerAsync(sOutputPath) == false)
                {
                    lblError.Text = "Failed to add output layer.";
                    lblError.Visible = true;
                    return;
                }

                lblOK.Text = "Pour point layer created successfully.";
                lblOK.Visible = true;
            }
            catch (Exception ex)
            {
                lblError.Text = "Failed to create pour point layer.";
                lblError.Visible = true;
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Saves the settings before closing; if validation fails, the error label is shown and
        /// Close is not called.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            if (SaveData() == false)
                return;

            Close();
        }


        private void chkSnap_CheckedChanged(object sender, EventArgs e)
        {
            // The distance box is editable only while snapping is on.
            txtDistance.Enabled = chkSnap.Checked;
        }

        /// <summary>
        /// Because KeyPreview is set, F1 reaches this handler even when a child control has focus.
        /// </summary>
        private void frmSnapOutlet_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                AssetModule.ShowHelp(this, 83);
            }
        }
        #endregion
    }
}
