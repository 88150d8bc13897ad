/*
 * Flattens survey inspections into one list of defect rows. Each usable condition becomes one of
 * two kinds of row. A single-position row comes from a connection or from a condition with no
 * continuous relation. A span row pairs a condition whose relation starts with "F" with the start
 * condition returned by the inspection's GetStartContinuos. Project walks inspections and their
 * conditions in the given order, and ToPointRow builds the single-position rows. Both kinds pass
 * the score through NormalizeScore and keep the original value in RawScore.
 */
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule.Service.Inspection;

/// <summary>
/// One output row; point and connection rows leave StartConditionID and EndConditionID null and set
/// StartDistance equal to EndDistance.
/// </summary>
public sealed class PipeInspectionDefectRow
{
    public long InspectionID { get; init; }
    public string PipeID { get; init; } = string.Empty;
    public long ConditionID { get; init; }
    public long? StartConditionID { get; init; }
    public long? EndConditionID { get; init; }
    public string Code { get; init; } = string.Empty;
    public double Score { get; init; }
    public double RawScore { get; init; }
    public string DefectType { get; init; } = "point";
    public double StartDistance { get; init; }
    public double EndDistance { get; init; }
    public double Length { get; init; }
    public string Continuous { get; init; } = string.Empty;
    public string Source { get; init; } = "Condition";
}

public static class PipeInspectionDefectProjection
{
    /// <summary>
    /// A null sequence yields an empty list. Null inspections, inspections without conditions, null
    /// conditions and conditions with a blank code produce no row.
    /// </summary>
    public static IReadOnlyList<PipeInspectionDefectRow> Project(
        IEnumerable<CyneTra.Core.Survey.Inspection> inspections)
    {
        var rows = new List<PipeInspectionDefectRow>();
        foreach (var inspection in inspections ?? Array.Empty<CyneTra.Core.Survey.Inspection>())
        {
            if (inspection?.Conditions == null || inspection.Conditions.Count == 0)
            {
                continue;
            }

            foreach (var condition in inspection.Conditions)
            {
                if (condition == null || string.IsNullOrWhiteSpace(condition.PACP_Code))
                {
                    continue;
                }

                // Connection codes are checked before the continuous relation, so a connection
                // becomes a point row even when its Continuous value is set.
                if (Condition.IsConnection(condition.PACP_Code))
                {
                    rows.Add(ToPointRow(inspection, condition, "connection"));
                    continue;
                }

                var relation = condition.Continuous?.Trim() ?? string.Empty;
                if (string.IsNullOrWhiteSpace(relation))
                {
                    rows.Add(ToPointRow(inspection, condition, "point"));
                    continue;
                }

                // Non-empty relations that do not start with "F" add nothing; only a condition
                // carrying an "F" relation can emit a span row.
                if (!relation.StartsWith("F", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var startCondition = inspection.GetStartContinuos(condition);
                if (startCondition == null)
                {
                    continue;
                }

                // Negative distances are clamped to zero before the length is taken, e.g. start -2
                // and end 5 give 0 to 5, length 5. Because of the absolute value, start 12.3 and
                // end 4.0 still give length 8.3, with StartDistance kept at 12.3.
                var startDistance = Math.Max(0, startCondition.Distance);
                var endDistance = Math.Max(0, condition.Distance);
                var length = Math.Abs(endDistance - startDistance);

                // Spans whose clamped ends coincide are dropped rather than emitted as zero-length
                // rows.
                if (length <= 0)
                {
                    continue;
                }

                rows.Add(new PipeInspectionDefectRow
                {
                    InspectionID = inspection.InspectionID,
                    PipeID = inspection.PipeID ?? string.Empty,
                    ConditionID = condition.ConditionID,
                    StartConditionID = startCondition.ConditionID,
                    EndConditionID = condition.ConditionID,
                    Code = condition.PACP_Code ?? string.Empty,
                    Score = NormalizeScore(condition.Score),
                    RawScore = condition.Score,
                    DefectType = "continuous",
                    StartDistance = startDistance,
                    EndDistance = endDistance,
                    Length = length,
                    Continuous = relation
                });
            }
        }

        return rows;
    }

    private static PipeInspectionDefectRow ToPointRow(
        CyneTra.Core.Survey.Inspection inspection,
        Condition condition,
        string defectType)
    {
        var distance = Math.Max(0, condition.Distance);
        return new PipeInspectionDefectRow
        {
            InspectionID = inspection.InspectionID,
            PipeID = inspection.PipeID ?? string.Empty,
            ConditionID = condition.ConditionID,
            Code = condition.PACP_Code ?? string.Empty,
            Score = NormalizeScore(condition.Score),
            RawScore = condition.Score,
            DefectType = defectType,
            StartDistance = distance,
            EndDistance = distance,
            Length = 1,
            Continuous = condition.Continuous ?? string.Empty
        };
    }

    /// <summary>
    /// Clamps to 1..5 and rounds halves away from zero: 0.4 gives 1, 2.5 gives 3, 3.49 gives 3, 7
    /// gives 5.
    /// </summary>
    private static double NormalizeScore(double score)
    {
        if (score < 1) { return 1; }
        if (score > 5) { return 5; }
        return Math.Round(score, 0, MidpointRounding.AwayFromZero);
    }
}
