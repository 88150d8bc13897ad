/*
 * Ribbon button that opens the about screen through AssetModule, refreshes the license status text
 * shown in the interface, and marks the current ArcGIS Pro project as modified.
 */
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

namespace CyneTra.ArcGISProUI
{
    class ButtonsAssetAbout : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // The license status refresh comes after this call, so the text is updated only once
            // the about screen call has returned.
            AssetModule.AssetModule.LuanchAboutAquaTwin();

            //refresh text
            MainModule.RefreshLicenseInterfaceStatus();

            Project.Current.SetDirty(true);
        }
    }
}
