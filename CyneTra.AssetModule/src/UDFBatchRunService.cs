using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.UDF;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Options for running a saved UDF profile for each sequence.
    /// </summary>
    internal sealed class UDFBatchRunOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether assigned results should be colored.
        /// </summary>
        public bool ApplyColorMap { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether each result should be persisted.
        /// </summary>
        public bool PersistResults { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the asset model should be persisted.
        /// </summary>
        public bool PersistAssetModel { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the run continues after a failed sequence.
        /// </summary>
        public bool ContinueOnError { get; set; } = true;
    }

    /// <summary>
    /// Identifies the sequence currently being evaluated.
    /// </summary>
    internal sealed class UDFBatchRunProgress
    {
        /// <summary>
        /// Gets completed sequence count across all selected zones.
        /// </summary>
        public int CompletedSequences { get; init; }

        /// <summary>
        /// Gets total sequence count across all selected zones.
        /// </summary>
        public int TotalSequences { get; init; }

        /// <summary>
        /// Gets the completion percentage.
        /// </summary>
        public int PercentComplete => TotalSequences < 1
            ? 100
            : Math.Min(100, 100 * CompletedSequences / TotalSequences);

        /// <summary>
        /// Gets the zone display name.
        /// </summary>
        public string ZoneName { get; init; } = string.Empty;

        /// <summary>
        /// Gets the sequence display name.
        /// </summary>
        public string SequenceName { get; init; } = string.Empty;
    }

    /// <summary>
    /// Records one sequence that did not complete successfully.
    /// </summary>
    internal sealed class UDFBatchRunFailure
    {
        /// <summary>
        /// Zone and sequence names default to empty, so a failure recorded without them still has
        /// non-null text.
        /// </summary>
        public string ZoneName { get; init; } = string.Empty;

        public string SequenceName { get; init; } = string.Empty;

        public string Message { get; init; } = string.Empty;
    }

    /// <summary>
    /// Summarizes a saved-profile batch.
    /// </summary>
    internal sealed class UDFBatchRunResult
    {
        /// <summary>
        /// Totals are fixed when the result is created; the counters below are settable so they can
        /// be updated while the batch runs.
        /// </summary>
        public int TotalZones { get; init; }

        public int TotalSequences { get; init; }

        public int CompletedZones { get; set; }

        public int CompletedSequences { get; set; }

        public int SucceededSequences { get; set; }

        public int WarningSequences { get; set; }

        public int FailedSequences { get; set; }

        /// <summary>
        /// Counts whole zones, kept separate from the per-sequence counters.
        /// </summary>
        public int SkippedZones { get; set; }

        /// <summary>
        /// Set when the batch was stopped before all sequences ran, so the counts describe a
        /// partial run.
        /// </summary>
        public bool Cancelled { get; set; }

        /// <summary>
        /// Get-only but mutable. It starts empty, so it is never null and callers add to it rather
        /// than replace it.
        /// </summary>
        public List<UDFBatchRunFailure> Failures { get; } = new();
    }
}
