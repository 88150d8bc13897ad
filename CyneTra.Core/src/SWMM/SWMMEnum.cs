using System;
using System.Linq;

namespace CyneTra.Core.SWMM;

/// <summary>
/// Ok is 0, so a default SWMMErrorCode means no error. Every other code carries an explicit value,
/// so those values stay fixed even if members are reordered.
/// </summary>
public enum SWMMErrorCode
{
    OK = Ok,
    // ---------------------------
    // 0. No error or Nothing to report
    // ---------------------------
    Ok = 0,
    // ---------------------------
    // System errors
    // ---------------------------
    ERR_MEMORY = 1, // Memory allocation error
    /// <summary>
    /// The comments on each member describe its condition. The values run without gaps from 1 to
    /// 103.
    /// </summary>
    ERR_KINWAVE = 2, // Ill condition kinematic wave
    // ---------------------------
    // General simulation error
    // ---------------------------
    ERR_ODE_SOLVER = 3, //ODE solver error
    /// <summary>
    /// ERR_ODE_SOLVER through ERR_FILE_SIZE continue the numbering one by one, so each name is tied
    /// to a fixed engine code.
    /// </summary>
    ERR_TIMESTEP = 4, //Time step
    ERR_SUBCATCH_OUTLET = 5, //Subcatchment outlet specification
    ERR_AQUIFER_PARAMS = 6, //Aquifer parameters
    ERR_GROUND_ELEV = 7, //Ground elevation error
    ERR_LENGTH = 8, //Conduit length
    ERR_ELEV_DROP = 9, //Elevation drop is negative
    ERR_ROUGHNESS = 10, //Conduit roughness
    ERR_BARRELS = 11, //Conduit barrels
    ERR_SLOPE = 12, //Conduit slope
    ERR_NO_XSECT = 13, //Missing cross-section parama
    ERR_XSECT = 14, //Cross-section parameters
    ERR_NO_CURVE = 15, //Referenced curve could not be found
    ERR_PUMP_LIMITS = 16, //Pump startup depth exceeds shut-off depth
    ERR_LOOP = 17, //Conduits form a loop
    ERR_MULTI_OUTLET = 18, //Outlet link specified for more than one subcatchment
    ERR_DUMMY_LINK = 19, //Dummy link specified between non-simple conveyances
    ERR_DIVIDER = 20, //Divider
    ERR_DIVIDER_LINK = 21, //Divider link required
    ERR_WEIR_DIVIDER = 22, //Weir type divider parameters
    ERR_NODE_DEPTH = 23, //Node depth exceeds maximum
    ERR_REGULATOR = 24, //Regulator parameters error
    ERR_OUTFALL = 25, //Outfall can have only one incoming link
    ERR_REGULATOR_SHAPE = 26, //Regulator link must have rectangular shape
    ERR_NO_OUTLETS = 27, //Number of outlet curves specified is too small
    ERR_UNITHYD_TIMES = 28, //UnitHyd has invalid time base
    ERR_UNITHYD_RATIOS = 29, //UnitHyd has invalid recession ratio
    ERR_RDII_AREA = 30, //RDII has invalid area
    ERR_RAIN_FILE_CONFLICT = 31, //Rainfile conflicts with another rain gage
    ERR_RAIN_GAGE_FORMAT = 32, //Rain gage data format
    ERR_RAIN_GAGE_TSERIES = 33, //Rain gage missing time series
    ERR_RAIN_GAGE_INTERVAL = 34, //Rain gage time interval
    ERR_CYCLIC_TREATMENT = 35, //Cyclic dependency in pollutant treatment
    ERR_CURVE_SEQUENCE = 36, //Curve data out-of-sequence
    ERR_TIMESERIES_SEQUENCE = 37, //Time series data out-of-sequence
    ERR_SNOWMELT_PARAMS = 38, //Snow melt climatic parameters
    ERR_SNOWPACK_PARAMS = 39, //Snow pack parameters
    ERR_LID_TYPE = 40, //LID has invalid type
    ERR_LID_LAYER = 41, //LID has missing layer
    ERR_LID_PARAMS = 42, //LID has missing parameters
    ERR_SUBCATCH_LID = 43, //Subcatchment has missing LID control
    ERR_LID_AREAS = 44, //LID areas exceed total subcatchment area
    ERR_LID_CAPTURE_AREA = 45, //LID results in no capture area
    ERR_START_DATE = 46, //Invalid starting date for a time series as specified in the [EVENT] or [TEMPERATURE] Section
    ERR_REPORT_DATE = 47, //Invalid starting date for a time series as specified in the [REPORT] Section
    ERR_REPORT_STEP = 48, //Invalid time step value for a time series as specified in the [REPORT] Section
    ERR_INPUT = 49, //Illegal numeric value found while parsing the input line
    ERR_LINE_LENGTH = 50, //Input line too long
    ERR_ITEMS = 51, //Too many input items found while parsing the line
    ERR_KEYWORD = 52, //Unrecognized keyword
    ERR_DUP_NAME = 53, //Duplicate object name
    ERR_NAME = 54, //Undefined object name
    ERR_NUMBER = 55, //Invalid numeric value
    ERR_DATETIME = 56, //Illegal date/time value found while parsing the input line
    ERR_RULE = 57, //Control rule
    ERR_TRANSECT_UNKNOWN = 58, //Unknown
    ERR_TRANSECT_SEQUENCE = 59, //Sequences or depth and station data are out of order in transect
    ERR_TRANSECT_TOO_FEW = 60, //Fewer than 2 depth and station pairs entered for transect
    ERR_TRANSECT_TOO_MANY = 61, //More than MAXTRANSECTSTATION depth and station values entered for transect
    ERR_TRANSECT_MANNING = 62, //Too many Manning's N roughness values entered for transect
    ERR_TRANSECT_OVERBANK = 63, //Overbank ineffective flow station locations are out of sequence for transect
    ERR_TRANSECT_NO_DEPTH = 64, //No depth data provided for a Natural channel transect
    ERR_TREATMENT_EXPR = 65, //Erroneous mathematical expression found for treatment function
    ERR_FILE_NAME = 66, //The .ini filename given does not end with .ini
    ERR_INP_FILE = 67, //Input file
    ERR_RPT_FILE = 68, //Report file
    ERR_OUT_FILE = 69, //Binary output file
    ERR_OUT_WRITE = 70, //Writing to binary output file
    ERR_OUT_READ = 71, //Reading from binary output file
    ERR_RAIN_FILE_SCRATCH = 72, //Scratch rainfall interface file
    ERR_RAIN_FILE_OPEN = 73, //Rainfall interface file
    ERR_RAIN_FILE_DATA = 74, //Missing rainfall file data
    ERR_RAIN_FILE_SEQUENCE = 75, //Rainfall file data are out of sequence in time
    ERR_RAIN_FILE_FORMAT = 76, //Unrecognized rainfall file format
    ERR_RAIN_IFACE_FORMAT = 77, //Could not determine if rainfall interface file uses US or SI units
    ERR_RAIN_FILE_GAGE = 78, //Mismatch between rain gage and rain file format or interval
    ERR_RUNOFF_FILE_OPEN = 79, //Runoff interface file
    ERR_RUNOFF_FILE_FORMAT = 80, //Format of runoff interface file
    ERR_RUNOFF_FILE_END = 81, //End of file reached reading runoff interface file
    ERR_RUNOFF_FILE_READ = 82, //Error reading runoff interface file
    ERR_HOTSTART_FILE_NAMES = 83, //Hotstart files to read and write have identical names
    ERR_HOTSTART_FILE_OPEN = 84, //Hotstart interface file
    ERR_HOTSTART_FILE_FORMAT = 85, //Format of hotstart interface file
    ERR_HOTSTART_FILE_READ = 86, //Error reading hotstart interface file
    ERR_NO_CLIMATE_FILE = 87, //No climate file specified in [EVAP] section
    ERR_CLIMATE_FILE_OPEN = 88, //Climate interface file
    ERR_CLIMATE_FILE_READ = 89, //Reading climate interface file
    ERR_CLIMATE_END_OF_FILE = 90, //End of file reached reading climate interface file
    ERR_RDII_FILE_SCRATCH = 91, //Scratch RDII interface file
    ERR_RDII_FILE_OPEN = 92, //RDII interface file
    ERR_RDII_FILE_FORMAT = 93, //Format of RDII interface file
    ERR_ROUTING_FILE_OPEN = 94, //External routing interface file
    ERR_ROUTING_FILE_FORMAT = 95, //Format of external routing interface file
    ERR_ROUTING_FILE_NOMATCH = 96, //A node or link in the external routing interface file is missing from the input file
    ERR_ROUTING_FILE_NAMES = 97, //External routing interface files listed in input and output files are out of sequence or missing
    ERR_TABLE_FILE_OPEN = 98, //Open look-up table interface file
    ERR_TABLE_FILE_READ = 99, //Reading look-up table interface file
    ERR_SYSTEM = 100, //Shell error
    ERR_NOT_CLOSED = 101, //Failure to close output file at end of simulation
    ERR_NOT_OPEN = 102, //No simulation results matching selected date are available
    ERR_FILE_SIZE = 103, //Simulation results not complete due to insufficient file size
    // Must always be last
    MAXERRMSG,
    NOError = Ok
}


