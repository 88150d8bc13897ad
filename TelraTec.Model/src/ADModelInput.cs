/*
 * Row shape that loads a name, a timestamp and a float value from text columns zero to two.
 */
using Microsoft.ML.Data;
using System;

namespace TelraTec.Model
{
    public class ADModelInput
    {
        [LoadColumn(0)]
        public string name { get; set; }

        [LoadColumn(1)]
        public DateTime time { get; set; }

        [LoadColumn(2)]
        public float ConsumptionDiffNormalized { get; set; }
    }
}
