/*
 * Edits one rule-based control statement in a dialog and hands it back only as a line of text.
 * Init stores the RuleControl. It then fills every list in InitControl and copies the stored
 * statement into the controls for its type in ReadData. Nearly every control change calls
 * SetStatement, which rebuilds the tab-separated statement from the current type's controls and
 * shows it in the read-only lblStatement box. SetControlTypeStatus runs first whenever a choice
 * changes which group, keyword combo or parameter combo is shown. OK runs ValidateInput, copies
 * the shown statement to m_sStatement and sets m_bOK for the caller to read after the form closes;
 * the RuleControl itself is only read.
 */
using System;
using System.Windows.Forms;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Application;
using CyneTra.AssetModule;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json;
using System.Security.AccessControl;


namespace CyneTra.ModelModule
{
    public partial class frmRuleControlEdit : Form
    {
        /// <summary>
        /// Statement being edited: set by Init and read by ReadData; this form never writes to it.
        /// </summary>
        private RuleControl m_pControl;
        /// <summary>
        /// Set true only by btnOK_Click after validation passes; it stays false when the form is
        /// closed by Cancel or the window's close box.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// Text the caller takes on OK, copied from lblStatement; it keeps its start value on
        /// Cancel.
        /// </summary>
        public string m_sStatement = "";
        private bool bDirty = false;

