/*
 * Static helpers used across FIC. They classify data tables and charts by fixed identifiers,
 * resolve time zones, build SQL Server drop-and-create scripts from column schemas, pull bracketed
 * references out of formula text, guard divisions in expressions, turn JSON and spreadsheet XML
 * into DataTable objects, and map DataTable rows onto objects. The three CREATE TABLE overloads
 * all funnel into one private GetColumn, which turns a CLR type into a nullable column definition
 * and escapes names through EscapeSqlIdentifier and EscapeSqlLiteral. ContainExtendDT walks
 * data-table references recursively, using GetGuidList on each table's SQL. The one static mutable
 * field is the compiled-setter cache at the bottom, and every access to it is guarded by a lock.
 */
namespace FI.FIC
{
    using Zenlanix;
    using Zenlanix.Data;
    using FI.FIC.Contracts.DataObjects.BaseObject;
    using FI.FIC.Contracts.DataObjects.BLObject;
    using FI.FIC.Contracts.DataObjects.Enumeration;
    using FI.FIC.DataProviders.DataTableProvider;
    using FI.FIC.Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Web.Configuration;
    using System.Xml.Linq;

    public static class FICUtility
    {
        public static readonly Guid FifrsChartClassIID = new Guid("DFEB1C9A-10A3-4BA3-BAD1-DA5108C703EA");

        public static readonly DateTime MinimumSQLDateTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Type identifiers of the extended data tables. The Is...ExtendDataTable checks below
        /// compare a structure's type text against them without regard to case.
        /// </summary>
        private const string FIFRS_DATATABLE_IID = "87C715E3-75CE-4894-914A-4F157ACE6C56";

        private const string FRS_DATATABLE_IID = "27C715E3-75CE-4894-914A-4F157ACE6C77";

        private const string DAILYSALES_DATATABLE_IID = "43100E42-F5BC-40E7-93F3-502E6441F9C9";

        private const string EXCEL_DATATABLE_IID = "0D4F15BE-297E-4D95-8DD7-12A60BEA5E2A";

        /// <summary>
        /// Reads the host setting on every access instead of keeping a copy.
        /// </summary>
        public static string DefaultLanguageCode
        {
            get { return FICHostEnvironment.DefaultLanguageId; }
        }

        static public bool IsFifrsChart(Guid iid)
        {
            return FifrsChartClassIID.Equals(iid);
        }

        /// <summary>
        /// iid must not be null, because Equals is called on it; the three sibling checks below
        /// share this precondition.
        /// </summary>
        static public bool IsFIFRSExtendDataTable(string iid)
        {
            return iid.Equals(FIFRS_DATATABLE_IID, StringComparison.OrdinalIgnoreCase);
        }

        static public bool IsFRSExtendDataTable(string iid)
        {
            return iid.Equals(FRS_DATATABLE_IID, StringComparison.OrdinalIgnoreCase);
        }

