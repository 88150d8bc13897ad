/*
 * Converts between water quality unit labels and QualUnit values.
 */
using System;

namespace CyneTra.Core.Water
{
    public static class QualUnitExtensions
    {
        private const string u_HOURS = "hrs", u_PERCENT = "% from";

        /// <summary>
        /// Matching ignores case: exactly "hrs" gives HOURS, any text containing "%" (such as the
        /// "% from" label) gives PERCENT, and everything else gives NONE.
        /// </summary>
        public static QualUnit ToQualUnit(this QualUnit qu, string s)
        {
            if (s.ToLower() == u_HOURS)
            {
                return qu = QualUnit.HOURS;

            }else if (s.ToLower().Contains("%"))
                return QualUnit.PERCENT;


            return QualUnit.NONE;
        }

        /// <summary>
        /// Unlisted values give an empty string.
        /// </summary>
        public static string ToQualUnit(this QualUnit qu)
        {
            if (qu == QualUnit.HOURS)
            {
                return u_HOURS;
            }
            else if (qu == QualUnit.PERCENT)
                return u_PERCENT;
            else if (qu == QualUnit.MG_L)
                return "mg";
            else if (qu == QualUnit.UG_L)
                return "ug";


            return "";
        }
    }

}
