/*
 * Ribbon button that reads the application type chosen in the ComboAppType combo and opens the
 * matching model builder in AssetModule. "Failure Prediction" has its own builder, and the three
 * machine-learning types share MLModelBuilder.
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
    class ButtonsAssetFailureModelBuilder : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // There is no default branch: text outside the four cases, including an empty text or
            // null, calls no builder, yet the project is still marked dirty.
            switch (ComboAppType.GetComboText())
            {
                // This case calls a separate builder that takes no MLAppType.
                case "Failure Prediction":
                    AssetModule.AssetModule.FailureModelBuilder();
                    break;
                case "Demand Forecast":
                    AssetModule.AssetModule.MLModelBuilder(MLAppType.DemandForecast);
                    break;
                case "Anomaly Detection":
                    AssetModule.AssetModule.MLModelBuilder(MLAppType.Anomaly);
                    break;
                case "TS Pattern Prediction":
                    AssetModule.AssetModule.MLModelBuilder(MLAppType.PatternPrediction);
                    break;
            }
            Project.Current.SetDirty(true);
        }
    }
}
