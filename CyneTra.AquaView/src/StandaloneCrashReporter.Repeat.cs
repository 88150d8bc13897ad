/*
 * Records crash reports as one JSON object per line in a log file and can show a message box for
 * each. Report always appends the record first, then shows the popup unless the same title and
 * message appeared less than three seconds earlier. Failures while writing or showing are caught
 * and sent to Trace, so those steps do not throw out of Report. The file writer and the popup are
 * delegates: the public constructor sets them to real file and MessageBox calls, and the internal
 * one takes them directly.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Forms;

namespace CyneTra.AquaView;

internal sealed class StandaloneCrashReporter
{
    /// <summary>
    /// Null properties are left out of each line, and property names are camelCased.
    /// </summary>
    private static readonly JsonSerializerOptions LogSerializerOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private static readonly TimeSpan PopupDeduplicationWindow = TimeSpan.FromSeconds(3);

    private readonly Action<string, string> _appendLogLine;
    private readonly Action<IWin32Window?, string, string, MessageBoxIcon> _showPopup;
    private readonly object _popupGate = new();
    private string? _lastPopupKey;
    private DateTimeOffset _lastPopupAtUtc = DateTimeOffset.MinValue;

    public StandaloneCrashReporter(string? logPath = null)
        : this(
            string.IsNullOrWhiteSpace(logPath)
                ? CreateDefaultLogPath()
                : Path.GetFullPath(logPath),
            (path, content) => File.AppendAllText(path, content, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false)),
            (owner, popupMessage, popupTitle, popupIcon) =>
            {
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
            var directoryPath = Path.GetDirectoryName(LogPath);
            // GetDirectoryName gives null or empty for a root path, and then no directory is
            // created.
            if (!string.IsNullOrWhiteSpace(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            var serializedRecord = JsonSerializer.Serialize(record, LogSerializerOptions);
            _appendLogLine(LogPath, serializedRecord + Environment.NewLine);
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

    private bool ShouldSuppressPopup(string popupTitle, string popupMessage)
    {
        // This is locked because the global hooks can call Report from different threads at once.
        lock (_popupGate)
        {
            // For example, a popup at 0 s shows, the same text at 2 s is suppressed, and at 3.5 s
            // it shows again. Suppressed calls don't refresh the timestamp, and a different text
            // in between replaces the key, so the first text then shows again.
            var popupKey = $"{popupTitle}\n{popupMessage}";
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
        var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var logDirectory = Path.Combine(localAppDataPath, "AquaTwin", "Logs");
        return Path.Combine(logDirectory, "aquaview-standalone.log");
    }

    private static void WriteDiagnostic(string phase, Exception ex)
    {
        System.Diagnostics.Trace.WriteLine(
            $"{nameof(StandaloneCrashReporter)} {phase} failure: {ex}");
    }
}
