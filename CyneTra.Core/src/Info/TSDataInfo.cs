/*
 * Holds one record keyed by a string ID, with twenty numbered float values that this class gives
 * no meaning to.
 */
using System.ComponentModel.DataAnnotations;


namespace CyneTra.Core.Info
{
    public class TSDataInfo
    {
        /// <summary>
        /// The DataAnnotations Key attribute marks ID as the record's key.
        /// </summary>
        [Key]
        public string ID { get; set; }
        /// <summary>
        /// Every FieldN is a float, so it is 0 until set and keeps about seven significant digits.
        /// For example, 1234567.89 is stored as 1234568.
        /// </summary>
        public float Field1 { get; set; }
        public float Field2 { get; set; }
        public float Field3 { get; set; }
        public float Field4 { get; set; }
        public float Field5 { get; set; }
        public float Field6 { get; set; }
        public float Field7 { get; set; }
        public float Field8 { get; set; }
        public float Field9 { get; set; }
        public float Field10 { get; set; }
        public float Field11 { get; set; }
        public float Field12 { get; set; }
        public float Field13 { get; set; }
        public float Field14 { get; set; }
        public float Field15 { get; set; }
        public float Field16 { get; set; }
        public float Field17 { get; set; }
        public float Field18 { get; set; }
        public float Field19 { get; set; }
        public float Field20 { get; set; }
    }
}
