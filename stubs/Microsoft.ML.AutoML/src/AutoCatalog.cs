// Stand-in for Microsoft.ML.AutoML (not served): Auto(), the binary-classification and regression
// experiments and their results, with the members the callers use. An experiment featurizes the
// columns, then trains a few of the served ML.NET trainers in turn on 80% of the data while the
// time budget lasts, scores each on the other 20% and picks the best by the metric (accuracy,
// R-squared), reporting every run to the progress handler.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.ML.Data;

namespace Microsoft.ML.AutoML
{
    public static class AutoMLExtensions
    {
        public static AutoCatalog Auto(this MLContext mlContext) => new AutoCatalog(mlContext);
    }

    public sealed class AutoCatalog
    {
        readonly MLContext _context;

        internal AutoCatalog(MLContext context) => _context = context;

        public BinaryClassificationExperiment CreateBinaryClassificationExperiment(uint maxExperimentTimeInSeconds)
            => new BinaryClassificationExperiment(_context, maxExperimentTimeInSeconds);

        public RegressionExperiment CreateRegressionExperiment(uint maxExperimentTimeInSeconds)
            => new RegressionExperiment(_context, maxExperimentTimeInSeconds);
    }

    public sealed class RunDetail<TMetrics>
    {
        public string TrainerName { get; internal set; }
        public double RuntimeInSeconds { get; internal set; }
        public ITransformer Model { get; internal set; }
        public TMetrics ValidationMetrics { get; internal set; }
        public Exception Exception { get; internal set; }
    }

    public sealed class ExperimentResult<TMetrics>
    {
        public IEnumerable<RunDetail<TMetrics>> RunDetails { get; internal set; }
        public RunDetail<TMetrics> BestRun { get; internal set; }
    }

    public abstract class ExperimentBase<TMetrics> where TMetrics : class
    {
        protected readonly MLContext Context;
        readonly uint _maxSeconds;

        private protected ExperimentBase(MLContext context, uint maxExperimentTimeInSeconds)
        {
            Context = context;
            _maxSeconds = maxExperimentTimeInSeconds;
        }

        private protected abstract IEnumerable<(string Name, Func<string, IEstimator<ITransformer>> Trainer, bool Normalize)> Candidates();
        private protected abstract TMetrics Evaluate(IDataView scored, string labelColumnName);
        private protected abstract double Metric(TMetrics metrics);

        public ExperimentResult<TMetrics> Execute(IDataView trainData, string labelColumnName = "Label", IProgress<RunDetail<TMetrics>> progressHandler = null)
        {
            // There is one fixed 80/20 split with seed 0, and each trainer below runs once with
            // its default settings; AutoML itself sweeps hyperparameters and may try a trainer
            // many times.
            var split = Context.Data.TrainTestSplit(trainData, testFraction: 0.2, seed: 0);
            var featurizer = Featurize(trainData, labelColumnName);
            var runs = new List<RunDetail<TMetrics>>();
            var clock = Stopwatch.StartNew();
            foreach (var candidate in Candidates())
            {
                // The budget is checked between runs; the first run always takes place.
                if (runs.Count > 0 && clock.Elapsed.TotalSeconds >= _maxSeconds) break;
                var run = new RunDetail<TMetrics> { TrainerName = candidate.Name };
                var started = clock.Elapsed.TotalSeconds;
                try
                {
                    var pipeline = featurizer;
                    if (candidate.Normalize)
                        pipeline = pipeline.Append(Context.Transforms.NormalizeMinMax("Features"));
                    run.Model = pipeline.Append(candidate.Trainer(labelColumnName)).Fit(split.TrainSet);
                    run.ValidationMetrics = Evaluate(run.Model.Transform(split.TestSet), labelColumnName);
                }
                catch (Exception ex)
                {
                    run.Exception = ex;
                }
                run.RuntimeInSeconds = clock.Elapsed.TotalSeconds - started;
                runs.Add(run);
                progressHandler?.Report(run);
            }
            var best = runs.Where(r => r.ValidationMetrics != null && !double.IsNaN(Metric(r.ValidationMetrics)))
                .OrderByDescending(r => Metric(r.ValidationMetrics)).FirstOrDefault();
            if (best == null)
                throw new InvalidOperationException("All runs of the experiment failed.", runs.FirstOrDefault()?.Exception);
            return new ExperimentResult<TMetrics> { RunDetails = runs, BestRun = best };
        }

