/*
 * Four automation modes, declared in order from Off through FullAccess.
 */
namespace AquaTwinAPI.ApiSurface.Capabilities.Configuration;

public enum AiAutomationMode
{
    Off,
    ReadOnly,
    Assisted,
    FullAccess
}
