/*
 * Thin launchers hand dialog requests to the model module and then mark the current ArcGIS Pro
 * project dirty. The attributes editor can be opened from a ribbon button, which drops the result,
 * or from an MCP request, which passes a launch token and a callback that receives the dialog's
 * semantic interface and gets back the editor's task. The twin builder launcher calls straight
 * through, with an optional callback that receives the builder form.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.ModelModule;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Layouts.Events;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Core.Data;
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Resources;
using System.Security.AccessControl;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Opens the twin editor dialog from the AquaTwin Asset ribbon or from MCP.
    /// </summary>
    internal static class ArcGisModelAttributesDialogLauncher
    {
        internal static async void OpenFromRibbon(int targetType)
        {
            // Ribbon launches pass neither a token nor a callback, and the awaited bool is
            // discarded.
            await Start(targetType, launchToken: null, onDialogReady: null);
        }

        internal static Task<bool> OpenFromMcpAsync(
            int targetType,
            string launchToken,
            Action<CyneTra.ModelModule.IModelAttributesSemantic> onDialogReady)
        {
            return Start(targetType, launchToken, onDialogReady);
        }

        private static Task<bool> Start(
            int targetType,
            string launchToken,
            Action<CyneTra.ModelModule.IModelAttributesSemantic> onDialogReady)
        {
            // No report info is ever passed from here, whichever entry point is used.
            var task = CyneTra.ModelModule.ModelModule.TwinEditorAsync(
                targetType,
                pReportInfo: null,
                launchToken,
                onDialogReady);
            // SetDirty runs right after TwinEditorAsync hands back its task, without waiting on
            // it, so the flag is set whatever the task later reports.
            Project.Current.SetDirty(true);
            return task;
        }
    }

    internal static class ArcGisTwinBuilderDialogLauncher
    {
        internal static void Open(Action<CyneTra.ModelModule.frmTwinBuilder> onDialogReady = null)
        {
            CyneTra.ModelModule.ModelModule.TwinBuilder(onDialogReady);
            Project.Current.SetDirty(true);
        }
    }
}
