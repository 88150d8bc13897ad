/*
 * Defines private nested records for the partial AquaViewModelModuleRuntimeDataSource class: a map
 * display frame session that pairs fixed identity and model data with settable slots for engines
 * and results, a manifest shape for a valve criticality disk cache, and a container for sewer
 * simulation report data.
 */
using AquaTwinAPI.Clients.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AssetModule.Service;
using System;
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.AquaView;

public sealed partial class AquaViewModelModuleRuntimeDataSource : IAquaViewDataSource, IAquaViewTerrainPreparer, IAquaViewFloodViewerExporter
{
    /// <summary>
    /// Because this is a record, equality compares every field, including the backing fields of the
    /// settable properties below, so two sessions stop being equal once their stored values differ.
    /// </summary>
    private sealed record MapDisplayFrameSession(
        string ProjectFolder,
        string AssetCategory,
        AquaViewHostKind HostKind,
        string ScenarioName,
        string ArtifactToken,
        object Model,
        AquaViewMapDisplayModelSnapshot Snapshot,
        Lazy<MapDisplayRunResultService.FrameReader> Reader)
    {
        public AquaViewMapDisplayReadEngine? BaseEngine { get; set; }

        public AquaViewMapDisplayReadEngine? PropertyEngine { get; set; }

        public AquaViewMapDisplayReadEngine? ReadEngine { get; set; }

        public AquaViewMapDisplayModelSnapshot? SnapshotWithRegisteredAttributes { get; set; }

        public object? RunSummaryModel { get; set; }

        public string? RunSummaryUnavailableReason { get; set; }

        public AquaViewWaterStatisticsReader? ColumnReader { get; set; }

        public bool ColumnReaderUnavailable { get; set; }

        public bool SummaryAttempted { get; set; }
    }

    private sealed record ValveCriticalityDiskCacheManifest(
        string Format,
        int Version,
        DateTime ExportedAtUtc,
        string Signature,
        string PayloadFile,
        string PoundLayerFile);

    /// <summary>
    /// Either date may be null independently of the rows and warnings.
    /// </summary>
    private sealed record SewerSimulationReportData(
        DateTime? StartingDate,
        DateTime? EndingDate,
        IReadOnlyList<SewerSimulationPumpRuntimeRow> PumpRows,
        IReadOnlyList<string> Warnings);
}
