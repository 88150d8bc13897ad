// The module's files name the shared asset type numbers without their namespace.
global using AssetType = CyneTra.Core.AssetType;

using System.Runtime.CompilerServices;

// The add-in (CyneTra.ArcGISProUI) calls the module's internal members.
[assembly: InternalsVisibleTo("CyneTra.ArcGISProUI")]
[assembly: InternalsVisibleTo("CyneTra.AssetModule.Tests")]
