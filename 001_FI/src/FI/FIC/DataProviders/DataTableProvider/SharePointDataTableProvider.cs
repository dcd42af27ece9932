/*
 * Loads a SharePoint list as a data table for the data-table provider framework. The constructor
 * first tries to decrypt the connection and table definitions, then builds OAuth connection info
 * from the connection. Both the schema call and the data call split the table's query text at '@'
 * into a site ID and a list ID, and pass them with that info to SharePointManager. Loaded rows are
 * filtered by IsValid and capped at MaxRecordsToLoad. String values have HTML tags removed and
 * entities decoded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Text.RegularExpressions;
using FI.FIC.Contracts.DataObjects.Enums;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Models;
using FI.FIC.DataProviders.Manager;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// SharePoint結構資料表資料管理物件
    /// </summary>
    public class SharePointDataTableProvider : FDataTableProvider
    {
        private SharePointInfoStruct _sharePointInfo;
        private SharePointManager _sharePointManager = new SharePointManager();

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="dt">資料表物件</param>
        /// <param name="userid">登入號碼</param>
        protected internal SharePointDataTableProvider(DataTableStructure dt, Guid userid)
            : base(dt, userid)
        {
            // Any exception from decryption is ignored and construction continues with the objects
            // as they are.
            try
            {
                DataTableSecurity.DecryptDataConnection(dt.DataConnection);
            }
            catch
            {

            }

            try
            {
                DataTableSecurity.DecryptDataTable(DTStructure);
            }
            catch
            {

            }

            // Runs after the decryption attempts, which work on the same connection object, so the
            // connection string and token are read after decryption.
            _sharePointInfo = _sharePointManager.GetSharePointInfoFromConnectionString(dt.DataConnection);
        }

        /// <summary>
        /// 取得"Schema"結構
        /// </summary>
        /// <returns>回傳取得的"Schema"結構物件</returns>
        public override List<FICDataColumn> GetSchemaTable()
        {
            // The query text holds "siteID@listID": sites[0] is the site and sites[1] the list,
            // and text without '@' makes sites[1] throw IndexOutOfRangeException.
            string[] sites = ((FDataTable)DTStructure).DataTableSQL.Split(new char[] { '@' });
            return FICUtility.ConvertToFICDataColumns(_sharePointManager.GetSchemaTable(sites[0], sites[1], _sharePointInfo));
        }

        /// <summary>
        /// 開啟並取得SharePoint的中繼資料表
        /// </summary>
        /// <param name="forceRefresh">是否強制更新</param>
        /// <param name="preview">是否預覽</param>
        /// <returns>回傳取得的中繼資料表</returns>
        protected override DataTable LoadDataTable(bool forceRefresh = false, bool preview = false)
        {
            string[] sites = ((FDataTable)DTStructure).DataTableSQL.Split(new char[] { '@' });
            var dataTable = _sharePointManager.GetSharePointData(sites[0], sites[1], _sharePointInfo);
            // An empty result is returned as is, without cloning or filtering.
            if (dataTable.Rows.Count == 0)
                return dataTable;

            // Zero or a negative limit means no cap.
            int maxRecords = MaxRecordsToLoad <= 0 ? int.MaxValue : MaxRecordsToLoad;
            int validRows = 0;
            // Clone copies only the column structure, so the output has the same schema with no
            // rows.
            DataTable outputDataTable = dataTable.Clone();
            // Suspends notifications, index maintenance and constraint checks until EndLoadData,
            // while rows are added in bulk.
            outputDataTable.BeginLoadData();

            foreach (DataRow dr in dataTable.Rows)
            {
                if (IsValid(dr))
                {
                    DataRow drNew = outputDataTable.NewRow();

                    foreach (DataColumn dc in dataTable.Columns)
                    {
                        string columnName = dc.ColumnName;
                        if (dc.DataType == typeof(string))
                        {
                            // DBNull is not null, so it passes this check, and its ToString gives
                            // an empty string.
                            if (dr[columnName] != null)
                            {
                                string htmlText = dr[columnName].ToString();
                                // Strips tags non-greedily, then decodes entities; for example
                                // "<b>A&amp;B</b>" becomes "A&B".
                                htmlText = HttpUtility.HtmlDecode(Regex.Replace(htmlText, "<.*?>", string.Empty));
                                drNew[columnName] = htmlText;
                            }
                            else
                            {
                                drNew[columnName] = null;
                            }
                        }
                        else
                        {
                            drNew[columnName] = dr[columnName];
                        }

                    }

                    outputDataTable.Rows.Add(drNew);
                    validRows++;

                    // Only rows that pass IsValid count toward the cap, and the loop stops as soon
                    // as the cap is reached.
                    if (validRows >= maxRecords)
                        break;
                }
            }

            outputDataTable.EndLoadData();
            return outputDataTable;

        }
    }
}
