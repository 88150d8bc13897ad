/*
 * Holds one pipe connection recorded during a manhole inspection, linked to its inspection by
 * InspectionID. It is a plain data holder with no behaviour.
 */
namespace CyneTra.Core.Survey
{
    public class ManholeConnection
    {
        public long ConnectionID { get; set; }
        public long InspectionID { get; set; }
        public string SourceID { get; set; }    // uuid
        public long Pipe_Number { get; set; }
        /// <summary>
        /// Stored as a whole number, unlike ManholeCondition, which keeps its clock positions as
        /// doubles.
        /// </summary>
        public long Clock_Position { get; set; }
        public double Rim_To_Invert { get; set; }
        public string Direction { get; set; }
        public string Material { get; set; }
        public string Shape { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public string Pipe_Condition { get; set; }
        public string Pipe_Seal_Condition { get; set; }
        public string Pipe_Type { get; set; }
        public string Structure_ID { get; set; }
        public string Pipe_Comments { get; set; }
    }
}
