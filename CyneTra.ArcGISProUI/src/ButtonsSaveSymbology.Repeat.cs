/*
 * Ribbon button that saves the current symbology through MapDisplayUtl and then marks the current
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
    class ButtonsSaveSymbology : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            MapDisplayUtl.SaveSymbology();
            // Flags the project after the save so ArcGIS Pro prompts to save on close.
            Project.Current.SetDirty(true);
        }
    }
}
