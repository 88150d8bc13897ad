/*
 * Builds a project status document from a host project context snapshot, the host identity given
 * at construction, and the configured automation mode, then serializes it without input
 * descriptions. The snapshot comes from the injected port, and a null snapshot is treated as an
 * error. Cancellation is checked before and after awaiting the port.
 */
using CyveVel.Agent.Contracts;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;

namespace AquaTwinAPI.ApiSurface.AiAccess;

public sealed class ProjectStatusApplicationPort : IProjectStatusApplicationPort
{
    private readonly IHostProjectContextPort _hostProjectContext;
    private readonly string _hostKind;
    private readonly string _hostDisplayName;
    private readonly AccessOptions _accessOptions;

    public ProjectStatusApplicationPort(
        IHostProjectContextPort hostProjectContext,
        string hostKind,
        string hostDisplayName,
        AccessOptions accessOptions)
    {
        _hostProjectContext = hostProjectContext ?? throw new ArgumentNullException(nameof(hostProjectContext));
        if (string.IsNullOrWhiteSpace(hostKind)) throw new ArgumentException("Host kind is required.", nameof(hostKind));
        if (string.IsNullOrWhiteSpace(hostDisplayName)) throw new ArgumentException("Host display name is required.", nameof(hostDisplayName));
        _hostKind = hostKind.Trim();
        _hostDisplayName = hostDisplayName.Trim();
        _accessOptions = accessOptions ?? throw new ArgumentNullException(nameof(accessOptions));
    }

    public async ValueTask<ApplicationJsonResult> GetCurrentProjectStatusAsync(ApplicationCallContext context, CancellationToken cancellationToken)
    {
        ApplicationJsonSerialization.ValidateContext(context);
        cancellationToken.ThrowIfCancellationRequested();
        // ConfigureAwait(false) lets the continuation run without the captured context. The null
        // check turns a missing snapshot into InvalidOperationException instead of a later null
        // dereference.
        HostProjectContextSnapshot context0 = await _hostProjectContext
            .GetCurrentProjectContextAsync(context, cancellationToken)
            .ConfigureAwait(false)
            ?? throw new InvalidOperationException("Host project context port returned null.");
        // A cancellation requested while the port was running stops the document from being built.
        cancellationToken.ThrowIfCancellationRequested();

        // Ready decides which fields are kept. When ready, scenario and asset category are copied
        // and Reason is null. When not ready, both are null and Reason carries the snapshot's
        // reason. ProjectName is copied in both cases.
        ProjectStatusDocument status = new()
        {
            SchemaVersion = "2026-10-29",
            Ready = context0.Ready,
            HostKind = _hostKind,
            Host = _hostDisplayName,
            ProjectName = context0.ProjectName,
            ActiveScenario = context0.Ready ? context0.ActiveScenario : null,
            AssetCategory = context0.Ready ? context0.AssetCategory : null,
            Reason = context0.Ready ? null : context0.Reason,
            Permission = (_accessOptions.AutomationMode switch
            {
                AiAutomationMode.ReadOnly => "Read only",
                AiAutomationMode.Assisted => "Ask before changes",
                AiAutomationMode.FullAccess => "Full access",
                AiAutomationMode.Off => "Off",
                _ => "Unavailable"
            })
        };
        return ApplicationJsonSerialization.Serialize(status, includeInputDescriptions: false);
    }
}
