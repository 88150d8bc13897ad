using System;
using System.Globalization;
using CyneTra.Core.Water;

namespace CyneTra.Core.Utl;

/// <summary>Model time texts and unit conversions.</summary>
public static class ModelUtl
{
    // Units per cubic foot per second, in FlowUnit order (CFS ... CMS, then litres per hour).
    private static readonly double[] m_pFlowFactors = { 1, 448.831, 0.646317, 0.538168, 1.98347, 28.3168, 1699.01, 2.44657, 101.941, 2446.58, 0.0283168, 101940.6 };
    // Units per psi, in PressureUnit order (psi, kPa, m, bar, ft).
    private static readonly double[] m_pPressureFactors = { 1, 6.89476, 0.703070, 0.0689476, 2.30665 };

    /// <summary>
    /// Seconds of a model time: "H:MM", "H:MM:SS", decimal hours ("1.5"), and clock times with AM
    /// or PM ("1:30 PM" gives 48600). Text that can't be read gives 0.
    /// </summary>
    public static int GetSeconds(this string sTime)
    {
        if (string.IsNullOrWhiteSpace(sTime)) return 0;
        string s = sTime.Trim().ToUpperInvariant();
        bool bPM = s.EndsWith("PM"), bAM = s.EndsWith("AM");
        if (bPM || bAM) s = s.Substring(0, s.Length - 2).Trim();
        double rSeconds;
        if (s.Contains(":"))
        {
            string[] p = s.Split(':');
            rSeconds = StringHandling.Str2Dbl(p[0]) * 3600 + StringHandling.Str2Dbl(p[1]) * 60 + (p.Length > 2 ? StringHandling.Str2Dbl(p[2]) : 0);
        }
        else rSeconds = StringHandling.Str2Dbl(s) * 3600;
        if (bAM || bPM)
        {
            if (rSeconds >= 12 * 3600) rSeconds -= 12 * 3600;
            if (bPM) rSeconds += 12 * 3600;
        }
        return (int)Math.Round(rSeconds);
    }

    public static double GetHours(string sTime)
    {
        return GetSeconds(sTime) / 3600.0;
    }

    /// <summary>A number of seconds as "H:MM" (bHourMinute) or "H:MM:SS"; 5400 gives "1:30".</summary>
    public static string GetTime(int nSeconds, bool bHourMinute)
    {
        int h = nSeconds / 3600, m = nSeconds % 3600 / 60, s = nSeconds % 60;
        return bHourMinute ? $"{h}:{m:00}" : $"{h}:{m:00}:{s:00}";
    }

    public static string GetControlTime(int nSeconds)
    {
        return GetTime(nSeconds, true);
    }

    /// <summary>The clock time of a number of seconds after midnight, e.g. 48600 gives "1:30 PM".</summary>
    public static string GetClockTime(int nSeconds)
    {
        int n = (nSeconds % 86400 + 86400) % 86400, h = n / 3600, m = n % 3600 / 60;
        return $"{(h % 12 == 0 ? 12 : h % 12)}:{m:00} {(h < 12 ? "AM" : "PM")}";
    }

    /// <summary>A clock time with AM or PM in 24-hour "HH:mm" form ("1:30 PM" gives "13:30").</summary>
    public static string ConvertTo24HourFormat(string sTime)
    {
        int n = GetSeconds(sTime);
        return $"{n / 3600:00}:{n % 3600 / 60:00}";
    }

    /// <summary>Adds whole days to a time of day: "6:00" with 1 gives "30:00".</summary>
    public static string AddDate(string sTime, int nDays)
    {
        return GetTime(GetSeconds(sTime) + nDays * 86400, !sTime.Trim().Contains(":") || sTime.Split(':').Length < 3);
    }

    /// <summary>Whether an asset type is a node: junction, tank or reservoir (water), junction, outfall, divider or storage (sewer).</summary>
    public static bool IsNode(bool bIsWater, int nAssetType)
    {
        return nAssetType >= 0 && nAssetType <= (bIsWater ? 2 : 3);
    }

    public static double FlowUnitConversion(double rFlow, FlowUnit nFrom, FlowUnit nTo)
    {
        return rFlow / Factor(m_pFlowFactors, (int)nFrom) * Factor(m_pFlowFactors, (int)nTo);
    }

    /// <summary>The same for the SWMM flow units (CFS, GPM, MGD, CMS, LPS, MLD).</summary>
    public static double FlowUnitConversion(double rFlow, SWMM.SWMMFlowUnit nFrom, SWMM.SWMMFlowUnit nTo)
    {
        FlowUnit[] pUnits = { FlowUnit.CFS, FlowUnit.GPM, FlowUnit.MGD, FlowUnit.CMS, FlowUnit.LPS, FlowUnit.MLD };
        return FlowUnitConversion(rFlow, pUnits[(int)nFrom], pUnits[(int)nTo]);
    }

    public static double PressureUnitConversion(double rPressure, PressureUnit nFrom, PressureUnit nTo)
    {
        return rPressure / Factor(m_pPressureFactors, (int)nFrom) * Factor(m_pPressureFactors, (int)nTo);
    }

    private static double Factor(double[] pFactors, int i)
    {
        return i >= 0 && i < pFactors.Length ? pFactors[i] : 1;
    }
}