        /// <summary>
        /// Builds the designer controls only; Init must be called next to fill the lists and load a
        /// statement.
        /// </summary>
        public frmRuleControlEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The lists must be filled before ReadData, because ReadData selects items by index and by
        /// text. Returns false only if InitControl or ReadData returns false.
        /// </summary>
        public bool Init(RuleControl pControl)
        {
            m_pControl = pControl;

            if (InitControl())
            {
                if (ReadData())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fills every combo with fixed choices and picks a default in each. Each SelectedIndex or
        /// Checked assignment fires its wired handler, so SetControlTypeStatus and SetStatement run
        /// many times here while lists filled further down are still empty. Later selections repeat
        /// the refresh, so the final visibility and preview follow the last assignment.
        /// </summary>
        private bool InitControl()
        {
            // Open is the default action status. Its CheckedChanged hides txtSetting while no
            // statement type is chosen yet, so SetStatement builds an empty string at this point.
            optStatusOpen.Checked = true;

            // Initial Statement type
            cmbStateType.Items.Clear();
            // ReadData maps RuleStatementType, which has Priority at 3, onto this order. Cases 0
            // to 5 in ReadData, ValidateInput, SetControlTypeStatus and
            // SetStatement all rely on this order.
            cmbStateType.Items.Add("Rule ID");
            cmbStateType.Items.Add("Condition");
            cmbStateType.Items.Add("Action");
            cmbStateType.Items.Add("Variable");
            cmbStateType.Items.Add("Expression");
            cmbStateType.Items.Add("Priority");
            // Selecting Condition fires cmbStateType_SelectedIndexChanged, which shows the
            // condition group and its keyword combo. Every parameter combo stays hidden until
            // cmbAssetTypeCondition gets an index further down.
            cmbStateType.SelectedIndex = 1;

            // Priority
            cmbPriority.Items.Clear();
            // ReadData selects the priority by text, so a stored priority must be one of these
            // five texts to show.
            cmbPriority.Items.Add("1");
            cmbPriority.Items.Add("2");
            cmbPriority.Items.Add("3");
            cmbPriority.Items.Add("4");
            cmbPriority.Items.Add("5");
            cmbPriority.SelectedIndex = 0;

            // Keyword for rule
            cmbKeywordRule.Items.Clear();
            // RULE and PRIORITY are single disabled entries that SetStatement never reads; it
            // writes those keywords literally.
            cmbKeywordRule.Items.Add("RULE");
            cmbKeywordRule.SelectedIndex = 0;
            cmbKeywordRule.Enabled = false;

            // Keyword for condition
            cmbKeywordCondition.Items.Clear();
            // SetStatement uppercases the chosen condition keyword and puts it first in the
            // statement.
            cmbKeywordCondition.Items.Add("IF");
            cmbKeywordCondition.Items.Add("AND");
            cmbKeywordCondition.Items.Add("OR");
            cmbKeywordCondition.SelectedIndex = 0;

            // Keyword for action
            cmbKeywordAction.Items.Clear();
            cmbKeywordAction.Items.Add("THEN");
            cmbKeywordAction.Items.Add("AND");
            cmbKeywordAction.Items.Add("ELSE");
            cmbKeywordAction.SelectedIndex = 0;

            // Keyword for variable
            cmbKeywordVariable.Items.Clear();
            // Like the expression keyword below, this combo holds one disabled entry, but
            // SetStatement does read its text.
            cmbKeywordVariable.Items.Add("VARIABLE");
            cmbKeywordVariable.SelectedIndex = 0;
            cmbKeywordVariable.Enabled = false;

            // Keyword for expression
            cmbKeywordExpression.Items.Clear();
            cmbKeywordExpression.Items.Add("EXPRESSION");
            cmbKeywordExpression.SelectedIndex = 0;
            cmbKeywordExpression.Enabled = false;

            // Keyword for priority
            cmbKeywordPriority.Items.Clear();
            cmbKeywordPriority.Items.Add("PRIORITY");
            cmbKeywordPriority.SelectedIndex = 0;
            cmbKeywordPriority.Enabled = false;

            // Link type
            cmbLinkType.Items.Clear();
            // Link type indices are fixed at 0 Pump, 1 Valve, 2 Pipe, 3 Link and 4 Variable.
            // ReadData sets the index from RuleActionLinkType. cmbLinkType_SelectedIndexChanged,
            // btnSelectLink_Click, ValidateInput and SetStatement all test these numbers, and 4
            // swaps the link ID box for the variable combo.
            cmbLinkType.Items.Add("Pump");
            cmbLinkType.Items.Add("Valve");
            cmbLinkType.Items.Add("Pipe");
            cmbLinkType.Items.Add("Link");
            cmbLinkType.Items.Add("Variable");
            cmbLinkType.SelectedIndex = 0;

            // Condition data type
            cmbAssetTypeCondition.Items.Clear();
            // Adds one entry per integer from System to Expression, shown as the enum name. Item
            // index therefore equals the enum value only while System is 0 and the values have no
            // gaps. SetControlTypeStatus and btnConditionAssetID_Click read 0 System through 8
            // Valve, 9 Variable and 10 Expression, and SetStatement casts the index back to the
            // enum.
            for (RuleConditionAssetType nType = RuleConditionAssetType.System; nType <= RuleConditionAssetType.Expression; nType++)
            {
                cmbAssetTypeCondition.Items.Add(nType.ToString());
            }
            // Selecting System fires cmbAssetTypeCondition_SelectedIndexChanged, which shows
            // cmbParameterSystem and disables the asset ID controls.
            cmbAssetTypeCondition.SelectedIndex = 0;

            // Parameter for system
            cmbParameterSystem.Items.Clear();
            // All condition parameter combos sit at one spot. SetControlTypeStatus shows the one
            // for the asset type, and GetParameter reads only that one and uppercases its text.
            cmbParameterSystem.Items.Add("DEMAND");
            cmbParameterSystem.Items.Add("TIME");
            cmbParameterSystem.Items.Add("CLOCKTIME");
            cmbParameterSystem.SelectedIndex = 0;

            // Parameter for node
            cmbParameterNode.Items.Clear();
            cmbParameterNode.Items.Add("DEMAND");
            cmbParameterNode.Items.Add("HEAD");
            cmbParameterNode.Items.Add("PRESSURE");
            cmbParameterNode.SelectedIndex = 0;

            // Parameter for junction
            cmbParameterJunction.Items.Clear();
            cmbParameterJunction.Items.Add("DEMAND");
            cmbParameterJunction.Items.Add("HEAD");
            cmbParameterJunction.Items.Add("PRESSURE");
            cmbParameterJunction.SelectedIndex = 0;

            // Parameter for Tank
            cmbParameterTank.Items.Clear();
            // These tank items are mixed case, but GetParameter writes them as LEVEL, FILLTIME or
            // DRAINTIME.
            cmbParameterTank.Items.Add("Level");
            cmbParameterTank.Items.Add("FillTime");
            cmbParameterTank.Items.Add("DrainTime");
            cmbParameterTank.SelectedIndex = 0;

            // Parameter for Reservoir
            cmbParameterReservoir.Items.Clear();
            cmbParameterReservoir.Items.Add("DEMAND");
            cmbParameterReservoir.Items.Add("HEAD");
            cmbParameterReservoir.Items.Add("PRESSURE");
            cmbParameterReservoir.SelectedIndex = 0;

            // Parameter for Link
            cmbParameterLink.Items.Clear();
            cmbParameterLink.Items.Add("FLOW");
            cmbParameterLink.Items.Add("STATUS");
            cmbParameterLink.Items.Add("SETTING");
            cmbParameterLink.SelectedIndex = 0;

            // Parameter for Pipe
            cmbParameterPipe.Items.Clear();
            cmbParameterPipe.Items.Add("FLOW");
            cmbParameterPipe.Items.Add("STATUS");
            cmbParameterPipe.SelectedIndex = 0;

            // Parameter for Pump
            cmbParameterPump.Items.Clear();
            cmbParameterPump.Items.Add("FLOW");
            cmbParameterPump.Items.Add("STATUS");
            cmbParameterPump.Items.Add("SETTING");
            cmbParameterPump.SelectedIndex = 0;

            // Parameter for Valve
            cmbParameterValve.Items.Clear();
            cmbParameterValve.Items.Add("FLOW");
            cmbParameterValve.Items.Add("STATUS");
            cmbParameterValve.Items.Add("SETTING");
            cmbParameterValve.SelectedIndex = 0;

            // Relation
            cmbRelation.Items.Clear();
            // ReadData uses Condition.Relation directly as the index here, so these six texts must
            // stay in that enum's order. SetStatement writes the shown text.
            cmbRelation.Items.Add("=");
            cmbRelation.Items.Add(">");
            cmbRelation.Items.Add(">=");
            cmbRelation.Items.Add("<");
            cmbRelation.Items.Add("<=");
            cmbRelation.Items.Add("<>");
            cmbRelation.SelectedIndex = 0;

            // Variable data type
            cmbAssetTypeVariable.Items.Clear();
            // Variable asset types run from System to Valve only, so Variable and Expression
            // cannot be picked here. SetControlTypeStatus and btnVariableAssetID_Click use the
            // same 0 to 8 mapping as the condition list.
            for (RuleVariableAssetType nType = RuleVariableAssetType.System; nType <= RuleVariableAssetType.Valve; nType++)
            {
                cmbAssetTypeVariable.Items.Add(nType.ToString());
            }
            cmbAssetTypeVariable.SelectedIndex = 0;

            // Parameter for system
            cmbVariableSystem.Items.Clear();
            // Second set of parameter combos, for the Variable group. They hold the same texts as
            // the condition set and are read by the RuleVariableAssetType overload of
            // GetParameter.
            cmbVariableSystem.Items.Add("DEMAND");
            cmbVariableSystem.Items.Add("TIME");
            cmbVariableSystem.Items.Add("CLOCKTIME");
            cmbVariableSystem.SelectedIndex = 0;

            // Parameter for node
            cmbVariableNode.Items.Clear();
            cmbVariableNode.Items.Add("DEMAND");
            cmbVariableNode.Items.Add("HEAD");
            cmbVariableNode.Items.Add("PRESSURE");
            cmbVariableNode.SelectedIndex = 0;

            // Parameter for junction
            cmbVariableJunction.Items.Clear();
            cmbVariableJunction.Items.Add("DEMAND");
            cmbVariableJunction.Items.Add("HEAD");
            cmbVariableJunction.Items.Add("PRESSURE");
            cmbVariableJunction.SelectedIndex = 0;

            // Parameter for Tank
            cmbVariableTank.Items.Clear();
            cmbVariableTank.Items.Add("Level");
            cmbVariableTank.Items.Add("FillTime");
            cmbVariableTank.Items.Add("DrainTime");
            cmbVariableTank.SelectedIndex = 0;

            // Parameter for Reservoir
            cmbVariableReservoir.Items.Clear();
            cmbVariableReservoir.Items.Add("DEMAND");
            cmbVariableReservoir.Items.Add("HEAD");
            cmbVariableReservoir.Items.Add("PRESSURE");
            cmbVariableReservoir.SelectedIndex = 0;

            // Parameter for Link
            cmbVariableLink.Items.Clear();
            cmbVariableLink.Items.Add("FLOW");
            cmbVariableLink.Items.Add("STATUS");
            cmbVariableLink.Items.Add("SETTING");
            cmbVariableLink.SelectedIndex = 0;

            // Parameter for Pipe
            cmbVariablePipe.Items.Clear();
            cmbVariablePipe.Items.Add("FLOW");
            cmbVariablePipe.Items.Add("STATUS");
            cmbVariablePipe.SelectedIndex = 0;

            // Parameter for Pump
            cmbVariablePump.Items.Clear();
            cmbVariablePump.Items.Add("FLOW");
            cmbVariablePump.Items.Add("STATUS");
            cmbVariablePump.Items.Add("SETTING");
            cmbVariablePump.SelectedIndex = 0;

            // Parameter for Valve
            cmbVariableValve.Items.Clear();
            cmbVariableValve.Items.Add("FLOW");
            cmbVariableValve.Items.Add("STATUS");
            cmbVariableValve.Items.Add("SETTING");
            cmbVariableValve.SelectedIndex = 0;

            return true;
        }

        /// <summary>
        /// Copies the stored statement into the controls for its own type only; controls of other
        /// types keep the InitControl defaults. Each assignment raises the wired handlers, so the
        /// preview is rebuilt as values arrive and ends up matching the loaded data.
        /// </summary>
        private bool ReadData()
        {
            // Statement Type
            RuleStatementType eType = m_pControl.RuleStatementType;
            // RuleStatementType has Priority between Action and Variable, while the combo puts
            // Priority last. Priority maps to 5, later values move down one and earlier ones keep
            // their number. Examples: Variable 4 gives 3, Expression 5 gives 4, Priority 3 gives
            // 5, and Condition 1 stays 1.
            cmbStateType.SelectedIndex = eType == RuleStatementType.Priority ? 5 : eType > RuleStatementType.Priority ? (int)eType - 1 : (int)eType;

            string sParameter = "";

            // Switches on the mapped combo index, not on the enum, so the cases follow the combo
            // order.
            switch (cmbStateType.SelectedIndex)
            {
                case 0:
                    txtRuleID.Text = m_pControl.RuleID;
                    break;

                case 1:
                    // Keyword
                    WinControl.SelectComboItem(cmbKeywordCondition, m_pControl.KeyWord, "");

                    // Asset Type
                    cmbAssetTypeCondition.SelectedIndex = (int)m_pControl.Condition.DataType;

                    // Asset ID
                    txtAssetIDCondition.Text = m_pControl.Condition.AssetID;

                    // Parameter for condition
                    sParameter = m_pControl.Condition.Parameter;
                    // Uppercased before matching because most parameter lists hold uppercase
                    // texts. A null or empty parameter is passed on unchanged, which avoids
                    // calling ToUpper on null.
                    if (!string.IsNullOrEmpty(sParameter)) sParameter = sParameter.ToUpper();
                    // Picks within the combo for the stored data type; setting the asset type
                    // index above already made that combo the visible one.
                    switch (m_pControl.Condition.DataType)
                    {
                        case RuleConditionAssetType.System:
                            WinControl.SelectComboItem(cmbParameterSystem, sParameter, "");
                            break;

                        case RuleConditionAssetType.Node:
                            WinControl.SelectComboItem(cmbParameterNode, sParameter, "");
                            break;

                        case RuleConditionAssetType.Junction:
                            WinControl.SelectComboItem(cmbParameterJunction, sParameter, "");
                            break;

                        case RuleConditionAssetType.Tank:
                            WinControl.SelectComboItem(cmbParameterTank, sParameter, "");
                            break;

                        case RuleConditionAssetType.Reservoir:
                            WinControl.SelectComboItem(cmbParameterReservoir, sParameter, "");
                            break;

                        case RuleConditionAssetType.Link:
                            WinControl.SelectComboItem(cmbParameterLink, sParameter, "");
                            break;

                        case RuleConditionAssetType.Pipe:
                            WinControl.SelectComboItem(cmbParameterPipe, sParameter, "");
                            break;

                        case RuleConditionAssetType.Pump:
                            WinControl.SelectComboItem(cmbParameterPump, sParameter, "");
                            break;

                        case RuleConditionAssetType.Valve:
                            WinControl.SelectComboItem(cmbParameterValve, sParameter, "");
                            break;

                        // Variable and Expression parameters are free text with no list items, so
                        // the stored text is set as it is, keeping its case.
                        case RuleConditionAssetType.Variable:
                            cmbParameterVariable.Text = m_pControl.Condition.Parameter;
                            break;

                        case RuleConditionAssetType.Expression:
                            cmbParameterExpression.Text = m_pControl.Condition.Parameter;
                            break;
                    }

                    // Relation
                    cmbRelation.SelectedIndex = (int)m_pControl.Condition.Relation;

                    // Value
                    if (m_pControl.Condition.Value == null) txtValue.Text = "";
                    else txtValue.Text = m_pControl.Condition.Value.ToString();
                    break;

                case 2:
                    // Keyword
                    WinControl.SelectComboItem(cmbKeywordAction, m_pControl.KeyWord, "");

                    // Link type
                    cmbLinkType.SelectedIndex = (int)m_pControl.Action.LinkType;

                    // Link ID
                    if (m_pControl.Action.LinkType == RuleActionLinkType.Variable)
                        cmbActionVariable.Text = m_pControl.Action.LinkID;
                    else
                        txtLinkID.Text = m_pControl.Action.LinkID;

                    // Parameter for Action
                    switch (m_pControl.Action.Status)
                    {
                        // A status outside these three leaves Open, which InitControl checked.
                        case RuleActionStatus.Closed:
                            optStatusClose.Checked = true;
                            break;

                        case RuleActionStatus.Open:
                            optStatusOpen.Checked = true;
                            break;

                        case RuleActionStatus.Setting:
                            optStatusSetting.Checked = true;
                            break;
                    }
                    // The setting text is loaded whatever the status, so it appears again if
                    // Setting is picked later.
                    txtSetting.Text = m_pControl.Action.Setting;
                    break;

                case 3:
                    // Variable Name
                    txtVariableName.Text = m_pControl.Variable.Name;

                    // Asset Type
                    cmbAssetTypeVariable.SelectedIndex = (int)m_pControl.Variable.DataType;

                    // Asset ID
                    txtAssetIDVariable.Text = m_pControl.Variable.AssetID;

                    // Parameter for variable
                    sParameter = m_pControl.Variable.Parameter;
                    // Same uppercasing as in the condition case. The variable list has no Variable
                    // or Expression entry, so every type here goes through SelectComboItem.
                    if (!string.IsNullOrEmpty(sParameter)) sParameter = sParameter.ToUpper();
                    switch (m_pControl.Variable.DataType)
                    {
                        case RuleVariableAssetType.System:
                            WinControl.SelectComboItem(cmbVariableSystem, sParameter, ""); 
                            break;

                        case RuleVariableAssetType.Node:
                            WinControl.SelectComboItem(cmbVariableNode, sParameter, ""); 
                            break;

                        case RuleVariableAssetType.Junction:
                            WinControl.SelectComboItem(cmbVariableJunction, sParameter, ""); 
                            break;

                        case RuleVariableAssetType.Tank:
                            WinControl.SelectComboItem(cmbVariableTank, sParameter, ""); 
                            break;

                        case RuleVariableAssetType.Reservoir:
                            WinControl.SelectComboItem(cmbVariableReservoir, sParameter, ""); 
                            break;

                        case RuleVariableAssetType.Link:
                            WinControl.SelectComboItem(cmbVariableLink, sParameter, ""); 
                            break;

                        case RuleVariableAssetType.Pipe:
                            WinControl.SelectComboItem(cmbVariablePipe, sParameter, ""); 
                            break;

                        case RuleVariableAssetType.Pump:
                            WinControl.SelectComboItem(cmbVariablePump, sParameter, ""); 
                            break;

                        case RuleVariableAssetType.Valve:
                            WinControl.SelectComboItem(cmbVariableValve, sParameter, ""); 
                            break;
                    }

                    break;

                case 4:
                    // Expression Name
                    txtExpressionName.Text = m_pControl.Expression.Name;

                    // Expression
                    txtExpression.Text = m_pControl.Expression.Expression;
                    break;

                case 5:
                    // Priority
                    cmbPriority.Text = m_pControl.Priority.ToString();

                    break;
            }

            // Runs for every statement type after the switch and copies the action's link ID into
            // txtLinkID. For a Variable link type the hidden box receives the variable name as
            // well. Its TextChanged rebuilds the preview.
            txtLinkID.Text = m_pControl.Action.LinkID;

            return true;
        }

        /// <summary>
        /// Checks only the fields the chosen statement type writes and shows an error for the first
        /// blank one; whitespace-only text counts as blank. Variable, Expression and Priority pass
        /// with no checks.
        /// </summary>
        private bool ValidateInput()
        {
            // Validate Input Data
            switch (cmbStateType.SelectedIndex)
            {
                case 0: // Rule ID
                    string sID = txtRuleID.Text;
                    if (string.IsNullOrWhiteSpace(sID))
                    {
                        ServiceModule.ShowMsg("Rule ID is empty.", MessageCategory.Error);
                        return false;
                    }
                    break;

                case 1: // Condition
                    // Asset ID
                    string sAssetID = txtAssetIDCondition.Text;
                    // Only condition asset types 1 to 8 name a map asset and need an asset ID.
                    if (cmbAssetTypeCondition.SelectedIndex > 0 && cmbAssetTypeCondition.SelectedIndex < 9 && string.IsNullOrWhiteSpace(sAssetID))
                    {
                        ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Error);
                        return false;
                    }

                    // Value
                    string sValue = txtValue.Text;
                    // A value is required for every condition asset type, System and Variable
                    // included. Only blankness is checked, not the format.
                    if (string.IsNullOrWhiteSpace(sValue))
                    {
                        ServiceModule.ShowMsg("Value field is empty.", MessageCategory.Error);
                        return false;
                    }

                    break;

                case 2: // Action
                    // Link ID
                    string sLinkID = (cmbLinkType.SelectedIndex == 4) ? cmbActionVariable.Text : txtLinkID.Text;
                    if (string.IsNullOrWhiteSpace(sLinkID))
                    {
                        ServiceModule.ShowMsg("Link ID is empty.", MessageCategory.Error);
                        return false;
                    }

                    // Setting text is required only when the Setting option is checked; Open and
                    // Closed need none.
                    if (optStatusSetting.Checked)
                    {
                        // Setting value
                        string sSetting = txtSetting.Text;
                        if (string.IsNullOrWhiteSpace(sSetting))
                        {
                            ServiceModule.ShowMsg("Setting field is empty.", MessageCategory.Error);
                            return false;
                        }
                    }

                    break;

                case 3: // Variable

                    break;
            }

            return true;
        }

        /// <summary>
        /// Returns the preview text already built by SetStatement rather than rebuilding it, so the
        /// result reflects the latest control event.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!ValidateInput()) return;

            m_sStatement = lblStatement.Text;
            m_bOK = true;
            // The caller reads m_bOK and m_sStatement after the form closes.
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Leaves m_bOK false and m_sStatement as it was.
            Close();
        }

