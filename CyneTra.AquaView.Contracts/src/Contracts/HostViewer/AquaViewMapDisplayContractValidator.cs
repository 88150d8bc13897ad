/*
 * Checks a Map Display run request against the metadata of the run currently loaded, returning an
 * error message, or null when the two are compatible. ValidateRunRequest unpacks the request's
 * fields and passes them to ValidateCompatibility. That method checks the contract name and
 * version first, then normalizes the domain, then compares each identity field against the current
 * run.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace CyneTra.AquaView.Contracts.HostViewer;

public static class AquaViewMapDisplayContractValidator
{
    public static string? ValidateRunRequest(AquaViewMapDisplayRunRequestV1 request, AquaViewMapDisplayRunMetadataV1 current)
    {
        // A null request gives back a message rather than an exception, which keeps the
        // string-or-null result.
        if (request is null) return "A Map Display run request is required.";
        return ValidateCompatibility(request.Contract, request.Version, request.ProjectId, request.Domain, request.ScenarioId, request.RunId, request.RunRevision, request.GeometryVersion, current);
    }

    public static string? ValidateCompatibility(string contract, int version, string projectId, string domain, string scenarioId, string? runId, string? runRevision, string geometryVersion, AquaViewMapDisplayRunMetadataV1 current)
    {
        // Only "aquaview-map-display" at version 1 passes, and the name match is case-sensitive,
        // so "AquaView-Map-Display" is rejected.
        if (!string.Equals(contract, "aquaview-map-display", StringComparison.Ordinal) || version != 1)
            return $"Unsupported Map Display contract/version '{contract}' v{version}.";
        string normalizedDomain;
        // If NormalizeDomain throws ArgumentException, that exception's message becomes the
        // result.
        try { normalizedDomain = AquaViewMapDisplayAssetKey.NormalizeDomain(domain); }
        catch (ArgumentException ex) { return ex.Message; }
        // Only the domain is normalized before comparing, so every other field must match exactly.
        // Two null run IDs or revisions count as equal.
        if (!string.Equals(projectId, current.ProjectId, StringComparison.Ordinal) ||
            !string.Equals(normalizedDomain, current.Domain, StringComparison.Ordinal) ||
            !string.Equals(scenarioId, current.ScenarioId, StringComparison.Ordinal) ||
            !string.Equals(runId, current.RunId, StringComparison.Ordinal) ||
            !string.Equals(runRevision, current.RunRevision, StringComparison.Ordinal) ||
            !string.Equals(geometryVersion, current.GeometryVersion, StringComparison.Ordinal))
            return "Map Display project/domain/scenario/run/revision/geometry compatibility mismatch.";
        return null;
    }
}
