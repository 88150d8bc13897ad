/*
 * Publishes a process-level environment descriptor and a setup-script path so notebook Python code
 * reading this process's environment can reach the direct protocol, and supplies that protocol's
 * Probe and Execute callbacks. Start requires both scripts beside the assembly and hashes the
 * bridge script. It creates the protocol once, sets the enabled flag, writes both variables and
 * queues preparation on the UI dispatcher. Stop clears the flag and variables; Start calls it
 * first and again on failure. Probe and Execute reject calls while disabled or when no composition
 * lease is available, throwing NotebookDirectException with a code and "not_submitted".
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows.Threading;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyveVel.Agent.Contracts;
using CyneTra.ArcGISProUI.Mcp;

namespace CyneTra.ArcGISProUI.Python;

internal static class AquaTwinPythonDirectHost
{
    internal const string DescriptorVariable = "AQUATWIN_NOTEBOOK_DIRECT_V1";
    private const string SetupVariable = "AQUATWIN_NOTEBOOK_SETUP_V1";
    private static readonly Process CurrentProcess = Process.GetCurrentProcess();
    private static readonly string Version = Assembly.GetExecutingAssembly()
        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "unknown";
    private static AquaTwinPythonDirectProtocol? _protocol;
    /// <summary>
    /// Enabled flag (0 or 1), read and written with Volatile from any thread and checked by
    /// PrepareOnUi, Probe and Execute.
    /// </summary>
    private static int _enabled;

    internal static void Start()
    {
        // Clears any earlier descriptor, so a failed or partial restart leaves nothing advertised.
        Stop();
        try
        {
            var module = Path.GetDirectoryName(typeof(AquaTwinPythonDirectHost).Assembly.Location)!;
            var pythonDirectory = Path.Combine(module, "Python");
            var bridgePath = Path.Combine(pythonDirectory, "aquatwin", "_direct.py");
            var setupPath = Path.Combine(pythonDirectory, "AquaTwinNotebookSetup.py");
            if (!File.Exists(bridgePath) || !File.Exists(setupPath))
                return;
            var bridgeHash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(bridgePath)));
            // The ??= keeps the first protocol, with its address and nonce of 32 random bytes (64
            // hex characters), across Stop/Start cycles. Only the flag and the variables are
            // reset.
            _protocol ??= new AquaTwinPythonDirectProtocol(
                Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
                Probe,
                Execute);
            // The flag is set before the descriptor is published, so a caller that finds the
            // descriptor is not rejected by EnsureEnabled.
            Volatile.Write(ref _enabled, 1);
            // The pid combined with the process start time in UTC ticks identifies this process
            // instance, and the protocol address is written as uppercase hex.
            Environment.SetEnvironmentVariable(DescriptorVariable, JsonSerializer.Serialize(new
            {
                version = 1,
                pid = CurrentProcess.Id,
                processStartTicks = CurrentProcess.StartTime.ToUniversalTime().Ticks,
                address = ((long)_protocol.Address).ToString("X"),
                nonce = _protocol.Nonce,
                runtimeVersion = Version,
                bridgeHash
            }), EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable(SetupVariable, setupPath, EnvironmentVariableTarget.Process);
            PrepareOnUi();
        }
        catch (Exception error)
        {
            // Removes whatever was published before the failure and logs it under a fresh 32-hex
            // correlation id that passes the diagnostics filter.
            Stop();
            AquaTwinPythonDiagnostics.Write("bootstrap", Guid.NewGuid().ToString("N"), "direct_start_error", error);
        }
    }

    internal static void Stop()
    {
        Volatile.Write(ref _enabled, 0);
        try
        {
            Environment.SetEnvironmentVariable(DescriptorVariable, null, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable(SetupVariable, null, EnvironmentVariableTarget.Process);
        }
        catch (Exception)
        {
        }
    }

    internal static void PrepareOnUi()
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.HasShutdownStarted || Volatile.Read(ref _enabled) == 0)
            return;
        // Queued fire-and-forget at ApplicationIdle priority. The flag is checked again inside the
        // callback because Stop may run before the dispatcher gets to it.
        _ = dispatcher.BeginInvoke(new Action(() =>
        {
            try
            {
                if (Volatile.Read(ref _enabled) != 0)
                    ArcGisAquaTwinApplicationComposition.PrepareNotebookDirect();
            }
            catch (Exception error)
            {
                AquaTwinPythonDiagnostics.Write(
                    "bootstrap", Guid.NewGuid().ToString("N"), "direct_prepare_error", error);
            }
        }), DispatcherPriority.ApplicationIdle);
    }

    private static NotebookDirectProbe Probe()
    {
        EnsureEnabled();
        var nativeThreadId = GetCurrentThreadId();
        var onWorker = QueuedTask.OnWorker;
        var nestedInline = false;
        // On the worker, a nested QueuedTask.Run counts as inline only if it has already completed
        // on the same native thread and still reports OnWorker. Result is read only after
        // IsCompletedSuccessfully, so this never blocks.
        if (onWorker)
        {
            var nested = QueuedTask.Run(() => (GetCurrentThreadId(), QueuedTask.OnWorker));
            nestedInline = nested.IsCompletedSuccessfully
                && nested.Result.Item1 == nativeThreadId
                && nested.Result.Item2;
        }
        // No lease, or an empty generation, means the composition is not prepared; both cases end
        // as host_unavailable.
        using var lease = ArcGisAquaTwinApplicationComposition.Host.TryAcquireExisting();
        var generation = lease?.Composition.NotebookDirectGeneration ?? "";
        if (generation.Length == 0)
            throw new NotebookDirectException("host_unavailable", "The direct notebook host is not ready. Activate the project map, then run setup again.", "not_submitted");
        // The lease is known to be non-null here because a non-empty generation could only come
        // from it.
        return new NotebookDirectProbe(
            CurrentProcess.Id,
            nativeThreadId,
            onWorker,
            nestedInline,
            generation,
            Version)
        {
            RequestSequence = lease!.Composition.NotebookDirectSequence
        };
    }

    private static NotebookDirectResult Execute(NotebookDirectRequest request, CancellationToken token)
    {
        EnsureEnabled();
        using var lease = ArcGisAquaTwinApplicationComposition.Host.TryAcquireExisting();
        // Unlike Probe, a missing lease is reported as host_busy.
        if (lease is null)
            throw new NotebookDirectException("host_busy", "The application host is not ready for a direct call.", "not_submitted");
        // The begin and end records bracket the call, and finally ensures the end record is
        // written even if ExecuteNotebookDirect throws. Both are dropped unless the operation is
        // allow-listed and RequestId is 32 lowercase hex.
        AquaTwinPythonDiagnostics.WriteMct(request.Operation, request.RequestId, "direct_host_begin");
        try
        {
            return lease.Composition.ExecuteNotebookDirect(request, token);
        }
        finally
        {
            AquaTwinPythonDiagnostics.WriteMct(request.Operation, request.RequestId, "direct_host_end");
        }
    }

    private static void EnsureEnabled()
    {
        // Every callback passes this gate first: a disabled host or a host in transition yields
        // host_unavailable before any lease is taken.
        if (Volatile.Read(ref _enabled) == 0 || MainModule.IsApplicationHostTransitioning)
            throw new NotebookDirectException("host_unavailable", "The application host is closing or changing project.", "not_submitted");
    }

    [DllImport("kernel32.dll")]
    private static extern uint GetCurrentThreadId();
}

internal sealed record NotebookDirectProbe(
    int Pid,
    uint NativeThreadId,
    bool OnWorker,
    bool NestedInline,
    string Generation,
    string AssemblyVersion)
{
    internal long RequestSequence { get; init; }
}

internal sealed record NotebookDirectRequest(
    string RequestId,
    string Operation,
    string Generation,
    string CapabilityId,
    string HostKind,
    ApplicationJsonPayload Arguments,
    int TimeoutMilliseconds)
{
    internal CapabilityDiscoveryCommand? Discovery { get; init; }
    internal string? ConfirmationToken { get; init; }
    internal string? ActionId { get; init; }
    internal string? InteractionId { get; init; }
    internal string? ElementId { get; init; }
    internal string? TargetRequestId { get; init; }
    internal long Sequence { get; init; }
}

internal sealed class NotebookDirectResult
{
    internal NotebookDirectResult(byte[] json) : this(new ApplicationJsonResult(json), null)
    {
    }

    internal NotebookDirectResult(ApplicationJsonResult json, ApplicationImageAttachment? image = null)
    {
        Json = json;
        Image = image;
    }
    /// <summary>
    /// IsPending is the only member settable after construction; the JSON and image are fixed by
    /// the constructor.
    /// </summary>
    internal bool IsPending { get; set; }
    internal bool IsContent { get; init; }
    internal ApplicationJsonResult Json { get; }
    internal ApplicationImageAttachment? Image { get; }
}

internal sealed class NotebookDirectException : Exception
{
    /// <summary>
    /// Code is the machine-readable reason, and Outcome carries the third argument. Every throw in
    /// these files leaves it at "not_submitted".
    /// </summary>
    internal NotebookDirectException(string code, string message, string implementationStarted = "not_submitted") : base(message)
    {
        Code = code;
        Outcome = implementationStarted;
    }

    internal string Code { get; }
    internal string Outcome { get; }
}
