/*
 * Starts the WinForms application after wiring one crash reporter into three global hooks:
 * UI-thread exceptions, unhandled exceptions on any thread, and unobserved task exceptions. Each
 * hook writes a record to the reporter's log and shows an error popup that includes the log path.
 * The reporter is also kept in a static field so that popup text can find that path. The hooks are
 * registered before the main form is built, so failures while building or running it reach the
 * reporter.
 */
using System.Text.Json;

namespace CyneTra.AquaView;

internal static class Program
{
    private static StandaloneCrashReporter? s_standaloneCrashReporter;

    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();

        var standaloneCrashReporter = new StandaloneCrashReporter();
        // BuildPopupMessage reads this static copy. Because it is set before any hook exists,
        // popups show the real log path instead of "Unavailable".
        s_standaloneCrashReporter = standaloneCrashReporter;

        RegisterGlobalExceptionHooks(standaloneCrashReporter);

        Application.Run(new AquaViewForm(standaloneCrashReporter));
    }

    private static void RegisterGlobalExceptionHooks(StandaloneCrashReporter standaloneCrashReporter)
    {
        // WinForms throws if this mode is set after the first window is created, so it must run
        // before the form. CatchException sends UI-thread exceptions to ThreadException.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        Application.ThreadException += (_, args) =>
        {
            ReportGlobalException(
                standaloneCrashReporter,
                source: "host-ui-thread",
                exception: args.Exception,
                popupHeading: "AquaView hit an unexpected UI error.");
        };

        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            // ExceptionObject need not be an Exception. In that case the message falls back to
            // fixed text, and the details fall back to the object's ToString.
            var exception = args.ExceptionObject as Exception;
            var exceptionMessage = exception?.Message ?? "AquaView hit an unexpected background error.";
            var exceptionDetails = exception?.ToString() ?? args.ExceptionObject?.ToString() ?? "Unhandled non-Exception object.";
            standaloneCrashReporter.Report(
                new StandaloneCrashRecord
                {
                    Source = "host-appdomain",
                    Message = exceptionMessage,
                    Details = exceptionDetails,
                    ContextJson = SerializeContext(new { Terminating = args.IsTerminating }),
                },
                owner: null,
                popupMessage: BuildPopupMessage("AquaView hit an unexpected background error.", exceptionMessage),
                popupTitle: "AquaView",
                popupIcon: MessageBoxIcon.Error);
        };

        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            // Flatten merges nested AggregateExceptions, so the logged details list the inner
            // failures at a single level.
            var exception = args.Exception.Flatten();
            // Observed is captured before SetObserved runs, so the context shows whether anything
            // had observed the exception before this handler.
            ReportGlobalException(
                standaloneCrashReporter,
                source: "host-task",
                exception: exception,
                popupHeading: "AquaView hit an unexpected background task error.",
                contextJson: SerializeContext(new { args.Observed }));
            args.SetObserved();
        };
    }

    private static void ReportGlobalException(
        StandaloneCrashReporter standaloneCrashReporter,
        string source,
        Exception exception,
        string popupHeading,
        string? contextJson = null)
    {
        standaloneCrashReporter.Report(
            new StandaloneCrashRecord
            {
                Source = source,
                Message = exception.Message,
                Details = exception.ToString(),
                ContextJson = contextJson,
            },
            owner: null,
            popupMessage: BuildPopupMessage(popupHeading, exception.Message),
            popupTitle: "AquaView",
            popupIcon: MessageBoxIcon.Error);
    }

    /// <summary>
    /// With heading "H" and a blank detail, this gives "H\n\nSee the standalone log for
    /// details.\n\nLog: " followed by the log path.
    /// </summary>
    private static string BuildPopupMessage(string heading, string detail)
    {
        var logPath = s_standaloneCrashReporter?.LogPath ?? "Unavailable";
        var cleanedDetail = string.IsNullOrWhiteSpace(detail)
            ? "See the standalone log for details."
            : detail;

        return $"{heading}\n\n{cleanedDetail}\n\nLog: {logPath}";
    }

    private static string SerializeContext(object context)
    {
        return JsonSerializer.Serialize(context);
    }
}
