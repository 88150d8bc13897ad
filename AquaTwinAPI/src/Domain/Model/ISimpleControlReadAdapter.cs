/*
 * Declares a cancellable read of simple controls, shaped by SimpleControlReadOptions, that returns
 * a ReadResult.
 */
using System.Text.Json;
using System.Threading;
using Unity;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;

namespace AquaTwinAPI.Domain.Model;

public interface ISimpleControlReadAdapter
{
    ReadResult Read(SimpleControlReadOptions options, CancellationToken cancellationToken);
}
