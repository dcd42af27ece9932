// SQL Server stand-in: one token of T-SQL text.
namespace SqlServerStub.Engine
{
    public enum TokenKind { Word, Name, String, Number, Variable, Symbol, Binary }

    public sealed class Token
    {
        public TokenKind Kind;
        /// <summary>Word: as written; Name: the name without brackets; String: the value; Variable: with its '@'.</summary>
        public string Text;
        public bool Unicode;
        /// <summary>Where the token starts in the batch text.</summary>
        public int Start, End;

        public Token(TokenKind kind, string text) { Kind = kind; Text = text; }

        public bool Is(string word)
        {
            return Kind == TokenKind.Word && string.Equals(Text, word, System.StringComparison.OrdinalIgnoreCase);
        }

        public bool IsSymbol(string s) { return Kind == TokenKind.Symbol && Text == s; }

        /// <summary>A word or bracketed name, as an identifier.</summary>
        public bool IsIdentifier { get { return Kind == TokenKind.Word || Kind == TokenKind.Name; } }

        /// <summary>The token as SQLite text.</summary>
        public string ToSqlite()
        {
            switch (Kind)
            {
                case TokenKind.Name: return "[" + Text + "]";
                case TokenKind.Word: return Text.IndexOf('#') > 0 ? "[" + Text + "]" : Text;
                case TokenKind.String: return "'" + Text.Replace("'", "''") + "'";
                default: return Text;
            }
        }

        public override string ToString() { return ToSqlite(); }
    }
}
