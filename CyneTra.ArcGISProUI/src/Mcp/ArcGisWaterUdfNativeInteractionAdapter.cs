/*
 * Exposes the native water UDF WinForms dialogs (zone, sequence, zone options and batch run) as
 * host interactions that a remote caller can open, read, edit and drive. Open checks readiness,
 * builds and initializes the form for the requested surface, shows it, and registers a session
 * under a fresh id. GetState, SetElement and InvokeElement look that id up under a lock and then
 * run their work on the WPF dispatcher. Each session pairs the form with delegates for reading
 * state, setting values and invoking commands, plus its writable element ids and a command map
 * tagged "execute" or "assist". Every reply flattens that state and the commands into a list of
 * HostInteractionElement entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using ArcGIS.Desktop.Framework;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.SecondaryData;
using AquaTwinAPI.Domain.Water;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;

using Drawing = System.Drawing;
using DrawingImaging = System.Drawing.Imaging;
using WinForms = System.Windows.Forms;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisWaterUdfNativeInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// Compared case-insensitively in CanOpen and stamped on every HostInteractionSession built by
    /// CreateHostSession.
    /// </summary>
    private const string HostKind = "arcgis";
    /// <summary>
    /// Starts every id that OpenCore generates, for example "waterUdfNative:zone:" followed by 32
    /// hex digits; lookups use the whole trimmed id, not this prefix.
    /// </summary>
    private const string Prefix = "waterUdfNative:";
    /// <summary>
    /// Guards every read and write of _sessions, because OpenCore adds sessions on the UI thread
    /// while lookups run on the caller's thread.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by the trimmed interaction id with ordinal comparison, so an id that differs only in
    /// letter case is not found.
    /// </summary>
    private readonly Dictionary<string, UdfSession> _sessions = new(StringComparer.Ordinal);

    /// <summary>
    /// Runs its checks in order: the asset service and its registration exist, the project is a
    /// water project, and at least one UDF folder exists. Any exception becomes an Unavailable
    /// result, so this method does not throw. OpenCore calls it again on every open.
    /// </summary>
    public static CapabilityAvailability GetAvailability()
    {
        try
        {
            var assetService = AssetService.GetInstance();
            var registration = assetService?.AssetRegInfo;
            if (assetService == null || registration == null)
                return CapabilityAvailability.Unavailable("The AquaTwin asset registry is not ready.");
            if (!registration.IsWater())
                return CapabilityAvailability.Unavailable("Native UDF workflows require a water project.");

            // A null folder list and an empty one both count as having no zones.
            var zones = assetService.GetUDFFolders();
            return zones == null || zones.Count == 0
                ? CapabilityAvailability.Unavailable("The active project has no UDF zones.")
                : CapabilityAvailability.Available();
        }
        catch (Exception exception)
        {
            return CapabilityAvailability.Unavailable("Native UDF readiness could not be determined: " + exception.Message);
        }
    }

    /// <summary>
    /// The capability id must match exactly, while the host kind ignores case, so "ArcGIS" passes
    /// but "Water.udf.native.open" does not.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
    {
        return string.Equals(capabilityId, "water.udf.native.open", StringComparison.Ordinal)
            && string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True only for ids that Open registered and that have not been removed since; surrounding
    /// whitespace is ignored.
    /// </summary>
    public bool CanHandleInteraction(string interactionId)
    {
        lock (_gate)
        {
            return _sessions.ContainsKey(Normalize(interactionId));
        }
    }

    /// <summary>
    /// OpenCore runs on the UI thread because it creates and shows WinForms forms. An
    /// InvalidOperationException from the surface helpers or from a failed Init becomes
    /// InvalidRequest, carrying the diagnostic from the exception, and any other failure becomes
    /// NotReady.
    /// </summary>
    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind))
            return HostInteractionResult.NotSupported(request.CapabilityId);
        try
        {
            return RunOnUiThread(request.CancellationToken, () => OpenCore(request));
        }
        catch (OperationCanceledException)
        {
            // Rethrown before the general catch so that a cancellation is not reported as a
            // NotReady failure.
            throw;
        }
        catch (InvalidOperationException exception)
        {
            return HostInteractionResult.InvalidRequest(
                request.CapabilityId,
                exception.Message,
                AssetLofInteractionArguments.GetDiagnostic(exception));
        }
        catch (Exception exception)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Native UDF dialog failed to open. " + exception.Message,
                payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(exception));
        }
    }

    /// <summary>
    /// The id lookup runs on the calling thread, and the form's visibility is read on the UI
    /// thread. A closed form is removed and answered with NotSupported, the same answer an unknown
    /// id gets. This method has no catch, so exceptions from the dispatcher or from ReadState reach
    /// the caller.
    /// </summary>
    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!TryGet(request.InteractionId, out var session))
            return HostInteractionResult.NotSupported("water.udf.native.open");

        return RunOnUiThread(request.CancellationToken, () =>
        {
            if (IsClosed(session))
            {
                Remove(request.InteractionId);
                return HostInteractionResult.NotSupported("water.udf.native.open");
            }

            return Success(request.InteractionId, session, "Native UDF state was read.", includeDescriptions: true);
        });
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!TryGet(request.InteractionId, out var session))
            return HostInteractionResult.NotSupported("water.udf.native.open");
        // Only ids in the session's ordinal WritableElements set are accepted, and the check runs
        // before any UI work.
        if (!session.WritableElements.Contains(request.ElementId))
        {
            var failure = WaterUdfNativeInteractionArguments.DescribeUnknownElement(request.ElementId, command: false);
            return HostInteractionResult.InvalidRequest(session.CapabilityId, failure.Message, failure);
        }

        try
        {
            // The calling thread waits for the async setter to finish, so the returned state
            // already reflects the update.
            return RunOnUiThreadAsync(request.CancellationToken, async () =>
            {
                await session.SetValue(request.ElementId, request.Value);
                return Success(request.InteractionId, session, "Native UDF element was updated.");
            });
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (InvalidOperationException exception)
        {
            return HostInteractionResult.InvalidRequest(
                session.CapabilityId,
                exception.Message,
                AssetLofInteractionArguments.GetDiagnostic(exception));
        }
        catch (Exception exception)
        {
            return HostInteractionResult.NotReady(
                session.CapabilityId,
                "Native UDF element update failed. " + exception.Message,
                payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(exception));
        }
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGet(request.InteractionId, out var session))
            return HostInteractionResult.NotSupported("water.udf.native.open");
        // mode is "execute" or "assist", as tagged by ExecuteCommands and AppendAssist; ids
        // outside the map are rejected before any dispatch.
        if (!session.Commands.TryGetValue(request.ElementId, out var mode))
        {
            var failure = WaterUdfNativeInteractionArguments.DescribeUnknownElement(request.ElementId, command: true);
            return HostInteractionResult.InvalidRequest(session.CapabilityId, failure.Message, failure);
        }

        try
        {
            return RunOnUiThreadAsync(request.CancellationToken, async () =>
            {
                // This snapshot is taken before the command runs. It serves the authorization
                // guard and becomes the payload if the command closes the dialog, because after
                // that the form may be disposed.
                var before = CreateHostSession(request.InteractionId, session);
                // Only "execute" commands go through the guard. A non-null guard result is
                // returned as is and the command never runs.
                if (string.Equals(mode, "execute", StringComparison.Ordinal))
                {
                    var authorizationFailure = HostInteractionExecutionGuard.RequireAuthorizedStart(request, before);
                    if (authorizationFailure != null)
                        return authorizationFailure;
                }

                // Every surface registers captureScreenshot as an assist command, and it is
                // answered here instead of being passed to the form.
                if (string.Equals(request.ElementId, "captureScreenshot", StringComparison.Ordinal))
                {
                    return CaptureScreenshot(request.InteractionId, session);
                }

                await session.Invoke(request.ElementId);
                // A command such as a close variant can hide or dispose the form, so closure is
                // checked before the post-command state is read.
                if (IsClosed(session))
                {
                    Remove(request.InteractionId);
                    // The session is already removed, so later calls with this id get
                    // NotSupported. The payload holds the pre-command snapshot together with
                    // closed = true.
                    return HostInteractionResult.Success(
                        session.CapabilityId,
                        nameof(ArcGisWaterUdfNativeInteractionAdapter),
                        new { session = before, closed = true },
                        "Native UDF command '" + request.ElementId + "' closed the dialog.");
                }

                return Success(request.InteractionId, session, "Native UDF command '" + request.ElementId + "' completed.");
            });
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (InvalidOperationException exception)
        {
            return HostInteractionResult.InvalidRequest(
                session.CapabilityId,
                exception.Message,
                AssetLofInteractionArguments.GetDiagnostic(exception));
        }
        catch (Exception exception)
        {
            return HostInteractionResult.NotReady(
                session.CapabilityId,
                "Native UDF command failed. " + exception.Message,
                payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(exception));
        }
    }

    /// <summary>
    /// The session is registered only after the form has been built, initialized, shown and
    /// activated. If any of those steps throws, nothing is stored. An unrecognized "surface" value
    /// throws the validation error built by UnsupportedSurface.
    /// </summary>
    private HostInteractionResult OpenCore(HostInteractionOpenRequest request)
    {
        var availability = GetAvailability();
        if (!availability.IsAvailable)
            return HostInteractionResult.NotReady(request.CapabilityId, availability.UnavailableReason ?? "Native UDF is unavailable.");

        var surface = WaterUdfNativeInteractionArguments.RequiredString(request.Arguments, "surface");
        var session = surface switch
        {
            "zone" => CreateZoneSession(request.Arguments),
            "sequence" => CreateSequenceSession(request.Arguments),
            "zoneOptions" => CreateZoneOptionsSession(request.Arguments),
            "batchRun" => CreateBatchSession(),
            _ => throw UnsupportedSurface(request.Arguments)
        };
        // The "N" format gives 32 hex digits without hyphens. The surface name is embedded, so a
        // sequence dialog gets an id like "waterUdfNative:sequence:" followed by the digits.
        var interactionId = Prefix + surface + ":" + Guid.NewGuid().ToString("N");
        session.Form.Show();
        session.Form.Activate();
        lock (_gate)
        {
            // Each id holds a fresh GUID, so this assignment adds a new entry and does not replace
            // an existing session.
            _sessions[interactionId] = session;
        }

        return Success(interactionId, session, "Native UDF dialog was opened.", includeDescriptions: true);
    }

    /// <summary>
    /// zoneName is required. sequenceName is optional and is passed to Init as an empty string when
    /// absent. The session gets two writable elements, four execute commands and two assist
    /// commands.
    /// </summary>
    private static UdfSession CreateZoneSession(JsonElement arguments)
    {
        var zoneName = WaterUdfNativeInteractionArguments.RequiredString(arguments, "zoneName");
        var zone = AssetService.GetInstance().GetUDFZoneInfo(zoneName)
            ?? throw OpenNameFailure("UDF zone '" + zoneName + "' was not found.", "zoneName", zoneName);
        var form = new frmUDFZone();
        // A false return from Init becomes an InvalidOperationException, which Open reports as
        // InvalidRequest.
        if (!form.Init(zone, WaterUdfNativeInteractionArguments.OptionalString(arguments, "sequenceName") ?? string.Empty))
            throw new InvalidOperationException("UDF zone '" + zoneName + "' could not initialize.");

        return new UdfSession(
            "udfZone",
            form,
            form.ReadSemanticState,
            form.SetSemanticValueAsync,
            form.InvokeSemanticCommandAsync,
            new[] { "selectedSequence", "selectedSequenceDescription" },
            ExecuteCommands("runAll", "closeYes", "closeNo", "closeCancel").AppendAssist("captureScreenshot", "close"));
    }

    /// <summary>
    /// The zone lookup is left to GetUDFZoneInfo. The sequence is then matched by name ignoring
    /// case, and a null Sequences list fails the same way a missing name does.
    /// </summary>
    private static UdfSession CreateSequenceSession(JsonElement arguments)
    {
        var zoneName = WaterUdfNativeInteractionArguments.RequiredString(arguments, "zoneName");
        var sequenceName = WaterUdfNativeInteractionArguments.RequiredString(arguments, "sequenceName");
        var zone = AssetService.GetInstance().GetUDFZoneInfo(zoneName)
            ?? throw OpenNameFailure("UDF zone '" + zoneName + "' was not found.", "zoneName", zoneName);
        var sequence = zone.Sequences?.FirstOrDefault(item => string.Equals(item.Name, sequenceName, StringComparison.OrdinalIgnoreCase))
            ?? throw OpenNameFailure("UDF sequence '" + sequenceName + "' was not found in '" + zoneName + "'.", "sequenceName", sequenceName);
        var form = new frmUDFSequence();
        // isNewSequence: false makes the form edit the existing sequence found above rather than
        // start a new one.
        if (!form.Init(zone, sequence, isNewSequence: false))
            throw new InvalidOperationException("UDF sequence '" + sequenceName + "' could not initialize.");

        return new UdfSession(
            "udfSequence",
            form,
            form.ReadSemanticState,
            form.SetSemanticValueAsync,
            form.InvokeSemanticCommandAsync,
            new[] { "sequenceName", "flushDate", "startTime", "durationMode", "minutes", "turnovers", "primaryHydrant", "secondaryHydrant", "comments" },
            ExecuteCommands("save", "closeYes", "closeNo", "closeCancel").AppendAssist("captureScreenshot", "close", "previous", "next"));
    }

    /// <summary>
    /// Needs only zoneName. previewApplyOtherZones is registered as an assist command, while
    /// applyOtherZones itself requires authorization.
    /// </summary>
    private static UdfSession CreateZoneOptionsSession(JsonElement arguments)
    {
        var zoneName = WaterUdfNativeInteractionArguments.RequiredString(arguments, "zoneName");
        var zone = AssetService.GetInstance().GetUDFZoneInfo(zoneName)
            ?? throw OpenNameFailure("UDF zone '" + zoneName + "' was not found.", "zoneName", zoneName);
        var form = new frmUDFZoneOptions();
        if (!form.Init(zone))
            throw new InvalidOperationException("UDF zone options for '" + zoneName + "' could not initialize.");

        return new UdfSession(
            "udfZoneOptions",
            form,
            form.ReadSemanticState,
            form.SetSemanticValueAsync,
            form.InvokeSemanticCommandAsync,
            new[] { "selectedProperty", "selectedPropertyValue" },
            ExecuteCommands("applyOtherZones", "saveClose", "discardClose").AppendAssist("captureScreenshot", "previewApplyOtherZones", "closeCancel", "close"));
    }

    /// <summary>
    /// Takes no arguments and works across zones. selectedZones is the only writable element, and
    /// "run" is the only execute command.
    /// </summary>
    private static UdfSession CreateBatchSession()
    {
        var form = new frmRunMultipleUDFZones();
        if (!form.Init())
            throw new InvalidOperationException("UDF Batch Run could not initialize.");

        return new UdfSession(
            "udfBatchRun",
            form,
            form.ReadSemanticState,
            (name, value) => form.SetSemanticValueAsync(name, value),
            form.InvokeSemanticCommandAsync,
            new[] { "selectedZones" },
            ExecuteCommands("run").AppendAssist("captureScreenshot", "cancelRun", "selectAll", "deselectAll", "close"));
    }

    /// <summary>
    /// Every id is tagged "execute". ToDictionary throws if the same id is given twice.
    /// </summary>
    private static Dictionary<string, string> ExecuteCommands(params string[] ids)
    {
        return ids.ToDictionary(id => id, _ => "execute", StringComparer.Ordinal);
    }

    /// <summary>
    /// Callers pass includeDescriptions only when opening and when reading state, so updates and
    /// commands reply without value schemas or command descriptions.
    /// </summary>
    private HostInteractionResult Success(
        string interactionId,
        UdfSession session,
        string message,
        bool includeDescriptions = false)
    {
        return HostInteractionResult.Success(
            session.CapabilityId,
            nameof(ArcGisWaterUdfNativeInteractionAdapter),
            CreateHostSession(interactionId, session, includeDescriptions),
            message);
    }

    /// <summary>
    /// The form's Size is its outer bounds. A zero or negative width or height is rejected before a
    /// bitmap is allocated. Otherwise the window is rendered into a PNG held in memory and returned
    /// as base64 with its metadata; an 800×600 window gives an 800×600 image whose base64 text is
    /// about 4/3 of contentLength.
    /// </summary>
    private HostInteractionResult CaptureScreenshot(string interactionId, UdfSession session)
    {
        var size = session.Form.Size;
        if (size.Width <= 0 || size.Height <= 0)
        {
            return HostInteractionResult.NotReady(
                session.CapabilityId,
                "The native UDF dialog has no drawable client area.");
        }

        // The bitmap is sized to the outer window bounds, because the whole window is rendered.
        using var bitmap = new Drawing.Bitmap(size.Width, size.Height);
        session.Form.DrawToBitmap(bitmap, new Drawing.Rectangle(Drawing.Point.Empty, size));
        using var stream = new MemoryStream();
        bitmap.Save(stream, DrawingImaging.ImageFormat.Png);
        var content = stream.ToArray();
        // Reports NotReady instead of returning an image with no bytes.
        if (content.Length == 0)
            return HostInteractionResult.NotReady(session.CapabilityId, "The native UDF dialog returned an empty screenshot.");

        return HostInteractionResult.Success(
            session.CapabilityId,
            nameof(ArcGisWaterUdfNativeInteractionAdapter),
            new
            {
                session = CreateHostSession(interactionId, session),
                image = new
                {
                    mimeType = "image/png",
                    fileExtension = ".png",
                    contentLength = content.Length,
                    width = size.Width,
                    height = size.Height,
                    capturedAtUtc = DateTimeOffset.UtcNow,
                    contentBase64 = Convert.ToBase64String(content)
                }
            },
            "The native UDF dialog screenshot was captured.");
    }

    /// <summary>
    /// Reads state once and uses that one snapshot both for the state elements and for
    /// CommandEnabled. A writable key becomes an enabled "assist" element with a schema when
    /// descriptions are requested; any other key becomes a disabled "view" element. Commands are
    /// appended after all state elements.
    /// </summary>
    private static HostInteractionSession CreateHostSession(
        string interactionId,
        UdfSession session,
        bool includeDescriptions = false)
    {
        var state = session.ReadState();
        var elements = state
            .Select(item => new HostInteractionElement
            {
                ElementId = item.Key,
                DisplayName = DisplayName(item.Key),
                Description = session.SurfaceKind + " state '" + item.Key + "'.",
                ElementType = "semanticUi",
                Mode = session.WritableElements.Contains(item.Key) ? "assist" : "view",
                IsEnabled = session.WritableElements.Contains(item.Key),
                IsVisible = true,
                Value = item.Value,
                SetValueSchema = includeDescriptions && session.WritableElements.Contains(item.Key)
                    ? WaterUdfNativeInteractionArguments.DescribeValue(session.SurfaceKind, item.Key)
                    : null
            })
            .ToList();
        // Each command carries its mode, and executionAllowed is true only for "execute" commands.
        // Description text is added only when includeDescriptions is set.
        foreach (var command in session.Commands)
        {
            elements.Add(new HostInteractionElement
            {
                ElementId = command.Key,
                DisplayName = DisplayName(command.Key),
                Description = session.SurfaceKind + " command '" + command.Key + "'.",
                ElementType = "semanticUi",
                Mode = command.Value,
                IsEnabled = CommandEnabled(command.Key, state),
                IsVisible = true,
                Value = new { executionAllowed = command.Value == "execute" },
                SupportedCommands = new[] { "invoke" },
                CommandDescriptions = includeDescriptions
                    ? WaterUdfNativeInteractionArguments.DescribeCommand(session.SurfaceKind, command.Key, command.Value == "execute")
                    : null
            });
        }

        return new HostInteractionSession
        {
            InteractionId = Normalize(interactionId),
            CapabilityId = session.CapabilityId,
            HostKind = HostKind,
            Elements = elements
        };
    }

    /// <summary>
    /// Only three commands are gated, and each only when its count or flag key is present in the
    /// state. For "run", selectedSequenceCount 2 with isRunning true gives false, while 2 with no
    /// isRunning key gives true. applyOtherZones needs a boolean true, so a non-bool value disables
    /// it. Convert.ToInt32 throws on a value it cannot convert.
    /// </summary>
    private static bool CommandEnabled(string command, IReadOnlyDictionary<string, object> state)
    {
        if (command == "applyOtherZones"
            && state.TryGetValue("applyToOtherZonesEnabled", out var applyEnabled))
        {
            return applyEnabled is bool enabled && enabled;
        }
        if (command == "run"
            && state.TryGetValue("selectedSequenceCount", out var selectedCount))
        {
            return Convert.ToInt32(selectedCount) > 0
                && (!state.TryGetValue("isRunning", out var running) || running is not true);
        }
        if (command == "runAll"
            && state.TryGetValue("sequenceCount", out var sequenceCount))
        {
            return Convert.ToInt32(sequenceCount) > 0
                && (!state.TryGetValue("runInProgress", out var inProgress) || inProgress is not true);
        }

        // Every other command is reported enabled, including the assist commands and the close
        // variants.
        return true;
    }

    private bool TryGet(string interactionId, out UdfSession session)
    {
        lock (_gate)
        {
            // The id is trimmed before lookup. When the id is not found, session is null despite
            // the null-forgiving operator.
            return _sessions.TryGetValue(Normalize(interactionId), out session!);
        }
    }

    private void Remove(string interactionId)
    {
        lock (_gate)
        {
            // Removing an id that is not present does nothing.
            _sessions.Remove(Normalize(interactionId));
        }
    }

    /// <summary>
    /// A form that is hidden but not disposed also counts as closed, so its session is dropped.
    /// </summary>
    private static bool IsClosed(UdfSession session) => session.Form.IsDisposed || !session.Form.Visible;
    /// <summary>
    /// A null id becomes an empty string, and " id " matches "id".
    /// </summary>
    private static string Normalize(string value) => value?.Trim() ?? string.Empty;

    /// <summary>
    /// Stores the validation error in Exception.Data under typeof(ArgumentValidationError), the
    /// same key that OpenNameFailure uses.
    /// </summary>
    private static InvalidOperationException UnsupportedSurface(JsonElement arguments)
    {
        var failure = WaterUdfNativeInteractionArguments.DescribeSurfaceFailure(arguments);
        var exception = new InvalidOperationException(failure.Message);
        exception.Data[typeof(ArgumentValidationError)] = failure;
        return exception;
    }

    /// <summary>
    /// Actual holds the JSON-serialized name, so the name Main appears with its quotes, as
    /// "\"Main\"", with JSON escaping applied.
    /// </summary>
    private static InvalidOperationException OpenNameFailure(string message, string key, string name)
    {
        var exception = new InvalidOperationException(message);
        exception.Data[typeof(ArgumentValidationError)] = new ArgumentValidationError
        {
            Code = "unknown",
            Path = "arguments." + key,
            Expected = "an existing native UDF " + key,
            Actual = System.Text.Json.JsonSerializer.Serialize(name),
            Message = message,
            Hint = "Use a current native UDF zone/sequence name. Required Open names are trimmed; lookup remains native-owned."
        };
        return exception;
    }

    /// <summary>
    /// Capitalizes the first character and puts a space before every later uppercase character.
    /// "previewApplyOtherZones" becomes "Preview Apply Other Zones", and "ABc" becomes "A Bc".
    /// </summary>
    private static string DisplayName(string id)
    {
        if (string.IsNullOrEmpty(id))
            return string.Empty;
        var parts = new List<char> { char.ToUpperInvariant(id[0]) };
        foreach (var character in id.Skip(1))
        {
            if (char.IsUpper(character))
                parts.Add(' ');
            parts.Add(character);
        }
        return new string(parts.ToArray());
    }

    private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
    {
        // The current WPF dispatcher is passed through even when it is null, for example when no
        // Application exists, so the handling of that case is left to ArcGisUiDispatcher.
        return ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, DispatcherPriority.Normal);
    }

    /// <summary>
    /// Blocks the caller until the async action finishes. GetAwaiter().GetResult() rethrows the
    /// task's exception directly rather than wrapping it in an AggregateException, so the
    /// InvalidOperationException catches in SetElement and InvokeElement can match it.
    /// </summary>
    private static T RunOnUiThreadAsync<T>(CancellationToken cancellationToken, Func<Task<T>> action)
    {
        return ArcGisUiDispatcher.InvokeAsync(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, DispatcherPriority.Normal)
            .GetAwaiter()
            .GetResult();
    }

    /// <summary>
    /// Binds one form to its delegates. CapabilityId is the same for every surface, and SurfaceKind
    /// distinguishes them in descriptions.
    /// </summary>
    private sealed class UdfSession
    {
        public UdfSession(
            string surfaceKind,
            WinForms.Form form,
            Func<IReadOnlyDictionary<string, object>> readState,
            Func<string, object, Task> setValue,
            Func<string, Task> invoke,
            IEnumerable<string> writableElements,
            Dictionary<string, string> commands)
        {
            SurfaceKind = surfaceKind;
            Form = form;
            ReadState = readState;
            SetValue = setValue;
            Invoke = invoke;
            // Copied into an ordinal set, so writability checks match only exact, case-sensitive
            // ids.
            WritableElements = writableElements.ToHashSet(StringComparer.Ordinal);
            // The command map is stored as the same dictionary instance that was passed in.
            Commands = commands;
        }

        public string CapabilityId => "water.udf.native.open";
        public string SurfaceKind { get; }
        public WinForms.Form Form { get; }
        public Func<IReadOnlyDictionary<string, object>> ReadState { get; }
        public Func<string, object, Task> SetValue { get; }
        public Func<string, Task> Invoke { get; }
        public HashSet<string> WritableElements { get; }
        public Dictionary<string, string> Commands { get; }
    }
}

internal static class WaterUdfCommandDictionaryExtensions
{
    /// <summary>
    /// Changes the given dictionary and returns that same instance, so it can be chained after
    /// ExecuteCommands. An id that is already present is overwritten with "assist".
    /// </summary>
    internal static Dictionary<string, string> AppendAssist(this Dictionary<string, string> commands, params string[] ids)
    {
        foreach (var id in ids)
            commands[id] = "assist";
        return commands;
    }
}
