/*
 * Collects the settings for assigning and allocating demand. These include the source layers and
 * field names for meters, parcels, demand areas and elevation, plus the unit conversion, search
 * distances and demand categories. It also holds pressure-label display options, fire-flow
 * categories, peaking-flow coefficients and Thiessen polygon options. The constructor fills in
 * only the default category, an empty category list, a conversion factor of 1 and a search
 * distance of 500. Every other reference-type setting starts null. The integer method and type
 * codes are stored as given, and nothing in this class checks them.
 */
using System.Collections.Generic;

namespace CyneTra.Core.Info
{
    public class DemandManagementInfo
    {
        public int DatasourceType
        {
            get;
            set;
        }

        public int AssignMethod
        {
            get;
            set;
        }

        public int AllocateMethod
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at 0. DatasourceType, AssignMethod and AllocateMethod also start at 0 through the
        /// int default.
        /// </summary>
        public int InflowType
        { 
            get;
            set;
        } = 0;

        public string MeterLayer
        {
            get;
            set;
        }

        public string MeterDemandField
        {
            get;
            set;
        }

        public string MeterUsageTypeField
        {
            get;
            set;
        }

        public string MeterJunctionIDField
        {
            get;
            set;
        }

        public string MeterPipeIDField
        {
            get;
            set;
        }

        public string MeterIDField
        {
            get;
            set;
        }

        public string MeterElevationField
        {
            get;
            set;
        }

        public string ElevationLayer
        {
            get;
            set;
        }

        public string ParcelLayer
        {
            get;
            set;
        }

        public string ParcelDemandField
        {
            get;
            set;
        }

        public string ParcelUsageTypeField
        {
            get;
            set;
        }

        public string ParcelJunctionIDField
        {
            get;
            set;
        }

        public string DemandAreaLayer
        {
            get;
            set;
        }

        public string DemandAreaJunctionIDField
        {
            get;
            set;
        }

        public double UnitConversionFactor
        {
            get;
            set;
        }

        public double SearchDistance
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the constructor to a category named "Default" with multiplier 1 and an empty
        /// pattern. It is kept apart from DemandCategories, not added to it.
        /// </summary>
        public DemandCategoryInfo DefaultDemandCategory
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty list, so callers can add to it without a null check unless it is
        /// later replaced with null.
        /// </summary>
        public List<DemandCategoryInfo> DemandCategories
        {
            get;
            set;
        }

        public bool JunctionSelection
        {
            get;
            set;
        } = false;

        public bool PipeSelection
        {
            get;
            set;
        } = false;


        public MeterConnectOption MeterConnectOption
        {
            get;
            set;
        } = MeterConnectOption.Junction;

        public ElevationDataOption ElevationDataOption
        {
            get;
            set;
        } = ElevationDataOption.Field;

        public bool PressureLabel 
        {
            get;
            set;
        } = false;

        public bool PressureUnit
        {
            get;
            set;
        } = false;

        public int PressureDecimal
        {
            get;
            set;
        } = 1;

        /// <summary>
        /// Declared as a public field, not a property. Code that reflects over or binds to
        /// properties only will not see it.
        /// </summary>
        public PresssureDisplayField PresssureDisplayField = PresssureDisplayField.CurrentTime;

        public string FFLULayer
        {
            get;
            set;
        }

        public string FFLUCodeFld
        {
            get;
            set;
        }

        /// <summary>
        /// No initial value, so it stays null until assigned, unlike DemandCategories.
        /// </summary>
        public List<FireflowDemandCategory> FFDemandCategories
        {
            get;
            set;
        }

        public bool ApplyPeakableFlow
        {
            get;
            set;
        } = false;

        /// <summary>
        /// K and E start at 2.3 and 0.9 and are read together with ApplyPeakableFlow, which starts
        /// false.
        /// </summary>
        public double K
        {
            get;
            set;
        } = 2.3;

        public double E
        {
            get;
            set;
        } = 0.9;

        /// <summary>
        /// Not initialized, so it is null until a ThiessenPolygonOption is assigned.
        /// </summary>
        public ThiessenPolygonOption ThiessenOptions
        {
            get;
            set;
        }

        public PatternResolveRule PatternResolveRule
        {
            get;
            set;
        } = PatternResolveRule.Combine;

        public double FFSearchDistance
        {
            get;
            set;
        } = 0;

        /// <summary>
        /// Sets the defaults that need more than a property initializer. Properties not touched
        /// here keep their initializer values or the type defaults.
        /// </summary>
        public DemandManagementInfo()
        {
            this.DefaultDemandCategory = new DemandCategoryInfo("Default", 1, "");
            this.DemandCategories = new List<DemandCategoryInfo>();
            this.UnitConversionFactor = 1;
            this.SearchDistance = 500;
        }
    }

    /// <summary>
    /// Holds the boundary type, an optional polygon layer name and a buffer distance for building
    /// Thiessen polygons. It starts as Convex with a buffer of 50.
    /// </summary>
    public class ThiessenPolygonOption
    {
        public ThiessenBoundaryType BoundaryType
        {
            get;
            set;
        } = ThiessenBoundaryType.Convex;

        public string PolygonLayer
        {
            get;
            set;
        }

        public double BufferDistance
        {
            get;
            set;
        } = 50;
    }

}
