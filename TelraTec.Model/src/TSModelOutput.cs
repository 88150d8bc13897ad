/*
 * Holds forecast values as a float array sized by the model.
 */
using Microsoft.ML.Data;
using System.ComponentModel.DataAnnotations;

namespace TelraTec.Model
{
    public class TSModelOutput
    {
        public float[] Forecast { get; set; }
    }
}
