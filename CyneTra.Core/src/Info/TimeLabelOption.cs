/*
 * Time label styles, each with its own value: ElapsedTime 0 is the default, and the rest run 1 to
 * 13.
 */
namespace CyneTra.Core.Info;

public enum TimeLabelOption
{
    ElapsedTime,
    ClockTime,
    DateTime,
    Absolute = 3,
    Clock = 4,
    DayTimeWithSeconds = 5,
    DecimalTime = 6,
    Hrs24 = 7,
    NumericHours = 8,
    Relative12 = 9,
    Relative24 = 10,
    Time24h = 11,
    dd_hh_mm_ss = 12,
    hrs = 13
}
