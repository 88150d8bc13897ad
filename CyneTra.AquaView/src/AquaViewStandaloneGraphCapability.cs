/*
 * Serves the standalone 2D graph in three ways: it pushes the current graph settings into the page
 * by script, accepts edited settings back from host messages, and saves CSV or PNG exports through
 * a Windows save dialog. The capability class keeps no state of its own. It reaches the host
 * through injected delegates that read and replace settings, persist project state, locate
 * directories and run script. AquaViewStandaloneGraphExport pulls payloads out of the message JSON
 * and decodes them. AquaViewStandaloneGraphSettingsStore parses, loads and normalizes settings, so
 * parsed settings always carry a known parameter and time label mode.
 */
using System.Text.Json;
using WinFormsSaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace CyneTra.AquaView;

public sealed class AquaViewStandaloneGraphCapability
{
    private readonly System.Windows.Forms.IWin32Window? _dialogOwner;
    private readonly Func<StandaloneGraphSettingsData> _getSettings;
    private readonly Action<StandaloneGraphSettingsData> _setSettings;
    private readonly Func<bool> _persistStandaloneProjectState;
    private readonly Func<string?> _getGraphSettingsPath;
    private readonly Func<string> _getFallbackExportDirectory;
    private readonly Func<string> _buildExportBaseName;
    private readonly Func<string, Task> _executeScriptAsync;
    private readonly JsonSerializerOptions _serializerOptions;

    public AquaViewStandaloneGraphCapability(
        System.Windows.Forms.IWin32Window? dialogOwner,
        Func<StandaloneGraphSettingsData> getSettings,
        Action<StandaloneGraphSettingsData> setSettings,
        Func<bool> persistStandaloneProjectState,
        Func<string?> getGraphSettingsPath,
        Func<string> getFallbackExportDirectory,
        Func<string> buildExportBaseName,
        Func<string, Task> executeScriptAsync,
        JsonSerializerOptions serializerOptions)
    {
        _dialogOwner = dialogOwner;
        _getSettings = getSettings;
        _setSettings = setSettings;
        _persistStandaloneProjectState = persistStandaloneProjectState;
        _getGraphSettingsPath = getGraphSettingsPath;
        _getFallbackExportDirectory = getFallbackExportDirectory;
        _buildExportBaseName = buildExportBaseName;
        _executeScriptAsync = executeScriptAsync;
        _serializerOptions = serializerOptions;
    }

    /// <summary>
    /// Serializes with the injected options and calls window.setStandaloneGraphSettings only if the
    /// page defines it. Sending before the page script has loaded therefore does nothing in the
    /// page instead of raising a script error.
    /// </summary>
    public async Task SendSettingsAsync()
    {
        var settingsJson = JsonSerializer.Serialize(_getSettings(), _serializerOptions);

        var script = $$"""
window.setStandaloneGraphSettings && window.setStandaloneGraphSettings({{settingsJson}});
""";

        await _executeScriptAsync(script);
    }

    public async Task SaveSettingsAsync(JsonElement root)
    {
        // The order matters: the parsed settings are stored first, then persisted, then echoed
        // back so the page shows the normalized values. For example, an unknown parameter comes
        // back as "Depth". The persist delegate's bool result is not checked here.
        _setSettings(AquaViewStandaloneGraphSettingsStore.ParseHostMessage(root));

        _persistStandaloneProjectState();

        await SendSettingsAsync();
    }

