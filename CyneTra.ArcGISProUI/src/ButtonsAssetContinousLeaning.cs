/*
 * Ribbon button that reads the application type chosen in the ComboAppType combo, maps it to an
 * MLAppType, and starts continuous learning for that type through AssetModule. It then marks the
 * project as modified.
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
    class ButtonsAssetContinousLeaning : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // Matching is exact and case-sensitive on the display text: "Anomaly Detection"
            // selects Anomaly, while "anomaly detection", an empty text or null all fall to the
            // default branch.
            switch (ComboAppType.GetComboText())
            {
                case "Demand Forecast":
                    AssetModule.AssetModule.ContinousLeaning(MLAppType.DemandForecast);
                    break;
                case "Anomaly Detection":
                    AssetModule.AssetModule.ContinousLeaning(MLAppType.Anomaly);
                    break;
                case "TS Pattern Prediction":
                    AssetModule.AssetModule.ContinousLeaning(MLAppType.PatternPrediction);
                    break;

                // Every other text, including "Failure Prediction", runs continuous learning as
                // ScoringLeak.
                default:
                    AssetModule.AssetModule.ContinousLeaning(MLAppType.ScoringLeak);
                    break;
            }
            Project.Current.SetDirty(true);
        }
    }
}