/// <summary>
/// These explicit values run from 0 to 17. MAX_OBJ_TYPES is 18, the count of real object types, so
/// it can size per-type arrays.
/// </summary>
public enum SWMMObjectType
{
    GAGE = 0,
    SUBCATCH = 1,
    NODE = 2,
    LINK = 3,
    POLLUT = 4,
    LANDUSE = 5,
    TIMEPATTERN = 6,
    CURVE = 7,
    TSERIES = 8,
    CONTROL = 9,
    TRANSECT = 10,
    AQUIFER = 11,
    UNITHYD = 12,
    SNOWMELT = 13,
    SHAPE = 14,
    LID = 15,
    STREET = 16,
    INLET = 17,
    MAX_OBJ_TYPES = 18
}




/// <summary>
/// Each group starts at a round base (GAGE 100, SUBCATCH 200, NODE 300, LINK 400) and the following
/// members count up from it. For example, swmm_SUBCATCH_RPTFLAG is 206 and swmm_LINK_RPTFLAG is
/// 414. A group that grew past 99 members would overlap the next base.
/// </summary>
public enum SWMMProperty
{
    // Export variables used in output.c
    /// GAGE variables
    swmm_GAGE_RAINFALL = 100,

    /// SUBCATCHMENT variables
    swmm_SUBCATCH_AREA = 200,
    /// <summary>
    /// Implicit values continue from swmm_SUBCATCH_AREA at 200, so swmm_SUBCATCH_RAINGAGE is 201
    /// and swmm_SUBCATCH_RUNOFF is 205.
    /// </summary>
    swmm_SUBCATCH_RAINGAGE,    // Index of rain gage
    swmm_SUBCATCH_RAINFALL,    // Subcatchment rainfall rate (ft/sec)
    swmm_SUBCATCH_EVAP,        // Subcatchment evap rate (ft/sec)
    swmm_SUBCATCH_INFIL,       // Subcatchment infil rate (ft/sec)
    swmm_SUBCATCH_RUNOFF,      // Subcatchment runoff rate (ft3/sec)
    swmm_SUBCATCH_RPTFLAG,

