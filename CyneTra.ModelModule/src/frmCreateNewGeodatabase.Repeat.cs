/*
 * A WinForms dialog that lets the user choose the spatial reference for a new geodatabase: the map
 * given to Init, one picked in a coordinate system dialog, or undefined. Each radio change runs
 * SetSpatialRefControls, which enables the picker button only for the import option and writes the
 * chosen reference's name, Wkid and unit into the rich text box. Init stores the map and checks
 * Active Map. Create turns the option into a reference with GetSpatialRef and passes it, with the
 * map, to ModelModule.CreateNewDatabaseAsync.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using System;
using System.Drawing;
using System.Windows.Forms;
namespace CyneTra.ModelModule;

internal class frmCreateNewGeodatabase : Form
{
    public frmCreateNewGeodatabase()
    {
        InitializeComponent();
    }

    public bool Init(Map pMap)
    {
        // The map is stored even when null, but then Active Map is never checked. Checking it
        // raises optActiveMap_CheckedChanged, which fills the details box.
        m_pMap = pMap;
        if (m_pMap == null) return false;
        optActiveMap.Checked = true;
        txtSpatialRef.ReadOnly = true;
        return true;
    }

    private void btnSelect_Click(object sender, EventArgs e)
    {
        var formSpatRef = new CoordSysDialog();
        formSpatRef.ShowDialog();
        // ShowDialog's result is not checked, so the picker's SpatialReference replaces any
        // earlier pick however the picker was closed.
        m_pSpatialRef = formSpatRef.SpatialReference;
        // Update the dialog
        SetSpatialRefControls();
    }

    private void SetSpatialRefControls()
    {
        btnSelect.Enabled = optImport.Checked;
        if (optActiveMap.Checked)
        {
            if (m_pMap == null)
            {
                SetSpatilRefDetails(null);
            }
            else
            {
                SetSpatilRefDetails(m_pMap.SpatialReference);
            }
        }
        else if (optImport.Checked)
        {
            SetSpatilRefDetails(m_pSpatialRef);
        }
        else
        {
            SetSpatilRefDetails(null);
        }
    }

    private void SetSpatilRefDetails(SpatialReference pSpatRef)
    {
        // The box is cleared first so the appended text starts empty. Each SelectionFont set
        // before AppendText styles the text appended next: bold labels such as "Wkid: " alternate
        // with regular values.
        txtSpatialRef.Text = "";
        if (pSpatRef == null)
        {
            txtSpatialRef.Text = "Undefined Coordinate System";
        }
        else
        {
            txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Bold);
            txtSpatialRef.AppendText("Coordinate System Name: ");
            txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Regular);
            txtSpatialRef.AppendText(pSpatRef.Name ?? "");
            txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Bold);
            txtSpatialRef.AppendText(Environment.NewLine + "Wkid: ");
            txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Regular);
            txtSpatialRef.AppendText(pSpatRef.Wkid.ToString());
            txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Bold);
            txtSpatialRef.AppendText(Environment.NewLine + "Unit: ");
            txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Regular);
            txtSpatialRef.AppendText(pSpatRef.Unit?.ToString() ?? "");
        }
    }

    /// <summary>
    /// Switching options raises CheckedChanged on both the unchecked and the checked radio.
    /// SetSpatialRefControls only reads the current state, so running it twice gives the same
    /// result.
    /// </summary>
    private void optActiveMap_CheckedChanged(object sender, EventArgs e)
    {
        SetSpatialRefControls();
    }

    private void optImport_CheckedChanged(object sender, EventArgs e)
    {
        SetSpatialRefControls();
    }

    private void optUndefined_CheckedChanged(object sender, EventArgs e)
    {
        SetSpatialRefControls();
    }

    /// <summary>
    /// Returns null when Import is chosen but no reference has been picked. It also returns null if
    /// the map's own SpatialReference is null.
    /// </summary>
    private SpatialReference GetSpatialRef()
    {
        // Determine which coordinate system to use based on the option.
        if (optActiveMap.Checked)
        {
            // The map passed to Init, the same one shown in the details box.
            if (m_pMap == null)
                return SpatialReferenceBuilder
                    .CreateSpatialReference(0);
            return m_pMap.SpatialReference;
        }

        if (optImport.Checked)
        {
            //Import from file
            return m_pSpatialRef;
        }

        // Wkid 0 gives the 'Undefined Coordinate System'
        return SpatialReferenceBuilder.CreateSpatialReference(0);
    }

    /// <summary>
    ///     Create a new geodatabase with the spatial reference defined by the user selection.
    ///     Default is the spatial reference of the current selected MapView.
    /// </summary>
    private async void btnCreate_Click(object sender, EventArgs e)
    {
        var pSpatilRef = GetSpatialRef();
        if (pSpatilRef == null)
        {
            Application.ServiceModule.ShowMsg("Please specify a spatial reference to continue.", MessageCategory.ErrorOK);
            return;
        }
        // If creation does not report completion, the form stays open with the same selection so
        // the user can try again.
        var outputCompleted = await ModelModule.CreateNewDatabaseAsync(pSpatilRef, m_pMap, true, true);
        if (outputCompleted) Close();
    }


    #region Member Variables Area

    private Map m_pMap;
    /// <summary>
    /// Keeps the last picker result across option changes, so going back to Import shows it again.
    /// </summary>
    private SpatialReference m_pSpatialRef = null;

    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.RichTextBox txtSpatialRef;
    private System.Windows.Forms.Button btnSelect;
    private System.Windows.Forms.RadioButton optImport;
    private System.Windows.Forms.RadioButton optActiveMap;
    private System.Windows.Forms.RadioButton optUndefined;
    private System.Windows.Forms.Button btnCreate;
    private System.ComponentModel.IContainer components = null;

    #endregion

    #region Windows Form Designner Generated Code

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// The three radios share groupBox1, and WinForms makes radios in one container mutually
    /// exclusive.
    /// </summary>
    private void InitializeComponent()
    {
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.groupBox2 = new System.Windows.Forms.GroupBox();
        this.txtSpatialRef = new System.Windows.Forms.RichTextBox();
        this.btnSelect = new System.Windows.Forms.Button();
        this.optImport = new System.Windows.Forms.RadioButton();
        this.optActiveMap = new System.Windows.Forms.RadioButton();
        this.optUndefined = new System.Windows.Forms.RadioButton();
        this.btnCreate = new System.Windows.Forms.Button();
        this.groupBox1.SuspendLayout();
        this.groupBox2.SuspendLayout();
        this.SuspendLayout();
        // 
        // groupBox1
        // 
        this.groupBox1.Controls.Add(this.groupBox2);
        this.groupBox1.Controls.Add(this.btnSelect);
        this.groupBox1.Controls.Add(this.optImport);
        this.groupBox1.Controls.Add(this.optActiveMap);
        this.groupBox1.Controls.Add(this.optUndefined);
        this.groupBox1.Location = new System.Drawing.Point(5, 7);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(535, 357);
        this.groupBox1.TabIndex = 0;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = "Specify a Spatial Reference";
        // 
        // groupBox2
        // 
        this.groupBox2.Controls.Add(this.txtSpatialRef);
        this.groupBox2.Location = new System.Drawing.Point(10, 130);
        this.groupBox2.Name = "groupBox2";
        this.groupBox2.Size = new System.Drawing.Size(508, 214);
        this.groupBox2.TabIndex = 17;
        this.groupBox2.TabStop = false;
        this.groupBox2.Text = "Spatial reference information";
        // 
        // txtSpatialRef
        // 
        this.txtSpatialRef.Location = new System.Drawing.Point(7, 22);
        this.txtSpatialRef.Name = "txtSpatialRef";
        this.txtSpatialRef.Size = new System.Drawing.Size(486, 176);
        this.txtSpatialRef.TabIndex = 5;
        this.txtSpatialRef.Text = "";
        // 
        // btnSelect
        // 
        this.btnSelect.Location = new System.Drawing.Point(277, 55);
        this.btnSelect.Name = "btnSelect";
        this.btnSelect.Size = new System.Drawing.Size(39, 26);
        this.btnSelect.TabIndex = 16;
        this.btnSelect.Text = "...";
        this.btnSelect.UseVisualStyleBackColor = true;
        this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
        // 
        // optImport
        // 
        this.optImport.AutoSize = true;
        this.optImport.Location = new System.Drawing.Point(19, 58);
        this.optImport.Name = "optImport";
        this.optImport.Size = new System.Drawing.Size(180, 24);
        this.optImport.TabIndex = 15;
        this.optImport.TabStop = true;
        this.optImport.Text = "Select from ArcGIS Pro";
        this.optImport.UseVisualStyleBackColor = true;
        this.optImport.CheckedChanged += new System.EventHandler(this.optImport_CheckedChanged);
        // 
        // optActiveMap
        // 
        this.optActiveMap.AutoSize = true;
        this.optActiveMap.Location = new System.Drawing.Point(19, 26);
        this.optActiveMap.Name = "optActiveMap";
        this.optActiveMap.Size = new System.Drawing.Size(105, 24);
        this.optActiveMap.TabIndex = 14;
        this.optActiveMap.TabStop = true;
        this.optActiveMap.Text = "Active Map";
        this.optActiveMap.UseVisualStyleBackColor = true;
        this.optActiveMap.CheckedChanged += new System.EventHandler(this.optActiveMap_CheckedChanged);
        // 
        // optUndefined
        // 
        this.optUndefined.AutoSize = true;
        this.optUndefined.Location = new System.Drawing.Point(19, 93);
        this.optUndefined.Name = "optUndefined";
        this.optUndefined.Size = new System.Drawing.Size(99, 24);
        this.optUndefined.TabIndex = 13;
        this.optUndefined.TabStop = true;
        this.optUndefined.Text = "Undefined";
        this.optUndefined.UseVisualStyleBackColor = true;
        this.optUndefined.CheckedChanged += new System.EventHandler(this.optUndefined_CheckedChanged);
        // 
        // btnCreate
        // 
        this.btnCreate.Location = new System.Drawing.Point(429, 370);
        this.btnCreate.Name = "btnCreate";
        this.btnCreate.Size = new System.Drawing.Size(94, 29);
        this.btnCreate.TabIndex = 36;
        this.btnCreate.Text = "Create";
        this.btnCreate.UseVisualStyleBackColor = true;
        this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
        // 
        // frmCreateNewGeodatabase
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(548, 406);
        this.Controls.Add(this.btnCreate);
        this.Controls.Add(this.groupBox1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "frmCreateNewGeodatabase";
        this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Create New AquaTwin Geodatabase";
        this.groupBox1.ResumeLayout(false);
        this.groupBox1.PerformLayout();
        this.groupBox2.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    #endregion
}
