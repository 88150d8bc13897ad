/*
 * Holds an availability flag with an optional reason; the two factory methods build the only
 * consistent states.
 */
namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed class CapabilityAvailability
{
    public bool IsAvailable { get; set; }

    public string? UnavailableReason { get; set; }

    public static CapabilityAvailability Available()
    {
        return new CapabilityAvailability { IsAvailable = true };
    }

    /// <summary>
    /// A null, empty or whitespace reason throws ArgumentException, so any unavailable result made
    /// here carries explanatory text.
    /// </summary>
    public static CapabilityAvailability Unavailable(string reason)
    {
        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new ArgumentException("Unavailable reason is required.", nameof(reason));
        }

        return new CapabilityAvailability
        {
            IsAvailable = false,
            UnavailableReason = reason
        };
    }
}
