/*
 * Holds one default template per water asset type and hands out copies of it. SetDefaultRecord
 * stores a JSON deep copy of the given asset with its Output cleared, and for junctions also the
 * fire flow and isolation results. GetDefaultRecord returns a fresh JSON copy of the stored
 * template, or a new instance when none is stored. Because both directions copy, neither the
 * caller's object nor the returned one shares state with the stored template.
 */
using CyneTra.Core.Water;
using Newtonsoft.Json;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// class which holds default asset data
    /// </summary>
    public class WaterDefaultAssetRecord
    {
        /// <summary>
        /// default junction data
        /// </summary>
        public Junction Junction { get; set; } = null;

        /// <summary>
        /// default tank data
        /// </summary>
        public Tank Tank { get; set; } = null;

        /// <summary>
        /// default reservoir
        /// </summary>
        public Reservoir Reservoir { get; set; } = null;

        /// <summary>
        /// default pump data
        /// </summary>
        public Pump Pump { get; set; } = null;

        /// <summary>
        /// default valve data
        /// </summary>
        public Valve Valve { get; set; } = null;

        /// <summary>
        /// default pipe data
        /// </summary>
        public Pipe Pipe { get; set; } = null;

        /// <summary>
        /// get default record of given type
        /// </summary>
        /// <param name="nType">asset type</param>
        /// <returns>given asset type default record</returns>
        public object GetDefaultRecord(CyneTra.Core.Common.WaterAssetType nType)
        {
            // Null is returned only for an asset type without a case below; every listed type
            // yields a non-null object of the matching asset class, which the caller must cast.
            object retVal = null;
            switch (nType)
            {
                case CyneTra.Core.Common.WaterAssetType.Junction:
                    // Serializing and then deserializing makes a deep copy, so edits to the
                    // returned junction do not change the stored default; the same pattern repeats
                    // for each asset type.
                    if (this.Junction != null)
                        retVal = JsonConvert.DeserializeObject<Junction>(JsonConvert.SerializeObject(this.Junction));
                    // Covers both a missing stored default and a deserialization that returns
                    // null, falling back to a newly constructed asset.
                    if (retVal == null)
                        retVal = new Junction();
                    break;
                case CyneTra.Core.Common.WaterAssetType.Tank:
                    if (this.Tank != null)
                        retVal = JsonConvert.DeserializeObject<Tank>(JsonConvert.SerializeObject(this.Tank));
                    if (retVal == null)
                        retVal = new Tank();
                    break;
                case CyneTra.Core.Common.WaterAssetType.Reservoir:
                    if (this.Reservoir != null)
                        retVal = JsonConvert.DeserializeObject<CyneTra.Core.Water.Reservoir>(JsonConvert.SerializeObject(this.Reservoir));
                    if (retVal == null)
                        retVal = new CyneTra.Core.Water.Reservoir();
                    break;
                case CyneTra.Core.Common.WaterAssetType.Pump:
                    if (this.Pump != null)
                        retVal = JsonConvert.DeserializeObject<Pump>(JsonConvert.SerializeObject(this.Pump));
                    if (retVal == null)
                        retVal = new Pump();
                    break;
                case CyneTra.Core.Common.WaterAssetType.Valve:
                    if (this.Valve != null)
                        retVal = JsonConvert.DeserializeObject<Valve>(JsonConvert.SerializeObject(this.Valve));
                    if (retVal == null)
                        retVal = new Valve();
                    break;
                case CyneTra.Core.Common.WaterAssetType.Pipe:
                    if (this.Pipe != null)
                        retVal = JsonConvert.DeserializeObject<Pipe>(JsonConvert.SerializeObject(this.Pipe));
                    if (retVal == null)
                        retVal = new Pipe();
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// set default record of given type
        /// </summary>
        /// <param name="pObj">default record</param>
        public void SetDefaultRecord(object pObj)
        {
            // A null argument, or any object not of a listed asset type, leaves the stored
            // defaults unchanged.
            if (pObj == null)
                return;

            if (pObj is Junction)
            {
                Junction loDefault = (Junction)pObj;
                // The copy is taken before clearing, so Output and the results stay intact on the
                // object passed in.
                Junction loTmp = JsonConvert.DeserializeObject<Junction>(JsonConvert.SerializeObject(loDefault));

                // Clearing run output, and for junctions the fire flow and isolation results,
                // means copies from GetDefaultRecord start without these results.
                loTmp.Output = null;
                loTmp.ClearFireflowResult();
                loTmp.ClearIsolationResult();

                this.Junction = loTmp;
            }
            else if (pObj is Tank)
            {
                // Each remaining branch copies the same way but clears only Output.
                Tank loDefault = (Tank)pObj;
                Tank loTmp = JsonConvert.DeserializeObject<Tank>(JsonConvert.SerializeObject(loDefault));

                loTmp.Output = null;

                this.Tank = loTmp;
            }
            else if (pObj is Reservoir)
            {
                Reservoir loDefault = (Reservoir)pObj;
                Reservoir loTmp = JsonConvert.DeserializeObject<Reservoir>(JsonConvert.SerializeObject(loDefault));

                loTmp.Output = null;

                this.Reservoir = loTmp;
            }
            else if (pObj is Pump)
            {
                Pump loDefault = (Pump)pObj;
                Pump loTmp = JsonConvert.DeserializeObject<Pump>(JsonConvert.SerializeObject(loDefault));

                loTmp.Output = null;

                this.Pump = loTmp;
            }
            else if (pObj is Valve)
            {
                Valve loDefault = (Valve)pObj;
                Valve loTmp = JsonConvert.DeserializeObject<Valve>(JsonConvert.SerializeObject(loDefault));

                loTmp.Output = null;

                this.Valve = loTmp;
            }
            else if (pObj is Pipe)
            {
                Pipe loDefault = (Pipe)pObj;
                Pipe loTmp = JsonConvert.DeserializeObject<Pipe>(JsonConvert.SerializeObject(loDefault));

                loTmp.Output = null;

                this.Pipe = loTmp;
            }
        }
    }
}
