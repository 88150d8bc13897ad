/*
 * Records one saved-script run's state behind a single lock and hands out immutable snapshots of
 * it. While the run is live, inputs, state changes and log chunks are accepted; log text goes into
 * two builders and is copied into the ScriptRunOutcome record only when a reader next asks for it.
 * Complete installs the final outcome, keeps any live-captured logs in place of the supplied ones,
 * drops the builders and measures the serialized snapshot into RetainedBytes; from then on every
 * mutator is a no-op. ReleasePayload later blanks the bulky fields and returns the byte count, and
 * the JSON converter writes only the snapshot.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;

/// <summary>Observation-safe, snapshot-isolated run view.</summary>
[JsonConverter(typeof(SavedProgramRunDetailsConverter))]
public sealed class SavedProgramRunDetails
{
    /// <summary>
    /// Guards every field below; each mutator and reader takes it, so snapshots never see a
    /// half-applied update.
    /// </summary>
    private readonly object gate = new();
    private readonly ScriptRunnerLogValidator logs;
    internal string RunId { get; }
    /// <summary>
    /// Non-null until Complete; the ! dereferences elsewhere hold because logsDirty is false once
    /// terminal and AppendLog returns early after that.
    /// </summary>
    private StringBuilder? stdout = new();
    private StringBuilder? stderr = new();
    private ScriptRunOutcome outcome;
    /// <summary>
    /// True when the builders hold text not yet copied into outcome; hasLiveLogs stays true once
    /// any chunk has arrived.
    /// </summary>
    private bool logsDirty;
    private bool hasLiveLogs;
    private bool logsTruncated;
    private bool terminal;
    private bool resultAvailable;
    private string? reasonCode;
    /// <summary>
    /// Size in bytes of the snapshot serialized at completion, and zero before completion and after
    /// ReleasePayload.
    /// </summary>
    internal long RetainedBytes { get; private set; }
    internal LinkedListNode<SavedProgramRunDetails>? RetentionNode { get; set; }

    internal SavedProgramRunDetails(string runId, string programId, string name,
        ScriptProjectContext context)
    {
        RunId = runId;
        logs = new(runId);
        // Timestamps start at DateTime.MinValue, which SnapshotUnderLock reports as a null
        // StartedUtc.
        outcome = new(runId, programId, name, context,
            new Dictionary<string, object?>(), ScriptRunState.Starting, false,
            DateTime.MinValue, DateTime.MinValue, null, "", "", false, "");
    }

    internal void SetInputs(IReadOnlyDictionary<string, object?> inputs)
    { lock (gate) if (!terminal) outcome = outcome with { Inputs = inputs }; }
    internal void SetActiveState(ScriptRunState state, bool cancellationRequested)
    { lock (gate) if (!terminal) outcome = outcome with { State = state, CancellationRequested = cancellationRequested }; }
    internal void AppendLog(ScriptRunnerLog log)
    {
        lock (gate)
        {
            if (terminal) return;
            // Accept runs before anything is appended, so if it throws, the builders and flags are
            // left unchanged.
            logs.Accept(log);
            (log.Stream == "stdout" ? stdout : stderr)!.Append(log.Text);
            hasLiveLogs = logsDirty = true;
            logsTruncated |= log.Truncated;
        }
    }

    private void RefreshLogsUnderLock()
    {
        // Rebuilding both strings only when dirty keeps repeated reads cheap between log chunks.
        if (!logsDirty) return;
        outcome = outcome with { StandardOutput = stdout!.ToString(), StandardError = stderr!.ToString(), LogsTruncated = logsTruncated };
        logsDirty = false;
    }

    internal void Complete(ScriptRunOutcome value, string? failureReasonCode)
    {
        lock (gate)
        {
            // Live logs win: if chunks arrived, the outcome passed in keeps its other fields but
            // takes its output and truncation flag from what this object captured.
            if (hasLiveLogs)
            {
                RefreshLogsUnderLock();
                value = value with
                {
                    StandardOutput = outcome.StandardOutput,
                    StandardError = outcome.StandardError,
                    LogsTruncated = outcome.LogsTruncated
                };
            }
            // outcome must be assigned before SnapshotUnderLock runs so that the measured size
            // reflects the final result.
            outcome = value; stdout = stderr = null; terminal = true; resultAvailable = true;
            reasonCode = failureReasonCode;
            try
            {
                RetainedBytes = JsonSerializer
                    .SerializeToUtf8Bytes(SnapshotUnderLock()).LongLength;
            }
            catch (Exception)
            {
                // If serialization fails, the payload is blanked instead (the lock is reentrant on
                // this thread), and RetainedBytes stays at its earlier value, zero.
                ReleasePayload();
            }
        }
    }

    internal ScriptRunOutcome GetOutcome() { lock (gate) { RefreshLogsUnderLock(); return outcome; } }
    public SavedProgramRunSnapshot Snapshot() { lock (gate) { RefreshLogsUnderLock(); return SnapshotUnderLock(); } }
    /// <summary>
    /// The override strings replace only the output fields in the returned copy; the stored outcome
    /// is not changed.
    /// </summary>
    internal SavedProgramRunSnapshot SnapshotWithOutput(string standardOutput, string standardError)
    {
        lock (gate)
        {
            RefreshLogsUnderLock();
            return SnapshotUnderLock(standardOutput, standardError);
        }
    }

    /// <summary>
    /// State is the lowercased enum name, so Running becomes "running"; SettledUtc is reported only
    /// once terminal.
    /// </summary>
    private SavedProgramRunSnapshot SnapshotUnderLock(string? standardOutputOverride = null,
        string? standardErrorOverride = null) => new()
        {
            RunId = outcome.RunId,
            ProgramId = outcome.ScriptId,
            ProgramName = outcome.ScriptName,
            Main = "script.py",
            State = outcome.State.ToString().ToLowerInvariant(),
            IsTerminal = terminal,
            CancellationRequested = outcome.CancellationRequested,
            StartedUtc = outcome.StartedUtc == DateTime.MinValue ? null : outcome.StartedUtc,
            SettledUtc = terminal ? outcome.SettledUtc : null,
            Inputs = outcome.Inputs,
            Result = outcome.Result, StandardOutput = standardOutputOverride ?? outcome.StandardOutput,
            StandardError = standardErrorOverride ?? outcome.StandardError,
            LogsTruncated = outcome.LogsTruncated, Error = outcome.Error,
            ReasonCode = reasonCode!, OutcomeUnknown = outcome.State == ScriptRunState.Unknown,
            ResultAvailable = resultAvailable
        };

    /// <summary>
    /// Returns 0 and changes nothing before completion; a second call also returns 0 because
    /// RetainedBytes is zeroed. Run id, state, timestamps and reason code survive.
    /// </summary>
    internal long ReleasePayload()
    {
        lock (gate)
        {
            if (!terminal) return 0;
            long released = RetainedBytes;
            RetainedBytes = 0;
            resultAvailable = false;
            outcome = outcome with
            {
                Inputs = new Dictionary<string, object?>(), Result = null,
                StandardOutput = "", StandardError = "", Error = "", ResultAvailable = false
            };
            return released;
        }
    }
}

public sealed class SavedProgramRunSnapshot
{
    public string RunId { get; init; } = "";
    public string ProgramId { get; init; } = "";
    public string ProgramName { get; init; } = "";
    public string Main { get; init; } = "script.py";
    public string State { get; init; } = "starting";
    public bool IsTerminal { get; init; }
    public bool CancellationRequested { get; init; }
    public DateTime? StartedUtc { get; init; }
    public DateTime? SettledUtc { get; init; }
    public IReadOnlyDictionary<string, object?> Inputs { get; init; } =
        new Dictionary<string, object?>();
    public JsonElement? Result { get; init; }
    public string StandardOutput { get; init; } = "";
    public string StandardError { get; init; } = "";
    public bool LogsTruncated { get; init; }
    public string Error { get; init; } = "";
    public string ReasonCode { get; init; }
    public bool OutcomeUnknown { get; init; }
    public bool ResultAvailable { get; init; }
}

/// <summary>A snapshot never exposes the mutable host run intent used internally.</summary>
public sealed class SavedProgramRunDetailsConverter : JsonConverter<SavedProgramRunDetails>
{
    /// <summary>
    /// Deserialization is always refused.
    /// </summary>
    public override SavedProgramRunDetails Read(ref Utf8JsonReader reader, Type type,
        JsonSerializerOptions options) =>
        throw new NotSupportedException("Run observations are host-owned.");
    /// <summary>
    /// Writes the locked snapshot, never the live object's fields.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, SavedProgramRunDetails value,
        JsonSerializerOptions options)
        => JsonSerializer.Serialize(writer, value.Snapshot(), options);
}
