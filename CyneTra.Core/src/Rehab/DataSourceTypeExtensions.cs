/*
 * Maps DataSourceType values to display labels through one extension method. Values listed in the
 * switch get readable names with spaces, and any other value falls back to its enum member name.
 */
using CyneTra.Core.Info;
using System;

namespace CyneTra.Core.Rehab
{
    public static class DataSourceTypeExtensions
    {
        public static string GetAlias(this DataSourceType dataSourceType) 
        {
            switch(dataSourceType) 
            {
                case DataSourceType.Attribute:
                    return "Attribute";
                case DataSourceType.Risk:
                    return "Risk";
                case DataSourceType.Inspection:
                    return "Inspection";
                case DataSourceType.DigitalTwin:
                    return "Digital Twin";
                // RUL gets the label "Remain Useful Life" rather than its member name.
                case DataSourceType.RUL:
                    return "Remain Useful Life";
                case DataSourceType.ExternalLayer:
                    return "External Layer";
                case DataSourceType.ExternalTable:
                    return "External Table";
                case DataSourceType.SpecialQuery:
                    return "Special Query";
                case DataSourceType.InformationTable:
                    return "Information Table";
                // Any value not listed above falls through to ToString, so an undefined numeric
                // value comes out as its number.
                default: 
                    return dataSourceType.ToString();
            }
        }
    }
}
