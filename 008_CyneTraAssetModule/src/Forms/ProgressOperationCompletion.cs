#nullable disable
using System;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The end of one progress-form operation: its outcome, the message to show, and the error
    /// when it failed on an exception.
    /// </summary>
    public sealed class ProgressOperationCompletion
    {
        public ProgressOperationOutcome Outcome { get; }
        public string Message { get; }
        public Exception Exception { get; }

        private ProgressOperationCompletion(ProgressOperationOutcome outcome, string message, Exception exception)
        {
            Outcome = outcome;
            Message = message ?? "";
            Exception = exception;
        }

        public static ProgressOperationCompletion Completed(string message = null) => new(ProgressOperationOutcome.Completed, message, null);
        public static ProgressOperationCompletion Cancelled(string message = null) => new(ProgressOperationOutcome.Cancelled, message, null);
        public static ProgressOperationCompletion Failed(string message, Exception exception = null) => new(ProgressOperationOutcome.Failed, message ?? exception?.Message, exception);
    }
}
