/*
 * Lets a workspace take an integer time step from its host.
 */
namespace CyneTra.AssetModule
{
    public interface IGraphWorkspaceTimeStepAware
    {
        void SetWorkspaceTimeStep(int timeStep);
    }
}
