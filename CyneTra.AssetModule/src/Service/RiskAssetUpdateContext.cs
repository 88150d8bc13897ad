/*
 * Immutable record of the identifiers, layer and map references, file paths, context key and
 * lofIds and cofIds lists for one risk asset update.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace CyneTra.AssetModule.Service;

public sealed record RiskAssetUpdateContext(
    string riskId,
    string assetDomain,
    string assetType,
    string layerName,
    string layerUri,
    string mapUri,
    string featureClassPath,
    string assetIdField,
    string riskCsvPath,
    string contextKey,
    IReadOnlyList<string> lofIds,
    IReadOnlyList<string> cofIds);
