/*
 * Models rehab decision trees, the edges between their nodes, and the settings and results of
 * grouping pipes into projects. Each ProcessInfo is a tree node: ID and ParendID link it to its
 * parent, Condition says whether it sits on the parent's Yes or No branch, and a node is either a
 * test (IsAction false, with a QueryInfo) or an action (IsAction true, with an Action label).
 * GetWaterDecisionTreeSeed and GetSewerDecisionTreeSeed return ready-made trees as flat lists in
 * that form. ProjectManagementInfo holds project sizing limits and ProjectGrouping rules, and
 * resolves which risk normalization applies; ProjectContainer holds one resulting project's
 * totals.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Risk;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Rehab
{
    /// <summary>
    /// A node stores its parent's ID rather than references to its children, so a tree is rebuilt
    /// by matching ParendID against ID across the list, and two children of the same parent are
    /// told apart by Condition.
    /// </summary>
    public class ProcessInfo
    {
        /// <summary>
        /// Input, YesComments and NoComments are public fields, not properties. They are kept out
        /// of database mapping but have no JsonIgnore, so Newtonsoft still writes them to JSON.
        /// </summary>
        [NotMapped]
        public List<string> Input;
        /// <summary>
        /// YesAssetList is excluded from both the database and JSON, so it holds in-memory data
        /// only.
        /// </summary>
        [NotMapped]
        [JsonIgnore]       
        public List<string> YesAssetList;
        [NotMapped]
        public string YesComments;
        [NotMapped]
        public string NoComments;
        /// <summary>
        /// Marked as a database-generated identity, yet both constructors already assign a new
        /// Guid, so every instance has a non-empty UID before it is saved.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual Guid UID { get; set; }
        /// <summary>
        /// In the seeds, IDs are numeric strings unique within one tree. ParendID names one of
        /// them, and the root uses an empty ParendID.
        /// </summary>
        public string ID { get; set; }
        public string AssetCategory { get; set; }
        public int AssetType { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The seeds put "Yes" or "No" here for the branch of the parent test this node hangs from;
        /// the root leaves it null.
        /// </summary>
        public string Condition { get; set; }
        /// <summary>
        /// True for leaves that carry an Action label; false for test nodes that carry a TableName
        /// and a query.
        /// </summary>
        public bool IsAction { get; set; }
        /// <summary>
        /// In the seeds the table matches the query's data source: an asset table for Attribute,
        /// "Risk" for Risk and "Inspection" for Inspection.
        /// </summary>
        public string TableName { get; set; }
        public string  ParendID { get; set; }
        /// <summary>
        /// QueryExpression and DataSource below both read through QueryInfo, so it must not be
        /// null. Both constructors create one for the node's asset type, and the seed test nodes
        /// replace it in their initializers.
        /// </summary>
        [NotMapped]
        public CyneTra.Core.Info.QueryInfo QueryInfo { get; set; }
        public string Action { get; set;}
        /// <summary>
        /// Recomputed from the current QueryInfo on every read, so it follows any later change to
        /// the query's fields.
        /// </summary>
        public string QueryExpression => QueryInfo.GetQueryStatement(true);
        public DataSourceType DataSource => QueryInfo.DataSourceType;
        /// <summary>
        /// The seeds set no layout, so HasDiagramLayout stays false and position and size stay at
        /// zero until something assigns them.
        /// </summary>
        public bool HasDiagramLayout { get; set; }

        public float DiagramX { get; set; }
        public float DiagramY { get; set; }
        public float DiagramWidth { get; set; }
        public float DiagramHeight { get; set; }
        /// <summary>
        /// Tells a missing list from an empty one: a null Input yields null, and an empty list
        /// yields 0.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public int? InputCount 
        {
            get 
            {
                if (Input == null)
                    return null;
                else
                    return Input.Count;
            } 
        }
        /// <summary>
        /// These branch, path and comment properties are neither mapped nor serialized, so they are
        /// lost on save or on a JSON round trip.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public List<string> IngoingBranches { get; set; }
        [NotMapped]
        [JsonIgnore]
        public string YesBranch { get; set; }
        [NotMapped]
        [JsonIgnore]
        public string NoBranch { get; set; }
        [NotMapped]
        [JsonIgnore]
        public string Path { get; set; }
        [NotMapped]
        [JsonIgnore]
        public string Comments { get; set; }
        /// <summary>
        /// The query is built for the given asset type, but AssetCategory is fixed to "Water"
        /// whatever nAssetType is.
        /// </summary>
        public ProcessInfo(int nAssetType) 
        {
            UID = Guid.NewGuid();
            AssetType = nAssetType;
            QueryInfo = new CyneTra.Core.Info.QueryInfo(nAssetType);
            AssetCategory = "Water";
        }
        /// <summary>
        /// Defaults match the water seed: asset type 5, category "Water", and a QueryInfo for type
        /// 5.
        /// </summary>
        public ProcessInfo()
        {
            UID = Guid.NewGuid();
            AssetCategory = "Water";
            AssetType = 5;
            QueryInfo = new CyneTra.Core.Info.QueryInfo(AssetType);
        }

        /// <summary>
        /// Builds a chain of tests on type-5 assets in which each No branch leads to the next test
        /// and each Yes branch ends in an action. Every test node has both a Yes and a No child.
        /// Example: a pipe installed in 1960 with RiskLevel 5 fails node 1, matches node 3 and ends
        /// at node 5, "Replace High Risk".
        /// </summary>
        public static List<ProcessInfo> GetWaterDecisionTreeSeed()
        {
            List<ProcessInfo> res = new List<ProcessInfo>();
            // Root test: assets with InstallationYear below 1950 take the Yes branch to node 2.
            res.Add(new ProcessInfo(5) { ID="1", ParendID="",
            IsAction = false, Description = "Life Cycle Replacement", TableName = "wPressurizedMain", QueryInfo = new Info.QueryInfo(5) { DataSourceType = DataSourceType.Attribute,
            Field1 = "InstallationYear",FieldOperation1 = Info.CompareFieldOperation.Less,CompareValue1=1950}});
            // Action nodes set no QueryInfo, so they keep the default one the constructor built
            // for type 5.
            res.Add(new ProcessInfo(5) { ID = "2", ParendID = "1", Condition = "Yes",
                IsAction = true, Description = "Replace", Action="Replace" });
            // Reached only by assets that did not match node 1; it tests RiskLevel above 4.
            res.Add(new ProcessInfo(5) { ID = "3", ParendID = "1",Condition = "No",
            IsAction = false, Description = "Check High Risk Pipes", TableName = "Risk", QueryInfo = new Info.QueryInfo(5) { DataSourceType = DataSourceType.Risk,
            Field1 = "RiskLevel", FieldOperation1 = Info.CompareFieldOperation.Greater, CompareValue1 = 4 }});
            // Yes when BreakCount is above 4.
            res.Add(new ProcessInfo(5) { ID = "4", ParendID = "3", Condition = "No",
            IsAction = false, Description = "Greater than 3 breaks", TableName = "wPressurizedMain", QueryInfo = new Info.QueryInfo(5) {DataSourceType = DataSourceType.Attribute,
            Field1 = "BreakCount", FieldOperation1 = Info.CompareFieldOperation.Greater, CompareValue1 = 4}});
            res.Add(new ProcessInfo(5) { ID = "5", ParendID = "3", Condition = "Yes",
            IsAction = true, Description = "Replace High Risk", Action="Replace" });
            res.Add(new ProcessInfo(5) { ID = "6", ParendID = "4", Condition = "Yes",
            IsAction = true, Description = "Replace frequently broken pipes", Action="Replace" });
            // Comparison values can be numbers or strings. Strings are written in query-literal
            // form with their quotes included, such as this timestamp or "'Concrete'" in node 11.
            res.Add(new ProcessInfo(5) { ID = "7", ParendID = "4", Condition = "No",
            IsAction = false, Description = "Existing Paving Schedule", TableName = "wPressurizedMain",QueryInfo = new Info.QueryInfo(5) {DataSourceType = DataSourceType.Attribute,
            Field1 = "PavingSchedule", FieldOperation1 = Info.CompareFieldOperation.Less, CompareValue1 = "timestamp '2022-12-31 00:00:00'"}});
            res.Add(new ProcessInfo(5) { ID = "8", ParendID = "7", Condition = "No",
            IsAction = false, Description = "Existing CIP Schedule", TableName = "wPressurizedMain", QueryInfo = new Info.QueryInfo(5) {DataSourceType = DataSourceType.Attribute,
                Field1 = "CIPSchedule", FieldOperation1 = Info.CompareFieldOperation.Less, CompareValue1 = "timestamp '2022-12-31 00:00:00'" }});
            res.Add(new ProcessInfo(5) { ID = "9", ParendID = "7", Condition = "Yes",
            IsAction = true, Description = "Replace Pipe Within Paving Schedule", Action="Replace" });
            res.Add(new ProcessInfo(5) { ID = "10", ParendID = "8", Condition = "Yes",
            IsAction = true, Description = "Replace Pipe Within CIP Schedule", Action="CIP" });
            // IsAnd joins the two conditions, so Yes needs both Diameter at most 8 and Material
            // equal to 'Concrete'. A concrete pipe of 10 inches goes to node 12.
            res.Add(new ProcessInfo(5) { ID = "11", ParendID = "8", Condition = "No",
            IsAction = false, Description = "Small Diameter Concrete Pipes?", TableName = "wPressurizedMain", QueryInfo = new Info.QueryInfo(5) {
              DataSourceType = DataSourceType.Attribute, Field1 = "Diameter", FieldOperation1 = Info.CompareFieldOperation.LessEqual, CompareValue1 = 8,
              IsAnd = true,
              Field2 = "Material",FieldOperation2 = Info.CompareFieldOperation.Equal,CompareValue2 ="'Concrete'"}});
            // Reached only after every earlier test answered No. Yes at RiskLevel 3 or more leads
            // to engineer review.
            res.Add(new ProcessInfo(5) { ID = "12", ParendID = "11", Condition = "No",
            IsAction = false, Description = "Check Medium Risk Pipes", TableName = "Risk", QueryInfo = new Info.QueryInfo(5) { DataSourceType = DataSourceType.Risk,
            Field1 = "RiskLevel", FieldOperation1 = Info.CompareFieldOperation.GreaterEqual, CompareValue1 = 3 }});
            res.Add(new ProcessInfo(5) { ID = "13", ParendID = "11", Condition = "Yes",
            IsAction = true, Description = "Replace Small Diameter Concrete Pipes", Action="Replace" });
            res.Add(new ProcessInfo(5) { ID = "14", ParendID = "12", Condition = "Yes",
            IsAction = true, Description = "Review Medium Risk Pipes", Action="Engineer Review" });
            // Only node 12's No branch leads here, so Yes means RiskLevel is at least 2 but below
            // 3.
            res.Add(new ProcessInfo(5) { ID = "15", ParendID = "12", Condition = "No",
            IsAction = false, Description = "Low Risk?", TableName = "Risk", QueryInfo = new Info.QueryInfo(5) {DataSourceType = DataSourceType.Risk, Field1 = "RiskLevel",
            FieldOperation1 = Info.CompareFieldOperation.GreaterEqual, CompareValue1 = 2} });
            // Leaf 16 takes what remains after node 15, so the chain ends in an action on both
            // branches.
            res.Add(new ProcessInfo(5) { ID = "16", ParendID = "15", Condition = "No",
            IsAction = true, Description = "No Action on Pipes with Negligible Risk", Action="No Action" });
            res.Add(new ProcessInfo(5) { ID = "17", ParendID = "15", Condition = "Yes",
            IsAction = true, Description = "Review Low Risk Pipes", Action="Engineering Review" });
            return res;
        }
        /// <summary>
        /// Builds a type-8 tree whose root checks the dOverD ratio and then splits on inspection.
        /// Its Yes branch tests inspection scores, and its No branch runs risk, paving, CIP and
        /// medium-risk tests. Example: dOverD 0.5, inspected, StructuralPeakScore 4 gives node 1
        /// No, 3 Yes, 14 No, 16 Yes and ends at node 17, "Point Repair".
        /// </summary>
        public static List<ProcessInfo> GetSewerDecisionTreeSeed(string sAssetIDField = "FacilityID") 
        {
            List<ProcessInfo> res = new List<ProcessInfo>();
            // Assets with dOverD above 0.75 take the Yes branch to a replacement.
            res.Add(new ProcessInfo(8) { ID = "1", ParendID = "",
            IsAction = false, Description = "Upsize?", TableName = "wGravityMain", QueryInfo = new Info.QueryInfo(8) { DataSourceType = DataSourceType.Attribute,
            Field1 = "dOverD", FieldOperation1 = Info.CompareFieldOperation.Greater, CompareValue1 = 0.75}});
            res.Add(new ProcessInfo(8) { ID = "2", ParendID = "1", Condition = "Yes",
                IsAction = true, Description = "Replace", Action="Replace" });
            res.Add(new ProcessInfo(8) { ID = "3", ParendID = "1", Condition = "No",
            IsAction = false, Description = "Has CCTV?", TableName = "Inspection", QueryInfo = new Info.QueryInfo(8) {DataSourceType = DataSourceType.Inspection,
            Field1 = "PipeID", FieldOperation1 = Info.CompareFieldOperation.NotEqual,CompareValue1 = ""}});            
            // Start of the No branch of node 3: a chain of risk and schedule tests like the water
            // tree, each No moving on to the next test.
            res.Add(new ProcessInfo(8) { ID = "5", ParendID = "3", Condition = "No",
            IsAction = false, Description = "Check High Risk Pipes", TableName = "Risk", QueryInfo = new Info.QueryInfo(8) { DataSourceType = DataSourceType.Risk,
            Field1 = "RiskLevel", FieldOperation1 = Info.CompareFieldOperation.Greater, CompareValue1 = 4} });
            // High-risk assets on this branch get a CCTV action rather than a replacement.
            res.Add(new ProcessInfo(8) { ID = "6", ParendID = "5", Condition = "Yes",
            IsAction = true, Description = "CCTV High Risk Pipes", Action = "CCTV" });
            res.Add(new ProcessInfo(8) { ID = "7", ParendID = "5", Condition = "No",
            IsAction = false, Description = "Existing Paving Schedule", TableName = "wGravityMain",QueryInfo = new Info.QueryInfo(8) {DataSourceType = DataSourceType.Attribute,
            Field1 = "PavingSchedule", FieldOperation1 = Info.CompareFieldOperation.Less, CompareValue1 = "timestamp '2022-12-31 00:00:00'"}});
            res.Add(new ProcessInfo(8) { ID = "8", ParendID = "7", Condition = "No", 
            IsAction = false, Description = "Existing CIP Schedule", TableName = "wGravityMain", QueryInfo = new Info.QueryInfo(8) {DataSourceType = DataSourceType.Attribute,
                Field1 = "CIPSchedule", FieldOperation1 = Info.CompareFieldOperation.Less, CompareValue1 = "timestamp '2022-12-31 00:00:00'" }});
            res.Add(new ProcessInfo(8) { ID = "9", ParendID = "7", Condition = "Yes",
            IsAction = true, Description = "Replace Pipe Within Paving Schedule", Action="Replace" });
            res.Add(new ProcessInfo(8) { ID = "10", ParendID = "8", Condition = "Yes",
            IsAction = true, Description = "Replace Pipe Within CIP Schedule", Action="CIP" });
            res.Add(new ProcessInfo(8) { ID = "11", ParendID = "8", Condition = "No",
            IsAction = false, Description = "Check Medium Risk Pipes", TableName = "Risk", QueryInfo = new Info.QueryInfo(8) {DataSourceType = DataSourceType.Risk, Field1 = "RiskLevel", 
            FieldOperation1 = Info.CompareFieldOperation.GreaterEqual, CompareValue1 = 3} });
            res.Add(new ProcessInfo(8) { ID = "12", ParendID = "11", Condition = "Yes",
            IsAction = true, Description = "Review Medium Risk Pipes", Action="Engineer Review" });
            // Leaf 13 catches whatever the medium-risk test leaves, so this branch always ends in
            // an action.
            res.Add(new ProcessInfo(8) { ID = "13", ParendID = "11", Condition = "No",
            IsAction = true, Description = "No Action on Medium or Low Risk Pipes",Action="No Action" });
            // Start of the Yes branch of node 3. StructuralPeakScore of 5 or more leads to
            // replacement.
            res.Add(new ProcessInfo(8) { ID = "14", ParendID = "3", Condition = "Yes", IsAction = false, Description = "Level 5 Structural Defects?", TableName = "Inspection", QueryInfo = new Info.QueryInfo(8) {
            DataSourceType = DataSourceType.Inspection, Field1 = "StructuralPeakScore", FieldOperation1 = Info.CompareFieldOperation.GreaterEqual, CompareValue1 = 5} });
            res.Add(new ProcessInfo(8) { ID = "15", ParendID = "14", Condition = "Yes", IsAction = true, Description="Replace Very Bad Condition Pipes" , Action="Replace"});
            // Only node 14's No branch leads here, so Yes means StructuralPeakScore is at least 4
            // but below 5, which leads to point repair.
            res.Add(new ProcessInfo(8) { ID = "16", ParendID = "14", Condition = "No", IsAction = false ,TableName = "Inspection", QueryInfo = new Info.QueryInfo(8) {
            DataSourceType = DataSourceType.Inspection, Field1 = "StructuralPeakScore", FieldOperation1 = Info.CompareFieldOperation.GreaterEqual, CompareValue1 = 4} });
            res.Add(new ProcessInfo(8) { ID = "17", ParendID = "16", Condition = "Yes", IsAction = true, Description = "Repair Bad Condition Pipes" , Action="Point Repair"});
            // Structural tests have failed by this point; OMPeakScore above 4 leads to cleaning.
            res.Add(new ProcessInfo(8) { ID = "18", ParendID = "16", Condition = "No", IsAction=false, Description="Level 5 O&M Defects?",TableName = "Inspection", QueryInfo = new Info.QueryInfo(8) {
            DataSourceType = DataSourceType.Inspection, Field1 = "OMPeakScore", FieldOperation1 = Info.CompareFieldOperation.Greater, CompareValue1 = 4} });
            res.Add(new ProcessInfo(8) { ID = "19", ParendID = "18", Condition = "Yes", IsAction = true , Action="Cleaning", Description = "Clean Bad Service Condition Pipes"});
            // The last No in the inspected branch ends with no action.
            res.Add(new ProcessInfo(8) { ID = "20", ParendID = "18", Condition = "No", IsAction = true, Description = "No Action on Fine Condition Pipes", Action = "No Action" });

            return res;
        }


    }
    /// <summary>
    /// A directed edge from one node ID to another, labelled with the branch it represents.
    /// </summary>
    public class ConnectorInfo
    {
        public string FromID { get; set; }
        public string ToID { get; set; }
        public string Condition { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Condition alone when Comments is null or empty, otherwise the two joined by a colon.
        /// Example: Condition "Yes" and Comments "high risk" give "Yes: high risk".
        /// </summary>
        public string Text 
        { 
            get 
            {
                if (string.IsNullOrEmpty(Comments))
                    return Condition;
                else
                    return Condition + ": " + Comments;
            }
        }
        public ConnectorInfo(string sFrom, string sTo, string sCondition, string sComments) 
        {
            FromID = sFrom;
            ToID = sTo;
            Condition = sCondition;
            Comments = sComments;
        }
    }
    /// <summary>
    /// Single Project Container
    /// </summary>
    public class ProjectContainer
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public double Length { get; set; }
        /// <summary>
        /// DisplayName supplies the caption shown in grids and property views, e.g. "Isolated
        /// Customers" for IsolateCount.
        /// </summary>
        [DisplayName("Isolated Customers")]
        public int IsolateCount { get; set; }
        [DisplayName("Low Pressure Customers")]
        public int LowPressCount { get; set; }
        public double Cost { get; set; }
        /// <summary>
        /// Average risk score by pipe length
        /// </summary>
        [DisplayName("Risk Score")]
        public float AverageRiskScore { get; set; }
        /// <summary>
        /// Average normalized risk score by pipe length, only meaningful if no valid value for IsolateCount and LowPressCount
        /// </summary>
        [DisplayName("Normalized Risk")]
        public float AverageNormalizedRisk { get; set; }

        /// <summary>
        /// Minimum risk level 
        /// </summary>
        public RiskLevel? MinimumRiskLevel { get; set; }
        /// <summary>
        /// Maximum risk level
        /// </summary>
        public RiskLevel MaximumRiskLevel { get; set; }
        /// <summary>
        /// CIP starts as an empty list from the constructor, while EligiblePipes starts null until
        /// assigned.
        /// </summary>
        public List<RehabPlan> CIP { get; set; }
        public List<string> EligiblePipes { get; set; }

        public ProjectContainer() 
        {
            CIP = new List<RehabPlan>();            
        }

    }
    public class ProjectGrouping
    {
        /// <summary>
        /// Kept in a private field behind get and set methods rather than a public property, so
        /// property-based mapping and JSON serialization leave it out. It stays at -1 until
        /// SetFieldIndex is called.
        /// </summary>
        private int m_nFieldIndex = -1;
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual Guid UID { get; set; }
        public int Priority { get; set; }
        public string Name { get; set; }
        public ProjectGroupingType GroupingType { get; set; }
        public string Field { get; set; }
        public double Buffer { get; set; }

        public int GetFieldIndex()
        {
            return m_nFieldIndex;
        }
        public void SetFieldIndex(int nIndex)
        {
            m_nFieldIndex = nIndex;
        }
        public ProjectGrouping()
        {
            UID = Guid.NewGuid();
        }
        /// <summary>
        /// Returns two default rules: Connectivity at priority 1 with a buffer of 5.0 and no field,
        /// and an attribute grouping at priority 3 on the "MATERIAL" field with a buffer of 0.
        /// </summary>
        public static List<ProjectGrouping> GetProjectGroupingSeeds()
        {
            List<ProjectGrouping> res = new List<ProjectGrouping>();
            res.Add(new ProjectGrouping() { Priority = 1, Name = "Connectivity", GroupingType = ProjectGroupingType.Connectivity, Buffer = 5.0 });
            res.Add(new ProjectGrouping() { Priority = 3, Name = "Material", GroupingType = ProjectGroupingType.Attribute, Field ="MATERIAL" });
            return res;
        }
    }
    public class ProjectManagementInfo
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public ProjectGroupingMethod GroupingMethod { get; set; }
        public int ProjectSizingMethod { get; set; }        
        public double ProjectMaxBudget { get; set; }
        public double ProjectMaxLength { get; set; }
        /// <summary>
        /// The name is used as it stands; the constructor sets it to RiskLevel.High.
        /// </summary>
        public RiskLevel ProjectMaxRiskLeve { get; set; }
        public int ProjectMaxTracingLinks { get; set; }
        public double ProjectMaxSearchDistance { get; set; }
        public bool ProjectNormalizeRisk { get; set; }
        public bool ProjectApplyRiskWeighting { get; set; }
        public GroupRiskNormMethod ProjectRiskNormMethod { get; set; }
        /// <summary>
        /// Groupings for grouping method using customized grouping attribution options
        /// </summary>
        public List<ProjectGrouping> Groupings { get; set; }
        /// <summary>
        /// Project List
        /// </summary>
        public List<ProjectContainer> Projects { get; set; }
        /// <summary>
        /// Defaults: grouping by rules, sizing method 0, a budget of 500000, a length of 10000, a
        /// search distance of 1000, 3 tracing links, risk weighting on, and count-based
        /// normalization with normalization off. Both lists start empty rather than null.
        /// </summary>
        public ProjectManagementInfo() 
        {
            GroupingMethod = ProjectGroupingMethod.GroupingRules;
            ProjectSizingMethod = 0;            
            ProjectMaxRiskLeve = RiskLevel.High;
            ProjectMaxBudget = 500000;
            ProjectMaxLength = 10000;
            ProjectMaxSearchDistance = 1000;
            ProjectMaxTracingLinks = 3;
            ProjectNormalizeRisk = false;
            ProjectApplyRiskWeighting = true;
            ProjectRiskNormMethod = GroupRiskNormMethod.Count;
            Groupings = new List<ProjectGrouping>();
            Projects = new List<ProjectContainer>();
        }
        public bool GetProjectApplyRiskWeighting()
        {
            return ProjectApplyRiskWeighting;
        }
        /// <summary>
        /// Resolves the method actually used. Count together with ProjectNormalizeRisk becomes
        /// Length; Length, IsolatedCustomers and LowPressureCustomers are returned as they are,
        /// whatever the flag says; anything else becomes Count. Example: the defaults (Count,
        /// false) give Count, and turning the flag on gives Length.
        /// </summary>
        public GroupRiskNormMethod GetProjectRiskNormMethod() 
        {
            if (ProjectRiskNormMethod == GroupRiskNormMethod.Count && ProjectNormalizeRisk)
                return GroupRiskNormMethod.Length;
            else if (ProjectRiskNormMethod == GroupRiskNormMethod.Length || ProjectRiskNormMethod == GroupRiskNormMethod.IsolatedCustomers ||
                ProjectRiskNormMethod == GroupRiskNormMethod.LowPressureCustomers)
                return ProjectRiskNormMethod;
            else
                return GroupRiskNormMethod.Count;
        }
    }
    public class RehabAssetInfo
    {
        public string AssetID { get; set; }
        /// <summary>
        /// Material
        /// </summary>
        public string Material { get; set; }
        /// <summary>
        /// Nominal Diameter(Inch)
        /// </summary>
        public double Diameter { get; set; }
        /// <summary>
        /// Length
        /// </summary>
        public double Length { get; set; }
        /// <summary>
        /// Install year
        /// </summary>
        public int InstallYear { get; set; }
        /// <summary>
        /// depth
        /// </summary>
        public double Depth { get; set; }
        /// <summary>
        /// Points is typed as object, so callers must know its runtime type before using it.
        /// </summary>
        public object Points { get; set; }      
        public string PipeSize { get; set; }
        public string ManholeType { get; set; }
    }
}
