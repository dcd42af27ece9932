// SQL Server stand-in: one parsed T-SQL statement (a simple statement, or if/while/begin..end/try..catch).
using System.Collections.Generic;

namespace SqlServerStub.Engine
{
    public enum StatementKind { Simple, Block, If, While, TryCatch }

    public sealed class Statement
    {
        public StatementKind Kind;
        /// <summary>Simple: the statement's tokens; If/While: the condition.</summary>
        public List<Token> Tokens;
        public List<Statement> Body;
        public Statement Then, Else;
        /// <summary>Try..catch: the catch block.</summary>
        public List<Statement> Catch;
        /// <summary>The batch text, for create procedure/function/view.</summary>
        public string Source;

        /// <summary>The first word, lower-case.</summary>
        public string Verb { get { return Tokens != null && Tokens.Count > 0 ? Tokens[0].Text.ToLowerInvariant() : ""; } }
    }
}
