/*
 * One page of rows with offset, limit and optional next offset.
 */
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.SecondaryData;

public sealed record InspectionUpdatePage<T>(int TotalRows, int Offset, int Limit, bool HasMore, int? NextOffset, IReadOnlyList<T> Rows);
