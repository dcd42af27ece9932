using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.DataProviders.DataTableProvider;
using System;
using System.Data;
using System.Linq;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// The global variables that data table SQL can refer to: a variable's value is read by its
    /// SQL statement on a data connection, or is its default value. Every change reloads the
    /// cached values (DTGlobalVariable).
    /// </summary>
    public static class GlobalVariableManager
    {
        public static GlobalVariable[] GetGlobalVariableList()
        {
            DataTable tb = ManagerBase.FICDbAccess.GetDataTableBySQL("select Name,SqlStatement,DCIID,DefaultValue from GlobalVariable order by Name");
            return tb.Rows.Cast<DataRow>().Select(r => new GlobalVariable
            {
                Name = FIDbAccess.GetFieldString(r["Name"], string.Empty),
                SqlStatement = FIDbAccess.GetFieldString(r["SqlStatement"], string.Empty),
                DCIID = FIDbAccess.GetFieldString(r["DCIID"], string.Empty),
                DefaultValue = FIDbAccess.GetFieldString(r["DefaultValue"], string.Empty),
            }).ToArray();
        }

        /// <summary>
        /// Adds the variable (isNew; its name must not be in use) or updates the one of that name.
        /// </summary>
        public static void SaveGlobalVariable(GlobalVariable gv, bool isNew)
        {
            if (gv == null || string.IsNullOrWhiteSpace(gv.Name))
            {
                throw new ArgumentException("The global variable needs a name.");
            }
            object dciid = string.IsNullOrEmpty(gv.DCIID) ? (object)DBNull.Value : gv.DCIID;
            if (isNew)
            {
                object count = ManagerBase.FICDbAccess.GetRC1BySQL("select count(1) from GlobalVariable where Name={0}", gv.Name);
                if (Convert.ToInt32(count) > 0)
                {
                    throw new ArgumentException("The global variable " + gv.Name + " already exists.");
                }
                ManagerBase.FICDbAccess.ExecSQL("insert into GlobalVariable(Name,SqlStatement,DCIID,DefaultValue) values({0},{1},{2},{3})", gv.Name, gv.SqlStatement ?? string.Empty, dciid, gv.DefaultValue ?? string.Empty);
            }
            else
            {
                ManagerBase.FICDbAccess.ExecSQL("update GlobalVariable set SqlStatement={1},DCIID={2},DefaultValue={3} where Name={0}", gv.Name, gv.SqlStatement ?? string.Empty, dciid, gv.DefaultValue ?? string.Empty);
            }
            DTGlobalVariable.ReLoadGlobalVariable();
        }

        public static void DeleteGlobalVariable(string name)
        {
            ManagerBase.FICDbAccess.ExecSQL("delete from GlobalVariable where Name={0}", name);
            DTGlobalVariable.ReLoadGlobalVariable();
        }
    }
}
