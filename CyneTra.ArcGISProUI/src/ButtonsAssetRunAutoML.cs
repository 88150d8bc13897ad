/*
 * Ribbon button that reads the application type chosen in the ComboAppType combo, maps it to an
 * MLAppType, and runs AutoML for that type through AssetModule. It then marks the project as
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
    class ButtonsAssetRunAutoML : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // Matching is exact and case-sensitive on the display text; for example, "Demand
            // Forecast" selects DemandForecast, while null or an empty text falls to the default.
            switch (ComboAppType.GetComboText())
            {
                case "Demand Forecast":
                    AssetModule.AssetModule.RunAutoML(MLAppType.DemandForecast);
                    break;
                case "Anomaly Detection":
                    AssetModule.AssetModule.RunAutoML(MLAppType.Anomaly);
                    break;
                case "TS Pattern Prediction":
                    AssetModule.AssetModule.RunAutoML(MLAppType.PatternPrediction);
                    break;

                // Every unlisted text, including "Failure Prediction", runs AutoML as ScoringLeak.
                default:
                    AssetModule.AssetModule.RunAutoML(MLAppType.ScoringLeak);
                    break;
            }
            Project.Current.SetDirty(true);
        }
    }
}
