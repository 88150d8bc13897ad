/*
 * A dialog that edits the asset groups of a RULInfo: a group field picked from the active asset
 * layer's fields, and a grid bound directly to that RULInfo's AssetGroups list. InitAsync stores
 * the RULInfo, fills the field combo and binds the grid while change notification is off. After
 * that, combo edits, grid cell edits and the Load, Clear and Delete actions all write into the
 * shared RULInfo and raise DefinitionChanged. Load reads the chosen field's value list from the
 * layer and appends one group per new value. ReadSemanticState, SetSemanticValueAsync and
 * InvokeSemanticCommandAsync expose the same state and actions by string ids, and they throw
 * exceptions carrying ScoringInputDiagnostic details where the buttons would show message boxes.
 */
using DevExpress.XtraGrid.Views.Grid;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Common;

using CyneTra.AssetModule.Risk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using System.Windows.Forms;
using CyneTra.Core;

namespace CyneTra.AssetModule
{
    public class frmRULAssetGroup : Form
    {
        /// <summary>
        /// Raised after any user-editable RUL asset group definition value changes.
        /// </summary>
        public event EventHandler DefinitionChanged;

        public bool m_bImport = false;

        /// <summary>
        /// The definition being edited, held by reference, so grid edits change it directly. It is
        /// null until InitAsync runs, and most handlers below assume it has been set.
        /// </summary>
        private RULInfo m_pRULInfo;
        /// <summary>
        /// True only while InitAsync runs, so that filling the combo and binding the grid do not
        /// raise DefinitionChanged.
        /// </summary>
        private bool m_bSuppressChangeNotification;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnLoad;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripLabel lblGroupField;
        private System.Windows.Forms.ToolStripComboBox cmbPipeGroupField;

        public frmRULAssetGroup()
        {
            // The handlers are attached after InitializeComponent because the controls exist only
            // from then on.
            InitializeComponent();

            cmbPipeGroupField.TextChanged += FieldValueChanged;
            cmbPipeGroupField.SelectedIndexChanged += FieldValueChanged;
            gridView.CellValueChanged += (sender, args) => NotifyDefinitionChanged();
        }

        public async Task<bool> InitAsync(RULInfo pRULInfo)
        {
            m_bImport = false;
            m_pRULInfo = pRULInfo;

            // The flag is set before any control is touched, and the finally block clears it even
            // when InitControl fails or ReadDataAsync throws.
            m_bSuppressChangeNotification = true;
            try
            {
                if (!InitControl())
                    return false;

                return await ReadDataAsync();
            }
            finally
            {
                m_bSuppressChangeNotification = false;
            }       
        }

        /// <summary>
        /// Only checks that the asset service has an AssetRegInfo. Without one, InitAsync returns
        /// false before anything is bound.
        /// </summary>
        bool InitControl()
        {
            AssetRegInfo pInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null)
                return false;

            return true;
        }

        async Task<bool> ReadDataAsync()
        {
            // The combo must be refilled before the stored GroupFld can be selected in it.
            await ResetFieldsCombo();

            if (!string.IsNullOrEmpty(m_pRULInfo.GroupFld))
                WinControl.SelectComboItem(cmbPipeGroupField, m_pRULInfo.GroupFld);

            // Creating an empty list here gives the grid a non-null source, and gives Load and the
            // semantic setters a list to add to or search.
            if (m_pRULInfo.AssetGroups == null) m_pRULInfo.AssetGroups = new List<RULAssetGroup>();

            // The grid shows this same list instance, so the code that later adds, removes or
            // clears entries only has to call RefreshData.
            grid.DataSource = m_pRULInfo.AssetGroups;
            gridView.RefreshData();

            return true;
        }

        /// <summary>
        /// Copies the combo text into GroupFld and raises the event only on an ordinal difference.
        /// FieldValueChanged already copies the text on each change, so this often finds the two
        /// equal and raises nothing.
        /// </summary>
        bool SaveData()
        {
            string sText = cmbPipeGroupField.Text;
            bool changed = !string.Equals(m_pRULInfo.GroupFld, sText, StringComparison.Ordinal);

            m_pRULInfo.GroupFld = sText;
            if (changed)
                NotifyDefinitionChanged();

            return true;
        }

