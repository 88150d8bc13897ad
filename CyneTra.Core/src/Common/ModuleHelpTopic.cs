namespace CyneTra.Core.Common
{
    /// <summary>Topic IDs in the asset management help file.</summary>
    public enum ModuleHelpTopic
    {
        MLModelBuilding = 7
    }
}
