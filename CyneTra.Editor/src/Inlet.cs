/*
 * Holds storm-drain inlet data. Inlet describes an inlet's design, and GetGrateText turns a grate
 * enum value into its text form. InletUsage places a number of such inlets at a receiving node,
 * with clogging, a flow cap and local depression values. InletUsageEditor edits an InletUsage in a
 * modal frmInletUsage that works on a JSON copy, and it keeps the form's value only when the form
 * flags OK.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM
{
    public class Inlet
    {
        public string AssetId { get; set; }

        public InletType Type { get; set; }

        public double Length { get; set; }

        public double CurbLength { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public GrateType GrateType { get; set; }

        public double Aopen { get; set; }

        public double Vsplash { get; set; }

        public ThroatAngle Throat { get; set; }

        public string Curve { get; set; }

        /// <summary>
        /// The enum names differ from the text: for the bar grates the last underscore becomes a
        /// hyphen, so P_BAR_50X100 gives "P_BAR-50X100", while CURVED_VANE, RETICULINE and GENERIC
        /// keep their names. Any other value returns the empty string.
        /// </summary>
        public static string GetGrateText(GrateType nType) 
        { 
            switch (nType) 
            {
                case GrateType.P_BAR_50:
                    return "P_BAR-50";
                case GrateType.P_BAR_50X100:
                    return "P_BAR-50X100";
                case GrateType.P_BAR_30:
                    return "P_BAR-30";
                case GrateType.CURVED_VANE:
                    return "CURVED_VANE";
                case GrateType.TILT_BAR_45:
                    return "TILT_BAR-45";
                case GrateType.TILT_BAR_30:
                    return "TILT_BAR-30";
                case GrateType.RETICULINE:
                    return "RETICULINE";
                case GrateType.GENERIC:
                    return "GENERIC";
            }

            return "";
        }
    }

    public class InletUsageEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            var iu = value as InletUsage;
            if (service != null)
            {
                using (var frm = new frmInletUsage())
                {
                    InletUsage inlet = null;
                    // The round trip gives the form its own copy, so a cancelled edit leaves the
                    // grid's object as it was; a null start gets a new InletUsage instead.
                    if (iu != null) inlet = JsonConvert.DeserializeObject<InletUsage>(JsonConvert.SerializeObject(iu));
                    if (inlet == null)
                    {
                        inlet = new InletUsage();
                    }

                    if (frm.Init(inlet))
                    {
                        // The dialog's result is ignored; acceptance is read from the form's m_bOK
                        // flag instead.
                        service.ShowDialog(frm);
                        if (frm.m_bOK)
                        {
                            iu = frm.m_pValue;
                        }
                    }
                }
            }
            return iu;
        }
    }

    [Editor(typeof(InletUsageEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class InletUsage
    {
        [Category("(ID)")]
        [DisplayName("Inlet ID")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string Inlet { get; set; }

        /// <summary>
        /// Editing of the receiving node is handed to JunctionPicker.
        /// </summary>
        [Category("(ID)")]
        [DisplayName("Receiving Node ID")]
        [Editor(typeof(JunctionPicker), typeof(UITypeEditor))]
        public string Node { get; set; }

        [Category("Parameters")]
        [DisplayName("Number of Inlets")]
        public int Number { get; set; }

        /// <summary>
        /// Clogged is a percentage, per its display name.
        /// </summary>
        [Category("Parameters")]
        [DisplayName("% Clogged")]
        public double Clogged { get; set; }

        [Category("Parameters")]
        [DisplayName("Max Flow")]
        public double Qmax { get; set; }

        [Category("Parameters")]
        [DisplayName("Depression Height")]
        public double aLocal { get; set; }

        [Category("Parameters")]
        [DisplayName("Depression Width")]
        public double wLocal { get; set; }

        [Category("Parameters")]
        [DisplayName("Inlet Placement")]
        public InletPlacement Placement { get; set; }

        /// <summary>
        /// Always returns "Yes", so the grid cell reads "Yes" even when no inlet ID is set.
        /// </summary>
        public override string ToString()
        {            
            return "Yes";
        }        
    }
}
