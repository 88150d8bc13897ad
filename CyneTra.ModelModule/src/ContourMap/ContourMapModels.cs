using System.Collections.Generic;

namespace CyneTra.ModelModule.ContourMap
{
    /// <summary>What ContourMapService.CreateAsync interpolates: a junction field over a scope.</summary>
    public sealed class ContourMapCreateRequest
    {
        public string Field { get; init; } = string.Empty;
        public ContourMapScope Scope { get; init; } = ContourMapScope.All;
        public IReadOnlyCollection<string> JunctionIds { get; init; }
        public bool PersistField { get; init; }
    }

    /// <summary>The outcome of a contour map run, failed or not.</summary>
    public sealed class ContourMapCreateResult
    {
        public bool Success { get; init; }
        public string Field { get; init; } = string.Empty;
        public ContourMapScope Scope { get; init; }
        public int ScopeCount { get; init; }
        public int PointCount { get; init; }
        public int SkippedCount { get; init; }
        public string OutputRasterName { get; init; } = string.Empty;
        public string OutputRasterPath { get; init; } = string.Empty;
        public string LayerName { get; init; } = string.Empty;
        public string IdwTool { get; init; } = string.Empty;
        public bool Is3DAnalystAvailable { get; init; }
        public int? ErrorCode { get; init; }
        public string FailureReason { get; init; } = string.Empty;
    }

    /// <summary>One junction value written to the DataPoints layer.</summary>
    public sealed class ContourMapPointValue
    {
        public string AssetId { get; init; } = string.Empty;
        public double X { get; init; }
        public double Y { get; init; }
        public double Value { get; init; }
    }

    /// <summary>The junction values of a scope, with how many were looked at and skipped.</summary>
    public sealed class ContourMapPointBuildResult
    {
        public IReadOnlyList<ContourMapPointValue> Points { get; init; } = new List<ContourMapPointValue>();
        public int CandidateCount { get; init; }
        public int SkippedCount { get; init; }
    }
}
