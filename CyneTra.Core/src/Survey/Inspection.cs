using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// Each INSPECTION record must have attributes for researching associated images and video file. Note that one INSPECTION can have many attributes to another table
    /// </summary>
    public class Inspection
    {
        #region A part
        /// <summary>
        /// a unique identifier, image & video assert will use this ID to be found
        /// </summary>
        [Key]
        [JsonIgnore]
        public virtual Guid UID { get; set; }

        /// <summary>
        /// 	This is known as the Sewer ID in Pipeline Pro. Every inspection has a unique ID number. Bigint. PRIMARY KEY. 
        /// </summary>
        public long InspectionID { get; set; }

        /// <summary>
        /// Source ID used for Convention and Projection table identify input xml/json file.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string SourceID { get; set; }

        /// <summary>
        ///     Surveyor name.
        /// </summary>
        public string Surveyed_By { get; set; }

        /// <summary>
        ///     Certificate number of the surveyorAlphanumeric.
        /// </summary>
        public string Certificate_Number { get; set; }

        /// <summary>
        ///     Entity that owns the sewer.Alphanumeric.
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        ///     Customer name.Alphanumeric.
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        ///     Name of the basin from which the inspection was done.Alphanumeric
        /// </summary>
        public string Drainage_Area { get; set; }

        /// <summary>
        ///     Purchase Order Number in case the inspection was done for a specific customer.
        /// </summary>
        public string PO_Number { get; set; }

        /// <summary>
        ///     Segment Reference for grouping pipes that belong to the same system. All of the sewers in a certain area or part
        ///     of a town might have the same segment reference.Alpanumeric.
        /// </summary>
        public string Pipe_Segment_Reference { get; set; }

        /// <summary>
        ///     Date of the inspection. Date/Long Date
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        ///     Time of the inspection. Time
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        ///     Street of the sewer inspection.
        /// </summary>
        public string Street { get; set; }

        /// <summary>
        ///     City of the sewer inspection.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        ///     Suberb or Town.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string District { get; set; }

        /// <summary>
        ///     Comments or other information related to the location of the inspection.
        /// </summary>
        public string Location_Details { get; set; }

        /// <summary>
        ///     Node ID (upstream) of the sewer. Alpanumeric. For Multiple Sewer functionality, we will use following naming convention to
        ///     make sure this is a Primary key of the table. {PipeID}+:{sUpstream_MH}
        ///     Example : “0002…0005+:MH2054”
        /// </summary>
        public string Upstream_MH { get; set; }

        /// <summary>
        ///     Distance from the rim to the invert of the node.
        /// </summary>
        public double Up_Rim_to_Invert { get; set; }

        /// <summary>
        ///     Distance from the ground surface to the invert of the node.
        /// </summary>
        public double Up_Grade_to_Invert { get; set; }

        /// <summary>
        ///     Distance from the rim to the groung surface at the node.
        /// </summary>
        public double Up_Rim_to_Grade { get; set; }

        /// <summary>
        ///     Node ID (downstream) of the sewer. Alpanumeric.
        /// </summary>
        public string Downstream_MH { get; set; }

        /// <summary>
        ///     Distance from the rim to the invert of the node.
        /// </summary>
        public double Down_Rim_to_Invert { get; set; }

        /// <summary>
        ///     Distance from the ground surface to the invert of the node.
        /// </summary>
        public double Down_Grade_to_Invert { get; set; }

        /// <summary>
        ///     Distance from the rim to the ground surface at the node.
        /// </summary>
        public double Down_Rim_to_Grade { get; set; }

        /// <summary>
        ///     Designation of the sewer (sanitary, storm, combined, etc).
        /// </summary>
        public string Sewer_Use { get; set; }

        /// <summary>
        ///     Direction of the survey (Upstream/Downstream).
        /// </summary>
        public string Direction { get; set; }

        /// <summary>
        ///     Flow control device in the sewer.
        /// </summary>
        public string Flow_Control { get; set; }
        #endregion

        #region B part
        /// <summary>
        ///     Height/diameter of the sewer in either inches or mm.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        ///     Width of the sewer in either inches or mm.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        ///     Cross-section profile of the sewer.
        /// </summary>
        public string Shape { get; set; }

        /// <summary>
        ///     Sewer material.
        /// </summary>
        public string Material { get; set; }

        /// <summary>
        ///     Method of rehabilitation. Usually Cast in Place Pipe (CIPP)
        /// </summary>
        public string Lining_Method { get; set; }

        /// <summary>
        ///     Lining Material
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Lining_Material { get; set; }

        /// <summary>
        ///     Length of sewer from the upstream node to the downstream node. By average it is 45-50 ft.
        /// </summary>
        public double Pipe_Joint_Length { get; set; }

        /// <summary>
        ///     Measured length of the sewer as read from the meter.
        /// </summary>
        public double Total_Length { get; set; }

        /// <summary>
        ///     If the survey terminated before reaching the end of the sewer, then it is the distance surveyed.
        /// </summary>
        public double Length_Surveyed { get; set; }

        /// <summary>
        ///     Year the sewer was constructed.
        /// </summary>
        public int Year_Laid { get; set; }

        /// <summary>
        ///     Year the sewer has been rehabilitated. This will default to the Year_laid.
        /// </summary>
        public int Year_Renewed { get; set; }

        /// <summary>
        ///     Tape number used for the survey. Alphanumeric.
        /// </summary>
        public string Media_Label { get; set; }

        /// <summary>
        ///     Main reason of the inspection is required.
        /// </summary>
        public string Purpose { get; set; }

        /// <summary>
        ///     Category note for Consequence of Failure in the sewer system.
        /// </summary>
        public string Sewer_Category { get; set; }

        /// <summary>
        ///     Indicates the sewer was cleaned before the inspection. (Yes, No)
        /// </summary>
        public string Pre_Cleaning { get; set; }

        /// <summary>
        ///     The date the sewer was cleaned (optional).
        /// </summary>
        public DateTime Date_Cleaned { get; set; }

        /// <summary>
        ///     Weather conditions during the survey (optional).
        /// </summary>
        public string Weather { get; set; }

        /// <summary>
        ///     Current temperature.
        /// </summary>
        public string Temperature { get; set; }

        /// <summary>
        ///     Code describing the location of the inspection (optional).
        /// </summary>
        public string Location_Code { get; set; }

        /// <summary>
        ///     Comments which may relate to the survery as a whole (optional).
        /// </summary>
        public string Additional_Info { get; set; }

        /// <summary>
        ///     Indicates whether the sewer was surveyed in a forward or reverse setup.
        /// </summary>
        public int Reverse_Setup { get; set; }

        /// <summary>
        ///     the sheet number of the pipe. Multiple Pipe ID sewer will use this field.
        /// </summary>
        public int Sheet_Number { get; set; }

        /// <summary>
        ///     Indicates whether the sewer inspection was recorded in imperial measurements or metric.
        /// </summary>
        public bool IsImperial { get; set; }

        /// <summary>
        ///     the pressure of the sewer pipe message
        /// </summary>
        public double PressureValue { get; set; }

        /// <summary>
        ///     An Alphanumeric work order number (may be referenced in BILLING file)
        /// </summary>
        public string WorkOrder { get; set; }

        /// <summary>
        ///     Project or Job name for tracking.
        /// </summary>
        public string Project { get; set; }

        /// <summary>
        ///     The northing value from the coordinate system identified (Coordinate_System) field.
        /// </summary>
        public string Northing { get; set; }

        /// <summary>
        ///     The easting value from the coordinate system identified (Coordinate_System) field.
        /// </summary>
        public string Easting { get; set; }

        /// <summary>
        ///     The elevation value from the coordinate system identified (Coordinate_System) field.
        /// </summary>
        public string Elevation { get; set; }

        /// <summary>
        ///     An Alphanumeric designation for the Northing/Easting/Elevation. Examples might include “NAD 1983 World Mercator” or “WGS 1984 Universal Transverse Mercator Zone 12 N”. Likely needs to be cross-walked to ArcGIS spatial references.
        /// </summary>
        public string Coordinate_System { get; set; }

        /// <summary>
        ///     An alphanumeric designation indicating the GPS accuracy. Likely needs to be cross-walked between different GPS scale.GPS_Accuracy
        /// </summary>
        public string GPS_Accuracy { get; set; }
        #endregion

        #region C part

        /// <summary>
        ///     Longitudinal Reference Point.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string LongitudinalRefPoint { get; set; }

        /// <summary>
        ///     The position of the scalebar('on' or 'above') in relation to the longitudinal center of the pipe.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Position { get; set; }

        /// <summary>
        ///     Needs definition but likely designates whether sewer is launch or receiving passage.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Method { get; set; }

        /// <summary>
        ///     The &amp;quot;native&amp;quot; coding system for the sewer inspection. NASSCO(NASSCO PACP 2018), PACP(NASSCO PACP 2015),
        ///     WRc(WRc MSCC)
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string OrigCoding { get; set; }

        /// <summary>
        ///     The &amp;quot;preferred&amp;quot; coding system for reporting.NASSCO(NASSCO PACP 2018), PACP(NASSCO PACP 2015),
        ///     WRc(WRc MSCC)
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Standard { get; set; }

        /// <summary>
        ///     The sewer's unit length. Double
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double PipeUnitLength { get; set; }

        /// <summary>
        ///     Reviewer of the sewer scoring assessment.  Alphanumeric
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Reviewer { get; set; }

        /// <summary>
        ///     Indicates the scoring of the sewer has been reviewed and accepted. UsUAL auto score passed review. Alphanumeric
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Status { get; set; }

        /// <summary>
        ///     Comments regarding the scoring of sewer. Alphanumeric
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Comments { get; set; }

        /// <summary>
        /// Pipe ID (upstream Node ID + “:” + Downstream Node ID). Alpanumeric. For Multiple Sewer functionality, we will use following naming convention to make sure this is a Primary key of the table. {sUpstream_MH}+:{sDownstream_MH}
        /// </summary>
        public string PipeID { get; set; }

        /// <summary>
        ///     The inspection's video name.
        /// </summary>
        public string VideoName { get; set; }

        /// <summary>
        ///     The inspection's video second name.
        /// </summary>
        public string VideoName2 { get; set; }

        /// <summary>
        ///     Video's location.
        /// </summary>
        public string VideoLocation { get; set; }

        /// <summary>
        ///     the video ref name
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string VideoRef { get; set; }

        /// <summary>
        ///     video format mpeg, mp4, mts
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string VideoFormat { get; set; }

        /// <summary>
        ///     image format bmp, jpg, png
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string ImageFormat { get; set; }

        /// <summary>
        ///     image and video format (E.g. BMP and MPEG-1, BMP andx264, BMP and DivX, BMP and VP3)
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string ImageVideoFormat { get; set; }

        /// <summary>
        /// Whether the inspection is active. Defaults to true.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool Active { get; set; } = true;
        
        /// <summary>
        ///   max Structural and O&M defect score
        /// </summary>
        public double PeakScore { get; set; }

        /// <summary>
        ///   Structural-Quick score: sum of Structural defect in 5s, and QuickScore = the last character "PeakScore" to "StructuralQuickScore", and "OMPeakScore" to "OMQuickScore"
        /// </summary>
        public string QuickScore { get; set; }

        /// <summary>
        ///     Structural and O&M Total score.
        /// </summary>
        public double TotalScore { get; set; }

        /// <summary>
        ///     Structural and O&M mean score.
        /// </summary>
        public double MeanScore { get; set; }

        /// <summary>
        ///     max Structural defect score.
        /// </summary>
        public double StructuralPeakScore { get; set; }

        /// <summary>
        ///     Structural quick score.
        /// </summary>
        public string StructuralQuickScore { get; set; }

        /// <summary>
        ///     Structural total score.
        /// </summary>
        public double StructuralTotalScore { get; set; }

        /// <summary>
        ///     Structural mean score
        /// </summary>
        public double StructuralMeanScore { get; set; }

        /// <summary>
        ///     peak O&M score
        /// </summary>
        public double OMPeakScore { get; set; }

        /// <summary>
        ///     O&M quick score: sum of Operation and Maintenance defect in 5s
        /// </summary>
        public string OMQuickScore { get; set; }

        /// <summary>
        ///     O&M Total score
        /// </summary>
        public double OMTotalScore { get; set; }

        /// <summary>
        ///     O&M mean score
        /// </summary>
        public double OMMeanScore { get; set; }

        /// <summary>
        ///     the count of the repair pipe using draft rehabilitation method
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public int RehabCount { get; set; }

        /// <summary>
        ///     the length of the repair pipe using draft rehabilitation method
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double RehabLength { get; set; }

        /// <summary>
        ///     the cost of the point repair method using draft rehabilitation method
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double PointRepairCost { get; set; }

        /// <summary>
        ///     the cost of the linear repair method using draft rehabilitation method
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double LiningCost { get; set; }

        /// <summary>
        ///     total cost
        /// </summary>
        public double TotalCost { get; set; }

        /// <summary>
        /// Header Accuracy Level which is primarily for decide dyed file quality is affecting by % of detail accuracy percentage
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double HeaderAccuracyLevel { get; set; }

        /// <summary>
        /// N00(Numeric Value 0-100) from CAP_RECORDS (Inspection) field.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double DetailAccuracyPoints { get; set; }
        #endregion

        /// <summary>
        /// add user define Num1 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Num1 { get; set; }
        /// <summary>
        /// add user define Num2 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Num2 { get; set; }
        /// <summary>
        /// add user define Num3 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Num3 { get; set; }
        /// <summary>
        /// add user define Num4 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Num4 { get; set; }
        /// <summary>
        /// add user define Num5 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Num5 { get; set; }
        /// <summary>
        /// add user define Num6 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Num6 { get; set; }
        /// <summary>
        /// add user define Num7 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Num7 { get; set; }
        /// <summary>
        /// add user define Num8 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Num8 { get; set; }
        /// <summary>
        /// add user define Num9 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Num9 { get; set; }
        /// <summary>
        /// add user define Num10 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Num10 { get; set; }

        /// <summary>
        /// add user define text1 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Text1 { get; set; }
        /// <summary>
        /// add user define text2 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Text2 { get; set; }
        /// <summary>
        /// add user define text3 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Text3 { get; set; }
        /// <summary>
        /// add user define text4 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Text4 { get; set; }
        /// <summary>
        /// add user define text5 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Text5 { get; set; }
        /// <summary>
        /// add user define text6 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Text6 { get; set; }
        /// <summary>
        /// add user define text7 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Text7 { get; set; }
        /// <summary>
        /// add user define text8 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Text8 { get; set; }
        /// <summary>
        /// add user define text9 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Text9 { get; set; }
        /// <summary>
        /// add user define text10 column
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Text10 { get; set; }

        /// <summary>
        /// CyneTra different ID construction for inspection (Single and Multiple)
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public PipeIDOption PipeIDOption { get; set; } = PipeIDOption.Node_IDs;

        /// <summary>
        /// certain in Pipe_COND
        /// </summary>
        public List<Condition> Conditions = new List<Condition>();

        #region Inspection Constructor
        /// <summary>
        ///     Inspection Constructor: create a unique Guid ID and set the default accuracy levels
        /// </summary>
        public Inspection()
        {
            // Each new instance gets its own UID, including instances that are later filled from a
            // table or JSON. UID carries JsonIgnore, so it is never read back from JSON.
            UID = Guid.NewGuid();
            // Accuracy defaults apply until a loader overwrites them. GetInspectionList never sets
            // these two fields, so loaded rows keep 1 and 100.
            HeaderAccuracyLevel = 1; // default is 1
            DetailAccuracyPoints = 100; // default is 100
        }
        #endregion

        #region Get the start continuous defect
        /// <summary>
        /// Get the start continuous defect (pass in continuous defect's finish typeFinish label, find the start label, PACP Code)
        /// </summary>
        /// <param name="pFinishCondition">finish defect</param>
        /// <returns>the matching start defect, or null</returns>
        /// <summary>
        /// Sets Length on every condition: a continuous defect's finish row gets the distance from
        /// its start row, every other row 0.
        /// </summary>
        public void PopulateConditionLengths()
        {
            if (Conditions == null) return;
            foreach (Condition pCondition in Conditions)
            {
                pCondition.Length = 0;
                if (string.IsNullOrEmpty(pCondition.Continuous) || pCondition.Continuous.ToUpper().IndexOf("F") < 0) continue;
                Condition pStart = GetStartContinuos(pCondition);
                if (pStart != null) pCondition.Length = Math.Abs(pCondition.Distance - pStart.Distance);
            }
        }

        public Condition GetStartContinuos(Condition pFinishCondition)
        {
            // Pairs a continuous finish row with its start row by replacing every "F" in the
            // uppercased label with "S". For example, "f01" or "F01" becomes "S01". Candidate
            // labels are uppercased too, so the match ignores case. Returns null when there are no
            // conditions, no finish row or no label, or when no start row matches.
            string sStartLabel;
            if (Conditions == null)
                return null;
            if (pFinishCondition == null)
                return null;
            string sFinishLabel = pFinishCondition.Continuous;
            if (string.IsNullOrEmpty(sFinishLabel))
                return null;

            sStartLabel = sFinishLabel.ToUpper().Replace("F", "S");
            // FirstOrDefault returns the earliest matching row in list order. When start labels
            // repeat, the result depends on whether SortConditions has run.
            return Conditions.FirstOrDefault(p => !string.IsNullOrEmpty(p.Continuous) && p.Continuous.ToUpper() == sStartLabel);
        }
        #endregion

        #region  pipe is surveyed upstream
        /// <summary>
        /// the survey direction is upstream
        /// </summary>
        /// <returns>true or false</returns>
        public bool IsUpstream()
        {
            // Only "U" or "UPSTREAM", in any letter case, counts as upstream. Null, empty or any
            // other text, including padded values such as " U", returns false.
            string sDirection = Direction;
            if (string.IsNullOrEmpty(sDirection))
                return false;
            sDirection = sDirection.ToUpper();
            if (sDirection == "U" || sDirection == "UPSTREAM")
                return true;
            return false;
        }
        #endregion

        #region GetDefaultFieldInfos
        /// <summary>
        /// Returns a new list on every call, so callers may reorder or edit it without affecting
        /// later calls. Entries appear in the order they are added here.
        /// </summary>
        public static List<FieldDisplayInfo> GetDefaultFieldInfos()
        {
            List<FieldDisplayInfo> infos = new List<FieldDisplayInfo>();            
            infos.Add(new FieldDisplayInfo("InspectionID", "Inspection ID", true, "(ID)"));            
            infos.Add(new FieldDisplayInfo("Active", "Active", true, "(ID)"));
            infos.Add(new FieldDisplayInfo("Upstream_MH", "Upstream Node", true, ""));
            infos.Add(new FieldDisplayInfo("Downstream_MH", "Downstream Node", true, ""));
            infos.Add(new FieldDisplayInfo("Direction", "", true, ""));
            infos.Add(new FieldDisplayInfo("Length_Surveyed", "Length Surveyed", true, ""));
            infos.Add(new FieldDisplayInfo("PipeID", "Pipe ID", true, "(ID)"));
            infos.Add(new FieldDisplayInfo("VideoName", "Video Name", true, ""));
            infos.Add(new FieldDisplayInfo("PeakScore", "Peak Score", true, "Score"));
            infos.Add(new FieldDisplayInfo("QuickScore", "Quick Score", true, "Score"));
            infos.Add(new FieldDisplayInfo("TotalScore", "Total Score", true, "Score"));
            infos.Add(new FieldDisplayInfo("MeanScore", "Mean Score", true, "Score"));
            infos.Add(new FieldDisplayInfo("TotalCost", "Total Cost", true, "Cost"));
 
            return infos;
        }
        #endregion

        #region sort condition
        public void SortConditions()
        {            
            // Lists with fewer than two rows are left as the same instance. Otherwise Conditions
            // is replaced by a new list, so references held to the old list no longer see later
            // changes.
            if (Conditions == null || Conditions.Count < 2) return;

            // OrderBy is a stable sort, so rows at equal Distance keep their previous relative
            // order. A start and finish at the same distance therefore stay as entered.
            Conditions = Conditions.OrderBy(obj => obj.Distance).ToList();
        }
        #endregion

        #region check this inspection have the defect
        /// <summary>
        /// check the inspection have the defect
        /// </summary>
        /// <param name="sCode">pacp code</param>
        /// <returns>true or false</returns>
        public bool HasDefect(string sCode)
        {
            if (string.IsNullOrEmpty(sCode))
                return false;

            if (Conditions == null || Conditions.Count < 1)
                return false;

            // Exact, case-sensitive comparison with PACP_Code, unlike the ContainString matching
            // the count, cost and length methods use.
            return Conditions.Any(p => p.PACP_Code == sCode);
        }
        #endregion
        #region get the count of this defect
        /// <summary>
        /// get the count of this defect code
        /// </summary>
        /// <param name="sCode">defect code. If empty, it will return the all count</param>
        /// <returns>count</returns>
        public int GetDefectCount(string sCode)
        {
            if (Conditions == null || Conditions.Count < 1)
                return 0;

            // With an empty sCode every defect is counted. Continuous defects are counted once,
            // through their start row. Any label that contains "F" or "f" counts as a finish and
            // is excluded. Rows with no label are point defects and always count.
            int nCount = Conditions.Count(p =>
            {
                if (!string.IsNullOrEmpty(sCode) && !StringHandling.ContainString(sCode, p.PACP_Code))
                    return false;
                if (string.IsNullOrEmpty(p.Continuous))
                    return true;
                if (p.Continuous.ToUpper().IndexOf("F") >= 0)
                    return false;
                return true;
            });
            return nCount;
        }
        #endregion
        #region get the total cost of this repair method in the draft rehabilitation
        /// <summary>
        /// get the total cost of this repair method in the draft rehabilitation
        /// </summary>
        /// <param name="sRehab">rehab method</param>
        /// <returns>cost</returns>
        public double GetRehabCost(string sRehab)
        {
            if (Conditions == null || Conditions.Count < 1)
                return 0.0;

            // Only rows that have a DraftRehabMethod contribute. With an empty sRehab, all methods
            // are summed. As with the counts, a continuous defect's Cost is taken from its start
            // row, and finish rows add 0. This avoids charging one repair twice.
            double fCost = Conditions.Sum(p =>
             {
                 if (string.IsNullOrEmpty(p.DraftRehabMethod))
                     return 0.0;
                 if (!string.IsNullOrEmpty(sRehab))
                 {
                     if (!StringHandling.ContainString(sRehab, p.DraftRehabMethod))
                         return 0.0;                       
                 }
                 if (string.IsNullOrEmpty(p.Continuous))
                     return p.Cost;
                 if (p.Continuous.ToUpper().IndexOf("F") >= 0)
                     return 0.0;
                 return p.Cost;
             });
            return fCost;
        }
        #endregion
        #region get the count of the repair method that is used in the draft rehabilitation
        /// <summary>
        /// get the count of the repair method that is used in the draft rehabilitation
        /// </summary>
        /// <param name="sRehab">rehab method</param>
        /// <returns>count</returns>
        public int GetRehabCount(string sRehab)
        {
            if (Conditions == null || Conditions.Count < 1)
                return 0;

            // Same filtering as GetRehabCost, so this count and that cost always cover the same
            // set of rows.
            int nCount = Conditions.Count(p =>
            {
                if (string.IsNullOrEmpty(p.DraftRehabMethod))
                    return false;
                if (!string.IsNullOrEmpty(sRehab))
                {
                    if (!StringHandling.ContainString(sRehab, p.DraftRehabMethod))
                        return false;
                }
                if (string.IsNullOrEmpty(p.Continuous))
                    return true;
                if (p.Continuous.ToUpper().IndexOf("F") >= 0)
                    return false;
                return true;
            });
            return nCount;
        }
        #endregion

        #region get the length of this defect code
        /// <summary>
        /// get the length of this defect code
        /// </summary>
        /// <param name="sCode">defect code</param>
        /// <param name="rBuffer">buffer distance</param>
        /// <returns>length</returns>
        public double GetDefectLength(string sCode, double rBuffer)
        {
            // Sums the length covered by defects matching sCode, or by all defects when sCode is
            // empty. A point defect with no Continuous label adds rBuffer. A continuous defect
            // adds its length, measured from its finish row, and its start row adds nothing.
            if (Conditions == null || Conditions.Count < 1)
                return 0.0;

            double length = 0.0;
            foreach (Condition defect in Conditions)
            {
                if (!string.IsNullOrEmpty(sCode))
                {
                    if (!StringHandling.ContainString(sCode, defect.PACP_Code))
                        continue;
                }
                    
                if (string.IsNullOrEmpty(defect.Continuous))
                {
                    length += rBuffer;
                    continue;
                }
                string sContinues = defect.Continuous;
                // Any label that contains "S" or "s" is treated as a start and skipped, so its
                // length is counted only once, through the matching finish row.
                if (sContinues.ToUpper().IndexOf("S") >= 0)
                    continue;
                // A finish label becomes its start label by swapping the letter while keeping its
                // case: "F01" becomes "S01" and "f01" becomes "s01". A lowercase "f" is checked
                // first, so a label holding both cases has only its lowercase letters replaced. A
                // label with neither letter is not a continuous marker and adds nothing.
                if (sContinues.IndexOf("f") >= 0)
                    sContinues = sContinues.Replace("f", "s");
                else if (sContinues.IndexOf("F") >= 0)
                    sContinues = sContinues.Replace("F", "S");
                else
                    continue;
                double dist = defect.Distance;
                // The start row is looked up by exact, case-sensitive label. This differs from
                // GetStartContinuos, which compares in uppercase. If no start row is found, the
                // finish distance itself is used, as if the defect started at 0.
                Condition defectS = Conditions.FirstOrDefault(p => p.Continuous == sContinues);
                if (defectS != null)
                {
                    dist -= defectS.Distance;
                }
                // Negative spans are clamped to 0. For example, a start row "S01" at 12.5 and a
                // finish row "F01" at 20.0 add 7.5. If the start row's distance is 25.0, the
                // result would be -5.0, so the span adds 0.
                if (dist < 0.0)
                    dist = 0;
                length += dist;
            }
            return length;
        }

        #endregion

        #region GetInspectionList
        /// <summary>
        /// Builds one Inspection per row of the table. A row that throws while any column is
        /// converted is skipped as a whole, and so is a row whose InspectionID stays 0, whether the
        /// ID column is absent, DBNull or literally 0. Any failure outside the per-row handler
        /// makes the method return null instead of a partial list, so callers must tell null
        /// (failed) apart from an empty list (nothing usable).
        /// </summary>
        public static List<Inspection> GetInspectionList(System.Data.DataTable table)
        {
            try
            {
                List<Inspection> inspections = new List<Inspection>();

                foreach (System.Data.DataRow row in table.AsEnumerable())
                {
                    // Each row gets a fresh UID from the constructor, so loading the same table
                    // twice gives different UIDs for the same InspectionID.
                    Inspection pInspection = new Inspection();
                    try
                    {
                        // Columns are matched by exact, case-sensitive name, and unknown names are
                        // ignored. When a table carries both spellings of one field, such as
                        // "InspectionID" and "Inspection ID", the column that comes later in
                        // table.Columns wins because it is assigned last.
                        foreach (System.Data.DataColumn column in table.Columns)
                        {
                            // DBNull cells leave the property at its constructor or type default:
                            // 0, null, DateTime.MinValue or false.
                            if (row[column.ColumnName] == System.DBNull.Value)
                                continue;
                            switch (column.ColumnName)
                            {
                                case "InspectionID":
                                case "Inspection ID":
                                    pInspection.InspectionID = Convert.ToInt64(row[column.ColumnName]);
                                    break;
                                case "Surveyed_By":
                                case "Surveyed By":
                                    pInspection.Surveyed_By = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Certificate_Number":
                                case "Certificate Number":
                                    pInspection.Certificate_Number = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Owner":
                                    pInspection.Owner = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Customer":
                                    pInspection.Customer = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Drainage_Area":
                                case "Drainage Area":
                                    pInspection.Drainage_Area = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "PO_Number":
                                case "PO Number":
                                    pInspection.PO_Number = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Pipe_Segment_Reference":
                                case "Pipe Segment Reference":
                                    pInspection.Pipe_Segment_Reference = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Date":
                                case "Inspection_Date":
                                    pInspection.Date = Convert.ToDateTime(row[column.ColumnName]);
                                    break;
                                case "Time":
                                case "Inspection_Time":
                                    pInspection.Time = Convert.ToDateTime(row[column.ColumnName]);
                                    break;
                                case "Street":
                                    pInspection.Street = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "City":
                                    pInspection.City = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Location_Details":
                                case "Location Details":
                                    pInspection.Location_Details = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Upstream_MH":
                                case "Upstream Manhole":
                                    pInspection.Upstream_MH = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Up_Rim_to_Invert":
                                    pInspection.Up_Rim_to_Invert = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Up_Grade_to_Invert":
                                    pInspection.Up_Grade_to_Invert = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Up_Rim_to_Grade":
                                    pInspection.Up_Rim_to_Grade = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Downstream_MH":
                                case "Downstream Manhole":
                                    pInspection.Downstream_MH = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Down_Rim_to_Invert":
                                    pInspection.Down_Rim_to_Invert = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Down_Grade_to_Invert":
                                    pInspection.Down_Grade_to_Invert = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Down_Rim_to_Grade":
                                    pInspection.Down_Rim_to_Grade = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Sewer_Use":
                                case "Pipe_Use":
                                    pInspection.Sewer_Use = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Direction":
                                    pInspection.Direction = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Flow_Control":
                                    pInspection.Flow_Control = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Height":
                                    pInspection.Height = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Width":
                                    pInspection.Width = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Shape":
                                    pInspection.Shape = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Material":
                                    pInspection.Material = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Lining_Method":
                                    pInspection.Lining_Method = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Pipe_Joint_Length":
                                    pInspection.Pipe_Joint_Length = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Total_Length":
                                    pInspection.Total_Length = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Length_Surveyed":
                                    pInspection.Length_Surveyed = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Year_Laid":
                                case "Year_Constructed":
                                    pInspection.Year_Laid = Convert.ToInt32(row[column.ColumnName]);
                                    break;
                                case "Year_Renewed":
                                    pInspection.Year_Renewed = Convert.ToInt32(row[column.ColumnName]);
                                    break;
                                case "Media_Label":
                                    pInspection.Media_Label = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Purpose":
                                    pInspection.Purpose = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Sewer_Category":
                                case "Consequence_Of_Failure":
                                    pInspection.Sewer_Category = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Pre-Cleaning":
                                case "PreCleaning":
                                    pInspection.Pre_Cleaning = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Date_Cleaned":
                                    pInspection.Date_Cleaned = Convert.ToDateTime(row[column.ColumnName]);
                                    break;
                                case "Weather":
                                    pInspection.Weather = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Location_Code":
                                    pInspection.Location_Code = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Additional_Info":
                                    pInspection.Additional_Info = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Reverse_Setup":
                                    pInspection.Reverse_Setup = Convert.ToInt32(row[column.ColumnName]);
                                    break;
                                case "Sheet_Number":
                                    pInspection.Sheet_Number = Convert.ToInt32(row[column.ColumnName]);
                                    break;
                                case "IsImperial":
                                    pInspection.IsImperial = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "PressureValue":
                                    pInspection.PressureValue = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "WorkOrder":
                                    pInspection.WorkOrder = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Project":
                                    pInspection.Project = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Northing":
                                    pInspection.Northing = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Easting":
                                    pInspection.Easting = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Elevation":
                                    pInspection.Elevation = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Coordinate_System":
                                    pInspection.Coordinate_System = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "GPS_Accuracy":
                                    pInspection.GPS_Accuracy = Convert.ToString(row[column.ColumnName]);
                                    break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // InspectionID 0 is the marker for "no usable ID", so such rows never reach
                    // the result.
                    if (pInspection.InspectionID == 0)
                    {
                        continue;
                    }

                    inspections.Add(pInspection);
                }
                return inspections;
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }

    /// <summary>
    /// Accumulates non-fatal inspection import diagnostics.
    /// </summary>
    public sealed class InspectionScoreSummary
    {
        /// <summary>
        /// Gets or sets how many inspections were found.
        /// </summary>
        public int InspectionCount { get; set; }

        /// <summary>
        /// Gets or sets how many inspections had at least one condition row.
        /// </summary>
        public int ScoredInspectionCount { get; set; }

        /// <summary>
        /// Gets the row-level warnings created while bypassing malformed inputs.
        /// </summary>
        public List<InspectionScoreWarning> Warnings { get; } = new List<InspectionScoreWarning>();

        /// <summary>
        /// Gets or sets how many repair candidates were written to draft rehab.
        /// </summary>
        public int DraftRehabCount { get; set; }

        /// <summary>
        /// Gets or sets the generated draft rehab file path.
        /// </summary>
        public string DraftRehabFile { get; set; } = string.Empty;
    }

    /// <summary>
    /// Describes one malformed inspection import value.
    /// </summary>
    public sealed class InspectionScoreWarning
    {
        /// <summary>
        /// Gets the source table containing the malformed field, or an empty string.
        /// </summary>
        public string Table { get; init; } = string.Empty;
        /// <summary>
        /// Gets the inspection identifier whose raw value was malformed.
        /// </summary>
        public string AssetId { get; init; } = string.Empty;
        /// <summary>
        /// Gets the malformed field name.
        /// </summary>
        public string Field { get; init; } = string.Empty;
        /// <summary>
        /// Gets the human-readable warning message.
        /// </summary>
        public string Message { get; init; } = string.Empty;
    }

    /// <summary>
    /// Links one condition row to its image and video files through ConditionID.
    /// </summary>
    public class ConditionMedia
    {
        /// <summary>
        /// certain media id
        /// </summary>
        public long MediaCondID { get; set; }
        /// <summary>
        /// refer to Capital_Records ID
        /// </summary>
        public long ConditionID { get; set; }
        /// <summary>
        /// DMI_Image_Reference field 
        /// </summary>
        public string Image_Reference { get; set; }
        /// <summary>
        /// video and image file's path
        /// </summary>
        public string Image_Path { get; set; }
        /// <summary>
        /// video file name
        /// </summary>
        public string Video_File { get; set; }
        /// <summary>
        /// video file path
        /// </summary>
        public string Video_File_Path { get; set; }
    }

    /// <summary>
    /// Links one inspection to a video file through InspectionID.
    /// </summary>
    public class InspectionMedia
    {
        /// <summary>
        /// a unique identifier, image & video assert will use this ID to be found
        /// </summary>
        [Key]
        public virtual Guid UID { get; set; }
        /// <summary>
        /// MUL_ID field
        /// </summary>
        public long MediaID { get; set; }
        /// <summary>
        /// UUID field
        /// </summary>
        public long InspectionID { get; set; }
        /// <summary>
        /// Video Name field
        /// </summary>
        public string Video_Name { get; set; }
        /// <summary>
        /// Video Name Loaction path field
        /// </summary>
        public string Video_Location { get; set; }

        public InspectionMedia()
        {
            // Every new instance gets a fresh UID, so two records for the same MediaID differ by
            // UID.
            UID = Guid.NewGuid();            
        }
    }
}
