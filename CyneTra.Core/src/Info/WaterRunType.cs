/*
 * Run kinds, each with its own value: the first seven count 0 to 6 from Standard, the default;
 * names such as IsolationRun take separate numbers from 7 to 21.
 */
namespace CyneTra.Core.Info;

public enum WaterRunType
{
    Standard,
    Isolation,
    Earthquake,
    Wildfire,
    Outage,
    BreakAnalysis,
    Fireflow,
    BASE_RUN = 7,
    Backward = 8,
    BreakAnalysisRun = 9,
    EarthquakeRun = 10,
    FIRE_STATUS = 11,
    FireflowScenario = 12,
    InpFileOnly = 13,
    IsolationRun = 14,
    Normal = 15,
    NormalRun = 16,
    OutageRun = 17,
    ScenarioManager = 18,
    Steady = 19,
    WaterAddition = 20,
    WaterRun = 21
}
