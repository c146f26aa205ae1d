/*
 * Turns a VQL criteria string into (kind, text) pairs that VqlTokenDataList holds in source order.
 * Analyze walks the text once with a single index. At each character it picks a punctuation or
 * operator case, hands over to ReadString or ReadDynamicReference (each returns the index just
 * past what it consumed), or runs the number and word scanners. Errors go to a list that every
 * Analyze clears first, and the token list is built fresh and stored only when the walk ends, so
 * both reflect the latest run.
 */
using System.Text;

namespace Tortenex.CrmDesktop.VqlAnalyzers
{
    /// <summary>
    /// Splits a VQL criteria text (for example "status__v = 'active__v' AND country__v CONTAINS ('us', 'ca')")
    /// into tokens. Whitespace separates tokens and is not kept; the list always ends with an EOF token.
    /// Problems are collected instead of thrown: check HasError after Analyze.
    /// </summary>
    public class VqlAnalyzer
    {
        /// <summary>
        /// A word's token kind is the matching entry itself, so "AND" yields kind AND; with
        /// ignoreCase, "and" also gets kind AND while its text stays "and".
        /// </summary>
        private static readonly string[] Keywords = { "AND", "OR", "NOT", "CONTAINS", "BETWEEN", "LIKE", "IN", "TRUE", "FALSE", "NULL" };

        private readonly string _vql;
        private readonly bool _ignoreCase;
        private readonly List<string> _errors = new List<string>();
        private VqlTokenDataList _tokens;

        /// <param name="vql">The criteria text.</param>
        /// <param name="ignoreCase">When true, keywords are recognised in any case; otherwise only in upper case
        /// and a lower-case "and" is read as an identifier.</param>
        public VqlAnalyzer(string vql, bool ignoreCase = false)
        {
            // Null is read as empty text, which Analyze turns into a list holding only the EOF
            // token.
            _vql = vql ?? string.Empty;
            _ignoreCase = ignoreCase;
        }

        public bool HasError => _errors.Count > 0;

        /// <summary>
        /// Hands out the live list, which the next Analyze clears.
        /// </summary>
        public List<string> GetErrorMessages() => _errors;

        /// <summary>Null until Analyze has run.</summary>
        public VqlTokenDataList GetTokenDataList() => _tokens;

