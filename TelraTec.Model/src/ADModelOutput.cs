/*
 * Holds a model's prediction as a fixed three-element double vector.
 */
using Microsoft.ML.Data;

namespace TelraTec.Model
{
    public class ADModelOutput
    {
        [VectorType(3)]
        public double[] Prediction { get; set; }
    }
}
