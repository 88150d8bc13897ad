/*
 * Holds the metadata kept alongside a saved water output export. It covers counts, report and
 * export timing in seconds, output and run paths with their hashes, and the field list. Every
 * property is init-only, so the object stays fixed once it is built.
 */
using System.Security.Cryptography;

namespace AquaTwinAPI.Domain.PrimaryData;

internal sealed class SavedWaterOutputMetadata
{
    public int AssetCount { get; init; }
    public long TotalRows { get; init; }
    public int ReportStartSeconds { get; init; }
    public int ReportStepSeconds { get; init; }
    public int DurationSeconds { get; init; }
    public int SavedPeriodCount { get; init; }
    public int ExportFirstTimeSeconds { get; init; }
    public int ExportLastTimeSeconds { get; init; }
    public int ExportPeriodCount { get; init; }
    public int EngineCode { get; init; }
    public long OutputByteLength { get; init; }
    /// <summary>
    /// String properties default to empty rather than null when an initializer leaves them out.
    /// </summary>
    public string ScenarioName { get; init; } = "";
    public string AssetType { get; init; } = "";
    public string Mode { get; init; } = "";
    public string OutputPath { get; init; } = "";
    public string OutputSha256 { get; init; } = "";
    public string ModelRunPath { get; init; } = "";
    public string ModelRunSha256 { get; init; } = "";
    public string[] KeyFields { get; init; } = [];
    public List<SavedOutputField> Fields { get; init; } = [];
    public List<string> Warnings { get; init; } = [];
}

/// <summary>
/// Describes one exported column. As a record, two entries with the same values compare equal.
/// </summary>
internal sealed record SavedOutputField(string Name, string Type, string Unit, string Source);
