#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// Neutral row view used for pipe-inspection dropdowns.
    /// </summary>
    public sealed class PipeInspectionDefectCodeStandardOption
    {
        /// <summary>
        /// Dropdown value (standard identifier).
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Human-readable dropdown label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Stable standard identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Human-readable standard name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Seed revision.
        /// </summary>
        public int Revision { get; set; }

        /// <summary>
        /// True for built-in workflow rows.
        /// </summary>
        public bool IsBuiltIn { get; set; }
    }

    /// <summary>
    /// Pure domain helper for saved pipe-inspection standard state and dropdown option mapping.
    /// </summary>
    public static class PipeInspectionDefectCodeStandardSelection
    {
        /// <summary>
        /// Resolves the saved standard, falling back to PACP v7 and then the first available standard.
        /// </summary>
        public static DefectCodeStandard Resolve(PipeInspectionInfo inspectionInfo, IEnumerable<DefectCodeStandard> standards)
        {
            // A null inspection is rejected. A null standards sequence is treated as an empty
            // catalog.
            if (inspectionInfo == null)
            {
                throw new ArgumentNullException(nameof(inspectionInfo));
            }

            // The catalog is materialised once so the three lookups below do not enumerate the
            // caller's sequence again.
            var available = (standards ?? Enumerable.Empty<DefectCodeStandard>()).ToList();
            // IDs are compared case-insensitively. A null or unknown saved Id matches nothing and
            // falls through to the fallbacks.
            var selected = available.FirstOrDefault(item =>
                string.Equals(item.Id, inspectionInfo.DefectCodeStandardId, StringComparison.OrdinalIgnoreCase));

            // The fallback order is saved Id, then PACP v7, then the first standard in catalog
            // order. The result is null only when the catalog is empty. Resolving never writes to
            // inspectionInfo, so a fallback is not persisted until Apply is called.
            return selected
                ?? available.FirstOrDefault(item => string.Equals(item.Id, DefectCodeStandardIds.PacpV7, StringComparison.OrdinalIgnoreCase))
                ?? available.FirstOrDefault();
        }

        /// <summary>
        /// Creates dropdown options for an already-resolved offline standard catalog.
        /// </summary>
        public static IReadOnlyList<PipeInspectionDefectCodeStandardOption> CreateOptions(IEnumerable<DefectCodeStandard> standards)
        {
            // Value and Id both carry the standard Id, so the selected dropdown value can be
            // passed straight to Apply. Catalog order is preserved.
            return (standards ?? Enumerable.Empty<DefectCodeStandard>())
                .Select(item => new PipeInspectionDefectCodeStandardOption
                {
                    Value = item.Id,
                    Label = item.Name,
                    Id = item.Id,
                    Name = item.Name,
                    Revision = item.Revision,
                    IsBuiltIn = item.IsBuiltIn
                })
                .ToList();
        }

        /// <summary>
        /// Applies an available standard to in-memory pipe inspection state.
        /// </summary>
        public static DefectCodeStandard Apply(PipeInspectionInfo inspectionInfo, string standardId, IEnumerable<DefectCodeStandard> standards)
        {
            if (inspectionInfo == null)
            {
                throw new ArgumentNullException(nameof(inspectionInfo));
            }

            // Surrounding whitespace is removed before matching, so " pacp-v7 " selects "pacp-v7".
            var normalizedId = standardId?.Trim();
            if (string.IsNullOrWhiteSpace(normalizedId))
            {
                // A null, empty or whitespace Id is reported as InvalidOperationException, the
                // same type as an unknown Id, rather than ArgumentException.
                throw new InvalidOperationException("Pipe inspection defect-code standard ID is required.");
            }

            var available = (standards ?? Enumerable.Empty<DefectCodeStandard>()).ToList();
            var selected = available.FirstOrDefault(item =>
                string.Equals(item.Id, normalizedId, StringComparison.OrdinalIgnoreCase));
            if (selected == null)
            {
                // The message lists every candidate as "Id (Name)", for example "pacp-v6 (PACP
                // v6), pacp-v7 (PACP v7)". It says "none" for an empty catalog.
                var identities = string.Join(", ", available.Select(item => item.Id + " (" + item.Name + ")"));
                var exception = new InvalidOperationException(
                    "Pipe inspection defect-code standard '" + normalizedId + "' is unavailable. Available standards: " +
                    (string.IsNullOrWhiteSpace(identities) ? "none" : identities) + ".");
                // The trimmed requested Id is stored in Exception.Data under this type as key, so
                // a handler can recover it without parsing the message.
                exception.Data[typeof(PipeInspectionDefectCodeStandardSelection)] = normalizedId;
                throw exception;
            }

            // Writes happen only after every check has passed, so a failed Apply leaves the
            // inspection untouched. The catalog's casing of the Id is stored, not the caller's
            // text, and the revision is pinned to the selected row's current value.
            inspectionInfo.DefectCodeStandardId = selected.Id;
            inspectionInfo.DefectCodeStandardRevision = selected.Revision;
            return selected;
        }
    }
}
