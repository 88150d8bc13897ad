using System.Collections.Generic;
using CyneTra.Core.Info;
using CyneTra.ModelModule;

namespace CyneTra.ArcGISProUI.AquaViewHost;

/// <summary>
/// Flood Viewer 的 Timeline 合同。
/// </summary>
/// <param name="TotalTimesteps">Timeline 时间步总数。</param>
/// <param name="TimelineLabels">Timeline 顺序标签。</param>
internal sealed record FloodViewerTimeline(
    int TotalTimesteps,
    IReadOnlyList<string> TimelineLabels);

/// <summary>
/// Dashboard / Map Display 发起请求时绑定的宿主快照。
/// </summary>
internal sealed record FloodViewerLaunchBinding(
    string ScenarioName,
    string TwoDModelName,
    string ModelPath,
    List<MeshRecord> MeshRecords,
    string SourceOutputFilePath,
    FloodViewerTimeline Timeline,
    AquaViewSourceSpatialReferenceHint SourceSpatialReference);
