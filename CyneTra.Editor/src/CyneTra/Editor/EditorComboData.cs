/*
 * Keeps one shared list of IDs per kind of model object for the property grid's drop-downs. The
 * enum folds many alias names onto fourteen slots. EditorComboData stores one list per slot in a
 * static array, which the host fills with AppendItem and prunes with DeleteItem.
 * BaseStringConverter reads a slot's live list through GetComboValueList, while GetComboValueArray
 * builds a fresh array with optional leading entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Editor;

/// <summary>The ID lists the property grid's drop-downs offer, one per kind; the host fills them.</summary>
public enum ComboDataType
{
    /// <summary>
    /// Aliases share the value of their base name and therefore the same list: Patterns,
    /// SWMM_Pattern and JunctionPatterns all index slot 0.
    /// </summary>
    Pattern = PATTERN,
    Patterns = PATTERN,
    Witer_TimePattern = PATTERN,
    SWMM_Pattern = PATTERN,
    CODE_PATTERN = PATTERN,
    PATTERN = 0,
    JunctionPatterns = PATTERN,
    Curve = CURVE,
    CURVE = 1,
    Curves = CURVE,
    Witer_CurvePattern = CURVE,
    SurgePump = 2,
    SWMM_TimeSeries = TimeSeries,
    TimeSeriesID = TimeSeries,
    TimeSeries = 3,
    cdtTimeSeries = TimeSeries,
    CODE_TIMESERIES = TimeSeries,
    Raingage = 4,
    RainGage = Raingage,
    Gage = Raingage,
    Aquifer = 5,
    SWMM_Aquifer = Aquifer,
    Snowpack = SnowPack,
    SnowPack = 6,
    SWMM_SnowPack = SnowPack,
    UnitHydrograph = UHGroup,
    UnitHydrographData = UHGroup,
    RDIUnitHydrograph = UHGroup,
    CODE_HYDROGRAPH = UHGroup,
    UHGroup = 7,
    SWMM_UnitHydrograph = UHGroup,
    LID = LIDControl,
    LIDControl = 8,
    LidControl = LIDControl,
    SWMM_LIDControl = LIDControl,
    Street = 9,
    SWMM_Street = Street,
    SWMM_Inlet = Inlet,
    Inlet = 10,
    Transects = Transect,
    SWMM_Transect = Transect,
    Transect = 11,
    SWMM_Pollutant = Pollutant,
    INFLOW_CONSTITUENT = Pollutant,
    Pollutant = 12,
    SWMM_LandUse = Landuse,
    Landuse = 13,
    /// <summary>
    /// END is the slot count and the array length, so a new kind needs a value below it and END
    /// raised to match.
    /// </summary>
    END = 14
}

public static class EditorComboData
{
    /// <summary>
    /// A slot stays null until the first AppendItem for that kind or until the host assigns a list
    /// to it.
    /// </summary>
    public static List<string>[] ComboData = new List<string>[(int)ComboDataType.END];

    public static void Reset()
    {
        // Drops every list at once, and drop-downs show nothing until the lists are refilled.
        ComboData = new List<string>[(int)ComboDataType.END];
    }

    public static List<string> GetComboValueList(ComboDataType nType)
    {
        // Returns the live list, so changes made by a caller reach every drop-down; casting END or
        // above throws IndexOutOfRangeException.
        return ComboData[(int)nType];
    }

    /// <summary>The IDs of a kind without blanks, after a blank entry (bBlank) and sFirst when given.</summary>
    public static string[] GetComboValueArray(ComboDataType nType, bool bBlank, string sFirst = "")
    {
        List<string> pList = new List<string>();
        if (bBlank) pList.Add("");
        if (!string.IsNullOrEmpty(sFirst)) pList.Add(sFirst);
        // With the list {"", "P1", "P2"}, bBlank true and sFirst "P2", the result is {"", "P2",
        // "P1"}: blank entries and the repeated sFirst are left out of the list part.
        if (ComboData[(int)nType] != null) pList.AddRange(ComboData[(int)nType].Where(s => !string.IsNullOrEmpty(s) && s != sFirst));
        return pList.ToArray();
    }

    public static void AppendItem(ComboDataType nType, string sID)
    {
        if (string.IsNullOrEmpty(sID)) return;
        // A new list starts with an empty entry so a drop-down can offer no choice.
        if (ComboData[(int)nType] == null) ComboData[(int)nType] = new List<string> { "" };
        // The check is case-sensitive, so "p1" and "P1" are kept as two IDs.
        if (!ComboData[(int)nType].Contains(sID)) ComboData[(int)nType].Add(sID);
    }

    public static void DeleteItem(ComboDataType nType, string sID)
    {
        // Removes only the first match; a missing ID or an unfilled slot does nothing.
        ComboData[(int)nType]?.Remove(sID);
    }
}
