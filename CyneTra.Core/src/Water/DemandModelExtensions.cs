/*
 * Parses a demand model name case-insensitively: "DDA" or "PDA" give the matching value, and any
 * other text gives NONE.
 */
using System;

namespace CyneTra.Core.Water
{
    public static class DemandModelExtensions
    {
        private const string DDA = "DDA", PDA = "PDA";
        public static DemandModel ToDemandModel(this DemandModel dm, string s)
        {
            if (s.ToUpper() == DDA)
                return DemandModel.DDA;
            else if (s.ToUpper() == PDA)
                return DemandModel.PDA;



            return DemandModel.NONE;
        }

    }
}
