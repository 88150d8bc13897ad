/*
 * Six distinct values: All 0, Selection 1, SavedSelection 2, SavedQuery 3, Overall 7,
 * UntilNextInspection 13; the other names alias the first four, AllRecords being SavedQuery.
 */
namespace CyneTra.Core.Risk;

public enum RiskScope
{
    AllAssets = All,
    All = 0,
    CurrentSelection = Selection,
    Selection = 1,
    SAVED_SELECTION = SavedSelection,
    SavedSelection = 2,
    AllRecords = SavedQuery,
    SavedQuery = 3,
    Overall = 7,
    Query = SavedQuery,
    QUERY = SavedQuery,
    Selected = Selection,
    SELECTED = Selection,
    SavedTerritory = SavedSelection,
    SelectedAsset = Selection,
    SelectedRecord = SavedSelection,
    UntilNextInspection = 13
}
