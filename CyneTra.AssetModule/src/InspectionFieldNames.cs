namespace CyneTra.AssetModule
{
    /// <summary>
    /// Field names of the inspection defect and draft-rehab feature classes.
    /// </summary>
    internal static class DataField
    {
        public const string Shape = "Shape";
        public const string InspectionName = "InspectionName";
        public const string InspectionID = "InspectionID";
        public const string InspectionIDs = "InspectionIDs";
        public const string ConditionID = "ConditionID";
        public const string ConditionIDs = "ConditionIDs";
        public const string Distance = "Distance";
        public const string Code = "Code";
        public const string Length = "Length";
        public const string isConnection = "isConnection";
        public const string DraftRehabMethod = "DraftRehabMethod";
        public const string Cost = "Cost";
        public const string Video = "Video";
    }

    /// <summary>
    /// Names of the inspection properties written to the defect feature classes.
    /// </summary>
    internal static class inspectPropertyName
    {
        public const string AssetID = "AssetID";
    }
}
