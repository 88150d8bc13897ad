/*
 * Orders script permission levels from read-only through assisted to full access.
 */
namespace CyneTra.AssetModule.Scripts
{
    internal enum ScriptPermissionMode
    {
        ReadOnly,
        Assisted,
        FullAccess
    }
}
