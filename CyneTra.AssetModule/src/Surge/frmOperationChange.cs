/*
 * Edits one surge operational change record in a modal dialog. Init stores the record, fills the
 * type combo and selects the record's type. That selection makes the handler put the type's object
 * from GetObject into the property grid. OK copies that object's fields and the typed asset ID
 * back onto the record and sets m_bOK. The toolbar and select button pick assets on the map, add
 * or edit curves through model commands, and open the pump-file and inertia tools.
 */
using System;
using System.Data.Common;
using System.Windows.Forms;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;
using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using CyneTra.Core.Common;

namespace CyneTra.AssetModule.Surge
{
    public class frmOperationChange : Form
    {
        private Label label1;
        private ComboBox cmbType;
        private PropertyGrid propertyGrid1;
        private Button btnOK;
        private Button btnCancel;
        private Label lblID;
        private TextBox txtID;
        /// <summary>
        /// Record being edited: set by Init, read by the selection handler and written only by the
        /// OK handler.
        /// </summary>
        public SurgeOperationChange m_pData;
        /// <summary>
        /// Reset by Init and set only after the OK handler has copied the grid values back, so
        /// callers can tell OK from Cancel.
        /// </summary>
        public bool m_bOK = false;
        private ToolStrip toolStripOperation;
        private Button btnSelect;
        private ToolStripButton btnOperationAddCurve;
        private ToolStripButton btnOperationEditCurve;
        private ToolStripButton btnPumpFile;
        private ToolStripButton btnInertiaCalculator;
        private System.ComponentModel.IContainer components = null;

        public frmOperationChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call before showing the dialog; the items must exist before ReadData sets SelectedIndex.
        /// </summary>
        public bool Init(SurgeOperationChange pData)
        {
            m_bOK = false;
            m_pData = pData;
            if (!InitControls()) return false;
            return ReadData();
        }

        private bool InitControls()
        {
            // Clearing first stops repeated Init calls from stacking duplicate items. Item order
            // must follow SurgeOperationChangeType, because indexes are cast straight to that
            // enum.
            cmbType.Items.Clear();
            cmbType.Items.Add("Pump");
            cmbType.Items.Add("Valve");
            cmbType.Items.Add("Demand");
            return true;
        }

        private bool ReadData()
        {
            // Clear left the index at -1, so this assignment raises SelectedIndexChanged. For
            // example, a Valve type gives index 1, the grid shows the valve object and the label
            // reads "Valve ID". A Type outside 0 to 2 makes the assignment throw.
            cmbType.SelectedIndex = (int)m_pData.Type;
            txtID.Text = m_pData.AssetID;
            return true;
        }

        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clear and other resets can raise the event with index -1.
            if (cmbType.SelectedIndex < 0) return;
            SurgeOperationChangeType nType = (SurgeOperationChangeType)cmbType.SelectedIndex;

            // Switching the type in the combo swaps the grid to that type's object from the
            // record.
            propertyGrid1.SelectedObject = m_pData.GetObject(nType);
            propertyGrid1.Refresh();

            switch (nType)
            {
                case SurgeOperationChangeType.Pump:
                    lblID.Text = "Pump ID";
                    break;
                case SurgeOperationChangeType.Valve:
                    lblID.Text = "Valve ID";
                    break;
                case SurgeOperationChangeType.Demand:
                    lblID.Text = "Junction ID";
                    break;
            }
            // The pump file and inertia tools apply only to pumps, so they are hidden for valves
            // and demands.
            btnPumpFile.Visible = (nType == SurgeOperationChangeType.Pump);
            btnInertiaCalculator.Visible = (nType == SurgeOperationChangeType.Pump);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The record's type follows the combo, so changing the type before OK changes the
            // record's type. Each cast below relies on the grid still holding the object for that
            // type.
            m_pData.Type = (SurgeOperationChangeType)cmbType.SelectedIndex;

