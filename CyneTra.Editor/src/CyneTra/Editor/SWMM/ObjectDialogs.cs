/*
 * Modal editors for SWMM input objects: a generic property-grid dialog, given a title by each
 * subclass, and a combo-box dialog for a culvert code. The caller calls Init before showing the
 * dialog, then reads m_bOK or m_bSave and m_pValue after it closes. The grid edits the object
 * passed to Init directly, with no copy.
 */
using System;
using System.Windows.Forms;

namespace CyneTra.Editor.SWMM;

/// <summary>
/// Dialog that edits one SWMM object in a property grid; OK keeps the edited object in m_pValue
/// and sets m_bOK (m_bSave too), Cancel leaves both unset.
/// </summary>
public class frmObjectDialog<T> : Form where T : class
{
    public T m_pValue = null;
    public bool m_bOK = false;
    public bool m_bSave = false;
    protected readonly PropertyGrid m_pGrid = new PropertyGrid { Dock = DockStyle.Fill };

    public frmObjectDialog(string sTitle)
    {
        Text = sTitle;
        Width = 420;
        Height = 480;
        StartPosition = FormStartPosition.CenterParent;
        Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
        Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        // Both flags are set in the Click handler; the button's DialogResult then closes the modal
        // form.
        btnOK.Click += (s, e) => { m_bOK = true; m_bSave = true; };
        // RightToLeft flow with Cancel added first puts Cancel at the far right and OK to its
        // left.
        FlowLayoutPanel pButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
        pButtons.Controls.Add(btnCancel);
        pButtons.Controls.Add(btnOK);
        // The panel is added after the grid, so it docks first and takes the bottom strip, and the
        // Fill grid gets the rest.
        Controls.Add(m_pGrid);
        Controls.Add(pButtons);
        AcceptButton = btnOK;
        CancelButton = btnCancel;
    }

    public bool Init(T pValue)
    {
        // A null object returns false and leaves the previous value and flags as they were.
        if (pValue == null) return false;
        m_pValue = pValue;
        // Resetting here keeps a reused dialog from reporting an earlier OK.
        m_bOK = m_bSave = false;
        m_pGrid.SelectedObject = pValue;
        return true;
    }
}

public class frmStorageShape : frmObjectDialog<StorageShape>
{
    public frmStorageShape() : base("Storage Shape") { }
}

public class frmSoilStorage : frmObjectDialog<SoilStorage>
{
    public frmSoilStorage() : base("Soil Storage") { }
}

public class frmGroundwater : frmObjectDialog<Groundwater>
{
    public frmGroundwater() : base("Groundwater Flow") { }
}

public class frmInletUsage : frmObjectDialog<InletUsage>
{
    public frmInletUsage() : base("Inlet") { }
}

public class frmInfiltration : frmObjectDialog<Infiltration>
{
    public frmInfiltration() : base("Infiltration") { }

    /// <summary>
    /// The infiltration object under its own name.
    /// </summary>
    public Infiltration m_pInfil => m_pValue;
}

/// <summary>Culvert inlet geometry code (1 to 57, blank for none).</summary>
public class frmCulvertCode : Form
{
    public string m_pValue = "";
    public bool m_bSave = false;
    private readonly ComboBox m_pCombo = new ComboBox { Dock = DockStyle.Top };

    public frmCulvertCode()
    {
        Text = "Culvert Code";
        Width = 300;
        Height = 120;
        StartPosition = FormStartPosition.CenterParent;
        // The blank first item stands for no code, so the list reads "", "1" to "57".
        m_pCombo.Items.Add("");
        for (int i = 1; i <= 57; i++) m_pCombo.Items.Add(i.ToString());
        Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        // The combo's default style allows typing, so the saved value is whatever text it holds,
        // trimmed.
        btnOK.Click += (s, e) => { m_pValue = m_pCombo.Text.Trim(); m_bSave = true; };
        Controls.Add(m_pCombo);
        Controls.Add(btnOK);
        AcceptButton = btnOK;
    }

    public bool Init(string sValue)
    {
        // Null becomes an empty string, which selects the blank item.
        m_pValue = sValue ?? "";
        m_pCombo.Text = m_pValue;
        return true;
    }
}
