// Stand-in for the Access database engine OLE DB provider (Microsoft.ACE.OLEDB.12.0 / Microsoft.Jet.OLEDB.4.0),
// written for this project: Access databases are stored as SQLite files (Mono.Data.Sqlite).
// This file turns the Access SQL the program sends into SQLite SQL of the same meaning.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace System.Data.OleDb
{
    /// <summary>One Access statement rewritten for SQLite.</summary>
    internal sealed class AccessStatement
    {
        /// <summary>The SQLite text; its parameter markers are @p0, @p1, ... in order of appearance.</summary>
        public string Sql;
        public int ParameterCount;
        /// <summary>The first keyword, upper case (SELECT, INSERT, UPDATE, DELETE, ALTER, ...).</summary>
        public string Verb = "";
        /// <summary>Set for ALTER TABLE t ALTER [COLUMN] c type, which SQLite lacks: names and new type.</summary>
        public string AlterTable, AlterColumn, AlterType;

        public bool ChangesRows => Verb == "INSERT" || Verb == "UPDATE" || Verb == "DELETE";
    }

    /// <summary>
    /// Access SQL to SQLite SQL. Handled: @name and ? parameter markers (each takes the next value,
    /// by position), "text" literals, TRUE/FALSE, SELECT TOP n, the &amp; operator (Null joins as ""),
    /// and ALTER TABLE ... ALTER COLUMN (reported to the caller, see AccessDatabase). [Names] need
    /// nothing: SQLite reads them as Access does.
    /// </summary>
    internal static class AccessSql
    {
        private enum Kind { Space, Word, Name, Text, Quoted, Param, Symbol, Group }

        private sealed class Token
        {
            public Kind Kind;
            public string Text;
            public List<Token> Items; // a Group's contents, without its parentheses

            public Token(Kind kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) => Kind == Kind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            public bool IsSymbol(string symbol) => Kind == Kind.Symbol && Text == symbol;
        }

        // Access operators of lower precedence than &, and the clause words: an operand of & stops at them.
        private static readonly HashSet<string> Boundaries = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ",", ";", "=", "<>", "!=", "<", ">", "<=", ">=",
            "SELECT", "DISTINCT", "DISTINCTROW", "ALL", "TOP", "FROM", "WHERE", "GROUP", "BY", "HAVING", "ORDER",
            "ASC", "DESC", "AS", "ON", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "UNION", "AND", "OR", "NOT",
            "XOR", "EQV", "IMP", "LIKE", "BETWEEN", "IS", "IN", "SET", "VALUES", "INTO", "INSERT", "UPDATE",
            "DELETE", "LIMIT",
        };

        // Words that end the type of a column definition in a CREATE TABLE statement.
        private static readonly HashSet<string> ColumnConstraints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CONSTRAINT", "PRIMARY", "NOT", "NULL", "UNIQUE", "CHECK", "DEFAULT", "COLLATE", "REFERENCES", "GENERATED", "AS",
        };

        public static AccessStatement Translate(string sql)
        {
            List<Token> tokens = Parse(sql);
            // Access takes one statement; a closing ';' is allowed.
            TrimEnd(tokens);
            if (tokens.Count > 0 && tokens[tokens.Count - 1].IsSymbol(";"))
                tokens.RemoveAt(tokens.Count - 1);
            if (tokens.Any(t => t.IsSymbol(";")))
                throw new OleDbException("Characters found after end of SQL statement.");

            var statement = new AccessStatement();
            Rewrite(tokens, ref statement.ParameterCount);

            List<Token> words = tokens.Where(t => t.Kind != Kind.Space).ToList();
            if (words.Count > 0 && words[0].Kind == Kind.Word)
                statement.Verb = words[0].Text.ToUpperInvariant();
            // ALTER TABLE t ALTER [COLUMN] c type
            if (words.Count >= 6 && words[0].Is("ALTER") && words[1].Is("TABLE") && words[3].Is("ALTER"))
            {
                int c = words[4].Is("COLUMN") ? 5 : 4;
                if (c + 1 < words.Count)
                {
                    statement.AlterTable = Unquote(words[2].Text);
                    statement.AlterColumn = Unquote(words[c].Text);
                    statement.AlterType = Render(tokens.Skip(tokens.IndexOf(words[c]) + 1)).Trim();
                }
            }
            statement.Sql = Render(tokens);
            return statement;
        }

        /// <summary>
        /// The CREATE TABLE statement <paramref name="createSql"/> (from sqlite_master) for a table named
        /// <paramref name="newName"/>, with column <paramref name="column"/> declared as <paramref name="type"/>
        /// and its constraints kept; null when the table has no such column.
        /// </summary>
        public static string ChangeColumnType(string createSql, string newName, string column, string type)
        {
            List<Token> tokens = Parse(createSql);
            int list = tokens.FindIndex(t => t.Kind == Kind.Group);
            if (list < 0)
                return null;
            var definitions = new List<string>();
            bool found = false;
            foreach (List<Token> definition in Split(tokens[list].Items, ","))
            {
                int name = definition.FindIndex(t => t.Kind != Kind.Space);
                if (!found && name >= 0 && definition[name].Kind != Kind.Group
                    && string.Equals(Unquote(definition[name].Text), column, StringComparison.OrdinalIgnoreCase))
                {
                    found = true;
                    int rest = name + 1;
                    while (rest < definition.Count && !(definition[rest].Kind == Kind.Word && ColumnConstraints.Contains(definition[rest].Text)))
                        rest++;
                    string constraints = Render(definition.Skip(rest)).Trim();
                    definitions.Add(" " + definition[name].Text + " " + type + (constraints.Length > 0 ? " " + constraints : ""));
                }
                else
                {
                    definitions.Add(Render(definition));
                }
            }
            if (!found)
                return null;
            return "CREATE TABLE [" + newName + "] (" + string.Join(",", definitions) + ")" + Render(tokens.Skip(list + 1));
        }

        public static string Unquote(string name)
        {
            if (name.Length >= 2 && (name[0] == '[' || name[0] == '"' || name[0] == '`'))
                return name.Substring(1, name.Length - 2);
            return name;
        }

        // Parameters, "text" and TRUE/FALSE in textual order, then TOP and & at this level; groups recursively.
        private static void Rewrite(List<Token> tokens, ref int parameters)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                switch (t.Kind)
                {
                    case Kind.Group:
                        Rewrite(t.Items, ref parameters);
                        break;
                    case Kind.Param:
                        t.Text = "@p" + parameters++;
                        break;
                    case Kind.Quoted: // Access reads "text" as a string literal, SQLite as a name
                        t.Kind = Kind.Text;
                        t.Text = "'" + t.Text.Substring(1, t.Text.Length - 2).Replace("\"\"", "\"").Replace("'", "''") + "'";
                        break;
                    case Kind.Word:
                        int previous = PreviousNonSpace(tokens, i);
                        if ((t.Is("TRUE") || t.Is("FALSE")) && !(previous >= 0 && tokens[previous].IsSymbol(".")))
                            t.Text = t.Is("TRUE") ? "1" : "0";
                        break;
                }
            }
            RewriteTop(tokens);
            RewriteConcatenation(tokens);
        }

        // SELECT [DISTINCT|ALL] TOP n ... -> SELECT [DISTINCT|ALL] ... LIMIT n (at the end of the same level).
        private static void RewriteTop(List<Token> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (!tokens[i].Is("SELECT"))
                    continue;
                int top = NextNonSpace(tokens, i);
                if (top >= 0 && (tokens[top].Is("DISTINCT") || tokens[top].Is("ALL")))
                    top = NextNonSpace(tokens, top);
                if (top < 0 || !tokens[top].Is("TOP"))
                    continue;
                int count = NextNonSpace(tokens, top);
                if (count < 0 || tokens[count].Kind != Kind.Word || !tokens[count].Text.All(char.IsDigit))
                    throw new OleDbException("The SELECT statement includes a reserved word or an argument name that is misspelled or missing, or the punctuation is incorrect.");
                string limit = tokens[count].Text;
                int end = count + 1 < tokens.Count && tokens[count + 1].Kind == Kind.Space ? count + 2 : count + 1;
                tokens.RemoveRange(top, end - top);
                TrimEnd(tokens);
                tokens.Add(new Token(Kind.Space, " "));
                tokens.Add(new Token(Kind.Word, "LIMIT"));
                tokens.Add(new Token(Kind.Space, " "));
                tokens.Add(new Token(Kind.Word, limit));
            }
        }

        // a & b & c -> (IFNULL(a, '') || IFNULL(b, '') || IFNULL(c, '')); an operand runs to the nearest
        // boundary (comparison, logical operator, comma, clause word) at the same parenthesis level.
        private static void RewriteConcatenation(List<Token> tokens)
        {
            if (!tokens.Any(t => t.IsSymbol("&")))
                return;
            var result = new List<Token>();
            int start = 0;
            for (int i = 0; i <= tokens.Count; i++)
            {
                bool boundary = i < tokens.Count && (tokens[i].Kind == Kind.Symbol || tokens[i].Kind == Kind.Word) && Boundaries.Contains(tokens[i].Text);
                if (i < tokens.Count && !boundary)
                    continue;
                List<Token> segment = tokens.GetRange(start, i - start);
                if (segment.Any(t => t.IsSymbol("&")))
                {
                    int first = segment.FindIndex(t => t.Kind != Kind.Space);
                    int last = segment.FindLastIndex(t => t.Kind != Kind.Space);
                    IEnumerable<string> operands = Split(segment.GetRange(first, last - first + 1), "&")
                        .Select(operand => "IFNULL(" + Render(operand).Trim() + ", '')");
                    result.AddRange(segment.Take(first));
                    result.Add(new Token(Kind.Word, "(" + string.Join(" || ", operands) + ")"));
                    result.AddRange(segment.Skip(last + 1));
                }
                else
                {
                    result.AddRange(segment);
                }
                if (i < tokens.Count)
                    result.Add(tokens[i]);
                start = i + 1;
            }
            tokens.Clear();
            tokens.AddRange(result);
        }

        private static List<List<Token>> Split(List<Token> tokens, string symbol)
        {
            var parts = new List<List<Token>> { new List<Token>() };
            foreach (Token t in tokens)
            {
                if (t.IsSymbol(symbol))
                    parts.Add(new List<Token>());
                else
                    parts[parts.Count - 1].Add(t);
            }
            return parts;
        }

        private static List<Token> Parse(string sql)
        {
            var root = new List<Token>();
            var open = new Stack<List<Token>>();
            List<Token> current = root;
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                Kind kind;
                if (c == '(')
                {
                    var group = new Token(Kind.Group, null) { Items = new List<Token>() };
                    current.Add(group);
                    open.Push(current);
                    current = group.Items;
                    i++;
                    continue;
                }
                if (c == ')' && open.Count > 0)
                {
                    current = open.Pop();
                    i++;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    kind = Kind.Space;
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                }
                else if (c == '\'' || c == '"')
                {
                    kind = c == '\'' ? Kind.Text : Kind.Quoted;
                    i++;
                    while (i < sql.Length && !(sql[i] == c && (i + 1 == sql.Length || sql[i + 1] != c)))
                        i += sql[i] == c ? 2 : 1;
                    if (i == sql.Length)
                        throw new OleDbException("Syntax error in string in query expression '" + sql.Substring(start) + "'.");
                    i++;
                }
                else if (c == '[')
                {
                    kind = Kind.Name;
                    i = sql.IndexOf(']', i);
                    if (i < 0)
                        throw new OleDbException("Invalid bracketing of name '" + sql.Substring(start) + "'.");
                    i++;
                }
                else if (c == '?' || (c == '@' && i + 1 < sql.Length && IsWordChar(sql[i + 1])))
                {
                    kind = Kind.Param;
                    i++;
                    if (c == '@')
                        while (i < sql.Length && IsWordChar(sql[i])) i++;
                }
                else if (IsWordChar(c))
                {
                    kind = Kind.Word;
                    while (i < sql.Length && IsWordChar(sql[i])) i++;
                }
                else
                {
                    kind = Kind.Symbol;
                    string pair = i + 1 < sql.Length ? sql.Substring(i, 2) : "";
                    i += pair == "<>" || pair == "<=" || pair == ">=" || pair == "!=" ? 2 : 1;
                }
                current.Add(new Token(kind, sql.Substring(start, i - start)));
            }
            if (open.Count > 0)
                throw new OleDbException("Syntax error: missing ')' in query expression '" + sql + "'.");
            return root;
        }

        private static string Render(IEnumerable<Token> tokens)
        {
            var text = new StringBuilder();
            foreach (Token t in tokens)
            {
                if (t.Kind == Kind.Group)
                    text.Append('(').Append(Render(t.Items)).Append(')');
                else
                    text.Append(t.Text);
            }
            return text.ToString();
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        private static void TrimEnd(List<Token> tokens)
        {
            while (tokens.Count > 0 && tokens[tokens.Count - 1].Kind == Kind.Space)
                tokens.RemoveAt(tokens.Count - 1);
        }

        private static int NextNonSpace(List<Token> tokens, int i)
        {
            for (i++; i < tokens.Count; i++)
                if (tokens[i].Kind != Kind.Space) return i;
            return -1;
        }

        private static int PreviousNonSpace(List<Token> tokens, int i)
        {
            for (i--; i >= 0; i--)
                if (tokens[i].Kind != Kind.Space) return i;
            return -1;
        }
    }
}
