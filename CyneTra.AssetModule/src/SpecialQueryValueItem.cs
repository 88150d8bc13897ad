namespace CyneTra.AssetModule
{
    /// <summary>One value a special rehab query can test, with the text the value builder lists.</summary>
    public class SpecialQueryValueItem
    {
        public string Value { get; set; } = "";
        public string DisplayText { get; set; } = "";

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
