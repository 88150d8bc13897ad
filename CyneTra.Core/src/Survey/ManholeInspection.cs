/*
 * Holds one manhole inspection record, builds such records from a DataTable, and answers count,
 * length and cost queries over its observation list. GetInspectionList makes a fresh instance per
 * row, matches each non-null cell to a property by exact column name, converts it, and drops any
 * row whose conversion throws. The query methods read only Conditions and share one pattern: an
 * empty filter takes every entry, otherwise StringHandling.ContainString decides. Counts and costs
 * skip entries whose continuous mark holds an F, while lengths add rBuffer per point entry and
 * measure each run only at its F entry, back to the entry whose mark has that F turned into S.
 */
using System.Data;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// Record of one manhole inspection with its header, component details, scores and costs.
    /// Conditions holds the observations that the count, length and cost methods below read.
    /// Connections is kept out of the mapped schema.
    /// </summary>
    public class ManholeInspection
    {
        #region Properties

        /// <summary>
        /// Key of the record. GetInspectionList fills it only from an "InspectionID" column, so
        /// rows without that column keep 0.
        /// </summary>
        [Key]
        public long InspectionID { get; set; }

        /// <summary>
        /// GetInspectionList has no case for a SourceID column, so records built from a table leave
        /// this null until a caller sets it.
        /// </summary>
        public string SourceID { get; set; }

        public string Surveyed_By { get; set; }

        public string Certificate_Number { get; set; }

        public string Reviewed_By { get; set; }

        public string Reviewer_Certificate_Number { get; set; }

        public string Owner { get; set; }

        public string Customer { get; set; }

        public string PO_Number { get; set; }

        public string WorkOrder { get; set; }

        public string Media_Label { get; set; }

        public string Project { get; set; }

        /// <summary>
        /// A non-nullable DateTime. When the table has neither a "Date" nor an "Inspection_Date"
        /// column, or the cell is a database null, an imported record keeps DateTime.MinValue here,
        /// and any code that shows or sorts by date sees that value for such records.
        /// </summary>
        public DateTime Inspection_Date { get; set; }

        /// <summary>
        /// Also a full DateTime, filled from a "Time" or "Inspection_Time" column. Its date part is
        /// whatever the source gave or the parse supplied, and nothing here keeps it in step with
        /// Inspection_Date.
        /// </summary>
        public DateTime Inspection_Time { get; set; }

        /// <summary>
        /// Read with Convert.ToInt32 on import, so a text cell such as "3a" or "3.0" makes the
        /// whole record absent from the result.
        /// </summary>
        public int Sheet_Number { get; set; }

        public string Weather { get; set; }

        public string PreCleaning { get; set; }

        /// <summary>
        /// Parsed the same way as Inspection_Date. A text cell that is not a date, including an
        /// empty string rather than a database null, drops the whole row during import, and a
        /// missing column leaves DateTime.MinValue.
        /// </summary>
        public DateTime Date_Cleaned { get; set; }

        public string Purpose { get; set; }

        public string InspectionLevel { get; set; }

        public string Inspection_Status { get; set; }

        /// <summary>
        /// Imported from either a "Sewer_Category" or a "Consequence_Of_Failure" column. When a
        /// table has both, the column later in the table's column order is applied last and wins.
        /// </summary>
        public string Consequence_Of_Failure { get; set; }

        public string Drainage_Area { get; set; }

        /// <summary>
        /// Held as text, so leading zeros and letters survive import unchanged.
        /// GetDefaultFieldInfos shows it in its own column next to AssetId.
        /// </summary>
        public string Manhole_Number { get; set; }

        public string Street { get; set; }

        public string City { get; set; }

        public string Location_Code { get; set; }

        /// <summary>
        /// The surface flags are independent booleans, so one record can have several of them true,
        /// or none. Each is set only from its own column, and a missing column leaves it false.
        /// </summary>
        public bool Surface_Type_Asphalt { get; set; }

        public bool Surface_Type_ConcretePavement { get; set; }

        public bool Surface_Type_ConcreteCollar { get; set; }

        public bool Surface_Type_GrassDirt { get; set; }

        public bool Surface_Type_Gravel { get; set; }

        public bool Surface_Type_Other { get; set; }

        public string Inflow_Potential_from_Runoff { get; set; }

        public string Location_Details { get; set; }

        public string MH_Use { get; set; }

        public string Access_Type { get; set; }

        /// <summary>
        /// Imported from "Year_Laid" or "Year_Constructed", with the later column winning if both
        /// exist. It stays 0 when neither column has a value, so 0 here means no year was given.
        /// </summary>
        public int Year_Constructed { get; set; }

        public int Year_Renewed { get; set; }

        public string Evidence_Surcharge { get; set; }

        public double Rim_to_Invert { get; set; }

        public double Grade_to_Invert { get; set; }

        public double Rim_to_Grade { get; set; }

        public double Rim_to_Grade_Exposed { get; set; }

        /// <summary>
        /// Northing, Easting and Elevation are kept as text, so any numeric use must parse them
        /// first; GetInspectionList stores them exactly as Convert.ToString renders the cell.
        /// </summary>
        public string Northing { get; set; }

        public string Easting { get; set; }

        public string Elevation { get; set; }

        public string Coordinate_System { get; set; }

        public string GPS_Accuracy { get; set; }

        public string Additional_Info { get; set; }

        /// <summary>
        /// The cover type and cover condition flags, like the surface flags, are imported through
        /// StringHandling.DBObj2Bool. The insert, ring, frame and seal flags further down use
        /// Convert.ToBoolean instead, so the two groups read cell values by different rules.
        /// </summary>
        public bool Cover_Type_Bolted { get; set; }

        public bool Cover_Type_Gasketed { get; set; }

        public bool Cover_Type_Hatch_Double { get; set; }

        public bool Cover_Type_Hatch_Single { get; set; }

        public bool Cover_Type_Inner_Cover { get; set; }

        public bool Cover_Type_Lamphole { get; set; }

        public bool Cover_Type_Locking { get; set; }

        public bool Cover_Type_Removable_Center { get; set; }

        public bool Cover_Type_Solid { get; set; }

        public bool Cover_Type_Vented { get; set; }

        public string Cover_Shape { get; set; }

        public double Cover_Size { get; set; }

        public double Center_Cover_Size { get; set; }

        public double Cover_Size_Width { get; set; }

        public string Cover_Material { get; set; }

        /// <summary>
        /// Kept as text, unlike Hole_Number, so no numeric check runs on it during import and any
        /// value the source holds is kept.
        /// </summary>
        public string Hole_Diameter { get; set; }

        public int Hole_Number { get; set; }

        public double Cover_Bearing_Surface_Dia { get; set; }

        public double Cover_Bearing_Surface_Width { get; set; }

        public string Cover_Frame_Fit { get; set; }

        /// <summary>
        /// The condition flags of each component are independent, so Sound can be true together
        /// with a defect flag on the same record; nothing in this class keeps them consistent.
        /// </summary>
        public bool Cover_Condition_BoltsMissing { get; set; }

        public bool Cover_Condition_Broken { get; set; }

        public bool Cover_Condition_Corroded { get; set; }

        public bool Cover_Condition_Cracked { get; set; }

        public bool Cover_Condition_Missing { get; set; }

        public bool Cover_Condition_Restraint_Defective { get; set; }

        public bool Cover_Condition_Restraint_Missing { get; set; }

        public bool Cover_Condition_Sound { get; set; }

        public string Cover_Insert_Type { get; set; }

        /// <summary>
        /// The insert, ring, frame and seal flags load through Convert.ToBoolean, which treats a
        /// text cell of "1" or "Y" as an error, so such a cell drops the whole row on import.
        /// </summary>
        public bool Insert_Condition_Cracked { get; set; }

        public bool Insert_Condition_Corroded { get; set; }

        public bool Insert_Condition_InsertFell { get; set; }

        public bool Insert_Condition_Leaking { get; set; }

        public bool Insert_Condition_PoorlyFitting { get; set; }

        public bool Insert_Condition_Sound { get; set; }

        public string Adjustment_Ring_Type { get; set; }

        public string Adjustment_Ring_Material { get; set; }

        public bool Ring_Condition_Broken { get; set; }

        public bool Ring_Condition_Corroded { get; set; }

        public bool Ring_Condition_Cracked { get; set; }

        public bool Ring_Condition_Leaking { get; set; }

        public bool Ring_Condition_PoorInstall { get; set; }

        public bool Ring_Condition_Sound { get; set; }

        public double Adjustment_Ring_Height { get; set; }

        public string Frame_Material { get; set; }

        public double Frame_Bearing_Surface_Width { get; set; }

        public double Frame_Bearing_Surface_Depth { get; set; }

        public double Frame_Clear_Open_Diam { get; set; }

        public double Frame_Clear_Open_Width { get; set; }

        public bool Frame_Condition_Broken { get; set; }

        public bool Frame_Condition_Coated { get; set; }

        public bool Frame_Condition_Corroded { get; set; }

        public bool Frame_Condition_Cracked { get; set; }

        public bool Frame_Condition_Missing { get; set; }

        public bool Frame_Condition_Sound { get; set; }

        public bool Seal_Condition_Cracked { get; set; }

        public bool Seal_Condition_Loose { get; set; }

        public bool Seal_Condition_Missing { get; set; }

        public bool Seal_Condition_Offset { get; set; }

        public bool Seal_Condition_Sound { get; set; }

        public double Frame_Offset_Distance { get; set; }

        public string Frame_Seal_Inflow { get; set; }

        public double Frame_Depth { get; set; }

        /// <summary>
        /// Presence fields such as this one and Bench_Present are text, not booleans, so their
        /// accepted values are whatever the source table holds; the import copies them through
        /// Convert.ToString.
        /// </summary>
        public string Chimney_Present { get; set; }

        public string Chimney_Material1 { get; set; }

        public string Chimney_Material2 { get; set; }

        public string Chimney_InI { get; set; }

        public double Chimney_Clear_Opening { get; set; }

        public double Chimney_Depth { get; set; }
        
        public string Chimney_Lining_Interior { get; set; }

        public string Chimney_Lining_Exterior { get; set; }
        
        public string Chimney_Condition { get; set; }

        public string Cone_Type { get; set; }

        public string Cone_Material { get; set; }

        public double Cone_Depth { get; set; }

        public string Cone_Lining_Interior { get; set; }

        public string Cone_Lining_Exterior { get; set; }

        public string Cone_Condition { get; set; }

        public double Wall_Diam { get; set; }

        public double Wall_BySize { get; set; }

        public string Wall_Material { get; set; }

        public double Wall_Depth { get; set; }

        public string Wall_Lining_Interior { get; set; }

        public string Wall_Lining_Exterior { get; set; }

        public string Wall_Condition { get; set; }

        public string Bench_Present { get; set; }

        public string Bench_Material { get; set; }

        public string Bench_Lining { get; set; }

        public string Bench_Condition { get; set; }
        
        public string Channel_Installed { get; set; }

        public string Channel_Material { get; set; }
        
        public string Channel_Type { get; set; }

        public string Channel_Exposure { get; set; }

        public string Channel_Condition { get; set; }

        public int Step_Number { get; set; }

        public string Step_Material { get; set; }

        public string AdditionalComponentInfo { get; set; }

        public bool IsImperial { get; set; }

        /// <summary>
        /// New records start active. GetInspectionList only overrides this when an imported table
        /// sets it, and no column maps to it, so imported records stay active.
        /// </summary>
        public bool Active { get; set; } = true;

        /// <summary>
        /// GetInspectionList never fills this, though GetDefaultFieldInfos shows it as the "Manhole
        /// ID" column, so imported records show it empty until a caller sets it.
        /// </summary>
        public string AssetId { get; set; }

        /// <summary>
        /// Like VideoName2 and VideoLocation, not read from any column by GetInspectionList, so it
        /// stays null on imported records.
        /// </summary>
        public string VideoName { get; set; }

        public string VideoName2 { get; set; }

        public string VideoLocation { get; set; }

        /// <summary>
        /// This is a public field, not a property, and starts as an empty list. The query methods
        /// still check it for null because a caller can assign null to it.
        /// </summary>
        public List<ManholeCondition> Conditions = new List<ManholeCondition>();

        /// <summary>
        /// Not mapped to the store, so connections must be filled by the caller after loading.
        /// </summary>
        [NotMapped] public List<ManholeConnection> Connections = new List<ManholeConnection>();

        /// <summary>
        /// No score in the three groups below is computed or imported in this class, so each
        /// numeric score stays 0, and each QuickScore string stays null, until a caller sets it.
        /// </summary>
        public double PeakScore { get; set; }
        /// <summary>
        /// Text rather than a number, unlike the other three scores of each group, so it cannot be
        /// summed or compared numerically without parsing.
        /// </summary>
        public string QuickScore { get; set; }
        public double TotalScore { get; set; }
        public double MeanScore { get; set; }

        /// <summary>
        /// The Structural and OM groups repeat the four overall score fields for two separate
        /// categories; GetDefaultFieldInfos offers columns only for the overall group.
        /// </summary>
        public double StructuralPeakScore { get; set; }
        public string StructuralQuickScore { get; set; }
        public double StructuralTotalScore { get; set; }
        public double StructuralMeanScore { get; set; }

        public double OMPeakScore { get; set; }
        public string OMQuickScore { get; set; }
        public double OMTotalScore { get; set; }
        public double OMMeanScore { get; set; }


        #region Cost Calculation
        /// <summary>
        /// Not mapped, so a loaded record always starts this at 0 until something computes it.
        /// </summary>
        [NotMapped]
        public double PointRepairCost { get; set; }

        /// <summary>
        /// Not mapped, so a loaded record always starts this at 0 until something computes it.
        /// </summary>
        [NotMapped]
        public double LiningCost { get; set; }
        /// <summary>
        /// Unlike PointRepairCost and LiningCost, this one is mapped, so it is the cost kept with a
        /// stored record. No method here derives it from those two or from GetRehabCost, and
        /// GetInspectionList leaves it 0.
        /// </summary>
        public double TotalCost { get; set; }
        #endregion

        #region Mapping & Accuracy

        /// <summary>
        /// Not mapped, so the constructor default of 1 applies after every load.
        /// </summary>
        [NotMapped]
        public double HeaderAccuracyLevel { get; set; }
        /// <summary>
        /// Not mapped, so the constructor default of 100 applies after every load.
        /// </summary>
        [NotMapped]
        public double DetailAccuracyPoints { get; set; }

        #endregion

        #endregion

        /// <summary>
        /// Sets the start values of the two unmapped accuracy fields. Every instance, including
        /// those built by GetInspectionList, gets 1 and 100.
        /// </summary>
        public ManholeInspection()
        {
            HeaderAccuracyLevel = 1;
            DetailAccuracyPoints = 100;
        }


        /// <summary>
        /// Column set shown by default for inspection lists. The first argument must match a
        /// property name of this class. The last argument groups columns as "(ID)", "Score", "Cost"
        /// or no group.
        /// </summary>
        public static List<FieldDisplayInfo> GetDefaultFieldInfos()
        {
            // A new list per call, so callers may reorder, hide or remove entries without changing
            // the defaults that later calls return.
            List<FieldDisplayInfo> infos = new List<FieldDisplayInfo>();

            // Entries are added in display order, with the "(ID)" group first; the position in
            // this list is the position a caller reading it in order will use.
            infos.Add(new FieldDisplayInfo("InspectionID", "Inspection ID", true, "(ID)"));
            infos.Add(new FieldDisplayInfo("Active", "Active", true, "(ID)"));
            // The "Manhole ID" label is bound to AssetId, which GetInspectionList never fills,
            // while Manhole_Number gets its own column right after it.
            infos.Add(new FieldDisplayInfo("AssetId", "Manhole ID", true, "(ID)"));
            infos.Add(new FieldDisplayInfo("Manhole_Number", "Manhole NO.", true, "(ID)"));
            // Inspection_Date and VideoName carry an empty group name, so they sit outside the
            // "(ID)", "Score" and "Cost" groups.
            infos.Add(new FieldDisplayInfo("Inspection_Date", "Date", true, ""));
            infos.Add(new FieldDisplayInfo("VideoName", "Video Name", true, ""));
            // Only the overall score fields are listed; the Structural and OM groups and the two
            // unmapped cost parts have no default column and must be added by a caller that wants
            // them.
            infos.Add(new FieldDisplayInfo("PeakScore", "Peak Score", true, "Score"));
            infos.Add(new FieldDisplayInfo("QuickScore", "Quick Score", true, "Score"));
            infos.Add(new FieldDisplayInfo("TotalScore", "Total Score", true, "Score"));
            infos.Add(new FieldDisplayInfo("MeanScore", "Mean Score", true, "Score"));
            infos.Add(new FieldDisplayInfo("TotalCost", "Total Cost", true, "Cost"));

            return infos;
        }

        

        #region Function
        /// <summary>
        /// 지정 기호에 대한 결합 개수를 반환
        /// </summary>
        /// <param name="sCode"></param>
        /// <returns></returns>
        public int GetDefectCount(string sCode)
        {
            // Returns 0 for a null or empty list, without calling the predicate.
            if (Conditions == null || Conditions.Count < 1)
                return 0;

            // Example with an empty sCode: entries marked "", "S1", "F1" and "X" give 3, namely
            // the point entry, the run's start and the mark with no F. With an empty sCode an
            // entry with an empty MACP_Code also counts, unlike in GetDefectLength, which drops
            // uncoded entries.
            int iCnt = Conditions.Count(p =>
            {
                // The filter applies only when a code is given. The match rule is whatever
                // StringHandling.ContainString decides for sCode against the entry's code.
                if(string.IsNullOrEmpty(sCode)==false && StringHandling.ContainString(sCode,p.MACP_Code) == false)
                    return false;

                // Point defects have no continuous mark and always count.
                if(string.IsNullOrEmpty(p.Continuous))
                    return true;

                // The check is not case sensitive. A finish mark closes a run already counted at
                // its start, so counting it would count the run twice.
                if (p.Continuous.ToUpper().IndexOf("F") >= 0)
                    return false;

                // Reached by start marks and by any other mark with no F in it. The code tested
                // for a run is therefore the one on its non-F entry, while GetDefectLength tests
                // the code on the finish entry, so a run whose two ends carry different codes can
                // be counted here but not measured there, or the reverse.
                return true;
            });

            // The result counts runs and point entries, not the distance they cover;
            // GetDefectLength gives the covered length for the same code.
            return iCnt;
        }

        /// <summary>
        /// 지정 부재코드에 대한 결합 개수를 반환
        /// </summary>
        /// <param name="sCode"></param>
        /// <returns></returns>
        public int GetComponentDefectCount(string sCode)
        {
            // Same counting rule as GetDefectCount, but the filter reads MH_Component_ID instead
            // of MACP_Code, and no test on a rehab method is made; GetComponentRehabCount adds
            // that test.
            if (Conditions == null || Conditions.Count < 1)
                return 0;

            // Example with an empty sCode: entries marked "", "S2", "F2" and "X" give 3, one
            // point, one run and one unmarked continuous entry, since only the F entry is left
            // out.
            int iCnt = Conditions.Count(p =>
            {
                // Only applied when a component code is given.
                if (string.IsNullOrEmpty(sCode) == false && StringHandling.ContainString(sCode, p.MH_Component_ID) == false)
                    return false;

                if (string.IsNullOrEmpty(p.Continuous))
                    return true;

                // Finish marks are skipped so each continuous run adds one to the count.
                if (p.Continuous.ToUpper().IndexOf("F") >= 0)
                    return false;

                return true;
            });

            return iCnt;
        }

        /// <summary>
        /// 지정 부재코드에 대한 보수 개수를 반환
        /// </summary>
        /// <param name="sCode"></param>
        /// <returns></returns>
        public int GetComponentRehabCount(string sCode)
        {
            // Counts the entries of a component that carry a draft rehab method, one per run. For
            // the same sCode the result equals GetComponentDefectCount minus the counted entries
            // whose DraftRehabMethod is empty.
            if (Conditions == null || Conditions.Count < 1)
                return 0;

            // Example with an empty sCode: a start "S1" and finish "F1" both with method "L", plus
            // a point entry with no method, give 1, the start of the run.
            int iCnt = Conditions.Count(p =>
            {
                // This test comes first, so an entry with no method is dropped before any code or
                // mark test.
                if (string.IsNullOrEmpty(p.DraftRehabMethod))
                    return false;

                if (string.IsNullOrEmpty(sCode) == false && StringHandling.ContainString(sCode, p.MH_Component_ID) == false)
                    return false;

                if (string.IsNullOrEmpty(p.Continuous))
                    return true;

                if (p.Continuous.ToUpper().IndexOf("F") >= 0)
                    return false;

                return true;
            });

            return iCnt;
        }

        /// <summary>
        /// 지정 기호에 대한 총 결합 길이 반환 
        /// </summary>
        /// <param name="sCode">지정 기호</param>
        /// <param name="rBuffer">경계면에 대한 버퍼 값</param>
        /// <returns></returns>
        public double GetDefectLength(string sCode, double rBuffer )
        {
            // A null or empty list gives 0, whatever rBuffer is.
            if(Conditions==null || Conditions.Count < 1) 
                return 0;

            // Sums in the units of Distance and rBuffer; the method does no unit conversion, so
            // both must be in the same units for the total to mean anything.
            double rLength = 0;

            // The sCode filter is tested on each entry in turn, so for a run it is the finish
            // entry's code that decides whether the run is measured; the start entry is skipped
            // below whatever its code.
            foreach(ManholeCondition con in Conditions)
            {
                // Entries without a MACP code add nothing, even for point marks.
                if(string.IsNullOrEmpty(con.MACP_Code))
                    continue;

                // The filter uses MACP_Code. An empty sCode takes every coded entry.
                if(string.IsNullOrEmpty(sCode) == false && StringHandling.ContainString(sCode,con.MACP_Code) == false)
                    continue;

                // A point entry has no measured extent, so it adds the fixed buffer instead.
                if(string.IsNullOrEmpty(con.Continuous))
                    rLength += rBuffer;
                else
                {
                    // From here, only the finish entry of a run adds length, so each run is
                    // counted once.
                    string sContinues = con.Continuous;

                    //시작 경계점이 있으면 통과
                    if (sContinues.ToUpper().IndexOf("S") >= 0)
                        continue;

                    //시작 값을 바꾸자
                    if (sContinues.IndexOf("f") >= 0)
                        sContinues = sContinues.Replace("f", "s");
                    else if (sContinues.IndexOf("F") >= 0)
                        sContinues = sContinues.Replace("F", "S");
                    else
                        continue;

                    // Only marks that contain an F in either case and no S in either case get
                    // here. Replace swaps every occurrence, so "F1F" looks for "S1S", and a mark
                    // holding both f and F has only its lowercase letters swapped, so "fF" looks
                    // for "sF". Example: a start "S01" at 2.0 and a finish "F01" at 5.5 add 3.5;
                    // one point entry with rBuffer 0.3 brings the total to 3.8.
                    double rDist = con.Distance;

                    // The start is found by exact, case-sensitive text equality, and the first
                    // match in list order wins. If two runs share the same mark, every finish
                    // pairs with that first start.
                    ManholeCondition startCon = Conditions.FirstOrDefault(p => p.Continuous == sContinues);

                    // Without a matching start, the whole finish distance is added, as if the run
                    // began at 0.
                    if (startCon != null)
                    {
                        // The start is searched over the whole list, not only entries passing the
                        // MACP_Code filter, so a start with another code, or none, can supply this
                        // distance. Each finish scans the list again, so the work grows with the
                        // square of the number of entries.
                        rDist -= startCon.Distance;
                    }

                    // A start lying beyond its finish adds 0 rather than reducing the total.
                    if (rDist < 0) rDist = 0;

                    // A finish whose rebuilt mark names no existing start, such as "F07" at 4.0
                    // with no "S07" anywhere, adds its full Distance of 4.0.
                    rLength += rDist;
                }
            }
            // With no matching coded entries the result is 0. rBuffer is added once per point
            // entry, as given, so a negative rBuffer lowers the total.
            return rLength;
        }

        /// <summary>
        /// 지정 보수공법에 대한 총 길이 반환 
        /// </summary>
        /// <param name="sRehab">지정 보수공법</param>
        /// <param name="rBuffer">경계면에 대한 버퍼 값</param>
        /// <returns></returns>
        public double GetRehabLength(string sRehab, double rBuffer )
        {
            // Same pairing and buffer rules as GetDefectLength, but entries are selected by
            // DraftRehabMethod. Entries without a MACP code are not dropped here; only entries
            // without a method are.
            if(Conditions==null || Conditions.Count < 1) 
                return 0;

            double rLength = 0;

            foreach(ManholeCondition con in Conditions)
            {
                // Entries without a rehab method never add length, even when sRehab is empty.
                if(string.IsNullOrEmpty(con.DraftRehabMethod))
                    continue;

                // An empty sRehab takes every entry that has a method. Otherwise
                // StringHandling.ContainString decides the match.
                if(string.IsNullOrEmpty(sRehab) == false && StringHandling.ContainString(sRehab,con.DraftRehabMethod) == false)
                    continue;

                // A point entry with a method adds rBuffer, so with an empty sRehab three point
                // repairs and a buffer of 0.5 add 1.5.
                if(string.IsNullOrEmpty(con.Continuous))
                    rLength += rBuffer;
                else
                {
                    // As in GetDefectLength, start marks and marks with no F in either case add
                    // nothing from here on; only finish entries add a measured distance.
                    string sContinues = con.Continuous;

                    //시작 경계점이 있으면 통과
                    if (sContinues.ToUpper().IndexOf("S") >= 0)
                        continue;

                    //시작 값을 바꾸자
                    if (sContinues.IndexOf("f") >= 0)
                        sContinues = sContinues.Replace("f", "s");
                    else if (sContinues.IndexOf("F") >= 0)
                        sContinues = sContinues.Replace("F", "S");
                    else
                        continue;

                    double rDist = con.Distance;

                    // Exact, case-sensitive match on the rebuilt mark; the first entry in list
                    // order wins.
                    ManholeCondition startCon = Conditions.FirstOrDefault(p => p.Continuous == sContinues);

                    if (startCon != null)
                    {
                        // As in GetDefectLength, the start need not carry the same method, or any
                        // method, to supply its Distance, since the lookup spans every entry.
                        rDist -= startCon.Distance;
                    }

                    // Clamped so an out-of-order pair cannot lower the total.
                    if (rDist < 0) rDist = 0;

                    rLength += rDist;
                }
            }
            // The total is in the units of Distance and rBuffer, and it is 0 when no entry has a
            // method that passes the filter.
            return rLength;
        }

        /// <summary>
        /// 지정 보수공법 개수를 반환
        /// </summary>
        /// <param name="sRehab">보수공법</param>
        /// <returns></returns>
        public int GetRehabCount(string sRehab)
        {
            // The method-only twin of GetComponentRehabCount: the same tests in the same order,
            // with the filter on DraftRehabMethod instead of MH_Component_ID.
            if (Conditions == null || Conditions.Count < 1)
                return 0;

            // Example with an empty sRehab: a start "S1" and finish "F1" under method "L" plus a
            // point entry under method "G" give 2, one for the run and one for the point.
            int iCnt = Conditions.Count(p =>
            {
                if (string.IsNullOrEmpty(p.DraftRehabMethod))
                    return false;

                if (string.IsNullOrEmpty(sRehab) == false && StringHandling.ContainString(sRehab, p.DraftRehabMethod) == false)
                    return false;

                if (string.IsNullOrEmpty(p.Continuous))
                    return true;

                // The check is not case sensitive. Skipping the finish mark avoids a second count
                // for the same run.
                if (p.Continuous.ToUpper().IndexOf("F") >= 0)
                    return false;

                return true;
            });

            return iCnt;
        }

        /// <summary>
        /// 지정 보수공법 비용을 반환
        /// </summary>
        /// <param name="sRehab">보수공법</param>
        /// <returns></returns>
        public double GetRehabCost(string sRehab)
        {
            // Selects exactly the entries GetRehabCount counts for the same sRehab, so each
            // counted entry adds its own Cost and every other entry adds nothing.
            if (Conditions == null || Conditions.Count < 1)
                return 0d;

            // Cost is summed as double; the zero returns are converted to double by the lambda's
            // inferred type.
            double rCost = Conditions.Sum(p =>
            {
                if (string.IsNullOrEmpty(p.DraftRehabMethod))
                    return 0;

                if (string.IsNullOrEmpty(sRehab) == false && StringHandling.ContainString(sRehab, p.DraftRehabMethod) == false)
                    return 0;

                // A point repair adds its own Cost, with no buffer or length factor applied.
                if (string.IsNullOrEmpty(p.Continuous))
                    return p.Cost;

                // The finish entry's own Cost is ignored, so a run's cost must sit on its start
                // entry.
                if (p.Continuous.ToUpper().IndexOf("F") >= 0)
                    return 0;

                // Reached for start marks and for marks with neither S nor F. Example: a start
                // entry costing 100, its finish costing 50 and a point entry costing 20 give 120.
                return p.Cost;
            });

            return rCost;
        }
        #endregion


        /// <summary>
        /// 테이블로부터 조사 정보를 구성하여 리턴
        /// </summary>
        /// <param name="table">테이블 pointer</param>
        /// <returns></returns>
        public static List<ManholeInspection> GetInspectionList(DataTable table)
        {
            try
            {
                // Rows are added in table order, and dropped rows leave no gap.
                List<ManholeInspection> redata = new List<ManholeInspection>();

                // An empty table gives an empty list. A table with rows but no column matching any
                // case below gives one default record per row rather than null.
                foreach (DataRow row in table.AsEnumerable())
                {
                    // A fresh instance per row, so Active starts true and the accuracy defaults
                    // start at 1 and 100. Fields without a column keep their type defaults, such
                    // as DateTime.MinValue and 0.
                    ManholeInspection inspection = new ManholeInspection();

                    // The try wraps the whole column loop, so one bad cell discards every column
                    // of that row, not just the field it was meant for.
                    try
                    {

                        // Every column is visited for every row, so the last matching column
                        // decides a field that has aliases.
                        foreach (DataColumn column in table.Columns)
                        {
                            // Null cells leave the property at its default instead of throwing
                            // inside Convert.
                            if (row[column.ColumnName] == DBNull.Value)
                                continue;

                            // Names must match exactly, including case and spacing; a column named
                            // "inspection_date" or "Manhole Number" matches no case and is ignored
                            // without error, as is every column that has no case here.
                            switch (column.ColumnName)
                            {
                                case "InspectionID":
                                    // Convert.ToInt64 throws on text that is not a number, and the
                                    // row is then dropped by the catch below.
                                    inspection.InspectionID = Convert.ToInt64((row[column.ColumnName]));
                                    break;

                                case "Surveyed_By":
                                    // Convert.ToString formats non-text cells with the current
                                    // culture, so a numeric cell holding 1.5 can arrive as "1,5"
                                    // on a locale that uses a decimal comma.
                                    inspection.Surveyed_By = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Certificate_Number":
                                    inspection.Certificate_Number = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Reviewed_By":
                                    inspection.Reviewed_By = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Reviewer_Certificate_Number":
                                    inspection.Reviewer_Certificate_Number = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Owner":
                                    inspection.Owner = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Customer":
                                    inspection.Customer = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "Drainage_Area":
                                    inspection.Drainage_Area = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "PO_Number":
                                    inspection.PO_Number = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Manhole_Number":
                                    inspection.Manhole_Number = Convert.ToString(row[column.ColumnName]);
                                    break;

                                // "Date" and "Inspection_Date" both feed Inspection_Date.
                                case "Date":
                                case "Inspection_Date":
                                    // Convert.ToDateTime parses text with the current culture, so
                                    // the same text can load differently on other locales. A
                                    // failed parse drops the row.
                                    inspection.Inspection_Date = Convert.ToDateTime(row[column.ColumnName]);
                                    break;
                                // "Time" and "Inspection_Time" both feed Inspection_Time, which is
                                // stored as a full DateTime.
                                case "Time":
                                case "Inspection_Time":
                                    // A text cell holding only a time, such as "14:30", parses
                                    // with the date of the day the import runs attached to it.
                                    inspection.Inspection_Time = Convert.ToDateTime(row[column.ColumnName]);
                                    break;

                                case "Street":
                                    inspection.Street = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "City":
                                    inspection.City = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "Inflow_Potential_from_Runoff":
                                    inspection.Inflow_Potential_from_Runoff = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "Location_Details":
                                    inspection.Location_Details = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "MH_Use":
                                    inspection.MH_Use = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Access_Type":
                                    inspection.Access_Type = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Rim_to_Invert":
                                    inspection.Rim_to_Invert = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Grade_to_Invert":
                                    inspection.Grade_to_Invert = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Rim_to_Grade":
                                    inspection.Rim_to_Grade = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Rim_to_Grade_Exposed":
                                    inspection.Rim_to_Grade_Exposed = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                // "Year_Laid" is accepted as another name for Year_Constructed.
                                case "Year_Laid":
                                case "Year_Constructed":
                                    // A double cell of 1984.5 rounds to 1984, while a text cell of
                                    // "1984.5" throws and drops the row, since text must be a
                                    // whole number.
                                    inspection.Year_Constructed = Convert.ToInt32(row[column.ColumnName]);
                                    break;
                                case "Year_Renewed":
                                    inspection.Year_Renewed = Convert.ToInt32(row[column.ColumnName]);
                                    break;
                                case "Evidence_Surcharge":
                                    inspection.Evidence_Surcharge = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Media_Label":
                                    inspection.Media_Label = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "Purpose":
                                    inspection.Purpose = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "InspectionLevel":
                                    inspection.InspectionLevel = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Inspection_Status":
                                    inspection.Inspection_Status = Convert.ToString(row[column.ColumnName]);
                                    break;

                                // "Sewer_Category" is accepted as another name for
                                // Consequence_Of_Failure.
                                case "Sewer_Category":
                                case "Consequence_Of_Failure":
                                    inspection.Consequence_Of_Failure = Convert.ToString(row[column.ColumnName]);
                                    break;
                                // "Pre-Cleaning", with a hyphen, and "PreCleaning" both feed
                                // PreCleaning.
                                case "Pre-Cleaning":
                                case "PreCleaning":
                                    inspection.PreCleaning = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Date_Cleaned":
                                    inspection.Date_Cleaned = Convert.ToDateTime(row[column.ColumnName]);
                                    break;
                                case "Weather":
                                    inspection.Weather = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Location_Code":
                                    inspection.Location_Code = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Surface_Type_Asphalt":
                                    // Surface and cover flags go through
                                    // StringHandling.DBObj2Bool, so the values accepted are the
                                    // ones that helper accepts.
                                    inspection.Surface_Type_Asphalt = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Surface_Type_ConcretePavement":
                                    inspection.Surface_Type_ConcretePavement = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Surface_Type_ConcreteCollar":
                                    inspection.Surface_Type_ConcreteCollar = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Surface_Type_GrassDirt":
                                    inspection.Surface_Type_GrassDirt = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Surface_Type_Gravel":
                                    inspection.Surface_Type_Gravel = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Surface_Type_Other":
                                    inspection.Surface_Type_Other = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;

                                case "Additional_Info":
                                    inspection.Additional_Info = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Cover_Type_Bolted":
                                    inspection.Cover_Type_Bolted = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Type_Gasketed":
                                    inspection.Cover_Type_Gasketed = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Type_Hatch_Double":
                                    inspection.Cover_Type_Hatch_Double = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Type_Hatch_Single":
                                    inspection.Cover_Type_Hatch_Single = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Type_Inner_Cover":
                                    inspection.Cover_Type_Inner_Cover = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Type_Lamphole":
                                    inspection.Cover_Type_Lamphole = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Type_Locking":
                                    inspection.Cover_Type_Locking = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Type_Removable_Center":
                                    inspection.Cover_Type_Removable_Center = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Type_Solid":
                                    inspection.Cover_Type_Solid = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Type_Vented":
                                    inspection.Cover_Type_Vented = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Shape":
                                    inspection.Cover_Shape = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Cover_Size":
                                    inspection.Cover_Size = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Center_Cover_Size":
                                    inspection.Center_Cover_Size = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Cover_Size_Width":
                                    inspection.Cover_Size_Width = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Cover_Material":
                                    inspection.Cover_Material = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Hole_Diameter":
                                    inspection.Hole_Diameter = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Hole_Number":
                                    // A text cell of "4" loads, but "4.0" or "four" throws and
                                    // drops the row.
                                    inspection.Hole_Number = Convert.ToInt32(row[column.ColumnName]);
                                    break;
                                case "Cover_Bearing_Surface_Dia":
                                    inspection.Cover_Bearing_Surface_Dia = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Cover_Bearing_Surface_Width":
                                    inspection.Cover_Bearing_Surface_Width = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Cover_Frame_Fit":
                                    inspection.Cover_Frame_Fit = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Cover_Condition_BoltsMissing":
                                    inspection.Cover_Condition_BoltsMissing = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Condition_Broken":
                                    inspection.Cover_Condition_Broken = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Condition_Corroded":
                                    inspection.Cover_Condition_Corroded = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Condition_Cracked":
                                    inspection.Cover_Condition_Cracked = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Condition_Missing":
                                    inspection.Cover_Condition_Missing = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Condition_Restraint_Defective":
                                    inspection.Cover_Condition_Restraint_Defective = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Condition_Restraint_Missing":
                                    inspection.Cover_Condition_Restraint_Missing = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                case "Cover_Condition_Sound":
                                    inspection.Cover_Condition_Sound = CyneTra.Core.Utl.StringHandling.DBObj2Bool(row[column.ColumnName]);
                                    break;
                                
                                case "Cover_Insert_Type":
                                    inspection.Cover_Insert_Type = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Insert_Condition_Cracked":
                                    // These flags use Convert.ToBoolean. Numbers map nonzero to
                                    // true. Text must be "True" or "False" in any case, and other
                                    // text throws, which drops the row.
                                    inspection.Insert_Condition_Cracked = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Insert_Condition_Corroded":
                                    inspection.Insert_Condition_Corroded = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Insert_Condition_InsertFell":
                                    inspection.Insert_Condition_InsertFell = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Insert_Condition_Leaking":
                                    inspection.Insert_Condition_Leaking = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Insert_Condition_PoorlyFitting":
                                    inspection.Insert_Condition_PoorlyFitting = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Insert_Condition_Sound":
                                    inspection.Insert_Condition_Sound = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                
                                case "Adjustment_Ring_Type":
                                    inspection.Adjustment_Ring_Type = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Adjustment_Ring_Material":
                                    inspection.Adjustment_Ring_Material = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Ring_Condition_Broken":
                                    // The ring, frame and seal flags that follow share the
                                    // Convert.ToBoolean rules given at the insert flags, while the
                                    // surface and cover flags above go through DBObj2Bool.
                                    inspection.Ring_Condition_Broken = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Ring_Condition_Corroded":
                                    inspection.Ring_Condition_Corroded = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Ring_Condition_Cracked":
                                    inspection.Ring_Condition_Cracked = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Ring_Condition_Leaking":
                                    inspection.Ring_Condition_Leaking = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Ring_Condition_PoorInstall":
                                    inspection.Ring_Condition_PoorInstall = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Ring_Condition_Sound":
                                    inspection.Ring_Condition_Sound = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                
                                case "Adjustment_Ring_Height":
                                    inspection.Adjustment_Ring_Height = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                
                                case "Frame_Material":
                                    inspection.Frame_Material = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Frame_Bearing_Surface_Width":
                                    inspection.Frame_Bearing_Surface_Width = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Frame_Bearing_Surface_Depth":
                                    inspection.Frame_Bearing_Surface_Depth = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Frame_Clear_Open_Diam":
                                    inspection.Frame_Clear_Open_Diam = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Frame_Clear_Open_Width":
                                    inspection.Frame_Clear_Open_Width = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Frame_Condition_Broken":
                                    inspection.Frame_Condition_Broken = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Frame_Condition_Coated":
                                    inspection.Frame_Condition_Coated = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Frame_Condition_Corroded":
                                    inspection.Frame_Condition_Corroded = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Frame_Condition_Cracked":
                                    inspection.Frame_Condition_Cracked = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Frame_Condition_Missing":
                                    inspection.Frame_Condition_Missing = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Frame_Condition_Sound":
                                    inspection.Frame_Condition_Sound = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                
                                case "Seal_Condition_Cracked":
                                    inspection.Seal_Condition_Cracked = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Seal_Condition_Loose":
                                    inspection.Seal_Condition_Loose = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Seal_Condition_Missing":
                                    inspection.Seal_Condition_Missing = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Seal_Condition_Offset":
                                    inspection.Seal_Condition_Offset = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                case "Seal_Condition_Sound":
                                    inspection.Seal_Condition_Sound = Convert.ToBoolean(row[column.ColumnName]);
                                    break;
                                
                                case "Frame_Offset_Distance":
                                    inspection.Frame_Offset_Distance = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Frame_Seal_Inflow":
                                    inspection.Frame_Seal_Inflow = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Frame_Depth":
                                    inspection.Frame_Depth = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                
                                case "Chimney_Present":
                                    inspection.Chimney_Present = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Chimney_Material1":
                                    inspection.Chimney_Material1 = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Chimney_Material2":
                                    inspection.Chimney_Material2 = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Chimney_InI":
                                    inspection.Chimney_InI = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Chimney_Clear_Opening":
                                    inspection.Chimney_Clear_Opening = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Chimney_Depth":
                                    inspection.Chimney_Depth = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Chimney_Lining_Interior":
                                    inspection.Chimney_Lining_Interior = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Chimney_Lining_Exterior":
                                    inspection.Chimney_Lining_Exterior = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Chimney_Condition":
                                    inspection.Chimney_Condition = Convert.ToString(row[column.ColumnName]);
                                    break;
                                
                                case "Cone_Type":
                                    inspection.Cone_Type = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Cone_Material":
                                    inspection.Cone_Material = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Cone_Depth":
                                    inspection.Cone_Depth = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Cone_Lining_Interior":
                                    inspection.Cone_Lining_Interior = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Cone_Lining_Exterior":
                                    inspection.Cone_Lining_Exterior = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Cone_Condition":
                                    inspection.Cone_Condition = Convert.ToString(row[column.ColumnName]);
                                    break;
                                
                                case "Wall_Diam":
                                    inspection.Wall_Diam = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Wall_BySize":
                                    inspection.Wall_BySize = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Wall_Material":
                                    inspection.Wall_Material = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Wall_Depth":
                                    inspection.Wall_Depth = Convert.ToDouble(row[column.ColumnName]);
                                    break;
                                case "Wall_Lining_Interior":
                                    inspection.Wall_Lining_Interior = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Wall_Lining_Exterior":
                                    inspection.Wall_Lining_Exterior = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Wall_Condition":
                                    inspection.Wall_Condition = Convert.ToString(row[column.ColumnName]);
                                    break;
                                
                                case "Bench_Present":
                                    inspection.Bench_Present = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Bench_Material":
                                    inspection.Bench_Material = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Bench_Lining":
                                    inspection.Bench_Lining = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Bench_Condition":
                                    inspection.Bench_Condition = Convert.ToString(row[column.ColumnName]);
                                    break;
                                
                                case "Channel_Installed":
                                    inspection.Channel_Installed = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Channel_Material":
                                    inspection.Channel_Material = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Channel_Type":
                                    inspection.Channel_Type = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Channel_Exposure":
                                    inspection.Channel_Exposure = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Channel_Condition":
                                    inspection.Channel_Condition = Convert.ToString(row[column.ColumnName]);
                                    break;
                                
                                case "Step_Number":
                                    // Convert.ToInt32 rounds fractional numbers to the nearest
                                    // even value and throws on overflow. Overflow also drops the
                                    // row.
                                    inspection.Step_Number = Convert.ToInt32(row[column.ColumnName]);
                                    break;
                                case "Step_Material":
                                    inspection.Step_Material = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "AdditionalComponentInfo":
                                    inspection.AdditionalComponentInfo = Convert.ToString(row[column.ColumnName]);
                                    break;
                                case "Sheet_Number":
                                    // Follows the same Convert.ToInt32 rules as Year_Constructed
                                    // and Step_Number, so a fractional number is rounded and
                                    // non-integer text drops the row.
                                    inspection.Sheet_Number = Convert.ToInt32(row[column.ColumnName]);
                                    break;

                                case "IsImperial":
                                    // Decides whether the measurements of this row are read as
                                    // imperial. It only changes when the column is present and not
                                    // null.
                                    inspection.IsImperial = Convert.ToBoolean(row[column.ColumnName]);
                                    break;

                                case "WorkOrder":
                                    inspection.WorkOrder = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "Project":
                                    inspection.Project = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "Northing":
                                    // Coordinates are kept as the text given, with no numeric
                                    // parsing. Odd values therefore never drop a row.
                                    inspection.Northing = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "Easting":
                                    inspection.Easting = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "Elevation":
                                    inspection.Elevation = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "Coordinate_System":
                                    inspection.Coordinate_System = Convert.ToString(row[column.ColumnName]);
                                    break;

                                case "GPS_Accuracy":
                                    inspection.GPS_Accuracy = Convert.ToString(row[column.ColumnName]);
                                    break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Skips adding the partly filled instance. Values already set for this row
                        // are discarded with it.
                        continue;
                    }

                    // Reached only when every non-null cell of the row converted without error.
                    redata.Add(inspection);
                }

                // The list may be shorter than the table's row count, and nothing reports which
                // rows were dropped or why.
                return redata;
            }
            catch
            {
                // Any failure outside a single row, such as a null table, gives null, so callers
                // must check for null as well as for an empty list.
                return null;
            }
        }
    }
}
