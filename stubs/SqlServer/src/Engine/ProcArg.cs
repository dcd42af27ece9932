// SQL Server stand-in: an argument of a procedure call (positional or named; output writes back).
namespace SqlServerStub.Engine
{
    public sealed class ProcArg
    {
        /// <summary>The parameter's name with '@', or null for a positional argument.</summary>
        public string Name;
        public object Value = System.DBNull.Value;
        public bool IsDefault, Output;
        /// <summary>The caller's variable that an output argument writes back to.</summary>
        public string CallerVariable;
        public ColumnInfo Type;
    }
}
