/*
 * Bundles a source name with its field metadata and rows keyed by string.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Service
{
    internal sealed record AssetSecondaryRowsRead(
        string SourceName,
        List<AssetFieldMetadata> Fields,
        List<IReadOnlyDictionary<string, object>> Rows);
}
