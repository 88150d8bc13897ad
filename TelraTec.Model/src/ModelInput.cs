/*
 * Input row schema for the model that ConsumeModel loads. LoadColumn binds each property to a
 * position in a delimited text file, and ColumnName binds it to a pipeline column of the same
 * name. Text positions run without gaps from 0 to 44. The first twenty numbered features are
 * floats and the last twenty are strings, so the saved model must see numeric and text columns in
 * exactly that arrangement. BulkPredict reads ID, AssetId, AssetAge and Label, and it also writes
 * AssetAge.
 */
using Microsoft.ML.Data;

namespace TelraTec.Model
{
    public class ModelInput
    {
        /// <summary>
        /// ID is a string column that BulkPredict copies into ModelResult.ID, the key of that
        /// record.
        /// </summary>
        [ColumnName("ID"), LoadColumn(0)]
        public string ID { get; set; }


        /// <summary>
        /// BulkPredict groups rows by this value and scores only one row per AssetId.
        /// </summary>
        [ColumnName("AssetId"), LoadColumn(1)]
        public string AssetId { get; set; }

        [ColumnName("InstallYear"), LoadColumn(2)]
        public float InstallYear { get; set; }

        /// <summary>
        /// Label is a bool, matching the boolean PredictedLabel in ModelOutput; renaming the column
        /// breaks the match with the saved model's input schema.
        /// </summary>
        [ColumnName("Label"), LoadColumn(3)]
        public bool Label { get; set; }

        /// <summary>
        /// BulkPredict increments this property in place ten times per scored row to forecast later
        /// ages, so after that call it no longer holds the loaded value.
        /// </summary>
        [ColumnName("AssetAge"), LoadColumn(4)]
        public float AssetAge { get; set; }

        [ColumnName("Feature1"), LoadColumn(5)]
        public float Feature1 { get; set; }

        [ColumnName("Feature2"), LoadColumn(6)]
        public float Feature2 { get; set; }

        [ColumnName("Feature3"), LoadColumn(7)]
        public float Feature3 { get; set; }

        [ColumnName("Feature4"), LoadColumn(8)]
        public float Feature4 { get; set; }

        [ColumnName("Feature5"), LoadColumn(9)]
        public float Feature5 { get; set; }

        [ColumnName("Feature6"), LoadColumn(10)]
        public float Feature6 { get; set; }

        [ColumnName("Feature7"), LoadColumn(11)]
        public float Feature7 { get; set; }

        [ColumnName("Feature8"), LoadColumn(12)]
        public float Feature8 { get; set; }

        [ColumnName("Feature9"), LoadColumn(13)]
        public float Feature9 { get; set; }

        [ColumnName("Feature10"), LoadColumn(14)]
        public float Feature10 { get; set; }

        [ColumnName("Feature11"), LoadColumn(15)]
        public float Feature11 { get; set; }

        [ColumnName("Feature12"), LoadColumn(16)]
        public float Feature12 { get; set; }

        [ColumnName("Feature13"), LoadColumn(17)]
        public float Feature13 { get; set; }

        [ColumnName("Feature14"), LoadColumn(18)]
        public float Feature14 { get; set; }

        [ColumnName("Feature15"), LoadColumn(19)]
        public float Feature15 { get; set; }

        [ColumnName("Feature16"), LoadColumn(20)]
        public float Feature16 { get; set; }

        [ColumnName("Feature17"), LoadColumn(21)]
        public float Feature17 { get; set; }

        [ColumnName("Feature18"), LoadColumn(22)]
        public float Feature18 { get; set; }

        [ColumnName("Feature19"), LoadColumn(23)]
        public float Feature19 { get; set; }

        [ColumnName("Feature20"), LoadColumn(24)]
        public float Feature20 { get; set; }

        /// <summary>
        /// From here on the features are strings; changing one to float would change the column
        /// type the saved model was trained on.
        /// </summary>
        [ColumnName("Feature21"), LoadColumn(25)]
        public string Feature21 { get; set; }

        [ColumnName("Feature22"), LoadColumn(26)]
        public string Feature22 { get; set; }

        [ColumnName("Feature23"), LoadColumn(27)]
        public string Feature23 { get; set; }

        [ColumnName("Feature24"), LoadColumn(28)]
        public string Feature24 { get; set; }

        [ColumnName("Feature25"), LoadColumn(29)]
        public string Feature25 { get; set; }
        [ColumnName("Feature26"), LoadColumn(30)]
        public string Feature26 { get; set; }

        [ColumnName("Feature27"), LoadColumn(31)]
        public string Feature27 { get; set; }

        [ColumnName("Feature28"), LoadColumn(32)]
        public string Feature28 { get; set; }

        [ColumnName("Feature29"), LoadColumn(33)]
        public string Feature29 { get; set; }

        [ColumnName("Feature30"), LoadColumn(34)]
        public string Feature30 { get; set; }

        [ColumnName("Feature31"), LoadColumn(35)]
        public string Feature31 { get; set; }

        [ColumnName("Feature32"), LoadColumn(36)]
        public string Feature32 { get; set; }

        [ColumnName("Feature33"), LoadColumn(37)]
        public string Feature33 { get; set; }

        [ColumnName("Feature34"), LoadColumn(38)]
        public string Feature34 { get; set; }

        [ColumnName("Feature35"), LoadColumn(39)]
        public string Feature35 { get; set; }

        [ColumnName("Feature36"), LoadColumn(40)]
        public string Feature36 { get; set; }

        [ColumnName("Feature37"), LoadColumn(41)]
        public string Feature37 { get; set; }

        [ColumnName("Feature38"), LoadColumn(42)]
        public string Feature38 { get; set; }

        [ColumnName("Feature39"), LoadColumn(43)]
        public string Feature39 { get; set; }

        [ColumnName("Feature40"), LoadColumn(44)]
        public string Feature40 { get; set; }
    }
}
