/*
 * Ribbon button that opens inspection quality control through AssetModule and then marks the
 * current ArcGIS Pro project as modified.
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
    class ButtonsAssetInspectionQC : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            AssetModule.AssetModule.LuanchInspectionQC();
            // Runs after LuanchInspectionQC returns, so the save prompt follows even when no edits
            // were made.
            Project.Current.SetDirty(true);
        }
    }
}
