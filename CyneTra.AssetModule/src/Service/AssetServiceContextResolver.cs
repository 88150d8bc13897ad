/*
 * Turns a caller's asset domain and asset type text into a checked context against the asset
 * register held by the AssetService singleton. Resolve normalizes the domain, requires it to be
 * water or sewer and to match the register's category, then resolves the type from a number, a
 * mapped layer name, an enum member name or a fixed alias. Finally it requires the resulting id to
 * have a defined enum name. Each failure returns a record with Ready false, an id of -1 and a
 * reason instead of throwing, and the public helpers let other code apply the same domain and type
 * rules.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.Service;

/// <summary>
/// Outcome of Resolve; when Ready is false, AssetTypeId is -1 and AssetTypeName is empty, Reason
/// explains the failure, and AssetType echoes the caller's original text.
/// </summary>
internal sealed record AssetServiceContextResolution(
    bool Ready,
    string AssetDomain,
    int AssetTypeId,
    string AssetType,
    string AssetTypeName,
    AssetRegInfo AssetRegInfo,
    bool UsedActiveAssetTypeDefault,
    string Reason);

internal static class AssetServiceContextResolver
{
    internal const string WaterDomain = "water";
    internal const string SewerDomain = "sewer";

    /// <summary>
    /// Keys are already in NormalizeAssetTypeToken form, so a request such as "Water Mains" becomes
    /// "watermains" and maps to WPressurizedMain, but only after mapped layer names and enum names
    /// have failed to match.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, int> WaterAssetTypeAliases =
        new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["pressurizedmain"] = (int)WaterAssetType.WPressurizedMain,
            ["pressurizedmains"] = (int)WaterAssetType.WPressurizedMain,
            ["watermain"] = (int)WaterAssetType.WPressurizedMain,
            ["watermains"] = (int)WaterAssetType.WPressurizedMain,
            ["fitting"] = (int)WaterAssetType.WFitting,
            ["wfitting"] = (int)WaterAssetType.WFitting,
            ["wpressurizedmain"] = (int)WaterAssetType.WPressurizedMain
        };

    /// <summary>
    /// Sewer counterpart; for example "Gravity-Main" normalizes to "gravitymain" and resolves to
    /// SGravityMain when no layer or enum name matched first.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, int> SewerAssetTypeAliases =
        new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["manhole"] = (int)SewerAssetType.SMaholeStructure,
            ["manholes"] = (int)SewerAssetType.SMaholeStructure,
            ["ssmanhole"] = (int)SewerAssetType.SMaholeStructure,
            ["pipe"] = (int)SewerAssetType.SGravityMain,
            ["gravitymain"] = (int)SewerAssetType.SGravityMain,
            ["gravitymains"] = (int)SewerAssetType.SGravityMain,
            ["sewergravitymain"] = (int)SewerAssetType.SGravityMain,
            ["sewergravitymains"] = (int)SewerAssetType.SGravityMain,
            ["ssgravitymain"] = (int)SewerAssetType.SGravityMain,
            ["networkstructure"] = (int)SewerAssetType.SNetworkStructure,
            ["ssnetworkstructure"] = (int)SewerAssetType.SNetworkStructure
        };

    /// <summary>
    /// defaultToActiveAssetType lets a blank type fall back to the register's active type;
    /// assetTypeFailureReason, when given, replaces the built-in message for both type failures but
    /// never for the register or domain failures.
    /// </summary>
    public static AssetServiceContextResolution Resolve(
        string assetDomain,
        string assetType,
        bool defaultToActiveAssetType = false,
        string assetTypeFailureReason = null)
    {
        // With no service or no register nothing can be checked, so that early result carries the
        // normalized domain and a null register.
        AssetService assetService = AssetService.GetInstance();
        AssetRegInfo regInfo = assetService?.AssetRegInfo;
        string requestedDomain = NormalizeDomain(assetDomain);

        if (regInfo == null)
        {
            return new AssetServiceContextResolution(
                false,
                requestedDomain,
                -1,
                assetType ?? string.Empty,
                string.Empty,
                null,
                false,
                "AssetService.AssetRegInfo is not available.");
        }

        // A blank requested domain adopts the register's own domain, so callers may omit it; for
        // example null becomes "" and then "water" on a water register.
        string resolvedDomain = GetDomain(regInfo);
        string normalizedDomain = string.IsNullOrWhiteSpace(requestedDomain)
            ? resolvedDomain
            : requestedDomain;

        if (!IsSupportedDomain(normalizedDomain))
        {
            return new AssetServiceContextResolution(
                false,
                normalizedDomain,
                -1,
                assetType ?? string.Empty,
                string.Empty,
                regInfo,
                false,
                "Asset domain must be water or sewer.");
        }

        // A supported domain that differs from the register's category fails, since types would
        // otherwise be looked up in the other domain's enum and layer mappings.
        if (!string.Equals(normalizedDomain, resolvedDomain, StringComparison.OrdinalIgnoreCase))
        {
            return new AssetServiceContextResolution(
                false,
                normalizedDomain,
                -1,
                assetType ?? string.Empty,
                string.Empty,
                regInfo,
                false,
                "Requested asset domain does not match AssetService.AssetRegInfo.AssetCategory.");
        }

        bool usedActiveAssetTypeDefault = false;
        string resolvedAssetType = assetType;
        // The active type is turned into its invariant number string so it goes through the same
        // numeric parse path as a caller-supplied number.
        if (defaultToActiveAssetType && string.IsNullOrWhiteSpace(resolvedAssetType))
        {
            usedActiveAssetTypeDefault = true;
            resolvedAssetType = regInfo.GetActiveAssetType().ToString(CultureInfo.InvariantCulture);
        }

        // Parsing accepts any integer, including out-of-range values such as 99, so whether the id
        // really exists is settled by the name lookup below.
        if (!TryResolveAssetTypeId(normalizedDomain, resolvedAssetType, regInfo, out int assetTypeId))
        {
            return new AssetServiceContextResolution(
                false,
                normalizedDomain,
                -1,
                assetType ?? string.Empty,
                string.Empty,
                regInfo,
                usedActiveAssetTypeDefault,
                assetTypeFailureReason ?? $"Asset type must be an existing {GetAssetTypeEnumName(normalizedDomain)} number, name, or mapped layer alias.");
        }

        string assetTypeName = GetAssetTypeName(normalizedDomain, assetTypeId);
        // An empty name means the id is negative, beyond the domain's mapped range or not an enum
        // member, for example 99 for water.
        if (string.IsNullOrWhiteSpace(assetTypeName))
        {
            return new AssetServiceContextResolution(
                false,
                normalizedDomain,
                -1,
                assetType ?? string.Empty,
                string.Empty,
                regInfo,
                usedActiveAssetTypeDefault,
                assetTypeFailureReason ?? $"Asset type must be an existing {GetAssetTypeEnumName(normalizedDomain)} number, name, or mapped layer alias.");
        }

        // On success AssetType is the canonical id text rather than the caller's input, so
        // "Manhole" comes back as the manhole id in digits.
        return new AssetServiceContextResolution(
            true,
            normalizedDomain,
            assetTypeId,
            assetTypeId.ToString(CultureInfo.InvariantCulture),
            assetTypeName,
            regInfo,
            usedActiveAssetTypeDefault,
            null);
    }

    /// <summary>
    /// Blank or null input yields an empty string, which Resolve reads as "use the register's
    /// domain"; otherwise "  Sewer " becomes "sewer".
    /// </summary>
    public static string NormalizeDomain(string assetDomain)
    {
        return string.IsNullOrWhiteSpace(assetDomain)
            ? string.Empty
            : assetDomain.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Any register that does not report water is treated as sewer.
    /// </summary>
    public static string GetDomain(AssetRegInfo regInfo)
    {
        return regInfo.IsWater() ? "water" : "sewer";
    }

    public static bool IsSupportedDomain(string assetDomain)
    {
        return string.Equals(assetDomain, "water", StringComparison.OrdinalIgnoreCase)
            || string.Equals(assetDomain, "sewer", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsDefinedAssetType(string assetDomain, int assetTypeId)
    {
        // Any domain other than water falls through to the sewer enum, so the caller must check
        // IsSupportedDomain first. Only types with a slot in the register's layer mappings count.
        if (assetTypeId < 0 || assetTypeId > GetLastAssetTypeId(assetDomain))
        {
            return false;
        }

        return string.Equals(assetDomain, "water", StringComparison.OrdinalIgnoreCase)
            ? Enum.IsDefined(typeof(WaterAssetType), assetTypeId)
            : Enum.IsDefined(typeof(SewerAssetType), assetTypeId);
    }

    private static int GetLastAssetTypeId(string assetDomain)
    {
        // The register holds six water and eleven sewer layer mappings.
        return string.Equals(assetDomain, "water", StringComparison.OrdinalIgnoreCase)
            ? 5
            : 10;
    }

    /// <summary>
    /// Used in failure messages; every domain other than water gets the sewer enum name.
    /// </summary>
    public static string GetAssetTypeEnumName(string assetDomain)
    {
        return string.Equals(assetDomain, "water", StringComparison.OrdinalIgnoreCase)
            ? nameof(WaterAssetType)
            : nameof(SewerAssetType);
    }

    /// <summary>
    /// Returns empty for an unsupported domain or an undefined id, and Resolve relies on that as
    /// its final validity test.
    /// </summary>
    public static string GetAssetTypeName(string assetDomain, int assetTypeId)
    {
        if (assetTypeId < 0 || !IsSupportedDomain(assetDomain) || !IsDefinedAssetType(assetDomain, assetTypeId))
        {
            return string.Empty;
        }

        return string.Equals(assetDomain, "water", StringComparison.OrdinalIgnoreCase)
            ? ((WaterAssetType)assetTypeId).ToString()
            : ((SewerAssetType)assetTypeId).ToString();
    }

    /// <summary>
    /// Keeps only letters and digits, lowercased, so "SS_Gravity Main" and "ssgravitymain" compare
    /// equal; null gives an empty string.
    /// </summary>
    public static string NormalizeAssetTypeToken(string value)
    {
        return new string((value ?? string.Empty)
            .Where(char.IsLetterOrDigit)
            .Select(char.ToLowerInvariant)
            .ToArray());
    }

    /// <summary>
    /// Tries an integer literal, then a mapped layer name, then an enum member name, then the
    /// domain's alias table, and the first match wins, so a layer whose name ends with the token
    /// takes precedence over an enum name.
    /// </summary>
    private static bool TryResolveAssetTypeId(
        string assetDomain,
        string assetType,
        AssetRegInfo regInfo,
        out int assetTypeId)
    {
        if (int.TryParse(assetType, NumberStyles.Integer, CultureInfo.InvariantCulture, out assetTypeId))
        {
            return true;
        }

        string normalizedAssetType = NormalizeAssetTypeToken(assetType);
        // An empty token would equal the empty name of any unmapped layer slot in the layer scan,
        // so input with no letters or digits is rejected here.
        if (string.IsNullOrWhiteSpace(normalizedAssetType))
        {
            assetTypeId = -1;
            return false;
        }

        if (TryResolveMappedLayerAssetTypeId(assetDomain, normalizedAssetType, regInfo, out assetTypeId))
        {
            return true;
        }

        if (string.Equals(assetDomain, "water", StringComparison.OrdinalIgnoreCase))
        {
            foreach (WaterAssetType value in Enum.GetValues(typeof(WaterAssetType)))
            {
                if (NormalizeAssetTypeToken(value.ToString()) == normalizedAssetType)
                {
                    assetTypeId = (int)value;
                    return true;
                }
            }

            if (WaterAssetTypeAliases.TryGetValue(normalizedAssetType, out assetTypeId))
            {
                return true;
            }
        }
        else
        {
            // Every non-water domain searches the sewer enum; Resolve has already limited the
            // domain to water or sewer.
            foreach (SewerAssetType value in Enum.GetValues(typeof(SewerAssetType)))
            {
                if (NormalizeAssetTypeToken(value.ToString()) == normalizedAssetType)
                {
                    assetTypeId = (int)value;
                    return true;
                }
            }

            if (SewerAssetTypeAliases.TryGetValue(normalizedAssetType, out assetTypeId))
            {
                return true;
            }
        }

        assetTypeId = -1;
        return false;
    }

    /// <summary>
    /// Scans mapping slots 0 through the domain's last id and returns the first slot whose
    /// normalized layer name equals the token or ends with it; for example a layer named "SS
    /// Manhole" matches "manhole". Missing mappings give an empty name, which cannot match a
    /// non-empty token.
    /// </summary>
    private static bool TryResolveMappedLayerAssetTypeId(
        string assetDomain,
        string normalizedAssetType,
        AssetRegInfo regInfo,
        out int assetTypeId)
    {
        int lastAssetTypeId = GetLastAssetTypeId(assetDomain);

        for (int candidateAssetTypeId = 0; candidateAssetTypeId <= lastAssetTypeId; candidateAssetTypeId++)
        {
            string layerName = regInfo.LayerMappingInfo(candidateAssetTypeId)?.LayerName ?? string.Empty;
            string normalizedLayerName = NormalizeAssetTypeToken(layerName);
            if (normalizedLayerName == normalizedAssetType
                || (!string.IsNullOrWhiteSpace(normalizedAssetType)
                    && normalizedLayerName.EndsWith(normalizedAssetType, StringComparison.Ordinal)))
            {
                assetTypeId = candidateAssetTypeId;
                return true;
            }
        }

        assetTypeId = -1;
        return false;
    }
}
