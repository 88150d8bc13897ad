using System.Runtime.CompilerServices;

// The asset module's script editor and runner use the script library's internal types.
[assembly: InternalsVisibleTo("CyneTra.AssetModule")]
