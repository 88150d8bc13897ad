/*
 * Edits a model's SWMM rule-based control text in a rich text box, colors keywords and comments,
 * and checks the statements against the model's assets. Init loads SWMMModelInfo.RuleBasedControls
 * into the box, and Save or the closing prompt writes the box's text back. Edit and Zoom parse the
 * single line under the caret through ReadLine, which dispatches on the leading keyword to
 * ReadCondition, ReadAction, ReadVariable or ReadExpression. Validate sends every line down the
 * same path and then checks the order of statements in each rule. The m_bActionPart flag is shared
 * between these reads and decides how an AND line is parsed, so it must be set, by IsActionPart or
 * by earlier lines, before such a line is read.
 */
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CyneTra.ModelModule {
    /// <summary>
    /// While the form is open, the rules exist only as text in txtControls; parsed RuleControl
    /// objects are built on demand in local variables and are never kept on the form.
    /// </summary>
    internal class frmSWMMRuleControl : Form {
        /// <summary>
        /// Model whose RuleBasedControls string ReadData loads and SaveData writes. Asset lookups
        /// in Edit, Zoom and Validate use the model from ModelService rather than this field.
        /// </summary>
        SWMMModelInfo m_pModelInfo;
        /// <summary>
        /// Set by any user edit to the text and cleared by a successful save; FormClosing asks
        /// about saving only while it is true.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// True only while Init runs, so the TextChanged raised by loading the stored text neither
        /// marks the form dirty nor enables Save.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// True once a THEN or ELSE line has been read in the current rule, so an AND line is read
        /// as an action.
        /// </summary>
        private bool m_bActionPart = false;
        // List of keywords to highlight
        private string[] keywords = new string[] {
            "RULE", "IF", "THEN", "ELSE",
            "GAGE", "NODE", "LINK", "CONDUIT", "PUMP", "ORIFICE", "WEIR", "OUTLET",
            "STATUS", "CURVE", "SIMULATION", "SETTING", "TIMESERIES", "PID",
            "DEPTH", "FLOW", "TIME", "VARIABLE", "EXPRESSION"
        };

        /// <summary>
        /// Only builds the controls; Init must be called before the form is used, because
        /// m_pModelInfo stays null until then and ReadData and SaveData read through it.
        /// </summary>
        public frmSWMMRuleControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false only if ReadData does. On success the loaded text counts as unchanged, so
        /// Save starts disabled and stays so until the first edit.
        /// </summary>
        public bool Init(SWMMModelInfo pModelInfo) {
            m_bInit = true;

            m_pModelInfo = pModelInfo;
            if (!ReadData()) {
                return false;
            }

            // Both flags are reset only after ReadData, so any TextChanged raised while the text
            // was being loaded has already been ignored.
            m_bDirty = false;
            m_bInit = false;

            btnSave.Enabled = false;

            return true;
        }

        /// <summary>
        /// Copies the stored rule text into the box as it is and colors it once, whatever its
        /// length; TextChanged, by contrast, stops recoloring above 500 characters. Always returns
        /// true.
        /// </summary>
        private bool ReadData() {
            string sRule = m_pModelInfo.RuleBasedControls;
            txtControls.Text = sRule;

            ColorCodeText();

            return true;
        }

        /// <summary>
        /// Writes the box text back without checking it; Validate runs only from the Validate
        /// button, not here. Always returns true.
        /// </summary>
        private bool SaveData() {
            m_pModelInfo.RuleBasedControls = txtControls.Text;

            return true;
        }

        #region *** buttons ***
        /// <summary>
        /// Save is disabled again so the button reflects m_bDirty; the next edit enables it again
        /// through TextChanged.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e) {
            if (SaveData()) {
                m_bDirty = false;
                btnSave.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on every change to the box, including changes made by Add, Edit and Clear, so all
        /// of them mark the form dirty.
        /// </summary>
        private void txtControls_TextChanged(object sender, EventArgs e) {
            // Ignored during Init so that loading does not count as an edit.
            if (m_bInit) return;

            m_bDirty = true;
            btnSave.Enabled = true;

            // Empty text has nothing to color; the form is still marked dirty above, so clearing
            // the box can be saved.
            if (string.IsNullOrEmpty(txtControls.Text)) return;
            // Texts longer than 500 characters are not recolored on each keystroke, so they keep
            // whatever colors they already had.
            if (txtControls.Text.Length > 500) return;

            ColorCodeText();
        }

        // Highlight the text
        private void ColorCodeText() {
            // Save the current cursor position and selection
            int selectionStart = txtControls.SelectionStart;
            int selectionLength = txtControls.SelectionLength;
            // The two highlight methods move the selection to each match in turn, which is why the
            // user's selection is saved beforehand and put back afterwards.
            txtControls.SelectAll();

            // Comments are colored after keywords, so a keyword inside a ';' comment ends up
            // green, not blue.
            HighlightKeywords();
            HighlightComments();

            // Restore the cursor position and selection
            txtControls.SelectionStart = selectionStart;
            txtControls.SelectionLength = selectionLength;
            // Set the color back to default for normal text
            txtControls.SelectionColor = System.Drawing.Color.Black;
        }

        // Function to highlight keywords
        private void HighlightKeywords() {
            // Each keyword is matched as a whole word, with \b on both sides, against an
            // upper-cased copy of the text, so 'then' and 'Then' are colored as well. 'NODE_1'
            // does not match, because '_' is a word character and leaves no boundary after NODE.
            // The match positions found in the copy are applied to the box's own text.
            foreach (var keyword in keywords) {
                // The keywords contain only letters, so they go into the pattern unescaped.
                var regex = new Regex("\\b" + keyword + "\\b");
                var matches = regex.Matches(txtControls.Text.ToUpper());
                foreach (Match match in matches) {
                    txtControls.Select(match.Index, match.Length);
                    txtControls.SelectionColor = System.Drawing.Color.Blue;
                }
            }
        }

        // Highlight comments starting with ';'
        private void HighlightComments() {
            // With Multiline, $ matches at each line end and .* does not cross a newline, so each
            // match runs from a ';' to the end of its own line. For 'THEN PUMP P1 STATUS = ON ;
            // start' only '; start' turns green.
            var regex = new Regex(";.*$", RegexOptions.Multiline);
            var matches = regex.Matches(txtControls.Text);
            foreach (Match match in matches) {
                txtControls.Select(match.Index, match.Length);
                txtControls.SelectionColor = System.Drawing.Color.Green;
            }
        }


        /// <summary>
        /// Yes saves, logs the edit and lets the form close; No closes without saving; Cancel, or a
        /// save that reports failure, keeps the form open. A form with no unsaved edits closes
        /// without asking.
        /// </summary>
        private void frmRuleControl_FormClosing(object sender, FormClosingEventArgs e) {
            if (!m_bDirty) return;

            var dbRes = MessageBox.Show("Do you want to save changes of the control data?", "Rule-Based Controls", MessageBoxButtons.YesNoCancel);
            if (dbRes == DialogResult.Yes) {
                if (!SaveData()) {
                    e.Cancel = true;
                } else {
                    m_bDirty = false;
                    // The log entry is written only on this path; the Save button writes none.
                    Logger.AddLog(LogArea.Modeling, LogAction.Edit, "Control", "", "Edit rule-based control.");
                }
            } else if (dbRes == DialogResult.Cancel) {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Opens the statement editor on a new, empty RuleControl and adds the statement it builds
        /// as a new last line; nothing is inserted at the caret. If the editor closes without OK,
        /// the text is left as it was.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e) {
            frmSWMMRuleControlEdit pForm = new frmSWMMRuleControlEdit();
            var pControl = new RuleControl();
            if (!pForm.Init(pControl)) return;

            pForm.ShowDialog(this);
            if (!pForm.m_bOK) return;

            string sText = txtControls.Text;
            if (string.IsNullOrEmpty(sText)) {
                // An empty box takes the statement on its own, so no blank first line is created.
                sText = pForm.m_sStatement;
            } else {
                sText = sText + Environment.NewLine + pForm.m_sStatement;
            }

            // Assigning Text raises TextChanged, which marks the form dirty and recolors the text.
            txtControls.Text = sText;
        }

        private RuleControl ReadAction(SWMMModelInfo pModelInfo, string sLine, int nLineIndex) {
            if (string.IsNullOrWhiteSpace(sLine)) return null;

            sLine = sLine.Trim();
            if (sLine.Length < 1) return null;

            // A line that starts with ';' is a whole-line comment.
            if (sLine.Substring(0, 1) == ";") return null;

            // Text from the first ';' onward is an inline comment and is dropped before the fields
            // are read.
            if (sLine.IndexOf(";") >= 0) sLine = sLine.GetFirstToken(";");

            string sToken = " ";
            // Tabs become spaces so that the single-space delimiter also splits fields separated
            // by tabs.
            if (sLine.IndexOf("\t") >= 0) {
                sLine = sLine.Replace("\t", " ");
            }

            // The leading keyword (THEN, ELSE or AND) is kept on the result, because Validate
            // tells THEN actions from ELSE actions by this value.
            string sLastKeyWord = sLine.GetFirstToken(sToken);
            var sKeyWord = sLastKeyWord;

            sLine = sLine.TrimFirstToken(sToken);
            // Each field must be followed by more text; a line that stops early, such as 'THEN
            // PUMP', fails here with invalid syntax.
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }

            // The object type, for example PUMP, which the switch below checks against the
            // supported link types.
            string sDataType = sLine.GetFirstToken(sToken);

            string sAssetID = "";

            sLine = sLine.TrimFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }

            // The link ID, looked up later in the model collection that matches the type.
            sAssetID = sLine.GetFirstToken(sToken);
            if (string.IsNullOrEmpty(sAssetID)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": link ID is empty.", Core.Common.MessageCategory.Warning);
                return null;
            }

            sLine = sLine.TrimFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }

            RuleActionLinkType nLinkType;
            // The parameter being set; which names are allowed depends on the type.
            string sParameter = sLine.GetFirstToken(sToken);
            if (string.IsNullOrEmpty(sParameter)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": parameter is empty.", Core.Common.MessageCategory.Warning);
                return null;
            }

            // bFlag becomes true only when the ID is found in the collection for the named type.
            // An empty or null collection leaves it false, and the line is then reported as naming
            // an unknown link.
            bool bFlag = false;
            switch (sDataType.ToUpper()) {
                // Conduits accept only STATUS; pumps, orifices, weirs and outlets also accept
                // SETTING.
                case "CONDUIT":
                    nLinkType = RuleActionLinkType.Conduit;
                    if (sParameter.ToUpper() != "STATUS") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0) {
                        // IDs are compared with ==, so the match is exact and case-sensitive: 'p1'
                        // does not find an asset 'P1'.
                        bFlag = pModelInfo.Conduits.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "PUMP":
                    nLinkType = RuleActionLinkType.Pump;
                    if (sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0) {
                        bFlag = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "ORIFICE":
                    nLinkType = RuleActionLinkType.Orifice;
                    if (sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0) {
                        bFlag = pModelInfo.Orifices.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "WEIR":
                    nLinkType = RuleActionLinkType.Weir;
                    if (sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0) {
                        bFlag = pModelInfo.Weirs.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "OUTLET":
                    nLinkType = RuleActionLinkType.Outlet;
                    if (sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0) {
                        bFlag = pModelInfo.Outlets.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                default:
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid object type '" + sDataType + "'.", Core.Common.MessageCategory.Warning);
                    return null;
            }
            // This runs only after the parameter test, so a bad parameter is reported before a
            // missing link.
            if (!bFlag) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": could not find link '" + sAssetID + "'.", Core.Common.MessageCategory.Warning);
                return null;
            }

            sLine = sLine.TrimFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }

            string sRelation = sLine.GetFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": the relation is empty.", Core.Common.MessageCategory.Warning);
                return null;
            }
            // An action only assigns a value, so '=' is the only relation accepted.
            if (sRelation.ToUpper() != "=") {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid relation '" + sRelation + "'.", Core.Common.MessageCategory.Warning);
                return null;
            }

            sLine = sLine.TrimFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }

            // The value is everything left on the line, spaces included, so a setting made of
            // several fields after PID stays in one string.
            string sValue = sLine;
            if (string.IsNullOrEmpty(sValue)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": the value is empty.", Core.Common.MessageCategory.Warning);
                return null;
            }

            RuleActionStatus nStatus;
            string sSetting = "";
            // STATUS values map ON or OPEN to Open and OFF or CLOSED to Closed, ignoring case; any
            // other word is rejected.
            if (sParameter.ToUpper() == "STATUS") {
                if (sValue.ToUpper() == "OPEN" || sValue.ToUpper() == "ON") {
                    nStatus = RuleActionStatus.Open;
                } else if (sValue.ToUpper() == "CLOSED" || sValue.ToUpper() == "OFF") {
                    nStatus = RuleActionStatus.Closed;
                } else {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid value '" + sValue + "'.", Core.Common.MessageCategory.Warning);
                    return null;
                }
            } else {
                // A SETTING value must be numeric or contain 'PID' somewhere, for example '0.75'
                // or 'PID 0.1 0.1 0.0'. The text is stored as written, not converted to a number.
                nStatus = RuleActionStatus.Setting;
                if (!StringHandling.IsNumeric(sValue)) {
                    if (sValue.ToUpper().IndexOf("PID") < 0) {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid setting '" + sValue + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }
                }

                sSetting = sValue;
            }

            // The nested initializer sets members on the Action object the new RuleControl already
            // holds; it does not create a new one.
            var pResult = new RuleControl {
                KeyWord = sLastKeyWord,
                RuleStatementType = RuleStatementType.Action,
                Action = {
                    LinkType = nLinkType,
                    LinkID = sAssetID,
                    Status = nStatus,
                    Setting = sSetting
                }
            };

            return pResult;
        }

        private RuleControl ReadCondition(SWMMModelInfo pModelInfo, string sLine, int nLineIndex, List<string> pVariableList, List<string> pExpressionList) {
            if (string.IsNullOrWhiteSpace(sLine)) return null;

            sLine = sLine.Trim();
            if (sLine.Length < 1) return null;

            if (sLine.Substring(0, 1) == ";") return null;

            if (sLine.IndexOf(";") >= 0) sLine = sLine.GetFirstToken(";");

            string sToken = " ";
            if (sLine.IndexOf("\t") >= 0) {
                sLine = sLine.Replace("\t", " ");
            }

            string sLastKeyWord = sLine.GetFirstToken(sToken);
            var sKeyWord = sLastKeyWord;

            sLine = sLine.TrimFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }

            string sDataType = sLine.GetFirstToken(sToken);

            string sAssetID = "";
            RuleConditionAssetType nCondAsset;
            bool bFlag = false;
            bool bVariable = false;
            bool bExpression = false;
            // Only object types read an asset ID here. SIMULATION and declared names skip that
            // step, which changes how many fields come before the relation.
            if (sDataType.ToUpper() != "SIMULATION") {
                // Names are matched case-sensitively against the lists built by GetVariableList
                // and GetExpressionList. A name that appears in both lists is treated as a
                // variable, because that list is checked first.
                if (pVariableList.Contains(sDataType)) {
                    bVariable = true;
                } else if (pExpressionList.Contains(sDataType)) {
                    bExpression = true;
                } else {
                    sLine = sLine.TrimFirstToken(sToken);
                    if (string.IsNullOrEmpty(sLine)) {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    sAssetID = sLine.GetFirstToken(sToken);
                    if (string.IsNullOrEmpty(sAssetID)) {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": asset ID is empty.", Core.Common.MessageCategory.Warning);
                        return null;
                    }
                }
            }

            // Drops the field just read: the ID for object types, SIMULATION itself, or the
            // declared name. For 'AND V1 >= 3' this leaves '>= 3'; for 'IF NODE J1 DEPTH > 2.5' it
            // leaves 'DEPTH > 2.5'.
            sLine = sLine.TrimFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }

            string sParameter = "";
            // A declared name becomes the parameter, and the type is rewritten so that the switch
            // below takes its VARIABLE or EXPRESSION case, where no asset lookup happens.
            if (bVariable) {
                sParameter = sDataType;
                sDataType = "Variable";
            } else if (bExpression) {
                sParameter = sDataType;
                sDataType = "Expression";
            } else {
                sParameter = sLine.GetFirstToken(sToken);
                if (string.IsNullOrEmpty(sParameter)) {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": parameter is empty.", Core.Common.MessageCategory.Warning);
                    return null;
                }
            }
            // Each case checks the parameter against the names allowed for that type, ignoring
            // case, and then looks the ID up in the model.
            switch (sDataType.ToUpper()) {
                case "SIMULATION":
                    nCondAsset = RuleConditionAssetType.Simulation;
                    // SIMULATION names no asset, so bFlag is set at once.
                    bFlag = true;
                    if (sParameter.ToUpper() != "TIME" && sParameter.ToUpper() != "DATE" && sParameter.ToUpper() != "MONTH" && sParameter.ToUpper() != "DAY" && sParameter.ToUpper() != "CLOCKTIME") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }
                    break;
                case "NODE":
                    nCondAsset = RuleConditionAssetType.Node;
                    if (sParameter.ToUpper() != "DEPTH" && sParameter.ToUpper() != "MAXDEPTH" && sParameter.ToUpper() != "HEAD" && sParameter.ToUpper() != "VOLUME" && sParameter.ToUpper() != "INFLOW") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    // A NODE ID is searched in junctions, then outfalls, dividers and storages,
                    // stopping at the first collection that contains it.
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0) {
                        bFlag = pModelInfo.Junctions.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0) {
                        bFlag = pModelInfo.Outfalls.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0) {
                        bFlag = pModelInfo.Dividers.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0) {
                        bFlag = pModelInfo.Storages.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "LINK":
                    nCondAsset = RuleConditionAssetType.Link;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "FULLFLOW" && sParameter.ToUpper() != "DEPTH" && sParameter.ToUpper() != "MAXDEPTH" &&
                        sParameter.ToUpper() != "VELOCITY" && sParameter.ToUpper() != "LENGTH" && sParameter.ToUpper() != "SLOPE" && sParameter.ToUpper() != "STATUS" &&
                        sParameter.ToUpper() != "TIMEOPEN" && sParameter.ToUpper() != "TIMECLOSED") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    // A LINK ID is searched in conduits, pumps, orifices, weirs and outlets, in
                    // that order, and the search stops at the first hit.
                    if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0) {
                        bFlag = pModelInfo.Conduits.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0) {
                        bFlag = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0) {
                        bFlag = pModelInfo.Orifices.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0) {
                        bFlag = pModelInfo.Weirs.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0) {
                        bFlag = pModelInfo.Outlets.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                // CONDUIT allows the same parameters as LINK, but its ID is looked up among
                // conduits only.
                case "CONDUIT":
                    nCondAsset = RuleConditionAssetType.Conduit;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "FULLFLOW" && sParameter.ToUpper() != "DEPTH" && sParameter.ToUpper() != "MAXDEPTH" &&
                        sParameter.ToUpper() != "VELOCITY" && sParameter.ToUpper() != "LENGTH" && sParameter.ToUpper() != "SLOPE" && sParameter.ToUpper() != "STATUS" &&
                        sParameter.ToUpper() != "TIMEOPEN" && sParameter.ToUpper() != "TIMECLOSED") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0) {
                        bFlag = pModelInfo.Conduits.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "PUMP":
                    nCondAsset = RuleConditionAssetType.Pump;
                    if (sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING" && sParameter.ToUpper() != "FLOW") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0) {
                        bFlag = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "ORIFICE":
                    nCondAsset = RuleConditionAssetType.Orifice;
                    if (sParameter.ToUpper() != "SETTING") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0) {
                        bFlag = pModelInfo.Orifices.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "WEIR":
                    nCondAsset = RuleConditionAssetType.Weir;
                    if (sParameter.ToUpper() != "SETTING") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0) {
                        bFlag = pModelInfo.Weirs.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "OUTLET":
                    nCondAsset = RuleConditionAssetType.Outlet;
                    if (sParameter.ToUpper() != "SETTING") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0) {
                        bFlag = pModelInfo.Outlets.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "GAGE":
                    nCondAsset = RuleConditionAssetType.Gage;
                    // The parameter must contain HR_DEPTH after at least one character.
                    // '6-HR_DEPTH' passes, because it is found at index 2, while a bare 'HR_DEPTH'
                    // is found at index 0 and is rejected.
                    if (sParameter.ToUpper().IndexOf("HR_DEPTH") < 1) {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0) {
                        bFlag = pModelInfo.Raingages.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "VARIABLE":
                    nCondAsset = RuleConditionAssetType.Variable;
                    bFlag = true;
                    break;
                case "EXPRESSION":
                    nCondAsset = RuleConditionAssetType.Expression;
                    bFlag = true;
                    break;
                default:
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid object type '" + sDataType + "'.", Core.Common.MessageCategory.Warning);
                    return null;
            }

            // SIMULATION, variables and expressions have set bFlag already, so this message only
            // appears for object types whose ID was not found.
            if (!bFlag) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": could not find asset '" + sAssetID + "'.", Core.Common.MessageCategory.Warning);
                return null;
            }

            // For object types the parameter is still at the front of the line and is dropped now.
            // For declared names the relation is already first.
            if (!bVariable && !bExpression) {
                sLine = sLine.TrimFirstToken(sToken);
                if (string.IsNullOrEmpty(sLine)) {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                    return null;
                }
            }

            string sRelation = sLine.GetFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": the relation is empty.", Core.Common.MessageCategory.Warning);
                return null;
            }

            CompareFieldOperation nRelation;
            // Word forms map to the same operations as the symbols: IS to =, ABOVE to >, BELOW to
            // <, NOT to <>. The >= and <= relations have no word forms.
            switch (sRelation.ToUpper()) {
                case "=":
                case "IS":
                    nRelation = CompareFieldOperation.EqualTo;
                    break;
                case ">":
                case "ABOVE":
                    nRelation = CompareFieldOperation.GreaterThan;
                    break;
                case ">=":
                    nRelation = CompareFieldOperation.GreaterThanEqualTo;
                    break;
                case "<":
                case "BELOW":
                    nRelation = CompareFieldOperation.LessThan;
                    break;
                case "<=":
                    nRelation = CompareFieldOperation.LessThanEqualTo;
                    break;
                case "<>":
                case "NOT":
                    nRelation = CompareFieldOperation.NotEqualTo;
                    break;
                default:
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid relation '" + sRelation + "'.", Core.Common.MessageCategory.Warning);
                    return null;
            }

            sLine = sLine.TrimFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }

            // The value is the rest of the line as text, spaces included; it is not parsed or
            // checked against the parameter.
            string sValue = sLine;
            if (string.IsNullOrEmpty(sValue)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": the value is empty.", Core.Common.MessageCategory.Warning);
                return null;
            }

            // The nested initializer fills the Condition object the RuleControl already holds.
            // AssetID stays empty for SIMULATION and for named conditions.
            var pResult = new RuleControl {
                KeyWord = sLastKeyWord,
                RuleStatementType = RuleStatementType.Condition,
                Condition = {
                    DataType = nCondAsset,
                    AssetID = sAssetID,
                    Parameter = sParameter,
                    Relation = nRelation,
                    Value = sValue
                }
            };
            return pResult;
        }

        private RuleControl ReadVariable(SWMMModelInfo pModelInfo, string sLine, int nLineIndex, List<string> pVariableList, List<string> pExpressionList) {
            if (string.IsNullOrWhiteSpace(sLine)) return null;

            sLine = sLine.Trim();
            if (sLine.Length < 1) return null;

            if (sLine.Substring(0, 1) == ";") return null;

            if (sLine.IndexOf(";") >= 0) sLine = sLine.GetFirstToken(";");

            string sToken = " ";
            if (sLine.IndexOf("\t") >= 0) {
                sLine = sLine.Replace("\t", " ");
            }

            string sLastKeyWord = sLine.GetFirstToken(sToken);
            var sKeyWord = sLastKeyWord;

            sLine = sLine.TrimFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }
            // An '=' must appear somewhere in the rest of the line before the name is read.
            if (sLine.IndexOf("=") < 0) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": missing '='.", Core.Common.MessageCategory.Warning);
                return null;
            }

            // The name is the first field after VARIABLE; GetVariableList finds names in the whole
            // text with its own pattern, and those are the names ReadCondition accepts.
            string sVarName = sLine.GetFirstToken(sToken);
            if (string.IsNullOrEmpty(sVarName)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": empty variable name.", Core.Common.MessageCategory.Warning);
                return null;
            }

            // Drops the text up to and including the first '=', which leaves the source
            // description, for example 'NODE J1 DEPTH'.
            sLine = sLine.TrimFirstToken("=");
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }

            string sDataType = sLine.GetFirstToken(sToken);
            string sAssetID = "";
            // SIMULATION sources have no asset ID, so one field fewer is read before the
            // parameter.
            if (sDataType.ToUpper() != "SIMULATION") {
                sLine = sLine.TrimFirstToken(sToken);
                if (string.IsNullOrEmpty(sLine)) {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                    return null;
                }

                sAssetID = sLine.GetFirstToken(sToken);
                if (string.IsNullOrEmpty(sAssetID)) {
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": asset ID is empty.", Core.Common.MessageCategory.Warning);
                    return null;
                }
            }

            // Drops the ID, or SIMULATION itself, so that the parameter comes next.
            sLine = sLine.TrimFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }

            RuleVariableAssetType nVarAsset;
            string sParameter = "";
            sParameter = sLine.GetFirstToken(sToken);
            if (string.IsNullOrEmpty(sParameter)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": parameter is empty.", Core.Common.MessageCategory.Warning);
                return null;
            }

            bool bFlag = false;
            // Each type allows the same parameters and is looked up in the same collections as in
            // ReadCondition, including the ordered NODE and LINK searches.
            switch (sDataType.ToUpper()) {
                case "SIMULATION":
                    nVarAsset = RuleVariableAssetType.Simulation;
                    bFlag = true;
                    if (sParameter.ToUpper() != "TIME" && sParameter.ToUpper() != "DATE" && sParameter.ToUpper() != "MONTH" && sParameter.ToUpper() != "DAY" && sParameter.ToUpper() != "CLOCKTIME") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }
                    break;
                case "NODE":
                    nVarAsset = RuleVariableAssetType.Node;
                    if (sParameter.ToUpper() != "DEPTH" && sParameter.ToUpper() != "MAXDEPTH" && sParameter.ToUpper() != "HEAD" && sParameter.ToUpper() != "VOLUME" && sParameter.ToUpper() != "INFLOW") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0) {
                        bFlag = pModelInfo.Junctions.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0) {
                        bFlag = pModelInfo.Outfalls.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0) {
                        bFlag = pModelInfo.Dividers.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0) {
                        bFlag = pModelInfo.Storages.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "LINK":
                    nVarAsset = RuleVariableAssetType.Link;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "FULLFLOW" && sParameter.ToUpper() != "DEPTH" && sParameter.ToUpper() != "MAXDEPTH" &&
                        sParameter.ToUpper() != "VELOCITY" && sParameter.ToUpper() != "LENGTH" && sParameter.ToUpper() != "SLOPE" && sParameter.ToUpper() != "STATUS" &&
                        sParameter.ToUpper() != "TIMEOPEN" && sParameter.ToUpper() != "TIMECLOSED") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0) {
                        bFlag = pModelInfo.Conduits.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0) {
                        bFlag = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0) {
                        bFlag = pModelInfo.Orifices.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0) {
                        bFlag = pModelInfo.Weirs.Any(p => p.AssetId == sAssetID);
                    }
                    if (bFlag) break;

                    if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0) {
                        bFlag = pModelInfo.Outlets.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "CONDUIT":
                    nVarAsset = RuleVariableAssetType.Conduit;
                    if (sParameter.ToUpper() != "FLOW" && sParameter.ToUpper() != "FULLFLOW" && sParameter.ToUpper() != "DEPTH" && sParameter.ToUpper() != "MAXDEPTH" &&
                        sParameter.ToUpper() != "VELOCITY" && sParameter.ToUpper() != "LENGTH" && sParameter.ToUpper() != "SLOPE" && sParameter.ToUpper() != "STATUS" &&
                        sParameter.ToUpper() != "TIMEOPEN" && sParameter.ToUpper() != "TIMECLOSED") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0) {
                        bFlag = pModelInfo.Conduits.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "PUMP":
                    nVarAsset = RuleVariableAssetType.Pump;
                    if (sParameter.ToUpper() != "STATUS" && sParameter.ToUpper() != "SETTING" && sParameter.ToUpper() != "FLOW") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0) {
                        bFlag = pModelInfo.Pumps.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "ORIFICE":
                    nVarAsset = RuleVariableAssetType.Orifice;
                    if (sParameter.ToUpper() != "SETTING") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0) {
                        bFlag = pModelInfo.Orifices.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "WEIR":
                    nVarAsset = RuleVariableAssetType.Weir;
                    if (sParameter.ToUpper() != "SETTING") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0) {
                        bFlag = pModelInfo.Weirs.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "OUTLET":
                    nVarAsset = RuleVariableAssetType.Outlet;
                    if (sParameter.ToUpper() != "SETTING") {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0) {
                        bFlag = pModelInfo.Outlets.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                case "GAGE":
                    nVarAsset = RuleVariableAssetType.Gage;
                    // Here the parameter must contain '-HR_DEPTH' at index 1 or later;
                    // '6-HR_DEPTH' has it at index 1 and passes.
                    if (sParameter.ToUpper().IndexOf("-HR_DEPTH") < 1) {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid parameter '" + sParameter + "'.", Core.Common.MessageCategory.Warning);
                        return null;
                    }
                    if (pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0) {
                        bFlag = pModelInfo.Raingages.Any(p => p.AssetId == sAssetID);
                    }
                    break;
                default:
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid object type '" + sDataType + "'.", Core.Common.MessageCategory.Warning);
                    return null;
            }

            // SIMULATION sets bFlag itself; other types fail here when none of the collections
            // searched holds the ID.
            if (!bFlag) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": could not find asset '" + sAssetID + "'.", Core.Common.MessageCategory.Warning);
                return null;
            }

            // The nested initializer fills the Variable object the RuleControl already holds.
            var pResult = new RuleControl {
                KeyWord = sLastKeyWord,
                RuleStatementType = RuleStatementType.Variable,
                Variable = {
                    Name = sVarName,
                    DataType = nVarAsset,
                    AssetID = sAssetID,
                    Parameter = sParameter
                }
            };

            return pResult;
        }

        /// <summary>
        /// Parses 'EXPRESSION &lt;name&gt; = &lt;formula&gt;', for example 'EXPRESSION E1 = V1 +
        /// V2', and stores the name together with the formula text after the first '='. The formula
        /// itself is not parsed, and the names it uses are not checked.
        /// </summary>
        private RuleControl ReadExpression(SWMMModelInfo pModelInfo, string sLine, int nLineIndex, List<string> pVariableList, List<string> pExpressionList) {
            if (string.IsNullOrWhiteSpace(sLine)) return null;

            sLine = sLine.Trim();
            if (sLine.Length < 1) return null;

            if (sLine.Substring(0, 1) == ";") return null;

            if (sLine.IndexOf(";") >= 0) sLine = sLine.GetFirstToken(";");

            string sToken = " ";
            if (sLine.IndexOf("\t") >= 0) {
                sLine = sLine.Replace("\t", " ");
            }

            string sLastKeyWord = sLine.GetFirstToken(sToken);
            var sKeyWord = sLastKeyWord;

            sLine = sLine.TrimFirstToken(sToken);
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }
            if (sLine.IndexOf("=") < 0) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": missing '='.", Core.Common.MessageCategory.Warning);
                return null;
            }

            string sVarName = sLine.GetFirstToken(sToken);
            if (string.IsNullOrEmpty(sVarName)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": empty expression name.", Core.Common.MessageCategory.Warning);
                return null;
            }

            sLine = sLine.TrimFirstToken("=");
            if (string.IsNullOrEmpty(sLine)) {
                ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                return null;
            }
            // Everything after the '=' is the formula, spaces included.
            string sExpression = sLine;

            // The nested initializer fills the Expression object the RuleControl already holds.
            var pResult = new RuleControl {
                KeyWord = sLastKeyWord,
                RuleStatementType = RuleStatementType.Expression,
                Expression = {
                    Name = sVarName,
                    Expression = sExpression
                }
            };
            return pResult;
        }

        /// <summary>
        /// Entry point for parsing one line, which dispatches on the first field. RULE and PRIORITY
        /// are handled here. IF, OR, THEN, ELSE, AND, VARIABLE and EXPRESSION are handed to the
        /// reader for that statement, which receives the cleaned line with its keyword still at the
        /// front. An unknown keyword shows a warning and returns null; blank and comment lines
        /// return null with no message.
        /// </summary>
        private RuleControl ReadLine(SWMMModelInfo pModelInfo, string sLine, int nLineIndex, List<string> pVariableList, List<string> pExpressionList) {
            if (string.IsNullOrWhiteSpace(sLine)) return null;

            sLine = sLine.Trim();
            if (sLine.Length < 1) return null;

            if (sLine.Substring(0, 1) == ";") return null;

            if (sLine.IndexOf(";") >= 0) sLine = sLine.GetFirstToken(";");

            string sToken = " ";
            if (sLine.IndexOf("\t") >= 0) {
                sLine = sLine.Replace("\t", " ");
            }

            string sKeyWord = sLine.GetFirstToken(sToken);

            RuleStatementType nRuleType = RuleStatementType.Rule;
            string sRuleID = "";
            int nPriority = 0;
            // Keywords are matched ignoring case, as are the readers' type and parameter checks;
            // asset IDs are the only case-sensitive part.
            switch (sKeyWord.ToUpper()) {
                case "RULE":
                    nRuleType = RuleStatementType.Rule;
                    // A new rule starts in its condition part, so an AND that follows is read as a
                    // condition until a THEN or ELSE appears.
                    m_bActionPart = false;
                    sLine = sLine.TrimFirstToken(sToken);
                    if (string.IsNullOrEmpty(sLine)) {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    // A rule line must be exactly 'RULE <id>'; an extra field, as in 'RULE R1 X',
                    // is a syntax error.
                    sRuleID = sLine.GetFirstToken(sToken);
                    sLine = sLine.TrimFirstToken(sToken);
                    if (!string.IsNullOrEmpty(sLine)) {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                        return null;
                    }
                    break;
                case "PRIORITY":
                    nRuleType = RuleStatementType.Priority;
                    sLine = sLine.TrimFirstToken(sToken);
                    if (string.IsNullOrEmpty(sLine)) {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                        return null;
                    }

                    sKeyWord = sLine.GetFirstToken(sToken);
                    // Str2Int is given 0 as its default, and the 1 to 5 check below rejects that
                    // value. 'PRIORITY 3' gives 3; 'PRIORITY 9' fails.
                    nPriority = sKeyWord.Str2Int(0);
                    if (nPriority < 1 || nPriority > 5) {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": priority should be between 1 to 5.", Core.Common.MessageCategory.Warning);
                        return null;
                    }
                    sLine = sLine.TrimFirstToken(sToken);
                    if (!string.IsNullOrEmpty(sLine)) {
                        ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + ": invalid syntax.", Core.Common.MessageCategory.Warning);
                        return null;
                    }
                    break;
                // IF and OR always start a condition, whatever m_bActionPart holds.
                case "IF":
                case "OR":
                    nRuleType = RuleStatementType.Condition;
                    return ReadCondition(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
                case "THEN":
                case "ELSE":
                    nRuleType = RuleStatementType.Action;
                    // From here to the next RULE line, AND lines are read as actions.
                    m_bActionPart = true;
                    return ReadAction(pModelInfo, sLine, nLineIndex);
                case "AND":
                    // AND has no meaning of its own: m_bActionPart, set by an earlier THEN or ELSE
                    // or by IsActionPart, decides which reader takes the line.
                    if (m_bActionPart) {
                        nRuleType = RuleStatementType.Action;
                        return ReadAction(pModelInfo, sLine, nLineIndex);
                    } else {
                        nRuleType = RuleStatementType.Condition;
                        return ReadCondition(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
                    }
                case "VARIABLE":
                    nRuleType = RuleStatementType.Variable;
                    return ReadVariable(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
                case "EXPRESSION":
                    nRuleType = RuleStatementType.Expression;
                    return ReadExpression(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
                default:
                    ServiceModule.ShowMsg("Line " + nLineIndex.ToString() + " has an invalid keyword '" + sKeyWord + "'.", Core.Common.MessageCategory.Warning);
                    return null;
            }

            // Only RULE and PRIORITY lines get here. The result carries no KeyWord, only the
            // statement type, the rule ID (for RULE only) and the priority (for PRIORITY only).
            var pResult = new RuleControl {
                RuleStatementType = nRuleType,
                RuleID = sRuleID,
                Priority = nPriority
            };
            return pResult;
        }

        /// <summary>
        /// Collects the names declared by lines that start with 'VARIABLE &lt;name&gt; ='; for
        /// example 'VARIABLE V1 = NODE J1 DEPTH' gives 'V1'. The pattern is case-sensitive and
        /// anchored at the start of a line, so a lower-case or indented declaration is not listed.
        /// Duplicate names are kept, and empty input gives an empty list.
        /// </summary>
        List<string> GetVariableList(string input) {
            List<string> pVariableLista = new List<string>();

            if (!string.IsNullOrEmpty(input)) {
                // \w+ stops at the first non-word character, so a name is made only of letters,
                // digits and underscores.
                string pattern = @"^VARIABLE\s+(\w+)\s*=";
                Regex regex = new Regex(pattern, RegexOptions.Multiline);
                foreach (Match match in regex.Matches(input)) {
                    if (match.Groups.Count > 1) {
                        pVariableLista.Add(match.Groups[1].Value);
                    }
                }
            }
            return pVariableLista;
        }

        /// <summary>
        /// Works like GetVariableList, for lines of the form 'EXPRESSION &lt;name&gt; =
        /// &lt;formula&gt;'.
        /// </summary>
        List<string> GetExpressionList(string input) {
            List<string> pVariableLista = new List<string>();

            if (!string.IsNullOrEmpty(input)) {
                // (.+) needs at least one character after '=' on the same line for a match; only
                // group 1, the name, is kept.
                string pattern = @"^EXPRESSION\s+(\w+)\s*=\s*(.+)";
                Regex regex = new Regex(pattern, RegexOptions.Multiline);
                foreach (Match match in regex.Matches(input)) {
                    if (match.Groups.Count > 1) {
                        pVariableLista.Add(match.Groups[1].Value);
                    }
                }
            }
            return pVariableLista;
        }

        /// <summary>
        /// Decides whether the line at zero-based nLineIndex lies in a rule's action part. It walks
        /// back from the line above to the nearest keyword that settles the question: THEN or ELSE
        /// gives true, and RULE, IF or OR gives false. AND, PRIORITY, VARIABLE, comment and blank
        /// lines are passed over. For the lines 'RULE R1', 'IF ...', 'THEN ...', 'AND ...' and
        /// nLineIndex 3, the walk stops at THEN and returns true. If nothing settles it, the result
        /// is false.
        /// </summary>
        private bool IsActionPart(int nLineIndex) {
            string[] sLines = txtControls.Lines;
            // Math.Min keeps the starting index inside the array when nLineIndex lies past the
            // last line.
            for (int i = Math.Min(nLineIndex, sLines.Length) - 1; i >= 0; i--) {
                if (string.IsNullOrWhiteSpace(sLines[i])) continue;
                string sKey = sLines[i].Trim().Replace("\t", " ").GetFirstToken(" ").ToUpper();
                if (sKey == "THEN" || sKey == "ELSE") return true;
                if (sKey == "RULE" || sKey == "IF" || sKey == "OR") return false;
            }
            return false;
        }

        /// <summary>
        /// Opens the statement editor on the line that holds the caret and, on OK, replaces that
        /// line with the edited statement. The line is parsed first, so a line that ReadLine
        /// rejects shows its warning and the editor never opens.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(txtControls.Text)) return;

            // GetLineFromCharIndex returns a zero-based index. It is used with txtControls.Lines
            // and IsActionPart, and it is also passed to ReadLine as the number its messages show.
            int nLineIndex = txtControls.GetLineFromCharIndex(txtControls.SelectionStart);
            string sLine = txtControls.Lines[nLineIndex];
            if (string.IsNullOrEmpty(sLine)) return;

            // Asset lookups use the model from ModelService, not m_pModelInfo.
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) {
                ServiceModule.ShowMsg("Digital twin information is empty.", Core.Common.MessageCategory.Warning);
                return;
            }

            // Declarations anywhere in the text count, including ones below the edited line.
            List<string> pVariableList = GetVariableList(txtControls.Text);
            List<string> pExpressionList = GetExpressionList(txtControls.Text);

            // ReadLine sees only this one line, so whether an AND is an action or a condition is
            // worked out from the lines above before parsing.
            m_bActionPart = IsActionPart(nLineIndex);
            RuleControl pControl = ReadLine(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
            if (pControl == null) return;

            frmSWMMRuleControlEdit pForm = new frmSWMMRuleControlEdit();
            if (!pForm.Init(pControl)) return;

            pForm.ShowDialog(this);
            if (!pForm.m_bOK) return;

            // Only the edited line changes; assigning Lines raises TextChanged, which marks the
            // form dirty and recolors the text.
            string[] sLines = txtControls.Lines;
            sLines[nLineIndex] = pForm.m_sStatement;
            txtControls.Lines = sLines;
        }

        /// <summary>
        /// Empties the box through TextChanged, so the form becomes dirty and the empty text can
        /// then be saved.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e) {
            txtControls.Clear();
        }

        /// <summary>
        /// Parses every line in order with ReadLine and checks the structure of each rule, stopping
        /// at the first problem with a warning and returning false. Within a rule the RULE entry
        /// has Order 0 and the counted statements get Order 1, 2 and so on; the per-rule checks
        /// compare these orders once the rule has ended. VARIABLE and EXPRESSION lines are parsed
        /// but not counted. m_bActionPart carries over from line to line, so each AND is read in
        /// the context of the THEN or ELSE above it.
        /// </summary>
        bool Validate() {
            // Empty text has nothing to check and counts as valid.
            if (string.IsNullOrEmpty(txtControls.Text)) return true;
            if (txtControls.Lines == null) return true;

            int nCount = txtControls.Lines.ToList().Count;
            if (nCount < 1) return true;

            // Lookups use the model from ModelService; without one the text cannot be checked, and
            // validation fails.
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) {
                MessageBox.Show("Digital twin information is empty.");
                return false;
            }

            List<string> pVariableList = GetVariableList(txtControls.Text);
            List<string> pExpressionList = GetExpressionList(txtControls.Text);

            List<RuleControl> pRuleList = new List<RuleControl>();
            string sRuleID = "";
            int nOrder = 0;
            for (int i = 0; i <= nCount; i++) {
                // One pass past the last line closes the final rule, so its checks run as well.
                bool bEnd = i == nCount;
                string sLine = bEnd ? "RULE" : txtControls.Lines[i];
                if (string.IsNullOrWhiteSpace(sLine)) continue;

                sLine = sLine.Trim();
                if (sLine.Length < 1) continue;
                if (sLine.Substring(0, 1) == ";") continue;

                // Messages use the one-based line number i + 1, and any line that ReadLine rejects
                // ends validation at once.
                RuleControl pControl = bEnd ? new RuleControl() : ReadLine(pModelInfo, sLine, i + 1, pVariableList, pExpressionList);
                if (pControl == null) return false;

                // Entries that carry a RuleID come from RULE lines; reaching one of them, or the
                // end of the text, closes the previous rule.
                if (bEnd || !string.IsNullOrEmpty(pControl.RuleID)) {
                    // IDs are compared ignoring case, so 'R1' and 'r1' clash.
                    if (!bEnd && pRuleList.Any(p => p.RuleID.ToUpper() == pControl.RuleID.ToUpper())) {
                        ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": Rule ID '" + pControl.RuleID + "' is duplicated.", Core.Common.MessageCategory.Warning);
                        return false;
                    }

                    // These checks look back at the rule that has just ended, sRuleID. They run
                    // when the next RULE line or the end of the text is reached, by which time all of that rule's
                    // statements are in pRuleList.
                    if (!string.IsNullOrEmpty(sRuleID)) {
                        // Every entry tagged with the ended rule's ID, the RULE entry itself
                        // included.
                        var selected = pRuleList.Where(p => p.RuleID.ToUpper() == sRuleID.ToUpper());
                        // THEN and ELSE actions are told apart by the KeyWord that each reader
                        // copies from the first field of its line.
                        var thenAction = selected.Where(p => p.KeyWord.ToUpper() == "THEN").ToList();
                        if (thenAction.Count < 1) {
                            ServiceModule.ShowMsg("Rule '" + sRuleID + "' doesn't have a THEN action statement.", Core.Common.MessageCategory.Warning);
                            return false;
                        } else if (thenAction.Count > 1) {
                            ServiceModule.ShowMsg("Rule '" + sRuleID + "' has more then one THEN action statements.", Core.Common.MessageCategory.Warning);
                            return false;
                        }
                        // THEN must have an Order of 2 or more, so at least one statement, which
                        // by the check below is the IF, comes before it.
                        int nThenOrder = thenAction[0].Order;
                        if (nThenOrder < 2) {
                            ServiceModule.ShowMsg("Rule '" + sRuleID + "': THEN action statement should not be after IF statement.", Core.Common.MessageCategory.Warning);
                            return false;
                        }
                        var elseAction = selected.Where(p => p.KeyWord.ToUpper() == "ELSE").ToList();
                        int nElseCount = elseAction.Count();
                        // A rule may have no ELSE, but a single ELSE must not come before THEN.
                        if (nElseCount == 1) {
                            if (elseAction[0].Order < nThenOrder) {
                                ServiceModule.ShowMsg("Rule '" + sRuleID + "': ELSE action statement should not be after THEN statement.", Core.Common.MessageCategory.Warning);
                                return false;
                            }
                        } else if (nElseCount > 1) {
                            ServiceModule.ShowMsg("Rule '" + sRuleID + "' has more then one ELSE action statements.", Core.Common.MessageCategory.Warning);
                            return false;
                        }

                        // A rule may have only one IF; further conditions must use AND or OR.
                        var nIfCount = selected.Count(p => p.KeyWord.ToUpper() == "IF");
                        if (nIfCount > 1) {
                            ServiceModule.ShowMsg("Rule '" + sRuleID + "' has more then one IF condition statements.", Core.Common.MessageCategory.Warning);
                            return false;
                        }

                        var priority = selected.Where(p => p.KeyWord.ToUpper() == "PRIORITY").ToList();
                        var nPriority = priority.Count();
                        if (nPriority > 1) {
                            ServiceModule.ShowMsg("Rule '" + sRuleID + "' has more then one PRIORITY statements.", Core.Common.MessageCategory.Warning);
                            return false;
                        }
                        if (nPriority > 0) {
                            // selected includes the RULE entry at Order 0, so Count() - 1 is the
                            // highest Order in the rule. With RULE, IF, THEN and PRIORITY the
                            // orders run from 0 to 3, the count is 4, and PRIORITY at Order 3
                            // passes.
                            if (priority[0].Order < selected.Count() - 1) {
                                ServiceModule.ShowMsg("Rule '" + sRuleID + "': PRIORITY statement should be the last statement.", Core.Common.MessageCategory.Warning);
                                return false;
                            }
                        }

                        var orCond = selected.Where(p => p.KeyWord.ToUpper() == "OR").ToList();
                        if (orCond.Count > 0) {
                            foreach (var item in orCond) {
                                // An OR whose Order is greater than THEN's would sit in the action
                                // part.
                                if (item.Order > nThenOrder) {
                                    ServiceModule.ShowMsg("Rule '" + sRuleID + "': OR condition statement should not be after THEN statement.", Core.Common.MessageCategory.Warning);
                                    return false;
                                }
                            }
                        }
                    }
                    // The end entry is never added to pRuleList.
                    if (bEnd) break;
                    // The new rule becomes the current one, and its statements are counted from 1
                    // again.
                    sRuleID = pControl.RuleID;
                    nOrder = 0;
                } else {
                    // A line that contains VARIABLE or EXPRESSION anywhere is not counted in any
                    // rule and may stand outside one; it still goes into pRuleList with the
                    // current order.
                    if (sLine.ToUpper().IndexOf("VARIABLE") < 0 && sLine.ToUpper().IndexOf("EXPRESSION") < 0) {
                        nOrder++;
                        if (string.IsNullOrEmpty(sRuleID)) {
                            ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": this line doesn't belong to any rule.", Core.Common.MessageCategory.Warning);
                            return false;
                        }

                        // The first counted statement of each rule must be IF; for example, 'RULE
                        // R1' followed directly by 'THEN ...' fails here.
                        if (nOrder == 1) {
                            if (string.IsNullOrEmpty(pControl.KeyWord) || pControl.KeyWord.ToUpper() != "IF") {
                                ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": rule '" + sRuleID + "' should start with a IF statement.", Core.Common.MessageCategory.Warning);
                                return false;
                            }
                        }
                        // Statements are tagged with the current rule so that the end-of-rule
                        // checks can select them by ID.
                        pControl.RuleID = sRuleID;
                    }
                }

                // RULE entries get Order 0 from the reset above.
                pControl.Order = nOrder;
                pRuleList.Add(pControl);
            }

            return true;
        }

        /// <summary>
        /// Runs Validate and confirms success with a message; on failure Validate has already shown
        /// the reason. Empty text is not validated at all, so no message appears.
        /// </summary>
        private void btnValidate_Click(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(txtControls.Text)) return;
            if (txtControls.Lines == null) return;

            int nCount = txtControls.Lines.ToList().Count;
            if (nCount < 1) return;

            if (Validate()) {
                MessageBox.Show("Rule-Based controls have been successfully validated.", "Rule-Based Controls");
            }
        }

        private void btnDelete_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so F1 reaches this handler even while the text
        /// box has focus.
        /// </summary>
        private void frmSWMMRuleControl_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.F1) AssetModule.AssetModule.ShowHelp(this, 34);
        }

        /// <summary>
        /// Parses the line that holds the caret and, for a condition, action or variable that names
        /// an asset, selects that asset by type and ID and passes its feature to
        /// DocWinProperty.ReadAssetData. RULE, PRIORITY and EXPRESSION lines end without any
        /// effect, and so do SIMULATION and named-variable conditions, since they have no asset ID.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(txtControls.Text)) return;

            int nLineIndex = txtControls.GetLineFromCharIndex(txtControls.SelectionStart);
            string sLine = txtControls.Lines[nLineIndex];
            if (string.IsNullOrEmpty(sLine)) return;

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) {
                ServiceModule.ShowMsg("Digital twin information is empty.", Core.Common.MessageCategory.Warning);
                return;
            }

            List<string> pVariableList = GetVariableList(txtControls.Text);
            List<string> pExpressionList = GetExpressionList(txtControls.Text);

            // As in btnEdit_Click, the action or condition context for an AND line comes from the
            // lines above.
            m_bActionPart = IsActionPart(nLineIndex);
            RuleControl pControl = ReadLine(pModelInfo, sLine, nLineIndex, pVariableList, pExpressionList);
            if (pControl == null) return;

            if (pControl.RuleStatementType == RuleStatementType.Rule ||
                pControl.RuleStatementType == RuleStatementType.Expression) return;

            // -1 means no asset type; it stays so for statement types not handled below, such as
            // PRIORITY.
            int nAssetType = -1;
            string sAssetID = "";
            if (pControl.RuleStatementType == RuleStatementType.Condition) {
                if (pControl.Condition == null) return;

                nAssetType = pControl.Condition.GetAssetType();
                sAssetID = pControl.Condition.AssetID;
            } else if (pControl.RuleStatementType == RuleStatementType.Action) {
                if (pControl.Action == null) return;

                nAssetType = pControl.Action.GetAssetType();
                sAssetID = pControl.Action.LinkID;
            } else if (pControl.RuleStatementType == RuleStatementType.Variable) {
                if (pControl.Action == null) return;

                nAssetType = pControl.Variable.GetAssetType();
                sAssetID = pControl.Variable.AssetID;
            }
            if (nAssetType < 0 || string.IsNullOrEmpty(sAssetID)) return;

            var pFeature = await AssetModule.AssetModule.SelectAssetByID(nAssetType, sAssetID, true, true);
            if (pFeature != null) {
                // The layer name is looked up from the same asset type, so the data is read
                // against that asset type's layer.
                string sLayer = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).LayerName;
                await DocWinProperty.Instance.ReadAssetData(nAssetType, sAssetID, pFeature, sLayer);
            }
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Holds the whole rule text; every load, parse, edit and save in the form works through
        /// its Text or Lines.
        /// </summary>
        private System.Windows.Forms.RichTextBox txtControls;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnEdit;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnValidate;
        private System.Windows.Forms.ToolStripButton btnZoom;
        /// <summary>
        /// Designer container for components, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Standard designer disposal: releases the components container when disposing, then lets
        /// the base Form dispose itself.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, wires TextChanged, FormClosing, KeyDown and each button's Click handler,
        /// and sets KeyPreview. txtControls fills the client area below the toolbar, and btnZoom
        /// sits between Edit and Clear on the toolbar although it is created last.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSWMMRuleControl));
            this.txtControls = new System.Windows.Forms.RichTextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnEdit = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnValidate = new System.Windows.Forms.ToolStripButton();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtControls
            // 
            this.txtControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtControls.Location = new System.Drawing.Point(10, 39);
            this.txtControls.Name = "txtControls";
            this.txtControls.ShowSelectionMargin = true;
            this.txtControls.Size = new System.Drawing.Size(637, 397);
            this.txtControls.TabIndex = 1;
            this.txtControls.Text = "";
            this.txtControls.TextChanged += new System.EventHandler(this.txtControls_TextChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSave,
            this.toolStripSeparator2,
            this.btnAdd,
            this.btnEdit,
            this.btnZoom,
            this.btnClear,
            this.toolStripSeparator1,
            this.btnValidate});
            this.toolStrip1.Location = new System.Drawing.Point(10, 12);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(637, 27);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSave
            // 
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(64, 24);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnAdd
            // 
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(61, 24);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Image = ((System.Drawing.Image)(resources.GetObject("btnEdit.Image")));
            this.btnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(59, 24);
            this.btnEdit.Text = "Edit";
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnValidate
            // 
            this.btnValidate.Image = ((System.Drawing.Image)(resources.GetObject("btnValidate.Image")));
            this.btnValidate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(87, 24);
            this.btnValidate.Text = "Validate";
            this.btnValidate.Click += new System.EventHandler(this.btnValidate_Click);
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // frmSWMMRuleControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(657, 448);
            this.Controls.Add(this.txtControls);
            this.Controls.Add(this.toolStrip1);
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSWMMRuleControl";
            this.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Rule-Based Controls";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmRuleControl_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmSWMMRuleControl_KeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
