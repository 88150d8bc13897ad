/*
 * Defines the string statuses an execution approval moves through and classifies which of them are
 * final.
 */
using System;

namespace AquaTwinAPI.ApiSurface.Authorization;

public static class ExecutionApprovalStatus
{
    public const string WaitingForUserApproval = "waitingForUserApproval";
    public const string WaitingForExecution = "waitingForExecution";
    public const string Executing = "executing";
    public const string Completed = "completed";
    public const string Denied = "denied";
    public const string Failed = "failed";
    public const string Cancelled = "cancelled";
    public const string Expired = "expired";

    /// <summary>
    /// Returns true only for an exact, case-sensitive ordinal match of one of the five end states;
    /// "Completed" or null returns false, and the waiting and executing states stay non-terminal.
    /// </summary>
    public static bool IsTerminal(string status)
    {
        return string.Equals(status, Completed, StringComparison.Ordinal)
               || string.Equals(status, Denied, StringComparison.Ordinal)
               || string.Equals(status, Failed, StringComparison.Ordinal)
               || string.Equals(status, Cancelled, StringComparison.Ordinal)
               || string.Equals(status, Expired, StringComparison.Ordinal);
    }
}
