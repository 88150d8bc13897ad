/*
 * A Windows Forms dialog that checks a typed field name and, when every check passes, appends a
 * new field definition (name, alias, data type) to the TableInfo.Fields of the InfoTable given to
 * Init. Init must run before OK is pressed: it stores the table and the water flag and asset type
 * number, and fills the data-type list from the FieldDataType enum. OK runs SaveData, which tests
 * the name in a fixed order and shows one warning at the first failure. It then rejects names that
 * clash with existing fields or with public properties of an asset object from ModelWrapper.
 * Success sets m_bOK and closes the form; Cancel closes it without touching the table.
 */
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FieldInfo = CyneTra.Core.Info.FieldInfo;

namespace CyneTra.AssetModule.Utl
{
    internal class frmCreateNewField : Form
    {
        /// <summary>
        /// Receives the new field in SaveData; assigned by Init and not replaced by anything else
        /// here.
        /// </summary>
        private InfoTable m_pInfoTable;
        /// <summary>
        /// Together with m_nAssetType, passed unchanged to ModelWrapper.GetNewAssetObject to pick
        /// the object whose property names a new field may not reuse.
        /// </summary>
        private Boolean m_bIsWater = true;
        private Int32 m_nAssetType;
        /// <summary>
        /// Result flag for the caller: true only after SaveData added a field. Cancel or closing
        /// the window leaves it false.
        /// </summary>
        public Boolean m_bOK = false;

        private IContainer components = null;
        private Label label2;
        private Button button1;
        private Button okButton;
        private TextBox txtName;
        private TextBox txtAlias;
        private Label label3;
        private Label label1;
        private ComboBox cmbDataType;


        public frmCreateNewField()
        {
            InitializeComponent();
        }

        /// <summary>
        /// pInfoTable must not be null, because SaveData dereferences it.
        /// </summary>
        public Boolean Init(InfoTable pInfoTable, Boolean bIsWater, Int32 nAssetType)
        {
            m_pInfoTable = pInfoTable;
            m_bIsWater = bIsWater;
            m_nAssetType = nAssetType;
            // This is reset so a reused form does not report an earlier success.
            m_bOK = false;

            // Each helper as written returns true, so Init returns true.
            if (!InitControls()) return false;


            return ReadData();
        }

        private Boolean InitControls()
        {
            cmbDataType.Items.Clear();
            // The upper bound is DATA_TYPE_DATETIME + 1 so DATETIME is included. SaveData casts
            // SelectedIndex straight back to FieldDataType, so items must stay in enum order from
            // DATA_TYPE_TXT.
            for (int nIdx = (int)FieldDataType.DATA_TYPE_TXT; nIdx < (int)FieldDataType.DATA_TYPE_DATETIME + 1; nIdx++)
            {
                // Items hold enum member names as text, so the first item reads "DATA_TYPE_TXT".
                // SaveData maps the choice back by index, never by parsing this text.
                cmbDataType.Items.Add(((FieldDataType)nIdx).ToString());
            }
            // The list is DropDownList, so with index 0 preselected SelectedIndex is never -1 when
            // SaveData reads it.
            cmbDataType.SelectedIndex = 0;

            return true;
        }

        private Boolean ReadData()
        {
            return true;
        }

