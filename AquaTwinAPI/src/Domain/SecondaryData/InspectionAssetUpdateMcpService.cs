/*
 * Handles inspection asset update actions and reads by passing work to a runner and keeping
 * prepared previews in memory, keyed by id and owned by the caller. Preview prepares an update or
 * revert, checks it against an optional baseline preview, and caches it with a fresh id and a
 * five-minute deadline. Run executes the authorized preview and then drops every cached preview
 * that shares its context key. Read serves metadata, resolution options, history and paged rows,
 * and finds cached previews by id and caller. All cache access goes through one lock, and after
 * Dispose, calls with supported ids report not ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Read;

namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class InspectionAssetUpdateMcpService : IActionHandler, IReadHandler, IDisposable
{
    /// <summary>
    /// Total budget for the serialized rows of all cached previews, 32 MiB; Store evicts the
    /// entries with the earliest deadlines until a new preview fits.
    /// </summary>
    private const int MaximumCachedBytes = 32 * 1024 * 1024;
    /// <summary>
    /// Limit for a single preview's serialized rows, 8 MiB, so four previews of the maximum size
    /// fit within the total budget.
    /// </summary>
    private const int MaximumPreviewBytes = 8 * 1024 * 1024;
    private readonly IInspectionAssetUpdateRunner runner;
    /// <summary>
    /// Supplies the time for expiry deadlines and for pruning.
    /// </summary>
    private readonly Func<DateTimeOffset> utcNow;
    /// <summary>
    /// Guards the previews dictionary and every write to disposed.
    /// </summary>
    private readonly object gate = new();
    private readonly Dictionary<string, CachedPreview> previews = new(StringComparer.Ordinal);
    /// <summary>
    /// Written only under gate in Dispose; the entry points read it with Volatile.Read, and Store
    /// and Find read it again under the lock.
    /// </summary>
    private bool disposed;
    public InspectionAssetUpdateMcpService(IInspectionAssetUpdateRunner runner, Func<DateTimeOffset>? utcNow = null)
    {
        this.runner = runner ?? throw new ArgumentNullException(nameof(runner));
        this.utcNow = utcNow ?? (() => DateTimeOffset.UtcNow);
    }
    bool IActionHandler.CanHandle(string id) => id is "asset.inspection.assetUpdate.apply" or "asset.inspection.assetUpdate.revert";
    bool IReadHandler.CanHandle(string id) => id is "asset.inspection.assetUpdate.metadata.read" or "asset.inspection.assetUpdate.preview.rows.read" or "asset.inspection.assetUpdate.resolutionOptions.read" or "asset.inspection.assetUpdate.history.read" or "asset.inspection.assetUpdate.history.rows.read";

    public ActionResult Preview(ActionPreviewRequest request)
    {
        if (!((IActionHandler)this).CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        if (Volatile.Read(ref disposed)) return ActionResult.NotReady(request.CapabilityId, "The MCP generation has ended.");
        // ArgumentException becomes InvalidRequest and other failures become NotReady; an
        // OperationCanceledException is rethrown only when this request's own token was cancelled.
        try
        {
            request.CancellationToken.ThrowIfCancellationRequested();
            InspectionUpdatePreview value;
            if (request.CapabilityId == "asset.inspection.assetUpdate.revert")
            {
                UpdateJson.Object(request.Arguments, "batchId");
                value = runner.PrepareRevert(UpdateJson.Guid(request.Arguments, "batchId"), request.CancellationToken);
            }
            else
            {
                var arguments = InspectionUpdateArguments.Parse(request.Arguments);
                // A baseline is looked up only when the arguments name a base preview and this is
                // not an execution revalidation; Find throws InvalidOperationException when that
                // preview is missing, expired, owned by another caller or from another context.
                var baseline = arguments.BasePreviewId is null || request.IsExecutionRevalidation
                    ? null
                    : Find(arguments.BasePreviewId, request.TrustedCallerId);
                value = runner.Prepare(arguments, request.CancellationToken);
                // A different context key or base digest means the data beneath the baseline
                // changed, so values resolved against it are refused.
                if (baseline is not null && (baseline.ContextKey != value.ContextKey || baseline.BaseDigest != value.BaseDigest))
                    throw new InvalidOperationException("The inspection data, mapping options or asset values changed. Generate and review a new preview before resolving values.");
            }
            // Store sets PreviewId and ExpiresAt on value, so the returned result carries them; an
            // oversize preview throws here and becomes NotReady.
            Store(value, request.TrustedCallerId);
            return ActionResult.Success(request.CapabilityId, nameof(InspectionAssetUpdateMcpService), value, "Review the summary and preview.rows.read, then use the returned confirmationToken with the same arguments in run_action.");
        }
        catch (ArgumentException ex) { return ActionResult.InvalidRequest(request.CapabilityId, ex.Message); }
        catch (InvalidOperationException ex) { return ActionResult.NotReady(request.CapabilityId, ex.Message); }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested) { throw; }
        catch (Exception ex) { return ActionResult.NotReady(request.CapabilityId, ex.Message); }
    }
    public ActionResult Confirm(ActionConfirmation request) => ActionResult.NotReady(request.CapabilityId, "Use preview_action and the ActionGateway confirmation token.");
    public ActionResult Run(ActionRunRequest request)
    {
        if (!((IActionHandler)this).CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        // A non-null guard result ends the call; otherwise the guard supplies the preview and the
        // authorization used below.
        var guardResult = ActionExecutionAuthorizationGuard.Require<InspectionUpdatePreview>(request, request.CapabilityId, out var preview, out var authorization);
        if (guardResult is not null) return guardResult;
        if (Volatile.Read(ref disposed)) return ActionResult.NotReady(request.CapabilityId, "The MCP generation has ended.");
        // After a successful run, or a failure other than an argument error or request
        // cancellation, previews from the same context are cleared; execution exceptions pass
        // their State, and other failures report ApplicationStateUnknown as false.
        try
        {
            request.CancellationToken.ThrowIfCancellationRequested();
            object value;
            if (request.CapabilityId == "asset.inspection.assetUpdate.revert")
            {
                UpdateJson.Object(request.Arguments, "batchId");
                value = runner.Revert(preview, UpdateJson.Guid(request.Arguments, "batchId"), authorization, request.CancellationToken);
            }
            else
            {
                value = runner.Apply(preview, InspectionUpdateArguments.Parse(request.Arguments), authorization, request.CancellationToken);
            }
            // Previews prepared against the state before this run can no longer be found once they
            // are cleared.
            ClearContext(preview.ContextKey);
            return ActionResult.Success(request.CapabilityId, nameof(InspectionAssetUpdateMcpService), value);
        }
        catch (ArgumentException ex) { return ActionResult.InvalidRequest(request.CapabilityId, ex.Message); }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested) { throw; }
        catch (InspectionUpdateExecutionException ex) { ClearContext(preview.ContextKey); return ActionResult.NotReady(request.CapabilityId, ex.Message, ex.State); }
        catch (Exception ex) { ClearContext(preview.ContextKey); return ActionResult.NotReady(request.CapabilityId, ex.Message, new { ApplicationStateUnknown = false }); }
    }
    public ReadResult Read(ReadRequest request)
    {
        if (!((IReadHandler)this).CanHandle(request.CapabilityId)) return ReadResult.NotSupported(request.CapabilityId);
        // The provenance is built before the disposed check, so the not-ready result still carries
        // it.
        var provenance = new ReadProvenance { CapabilityId = request.CapabilityId, Handler = nameof(InspectionAssetUpdateMcpService), Source = "inspectionAssetUpdate" };
        if (Volatile.Read(ref disposed)) return ReadResult.NotReady(null, provenance, "The MCP generation has ended.");
        try
        {
            request.CancellationToken.ThrowIfCancellationRequested();
            object value;
            switch (request.CapabilityId)
            {
                case "asset.inspection.assetUpdate.metadata.read": UpdateJson.Object(request.Arguments, "inspectionKind"); value = runner.ReadMetadata(UpdateJson.Kind(request.Arguments), request.CancellationToken); break;
                case "asset.inspection.assetUpdate.resolutionOptions.read":
                    UpdateJson.Object(request.Arguments, "previewId", "rowKey");
                    var resolutionPreview = Find(UpdateJson.String(request.Arguments, "previewId", true)!, request.TrustedCallerId);
                    var rowKey = UpdateJson.String(request.Arguments, "rowKey", true)!;
                    // Options are only served for a row in the caller's own preview whose status
                    // is "Invalid" and that names an asset field; any other row gives
                    // InvalidRequest.
                    if (!resolutionPreview.Rows.Any(r => r.RowKey == rowKey && r.Status == "Invalid" && r.AssetField.Length > 0))
                        throw new ArgumentException("rowKey must identify an invalid field value in this preview.");
                    value = runner.ReadResolutionOptions(resolutionPreview, rowKey, request.CancellationToken);
                    break;
                case "asset.inspection.assetUpdate.preview.rows.read":
                    // Rows are paged from the cached snapshot without calling the runner, and Find
                    // still rejects the preview if the active context has changed.
                    var selectedPreview = Find(UpdateJson.String(request.Arguments, "previewId", true)!, request.TrustedCallerId);
                    value = InspectionUpdatePaging.Page(selectedPreview.Rows, request.Arguments, "previewId");
                    break;
                case "asset.inspection.assetUpdate.history.rows.read":
                    // The paging arguments are checked before the runner reads the history rows.
                    InspectionUpdatePaging.Validate<InspectionUpdateRow>(request.Arguments, "batchId");
                    value = InspectionUpdatePaging.Page(runner.ReadHistoryRows(UpdateJson.Guid(request.Arguments, "batchId"), request.CancellationToken), request.Arguments, "batchId");
                    break;
                // Only history.read reaches this branch, because CanHandle admits just five read
                // ids.
                default:
                    InspectionUpdatePaging.Validate<InspectionUpdateHistoryEntry>(request.Arguments);
                    value = InspectionUpdatePaging.Page(runner.ReadHistory(request.CancellationToken), request.Arguments);
                    break;
            }
            return ReadResult.Success(value, provenance);
        }
        catch (ArgumentException ex) { return ReadResult.InvalidRequest(request.CapabilityId, ex.Message); }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested) { throw; }
        catch (Exception ex) { return ReadResult.NotReady(null, provenance, ex.Message); }
    }
    private void Store(InspectionUpdatePreview preview, string? caller)
    {
        // Bound critical state: retain metadata and a bounded row snapshot. Callers must use paged
        // reads or request a smaller valid inspectionIds scope instead of requesting thousands of fields.
        var rowBytes = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(preview.Rows).Length;
        // Serialization and this size check run outside the lock; an oversize preview throws and
        // nothing is cached.
        if (rowBytes > MaximumPreviewBytes) throw new InvalidOperationException("Preview exceeds the bounded snapshot size. Use a smaller explicit inspectionIds scope.");
        lock (gate)
        {
            if (disposed) throw new InvalidOperationException("The MCP generation has ended.");
            // Expired entries are removed first, so they count toward neither the per-owner limit
            // nor the global limits.
            Prune();
            var owner = caller ?? "trusted-in-process";
            // The owner keeps only its three previews with the latest deadlines, so it holds at
            // most four once the new one is added. Next, entries with the earliest deadlines are
            // evicted until fewer than 32 remain and the cached bytes plus rowBytes fit in 32 MiB;
            // for example, 30 MiB cached plus 4 MiB new evicts until 28 MiB or less remains.
            foreach (var id in previews.Where(p => p.Value.Caller == owner).OrderByDescending(p => p.Value.Deadline).Skip(3).Select(p => p.Key).ToArray()) previews.Remove(id);
            while (previews.Count >= 32 || previews.Values.Sum(p => p.Bytes) + rowBytes > MaximumCachedBytes) previews.Remove(previews.OrderBy(p => p.Value.Deadline).First().Key);
            // "N" formats the Guid as 32 hex digits without hyphens.
            preview.PreviewId = Guid.NewGuid().ToString("N");
            // ExpiresAt and the cache deadline are the same instant, five minutes after now.
            preview.ExpiresAt = utcNow().AddMinutes(5);
            previews.Add(preview.PreviewId, new(owner, preview, preview.ExpiresAt, rowBytes));
        }
    }
    /// <summary>
    /// A null caller maps to the same owner name that Store uses, so in-process previews are only
    /// found by null callers.
    /// </summary>
    private InspectionUpdatePreview Find(string id, string? caller)
    {
        InspectionUpdatePreview value;
        lock (gate)
        {
            Prune();
            if (disposed || !previews.TryGetValue(id, out var cached) || cached.Caller != (caller ?? "trusted-in-process")) throw new InvalidOperationException("Preview is unavailable or expired. Generate a new preview.");
            value = cached.Preview;
        }
        // The context key is compared after the lock is released, so runner.GetContextKey runs
        // without holding gate.
        if (value.ContextKey != runner.GetContextKey()) throw new InvalidOperationException("The active project or registration changed. Generate a new preview.");
        return value;
    }
    private void Prune()
    {
        // Entries whose deadline is at or before now are removed; both callers hold gate when they
        // call this.
        foreach (var id in previews.Where(p => p.Value.Deadline <= utcNow()).Select(p => p.Key).ToArray()) previews.Remove(id);
    }
    private void ClearContext(string context)
    {
        lock (gate)
        {
            // Removes every preview whose ContextKey equals context, whoever owns it.
            foreach (var id in previews.Where(p => p.Value.Preview.ContextKey == context).Select(p => p.Key).ToArray()) previews.Remove(id);
        }
    }
    /// <summary>
    /// Clearing under the lock means a Store or Find waiting on gate then sees disposed and throws.
    /// </summary>
    public void Dispose() { lock (gate) { disposed = true; previews.Clear(); } }
    /// <summary>
    /// Bytes is the serialized row size counted toward MaximumCachedBytes.
    /// </summary>
    private sealed record CachedPreview(string Caller, InspectionUpdatePreview Preview, DateTimeOffset Deadline, int Bytes);
}
