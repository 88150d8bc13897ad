/*
 * Immutable record of one attribute's display name, untyped value, kinds and unit symbol.
 */
namespace AquaTwinAPI.Domain.AquaView;

internal sealed record AquaViewMapDisplayStaticAttribute(
    string DisplayName,
    object? Value,
    string ValueKind,
    string SemanticKind,
    string UnitSymbol);
