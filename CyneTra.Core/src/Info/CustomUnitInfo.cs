/*
 * Keeps user-chosen display units for result categories, one array for US and one for SI flow
 * units, and converts between a model's base units and those choices. SetWaterDefault and
 * SetSWMMDefault fill the array for the given flow unit's system with a fixed category layout.
 * SetFlowUnit later updates the flow unit on existing items, and GetUnitInfos snapshots text,
 * factor and type for each category. Factors come from the static GetFactor overloads, which pick
 * a base unit by unit system and category and use the GetVolFrom tables for volumes.
 */
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Linq;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Value snapshot of one category's display unit: its text, the factor that multiplies a
    /// base-unit value, and the unit type as an int whose meaning depends on the category.
    /// </summary>
    public class UnitInfo
    {
        public string Unit { get; set; }
        public double Factor { get; set; }
        public int UnitType { get; set; }

        public UnitInfo() { }
        public UnitInfo(string sUnit, double rFactor, int nUnitType)
        {
            Unit = sUnit;
            Factor = rFactor;
            UnitType = nUnitType;
        }
    }

    /// <summary>
    /// The US and SI arrays share one set of slots for the water and SWMM layouts, so whichever
    /// default method ran last for a unit system decides what the slots mean; the IsWater flag on
    /// each item tells which.
    /// </summary>
    public class CustomUnitInfo
    {
        /// <summary>
        /// Null until a flow unit is assigned through the property, SetFlowUnit or SetWaterDefault.
        /// </summary>
        private FlowUnit? m_nWatFlowUnit = null;
        public FlowUnit? WaterFlowUnit { get { return m_nWatFlowUnit; } set { m_nWatFlowUnit = value; } }

        /// <summary>
        /// Null until a SWMM flow unit is assigned through the property, SetFlowUnit or
        /// SetSWMMDefault.
        /// </summary>
        private CyneTra.Core.SWMM.SWMMFlowUnit? m_nSWMMFlowUnit = null;
        public SWMMFlowUnit? SWMMFlowUnit { get { return m_nSWMMFlowUnit; } set { m_nSWMMFlowUnit = value; } }

        /// <summary>
        /// Both arrays have 25 slots, but the default methods fill only the first three (water) or
        /// five (SWMM); the rest stay null.
        /// </summary>
        public UnitItem[] USUnits = new UnitItem[25]; //read from project file
        public UnitItem[] SIUnits = new UnitItem[25]; //read from default

        #region Methods

        /// <summary>
        /// Picks the US or SI array from the flow unit and copies each category from index 0 up to
        /// the StorageVolume index. Empty slots become a placeholder with empty text, factor 1 and
        /// type 0, and slots past that index stay null in the returned array. The copy holds
        /// values, so later changes to the items are not reflected in it.
        /// </summary>
        public UnitInfo[] GetUnitInfos(FlowUnit nFlowUnit)
        {
            UnitInfo[] arrUnitInfo = new UnitInfo[25];

            // US units are the enum members before LPS, so this test relies on FlowUnit declaring
            // every US unit ahead of every SI unit.
            bool bUS = (int)nFlowUnit < (int)FlowUnit.LPS;
            for (int i = 0; i <= (int)WaterUnitCat.StorageVolume; ++i)
            {
                UnitItem loUnitItem = bUS ? USUnits[i] : SIUnits[i];

                if (loUnitItem == null)
                    arrUnitInfo[i] = new UnitInfo("", 1, 0);
                else
                    arrUnitInfo[i] = new UnitInfo(loUnitItem.UnitText, loUnitItem.Factor, loUnitItem.UnitType);
            }

            return arrUnitInfo;
        }

        /// <summary>
        /// Same as the water overload, but the split falls at CMS and the copy runs up to the
        /// SumFlowVolume index, covering the five SWMM categories.
        /// </summary>
        public UnitInfo[] GetUnitInfos(CyneTra.Core.SWMM.SWMMFlowUnit nFlowUnit)
        {
            UnitInfo[] arrUnitInfo = new UnitInfo[25];

            bool bUS = (int)nFlowUnit < (int)Core.SWMM.SWMMFlowUnit.CMS;
            for (int i = 0; i <= (int)SWMMUnitCat.SumFlowVolume; ++i)
            {
                UnitItem loUnitItem = bUS ? USUnits[i] : SIUnits[i];

                if (loUnitItem == null)
                    arrUnitInfo[i] = new UnitInfo("", 1, 0);
                else
                    arrUnitInfo[i] = new UnitInfo(loUnitItem.UnitText, loUnitItem.Factor, loUnitItem.UnitType);
            }

            return arrUnitInfo;
        }

        /// <summary>
        /// Returns how many display units equal one base unit for the category. Flow and demand use
        /// the model flow unit as base: the factor is 1 when nUnitType is that same unit, otherwise
        /// one unit is converted through ModelUtl.FlowUnitConversion. Storage volume has ft3 as
        /// base for US flow units and m3 for SI, so an SI model with type ML gets 0.001. Any other
        /// category gives 1.
        /// </summary>
        public static double GetFactor(FlowUnit nFlowUnit, WaterUnitCat nUnitCat, int nUnitType)
        {
            bool bUS = (int)nFlowUnit < (int)FlowUnit.LPS;
            if (nUnitCat == WaterUnitCat.Demand || nUnitCat == WaterUnitCat.Flow)
            {
                // nUnitType is compared as an int against the flow unit, so the display unit must
                // be stored with the same enum values as FlowUnit.
                if ((int)nFlowUnit == nUnitType) return 1;
                else return ModelUtl.FlowUnitConversion(1, nFlowUnit, (FlowUnit)nUnitType);
            }
            else if (nUnitCat == WaterUnitCat.StorageVolume)
            {
                if (bUS)
                    return GetVolFromFt3(1, (VolumeUnit)nUnitType);
                else
                    return GetVolFromM3(1, (VolumeUnit)nUnitType);
            }
            return 1;
        }

        /// <summary>
        /// SWMM variant: flow behaves as for water, and flow and storage volumes use ft3 or m3 as
        /// base. Flood and summary flow volumes use Mgal or ML, so a US model showing flood volume
        /// in ft3 gets 133681.
        /// </summary>
        public static double GetFactor(SWMMFlowUnit nFlowUnit, SWMMUnitCat nUnitCat, int nUnitType)
        {
            bool bUS = (int)nFlowUnit < (int)Core.SWMM.SWMMFlowUnit.CMS;
            if (nUnitCat == SWMMUnitCat.Flow)
            {
                if ((int)nFlowUnit == nUnitType) return 1;
                else return ModelUtl.FlowUnitConversion(1, nFlowUnit, (Core.SWMM.SWMMFlowUnit)nUnitType);
            }
            else if (nUnitCat == SWMMUnitCat.FlowVolume || nUnitCat == SWMMUnitCat.StorageVolume)
            {
                if (bUS)
                    return GetVolFromFt3(1, (VolumeUnit)nUnitType);
                else
                    return GetVolFromM3(1, (VolumeUnit)nUnitType);
            }
            else if (nUnitCat == SWMMUnitCat.FloodVolume || nUnitCat == SWMMUnitCat.SumFlowVolume)
            {
                if (bUS)
                    return GetVolFromMgal(1, (VolumeUnit)nUnitType);
                else
                    return GetVolFromML(1, (VolumeUnit)nUnitType);
            }

            return 1;
        }

        /// <summary>
        /// Records the flow unit and updates FlowUnit on each existing item of the matching unit
        /// system only. The other array and each item's chosen UnitType stay unchanged, so every
        /// Factor recomputes on its next read against the new base. Null slots are skipped, and a
        /// null array ends the call.
        /// </summary>
        public void SetFlowUnit(FlowUnit nFlowUnit)
        {
            m_nWatFlowUnit = nFlowUnit;
            bool bUS = (int)nFlowUnit < (int)FlowUnit.LPS;
            if (bUS)
            {
                if (USUnits == null) return;
                foreach (var item in USUnits)
                {
                    if (item == null)
                        continue;
                    item.FlowUnit = (int)nFlowUnit;
                }
            }
            else
            {
                if (SIUnits == null) return;
                foreach (var item in SIUnits)
                {
                    if (item == null) 
                        continue;
                    item.FlowUnit = (int)nFlowUnit;
                }
            }
        }

        /// <summary>
        /// SWMM counterpart of the method above, using CMS as the split between US and SI units.
        /// </summary>
        public void SetFlowUnit(SWMMFlowUnit nFlowUnit)
        {
            m_nSWMMFlowUnit = nFlowUnit;
            bool bUS = (int)nFlowUnit < (int)Core.SWMM.SWMMFlowUnit.CMS;
            if (bUS)
            {
                if (USUnits == null) return;
                foreach (var item in USUnits)
                {
                    if (item == null)
                        continue;
                    item.FlowUnit = (int)nFlowUnit;
                }
            }
            else
            {
                if (SIUnits == null) return;
                foreach (var item in SIUnits)
                {
                    if (item == null)
                        continue;
                    item.FlowUnit = (int)nFlowUnit;
                }
            }
        }

        /// <summary>
        /// Replaces the US or SI array with a new one, discarding earlier choices for that system.
        /// It fills slots 0 to 2, where the index equals UnitCat and must match the WaterUnitCat
        /// values that GetUnitInfos and UnitItem read.
        /// </summary>
        public void SetWaterDefault(FlowUnit nFlowUnit)
        {
            m_nWatFlowUnit = nFlowUnit;
            bool bUS = (int)nFlowUnit < (int)FlowUnit.LPS;
            if (bUS)
            {
                USUnits = new UnitItem[25];
                int i = 0;
                USUnits[i] = new UnitItem(i);
                USUnits[i].Name = "Demand";
                USUnits[i].Description = "Junction demand and tank/reservior net flow.";
                USUnits[i].IsWater = true;
                USUnits[i].FlowUnit = (int)nFlowUnit;
                USUnits[i].UnitCat = i;
                // Flow categories start in the model's own flow unit, so their factor is 1 until
                // the user picks another unit.
                USUnits[i].UnitType = (int)nFlowUnit;

                i = 1;
                USUnits[i] = new UnitItem(i);
                USUnits[i].Name = "Flow";
                USUnits[i].Description = "Link flow.";
                USUnits[i].IsWater = true;
                USUnits[i].FlowUnit = (int)nFlowUnit;
                USUnits[i].UnitCat = i;
                USUnits[i].UnitType = (int)nFlowUnit;
                
                i = 2;
                USUnits[i] = new UnitItem(i);
                USUnits[i].Name = "Storage Volume";
                USUnits[i].Description = "Tank and reservoir volume.";
                USUnits[i].IsWater = true;
                USUnits[i].FlowUnit = (int)nFlowUnit;
                USUnits[i].UnitCat = i;
                // Storage starts at ft3, the US volume base in GetFactor, so this default also has
                // factor 1; the SI branch uses m3 for the same reason.
                USUnits[i].UnitType = (int)VolumeUnit.ft3;
            }
            else
            {
                SIUnits = new UnitItem[25];
                int i = 0;
                SIUnits[i] = new UnitItem(i);
                SIUnits[i].Name = "Demand";
                SIUnits[i].Description = "Junction demand and tank/reservior net flow.";
                SIUnits[i].IsWater = true;
                SIUnits[i].FlowUnit = (int)nFlowUnit;
                SIUnits[i].UnitCat = i;
                SIUnits[i].UnitType = (int)nFlowUnit;

                i = 1;
                SIUnits[i] = new UnitItem(i);
                SIUnits[i].Name = "Flow";
                SIUnits[i].Description = "Link flow.";
                SIUnits[i].IsWater = true;
                SIUnits[i].FlowUnit = (int)nFlowUnit;
                SIUnits[i].UnitCat = i;
                SIUnits[i].UnitType = (int)nFlowUnit;

                i = 2;
                SIUnits[i] = new UnitItem(i);
                SIUnits[i].Name = "Storage Volume";
                SIUnits[i].Description = "Tank and reservoir volume.";
                SIUnits[i].IsWater = true;
                SIUnits[i].FlowUnit = (int)nFlowUnit;
                SIUnits[i].UnitCat = i;
                SIUnits[i].UnitType = (int)VolumeUnit.m3;
            }
        }

        /// <summary>
        /// Same pattern as SetWaterDefault with five SWMM categories and IsWater false, so UnitItem
        /// and GetFactor take their SWMM branches.
        /// </summary>
        public void SetSWMMDefault(CyneTra.Core.SWMM.SWMMFlowUnit nFlowUnit)
        {
            m_nSWMMFlowUnit = nFlowUnit;
            bool bUS = (int)nFlowUnit < (int)CyneTra.Core.SWMM.SWMMFlowUnit.CMS;
            if (bUS)
            {
                USUnits = new UnitItem[25];
                int i = 0;
                USUnits[i] = new UnitItem(i);
                USUnits[i].Name = "Flow";
                USUnits[i].Description = "Node and link flow.";
                USUnits[i].IsWater = false;
                USUnits[i].FlowUnit = (int)nFlowUnit;
                USUnits[i].UnitCat = i;
                USUnits[i].UnitType = (int)nFlowUnit;

                i = 1;
                USUnits[i] = new UnitItem(i);
                USUnits[i].Name = "Flow Volume";
                USUnits[i].Description = "Link flow volume.";
                USUnits[i].IsWater = false;
                USUnits[i].FlowUnit = (int)nFlowUnit;
                USUnits[i].UnitCat = i;
                USUnits[i].UnitType = (int)VolumeUnit.ft3;

                i = 2;
                USUnits[i] = new UnitItem(i);
                USUnits[i].Name = "Storage Volume";
                USUnits[i].Description = "Volume of stored and ponded water at nodes.";
                USUnits[i].IsWater = false;
                USUnits[i].FlowUnit = (int)nFlowUnit;
                USUnits[i].UnitCat = i;
                USUnits[i].UnitType = (int)VolumeUnit.ft3;

                i = 3;
                USUnits[i] = new UnitItem(i);
                USUnits[i].Name = "Flood Volume";
                USUnits[i].Description = "Flood volume.";
                USUnits[i].IsWater = false;
                USUnits[i].FlowUnit = (int)nFlowUnit;
                USUnits[i].UnitCat = i;
                // Flood and total flow volumes default to Mgal (ML in the SI branch), which is
                // their base in GetFactor, so every default factor is 1.
                USUnits[i].UnitType = (int)VolumeUnit.Mgal;

                i = 4;
                USUnits[i] = new UnitItem(i);
                USUnits[i].Name = "Total Flow Volume";
                USUnits[i].Description = "Total flow volume in the summary sections.";
                USUnits[i].IsWater = false;
                USUnits[i].FlowUnit = (int)nFlowUnit;
                USUnits[i].UnitCat = i;
                USUnits[i].UnitType = (int)VolumeUnit.Mgal;
            }
            else
            {
                SIUnits = new UnitItem[25];
                int i = 0;
                SIUnits[i] = new UnitItem(i);
                SIUnits[i].Name = "Flow";
                SIUnits[i].Description = "Node and link flow.";
                SIUnits[i].IsWater = false;
                SIUnits[i].FlowUnit = (int)nFlowUnit;
                SIUnits[i].UnitCat = i;
                SIUnits[i].UnitType = (int)nFlowUnit;

                i = 1;
                SIUnits[i] = new UnitItem(i);
                SIUnits[i].Name = "Flow Volume";
                SIUnits[i].Description = "Link flow volume.";
                SIUnits[i].IsWater = false;
                SIUnits[i].FlowUnit = (int)nFlowUnit;
                SIUnits[i].UnitCat = i;
                SIUnits[i].UnitType = (int)VolumeUnit.m3;

                i = 2;
                SIUnits[i] = new UnitItem(i);
                SIUnits[i].Name = "Storage Volume";
                SIUnits[i].Description = "Volume of stored and ponded water at nodes.";
                SIUnits[i].IsWater = false;
                SIUnits[i].FlowUnit = (int)nFlowUnit;
                SIUnits[i].UnitCat = i;
                SIUnits[i].UnitType = (int)VolumeUnit.m3;

                i = 3;
                SIUnits[i] = new UnitItem(i);
                SIUnits[i].Name = "Flood Volume";
                SIUnits[i].Description = "Flood volume.";
                SIUnits[i].IsWater = false;
                SIUnits[i].FlowUnit = (int)nFlowUnit;
                SIUnits[i].UnitCat = i;
                SIUnits[i].UnitType = (int)VolumeUnit.ML;

                i = 4;
                SIUnits[i] = new UnitItem(i);
                SIUnits[i].Name = "Total Flow Volume";
                SIUnits[i].Description = "Total flow volume in the summary sections.";
                SIUnits[i].IsWater = false;
                SIUnits[i].FlowUnit = (int)nFlowUnit;
                SIUnits[i].UnitCat = i;
                SIUnits[i].UnitType = (int)VolumeUnit.ML;
            }
        }

        // Convert ft3 volume to another unit
        public static double GetVolFromFt3(double rVol, VolumeUnit nVolUnit)
        {
            // r is the number of target units in one ft3, and the result is rVol times r; a
            // VolumeUnit not listed leaves r at 1, returning rVol unchanged.
            double r = 1;
            switch (nVolUnit)
            {
                case VolumeUnit.ft3:
                    r = 1.0;
                    break;
                case VolumeUnit.gal:
                    r = 7.48052;
                    break;
                case VolumeUnit.Mgal:
                    r = 0.0000074805;
                    break;
                case VolumeUnit.MIgal:
                    r = 0.0000062288;
                    break;
                case VolumeUnit.af:
                    r = 0.00002295684;
                    break;
                case VolumeUnit.m3:
                    r = 0.0283168;
                    break;
                case VolumeUnit.l:
                    r = 28.3168;
                    break;
                case VolumeUnit.ML:
                    r = 0.0000283168;
                    break;
            }

            return rVol * r;
        }

        // Convert Mgal volume to another unit
        public static double GetVolFromMgal(double rVol, VolumeUnit nVolUnit)
        {
            // Same scheme from Mgal: for example, 2 Mgal to m3 gives 2 × 3785.41 = 7570.82.
            double r = 1;
            switch (nVolUnit)
            {
                case VolumeUnit.ft3:
                    r = 133681.0;
                    break;
                case VolumeUnit.gal:
                    r = 1000000.0;
                    break;
                case VolumeUnit.Mgal:
                    r = 1.0;
                    break;
                case VolumeUnit.MIgal:
                    r = 0.83267;
                    break;
                case VolumeUnit.af:
                    r = 3.06888;
                    break;
                case VolumeUnit.m3:
                    r = 3785.41;
                    break;
                case VolumeUnit.l:
                    r = 3785410.0;
                    break;
                case VolumeUnit.ML:
                    r = 3.7854;
                    break;
            }

            return rVol * r;
        }

        // Convert m3 volume to another unit
        public static double GetVolFromM3(double rVol, VolumeUnit nVolUnit)
        {
            // Same scheme from m3; an unlisted unit again returns rVol unchanged.
            double r = 1;
            switch (nVolUnit)
            {
                case VolumeUnit.ft3:
                    r = 35.3147;
                    break;
                case VolumeUnit.gal:
                    r = 264.172;
                    break;
                case VolumeUnit.Mgal:
                    r = 0.000264172;
                    break;
                case VolumeUnit.MIgal:
                    r = 0.00021997;
                    break;
                case VolumeUnit.af:
                    r = 0.000810714;
                    break;
                case VolumeUnit.m3:
                    r = 1.0;
                    break;
                case VolumeUnit.l:
                    r = 1000.0;
                    break;
                case VolumeUnit.ML:
                    r = 0.001;
                    break;
            }

            return rVol * r;
        }

        // Convert ML volume to another unit
        public static double GetVolFromML(double rVol, VolumeUnit nVolUnit)
        {
            // Same scheme from ML, whose factors are about 1000 times those of GetVolFromM3 for
            // each unit.
            double r = 1;
            switch (nVolUnit)
            {
                case VolumeUnit.ft3:
                    r = 35314.7;
                    break;
                case VolumeUnit.gal:
                    r = 264172.18;
                    break;
                case VolumeUnit.Mgal:
                    r = 0.264172;
                    break;
                case VolumeUnit.MIgal:
                    r = 0.21997;
                    break;
                case VolumeUnit.af:
                    r = 0.810714;
                    break;
                case VolumeUnit.m3:
                    r = 1000.0;
                    break;
                case VolumeUnit.l:
                    r = 1000000.0;
                    break;
                case VolumeUnit.ML:
                    r = 1.0;
                    break;
            }

            return rVol * r;
        }

        #endregion
    }
}
