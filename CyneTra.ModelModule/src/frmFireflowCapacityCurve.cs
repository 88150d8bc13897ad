/*
 * Lets a user pick an active junction, choose whether the fire flow capacity curve is sampled by a
 * number of intervals or by a fixed flow increment, run the water model, and view the resulting
 * flow-versus-pressure points as a scatter-line chart. Init fills the controls from the model's
 * capacity-curve option object and draws any stored curve. SaveData checks the controls and writes
 * them back into that same object, and RunSemanticAsync must call it before running the model and
 * redrawing. The chart, table, report and map actions all read the point list held on that option
 * object. Public semantic methods let a caller set single inputs by element id, read the current
 * state and export the chart as a PNG.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Report;
using CyneTra.Core.Utl;

using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;

using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace CyneTra.ModelModule
{
	public partial class frmFireflowCapacityCurve : System.Windows.Forms.Form
	{ 
		/// <summary>
		/// Stays null until Init finds a model. SaveData and the table and report handlers return
		/// early while it is null.
		/// </summary>
		private OptionFireflowCapacityCurve m_pOptionFFCapacityCurve = null;

		public frmFireflowCapacityCurve()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns false when there is no model or no junctions. The junction is chosen in order:
		/// the first listed junction, then the sJunctionID argument, otherwise the junction id
		/// stored in the options. Setting Text does not require the id to be in the list.
		/// </summary>
		public bool Init(string sJunctionID = "")
		{
			WaterModelInfo pModel = ModelService.GetInstance().ModelInfo;
			if (pModel == null) return false;

			m_pOptionFFCapacityCurve = pModel.OptionFireflowCapacityCurve;

			if (pModel.Junctions == null || pModel.Junctions.Count < 1)
			{
				ServiceModule.ShowMsg("Junction data is empty.", MessageCategory.Error);
				return false;
			}

			// Inactive junctions are skipped, so they cannot be picked from the list, though their
			// id can still be typed or passed in.
			foreach (Junction pItem in pModel.Junctions)
			{
				if (pItem.Active == false)
					continue;

				this.cmbTargetPumpID.Items.Add(pItem.AssetId);
			}

			if (this.cmbTargetPumpID.Items.Count > 0)
				this.cmbTargetPumpID.SelectedIndex = 0;
			
			if (!string.IsNullOrEmpty(sJunctionID))
			{
				this.cmbTargetPumpID.Text = sJunctionID;
			}
			else
			{
				if (!string.IsNullOrEmpty(m_pOptionFFCapacityCurve.JunctionID))
					this.cmbTargetPumpID.Text = m_pOptionFFCapacityCurve.JunctionID;
			}

			this.cmbInterval.Items.Clear();
			// Fills the interval choices 5, 10, ... 50 (i times 5 for i = 1 to 10); the stored
			// count set below may be a value outside this list.
			for (int i = 1; i <= 10; i++)
			{
				this.cmbInterval.Items.Add((i * 5).ToString());
			}

			// The stored IntervalMethod flag picks the radio button, whose CheckedChanged handler
			// then enables only the matching input.
			if (m_pOptionFFCapacityCurve.IntervalMethod == true) this.optInterval.Checked = true;
			else this.optIncrement.Checked = true;

			this.cmbInterval.Text = m_pOptionFFCapacityCurve.Internals.ToString();
			this.txtIncrement.Text = m_pOptionFFCapacityCurve.Increment.ToString();
			
			var flowUnit = AssetModule.ModelWrapper.GetFlowUnit();
			this.lblUnit.Text = flowUnit.ToString().ToLower();

			// Draws only when the stored junction id matches the selected one, so a curve from an
			// earlier run for another junction is not shown.
			RefreshChart();

			return true;
		}

		/// <summary>
		/// Only the input of the chosen method is checked, but all four values are written back.
		/// The increment is checked with Str2Dbl but stored with Str2Single. On any failed check
		/// nothing is written and the user sees a message.
		/// </summary>
		private bool SaveData()
		{
			if (m_pOptionFFCapacityCurve == null)
				return false;

			if (string.IsNullOrEmpty(this.cmbTargetPumpID.Text))
			{
				ServiceModule.ShowMsg("Please select a target junction.", MessageCategory.Error);
				return false;
			}

			if (this.optInterval.Checked)
			{
				if (FireFlowCapacityCurveSemanticInput.IntervalCount(cmbInterval.Text, "elements.intervalCount.value") < 1)
				{
					ServiceModule.ShowMsg("Invalid intervals.", MessageCategory.Error);
					return false;
				}
			}
			else
			{
				// Rejects zero and negative increments, for example "0" or "-5".
				if (this.txtIncrement.Text.Str2Dbl() <= 0)
				{
					ServiceModule.ShowMsg("Invalid flow increment.", MessageCategory.Error);
					return false;
				}
			}

			m_pOptionFFCapacityCurve.JunctionID = this.cmbTargetPumpID.Text;
			m_pOptionFFCapacityCurve.IntervalMethod = this.optInterval.Checked;
			m_pOptionFFCapacityCurve.Internals = FireFlowCapacityCurveSemanticInput.IntervalCount(cmbInterval.Text, "elements.intervalCount.value");
			m_pOptionFFCapacityCurve.Increment = this.txtIncrement.Text.Str2Single();

			return true;
		}

		/// <summary>
		/// Titles and series are cleared before any early return, so the chart is left empty when
		/// no junction is stored or the stored id differs from the selected one. The compare
		/// ignores case, so "J-10" matches "j-10".
		/// </summary>
		private void RefreshChart()
		{
			var pModel = ModelService.GetInstance().ModelInfo;
			if (pModel == null || pModel.OptionFireflowCapacityCurve == null)
				return;

			string sPumpID = pModel.OptionFireflowCapacityCurve.JunctionID;
			List<CurvePoint> pData = pModel.OptionFireflowCapacityCurve.FireflowCapacityCurve;

			this.chartResults.Titles.Clear();
			this.chartResults.Series.Clear();

			if (string.IsNullOrEmpty(sPumpID))
				return;

			if (sPumpID.ToUpper() != this.cmbTargetPumpID.Text.ToUpper())
				return;

			// chart's title
			var pTitle = this.chartResults.Titles;
			ChartTitle pChartTitle = new ChartTitle();
			pChartTitle.Text = "Fire Flow Capacity Curve - " + pModel.OptionFireflowCapacityCurve.JunctionID;
			pTitle.Add(pChartTitle);

			// capacity curve data series
			var pSerie = new Series("Fire Flow Capacity Curve", ViewType.ScatterLine);
			// The series reads each CurvePoint through its X and Y properties, flow on the
			// argument axis and pressure on the value axis.
			pSerie.DataSource = pData;
			this.chartResults.Series.Add(pSerie);
			pSerie.ArgumentScaleType = ScaleType.Numerical;
			pSerie.ArgumentDataMember = "X";
			pSerie.ValueScaleType = ScaleType.Numerical;
			pSerie.ValueDataMembers.AddRange(new string[] { "Y" });
			
			var flowUnit = ModelService.GetInstance().GetFlowUnit();
			var pressureUnit = ModelService.GetInstance().GetPressureUnit();
			// diagram
			XYDiagram pDiagram = (XYDiagram)this.chartResults.Diagram;
			pDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
			pDiagram.AxisX.Title.Alignment = System.Drawing.StringAlignment.Center;
			pDiagram.AxisX.Title.Text = "Flow (" + flowUnit.ToString().ToLower() + ")";
			// A side margin of zero makes each axis start and end exactly at the data range.
			pDiagram.AxisX.WholeRange.SideMarginsValue = 0;

			string sPressureUnit = pressureUnit.ToString();
			pDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
			pDiagram.AxisY.Title.Alignment = System.Drawing.StringAlignment.Center;
			pDiagram.AxisY.Title.Text = "Pressure (" + sPressureUnit + ")";
			pDiagram.AxisY.WholeRange.SideMarginsValue = 0;

			this.chartResults.Legend.Visibility = DevExpress.Utils.DefaultBoolean.False;
		}

		private async void btnRun_Click(object sender, EventArgs e)
		{
			await RunSemanticAsync();
		}

		/// <summary>
		/// Order matters: SaveData writes the inputs into the options, the model run reads them,
		/// and RefreshChart then draws the new curve. Returns false if the inputs fail validation
		/// or the run fails, and leaves the chart as it was.
		/// </summary>
		public async Task<bool> RunSemanticAsync()
		{
			if (!SaveData())
				return false;

			if (!await ModelModule.RunWaterModel(false, false, true))
				return false;

			RefreshChart();

			Logger.AddLog(LogArea.Module, LogAction.RUN, "Fire Flow Capacity Curve", "", "Run Fire Flow Capacity Curve.");

			ServiceModule.ShowMsg("Fire Flow Capacity Curve completed successfully.", MessageCategory.Error);
			return true;
		}

		/// <summary>
		/// Writes only to the controls; nothing reaches the options until SaveData runs, for
		/// example through RunSemanticAsync. Any element id other than the four listed throws
		/// InvalidOperationException, with a diagnostic in its Data that lists the accepted ids.
		/// </summary>
		public void ApplySemanticValue(string elementId, object? value)
		{
			switch (elementId)
			{
				case "junctionId":
					this.cmbTargetPumpID.Text = Convert.ToString(value) ?? string.Empty;
					break;
				case "intervalMode":
					// Both buttons are set explicitly, and the enable handler is called directly
					// so the inputs match the new mode.
					this.optIncrement.Checked = FireFlowCapacityCurveSemanticInput.IsFlowIncrement(value);
					this.optInterval.Checked = !this.optIncrement.Checked;
					optMethod_CheckedChanged(this, EventArgs.Empty);
					break;
				case "intervalCount":
					this.cmbInterval.Text = FireFlowCapacityCurveSemanticInput.IntervalCountText(value);
					break;
				case "flowIncrement":
					this.txtIncrement.Text = Convert.ToString(value) ?? string.Empty;
					break;
				default:
					throw new InvalidOperationException($"Unsupported Fire Flow Capacity Curve element '{elementId}'.") { Data = { [typeof(CyneTra.AssetModule.Risk.ScoringInputDiagnostic)] = new CyneTra.AssetModule.Risk.ScoringInputDiagnostic { Code = "unknown", Path = "elementId", Expected = "junctionId, intervalMode, intervalCount, flowIncrement", Actual = System.Text.Json.JsonSerializer.Serialize(elementId), Hint = "Use an exact writable elementId from the current Capacity Curve session; its other values are view-only." } } };
			}
		}

		/// <summary>
		/// The input values come from the controls, so they may differ from the saved options,
		/// while the curve comes from the option object and is an empty list when the option or its
		/// curve is null.
		/// </summary>
		public FireFlowCapacityCurveDialogState ReadSemanticState()
		{
			var option = m_pOptionFFCapacityCurve;
			var curve = option?.FireflowCapacityCurve ?? new();
			return new FireFlowCapacityCurveDialogState
			{
				JunctionId = this.cmbTargetPumpID.Text,
				IntervalMode = optInterval.Checked ? "numberOfIntervals" : "flowIncrement",
				IntervalCount = FireFlowCapacityCurveSemanticInput.IntervalCount(cmbInterval.Text, "elements.intervalCount.value"),
				FlowIncrement = this.txtIncrement.Text.Str2Single(),
				FlowUnit = ModelService.GetInstance().GetFlowUnit().ToString().ToLowerInvariant(),
				PressureUnit = ModelService.GetInstance().GetPressureUnit().ToString(),
				PointCount = curve.Count,
				Curve = curve.Select(point => (object)new { x = point.X, y = point.Y }).ToList()
			};
		}

		/// <summary>
		/// Throws when the chart has zero width or height. With no path given, it writes to the
		/// temp folder under a UTC timestamp with milliseconds; a relative path is resolved against
		/// the current directory. The chart control is drawn at its current size, and the full path
		/// is returned.
		/// </summary>
		public string ExportSemanticImage(string? filePath)
		{
			if (chartResults.Width <= 0 || chartResults.Height <= 0)
				throw new InvalidOperationException("Fire Flow Capacity Curve chart is not ready to export.");
			filePath = string.IsNullOrWhiteSpace(filePath)
				? Path.Combine(Path.GetTempPath(), $"aquatwin-fire-flow-capacity-curve-{DateTime.UtcNow:yyyyMMddHHmmssfff}.png")
				: Path.GetFullPath(filePath);
			var directory = Path.GetDirectoryName(filePath);
			if (!string.IsNullOrWhiteSpace(directory))
				Directory.CreateDirectory(directory);
			using var bitmap = new Bitmap(chartResults.Width, chartResults.Height);
			chartResults.DrawToBitmap(bitmap, new Rectangle(0, 0, chartResults.Width, chartResults.Height));
			bitmap.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
			return filePath;
		}
		private void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
		{

		}

		/// <summary>
		/// The report options dialog opens only when asset registration data exists and the
		/// dialog's Init succeeds.
		/// </summary>
		private void btnOptions_Click(object sender, EventArgs e)
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			frmReportOptions pForm = new frmReportOptions();
			if (pForm.Init(pRegInfo))
			{
				pForm.ShowDialog(this);
			}
		}

		/// <summary>
		/// Looks up the junction on the map with the flag set to true, then loads its attributes
		/// into the property window using the junction layer name.
		/// </summary>
		private async void btnZoom_Click(object sender, EventArgs e)
		{
			string sID = this.cmbTargetPumpID.Text;
			if (string.IsNullOrEmpty(sID))
			{
				ServiceModule.ShowMsg("Junction ID is empty.", MessageCategory.Error);
				return;
			}

			Feature pFeature = await AssetModule.AssetModule.SelectAssetByID((int)WaterAssetType.Junction, sID, true);
			if (pFeature != null)
			{
				await DocWinProperty.Instance.ReadAssetData((int)WaterAssetType.Junction, sID, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)WaterAssetType.Junction).LayerName);
			}
		}

		/// <summary>
		/// Shows the curve as a two-column table, flow and pressure with unit labels and two
		/// decimals. Returns without a message when there is no curve, and shows any exception as a
		/// message.
		/// </summary>
		private void btnTable_Click(object sender, EventArgs e)
        {
			if (m_pOptionFFCapacityCurve == null)
				return;

			if (m_pOptionFFCapacityCurve.FireflowCapacityCurve == null ||  m_pOptionFFCapacityCurve.FireflowCapacityCurve.Count < 1)
				return;

            try
            {
				var flowUnit = ModelService.GetInstance().GetFlowUnit();
				var pressureUnit = ModelService.GetInstance().GetPressureUnit();

				string sFlowUnit = WaterModelInfo.GetUnitLabel(flowUnit, pressureUnit, "Flow");
				string sPressuUnit = WaterModelInfo.GetUnitLabel(flowUnit, pressureUnit, "Pressure");

				int nFields = 2;
				FieldDisplayInfo[] pFields = new FieldDisplayInfo[nFields];

				pFields[0] = new FieldDisplayInfo();
				pFields[0].Visible = true;
				pFields[0].Caption = "Flow (" + sFlowUnit + ")";
				pFields[0].DecimalPlaces = 2;

				pFields[1] = new FieldDisplayInfo();
				pFields[1].Visible = true;
				pFields[1].Caption = "Pressure (" + sPressuUnit + ")";
				pFields[1].DecimalPlaces = 2;

                frmGraphDataReport pForm = new frmGraphDataReport();
				if (!pForm.Init("Report - Fire Flow Capacity Curve - Junction: " + m_pOptionFFCapacityCurve.JunctionID, m_pOptionFFCapacityCurve.FireflowCapacityCurve, pFields))
					return;

				pForm.ShowDialog();
            }
            catch (Exception ex)
            {
				ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
			}
		}

		private void btnReport_Click(object sender, EventArgs e)
		{
			OpenHydrantCurveReportSemanticDialog();
		}

		/// <summary>
		/// Each check below returns with a message, or silently when there is no curve. The
		/// junction is matched by exact AssetId, which is case-sensitive, unlike the
		/// case-insensitive check in RefreshChart. onDialogReady runs after the report's Init and
		/// before the modal ShowDialog, so a caller can act on the open dialog.
		/// </summary>
		public void OpenHydrantCurveReportSemanticDialog(Action<frmSummaryReport>? onDialogReady = null)
		{
			string sAssetID = this.cmbTargetPumpID.Text;
			if (string.IsNullOrEmpty(sAssetID))
			{
				ServiceModule.ShowMsg("Junction ID is empty.", MessageCategory.Error);
				return;
			}

			if (m_pOptionFFCapacityCurve == null)
				return;

			if (m_pOptionFFCapacityCurve.FireflowCapacityCurve == null || m_pOptionFFCapacityCurve.FireflowCapacityCurve.Count < 1)
				return;

			WaterModelInfo pDT = CyneTra.Application.ModelService.GetInstance().ModelInfo;
			if (pDT == null || pDT.Junctions == null || pDT.Junctions.Count < 1)
			{
				ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
				return;
			}

			Junction pJunc = pDT.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
			if (pJunc == null)
			{
				ServiceModule.ShowMsg("Could not find junction " + sAssetID + ".", MessageCategory.Error);
				return;
			}

			if (string.IsNullOrEmpty(pJunc.FFZone))
			{
				ServiceModule.ShowMsg("Fire flow scenario information of the selected junction is empty.", MessageCategory.Error);
				return;
			}

			FireflowZoneInfo pFFZone = AssetService.GetInstance().GetFireflowZoneInfo(pJunc.FFZone);
			if (pFFZone == null)
			{
				ServiceModule.ShowMsg("Could not read data from fire flow zone " + pJunc.FFZone + ".", MessageCategory.Error);
				return;
			}

			// A zone without fire flow options gets a new default FireflowOption, and its
			// MinPressure becomes the report threshold.
			if (pFFZone.FireflowOption == null)
				pFFZone.FireflowOption = new FireflowOption();

			try
			{
				frmSummaryReport pForm = new frmSummaryReport();
				pForm.m_sAssetID = this.cmbTargetPumpID.Text;

				// Data source is the points of hydrant curve
				pForm.m_pDataSource = m_pOptionFFCapacityCurve.FireflowCapacityCurve;

				pForm.m_pAssetData = pJunc;
				pForm.m_rValue = pFFZone.FireflowOption.MinPressure;
				if (pForm.Init(SummaryReportType.FireflowThreshold))
				{
					onDialogReady?.Invoke(pForm);
					pForm.ShowDialog(this);
				}
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
			}
		}

		private void btnMap_Click(object sender, EventArgs e)
        {
			string sID = this.cmbTargetPumpID.Text;
			if (string.IsNullOrEmpty(sID))
			{
				ServiceModule.ShowMsg("Junction ID is empty.", MessageCategory.Error);
				return;
			}

			// Passes the selected junction and the stored curve points to the one-page fire flow
			// report.
			AssetModule.AssetModule.OpenFireflowOnepageReport(sID, m_pOptionFFCapacityCurve.FireflowCapacityCurve, this);
		}

		private void btnSelect_Click(object sender, EventArgs e)
		{
			string sID = "";

			// Any live selection still in progress is cancelled before a new map pick starts. When
			// the pick returns an empty id, the selected junction is left unchanged.
			AssetModule.AssetModule.CancelLiveSelect();

			ServiceModule.ShowMsg("Please select a junction on the map.", MessageCategory.Error);
			sID = AssetModule.AssetModule.GetLiveSelectAsset(this, AssetIDType.Original);
			if (string.IsNullOrEmpty(sID))
				return;

			this.cmbTargetPumpID.Text = sID;
		}

		/// <summary>
		/// Runs silently to its end, returning early when there is no id, no matching feature or no
		/// junction layer. The lookup flag is false here, unlike in btnZoom_Click. The flash goes
		/// through QueuedTask.Run because ArcGIS Pro map calls must run on its worker thread.
		/// </summary>
		private async void FlashAsset()
		{
			string sID = this.cmbTargetPumpID.Text;
			if (string.IsNullOrEmpty(sID))
				return;

			Feature pFeature = await AssetModule.AssetModule.SelectAssetByID((int)WaterAssetType.Junction, sID, false);
			if (pFeature == null)
				return;

			FeatureLayer pFeatureLayer = AssetModule.AssetModule.GetAssetLayer((int)WaterAssetType.Junction);
			if (pFeatureLayer == null)
				return;

			await QueuedTask.Run(() => MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID()));
		}

		private void cmbTargetPumpID_Click(object sender, EventArgs e)
		{
			// Clicking the list flashes the junction selected at that moment, before a new item is
			// chosen.
			FlashAsset();
		}

		private void btnFlash_Click(object sender, EventArgs e)
		{
			FlashAsset();
		}

		/// <summary>
		/// Shared by both radio buttons. It enables the interval list only in interval mode, and
		/// the increment box and unit label only in increment mode.
		/// </summary>
		private void optMethod_CheckedChanged(object sender, EventArgs e)
		{
			this.cmbInterval.Enabled = this.optInterval.Checked;
			this.txtIncrement.Enabled = this.optIncrement.Checked;
			this.lblUnit.Enabled = this.optIncrement.Checked;
		}
	}
}
