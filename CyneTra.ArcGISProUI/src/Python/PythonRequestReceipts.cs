/*
 * Tracks idempotent request receipts for Python runs within one generation. PythonRequestReceipts
 * owns the live PythonRunReceipts keyed by run id, one lock (Gate) that every run method takes, a
 * receipt count per generation, and a byte-bounded list of cached result bodies kept oldest first.
 * A run reserves one entry per request id, holding a SHA-256 digest of the validated request
 * bytes, so a repeat with identical bytes returns the prior receipt and a differing one conflicts.
 * Complete or Fail settles each reservation. Once the script, every pending receipt and every
 * child action are settled, the run is stamped and removed after the retention period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CyveVel.Agent.Contracts;

namespace CyneTra.ArcGISProUI.Python;

/// <summary>
/// perRun caps main entries per run, perGeneration caps them across live runs, metadataBytes caps
/// the estimate for one entry plus its cancellation, bodyBytes caps all cached bodies, and
/// retention is how long a settled run stays readable.
/// </summary>
internal sealed class PythonReceiptLimits
{
  internal PythonReceiptLimits(
    int perRun = 1024,
    int perGeneration = 8192,
    int metadataBytes = 2048,
    long bodyBytes = 33_554_432,
    TimeSpan? retention = null)
  {
    // Counts and the metadata cap must be positive, but a zero body budget is accepted and only
    // disables caching of non-empty bodies.
    if (perRun <= 0 ||
        perGeneration <= 0 ||
        metadataBytes <= 0 ||
        bodyBytes < 0 ||
        retention is { } tenure && tenure < TimeSpan.Zero)
      throw new ArgumentOutOfRangeException(nameof(perRun));
    PerRun = perRun;
    PerGeneration = perGeneration;
    MetadataBytes = metadataBytes;
    BodyBytes = bodyBytes;
    Retention = retention ?? TimeSpan.FromMinutes(15);
  }

  internal int PerRun { get; }
  internal int PerGeneration { get; }
  internal int MetadataBytes { get; }
  internal long BodyBytes { get; }
  internal TimeSpan Retention { get; }
}

/// <summary>
/// Code is the short error string, also used as the message.
/// </summary>
internal sealed class PythonReceiptException : Exception
{
  internal PythonReceiptException(string code) : base(code) => Code = code;
  internal string Code { get; }
}

/// <summary>
/// Field values are copied when the snapshot is made, so State and Result do not follow later
/// changes; Owner and Entry are kept as references so Require can verify the binding.
/// </summary>
internal sealed class PythonReceiptSnapshot
{
  internal PythonReceiptSnapshot(PythonRunReceipts owner, PythonRunReceipts.Entry entry)
  {
    Owner = owner;
    Entry = entry;
    Id = entry.Id;
    RequestId = entry.RequestId;
    Operation = entry.Operation;
    State = entry.State;
    ActionId = entry.ActionId;
    InteractionId = entry.InteractionId;
    // Null when the entry has no cached body yet, its body exceeded the budget, or it was evicted.
    Result = entry.Body;
  }

  internal PythonRunReceipts Owner { get; }
  internal PythonRunReceipts.Entry Entry { get; }
  internal string Id { get; }
  internal string RequestId { get; }
  internal string Operation { get; }
  internal string State { get; }
  internal bool BodyAvailable => Result is not null;
  internal string ActionId { get; }
  internal string InteractionId { get; }
  internal ApplicationJsonResult Result { get; }
}

/// <summary>
/// IsNew is false when an existing receipt is returned for a repeated request id or for an action
/// that already has a cancellation.
/// </summary>
internal sealed class PythonReceiptReservation
{
  internal PythonReceiptReservation(bool isNew, PythonReceiptSnapshot receipt)
  {
    IsNew = isNew;
    Receipt = receipt;
  }

  internal bool IsNew { get; }
  internal PythonReceiptSnapshot Receipt { get; }
}

/// <summary>Script and Settings generation ownership for idempotent request reservations.</summary>
internal sealed class PythonRequestReceipts
{
  internal readonly PythonReceiptLimits Limits;
  internal readonly Func<DateTimeOffset> Clock;
  internal readonly string Generation;
  internal readonly object Gate = new();
  /// <summary>
  /// Live runs only; Remove deletes a run here once it is revoked.
  /// </summary>
  private readonly Dictionary<string, PythonRunReceipts> _runs = new(StringComparer.Ordinal);
  /// <summary>
  /// Entries that currently hold a body, oldest first; Cache evicts from the front.
  /// </summary>
  private readonly LinkedList<PythonRunReceipts.Entry> _bodies = new();
  /// <summary>
  /// Counts main entries across live runs; cancellation entries are not counted.
  /// </summary>
  private int _count;
  private long _bodyBytes;
  /// <summary>
  /// Once set, RegisterRun refuses new runs and Reserve and Recover fail, while Complete, Fail and
  /// cancellations still go through.
  /// </summary>
  internal bool Closed;

  internal PythonRequestReceipts(
    string generationId,
    Func<DateTimeOffset> clock = null,
    PythonReceiptLimits limits = null)
  {
    // Uses the same identity rules as request ids: not blank, no outer whitespace, at most 256
    // UTF-8 bytes.
    PythonRunReceipts.Identity(generationId);
    Generation = generationId;
    Clock = clock ?? (() => DateTimeOffset.UtcNow);
    Limits = limits ?? new PythonReceiptLimits();
  }

  internal PythonRunReceipts RegisterRun(string runId, string callerId, string contextStamp)
  {
    PythonRunReceipts.Identity(runId);
    PythonRunReceipts.Identity(callerId);
    PythonRunReceipts.Identity(contextStamp);
    lock (Gate)
    {
      // Purging first frees the ids of expired runs, so an expired run id can be registered again.
      PurgeUnderLock();
      if (Closed)
        throw new PythonReceiptException("stale_context");
      if (_runs.ContainsKey(runId))
        throw new PythonReceiptException("invalid_binding");
      var scope = new PythonRunReceipts(this, runId, callerId, contextStamp);
      _runs.Add(runId, scope);
      return scope;
    }
  }

  internal int Count
  {
    get
    {
      lock (Gate)
      {
        return _count;
      }
    }
  }
  internal int RunCount
  {
    get
    {
      lock (Gate)
      {
        return _runs.Count;
      }
    }
  }
  internal long CachedBodyBytes
  {
    get
    {
      lock (Gate)
      {
        return _bodyBytes;
      }
    }
  }

  internal void PurgeExpired()
  {
    lock (Gate)
    {
      PurgeUnderLock();
    }
  }

  internal void Close()
  {
    lock (Gate)
    {
      Closed = true;
    }
  }

  /// <summary>
  /// Like Cache, Settled, Check and Evict, this does not lock and relies on the caller holding
  /// Gate.
  /// </summary>
  internal void AddReceipt()
  {
    if (_count >= Limits.PerGeneration)
      throw new PythonReceiptException("receipt_capacity");
    _count++;
  }

  /// <summary>
  /// The entry's old body is dropped first, and a body larger than the whole budget is not cached.
  /// Example: budget 100 with cached 60 then 30, adding 50 evicts the 60, leaving 30+50=80.
  /// </summary>
  internal void Cache(PythonRunReceipts.Entry entry, ApplicationJsonResult body)
  {
    Evict(entry);
    if (body.ByteLength > Limits.BodyBytes)
      return;
    while (_bodyBytes + body.ByteLength > Limits.BodyBytes && _bodies.First is not null)
      Evict(_bodies.First.Value);
    entry.Body = body;
    entry.CacheNode = _bodies.AddLast(entry);
    _bodyBytes += body.ByteLength;
  }

  /// <summary>
  /// Works on an entry with no body or node, so it can be called unconditionally.
  /// </summary>
  private void Evict(PythonRunReceipts.Entry entry)
  {
    if (entry.Body is not null)
      _bodyBytes -= entry.Body.ByteLength;
    entry.Body = null;
    if (entry.CacheNode is not null)
    {
      _bodies.Remove(entry.CacheNode);
      entry.CacheNode = null;
    }
  }

  /// <summary>
  /// Settlement needs MarkScriptSettled, no admitted receipts and no unsettled child actions;
  /// SettledAt is set only the first time and starts the retention clock, and a run with no entries
  /// is dropped at once.
  /// </summary>
  internal void Settled(PythonRunReceipts run)
  {
    if (!(run.ScriptSettled && run.Pending == 0 && run.Children == 0))
      return;
    run.SettledAt ??= Clock();
    if (run.Entries.Count == 0)
      Remove(run);
  }

  /// <summary>
  /// An expired run is removed here as well as in the purge, so callers see stale_context at once;
  /// external calls also fail after Close.
  /// </summary>
  internal void Check(PythonRunReceipts run, bool external)
  {
    if (
      run.Revoked ||
      (run.SettledAt is { } settled && Clock() - settled >= Limits.Retention))
    {
      if (!run.Revoked)
        Remove(run);
      throw new PythonReceiptException("stale_context");
    }
    if (external && Closed)
      throw new PythonReceiptException("stale_context");
  }

  private void PurgeUnderLock()
  {
    // Copied to an array because Remove deletes from _runs during the loop.
    foreach (PythonRunReceipts run in _runs.Values.ToArray())
      if (
        run.SettledAt is { } settled &&
        Clock() - settled >= Limits.Retention)
        Remove(run);
  }

  /// <summary>
  /// Revoked makes removal happen once; afterwards every Check on this run throws, even for callers
  /// that still hold the run.
  /// </summary>
  private void Remove(PythonRunReceipts run)
  {
    if (run.Revoked)
      return;
    run.Revoked = true;
    _runs.Remove(run.RunId);
    _count -= run.Entries.Count;
    foreach (PythonRunReceipts.Entry entry in run.Entries.Values)
    {
      Evict(entry);
      if (entry.Cancellation is not null)
        Evict(entry.Cancellation);
    }
    run.Entries.Clear();
  }
}

/// <summary>One settlement handle; it may cover a script and its swept child receipts.</summary>
internal sealed class PythonRunReceipts
{
  private readonly PythonRequestReceipts _store;
  internal readonly string RunId;
  internal readonly Dictionary<string, Entry> Entries = new(StringComparer.Ordinal);
  /// <summary>
  /// ScriptSettled is set by MarkScriptSettled, and Revoked by the store's Remove.
  /// </summary>
  internal bool ScriptSettled, Revoked;
  /// <summary>
  /// Pending counts admitted receipts, cancellations included; Children counts run_action entries
  /// whose child action is not yet marked settled.
  /// </summary>
  internal int Pending, Children;
  internal DateTimeOffset? SettledAt;

  internal PythonRunReceipts(
    PythonRequestReceipts store,
    string runId,
    string callerId,
    string stamp)
  {
    _store = store;
    RunId = runId;
    CallerId = callerId;
    ContextStamp = stamp;
  }
  internal string CallerId { get; }
  internal string ContextStamp { get; }
  internal string GenerationId => _store.Generation;
  internal int Count
  {
    get
    {
      lock (_store.Gate)
      {
        return Entries.Count;
      }
    }
  }
  internal int UnsettledChildren
  {
    get
    {
      lock (_store.Gate)
      {
        return Children;
      }
    }
  }

  internal PythonReceiptReservation Reserve(
    string requestId,
    string operation,
    byte[] validatedRequest,
    string interactionId = null)
  {
    Identity(requestId);
    Identity(operation);
    bool interaction = operation
      is "set_interaction_element"
      or "invoke_interaction_element";
    if (operation != "preview_action" && operation != "run_action" &&
        operation != "open_interaction" && !interaction)
      throw new PythonReceiptException("unsupported_operation");
    if (interaction)
      Identity(interactionId);
    else if (interactionId is not null)
      throw new PythonReceiptException("invalid_request");
    // Hashing happens before taking Gate, and it rejects empty or oversized requests first.
    byte[] digest = Digest(validatedRequest);
    lock (_store.Gate)
    {
      _store.PurgeExpired();
      _store.Check(this, true);
      // A known request id is answered before the ScriptSettled check, so retries still succeed
      // after the script ends; FindRequest also matches cancellation ids, which then conflict on
      // the operation name.
      if (FindRequest(requestId) is { } prior)
        return Repeat(prior, operation, digest);
      if (ScriptSettled)
        throw new PythonReceiptException("host_unavailable");
      if (Entries.Count >= _store.Limits.PerRun)
        throw new PythonReceiptException("receipt_capacity");
      var entry = new Entry(requestId, operation, digest)
      {
        InteractionId = interactionId
      };
      // Checked before AddReceipt and Entries.Add, so a rejected entry leaves no count behind.
      CheckMetadata(entry);
      _store.AddReceipt();
      Entries.Add(requestId, entry);
      Pending++;
      return new PythonReceiptReservation(true, Snapshot(entry));
    }
  }

  internal PythonReceiptReservation ReserveCancellation(
    string requestId,
    string capabilityId,
    string actionId,
    byte[] validatedRequest)
  {
    Identity(requestId);
    Identity(capabilityId);
    Identity(actionId);
    byte[] digest = Digest(validatedRequest);
    lock (_store.Gate)
    {
      // Not an external check, so cancellation still works after Close.
      _store.Check(this, false);
      var owner = Owned(capabilityId, actionId) ?? throw new PythonReceiptException("unknown_action");
      if (FindRequest(requestId) is { } prior)
      {
        // A request id that belongs to some other entry, or to another action's cancellation,
        // cannot be reused to cancel this action.
        if (!ReferenceEquals(prior, owner.Cancellation))
          throw new PythonReceiptException("request_conflict");
        return Repeat(prior, "cancel_action", digest);
      }
      // Each action has at most one cancellation; a second cancel under a new request id gets the
      // existing one.
      if (owner.Cancellation is not null)
        return new PythonReceiptReservation(false, Snapshot(owner.Cancellation));
      var cancel = new Entry(requestId, "cancel_action", digest) { ActionId = actionId };
      CheckMetadata(owner, cancel);
      owner.Cancellation = cancel;
      Pending++;
      return new PythonReceiptReservation(true, Snapshot(cancel));
    }
  }

  /// <summary>Exact-id observation visible without racing a runner-held user claim.</summary>
  internal bool TryRecover(string requestId, out PythonReceiptSnapshot snapshot)
  {
    snapshot = null;
    if (!Monitor.TryEnter(_store.Gate))
      return false;
    try
    {
      snapshot = Recover(requestId);
      return true;
    }
    finally
    {
      Monitor.Exit(_store.Gate);
    }
  }

  internal PythonReceiptSnapshot Recover(string requestId)
  {
    Identity(requestId);
    lock (_store.Gate)
    {
      _store.Check(this, true);
      return Snapshot(FindRequest(requestId) ?? throw new PythonReceiptException("receipt_not_found"));
    }
  }

  internal void Complete(
    PythonReceiptSnapshot receipt,
    ApplicationJsonResult result,
    string capabilityId = null,
    string actionId = null,
    string interactionId = null)
  {
    if (result is null)
      throw new ArgumentNullException(nameof(result));
    lock (_store.Gate)
    {
      Entry entry = Require(receipt);
      // Only admitted entries move on, so repeated calls and calls after Fail are silently
      // ignored.
      if (entry.State != "admitted")
        return;
      // Binding an action makes this run_action entry a child that keeps the run unsettled until
      // MarkChildSettled.
      if (actionId is not null)
      {
        Identity(actionId);
        Identity(capabilityId);
        if (entry.Operation != "run_action")
          throw new PythonReceiptException("invalid_request");
        entry.Capability = capabilityId;
        entry.ActionId = actionId;
        CheckMetadata(entry);
        entry.ChildSettled = false;
        Children++;
      }
      if (interactionId is not null)
      {
        Identity(interactionId);
        if (entry.Operation != "open_interaction")
          throw new PythonReceiptException("invalid_request");
        entry.InteractionId = interactionId;
      }
      entry.State = "completed";
      Pending--;
      // Caching may evict bodies of other entries in the same generation.
      _store.Cache(entry, result);
      _store.Settled(this);
    }
  }

  internal PythonReceiptSnapshot Observe(PythonReceiptSnapshot receipt)
  {
    lock (_store.Gate)
    {
      return Snapshot(Require(receipt));
    }
  }

  internal void Fail(PythonReceiptSnapshot receipt)
  {
    lock (_store.Gate)
    {
      Entry entry = Require(receipt);
      if (entry.State == "admitted")
      {
        // A failed receipt keeps no body and settles without a result.
        entry.State = "indeterminate";
        Pending--;
        _store.Settled(this);
      }
    }
  }

  internal void MarkScriptSettled()
  {
    lock (_store.Gate)
    {
      ScriptSettled = true;
      _store.Settled(this);
    }
  }

  internal void MapChild(string capabilityId, string originalActionId, string childActionId)
  {
    Identity(childActionId);
    lock (_store.Gate)
    {
      Entry entry = Owned(capabilityId, originalActionId);
      // Owned also matches aliases, so the ActionId test rejects lookups by alias; repeating the
      // same alias is accepted, a different one is not.
      if (
        entry is null ||
        entry.ActionId != originalActionId ||
        (entry.ChildAlias is not null && entry.ChildAlias != childActionId))
        throw new PythonReceiptException("unknown_action");
      string prior = entry.ChildAlias;
      entry.ChildAlias = childActionId;
      try
      {
        CheckMetadata(entry);
      }
      catch
      {
        // Restores the old alias when the new one would exceed the metadata cap.
        entry.ChildAlias = prior;
        throw;
      }
    }
  }

  internal void MarkChildSettled(string capabilityId, string actionId)
  {
    lock (_store.Gate)
    {
      Entry entry = Owned(capabilityId, actionId)
        ?? throw new PythonReceiptException("unknown_action");
      // Repeated calls do nothing; either the original action id or its alias may be used.
      if (!entry.ChildSettled)
      {
        entry.ChildSettled = true;
        Children--;
        _store.Settled(this);
      }
    }
  }

  /// <summary>
  /// Linear scan returning the first run_action entry that matches by action id or alias.
  /// </summary>
  private Entry Owned(string capability, string actionId) =>
    Entries.Values.FirstOrDefault(entry =>
      entry.Operation == "run_action" &&
      entry.Capability == capability &&
      (entry.ActionId == actionId || entry.ChildAlias == actionId));

  private Entry FindRequest(string id)
  {
    if (Entries.TryGetValue(id, out Entry entry))
      return entry;
    // Cancellations are not keys in Entries, so they are found by scanning each entry's
    // Cancellation.
    return Entries.Values.Select(item => item.Cancellation).FirstOrDefault(item => item?.RequestId == id);
  }

  private PythonReceiptReservation Repeat(Entry entry, string operation, byte[] digest)
  {
    if (
      entry.Operation != operation ||
      !CryptographicOperations.FixedTimeEquals(entry.Digest, digest))
      throw new PythonReceiptException("request_conflict");
    return new PythonReceiptReservation(false, Snapshot(entry));
  }

  private Entry Require(PythonReceiptSnapshot receipt)
  {
    _store.Check(this, false);
    // Compares references, so a snapshot from another run, or one whose request id now resolves to
    // another entry, is rejected.
    if (
      receipt.Owner != this ||
      !ReferenceEquals(FindRequest(receipt.RequestId), receipt.Entry))
      throw new PythonReceiptException("invalid_binding");
    return receipt.Entry;
  }

  private PythonReceiptSnapshot Snapshot(Entry entry) => new(this, entry);

  private void CheckMetadata(Entry entry, Entry proposedCancellation = null)
  {
    // The entry and its cancellation, existing or proposed, must fit the cap together.
    Entry cancellation = proposedCancellation ?? entry.Cancellation;
    if (Metadata(entry) + (cancellation is null ? 0 : Metadata(cancellation)) >
        _store.Limits.MetadataBytes)
      throw new PythonReceiptException("receipt_capacity");
  }

  /// <summary>
  /// A fixed 96 plus UTF-8 sizes; open_interaction reserves 256 for the interaction id that
  /// Complete assigns later. Example: "r1", "run_action", "c", "a1" gives 96+2+10+1+2=111.
  /// </summary>
  private static int Metadata(Entry entry) =>
    96 + Size(entry.RequestId) + Size(entry.Operation) + Size(entry.Capability) +
    Size(entry.ActionId) + Size(entry.ChildAlias) +
    (entry.Operation == "open_interaction" ? 256 : Size(entry.InteractionId));

  private static int Size(string value) => value is null ? 0 : Encoding.UTF8.GetByteCount(value);

  internal static void Identity(string value)
  {
    if (string.IsNullOrWhiteSpace(value) || value != value.Trim() || Size(value) > 256)
      throw new PythonReceiptException("invalid_request");
  }

  private static byte[] Digest(byte[] bytes)
  {
    // Accepts 1 byte up to 2 MiB.
    if (bytes is null || bytes.Length == 0 || bytes.Length > 2 * 1024 * 1024)
      throw new PythonReceiptException("invalid_request");
    return SHA256.HashData(bytes);
  }

  internal sealed class Entry
  {
    /// <summary>
    /// A random 32-character hex id for each entry, separate from the caller's request id.
    /// </summary>
    internal readonly string Id = Guid.NewGuid().ToString("N");
    internal readonly string RequestId, Operation;
    internal readonly byte[] Digest;
    internal string State = "admitted";
    internal string Capability, ActionId, ChildAlias, InteractionId;
    /// <summary>
    /// Starts true, so only run_action entries bound by Complete count as children.
    /// </summary>
    internal bool ChildSettled = true;
    internal Entry Cancellation;
    internal ApplicationJsonResult Body;
    internal LinkedListNode<Entry> CacheNode;

    internal Entry(string requestId, string operation, byte[] digest)
    {
      RequestId = requestId;
      Operation = operation;
      Digest = digest;
    }
  }
}
