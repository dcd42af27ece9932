/*
 * Accumulates monthly amounts per department, location, account and year, then writes year-to-date
 * and quarter-to-date totals into the rows of a DataTable. InitData has to be called for every
 * monthly amount before CalcYTDAndQTD, because the totals read only what dicDatas holds at that
 * moment. Both methods build the same pipe-joined key through GetDataKey, so the year and ID text
 * in the table must match the text passed to InitData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace FI.FIC.FrsCalculator
{
    public class CalcData
    {
        /// <summary>
        /// Maps a key of the form "department|location|account|year" to a map from month number to
        /// the summed amount for that month.
        /// </summary>
        private Dictionary<string, Dictionary<int, decimal>> dicDatas = new Dictionary<string, Dictionary<int, decimal>>();

        public CalcData()
        {

        }
        /// <summary>
        /// Gives the first and last month of the calendar quarter that holds month, so 5 gives
        /// 4..6. Any month outside 1..12 falls back to 1..3.
        /// </summary>
        private void CalcQTDMonth(int month, out int from, out int to)
        {
            switch (month)
            {
                case 1:
                case 2:
                case 3:
                    from = 1; to = 3;
                    break;
                case 4:
                case 5:
                case 6:
                    from = 4; to = 6;
                    break;
                case 7:
                case 8:
                case 9:
                    from = 7; to = 9;
                    break;
                case 10:
                case 11:
                case 12:
                    from = 10; to = 12;
                    break;
                default:
                    from = 1; to = 3;
                    break;
            }
        }

        /// <summary>
        /// Scans every stored month of key. Months 1..baseMonth add to ytd, and months
        /// fromMonth..baseMonth add to qtd. For baseMonth 5 and fromMonth 4, months 1–5 form ytd
        /// and months 4–5 form qtd. An unknown key leaves both at 0.
        /// </summary>
        private void CalcTotal(int baseMonth, int fromMonth, string key, out decimal ytd, out decimal qtd)
        {
            ytd = 0;
            qtd = 0;
            Dictionary<int, decimal> dicDataMonths;
            if (dicDatas.TryGetValue(key, out dicDataMonths))
            {
                foreach (KeyValuePair<int, decimal> pair in dicDataMonths)
                {
                    if (pair.Key >= 1 && pair.Key <= baseMonth)
                    {
                        ytd += pair.Value;
                    }
                    if (pair.Key >= fromMonth && pair.Key <= baseMonth)
                    {
                        qtd += pair.Value;
                    }
                }
            }
        }

        private string GetDataKey(string departmentID, string locationID, string fullAccount, string ayear)
        {
            return departmentID + "|" + locationID + "|" + fullAccount + "|" + ayear;
        }

        public void InitData(string full, string department, string location, int year, int month, decimal mtd)
        {
            var dataKey = GetDataKey(department, location, full, year.ToString());
            // Repeated calls for the same key and month add to the stored amount rather than
            // replace it.
            if (dicDatas.ContainsKey(dataKey))
            {
                if (dicDatas[dataKey].ContainsKey(month))
                {
                    dicDatas[dataKey][month] += mtd;
                }
                else
                {
                    dicDatas[dataKey].Add(month, mtd);
                }

            }
            else
            {
                var dicdd = new Dictionary<int, decimal>();
                dicdd.Add(month, mtd);
                dicDatas.Add(dataKey, dicdd);
            }

           
        }

        /// <summary>
        /// Each row needs AMonth, OpenBalance, DepartmentID, LocationID, FullAccount and AYear, and
        /// gets QTDAmount and YTDAmount filled in.
        /// </summary>
        public void CalcYTDAndQTD(DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                int fromMonth; int toMonth; decimal ytd = 0, qtd = 0;
                int month = Convert.ToInt32(dr["AMonth"]);
                decimal OpenBalance = Convert.ToDecimal(dr["OpenBalance"]);
                CalcQTDMonth(month, out fromMonth, out toMonth);
                var key = GetDataKey(dr["DepartmentID"].ToString(), dr["LocationID"].ToString(), dr["FullAccount"].ToString(), dr["AYear"].ToString());
                CalcTotal(month, fromMonth, key, out ytd, out qtd);
                dr["QTDAmount"] = qtd;
                // The opening balance is added to YTD only; QTD is the plain sum of the quarter's
                // months up to this one.
                dr["YTDAmount"] = ytd + OpenBalance;
            }
        }

    }
}
