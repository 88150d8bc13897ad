/*
 * Declares a valve criticality action runner that previews and runs with a job context, and has
 * separate status and cancel calls. The file also holds the option and result strings for twin set
 * operations: operations, create modes, existing-target policies, merge effects and result
 * statuses.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Model;

public interface IValveCriticalityActionRunner
{
    ActionResult Preview(ValveCriticalityActionRequest request);

    ActionResult Run(
        ValveCriticalityActionRequest request,
        ValveCriticalityActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart,
        ActionJobContext jobContext);

    ActionResult GetStatus(ActionStatusRequest request);

    ActionResult Cancel(ActionCancelRequest request);
}

/// <summary>
/// These four operation names sit alongside ITwinSetsActionRunner's request types in the same
/// namespace.
/// </summary>
public static class TwinSetsOperations
{
    public const string Create = "create";
    public const string Clone = "clone";
    public const string Merge = "merge";
    public const string Delete = "delete";
}

/// <summary>
/// Create modes: one asset type, global, or a selection that spans several types.
/// </summary>
public static class TwinSetsCreateModes
{
    public const string SingleType = "singleType";
    public const string Global = "global";
    public const string SelectionAcrossTypes = "selectionAcrossTypes";
}

/// <summary>
/// When a target already exists, the operation either fails or overwrites it.
/// </summary>
public static class TwinSetsExistingTargetPolicies
{
    public const string Fail = "fail";
    public const string Overwrite = "overwrite";
}

/// <summary>
/// These labels describe the effect of a merge; each is only a string, and nothing here acts on it.
/// </summary>
public static class TwinSetsMergeEffects
{
    public const string DestructiveLegacyMerge = "destructiveLegacyMerge";
    public const string ApparentSuccessNoOp = "apparentSuccessNoOp";
    public const string SourceWinsDestinationMerge = "sourceWinsDestinationMerge";
}

/// <summary>
/// Unknown is its own status, separate from failed, for results whose outcome is not settled as
/// complete, partial or failed.
/// </summary>
public static class TwinSetsResultStatuses
{
    public const string Complete = "complete";
    public const string Partial = "partial";
    public const string Failed = "failed";
    public const string Unknown = "unknown";
}
