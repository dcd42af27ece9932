/*
 * Holds the computed values of one report calculation, keyed by row and column order index. Each
 * ReportResult stores the numeric value, its formatted text and department and location strings.
 * Setters replace any earlier entry for the same cell, and getters return zero, an empty string or
 * null for a cell never set. ToTable flattens all cells into an RPTCACHE DataTable stamped with
 * the calculation and report ids.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace FI.FIC.FrsCalculator
{
    public class ReportResult
    {
        public int RowID;
        public int ColID;
        public Decimal Value;
        public string FValue = string.Empty;
        public string Departments = string.Empty;
        public string Locations = string.Empty;
    }

    public class ReportCalculationResult
    {
        /// <summary>
        /// GetKey shifts both indexes by 10000 and scales the row part by this value, so row 3,
        /// column 5 gives 10003 * 100000 + 10005 = 1000310005. Keys stay distinct while the column
        /// index runs from -10000 to 89999.
        /// </summary>
        const long SingleKeyMaxValue = 100000;
        public static long GetKey(int rowidx, int colidx)
        {
            return (10000 + rowidx) * SingleKeyMaxValue + (10000 + colidx);
        }

        public string CalcuationID { get; private set; }
        public string ReportInnerID { get; private set; }

        private Dictionary< long,ReportResult > _Cells = new Dictionary<long, ReportResult>();

        private object _sycobj = new object();

        public ReportCalculationResult(string rptid, string calcid)
        {
            this.ReportInnerID = rptid;
            this.CalcuationID = calcid;
        }

        public bool Any
        {
            get { return _Cells.Count > 0; }
        }

        public void SetCellData(int rowidx, int colidx,
             Decimal value, string strvalue, string depts, string locs)
        {
            long key = ReportCalculationResult.GetKey(rowidx, colidx);
            ReportResult v = new ReportResult();
            v.RowID = rowidx; v.ColID = colidx; v.Value = value;
            v.FValue = strvalue;
            // Null department or location strings are stored as empty, so readers and ToTable
            // never see null here.
            v.Departments = depts == null ? string.Empty : depts;
            v.Locations = locs == null ? string.Empty : locs;

            // Writers through this method serialize on _sycobj; the read methods below take no
            // lock.
            lock (_sycobj)
            {
                _Cells[key] = v;
            }
        }

        //不加锁
        public void SetCellData_Syc(int rowidx, int colidx,
           Decimal value, string strvalue, string depts, string locs)
        {
            // Builds the same record as SetCellData but writes without _sycobj; since Dictionary
            // does not support concurrent writers, callers must not write from several threads at
            // once.
            long key = ReportCalculationResult.GetKey(rowidx, colidx);
            ReportResult v = new ReportResult();
            v.RowID = rowidx; v.ColID = colidx; v.Value = value;
            v.FValue = strvalue;
            v.Departments = depts == null ? string.Empty : depts;
            v.Locations = locs == null ? string.Empty : locs;

            _Cells[key] = v; 
        }

        public Decimal GetCellValue(int rowidx, int colidx, out string depts, out string locs)
        {
            // Out values are reset first, so a missing cell yields zero with empty department and
            // location strings.
            depts = string.Empty; locs = string.Empty;
            ReportResult v = GetCell(rowidx, colidx);
            if (v != null)
            {
                depts = v.Departments;
                locs = v.Locations;
                return v.Value;
            }
            return Decimal.Zero;
        }

        public Decimal GetCellValue(int rowidx, int colidx)
        {
            ReportResult v = GetCell(rowidx, colidx);
            if (v != null)
            {
                return v.Value;
            }
            return Decimal.Zero;
        }

        /// <summary>
        /// A missing cell gives an empty string, not null.
        /// </summary>
        public string GetCellFormatedValue(int rowidx, int colidx)
        {
            ReportResult v = GetCell(rowidx, colidx);
            return v != null ? v.FValue : string.Empty;
        }

        /// <summary>
        /// Tells a cell stored as zero apart from a cell never set, which GetCellValue cannot do.
        /// </summary>
        public bool Exists(int rowidx, int colidx)
        {
            long key = ReportCalculationResult.GetKey(rowidx, colidx);

            return _Cells.ContainsKey(key);
        }

        public ReportResult GetCell(int rowidx, int colidx)
        {
            long key = ReportCalculationResult.GetKey(rowidx, colidx);

            ReportResult r = null;
            // TryGetValue leaves r null when the key is absent, so a missing cell returns null
            // instead of throwing.
            _Cells.TryGetValue(key,out r);
            return r;
        }

        static private System.Data.DataTable CreateEmptyCellDataTable()
        {
            // These column names and types form the RPTCACHE schema that ToTable fills.
            DataTable tbl = new DataTable()
            {
                TableName = "RPTCACHE",
                Columns =
                {
                     { "CALCID", typeof(System.Guid)},
                     { "RPTINNERID",typeof(System.Guid)},
                     { "ROWID",typeof(Int32) },
                     { "COLID",typeof(Int32) },
                     { "VALUE",typeof(Decimal) },
                     { "FVALUE",typeof(String) },
                     { "DEPTS",typeof(String) },
                     { "LOCS",typeof(String) },
                }
            }; 
            return tbl;
        }

        public DataTable ToTable()
        {
            // Both ids must be valid Guid strings; new Guid throws a FormatException otherwise.
            var calcguid = new Guid(CalcuationID);
            var rptguid = new Guid(ReportInnerID);
            System.Data.DataTable tbl = CreateEmptyCellDataTable();
            // BeginLoadData turns off notifications, index upkeep and constraints during the bulk
            // add, and EndLoadData turns them back on.
            tbl.BeginLoadData();

            foreach (ReportResult rcell in _Cells.Values)
            {
                System.Data.DataRow row = tbl.NewRow();
                row["CALCID"] = calcguid;
                row["RPTINNERID"] = rptguid;
                row["ROWID"] = rcell.RowID;
                row["COLID"] = rcell.ColID;
                row["VALUE"] = rcell.Value;
                row["FVALUE"] = rcell.FValue;
                row["DEPTS"] = rcell.Departments;
                row["LOCS"] = rcell.Locations;

                tbl.Rows.Add(row);
            }

            // AcceptChanges marks the new rows Unchanged instead of Added.
            tbl.AcceptChanges();
            tbl.EndLoadData();
            return tbl;
        }
    }
}
