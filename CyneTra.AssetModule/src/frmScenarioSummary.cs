/*
 * Shows a tabbed summary of the active scenario's model. It lists element counts and model
 * options, and for non-water models it adds the continuity errors, a surcharge-based health
 * sentence and a system time-series chart. Init chooses the branch from the registration's IsWater
 * flag, caches the sewer system output and its time info in fields, fills the parameter combo, and
 * then calls ReadData to write the text tabs. Selecting a combo item redraws the chart through
 * RefreshWaterChart or RefreshSewerChart, and the Report button turns the same data into a table
 * dialog. The chart and the report read m_pSystemOutput, m_nStartTime and m_nTimeStep, so Init
 * must run before either of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;
using CyneTra.AssetModule.Report;

namespace CyneTra.AssetModule
{
    internal partial class frmScenarioSummary : Form
    {
        /// <summary>
        /// Start time of the sewer output, passed by reference to ReadSWMMOutputTimeInfo in Init.
        /// The report adds day-based steps to it before formatting each row through
        /// SWMMModelInfo.GetSWMMTime. It stays 0 if that call assigns nothing.
        /// </summary>
        private double m_nStartTime = 0;					//Starting Time of ouput
        /// <summary>
        /// Output reporting step in seconds, one hour by default. GetDatapoints divides it by 3600
        /// to get hour-based chart X values, and the sewer report divides it by 86400 to get a step
        /// in days.
        /// </summary>
        private long m_nTimeStep = 3600;					//Time Step of ouput in seconds
        /// <summary>
        /// When true, GetDatapoints plots the magnitude of each value, and of the second parameter
        /// if one is given, instead of the signed value.
        /// </summary>
        private bool m_bAbsoluteValue = false;				//Flag for Absolute Value
        /// <summary>
        /// Dialog result flag read by the caller. Init resets it to false each time it prepares the
        /// form.
        /// </summary>
        public bool m_bOK = false;							//Form Dialog Result
        /// <summary>
        /// Cached sewer system results, one dictionary per reporting period in time order, each
        /// mapping a parameter name to its value. The keys of the first entry decide which
        /// parameters the combo offers, and later entries are indexed by those same keys. It is
        /// null or empty when no output was read.
        /// </summary>
        private List<Dictionary<string, float>> m_pSystemOutput;		//System results

        /// <summary>
        /// Builds only the designer controls. No model data is loaded until Init is called.
        /// </summary>
        public frmScenarioSummary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prepares the dialog for the active scenario and returns false when there is no
        /// registration info or ReadData fails. For water models the combo gets one fixed "System
        /// Flow" item; otherwise its items are the parameter names from the first sewer output
        /// record. Setting SelectedIndex to 0 after the Clear moves the selection from -1 and
        /// raises SelectedIndexChanged, so the chart is drawn before ReadData fills the text tabs.
        /// </summary>
        public bool Init()
        {
            // The designer leaves the statistics box editable while the other two boxes are
            // read-only, so it is locked here before any text is written into it.
            txtSummary.ReadOnly = true;
            m_bOK = false;

            // Without registration info the model type is unknown, so nothing is loaded and the
            // caller receives false.
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            // Clearing the items first means calling Init again does not duplicate parameter
            // names. It also resets the selection to -1, so the selection made below counts as a
            // change.
            cmbParameter.Items.Clear();

            // Water models have a single flow-balance chart. The combo therefore holds one
            // placeholder entry, and selecting it draws that chart.
            if (pRegInfo.IsWater())
            {
                cmbParameter.Items.Add("System Flow");
                cmbParameter.SelectedIndex = 0;
            }
            else
            {
                // The sewer branch loads the whole system time series once. RefreshSewerChart and
                // the Report button both read from this cached list instead of reading the output
                // again.
                string sScenario = pRegInfo.ActiveScenario;
                m_pSystemOutput = AssetModule.ReadSWMMSystemTSData(sScenario);

                // The spin-up values are required by the call's signature but are not used
                // anywhere else in this class. The call writes the output's start time and step
                // into the fields by reference, and those values drive the chart's X values and
                // the report's time labels.
                long nSpinUpPeriod = 0;
                string sSpinUpPeriod = "";
                if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref m_nStartTime,
                    ref m_nTimeStep, ref nSpinUpPeriod, ref sSpinUpPeriod))
                {
                }

                // Only the first record is scanned for names, because every record is indexed by
                // the same keys later on. A scenario with no output leaves the combo empty.
                if (m_pSystemOutput != null && m_pSystemOutput.Count > 0)
                {
                    foreach (KeyValuePair<string, float> pKeyValuePair in m_pSystemOutput[0])
                    {
                        cmbParameter.Items.Add(pKeyValuePair.Key);
                    }
                }

                // Selecting the first parameter raises SelectedIndexChanged, which draws its
                // chart. With no items nothing is selected, and the chart stays empty.
                if (cmbParameter.Items.Count > 0)
                    cmbParameter.SelectedIndex = 0;
            }

            // This runs after the combo is set up, so the chart has already been drawn by the time
            // the text tabs are written.
            bool bReturn = ReadData();

            return bReturn;
        }

        /// <summary>
        /// Writes the statistics text and, for sewer models, the continuity and system-condition
        /// text. It returns false with a warning when the model service has no model. Each line is
        /// a bold label followed by a regular value: SelectionFont is switched just before each
        /// AppendText, so the order of those calls decides the formatting. Text is appended to
        /// whatever the boxes already hold.
        /// </summary>
        private bool ReadData()
        {
            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;

            // The continuity and system-condition tabs only receive content for sewer models, so
            // both are hidden for water models.
            tabPageContinuity.PageVisible = !pAssetRegInfo.IsWater();
            tabPageSystemCondition.PageVisible = !pAssetRegInfo.IsWater();

            if (!pAssetRegInfo.IsWater())
            {
                // A missing SWMM model is treated as an empty digital twin. The user is warned,
                // false is returned, and the text tabs stay blank.
                var pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital Twin is empty.", MessageCategory.Warning);
                    return false;
                }

                // Clears any selection so that the font set next applies to newly appended text
                // rather than to already selected characters.
                txtSummary.DeselectAll();
                // new Font(prototype, style) keeps the current family and size and changes only
                // the style. The label is written bold, and the count that follows is written
                // regular.
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText("Junctions: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                // A null collection is shown as 0 instead of throwing. The same pattern repeats
                // for every sewer element type below.
                if (pSWMMModelInfo.Junctions != null)
                    txtSummary.AppendText(pSWMMModelInfo.Junctions.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                // Each later line starts with a newline, so the first line has no blank line above
                // it. The tab counts differ so that short labels line up with the longer ones.
                txtSummary.AppendText(Environment.NewLine + "Outfalls: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Outfalls != null)
                    txtSummary.AppendText(pSWMMModelInfo.Outfalls.Count().ToString());
                else
                    txtSummary.AppendText("0");


                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Dividers: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Dividers != null)
                    txtSummary.AppendText(pSWMMModelInfo.Dividers.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Storages: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Storages != null)
                    txtSummary.AppendText(pSWMMModelInfo.Storages.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Pumps: \t\t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Pumps != null)
                    txtSummary.AppendText(pSWMMModelInfo.Pumps.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Orifices: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Orifices != null)
                    txtSummary.AppendText(pSWMMModelInfo.Orifices.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Weirs: \t\t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Weirs != null)
                    txtSummary.AppendText(pSWMMModelInfo.Weirs.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Outlets: \t\t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Outlets != null)
                    txtSummary.AppendText(pSWMMModelInfo.Outlets.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Conduits: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Conduits != null)
                    txtSummary.AppendText(pSWMMModelInfo.Conduits.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Subcatchments: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Subcatchments != null)
                    txtSummary.AppendText(pSWMMModelInfo.Subcatchments.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Raingages: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Raingages != null)
                    txtSummary.AppendText(pSWMMModelInfo.Raingages.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Aquifers: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Aquifers != null)
                    txtSummary.AppendText(pSWMMModelInfo.Aquifers.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Snowpacks: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.SnowPacks != null)
                    txtSummary.AppendText(pSWMMModelInfo.SnowPacks.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                // This label is long enough that it needs no tab. The count written here is the
                // number of unit hydrograph groups.
                txtSummary.AppendText(Environment.NewLine + "RDII Hydrographs: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.UHGroups != null)
                    txtSummary.AppendText(pSWMMModelInfo.UHGroups.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Pollutants: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Pollutants != null)
                    txtSummary.AppendText(pSWMMModelInfo.Pollutants.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Landuses: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.Landuses != null)
                    txtSummary.AppendText(pSWMMModelInfo.Landuses.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "LID Controls: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.LIDControls != null)
                    txtSummary.AppendText(pSWMMModelInfo.LIDControls.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Timeseries: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.TimeSeries != null)
                    txtSummary.AppendText(pSWMMModelInfo.TimeSeries.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Infiltration Model: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                // Each of the three option lines needs both OptionSimulation and OptionGeneral to
                // be present. If either one is missing, a placeholder word is written instead of
                // the enum name.
                if (pSWMMModelInfo.OptionSimulation != null && pSWMMModelInfo.OptionSimulation.OptionGeneral != null)
                    txtSummary.AppendText(pSWMMModelInfo.OptionSimulation.OptionGeneral.InfilModel.ToString());
                else
                    txtSummary.AppendText("Unkown");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Flow Units: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.OptionSimulation != null && pSWMMModelInfo.OptionSimulation.OptionGeneral != null)
                    txtSummary.AppendText(pSWMMModelInfo.OptionSimulation.OptionGeneral.FlowUnit.ToString());
                else
                    txtSummary.AppendText("Unkown");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Flow Routing: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pSWMMModelInfo.OptionSimulation != null && pSWMMModelInfo.OptionSimulation.OptionGeneral != null)
                    txtSummary.AppendText(pSWMMModelInfo.OptionSimulation.OptionGeneral.RoutingModel.ToString());
                else
                    txtSummary.AppendText("Unkown");

                //Continuity Error
                txtContinuity.DeselectAll();
                // Each continuity error is written as the model's stored value followed by a
                // percent sign, one per line. The default ToString is used, so the value is not
                // rounded here.
                txtContinuity.SelectionFont = new System.Drawing.Font(txtContinuity.SelectionFont, FontStyle.Bold);
                txtContinuity.AppendText("Surface Runoff: \t");
                txtContinuity.SelectionFont = new System.Drawing.Font(txtContinuity.SelectionFont, FontStyle.Regular);
                txtContinuity.AppendText((pSWMMModelInfo.ErrRunoff).ToString() + "%" + Environment.NewLine);

                txtContinuity.SelectionFont = new System.Drawing.Font(txtContinuity.SelectionFont, FontStyle.Bold);
                txtContinuity.AppendText("Flow Routing: \t");
                txtContinuity.SelectionFont = new System.Drawing.Font(txtContinuity.SelectionFont, FontStyle.Regular);
                txtContinuity.AppendText((pSWMMModelInfo.ErrFlow).ToString() + "%" + Environment.NewLine);

                txtContinuity.SelectionFont = new System.Drawing.Font(txtContinuity.SelectionFont, FontStyle.Bold);
                txtContinuity.AppendText("Quality Routing: \t");
                txtContinuity.SelectionFont = new System.Drawing.Font(txtContinuity.SelectionFont, FontStyle.Regular);
                txtContinuity.AppendText((pSWMMModelInfo.ErrQuality).ToString() + "%" + Environment.NewLine);


                // The defaults describe a fully normal system. They are what gets reported when
                // the model has no conduits or none of them is active.
                double nNormalFlowPercent = 100;
                double nNonNormalFlowPercent = 0;

                if (pSWMMModelInfo != null &&
                    pSWMMModelInfo.Conduits != null && pSWMMModelInfo.Conduits.Count > 0)
                {
                    // Only active conduits take part, so inactive ones are excluded from both the
                    // count that is surcharged and the total.
                    List<Conduit> pActiveConduits = pSWMMModelInfo.Conduits.Where(p => p.Active == true).ToList();

                    // Held as a double so that the division below is done in floating point rather
                    // than as an integer division.
                    double nActiveConduitCount = pActiveConduits.Count();

                    if (nActiveConduitCount > 0)
                    {
                        // The share of active conduits whose GetMaxExceedDD() is above zero.
                        // Example: 6 of 40 active conduits gives 100 * 6 = 600, and 600 / 40.0 =
                        // 15, so 15% are surcharged and 85% are normal.
                        nNonNormalFlowPercent = 100 * pActiveConduits.Count(p => p.GetMaxExceedDD() > 0) / nActiveConduitCount;
                        nNormalFlowPercent = 100 - nNonNormalFlowPercent;
                    }
                }

                txtSystemCondition.DeselectAll();
                // Zero surcharged conduits produces the plain all-clear sentence. Any share above
                // zero produces the health sentence, with the surcharged share shown in bold red.
                if (nNonNormalFlowPercent <= 0)
                {
                    txtSystemCondition.SelectionFont = new System.Drawing.Font(txtSystemCondition.SelectionFont, FontStyle.Regular);
                    txtSystemCondition.AppendText("The system network is operating within defined policy thresholds.");
                }
                else
                {
                    // This branch builds each run from the control's base font and sets the colour
                    // explicitly, so each of the three runs gets a fixed style. With the example
                    // above it reads "System health 85.0% with 15.0% of pipes surcharged."
                    txtSystemCondition.SelectionFont = new System.Drawing.Font(txtSystemCondition.Font, FontStyle.Regular);
                    txtSystemCondition.SelectionColor = System.Drawing.Color.Black;
                    txtSystemCondition.AppendText($"System health {nNormalFlowPercent:F1}% with ");
                    txtSystemCondition.SelectionFont = new System.Drawing.Font(txtSystemCondition.Font, FontStyle.Bold);
                    // Only the surcharged percentage is red. The colour is set back to black
                    // before the closing words are appended.
                    txtSystemCondition.SelectionColor = System.Drawing.Color.Red;
                    txtSystemCondition.AppendText($"{nNonNormalFlowPercent:F1}%");

                    txtSystemCondition.SelectionFont = new System.Drawing.Font(txtSystemCondition.Font, FontStyle.Regular);
                    txtSystemCondition.SelectionColor = System.Drawing.Color.Black;
                    txtSystemCondition.AppendText($" of pipes surcharged.");
                }

                // Written after the other tabs are filled, but it still lands at the end of the
                // statistics text. A null 2D model name is shown as an empty value.
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "2D Model: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pSWMMModelInfo.TwoDModel ?? string.Empty);

            } 
            else
            {
                // Water models come from a separate model object. As in the sewer branch, a null
                // model means an empty digital twin.
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital Twin is empty.", MessageCategory.Warning);
                    return false;
                }

                // Uses the same bold-label, regular-value layout as the sewer branch, but with the
                // water element types.
                txtSummary.DeselectAll();
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText("Junctions: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Junctions.Count().ToString());

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Tanks: \t\t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Tanks != null)
                    txtSummary.AppendText(pModelInfo.Tanks.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Reservoirs: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Reservoirs != null)
                    txtSummary.AppendText(pModelInfo.Reservoirs.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Pumps: \t\t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Pumps != null)
                    txtSummary.AppendText(pModelInfo.Pumps.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Valves: \t\t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Valves != null)
                    txtSummary.AppendText(pModelInfo.Valves.Count().ToString());
                else
                    txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Pipes: \t\t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Pipes.Count().ToString());

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Patterns: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Patterns.Count().ToString());

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Curves: \t\t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Curves.Count().ToString());

                // The flow unit and headloss formula lines are written only when hydraulic options
                // exist. Otherwise both lines are left out entirely rather than shown with a
                // placeholder.
                if (pModelInfo.OptionHydraulic != null)
                {
                    txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                    txtSummary.AppendText(Environment.NewLine + "Flow Unit: \t");
                    txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                    txtSummary.AppendText(pModelInfo.OptionHydraulic.FlowUnit.ToString());

                    txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                    txtSummary.AppendText(Environment.NewLine + "Headloss Formula: ");
                    txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                    txtSummary.AppendText(pModelInfo.OptionHydraulic.HeadlossModel.ToString());
                }

                // Likewise, the quality parameter line appears only when quality options exist.
                if (pModelInfo.OptionQuality != null)
                {
                    txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                    txtSummary.AppendText(Environment.NewLine + "Quality Parameter: ");
                    txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                    txtSummary.AppendText(pModelInfo.OptionQuality.QualityName.ToString());
                }

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                // The MSX, surge and live model names are appended exactly as stored.
                txtSummary.AppendText(Environment.NewLine + "MSX Model: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.MsxModel);

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Surge Model: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.SurgeModel);

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "ATLive Model: \t");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.LiveModel);
            }

            // Reached only when a model existed, so true means the text tabs were written.
            return true;
        }

        /// <summary>
        /// Redraws the chart as two lines over time: the inlet series, labelled Produced, and the
        /// outlet series, labelled Consumed. Both are read fresh from the scenario's output on each
        /// call. The title and series are cleared first, so repeated calls replace the chart
        /// instead of stacking series.
        /// </summary>
        private void RefreshWaterChart()
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            string sScenario = pRegInfo.ActiveScenario;
            // A scenario name is needed both for the output read and for the series labels, so an
            // empty name falls back to Base.
            if (string.IsNullOrEmpty(sScenario))
                sScenario = "Base";

            chart.Titles.Clear();
            chart.Titles.Add(new DevExpress.XtraCharts.ChartTitle() { Text = "System Flow Balance" });

            chart.Series.Clear();

            List<TSPoint> pInlets = new List<TSPoint>();
            List<TSPoint> pOutlets = new List<TSPoint>();
            // If the flow data cannot be read, the method returns with the title already added but
            // no series.
            if (!AssetModule.ReadOutputSystemFlowData(sScenario, ref pInlets, ref pOutlets))
            {
                return;
            }

            // The Y axis unit is the label for demand under the current flow unit and pressure
            // unit, taken from the registration's water unit settings.
            FlowUnit nUnit = ModelService.GetInstance().GetFlowUnit();
            string sUnitLabel = WaterModelInfo.GetUnitLabel(
                nUnit, ModelWrapper.GetPressureUnit(),
                "Demand",
                null, pRegInfo.WaterUnitInfos);

            // The series are bound by member name: each TSPoint supplies X as the numeric argument
            // and Y as the numeric value.
            DevExpress.XtraCharts.Series series1 = new DevExpress.XtraCharts.Series("Produced (" + sScenario + ")", DevExpress.XtraCharts.ViewType.ScatterLine);
            series1.DataSource = pInlets;
            chart.Series.Add(series1);

            series1.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series1.ArgumentDataMember = "X";
            series1.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series1.ValueDataMembers.AddRange(new string[] { "Y" });

            DevExpress.XtraCharts.Series series2 = new DevExpress.XtraCharts.Series("Consumed (" + sScenario + ")", DevExpress.XtraCharts.ViewType.ScatterLine);
            series2.DataSource = pOutlets;
            chart.Series.Add(series2);

            series2.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series2.ArgumentDataMember = "X";
            series2.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series2.ValueDataMembers.AddRange(new string[] { "Y" });

            // The diagram is read only after the ScatterLine series have been added, because the
            // chart's diagram type follows the view of its series.
            DevExpress.XtraCharts.XYDiagram diagram1 = (DevExpress.XtraCharts.XYDiagram)chart.Diagram;
            diagram1.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram1.AxisX.Title.Alignment = StringAlignment.Center;
            diagram1.AxisX.Title.Text = "Time (hours)";

            diagram1.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram1.AxisY.Title.Alignment = StringAlignment.Center;
            diagram1.AxisY.Title.Text = "Flow (" + sUnitLabel + ")";
            // Lets the Y range fit the data instead of stretching down to zero, so small
            // variations around a large flow stay visible.
            diagram1.AxisY.WholeRange.AlwaysShowZeroLevel = false;
        }

        /// <summary>
        /// Plots the one parameter selected in the combo from the cached system output, with hours
        /// on the X axis and the parameter's unit on the Y axis. It returns before touching the
        /// chart when there is no registration info, no cached output or no selected text, so the
        /// previous chart stays visible in those cases.
        /// </summary>
        private void RefreshSewerChart()
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (m_pSystemOutput == null || m_pSystemOutput.Count < 1)
                return;

            string sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter))
                return;

            // Unlike the water chart, no title is added after clearing.
            chart.Titles.Clear();
            chart.Series.Clear();

            // Only the main parameter is plotted, so the second parameter name is empty and every
            // Y2 stays 0. The start time and step come from the values Init read.
            List<TSPoint> pValues = GetDatapoints(m_pSystemOutput, sParameter, "", m_nStartTime, m_nTimeStep);

            // GetUnitLabel receives the flow unit, the pollutant list, the BOD pollutant name and
            // the registration's unit settings, together with the parameter name, and returns the
            // Y axis unit text.
            SWMMFlowUnit nUnit = ModelWrapper.GetSWMMFlowUnit();
            List<Pollutant> pPollutants = ModelWrapper.GetPollutantList();
            string sBODPollutantName = ModelWrapper.GetBODPollutantName();
            string sUnitLabel = SWMMModelInfo.GetUnitLabel(
                nUnit, sParameter,
                pPollutants, sBODPollutantName,
                pRegInfo.SWMMUnitInfos);

            DevExpress.XtraCharts.Series series1 = new DevExpress.XtraCharts.Series(sParameter, DevExpress.XtraCharts.ViewType.ScatterLine);
            series1.DataSource = pValues;
            chart.Series.Add(series1);
            series1.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series1.ArgumentDataMember = "X";
            series1.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            series1.ValueDataMembers.AddRange(new string[] { "Y" });

            DevExpress.XtraCharts.XYDiagram diagram1 = (DevExpress.XtraCharts.XYDiagram)chart.Diagram;
            diagram1.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram1.AxisX.Title.Alignment = StringAlignment.Center;
            diagram1.AxisX.Title.Text = "Time (hours)";

            diagram1.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram1.AxisY.Title.Alignment = StringAlignment.Center;
            // The axis title is the parameter name followed by its unit in parentheses.
            diagram1.AxisY.Title.Text = sParameter + " (" + sUnitLabel + ")";
            diagram1.AxisY.WholeRange.AlwaysShowZeroLevel = false;
        }

        private bool SaveData()
        {
            return true;
        }

        /// <summary>
        /// Opens frmGraphDataReport with a table of the data behind the chart. For water models the
        /// rows hold time, supply and demand built from the flow output; otherwise they hold time
        /// and the selected parameter from the cached sewer output. Exceptions raised while
        /// building the table are shown as a warning instead of escaping the click handler.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            string sScenario = pRegInfo.ActiveScenario;
            // As in the water chart, an empty scenario name falls back to Base, so the read below
            // and the column captions always have a name.
            if (string.IsNullOrEmpty(sScenario))
                sScenario = "Base";

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModalInfo = ModelService.GetInstance().ModelInfo;
                if (pModalInfo == null)
                    return;

                List<TSPoint> pInlets = new List<TSPoint>();
                List<TSPoint> pOutlets = new List<TSPoint>();
                // The flow data is read again here rather than taken from the chart, and the click
                // does nothing if the read fails.
                if (!AssetModule.ReadOutputSystemFlowData(sScenario, ref pInlets, ref pOutlets))
                {
                    return;
                }

                FlowUnit nUnit = ModelService.GetInstance().GetFlowUnit();
                string sUnitLabel = WaterModelInfo.GetUnitLabel(
                    nUnit, ModelWrapper.GetPressureUnit(),
                    "Demand",
                    null, pRegInfo.WaterUnitInfos);

                try
                {
                    List<TSDataInfo> pValues = new List<TSDataInfo>();

                    // The rows follow the model's time options: they start at the report start
                    // time and advance by the report time step, with the inlet and outlet lists
                    // indexed in parallel.
                    int nTimeStep = pModalInfo.OptionTime.GetReportTimeStep();
                    int nDuration = pModalInfo.OptionTime.GetTotalDuration();
                    int nTime = pModalInfo.OptionTime.GetReportStartTime();

                    int nIndex = 0;
                    // The do-while writes at least one row and continues while the time is within
                    // the duration, including a time equal to it. Example: start 0, step 3600 and
                    // duration 7200 give rows at 0, 3600 and 7200, then stop at 10800. If either
                    // list holds fewer points than there are times, the indexing throws and the
                    // catch below shows the message.
                    do
                    {
                        TSDataInfo pItem = new TSDataInfo();
                        // The row ID is the time formatted by ModelUtl.GetTime.
                        pItem.ID = ModelUtl.GetTime(nTime, true);
                        pItem.Field1 = (float)pInlets[nIndex].Y;
                        pItem.Field2 = (float)pOutlets[nIndex].Y;

                        nIndex++;
                        nTime += nTimeStep;
                        pValues.Add(pItem);
                    }
                    while (nDuration >= nTime);

                    // Twenty-one column descriptors are created, all hidden. Only the first few
                    // are made visible and given captions below.
                    FieldDisplayInfo[] pFields = new FieldDisplayInfo[21];
                    for (int i = 0; i < 21; i++)
                    {
                        pFields[i] = new FieldDisplayInfo();
                        pFields[i].Visible = false;
                    }

                    pFields[0].Visible = true;
                    pFields[0].Caption = "Time";
                    pFields[1].Visible = true;
                    // The unit is added in parentheses only when the label is non-empty, so an
                    // unknown unit gives the caption "Supply" alone.
                    pFields[1].Caption = "Supply" + (string.IsNullOrEmpty(sUnitLabel) ? "" : " (" + sUnitLabel + ")");
                    pFields[2].Visible = true;
                    pFields[2].Caption = "Demand" + (string.IsNullOrEmpty(sUnitLabel) ? "" : " (" + sUnitLabel + ")");

                    frmGraphDataReport frmDialog = new frmGraphDataReport();
                    // If the dialog rejects the data, nothing is shown.
                    if (!frmDialog.Init("System Flow", pValues, pFields))
                        return;

                    frmDialog.ShowDialog(this);
                }
                catch (Exception ex)
                {
                    ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                }
            }
            else
            {
                // The sewer report needs a selected parameter and a loaded SWMM model. Without
                // either one the click does nothing.
                string sParameter = cmbParameter.Text;
                if (string.IsNullOrEmpty(sParameter))
                    return;

                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;
                try
                {
                    List<TSDataInfo> pValues = new List<TSDataInfo>();

                    // Converts seconds to days: the default 3600 / 86400 gives about 0.0417 per
                    // step. That value is added to m_nStartTime for each row.
                    double nTimeStepHours = m_nTimeStep / 86400.0;
                    string ID = "";

                    if (m_pSystemOutput != null && m_pSystemOutput.Count > 0)
                    {
                        // Only the first record is checked for the key. If the key is missing, the
                        // table is empty but the dialog is still opened.
                        if (m_pSystemOutput[0].ContainsKey(sParameter))
                        {
                            for (int i = 0; i < m_pSystemOutput.Count; i++)
                            {
                                // Row i is stamped i + 1 steps after the start, so the first row
                                // is one step past m_nStartTime, just as the chart's first X value
                                // is one step.
                                double nTime = m_nStartTime + nTimeStepHours * (i + 1);
                                ID = SWMMModelInfo.GetSWMMTime(nTime);

                                TSDataInfo pItem = new TSDataInfo();
                                pItem.ID = ID;
                                pItem.Field1 = m_pSystemOutput[i][sParameter];
                                pValues.Add(pItem);
                            }
                        }
                    }

                    SWMMFlowUnit nUnit = ModelWrapper.GetSWMMFlowUnit();
                    List<Pollutant> pPollutants = ModelWrapper.GetPollutantList();
                    string sBODPollutantName = ModelWrapper.GetBODPollutantName();
                    string sUnitLabel = SWMMModelInfo.GetUnitLabel(
                        nUnit, sParameter,
                        pPollutants, sBODPollutantName,
                        pRegInfo.SWMMUnitInfos);

                    FieldDisplayInfo[] pFields = new FieldDisplayInfo[21];
                    for (int i = 0; i < 21; i++)
                    {
                        pFields[i] = new FieldDisplayInfo();
                        pFields[i].Visible = false;
                    }

                    pFields[0].Visible = true;
                    pFields[0].Caption = "Time";
                    pFields[1].Visible = true;
                    // The value column caption names the parameter and the scenario, with the unit
                    // in parentheses when one is known.
                    pFields[1].Caption = cmbParameter.Text + " - " + sScenario + (string.IsNullOrEmpty(sUnitLabel) ? "" : " (" + sUnitLabel + ")");

                    frmGraphDataReport frmDialog = new frmGraphDataReport();
                    if (!frmDialog.Init("Report - Time Series - System - " + sParameter, pValues, pFields))
                        return;

                    frmDialog.ShowDialog(this);
                }
                catch (Exception ex)
                {
                    ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Turns a list of output records into chart points for one parameter, with an optional
        /// second parameter stored as Y2. It returns null for an empty parameter name or on any
        /// exception, after showing a warning. It returns an empty list when there is no output or
        /// the first record lacks the parameter, and otherwise one point per record.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> m_pOutput, string sParameter, string sParameter2, double nStartTime = 0, long nTimeStep = 3600)
        {
            if (string.IsNullOrEmpty(sParameter))
                return null;
            try
            {
                List<TSPoint> pValues = new List<TSPoint>();

                double nStart = 0;

                // Converts the step from seconds to hours for the X axis: the default 3600 gives
                // 1.0, and 900 gives 0.25.
                double nTimeStepHours = nTimeStep / 3600.0;

                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    // The key is checked in the first record only. A later record without it
                    // throws, and the catch below reports the error.
                    if (m_pOutput[0].ContainsKey(sParameter))
                    {
                        for (int i = 0; i < m_pOutput.Count; i++)
                        {
                            float nY = m_pOutput[i][sParameter];

                            if (m_bAbsoluteValue)
                            {
                                nY = Math.Abs(nY);
                            }

                            // Y2 stays 0 when no second parameter name is given.
                            float nY2 = 0;
                            if (!string.IsNullOrEmpty(sParameter2))
                            {
                                nY2 = m_pOutput[i][sParameter2];

                                if (m_bAbsoluteValue)
                                {
                                    nY2 = Math.Abs(nY2);
                                }
                            }

                            // X counts from zero and begins one step in: with a 0.25 hour step,
                            // records 0, 1 and 2 get X values of 0.25, 0.5 and 0.75.
                            pValues.Add(new TSPoint { X = nStart + (i + 1) * nTimeStepHours, Y = nY, Y2 = nY2 });
                        }
                    }
                }

                return pValues;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                return null;
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Redraws the chart whenever the selection changes, including the first selection made in
        /// Init. Water models redraw regardless of the index. Sewer models skip the redraw when
        /// nothing is selected, which the combo reports as index -1.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (pRegInfo.IsWater())
            {
                RefreshWaterChart();
            }
            else
            {
                if (cmbParameter.SelectedIndex < 0)
                    return;

                RefreshSewerChart();
            }
        }
    }
}
