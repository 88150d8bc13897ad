/*
 * Edits one subcatchment calibration record in a dialog. It loads telemetry for a chosen data
 * source, lists the sensor assets in it, and plots each sensor's measured values against the
 * active scenario's model output and the latest calibration-run output. Init fills the controls
 * and reads the record while m_bInit is set; choosing a parameter loads m_pList and fills
 * lstAssets; choosing an asset redraws the chart and flashes the asset on the map. Each slider and
 * its text box update each other, and slider changes reach SilentRun, which saves the record and
 * runs the sensitivity model when AutoRun is on. The Run button saves, exports the inp file and
 * runs the model on a background worker. Apply scales the in-memory subcatchments, and closing
 * asks whether to save the record.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Application;
using CyneTra.Core.Utl;
using CyneTra.AssetModule.Telemetry;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MapView = ArcGIS.Desktop.Mapping.MapView;
using DevExpress.XtraEditors;
using DevExpress.XtraCharts;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Dialog that tunes eight subcatchment parameters as percent changes. It plots measured, model
    /// and calibrated curves for one sensor, runs the sensitivity calibration, and can scale the
    /// model's subcatchments by the tuned factors.
    /// </summary>
    public class frmEditSubcatchCal : Form
    {
        /// <summary>
        /// Calibration record being edited, set by Init. Most handlers read it without a null
        /// check, so Init must run before the dialog is used. SaveData copies the controls into it,
        /// RunCalibration and btnApplyModel_Click read its ParameterChanges, and a Yes on closing
        /// stores it through AssetService.
        /// </summary>
        private SubcatchCalibrationInfo m_pCalibrationInfo;
        /// <summary>
        /// Telemetry points for every asset of the selected data source. PopulateList groups them
        /// by AssetID to fill lstAssets, and RefreshChart filters them by the selected ID. It is
        /// replaced on each parameter selection and is null when loading fails.
        /// </summary>
        private List<TMDataPoint> m_pList;
        /// <summary>
        /// Telemetry dictionary of the selected data source, keyed by asset ID. It is used only to
        /// find a display name for the measured series.
        /// </summary>
        private Dictionary<string, TelemetryInfo> m_pTMDict;
        /// <summary>
        /// Parameter of the matched data source, not the combo text. TMUtl.GetOutputParameter turns
        /// it into the key read from output records and into the Y axis title.
        /// </summary>
        private string m_sParameter = "";

        /// <summary>
        /// Read by the caller after the dialog closes, to learn whether the record was saved to the
        /// database.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// When true, both GetDatapoints overloads plot the absolute value of every sample and
        /// output value.
        /// </summary>
        private bool m_bAbsoluteValue = false;
        /// <summary>
        /// Seconds between the first two measured samples. The model-output plot uses it when no
        /// step is given.
        /// </summary>
        private int m_nTimeStep = 3600;
        /// <summary>
        /// Set after the first successful export, so automatic runs reuse the inp file.
        /// </summary>
        private bool m_bINPCreated = false;

        /// <summary>
        /// Flow unit of the loaded model, read in InitControls. RefreshChart uses it to build the Y
        /// axis unit label. It stays CFS until InitControls runs.
        /// </summary>
        private SWMMFlowUnit m_nFlowUnit = SWMMFlowUnit.CFS;
        private bool m_bInit = false;

        private System.Windows.Forms.ToolStrip toolStrip7;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ListBox lstAssets;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbParameter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private DevExpress.XtraCharts.ChartControl chart;
        private DevExpress.XtraEditors.TrackBarControl trackWidth;
        private DevExpress.XtraEditors.TextEdit txtWidth;
        private System.Windows.Forms.CheckBox chkWidth;
        private DevExpress.XtraEditors.GroupControl groupControl2;
        private DevExpress.XtraEditors.GroupControl groupControl5;
        private DevExpress.XtraEditors.TextEdit txtNPerv;
        private System.Windows.Forms.CheckBox chkNPerv;
        private DevExpress.XtraEditors.TrackBarControl trackNPerv;
        private DevExpress.XtraEditors.GroupControl groupControl4;
        private DevExpress.XtraEditors.TextEdit txtImperv;
        private System.Windows.Forms.CheckBox chkImperv;
        private DevExpress.XtraEditors.TrackBarControl trackImperv;
        private DevExpress.XtraEditors.GroupControl groupControl3;
        private DevExpress.XtraEditors.TextEdit txtSlope;
        private System.Windows.Forms.CheckBox chkSlope;
        private DevExpress.XtraEditors.TrackBarControl trackSlope;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.GroupControl groupControl6;
        private DevExpress.XtraEditors.TextEdit txtNImperv;
        private System.Windows.Forms.CheckBox chkNImperv;
        private DevExpress.XtraEditors.TrackBarControl trackNImperv;
        private DevExpress.XtraEditors.GroupControl groupControl9;
        private DevExpress.XtraEditors.TextEdit txtZeroImperv;
        private System.Windows.Forms.CheckBox chkZeroImperv;
        private DevExpress.XtraEditors.TrackBarControl trackZeroImperv;
        private DevExpress.XtraEditors.GroupControl groupControl7;
        private DevExpress.XtraEditors.TextEdit txtDstoreImperv;
        private System.Windows.Forms.CheckBox chkDstoreImperv;
        private DevExpress.XtraEditors.TrackBarControl trackDstoreImperv;
        private DevExpress.XtraEditors.GroupControl groupControl8;
        private DevExpress.XtraEditors.TextEdit txtDstorePerv;
        private System.Windows.Forms.CheckBox chkDstorePerv;
        private DevExpress.XtraEditors.TrackBarControl trackDstorePerv;
        private System.Windows.Forms.ToolStripButton btnApplyModel;
        private System.Windows.Forms.Button btnDataSource;

        /// <summary>
        /// Designer container. InitializeComponent does not create it, so Dispose only disposes it
        /// when something else has set it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls only. No record is loaded until Init is called.
        /// </summary>
        public frmEditSubcatchCal()
        {
            // The designer code sets each slider's Value to 0 before wiring its EditValueChanged
            // handler, so no slider or text handler runs during construction.
            InitializeComponent();
        }
        /// <summary>
        /// Returns false only when InitControls cannot read a data source list. ReadData always
        /// returns true, so every other case returns true.
        /// </summary>
        public bool Init(SubcatchCalibrationInfo pCalibrationInfo)
        {
            // m_bInit stays true while the controls are filled, so their change events do not
            // start calibration runs.
            m_bInit = true;
            // Stored before InitControls, because InitTrackControls reads MaxLimit and
            // ParameterChanges from it.
            m_pCalibrationInfo = pCalibrationInfo;

            // ReadData runs after the combo is filled, because it selects the stored parameter by
            // its text.
            bool bRet = InitControls();
            if (bRet)
                bRet = ReadData();

            m_bInit = false;
            return bRet;
        }
        /// <summary>
        /// Called once per slider by InitTrackControls. Setting Value raises the slider's
        /// EditValueChanged, which writes the text box and calls SilentRun, so callers keep m_bInit
        /// set while it runs.
        /// </summary>
        private void InitTrackBar(DevExpress.XtraEditors.TrackBarControl trackBar, double rMaxLimit, double rValue)
        {
            // Sliders work in whole percent: a fraction of 0.5 becomes 50. The lower end is always
            // -100%. The upper end is MaxLimit * 100, with a floor of 0. Example: MaxLimit 1.5
            // gives a range of -100..150 with labels -100%, 0% and 150%.
            int nMaxLimit = (int)(rMaxLimit * 100);
            if (nMaxLimit < 0) nMaxLimit = 0;

            trackBar.Properties.Minimum = -100;
            trackBar.Properties.Maximum = nMaxLimit;

            // The value is rounded to the nearest percent: 0.257 becomes 26 and -0.257 becomes -26.
            // It is not clamped to the slider range here.
            int nValue = (int)Math.Round(rValue * 100);
            // Writing Value sends the fraction to the text box. The text handler multiplies it by
            // 100 and rounds it, which gives back the same whole percent.
            trackBar.Value = nValue;
            // Ticks every 25%, matching the -100% and 0% labels.
            trackBar.Properties.TickFrequency = 25;
            trackBar.Properties.TickStyle = System.Windows.Forms.TickStyle.BottomRight;
            trackBar.Properties.ShowLabels = true;

            trackBar.Properties.Labels.Clear();
            trackBar.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel("-100%", -100));
            // When MaxLimit is 0 or less, the upper end is already 0. The separate "0%" label is
            // skipped so it does not appear twice.
            if (nMaxLimit > 0)
              trackBar.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel("0%", 0));
            trackBar.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel(nMaxLimit.ToString() + "%", nMaxLimit));
        }
        /// <summary>
        /// Rebuilds the ranges and values of all eight sliders from the stored record. It leaves
        /// the "No change" checkboxes untouched. InitControls and btnOptions_Click call it.
        /// </summary>
        private void InitTrackControls()
        {
            // ParameterChanges and NoChanges use a fixed index per parameter: 0 Width, 1 Slope, 2
            // Imperv, 3 Zero Imperv, 4 N Imperv, 5 N Perv, 6 Dstore Imperv, 7 Dstore Perv. Zero
            // Imperv is the last slider on screen but has index 3, so ReadData, SaveData,
            // TrackValueChanged and btnApplyModel_Click must keep this same mapping.
            InitTrackBar(trackWidth, m_pCalibrationInfo.MaxLimit, m_pCalibrationInfo.ParameterChanges[0]);
            InitTrackBar(trackSlope, m_pCalibrationInfo.MaxLimit, m_pCalibrationInfo.ParameterChanges[1]);
            InitTrackBar(trackImperv, m_pCalibrationInfo.MaxLimit, m_pCalibrationInfo.ParameterChanges[2]);
            InitTrackBar(trackNImperv, m_pCalibrationInfo.MaxLimit, m_pCalibrationInfo.ParameterChanges[4]);
            InitTrackBar(trackNPerv, m_pCalibrationInfo.MaxLimit, m_pCalibrationInfo.ParameterChanges[5]);
            InitTrackBar(trackDstoreImperv, m_pCalibrationInfo.MaxLimit, m_pCalibrationInfo.ParameterChanges[6]);
            InitTrackBar(trackDstorePerv, m_pCalibrationInfo.MaxLimit, m_pCalibrationInfo.ParameterChanges[7]);
            InitTrackBar(trackZeroImperv, m_pCalibrationInfo.MaxLimit, m_pCalibrationInfo.ParameterChanges[3]);
        }
        private bool InitControls()
        {
            // The list is read again from AssetService here, in cmbParameter_SelectedIndexChanged
            // and in btnDataSource_Click. No copy is kept on the form.
            List<TelemetryDataSourceInfo> pDataSources = AssetService.GetInstance().GetTelemetryDatasources();
            // A null source list makes Init return false. An empty list still opens the dialog,
            // just with no parameters to choose from.
            if (pDataSources == null) return false;

            // Read once per Init. A unit change in the model after the dialog opens is not seen by
            // the axis label.
            m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();

            // Cleared first, so a second Init does not duplicate descriptions.
            cmbParameter.Items.Clear();
            if (pDataSources != null && pDataSources.Count > 0)
            {
                foreach (TelemetryDataSourceInfo pItem in pDataSources)
                {
                    // Sources without a description are left out because they could never be
                    // matched back from the combo text.
                    if (String.IsNullOrEmpty(pItem.Description)) continue;
                    // The combo holds only description strings. cmbParameter_SelectedIndexChanged
                    // finds the source object again by matching this text.
                    cmbParameter.Items.Add(pItem.Description);
                }
            }

            // The same three mask settings are applied to all eight text boxes, and each box
            // starts at "0".
            txtWidth.Properties.Mask.EditMask = "p0";
            txtWidth.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtWidth.Properties.Mask.UseMaskAsDisplayFormat = true;
            // Setting Text raises EditValueChanged, which moves the Width slider to 0. m_bInit is
            // still true, so no run starts.
            txtWidth.Text = "0";

            txtSlope.Properties.Mask.EditMask = "p0";
            txtSlope.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtSlope.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtSlope.Text = "0";

            txtImperv.Properties.Mask.EditMask = "p0";
            txtImperv.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtImperv.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtImperv.Text = "0";

            txtNImperv.Properties.Mask.EditMask = "p0";
            txtNImperv.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtNImperv.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtNImperv.Text = "0";

            txtNPerv.Properties.Mask.EditMask = "p0";
            txtNPerv.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtNPerv.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtNPerv.Text = "0";

            txtDstoreImperv.Properties.Mask.EditMask = "p0";
            txtDstoreImperv.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtDstoreImperv.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtDstoreImperv.Text = "0";

            txtDstorePerv.Properties.Mask.EditMask = "p0";
            txtDstorePerv.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtDstorePerv.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtDstorePerv.Text = "0";

            txtZeroImperv.Properties.Mask.EditMask = "p0";
            txtZeroImperv.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtZeroImperv.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtZeroImperv.Text = "0";

            // Runs after the text boxes are zeroed, so the stored changes overwrite those zeros on
            // both sliders and boxes.
            InitTrackControls();

            return true;
        }
        /// <summary>
        /// Fills the title, the parameter and asset selections, and each slider and "No change" box
        /// from the record. It always returns true.
        /// </summary>
        private bool ReadData()
        {
            // The title becomes "... - Name - Description", or "... - Name" when the description
            // is empty.
            this.Text = "Sensitivity Based Parameter Tuning Calibration  - " + m_pCalibrationInfo.Name + (String.IsNullOrEmpty(m_pCalibrationInfo.Description) ? "" : " - ") + m_pCalibrationInfo.Description;

            // The parameter is selected before the asset. lstAssets is only filled from the
            // telemetry loaded for the selected parameter.
            WinControl.SelectComboItem(cmbParameter, m_pCalibrationInfo.Parameter);
            // PopulateList has already selected the first asset. This replaces that selection with
            // the stored asset, which redraws the chart for it.
            WinControl.SelectListItem(lstAssets, m_pCalibrationInfo.AssetID);

            int nIndex = 0;
            // Uses the same conversion as InitTrackBar. Math.Round rounds halves to even, so a
            // stored -0.125 becomes -12 and 0.125 becomes 12.
            int nValue = (int)Math.Round(m_pCalibrationInfo.ParameterChanges[nIndex] * 100);
            // Each slider is set before its checkbox. A checked "No change" box then resets that
            // slider to 0 through its handler, while m_bInit blocks any run.
            trackWidth.Value = nValue;
            chkWidth.Checked = m_pCalibrationInfo.NoChanges[nIndex];

            nIndex = 1;
            nValue = (int)Math.Round(m_pCalibrationInfo.ParameterChanges[nIndex] * 100);
            trackSlope.Value = nValue;
            chkSlope.Checked = m_pCalibrationInfo.NoChanges[nIndex];

            nIndex = 2;
            nValue = (int)Math.Round(m_pCalibrationInfo.ParameterChanges[nIndex] * 100);
            trackImperv.Value = nValue;
            chkImperv.Checked = m_pCalibrationInfo.NoChanges[nIndex];

            nIndex = 4;
            nValue = (int)Math.Round(m_pCalibrationInfo.ParameterChanges[nIndex] * 100);
            trackNImperv.Value = nValue;
            chkNImperv.Checked = m_pCalibrationInfo.NoChanges[nIndex];

            nIndex = 5;
            nValue = (int)Math.Round(m_pCalibrationInfo.ParameterChanges[nIndex] * 100);
            trackNPerv.Value = nValue;
            chkNPerv.Checked = m_pCalibrationInfo.NoChanges[nIndex];

            nIndex = 6;
            nValue = (int)Math.Round(m_pCalibrationInfo.ParameterChanges[nIndex] * 100);
            trackDstoreImperv.Value = nValue;
            chkDstoreImperv.Checked = m_pCalibrationInfo.NoChanges[nIndex];

            nIndex = 7;
            nValue = (int)Math.Round(m_pCalibrationInfo.ParameterChanges[nIndex] * 100);
            trackDstorePerv.Value = nValue;
            chkDstorePerv.Checked = m_pCalibrationInfo.NoChanges[nIndex];

            nIndex = 3;
            nValue = (int)Math.Round(m_pCalibrationInfo.ParameterChanges[nIndex] * 100);
            trackZeroImperv.Value = nValue;
            chkZeroImperv.Checked = m_pCalibrationInfo.NoChanges[nIndex];

            return true;
        }

        /// <summary>
        /// Copies the controls back into the record: combo text, selected asset, each slider
        /// divided by 100, and each checkbox. It returns false only when there is no record.
        /// Nothing is written to the database here; that happens on closing.
        /// </summary>
        private bool SaveData()
        {
            if (m_pCalibrationInfo == null) return false;

            // The combo text is the data source description, which is what ReadData selects by on
            // the next open.
            m_pCalibrationInfo.Parameter = cmbParameter.Text;
            m_pCalibrationInfo.AssetID = WinControl.GetSelectedItem(lstAssets);

            int nIndex = 0;
            // Slider 25 is stored as 0.25 and -100 as -1.0. btnApplyModel_Click floors a factor of
            // 1 + (-1.0) = 0 to 0.01.
            m_pCalibrationInfo.ParameterChanges[nIndex] = trackWidth.Value / 100d;
            m_pCalibrationInfo.NoChanges[nIndex] = chkWidth.Checked;

            nIndex = 1;
            m_pCalibrationInfo.ParameterChanges[nIndex] = trackSlope.Value / 100d;
            m_pCalibrationInfo.NoChanges[nIndex] = chkSlope.Checked;

            nIndex = 2;
            m_pCalibrationInfo.ParameterChanges[nIndex] = trackImperv.Value / 100d;
            m_pCalibrationInfo.NoChanges[nIndex] = chkImperv.Checked;

            nIndex = 4;
            m_pCalibrationInfo.ParameterChanges[nIndex] = trackNImperv.Value / 100d;
            m_pCalibrationInfo.NoChanges[nIndex] = chkNImperv.Checked;

            nIndex = 5;
            m_pCalibrationInfo.ParameterChanges[nIndex] = trackNPerv.Value / 100d;
            m_pCalibrationInfo.NoChanges[nIndex] = chkNPerv.Checked;

            nIndex = 6;
            m_pCalibrationInfo.ParameterChanges[nIndex] = trackDstoreImperv.Value / 100d;
            m_pCalibrationInfo.NoChanges[nIndex] = chkDstoreImperv.Checked;

            nIndex = 7;
            m_pCalibrationInfo.ParameterChanges[nIndex] = trackDstorePerv.Value / 100d;
            m_pCalibrationInfo.NoChanges[nIndex] = chkDstorePerv.Checked;

            nIndex = 3;
            m_pCalibrationInfo.ParameterChanges[nIndex] = trackZeroImperv.Value / 100d;
            m_pCalibrationInfo.NoChanges[nIndex] = chkZeroImperv.Checked;

            return true;
        }
        /// <summary>
        /// Wired to FormClosing, so every way of closing the dialog passes through this prompt.
        /// </summary>
        private void frmEditMSXModel_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Yes saves and closes, No closes without saving, and Cancel keeps the dialog open.
            // m_bOK is set only on the Yes path.
            DialogResult dlgRet = MessageBox.Show("Do you want to save Calibration data to DB?", "Calibration", MessageBoxButtons.YesNoCancel);
            if (dlgRet == DialogResult.Yes)
            {
                if(!SaveData())
                    e.Cancel = true;

                // Stores the whole record, including options changed through btnOptions_Click and
                // the last saved slider values.
                AssetService.GetInstance().SaveSubcatchCalibrationInfo(m_pCalibrationInfo);
                m_bOK = true;
            }
            else if (dlgRet == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Loads all measured points for one data source. It returns null without a message when
        /// the URL is empty. It returns null with a message when a file source is missing or the
        /// reader fails.
        /// </summary>
        private List<TMDataPoint> GetTMDataList(TelemetryDataSourceInfo pItem)
        {
            string sDataURL = pItem.URL;
            if (string.IsNullOrEmpty(sDataURL)) return null;

            // Only file-based sources are checked for existence here. Other source types go
            // straight to the reader.
            if (pItem.DataType == TelemetryDatasourceType.File)
            {
                if (File.Exists(sDataURL) == false)
                {
                    ServiceModule.ShowMsg(sDataURL + " doesn't exist.", MessageCategory.Exclamation);
                    return null;
                }
            }

            List<TMDataPoint> pDataList = new List<TMDataPoint>();

            string sErrMsg = "";
            // The list is filled in place through ref. On failure, sErrMsg carries the reader's
            // reason, which is shown as is.
            if (!TMUtl.ReadTelemetryData(sDataURL, pItem, pItem.GetTelemetryDictionary(), pItem.Parameter, ref pDataList, ref sErrMsg))
            {
                ServiceModule.ShowMsg(sErrMsg, MessageCategory.Exclamation);
                return null;
            }

            return pDataList;
        }
        /// <summary>
        /// Marked async but contains no await, so it runs to completion on the caller's thread
        /// before cmbParameter_SelectedIndexChanged returns.
        /// </summary>
        private async void PopulateList()
        {
            lstAssets.Items.Clear();
            // An empty or failed data load leaves the asset list empty, so no chart is drawn.
            if (m_pList == null || m_pList.Count < 1) return;

            // Telemetry list by asset id
            List<List<TMDataPoint>> pAssetList = m_pList.GroupBy(p => p.AssetID).Select(grp => grp.ToList()).ToList();

            foreach (var pItem in pAssetList)
            {
                if (pItem.Count < 1) continue;
                lstAssets.Items.Add(pItem[0].AssetID);
            }

            // Selecting the first entry raises lstAssets_SelectedIndexChanged, which draws the
            // chart for it.
            if(lstAssets.Items.Count > 0)
                lstAssets.SelectedIndex = 0;

        }

        /// <summary>
        /// Also called with null arguments from btnDataSource_Click to reload after the data
        /// sources are edited. It reads nothing from sender or e.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This is reset first, so a failed lookup leaves no stale parameter behind for the
            // chart and output readers.
            m_sParameter = "";

            string sParameter = cmbParameter.Text;
            if (String.IsNullOrEmpty(sParameter))
            {
                // Returns before m_pList and lstAssets are touched, so they still hold the
                // previous source's data.
                ServiceModule.ShowMsg("Parameter is empty.", MessageCategory.Exclamation); return;
            }

            List<TelemetryDataSourceInfo> pDataSources = AssetService.GetInstance().GetTelemetryDatasources();
            if (pDataSources == null) return;

            // Sources are matched by their description, which is the combo text. If several share
            // a description, the first one is used.
            TelemetryDataSourceInfo pDataSource = pDataSources.FirstOrDefault(p => p.Description == sParameter);
            if (pDataSource == null) return;

            m_sParameter = pDataSource.Parameter;
            // A null result makes PopulateList clear lstAssets and return, which leaves the chart
            // as it was.
            m_pList = GetTMDataList(pDataSource);
            // Taken even when the data load failed, so display names follow the newly selected
            // source.
            m_pTMDict = pDataSource.GetTelemetryDictionary();

            PopulateList();
        }
        private List<(DateTime, double)> GetDateTimeList(List<TMDataPoint> pList)
        {
            // Timestamps are parsed with DateTime.Parse under the current culture. A string that
            // does not parse throws, and the catch below shows the message and returns null.
            List<(DateTime, double)> pDataTimeList = pList
            .Select(x => (DateTime.Parse(x.Time), x.Value)).ToList();

            // Sorting by time is needed because the step and the offsets are taken from the first
            // two entries.
            pDataTimeList = pDataTimeList.OrderBy(x => x.Item1).ToList();
            return pDataTimeList;
        }
        /// <summary>
        /// Reads the calibration run's results for one asset and returns null on any failure.
        /// Missing file, time info or asset ID each show a message. While no run has written the
        /// out file, every chart refresh shows the missing-file message.
        /// </summary>
        private List<TSPoint> GetCalibrationOutputDataPoints(string sID, int nAssetType, double rElevation)
        {
            // The calibration output is read from the same folder and file name stem that
            // CreateInputData writes and RunCalibration runs.
            string sFolder = AssetService.GetInstance().GetSubcatchCalibrationDataPath(true);
            if (String.IsNullOrWhiteSpace(sFolder)) return null;

            string sCalibrationOutFile = Path.Combine(sFolder, "SubcatchCalibarion.out");
            if (File.Exists(sCalibrationOutFile) == false)
            {
                ServiceModule.ShowMsg("Could not find calibration out file.", MessageCategory.Exclamation); return null;
            }

            double rStartTime = 0;
            long nStepSize = 0;
            long nOutIndex = 0;
            string sErrMsg = "";

            if (!ModelService.GetInstance().ReadSWMMOutputTimeInfo(sCalibrationOutFile, ref rStartTime, ref nStepSize, ref nOutIndex, ref sErrMsg))
            {
                ServiceModule.ShowMsg("Could not fetch output time information. " + sErrMsg, MessageCategory.Exclamation); return null;
            }

            // The asset type decides which output section is searched for sID.
            SWMMOutputSectionType eSectionType = SWMMModelInfo.GetOutputSectionType(nAssetType);

            string sIndexErrMsg = "";
            int nOutputIndex = ModelService.GetInstance().GetAssetOutputIndex(sCalibrationOutFile, eSectionType, sID, ref sIndexErrMsg);
            if (nOutputIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate '" + sID + "' in output file. " + sIndexErrMsg, MessageCategory.Exclamation); return null;
            }

            AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReg == null) return null;

            List<Dictionary<string, float>> pOutput = null;
            // The result holds one dictionary per reporting step, and GetDatapoints reads each one
            // by the output parameter key.
            ModelService.GetInstance().ReadSWMMOutputTSData(sCalibrationOutFile, nAssetType, nOutputIndex, ref pOutput, ref sErrMsg, 0, 0, pAssetReg.FlowPrecision, pAssetReg.OutputPrecision, pAssetReg.SWMMUnitInfos);
            if (pOutput == null || pOutput.Count < 1) return null;

            // Parameter translation based on SWMM
            string sOutParam = TMUtl.GetOutputParameter(m_sParameter);

            // The x spacing comes from the step size stored in the calibration output file, not
            // from the measured data.
            List<TSPoint> pPoints = GetDatapoints(pOutput, sOutParam, 0, (int)nStepSize);
            if (pPoints == null || pPoints.Count < 1) return null;

            return pPoints;
        }
        /// <summary>
        /// Reads the active scenario's results for one asset. A failure to read the time info shows
        /// a message. Missing output data returns null without one.
        /// </summary>
        private List<TSPoint> GetOutputDataPoints(string sID, int nAssetType, double rElevation)
        {
            string sFolder = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            double rStartTime = 0;
            long nStepSize = 0;
            long nOutIndex = 0;
            string sErrMsg = "";
            if (!AssetModule.ReadSWMMOutputTimeInfo(sFolder, ref rStartTime, ref nStepSize, ref nOutIndex, ref sErrMsg, true))
            {
                ServiceModule.ShowMsg("Could not fetch output time information. " + sErrMsg, MessageCategory.Exclamation); return null;
            }

            // The model curve comes from the active scenario's output, so it shows the model
            // before calibration for comparison.
            List<Dictionary<string, float>> pList = AssetModule.ReadOutputTSData(sFolder, nAssetType, sID, 0, (float)rElevation, false);
            if (pList == null || pList.Count < 1) return null;

            string sParameter = TMUtl.GetOutputParameter(m_sParameter);
            List<TSPoint> pPoints = GetDatapoints(pList, sParameter, 0, (int)nStepSize);
            if (pPoints == null || pPoints.Count < 1) return null;

            return pPoints;
        }
        /// <summary>
        /// Returns point array of time and measurement values for display
        /// </summary>
        /// <param name="pStringList"></param>
        /// <returns></returns>
        private List<TSPoint> GetDatapoints(List<TMDataPoint> pStringList, string sParameter, int nTimeStep = 3600)
        {
            if (String.IsNullOrEmpty(sParameter)) return null;

            try
            {
                List<(DateTime, double)> pDataTimeList =
                    GetDateTimeList(pStringList);

                if (pDataTimeList == null || pDataTimeList.Count < 1) return null;

                DateTime startTime = pDataTimeList[0].Item1;

                double rInitialOffset = 0;
                if (pDataTimeList.Count > 1)
                {
                    // With a single sample the offset stays 0, and that sample is drawn at X = 0.
                    rInitialOffset = (pDataTimeList[1].Item1 - startTime).TotalSeconds;
                    // The spacing between the first two sorted samples becomes the form-wide
                    // m_nTimeStep when it is at least one second. The model-output overload falls
                    // back to it when given a step of 0 or less.
                    if(rInitialOffset >= 1) m_nTimeStep = (int)rInitialOffset;
                }

                List<TSPoint> pPoints = new List<TSPoint>();
                if (pDataTimeList != null && pDataTimeList.Count > 0)
                {
                    for (int i = 0; i < pDataTimeList.Count; i++)
                    {
                        float value = (float)pDataTimeList[i].Item2;
                        if(m_bAbsoluteValue)
                        {
                            value = Math.Abs(value);
                        }

                        TimeSpan ts = pDataTimeList[i].Item1 - startTime;
                        // The first sample's offset is added to every point, so the first sample
                        // is not drawn at 0. Example: samples at 00:00, 00:15 and 00:30 with
                        // nTimeStep 3600 give an offset of 900 s and X values 0.25, 0.5 and 0.75.
                        double seconds = ts.TotalSeconds + rInitialOffset;
                        double hours = seconds / nTimeStep;
                        pPoints.Add(new TSPoint { X = hours, Y = (double)value });
                    }
                }
                return pPoints;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Exclamation);
                return null;
            }
        }

        /// <summary>
        /// Returns point array of time and generated values for display
        /// </summary>
        /// <param name="pStringList"></param>
        /// <returns></returns>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> pOutput, string sParameter, int nStartTime = 0, int nTimeStep = 3600)
        {
            if (String.IsNullOrEmpty(sParameter)) return null;

            // Output records use the key "Depth" for this value. A key that is still missing
            // throws KeyNotFoundException, which the catch turns into a message and a null result.
            if (sParameter == "LinkWaterDepth")
                sParameter = "Depth";

            try
            {
                List<TSPoint> pPoints = new List<TSPoint>();

                // Both callers in this class pass 0, so the model and calibrated curves start at X
                // = 0.
                double rInitialOffset = nStartTime / 3600;

                // The step is converted from seconds to hours, so point i is drawn at
                // rInitialOffset + i * step. Example: a 300 s step puts point 12 at 1.0 hours.
                double rTimeStep = 1;
                if (nTimeStep > 0)
                    rTimeStep = (double)nTimeStep / 3600;
                else
                    rTimeStep = (double)m_nTimeStep / 3600;

                if (pOutput != null && pOutput.Count > 0)
                {
                    for (int i = 0; i < pOutput.Count; i++)
                    {
                        float value = pOutput[i][sParameter];
                        if (m_bAbsoluteValue)
                        {
                            value = Math.Abs(value);
                        }

                        pPoints.Add(new TSPoint { X = rInitialOffset + (i * rTimeStep), Y = (double)value });
                    }
                }

                return pPoints;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Exclamation);
                return null;
            }
        }

        /// <summary>
        /// Returns the telemetry name for an asset, used as the measured series title.
        /// </summary>
        private string GetSensorDisplayName(string sAssetID, Dictionary<string, CyneTra.Core.Calibration.TelemetryInfo> pTMDict)
        {
            // The asset ID is shown when there is no dictionary, no entry or no name.
            if (pTMDict == null ||
               !pTMDict.ContainsKey(sAssetID))
                return sAssetID;

            if (String.IsNullOrEmpty(pTMDict[sAssetID].Name))
                return sAssetID;
            else
                return pTMDict[sAssetID].Name;
        }

        /// <summary>
        /// Rebuilds the chart for the selected asset with up to three curves. Every call in this
        /// class uses the default arguments, so the Y axis always scales to the data.
        /// </summary>
        private void RefreshChart (bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            // Series are cleared first, so an early return leaves an empty chart instead of curves
            // from the previous asset or parameter.
            chart.Series.Clear();

            // Read before the early returns, because it feeds both the unit label and the Y axis
            // title.
            string sOutParam = TMUtl.GetOutputParameter(m_sParameter);

            if (lstAssets.Items.Count < 1) return;

            string sID = lstAssets.SelectedItem.ToString();
            if (String.IsNullOrEmpty(sID)) return;

            int nAssetType = 0;
            object pAsset = null;
            string sErrMsg = "";
            double rElevation = 0;
            // This maps the sensor to a model asset type and elevation. If the sensor has no model
            // asset, the method returns before drawing anything, not even the measured curve.
            if (!ModelService.GetInstance().ReadTelemetryModelInfo(m_sParameter, sID, ref nAssetType, ref pAsset, ref rElevation, ref sErrMsg))
            {
                ServiceModule.ShowMsg("Could not locate " + sID + " in digital twin.", MessageCategory.Exclamation); return;
            }

            AssetRegInfo reg = AssetService.GetInstance().AssetRegInfo;
            if (reg == null)
                return;

            string sParamUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, sOutParam,
                null, "", reg.SWMMUnitInfos);

            // Telemetry list filtered by selected series id
            List<TMDataPoint> pList = m_pList.Where(p => p.AssetID == sID).ToList();
            if (pList != null || pList.Count > 0)
            {
                // A 3600 s divisor puts measured data on the same hours axis as the model curves.
                List<TSPoint> pPoints = GetDatapoints(pList, m_sParameter, 3600);
                string sName = GetSensorDisplayName(sID, m_pTMDict);
                if (String.IsNullOrEmpty(sName)) sName = sID;
                // Three curves are drawn: the measured curve as a solid line, the model curve
                // dashed in orange, and the calibration-run output dashed in red. Missing model or
                // calibration output only leaves that curve out.
                Series pSeries = new Series(sName + " (Measured)", ViewType.ScatterLine);
                pSeries.DataSource = pPoints;

                chart.Series.Add(pSeries);
                pSeries.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                pSeries.ArgumentDataMember = "X";
                pSeries.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
            }

            #region Replace with output draw
            // Both output files are read again on every refresh, so the calibrated curve reflects
            // the newest run after each redraw.
            List<TSPoint> pOutputPoints = GetOutputDataPoints(sID, nAssetType, rElevation);
            if (pOutputPoints != null && pOutputPoints.Count > 0)
            {
                Series pOutputSeries = new Series(sID + " (Model)", ViewType.ScatterLine);
                pOutputSeries.DataSource = pOutputPoints;

                chart.Series.Add(pOutputSeries);
                pOutputSeries.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                pOutputSeries.ArgumentDataMember = "X";
                pOutputSeries.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                pOutputSeries.ValueDataMembers.AddRange(new string[] { "Y" });

                DevExpress.XtraCharts.LineSeriesView pView = pOutputSeries.View as DevExpress.XtraCharts.LineSeriesView;
                pView.LineStyle.DashStyle = DevExpress.XtraCharts.DashStyle.Dash;
                pView.Color = System.Drawing.Color.Orange;
            }

            List<TSPoint> pCalibOutputPoints = GetCalibrationOutputDataPoints(sID, nAssetType, rElevation);
            if (pCalibOutputPoints != null && pCalibOutputPoints.Count > 0)
            {
                Series pOutputSeries = new Series(sID + " (Calibrated)", ViewType.ScatterLine);
                pOutputSeries.DataSource = pCalibOutputPoints;

                chart.Series.Add(pOutputSeries);
                pOutputSeries.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                pOutputSeries.ArgumentDataMember = "X";
                pOutputSeries.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                pOutputSeries.ValueDataMembers.AddRange(new string[] { "Y" });

                DevExpress.XtraCharts.LineSeriesView pView = pOutputSeries.View as DevExpress.XtraCharts.LineSeriesView;
                pView.LineStyle.DashStyle = DevExpress.XtraCharts.DashStyle.Dash;
                pView.Color = System.Drawing.Color.Red;
            }
            #endregion
            // With no curves, the axis setup is skipped and the chart stays empty.
            if (chart.Series.Count < 1)
                return;

            // Axis
            XYDiagram pXYDiagram = (XYDiagram)chart.Diagram;
            pXYDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pXYDiagram.AxisX.Title.Alignment = System.Drawing.StringAlignment.Center;
            pXYDiagram.AxisX.Title.Text = "Time (hours)";

            pXYDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pXYDiagram.AxisY.Title.Alignment = System.Drawing.StringAlignment.Center;
            pXYDiagram.AxisY.Title.Text = sOutParam + (string.IsNullOrEmpty(sParamUnit) ? "" : " (" + sParamUnit + ")");
            pXYDiagram.AxisY.WholeRange.AlwaysShowZeroLevel = false;

            // A fixed Y range is used only when the caller asks for one; otherwise the axis scales
            // to the data.
            if (bSetRange)
            {
                pXYDiagram.AxisY.WholeRange.MaxValue = rMax;
                pXYDiagram.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                pXYDiagram.AxisY.WholeRange.Auto = true;
            }

            // Only the X axis can be zoomed, so users can inspect a time window without losing the
            // value range.
            pXYDiagram.EnableAxisXZooming = true;
        }
        /// <summary>
        /// Redraws the chart for the selected asset, then selects and flashes that asset on the
        /// map. It is async void, so everything after the first await runs later on the UI context.
        /// Callers get control back once the chart is drawn.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;

            string sID = lstAssets.SelectedItem.ToString();
            if (String.IsNullOrEmpty(sID)) return;

            // The chart is refreshed before the map lookup, so it still updates when the asset
            // cannot be found or selected on the map.
            RefreshChart();

            int nAssetType = 0;
            object pAsset = null;
            string sErrMsg = "";
            double rElevation = 0;
            // A sensor without a model asset keeps whatever RefreshChart drew and skips the map
            // step silently.
            if (!ModelService.GetInstance().ReadTelemetryModelInfo(m_sParameter, sID, ref nAssetType, ref pAsset, ref rElevation, ref sErrMsg)) return;

            // btnZoom_Click calls the same method with true as the third argument instead of
            // false.
            Feature pFeature = await AssetModule.SelectAssetByID(nAssetType, sID, false, true);
            if (pFeature == null)
            {
                return;
            }

            var pFeatureLayer = AssetModule.GetAssetLayer(nAssetType);
            if (pFeatureLayer == null) return;

            // The flash runs on QueuedTask because ArcGIS Pro map operations must run on its main
            // CIM thread rather than the UI thread.
            await QueuedTask.Run(() => {
                MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
            });
        }
        /// <summary>
        /// Checks that the model has subcatchments, then exports the whole in-memory model to the
        /// calibration folder. It returns false, with a message, when the model is empty or the
        /// export fails, and sets m_bINPCreated on success.
        /// </summary>
        private bool CreateInputData()
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Exclamation);
                return false;
            }

            if (pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1)
            {
                ServiceModule.ShowMsg("Subcatchment data is empty.", MessageCategory.Exclamation);
                return false;
            }

            string sFolder = AssetService.GetInstance().GetSubcatchCalibrationDataPath(true);
            if (String.IsNullOrWhiteSpace(sFolder)) return false;

            // The in-memory model is exported to a fixed file in the calibration folder.
            // RunCalibration runs that file, and the output readers expect results under the same
            // name.
            string sInpFile = Path.Combine(sFolder, "SubcatchCalibarion.inp");
            string sDataLocation = ProjectService.GetInstance().GetProjectLocation();

            string sErrMsg = "";
            if (!pModelInfo.ExportInpFile(sInpFile, sDataLocation, false))
            {
                ServiceModule.ShowMsg("Could not create inp file.", MessageCategory.Exclamation);
                return false;
            }

            m_bINPCreated = true;
            return true;
        }
        /// <summary>
        /// Runs the sensitivity model on the exported inp file with the stored fractional changes.
        /// It returns true only when the model service reports success. It does not check that the
        /// inp file exists; callers export it first.
        /// </summary>
        private bool RunCalibration()
        {
            string sInpFile = "";
            string sFolder = AssetService.GetInstance().GetSubcatchCalibrationDataPath(true);
            if (String.IsNullOrWhiteSpace(sFolder)) return false;

            // Must match the file name CreateInputData writes, or the run finds no input.
            sInpFile = Path.Combine(sFolder, "SubcatchCalibarion.inp");

            try
            {
                // The sensitivity run gets the fractional changes exactly as stored, including
                // zeros for parameters marked "No change". Any exception is shown and reported as
                // a failed run.
                if (!ModelService.GetInstance().RunSubcatchSensitivityModel(sInpFile, m_pCalibrationInfo.ParameterChanges))
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Exclamation);
            }
            return false;
        }
        /// <summary>
        /// Modeling to support calibration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoWorkSWMMRun(Object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The worker and its event args are published on ProgressStatusInfo. The progress
            // dialog and the model run can then reach the worker while it runs.
            System.ComponentModel.BackgroundWorker pWorker = (sender as System.ComponentModel.BackgroundWorker);
            ModelService.GetInstance().ProgressStatusInfo.Worker = pWorker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            // This runs on the worker thread. The chart refresh and any error message are sent to
            // the host application's WPF dispatcher instead of touching the controls here.
            if (RunCalibration())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                    // The handler is called with null arguments only to redraw the chart with the
                    // new calibration output. It reads nothing from sender or e.
                    this.lstAssets_SelectedIndexChanged(null, null);
                }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                    ServiceModule.ShowMsg("Calibration run failed.", MessageCategory.Exclamation);
                }));
            }

            // Modeling is complete... clear progress thread data
            ModelService.GetInstance().ProgressStatusInfo = null;
        }
        /// <summary>
        /// Saves the record, exports the inp file again, and starts the run under a progress
        /// dialog. It returns at once, and the chart redraw arrives later through the dispatcher.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            // SaveData must run first, because RunCalibration passes
            // m_pCalibrationInfo.ParameterChanges rather than reading the sliders.
            if (!SaveData()) return;

            if (!CreateInputData()) return;

            ProgressStatusInfo pProgInfo = new ProgressStatusInfo("Calibration Run Status");
            pProgInfo.Cancelable = false;
            var pDlg = new frmCreateProgressStatus();
            pDlg.BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWorkSWMMRun);
            // DoWorkSWMMRun is attached before the dialog is initialised and shown, so it is in
            // place whenever the worker starts.
            if (!pDlg.Init(pProgInfo, true)) return;

            // ProgressStatusInfo is registered only after the progress dialog has been
            // initialised. If Init fails, nothing is left set.
            ModelService.GetInstance().ProgressStatusInfo = pProgInfo;

            // Show is non-modal, so the calibration dialog stays usable while the worker runs.
            pDlg.Show();

        }
        /// <summary>
        /// Slider-driven run. It stops when filling is in progress, when AutoRun is off, or when no
        /// slider differs from the stored changes. Otherwise it saves, exports the inp file if
        /// needed, runs, and then redraws or reports failure.
        /// </summary>
        private void SilentRun()
        {
            // m_bInit is true while the sliders are filled in code (Init, btnOptions_Click).
            // Without this guard, every slider assignment and every "No change" reset would start
            // a calibration run.
            if (m_bInit) return;

            // With AutoRun off, moving a slider only updates its text box. A run then needs the
            // Run button.
            if(!m_pCalibrationInfo.AutoRun) return;

            // This check must come before SaveData. Once SaveData copies the sliders into
            // ParameterChanges, this would always return false. It skips a rerun when the sliders
            // already match the stored changes.
            if (!TrackValueChanged()) return;

            if (!SaveData()) return;

            // The inp file is exported once per dialog and then reused for every automatic run.
            // btnRun_Click exports it again on each click.
            if (!m_bINPCreated)
            {
                if (!CreateInputData()) return;
            }

            // This runs on the thread that raised the slider event, unlike btnRun_Click, which
            // uses a background worker. The dialog waits here until the run finishes.
            if (RunCalibration())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                    this.lstAssets_SelectedIndexChanged(null, null);
                }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                    ServiceModule.ShowMsg("Calibration run failed.", MessageCategory.Exclamation);
                }));
            }
        }
        /// <summary>
        /// Finds the selected asset, or the first one, on the map and loads its attributes into the
        /// property window. Nothing happens when the sensor has no model asset.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;

            string sID = "";
            if (lstAssets.SelectedItem == null)
            {
                // With nothing selected, the first asset in the list is used.
                sID = lstAssets.Items[0].ToString();
            }
            else
            {
                sID = lstAssets.SelectedItem.ToString();
            }

            if (String.IsNullOrEmpty(sID))
            {
                ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Exclamation); return;
            }

            int nAssetType = 0;
            object pAsset = null;
            string sErrMsg = "";
            double rElevation = 0;
            if (!ModelService.GetInstance().ReadTelemetryModelInfo(m_sParameter, sID, ref nAssetType, ref pAsset, ref rElevation, ref sErrMsg))
                return;

            Feature pFeature = await AssetModule.SelectAssetByID(nAssetType, sID, true, true);
            if (pFeature != null)
            {
                // The layer name comes from the layer mapping for this asset type, so the property
                // window shows the right layer's fields.
                await DocWinProperty.Instance.ReadAssetData(nAssetType, sID, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).LayerName);
            }
        }
        /// <summary>
        /// Shows the calibration options dialog and writes the option object back only when that
        /// dialog reports OK. The sliders are rebuilt only when MaxLimit differs afterwards.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            if (m_pCalibrationInfo == null) return;

            // MaxLimit is captured before the options dialog can change it, so the old and new
            // limits can be compared.
            double rMaxLimit = m_pCalibrationInfo.MaxLimit;
            frmCalOptions frm = new frmCalOptions();
            CalibrationOption pCalibOption = m_pCalibrationInfo.GetCalibrationOption();
            if(!frm.Init (pCalibOption)) return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;

            m_pCalibrationInfo.SetCalibrationOption(pCalibOption);
            // The sliders are rebuilt only when MaxLimit changed, because only their range depends
            // on it. They are reloaded from the stored ParameterChanges. m_bInit is set around the
            // rebuild so it causes one SilentRun rather than one per slider.
            if (m_pCalibrationInfo.MaxLimit == rMaxLimit) return;

            m_bInit = true;
            InitTrackControls();
            m_bInit = false;
            SilentRun();
        }

        /// <summary>
        /// Sets the Width slider from the typed fraction. When the slider value changes, the
        /// slider's handler rewrites the text and calls SilentRun, so typing can start a run just
        /// like dragging.
        /// </summary>
        private void txtWidth_EditValueChanged(object sender, EventArgs e)
        {
            // The edit value is a fraction; 0.25 becomes 25 on the slider. Text that does not
            // parse becomes 0.
            double rValue = StringHandling.Str2Dbl(txtWidth.EditValue.ToString(), 0) * 100;
            int nValue = (int)Math.Round(rValue);
            trackWidth.Value = nValue;
        }

        /// <summary>
        /// Same conversion as the Width box, for the Slope slider (index 1).
        /// </summary>
        private void txtSlope_EditValueChanged(object sender, EventArgs e)
        {
            Double rValue = StringHandling.Str2Dbl(txtSlope.EditValue.ToString(), 0) * 100;
            int nValue = (int)Math.Round(rValue);
            trackSlope.Value = nValue;
        }

        /// <summary>
        /// Same conversion as the Width box, for the Imperv slider (index 2).
        /// </summary>
        private void txtImperv_EditValueChanged(object sender, EventArgs e)
        {
            Double rValue = StringHandling.Str2Dbl(txtImperv.EditValue.ToString(), 0) * 100;
            int nValue = (int)Math.Round(rValue);
            trackImperv.Value = nValue;
        }

        /// <summary>
        /// Same conversion as the Width box, for the N Imperv slider (index 4).
        /// </summary>
        private void txtNImperv_EditValueChanged(object sender, EventArgs e)
        {
            Double rValue = StringHandling.Str2Dbl(txtNImperv.EditValue.ToString(), 0) * 100;
            int nValue = (int)Math.Round(rValue);
            trackNImperv.Value = nValue;
        }

        /// <summary>
        /// Same conversion as the Width box, for the N Perv slider (index 5).
        /// </summary>
        private void txtNPerv_EditValueChanged(object sender, EventArgs e)
        {
            Double rValue = StringHandling.Str2Dbl(txtNPerv.EditValue.ToString(), 0) * 100;
            int nValue = (int)Math.Round(rValue);
            trackNPerv.Value = nValue;
        }

        /// <summary>
        /// Same conversion as the Width box, for the Dstore Imperv slider (index 6).
        /// </summary>
        private void txtDstoreImperv_EditValueChanged(object sender, EventArgs e)
        {
            Double rValue = StringHandling.Str2Dbl(txtDstoreImperv.EditValue.ToString(), 0) * 100;
            int nValue = (int)Math.Round(rValue);
            trackDstoreImperv.Value = nValue;
        }

        /// <summary>
        /// Same conversion as the Width box, for the Dstore Perv slider (index 7).
        /// </summary>
        private void txtDstorePerv_EditValueChanged(object sender, EventArgs e)
        {
            Double rValue = StringHandling.Str2Dbl(txtDstorePerv.EditValue.ToString(), 0) * 100;
            int nValue = (int)Math.Round(rValue);
            trackDstorePerv.Value = nValue;

        }

        /// <summary>
        /// Same conversion as the Width box, for the Zero Imperv slider (index 3).
        /// </summary>
        private void txtZeroImperv_EditValueChanged(object sender, EventArgs e)
        {
            Double rValue = StringHandling.Str2Dbl(txtZeroImperv.EditValue.ToString(), 0) * 100;
            int nValue = (int)Math.Round(rValue);
            trackZeroImperv.Value = nValue;
        }
        /// <summary>
        /// Returns true at the first slider whose value differs from the stored fraction times 100,
        /// and false when all eight match. Example: a stored 0.25 gives 25.0, which matches slider
        /// value 25.
        /// </summary>
        private bool TrackValueChanged()
        {
            bool bRet = false;
            int nIndex = 0;
            if (m_pCalibrationInfo.ParameterChanges[nIndex] * 100 != trackWidth.Value)
                return true;

            nIndex = 1;
            if (m_pCalibrationInfo.ParameterChanges[nIndex] * 100 != trackSlope.Value)
                return true;

            nIndex = 2;
            if (m_pCalibrationInfo.ParameterChanges[nIndex] * 100 != trackImperv.Value)
                return true;

            nIndex = 3;
            if (m_pCalibrationInfo.ParameterChanges[nIndex] * 100 != trackZeroImperv.Value)
                return true;

            nIndex = 4;
            if (m_pCalibrationInfo.ParameterChanges[nIndex] * 100 != trackNImperv.Value)
                return true;


            nIndex = 5;
            if (m_pCalibrationInfo.ParameterChanges[nIndex] * 100 != trackNPerv.Value)
                return true;

            nIndex = 6;
            if (m_pCalibrationInfo.ParameterChanges[nIndex] * 100 != trackDstoreImperv.Value)
                return true;

            nIndex = 7;
            if (m_pCalibrationInfo.ParameterChanges[nIndex] * 100 != trackDstorePerv.Value)
                return true;

            return bRet;
        }
        /// <summary>
        /// Warning 0618, which flags use of a member marked obsolete, is suppressed around the read
        /// of Value. The other seven slider handlers follow the same pattern for their own pair.
        /// </summary>
        private void trackWidth_EditValueChanged(object sender, EventArgs e)
        {
#pragma warning disable 0618
            double rValue = (double)trackWidth.Value / 100;
#pragma warning restore 0618
            // The text box and slider update each other. The text box shows the fraction with the
            // "p0" percent mask, so slider 25 becomes 0.25 and is displayed as 25 %. The text
            // handler scales it back by 100.
            txtWidth.Text = rValue.ToString();
            // The text box is updated before SilentRun, so it already shows the new value while a
            // synchronous run holds the dialog.
            SilentRun();
        }

        private void trackSlope_EditValueChanged(object sender, EventArgs e)
        {
#pragma warning disable 0618
            double rValue = (double)trackSlope.Value / 100;
#pragma warning restore 0618
            txtSlope.Text = rValue.ToString();
            SilentRun();
        }

        private void trackImperv_EditValueChanged(object sender, EventArgs e)
        {
#pragma warning disable 0618
            double rValue = (double)trackImperv.Value / 100;
#pragma warning restore 0618

            txtImperv.Text = rValue.ToString();
            SilentRun();
        }

        private void trackNImperv_EditValueChanged(object sender, EventArgs e)
        {
#pragma warning disable 0618
            double rValue = (double)trackNImperv.Value / 100;
#pragma warning restore 0618

            txtNImperv.Text = rValue.ToString();
            SilentRun();
        }

        private void trackNPerv_EditValueChanged(object sender, EventArgs e)
        {
#pragma warning disable 0618
            double rValue = (double)trackNPerv.Value / 100;
#pragma warning restore 0618

            txtNPerv.Text = rValue.ToString();
            SilentRun();
        }

        private void trackDstoreImperv_EditValueChanged(object sender, EventArgs e)
        {
#pragma warning disable 0618
            double rValue = (double)trackDstoreImperv.Value / 100;
#pragma warning restore 0618

            txtDstoreImperv.Text = rValue.ToString();
            SilentRun();
        }

        private void trackDstorePerv_EditValueChanged(object sender, EventArgs e)
        {
#pragma warning disable 0618
            double rValue = (double)trackDstorePerv.Value / 100;
#pragma warning restore 0618
            txtDstorePerv.Text = rValue.ToString();
            SilentRun();
        }

        private void trackZeroImperv_EditValueChanged(object sender, EventArgs e)
        {
#pragma warning disable 0618
            double rValue = (double)trackZeroImperv.Value / 100;
#pragma warning restore 0618

            txtZeroImperv.Text = rValue.ToString();
            SilentRun();
        }

        /// <summary>
        /// Checked and unchecked states are stored in NoChanges by SaveData. Only the zeroed slider
        /// value reaches the model run.
        /// </summary>
        private void chkWidth_CheckedChanged(object sender, EventArgs e)
        {
            // Checking "No change" sets the slider to 0. That change goes through the slider
            // handler, so with AutoRun on it can start a run. Unchecking leaves the value at 0 and
            // only re-enables the inputs.
            if (chkWidth.Checked) trackWidth.Value = 0;
            txtWidth.Enabled = !chkWidth.Checked;
            trackWidth.Enabled = !chkWidth.Checked;
        }

        /// <summary>
        /// Same rule as the Width checkbox, for the Slope pair (NoChanges index 1).
        /// </summary>
        private void chkSlope_CheckedChanged(object sender, EventArgs e)
        {
            if (chkSlope.Checked) trackSlope.Value = 0;
            txtSlope.Enabled = !chkSlope.Checked;
            trackSlope.Enabled = !chkSlope.Checked;
        }

        /// <summary>
        /// Same rule as the Width checkbox, for the Imperv pair (NoChanges index 2).
        /// </summary>
        private void chkImperv_CheckedChanged(object sender, EventArgs e)
        {
            if (chkImperv.Checked) trackImperv.Value = 0;
            txtImperv.Enabled = !chkImperv.Checked;
            trackImperv.Enabled = !chkImperv.Checked;
        }

        /// <summary>
        /// Same rule as the Width checkbox, for the N Imperv pair (NoChanges index 4).
        /// </summary>
        private void chkNImperv_CheckedChanged(object sender, EventArgs e)
        {
            if (chkNImperv.Checked) trackNImperv.Value = 0;
            txtNImperv.Enabled = !chkNImperv.Checked;
            trackNImperv.Enabled = !chkNImperv.Checked;
        }

        /// <summary>
        /// Same rule as the Width checkbox, for the N Perv pair (NoChanges index 5).
        /// </summary>
        private void chkNPerv_CheckedChanged(object sender, EventArgs e)
        {
            if (chkNPerv.Checked) trackNPerv.Value = 0;
            txtNPerv.Enabled = !chkNPerv.Checked;
            trackNPerv.Enabled = !chkNPerv.Checked;
        }

        /// <summary>
        /// Same rule as the Width checkbox, for the Dstore Imperv pair (NoChanges index 6).
        /// </summary>
        private void chkDstoreImperv_CheckedChanged(object sender, EventArgs e)
        {
            if (chkDstoreImperv.Checked) trackDstoreImperv.Value = 0;
            txtDstoreImperv.Enabled = !chkDstoreImperv.Checked;
            trackDstoreImperv.Enabled = !chkDstoreImperv.Checked;
        }

        /// <summary>
        /// Same rule as the Width checkbox, for the Dstore Perv pair (NoChanges index 7).
        /// </summary>
        private void chkDstorePerv_CheckedChanged(object sender, EventArgs e)
        {
            if (chkDstorePerv.Checked) trackDstorePerv.Value = 0;
            txtDstorePerv.Enabled = !chkDstorePerv.Checked;
            trackDstorePerv.Enabled = !chkDstorePerv.Checked;
        }

        /// <summary>
        /// Same rule as the Width checkbox, for the Zero Imperv pair (NoChanges index 3).
        /// </summary>
        private void chkZeroImperv_CheckedChanged(object sender, EventArgs e)
        {
            if (chkZeroImperv.Checked) trackZeroImperv.Value = 0;
            txtZeroImperv.Enabled = !chkZeroImperv.Checked;
            trackZeroImperv.Enabled = !chkZeroImperv.Checked;
        }

        /// <summary>
        /// Multiplies the subcatchments held by ModelService by the stored changes. SaveData is not
        /// called here, so slider moves that were never saved are not applied. This method neither
        /// writes the model to a file nor resets the sliders.
        /// </summary>
        private void btnApplyModel_Click(object sender, EventArgs e)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1)
            {
                ServiceModule.ShowMsg("Subcatchment data is empty.", MessageCategory.Exclamation);
                return;
            }

            DialogResult dialogResult = MessageBox.Show("Are you sure you want to apply calibrated parameters to the model?", "Calibration", MessageBoxButtons.YesNo);
            if (dialogResult != DialogResult.Yes) return;

            // Only active subcatchments are scaled. Every scaled one gets the same factors, and
            // each parameter is rounded to its own number of decimals: 2, 3, 2, 6, 6, 3, 3, 2.
            foreach(Subcatchment pSubcatchment in pModelInfo.Subcatchments)
            {
                if (!pSubcatchment.Active) continue;

                // The factor is 1 + fractional change, with a floor of 0.01. A change of -100% or
                // lower keeps 1% of the value instead of zeroing it or making it negative.
                // Example: Width 250 with change -0.2 gives 200, and with -1.0 gives 2.5. Each
                // click multiplies again, so applying +10% twice turns 250 into 302.5.
                double rKFactor = m_pCalibrationInfo.ParameterChanges[0] + 1;
                if (rKFactor <= 0) rKFactor = 0.01;
                pSubcatchment.Width = Math.Round(pSubcatchment.Width * rKFactor, 2);

                rKFactor = m_pCalibrationInfo.ParameterChanges[1] + 1;
                if (rKFactor <= 0) rKFactor = 0.01;
                // Slope keeps three decimals: 0.5 with a change of +0.1 becomes 0.55.
                pSubcatchment.Slope  = Math.Round(pSubcatchment.Slope * rKFactor, 3);

                rKFactor = m_pCalibrationInfo.ParameterChanges[2] + 1;
                if (rKFactor <= 0) rKFactor = 0.01;
                pSubcatchment.Imperv = Math.Round(pSubcatchment.Imperv * rKFactor, 2);

                rKFactor = m_pCalibrationInfo.ParameterChanges[4] + 1;
                if (rKFactor <= 0) rKFactor = 0.01;
                // Roughness keeps six decimals, so small values survive scaling: 0.015 with -0.1
                // becomes 0.0135.
                pSubcatchment.Nimp = Math.Round(pSubcatchment.Nimp * rKFactor, 6);

                rKFactor = m_pCalibrationInfo.ParameterChanges[5] + 1;
                if (rKFactor <= 0) rKFactor = 0.01;
                pSubcatchment.Nperv = Math.Round(pSubcatchment.Nperv * rKFactor, 6);

                rKFactor = m_pCalibrationInfo.ParameterChanges[6] + 1;
                if (rKFactor <= 0) rKFactor = 0.01;
                pSubcatchment.DstoreImp = Math.Round(pSubcatchment.DstoreImp * rKFactor, 3);

                rKFactor = m_pCalibrationInfo.ParameterChanges[7] + 1;
                if (rKFactor <= 0) rKFactor = 0.01;
                pSubcatchment.DstorePerv = Math.Round(pSubcatchment.DstorePerv * rKFactor, 3);

                rKFactor = m_pCalibrationInfo.ParameterChanges[3] + 1;
                if (rKFactor <= 0) rKFactor = 0.01;
                // PercentZero uses index 3, the Zero Imperv slider, and keeps two decimals: 25
                // with +0.1 becomes 27.5.
                pSubcatchment.PercentZero = Math.Round(pSubcatchment.PercentZero * rKFactor, 2);
            }
        }

        /// <summary>
        /// Opens the telemetry manager on the current data source list. When it reports OK, the
        /// telemetry for the selected parameter is reloaded. The parameter combo is not refilled,
        /// so a description added or renamed there appears only after Init runs again.
        /// </summary>
        private void btnDataSource_Click(object sender, EventArgs e)
        {
            List<TelemetryDataSourceInfo> pList = AssetService.GetInstance().GetTelemetryDatasources();

            frmTelemetryManager pfrm = new frmTelemetryManager();
            if (!pfrm.Init(pList, TelemetryDataTarget.Digital_Twin)) return;

            pfrm.ShowDialog(this);
            if (!pfrm.m_bOK) return;

            // Called with null arguments to reload the data for the current parameter, in case the
            // manager changed its source.
            cmbParameter_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Disposes the designer container when disposing from code, then lets the base form
        /// release the controls.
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
        /// Designer layout. All sliders start at -100..100 with value 0 until InitTrackBar sets
        /// their real range. Each handler is wired after its control's initial values, so none runs
        /// while the form is being built.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditSubcatchCal));
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnApplyModel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lstAssets = new System.Windows.Forms.ListBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnDataSource = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbParameter = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.groupControl2 = new DevExpress.XtraEditors.GroupControl();
            this.groupControl9 = new DevExpress.XtraEditors.GroupControl();
            this.txtZeroImperv = new DevExpress.XtraEditors.TextEdit();
            this.chkZeroImperv = new System.Windows.Forms.CheckBox();
            this.trackZeroImperv = new DevExpress.XtraEditors.TrackBarControl();
            this.groupControl7 = new DevExpress.XtraEditors.GroupControl();
            this.txtDstoreImperv = new DevExpress.XtraEditors.TextEdit();
            this.chkDstoreImperv = new System.Windows.Forms.CheckBox();
            this.trackDstoreImperv = new DevExpress.XtraEditors.TrackBarControl();
            this.groupControl8 = new DevExpress.XtraEditors.GroupControl();
            this.txtDstorePerv = new DevExpress.XtraEditors.TextEdit();
            this.chkDstorePerv = new System.Windows.Forms.CheckBox();
            this.trackDstorePerv = new DevExpress.XtraEditors.TrackBarControl();
            this.groupControl6 = new DevExpress.XtraEditors.GroupControl();
            this.txtNImperv = new DevExpress.XtraEditors.TextEdit();
            this.chkNImperv = new System.Windows.Forms.CheckBox();
            this.trackNImperv = new DevExpress.XtraEditors.TrackBarControl();
            this.groupControl5 = new DevExpress.XtraEditors.GroupControl();
            this.txtNPerv = new DevExpress.XtraEditors.TextEdit();
            this.chkNPerv = new System.Windows.Forms.CheckBox();
            this.trackNPerv = new DevExpress.XtraEditors.TrackBarControl();
            this.groupControl4 = new DevExpress.XtraEditors.GroupControl();
            this.txtImperv = new DevExpress.XtraEditors.TextEdit();
            this.chkImperv = new System.Windows.Forms.CheckBox();
            this.trackImperv = new DevExpress.XtraEditors.TrackBarControl();
            this.groupControl3 = new DevExpress.XtraEditors.GroupControl();
            this.txtSlope = new DevExpress.XtraEditors.TextEdit();
            this.chkSlope = new System.Windows.Forms.CheckBox();
            this.trackSlope = new DevExpress.XtraEditors.TrackBarControl();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.txtWidth = new DevExpress.XtraEditors.TextEdit();
            this.chkWidth = new System.Windows.Forms.CheckBox();
            this.trackWidth = new DevExpress.XtraEditors.TrackBarControl();
            this.toolStrip7.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).BeginInit();
            this.groupControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl9)).BeginInit();
            this.groupControl9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtZeroImperv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackZeroImperv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackZeroImperv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl7)).BeginInit();
            this.groupControl7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtDstoreImperv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackDstoreImperv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackDstoreImperv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl8)).BeginInit();
            this.groupControl8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtDstorePerv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackDstorePerv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackDstorePerv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl6)).BeginInit();
            this.groupControl6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtNImperv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackNImperv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackNImperv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl5)).BeginInit();
            this.groupControl5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtNPerv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackNPerv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackNPerv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl4)).BeginInit();
            this.groupControl4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtImperv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackImperv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackImperv.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl3)).BeginInit();
            this.groupControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtSlope.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSlope)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSlope.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtWidth.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackWidth.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip7
            // 
            this.toolStrip7.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRun,
            this.btnApplyModel,
            this.toolStripSeparator3,
            this.btnOptions});
            this.toolStrip7.Location = new System.Drawing.Point(10, 5);
            this.toolStrip7.Name = "toolStrip7";
            this.toolStrip7.Size = new System.Drawing.Size(1226, 27);
            this.toolStrip7.TabIndex = 34;
            this.toolStrip7.Text = "toolStrip7";
            // 
            // btnRun
            // 
            this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(135, 24);
            this.btnRun.Text = "Calibration Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnApplyModel
            // 
            this.btnApplyModel.Image = ((System.Drawing.Image)(resources.GetObject("btnApplyModel.Image")));
            this.btnApplyModel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnApplyModel.Name = "btnApplyModel";
            this.btnApplyModel.Size = new System.Drawing.Size(137, 24);
            this.btnApplyModel.Text = "Apply to Model";
            this.btnApplyModel.Click += new System.EventHandler(this.btnApplyModel_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 32);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(5);
            this.panel1.Size = new System.Drawing.Size(218, 600);
            this.panel1.TabIndex = 36;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lstAssets);
            this.groupBox1.Controls.Add(this.toolStrip1);
            this.groupBox1.Controls.Add(this.panel3);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(5, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2, 2, 2, 0);
            this.groupBox1.Size = new System.Drawing.Size(208, 590);
            this.groupBox1.TabIndex = 36;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Calibration Data";
            // 
            // lstAssets
            // 
            this.lstAssets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.ItemHeight = 20;
            this.lstAssets.Location = new System.Drawing.Point(2, 157);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new System.Drawing.Size(204, 433);
            this.lstAssets.TabIndex = 5;
            this.lstAssets.SelectedIndexChanged += new System.EventHandler(this.lstAssets_SelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnZoom});
            this.toolStrip1.Location = new System.Drawing.Point(2, 130);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(204, 27);
            this.toolStrip1.TabIndex = 24;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnZoom
            // 
            this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(29, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnDataSource);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.cmbParameter);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(2, 22);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(204, 108);
            this.panel3.TabIndex = 4;
            // 
            // btnDataSource
            // 
            this.btnDataSource.Location = new System.Drawing.Point(165, 32);
            this.btnDataSource.Name = "btnDataSource";
            this.btnDataSource.Size = new System.Drawing.Size(35, 29);
            this.btnDataSource.TabIndex = 9;
            this.btnDataSource.Text = "...";
            this.btnDataSource.UseVisualStyleBackColor = true;
            this.btnDataSource.Click += new System.EventHandler(this.btnDataSource_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 77);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 20);
            this.label3.TabIndex = 8;
            this.label3.Text = "Asset IDs:";
            // 
            // cmbParameter
            // 
            this.cmbParameter.FormattingEnabled = true;
            this.cmbParameter.Location = new System.Drawing.Point(4, 33);
            this.cmbParameter.Name = "cmbParameter";
            this.cmbParameter.Size = new System.Drawing.Size(155, 28);
            this.cmbParameter.TabIndex = 5;
            this.cmbParameter.SelectedIndexChanged += new System.EventHandler(this.cmbParameter_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 20);
            this.label1.TabIndex = 4;
            this.label1.Text = "Parameter:";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.chart);
            this.panel2.Controls.Add(this.groupControl2);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(228, 32);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(5);
            this.panel2.Size = new System.Drawing.Size(1008, 600);
            this.panel2.TabIndex = 37;
            // 
            // chart
            // 
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(5, 5);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chart.Size = new System.Drawing.Size(998, 321);
            this.chart.TabIndex = 30;
            // 
            // groupControl2
            // 
            this.groupControl2.CaptionLocation = DevExpress.Utils.Locations.Left;
            this.groupControl2.Controls.Add(this.groupControl9);
            this.groupControl2.Controls.Add(this.groupControl7);
            this.groupControl2.Controls.Add(this.groupControl8);
            this.groupControl2.Controls.Add(this.groupControl6);
            this.groupControl2.Controls.Add(this.groupControl5);
            this.groupControl2.Controls.Add(this.groupControl4);
            this.groupControl2.Controls.Add(this.groupControl3);
            this.groupControl2.Controls.Add(this.groupControl1);
            this.groupControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupControl2.Location = new System.Drawing.Point(5, 326);
            this.groupControl2.Name = "groupControl2";
            this.groupControl2.Size = new System.Drawing.Size(998, 269);
            this.groupControl2.TabIndex = 32;
            this.groupControl2.Text = "Subcatchment Parameter Tuning";
            // 
            // groupControl9
            // 
            this.groupControl9.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupControl9.AppearanceCaption.Options.UseBackColor = true;
            this.groupControl9.Controls.Add(this.txtZeroImperv);
            this.groupControl9.Controls.Add(this.chkZeroImperv);
            this.groupControl9.Controls.Add(this.trackZeroImperv);
            this.groupControl9.Location = new System.Drawing.Point(830, 4);
            this.groupControl9.Name = "groupControl9";
            this.groupControl9.Size = new System.Drawing.Size(108, 262);
            this.groupControl9.TabIndex = 58;
            this.groupControl9.Text = "Zero Imperv";
            // 
            // txtZeroImperv
            // 
            this.txtZeroImperv.Location = new System.Drawing.Point(5, 32);
            this.txtZeroImperv.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtZeroImperv.Name = "txtZeroImperv";
            this.txtZeroImperv.Size = new System.Drawing.Size(89, 22);
            this.txtZeroImperv.TabIndex = 41;
            this.txtZeroImperv.EditValueChanged += new System.EventHandler(this.txtZeroImperv_EditValueChanged);
            // 
            // chkZeroImperv
            // 
            this.chkZeroImperv.AutoSize = true;
            this.chkZeroImperv.Location = new System.Drawing.Point(5, 237);
            this.chkZeroImperv.Name = "chkZeroImperv";
            this.chkZeroImperv.Size = new System.Drawing.Size(89, 20);
            this.chkZeroImperv.TabIndex = 42;
            this.chkZeroImperv.Text = "No change";
            this.chkZeroImperv.UseVisualStyleBackColor = true;
            this.chkZeroImperv.CheckedChanged += new System.EventHandler(this.chkZeroImperv_CheckedChanged);
            // 
            // trackZeroImperv
            // 
            this.trackZeroImperv.Location = new System.Drawing.Point(16, 61);
            this.trackZeroImperv.Name = "trackZeroImperv";
            this.trackZeroImperv.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackZeroImperv.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackZeroImperv.Properties.Maximum = 100;
            this.trackZeroImperv.Properties.Minimum = -100;
            this.trackZeroImperv.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackZeroImperv.Size = new System.Drawing.Size(56, 160);
            this.trackZeroImperv.TabIndex = 0;
            this.trackZeroImperv.Value = 0;
            this.trackZeroImperv.EditValueChanged += new System.EventHandler(this.trackZeroImperv_EditValueChanged);
            // 
            // groupControl7
            // 
            this.groupControl7.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupControl7.AppearanceCaption.Options.UseBackColor = true;
            this.groupControl7.Controls.Add(this.txtDstoreImperv);
            this.groupControl7.Controls.Add(this.chkDstoreImperv);
            this.groupControl7.Controls.Add(this.trackDstoreImperv);
            this.groupControl7.Location = new System.Drawing.Point(602, 4);
            this.groupControl7.Name = "groupControl7";
            this.groupControl7.Size = new System.Drawing.Size(108, 262);
            this.groupControl7.TabIndex = 57;
            this.groupControl7.Text = "Dstr Imperv";
            // 
            // txtDstoreImperv
            // 
            this.txtDstoreImperv.Location = new System.Drawing.Point(5, 32);
            this.txtDstoreImperv.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtDstoreImperv.Name = "txtDstoreImperv";
            this.txtDstoreImperv.Size = new System.Drawing.Size(89, 22);
            this.txtDstoreImperv.TabIndex = 41;
            this.txtDstoreImperv.EditValueChanged += new System.EventHandler(this.txtDstoreImperv_EditValueChanged);
            // 
            // chkDstoreImperv
            // 
            this.chkDstoreImperv.AutoSize = true;
            this.chkDstoreImperv.Location = new System.Drawing.Point(5, 237);
            this.chkDstoreImperv.Name = "chkDstoreImperv";
            this.chkDstoreImperv.Size = new System.Drawing.Size(89, 20);
            this.chkDstoreImperv.TabIndex = 42;
            this.chkDstoreImperv.Text = "No change";
            this.chkDstoreImperv.UseVisualStyleBackColor = true;
            this.chkDstoreImperv.CheckedChanged += new System.EventHandler(this.chkDstoreImperv_CheckedChanged);
            // 
            // trackDstoreImperv
            // 
            this.trackDstoreImperv.Location = new System.Drawing.Point(16, 61);
            this.trackDstoreImperv.Name = "trackDstoreImperv";
            this.trackDstoreImperv.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackDstoreImperv.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackDstoreImperv.Properties.Maximum = 100;
            this.trackDstoreImperv.Properties.Minimum = -100;
            this.trackDstoreImperv.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackDstoreImperv.Size = new System.Drawing.Size(56, 160);
            this.trackDstoreImperv.TabIndex = 0;
            this.trackDstoreImperv.Value = 0;
            this.trackDstoreImperv.EditValueChanged += new System.EventHandler(this.trackDstoreImperv_EditValueChanged);
            // 
            // groupControl8
            // 
            this.groupControl8.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupControl8.AppearanceCaption.Options.UseBackColor = true;
            this.groupControl8.Controls.Add(this.txtDstorePerv);
            this.groupControl8.Controls.Add(this.chkDstorePerv);
            this.groupControl8.Controls.Add(this.trackDstorePerv);
            this.groupControl8.Location = new System.Drawing.Point(716, 4);
            this.groupControl8.Name = "groupControl8";
            this.groupControl8.Size = new System.Drawing.Size(108, 262);
            this.groupControl8.TabIndex = 56;
            this.groupControl8.Text = "Dstr Perv";
            // 
            // txtDstorePerv
            // 
            this.txtDstorePerv.Location = new System.Drawing.Point(5, 32);
            this.txtDstorePerv.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtDstorePerv.Name = "txtDstorePerv";
            this.txtDstorePerv.Size = new System.Drawing.Size(89, 22);
            this.txtDstorePerv.TabIndex = 41;
            this.txtDstorePerv.EditValueChanged += new System.EventHandler(this.txtDstorePerv_EditValueChanged);
            // 
            // chkDstorePerv
            // 
            this.chkDstorePerv.AutoSize = true;
            this.chkDstorePerv.Location = new System.Drawing.Point(5, 237);
            this.chkDstorePerv.Name = "chkDstorePerv";
            this.chkDstorePerv.Size = new System.Drawing.Size(89, 20);
            this.chkDstorePerv.TabIndex = 42;
            this.chkDstorePerv.Text = "No change";
            this.chkDstorePerv.UseVisualStyleBackColor = true;
            this.chkDstorePerv.CheckedChanged += new System.EventHandler(this.chkDstorePerv_CheckedChanged);
            // 
            // trackDstorePerv
            // 
            this.trackDstorePerv.Location = new System.Drawing.Point(16, 61);
            this.trackDstorePerv.Name = "trackDstorePerv";
            this.trackDstorePerv.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackDstorePerv.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackDstorePerv.Properties.Maximum = 100;
            this.trackDstorePerv.Properties.Minimum = -100;
            this.trackDstorePerv.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackDstorePerv.Size = new System.Drawing.Size(56, 160);
            this.trackDstorePerv.TabIndex = 0;
            this.trackDstorePerv.Value = 0;
            this.trackDstorePerv.EditValueChanged += new System.EventHandler(this.trackDstorePerv_EditValueChanged);
            // 
            // groupControl6
            // 
            this.groupControl6.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupControl6.AppearanceCaption.Options.UseBackColor = true;
            this.groupControl6.Controls.Add(this.txtNImperv);
            this.groupControl6.Controls.Add(this.chkNImperv);
            this.groupControl6.Controls.Add(this.trackNImperv);
            this.groupControl6.Location = new System.Drawing.Point(374, 4);
            this.groupControl6.Name = "groupControl6";
            this.groupControl6.Size = new System.Drawing.Size(108, 262);
            this.groupControl6.TabIndex = 55;
            this.groupControl6.Text = "N Imperv";
            // 
            // txtNImperv
            // 
            this.txtNImperv.Location = new System.Drawing.Point(5, 32);
            this.txtNImperv.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtNImperv.Name = "txtNImperv";
            this.txtNImperv.Size = new System.Drawing.Size(89, 22);
            this.txtNImperv.TabIndex = 41;
            this.txtNImperv.EditValueChanged += new System.EventHandler(this.txtNImperv_EditValueChanged);
            // 
            // chkNImperv
            // 
            this.chkNImperv.AutoSize = true;
            this.chkNImperv.Location = new System.Drawing.Point(5, 237);
            this.chkNImperv.Name = "chkNImperv";
            this.chkNImperv.Size = new System.Drawing.Size(89, 20);
            this.chkNImperv.TabIndex = 42;
            this.chkNImperv.Text = "No change";
            this.chkNImperv.UseVisualStyleBackColor = true;
            this.chkNImperv.CheckedChanged += new System.EventHandler(this.chkNImperv_CheckedChanged);
            // 
            // trackNImperv
            // 
            this.trackNImperv.Location = new System.Drawing.Point(16, 61);
            this.trackNImperv.Name = "trackNImperv";
            this.trackNImperv.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackNImperv.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackNImperv.Properties.Maximum = 100;
            this.trackNImperv.Properties.Minimum = -100;
            this.trackNImperv.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackNImperv.Size = new System.Drawing.Size(56, 160);
            this.trackNImperv.TabIndex = 0;
            this.trackNImperv.Value = 0;
            this.trackNImperv.EditValueChanged += new System.EventHandler(this.trackNImperv_EditValueChanged);
            // 
            // groupControl5
            // 
            this.groupControl5.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupControl5.AppearanceCaption.Options.UseBackColor = true;
            this.groupControl5.Controls.Add(this.txtNPerv);
            this.groupControl5.Controls.Add(this.chkNPerv);
            this.groupControl5.Controls.Add(this.trackNPerv);
            this.groupControl5.Location = new System.Drawing.Point(488, 4);
            this.groupControl5.Name = "groupControl5";
            this.groupControl5.Size = new System.Drawing.Size(108, 262);
            this.groupControl5.TabIndex = 54;
            this.groupControl5.Text = "N Perv";
            // 
            // txtNPerv
            // 
            this.txtNPerv.Location = new System.Drawing.Point(5, 32);
            this.txtNPerv.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtNPerv.Name = "txtNPerv";
            this.txtNPerv.Size = new System.Drawing.Size(89, 22);
            this.txtNPerv.TabIndex = 41;
            this.txtNPerv.EditValueChanged += new System.EventHandler(this.txtNPerv_EditValueChanged);
            // 
            // chkNPerv
            // 
            this.chkNPerv.AutoSize = true;
            this.chkNPerv.Location = new System.Drawing.Point(5, 237);
            this.chkNPerv.Name = "chkNPerv";
            this.chkNPerv.Size = new System.Drawing.Size(89, 20);
            this.chkNPerv.TabIndex = 42;
            this.chkNPerv.Text = "No change";
            this.chkNPerv.UseVisualStyleBackColor = true;
            this.chkNPerv.CheckedChanged += new System.EventHandler(this.chkNPerv_CheckedChanged);
            // 
            // trackNPerv
            // 
            this.trackNPerv.Location = new System.Drawing.Point(16, 61);
            this.trackNPerv.Name = "trackNPerv";
            this.trackNPerv.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackNPerv.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackNPerv.Properties.Maximum = 100;
            this.trackNPerv.Properties.Minimum = -100;
            this.trackNPerv.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackNPerv.Size = new System.Drawing.Size(56, 160);
            this.trackNPerv.TabIndex = 0;
            this.trackNPerv.Value = 0;
            this.trackNPerv.EditValueChanged += new System.EventHandler(this.trackNPerv_EditValueChanged);
            // 
            // groupControl4
            // 
            this.groupControl4.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupControl4.AppearanceCaption.Options.UseBackColor = true;
            this.groupControl4.Controls.Add(this.txtImperv);
            this.groupControl4.Controls.Add(this.chkImperv);
            this.groupControl4.Controls.Add(this.trackImperv);
            this.groupControl4.Location = new System.Drawing.Point(260, 4);
            this.groupControl4.Name = "groupControl4";
            this.groupControl4.Size = new System.Drawing.Size(108, 262);
            this.groupControl4.TabIndex = 53;
            this.groupControl4.Text = "Imperv";
            // 
            // txtImperv
            // 
            this.txtImperv.Location = new System.Drawing.Point(5, 32);
            this.txtImperv.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtImperv.Name = "txtImperv";
            this.txtImperv.Size = new System.Drawing.Size(89, 22);
            this.txtImperv.TabIndex = 41;
            this.txtImperv.EditValueChanged += new System.EventHandler(this.txtImperv_EditValueChanged);
            // 
            // chkImperv
            // 
            this.chkImperv.AutoSize = true;
            this.chkImperv.Location = new System.Drawing.Point(5, 237);
            this.chkImperv.Name = "chkImperv";
            this.chkImperv.Size = new System.Drawing.Size(89, 20);
            this.chkImperv.TabIndex = 42;
            this.chkImperv.Text = "No change";
            this.chkImperv.UseVisualStyleBackColor = true;
            this.chkImperv.CheckedChanged += new System.EventHandler(this.chkImperv_CheckedChanged);
            // 
            // trackImperv
            // 
            this.trackImperv.Location = new System.Drawing.Point(16, 61);
            this.trackImperv.Name = "trackImperv";
            this.trackImperv.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackImperv.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackImperv.Properties.Maximum = 100;
            this.trackImperv.Properties.Minimum = -100;
            this.trackImperv.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackImperv.Size = new System.Drawing.Size(56, 160);
            this.trackImperv.TabIndex = 0;
            this.trackImperv.Value = 0;
            this.trackImperv.EditValueChanged += new System.EventHandler(this.trackImperv_EditValueChanged);
            // 
            // groupControl3
            // 
            this.groupControl3.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupControl3.AppearanceCaption.Options.UseBackColor = true;
            this.groupControl3.Controls.Add(this.txtSlope);
            this.groupControl3.Controls.Add(this.chkSlope);
            this.groupControl3.Controls.Add(this.trackSlope);
            this.groupControl3.Location = new System.Drawing.Point(146, 4);
            this.groupControl3.Name = "groupControl3";
            this.groupControl3.Size = new System.Drawing.Size(108, 262);
            this.groupControl3.TabIndex = 52;
            this.groupControl3.Text = "Slope";
            // 
            // txtSlope
            // 
            this.txtSlope.Location = new System.Drawing.Point(5, 32);
            this.txtSlope.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtSlope.Name = "txtSlope";
            this.txtSlope.Size = new System.Drawing.Size(89, 22);
            this.txtSlope.TabIndex = 41;
            this.txtSlope.EditValueChanged += new System.EventHandler(this.txtSlope_EditValueChanged);
            // 
            // chkSlope
            // 
            this.chkSlope.AutoSize = true;
            this.chkSlope.Location = new System.Drawing.Point(5, 237);
            this.chkSlope.Name = "chkSlope";
            this.chkSlope.Size = new System.Drawing.Size(89, 20);
            this.chkSlope.TabIndex = 42;
            this.chkSlope.Text = "No change";
            this.chkSlope.UseVisualStyleBackColor = true;
            this.chkSlope.CheckedChanged += new System.EventHandler(this.chkSlope_CheckedChanged);
            // 
            // trackSlope
            // 
            this.trackSlope.Location = new System.Drawing.Point(16, 61);
            this.trackSlope.Name = "trackSlope";
            this.trackSlope.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackSlope.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackSlope.Properties.Maximum = 100;
            this.trackSlope.Properties.Minimum = -100;
            this.trackSlope.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackSlope.Size = new System.Drawing.Size(56, 160);
            this.trackSlope.TabIndex = 0;
            this.trackSlope.Value = 0;
            this.trackSlope.EditValueChanged += new System.EventHandler(this.trackSlope_EditValueChanged);
            // 
            // groupControl1
            // 
            this.groupControl1.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupControl1.AppearanceCaption.Options.UseBackColor = true;
            this.groupControl1.Controls.Add(this.txtWidth);
            this.groupControl1.Controls.Add(this.chkWidth);
            this.groupControl1.Controls.Add(this.trackWidth);
            this.groupControl1.Location = new System.Drawing.Point(32, 4);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(108, 262);
            this.groupControl1.TabIndex = 51;
            this.groupControl1.Text = "Width";
            // 
            // txtWidth
            // 
            this.txtWidth.Location = new System.Drawing.Point(5, 32);
            this.txtWidth.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtWidth.Name = "txtWidth";
            this.txtWidth.Size = new System.Drawing.Size(89, 22);
            this.txtWidth.TabIndex = 41;
            this.txtWidth.EditValueChanged += new System.EventHandler(this.txtWidth_EditValueChanged);
            // 
            // chkWidth
            // 
            this.chkWidth.AutoSize = true;
            this.chkWidth.Location = new System.Drawing.Point(5, 237);
            this.chkWidth.Name = "chkWidth";
            this.chkWidth.Size = new System.Drawing.Size(89, 20);
            this.chkWidth.TabIndex = 42;
            this.chkWidth.Text = "No change";
            this.chkWidth.UseVisualStyleBackColor = true;
            this.chkWidth.CheckedChanged += new System.EventHandler(this.chkWidth_CheckedChanged);
            // 
            // trackWidth
            // 
            this.trackWidth.Location = new System.Drawing.Point(16, 61);
            this.trackWidth.Name = "trackWidth";
            this.trackWidth.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackWidth.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackWidth.Properties.Maximum = 100;
            this.trackWidth.Properties.Minimum = -100;
            this.trackWidth.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackWidth.Size = new System.Drawing.Size(56, 160);
            this.trackWidth.TabIndex = 0;
            this.trackWidth.Value = 0;
            this.trackWidth.EditValueChanged += new System.EventHandler(this.trackWidth_EditValueChanged);
            // 
            // frmEditSubcatchCal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1246, 642);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip7);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmEditSubcatchCal";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sensitivity Based Parameter Tuning Calibration ";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmEditMSXModel_FormClosing);
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).EndInit();
            this.groupControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControl9)).EndInit();
            this.groupControl9.ResumeLayout(false);
            this.groupControl9.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtZeroImperv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackZeroImperv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackZeroImperv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl7)).EndInit();
            this.groupControl7.ResumeLayout(false);
            this.groupControl7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtDstoreImperv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackDstoreImperv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackDstoreImperv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl8)).EndInit();
            this.groupControl8.ResumeLayout(false);
            this.groupControl8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtDstorePerv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackDstorePerv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackDstorePerv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl6)).EndInit();
            this.groupControl6.ResumeLayout(false);
            this.groupControl6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtNImperv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackNImperv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackNImperv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl5)).EndInit();
            this.groupControl5.ResumeLayout(false);
            this.groupControl5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtNPerv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackNPerv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackNPerv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl4)).EndInit();
            this.groupControl4.ResumeLayout(false);
            this.groupControl4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtImperv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackImperv.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackImperv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl3)).EndInit();
            this.groupControl3.ResumeLayout(false);
            this.groupControl3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtSlope.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSlope.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSlope)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtWidth.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackWidth.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackWidth)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
