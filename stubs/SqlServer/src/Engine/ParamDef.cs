// SQL Server stand-in: a parameter of a stored procedure or function.
using System.Collections.Generic;

namespace SqlServerStub.Engine
{
    public sealed class ParamDef
    {
        public string Name;
        public ColumnInfo Type;
        /// <summary>The default's tokens; null when the parameter has none.</summary>
        public List<Token> Default;
        public bool Output;
    }
}