        /// <summary>
        /// Only Pipe (index 2) disables the Setting option. Index 4 hides the link ID box and the
        /// picker button and shows the Variable label and combo in their place.
        /// </summary>
        private void cmbLinkType_SelectedIndexChanged(object sender, EventArgs e)
        {
            optStatusSetting.Enabled = (cmbLinkType.SelectedIndex == 0 || cmbLinkType.SelectedIndex == 1 || cmbLinkType.SelectedIndex == 3 || cmbLinkType.SelectedIndex == 4);

            lblLinkID.Visible = (cmbLinkType.SelectedIndex != 4);
            txtLinkID.Visible = (cmbLinkType.SelectedIndex != 4);
            btnSelectLink.Visible = (cmbLinkType.SelectedIndex != 4);

            lblVariable.Visible = (cmbLinkType.SelectedIndex == 4);
            cmbActionVariable.Visible = (cmbLinkType.SelectedIndex == 4);

            SetStatement();
        }

        /// <summary>
        /// Changing the option raises CheckedChanged on both the cleared button and the newly
        /// checked one. That is why each handler reads optStatusSetting instead of its own state.
        /// </summary>
        private void optStatusOpen_CheckedChanged(object sender, EventArgs e)
        {
            txtSetting.Visible = (optStatusSetting.Checked);
            SetStatement();
        }

