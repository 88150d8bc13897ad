/*
 * Reads script permission state and asynchronously selects a permission mode.
 */
using System.Threading.Tasks;

namespace CyneTra.AssetModule.Scripts
{
    internal interface IScriptPermissionsHost
    {
        ScriptPermissionsState GetState();
        Task SelectAsync(ScriptPermissionMode mode);
    }
}
