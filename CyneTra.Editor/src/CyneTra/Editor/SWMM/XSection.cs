/*
 * Holds a conduit's cross section and shows it by its shape caption. XSectionEditor lets the
 * property grid edit it in a modal frmXSection dialog that works on a JSON copy, and the grid's
 * value changes only when the dialog reports OK.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM;

/// <summary>
/// Cross section of a conduit: the shape, its geometry values G1..G4 (G1 the full height), the
/// number of barrels, the culvert code and the curve, street or transect the shape names.
/// </summary>
[Editor(typeof(XSectionEditor), typeof(UITypeEditor))]
public class XSection
{
    /// <summary>
    /// Indexed by the numeric shape value: the 29 captions cover values 0 to 28, so index 0
    /// (CIRCULAR) gives "Circular".
    /// </summary>
    private static readonly string[] m_pShapeCaptions =
    {
        "Circular", "Filled Circular", "Closed Rectangular", "Rectangular", "Trapezoidal", "Triangular",
        "Parabolic", "Power", "Rectangular Triangular", "Rectangular Round", "Modified Baskethandle",
        "Horizontal Elliptical", "Vertical Elliptical", "Arch", "Egg", "Horseshoe", "Gothic", "Catenary",
        "Semi-Elliptical", "Baskethandle", "Semi-Circular", "Force Main", "Irregular", "Street", "Custom",
        "Dummy", "Cunette", "Oval", "Sprung Arch"
    };

    public XsectType Shape { get; set; } = XsectType.CIRCULAR;
    public double G1 { get; set; }
    public double G2 { get; set; }
    public double G3 { get; set; }
    public double G4 { get; set; }
    public int Barrels { get; set; } = 1;
    public string Culvert { get; set; } = "";
    public string Curve { get; set; } = "";
    public string Street { get; set; } = "";
    public string Tsect { get; set; } = "";

    public static string GetShapeCaption(XsectType nShape)
    {
        // Aliases share their numbered member's value, so Tsect (22) also gives "Irregular". A
        // value outside the table falls back to the enum's own name.
        int i = (int)nShape;
        return i >= 0 && i < m_pShapeCaptions.Length ? m_pShapeCaptions[i] : nShape.ToString();
    }

    public override string ToString()
    {
        return GetShapeCaption(Shape);
    }
}

/// <summary>Shows frmXSection on a JSON copy of the cross section; the value changes on OK.</summary>
public class XSectionEditor : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        var service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
        XSection val = value as XSection;
        // Without the editor service, no dialog opens and the value comes back unchanged.
        if (service == null) return val;
        // A null value starts from a default XSection. Otherwise the dialog edits a copy, so
        // cancelling leaves the original untouched.
        XSection copy = val == null ? new XSection() : JsonConvert.DeserializeObject<XSection>(JsonConvert.SerializeObject(val));
        using (frmXSection dialogBox = new frmXSection())
        {
            if (dialogBox.Init(copy))
            {
                service.ShowDialog(dialogBox);
                // The result is the dialog's m_pValue, taken only when it reports OK.
                if (dialogBox.m_bOK) val = dialogBox.m_pValue;
            }
        }
        return val;
    }
}
