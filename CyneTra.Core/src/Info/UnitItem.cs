/*
 * Describes one category's display unit for a property grid. Stored ints give the category, the
 * chosen unit and the model flow unit, while the shown unit text and conversion factor are worked
 * out on each read. IsWater decides whether the ints are read with the water or the SWMM enums,
 * and the factor comes from CustomUnitInfo.GetFactor.
 */
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Class of Unit item for custome unit property grid.
    /// </summary>
    public class UnitItem
    {
        /// <summary>
        /// Leaves every property at its default, so UnitCat is 0 until set.
        /// </summary>
        public UnitItem() { }

        public UnitItem(int nUnitCat)
        {
            UnitCat = nUnitCat;
        }

        /// <summary>
        /// Is water 
        /// </summary>
        [Browsable(false)]
        public bool IsWater { get; set; }

        /// <summary>
        /// Flow unit
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("Category")]
        public string Name { get; set; }

        /// <summary>
        /// Unit category
        /// *Water- Demand, Flow, StorageVolume
        /// *SWMM- Flow, FlowVolume, StorageVolume, FloodVolume, SumFlowVolume
        /// </summary>
        [Browsable(false)]
        public int UnitCat { get; set; }

        /// <summary>
        /// Unit type
        /// </summary>
        [Browsable(false)]
        public int UnitType { get; set; }

        /// <summary>
        /// Unit text
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [DisplayName("Unit")]
        public string UnitText
        {
            // Text is derived on each read, lowercased for flow units and as declared for volume
            // units; IsWater and UnitCat decide which enum is used, so both must be set before
            // reading.
            get
            {
                if (IsWater)
                {
                    if (UnitCat == (int)WaterUnitCat.Demand || UnitCat == (int)WaterUnitCat.Flow)
                    {
                        return ((FlowUnit)UnitType).ToString().ToLower();
                    }
                    else
                    {
                        return ((VolumeUnit)UnitType).ToString();
                    }
                }
                else
                {
                    if (UnitCat == (int)SWMMUnitCat.Flow)
                    {
                        return ((SWMMFlowUnit)UnitType).ToString().ToLower();
                    }
                    else
                    {
                        return ((VolumeUnit)UnitType).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Conversion factor
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [DisplayName("Conversion Factor")]
        public double Factor
        {
            // Computed on every read from the current FlowUnit, UnitCat and UnitType, so it
            // follows SetFlowUnit changes without being stored; JsonIgnore keeps it and UnitText
            // out of the serialized item.
            get
            {
                if (IsWater)
                {
                    return CustomUnitInfo.GetFactor((FlowUnit)FlowUnit, (WaterUnitCat)UnitCat, UnitType);
                }
                else
                {
                    return CustomUnitInfo.GetFactor((SWMMFlowUnit)FlowUnit, (SWMMUnitCat)UnitCat, UnitType);
                }
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        [ReadOnly(true)]
        public string Description { get; set; }

        /// <summary>
        /// Get unit texts
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <returns></returns>
        public List<(string, double)> GetUnitTypes(bool bIsWater)
        {
            // Builds one (text, factor) pair per candidate unit for this item's category, with
            // factors taken against the item's FlowUnit, so a selector can show how each choice
            // scales values. The category set is chosen by bIsWater rather than the IsWater
            // property, so the caller must pass a value that matches the item.
            List<(string, double)> lstUnitTypes = new List<(string, double)>();
            if (bIsWater)
            {
                WaterUnitCat nUnitCat = (WaterUnitCat)UnitCat;
                FlowUnit nFlowUnit = (FlowUnit)FlowUnit;
                if (nUnitCat == WaterUnitCat.Demand || nUnitCat == WaterUnitCat.Flow)
                {
                    // The loops step through enum values from first to last member, so the
                    // candidate units must be declared contiguously in those ranges: CFS to CMD
                    // for water flow, CFS to MLD for SWMM flow, and ft3 to ML for volumes.
                    for (Core.Water.FlowUnit nType = Core.Water.FlowUnit.CFS; nType <= Core.Water.FlowUnit.CMD; ++nType)
                    {
                        lstUnitTypes.Add((nType.ToString().ToLower(), CustomUnitInfo.GetFactor(nFlowUnit, nUnitCat, (int)nType)));
                    }
                }
                else
                {
                    for (VolumeUnit nType = VolumeUnit.ft3; nType <= VolumeUnit.ML; ++nType)
                    {
                        lstUnitTypes.Add((nType.ToString(), CustomUnitInfo.GetFactor(nFlowUnit, nUnitCat, (int)nType)));
                    }
                }
            }
            else
            {
                SWMMUnitCat nUnitCat = (SWMMUnitCat)UnitCat;
                SWMMFlowUnit nFlowUnit = (SWMMFlowUnit)FlowUnit;

                if (nUnitCat == SWMMUnitCat.Flow)
                {
                    for (SWMMFlowUnit nType = Core.SWMM.SWMMFlowUnit.CFS; nType <= Core.SWMM.SWMMFlowUnit.MLD; ++nType)
                    {
                        lstUnitTypes.Add((nType.ToString().ToLower(), CustomUnitInfo.GetFactor(nFlowUnit, nUnitCat, (int)nType)));
                    }
                }
                else
                {
                    for (VolumeUnit nType = VolumeUnit.ft3; nType <= VolumeUnit.ML; ++nType)
                    {
                        lstUnitTypes.Add((nType.ToString(), CustomUnitInfo.GetFactor(nFlowUnit, nUnitCat, (int)nType)));
                    }
                }
            }

            return lstUnitTypes;
        }
    }
}
