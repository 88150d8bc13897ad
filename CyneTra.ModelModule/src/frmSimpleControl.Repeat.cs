/*
 * Shows a water model's simple control rules as editable text, one statement per line with ";"
 * comment lines, and turns that text back into control objects. Init stores the model and an
 * optional asset id, then ReadData fills the text box with every control or only those whose
 * AssetId matches. Validate is the single parser: Save, Validate, Edit and the two zoom buttons
 * all call it, over the whole text or over the caret's line alone, and each gets back a list of
 * parsed controls. SaveData writes that list into the model held by ModelService, replacing all
 * controls or only the selected asset's block. m_bInit and m_bDirty decide whether closing asks to
 * save.
 */
namespace CyneTra.ModelModule
{
    using CyneTra.AssetModule;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Init fills the text and resets the dirty state; without it the box stays empty and
    /// m_sAssetId stays null, which the string.IsNullOrEmpty checks treat as whole-model mode.
    /// </summary>
    internal class frmSimpleControl : Form
    {
        /// <summary>
        /// Set by user edits after Init; when true, closing the form asks whether to save.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Empty or null means whole-model mode, where all controls are shown and SaveData replaces
        /// the model's entire list; otherwise only this asset's controls are shown and replaced.
        /// </summary>
        private string m_sAssetId;
        /// <summary>
        /// Passed unchanged to frmSimpleControlEdit.Init by Add and Edit; this form does not read
        /// it otherwise.
        /// </summary>
        private int m_nAssetType;
        /// <summary>
        /// True while Init loads text, so the TextChanged raised by that load does not mark the
        /// form dirty; it starts true, so changes before Init are ignored as well.
        /// </summary>
        private bool m_bInit = true;
        /// <summary>
        /// Model given to Init; only ReadData reads it, while Validate and SaveData use
        /// ModelService's current model instead.
        /// </summary>
        private Core.Water.WaterModelInfo m_pModelInfo;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.TextBox txtControls;
        private System.Windows.Forms.ToolStripButton btnValidate;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnEdit;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnZoomLink;
        private System.Windows.Forms.ToolStripButton btnZoomNode;

        public frmSimpleControl()
        {
            InitializeComponent();
            // Reading Handle makes the native control exist so SetControlTextLimit can receive it,
            // here with a limit of 1000000 characters.
            CyneTra.Core.Utl.WinAPI.SetControlTextLimit(this.txtControls.Handle, 1000000);
        }

        /// <summary>
        /// Returns ReadData's result; the default arguments select whole-model mode. The order
        /// matters: m_bInit is raised before ReadData sets the text and lowered after, so loading
        /// does not enable Save.
        /// </summary>
        public bool Init(Core.Water.WaterModelInfo pModelInfo, int nAssetType = -1, string sAssetId = "")
        {
            m_bInit = true;
            m_pModelInfo = pModelInfo;
            m_sAssetId = sAssetId;
            m_nAssetType = nAssetType;

            // Clear is only offered when editing a single asset's controls.
            this.btnClear.Visible = !string.IsNullOrEmpty(sAssetId);
            bool bRet = ReadData();
            m_bDirty = false;
            m_bInit = false;
            // From here the user's first TextChanged re-enables Save.
            btnSave.Enabled = false;
            return bRet;
        }

        /// <summary>
        /// Builds the text in list order, writing each control's Comments as a line prefixed with
        /// ";" before its statement from GetStatement. A control with Comments "main pump" yields
        /// ";main pump" and then its statement, each followed by a newline. A null Controls list
        /// leaves the box empty; the method returns true in every case.
        /// </summary>
        private bool ReadData()
        {
            string sVal = "";
            if (m_pModelInfo.Controls != null)
            {
                if (string.IsNullOrEmpty(m_sAssetId))
                {
                    foreach (var v in m_pModelInfo.Controls)
                    {
                        if (!string.IsNullOrEmpty(v.Comments))
                        {
                            sVal += ";" + v.Comments + Environment.NewLine;
                        }

                        sVal += v.GetStatement() + Environment.NewLine;
                    }
                }
                else
                {
                    // Keeps the model's order for the matching controls, which SaveData later
                    // reinserts as one block at the first match's position.
                    IEnumerable<Core.Water.Control> query = from p in m_pModelInfo.Controls where (p.AssetId == m_sAssetId) select p;
                    foreach (var v in query)
                    {
                        if (!string.IsNullOrEmpty(v.Comments))
                        {
                            sVal += ";" + v.Comments + Environment.NewLine;
                        }

                        sVal += v.GetStatement() + Environment.NewLine;
                    }
                }
            }
            this.txtControls.Text = sVal;
            // Puts the caret on the first character and scrolls it into view.
            this.txtControls.SelectionStart = 0;
            this.txtControls.ScrollToCaret();
            bool bRet = true;
            return bRet;
        }

