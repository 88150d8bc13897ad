/*
 * Holds the 256-character cap that RequireIdentifier applies after trimming.
 */
namespace CyveVel.Agent.Contracts;

public static class ApplicationContractLimits
{
    public const int MaximumIdentifierLength = 256;
}
