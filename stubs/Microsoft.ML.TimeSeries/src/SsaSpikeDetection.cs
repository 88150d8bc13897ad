// Stand-in for the SSA spike detector of Microsoft.ML.TimeSeries (not served): DetectSpikeBySsa,
// written plainly. The fitted model is a chain of ML.NET's own saveable transforms (custom
// mappings, a value mapping that carries the fitted parameters, column copies and drop), so
// MLContext.Model.Save and Load keep working on it.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ML.Data;

namespace Microsoft.ML.Transforms.TimeSeries
{
    /// <summary>
    /// Fits an SSA model (window seasonalityWindowSize) on the first trainingWindowSize points; each
    /// point is then predicted from the points before it, the raw score is the prediction error, and
    /// its p-value comes from the last pvalueHistoryLength scores. The output vector holds alert
    /// (1 when the p-value is below 1 - confidence/100), raw score and p-value.
    /// </summary>
    public sealed class SsaSpikeEstimator
    {
        internal const string KeyColumn = "__SsaKey", ValueColumn = "__SsaValue", ParamsColumn = "__SsaParams", OutColumn = "__SsaOut";
        readonly string _output, _input;
        readonly double _confidence;
        readonly int _pvalueHistoryLength, _trainingWindowSize, _seasonalityWindowSize;

        internal SsaSpikeEstimator(string output, string input, double confidence, int pvalueHistoryLength, int trainingWindowSize, int seasonalityWindowSize)
        {
            _output = output; _input = input; _confidence = confidence;
            _pvalueHistoryLength = pvalueHistoryLength; _trainingWindowSize = trainingWindowSize; _seasonalityWindowSize = seasonalityWindowSize;
        }

        public ITransformer Fit(IDataView input)
        {
            var series = input.GetColumn<float>(_input).Take(_trainingWindowSize).Select(v => (double)v).ToList();
            var recurrence = Ssa.FitRecurrence(series, _seasonalityWindowSize);
            var parameters = new[] { (float)_confidence, _pvalueHistoryLength }.Concat(recurrence.Select(r => (float)r)).ToArray();

            var ml = new MLContext();
            var pipeline = ml.Transforms.CopyColumns(ValueColumn, _input)
                .Append(ml.Transforms.CustomMapping<SpikeValueRow, SpikeKeyRow>(new SpikeKeyFactory().GetMapping(), SpikeKeyFactory.ContractName))
                .Append(ml.Transforms.Conversion.MapValue(ParamsColumn, new[] { new KeyValuePair<float, float[]>(0, parameters) }, KeyColumn))
                .Append(ml.Transforms.StatefulCustomMapping<SpikeRow, SpikeOutputRow, SpikeState>(SpikeFactory.Map, SpikeFactory.Init, SpikeFactory.ContractName))
                .Append(ml.Transforms.CopyColumns(_output, OutColumn))
                .Append(ml.Transforms.DropColumns(KeyColumn, ValueColumn, ParamsColumn, OutColumn));
            return pipeline.Fit(input);
        }
    }

    public class SpikeValueRow
    {
        [ColumnName(SsaSpikeEstimator.ValueColumn)] public float Value { get; set; }
    }

    public class SpikeKeyRow
    {
        [ColumnName(SsaSpikeEstimator.KeyColumn)] public float Key { get; set; }
    }

    public class SpikeRow
    {
        [ColumnName(SsaSpikeEstimator.ValueColumn)] public float Value { get; set; }
        [ColumnName(SsaSpikeEstimator.ParamsColumn)] public float[] Parameters { get; set; }
    }

    public class SpikeOutputRow
    {
        [ColumnName(SsaSpikeEstimator.OutColumn), VectorType(3)] public double[] Prediction { get; set; }
    }

    public class SpikeState
    {
        public List<double> Values { get; } = new List<double>();
        public List<double> Scores { get; } = new List<double>();
    }

    [CustomMappingFactoryAttribute(ContractName)]
    public class SpikeKeyFactory : CustomMappingFactory<SpikeValueRow, SpikeKeyRow>
    {
        public const string ContractName = "SsaSpikeKey";
        public override Action<SpikeValueRow, SpikeKeyRow> GetMapping() => (input, output) => output.Key = 0;
    }

    [CustomMappingFactoryAttribute(ContractName)]
    public class SpikeFactory : StatefulCustomMappingFactory<SpikeRow, SpikeOutputRow, SpikeState>
    {
        public const string ContractName = "SsaSpike";
        public override Action<SpikeRow, SpikeOutputRow, SpikeState> GetMapping() => Map;
        public override Action<SpikeState> GetStateInitAction() => Init;

        internal static void Init(SpikeState state) { state.Values.Clear(); state.Scores.Clear(); }

        internal static void Map(SpikeRow input, SpikeOutputRow output, SpikeState state)
        {
            double confidence = input.Parameters[0];
            int historyLength = (int)input.Parameters[1];
            var recurrence = input.Parameters.Skip(2).Select(v => (double)v).ToArray();

            double alert = 0, score = 0, pValue = 0.5;
            if (state.Values.Count >= recurrence.Length)
            {
                score = input.Value - Ssa.Next(state.Values, recurrence);
                var history = state.Scores.Skip(Math.Max(0, state.Scores.Count - historyLength)).ToList();
                if (history.Count > 1)
                {
                    double mean = history.Average();
                    double sd = Math.Sqrt(history.Sum(h => (h - mean) * (h - mean)) / (history.Count - 1));
                    // Two-sided tail probability of the score under a normal fit of the history.
                    pValue = sd > 0 ? Erfc(Math.Abs(score - mean) / (sd * Math.Sqrt(2))) : (score == mean ? 0.5 : 0);
                    alert = pValue < 1 - confidence / 100 ? 1 : 0;
                }
                state.Scores.Add(score);
            }
            state.Values.Add(input.Value);
            output.Prediction = new[] { alert, score, pValue };
        }

        // Complementary error function (Numerical Recipes' Chebyshev fit, relative error < 1.2e-7).
        static double Erfc(double x)
        {
            double t = 1 / (1 + 0.5 * Math.Abs(x));
            double y = t * Math.Exp(-x * x - 1.26551223 + t * (1.00002368 + t * (0.37409196 + t * (0.09678418 + t * (-0.18628806
                + t * (0.27886807 + t * (-1.13520398 + t * (1.48851587 + t * (-0.82215223 + t * 0.17087277)))))))));
            return x >= 0 ? y : 2 - y;
        }
    }
}
