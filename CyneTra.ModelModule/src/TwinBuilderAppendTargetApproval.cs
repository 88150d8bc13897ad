/*
 * Captures one model object, the full path of its Model.gdb and a fingerprint of its contents at
 * construction. Validate later checks that the same object, the same path and an unchanged
 * fingerprint are still in place before an append goes ahead. The caller supplies the fingerprint
 * function, which runs once in the constructor and again on each Validate call.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CyneTra.ModelModule;

/// <summary>
/// Immutable same-instance approval capability for appending into an already
/// opened canonical Model.gdb. It never exposes model publication rights.
/// </summary>
internal sealed class TwinBuilderAppendTargetApproval<TModel> where TModel : class
{
    private readonly TModel _model;
    private readonly Func<TModel, string> _fingerprint;

    internal TwinBuilderAppendTargetApproval(
        TModel model,
        string modelGdbPath,
        Func<TModel, string> fingerprint,
        System.Collections.Generic.IReadOnlyCollection<string>? approvedLinkIds = null)
    {
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _fingerprint = fingerprint ?? throw new ArgumentNullException(nameof(fingerprint));
        ModelGdbPath = Path.GetFullPath(modelGdbPath);
        // RuntimeHelpers.GetHashCode gives the object's identity hash and ignores any GetHashCode
        // override, so this string follows the instance rather than its value.
        ModelIdentity = "runtime:" + RuntimeHelpers.GetHashCode(model)
            .ToString(System.Globalization.CultureInfo.InvariantCulture);
        ApprovedFingerprint = fingerprint(model);
        // Ids are sorted ordinally, so the same ids given in any order produce the same list.
        // Duplicates are kept, and null becomes an empty list.
        ApprovedLinkIds = new ReadOnlyCollection<string>((approvedLinkIds ?? Array.Empty<string>()).OrderBy(
            static value => value, StringComparer.Ordinal).ToArray());
    }

    internal string ModelGdbPath { get; }
    internal string ModelIdentity { get; }
    internal string ApprovedFingerprint { get; }
    internal System.Collections.Generic.IReadOnlyList<string> ApprovedLinkIds { get; }

    /// <summary>
    /// Checks run in a fixed order and the first failure sets reason and returns false; reason is
    /// empty only on success.
    /// </summary>
    internal bool Validate(TModel currentModel, string currentModelGdbPath, out string reason)
    {
        if (!ReferenceEquals(_model, currentModel))
        {
            reason = "The existing model instance selected for append was replaced after approval.";
            return false;
        }
        // Both sides pass through GetFullPath, so relative and absolute forms of one path agree,
        // and case is ignored: C:\Data\Model.gdb matches c:\data\model.gdb.
        if (!string.Equals(Path.GetFullPath(currentModelGdbPath), ModelGdbPath, StringComparison.OrdinalIgnoreCase))
        {
            reason = "The Model.gdb target selected for append changed after approval.";
            return false;
        }
        // Reached only when currentModel is the same instance, so re-running the fingerprint on
        // the stored model detects in-place edits.
        if (!string.Equals(_fingerprint(_model), ApprovedFingerprint, StringComparison.Ordinal))
        {
            reason = "The existing model contents selected for append changed after approval.";
            return false;
        }
        reason = string.Empty;
        return true;
    }
}