            // Pumps copy the most fields, valves fewer, demands only CurveID. Fields outside the
            // chosen branch keep whatever the record already held.
            if (m_pData.Type == SurgeOperationChangeType.Pump)
            {
                OperationPump pump = (OperationPump)propertyGrid1.SelectedObject;

                m_pData.CurveID = pump.CurveID;
                m_pData.BypassInstalled = pump.BypassInstalled;
                m_pData.BypassDiameter = pump.BypassDiameter;
                m_pData.BypassLossCoeff = pump.BypassLossCoeff;
                m_pData.CVInstalled = pump.CVInstalled;
                m_pData.ReopenCV = pump.ReopenCV;
                m_pData.CVDiameter = pump.CVDiameter;
                m_pData.CVCoeff = pump.CVCoeff;
                m_pData.CVTime = pump.CVTime;
                m_pData.CVOpenCurve = pump.CVOpenCurve;
                m_pData.CVCloseCurve = pump.CVCloseCurve;
                m_pData.UsePumpFile = pump.UsePumpFile;
                m_pData.PumpFile = pump.PumpFile;
                m_pData.Ratchet = pump.Ratchet;
                m_pData.Efficiency = pump.Efficiency;
                m_pData.RatedHead = pump.RatedHead;
                m_pData.RatedFlow = pump.RatedFlow;
                m_pData.RatedSpeed = pump.RatedSpeed;
                m_pData.Inertia = pump.Inertia;
            }
            else if (m_pData.Type == SurgeOperationChangeType.Valve)
            {
                OperationValve valve = (OperationValve)propertyGrid1.SelectedObject;
                m_pData.CurveID = valve.CurveID;
                m_pData.ValveType = valve.ValveType;
                m_pData.ValveChangeType = valve.ValveChangeType;
                m_pData.PCVCurve = valve.PCVCurve;
                m_pData.CVInstalled = valve.CVInstalled;
                m_pData.ReopenCV = valve.ReopenCV;
                m_pData.CVDiameter = valve.CVDiameter;
                m_pData.CVCoeff = valve.CVCoeff;
                m_pData.CVTime = valve.CVTime;
            }
            else
            {
                OperationDemand demand = (OperationDemand)propertyGrid1.SelectedObject;
                m_pData.CurveID = demand.CurveID;
            }

            // The ID is taken as typed or picked and is not checked against the map.
            m_pData.AssetID = txtID.Text;
            m_bOK = true;
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            // Any live selection still pending is ended before a new one starts.
            AssetModule.CancelLiveSelect();
            string strAssetID = "";
            // Index 1 picks valves, 2 picks junctions, and anything else, including 0 or -1, picks
            // pumps.
            if (cmbType.SelectedIndex == 1)
            {
                //Valve
                CyneTra.Application.ServiceModule.ShowMsg("Please select a valve on the map.");
                strAssetID = AssetModule.GetLiveSelectAsset(this, AssetIDType.Valve);
            }
            else if (cmbType.SelectedIndex == 2)
            {
                //Demand, Junction
                CyneTra.Application.ServiceModule.ShowMsg("Please select a junction on the map.");
                strAssetID = AssetModule.GetLiveSelectAsset(this, AssetIDType.Junction);
            }
            else
            {
                //Pump
                CyneTra.Application.ServiceModule.ShowMsg("Please select a pump on the map.");
                strAssetID = AssetModule.GetLiveSelectAsset(this, AssetIDType.Pump);
            }

            // An empty result means nothing was picked; the text box keeps its old value.
            if (string.IsNullOrEmpty(strAssetID)) return;
            txtID.Text = strAssetID;

            AssetModule.CancelLiveSelect();
            // Errors when returning focus are ignored.
            try
            {
                Focus();
            }
            catch (Exception)
            {
            }
        }

        private void btnOperationAddCurve_Click(object sender, EventArgs e)
        {
            // A null curve means no curve was created, so no command is sent.
            Curve pCurve = SurgeModelInfo.GetNewOperationChangeCurve();
            if (pCurve == null) return;


            // Sends the new curve's values as a ModifyCurve command with an empty ID.
            ModelCmdInfo pInfo = new ModelCmdInfo();
            pInfo.ModelCmdType = ModelCmdType.ModifyCurve;
            pInfo.ID = "";
            pInfo.DataObject = pCurve.Values;
            pInfo.SubType = 4;


            CyneTra.Application.ModelService.GetInstance().RunModelCmd(pInfo);
        }

