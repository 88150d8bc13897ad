/*
 * Drives each job of the ML tool end to end. A test fills a fresh folder with CSV data from
 * TestData, runs frmMain through Run with a model type and a tab, and then checks the files the
 * job left in the folder and the console text it logged. Later jobs read what earlier runs saved,
 * so several tests first run tab 0 on the same folder to produce the model zip and metrics before
 * they run tab 1 or 2. The captured log is passed as the failure message of most asserts, so a
 * failing test shows what the job printed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using TelraTec.Model;
using Xunit;

namespace CyneTra.AI.Tests
{
    /// <summary>
    /// Each job of the ML tool through frmMain's own work on CSV files the test writes. One class,
    /// so the jobs (which share frmMain's log and the console) run one after another.
    /// </summary>
    public class MLToolTests
    {
        /// <summary>
        /// Builds the model info with a TrainTime of 1 and captures all console output while
        /// frmMain initializes and runs, then returns the captured text. Init must return true
        /// before RunModel is called. Console.Out is restored in finally, so a run that throws does
        /// not leave later tests writing into this StringWriter.
        /// </summary>
        static string Run(MLModelType type, int tab, string folder)
        {
            var info = new MLModelInfo { ModelType = type, MLTab = tab, ModelLocation = folder, TrainTime = 1 };
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                var form = new frmMain(info);
                Assert.True(form.Init());
                form.RunModel();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        /// <summary>
        /// Reads a result file that a job wrote into the folder and returns its root element for
        /// property checks.
        /// </summary>
        static JsonElement ReadJson(string folder, string file) =>
            JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, file))).RootElement;

        [Fact]
        public void FailureAuto_SavesBestModelAndItsMetrics()
        {
            var folder = TestData.NewFolder();
            TestData.FailureTraining(folder);

            var log = Run(MLModelType.FailurePrediction, 0, folder);

            Assert.True(File.Exists(Path.Combine(folder, "FailPredictMLModel.zip")), log);
            var best = ReadJson(folder, "BestModelMetrics.json");
            // Only the suffix of the winning trainer's name is pinned, so any binary
            // classification trainer may be chosen.
            Assert.EndsWith("Binary", best.GetProperty("ModelName").GetString());
            // The training rows are labelled by age over 40 alone, so an accuracy above 0.9 is
            // expected.
            Assert.True(best.GetProperty("Accuracy").GetDouble() > 0.9, log);
        }

        [Fact]
        public void FailureContinue_RetrainsTheModelWithTheBestTrainer()
        {
            var folder = TestData.NewFolder();
            TestData.FailureTraining(folder);
            Run(MLModelType.FailurePrediction, 0, folder);
            var model = Path.Combine(folder, "FailPredictMLModel.zip");
            // The saved model is backdated by a day. A write time within the last hour, checked
            // after the second run, can then only come from that run rewriting the file.
            File.SetLastWriteTimeUtc(model, DateTime.UtcNow.AddDays(-1));

            var log = Run(MLModelType.FailurePrediction, 1, folder);

            Assert.Contains("Average Accuracy", log);
            Assert.True(File.GetLastWriteTimeUtc(model) > DateTime.UtcNow.AddHours(-1), log);
        }

        /// <summary>Continue on a model whose best trainer was SDCA retrains it in a bounded time.</summary>
        [Fact]
        public void FailureContinue_OnAnSdcaModel_Finishes()
        {
            var folder = TestData.NewFolder();
            TestData.FailureTraining(folder);
            Run(MLModelType.FailurePrediction, 0, folder);
            var best = Path.Combine(folder, "BestModelMetrics.json");
            // Overwriting the metrics file makes SDCA the recorded best trainer before tab 1 runs
            // on the same folder.
            File.WriteAllText(best, "{\"ModelName\":\"SdcaLogisticRegressionBinary\"}");

            string log = null;
            // The run happens on a background thread so that the join can time out. A hung run
            // fails the test after 300 s, and because the thread is a background thread it does
            // not keep the process alive.
            var run = new System.Threading.Thread(() => log = Run(MLModelType.FailurePrediction, 1, folder)) { IsBackground = true };
            run.Start();

            Assert.True(run.Join(TimeSpan.FromSeconds(300)), "Continue did not finish in 300 s.");
            Assert.Contains("Average Accuracy", log);
            Assert.Contains("The model is saved to", log);
        }

        [Fact]
        public void FailurePredict_WritesOneResultPerAssetWithYearlySteps()
        {
            var folder = TestData.NewFolder();
            TestData.FailureTraining(folder);
            Run(MLModelType.FailurePrediction, 0, folder);
            // The prediction file lists A2 before A1 and has A1 twice (ages 25 and 70). The check
            // on the results then shows that they come back once per asset and in asset-id order.
            TestData.FailurePrediction(folder, ("A2", 20), ("A1", 25), ("A1", 70), ("A3", 60));

            var log = Run(MLModelType.FailurePrediction, 2, folder);

            var results = ReadJson(folder, "ModelResult.json").EnumerateArray().ToList();
            Assert.Equal(new[] { "A1", "A2", "A3" }, results.Select(r => r.GetProperty(nameof(ModelResult.AssetId)).GetString()));
            // results[1] is A2, age 20. It is below the age of 40 at which the training rows start
            // failing, so its current prediction is false.
            var young = results[1];
            Assert.Equal(20, young.GetProperty(nameof(ModelResult.AssetAge)).GetSingle());
            Assert.False(young.GetProperty(nameof(ModelResult.Prediction)).GetBoolean());
            // Year 30 is age 50, past the failure age of the training data.
            Assert.True(young.GetProperty("Prediction30").GetBoolean(), log);
            // results[2] is A3, age 60, which is already past 40.
            Assert.True(results[2].GetProperty(nameof(ModelResult.Prediction)).GetBoolean());
        }

        /// <summary>
        /// The material and soil columns take three and two slots of the feature vector: each slot
        /// is named by its own column, so the age is still the age and every slot has its row.
        /// </summary>
        [Fact]
        public void FailurePfi_RanksTheAgeFirst()
        {
            var folder = TestData.NewFolder();
            TestData.FailureTraining(folder);

            var log = Run(MLModelType.FailurePrediction, 3, folder);

            // There is one row per feature-vector slot after the header. AssetAge plus Feature1 to
            // Feature20 give 21 slots, Feature21 gives 3, Feature22 gives 2 and Feature23 to
            // Feature40 give 18, for 44 rows. These rows carry 41 distinct names.
            var lines = File.ReadAllLines(Path.Combine(folder, "PFI.csv"));
            Assert.StartsWith("Feature, Model Weight", lines[0]);
            Assert.StartsWith("AssetAge,", lines[1]);
            var names = lines.Skip(1).Select(line => line.Split(',')[0]).ToList();
            Assert.Equal(3 + 2 + 18 + 21, names.Count);
            Assert.Equal(3, names.Count(name => name == "Feature21"));
            Assert.Equal(new[] { "AssetAge" }.Concat(Enumerable.Range(1, 40).Select(k => "Feature" + k)).OrderBy(n => n), names.Distinct().OrderBy(n => n));
        }

        [Fact]
        public void DemandAuto_ThenPredict_WritesDemandPerAsset()
        {
            var folder = TestData.NewFolder();
            TestData.DemandTraining(folder);
            var log = Run(MLModelType.DemandForcast, 0, folder);
            Assert.True(File.Exists(Path.Combine(folder, "DemandForecastMLModel.zip")), log);
            // Rows 401 to 403 come from the testing range (400 to 499), not from the 400 training
            // rows. DemandRow takes the asset id from i % 20, so they are M1, M2 and M3.
            TestData.DemandPrediction(folder, 401, 402, 403);

            log = Run(MLModelType.DemandForcast, 2, folder);

            var results = ReadJson(folder, "demand_forecast_modelresult.json").EnumerateArray().ToList();
            Assert.Equal(new[] { "M1", "M2", "M3" }, results.Select(r => r.GetProperty(nameof(DFModelResult.AssetId)).GetString()));
            for (int i = 0; i < 3; i++)
            {
                // Label echoes the input demand exactly, while the prediction only has to fall
                // within 40 of it. For row 401 the demand is 100 + 8 + 3×17 + 50 = 209, so the
                // prediction must lie between 169 and 249.
                Assert.Equal(TestData.Demand(401 + i), results[i].GetProperty(nameof(DFModelResult.Label)).GetSingle());
                Assert.InRange(results[i].GetProperty(nameof(DFModelResult.PredictedDemand)).GetSingle(), TestData.Demand(401 + i) - 40, TestData.Demand(401 + i) + 40);
            }
        }

        [Fact]
        public void DemandContinue_TrainsAndSavesTheModel()
        {
            var folder = TestData.NewFolder();
            TestData.DemandTraining(folder);

            // Tab 1 runs here on a folder that has no saved model from an earlier run, and it must
            // still write the model zip.
            var log = Run(MLModelType.DemandForcast, 1, folder);

            Assert.Contains("End of training process", log);
            Assert.True(File.Exists(Path.Combine(folder, "DemandForecastMLModel.zip")), log);
        }

        [Fact]
        public void AnomalyDetection_FindsTheSpike()
        {
            var folder = TestData.NewFolder();
            // The series has 200 hourly points with a +4 spike at index 150. That is well above
            // the sine amplitude of 1 and the noise of at most ±0.05.
            TestData.AnomalySeries(folder, spikeAt: 150);

            var log = Run(MLModelType.AnormalyDetection, 0, folder);

            Assert.True(File.Exists(Path.Combine(folder, "AnomalyDetectMLModel.zip")), log);
            var anomalies = ReadJson(folder, "anomaly_detection_modelresult.json").EnumerateArray().ToList();
            // The top-scoring anomaly must fall at Start plus 150 hours, and at most five points
            // may be flagged in all.
            var strongest = anomalies.OrderByDescending(a => a.GetProperty(nameof(ADModelResult.Score)).GetDouble()).First();
            Assert.Equal(TestData.Start.AddHours(150), strongest.GetProperty(nameof(ADModelResult.Time)).GetDateTime());
            Assert.True(anomalies.Count <= 5, log);
        }

        [Fact]
        public void TimeSeriesForecast_ContinuesTheTrend()
        {
            var folder = TestData.NewFolder();
            TestData.TrendSeries(folder, 100);

            // The values are 10 + 0.5t for t = 0 to 99, so the next five values (t = 100 to 104)
            // are 60, 60.5, 61, 61.5 and 62. Each forecast is checked within ±0.05 of these.
            var log = Run(MLModelType.TimeSeriesForcast, 0, folder);

            var forecast = ReadJson(folder, "timeseries_forecast_modelresult.json").EnumerateArray().Select(v => v.GetSingle()).ToList();
            Assert.Equal(5, forecast.Count);
            for (int i = 0; i < 5; i++)
                Assert.InRange(forecast[i], 60 + 0.5 * i - 0.05, 60 + 0.5 * i + 0.05);
        }

        [Fact]
        public void MissingTrainingData_IsLoggedAndNothingIsWritten()
        {
            var folder = TestData.NewFolder();

            // The folder is empty. The job must log the missing training data and leave no file
            // behind at all.
            var log = Run(MLModelType.FailurePrediction, 0, folder);

            Assert.Contains("Training data doesn't exist.", log);
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