    /// NODE variables
    swmm_NODE_TYPE = 300,
    /// <summary>
    /// Implicit values continue from swmm_NODE_TYPE at 300, so swmm_NODE_DEPTH is 303 and
    /// swmm_NODE_OVERFLOW is 308.
    /// </summary>
    swmm_NODE_ELEV,
    swmm_NODE_MAXDEPTH,
    swmm_NODE_DEPTH,           // Node depth (ft)
    swmm_NODE_HEAD,            // Node hydraulic head (ft)
    swmm_NODE_VOLUME,          // Node volume (ft3)
    swmm_NODE_LATFLOW,         // Node lateral inflow (cfs)
    swmm_NODE_INFLOW,          // Node total inflow (cfs)
    swmm_NODE_OVERFLOW,        // Node overflow (cfs)
    swmm_NODE_RPTFLAG,

    /// LINK variables
    swmm_LINK_TYPE = 400,
    /// <summary>
    /// Implicit values continue from swmm_LINK_TYPE at 400, so swmm_LINK_FLOW is 410 and
    /// swmm_LINK_TOPWIDTH is 413.
    /// </summary>
    swmm_LINK_NODE1,
    swmm_LINK_NODE2,
    swmm_LINK_LENGTH,
    swmm_LINK_SLOPE,
    swmm_LINK_FULLDEPTH,
    swmm_LINK_FULLFLOW,
    swmm_LINK_SETTING,
    swmm_LINK_TIMEOPEN,
    swmm_LINK_TIMECLOSED,
    swmm_LINK_FLOW,            // Link flow rate (cfs)
    swmm_LINK_DEPTH,           // Link flow depth (ft)
    swmm_LINK_VELOCITY,        // Link flow velocity (ft/sec)
    swmm_LINK_TOPWIDTH,        // Link flow top width (ft)
    swmm_LINK_RPTFLAG,


    /// SYSTEM variables
    swmm_STARTDATE = 0,
    /// <summary>
    /// System variables restart at 0, so swmm_CURRENTDATE is 1 and swmm_NOREPORT is 7. These values
    /// do not collide with the groups based at 100 and above.
    /// </summary>
    swmm_CURRENTDATE,
    swmm_ELAPSEDTIME,
    swmm_ROUTESTEP,
    swmm_MAXROUTESTEP,
    swmm_REPORTSTEP,
    swmm_TOTALSTEPS,
    swmm_NOREPORT,

