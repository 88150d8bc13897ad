/*
 * Declares a disposable session that exposes a total row count, optional metadata, and a
 * cancellable sequence of rows keyed by column name.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace AquaTwinAPI.ApiSurface.Read;

public interface IRowReadSession : IDisposable
{
    long TotalRows { get; }

    object? Metadata { get; }

    IEnumerable<IReadOnlyDictionary<string, object?>> ReadRows(CancellationToken cancellationToken);
}
