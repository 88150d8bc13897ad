/*
 * Declares small data shapes for the Twin Sets catalog: a merge-target name, a scenario reference
 * and a summary of such references. It also declares an exception for catalog reads that are not
 * ready.
 */
using System;
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.Model;

/// <summary>
/// Compact adapter-side Twin Set catalog vocabulary.
/// </summary>
public sealed record TwinSetMergeTargetCatalogItem(string Name);

public sealed record TwinSetsScenarioReference(string ScenarioName, string TypeId, string SetName);

public sealed class TwinSetsScenarioReferenceSummary
{
    public int Count { get; init; }
    /// <summary>
    /// The defaults keep Items and Digest non-null when an initializer leaves them out.
    /// </summary>
    public IReadOnlyList<TwinSetsScenarioReference> Items { get; init; } = Array.Empty<TwinSetsScenarioReference>();
    public bool Truncated { get; init; }
    public string Digest { get; init; } = string.Empty;
}

public sealed class TwinSetsCatalogReadNotReadyException : Exception
{
    public TwinSetsCatalogReadNotReadyException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
