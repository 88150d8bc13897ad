/*
 * Starts the AquaView window after wiring one crash reporter into three global exception hooks:
 * UI-thread exceptions, unhandled AppDomain exceptions and unobserved task exceptions. Each hook
 * writes a record tagged with its source and shows an unowned popup whose text ends with the
 * reporter's log path. The reporter is also kept in a static field so that popup text can be built
 * without passing it along. All hooks are registered before Application.Run starts the message
 * loop.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AquaView;

static class Program
{
    private static StandaloneCrashReporter? s_standaloneCrashReporter;

    [STAThread]
    static void Main()
    {
        ApplicationConfiguration.Initialize();
        var standaloneCrashReporter = new StandaloneCrashReporter();
        // This must be set before any hook fires, or BuildPopupMessage shows "Unavailable" as the
        // log path.
        s_standaloneCrashReporter = standaloneCrashReporter;
        RegisterGlobalExceptionHooks(standaloneCrashReporter);
        Application.Run(new AquaViewForm(standaloneCrashReporter));
    }

    private static void RegisterGlobalExceptionHooks(StandaloneCrashReporter standaloneCrashReporter)
    {
        // CatchException sends UI-thread exceptions to ThreadException rather than the AppDomain
        // handler, and WinForms requires this mode to be set before any window is created.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        Application.ThreadException += (_, args) =>
        {
            ReportGlobalException(
                standaloneCrashReporter,
                "host-ui-thread",
                args.Exception,
                "AquaView hit an unexpected UI error.");
        };

        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            // ExceptionObject need not be an Exception, so the message and the details each fall
            // back in turn, and IsTerminating is kept as JSON context.
            var exception = args.ExceptionObject as Exception;
            var message = exception?.Message ?? "AquaView hit an unexpected background error.";
            var details = exception?.ToString() ?? args.ExceptionObject?.ToString() ?? "Unhandled non-Exception object.";
            standaloneCrashReporter.Report(
                new StandaloneCrashRecord
                {
                    Source = "host-appdomain",
                    Message = message,
                    Details = details,
                    ContextJson = SerializeContext(new
                    {
                        args.IsTerminating
                    })
                },
                null,
                BuildPopupMessage("AquaView hit an unexpected background error.", message));
        };

        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            var aggregateException = args.Exception.Flatten();
            ReportGlobalException(
                standaloneCrashReporter,
                "host-task",
                aggregateException,
                "AquaView hit an unexpected background task error.",
                SerializeContext(new { args.Observed }));
            // Marks the exception as observed, so the runtime treats it as handled once it has
            // been reported.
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
                ContextJson = contextJson
            },
            null,
            BuildPopupMessage(popupHeading, exception.Message));
    }

    private static string BuildPopupMessage(string heading, string? detail)
    {
        var logPath = s_standaloneCrashReporter?.LogPath ?? "Unavailable";
        var messageDetail = string.IsNullOrWhiteSpace(detail)
            ? "See the standalone log for details."
            : detail;
        // For example, heading "X", detail "boom" and log path P give "X", a blank line, "boom", a
        // blank line, then "Log: P".
        return $"{heading}\n\n{messageDetail}\n\nLog: {logPath}";
    }

    private static string SerializeContext(object context)
    {
        return JsonSerializer.Serialize(context);
    }
}
