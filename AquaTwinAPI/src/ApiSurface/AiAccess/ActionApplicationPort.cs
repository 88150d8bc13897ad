/*
 * Adapts incoming action commands (preview, run, status, cancel) onto the host ActionGateway and
 * returns each gateway ActionResult as UTF-8 JSON. Every method follows the same sequence:
 * null-check the command and context, build the gateway request, check cancellation, call the
 * gateway synchronously with an ActionInvocationContext, then wrap the serialized result in an
 * already-completed ValueTask. The invocation context carries the correlation id, caller id,
 * deadline, token and host execution scope. RunAsync is RunAfterDispatchAsync with a dispatch task
 * that has already completed. The only state is the gateway reference fixed at construction.
 */
using CyveVel.Agent.Contracts;
using AquaTwinAPI.ApiSurface.Actions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AquaTwinAPI.ApiSurface.AiAccess
{
    /// <summary>
    /// Translates the independent action application contract into the existing
    /// host action gateway without serializing through an agent-owned type.
    /// </summary>
    public sealed class ActionApplicationPort : IActionApplicationPort, IActionDispatchAdmissionPort
    {
        /// <summary>
        /// Every call is forwarded to this gateway; it is set once in the constructor, so one port
        /// instance always targets one gateway.
        /// </summary>
        private readonly ActionGateway _gateway;

        public ActionApplicationPort(ActionGateway gateway)
        {
            _gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
        }

        /// <summary>
        /// Arguments are parsed before the cancellation check, so a malformed or non-object
        /// Arguments payload throws ArgumentException even when the token is already cancelled.
        /// </summary>
        public ValueTask<ApplicationJsonResult> PreviewAsync(
            ActionPreviewCommand command,
            ApplicationCallContext context,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ApplicationJsonSerialization.ValidateContext(context);
            ActionPreviewRequest request = new()
            {
                CapabilityId = command.CapabilityId,
                Arguments = ApplicationJsonSerialization.ParseObject(command.Arguments, nameof(command.Arguments)),
                CancellationToken = cancellationToken
            };
            // Checked after the request is built and just before the synchronous gateway call; the
            // token also travels inside both the request and the invocation context.
            cancellationToken.ThrowIfCancellationRequested();
            ActionResult result = _gateway.Preview(
                request,
                new ActionInvocationContext(
                    context.CorrelationId,
                    context.CallerId,
                    context.DeadlineUtc,
                    cancellationToken,
                    hostExecutionScope: context.HostExecutionScope));
            return Completed(result);
        }

        /// <summary>
        /// Passing Task.CompletedTask means the run is treated as already released for dispatch.
        /// </summary>
        public ValueTask<ApplicationJsonResult> RunAsync(
            ActionRunCommand command,
            ApplicationCallContext context,
            CancellationToken cancellationToken) =>
            RunAfterDispatchAsync(command, context, Task.CompletedTask, cancellationToken);

        /// <summary>
        /// This is the only path that hands a dispatchReleased task to the gateway through the
        /// invocation context; the other methods leave that argument at its default.
        /// </summary>
        public ValueTask<ApplicationJsonResult> RunAfterDispatchAsync(
            ActionRunCommand command,
            ApplicationCallContext context,
            Task dispatchReleased,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ArgumentNullException.ThrowIfNull(dispatchReleased);
            ApplicationJsonSerialization.ValidateContext(context);
            // A null ConfirmationToken reaches the gateway as an empty string, never as null.
            ActionRunRequest request = new()
            {
                CapabilityId = command.CapabilityId,
                ConfirmationToken = command.ConfirmationToken ?? string.Empty,
                Arguments = ApplicationJsonSerialization.ParseObject(command.Arguments, nameof(command.Arguments)),
                CancellationToken = cancellationToken
            };
            cancellationToken.ThrowIfCancellationRequested();
            ActionResult result = _gateway.Run(
                request,
                new ActionInvocationContext(
                    context.CorrelationId,
                    context.CallerId,
                    context.DeadlineUtc,
                    cancellationToken,
                    dispatchReleased,
                    context.HostExecutionScope));
            return Completed(result);
        }

        /// <summary>
        /// The request carries only the capability and action ids, so the token reaches the gateway
        /// only through the invocation context.
        /// </summary>
        public ValueTask<ApplicationJsonResult> GetStatusAsync(
            ActionStatusCommand command,
            ApplicationCallContext context,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ApplicationJsonSerialization.ValidateContext(context);
            ActionStatusRequest request = new()
            {
                CapabilityId = command.CapabilityId,
                ActionId = command.ActionId
            };
            cancellationToken.ThrowIfCancellationRequested();
            ActionResult result = _gateway.GetStatus(
                request,
                new ActionInvocationContext(
                    context.CorrelationId,
                    context.CallerId,
                    context.DeadlineUtc,
                    cancellationToken,
                    hostExecutionScope: context.HostExecutionScope));
            return Completed(result);
        }

        /// <summary>
        /// Same shape as GetStatusAsync: there is no Arguments payload to parse, and the token
        /// travels only in the invocation context.
        /// </summary>
        public ValueTask<ApplicationJsonResult> CancelAsync(
            ActionCancelCommand command,
            ApplicationCallContext context,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ApplicationJsonSerialization.ValidateContext(context);
            ActionCancelRequest request = new()
            {
                CapabilityId = command.CapabilityId,
                ActionId = command.ActionId
            };
            cancellationToken.ThrowIfCancellationRequested();
            ActionResult result = _gateway.Cancel(
                request,
                new ActionInvocationContext(
                    context.CorrelationId,
                    context.CallerId,
                    context.DeadlineUtc,
                    cancellationToken,
                    hostExecutionScope: context.HostExecutionScope));
            return Completed(result);
        }

        /// <summary>
        /// Calls Serialize with includeInputDescriptions left false, so results use the options
        /// without descriptions; the ValueTask is already complete because all gateway work ran
        /// synchronously.
        /// </summary>
        private static ValueTask<ApplicationJsonResult> Completed(ActionResult result) =>
            new(ApplicationJsonSerialization.Serialize(result));
    }
}
