/*
 * Works out Python completions for a caret position in a script. It offers keyword-argument names
 * and the active parameter for calls into a catalogued module, and member names after a module
 * alias and a dot. When the caret is inside a string literal, it offers capability identifiers or
 * keys for an arguments dictionary instead. Analyze drives the process: Lex produces a flat token
 * list and reports whether the caret sits in a comment or string, ResolveBindings finds which
 * local names refer to the module or its members, and bracket stacks with SplitArguments locate
 * the enclosing call and its arguments. The literal helpers call Analyze again at the literal or
 * its dictionary to learn which parameter that value fills. SuppressFallback tells the caller not
 * to add generic completions.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule.Scripts
{
    internal static class PythonCompletionContext
    {
        /// <summary>
        /// Longer texts get no analysis, because each call relexes the whole text and the binding
        /// check walks every token once per alias.
        /// </summary>
        private const int MaximumDocumentLength = 256 * 1024;

        /// <summary>
        /// The caret is an offset from 0 to text.Length inclusive. A null catalog is replaced by
        /// its default only on the string-literal paths; the call and member paths read
        /// PythonApiCatalog directly.
        /// </summary>
        internal static PythonCompletionResult Analyze(
            string? text,
            int caret,
            IReadOnlyList<PythonCapability>? capabilities = null,
            IReadOnlyDictionary<string, IReadOnlyList<PythonArgumentProperty>>? argumentCatalog = null)
        {
            var result = new PythonCompletionResult();
            // Invalid input yields an empty result with fallback suppressed.
            if (text is null || caret < 0 || caret > text.Length || text.Length > MaximumDocumentLength)
            {
                result.SuppressFallback = true;
                return result;
            }
            var tokens = Lex(text, caret, out bool hidden);
            // The caret is in a comment or string, so only literal completions apply. In a
            // comment, neither helper finds a string token, and the result stays empty.
            if (hidden)
            {
                result.SuppressFallback = true;
                var argument = ArgumentKeyLiteral(text, caret, tokens,
                    capabilities,
                    argumentCatalog ?? PythonArgumentCatalog.ByCapability, result);
                return argument.IsArgumentKey
                    ? argument
                    : CapabilityLiteral(text, caret, tokens, capabilities ?? PythonCapabilityCatalog.Entries, result);
            }
            // Walks back over identifier characters, so "x = ab|" gives the prefix "ab".
            int prefixStart = caret;
            while (prefixStart > 0 && IdentifierPart(text[prefixStart - 1])) prefixStart--;
            result.Prefix = text[prefixStart..caret];
            // The caret is in the middle of a word such as "ab|c", and completing there would
            // split the identifier.
            if (caret < text.Length && IdentifierPart(text[caret]))
            {
                result.SuppressFallback = true;
                return result;
            }
            var bindings = ResolveBindings(text, tokens, caret);
            // Tokens before the prefix, with line breaks dropped, so a dot followed by a wrapped
            // line is still seen.
            var left = tokens.Where(t => t.End <= prefixStart && t.Value != "\n").ToList();
            // Member access: for "m.re|", target is "m". It must be a module binding and must not
            // itself follow a dot. The method returns here even when no suggestion is made.
            if (left.Count >= 2 && left[^1].Value == ".")
            {
                string target = left[^2].Value;
                if (bindings.TryGetValue(target, out var binding) && binding.Member is null
                    && (left.Count < 3 || left[^3].Value != "."))
                {
                    result.SuppressFallback = true;
                    result.IsMemberAccess = true;
                    result.Suggestions = PythonApiCatalog.Members.Keys
                        .Where(n => n.StartsWith(result.Prefix, System.StringComparison.Ordinal))
                        .OrderBy(n => n, System.StringComparer.Ordinal).ToArray();
                }
                return result;
            }

            // Uses Start < caret so the identifier being typed is included as part of the current
            // argument.
            var beforeCaret = tokens.Where(t => t.Start < caret && t.Value != "\n").ToList();
            // Holds the indexes of unclosed openers. A closer that does not match its opener
            // abandons the analysis.
            var stack = new Stack<int>();
            for (int i = 0; i < beforeCaret.Count; i++)
            {
                string value = beforeCaret[i].Value;
                if (value is "(" or "[" or "{") stack.Push(i);
                else if (value is ")" or "]" or "}")
                {
                    if (stack.Count == 0 || !Matches(beforeCaret[stack.Peek()].Value, value)) return result;
                    stack.Pop();
                }
            }
            // The innermost unclosed bracket must be "(". Inside a list or dictionary, no call
            // help is given.
            if (stack.Count == 0 || beforeCaret[stack.Peek()].Value != "(") return result;
            int callIndex = stack.Peek(); if (callIndex == 0) return result;
            string? memberName = null;
            string calleeName = beforeCaret[callIndex - 1].Value;
            // For the "alias.name(" form, name counts only when alias is a module binding and no
            // further dot precedes it. Otherwise a bare callee must be a from-import alias, which
            // maps to its catalog member.
            if (callIndex >= 3 && beforeCaret[callIndex - 2].Value == ".")
            {
                if (callIndex >= 4 && beforeCaret[callIndex - 4].Value == ".") return result;
                if (bindings.TryGetValue(beforeCaret[callIndex - 3].Value, out var mod) && mod.Member is null)
                    memberName = calleeName;
            }
            else if (bindings.TryGetValue(calleeName, out var imported))
                memberName = imported.Member;
            if (memberName is null || !PythonApiCatalog.Members.TryGetValue(memberName, out var member)) return result;
            result.Signature = member.Signature;
            result.Documentation = member.Documentation;
            // Offset of the call's "(", which the literal helpers compare to confirm they are in
            // this call.
            result.CallStart = beforeCaret[callIndex].Start;
            // Arguments split at top-level commas. The last entry is the one holding the caret and
            // may be empty, e.g. "f(1, b=2, |" gives [1], [b,=,2], [].
            var completedArgs = SplitArguments(beforeCaret.Skip(callIndex + 1).ToList());
            var used = new HashSet<string>(System.StringComparer.Ordinal);
            int positionalCount = 0;
            // Parameters that accept positional values, in declaration order. The nth positional
            // argument fills the nth entry.
            var unsafePositional = member.Parameters.Where(p => p.Kind is "positional_only" or "positional_or_keyword").ToArray();
            // A lambda's parameter commas and defaults would look like arguments, so its presence
            // makes the mapping uncertain.
            bool uncertain = completedArgs.SelectMany(a => a).Any(t => t.Value == "lambda");
            for (int i = 0; i < completedArgs.Count - 1; i++)
            {
                var arg = completedArgs[i]; if (arg.Count == 0) continue;
                // An unpacked argument hides how many positions it fills.
                if (arg[0].Value is "*" or "**") { uncertain = true; continue; }
                if (arg.Count >= 2 && arg[1].Value == "=") used.Add(arg[0].Value);
                else { if (positionalCount < unsafePositional.Length) used.Add(unsafePositional[positionalCount].Name); positionalCount++; }
            }
            var current = completedArgs[^1];
            // currentName is set for the "name =" form; currentPrefix is set when the current
            // argument is a lone identifier.
            string? currentName = current.Count >= 2 && current[1].Value == "=" ? current[0].Value : null;
            string? currentPrefix = current.Count == 1 && Identifier(current[0].Value) ? current[0].Value : null;
            // Collects the whole argument list on both sides of the caret, up to the ")" at depth
            // 0, or to the end of text if the call is unclosed.
            int rigidCallIndex = tokens.FindIndex(t => t.Start == result.CallStart);
            var suffix = new List<PythonCompletionContext.Token>(); int depth = 0;
            for (int i = rigidCallIndex + 1; i < tokens.Count; i++)
            {
                var token = tokens[i]; if (token.Value == ")" && depth == 0) break;
                if (token.Value is "(" or "[" or "{") depth++;
                if (token.Value is ")" or "]" or "}") depth--;
                suffix.Add(token);
            }
            var suffixArguments = SplitArguments(suffix.Where(t => t.Value != "\n").ToList());
            // Keywords written anywhere in the call count as used, so they are not suggested
            // again. Unpacking after the caret also makes the mapping uncertain.
            foreach (var arg in suffixArguments)
            {
                if (arg.Count >= 2 && arg[1].Value == "=") used.Add(arg[0].Value);
                bool rigidVariadic = arg.Count > 0 && arg[0].Value is "*" or "**";
                if (rigidVariadic) uncertain = true;
            }
            // The call cannot be mapped reliably. Signature and CallStart stay set.
            if (uncertain || positionalCount > unsafePositional.Length) { result.SuppressFallback = true; return result; }
            // A named argument resolves to that parameter, except a positional-only one, which
            // cannot be passed by name. Otherwise it takes the next free positional slot: with
            // parameters (x, y, *, z), "f(1, |" gives y.
            var currentParameter = currentName is not null ? member.Parameters.FirstOrDefault(p => p.Name == currentName && p.Kind != "positional_only") : unsafePositional.Skip(positionalCount).FirstOrDefault();
            // Once positional slots are full, a typed prefix selects a keyword-only parameter only
            // when exactly one unused name matches. Taking two is enough to detect ambiguity.
            if (currentParameter is null && currentName is null && currentPrefix is not null && positionalCount >= unsafePositional.Length)
            {
                var partial = member.Parameters.Where(p => p.Kind == "keyword_only" && p.Name.StartsWith(currentPrefix, System.StringComparison.Ordinal) && !used.Contains(p.Name)).Take(2).ToArray();
                if (partial.Length == 1) currentParameter = partial[0];
            }
            if (currentParameter is not null && !uncertain)
            {
                result.ActiveParameter = currentParameter.Name;
                // True where a value would start: nothing typed yet, or "name =" with no value.
                // The literal helpers depend on this.
                result.ArgumentValueSlot = current.Count == 0 || (current.Count == 2 && currentName is not null);
                // Locates each parameter's display text after the previous one ends, so repeated
                // substrings resolve in order. For "f(ab, a)", "a" is found at 6, not 2. If a
                // display is not found, the search stops and the range stays unset.
                int offset = member.Signature.IndexOf('(') + 1;
                foreach (var parameter in member.Parameters)
                {
                    int start = member.Signature.IndexOf(parameter.Display, offset, System.StringComparison.Ordinal);
                    if (start < 0) break; if (parameter == currentParameter) { result.ParameterStart = start; result.ParameterEnd = start + parameter.Display.Length; break; }
                    offset = start + parameter.Display.Length;
                }
            }
            // A keyword name could go here: the argument is empty or a lone identifier.
            bool nameSlot = current.Count == 0 || currentPrefix is not null;
            // With no positional slot left and no name typed, only keyword names fit, so generic
            // completions are suppressed.
            if (currentName is null && positionalCount >= unsafePositional.Length) result.SuppressFallback = true;
            int currentArgumentIndex = completedArgs.Count - 1;
            var firstRightToken = suffix.FirstOrDefault(t => t.Value != "\n" && t.End > caret);
            // A line break between the caret and the next token means the typed prefix stands
            // alone rather than continuing into the next line.
            bool replacingKeywordName = currentPrefix is not null && firstRightToken is not null
                && suffix.Any(t => t.Value == "\n" && t.Start >= caret && t.End <= firstRightToken.Start);
            // If the current argument already continues past the caret, inserting "name=" would
            // collide with it.
            bool currentArgumentAfterCaret = currentArgumentIndex < suffixArguments.Count
                && suffixArguments[currentArgumentIndex].Any(t => t.End > caret) && !replacingKeywordName;
            // A later argument that is not "name=" is positional, and Python rejects a positional
            // argument after a keyword argument.
            bool replacingFollowingKeyword = suffixArguments.Skip(currentArgumentIndex + 1).Any(arg =>
                arg.Count > 0 && !(arg.Count >= 2 && Identifier(arg[0].Value) && arg[1].Value == "="));
            if (nameSlot && !uncertain && !currentArgumentAfterCaret && !replacingFollowingKeyword)
            {
                result.SuppressFallback = true;
                // Keyword-capable, unused names matching the prefix, each with "=" appended and
                // sorted ordinally.
                result.Suggestions = member.Parameters
                    .Where(p => p.Kind is "keyword_only" or "positional_or_keyword")
                    .Where(p => !used.Contains(p.Name) && p.Name.StartsWith(result.Prefix, System.StringComparison.Ordinal))
                    .Select(p => p.Name + "=")
                    .OrderBy(n => n, System.StringComparer.Ordinal).ToArray();
            }
            return result;
        }

        /// <summary>
        /// Completes a key inside a dictionary literal passed as the "arguments" value of a call
        /// whose capability_id is a plain string. Properties come from that capability's catalog
        /// entry. On any doubt, it returns result untouched so the capability path can try.
        /// </summary>
        private static PythonCompletionResult ArgumentKeyLiteral(
            string text, int caret, List<Token> tokens,
            IReadOnlyList<PythonCapability>? capabilities,
            IReadOnlyDictionary<string, IReadOnlyList<PythonArgumentProperty>> catalog,
            PythonCompletionResult result)
        {
            // Start < caret excludes a caret before the opening quote; End >= caret admits the end
            // of an unterminated literal.
            var literal = tokens.FirstOrDefault(t => t.Value == "<string>" && t.Start < caret && t.End >= caret);
            if (literal is null) return result;
            int keyStart = literal.Start; char stringQuote = text[keyStart];
            // Rejects prefixed strings (an identifier character before the quote), a quote
            // directly before, and triple-quoted strings.
            if (keyStart > 0 && (IdentifierPart(text[keyStart - 1]) || text[keyStart - 1] == stringQuote)
                || keyStart + 2 < text.Length && text[keyStart + 1] == stringQuote && text[keyStart + 2] == stringQuote)
                return result;
            string prefix = text[(keyStart + 1)..caret];
            if (!prefix.All(c => c is >= 'a' and <= 'z' or >= 'A' and <= 'Z' or >= '0' and <= '9' or '_')) return result;
            // The caret must sit just before the closing quote or at the end of an unterminated
            // literal. For a literal spanning "ab" at offsets 10 to 14, the caret must be 13.
            bool terminated = literal.End > keyStart + 1 && text[literal.End - 1] == stringQuote;
            if (terminated ? caret != literal.End - 1 : caret != literal.End) return result;

            var stack = new Stack<Token>();
            foreach (var token in tokens.Where(t => t.Start < keyStart && t.Value != "\n"))
            {
                if (token.Value is "(" or "[" or "{") stack.Push(token);
                else if (token.Value is ")" or "]" or "}")
                {
                    if (stack.Count == 0 || !Matches(stack.Pop().Value, token.Value)) return result;
                }
            }
            // The innermost opener before the key must be "{", and the opener around it must be
            // "(".
            if (stack.Count < 2 || stack.Peek().Value != "{") return result;
            var dictionary = stack.Pop();
            if (stack.Peek().Value != "(") return result;
            // Re-analyzes with the caret at "{", the dictionary's value slot. It must be the
            // "arguments" parameter, a fresh value slot, and this same call.
            var call = Analyze(text, dictionary.Start, capabilities, catalog);
            if (call.ActiveParameter != "arguments" || !call.ArgumentValueSlot || call.CallStart != stack.Peek().Start) return result;
            var member = PythonApiCatalog.Members.Values.FirstOrDefault(m => m.Signature == call.Signature);
            if (member is null || !member.Parameters.Any(p => p.Name == "capability_id")) return result;
            var unsafeParams = member.Parameters.Where(p => p.Kind is "positional_only" or "positional_or_keyword").ToArray();
            int rigidCallIndex = tokens.FindIndex(t => t.Start == call.CallStart);
            var rigidPrefix = new List<Token>(); int prefixDepth = 0;
            // Gathers the call's whole argument list. A negative depth means a stray closer.
            foreach (var tok in tokens.Skip(rigidCallIndex + 1))
            {
                if (tok.Value == ")" && prefixDepth == 0) break;
                if (tok.Value is "(" or "[" or "{") prefixDepth++;
                if (tok.Value is ")" or "]" or "}") prefixDepth--;
                if (prefixDepth < 0) return result;
                if (tok.Value != "\n") rigidPrefix.Add(tok);
            }
            var completedArguments = SplitArguments(rigidPrefix);
            string? capabilityId = null; var names = new HashSet<string>(System.StringComparer.Ordinal);
            bool variadicSeen = false;
            for (int i = 0; i < completedArguments.Count; i++)
            {
                var arg = completedArguments[i];
                // An empty argument is allowed only last, as after a trailing comma.
                if (arg.Count == 0) { if (i != completedArguments.Count - 1) return result; continue; }
                bool named = arg.Count >= 2 && Identifier(arg[0].Value) && arg[1].Value == "=";
                // Rejects unpacking and any positional argument after a keyword argument. The ith
                // positional argument maps to the ith positional parameter, and each name may
                // appear once.
                if (arg[0].Value is "*" or "**" || (!named && variadicSeen)) return result;
                variadicSeen |= named;
                string? argumentName = named ? arg[0].Value
                    : i < unsafeParams.Length ? unsafeParams[i].Name : null;
                if (argumentName is null || !member.Parameters.Any(p => p.Name == argumentName) || !names.Add(argumentName))
                    return result;
                if (argumentName != "capability_id") continue;
                var value = named ? arg.Skip(2).ToList() : arg;
                // The capability_id value must be one plain string token, whose content keys the
                // catalog.
                if (capabilityId is not null || value.Count != 1 || !PlainString(text, value[0], out capabilityId)) return result;
            }
            if (capabilityId is null || !catalog.TryGetValue(capabilityId, out var envelope)) return result;

            int dictionaryCallIndex = tokens.FindIndex(t => t.Start == dictionary.Start);
            var rigidDictionaryPrefix = new List<Token>();
            var activeExpressions = new Stack<string>(); Token? closing = null;
            foreach (var token in tokens.Skip(dictionaryCallIndex + 1))
            {
                // While the key is unterminated, scanning stops at the first line break after the
                // caret.
                if (!terminated && token.Start >= caret && token.Value == "\n") break;
                if (token.Value == "}" && activeExpressions.Count == 0) { closing = token; break; }
                // Comprehensions, lambdas and yields make the keys unpredictable.
                if (token.Value is "for" or "lambda" or "yield") return result;
                if (token.Value is "(" or "[" or "{") activeExpressions.Push(token.Value);
                else if (token.Value is ")" or "]" or "}")
                {
                    if (activeExpressions.Count == 0 || !Matches(activeExpressions.Pop(), token.Value)) return result;
                }
                if (token.Value != "\n") rigidDictionaryPrefix.Add(token);
            }
            if (closing is not null)
            {
                var raw = tokens.FirstOrDefault(t => t.Start >= closing.End && t.Value != "\n");
                // The dictionary must be the whole argument value, so only ",", ")" or nothing may
                // follow "}".
                if (raw is not null && raw.Value is not ("," or ")")) return result;
            }
            var keys = new HashSet<string>(System.StringComparer.Ordinal); List<Token>? currentKey = null;
            var rigidEntries = SplitArguments(rigidDictionaryPrefix);
            for (int i = 0; i < rigidEntries.Count; i++)
            {
                var entry = rigidEntries[i];
                if (entry.Count == 0) { if (i != rigidEntries.Count - 1) return result; continue; }
                // The entry starting at the key literal is the one being typed. Every other entry
                // must be "'key': value" with a plain-string key, and those keys are excluded from
                // suggestions.
                if (entry[0].Start == keyStart) currentKey = entry;
                else
                {
                    if (entry.Count < 3 || entry[1].Value != ":"
                        || !PlainString(text, entry[0], out string key)) return result;
                    keys.Add(key);
                }
            }
            if (currentKey is null || currentKey.Count > 1 && currentKey[1].Value != ":") return result;
            // Sets the replacement range and suffix. For {"de|"}, the range runs from after the
            // opening quote through the closing quote, with suffix quote plus ": ". For {"de|":
            // 5}, the range extends over the colon and its trailing blanks, keeping the value.
            int suffixEnd = terminated ? literal.End : caret; string suffix = stringQuote.ToString();
            if (currentKey.Count > 1)
            {
                suffixEnd = currentKey[1].End;
                while (suffixEnd < text.Length && text[suffixEnd] is ' ' or '\t') suffixEnd++;
                suffix += text[literal.End..suffixEnd];
            }
            else suffix += ": ";
            result.IsArgumentKey = true; result.Prefix = prefix;
            result.ArgumentKeyStart = keyStart + 1; result.ArgumentKeyEnd = suffixEnd; result.ArgumentKeySuffix = suffix;
            // Identifier names not already present that match the prefix, sorted ordinally, at
            // most 128.
            result.ArgumentProperties = envelope
                .Where(p => Identifier(p.Name) && !keys.Contains(p.Name)
                    && p.Name.StartsWith(prefix, System.StringComparison.Ordinal))
                .OrderBy(p => p.Name, System.StringComparer.Ordinal).Take(128).ToArray();
            result.Suggestions = result.ArgumentProperties.Select(p => p.Name).ToArray();
            return result;
        }

        /// <summary>
        /// Succeeds only for an unprefixed, closed, single-line string without escapes or inner
        /// quotes, so triple-quoted strings fail. value receives the text between the quotes.
        /// </summary>
        private static bool PlainString(string text, Token token, out string value)
        {
            value = "";
            if (token.Value != "<string>" || token.End - token.Start < 2) return false;
            char quote = text[token.Start];
            if (text[token.End - 1] != quote || token.Start > 0 && IdentifierPart(text[token.Start - 1])) return false;
            value = text[(token.Start + 1)..(token.End - 1)];
            return !value.Any(c => c is '\\' or '\r' or '\n' || c == quote);
        }

        /// <summary>
        /// Completes capability identifiers in a string that is the capability_id value. The typed
        /// part may also contain "." and "-".
        /// </summary>
        private static PythonCompletionResult CapabilityLiteral(string text, int caret, List<Token> tokens, IReadOnlyList<PythonCapability> catalog, PythonCompletionResult result)
        {
            var literal = tokens.FirstOrDefault(t => t.Value == "<string>" && t.Start < caret && t.End >= caret);
            if (literal is null) return result;
            int start = literal.Start; char quote = text[start];
            if (start + 2 < text.Length && text[start + 1] == quote && text[start + 2] == quote) return result;
            if (start > 0 && (IdentifierPart(text[start - 1]) || text[start - 1] == quote)) return result;
            string prefix = text[(start + 1)..caret];
            if (!prefix.All(c => c is >= 'a' and <= 'z' or >= 'A' and <= 'Z' or >= '0' and <= '9' or '_' or '.' or '-')) return result;
            if (caret < literal.End && (caret != literal.End - 1 || text[caret] != quote)) return result;
            // Re-analyzes at the opening quote, passing this catalog, to confirm the literal fills
            // capability_id.
            var call = Analyze(text, start, catalog);
            if (call.ActiveParameter != "capability_id" || !call.ArgumentValueSlot) return result;
            bool terminated = literal.End > start + 1 && text[literal.End - 1] == quote;
            if (terminated)
            {
                var raw = tokens.FirstOrDefault(t => t.Start >= literal.End && t.Value != "\n");
                // A closed literal must be the whole argument value.
                if (raw is not null && raw.Value is not ("," or ")")) return result;
            }
            result.IsCapabilityId = true; result.Prefix = prefix;
            result.Capabilities = catalog.Where(c => c.Id.StartsWith(prefix, System.StringComparison.Ordinal))
                .OrderBy(c => c.Id, System.StringComparer.Ordinal).Take(128).ToArray();
            result.Suggestions = result.Capabilities.Select(c => c.Id).ToArray();
            // Here CallStart is the literal's opening quote, not a "(".
            result.CallStart = start;
            return result;
        }

        /// <summary>
        /// Always returns at least one list, and empty input gives one empty list. Top-level commas
        /// start a new argument and are dropped, while nested commas stay. For example, "a, g(b,
        /// c)," gives [a], [g,(,b,,,c,)], [].
        /// </summary>
        private static List<List<Token>> SplitArguments(List<Token> tokens)
        {
            var arguments = new List<List<Token>> { new() };
            int depth = 0;
            foreach (var token in tokens)
            {
                if (token.Value == "," && depth == 0) arguments.Add(new());
                else
                {
                    arguments[^1].Add(token);
                    if (token.Value is "(" or "[" or "{") depth++;
                    if (token.Value is ")" or "]" or "}") depth--;
                }
            }
            return arguments;
        }

        /// <summary>
        /// Maps local names to the module (Member null) or to a catalog member, keeping only names
        /// whose binding is unambiguous.
        /// </summary>
        private static Dictionary<string, Binding> ResolveBindings(string text, List<Token> tokens, int caret)
        {
            const int MaximumAliases = 64;
            var bindings = new Dictionary<string, Binding>(System.StringComparer.Ordinal);
            // A star import anywhere could supply any name, so nothing is bound.
            for (int i = 0; i + 1 < tokens.Count; i++)
                if (tokens[i].Value == "import" && tokens[i + 1].Value == "*") return bindings;
            var deleted = new HashSet<string>(System.StringComparer.Ordinal);
            // Every identifier in a del statement, up to a line break or ";" outside brackets,
            // counts as deleted.
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].Value != "del") continue;
                int groupingDepth = 0;
                for (int j = i + 1; j < tokens.Count; j++)
                {
                    string value = tokens[j].Value;
                    if (groupingDepth == 0 && value is "\n" or ";") break;
                    if (value is "(" or "[" or "{") groupingDepth++;
                    if (value is ")" or "]" or "}") groupingDepth--;
                    if (Identifier(value)) deleted.Add(value);
                }
            }
            var inactive = new HashSet<int>();
            var assigned = new HashSet<string>(System.StringComparer.Ordinal);
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].Value != "import" && tokens[i].Value != "from") continue;
                int end = i;
                while (end < tokens.Count && tokens[end].Value is not ("\n" or ";")) end++;
                var statement = tokens.Skip(i).Take(end - i).Select(t => t.Value).ToArray();
                Binding? binding = null;
                if (statement.SequenceEqual(new[] { "import", "aquatwin" }))
                    binding = new("aquatwin", null, tokens[end - 1].End);
                else if (statement.Length == 4 && statement[0] == "import" && statement[1] == "aquatwin"
                    && statement[2] == "as" && Identifier(statement[3]))
                    binding = new(statement[3], null, tokens[end - 1].End);
                else if ((statement.Length == 4 || statement.Length == 6) && statement[0] == "from"
                    && statement[1] == "aquatwin" && statement[2] == "import"
                    && PythonApiCatalog.Members.ContainsKey(statement[3])
                    && (statement.Length == 4 || statement[4] == "as" && Identifier(statement[5])))
                    binding = new(statement.Length == 4 ? statement[3] : statement[5], statement[3], tokens[end - 1].End);
                // An import counts only when it starts a line with no indentation and ends at or
                // before the caret.
                int lineStart = text.LastIndexOf('\n', System.Math.Max(0, tokens[i].Start - 1)) + 1;
                bool activeSequential = tokens[i].Start == lineStart;
                if (binding is not null && binding.End <= caret && activeSequential)
                {
                    // Binding the same name twice marks it for removal below.
                    if (bindings.ContainsKey(binding.Name)) assigned.Add(binding.Name);
                    bindings[binding.Name] = binding;
                    // More than 64 aliases yields an empty map.
                    if (bindings.Count > MaximumAliases) return new(System.StringComparer.Ordinal);
                    // The import's own tokens are not checked as uses.
                    for (int j = i; j < end; j++) inactive.Add(j);
                }
                i = end - 1;
            }
            // Each binding must be used consistently everywhere in the text, on either side of the
            // caret.
            foreach (var binding in bindings.Values.ToArray())
            {
                if (assigned.Contains(binding.Name) || deleted.Contains(binding.Name))
                {
                    bindings.Remove(binding.Name); continue;
                }
                for (int i = 0; i < tokens.Count; i++)
                {
                    if (tokens[i].Value != binding.Name || inactive.Contains(i)) continue;
                    string previous = i > 0 ? tokens[i - 1].Value : "";
                    string next = i + 1 < tokens.Count ? tokens[i + 1].Value : "";
                    // A module alias may only appear as "alias." and a member alias only as
                    // "name(", never after ".", def, class or del.
                    bool contextuallyAvailable = previous != "." && previous != "def" && previous != "class" && previous != "del"
                        && ((binding.Member is null && next == ".") || (binding.Member is not null && next == "("));
                    if (contextuallyAvailable && binding.Member is null)
                    {
                        // A dotted chain followed by a token ending in "=" (assignment, augmented
                        // assignment, or comparisons such as "==") or by ":" disqualifies the
                        // alias.
                        int expressionEnd = i + 1;
                        while (expressionEnd + 1 < tokens.Count && tokens[expressionEnd].Value == "."
                            && Identifier(tokens[expressionEnd + 1].Value)) expressionEnd += 2;
                        if (expressionEnd < tokens.Count && (tokens[expressionEnd].Value.EndsWith("=", System.StringComparison.Ordinal)
                            || tokens[expressionEnd].Value == ":")) contextuallyAvailable = false;
                    }
                    // One nonconforming use removes the binding.
                    if (!contextuallyAvailable) { bindings.Remove(binding.Name); break; }
                }
            }
            return bindings;
        }

        private static bool Matches(string left, string right)
            => left == "(" && right == ")" || left == "[" && right == "]" || left == "{" && right == "}";

        private static bool IdentifierPart(char c) => char.IsLetterOrDigit(c) || c == '_';

        /// <summary>
        /// Keywords such as "lambda" or "for" also pass this check.
        /// </summary>
        private static bool Identifier(string value)
            => value.Length > 0 && (char.IsLetter(value[0]) || value[0] == '_') && value.All(IdentifierPart);

        /// <summary>
        /// Produces tokens with half-open offsets. hidden reports whether the caret lies inside a
        /// comment or string.
        /// </summary>
        private static List<Token> Lex(string text, int caret, out bool hidden)
        {
            var tokens = new List<Token>(); hidden = false;
            int index = 0;
            while (index < text.Length)
            {
                int start = index; char c = text[index];
                if (c == '#')
                {
                    while (index < text.Length && text[index] is not ('\n' or '\r')) index++;
                    // Comments emit no token. The caret counts as inside from just after "#"
                    // through the end of the comment.
                    if (caret > start && caret <= index) hidden = true;
                }
                else if (c is '"' or '\'')
                {
                    bool triple = index + 2 < text.Length && text[index + 1] == c && text[index + 2] == c;
                    int delimiter = triple ? 3 : 1; index += delimiter;
                    bool terminated = false;
                    while (index < text.Length)
                    {
                        // A backslash skips the next character. Min keeps the index within the
                        // text.
                        if (text[index] == '\\') { index = System.Math.Min(text.Length, index + 2); continue; }
                        if (text[index] == c && (!triple || index + 2 < text.Length && text[index + 1] == c && text[index + 2] == c))
                        { index += delimiter; terminated = true; break; }
                        // A single-quoted string left open ends at the line break.
                        if (!triple && text[index] is '\n' or '\r') break;
                        index++;
                    }
                    // For "ab" at offset 0, carets 1 to 3 are hidden, but 4 (after the closing
                    // quote) is not. For an unterminated string, the end is hidden as well.
                    if (caret > start && (caret < index || !terminated && caret == index)) hidden = true;
                    // Strings become a placeholder; their content is read back from the text
                    // through the offsets.
                    tokens.Add(new("<string>", start, index));
                }
                else if (c == '\r' || c == '\n')
                {
                    index++;
                    // A CRLF pair forms one line-break token.
                    if (c == '\r' && index < text.Length && text[index] == '\n') index++;
                    tokens.Add(new("\n", start, index));
                }
                else if (char.IsWhiteSpace(c)) index++;
                else if (c == '\\' && index + 1 < text.Length && text[index + 1] is '\r' or '\n')
                {
                    // A backslash before a line break continues the line, so no token is emitted.
                    index += 2;
                    if (text[index - 1] == '\r' && index < text.Length && text[index] == '\n') index++;
                }
                else if (IdentifierPart(c))
                {
                    while (index < text.Length && IdentifierPart(text[index])) index++;
                    // Runs of letters, digits and "_", so "1.5" lexes as "1", ".", "5".
                    tokens.Add(new(text[start..index], start, index));
                }
                else
                {
                    index++;
                    // Two characters join only before "=" or as "**", so "==" and "+=" are single
                    // tokens, but "->" is two.
                    if (index < text.Length && (text[index] == '=' || c == '*' && text[index] == '*')) index++;
                    tokens.Add(new(text[start..index], start, index));
                }
            }
            return tokens;
        }

        /// <summary>
        /// Value is the source text, "&lt;string&gt;", or "\n" for a line break.
        /// </summary>
        private sealed record Token(string Value, int Start, int End);
        /// <summary>
        /// Name is the local name; Member is null for a module alias, otherwise the catalog member;
        /// End is the offset where the import ends.
        /// </summary>
        private sealed record Binding(string Name, string? Member, int End);
    }
}
