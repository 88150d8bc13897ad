/*
 * Edits infiltration settings through a property grid. Infiltration keeps one method choice and
 * five generic parameters, P1 to P5, whose meaning depends on that method. InfiltrationEditor
 * opens frmInfiltration on a JSON deep copy and swaps in the form's result only after OK.
 * GetObject projects the generic parameters into Horton, GreenAmpt or CurveNumber, whose display
 * names label each parameter for its method.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyneTra.Editor.SWMM
{
    public class InfiltrationEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Returns the incoming value unchanged unless the grid supplies an editor service, the
        /// form's Init succeeds and the dialog closes with OK.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            var infil = value as Infiltration;
            if (service != null)
            {
                using (var frm = new frmInfiltration())
                {
                    Infiltration infiltration = null;
                    // Serializing and then deserializing yields a separate copy, so edits made in
                    // the form and then cancelled never touch the object held by the grid.
                    if(infil!=null)
                        infiltration = JsonConvert.DeserializeObject<Infiltration>(JsonConvert.SerializeObject(infil));

                    // A null or non-Infiltration value starts the form on a fresh default: Horton
                    // with 3.0, 0.5, 4.0, 7.0 and 0.
                    if (infiltration == null)
                    {
                        infiltration = new Infiltration();                        
                    }

                    if (frm.Init(infiltration))
                    {
                        if (service.ShowDialog(frm) == DialogResult.OK)
                        {
                            // On OK the grid receives the form's m_pInfil object as the new value.
                            infil = frm.m_pInfil;
                        }
                    }
                }
            }
            return infil;
        }
    }

    [Editor(typeof(InfiltrationEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class Infiltration
    {
        InfiltrationType m_nInfilType = InfiltrationType.HORTON;
        public InfiltrationType InfilType
        {
            get => m_nInfilType;
            set { m_nInfilType = value;  }
        }

        /// <summary>
        /// Each display name lists every meaning of the slot in the order Horton, Green-Ampt, Curve
        /// Number; for example, P1 is the max infiltration rate, the suction head or the curve
        /// number.
        /// </summary>
        [DisplayName("P1: Max Infil. Rate/Suction Head/Curve Number")]
        public double P1 { get; set; } = 3.0;        
        [DisplayName("P2: Min. Infil. Rate/Conductivity")]
        public double P2 { get; set; } = 0.5;
        [DisplayName("P3: Decay Constant/Init. Deficit/Drying Time")]
        public double P3 { get; set; } = 4.0;

        /// <summary>
        /// GetObject copies P4 and P5 only in its Horton branch.
        /// </summary>
        [DisplayName("P4: Drying Time (HORTON)")]
        public double P4 { get; set; } = 7.0;

        [DisplayName("P5: Max. Volume (HORTON)")]
        public double P5 { get; set; } = 0;

        public override string ToString()
        {
            return InfilType.ToString();
        }

        /// <summary>
        /// Switches on the nType argument rather than on InfilType, so a caller can view the same
        /// values under another method, and the modified variants share the plain classes. Example:
        /// with the defaults and CURVE_NUMBER, the result is a CurveNumber with P1 3.0, P2 0.5 and
        /// P3 4.0, and P4 and P5 are dropped. Any other value returns null.
        /// </summary>
        public object GetObject(InfiltrationType nType)
        {
            switch (nType)
            {
                case InfiltrationType.HORTON:
                case InfiltrationType.MODIFIED_HORTON:
                    Horton hortion = new Horton();
                    hortion.P1 = P1;
                    hortion.P2 = P2;
                    hortion.P3 = P3;
                    hortion.P4 = P4;
                    hortion.P5 = P5;
                    return hortion;
                case InfiltrationType.GREEN_AMPT:
                case InfiltrationType.MODIFIED_GREEN_AMPT:
                    GreenAmpt ga = new GreenAmpt();
                    ga.P1 = P1;
                    ga.P2 = P2;
                    ga.P3 = P3;
                    return ga;
                case InfiltrationType.CURVE_NUMBER:
                    CurveNumber cn = new CurveNumber();
                    cn.P1 = P1;
                    cn.P2 = P2;
                    cn.P3 = P3;
                    return cn;
                default:
                    return null;
            }            
        }
    }


    public class Horton
    {
        [Category("Horton")]
        [DisplayName("Max Infil. Rate")]
        public double P1 { get; set; }

        [Category("Horton")]
        [DisplayName("Min. Infil. Rate")]
        public double P2 { get; set; }

        [Category("Horton")]
        [DisplayName("Decay Constant")]
        public double P3 { get; set; }

        [Category("Horton")]
        [DisplayName("Drying Time")]
        public double P4 { get; set; }

        [Category("Horton")]
        [DisplayName("Max. Volume")]
        public double P5 { get; set; }
    }

    public class GreenAmpt
    {
        [Category("Green-Ampt")]
        [DisplayName("Suction Head")]
        public double P1 { get; set; }

        [Category("Green-Ampt")]
        [DisplayName("Conductivity")]
        public double P2 { get; set; }

        [Category("Green-Ampt")]
        [DisplayName("Init. Deficit")]
        public double P3 { get; set; }
    }

    public class CurveNumber
    {
        [Category("Curve Number")]
        [DisplayName("Curve Number")]
        public double P1 { get; set; }

        [Category("Curve Number")]
        [DisplayName("Conductivity")]
        public double P2 { get; set; }

        [Category("Curve Number")]
        [DisplayName("Drying Time")]
        public double P3 { get; set; }
    }
}
