/*
 * Reports whether the open ArcGIS Pro project is the one the loaded project services belong to,
 * and which scenario and asset category are active. GetCurrentProjectContextAsync queues
 * CaptureHostState onto the ArcGIS Pro main CIM thread through QueuedTask.Run, and that method
 * copies raw values into a HostStateSnapshot. BuildContext then turns the snapshot into a ready or
 * not-ready result off that thread. Diagnostic markers are written before, during and after the
 * queued capture under the call's correlation id.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using CyneTra.ArcGISProUI.Python;
using CyveVel.Agent.Contracts;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Captures AquaTwin-owned ArcGIS Pro state on the ArcGIS Pro worker thread.
/// </summary>
internal sealed class ArcGisProjectContextPort : IHostProjectContextPort
{
    /// <summary>
    /// Cancellation is checked before queuing and again after the capture returns. The token is not
    /// passed to QueuedTask.Run, so a capture that is already queued runs to completion. A capture
    /// error is logged and rethrown unchanged.
    /// </summary>
    public async ValueTask<HostProjectContextSnapshot> GetCurrentProjectContextAsync(
        ApplicationCallContext context,
        CancellationToken cancellationToken)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        cancellationToken.ThrowIfCancellationRequested();
        AquaTwinPythonDiagnostics.Write("project_status", context.CorrelationId, "mct_queue_begin");
        HostStateSnapshot snapshot;
        try
        {
            // ConfigureAwait(false) lets BuildContext continue on any thread, which works because
            // it reads only the plain snapshot.
            snapshot = await QueuedTask.Run(() => CaptureHostState(context.CorrelationId)).ConfigureAwait(false);
        }
        catch (Exception error)
        {
            AquaTwinPythonDiagnostics.Write("project_status", context.CorrelationId, "mct_queue_error", error);
            throw;
        }

        AquaTwinPythonDiagnostics.Write("project_status", context.CorrelationId, "mct_result_received");
        cancellationToken.ThrowIfCancellationRequested();
        return BuildContext(snapshot);
    }

    private static HostProjectContextSnapshot BuildContext(HostStateSnapshot snapshot)
    {
        var projectPath = NormalizeHostPath(snapshot.ProjectPath);
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            return HostProjectContextSnapshot.ProjectNotReady("No ArcGIS Pro project is open.");
        }

        var projectName = Path.GetFileNameWithoutExtension(projectPath);
        var projectDirectory = Path.GetDirectoryName(projectPath) ?? string.Empty;
        // The ownership key is the project path without its extension: C:\Work\Site.aprx gives
        // C:\Work\Site, which must equal the loaded project key, ignoring case.
        var expectedProjectKey = NormalizeHostPath(Path.Combine(projectDirectory, projectName));
        var loadedProjectKey = NormalizeHostPath(snapshot.LoadedProjectKey);
        if (string.IsNullOrWhiteSpace(loadedProjectKey)
            || !string.Equals(loadedProjectKey, expectedProjectKey, StringComparison.OrdinalIgnoreCase))
        {
            return HostProjectContextSnapshot.ProjectNotReady(
                "The loaded AquaTwin services do not own the current ArcGIS Pro project.",
                projectName);
        }

        if (!snapshot.HasAssetRegistration)
        {
            return HostProjectContextSnapshot.ProjectNotReady(
                "AquaTwin project services are not ready for the current ArcGIS Pro project.",
                projectName);
        }

        // A blank scenario is reported as "Base", the same default the model runner uses.
        var scenarioName = string.IsNullOrWhiteSpace(snapshot.ActiveScenario)
            ? "Base"
            : snapshot.ActiveScenario!;
        return HostProjectContextSnapshot.ProjectReady(
            projectName,
            scenarioName,
            snapshot.AssetCategory);
    }

    /// <summary>
    /// Runs on the ArcGIS Pro worker thread. No
    /// WPF, dispatcher-bound object, or UI property may be touched here.
    /// </summary>
    private static HostStateSnapshot CaptureHostState(string correlationId)
    {
        AquaTwinPythonDiagnostics.WriteMct("project_status", correlationId, "mct_begin");
        try
        {
            var registration = CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo;
            // Registration is read once, so the presence flag, scenario and category all describe
            // the same object. Only strings and a bool leave this thread.
            var snapshot = new HostStateSnapshot(
                Project.Current?.URI,
                CyneTra.Application.ProjectService.GetInstance()?.ProjectInfo?.ProjectKey,
                registration is not null,
                registration?.ActiveScenario,
                registration?.AssetCategory.ToString());
            AquaTwinPythonDiagnostics.WriteMct("project_status", correlationId, "mct_complete");
            return snapshot;
        }
        catch (Exception error)
        {
            AquaTwinPythonDiagnostics.WriteMct("project_status", correlationId, "mct_error", error);
            throw;
        }
    }

    private static string NormalizeHostPath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return string.Empty;
        }

        var normalized = path!.Trim();
        // Maps a backup copy back onto its project: C:\Work\.backups\Site.aprx loses the nine
        // characters of "\.backups" and becomes C:\Work\Site.aprx. A match at index 0 is left
        // alone. Trailing separators are trimmed so that keys compare equal with or without them.
        var backupDirectoryIndex = normalized.IndexOf(
            Path.DirectorySeparatorChar + ".backups",
            StringComparison.OrdinalIgnoreCase);
        if (backupDirectoryIndex > 0)
        {
            normalized = normalized.Remove(backupDirectoryIndex, ".backups".Length + 1);
        }

        return normalized.TrimEnd(
            Path.DirectorySeparatorChar,
            Path.AltDirectorySeparatorChar);
    }

    /// <summary>
    /// An immutable carrier, so no live service or project object passes from the worker thread to
    /// the caller.
    /// </summary>
    private sealed class HostStateSnapshot
    {
        internal HostStateSnapshot(
            string? projectPath,
            string? loadedProjectKey,
            bool hasAssetRegistration,
            string? activeScenario,
            string? assetCategory)
        {
            ProjectPath = projectPath;
            LoadedProjectKey = loadedProjectKey;
            HasAssetRegistration = hasAssetRegistration;
            ActiveScenario = activeScenario;
            AssetCategory = assetCategory;
        }

        internal string? ProjectPath { get; }

        internal string? LoadedProjectKey { get; }

        internal bool HasAssetRegistration { get; }

        internal string? ActiveScenario { get; }

        internal string? AssetCategory { get; }
    }
}
