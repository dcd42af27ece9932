/*
 * Builds cache keys for chart results and stores, reads and clears those results through
 * SubscribeCacheManager. It also clears cached charts linked to a data table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zenlanix;
using Zenlanix.Security;
using FI.FIC.Models;
using System.Data;

namespace FI.FIC.DataProviders.ChartItems
{
    public class ChartResultCacheManager
    {
        public static string GetKey(Guid chartIID,params SortedList<string, object>[] keyItems)
        {
            StringBuilder sb = new StringBuilder();
            // The key text is the upper-cased chart IID on its own line, then each pair as key
            // followed by value on a line, with null written as empty. SortedList keeps the pairs
            // in a fixed order, so equal conditions give the same SHA-256 hex key. With no key
            // items, only the IID line is hashed.
            sb.AppendLine(chartIID.ToString().ToUpper());
            if (keyItems == null)
            { return sb.ToString(); }
            foreach (SortedList<string, object> item in keyItems)
            {
                if (item != null)
                {
                    foreach (KeyValuePair<string, object> pair in item)
                    {
                        sb.Append(pair.Key);
                        sb.AppendLine(pair.Value == null ? "" : pair.Value.ToString());
                    }
                }
            }
            return FIUtility.ToHex(SecurityHelper.ComputeSHA256(Encoding.UTF8.GetBytes(sb.ToString())));
        }

        public static void SetData(string key, string dataTableIID, string chartIID, ChartResultData data)
        {
            // Results are cached with a timeout of 900000 seconds.
            SubscribeCacheManager.SetData(key, data, 900000, chartIID, dataTableIID);
        }

        public static void RemoveData(string key)
        {
            SubscribeCacheManager.RemoveData(key);
        }

        public static ChartResultData GetData(string key)
        {
            return SubscribeCacheManager.GetData<ChartResultData>(key);
        }
        //关联到数据集的图形缓存更新
        public static void ClearDataByDataTable(string dataTableIID)
        {
            SubscribeCacheManager.DeleteDataByDataTable(new Guid(dataTableIID));
            // SQL Server SUBSTRING starting at 0 with length 37 returns the first 36 characters,
            // the length of a GUID string. This finds charts whose type-1 cells begin with this
            // data table's IID. The IIDs are then joined as 'a','b' with the trailing comma
            // removed.
            var tmpdt = ManagerBase.FICDbAccess.GetDataTableBySQL(@"select ChartIID from FreeChartCell where CellType=1 and SUBSTRING(CellValue,0,37)={0} group by ChartIID", dataTableIID);
            if (tmpdt.Rows.Count > 0)
            {                
                StringBuilder sb = new StringBuilder();
                foreach (DataRow dr in tmpdt.Rows)
                {
                    sb.Append(string.Format("'{0}',",dr[0]));
                }
                SubscribeCacheManager.DeleteDataByCharts(sb.ToString().Substring(0, sb.Length - 1));
            }
        }

        public static void ClearDataByChart(Guid chartIID)
        {
            SubscribeCacheManager.DeleteDataByChart(chartIID);
        }
    }
}