    public async Task ExportCsvAsync(JsonElement root)
    {
        // The content is read before the dialog opens, so a message without csvContent throws
        // before the user ever sees a dialog.
        var csvContent = AquaViewStandaloneGraphExport.GetCsvContent(root);

        using var dialog = new WinFormsSaveFileDialog
        {
            Title = "Export 2D Graph CSV",
            Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
            FileName = AquaViewStandaloneGraphExport.ResolveDefaultFileName(
                root,
                "csv",
                _buildExportBaseName())
        };

        ConfigureInitialDirectory(dialog);

        // If the user cancels or leaves a blank file name, the export ends silently and nothing is
        // written.
        if (dialog.ShowDialog(_dialogOwner) != System.Windows.Forms.DialogResult.OK ||
            string.IsNullOrWhiteSpace(dialog.FileName))
        {
            return;
        }

        // The file is written as UTF-8 without a byte order mark.
        await File.WriteAllTextAsync(
            dialog.FileName,
            csvContent,
            new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
    }

    public async Task ExportPngAsync(JsonElement root)
    {
        // The data URL is decoded up front, so a bad base64 payload throws FormatException from
        // Convert before any dialog is shown.
        var bytes = AquaViewStandaloneGraphExport.DecodePngDataUrl(root);

        using var dialog = new WinFormsSaveFileDialog
        {
            Title = "Export 2D Graph PNG",
            Filter = "PNG files (*.png)|*.png|All files (*.*)|*.*",
            FileName = AquaViewStandaloneGraphExport.ResolveDefaultFileName(
                root,
                "png",
                _buildExportBaseName())
        };

        ConfigureInitialDirectory(dialog);

        if (dialog.ShowDialog(_dialogOwner) != System.Windows.Forms.DialogResult.OK ||
            string.IsNullOrWhiteSpace(dialog.FileName))
        {
            return;
        }

        await File.WriteAllBytesAsync(dialog.FileName, bytes);
    }

    /// <summary>
    /// The dialog opens in the folder of the graph settings file, or in the fallback directory. If
    /// that folder doesn't exist, InitialDirectory stays unset and the dialog chooses its own
    /// starting folder.
    /// </summary>
    private void ConfigureInitialDirectory(System.Windows.Forms.FileDialog dialog)
    {
        var directory = AquaViewStandaloneGraphExport.ResolveExportDirectory(
            _getGraphSettingsPath(),
            _getFallbackExportDirectory());

        if (Directory.Exists(directory))
        {
            dialog.InitialDirectory = directory;
        }
    }
}

public static class AquaViewStandaloneGraphExport
{
    public static string GetCsvContent(JsonElement root)
    {
        var content = TryGetString(root, "csvContent");

        if (string.IsNullOrWhiteSpace(content))
        {
            throw new InvalidOperationException("Graph CSV content was not provided.");
        }

        return content;
    }

    /// <summary>
    /// Everything after the first comma is decoded as base64, and the prefix before it is not
    /// checked. For example, "data:image/png;base64,AAAA" decodes "AAAA". A string with no comma,
    /// or one that ends in its comma, is rejected.
    /// </summary>
    public static byte[] DecodePngDataUrl(JsonElement root)
    {
        var dataUrl = TryGetString(root, "pngDataUrl");

        if (string.IsNullOrWhiteSpace(dataUrl))
        {
            throw new InvalidOperationException("Graph PNG content was not provided.");
        }

        var commaIndex = dataUrl.IndexOf(',');

        if (commaIndex < 0 || commaIndex >= dataUrl.Length - 1)
        {
            throw new InvalidOperationException("Graph PNG payload is not a valid data URL.");
        }

        return Convert.FromBase64String(dataUrl[(commaIndex + 1)..]);
    }

    /// <summary>
    /// A settings path like dir\graph.json gives dir. A null or blank path, or a root path whose
    /// directory name is null, uses the fallback instead.
    /// </summary>
    public static string ResolveExportDirectory(string? settingsPath, string fallbackDirectory)
    {
        if (!string.IsNullOrWhiteSpace(settingsPath))
        {
            var settingsDirectory = Path.GetDirectoryName(settingsPath);

            if (!string.IsNullOrWhiteSpace(settingsDirectory))
            {
                return settingsDirectory;
            }
        }

        return fallbackDirectory;
    }

    /// <summary>
    /// Prefers the scenario name, then the flood file name without its extension, then a fixed
    /// name. Invalid file name characters become underscores, so scenario "A/B" gives
    /// "A_B-2d-graph".
    /// </summary>
    public static string BuildExportBaseName(
        string? selectedScenarioName,
        string? loadedFloodPath)
    {
        var name =
            !string.IsNullOrWhiteSpace(selectedScenarioName)
                ? selectedScenarioName!
                : !string.IsNullOrWhiteSpace(loadedFloodPath)
                    ? Path.GetFileNameWithoutExtension(loadedFloodPath)
                    : "aquaview-2d-graph";

        foreach (var invalidChar in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(invalidChar, '_');
        }

        return $"{name}-2d-graph";
    }

