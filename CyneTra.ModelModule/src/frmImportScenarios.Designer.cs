using System.Windows.Forms;

namespace CyneTra.ModelModule;

partial class frmImportScenarios
{
    private System.ComponentModel.IContainer components = null;

    private Panel panel1;
    private Panel panel2;
    private TreeView treeScenario;
    private GroupBox groupBox1;
    private TextBox txtInpFile;
    private Button btnBrowse;
    private Button btnImport;
    private TextBox txtDescription;
    private ToolStrip toolBar;
    private ToolStripDropDownButton btnFile;
    private ToolStripMenuItem mnuImportScenInfo;
    private Label lblOK;
    private Label lblError;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmImportScenarios));
        this.panel1 = new Panel();
        this.panel2 = new Panel();
        this.treeScenario = new TreeView();
        this.toolBar = new ToolStrip();
        this.btnFile = new ToolStripDropDownButton();
        this.mnuImportScenInfo = new ToolStripMenuItem();
        this.groupBox1 = new GroupBox();
        this.btnBrowse = new Button();
        this.txtInpFile = new TextBox();
        this.btnImport = new Button();
        this.txtDescription = new TextBox();
        this.lblOK = new Label();
        this.lblError = new Label();
        this.panel1.SuspendLayout();
        this.panel2.SuspendLayout();
        this.toolBar.SuspendLayout();
        this.groupBox1.SuspendLayout();
        this.SuspendLayout();
        // 
        // panel1
        // 
        this.panel1.Controls.Add(this.panel2);
        this.panel1.Dock = DockStyle.Left;
        this.panel1.Location = new System.Drawing.Point(10, 0);
        this.panel1.Margin = new Padding(3, 4, 3, 4);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(328, 334);
        this.panel1.TabIndex = 21;
        // 
        // panel2
        // 
        this.panel2.Controls.Add(this.treeScenario);
        this.panel2.Controls.Add(this.toolBar);
        this.panel2.Dock = DockStyle.Fill;
        this.panel2.Location = new System.Drawing.Point(0, 0);
        this.panel2.Margin = new Padding(3, 4, 3, 4);
        this.panel2.Name = "panel2";
        this.panel2.Padding = new Padding(10, 6, 10, 0);
        this.panel2.Size = new System.Drawing.Size(328, 334);
        this.panel2.TabIndex = 5;
        // 
        // treeScenario
        // 
        this.treeScenario.Dock = DockStyle.Fill;
        this.treeScenario.HideSelection = false;
        this.treeScenario.Location = new System.Drawing.Point(10, 33);
        this.treeScenario.Margin = new Padding(3, 4, 3, 4);
        this.treeScenario.Name = "treeScenario";
        this.treeScenario.Size = new System.Drawing.Size(308, 301);
        this.treeScenario.TabIndex = 0;
        this.treeScenario.AfterSelect += new TreeViewEventHandler(this.treeScenario_AfterSelect);
        this.treeScenario.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.treeScenario_NodeMouseDoubleClick);
        // 
        // toolBar
        // 
        this.toolBar.ImageScalingSize = new System.Drawing.Size(20, 20);
        this.toolBar.Items.AddRange(new ToolStripItem[] { this.btnFile });
        this.toolBar.Location = new System.Drawing.Point(10, 6);
        this.toolBar.Name = "toolBar";
        this.toolBar.Size = new System.Drawing.Size(308, 27);
        this.toolBar.TabIndex = 11;
        this.toolBar.Text = "File";
        // 
        // btnFile
        // 
        this.btnFile.DisplayStyle = ToolStripItemDisplayStyle.Text;
        this.btnFile.DropDownItems.AddRange(new ToolStripItem[] { this.mnuImportScenInfo });
        this.btnFile.Image = (System.Drawing.Image)resources.GetObject("btnFile.Image");
        this.btnFile.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.btnFile.Name = "btnFile";
        this.btnFile.Size = new System.Drawing.Size(46, 24);
        this.btnFile.Text = "File";
        // 
        // mnuImportScenInfo
        // 
        this.mnuImportScenInfo.Name = "mnuImportScenInfo";
        this.mnuImportScenInfo.Size = new System.Drawing.Size(293, 26);
        this.mnuImportScenInfo.Text = "Import Scenario Information ...";
        this.mnuImportScenInfo.Click += new System.EventHandler(this.mnuImportScenInfo_Click);
        // 
        // groupBox1
        // 
        this.groupBox1.Controls.Add(this.btnBrowse);
        this.groupBox1.Controls.Add(this.txtInpFile);
        this.groupBox1.Location = new System.Drawing.Point(350, 87);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(509, 98);
        this.groupBox1.TabIndex = 22;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = "INP File Location";
        // 
        // btnBrowse
        // 
        this.btnBrowse.Image = (System.Drawing.Image)resources.GetObject("btnBrowse.Image");
        this.btnBrowse.Location = new System.Drawing.Point(466, 36);
        this.btnBrowse.Name = "btnBrowse";
        this.btnBrowse.Size = new System.Drawing.Size(37, 29);
        this.btnBrowse.TabIndex = 1;
        this.btnBrowse.UseVisualStyleBackColor = true;
        this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
        // 
        // txtInpFile
        // 
        this.txtInpFile.Location = new System.Drawing.Point(6, 37);
        this.txtInpFile.Name = "txtInpFile";
        this.txtInpFile.Size = new System.Drawing.Size(454, 27);
        this.txtInpFile.TabIndex = 0;
        // 
        // btnImport
        // 
        this.btnImport.Location = new System.Drawing.Point(753, 302);
        this.btnImport.Name = "btnImport";
        this.btnImport.Size = new System.Drawing.Size(94, 29);
        this.btnImport.TabIndex = 23;
        this.btnImport.Text = "Import";
        this.btnImport.UseVisualStyleBackColor = true;
        this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
        // 
        // txtDescription
        // 
        this.txtDescription.Location = new System.Drawing.Point(350, 6);
        this.txtDescription.Multiline = true;
        this.txtDescription.Name = "txtDescription";
        this.txtDescription.ReadOnly = true;
        this.txtDescription.Size = new System.Drawing.Size(509, 75);
        this.txtDescription.TabIndex = 70;
        this.txtDescription.Text = "Please select an INP file for each scenario, then click Import to import the scenarios.";
        // 
        // lblOK
        // 
        this.lblOK.AutoSize = true;
        this.lblOK.ForeColor = System.Drawing.Color.LimeGreen;
        this.lblOK.Location = new System.Drawing.Point(356, 306);
        this.lblOK.Name = "lblOK";
        this.lblOK.Size = new System.Drawing.Size(29, 20);
        this.lblOK.TabIndex = 85;
        this.lblOK.Text = "OK";
        this.lblOK.Visible = false;
        // 
        // lblError
        // 
        this.lblError.AutoSize = true;
        this.lblError.ForeColor = System.Drawing.Color.Red;
        this.lblError.Location = new System.Drawing.Point(359, 306);
        this.lblError.Name = "lblError";
        this.lblError.Size = new System.Drawing.Size(41, 20);
        this.lblError.TabIndex = 86;
        this.lblError.Text = "Error";
        this.lblError.Visible = false;
        // 
        // frmImportScenarios
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(874, 346);
        this.Controls.Add(this.lblOK);
        this.Controls.Add(this.lblError);
        this.Controls.Add(this.txtDescription);
        this.Controls.Add(this.btnImport);
        this.Controls.Add(this.groupBox1);
        this.Controls.Add(this.panel1);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        this.Margin = new Padding(3, 4, 3, 4);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "frmImportScenarios";
        this.Padding = new Padding(10, 0, 10, 12);
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Import Multiple Scenarios";
        this.FormClosing += new FormClosingEventHandler(this.frmScenarioDesigner_FormClosing);
        this.panel1.ResumeLayout(false);
        this.panel2.ResumeLayout(false);
        this.panel2.PerformLayout();
        this.toolBar.ResumeLayout(false);
        this.toolBar.PerformLayout();
        this.groupBox1.ResumeLayout(false);
        this.groupBox1.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
