/*
 * Trains a spike detector on a CSV time series in a model folder, saves it as a zip, reloads it
 * and scores the same rows, then writes the flagged rows to a JSON file in that folder.
 * DetectAnomaly is the entry point. It checks that the CSV exists, loads it, and calls
 * BuildTrainModel before DetectAnomalies, because DetectAnomalies reads the zip that
 * BuildTrainModel writes. Every path is the folder joined to a file name with a backslash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ML;
using Microsoft.ML.Data;
using System.Text.Json;


using TelraTec.Model;

namespace CyneTra.AI
{

    /// <summary>
    /// Anomaly detection for time series
    /// </summary>
    public class MLAnomalyDetection
    {
        /// <summary>
        /// The training CSV and the saved model zip are both looked up inside the folder passed in
        /// as sModelPath.
        /// </summary>
        static string TRAIN_DATA_FILE = @"anomaly_detection_model.csv";
        static string MODEL_FILENAME = @"AnomalyDetectMLModel.zip";

        /// <summary>
        /// If no folder is given, the method uses the default path shown.
        /// </summary>
        public static void DetectAnomaly(string sModelPath= @"C:\CyneTra")
        {

            frmMain.Log("Training data: " + sModelPath+ @"\" + TRAIN_DATA_FILE);
            // When the CSV is missing, the method returns before any training, so no model zip or
            // result JSON is written.
            if (!System.IO.File.Exists(sModelPath + @"\" + TRAIN_DATA_FILE))
            {
                frmMain.Log("Training data doesn't exist.");
                return;
            }

            // Create MLContext
            MLContext mlContext = new MLContext(seed: 0);

            // The first line is treated as a header and skipped. Columns are mapped onto
            // ADModelInput, and quoted fields are not allowed.
            IDataView dataView = mlContext.Data.LoadFromTextFile<ADModelInput>(sModelPath + @"\" + TRAIN_DATA_FILE, hasHeader: true, separatorChar: ',', allowQuoting: false, allowSparse: false, trimWhitespace: false);

            // Build and train model
            BuildTrainModel(mlContext, dataView, sModelPath);

            // Detect anomalies in the same data
            DetectAnomalies(mlContext, dataView, sModelPath);

        }


        public static void BuildTrainModel(MLContext mlContext, IDataView dataView, string sModelPath)
        {
            // Using nameof keeps the pipeline's column names equal to the property names that the
            // data classes map.
            string OutputColumnName = nameof(ADModelOutput.Prediction);
            string InputColumnName = nameof(ADModelInput.ConsumptionDiffNormalized);

            // STEP 1: Define the pipeline
            var pipeline = mlContext.Transforms.DetectSpikeBySsa(
                                                outputColumnName: OutputColumnName,
                                                inputColumnName: InputColumnName,
                                                confidence: 98,
                                                pvalueHistoryLength: 30,
                                                trainingWindowSize: 90,
                                                seasonalityWindowSize: 30);

            // STEP 2: Train the model using IDataView
            var model = pipeline.Fit(dataView);

            // STEP 3: Save the model to a file
            string ModelPath = sModelPath + @"\" + MODEL_FILENAME;
            // The model is saved with the input schema at a fixed file name, and it replaces any
            // earlier model in the same folder.
            mlContext.Model.Save(model, dataView.Schema, ModelPath);
            frmMain.Log("The model is saved to " + ModelPath);
            frmMain.Log("");
        }


        /// <summary>
        /// The model is reloaded from the zip rather than passed in, so BuildTrainModel must
        /// already have saved it to the same folder.
        /// </summary>
        public static void DetectAnomalies(MLContext mlContext, IDataView dataView, string sModelPath)
        {
            // STEP 1: Create anomaly detection function from the model file

            string ModelPath = sModelPath + @"\" + MODEL_FILENAME;
            //Load model and predict output
            var model = mlContext.Model.Load(ModelPath, out var modelInputSchema);

            // Step 2: Use model to predict whether target values are anomalies
            var outputDataView = model.Transform(dataView);

            // Loop through the prediction enumerable to find all days that are anomalous
            var predictionColumn = mlContext.Data.CreateEnumerable<ADModelOutput>(outputDataView, reuseRowObject: false);

            //////////////////////////
            /// Raw data input for prediction
            var name = dataView.GetColumn<string>("name").ToArray();
            // The raw columns are read by name from the loaded view, so these names must match the
            // ones that ADModelInput maps.
            var consumptionDiffNormalized = dataView.GetColumn<float>("ConsumptionDiffNormalized").ToArray();
            var dates = dataView.GetColumn<System.DateTime>("time").ToArray();
            //////////////////////////

            frmMain.Log("======Displaying anomalies=========");
            frmMain.Log("Date                   \tReadingDiff\tAlert\tScore\tP-Value");
            // Transform keeps the row order, so this counter lines up each prediction with the
            // same position in the name, value and date arrays.
            int index = 0;

            List<ADModelResult> adModelResults = new List<ADModelResult>();
            foreach (var p in predictionColumn)
            {
                // Each Prediction vector holds the alert, the score and the p-value in that order.
                // Only rows with an alert of 1 are logged and kept.
                if (p.Prediction[0] == 1)        //anomaly detected
                {
                    frmMain.Log($"{dates[index]}\t{consumptionDiffNormalized[index]:0.0000}\t{p.Prediction[0]:0.00}\t{p.Prediction[1]:0.00}\t{p.Prediction[2]:0.00}");
                    ADModelResult adModelResult = new ADModelResult();
                    // Each result gets a fresh GUID, so IDs change from one run to the next.
                    adModelResult.ID = System.Guid.NewGuid().ToString();
                    adModelResult.Name = name[index];
                    adModelResult.Time = dates[index];
                    adModelResult.TSValue = consumptionDiffNormalized[index];
                    adModelResult.Alert = p.Prediction[0];
                    adModelResult.Score = p.Prediction[1];
                    adModelResult.PValue = p.Prediction[2];
                    adModelResults.Add(adModelResult);
                }
                // The counter moves on for every row, flagged or not, which keeps the arrays
                // aligned.
                index++;
            }

            if (adModelResults == null) return;

            frmMain.Log("Saving predictions...");
            // The serializer writes an empty list as an empty JSON array, so a file is written
            // even when nothing is flagged.
            string sJson = System.Text.Json.JsonSerializer.Serialize(adModelResults);
            // WriteAllText replaces any earlier result file at this path.
            System.IO.File.WriteAllText(sModelPath + @"\anomaly_detection_modelresult.json", sJson);
            frmMain.Log("Predition Result has been saved to " + sModelPath + @"\anomaly_detection_modelresult.json");
        }

    }
}
