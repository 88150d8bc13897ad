namespace CyneTra.Application.Engine
{
    /// <summary>How much hydraulic status the water engine writes to its report (ENsetstatusreport).</summary>
    public enum StatusLevel
    {
        NoReport = 0,
        NormalReport = 1,
        FullReport = 2
    }
}
