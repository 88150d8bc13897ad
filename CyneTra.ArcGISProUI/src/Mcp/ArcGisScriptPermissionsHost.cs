/*
 * Maps the script-permission modes onto the ArcGIS automation-mode settings and controller,
 * converting between the two three-value enums in both directions. GetState reads the current
 * automation mode, converts it, and pairs it with whether selection is allowed and the fixed
 * option list. SelectAsync converts the requested mode back and hands it to the controller. An
 * enum value outside the three known modes throws ArgumentOutOfRangeException in either direction.
 */
using System.Collections.Generic;
using CyneTra.AssetModule.Scripts;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;

namespace CyneTra.ArcGISProUI.Mcp
{
    internal sealed class ArcGisScriptPermissionsHost : IScriptPermissionsHost
    {
        /// <summary>
        /// Built once when the type initializes, in the order ReadOnly, Assisted, FullAccess. It is
        /// wrapped read-only so callers sharing it cannot replace entries.
        /// </summary>
        private static readonly IReadOnlyList<ScriptPermissionOption> Options = System.Array.AsReadOnly(new[]
        {
            Option(ScriptPermissionMode.ReadOnly),
            Option(ScriptPermissionMode.Assisted),
            Option(ScriptPermissionMode.FullAccess)
        });

        public ScriptPermissionsState GetState() =>
            new(FromAutomationMode(ArcGisMcpAutomationModeSettings.Current),
                McpAutomationModeController.CanSelect,
                Options);

        public Task SelectAsync(ScriptPermissionMode mode) => McpAutomationModeController.SelectAsync(ToAutomationMode(mode));

        /// <summary>
        /// Label and description come from the automation-mode settings, so the option text matches
        /// the corresponding ArcGIS automation mode.
        /// </summary>
        private static ScriptPermissionOption Option(ScriptPermissionMode mode) =>
            new(mode, ArcGisMcpAutomationModeSettings.DisplayName(ToAutomationMode(mode)), ArcGisMcpAutomationModeSettings.Description(ToAutomationMode(mode)));

        private static AiAutomationMode ToAutomationMode(ScriptPermissionMode mode) =>
            mode switch
            {
                ScriptPermissionMode.ReadOnly => AiAutomationMode.ReadOnly,
                ScriptPermissionMode.Assisted => AiAutomationMode.Assisted,
                ScriptPermissionMode.FullAccess => AiAutomationMode.FullAccess,
                _ => throw new System.ArgumentOutOfRangeException(nameof(mode))
            };

        /// <summary>
        /// If the stored setting holds a value outside the three mapped modes, GetState throws
        /// rather than reporting a guessed mode.
        /// </summary>
        private static ScriptPermissionMode FromAutomationMode(AiAutomationMode mode) =>
            mode switch
            {
                AiAutomationMode.ReadOnly => ScriptPermissionMode.ReadOnly,
                AiAutomationMode.Assisted => ScriptPermissionMode.Assisted,
                AiAutomationMode.FullAccess => ScriptPermissionMode.FullAccess,
                _ => throw new System.ArgumentOutOfRangeException(nameof(mode))
            };
    }
}
