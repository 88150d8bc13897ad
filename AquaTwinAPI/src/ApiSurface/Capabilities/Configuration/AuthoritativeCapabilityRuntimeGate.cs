/*
 * Decides whether a capability may be shown, using license checks on the static AssetModule, and
 * produces a version fingerprint of host and license state. GetContextVersion joins a
 * host-supplied string with seven eligibility flags and hashes the result with SHA-256, so a
 * change in either one alters the returned hex string. Evaluate normalizes the declared licenses
 * and refuses lists that are blank-only or that name an unrecognised license. It then grants
 * availability when any of the asset, water, sewer or surge checks passes; the declared names
 * themselves take part only in validation.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AquaTwinAPI.ApiSurface.Capabilities.Configuration;

/// <summary>
/// Authoritative Asset runtime gate. License grammar, license owners and contributed
/// host context are evaluated inside Asset; teams and AquaTwin consume the result.
/// Unknown requirements are invalid metadata: they fail closed and remain hidden.
/// </summary>
public sealed class AuthoritativeCapabilityRuntimeGate : ICapabilityRuntimeGate
{
    private readonly Func<string> _getHostContextVersion;

    /// <summary>
    /// The delegate is required here, and it is invoked afresh on every GetContextVersion call
    /// rather than cached.
    /// </summary>
    public AuthoritativeCapabilityRuntimeGate(Func<string> getHostContextVersion)
    {
        _getHostContextVersion = getHostContextVersion
            ?? throw new ArgumentNullException(nameof(getHostContextVersion));
    }

    public string GetContextVersion()
    {
        // A null host string hashes the same as an empty one.
        var hostState = _getHostContextVersion() ?? string.Empty;
        // The flags join as "True" or "False" in this fixed order, for example
        // "True,False,True,False,False,False,False". Reordering them changes every version hash.
        var licenseState = string.Join(",",
            IsEligible("asset"),
            IsEligible("assetpro"),
            IsEligible("water"),
            IsEligible("waterpro"),
            IsEligible("sewer"),
            IsEligible("sewer2d"),
            IsEligible("surge"));
        var bytes = Encoding.UTF8.GetBytes($"{hostState}|{licenseState}");
        return Convert.ToHexString(SHA256.HashData(bytes));
    }

    public CapabilityAvailability Evaluate(CapabilityRuntimeGateRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Whitespace-only entries are dropped before normalization. Other entries become lowercase
        // alphanumerics, so "Sewer-2D" and "sewer2d" collapse to one entry, while "--" becomes an
        // empty string.
        var requestedLicenses = request.Licenses
            .Where(license => !string.IsNullOrWhiteSpace(license))
            .Select(NormalizeLicense)
            .Distinct(StringComparer.Ordinal)
            .ToArray();

        // An empty list passes through to the eligibility check. Only a non-empty list whose
        // entries were all whitespace is refused here; symbol-only entries such as "--" are
        // reported below as unknown, with an empty name.
        if (request.Licenses.Count > 0 && requestedLicenses.Length == 0)
        {
            return CapabilityAvailability.Unavailable(
                $"Capability '{request.CapabilityId}' declares no valid license requirement.");
        }

        var knownLicenses = requestedLicenses
            .Where(IsKnownLicense)
            .ToArray();
        if (knownLicenses.Length != requestedLicenses.Length)
        {
            var unknown = requestedLicenses.Where(license => !IsKnownLicense(license));
            return CapabilityAvailability.Unavailable(
                $"Capability '{request.CapabilityId}' declares unknown license requirement(s): {string.Join(", ", unknown)}.");
        }

        // The result depends only on these four checks, whatever licenses the request named.
        var eligible = IsEligible("asset")
                       || IsEligible("water")
                       || IsEligible("sewer")
                       || IsEligible("surge");
        return eligible
            ? CapabilityAvailability.Available()
            : CapabilityAvailability.Unavailable(
                $"Capability '{request.CapabilityId}' requires an eligible AquaTwin license.");
    }

    private static string NormalizeLicense(string license)
    {
        return new string(
            license.Where(char.IsLetterOrDigit)
                .Select(char.ToLowerInvariant)
                .ToArray());
    }

    private static bool IsKnownLicense(string license)
    {
        return license is "asset" or "assetpro"
               or "water" or "waterpro"
               or "sewer" or "sewer2d"
               or "surge";
    }

    /// <summary>
    /// Any name outside the seven known ones yields false rather than throwing.
    /// </summary>
    private static bool IsEligible(string license)
    {
        return license switch
        {
            "asset" => CyneTra.AssetModule.AssetModule.IsAssetLicenseEligible(),
            "assetpro" => CyneTra.AssetModule.AssetModule.IsAssetProLicenseEligible(),
            "water" => CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible(),
            "waterpro" => CyneTra.AssetModule.AssetModule.IsWaterProLicenseEligible(),
            "sewer" => CyneTra.AssetModule.AssetModule.IsSewerLicenseEligible(),
            "sewer2d" => CyneTra.AssetModule.AssetModule.IsSewer2DLicenseEligible(),
            "surge" => CyneTra.AssetModule.AssetModule.IsSurgeLicenseEligible(),
            _ => false
        };
    }
}
