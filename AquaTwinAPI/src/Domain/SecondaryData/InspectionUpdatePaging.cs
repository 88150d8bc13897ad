/*
 * Checks JSON paging arguments and returns one filtered, searched, sorted page of an in-memory
 * list. Page calls Validate first, then reads the same arguments again through UpdateJson, applies
 * the row filters, a text search across every public property, an optional single-property sort,
 * and finally the offset and limit slice. Columns maps property names to camelCase keys; those
 * keys both validate sortField and read values by reflection. The status, asset and assetField
 * arguments are accepted only when T is InspectionUpdateRow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class InspectionUpdatePaging
{
    /// <summary>
    /// Only the first character is lowered, so a property AssetField becomes key "assetField";
    /// ordinal comparison makes sortField matching case-sensitive.
    /// </summary>
    private static IReadOnlyDictionary<string, PropertyInfo> Columns<T>() => typeof(T).GetProperties().ToDictionary(p => char.ToLowerInvariant(p.Name[0]) + p.Name[1..], StringComparer.Ordinal);

    public static void Validate<T>(JsonElement arguments, string? identity = null)
    {
        var names = new List<string>
        {
            "offset",
            "limit",
            "search",
            "sortField",
            "sortDirection"
        };
        if (identity != null) names.Add(identity);
        if (typeof(T) == typeof(InspectionUpdateRow)) names.AddRange(new[] { "status", "asset", "assetField" });
        UpdateJson.Object(arguments, names.ToArray());
        if (identity != null) UpdateJson.String(arguments, identity, true);
        UpdateJson.Integer(arguments, "offset", 0);
        // The upper bound of 1000 is passed to UpdateJson.Integer; only the lower bound is checked
        // here.
        if (UpdateJson.Integer(arguments, "limit", 100, 1000) < 1) throw new ArgumentException("limit must be between 1 and 1000.");
        UpdateJson.String(arguments, "search");
        var sortField = UpdateJson.String(arguments, "sortField");
        // The error message lists every valid key so callers can correct the field name.
        if (sortField != null && !Columns<T>().ContainsKey(sortField)) throw new ArgumentException("Unknown sortField. Valid fields: " + string.Join(", ", Columns<T>().Keys));
        UpdateJson.Enum(arguments, "sortDirection", "asc", "asc", "desc");
        if (typeof(T) == typeof(InspectionUpdateRow))
        {
            UpdateJson.Enum(arguments, "status", "All", "All", "Ready", "Invalid", "Unchanged", "Ignored", "Updated");
            UpdateJson.String(arguments, "asset");
            UpdateJson.String(arguments, "assetField");
        }
    }

    public static InspectionUpdatePage<T> Page<T>(IReadOnlyList<T> source, JsonElement arguments, string? identity = null)
    {
        Validate<T>(arguments, identity);
        var offset = UpdateJson.Integer(arguments, "offset", 0);
        var limit = UpdateJson.Integer(arguments, "limit", 100, 1000);
        var properties = Columns<T>();
        IEnumerable<T> query = source;
        if (typeof(T) == typeof(InspectionUpdateRow))
        {
            var status = UpdateJson.String(arguments, "status");
            var asset = UpdateJson.String(arguments, "asset");
            var field = UpdateJson.String(arguments, "assetField");
            // A missing status or "All" disables the status filter; asset and assetField must
            // match exactly.
            query = query.Where(value => value is InspectionUpdateRow row && (status == null || status == "All" || row.Status == status) && (asset == null || row.Asset == asset) && (field == null || row.AssetField == field));
        }
        var search = UpdateJson.String(arguments, "search");
        // Values are converted with the invariant culture and null values never match, so search
        // "ready" matches a Status of "Ready" but not an empty property.
        if (search != null) query = query.Where(row => properties.Values.Any(p => Convert.ToString(p.GetValue(row), CultureInfo.InvariantCulture)?.Contains(search, StringComparison.OrdinalIgnoreCase) == true));
        var sortField = UpdateJson.String(arguments, "sortField");
        if (sortField != null)
        {
            var comparer = Comparer<object?>.Create(Compare);
            // Both OrderBy and OrderByDescending keep the original order of equal keys; nulls come
            // first in ascending order.
            query = UpdateJson.Enum(arguments, "sortDirection", "asc", "asc", "desc") == "desc" ? query.OrderByDescending(row => properties[sortField].GetValue(row), comparer) : query.OrderBy(row => properties[sortField].GetValue(row), comparer);
        }
        // The full filtered set is materialized so the total count is known before slicing.
        var all = query.ToArray();
        var items = all.Skip(offset).Take(limit).ToArray();
        // The long cast keeps a very large offset from overflowing; with offset 200, 50 items and
        // 300 rows in total, hasMore is true and the next offset is 250.
        var hasMore = (long)offset + items.Length < all.Length;
        return new InspectionUpdatePage<T>(all.Length, offset, limit, hasMore, hasMore ? offset + items.Length : null, items);
    }

    private static int Compare(object? x, object? y)
    {
        if (x == null) return y == null ? 0 : -1;
        if (y == null) return 1;
        if (x.GetType() == y.GetType() && x is IComparable comparable) return comparable.CompareTo(y);
        // Different numeric types compare as doubles, so int 3 against decimal 2.5 returns 1.
        if (IsNumber(x) && IsNumber(y)) return Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(y, CultureInfo.InvariantCulture));
        // Any other mix of types falls back to a case-insensitive ordinal comparison of their
        // invariant strings.
        return StringComparer.OrdinalIgnoreCase.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture));
    }

    private static bool IsNumber(object value) => Type.GetTypeCode(value.GetType()) is TypeCode.Byte or TypeCode.SByte or TypeCode.Int16 or TypeCode.UInt16 or TypeCode.Int32 or TypeCode.UInt32 or TypeCode.Int64 or TypeCode.UInt64 or TypeCode.Single or TypeCode.Double or TypeCode.Decimal;
}
