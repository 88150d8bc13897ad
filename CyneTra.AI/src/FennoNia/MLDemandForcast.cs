/*
 * Loads, trains, evaluates and applies ML.NET regression models that predict demand from CSV rows
 * of date, weather, land-use and custom columns. Batch prediction reads a CSV under a base folder,
 * scores one row per asset with a saved model zip and writes the results as JSON in the same
 * folder, while single predictions go through a lazily built engine for a separate model file.
 * There are three training routes: ContinueLearn cross-validates and fits a fixed FastTree
 * pipeline, BuildTrainEvaluateAndSaveModel lets AutoML choose a model within a time budget and
 * scores it on a test file, and RetrainPipeline fits a LightGbm pipeline on data the caller
 * supplies. With a rooted base folder, the first two both write DemandForecastMLModel.zip, the
 * file batch prediction loads, so each run replaces the model the next batch uses. Progress and
 * errors go to frmMain.Log, and averaged cross-validation metrics go to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.ML;
using Microsoft.ML.Data;

using TelraTec.Model;
using CyneTra.AI;
using Common;
using System.Reflection;
using Microsoft.ML.AutoML;
using System.Linq;
using System.Text.Json;
using FennoNia;

namespace FennoNia
{
	public class MLDemandForcast
	{
		/// <summary>
		/// Resolved once, at type initialization, against the process's current working directory,
		/// so changing the directory later does not move this path.
		/// </summary>
		private static string MLNetModelPath = Path.GetFullPath("MLDemandForcast.zip");
		/// <summary>
		/// Built on the first Predict call and then reused; the thread-safe Lazy ensures concurrent
		/// first calls still load the model only once.
		/// </summary>
		public static readonly Lazy<PredictionEngine<ModelInput, ModelOutput>> PredictEngine = new(() => CreatePredictEngine(), isThreadSafe: true);
		private static string TRAIN_DATA_FILE = "demand_forecast_model.csv";
		private static string TEST_DATA_FILE = "demand_forecast_testing.csv";
		private static string MODEL_FILEPATH = "DemandForecastMLModel.zip";
		private const string PREDICCT_DATA_FILE = "demand_forecast_prediction.csv";

		// Create MLContext to be shared across the model creation workflow objects 
		// Set a random seed for repeatable/deterministic results across multiple trainings.
		private static string LabelColumnName = "Label";
		/// <summary>
		/// Seeded so that repeated ContinueLearn runs split and train the same way; the other
		/// methods create their own unseeded contexts and do not share this one.
		/// </summary>
		private static MLContext mlContext = new MLContext(seed: 1);

		/// <summary>
		/// Every file name is joined to the base folder with a literal backslash, so the folder
		/// should be passed without a trailing separator.
		/// </summary>
		public static void BulkPredict(string sModelPath = @"C:\CyneTra")
		{
			try
			{
                frmMain.Log("Input data: " +  sModelPath + "\\" + PREDICCT_DATA_FILE);
                if (!File.Exists(sModelPath + "\\" + PREDICCT_DATA_FILE))
                {
                    frmMain.Log("Input data doesn't exist.");
                    return;
                }

                var mlContext = new MLContext();
				// Data Ingestion to make the iDataView to train
				frmMain.Log("Loading input data...");
				// Arguments are separator ',', hasHeader true, allowQuoting true, trimWhitespace
				// false and allowSparse false, so the first CSV line is skipped as column names
				// and quoted fields may contain commas.
				var inputs = mlContext.Data.LoadFromTextFile<DFModelInput>(sModelPath + "\\" + PREDICCT_DATA_FILE, ',', true, true, false, false);
                // Materializing the rows into a list lets the overload below sort and group them
                // in memory.
                List<DFModelInput> data = mlContext.Data.CreateEnumerable<DFModelInput>(inputs, false).ToList();

				// The explicit model path means the executable-folder fallback in the overload
				// below is not used from here.
				var sResult = BulkPredict(data, sModelPath + "\\DemandForecastMLModel.zip");
                if (sResult == null)
                    return;

				frmMain.Log("Saving predictions...");
				string sJson = JsonSerializer.Serialize(sResult);
				// WriteAllText overwrites any earlier result file, so each run keeps only its
				// latest predictions.
				File.WriteAllText(sModelPath + "\\demand_forecast_modelresult.json", sJson);

				frmMain.Log("Predition Result has been saved to " + sModelPath + "\\demand_forecast_modelresult.json");
			}
			catch (Exception ex)
			{
				// Any failure, such as a missing model zip or a row that does not match
				// DFModelInput, ends the run here with only the exception message logged, and the
				// method returns normally.
				frmMain.Log(ex.Message);
			}
			finally
			{ }
		}

		/// <summary>
		/// Scores the first row of each distinct AssetID and returns one DFModelResult per asset;
		/// an empty or blank model path falls back to MLDemandForcast.zip in the application's base
		/// directory.
		/// </summary>
		static List<DFModelResult> BulkPredict(List<DFModelInput> inputs, string sZipModelFile = "")
        {
			var mlContext = new MLContext();

			// Create prediction engine related to the loaded trained model
			frmMain.Log("Creating prediction engine...");
			var sMLinternalZip = sZipModelFile;
            if (String.IsNullOrWhiteSpace(sZipModelFile))
            {
                // Executing Directory
                sMLinternalZip = AppDomain.CurrentDomain.BaseDirectory + "MLDemandForcast.zip";
            }

            // Load throws if the zip is absent; the public BulkPredict catches and logs that.
            var loadedModel = mlContext.Model.Load(sMLinternalZip, out DataViewSchema modelInputSchema);
			var predEngine = mlContext.Model.CreatePredictionEngine<DFModelInput, DFModelOutput>(loadedModel);

			// Step 9.3: Run Predictions
			frmMain.Log("Predicting demands...");
            List<DFModelResult> results = new List<DFModelResult>();

			// OrderBy is a stable sort, so rows of the same asset keep their file order. Example:
			// rows B, A(first), A(second) become A(first), A(second), B; A(first) and B are scored
			// and A(second) is skipped.
			var lstInputs = inputs.OrderBy(x => x.AssetID);

            // Holds the asset of the previous scored row; since it starts empty, a row whose
            // AssetID is an empty string is skipped like a repeat.
            string assetid = ""; 
            foreach (var input in lstInputs)
			{
				// Works only because the list is sorted, which places all rows of one asset next
				// to each other.
				if (assetid == input.AssetID)
					continue;

                assetid = input.AssetID;
                DFModelOutput prediction = predEngine.Predict(input);
                DFModelResult result = new DFModelResult();
				// A fresh GUID per result means IDs differ between runs even for identical input.
				result.ID = Guid.NewGuid().ToString();
				result.AssetId = input.AssetID;
                // Copying the input's Label keeps the known value next to the prediction so the
                // two can be compared in the JSON.
                result.Label = input.Label;
                // Score is the regression output column of the loaded model.
                result.PredictedDemand = prediction.Score;
                results.Add(result);
            }

			return results;
		}

		/// <summary>
		/// Uses the ModelInput/ModelOutput types and the model at MLNetModelPath, not the
		/// DFModelInput model the batch path loads.
		/// </summary>
		public static ModelOutput Predict(ModelInput input)
		{
			var predEngine = PredictEngine.Value;
			return predEngine.Predict(input);
		}

		/// <summary>
		/// Called only by the Lazy initializer, so the model file is read at most once per process.
		/// </summary>
		private static PredictionEngine<ModelInput, ModelOutput> CreatePredictEngine()
		{
			var mlContext = new MLContext();
			var loadedModel = mlContext.Model.Load(MLNetModelPath, out var _);
			return mlContext.Model.CreatePredictionEngine<ModelInput, ModelOutput>(loadedModel);
		}

		#region ContinueLearn
		/// <summary>
		/// Trains the FastTree pipeline from BuildTrainingPipeline on the training CSV with no
		/// separate test file, logging cross-validation metrics first and then fitting on all rows.
		/// </summary>
		public static void ContinueLearn(string sModelPath = @"C:\CyneTra")
		{
			frmMain.Log("Training data: " + sModelPath + "\\" + TRAIN_DATA_FILE);
            if (!File.Exists(sModelPath + "\\" + TRAIN_DATA_FILE))
            {
                frmMain.Log("Training data doesn't exist.");
                return;
            }

			// Data Ingestion to make the iDataView to train
			var trainingDataView = mlContext.Data.LoadFromTextFile<DFModelInput>(sModelPath + "\\" + TRAIN_DATA_FILE, ',', true, true, false, false);

			// The pipeline is only a description; it is fitted once per fold in Evaluate and once
			// more in TrainModel.
			var trainingPipeline = BuildTrainingPipeline(mlContext);

			// Cross-validation runs before the final fit, so its five extra trainings add to the
			// total time, and its metrics appear before the model is saved.
			Evaluate(mlContext, trainingDataView, trainingPipeline);

			// Build and Train the model
			var mlModel = TrainModel(mlContext, trainingDataView, trainingPipeline);

			// Save the model for later comsumption from end-user apps
			SaveModel(mlContext, mlModel, sModelPath + "\\" + MODEL_FILEPATH, trainingDataView.Schema);
		}
		#endregion

        #region BuildTrainEvaluateAndSave
        /// <summary>
        /// Returns the best AutoML model after saving it, or null when either CSV is missing;
        /// nTrainTime is the experiment's time budget in seconds.
        /// </summary>
        public static ITransformer BuildTrainEvaluateAndSaveModel(string sModelPath = @"C:\CyneTra", uint nTrainTime = 60)
        {
            frmMain.Log("Training data: " + sModelPath + "\\" + TRAIN_DATA_FILE);
            frmMain.Log("Test data: " + sModelPath + "\\" + TEST_DATA_FILE);
            if (!File.Exists(sModelPath + "\\" + TRAIN_DATA_FILE))
            {
                frmMain.Log("Training data doesn't exist.");
                return null;
            }
            // Both files are required here, because the test file gives the metrics for a model
            // AutoML never trained on.
            if (!File.Exists(sModelPath + "\\" + TEST_DATA_FILE))
            {
                frmMain.Log("Test data doesn't exist.");
                return null;

            }

            // Create MLContext to be shared across the model creation workflow objects 
            var mlContext = new MLContext();

            // Data Ingestion to make the iDataView to train
            IDataView trainingDataView = mlContext.Data.LoadFromTextFile<DFModelInput>(sModelPath + "\\" + TRAIN_DATA_FILE, ',', true, false, false, false);

            // Unlike the loads in BulkPredict and ContinueLearn, quoting is off here (fourth
            // argument false), so a comma inside a quoted field splits the column.
            IDataView testDataView = mlContext.Data.LoadFromTextFile<DFModelInput>(sModelPath + "\\" + TEST_DATA_FILE, ',', true, false, false, false);

            ConsoleHelper.ShowDataViewInConsole(mlContext, trainingDataView);

            // docs: https://docs.microsoft.com/en-us/dotnet/machine-learning/automate-training-with-model-builder
            RegressionExperimentProgressHandler experimentProgressHandler = new RegressionExperimentProgressHandler();

            frmMain.Log("===== Training the model =====");
            frmMain.Log($"Running AutoML regression experiment for {nTrainTime} seconds...");
            // AutoML chooses the trainer and featurization itself, so BuildTrainingPipeline plays
            // no part in this route; only the label column name is fixed.
            ExperimentResult<RegressionMetrics> experimentResult = mlContext.Auto()
                    .CreateRegressionExperiment(nTrainTime)
                        .Execute(trainingDataView, labelColumnName: LabelColumnName, progressHandler: experimentProgressHandler);

            frmMain.Log("");
            PrintTopModels(experimentResult);

            // Validate 
            frmMain.Log("=== Evaluating model's accuracy with test data ==");
            // BestRun is the run AutoML ranked highest by its optimizing metric on its own
            // validation data.
            var runDetail = experimentResult.BestRun;
            var trainedModel = runDetail.Model;
            var testDataViewWithBestScore = trainedModel.Transform(testDataView);
            // "Score" is the column a regression model adds when it transforms rows, so these
            // metrics compare that column against Label for each test row.
            var testMetrics = mlContext.Regression.Evaluate(testDataViewWithBestScore, labelColumnName: LabelColumnName, scoreColumnName: "Score");
            ConsoleHelper.PrintRegressionMetrics(runDetail.TrainerName, testMetrics);

            // Save the trained model
            mlContext.Model.Save(trainedModel, trainingDataView.Schema, sModelPath + "\\" + MODEL_FILEPATH);
            // Unlike SaveModel, this path does not go through GetAbsolutePath, so a relative base
            // folder resolves against the working directory.
            frmMain.Log("The model is saved to " + sModelPath + "\\" + MODEL_FILEPATH);

            return trainedModel;
        }

        /// <summary>
        /// Prints metrics from top models.
        /// </summary>
        private static void PrintTopModels(ExperimentResult<RegressionMetrics> experimentResult)
        {
            // Get top few runs ranked by R-Squared metric
            var topRuns = experimentResult.RunDetails
                .Where(r => r.ValidationMetrics != null && !double.IsNaN(r.ValidationMetrics.RSquared))
                .OrderByDescending(r => r.ValidationMetrics.RSquared).Take(3);

            // topRuns is a lazy query, so each Count and ElementAt call in the loop re-runs the
            // filter and sort; with at most three items this stays small.
            frmMain.Log("Top models ranked by R-Squared --");
            ConsoleHelper.PrintRegressionMetricsHeader();
            // Runs with no validation metrics or a NaN R-squared are already filtered out, so
            // fewer than three rows may print; ranks start at 1.
            for (var i = 0; i < topRuns.Count(); i++)
            {
                var run = topRuns.ElementAt(i);
                ConsoleHelper.PrintIterationMetrics(i + 1, run.TrainerName, run.ValidationMetrics, run.RuntimeInSeconds);
            }
        }
        #endregion BuildTrainEvaluateAndSave


        //1. ADD DATA TRANSFORMS
        //The first step is to define a chain of estimators needed to transform data into a feature vector.
        public static IEstimator<ITransformer> BuildTrainingPipeline(MLContext mlContext)
        {
            // Data process configuration with pipeline data transformations 
            var dataProcessPipeline = mlContext.Transforms.Categorical.OneHotEncoding(new[] { new InputOutputColumnPair(@"dteday", @"dteday"), new InputOutputColumnPair(@"landuse", @"landuse"), new InputOutputColumnPair(@"custom2", @"custom2") })      
                                      .Append(mlContext.Transforms.Concatenate(@"Features", new[] { "dteday", "landuse", "custom2", @"season", @"yr", @"mnth", @"hr", @"holiday", @"weekday", @"workingday", @"weathersit", @"temp", @"atemp", @"hum", @"windspeed", @"population", @"custom1"}));


            // Choose the best performing trainer providing hyperparameters, as determined through experimentation and Model Builder
            var trainer = mlContext.Regression.Trainers.FastTree(new Microsoft.ML.Trainers.FastTree.FastTreeRegressionTrainer.Options()
            {
                NumberOfLeaves = 37,
                MinimumExampleCountPerLeaf = 50,
                NumberOfTrees = 500,
                LearningRate = 0.2705428898334503,
                Shrinkage = 0.4919772148132324,
                LabelColumnName = @"Label",
                FeatureColumnName = @"Features"
            });

            // Set the training algorithm 
            return dataProcessPipeline.Append(trainer);
        }

        // 2. TRAIN TEH MODEL
        public static ITransformer TrainModel(MLContext mlContext, IDataView trainingDataView, IEstimator<ITransformer> trainingPipeline)
        {
            // Fitting the whole pipeline, not only the trainer, yields a transformer that also
            // applies the one-hot encoding and concatenation, so it accepts raw input rows.
            frmMain.Log("===== Training  model =====");

            // Train the model fitting to the DataView
            var model = trainingPipeline.Fit(trainingDataView);

            frmMain.Log("===== End of training process =====");

            return model;
        }


        // 4. EVALUATE THE MODEL
        #region Evaluate
        private static void Evaluate(MLContext mlContext, IDataView trainingDataView, IEstimator<ITransformer> trainingPipeline)
        {
            // CrossValidate splits the data into five parts and trains five models, each on four
            // parts and scored on the fifth; for example, 1000 rows give folds of 800 training and
            // 200 scoring rows.
            frmMain.Log("== Cross-validating to get model's accuracy metrics ==");

            // Cross-Validate with single dataset (since we don't have two datasets, one for training and for evaluate)
            // in order to evaluate and get the model's accuracy metrics
            var crossValidationResults = mlContext.Regression.CrossValidate(trainingDataView, trainingPipeline, numberOfFolds: 5, labelColumnName: "Label");
            // The printed values are plain averages over the five folds, each fold weighted
            // equally.
            PrintRegressionFoldsAverageMetrics(crossValidationResults);
        }


        // 5. SAVE THE MODEL
        private static void SaveModel(MLContext mlContext, ITransformer mlModel, string modelRelativePath, DataViewSchema modelInputSchema)
        {
            frmMain.Log("===== Saving the model  =====");
            // GetAbsolutePath is applied twice, once for saving and once for the log line, and
            // yields the same path both times.
            mlContext.Model.Save(mlModel, modelInputSchema, GetAbsolutePath(modelRelativePath));
            frmMain.Log("The model is saved to " + GetAbsolutePath(modelRelativePath));
        }

        public static string GetAbsolutePath(string relativePath)
        {
            // The base is the folder of the assembly that holds Program. Path.Combine returns a
            // rooted second argument unchanged, so "C:\CyneTra\DemandForecastMLModel.zip" stays as
            // is, while "models\x.zip" lands under that folder.
            FileInfo _dataRoot = new FileInfo(typeof(Program).Assembly.Location);
            string assemblyFolderPath = _dataRoot.Directory.FullName;

            return Path.Combine(assemblyFolderPath, relativePath);
        }

        /// <summary>
        /// Writes to the console rather than frmMain.Log. The "#.##" format prints no leading zero
        /// and nothing for zero, so 0.5 shows as ".5" and 0 as an empty field, unlike "0.##".
        /// </summary>
        public static void PrintRegressionMetrics(RegressionMetrics metrics)
        {
            Console.WriteLine($"*************************************************");
            Console.WriteLine($"*       Metrics for Regression model      ");
            Console.WriteLine($"*------------------------------------------------");
            Console.WriteLine($"*       LossFn:        {metrics.LossFunction:0.##}");
            Console.WriteLine($"*       R2 Score:      {metrics.RSquared:0.##}");
            Console.WriteLine($"*       Absolute loss: {metrics.MeanAbsoluteError:#.##}");
            Console.WriteLine($"*       Squared loss:  {metrics.MeanSquaredError:#.##}");
            Console.WriteLine($"*       RMS loss:      {metrics.RootMeanSquaredError:#.##}");
            Console.WriteLine($"*************************************************");
        }

        /// <summary>
        /// Each Select is lazy and reads the fold results again when averaged; Average throws on an
        /// empty sequence, so at least one fold result is required.
        /// </summary>
        public static void PrintRegressionFoldsAverageMetrics(IEnumerable<TrainCatalogBase.CrossValidationResult<RegressionMetrics>> crossValidationResults)
        {
            var L1 = crossValidationResults.Select(r => r.Metrics.MeanAbsoluteError);
            var L2 = crossValidationResults.Select(r => r.Metrics.MeanSquaredError);
            var RMS = crossValidationResults.Select(r => r.Metrics.RootMeanSquaredError);
            var lossFunction = crossValidationResults.Select(r => r.Metrics.LossFunction);
            var R2 = crossValidationResults.Select(r => r.Metrics.RSquared);

            Console.WriteLine($"*************************************************************************************************************");
            Console.WriteLine($"*       Metrics for Regression model      ");
            Console.WriteLine($"*------------------------------------------------------------------------------------------------------------");
            Console.WriteLine($"*       Average L1 Loss:       {L1.Average():0.###} ");
            Console.WriteLine($"*       Average L2 Loss:       {L2.Average():0.###}  ");
            Console.WriteLine($"*       Average RMS:           {RMS.Average():0.###}  ");
            Console.WriteLine($"*       Average Loss Function: {lossFunction.Average():0.###}  ");
            Console.WriteLine($"*       Average R-squared:     {R2.Average():0.###}  ");
            Console.WriteLine($"*************************************************************************************************************");
        }
		#endregion Evaluate

		// 3. RETRAIN THE MODEL
		#region Retrain
		/// <summary>
		/// Retrains model using the pipeline generated as part of the training process. For more information on how to load data, see aka.ms/loaddata.
		/// </summary>
		public static ITransformer RetrainPipeline(MLContext context, IDataView trainData)
		{
			// BuildPipeline differs from BuildTrainingPipeline: it also one-hot encodes AssetID,
			// adds instant, replaces missing values in the numeric columns before concatenation
			// and trains LightGbm instead of FastTree; this method only fits, and neither
			// evaluates nor saves the result.
			var pipeline = BuildPipeline(context);
			return pipeline.Fit(trainData);
		}

		/// <summary>
		/// Retrain model using data in sample class. For more information on how to load data, see aka.ms/loaddata.
		/// </summary>
		public static IEstimator<ITransformer> BuildPipeline(MLContext mlContext)
		{
			// Data process configuration with pipeline data transformations 
			var dataProcessPipeline = mlContext.Transforms.Categorical.OneHotEncoding(new[] { new InputOutputColumnPair(@"AssetID", @"AssetID"), new InputOutputColumnPair(@"dteday", @"dteday"), new InputOutputColumnPair(@"landuse", @"landuse"), new InputOutputColumnPair(@"custom2", @"custom2") })
								   .Append(mlContext.Transforms.ReplaceMissingValues(new[] { new InputOutputColumnPair(@"instant", @"instant"), new InputOutputColumnPair(@"season", @"season"), new InputOutputColumnPair(@"yr", @"yr"), new InputOutputColumnPair(@"mnth", @"mnth"), new InputOutputColumnPair(@"hr", @"hr"), new InputOutputColumnPair(@"holiday", @"holiday"), new InputOutputColumnPair(@"weekday", @"weekday"), new InputOutputColumnPair(@"workingday", @"workingday"), new InputOutputColumnPair(@"weathersit", @"weathersit"), new InputOutputColumnPair(@"temp", @"temp"), new InputOutputColumnPair(@"atemp", @"atemp"), new InputOutputColumnPair(@"hum", @"hum"), new InputOutputColumnPair(@"windspeed", @"windspeed"), new InputOutputColumnPair(@"population", @"population"), new InputOutputColumnPair(@"custom1", @"custom1") }))
								   .Append(mlContext.Transforms.Concatenate(@"Features", new[] { "AssetID", "dteday", "landuse", "custom2", @"instant", @"season", @"yr", @"mnth", @"hr", @"holiday", @"weekday", @"workingday", @"weathersit", @"temp", @"atemp", @"hum", @"windspeed", @"population", @"custom1" }));

			// Choose the best performing trainer providing hyperparameters, as determined through experimentation and Model Builder
			var trainer = mlContext.Regression.Trainers.LightGbm(new Microsoft.ML.Trainers.LightGbm.LightGbmRegressionTrainer.Options()
			{
				NumberOfLeaves = 3528,
				MinimumExampleCountPerLeaf = 2,
				NumberOfIterations = 172,
				MaximumBinCountPerFeature = 125,
				LearningRate = 0.618161439895630F,
				LabelColumnName = @"Label",
				FeatureColumnName = @"Features",
				Booster = new Microsoft.ML.Trainers.LightGbm.GradientBooster.Options()
				{
					SubsampleFraction = 1,
					FeatureFraction = 1,
					L1Regularization = 3.10254349988881E-10,
					L2Regularization = 1007.9672241210938
				}
			});

			// Set the training algorithm 
			return dataProcessPipeline.Append(trainer);
		}
		#endregion Retrain
	}
}