        private Boolean SaveData()
        {
            // Leading and trailing whitespace is dropped, so "  Pipe1 " is checked and stored as
            // "Pipe1". Inner spaces are left for the next check.
            String sName = txtName.Text.Trim();

            //检查
            if (String.IsNullOrEmpty(sName))
            {
                MessageBox.Show(this, "Field name be empty.", "Create New Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Only the plain space character is tested here. A tab inside the name passes this
            // test and is rejected later by the letter-or-digit check.
            if (sName.IndexOf(" ") >= 0)
            {
                MessageBox.Show(this, "Field name cannot have a space.", "Create New Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            //非法字符
            if (sName.IndexOf("\\") > 0 || sName.IndexOf("/") > 0 || sName.IndexOf(",") > 0 || sName.IndexOf("-") > 0)
            {
                MessageBox.Show(this, "Field name contains an invalid symbol.", "Create New Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // This relies on the empty check above; indexing the first character of an empty name
            // would throw.
            if (char.IsDigit(sName[0]))
            {
                // The checks run in order, so "9 a" gets the space message rather than this one,
                // and "9a" gets this one.
                MessageBox.Show(this, "Field name cannot begin with a number.", "Create New Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (sName.StartsWith("_"))
            {
                MessageBox.Show(this, "Field name cannot begin with an underscore.", "Create New Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // char.IsLetterOrDigit accepts any Unicode letter or digit, so non-ASCII letters pass
            // this check.
            if (!sName.All(c => char.IsLetterOrDigit(c) || c == '_'))
            {
                MessageBox.Show(this, "Field name contains an invalid character. Only letters, numbers, and underscores are allowed.", "Create New Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // 不期望的全局数据库关键词（如 OBJECTID、SHAPE）
            var reservedFieldNames = new string[] { "OBJECTID", "SHAPE", "FID", "ADD", "ALTER", "DROP", "SELECT", "WHERE", "FROM", "TABLE", "AND", "OR", "NOT" };
            // The match ignores case, so "select" is rejected like "SELECT".
            if (reservedFieldNames.Contains(sName.ToUpper()))
            {
                MessageBox.Show(this, "'" + sName + "' is a reserved database keyword. Please choose a different name.", "Create New Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // These are created before the remaining checks, so a table can keep an empty Fields
            // list even when no field is added.
            if (m_pInfoTable.TableInfo == null) m_pInfoTable.TableInfo = new TableInfo();
            if (m_pInfoTable.TableInfo.Fields == null)
                m_pInfoTable.TableInfo.Fields = new List<FieldInfo>();

            //重名
            if (m_pInfoTable.TableInfo.Fields.Any(p => p.Name.ToUpper() == sName.ToUpper()))
            {
                // Both sides are upper-cased, so "Depth" clashes with an existing "DEPTH".
                MessageBox.Show(this, "Field name '" + sName + "' has existed.", "Create New Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // 检查 AttributeObject 属性，检查与3个类型的资产字段是否重复
            Object pObject = ModelWrapper.GetNewAssetObject(m_bIsWater, m_nAssetType);

            // With no asset object, the clash check against built-in asset properties is skipped.
            if (pObject != null)
            {
                // GetProperties with no arguments returns the public properties of the runtime
                // type, inherited ones included. A name matching any of them is refused with the
                // same message as a duplicate field.
                IEnumerable<PropertyInfo> properties = pObject.GetType().GetProperties();
                if (properties.Any(p => p.Name.ToUpper() == sName.ToUpper()))
                {
                    MessageBox.Show(this, "Field name '" + sName + "' has existed.", "Create New Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            //数据
            FieldDataType nDataType = (FieldDataType)cmbDataType.SelectedIndex;
            // The alias is trimmed but not checked, so an empty alias is stored as an empty
            // string.
            string sAlias = txtAlias.Text.Trim();

            //添加
            m_pInfoTable.TableInfo.Fields.Add(new FieldInfo() { Name = sName, Alias = sAlias, DataType = nDataType });
            // The field is added only after every check has passed. A failed check adds nothing.
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                // OK sets no DialogResult, so callers read m_bOK. When a check fails, the dialog
                // stays open.
                m_bOK = true;
                this.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out three label and input rows above two bottom-right anchored buttons. Cancel
        /// carries DialogResult.Cancel, so clicking it closes the dialog without calling SaveData.
        /// The DropDownList style keeps the user from typing a data type that is not among the
        /// items.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new Label();
            this.button1 = new Button();
            this.okButton = new Button();
            this.txtName = new TextBox();
            this.txtAlias = new TextBox();
            this.label3 = new Label();
            this.label1 = new Label();
            this.cmbDataType = new ComboBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(15, 14);
            this.label2.Name = "label2";
            this.label2.Size = new Size(85, 20);
            this.label2.TabIndex = 36;
            this.label2.Text = "Field name:";
            // 
            // button1
            // 
            this.button1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Location = new Point(15, 140);
            this.button1.Margin = new Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new Size(100, 34);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.okButton.Location = new Point(261, 140);
            this.okButton.Margin = new Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "&OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // txtName
            // 
            this.txtName.Location = new Point(195, 10);
            this.txtName.Margin = new Padding(3, 4, 3, 4);
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(166, 27);
            this.txtName.TabIndex = 41;
            // 
            // txtAlias
            // 
            this.txtAlias.Location = new Point(195, 48);
            this.txtAlias.Margin = new Padding(3, 4, 3, 4);
            this.txtAlias.Name = "txtAlias";
            this.txtAlias.Size = new Size(166, 27);
            this.txtAlias.TabIndex = 44;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(15, 52);
            this.label3.Name = "label3";
            this.label3.Size = new Size(44, 20);
            this.label3.TabIndex = 43;
            this.label3.Text = "Alias:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(15, 85);
            this.label1.Name = "label1";
            this.label1.Size = new Size(77, 20);
            this.label1.TabIndex = 45;
            this.label1.Text = "Data type:";
            // 
            // cmbDataType
            // 
            this.cmbDataType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbDataType.FormattingEnabled = true;
            this.cmbDataType.Location = new Point(195, 82);
            this.cmbDataType.Name = "cmbDataType";
            this.cmbDataType.Size = new Size(166, 28);
            this.cmbDataType.TabIndex = 46;
            // 
            // frmCreateNewField
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(374, 193);
            this.Controls.Add(this.cmbDataType);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtAlias);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreateNewField";
            this.Padding = new Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Create New Field";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
