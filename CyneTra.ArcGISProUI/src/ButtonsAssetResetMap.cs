/*
 * Ribbon button that returns the map to its plain state. It hides the digital twin, asset,
 * pressure zone and meter displays, resets the map and contours through MappingTool, and clears
 * graphics, SWMM linkages and the map location held by AssetModule. The project's modified flag is
 * not set.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;

using ArcGIS.Desktop.Layouts;

using CyneTra.Core.Info;
using CyneTra.Core.Data;
using CyneTra.Core.Common;
using CyneTra.Core.Extensions;
using CyneTra.Core.Utility;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using CyneTra.License;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    class ButtonsAssetResetMap : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // The thematic displays are hidden first, and the map and contour reset come after
            // them.
            ModelModule.ModelModule.HideDigitalTwinMapDisplay();
            AssetModule.AssetModule.HideAssetMapDisplay();
            AssetModule.AssetModule.HidePressureZoneDisplay();
            AssetModule.AssetModule.HideMeterDisplay();
            // The -1 argument is passed unchanged, and the returned task is not awaited, so the
            // calls below start without waiting for the reset to finish.
            MappingTool.ResetMapAsync(-1);
            MappingTool.ResetContour();
            // Graphics, linkages and location are cleared last, after the displays and the map
            // have been reset.
            AssetModule.AssetModule.ClearGraphics();
            AssetModule.AssetModule.ClearSWMMLinkages();
            AssetModule.AssetModule.ClearMapLocation();
        }
    }
}