    /// <summary>
    /// A non-blank defaultFileName from the message is used as it stands, with no extension added
    /// and no invalid characters replaced.
    /// </summary>
    public static string ResolveDefaultFileName(JsonElement root, string extension, string baseName)
    {
        var defaultFileName = TryGetString(root, "defaultFileName");

        return string.IsNullOrWhiteSpace(defaultFileName)
            ? $"{baseName}.{extension}"
            : defaultFileName;
    }

    private static string? TryGetString(JsonElement root, string propertyName)
    {
        return root.TryGetProperty(propertyName, out var element) &&
               element.ValueKind == JsonValueKind.String
            ? element.GetString()
            : null;
    }
}

public static class AquaViewStandaloneGraphSettingsStore
{
    /// <summary>
    /// Accepts settings either nested under an object-valued "settings" property or as fields on
    /// the message itself. A "settings" value that is not an object is ignored, and the root is
    /// parsed instead.
    /// </summary>
    public static StandaloneGraphSettingsData ParseHostMessage(JsonElement root)
    {
        var settingsElement = root;

        if (root.TryGetProperty("settings", out var nestedSettings) &&
            nestedSettings.ValueKind == JsonValueKind.Object)
        {
            settingsElement = nestedSettings;
        }

        return ParseElement(settingsElement);
    }

    /// <summary>
    /// Never returns null: a blank path, a missing file or unreadable JSON all fall back to the
    /// defaults.
    /// </summary>
    public static StandaloneGraphSettingsData LoadOrDefault(string? settingsPath)
    {
        return ReadData(settingsPath) ?? StandaloneGraphSettingsData.CreateDefault();
    }

    /// <summary>
    /// Returns null rather than throwing for a blank path, an absent file, or any read or parse
    /// failure.
    /// </summary>
    public static StandaloneGraphSettingsData? ReadData(string? settingsPath)
    {
        if (string.IsNullOrWhiteSpace(settingsPath) || !File.Exists(settingsPath))
        {
            return null;
        }

        try
        {
            var json = File.ReadAllText(settingsPath);
            using var document = JsonDocument.Parse(json);

            return ParseElement(document.RootElement);
        }
        catch
        {
            return null;
        }
    }

    public static StandaloneGraphSettingsData Normalize(StandaloneGraphSettingsData? settings)
    {
        // When an instance is given, it is changed in place and returned.
        settings ??= StandaloneGraphSettingsData.CreateDefault();

        settings.Parameter = NormalizeGraphParameter(settings.Parameter);
        settings.TimeLabelMode = NormalizeTimeLabelMode(settings.TimeLabelMode);

        return settings;
    }

    private static StandaloneGraphSettingsData ParseElement(JsonElement settingsElement)
    {
        // Deserializes case-insensitively. A JSON null yields null, which Normalize then replaces
        // with defaults.
        var settings = JsonSerializer.Deserialize<StandaloneGraphSettingsData>(
            settingsElement.GetRawText(),
            new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

        return Normalize(settings);
    }

    /// <summary>
    /// Matching is case-sensitive after trimming, so " Velocity " keeps Velocity but "velocity"
    /// becomes Depth.
    /// </summary>
    private static string NormalizeGraphParameter(string? value)
    {
        var normalized = value?.Trim();

        return normalized switch
        {
            "Depth" => "Depth",
            "Velocity" => "Velocity",
            "Head" => "Head",
            "Outflow" => "Outflow",
            "Infiltration" => "Infiltration",
            "Rainfall" => "Rainfall",
            "Evaporation" => "Evaporation",
            "MaxDepth" => "MaxDepth",
            _ => "Depth"
        };
    }

    /// <summary>
    /// Matching is case-insensitive after trimming, so "DateTime" becomes "datetime". Anything
    /// else, including null, becomes "elapsed".
    /// </summary>
    private static string NormalizeTimeLabelMode(string? value)
    {
        var normalized = value?.Trim().ToLowerInvariant();

        return normalized switch
        {
            "clock" => "clock",
            "datetime" => "datetime",
            _ => "elapsed"
        };
    }
}
