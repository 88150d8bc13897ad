/*
 * Builds the flat, ordered row list for a scenario tree selector from ScenarioInfo entries. Create
 * counts names case-insensitively and indexes the names that occur exactly once. It then walks the
 * input in order and keeps a scenario only if its name is unique, is not "Base", and its chain of
 * Parenent links reaches Base. A memoized depth-first check rejects cycles, self-parenting, empty
 * parents and missing parents. Row 0 is always a synthetic Base row, and each row's SourceIndex is
 * its position in Rows. Later lookups by id are case-sensitive, but hierarchy resolution ignores
 * case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// SourceIndex equals the row's position in the model's Rows, not its index in the input list.
    /// </summary>
    internal sealed class ScenarioTreeSelectorRow
    {
        internal ScenarioTreeSelectorRow(string sScenarioId, string sParentScenarioId, string sDisplayText, int nSourceIndex)
        {
            ScenarioId = sScenarioId;
            ParentScenarioId = sParentScenarioId;
            DisplayText = sDisplayText;
            SourceIndex = nSourceIndex;
        }

        public string ScenarioId { get; }
        public string ParentScenarioId { get; }
        public string DisplayText { get; }
        public int SourceIndex { get; }
    }

    internal sealed class ScenarioTreeSelectorModel
    {
        internal const string BaseScenarioId = "Base";
        /// <summary>
        /// Used for id lookups after building, so "scen1" does not find a row named "Scen1".
        /// </summary>
        private static readonly StringComparer SelectorScenarioIdComparer = StringComparer.Ordinal;
        /// <summary>
        /// Used for counting, uniqueness and parent resolution. Names that differ only by case
        /// count as the same name.
        /// </summary>
        private static readonly StringComparer HierarchyScenarioIdComparer = StringComparer.OrdinalIgnoreCase;
        private readonly Dictionary<string, ScenarioTreeSelectorRow> m_pRowsById;

        private ScenarioTreeSelectorModel(List<ScenarioTreeSelectorRow> pRows)
        {
            Rows = new ReadOnlyCollection<ScenarioTreeSelectorRow>(pRows);
            // No duplicate key is possible, because kept names are unique ignoring case and never
            // equal "Base".
            m_pRowsById = pRows.ToDictionary(p => p.ScenarioId, SelectorScenarioIdComparer);
        }

        internal IReadOnlyList<ScenarioTreeSelectorRow> Rows { get; }
        internal int Count { get => Rows.Count; }

        /// <summary>
        /// Throws for an index outside 0..Count-1.
        /// </summary>
        internal ScenarioTreeSelectorRow GetByFlatIndex(int nFlatIndex) => Rows[nFlatIndex];
        internal bool TryGetRow(string sScenarioId, out ScenarioTreeSelectorRow pRow)
        {
            if (string.IsNullOrEmpty(sScenarioId))
            {
                pRow = null;
                return false;
            }

            return m_pRowsById.TryGetValue(sScenarioId, out pRow);
        }

        internal string ResolveActiveScenarioId(string sRequestedScenarioId)
        {
            // Any id without an exact ordinal match falls back to Base. For example, "base" or a
            // differently cased name returns "Base".
            return TryGetRow(sRequestedScenarioId, out ScenarioTreeSelectorRow pRow) ? pRow.ScenarioId : BaseScenarioId;
        }

        internal static ScenarioTreeSelectorModel Create(IEnumerable<CyneTra.Core.Info.ScenarioInfo> pScenarioInfos)
        {
            // A null input gives an empty list, so the model has only the Base row.
            List<CyneTra.Core.Info.ScenarioInfo> pScenarios = pScenarioInfos?.ToList() ?? new List<CyneTra.Core.Info.ScenarioInfo>();
            Dictionary<string, int> pNameCounts = CountScenarioNames(pScenarios);
            Dictionary<string, CyneTra.Core.Info.ScenarioInfo> pScenariosByName =
                GetUniqueScenariosByName(pScenarios, pNameCounts);
            // Shared across the whole Create call, so each parent chain is walked once and later
            // scenarios reuse earlier verdicts.
            Dictionary<CyneTra.Core.Info.ScenarioInfo, ScenarioValidationState> pValidationStates =
                new Dictionary<CyneTra.Core.Info.ScenarioInfo, ScenarioValidationState>();
            List<ScenarioTreeSelectorRow> pRows = new List<ScenarioTreeSelectorRow>
            {
                new ScenarioTreeSelectorRow(BaseScenarioId, string.Empty, BaseScenarioId, 0)
            };

            foreach (CyneTra.Core.Info.ScenarioInfo pScenario in pScenarios)
            {
                // The uniqueness test runs first and rejects null entries before they are used as
                // dictionary keys in the parent check.
                if (!IsUniqueNonBaseScenario(pScenario, pNameCounts) ||
                    !IsValidStructuralParent(pScenario, pScenariosByName, pValidationStates))
                {
                    continue;
                }

                // The parent id takes the parent's stored casing. For example, Parenent "scen1"
                // pointing at "Scen1" gives "Scen1". Any casing of base becomes "Base". The
                // indexer cannot miss because a valid chain implies the parent is indexed.
                string sParentScenarioId = HierarchyScenarioIdComparer.Equals(pScenario.Parenent, BaseScenarioId)
                    ? BaseScenarioId
                    : pScenariosByName[pScenario.Parenent].Name;
                string sDisplayText = string.IsNullOrWhiteSpace(pScenario.Comment)
                    ? pScenario.Name
                    : pScenario.Name + ", " + pScenario.Comment;
                // Rows follow input order, so a child listed before its parent also appears before
                // it here.
                pRows.Add(new ScenarioTreeSelectorRow(pScenario.Name, sParentScenarioId, sDisplayText, pRows.Count));
            }

            return new ScenarioTreeSelectorModel(pRows);
        }

        private static Dictionary<string, int> CountScenarioNames(IEnumerable<CyneTra.Core.Info.ScenarioInfo> pScenarioInfos)
        {
            Dictionary<string, int> pNameCounts = new Dictionary<string, int>(HierarchyScenarioIdComparer);
            foreach (CyneTra.Core.Info.ScenarioInfo pScenario in pScenarioInfos)
            {
                // Null, empty and Base-named entries are never counted, so they can never be
                // unique.
                if (pScenario == null || string.IsNullOrEmpty(pScenario.Name) ||
                    HierarchyScenarioIdComparer.Equals(pScenario.Name, BaseScenarioId))
                {
                    continue;
                }

                // A name not yet counted leaves nCount at 0, so its first sighting stores 1.
                pNameCounts.TryGetValue(pScenario.Name, out int nCount);
                pNameCounts[pScenario.Name] = nCount + 1;
            }

            return pNameCounts;
        }

        private static Dictionary<string, CyneTra.Core.Info.ScenarioInfo> GetUniqueScenariosByName(
            IEnumerable<CyneTra.Core.Info.ScenarioInfo> pScenarioInfos, IReadOnlyDictionary<string, int> pNameCounts)
        {
            Dictionary<string, CyneTra.Core.Info.ScenarioInfo> pScenariosByName =
                new Dictionary<string, CyneTra.Core.Info.ScenarioInfo>(HierarchyScenarioIdComparer);
            foreach (CyneTra.Core.Info.ScenarioInfo pScenario in pScenarioInfos)
            {
                if (!IsUniqueNonBaseScenario(pScenario, pNameCounts))
                {
                    continue;
                }

                // Add cannot throw, because only names counted exactly once reach this point.
                pScenariosByName.Add(pScenario.Name, pScenario);
            }

            return pScenariosByName;
        }

        private static bool IsUniqueNonBaseScenario(CyneTra.Core.Info.ScenarioInfo pScenario,
            IReadOnlyDictionary<string, int> pNameCounts)
        {
            // Entries "A" and "a" both count toward the same name, giving 2, so both are excluded
            // along with any children.
            return pScenario != null && !string.IsNullOrEmpty(pScenario.Name) &&
                   !HierarchyScenarioIdComparer.Equals(pScenario.Name, BaseScenarioId) &&
                   pNameCounts.TryGetValue(pScenario.Name, out int nCount) && nCount == 1;
        }

        private static bool IsValidStructuralParent(CyneTra.Core.Info.ScenarioInfo pScenario,
            IReadOnlyDictionary<string, CyneTra.Core.Info.ScenarioInfo> pScenariosByName,
            Dictionary<CyneTra.Core.Info.ScenarioInfo, ScenarioValidationState> pValidationStates)
        {
            // Re-entering a node that is still Visiting means a cycle and returns false. For
            // example, with A→B→A, B becomes Invalid and then A does too.
            if (pValidationStates.TryGetValue(pScenario, out ScenarioValidationState nState))
            {
                return nState == ScenarioValidationState.Valid;
            }

            pValidationStates[pScenario] = ScenarioValidationState.Visiting;
            string sParentName = pScenario.Parenent;
            bool blnValid;
            // Every valid chain must end at Base, so an empty parent is a broken root.
            if (string.IsNullOrEmpty(sParentName))
            {
                blnValid = false;
            }
            else if (HierarchyScenarioIdComparer.Equals(sParentName, BaseScenarioId))
            {
                blnValid = true;
            }
            else if (HierarchyScenarioIdComparer.Equals(sParentName, pScenario.Name))
            {
                blnValid = false;
            }
            else if (!pScenariosByName.TryGetValue(sParentName, out CyneTra.Core.Info.ScenarioInfo pParentScenario))
            {
                blnValid = false;
            }
            else
            {
                blnValid = IsValidStructuralParent(pParentScenario, pScenariosByName, pValidationStates);
            }

            // The final verdict replaces Visiting, so later calls return it without walking again.
            pValidationStates[pScenario] = blnValid ? ScenarioValidationState.Valid : ScenarioValidationState.Invalid;
            return blnValid;
        }

        private enum ScenarioValidationState
        {
            Visiting,
            Valid,
            Invalid
        }
    }
}
