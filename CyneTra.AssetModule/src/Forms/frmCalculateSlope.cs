#nullable disable
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule.SubcatchmentTool
{
    /// <summary>
    /// Subcatchment slope from the elevation raster (the dialog of frmFlowDirection): the Slope
    /// tool gives the percent rise of each cell, Zonal Statistics gives each subcatchment polygon
    /// the mean of its cells, and that mean, read at the polygon's centroid, becomes the model
    /// subcatchment's % Slope. With overwrite off only slopes of 0 are filled, as the width tool
    /// does for widths. Works on the selected subcatchments when there are some, else on all.
    /// </summary>
    internal class frmCalculateSlope : frmFlowDirection
    {
        public frmCalculateSlope()
        {
            chkOverwrite.Visible = true;
        }

        protected override string ToolName => "Slope_sa";
        protected override string StepName => "Calculate Slope";
        protected override string Description => "Calculates the slope of each subcatchment as the mean percent slope of the elevation raster cells inside it.";
        protected override string InputName => "Elevation layer";
        protected override string InputLayer { get => m_pSubcatchToolInfo.ElevationLyr; set => m_pSubcatchToolInfo.ElevationLyr = value; }
        protected override string OutputName { get => m_pSubcatchToolInfo.OutputSlope; set => m_pSubcatchToolInfo.OutputSlope = value; }

        protected override async Task<string> RunAsync(string sInputRaster, string sOutputPath)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo.IsWater() || pModelInfo?.Subcatchments == null || pModelInfo.Subcatchments.Count < 1)
            {
                ShowError("Subcatchment data is empty.");
                return null;
            }
            string sIDField = pRegInfo.GetSubcatchmentLayerMappingInfo().IDField;
            string sLayerName = pRegInfo.GetSubcatchmentLayerMappingInfo().LayerName;
            FeatureLayer pLayer = AssetModule.GetSubcatchmentLayer();
            if (pLayer == null || string.IsNullOrEmpty(sIDField) || string.IsNullOrEmpty(sLayerName))
            {
                ShowError("Could not locate the subcatchment layer or its ID field.");
                return null;
            }
            string sZones = Path.Combine(await LayerWrapper.GetDatasource(pLayer), sLayerName);

            if (!await RunToolAsync("Slope_sa", Geoprocessing.MakeValueArray(sInputRaster, sOutputPath, "PERCENT_RISE"))) return null;
            string sZonePath = GetOutputPath(m_pSubcatchToolInfo.OutputSlopeZone);
            if (!await RunToolAsync("ZonalStatistics_sa", Geoprocessing.MakeValueArray(sZones, sIDField, sOutputPath, sZonePath, "MEAN"))) return null;
            if (!await LayerWrapper.AddRasterLayerAsync(sZonePath))
            {
                ShowError("Failed to add output layer.");
                return null;
            }

            RasterLayer pZoneLayer = MapView.Active.Map.FindLayers(Path.GetFileName(sZonePath), true).OfType<RasterLayer>().FirstOrDefault()
                ?? MapView.Active.Map.FindLayers(m_pSubcatchToolInfo.OutputSlopeZone, true).OfType<RasterLayer>().FirstOrDefault();
            if (pZoneLayer == null)
            {
                ShowError("Could not locate the zonal slope layer.");
                return null;
            }

            bool bOverwrite = chkOverwrite.Checked;
            int nAssigned = await QueuedTask.Run(async () =>
            {
                Raster pRaster = pZoneLayer.GetRaster();
                if (pRaster == null) return 0;
                double rWidth = pRaster.GetWidth(), rHeight = pRaster.GetHeight();
                int nIDField = await LayerWrapper.FindFieldAsync(pLayer, sIDField);
                if (nIDField < 0) return 0;

                Selection pSelection = pLayer.GetSelection();
                RowCursor pCursor = pSelection != null && pSelection.GetCount() > 0
                    ? await LayerWrapper.Search(pSelection, true)
                    : await LayerWrapper.Search(pLayer);
                int nCount = 0;
                while (pCursor != null && pCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pCursor.Current;
                    string sID = pFeature[nIDField]?.ToString();
                    Subcatchment pItem = string.IsNullOrEmpty(sID) ? null : pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sID);
                    if (pItem == null || (!bOverwrite && pItem.Slope != 0)) continue;
                    if (pFeature.GetShape() is not Polygon pPolygon || pPolygon.IsEmpty) continue;

                    double rSlope = GISTools.GetPointElevation(pRaster, GeometryEngine.Instance.Centroid(pPolygon), rWidth, rHeight);
                    if (rSlope <= 0) continue;
                    pItem.Slope = Math.Round(rSlope, 2);
                    nCount++;
                }
                return nCount;
            });
            return nAssigned + " slope value(s) assigned successfully.";
        }
    }
}
