/*
 * Pretty-prints JSON without parsing it: one pass copies string literals verbatim, drops
 * whitespace outside them, and adds a line break and indentation after each opening bracket and
 * comma and before each closing bracket. Indentation is two spaces per level, capped at 16 levels
 * (32 spaces); other characters pass through unchanged.
 */
using System;
using System.Text;

namespace CyneTra.AssetModule.Scripts;
internal static class ScriptJsonPresentation
{
    internal static string Format(string json)
    {
        var result = new StringBuilder(json.Length);
        int depth = 0;
        bool text = false, escaped = false;
        for (int i = 0; i < json.Length; i++)
        {
            char c = json[i];
            if (text)
            {
                result.Append(c);
                // A backslash marks the next character as escaped, so \" inside a string does not
                // end it.
                if (escaped) escaped = false;
                else if (c == '\\') escaped = true;
                else if (c == '"') text = false;
                continue;
            }
            if (c == '\t' || c == '\n' || c == '\r' || c == ' ') continue;
            if (c == '"') { text = true; result.Append(c); }
            else if (c == '[' || c == '{')
            {
                result.Append(c);
                int next = i + 1;
                while (next < json.Length && json[next] is '\t' or '\n' or '\r' or ' ') next++;
                // An empty container, even with whitespace inside, is written as "{}" or "[]" with
                // no depth change.
                if (next < json.Length && json[next] == (c == '{' ? '}' : ']'))
                {
                    result.Append(json[next]);
                    i = next;
                    continue;
                }
                depth++;
                // E.g. {"a":[1,2]} becomes {, "a": [, 1,, 2, ], } on separate lines indented 0, 2,
                // 4, 4, 2 and 0 spaces.
                Break(ref result, ref depth);
            }
            else if (c == ']' || c == '}')
            {
                depth--;
                Break(ref result, ref depth);
                result.Append(c);
            }
            else if (c == ',') { result.Append(c); Break(ref result, ref depth); }
            else if (c == ':') result.Append(": ");
            else result.Append(c);
        }
        return result.ToString();
    }

    private static void Break(ref StringBuilder result, ref int depth)
    {
        result.Append("\r\n");
        result.Append(' ', Math.Min(depth, 16) * 2);
    }
}
