/*
 * Reports a failed valve criticality run with a reason code beside the message, and can be caught
 * as InvalidOperationException.
 */
namespace CyneTra.ModelModule;

/// <summary>Exception for valve criticality execution failures.</summary>
public sealed class ValveCriticalityExecutionException : InvalidOperationException
{
    public ValveCriticalityExecutionException(string reasonCode, string message)
        : base(message) => ReasonCode = reasonCode;

    public string ReasonCode { get; }
}
