#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// Pure domain helper for saved manhole-inspection standard state and dropdown option mapping.
    /// The exact saved ID and pinned revision remain persisted independently of display rows.
    /// </summary>
    public static class ManholeInspectionDefectCodeStandardSelection
    {
        /// <summary>
        /// Resolves the saved standard, falling back to MACP v7 and then the first available standard.
        /// </summary>
        public static DefectCodeStandard Resolve(ManholeInspectionInfo inspectionInfo, IEnumerable<DefectCodeStandard> standards)
        {
            // Same rules as the pipe resolver: a null inspection throws, and a null catalog counts
            // as empty.
            if (inspectionInfo == null)
            {
                throw new ArgumentNullException(nameof(inspectionInfo));
            }

            var available = (standards ?? Enumerable.Empty<DefectCodeStandard>()).ToList();
            var selected = available.FirstOrDefault(item =>
                string.Equals(item.Id, inspectionInfo.DefectCodeStandardId, StringComparison.OrdinalIgnoreCase));

            // The fallback order is saved Id, then MACP v7, then the first standard in catalog
            // order. The result is null only for an empty catalog, and nothing is written back to
            // the inspection.
            return selected
                ?? available.FirstOrDefault(item => string.Equals(item.Id, DefectCodeStandardIds.MacpV7, StringComparison.OrdinalIgnoreCase))
                ?? available.FirstOrDefault();
        }

        /// <summary>
        /// Creates dropdown options for an already-resolved offline standard catalog.
        /// </summary>
        public static IReadOnlyList<PipeInspectionDefectCodeStandardOption> CreateOptions(IEnumerable<DefectCodeStandard> standards)
        {
            // Delegates to the pipe mapping, so manhole dropdowns use the same option type and the
            // same Value/Id convention.
            return PipeInspectionDefectCodeStandardSelection.CreateOptions(standards);
        }

        /// <summary>
        /// Applies an available standard to in-memory manhole inspection state.
        /// </summary>
        public static DefectCodeStandard Apply(ManholeInspectionInfo inspectionInfo, string standardId, IEnumerable<DefectCodeStandard> standards)
        {
            if (inspectionInfo == null)
            {
                throw new ArgumentNullException(nameof(inspectionInfo));
            }

            var normalizedId = standardId?.Trim();
            // The Id is trimmed first, so whitespace-only input is rejected here rather than
            // reported as unavailable.
            if (string.IsNullOrWhiteSpace(normalizedId))
            {
                throw new InvalidOperationException("Manhole inspection defect-code standard ID is required.");
            }

            var available = (standards ?? Enumerable.Empty<DefectCodeStandard>()).ToList();
            var selected = available.FirstOrDefault(item =>
                string.Equals(item.Id, normalizedId, StringComparison.OrdinalIgnoreCase));
            if (selected == null)
            {
                var identities = string.Join(", ", available.Select(item => item.Id + " (" + item.Name + ")"));
                var exception = new InvalidOperationException(
                    "Manhole inspection defect-code standard '" + normalizedId + "' is unavailable. Available standards: " +
                    (string.IsNullOrWhiteSpace(identities) ? "none" : identities) + ".");
                // The Data key is this type, not the pipe helper's type, so a handler can tell
                // which asset's selection rejected the Id.
                exception.Data[typeof(ManholeInspectionDefectCodeStandardSelection)] = normalizedId;
                throw exception;
            }

            // Runs only after validation. It stores the catalog's Id casing and pins the selected
            // row's revision.
            inspectionInfo.DefectCodeStandardId = selected.Id;
            inspectionInfo.DefectCodeStandardRevision = selected.Revision;
            return selected;
        }
    }
}
