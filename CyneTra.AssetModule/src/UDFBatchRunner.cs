/*
 * Runs every sequence of each zone in turn through UDFUtl and tallies the outcomes into a
 * UDFBatchRunResult. Progress is reported before and after each sequence. The cancellation
 * delegate is checked only before each zone and each sequence, so a sequence that has started
 * always runs to the end. After each sequence the zone and the sequence results can be saved
 * through AssetService. While the model's Dirty flag is set, the asset model is saved after each
 * zone and once more in a finally block.
 */
using CyneTra.Application;
using CyneTra.Core.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule;

/// <summary>
/// All options default to true. With ContinueOnError false, the run stops after the first failed
/// sequence.
/// </summary>
public sealed class UDFBatchRunOptions {
    public bool PersistResults { get; set; } = true;
    public bool PersistAssetModel { get; set; } = true;
    public bool ContinueOnError { get; set; } = true;
    public bool ApplyColorMap { get; set; } = true;
}

public sealed class UDFBatchRunFailure {
    public string ZoneName { get; set; } = string.Empty;
    public string SequenceName { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}

public sealed class UDFBatchRunProgress {
    public string ZoneName { get; set; } = string.Empty;
    public string SequenceName { get; set; } = string.Empty;
    public int CompletedSequences { get; set; }
    public int TotalSequences { get; set; }
    /// <summary>
    /// Uses integer division, so 3 of 8 sequences gives 100*3/8 = 37. When there are no sequences
    /// at all it reports 100.
    /// </summary>
    public int PercentComplete => TotalSequences < 1 ? 100 : Math.Min(100, 100 * CompletedSequences / TotalSequences);
}

public sealed class UDFBatchRunResult {
    public int TotalZones { get; set; }
    public int TotalSequences { get; set; }
    public int CompletedZones { get; set; }
    /// <summary>
    /// Counts every sequence that was attempted, whether it failed or succeeded.
    /// </summary>
    public int CompletedSequences { get; set; }
    public int SucceededSequences { get; set; }
    /// <summary>
    /// These are also counted in SucceededSequences, so this is a subset of that number.
    /// </summary>
    public int WarningSequences { get; set; }
    public int FailedSequences { get; set; }
    /// <summary>
    /// Null zones and zones without sequences are counted here and also in CompletedZones.
    /// </summary>
    public int SkippedZones { get; set; }
    public bool Cancelled { get; set; }
    public List<UDFBatchRunFailure> Failures { get; } = new();
}

internal static class UDFBatchRunner {
    public static async Task<UDFBatchRunResult> RunAsync(
        IReadOnlyList<UDFZoneInfo> zones,
        UDFAssetModelInfo udfModel,
        UDFBatchRunOptions options,
        Func<bool> cancellationRequested = null,
        Action<UDFBatchRunProgress> reportProgress = null) {
        // Null arguments are replaced with defaults, so a null zone list returns an empty result
        // instead of throwing.
        zones ??= Array.Empty<UDFZoneInfo>();
        udfModel ??= new UDFAssetModelInfo();
        options ??= new UDFBatchRunOptions();

        UDFBatchRunResult result = new() {
            TotalZones = zones.Count,
            TotalSequences = zones.Sum(zone => zone?.Sequences?.Count ?? 0)
        };

        try {
            foreach (UDFZoneInfo zone in zones) {
                if (IsCancellationRequested(cancellationRequested)) {
                    result.Cancelled = true;
                    break;
                }

                if (zone == null || zone.Sequences == null || zone.Sequences.Count < 1) {
                    result.SkippedZones++;
                    result.CompletedZones++;
                    continue;
                }

                bool completedZone = true;
                foreach (UDFSequenceInfo sequence in zone.Sequences) {
                    if (IsCancellationRequested(cancellationRequested)) {
                        result.Cancelled = true;
                        completedZone = false;
                        break;
                    }

                    // This report shows the count before the sequence runs. The report after it
                    // includes the sequence.
                    reportProgress?.Invoke(CreateProgress(result, zone, sequence));

                    bool succeeded = false;
                    try {
                        succeeded = await UDFUtl.RunSequenceAsync(zone, sequence, udfModel);
                        if (succeeded) {
                            // If populating the GIS data throws, the catch below marks the
                            // sequence as failed and it is never counted as succeeded.
                            await UDFUtl.PopulateSequenceGISData(zone, sequence, options.ApplyColorMap);
                            result.SucceededSequences++;
                            if (sequence.Status == SequenceStatus.Warning) {
                                result.WarningSequences++;
                            }
                        } else {
                            // The failure message comes from the sequence itself. AddFailure
                            // replaces a blank message with a default text.
                            sequence.SeqResults = null;
                            sequence.Status = SequenceStatus.Failure;
                            AddFailure(result, zone, sequence, sequence.Message);
                        }
                    } catch (Exception ex) {
                        succeeded = false;
                        sequence.SeqResults = null;
                        sequence.Status = SequenceStatus.Failure;
                        sequence.Message = ex.Message;
                        AddFailure(result, zone, sequence, ex.Message);
                    }

                    // This also runs for failed sequences, so their cleared results and Failure
                    // status are saved as well.
                    if (options.PersistResults) {
                        PersistSequence(zone, sequence, result);
                    }

                    result.CompletedSequences++;
                    reportProgress?.Invoke(CreateProgress(result, zone, sequence));

                    // The zone is then not counted as completed, and the check after the zone ends
                    // the outer loop.
                    if (!succeeded && !options.ContinueOnError) {
                        completedZone = false;
                        break;
                    }
                }

                if (completedZone) {
                    result.CompletedZones++;
                }

                // Saving after each zone keeps the model changes from finished zones if a later
                // step aborts the run.
                if (options.PersistAssetModel && udfModel.Dirty) {
                    SaveAssetModel(udfModel);
                }

                if (result.Cancelled || (!completedZone && !options.ContinueOnError)) {
                    break;
                }
            }
        } finally {
            // Saves again if the model is still dirty, including when the loop ends by break or an
            // exception leaves it.
            if (options.PersistAssetModel && udfModel.Dirty) {
                SaveAssetModel(udfModel);
            }
        }

        return result;
    }

