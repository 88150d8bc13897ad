/*
 * Lets a workspace document capture its current graph as a GraphInfo.
 */
using CyneTra.Core.Info;

namespace CyneTra.AssetModule
{
    public interface IGraphWorkspacePersistable
    {
        GraphInfo CaptureWorkspaceGraphInfo();
    }
}
