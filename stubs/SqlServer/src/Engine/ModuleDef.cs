// SQL Server stand-in: a stored procedure or function as parsed from its create text.
using System.Collections.Generic;

namespace SqlServerStub.Engine
{
    public sealed class ModuleDef
    {
        public string Name;
        /// <summary>P (procedure), FN (scalar function), IF (inline table function), TF (table function), TR (trigger).</summary>
        public string Kind;
        public readonly List<ParamDef> Params = new List<ParamDef>();
        public ColumnInfo ReturnType;
        /// <summary>TF: the returned table variable and its column definitions (the tokens inside its parentheses).</summary>
        public string ReturnTable;
        public List<Token> ReturnColumns;
        /// <summary>IF: the select it returns.</summary>
        public List<Token> InlineSelect;
        public List<Statement> Body;
    }
}
