/*
 * Ribbon button that activates the selected assets through GISTools.ActivateAssets and marks the
 * project as modified. It redraws the active map view only when activation reports success.
 */
using System;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core.Info;
using CyneTra.Core.Data;
using CyneTra.Core.Common;
using CyneTra.Core.Extensions;
using CyneTra.Core.Utility;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using CyneTra.License;
using ArcGIS.Desktop.Core;
using System.Windows;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    class ButtonsModelActivateSelection : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            // Passing true activates the assets; the deactivate button makes the same call with
            // false. The returned bool decides whether a redraw follows.
            bool bOK = await GISTools.ActivateAssets(null, true);
            // The project is flagged before success is checked, so it is marked dirty even when
            // activation fails.
            Project.Current.SetDirty(true);
            if (bOK)
            {
                // With no active view there is nothing to redraw, and the click ends here.
                if (MapView.Active != null)
                {
                    // Forces redraw to synchronize with placed graphics.
                    await QueuedTask.Run(async () =>
                    {
                        // Redraw(false) redraws the view without clearing its display cache, and
                        // it runs on ArcGIS Pro's worker thread.
                        MapView.Active.Redraw(false);
                    });
                }
            }
        }
    }
}
