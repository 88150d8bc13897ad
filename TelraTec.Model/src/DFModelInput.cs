/*
 * Input row schema for a model with a float Label. LoadColumn binds each property to text
 * positions 0 to 19, and ColumnName gives the lower-case pipeline names the saved model expects.
 */
using Microsoft.ML.Data;

namespace TelraTec.Model
{
    public class DFModelInput
    {
        [ColumnName("instant")]
        [LoadColumn(0)]
        public float Instant { get; set; }

        /// <summary>
        /// AssetID, dteday, landuse and custom2 are strings while every other column is a float, so
        /// a pipeline must turn these four into numbers before training.
        /// </summary>
        [ColumnName("AssetID")]
        [LoadColumn(1)]
        public string AssetID { get; set; }

        [ColumnName("dteday")]
        [LoadColumn(2)]
        public string Dteday { get; set; }

        [ColumnName("season")]
        [LoadColumn(3)]
        public float Season { get; set; }
        
        [ColumnName("yr")]
        [LoadColumn(4)]
        public float Yr { get; set; }

        [ColumnName("mnth")]
        [LoadColumn(5)]
        public float Mnth { get; set; }

        [ColumnName("hr")]
        [LoadColumn(6)]
        public float Hr { get; set; }

        [ColumnName("holiday")]
        [LoadColumn(7)]
        public float Holiday { get; set; }

        [ColumnName("weekday")]
        [LoadColumn(8)]
        public float Weekday { get; set; }

        [ColumnName("workingday")]
        [LoadColumn(9)]
        public float Workingday { get; set; }

        [ColumnName("weathersit")]
        [LoadColumn(10)]
        public float Weathersit { get; set; }

        [ColumnName("temp")]
        [LoadColumn(11)]
        public float Temp { get; set; }

        [ColumnName("atemp")]
        [LoadColumn(12)]
        public float Atemp { get; set; }

        [ColumnName("hum")]
        [LoadColumn(13)]
        public float Hum { get; set; }

        [ColumnName("windspeed")]
        [LoadColumn(14)]
        public float Windspeed { get; set; }

        [ColumnName("landuse")]
        [LoadColumn(15)]
        public string Landuse { get; set; }

        [ColumnName("population")]
        [LoadColumn(16)]
        public float Population { get; set; }

        [ColumnName("custom1")]
        [LoadColumn(17)]
        public float Custom1 { get; set; }

        [ColumnName("custom2")]
        [LoadColumn(18)]
        public string Custom2 { get; set; }

        /// <summary>
        /// Named Label, the default target column for ML.NET trainers; its float type matches the
        /// float Score in DFModelOutput.
        /// </summary>
        [ColumnName("Label")]
        [LoadColumn(19)]
        public float Label { get; set; }


    }
}