        private void optStatusClose_CheckedChanged(object sender, EventArgs e)
        {
            txtSetting.Visible = (optStatusSetting.Checked);
            SetStatement();
        }

        private void optStatusSetting_CheckedChanged(object sender, EventArgs e)
        {
            txtSetting.Visible = (optStatusSetting.Checked);
            SetStatement();
        }

        /// <summary>
        /// Shows only the controls of the current statement type. The four groups, the six keyword
        /// combos, txtRuleID and cmbPriority, and each set of parameter combos lie on top of each
        /// other, so visibility alone decides what the user sees. Enabling also depends on both
        /// asset type lists, so this must run again whenever either list changes.
        /// </summary>
        private void SetControlTypeStatus()
        {
            // Rule ID (0) and Priority (5) have no group; they use the input box in the top row.
            // BringToFront lifts the chosen group above the overlapping ones.
            if (cmbStateType.SelectedIndex == 1)
                groupCondition.BringToFront();
            else if (cmbStateType.SelectedIndex == 2)
                groupAction.BringToFront();
            else if (cmbStateType.SelectedIndex == 3)
                groupVariable.BringToFront();
            else if (cmbStateType.SelectedIndex == 4)
                groupExpression.BringToFront();

            groupCondition.Visible = (cmbStateType.SelectedIndex == 1);
            groupAction.Visible = (cmbStateType.SelectedIndex == 2);
            groupVariable.Visible = (cmbStateType.SelectedIndex == 3);
            groupExpression.Visible = (cmbStateType.SelectedIndex == 4);

            cmbKeywordRule.Visible = (cmbStateType.SelectedIndex == 0);
            cmbKeywordCondition.Visible = (cmbStateType.SelectedIndex == 1);
            cmbKeywordAction.Visible = (cmbStateType.SelectedIndex == 2);
            cmbKeywordVariable.Visible = (cmbStateType.SelectedIndex == 3);
            cmbKeywordExpression.Visible = (cmbStateType.SelectedIndex == 4);
            cmbKeywordPriority.Visible = (cmbStateType.SelectedIndex == 5);

            txtRuleID.Visible = (cmbStateType.SelectedIndex == 0);
            cmbPriority.Visible = (cmbStateType.SelectedIndex == 5);
            // One label serves both top-row inputs: it reads Rule ID for index 0 and Priority for
            // index 5, and is hidden otherwise.
            lblRuleID.Text = (cmbStateType.SelectedIndex == 0) ? "Rule ID:" : "Priority:";
            lblRuleID.Visible = (cmbStateType.SelectedIndex == 0 || cmbStateType.SelectedIndex == 5);

            // Condition asset ID applies to indices 1 to 8, which name map assets; System,
            // Variable and Expression have none. Each parameter combo below is shown for exactly
            // one index from 0 to 10, and an index of -1, before the list is filled, hides them
            // all.
            lblConditionAssetID.Enabled = (cmbAssetTypeCondition.SelectedIndex > 0 && cmbAssetTypeCondition.SelectedIndex < 9);
            txtAssetIDCondition.Enabled = (cmbAssetTypeCondition.SelectedIndex > 0 && cmbAssetTypeCondition.SelectedIndex < 9);
            btnConditionAssetID.Enabled = (cmbAssetTypeCondition.SelectedIndex > 0 && cmbAssetTypeCondition.SelectedIndex < 9);

            // Parameter for condition
            cmbParameterSystem.Visible = (cmbAssetTypeCondition.SelectedIndex == 0);
            cmbParameterNode.Visible = (cmbAssetTypeCondition.SelectedIndex == 1);
            cmbParameterJunction.Visible = (cmbAssetTypeCondition.SelectedIndex == 2);
            cmbParameterTank.Visible = (cmbAssetTypeCondition.SelectedIndex == 3);
            cmbParameterReservoir.Visible = (cmbAssetTypeCondition.SelectedIndex == 4);
            cmbParameterLink.Visible = (cmbAssetTypeCondition.SelectedIndex == 5);
            cmbParameterPipe.Visible = (cmbAssetTypeCondition.SelectedIndex == 6);
            cmbParameterPump.Visible = (cmbAssetTypeCondition.SelectedIndex == 7);
            cmbParameterValve.Visible = (cmbAssetTypeCondition.SelectedIndex == 8);
            cmbParameterVariable.Visible = (cmbAssetTypeCondition.SelectedIndex == 9);
            cmbParameterExpression.Visible = (cmbAssetTypeCondition.SelectedIndex == 10);

            // Variable asset types stop at Valve (8), so every index above 0 names a map asset and
            // enables the ID controls.
            lblVariableAssetID.Enabled = (cmbAssetTypeVariable.SelectedIndex > 0);
            txtAssetIDVariable.Enabled = (cmbAssetTypeVariable.SelectedIndex > 0);
            btnVariableAssetID.Enabled = (cmbAssetTypeVariable.SelectedIndex > 0);

            // Parameter for variable
            cmbVariableSystem.Visible = (cmbAssetTypeVariable.SelectedIndex == 0);
            cmbVariableNode.Visible = (cmbAssetTypeVariable.SelectedIndex == 1);
            cmbVariableJunction.Visible = (cmbAssetTypeVariable.SelectedIndex == 2);
            cmbVariableTank.Visible = (cmbAssetTypeVariable.SelectedIndex == 3);
            cmbVariableReservoir.Visible = (cmbAssetTypeVariable.SelectedIndex == 4);
            cmbVariableLink.Visible = (cmbAssetTypeVariable.SelectedIndex == 5);
            cmbVariablePipe.Visible = (cmbAssetTypeVariable.SelectedIndex == 6);
            cmbVariablePump.Visible = (cmbAssetTypeVariable.SelectedIndex == 7);
            cmbVariableValve.Visible = (cmbAssetTypeVariable.SelectedIndex == 8);
        }

