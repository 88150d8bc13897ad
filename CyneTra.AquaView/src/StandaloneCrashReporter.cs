/*
 * Writes crash details as one JSON line per record to a log file and shows an error popup,
 * suppressing a repeat of the same popup within a short window. Report always appends to the log
 * first and only then decides on the popup. A failure while writing the log or showing the popup
 * goes to trace output instead of being thrown. The public constructor supplies real file and
 * MessageBox actions, while the internal one accepts replacements for both.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyneTra.AquaView;

/// <summary>
/// TimestampUtc defaults to the moment the record is created. Null properties are left out of the
/// log line by the serializer options below.
/// </summary>
internal sealed record StandaloneCrashRecord
{
    public DateTimeOffset TimestampUtc { get; init; } = DateTimeOffset.UtcNow;
    public string Source { get; init; } = "unknown";
    public string Message { get; init; } = string.Empty;
    public string? Details { get; init; }
    public string? ContextJson { get; init; }
    public string? HostMessageType { get; init; }
    public string? SessionMode { get; init; }
    public string? SelectedFolderPath { get; init; }
    public string? ProjectFolderPath { get; init; }
    public string? AquaViewRootPath { get; init; }
    public string? ScenarioRootPath { get; init; }
    public string? ScenarioName { get; init; }
    public string? FloodPath { get; init; }
    public string? NetworkPath { get; init; }
    public string? TerrainPath { get; init; }
}

internal sealed class StandaloneCrashReporter
{
    /// <summary>
    /// Uses camelCase names and omits nulls, so a record with only Source and Message set logs just
    /// timestampUtc, source and message.
    /// </summary>
    private static readonly JsonSerializerOptions LogSerializerOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private static readonly TimeSpan PopupDeduplicationWindow = TimeSpan.FromSeconds(3);

    private readonly object _popupGate = new();
    private readonly Action<string, string> _appendLogLine;
    private readonly Action<IWin32Window?, string, string, MessageBoxIcon> _showPopup;
    /// <summary>
    /// The MinValue start and the null key mean the first popup can never be suppressed.
    /// </summary>
    private DateTimeOffset _lastPopupAtUtc = DateTimeOffset.MinValue;
    private string? _lastPopupKey;

    public StandaloneCrashReporter(string? logPath = null)
        : this(
            string.IsNullOrWhiteSpace(logPath) ? CreateDefaultLogPath() : Path.GetFullPath(logPath),
            (path, content) => File.AppendAllText(path, content, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false)),
            (owner, popupMessage, popupTitle, popupIcon) =>
            {
                // With an owner, the box is modal to that window. The global hooks in Program pass
                // null.
                if (owner is not null)
                {
                    MessageBox.Show(owner, popupMessage, popupTitle, MessageBoxButtons.OK, popupIcon);
                    return;
                }

                MessageBox.Show(popupMessage, popupTitle, MessageBoxButtons.OK, popupIcon);
            })
    {
    }

    internal StandaloneCrashReporter(
        string logPath,
        Action<string, string> appendLogLine,
        Action<IWin32Window?, string, string, MessageBoxIcon> showPopup)
    {
        LogPath = Path.GetFullPath(logPath);
        _appendLogLine = appendLogLine;
        _showPopup = showPopup;
    }

    public string LogPath { get; }

    public void AppendLog(StandaloneCrashRecord record)
    {
        try
        {
            var logDirectory = Path.GetDirectoryName(LogPath);
            // The log folder is created on every append, in case it does not exist yet or has
            // since been removed.
            if (!string.IsNullOrWhiteSpace(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }

            var serialized = JsonSerializer.Serialize(record, LogSerializerOptions);
            // The appended newline keeps the file at one JSON object per line.
            _appendLogLine(LogPath, serialized + Environment.NewLine);
        }
        catch (Exception ex)
        {
            WriteDiagnostic("append", ex);
        }
    }

    public void Report(
        StandaloneCrashRecord record,
        IWin32Window? owner,
        string popupMessage,
        string popupTitle = "AquaView",
        MessageBoxIcon popupIcon = MessageBoxIcon.Error)
    {
        AppendLog(record);

        // The popup check comes after logging, so a suppressed popup still leaves its log record.
        if (ShouldSuppressPopup(popupTitle, popupMessage))
        {
            return;
        }

        try
        {
            _showPopup(owner, popupMessage, popupTitle, popupIcon);
        }
        catch (Exception ex)
        {
            WriteDiagnostic("popup", ex);
        }
    }

    /// <summary>
    /// The key joins title and message. The same key at 0s and 2s suppresses the second popup, but
    /// at 0s and 4s both popups show. A suppressed call does not update the time, so the window
    /// counts from the last popup actually shown. The lock lets hooks on different threads check
    /// and update the key and time together.
    /// </summary>
    private bool ShouldSuppressPopup(string popupTitle, string popupMessage)
    {
        lock (_popupGate)
        {
            var popupKey = popupTitle + "\n" + popupMessage;
            var now = DateTimeOffset.UtcNow;

            if (string.Equals(_lastPopupKey, popupKey, StringComparison.Ordinal)
                && now - _lastPopupAtUtc < PopupDeduplicationWindow)
            {
                return true;
            }

            _lastPopupKey = popupKey;
            _lastPopupAtUtc = now;
            return false;
        }
    }

    private static string CreateDefaultLogPath()
    {
        var localAppDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var logDirectory = Path.Combine(localAppDataRoot, "AquaTwin", "Logs");
        return Path.Combine(logDirectory, "aquaview-standalone.log");
    }

    private static void WriteDiagnostic(string phase, Exception ex)
    {
        // Trace output is the last resort, so these failures never escape from AppendLog or
        // Report.
        Trace.WriteLine($"StandaloneCrashReporter {phase} failure: {ex}");
    }
}
