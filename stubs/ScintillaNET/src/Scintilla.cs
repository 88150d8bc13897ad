// Stand-in for ScintillaNET (code editor control): a working replacement on a WinForms
// RichTextBox. It keeps its own undo history (grouped actions, save point), line table,
// indentation, search and target replacement, an autocompletion list and a call tip shown as
// child controls, and a Python lexer that answers GetStyleAt. Token colours and the line-number
// margin are kept as settings but not drawn: the text shows in the default style.
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : RichTextBox
    {
        private const int WM_PAINT = 0x000F;

        private readonly Stack<KeyValuePair<string, int>> m_pUndo = new Stack<KeyValuePair<string, int>>();
        private readonly Stack<KeyValuePair<string, int>> m_pRedo = new Stack<KeyValuePair<string, int>>();
        private readonly Dictionary<int, string> m_pKeywords = new Dictionary<int, string>();
        private readonly ListBox m_pAutoCList = new ListBox { Visible = false, IntegralHeight = true, Height = 120, Width = 320, TabStop = false };
        private readonly Label m_pCallTip = new Label { Visible = false, AutoSize = true, BorderStyle = BorderStyle.FixedSingle, BackColor = SystemColors.Info, ForeColor = SystemColors.InfoText, Padding = new Padding(2) };
        private string m_sText = string.Empty;
        private string m_sSavePoint = string.Empty;
        private int m_nCaret;
        private int m_nUndoGroup;
        private bool m_bGroupRecorded;
        private bool m_bRestoring;
        private int m_nPendingChar = -1;
        private bool m_bPendingDelete;
        private bool m_bAutoCCancelled;
        private int m_nAutoCStart;
        private List<int> m_pLineStarts;
        private byte[] m_pStyleCache;

        public Scintilla()
        {
            AcceptsTab = true;
            DetectUrls = false;
            HideSelection = false;
            ScrollBars = RichTextBoxScrollBars.Both;
            Lines = new LineCollection(this);
            m_pAutoCList.MouseDoubleClick += (sender, e) => AutoCComplete();
            Controls.Add(m_pAutoCList);
            Controls.Add(m_pCallTip);
        }

        public event EventHandler<CharAddedEventArgs> CharAdded;
        public event EventHandler<EventArgs> UpdateUI;
        public event EventHandler<EventArgs> SavePointLeft;
        public event EventHandler<EventArgs> SavePointReached;
        public event EventHandler<EventArgs> Painted;
        public event EventHandler<AutoCSelectionEventArgs> AutoCSelection;
        public event EventHandler<EventArgs> AutoCCancelled;
        public event EventHandler<EventArgs> AutoCCharDeleted;

        public new LineCollection Lines { get; }
        public StyleCollection Styles { get; } = new StyleCollection();
        public MarginCollection Margins { get; } = new MarginCollection();

        public int TabWidth { get; set; } = 8;
        public int IndentWidth { get; set; }
        public bool UseTabs { get; set; } = true;
        /// <summary>
        /// Stored only, and no guides are drawn, unlike ScintillaNET.
        /// </summary>
        public IndentView IndentationGuides { get; set; }
        public Eol EolMode { get; set; } = Eol.CrLf;
        public string LexerName { get; set; } = "null";
        public Color CaretForeColor { get; set; }
        public Color SelectionTextColor { get; set; }
        public Color SelectionInactiveTextColor { get; set; }
        public new Color SelectionBackColor { get; set; }
        public Color SelectionInactiveBackColor { get; set; }

        public WrapMode WrapMode
        {
            get { return WordWrap ? WrapMode.Word : WrapMode.None; }
            // Every mode other than None turns on the text box's word wrap, so Char or Whitespace
            // reads back as Word, whereas ScintillaNET keeps and draws each wrap mode.
            set { WordWrap = value != WrapMode.None; }
        }

        // ---- text, positions and lines ----

        /// <summary>The caret: the end of the selection.</summary>
        public int CurrentPosition => SelectionStart + SelectionLength;

        public int SelectionEnd => SelectionStart + SelectionLength;

        /// <summary>
        /// The text is compared with the text kept at the save point, so typing the saved text back
        /// makes this false again; in ScintillaNET the save point is a place in the undo history,
        /// and edits that happen to restore the text still count as modified.
        /// </summary>
        public new bool Modified => !string.Equals(Text, m_sSavePoint, StringComparison.Ordinal);

        /// <summary>Index of the first line shown; setting it scrolls that line into view.</summary>
        public int FirstVisibleLine
        {
            get => GetLineFromCharIndex(GetCharIndexFromPosition(new System.Drawing.Point(1, 1)));
            set
            {
                if (value < 0 || value >= Lines.Count) return;
                int nStart = SelectionStart, nLength = SelectionLength;
                // The line is only scrolled into view, so it need not end up at the top, whereas
                // ScintillaNET scrolls so that the given line is the first one shown.
                Select(Lines[value].Position, 0);
                ScrollToCaret();
                Select(nStart, nLength);
            }
        }

        /// <summary>The text box scrolls horizontally to the caret itself; the offset is not kept.</summary>
        public int XOffset
        {
            // ScintillaNET reads and sets the horizontal scroll offset here; this stub always
            // gives 0 and drops the value set.
            get => 0;
            set { }
        }

        public int TargetStart { get; set; }
        public int TargetEnd { get; set; }

        internal List<int> LineStarts
        {
            get
            {
                if (m_pLineStarts != null) return m_pLineStarts;
                string sText = Text;
                var pStarts = new List<int> { 0 };
                for (int i = 0; i < sText.Length; i++)
                {
                    if (sText[i] == '\r' && i + 1 < sText.Length && sText[i + 1] == '\n') i++;
                    if (sText[i] == '\n' || sText[i] == '\r') pStarts.Add(i + 1);
                }
                return m_pLineStarts = pStarts;
            }
        }

        public int LineFromPosition(int position)
        {
            List<int> pStarts = LineStarts;
            int nIndex = pStarts.BinarySearch(Math.Max(0, Math.Min(position, TextLength)));
            return nIndex >= 0 ? nIndex : ~nIndex - 1;
        }

        public string GetTextRange(int position, int length) => Text.Substring(position, length);

        /// <summary>Start of the word that ends at the position.</summary>
        public int WordStartPosition(int position, bool onlyWordCharacters)
        {
            // onlyWordCharacters is ignored: the scan always stops at the first character that is
            // not a letter, digit or underscore, whereas ScintillaNET with false moves back over
            // whatever class of character precedes the position.
            string sText = Text;
            while (position > 0 && IsWordChar(sText[position - 1])) position--;
            return position;
        }

        public void GotoPosition(int position)
        {
            Select(position, 0);
            ScrollToCaret();
        }

        public void SetSelection(int caret, int anchor)
        {
            // The direction is lost: the caret always lands at the far end, so CurrentPosition
            // gives the larger of caret and anchor, whereas ScintillaNET puts the caret at the
            // caret argument even when it precedes the anchor.
            Select(Math.Min(caret, anchor), Math.Abs(caret - anchor));
        }

        public void ReplaceSelection(string text)
        {
            SelectedText = text ?? string.Empty;
        }

        public void ScrollCaret() => ScrollToCaret();

        /// <summary>Replaces the target range with the text; the target then spans the new text.</summary>
        public int ReplaceTarget(string text)
        {
            text ??= string.Empty;
            Select(TargetStart, TargetEnd - TargetStart);
            SelectedText = text;
            TargetEnd = TargetStart + text.Length;
            return text.Length;
        }

        /// <summary>
        /// Position of the first match between start and end, searching backwards when start is
        /// after end; -1 when there is none.
        /// </summary>
        public int FindText(SearchFlags flags, string text, int start, int end)
        {
            if (string.IsNullOrEmpty(text)) return -1;
            string sText = Text;
            var eCompare = (flags & SearchFlags.MatchCase) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int nLow = Math.Max(0, Math.Min(start, end)), nHigh = Math.Min(sText.Length, Math.Max(start, end));
            if (nHigh - nLow < text.Length) return -1;
            return start <= end
                ? sText.IndexOf(text, nLow, nHigh - nLow, eCompare)
                : sText.LastIndexOf(text, nHigh - 1, nHigh - nLow, eCompare);
        }

        internal int GetLineIndentation(Line line)
        {
            string sText = Text;
            int nColumn = 0;
            for (int i = line.Position; i < line.EndPosition && (sText[i] == ' ' || sText[i] == '\t'); i++)
                nColumn = sText[i] == '\t' ? (nColumn / Math.Max(1, TabWidth) + 1) * Math.Max(1, TabWidth) : nColumn + 1;
            return nColumn;
        }

        /// <summary>Rewrites the line's leading blanks; a caret inside them moves to their end.</summary>
        internal void SetLineIndentation(Line line, int indentation)
        {
            string sText = Text;
            int nEnd = line.Position;
            while (nEnd < line.EndPosition && (sText[nEnd] == ' ' || sText[nEnd] == '\t')) nEnd++;
            indentation = Math.Max(0, indentation);
            string sIndent = UseTabs
                ? new string('\t', indentation / Math.Max(1, TabWidth)) + new string(' ', indentation % Math.Max(1, TabWidth))
                : new string(' ', indentation);
            if (sText.Substring(line.Position, nEnd - line.Position) == sIndent) return;
            int nCaret = CurrentPosition;
            Select(line.Position, nEnd - line.Position);
            SelectedText = sIndent;
            int nNewEnd = line.Position + sIndent.Length;
            Select(nCaret <= nEnd ? (nCaret < line.Position ? nCaret : nNewEnd) : nCaret + nNewEnd - nEnd, 0);
        }

        // ---- undo history and save point ----

        public new bool CanUndo => m_pUndo.Count > 0;
        public new bool CanRedo => m_pRedo.Count > 0;

        public new void Undo() => Restore(m_pUndo, m_pRedo);

        public new void Redo() => Restore(m_pRedo, m_pUndo);

        /// <summary>Changes until EndUndoAction are undone as one.</summary>
        public void BeginUndoAction()
        {
            if (m_nUndoGroup++ == 0) m_bGroupRecorded = false;
        }

        public void EndUndoAction()
        {
            if (m_nUndoGroup > 0) m_nUndoGroup--;
        }

        public void EmptyUndoBuffer()
        {
            m_pUndo.Clear();
            m_pRedo.Clear();
        }

        /// <summary>Marks the current text as saved: Modified is false until it changes again.</summary>
        public void SetSavePoint()
        {
            m_sSavePoint = Text;
            SavePointReached?.Invoke(this, EventArgs.Empty);
        }

        private void Restore(Stack<KeyValuePair<string, int>> from, Stack<KeyValuePair<string, int>> to)
        {
            if (from.Count == 0) return;
            var pState = from.Pop();
            to.Push(new KeyValuePair<string, int>(Text, CurrentPosition));
            m_bRestoring = true;
            try
            {
                Text = pState.Key;
            }
            finally
            {
                m_bRestoring = false;
            }
            Select(Math.Min(pState.Value, TextLength), 0);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            string sText = Text;
            bool bWasModified = !string.Equals(m_sText, m_sSavePoint, StringComparison.Ordinal);
            if (!m_bRestoring && !string.Equals(sText, m_sText, StringComparison.Ordinal))
            {
                if (m_nUndoGroup == 0 || !m_bGroupRecorded) m_pUndo.Push(new KeyValuePair<string, int>(m_sText, m_nCaret));
                m_bGroupRecorded = m_nUndoGroup > 0;
                m_pRedo.Clear();
            }
            m_sText = sText;
            m_pLineStarts = null;
            m_pStyleCache = null;
            base.OnTextChanged(e);
            bool bModified = Modified;
            if (bModified != bWasModified) (bModified ? SavePointLeft : SavePointReached)?.Invoke(this, EventArgs.Empty);
            if (m_nPendingChar >= 0)
            {
                int nChar = m_nPendingChar;
                m_nPendingChar = -1;
                CharAdded?.Invoke(this, new CharAddedEventArgs(nChar));
            }
            if (AutoCActive) AutoCFollowText();
            RaiseUpdateUI();
        }

        protected override void OnSelectionChanged(EventArgs e)
        {
            base.OnSelectionChanged(e);
            RaiseUpdateUI();
        }

        private void RaiseUpdateUI()
        {
            m_nCaret = CurrentPosition;
            UpdateUI?.Invoke(this, EventArgs.Empty);
        }

        // ---- keys ----

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.Z)) { if (!ReadOnly) Undo(); return true; }
            if (keyData == (Keys.Control | Keys.Y)) { if (!ReadOnly) Redo(); return true; }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (AutoCActive)
            {
                switch (e.KeyCode)
                {
                    case Keys.Up:
                    case Keys.Down:
                        int nIndex = m_pAutoCList.SelectedIndex + (e.KeyCode == Keys.Up ? -1 : 1);
                        if (nIndex >= 0 && nIndex < m_pAutoCList.Items.Count) m_pAutoCList.SelectedIndex = nIndex;
                        e.Handled = e.SuppressKeyPress = true;
                        return;
                    case Keys.Enter:
                    case Keys.Tab:
                        AutoCComplete();
                        e.Handled = e.SuppressKeyPress = true;
                        return;
                    case Keys.Escape:
                        AutoCCancelByUser();
                        e.Handled = e.SuppressKeyPress = true;
                        return;
                    case Keys.Back:
                        m_bPendingDelete = true;
                        break;
                }
            }
            if (e.KeyCode == Keys.Escape && CallTipActive) CallTipCancel();
            if (e.KeyData == Keys.Tab && !UseTabs && !ReadOnly)
            {
                // Indentation with spaces up to the next indent stop.
                int nColumn = CurrentPosition - Lines[LineFromPosition(CurrentPosition)].Position;
                int nWidth = Math.Max(1, IndentWidth > 0 ? IndentWidth : TabWidth);
                SelectedText = new string(' ', nWidth - nColumn % nWidth);
                e.Handled = e.SuppressKeyPress = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (ReadOnly) { base.OnKeyPress(e); return; }
            if (e.KeyChar == '\r' || e.KeyChar == '\n')
            {
                // A new line takes the document's line-break style.
                e.Handled = true;
                string sEol = EolMode == Eol.CrLf ? "\r\n" : EolMode == Eol.Cr ? "\r" : "\n";
                m_nPendingChar = sEol[sEol.Length - 1];
                SelectedText = sEol;
                return;
            }
            if (e.KeyChar == '\t' && !UseTabs)
            {
                e.Handled = true;
                return;
            }
            if (!char.IsControl(e.KeyChar)) m_nPendingChar = e.KeyChar;
            base.OnKeyPress(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            if (AutoCActive) AutoCCancelByUser();
            base.OnLeave(e);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT) Painted?.Invoke(this, EventArgs.Empty);
        }

        // ---- autocompletion list ----

        public bool AutoCActive => m_pAutoCList.Visible;
        public bool AutoCCancelAtStart { get; set; } = true;
        /// <summary>
        /// Stored only: AutoCShow shows the list even for a single item, whereas ScintillaNET with
        /// this set inserts a single match at once without showing the list.
        /// </summary>
        public bool AutoCChooseSingle { get; set; }
        public char AutoCSeparator { get; set; } = ' ';
        public char AutoCTypeSeparator { get; set; } = '?';

        /// <summary>Shows the list for the word of lenEntered characters before the caret.</summary>
        public void AutoCShow(int lenEntered, string list)
        {
            m_nAutoCStart = Math.Max(0, CurrentPosition - lenEntered);
            m_pAutoCList.BeginUpdate();
            m_pAutoCList.Items.Clear();
            foreach (string sItem in (list ?? string.Empty).Split(AutoCSeparator))
            {
                int nType = sItem.IndexOf(AutoCTypeSeparator);
                string sText = nType >= 0 ? sItem.Substring(0, nType) : sItem;
                if (sText.Length > 0) m_pAutoCList.Items.Add(sText);
            }
            m_pAutoCList.EndUpdate();
            if (m_pAutoCList.Items.Count == 0) { AutoCCancel(); return; }
            Point pAt = GetPositionFromCharIndex(m_nAutoCStart);
            m_pAutoCList.Location = new Point(Math.Max(0, pAt.X), pAt.Y + Font.Height + 2);
            m_pAutoCList.Visible = true;
            m_pAutoCList.BringToFront();
            AutoCFollowText();
        }

        public void AutoCCancel()
        {
            m_bAutoCCancelled = true;
            m_pAutoCList.Visible = false;
        }

        private void AutoCCancelByUser()
        {
            AutoCCancel();
            AutoCCancelled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Selects the first item that starts with the word typed so far.</summary>
        private void AutoCFollowText()
        {
            int nCaret = CurrentPosition;
            if (nCaret < m_nAutoCStart || (AutoCCancelAtStart && nCaret == m_nAutoCStart && m_bPendingDelete))
            {
                m_bPendingDelete = false;
                AutoCCancelByUser();
                return;
            }
            if (m_bPendingDelete)
            {
                m_bPendingDelete = false;
                AutoCCharDeleted?.Invoke(this, EventArgs.Empty);
                if (!AutoCActive) return;
            }
            string sWord = Text.Substring(m_nAutoCStart, nCaret - m_nAutoCStart);
            for (int i = 0; i < m_pAutoCList.Items.Count; i++)
            {
                if (((string)m_pAutoCList.Items[i]).StartsWith(sWord, StringComparison.OrdinalIgnoreCase))
                {
                    m_pAutoCList.SelectedIndex = i;
                    return;
                }
            }
            m_pAutoCList.SelectedIndex = -1;
        }

        /// <summary>
        /// Raises AutoCSelection for the chosen item; unless a handler cancels the list, the item
        /// replaces the word typed.
        /// </summary>
        private void AutoCComplete()
        {
            if (!AutoCActive || !(m_pAutoCList.SelectedItem is string sItem)) { AutoCCancelByUser(); return; }
            m_bAutoCCancelled = false;
            AutoCSelection?.Invoke(this, new AutoCSelectionEventArgs(sItem));
            if (m_bAutoCCancelled) return;
            m_pAutoCList.Visible = false;
            Select(m_nAutoCStart, Math.Max(0, CurrentPosition - m_nAutoCStart));
            SelectedText = sItem;
        }

        // ---- call tip ----

        public bool CallTipActive => m_pCallTip.Visible;

        public void CallTipShow(int position, string definition)
        {
            m_pCallTip.Text = definition;
            Point pAt = GetPositionFromCharIndex(Math.Max(0, Math.Min(position, TextLength)));
            m_pCallTip.Location = new Point(Math.Max(0, pAt.X), pAt.Y + Font.Height + 2);
            m_pCallTip.Visible = true;
            m_pCallTip.BringToFront();
        }

        public void CallTipCancel()
        {
            m_pCallTip.Visible = false;
        }

        /// <summary>The highlighted part of the tip; the label shows the tip in one colour.</summary>
        public void CallTipSetHlt(int hlStart, int hlEnd)
        {
        }

        // ---- styles and lexing ----

        public void SetKeywords(int set, string keywords)
        {
            m_pKeywords[set] = keywords ?? string.Empty;
            m_pStyleCache = null;
        }

        /// <summary>Copies the default style to every other style.</summary>
        public void StyleClearAll()
        {
            Style pDefault = Styles[Style.Default];
            foreach (var pStyle in Styles.All.ToList())
                if (pStyle.Key != Style.Default) pStyle.Value.CopyFrom(pDefault);
        }

        /// <summary>Lexes the range and shows the text in the default style.</summary>
        public void Colorize(int startPos, int endPos)
        {
            // The range arguments are not read and nothing is styled per token, whereas
            // ScintillaNET's Colorize has the lexer style that range; here only the control's
            // colours and font follow the default style.
            Style pDefault = Styles[Style.Default];
            BackColor = pDefault.BackColor;
            ForeColor = pDefault.ForeColor;
            Font = new Font(pDefault.Font, pDefault.Size);
            m_pStyleCache = null;
        }

        /// <summary>The lexer's style number at the position (0 where no lexer applies).</summary>
        public int GetStyleAt(int position)
        {
            if (position < 0 || position >= TextLength) return 0;
            if (m_pStyleCache == null)
            {
                m_pKeywords.TryGetValue(0, out string sKeywords);
                // Only the python lexer is imitated; any other LexerName gives style 0 at every
                // position, whereas ScintillaNET styles the text with whichever lexer is named.
                m_pStyleCache = LexerName == "python"
                    ? PythonLexer.Style(Text, sKeywords)
                    : new byte[TextLength];
            }
            return m_pStyleCache[position];
        }

        /// <summary>Width in pixels of the text drawn in the style's font.</summary>
        public int TextWidth(int style, string text)
        {
            Style pStyle = Styles[style];
            using var pFont = new Font(pStyle.Font, pStyle.Size);
            return TextRenderer.MeasureText(text ?? string.Empty, pFont).Width;
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
    }
}
