using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public enum TokKind { Word, Ident, Str, Num, Param, Sym, Space }

    public class Tok
    {
        public TokKind Kind;
        public string Text;
        public Tok(TokKind kind, string text) { Kind = kind; Text = text; }
        public string Upper { get { return Kind == TokKind.Word ? Text.ToUpperInvariant() : null; } }
        public bool Is(string word) { return Kind == TokKind.Word && Text.Equals(word, StringComparison.OrdinalIgnoreCase); }
        public bool IsSym(string s) { return Kind == TokKind.Sym && Text == s; }
        public override string ToString() { return Text; }
    }

    /// <summary>A batch parsed into statements, IF ... ELSE and BEGIN ... END blocks.</summary>
    public abstract class Node { }

    public class StatementNode : Node
    {
        public List<Tok> Toks;
        public string Verb { get { return Toks.First(t => t.Kind != TokKind.Space).Upper ?? ""; } }
    }

    public class IfNode : Node
    {
        public List<Tok> Condition;
        public Node Then, Else;
    }

    public class BlockNode : Node
    {
        public List<Node> Items = new List<Node>();
    }

    /// <summary>Reads T-SQL text: tokens, statement boundaries (with or without ';') and blocks.</summary>
    public class TSqlScript
    {
        private static readonly HashSet<string> StatementStarts = new HashSet<string>
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "BEGIN", "END", "ELSE", "SET", "CREATE",
            "DROP", "ALTER", "DECLARE", "EXEC", "EXECUTE", "PRINT", "RETURN", "TRUNCATE", "USE"
        };

        private readonly List<Tok> toks;
        private int pos;

        public TSqlScript(string sql)
        {
            toks = Tokenize(sql);
        }

        public static List<Tok> Tokenize(string s)
        {
            List<Tok> list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    list.Add(new Tok(TokKind.Space, " "));
                }
                else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    list.Add(new Tok(TokKind.Space, " "));
                }
                else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                    list.Add(new Tok(TokKind.Space, " "));
                }
                else if (c == '\'')
                {
                    i++;
                    while (i < s.Length && !(s[i] == '\'' && (i + 1 >= s.Length || s[i + 1] != '\'')))
                        i += s[i] == '\'' ? 2 : 1;
                    i++;
                    // An unclosed string runs to the end of the text and is kept as a token, where
                    // SQL Server rejects it with an unclosed-quotation-mark error.
                    list.Add(new Tok(TokKind.Str, s.Substring(start, Math.Min(i, s.Length) - start)));
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    // The identifier ends at the first closing ] or ", so a doubled ]] or "" that
                    // SQL Server reads as one escaped character ends it here.
                    int end = s.IndexOf(close, i + 1);
                    i = end < 0 ? s.Length : end + 1;
                    list.Add(new Tok(TokKind.Ident, s.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    if (i < s.Length && s[i] == '@') i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++;
                    list.Add(new Tok(TokKind.Param, s.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                    list.Add(new Tok(TokKind.Num, s.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++;
                    list.Add(new Tok(TokKind.Word, s.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=")
                        i += 2;
                    else
                        i++;
                    list.Add(new Tok(TokKind.Sym, s.Substring(start, i - start)));
                }
            }
            return list;
        }

        public List<Node> Parse()
        {
            List<Node> nodes = new List<Node>();
            Node n;
            while ((n = ParseStatement()) != null)
                nodes.Add(n);
            return nodes;
        }

        private void SkipSeparators()
        {
            while (pos < toks.Count && (toks[pos].Kind == TokKind.Space || toks[pos].IsSym(";")))
                pos++;
        }

        private Tok Next()
        {
            SkipSeparators();
            return pos < toks.Count ? toks[pos] : null;
        }

        private Node ParseStatement()
        {
            Tok t = Next();
            if (t == null || t.Is("END") || t.Is("ELSE"))
                return null;
            if (t.Is("IF"))
            {
                pos++;
                IfNode node = new IfNode { Condition = new List<Tok>() };
                int depth = 0;
                while (pos < toks.Count)
                {
                    Tok c = toks[pos];
                    if (depth == 0 && c.Kind == TokKind.Word && StatementStarts.Contains(c.Upper) && node.Condition.Any(x => x.Kind != TokKind.Space))
                        break;
                    depth += c.IsSym("(") ? 1 : c.IsSym(")") ? -1 : 0;
                    node.Condition.Add(c);
                    pos++;
                }
                node.Then = ParseStatement();
                Tok e = Next();
                if (e != null && e.Is("ELSE"))
                {
                    pos++;
                    node.Else = ParseStatement();
                }
                return node;
            }
            if (t.Is("BEGIN") && !IsTransactionWord(pos + 1))
            {
                pos++;
                BlockNode block = new BlockNode();
                Node inner;
                while ((inner = ParseStatement()) != null)
                    block.Items.Add(inner);
                Tok end = Next();
                if (end == null || !end.Is("END"))
                    throw new SqlError(102, "Incorrect syntax: BEGIN without END.");
                pos++;
                return block;
            }
            return ParseSimple();
        }

        private bool IsTransactionWord(int at)
        {
            while (at < toks.Count && toks[at].Kind == TokKind.Space) at++;
            return at < toks.Count && (toks[at].Is("TRAN") || toks[at].Is("TRANSACTION"));
        }

        private StatementNode ParseSimple()
        {
            List<Tok> st = new List<Tok>();
            string verb = toks[pos].Upper;
            int depth = 0, caseDepth = 0;
            bool sawValues = false;
            string prev = null;
            while (pos < toks.Count)
            {
                Tok t = toks[pos];
                if (depth == 0 && t.IsSym(";"))
                {
                    pos++;
                    break;
                }
                if (depth == 0 && st.Count > 0 && t.Kind == TokKind.Word)
                {
                    string w = t.Upper;
                    if (w == "CASE")
                        caseDepth++;
                    else if (w == "END" && caseDepth > 0)
                        caseDepth--;
                    else if (w == "VALUES")
                        sawValues = true;
                    else if (caseDepth == 0 && StatementStarts.Contains(w))
                    {
                        // Statement boundaries without ';' come only from this keyword list and
                        // these few continuation cases, not from SQL Server's full grammar; a
                        // SELECT after INSERT ... VALUES, for example, starts a new statement
                        // here.
                        bool continues = (w == "SELECT" && ((verb == "INSERT" && !sawValues) || prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT"))
                            || (w == "SET" && verb == "UPDATE");
                        if (!continues)
                            break;
                    }
                }
                if (t.Kind != TokKind.Space)
                    prev = t.Upper ?? t.Text;
                depth += t.IsSym("(") ? 1 : t.IsSym(")") ? -1 : 0;
                st.Add(t);
                pos++;
            }
            return new StatementNode { Toks = st };
        }

        /// <summary>Index of the next token that is not white space, from i; -1 at the end.</summary>
        public static int NextSignificant(List<Tok> t, int i)
        {
            while (i < t.Count && t[i].Kind == TokKind.Space) i++;
            return i < t.Count ? i : -1;
        }

        /// <summary>Index of the ')' that closes the '(' at open.</summary>
        public static int Closing(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                depth += t[i].IsSym("(") ? 1 : t[i].IsSym(")") ? -1 : 0;
                if (depth == 0) return i;
            }
            throw new SqlError(102, "Incorrect syntax: missing ')'.");
        }

        /// <summary>Splits the tokens between open and its closing ')' at the top-level commas.</summary>
        public static List<List<Tok>> Arguments(List<Tok> t, int open, out int close)
        {
            close = Closing(t, open);
            List<List<Tok>> args = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            for (int i = open + 1; i < close; i++)
            {
                if (depth == 0 && t[i].IsSym(","))
                {
                    args.Add(new List<Tok>());
                    continue;
                }
                depth += t[i].IsSym("(") ? 1 : t[i].IsSym(")") ? -1 : 0;
                args[args.Count - 1].Add(t[i]);
            }
            return args;
        }

        public static string Join(IEnumerable<Tok> t)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Tok x in t)
                sb.Append(x.Text);
            return sb.ToString().Trim();
        }
    }
}
