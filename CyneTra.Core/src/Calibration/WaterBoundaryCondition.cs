/*
 * Bundles the boundary values for a water model run: junction demands, tank levels, reservoir
 * heads and link statuses, each kept as a list. Four lookup builders turn each list into a
 * dictionary keyed by AssetId so values can be found by asset.
 */
using CyneTra.Core.Common;
using System.Collections.Generic;

namespace CyneTra.Core.Calibration
{
    public class WaterBoundaryCondition
    {
        public List<JunctionDemand> JunctionDemands { get; set; }

        public List<TankLevel> TankLevels { get; set; }

        public List<ReserviorHead> ReserviorHeads { get; set; }

        public List<LinkCondition> LinkConditions { get; set; }

        /// <summary>
        /// All four lookup builders follow the same rules. A null list gives an empty dictionary,
        /// and entries with a null or empty AssetId are skipped. When two entries share an AssetId,
        /// the later one wins; for example, demands J1=5 then J1=7 map J1 to the 7 entry.
        /// </summary>
        public Dictionary<string, JunctionDemand> GetDemandDictionary()
        {
            var result = new Dictionary<string, JunctionDemand>();
            if (this.JunctionDemands!=null)
            {
                foreach (var pJunction in this.JunctionDemands)
                {
                    if (string.IsNullOrEmpty(pJunction.AssetId)) continue;
                    result[pJunction.AssetId] = pJunction;
                }
            }
            

            return result;
        }

        /// <summary>
        /// Same rules as GetDemandDictionary, applied to TankLevels.
        /// </summary>
        public Dictionary<string, TankLevel> GetTankDictionary()
        {
            var result = new Dictionary<string, TankLevel>();
            if (this.TankLevels != null)
            {
                foreach (var pTank in this.TankLevels)
                {
                    if (string.IsNullOrEmpty(pTank.AssetId)) continue;
                    result[pTank.AssetId] = pTank;
                }
            }
            

            return result;
        }

        public Dictionary<string, ReserviorHead> GetReservoirDictionary()
        {
            var result = new Dictionary<string, ReserviorHead>();
            if (this.ReserviorHeads != null)
            {
                foreach (var pReservoir in this.ReserviorHeads)
                {
                    if (string.IsNullOrEmpty(pReservoir.AssetId)) continue;
                    result[pReservoir.AssetId] = pReservoir;
                }
            }
            

            return result;
        }

        /// <summary>
        /// Link statuses keyed by AssetId, under the same skip and last-wins rules.
        /// </summary>
        public Dictionary<string, LinkCondition> GetLinkDictionary()
        {
            var result = new Dictionary<string, LinkCondition>();
            if (this.LinkConditions != null)
            {
                foreach (var pLink in this.LinkConditions)
                {
                    if (string.IsNullOrEmpty(pLink.AssetId)) continue;
                    result[pLink.AssetId] = pLink;
                }
            }
            

            return result;
        }
    }

    /// <summary>
    /// Each row type carries a display name for its ID column and one value. AssetId is the key the
    /// dictionary builders use.
    /// </summary>
    public class JunctionDemand
    {
        [System.ComponentModel.DisplayName("Junction ID")]
        public string AssetId { get; set; }
        public double Demand { get; set; }
    }

    public class TankLevel
    {
        [System.ComponentModel.DisplayName("Tank ID")]
        public string AssetId { get; set; }
        public double Level { get; set; }
    }

    public class ReserviorHead
    {
        [System.ComponentModel.DisplayName("Reservior ID")]
        public string AssetId { get; set; }
        public double Head { get; set; }
    }

    public class LinkCondition
    {
        [System.ComponentModel.DisplayName("Link ID")]
        public string AssetId { get; set; }
        public LinkStatus Status { get; set; }

    }
}
