using System.Collections.Generic;

namespace CyneTra.Application.Scripts;

/// <summary>Final authority result for removing a user script.</summary>
public sealed record ScriptDeletionReport(
    bool Completed,
    long RemovedEntryCount,
    long? RemainingEntryCount,
    bool RemainingCountComplete,
    IReadOnlyList<string> RemovedPaths,
    IReadOnlyList<string> RemainingPaths,
    bool PathsTruncated,
    string RemainingLocationKind,
    string? RecoveryRelativePath);
