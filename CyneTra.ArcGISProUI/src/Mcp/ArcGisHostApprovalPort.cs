using System.Text.Json;
using System.Windows;
using AquaTwinAPI.ApiSurface.Authorization;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Asks the ArcGIS Pro user to approve a command from MCP or the Python Scripting API before it
/// changes AquaTwin data. Only Yes approves; No, closing the box, cancellation or a missing UI
/// thread deny the command.
/// </summary>
internal sealed class ArcGisHostApprovalPort : IHostApprovalPort
{
    private const string Caption = "AquaTwin command approval";

    public async Task<HostApprovalDecision> RequestApprovalAsync(HostApprovalRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ExecutionPreviewEnvelope preview = request.ExecutionPreview;
        string arguments = preview.Arguments.ValueKind == JsonValueKind.Undefined ? "{}" : preview.Arguments.GetRawText();
        string message = $"An AI client asks to run \"{preview.OperationId}\" (risk: {preview.Risk})."
            + Environment.NewLine + Environment.NewLine + "Arguments: " + arguments
            + Environment.NewLine + Environment.NewLine + "Allow this command to change AquaTwin data?";
        MessageBoxResult answer;
        try
        {
            answer = await ArcGisUiDispatcher.InvokeAsync(
                System.Windows.Application.Current?.Dispatcher,
                request.CancellationToken,
                () => Task.FromResult(ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(
                    message, Caption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)));
        }
        catch (OperationCanceledException)
        {
            return HostApprovalDecision.Denied("The approval request was cancelled.");
        }
        catch (InvalidOperationException ex)
        {
            return HostApprovalDecision.Denied(ex.Message);
        }
        return answer == MessageBoxResult.Yes
            ? HostApprovalDecision.Approved()
            : HostApprovalDecision.Denied("The ArcGIS Pro user declined the command.");
    }
}