        /// <summary>
        /// Picks a link ID on the map for the chosen link type: 0 Pump, 1 Valve, 2 Pipe. Link (3)
        /// returns at once without a pick. The AssetIDType.Link default is left only when no branch
        /// matches, as for index 4, whose button is hidden.
        /// </summary>
        private void btnSelectLink_Click(object sender, EventArgs e)
        {
            AssetIDType nAssetIDType = AssetIDType.Link;
            if (cmbLinkType.SelectedIndex == 0)
                nAssetIDType = AssetIDType.Pump;
            else if (cmbLinkType.SelectedIndex == 1)
                nAssetIDType = AssetIDType.Valve;
            else if (cmbLinkType.SelectedIndex == 2)
                nAssetIDType = AssetIDType.Pipe;
            else if (cmbLinkType.SelectedIndex == 3)
                return;

            // The prompt is shown before the pick call. The text GetLiveSelectAsset returns
            // replaces the link ID and raises txtLinkID_TextChanged, which rebuilds the statement.
            ServiceModule.ShowMsg("Please select a link.", MessageCategory.Error);
            txtLinkID.Text = AssetModule.AssetModule.GetLiveSelectAsset(this, nAssetIDType);
        }

        /// <summary>
        /// Reads the visible variable parameter combo for the asset type and uppercases it, so Tank
        /// with Level gives LEVEL. A value with no case, such as an index of -1 cast to the enum,
        /// gives an empty string.
        /// </summary>
        private string GetParameter(RuleVariableAssetType nAssetType)
        {
            string sParameter = "";

            switch (nAssetType)
            {
                case RuleVariableAssetType.System:
                    sParameter = cmbVariableSystem.Text;
                    break;

                case RuleVariableAssetType.Node:
                    sParameter = cmbVariableNode.Text;
                    break;

                case RuleVariableAssetType.Junction:
                    sParameter = cmbVariableJunction.Text;
                    break;

                case RuleVariableAssetType.Tank:
                    sParameter = cmbVariableTank.Text;
                    break;

                case RuleVariableAssetType.Reservoir:
                    sParameter = cmbVariableReservoir.Text;
                    break;

                case RuleVariableAssetType.Link:
                    sParameter = cmbVariableLink.Text;
                    break;

                case RuleVariableAssetType.Pipe:
                    sParameter = cmbVariablePipe.Text;
                    break;

                case RuleVariableAssetType.Pump:
                    sParameter = cmbVariablePump.Text;
                    break;

                case RuleVariableAssetType.Valve:
                    sParameter = cmbVariableValve.Text;
                    break;
            }

            sParameter = sParameter.ToUpper();

            return sParameter;
        }

