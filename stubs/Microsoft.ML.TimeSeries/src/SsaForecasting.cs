// Stand-in for the SSA forecaster of Microsoft.ML.TimeSeries (not served): ForecastBySsa,
// CreateTimeSeriesEngine and the engine's Predict, with the members the callers use.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.TimeSeries;

namespace Microsoft.ML
{
    public static class TimeSeriesCatalog
    {
        /// <summary>
        /// Forecasts the input column by SSA. No confidence-bound columns are requested by the
        /// callers, so confidenceLevel only stands in the signature.
        /// </summary>
        public static SsaForecastingEstimator ForecastBySsa(this ForecastingCatalog catalog, string outputColumnName, string inputColumnName,
            int windowSize, int seriesLength, int trainSize, int horizon, float confidenceLevel = 0.95f)
            => new SsaForecastingEstimator(outputColumnName, inputColumnName, windowSize, seriesLength, trainSize, horizon);

        /// <summary>Detects spikes in the input column by SSA; see <see cref="SsaSpikeEstimator"/>.</summary>
        public static SsaSpikeEstimator DetectSpikeBySsa(this TransformsCatalog catalog, string outputColumnName, string inputColumnName,
            double confidence, int pvalueHistoryLength, int trainingWindowSize, int seasonalityWindowSize)
            => new SsaSpikeEstimator(outputColumnName, inputColumnName, confidence, pvalueHistoryLength, trainingWindowSize, seasonalityWindowSize);
    }
}

namespace Microsoft.ML.Transforms.TimeSeries
{
    public sealed class SsaForecastingEstimator
    {
        readonly string _output, _input;
        readonly int _windowSize, _seriesLength, _trainSize, _horizon;

        internal SsaForecastingEstimator(string output, string input, int windowSize, int seriesLength, int trainSize, int horizon)
        {
            _output = output; _input = input; _windowSize = windowSize; _seriesLength = seriesLength; _trainSize = trainSize; _horizon = horizon;
        }

        /// <summary>Trains on the first trainSize points of the input column.</summary>
        public SsaForecastingTransformer Fit(IDataView input)
        {
            var series = input.GetColumn<float>(_input).Take(_trainSize).Select(v => (double)v).ToList();
            var recurrence = Ssa.FitRecurrence(series, _windowSize);
            // The state kept for forecasting is the most recent part of the training series.
            var state = series.Skip(Math.Max(0, series.Count - Math.Max(_seriesLength, _windowSize))).ToList();
            return new SsaForecastingTransformer(_output, recurrence, state, _horizon);
        }
    }

    public sealed class SsaForecastingTransformer
    {
        internal readonly string OutputColumnName;
        internal readonly double[] Recurrence;
        internal readonly List<double> State;
        internal readonly int Horizon;

        internal SsaForecastingTransformer(string output, double[] recurrence, List<double> state, int horizon)
        {
            OutputColumnName = output; Recurrence = recurrence; State = state; Horizon = horizon;
        }
    }

    public static class TimeSeriesPredictionEngineExtensions
    {
        public static TimeSeriesPredictionEngine<TSrc, TDst> CreateTimeSeriesEngine<TSrc, TDst>(this SsaForecastingTransformer transformer, MLContext env)
            where TSrc : class
            where TDst : class, new()
            => new TimeSeriesPredictionEngine<TSrc, TDst>(transformer);
    }

    public sealed class TimeSeriesPredictionEngine<TSrc, TDst> where TSrc : class where TDst : class, new()
    {
        readonly SsaForecastingTransformer _model;

        internal TimeSeriesPredictionEngine(SsaForecastingTransformer model) => _model = model;

        /// <summary>Forecasts the horizon's steps past the end of the training series.</summary>
        public TDst Predict()
        {
            var values = new List<double>(_model.State);
            var forecast = new float[_model.Horizon];
            for (int i = 0; i < forecast.Length; i++)
            {
                double next = Ssa.Next(values, _model.Recurrence);
                values.Add(next);
                forecast[i] = (float)next;
            }
            var result = new TDst();
            typeof(TDst).GetProperty(_model.OutputColumnName).SetValue(result, forecast);
            return result;
        }
    }
}