        private void FieldValueChanged(object sender, EventArgs e)
        {
            // Guards against combo events that fire before InitAsync has supplied a definition.
            if (m_pRULInfo == null) return;
            // GroupFld is written even while notification is suppressed; only the event is held
            // back.
            m_pRULInfo.GroupFld = cmbPipeGroupField.Text;
            NotifyDefinitionChanged();
        }

        /// <summary>
        /// This is the single gate for DefinitionChanged, so every change path honours the
        /// suppression flag.
        /// </summary>
        private void NotifyDefinitionChanged()
        {
            if (m_bSuppressChangeNotification)
                return;

            DefinitionChanged?.Invoke(this, EventArgs.Empty);
        }

        async Task ResetFieldsCombo()
        {
            string[] sFields = null;
            var layer = AssetModule.GetActiveAssetLayer();
            if (layer != null)
                sFields = await LayerWrapper.GetGISFieldArray(layer, "", -1);

            // The items are cleared even when there is no active layer or no field list, and in
            // that case the combo is left empty.
            cmbPipeGroupField.Items.Clear();
            if (sFields == null)
                return;

            foreach (string sField in sFields)
            {
                cmbPipeGroupField.Items.Add(sField);
            }
        }

        private async void btnLoad_Click(object sender, EventArgs e)
        {
            // In message mode, validation failures show a warning and return false, so they do not
            // throw out of this async void handler.
            await LoadAssetGroupsAsync(showMessages: true);
        }

        /// <summary>
        /// Checks run in this order: field chosen, layer present, values present, at most 50
        /// values. Any failure leaves the groups untouched. SaveData runs before the layer is read,
        /// so GroupFld matches the field whose values are loaded.
        /// </summary>
        private async Task<bool> LoadAssetGroupsAsync(bool showMessages)
        {
            string sField = cmbPipeGroupField.Text;
            if (string.IsNullOrWhiteSpace(sField))
            {
                return ReportLoadFailure("Please select a land use code field.", showMessages);
            }

            SaveData();

            var layer = AssetModule.GetActiveAssetLayer();
            if (layer == null)
            {
                return ReportLoadFailure("Could not locate active asset layer.", showMessages);
            }

            var pList = await LayerWrapper.GetFieldValueList(layer, sField, "");
            if (pList == null || pList.Count < 1)
            {
                return ReportLoadFailure("The pipe group field is empty.", showMessages);
            }

            // A list of exactly 50 values passes. A list of 51 is rejected and nothing is added.
            if (pList.Count > 50)
            {
                return ReportLoadFailure("The pipe group field has more than 50 unique values.", showMessages);
            }

            if (m_pRULInfo.AssetGroups == null)
            {
                m_pRULInfo.AssetGroups = new List<RULAssetGroup>();
            }

            // Existing groups are kept and only new values are appended. For example, with groups
            // {A, B} and the list [B, C, "  ", null], only C is added.
            foreach (string item in pList)
            {
                if (string.IsNullOrEmpty(item))
                    continue;
                if (string.IsNullOrEmpty(item.Trim()))
                    continue;
                // This duplicate test is ordinal and case-sensitive, so "a" and "A" both become
                // groups. SetAssetGroupExpectancy, by contrast, looks groups up
                // case-insensitively.
                if (m_pRULInfo.AssetGroups.Any(p => p.Group == item))
                    continue;

                // Each new group starts with the DefaultLife value in effect at load time.
                m_pRULInfo.AssetGroups.Add(new RULAssetGroup(item, m_pRULInfo.DefaultLife));
            }

            gridView.RefreshData();
            NotifyDefinitionChanged();
            return true;
        }

        /// <summary>
        /// With messages on, it shows a warning and returns false. With messages off, which is the
        /// semantic "load" command, it throws InvalidOperationException so the caller sees why the
        /// load failed.
        /// </summary>
        static bool ReportLoadFailure(string message, bool showMessages)
        {
            if (showMessages)
            {
                Application.ServiceModule.ShowMsg(message, MessageCategory.Warning, null);
                return false;
            }

            throw new InvalidOperationException(message);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            // The confirmation appears only when groups exist; an empty or null list does nothing.
            if (m_pRULInfo.AssetGroups != null && m_pRULInfo.AssetGroups.Count > 0)
            {
                var dlg = MessageBox.Show("Do you want to clear all asset group data?", "Asset Groups", MessageBoxButtons.YesNo);
                if (dlg != DialogResult.Yes) return;

                ClearAssetGroups();                
            }
        }

