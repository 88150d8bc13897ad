/*
 * Describes an asset query and its answers. Sort keys and computed-field references name a value
 * by source and field, plus optional dataset type, dataset id and table. A computed value is a
 * tree of literals, field references and operator nodes whose operands sit in Args. Filters form a
 * separate tree built with the AssetQueryExpression factories: "criterion" leaves hold one
 * criterion, while "all", "any" and "not" nodes hold children. A query returns full rows, or only
 * matching asset ids through AssetQuerySelectionResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule.Service
{
    /// <summary>
    /// Direction is a free string that defaults to "asc" and is not checked here.
    /// </summary>
    public sealed record AssetQuerySort(
        string Source,
        string Field,
        string Direction = "asc",
        string? DatasetType = null,
        string? DatasetId = null,
        string? Table = null);

    public sealed record AssetQueryComputedFieldDefinition(
        string Name,
        AssetQueryComputedExpression Expression);

    public sealed class AssetQueryComputedExpression
    {
        public decimal? Literal { get; init; }

        public AssetQueryComputedFieldReference? Field { get; init; }

        public string? Operator { get; init; }

        public List<AssetQueryComputedExpression> Args { get; init; } = new();
    }

    public sealed record AssetQueryComputedFieldReference(
        string Source,
        string Field,
        string? DatasetType = null,
        string? DatasetId = null,
        string? Table = null);

    public sealed class AssetQueryExpression
    {
        public string Operator { get; init; } = string.Empty;

        public AssetQueryCriterion? CriterionValue { get; init; }

        public List<AssetQueryExpression> Children { get; init; } = new();

        /// <summary>
        /// Leaves use the operator "criterion" and keep Children empty, while group nodes leave
        /// CriterionValue null.
        /// </summary>
        public static AssetQueryExpression Criterion(AssetQueryCriterion criterion)
        {
            return new AssetQueryExpression { Operator = "criterion", CriterionValue = criterion };
        }

        public static AssetQueryExpression All(params AssetQueryExpression[] children)
        {
            return Group("all", children);
        }

        public static AssetQueryExpression Any(params AssetQueryExpression[] children)
        {
            return Group("any", children);
        }

        /// <summary>
        /// Not goes through Group, so its single operand becomes a one-element Children list.
        /// </summary>
        public static AssetQueryExpression Not(AssetQueryExpression child)
        {
            return Group("not", child);
        }

        private static AssetQueryExpression Group(string op, params AssetQueryExpression[] children)
        {
            // ToList copies the params array, so later changes to the caller's array do not reach
            // this node.
            return new AssetQueryExpression { Operator = op, Children = children.ToList() };
        }
    }

    public sealed class AssetQueryResult : AssetDataResultBase
    {
        public List<AssetQueryRow> Rows { get; init; } = new();
        public int Offset { get; init; }
        public int Limit { get; init; }
        public int Returned { get; init; }
        public bool Truncated { get; init; }
        public bool Partial { get; init; }
    }

    /// <summary>
    /// Result of resolving a criteria expression down to matching asset ids only.
    /// </summary>
    public sealed class AssetQuerySelectionResult : AssetDataResultBase
    {
        public List<string> AssetIds { get; init; } = new();

        public int MatchedCount { get; init; }

        public bool Truncated { get; init; }

        public bool Partial { get; init; }
    }

    public sealed class AssetQueryRow
    {
        public string AssetId { get; init; } = string.Empty;
        /// <summary>
        /// Keys compare ignoring case, so "Name" and "name" address the same entry.
        /// </summary>
        public Dictionary<string, object?> Primary { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, object?> DigitalTwin { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Each key maps to a read-only list of read-only records, and only this outer map is given
        /// a case-insensitive comparer here.
        /// </summary>
        public Dictionary<string, IReadOnlyList<IReadOnlyDictionary<string, object?>>> Secondary { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, object?> Computed { get; init; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
