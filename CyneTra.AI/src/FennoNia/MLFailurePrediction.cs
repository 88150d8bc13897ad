/*
 * Predicts asset failure with ML.NET binary classifiers, and trains, retrains and explains those
 * models from files kept in one folder, sModelPath, which defaults to C:\CyneTra.
 * BuildTrainEvaluateAndSaveModel runs an AutoML search on model.csv, scores the best run on
 * testing.csv, and writes BestModelMetrics.json and FailPredictMLModel.zip. ContinueLearn then
 * reads that metrics file to choose a trainer, cross-validates and refits the hand-built pipeline,
 * and saves the model back to the zip. BulkPredict loads the zip and scores one row per asset from
 * prediction.csv at a base age and at each of the next 30 ages, writing ModelResult.json.
 * RunPermutationFeatureImportance fits its own logistic model and ranks the feature slots in
 * PFI.csv.
 */
using Common;
using FennoNia;
using TelraTec.Model;
using CyneTra.AI;
using Microsoft.ML;
using Microsoft.ML.AutoML;
using Microsoft.ML.Data;
using Microsoft.ML.Trainers.FastTree;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace FennoNia
{
    /// <summary>
    /// Has no instance state. Predict shares one lazily built engine, and ContinueLearn and
    /// RunPermutationFeatureImportance share the seeded mlContext; every other method builds its
    /// own MLContext or uses the one passed in.
    /// </summary>
    public class MLFailurePrediction
    {
        /// <summary>
        /// Path.GetFullPath resolves the name against the process's current directory when the
        /// class's statics initialize, so a later change of working directory does not move it.
        /// Only the lazy engine behind Predict reads this file; BulkPredict and the training
        /// methods use FailPredictMLModel.zip under sModelPath.
        /// </summary>
        static string MLNetModelPath = Path.GetFullPath("MLFailurePrediction.zip");

        // For more info on consuming ML.NET models, visit https://aka.ms/model-builder-consume
        public static readonly Lazy<PredictionEngine<ModelInput, ModelOutput>> PredictEngine = new Lazy<PredictionEngine<ModelInput, ModelOutput>>(() => CreatePredictEngine(), true);

        /// <summary>
        /// Name of the comma-separated input with a header row that the public BulkPredict reads
        /// directly under sModelPath.
        /// </summary>
        const string PREDICCT_DATA_FILE = "prediction.csv";

        /// <summary>
        /// Returns the failure-age list from a JSON array file, or null when the file is missing.
        /// The catch also swallows every read or parse error and returns null, so a corrupt file
        /// acts like no file and BulkPredict then scores each row at its own age.
        /// </summary>
        static List<FailureAge> ReadAssetFailureAgeData(string sFile)
        {
            if (!File.Exists(sFile))
                return null;
            try
            {
                using (StreamReader r = new StreamReader(sFile))
                {
                    string json = r.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<FailureAge>>(json);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Batch scoring entry point. Any exception, such as a bad CSV row, a missing model zip or
        /// a failed write, is caught and only its message is logged, so nothing propagates to the
        /// caller. Nothing is written when prediction.csv is missing.
        /// </summary>
        public static void BulkPredict(string sModelPath = "C:\\CyneTra")
        {
            try{
                frmMain.Log("Input data: " + sModelPath + "\\" + PREDICCT_DATA_FILE);

                //check if predict data file exist;
                if (!File.Exists(sModelPath + "\\" + PREDICCT_DATA_FILE))
                {
                    frmMain.Log("Input data doesn't exist.");
                    return;
                }
                string connectionString = "Data Source = " + sModelPath + "\\CyneTraDB.db;";

                var context = new MLContext();

                frmMain.Log("Loading input data...");

                // Load data
                IDataView dataView = context.Data.LoadFromTextFile<ModelInput>(
                                sModelPath + "\\" + PREDICCT_DATA_FILE,
                                hasHeader: true,
                                separatorChar: ',',
                                allowQuoting: true,
                                allowSparse: false);
                // reuseRowObject: false gives each row its own ModelInput object. The private
                // overload keeps these objects and changes their AssetAge one by one, which a
                // single reused row object would not allow.
                List<ModelInput>? inputs = context.Data.CreateEnumerable<ModelInput>(dataView, reuseRowObject: false).ToList();

                //Read depreciating assets
                List<FailureAge> assetFailureAges = ReadAssetFailureAgeData(sModelPath + "\\AssetFailureAges.json");

                
                // Predict
                List<ModelResult> results = BulkPredict(inputs, assetFailureAges, sModelPath + "\\FailPredictMLModel.zip");
                if (results == null)
                    return;
                frmMain.Log("Saving predictions...");

                // save to file
                var serializedResults = JsonSerializer.Serialize(results);

                File.WriteAllText(sModelPath + "\\ModelResult.json", serializedResults);
                frmMain.Log("Predition Result has been saved to " + sModelPath + "\\ModelResult.json;");
            }
            catch (Exception ex) {
                frmMain.Log(ex.Message);
            }
        }

        /// <summary>
        /// Scores each distinct AssetId once, first at a base age and then at the 30 following
        /// ages, and collects everything into one ModelResult per asset. The input objects are
        /// changed in place. An empty list gives an empty result list.
        /// </summary>
        static List<ModelResult> BulkPredict(
            List<ModelInput> inputs,
            List<FailureAge> assetFailureAges,
            string sZipModelFile = ""
            )
        {
            MLContext context = new MLContext();


            frmMain.Log("Creating prediction engine...");

            // A blank sZipModelFile falls back to FailPredictMLModel.zip in the application's base
            // directory; the public BulkPredict always passes the file under sModelPath. Load
            // throws if the file is missing or unreadable, and that exception reaches the public
            // caller's catch.
            string sModelFile = sZipModelFile;
            if (string.IsNullOrWhiteSpace(sZipModelFile))
            {
                sModelFile = AppDomain.CurrentDomain.BaseDirectory + "FailPredictMLModel.zip";
            }
            var mlModel = context.Model.Load(sModelFile, out var modelInputSchema);
            var predEngine = context.Model.CreatePredictionEngine<ModelInput, ModelOutput>(mlModel);

            Console.WriteLine("Predicting failures...");
            List<ModelResult> results = new List<ModelResult>();
            // OrderBy is a stable sort, so the rows of one asset become adjacent and keep their
            // file order. The first of them is scored and later ones hit the continue below.
            // Example: rows A(age 3), B(age 5), A(age 7) score A at 3 and B at 5.
            var assets=inputs.OrderBy(x=>x.AssetId);
            string sID = "";
            foreach (var ass in assets)
            {
                if (ass.AssetId == sID)
                {
                    continue;
                }
                sID = ass.AssetId;
                // Keeps the row's own age, so the 30-step horizon starts from it even when the
                // base prediction below uses a recorded failure age.
                float age = ass.AssetAge;
                // Only rows labelled true look up a failure age. The first record with a matching
                // AssetId wins, and rows without a record keep their own age. Example: a labelled
                // row aged 12 whose record says 15 is scored at 15, and rslt.AssetAge reports 15.
                if (ass.Label && assetFailureAges != null)
                {
                    FailureAge? failureAge = assetFailureAges.FirstOrDefault(p => p.AssetId == sID);
                    if (failureAge != null)
                    {
                        ass.AssetAge = failureAge.AssetFailureAge;
                    }
                }
                var pred = predEngine.Predict(ass);
                var rslt = new ModelResult();
                rslt.ID = ass.ID.ToString();
                rslt.AssetId = ass.AssetId;
                rslt.AssetAge = ass.AssetAge;
                rslt.Label = ass.Label;
                rslt.Prediction = pred.Prediction;
                rslt.Score = pred.Probability;
                // Restores the original age before the horizon loop. The loop adds one year before
                // each prediction, so it scores age+1 through age+30 and leaves the row object at
                // age+30. Example: age 12 gives Prediction1 at 13 and Prediction30 at 42, whatever
                // failure age the base prediction used.
                ass.AssetAge = age;
                for (int i = 1; i <= 30; i++)
                {
                    ass.AssetAge += 1;
                    pred= predEngine.Predict(ass);
                    // Looks up Prediction1…Prediction30 and Score1…Score30 by name at each step.
                    // ModelResult must declare all 60 properties with types that accept
                    // pred.Prediction and pred.Probability, because GetProperty returns null for a
                    // missing name and SetValue on null throws NullReferenceException.
                    var propertyInfo = rslt.GetType().GetProperty("Prediction" + i.ToString());
                    propertyInfo.SetValue(rslt, pred.Prediction);
                    propertyInfo = rslt.GetType().GetProperty("Score" + i.ToString());
                    propertyInfo.SetValue(rslt, pred.Probability);
                }
                results.Add(rslt);
            }

            return results;
        }

        /// <summary>
        /// Use this method to predict on <see cref="ModelInput"/>.
        /// </summary>
        /// <param name="input">model input.</param>
        /// <returns><seealso cref=" ModelOutput"/></returns>
        public static ModelOutput Predict(ModelInput input)
        {
            // On first use the engine is built from MLNetModelPath. The Lazy flag true gives
            // thread-safe, one-time creation, and every later call reuses that same engine, so
            // changes to the model file on disk are not picked up.
            var predEngine = PredictEngine.Value;
            return predEngine.Predict(input);
        }

        /// <summary>
        /// Builds the engine for Predict from a fresh MLContext. A missing or unreadable file makes
        /// Load throw, and since Lazy in thread-safe mode caches an exception thrown by its
        /// factory, later reads of Value rethrow the same exception.
        /// </summary>
        static PredictionEngine<ModelInput, ModelOutput> CreatePredictEngine()
        {
            var context = new MLContext();
            var mlModel = context.Model.Load(MLNetModelPath, out var modelInputSchema);
            return context.Model.CreatePredictionEngine<ModelInput, ModelOutput>(mlModel);
        }

        /// <summary>
        /// These file names are joined to sModelPath by the training and PFI methods.
        /// MODEL_FILENAME matches the name the public BulkPredict loads, so a retrained model is
        /// the one scored next.
        /// </summary>
        static string TRAIN_DATA_FILE = "model.csv";
        static string TEST_DATA_FILE = "testing.csv";
        static string MODEL_FILENAME = "FailPredictMLModel.zip";

        /// <summary>
        /// Seed 1 makes the random parts of work done through this context repeat from run to run,
        /// such as cross-validation splits and PFI permutations. The methods that create their own
        /// MLContext leave it unseeded.
        /// </summary>
        static MLContext mlContext = new MLContext(seed: 1);

        /// <summary>
        /// Retrains the hand-built pipeline on model.csv. Steps run in order: read the trainer
        /// name, build the pipeline, log five-fold cross-validated accuracy, fit on all rows, and
        /// save to FailPredictMLModel.zip. The zip must already exist because BuildTrainingPipeline
        /// loads it, and this method has no catch, so load or training errors reach the caller.
        /// </summary>
        public static void ContinueLearn(string sModelPath = "C:\\CyneTra")
        {
            frmMain.Log("Training data: " + sModelPath + "\\" + TRAIN_DATA_FILE);

            // Check if the file exists
            if (!File.Exists(sModelPath + "\\" + TRAIN_DATA_FILE))
            {
                frmMain.Log("Training data doesn't exist.");
                return ;
            }
            string filePath = sModelPath + "\\" + MODEL_FILENAME;

            // Check if the file exists
            if (!File.Exists(filePath))
            {
                frmMain.Log("Could not find trained model.");
                return;
            }

            // Load data
            IDataView dataView = mlContext.Data.LoadFromTextFile<ModelInput>(
                                            path: sModelPath + "\\" + TRAIN_DATA_FILE,
                                            hasHeader: true,
                                            separatorChar: ',',
                                            allowQuoting: true,
                                            allowSparse: false);
            // An empty name, which comes from a missing or unreadable BestModelMetrics.json, sends
            // BuildTrainingPipeline to its FastTree branch.
            string sAlgorithm="";
            var bestModel = ReadBestModel(sModelPath);
            if(bestModel != null)
            {
                sAlgorithm = bestModel.ModelName;
            }

            // Build pipeline
            var trainingPipeline = BuildTrainingPipeline(mlContext, sAlgorithm, filePath);

            // Evaluate quality of Model
            Evaluate(mlContext, dataView, trainingPipeline);

            // Train Model
            ITransformer mlModel = TrainModel(mlContext, dataView, trainingPipeline);

            // Save model
            SaveModel(mlContext, mlModel, sModelPath + "\\" + MODEL_FILENAME, dataView.Schema);

        }

        /// <summary>
        /// Reads the trainer name and metrics that BuildTrainEvaluateAndSaveModel saved. It returns
        /// null for a missing file, for any read or parse error, and when the file holds JSON null.
        /// </summary>
        static BestModel? ReadBestModel(string sPath)
        {
            string sPathFile = sPath + "\\BestModelMetrics.json";
            if (!File.Exists(sPathFile))
            {
                return null;
            }

            try
            {
                using (StreamReader r = new StreamReader(sPathFile))
                {
                    string json = r.ReadToEnd();
                    return JsonConvert.DeserializeObject<BestModel >(json);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Ranks the slots of the feature vector by how much randomly shuffling each one changes
        /// AUC, and writes the ranking both to the log and to PFI.csv. Nothing is written when
        /// model.csv is missing, and exceptions propagate to the caller.
        /// </summary>
        public static void RunPermutationFeatureImportance(string sModelPath = "C:\\CyneTra")
        {
            frmMain.Log("Training data: " + sModelPath + "\\" + TRAIN_DATA_FILE);

            // Check if the file exists
            if (!File.Exists(sModelPath + "\\" + TRAIN_DATA_FILE))
            {
                frmMain.Log("Training data doesn't exist.");
                return;
            }

            // Load data
            IDataView dataView = mlContext.Data.LoadFromTextFile<ModelInput>(
                                            path: sModelPath + "\\" + TRAIN_DATA_FILE,
                                            hasHeader: true,
                                            separatorChar: ',',
                                            allowQuoting: true,
                                            allowSparse: false);

            // This estimator is built here rather than taken from the saved zip. The importances
            // therefore describe a min-max-normalized SDCA logistic model trained now on
            // model.csv, whatever trainer the saved model uses.
            var model = mlContext.Transforms.Categorical.OneHotEncoding(new[] {
                                    new InputOutputColumnPair("Feature21", "Feature21")
                                    , new InputOutputColumnPair("Feature22", "Feature22")
                                    , new InputOutputColumnPair("Feature23", "Feature23")
                                    , new InputOutputColumnPair("Feature24", "Feature24")
                                    , new InputOutputColumnPair("Feature25", "Feature25")
                                    , new InputOutputColumnPair("Feature26", "Feature26")
                                    , new InputOutputColumnPair("Feature27", "Feature27")
                                    , new InputOutputColumnPair("Feature28", "Feature28")
                                    , new InputOutputColumnPair("Feature29", "Feature29")
                                    , new InputOutputColumnPair("Feature30", "Feature30")
                                    , new InputOutputColumnPair("Feature31", "Feature31")
                                    , new InputOutputColumnPair("Feature32", "Feature32")
                                    , new InputOutputColumnPair("Feature33", "Feature33")
                                    , new InputOutputColumnPair("Feature34", "Feature34")
                                    , new InputOutputColumnPair("Feature35", "Feature35")
                                    , new InputOutputColumnPair("Feature36", "Feature36")
                                    , new InputOutputColumnPair("Feature37", "Feature37")
                                    , new InputOutputColumnPair("Feature38", "Feature38")
                                    , new InputOutputColumnPair("Feature39", "Feature39")
                                    , new InputOutputColumnPair("Feature40", "Feature40")
                                })

                                .Append(mlContext.Transforms.Concatenate("Features", "Feature21", "Feature22", "Feature23", "Feature24", "Feature25", "Feature26", "Feature27", "Feature28", "Feature29", "Feature30", "Feature31", "Feature32", "Feature33", "Feature34", "Feature35", "Feature36", "Feature37", "Feature38", "Feature39", "Feature40", "AssetAge", "Feature1", "Feature2", "Feature3", "Feature4", "Feature5", "Feature6", "Feature7", "Feature8", "Feature9", "Feature10", "Feature11", "Feature12", "Feature13", "Feature14", "Feature15", "Feature16", "Feature17", "Feature18", "Feature19", "Feature20"))
                                            .Append(mlContext.Transforms.NormalizeMinMax("Features"))
                                            .Append(mlContext.BinaryClassification.Trainers.SdcaLogisticRegression());
            // Must list the columns in the same order as the Concatenate call above. Slot i of
            // Features, of the SDCA weight vector and of the PFI result all refer to the i-th
            // expanded name built from this array.
            string[] columns = { "Feature21", "Feature22", "Feature23", "Feature24", "Feature25", "Feature26", "Feature27", "Feature28", "Feature29", "Feature30", "Feature31", "Feature32", "Feature33", "Feature34", "Feature35", "Feature36", "Feature37", "Feature38", "Feature39", "Feature40", "AssetAge", "Feature1", "Feature2", "Feature3", "Feature4", "Feature5", "Feature6", "Feature7", "Feature8", "Feature9", "Feature10", "Feature11", "Feature12", "Feature13", "Feature14", "Feature15", "Feature16", "Feature17", "Feature18", "Feature19", "Feature20" };

            // Fit learns the one-hot vocabularies, the min-max ranges and the weights. Transform
            // then adds the normalized Features column, which PFI needs because it is run on the
            // last transformer alone, not on the whole chain.
            var lrModel = model.Fit(dataView);
            var transformedData = lrModel.Transform(dataView);

            // One name per slot of the feature vector, which holds the columns in turn: one-hot
            // encoding gives a text column one slot per category, each named by its column.
            string[] features = columns.SelectMany(column => Enumerable.Repeat(column, (transformedData.Schema[column].Type as VectorDataViewType)?.Size ?? 1)).ToArray();

            // Retrieve model parameters
            var linearModel = lrModel.LastTransformer;

            // Compute Permutation Feature Importance (PFI)
            var pfi = mlContext.BinaryClassification.PermutationFeatureImportance(linearModel, transformedData
                , permutationCount: 30);

            // Order principal components by importance
            var sortedIndices = pfi.Select((metrics, index) => new { index, metrics.AreaUnderRocCurve })
                .OrderByDescending(feature => Math.Abs(feature.AreaUnderRocCurve.Mean))
                .Select(feature => feature.index);

            // Rows follow sortedIndices, largest absolute mean change in AUC first, and the
            // printed mean keeps its sign. The last column is 1.96 times the standard error, the
            // half-width of a normal 95% interval. Example: a standard error of 0.005 prints
            // 0.0098.
            frmMain.Log("Feature\tModel Weight\tChange in AUC\t95% Confidence in the Mean Change in AUC");
            var line = "Feature, Model Weight, Change in AUC, 95% Confidence in the Mean Change in AUC";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(line);
            // Indexed like pfi, features and the weight vector, so entry i in each describes the
            // same slot.
            var pfiMetrics = pfi.Select(x => x.AreaUnderRocCurve).ToArray();
            foreach (var i in sortedIndices)
            {
                frmMain.Log($"{features[i]}\t{linearModel.Model.SubModel.Weights[i]:0.00}\t{pfiMetrics[i].Mean:G4}\t{1.96 * pfiMetrics[i].StandardError:G4}");

                line = $"{features[i]}, {linearModel.Model.SubModel.Weights[i]:0.00}, {pfiMetrics[i].Mean:G4}, {1.96 * pfiMetrics[i].StandardError:G4}";
                sb.AppendLine(line);
            }
            // WriteAllText replaces any earlier PFI.csv in sModelPath with the header and one line
            // per slot.
            var file = sModelPath + "\\PFI.csv";
            File.WriteAllText(file , sb.ToString());
            frmMain.Log("PFI results have been saved to " + sModelPath + "\\PFI.csv");
        }

        /// <summary>
        /// Returns an unfit estimator. Load runs first and throws if sTrainedModel cannot be read,
        /// before any estimator is built. The one-hot and Concatenate steps are the same for every
        /// trainer, and only the tail chosen below differs.
        /// </summary>
        public static IEstimator<ITransformer> BuildTrainingPipeline(MLContext mlContext, string sAlgorithm, string sTrainedModel)
        {
            DataViewSchema modelSchema;
            ITransformer currentModel = mlContext.Model.Load(sTrainedModel, out modelSchema);

            var pipeline = mlContext.Transforms.Categorical.OneHotEncoding(new[] {
                                    new InputOutputColumnPair("Feature21", "Feature21")
                                    , new InputOutputColumnPair("Feature22", "Feature22")
                                    , new InputOutputColumnPair("Feature23", "Feature23")
                                    , new InputOutputColumnPair("Feature24", "Feature24")
                                    , new InputOutputColumnPair("Feature25", "Feature25")
                                    , new InputOutputColumnPair("Feature26", "Feature26")
                                    , new InputOutputColumnPair("Feature27", "Feature27")
                                    , new InputOutputColumnPair("Feature28", "Feature28")
                                    , new InputOutputColumnPair("Feature29", "Feature29")
                                    , new InputOutputColumnPair("Feature30", "Feature30")
                                    , new InputOutputColumnPair("Feature31", "Feature31")
                                    , new InputOutputColumnPair("Feature32", "Feature32")
                                    , new InputOutputColumnPair("Feature33", "Feature33")
                                    , new InputOutputColumnPair("Feature34", "Feature34")
                                    , new InputOutputColumnPair("Feature35", "Feature35")
                                    , new InputOutputColumnPair("Feature36", "Feature36")
                                    , new InputOutputColumnPair("Feature37", "Feature37")
                                    , new InputOutputColumnPair("Feature38", "Feature38")
                                    , new InputOutputColumnPair("Feature39", "Feature39")
                                    , new InputOutputColumnPair("Feature40", "Feature40")
                                })

                        .Append(mlContext.Transforms.Concatenate("Features", "Feature21", "Feature22", "Feature23", "Feature24", "Feature25", "Feature26", "Feature27", "Feature28", "Feature29", "Feature30", "Feature31", "Feature32", "Feature33", "Feature34", "Feature35", "Feature36", "Feature37", "Feature38", "Feature39", "Feature40", "AssetAge", "Feature1", "Feature2", "Feature3", "Feature4", "Feature5", "Feature6", "Feature7", "Feature8", "Feature9", "Feature10", "Feature11", "Feature12", "Feature13", "Feature14", "Feature15", "Feature16", "Feature17", "Feature18", "Feature19", "Feature20"));

            // The trainer is chosen by exact, case-sensitive comparison with the stored name. Only
            // the SDCA branch adds min-max normalization: a linear learner depends on feature
            // scale, while tree learners split on thresholds that scaling does not change.
            if (sAlgorithm == "LightGbmBinary")
            {
                var trainer = mlContext.BinaryClassification.Trainers.LightGbm(labelColumnName: "Label", featureColumnName: "Features", numberOfIterations: 100);
                return pipeline.Append(trainer);
            }
            else if (sAlgorithm == "SdcaLogisticRegressionBinary")
            {
                var trainingPipeline = pipeline.Append(mlContext.Transforms.NormalizeMinMax("Features"))
                                               .Append(mlContext.BinaryClassification.Trainers.SdcaLogisticRegression());
                return trainingPipeline;
            }
            else
            {
                // Fixed FastTree settings are used for any other name, including the empty name
                // from a missing metrics file. So a model that AutoML first found with a different
                // algorithm is retrained here as FastTree.
                var trainer = mlContext.BinaryClassification.Trainers.FastTree(new FastTreeBinaryTrainer.Options
                {
                    NumberOfLeaves = 81,
                    MinimumExampleCountPerLeaf = 50,
                    NumberOfTrees = 500,
                    LearningRate = 0.30902108550071716,
                    Shrinkage = 0.9332532286643982,
                    LabelColumnName = "Label",
                    FeatureColumnName = "Features"
                });
                return pipeline.Append(trainer);
            }
        }


        /// <summary>
        /// Fit trains each step in order on the whole view and returns the fitted chain, ready for
        /// Transform or a prediction engine. Nothing is evaluated here.
        /// </summary>
        public static ITransformer TrainModel(MLContext mlContext, IDataView trainingDataView, IEstimator<ITransformer> trainingPipeline)
        {
            frmMain.Log("=============== Training  model ===============");

            ITransformer model = trainingPipeline.Fit(trainingDataView);

            frmMain.Log("=============== End of training process ===============");
            return model;
        }

        /// <summary>
        /// Trains the pipeline five times, each time on four fifths of the rows, and scores it on
        /// the remaining fifth. Only the averaged accuracy is logged; the model that ContinueLearn
        /// saves is trained afterwards on all rows. The non-calibrated evaluation reads Score and
        /// not Probability.
        /// </summary>
        private static void Evaluate(MLContext mlContext, IDataView trainingDataView, IEstimator<ITransformer> trainingPipeline)
        {
            frmMain.Log("=============== Cross-validating to get model's accuracy metrics ===============");
            var crossValidationResults = mlContext.BinaryClassification.CrossValidateNonCalibrated(trainingDataView, trainingPipeline, numberOfFolds: 5, labelColumnName: "Label");
            PrintBinaryClassificationFoldsAverageMetrics(crossValidationResults);
        }

        /// <summary>
        /// Writes the fitted chain together with the input schema, so a later Load can return that
        /// schema. GetAbsolutePath keeps ContinueLearn's rooted path under sModelPath as given.
        /// </summary>
        private static void SaveModel(MLContext mlContext, ITransformer mlModel, string modelRelativePath, DataViewSchema modelInputSchema)
        {
            // Save/persist the trained model to a .ZIP file
            frmMain.Log($"=============== Saving the model  ===============");
            mlContext.Model.Save(mlModel, modelInputSchema, GetAbsolutePath(modelRelativePath));
            frmMain.Log("The model is saved to " + GetAbsolutePath(modelRelativePath));
        }

        /// <summary>
        /// Path.Combine returns relativePath itself when it is rooted. Only a relative path is
        /// joined to the folder of the assembly that contains Program. Example: "m.zip" becomes
        /// that folder plus "\m.zip".
        /// </summary>
        public static string GetAbsolutePath(string relativePath)
        {
            FileInfo _dataRoot = new FileInfo(typeof(Program).Assembly.Location);
            string assemblyFolderPath = _dataRoot.Directory.FullName;

            return Path.Combine(assemblyFolderPath, relativePath);
        }

        /// <summary>
        /// Writes to the console, not frmMain.Log. P2 prints a ratio as a percentage with two
        /// decimals, so 0.9134 becomes 91.34 with the current culture's percent sign.
        /// </summary>
        public static void PrintBinaryClassificationMetrics(BinaryClassificationMetrics metrics)
        {
            Console.WriteLine($"************************************************************");
            Console.WriteLine($"*       Metrics for binary classification model      ");
            Console.WriteLine($"*-----------------------------------------------------------");
            Console.WriteLine($"*       Accuracy: {metrics.Accuracy:P2}");
            Console.WriteLine($"*       Auc:      {metrics.AreaUnderRocCurve:P2}");
            Console.WriteLine($"************************************************************");
            Console.WriteLine($"***************Confusion Matrix***************************");
            Console.WriteLine(metrics.ConfusionMatrix);
            Console.WriteLine($"************************************************************");
        }

        /// <summary>
        /// Reduces the fold metrics to the mean accuracy, its sample standard deviation and a 95%
        /// half-width. The "#.###" pattern has no required digit, so 0.0523 prints as .052 and a
        /// zero deviation prints as empty parentheses.
        /// </summary>
        public static void PrintBinaryClassificationFoldsAverageMetrics(IEnumerable<TrainCatalogBase.CrossValidationResult<BinaryClassificationMetrics>> crossValResults)
        {
            var metricsInMultipleFolds = crossValResults.Select(r => r.Metrics);

            var AccuracyValues = metricsInMultipleFolds.Select(m => m.Accuracy);

            var AccuracyAverage = AccuracyValues.Average();
            var AccuraciesStdDeviation = CalculateStandardDeviation(AccuracyValues);
            var AccuraciesConfidenceInterval95 = CalculateConfidenceInterval95(AccuracyValues);

            frmMain.Log($"*************************************************************************************************************");
            frmMain.Log($"*       Metrics for Binary Classification model      ");
            frmMain.Log($"*------------------------------------------------------------------------------------------------------------");
            frmMain.Log($"*       Average Accuracy:    {AccuracyAverage:0.###}  - Standard deviation: ({AccuraciesStdDeviation:#.###})  - Confidence Interval 95%: ({AccuraciesConfidenceInterval95:#.###})");
            frmMain.Log($"*************************************************************************************************************");
        }

        /// <summary>
        /// Sample standard deviation with an n−1 divisor. Example: 0.8 and 0.9 have mean 0.85 and
        /// squared differences summing to 0.005; dividing by 1 gives √0.005 ≈ 0.0707. One value
        /// gives 0/0, which is NaN, and an empty sequence makes Average throw
        /// InvalidOperationException.
        /// </summary>
        public static double CalculateStandardDeviation(IEnumerable<double> values)
        {
            double average = values.Average();
            double sumOfSquaresOfDifferences = values.Select(val => (val - average) * (val - average)).Sum();
            return Math.Sqrt(sumOfSquaresOfDifferences / (values.Count() - 1));
        }

        /// <summary>
        /// Computes 1.96 × standard deviation ÷ √(n−1). With five folds and a deviation of 0.02,
        /// that is 1.96 × 0.02 ÷ 2 = 0.0196. A single value yields NaN.
        /// </summary>
        public static double CalculateConfidenceInterval95(IEnumerable<double> values)
        {
            return 1.96 * CalculateStandardDeviation(values) / Math.Sqrt((values.Count() - 1));
        }

        /// <summary>
        /// Returns null without training if model.csv or testing.csv is missing, and has no catch.
        /// AutoML searches only on the training view, and testing.csv only scores the chosen run.
        /// The method writes BestModelMetrics.json, which ContinueLearn reads later, then the model
        /// zip, and returns the fitted model.
        /// </summary>
        public static ITransformer BuildTrainEvaluateAndSaveModel(string sModelPath = "C:\\CyneTra", uint nTrainTime=60)
        {
           
            frmMain.Log("Training data: " + sModelPath + "\\" + TRAIN_DATA_FILE);
            frmMain.Log("Test data: " + sModelPath + "\\" + TEST_DATA_FILE);

            // Check if the file exists
            if (!File.Exists(sModelPath + "\\" + TRAIN_DATA_FILE))
            {
                frmMain.Log("Training data doesn't exist.");
                return null;
            }
            // Check if the file exists
            if (!File.Exists(sModelPath + "\\" + TEST_DATA_FILE))
            {
                frmMain.Log("Test data doesn't exist.");
                return null;
            }
            var context = new MLContext();

            // Load data
            IDataView trainDataView = context.Data.LoadFromTextFile<ModelInput>(
                                            path: sModelPath+ "\\" +TRAIN_DATA_FILE,
                                            hasHeader: true,
                                            separatorChar: ',',
                                            allowQuoting: true,
                                            allowSparse: false);
            var testDataView = context.Data.LoadFromTextFile<ModelInput>(
                                path: sModelPath + "\\" + TEST_DATA_FILE,
                                hasHeader: true,
                                separatorChar: ',',
                                allowQuoting: true,
                                allowSparse: false);

            ConsoleHelper.ShowDataViewInConsole(context, trainDataView);

            // STEP 2: Run AutoML binary classification experiment
            frmMain.Log(" =============== Running AutoML experiment ===============");
            frmMain.Log($"Running AutoML binary classification experiment for {nTrainTime} seconds...");
            // The experiment stops starting new runs once nTrainTime seconds are used up, and each
            // finished run is reported to BinaryExperimentProgressHandler.
            var expResult = context.Auto()
                .CreateBinaryClassificationExperiment(nTrainTime)
                .Execute(
                trainDataView,
                progressHandler: new BinaryExperimentProgressHandler());

            // Print top models found by AutoML
            frmMain.Log("");
            PrintTopModels(expResult);

            // STEP 3: Evaluate test data with trained model
            frmMain.Log("=============== Evaluating model's accuracy with test data ===============");
            RunDetail<BinaryClassificationMetrics> bestRun = expResult.BestRun;
            ITransformer trainedModel = bestRun.Model;
            var predictions = trainedModel.Transform(testDataView);
            // The non-calibrated evaluation reads only Label and Score, so it does not depend on
            // the best trainer giving a Probability column.
            var metrics = context.BinaryClassification.EvaluateNonCalibrated(predictions, labelColumnName: "Label", scoreColumnName: "Score");

            ConsoleHelper.PrintBinaryClassificationMetrics(bestRun.TrainerName, metrics);

            //save metrics to json file
            var best = new BestModel(bestRun.TrainerName, metrics);
            if (best != null)
            {
                var serializedResults = JsonSerializer.Serialize(best);
                // ReadBestModel later reads ModelName from this file, and BuildTrainingPipeline
                // compares it with LightGbmBinary and SdcaLogisticRegressionBinary to pick the
                // retraining algorithm.
                File.WriteAllText(sModelPath + "\\BestModelMetrics.json", serializedResults);
                frmMain.Log("The metrics of the best run has been saved to " + sModelPath + "\\BestModelMetrics.json");
            }


            // STEP 4: Save/persist the trained model to a .ZIP file
            context.Model.Save(trainedModel, trainDataView.Schema, sModelPath + "//" + MODEL_FILENAME);
            frmMain.Log("The model is saved to " + sModelPath + "//" + MODEL_FILENAME);
            return trainedModel;
        }

        /// <summary>
        /// Prints a console table of up to three runs ranked by validation accuracy, skipping runs
        /// with no metrics or NaN accuracy. topRuns is a deferred query, so each Count() and
        /// ElementAt() in the loop runs the filter and sort again over all runs. Example: ten runs
        /// with two NaN show the best three of eight, numbered 1 to 3.
        /// </summary>
        private static void PrintTopModels(ExperimentResult<BinaryClassificationMetrics> experimentResult)
        {
            IEnumerable<RunDetail<BinaryClassificationMetrics>> topRuns = experimentResult.RunDetails
                .Where(r => r.ValidationMetrics != null && !double.IsNaN(r.ValidationMetrics.Accuracy))
                .OrderByDescending(r => r.ValidationMetrics.Accuracy)
                .Take(3);

            Console.WriteLine("Top models ranked by accuracy --");
            ConsoleHelper.PrintBinaryClassificationMetricsHeader();
            for (var i = 0; i < topRuns.Count(); i++)
            {
                var run = topRuns.ElementAt(i);
                ConsoleHelper.PrintIterationMetrics(i + 1, run.TrainerName, run.ValidationMetrics, run.RuntimeInSeconds);
            }
        }
        
        /// <summary>
        /// Fits the multiclass pipeline from BuildPipeline, not BuildTrainingPipeline, on
        /// trainData. The fitted chain is returned without being evaluated or saved.
        /// </summary>
        public static ITransformer RetrainPipeline(MLContext context, IDataView trainData)
        {
            var pipeline = BuildPipeline(context);
            return pipeline.Fit(trainData);
        }

         /// <summary>
         /// This pipeline differs from the one in BuildTrainingPipeline. It also feeds InstallYear
         /// and the featurized AssetId and ID text into Features, and trains a one-versus-all FastForest
         /// multiclass model.
         /// </summary>
         public static IEstimator<ITransformer> BuildPipeline(MLContext mlContext)
        {
            // Data process configuration with pipeline data transformations 
            var pipeline = mlContext.Transforms.Categorical.OneHotEncoding(new[] {
                                                                  new InputOutputColumnPair("Feature21", "Feature21")
                                                                , new InputOutputColumnPair("Feature22", "Feature22")
                                                                , new InputOutputColumnPair("Feature23", "Feature23")
                                                                , new InputOutputColumnPair("Feature24", "Feature24")
                                                                , new InputOutputColumnPair("Feature25", "Feature25")
                                                                , new InputOutputColumnPair("Feature26", "Feature26")
                                                                , new InputOutputColumnPair("Feature27", "Feature27")
                                                                , new InputOutputColumnPair("Feature28", "Feature28")
                                                                , new InputOutputColumnPair("Feature29", "Feature29")
                                                                , new InputOutputColumnPair("Feature30", "Feature30")
                                                                , new InputOutputColumnPair("Feature31", "Feature31")
                                                                , new InputOutputColumnPair("Feature32", "Feature32")
                                                                , new InputOutputColumnPair("Feature33", "Feature33")
                                                                , new InputOutputColumnPair("Feature34", "Feature34")
                                                                , new InputOutputColumnPair("Feature35", "Feature35")
                                                                , new InputOutputColumnPair("Feature36", "Feature36")
                                                                , new InputOutputColumnPair("Feature37", "Feature37")
                                                                , new InputOutputColumnPair("Feature38", "Feature38")
                                                                , new InputOutputColumnPair("Feature39", "Feature39")
                                                                , new InputOutputColumnPair("Feature40", "Feature40")
                              })
                                    .Append(mlContext.Transforms.ReplaceMissingValues(new[] {
                                          new InputOutputColumnPair("InstallYear", "InstallYear")
                                        , new InputOutputColumnPair("AssetAge", "AssetAge")
                                        , new InputOutputColumnPair("Feature1", "Feature1")
                                        , new InputOutputColumnPair("Feature2", "Feature2")
                                        , new InputOutputColumnPair("Feature3", "Feature3")
                                        , new InputOutputColumnPair("Feature4", "Feature4")
                                        , new InputOutputColumnPair("Feature5", "Feature5")
                                        , new InputOutputColumnPair("Feature6", "Feature6")
                                        , new InputOutputColumnPair("Feature7", "Feature7")
                                        , new InputOutputColumnPair("Feature8", "Feature8")
                                        , new InputOutputColumnPair("Feature9", "Feature9")
                                        , new InputOutputColumnPair("Feature10", "Feature10")
                                        , new InputOutputColumnPair("Feature11", "Feature11")
                                        , new InputOutputColumnPair("Feature12", "Feature12")
                                        , new InputOutputColumnPair("Feature13", "Feature13")
                                        , new InputOutputColumnPair("Feature14", "Feature14")
                                        , new InputOutputColumnPair("Feature15", "Feature15")
                                        , new InputOutputColumnPair("Feature16", "Feature16")
                                        , new InputOutputColumnPair("Feature17", "Feature17")
                                        , new InputOutputColumnPair("Feature18", "Feature18")
                                        , new InputOutputColumnPair("Feature19", "Feature19")
                                        , new InputOutputColumnPair("Feature20", "Feature20")
                            }))
                                    .Append(mlContext.Transforms.Text.FeaturizeText("AssetId", "AssetId"))
                                    .Append(mlContext.Transforms.Text.FeaturizeText("ID", "ID"))
                                    .Append(mlContext.Transforms.Concatenate("Features", "Feature21", "Feature22", "Feature23", "Feature24", "Feature25", "Feature26", "Feature27", "Feature28", "Feature29", "Feature30", "Feature31", "Feature32", "Feature33", "Feature34", "Feature35", "Feature36", "Feature37", "Feature38", "Feature39", "Feature40", "AssetId", "InstallYear", "AssetAge", "Feature1", "Feature2", "Feature3", "Feature4", "Feature5", "Feature6", "Feature7", "Feature8", "Feature9", "Feature10", "Feature11", "Feature12", "Feature13", "Feature14", "Feature15", "Feature16", "Feature17", "Feature18", "Feature19", "Feature20", "ID"))
                                    .Append(mlContext.Transforms.Conversion.MapValueToKey("Label","Label"))
                                    .Append(mlContext.MulticlassClassification.Trainers.OneVersusAll(mlContext.BinaryClassification.Trainers.FastForest(
                                         new Microsoft.ML.Trainers.FastTree.FastForestBinaryTrainer.Options
                                         {
                                             NumberOfTrees = 734,
                                             FeatureFraction = 0.9623909592628479,
                                             LabelColumnName = "Label",
                                             FeatureColumnName = "Features"
                                         })))
                                    .Append(mlContext.Transforms.Conversion.MapKeyToValue("PredictedLabel", "PredictedLabel"))
                                    ;
            // Returned unfit. Label is mapped to key values before the one-versus-all trainer and
            // PredictedLabel is mapped back afterwards, so callers see predictions in the original
            // label values.
            return pipeline;
        }

    }
}
