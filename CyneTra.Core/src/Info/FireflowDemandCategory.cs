/*
 * Names one fire-flow demand category with its required demand and a comment. The demand defaults
 * to 1000 and the comment to an empty string.
 */
namespace CyneTra.Core.Info
{
    public class FireflowDemandCategory
    {
        public string CategoryName { get; set; }
        public double Demand { get; set; }
        public string Comment { get; set; }

        public FireflowDemandCategory(string sName, double rDemand = 1000, string sComment= "")
        {
            this.CategoryName = sName;
            this.Demand = rDemand;
            this.Comment = sComment;
        }
    }
}
