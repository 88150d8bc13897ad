/*
 * Edits one SurgeTank in a dialog. Init stores the object and fills the type list, then ReadData
 * selects the entry for the stored type, which raises SelectedIndexChanged and puts the matching
 * sub-object from GetObject into the property grid. On OK the grid's sub-object is cast to the
 * chosen type and its fields are copied into the SurgeTank, after which the two text boxes
 * overwrite AssetID and NodeID. The two select buttons fill the ID boxes through live selection on
 * the map, and the curve buttons send WaterCurveEdit commands to ModelService. Init must run
 * before the form is shown, because every handler dereferences m_pData.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Water.Surge;

namespace CyneTra.AssetModule.Surge
{
    public partial class frmSurgeTank : Form
    {
        #region init

        /// <summary>
        /// The instance handed to Init. btnOK_Click writes the edited values straight into it, so
        /// the caller sees the changes without any copy back; no shown path writes to it on Cancel.
        /// </summary>
        public SurgeTank m_pData;

        /// <summary>
        /// Set to false by Init and to true only as the last step of btnOK_Click, so callers can
        /// read it after the dialog closes to tell whether values were written.
        /// </summary>
        public bool m_bOK = false;

        /// <summary>
        /// Builds the controls only; the type list and data are empty until Init is called.
        /// </summary>
        public frmSurgeTank()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false only if a step fails; as written, InitControls and ReadData both return
        /// true, so any failure shows up as an exception rather than as false.
        /// </summary>
        public bool Init(SurgeTank pData)
        {
            m_bOK = false;
            m_pData = pData;
                   
            // The combo items must exist before ReadData sets SelectedIndex; setting an index on
            // an empty ComboBox throws ArgumentOutOfRangeException.
            if (!InitControls())
                return false;          

            return ReadData(); 
        }

        private bool InitControls()
        {
            // The list index is cast to and from SurgeTankType with no lookup, so the insertion
            // order below must follow the enum's numbering, and reordering or inserting an entry
            // shifts every type after it. Clearing first keeps a repeated Init call from adding
            // duplicate entries.
            cmbType.Items.Clear();
            cmbType.Items.Add("Open Tank");
            cmbType.Items.Add("One Way Tank");            
            cmbType.Items.Add("Closed Tank");  
            cmbType.Items.Add("Bladder Tank");                    
            cmbType.Items.Add("1- or 2-Stage Air Valve");
            cmbType.Items.Add("3-Stage Air Valve");
            cmbType.Items.Add("Pressure Relief Valve");
            cmbType.Items.Add("Surge Anticipation Valve");
            cmbType.Items.Add("Hydraulically-Actuated Surge Anticipation Valve");
            cmbType.Items.Add("Electronically-Actuated Surge Anticipation Valve");
            cmbType.Items.Add("Rupture Disk ");
            return true;
        }

        private bool ReadData()
        {
            // On a new form SelectedIndex starts at -1, so this assignment raises
            // SelectedIndexChanged and fills the property grid. A Type value outside 0 to 10
            // throws here, because the list has eleven entries.
            cmbType.SelectedIndex = (int)m_pData.Type;
            // The text boxes are filled after the grid, so they show the SurgeTank's own IDs
            // whatever the sub-object holds.
            txtID.Text = m_pData.AssetID;
            txtNodeID.Text = m_pData.NodeID;
            return true;
        }

        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each change of type replaces the grid's object. Edits made to the previous type's
            // object are not kept, because btnOK_Click reads only the object selected at that
            // moment.
            propertyGrid1.SelectedObject = m_pData.GetObject((SurgeTankType)cmbType.SelectedIndex);
            propertyGrid1.Refresh();

            // Indexes 6 to 9 are the relief valve and the three anticipation valve entries, and
            // only they use a monitoring node. For other types the fields are disabled, but their
            // text stays and is still written to NodeID on OK.
            lblNodeID.Enabled = (cmbType.SelectedIndex == 6 || cmbType.SelectedIndex == 7 || cmbType.SelectedIndex == 8 || cmbType.SelectedIndex == 9);
            txtNodeID.Enabled = (cmbType.SelectedIndex == 6 || cmbType.SelectedIndex == 7 || cmbType.SelectedIndex == 8 || cmbType.SelectedIndex == 9);
            btnSelectNode.Enabled = (cmbType.SelectedIndex == 6 || cmbType.SelectedIndex == 7 || cmbType.SelectedIndex == 8 || cmbType.SelectedIndex == 9);

            // Indexes 0 to 3 are the four tank entries, the only branches in btnOK_Click that copy
            // VolumeCurveId.
            btnOperationAddCurve.Enabled = cmbType.SelectedIndex <= 3;
            btnOperationEditCurve.Enabled = cmbType.SelectedIndex <= 3;

        }

        #endregion

        #region event

        /// <summary>
        /// The designer gives btnOK DialogResult.OK, so the form closes once this handler returns.
        /// Each cast below matches the grid's object, because cmbType_SelectedIndexChanged chose
        /// that object from the same index. Each branch copies only that type's fields, and any
        /// other field on m_pData keeps its earlier value.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            m_pData.Type = (SurgeTankType)cmbType.SelectedIndex;

            if (m_pData.Type == SurgeTankType.OpenTank)
            {
                OpenTank pSubData = (OpenTank)propertyGrid1.SelectedObject;
                // This AssetID is replaced by txtID.Text further down, as it is in every branch.
                m_pData.AssetID = pSubData.AssetID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;                
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.InitLevel = pSubData.InitLevel;
                m_pData.MaxLevel = pSubData.MaxLevel;
                m_pData.TankDiameter = pSubData.TankDiameter;
                m_pData.VolumeCurveId = pSubData.VolumeCurveId;
            }
            else if (m_pData.Type == SurgeTankType.OneWayTank)
            {
                OneWayTank pSubData = (OneWayTank)propertyGrid1.SelectedObject;
                m_pData.AssetID = pSubData.AssetID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;                
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.InitLevel = pSubData.InitLevel;
                m_pData.TankDiameter = pSubData.TankDiameter;
                m_pData.CVDiameter = pSubData.CVDiameter;
                m_pData.CVLossCoefficient = pSubData.CVLossCoefficient;
                m_pData.CVTime = pSubData.CVTime;
                m_pData.VolumeCurveId = pSubData.VolumeCurveId;
            }
            else if (m_pData.Type == SurgeTankType.ClosedTank)
            {
                ClosedTank pSubData = (ClosedTank)propertyGrid1.SelectedObject;
                m_pData.AssetID = pSubData.AssetID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;
                m_pData.TankVol = pSubData.TankVol;
                m_pData.InitAirVol = pSubData.InitAirVol;
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.InitLevel = pSubData.InitLevel;
                m_pData.TankDiameter = pSubData.TankDiameter;
                m_pData.ExpansionConstant = pSubData.ExpansionConstant;
                m_pData.TankShape = pSubData.TankShape;
                m_pData.VolumeCurveId = pSubData.VolumeCurveId;
                m_pData.CalInitLevel = pSubData.CalInitLevel;
                m_pData.Hybrid = pSubData.Hybrid;
            }
            else if (m_pData.Type == SurgeTankType.BladderTank)
            {
                BladderTank pSubData = (BladderTank)propertyGrid1.SelectedObject;
                m_pData.AssetID = pSubData.AssetID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;                
                m_pData.TankVol = pSubData.TankVol;
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.InitLevel = pSubData.InitLevel;
                m_pData.TankDiameter = pSubData.TankDiameter;
                m_pData.PresetPressure = pSubData.PresetPressure;
                m_pData.ExpansionConstant = pSubData.ExpansionConstant;
                m_pData.TankShape = pSubData.TankShape;
                m_pData.VolumeCurveId = pSubData.VolumeCurveId;
                m_pData.CalInitLevel = pSubData.CalInitLevel;
            }
            else if (m_pData.Type == SurgeTankType.AirValve)
            {
                AirValve pSubData = (AirValve)propertyGrid1.SelectedObject;
                m_pData.AssetID = pSubData.AssetID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;
                m_pData.InitAVAirVol = pSubData.InitAVAirVol;
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.ExpansionConstant = pSubData.ExpansionConstant;
            }
            else if (m_pData.Type == SurgeTankType.AirValve3S)
            {
                AirValve3Stage pSubData = (AirValve3Stage)propertyGrid1.SelectedObject;
                m_pData.AssetID = pSubData.AssetID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;
                m_pData.InitAVAirVol = pSubData.InitAVAirVol;
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.ExpansionConstant = pSubData.ExpansionConstant;
                m_pData.SwitchType = pSubData.SwitchType;
                m_pData.SwitchDelay = pSubData.SwitchDelay;
                m_pData.SwitchOutletDiameter = pSubData.SwitchOutletDiameter;
                m_pData.SwitchValue = pSubData.SwitchValue;
            }
            else if (m_pData.Type == SurgeTankType.PRV)
            {
                PRV pSubData = (PRV)propertyGrid1.SelectedObject;
                m_pData.AssetID = pSubData.AssetID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.OpenPressure = pSubData.OpenPressure;
                m_pData.ClosePressure = pSubData.ClosePressure;
                m_pData.ExternalPressure = pSubData.ExternalPressure;
                m_pData.OpenTime = pSubData.OpenTime;
                m_pData.CloseTime = pSubData.CloseTime;
            }
            else if (m_pData.Type == SurgeTankType.SAV)
            {
                SAV pSubData = (SAV)propertyGrid1.SelectedObject;
                m_pData.AssetID = pSubData.AssetID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.OpenPressure = pSubData.OpenPressure;
                m_pData.ExternalPressure = pSubData.ExternalPressure;
                m_pData.OpenTime = pSubData.OpenTime;
                m_pData.CloseTime = pSubData.CloseTime;
                m_pData.OpenDuration = pSubData.OpenDuration;
            }
            else if (m_pData.Type == SurgeTankType.HSAV)
            {
                HSAV pSubData = (HSAV)propertyGrid1.SelectedObject;
                m_pData.AssetID = pSubData.AssetID;
                // NodeID from the grid is overwritten by txtNodeID.Text further down, so only the
                // text box value takes effect.
                m_pData.NodeID = pSubData.NodeID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.ValveType = pSubData.ValveType;
                m_pData.ExternalPressure = pSubData.ExternalPressure;
                m_pData.OpenTime = pSubData.OpenTime;
                m_pData.CloseTime = pSubData.CloseTime;
                m_pData.LPPOpenTime = pSubData.LPPOpenTime;
                m_pData.LPPCloseTime = pSubData.LPPCloseTime;
                m_pData.LPPPressure = pSubData.LPPPressure;
                m_pData.HPPPressure = pSubData.HPPPressure;
            }
            else if (m_pData.Type == SurgeTankType.ESAV)
            {
                ESAV pSubData = (ESAV)propertyGrid1.SelectedObject;
                m_pData.AssetID = pSubData.AssetID;
                m_pData.NodeID = pSubData.NodeID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.ValveType = pSubData.ValveType;
                m_pData.ExternalPressure = pSubData.ExternalPressure;
                m_pData.OpenTime = pSubData.OpenTime;
                m_pData.CloseTime = pSubData.CloseTime;
                m_pData.DownOpenTime = pSubData.DownOpenTime;
                m_pData.DownCloseTime = pSubData.DownCloseTime;
                m_pData.FullTime = pSubData.FullTime;               
                m_pData.HPPPressure = pSubData.HPPPressure;
                m_pData.SwitchDelay = pSubData.SwitchDelay;                
            }
            else if (m_pData.Type == SurgeTankType.RuptureDisk)
            {
                RuptureDisk pSubData = (RuptureDisk)propertyGrid1.SelectedObject;
                m_pData.AssetID = pSubData.AssetID;
                m_pData.InletDiameter = pSubData.InletDiameter;
                m_pData.OutletDiameter = pSubData.OutletDiameter;
                m_pData.Minorloss = pSubData.Minorloss;
                m_pData.OpenPressure = pSubData.OpenPressure; 
            }

            // common
            m_pData.AssetID = txtID.Text;
            // These run after every branch, so the text box values override any AssetID or NodeID
            // copied from the sub-object. NodeID is written even when its text box is disabled for
            // the chosen type.
            m_pData.NodeID = txtNodeID.Text;

            // Runs only if no cast above throws, so true means every field for the chosen type was
            // copied.
            m_bOK = true;
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            // Any live selection still pending is cancelled before a new one starts, so only one
            // selection request is active at a time.
            AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please select a junction.", Core.Common.MessageCategory.Warning, null);
            string strID = AssetModule.GetLiveSelectAsset(this, Core.Info.AssetIDType.Junction);
            // An empty result leaves txtID unchanged and returns without the second
            // CancelLiveSelect call.
            if (string.IsNullOrEmpty(strID))
                return;
            txtID.Text = strID;
            AssetModule.CancelLiveSelect();
            // Any exception from Focus is caught and ignored, so the handler still ends normally.
            try
            {
                this.Focus();
            }
            catch (Exception) { }
        }

        private void btnSelectNode_Click(object sender, EventArgs e)
        {
            // Same sequence as btnSelect_Click, but it asks for a Node asset and fills txtNodeID.
            AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please select a node.", Core.Common.MessageCategory.Warning, null);
            string strID = AssetModule.GetLiveSelectAsset(this, Core.Info.AssetIDType.Node);
            if (string.IsNullOrEmpty(strID))
                return;
            txtNodeID.Text = strID;
            AssetModule.CancelLiveSelect();
            try
            {
                this.Focus();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Starts a new surge tank volume curve with a single point (1, 1). Only the Values array
        /// goes into the command, with an empty ID and SubType 1; the curve's own ID and Type are
        /// not sent, and the grid's VolumeCurveId is not changed here.
        /// </summary>
        private void btnOperationAddCurve_Click(object sender, EventArgs e)
        {
            Core.Water.Curve curve = new Core.Water.Curve();
            curve.Type = Core.Water.WaterCurveType.SurgeTankVol;
            curve.ID = "Surge Tank Volume";
            curve.Values = new float[1][];
            curve.Values[0] = new float[2];
            curve.Values[0][0] = 1;
            curve.Values[0][1] = 1;

            Core.Water.ModelCmdInfo info = new Core.Water.ModelCmdInfo();
            info.ModelCmdType = Core.Water.ModelCmdType.WaterCurveEdit;
            info.ID = "";
            info.DataObject = curve.Values;
            info.SubType = 1;

            ModelService.GetInstance().RunModelCmd(info);
        }

        /// <summary>
        /// Opens the curve named by the highlighted grid row. Each lookup returns silently when
        /// something is missing: no row, no descriptor, an empty name, a null value or an empty
        /// converted ID.
        /// </summary>
        private void btnOperationEditCurve_Click(object sender, EventArgs e)
        {
            if (propertyGrid1.SelectedObject == null)
            {
            }
            else
            {
                // Get selected object
                object obj = propertyGrid1.SelectedObject;
                if (obj == null)
                    return;

                // Get selected grid item
                GridItem item = propertyGrid1.SelectedGridItem;
                if (item == null || item.PropertyDescriptor == null)
                    return;

                // Get selected content
                string field = item.PropertyDescriptor.Name;
                if (string.IsNullOrEmpty(field))
                    return;

                object valueObj = item.Value;
                if (valueObj == null)
                    return;

                string id = Core.Utl.StringHandling.DBObj2Str(valueObj);
                if (string.IsNullOrEmpty(id))
                    return;

                AssetService print_asset_service = AssetService.GetInstance();
                if (print_asset_service == null)
                    return;

                // The match is case-sensitive and finds "Curve" anywhere in the property name. For
                // example, with the VolumeCurveId row highlighted and a value of C1, a
                // WaterCurveEdit is sent with ID C1; with the InletDiameter row highlighted,
                // nothing is sent.
                if (field.IndexOf("Curve") >= 0)
                {
                    Core.Water.ModelCmdInfo info = new Core.Water.ModelCmdInfo();
                    info.ModelCmdType = Core.Water.ModelCmdType.WaterCurveEdit;
                    info.ID = id;
                    ModelService.GetInstance().RunModelCmd(info);
                }
            }
        }

        #endregion
    }
}
