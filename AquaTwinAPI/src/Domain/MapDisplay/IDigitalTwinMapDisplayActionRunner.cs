/*
 * Declares a two-step map display action. Preview takes only the request. Run takes that request
 * together with a prepared DigitalTwinMapDisplayActionPreview and an execution-start
 * authorization.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.MapDisplay;

public interface IDigitalTwinMapDisplayActionRunner
{
    ActionResult Preview(DigitalTwinMapDisplayActionRequest request);

    ActionResult Run(
        DigitalTwinMapDisplayActionRequest request,
        DigitalTwinMapDisplayActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
