// Stand-in for ScintillaNET (code editor control): the enums, styles, margins, lines and event
// arguments the editor uses.
using System.Drawing;

namespace ScintillaNET
{
    public enum WrapMode { None, Word }

    public enum Eol { CrLf, Cr, Lf }

    public enum IndentView { None, LookForward }

    public enum MarginType { Number }

    [Flags]
    public enum SearchFlags { None = 0, MatchCase = 4 }

    /// <summary>Display settings of one style number; Default and LineNumber are the fixed ones.</summary>
    public class Style
    {
        public const int Default = 32;
        public const int LineNumber = 33;

        public Color ForeColor { get; set; } = SystemColors.WindowText;
        public Color BackColor { get; set; } = SystemColors.Window;
        public string Font { get; set; } = "Consolas";
        public int Size { get; set; } = 10;

        internal void CopyFrom(Style style)
        {
            ForeColor = style.ForeColor;
            BackColor = style.BackColor;
            Font = style.Font;
            Size = style.Size;
        }
    }

    public class StyleCollection
    {
        private readonly Dictionary<int, Style> m_pStyles = new Dictionary<int, Style>();

        public Style this[int index]
        {
            get
            {
                if (!m_pStyles.TryGetValue(index, out Style pStyle)) m_pStyles[index] = pStyle = new Style();
                return pStyle;
            }
        }

        internal IEnumerable<KeyValuePair<int, Style>> All => m_pStyles;
    }

    /// <summary>A margin beside the text; the text box shows none, the settings are kept.</summary>
    public class Margin
    {
        public MarginType Type { get; set; }
        public int Width { get; set; }
    }

    public class MarginCollection
    {
        private readonly Dictionary<int, Margin> m_pMargins = new Dictionary<int, Margin>();

        public Margin this[int index]
        {
            get
            {
                if (!m_pMargins.TryGetValue(index, out Margin pMargin)) m_pMargins[index] = pMargin = new Margin();
                return pMargin;
            }
        }
    }

    /// <summary>One line of the document: positions are character offsets in the text.</summary>
    public class Line
    {
        private readonly Scintilla m_pOwner;

        internal Line(Scintilla owner, int index, int position, int endPosition)
        {
            m_pOwner = owner;
            Index = index;
            Position = position;
            EndPosition = endPosition;
        }

        internal int Index { get; }

        /// <summary>Offset of the line's first character.</summary>
        public int Position { get; }

        /// <summary>Offset just after the line, its line break included.</summary>
        public int EndPosition { get; }

        /// <summary>Width of the line's leading blanks in columns; a tab reaches the next tab stop.</summary>
        public int Indentation
        {
            get { return m_pOwner.GetLineIndentation(this); }
            set { m_pOwner.SetLineIndentation(this, value); }
        }
    }

    public class LineCollection
    {
        private readonly Scintilla m_pOwner;

        internal LineCollection(Scintilla owner)
        {
            m_pOwner = owner;
        }

        public int Count => m_pOwner.LineStarts.Count;

        public Line this[int index]
        {
            get
            {
                List<int> pStarts = m_pOwner.LineStarts;
                if (index < 0 || index >= pStarts.Count) throw new ArgumentOutOfRangeException(nameof(index));
                int nEnd = index + 1 < pStarts.Count ? pStarts[index + 1] : m_pOwner.TextLength;
                return new Line(m_pOwner, index, pStarts[index], nEnd);
            }
        }
    }

    public class CharAddedEventArgs : EventArgs
    {
        public CharAddedEventArgs(int ch)
        {
            Char = ch;
        }

        /// <summary>The character typed.</summary>
        public int Char { get; }
    }

    public class AutoCSelectionEventArgs : EventArgs
    {
        public AutoCSelectionEventArgs(string text)
        {
            Text = text;
        }

        /// <summary>The list item chosen.</summary>
        public string Text { get; }
    }
}
