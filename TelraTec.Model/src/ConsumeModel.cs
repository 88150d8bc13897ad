/*
 * Runs a saved ML.NET binary classifier over ModelInput rows. Predict loads FailPredictMLModel.zip
 * from the application base directory and scores one row. BulkPredict loads a given or default
 * model once and keeps only the first row per AssetId. For each kept row it scores the current
 * AssetAge and then ten ages stepped by one, packing the eleven outputs into one ModelResult. The
 * caller's input objects are changed in the process.
 */
using Microsoft.ML;
using Microsoft.ML.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelraTec.Model
{
    public class ConsumeModel
    {
        // For more info on consuming ML.NET models, visit https://aka.ms/model-builder-consume
        public static ModelOutput Predict(ModelInput input)
        {
            // Create new MLContext
            MLContext mlContext = new MLContext();

            // Load model & create prediction engine
            string modelPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FailPredictMLModel.zip");
            // The model file is read from beside the running application.
            ITransformer mlModel = mlContext.Model.Load(modelPath, out var modelInputSchema);
            // Every Predict call builds a new context and loads the model again, so scoring many
            // rows this way reads the file each time.
            var predEngine = mlContext.Model.CreatePredictionEngine<ModelInput, ModelOutput>(mlModel);

            return predEngine.Predict(input);
            
        }

        public static List<ModelResult> BulkPredict(List<ModelInput> inputs, string sZipModelFile = "")
        {
            // Create new MLContext   
            MLContext mlContext = new MLContext();

            // Load model & create prediction engine
            Console.WriteLine("Creating prediction engine...");
            var zipModelFile = sZipModelFile;
            // A null, empty or whitespace argument selects FailPredictMLModel.zip in the
            // application base directory.
            if (string.IsNullOrWhiteSpace(sZipModelFile))
            {
                zipModelFile = AppDomain.CurrentDomain.BaseDirectory + "FailPredictMLModel.zip";
            }   
            ITransformer mlModel = mlContext.Model.Load(zipModelFile, out var modelInputSchema);
            var predEngine = mlContext.Model.CreatePredictionEngine<ModelInput, ModelOutput>(mlModel);

            Console.WriteLine("Predicting failures...");
            List<ModelResult> results = new List<ModelResult>();
            // OrderBy is stable, so among rows with the same AssetId the earliest in the list is
            // the one scored; a null list throws ArgumentNullException.
            var orderedInputs = inputs.OrderBy(x => x.AssetId);
            string sAssetId = "";
            foreach (var input in orderedInputs)
            {
                // skip if already predicted for asset
                if (input.AssetId == sAssetId)
                {
                    continue;
                }
                // Because rows are sorted, comparing with the last scored AssetId alone is enough
                // to skip every later duplicate.
                sAssetId = input.AssetId;

                // The first prediction uses the row's own AssetAge and fills the unnumbered
                // Prediction and Score.
                var result = predEngine.Predict(input);
                var opResult1 = new ModelResult();
                // ID is copied as a string; a null ID throws NullReferenceException and stops the
                // whole batch.
                opResult1.ID = input.ID.ToString();
                opResult1.AssetId = input.AssetId;
                opResult1.AssetAge = input.AssetAge;

                opResult1.Label = input.Label;
                opResult1.Prediction = result.Prediction;
                opResult1.Score = result.Score;

                // Each step raises AssetAge by one on the caller's object before scoring again, so
                // slot N holds the output at the original age plus N: an input at age 4 fills slot
                // 1 at age 5 and slot 10 at age 14, and the input is left at 14.
                input.AssetAge++;
                result = predEngine.Predict(input);               
                opResult1.Prediction1 = result.Prediction;
                opResult1.Score1 = result.Score;


                input.AssetAge++;
                result = predEngine.Predict(input);
                opResult1.Prediction2 = result.Prediction;
                opResult1.Score2 = result.Score;

                input.AssetAge++;
                result = predEngine.Predict(input);
                opResult1.Prediction3 = result.Prediction;
                opResult1.Score3 = result.Score;

                input.AssetAge++;
                result = predEngine.Predict(input);
                opResult1.Prediction4 = result.Prediction;
                opResult1.Score4 = result.Score;

                input.AssetAge++;
                result = predEngine.Predict(input);
                opResult1.Prediction5 = result.Prediction;
                opResult1.Score5 = result.Score;

                input.AssetAge++;
                result = predEngine.Predict(input);
                opResult1.Prediction6 = result.Prediction;
                opResult1.Score6 = result.Score;

                input.AssetAge++;
                result = predEngine.Predict(input);
                opResult1.Prediction7 = result.Prediction;
                opResult1.Score7 = result.Score;

                input.AssetAge++;
                result = predEngine.Predict(input);
                opResult1.Prediction8 = result.Prediction;
                opResult1.Score8 = result.Score;

                input.AssetAge++;
                result = predEngine.Predict(input);
                opResult1.Prediction9 = result.Prediction;
                opResult1.Score9 = result.Score;

                input.AssetAge++;
                result = predEngine.Predict(input);
                opResult1.Prediction10 = result.Prediction;
                opResult1.Score10 = result.Score;

                // Yields one ModelResult per distinct AssetId; an empty input list returns an
                // empty list.
                results.Add(opResult1);
            }
            return results;
        }
    }
}
