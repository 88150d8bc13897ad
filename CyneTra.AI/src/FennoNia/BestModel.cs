/*
 * Flat copy of one BinaryClassificationMetrics plus a trainer name, shaped for System.Text.Json:
 * public setters and a parameterless constructor allow deserialization. The class attribute lets
 * NaN and infinity values be written and read as named literals instead of failing serialization.
 */
using System.Text.Json.Serialization;
using Microsoft.ML.Data;

namespace FennoNia
{
    /// <summary>
    /// The trainer and test metrics of the best AutoML run, kept in BestModelMetrics.json;
    /// ContinueLearn reads ModelName back to pick its trainer.
    /// </summary>
    [JsonNumberHandling(JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    public class BestModel
    {
        public string ModelName { get; set; }
        public double Accuracy { get; set; }
        public double AreaUnderRocCurve { get; set; }
        public double AreaUnderPrecisionRecallCurve { get; set; }
        public double F1Score { get; set; }
        public double PositivePrecision { get; set; }
        public double PositiveRecall { get; set; }
        public double NegativePrecision { get; set; }
        public double NegativeRecall { get; set; }

        /// <summary>
        /// Needed for deserialization; the fields keep their defaults until the setters run.
        /// </summary>
        public BestModel() { }

        /// <summary>
        /// Copies each metric value once. A null metrics argument throws on the first read.
        /// </summary>
        public BestModel(string modelName, BinaryClassificationMetrics metrics)
        {
            ModelName = modelName;
            Accuracy = metrics.Accuracy;
            AreaUnderRocCurve = metrics.AreaUnderRocCurve;
            AreaUnderPrecisionRecallCurve = metrics.AreaUnderPrecisionRecallCurve;
            F1Score = metrics.F1Score;
            PositivePrecision = metrics.PositivePrecision;
            PositiveRecall = metrics.PositiveRecall;
            NegativePrecision = metrics.NegativePrecision;
            NegativeRecall = metrics.NegativeRecall;
        }
    }
}
