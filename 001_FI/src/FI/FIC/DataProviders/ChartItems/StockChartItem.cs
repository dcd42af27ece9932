/*
 * Loads stock quotes for this chart's codes from a web CSV service. Each code becomes one row in a
 * table of six string columns. Results are treated as stale after 60 seconds, and the cache
 * condition is the raw stock code text, so a change to the codes gives a new key.
 */
using System;
using System.Text;
using System.Net;
using System.Web;
using Zenlanix;
using System.Data;
using System.Collections;

namespace FI.FIC.DataProviders.ChartItems
{
    internal class StockChartItem : CustomizedChartItem
    {
        public StockChartItem(FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure data)
            : base(data)
        {

        }

        /// <summary>The quotes of Data.StockCode, fetched now (no cache).</summary>
        internal ChartResultData LoadStockData()
        {
            return DoLoadData();
        }

        protected override bool CachedResultExpired(DateTime cacheTime)
        {
            // Results older than 60 seconds count as expired.
            return (DateTime.Now - cacheTime).TotalSeconds > 60;
        }

        protected override ChartResultData DoLoadData()
        {
            ArrayList rcs = new ArrayList();
            WebClient wc = new WebClient();
            ArrayList arr = new ArrayList();
            string str = Data.StockCode;
            try
            {
                // Codes are separated by carriage returns, and blank or whitespace-only entries
                // are skipped. Each code is URL-encoded untrimmed, and arr keeps the code at the
                // same index as its response.
                string[] stockCodes = str.Split('\r');
                foreach (string sc in stockCodes)
                {
                    if (sc.Trim() == "")
                        continue;
                    string stockCode = HttpUtility.UrlEncode(sc);
                    byte[] stringBytes = wc.DownloadData(string.Format("http://download.finance.yahoo.com/d/quotes.csv?s={0}&f=snl1c1p2voghj1rdw&e=.csv", stockCode));
                    string result = Encoding.UTF8.GetString(stringBytes);
                    rcs.Add(result);
                    arr.Add(sc);
                }
            }
            catch (Exception ex)
            {
                // Any download failure stops the whole load; no partial table is returned.
                throw FIError.Exception(1694646292u, "VALRITRA_Exception_E0X65024014", ex);
            }

            try
            {
                string[] topStr = "Symbol,Company,Price,Change,CHG,Volume".Split(',');
                DataTable dt = new DataTable();
                foreach (string item in topStr)
                {
                    DataColumn dc = new DataColumn
                    {
                        ColumnName = item,
                        DataType = typeof(string),
                        Caption = item,
                    };
                    dt.Columns.Add(dc);
                }
                for (int i = 0; i < rcs.Count; i++)
                {
                    DataRow dr;
                    try
                    {
                        var rc = rcs[i].ToString();
                        // Only the first six parsed fields are copied, with quotes stripped, in
                        // the column order Symbol, Company, Price, Change, CHG, Volume.
                        string[] row = GetStockInfoArray(rc);
                        dr = dt.NewRow();
                        for (int j = 0; j < topStr.Length; j++)
                        {
                            string sRow = row[j].Replace("\"", "");
                            dr[j] = sRow;
                        }
                    }
                    catch
                    {
                        // If a response cannot be parsed, for example because it has fewer than
                        // two quoted values or six fields, the row keeps only the submitted code
                        // in Symbol.
                        dr = dt.NewRow();
                        dr[0] = arr[i];
                    }
                    dt.Rows.Add(dr);
                }
                ChartResultData crd = new ChartResultData();
                crd.Data = dt;
                // The refresh time is stored in UTC.
                crd.DataTableLastRefreshDateTime = DateTime.Now.ToUniversalTime();

                return crd;
            }
            catch (Exception ex)
            {
                throw FIError.Exception(1694646291u, ex);
            }
        }

        protected override string GetConditionHashCode()
        {
            return Data.StockCode;
        }

        protected override LoadChartDataParameter ResolveLoadDataConditions(string languageCode)
        {
            return null;
        }

        //导入沪深股票，股票代码内含逗号
        private string[] GetStockInfoArray(string stockInfo)
        {
            // Takes the first two quoted values, the code and the name, and removes them from the
            // line so commas inside them cannot split fields. Then it puts them back at positions
            // 0 and 1. For example, "1.SS","A, B",10,... becomes "","",10,... and splits into
            // fields where index 2 is 10.
            var indexList = this.GetStockCodeAndName(stockInfo);
            foreach (var index in indexList)
            {
                stockInfo = stockInfo.Replace(index.ToString(), "");
            }
            var strArray = stockInfo.Split(',');
            // Throws if fewer than two quoted values were found; the caller catches this and falls
            // back.
            strArray[0] = indexList[0].ToString();
            strArray[1] = indexList[1].ToString();

            return strArray;
        }

        private ArrayList GetStockCodeAndName(string str)
        {
            var list = new ArrayList();
            int index1 = 0;
            int index2 = 0;
            // An odd-numbered quote marks where a value starts and the next even-numbered quote
            // ends it, so the value is taken without its quotes. The scan stops at the third
            // closing quote once two values are collected. For "a","b","c" it returns a and b.
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '"')
                {
                    index1++;
                    if (index1 % 2 == 0)
                    {
                        if (list.Count >= 2)
                            return list;
                        list.Add(str.Substring(index2, i - index2));
                    }
                    else
                    {
                        index2 = i + 1;
                    }
                }
            }

            return list;
        }
    }

}
