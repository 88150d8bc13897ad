/*
 * Supplies the property-grid editor for a subcatchment's groundwater settings. The `Editor`
 * attribute on `Groundwater` routes editing to `GroundwaterEditor`, which opens a modal
 * `frmGroundwater` dialog on a JSON deep copy of the current value. The copy is returned only when
 * the dialog reports OK, so a cancelled dialog leaves the original object untouched.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace CyneTra.Editor.SWMM
{
    /// <summary>
    /// Property-grid editor that swaps a `Groundwater` value for the dialog's result instead of
    /// changing the original in place.
    /// </summary>
    public class GroundwaterEditor : UITypeEditor
    {
        /// <summary>
        /// Modal style makes the property grid show an ellipsis button that calls `EditValue`.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Returns the dialog's object after OK, and otherwise the incoming value; if `value` is
        /// not a `Groundwater`, `pValue` starts as null and null is returned unless OK is pressed.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService svc =
                provider.GetService(
                typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;


            Groundwater pValue = value as Groundwater;

            // Without an editor service no dialog can be shown, so the value passes through
            // unchanged.
            if (svc != null)
            {
                using (frmGroundwater frm = new())
                {
                    Groundwater pWork = null;
                    // A serialize-then-deserialize round trip gives the dialog a separate copy, so
                    // edits made before Cancel never reach the object the grid holds.
                    if (pValue != null)
                        pWork = Newtonsoft.Json.JsonConvert.DeserializeObject<Groundwater>(Newtonsoft.Json.JsonConvert.SerializeObject(pValue));

                    // Covers a null incoming value, or a deserialization that yields null, by
                    // starting from a default-constructed record.
                    if (pWork == null)
                    {

                        pWork = new Groundwater();
                    }

                    // The dialog is shown only when `Init` accepts the working copy.
                    if (frm.Init(pWork))
                    {
                        svc.ShowDialog(frm);

                        if (frm.m_bOK == true)
                        {
                            pValue = frm.m_pValue;
                        }
                    }
                }

            }

            return pValue;
        }
    }

    /// <summary>
    /// Links every `Groundwater`-typed property shown in a `PropertyGrid` to `GroundwaterEditor`.
    /// </summary>
    [Editor(typeof(GroundwaterEditor), typeof(UITypeEditor))]
    public class Groundwater
    {
        /// <summary>
        /// The grid sorts categories by name; "(" sorts before digits, so the ID group appears
        /// above "1: Parameters" and "2: Custom Equation".
        /// </summary>
        [Category("(ID)")]
        [DisplayName("Aquifer Name")]
        [Description("ID of groundwater aquifer underneath the subcatchment.")]
        public string Aquifer
        {
            get;
            set;
        }

        [Category("(ID)")]
        [DisplayName("Receiving Node")]
        [Description("ID of a node in the conveyance system exchanging groundwater with the aquifer.")]
        public string Node
        {
            get;
            set;
        }

        /// <summary>
        /// The elevation properties below (`Esurf`, `Dsw`, `Egwt`, `Ebot`, `Egw`) are in feet or
        /// metres according to their descriptions, and `Umc` is a volumetric fraction.
        /// </summary>
        [Category("1: Parameters")]
        [DisplayName("Surface Elevation")]
        [Description("Surface elevation of the subcatchment (ft or m).")]
        public double Esurf
        {
            get;
            set;
        }

        [Category("1: Parameters")]
        [DisplayName("A1 Coefficient")]
        [Description("Groundwater flow coefficient.")]
        public double A1
        {
            get;
            set;
        }

        [Category("1: Parameters")]
        [DisplayName("B1 Exponent")]
        [Description("Groundwater flow exponent.")]
        public double B1
        {
            get;
            set;
        }

        [Category("1: Parameters")]
        [DisplayName("A2 Coefficient")]
        [Description("Surface water flow coefficient.")]
        public double A2
        {
            get;
            set;
        }

        [Category("1: Parameters")]
        [DisplayName("B2 Exponent")]
        [Description("Surface water flow exponent.")]
        public double B2
        {
            get;
            set;
        }

        [Category("1: Parameters")]
        [DisplayName("A3 Coefficient")]
        [Description("Surface water – groundwater interaction coefficient.")]
        public double A3
        {
            get;
            set;
        }

        [Category("1: Parameters")]
        [DisplayName("Surface Water Depth")]
        [Description("Fixed depth of surface water at the receiving node (ft or m).")]
        public double Dsw
        {
            get;
            set;
        }

        [Category("1: Parameters")]
        [DisplayName("Threshold Water Table Elev.")]
        [Description("Threshold groundwater table elevation which must be reached before any flow occurs (ft or m).")]
        public double Egwt
        {
            get;
            set;
        }

        [Category("1: Parameters")]
        [DisplayName("Aquifer Bottom Elev.")]
        [Description("Elevation of the bottom of the aquifer (ft or m).")]
        public double Ebot
        {
            get;
            set;
        }

        [Category("1: Parameters")]
        [DisplayName("Init. Water Table Elev.")]
        [Description("Groundwater table elevation at the start of the simulation (ft or m).")]
        public double Egw
        {
            get;
            set;
        }

        [Category("1: Parameters")]
        [DisplayName("Unsaturated Zone Moisture")]
        [Description("Unsaturated zone moisture content at start of simulation (volumetric fraction).")]
        public double Umc
        {
            get;
            set;
        }

        /// <summary>
        /// Custom equations are stored as free text; nothing in this class parses or checks them.
        /// </summary>
        [Category("2: Custom Equation")]
        [DisplayName("Custom Lateral Flow Equation")]
        [Description("Custom defined lateral flow equation.")]
        public string LatExpr
        {
            get;
            set;
        }

        [Category("2: Custom Equation")]
        [DisplayName("Custom Deep Flow Equation")]
        [Description("Custom defined deep flow equation.")]
        public string DeepExpr
        {
            get;
            set;
        }

        /// <summary>
        /// The grid shows this text as the collapsed cell value, so any assigned `Groundwater`
        /// reads "Yes" whatever its contents.
        /// </summary>
        public override string ToString()
        {
            return "Yes";
        }
    }
}
