using AquaTwinAPI.ApiSurface.Authorization;

namespace CyneTra.ArcGISProUI.Python;

/// <summary>
/// Captures the execution context a Python run starts in. The returned check tells whether that
/// context still holds; null means no run scope could be captured.
/// </summary>
internal interface IPythonRunScopeAuthority
{
    Func<bool>? CapturePythonRunScope(out ExecutionContextSnapshot snapshot);
}