        /// <summary>
        /// Condition form of GetParameter: returns parameter, relation and value joined by tabs.
        /// Junction with PRESSURE, &gt; and 50 gives those three tokens with tabs between them. An
        /// unmatched type still returns the relation and value after a leading tab.
        /// </summary>
        private string GetParameter(RuleConditionAssetType nConAssetType)
        {
            string sParameter = "";

            switch (nConAssetType)
            {
                case RuleConditionAssetType.System:
                    sParameter = cmbParameterSystem.Text;
                    break;

                case RuleConditionAssetType.Node:
                    sParameter = cmbParameterNode.Text;
                    break;

                case RuleConditionAssetType.Junction:
                    sParameter = cmbParameterJunction.Text;
                    break;

                case RuleConditionAssetType.Tank:
                    sParameter = cmbParameterTank.Text;
                    break;

                case RuleConditionAssetType.Reservoir:
                    sParameter = cmbParameterReservoir.Text;
                    break;

                case RuleConditionAssetType.Link:
                    sParameter = cmbParameterLink.Text;
                    break;

                case RuleConditionAssetType.Pipe:
                    sParameter = cmbParameterPipe.Text;
                    break;

                case RuleConditionAssetType.Pump:
                    sParameter = cmbParameterPump.Text;
                    break;

                case RuleConditionAssetType.Valve:
                    sParameter = cmbParameterValve.Text;
                    break;

                case RuleConditionAssetType.Variable:
                    sParameter = cmbParameterVariable.Text;
                    break;
                case RuleConditionAssetType.Expression:
                    sParameter = cmbParameterExpression.Text;
                    break;
            }

            // Only list parameters are uppercased; Variable and Expression hold names the user
            // typed.
            if (nConAssetType != RuleConditionAssetType.Variable && nConAssetType != RuleConditionAssetType.Expression)
                sParameter = sParameter.ToUpper();
            sParameter = sParameter + "\t" + cmbRelation.Text;
            sParameter = sParameter + "\t" + txtValue.Text;

            return sParameter;
        }

