/*
 * Ribbon button that redraws the network map from the twin through ModelModule and then marks the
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
    class ButtonsModelRedrawNetwork : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // The three arguments are fixed here; a different redraw needs different values passed
            // in this call.
            ModelModule.ModelModule.RedrawMapFromTwin(true, -1, false);
            Project.Current.SetDirty(true);
        }
    }
}
