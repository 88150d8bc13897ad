using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;

namespace CyneTra.Core.Calibration;

public class LiveModelInfo
{
    public string Name { get; set; }

    public string Description { get; set; }

    public string Parameter { get; set; }

    public string AssetID { get; set; }

    /// <summary>
    /// The hotstart path and both durations are runtime state and are not saved; ResetHotstart
    /// clears all three.
    /// </summary>
    [JsonIgnore]
    public string HotstartFilePath { get; set; }

    [JsonIgnore]
    public double Duration { get; set; }

    [JsonIgnore]
    public double LastDuration { get; set; } // last simulation duration

    public void ResetHotstart()
    {
        HotstartFilePath = "";
        Duration = 0;
        LastDuration = 0;
    }

    /// <summary>
    /// Seconds between live runs; the default of 600 gives ten minutes.
    /// </summary>
    public int LiveRunInterval { get; set; } = 600;//10 minutes;

    /// <summary>
    /// Should run model stop when there's any error in solving a time period, normally no
    /// </summary>
    public bool StopOnError { get; set; } = false;

    /// <summary>
    /// Use hotstart file for the next simulation, if the physical network hasn't been changed.
    /// Otherwise the defined hotstart file will be used anyway.
    /// </summary>
    public bool UseHotstartFile { get; set; } = false;

    public List<LiveDataItem> LiveDataItems { get; set; } = new List<LiveDataItem>();

    /// <summary>
    /// 存储投位数据
    /// </summary>
    [JsonIgnore]
    public List<TMDataPoint> LiveTSList { get; set; } = null;
}

/// <summary>
/// Pairs a live parameter with an asset ID; both are read-only in property grids.
/// </summary>
public class LiveDataItem
{
    [ReadOnly(true)]
    public string Parameter { get; set; }

    [ReadOnly(true)]
    public string AssetID { get; set; }
}
