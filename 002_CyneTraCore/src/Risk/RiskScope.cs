namespace CyneTra.Core.Risk;

/// <summary>
/// All is 0, so an unset scope covers every asset.
/// </summary>
public enum RiskScope
{
    All,
    Selection,
    SavedSelection,
    SavedQuery
}
