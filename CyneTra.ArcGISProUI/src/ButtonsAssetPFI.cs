/*
 * Ribbon button that reads the application type chosen in the ComboAppType combo, maps it to an
 * MLAppType, and opens the PFI tool in AssetModule for that type. It then marks the project as
 * modified.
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
    class ButtonsAssetPFI : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // Matching is exact on the display text; an empty text, null or any unlisted text uses
            // the default branch.
            switch (ComboAppType.GetComboText())
            {
                case "Demand Forecast":
                    AssetModule.AssetModule.LaunchPFI(MLAppType.DemandForecast);
                    break;
                case "Anomaly Detection":
                    AssetModule.AssetModule.LaunchPFI(MLAppType.Anomaly);
                    break;
                case "TS Pattern Prediction":
                    AssetModule.AssetModule.LaunchPFI(MLAppType.PatternPrediction);
                    break;

                // Covers every other text, including "Failure Prediction", which opens PFI as
                // ScoringLeak.
                default:
                    AssetModule.AssetModule.LaunchPFI(MLAppType.ScoringLeak);
                    break;
            }
            Project.Current.SetDirty(true);
        }
    }
}
