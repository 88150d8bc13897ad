using CyneTra.Core.Utl;
using System;

namespace CyneTra.Core.Common
{
    public enum WaterAssetType
    {
        Junction,
        Tank,
        Reservoir,
        Pump,
        Valve,
        Pipe
    }

    public enum SewerAssetType
    {
        Junction,
        Outfall,
        Divider,
        Storage,
        Pump,
        Orifice,
        Weir,
        Outlet,
        Conduit,
        Subcatchment,
        Raingage,
        Mesh
        
    }

    public enum EditTableType
    {
        InflowDirect,
        InflowDWF,
        InflowDRII,
        Control,
        PatternHeader,
        PatternDetail,
        UHHeader,
        UHDetail,
        Infiltration,
        GroundWater
    }

    public enum AssetCategory
    {
        Water,

        Sewer,
        Storm,
        Other
    }


    /// <summary>
    /// None is -1 so it sits outside the From (0) and To (1) positions.
    /// </summary>
    public enum NodePosition
    {
        None=-1,
        From, To
    }


    public enum COFType
    {
        Attribute,
        Proximity,
        Crossing,
        DigitalTwin,
        Selection,
        ExternalLayer,
        ExternalTable,
        Inspection,
        DDM,
        SavedQuery,
        PeakCOFLOF
    }

    public enum EditType
    {
        Added,
        Modified,
        Deleted
    }

    public enum MessageCategory
    {
        Debug,
        Exception,
        Info,
        Warn,
        Error,
        Element
    }

    /// <summary>
    /// Closed is 0, so a new LinkCondition defaults to Closed.
    /// </summary>
    public enum LinkStatus
    {
        Closed,
        Open
    }

    /// <summary>
    /// None is 3, leaving 2 unused; stored values depend on these numbers.
    /// </summary>
    public enum ValveStatus
    {
        Closed,
        Open,
        None=3
    }
    public enum RiskLevel
    {
        Negligible,
        Low,
        Medium,

        High,
        Extreme

    }


    public enum PredictionHorizon
    {
        FiveYears,
        TenYears,
        FifteenYears,
        TwentyYears,
        ThirtyYears

    }
}
