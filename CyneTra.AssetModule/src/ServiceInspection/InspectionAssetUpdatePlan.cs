/*
 * Turns inspection records into a per-field plan of proposed asset updates, with one status string
 * on each row. Build calls Validate first to check the mapping settings against the source's
 * inspection fields and the writable asset fields. It then groups records by asset ID, picks one
 * inspection per asset, and emits one change per mapping. SameValue and IsEmptyAssetValue separate
 * unchanged rows from skipped ones, and ConvertReplacement coerces a supplied value to an asset
 * field's type. ResolutionTargets gathers resolvable rows that share a field and a source value.
 */
using System.Globalization;
using System.Reflection;
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule.ServiceInspection;

public static class InspectionAssetUpdatePlan
{
    /// <summary>
    /// Field-name-to-property lookup of the CCTV source, fixed regardless of the source passed to
    /// the other methods.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, PropertyInfo> SourceFields =
        InspectionAssetSource.Cctv.Fields;

    /// <summary>
    /// Returns true only for a non-enum numeric inspection property whose asset type, if given, is
    /// not DateTime, bool or string. An int inspection field mapped to a double asset field passes,
    /// and the same field mapped to a string field fails.
    /// </summary>
    public static bool SupportsConversionFactor(
        string inspectionField,
        Type assetFieldType = null,
        InspectionAssetSource source = null)
    {
        var property =
            assetFieldType != typeof(DateTime) &&
            assetFieldType != typeof(bool) &&
            assetFieldType != typeof(string) &&
            inspectionField != null &&
            (source ?? InspectionAssetSource.Cctv).Fields.TryGetValue(
                inspectionField,
                out var value)
                ? value
                : null;
        // A missing property makes the left side false, so unknown fields return false. Enums are
        // excluded because GetTypeCode reports their underlying integer code, and Nullable<int>
        // reports Object, so it fails too.
        return property?.PropertyType.IsEnum == false &&
            Type.GetTypeCode(property.PropertyType) is
                TypeCode.Byte or TypeCode.SByte or TypeCode.Int16 or
                TypeCode.UInt16 or TypeCode.Int32 or TypeCode.UInt32 or
                TypeCode.Int64 or TypeCode.UInt64 or TypeCode.Single or
                TypeCode.Double or TypeCode.Decimal;
    }

