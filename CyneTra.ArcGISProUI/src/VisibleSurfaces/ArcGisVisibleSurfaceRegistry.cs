/*
 * Reports visible WinForms forms from Application.OpenForms as raw surface records and links some
 * of them to caller-supplied interaction IDs. Two maps, ID to weak form and window handle to ID,
 * are guarded by one lock. RegisterInteraction fills both and hooks FormClosed to undo it, while
 * lookups prune stale entries as they find them. Each surface ID is "form:" plus the lowercase hex
 * handle, which TryResolveForm parses back to a form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.ArcGISProUI.VisibleSurfaces;

/// <summary>
/// Tracks visible ArcGIS.Desktop.Framework WinForms dialog surfaces.
/// Visibility is separated by surface_id via interaction identity mapping;
/// dialog owner/child linkage remains intentionally out of scope.
/// </summary>
internal sealed class ArcGisVisibleSurfaceRegistry
{
    /// <summary>
    /// The constructor is private, so this is the only instance.
    /// </summary>
    public static ArcGisVisibleSurfaceRegistry Shared { get; } = new();

    private const string Origin = "Application.OpenForms";
    /// <summary>
    /// Guards both dictionaries; OpenForms is enumerated outside the lock, and GetInteractionId
    /// takes it once per form.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Weak references do not keep a form alive; a collected or disposed target is treated as
    /// unregistered by the lookups.
    /// </summary>
    private readonly Dictionary<string, WeakReference<Form>> _formsByInteractionId = new(StringComparer.Ordinal);
    private readonly Dictionary<IntPtr, string> _interactionIdsByHandle = new();

    private ArcGisVisibleSurfaceRegistry()
    {
    }

    public IReadOnlyList<ArcGisRawVisibleSurfaceInfo> SnapshotRaw()
    {
        var result = new List<ArcGisRawVisibleSurfaceInfo>();
        // Results follow OpenForms order, which SelectActiveOrNewest relies on to treat the last
        // entry as newest.
        foreach (Form form in System.Windows.Forms.Application.OpenForms)
        {
            if (IsVisibleSurface(form))
            {
                result.Add(CreateRawSurfaceInfo(form));
            }
        }
        return result;
    }

    public void RegisterInteraction(string interactionId, Form form)
    {
        if (string.IsNullOrWhiteSpace(interactionId))
        {
            throw new ArgumentException("Interaction ID is required.", nameof(interactionId));
        }
        if (form == null)
        {
            throw new ArgumentNullException(nameof(form));
        }

        // IDs are trimmed so " a " and "a" share an entry; after trimming, comparison is ordinal
        // and case-sensitive.
        string normalizedInteractionId = interactionId.Trim();
        nint handle = form.Handle;
        lock (_gate)
        {
            // Re-registering an ID replaces its form, but the old form's handle entry keeps
            // pointing at the ID until GetInteractionId or that form's close handler removes it.
            _formsByInteractionId[normalizedInteractionId] = new WeakReference<Form>(form);
            _interactionIdsByHandle[handle] = normalizedInteractionId;
        }
        // The handle captured here is what the close handler uses, and that handler removes only
        // entries that still refer to this form.
        form.FormClosed += (_, _) => UnregisterInteraction(normalizedInteractionId, handle);
    }

    public void UnregisterInteraction(string interactionId)
    {
        // Null becomes empty, which never matches a registered ID because RegisterInteraction
        // rejects blank IDs.
        string normalizedInteractionId = interactionId?.Trim() ?? string.Empty;
        lock (_gate)
        {
            _formsByInteractionId.Remove(normalizedInteractionId);
            // A linear scan is needed because several handles can map to one ID after
            // re-registration.
            var handles = _interactionIdsByHandle
                .Where(pair => string.Equals(pair.Value, normalizedInteractionId, StringComparison.Ordinal))
                .Select(pair => pair.Key)
                .ToArray();
            foreach (nint handle in handles)
            {
                _interactionIdsByHandle.Remove(handle);
            }
        }
    }

    public bool TryGetRegisteredForm(string interactionId, out Form form)
    {
        string normalizedInteractionId = interactionId?.Trim() ?? string.Empty;
        lock (_gate)
        {
            // Success needs a live, undisposed target; any other outcome purges both maps for this
            // ID.
            if (_formsByInteractionId.TryGetValue(normalizedInteractionId, out WeakReference<Form> weakReference) &&
                weakReference.TryGetTarget(out form) &&
                !form.IsDisposed)
            {
                return true;
            }

            _formsByInteractionId.Remove(normalizedInteractionId);
            var handles = _interactionIdsByHandle
                .Where(pair => string.Equals(pair.Value, normalizedInteractionId, StringComparison.Ordinal))
                .Select(pair => pair.Key)
                .ToArray();
            foreach (nint handle in handles)
            {
                _interactionIdsByHandle.Remove(handle);
            }
        }

        // Reset because TryGetTarget may already have set form to a disposed instance.
        form = null;
        return false;
    }

    public bool TryResolveForm(string surfaceIdOrHandle, out Form form)
    {
        form = null;
        if (string.IsNullOrWhiteSpace(surfaceIdOrHandle))
        {
            return false;
        }

        // Accepts "form:1f" from SnapshotRaw or a bare number. With a prefix, only the text after
        // the last colon is parsed, as hex first, so "form:1f" gives 31. "form:" has nothing after
        // its colon, so the whole text is kept and parsing fails.
        string handleText = surfaceIdOrHandle.Trim();
        bool preferHex = false;
        int separator = handleText.LastIndexOf(':');
        if (separator >= 0 && separator < handleText.Length - 1)
        {
            handleText = handleText[(separator + 1)..];
            preferHex = true;
        }
        if (!TryParseHandle(handleText, preferHex, out long handleValue))
        {
            return false;
        }

        nint handle = new IntPtr(handleValue);
        // Only currently visible open forms can match; registration is not consulted.
        foreach (Form candidate in System.Windows.Forms.Application.OpenForms)
        {
            if (candidate.Handle == handle && IsVisibleSurface(candidate))
            {
                form = candidate;
                return true;
            }
        }
        return false;
    }

    private static bool TryParseHandle(string handleText, bool preferHex, out long handleValue)
    {
        if (preferHex)
        {
            // With the prefix, "10" reads as hex 16; decimal is tried only when hex fails, for
            // example on a signed "-5".
            return long.TryParse(handleText, System.Globalization.NumberStyles.HexNumber, null, out handleValue) ||
                long.TryParse(handleText, out handleValue);
        }
        // Without the prefix, decimal is tried first, so "10" is 10 and "ff" falls back to hex
        // 255.
        return long.TryParse(handleText, out handleValue) ||
            long.TryParse(handleText, System.Globalization.NumberStyles.HexNumber, null, out handleValue);
    }

    public ArcGisRawVisibleSurfaceInfo SelectActiveOrNewest(
        IReadOnlyList<ArcGisRawVisibleSurfaceInfo> candidates)
    {
        if (candidates.Count == 0)
        {
            return null;
        }

        // Returns the last active candidate, or failing that the last candidate; an empty list
        // gives null.
        var active = candidates.LastOrDefault(candidate => candidate.IsActive);
        if (active != null)
        {
            return active;
        }

        return candidates[^1];
    }

    private ArcGisRawVisibleSurfaceInfo CreateRawSurfaceInfo(Form form)
    {
        nint handle = form.Handle;
        // Read once so CanClose and IsDisposed are always opposites within one record.
        bool isDisposed = form.IsDisposed;
        return new ArcGisRawVisibleSurfaceInfo(
            surfaceId: $"form:{(long)handle:x}",
            handle: handle,
            title: form.Text ?? string.Empty,
            formType: form.GetType().Name,
            modality: form.Modal ? "modal" : "modeless",
            origin: Origin,
            canClose: !isDisposed,
            isDisposed: isDisposed,
            isActive: IsActiveSurface(form),
            interactionId: GetInteractionId(form),
            form: form);
    }

    private static bool IsActiveSurface(Form form)
    {
        // Form.ActiveForm covers top-level forms; an MDI child counts as active when it is its
        // parent's active child.
        if (Form.ActiveForm == form)
        {
            return true;
        }

        return form.MdiParent != null && form.MdiParent.ActiveMdiChild == form;
    }

    private string GetInteractionId(Form form)
    {
        lock (_gate)
        {
            nint handle = form.Handle;
            // An entry is kept only while its ID still points to this exact live, visible form.
            // Otherwise the handle entry is removed, and the ID entry too unless it now belongs to
            // another live form.
            if (!_interactionIdsByHandle.TryGetValue(handle, out string interactionId))
            {
                return null;
            }

            if (_formsByInteractionId.TryGetValue(interactionId, out WeakReference<Form> weakReference) &&
                weakReference.TryGetTarget(out Form registeredForm) &&
                ReferenceEquals(registeredForm, form) &&
                IsVisibleSurface(registeredForm))
            {
                return interactionId;
            }

            // weakReference is null when the ID has no entry. The ID entry is dropped if its
            // target is gone or is this same form, for example a hidden one, but kept when the ID
            // now belongs to another form.
            _interactionIdsByHandle.Remove(handle);
            if (weakReference == null ||
                !weakReference.TryGetTarget(out Form currentForm) ||
                ReferenceEquals(currentForm, form))
            {
                _formsByInteractionId.Remove(interactionId);
            }
            return null;
        }
    }

    private void UnregisterInteraction(string interactionId, nint handle)
    {
        lock (_gate)
        {
            // The ID entry is removed only if it still points at the closing form, or at a dead,
            // disposed or handle-less one, so an ID re-registered to another live form survives.
            if (_formsByInteractionId.TryGetValue(interactionId, out WeakReference<Form> weakReference) &&
                (!weakReference.TryGetTarget(out Form registeredForm) ||
                 registeredForm.IsDisposed ||
                 !registeredForm.IsHandleCreated ||
                 registeredForm.Handle == handle))
            {
                _formsByInteractionId.Remove(interactionId);
            }
            // The handle entry is removed only if it still maps to this ID.
            if (_interactionIdsByHandle.TryGetValue(handle, out string registeredInteractionId) &&
                string.Equals(registeredInteractionId, interactionId, StringComparison.Ordinal))
            {
                _interactionIdsByHandle.Remove(handle);
            }
        }
    }

    private static bool IsVisibleSurface(Form form)
    {
        // A modal form counts as visible even while Visible is false.
        return !form.IsDisposed && (form.Visible || form.Modal);
    }
}

/// <summary>
/// Raw ArcGIS.Desktop.Framework WinForms surface fact before AquaView exposure mapping.
/// </summary>
internal sealed class ArcGisRawVisibleSurfaceInfo
{
    /// <summary>
    /// An immutable record of one form as seen at snapshot time; Form keeps a strong reference to
    /// that form.
    /// </summary>
    public ArcGisRawVisibleSurfaceInfo(
        string surfaceId,
        nint handle,
        string title,
        string formType,
        string modality,
        string origin,
        bool canClose,
        bool isDisposed,
        bool isActive,
        string interactionId,
        Form form)
    {
        SurfaceId = surfaceId;
        Handle = handle;
        Title = title;
        FormType = formType;
        Modality = modality;
        Origin = origin;
        CanClose = canClose;
        IsDisposed = isDisposed;
        IsActive = isActive;
        InteractionId = interactionId;
        Form = form;
    }

    public string SurfaceId { get; }
    public nint Handle { get; }
    public string Title { get; }
    public string FormType { get; }
    public string Modality { get; }
    public string Origin { get; }
    public bool CanClose { get; }
    public bool IsDisposed { get; }
    public bool IsActive { get; }
    public string InteractionId { get; }
    public Form Form { get; }
}