        private void txtControls_MouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Parses the text box into controls added to pControlList, stopping at the first bad line
        /// with a message giving that text line's 1-based number; true means every examined line
        /// parsed. With nLineIndex of -1 every line is read, otherwise only that line, so comment
        /// lines above it are not collected. A statement is LINK, a link id, OPEN, CLOSED or a
        /// number, then IF NODE id ABOVE or BELOW value, or AT TIME value, or AT CLOCKTIME value
        /// with an optional AM or PM; keywords ignore case.
        /// </summary>
        private bool Validate(List<Core.Water.Control> pControlList, int nLineIndex = -1)
        {
            // Empty text counts as valid with no controls, which is how Clear followed by Save
            // removes controls.
            if (string.IsNullOrEmpty(this.txtControls.Text)) return true;

            if (this.txtControls.Lines == null) return true;

            int lineCount = this.txtControls.Lines.ToList().Count;

            if (lineCount < 1) return true;

            // Link and node ids are checked against this service model, not m_pModelInfo.
            Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;

            if (pModelInfo == null)
            {
                MessageBox.Show("Digital twin information is empty.");
                return false;
            }

            int nStart = 0;
            int nEnd = lineCount - 1;
            if (nLineIndex > -1)
            {
                nStart = nLineIndex;
                nEnd = nLineIndex;
            }

            // Comment text gathered from ";" lines is attached to the next statement and then
            // reset, so comments after the last statement are not kept.
            string sComments = "";
            for (int i = nStart; i <= nEnd; i++)
            {
                string line = this.txtControls.Lines[i];

                if (string.IsNullOrWhiteSpace(line)) continue;

                line = line.Trim();
                if (line.Length < 1) continue;

                // The check runs after trimming, so an indented ";note" still counts as a comment.
                if (line.Substring(0, 1) == ";")
                {
                    //comments
                    if (!string.IsNullOrEmpty(sComments))
                    {
                        // Later comment lines keep their leading ";" while the first has it
                        // trimmed, so ";a" and ";b" are stored as "a", a newline and ";b", and
                        // ReadData's single ";" prefix writes back both original lines.
                        sComments += Environment.NewLine + line;
                    }
                    else
                    {
                        sComments = CyneTra.Core.Utl.StringHandling.TrimFirstToken(line, ";");
                    }
                }
                else
                {
                    // Each step reads the next word with GetFirstToken and then drops it with
                    // TrimFirstToken; an empty remainder at any step means the statement ended too
                    // early.
                    string sToken = CyneTra.Core.Utl.StringHandling.GetFirstToken(line);
                    if (string.IsNullOrEmpty(sToken) || sToken.ToUpper() != "LINK")
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + " has an invalid key word \'" + sToken + "\'.");
                        return false;
                    }

                    line = CyneTra.Core.Utl.StringHandling.TrimFirstToken(line); //exclude the first, "LINK"
                    if (string.IsNullOrEmpty(line))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid syntax.");
                        return false;
                    }

