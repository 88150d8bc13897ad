/*
 * Ribbon button that refreshes the model color map through ModelModule and then marks the current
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
    class ButtonsAssetRefreshMap : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // The false argument is passed unchanged to RefreshColorMap; the symbology change is
            // then flagged for saving.
            ModelModule.ModelModule.RefreshColorMap(false);
            Project.Current.SetDirty(true);
        }
    }
}
