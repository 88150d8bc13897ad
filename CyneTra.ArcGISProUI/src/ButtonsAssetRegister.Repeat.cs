/*
 * Ribbon button that starts asset data registration through AssetModule and then marks the current
 * ArcGIS Pro project as modified.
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
    class ButtonsAssetRegister : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            AssetModule.AssetModule.RegisterAssetData();
            // Set after RegisterAssetData returns, whether or not registration completed.
            Project.Current.SetDirty(true);
        }
    }
}
