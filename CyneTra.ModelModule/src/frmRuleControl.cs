/*
 * Edits a water model's rule-based control text in a rich text box and checks it line by line
 * against the model's assets. Init loads the model's RuleBasedControls string, SaveData writes the
 * box text back, and a dirty flag drives the Save button and the prompt on closing. ReadLine picks
 * a reader by each line's first keyword; ReadCondition, ReadAction, ReadVariable and
 * ReadExpression split the line on spaces and return a RuleControl, or null after a warning.
 * Validate runs ReadLine over every line, groups statements under their RULE line, and
 * ValidateARule checks the count and order of each group's statements.
 */
using ArcGIS.Core.Data;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    internal partial class frmRuleControl : Form
    {
        /// <summary>
        /// Model whose RuleBasedControls text ReadData loads and SaveData writes. It is set only in
        /// Init, so Init must run before the form is used. Parsing in Edit, Zoom and Validate does
        /// not use this field; it looks assets up in ModelService's current ModelInfo instead.
        /// </summary>
        private WaterModelInfo m_pModelInfo = null;
        /// <summary>
        /// True while the box holds edits not yet written to the model. TextChanged sets it; Save,
        /// Init and a Yes answer at closing clear it. FormClosing checks it to decide whether to
        /// prompt.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// True only while Init loads text, so the TextChanged event that the load raises neither
        /// marks the form dirty nor enables Save.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Builds the controls only; the form has no model until Init is called.
        /// </summary>
        public frmRuleControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Loads the model's rule text with change tracking held off, then leaves the form clean
        /// with Save disabled. Returns false only when ReadData reports failure.
        /// </summary>
        public bool Init(WaterModelInfo pModelInfo)
        {
            m_bInit = true;
            m_pModelInfo = pModelInfo;
            if (!ReadData()) return false;
            m_bDirty = false;
            // m_bInit is cleared only after the load has finished, so edits from here on reach the
            // dirty tracking in TextChanged.
            m_bInit = false;
            // Save starts disabled because the box now matches the model's text.
            btnSave.Enabled = false;
            return true;
        }
        /// <summary>
        /// Copies the stored rule text into the box and colours it. The colouring is called
        /// directly because TextChanged skips it while m_bInit is set.
        /// </summary>
        private bool ReadData()
        {
            string s = m_pModelInfo.RuleBasedControls;
            txtControls.Text = s;
            ColorCodeText();
            return true;
        }
        /// <summary>
        /// Writes the box text back to the model as one string, without parsing it; Validate is a
        /// separate step that is not run here. Callers treat false as a failed save, although this
        /// body returns true.
        /// </summary>
        private bool SaveData()
        {
            m_pModelInfo.RuleBasedControls = txtControls.Text;
            return true;
        }
        /// <summary>
        /// Saves, and on success marks the form clean and disables Save until the next edit.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bDirty = false;
                btnSave.Enabled = false;
            }
        }
        /// <summary>
        /// Every user edit marks the form dirty and enables Save. Colouring follows only for
        /// non-empty text of at most 500 characters, so text longer than that keeps whatever
        /// colours it already had while the user types.
        /// </summary>
        private void txtControls_TextChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            m_bDirty = true;
            btnSave.Enabled = true;
            if (String.IsNullOrEmpty(txtControls.Text)) return;
            // Each colouring pass runs one regex per keyword plus the comment regex over the whole
            // text, so its cost grows with the text length. Text of 501 characters or more skips
            // the pass.
            if (txtControls.Text.Length > 500) return;
            ColorCodeText();
        }
        /// <summary>
        /// Colours keywords blue and comments green by moving the selection onto each match in
        /// turn, then puts the user's caret and selection back.
        /// </summary>
        private void ColorCodeText()
        {
            // The selection is saved here because both highlight passes move it to every match.
            // Without the restore, the caret would be left at the last coloured match.
            int nselectionStart = txtControls.SelectionStart;
            int nselectionLength = txtControls.SelectionLength;

            txtControls.SelectAll();
            // Keywords are coloured before comments. A keyword inside a ';' comment therefore ends
            // up green, because the comment pass paints over its blue.
            HighlightKeywords();
            HighlightComments();

            txtControls.SelectionStart = nselectionStart;
            txtControls.SelectionLength = nselectionLength;
            // Black is set on the restored selection so that text typed at the caret afterwards
            // does not take on the blue or green of the last match.
            txtControls.SelectionColor = Color.Black;
        }
        //List of keywords
        private string[] keywords = { "RULE", "IF", "THEN", "ELSE", "AND", "OR", "IS", "ABOVE", "BELOW", "SYSTEM", "CLOCKTIME", "TIME", "TANK", "LEVEL", "PUMP", "PIPE", "STATUS", "PID", "VARIABLE", "EXPRESSION" };
        //Highlight all keywords
        private void HighlightKeywords()
        {
            // Each keyword is matched as a whole word against an upper-cased copy of the text,
            // which makes the match case-insensitive. The match positions are then applied to the
            // box's own text. For 'if tank T1 level above 10', the words 'if', 'tank', 'level' and
            // 'above' turn blue, but 'T1' and '10' do not.
            foreach (string keyword in keywords)
            {
                Regex regex = new Regex(@"\b" + keyword + @"\b");
                MatchCollection matches = regex.Matches(txtControls.Text.ToUpper());
                foreach (Match match in matches)
                {
                    // Each match is selected and coloured one at a time, which is why
                    // ColorCodeText must save and restore the user's selection around these
                    // passes.
                    txtControls.Select(match.Index, match.Length);
                    txtControls.SelectionColor = Color.Blue;
                }
            }
        }
        //Highlight all Comments
        private void HighlightComments()
        {
            // Matches from a ';' to the end of its line. Multiline makes $ stop at each line end
            // instead of the end of the whole text. So in 'THEN PUMP P1 STATUS IS OPEN ; start',
            // only '; start' turns green.
            Regex regex = new Regex(";.*$", RegexOptions.Multiline);
            MatchCollection matches = regex.Matches(txtControls.Text);
            foreach (Match match in matches)
            {
                txtControls.Select(match.Index, match.Length);
                txtControls.SelectionColor = Color.Green;
            }
        }
        /// <summary>
        /// Prompts only when there are unsaved edits. Yes saves and logs the edit, Cancel keeps the
        /// form open, and No closes without writing anything to the model.
        /// </summary>
        private void frmRuleControl_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_bDirty) return;
            DialogResult rt = MessageBox.Show("Do you want to save changes of the control data?", "Rule-Based Controls", MessageBoxButtons.YesNoCancel);
            if (rt == DialogResult.Yes)
            {
                if (SaveData() == false)
                {
                    // A failed save keeps the form open so the edits are not lost.
                    e.Cancel = true;
                }
                else
                {
                    m_bDirty = false;
                    // The edit is logged only on this save-at-close path; the Save button path
                    // writes the text without logging.
                    Logger.AddLog(LogArea.Network, LogAction.Edit, "Control", "", "Edit rule-based control.");
                }
            }
            else if (rt == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Opens the statement editor on an empty RuleControl. If the user confirms, the returned
        /// statement is appended as a new last line, or becomes the only line when the box is
        /// empty. Assigning Text raises TextChanged, which marks the form dirty.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            frmRuleControlEdit frm = new frmRuleControlEdit();
            RuleControl pControl = new RuleControl();
            if (!frm.Init(pControl)) return;
            frm.ShowDialog(this);
            // m_bOK and m_sStatement are read from the editor only after ShowDialog returns, that
            // is, once the user has closed it.
            if (!frm.m_bOK) return;
            string s = txtControls.Text;
            if (String.IsNullOrEmpty(s))
            {
                s = frm.m_sStatement;
            }
            else
            {
                // The new statement is added after a line break and is not parsed or validated
                // here.
                s = s + Environment.NewLine + frm.m_sStatement;
            }
            txtControls.Text = s;
        }
        /// <summary>
        /// Parses one THEN, ELSE or AND action line into a RuleControl of type Action. Returns null
        /// with a warning on bad syntax, or silently for blank and comment lines. The full form is
        /// '&lt;kw&gt; &lt;LINK|PIPE|PUMP|VALVE&gt; &lt;id&gt; &lt;STATUS|SETTING&gt; IS
        /// &lt;value&gt;'. The short form is '&lt;kw&gt; &lt;variable&gt; IS &lt;value&gt;', used
        /// when the second token is a declared variable name. For example, 'THEN PUMP P1 STATUS IS
        /// OPEN' gives link type Pump, LinkID P1 and status Open.
        /// </summary>
        private RuleControl ReadAction(WaterModelInfo pModelInfo, string sLine, int nLineIndex, List<string> pVariableList)
        {
            if (String.IsNullOrWhiteSpace(sLine)) return null;
            sLine = sLine.Trim();
            if (sLine.Length < 1) return null;
            // Lines that are entirely comments give null with no warning. For any other line,
            // everything from the first ';' onward is dropped before tokenising.
            if (sLine.Substring(0, 1) == ";") return null;
            if (sLine.IndexOf(";") >= 0) sLine = StringHandling.GetFirstToken(sLine, ";");

            string sSeperator = " ";
            // Tabs become spaces because every token below is split on a single space only.
            if (sLine.IndexOf("\t") >= 0)
            {
                sLine = sLine.Replace("\t", " ");
            }

            //key word 'THEN'
            string sKeyWord = StringHandling.GetFirstToken(sLine, sSeperator);
            // The keyword is kept as written (THEN, ELSE or AND), so ValidateARule can count the
            // THEN and ELSE statements in each rule.
            string sKeyWord2 = sKeyWord;
            sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }

            // object type: link is a general type
            string sObjType = StringHandling.GetFirstToken(sLine, sSeperator);
            string sAssetID = "";
            RuleActionLinkType eObjType = RuleActionLinkType.Link;
            string sParameter = "";

            // If the second token matches, case-sensitively, a name from a VARIABLE line, the line
            // is read in the short form, which has no ID and no parameter. The name is then stored
            // as the LinkID and the link type is set to Tank.
            bool bTankLevel = pVariableList.Contains(sObjType);

            sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }

            // In the full form, the asset ID and then the parameter follow the object type. For
            // 'PUMP P1 STATUS IS OPEN', sAssetID becomes P1, sLine becomes 'STATUS IS OPEN', and
            // sParameter becomes STATUS.
            if (bTankLevel == false)
            {
                // link ID
                sAssetID = StringHandling.GetFirstToken(sLine, sSeperator);
                if (String.IsNullOrEmpty(sAssetID))
                {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": link ID is empty.", MessageCategory.Warning);
                    return null;
                }
                sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
                if (String.IsNullOrEmpty(sLine))
                {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                    return null;
                }

                // Parameter
                sParameter = StringHandling.GetFirstToken(sLine, sSeperator);
                if (String.IsNullOrEmpty(sParameter))
                {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": parameter is empty.", MessageCategory.Warning);
                    return null;
                }
            }

            bool bFind = false;
            if (bTankLevel == true)
            {
                // The short form skips the asset lookup, so bFind is forced to true.
                sAssetID = sObjType;
                eObjType = RuleActionLinkType.Tank;
                bFind = true;
            }
            else
            {
                // determine link type
                switch (sObjType.ToUpper())
                {
                    // LINK accepts the ID of any pipe, pump or valve and stops at the first
                    // collection that contains it. Each lookup compares AssetId exactly, so IDs
                    // are case-sensitive. A null or empty collection leaves bFind unchanged.
                    case ("LINK"):
                        eObjType = RuleActionLinkType.Link;
                        if (sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING")
                        {
                            ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                            return null;
                        }
                        if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                        {
                            bFind = pModelInfo.Pipes.Any(p => p.AssetId == sAssetID);
                        }
                        if (bFind == true) break;
                        if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                        {
                            bFind = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                        }
                        if (bFind == true) break;
                        if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                        {
                            bFind = pModelInfo.Valves.Any(p => p.AssetId == sAssetID);
                        }
                        break;
                    case ("PIPE"):
                        eObjType = RuleActionLinkType.Pipe;
                        // PIPE allows only STATUS. PUMP and VALVE allow both STATUS and SETTING.
                        if (sParameter.ToUpper() != "STATUS")
                        {
                            ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                            return null;
                        }
                        if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                        {
                            bFind = pModelInfo.Pipes.Any(p => p.AssetId == sAssetID);
                        }
                        break;
                    case ("PUMP"):
                        eObjType = RuleActionLinkType.Pump;
                        if (sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING")
                        {
                            ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                            return null;
                        }
                        if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                        {
                            bFind = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                        }
                        break;
                    case ("VALVE"):
                        eObjType = RuleActionLinkType.Valve;
                        if (sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING")
                        {
                            ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                            return null;
                        }
                        if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                        {
                            bFind = pModelInfo.Valves.Any(p => p.AssetId == sAssetID);
                        }
                        break;
                    // Any other object type stops parsing; node types such as TANK or JUNCTION are
                    // not accepted as action targets.
                    default:
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid object type '" + sObjType + "'.", MessageCategory.Warning);
                        return null;
                }
            }

            // bFind is still false here when the ID is in none of the searched collections, or
            // when those collections are null or empty.
            if (bFind == false)
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": could not find link '" + sAssetID + "'.", MessageCategory.Warning);
                return null;
            }

            // In the full form, sLine still starts with the parameter, so one more trim is needed
            // to reach 'IS'. In the short form, sLine already starts with 'IS'.
            if (bTankLevel == false)
            {
                // 'IS'
                sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
                if (String.IsNullOrEmpty(sLine))
                {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                    return null;
                }
            }

            // relation
            string sRelation = StringHandling.GetFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": the relation is empty.", MessageCategory.Warning);
                return null;
            }
            // Actions accept only IS as the relation; ABOVE, BELOW and the symbol relations are
            // accepted only in conditions.
            if (sRelation.ToUpper() != "IS")
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid relation '" + sRelation + "'.", MessageCategory.Warning);
                return null;
            }

            // value
            sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }
            // The value is the whole rest of the line, not only its next token. For a setting,
            // that whole remainder must then pass the numeric-or-PID test below.
            string sValue = sLine;
            if (String.IsNullOrEmpty(sValue))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": the value is empty.", MessageCategory.Warning);
                return null;
            }
            RuleActionStatus eStatus = RuleActionStatus.Open;
            string sSetting = "";
            // STATUS accepts only OPEN or CLOSED, in any case. Any other parameter gives status
            // SetTo and uses the value as the setting. This includes the short variable form,
            // where sParameter stays empty.
            if (sParameter.ToUpper() == "STATUS")
            {
                if (sValue.ToUpper() == "OPEN")
                {
                    eStatus = RuleActionStatus.Open;
                }
                else if (sValue.ToUpper() == "CLOSED")
                {
                    eStatus = RuleActionStatus.Closed;
                }
                else
                {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid value '" + sValue + "'.", MessageCategory.Warning);
                    return null;
                }
            }
            else
            {
                eStatus = RuleActionStatus.SetTo;
                // A setting must be numeric or contain 'PID' somewhere, in any case. For example,
                // '45' and 'pid1' pass, while 'HIGH' is rejected.
                if (StringHandling.IsNumeric(sValue) == false)
                {
                    if (sValue.ToUpper().IndexOf("PID") < 0)
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid setting '" + sValue + "'.", MessageCategory.Warning);
                        return null;
                    }
                }
                sSetting = sValue;
            }

            // A STATUS action leaves Setting empty, and a setting action has status SetTo. RuleID
            // is not set here; Validate assigns it later.
            RuleControl pControl = new RuleControl();
            pControl.KeyWord = sKeyWord2;
            pControl.RuleStatementType = RuleStatementType.Action;
            pControl.Action.LinkType = eObjType;
            pControl.Action.LinkID = sAssetID;
            pControl.Action.Status = eStatus;
            pControl.Action.Setting = sSetting;
            return pControl;
        }
        /// <summary>
        /// Parses one IF, AND or OR condition line into a Condition RuleControl, or returns null
        /// after a warning. Accepted shapes are '&lt;kw&gt; SYSTEM &lt;param&gt; &lt;rel&gt;
        /// &lt;value&gt;', '&lt;kw&gt; &lt;type&gt; &lt;id&gt; &lt;param&gt; &lt;rel&gt;
        /// &lt;value&gt;', and '&lt;kw&gt; &lt;name&gt; &lt;rel&gt; &lt;value&gt;' for a declared
        /// variable or expression name. For example, 'IF TANK T1 LEVEL ABOVE 10' gives type Tank,
        /// asset T1, parameter LEVEL, relation Above and value '10'.
        /// </summary>
        private RuleControl ReadCondition(WaterModelInfo pModelInfo, string sLine, int nLineIndex, List<string> pVariableList, List<string> pExpressionList)
        {
            if (String.IsNullOrWhiteSpace(sLine)) return null;
            sLine = sLine.Trim();
            if (sLine.Length < 1) return null;
            if (sLine.Substring(0, 1) == ";") return null;
            if (sLine.IndexOf(";") >= 0) sLine = StringHandling.GetFirstToken(sLine, ";");

            string sSeperator = " ";
            if (sLine.IndexOf("\t") >= 0)
            {
                sLine = sLine.Replace("\t", " ");
            }

            //key word 'IF/AND/OR'
            string sKeyWord = StringHandling.GetFirstToken(sLine, sSeperator);
            // The keyword is kept as written, so Validate can require IF as the first statement of
            // a rule and ValidateARule can count IF and OR lines.
            string sKeyWord2 = sKeyWord;
            sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }

            // object type: asset type or variable/expression
            string sObjType = StringHandling.GetFirstToken(sLine, sSeperator);
            string sAssetID = "";
            RuleConditionAssetType eObjType;
            bool bFind = false;

            bool bVariable = false;
            bool bExpression = false;
            // SYSTEM has no asset ID, and a variable or expression name replaces both the type and
            // the ID, so only the remaining case reads an ID token here. Variable names are
            // checked before expression names, so a name declared both ways counts as a variable.
            if (sObjType.ToUpper() != "SYSTEM")
            {
                if (pVariableList.Contains(sObjType))
                {
                    bVariable = true;
                }
                else if (pExpressionList.Contains(sObjType))
                {
                    bExpression = true;
                }
                else
                {
                    // Drops the type token; in the asset case, 'TANK T1 LEVEL ABOVE 10' becomes
                    // 'T1 LEVEL ABOVE 10'.
                    sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
                    if (String.IsNullOrEmpty(sLine))
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                        return null;
                    }

                    // asset ID: null for system
                    sAssetID = StringHandling.GetFirstToken(sLine, sSeperator);
                    if (String.IsNullOrEmpty(sAssetID))
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": asset ID is empty.", MessageCategory.Warning);
                        return null;
                    }
                }
            }

            // This trim removes the ID in the asset case, or the first token in the SYSTEM,
            // variable and expression cases. For 'IF SYSTEM CLOCKTIME = 8 AM', sLine becomes
            // 'CLOCKTIME = 8 AM'. For 'IF V1 > 5', it becomes '> 5'.
            sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }

            // parameter
            string sParameter = "";
            // For a name, the name itself becomes the parameter, and the object type is rewritten
            // so that the switch below sees VARIABLE or EXPRESSION. For example, 'IF V1 > 5'
            // stores parameter V1 with type Variable.
            if (bVariable == true)
            {
                sParameter = sObjType;
                sObjType = "Variable";
            }
            else if (bExpression == true)
            {
                sParameter = sObjType;
                sObjType = "Expression";
            }
            else
            {
                sParameter = StringHandling.GetFirstToken(sLine, sSeperator);
                if (String.IsNullOrEmpty(sParameter))
                {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": parameter is empty.", MessageCategory.Warning);
                    return null;
                }
            }

            // determine link type
            switch (sObjType.ToUpper())
            {
                // SYSTEM needs no asset lookup, so bFind is set here. Its parameter must be
                // DEMAND, TIME or CLOCKTIME.
                case ("SYSTEM"):
                    eObjType = RuleConditionAssetType.System;
                    bFind = true;
                    if (sParameter.ToUpper() != "DEMAND" && sParameter.ToUpper() != "TIME" && sParameter.ToUpper() != "CLOCKTIME")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    break;
                // NODE accepts the ID of any junction, tank or reservoir, searching those
                // collections in that order until one matches.
                case ("NODE"):
                    eObjType = RuleConditionAssetType.Node;
                    if (sParameter.ToUpper() != "DEMAND" && sParameter.ToUpper() != "HEAD" && sParameter.ToUpper() != "PRESSURE")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                    {
                        bFind = pModelInfo.Junctions.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFind == true) break;
                    if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
                    {
                        bFind = pModelInfo.Tanks.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFind == true) break;
                    if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
                    {
                        bFind = pModelInfo.Reservoirs.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("JUNCTION"):
                    eObjType = RuleConditionAssetType.Junction;
                    if (sParameter.ToUpper() != "DEMAND" && sParameter.ToUpper() != "HEAD" && sParameter.ToUpper() != "PRESSURE")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                    {
                        bFind = pModelInfo.Junctions.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                // Tank conditions use LEVEL, FILLTIME or DRAINTIME, while junctions, reservoirs
                // and NODE use DEMAND, HEAD or PRESSURE.
                case ("TANK"):
                    eObjType = RuleConditionAssetType.Tank;
                    if (sParameter.ToUpper() != "LEVEL" && sParameter.ToUpper() != "FILLTIME" && sParameter.ToUpper() != "DRAINTIME")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
                    {
                        bFind = pModelInfo.Tanks.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("RESERVOIR"):
                    eObjType = RuleConditionAssetType.Reservoir;
                    if (sParameter.ToUpper() != "DEMAND" && sParameter.ToUpper() != "HEAD" && sParameter.ToUpper() != "PRESSURE")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
                    {
                        bFind = pModelInfo.Reservoirs.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("LINK"):
                    eObjType = RuleConditionAssetType.Link;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                    {
                        bFind = pModelInfo.Pipes.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFind == true) break;
                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                    {
                        bFind = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFind == true) break;
                    if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                    {
                        bFind = pModelInfo.Valves.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("PIPE"):
                    eObjType = RuleConditionAssetType.Pipe;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "STATUS")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                    {
                        bFind = pModelInfo.Pipes.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("PUMP"):
                    eObjType = RuleConditionAssetType.Pump;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                    {
                        bFind = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("VALVE"):
                    eObjType = RuleConditionAssetType.Valve;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                    {
                        bFind = pModelInfo.Valves.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                // The name was already found in one of the declared lists, so no asset lookup is
                // needed.
                case ("VARIABLE"):
                    eObjType = RuleConditionAssetType.Variable;
                    bFind = true;
                    break;
                case ("EXPRESSION"):
                    eObjType = RuleConditionAssetType.Expression;
                    bFind = true;
                    break;
                default:
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid object type '" + sObjType + "'.", MessageCategory.Warning);
                    return null;
            }

            // Reached with false when the ID is in no searched collection, or when those
            // collections are null or empty.
            if (bFind == false)
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": could not find asset '" + sAssetID + "'.", MessageCategory.Warning);
                return null;
            }

            // Asset and SYSTEM lines still start with the parameter, which is trimmed off here.
            // Name lines already start with the relation.
            if (bVariable == false && bExpression == false)
            {
                // relation
                sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
                if (String.IsNullOrEmpty(sLine))
                {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                    return null;
                }
            }

            string sRelation = StringHandling.GetFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": the relation is empty.", MessageCategory.Warning);
                return null;
            }
            CompareFieldOperation eRelation = CompareFieldOperation.IS;
            // Word and symbol forms map to the same relation: = or IS, > or ABOVE, < or BELOW, <>
            // or NOT. The relations >= and <= have only the symbol form.
            switch (sRelation.ToUpper())
            {
                case ("="):
                case ("IS"):
                    eRelation = CompareFieldOperation.IS;
                    break;
                case (">"):
                case ("ABOVE"):
                    eRelation = CompareFieldOperation.Above;
                    break;
                case (">="):
                    eRelation = CompareFieldOperation.AboveEqual;
                    break;
                case ("<"):
                case ("BELOW"):
                    eRelation = CompareFieldOperation.Below;
                    break;
                case ("<="):
                    eRelation = CompareFieldOperation.BelowEqual;
                    break;
                case ("<>"):
                case ("NOT"):
                    eRelation = CompareFieldOperation.NotEqual;
                    break;
                default:
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid relation '" + sRelation + "'.", MessageCategory.Warning);
                    return null;
            }

            // value
            sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }
            // Only the next token is taken as the value. Anything after it is allowed only as an
            // AM or PM suffix on a TIME or CLOCKTIME condition.
            string sValue = StringHandling.GetFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sValue))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": the value is empty.", MessageCategory.Warning);
                return null;
            }
            sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
            // For 'IF SYSTEM CLOCKTIME = 8 AM', the value token is '8' and the remainder is 'AM',
            // which is appended to give '8 AM'. 'IF TANK T1 LEVEL ABOVE 10 20' is rejected because
            // '20' is left over and LEVEL takes no suffix.
            if (String.IsNullOrEmpty(sLine) == false)
            {
                bool bTimeSuffix = false;
                if (String.IsNullOrEmpty(sParameter) == false && (sParameter.ToUpper() == "TIME" || sParameter.ToUpper() == "CLOCKTIME"))
                {
                    bTimeSuffix = sLine.ToUpper() == "AM" || sLine.ToUpper() == "PM";
                }
                if (bTimeSuffix)
                {
                    sValue = sValue + " " + sLine;
                }
                else
                {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                    return null;
                }
            }
            // AssetID stays empty for SYSTEM, variable and expression conditions.
            RuleControl pControl = new RuleControl();
            pControl.KeyWord = sKeyWord2;
            pControl.RuleStatementType = RuleStatementType.Condition;
            pControl.Condition.DataType = eObjType;
            pControl.Condition.AssetID = sAssetID;
            pControl.Condition.Parameter = sParameter;
            pControl.Condition.Relation = eRelation;
            pControl.Condition.Value = sValue;
            return pControl;
        }
        private RuleControl ReadVariable(WaterModelInfo pModelInfo, string sLine, int nLineIndex, List<string> pVariableList, List<string> pExpressionList)
        {
            if (String.IsNullOrWhiteSpace(sLine)) return null;
            sLine = sLine.Trim();
            if (sLine.Length < 1) return null;
            if (sLine.Substring(0, 1) == ";") return null;
            if (sLine.IndexOf(";") >= 0) sLine = StringHandling.GetFirstToken(sLine, ";");

            string sSeperator = " ";
            if (sLine.IndexOf("\t") >= 0)
            {
                sLine = sLine.Replace("\t", " ");
            }

            //key word 'VARIABLE'
            string sKeyWord = StringHandling.GetFirstToken(sLine, sSeperator);
            string sKeyWord2 = sKeyWord;
            sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }
            // The '=' may appear anywhere after the keyword. The name is the next space-separated
            // token, and parsing continues from the text after the first '='.
            if (sLine.IndexOf("=") < 0)
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": missing '='.", MessageCategory.Warning);
                return null;
            }

            // variable name
            string sVariable = StringHandling.GetFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sVariable))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": empty variable name.", MessageCategory.Warning);
                return null;
            }
            sLine = StringHandling.TrimFirstToken(sLine, "=");
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }

            // object type: asset type
            string sObjType = StringHandling.GetFirstToken(sLine, sSeperator);
            string sAssetID = "";
            RuleVariableAssetType eObjType;
            bool bFind = false;
            // SYSTEM and SIMULATION take no asset ID; every other type reads one.
            if (sObjType.ToUpper() != "SYSTEM" && sObjType.ToUpper() != "SIMULATION")
            {
                sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
                if (String.IsNullOrEmpty(sLine))
                {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                    return null;
                }

                // asset ID: null for system
                sAssetID = StringHandling.GetFirstToken(sLine, sSeperator);
                if (String.IsNullOrEmpty(sAssetID))
                {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": asset ID is empty.", MessageCategory.Warning);
                    return null;
                }
            }

            // Removes the ID, or the SYSTEM or SIMULATION token, so that the parameter comes next.
            sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }

            // parameter
            string sParameter = "";
            sParameter = StringHandling.GetFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sParameter))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": parameter is empty.", MessageCategory.Warning);
                return null;
            }

            // determine link type
            switch (sObjType.ToUpper())
            {
                case ("SYSTEM"):
                case ("SIMULATION"):
                    // Both tokens share one branch and one list of parameters; the enum value is
                    // picked from the token.
                    eObjType = sObjType.ToUpper() == "SYSTEM" ? RuleVariableAssetType.System : RuleVariableAssetType.Simulation;
                    bFind = true;
                    if (sParameter.ToUpper() != "DEMAND" && sParameter.ToUpper() != "TIME" && sParameter.ToUpper() != "CLOCKTIME")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    break;
                // NODE checks only that the ID exists among the junctions, tanks and reservoirs;
                // its parameter is not checked against a list.
                case ("NODE"):
                    eObjType = RuleVariableAssetType.Node;
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                    {
                        bFind = pModelInfo.Junctions.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFind == true) break;
                    if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
                    {
                        bFind = pModelInfo.Tanks.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFind == true) break;
                    if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
                    {
                        bFind = pModelInfo.Reservoirs.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("JUNCTION"):
                    eObjType = RuleVariableAssetType.Junction;
                    if (sParameter.ToUpper() != "DEMAND" && sParameter.ToUpper() != "HEAD" && sParameter.ToUpper() != "PRESSURE")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                    {
                        bFind = pModelInfo.Junctions.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("TANK"):
                    eObjType = RuleVariableAssetType.Tank;
                    if (sParameter.ToUpper() != "LEVEL" && sParameter.ToUpper() != "FILLTIME" && sParameter.ToUpper() != "DRAINTIME")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
                    {
                        bFind = pModelInfo.Tanks.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("RESERVOIR"):
                    eObjType = RuleVariableAssetType.Reservoir;
                    if (sParameter.ToUpper() != "DEMAND" && sParameter.ToUpper() != "HEAD" && sParameter.ToUpper() != "PRESSURE")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
                    {
                        bFind = pModelInfo.Reservoirs.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("LINK"):
                    eObjType = RuleVariableAssetType.Link;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                    {
                        bFind = pModelInfo.Pipes.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFind == true) break;
                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                    {
                        bFind = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFind == true) break;
                    if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                    {
                        bFind = pModelInfo.Valves.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("PIPE"):
                    eObjType = RuleVariableAssetType.Pipe;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "STATUS")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                    {
                        bFind = pModelInfo.Pipes.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("PUMP"):
                    eObjType = RuleVariableAssetType.Pump;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                    {
                        bFind = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case ("VALVE"):
                    eObjType = RuleVariableAssetType.Valve;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING")
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                    {
                        bFind = pModelInfo.Valves.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                default:
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid object type '" + sObjType + "'.", MessageCategory.Warning);
                    return null;
            }

            // Reached with false when no searched collection holds the ID, or when those
            // collections are null or empty.
            if (bFind == false)
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": could not find asset '" + sAssetID + "'.", MessageCategory.Warning);
                return null;
            }

            // The name is not added to any list here. The names that other lines can use come from
            // GetVariableList, which scans the whole text.
            RuleControl pControl = new RuleControl();
            pControl.KeyWord = sKeyWord2;
            pControl.RuleStatementType = RuleStatementType.Variable;
            pControl.Variable.Name = sVariable;
            pControl.Variable.DataType = eObjType;
            pControl.Variable.AssetID = sAssetID;
            pControl.Variable.Parameter = sParameter;
            return pControl;
        }
        /// <summary>
        /// Parses 'EXPRESSION &lt;name&gt; = &lt;text&gt;' into an Expression RuleControl. The text
        /// after the first '=' is stored as it stands, without checking the names or operators in
        /// it. For example, 'EXPRESSION E1 = V1 * 2' stores name E1 and the expression text V1 * 2.
        /// </summary>
        private RuleControl ReadExpression(WaterModelInfo pModelInfo, string sLine, int nLineIndex, List<string> pVariableList, List<string> pExpressionList)
        {
            if (String.IsNullOrWhiteSpace(sLine)) return null;
            sLine = sLine.Trim();
            if (sLine.Length < 1) return null;
            if (sLine.Substring(0, 1) == ";") return null;
            if (sLine.IndexOf(";") >= 0) sLine = StringHandling.GetFirstToken(sLine, ";");

            string sSeperator = " ";
            if (sLine.IndexOf("\t") >= 0)
            {
                sLine = sLine.Replace("\t", " ");
            }

            //key word 'EXPRESSION'
            string sKeyWord = StringHandling.GetFirstToken(sLine, sSeperator);
            string sKeyWord2 = sKeyWord;
            sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }
            if (sLine.IndexOf("=") < 0)
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": missing '='.", MessageCategory.Warning);
                return null;
            }

            // expression name
            string sExpression = StringHandling.GetFirstToken(sLine, sSeperator);
            if (String.IsNullOrEmpty(sExpression))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": empty expression name.", MessageCategory.Warning);
                return null;
            }

            sLine = StringHandling.TrimFirstToken(sLine, "=");
            if (String.IsNullOrEmpty(sLine))
            {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                return null;
            }
            string sValue = sLine;

            RuleControl pControl = new RuleControl();
            pControl.KeyWord = sKeyWord2;
            pControl.RuleStatementType = RuleStatementType.Expression;
            pControl.Expression.Name = sExpression;
            pControl.Expression.Expression = sValue;
            return pControl;
        }
        /// <summary>
        /// Parses one line: strips the comment and tabs, then picks a reader by the first keyword,
        /// in any case. RULE and PRIORITY lines are handled here and give a Rule or Priority
        /// RuleControl. Other known keywords pass the cleaned line, keyword included, to the
        /// matching reader. An unknown keyword gives a warning and null; blank and comment lines
        /// give null silently.
        /// </summary>
        private RuleControl ReadLine(WaterModelInfo pModelInfo, string sLine, int nLineIndex, List<string> pVariableList, List<string> pExpressionList)
        {
            if (String.IsNullOrWhiteSpace(sLine)) return null;
            sLine = sLine.Trim();
            if (sLine.Length < 1) return null;
            if (sLine.Substring(0, 1) == ";") return null;
            if (sLine.IndexOf(";") >= 0) sLine = StringHandling.GetFirstToken(sLine, ";");

            string sSeperator = " ";
            if (sLine.IndexOf("\t") >= 0)
            {
                sLine = sLine.Replace("\t", " ");
            }

            string sKeyWord = StringHandling.GetFirstToken(sLine, sSeperator);

            RuleStatementType eRuleStatementType = RuleStatementType.Rule;
            string sRuleID = "";
            int nPriority = 0;

            switch (sKeyWord.ToUpper())
            {
                // RULE must be followed by exactly one token, the rule ID. 'RULE R1' gives RuleID
                // R1, while 'RULE R1 X' is rejected.
                case ("RULE"):
                    eRuleStatementType = RuleStatementType.Rule;
                    sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
                    if (String.IsNullOrEmpty(sLine))
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                        return null;
                    }
                    sRuleID = StringHandling.GetFirstToken(sLine, sSeperator);
                    sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
                    if (String.IsNullOrEmpty(sLine) == false)
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                        return null;
                    }
                    break;
                // The priority must be an integer from 1 to 5 and must be the last token.
                // 'PRIORITY 3' passes, while 'PRIORITY 0', 'PRIORITY 6' and 'PRIORITY 3 X' fail.
                case ("PRIORITY"):
                    eRuleStatementType = RuleStatementType.Priority;
                    sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
                    if (String.IsNullOrEmpty(sLine))
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                        return null;
                    }
                    sKeyWord = StringHandling.GetFirstToken(sLine, sSeperator);
                    nPriority = StringHandling.Str2Int(sKeyWord, 0);
                    if (nPriority < 1 || nPriority > 5)
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": priority should be between 1 to 5.", MessageCategory.Warning);
                        return null;
                    }
                    sLine = StringHandling.TrimFirstToken(sLine, sSeperator);
                    if (String.IsNullOrEmpty(sLine) == false)
                    {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", MessageCategory.Warning);
                        return null;
                    }
                    break;
                case ("IF"):
                case ("OR"):
                    eRuleStatementType = RuleStatementType.Condition;
                    return ReadCondition(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
                case ("THEN"):
                case ("ELSE"):
                    eRuleStatementType = RuleStatementType.Action;
                    return ReadAction(pModelInfo, sLine, nLineIndex, pVariableList);
                // AND is shared by conditions and actions. A line that contains ' IS ' after its
                // first character, in any case, goes to ReadAction; any other line goes to
                // ReadCondition. So 'AND PUMP P2 STATUS IS CLOSED' is read as an action, and 'AND
                // TANK T1 LEVEL BELOW 5' as a condition.
                case ("AND"):
                    if (sLine.ToUpper().IndexOf(sSeperator + "IS" + sSeperator) > 0)
                    {
                        eRuleStatementType = RuleStatementType.Action;
                        return ReadAction(pModelInfo, sLine, nLineIndex, pVariableList);
                    }
                    eRuleStatementType = RuleStatementType.Condition;
                    return ReadCondition(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
                case ("VARIABLE"):
                    eRuleStatementType = RuleStatementType.Variable;
                    return ReadVariable(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
                case ("EXPRESSION"):
                    eRuleStatementType = RuleStatementType.Expression;
                    return ReadExpression(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
                default:
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + " has an invalid keyword '" + sKeyWord + "'.", MessageCategory.Warning);
                    return null;
            }

            // Only RULE and PRIORITY lines reach here. sRuleID is empty for PRIORITY, and
            // nPriority is 0 for RULE.
            RuleControl pControl = new RuleControl();
            pControl.RuleStatementType = eRuleStatementType;
            pControl.RuleID = sRuleID;
            pControl.Priority = nPriority;
            return pControl;
        }
        /// <summary>
        /// Collects the names declared by lines that begin with 'VARIABLE &lt;name&gt; ='. The
        /// match is case-sensitive and needs VARIABLE at the very start of a line, and the name may
        /// contain only word characters. Because the whole text is scanned, a condition or action
        /// may use a variable that is declared further down. Empty input gives an empty list.
        /// </summary>
        private List<String> GetVariableList(string input)
        {
            List<string> pVariableList = new List<string>();
            if (string.IsNullOrEmpty(input)) return pVariableList;

            // Multiline lets ^ match at the start of every line, so 'VARIABLE V1 = TANK T1 LEVEL'
            // on any line yields V1.
            string pattern = @"^VARIABLE\s+(\w+)\s*=";
            Regex regex = new Regex(pattern, RegexOptions.Multiline);
            foreach (Match match in regex.Matches(input))
            {
                if (match.Groups.Count > 1)
                {
                    pVariableList.Add(match.Groups[1].Value);
                }
            }
            return pVariableList;
        }
        /// <summary>
        /// Same scan for 'EXPRESSION &lt;name&gt; = &lt;text&gt;' lines. A declaration is listed
        /// only if at least one character follows the '='.
        /// </summary>
        private List<String> GetExpressionList(string input)
        {
            List<string> pExpressionList = new List<string>();
            if (string.IsNullOrEmpty(input)) return pExpressionList;

            string pattern = @"^EXPRESSION\s+(\w+)\s*=\s*(.+)";
            Regex regex = new Regex(pattern, RegexOptions.Multiline);
            foreach (Match match in regex.Matches(input))
            {
                if (match.Groups.Count > 1)
                {
                    pExpressionList.Add(match.Groups[1].Value);
                }
            }
            return pExpressionList;
        }
        /// <summary>
        /// Parses the line under the caret and opens the statement editor on it; if the user
        /// confirms, that line is replaced with the editor's statement. A line that fails to parse
        /// shows the reader's warning and the editor is not opened. Writing back through the Lines
        /// array rewrites the whole text, which raises TextChanged and marks the form dirty.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(txtControls.Text)) return;
            // GetLineFromCharIndex gives a zero-based index, which is used both to fetch the line
            // and as the line number in any warning ReadLine shows here.
            int nLineIndex = txtControls.GetLineFromCharIndex(txtControls.SelectionStart);
            string sLine = txtControls.Lines[nLineIndex];
            if (String.IsNullOrEmpty(sLine)) return;
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) { ServiceModule.ShowMsg("Digital twin information is empty.", MessageCategory.Warning); return; }
            // Declared names are gathered from the whole text, not only the lines above the caret.
            List<string> pVariableList = GetVariableList(txtControls.Text);
            List<string> pExpressionList = GetExpressionList(txtControls.Text);
            RuleControl pControl = ReadLine(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
            if (pControl == null) return;
            frmRuleControlEdit frm = new frmRuleControlEdit();
            if (!frm.Init(pControl)) return;
            frm.ShowDialog(this);
            if (!frm.m_bOK) return;
            string[] lists = txtControls.Lines;
            lists[nLineIndex] = frm.m_sStatement;
            txtControls.Lines = lists;
        }

        /// <summary>
        /// Finds the asset that the caret line refers to and passes its type code and ID to
        /// AssetModule.SelectAssetByID. When a feature comes back, its data is loaded into
        /// DocWinProperty under the mapped layer name. RULE and EXPRESSION lines return early.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(txtControls.Text)) return;
            int nLineIndex = txtControls.GetLineFromCharIndex(txtControls.SelectionStart);
            string sLine = txtControls.Lines[nLineIndex];
            if (String.IsNullOrEmpty(sLine)) return;
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) { ServiceModule.ShowMsg("Digital twin information is empty.", MessageCategory.Warning); return; }
            List<string> pVariableList = GetVariableList(txtControls.Text);
            List<string> pExpressionList = GetExpressionList(txtControls.Text);
            RuleControl pControl = ReadLine(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
            if (pControl == null) return;
            if (pControl.RuleStatementType == RuleStatementType.Rule || pControl.RuleStatementType == RuleStatementType.Expression) return;
            int nAssetType = -1;
            string sAssetID = "";
            if (pControl.RuleStatementType == RuleStatementType.Condition)
            {
                if (pControl.Condition == null) return;
                nAssetType = pControl.Condition.GetAssetType();
                sAssetID = pControl.Condition.AssetID;
            }
            else if (pControl.RuleStatementType == RuleStatementType.Action)
            {
                if (pControl.Action == null) return;
                nAssetType = pControl.Action.GetAssetType();
                sAssetID = pControl.Action.LinkID;
            }
            else if (pControl.RuleStatementType == RuleStatementType.Variable)
            {
                if (pControl.Action == null) return;
                nAssetType = pControl.Variable.GetAssetType();
                sAssetID = pControl.Variable.AssetID;
            }
            // nAssetType stays -1 when no branch set it, as on PRIORITY lines. An empty ID covers
            // SYSTEM and name-based conditions, so neither triggers a selection.
            if (nAssetType < 0 || String.IsNullOrEmpty(sAssetID)) return;
            Feature pFeature = await AssetModule.AssetModule.SelectAssetByID(nAssetType, sAssetID, true, true);
            if (pFeature != null)
            {
                // The layer name comes from the asset registry's mapping for the same asset type
                // code that was used for the selection.
                string sLayer = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).LayerName;
                await AssetModule.DocWinProperty.Instance.ReadAssetData(nAssetType, sAssetID, pFeature, sLayer);
            }
        }

        /// <summary>
        /// Clearing raises TextChanged, so an emptied box counts as an unsaved change, and Save
        /// would then store an empty rule text.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            txtControls.Clear();
        }

        /// <summary>
        /// Checks the statements of one rule, found by a case-insensitive RuleID match, using the
        /// Order numbers that Validate assigned (0 for the RULE line, 1 for the first statement).
        /// An empty ID passes without any checks. Validate's first call has an empty ID, because no
        /// rule comes before the first RULE line. Each failure shows a warning and returns false.
        /// </summary>
        private bool ValidateARule(string sRuleID, List<RuleControl> pList)
        {
            if (String.IsNullOrEmpty(sRuleID) == false)
            {
                // pRuleList is a deferred query, so each Where and Count below scans pList again.
                IEnumerable<RuleControl> pRuleList = pList.Where(p => p.RuleID.ToUpper() == sRuleID.ToUpper());
                List<RuleControl> pThenList = pRuleList.Where(p => p.KeyWord.ToUpper() == "THEN").ToList();
                // Each rule must have exactly one THEN statement.
                if (pThenList.Count < 1)
                {
                    ServiceModule.ShowMsg("Rule '" + sRuleID + "' doesn't have a THEN action statement.", MessageCategory.Warning);
                    return false;
                }
                else if (pThenList.Count > 1)
                {
                    ServiceModule.ShowMsg("Rule '" + sRuleID + "' has more then one THEN action statements.", MessageCategory.Warning);
                    return false;
                }
                int nOrder = pThenList[0].Order;
                // THEN must have Order 2 or higher, so that at least the IF at Order 1 comes
                // before it.
                if (nOrder < 2)
                {
                    ServiceModule.ShowMsg("Rule '" + sRuleID + "': THEN action statement should not be after IF statement.", MessageCategory.Warning);
                    return false;
                }

                List<RuleControl> pElseList = pRuleList.Where(p => p.KeyWord.ToUpper() == "ELSE").ToList();
                int nElseCount = pElseList.Count;
                if (nElseCount > 1)
                {
                    ServiceModule.ShowMsg("Rule '" + sRuleID + "' has more then one ELSE action statements.", MessageCategory.Warning);
                    return false;
                }
                else if (nElseCount > 0)
                {
                    // An ELSE, if present, must not come before THEN. For example, IF at 1, THEN
                    // at 2 and ELSE at 3 passes, but ELSE at 2 with THEN at 3 fails.
                    if (pElseList[0].Order < nOrder)
                    {
                        ServiceModule.ShowMsg("Rule '" + sRuleID + "': ELSE action statement should not be after THEN statement.", MessageCategory.Warning);
                        return false;
                    }
                }

                // check counts
                int nCountIF = pRuleList.Count(p => p.KeyWord.ToUpper() == "IF");
                // A rule may have at most one IF; any further conditions must use AND or OR.
                if (nCountIF > 1)
                {
                    ServiceModule.ShowMsg("Rule '" + sRuleID + "' has more then one IF condition statements.", MessageCategory.Warning);
                    return false;
                }
                List<RuleControl> pPriorityList = pRuleList.Where(p => p.KeyWord.ToUpper() == "PRIORITY").ToList();
                int nCountPriority = pPriorityList.Count();
                if (nCountPriority > 1)
                {
                    ServiceModule.ShowMsg("Rule '" + sRuleID + "' has more then one PRIORITY statements.", MessageCategory.Warning);
                    return false;
                }
                else if (nCountPriority > 0)
                {
                    // The rule's list includes the RULE line at Order 0, so the last statement has
                    // Order Count-1. For RULE, IF, THEN, ELSE, PRIORITY, Count is 5 and PRIORITY
                    // is at Order 4, which passes; PRIORITY at Order 3 would fail.
                    if (pPriorityList[0].Order < pRuleList.Count() - 1)
                    {
                        ServiceModule.ShowMsg("Rule '" + sRuleID + "': PRIORITY statement should be the last statement.", MessageCategory.Warning);
                        return false;
                    }
                }

                // OR conditions must come before THEN. AND lines get no position check here, since
                // an AND line may be either a condition or an action.
                List<RuleControl> pOrList = pRuleList.Where(p => p.KeyWord.ToUpper() == "OR").ToList();
                if (pOrList.Count > 0)
                {
                    foreach (RuleControl pControl in pOrList)
                    {
                        if (pControl.Order > nOrder)
                        {
                            ServiceModule.ShowMsg("Rule '" + sRuleID + "': OR condition statement should not be after THEN statement.", MessageCategory.Warning);
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Parses every line with ReadLine and stops at the first failure. Going from top to
        /// bottom, each RULE line starts a new group and triggers the checks on the group before
        /// it; the last group is checked after the loop. Returns true for empty text and false when
        /// no model is loaded.
        /// </summary>
        private bool Validate()
        {
            if (String.IsNullOrEmpty(txtControls.Text)) return true;
            if (txtControls.Lines == null) return true;
            int nLinesCount = txtControls.Lines.ToList().Count;
            if (nLinesCount < 1) return true;
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) { MessageBox.Show("Digital twin information is empty."); return false; }
            List<string> pVariableList = GetVariableList(txtControls.Text);
            List<string> pExpressionList = GetExpressionList(txtControls.Text);
            List<RuleControl> pRuleControlList = new List<RuleControl>();
            string sRuleID = "";
            int nOrderIndex = 0;
            for (int i = 0; i < nLinesCount; i++)
            {
                string sLine = txtControls.Lines[i];
                if (String.IsNullOrWhiteSpace(sLine)) continue;
                sLine = sLine.Trim();
                if (sLine.Length < 1) continue;
                // Blank and comment lines are skipped before ReadLine and do not advance the order
                // counter.
                if (sLine.Substring(0, 1) == ";") continue;
                // Warnings raised from here carry the one-based line number i + 1.
                RuleControl pControl = ReadLine(pModelInfo, sLine, i + 1, pVariableList, pExpressionList);
                if (pControl == null)
                {
                    return false;
                }

                // Of ReadLine's results, only RULE lines are given a RuleID, so this branch
                // handles rule headers.
                if (String.IsNullOrEmpty(pControl.RuleID) == false)
                {
                    // Rule IDs must be unique across the whole text, ignoring case; 'R1' and 'r1'
                    // count as duplicates.
                    if (pRuleControlList.Any(p => p.RuleID.ToUpper() == pControl.RuleID.ToUpper()))
                    {
                        ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": Rule ID '" + pControl.RuleID + "' is duplicated.", MessageCategory.Warning);
                        return false;
                    }
                    // A rule is complete once the next RULE line appears, so the previous rule is
                    // checked here, before sRuleID moves on to the new one.
                    if (ValidateARule(sRuleID, pRuleControlList) == false)
                    {
                        return false;
                    }
                    sRuleID = pControl.RuleID;
                    // The order restarts at 0 for the header, so the new rule's statements are
                    // numbered from 1.
                    nOrderIndex = 0;
                }
                else
                {
                    // Lines that contain VARIABLE or EXPRESSION anywhere, in any case, are treated
                    // as declarations: they are not counted in a rule's order and are not tied to
                    // the current rule.
                    if (sLine.ToUpper().IndexOf("VARIABLE") < 0 && sLine.ToUpper().IndexOf("EXPRESSION") < 0)
                    {
                        nOrderIndex++;
                        if (String.IsNullOrEmpty(sRuleID))
                        {
                            ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": this line doesn't belong to any rule.", MessageCategory.Warning);
                            return false;
                        }
                        // The first counted statement of each rule must use the IF keyword.
                        if (nOrderIndex == 1 && (String.IsNullOrEmpty(pControl.KeyWord) || pControl.KeyWord.ToUpper() != "IF"))
                        {
                            ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": rule '" + sRuleID + "' should start with a IF statement.", MessageCategory.Warning);
                            return false;
                        }
                        // The readers do not set RuleID on statements, so each statement is tagged
                        // with the current rule's ID here, which lets ValidateARule find it.
                        pControl.RuleID = sRuleID;
                    }
                }
                // Declarations keep the order the current rule has reached, and RULE lines get 0.
                pControl.Order = nOrderIndex;
                pRuleControlList.Add(pControl);
            }
            // The last rule has no following RULE line to trigger its checks, so it is checked
            // here.
            if (String.IsNullOrEmpty(sRuleID) == false)
            {
                if (pRuleControlList != null)
                {
                    if (ValidateARule(sRuleID, pRuleControlList) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Runs Validate on non-empty text and reports success in a message box. Validate shows its
        /// own warnings on failure, so nothing more is shown here.
        /// </summary>
        private void btnValidate_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(txtControls.Text)) return;
            if (txtControls.Lines == null) return;
            int nLinesCount = txtControls.Lines.ToList().Count;
            if (nLinesCount < 1) return;

            if (Validate())
            {
                MessageBox.Show("Rule-Based controls have been successfully validated.", "Rule-Based Controls");
            }
        }
    }
}
