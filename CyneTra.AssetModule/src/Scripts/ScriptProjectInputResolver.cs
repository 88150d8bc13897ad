using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Application;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;

/// <summary>
/// Fills the choices of inputs declared with a choices_source ("active_asset_lof", "_cof",
/// "_risk", "_rehab") with the analyses the open project holds for the active asset type.
/// </summary>
internal static class ScriptProjectInputResolver
{
    internal static ScriptInputContract Resolve(ScriptInputContract contract) => contract.ResolveChoices(source =>
    {
        var kind = ScriptInputContract.GetProjectChoiceAnalysisKind(source)
            ?? throw new ScriptInputContractException($"The choices source '{source}' is not supported.");
        var service = AssetService.GetInstance();
        string[]? files = service?.AssetRegInfo is null ? null : service.GetAssetAnalysisFiles(service.AssetRegInfo.GetActiveAssetType(), kind);
        return (files ?? Array.Empty<string>())
            .Select(Path.GetFileNameWithoutExtension)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.Ordinal)
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
            .Select(name => new ScriptInputChoice(name!, name!))
            .ToArray();
    });
}