        /// <summary>
        /// Rebuilds the preview from the current type's controls and writes it to lblStatement,
        /// which btnOK_Click returns. Tokens are separated by tabs, except the RULE and PRIORITY
        /// lines and the name = value parts, which use spaces. An index outside 0 to 5 leaves the
        /// preview empty.
        /// </summary>
        private void SetStatement()
        {
            string sKeyword = "";
            string sComponent = "";
            string sStatement = "";
            string sVariable = "";

            switch (cmbStateType.SelectedIndex)
            {
                case 0: // Rule ID
                    // Fixed keyword; cmbKeywordRule is not read. ID 7 gives RULE 7.
                    sKeyword = "RULE";
                    sComponent = txtRuleID.Text;
                    sStatement = sKeyword + " " + sComponent;
                    break;

                case 1: // Condition
                    sKeyword = cmbKeywordCondition.Text;
                    sKeyword = sKeyword.ToUpper();

                    string sType = cmbAssetTypeCondition.Text;
                    if (!string.IsNullOrEmpty(sType)) sType = sType.ToUpper();

                    // Any index above 0 appends the asset ID text, and System adds none. IF,
                    // Junction J1, PRESSURE, > and 50 give IF, JUNCTION, J1, PRESSURE, > and 50 as
                    // six tab-separated tokens.
                    if (cmbAssetTypeCondition.SelectedIndex > 0)
                        sType = sType + "\t" + txtAssetIDCondition.Text;
                    // Casts the list index back to the enum, relying on the item order set in
                    // InitControl.
                    string sParameter = GetParameter((RuleConditionAssetType)cmbAssetTypeCondition.SelectedIndex);
                    sComponent = sType + "\t" + sParameter;

                    sStatement = sKeyword + "\t" + sComponent;
                    break;

                case 2: // Action
                    sKeyword = cmbKeywordAction.Text;
                    sKeyword = sKeyword.ToUpper();

                    string sStatus = "";
                    // A Variable target (index 4) puts the variable name alone before IS, with no
                    // type or STATUS/SETTING word. Variable v1 set to open gives THEN, v1, IS,
                    // OPEN.
                    if (cmbLinkType.SelectedIndex == 4)
                    {
                        if (optStatusOpen.Checked)
                            sStatus = "IS\tOPEN";
                        else if (optStatusClose.Checked)
                            sStatus = "IS\tCLOSED";
                        else
                            sStatus = "IS\t" + txtSetting.Text;

                        sComponent = cmbActionVariable.Text + "\t" + sStatus;
                    }
                    else
                    {
                        // Link targets give the type and the ID, and STATUS IS or SETTING IS keeps
                        // its inner space. Pump P1 with setting 1.5 gives THEN, PUMP, P1, SETTING
                        // IS, 1.5 as tab-separated tokens.
                        if (optStatusOpen.Checked)
                            sStatus = "STATUS IS\tOPEN";
                        else if (optStatusClose.Checked)
                            sStatus = "STATUS IS\tCLOSED";
                        else
                            sStatus = "SETTING IS\t" + txtSetting.Text;

                        sComponent = cmbLinkType.Text.ToUpper() + "\t" + txtLinkID.Text + "\t" + sStatus;
                    }
                    sStatement = sKeyword + "\t" + sComponent;
                    break;

                case 3: // Variable
                    sKeyword = cmbKeywordVariable.Text;
                    sKeyword = sKeyword.ToUpper();

                    sVariable = txtVariableName.Text;

                    string sAssetType = cmbAssetTypeVariable.Text;
                    if (!string.IsNullOrEmpty(sAssetType)) sAssetType = sAssetType.ToUpper();
                    // sAssetType2 appends the asset ID for any type above System. Variable v1 on
                    // Junction J1 with PRESSURE gives VARIABLE, a tab, then v1 = JUNCTION, J1 and
                    // PRESSURE separated by tabs.
                    string sAssetType2 = sAssetType;
                    if (cmbAssetTypeVariable.SelectedIndex > 0)
                        sAssetType2 = sAssetType2 + "\t" + txtAssetIDVariable.Text;

                    string sParameter1 = GetParameter((RuleVariableAssetType)cmbAssetTypeVariable.SelectedIndex);

                    sComponent = sVariable + " = " + sAssetType2 + "\t" + sParameter1;

                    sStatement = sKeyword + "\t" + sComponent;
                    break;

                case 4: // Expression
                    sKeyword = cmbKeywordExpression.Text;
                    sKeyword = sKeyword.ToUpper();

                    sVariable = txtExpressionName.Text;

                    // The expression text is copied unchanged after the name and an equals sign.
                    sComponent = sVariable + " = " + txtExpression.Text;

                    sStatement = sKeyword + "\t" + sComponent;
                    break;

                case 5: // Priority
                    // Fixed keyword like RULE; priority 3 gives PRIORITY 3.
                    sKeyword = "PRIORITY";
                    sComponent = cmbPriority.Text;
                    sStatement = sKeyword + " " + sComponent;
                    break;
            }

            lblStatement.Text = sStatement;
        }

