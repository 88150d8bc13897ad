/*
 * Loads one WaterCalibrationInfo into a form for tuning pump speed, valve setting and pipe-group
 * roughness against telemetry, and writes the control values back into that same object. Init must
 * run first: every handler reads m_pCalibrationInfo, and m_bInit suppresses the calibration runs
 * that trackbar events would otherwise start while values are filled in. Picking a parameter loads
 * telemetry into m_pList and fills the asset list. Selecting an asset charts the measured data
 * beside the model and calibrated output. Trackbar moves go through SilentRun, which saves,
 * exports WaterCalibration.inp once per m_bINPCreated cycle and reruns the calibration. The GA
 * path exports AutoCalibration.inp, runs in a background worker, then reads group roughness back
 * from AutoCalibration.rpt2.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Wizard;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraTreeList.Nodes;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.AssetModule.Telemetry;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
	public partial class frmEditWaterCal : Form
	{
		/// <summary>
		/// Shared record that every handler reads and writes. Init sets it; SaveData copies control
		/// values into it; closing with Yes persists it.
		/// </summary>
		private WaterCalibrationInfo m_pCalibrationInfo = null;
		/// <summary>
		/// Parameter name taken from the telemetry data source, not the combo text. It is reset to
		/// "" on each combo change and stays empty when no data source matches.
		/// </summary>
		private string m_sParameter = "";
		/// <summary>
		/// Telemetry points for every asset of the chosen parameter. PopulateList groups them by
		/// AssetID, and RefreshChart filters them to the selected asset.
		/// </summary>
		private List<TMDataPoint> m_pList = null;
		/// <summary>
		/// Becomes true only when the user answers Yes on closing and the save path runs.
		/// </summary>
		public bool m_bOK = false;
		/// <summary>
		/// When true, both GetDatapoints overloads plot absolute values.
		/// </summary>
		private bool m_bAbsoluteValue = false;		
		/// <summary>
		/// Fallback step in seconds (3600 = one hour). The output overload of GetDatapoints uses it
		/// when the step it is passed is not positive.
		/// </summary>
		private int m_nTimeStep = 3600;
		/// <summary>
		/// Read from the model in InitControls and used only to build the chart's Y-axis unit
		/// label; 715 is read and used the same way.
		/// </summary>
		private FlowUnit m_nFlowUnit = FlowUnit.GPM;
		private PressureUnit m_nPressureUnit = PressureUnit.PSI;
		/// <summary>
		/// Telemetry info keyed by asset ID from the chosen data source, used for the chart's
		/// sensor display names.
		/// </summary>
		private Dictionary<string, TelemetryInfo> m_pTMDict = null;
		/// <summary>
		/// Tells whether WaterCalibration.inp has been exported since the last reset. SilentRun
		/// exports only while this is false; grouping and GA runs clear it so the next silent run
		/// re-exports.
		/// </summary>
		private bool m_bINPCreated = false;
		/// <summary>
		/// While true, SilentRun returns at once. This keeps programmatic trackbar assignments
		/// during loading from starting calibration runs.
		/// </summary>
		private bool m_bInit = false;
		public frmEditWaterCal()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Wraps InitControls and ReadData in m_bInit so the value-changed events they raise do not
		/// trigger runs. Returns false if either step fails, and skips ReadData when InitControls
		/// fails.
		/// </summary>
		public bool Init(WaterCalibrationInfo pCalibrationInfo)
		{
			m_bInit = true;
			m_pCalibrationInfo = pCalibrationInfo;
			bool bRet = InitControls();
			if (bRet)
				bRet = ReadData();

			m_bInit = false;
			return bRet;
		}

		/// <summary>
		/// Pump and valve bars store values in hundredths, while the roughness bar stores raw
		/// values. For example, PumpValue 0.85 becomes 85 on a 0–100 bar. Reads Options without a
		/// null check, so Options must exist before this runs.
		/// </summary>
		private void InitTrackControls()
		{
			// Here 100 is only the position of the "1" label; the pump maximum is set separately
			// below.
			int nMax = 100;	
			double rValue = m_pCalibrationInfo.PumpValue;
			int nValue = (int)Math.Round(rValue * 100);
			//Pump
			trackPump.Properties.Minimum = 0;
			trackPump.Properties.Maximum = 100;
			trackPump.Value = nValue;
			trackPump.Properties.TickFrequency = 10;
			trackPump.Properties.TickStyle = TickStyle.BottomRight;

			trackPump.Properties.ShowLabels = true;
			trackPump.Properties.Labels.Clear();
			trackPump.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel("0", 0));
			trackPump.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel("1", nMax));
			//Valve
			nMax = (int)(m_pCalibrationInfo.Options.MaxValveLimit * 100);
			if (nMax < 0) nMax = 0;

			rValue = m_pCalibrationInfo.ValveValue;
			nValue = (int)Math.Round(rValue * 100);
			int nMin = (int)(m_pCalibrationInfo.Options.MinValveLimit * 100);
			if (nMin < 0) nMin = 0;
			trackValve.Properties.Minimum = nMin;
			trackValve.Properties.Maximum = nMax;
			trackValve.Value = nValue;

			trackValve.Properties.TickFrequency = 100;
			trackValve.Properties.TickStyle = TickStyle.BottomRight;

			trackValve.Properties.ShowLabels = true;
			trackValve.Properties.Labels.Clear();
			// Integer division: a limit of 250 is labelled "2", and 50 is labelled "0".
			trackValve.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel((nMin / 100).ToString(), nMin));
			trackValve.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel((nMax/100).ToString(), nMax));

			//Roughness
			nMax = (int)m_pCalibrationInfo.Options.MaxRoughness;
			if (nMax < 0) nMax = 0;

			// The roughness bar always starts at 100 here. The actual group value is loaded when a
			// pipe group is selected.
			nValue = 100;
			nMin = (int)m_pCalibrationInfo.Options.MinRoughness;
			if (nMin < 0) nMin = 0;
			trackRoughness.Properties.Minimum = nMin;
			trackRoughness.Properties.Maximum = nMax;
			trackRoughness.Value = nValue;
			trackRoughness.Properties.TickFrequency = 5;
			trackRoughness.Properties.TickStyle = TickStyle.BottomRight;

			trackRoughness.Properties.ShowLabels = true;
			trackRoughness.Properties.Labels.Clear();
			trackRoughness.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel(nMin.ToString(), nMin));
			trackRoughness.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel(nMax.ToString(), nMax));
		}

		private bool InitControls()
		{
			m_nFlowUnit = ModelWrapper.GetFlowUnit();
			m_nPressureUnit = ModelWrapper.GetPressureUnit();
		
			// Only these two entries exist. Their text is matched against telemetry data source
			// descriptions, and btnOptAdd accepts only these two names.
			cmbParameter.Items.Clear();
			cmbParameter.Items.Add("Pressure");
			cmbParameter.Items.Add("Level");

			InitTrackControls();

			return true;
		}

		private bool ReadData()
		{
			// The " - " separator is added only when a description exists, so an empty description
			// leaves no trailing dash.
			Text = "Sensitivity Based Parameter Tuning / GA Calibration - " + m_pCalibrationInfo.Name +
				(String.IsNullOrEmpty(m_pCalibrationInfo.Description) ? "" : " - ") + m_pCalibrationInfo.Description;

			WinControl.SelectComboItem(cmbParameter, m_pCalibrationInfo.Parameter, "");
			WinControl.SelectListItem(lstAssets, m_pCalibrationInfo.AssetID, "");

			// The list is rebuilt from RoughnessGroups on every call, including the reloads after
			// grouping and after GA runs.
			lstPipeGroup.Items.Clear();
			if (m_pCalibrationInfo.RoughnessGroups != null)
			{
				foreach (RoughnessGroup oGroup in m_pCalibrationInfo.RoughnessGroups)
				{
					string sGroup = oGroup.GetGroupName();
					lstPipeGroup.Items.Add(sGroup);
				}
			}

			//Pump setting
			int nWidthIndx = 0;
			// NoChanges index 0 holds the pump lock and index 1 the valve lock. SaveData uses the
			// same indices, so NoChanges needs at least two entries.
			int nValue = (int)Math.Round(m_pCalibrationInfo.PumpValue * 100);
			trackPump.Value = nValue;
			chkPump.Checked = m_pCalibrationInfo.NoChanges[nWidthIndx];

			//Valve setting
			nWidthIndx = 1;
			nValue = (int)Math.Round(m_pCalibrationInfo.ValveValue * 100);
			trackValve.Value = nValue;
			chkValve.Checked = m_pCalibrationInfo.NoChanges[nWidthIndx];

			WinControl.SelectListItem(lstPipeGroup, m_pCalibrationInfo.ActivePipeGroup, "");
			// Pump and valve tuning are enabled only when the matching group list exists and is
			// non-empty.
			groupPump.Enabled = (m_pCalibrationInfo.PumpGroups != null && m_pCalibrationInfo.PumpGroups.Count > 0);
			groupValve.Enabled = (m_pCalibrationInfo.ValveGroups != null && m_pCalibrationInfo.ValveGroups.Count > 0);

			//选项
			gridOpt.DataSource = m_pCalibrationInfo.OptimizeItems;
			gridViewOpt.OptionsView.ShowGroupPanel = false;
			return true;
		}

		/// <summary>
		/// Reverse of ReadData: bar values are divided by 100.0, so 85 becomes 0.85. Roughness and
		/// its lock go only to the group whose Group equals the selected pipe-group text, so with
		/// no selection no group changes.
		/// </summary>
		private bool SaveData()
		{
			if (m_pCalibrationInfo == null)
				return false;			
			m_pCalibrationInfo.Parameter = cmbParameter.Text;
			m_pCalibrationInfo.AssetID = WinControl.GetSelectedItem(lstAssets);

			//Pump setting
			int nWidthIndx = 0;
			m_pCalibrationInfo.PumpValue = (trackPump.Value / 100.0);
			m_pCalibrationInfo.NoChanges[nWidthIndx] = chkPump.Checked;

			//Valve setting
			nWidthIndx = 1;
			m_pCalibrationInfo.ValveValue = (trackValve.Value / 100.0);
			m_pCalibrationInfo.NoChanges[nWidthIndx] = chkValve.Checked;

			m_pCalibrationInfo.ActivePipeGroup = WinControl.GetSelectedItem(lstPipeGroup);
			if (!string.IsNullOrEmpty(m_pCalibrationInfo.ActivePipeGroup) && m_pCalibrationInfo.RoughnessGroups != null)
			{
				RoughnessGroup oGroup = m_pCalibrationInfo.RoughnessGroups.FirstOrDefault(p => p.Group == m_pCalibrationInfo.ActivePipeGroup);
				if (oGroup != null)
				{
					// Stores the integer bar value, so any fractional roughness is replaced by a
					// whole number.
					oGroup.Roughness = trackRoughness.Value;
					oGroup.NoChanges = chkRoughness.Checked;
				}
			}

			return true;
		}

		/// <summary>
		/// Yes saves into the record, persists it through AssetService and sets m_bOK. No closes
		/// without saving. Cancel keeps the form open.
		/// </summary>
		private void frmEditMSXModel_FormClosing(object sender, FormClosingEventArgs e)
		{		
			DialogResult response = MessageBox.Show("Do you want to save Calibration data to DB?", "Calibration",
				 MessageBoxButtons.YesNoCancel);

			if (response == DialogResult.Yes)
			{
				if (!SaveData())
					e.Cancel = true;

				AssetService.GetInstance().SaveWaterCalibrationInfo(m_pCalibrationInfo);
				m_bOK = true;
			}
			else if (response == DialogResult.Cancel)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Returns null after showing a message when the URL is empty, a CSV path is missing, or
		/// the read fails. Non-CSV sources skip the file-existence check.
		/// </summary>
		private List<TMDataPoint> GetTMDataList(TelemetryDataSourceInfo pItem)
		{
			string sfilePath = pItem.URL;
			if (string.IsNullOrEmpty(sfilePath))
				return null;
			if (pItem.DataType == TelemetryDatasourceType.CSV && !File.Exists(sfilePath))
			{
				ServiceModule.ShowMsg(sfilePath + " doesn't exist.", MessageCategory.Error);
				return null;
			}
			List<TMDataPoint> pList = new List<TMDataPoint>();
			string sErrMsg = "";
			if (!TMUtl.ReadTelemetryData(sfilePath, pItem, pItem.GetTelemetryDictionary(), pItem.Parameter, ref pList, ref sErrMsg))
			{
				ServiceModule.ShowMsg(sErrMsg, MessageCategory.Error);
				return null;
			}			

			return pList;
		}
		
		/// <summary>
		/// Adds one entry per distinct AssetID. Selecting index 0 raises
		/// lstAssets_SelectedIndexChanged, which draws the chart. An empty m_pList leaves the list
		/// cleared.
		/// </summary>
		private async void PopulateList()
		{
			lstAssets.Items.Clear();
			if (m_pList == null || m_pList.Count < 1) return;
			//group by asset ID
			List<List<TMDataPoint>> pAssetList = m_pList.GroupBy(p => p.AssetID).Select(grp => grp.ToList()).ToList();
			foreach (List<TMDataPoint> data in pAssetList)
			{
				if (data.Count < 1)
				{
					continue;
				}
				lstAssets.Items.Add(data[0].AssetID);
			}
			if (lstAssets.Items.Count > 0)
				lstAssets.SelectedIndex = 0;		
		}

		/// <summary>
		/// Also called directly with null arguments after the telemetry manager closes with OK, so
		/// the data reloads from the updated data sources.
		/// </summary>
		private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_sParameter = "";
			string sParameter = cmbParameter.Text;

			if (string.IsNullOrEmpty(sParameter))
			{
				ServiceModule.ShowMsg("Parameter is empty.", MessageCategory.Error);
				return;
			}
			List<TelemetryDataSourceInfo> pTMList = AssetService.GetInstance().GetTelemetryDatasources();
			if (pTMList == null) return;
			// Takes the first data source whose Description equals the combo text. That source's
			// Parameter is then used for model output lookups.
			TelemetryDataSourceInfo pItem = pTMList.FirstOrDefault(p => p.Description == sParameter);
			if (pItem == null) return;
			m_sParameter = pItem.Parameter;
			// On the early returns above, m_sParameter is left empty but m_pList and lstAssets
			// keep their previous contents.
			m_pList = TMUtl.GetTMDataList(pItem, true);
			m_pTMDict = pItem.GetTelemetryDictionary();
			PopulateList();
		}
		
		private List<(DateTime xTime, double ySensor)> GetDateTimeList(List<TMDataPoint> pList)
		{
			// DateTime.Parse throws on unparsable times; results are sorted ascending by time.
			List<(DateTime xTime, double ySensor)> xList = pList.Select(x => (DateTime.Parse(x.Time), x.Value)).ToList();
			xList = xList.OrderBy(x => x.xTime).ToList();
			return xList;
		}
		
		/// <summary>
		/// Reads the calibrated run from WaterCalibration.out in the calibration folder. A returned
		/// index below 1 means the asset was not found in that output. Start time 0 is passed to
		/// GetDatapoints, so this series begins at hour 0.
		/// </summary>
		private List<TSPoint> GetCalibrationOutputDataPoints(string sID, int nAssetType, double rElevation, int nFlowPrecision = 2)
		{
			AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
			if (pAssetReg == null)
				return null;
			string sCalibrationPath = AssetService.GetInstance().GetWaterCalibrationDataPath(true);
			if (string.IsNullOrWhiteSpace(sCalibrationPath))
				return null;
			string sOutputPath = Path.Combine(sCalibrationPath, "WaterCalibration.out");
			if (!File.Exists(sOutputPath))
			{
				ServiceModule.ShowMsg("Could not find calibration out file.", MessageCategory.Error);
				return null;
			}

			string sErrMsg = "";
			
			int nStartTime = 0;
			int nTimeStep = 3600;
			int nTotalDuration = 0;
			bool bRet = ModelService.GetInstance().ReadOutputTimeInfo(sOutputPath, ref nStartTime, ref nTimeStep, ref nTotalDuration, ref sErrMsg);
			if (!bRet)
			{
				ServiceModule.ShowMsg("Could not find calibration out file.", MessageCategory.Error);
				return null;
			}
			string sPropertyDisplayName = "";
			int nIndex = ModelService.GetInstance().GetAssetOutputIndex(sOutputPath, pAssetReg.IsNode(nAssetType, false), sID, ref sPropertyDisplayName);
			if (nIndex <1)
			{
				ServiceModule.ShowMsg("Could not locate '"+sID+"' in output file. "+sPropertyDisplayName, MessageCategory.Error);
				return null;
			}
			List<Dictionary<string, float>> pOutput = null;
			ModelService.GetInstance().ReadOutputTSData(sOutputPath, nAssetType, nIndex, 0, (float)rElevation, ref pOutput,
				ref sErrMsg, "", nFlowPrecision, 2);
			if (pOutput == null || pOutput.Count < 1)
				return null;
			// Converts the telemetry parameter into the key used to look up the output field.
			string sParameter = TMUtl.GetOutputParameter(m_sParameter);
			//x axis as time in hours
			List<TSPoint> pList = GetDatapoints(pOutput, sParameter, 0, nTimeStep);
			if (pList == null || pList.Count < 1)
				return null;
			return pList;
		}

		private List<TSPoint> GetOutputDataPoints(string sID, int nAssetType, double rElevation)
		{
			// Model output for the active scenario. Unlike the calibrated series, it is offset by
			// the output's start time.
			string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
			string pFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);

			if (!File.Exists(pFile))
			{
				ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error);
				return null;
			}
			string sErrMsg = "";			
			int nStartTime = 0;
			int nTimeStep = 3600;
			int nTotalDuration = 0;
			bool bRet = ModelService.GetInstance().ReadOutputTimeInfo(pFile, ref nStartTime, ref nTimeStep, ref nTotalDuration, ref sErrMsg);
			if (!bRet)
			{
				ServiceModule.ShowMsg("Could not read output time step information. " + sErrMsg, MessageCategory.Error);
				return null;
			}
			List<Dictionary<string, float>> pOutput = AssetModule.ReadOutputTSData(sScenario, nAssetType, sID, 0, (float)rElevation, false, 0, 2, 2);
			if (pOutput == null || pOutput.Count < 1)
				return null;		
			//x axis as time in hours
			List<TSPoint> pList = GetDatapoints(pOutput, m_sParameter, nStartTime, nTimeStep);
			if (pList == null || pList.Count < 1)
				return null;
			return pList;
		}

		/// <summary>
		/// Telemetry overload. X is the time in seconds from ModelUtl.GetSeconds divided by the
		/// step; for example, 5400 s / 3600 gives 1.5 h. Any exception shows its message and
		/// returns null. An empty pList yields an empty list, not null.
		/// </summary>
		private List<TSPoint> GetDatapoints(List<TMDataPoint> pList, string sParameter, int nTimeStep = 3600)
		{
			if (string.IsNullOrEmpty(sParameter))
				return null;

			//Get the Y axis field
			try
			{
				List<TSPoint> points = new List<TSPoint>();
				//x axis as time in hours
				if (pList != null && pList.Count > 0)
				{				
					for (int i = 0; i < pList.Count; i++)
					{
						float rValue = (float)pList[i].Value;
						if (m_bAbsoluteValue)
						{
							rValue = Math.Abs(rValue);
						}

						int nTime = ModelUtl.GetSeconds(pList[i].Time);
						double nHour = (double)nTime / nTimeStep;

						points.Add(new TSPoint() { X = nHour, Y = rValue });
					}
				}
				return points;
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
				return null;
			}
		}

		/// <summary>
		/// Output overload: row i is placed at rStartHour + i * step hours. An output row without
		/// the sParameter key throws, which is caught and shown, and the method returns null.
		/// </summary>
		private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> pOutput, string sParameter, int nStartTime = 0, int nTimeStep = 3600)
		{
			if (string.IsNullOrEmpty(sParameter))
				return null;
			if (sParameter == "LinkWaterDepth")
				sParameter = "Depth";
			//Get the Y axis field
			try
			{
				List<TSPoint> points = new List<TSPoint>();
				//x axis as time in hours
				double rStartHour = nStartTime / 3600;
				if (pOutput != null && pOutput.Count > 0)
				{
					// With a 900 s step each row advances 0.25 h, so rows sit at 1, 1.25, 1.5 when
					// starting at hour 1.
					double rAssetTimeStepInHour = 1;
					if (nTimeStep > 0)
						rAssetTimeStepInHour = nTimeStep / 3600.00;
					else
						rAssetTimeStepInHour = m_nTimeStep / 3600.00;
					for (int i = 0; i < pOutput.Count; i++)
					{
						float rValue = pOutput[i][sParameter];
						if (m_bAbsoluteValue)
						{
							rValue = Math.Abs(rValue);
						}
						points.Add(new TSPoint() { X = rStartHour + i * rAssetTimeStepInHour, Y = rValue});
					}
				}
				return points;
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
				return null;
			}
		}

		/// <summary>
		/// Falls back to the raw ID when there is no dictionary, no entry, or an empty name.
		/// </summary>
		private string GetSensorDisplayName(string sAssetID, Dictionary<string, TelemetryInfo> pTMDict)
		{
			if (pTMDict == null || !pTMDict.ContainsKey(sAssetID))
				return sAssetID;
			if (string.IsNullOrEmpty(pTMDict[sAssetID].Name))
				return sAssetID;
			return pTMDict[sAssetID].Name;
		}

		/// <summary>
		/// Clears all series first, so every early return leaves an empty chart. It can add up to
		/// three series on a numeric hour axis: measured (blue), model (red dashed) and calibrated
		/// (orange dashed). The Y range is fixed only when bSetRange is true; otherwise it is
		/// automatic.
		/// </summary>
		private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
		{
			chart.Series.Clear();
			string sPropName = TMUtl.GetOutputParameter(m_sParameter);
			string sParameterLabel = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, sPropName);

			if (lstAssets.Items.Count < 1) return;
			string sID = lstAssets.SelectedItem.ToString();
			if (String.IsNullOrEmpty(sID)) return;

			int nAssetType = 0;
			object pAsset = null;
			string sErrMsg = "";
			double rElevation = 0;
			// Finds the asset type and elevation; both are passed on to the model and calibrated
			// output reads.
			if (!ModelService.GetInstance().ReadTelemetryModelInfo(m_sParameter, sID, ref nAssetType, ref pAsset, ref rElevation, ref sErrMsg))
			{
				ServiceModule.ShowMsg("Could not locate " + sID + " in digital twin.", MessageCategory.Error);
				return;
			}			

			List<TMDataPoint> pList = m_pList.Where(p => p.AssetID == sID).ToList();
			
			if (pList != null || pList.Count > 0)
			{
				//x axis as time in hours
				List<TSPoint> points = GetDatapoints(pList, m_sParameter, 3600); // Telemetry data time step is in hour.
				string sSensorDisplayName = GetSensorDisplayName(sID, m_pTMDict);
				if (string.IsNullOrEmpty(sSensorDisplayName))
					sSensorDisplayName = sID;
				Series series = new Series(sSensorDisplayName+" (Measured)", ViewType.Line);
				series.DataSource = points;
				chart.Series.Add(series);
				series.ArgumentScaleType = ScaleType.Numerical;
				series.ArgumentDataMember = "X";
				series.ValueScaleType = ScaleType.Numerical;
				series.ValueDataMembers.AddRange(new string[] { "Y" });
				((LineSeriesView)series.View).Color = Color.Blue;
			}

			List<TSPoint> outputPoints = GetOutputDataPoints(sID, nAssetType, rElevation);
			if (outputPoints!=null && outputPoints.Count > 0)
			{
				Series outSeries = new Series(sID+" (Model)", ViewType.Line);
				outSeries.DataSource = outputPoints;
				chart.Series.Add(outSeries);
				outSeries.ArgumentScaleType = ScaleType.Numerical;
				outSeries.ArgumentDataMember = "X";
				outSeries.ValueScaleType = ScaleType.Numerical;
				outSeries.ValueDataMembers.AddRange(new string[] { "Y" });
				((LineSeriesView)outSeries.View).LineStyle.DashStyle = DashStyle.Dash;
				((LineSeriesView)outSeries.View).Color = Color.Red;
			}

			List<TSPoint> calPoints = GetCalibrationOutputDataPoints(sID, nAssetType, rElevation);
			if (calPoints != null && calPoints.Count > 0)
			{
				Series outSeries = new Series(sID + " (Calibrated)", ViewType.Line);
				outSeries.DataSource = calPoints;
				chart.Series.Add(outSeries);
				outSeries.ArgumentScaleType = ScaleType.Numerical;
				outSeries.ArgumentDataMember = "X";
				outSeries.ValueScaleType = ScaleType.Numerical;
				outSeries.ValueDataMembers.AddRange(new string[] { "Y" });
				((LineSeriesView)outSeries.View).LineStyle.DashStyle = DashStyle.Dash;
				((LineSeriesView)outSeries.View).Color = Color.Orange;
			}

			// Axis titles are set only when at least one series was added.
			if (chart.Series.Count < 1) return;
			XYDiagram diagram = (XYDiagram)chart.Diagram;
			diagram.AxisX.Title.Visibility = DefaultBoolean.True;
			diagram.AxisX.Title.Alignment = StringAlignment.Center;
			diagram.AxisX.Title.Text = "Time (hours)";

			diagram.AxisY.Title.Visibility = DefaultBoolean.True;
			diagram.AxisY.Title.Alignment = StringAlignment.Center;
			diagram.AxisY.Title.Text = sPropName + (string.IsNullOrEmpty(sParameterLabel)?"":" (" + sParameterLabel + ")");
			
			diagram.AxisY.WholeRange.AlwaysShowZeroLevel = false;
			if (bSetRange)
			{
				diagram.AxisY.WholeRange.MaxValue = rMax;
				diagram.AxisY.WholeRange.MinValue = rMin;
			}
			else
			{
				diagram.AxisY.WholeRange.Auto = true;
			}			

			diagram.EnableAxisXZooming = true;			
		}

		/// <summary>
		/// Redraws the chart, then selects and flashes the asset on the map. Calibration runs also
		/// call it with null arguments to redraw. The flash runs inside QueuedTask.Run, the ArcGIS
		/// Pro worker queue.
		/// </summary>
		private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lstAssets.Items.Count < 1) return;
			if (lstAssets.SelectedItem == null) return;
			string sID = lstAssets.SelectedItem.ToString();
			if (string.IsNullOrEmpty(sID)) return;

			RefreshChart();

			//select assset on map
			int nAssetType = 0;
			object pAsset = null;
			string sErrMsg = "";
			double rElevation = 0;
			if (!ModelService.GetInstance().ReadTelemetryModelInfo(m_sParameter, sID, ref nAssetType, ref pAsset, ref rElevation, ref sErrMsg))
				return;
			Feature pFeature = await AssetModule.SelectAssetByID(nAssetType, sID, false, true);
			if (pFeature == null)
			{
				return;
			}
			FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nAssetType);
			if (pFeatureLayer == null) return;
			await QueuedTask.Run(() =>
			{
				MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
			});
		}
		
		/// <summary>
		/// Exports the model with the calibration record to WaterCalibration.inp and marks it
		/// created. AutoCalibration is cleared first because a GA export may have left it true.
		/// </summary>
		private bool CreateInputData()
		{
			WaterModelInfo pModel = ModelService.GetInstance().ModelInfo;
			if (pModel == null)
			{
				ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
				return false;
			}
			if (pModel.Pipes == null || pModel.Pipes.Count < 1)
			{
				ServiceModule.ShowMsg("Pipe data is empty.", MessageCategory.Error);
				return false;
			}
			string sCalibrationPath = AssetService.GetInstance().GetWaterCalibrationDataPath(true);
			if (string.IsNullOrWhiteSpace(sCalibrationPath))
				return false;

			string sFilePath = Path.Combine(sCalibrationPath, "WaterCalibration.inp");
			string sPrjectPath = ProjectService.GetInstance().GetProjectLocation();
			string sErrMsg = "";

			m_pCalibrationInfo.AutoCalibration = false;

			if (!pModel.ExportEPANETInpFile(sFilePath, null, null, null, -1, false, null, null, m_pCalibrationInfo))
			{
				ServiceModule.ShowMsg("Could not create inp file.", MessageCategory.Error);
				return false;
			}
			m_bINPCreated = true;

			return true;
		}

		/// <summary>
		/// Runs the calibration on WaterCalibration.inp, so CreateInputData must have exported it
		/// first. bForceSilent is passed through, and exceptions are shown and turned into false.
		/// </summary>
		private bool RunCalibration(bool bForceSilent = false)
		{
			string sCalibrationPath= AssetService.GetInstance().GetWaterCalibrationDataPath(true);
			if (string.IsNullOrWhiteSpace(sCalibrationPath))
				return false;
			string sPath = Path.Combine(sCalibrationPath, "WaterCalibration.inp");
			try
			{
				string sErrMsg = "";
				if (!ModelService.GetInstance().RunWaterCalibration(sPath, m_pCalibrationInfo, ref sErrMsg, "", bForceSilent))
				{					
					return false;
				}				
				return true;
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
				return false;
			}
			
		}

		/// <summary>
		/// Runs on the progress form's worker thread. It stores the worker and event args on the
		/// shared ProgressStatusInfo set by btnRun_Click, and clears that shared object when
		/// finished.
		/// </summary>
		private void DoWorkRun(object sender, DoWorkEventArgs e)
		{
			// Get the BackgroundWorker that raised this event.
			BackgroundWorker worker = sender as BackgroundWorker;
			ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
			ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

			if (RunCalibration())
			{
				// DoWork runs on a worker thread, so the chart refresh and messages are sent to
				// the form's UI thread.
				Invoke((Action)(() =>
				{
					lstAssets_SelectedIndexChanged(null, null);
				}));
			}
			else
			{
				Invoke((Action)(() =>
				{
					ServiceModule.ShowMsg("Calibration run failed.", MessageCategory.Error);
				}));
			}
			ModelService.GetInstance().ProgressStatusInfo = null;
		}

		/// <summary>
		/// Order matters: SaveData puts the control values into the record before export, and the
		/// export must finish before the worker runs. ProgressStatusInfo is set before Show because
		/// DoWorkRun reads it. This run cannot be cancelled.
		/// </summary>
		private void btnRun_Click(object sender, EventArgs e)
		{
			if (!SaveData()) return;
			if (!CreateInputData()) return;
			ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Calibration Run Status");
			pStatusInfo.Cancelable = false;
			frmCreateProgressStatus frm = new frmCreateProgressStatus();
			frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkRun);

			if (!frm.Init(pStatusInfo, true))
				return;
			ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;			
			frm.Show();
		}

		/// <summary>
		/// Runs only after loading, only with AutoRun on, and, unless forced, only when
		/// TrackValueChanged reports a difference. That check must come before SaveData, which
		/// would make the stored values equal the controls. The existing inp is reused until
		/// m_bINPCreated is cleared.
		/// </summary>
		private void SilentRun(bool bForceRun = false)
		{
			if (m_bInit)
				return;
			if (!m_pCalibrationInfo.AutoRun)
				return;

			if (!bForceRun)
			{
				if (!TrackValueChanged()) return;
			}

			if (!SaveData()) return;
			if (!m_bINPCreated)
			{
				if (!CreateInputData()) return;
			}

			// The run is synchronous and its messages are forced silent. When called from a UI
			// handler, the form's Invoke runs the refresh immediately on the same thread.
			if (RunCalibration(true))
			{
				Invoke((Action)(() =>
				{
					lstAssets_SelectedIndexChanged(null, null);
				}));
			}
			else
			{
				Invoke((Action)(() =>
				{
					ServiceModule.ShowMsg("Calibration run failed.", MessageCategory.Error);
				}));
			}
		}

		private async void btnZoom_Click(object sender, EventArgs e)
		{
			// With no selection, the first listed asset is used.
			if (lstAssets.Items.Count < 1) return;
			string sID = "";
			if (lstAssets.SelectedItem == null)
			{
				sID = lstAssets.Items[0].ToString();
			}
			else
			{
				sID = lstAssets.SelectedItem.ToString();
			}
			if (String.IsNullOrEmpty(sID))
			{
				ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Error);
				return;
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
				// Loads the found feature's attributes into the property window, using the layer
				// name mapped to the asset type.
				await DocWinProperty.Instance.ReadAssetData(nAssetType, sID, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).LayerName);
			}
		}

		/// <summary>
		/// Creates Options when it is null. The four limits are snapshotted because the dialog
		/// edits Options in place. The bars are rebuilt only if a limit changed, under m_bInit so
		/// the new values do not trigger runs, and then one SilentRun follows.
		/// </summary>
		private void btnOptions_Click(object sender, EventArgs e)
		{
			if (m_pCalibrationInfo == null)
				return;
			if (m_pCalibrationInfo.Options == null)
				m_pCalibrationInfo.Options = new WaterCalibrationOption();
			double rBeforeMinValueLmt = m_pCalibrationInfo.Options.MinValveLimit;
			double rBeforeMaxValueLmt = m_pCalibrationInfo.Options.MaxValveLimit;
			double rBeforeMinRoughness = m_pCalibrationInfo.Options.MinRoughness;
			double rBeforeMaxRoughness = m_pCalibrationInfo.Options.MaxRoughness;

			frmWaterCalOptions frm = new frmWaterCalOptions();
			if (!frm.Init(m_pCalibrationInfo.Options, false))
				return;
			frm.ShowDialog();

			if (!frm.m_bOK)
				return;

			if (m_pCalibrationInfo.Options.MinValveLimit == rBeforeMinValueLmt && rBeforeMaxValueLmt == m_pCalibrationInfo.Options.MaxValveLimit &&
				rBeforeMinRoughness == m_pCalibrationInfo.Options.MinRoughness && rBeforeMaxRoughness == m_pCalibrationInfo.Options.MaxRoughness)
				return;
			m_bInit = true;

			InitTrackControls();
			m_bInit = false;

			SilentRun();
		}
		
		/// <summary>
		/// Text to pump bar in hundredths, so "0.85" becomes 85 and unparsable text becomes 0.
		/// Setting the bar raises trackWidth_EditValueChanged, which can start a silent run.
		/// </summary>
		private void txtWidth_EditValueChanged(object sender, EventArgs e)
		{
			double rDbl = StringHandling.Str2Dbl(txtPump.EditValue.ToString(), 0) * 100;
			int nWidth = (int)Math.Round(rDbl);
			trackPump.Value = nWidth;
		}

		/// <summary>
		/// Same conversion for the valve: "1.2" becomes 120 on the bar.
		/// </summary>
		private void txtSlope_EditValueChanged(object sender, EventArgs e)
		{
			double rDbl = StringHandling.Str2Dbl(txtValve.EditValue.ToString(), 0) * 100;
			int nSlope = (int)Math.Round(rDbl);
			trackValve.Value = nSlope;
		}

		/// <summary>
		/// Roughness is not scaled, and the cast truncates, so "95.7" becomes 95.
		/// </summary>
		private void txtNImperv_EditValueChanged(object sender, EventArgs e)
		{
			double rDbl = StringHandling.Str2Dbl(txtRoughness.Text, 0);
			int nsNImperv = (int)(rDbl);
			trackRoughness.Value = nsNImperv;
		}

		/// <summary>
		/// Returns true at the first difference found. It compares stored pump and valve values
		/// times 100 with the bars, the selected pipe group with ActivePipeGroup, and that group's
		/// roughness with its bar. Lock checkboxes are not compared.
		/// </summary>
		private bool TrackValueChanged()
		{
			//check values first
			bool bChanged = false;
			
			int nWidthIndx = 0;
			if (m_pCalibrationInfo.PumpValue * 100 != trackPump.Value)
			{
				return true;
			}
			//Valve setting
			nWidthIndx = 1;
			if (m_pCalibrationInfo.ValveValue * 100 != trackValve.Value)
			{
				return true;
			}

			string sGroup;
			sGroup = WinControl.GetSelectedItem(lstPipeGroup);
			if (sGroup != m_pCalibrationInfo.ActivePipeGroup)
			{
				return true;
			}

			if (m_pCalibrationInfo.RoughnessGroups != null)
			{
				RoughnessGroup pGroup = m_pCalibrationInfo.RoughnessGroups.FirstOrDefault(p => p.Group == sGroup);
				if (pGroup != null)
				{
					if (pGroup.Roughness != trackRoughness.Value)
					{
						return true;
					}
				}
			}

			return bChanged;
		}

		/// <summary>
		/// Writes the bar value back as text in whole units (85 becomes "0.85"), then tries a
		/// silent run; 1500 does the same for the valve.
		/// </summary>
		private void trackWidth_EditValueChanged(object sender, EventArgs e)
		{
			double rDbl = (double)trackPump.Value / 100.0;			
			txtPump.Text = rDbl.ToString();
			SilentRun();
		}

		private void trackSlope_EditValueChanged(object sender, EventArgs e)
		{
			double rDbl = (double)trackValve.Value / 100.0;
			txtValve.Text = rDbl.ToString();
			SilentRun();
		}

		/// <summary>
		/// Roughness text shows the raw bar value.
		/// </summary>
		private void trackRoughness_EditValueChanged(object sender, EventArgs e)
		{
			double rDbl = trackRoughness.Value;
			txtRoughness.Text = rDbl.ToString();
			SilentRun();
		}
		/// <summary>
		/// Locking disables editing only; the checked state is stored in NoChanges by SaveData.
		/// 1519 and 1525 work the same way for valve and roughness.
		/// </summary>
		private void chkPump_CheckedChanged(object sender, EventArgs e)
		{
			txtPump.Enabled = !chkPump.Checked;
			trackPump.Enabled = !chkPump.Checked;
		}

		private void chkValve_CheckedChanged(object sender, EventArgs e)
		{
			txtValve.Enabled = !chkValve.Checked;
			trackValve.Enabled = !chkValve.Checked;
		}

		private void chkRoughness_CheckedChanged(object sender, EventArgs e)
		{
			txtRoughness.Enabled = !chkRoughness.Checked;
			trackRoughness.Enabled = !chkRoughness.Checked;
		}

		/// <summary>
		/// Writes stored calibration values, not current control values, into the in-memory model
		/// after a Yes confirmation. Every active pump gets PumpValue as its speed and every active
		/// valve gets ValveValue as its initial setting, with negatives clamped to 0. Pump and
		/// valve updates are skipped when no groups of that kind exist.
		/// </summary>
		private void btnApplyModel_Click(object sender, EventArgs e)
		{
			WaterModelInfo pModel = ModelService.GetInstance().ModelInfo;
			if (pModel == null)
			{
				ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
				return;
			}
			DialogResult response = MessageBox.Show("Are you sure you want to apply calibrated parameters to the model?", "Calibration",
				 MessageBoxButtons.YesNoCancel);

			if (response != DialogResult.Yes)
				return;

			//Pump
			if (pModel.Pumps != null && m_pCalibrationInfo.PumpGroups != null && m_pCalibrationInfo.PumpGroups.Count > 0)
			{
				foreach (Pump pump in pModel.Pumps)
				{
					if (!pump.Active)
						continue;
					double rSpeed = m_pCalibrationInfo.PumpValue;
					if (rSpeed < 0) rSpeed = 0;
					pump.SpeedSetting = (float)rSpeed;
				}
			}
			//Valves
			if (pModel.Valves != null && m_pCalibrationInfo.ValveGroups != null && m_pCalibrationInfo.ValveGroups.Count > 0)
			{
				foreach (Valve pValve in pModel.Valves)
				{
					if (!pValve.Active)
						continue;
					double rSetting = m_pCalibrationInfo.ValveValue;
					if (rSetting < 0) rSetting = 0;
					pValve.InitialSetting = (float)rSetting;
				}
			}
			//roughness
			if (pModel.Pipes != null && m_pCalibrationInfo.RoughnessGroups != null && m_pCalibrationInfo.RoughnessGroups.Count > 0 &&
				m_pCalibrationInfo.PipeGroups!=null)
			{
				// Pipes are reached through the PipeGroups asset-to-group mapping. Missing IDs,
				// inactive pipes and unknown groups are skipped.
				Dictionary<string, Pipe> pDict = pModel.GetPipeDictionary(false);
				Dictionary<string, RoughnessGroup> pGroupDict = m_pCalibrationInfo.GetRoughnessGroupDictionary();
				foreach (PipeGroup pPipeGroup in m_pCalibrationInfo.PipeGroups)
				{
					string sID = pPipeGroup.AssetId;
					if (string.IsNullOrEmpty(sID))
						continue;
					if (!pDict.ContainsKey(sID))
						continue;
					Pipe ofoundPipe = pDict[sID];					
					if (ofoundPipe == null) continue;
					if (!ofoundPipe.Active) continue;
					string sGroup = pPipeGroup.Group;
					// An empty group name is looked up as "*".
					if (string.IsNullOrEmpty(sGroup)) sGroup = "*";
					if (!pGroupDict.ContainsKey(sGroup))
						continue;
					double rRoughness = pGroupDict[sGroup].Roughness;
					//Pipe Roughness should be larger than or equal to 0 to avoid the error.
					if (rRoughness < 0) rRoughness = 0;
					// Rounded to two decimals, so 95.456 becomes 95.46.
					ofoundPipe.Roughness = (float)Math.Round(rRoughness, 2);
				}
			}
		}

		/// <summary>
		/// Reloads telemetry for the current parameter only when the manager closes with OK.
		/// </summary>
		private void btnDataSource_Click(object sender, EventArgs e)
		{
			List<TelemetryDataSourceInfo> pList = AssetService.GetInstance().GetTelemetryDatasources();
			frmTelemetryManager frm = new frmTelemetryManager();
			if (!frm.Init(pList, TelemetryDataTarget.Water))
				return;
			frm.ShowDialog(this);
			if (!frm.m_bOK)
				return;
			cmbParameter_SelectedIndexChanged(null, null);
		}

		/// <summary>
		/// The dialog's group data is assigned back after it closes. ReadData then reloads lists
		/// and bars under m_bInit. m_bINPCreated is cleared so the next silent run exports with the
		/// new groups.
		/// </summary>
		private async void btnGrouping_Click(object sender, EventArgs e)
		{
			if (m_pCalibrationInfo == null) return;			
			frmWaterCalGroup frm = new frmWaterCalGroup();
			AssetGroupInfo pAssetGroup = m_pCalibrationInfo.AssetGroupInfo;
			if (!await frm.InitAsync(pAssetGroup, false))
				return;
			frm.ShowDialog(this);
			m_pCalibrationInfo.AssetGroupInfo = frm.m_pDataInfo;
			m_bInit = true;
			ReadData();
			m_bInit = false;
			m_bINPCreated = false;
			SilentRun();
		}

		/// <summary>
		/// Loads the group's roughness, truncated to an integer, and its lock. If the bar value
		/// changes, the raised event can start a silent run, since the selection now differs from
		/// ActivePipeGroup.
		/// </summary>
		private void lstPipeGroup_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lstPipeGroup.Items.Count < 1) return;
			if (lstPipeGroup.SelectedItem == null) return;
			string sGroup = lstPipeGroup.SelectedItem.ToString();
			if (String.IsNullOrEmpty(sGroup)) return;

			if (m_pCalibrationInfo.RoughnessGroups == null) return;
			RoughnessGroup pGroup = m_pCalibrationInfo.RoughnessGroups.FirstOrDefault(p => p.Group == sGroup);
			if (pGroup == null) return;
			trackRoughness.Value =(int)(pGroup.Roughness);
			chkRoughness.Checked = pGroup.NoChanges;
			groupRoughness.Text = "Roughness - " + sGroup;
		}

		/// <summary>
		/// Replaces the map selection with every pipe assigned to the double-clicked group.
		/// </summary>
		private void lstPipeGroup_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (lstPipeGroup.Items.Count < 1) return;
			if (lstPipeGroup.SelectedItem == null) return;
			string sGroup = lstPipeGroup.SelectedItem.ToString();
			if (String.IsNullOrEmpty(sGroup)) return;
			if (m_pCalibrationInfo.PipeGroups == null || m_pCalibrationInfo.PipeGroups.Count < 1) return;
			List<string> idList = m_pCalibrationInfo.PipeGroups.Where(p => p.Group == sGroup).Select(p => p.AssetId).ToList();
			if (idList.Count < 1) return;
			AssetModule.AddAssetListSelection((int)WaterAssetType.Pipe, idList, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New);
		}

		/// <summary>
		/// Needs a selected asset and the Pressure or Level parameter. A pair of parameter and
		/// asset ID already in the list is rejected.
		/// </summary>
		private void btnOptAdd_Click(object sender, EventArgs e)
		{
			string sID = "";
			if (lstAssets.Items.Count > 0 && lstAssets.SelectedItem != null)
			{
				sID = lstAssets.SelectedItem.ToString();
			}
			if (String.IsNullOrEmpty(sID))
			{				
				MessageBox.Show("Please select an asset ID to add.", "Calibration");
				return;
			}

			string sParameter = cmbParameter.Text;
			if (sParameter != "Level" && sParameter != "Pressure")
			{
				MessageBox.Show("Only pressure and tank level data are allowed to add into GA calibration run.", "Calibration");
				return;
			}
			if (m_pCalibrationInfo.OptimizeItems == null)
				m_pCalibrationInfo.OptimizeItems = new List<WaterOptimizeItem>();
			if (m_pCalibrationInfo.OptimizeItems.Any(p => p.Parameter == sParameter && p.AssetID==sID))
			{
				MessageBox.Show(sParameter+" of "+sID+" already exists.", "Calibration");
				return;
			}
			m_pCalibrationInfo.OptimizeItems.Add(new WaterOptimizeItem() { Parameter=sParameter,AssetID=sID });
			gridViewOpt.RefreshData();
		}

		/// <summary>
		/// Removes the grid's focused item from OptimizeItems.
		/// </summary>
		private void btnOptRemove_Click(object sender, EventArgs e)
		{
			if (gridViewOpt.GetFocusedRow() == null)
				return;
			WaterOptimizeItem pItem = gridViewOpt.GetFocusedRow() as WaterOptimizeItem;
			if (pItem == null)
				return;
			if (m_pCalibrationInfo.OptimizeItems != null)
			{
				m_pCalibrationInfo.OptimizeItems.Remove(pItem);
				gridViewOpt.RefreshData();
			}
		}

		/// <summary>
		/// Asks for confirmation only when there are items to clear.
		/// </summary>
		private void btnOptClear_Click(object sender, EventArgs e)
		{
			if (m_pCalibrationInfo.OptimizeItems != null && m_pCalibrationInfo.OptimizeItems.Count > 0)
			{
				DialogResult response = MessageBox.Show("Do you want to clear all GA calibration data?", "Calibration",
				 MessageBoxButtons.YesNoCancel);

				if (response != DialogResult.Yes)
					return;
				m_pCalibrationInfo.OptimizeItems.Clear();
				gridViewOpt.RefreshData();
			}
		}

		/// <summary>
		/// GA runs need at least one target item and one roughness group.
		/// </summary>
		private bool ValidateAutoCalInput()
		{
			if (m_pCalibrationInfo == null || m_pCalibrationInfo.OptimizeItems == null || m_pCalibrationInfo.OptimizeItems.Count < 1)
			{
				MessageBox.Show("GA calibration data is empty.", "Calibration");
				return false;
			}

			if (m_pCalibrationInfo.RoughnessGroups == null || m_pCalibrationInfo.RoughnessGroups.Count < 1)
			{
				MessageBox.Show("Pipe roughness group data is empty.", "Calibration");
				return false;
			}
			return true;
		}
		/// <summary>
		/// Writes AutoCalibration.inp with AutoCalibration set and the collected series attached to
		/// the record. The flag stays true until CreateInputData clears it.
		/// </summary>
		private bool CreateAutoCalInputData()
		{
			WaterModelInfo pModel = ModelService.GetInstance().ModelInfo;
			if (pModel == null)
			{
				ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
				return false;
			}
			if (pModel.Pipes == null || pModel.Pipes.Count<1)
			{
				ServiceModule.ShowMsg("Pipe data is empty.", MessageCategory.Error);
				return false;
			}

			List<TMDataPoint> pList = GetCalTSData(m_pCalibrationInfo.OptimizeItems);
			if (pList == null || pList.Count < 1 )
			{
				ServiceModule.ShowMsg("Input time series data is empty.", MessageCategory.Error);
				return false;
			}
			string sCalibrationPath = AssetService.GetInstance().GetWaterCalibrationDataPath(true);
			if (string.IsNullOrWhiteSpace(sCalibrationPath))
				return false;
			string sFilePath = Path.Combine(sCalibrationPath, "AutoCalibration.inp");
			string sPrjectPath = ProjectService.GetInstance().GetProjectLocation();
			string sErrMsg = "";

			m_pCalibrationInfo.AutoCalibration = true;
			m_pCalibrationInfo.AutoCalTSList = pList;
			if (!pModel.ExportEPANETInpFile(sFilePath, null, null, null, -1, false, null, null, m_pCalibrationInfo))
			{
				ServiceModule.ShowMsg("Could not create GA calibration inp file.", MessageCategory.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// For each item, keeps only that asset's points from the matching data source and prefixes
		/// the ID with the parameter's capital initial: Pressure for J12 becomes "PJ12". Items with
		/// empty fields or unreadable data are skipped. An item with no matching data source aborts
		/// the whole collection with null.
		/// </summary>
		private List<TMDataPoint> GetCalTSData(List<WaterOptimizeItem> pOptItems)
		{
			if (pOptItems == null || pOptItems.Count < 1)
				return null;
			List<TelemetryDataSourceInfo> pTMList = AssetService.GetInstance().GetTelemetryDatasources();
			if (pTMList == null) return null;
			List<TMDataPoint> pData = new List<TMDataPoint>();
			foreach (WaterOptimizeItem pItem in pOptItems)
			{
				string sParameter = pItem.Parameter;
				string sAssetID = pItem.AssetID;
				if (string.IsNullOrEmpty(sParameter) || string.IsNullOrEmpty(sAssetID))
					continue;
				TelemetryDataSourceInfo pTMItem = pTMList.FirstOrDefault(p => p.Description == sParameter);
				if (pTMItem == null)
					return null;
				// Each item rereads its data source in full, even when several items share it.
				List<TMDataPoint> pSubData = GetTMDataList(pTMItem);
				if (pSubData == null)
					continue;
				string sVariableId = sParameter.Substring(0, 1).ToUpper();
				foreach (TMDataPoint pp in pSubData)
				{
					if (pp.AssetID != sAssetID)
						continue;
					pData.Add(new TMDataPoint() { AssetID = sVariableId + pp.AssetID, Time = pp.Time, Value = pp.Value });
				}				
			}

			return pData;
		}

		/// <summary>
		/// Worker-thread GA run. On success, the UI thread reloads the controls from the updated
		/// roughness groups, clears m_bINPCreated, and forces a silent run so a normal calibration
		/// reruns with the new roughness.
		/// </summary>
		private void DoWorkAutoCalRun(object sender, DoWorkEventArgs e)
		{
			// Get the BackgroundWorker that raised this event.
			BackgroundWorker worker = sender as BackgroundWorker;
			ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
			ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

			if (RunAutoCalibration())
			{
				Invoke((Action)(() =>
				{
					//update the output & re-run the calibration					
					m_bInit = true;
					ReadData();
					m_bInit = false;
					m_bINPCreated = false;
					SilentRun(true);
				}));
			}
			else
			{
				Invoke((Action)(() =>
				{
					ServiceModule.ShowMsg("Calibration run failed.", MessageCategory.Error);
				}));
			}
			ModelService.GetInstance().ProgressStatusInfo = null;
		}

		/// <summary>
		/// Reads tab-separated lines of the form ROUGHNESS_CALIBRATION, group index, roughness. For
		/// example, ROUGHNESS_CALIBRATION\t3\t110.5 sets the group with Index 3 to 110.5. Other
		/// tags, non-positive or unparsable roughness, and unknown indexes are ignored; an
		/// unparsable index is read as 0.
		/// </summary>
		private bool ReadCalibrationResults(string sRpt2File)
		{
			if (string.IsNullOrEmpty(sRpt2File) || !File.Exists(sRpt2File))
			{
				ServiceModule.ShowMsg("Calibration result file doesn't exist.", MessageCategory.Error);
				return false;
			}
			if (m_pCalibrationInfo.RoughnessGroups == null || m_pCalibrationInfo.RoughnessGroups.Count < 1)
				return false;

			try
			{
				using (StreamReader sr = new StreamReader(sRpt2File))
				{
					while (sr.ReadLine() is string lineText)
					{
						lineText = lineText.Trim();
						if (lineText.Length < 1)
							continue;

						string sToken = StringHandling.GetFirstToken(lineText, "\t");
						if (sToken != "ROUGHNESS_CALIBRATION")
							continue;
						lineText = StringHandling.TrimFirstToken(lineText, "\t");
						string sGroupIndx = StringHandling.GetFirstToken(lineText, "\t");
						if (string.IsNullOrEmpty(sGroupIndx))
							continue;
						int nGroupIndex = StringHandling.Str2Int(sGroupIndx, 0);
						lineText = StringHandling.TrimFirstToken(lineText, "\t");
						string sRoughness = StringHandling.GetFirstToken(lineText, "\t");
						double rRoughness = StringHandling.Str2Dbl(sRoughness, 0);
						if (rRoughness <= 0)
							continue;
						RoughnessGroup offroundGroup = m_pCalibrationInfo.RoughnessGroups.FirstOrDefault(p => p.Index == nGroupIndex);
						if (offroundGroup == null)
							continue;
						offroundGroup.Roughness = rRoughness;
					}
				}
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
				return false;
			}

			return true;
		}

		/// <summary>
		/// After a successful run, the roughness results are read from AutoCalibration.rpt2 in the
		/// same folder.
		/// </summary>
		private bool RunAutoCalibration()
		{
			string sCalibrationPath = AssetService.GetInstance().GetWaterCalibrationDataPath(true);
			if (string.IsNullOrWhiteSpace(sCalibrationPath))
				return false;
			string sPath = Path.Combine(sCalibrationPath, "AutoCalibration.inp");
			try
			{
				string sErrMsg = "";
				if (!ModelService.GetInstance().RunWaterAutoCalibration(sPath, ref sErrMsg, ""))
				{
					return false;
				}
				string sRpt = Path.Combine(sCalibrationPath, "AutoCalibration.rpt2");
				return ReadCalibrationResults(sRpt);
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
				return false;
			}

		}
		/// <summary>
		/// Validates, saves, clears m_bINPCreated so later silent runs re-export
		/// WaterCalibration.inp, then exports the GA input. Unlike btnRun, this run can be
		/// cancelled.
		/// </summary>
		private void btnOptRun_Click(object sender, EventArgs e)
		{
			if (!ValidateAutoCalInput()) return;
			if (!SaveData()) return;
			m_bINPCreated = false;
			if (!CreateAutoCalInputData()) return;
			ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("GA Calibration Run Status");
			pStatusInfo.Cancelable = true;
			frmCreateProgressStatus frm = new frmCreateProgressStatus();
			frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkAutoCalRun);

			if (!frm.Init(pStatusInfo, true))
				return;
			ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;
			frm.Show();			
		}

		/// <summary>
		/// Opens the roughness dialog on the record's group info; nothing is read back here.
		/// </summary>
		private void btnOptRoughness_Click(object sender, EventArgs e)
		{
			if (m_pCalibrationInfo == null) return;			
			frmWaterCalRoughness frm = new frmWaterCalRoughness();			
			if (!frm.Init(m_pCalibrationInfo.AssetGroupInfo, true))
				return;
			frm.ShowDialog(this);			
		}

	}
}
