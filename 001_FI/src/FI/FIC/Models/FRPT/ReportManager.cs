using System;
using System.Collections.Generic;
using System.Data;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// Finds the stored reports (table TABLES, names by language in TABLES_LGRES).
    /// </summary>
    public static class ReportManager
    {
        private const string ValueObjectSql = "select t.InnerID,isnull(l.TableName,t.TableName) as TableName,t.GroupID,t.RptType," +
            "t.CanSelectMutipleDepts,t.CanSelectMutipleLocs,t.CanBeDataSource,t.CanUsePreformation " +
            "from Tables t left join Tables_LGRes l on l.RptInnerID=t.InnerID and l.LGID={0}";

        /// <summary>
        /// The stored report, or null when there is none.
        /// </summary>
        public static Report GetReport(string rptinnerid)
        {
            return Report.GetReport(rptinnerid);
        }

        public static bool ExistsReport(Guid innerid)
        {
            return FRPTService.GetRC1Int("select count(*) from Tables where InnerID={0}", innerid.ToString()) > 0;
        }

        /// <summary>
        /// Brief information of every report, with the names of the language lgid where given,
        /// ordered by name.
        /// </summary>
        public static List<FReportValueObjectClient> GetReportValueObjects(string lgid)
        {
            List<FReportValueObjectClient> list = new List<FReportValueObjectClient>();
            foreach (DataRow dr in FRPTService.GetDatatable(ValueObjectSql + " order by TableName", lgid).Rows)
            {
                list.Add(ToValueObject(dr));
            }
            return list;
        }

        /// <summary>
        /// Brief information of one report, or null when it does not exist.
        /// </summary>
        public static FReportValueObjectClient GetReportValueObject(string lgid, Guid rptinnerid)
        {
            DataTable dt = FRPTService.GetDatatable(ValueObjectSql + " where t.InnerID={1}", lgid, rptinnerid.ToString());
            return dt.Rows.Count == 0 ? null : ToValueObject(dt.Rows[0]);
        }

        private static FReportValueObjectClient ToValueObject(DataRow dr)
        {
            return new FReportValueObjectClient
            {
                InnerID = new Guid(RPTPubFun.GetFieldStringValue(dr["InnerID"])),
                Name = RPTPubFun.GetFieldStringValue(dr["TableName"]),
                GroupID = RPTPubFun.GetFieldStringValue(dr["GroupID"]),
                RptType = RPTPubFun.GetFieldIntValue(dr["RptType"]),
                CanSelectMutilDepartment = RPTPubFun.GetFieldBoolValue(dr["CanSelectMutipleDepts"]),
                CanSelectMutilLocation = RPTPubFun.GetFieldBoolValue(dr["CanSelectMutipleLocs"]),
                CanBeDataSource = RPTPubFun.GetFieldBoolValue(dr["CanBeDataSource"]),
                CanUsePreformation = RPTPubFun.GetFieldBoolValue(dr["CanUsePreformation"]),
            };
        }
    }
}
