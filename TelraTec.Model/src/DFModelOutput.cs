/*
 * Receives the model's float Score column for each scored row.
 */
using Microsoft.ML.Data;

namespace TelraTec.Model
{
    public class DFModelOutput
    {
        public float Score { get; set; }
    }
}
