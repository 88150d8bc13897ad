// Stand-in for ScintillaNET (code editor control): the Python lexer's style numbers for each
// character (0 default, 1 comment, 2 number, 3 string, 4 character string, 5 keyword, 6 and 7
// triple-quoted strings, 8 class name, 9 function name, 10 operator, 11 identifier, 15 decorator).
namespace ScintillaNET
{
    internal static class PythonLexer
    {
        public static byte[] Style(string text, string keywords)
        {
            var pKeywords = new HashSet<string>((keywords ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            var pStyles = new byte[text.Length];
            string sPreviousWord = null;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                int nStart = i;
                byte nStyle;
                if (c == '#')
                {
                    while (i < text.Length && text[i] != '\r' && text[i] != '\n') i++;
                    nStyle = 1;
                }
                else if (c == '"' || c == '\'')
                {
                    bool bTriple = i + 2 < text.Length && text[i + 1] == c && text[i + 2] == c;
                    i += bTriple ? 3 : 1;
                    while (i < text.Length)
                    {
                        if (text[i] == '\\') { i += 2; continue; }
                        // An unclosed single-quoted string stops at the line break and keeps style
                        // 3 or 4; Scintilla's Python lexer gives such a string style 13, a string
                        // that reaches the end of the line.
                        if (!bTriple && (text[i] == '\r' || text[i] == '\n')) break;
                        if (text[i] == c && (!bTriple || (i + 2 < text.Length && text[i + 1] == c && text[i + 2] == c)))
                        {
                            i += bTriple ? 3 : 1;
                            break;
                        }
                        i++;
                    }
                    i = Math.Min(i, text.Length);
                    nStyle = (byte)(bTriple ? (c == '\'' ? 6 : 7) : (c == '"' ? 3 : 4));
                }
                else if (char.IsDigit(c))
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '.' || text[i] == '_')) i++;
                    nStyle = 2;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                    // A string prefix such as r, b or f before a quote is styled here as an
                    // identifier, while Scintilla's lexer styles it as part of the string.
                    string sWord = text.Substring(nStart, i - nStart);
                    nStyle = (byte)(pKeywords.Contains(sWord) ? 5 : sPreviousWord == "class" ? 8 : sPreviousWord == "def" ? 9 : 11);
                    sPreviousWord = sWord;
                }
                else if (c == '@' && (i == 0 || text[i - 1] == '\n' || text[i - 1] == '\r' || char.IsWhiteSpace(text[i - 1])))
                {
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.')) i++;
                    nStyle = 15;
                }
                else
                {
                    i++;
                    nStyle = (byte)(char.IsWhiteSpace(c) ? 0 : 10);
                    if (!char.IsWhiteSpace(c)) sPreviousWord = null;
                }
                for (int j = nStart; j < i; j++) pStyles[j] = nStyle;
            }
            return pStyles;
        }
    }
}
