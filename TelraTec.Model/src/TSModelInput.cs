/*
 * Timestamp and float value loaded from text columns zero and one.
 */
using Microsoft.ML.Data;
using System;

namespace TelraTec.Model
{
    public class TSModelInput
    {
        [LoadColumn(0)]
        public DateTime Datetime { get; set; }

        [LoadColumn(1)]
        public float TSValue { get; set; }
    }
}
