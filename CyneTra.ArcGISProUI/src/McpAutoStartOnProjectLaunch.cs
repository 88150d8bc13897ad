/*
 * Flips the MCP auto start flag stored in the asset registration settings, saves it, marks the
 * project dirty and refreshes the MCP button caption. Each outcome is reported as a message.
 */
using ArcGIS.Desktop.Core;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI
{
    internal static class McpAutoStartOnProjectLaunch
    {
        public static void Toggle()
        {
            AssetService service = AssetService.GetInstance();
            AssetRegInfo regInfo = service?.AssetRegInfo;
            if (service == null || regInfo == null)
            {
                ServiceModule.ShowMsg(
                    "MCP auto start setting is unavailable because no AquaTwin project is open.",
                    MessageCategory.Warning);
                return;
            }

            regInfo.Agent = !regInfo.Agent;

            // SaveAssetRegInfo reports success as a bool. On false an error is shown, and the
            // dirty flag and caption are not touched.
            if (!service.SaveAssetRegInfo(""))
            {
                ServiceModule.ShowMsg("MCP auto start setting failed to save.", MessageCategory.Error);
                return;
            }

            Project.Current.SetDirty(true);
            // The caption refresh comes after the save, so the Auto Launch suffix matches the flag
            // that was written.
            McpServerButtonText.ApplyRuntimeCaptions();
            ServiceModule.ShowMsg(
                regInfo.Agent
                    ? "MCP server will auto start on project launch."
                    : "MCP server will not auto start on project launch.",
                MessageCategory.Normal);
        }
    }
}
