/*
 * Holds one set of surge valve settings with defaults, and GetObject copies them into a new PRV or
 * SAV object chosen by the caller.
 */
using System.ComponentModel;

namespace CyneTra.Core.Water.Surge
{
    public class SurgeValve
    {
        [DisplayName("Valve ID")]
        public string AssetID { get; set; }

        [DisplayName("Monitoring Node ID")]
        public string NodeID { get; set; }

        public bool Active { get; set; } = true;
        public SurgeValveType Type { get; set; }=SurgeValveType.PRV;
        [DisplayName("Opening Pressure")]
        public double OpenPressure { get; set; } = 150;
        [DisplayName("Closing Pressure")]
        public double ClosePressure { get; set; } = 50;
        [DisplayName("Opening Time")]
        public double OpenTime { get; set; } = 1;
        [DisplayName("Closing Time")]
        public double CloseTime { get; set; } = 5;
        [DisplayName("Opening Duration")]
        public double OpenDuration { get; set; } = 60;

        /// <summary>
        /// The type built follows nType, not the Type property. The result is returned as object,
        /// so callers must cast it. Active is copied to neither type.
        /// </summary>
        public object GetObject(SurgeValveType nType)
        {
            if(nType== SurgeValveType.PRV)
            {
                // PRV takes ClosePressure but not OpenDuration; with the defaults it opens at 150
                // and closes at 50.
                return new PRV
                { 
                    AssetID=AssetID,
                    NodeID=NodeID,
                    OpenPressure=OpenPressure,
                    ClosePressure=ClosePressure,
                    OpenTime=OpenTime,
                    CloseTime=CloseTime
                };
            }
            else
            {
                // Any nType other than PRV lands here. SAV takes OpenDuration instead of
                // ClosePressure.
                return new SAV
                {
                    AssetID = AssetID,
                    NodeID = NodeID,
                    OpenPressure = OpenPressure,
                    OpenTime = OpenTime,
                    CloseTime = CloseTime,
                    OpenDuration= OpenDuration
                };
            }
        }
    }
}
