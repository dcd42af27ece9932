/*
 * Converts budgets to and from a delimited text form, and packs them into encrypted, compressed
 * binary packages for export and import. On export, GetBudgetBinaryReportPackage has
 * BudgetToPackageHelper load each requested budget on its own thread and turn it into text through
 * LoadBudgetString and BudgetToString. The package is then binary-serialized, compressed and
 * encrypted. Import runs the same steps in reverse, with FRPTPackageBinder limiting which types
 * may be built, then parses the selected budgets with ConvertToBudget and saves them through
 * BudgetManager. Each writer and its parser share a fixed field order by index, so any change to
 * one must be mirrored in the other.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Contracts;
using FI.FIC.FrsCalculator;

namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// Holds no state; every member is static, so export and import calls can run side by side.
    /// </summary>
    public class BudgetConvertor
    {
        /// <summary>
        /// Returns "" when info is null or when anything throws, so a caller cannot tell a missing
        /// budget from a failed conversion. The lock flag is applied to the passed info object
        /// itself before it is serialized.
        /// </summary>
        public static string LoadBudgetString(CExportReportParameter exportParameter, BudgetInfo info)
        {
            try
            {
                if (info == null)
                {
                    RPTPubFun.WriteToLog("Warning", "BudgetConvertor.LoadBudgetString", "could not get budget(" + exportParameter.ReportIID + "), return is null");
                    return "";
                }
                // CancelAll clears the lock, and OneAll sets it and stores the encrypted password.
                // Any other flag keeps the budget's current Locked and LockPassword.
                // ConvertToBudget decrypts field 10 whenever it is not empty, so the written
                // password must be in encrypted form.
                switch (exportParameter.ELockFlag)
                {
                    case EExportLockFlag.CancelAll:
                        info.Locked = 0;
                        break;
                    case EExportLockFlag.OneAll:
                        info.Locked = 1;
                        info.LockPassword = FRPTSecurity.EncryptReportLockPassword(exportParameter.PwdForOneAllLock);
                        break;
                }
                return BudgetToString("", info);
            }
            catch (Exception) { return ""; }
        }
        /// <summary>
        /// Writes 13 top-level fields joined by the character with code 200, with no trailing
        /// separator, in the order ConvertToBudget reads as indexes 0 to 12. A budget with no
        /// columns or cells writes empty fields 7 and 8, and these parse back to empty lists. Text
        /// that itself holds a code-200 character would shift every later index.
        /// </summary>
        public static string BudgetToString(string lgId, BudgetInfo rpt)
        {
            char rowpar = Convert.ToChar(200);
            StringBuilder sb = new StringBuilder();
            sb.Append(rpt.IID.ToString() + rowpar);
            sb.Append(rpt.BudgetName + rowpar);
            sb.Append(rpt.LedgerID + rowpar);
            sb.Append(rpt.BudgetVersion.ToString() + rowpar);
            sb.Append(rpt.ActualGL + rowpar);
            sb.Append(rpt.ForecastGL + rowpar);
            sb.Append(rpt.UseABS.ToString() + rowpar);
            sb.Append(BudgetColumnsToString(rpt.Columns) + rowpar);
            sb.Append(BudgetCellsToString(rpt.Cells) + rowpar);
            sb.Append(rpt.Locked.ToString() + rowpar);
            sb.Append(rpt.LockPassword + rowpar);
            sb.Append(rpt.FixedColumns.ToString() + rowpar);
            sb.Append(rpt.FixedRows.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Each cell becomes 20 fields joined by code 170, and cells are joined by code 171.
        /// Columns use the same pair, which is safe because columns and cells sit in separate
        /// top-level fields. Enums are written as their int values, and the order matches
        /// SetBudgetCells indexes 0 to 19.
        /// </summary>
        private static string BudgetCellsToString(List<BudgetCell> ls)
        {
            string str = "";
            char rowpar = Convert.ToChar(171);
            char colpar = Convert.ToChar(170);
            StringBuilder sb = new StringBuilder();
            foreach (BudgetCell re in ls)
            {
                str = re.OrderIndex.ToString();
                str += colpar + re.IID.ToString();
                str += colpar + ((int)re.CellType).ToString();
                str += colpar + re.IsNegative.ToString();
                str += colpar + ((int)re.UnderLine).ToString();
                str += colpar + re.Bold.ToString();
                str += colpar + re.Visible.ToString();
                str += colpar + re.ShowMoneySymbol.ToString();
                str += colpar + re.Description;
                str += colpar + re.Indent.ToString();
                str += colpar + re.Formula;
                // Account filters use their own separators, 181 and 180, so they do not split this
                // cell's code-170 fields. An empty list writes "", which SetAccountFilters skips.
                str += colpar + AccountFiltersToString(re.Accounts);
                str += colpar + re.DepartmentFilter;
                str += colpar + re.BranchFilter;
                str += colpar + re.Ratio;
                str += colpar + re.Level.ToString();
                str += colpar + re.EnterText;
                str += colpar + re.FixedFilter;
                str += colpar + ((int)re.DisplayFormat).ToString();
                // Languages are written as Base64, which holds no separator characters, so the
                // nested language text cannot break this level.
                str += colpar + BudgetCellResToString(re.Languages);

                // A separator goes only between rows. Example: three cells give "a" + 171 + "b" +
                // 171 + "c", and an empty list gives "".
                if (sb.Length == 0)
                {
                    sb.Append(str);
                }
                else
                {
                    sb.Append(rowpar);
                    sb.Append(str);
                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins code, description and enter text with code 190, and entries with code 191. The
        /// whole is then encoded as UTF-16 (Encoding.Unicode) and Base64. A null or empty list
        /// returns "", which GetBudgetCellRes turns back into null rather than an empty list.
        /// </summary>
        public static string BudgetCellResToString(List<BudgetCellLanguage> cells)
        {
            string str = "";
            StringBuilder sb = new StringBuilder();
            char rowpar = Convert.ToChar(191);
            char colpar = Convert.ToChar(190);
            if (cells != null && cells.Count > 0)
            {
                foreach (BudgetCellLanguage cell in cells)
                {
                    str = cell.LanguageCode;
                    str += colpar + cell.Description;
                    str += colpar + cell.EnterText;
                    if (sb.Length > 0)
                    {
                        sb.Append(rowpar);
                    }
                    sb.Append(str);
                }
            }
            str = sb.ToString();
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            else
            {
                // Base64 output uses only ASCII letters, digits, '+', '/' and '=', so none of the
                // separator characters above can appear in it.
                return Convert.ToBase64String(Encoding.Unicode.GetBytes(str));
            }

        }
        /// <summary>
        /// Four fields per account, in the order Account, SubAccount, Percentages, FullAccount.
        /// SetAccountFilters reads them back as indexes 0 to 3.
        /// </summary>
        private static string AccountFiltersToString(List<BudgetAccount> ls)
        {
            string str = "";
            char rowpar = Convert.ToChar(181);
            char colpar = Convert.ToChar(180);
            StringBuilder sb = new StringBuilder();
            foreach (BudgetAccount re in ls)
            {
                str = re.Account + colpar + re.SubAccount + colpar + re.Percentages + colpar + re.FullAccount;
                if (sb.Length == 0)
                {
                    sb.Append(str);
                }
                else
                {
                    sb.Append(rowpar);
                    sb.Append(str);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Each column becomes 17 fields, read back by SetBudgetColumns as indexes 0 to 16. It uses
        /// the same 171/170 separators as cells.
        /// </summary>
        private static string BudgetColumnsToString(List<BudgetColumn> ls)
        {
            string str = "";
            StringBuilder sb = new StringBuilder();
            char rowpar = Convert.ToChar(171);
            char colpar = Convert.ToChar(170);

            foreach (BudgetColumn col in ls)
            {
                str = col.OrderIndex.ToString();
                str += colpar + col.IID.ToString();
                str += colpar + col.Title1;
                str += colpar + col.Title2;
                str += colpar + col.Title3;
                str += colpar + col.LedgerID;
                str += colpar + col.BaseMonth.ToString();
                str += colpar + ((int)col.ColumnType).ToString();
                str += colpar + col.Width.ToString();
                str += colpar + col.Formula;
                str += colpar + col.DepartmentFilter;
                str += colpar + col.BranchFilter;
                str += colpar + col.Visible.ToString();
                str += colpar + ((int)col.DisplayFormat).ToString();
                str += colpar + col.Digits.ToString();
                str += colpar + col.IsActual.ToString();
                // Column languages are Base64 encoded too, so their titles cannot hold a raw
                // code-170 or 171 character.
                str += colpar + BudgetColResToString(col.Languages);
                if (sb.Length == 0)
                {
                    sb.Append(str);
                }
                else
                {
                    sb.Append(rowpar);
                    sb.Append(str);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same scheme as BudgetCellResToString, but with six fields per entry: code, Title,
        /// Title1, Title2, Title3 and Description. GetBudgetColRes reads them in that order.
        /// </summary>
        public static string BudgetColResToString(List<BudgetColumnLanguage> cols)
        {
            string str = "";
            StringBuilder sb = new StringBuilder();
            char rowpar = Convert.ToChar(191);
            char colpar = Convert.ToChar(190);
            if (cols != null && cols.Count > 0)
            {
                foreach (BudgetColumnLanguage col in cols)
                {
                    str = col.LanguageCode;
                    str += colpar + col.Title;
                    str += colpar + col.Title1;
                    str += colpar + col.Title2;
                    str += colpar + col.Title3;
                    str += colpar + col.Description;
                    if (sb.Length > 0)
                    {
                        sb.Append(rowpar);
                    }
                    sb.Append(str);
                }
            }
            str = sb.ToString();
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            else
            {
                return Convert.ToBase64String(Encoding.Unicode.GetBytes(str));
            }

        }

        #region export budgets
        /// <summary>
        /// Steps run in the order serialize, compress, encrypt. GetFRPTPackage and
        /// ConvertFRPTBinaryPackage undo them as decrypt, decompress, deserialize. Budgets that
        /// cannot be found, or that fail to load, are left out without error. Reports are added as
        /// worker threads finish, so their order may differ from rptinnerids.
        /// </summary>
        public static byte[] GetBudgetBinaryReportPackage(CExportReportParameter exportParameter, System.Guid[] rptinnerids)
        {
            BudgetToPackageHelper helper = new BudgetToPackageHelper();
            // The password, version and UTC creation time are stamped after loading, on the
            // package returned by the helper.
            VALRITRA.FRPT.FRPTPackage package = helper.LoadPackage(rptinnerids, exportParameter);
            package.Password = exportParameter.PwdForUnpackage;
            package.Version = FRSParam.Version;
            package.CreateDate = DateTime.Now.ToUniversalTime();
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, package);
                ms.Position = 0;
                return FRPTSecurity.EncryptPackage(CompressionHelper.Compress(ms.ToArray()));
            }
        }
        #endregion

        #region import budget
        /// <summary>
        /// Reads the cached upload by guid. A missing or empty cache gives a fixed English message.
        /// Any failure to decrypt, decompress or deserialize, including a type refused by the
        /// binder, is logged and returns the localized IMPKG008 text. This overload does not check
        /// the package password; ImportBudgets uses it.
        /// </summary>
        public static VALRITRA.FRPT.FRPTPackage GetFRPTPackage(Guid guid, string lgid, out string errMsg)
        {
            byte[] buffer = ReportConvertor.GetFRPTBinaryCache(guid);
            if (buffer == null || buffer.Length == 0)
            {
                errMsg = "Cannot find the FRPT package.";
                return null;
            }
            errMsg = "";
            try
            {
                byte[] bytesUnpackage = CompressionHelper.Decompress(FRPTSecurity.DecryptPackage(buffer));
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(bytesUnpackage, 0, bytesUnpackage.Length);
                    ms.Position = 0;
                    // The binder is set before Deserialize, so a type outside FRPTPackageBinder's
                    // list throws, and that lands in the catch below.
                    BinaryFormatter b = new BinaryFormatter { Binder = new FRPTPackageBinder() };
                    return (VALRITRA.FRPT.FRPTPackage)b.Deserialize(ms);
                }
            }
            catch (Exception e)
            {
                RPTPubFun.WriteToLog("Error", "BudgetConvertor.GetFRPTPackage", e.ToString());
                errMsg = FRPTLanguage.GetResource(lgid, "IMPKG008");
                return null;
            }
        }

        /// <summary>
        /// Same cache lookup as the overload above, but hands the bytes to
        /// ConvertFRPTBinaryPackage, which also checks the password.
        /// </summary>
        public static VALRITRA.FRPT.FRPTPackage GetFRPTPackage(Guid guid, string password, string lgid, out string errMsg)
        {
            byte[] buffer = ReportConvertor.GetFRPTBinaryCache(guid);
            if (buffer == null || buffer.Length == 0)
            {
                errMsg = "Cannot find the FRPT package.";
                return null;
            }
            return ConvertFRPTBinaryPackage(password, buffer, lgid, out errMsg);
        }

        /// <summary>
        /// Works directly on bytes, so callers that have the file in memory can skip the cache. A
        /// password mismatch returns null with the IMPKG017 text. The comparison is case-sensitive,
        /// and a null password matches a null package password.
        /// </summary>
        public static VALRITRA.FRPT.FRPTPackage ConvertFRPTBinaryPackage(string password, byte[] buffer, string lgid, out string errMsg)
        {
            errMsg = "";
            try
            {
                byte[] bytesUnpackage = CompressionHelper.Decompress(FRPTSecurity.DecryptPackage(buffer));
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(bytesUnpackage, 0, bytesUnpackage.Length);
                    ms.Position = 0;
                    BinaryFormatter b = new BinaryFormatter { Binder = new FRPTPackageBinder() };
                    VALRITRA.FRPT.FRPTPackage package = (VALRITRA.FRPT.FRPTPackage)b.Deserialize(ms);
                    if (string.Compare(password, package.Password, false) != 0)
                    {
                        errMsg = FRPTLanguage.GetResource(lgid, "IMPKG017");
                        return null;
                    }
                    return package;
                }
            }
            catch (Exception e)
            {
                RPTPubFun.WriteToLog("Error", "BudgetConvertor.ConvertFRPTBinaryPackage", e.ToString());
                errMsg = FRPTLanguage.GetResource(lgid, "IMPKG008");
                return null;
            }
        }

        /// <summary>
        /// Throws when nothing is selected or the package cannot be read. Only package reports
        /// whose InnerID appears in budgetList are parsed. Selected ids that are absent from the
        /// package are ignored. A parse error in ConvertToBudget throws before any budget is saved.
        /// The cache is deleted only after ImportBudgetList returns, so if it throws, the upload
        /// stays cached.
        /// </summary>
        public static void ImportBudgets(Guid cacheId, string lgid, List<KeyValuePair<Guid, bool>> budgetList)
        {
            if (budgetList == null || budgetList.Count == 0)
            {
                throw new Exception("budgets will be imported is empty.");
            }
            string errMsg;
            VALRITRA.FRPT.FRPTPackage package = GetFRPTPackage(cacheId, lgid, out errMsg);
            if (package == null)
            {
                throw new Exception(errMsg);
            }

            List<KeyValuePair<BudgetInfo, bool>> list = new List<KeyValuePair<BudgetInfo, bool>>();
            foreach (VALRITRA.FRPT.FRPTReportPackageValue val in package.Reports)
            {
                foreach (KeyValuePair<Guid, bool> pair in budgetList)
                {
                    // The break keeps only the first matching pair when the same id is listed more
                    // than once.
                    if (pair.Key == val.InnerID)
                    {
                        BudgetInfo budget = ConvertToBudget(val.DataString);
                        list.Add(new KeyValuePair<BudgetInfo, bool>(budget, pair.Value));
                        break;
                    }
                }
            }
            ImportBudgetList(list);
            ReportConvertor.DeleteFRPTBinaryPackageCache(cacheId);
        }

        /// <summary>
        /// Each save has its own try, so one failing budget is logged and the rest are still saved.
        /// Only failures outside a single save reach the outer catch. There they are logged and
        /// rethrown as a plain Exception carrying just the message.
        /// </summary>
        private static void ImportBudgetList(List<KeyValuePair<BudgetInfo, bool>> budgetList)
        {
            if (budgetList == null || budgetList.Count == 0)
            {
                return;
            }
            try
            {
                BudgetManager bm = new BudgetManager();
                foreach (KeyValuePair<BudgetInfo, bool> val in budgetList)
                {
                    BudgetInfo budget = val.Key;
                    budget.Locked = val.Key.Locked;
                    budget.LockPassword = val.Key.LockPassword;
                    try
                    {
                        bm.SaveBudget(budget);
                    }
                    catch (Exception e)
                    {
                        RPTPubFun.WriteToLog("Error", "BudgetConvertor.ImportBudgetList(reportList).SaveBudget", e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                RPTPubFun.WriteToLog("Error", "BudgetConvertor.ImportBudgetList(reportList)", e.Message);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Needs at least 13 fields, or an IndexOutOfRangeException is thrown, and field 0 must be
        /// a valid Guid. Top-level numbers use Convert.ToInt32, so a non-numeric value throws here.
        /// Nested values go through StringToInt instead and fall back to 0.
        /// </summary>
        public static BudgetInfo ConvertToBudget(string datastring)
        {
            char rowpar = Convert.ToChar(200);
            string[] vals = datastring.Split(rowpar);
            BudgetInfo re = new BudgetInfo()
            {
                IID = new Guid(vals[0]),
                BudgetName = vals[1],
                LedgerID = vals[2],
                BudgetVersion = Convert.ToInt32(vals[3]),
                ActualGL = vals[4],
                ForecastGL = vals[5],
                UseABS = Convert.ToInt32(vals[6])
            };
            SetBudgetColumns(re, vals[7]);
            SetBudgetCells(re, vals[8]);
            re.Locked = Convert.ToInt32(vals[9]);
            // The stored string carries the encrypted password, which is decrypted here. An empty
            // field stays "" without calling the decryptor.
            re.LockPassword = string.IsNullOrEmpty(vals[10]) ? "" : FRPTSecurity.DecryptReportLockPassword(vals[10]);
            re.FixedColumns = Convert.ToInt32(vals[11]);
            re.FixedRows = Convert.ToInt32(vals[12]);
            return re;
        }
        /// <summary>
        /// Clears Cells first, so parsing into a reused object does not add duplicates. Cell IIDs
        /// come from the string, and BudgetIID is copied from the parent. Every row must have at
        /// least 20 fields.
        /// </summary>
        private static void SetBudgetCells(BudgetInfo rpt, string rowstr)
        {
            rpt.Cells.Clear();
            if (string.IsNullOrEmpty(rowstr))
                return;

            char rowpar = Convert.ToChar(171);
            char colpar = Convert.ToChar(170);
            string[] row = rowstr.Split(rowpar);
            for (int i = 0; i < row.Length; i++)
            {
                BudgetCell re = new BudgetCell();
                string[] vals = row[i].Split(colpar);
                re.OrderIndex = StringToInt(vals[0]);
                re.BudgetIID = rpt.IID;
                // IID is set before SetAccountFilters and GetBudgetCellRes, because both copy
                // re.IID into the child records.
                re.IID = new Guid(vals[1]);
                re.CellType = (BudgetCellType)StringToInt(vals[2]);
                re.IsNegative = StringToInt(vals[3]);
                re.UnderLine = (UnderlineType)StringToInt(vals[4]);
                re.Bold = StringToInt(vals[5]);
                re.Visible = StringToInt(vals[6]);
                re.ShowMoneySymbol = StringToInt(vals[7]);
                re.Description = vals[8];
                re.Indent = StringToInt(vals[9]);
                // Formula and Ratio are trimmed; the other text fields are kept exactly as stored.
                re.Formula = vals[10].Trim();
                // Appends to re.Accounts, so that list must already exist on a new BudgetCell.
                SetAccountFilters(re, vals[11], rpt.IID);
                re.DepartmentFilter = vals[12];
                re.BranchFilter = vals[13];
                re.Ratio = vals[14].Trim();
                re.Level = StringToInt(vals[15]);
                re.EnterText = vals[16];
                re.FixedFilter = vals[17];
                re.DisplayFormat = (DigitalFormat)StringToInt(vals[18]);
                re.Languages = GetBudgetCellRes(vals[19], re.IID, rpt.IID);
                rpt.Cells.Add(re);
            }
        }

        /// <summary>
        /// An empty field returns null rather than an empty list, mirroring the writer's "" for a
        /// null or empty list. Each decoded row needs at least three fields. Every row gets a fresh
        /// Guid, so a re-imported language entry never keeps its earlier IID.
        /// </summary>
        private static List<BudgetCellLanguage> GetBudgetCellRes(string resstr, Guid cellIID, Guid budgetIID)
        {
            if (string.IsNullOrEmpty(resstr))
            {
                return null;
            }
            else
            {
                resstr = Encoding.Unicode.GetString(Convert.FromBase64String(resstr));
            }
            char rowpar = Convert.ToChar(191);
            char colpar = Convert.ToChar(190);
            string[] rows = resstr.Split(rowpar);
            List<BudgetCellLanguage> re = new List<BudgetCellLanguage>();
            foreach (string str in rows)
            {
                string[] vals = str.Split(colpar);
                BudgetCellLanguage col = new BudgetCellLanguage();
                col.IID = Guid.NewGuid();
                col.BudgetCellIID = cellIID;
                col.BudgetIID = budgetIID;
                col.LanguageCode = vals[0];
                col.Description = vals[1];
                col.EnterText = vals[2];
                re.Add(col);
            }
            return re;
        }
        /// <summary>
        /// Appends to the cell's list without clearing it, and adds nothing for an empty string.
        /// Each account row gets a new IID and is linked to the given cell and budget.
        /// </summary>
        private static void SetAccountFilters(BudgetCell re, string datastring, Guid budgetIID)
        {
            if (string.IsNullOrEmpty(datastring))
                return;
            char rowpar = Convert.ToChar(181);
            char colpar = Convert.ToChar(180);
            string[] rows = datastring.Split(rowpar);
            foreach (string r in rows)
            {
                string[] vals = r.Split(colpar);
                BudgetAccount col = new BudgetAccount();
                col.IID = Guid.NewGuid();
                col.BudgetCellIID = re.IID;
                col.BudgetIID = budgetIID;
                col.Account = vals[0];
                col.SubAccount = vals[1];
                col.Percentages = vals[2];
                col.FullAccount = vals[3];
                re.Accounts.Add(col);
            }
        }
        /// <summary>
        /// Any conversion failure becomes 0. For example, "12" gives 12, while "abc", "" and
        /// "99999999999" (which overflows) all give 0. So a damaged nested field turns silently
        /// into 0 instead of stopping the import.
        /// </summary>
        private static int StringToInt(string s)
        {
            try
            {
                return Convert.ToInt32(s);
            }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// Clears Columns first. Each row needs at least 17 fields, and the column IID from field 1
        /// is set before GetBudgetColRes links languages to it.
        /// </summary>
        private static void SetBudgetColumns(BudgetInfo rpt, string colstr)
        {
            rpt.Columns.Clear();
            if (string.IsNullOrEmpty(colstr))
                return;
            char rowpar = Convert.ToChar(171);
            char colpar = Convert.ToChar(170);
            string[] cols = colstr.Split(rowpar);
            for (int i = 0; i < cols.Length; i++)
            {
                BudgetColumn col = new BudgetColumn();
                string[] vals = cols[i].Split(colpar);
                col.OrderIndex = StringToInt(vals[0]);
                col.IID = new Guid(vals[1]);
                col.BudgetIID = rpt.IID;
                col.Title1 = vals[2];
                col.Title2 = vals[3];
                col.Title3 = vals[4];
                col.LedgerID = vals[5];
                col.BaseMonth = StringToInt(vals[6]);
                col.ColumnType = (BudgetColumnType)StringToInt(vals[7]);
                col.Width = StringToInt(vals[8]);
                col.Formula = vals[9];
                col.DepartmentFilter = vals[10];
                col.BranchFilter = vals[11];
                col.Visible = StringToInt(vals[12]);
                col.DisplayFormat = (DigitalFormat)StringToInt(vals[13]);
                col.Digits = StringToInt(vals[14]);
                col.IsActual = StringToInt(vals[15]);
                col.Languages = GetBudgetColRes(vals[16], col.IID, rpt.IID);
                rpt.Columns.Add(col);
            }
        }

        /// <summary>
        /// Mirrors GetBudgetCellRes, but each decoded row needs six fields. It links each entry to
        /// the given column and budget.
        /// </summary>
        private static List<BudgetColumnLanguage> GetBudgetColRes(string resstr, Guid columnIID, Guid budgetIID)
        {
            if (string.IsNullOrEmpty(resstr))
            {
                return null;
            }
            else
            {
                resstr = Encoding.Unicode.GetString(Convert.FromBase64String(resstr));
            }
            char rowpar = Convert.ToChar(191);
            char colpar = Convert.ToChar(190);
            string[] rows = resstr.Split(rowpar);
            List<BudgetColumnLanguage> re = new List<BudgetColumnLanguage>();
            foreach (string str in rows)
            {
                string[] vals = str.Split(colpar);
                BudgetColumnLanguage col = new BudgetColumnLanguage();
                col.BudgetColumnIID = columnIID;
                col.BudgetIID = budgetIID;
                col.LanguageCode = vals[0];
                col.Title = vals[1];
                col.Title1 = vals[2];
                col.Title2 = vals[3];
                col.Title3 = vals[4];
                col.Description = vals[5];
                re.Add(col);
            }
            return re;
        }
        #endregion

    }

    /// <summary>
    /// Used once per export. LoadPackage starts one thread per id, and a semaphore sized to the
    /// processor count limits how many load at once. ThreadCount counts unfinished workers, and
    /// LoadPackage polls it until it reaches zero. Package is shared by all workers and is changed
    /// only under _SycObj.
    /// </summary>
    class BudgetToPackageHelper
    {
        /// <summary>
        /// Collects the report values built by the worker threads during one LoadPackage call.
        /// </summary>
        private VALRITRA.FRPT.FRPTPackage Package;
        /// <summary>
        /// Raised before each thread starts and lowered when it ends, both with Interlocked, so
        /// concurrent updates are not lost.
        /// </summary>
        private int ThreadCount = 0;
        /// <summary>
        /// Limits concurrent budget loads to the processor count. It is created and closed inside
        /// each LoadPackage call.
        /// </summary>
        private Semaphore ThreadPool;
        /// <summary>
        /// Lock that serializes adds to Package.Reports, since workers finish at the same time.
        /// </summary>
        private object _SycObj = new object();

        public VALRITRA.FRPT.FRPTPackage LoadPackage(Guid[] rptids, CExportReportParameter exportParameter)
        {
            ThreadCount = 0;
            int cpu_ws = Environment.ProcessorCount;
            ThreadPool = new Semaphore(cpu_ws, cpu_ws);
            this.Package = new VALRITRA.FRPT.FRPTPackage();
            CExportReportParameter cloneParameter = null;
            foreach (Guid id in rptids)
            {
                // Each thread gets its own copy, because the loop sets a different ReportIID on
                // every iteration. A shared object would let later iterations overwrite the id an
                // earlier thread has not read yet.
                cloneParameter = exportParameter.Copy();
                cloneParameter.ReportIID = id;

                // Counting up before Start means the wait loop below can never see zero while a
                // started worker has yet to run.
                Interlocked.Increment(ref ThreadCount);
                System.Threading.Thread t = new System.Threading.Thread(new ParameterizedThreadStart(DoGetBudgetPackage));
                t.Start(cloneParameter);
            }

            // Polls every 30 ms, so the export returns no sooner than the slowest budget load.
            while (ThreadCount > 0)
            {
                System.Threading.Thread.Sleep(30);
            }

            // Closed only after every worker has called Release, because each one releases before
            // it decrements ThreadCount.
            ThreadPool.Close();
            ThreadPool = null;

            return this.Package;
        }

        /// <summary>
        /// Waits for a free slot, builds the value and adds it under the lock. Every exception is
        /// swallowed, so a failing budget is simply left out of the package. Release comes before
        /// the decrement, so LoadPackage cannot close the semaphore while a worker still holds a
        /// slot.
        /// </summary>
        private void DoGetBudgetPackage(Object obj)
        {
            CExportReportParameter exportParameter = obj as CExportReportParameter;

            this.ThreadPool.WaitOne();

            try
            {
                VALRITRA.FRPT.FRPTReportPackageValue rpkg = this.GetBudgetPackage(exportParameter);

                if (rpkg != null)
                {
                    lock (this._SycObj)
                    {
                        this.Package.Reports.Add(rpkg);
                    }
                }

            }
            catch (Exception) { }

            this.ThreadPool.Release();
            Interlocked.Decrement(ref ThreadCount);
        }

        /// <summary>
        /// Returns null when the budget is not found. The report name is built as name plus "
        /// Version " plus number, so budget "Plan" version 3 becomes "Plan Version 3". ReportType
        /// is set to 0, and one empty entry is added to Reserved.
        /// </summary>
        private VALRITRA.FRPT.FRPTReportPackageValue GetBudgetPackage(CExportReportParameter exportParameter)
        {
            BudgetManager bm = new BudgetManager();
            BudgetInfo rpt = bm.GetBudgetByIID(exportParameter.ReportIID.ToString());
            if (rpt != null)
            {
                VALRITRA.FRPT.FRPTReportPackageValue rptPackageValue = new VALRITRA.FRPT.FRPTReportPackageValue()
                {
                    InnerID = rpt.IID
                };
                rptPackageValue.ReportName = rpt.BudgetName + " Version " + rpt.BudgetVersion.ToString();
                rptPackageValue.ReportType = 0;
                // LoadBudgetString applies the lock flag and returns "" on failure, so a package
                // value can carry an empty DataString.
                rptPackageValue.DataString = BudgetConvertor.LoadBudgetString(exportParameter, rpt);
                rptPackageValue.GroupName = rpt.BudgetName;
                rptPackageValue.Reserved.Add("");
                rpt = null;
                return rptPackageValue;
            }
            return null;
        }
    }

    /// <summary>
    /// A package holds only these types (GetBudgetBinaryReportPackage and
    /// ReportConvertor.GetFRPTBinaryReportPackage serialize an FRPTPackage), so an uploaded file
    /// naming any other type is refused before the formatter builds it.
    /// </summary>
    class FRPTPackageBinder : SerializationBinder
    {
        /// <summary>
        /// A type is allowed only on an exact match with this list. The generic list types are
        /// needed because the package's collections are serialized along with it.
        /// </summary>
        private static readonly Type[] PackageTypes = { typeof(VALRITRA.FRPT.FRPTPackage), typeof(VALRITRA.FRPT.FRPTReportPackageValue),
            typeof(List<VALRITRA.FRPT.FRPTReportPackageValue>), typeof(List<string>), typeof(Guid) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // A type that does not resolve gives null. Null is not in the list, so IndexOf returns
            // -1 and the type is refused.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (Array.IndexOf(PackageTypes, type) < 0)
            {
                throw new SerializationException("A package does not hold the type " + typeName);
            }
            return type;
        }
    }
}
