/*
 * Registers CSV files as standalone tables in the active ArcGIS Pro map in two phases. Preview
 * checks each requested name against the map's existing standalone tables and builds a
 * fingerprinted plan. Run rebuilds that plan on the worker thread, checks it against the approved
 * one, and creates only the missing tables. The map is always obtained through GetActiveMap before
 * QueuedTask work begins. InvalidOperationException messages become NotReady results, while
 * cancellation is rethrown only when the request's own token was cancelled.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.HostInteraction;
using System.Windows;
using System.Windows.Threading;
using AquaTwinAPI.ApiSurface.Authorization;
using CyneTra.ArcGISProUI;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// CSV standalone-table registration workflow that resolves the active map on the UI thread
/// and builds, validates and applies the registration plan on the ArcGIS Pro worker thread.
/// </summary>
internal sealed class ArcGisCsvStandaloneTableRegistrationRunner : ICsvStandaloneTableRegistrationRunner
{
    /// <summary>
    /// Probes readiness by trying to get the active map. The message from a missing map view
    /// becomes the unavailability reason, and any other exception gets a generic prefix.
    /// </summary>
    public static CapabilityAvailability GetAvailability()
    {
        try
        {
            // The returned map is discarded; only whether the call throws matters here.
            GetActiveMap(CancellationToken.None);
            return CapabilityAvailability.Available();
        }
        catch (InvalidOperationException ex)
        {
            return CapabilityAvailability.Unavailable(ex.Message);
        }
        catch (Exception ex)
        {
            return CapabilityAvailability.Unavailable("CSV standalone-table readiness could not be evaluated. " + ex.Message);
        }
    }

    /// <summary>
    /// Builds the plan without changing the map, and returns the preview object itself as the
    /// success payload.
    /// </summary>
    public ActionResult Preview(CsvStandaloneTableRegistrationRequest request)
    {
        try
        {
            var target = ResolveTarget(request);
            return ActionResult.Success(
                "host.table.csv.register",
                nameof(ArcGisCsvStandaloneTableRegistrationRunner),
                target,
                "CSV standalone-table registration target resolved.");
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            // Only cancellation of the request's token propagates. Any other
            // OperationCanceledException falls through to the general handler and becomes
            // NotReady.
            throw;
        }
        catch (InvalidOperationException ex)
        {
            return ActionResult.NotReady("host.table.csv.register", ex.Message);
        }
        catch (Exception ex)
        {
            return ActionResult.NotReady("host.table.csv.register", "CSV standalone-table preview failed. " + ex.Message);
        }
    }

    public ActionResult Run(
        CsvStandaloneTableRegistrationRequest request,
        CsvStandaloneTableRegistrationPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        try
        {
            // The map is captured before QueuedTask.Run, and GetResult blocks this caller until
            // the worker finishes.
            var map = GetActiveMap(request.CancellationToken);
            return QueuedTask.Run(() => RunOnWorker(map, request, preparedPreview, executionStart)).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException ex)
        {
            return ActionResult.NotReady("host.table.csv.register", ex.Message);
        }
        catch (Exception ex)
        {
            return ActionResult.NotReady("host.table.csv.register", "CSV standalone-table registration failed. " + ex.Message);
        }
    }

    /// <summary>
    /// Re-validates and applies the plan; it must run inside QueuedTask because it reads and
    /// mutates the map.
    /// </summary>
    private static ActionResult RunOnWorker(
        Map map,
        CsvStandaloneTableRegistrationRequest request,
        CsvStandaloneTableRegistrationPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        // The plan is rebuilt from the current map state rather than trusting preparedPreview, so
        // changes made after approval are caught below.
        var currentPreview = ResolveTargetOnWorker(map, request);
        // Authorization is checked against the freshly built plan, and the evidence string
        // returned on refusal becomes the NotReady message.
        if (!executionStart.TryStart(((IExecutionAuthorizationTarget)currentPreview).GetAuthorizationTarget(), out var startEvidence))
        {
            return ActionResult.NotReady("host.table.csv.register", startEvidence, new
            {
                reason = "staleExecutionContext"
            });
        }

        // Any ordinal difference between the approved and current fingerprints rejects the run
        // before anything is created.
        if (!string.Equals(preparedPreview.ConfirmationFingerprint, currentPreview.ConfirmationFingerprint, StringComparison.Ordinal))
        {
            return ActionResult.NotReady(
                "host.table.csv.register",
                "The approved CSV standalone-table plan is stale.",
                new { reason = "staleExecutionContext" });
        }

        // Holds only tables created in this call, so a rollback never removes tables that were
        // reused.
        var created = new List<StandaloneTable>();
        try
        {
            // Cancellation is checked before each creation. A cancel after some tables exist
            // throws into the catch below and rolls them back.
            foreach (var table in currentPreview.Tables.Where(item => !item.AlreadyRegistered))
            {
                request.CancellationToken.ThrowIfCancellationRequested();
                // Each missing CSV is added at index 0 of the map's standalone tables under the
                // requested name; a non-absolute path makes the Uri constructor throw.
                var createdTable = StandaloneTableFactory.Instance.CreateStandaloneTable(
                    new Uri(table.Path, UriKind.Absolute),
                    map,
                    0,
                    table.Name);
                // A null result counts as failure so earlier creations in this loop are undone.
                if (createdTable is null)
                {
                    throw new InvalidOperationException($"ArcGIS did not create standalone table '{table.Name}'.");
                }

                created.Add(createdTable);
            }

            // Lists every requested table, new or reused, together with its AlreadyRegistered
            // flag.
            var items = currentPreview.Tables
                .Select(table => new CsvStandaloneTableRegistrationResultItem(table.Path, table.Name, table.AlreadyRegistered))
                .ToArray();
            // Example: with three tables requested and one already present, AddedCount is 2 and
            // ReusedCount is 1; with all three present, AddedCount is 0 and the "already
            // registered" message is used.
            return ActionResult.Success(
                "host.table.csv.register",
                nameof(ArcGisCsvStandaloneTableRegistrationRunner),
                new CsvStandaloneTableRegistrationResult
                {
                    MapName = currentPreview.MapName,
                    AddedCount = created.Count,
                    ReusedCount = currentPreview.ReuseCount,
                    Tables = items
                },
                created.Count == 0
                    ? "The requested CSV standalone tables were already registered."
                    : "CSV standalone tables registered in the active ArcGIS map.");
        }
        catch
        {
            // Removes the partial additions, then rethrows so Run can report NotReady or propagate
            // cancellation.
            if (created.Count > 0)
            {
                map.RemoveStandaloneTables(created);
            }

            throw;
        }
    }

    private static CsvStandaloneTableRegistrationPreview ResolveTarget(CsvStandaloneTableRegistrationRequest request)
    {
        var map = GetActiveMap(request.CancellationToken);
        return QueuedTask.Run(() => ResolveTargetOnWorker(map, request)).GetAwaiter().GetResult();
    }

    private static CsvStandaloneTableRegistrationPreview ResolveTargetOnWorker(
        Map map,
        CsvStandaloneTableRegistrationRequest request)
    {
        request.CancellationToken.ThrowIfCancellationRequested();
        // The existing tables are read once and reused for every requested item; names are matched
        // case-insensitively.
        var existingTables = map.GetStandaloneTablesAsFlattenedList();
        var prepared = new List<CsvStandaloneTablePreparedItem>(request.Tables.Count);
        foreach (var requested in request.Tables)
        {
            request.CancellationToken.ThrowIfCancellationRequested();
            var matches = existingTables
                .Where(table => string.Equals(table.Name, requested.Name, StringComparison.OrdinalIgnoreCase))
                .ToArray();
            // Two or more same-named tables make reuse ambiguous, so resolution stops for the
            // whole request.
            if (matches.Length > 1)
            {
                throw new InvalidOperationException(
                    $"The active map contains multiple standalone tables named '{requested.Name}'. Rename or remove the ambiguity before registering the CSV.");
            }

            var alreadyRegistered = matches.Length == 1;
            if (alreadyRegistered)
            {
                // Only the exact string "fail" rejects an existing table. Any other policy value,
                // including "Fail", falls through to the reuse path check.
                if (string.Equals(request.ExistingTablePolicy, "fail", StringComparison.Ordinal))
                {
                    throw new InvalidOperationException(
                        $"Standalone table '{requested.Name}' already exists. Use existingTablePolicy 'reuse' only when it points to the same CSV file.");
                }

                var existingPath = NormalizeLocalPath(matches[0].GetPath());
                if (!string.Equals(existingPath, Path.GetFullPath(requested.Path), StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException(
                        $"Standalone table '{requested.Name}' already exists but points to a different source: {existingPath}");
                }
            }

            // Every item, whether new or reused, gets a fingerprint, and these feed the preview's
            // ConfirmationFingerprint compared in RunOnWorker.
            prepared.Add(CsvStandaloneTableFileFingerprint.Create(requested, alreadyRegistered, request.CancellationToken));
        }

        // A null map name becomes empty; AddCount and ReuseCount always sum to the number of
        // requested tables.
        return new CsvStandaloneTableRegistrationPreview
        {
            MapName = map.Name ?? string.Empty,
            ExistingTablePolicy = request.ExistingTablePolicy,
            Tables = prepared.AsReadOnly(),
            AddCount = prepared.Count(item => !item.AlreadyRegistered),
            ReuseCount = prepared.Count(item => item.AlreadyRegistered)
        };
    }

    /// <summary>
    /// Converts a table's source Uri to a comparable path. Null yields an empty string, and if
    /// GetFullPath throws, the raw original string is returned.
    /// </summary>
    private static string NormalizeLocalPath(Uri uri)
    {
        if (uri is null)
        {
            return string.Empty;
        }

        try
        {
            return Path.GetFullPath(uri.IsFile ? uri.LocalPath : uri.OriginalString);
        }
        catch (Exception)
        {
            return uri.OriginalString;
        }
    }

    private static Map GetActiveMap(CancellationToken cancellationToken)
    {
        // Application.Current may be null, in which case a null dispatcher is handed to
        // ArcGisUiDispatcher.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        return ArcGisUiDispatcher.Invoke(dispatcher, cancellationToken, () =>
        {
            // A missing view or map throws InvalidOperationException, which callers turn into
            // NotReady or Unavailable.
            var map = MapView.Active?.Map;
            if (map is null)
            {
                throw new InvalidOperationException("An active ArcGIS map view is required to register CSV standalone tables.");
            }

            return map;
        }, DispatcherPriority.Send);
    }
}
