using FI.FIC.Contracts.DataObjects.BaseObject;
using Zenlanix;
using Zenlanix.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// Static data access for functional groups, which are rows of the Category table.
    /// </summary>
    public class FunctionalGroupsManager : ManagerBase
    {
        /// <summary>
        /// Items of a deleted category move to this category, and this category itself can never be
        /// deleted.
        /// </summary>
        private const string DefaultCategoryID = "96394553-7178-4794-a807-f7a8f24ef50a";
        /// <summary>
        /// get functionalGroup List
        /// </summary>
        public static List<Category> GetFunctionalGroups()
        {
            List<Category> list = new List<Category>();
            string sql = "select * from Category order by CategoryName";
            DataTable dt = FICDbAccess.GetDataTableBySQL(sql);
            // Also tolerates a null result, so the method always returns a list.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(new Category
                    {
                        IID = FIDbAccess.GetFieldString(row["IID"]),
                        CategoryName = FIDbAccess.GetFieldString(row["CategoryName"]),
                        Description = FIDbAccess.GetFieldString(row["Description"])
                    });
                }
            }
            return list;
        }


        /// <summary>
        /// Looks up one category by IID and throws when none matches; if several rows match, the
        /// first one wins.
        /// </summary>
        public static Category GetFunctionalGroup(string CategoryIID)
        {
            List<Category> list = new List<Category>();
            string sql = "select * from Category where IID={0}";
            DataTable dt = FICDbAccess.GetDataTableBySQL(sql, CategoryIID);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    var Category = new Category
                    {
                        IID = FIDbAccess.GetFieldString(row["IID"]),
                        CategoryName = FIDbAccess.GetFieldString(row["CategoryName"]),
                        Description = FIDbAccess.GetFieldString(row["Description"])
                    };
                    list.Add(Category);
                }
            }
            if (list == null || list.Count <= 0)
            {
                throw new Exception("There is no FunctionalGroup with IID: " + CategoryIID);
            }
            return list[0];
        }

        /// <summary>
        /// save or update functionalGroup
        /// </summary>
        public static void SaveFunctionalGroup(string categoryIID, string FunctionalGroupName, string description)
        {
            // A null name throws here. The trimmed name is what the duplicate check sees.
            FunctionalGroupName = FunctionalGroupName.Trim();
            if (string.IsNullOrEmpty(categoryIID))
            {
                categoryIID = Guid.NewGuid().ToString();
                string sql = "select * from Category where CategoryName = {0}";
                DataTable dt = FICDbAccess.GetDataTableBySQL(sql, FunctionalGroupName);
                if (dt.Rows.Count == 0)
                {
                    sql =
                        "insert into Category (IID,CategoryName,Description) values ({0},{1},{2})";
                    FICDbAccess.ExecSQL(sql, categoryIID, FunctionalGroupName, description);
                }
                else if (dt.Rows.Count > 0)
                {
                    // Puts the conflicting name in the error properties so the error message can
                    // show it.
                    FIError.Properties[FICProperty.CategoryName] = FunctionalGroupName;
                    throw FIError.Exception(1694658719u);
                }
                else
                {
                    throw FIError.Exception(1694654740u);
                }
            }
            else
            {
                // Excludes the category's own row so saving an unchanged name passes.
                string sql = "select * from Category where IID <> {0} and CategoryName = {1}";
                DataTable dt = FICDbAccess.GetDataTableBySQL(sql, categoryIID, FunctionalGroupName);
                if (dt.Rows.Count == 0)
                {
                    sql = "update Category set CategoryName={0},Description={1} where IID={2}";
                    FICDbAccess.ExecSQL(sql, FunctionalGroupName, description, categoryIID);
                }
                else if (dt.Rows.Count > 0)
                {
                    FIError.Properties[FICProperty.CategoryName] = FunctionalGroupName;
                    throw FIError.Exception(1694658719u);
                }
                else
                {
                    throw FIError.Exception(1694654739u);
                }
            }
        }

        /// <summary>
        /// delete FunctionalGroup , transaction
        /// </summary>
        /// <param name="key">FunctionalGroup IID</param>
        public static void DeleteFunctionalGroup(FIDbTransaction tran, string key)
        {
            // The default category is matched without regard to case, and trying to delete it
            // silently does nothing.
            if (!DefaultCategoryID.Equals(key, StringComparison.OrdinalIgnoreCase))
            {
                // With no caller transaction, opens and owns one here. A failure is rolled back
                // and swallowed without reaching the caller.
                if (tran == null)
                {
                    using (var tranTemp = ManagerBase.BeginFICDbTransaction())
                    {
                        tran = tranTemp;
                        try
                        {

                            tran_DeleteFunctionalGroup(tran, key);
                            tran.Commit();
                        }
                        catch
                        {
                            tran.Rollback();
                        }
                    }
                }
                else
                {
                    tran_DeleteFunctionalGroup(tran, key);
                }
            }
        }

        /// <summary>
        /// All five statements run in one transaction, so no chart, board, workspace or message
        /// type is left pointing at a deleted category unless the whole step is rolled back.
        /// </summary>
        private static void tran_DeleteFunctionalGroup(FIDbTransaction tran, string key)
        {
            tran.ExecSQL("delete from Category where IID={0} ", key);
            tran.ExecSQL("Update Chart set CategoryID={0} where CategoryID={1}", DefaultCategoryID, key);
            tran.ExecSQL("Update Board set CategoryID={0} where CategoryID={1}", DefaultCategoryID, key);
            tran.ExecSQL("Update WorkSpace set CategoryID={0} where CategoryID={1}", DefaultCategoryID, key);
            tran.ExecSQL("Update MessageType set CategoryID={0} where CategoryID={1}", DefaultCategoryID, key);
        }

    }
}
