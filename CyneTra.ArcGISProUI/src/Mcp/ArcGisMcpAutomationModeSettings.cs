/*
 * Holds the process-wide automation mode: the first read loads it from the store, and TrySave
 * writes a new mode back through the store. Parsing and the check for which modes may be selected
 * are handed to the store class. DisplayName and Description turn each mode into menu text. One
 * lock guards both the lazy load and the save, so a reader never sees the value mid-update.
 */
using System;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;

namespace CyneTra.ArcGISProUI.Mcp;

internal static class ArcGisMcpAutomationModeSettings
{
    internal const AiAutomationMode DefaultMode = AiAutomationMode.Assisted;

    private static readonly object SettingsGate = new();
    private static readonly McpAutomationModeFileStore Store = new();
    /// <summary>
    /// Set to true after the first load or after a successful save, so a save that comes before any
    /// read means the store is never loaded.
    /// </summary>
    private static bool _loaded;
    private static AiAutomationMode _current = DefaultMode;

    internal static AiAutomationMode Current
    {
        get
        {
            lock (SettingsGate)
            {
                if (!_loaded)
                {
                    _current = Store.Load();
                    _loaded = true;
                }
                return _current;
            }
        }
    }

    internal static AiAutomationMode Parse(string value)
    {
        // Any value that TryParseSelectable rejects, such as text the store cannot parse as a
        // selectable mode, falls back to Assisted.
        return TryParseSelectable(value, out var mode) ? mode : DefaultMode;
    }

    internal static bool TryParseSelectable(string value, out AiAutomationMode mode)
    {
        return McpAutomationModeFileStore.TryParseSelectable(value, out mode);
    }

    internal static bool TrySave(AiAutomationMode mode, out string error)
    {
        // A mode that cannot be selected is refused before the lock is taken, and the store is
        // never touched.
        if (!IsSelectable(mode))
        {
            error = $"Automation mode '{mode}' cannot be selected from the permissions menu.";
            return false;
        }

        lock (SettingsGate)
        {
            try
            {
                Store.Save(mode);
                // This line runs only if Save returned without throwing, so a failed save keeps
                // the previous mode in memory.
                _current = mode;
                _loaded = true;
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                // The exception is reported through error instead of being rethrown, which leaves
                // the cached mode unchanged.
                error = ex.Message;
                return false;
            }
        }
    }

    internal static bool IsSelectable(AiAutomationMode mode)
    {
        return McpAutomationModeFileStore.IsSelectable(mode);
    }

    internal static string DisplayName(AiAutomationMode mode)
    {
        return mode switch
        {
            AiAutomationMode.ReadOnly => "Read only",
            AiAutomationMode.Assisted => "Ask before changes",
            AiAutomationMode.FullAccess => "Full access",
            _ => "Unavailable"
        };
    }

    internal static string Description(AiAutomationMode mode)
    {
        return mode switch
        {
            AiAutomationMode.ReadOnly => "Allow MCP and Python Scripting API reads and views, but block commands that change AquaTwin data.",
            AiAutomationMode.Assisted => "Allow MCP and Python Scripting API reads and views, and ask for approval before commands that make changes.",
            AiAutomationMode.FullAccess => "Allow MCP and Python Scripting API commands without a separate approval dialog. Exact preview confirmation is still required.",
            _ => "This automation mode is not available from the permissions menu."
        };
    }
}
