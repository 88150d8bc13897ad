using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Cryptography;
using AquaTwinAPI.ApiSurface.Authorization;
using CyneTra.ArcGISProUI.Mcp;
using CyneTra.AssetModule.Scripts;
using CyveVel.Agent.Contracts;

namespace CyneTra.ArcGISProUI.Python;

/// <summary>
/// Opens the Python Scripting API for one script run: a private pipe that only ArcGIS Pro's own
/// Python may use, served until the run stops, on the composition the attachment holds.
/// </summary>
internal static class AquaTwinPythonRunFactory
{
    private const string PipePrefix = "AquaTwin.Api.";

    /// <summary>
    /// The attachment is released when the run's pipe closes, or at once when the run cannot start.
    /// </summary>
    internal static ScriptApiRunBinding Start(
        string runId,
        SharedApplicationLifetime<ArcGisAquaTwinApplicationComposition>.Attachment attachment,
        AquaTwinApplicationPorts ports,
        IExecutionContextAuthority executionContext,
        Func<bool> isAdmissionOpen,
        AquaTwinPythonRunRegistry runs,
        Process process,
        PythonRequestReceipts receipts)
    {
        ArgumentNullException.ThrowIfNull(attachment);
        try
        {
            if (ports.Actions is null)
                throw new InvalidOperationException("The application host has no action port for script runs.");
            if (executionContext is not IPythonRunScopeAuthority authority)
                throw new InvalidOperationException("The application host cannot capture a Python run scope.");
            Func<bool>? isContextCurrent = authority.CapturePythonRunScope(out ExecutionContextSnapshot snapshot);
            if (isContextCurrent is null)
                throw new InvalidOperationException("A Python run needs an open AquaTwin project.");

            string pipeName = PipePrefix + Guid.NewGuid().ToString("N");
            string generation = receipts.Generation;
            string nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            string callerId = "python-script:" + runId;
            var peer = new AquaTwinPythonPipePeer(process);
            var runReceipts = receipts.RegisterRun(runId, callerId, snapshot.Stamp);
            var stop = new CancellationTokenSource();
            var binding = new AquaTwinPythonRunBinding(runId, generation, nonce, callerId,
                () => !stop.IsCancellationRequested, isAdmissionOpen, isContextCurrent);
            var actions = new AquaTwinPythonActionSession(ports.Actions, runReceipts,
                ScriptRunCoordinator.Instance.CreateExecutionScope(runId));
            var host = new AquaTwinPythonPipeHost(ports, binding, peer, actions, runReceipts);

            Task completion = ServeAsync(host, pipeName, stop, attachment);
            runs.Register(runId, stop.Cancel, completion);
            return new ScriptApiRunBinding(runId, pipeName, generation, nonce,
                controlPipe => peer.IsAuthorized(controlPipe), stop.Cancel, completion);
        }
        catch
        {
            attachment.Dispose();
            throw;
        }
    }

    /// <summary>A stop request ends the run normally; the attachment is released either way.</summary>
    private static async Task ServeAsync(AquaTwinPythonPipeHost host, string pipeName,
        CancellationTokenSource stop, IDisposable attachment)
    {
        try
        {
            await host.ServeAsync(pipeName, stop.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
        }
        finally
        {
            attachment.Dispose();
        }
    }
}
