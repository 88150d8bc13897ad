namespace CyneTra.Editor.SWMM;

// Option and type keywords of the SWMM input file. The numbered members are the file's own
// keywords (Enum.TryParse reads them and ToString writes them); the others are the names some
// callers use for the same value. ToString finds a value by binary search over the sorted
// members, so each group of names is ordered to make that search land on the numbered one.

public enum InfiltrationType
{
    Horton = HORTON,
    HORTON = 0,
    MODIFIED_HORTON = 1,
    ModifiedHorton = MODIFIED_HORTON,
    GREEN_AMPT = 2,
    GreenAmpt = GREEN_AMPT,
    Modified_GreenAmpt = MODIFIED_GREEN_AMPT,
    MODIFIED_GREEN_AMPT = 3,
    CURVE_NUMBER = 4,
    CurveNumber = CURVE_NUMBER
}

public enum StorageType
{
    Functional = FUNCTIONAL,
    FUNCTIONAL = 0,
    Tabular = TABULAR,
    Curve = TABULAR,
    TABULAR = 1,
    CYLINDRICAL = 2,
    CIRCLE = CYLINDRICAL,
    CONICAL = 3,
    PARABOLOID = 4,
    PYRAMIDAL = 5
}

public enum SoilStorageThresholdType { Relative, Absolute }

/// <summary>Cross-section shapes, in the order of the shape dialog's pictures.</summary>
public enum XsectType
{
    Circular = CIRCULAR,
    CIRCULAR = 0,
    FILLED_CIRCULAR = 1,
    RECT_CLOSED = 2,
    RECT_OPEN = 3,
    Rectangular_Open = RECT_OPEN,
    Trapezoidal = TRAPEZOIDAL,
    TRAPEZOIDAL = 4,
    Triangular = TRIANGULAR,
    WeirNotch = TRIANGULAR,
    TRIANGULAR = 5,
    PARABOLIC = 6,
    Power = POWER,
    POWER = 7,
    RECT_TRIANGULAR = 8,
    RECT_ROUND = 9,
    MODBASKETHANDLE = 10,
    HORIZ_ELLIPSE = 11,
    VERT_ELLIPSE = 12,
    ARCH = 13,
    EGG = 14,
    HORSESHOE = 15,
    GOTHIC = 16,
    CATENARY = 17,
    SEMIELLIPTICAL = 18,
    BASKETHANDLE = 19,
    SEMICIRCULAR = 20,
    ForceMain = FORCE_MAIN,
    FORCE_MAIN = 21,
    Force_Main = FORCE_MAIN,
    Irregular = IRREGULAR,
    TRANSECT = IRREGULAR,
    Tsect = IRREGULAR,
    Natural = IRREGULAR,
    IRREGULAR = 22,
    River = IRREGULAR,
    CustomTransect = IRREGULAR,
    Irregular_River = IRREGULAR,
    STREET = 23,
    Street = STREET,
    CUSTOM = 24,
    ShapedChannel = CUSTOM,
    DUMMY = 25,
    CUNETTE = 26,
    OVAL = 27,
    SPRUNG_ARCH = 28
}

public enum PatternFormat
{
    MONTHLY = 0,
    DAILY = 1,
    HOURLY = 2,
    Hourly = HOURLY,
    WEEKEND = 3,
    WEEKLY = 4,
    // A new pattern (12 values) and an ArcMap import's patterns are monthly.
    Absolute = MONTHLY,
    INTERVAL = 5,
    OFFSET = 6,
    PERMONTH = MONTHLY
}

public enum CurveType
{
    STORAGE = 0,
    Storage = STORAGE,
    DIVERSION = 1,
    TIDAL = 2,
    Rating = RATING,
    RATING = 3,
    RatingCurve = RATING,
    CONTROL = 4,
    SHAPE = 5,
    WEIR = 6,
    PUMP = 7,
    Pump = PUMP
}

