/*
 * Accepts general-ledger figures and named constants from an external caller and writes them into
 * the report database, and also serves department and location lists. Most public entry points
 * take the part of the auth code after the comma and resolve it to a source number through
 * GetExtAppSource; a failure there ends the call. GL data is validated, then bulk-copied into
 * EXTGLDATA under one fresh batch id. AfterSetGLData then runs CalcExtAppGLData for that batch
 * while holding a database mutex and deletes the staged rows. Finally the report calculation flag
 * is cleared and FICCACHE2 emptied. Database failures come back in an ExtAppResult with
 * DBAccessError and the exception message.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zenlanix.Data;
using System.Text;
using System;
using Zenlanix;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Holds no fields, so each call is independent; every database step opens its own connection
    /// from FRSParam and disposes it.
    /// </summary>
    public class ExtAppService
    {
        /// <summary>
        /// 取得外部系统的Source值
        /// </summary>
        /// <returns></returns>
        private int GetExtAppSource(string authCode)
        {
            using (SqlConnection sqlcon = new SqlConnection(FRSParam.FrsDbConnectionString))
            {
                sqlcon.Open();
                // Runs on the main FRS database, not the data database used for writes; the source
                // number arrives through the @src output parameter, which is only filled after
                // ExecuteNonQuery returns.
                SqlCommand cmd = new SqlCommand("exec GetExtAppSource @authCode,@src output", sqlcon);
                cmd.Parameters.Add("@authCode", SqlDbType.NVarChar).Value = authCode;
                SqlParameter outpara =  cmd.Parameters.Add("@src", SqlDbType.Int);
                outpara.Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();

                int src = System.Convert.ToInt32( outpara.Value);

                return src;
            }
        }
        
        /// <summary>
        /// Accepts only codes with exactly one comma and hands back the part after it, e.g. "x,abc"
        /// yields "abc", while "abc" and "a,b,c" are rejected with validauthCode left empty.
        /// </summary>
        private static bool IsValidAuthCode(string authCode, out string validauthCode)
        {
            validauthCode = "";
            if (string.IsNullOrEmpty(authCode)) { return false; }

            if (string.IsNullOrEmpty(authCode)) { return false; }

            string[] aac = authCode.Split(',');
            if (aac.Length != 2)
            {
                return false;
            }
            validauthCode = aac[1];
            return true;
        }

        public FI.FRPT.ExtAppResult SetGLData(string authCode,  FI.FRPT.ExtAppGLData[] data)
        {
            FI.FRPT.ExtAppResult result = new FI.FRPT.ExtAppResult();

            // A null array is rejected before the auth code is looked at, and no error code is set
            // on this path.
            if (data == null) { 
                result.Result =false;
                return result;
            }
            string validauthcode;
            if (!IsValidAuthCode(authCode, out validauthcode))
            {
                result.Result = false;
                result.ErrorCode = 0x65030005;
                return result;
            }

            // Validation is all-or-nothing: the first entry with a year outside 1900–2050, a month
            // outside 1–12 or a blank account stops the call before anything is written, e.g. Year
            // 2051 returns InvalidYear.
            foreach (FI.FRPT.ExtAppGLData g in data)
            {
                if (g.Year < 1900 || g.Year > 2050)
                {
                    result.Result = false;
                    result.ErrorCode = FRPTErrorCode.InvalidYear;
                    return result;
                }
                if (g.Month < 1 || g.Month > 12)
                {
                    result.Result = false;
                    result.ErrorCode = FRPTErrorCode.InvalidMonth;
                    return result;
                }
                // Trimming means an account of only spaces such as "   " counts as blank and is
                // rejected.
                if (string.IsNullOrEmpty(g.Account) || string.Compare(g.Account.Trim(), "") == 0)
                {
                    result.Result = false;
                    result.ErrorCode = FRPTErrorCode.InvalidAccount;
                    return result;
                }
            }

            
            int src = 100;
            try
            {
                // The source lookup happens only after validation, so bad input never reaches the
                // database; any exception here becomes DBAccessError carrying the exception
                // message.
                src = GetExtAppSource(validauthcode);
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ErrorCode = FRPTErrorCode.DBAccessError;
                result.ErrorMessage = ex.Message;
                return result;
            }
            result= this.SetGLData(data, src);

            return result;
        }


        /// <summary>
        /// Opens the data database, writes and calculates the batch, then invalidates cached report
        /// results; Result is true only if the write step threw nothing.
        /// </summary>
        private FI.FRPT.ExtAppResult SetGLData(FI.FRPT.ExtAppGLData[] data, int src)
        {
            FI.FRPT.ExtAppResult result = new FI.FRPT.ExtAppResult();
            try
            {
                using (SqlConnection sqlcon = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                {
                    sqlcon.Open();

                    try
                    {
                        // A failure here returns before the cache-clearing step, so calculation
                        // flags and FICCACHE2 are left as they were.
                        SetGLData(data, src, sqlcon);
                    }
                    catch (Exception ex)
                    {
                        result.Result = false;
                        result.ErrorCode = FRPTErrorCode.DBAccessError;
                        result.ErrorMessage = ex.Message;
                        return result;
                    }

                    //更新计算标志

                    StringBuilder sb = new StringBuilder();
                    // Marks every RPTCALCREC row unusable and empties FICCACHE2 in one batch, so
                    // reports are recalculated against the new GL figures.
                    sb.AppendLine("update RPTCALCREC set CanUsed=0");
				    sb.AppendLine("truncate table FICCACHE2 ");
                    SqlCommand cmd = new SqlCommand(sb.ToString(), sqlcon);
                    try
                    {
                        // Errors from the cache-clearing batch are swallowed, so the call still
                        // reports success once the data itself was written.
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when opening the connection fails, or on any other exception not handled
                // inside.
                result.Result = false;
                result.ErrorCode = FRPTErrorCode.DBAccessError;
                result.ErrorMessage = ex.Message;
                return result;
            }
            result.Result = true;
            return result;

        }
        /// <summary>
        /// Accepts only ASCII letters, digits, underscore and hyphen, e.g. "D-01_a" passes and "D
        /// 01" fails on the space; null or empty counts as valid, so optional ids such as an unset
        /// sub-account pass.
        /// </summary>
        private bool IsValidID(string id)
        {
            if (string.IsNullOrEmpty(id)) { return true; }
            string a = id;
            for (int i = 0; i < a.Length; i++)
            {
                char c = a[i];
                if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9') && c != '_' && c != '-')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stages the entries in a DataTable whose column names match EXTGLDATA, bulk-copies them,
        /// then triggers the calculation for this batch.
        /// </summary>
        private void SetGLData(FI.FRPT.ExtAppGLData[] data, int src, SqlConnection db )
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("PID", typeof(string));
            dt.Columns.Add("SRC", typeof(int));
            dt.Columns.Add("ISBUDGET", typeof(int));
            dt.Columns.Add("YEAR", typeof(int));
            dt.Columns.Add("MONTH", typeof(int));
            dt.Columns.Add("DEPARTMENT", typeof(string));
            dt.Columns.Add("LOCATION", typeof(string));
            dt.Columns.Add("ACCT", typeof(string));
            dt.Columns.Add("SUBACCT", typeof(string));
            dt.Columns.Add("YTD", typeof(decimal));
            dt.Columns.Add("MTD", typeof(decimal));
            dt.Columns.Add("QTD", typeof(decimal));
            // One GUID tags every row of this call, so AfterSetGLData can calculate and delete
            // exactly this batch without touching rows from concurrent calls.
            string pid = System.Guid.NewGuid().ToString();

            foreach (FI.FRPT.ExtAppGLData d in data)
            {
                // Null entries and entries with an invalid department, location, account or
                // sub-account id are dropped silently; the caller still gets success for the rest.
                if (d != null)
                {
                    if (IsValidID(d.Department) && IsValidID(d.Location) && IsValidID(d.Account) && IsValidID(d.SubAccount))
                    {
                        DataRow dr = dt.NewRow();
                        dr["PID"] = pid;
                        dr["SRC"] = src;
                        dr["ISBUDGET"] = d.IsBudget ? 1 : 0;
                        dr["YEAR"] = d.Year;
                        dr["MONTH"] = d.Month;
                        dr["DEPARTMENT"] = d.Department;
                        dr["LOCATION"] = d.Location;
                        dr["ACCT"] = d.Account;
                        dr["SUBACCT"] = d.SubAccount;
                        dr["YTD"] = d.YTD;
                        dr["MTD"] = d.MTD;
                        dr["QTD"] = d.QTD;
                        dt.Rows.Add(dr);
                    }
                }
            }

            // Columns are mapped by identical name, so the DataTable column names must match
            // EXTGLDATA; the timeout is 1000 seconds and rows go to the server in batches of 1000.
            SqlBulkCopy bulkCopy = new SqlBulkCopy(db);
            bulkCopy.DestinationTableName = "EXTGLDATA";

            foreach (DataColumn dc in dt.Columns)
            {
                bulkCopy.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
            }
            bulkCopy.BulkCopyTimeout = 1000;
            bulkCopy.BatchSize = 1000;
            bulkCopy.WriteToServer(dt);

            // The calculation opens its own connection and runs after the bulk copy has completed;
            // any exception it rethrows reaches the caller's inner catch as DBAccessError.
            this.AfterSetGLData(pid);
        }
        
        /// <summary>
        /// Same flow as SetGLData, but each entry carries twelve monthly amounts, so only the year
        /// and account are checked here.
        /// </summary>
        public FI.FRPT.ExtAppResult SetGLDataForYear(string authCode, FI.FRPT.ExtAppGLDataForYear[] data)
        {
            FI.FRPT.ExtAppResult result = new FI.FRPT.ExtAppResult();

            if (data == null)
            {
                return result;
            }
            string validauthcode;
            if (!IsValidAuthCode(authCode, out validauthcode))
            {
                return result;
            }

            foreach (FI.FRPT.ExtAppGLDataForYear g in data)
            {
                if (g.Year < 1900 || g.Year > 2050)
                {
                    result.Result = false;
                    result.ErrorCode = FRPTErrorCode.InvalidYear;
                    return result;
                }

                if (string.IsNullOrEmpty(g.Account) || string.Compare(g.Account.Trim(), "") == 0)
                {
                    result.Result = false;
                    result.ErrorCode = FRPTErrorCode.InvalidAccount;
                    return result;
                }
            }

            // As in SetGLData, a failed source lookup returns DBAccessError before any data is
            // written.
            int src = 100;
            try
            {
                src = GetExtAppSource(validauthcode);
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ErrorCode = FRPTErrorCode.DBAccessError;
                result.ErrorMessage = ex.Message;
                return result;
            }
            result= this.SetGLDataForYear(data, src);

            return result;
        }

        /// <summary>
        /// Same connection, write and cache-clearing sequence as the monthly SetGLData overload.
        /// </summary>
        private FI.FRPT.ExtAppResult SetGLDataForYear(FI.FRPT.ExtAppGLDataForYear[] data, int src)
        {
            FI.FRPT.ExtAppResult result = new FI.FRPT.ExtAppResult();
            try
            {
                using (SqlConnection sqlcon = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                {
                    sqlcon.Open();

                    try
                    {
                        this.SetGLDataForYear(data, src, sqlcon);
                    }
                    catch (Exception ex)
                    {
                        result.Result = false;
                        result.ErrorCode = FRPTErrorCode.DBAccessError;
                        result.ErrorMessage = ex.Message;
                        return result;
                    }

                    //更新计算标志

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("update RPTCALCREC set CanUsed=0");
				    sb.AppendLine("truncate table FICCACHE2 ");
                    SqlCommand cmd = new SqlCommand(sb.ToString(), sqlcon);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ErrorCode = FRPTErrorCode.DBAccessError;
                result.ErrorMessage = ex.Message;
                return result;
            }
            result.Result = true;
            return result;

        }

        /// <summary>
        /// Each valid entry expands into twelve rows, months 1 to 12, with month, quarter and
        /// year-to-date figures derived by Calc; ISBUDGET is taken from LedgerID rather than from a
        /// flag.
        /// </summary>
        private void SetGLDataForYear(FI.FRPT.ExtAppGLDataForYear[] data, int src, SqlConnection db)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("PID", typeof(string));
            dt.Columns.Add("SRC", typeof(int));
            dt.Columns.Add("ISBUDGET", typeof(int));
            dt.Columns.Add("YEAR", typeof(int));
            dt.Columns.Add("MONTH", typeof(int));
            dt.Columns.Add("DEPARTMENT", typeof(string));
            dt.Columns.Add("LOCATION", typeof(string));
            dt.Columns.Add("ACCT", typeof(string));
            dt.Columns.Add("SUBACCT", typeof(string));
            dt.Columns.Add("YTD", typeof(decimal));
            dt.Columns.Add("MTD", typeof(decimal));
            dt.Columns.Add("QTD", typeof(decimal));
            string pid = System.Guid.NewGuid().ToString();
            foreach (FI.FRPT.ExtAppGLDataForYear d in data)
            {
                if (d != null)
                {
                    if (IsValidID(d.Department) && IsValidID(d.Location) && IsValidID(d.Account) && IsValidID(d.SubAccount))
                    {
                        // Fresh arrays for each entry, because Calc fills them by index and also
                        // reads earlier months, so values must not carry over from the previous
                        // entry.
                        decimal[] mamount = new decimal[12];
                        decimal[] qamount = new decimal[12];
                        decimal[] yamount = new decimal[12];
                        this.Calc(d, ref mamount, ref qamount, ref yamount);
                        for (int i = 0; i < 12; i++)
                        {
                            DataRow dr = dt.NewRow();
                            dr["PID"] = pid;
                            dr["SRC"] = src;
                            dr["ISBUDGET"] = d.LedgerID;
                            dr["YEAR"] = d.Year;
                            dr["MONTH"] = (i + 1);
                            dr["DEPARTMENT"] = d.Department;
                            dr["LOCATION"] = d.Location;
                            dr["ACCT"] = d.Account;
                            dr["SUBACCT"] = d.SubAccount;
                            dr["MTD"] = mamount[i];
                            dr["QTD"] = qamount[i];
                            dr["YTD"] = yamount[i];
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }

            SqlBulkCopy bulkCopy = new SqlBulkCopy(db);
            bulkCopy.DestinationTableName = "EXTGLDATA";

            foreach (DataColumn dc in dt.Columns)
            {
                bulkCopy.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
            }
            bulkCopy.BulkCopyTimeout = 1000;
            bulkCopy.BatchSize = 1000;
            bulkCopy.WriteToServer(dt);

            this.AfterSetGLData(pid);
        }

        /// <summary>
        /// Fills the array chosen by IsYTD with Amount1–Amount12 and derives the other two. Non-YTD
        /// example: OpenBalance 100 and monthly 10, 20, 30, 40 give year-to-date 110, 130, 160, 200
        /// and quarter-to-date 10, 30, 60, 40.
        /// </summary>
        private void Calc(FI.FRPT.ExtAppGLDataForYear d, ref decimal[] mamount, ref decimal[] qamount, ref decimal[] yamount)
        {
            decimal[] amount;
            // The raw amounts go into yamount when they are cumulative and into mamount when they
            // are per-month; the arrays are written in place.
            if (d.IsYTD)
            {
                amount = yamount;
            }
            else
            {
                amount = mamount;
            }

            amount[0] = d.Amount1;
            amount[1] = d.Amount2;
            amount[2] = d.Amount3;
            amount[3] = d.Amount4;

            amount[4] = d.Amount5;
            amount[5] = d.Amount6;
            amount[6] = d.Amount7;
            amount[7] = d.Amount8;

            amount[8] = d.Amount9;
            amount[9] = d.Amount10;
            amount[10] = d.Amount11;
            amount[11] = d.Amount12;

            for (int i = 0; i < 12; i++)
            {
                if (d.IsYTD)
                {
                    if (i == 0)
                    {
                        // In YTD mode the first month's movement is the January balance minus the
                        // opening balance, e.g. 110 − 100 = 10; later months subtract the previous
                        // cumulative figure.
                        mamount[i] = yamount[0] - d.OpenBalance;
                    }
                    else
                    {
                        mamount[i] = yamount[i] - yamount[i - 1];
                    }
                }
                else
                {
                    if (i == 0)
                    {
                        // In monthly mode the running total starts from the opening balance, so
                        // year-to-date includes it.
                        yamount[i] = d.OpenBalance + mamount[i];
                    }
                    else
                    {
                        yamount[i] = yamount[i - 1] + mamount[i];
                    }
                }

                // Indices 0, 3, 6 and 9 (months 1, 4, 7, 10) start a new quarter, so the quarter
                // figure resets to that month's movement.
                if (i % 3 == 0)
                {
                    qamount[i] = mamount[i];
                }
                else
                {
                    qamount[i] = qamount[i - 1] + mamount[i];
                }
            }
        }

        /// <summary>
        /// Runs the calculation for one batch id while holding a database mutex, then deletes the
        /// staged batch. On failure it tries to delete the batch, logs and rethrows.
        /// </summary>
        private void AfterSetGLData(object param)
        {
            string pid = (string)param;
            string mutexid = System.Guid.NewGuid().ToString();
            // Each call uses a fresh mutex id, which is later passed to CloseCalcMutex.
            string sqlopenlock = "exec OpenCalcMutex @mutexid,2,30";

            int retry = 3;

            using (SqlConnection sqlcon = new SqlConnection(FRSParam.FrsDataDbConnectionString))
            {
                try
                {
                    sqlcon.Open();
                    SqlCommand cmdopen = new SqlCommand(sqlopenlock);
                    cmdopen.Parameters.Add("@mutexid", SqlDbType.NVarChar).Value = mutexid;
                    // @pid is attached now even though the open-lock statement does not use it,
                    // because the same command object is reused for the calculation and delete
                    // statements below.
                    cmdopen.Parameters.Add("@pid", SqlDbType.NVarChar).Value = pid;
                    cmdopen.CommandTimeout = 300;
                    cmdopen.Connection = sqlcon;
                    // Polls every 100 ms until OpenCalcMutex returns 0; a nonzero result means the
                    // lock was not taken, and there is no limit on the number of attempts.
                    while (System.Convert.ToInt32(cmdopen.ExecuteScalar()) != 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    // The calculation gets three attempts, 100 ms apart; the third failure is
                    // rethrown to the outer catch.
                    while (retry > 0)
                    {
                        try
                        {
                            cmdopen.CommandText = "exec CalcExtAppGLData @pid";
                            cmdopen.ExecuteNonQuery();
                            retry = 0;
                        }
                        catch
                        {
                            retry--;
                            if (retry <= 0) { throw; }
                            System.Threading.Thread.Sleep(100);
                        }
                    }

                    // Removes only this batch's staging rows, after the calculation has consumed
                    // them.
                    cmdopen.CommandText = "delete EXTGLDATA where PID=@pid";
                    cmdopen.ExecuteNonQuery();
                    //允许进行读写操作
                    cmdopen.CommandText = "exec CloseCalcMutex @mutexid";
                    cmdopen.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Cleanup runs only if the connection got open, and errors from it are
                        // ignored so the original exception is the one logged and rethrown.
                        if (sqlcon.State == ConnectionState.Open)
                        {
                            SqlCommand cmdopen = new SqlCommand();
                            cmdopen.Connection = sqlcon;
                            cmdopen.CommandTimeout = 300;
                            cmdopen.CommandText = "delete EXTGLDATA where PID=@pid";
                            cmdopen.Parameters.Add("@pid", SqlDbType.NVarChar).Value = pid;
                            cmdopen.ExecuteNonQuery();
                        }
                    }
                    catch { }


                    RPTPubFun.WriteToLog("Error", "AfterSetGLData", ex.ToString());
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Error code returned when a constant has a blank name.
        /// </summary>
        private const uint ERROR_CONSTNAMEISNOTINVAILD = 0x65030004;
        /// <summary>
        /// Follows the same auth-code and source lookup as SetGLData, then writes each constant
        /// with its per-department and per-location details.
        /// </summary>
        public FI.FRPT.ExtAppResult SetConstData(string authCode, FI.FRPT.ExtAppConstData[] data)
        {
            FI.FRPT.ExtAppResult result = new FI.FRPT.ExtAppResult();

            if (data == null)
            {
                return result;
            }
            string validauthcode;
            if (!IsValidAuthCode(authCode, out validauthcode))
            {
                return result;
            }

            foreach (FI.FRPT.ExtAppConstData dx in data)
            {


                // Whitespace-only names are rejected too, and one bad name stops the call before
                // anything is written.
                if (string.IsNullOrEmpty(dx.Name) || string.Compare(dx.Name.Trim(), "") == 0)
                {
                    result.Result = false;
                    result.ErrorCode = ERROR_CONSTNAMEISNOTINVAILD;
                    return result;
                }
            }

            int src = 100;
            try
            {
                src = GetExtAppSource(validauthcode);
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ErrorCode = FRPTErrorCode.DBAccessError;
                result.ErrorMessage = ex.Message;
                return result;
            }
            result = this.SetConstData(data, src);

            return result;
        }
        
        /// <summary>
        /// All constants are written in one transaction, so a failure on any of them rolls back the
        /// whole call.
        /// </summary>
        private FI.FRPT.ExtAppResult SetConstData(FI.FRPT.ExtAppConstData[] data, int src)
        {
            FI.FRPT.ExtAppResult result = new FI.FRPT.ExtAppResult();
            try
            {
                using (SqlConnection sqlcon = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                {
                    sqlcon.Open();
                    using (SqlTransaction tran = sqlcon.BeginTransaction())
                    {
                        try
                        {
                            foreach (FI.FRPT.ExtAppConstData d in data)
                            {
                                SetConstData(d, src, tran);
                            }
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            result.Result = false;
                            result.ErrorCode = FRPTErrorCode.DBAccessError;
                            result.ErrorMessage = ex.Message;
                            return result;
                        }
                        tran.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                result.Result = false;
                result.ErrorCode = FRPTErrorCode.DBAccessError;
                result.ErrorMessage = ex.Message;
                return result;
            }

            result.Result = true;
            return result;

        }

        /// <summary>
        /// Upserts one constant through SetConstValue, which returns its id, and then replaces all
        /// of its detail rows.
        /// </summary>
        private void SetConstData(FI.FRPT.ExtAppConstData data, int src, SqlTransaction tran)
        {
            SqlCommand cmd = new SqlCommand("exec SetConstValue @src,@constname,@desc,@constvalue,@id output", tran.Connection, tran);
            cmd.Parameters.Add("@src", SqlDbType.Int).Value = src;
            cmd.Parameters.Add("@constname", SqlDbType.NVarChar).Value = data.Name;
            cmd.Parameters.Add("@desc", SqlDbType.NVarChar).Value = data.Description;
            cmd.Parameters.Add("@constvalue", SqlDbType.Decimal).Value = data.ConstValue;
            // The id comes back as nvarchar of size 30; it is the key for the detail rows.
            SqlParameter idpara = cmd.Parameters.Add("@id", SqlDbType.NVarChar);
            idpara.Size = 30;
            idpara.Direction = ParameterDirection.Output;
            cmd.ExecuteNonQuery();
            string id = idpara.Value.ToString();

            // Existing details are deleted first, so the new Detail array fully replaces them; a
            // null Detail leaves the constant with no details.
            SqlCommand cmdDelete = new SqlCommand("delete from ConstDetail where PID=@id", tran.Connection, tran);
            cmdDelete.Parameters.Add("@id", SqlDbType.NVarChar).Value = id;
            cmdDelete.ExecuteNonQuery();
            if (data.Detail != null)
            {
                // OrderID counts only the inserted rows: for details [valid, invalid, valid] the
                // stored orders are 0 and 1.
                int orderid = 0;
                foreach (FI.FRPT.ExtAppConstDataDetail detail in data.Detail)
                {
                    if (this.IsValidID(detail.Department) && this.IsValidID(detail.Location))
                    {
                        SqlCommand cmd2 = new SqlCommand("insert into ConstDetail(PID,DeptID,LocID,Value,OrderID) values(@id,@dept,@loc,@v,@orderid)", tran.Connection, tran);
                        cmd2.Parameters.Add("@id", SqlDbType.NVarChar).Value = id;
                        cmd2.Parameters.Add("@dept", SqlDbType.NVarChar).Value = detail.Department;
                        cmd2.Parameters.Add("@loc", SqlDbType.NVarChar).Value = detail.Location;
                        cmd2.Parameters.Add("@v", SqlDbType.Decimal).Value = detail.ConstValue;
                        cmd2.Parameters.Add("@orderid", SqlDbType.Int).Value = orderid++;
                        cmd2.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// The source lookup only gates access, and its returned value is not used; an invalid code
        /// or a lookup failure yields a fresh ExtNodeDataResult.
        /// </summary>
        public FI.FRPT.ExtNodeDataResult GetDepartments(string authCode)
        {
            string validauthcode;
            if (!IsValidAuthCode(authCode, out validauthcode))
            {
                return new FI.FRPT.ExtNodeDataResult();
            }
            try
            {
                GetExtAppSource(validauthcode);
            }
            catch
            {
                return new FI.FRPT.ExtNodeDataResult();
            }
            string sql = "SELECT [ID],[Description],[PID] FROM [Department] ORDER BY [OrderID]";
            
            return GetExtNodeDataBySql(sql);
        }

        public FI.FRPT.ExtNodeDataResult GetLocations(string authCode)
        {
            string validauthcode;
            if (!IsValidAuthCode(authCode, out validauthcode))
            {
                return new FI.FRPT.ExtNodeDataResult();
            }
            try
            {
                GetExtAppSource(validauthcode);
            }
            catch
            {
                return new FI.FRPT.ExtNodeDataResult();
            }
            string sql = "SELECT [ID],[Description],[PID] FROM [Location] ORDER BY [OrderID]";
           
            return GetExtNodeDataBySql(sql);
        }

        /// <summary>
        /// Runs the given query on the main FRS database and turns each row's ID, Description and
        /// PID into a node; the query must return those three columns.
        /// </summary>
        private FI.FRPT.ExtNodeDataResult GetExtNodeDataBySql(string sql)
        {
            FI.FRPT.ExtNodeDataResult result = new FI.FRPT.ExtNodeDataResult();
            List<FI.FRPT.ExtNodeData> arrNode = new List<FI.FRPT.ExtNodeData>();
            try
            {
                using (SqlConnection sqlcon = new SqlConnection(FRSParam.FrsDbConnectionString))
                {
                    sqlcon.Open();
                    SqlCommand cmd1 = new SqlCommand(sql, sqlcon);
                    using (SqlDataReader sr1 = cmd1.ExecuteReader())
                    {
                        while (sr1.Read())
                        {
                            FI.FRPT.ExtNodeData d = new FI.FRPT.ExtNodeData();
                            d.ID = sr1["ID"].ToString();
                            d.Name = sr1["Description"].ToString();
                            d.PID = sr1["PID"].ToString();
                            arrNode.Add(d);
                        }
                        sr1.Close();
                    }
                    sqlcon.Close();

                    result.Result = true;
                }

            }
            catch (Exception ex)
            {
                result.ErrorCode = FRPTErrorCode.DBAccessError;
                result.ErrorMessage = ex.Message;
                result.Result = false;
            }
            // Nodes is set even when an error occurred, holding whatever rows were read before the
            // failure.
            result.Nodes = arrNode.ToArray();
            return result;
        }
        
        /// <summary>
        /// Returns the configured period offset; the auth code is not consulted.
        /// </summary>
        public int GetFiscalPeriodOffset(string authCode)
        {
            return FRSParam.FrsPeriodOffset;
        }
    }

}