    /// <summary>
    /// This continues the system sequence, so its value is 8.
    /// </summary>
    swmm_FLOWUNITS,
}

/// <summary>
/// The values match the numbers in the trailing comments, from CFS at 0 to MLD at 5. US units come
/// first, then SI units.
/// </summary>
public enum SWMMFlowUnit
{
    Cfs = CFS,
    CFS = 0, //0 ft3/sec
    GPM, //1 gal/min
    MGD, //2 mgal/day
    CMS, //3 m3/sec
    LPS, //4 liters/sec
    MLD, //5 mliters/day
    USUnit_L = 6
}


/// <summary>
/// CONDUIT is explicitly 0, and the remaining members follow as 1 to 4.
/// </summary>
/// <summary>Link kinds by their sewer asset type number, so they share a switch with SWMMNodeType.</summary>
public enum SWMMLinkType
{
    CONDUIT = CyneTra.Core.Common.SewerAssetType.Conduit,
    PUMP = CyneTra.Core.Common.SewerAssetType.Pump,
    ORIFICE = CyneTra.Core.Common.SewerAssetType.Orifice,
    WEIR = CyneTra.Core.Common.SewerAssetType.Weir,
    OUTLET = CyneTra.Core.Common.SewerAssetType.Outlet
}
/// <summary>
/// JUNCTION is explicitly 0, so OUTFALL is 1, STORAGE is 2 and DIVIDER is 3.
/// </summary>
public enum SWMMNodeType
{
    JUNCTION = 0,
    OUTFALL,
    STORAGE,
    DIVIDER
}

// Node result index type
public enum SWMMNodeSumFldIndex
{
    /// <summary>
    /// Values follow position, from AvgDepth at 0 to MinDepthBlowRim at 17. Ceiling is 18, the
    /// number of summary fields, so it can size result columns. New fields go before Ceiling.
    /// </summary>
    AvgDepth = 0,
    MaxDepth,
    MaxHead,
    MaxDepthTime,
    MaxLatInflow,
    MaxTotalInflow,
    MaxInflowTime,
    LatInflowVol,
    TotalInflowVol,
    BalanceErr,
    FloodedHr,
    MaxFlooding,
    MaxFloodingTime,
    TotalFloodedVol,
    MaxPondedDepth,
    SurchargedHr,
    MaxHeightAboveCrown,
    MinDepthBlowRim,
    Ceiling
}

public enum SWMMLinkSumFldIndex
{
    /// <summary>
    /// Values follow position, from MaxFlow at 0 to AvgDD at 11. Ceiling is 12, the number of
    /// summary fields. New fields go before Ceiling.
    /// </summary>
    MaxFlow = 0,
    MaxFlowTime,
    MaxVelocity,
    MaxCapacity,
    MaxDepth,
    MaxDD,
    RemainCapacity,
    Slope,
    ProposedSize,
    MaxExceedDD,
    AvgFlow,
    AvgDD,
    Ceiling
}

public enum SWMMSubcatchSumFldIndex
{
    /// <summary>
    /// Values follow position, from TotalPrecip at 0 to PeakRunoff at 3. Ceiling is 4, the number
    /// of summary fields.
    /// </summary>
    TotalPrecip = 0,
    TotalEvap,
    TotalInfil,
    PeakRunoff,
    Ceiling
}


/// <summary>
/// None is 0 and Save is 1, so a flag that is never set means nothing is saved.
/// </summary>
public enum SWMMSaveFlag
{
    None = 0,
    Save = 1,
    EN_SAVE = Save
}

/// <summary>
/// Subcatchment is 0, so None, at 5, is not the default value. eLink stands before Link so Mono
/// prints Link.
/// </summary>
public enum SWMMOutputSectionType { Subcatchment, Node, eLink = Link, Link = 2, Pollutant, System, None,
 Outfall = 6,
 eNode = Node,
 ePollutant = Pollutant,
 eSubCatchment = Subcatchment
}

/// <summary>Depth units of a sewer depth series: feet or meters.</summary>
public enum DepthUnits
{
    Feet = 0,
    Meters = 1
}

/// <summary>
/// Positions of a conduit's summary values (its text-file columns), as Conduit.GetSummaryValue
/// reads them; 7 is the slope.
/// </summary>
public static class ConduitTextFileColumn
{
    public const int Slope = 7;
}
