/*
 * Formats ML.NET data previews and metrics as text and sends every line to frmMain.Log rather than
 * the console. The header methods and PrintIterationMetrics overloads use matching column widths,
 * so a progress handler can print one header followed by one aligned row per AutoML run. The
 * Print*Metrics methods print a boxed summary for a single model instead.
 */
using System;
using System.Linq;
using CyneTra.AI;
using Microsoft.ML;
using Microsoft.ML.Data;

namespace Common
{
    /// <summary>
    /// Prints data previews and metrics to the program's log.
    /// </summary>
    public static class ConsoleHelper
    {
        /// <summary>
        /// mlContext is not used. Preview on the data view supplies at most numberOfRows rows, and
        /// each row is logged as Key: Value pairs joined by pipes.
        /// </summary>
        public static void ShowDataViewInConsole(MLContext mlContext, IDataView dataView, int numberOfRows = 4)
        {
            frmMain.Log($"===== Showing {numberOfRows} rows with all the columns =====");
            var preview = dataView.Preview(maxRows: numberOfRows);
            foreach (var row in preview.RowView)
                frmMain.Log(string.Join(" | ", row.Values.Select(column => $"{column.Key}: {column.Value}")));
        }

        /// <summary>
        /// Accuracy, both curve areas, F1 and NegativeRecall print as percentages with two
        /// decimals, so 0.8734 shows as 87.34 percent. The other three values use #.##, which drops
        /// the leading zero, so 0.87 shows as .87.
        /// </summary>
        public static void PrintBinaryClassificationMetrics(string name, BinaryClassificationMetrics metrics)
        {
            frmMain.Log($"************************************************************");
            frmMain.Log($"*    Metrics for {name} binary classification model      ");
            frmMain.Log($"*-----------------------------------------------------------");
            frmMain.Log($"*    Accuracy: {metrics.Accuracy:P2}");
            frmMain.Log($"*    Area Under Curve:      {metrics.AreaUnderRocCurve:P2}");
            frmMain.Log($"*    Area under Precision recall Curve:  {metrics.AreaUnderPrecisionRecallCurve:P2}");
            frmMain.Log($"*    F1Score:  {metrics.F1Score:P2}");
            frmMain.Log($"*    PositivePrecision:  {metrics.PositivePrecision:#.##}");
            frmMain.Log($"*    PositiveRecall:  {metrics.PositiveRecall:#.##}");
            frmMain.Log($"*    NegativePrecision:  {metrics.NegativePrecision:#.##}");
            frmMain.Log($"*    NegativeRecall:  {metrics.NegativeRecall:P2}");
            frmMain.Log($"************************************************************");
        }

        /// <summary>
        /// The 0.## format keeps a leading zero, so 0.5 prints as 0.5. The #.## format prints 0.5
        /// as .5 and prints zero as an empty string.
        /// </summary>
        public static void PrintRegressionMetrics(string name, RegressionMetrics metrics)
        {
            frmMain.Log($"*************************************************");
            frmMain.Log($"*       Metrics for {name} regression model      ");
            frmMain.Log($"*------------------------------------------------");
            frmMain.Log($"*       LossFn:        {metrics.LossFunction:0.##}");
            frmMain.Log($"*       R2 Score:      {metrics.RSquared:0.##}");
            frmMain.Log($"*       Absolute loss: {metrics.MeanAbsoluteError:#.##}");
            frmMain.Log($"*       Squared loss:  {metrics.MeanSquaredError:#.##}");
            frmMain.Log($"*       RMS loss:      {metrics.RootMeanSquaredError:#.##}");
            frmMain.Log($"*************************************************");
        }

        /// <summary>
        /// These widths match the binary PrintIterationMetrics overload: iteration and trainer are
        /// left-aligned in 4 and 35 characters, and the remaining columns are right-aligned in 8 or
        /// 9.
        /// </summary>
        public static void PrintBinaryClassificationMetricsHeader()
            => frmMain.Log($"{"",-4} {"Trainer",-35} {"Accuracy",9} {"AUC",8} {"AUPRC",8} {"F1-score",9} {"Duration",9}");

        /// <summary>
        /// These widths match the regression PrintIterationMetrics overload, with 13 and 12
        /// characters for the two loss columns.
        /// </summary>
        public static void PrintRegressionMetricsHeader()
            => frmMain.Log($"{"",-4} {"Trainer",-35} {"RSquared",8} {"Absolute-loss",13} {"Squared-loss",12} {"RMS-loss",8} {"Duration",9}");

        /// <summary>
        /// A null metrics object prints NaN in each column instead of throwing. A null runtime
        /// prints as nine blank characters.
        /// </summary>
        public static void PrintIterationMetrics(int iteration, string trainerName, BinaryClassificationMetrics metrics, double? runtimeInSeconds)
            => frmMain.Log($"{iteration,-4} {trainerName,-35} {metrics?.Accuracy ?? double.NaN,9:F4} {metrics?.AreaUnderRocCurve ?? double.NaN,8:F4} {metrics?.AreaUnderPrecisionRecallCurve ?? double.NaN,8:F4} {metrics?.F1Score ?? double.NaN,9:F4} {runtimeInSeconds,9:F1}");

        /// <summary>
        /// R squared shows four decimals and the three losses show two.
        /// </summary>
        public static void PrintIterationMetrics(int iteration, string trainerName, RegressionMetrics metrics, double? runtimeInSeconds)
            => frmMain.Log($"{iteration,-4} {trainerName,-35} {metrics?.RSquared ?? double.NaN,8:F4} {metrics?.MeanAbsoluteError ?? double.NaN,13:F2} {metrics?.MeanSquaredError ?? double.NaN,12:F2} {metrics?.RootMeanSquaredError ?? double.NaN,8:F2} {runtimeInSeconds,9:F1}");

        /// <summary>
        /// Only the exception message is logged; the stack trace and any inner exceptions are not.
        /// </summary>
        public static void PrintIterationException(Exception ex)
            => frmMain.Log($"Exception during AutoML iteration: {ex.Message}");
    }
}
