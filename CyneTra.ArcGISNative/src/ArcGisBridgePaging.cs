/*
 * Checks paging bounds, then slices an array into one page of described items and reports the
 * total count and the offset where the next page starts.
 */
using System;
using System.Linq;

namespace CyneTra.ArcGISNative
{
    internal static class ArcGisBridgePaging
    {
        public const int MaximumLimit = 2047;
        public static void Validate(int offset, int limit) { if (offset < 0 || limit < 1 || limit > MaximumLimit) throw ArcGisBridge.Conversion($"Paging requires offset >= 0 and limit between 1 and {MaximumLimit}."); }
        public static object Create<T>(T[] items, int offset, int limit, Func<T, object> describe)
        {
            Validate(offset, limit); var page = items.Skip(offset).Take(limit).Select(describe).ToArray();
            // With 10 items, offset 8 and limit 5, the page holds 2 items, so hasMore is false and
            // nextOffset is null.
            return new { count = items.Length, offset, limit, items = page, hasMore = offset + page.Length < items.Length, nextOffset = offset + page.Length < items.Length ? (long?)offset + page.Length : null };
        }
    }
}
