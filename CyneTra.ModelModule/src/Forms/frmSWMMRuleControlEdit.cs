/*
 * Builds one SWMM control-rule statement from the form's fields and shows it live in lblStatement
 * as they change. Init loads an existing RuleControl and must run before the form is shown,
 * because btnOK_Click writes the rule ID back into it. cmbStateType_SelectedIndexChanged refills
 * the keyword, object and attribute lists and enables only the fields the chosen type uses.
 * BuildStatement joins the fields into the text that btnOK_Click stores in m_sStatement.
 */
using System;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Builds one statement of a SWMM control rule: RULE id; IF/AND/OR object id attribute
    /// relation value; THEN/AND/ELSE link id STATUS or SETTING = value; or PRIORITY value. After
    /// OK m_sStatement holds the line for the rule editor to append.
    /// </summary>
    public partial class frmSWMMRuleControlEdit : Form
    {
        /// <summary>
        /// Set by Init; btnOK_Click writes RuleID into it only when the statement type is Rule ID.
        /// </summary>
        private RuleControl m_pControl;
        /// <summary>
        /// Reset to false by Init and set true only by btnOK_Click once a non-blank statement
        /// exists, so a cancelled or closed form reads false.
        /// </summary>
        public bool m_bOK = false;
        public string m_sStatement = "";

        private static readonly string[] ConditionObjects = { "NODE", "LINK", "CONDUIT", "PUMP", "ORIFICE", "WEIR", "OUTLET", "GAGE", "SIMULATION" };
        private static readonly string[] ConditionAttributes = { "DEPTH", "HEAD", "VOLUME", "INFLOW", "FLOW", "FULLFLOW", "STATUS", "SETTING", "TIMEOPEN", "TIMECLOSED", "INTENSITY", "TIME", "DATE", "CLOCKTIME", "DAY", "MONTH" };
        /// <summary>
        /// Only link types appear here, because actions name a link that takes a STATUS or SETTING.
        /// </summary>
        private static readonly string[] ActionObjects = { "CONDUIT", "PUMP", "ORIFICE", "WEIR", "OUTLET" };

        public frmSWMMRuleControlEdit()
        {
            InitializeComponent();
            cmbStateType.Items.AddRange(new object[] { "Rule ID", "Condition", "Action", "Priority" });
            cmbRelation.Items.AddRange(new object[] { "=", "<>", "<", "<=", ">", ">=" });
        }

        public bool Init(RuleControl pControl)
        {
            if (pControl == null) return false;
            m_pControl = pControl;
            m_bOK = false;
            txtID.Text = pControl.RuleID ?? "";
            // A statement read from the rule text for editing shows its parts.
            var nType = pControl.RuleStatementType;
            // The type is set before Fill so that the list rebuild in
            // cmbStateType_SelectedIndexChanged, which selects each list's first item, runs before
            // the stored values are written over it; any other type maps to Rule ID (index 0).
            cmbStateType.SelectedIndex = nType == RuleStatementType.Condition ? 1 : nType == RuleStatementType.Action ? 2 : nType == RuleStatementType.Priority ? 3 : 0;
            if (nType == RuleStatementType.Condition)
            {
                Fill(pControl.KeyWord, pControl.Condition.DataType, pControl.Condition.AssetID, pControl.Condition.Parameter, pControl.Condition.Value);
                // A relation missing from Relations gives -1 from IndexOf, which Math.Max turns
                // into index 0, "=".
                cmbRelation.SelectedIndex = Math.Max(0, Array.IndexOf(Relations, pControl.Condition.Relation));
            }
            else if (nType == RuleStatementType.Action)
            {
                // Any status other than Setting is shown as STATUS, with the status name in
                // capitals as its value; a Setting action shows SETTING and its numeric setting.
                bool bStatus = pControl.Action.Status != RuleActionStatus.Setting;
                Fill(pControl.KeyWord, pControl.Action.LinkType, pControl.Action.LinkID, bStatus ? "STATUS" : "SETTING", bStatus ? pControl.Action.Status.ToString().ToUpper() : pControl.Action.Setting);
            }
            else if (nType == RuleStatementType.Priority) txtValue.Text = pControl.Priority.ToString();
            return true;
        }

        /// <summary>The relations of cmbRelation's items, in their order.</summary>
        private static readonly CompareFieldOperation[] Relations = { CompareFieldOperation.EqualTo, CompareFieldOperation.NotEqualTo, CompareFieldOperation.LessThan, CompareFieldOperation.LessThanEqualTo, CompareFieldOperation.GreaterThan, CompareFieldOperation.GreaterThanEqualTo };

        private void Fill(string sKeyword, object pObject, string sID, string sAttribute, object pValue)
        {
            cmbKeyword.Text = sKeyword;
            // The enum name is put in capitals so it matches list items such as "PUMP".
            cmbObject.Text = pObject.ToString().ToUpper();
            txtID.Text = sID ?? "";
            cmbAttribute.Text = sAttribute;
            // Convert.ToString turns a null value into an empty string, which leaves the value
            // field blank.
            txtValue.Text = Convert.ToString(pValue);
        }

        private void cmbStateType_SelectedIndexChanged(object sender, EventArgs e)
        {
            int nType = cmbStateType.SelectedIndex;
            cmbKeyword.Items.Clear();
            cmbObject.Items.Clear();
            cmbAttribute.Items.Clear();
            // Rule ID (0) and Priority (3) leave all three lists empty and their combo boxes
            // disabled.
            if (nType == 1)
            {
                cmbKeyword.Items.AddRange(new object[] { "IF", "AND", "OR" });
                cmbObject.Items.AddRange(ConditionObjects);
                cmbAttribute.Items.AddRange(ConditionAttributes);
            }
            else if (nType == 2)
            {
                cmbKeyword.Items.AddRange(new object[] { "THEN", "AND", "ELSE" });
                cmbObject.Items.AddRange(ActionObjects);
                cmbAttribute.Items.AddRange(new object[] { "STATUS", "SETTING" });
            }
            if (cmbKeyword.Items.Count > 0) cmbKeyword.SelectedIndex = 0;
            if (cmbObject.Items.Count > 0) cmbObject.SelectedIndex = 0;
            if (cmbAttribute.Items.Count > 0) cmbAttribute.SelectedIndex = 0;
            // This assumes cmbRelation was filled in the constructor, since its items are never
            // cleared here.
            cmbRelation.SelectedIndex = 0;

            cmbKeyword.Enabled = cmbObject.Enabled = cmbAttribute.Enabled = nType == 1 || nType == 2;
            cmbRelation.Enabled = nType == 1;
            txtID.Enabled = nType != 3;
            txtValue.Enabled = nType != 0;
            SetStatement();
        }

        /// <summary>The statement the fields give, or "" while a required field is blank.</summary>
        internal string BuildStatement()
        {
            string sID = txtID.Text.Trim(), sValue = txtValue.Text.Trim();
            switch (cmbStateType.SelectedIndex)
            {
                case 0:
                    return sID.Length == 0 ? "" : "RULE " + sID;
                case 1:
                    bool bSimulation = cmbObject.Text == "SIMULATION";
                    // SIMULATION conditions have no object ID, so only the value is required for
                    // them.
                    if ((!bSimulation && sID.Length == 0) || sValue.Length == 0) return "";
                    // For example IF, NODE, N1, DEPTH, > and 5 give "IF NODE N1 DEPTH > 5", while
                    // SIMULATION, CLOCKTIME, >= and 8 give "IF SIMULATION CLOCKTIME >= 8".
                    return cmbKeyword.Text + " " + cmbObject.Text + (bSimulation ? "" : " " + sID) + " " + cmbAttribute.Text + " " + cmbRelation.Text + " " + sValue;
                case 2:
                    if (sID.Length == 0 || sValue.Length == 0) return "";
                    // Actions always use "=", so THEN, PUMP, P1, STATUS and OPEN give "THEN PUMP
                    // P1 STATUS = OPEN".
                    return cmbKeyword.Text + " " + cmbObject.Text + " " + sID + " " + cmbAttribute.Text + " = " + sValue;
                case 3:
                    // The priority must parse as a number in the current culture; "2" gives
                    // "PRIORITY 2", and "high" gives "".
                    return double.TryParse(sValue, out _) ? "PRIORITY " + sValue : "";
            }
            // Reached only when no type is selected (index -1).
            return "";
        }

        private void SetStatement()
        {
            lblStatement.Text = BuildStatement();
        }

        private void Field_Changed(object sender, EventArgs e) => SetStatement();

        private void btnOK_Click(object sender, EventArgs e)
        {
            string sStatement = BuildStatement();
            if (sStatement.Length == 0)
            {
                ServiceModule.ShowMsg("Please fill in every field of the statement.", MessageCategory.Warning);
                return;
            }
            // Only a Rule ID statement changes the RuleControl itself; every other type just hands
            // back its text in m_sStatement.
            if (cmbStateType.SelectedIndex == 0) m_pControl.RuleID = txtID.Text.Trim();
            m_sStatement = sStatement;
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
