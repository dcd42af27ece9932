// SQL Server stand-in: splits T-SQL text into tokens (strings, N'', [names], comments, @vars, #temp names).
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStub.Engine
{
    /// <summary>
    /// Only a bare GO line splits; GO followed by a repeat count, which sqlcmd and SSMS accept,
    /// stays in the batch text.
    /// </summary>
    public static class TSqlLexer
    {
        public static List<Token> Tokenize(string sql)
        {
            var list = new List<Token>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int depth = 0;
                    while (i < n)
                    {
                        if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { depth++; i += 2; }
                        else if (sql[i] == '*' && i + 1 < n && sql[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                        else i++;
                    }
                    // An unclosed block comment silently runs to the end of the text, while SQL
                    // Server rejects it with a missing end comment mark error.
                    continue;
                }
                // Double quotes always give a name here, while SQL Server reads them as a string
                // when QUOTED_IDENTIFIER is OFF.
                Token t;
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'')
                {
                    i++;
                    t = new Token(TokenKind.String, ReadQuoted(sql, ref i, '\'', '\'')) { Unicode = true };
                }
                else if (c == '\'')
                    t = new Token(TokenKind.String, ReadQuoted(sql, ref i, '\'', '\''));
                else if (c == '[')
                    t = new Token(TokenKind.Name, ReadQuoted(sql, ref i, '[', ']'));
                else if (c == '"')
                    t = new Token(TokenKind.Name, ReadQuoted(sql, ref i, '"', '"'));
                else if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < n && Uri.IsHexDigit(sql[i])) i++;
                    t = new Token(TokenKind.Binary, sql.Substring(start + 2, i - start - 2));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || ((sql[i + 1] == '-' || sql[i + 1] == '+') && i + 2 < n && char.IsDigit(sql[i + 2]))))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(sql[i])) i++;
                    }
                    t = new Token(TokenKind.Number, sql.Substring(start, i - start));
                }
                else if (c == '@')
                {
                    i++;
                    if (i < n && sql[i] == '@') i++;
                    while (i < n && IsWordChar(sql[i])) i++;
                    t = new Token(TokenKind.Variable, sql.Substring(start, i - start));
                }
                else if (IsWordChar(c) || c == '#')
                {
                    while (i < n && (IsWordChar(sql[i]) || sql[i] == '#')) i++;
                    t = new Token(TokenKind.Word, sql.Substring(start, i - start));
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : null;
                    // Only the compound operators +=, -=, *= and /= stay whole, so %=, &=, ^= and
                    // |= come out as two symbols.
                    if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "!<" || two == "!>" || two == "+=" || two == "-=" || two == "*=" || two == "/=" || two == "||")
                    {
                        i += 2;
                        t = new Token(TokenKind.Symbol, two);
                    }
                    else
                    {
                        i++;
                        t = new Token(TokenKind.Symbol, c.ToString());
                    }
                }
                t.Start = start;
                t.End = i;
                list.Add(t);
            }
            return list;
        }

        public static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$';
        }

        static string ReadQuoted(string sql, ref int i, char open, char close)
        {
            var sb = new StringBuilder();
            i++;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == close)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
                    i++;
                    return sb.ToString();
                }
                sb.Append(c);
                i++;
            }
            throw new SqlServerError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
        }

        /// <summary>Splits a script at lines that hold only GO.</summary>
        public static List<string> SplitBatches(string script)
        {
            var batches = new List<string>();
            var sb = new StringBuilder();
            foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                {
                    if (sb.ToString().Trim().Length > 0) batches.Add(sb.ToString());
                    sb.Clear();
                }
                else sb.Append(line).Append('\n');
            }
            if (sb.ToString().Trim().Length > 0) batches.Add(sb.ToString());
            return batches;
        }
    }
}
