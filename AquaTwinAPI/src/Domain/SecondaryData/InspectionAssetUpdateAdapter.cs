/*
 * Names the capability ids for inspection asset updates and declares the runner behind them. A
 * forward update goes Prepare then Apply. A revert reads history, picks a batch id, and goes
 * PrepareRevert then Revert on that batch. Every call takes a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class InspectionAssetUpdateCapabilities
{
    /// <summary>
    /// Five ids end in ".read" and name queries; Apply and Revert are the two ids without that
    /// suffix.
    /// </summary>
    public const string Metadata = "asset.inspection.assetUpdate.metadata.read";
    public const string PreviewRows = "asset.inspection.assetUpdate.preview.rows.read";
    public const string ResolutionOptions = "asset.inspection.assetUpdate.resolutionOptions.read";
    public const string History = "asset.inspection.assetUpdate.history.read";
    public const string HistoryRows = "asset.inspection.assetUpdate.history.rows.read";
    public const string Apply = "asset.inspection.assetUpdate.apply";
    public const string Revert = "asset.inspection.assetUpdate.revert";
}

public interface IInspectionAssetUpdateRunner
{
    /// <summary>
    /// Returns a context key string; no other member of this interface takes it as input.
    /// </summary>
    string GetContextKey();

    object ReadMetadata(string inspectionKind, CancellationToken token);

    InspectionUpdatePreview Prepare(InspectionUpdateArguments arguments, CancellationToken token);

    /// <summary>
    /// Resolution options come from a prepared preview and a single row key, and are returned as an
    /// untyped object.
    /// </summary>
    object ReadResolutionOptions(
        InspectionUpdatePreview preview,
        string rowKey,
        CancellationToken token);

    IReadOnlyList<InspectionUpdateHistoryEntry> ReadHistory(CancellationToken token);

    IReadOnlyList<InspectionUpdateRow> ReadHistoryRows(Guid batchId, CancellationToken token);

    /// <summary>
    /// Builds the same InspectionUpdatePreview type from a batch id that Revert then takes, along
    /// with that same batch id.
    /// </summary>
    InspectionUpdatePreview PrepareRevert(Guid batchId, CancellationToken token);

    /// <summary>
    /// Apply takes the preview and the same InspectionUpdateArguments type that Prepare took, plus
    /// an execution-start authorization, and returns an untyped object.
    /// </summary>
    object Apply(
        InspectionUpdatePreview preview,
        InspectionUpdateArguments arguments,
        ExecutionStartAuthorization authorization,
        CancellationToken token);

    object Revert(
        InspectionUpdatePreview preview,
        Guid batchId,
        ExecutionStartAuthorization authorization,
        CancellationToken token);
}
