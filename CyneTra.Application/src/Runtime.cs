using System;
using CyneTra.Core.Info;

namespace CyneTra.Application
{
    /// <summary>
    /// Progress and cancellation of a run shown through a ProgressStatusInfo (its background worker).
    /// </summary>
    internal static class Runtime
    {
        /// <summary>Throws OperationCanceledException once the worker has been asked to stop.</summary>
        public static void CheckIfCancellationPending(ProgressStatusInfo progress)
        {
            if (progress?.Worker == null || !progress.Worker.CancellationPending) return;
            progress.Canceled = true;
            if (progress.WorkEventArgs != null) progress.WorkEventArgs.Cancel = true;
            throw new OperationCanceledException();
        }

        /// <summary>Shows the message and the percentage done.</summary>
        public static void PublishProgress(ProgressStatusInfo progress, int percentage, int totalCount, string message)
        {
            if (progress == null) return;
            progress.Message = message;
            progress.HighestPercentageReached = percentage;
            progress.Worker?.ReportProgress(percentage);
        }
    }
}
