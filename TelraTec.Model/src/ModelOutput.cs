/*
 * Maps PredictedLabel to Prediction, and matches Score and Probability by name.
 */
using Microsoft.ML.Data;

namespace TelraTec.Model
{
    public class ModelOutput
    {
        [ColumnName("PredictedLabel")]
        public bool Prediction { get; set; }
        public float Score { get; set; }

        public float Probability;
    }
}
