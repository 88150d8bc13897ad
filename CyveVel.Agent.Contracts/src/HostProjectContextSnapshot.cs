/*
 * Immutable view of the host's current project, built only through two factories. ProjectReady
 * sets Ready and leaves Reason null. ProjectNotReady requires a non-blank reason and drops
 * scenario and asset category. The private constructor trims every text field and turns blank ones
 * into null.
 */
using System;

namespace CyveVel.Agent.Contracts;

public sealed class HostProjectContextSnapshot
{
    HostProjectContextSnapshot(
        bool ready,
        string? projectName,
        string? activeScenario,
        string? assetCategory,
        string? reason)
    {
        Ready = ready;
        ProjectName = NormalizeOptional(projectName);
        ActiveScenario = NormalizeOptional(activeScenario);
        AssetCategory = NormalizeOptional(assetCategory);
        Reason = NormalizeOptional(reason);
    }

    public bool Ready { get; }

    public string? ProjectName { get; }

    public string? ActiveScenario { get; }

    public string? AssetCategory { get; }

    public string? Reason { get; }

    /// <summary>
    /// projectName is not checked here, so a blank name yields a ready snapshot whose ProjectName
    /// is null.
    /// </summary>
    public static HostProjectContextSnapshot ProjectReady(
        string projectName,
        string? activeScenario,
        string? assetCategory) =>
        new(true, projectName, activeScenario, assetCategory, null);

    public static HostProjectContextSnapshot ProjectNotReady(
        string reason,
        string? projectName = null)
    {
        // The reason is checked before construction because normalization would otherwise turn a
        // whitespace reason into null, leaving a not-ready snapshot with no reason.
        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new ArgumentException(
                "A not-ready project context requires a reason.",
                nameof(reason));
        }

        return new HostProjectContextSnapshot(
            false, projectName, null, null, reason);
    }

    private static string? NormalizeOptional(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
