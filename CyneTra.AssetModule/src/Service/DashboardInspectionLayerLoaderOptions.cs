/*
 * Immutable records: optional folder, category and inspection-name settings for loading inspection
 * layers, plus a progress report with stage, layer and item counts.
 */
namespace CyneTra.AssetModule.Service;

public sealed record DashboardInspectionLayerLoaderOptions(
    string ProjectFolder = null,
    string AssetCategory = null,
    string ActiveInspectionName = null);

public sealed record DashboardInspectionLayerProgress(
    string Stage,
    string LayerId,
    string LayerLabel,
    int CompletedItems,
    int TotalItems,
    bool IsComplete);
