/*
 * Feeds each finished regression AutoML run to ConsoleHelper. The column header is printed before
 * the first result, and each run then prints a metrics row or an exception line.
 */
using System;
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;

namespace Common
{
    /// <summary>
    /// Logs each run of a regression AutoML experiment as it finishes.
    /// </summary>
    public class RegressionExperimentProgressHandler : IProgress<RunDetail<RegressionMetrics>>
    {
        /// <summary>
        /// Counts the runs reported so far. It is never reset, so reusing one instance across
        /// experiments continues the numbering.
        /// </summary>
        int _iterationIndex;

        public void Report(RunDetail<RegressionMetrics> iterationResult)
        {
            // The first call sees 0 and prints the header. The increment has already happened, so
            // that row shows 1.
            if (_iterationIndex++ == 0)
                ConsoleHelper.PrintRegressionMetricsHeader();

            if (iterationResult.Exception != null)
                ConsoleHelper.PrintIterationException(iterationResult.Exception);
            else
                ConsoleHelper.PrintIterationMetrics(_iterationIndex, iterationResult.TrainerName, iterationResult.ValidationMetrics, iterationResult.RuntimeInSeconds);
        }
    }
}