        private void btnOperationEditCurve_Click(object sender, EventArgs e)
        {
            // Nothing happens when the grid is empty.
            if (propertyGrid1.SelectedObject == null) { }
            else
            {
                object pObj = propertyGrid1.SelectedObject;
                if (pObj == null) return;

                // The curve to edit is the selected grid row: its property name must contain
                // "Curve", and its value, as text, is used as the curve ID.
                GridItem gridItem = propertyGrid1.SelectedGridItem;
                if (gridItem == null || gridItem.PropertyDescriptor == null) return;
                string strField = gridItem.PropertyDescriptor.Name;
                if (string.IsNullOrEmpty(strField)) return;
                object pFieldValue = gridItem.Value;
                if (pFieldValue == null) return;
                string strLabel = StringHandling.DBObj2Str(pFieldValue);
                if (string.IsNullOrEmpty(strLabel)) return;

                // The command is not sent when there is no asset service instance.
                if (CyneTra.Application.AssetService.GetInstance() == null) return;



                // For example, with Pump chosen, a CurveID row valued "C1" sends RenameCurve for
                // "C1". A valve's PCVCurve row, or a pump's CV curve rows, send ModifyCurve
                // instead.
                if (strField.IndexOf("Curve") >= 0)
                {
                    if (cmbType.SelectedIndex == (int)SurgeOperationChangeType.Pump && strField == "CurveID")
                    {
                        CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                        {
                            ModelCmdType = ModelCmdType.RenameCurve,
                            ID = strLabel
                        });
                    }
                    else
                        CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                        {
                            ModelCmdType = ModelCmdType.ModifyCurve,
                            ID = strLabel
                        });

                }
            }
        }

        private void btnPumpFile_Click(object sender, EventArgs e)
        {
            // Acts only for a pump that names a pump file.
            if (cmbType.SelectedIndex != (int)SurgeOperationChangeType.Pump) return;
            OperationPump tmpPump = ((OperationPump)propertyGrid1.SelectedObject);
            if (tmpPump == null || string.IsNullOrEmpty(tmpPump.PumpFile)) return;

            // A null result means the named file could not be loaded.
            SurgePumpFile pFile = SurgeUtl.GetPumpFile(tmpPump.PumpFile);
            if (pFile == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Invalid pump file.");
                return;
            }

            frmSurgePumpFile frm = new frmSurgePumpFile();
            if (!frm.Init(pFile, false)) return;
            frm.ShowDialog(this);
        }

        private void btnInertiaCalculator_Click(object sender, EventArgs e)
        {
            if (cmbType.SelectedIndex != (int)SurgeOperationChangeType.Pump) return;
            OperationPump tmpPump = ((OperationPump)propertyGrid1.SelectedObject);

            // Seeds the calculator with the pump's rated values and the model's flow unit; the
            // dialog edits this object in place.
            SurgePumpInertia tmpInfo = new SurgePumpInertia();
            tmpInfo.RatedFlow = tmpPump.RatedFlow;
            tmpInfo.RatedHead = tmpPump.RatedHead;
            tmpInfo.RatedSpeed = tmpPump.RatedSpeed;
            tmpInfo.Efficiency = tmpPump.Efficiency;
            tmpInfo.FlowUnit = ModelWrapper.GetFlowUnit();

            frmInertiaCalculator frm = new frmInertiaCalculator();
            if (!frm.Init(tmpInfo)) return;

            frm.ShowDialog(this);
            if (!frm.m_bOK) return;

            // Results are applied only after OK and only when the calculator produced a pump file.
            if (string.IsNullOrEmpty(tmpInfo.PumpFile)) return;

            tmpPump.PumpFile = tmpInfo.PumpFile;
            // Inertia is changed only when a combined value was returned; otherwise the pump keeps
            // its old inertia.
            if (tmpInfo.CombinedOldPump.HasValue == true) tmpPump.Inertia = (double)tmpInfo.CombinedOldPump;
            tmpPump.RatedFlow = tmpInfo.RatedFlow;
            tmpPump.RatedHead = tmpInfo.RatedHead;
            tmpPump.RatedSpeed = tmpInfo.RatedSpeed;
            tmpPump.Efficiency = tmpInfo.Efficiency;

            // Values were set directly on the grid's object, so the grid must be refreshed to show
            // them.
            propertyGrid1.Refresh();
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
        /// Builds the layout. btnOK and btnCancel carry DialogResult values, so either one closes
        /// the dialog; OK runs its click handler first.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmOperationChange));
            this.label1 = new System.Windows.Forms.Label();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblID = new System.Windows.Forms.Label();
            this.txtID = new System.Windows.Forms.TextBox();
            this.btnSelect = new System.Windows.Forms.Button();
            this.toolStripOperation = new System.Windows.Forms.ToolStrip();
            this.btnOperationAddCurve = new System.Windows.Forms.ToolStripButton();
            this.btnOperationEditCurve = new System.Windows.Forms.ToolStripButton();
            this.btnPumpFile = new System.Windows.Forms.ToolStripButton();
            this.btnInertiaCalculator = new System.Windows.Forms.ToolStripButton();
            this.toolStripOperation.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(97, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Change Type:";
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.FormattingEnabled = true;
            this.cmbType.Location = new System.Drawing.Point(119, 11);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(374, 28);
            this.cmbType.TabIndex = 1;
            this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Location = new System.Drawing.Point(15, 107);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.propertyGrid1.Size = new System.Drawing.Size(478, 436);
            this.propertyGrid1.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(399, 549);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 29);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(15, 549);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 29);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblID
            // 
            this.lblID.AutoSize = true;
            this.lblID.Location = new System.Drawing.Point(15, 50);
            this.lblID.Name = "lblID";
            this.lblID.Size = new System.Drawing.Size(66, 20);
            this.lblID.TabIndex = 5;
            this.lblID.Text = "Asset ID:";
            // 
            // txtID
            // 
            this.txtID.Location = new System.Drawing.Point(119, 47);
            this.txtID.Name = "txtID";
            this.txtID.Size = new System.Drawing.Size(334, 27);
            this.txtID.TabIndex = 6;
            // 
            // btnSelect
            // 
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.Location = new System.Drawing.Point(459, 47);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(34, 27);
            this.btnSelect.TabIndex = 77;
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // toolStripOperation
            // 
            this.toolStripOperation.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripOperation.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripOperation.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnOperationAddCurve,
            this.btnOperationEditCurve,
            this.btnPumpFile,
            this.btnInertiaCalculator});
            this.toolStripOperation.Location = new System.Drawing.Point(15, 77);
            this.toolStripOperation.Name = "toolStripOperation";
            this.toolStripOperation.Size = new System.Drawing.Size(498, 27);
            this.toolStripOperation.TabIndex = 78;
            this.toolStripOperation.Text = "toolStrip8";
            // 
            // btnOperationAddCurve
            // 
            this.btnOperationAddCurve.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationAddCurve.Image")));
            this.btnOperationAddCurve.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationAddCurve.Name = "btnOperationAddCurve";
            this.btnOperationAddCurve.Size = new System.Drawing.Size(102, 24);
            this.btnOperationAddCurve.Text = "Add Curve";
            this.btnOperationAddCurve.Click += new System.EventHandler(this.btnOperationAddCurve_Click);
            // 
            // btnOperationEditCurve
            // 
            this.btnOperationEditCurve.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationEditCurve.Image")));
            this.btnOperationEditCurve.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationEditCurve.Name = "btnOperationEditCurve";
            this.btnOperationEditCurve.Size = new System.Drawing.Size(100, 24);
            this.btnOperationEditCurve.Text = "Edit Curve";
            this.btnOperationEditCurve.Click += new System.EventHandler(this.btnOperationEditCurve_Click);
            // 
            // btnPumpFile
            // 
            this.btnPumpFile.Image = ((System.Drawing.Image)(resources.GetObject("btnPumpFile.Image")));
            this.btnPumpFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPumpFile.Name = "btnPumpFile";
            this.btnPumpFile.Size = new System.Drawing.Size(98, 24);
            this.btnPumpFile.Text = "Pump File";
            this.btnPumpFile.Click += new System.EventHandler(this.btnPumpFile_Click);
            // 
            // btnInertiaCalculator
            // 
            this.btnInertiaCalculator.Image = ((System.Drawing.Image)(resources.GetObject("btnInertiaCalculator.Image")));
            this.btnInertiaCalculator.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnInertiaCalculator.Name = "btnInertiaCalculator";
            this.btnInertiaCalculator.Size = new System.Drawing.Size(146, 24);
            this.btnInertiaCalculator.Text = "Inertia Calculator";
            this.btnInertiaCalculator.Click += new System.EventHandler(this.btnInertiaCalculator_Click);
            // 
            // frmOperationChange
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(508, 595);
            this.Controls.Add(this.toolStripOperation);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.txtID);
            this.Controls.Add(this.lblID);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.propertyGrid1);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmOperationChange";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Surge Operational Change";
            this.toolStripOperation.ResumeLayout(false);
            this.toolStripOperation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
