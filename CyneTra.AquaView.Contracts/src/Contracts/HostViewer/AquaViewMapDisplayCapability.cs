/*
 * Immutable records describing which options a map display field supports, plus a stamp of a
 * source fingerprint and its check time.
 */
using System;
using System.Collections.Generic;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Record equality compares the two lists by reference, so equal contents in separate lists are
/// unequal.
/// </summary>
public sealed record AquaViewMapDisplayFieldCapability(
    string FieldId,
    string DisplayName,
    string Domain,
    IReadOnlyList<int> ObjectTypeIds,
    string ValueKind,
    string TemporalKind,
    AquaViewMapDisplayUnit Unit,
    int DefaultDecimals,
    IReadOnlyList<int> AllowedDecimals,
    bool Nullable,
    bool SupportsColor,
    bool SupportsLabel,
    bool SupportsDirection,
    string? MissingReason = null,
    string? SemanticKind = null,
    string? ColorMode = null);

/// <summary>
/// Equality on CheckedAtUtc compares instants, so equal times in different offsets match.
/// </summary>
public sealed record AquaViewMapDisplayStaleDetection(
    string SourceFingerprint,
    DateTimeOffset CheckedAtUtc);
