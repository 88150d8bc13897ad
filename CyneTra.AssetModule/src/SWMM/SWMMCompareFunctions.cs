/*
 * Holds side-by-side comparison data for SWMM model objects, options and climate settings. Each
 * Compare class inherits one model type, so an instance carries that type's own fields, and adds a
 * CurrentScenario list of records of the same type plus a Changed string for IChanged. Controls
 * and rules differ: ControlData groups control objects under one AssetId and renders them as one
 * comma-separated string, CompareControl adds the comparison members to it, and CompareRule and
 * RuleData keep rule text only as plain strings. No class here fills its lists or Changed, so
 * callers must set them.
 */
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// First of a run of classes with one shape: inherit the model type, add CurrentScenario as a
    /// list of that type and add a Changed string. The empty constructor does no work, so the added
    /// members start null.
    /// </summary>
    public class CompareJunction : JunctionData, IChanged
    {
        /// <summary>
        /// With no initializer this is null until assigned, so readers must set it or check for
        /// null first. It may hold zero, one or several records, and nothing here ties their count
        /// or order to the inherited fields.
        /// </summary>
        public virtual List<JunctionData> CurrentScenario { get; set; }
        /// <summary>
        /// Settable string with no default, null until a caller writes it.
        /// </summary>
        public string Changed { get; set; }
        public CompareJunction()
        {
        }
    }
    public class CompareOutfall : Outfall, IChanged
    {
        public virtual List<Outfall> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareOutfall()
        {
        }
    }
    public class CompareDivider : Divider, IChanged
    {
        public virtual List<Divider> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareDivider()
        {
        }
    }
    public class CompareStorage : Storage, IChanged
    {
        public virtual List<Storage> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareStorage()
        {
        }
    }
    public class ComparePump : Pump, IChanged
    {
        public virtual List<Pump> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public ComparePump()
        {
        }
    }
    public class CompareOrifice : Orifice, IChanged
    {
        public virtual List<Orifice> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareOrifice()
        {
        }
    }
    public class CompareWeir : Weir, IChanged
    {
        public virtual List<Weir> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareWeir()
        {
        }
    }
    public class CompareOutlet : Outlet, IChanged
    {
        public virtual List<Outlet> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareOutlet()
        {
        }
    }
    public class CompareConduit : Conduit, IChanged
    {
        public virtual List<Conduit> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareConduit()
        {
        }
    }
    public class CompareSubcatchment : Subcatchment, IChanged
    {
        public virtual List<Subcatchment> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareSubcatchment()
        {
        }
    }
    public class CompareRaingage : Raingage, IChanged
    {
        public virtual List<Raingage> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareRaingage()
        {
        }
    }
    public class CompareLIDControl : LIDControl, IChanged
    {
        public virtual List<LIDControl> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareLIDControl()
        {
        }
    }
    public class CompareAquifer : Aquifer, IChanged
    {
        public virtual List<Aquifer> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareAquifer()
        {
        }
    }
    public class CompareSnowPack : SnowPack, IChanged
    {
        public virtual List<SnowPack> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareSnowPack()
        {
        }
    }
    public class CompareUHGroup : UHGroup, IChanged
    {
        public virtual List<UHGroup> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareUHGroup()
        {
        }
    }
    public class CompareStreet : Street, IChanged
    {
        public virtual List<Street> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareStreet()
        {
        }
    }
    public class CompareInlet : Inlet, IChanged
    {
        public virtual List<Inlet> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareInlet()
        {
        }
    }
    public class ComparePollutant : Pollutant, IChanged
    {
        public virtual List<Pollutant> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public ComparePollutant()
        {
        }
    }
    public class CompareLanduse : Landuse, IChanged
    {
        public virtual List<Landuse> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareLanduse()
        {
        }
    }
    public class CompareTimeSeries : TimeSeries, IChanged
    {
        public virtual List<TimeSeries> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareTimeSeries()
        {
        }
    }
    public class ComparePattern : Pattern, IChanged
    {
        public virtual List<Pattern> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public ComparePattern()
        {
        }
    }
    public class CompareCurve : Curve, IChanged
    {
        public virtual List<Curve> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareCurve()
        {
        }
    }
    /// <summary>
    /// Its base, ControlData, is declared in this file, so CurrentScenario holds whole ControlData
    /// groups, each with its own AssetId and Controls list, rather than single model records.
    /// </summary>
    public class CompareControl : ControlData, IChanged
    {
        public virtual List<ControlData> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareControl()
        {
        }
    }
    /// <summary>
    /// Marking both properties default! only silences the nullable warning; they are still null at
    /// construction.
    /// </summary>
    public class ControlData
    {
        public string AssetId { get; set; } = default!;
        public virtual List<CyneTra.Core.Water.Control> Controls { get; set; } = default!;
        /// <summary>
        /// Computed on every read with no setter, so it always reflects the Controls list as it is
        /// at that moment.
        /// </summary>
        public string Statements
        {
            get
            {
                // GetStatement runs on each control in list order and the results are joined with
                // a comma and space: statements "A" and "B" give "A, B", one control gives just
                // its statement, and an empty list gives an empty string. Controls must be
                // assigned first, since Select on a null list throws ArgumentNullException. Commas
                // inside a statement are not escaped, so the result cannot be split back reliably.
                return string.Join(", ", Controls.Select(c => c.GetStatement()));
            }
        }
    }
    /// <summary>
    /// Keeps two rule texts as plain strings and does not implement IChanged. Its CurrentScenario
    /// is a single string, unlike the lists of that name elsewhere, so code cannot handle it like
    /// the other compare classes.
    /// </summary>
    public class CompareRule
    {
        public string CompareScenario { get; set; } = default!;
        public string CurrentScenario { get; set; } = default!;
    }
    /// <summary>
    /// Carries only rule text with no identifier, so the holder must track which rule it belongs
    /// to.
    /// </summary>
    public class RuleData
    {
        public string Statements { get; set; } = default!;
    }
    /// <summary>
    /// The option and climate classes from here to the end repeat the same shape with no shared
    /// base beyond the model types, so a new comparison member must be added to each class by hand.
    /// </summary>
    public class CompareOptionGeneral : OptionGeneral, IChanged
    {
        public virtual List<OptionGeneral> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareOptionGeneral()
        {
        }
    }
    public class CompareOptionDates : OptionDates, IChanged
    {
        public virtual List<OptionDates> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareOptionDates()
        {
        }
    }
    public class CompareOptionTimeSteps : OptionTimeSteps, IChanged
    {
        public virtual List<OptionTimeSteps> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareOptionTimeSteps()
        {
        }
    }
    public class CompareOptionDynamicWave : OptionDynamicWave, IChanged
    {
        public virtual List<OptionDynamicWave> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareOptionDynamicWave()
        {
        }
    }
    public class CompareOptionImplicit : OptionImplicit, IChanged
    {
        public virtual List<OptionImplicit> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareOptionImplicit()
        {
        }
    }
    public class CompareEvaporation : Evaporation, IChanged
    {
        public virtual List<Evaporation> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareEvaporation()
        {
        }
    }
    public class CompareTemperature : Temperature, IChanged
    {
        public virtual List<Temperature> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareTemperature()
        {
        }
    }
    /// <summary>
    /// Like every class here it has no comparison logic; checking Adjustment fields against
    /// CurrentScenario has to be done outside this type.
    /// </summary>
    public class CompareAdjustment : Adjustment, IChanged
    {
        public virtual List<Adjustment> CurrentScenario { get; set; }
        public string Changed { get; set; }
        public CompareAdjustment()
        {
        }
    }
}
