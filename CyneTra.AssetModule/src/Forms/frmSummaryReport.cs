#nullable disable
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.ML;
using CyneTra.Core.Risk;
using CyneTra.Core.Water;
using DevExpress.XtraCharts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// One-page summary reports: a table of the report's figures, a chart and, for a fire flow
    /// report, the map image that the caller exported (Map.png in the project location).
    /// Network/Default summarise the digital twin, FailurePrediction the failures per year,
    /// RiskSummary the assets per risk level, and the fire flow reports one junction with its
    /// hydrant curve. Callers set m_sAssetID, m_pDataSource, m_pAssetData, m_rValue and
    /// m_pHydrantCurve before Init.
    /// </summary>
    public partial class frmSummaryReport : DevExpress.XtraEditors.XtraForm
    {
        sealed class ReportRow
        {
            public string Item { get; set; }
            public string Value { get; set; }
        }

        readonly List<ReportRow> m_pRows = new List<ReportRow>();
        SummaryReportType m_nType = SummaryReportType.Default;

        public string m_sAssetID = "";
        /// <summary>The report's data: the junction (fire flow) or the hydrant curve points.</summary>
        public object m_pDataSource = null;
        /// <summary>The asset the report is about when m_pDataSource holds the curve.</summary>
        public object m_pAssetData = null;
        /// <summary>The threshold of the report, e.g. the minimum fire flow pressure.</summary>
        public double m_rValue = 0;
        public List<CurvePoint> m_pHydrantCurve = null;

        public SummaryReportType SemanticReportType => m_nType;
        public string SemanticAssetId => m_sAssetID;

        public frmSummaryReport()
        {
            InitializeComponent();
        }

        public bool Init(SummaryReportType nType)
        {
            m_nType = nType;
            m_pRows.Clear();
            chart.Series.Clear();
            picMap.Visible = false;

            bool bOK;
            switch (nType)
            {
                case SummaryReportType.FailurePrediction: bOK = ReadFailurePrediction(); break;
                case SummaryReportType.RiskSummary: bOK = ReadRiskSummary(); break;
                case SummaryReportType.Network:
                case SummaryReportType.Default: bOK = ReadNetworkSummary(); break;
                default: bOK = ReadFireflow(); break;
            }
            if (!bOK)
                return false;

            gridControl1.DataSource = m_pRows;
            gridView1.OptionsBehavior.Editable = false;
            gridView1.BestFitColumns();
            return true;
        }

        private void AddRow(string sItem, object value)
        {
            string sValue = value is double d ? d.ToString("#,##0.##", CultureInfo.CurrentCulture)
                : value is float f ? f.ToString("#,##0.##", CultureInfo.CurrentCulture)
                : Convert.ToString(value, CultureInfo.CurrentCulture);
            m_pRows.Add(new ReportRow { Item = sItem, Value = sValue });
        }

        private Series AddSeries(string sName, ViewType nView, IList pData, string sArgument, string sValue, ScaleType nArgumentScale)
        {
            Series pSeries = new Series(sName, nView);
            pSeries.DataSource = pData;
            pSeries.ArgumentScaleType = nArgumentScale;
            pSeries.ArgumentDataMember = sArgument;
            pSeries.ValueScaleType = ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { sValue });
            chart.Series.Add(pSeries);
            return pSeries;
        }

        private bool ReadNetworkSummary()
        {
            WaterModelInfo pModel = ModelService.GetInstance()?.ModelInfo;
            if (pModel == null)
            {
                ServiceModule.ShowMsg("No digital twin is loaded.", MessageCategory.Warning);
                return false;
            }
            Text = "Network Summary";
            var pCounts = new List<(string Type, int Count)>
            {
                ("Junctions", pModel.Junctions?.Count ?? 0),
                ("Tanks", pModel.Tanks?.Count ?? 0),
                ("Reservoirs", pModel.Reservoirs?.Count ?? 0),
                ("Pipes", pModel.Pipes?.Count ?? 0),
                ("Pumps", pModel.Pumps?.Count ?? 0),
                ("Valves", pModel.Valves?.Count ?? 0)
            };
            foreach (var pCount in pCounts)
                AddRow(pCount.Type, pCount.Count);
            AddRow("Total pipe length", (double)(pModel.Pipes?.Sum(p => p.Length) ?? 0));
            AddSeries("Assets", ViewType.Bar, pCounts.Select(p => new { X = p.Type, Y = p.Count }).ToList(), "X", "Y", ScaleType.Qualitative);
            return true;
        }

        private bool ReadFailurePrediction()
        {
            List<FailureCountInfo> pHistory = AssetModule.GetHistoryFailureArrey();
            if (pHistory == null)
            {
                ServiceModule.ShowMsg("No failure prediction data.", MessageCategory.Warning);
                return false;
            }
            int nHorizon = 10;
            switch (AssetService.GetInstance().AssetRegInfo?.PredictionHorizon)
            {
                case PredictionHorizon.FiveYears: nHorizon = 5; break;
                case PredictionHorizon.FifteenYears: nHorizon = 15; break;
                case PredictionHorizon.TwentyYears: nHorizon = 20; break;
                case PredictionHorizon.ThirtyYears: nHorizon = 30; break;
            }
            List<FailureCountInfo> pPredicted = AssetModule.GetPredictedFailureArrey(nHorizon, false) ?? new List<FailureCountInfo>();
            Text = "Failure Prediction Summary";
            AddRow("Historical failures", pHistory.Sum(p => p.Total));
            AddRow("Predicted failures (" + nHorizon + " years)", pPredicted.Sum(p => p.Total));
            foreach (FailureCountInfo pInfo in pPredicted.OrderBy(p => p.Year))
                AddRow("Predicted " + pInfo.Year, pInfo.Total);
            AddSeries("Historical Failures", ViewType.Bar, pHistory.OrderBy(p => p.Year).ToList(), "Year", "Total", ScaleType.Numerical);
            AddSeries("Predicted Failures", ViewType.Bar, pPredicted.OrderBy(p => p.Year).ToList(), "Year", "Total", ScaleType.Numerical);
            return true;
        }

        private bool ReadRiskSummary()
        {
            List<RiskResult> pResults = AssetService.GetInstance().GetRiskResults();
            if (pResults == null || pResults.Count < 1)
            {
                ServiceModule.ShowMsg("No risk results. Run the risk analysis first.", MessageCategory.Warning);
                return false;
            }
            List<RiskSummary> pSummary = AssetModule.GetRiskSummaryArray(pResults) ?? new List<RiskSummary>();
            Text = "Risk Summary";
            AddRow("Assets", pResults.Count);
            foreach (RiskSummary pItem in pSummary)
                AddRow(pItem.RiskLevel + " risk", pItem.Count + " assets, length " + pItem.Length.ToString("#,##0.#", CultureInfo.CurrentCulture));
            AddSeries("Assets per risk level", ViewType.Bar, pSummary, "RiskLevel", "Count", ScaleType.Qualitative);
            return true;
        }

        private bool ReadFireflow()
        {
            Junction pJunction = m_pDataSource as Junction ?? m_pAssetData as Junction;
            List<CurvePoint> pCurve = m_pHydrantCurve ?? m_pDataSource as List<CurvePoint>;
            if (pJunction == null && (pCurve == null || pCurve.Count == 0))
                return false;

            Text = "Fire Flow Report - " + m_sAssetID;
            AddRow("Asset ID", string.IsNullOrEmpty(m_sAssetID) ? pJunction?.AssetId : m_sAssetID);
            if (pJunction != null)
            {
                AddRow("Fire flow scenario", pJunction.FFZone);
                AddRow("Fire flow demand", pJunction.FireflowDemand);
                AddRow("Available flow", pJunction.FireAvailableFlow);
                AddRow("Safety rating", pJunction.FireSaftyRating);
            }
            AddRow("Minimum pressure", m_rValue);

            if (pCurve != null && pCurve.Count > 0)
            {
                AddSeries("Hydrant curve", ViewType.Line, pCurve.OrderBy(p => p.X).ToList(), "X", "Y", ScaleType.Numerical);
                // Where the curve falls to the minimum pressure: the flow available at it.
                List<CurvePoint> pSorted = pCurve.OrderBy(p => p.X).ToList();
                for (int i = 1; i < pSorted.Count; i++)
                {
                    CurvePoint a = pSorted[i - 1], b = pSorted[i];
                    if ((a.Y - m_rValue) * (b.Y - m_rValue) <= 0 && a.Y != b.Y)
                    {
                        double rFlow = a.X + (m_rValue - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                        AddRow("Flow at minimum pressure", rFlow);
                        break;
                    }
                }
            }
            else
            {
                chart.Visible = false;
            }

            // The map image the caller exported just before opening the report.
            string sImage = Path.Combine(ProjectService.GetInstance()?.GetProjectLocation() ?? "", "Map.png");
            if (File.Exists(sImage))
            {
                using (Image pImage = Image.FromFile(sImage))
                    picMap.Image = new Bitmap(pImage);
                picMap.Visible = true;
            }
            return true;
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog pDialog = new SaveFileDialog())
            {
                pDialog.Filter = "CSV files (*.csv)|*.csv";
                pDialog.FileName = Text.Replace(' ', '_') + ".csv";
                if (pDialog.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    File.WriteAllLines(pDialog.FileName, new[] { "Item,Value" }.Concat(m_pRows.Select(r => Quote(r.Item) + "," + Quote(r.Value))));
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not export the report. " + ex.Message, Text);
                }
            }
        }

        /// <summary>
        /// Writes the report's chart as PDF and returns the full path. With no path given, the
        /// file goes to the temp folder with a UTC millisecond stamp.
        /// </summary>
        public string ExportSemanticPdf(string filePath)
        {
            filePath = string.IsNullOrWhiteSpace(filePath)
                ? Path.Combine(Path.GetTempPath(), "aquatwin-hydrant-curve-report-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".pdf")
                : Path.GetFullPath(filePath);
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrWhiteSpace(directory))
                Directory.CreateDirectory(directory);
            chart.ExportToPdf(filePath);
            return filePath;
        }

        private static string Quote(string s) => "\"" + (s ?? "").Replace("\"", "\"\"") + "\"";

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
