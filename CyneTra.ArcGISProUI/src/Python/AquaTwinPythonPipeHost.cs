/*
 * Listens on a current-user named pipe and hands each connection whose peer passes the check to an
 * AquaTwinPythonBridge. ServeAsync serves up to four connections at once, one semaphore slot per
 * pipe instance, and keeps track of the running connection tasks. When it exits, it stops the
 * action session and waits for every connection. ServeOnceAsync serves a single connection with a
 * bridge that has no action session or receipts. Each connection gets its own run binding whose
 * peer check tests that pipe again as well as the shared binding.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveVel.Agent.Contracts;

namespace CyneTra.ArcGISProUI.Python;

internal sealed class AquaTwinPythonPipeHost
{
  private readonly IProjectStatusApplicationPort _projectStatus;
  private readonly AquaTwinPythonRunBinding _binding;
  private readonly AquaTwinPythonPipePeer? _expectedPeer;
  private readonly AquaTwinApplicationPorts? _ports;
  private readonly AquaTwinPythonActionSession? _actions;
  private readonly PythonRunReceipts? _receipts;

  /// <summary>
  /// This overload leaves _actions and _receipts null, so only ServeOnceAsync can run; ServeAsync
  /// throws.
  /// </summary>
  internal AquaTwinPythonPipeHost(IProjectStatusApplicationPort projectStatus, AquaTwinPythonRunBinding binding,
    AquaTwinPythonPipePeer? expectedPeer)
  {
    _projectStatus = projectStatus ?? throw new ArgumentNullException(nameof(projectStatus));
    _binding = binding ?? throw new ArgumentNullException(nameof(binding));
    _expectedPeer = expectedPeer;
  }

  internal AquaTwinPythonPipeHost(IProjectStatusApplicationPort projectStatus,
    AquaTwinPythonRunBinding binding, AquaTwinPythonPipePeer? expectedPeer,
    AquaTwinPythonActionSession actions, PythonRunReceipts receipts)
    : this(projectStatus, binding, expectedPeer)
  {
    _actions = actions ?? throw new ArgumentNullException(nameof(actions));
    _receipts = receipts ?? throw new ArgumentNullException(nameof(receipts));
  }

  /// <summary>
  /// A non-null _ports makes connections use the bridge constructor that takes the full port set
  /// instead of project status alone.
  /// </summary>
  internal AquaTwinPythonPipeHost(AquaTwinApplicationPorts ports, AquaTwinPythonRunBinding binding,
    AquaTwinPythonPipePeer? expectedPeer, AquaTwinPythonActionSession actions, PythonRunReceipts receipts)
    : this(ports.ProjectStatus, binding, expectedPeer, actions, receipts)
  {
    _ports = ports;
  }

  /// <summary>
  /// A server pipe that only the current user may open; the framework has no CurrentUserOnly option,
  /// so the pipe's access list says it.
  /// </summary>
  private static NamedPipeServerStream CreateServer(string pipeName, int instances)
  {
    var security = new PipeSecurity();
    security.AddAccessRule(new PipeAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User,
      PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
    return new NamedPipeServerStream(pipeName, PipeDirection.InOut, instances, PipeTransmissionMode.Byte,
      PipeOptions.Asynchronous, 0, 0, security);
  }

  internal async Task ServeAsync(string pipeName, CancellationToken cancellationToken)
  {
    if (_expectedPeer is null || _actions is null || _receipts is null)
      throw new InvalidOperationException("Original peer, action owner and receipts are required before listening.");
    // The same count is passed as the pipe's instance limit, so four slots match four simultaneous
    // pipe instances.
    const int concurrentConnections = 4;
    using var slots = new SemaphoreSlim(concurrentConnections, concurrentConnections);
    object gate = new();
    HashSet<Task> active = [];
    try
    {
      while (true)
      {
        // A slot is taken before a pipe is created and released when its connection ends, so at
        // most four instances exist.
        await slots.WaitAsync(cancellationToken).ConfigureAwait(false);
        NamedPipeServerStream? ownedPipe = null;
        try
        {
          ownedPipe = CreateServer(pipeName, concurrentConnections);
          await ownedPipe.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
          var connectionPipe = ownedPipe;
          var connection = Task.Run(async () =>
          {
            try
            {
              using (connectionPipe)
              {
                // A peer that fails the check is dropped; the using block still disposes the pipe.
                if (!_expectedPeer.IsAuthorized(connectionPipe)) return;
                // The peer delegate re-checks this exact pipe, so authorization is tied to the
                // connection and not only to the run.
                var connectionBinding = new AquaTwinPythonRunBinding(_binding.RunId, _binding.Generation,
                  _binding.Nonce, _binding.CallerId,
                  () => _expectedPeer.IsAuthorized(connectionPipe) && _binding.IsPeerAuthorized(),
                  _binding.IsAdmissionOpen, _binding.IsContextCurrent);
                var connectionBridge = _ports is null
                  ? new AquaTwinPythonBridge(_projectStatus, connectionBinding, _actions, _receipts)
                  : new AquaTwinPythonBridge(_ports, connectionBinding, _actions, _receipts);
                await connectionBridge.ServeAsync(connectionPipe, cancellationToken).ConfigureAwait(false);
              }
            }
            finally { slots.Release(); }
          });
          // Ownership has passed to the connection task; clearing the reference stops the catch
          // from disposing the pipe or releasing its slot a second time.
          ownedPipe = null;
          lock (gate) active.Add(connection);
          // Reading Exception marks a fault as observed, and removing the task keeps active
          // limited to running connections.
          _ = connection.ContinueWith(completed =>
          {
            _ = completed.Exception;
            lock (gate) active.Remove(completed);
          }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }
        catch
        {
          // Cancellation or a failure before handoff releases the slot and disposes the
          // unconnected pipe, then rethrows, which ends the loop.
          if (ownedPipe is not null)
          {
            ownedPipe.Dispose();
            slots.Release();
          }
          throw;
        }
      }
    }
    finally
    {
      // Stopping starts before the connection wait so both run together, and the inner finally
      // still awaits it if the wait throws.
      var stopping = _actions.StopAsync();
      Task[] connections;
      lock (gate) connections = [.. active];
      try
      {
        // ObserveConnection swallows each connection's exception, so this waits for completion
        // without failing on a faulted connection.
        await Task.WhenAll(connections.Select(ObserveConnection)).ConfigureAwait(false);
      }
      finally
      {
        await stopping.ConfigureAwait(false);
      }
    }
  }

  private static async Task ObserveConnection(Task connection)
  {
    try { await connection.ConfigureAwait(false); }
    catch (Exception) { }
  }

  internal async Task ServeOnceAsync(string pipeName, CancellationToken cancellationToken)
  {
    if (_expectedPeer is null) throw new InvalidOperationException("A trusted external process identity is required before listening.");
    cancellationToken.ThrowIfCancellationRequested();
    using var pipe = CreateServer(pipeName, 1);
    await pipe.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
    // Checked again after the wait, because a connection can arrive while cancellation is being
    // requested.
    cancellationToken.ThrowIfCancellationRequested();
    if (!_expectedPeer.IsAuthorized(pipe)) return;
    var binding = new AquaTwinPythonRunBinding(_binding.RunId, _binding.Generation, _binding.Nonce,
      _binding.CallerId, () => _expectedPeer.IsAuthorized(pipe) && _binding.IsPeerAuthorized(),
      _binding.IsAdmissionOpen, _binding.IsContextCurrent);
    // This bridge gets no action session or receipts.
    var bridge = new AquaTwinPythonBridge(_projectStatus, binding);
    await bridge.ServeAsync(pipe, cancellationToken).ConfigureAwait(false);
  }
}
