using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Stores the AI automation ceiling in a Pro-owned local settings file.
/// </summary>
internal sealed class McpAutomationModeFileStore
{
    /// <summary>
    /// Returned whenever the file is missing, unreadable, has another schema version or holds a
    /// mode that cannot be selected.
    /// </summary>
    internal const AiAutomationMode DefaultMode = AiAutomationMode.Assisted;
    private const int CurrentSchemaVersion = 1;
    private const string SettingsFileName = "settings.json";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    };

    private readonly string _storePath;
    private readonly object _storeGate = new();

    internal McpAutomationModeFileStore()
        : this(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AquaTwin",
            "Mcp",
            SettingsFileName))
    {
    }

    internal McpAutomationModeFileStore(string storePath)
    {
        if (string.IsNullOrWhiteSpace(storePath))
        {
            throw new ArgumentException("A settings file path is required.", nameof(storePath));
        }

        // Resolved once, so a relative path does not follow later changes of the current
        // directory.
        _storePath = Path.GetFullPath(storePath);
    }

    internal string StorePath => _storePath;
    /// <summary>
    /// Diagnostic-only.
    /// </summary>
    internal string? LastReadError { get; private set; }

    internal AiAutomationMode Load()
    {
        lock (_storeGate)
        {
            // Cleared on every load, so the error describes only the latest read.
            LastReadError = null;
            if (!File.Exists(_storePath))
            {
                return DefaultMode;
            }

            try
            {
                var json = File.ReadAllText(_storePath);
                var document = JsonSerializer.Deserialize<SettingsDocument>(json, JsonOptions);
                // A missing version deserializes as 0, and a JSON null literal gives a null
                // document; both fall back to the default.
                if (document?.SchemaVersion != CurrentSchemaVersion ||
                    !TryParseSelectable(document.AutomationMode, out var mode))
                {
                    LastReadError = "The MCP automation settings file is invalid; Ask before changes is being used.";
                    return DefaultMode;
                }

                return mode;
            }
            catch (Exception error) when (
                error is IOException
                or UnauthorizedAccessException
                or JsonException
                or NotSupportedException)
            {
                LastReadError = error.Message;
                return DefaultMode;
            }
        }
    }

    internal void Save(AiAutomationMode mode)
    {
        if (!IsSelectable(mode))
        {
            throw new ArgumentOutOfRangeException(
                nameof(mode),
                mode,
                "Only ReadOnly, Assisted, and FullAccess can be saved from the MCP ribbon menu.");
        }

        lock (_storeGate)
        {
            var directory = Path.GetDirectoryName(_storePath);
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new InvalidOperationException("The MCP automation settings path has no parent directory.");
            }

            Directory.CreateDirectory(directory);
            var document = new SettingsDocument
            {
                SchemaVersion = CurrentSchemaVersion,
                AutomationMode = mode.ToString()
            };

            var json = JsonSerializer.Serialize(document, JsonOptions);
            // The temporary file sits in the same directory so the swap stays on one volume. The
            // GUID keeps concurrent writers from sharing a name, since the lock covers only this
            // process.
            var temporary = Path.Combine(
                directory,
                $".{Path.GetFileName(_storePath)}.{Guid.NewGuid():N}.tmp");
            try
            {
                File.WriteAllText(temporary, json, new UTF8Encoding(false));
                if (File.Exists(_storePath))
                {
                    // File.Replace needs an existing destination, so a first save uses Move
                    // instead.
                    File.Replace(temporary, _storePath, null);
                }
                else
                {
                    File.Move(temporary, _storePath);
                }
            }
            finally
            {
                // The temporary file still exists here only if the write or the swap failed before
                // consuming it.
                if (File.Exists(temporary))
                {
                    File.Delete(temporary);
                }
            }
        }
    }

    internal static bool TryParseSelectable(string? value, out AiAutomationMode mode)
    {
        // Enum.TryParse also accepts numeric and undefined values, such as "7". IsSelectable
        // filters those out.
        return Enum.TryParse(value, ignoreCase: true, out mode) && IsSelectable(mode);
    }

    internal static bool IsSelectable(AiAutomationMode mode)
    {
        return mode is AiAutomationMode.ReadOnly
            or AiAutomationMode.Assisted
            or AiAutomationMode.FullAccess;
    }

    private sealed class SettingsDocument
    {
        public int SchemaVersion { get; set; }
        public string? AutomationMode { get; set; }
    }
}