        /// <summary>
        /// Empties the list in place so the grid binding stays valid. The semantic "clear" command
        /// calls it with no confirmation.
        /// </summary>
        void ClearAssetGroups()
        {
            if (m_pRULInfo.AssetGroups == null)
                return;

            m_pRULInfo.AssetGroups.Clear();
            gridView.RefreshData();
            NotifyDefinitionChanged();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Deletion works on the focused row by reference, and only when that row is a
            // RULAssetGroup.
            if (gridView.GetFocusedRow() == null) return;
            RULAssetGroup pRecord = gridView.GetFocusedRow() as RULAssetGroup;
            if (pRecord == null) return;

            var dlg = MessageBox.Show("Do you want to delete the active Asset Group record?", "Asset Groups", MessageBoxButtons.YesNo);
            if (dlg != DialogResult.Yes) return;
            if (m_pRULInfo.AssetGroups != null)
            {
                m_pRULInfo.AssetGroups.Remove(pRecord);
                gridView.RefreshData();
                NotifyDefinitionChanged();
            }
        }

        private void btnAddCurve_Click(object sender, EventArgs e)
        {          
        }

        private void btnEditCurve_Click(object sender, EventArgs e)
        {
            if (gridView.GetFocusedRow() == null) return;
            FragilityCurve pCurve = gridView.GetFocusedRow() as FragilityCurve;
            if (pCurve == null) return;

            string sCurveID = pCurve.Curve;
            if (string.IsNullOrEmpty(sCurveID)) return;

            //check the curve list to find the given curve
            Core.Water.ModelCmdInfo pCmd = new Core.Water.ModelCmdInfo();
            pCmd.ModelCmdType = Core.Water.ModelCmdType.EditCurve;
            pCmd.ID = sCurveID;

            Application.ModelService.GetInstance().RunModelCmd(pCmd);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The designer builds a toolbar above a docked grid. The separator and the Add button
            // are hidden, and only Load, Clear and Delete get click handlers.
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRULAssetGroup));
            this.panel1 = new System.Windows.Forms.Panel();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.lblGroupField = new System.Windows.Forms.ToolStripLabel();
            this.cmbPipeGroupField = new System.Windows.Forms.ToolStripComboBox();
            this.btnLoad = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.grid);
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(20, 10);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(739, 379);
            this.panel1.TabIndex = 25;
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(0, 28);
            this.grid.MainView = this.gridView;
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(739, 351);
            this.grid.TabIndex = 24;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
            // 
            // gridView
            // 
            this.gridView.DetailHeight = 437;
            this.gridView.GridControl = this.grid;
            this.gridView.Name = "gridView";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblGroupField,
            this.cmbPipeGroupField,
            this.btnLoad,
            this.toolStripSeparator2,
            this.btnClear,
            this.btnAdd,
            this.btnDelete});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(739, 28);
            this.toolStrip1.TabIndex = 23;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // lblGroupField
            // 
            this.lblGroupField.Name = "lblGroupField";
            this.lblGroupField.Size = new System.Drawing.Size(128, 25);
            this.lblGroupField.Text = "Asset Group Field:";
            // 
            // cmbPipeGroupField
            // 
            this.cmbPipeGroupField.DropDownWidth = 200;
            this.cmbPipeGroupField.Name = "cmbPipeGroupField";
            this.cmbPipeGroupField.Size = new System.Drawing.Size(140, 28);
            // 
            // btnLoad
            // 
            this.btnLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnLoad.Image")));
            this.btnLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(66, 25);
            this.btnLoad.Text = "Load";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            this.toolStripSeparator2.Visible = false;
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 25);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(61, 25);
            this.btnAdd.Text = "Add";
            this.btnAdd.Visible = false;
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 25);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // frmRULAssetGroup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(779, 409);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRULAssetGroup";
            this.Padding = new System.Windows.Forms.Padding(20, 10, 20, 20);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Asset Groups";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Reports the current state as a snapshot. Before InitAsync the name is empty, the rows
        /// list is empty and the count is zero. "assetGroupExpectancy" is always null because that
        /// element is write-only.
        /// </summary>
        public IReadOnlyDictionary<string, object> ReadSemanticState()
        {
            return new Dictionary<string, object>
            {
                ["title"] = this.Text,
                ["name"] = m_pRULInfo?.Name ?? string.Empty,
                ["groupField"] = cmbPipeGroupField.Text,
                ["groupFieldOptions"] = ComboOptions(cmbPipeGroupField),
                ["assetGroups"] = AssetGroupRows(m_pRULInfo?.AssetGroups),
                ["assetGroupExpectancy"] = null,
                ["assetGroupCount"] = m_pRULInfo?.AssetGroups?.Count ?? 0,
            };
        }

        /// <summary>
        /// Both branches finish synchronously, so a completed task is returned.
        /// </summary>
        public Task SetSemanticValueAsync(string elementId, object value)
        {
            switch (elementId)
            {
                case "groupField":
                    SelectComboValue(cmbPipeGroupField, ToStringValue(value));
                    // SaveData raises DefinitionChanged only when the selected text differs from
                    // the stored GroupFld.
                    SaveData();
                    break;
                case "assetGroupExpectancy":
                    SetAssetGroupExpectancy(value);
                    break;
                default:
                    // An unknown element id fails with a diagnostic that names elementId and gives
                    // its JSON-quoted value.
                    throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Unknown Remaining Useful Life asset groups element '{elementId}'."), "invalidValue", "elementId", "a registered Remaining Useful Life asset groups element", JsonSerializer.Serialize(elementId), null);
            }

            return Task.CompletedTask;
        }

        public async Task InvokeSemanticCommandAsync(string elementId)
        {
            switch (elementId)
            {
                case "load":
                    // Runs Load in throwing mode, so the caller gets an exception where a user
                    // would get a warning box.
                    await LoadAssetGroupsAsync(showMessages: false);
                    break;
                case "clear":
                    ClearAssetGroups();
                    break;
                // Both ids close the form in the same way.
                case "cancel":
                case "close":
                    Close();
                    break;
                default:
                    throw new InvalidOperationException($"Unknown Remaining Useful Life asset groups command '{elementId}'.");
            }
        }

        /// <summary>
        /// Projects each group to an anonymous object with group and expectancy. A null list yields
        /// an empty array, not null.
        /// </summary>
        private static IReadOnlyList<object> AssetGroupRows(IEnumerable<RULAssetGroup> groups)
        {
            return groups?.Select(group => new
            {
                group = group.Group,
                expectancy = NativeScalarDelivery.Value(group.Expetancy)
            }).Cast<object>().ToArray()
                ?? (IReadOnlyList<object>)Array.Empty<object>();
        }

        /// <summary>
        /// Converts the combo items to strings and drops empty ones.
        /// </summary>
        private static IReadOnlyList<string> ComboOptions(ToolStripComboBox combo)
        {
            return combo.Items.Cast<object>()
                .Select(item => Convert.ToString(item)!)
                .Where(item => !string.IsNullOrEmpty(item))
                .ToArray();
        }

        private static void SelectComboValue(ToolStripComboBox combo, string value)
        {
            // A non-blank value must match an item case-insensitively. A blank value skips this
            // check.
            if (!string.IsNullOrWhiteSpace(value) && !ComboOptions(combo).Contains(value, StringComparer.OrdinalIgnoreCase))
                throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Unknown Remaining Useful Life asset group field '{value}'."), "invalidValue", "value", "a current Remaining Useful Life asset group field", JsonSerializer.Serialize(value), null);
            // With a case-insensitive match, for example "diameter" against the item "DIAMETER",
            // the item is selected and the combo shows the item's spelling. Only a blank value
            // reaches the else branch, which writes it as text.
            var index = combo.Items.Cast<object>().Select(Convert.ToString).ToList().FindIndex(item => string.Equals(item, value, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
                combo.SelectedIndex = index;
            else
                combo.Text = value;
        }

        private static string ToStringValue(object value)
        {
            // A null value becomes an empty string.
            return Convert.ToString(value) ?? string.Empty;
        }

        /// <summary>
        /// Parses the input into a group name and a number, then finds the group ignoring case. It
        /// updates the group, refreshes the grid and raises the event only when the value actually
        /// changes, so sending 50 to a group already at 50 does nothing.
        /// </summary>
        private void SetAssetGroupExpectancy(object value)
        {
            var values = ToObjectDictionary(value);
            var group = RequiredString(values, "group");
            var expectancy = RequiredDouble(values, "expectancy");
            var assetGroup = m_pRULInfo?.AssetGroups?.FirstOrDefault(p => string.Equals(p.Group, group, StringComparison.OrdinalIgnoreCase));
            if (assetGroup == null)
            {
                var exception = new InvalidOperationException($"Unknown Remaining Useful Life asset group '{group}'.");
                // When there is no list at all, the exception is thrown without a diagnostic.
                if (m_pRULInfo?.AssetGroups != null)
                    ScoringInputDiagnostic.Attach(exception, "invalidValue", PropertyPath("value", SelectedKey(values, "group")), "a name from the current Remaining Useful Life asset groups", JsonSerializer.Serialize(group), null);
                throw exception;
            }

            if (!assetGroup.Expetancy.Equals(expectancy))
            {
                assetGroup.Expetancy = expectancy;
                grid.RefreshDataSource();
                gridView.RefreshData();
                NotifyDefinitionChanged();
            }
        }

        /// <summary>
        /// Accepts a read-only dictionary, a mutable dictionary, a JsonElement, or any value whose
        /// string form is JSON object text. A plain Dictionary&lt;string, object&gt; implements
        /// IReadOnlyDictionary, so it hits the first case and keeps its own key comparer instead of
        /// being copied case-insensitively.
        /// </summary>
        private static IReadOnlyDictionary<string, object> ToObjectDictionary(object value)
        {
            switch (value)
            {
                case IReadOnlyDictionary<string, object> readOnly:
                    return readOnly;
                case IDictionary<string, object> dictionary:
                    try
                    {
                        // The copy ignores case, so keys "group" and "Group" collide and throw
                        // ArgumentException. The exact-type filter lets subclasses such as
                        // ArgumentNullException pass through untouched.
                        return new Dictionary<string, object>(dictionary, StringComparer.OrdinalIgnoreCase);
                    }
                    catch (ArgumentException exception) when (exception.GetType() == typeof(ArgumentException))
                    {
                        AttachDuplicate(exception, dictionary.Keys);
                        throw;
                    }
                case JsonElement element:
                    return JsonObjectToDictionary(element);
                default:
                    // Every other input goes through its string form. The parsed document is
                    // disposed when this block ends, which is fine because JsonObjectToDictionary
                    // copies out strings, doubles and text.
                    var text = Convert.ToString(value);
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        try
                        {
                            using var document = JsonDocument.Parse(text);
                            return JsonObjectToDictionary(document.RootElement);
                        }
                        catch (JsonException exception)
                        {
                            ScoringInputDiagnostic.Attach(exception, "invalidJson", "value", "valid JSON object containing group and expectancy", "malformed JSON text", "Correct the JSON text supplied as the expectancy value.");
                            throw;
                        }
                    }
                    // Null or blank input ends here as a wrongType error.
                    throw ScoringInputDiagnostic.Attach(new InvalidOperationException("Remaining Useful Life asset group expectancy value must include group and expectancy."), "wrongType", "value", "an object containing group and expectancy", ScoringInputDiagnostic.Describe(value), null);
            }
        }

        private static IReadOnlyDictionary<string, object> JsonObjectToDictionary(JsonElement element)
        {
            // Anything other than a JSON object is rejected, and the diagnostic reports its kind,
            // for example "Array".
            if (element.ValueKind != JsonValueKind.Object)
                throw ScoringInputDiagnostic.Attach(new InvalidOperationException("Remaining Useful Life asset group expectancy value must be an object."), "wrongType", "value", "a JSON object", element.ValueKind.ToString(), null);

            try
            {
                // Property names are matched ignoring case, so {"group":1,"GROUP":2} throws on the
                // duplicate key.
                return element.EnumerateObject().ToDictionary(property => property.Name, property => JsonValueToObject(property.Value), StringComparer.OrdinalIgnoreCase);
            }
            catch (ArgumentException exception) when (exception.GetType() == typeof(ArgumentException))
            {
                AttachDuplicate(exception, element.EnumerateObject().Select(property => property.Name));
                throw;
            }
        }

        /// <summary>
        /// Replays the keys into a case-insensitive set to find the first repeat. It attaches one
        /// diagnostic for that key and stops.
        /// </summary>
        private static void AttachDuplicate(ArgumentException exception, IEnumerable<string> keys)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var key in keys) if (!names.Add(key)) { ScoringInputDiagnostic.Attach(exception, "duplicate", PropertyPath("value", key), "one case-insensitive property with this name", "duplicate property", "Remove the duplicate property; native dictionary conversion rejects case variants too."); return; }
        }

        /// <summary>
        /// Prefers an exact key match, then a case-insensitive one, and falls back to the key
        /// itself. This lets diagnostics name the key as the caller spelled it.
        /// </summary>
        private static string SelectedKey(IReadOnlyDictionary<string, object> values, string key) => values.Keys.FirstOrDefault(name => string.Equals(name, key, StringComparison.Ordinal)) ?? values.Keys.FirstOrDefault(name => string.Equals(name, key, StringComparison.OrdinalIgnoreCase)) ?? key;
        /// <summary>
        /// Names that look like identifiers use dot form, for example "group" becomes value.group.
        /// Any other name is bracketed and JSON-quoted, for example "my key" becomes value["my
        /// key"] and "" becomes value[""].
        /// </summary>
        private static string PropertyPath(string parent, string name) => name.Length > 0 && (char.IsLetter(name[0]) || name[0] == '_') && name.All(character => char.IsLetterOrDigit(character) || character == '_') ? $"{parent}.{name}" : $"{parent}[{JsonSerializer.Serialize(name)}]";

        private static object JsonValueToObject(JsonElement element)
        {
            // Numbers become doubles. A number that TryGetDouble rejects falls to the last arm and
            // stays as text, just like objects and arrays, which become their JSON text.
            return element.ValueKind switch
            {
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Number when element.TryGetDouble(out var number) => number,
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                JsonValueKind.Undefined => null,
                _ => element.ToString()
            };
        }

        /// <summary>
        /// A key that is absent, or present with a null value, is reported as "missing". A present
        /// value whose text is blank is reported as "empty". The result is trimmed, so " Main "
        /// becomes "Main".
        /// </summary>
        private static string RequiredString(IReadOnlyDictionary<string, object> values, string key)
        {
            var found = values.TryGetValue(key, out var raw);
            if (!found || string.IsNullOrWhiteSpace(Convert.ToString(raw)))
                throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Remaining Useful Life asset group expectancy requires '{key}'."), found && raw != null ? "empty" : "missing", PropertyPath("value", found ? SelectedKey(values, key) : key), "nonblank group text from the existing Convert.ToString conversion", found ? ScoringInputDiagnostic.Describe(raw) : "missing", "Supply the group value; native conversion retains arbitrary values and trims the resulting text.");
            return Convert.ToString(raw)!.Trim();
        }

        /// <summary>
        /// Double, float and int values are returned directly. Any other value is parsed from its
        /// string form using the invariant culture, so "12.5" gives 12.5 while "12,5" fails and
        /// throws wrongType.
        /// </summary>
        private static double RequiredDouble(IReadOnlyDictionary<string, object> values, string key)
        {
            var found = values.TryGetValue(key, out var raw);
            if (!found || raw is null)
                throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Remaining Useful Life asset group expectancy requires '{key}'."), "missing", PropertyPath("value", found ? SelectedKey(values, key) : key), "a supplied numeric expectancy value", found ? "null" : "missing", $"Supply '{key}' as a number or invariant floating-point text; null does not supply a value.");
            if (raw is double number)
                return number;
            if (raw is float single)
                return single;
            if (raw is int integer)
                return integer;
            if (double.TryParse(Convert.ToString(raw), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var converted)) return converted; throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Remaining Useful Life asset group expectancy '{key}' must be numeric."), "wrongType", PropertyPath("value", SelectedKey(values, key)), "double, float, Int32 or invariant floating-point text", ScoringInputDiagnostic.Describe(raw), "Use the existing native numeric conversion; no finite-value or range restriction is added.");
        }
    }
}