        /// <summary>
        /// Numeric columns have missing values replaced; text columns are one-hot encoded, except
        /// those that are constant or unique on every row (identifiers); the rest are left out.
        /// </summary>
        IEstimator<ITransformer> Featurize(IDataView data, string labelColumnName)
        {
            IEstimator<ITransformer> pipeline = new EstimatorChain<ITransformer>();
            var features = new List<string>();
            // Only text and Single columns can become features, and other types, Boolean among
            // them, are left out; AutoML's column inference would featurize those as well.
            foreach (var column in data.Schema.Where(c => !c.IsHidden && c.Name != labelColumnName))
            {
                if (column.Type is TextDataViewType)
                {
                    var values = data.GetColumn<string>(column.Name).ToList();
                    int distinct = values.Distinct().Count();
                    if (distinct <= 1 || distinct == values.Count) continue;
                    pipeline = pipeline.Append(Context.Transforms.Categorical.OneHotEncoding(column.Name, column.Name));
                }
                else if (column.Type == NumberDataViewType.Single)
                    pipeline = pipeline.Append(Context.Transforms.ReplaceMissingValues(column.Name, column.Name));
                else
                    continue;
                features.Add(column.Name);
            }
            return pipeline.Append(Context.Transforms.Concatenate("Features", features.ToArray()));
        }
    }

    public sealed class BinaryClassificationExperiment : ExperimentBase<BinaryClassificationMetrics>
    {
        internal BinaryClassificationExperiment(MLContext context, uint maxExperimentTimeInSeconds) : base(context, maxExperimentTimeInSeconds) { }

        private protected override IEnumerable<(string, Func<string, IEstimator<ITransformer>>, bool)> Candidates()
        {
            var trainers = Context.BinaryClassification.Trainers;
            yield return ("FastTreeBinary", label => trainers.FastTree(labelColumnName: label), false);
            yield return ("LightGbmBinary", label => trainers.LightGbm(labelColumnName: label), false);
            yield return ("SdcaLogisticRegressionBinary", label => trainers.SdcaLogisticRegression(labelColumnName: label), true);
            yield return ("LbfgsLogisticRegressionBinary", label => trainers.LbfgsLogisticRegression(labelColumnName: label), true);
            yield return ("FastForestBinary", label => trainers.FastForest(labelColumnName: label), false);
        }

        private protected override BinaryClassificationMetrics Evaluate(IDataView scored, string labelColumnName)
            => Context.BinaryClassification.EvaluateNonCalibrated(scored, labelColumnName);

        private protected override double Metric(BinaryClassificationMetrics metrics) => metrics.Accuracy;
    }

    public sealed class RegressionExperiment : ExperimentBase<RegressionMetrics>
    {
        internal RegressionExperiment(MLContext context, uint maxExperimentTimeInSeconds) : base(context, maxExperimentTimeInSeconds) { }

        private protected override IEnumerable<(string, Func<string, IEstimator<ITransformer>>, bool)> Candidates()
        {
            var trainers = Context.Regression.Trainers;
            yield return ("FastTreeRegression", label => trainers.FastTree(labelColumnName: label), false);
            yield return ("LightGbmRegression", label => trainers.LightGbm(labelColumnName: label), false);
            yield return ("SdcaRegression", label => trainers.Sdca(labelColumnName: label), true);
            yield return ("FastForestRegression", label => trainers.FastForest(labelColumnName: label), false);
        }

        private protected override RegressionMetrics Evaluate(IDataView scored, string labelColumnName)
            => Context.Regression.Evaluate(scored, labelColumnName);

        private protected override double Metric(RegressionMetrics metrics) => metrics.RSquared;
    }
}
