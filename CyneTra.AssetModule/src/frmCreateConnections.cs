/*
 * Lets the user pick a point meter layer and a string field on it that holds either a pipe ID or a
 * junction ID, saves those choices into the demand management settings, and then draws one
 * two-point line from each matching meter to its asset in a "Connections" feature layer. InitAsync
 * fills the layer list, switches to pipe mode and restores the saved choices while m_bInit keeps
 * the layer-change handler quiet. The Create button validates the input and starts a progress form
 * whose BackgroundWorker runs DoWorkCreateConnections. That handler reads the controls on the UI
 * thread and then waits on CreateConnectionAsync, which deletes all existing connection rows and
 * inserts new ones.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using TelraTec.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    internal class frmCreateConnections : Form
    {
        /// <summary>
        /// Settings object passed to InitAsync; SaveData writes the combo text back into it and
        /// persists it through AssetService.
        /// </summary>
        private DemandManagementInfo m_pDemandMgrInfo;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.ComboBox cmbMeterPipeIDFld;
        private System.Windows.Forms.Label lblAssetIDFld;
        private System.Windows.Forms.ComboBox cmbMeterJunctionIDFld;
        private System.Windows.Forms.ComboBox cmbMeterLayer;
        private System.Windows.Forms.Label lblDataLayer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton optPipe;
        private System.Windows.Forms.RadioButton optJunction;

        /// <summary>
        /// True from the start of InitAsync until ReadDataAsync finishes, so selection changes made
        /// by code during setup do not rebuild the field combos through
        /// cmbMeterLayer_SelectedIndexChanged.
        /// </summary>
        private bool m_bInit = false;

        private System.ComponentModel.IContainer components = null;

        public frmCreateConnections()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The layer combo must be filled before ReadDataAsync selects the saved layer in it.
        /// Setting optPipe.Checked fires optPipe_CheckedChanged, so only the pipe field combo is
        /// shown. Returns ReadDataAsync's result, which is always true.
        /// </summary>
        public async Task<bool> InitAsync(DemandManagementInfo pDemandMgrInfo)
        {
            m_bInit = true;

            m_pDemandMgrInfo = pDemandMgrInfo;
            
            PopulateMeterLayerCombo();

            optPipe.Checked = true;

            return await ReadDataAsync();
        }

        private void PopulateMeterLayerCombo()
        {
            // With no active map view the combo is left as it was and nothing is preselected.
            if (MapView.Active == null) return;

            IEnumerable<FeatureLayer> myFLs = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            cmbMeterLayer.Items.Clear();
            // The blank first entry stands for "no layer"; okButton_Click rejects empty text.
            cmbMeterLayer.Items.Add("");

            // Loop through all of the FeatureLayers found in the current Map

            foreach (FeatureLayer workingLayer in myFLs)
            {
                //get the shape type
                //skip if layer is not Point
                if (workingLayer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint) continue;

                cmbMeterLayer.Items.Add(workingLayer.Name);
                // Case-insensitive match, so when several point layers contain "meter" the last
                // one added stays selected. For example, with "Meters" and then "Old Meter Points"
                // in the map, the second one is selected.
                if (workingLayer.Name.ToUpper().IndexOf("METER") >= 0)
                {
                    cmbMeterLayer.SelectedIndex = cmbMeterLayer.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// The field combos are rebuilt from the selected layer before the saved field names are
        /// looked up in them. In the reverse order the lookups would search empty lists.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            WinControl.SelectComboItem(cmbMeterLayer, m_pDemandMgrInfo.MeterLayer, "");

            await ResetMeterLayerControls();

            WinControl.SelectComboItem(cmbMeterJunctionIDFld, m_pDemandMgrInfo.MeterJunctionIDField, "");
            WinControl.SelectComboItem(cmbMeterPipeIDFld, m_pDemandMgrInfo.MeterPipeIDField, "");

            m_bInit = false;

            return true;
        }

        /// <summary>
        /// Copies the current combo text, blanks included, into the settings and persists it.
        /// okButton_Click calls this before validating, so incomplete choices are saved too. Always
        /// returns true.
        /// </summary>
        private bool SaveData()
        {
            m_pDemandMgrInfo.MeterLayer = cmbMeterLayer.Text;
            m_pDemandMgrInfo.MeterJunctionIDField = cmbMeterJunctionIDFld.Text;
            m_pDemandMgrInfo.MeterPipeIDField = cmbMeterPipeIDFld.Text;

            AssetService.GetInstance().SaveDemandManagementInfo(m_pDemandMgrInfo);

            return true;
        }

        /// <summary>
        /// Validates the layer and the field for the chosen mode; sType only feeds the error
        /// message. The work itself runs in DoWorkCreateConnections on the progress form's worker.
        /// </summary>
        private async void okButton_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            string sLayer = cmbMeterLayer.Text;
            string sField = "";            
            string sType = "pipe";

            if (optPipe.Checked)
            {
                sField = cmbMeterPipeIDFld.Text;
                sType = "pipe";
            }
            else
            {
                sField = cmbMeterJunctionIDFld.Text;
                sType = "junction";
            }

            if (string.IsNullOrEmpty(sLayer))
            {
                System.Windows.Forms.MessageBox.Show("Please select a meter layer.", "Meter Connection");
                return;
            }

            if (string.IsNullOrEmpty(sField))
            {
                System.Windows.Forms.MessageBox.Show("Please select a " + sType + " ID field of the meter layer.", "Meter Connection");
                return;
            }

            // The handler is subscribed before Init; if Init returns false the progress form is
            // never shown.
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Connection Creation Status");
            pProgressInfo.Cancelable = true;

            frmCreateProgressStatus frm = new frmCreateProgressStatus();

            frm.BackgroundWorker.DoWork += DoWorkCreateConnections;

            if (!frm.Init(pProgressInfo, true)) return;
            frm.Show();
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. Dispatcher.Invoke runs the lambda synchronously on
        /// the UI thread, where the WinForms controls and MapView.Active are read. A return inside
        /// the lambda only leaves the lambda, so pDemandLayer staying null is what stops the work.
        /// </summary>
        private void DoWorkCreateConnections(object sender, DoWorkEventArgs e)
        {
            try
            {
                FeatureLayer pDemandLayer = null;
                string sLayer = "";
                string sField = "";
                bool bIsPipe = true;
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    sLayer = cmbMeterLayer.Text;
                    sField = cmbMeterPipeIDFld.Text;
                    bIsPipe = optPipe.Checked;
                    string sType = "pipe";

                    if (optPipe.Checked)
                    {
                        sField = cmbMeterPipeIDFld.Text;
                        sType = "pipe";
                    }
                    else
                    {
                        sField = cmbMeterJunctionIDFld.Text;
                        sType = "junction";
                    }

                    if (string.IsNullOrEmpty(sLayer) || string.IsNullOrEmpty(sField))
                    {
                        if (string.IsNullOrEmpty(sLayer))
                        {
                            System.Windows.Forms.MessageBox.Show("Please select a meter layer.", "Meter Connection");
                            return;
                        }

                        if (string.IsNullOrEmpty(sField))
                        {
                            System.Windows.Forms.MessageBox.Show("Please select a " + sType + " ID field of the meter layer.", "Meter Connection");
                            return;
                        }
                    }
                    else
                    {
                        // Finds layers by name, including those inside group layers, and takes the
                        // first FeatureLayer.
                        pDemandLayer = (from lyr in MapView.Active.Map.FindLayers(sLayer, true) where lyr is FeatureLayer select lyr as FeatureLayer).FirstOrDefault();
                    }

                    // Reached with empty inputs only if both were filled, so here null means the
                    // name lookup failed.
                    if (pDemandLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not find the meter layer.", MessageCategory.Error);
                        return;
                    }
                }));

                if (pDemandLayer == null) return;

                BackgroundWorker pWorker = sender as BackgroundWorker;
                // The progress form's shared status object gets the worker and event args, so
                // CreateConnectionAsync can report progress and honor cancellation through them.
                ProgressStatusInfo pProgressInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
                pProgressInfo.Worker = pWorker;
                pProgressInfo.WorkEventArgs = e;
                pProgressInfo.Message = "Creating meter connections...";

                Task pTask = CreateConnectionAsync(bIsPipe, pDemandLayer, sField, pProgressInfo);

                //wait until the background task is completed
                while (!pTask.Wait(100))
                {
                    // Waits for the task in 100 ms slices and pumps Windows messages between
                    // slices.
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (Exception pEx)
            {
                // Exceptions thrown by the task come through Task.Wait wrapped in an
                // AggregateException, so the shown message is the wrapper's.
                ServiceModule.ShowMsg(pEx.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Chooses the asset layer and ID field from the registered pipe or junction mapping. It
        /// then matches each asset's ID against sAssetIDFld on the meter layer and links the meters
        /// to a point on the asset.
        /// </summary>
        private async Task CreateConnectionAsync(bool bIsPipe, FeatureLayer pDemandLayer, string sAssetIDFld, ProgressStatusInfo pStatusInfo = null)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sMessageTitle = "Meter Connection";
            string sAssetLayer = "";
            string sField = "";
            if (bIsPipe)
            {
                sAssetLayer = pRegInfo.GetPipeLayerMappingInfo().LayerName;
                sField = pRegInfo.GetPipeLayerMappingInfo().IDField;
            }
            else
            {
                sAssetLayer = pRegInfo.GetJunctionLayerMappingInfo().LayerName;
                sField = pRegInfo.GetJunctionLayerMappingInfo().IDField;
            }

            if (string.IsNullOrEmpty(sAssetLayer))
            {
                System.Windows.Forms.MessageBox.Show("Asset layer is empty.", sMessageTitle);
                return;
            }

            if (string.IsNullOrEmpty(sField))
            {
                System.Windows.Forms.MessageBox.Show("Asset ID field is empty.", sMessageTitle);
                return;
            }


            FeatureLayer pAssetLayer = (from lyr in MapView.Active.Map.FindLayers(sAssetLayer, true) where lyr is FeatureLayer select lyr as FeatureLayer).FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the asset layer.", MessageCategory.Error);
                return;
            }

            // Column index used to read each asset's ID from the cursor rows; a negative value
            // means the field was not found.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field '" + sField + "'.", MessageCategory.Error);
                return;
            }

            MapView mapView = MapView.Active;
            if (mapView == null) return;

            int nTotal = 0;
            RowCursor pAssetCursor = null;

            //using selected set if any
            await QueuedTask.Run(async () =>
            {
                Selection pSelection = pAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    nTotal = (int)pSelection.GetCount();
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
            });

            //will use open MapView search cursor 
            if (pAssetCursor == null)
            {
                nTotal = (int)(await LayerWrapper.GetCount(pAssetLayer));
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }

            // With no assets, the Connections table is left untouched.
            if (nTotal < 1 || pAssetCursor == null) return;

            try
            {
                int nCounter = 0; //counter used to track progress

                await QueuedTask.Run(async () =>
                {
                    FeatureLayer pConnLayer = LayerWrapper.GetFeatureLayer("Connections");

                    //create a new layer named "Connections" if not exist in current project geodatabase
                    if (pConnLayer == null)
                    {
                        // The geodatabase is named after the project key plus ".gdb", and the
                        // class path is "<key>.gdb\Connections". If the key is empty or creation
                        // fails, pConnLayer stays null and the lambda returns.
                        string sProjectKey = ProjectService.GetInstance().GetProjectKey();
                        if (!string.IsNullOrEmpty(sProjectKey))
                        {
                            sProjectKey = sProjectKey + ".gdb";
                            if (GISTools.CreateServiceConnectionGeodatabase(sProjectKey, MapView.Active.Map.SpatialReference))
                            {
                                pConnLayer = await LayerWrapper.CreateFeatureLayerAsync(sProjectKey + "\\Connections", "Connections");
                            }
                        }
                    }

                    if (pConnLayer == null) return;

                    FeatureClass pConnFC = pConnLayer.GetFeatureClass();
                    // An empty QueryFilter deletes every existing row. Each run therefore replaces
                    // all connections, even when only a selection of assets is processed.
                    pConnFC.DeleteRows(new QueryFilter());
                    // One insert cursor and one row buffer are reused for every line; the buffer's
                    // values are overwritten before each insert.
                    using (InsertCursor pCursor = pConnFC.CreateInsertCursor())
                    using (RowBuffer pRowBuffer = pConnFC.CreateRowBuffer())
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            // The percentage is taken before incrementing. With nTotal = 8, the
                            // counts 0..7 give 0, 12, 25, 37, 50, 62, 75 and 87, and only values
                            // above the highest so far are reported. On cancel the loop breaks,
                            // but rows already inserted are still flushed below.
                            if (pStatusInfo != null && nTotal > 0)
                            {
                                if (pStatusInfo.Worker.CancellationPending)
                                {
                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                    break;
                                }

                                int nPercentage = 100 * nCounter / nTotal;
                                if (nPercentage > pStatusInfo.HighestPercentageReached)
                                {
                                    pStatusInfo.HighestPercentageReached = nPercentage;
                                    pStatusInfo.Worker.ReportProgress(nPercentage);
                                }

                                nCounter++;
                            }

                            Row pRow = pAssetCursor.Current;
                            string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                            // Rows with an empty ID are skipped after being counted for progress.
                            if (string.IsNullOrEmpty(sAssetID)) continue;

                            // Builds an equality clause on the meter ID field. Single quotes are
                            // doubled so an ID such as O'Hara becomes 'O''Hara', a valid literal.
                            RowCursor pSearchCursor = await LayerWrapper.Search(pDemandLayer, sAssetIDFld + "='" + sAssetID.Replace("'", "''") + "'", "");
                            if (pSearchCursor == null) continue;

                            Feature pFeature = (Feature)pRow;
                            Geometry pGeom = pFeature.GetShape();
                            MapPoint pTargetPT = null;
                            // Pipes connect at the midpoint of their polyline, junctions at their
                            // own point. Both casts assume the layer geometry matches the chosen
                            // mode.
                            if (bIsPipe)
                            {
                                pTargetPT = GISTools.GetMidPoint((Polyline)pGeom);
                            }
                            else
                            {
                                pTargetPT = (MapPoint)pGeom;
                            }

                            if (pTargetPT == null) continue;

                            while (pSearchCursor.MoveNext())
                            {
                                Feature pDemandFeature = (Feature)pSearchCursor.Current;

                                List<MapPoint> pointCol = new List<MapPoint>();
                                pointCol.Add((MapPoint)pDemandFeature.GetShape());
                                pointCol.Add(pTargetPT);
                                // Two-vertex line from the meter to the asset point, in the asset
                                // point's spatial reference. A meter whose ID matches is linked
                                // once for each such meter.
                                Polyline pLine = (Polyline)PolylineBuilderEx.CreatePolyline(pointCol, pTargetPT.SpatialReference);

                                //Set the attributes for your new feature.
                                pRowBuffer["Shape"] = pLine;
                                // AssetID and MeterID are written only if the Connections class
                                // has those fields; MeterID stores the meter's object ID as text.
                                if (pRowBuffer.FindField("AssetID") >= 0) pRowBuffer["AssetID"] = sAssetID;
                                if (pRowBuffer.FindField("MeterID") >= 0) pRowBuffer["MeterID"] = pDemandFeature.GetObjectID().ToString();

                                //Insert the new row.
                                pCursor.Insert(pRowBuffer);
                            }
                        }

                        // Writes the buffered inserts to the feature class.
                        pCursor.Flush();
                    }

                    mapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        private async void cmbMeterLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skipped during initialization; ReadDataAsync rebuilds the field combos itself.
            if (m_bInit) return;
            await ResetMeterLayerControls();
        }

        /// <summary>
        /// Clears both field combos and refills them with the same list: a blank entry followed by
        /// every string field of the selected layer. If no layer is selected or none is found, both
        /// stay empty without even the blank entry.
        /// </summary>
        private async Task ResetMeterLayerControls()
        {
            cmbMeterJunctionIDFld.Items.Clear();
            cmbMeterPipeIDFld.Items.Clear();
            string sLayer = cmbMeterLayer.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            FeatureLayer layer = (from lyr in MapView.Active.Map.FindLayers(sLayer, true) where lyr is FeatureLayer select lyr as FeatureLayer).FirstOrDefault();
            if (layer == null) return;

            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(layer);

            cmbMeterJunctionIDFld.Items.Add("");
            cmbMeterPipeIDFld.Items.Add("");

            foreach (Field fld in oList)
            {
                if (fld.FieldType == FieldType.String) cmbMeterJunctionIDFld.Items.Add(fld.Name);
                if (fld.FieldType == FieldType.String) cmbMeterPipeIDFld.Items.Add(fld.Name);
            }
        }

        /// <summary>
        /// Both field combos sit at the same spot, so only the one for the checked mode is visible,
        /// and the label follows the mode.
        /// </summary>
        private void ControlStatus()
        {
            lblAssetIDFld.Text = optPipe.Checked ? "Pipe ID field:" : "Junction ID field:";

            cmbMeterPipeIDFld.Visible = optPipe.Checked;
            cmbMeterJunctionIDFld.Visible = optJunction.Checked;
        }

        private void optPipe_CheckedChanged(object sender, EventArgs e)
        {
            ControlStatus();
        }

        private void optJunction_CheckedChanged(object sender, EventArgs e)
        {
            ControlStatus();
        }

        /// <summary>
        /// Disposes the designer component container when called from Dispose().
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
        /// Builds the layout and wires okButton_Click, cmbMeterLayer_SelectedIndexChanged and the
        /// two CheckedChanged handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.cmbMeterPipeIDFld = new System.Windows.Forms.ComboBox();
            this.lblAssetIDFld = new System.Windows.Forms.Label();
            this.cmbMeterJunctionIDFld = new System.Windows.Forms.ComboBox();
            this.cmbMeterLayer = new System.Windows.Forms.ComboBox();
            this.lblDataLayer = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.optPipe = new System.Windows.Forms.RadioButton();
            this.optJunction = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(271, 135);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "Create";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cmbMeterPipeIDFld
            // 
            this.cmbMeterPipeIDFld.FormattingEnabled = true;
            this.cmbMeterPipeIDFld.Location = new System.Drawing.Point(160, 87);
            this.cmbMeterPipeIDFld.Name = "cmbMeterPipeIDFld";
            this.cmbMeterPipeIDFld.Size = new System.Drawing.Size(211, 28);
            this.cmbMeterPipeIDFld.TabIndex = 36;
            // 
            // lblAssetIDFld
            // 
            this.lblAssetIDFld.AutoSize = true;
            this.lblAssetIDFld.Location = new System.Drawing.Point(15, 90);
            this.lblAssetIDFld.Name = "lblAssetIDFld";
            this.lblAssetIDFld.Size = new System.Drawing.Size(94, 20);
            this.lblAssetIDFld.TabIndex = 35;
            this.lblAssetIDFld.Text = "Pipe ID field:";
            // 
            // cmbMeterJunctionIDFld
            // 
            this.cmbMeterJunctionIDFld.FormattingEnabled = true;
            this.cmbMeterJunctionIDFld.Location = new System.Drawing.Point(159, 87);
            this.cmbMeterJunctionIDFld.Name = "cmbMeterJunctionIDFld";
            this.cmbMeterJunctionIDFld.Size = new System.Drawing.Size(212, 28);
            this.cmbMeterJunctionIDFld.TabIndex = 34;
            // 
            // cmbMeterLayer
            // 
            this.cmbMeterLayer.FormattingEnabled = true;
            this.cmbMeterLayer.Location = new System.Drawing.Point(159, 17);
            this.cmbMeterLayer.Name = "cmbMeterLayer";
            this.cmbMeterLayer.Size = new System.Drawing.Size(212, 28);
            this.cmbMeterLayer.TabIndex = 32;
            this.cmbMeterLayer.SelectedIndexChanged += new System.EventHandler(this.cmbMeterLayer_SelectedIndexChanged);
            // 
            // lblDataLayer
            // 
            this.lblDataLayer.AutoSize = true;
            this.lblDataLayer.Location = new System.Drawing.Point(15, 20);
            this.lblDataLayer.Name = "lblDataLayer";
            this.lblDataLayer.Size = new System.Drawing.Size(87, 20);
            this.lblDataLayer.TabIndex = 31;
            this.lblDataLayer.Text = "Meter layer:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 20);
            this.label1.TabIndex = 37;
            this.label1.Text = "Connect to";
            // 
            // optPipe
            // 
            this.optPipe.AutoSize = true;
            this.optPipe.Location = new System.Drawing.Point(159, 50);
            this.optPipe.Name = "optPipe";
            this.optPipe.Size = new System.Drawing.Size(59, 24);
            this.optPipe.TabIndex = 38;
            this.optPipe.TabStop = true;
            this.optPipe.Text = "Pipe";
            this.optPipe.UseVisualStyleBackColor = true;
            this.optPipe.CheckedChanged += new System.EventHandler(this.optPipe_CheckedChanged);
            // 
            // optJunction
            // 
            this.optJunction.AutoSize = true;
            this.optJunction.Location = new System.Drawing.Point(264, 50);
            this.optJunction.Name = "optJunction";
            this.optJunction.Size = new System.Drawing.Size(84, 24);
            this.optJunction.TabIndex = 39;
            this.optJunction.TabStop = true;
            this.optJunction.Text = "Junction";
            this.optJunction.UseVisualStyleBackColor = true;
            this.optJunction.CheckedChanged += new System.EventHandler(this.optJunction_CheckedChanged);
            // 
            // frmCreateConnections
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(398, 188);
            this.Controls.Add(this.optJunction);
            this.Controls.Add(this.optPipe);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbMeterPipeIDFld);
            this.Controls.Add(this.lblAssetIDFld);
            this.Controls.Add(this.cmbMeterJunctionIDFld);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cmbMeterLayer);
            this.Controls.Add(this.lblDataLayer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreateConnections";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create Meter Connections";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
