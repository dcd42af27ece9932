/*
 * Wraps ExcelClient.GetTables so that loading Excel data from a byte buffer or from a file path
 * reports failure through errorMessage and an empty array instead of throwing.
 */
using System;
using System.Data;

using System.Data.SqlClient;
using Zenlanix;
using Zenlanix.Data;

namespace FI.FIC.FrsCalculator
{
    public class FRPTExcelClient
    {
        /// <summary>
        /// On success errorMessage stays empty; on failure it holds the method name and the full
        /// exception text.
        /// </summary>
        public DataTable[] GetExcelTablesFromFileBuffer(byte[] buffer, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                return ExcelClient.GetTables(buffer, true, false);

            }
            catch (Exception ex)
            {
                errorMessage = "GetExcelTablesFromFileBuffer Error: " + ex.ToString();
                return new DataTable[0];
            }
        }

        public DataTable[] GetExcelTablesFromExcelFile(string path, string domain, string uid, string password, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                return ExcelClient.GetTables(path, true, uid, password);
                
            }
            catch (Exception ex)
            {
                errorMessage = "GetExcelTablesFromExcelFile Error: " + ex.ToString();
                return new DataTable[0];
            }
        }
    }
}
