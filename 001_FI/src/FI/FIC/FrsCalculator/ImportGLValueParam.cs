/*
 * Holds a data table together with a GL type and a year range.
 */
using System.Data;


namespace FI.FIC.FrsCalculator
{
    class ImportGLValueParam
    {
        public DataTable Table;      
        public int GLType;
        public int FromYear;
        public int ToYear;
    }
}
