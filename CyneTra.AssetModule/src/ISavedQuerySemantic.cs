/*
 * Reads a saved query's semantic state, sets element values by id and runs named commands,
 * exposing a launch token.
 */
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public interface ISavedQuerySemantic
    {
        string SavedQueryLaunchToken { get; }

        SavedQuerySemanticState ReadSavedQuerySemanticState();

        Task SetSavedQuerySemanticValueAsync(string elementId, object value);

        Task<SavedQuerySemanticCommandResult> InvokeSavedQuerySemanticCommandAsync(string command);
    }
}