public enum PumpCurveType
{
    Constant_Flow = TYPE0,
    TYPE0 = 0,
    TYPE1 = 1,
    PUMP1 = TYPE1,
    TYPE2 = 2,
    PUMP2 = TYPE2,
    TYPE3 = 3,
    TYPE4 = 4,
    TYPE5 = 5,
    PV_Curve = TYPE5
}

public enum GrateType
{
    P_BAR_50 = 0,
    P_1_BAR = P_BAR_50,
    P_BAR = P_BAR_50,
    P_BAR_50X100 = 1,
    P_BAR_30 = 2,
    CURVED_VANE = 3,
    TILT_BAR_45 = 4,
    TILT_BAR_30 = 5,
    RETICULINE = 6,
    GENERIC = 7,
    // The inlet editor lists the grates from P_BAR to GENERIC_VANE, the last of them.
    GENERIC_VANE = GENERIC
}

// The inlet editor lists the throat angles from H_V to INCLINED.
public enum ThroatAngle {
    HORIZONTAL = 0,
    H_V = HORIZONTAL,
    VERTICAL = 1,
    INCLINED = 2,
    INCLINE_0_12 = INCLINED
}

/// <summary>
/// Street inlet kinds. The reader's grate group (length, width, grate) holds GRATE and DROP_GRATE,
/// its curb group (length, height, throat) CURB and DROP_CURB.
/// </summary>
public enum InletType
{
    SlottedDrain = GRATE,
    GRATE = 0,
    CurbOpening = CURB,
    CURB = 1,
    CURB_OPENING = CURB,
    COMBINATION = 2,
    CombinationGeneral = COMBINATION,
    SLOTTED = 3,
    Slotted = SLOTTED,
    SLOTTED_DRAIN = SLOTTED,
    DropGrate = DROP_GRATE,
    DROP_GRATE = 4,
    VerticalCurbOpening = DROP_CURB,
    DROP_CURB = 5,
    CUSTOM = 6,
    CustomInlet = CUSTOM
}

public enum InletPlacement {
    AUTOMATIC = 0,
    ON_GRADE = 1,
    ON_SAG = 2,
    ONSAG = ON_SAG
}

public enum StreetSides {
    ONE = 0,
    RIGHT = ONE,
    TWO = 1,
    BOTH = TWO,
    TwoSided = TWO
}

public enum EvapOption
{
    EVAP_CONSTANT = CONSTANT,
    CONSTANT = 0,
    MONTHLY = 1,
    EVAP_MONTHLY = MONTHLY,
    TIMESERIES = 2,
    EVAP_TIMESERIES = TIMESERIES,
    EVAP_TEMPERATURE = TEMPERATURE,
    TEMPERATURE = 3,
    FILE = 4,
    EVAP_FILE = FILE
}

public enum TempOption
{
    NO_DATA = 0,
    TEMP_NO_DATA = NO_DATA,
    TIMESERIES = 1,
    TEMP_TIMEFILE = TIMESERIES,
    FILE = 2,
    TEMP_FILE = FILE
}

public enum TempGHCNUnit {
    C10 = 0,
    TEMP_DEC = C10,
    C = 1,
    TEMP_C = C,
    F = 2,
    TEMP_F = F
}

public enum WindSpeedOption {
    WIND_SPEED_MONTHLY = MONTHLY,
    MONTHLY = 0,
    FILE = 1,
    WIND_SPEED_FILE = FILE
}

public enum BuildupFunctionType { NONE, POW, EXP, SAT, EXT }

public enum BuildupNormalizer { AREA, CURB }

public enum WashoffFunctionType { NONE, EXP, RC, EMC }

public enum LIDType {
    BRC = BC,
    BC = 0,
    RG = 1,
    GR = 2,
    IT = 3,
    PP = 4,
    RB = 5,
    RD = 6,
    VS = 7
}

public enum InterfaceFileType { RAINFALL, RUNOFF, HOTSTART, RDII, INFLOWS, OUTFLOWS }

public enum InterfaceFileMode { USE, SAVE }

public enum InflowPollutType {
    CONCEN = 0,
    POLLUT = CONCEN,
    MASS = 1,
    FLOW = 2,
    cfs = FLOW
}