        /// <summary>
        /// This and the other text and selection handlers only rebuild the preview, except the
        /// three that also change which controls are shown.
        /// </summary>
        private void txtLinkID_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void txtSetting_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        /// <summary>
        /// SetControlTypeStatus runs first so the groups and keyword combos match the new type
        /// before the preview is rebuilt.
        /// </summary>
        private void cmbStateType_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetControlTypeStatus();
            SetStatement();
        }

        private void txtRuleID_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbKeywordAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbKeywordCondition_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        /// <summary>
        /// A new asset type changes the visible parameter combo and the asset ID enabling, so
        /// visibility is reset before rebuilding.
        /// </summary>
        private void cmbAssetTypeCondition_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetControlTypeStatus();
            SetStatement();
        }

        /// <summary>
        /// Uses the same mapping as SetControlTypeStatus: System (0) returns without a pick, and 1
        /// to 8 select Node through Valve. Variable and Expression keep the Link default, but their
        /// ID button is disabled.
        /// </summary>
        private void btnConditionAssetID_Click(object sender, EventArgs e)
        {
            AssetIDType nAssetIDType = AssetIDType.Link;
            if (cmbAssetTypeCondition.SelectedIndex == 0)
                return;
            else if (cmbAssetTypeCondition.SelectedIndex == 1)
                nAssetIDType = AssetIDType.Node;
            else if (cmbAssetTypeCondition.SelectedIndex == 2)
                nAssetIDType = AssetIDType.Junction;
            else if (cmbAssetTypeCondition.SelectedIndex == 3)
                nAssetIDType = AssetIDType.Tank;
            else if (cmbAssetTypeCondition.SelectedIndex == 4)
                nAssetIDType = AssetIDType.Reservoir;
            else if (cmbAssetTypeCondition.SelectedIndex == 5)
                nAssetIDType = AssetIDType.Link;
            else if (cmbAssetTypeCondition.SelectedIndex == 6)
                nAssetIDType = AssetIDType.Pipe;
            else if (cmbAssetTypeCondition.SelectedIndex == 7)
                nAssetIDType = AssetIDType.Pump;
            else if (cmbAssetTypeCondition.SelectedIndex == 8)
                nAssetIDType = AssetIDType.Valve;

            ServiceModule.ShowMsg("Please select an asset on the map.", MessageCategory.Error);
            // The returned text replaces the condition asset ID and raises
            // txtAssetIDCondition_TextChanged.
            txtAssetIDCondition.Text = AssetModule.AssetModule.GetLiveSelectAsset(this, nAssetIDType);
        }

        /// <summary>
        /// Variable form of the map pick, with the same index mapping; its list ends at Valve, so
        /// every index above 0 has a case.
        /// </summary>
        private void btnVariableAssetID_Click(object sender, EventArgs e)
        {
            AssetIDType nAssetIDType = AssetIDType.Link;
            if (cmbAssetTypeVariable.SelectedIndex == 0)
                return;
            else if (cmbAssetTypeVariable.SelectedIndex == 1)
                nAssetIDType = AssetIDType.Node;
            else if (cmbAssetTypeVariable.SelectedIndex == 2)
                nAssetIDType = AssetIDType.Junction;
            else if (cmbAssetTypeVariable.SelectedIndex == 3)
                nAssetIDType = AssetIDType.Tank;
            else if (cmbAssetTypeVariable.SelectedIndex == 4)
                nAssetIDType = AssetIDType.Reservoir;
            else if (cmbAssetTypeVariable.SelectedIndex == 5)
                nAssetIDType = AssetIDType.Link;
            else if (cmbAssetTypeVariable.SelectedIndex == 6)
                nAssetIDType = AssetIDType.Pipe;
            else if (cmbAssetTypeVariable.SelectedIndex == 7)
                nAssetIDType = AssetIDType.Pump;
            else if (cmbAssetTypeVariable.SelectedIndex == 8)
                nAssetIDType = AssetIDType.Valve;

            ServiceModule.ShowMsg("Please select an asset on the map.", MessageCategory.Error);
            txtAssetIDVariable.Text = AssetModule.AssetModule.GetLiveSelectAsset(this, nAssetIDType);
        }

        private void txtAssetIDCondition_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void txtValue_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbRelation_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbParameterValve_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbParameterJunction_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbParameterLink_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbParameterNode_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbParameterPipe_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbParameterPump_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbParameterReservoir_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbParameterSystem_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void cmbParameterTank_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        /// <summary>
        /// cmbPriority is a drop-down list, so only a change of selection reaches this handler.
        /// </summary>
        private void cmbPriority_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        /// <summary>
        /// Like the condition asset type handler, this resets the visible variable parameter combo
        /// and the ID enabling before rebuilding.
        /// </summary>
        private void cmbAssetTypeVariable_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetControlTypeStatus();
            SetStatement();
        }

        /// <summary>
        /// Shared handler. The designer attaches it to SelectedIndexChanged of each variable-group
        /// parameter combo, and to both events of cmbParameterVariable and cmbParameterExpression.
        /// It is also attached to TextChanged of cmbKeywordVariable, so typed names refresh the
        /// preview.
        /// </summary>
        private void cmbParameterVariable_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void txtVariableName_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void txtAssetIDVariable_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        /// <summary>
        /// Each keystroke in the expression name or text rebuilds the EXPRESSION line.
        /// </summary>
        private void txtExpressionName_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void txtExpression_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }
    }
}
