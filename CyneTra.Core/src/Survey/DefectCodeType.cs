/*
 * Structural 0, OnM 1, Construction 2, Miscellaneous 3 and Undefined 4 have aliases, Type_None
 * included; Container 5 and the e-prefixed names 10–14 stand alone.
 */
namespace CyneTra.Core.Survey;

public enum DefectCodeType
{
    STRUCTURAL = Structural,
    Type_None = Undefined,
    Structural = 0,
    OnM,
    Construction,
    Miscellaneous,
    Undefined,
    Container = 5,
    MS = Structural,
    OM = OnM,
    Opeational = OnM,
    eAssetInspected = 10,
    eConstructionFeature = 11,
    eMiscellaneous = 12,
    eOandM = 13,
    eStructuralDefect = 14
}
