using System;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// Extension forms of the FIDbAccess.GetField helpers for values read from a DataRow: null and
    /// DBNull give the default, any other value is converted.
    /// </summary>
    public static class FieldValueExtensions
    {
        public static string GetFieldString(this object obj, string defaultvalue)
        {
            return FIDbAccess.GetFieldString(obj, defaultvalue);
        }

        public static int GetFieldInt(this object obj, int defaultvalue)
        {
            return FIDbAccess.GetFieldInt(obj, defaultvalue);
        }

        public static DateTime GetFieldDateTime(this object obj, DateTime defaultvalue)
        {
            return FIDbAccess.GetFieldDateTime(obj, defaultvalue);
        }

        /// <summary>
        /// The FRS forms (RPTPubFun): null and DBNull give "" and 0, and so does an int that
        /// does not convert.
        /// </summary>
        public static string GetFieldStringValue(this object obj)
        {
            return FrsCalculator.RPTPubFun.GetFieldStringValue(obj);
        }

        public static int GetFieldIntValue(this object obj)
        {
            return FrsCalculator.RPTPubFun.GetFieldIntValue(obj);
        }
    }
}
