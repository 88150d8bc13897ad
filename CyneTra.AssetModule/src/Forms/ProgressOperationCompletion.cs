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
        /// <summary>
        /// Throws when the operation did not complete: a cancel as ProgressOperationCancelledException, a
        /// failure as ProgressOperationFailedException carrying the original error.
        /// </summary>
        public void ThrowIfNotSuccessful()
        {
            if (Outcome == ProgressOperationOutcome.Cancelled) throw new ProgressOperationCancelledException(Message);
            if (Outcome == ProgressOperationOutcome.Failed) throw new ProgressOperationFailedException(Message, Exception);
        }

        public static ProgressOperationCompletion Failed(string message, Exception exception = null) => new(ProgressOperationOutcome.Failed, message ?? exception?.Message, exception);
    }

    /// <summary>A progress-form operation that the user or its caller cancelled.</summary>
    public sealed class ProgressOperationCancelledException : OperationCanceledException
    {
        public ProgressOperationCancelledException(string message) : base(message) { }
    }

    /// <summary>A progress-form operation that failed; InnerException is its error, when it had one.</summary>
    public sealed class ProgressOperationFailedException : InvalidOperationException
    {
        public ProgressOperationFailedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
