/*
 * Describes a subcatchment's groundwater link for editing in a property grid. It holds the aquifer
 * and receiving-node IDs, the coefficients, exponents and elevations of the flow equations, the
 * starting water table and moisture, and optional custom lateral and deep flow expressions. The
 * class carries no logic of its own: values are only set and read through its properties, and
 * editing of a property of this type is handed to GroundwaterEditor.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
    /// <summary>
    /// The Editor attribute makes the property grid hand editing of any Groundwater-typed property
    /// to GroundwaterEditor.
    /// </summary>
    [Editor(typeof(GroundwaterEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class Groundwater
    {
        /// <summary>
        /// Category names start with "(ID)", "1:" and "2:" so that the grid's alphabetical category
        /// sort shows the IDs first, then the parameters, then the custom equations.
        /// </summary>
        [Category("(ID)")]
        [DisplayName("Aquifer Name")]
        [Description("ID of groundwater aquifer underneath the subcatchment.")]
        public string Aquifer { get; set; }
        [Category("(ID)")]
        [DisplayName("Receiving Node")]
        [Description("ID of a node in the conveyance system exchanging groundwater with the aquifer.")]
        public string Node { get; set; }

        /// <summary>
        /// Esurf, Egwt, Ebot and Egw are elevations and Dsw is a depth, all in ft or m per their
        /// descriptions.
        /// </summary>
        [Category("1: Parameters")]
        [DisplayName("Surface Elevation")]
        [Description("Surface elevation of the subcatchment (ft or m).")]
        public double Esurf { get; set; }

        [Category("1: Parameters")]
        [DisplayName("A1 Coefficient")]
        [Description("Groundwater flow coefficient.")]
        public double A1 { get; set; }
        [Category("1: Parameters")]
        [DisplayName("B1 Exponent")]
        [Description("Groundwater flow exponent.")]
        public double B1 { get; set; }
        [Category("1: Parameters")]
        [DisplayName("A2 Coefficient")]
        [Description("Surface water flow coefficient.")]
        public double A2 { get; set; }
        [Category("1: Parameters")]
        [DisplayName("B2 Exponent")]
        [Description("Surface water flow exponent.")]
        public double B2 { get; set; }
        [Category("1: Parameters")]
        [DisplayName("A3 Coefficient")]
        [Description("Surface water – groundwater interaction coefficient.")]
        public double A3 { get; set; }
        [Category("1: Parameters")]
        [DisplayName("Surface Water Depth")]
        [Description("Fixed depth of surface water at the receiving node (ft or m).")]
        public double Dsw { get; set; }
        [Category("1: Parameters")]
        [DisplayName("Threshold Water Table Elev.")]
        [Description("Threshold groundwater table elevation which must be reached before any flow occurs (ft or m).")]
        public double Egwt { get; set; }
        [Category("1: Parameters")]
        [DisplayName("Aquifer Bottom Elev.")]
        [Description("Elevation of the bottom of the aquifer (ft or m).")]
        public double Ebot { get; set; }
        [Category("1: Parameters")]
        [DisplayName("Init. Water Table Elev.")]
        [Description("Groundwater table elevation at the start of the simulation (ft or m).")]
        public double Egw { get; set; }
        /// <summary>
        /// Umc is a volumetric fraction, so meaningful values lie between 0 and 1; it is stored
        /// exactly as given.
        /// </summary>
        [Category("1: Parameters")]
        [DisplayName("Unsaturated Zone Moisture")]
        [Description("Unsaturated zone moisture content at start of simulation (volumetric fraction).")]       
        public double Umc { get; set; }

        /// <summary>
        /// The custom expressions are kept as raw text, and this class does no parsing of them.
        /// </summary>
        [Category("2: Custom Equation")]
        [DisplayName("Custom Lateral Flow Equation")]
        [Description("Custom defined lateral flow equation.")]
        public string LatExpr { get; set; }

        [Category("2: Custom Equation")]
        [DisplayName("Custom Deep Flow Equation")]
        [Description("Custom defined deep flow equation.")]
        public string DeepExpr { get; set; }

        /// <summary>
        /// Always returns "Yes", so the grid cell for a Groundwater property reads "Yes" whatever
        /// fields are filled in.
        /// </summary>
        public override string ToString()
        {
            return "Yes";
        }
    }
}
