/*
 * Feeds each finished binary-classification AutoML run to ConsoleHelper. The column header is
 * printed once, ahead of the first run, and each run then prints one metrics row or one exception
 * line.
 */
using System;
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;

namespace Common
{
    /// <summary>
    /// Logs each run of a binary-classification AutoML experiment as it finishes.
    /// </summary>
    public class BinaryExperimentProgressHandler : IProgress<RunDetail<BinaryClassificationMetrics>>
    {
        /// <summary>
        /// Counts the runs reported so far. It starts at 0 and is never reset, so one instance
        /// serves one experiment.
        /// </summary>
        int _iterationIndex;

        public void Report(RunDetail<BinaryClassificationMetrics> iterationResult)
        {
            // The post-increment means the first call sees 0 and prints the header. The row then
            // shows 1, so rows are numbered from 1.
            if (_iterationIndex++ == 0)
                ConsoleHelper.PrintBinaryClassificationMetricsHeader();

            // A failed run prints only its exception message; no metrics row is printed for it.
            if (iterationResult.Exception != null)
                ConsoleHelper.PrintIterationException(iterationResult.Exception);
            else
                ConsoleHelper.PrintIterationMetrics(_iterationIndex, iterationResult.TrainerName, iterationResult.ValidationMetrics, iterationResult.RuntimeInSeconds);
        }
    }
}
