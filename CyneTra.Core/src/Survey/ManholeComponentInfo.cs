/*
 * Supplies a fixed lookup of MACP manhole component codes paired with readable descriptions.
 */
namespace CyneTra.Core.Survey
{
    public class ManholeComponentInfo
    {
        /// <summary>
        /// Builds a new list on each call, so a caller can change its copy without affecting other
        /// callers. It holds eight entries ordered by code, and each component appears twice where
        /// it has an exterior and an interior side.
        /// </summary>
        public static List<ManholeComponentInfo> GetMACPComponents()
        {
            return new List<ManholeComponentInfo>()
                         {
                              new ManholeComponentInfo() { Code = "B", Description = "Bench" },
                              new ManholeComponentInfo() { Code = "C", Description = "Channel" },
                              new ManholeComponentInfo() { Code = "CME", Description = "Chimney Exterior" },
                              new ManholeComponentInfo() { Code = "CMI", Description = "Chimney Interior" },
                              new ManholeComponentInfo() { Code = "COE", Description = "Cone Exterior" },
                              new ManholeComponentInfo() { Code = "COI", Description = "Cone Interior" },
                              new ManholeComponentInfo() { Code = "WE", Description = "Wall Exterior" },
                              new ManholeComponentInfo() { Code = "WI", Description = "Wall Interior" }
                         };
        }

        /// <summary>
        /// Holds the short code that matches an entry in the lookup list above.
        /// </summary>
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
