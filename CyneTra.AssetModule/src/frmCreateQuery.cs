/*
 * Edits one saved query in a dialog and exposes the same controls to a semantic automation
 * interface. Init must be called first; it fills the fields, the parent choices and the embedded
 * query editor from the QueryInfo, and GetContext rebuilds the editor context from that QueryInfo
 * on each call. The OK button and the "save" command share SaveAsync. SaveAsync requires a name
 * and an editor message starting "Query is valid" before it copies the fields and conditions back
 * into the QueryInfo and closes. ReadSavedQuerySemanticState reports the live control values, and
 * SetSavedQuerySemanticValueAsync changes them and clears the validation flag.
 */
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The saved-query dialog: name, comment, parent folder, active-only flag and the query editor
    /// for the query's asset type and data source. OK writes the editor's conditions into the
    /// QueryInfo handed to Init and sets m_bOK; Cancel leaves it as it was.
    /// </summary>
    public partial class frmCreateQuery : XtraForm, ISavedQuerySemantic
    {
        /// <summary>
        /// Set only by CloseDialog: true after a successful save, false after cancel or close.
        /// </summary>
        public bool m_bOK = false;
        QueryInfo m_pQueryInfo;
        bool m_bAddNew;
        /// <summary>
        /// Bound by BindSavedQuerySemanticLaunch and reported back unchanged in the semantic state.
        /// </summary>
        string m_sLaunchToken = string.Empty;
        /// <summary>
        /// Holds the latest validation or name-check message; a save or validate command returns it
        /// as its result message.
        /// </summary>
        string m_sValidationMessage = string.Empty;
        /// <summary>
        /// True only after the editor's message began with "Query is valid"; any accepted semantic
        /// value change resets it.
        /// </summary>
        bool m_bValidationPassed;
        /// <summary>
        /// Set by CloseDialog and reported as the lifecycle state "closed".
        /// </summary>
        bool m_bClosed;

        readonly TextEdit txtName = new TextEdit();
        readonly TextEdit txtComment = new TextEdit();
        readonly ComboBoxEdit cmbParent = new ComboBoxEdit();
        readonly CheckEdit chkActiveOnly = new CheckEdit();
        readonly QueryEditorControl queryEditor = new QueryEditorControl();
        readonly SimpleButton btnOK = new SimpleButton();
        readonly SimpleButton btnCancel = new SimpleButton();

        public frmCreateQuery()
        {
            Text = "Saved Query";
            ClientSize = new Size(640, 480);
            StartPosition = FormStartPosition.CenterParent;
            var pTop = new TableLayoutPanel { Dock = DockStyle.Top, Height = 112, ColumnCount = 2, RowCount = 4 };
            pTop.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
            pTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow(pTop, "Name", txtName);
            AddRow(pTop, "Comment", txtComment);
            AddRow(pTop, "Parent", cmbParent);
            chkActiveOnly.Text = "Active assets only";
            pTop.Controls.Add(chkActiveOnly, 1, 3);
            var pButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            btnCancel.Text = "Cancel";
            btnOK.Text = "OK";
            pButtons.Controls.Add(btnCancel);
            pButtons.Controls.Add(btnOK);
            queryEditor.Dock = DockStyle.Fill;
            Controls.Add(queryEditor);
            Controls.Add(pTop);
            Controls.Add(pButtons);
            // SaveAsync shows a message and leaves the dialog open when the name is empty or
            // validation fails.
            btnOK.Click += async (s, e) => await SaveAsync(true);
            btnCancel.Click += (s, e) => CloseDialog(false);
        }

        static void AddRow(TableLayoutPanel pPanel, string sLabel, Control pEditor)
        {
            // Each row adds a label and an editor, so there are two controls per row; for example,
            // the third call sees 4 controls and fills row 2, leaving row 3 for the active-only
            // check box.
            int nRow = pPanel.Controls.Count / 2;
            pPanel.Controls.Add(new Label { Text = sLabel, AutoSize = true, Anchor = AnchorStyles.Left }, 0, nRow);
            pEditor.Dock = DockStyle.Fill;
            pPanel.Controls.Add(pEditor, 1, nRow);
        }

        /// <summary>
        /// Reads m_pQueryInfo, so it is usable only after Init has succeeded; a null layer name or
        /// ID field becomes an empty string.
        /// </summary>
        QueryEditorContext GetContext() => new QueryEditorContext
        {
            AssetType = m_pQueryInfo.AssetType,
            DataSourceType = m_pQueryInfo.DataSourceType,
            FieldType = m_pQueryInfo.FieldType,
            ConditionTable = m_pQueryInfo.ConditionTable,
            DetailTableType = m_pQueryInfo.DetailTableType,
            LayerName = m_pQueryInfo.LayerName ?? "",
            IDField = m_pQueryInfo.IDField ?? ""
        };

        /// <summary>Fills the dialog from the query; false when there is no query.</summary>
        public async Task<bool> Init(QueryInfo pQueryInfo, bool bAddNew)
        {
            // Returns before touching any control, so m_pQueryInfo stays unset.
            if (pQueryInfo == null) return false;
            m_pQueryInfo = pQueryInfo;
            m_bAddNew = bAddNew;
            Text = bAddNew ? "Create Saved Query" : "Edit Saved Query";
            txtName.EditValue = pQueryInfo.Name;
            txtComment.EditValue = pQueryInfo.Comment;
            chkActiveOnly.Checked = pQueryInfo.ActiveOnly;
            cmbParent.Properties.Items.Clear();
            // The blank first item lets a query have no parent, and a null Parent is shown as that
            // item.
            cmbParent.Properties.Items.Add("");
            foreach (string sParent in GetAvailableParents()) cmbParent.Properties.Items.Add(sParent);
            cmbParent.EditValue = pQueryInfo.Parent ?? "";
            await queryEditor.LoadQueryAsync(pQueryInfo, GetContext());
            return true;
        }

        /// <summary>The other saved queries of the project, any of which can hold this one.</summary>
        IReadOnlyList<string> GetAvailableParents()
        {
            // Re-reads the project's queries on every call, and an unavailable service gives an
            // empty list. It excludes this query both by reference and by name ignoring case, and
            // also excludes unnamed queries.
            return (CyneTra.Application.AssetService.GetInstance()?.GetQueryInfos() ?? new List<QueryInfo>())
                .Where(p => p != m_pQueryInfo && !string.IsNullOrEmpty(p.Name)
                            && !string.Equals(p.Name, m_pQueryInfo?.Name, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Name).ToList();
        }

        async Task<bool> ValidateAsync()
        {
            m_sValidationMessage = await queryEditor.ValidateQueryMessageAsync(false) ?? string.Empty;
            // Pass or fail is decided purely by the message prefix; a null message becomes empty
            // and therefore fails.
            m_bValidationPassed = m_sValidationMessage.StartsWith("Query is valid", StringComparison.OrdinalIgnoreCase);
            return m_bValidationPassed;
        }

        async Task<bool> SaveAsync(bool bInteractive)
        {
            // The name is trimmed, so a name of only spaces is rejected before the editor is asked
            // to validate.
            string sName = Convert.ToString(txtName.EditValue)?.Trim();
            if (string.IsNullOrEmpty(sName))
            {
                m_sValidationMessage = "Invalid query: a name is required.";
                // In non-interactive use the message is only stored, for the command result to
                // return.
                if (bInteractive) XtraMessageBox.Show(this, m_sValidationMessage, Text);
                return false;
            }
            if (!await ValidateAsync())
            {
                if (bInteractive) XtraMessageBox.Show(this, m_sValidationMessage, Text);
                return false;
            }
            // Nothing is written until both checks pass, so a failed save leaves the QueryInfo
            // untouched. The stored name is the trimmed one, and the blank parent item is stored
            // as an empty string.
            m_pQueryInfo.Name = sName;
            m_pQueryInfo.Comment = Convert.ToString(txtComment.EditValue);
            m_pQueryInfo.Parent = Convert.ToString(cmbParent.EditValue);
            m_pQueryInfo.ActiveOnly = chkActiveOnly.Checked;
            queryEditor.ApplyTo(m_pQueryInfo);
            CloseDialog(true);
            return true;
        }

        void CloseDialog(bool bOK)
        {
            m_bOK = bOK;
            m_bClosed = true;
            DialogResult = bOK ? DialogResult.OK : DialogResult.Cancel;
            Close();
        }

        public void BindSavedQuerySemanticLaunch(string sLaunchToken, bool bAddNew)
        {
            // A null token is stored as empty. bAddNew replaces the flag set by Init and changes
            // the reported operation, but not the window title.
            m_sLaunchToken = sLaunchToken ?? string.Empty;
            m_bAddNew = bAddNew;
        }

        public string SavedQueryLaunchToken => m_sLaunchToken;

        public SavedQuerySemanticState ReadSavedQuerySemanticState()
        {
            var pRegInfo = CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo;
            // With no service or registration info, the domain is reported as "sewer".
            bool bIsWater = pRegInfo?.IsWater() ?? false;
            // Mode and expression come from a query built from the editor's current state, whereas
            // m_pQueryInfo changes only on save.
            QueryInfo pQuery = queryEditor.BuildQueryInfo();
            // The asset type falls back to the enum's own text when there is no registration info.
            // The detail table is reported as "none" whenever ConditionTable is false.
            return new SavedQuerySemanticState
            {
                LifecycleState = m_bClosed ? "closed" : "open",
                Operation = m_bAddNew ? "create" : "edit",
                LaunchToken = m_sLaunchToken,
                AssetDomain = bIsWater ? "water" : "sewer",
                Name = Convert.ToString(txtName.EditValue) ?? string.Empty,
                Comment = Convert.ToString(txtComment.EditValue) ?? string.Empty,
                Parent = Convert.ToString(cmbParent.EditValue) ?? string.Empty,
                AvailableParents = GetAvailableParents(),
                AssetType = pRegInfo?.GetAssetTypeName(m_pQueryInfo.AssetType) ?? m_pQueryInfo.AssetType.ToString(),
                DataSource = m_pQueryInfo.DataSourceType.ToString(),
                DetailTable = m_pQueryInfo.ConditionTable ? m_pQueryInfo.DetailTableType.ToString() : "none",
                EditorMode = pQuery?.QueryMode.ToString() ?? string.Empty,
                Expression = pQuery?.Expression ?? string.Empty,
                ValidationMessage = m_sValidationMessage,
                ValidationPassed = m_bValidationPassed,
                AvailableFields = queryEditor.GetSemanticFields(),
                Conditions = queryEditor.GetSemanticConditions(),
                ActiveOnly = chkActiveOnly.Checked,
                SupportsExpression = true
            };
        }

        public async Task SetSavedQuerySemanticValueAsync(string elementId, object value)
        {
            switch (elementId)
            {
                case "name":
                    txtName.EditValue = SavedQuerySemanticInput.RequireString(value, elementId);
                    break;
                case "comment":
                    txtComment.EditValue = SavedQuerySemanticInput.RequireString(value, elementId, true);
                    break;
                case "parent":
                    string sParent = SavedQuerySemanticInput.RequireString(value, elementId, true);
                    // An empty parent is always accepted. Any other value must match an available
                    // parent ignoring case, and it is stored as given rather than in the listed
                    // casing.
                    if (sParent.Length > 0 && !GetAvailableParents().Contains(sParent, StringComparer.OrdinalIgnoreCase))
                        throw SavedQuerySemanticInput.Error($"Unknown parent '{sParent}'.", "unknown", "value", "an availableParents member", value);
                    cmbParent.EditValue = sParent;
                    break;
                case "activeOnly":
                    chkActiveOnly.Checked = SavedQuerySemanticInput.Boolean(value);
                    break;
                case "editorMode":
                    string sMode = SavedQuerySemanticInput.RequireString(value, elementId);
                    // Any QueryEditorMode name is accepted regardless of case.
                    if (!Enum.TryParse(sMode, true, out QueryEditorMode _))
                        throw SavedQuerySemanticInput.Error($"Unknown editorMode '{sMode}'.", "invalidValue", "value", "a QueryEditorMode name", value);
                    break;
                case "expression":
                    // A non-null message means the editor rejected the expression.
                    string sMessage = await queryEditor.LoadExpressionSqlAsync(SavedQuerySemanticInput.RequireString(value, elementId, true), GetContext());
                    if (sMessage != null)
                        throw SavedQuerySemanticInput.Error(sMessage, "invalidValue", "value", "a where clause over availableFields", value);
                    break;
                case "condition":
                    // The condition is read from the value and passed to the editor together with
                    // a fresh context.
                    await queryEditor.SetSemanticConditionAsync(SavedQuerySemanticInput.ReadCondition(value), GetContext());
                    break;
                default:
                    throw SavedQuerySemanticInput.Error($"Unknown element '{elementId}'.", "unknown", "elementId", "name, comment, parent, activeOnly, editorMode, expression or condition", elementId);
            }
            // Reached only when the element was accepted, since every rejection throws first. The
            // flag stays false until "validate" or "save" runs again, while the old message is
            // kept.
            m_bValidationPassed = false;
        }

        public async Task<SavedQuerySemanticCommandResult> InvokeSavedQuerySemanticCommandAsync(string command)
        {
            switch (command)
            {
                case "validate":
                    bool bValid = await ValidateAsync();
                    return new SavedQuerySemanticCommandResult { Succeeded = bValid, Code = bValid ? "queryValid" : "queryInvalid", Message = m_sValidationMessage };
                case "save":
                    bool bSaved = await SaveAsync(false);
                    // Closed mirrors success, because SaveAsync closes the dialog only when it
                    // saves. A missing name also reports "queryInvalid".
                    return new SavedQuerySemanticCommandResult { Succeeded = bSaved, Closed = bSaved, Code = bSaved ? "saved" : "queryInvalid", Message = m_sValidationMessage };
                case "cancel":
                case "close":
                    CloseDialog(false);
                    // "cancel" and "close" behave the same, and the code echoes whichever command
                    // was sent.
                    return new SavedQuerySemanticCommandResult { Succeeded = true, Closed = true, Code = command };
                default:
                    throw SavedQuerySemanticInput.Error($"Unknown command '{command}'.", "unknown", "elementId", "validate, save, cancel or close", command);
            }
        }
    }
}