                    //read the first word -----------------------------------------------------------------
                    string sLink = CyneTra.Core.Utl.StringHandling.GetFirstToken(line);
                    // Links are looked up as pump, then valve, then pipe, so an id in more than
                    // one list takes the first type found: 3, 4 or 5.
                    int nLinkType = -1;
                    //pump
                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Any(p => p.AssetId == sLink))
                    {
                        nLinkType = 3;
                    }
                    else if (pModelInfo.Valves != null && pModelInfo.Valves.Any(p => p.AssetId == sLink))
                    {
                        nLinkType = 4;
                    }
                    else if (pModelInfo.Pipes != null && pModelInfo.Pipes.Any(p => p.AssetId == sLink))
                    {
                        nLinkType = 5;
                    }
                    // The link type is only used to confirm the id exists and for the pipe check
                    // below; the control stores just the id.
                    if (nLinkType < 0)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": could not find link \'" + sLink + "\'.");
                        return false;
                    }

                    line = CyneTra.Core.Utl.StringHandling.TrimFirstToken(line);
                    if (string.IsNullOrEmpty(line))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid syntax.");
                        return false;
                    }

                    int nControlType = -1;
                    float fSetting = 0;
                    float fNodeSetting = 0;
                    string sNodeId = "";
                    int nTimeSeconds = 0;

                    //read the second word -----------------------------------------------------------------
                    sToken = CyneTra.Core.Utl.StringHandling.GetFirstToken(line);
                    // The status must be OPEN, CLOSED or numeric, and the next check rejects a
                    // numeric status when the link is a pipe.
                    if (string.IsNullOrEmpty(sToken) || (sToken.ToUpper() != "OPEN" && sToken.ToUpper() != "CLOSED" && !CyneTra.Core.Utl.StringHandling.IsNumeric(sToken)))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + " has an invalid status (" + sToken + ").");
                        return false;
                    }

                    if (CyneTra.Core.Utl.StringHandling.IsNumeric(sToken) && nLinkType == 5)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid status for pipe \'" + sLink + "\'.");
                        return false;
                    }

                    // CLOSED maps to 0 and OPEN to 1, while a numeric token is stored as its
                    // value, so "OPEN" and "1" give the same Setting.
                    if (sToken.ToUpper() == "CLOSED")
                    {
                        fSetting = 0;
                    }
                    else if (sToken.ToUpper() == "OPEN")
                    {
                        fSetting = 1;
                    }
                    else if (CyneTra.Core.Utl.StringHandling.IsNumeric(sToken))
                    {
                        fSetting = System.Convert.ToSingle(CyneTra.Core.Utl.StringHandling.Str2Dbl(sToken));
                    }

                    line = CyneTra.Core.Utl.StringHandling.TrimFirstToken(line);
                    if (string.IsNullOrEmpty(line))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid syntax.");
                        return false;
                    }

                    //read the third word -----------------------------------------------------------------
                    string sFirstWord = CyneTra.Core.Utl.StringHandling.GetFirstToken(line);
                    // IF starts a node condition and AT a time condition; the word after it is
                    // read before branching, so both branches share one empty check.
                    if (string.IsNullOrEmpty(sFirstWord) || (sFirstWord.ToUpper() != "IF" && sFirstWord.ToUpper() != "AT"))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + " has an invalid keyword (" + sFirstWord + ").");
                        return false;
                    }

                    line = CyneTra.Core.Utl.StringHandling.TrimFirstToken(line);
                    if (string.IsNullOrEmpty(line))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid syntax.");
                        return false;
                    }

                    sToken = CyneTra.Core.Utl.StringHandling.GetFirstToken(line);
                    if (string.IsNullOrEmpty(sToken))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid syntax.");
                        return false;
                    }

                    if (sFirstWord.ToUpper() == "IF")
                    {
                        //node level ------------------------------

                        if (sToken.ToUpper() != "NODE")
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + " has an invalid keyword (" + sToken + ").");
                            return false;
                        }

                        line = CyneTra.Core.Utl.StringHandling.TrimFirstToken(line);
                        if (string.IsNullOrEmpty(line))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid syntax.");
                            return false;
                        }

                        sNodeId = CyneTra.Core.Utl.StringHandling.GetFirstToken(line);

                        // Nodes are looked up as tank (1), reservoir (2), then junction (0); the
                        // type only confirms the id exists and is not stored in the control.
                        int nNodeType = -1;
                        if (pModelInfo.Tanks != null && pModelInfo.Tanks.Any(p => p.AssetId == sNodeId))
                        {
                            nNodeType = 1;
                        }
                        else if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Any(p => p.AssetId == sNodeId))
                        {
                            nNodeType = 2;
                        }
                        else if (pModelInfo.Junctions != null && pModelInfo.Junctions.Any(p => p.AssetId == sNodeId))
                        {
                            nNodeType = 0;
                        }
                        if (nNodeType < 0)
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": could not find node \'" + sNodeId + "\'.");
                            return false;
                        }

                        line = CyneTra.Core.Utl.StringHandling.TrimFirstToken(line);
                        if (string.IsNullOrEmpty(line))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid syntax.");
                            return false;
                        }

                        sToken = CyneTra.Core.Utl.StringHandling.GetFirstToken(line);
                        if (string.IsNullOrEmpty(sToken) || (sToken.ToUpper() != "ABOVE" && sToken.ToUpper() != "BELOW"))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + " has an invalid keyword (" + sToken + ").");
                            return false;
                        }

                        // BELOW gives control type 0 and ABOVE gives 1; for "IF NODE T1 BELOW 10",
                        // NodeId becomes T1 and NodeSetting 10.
                        if (sToken.ToUpper() == "BELOW")
                        {
                            nControlType = 0;
                        }
                        else
                        {
                            nControlType = 1;
                        }

                        line = CyneTra.Core.Utl.StringHandling.TrimFirstToken(line);
                        if (string.IsNullOrEmpty(line))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid syntax.");
                            return false;
                        }

                        sToken = CyneTra.Core.Utl.StringHandling.GetFirstToken(line);
                        if (string.IsNullOrEmpty(sToken) || !CyneTra.Core.Utl.StringHandling.IsNumeric(sToken))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + " has an invalid value (" + sToken + ").");
                            return false;
                        }

                        // Any words after the value are not read.
                        fNodeSetting = System.Convert.ToSingle(CyneTra.Core.Utl.StringHandling.Str2Dbl(sToken));
                    }
                    else if (sFirstWord.ToUpper() == "AT")
                    {
                        //time level

                        if (sToken.ToUpper() != "TIME" && sToken.ToUpper() != "CLOCKTIME")
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + " has an invalid keyword (" + sToken + ").");
                            return false;
                        }

                        line = CyneTra.Core.Utl.StringHandling.TrimFirstToken(line);
                        if (string.IsNullOrEmpty(line))
                        {
                            CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid syntax.");
                            return false;
                        }

                        // TIME gives control type 2 and CLOCKTIME gives 3.
                        if (sToken.ToUpper() == "TIME")
                        {
                            nControlType = 2;
                            sToken = CyneTra.Core.Utl.StringHandling.GetFirstToken(line);
                            if (string.IsNullOrEmpty(sToken))
                            {
                                CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + " has an invalid value (" + sToken + ").");
                                return false;
                            }

                            // A non-numeric value is converted by ModelUtl.GetSeconds, while a
                            // plain number counts as hours.
                            if (!CyneTra.Core.Utl.StringHandling.IsNumeric(sToken))
                            {
                                nTimeSeconds = CyneTra.Core.Utl.ModelUtl.GetSeconds(sToken);
                            }
                            else
                            {
                                // Decimal hours become seconds, so "2.5" gives 2.5 * 3600 = 9000;
                                // Convert.ToInt32 rounds to the nearest integer.
                                var x = System.Convert.ToDouble(CyneTra.Core.Utl.StringHandling.Str2Dbl(sToken));
                                x = x * 3600;
                                nTimeSeconds = System.Convert.ToInt32(x);
                            }
                        }
                        else if (sToken.ToUpper() == "CLOCKTIME")
                        {
                            nControlType = 3;
                            sToken = CyneTra.Core.Utl.StringHandling.GetFirstToken(line);
                            if (string.IsNullOrEmpty(sToken))
                            {
                                CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": invalid syntax.");
                                return false;
                            }

                            // A value with a colon after its first character, like "7:30", goes to
                            // GetSeconds, and a bare number counts as hours.
                            if (sToken.IndexOf(":") > 0)
                            {
                                nTimeSeconds = CyneTra.Core.Utl.ModelUtl.GetSeconds(sToken);
                            }
                            else if (CyneTra.Core.Utl.StringHandling.IsNumeric(sToken))
                            {
                                // The cast truncates toward zero, unlike the rounding in the TIME
                                // branch; "7" gives 25200 seconds.
                                nTimeSeconds = (int)(CyneTra.Core.Utl.StringHandling.Str2Dbl(sToken) * 3600);
                            }
                            else
                            {
                                CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + " has an invalid value (" + sToken + ").");
                                return false;
                            }

                            line = CyneTra.Core.Utl.StringHandling.TrimFirstToken(line);
                            // The rest of the line is compared as a whole, so "7 PM" is adjusted
                            // but "7 PM extra" is not.
                            if (!string.IsNullOrEmpty(line))
                            {
                                // A trailing "AM" or "PM" reads a 12-hour clock, so 12 AM is
                                // midnight and 12 PM noon.
                                if ((line.ToUpper() == "AM" || line.ToUpper() == "PM") && nTimeSeconds >= 43200)
                                    nTimeSeconds = nTimeSeconds - 43200;
                                if (line.ToUpper() == "PM")
                                {
                                    // A trailing "PM" adds 12 hours, so "7 PM" gives 25200 + 43200
                                    // = 68400 seconds. Any other trailing word leaves the value
                                    // unchanged.
                                    nTimeSeconds = nTimeSeconds + 43200; //12 * 3600
                                }
                            }
                        }
                    }

                    if (nControlType < 0)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Line " + (i + 1).ToString() + ": could not determine control type.");
                        return false;
                    }

                    // Every parsed control is enabled. Time stays 0 for node controls, and NodeId
                    // stays empty with NodeSetting 0 for time controls, which makes Zoom to Node
                    // return without doing anything.
                    var pControl = new Core.Water.Control { AssetId = sLink, Enable = true, ControlType = (Core.Water.ControlType)nControlType, Setting = fSetting, NodeId = sNodeId, NodeSetting = fNodeSetting, Time = nTimeSeconds, Comments = sComments };
                    pControlList.Add(pControl);
                    //clear the last comments
                    sComments = "";
                }
            }

            // In single-line mode a blank or comment line reaches here with no control added.
            return true;
        }

        /// <summary>
        /// Validates the whole text only to report problems; the parsed list is discarded.
        /// </summary>
        private void btnValidate_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtControls.Text)) return;
            if (this.txtControls.Lines == null) return;
            int lineCount = this.txtControls.Lines.ToList().Count;
            if (lineCount < 1) return;

            List<Core.Water.Control> pList = new List<Core.Water.Control>();
            if (Validate(pList))
            {
                MessageBox.Show("Simple controls have been successfully validated.", "Simple Controls");
            }
        }

        /// <summary>
        /// Returns false without touching the model if any line fails or no service model exists.
        /// </summary>
        private bool SaveData()
        {
            List<Core.Water.Control> pList = new List<Core.Water.Control>();
            if (Validate(pList) == false) return false;

            Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;

            if (pModelInfo == null)
            {
                MessageBox.Show("Digital twin information is empty.");
                return false;
            }

            if (string.IsNullOrEmpty(m_sAssetId))
            {
                // Whole-model mode replaces the list outright, dropping any control not present in
                // the text.
                pModelInfo.Controls = pList;
            }
            else
            {
                if (pModelInfo.Controls == null)
                {
                    pModelInfo.Controls = new List<Core.Water.Control>();
                }

                // Example: controls [A1, B1, A2, C1] for asset A with new text [A3]; the first A
                // is at index 0, RemoveAll leaves [B1, C1], and A3 is inserted at 0, giving [A3,
                // B1, C1].
                int nInsertIndex = -1;
                Core.Water.Control pControl = pModelInfo.Controls.FirstOrDefault(p => p.AssetId == m_sAssetId);
                if (pControl != null)
                {
                    // The first match's index stays valid after RemoveAll, since no entry before
                    // it matches, so none before it is removed.
                    nInsertIndex = pModelInfo.Controls.IndexOf(pControl);
                }

                if (nInsertIndex > -1)
                {
                    pModelInfo.Controls.RemoveAll(p => p.AssetId == m_sAssetId);
                }

                // An empty parsed list just deletes the asset's controls; if the asset had none
                // before, the new ones go to the end.
                if (pList != null && pList.Count > 0)
                {
                    if (nInsertIndex > -1)
                    {
                        pModelInfo.Controls.InsertRange(nInsertIndex, pList);
                    }
                    else
                    {
                        pModelInfo.Controls.InsertRange(pModelInfo.Controls.Count, pList);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only Yes saves, and No and Cancel both leave the text and dirty state unchanged; after a
        /// successful save Save stays disabled until the next edit.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("Do you want to overwrite your current controls?", "Simple Controls", MessageBoxButtons.YesNoCancel);
            if (dr != DialogResult.Yes) return;
            else if (SaveData())
            {
                m_bDirty = false;
                btnSave.Enabled = false;
            }
        }

        /// <summary>
        /// Yes saves and lets the form close unless parsing fails, No closes without saving, and
        /// Cancel keeps the form open; a form with no edits closes without asking.
        /// </summary>
        private void frmSimpleControl_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_bDirty == false) return;
            DialogResult dr = MessageBox.Show("Do you want to save changes of the control data?", "Simple Controls", MessageBoxButtons.YesNoCancel);
            if (dr == DialogResult.Yes)
            {
                if (SaveData() == false)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    m_bDirty = false;
                    // Written only after a successful save from this prompt.
                    CyneTra.Application.Logger.AddLog(Core.Info.LogArea.Simulation, Core.Info.LogAction.Add, "Simple Control", "", "Edit simple control.");
                }
            }
            else if (dr == DialogResult.Cancel)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Any text change after Init, including those made by Clear, Add and Edit, marks the form
        /// dirty and enables Save.
        /// </summary>
        private void txtControls_TextChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            btnSave.Enabled = true;
            m_bDirty = true;
        }

        /// <summary>
        /// Edits the statement on the caret's line. That line alone is parsed and handed to
        /// frmSimpleControlEdit, and it is replaced with the dialog's m_sStatement when the dialog
        /// returns with m_bOK set. A comment or blank caret line parses to no control, so no dialog
        /// opens.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtControls.Text)) return;

            int nCharIndex = this.txtControls.SelectionStart;
            int nLineIndex = this.txtControls.GetLineFromCharIndex(nCharIndex);

            List<Core.Water.Control> pList = new List<Core.Water.Control>();
            if (Validate(pList, nLineIndex))
            {
                if (pList != null && pList.Count > 0)
                {
                    frmSimpleControlEdit frm = new frmSimpleControlEdit();
                    string[] lines = null;
                    // The first argument tells the dialog whether it is in single-asset mode.
                    if (frm.Init(!string.IsNullOrEmpty(m_sAssetId), m_nAssetType, pList[0]) == false) return;
                    frm.ShowDialog(this);
                    if (frm.m_bOK == false) return;

                    // Changing an element of the array from Lines does not change the box, so the
                    // modified array is assigned back, which raises TextChanged.
                    lines = this.txtControls.Lines;
                    lines[nLineIndex] = frm.m_sStatement;

                    this.txtControls.Lines = lines;
                }
            }
        }

        /// <summary>
        /// Only empties the box; the model changes on Save, where empty text removes this asset's
        /// controls.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            this.txtControls.Clear();
        }

        /// <summary>
        /// Opens the editor for a new control, pre-filled with m_sAssetId in single-asset mode, and
        /// appends the returned statement as the new last line.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            frmSimpleControlEdit frm = new frmSimpleControlEdit();
            Core.Water.Control pControl = new Core.Water.Control();
            if (!string.IsNullOrEmpty(m_sAssetId))
            {
                pControl.AssetId = m_sAssetId;
            }
            if (frm.Init(!string.IsNullOrEmpty(m_sAssetId), m_nAssetType, pControl) == false) return;
            frm.ShowDialog(this);
            if (frm.m_bOK == false) return;

            // A newline goes before the new statement only when text already exists, so no blank
            // first line appears.
            string sStatement = this.txtControls.Text;
            if (string.IsNullOrEmpty(sStatement))
            {
                sStatement = frm.m_sStatement;
            }
            else
            {
                sStatement = sStatement + Environment.NewLine + frm.m_sStatement;
            }

            this.txtControls.Text = sStatement;
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so F1 reaches the form even while the text box
        /// has focus.
        /// </summary>
        private void frmSimpleControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
                CyneTra.AssetModule.AssetModule.ShowHelp(this, 26);
        }

        /// <summary>
        /// Parses the caret's line, resolves its link id through FindLink into a type and asset id,
        /// then selects that feature and shows its properties. Any failed step returns silently.
        /// The awaits resume on the UI thread, so the controls can still be used after them.
        /// </summary>
        private async void btnZoomLink_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtControls.Text)) return;

            int nLineIndex = this.txtControls.GetLineFromCharIndex(this.txtControls.SelectionStart);

            List<Core.Water.Control> pList = new List<Core.Water.Control>();
            if (Validate(pList, nLineIndex) == false) return;
            if (pList == null || pList.Count < 1) return;

            string sID = pList[0].AssetId;
            if (string.IsNullOrEmpty(sID)) return;

            Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;

            //find link id
            string sAssetID = "";
            int nType = -1;
            string sFromID = "";
            string sToID = "";

            // FindLink fills nType and sAssetID, and the type it returns picks the layer mapping
            // used below.
            if (pModelInfo.FindLink(sID, ref nType, ref sAssetID, ref sFromID, ref sToID) == false) return;
            if (nType < 0)
            {
                return;
            }

            // A null feature skips the property display.
            ArcGIS.Core.Data.Feature pFeature = await CyneTra.AssetModule.AssetModule.SelectAssetByID(nType, sAssetID, true, true);
            if (pFeature != null)
            {
                string sLayer = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nType).LayerName;

                // Uses the layer name registered for this type.
                await CyneTra.AssetModule.DocWinProperty.Instance.ReadAssetData(nType, sAssetID, pFeature, sLayer);
            }
        }

        /// <summary>
        /// Works like Zoom to Link but takes the control's NodeId through FindNode; time-based
        /// controls have no node id and return at once.
        /// </summary>
        private async void btnZoomNode_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtControls.Text)) return;

            int nLineIndex = this.txtControls.GetLineFromCharIndex(this.txtControls.SelectionStart);

            List<Core.Water.Control> pList = new List<Core.Water.Control>();
            if (Validate(pList, nLineIndex) == false) return;
            if (pList == null || pList.Count < 1) return;

            string sID = pList[0].NodeId;
            if (string.IsNullOrEmpty(sID)) return;

            Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;

            //find node id
            string sAssetID = "";
            int nType = -1;

            if (pModelInfo.FindNode(sID, ref nType, ref sAssetID) == false) return;
            if (nType < 0)
            {
                return;
            }

            ArcGIS.Core.Data.Feature pFeature = await CyneTra.AssetModule.AssetModule.SelectAssetByID(nType, sAssetID, true, true);
            if (pFeature != null)
            {
                string sLayer = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nType).LayerName;

                await CyneTra.AssetModule.DocWinProperty.Instance.ReadAssetData(nType, sAssetID, pFeature, sLayer);
            }
        }

        /// <summary>
        /// Disposes designer components only when called through Dispose, not from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// txtControls is added before toolStrip1, so the strip docks at the top first and the
        /// fill-docked text box takes the remaining space; Init later overrides btnClear's
        /// visibility.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSimpleControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnEdit = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnValidate = new System.Windows.Forms.ToolStripButton();
            this.txtControls = new System.Windows.Forms.TextBox();
            this.btnZoomLink = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoomNode = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSave,
            this.toolStripSeparator2,
            this.btnAdd,
            this.btnEdit,
            this.btnDelete,
            this.btnClear,
            this.toolStripSeparator3,
            this.btnZoomLink,
            this.btnZoomNode,
            this.toolStripSeparator1,
            this.btnValidate});
            this.toolStrip1.Location = new System.Drawing.Point(10, 12);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(803, 27);
            this.toolStrip1.TabIndex = 0;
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
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Visible = false;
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
            // txtControls
            // 
            this.txtControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtControls.Location = new System.Drawing.Point(10, 39);
            this.txtControls.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtControls.Multiline = true;
            this.txtControls.Name = "txtControls";
            this.txtControls.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtControls.Size = new System.Drawing.Size(803, 341);
            this.txtControls.TabIndex = 1;
            this.txtControls.MouseClick += new System.Windows.Forms.MouseEventHandler(this.txtControls_MouseClick);
            this.txtControls.TextChanged += new System.EventHandler(this.txtControls_TextChanged);
            // 
            // btnZoomLink
            // 
            this.btnZoomLink.Image = ((System.Drawing.Image)(resources.GetObject("btnZoomLink.Image")));
            this.btnZoomLink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoomLink.Name = "btnZoomLink";
            this.btnZoomLink.Size = new System.Drawing.Size(121, 24);
            this.btnZoomLink.Text = "Zoom to Link";
            this.btnZoomLink.Click += new System.EventHandler(this.btnZoomLink_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnZoomNode
            // 
            this.btnZoomNode.Image = ((System.Drawing.Image)(resources.GetObject("btnZoomNode.Image")));
            this.btnZoomNode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoomNode.Name = "btnZoomNode";
            this.btnZoomNode.Size = new System.Drawing.Size(132, 24);
            this.btnZoomNode.Text = "Zoom to Node";
            this.btnZoomNode.Click += new System.EventHandler(this.btnZoomNode_Click);
            // 
            // frmSimpleControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(823, 392);
            this.Controls.Add(this.txtControls);
            this.Controls.Add(this.toolStrip1);
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSimpleControl";
            this.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Simple Controls";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSimpleControl_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmSimpleControl_KeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
