/*
 * Opens the failure-prediction and machine-learning dialogs, starts the command-line app in a
 * named mode, and turns model output into failure counts per year. Most dialog launchers call Init
 * or InitAsync first and show the form modally only when it returns true. GetHistoryFailureArrey
 * and GetPredictedFailureArrey read rows from the AssetService singleton and return
 * FailureCountInfo lists, or null when the service has no data. FailureModelBuilder is the one
 * method here that stores a new FailurePredictionInfo on AssetService.GetInstance().AssetRegInfo,
 * so later callers share that object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using CyneTra.Application;
using CyneTra.Core.ML;
using CyneTra.Core.Risk;

namespace CyneTra.AssetModule
{
    public partial class AssetModule
    {
        /// <summary>
        /// Being async void, this cannot be awaited: control goes back to the caller at the first
        /// await, and an exception thrown after that point does not reach the caller.
        /// </summary>
        public static async void FailureModelBuilder()
        {
            FailurePredictionInfo? pFailurePredict = AssetService.GetInstance().AssetRegInfo.FailurePredictionInfo;
            // When no settings exist yet, new ones are created from IsWater() and stored on
            // AssetRegInfo before the form opens, so whatever the builder changes stays on the
            // shared registry object.
            if (pFailurePredict == null)
            {
                pFailurePredict = new FailurePredictionInfo(AssetService.GetInstance().AssetRegInfo.IsWater());
                AssetService.GetInstance().AssetRegInfo.FailurePredictionInfo = pFailurePredict;
            }

            frmAssetFailureModelBuilder frm = new frmAssetFailureModelBuilder();
            // The dialog opens only when InitAsync completes with true; false ends the call
            // without showing anything.
            if (await frm.InitAsync(pFailurePredict) == true)
            {
                frm.ShowDialog();
            }
        }

        public static void MLModelBuilder(MLAppType nAppType)
        {
            // Instance of the initialization form
            frmAssetMLModelBuilder frm = new frmAssetMLModelBuilder();

            // Initialize the form before showing it
            if (frm.Init(nAppType, AssetService.GetInstance().GetAssetDataPath(true)))
            {
                // Show the dialog
                frm.ShowDialog();
            }
        }
        /// <summary>
        /// Starts the command-line app in "Auto" mode; the continue and PFI commands use the same
        /// helper and differ only in the mode string.
        /// </summary>
        public static void RunAutoML(MLAppType nAppType)
        {
            // The mode string is the only thing that tells the launched app which job to run.
            LaunchCommandLineApp(nAppType, "Auto");
        }
        /// <summary>
        /// Same launch as RunAutoML, but with the "Continue" mode string.
        /// </summary>
        public static void ContinousLeaning(MLAppType nAppType)
        {
            LaunchCommandLineApp(nAppType, "Continue");
        }
        /// <summary>
        /// When Init returns false, the method returns and the form is never shown.
        /// </summary>
        public static void FailurePrediction()
        {
            frmAssetFailurePrediction frm = new frmAssetFailurePrediction();
            if (!frm.Init())
                return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Opens the PFI form modally with no init step beforehand.
        /// </summary>
        public static void LaunchPFI(MLAppType nAppType)
        {
            frmAssetPFI frm = new frmAssetPFI();
            frm.ShowDialog();
        }
        /// <summary>
        /// Shows the anomaly detection output (anomaly_detection_modelresult.json) as a table.
        /// A missing output is reported by AssetService and nothing opens.
        /// </summary>
        public static void LaunchAnomalyDetectionReport()
        {
            var pResults = AssetService.GetInstance().GetAnomalyDetectionResult();
            if (pResults == null)
                return;

            var frm = new Report.frmGraphDataReport();
            // The report opens only if Init accepts the title and the result table.
            if (frm.Init("Report - Anomaly Detection", pResults))
                frm.ShowDialog();
        }

        /// <summary>
        /// Shows the timeseries forecast output (timeseries_forecast_modelresult.json), one row
        /// per forecast step.
        /// </summary>
        public static void LaunchTSForecastReport()
        {
            List<float> pValues = AssetService.GetInstance().GetTSForecastResult();
            // A null list means the service found no forecast output, so no table is built and
            // nothing opens.
            if (pValues == null)
                return;

            // Step numbers start at 1: the values [3.2, 4.1] become the rows (1, 3.2) and (2,
            // 4.1).
            var pTable = new System.Data.DataTable();
            pTable.Columns.Add("Step", typeof(int));
            pTable.Columns.Add("Forecast", typeof(float));
            for (int i = 0; i < pValues.Count; i++)
                pTable.Rows.Add(i + 1, pValues[i]);

            var frm = new Report.frmGraphDataReport();
            if (frm.Init("Report - Timeseries Forecast", pTable))
                frm.ShowDialog();
        }
        /// <summary>
        /// Starts the command-line app in "PFI" mode.
        /// </summary>
        public static void CalulatePFI(MLAppType nAppType)
        {
            LaunchCommandLineApp(nAppType, "PFI");
        }
        /// <summary>
        /// Counts past failures per calendar year from the failure-prediction model data and
        /// returns null when that data is unavailable.
        /// </summary>
        public static List<FailureCountInfo>? GetHistoryFailureArrey()
        {
            FailurePredictionInfo? pFailurePredict = AssetService.GetInstance().AssetRegInfo.FailurePredictionInfo;
            if (pFailurePredict == null)
            {
                pFailurePredict = new FailurePredictionInfo(AssetService.GetInstance().AssetRegInfo.IsWater());
            }

            int nReferenceYear = AssetService.GetInstance().AssetRegInfo.ReferenceYear;

            var data = AssetService.GetInstance().GetFailurePredictionModelData();
            if (data == null)
                return (null);

            // Only rows labelled true are counted as failures.
            var failure_data = data.Where(x => x.Label == true);
            // The failure year is InstallYear + AssetAge, so an asset installed in 1990 and 25
            // years old counts in 2015; results of 0 or less are dropped before grouping.
            var failhistory = failure_data.Select(s => new { Year = s.InstallYear + s.AssetAge }).Where(p => p.Year > 0).GroupBy(p => p.Year);
            // The group key is cast to int so each entry holds a whole year.
            var failhistcount = failhistory.Select(x => new FailureCountInfo { Year = (int)x.Key, Total = x.Count() });
            // The newest year comes first in the returned list.
            return failhistcount.OrderByDescending(p => p.Year).ToList();
        }
        /// <summary>
        /// Counts predicted failures per future year: flag PredictionN on a row marks a failure
        /// predicted in year ReferenceYear + N. The horizon grows in blocks of five, never below
        /// five and never above thirty, so horizon 0 gives 5 entries, 12 gives 15 entries
        /// (ReferenceYear+1 to ReferenceYear+15), and 25 gives 30.
        /// </summary>
        public static List<FailureCountInfo>? GetPredictedFailureArrey(int nPredictHorizon, bool bShowMessage = true)
        {
            try
            {
                int nReferenceYear = AssetService.GetInstance().AssetRegInfo.ReferenceYear;

                // bShowMessage is passed through to the service; a null result means no prediction
                // data, so the method returns null.
                var data = AssetService.GetInstance().GetMLPredictionData(bShowMessage);
                if (data == null)
                    return (null);

                List<FailureCountInfo>? failhistcount2 = new List<FailureCountInfo>();

                // Each year's total is the number of rows whose flag for that year is true; a row
                // can count in several years.
                var failpredCounts = data.Where(x => x.Prediction1).ToList();
                // The first five years are added whatever nPredictHorizon is.
                failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 1, Total = failpredCounts.Count() });
                failpredCounts = data.Where(x => x.Prediction2).ToList();
                failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 2, Total = failpredCounts.Count() });
                failpredCounts = data.Where(x => x.Prediction3).ToList();
                failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 3, Total = failpredCounts.Count() });
                failpredCounts = data.Where(x => x.Prediction4).ToList();
                failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 4, Total = failpredCounts.Count() });
                failpredCounts = data.Where(x => x.Prediction5).ToList();
                failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 5, Total = failpredCounts.Count() });

                // Years 6 to 10 are added only when the horizon is above 5.
                if (nPredictHorizon > 5)
                {
                    failpredCounts = data.Where(x => x.Prediction6).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 6, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction7).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 7, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction8).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 8, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction9).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 9, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction10).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 10, Total = failpredCounts.Count() });
                }

                // Years 11 to 15 are added only when the horizon is above 10.
                if (nPredictHorizon > 10)
                {
                    failpredCounts = data.Where(x => x.Prediction11).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 11, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction12).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 12, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction13).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 13, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction14).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 14, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction15).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 15, Total = failpredCounts.Count() });
                }

                // Years 16 to 20 are added only when the horizon is above 15.
                if (nPredictHorizon > 15)
                {
                    failpredCounts = data.Where(x => x.Prediction16).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 16, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction17).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 17, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction18).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 18, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction19).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 19, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction20).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 20, Total = failpredCounts.Count() });
                }

                // Years 21 to 30 are added together when the horizon is above 20, so no horizon
                // can go past thirty years.
                if (nPredictHorizon > 20)
                {
                    failpredCounts = data.Where(x => x.Prediction21).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 21, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction22).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 22, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction23).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 23, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction24).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 24, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction25).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 25, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction26).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 26, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction27).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 27, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction28).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 28, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction29).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 29, Total = failpredCounts.Count() });
                    failpredCounts = data.Where(x => x.Prediction30).ToList();
                    failhistcount2.Add(new FailureCountInfo { Year = nReferenceYear + 30, Total = failpredCounts.Count() });
                }
                return (failhistcount2);
            }
            catch (Exception)
            {
            }
            // Reached only after an exception, which is caught with no action, so callers get the
            // same null as for missing data.
            return (null);
        }
    }
}
