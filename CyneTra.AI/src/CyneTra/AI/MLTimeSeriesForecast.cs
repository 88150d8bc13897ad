using Microsoft.ML;
using Microsoft.ML.Transforms.TimeSeries;
using System.Text.Json;

using TelraTec.Model;


namespace CyneTra.AI
{
    /// <summary>
    /// Time series forecast
    /// </summary>
    public class MLTimeSeriesForecast
    {
        static string TRAIN_DATA_FILE = @"timeseries_forecast_model.csv";

        /// <summary>
        /// Trains on the CSV and writes the forecast array to JSON in the same folder; nothing
        /// happens if the file is missing.
        /// </summary>
        public static void ForecastTS(string sModelPath= @"C:\CyneTra", int nTSHorizon = 5 )
        {

            frmMain.Log("Training data: " + sModelPath + @"\" + TRAIN_DATA_FILE);
            if (!System.IO.File.Exists(sModelPath + @"\" + TRAIN_DATA_FILE))
            {
                frmMain.Log("Training data doesn't exist.");
                return;
            }


            // Create MLContext
            MLContext mlContext = new MLContext();


            // STEP 2: Read the Training CSV data file using TextLoader
            IDataView dataView = mlContext.Data.LoadFromTextFile<TSModelInput>(sModelPath + @"\" + TRAIN_DATA_FILE, hasHeader: true, separatorChar: ',', allowQuoting: false, allowSparse: false, trimWhitespace: false);

            // STEP 3: Your data is already encoded so all you need to do is specify options for 
            //         SsaForecastingEstimator
            var forecastingPipeline = mlContext.Forecasting.ForecastBySsa(
                outputColumnName: nameof(TSModelOutput.Forecast),          //"Forecast",
                inputColumnName: nameof(TSModelInput.TSValue),             //"TSValue",
                windowSize: 5,
                seriesLength: 10,
                trainSize: 100,
                horizon: nTSHorizon,
                confidenceLevel: 0.95f);



            // STEP 5: Train the model and create prediction engine
            var transformer = forecastingPipeline.Fit(dataView);


            // We can now do the forecast.
            var forecastEngine = transformer.CreateTimeSeriesEngine<TSModelInput, TSModelOutput>(mlContext);
            // Predict with no input forecasts nTSHorizon steps past the end of the training data;
            // with the default of 5, Forecast has 5 values.
            TSModelOutput forecasts = forecastEngine.Predict();

            frmMain.Log("Time series result:");
            
            foreach (var p in forecasts.Forecast)
            {
                frmMain.Log(p.ToString());
            }

            frmMain.Log("Saving predictions...");
            string sJson = System.Text.Json.JsonSerializer.Serialize(forecasts.Forecast);
            System.IO.File.WriteAllText(sModelPath + @"\timeseries_forecast_modelresult.json", sJson);
            frmMain.Log("Predition Result has been saved to " + sModelPath + @"\timeseries_forecast_modelresult.json");

        }
    }
}
