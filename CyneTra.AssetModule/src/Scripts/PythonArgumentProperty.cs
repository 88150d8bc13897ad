/*
 * Holds one argument's name, type text, required flag and description in a record that compares by
 * value.
 */
namespace CyneTra.AssetModule.Scripts;

internal sealed record PythonArgumentProperty(string Name, string Type, bool Required, string Description);