    public static void Validate(
        InspectionAssetUpdateSettings settings,
        IReadOnlyCollection<InspectionAssetField> fields,
        InspectionAssetSource source = null)
    {
        // Version must be exactly 1, and the mapping list must be non-null and non-empty.
        if (settings is not { Version: 1, Mappings: not null } ||
            settings.Mappings.Count == 0)
            throw new ArgumentException(
                "Add at least one field mapping. Mapping files must use version 1.");
        source ??= InspectionAssetSource.Cctv;
        if (settings.InspectionKind != source.Kind)
            throw new ArgumentException(
                "This mapping belongs to a different inspection type (CCTV or MACP).");
        // UpdateEmptyOnly set together with IgnoreBlanks unset is rejected.
        if (settings.UpdateEmptyOnly && !settings.IgnoreBlanks)
            throw new ArgumentException(
                "Overwrite with empty values requires Overwrite existing values.");
        // The comparison is case-insensitive, so "Depth" and "depth" count as the same target,
        // although the asset-field lookup just above uses exact name equality.
        var targets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var mapping in settings.Mappings)
        {
            // A null inspection field is replaced by an empty string so that no null key reaches
            // the dictionary lookup.
            if (mapping == null ||
                !source.Fields.ContainsKey(mapping.InspectionField ?? "") ||
                !fields.Any(f => f.Name == mapping.ConduitField))
                throw new ArgumentException(
                    "A mapping references an unavailable inspection or writable asset field.");
            if (!targets.Add(mapping.ConduitField))
                throw new ArgumentException("Map each asset field only once.");
            // IsFinite is false for NaN and both infinities, so those are rejected along with zero
            // and negative factors.
            if (!double.IsFinite(mapping.Factor) || mapping.Factor <= 0)
                throw new ArgumentException(
                    "Conversion factors must be finite and greater than zero.");
            // A factor of exactly 1 skips the numeric check, so any pair of field types can be
            // mapped unscaled.
            if (mapping.Factor != 1 && !SupportsConversionFactor(
                mapping.InspectionField,
                fields.Single(f => f.Name == mapping.ConduitField).ValueType,
                source))
                throw new ArgumentException(
                    "Conversion factors apply only to numeric inspection fields mapped to numeric asset fields.");
        }
    }

    /// <summary>
    /// CCTV overload that adapts each Inspection through the CCTV source before planning.
    /// </summary>
    public static List<InspectionAssetChange> Build(
        IEnumerable<Inspection> inspections,
        IReadOnlyCollection<InspectionAssetSnapshot> assets,
        IReadOnlyCollection<InspectionAssetField> fields,
        InspectionAssetUpdateSettings settings) =>
        Build(
            inspections.Select(InspectionAssetSource.Cctv.Adapt),
            assets,
            fields,
            settings,
            InspectionAssetSource.Cctv);

    public static List<InspectionAssetChange> Build(
        IEnumerable<InspectionAssetRecord> inspections,
        IReadOnlyCollection<InspectionAssetSnapshot> assets,
        IReadOnlyCollection<InspectionAssetField> fields,
        InspectionAssetUpdateSettings settings,
        InspectionAssetSource source)
    {
        Validate(settings, fields, source);
        // The input is materialized so that the check and the grouping below don't enumerate it
        // twice.
        var inspectionRecords = inspections.ToList();
        // Every record must carry the very source instance passed in, compared by reference.
        if (inspectionRecords.Any(i => !ReferenceEquals(i.Source, source)))
            throw new ArgumentException(
                "Mixed inspection types cannot be updated together.");
        var plan = new List<InspectionAssetChange>();
        // Assets are grouped rather than keyed directly, so duplicate IDs become a status and not
        // a ToDictionary exception.
        var byAsset = assets.GroupBy(a => a.AssetId, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.Ordinal);
        foreach (var group in inspectionRecords.GroupBy(
            i => i.AssetId,
            StringComparer.Ordinal))
        {
            // Each record on the latest date is kept, so ties can be reported and not silently
            // dropped.
            var latest = group.Max(i => i.Date);
            var tied = group.Where(i => i.Date == latest).ToList();
            // Checks run in priority order: no link, then unknown asset, then duplicated asset ID.
            var status = string.IsNullOrWhiteSpace(group.Key)
                ? "Inspection has no linked asset"
                : !byAsset.ContainsKey(group.Key)
                    ? "Linked asset was not found"
                    : byAsset[group.Key].Count != 1
                        ? "Ignored: Duplicate asset IDs found"
                        : "";
            if (status != "")
            {
                // Unlinked groups report every record, while other failures report only the
                // highest-ID latest record. For example, a missing asset with latest-date
                // inspections 7 and 9 yields one row, for 9.
                var ignored = string.IsNullOrWhiteSpace(group.Key)
                    ? group
                    : tied.OrderByDescending(i => i.InspectionID).Take(1);
                foreach (var i in ignored)
                    plan.Add(new InspectionAssetChange
                    {
                        Conduit = group.Key,
                        Inspection = i.InspectionID,
                        Status = status
                    });
                continue;
            }
            // The highest InspectionID wins, and SortKey breaks ties between equal IDs.
            var chosen = tied.OrderByDescending(i => i.InspectionID)
                .ThenBy(i => i.SortKey).First();
            foreach (var lost in tied.Where(i => i != chosen))
                plan.Add(new InspectionAssetChange
                {
                    Conduit = group.Key,
                    Inspection = lost.InspectionID,
                    Status = $"Ignored: latest survey date tied; inspection {chosen.InspectionID} chosen by highest inspection ID"
                });
            // The status check above guarantees exactly one asset for this ID.
            var asset = byAsset[group.Key][0];
            foreach (var mapping in settings.Mappings)
            {
                var field = fields.Single(f => f.Name == mapping.ConduitField);
                // If the asset lacks the field, current stays null and is treated as empty.
                asset.Values.TryGetValue(field.Name, out var current);
                var change = new InspectionAssetChange
                {
                    ObjectId = asset.ObjectId,
                    Conduit = group.Key,
                    Inspection = chosen.InspectionID,
                    Field = field.Name,
                    CurrentValue = current,
                    InspectionField = mapping.InspectionField,
                    ConversionFactor = mapping.Factor,
                    UpdateEmptyOnly = settings.UpdateEmptyOnly
                };
                // The row is added before evaluation, so each mapping yields a row even when
                // conversion throws.
                plan.Add(change);
                try
                {
                    // SourceValue is recorded before any blank check so that ResolutionTargets can
                    // compare raw values.
                    var raw = change.SourceValue =
                        source.Fields[mapping.InspectionField].GetValue(chosen.Data);
                    var isBlank = source.IsBlank(mapping.InspectionField, raw);
                    // The status is set and continue moves on to the next mapping.
                    if (isBlank && settings.IgnoreBlanks)
                    {
                        change.Status = "Ignored: blank inspection value";
                        continue;
                    }
                    if (isBlank)
                    {
                        // Without IgnoreBlanks, a blank value clears the field to DBNull, which is
                        // allowed only for nullable fields. Otherwise the throw is caught below as
                        // Invalid.
                        if (!field.Nullable)
                            throw new ArgumentException("Asset field does not allow blank values");
                        change.ProposedValue = DBNull.Value;
                    }
                    else
                    {
                        // Scaling goes through double, so a raw 12 with factor 0.3048 becomes
                        // 3.6576 before ConvertValue applies the asset field's type.
                        if (mapping.Factor != 1)
                            raw = Convert.ToDouble(raw, CultureInfo.InvariantCulture) * mapping.Factor;
                        change.ProposedValue = source.ConvertValue(
                            mapping.InspectionField,
                            raw,
                            field);
                    }
                    // Unchanged is checked first, so an equal value never reports the
                    // UpdateEmptyOnly skip.
                    change.Status = SameValue(current, change.ProposedValue)
                        ? "Unchanged"
                        : settings.UpdateEmptyOnly && !IsEmptyAssetValue(current)
                            ? "Ignored: existing asset value is not empty"
                            : "Ready";
                }
                catch (Exception ex) when (
                    ex is ArgumentException or InvalidCastException or
                    FormatException or OverflowException)
                {
                    // Under UpdateEmptyOnly, a conversion failure on an asset that already has a
                    // value is shown as skipped, not invalid. Exception types not listed above
                    // propagate out of Build.
                    change.Status = settings.UpdateEmptyOnly &&
                        !IsEmptyAssetValue(current)
                        ? "Ignored: existing asset value is not empty"
                        : $"Invalid: {ex.Message}";
                }
            }
        }
        return plan;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so any mix of null and DBNull counts as equal. Otherwise
    /// object.Equals is type-sensitive, so a boxed int 5 and long 5 differ.
    /// </summary>
    public static bool SameValue(object left, object right) =>
        (left == null || left == DBNull.Value) &&
        (right == null || right == DBNull.Value) ||
        object.Equals(left, right);

    /// <summary>
    /// Whitespace-only strings count as empty, and numeric zero does not.
    /// </summary>
    public static bool IsEmptyAssetValue(object value) =>
        value == null || value == DBNull.Value ||
        value is string text && string.IsNullOrWhiteSpace(text);

    public static object ConvertReplacement(
        object replacement,
        InspectionAssetField field)
    {
        // Blank handling matches Build: DBNull for nullable fields, and an exception otherwise.
        if (replacement == null || replacement == DBNull.Value ||
            replacement is string text && string.IsNullOrWhiteSpace(text))
        {
            if (!field.Nullable)
                throw new ArgumentException(
                    "Asset field does not allow blank values");
            return DBNull.Value;
        }
        // Without this check, Convert.ChangeType would round a double 12.5 to 12 for an int field.
        // A double 12.0 passes the check and becomes 12.
        if (field.ValueType == typeof(short) || field.ValueType == typeof(int) ||
            field.ValueType == typeof(long))
        {
            var number = Convert.ToDecimal(replacement,
                CultureInfo.InvariantCulture);
            if (number != decimal.Truncate(number))
                throw new ArgumentException(
                    "Fractional value cannot be written to an integer field");
        }
        var converted = Convert.ChangeType(replacement, field.ValueType,
            CultureInfo.InvariantCulture);
        // Non-finite doubles and floats are rejected after conversion.
        if (converted is double d && !double.IsFinite(d) ||
            converted is float f && !float.IsFinite(f))
            throw new ArgumentException("Numeric value is not finite");
        // A Length of zero or less means no length limit is enforced.
        if (converted is string stringValue && field.Length > 0 &&
            stringValue.Length > field.Length)
            throw new ArgumentException(
                "Value exceeds the asset field length");
        return converted;
    }

    /// <summary>
    /// Keeps only rows where CanResolve is set. When matching is true, it adds every row on the
    /// selected field whose source value equals the selected one under SameValue; otherwise it
    /// keeps just the selected row.
    /// </summary>
    public static List<InspectionAssetChange> ResolutionTargets(
        IEnumerable<InspectionAssetChange> plan,
        InspectionAssetChange selected,
        bool matching) =>
        plan.Where(c => c.CanResolve && (ReferenceEquals(c, selected) ||
            matching && c.Field == selected.Field &&
            SameValue(c.SourceValue, selected.SourceValue)))
            .ToList();
}
