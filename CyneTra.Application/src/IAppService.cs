namespace CyneTra.Application
{
    /// <summary>The service as the module container registers it.</summary>
    public interface IAppService
    {
    }
}
