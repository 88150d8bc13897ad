/*
 * Two ribbon buttons read the current text of the ComboAppType combo at click time and dispatch on
 * it with a string switch. The model builder button sends "Failure Prediction" to its own builder
 * and the three other labels to MLModelBuilder with the matching MLAppType. The AutoML button
 * sends every label to RunAutoML. Both mark the ArcGIS Pro project dirty once the chosen call
 * returns.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI
{
    internal class ButtonsAssetFailureModelBuilder : Button
    {
        protected override void OnClick()
        {
            // Combo text must match a case exactly; other text opens no builder but still flags
            // the project dirty.
            string sCode = ComboAppType.GetComboText();
            switch (sCode)
            {
                // Failure prediction has a dedicated builder method, while the other three labels
                // share MLModelBuilder and differ only in the MLAppType passed.
                case "Failure Prediction":
                    CyneTra.AssetModule.AssetModule.FailureModelBuilder();
                    break;
                case "Demand Forecast":
                    CyneTra.AssetModule.AssetModule.MLModelBuilder(MLAppType.DemandForcast);
                    break;
                case "Anomaly Detection":
                    CyneTra.AssetModule.AssetModule.MLModelBuilder(MLAppType.AnormalyDetection);
                    break;
                case "TS Pattern Prediction":
                    CyneTra.AssetModule.AssetModule.MLModelBuilder(MLAppType.TimeseriesForecast);
                    break;
            }


            Project.Current.SetDirty(true);
        }
    }

    internal class ButtonsAssetRunAutoML : Button
    {
        protected override void OnClick()
        {
            // Unlike the builder button, no combo text goes unhandled here, so each click starts
            // some AutoML run.
            string sCode = ComboAppType.GetComboText();
            switch (sCode)
            {
                case "Demand Forecast":
                    CyneTra.AssetModule.AssetModule.RunAutoML(MLAppType.DemandForcast);
                    break;
                case "Anomaly Detection":
                    CyneTra.AssetModule.AssetModule.RunAutoML(MLAppType.AnormalyDetection);
                    break;
                case "TS Pattern Prediction":
                    CyneTra.AssetModule.AssetModule.RunAutoML(MLAppType.TimeseriesForecast);
                    break;
                // Any other text, including "Failure Prediction", runs AutoML for failure
                // prediction.
                default:
                    CyneTra.AssetModule.AssetModule.RunAutoML(MLAppType.FailurePrediction);
                    break;
            }

            Project.Current.SetDirty(true);
        }
    }
}
