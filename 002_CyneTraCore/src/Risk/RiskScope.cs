namespace CyneTra.Core.Risk;

/// <summary>
/// All is 0, so an unset scope covers every asset.
/// </summary>
public enum RiskScope
{
    All,
    Selection,
    SAVED_SELECTION = SavedSelection,
    SavedSelection = 2,
    SavedQuery,
    AllAssets = 4,
    AllRecords = 5,
    CurrentSelection = 6,
    Overall = 7,
    Query = QUERY,
    QUERY = 8,
    Selected = SELECTED,
    SELECTED = 9,
    SavedTerritory = 10,
    SelectedAsset = 11,
    SelectedRecord = 12,
    UntilNextInspection = 13
}
