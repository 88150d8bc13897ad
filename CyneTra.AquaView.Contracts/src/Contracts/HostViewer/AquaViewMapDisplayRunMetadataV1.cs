/*
 * An immutable, version-tagged record that bundles run identifiers, production time, result state,
 * a timestep list with start and end indices, capability lists, stale detection and warnings.
 */
using System;
using System.Collections.Generic;

namespace CyneTra.AquaView.Contracts.HostViewer
{
    /// <summary>
    /// Record equality compares each list member by reference, so two instances whose lists hold
    /// equal contents in different list objects are not equal.
    /// </summary>
    public sealed record AquaViewMapDisplayRunMetadataV1(
        string Contract,
        int Version,
        string ProjectId,
        string Domain,
        string ScenarioId,
        string ScenarioName,
        string RunId,
        string RunRevision,
        string GeometryVersion,
        DateTimeOffset ProducedAtUtc,
        string ResultState,
        IReadOnlyList<AquaViewMapDisplayTimestep> Timesteps,
        double? RegularIntervalSeconds,
        int StartIndex,
        int EndIndex,
        IReadOnlyList<AquaViewMapDisplayObjectCapability> ObjectCapabilities,
        IReadOnlyList<AquaViewMapDisplayFieldCapability> FieldCapabilities,
        AquaViewMapDisplayStaleDetection StaleDetection,
        IReadOnlyList<string> Warnings);
}
