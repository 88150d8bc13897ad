/*
 * Immutable records for a script run's outcome: a payload with its result, captured output and
 * error text, single log entries, and an execution wrapper that holds an optional geoprocessing
 * result, payload or exception.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Microsoft.Win32;

namespace CyneTra.AssetModule.Scripts;

/// <summary>
/// Result is nullable, so a payload can carry an outcome without a JSON value.
/// </summary>
internal sealed record ScriptRunnerPayload(
    string Outcome,
    JsonElement? Result,
    string StandardOutput,
    string StandardError,
    bool LogsTruncated,
    string Error);

internal sealed record ScriptRunnerLog(
    string RunId,
    long Sequence,
    string Stream,
    string Text,
    bool Truncated);

/// <summary>
/// Every part may be null, so callers must check which were set.
/// </summary>
internal sealed record ScriptRunnerExecution(
    IGPResult? GpResult,
    ScriptRunnerPayload? Payload,
    Exception? Error)
{
    /// <summary>
    /// Init-only; it stays false unless set in an object initializer.
    /// </summary>
    internal bool InlineCompleted { get; init; }
}