        public void Analyze()
        {
            _errors.Clear();
            var tokens = new VqlTokenDataList();
            var i = 0;
            while (i < _vql.Length)
            {
                var c = _vql[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                var start = i;
                switch (c)
                {
                    case '(':
                        tokens.Add("Left_Paren", "(");
                        i++;
                        continue;
                    case ')':
                        tokens.Add("Right_Paren", ")");
                        i++;
                        continue;
                    case ',':
                        tokens.Add("Comma", ",");
                        i++;
                        continue;
                    case '=':
                        tokens.Add("Equals_Operator", "=");
                        i++;
                        continue;
                    // A lone '!' leaves the switch and matches neither the number test nor the
                    // word test below, so it is reported as an unexpected character.
                    case '!':
                        if (Next(i) == '=')
                        {
                            tokens.Add("Not_Equals_Operator", "!=");
                            i += 2;
                            continue;
                        }
                        break;
                    case '<':
                        // '<>' is a second spelling of not-equals; both it and '!=' produce kind
                        // Not_Equals_Operator.
                        if (Next(i) == '=') { tokens.Add("Less_Equals_Than_Operator", "<="); i += 2; }
                        else if (Next(i) == '>') { tokens.Add("Not_Equals_Operator", "<>"); i += 2; }
                        else { tokens.Add("Less_Than_Operator", "<"); i++; }
                        continue;
                    case '>':
                        if (Next(i) == '=') { tokens.Add("Greater_Equals_Than_Operator", ">="); i += 2; }
                        else { tokens.Add("Greater_Than_Operator", ">"); i++; }
                        continue;
                    case '\'':
                    case '"':
                        i = ReadString(i, c, tokens);
                        continue;
                    case '{':
                        i = ReadDynamicReference(i, tokens);
                        continue;
                }

                // A '-' or '.' starts a number only when a digit follows; Next returns '\0' past
                // the end, which is not a digit. Example: "-1.5" is one VQL_Number, while "-x"
                // gives an error on '-' and then the identifier x.
                if (char.IsDigit(c) || ((c == '-' || c == '.') && char.IsDigit(Next(i))))
                {
                    // The first character is taken as is; after it only digits and dots are
                    // consumed, so "12ab" gives the number 12 and then the identifier ab.
                    i++;
                    while (i < _vql.Length && (char.IsDigit(_vql[i]) || _vql[i] == '.'))
                    {
                        i++;
                    }
                    tokens.Add("VQL_Number", _vql.Substring(start, i - start));
                    continue;
                }

                if (char.IsLetter(c) || c == '_')
                {
                    // Dots stay inside a word, so a path such as account__v.name__v is one
                    // VQL_Identifier, not three tokens.
                    while (i < _vql.Length && (char.IsLetterOrDigit(_vql[i]) || _vql[i] == '_' || _vql[i] == '.'))
                    {
                        i++;
                    }
                    var word = _vql.Substring(start, i - start);
                    var keyword = Keywords.FirstOrDefault(k => string.Equals(k, word, _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
                    tokens.Add(keyword ?? "VQL_Identifier", word);
                    continue;
                }

                // Scanning goes on one character further after an error, so one run can report
                // several problems; the position is the zero-based index.
                _errors.Add($"unexpected character '{c}' at position {i}");
                i++;
            }

            // EOF is appended even when errors were found.
            tokens.Add("EOF", string.Empty);
            _tokens = tokens;
        }

        private char Next(int i) => i + 1 < _vql.Length ? _vql[i + 1] : '\0';

        /// <summary>A quoted literal keeps its quotes; a doubled or backslash-escaped quote does not end it.</summary>
        private int ReadString(int start, char quote, VqlTokenDataList tokens)
        {
            var i = start + 1;
            while (i < _vql.Length)
            {
                // A backslash skips the character after it, so \' stays inside the literal; a
                // backslash as the last character is just stepped over and the literal ends up
                // unterminated.
                if (_vql[i] == '\\' && i + 1 < _vql.Length)
                {
                    i += 2;
                    continue;
                }
                if (_vql[i] == quote)
                {
                    if (Next(i) == quote)
                    {
                        i += 2;
                        continue;
                    }
                    // The token text spans from the opening to the closing quote, both kept and
                    // escapes left as written: 'it''s' stays 'it''s'.
                    tokens.Add("VQL_String_Literal", _vql.Substring(start, i - start + 1));
                    return i + 1;
                }
                i++;
            }
            // No token is added, and returning the text length ends Analyze's loop, so nothing
            // after the opening quote is tokenised.
            _errors.Add($"unterminated string literal at position {start}");
            return _vql.Length;
        }

        /// <summary>"{this.account__v.name__v}" (braces may be doubled) becomes one VQL_Dynamic_Reference token with its braces.</summary>
        private int ReadDynamicReference(int start, VqlTokenDataList tokens)
        {
            // Depth counts open braces: for "{{a}}" it goes 1, 2, then back to 1 and to 0 at the
            // second '}', where the token ends.
            var depth = 0;
            for (var i = start; i < _vql.Length; i++)
            {
                if (_vql[i] == '{')
                {
                    depth++;
                }
                else if (_vql[i] == '}' && --depth == 0)
                {
                    tokens.Add("VQL_Dynamic_Reference", _vql.Substring(start, i - start + 1));
                    return i + 1;
                }
            }
            // As with strings, an unclosed reference yields no token and consumes the rest of the
            // text.
            _errors.Add($"unclosed dynamic reference at position {start}");
            return _vql.Length;
        }
    }

    /// <summary>The tokens of one analysed VQL text, in order, as (token kind, text) pairs.</summary>
    public class VqlTokenDataList
    {
        private readonly List<KeyValuePair<string, string>> _tokens = new List<KeyValuePair<string, string>>();

        public void Add(string key, string value) => _tokens.Add(new KeyValuePair<string, string>(key, value));

        /// <summary>
        /// Returns the internal list itself; pairs stay in insertion order and repeats are kept.
        /// </summary>
        public List<KeyValuePair<string, string>> GetTokenAndValue() => _tokens;
    }
}
