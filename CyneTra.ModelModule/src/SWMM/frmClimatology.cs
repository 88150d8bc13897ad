/*
 * Edits a Climatology object across six tabs: temperature source and units, evaporation source,
 * wind speed, snow melt parameters, areal depletion curves and monthly adjustments. A caller runs
 * Init, which first fills the combo boxes from the current SWMM model info and then calls ReadData
 * to copy the object's values into controls and into row lists bound to grids, padded or trimmed
 * to fixed sizes. Grid edits and toolbar buttons change those row objects directly. Pressing OK
 * runs SaveData, which clears each section and writes back only the values the chosen options
 * need, then sets m_bSave. Snow melt is the exception: a property grid edits its object in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Editor.SWMM;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;

namespace CyneTra.ModelModule.SWMM
{
    internal partial class frmClimatology : Form
    {
        /// <summary>
        /// Set from ModelWrapper.IsUSUnit in InitControls; it only changes label and column caption
        /// units (in/day or mm/day, °F or °C), not stored values.
        /// </summary>
        private bool m_bIsUSUnit = true;
        /// <summary>
        /// The object being edited; ReadData creates missing Temperature, SnowMelt, Evaporation and
        /// Adjustment parts on it, so after Init those are non-null.
        /// </summary>
        public Climatology m_pValue;
        private bool m_bDirty = false;
        /// <summary>
        /// Turns true only when OK ran SaveData, and Init resets it, so a caller reading it after
        /// the dialog closes can tell OK apart from Cancel or closing the window.
        /// </summary>
        public bool m_bSave = false;

        public frmClimatology()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prepares the dialog for one Climatology value and returns false if the model info is
        /// missing, in which case ReadData never runs. InitControls has to come first: ReadData
        /// selects items in combos that InitControls fills, and it sets an evaporation source index
        /// that must already exist in the list.
        /// </summary>
        public bool Init(Climatology pValue)
        {
            m_pValue = pValue;
            m_bDirty = false;
            m_bSave = false;

            if (!InitControls()) return false;

            return ReadData();
        }

        private bool InitControls()
        {
            // With no loaded SWMM model info there is nothing to offer in the combos, so the
            // dialog shows an error and Init fails.
            var pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.eError);
                return false;
            }

            // Read before SelectedIndex is set below, because that assignment fires
            // cmbEvapDatasource_SelectedIndexChanged, which builds the unit text from this flag.
            m_bIsUSUnit = ModelWrapper.IsUSUnit();
            cmbTempTimeseries.Items.Clear();
            cmbEvapTS.Items.Clear();
            // The temperature and evaporation time series combos list the same asset ids; a null
            // or empty collection leaves both combos empty.
            if (pSWMMModelInfo.TimeSeries != null && pSWMMModelInfo.TimeSeries.Count > 0)
            {
                foreach (var timeSeries in pSWMMModelInfo.TimeSeries)
                {
                    cmbTempTimeseries.Items.Add(timeSeries.AssetId);
                    cmbEvapTS.Items.Add(timeSeries.AssetId);
                }
            }

            cmbEvapPattern.Items.Clear();
            if (pSWMMModelInfo.Patterns != null && pSWMMModelInfo.Patterns.Count > 0)
            {
                foreach (var pattern in pSWMMModelInfo.Patterns)
                {
                    cmbEvapPattern.Items.Add(pattern.AssetId);
                }
            }

            // The item order must follow the numeric order of EvapOption: SaveData casts
            // SelectedIndex to EvapOption and ReadData casts it back, so inserting or reordering
            // items here shifts every stored evaporation type. Selecting index 0 also sets the
            // label and the visible editor for a constant value before any data is read.
            cmbEvapDatasource.Items.Clear();
            cmbEvapDatasource.Items.Add("Constant Value");
            cmbEvapDatasource.Items.Add("Time Series");
            cmbEvapDatasource.Items.Add("Climate File");
            cmbEvapDatasource.Items.Add("Monthly Averages");
            cmbEvapDatasource.Items.Add("Temperatures");
            cmbEvapDatasource.SelectedIndex = 0;

            return true;
        }

        /// <summary>
        /// Copies control and grid state back into m_pValue and returns true. Each section first
        /// clears its optional fields (time series names, file paths, arrays) and then fills only
        /// what the selected option needs, so values entered for unselected options are dropped
        /// rather than kept.
        /// </summary>
        private bool SaveData()
        {
            // TEMPERATURE
            m_pValue.Temperature.TimeSeries = "";
            m_pValue.Temperature.File = "";
            m_pValue.Temperature.Start = "";
            // The time series option maps to TEMP_TIMEFILE and the external file option to
            // TEMP_FILE. ReadData reverses the same mapping and shows any other type as No data.
            if (optTempTimeseries.Checked)
            {
                m_pValue.Temperature.Type = TempOption.TEMP_TIMEFILE;
                m_pValue.Temperature.TimeSeries = cmbTempTimeseries.Text;
            }
            else if (optTimeFile.Checked)
            {
                m_pValue.Temperature.Type = TempOption.TEMP_FILE;
                // The file path is stored relative, through AssetModule.GetRelativePath. The start
                // date text is copied as typed.
                m_pValue.Temperature.File = AssetModule.AssetModule.GetRelativePath(txtTempFile.Text);
                m_pValue.Temperature.Start = txtTempStartReading.Text;
            }
            else
                m_pValue.Temperature.Type = TempOption.TEMP_NO_DATA;

            // The GHCN unit is saved whatever the source option is; with neither Celsius nor
            // Fahrenheit checked it falls back to tenths of degrees Celsius.
            if (optTempUnitCelsius.Checked)
                m_pValue.Temperature.TempUnit = TempGHCNUnit.TEMP_C;
            else if (optTempUnitFahrenheit.Checked)
                m_pValue.Temperature.TempUnit = TempGHCNUnit.TEMP_F;
            else
                m_pValue.Temperature.TempUnit = TempGHCNUnit.TEMP_DEC;

            // EVAPORATION
            m_pValue.Evaporation.TimeSeries = "";
            // Because both arrays are cleared first, only the selected source keeps its array. For
            // example, switching from Monthly Averages to Constant Value saves evap and leaves
            // MonthlyAvg null.
            m_pValue.Evaporation.FileCoeff = null;
            m_pValue.Evaporation.MonthlyAvg = null;
            m_pValue.Evaporation.Type = (EvapOption)cmbEvapDatasource.SelectedIndex;
            var lstDblValue = new List<double>();
            switch (m_pValue.Evaporation.Type)
            {
                case EvapOption.EVAP_CONSTANT:
                    m_pValue.Evaporation.evap = StringHandling.Str2Dbl(txtEvapConstant.Text);
                    break;
                case EvapOption.EVAP_TIMESERIES:
                    m_pValue.Evaporation.TimeSeries = cmbEvapTS.Text;
                    break;
                case EvapOption.EVAP_FILE:
                    // After ReadData the pan coefficient list holds exactly twelve rows, so
                    // FileCoeff is saved as a twelve-element array in January-to-December order.
                    for (int i = 0; i < m_pEvapFile.Count; i++)
                    {
                        lstDblValue.Add(m_pEvapFile[i].Value);
                    }
                    m_pValue.Evaporation.FileCoeff = lstDblValue.ToArray();
                    break;
                case EvapOption.EVAP_MONTHLY:
                    // Same twelve-row layout for monthly averages, where months the model had no
                    // value for hold 0.
                    for (int i = 0; i < m_pEvapMonthAvg.Count; i++)
                    {
                        lstDblValue.Add(m_pEvapMonthAvg[i].Value);
                    }
                    m_pValue.Evaporation.MonthlyAvg = lstDblValue.ToArray();
                    break;
                // Temperature-based evaporation needs no values from this tab.
                case EvapOption.EVAP_TEMPERATURE:
                    break;
            }
            // The recovery pattern and the dry-only flag are saved for every source type.
            m_pValue.Evaporation.RecoveryPattern = cmbEvapPattern.Text;
            m_pValue.Evaporation.DryOnly = chkEvapDryPeriod.Checked;

            // WIND SPEED
            m_pValue.Temperature.WSMothlyAvg = null;
            // Monthly wind speeds are written only with the monthly option; the climate file
            // option leaves WSMothlyAvg null after the reset above.
            if (optWindSpeedMonthAvg.Checked)
            {
                m_pValue.Temperature.WindSpeedOption = WindSpeedOption.WIND_SPEED_MONTHLY;
                var lstDblWSMA = new List<double>();
                for (int i = 0; i < m_pWindSpeed.Count; i++)
                {
                    lstDblWSMA.Add(m_pWindSpeed[i].Value);
                }
                m_pValue.Temperature.WSMothlyAvg = lstDblWSMA.ToArray();
            }
            else
                m_pValue.Temperature.WindSpeedOption = WindSpeedOption.WIND_SPEED_FILE;

            // SNOW MELT
            // SAVED

            // AREAL DEPLETION
            m_pValue.Temperature.ADCImpervious = null;
            m_pValue.Temperature.ADCPervious = null;
            // A curve in which every impervious and pervious value equals 1 counts as no depletion
            // and is saved as null arrays. Otherwise both arrays get all ten rows, with index 0
            // matching depth ratio 0.0.
            if (!IsDepletionEmpty())
            {
                var lstADCImpervious = new List<double>();
                var lstADCPervious = new List<double>();
                for (int i = 0; i < m_pDepletion.Count; i++)
                {
                    lstADCImpervious.Add(m_pDepletion[i].Impervious);
                    lstADCPervious.Add(m_pDepletion[i].Pervious);
                }
                m_pValue.Temperature.ADCImpervious = lstADCImpervious.ToArray();
                m_pValue.Temperature.ADCPervious = lstADCPervious.ToArray();
            }

            // SNOW MELT AJUSTMENTS
            m_pValue.Adjustment.Temperature = null;
            m_pValue.Adjustment.Evaporation = null;
            m_pValue.Adjustment.Rainfall = null;
            m_pValue.Adjustment.Conductivity = null;
            // Blank cells become neutral values: 0 for the temperature and evaporation offsets and
            // 1 for the rainfall and conductivity multipliers. For example, a month with only
            // Rainfall 1.2 entered saves temperature 0, evaporation 0, rainfall 1.2 and
            // conductivity 1. All four arrays get twelve entries as soon as any cell in any month
            // holds a value.
            if (!IsAjustmentEmpty())
            {
                var lstTemperature = new List<double>();
                var lstEvaporation = new List<double>();
                var lstRainfall = new List<double>();
                var lstConductivity = new List<double>();
                for (int i = 0; i < m_pAjustment.Count; i++)
                {
                    lstTemperature.Add(!m_pAjustment[i].Temperature.HasValue ? 0 : m_pAjustment[i].Temperature.Value);
                    lstEvaporation.Add(!m_pAjustment[i].Evaporation.HasValue ? 0 : m_pAjustment[i].Evaporation.Value);
                    lstRainfall.Add(!m_pAjustment[i].Rainfall.HasValue ? 1 : m_pAjustment[i].Rainfall.Value);
                    lstConductivity.Add(!m_pAjustment[i].Conductivity.HasValue ? 1 : m_pAjustment[i].Conductivity.Value);
                }
                m_pValue.Adjustment.Temperature = lstTemperature.ToArray();
                m_pValue.Adjustment.Evaporation = lstEvaporation.ToArray();
                m_pValue.Adjustment.Rainfall = lstRainfall.ToArray();
                m_pValue.Adjustment.Conductivity = lstConductivity.ToArray();
            }

            return true;
        }

        /// <summary>
        /// Copies m_pValue into the controls and rebuilds the row list of every grid. Missing
        /// sub-objects are created on m_pValue itself, so the object changes even if the user later
        /// cancels. Each list is filled from the stored array, then normalized by its Reset method
        /// to a fixed row count with labels, then bound. Column formats are set only after binding,
        /// because the grid creates its columns from the row class properties, with the label
        /// property at index 0.
        /// </summary>
        private bool ReadData()
        {
            // TEMPERATURE DATA
            if (m_pValue.Temperature == null) m_pValue.Temperature = new Temperature();
            // The property grid edits this object directly, so SaveData has nothing to copy back
            // for snow melt, and changes made there stay on the object even when the dialog is
            // cancelled.
            if (m_pValue.Temperature.SnowMelt == null) m_pValue.Temperature.SnowMelt = new SnowMelt();

            if (m_pValue.Temperature.Type == TempOption.TEMP_TIMEFILE)
                optTempTimeseries.Checked = true;
            else if (m_pValue.Temperature.Type == TempOption.TEMP_FILE)
                optTimeFile.Checked = true;
            else
                optTempNoData.Checked = true;

            WinControl.SelectComboItem(cmbTempTimeseries, m_pValue.Temperature.TimeSeries);
            txtTempFile.Text = m_pValue.Temperature.File;
            // The check box only reflects whether a start date is stored; the text box is filled
            // either way.
            chkTempStartReading.Checked = !string.IsNullOrEmpty(m_pValue.Temperature.Start);
            txtTempStartReading.Text = m_pValue.Temperature.Start;

            if (m_pValue.Temperature.TempUnit == TempGHCNUnit.TEMP_C)
                optTempUnitCelsius.Checked = true;
            else if (m_pValue.Temperature.TempUnit == TempGHCNUnit.TEMP_F)
                optTempUnitFahrenheit.Checked = true;
            else
                optTempUnitTenth.Checked = true;

            // EVAPORATION
            if (m_pValue.Evaporation == null) m_pValue.Evaporation = new Evaporation();

            // Setting this index fires cmbEvapDatasource_SelectedIndexChanged, which swaps the
            // label and the visible editor. When the stored type is constant the index is already
            // 0, and InitControls has already set the matching state.
            cmbEvapDatasource.SelectedIndex = (int)m_pValue.Evaporation.Type;
            txtEvapConstant.Text = m_pValue.Evaporation.evap.ToString();
            WinControl.SelectComboItem(cmbEvapTS, m_pValue.Evaporation.TimeSeries);
            WinControl.SelectComboItem(cmbEvapPattern, m_pValue.Evaporation.RecoveryPattern);
            chkEvapDryPeriod.Checked = m_pValue.Evaporation.DryOnly;

            // For example, a stored FileCoeff of five values gives five rows here.
            // ResetEvapFileCoeff then pads seven more rows with 1, so the grid always shows
            // January through December; values beyond twelve are dropped.
            m_pEvapFile = [];
            if (m_pValue.Evaporation.FileCoeff != null && m_pValue.Evaporation.FileCoeff.Length > 0)
            {
                for (int i = 0; i < m_pValue.Evaporation.FileCoeff.Length; i++)
                {
                    m_pEvapFile.Add(new DataPoint()
                    {
                        Value = m_pValue.Evaporation.FileCoeff[i]
                    });
                }
            }
            ResetEvapFileCoeff();
            gridEvapClimateFile.DataSource = m_pEvapFile;
            // The Value column shows one decimal. Sorting is disabled so the displayed rows stay
            // in month order, matching the positions SaveData reads.
            gridViewEvapClimateFile.Columns[1].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            gridViewEvapClimateFile.Columns[1].DisplayFormat.FormatString = "n1";
            gridViewEvapClimateFile.OptionsView.ShowGroupPanel = false;
            gridViewEvapClimateFile.OptionsCustomization.AllowSort = false;

            m_pEvapMonthAvg = [];
            if (m_pValue.Evaporation.MonthlyAvg != null && m_pValue.Evaporation.MonthlyAvg.Length > 0)
            {
                for (int i = 0; i < m_pValue.Evaporation.MonthlyAvg.Length; i++)
                {
                    m_pEvapMonthAvg.Add(new DataPoint()
                    {
                        Value = m_pValue.Evaporation.MonthlyAvg[i]
                    });
                }
            }
            ResetEvapMonthAvg();
            gridEvapMonthAvg.DataSource = m_pEvapMonthAvg;
            gridViewEvapMonthAvg.Columns[1].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            gridViewEvapMonthAvg.Columns[1].DisplayFormat.FormatString = "n1";
            gridViewEvapMonthAvg.OptionsView.ShowGroupPanel = false;
            gridViewEvapMonthAvg.OptionsCustomization.AllowSort = false;
            WinControl.SelectComboItem(cmbEvapPattern, m_pValue.Evaporation.RecoveryPattern);
            m_pValue.Evaporation.DryOnly = chkEvapDryPeriod.Checked;

            // WIND SPEED
            if (m_pValue.Temperature.WindSpeedOption == WindSpeedOption.WIND_SPEED_MONTHLY)
                optWindSpeedMonthAvg.Checked = true;
            else
                optWindSpeedFile.Checked = true;

            // Wind speeds follow the same pattern, with missing months padded with 0.
            m_pWindSpeed = [];
            if (m_pValue.Temperature.WSMothlyAvg != null && m_pValue.Temperature.WSMothlyAvg.Length > 0)
            {
                for (int i = 0; i < m_pValue.Temperature.WSMothlyAvg.Length; i++)
                {
                    m_pWindSpeed.Add(new DataPoint()
                    {
                        Value = m_pValue.Temperature.WSMothlyAvg[i]
                    });
                }
            }
            ResetWindSpeed();
            gridWindSpeed.DataSource = m_pWindSpeed;
            gridViewWindSpeed.Columns[1].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            gridViewWindSpeed.Columns[1].DisplayFormat.FormatString = "n1";
            gridViewWindSpeed.OptionsView.ShowGroupPanel = false;
            gridViewWindSpeed.OptionsCustomization.AllowSort = false;

            // SNOW MELT
            gridSnowMelt.SelectedObject = m_pValue.Temperature.SnowMelt;

            // AREAL DEPLETION
            m_pDepletion = [];
            // Precondition: ADCPervious must have at least as many entries as ADCImpervious,
            // because both are indexed by the impervious length. SaveData always writes them as
            // equal-length pairs.
            if (m_pValue.Temperature.ADCImpervious != null && m_pValue.Temperature.ADCImpervious.Length > 0)
            {
                for (int i = 0; i < m_pValue.Temperature.ADCImpervious.Length; i++)
                {
                    m_pDepletion.Add(new DataPointDepletion()
                    {
                        Impervious = m_pValue.Temperature.ADCImpervious[i],
                        Pervious = m_pValue.Temperature.ADCPervious[i]
                    });
                }
            }
            // Gives ten rows labelled 0.0 to 0.9; missing rows default to 1.0 in both columns, and
            // both value columns use two decimals.
            ResetDepletion();
            gridDepletion.DataSource = m_pDepletion;
            gridViewDepletion.Columns[1].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            gridViewDepletion.Columns[1].DisplayFormat.FormatString = "n2";
            gridViewDepletion.Columns[2].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            gridViewDepletion.Columns[2].DisplayFormat.FormatString = "n2";
            gridViewDepletion.OptionsView.ShowGroupPanel = false;
            gridViewDepletion.OptionsCustomization.AllowSort = false;

            // SNOW MELT AJUSTMENTS
            if (m_pValue.Adjustment == null) m_pValue.Adjustment = new Adjustment();
            m_pAjustment = [];
            // Precondition: the Evaporation, Rainfall and Conductivity arrays must be at least as
            // long as Temperature, which sets the row count. SaveData writes all four arrays with
            // equal length.
            if (m_pValue.Adjustment.Temperature != null && m_pValue.Adjustment.Temperature.Length > 0)
            {
                for (int i = 0; i < m_pValue.Adjustment.Temperature.Length; i++)
                {
                    m_pAjustment.Add(new DataPointAjust()
                    {
                        Temperature = m_pValue.Adjustment.Temperature[i],
                        Evaporation = m_pValue.Adjustment.Evaporation[i],
                        Rainfall = m_pValue.Adjustment.Rainfall[i],
                        Conductivity = m_pValue.Adjustment.Conductivity[i]
                    });
                }
            }
            ResetAjustment();
            gridAjustment.DataSource = m_pAjustment;
            // Columns 1 to 4 follow the property order of DataPointAjust after Month. The
            // temperature and evaporation captions mark offsets in the unit system from
            // InitControls; the other two columns are multipliers.
            gridViewAjustment.Columns[1].Caption = "Temp. " + (m_bIsUSUnit ? "(+- °F)" : "(+- °C)");
            gridViewAjustment.Columns[2].Caption = "Evap." + (m_bIsUSUnit ? "(+- in/day)" : "(+- mm/day)");
            gridViewAjustment.Columns[3].Caption = "Rain. (multiplier)";
            gridViewAjustment.Columns[4].Caption = "Cond. (multiplier)";
            gridViewAjustment.OptionsView.ShowGroupPanel = false;
            gridViewAjustment.OptionsCustomization.AllowSort = false;

            return true;
        }

        /// <summary>
        /// One grid row keyed by a month label; the ReadOnly attribute marks Month as not editable,
        /// so only Value is meant to change.
        /// </summary>
        private class DataPoint
        {
            [ReadOnly(true)]
            public string Month { get; set; }
            public double Value { get; set; }
        }

        /// <summary>
        /// Pan coefficient rows for the Climate File evaporation source. The list is the grid's
        /// data source, so grid edits land on these objects, and SaveData reads them back by index.
        /// </summary>
        private List<DataPoint> m_pEvapFile;
        /// <summary>
        /// Normalizes the list to exactly twelve rows labelled Jan to Dec. It creates the list when
        /// null, pads it with coefficient 1 and trims rows from the end. Labels are assigned after
        /// resizing, so indices 0 to 11 always exist.
        /// </summary>
        private void ResetEvapFileCoeff()
        {
            if (m_pEvapFile == null) m_pEvapFile = [];
            int nRowCount = 12;
            if (m_pEvapFile.Count < nRowCount)
            {
                int cnt = nRowCount - m_pEvapFile.Count;
                for (int i = 0; i < cnt; i++)
                {
                    m_pEvapFile.Add(new DataPoint() { Value = 1 });
                }
            }
            else if (m_pEvapFile.Count > nRowCount)
            {
                int cnt = m_pEvapFile.Count - nRowCount;
                for (int i = 0; i < cnt; i++)
                {
                    m_pEvapFile.RemoveAt(m_pEvapFile.Count - 1);
                }
            }
            m_pEvapFile[0].Month = "Jan";
            m_pEvapFile[1].Month = "Feb";
            m_pEvapFile[2].Month = "Mar";
            m_pEvapFile[3].Month = "Apr";
            m_pEvapFile[4].Month = "May";
            m_pEvapFile[5].Month = "Jun";
            m_pEvapFile[6].Month = "Jul";
            m_pEvapFile[7].Month = "Aug";
            m_pEvapFile[8].Month = "Sep";
            m_pEvapFile[9].Month = "Oct";
            m_pEvapFile[10].Month = "Nov";
            m_pEvapFile[11].Month = "Dec";
        }

        /// <summary>
        /// Monthly average evaporation rows, kept at twelve the same way but padded with 0 instead
        /// of 1.
        /// </summary>
        private List<DataPoint> m_pEvapMonthAvg;
        private void ResetEvapMonthAvg()
        {
            if (m_pEvapMonthAvg == null) m_pEvapMonthAvg = [];
            int nRowCount = 12;
            if (m_pEvapMonthAvg.Count < nRowCount)
            {
                int cnt = nRowCount - m_pEvapMonthAvg.Count;
                for (int i = 0; i < cnt; i++)
                {
                    m_pEvapMonthAvg.Add(new DataPoint() { Value = 0 });
                }
            }
            else if (m_pEvapMonthAvg.Count > nRowCount)
            {
                int cnt = m_pEvapMonthAvg.Count - nRowCount;
                for (int i = 0; i < cnt; i++)
                {
                    m_pEvapMonthAvg.RemoveAt(m_pEvapMonthAvg.Count - 1);
                }
            }
            m_pEvapMonthAvg[0].Month = "Jan";
            m_pEvapMonthAvg[1].Month = "Feb";
            m_pEvapMonthAvg[2].Month = "Mar";
            m_pEvapMonthAvg[3].Month = "Apr";
            m_pEvapMonthAvg[4].Month = "May";
            m_pEvapMonthAvg[5].Month = "Jun";
            m_pEvapMonthAvg[6].Month = "Jul";
            m_pEvapMonthAvg[7].Month = "Aug";
            m_pEvapMonthAvg[8].Month = "Sep";
            m_pEvapMonthAvg[9].Month = "Oct";
            m_pEvapMonthAvg[10].Month = "Nov";
            m_pEvapMonthAvg[11].Month = "Dec";
        }

        /// <summary>
        /// Monthly wind speed rows, kept at twelve with 0 as padding.
        /// </summary>
        private List<DataPoint> m_pWindSpeed;
        private void ResetWindSpeed()
        {
            if (m_pWindSpeed == null) m_pWindSpeed = [];
            int nRowCount = 12;
            if (m_pWindSpeed.Count < nRowCount)
            {
                int cnt = nRowCount - m_pWindSpeed.Count;
                for (int i = 0; i < cnt; i++)
                {
                    m_pWindSpeed.Add(new DataPoint() { Value = 0 });
                }
            }
            else if (m_pWindSpeed.Count > nRowCount)
            {
                int cnt = m_pWindSpeed.Count - nRowCount;
                for (int i = 0; i < cnt; i++)
                {
                    m_pWindSpeed.RemoveAt(m_pWindSpeed.Count - 1);
                }
            }
            m_pWindSpeed[0].Month = "Jan";
            m_pWindSpeed[1].Month = "Feb";
            m_pWindSpeed[2].Month = "Mar";
            m_pWindSpeed[3].Month = "Apr";
            m_pWindSpeed[4].Month = "May";
            m_pWindSpeed[5].Month = "Jun";
            m_pWindSpeed[6].Month = "Jul";
            m_pWindSpeed[7].Month = "Aug";
            m_pWindSpeed[8].Month = "Sep";
            m_pWindSpeed[9].Month = "Oct";
            m_pWindSpeed[10].Month = "Nov";
            m_pWindSpeed[11].Month = "Dec";
        }

        /// <summary>
        /// One depletion row: a fixed, read-only depth ratio label plus the snow-covered fraction
        /// for impervious and for pervious area.
        /// </summary>
        private class DataPointDepletion
        {
            [ReadOnly(true)]
            public string DepthRatio { get; set; }
            public double Impervious { get; set; }
            public double Pervious { get; set; }
        }

        private List<DataPointDepletion> m_pDepletion;
        /// <summary>
        /// Keeps exactly ten rows. For example, stored arrays of three values give three rows plus
        /// seven rows of 1.0, labelled 0.0 through 0.9 in order.
        /// </summary>
        private void ResetDepletion()
        {
            if (m_pDepletion == null) m_pDepletion = [];
            int nRowCount = 10;
            if (m_pDepletion.Count < nRowCount)
            {
                int cnt = nRowCount - m_pDepletion.Count;
                for (int i = 0; i < cnt; i++)
                {
                    m_pDepletion.Add(new DataPointDepletion() { Impervious = 1, Pervious = 1 });
                }
            }
            else if (m_pDepletion.Count > nRowCount)
            {
                int cnt = m_pDepletion.Count - nRowCount;
                for (int i = 0; i < cnt; i++)
                {
                    m_pDepletion.RemoveAt(m_pDepletion.Count - 1);
                }
            }
            m_pDepletion[0].DepthRatio = "0.0";
            m_pDepletion[1].DepthRatio = "0.1";
            m_pDepletion[2].DepthRatio = "0.2";
            m_pDepletion[3].DepthRatio = "0.3";
            m_pDepletion[4].DepthRatio = "0.4";
            m_pDepletion[5].DepthRatio = "0.5";
            m_pDepletion[6].DepthRatio = "0.6";
            m_pDepletion[7].DepthRatio = "0.7";
            m_pDepletion[8].DepthRatio = "0.8";
            m_pDepletion[9].DepthRatio = "0.9";
        }
        /// <summary>
        /// True for a null or empty list, or when every value is exactly 1, which is the state No
        /// Depletion produces; a single 0.98 anywhere makes it false.
        /// </summary>
        private bool IsDepletionEmpty()
        {
            if (m_pDepletion == null || m_pDepletion.Count == 0) return true;
            else
            {
                foreach (var item in m_pDepletion)
                {
                    if (item.Impervious != 1) return false;
                    if (item.Pervious != 1) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Nullable values let a blank cell stay distinct from an entered 0 until SaveData
        /// substitutes the neutral values.
        /// </summary>
        private class DataPointAjust
        {
            [ReadOnly(true)]
            public string Month { get; set; }
            public double? Temperature { get; set; }
            public double? Evaporation { get; set; }
            public double? Rainfall { get; set; }
            public double? Conductivity { get; set; }
        }

        private List<DataPointAjust> m_pAjustment;
        /// <summary>
        /// Only HasValue is tested, so any entered value, even a neutral 0 or 1, makes the table
        /// count as non-empty.
        /// </summary>
        private bool IsAjustmentEmpty()
        {
            if (m_pAjustment == null || m_pAjustment.Count == 0) return true;
            else
            {
                foreach (var item in m_pAjustment)
                {
                    if (item.Temperature.HasValue) return false;
                    if (item.Rainfall.HasValue) return false;
                    if (item.Evaporation.HasValue) return false;
                    if (item.Conductivity.HasValue) return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Same twelve-row rule as the monthly lists, but new rows start with every value blank.
        /// </summary>
        private void ResetAjustment()
        {
            if (m_pAjustment == null) m_pAjustment = [];
            int nRowCount = 12;
            if (m_pAjustment.Count < nRowCount)
            {
                int cnt = nRowCount - m_pAjustment.Count;
                for (int i = 0; i < cnt; i++)
                {
                    m_pAjustment.Add(new DataPointAjust() { Temperature = null, Evaporation = null, Rainfall = null, Conductivity = null });
                }
            }
            else if (m_pAjustment.Count > nRowCount)
            {
                int cnt = m_pAjustment.Count - nRowCount;
                for (int i = 0; i < cnt; i++)
                {
                    m_pAjustment.RemoveAt(m_pAjustment.Count - 1);
                }
            }
            m_pAjustment[0].Month = "Jan";
            m_pAjustment[1].Month = "Feb";
            m_pAjustment[2].Month = "Mar";
            m_pAjustment[3].Month = "Apr";
            m_pAjustment[4].Month = "May";
            m_pAjustment[5].Month = "Jun";
            m_pAjustment[6].Month = "Jul";
            m_pAjustment[7].Month = "Aug";
            m_pAjustment[8].Month = "Sep";
            m_pAjustment[9].Month = "Oct";
            m_pAjustment[10].Month = "Nov";
            m_pAjustment[11].Month = "Dec";
        }

        #region EVENT

        /// <summary>
        /// SaveData runs before the flag is raised, so m_bSave is true only after m_pValue was
        /// written.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            m_bSave = true;
            Close();
        }

        /// <summary>
        /// Blanks every adjustment cell. With all cells null, IsAjustmentEmpty returns true and
        /// SaveData saves null arrays. RefreshData redraws the grid because the items were changed
        /// outside it.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pAjustment == null || m_pAjustment.Count < 1) return;
            foreach (var item in m_pAjustment)
            {
                item.Temperature = null;
                item.Evaporation = null;
                item.Rainfall = null;
                item.Conductivity = null;
            }
            gridViewAjustment.RefreshData();
        }

        /// <summary>
        /// The indices follow the list built in InitControls. Only one editor is visible for each
        /// source: the constant text box, the time series combo, the pan coefficient grid or the
        /// monthly grid, which overlap on the tab. Index 4 hides all four and leaves only the
        /// explanatory label.
        /// </summary>
        private void cmbEvapDatasource_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (cmbEvapDatasource.SelectedIndex)
            {
                case 0:
                    lblEvapTitle.Text = "Daily evaperation " + (m_bIsUSUnit ? "(in/day):" : "(mm/day):");
                    break;
                case 1:
                    lblEvapTitle.Text = "Time series:";
                    break;
                case 2:
                    lblEvapTitle.Text = "Pan coefficients:";
                    break;
                case 3:
                    lblEvapTitle.Text = "Monthly evaperation " + (m_bIsUSUnit ? "(in/day):" : "(mm/day):");
                    break;
                case 4:
                    lblEvapTitle.Text = "Evaporation rates will be computed using temperatures.";
                    break;
            }
            txtEvapConstant.Visible = cmbEvapDatasource.SelectedIndex == 0;
            cmbEvapTS.Visible = cmbEvapDatasource.SelectedIndex == 1;
            gridEvapClimateFile.Visible = cmbEvapDatasource.SelectedIndex == 2;
            gridEvapMonthAvg.Visible = cmbEvapDatasource.SelectedIndex == 3;
        }

        /// <summary>
        /// Resets both columns to 1.0, the values IsDepletionEmpty treats as no depletion.
        /// </summary>
        private void btnNoDeplection_Click(object sender, EventArgs e)
        {
            if (m_pDepletion == null || m_pDepletion.Count < 1) return;
            foreach (var item in m_pDepletion)
            {
                item.Impervious = 1.00;
                item.Pervious = 1.00;
            }
            gridViewDepletion.RefreshData();
        }

        /// <summary>
        /// Loads a fixed rising curve into the impervious column only, from 0.1 at depth ratio 0.0
        /// to 0.98 at 0.9. It needs all ten rows and leaves the pervious values unchanged.
        /// </summary>
        private void btnImpervious_Click(object sender, EventArgs e)
        {
            if (m_pDepletion == null || m_pDepletion.Count < 10) return;
            m_pDepletion[0].Impervious = 0.1;
            m_pDepletion[1].Impervious = 0.35;
            m_pDepletion[2].Impervious = 0.53;
            m_pDepletion[3].Impervious = 0.66;
            m_pDepletion[4].Impervious = 0.75;
            m_pDepletion[5].Impervious = 0.82;
            m_pDepletion[6].Impervious = 0.87;
            m_pDepletion[7].Impervious = 0.92;
            m_pDepletion[8].Impervious = 0.95;
            m_pDepletion[9].Impervious = 0.98;
            gridViewDepletion.RefreshData();
        }

        /// <summary>
        /// Loads the same fixed curve into the pervious column only, leaving the impervious values
        /// unchanged.
        /// </summary>
        private void btnPervious_Click(object sender, EventArgs e)
        {
            if (m_pDepletion == null || m_pDepletion.Count < 10) return;
            m_pDepletion[0].Pervious = 0.1;
            m_pDepletion[1].Pervious = 0.35;
            m_pDepletion[2].Pervious = 0.53;
            m_pDepletion[3].Pervious = 0.66;
            m_pDepletion[4].Pervious = 0.75;
            m_pDepletion[5].Pervious = 0.82;
            m_pDepletion[6].Pervious = 0.87;
            m_pDepletion[7].Pervious = 0.92;
            m_pDepletion[8].Pervious = 0.95;
            m_pDepletion[9].Pervious = 0.98;
            gridViewDepletion.RefreshData();
        }

        /// <summary>
        /// Offers only .DAT files and stores the chosen path in relative form; cancelling the
        /// dialog leaves the text box as it was.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                DefaultExt = ".DAT",
                Filter = "Climatological File (*.DAT)|*.DAT"
            };
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                txtTempFile.Text = AssetModule.AssetModule.GetRelativePath(dlg.FileName);
            }
        }

        #endregion

        /// <summary>
        /// KeyPreview is enabled on the form, so F1 reaches this handler even when a child control
        /// has focus; it opens help topic 33.
        /// </summary>
        private void frmClimatology_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
                AssetModule.AssetModule.ShowHelp(this, 33);
        }
    }
}
