using System;
using System.Collections.Generic;

namespace CyneTra.AssetModule.Scripts
{
    /// <summary>One permission mode as the Permissions menu offers it.</summary>
    internal sealed record ScriptPermissionOption(ScriptPermissionMode Mode, string Caption, string Description);

    /// <summary>The selected mode, whether it may be changed now, and the modes offered, in menu order.</summary>
    internal sealed record ScriptPermissionsState(ScriptPermissionMode SelectedMode, bool CanSelect, IReadOnlyList<ScriptPermissionOption> Options);

    /// <summary>
    /// The permissions host the add-in registers while it runs; null when none is, and the
    /// Permissions menus are then disabled.
    /// </summary>
    internal static class ScriptPermissionsHost
    {
        internal static IScriptPermissionsHost? Current { get; set; }
    }
}