        static public bool IsDailySalesExtendDataTable(string iid)
        {
            return iid.Equals(DAILYSALES_DATATABLE_IID, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsExcelExtendDataTable(string iid)
        {
            return iid.Equals(EXCEL_DATATABLE_IID, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// True for the FIFRS, FRS and daily-sales types and false for the Excel type or any other
        /// text. ContainExtendDT uses this to detect tables that draw on extended data.
        /// </summary>
        public static bool IsExtendDataTableExceptExcel(string iid)
        {
            if (IsFIFRSExtendDataTable(iid) || IsFRSExtendDataTable(iid) || IsDailySalesExtendDataTable(iid))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves the two placeholder tokens to a concrete time zone id. An unknown user, or a
        /// user with an empty UserTimeZone, falls back to the organization zone. Any other text is
        /// returned unchanged as if it were already an id, and a null timezone matches no case and
        /// comes back as null.
        /// </summary>
        public static string GetTimeZone(string userIID, string timezone)
        {
            FICUserInfo user;
            switch (timezone)
            {
                case "@OrganizationTimeZone@":
                    return FICHostEnvironment.CustomerTimeZoneInfo.Id;
                case "@UserTimeZone@":
                    user = FICHostEnvironment.GetUserByIID(userIID);
                    if (user == null) return FICHostEnvironment.CustomerTimeZoneInfo.Id;
                    return string.IsNullOrEmpty(user.UserTimeZone) ? FICHostEnvironment.CustomerTimeZoneInfo.Id : user.UserTimeZone;
                default:
                    return timezone;
            }
        }

        /// <summary>
        /// Null or empty input becomes the organization time zone id; any other text is passed
        /// through without checking that the zone exists.
        /// </summary>
        public static string GetUserTimeZone(string timezone)
        {
            if (string.IsNullOrEmpty(timezone))
            {
                return FICHostEnvironment.CustomerTimeZoneInfo.Id;
            }

            return timezone;
        }

        /// <summary>
        /// Converts an instant to wall-clock time in the given zone, using the organization zone
        /// when none is given. With reutrnUtc set, the converted value is passed through
        /// ToUniversalTime before it is returned.
        /// </summary>
        public static DateTime GetUserDisplayDateTime(string timezone, DateTime date, bool reutrnUtc = false)
        {
            if (string.IsNullOrEmpty(timezone))
            {
                timezone = FICHostEnvironment.CustomerTimeZoneInfo.Id;
            }

            // FindSystemTimeZoneById throws TimeZoneNotFoundException when the id is not known on
            // this machine, so callers must pass a real id rather than the placeholder tokens
            // GetTimeZone resolves.
            var t = TimeZoneInfo.FindSystemTimeZoneById(timezone);
            // ToUniversalTime leaves a Utc value as it is and treats a Local or Unspecified value
            // as machine-local time, so the Kind of date decides which instant gets converted.
            var val = TimeZoneInfo.ConvertTimeFromUtc(date.ToUniversalTime(), t);

            if (reutrnUtc)
            {
                return val.ToUniversalTime();
            }

            return val;
        }

        /// <summary>
        /// Cuts the formula at every '[' and then at every ']' and keeps each trimmed piece that
        /// parses as a Guid, in order of appearance and with duplicates. For a formula like
        /// [g1]*2+[g2] the result is g1 then g2. A Guid written outside brackets is also picked up,
        /// because the split does not check pairing. Null or empty input gives an empty list.
        /// </summary>
        public static List<string> GetGuidList(string strFormula)
        {
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(strFormula))
            {
                List<string> lstStr1 = strFormula.Split(new char[] { '[' }).ToList();
                foreach (string t in lstStr1)
                {
                    List<string> lstStr2 = t.Split(new char[] { ']' }).ToList();
                    if (lstStr2.Count > 0)
                    {
                        foreach (string t1 in lstStr2)
                        {
                            Guid blockGuid;
                            if (Guid.TryParse(t1.Trim(), out blockGuid))
                            {
                                list.Add(t1.Trim());
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Expects a schema table, one row per column, with ColumnName, DataType, ColumnSize,
        /// NumericPrecision, NumericScale and AllowDBNull fields. DataType is read as type-name
        /// text, and Type.GetType returns null for names it cannot resolve. Empty size or precision
        /// fields become 0, and an empty AllowDBNull becomes false.
        /// </summary>
        public static List<FICDataColumn> ConvertToFICDataColumns(DataTable dt)
        {
            List<FICDataColumn> rows = new List<FICDataColumn>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    FICDataColumn newRow = new FICDataColumn();
                    newRow.ColumnName = row["ColumnName"].ToString();
                    newRow.DataType = Type.GetType(row["DataType"].ToString());
                    newRow.ColumnSize = ConvertToInt(row["ColumnSize"], 0);
                    newRow.NumericPrecision = ConvertToInt(row["NumericPrecision"], 0);
                    newRow.NumericScale = ConvertToInt(row["NumericScale"], 0);
                    newRow.AllowDBNull = ConvertToBoolean(row["AllowDBNull"], false);
                    rows.Add(newRow);
                }
            }

            return rows;
        }
        
        /// <summary>
        /// Builds descriptions from the table's own columns, not from a schema. An unlimited
        /// MaxLength (-1) becomes 4000, and every column gets precision 18, scale 6 and AllowDBNull
        /// false, whatever its type.
        /// </summary>
        public static List<FICDataColumn> ColumnsConvertToFICDataColumns(DataTable dt)
        {
            List<FICDataColumn> rows = new List<FICDataColumn>();
            if (dt != null && dt.Columns.Count > 0)
            {
                foreach (DataColumn column in dt.Columns)
                {
                    FICDataColumn newRow = new FICDataColumn();
                    newRow.ColumnName = column.ColumnName;
                    newRow.DataType = column.DataType;
                    newRow.ColumnSize = column.MaxLength < 0 ? 4000 : column.MaxLength;
                    newRow.NumericPrecision = 18;
                    newRow.NumericScale = 6;
                    newRow.AllowDBNull = false;
                    rows.Add(newRow);
                }
            }

            return rows;
        }

        /// <summary>
        /// Doubles each ']' so the name can sit inside [ ] brackets; for example a]b becomes
        /// [a]]b]. Null passes through.
        /// </summary>
        private static string EscapeSqlIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal; for example
        /// O'Neil becomes 'O''Neil'. Null passes through.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Produces one script that drops any existing user table with this name and then recreates
        /// it with one nullable column per entry, in list order.
        /// </summary>
        public static string GetCreateTableSQL(string tbname, List<FICDataColumn> tb)
        {
            StringBuilder sb = new StringBuilder();
            // The existence test uses the name as a string literal while the drop and the create
            // use it as a bracketed identifier, so each place gets the matching escape.
            sb.AppendLine(string.Format("if exists(select 1 from sysobjects where type='U' and name='{0}') drop table [{1}] ", EscapeSqlLiteral(tbname), EscapeSqlIdentifier(tbname)));
            sb.AppendLine(string.Format("create table [{0}](", EscapeSqlIdentifier(tbname)));

            // Every column except the last is followed by a comma and a line break, so the closing
            // parenthesis comes straight after the last column with no trailing comma.
            for (int i = 0; i < tb.Count; i++)
            {
                if (i == tb.Count - 1)
                {
                    sb.AppendLine(GetColumn(tb[i]));
                }
                else
                {
                    sb.Append(GetColumn(tb[i]));
                    sb.AppendLine(",");
                }
            }

            sb.AppendLine(")");
            return sb.ToString();
        }

        /// <summary>
        /// Each row of schema describes one column in GetSchemaTable's layout and goes through
        /// GetColumn(DataRow), so decimal columns lose their stated precision there.
        /// </summary>
        public static string GetCreateTableSQL(string tbname, DataTable tb, DataTable schema)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("if exists(select 1 from sysobjects where type='U' and name='{0}') drop table [{1}] ", EscapeSqlLiteral(tbname), EscapeSqlIdentifier(tbname)));
            sb.AppendLine(string.Format("create table [{0}](", EscapeSqlIdentifier(tbname)));

            for (int i = 0; i < schema.Rows.Count; i++)
            {
                if (i == schema.Rows.Count - 1)
                {
                    sb.AppendLine(GetColumn(schema.Rows[i]));
                }
                else
                {
                    sb.Append(GetColumn(schema.Rows[i]));
                    sb.AppendLine(",");
                }
            }

            sb.AppendLine(")");
            return sb.ToString();
        }

        /// <summary>
        /// Reads the column layout from the open reader's schema table; if GetSchemaTable returns
        /// null, the script creates a table with an empty column list.
        /// </summary>
        public static string GetCreateTableSQL(string tbname, System.Data.Common.DbDataReader rd)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("if exists(select 1 from sysobjects where type='U' and name='{0}') drop table [{1}] ", EscapeSqlLiteral(tbname), EscapeSqlIdentifier(tbname)));
            sb.AppendLine(string.Format("create table [{0}](", EscapeSqlIdentifier(tbname)));

            DataTable li_Schemata = rd.GetSchemaTable();
            if (li_Schemata != null)
            {
                for (int i = 0; i < li_Schemata.Rows.Count; i++)
                {
                    // DataType is cast straight to Type, because a reader's schema table holds
                    // Type objects rather than names. The real precision and scale pass through
                    // unchanged, so a decimal column with precision 10 and scale 2 becomes
                    // decimal(10,2).
                    string strCol = GetColumn(li_Schemata.Rows[i]["ColumnName"].ToString(),
                        (Type)li_Schemata.Rows[i]["DataType"],
                        ConvertToInt(li_Schemata.Rows[i]["ColumnSize"], 0),
                        ConvertToInt(li_Schemata.Rows[i]["NumericPrecision"], 0),
                        ConvertToInt(li_Schemata.Rows[i]["NumericScale"], 0));

                    if (i == li_Schemata.Rows.Count - 1)
                    {
                        sb.AppendLine(strCol);
                    }
                    else
                    {
                        sb.Append(strCol);
                        sb.AppendLine(",");
                    }
                }
    
            }
            sb.AppendLine(")");
            return sb.ToString();
        }

        /// <summary>
        /// Passes -1 as precision, so decimal columns always come out here as decimal(20,6),
        /// whatever NumericPrecision holds.
        /// </summary>
        public static string GetColumn(FICDataColumn col)
        {
            return GetColumn(col.ColumnName, col.DataType, col.ColumnSize, -1, col.NumericScale);
        }

        /// <summary>
        /// Uses a fixed size of 4000, so string columns become nvarchar(4000) and decimals become
        /// decimal(20,6), whatever the DataColumn's MaxLength.
        /// </summary>
        public static string GetColumn(DataColumn col)
        {
            return GetColumn(col.ColumnName, col.DataType, 4000, -1, 6);
        }

        /// <summary>
        /// DataType must be type-name text that Type.GetType can resolve. Because precision is
        /// passed as -1, decimals again become decimal(20,6).
        /// </summary>
        public static string GetColumn(DataRow row)
        {
            string colname = row["ColumnName"].ToString();
            Type datatype = Type.GetType(row["DataType"].ToString());
            int colsize = ConvertToInt(row["ColumnSize"], 0);
            int numprecision = ConvertToInt(row["NumericPrecision"], 0);
            int numscale = ConvertToInt(row["NumericScale"], 0);

            if (numscale > 6)
            {
                numscale = 6;
            }

            return GetColumn(colname, datatype, colsize, -1, numscale);
        }

        /// <summary>
        /// Maps a CLR type to a T-SQL column type and returns "[name] type null". The size only
        /// matters for char and string columns, and the precision and scale only for decimals.
        /// </summary>
        private static string GetColumn(string colname, Type datatype, int colsize, int numprecision, int numscale)
        {
            // A zero or negative size, such as an empty schema field, becomes 4000, which for
            // strings gives nvarchar(4000).
            if (colsize <= 0)
            {
                colsize = 4000;
            }

            string strSQLType = "";
            Type li_type = datatype; 
            // SByte through UInt32 all map to int, both 64-bit kinds to bigint, and Single and
            // Double to float. Type codes not listed fall through to nvarchar(4000).
            switch (System.Type.GetTypeCode(li_type))
            {
                case TypeCode.Object:
                    if (li_type == typeof(Guid))
                    {
                        strSQLType = "uniqueidentifier";
                    }
                    else if (li_type == typeof(byte[]))
                    {
                        strSQLType = "varbinary(max)";
                    }
                    break;
                case TypeCode.DBNull:                    
                    strSQLType = "varbinary(max)";
                    break;
                case TypeCode.Boolean:
                    strSQLType = "bit";
                    break;
                case TypeCode.Char:
                    strSQLType = string.Format("char({0})", colsize);
                    break;
                case TypeCode.SByte:
                    strSQLType = "int";
                    break;
                case TypeCode.Byte:
                    strSQLType = "int";
                    break;
                case TypeCode.Int16:
                    strSQLType = "int";
                    break;
                case TypeCode.UInt16:
                    strSQLType = "int";
                    break;
                case TypeCode.Int32:
                    strSQLType = "int";
                    break;
                case TypeCode.UInt32:
                    strSQLType = "int";
                    break;
                case TypeCode.Int64:
                    strSQLType = "bigint ";
                    break;
                case TypeCode.UInt64:
                    strSQLType = "bigint ";
                    break;
                case TypeCode.Single:
                    strSQLType = "float";
                    break;
                case TypeCode.Double:
                    strSQLType = "float";
                    break;
                case TypeCode.Decimal:
                    // Precision 0 or below selects decimal(20,6); otherwise the given pair is
                    // used, for example 12 and 4 give decimal(12,4).
                    if (numprecision <= 0)
                    {
                        strSQLType = "decimal(20,6)";
                    }
                    else
                    {
                        strSQLType = string.Format("decimal({0},{1})", numprecision, numscale);
                    }
                    break;
                case TypeCode.DateTime:
                    // The column type depends on the major version in FICParams.SQLServerVersion:
                    // datetime2 when it is 10 or more, otherwise datetime.
                    strSQLType = FICParams.SQLServerVersion.Major >= 10 ? "datetime2" : "datetime";
                    break;
                case TypeCode.String:
                    // Sizes up to 4000 are kept, and anything larger becomes max; for example 255
                    // gives nvarchar(255) and 5000 gives nvarchar(max).
                    strSQLType = string.Format("nvarchar({0})", colsize > 4000 ? "max" : colsize.ToString());
                    break;
                default:
                    strSQLType = "nvarchar(4000)";
                    break;
            }

            // Every column is declared nullable; for example a column Amount of type decimal with
            // no precision yields [Amount] decimal(20,6) null.
            return string.Format("[{0}] {1} {2}", EscapeSqlIdentifier(colname), strSQLType, "null");
        }

        /// <summary>
        /// Always returns three parts: the prefix, the {0:...} placeholder and the suffix. For
        /// "Total: {0:N2} units" the parts are "Total: ", "{0:N2}" and " units". Without a "{0:"
        /// the whole text is the middle part and the other two are empty; with no closing brace
        /// after it, the rest is the middle part and the suffix is empty. Null counts as empty
        /// text.
        /// </summary>
        public static string[] SplitSpecialFormat(string format)
        {
            List<string> result = new List<string>();

            if (format == null)
            {
                format = "";
            }

            int index = format.IndexOf("{0:", StringComparison.Ordinal);
            if (index < 0)
            {
                result.Add("");
                result.Add(format);
                result.Add("");
            }
            else
            {
                string s = format.Substring(0, index);
                result.Add(s);
                s = format.Substring(index);
                // LastIndexOf keeps any later braces, such as a second placeholder, inside the
                // middle part; only the text after the final brace becomes the suffix.
                index = s.LastIndexOf("}", StringComparison.Ordinal);
                if (index < 0)
                {
                    result.Add(s);
                    result.Add("");
                }
                else
                {
                    string item = s.Substring(0, index + 1);
                    result.Add(item);
                    item = s.Substring(index + 1);
                    result.Add(item);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Treats a six-character value as a year-month: the first four characters are the year and
        /// the last two the month, for example 123405 gives year 1234, month 5. The first day of
        /// that month is then formatted with formats[1] and wrapped in formats[0] and formats[2],
        /// the three parts SplitSpecialFormat returns. Any other length, and any exception while
        /// parsing, building the date or formatting, returns the plain ToString text.
        /// </summary>
        public static string GetFormatedIntergerAndStringValue(object val, string[] formats)
        {
            if (val == null)
            {
                return "";
            }
            string sVal = val.ToString();
            if (sVal.Length == 6)
            {
                string sYear = sVal.Substring(0, 4);
                string sMonth = sVal.Substring(4);
                try
                {
                    int iYear = Convert.ToInt32(sYear);
                    int iMonth = Convert.ToInt32(sMonth);
                    DateTime d = new DateTime(iYear, iMonth, 1);
                    sVal = string.Format(formats[1], d);
                    sVal = formats[0] + sVal + formats[2];
                }
                catch
                {
                }
            }
            return sVal;
        }

        public static string AnalyzeExpression(string exp)
        {
            return AnalyzeExpression2(exp);
        }

        /// <summary>
        /// Wraps each divisor so that division by zero yields null: [a]/[b] becomes
        /// [a]/(IIF([b]=0,null,[b])). Only the first slash is handled at each level, and the text
        /// after the divisor is processed recursively, so [a]/[b]*[c]/[d] wraps both [b] and [d].
        /// If the divisor starts with anything other than '[' or '(', the expression is returned
        /// unchanged from that slash on. The pieces are trimmed, so spaces around a wrapped divisor
        /// disappear.
        /// </summary>
        public static string AnalyzeExpression2(string exp)
        {
            int index = exp.IndexOf("/", StringComparison.Ordinal);
            if (index >= 0)
            {
                string s1 = exp.Substring(0, index + 1).Trim();
                string s2 = exp.Substring(index + 1).Trim();
                // The text after the slash must not be empty after trimming, because its first
                // character is read.
                if (s2[0] == '[')
                {
                    index = s2.IndexOf("]", StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        string s11 = s2.Substring(0, index + 1).Trim();
                        string s22 = s2.Substring(index + 1).Trim();
                        s2 = string.Format("(IIF({0}=0,null,{0}))", s11);
                        // The recursion stops once the remaining text has no slash, because
                        // IndexOf then returns -1 and the text comes back unchanged.
                        exp = s1 + s2 + AnalyzeExpression2(s22);
                    }
                }
                else if (s2[0] == '(')
                {
                    // For a parenthesised divisor the matching close parenthesis ends it.
                    // [x]/([a]-[b]) becomes [x]/(IIF(([a]-[b])=0,null,([a]-[b]))). If nothing
                    // matches, the expression is left as it is.
                    int index2 = GetRightChart(s2);
                    if (index2 >= 0 && index2 < s2.Length)
                    {
                        string s11 = s2.Substring(0, index2 + 1).Trim();
                        string s22 = s2.Substring(index2 + 1).Trim();
                        // The group itself is processed first, so divisions nested inside it are
                        // wrapped before the whole group is.
                        s11 = AnalyzeExpression2(s11);
                        s2 = string.Format("(IIF({0}=0,null,{0}))", s11);
                        exp = s1 + s2 + AnalyzeExpression2(s22);
                    }
                }
            }
            return exp;
        }
        /// <summary>
        /// Returns the index of the ')' that closes the first '(', counting depth, or -1 when the
        /// string is empty or never gets back to depth one.
        /// </summary>
        private static int GetRightChart(string str2)
        {
            int retvalue = -1;
            if (string.IsNullOrEmpty(str2))
            {
                return retvalue;
            }
            int jishu = 0;
            for (int i = 0; i < str2.Length; i++)
            {
                char temp = str2[i];
                if (temp == '(')
                {
                    jishu++;
                }
                else if (temp == ')')
                {
                    // A ')' at depth one is the match; a deeper one only lowers the count. In
                    // ([a]+([b]))*2 the first ')' drops the depth from 2 to 1, and the second one,
                    // at index 10, is returned.
                    if (jishu == 1)
                    {
                        retvalue = i;
                        break;
                    }
                    jishu--;
                }
            }
            return retvalue;
        }


        /// <summary>
        /// Splits on '[' with empty pieces dropped and keeps the text before the first ']' of each
        /// piece, so [a]+[b] gives a and b. Text before the first bracket is kept too: x+[a] gives
        /// x+ and a, because a piece with no ']' comes back whole. Duplicates stay, and null or
        /// empty input gives an empty list.
        /// </summary>
        public static List<string> GetFormulaList(string strFormula)
        {
            List<string> resultList = new List<string>();
            if (!string.IsNullOrEmpty(strFormula))
            {
                resultList.AddRange((from t in strFormula.Split(new[] { "[" }, StringSplitOptions.RemoveEmptyEntries).ToList() let lstS = t.Split(']').ToList() where lstS.Count > 0 select lstS[0]));
            }

            return resultList;
        }

        /// <summary>
        /// Binary selects ordinal matching; Text selects matching in the current culture that
        /// ignores case, kana type and width.
        /// </summary>
        public enum CompareMethod
        {
            Binary,
            Text
        }

        /// <summary>
        /// Replaces every match from the first character on, using Text comparison.
        /// </summary>
        public static string Replace(string Expression, string Find, string Replacement)
        {
            return Replace(Expression, Find, Replacement, 1, -1, CompareMethod.Text);
        }

        /// <summary>
        /// Start is 1-based, and Count -1 means no limit. A null expression or a Start past its
        /// length returns null. A null or empty Find, or a Count of 0, returns the expression
        /// without replacing anything.
        /// </summary>
        public static string Replace(string Expression, string Find, string Replacement, int Start, int Count, CompareMethod Compare)
        {
            if ((Expression == null) || Start > Expression.Length)
            {
                return null;
            }
            if (Start != 1)
            {
                // Text before Start is dropped from the result, not kept: Replace("abcabc", "a",
                // "-", 3, -1, Text) returns "c-bc".
                Expression = Expression.Substring(Start - 1);
            }
            if ((Find == null) || (Find.Length == 0) || (Count == 0))
            {
                return Expression;
            }
            if (Count == -1)
            {
                // Each match uses at least one character, so the length is an upper bound on the
                // number of matches and works as no limit.
                Count = Expression.Length;
            }
            return ReplaceInternal(Expression, Find, Replacement, Count, Compare);
        }

        /// <summary>
        /// Copies the expression into a builder, putting Replacement in place of each match found
        /// by the chosen CompareInfo, until Count replacements are made or no match remains. With
        /// Text, "aXbxc" with x replaced by - gives "a-b-c"; with Binary it gives "aXb-c".
        /// </summary>
        private static string ReplaceInternal(string Expression, string Find, string Replacement, int Count, CompareMethod Compare)
        {
            CompareOptions options;
            CompareInfo compareInfo;
            int startIndex = 0;
            int num2 = Expression.Length;
            int length = Find.Length;
            StringBuilder builder = new StringBuilder(num2);
            if (Compare == CompareMethod.Text)
            {
                compareInfo = Thread.CurrentThread.CurrentCulture.CompareInfo;
                options = CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth;
            }
            else
            {
                compareInfo = CultureInfo.InvariantCulture.CompareInfo;
                options = CompareOptions.Ordinal;
            }
            int num3 = 0;
            while (startIndex < num2)
            {
                int index;
                if (num3 == Count)
                {
                    builder.Append(Expression.Substring(startIndex));
                    break;
                }
                if ((index = compareInfo.IndexOf(Expression, Find, startIndex, options)) < 0)
                {
                    builder.Append(Expression.Substring(startIndex));
                    break;
                }
                builder.Append(Expression.Substring(startIndex, index - startIndex));
                builder.Append(Replacement);
                num3++;
                // The search resumes after the matched text, so matches never overlap and inserted
                // text is never searched again; replacing aa in aaa makes one replacement.
                startIndex = index + length;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the input as GZip-compressed bytes.
        /// </summary>
        public static byte[] Compress(byte[] inputBytes)
        {
            using (var outputStream = new MemoryStream())
            {
                using (var zip = new GZipStream(outputStream, CompressionMode.Compress, true))
                {
                    zip.Write(inputBytes, 0, inputBytes.Length);
                    // The GZip stream was opened with leaveOpen, so closing it writes the final
                    // block and footer while the memory stream stays readable; reading the bytes
                    // before the close would give an incomplete archive.
                    zip.Close();

                    return outputStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Inverse of Compress: the input must be a complete GZip stream, or reading throws an
        /// InvalidDataException.
        /// </summary>
        public static byte[] Decompress(byte[] inputBytes)
        {
            using (MemoryStream inputStream = new MemoryStream(inputBytes))
            {
                using (var raWoutputStream = new MemoryStream())
                {
                    using (var zip = new GZipStream(inputStream, CompressionMode.Decompress))
                    {
                        zip.CopyTo(raWoutputStream);
                        zip.Close();

                        return raWoutputStream.ToArray();
                    }
                }

            }
        }

        /// <summary>
        /// Serializes the object graph with BinaryFormatter, so every type in the graph must be
        /// marked serializable or Serialize throws a SerializationException. MemoryStream.ToArray
        /// still works after Close, which is why the bytes are read after the stream is closed.
        /// </summary>
        public static byte[] ObjectToByteArray(Object o)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, o);
                ms.Close();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Inverse of ObjectToByteArray: every type named in the bytes must be loadable in this
        /// process for Deserialize to succeed.
        /// </summary>
        public static object ByteArrayToObject(byte[] b)
        {
            using (MemoryStream ms = new MemoryStream(b, 0, b.Length))
            {
                BinaryFormatter bf = new BinaryFormatter();
                return bf.Deserialize(ms);
            }
        }

        /// <summary>
        /// True for null, empty text, or text exactly equal to Guid.Empty.ToString(). The
        /// comparison is a plain string comparison, so other text forms of the empty Guid return
        /// false.
        /// </summary>
        public static bool StringIsNullOrGuidEmpty(string IID)
        {
            if (!string.IsNullOrEmpty(IID))
            {
                if (IID == Guid.Empty.ToString())
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Expects a "Columns" array of objects with Name, an optional Caption and a numeric
        /// DataType, plus a "Rows" array of objects keyed by column name. Each row value is
        /// converted to the column's type; keys that name no column are skipped.
        /// </summary>
        public static DataTable ConvertToDataTable(JObject @object)
        {
            DataTable json = new DataTable();

            foreach (JObject column in (JArray)@object["Columns"])
            {
                // Caption falls back to Name when no Caption is given.
                string caption = (string)(column["Caption"] ?? column["Name"]);
                DataColumn dc = new DataColumn
                {
                    ColumnName = (string)column["Name"],
                    Caption = caption,
                    DataType = GetTypeFromFieldType((long)column["DataType"])
                };

                json.Columns.Add(dc);
            }

            foreach (JObject row in (JArray)@object["Rows"])
            {
                DataRow dr = json.NewRow();
                // A column whose key is missing from a row keeps the new row's default, which is
                // DBNull.
                foreach (KeyValuePair<string, JToken> column in row)
                {
                    if (json.Columns.Contains(column.Key))
                    {
                        DataColumn dc = json.Columns[column.Key];
                        // Each row value must be a JSON scalar or null, because the cast to JValue
                        // fails for a nested object or array.
                        var value = ((JValue)column.Value).Value;
                        // A value that already is a DateTime or Guid is stored as it is. Otherwise
                        // its text is parsed for the column's type, and a null or unparsable value
                        // becomes DBNull.
                        if (dc.DataType == typeof(DateTime) || dc.DataType == typeof(Guid))
                        {
                            DateTime d;
                            Guid g;
                            if (value is DateTime || value is Guid)
                            {
                                dr[column.Key] = value;
                            }
                            else if (value != null && dc.DataType == typeof(DateTime) && DateTime.TryParse(value.ToString(), out d))
                            {
                                dr[column.Key] = d;
                            }
                            else if (value != null && dc.DataType == typeof(Guid) && Guid.TryParse(value.ToString(), out g))
                            {
                                dr[column.Key] = g;
                            }
                            else
                            {
                                dr[column.Key] = DBNull.Value;
                            }
                        }
                        else if (dc.DataType != typeof(string))
                        {
                            // Bool, int and decimal columns all receive a decimal here. A boxed
                            // decimal is kept, other values are parsed from their text, and null
                            // or unparsable input becomes 0 rather than DBNull.
                            decimal val = 0;
                            if (value is decimal)
                            {
                                val = (decimal)value;
                            }
                            else if (value != null)
                            {
                                if (!decimal.TryParse(value.ToString(), out val))
                                {
                                    val = 0;
                                }
                            }
                            else
                            {
                                val = 0;
                            }

                            dr[column.Key] = val;
                        }
                        else
                        {
                            // String columns store a JSON null as DBNull and other values as they
                            // are.
                            if (value is null)
                            {
                                dr[column.Key] = DBNull.Value;
                            }
                            else
                            {
                                dr[column.Key] = value;
                            }
                        }
                    }
                }

                json.Rows.Add(dr);
            }
            return json;
        }

        /// <summary>
        /// Maps the numeric DataType of a JSON column, read as DBDataType, to a CLR type. Five
        /// values are recognized, and every other value becomes string.
        /// </summary>
        private static Type GetTypeFromFieldType(long fieldType)
        {
            switch ((DBDataType)(int)fieldType)
            {
                case DBDataType.Bool:
                    return typeof(bool);
                case DBDataType.DateTime:
                    return typeof(DateTime);
                case DBDataType.Decimal:
                    return typeof(decimal);
                case DBDataType.Guid:
                    return typeof(Guid);
                case DBDataType.Int:
                    return typeof(int);
            }
            return typeof(string);
        }

        /// <summary>
        /// Reads SpreadsheetML XML: each Worksheet that has a Table with at least one Row becomes
        /// one DataTable, in document order. The first Row names the columns and every later Row
        /// becomes a data row. Cell values are stored as text, because the added columns keep their
        /// default string type. Returns null when no worksheet produced a table.
        /// </summary>
        public static DataTable[] LoadFromExcel(XDocument doc)
        {
            List<DataTable> tables = null;

            // Elements and attributes are looked up in the spreadsheet namespace, so unqualified
            // names would not match.
            XNamespace xmlns = (XNamespace)"urn:schemas-microsoft-com:office:spreadsheet";
            foreach (XElement worksheet in doc.Descendants(xmlns + "Worksheet"))
            {
                XElement table = worksheet.Element(xmlns + "Table");
                if (table != null)
                {
                    DataTable dataTable = null;
                    int expectedCellCount = 0;

                    foreach (XElement Row in table.Descendants(xmlns + "Row"))
                    {
                        int columnOffset = 0;

                        if (dataTable == null)
                        {
                            // The header width is the larger of the header row's Data count and
                            // the table's ExpandedColumnCount, so data rows wider than the header
                            // still have columns.
                            expectedCellCount = Row.Descendants(xmlns + "Data").Count();

                            XAttribute expandedColumnCountAttribute = table.Attribute(xmlns + "ExpandedColumnCount");
                            if (expandedColumnCountAttribute != null && !string.IsNullOrEmpty(expandedColumnCountAttribute.Value))
                            {
                                expectedCellCount = Math.Max(expectedCellCount, int.Parse(expandedColumnCountAttribute.Value));
                            }

                            dataTable = new DataTable();
                            foreach (XElement Cell in Row.Elements(xmlns + "Cell"))
                            {
                                // A header Cell's ss:Index and a Cell without Data place the
                                // columns as in data rows.
                                XAttribute indexAttribute = Cell.Attribute(xmlns + "Index");
                                // ss:Index is 1-based. A header with A in the first cell and then
                                // a cell with Index 4 adds two unnamed columns, so the second name
                                // lands in column 4, where data rows place Index 4 values.
                                while (indexAttribute != null && columnOffset < int.Parse(indexAttribute.Value) - 1)
                                {
                                    dataTable.Columns.Add(new DataColumn());
                                    columnOffset++;
                                }
                                DataColumn column = new DataColumn();
                                XElement data = Cell.Element(xmlns + "Data");
                                if (data != null)
                                {
                                    // Header names must be distinct, because DataColumnCollection
                                    // rejects duplicates. Cells without Data, like the padding,
                                    // get automatic names such as Column1.
                                    column.ColumnName = data.Value;
                                }
                                dataTable.Columns.Add(column);
                                columnOffset++;
                            }

                            // Pads the header out to the expected width, so later cells line up
                            // with a column.
                            while (columnOffset < expectedCellCount)
                            {
                                dataTable.Columns.Add(new DataColumn());
                                columnOffset++;
                            }
                        }
                        else
                        {
                            DataRow dataTableRow = dataTable.NewRow();

                            foreach (XElement Cell in Row.Elements(xmlns + "Cell"))
                            {
                                XAttribute indexAttribute = Cell.Attribute(xmlns + "Index");
                                if (indexAttribute != null && !string.IsNullOrEmpty(indexAttribute.Value))
                                {
                                    // An explicit Index moves the cursor; cells without one follow
                                    // the previous cell, so a cell with Index 3 followed by a
                                    // plain cell fills columns 3 and 4.
                                    columnOffset = int.Parse(indexAttribute.Value) - 1;
                                }
                                //handle missing columns
                                while (columnOffset >= dataTable.Columns.Count)
                                {
                                    dataTable.Columns.Add(new DataColumn());
                                }
                                // A cell without Data leaves that field as DBNull, but it still
                                // advances the cursor.
                                XElement data = Cell.Element(xmlns + "Data");
                                if (data != null)
                                {
                                    dataTableRow[columnOffset] = data.Value;
                                }
                                columnOffset++;
                            }
                            dataTable.Rows.Add(dataTableRow);
                        }
                    }
                    // A Table with no Row leaves dataTable null and adds nothing.
                    if (dataTable != null)
                    {
                        if (tables == null)
                        {
                            tables = new List<DataTable>();
                        }
                        tables.Add(dataTable);
                    }
                }
            }

            return tables == null ? null : tables.ToArray();
        }

        /// <summary>
        /// Copies the value of each readable public property onto the public property of the same
        /// name on desObj, if that one is writable. Null source values are skipped, so the
        /// destination keeps its own value. The types need not match, but each value must be
        /// assignable to the destination property, or SetValue throws.
        /// </summary>
        public static void ShadowClone(object sourceObj, object desObj)
        {
            if (sourceObj == null)
                throw new ArgumentNullException("sourceObj");
            if (desObj == null)
                throw new ArgumentNullException("desObj");

            Type souceType = sourceObj.GetType();
            Type desType = desObj.GetType();
            PropertyInfo[] souceProperties = souceType.GetProperties();
            PropertyInfo[] desProperties = desType.GetProperties();
            foreach (PropertyInfo property in souceProperties)
            {
                if (property.CanRead)
                {
                    foreach (PropertyInfo desproperty in desProperties)
                    {
                        if (property.Name == desproperty.Name)
                        {
                            if (desproperty.CanWrite)
                            {
                                object val = property.GetValue(sourceObj, null);
                                if (val != null)
                                {
                                    desproperty.SetValue(desObj, val, null);
                                }
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the structure draws, directly or through a chain of references, on an
        /// FIFRS, FRS or daily-sales data table. Normal tables reference others through the GUIDs
        /// in their SQL, and transformation tables through their one selected table; every other
        /// type returns false.
        /// </summary>
        public static bool ContainExtendDT(DataTableStructure dts)
        {
            var dtManager = new DataTableManager();
            switch (dts.Type)
            {
                case EMDataTableType.Normal:
                    {
                        // Every Guid in the SQL text is treated as a data table reference, and
                        // each reference is looked up in turn.
                        var guids = GetGuidList(dts.DataTableSQL);
                        foreach (var guid in guids)
                        {
                            var ldts = dtManager.GetDataTableStructure(guid, null);
                            // The structure is decrypted before DTTypeIID is read and before the
                            // recursion inspects its SQL.
                            DataTableSecurity.DecryptDataTable(ldts);
                            if (ldts != null)
                            {
                                if (IsExtendDataTableExceptExcel(ldts.DTTypeIID))
                                {
                                    return true;
                                }
                                // Recursion goes depth first and stops at the first match found.
                                if (ContainExtendDT(ldts))
                                {
                                    return true;
                                }
                            }
                        }

                    }
                    break;
                case EMDataTableType.Transformation:
                    {
                        string guid = dts.TransformationTable.SelectedDataTableIID;
                        var ldts = dtManager.GetDataTableStructure(guid, null);
                        DataTableSecurity.DecryptDataTable(ldts);
                        if (ldts != null)
                        {
                            if (IsExtendDataTableExceptExcel(ldts.DTTypeIID))
                            {
                                return true;
                            }
                            if (ContainExtendDT(ldts))
                            {
                                return true;
                            }
                        }
                    }
                    break;
            }

            return false;

        }

        /// <summary>
        /// Returns the machine's processor count, but never less than 20: 8 cores give 20, and 32
        /// give 32.
        /// </summary>
        public static int GetServicesProcessCount(int rowCount)
        {
            if (Environment.ProcessorCount >= 20)
            {
                return Environment.ProcessorCount;
            }

            return 20;
        }

        #region Util method

        /// <summary>
        /// Null, or a value whose text is empty, returns def. Otherwise the text is parsed with
        /// int.TryParse in the current culture, and "12.5" does not parse as an int.
        /// </summary>
        public static int ConvertToInt(object o, int def = 0)
        {
            if (o == null || string.IsNullOrEmpty(o.ToString())) return def;

            int v = def;
            int.TryParse(o.ToString(), out v);
            return v;
        }

        public static double ConvertToDouble(object o, double def = 0d)
        {
            if (o == null || string.IsNullOrEmpty(o.ToString())) return def;

            double v = 0;
            double.TryParse(o.ToString(), out v);
            return v;
        }

        public static decimal ConvertToDecimal(object o, decimal def = 0)
        {
            if (o == null || string.IsNullOrEmpty(o.ToString())) return def;

            decimal v = 0;
            decimal.TryParse(o.ToString(), out v);
            return v;
        }

        /// <summary>
        /// Null, empty or unparsable input returns DateTime.MinValue. Parsing follows the current
        /// culture's date formats.
        /// </summary>
        public static DateTime ConvertToDateTime(object o)
        {
            if (o == null || string.IsNullOrEmpty(o.ToString())) return DateTime.MinValue;

            DateTime v = DateTime.MinValue;
            DateTime.TryParse(o.ToString(), out v);
            return v;
        }

        /// <summary>
        /// bool.TryParse accepts only true or false, in any case and with surrounding spaces, so 1
        /// and 0 do not parse.
        /// </summary>
        public static bool ConvertToBoolean(object o, bool def = false)
        {
            if (o == null || string.IsNullOrEmpty(o.ToString())) return def;

            bool v = def;
            bool.TryParse(o.ToString(), out v);
            return v;
        }

        /// <summary>
        /// Returns the host's supported languages as code and display-name pairs. When the host
        /// list is null or empty, three built-in cultures are offered instead, named through
        /// DataFormat.GetCulture.
        /// </summary>
        public static KeyValuePair<string, string>[] GetSystemLanguages()
        {
            var arr = FICHostEnvironment.SupportedLanguages;
            if (arr == null || arr.Length == 0)
            {
                return new KeyValuePair<string, string>[] {
                    new KeyValuePair<string, string>("en-us",DataFormat.GetCulture("en-us").DisplayName),
                    new KeyValuePair<string, string>("zh-cn",DataFormat.GetCulture("zh-cn").DisplayName),
                    new KeyValuePair<string, string>("fr-fr",DataFormat.GetCulture("fr-fr").DisplayName),
                };
            }

            return arr;
        }
        #endregion

        /// <summary>
        /// Converts a database value to T. Null and DBNull give default(T). A boxed int requested
        /// as bool gives true only for 1. For strings, empty text becomes null. Decimal and
        /// decimal? are parsed from text. Every other case is a plain cast.
        /// </summary>
        public static T DataConversion<T>(object DBData)
        {
            if (DBData == null) return default(T);

            if (DBData is DBNull)
            {
                return default(T);
            }
            else if (DBData is int && typeof(T) == typeof(bool))
            {
                DBData = ((int)DBData) == 1;
            }
            else if (typeof(T) == typeof(string))
            {
                DBData = DBData.ToString();
                if (DBData.ToString() == "")
                {
                    DBData = null;
                }
            }
            else if (typeof(T) == typeof(decimal))
            {
                // decimal.Parse uses the current culture and throws a FormatException on text it
                // cannot parse.
                DBData = decimal.Parse(DBData.ToString());
            }
            else if (typeof(T) == typeof(decimal?))
            {
                DBData = decimal.Parse(DBData.ToString());
            }

            // Casting a boxed value unboxes it, so its type must match T exactly: a boxed long
            // requested as int throws an InvalidCastException.
            return ((T)DBData);
        }

        /// <summary>
        /// 根据 DataTabel 转换为实体
        /// </summary>
        public static T ExecuteEntityByDataTable<T>(DataTable dt) where T : new()
        {
            var record = new T();
            // Only the first row is mapped. A null or empty table returns a new T with all
            // properties at their defaults.
            if (dt != null && dt.Rows.Count > 0)
            {
                try
                {
                    DataRow row = dt.Rows[0];
                    foreach (PropertyInfo pr in typeof(T).GetProperties())
                    {
                        string name = pr.Name;
                        if (!string.IsNullOrEmpty(name))
                        {
                            // Columns are matched by property name, and
                            // DataColumnCollection.Contains ignores case. DBNull values are
                            // skipped, so those properties keep their initial values.
                            if (row.Table.Columns.Contains(name))
                            {
                                object value = row[name];
                                if (value != null && value != DBNull.Value)
                                {
                                    // The compiled setter casts the value to the property type, so
                                    // a column type that does not match the property throws an
                                    // InvalidCastException, which the catch rethrows unchanged.
                                    PropertySetter(pr)(record, value);
                                }
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }

            return record;
        }

        /// <summary>
        /// 为实体集合赋值
        /// </summary>
        public static List<T> ExecuteEntitysByDataTable<T>(DataTable dt) where T : new()
        {
            List<T> recordList = new List<T>();
            if (dt != null && dt.Rows.Count > 0)
            {
                try
                {
                    // Properties are read once for all rows, and each row becomes a new T mapped
                    // like ExecuteEntityByDataTable. A null or empty table gives an empty list.
                    PropertyInfo[] properties = typeof(T).GetProperties();
                    foreach (DataRow row in dt.Rows)
                    {
                        T record = new T();
                        foreach (PropertyInfo pr in properties)
                        {
                            string name = pr.Name;
                            if (!string.IsNullOrEmpty(name))
                            {
                                if (row.Table.Columns.Contains(name))
                                {
                                    object value = row[name];
                                    if (value != null && value != DBNull.Value)
                                    {
                                        PropertySetter(pr)(record, value);
                                    }
                                }
                            }
                        }
                        recordList.Add(record);
                    }
                }
                catch
                {
                    throw;
                }
            }

            return recordList;
        }

        /// <summary>
        /// Returns a compiled delegate that sets the property on an object-typed instance, and
        /// caches it per PropertyInfo. Compilation happens outside the lock, so two threads may
        /// each build the same setter; the last one stored wins, and both are equivalent.
        /// </summary>
        private static Action<object, object> PropertySetter(PropertyInfo property)
        {
            Action<object, object> setter;
            lock (_propertySettersLock)
            {
                // The first call creates the dictionary, and there is nothing to look up yet.
                if (_propertySetters == null)
                {
                    _propertySetters = new Dictionary<PropertyInfo, Action<object, object>>();
                }
                else if (_propertySetters.TryGetValue(property, out setter))
                {
                    return setter;
                }
            }

            // Builds (instance, value) =>
            // ((ReflectedType)instance).set_Property((PropertyType)value). For value-type
            // properties the second cast unboxes.
            ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
            ParameterExpression param = Expression.Parameter(typeof(object), "value");
            var instanceCast = Expression.Convert(instance, property.ReflectedType);
            var valueCast = Expression.Convert(param, property.PropertyType);
            // The property must have a public setter; GetSetMethod returns null otherwise, and
            // building the call then fails.
            setter = Expression.Lambda<Action<object, object>>(Expression.Call(instanceCast, property.GetSetMethod(), valueCast), instance, param).Compile();

            // The setter is stored under the lock again, because other threads may read or write
            // the dictionary at the same time.
            lock (_propertySettersLock)
            {
                _propertySetters[property] = setter;
            }
            return setter;
        }

        /// <summary>
        /// Created on first use by PropertySetter, and read or written only while
        /// _propertySettersLock is held.
        /// </summary>
        static Dictionary<PropertyInfo, Action<object, object>> _propertySetters = null;

        /// <summary>
        /// Guards every access to _propertySetters.
        /// </summary>
        private static readonly object _propertySettersLock = new object();
    }
}
