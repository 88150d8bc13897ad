/*
 * Formats numbered in order, NASCCO 0 through zPipes2007 3.
 */
namespace CyneTra.Core.Survey;

public enum InspectionFormat
{
    NASCCO,
    EU,
    AS5488 = 2,
    zPipes2007 = 3
}
