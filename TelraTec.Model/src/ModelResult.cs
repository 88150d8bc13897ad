/*
 * Flat result record that ConsumeModel.BulkPredict builds for one asset. It holds the key and
 * AssetId, the age the scoring started at, the known label, and the predicted label with its score
 * at that age. After these come numbered prediction and score pairs for later ages. Data
 * annotations shape how it is stored: ID is the key, AssetId is length-limited, and the pairs
 * numbered 11 to 30 are left out of the mapped table.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraTec.Model
{
    public class ModelResult
    {
        /// <summary>
        /// Copied from the input row's ID, so input IDs must be unique across assets for this key
        /// to hold.
        /// </summary>
        [Key]
        public string ID { get; set; }

        /// <summary>
        /// Caps AssetId at 64 characters for validation and the mapped column; BulkPredict copies
        /// it from the input as is.
        /// </summary>
        [StringLength(64)]
        public string AssetId { get; set; }
       
        /// <summary>
        /// Holds the age as read from the input, before BulkPredict steps it; for example, 4 here
        /// means Prediction10 was scored at age 14.
        /// </summary>
        public float AssetAge { get; set; }

        /// <summary>
        /// Label is copied from the input, and Prediction and Score are the model's output at
        /// AssetAge itself.
        /// </summary>
        public bool Label { get; set; }
        
        public bool Prediction { get; set; }

        public float Score { get; set; }

        public bool Failure1 { get; set; }
        public bool Failure2 { get; set; }
        public bool Failure3 { get; set; }
        public bool Failure4 { get; set; }
        public bool Failure5 { get; set; }

        /// <summary>
        /// PredictionN and ScoreN hold the model output at AssetAge plus N, with N from 1 to 10
        /// filled in order by BulkPredict.
        /// </summary>
        public bool Prediction1 { get; set; }

        /// <summary>
        /// Each score comes from ModelOutput.Score, the raw model output for the binary label, not
        /// its Probability field.
        /// </summary>
        public float Score1 { get; set; }

        public bool Prediction2 { get; set; }

        public float Score2 { get; set; }

        public bool Prediction3 { get; set; }

        public float Score3 { get; set; }

        public bool Prediction4 { get; set; }

        public float Score4 { get; set; }

        public bool Prediction5 { get; set; }

        public float Score5 { get; set; }

        public bool Prediction6 { get; set; }

        public float Score6 { get; set; }

        public bool Prediction7 { get; set; }

        public float Score7 { get; set; }

        public bool Prediction8 { get; set; }

        public float Score8 { get; set; }

        public bool Prediction9 { get; set; }

        public float Score9 { get; set; }

        public bool Prediction10 { get; set; }

        public float Score10 { get; set; }

        /// <summary>
        /// NotMapped keeps the pairs 11 to 30 out of the database mapping, so values set here are
        /// neither saved nor loaded with the record.
        /// </summary>
        [NotMapped]
        public bool Prediction11 { get; set; }

        [NotMapped]
        public float Score11 { get; set; }

        [NotMapped]
        public bool Prediction12 { get; set; }

        [NotMapped]
        public float Score12 { get; set; }

        [NotMapped]
        public bool Prediction13 { get; set; }

        [NotMapped]
        public float Score13 { get; set; }

        [NotMapped]
        public bool Prediction14 { get; set; }

        [NotMapped]
        public float Score14 { get; set; }

        [NotMapped]
        public bool Prediction15 { get; set; }

        [NotMapped]
        public float Score15 { get; set; }

        [NotMapped]
        public bool Prediction16 { get; set; }

        [NotMapped]
        public float Score16 { get; set; }

        [NotMapped]
        public bool Prediction17 { get; set; }

        [NotMapped]
        public float Score17 { get; set; }

        [NotMapped]
        public bool Prediction18 { get; set; }

        [NotMapped]
        public float Score18 { get; set; }

        [NotMapped]
        public bool Prediction19 { get; set; }

        [NotMapped]
        public float Score19 { get; set; }

        [NotMapped]
        public bool Prediction20 { get; set; }

        [NotMapped]
        public float Score20 { get; set; }

        [NotMapped]
        public bool Prediction21 { get; set; }

        [NotMapped]
        public float Score21 { get; set; }

        [NotMapped]
        public bool Prediction22 { get; set; }

        [NotMapped]
        public float Score22 { get; set; }

        [NotMapped]
        public bool Prediction23 { get; set; }

        [NotMapped]
        public float Score23 { get; set; }

        [NotMapped]
        public bool Prediction24 { get; set; }

        [NotMapped]
        public float Score24 { get; set; }

        [NotMapped]
        public bool Prediction25 { get; set; }

        [NotMapped]
        public float Score25 { get; set; }

        [NotMapped]
        public bool Prediction26 { get; set; }

        [NotMapped]
        public float Score26 { get; set; }

        [NotMapped]
        public bool Prediction27 { get; set; }

        [NotMapped]
        public float Score27 { get; set; }

        [NotMapped]
        public bool Prediction28 { get; set; }

        [NotMapped]
        public float Score28 { get; set; }

        [NotMapped]
        public bool Prediction29 { get; set; }

        [NotMapped]
        public float Score29 { get; set; }

        [NotMapped]
        public bool Prediction30 { get; set; }

        [NotMapped]
        public float Score30 { get; set; }

    }
}
