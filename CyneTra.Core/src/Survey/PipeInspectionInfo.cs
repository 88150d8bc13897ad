/*
 * Names a set of pipe inspections and holds a comment, the defect-code standard ID and revision,
 * and a SurveyImportSettings describing their source tables.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyneTra.Core.Survey
{
    public class PipeInspectionInfo
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public string DefectCodeStandardId { get; set; }
        public int DefectCodeStandardRevision { get; set; }
        public SurveyImportSettings ImportSettings { get; set; }
        public List<Inspection> Inspections { get; set; }
    }
}