    private static bool IsCancellationRequested(Func<bool> cancellationRequested) {
        return cancellationRequested != null && cancellationRequested();
    }

    private static UDFBatchRunProgress CreateProgress(UDFBatchRunResult result, UDFZoneInfo zone, UDFSequenceInfo sequence) {
        return new UDFBatchRunProgress {
            ZoneName = zone.Name ?? string.Empty,
            SequenceName = sequence?.Name ?? string.Empty,
            CompletedSequences = result.CompletedSequences,
            TotalSequences = result.TotalSequences
        };
    }

    private static void AddFailure(UDFBatchRunResult result, UDFZoneInfo zone, UDFSequenceInfo sequence, string message) {
        result.FailedSequences++;
        result.Failures.Add(new UDFBatchRunFailure {
            ZoneName = zone.Name ?? string.Empty,
            SequenceName = sequence?.Name ?? string.Empty,
            Message = string.IsNullOrWhiteSpace(message) ? "The sequence could not be simulated." : message
        });
    }

    private static void PersistSequence(UDFZoneInfo zone, UDFSequenceInfo sequence, UDFBatchRunResult result) {
        AssetService svc = AssetService.GetInstance();
        // Save failures are added to Failures without incrementing FailedSequences, so
        // Failures.Count can be larger than FailedSequences.
        if (!svc.SaveUDFZoneInfoToDB(zone)) {
            result.Failures.Add(new UDFBatchRunFailure {
                ZoneName = zone.Name ?? string.Empty,
                SequenceName = sequence?.Name ?? string.Empty,
                Message = "The updated zone settings could not be saved."
            });
        }

        if (!svc.SaveUDFSeqResultToDB(zone.Name ?? string.Empty, sequence)) {
            result.Failures.Add(new UDFBatchRunFailure {
                ZoneName = zone.Name ?? string.Empty,
                SequenceName = sequence.Name ?? string.Empty,
                Message = "The sequence results could not be saved."
            });
        }
    }

    private static void SaveAssetModel(UDFAssetModelInfo udfModel) {
        if (AssetService.GetInstance().SaveUDFAssetModelInfo(udfModel)) {
            // Dirty is cleared only when the save succeeds, so a failed save is tried again after
            // the next zone or in the finally block.
            udfModel.Dirty = false;
        }
    }
}
