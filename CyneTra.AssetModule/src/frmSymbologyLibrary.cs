/*
 * A dialog for picking, viewing, editing and deleting saved symbology styles of one type. The
 * caller runs Init with the type and a name to preselect, then shows the form. Init fills the list
 * from the saved files, and selecting an entry loads that style's asset-type boxes and comment
 * through ReadData. Save, OK and double-click write the boxes back through SaveData, and OK and
 * double-click also close the form. m_nType, set in Init, is shared by every load, save and
 * delete. After the form closes, the public fields m_bOK and m_sName report the outcome.
 */
using System;
using System.Windows.Forms;
using CyneTra.Core.Info;
using CyneTra.Application;

namespace CyneTra.AssetModule {
    /// <summary>
    /// The form to manage saved symbologies
    /// </summary>
    public class frmSymbologyLibrary : Form {
        /// <summary>
        /// The style type set by Init. Every lookup, save and delete passes it, and SaveData
        /// branches on it, while ReadData branches on the stored record's own type.
        /// </summary>
        private SymbologyType m_nType;
        private Label label3;
        private TextBox txtComment;
        /// <summary>
        /// Holds the requested name after Init. OK and double-click replace it with the selected
        /// entry, but only after a successful save.
        /// </summary>
        public string m_sName;
        private GroupBox groupBox1;
        private CheckBox chkNodeType0;
        private CheckBox chkNodeType2;
        private CheckBox chkNodeType1;
        private CheckBox chkNodeType3;
        private CheckBox chkLinkType3;
        private CheckBox chkLinkType2;
        private CheckBox chkLinkType1;
        private CheckBox chkLinkType0;
        private CheckBox chkSubcatchment;
        private CheckBox chkLinkType4;
        private ListBox lstName;
        private GroupBox groupBox2;
        private ToolStrip toolStrip2;
        private ToolStripButton btnSave;
        private ToolStripButton btnDelete;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnOK;
        /// <summary>
        /// True only after OK or double-click saved successfully. Init resets it, so a form closed
        /// any other way reports false.
        /// </summary>
        public bool m_bOK = false;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Builds the controls only. The list contents and which boxes show come from Init.
        /// </summary>
        public frmSymbologyLibrary() {
            InitializeComponent();
        }
        /// <summary>
        /// Initialize form
        /// </summary>
        /// <param name="nType">Symbology type</param>
        /// <param name="sSymName">Selected symbology</param>
        /// <returns>Process result</returns>
        public bool Init(SymbologyType nType,string sSymName) {
			// Returns false before any field or control is touched, so the list and m_nType keep
			// whatever they held before.
			AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
			if (info == null)
				return false;
			m_nType = nType;
            m_sName = sSymName;
            m_bOK = false;

            // Clearing first lets Init run again on the same form without listing names twice.
            lstName.Items.Clear();
            // m_nType must be set before the list is filled. Setting SelectedIndex below raises
            // SelectedIndexChanged, and ReadData loads the style with m_nType.
            string []names= AssetService.GetInstance().GetSavedSymbologyFiles(m_nType);
            if (names != null && names.Length>0) 
            {
                foreach(string name in names) {
                    // Entries keep only the file name without its extension, so a path ending in
                    // "Flow.sym" lists as "Flow". This bare name is what later load, save and
                    // delete calls receive.
                    string sName = System.IO.Path.GetFileNameWithoutExtension(name);
                    if (String.IsNullOrEmpty(sName))
                        continue;
                    lstName.Items.Add(sName);
					// The match is exact and case-sensitive. If several names match, the last one
					// stays selected.
					if(sSymName == sName)
						lstName.SelectedIndex = lstName.Items.Count-1;
				}
            }
			// This runs after any selection above. It resets which boxes are visible, but keeps
			// the checked states and comment that ReadData loaded.
			chkNodeType0.Visible = false;
			chkNodeType1.Visible = false;
			chkNodeType2.Visible = false;
			chkNodeType3.Visible = false;
			chkLinkType0.Visible = false;
			chkLinkType1.Visible = false;
			chkLinkType2.Visible = false;
			chkLinkType3.Visible = false;
			chkLinkType4.Visible = false;
			chkSubcatchment.Visible = false;
			if (m_nType == SymbologyType.NODE)
			{
				chkNodeType0.Visible = true;
				chkNodeType1.Visible = true;
				chkNodeType2.Visible = true;
				// The designer texts are the non-water labels. Only water networks relabel the
				// first three boxes and hide the rest.
				if (info.IsWater() == false)
				{
					chkNodeType3.Visible = true;
				}
				else
				{
					chkNodeType0.Text = "Junction";
					chkNodeType1.Text = "Tank";
					chkNodeType2.Text = "Reservoir";
				}
			}
			else if (m_nType == SymbologyType.LINK)
			{
				chkLinkType0.Visible = true;
				chkLinkType1.Visible = true;
				chkLinkType2.Visible = true;
				if (info.IsWater() == false)
				{
					chkLinkType3.Visible = true;
					chkLinkType4.Visible = true;
				}
				else
				{
					chkLinkType0.Text = "Pipe";
					chkLinkType1.Text = "Pump";
					chkLinkType2.Text = "Valve";
				}
			}
			else
			{
				// Subcatchment styles have no asset-type choice, so the box is shown checked and
				// locked.
				chkSubcatchment.Visible = true;
				// Being checked and disabled, this box never feeds SaveData. For subcatchment
				// styles only the name and comment change.
				chkSubcatchment.Checked = true;
				chkSubcatchment.Enabled = false;
			}
			return true;
		}
        /// <summary>
        /// Loads a saved style into the boxes and comment. Returns false and leaves the controls as
        /// they are when there is no registry or no saved style.
        /// </summary>
        private bool ReadData(string sName) {
			AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
			if (info == null)
				return false;
			SymbologyInfo syminfo = AssetService.GetInstance().GetSavedSymbologyInfo(m_nType, sName);
            if (syminfo == null)
                return false;

			// Hiding every box first means that a record whose stored type differs from m_nType
			// still shows only the boxes for its own type.
			chkNodeType0.Visible = false;
			chkNodeType1.Visible = false;
			chkNodeType2.Visible = false;
			chkNodeType3.Visible = false;
			chkLinkType0.Visible = false;
			chkLinkType1.Visible = false;
			chkLinkType2.Visible = false;
			chkLinkType3.Visible = false;
			chkLinkType4.Visible = false;
			chkSubcatchment.Visible = false;
			// This branches on the stored style's own type, not on m_nType.
			if (syminfo.SymbologyType == SymbologyType.NODE)
			{
				chkNodeType0.Visible = true;
				chkNodeType1.Visible = true;
				chkNodeType2.Visible = true;
				if (info.IsWater() == false)
				{
					chkNodeType3.Visible = true;
					// Non-water node boxes map straight to slots 0 to 3, matching SaveData.
					chkNodeType0.Checked = syminfo.ApplyAssetType[0];
					chkNodeType1.Checked = syminfo.ApplyAssetType[1];
					chkNodeType2.Checked = syminfo.ApplyAssetType[2];
					chkNodeType3.Checked = syminfo.ApplyAssetType[3];
				}
				else
				{
					chkNodeType0.Text = "Junction";
					chkNodeType1.Text = "Tank";
					chkNodeType2.Text = "Reservoir";
					// Slot 3 is not read for water nodes, so chkNodeType3 stays hidden and keeps
					// whatever checked state it had.
					chkNodeType0.Checked = syminfo.ApplyAssetType[0];
					chkNodeType1.Checked = syminfo.ApplyAssetType[1];
					chkNodeType2.Checked = syminfo.ApplyAssetType[2];
				}
			}
			else if (syminfo.SymbologyType == SymbologyType.LINK)
			{
				chkLinkType0.Visible = true;
				chkLinkType1.Visible = true;
				chkLinkType2.Visible = true;
				if (info.IsWater() == false)
				{
					chkLinkType3.Visible = true;
					chkLinkType4.Visible = true;
					// Non-water link boxes map to slots out of order: Conduit 8, Pump 4, Orifice
					// 5, Weir 6, Outlet 7. SaveData writes the same slots, so change both
					// together.
					chkLinkType0.Checked = syminfo.ApplyAssetType[8];
					chkLinkType1.Checked = syminfo.ApplyAssetType[4];
					chkLinkType2.Checked = syminfo.ApplyAssetType[5];
					chkLinkType3.Checked = syminfo.ApplyAssetType[6];
					chkLinkType4.Checked = syminfo.ApplyAssetType[7];
				}
				else
				{
					chkLinkType0.Text = "Pipe";
					chkLinkType1.Text = "Pump";
					chkLinkType2.Text = "Valve";
					// In a water network the link boxes use other slots: Pipe 5, Pump 3, Valve 4.
					chkLinkType0.Checked = syminfo.ApplyAssetType[5];
					chkLinkType1.Checked = syminfo.ApplyAssetType[3];
					chkLinkType2.Checked = syminfo.ApplyAssetType[4];
				}
			}
			else
			{
				// No slot is read here, so a subcatchment style shows just the locked box and its
				// comment.
				chkSubcatchment.Visible = true;
				chkSubcatchment.Checked = true;
				chkSubcatchment.Enabled = false;
			}
			txtComment.Text = syminfo.Comment;
			return true;
		}
		/// <summary>
		/// Writes the current boxes and comment to the named style. It starts from the stored
		/// record when there is one, so slots this form does not write keep their stored values.
		/// For example, a water node style never writes slot 3.
		/// </summary>
		private bool SaveData(string sName) {
			AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
			if (info == null)
				return false;
			SymbologyInfo syminfo = AssetService.GetInstance().GetSavedSymbologyInfo(m_nType, sName);
			if (syminfo == null)
				syminfo = new SymbologyInfo(m_nType);
			// This check runs before the record is changed. For example, "a/b" finds the slash at
			// index 1, so it shows a warning and returns false without saving.
			if (sName.IndexOf("\\") > 0 || sName.IndexOf("/") > 0 || sName.IndexOf(",") > 0) {
				MessageBox.Show(this, "Symbology name contains an invalid symbol.", "Saved Symbology", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			syminfo.Name = sName;
			syminfo.Comment = txtComment.Text;
			// This branches on m_nType, not on the record's stored type, so the slots written
			// follow the type the dialog was opened with.
			if (m_nType == SymbologyType.NODE)
			{
				if (info.IsWater() == false)
				{
					// Node boxes map straight to slots 0 to 3. Water networks use only 0 to 2.
					syminfo.ApplyAssetType[0] = chkNodeType0.Checked;
					syminfo.ApplyAssetType[1] = chkNodeType1.Checked;
					syminfo.ApplyAssetType[2] = chkNodeType2.Checked;
					syminfo.ApplyAssetType[3] = chkNodeType3.Checked;
				}
				else
				{
					syminfo.ApplyAssetType[0] = chkNodeType0.Checked;
					syminfo.ApplyAssetType[1] = chkNodeType1.Checked;
					syminfo.ApplyAssetType[2] = chkNodeType2.Checked;
				}

			}
			else if (m_nType == SymbologyType.LINK)
			{
				if (info.IsWater() == false)
				{
					// These are the same slots ReadData reads. For example, the Pump box writes
					// slot 4 here, but slot 3 in a water network.
					syminfo.ApplyAssetType[8] = chkLinkType0.Checked;
					syminfo.ApplyAssetType[4] = chkLinkType1.Checked;
					syminfo.ApplyAssetType[5] = chkLinkType2.Checked;
					syminfo.ApplyAssetType[6] = chkLinkType3.Checked;
					syminfo.ApplyAssetType[7] = chkLinkType4.Checked;
				}
				else
				{
					syminfo.ApplyAssetType[5] = chkLinkType0.Checked;
					syminfo.ApplyAssetType[3] = chkLinkType1.Checked;
					syminfo.ApplyAssetType[4] = chkLinkType2.Checked;
				}
			}
			else
			{
				// This branch writes no slot. It only reapplies the locked box, so the saved
				// record differs from the stored one only by name and comment.
				chkSubcatchment.Visible = true;
				chkSubcatchment.Checked = true;
				chkSubcatchment.Enabled = false;
			}
			// Returns the result of the save call, so callers close the dialog only when it
			// succeeded.
			return AssetService.GetInstance().Save2DModelInfoToDB(syminfo);
		}
        /// <summary>
        /// Choosing a style also saves its current settings first. m_bOK and m_sName change only
        /// after a successful save.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e) {
            // With nothing selected, the user gets a prompt and nothing is saved or closed.
            if (lstName.SelectedItem == null) {
                MessageBox.Show("Please select a symbology.");
                return;
			}
			string sName = lstName.SelectedItem.ToString();
            // A failed save, from a bad name, missing registry info or a false result from the
            // save call, leaves the form open with m_bOK still false.
            if (SaveData(sName)) {
                m_bOK = true;
                m_sName = sName;
                Close();
            }
        }

        /// <summary>
        /// This runs on user clicks and also on Init's programmatic selection. ReadData's result is
        /// ignored, so a missing record leaves the previous boxes and comment on screen.
        /// </summary>
        private void lstName_SelectedIndexChanged(object sender, EventArgs e) {
            if (lstName.SelectedItem == null)
                return;
            string sName = lstName.SelectedItem.ToString();
            ReadData(sName);
        }

        private void btnSave_Click(object sender, EventArgs e) {
            if (lstName.SelectedItem == null) {
                MessageBox.Show("Please select a symbology.");
                return;
            }
            string sName = lstName.SelectedItem.ToString();
            // Save keeps the form open and ignores the result. m_bOK and m_sName are left
            // unchanged.
            SaveData(sName);
        }

        private void btnDelete_Click(object sender, EventArgs e) {
            if (lstName.SelectedItem == null) {
                MessageBox.Show("Please select a symbology.");
                return;
            }
            string sName = lstName.SelectedItem.ToString();
            // Items come from file names with empty names skipped, so an empty name is not
            // expected here.
            if (String.IsNullOrEmpty(sName))
                return;
            // Deletion goes ahead only on an explicit Yes. Closing the box or choosing No returns
            // without change.
            DialogResult result = MessageBox.Show("Are you sure you want to delete symbology " + sName, "Symbology", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result != DialogResult.Yes)
                return;
            // The list entry is removed right after the delete call, without checking its outcome.
            AssetService.GetInstance().DeleteSavedSymbology(m_nType, sName);
            lstName.Items.Remove(lstName.SelectedItem);
        }

        private void lstName_DoubleClick(object sender, EventArgs e) {
            if (lstName.SelectedItem == null)
                return;
            string sName = lstName.SelectedItem.ToString();
            if (String.IsNullOrEmpty(sName))
                return;
            // Double-click does the same as OK: save, then report the name and close.
            if (SaveData(sName)) {
                m_bOK = true;
                m_sName = sName;
                Close();
            }
        }

        /// <summary>
        /// Releases the designer's component container before the base form's own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The node and link boxes share the same positions in the group box, for example (6, 26)
        /// and (97, 26). The layout therefore relies on Init and ReadData showing only one set at a
        /// time. This also wires the list's selection and double-click events and the three toolbar
        /// buttons to their handlers.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSymbologyLibrary));
            this.txtComment = new TextBox();
            this.label3 = new Label();
            this.groupBox1 = new GroupBox();
            this.chkLinkType4 = new CheckBox();
            this.chkSubcatchment = new CheckBox();
            this.chkLinkType3 = new CheckBox();
            this.chkLinkType2 = new CheckBox();
            this.chkLinkType1 = new CheckBox();
            this.chkLinkType0 = new CheckBox();
            this.chkNodeType3 = new CheckBox();
            this.chkNodeType2 = new CheckBox();
            this.chkNodeType1 = new CheckBox();
            this.chkNodeType0 = new CheckBox();
            this.lstName = new ListBox();
            this.groupBox2 = new GroupBox();
            this.toolStrip2 = new ToolStrip();
            this.btnSave = new ToolStripButton();
            this.btnDelete = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.btnOK = new ToolStripButton();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtComment
            // 
            this.txtComment.Location = new System.Drawing.Point(341, 43);
            this.txtComment.Margin = new Padding(3, 4, 3, 4);
            this.txtComment.Multiline = true;
            this.txtComment.Name = "txtComment";
            this.txtComment.Size = new System.Drawing.Size(238, 132);
            this.txtComment.TabIndex = 44;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(220, 46);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(83, 20);
            this.label3.TabIndex = 43;
            this.label3.Text = "Comments:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkLinkType4);
            this.groupBox1.Controls.Add(this.chkSubcatchment);
            this.groupBox1.Controls.Add(this.chkLinkType3);
            this.groupBox1.Controls.Add(this.chkLinkType2);
            this.groupBox1.Controls.Add(this.chkLinkType1);
            this.groupBox1.Controls.Add(this.chkLinkType0);
            this.groupBox1.Controls.Add(this.chkNodeType3);
            this.groupBox1.Controls.Add(this.chkNodeType2);
            this.groupBox1.Controls.Add(this.chkNodeType1);
            this.groupBox1.Controls.Add(this.chkNodeType0);
            this.groupBox1.Location = new System.Drawing.Point(223, 194);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(356, 80);
            this.groupBox1.TabIndex = 46;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Apply to";
            // 
            // chkLinkType4
            // 
            this.chkLinkType4.AutoSize = true;
            this.chkLinkType4.Location = new System.Drawing.Point(8, 56);
            this.chkLinkType4.Name = "chkLinkType4";
            this.chkLinkType4.Size = new System.Drawing.Size(72, 24);
            this.chkLinkType4.TabIndex = 9;
            this.chkLinkType4.Text = "Outlet";
            this.chkLinkType4.UseVisualStyleBackColor = true;
            // 
            // chkSubcatchment
            // 
            this.chkSubcatchment.AutoSize = true;
            this.chkSubcatchment.Location = new System.Drawing.Point(8, 26);
            this.chkSubcatchment.Name = "chkSubcatchment";
            this.chkSubcatchment.Size = new System.Drawing.Size(125, 24);
            this.chkSubcatchment.TabIndex = 8;
            this.chkSubcatchment.Text = "Subcatchment";
            this.chkSubcatchment.UseVisualStyleBackColor = true;
            // 
            // chkLinkType3
            // 
            this.chkLinkType3.AutoSize = true;
            this.chkLinkType3.Location = new System.Drawing.Point(264, 26);
            this.chkLinkType3.Name = "chkLinkType3";
            this.chkLinkType3.Size = new System.Drawing.Size(61, 24);
            this.chkLinkType3.TabIndex = 7;
            this.chkLinkType3.Text = "Weir";
            this.chkLinkType3.UseVisualStyleBackColor = true;
            // 
            // chkLinkType2
            // 
            this.chkLinkType2.AutoSize = true;
            this.chkLinkType2.Location = new System.Drawing.Point(179, 26);
            this.chkLinkType2.Name = "chkLinkType2";
            this.chkLinkType2.Size = new System.Drawing.Size(75, 24);
            this.chkLinkType2.TabIndex = 6;
            this.chkLinkType2.Text = "Orifice";
            this.chkLinkType2.UseVisualStyleBackColor = true;
            // 
            // chkLinkType1
            // 
            this.chkLinkType1.AutoSize = true;
            this.chkLinkType1.Location = new System.Drawing.Point(97, 26);
            this.chkLinkType1.Name = "chkLinkType1";
            this.chkLinkType1.Size = new System.Drawing.Size(69, 24);
            this.chkLinkType1.TabIndex = 5;
            this.chkLinkType1.Text = "Pump";
            this.chkLinkType1.UseVisualStyleBackColor = true;
            // 
            // chkLinkType0
            // 
            this.chkLinkType0.AutoSize = true;
            this.chkLinkType0.Location = new System.Drawing.Point(6, 26);
            this.chkLinkType0.Name = "chkLinkType0";
            this.chkLinkType0.Size = new System.Drawing.Size(83, 24);
            this.chkLinkType0.TabIndex = 4;
            this.chkLinkType0.Text = "Conduit";
            this.chkLinkType0.UseVisualStyleBackColor = true;
            // 
            // chkNodeType3
            // 
            this.chkNodeType3.AutoSize = true;
            this.chkNodeType3.Location = new System.Drawing.Point(264, 26);
            this.chkNodeType3.Name = "chkNodeType3";
            this.chkNodeType3.Size = new System.Drawing.Size(83, 24);
            this.chkNodeType3.TabIndex = 3;
            this.chkNodeType3.Text = "Storage";
            this.chkNodeType3.UseVisualStyleBackColor = true;
            // 
            // chkNodeType2
            // 
            this.chkNodeType2.AutoSize = true;
            this.chkNodeType2.Location = new System.Drawing.Point(179, 26);
            this.chkNodeType2.Name = "chkNodeType2";
            this.chkNodeType2.Size = new System.Drawing.Size(79, 24);
            this.chkNodeType2.TabIndex = 2;
            this.chkNodeType2.Text = "Divider";
            this.chkNodeType2.UseVisualStyleBackColor = true;
            // 
            // chkNodeType1
            // 
            this.chkNodeType1.AutoSize = true;
            this.chkNodeType1.Location = new System.Drawing.Point(97, 26);
            this.chkNodeType1.Name = "chkNodeType1";
            this.chkNodeType1.Size = new System.Drawing.Size(76, 24);
            this.chkNodeType1.TabIndex = 1;
            this.chkNodeType1.Text = "Outfall";
            this.chkNodeType1.UseVisualStyleBackColor = true;
            // 
            // chkNodeType0
            // 
            this.chkNodeType0.AutoSize = true;
            this.chkNodeType0.Location = new System.Drawing.Point(6, 26);
            this.chkNodeType0.Name = "chkNodeType0";
            this.chkNodeType0.Size = new System.Drawing.Size(85, 24);
            this.chkNodeType0.TabIndex = 0;
            this.chkNodeType0.Text = "Junction";
            this.chkNodeType0.UseVisualStyleBackColor = true;
            // 
            // lstName
            // 
            this.lstName.FormattingEnabled = true;
            this.lstName.ItemHeight = 20;
            this.lstName.Location = new System.Drawing.Point(19, 26);
            this.lstName.Name = "lstName";
            this.lstName.Size = new System.Drawing.Size(156, 184);
            this.lstName.TabIndex = 47;
            this.lstName.SelectedIndexChanged += new EventHandler(this.lstName_SelectedIndexChanged);
            this.lstName.DoubleClick += new EventHandler(this.lstName_DoubleClick);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lstName);
            this.groupBox2.Location = new System.Drawing.Point(15, 49);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(191, 225);
            this.groupBox2.TabIndex = 48;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Symbology List";
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new ToolStripItem[] {
            this.btnSave,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnOK});
            this.toolStrip2.Location = new System.Drawing.Point(12, 14);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(587, 27);
            this.toolStrip2.TabIndex = 49;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnSave
            // 
            this.btnSave.Image = (System.Drawing.Image)resources.GetObject("btnSave.Image");
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(64, 24);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = (System.Drawing.Image)resources.GetObject("btnDelete.Image");
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOK
            // 
            this.btnOK.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnOK.Image = (System.Drawing.Image)resources.GetObject("btnOK.Image");
            this.btnOK.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(29, 24);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.okButton_Click);
            // 
            // frmSymbologyLibrary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(611, 291);
            this.Controls.Add(this.toolStrip2);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.txtComment);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSymbologyLibrary";
            this.Padding = new Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Symbology Library";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
