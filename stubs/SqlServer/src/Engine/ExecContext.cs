// SQL Server stand-in: the variables and flow state of one batch, procedure or function run.
using System;
using System.Collections.Generic;

namespace SqlServerStub.Engine
{
    public sealed class ExecContext
    {
        public readonly Dictionary<string, Variable> Vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        public bool Returned, Breaking, Continuing;
        public int ReturnValue;
        /// <summary>A scalar function's result.</summary>
        public object Result = DBNull.Value;

        public Variable Find(string name)
        {
            if (name == null) return null;
            if (!name.StartsWith("@")) name = "@" + name;
            Variable v;
            return Vars.TryGetValue(name, out v) ? v : null;
        }

        public Variable Declare(string name, ColumnInfo type)
        {
            if (!name.StartsWith("@")) name = "@" + name;
            var v = new Variable { Name = name, Type = type };
            // Redeclaring a name replaces the variable here, where SQL Server rejects a second
            // declaration in one batch.
            Vars[name] = v;
            return v;
        }

        public bool Stopped { get { return Returned || Breaking || Continuing; } }
    }
}
