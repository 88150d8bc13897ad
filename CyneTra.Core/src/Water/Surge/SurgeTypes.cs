/*
 * Holds the input records for surge analysis: rated pump data with computed inertia outputs, and
 * surge protection devices that a property grid displays using the Category, DisplayName,
 * Description and ReadOnly attributes. SurgeTank is one flat record holding every parameter any
 * device kind might use, with most fields hidden from the grid by Browsable(false). GetObject
 * takes a device kind and builds a new object of the matching class that carries only the fields
 * that kind uses. Those per-kind classes (OpenTank, ClosedTank, AirValve and the others here) are
 * what expose the hidden values for display under a named category. The copy runs one way only, so
 * changing the returned object does not change the SurgeTank it came from.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CyneTra.Editor;

namespace CyneTra.Core.Water.Surge
{
    public partial class SurgePumpFile
    {
        /// <summary>
        /// Sets no state of its own; it only keeps a public parameterless constructor on the
        /// partial class.
        /// </summary>
        public SurgePumpFile()
        {

        }
    }

    /// <summary>
    /// One sample point on a curve: X is the independent coordinate, and WH and WB are the two
    /// values paired with it. Nothing here checks order, spacing or range, so the code that builds
    /// a list of these points decides how they are sorted.
    /// </summary>
    public class SuterCurveItem
    {
        public double X
        {
            get;
            set;
        }
        public double WH
        {
            get;
            set;
        }

        public double WB
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Rated pump inputs next to computed outputs. The outputs are nullable and read-only in the
    /// grid, so null means the value has not been filled in yet, not that it is zero.
    /// </summary>
    public class SurgePumpInertia
    {
        /// <summary>
        /// Shown in the grid but not editable there, so it can be changed only from code; it
        /// defaults to GPM.
        /// </summary>
        [Category("1: Unit")]
        [DisplayName("Flow Unit")]
        [ReadOnly(true)]
        public FlowUnit FlowUnit
        {
            get;
            set;
        } = FlowUnit.GPM;

        /// <summary>
        /// Entered as a whole percentage, so 85 means 85% and not 0.85; a value typed as 0.85 would
        /// be read as less than one percent. The default is 80.
        /// </summary>
        [Category("2: Parameter")]
        [DisplayName("Efficiency (%)")]
        [Description("Pump efficiency at the rated/reference operating point, entered as a percentage from 0 to 100 (for example, enter 85 for 85%).")]
        public double Efficiency { get; set; } = 80;

        /// <summary>
        /// Together with RatedFlow and RatedSpeed this gives the reference operating point. With
        /// the defaults, a new object starts at 250 head, 2000 flow and 1200 speed.
        /// </summary>
        [Category("2: Parameter")]
        [DisplayName("Rated Head")]
        [Description("Pump head at the manufacturer’s rated/reference operating point.")]
        public double RatedHead { get; set; } = 250;

        /// <summary>
        /// Its unit is the one chosen by FlowUnit, which is GPM by default.
        /// </summary>
        [Category("2: Parameter")]
        [DisplayName("Rated Flow")]
        [Description("Pump flow rate at the manufacturer’s rated/reference operating point.")]
        public double RatedFlow { get; set; } = 2000;

        [Category("2: Parameter")]
        [DisplayName("Rated Speed")]
        [Description("Pump rotational speed corresponding to the rated/reference condition.")]
        public double RatedSpeed { get; set; } = 1200;

        /// <summary>
        /// Nullable and read-only, so the grid displays it but a user cannot enter it; it stays
        /// null until code assigns a calculated value.
        /// </summary>
        [Category("3: Pump Power")]
        [DisplayName("Pump Power (HP)")]
        [ReadOnly(true)]
        [Description("Calculated pump power.")]
        public double? HP
        {
            get;
            set;
        }

        /// <summary>
        /// Together with SmallPump and Motor, this is one of three separate inertia results grouped
        /// under "4: Inertia". Each starts as null.
        /// </summary>
        [Category("4: Inertia")]
        [DisplayName("Fairly Old Pumps")]
        [ReadOnly(true)]
        [Description("Inertia for Fairly Old Pumps.")]
        public double? OldPump
        {
            get;
            set;
        }

        [Category("4: Inertia")]
        [DisplayName("Small, Lightweight Pumps")]
        [ReadOnly(true)]
        [Description("Inertia for Small, Lightweight Pumps")]
        public double? SmallPump
        {
            get;
            set;
        }

        [Category("4: Inertia")]
        [DisplayName("Motor Inertia")]
        [ReadOnly(true)]
        [Description("Motor Inertia")]
        public double? Motor
        {
            get;
            set;
        }

        /// <summary>
        /// The combined values sit in their own category, "5: Combined Inertia", and use the same
        /// two pump cases as OldPump and SmallPump.
        /// </summary>
        [Category("5: Combined Inertia")]
        [DisplayName("Fairly Old Pumps")]
        [ReadOnly(true)]
        [Description("Combined inertia for Fairly Old Pumps.")]
        public double? CombinedOldPump
        {
            get;
            set;
        }

        [Category("5: Combined Inertia")]
        [DisplayName("Small, Lightweight Pumps")]
        [ReadOnly(true)]
        [Description("Combined inertia for Small, Lightweight Pumps")]
        public double? CombinedSmallPump
        {
            get;
            set;
        }

        /// <summary>
        /// Hidden from the grid, so this string can be set only from code.
        /// </summary>
        [Browsable(false)]
        public string PumpFile { get; set; }

    }
    /// <summary>
    /// Stores the parameters for every device kind in one flat object so a single record can be
    /// switched between kinds without losing values. Fields marked Browsable(false) do not appear
    /// when this object itself is shown; they are copied into per-kind objects by GetObject.
    /// </summary>
    public class SurgeTank
    {
        /// <summary>
        /// Not copied by GetObject into any per-kind object, so it does not appear on the per-kind
        /// objects.
        /// </summary>
        public bool Active { get; set; } = true;
        /// <summary>
        /// GetObject does not read this field; it uses its own parameter, so callers must pass the
        /// kind they want, usually this value.
        /// </summary>
        public SurgeTankType Type { get; set; } = SurgeTankType.Open_Tank;

        /// <summary>
        /// Copied as AssetID into all eleven per-kind objects; each of them hides it from the grid,
        /// so the junction cannot be changed there.
        /// </summary>
        [DisplayName("Junction ID")]
        public string AssetID { get; set; }

        /// <summary>
        /// Inlet and outlet diameter, like Minorloss, are copied into every kind GetObject builds.
        /// With the defaults both diameters are 6 and the loss coefficient is 1.
        /// </summary>
        [DisplayName("Inlet Pipe Diameter")]
        public double InletDiameter { get; set; } = 6;

        [DisplayName("Outlet Pipe Diameter")]
        public double OutletDiameter { get; set; } = 6;
        [DisplayName("Pipe Minor Loss")]
        public double Minorloss { get; set; } = 1;

        /// <summary>
        /// Copied only into ClosedTank and BladderTank. With the defaults of 1000 here and 200 for
        /// InitAirVol, a new closed tank starts with air filling one fifth of its volume.
        /// </summary>
        [DisplayName("Tank Volume")]
        [Browsable(false)]
        public double TankVol { get; set; } = 1000;

        [DisplayName("Init. Air Volume")]
        [Browsable(false)]
        public double InitAirVol { get; set; } = 200;

        /// <summary>
        /// Kept apart from InitAirVol: the air valve kinds receive this value (default 0), while
        /// the closed tank receives InitAirVol.
        /// </summary>
        [DisplayName("Init. Air Volume for Air Valve")]
        [Browsable(false)]
        public double InitAVAirVol { get; set; } = 0;

        /// <summary>
        /// Copied only into BladderTank, which takes it in place of an initial air volume.
        /// </summary>
        [Browsable(false)]
        public double PresetPressure { get; set; } = 30;

        /// <summary>
        /// Copied into the open, one-way, closed and bladder kinds. MaxLevel goes only to OpenTank,
        /// so by default an open tank starts at 50 of a possible 100.
        /// </summary>
        [Browsable(false)]
        public double InitLevel { get; set; } = 50;

        [Browsable(false)]
        public double MaxLevel { get; set; } = 100;

        /// <summary>
        /// Copied into the same four tank kinds as InitLevel.
        /// </summary>
        [Browsable(false)]
        public double TankDiameter { get; set; } = 10;


        /// <summary>
        /// The three check-valve fields (diameter, loss coefficient and time) are copied only into
        /// OneWayTank.
        /// </summary>
        [Browsable(false)]
        public double CVDiameter { get; set; } = 6;

        [Browsable(false)]
        public double CVLossCoefficient  { get; set; } = 0.5;

        [DisplayName("CV Open/Close Time (sec)")]
        [Browsable(false)]
        public double CVTime { get; set; } = 0.4;

        /// <summary>
        /// Copied into PRV, SAV and RuptureDisk. ClosePressure goes only to PRV, so by default that
        /// kind gets a range running from 150 down to 50.
        /// </summary>
        [Browsable(false)]
        public double OpenPressure { get; set; } = 150;

        [Browsable(false)]
        public double ClosePressure { get; set; } = 50;

        /// <summary>
        /// ExternalPressure, OpenTime and CloseTime are copied into the PRV, SAV, HSAV and ESAV
        /// kinds.
        /// </summary>
        [Browsable(false)]
        public double ExternalPressure { get; set; } = 0;

        [Browsable(false)]
        public double OpenTime { get; set; } = 1;

        [Browsable(false)]
        public double CloseTime { get; set; } = 5;

        /// <summary>
        /// Copied only into SAV.
        /// </summary>
        [Browsable(false)]
        public double OpenDuration { get; set; } = 10;

        /// <summary>
        /// Copied into the closed, bladder, air valve and three-stage air valve kinds. The 1.2
        /// default matches the defaults declared on those classes.
        /// </summary>
        [Browsable(false)]
        public double ExpansionConstant { get; set; } = 1.2;

        /// <summary>
        /// SwitchType, SwitchOutletDiameter and SwitchValue are copied only into AirValve3Stage.
        /// SwitchDelay also goes to ESAV.
        /// </summary>
        [Browsable(false)]
        public SwitchType SwitchType { get; set; } = SwitchType.Air_Volume;

        [Browsable(false)]
        public double SwitchOutletDiameter { get; set; } = 0.25;

        /// <summary>
        /// Copied into ClosedTank and BladderTank.
        /// </summary>
        [Browsable(false)]
        public bool CalInitLevel { get; set; } = false;

        /// <summary>
        /// Copied only into ClosedTank; BladderTank has no such field.
        /// </summary>
        [DisplayName("Hybrid (for Closed Tank)")]
        [Browsable(false)]
        public bool Hybrid { get; set; } = false;

        /// <summary>
        /// Copied into the PRV, SAV, HSAV and ESAV kinds; the tank and air valve kinds have no
        /// monitoring node.
        /// </summary>
        [DisplayName("Monitoring Node ID")]
        public string NodeID { get; set; }

        /// <summary>
        /// Copied into HSAV and ESAV.
        /// </summary>
        [Browsable(false)]
        public SAVValveType ValveType { get; set; } = SAVValveType.Gate;

        /// <summary>
        /// The LPP pressure and open and close times are copied only into HSAV.
        /// </summary>
        [Browsable(false)]
        public double LPPPressure { get; set; } = 30;

        [Browsable(false)]
        public double LPPOpenTime { get; set; } = 1;

        [Browsable(false)]
        public double LPPCloseTime { get; set; } = 1;


        /// <summary>
        /// Copied into HSAV and ESAV.
        /// </summary>
        [Browsable(false)]
        public double HPPPressure { get; set; } = 200;


        /// <summary>
        /// DownOpenTime, DownCloseTime and FullTime are copied only into ESAV.
        /// </summary>
        [Browsable(false)]
        public double DownOpenTime { get; set; } = 1;

        [Browsable(false)]
        public double DownCloseTime { get; set; } = 1;


        [Browsable(false)]
        public double FullTime { get; set; } = 5;

        [Browsable(false)]
        public double SwitchDelay { get; set; } = 0;

        [Browsable(false)]
        public double SwitchValue { get; set; } = 0;

        /// <summary>
        /// Has no initialiser, so it holds the enum's zero value rather than Vertical. GetObject
        /// copies it into ClosedTank and BladderTank, which replaces their Vertical default with
        /// whatever is stored here.
        /// </summary>
        [Browsable(false)]
        public TankShape TankShape { get; set; } 

        /// <summary>
        /// Copied into the open, one-way, closed and bladder kinds; the valve kinds do not take a
        /// volume curve.
        /// </summary>
        [DisplayName("Tank Volume Curve ID")]
        [Browsable(false)]
        public string VolumeCurveId { get; set; } 

        /// <summary>
        /// Checks nType against each kind in turn and, on the first match, returns a new object
        /// filled from this record's current values. For example, Air_Valve yields an AirValve
        /// whose InitAVAirVol is 0 by default, not the 200 in InitAirVol. A kind that matches no
        /// branch falls through to null, and since the return type is object, callers must cast the
        /// result and handle null.
        /// </summary>
        public object GetObject(SurgeTankType nType)
        {
            if( nType == SurgeTankType.Open_Tank)
            {
                // The only branch that carries MaxLevel.
                return new OpenTank
                {
                    AssetID = AssetID,
                    InletDiameter = InletDiameter,
                    OutletDiameter=OutletDiameter,
                    Minorloss=Minorloss,
                    InitLevel=InitLevel,
                    MaxLevel=MaxLevel,
                    TankDiameter=TankDiameter,
                    VolumeCurveId= VolumeCurveId,
                };
            }

            if (nType == SurgeTankType.One_Way_Tank)
            {
                // Adds the three check-valve fields to the basic tank fields.
                return new OneWayTank
                {
                    AssetID = AssetID,
                    InletDiameter = InletDiameter,
                    OutletDiameter = OutletDiameter,
                    Minorloss = Minorloss,
                    InitLevel = InitLevel,
                    TankDiameter = TankDiameter,
                    CVDiameter=CVDiameter,
                    CVLossCoefficient=CVLossCoefficient,
                    CVTime=CVTime,
                    VolumeCurveId = VolumeCurveId,

                };
            }

            if (nType == SurgeTankType.Closed_Tank)
            {
                // Overwrites ClosedTank's own defaults for ExpansionConstant, TankShape,
                // CalInitLevel and Hybrid with this record's values. The one that can differ is
                // TankShape, which is not Vertical unless it was set.
                return new ClosedTank
                {
                    AssetID = AssetID,
                    InletDiameter=InletDiameter,
                    OutletDiameter=OutletDiameter,
                    TankVol=TankVol,
                    InitAirVol=InitAirVol,
                    Minorloss=Minorloss,
                    InitLevel=InitLevel,
                    TankDiameter=TankDiameter,
                    ExpansionConstant=ExpansionConstant,
                    TankShape=TankShape,
                    VolumeCurveId = VolumeCurveId,
                    CalInitLevel=CalInitLevel,
                    Hybrid=Hybrid,
                };
            }

            if (nType == SurgeTankType.Bladder_Tank)
            {
                // Takes PresetPressure where ClosedTank takes InitAirVol. It receives no Hybrid
                // flag.
                return new BladderTank
                {
                    AssetID = AssetID,
                    InletDiameter = InletDiameter,
                    OutletDiameter = OutletDiameter,
                    TankVol = TankVol,
                    Minorloss = Minorloss,
                    PresetPressure=PresetPressure,
                    InitLevel = InitLevel,
                    TankDiameter = TankDiameter,
                    ExpansionConstant = ExpansionConstant,
                    TankShape = TankShape,
                    VolumeCurveId = VolumeCurveId,
                    CalInitLevel = CalInitLevel,
                };
            }
            if (nType == SurgeTankType.Air_Valve)
            {
                // Uses InitAVAirVol for its initial air; it has no levels, tank size or volume
                // curve.
                return new AirValve
                {
                    AssetID = AssetID,
                    InletDiameter = InletDiameter,
                    OutletDiameter = OutletDiameter,
                    InitAVAirVol=InitAVAirVol,
                    Minorloss = Minorloss,
                    ExpansionConstant = ExpansionConstant,
                  
                };
            }
            if (nType == SurgeTankType.Air_Valve_3Stage)
            {
                // Builds on the AirValve field set and adds the four switching fields.
                return new AirValve3Stage
                {
                    AssetID = AssetID,
                    InletDiameter = InletDiameter,
                    OutletDiameter = OutletDiameter,
                    InitAVAirVol = InitAVAirVol,
                    Minorloss = Minorloss,
                    ExpansionConstant = ExpansionConstant,
                    SwitchType=SwitchType,
                    SwitchDelay=SwitchDelay,
                    SwitchOutletDiameter=SwitchOutletDiameter,
                    SwitchValue=SwitchValue,

                };
            }
            if (nType == SurgeTankType.PRV)
            {
                // The only branch that copies ClosePressure.
                return new PRV
                {
                    AssetID = AssetID,
                    NodeID = NodeID,
                    InletDiameter = InletDiameter,
                    OutletDiameter = OutletDiameter,
                    Minorloss = Minorloss,
                    OpenPressure= OpenPressure,
                    ClosePressure = ClosePressure,
                    ExternalPressure= ExternalPressure,
                    OpenTime = OpenTime,
                    CloseTime=CloseTime,


                };
            }
            if (nType == SurgeTankType.SAV)
            {
                // Same fields as PRV, except that OpenDuration replaces ClosePressure.
                return new SAV
                {
                    AssetID = AssetID,
                    NodeID = NodeID,
                    InletDiameter = InletDiameter,
                    OutletDiameter = OutletDiameter,
                    Minorloss = Minorloss,
                    OpenPressure = OpenPressure,
                    ExternalPressure = ExternalPressure,
                    OpenTime = OpenTime,
                    CloseTime = CloseTime,
                    OpenDuration = OpenDuration,


                };
            }

            if (nType == SurgeTankType.Rupture_Disk)
            {
                // The smallest set: the shared pipe fields plus OpenPressure, with no monitoring
                // node or timings.
                return new RuptureDisk
                {
                    AssetID = AssetID,
                    InletDiameter = InletDiameter,
                    OutletDiameter = OutletDiameter,
                    Minorloss = Minorloss,
                    OpenPressure = OpenPressure,


                };
            }

            if (nType == SurgeTankType.HSAV)
            {
                // Takes ValveType and the LPP fields along with HPPPressure; it does not get
                // OpenPressure.
                return new HSAV
                {
                    AssetID= AssetID,
                    NodeID = NodeID,
                    InletDiameter= InletDiameter,
                    OutletDiameter= OutletDiameter,
                    Minorloss= Minorloss,
                    ValveType=ValveType,
                    ExternalPressure = ExternalPressure,
                    OpenTime = OpenTime,
                    CloseTime = CloseTime,
                    LPPOpenTime = LPPOpenTime,
                    LPPCloseTime = LPPCloseTime,
                    LPPPressure = LPPPressure,
                    HPPPressure = HPPPressure,
                    
                };
            }

            if (nType == SurgeTankType.ESAV)
            {
                // Shares ValveType and HPPPressure with HSAV. In place of the LPP fields it takes
                // the down timings, FullTime and SwitchDelay.
                return new ESAV
                {
                    AssetID = AssetID,
                    NodeID = NodeID,
                    InletDiameter = InletDiameter,
                    OutletDiameter = OutletDiameter,
                    Minorloss = Minorloss,
                    ValveType = ValveType,
                    ExternalPressure = ExternalPressure,
                    OpenTime = OpenTime,
                    CloseTime = CloseTime,
                    DownOpenTime = DownOpenTime,
                    DownCloseTime = DownCloseTime,
                    FullTime= FullTime,
                    HPPPressure = HPPPressure,
                    SwitchDelay = SwitchDelay,

                };
            }

            // Reached for any kind not handled above.
            return null;
        }
    }

    /// <summary>
    /// Per-kind view of an open tank; every property falls under one "Open Tank" grid category. Its
    /// values come from SurgeTank.GetObject, so its own defaults are only zero or null.
    /// </summary>
    public class OpenTank
    {

        [Category("Open Tank")]
        [DisplayName("Junction ID")]
        [Browsable(false)]
        public string AssetID { get; set; }

        [Category("Open Tank")]
        [DisplayName("Inlet Pipe Diameter")]
        [Description("Inlet pipe diameter (in or mm).")]
        public double InletDiameter { get; set; }

        [Category("Open Tank")]
        [DisplayName("Outlet Pipe Diameter")]
        [Description("Outlet pipe diameter (in or mm).")]
        public double OutletDiameter { get; set; }

        [Category("Open Tank")]
        [DisplayName("Pipe Minor Loss")]
        [Description("Minor loss coefficient of the connecting pipes.")]
        public double Minorloss { get; set; }


        [Category("Open Tank")]
        [DisplayName("Init. Level")]
        [Description("Initial tank level (ft or m).")]
        public double InitLevel { get; set; }



        [Category("Open Tank")]
        [DisplayName("Max. Level")]
        [Description("Maximum tank level (ft or m).")]
        public double MaxLevel { get; set; }


        [Category("Open Tank")]
        [DisplayName("Tank Diameter")]
        [Description("Tank diameter (ft or m).")]
        public double TankDiameter { get; set; }

        /// <summary>
        /// Uses BaseStringConverter for display and editing in the grid. The same attribute appears
        /// on each tank class's VolumeCurveId.
        /// </summary>
        [Category("Open Tank")]
        [DisplayName("Volume Curve ID")]
        [Description("Volume curve ID for the open tank.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string VolumeCurveId { get; set; }
    }


    /// <summary>
    /// Per-kind view of a one-way tank. It has no MaxLevel, and it adds check-valve diameter, loss
    /// coefficient and time.
    /// </summary>
    public class OneWayTank
    {
        [Category("One Way Tank")]
        [DisplayName("Junction ID")]
        [Browsable(false)]
        public string AssetID { get; set; }

        [Category("One Way Tank")]
        [DisplayName("Inlet Pipe Diameter")]
        [Description("Inlet pipe diameter (in or mm).")]
        public double InletDiameter { get; set; }

        [Category("One Way Tank")]
        [DisplayName("Outlet Pipe Diameter")]
        [Description("Outlet pipe diameter (in or mm).")]
        public double OutletDiameter { get; set; }

        [Category("One Way Tank")]
        [DisplayName("Pipe Minor Loss")]
        [Description("Minor loss coefficient of the connecting pipes.")]
        public double Minorloss { get; set; }

        [Category("One Way Tank")]
        [DisplayName("Init. Level")]
        [Description("Initial tank level (ft or m).")]
        public double InitLevel { get; set; }

        [Category("One Way Tank")]
        [DisplayName("Tank Diameter")]
        [Description("Tank diameter (ft or m).")]
        public double TankDiameter { get; set; }

        [Category("One Way Tank")]
        [DisplayName("CV Diameter")]
        [Description("Check valve diameter (in or mm).")]
        public double CVDiameter { get; set; }

        [Category("One Way Tank")]
        [DisplayName("CV Loss Coefficient")]
        [Description("Check valve loss coefficient.")]
        public double CVLossCoefficient { get; set; }

        [Category("One Way Tank")]
        [DisplayName("CV Open/Close Time (sec)")]
        [Description("Check valve open or close time (second).")]
        public double CVTime { get; set; }

        [Category("One Way Tank")]
        [DisplayName("Volume Curve ID")]
        [Description("Volume curve ID for the one way tank.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string VolumeCurveId { get; set; }

    }

    /// <summary>
    /// Per-kind view of a closed tank. It is the only class here with a Hybrid flag.
    /// </summary>
    public class ClosedTank
    {
        [Category("Closed Tank")]
        [DisplayName("Junction ID")]
        [Browsable(false)]
        public string AssetID { get; set; }

        [Category("Closed Tank")]
        [DisplayName("Inlet Pipe Diameter")]
        [Description("Inlet pipe diameter (in or mm).")]
        public double InletDiameter { get; set; }

        [Category("Closed Tank")]
        [DisplayName("Outlet Pipe Diameter")]
        [Description("Outlet pipe diameter (in or mm).")]
        public double OutletDiameter { get; set; }

        [Category("Closed Tank")]
        [DisplayName("Tank Volume")]
        [Description("Closed tank volume (ft3 or m3).")]
        public double TankVol { get; set; }

        [Category("Closed Tank")]
        [DisplayName("Init. Air Volume")]
        [Description("Initial air volume (ft3 or m3).")]
        public double InitAirVol { get; set; }

        [Category("Closed Tank")]
        [DisplayName("Pipe Minor Loss")]
        [Description("Minor loss coefficient of the connecting pipes.")]
        public double Minorloss { get; set; }

        [Category("Closed Tank")]
        [DisplayName("Init. Level")]
        [Description("Initial tank level (ft or m).")]
        public double InitLevel { get; set; }

        [Category("Closed Tank")]
        [DisplayName("Tank Diameter")]
        [Description("Tank diameter (ft or m).")]
        public double TankDiameter { get; set; }

        /// <summary>
        /// This 1.2 default applies only when the object is built directly; GetObject replaces it
        /// with SurgeTank.ExpansionConstant.
        /// </summary>
        [Category("Closed Tank")]
        [DisplayName("Expansion Constant")]
        [Description("Gas expansion constant used to fill the bladder (normally between 1 for isothermal compression and 1.4 for adiabatic which is available from the tank manufacturer).  The default value is 1.2.")]
        public double ExpansionConstant { get; set; }=1.2;


        /// <summary>
        /// Starts as Vertical, but GetObject overwrites it with SurgeTank.TankShape.
        /// </summary>
        [Category("Closed Tank")]
        [DisplayName("Orientation")]
        [Description("Vertical or horizontal tank.")]
        public TankShape TankShape { get; set; } = TankShape.Vertical;


        [Category("Closed Tank")]
        [DisplayName("Volume Curve ID")]
        [Description("Volume curve ID for the closed tank.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string VolumeCurveId { get; set; }


        /// <summary>
        /// Defaults to false, and GetObject replaces it with SurgeTank.CalInitLevel.
        /// </summary>
        [Category("Closed Tank")]
        [DisplayName("Calculate Init. Level")]
        [Description("Whether to calculate initial level.")]
        public bool CalInitLevel { get; set; }=false;

        [Category("Closed Tank")]
        [DisplayName("Hybrid")]
        [Description("Whether it is a hybrid tank.")]
        public bool Hybrid { get; set; } = false;
    }

    /// <summary>
    /// Per-kind view of a bladder tank. It carries PresetPressure instead of an initial air volume
    /// and has no Hybrid flag.
    /// </summary>
    public class BladderTank
    {
        [Category("Bladder Tank")]
        [DisplayName("Junction ID")]
        [Browsable(false)]
        public string AssetID { get; set; }

        [Category("Bladder Tank")]
        [DisplayName("Inlet Pipe Diameter")]
        [Description("Inlet pipe diameter (in or mm).")]
        public double InletDiameter { get; set; }

        [Category("Bladder Tank")]
        [DisplayName("Outlet Pipe Diameter")]
        [Description("Outlet pipe diameter (in or mm).")]
        public double OutletDiameter { get; set; }

        [Category("Bladder Tank")]
        [DisplayName("Pipe Minor Loss")]
        [Description("Minor loss coefficient of the connecting pipes.")]
        public double Minorloss { get; set; }


        /// <summary>
        /// Its description says closed tank volume, but it belongs to the "Bladder Tank" category;
        /// it receives SurgeTank.TankVol.
        /// </summary>
        [Category("Bladder Tank")]
        [DisplayName("Tank Volume")]
        [Description("Closed tank volume (ft3 or m3).")]
        public double TankVol { get; set; }

        [Category("Bladder Tank")]
        [DisplayName("Preset Pressure")]
        [Description("Inital pressure of the bladder tank (psi or m).")]
        public double PresetPressure { get; set; }

        [Category("Bladder Tank")]
        [DisplayName("Init. Level")]
        [Description("Initial tank level (ft or m).")]
        public double InitLevel { get; set; }

        [Category("Bladder Tank")]
        [DisplayName("Tank Diameter")]
        [Description("Tank diameter (ft or m).")]
        public double TankDiameter { get; set; }

        [Category("Bladder Tank")]
        [DisplayName("Expansion Constant")]
        [Description("Gas expansion constant used to fill the bladder (normally between 1 for isothermal compression and 1.4 for adiabatic which is available from the tank manufacturer).  The default value is 1.2.")]
        public double ExpansionConstant { get; set; } = 1.2;


        [Category("Bladder Tank")]
        [DisplayName("Orientation")]
        [Description("Vertical or horizontal tank.")]
        public TankShape TankShape { get; set; } = TankShape.Vertical;


        [Category("Bladder Tank")]
        [DisplayName("Volume Curve ID")]
        [Description("Volume curve ID for the bladder tank.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string VolumeCurveId { get; set; }


        [Category("Bladder Tank")]
        [DisplayName("Calculate Init. Level")]
        [Description("Whether to calculate initial level.")]
        public bool CalInitLevel { get; set; } = false;
    }

    /// <summary>
    /// Per-kind view of a single-stage air valve, holding only pipe, air volume and expansion
    /// fields.
    /// </summary>
    public class AirValve
    {
        [Category("Air Valve")]
        [DisplayName("Junction ID")]
        [Browsable(false)]
        public string AssetID { get; set; }

        [Category("Air Valve")]
        [DisplayName("Inlet Pipe Diameter")]
        [Description("Inlet pipe diameter (in or mm).")]
        public double InletDiameter { get; set; }

        [Category("Air Valve")]
        [DisplayName("Outlet Pipe Diameter")]
        [Description("Outlet pipe diameter (in or mm).")]
        public double OutletDiameter { get; set; }

        [Category("Air Valve")]
        [DisplayName("Init. Air Volume")]
        [Description("Initial air volume (ft3 or m3).")]
        public double InitAVAirVol { get; set; }

        [Category("Air Valve")]
        [DisplayName("Pipe Minor Loss")]
        [Description("Minor loss coefficient of the connecting pipes.")]
        public double Minorloss { get; set; }

        [Category("Air Valve")]
        [DisplayName("Expansion Constant")]
        [Description("Gas expansion constant.")]
        public double ExpansionConstant { get; set; } = 1.2;
    }

    /// <summary>
    /// Uses the same "Air Valve" category name as AirValve, so both appear under one grid heading.
    /// It adds the switching fields to the AirValve set.
    /// </summary>
    public class AirValve3Stage
    {
        [Category("Air Valve")]
        [DisplayName("Junction ID")]
        [Browsable(false)]
        public string AssetID { get; set; }

        [Category("Air Valve")]
        [DisplayName("Inlet Pipe Diameter")]
        [Description("Inlet pipe diameter (in or mm).")]
        public double InletDiameter { get; set; }

        [Category("Air Valve")]
        [DisplayName("Outlet Pipe Diameter")]
        [Description("Outlet pipe diameter (in or mm).")]
        public double OutletDiameter { get; set; }

        [Category("Air Valve")]
        [DisplayName("Init. Air Volume")]
        [Description("Initial air volume (ft3 or m3).")]
        public double InitAVAirVol { get; set; }

        [Category("Air Valve")]
        [DisplayName("Pipe Minor Loss")]
        [Description("Minor loss coefficient of the connecting pipes.")]
        public double Minorloss { get; set; }

        /// <summary>
        /// Decides whether SwitchValue is read as an air volume or as a pressure, so changing this
        /// field without changing SwitchValue changes what that number means.
        /// </summary>
        [Category("Air Valve")]
        [DisplayName("Switching Type")]
        [Description("This setting determines if the switch value is a Volume or Pressure")]
        public SwitchType SwitchType { get; set; }

        /// <summary>
        /// Copied from SurgeTank.SwitchDelay, the same field that ESAV receives.
        /// </summary>
        [Category("Air Valve")]
        [DisplayName("Switching Delay Time")]
        [Description("The time for the air valve to activate (seconds).")]
        public double SwitchDelay { get; set; }

        [Category("Air Valve")]
        [DisplayName("2nd Outflow Diameter")]
        [Description("2nd outflow diameter (in or mm).")]
        public double SwitchOutletDiameter { get; set; }

        [Category("Air Valve")]
        [DisplayName("Switching Value")]
        [Description("The air volume or pressure at which the 2nd outflow pipe will be activated.")]
        public double SwitchValue { get; set; }

        [Category("Air Valve")]
        [DisplayName("Expansion Constant")]
        [Description("Gas expansion constant.")]
        public double ExpansionConstant { get; set; } = 1.2;
    }
    
    
    
}
