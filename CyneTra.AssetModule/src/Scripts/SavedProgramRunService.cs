/*
 * Turns a request to run a saved program into a running script in three stages. PrepareSaved
 * requires a JSON object of inputs, reads the saved source, converts each value to a CLR primitive
 * and validates the set against the input contract parsed from that source. The resulting
 * SavedProgramRunPreparation re-checks the project context in Reserve, reserves a run slot and
 * only then claims authorization, yielding a SavedProgramRun. That run leaves its prepared phase
 * exactly once, either through StartAsync, which executes via the coordinator, or through
 * FailBeforeStart or Dispose, which abort the reservation. Domain failures surface as
 * SavedProgramRunException with a reason code and a field path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;

public sealed class SavedProgramRunService
{
    public static SavedProgramRunService Shared { get; } = new(ScriptRunCoordinator.Instance);
    private readonly ScriptRunCoordinator coordinator;
    internal SavedProgramRunService(ScriptRunCoordinator coordinator) => this.coordinator = coordinator;

    public SavedProgramRunPreparation PrepareSaved(ScriptLibrary library,
        ScriptProjectContext context, string programId, JsonElement inputs,
        object? executionScope = null)
    {
        // Null, arrays and scalars are rejected, so even a program without inputs needs an
        // explicit {}.
        if (inputs.ValueKind != JsonValueKind.Object)
            throw new SavedProgramRunException("invalidInputs",
                "Supply an explicit inputs object; use {} when no inputs are needed.", "inputs");
        ScriptResult<ScriptExecutionSource> source = library.ReadForExecution(context, programId);
        if (!source.Succeeded)
            throw new SavedProgramRunException("savedMainUnavailable",
                "The saved root script.py could not be read safely. Check that the program and main file exist, are accessible, and are not locked; then read the program again.", "programId");
        // Ordinal comparison means "a" and "A" are distinct inputs, and duplicates are caught only
        // on an exact match.
        var values = new Dictionary<string, object?>(StringComparer.Ordinal);
        foreach (JsonProperty input in inputs.EnumerateObject())
        {
            string name = DecodeInputName(input);
            // The JSON reader keeps repeated property names, so a second occurrence is rejected
            // here instead of silently overwriting the first.
            if (values.ContainsKey(name))
                throw new SavedProgramRunException("invalidInputs", $"Input '{name}' appears more than once.", $"inputs.{name}");
            // Integers that fit Int64 become long (3 gives 3L); other numbers become double only
            // if finite (3.5 gives 3.5); arrays and objects fall to the throw.
            object? value = input.Value.ValueKind switch
            {
                JsonValueKind.String => DecodeInputString(input.Value, name),
                JsonValueKind.Number when input.Value.TryGetInt64(out long integer) => integer,
                JsonValueKind.Number when input.Value.TryGetDouble(out double real) && double.IsFinite(real) => real,
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                _ => throw new SavedProgramRunException("invalidInputs", $"Input '{name}' must be a declared string, finite number, integer, boolean, or optional null.", $"inputs.{name}")
            };
            values.Add(name, value);
        }
        try
        {
            ScriptExecutionSource executionSource = source.Value;
            ScriptInputContract contract = ScriptProjectInputResolver.Resolve(
                ScriptInputContract.Parse(executionSource.Document.Source));
            // The first Validate call's return value is discarded; the dictionary handed on comes
            // from the second call.
            contract.Validate(values, new ScriptInputResolutionContext(DateTimeOffset.UtcNow,
                context.ProjectFilePath), true);
            IReadOnlyDictionary<string, object?> resolved = contract.Validate(
                values, null, false);
            return new(coordinator, library, context, programId, executionSource, resolved,
                executionScope);
        }
        catch (ScriptInputContractException exception)
        {
            // Contract errors keep their message but are reported against the whole "inputs"
            // field.
            throw new SavedProgramRunException("invalidInputs", exception.Message, "inputs");
        }
    }
    private static string DecodeInputName(JsonProperty property)
    {
        try
        {
            return property.Name;
        }
        catch (InvalidOperationException exception) when (exception is not ObjectDisposedException)
        {
            throw new SavedProgramRunException("invalidInputs",
                "Input names must contain valid Unicode scalar values.", "inputs");
        }
    }

    private static string DecodeInputString(JsonElement value, string name)
    {
        try
        {
            return value.GetString()!;
        }
        catch (InvalidOperationException exception) when (exception is not ObjectDisposedException)
        {
            throw new SavedProgramRunException("invalidInputs",
                $"Input '{name}' must contain valid Unicode scalar values.",
                $"inputs.{name}");
        }
    }
}

/// <summary>
/// Carries a machine-readable reason code and the request field it concerns, with an empty field
/// meaning the request as a whole.
/// </summary>
public sealed class SavedProgramRunException(string reasonCode, string message, string field = "")
    : Exception(message)
{
    public string ReasonCode { get; } = reasonCode;
    public string Field { get; } = field;
}

public sealed class SavedProgramRunPreparation
{
    private readonly ScriptRunCoordinator coordinator;
    private readonly ScriptLibrary library;
    private readonly ScriptProjectContext context;
    private readonly ScriptExecutionSource source;
    private readonly IReadOnlyDictionary<string, object?> inputs;
    private readonly object? executionScope;
    public string ProgramId { get; }
    public string ProgramName => source.Document.Definition.Name;
    /// <summary>
    /// A new anonymous object on each access, binding approval to the program, the main file's
    /// expected hash and the context revision.
    /// </summary>
    public object AuthorizationTarget => new { programId = ProgramId, programName = ProgramName, main = "script.py", mainSha256 = source.ExpectedSha256, contextRevision = context.ContextRevision };

    internal SavedProgramRunPreparation(ScriptRunCoordinator coordinator,
        ScriptLibrary library, ScriptProjectContext context, string programId,
        ScriptExecutionSource source,
        IReadOnlyDictionary<string, object?> inputs, object? executionScope = null)
    {
        this.coordinator = coordinator;
        this.library = library;
        this.context = context;
        ProgramId = programId;
        this.source = source;
        this.inputs = inputs;
        this.executionScope = executionScope;
    }

    /// <summary>
    /// Throws at once if the lifetime token is already canceled, before any reservation is
    /// attempted.
    /// </summary>
    public SavedProgramRun Reserve(Func<bool> claimAuthorization, CancellationToken lifetimeToken)
    {
        ArgumentNullException.ThrowIfNull(claimAuthorization);
        lifetimeToken.ThrowIfCancellationRequested();
        ScriptRunCoordinator.ActiveRun? run = null;
        try
        {
            return source.DispatchValidated(
                (_, _) =>
            {
                // The context may have changed since preparation, so it is compared again
                // immediately before reserving.
                if (!context.Matches(library.CaptureContext()))
                    throw new SavedProgramRunException("staleExecutionContext",
                        "The current project changed. Prepare and approve the saved program again.", "");
                // Each attempt gets a fresh 32-character hex id; an execution scope makes the run
                // a child reservation.
                run = executionScope is null
                    ? coordinator.TryReserve(Guid.NewGuid().ToString("N"), context,
                        ProgramId, ProgramName)
                    : coordinator.TryReserveChild(executionScope, Guid.NewGuid().ToString("N"), context,
                        ProgramId, ProgramName);
                // A null reservation is the coordinator refusing because another run occupies the
                // slot.
                if (run is null)
                    throw new SavedProgramRunException("runAlreadyActive",
                        "Another AquaTwin script run is active or stopping. Wait until it settles.", "");
                // The authorization ledger and execution registry are separate
                // state machines; claim the ticket only after reservation has no
                // possible domain refusal still ahead of it.
                if (!claimAuthorization()) throw new SavedProgramRunException(
                    "staleExecutionContext",
                    "The execution authorization no longer matches this saved program. Preview and approve again.",
                    "");
                return new SavedProgramRun(coordinator, run, library, context, source,
                    inputs, lifetimeToken);
            });
        }
        catch (Exception exception)
        {
            // Any failure after reservation, including a refused authorization claim, is passed
            // with the reserved run to AbortPrepared.
            if (run is not null) coordinator.AbortPrepared(run, exception);
            // An InvalidOperationException raised before any reservation is reported as an
            // unavailable main; SavedProgramRunException is not one, so it passes through
            // unchanged.
            if (run is null && exception is InvalidOperationException)
                throw new SavedProgramRunException("savedMainUnavailable",
                    "The saved main changed or became unavailable before execution. Read the program and prepare approval again.", "programId");
            throw;
        }
    }
}

/// <summary>Exactly-once executor lifecycle over one reserved saved-script run.</summary>
public sealed class SavedProgramRun : IDisposable
{
    private readonly ScriptRunCoordinator coordinator;
    private readonly ScriptRunCoordinator.ActiveRun run;
    private readonly ScriptLibrary library;
    private readonly ScriptProjectContext context;
    /// <summary>
    /// source and inputs are cleared when the run leaves the prepared phase, so later calls cannot
    /// reuse them.
    /// </summary>
    private ScriptExecutionSource source;
    private IReadOnlyDictionary<string, object?> inputs;
    public SavedProgramRunDetails Details => run.Details;
    public Task Settlement => run.Settled.Task;
    private readonly object gate = new();
    /// <summary>
    /// Cancels the run via RequestStop when the lifetime token fires; every exit from the prepared
    /// phase disposes it.
    /// </summary>
    private CancellationTokenRegistration lifetime;
    private int phase; // 0 prepared, 1 executing, 2 settled/aborted

    internal SavedProgramRun(ScriptRunCoordinator coordinator,
        ScriptRunCoordinator.ActiveRun run, ScriptLibrary library,
        ScriptProjectContext context,
        ScriptExecutionSource source,
        IReadOnlyDictionary<string, object?> inputs,
        CancellationToken lifetimeToken)
    {
        this.coordinator = coordinator;
        this.run = run;
        this.library = library;
        this.context = context;
        this.source = source;
        this.inputs = inputs;
        run.Details.SetInputs(inputs);
        // If the token is already canceled, Register runs RequestStop synchronously, so StartAsync
        // will then see the cancellation and refuse.
        lifetime = lifetimeToken.Register(RequestStop);
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        ScriptExecutionSource? executionSource = null;
        IReadOnlyDictionary<string, object?>? values = null;
        Exception? refusal = null;
        lock (gate)
        {
            // A second StartAsync, or one after FailBeforeStart or Dispose, returns without doing
            // anything.
            if (phase != 0) return;
            if (cancellationToken.IsCancellationRequested || run.CancellationRequested)
                refusal = new OperationCanceledException("Run canceled before execution.");
            else if (!context.Matches(library.CaptureContext()))
                refusal = new SavedProgramRunException("staleExecutionContext", "The project changed before execution. Preview and approve again.", "");
            if (refusal is null)
            {
                phase = 1;
                executionSource = source;
                values = inputs;
            }
            else phase = 2;
            // Cleared on both branches; the locals carry the values out of the lock for execution.
            source = null!;
            inputs = null!;
        }
        if (refusal is not null)
        {
            // Only domain refusals carry a reason code; an OperationCanceledException leaves it
            // unset.
            if (refusal is SavedProgramRunException known) run.FailureReasonCode = known.ReasonCode;
            coordinator.AbortPrepared(run, refusal);
            lifetime.Dispose();
            return;
        }
        try
        {
            await coordinator.ExecuteSavedAsync(run, executionSource!, values!,
                (_, token) => RejectRuntimeInput(run, token), false, false).ConfigureAwait(false);
        }
        finally
        {
            // Reaching phase 2 after execution, whatever its outcome, makes later FailBeforeStart
            // and Dispose calls no-ops.
            lock (gate) phase = 2;
            lifetime.Dispose();
        }
    }

    /// <summary>
    /// Never returns a value: it throws OperationCanceledException if the token is canceled,
    /// otherwise records the reason on the run and throws InvalidDataException.
    /// </summary>
    internal static Task<ScriptRuntimePromptAnswer> RejectRuntimeInput(
        ScriptRunCoordinator.ActiveRun run, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        run.FailureReasonCode = "runtimeInputUnavailable";
        run.FailureMessage = "Interactive runtime input is unavailable for MCP-started programs. Declare inputs and supply them before running.";
        throw new InvalidDataException(run.FailureMessage);
    }

    public void RequestStop() => run.RequestStop();
    public void FailBeforeStart(Exception error)
    {
        lock (gate)
        {
            // Only a prepared run can be failed; repeated calls return immediately.
            if (phase != 0) return;
            phase = 2;
            source = null!;
            inputs = null!;
        }
        if (error is SavedProgramRunException known) run.FailureReasonCode = known.ReasonCode;
        coordinator.AbortPrepared(run, error);
        lifetime.Dispose();
    }
    public void ReleasePayload() => coordinator.ReleasePayload(Details);
    /// <summary>
    /// Releasing an unstarted run aborts it as canceled; after start or an earlier failure this
    /// does nothing.
    /// </summary>
    public void Dispose() => FailBeforeStart(
        new OperationCanceledException("Prepared run was released before executor launch."));
}
