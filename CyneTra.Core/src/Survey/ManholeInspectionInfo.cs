/*
 * Names a set of manhole inspections and holds a comment plus the ID and revision of the
 * defect-code standard that goes with them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyneTra.Core.Survey
{
    public class ManholeInspectionInfo
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public string DefectCodeStandardId { get; set; }
        public int DefectCodeStandardRevision { get; set; }
        public List<ManholeInspection> Inspections { get; set; }
    }
}
