/*
 * Turns the registry's raw form list into described surfaces for MCP. Each raw entry is offered to
 * the recognizers in order, and the first non-null answer wins; an entry no recognizer claims is
 * labelled "unsupported". Snapshot filters and sorts these for a listing request.
 * TryAttachExisting picks one matching form of a given type, registers an interaction id for it in
 * the registry and returns it. The scenario manager lookup goes through ArcGisUiDispatcher with
 * the WPF application dispatcher and reports how many open forms serve a category. Shared combines
 * the shared registry with the default recognizers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using AquaTwinAPI.ApiSurface.HostInteraction;
using CyneTra.ArcGISProUI.VisibleSurfaces;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using System.Windows.Forms;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisMcpVisibleSurfaceResolver
{
    private readonly ArcGisVisibleSurfaceRegistry _registry;
    private readonly IReadOnlyList<IArcGisMcpVisibleSurfaceRecognizer> _recognizers;

    public ArcGisMcpVisibleSurfaceResolver(
        ArcGisVisibleSurfaceRegistry registry,
        IReadOnlyList<IArcGisMcpVisibleSurfaceRecognizer> recognizers)
    {
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        _recognizers = recognizers ?? throw new ArgumentNullException(nameof(recognizers));
    }

    public ArcGisVisibleSurfaceRegistry Registry => _registry;

    public HostVisibleSurfaceRegistrySnapshot Snapshot(HostVisibleSurfaceRegistryRequest request)
    {
        // A null request is replaced by a freshly constructed request, so the filters below always
        // have an object to read.
        request ??= new HostVisibleSurfaceRegistryRequest();
        var rawSurfaces = _registry.SnapshotRaw();
        var surfaces = new List<HostVisibleSurfaceInfo>();
        var warnings = new List<HostVisibleSurfaceWarning>();
        foreach (var rawSurface in rawSurfaces)
        {
            // Surfaces that no recognizer claims still become entries, so they can be listed when
            // IncludeUnsupported is set.
            var surface = Recognize(rawSurface) ?? CreateUnsupported(rawSurface);
            if (surface.SurfaceKind == "unsupported" && !request.IncludeUnsupported) continue;
            if (!Matches(surface, request)) continue;
            surfaces.Add(surface);
        }
        // The warning depends on the raw count, not the filtered count, so filters that remove
        // every surface return an empty list with no warning.
        if (rawSurfaces.Count == 0)
        {
            warnings.Add(new HostVisibleSurfaceWarning
            {
                Code = "noOpenForms",
                Message = "No WinForms surfaces were visible in Application.OpenForms.",
            });
        }
        // Ordinal sorting by kind, then title, gives an order that does not depend on the
        // registry's enumeration order.
        return new HostVisibleSurfaceRegistrySnapshot
        {
            HostKind = "arcgis",
            Surfaces = surfaces
                .OrderBy(surface => surface.SurfaceKind, StringComparer.Ordinal)
                .ThenBy(surface => surface.Title, StringComparer.Ordinal)
                .ToArray(),
            Warnings = warnings,
        };
    }

    public ArcGisVisibleSurfaceAttachResult<TForm> TryAttachExisting<TForm>(
        string capabilityId,
        string surfaceKind,
        string surfaceId,
        string semanticKey,
        string interactionPrefix)
        where TForm : Form
    {
        // With neither a surface id nor a semantic key there is nothing to match on, so null is
        // returned instead of attaching to an arbitrary form.
        if (string.IsNullOrWhiteSpace(surfaceId) && string.IsNullOrWhiteSpace(semanticKey)) return null;
        var candidates = new List<(ArcGisRawVisibleSurfaceInfo Raw, TForm Form, HostVisibleSurfaceInfo Surface)>();
        foreach (var rawSurface in _registry.SnapshotRaw())
        {
            if (rawSurface.Form is not TForm form || form.IsDisposed) continue;
            var recognized = Recognize(rawSurface);
            // A candidate must be recognized, carry the same capability and kind, and be
            // attachable; a disposed raw surface already gives CanAttach false.
            if (recognized is null
                || !string.Equals(recognized.CapabilityId, capabilityId, StringComparison.Ordinal)
                || !string.Equals(recognized.SurfaceKind, surfaceKind, StringComparison.Ordinal)
                || !recognized.CanAttach)
            {
                continue;
            }
            // The trimmed surface id may match either the recognized id (kind:handle) or the
            // registry's own raw id, both compared case-sensitively.
            if (!string.IsNullOrWhiteSpace(surfaceId)
                && !string.Equals(recognized.SurfaceId, surfaceId.Trim(), StringComparison.Ordinal)
                && !string.Equals(rawSurface.SurfaceId, surfaceId.Trim(), StringComparison.Ordinal))
            {
                continue;
            }
            // The semantic key is consulted only when no surface id was given, and it is compared
            // ignoring case.
            if (string.IsNullOrWhiteSpace(surfaceId)
                && !string.IsNullOrWhiteSpace(semanticKey)
                && !string.Equals(recognized.SemanticKey, semanticKey.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            candidates.Add((rawSurface, form, recognized));
        }
        if (candidates.Count == 0) return null;
        // When the registry names no choice, the last candidate in snapshot order is used;
        // otherwise the candidate is located by form reference.
        var selectedRaw = _registry.SelectActiveOrNewest(candidates.Select(candidate => candidate.Raw).ToArray());
        var selected = selectedRaw is null
            ? candidates[^1]
            : candidates.Last(candidate => ReferenceEquals(candidate.Raw.Form, selectedRaw.Form));
        // An existing interaction id is reused; otherwise one is built from the prefix plus a
        // 32-digit hex GUID, for example "prefix" followed by 32 hex characters.
        var interactionId = string.IsNullOrWhiteSpace(selected.Surface.InteractionId)
            ? $"{interactionPrefix}{Guid.NewGuid():N}"
            : selected.Surface.InteractionId;
        // The id is registered even when it was reused, so the registry maps it to the form that
        // was just selected.
        _registry.RegisterInteraction(interactionId, selected.Form);
        // More than one match still attaches, but the caller gets a warning with the match count.
        var messages = candidates.Count > 1
            ? new[] { new HostInteractionValidationMessage
            {
                Severity = "warning",
                Code = "duplicateVisibleSurfaceMatched",
                Message = $"Matched {candidates.Count} visible {surfaceKind} surfaces; attached to the active or newest surface.",
            } }
            : Array.Empty<HostInteractionValidationMessage>();
        return new ArcGisVisibleSurfaceAttachResult<TForm>(interactionId, selected.Form, selected.Surface, messages);
    }

    public bool TryGetRegisteredForm(string interactionId, out Form form)
    {
        return _registry.TryGetRegisteredForm(interactionId, out form);
    }

    public void RegisterInteraction(string interactionId, Form form)
    {
        _registry.RegisterInteraction(interactionId, form);
    }

    public void UnregisterInteraction(string interactionId)
    {
        _registry.UnregisterInteraction(interactionId);
    }

    public ArcGisScenarioManagerOperationHostResolution ResolveScenarioManagerOperationHost(
        AssetCategory category,
        CancellationToken cancellationToken)
    {
        return ArcGisUiDispatcher.Invoke(
            System.Windows.Application.Current?.Dispatcher,
            cancellationToken,
            () => ResolveScenarioManagerOperationHostOnUiThread(category),
            System.Windows.Threading.DispatcherPriority.Normal);
    }

    private ArcGisScenarioManagerOperationHostResolution ResolveScenarioManagerOperationHostOnUiThread(AssetCategory category)
    {
        // Disposed surfaces are skipped, and only forms that implement the operation host for the
        // requested category count.
        var matches = _registry.SnapshotRaw()
            .Where(surface => !surface.IsDisposed)
            .Select(surface => surface.Form)
            .OfType<IScenarioManagerOperationHost>()
            .Where(host => host.ScenarioManagerAssetCategory == category)
            .ToArray();
        // A host is returned only when exactly one form matches; zero matches give a null host
        // with count 0, and two or more give a null host that reports IsAmbiguous.
        return new ArcGisScenarioManagerOperationHostResolution(
            matches.Length == 1 ? matches[0] : null,
            matches.Length);
    }

    private HostVisibleSurfaceInfo Recognize(ArcGisRawVisibleSurfaceInfo rawSurface)
    {
        // Recognizer order matters, because the first non-null result is used and later
        // recognizers are not asked.
        foreach (var recognizer in _recognizers)
        {
            var surface = recognizer.Recognize(rawSurface);
            if (surface is not null) return surface;
        }
        return null;
    }

    private static HostVisibleSurfaceInfo CreateUnsupported(ArcGisRawVisibleSurfaceInfo rawSurface)
    {
        // Unsupported entries have an empty key and capability and are never attachable.
        return CreateSurfaceInfo(rawSurface, "unsupported", string.Empty, string.Empty, false);
    }

    internal static HostVisibleSurfaceInfo CreateSurfaceInfo(
        ArcGisRawVisibleSurfaceInfo rawSurface,
        string surfaceKind,
        string semanticKey,
        string capabilityId,
        bool canAttach = true)
    {
        // SurfaceId joins the kind with the handle in lowercase hex, for example kind "editor" and
        // handle 6699 give "editor:1a2b".
        return new HostVisibleSurfaceInfo
        {
            SurfaceId = $"{surfaceKind}:{(long)rawSurface.Handle:x}",
            CapabilityId = capabilityId,
            SurfaceKind = surfaceKind,
            SemanticKey = semanticKey,
            Title = rawSurface.Title,
            FormType = rawSurface.FormType,
            Modality = rawSurface.Modality,
            Origin = rawSurface.Origin,
            CanAttach = canAttach && !rawSurface.IsDisposed,
            CanClose = rawSurface.CanClose,
            IsDisposed = rawSurface.IsDisposed,
            InteractionId = rawSurface.InteractionId,
        };
    }

    private static bool Matches(HostVisibleSurfaceInfo surface, HostVisibleSurfaceRegistryRequest request)
    {
        // Blank filter values match anything. The surface id is compared case-sensitively, while
        // kind and semantic key ignore case. CanAttach filters only when it has a value.
        return MatchesText(surface.SurfaceId, request.SurfaceId, ordinal: true)
            && MatchesText(surface.SurfaceKind, request.SurfaceKind)
            && MatchesText(surface.SemanticKey, request.SemanticKey)
            && (!request.CanAttach.HasValue || surface.CanAttach == request.CanAttach.Value);
    }

    private static bool MatchesText(string actual, string expected, bool ordinal = false)
    {
        return string.IsNullOrWhiteSpace(expected)
            || string.Equals(actual, expected.Trim(), ordinal ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Process-wide instance built from the shared registry and the default recognizer list.
    /// </summary>
    public static ArcGisMcpVisibleSurfaceResolver Shared { get; } = new(
        ArcGisVisibleSurfaceRegistry.Shared,
        ArcGisMcpVisibleSurfaceRecognizers.CreateDefault());
}

/// <summary>
/// Carries the result of the scenario manager lookup: the single matching host, or null, plus how
/// many forms matched.
/// </summary>
internal sealed class ArcGisScenarioManagerOperationHostResolution
{
    internal ArcGisScenarioManagerOperationHostResolution(IScenarioManagerOperationHost host, int candidateCount)
    {
        Host = host;
        CandidateCount = candidateCount;
    }

    public IScenarioManagerOperationHost Host { get; }
    public int CandidateCount { get; }
    public bool IsAmbiguous => CandidateCount > 1;
}
