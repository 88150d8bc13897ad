/*
 * Holds a read-only snapshot of Model Attributes targeting: lifecycle, domain, the selected target
 * type and the offered target types, each set only at initialization.
 */
namespace CyneTra.ModelModule;

/// <summary>Read-only semantic target projection for Model Attributes.</summary>
public sealed class ModelAttributesSemanticState
{
    /// <summary>
    /// Starts as "closed", while the other members start empty rather than null.
    /// </summary>
    public string LifecycleState { get; init; } = "closed";

    public string Domain { get; init; } = string.Empty;

    public string CurrentTargetType { get; init; } = string.Empty;

    public IReadOnlyList<string> AvailableTargetTypes { get; init; } = Array.Empty<string>();
}
