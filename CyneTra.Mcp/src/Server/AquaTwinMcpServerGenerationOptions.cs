/*
 * Immutable record holding a port, application ports, diagnostics, and the body-read and execution
 * timeouts; equality compares all five values.
 */
using CyveVel.Agent.Contracts;
using CyneTra.Mcp.Diagnostics;

namespace CyneTra.Mcp.Server;

internal sealed record AquaTwinMcpServerGenerationOptions(
    int Port,
    AquaTwinApplicationPorts ApplicationPorts,
    IAquaTwinMcpDiagnostics Diagnostics,
    TimeSpan RequestBodyReadTimeout,
    TimeSpan RequestExecutionTimeout);
