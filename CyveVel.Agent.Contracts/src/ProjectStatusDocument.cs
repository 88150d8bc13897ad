/*
 * Init-only data shape for project status. SchemaVersion defaults to CurrentSchemaVersion and the
 * three host strings default to empty. The optional project fields and Reason mirror those on
 * HostProjectContextSnapshot.
 */
namespace CyveVel.Agent.Contracts;

public sealed class ProjectStatusDocument
{
    public const string CurrentSchemaVersion = "2026-10-29";

    public string SchemaVersion { get; init; } = CurrentSchemaVersion;

    public string HostKind { get; init; } = string.Empty;

    public string Host { get; init; } = string.Empty;

    public string Permission { get; init; } = string.Empty;

    public bool Ready { get; init; }

    public string? ProjectName { get; init; }

    public string? ActiveScenario { get; init; }

    public string? AssetCategory { get; init; }

    public string? Reason { get; init; }
}
