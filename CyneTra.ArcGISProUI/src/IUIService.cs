namespace CyneTra.ArcGISProUI
{
    /// <summary>The service as the module container registers it.</summary>
    public interface IUIService
    {
    }
}
