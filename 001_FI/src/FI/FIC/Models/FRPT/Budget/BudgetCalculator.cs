/*
 * Loads a budget through BudgetManager and prepares it for display and entry for the selected
 * departments, locations and month. Columns and cells outside that selection become read-only, and
 * column titles get their placeholders expanded. Stored or default values become BudgetDataEntry
 * rows on thread-pool workers; the workers share the completed counter, the allDone event and the
 * first Error, which the calling thread waits on and rethrows. The region variant sums values per
 * location into dicRegionEntry before building entries. The detail variant spreads stored values
 * over accounts into CacheNumberDataEntrys and keeps the budget in _budget, which
 * GetBudgetHtmlRows needs before it renders table rows on RENDER_THREADS threads.
 */
using FI.FIC.FrsCalculator;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Newtonsoft.Json;
using System.Web.UI.HtmlControls;
using System.Web.UI;
namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// Holds the date range and selection for one calculation, plus the shared counters, event,
    /// error and dictionaries that the fill methods reset and reuse on every call.
    /// </summary>
    public class BudgetCalculator
    {
        const int CALC_THREADS = 20;
        /// <summary>
        /// Used both as the number of render threads in GetBudgetHtmlRows and as the polling
        /// interval in milliseconds in FillDetailDataEntrys.
        /// </summary>
        const int RENDER_THREADS = 10;
        public const int ACCOUNT_WIDTH = 194;
		/// <summary>
        /// 睡眠时间
         /// </summary>
        public const int SLEEP_TIME = 50;
        public int UtcOffset;
        /// <summary>
        /// 起始年
        /// </summary>
        public int FromYear { get; set; }
        /// <summary>
        /// 起始月
        /// </summary>
        public int FromMonth { get; set; }
        /// <summary>
        /// 结束年
        /// </summary>
        public int ToYear { get; set; }
        /// <summary>
        /// 结束月
        /// </summary>
        public int ToMonth { get; set; }
        /// <summary>
        /// 部门列表
        /// </summary>
        public List<string> Departments { get; set; }
        /// <summary>
        /// 地点列表
        /// </summary>
        public List<string> Locations { get; set; }
        /// <summary>
        /// RenderDepartments
        /// </summary>
        public List<string> RenderDepartments { get; set; }
        /// <summary>
        /// RenderLocations
        /// </summary>
        public List<string> RenderLocations { get; set; }

        /// <summary>
        /// Compared case-insensitively against LanguageCode in InitLanguage, but with plain Equals
        /// (case-sensitive) in FindDefaultLanguageIndex.
        /// </summary>
        public string LgId { get; set; }
        /// <summary>
        /// Returns the budget kept by FillDetailDataEntrys; it is null until a detail load has run
        /// on this instance.
        /// </summary>
        public BudgetInfo Budget
        {
            get
            {
                return _budget;
            }
        }
        /// <summary>
        /// Expands the department list in GetDataEntrys; it must be set before
        /// GetBudgetDetailByBudgetIID whenever Departments is non-empty, because
        /// GetLeafNodeDepartmentIDs calls into it.
        /// </summary>
        public DLTreeNode DepartmentTree { get; set; }
        /// <summary>
        /// Same role as DepartmentTree, for the location list.
        /// </summary>
        public DLTreeNode LocationTree { get; set; }
        /// <summary>
        /// Count of outstanding calculation work items plus one guard unit held by the queuing
        /// thread; the fill is complete when it reaches zero.
        /// </summary>
        int completed;
        BudgetManager bm;
        /// <summary>
        /// Both range ends are set to the single month in param. Empty or null department or
        /// location text throws ArgumentException. Empty pieces are dropped, so "D1,,D2" gives [D1,
        /// D2], and "," passes the check but leaves an empty list, which the fills treat as "".
        /// </summary>
        public BudgetCalculator(CellParamData param)
        {
            FromMonth = ToMonth = param.FromMonth;
            FromYear = ToYear = param.FromYear;
            LgId = param.LgID;
            if (string.IsNullOrEmpty(param.Department) || string.IsNullOrEmpty(param.Location))
            {
                throw new ArgumentException();
            }
            Departments = param.Department.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            Locations = param.Location.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            bm = new BudgetManager();
        }
        /// <summary>
        /// Same setup as the other constructor, but the month is passed in directly and missing
        /// lists raise ArgumentNullException instead of ArgumentException.
        /// </summary>
        public BudgetCalculator(int Year, int Month, string departments, string locations, string languageCode)
        {
            FromMonth = Month;
            ToMonth = Month;
            FromYear = Year;
            ToYear = Year;
            LgId = languageCode;
            if (string.IsNullOrEmpty(departments) || string.IsNullOrEmpty(locations))
            {
                throw new ArgumentNullException();
            }
            Departments = departments.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
            Locations = locations.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
            bm = new BudgetManager();
        }
        /// <summary>
        /// Runs in a fixed order: load, localize titles, mark out-of-selection columns and cells
        /// read-only (needRemove false, so nothing is removed), then expand the selection and fill
        /// account caches. This is the only path that sets _budget, which Budget and
        /// GetBudgetHtmlRows read. FilterColumns rewrites titles again through FillColumnTitle, so
        /// InitLanguage's titles are replaced for every column.
        /// </summary>
        public BudgetInfo GetBudgetDetailByBudgetIID(string iid, string userIID)
        {
            BudgetInfo budget = bm.GetBudgetByIID(iid);
            InitLanguage(budget);
            FilterColumns(budget, false);
            FilterCells(budget, false);
            GetDataEntrys(budget, userIID);
            return budget;
        }
        /// <summary>
        /// Computes entries for the first selected department and location only, using the threaded
        /// FillDataEntrys; no language localization runs here.
        /// </summary>
        public BudgetInfo GetBudgetByBudgetIID(string budgetIID)
        {
            BudgetInfo budget = bm.GetBudgetByIID(budgetIID);
            FilterColumns(budget, false);
            FilterCells(budget, false);
            FillDataEntrys(budget);
            return budget;
        }
        /// <summary>
        /// Like GetBudgetByBudgetIID, but the first location is treated as a region key and entries
        /// are totals over its member locations.
        /// </summary>
        public BudgetInfo GetBudgetRegionByBudgetIID(string budgetIID)
        {
            BudgetInfo budget = bm.GetBudgetByIID(budgetIID);
            FilterColumns(budget, false);
            FilterCells(budget, false);
            FillRegionDataEntrys(budget);
            return budget;
        }
        /// <summary>
        /// Region totals keyed by nine '|'-separated fields in this order: cell IID, column IID,
        /// column order, cell order, month, year, canEdit, canSave, isNegative.
        /// FillRegionDataEntrys splits the key back in the same order, so both places must change
        /// together.
        /// </summary>
        public Dictionary<string, decimal> dicRegionEntry = new Dictionary<string, decimal>();
        /// <summary>
        /// Only the first department and location are used, or "" when a list is empty. One work
        /// item per calculated column fills budget.DataEntries in parallel, and the caller blocks
        /// until all have finished or one has failed.
        /// </summary>
        void FillDataEntrys(BudgetInfo budget)
        {
            string dep = Departments.Count == 0 ? "" : Departments[0];
            string loc = Locations.Count == 0 ? "" : Locations[0];
            DataTable dtData = bm.GetBudgetDataEntrys(budget.IID, dep, loc);

            // Starts at one so that a worker finishing before the loop ends cannot bring the count
            // to zero and signal the event too early.
            completed = 1;
            budget.DataEntries = new List<BudgetDataEntry>();

            // A new unsignalled event for each fill, so a signal left from an earlier fill cannot
            // release this wait.
            allDone = new System.Threading.ManualResetEvent(false);
            bool calc_ok = false;
            foreach (var col in budget.Columns)
            {
                if (col.NeedCalcColumn)
                {
                    calc_ok = true;
                    // The counter goes up before the item is queued, so the worker's decrement in
                    // Run can never run ahead of the matching increment.
                    System.Threading.Interlocked.Increment(ref completed);
                    ThreadProcessCalc process = new ThreadProcessCalc { Budget = budget, BudgetColumn = col, DtData = dtData, Dep = dep, Loc = loc, CalcRegion = false };
                    System.Threading.ThreadPool.QueueUserWorkItem(Run, process);
                }
            }
            // Gives back the guard unit; if every worker has already finished, this decrement
            // reaches zero and signals the event itself.
            if (System.Threading.Interlocked.Decrement(ref completed) == 0)
            {
                allDone.Set();
            }
            // Without any calculated column nothing is queued, so there is nothing to wait for.
            if (calc_ok)
            {
                // Returns when the count reaches zero, or as soon as Run records the first
                // exception.
                allDone.WaitOne();
            }
            // The first exception raised by any worker is rethrown here on the calling thread.
            if (Error != null)
            {
                throw Error;
            }
        }
        /// <summary>
        /// Looks up the first location in the region map and calculates every member location of
        /// that region. If the key is unknown, the method returns before DataEntries is replaced,
        /// and only dicRegionEntry is cleared.
        /// </summary>
        void FillRegionDataEntrys(BudgetInfo budget)
        {
            string dep = Departments.Count == 0 ? "" : Departments[0];
            string loc = Locations.Count == 0 ? "" : Locations[0];

            Dictionary<string, List<string>> regionLoc = DepartmentAndLocationManager.GetLocationRegion();
            dicRegionEntry = new Dictionary<string, decimal>();
            if (!regionLoc.ContainsKey(loc))
            {
                return;
            }
            // Stored rows for all member locations are fetched at once; CalcDataEntry then picks
            // rows per location with the location-aware GetExistsData.
            DataTable dtData = bm.GetBudgetDataEntrys(budget.IID, dep, regionLoc[loc]);

            completed = 1;
            budget.DataEntries = new List<BudgetDataEntry>();

            allDone = new System.Threading.ManualResetEvent(false);
            bool calc_ok = false;
            foreach (var col in budget.Columns)
            {
                if (col.NeedCalcColumn)
                {
                    // One work item per calculated column per member location. For example, 3
                    // calculated columns and 4 locations queue 12 items, and all of them add into
                    // dicRegionEntry under lockObject.
                    foreach (string l in regionLoc[loc])
                    {
                        calc_ok = true;
                        System.Threading.Interlocked.Increment(ref completed);
                        ThreadProcessCalc process = new ThreadProcessCalc { Budget = budget, BudgetColumn = col, DtData = dtData, Dep = dep, Loc = l, CalcRegion = true };
                        System.Threading.ThreadPool.QueueUserWorkItem(Run, process);
                    }
                }
            }
            if (System.Threading.Interlocked.Decrement(ref completed) == 0)
            {
                allDone.Set();
            }
            if (calc_ok)
            {
                allDone.WaitOne();
            }
            if (Error != null)
            {
                throw Error;
            }
            // Each summed key becomes one entry with a new IID. The entry's location is the region
            // key, not a member location.
            if (dicRegionEntry.Count > 0)
            {
                foreach (string d in dicRegionEntry.Keys)
                {
                    // For example, the key "c|k|3|7|5|Y|False|True|False" yields ColumnIndex 3,
                    // RowIndex 7 and month 5, with CanEdit false, CanSave true and IsNegative
                    // false. Convert.ToBoolean reads back the "True" and "False" text written by
                    // bool concatenation.
                    string[] keys = d.Split(new char[] { '|' });
                    BudgetDataEntry ent = new BudgetDataEntry
                    {
                        BudgetCellIID = new Guid(keys[0]),
                        BudgetColumnIID = new Guid(keys[1]),
                        BudgetData = dicRegionEntry[d],
                        ColumnIndex = Convert.ToInt32(keys[2]),
                        RowIndex = Convert.ToInt32(keys[3]),
                        BudgetIID = budget.IID,
                        BudgetMonth = Convert.ToInt32(keys[4]),
                        BudgetYear = Convert.ToInt32(keys[5]),
                        BudgetDepartment = dep,
                        BudgetLocation = loc,
                        IID = Guid.NewGuid(),
                        CanEdit = Convert.ToBoolean(keys[6]),
                        CanSave = Convert.ToBoolean(keys[7]),
                        IsNegative = Convert.ToBoolean(keys[8]),
                    };
                    budget.DataEntries.Add(ent);
                }
            }

        }
        /// <summary>
        /// Holds the first worker exception only; Run sets it with CompareExchange, so later
        /// failures are dropped.
        /// </summary>
        Exception Error;
        /// <summary>
        /// Worker body for one ThreadProcessCalc. It records the first failure and always releases
        /// its unit of the completed counter.
        /// </summary>
        void Run(object o)
        {
            ThreadProcessCalc process = o as ThreadProcessCalc;
            try
            {
                if (process != null)
                {
                    CalcDataEntry(process.Budget, process.BudgetColumn, process.DtData, process.Dep, process.Loc, process.CalcRegion);
                }
            }
            catch (Exception ex)
            {
                // Only the thread that stores the first exception signals the event, so the
                // waiting thread wakes without waiting for the rest of the work items.
                if (System.Threading.Interlocked.CompareExchange(ref Error, ex, null) == null)
                {
                    allDone.Set();
                }
            }
            finally
            {
                // Runs in finally so that a failed item still counts as done; otherwise the count
                // would never reach zero and WaitOne would block.
                if (System.Threading.Interlocked.Decrement(ref completed) == 0)
                {
                    allDone.Set();
                }
            }
        }
        System.Threading.ManualResetEvent allDone;
        /// <summary>
        /// Argument bag passed through QueueUserWorkItem as object and cast back in Run.
        /// </summary>
        public class ThreadProcessCalc
        {
            public BudgetInfo Budget { get; set; }
            public BudgetColumn BudgetColumn { get; set; }
            public DataTable DtData { get; set; }
            public string Dep { get; set; }
            public string Loc { get; set; }
            public bool CalcRegion { get; set; }
        }
        
        #region Private Methods
        /// <summary>
        /// The JSON round-trip builds a separate copy of the budget, so filtering and new
        /// DataEntries do not touch the caller's instance. Entries are computed on the calling
        /// thread, without workers.
        /// </summary>
        public BudgetInfo GetBudgetByBudgetIID(BudgetInfo budget)
        {
            budget = JsonConvert.DeserializeObject<BudgetInfo>(JsonConvert.SerializeObject(budget));
            FilterColumns(budget, false);
            FilterCells(budget, false);

            FillDataEntrysPreLoad(budget);
            return budget;
        }

        /// <summary>
        /// Same inputs and results as FillDataEntrys, but each calculated column is computed
        /// inline, one after another, so no event or error handling is involved.
        /// </summary>
        void FillDataEntrysPreLoad(BudgetInfo budget)
        {
            string dep = Departments.Count == 0 ? "" : Departments[0];
            string loc = Locations.Count == 0 ? "" : Locations[0];
            DataTable dtData = bm.GetBudgetDataEntrys(budget.IID, dep, loc);

            completed = 0;
            budget.DataEntries = new List<BudgetDataEntry>();
            foreach (var col in budget.Columns)
            {
                if (col.NeedCalcColumn)
                {
                    ThreadProcessCalc process = new ThreadProcessCalc { Budget = budget, BudgetColumn = col, DtData = dtData, Dep = dep, Loc = loc, CalcRegion = false };
                    CalcDataEntry(process.Budget, process.BudgetColumn, process.DtData, process.Dep, process.Loc, process.CalcRegion);
                }
            }
        }
        public object _syncObject = new object();
        DateTime lastDate = DateTime.Now;

        /// <summary>
        /// Finds the stored row for a column, cell, year and month and returns its IID and value.
        /// With no table, no rows or no match, it returns Guid.Empty and 0, which CalcDataEntry
        /// reads as "no stored value". Only the first matching row is used.
        /// </summary>
        private void GetExistsData(DataTable dt, Guid columnIID, Guid cellIID, int year,int month, out Guid IID, out decimal d)
        {
            if (dt == null || dt.Rows.Count == 0)
            {
                IID = Guid.Empty;
                d = 0;
                return;
            }
            DataRow[] drs = dt.Select(string.Format("BudgetColumnIID='{0}' AND BudgetCellIID='{1}' AND BudgetYear={2} AND BudgetMonth={3}", columnIID,cellIID,year,month));
            if (drs.Length > 0)
            {
                IID = new Guid(drs[0]["IID"].ToString());
                d = Convert.ToDecimal(drs[0]["BudgetData"]);
                return;
            }
            IID = Guid.Empty;
            d = 0;
        }
        /// <summary>
        /// Adds a location condition for region mode. Single quotes in the location are doubled so
        /// they stay inside the string literal of the DataTable filter expression.
        /// </summary>
        private void GetExistsData(DataTable dt, Guid columnIID, Guid cellIID, int year,int month,string loc, out Guid IID, out decimal d)
        {
            if (dt == null || dt.Rows.Count == 0)
            {
                IID = Guid.Empty;
                d = 0;
                return;
            }
            DataRow[] drs = dt.Select(string.Format("BudgetColumnIID='{0}' AND BudgetCellIID='{1}' AND BudgetYear={2} AND BudgetMonth={3} AND BudgetLocation='{4}'", columnIID, cellIID, year, month, (loc ?? "").Replace("'", "''")));
            if (drs.Length > 0)
            {
                IID = new Guid(drs[0]["IID"].ToString());
                d = Convert.ToDecimal(drs[0]["BudgetData"]);
                return;
            }
            IID = Guid.Empty;
            d = 0;
        }

        /// <summary>
        /// For each cell that has an account, or that is a Calc cell, it reads the stored value for
        /// the column's month, works out the edit and save flags, applies defaults to fixed and
        /// formula cells that have no stored row, then appends an entry or, in region mode, adds
        /// the value into dicRegionEntry.
        /// </summary>
        private void CalcDataEntry(BudgetInfo budget, BudgetColumn budgetColumn, DataTable dtData, string dep, string loc, bool calcRegion)
        {
            int year;
            int month;
            // Year and month come from the column's BaseMonth taken relative to this calculator's
            // FromYear and FromMonth.
            GetColDate(budgetColumn, out year, out month);
            foreach (var cell in budget.Cells)
            {
                if (bm.CellHasAccount(cell) || cell.CellType == BudgetCellType.Calc)
                {
                    Guid calcIID;
                    decimal d=0;

                    if (calcRegion) GetExistsData(dtData, budgetColumn.IID, cell.IID, year, month, loc, out calcIID, out d);
                    
                    else GetExistsData(dtData, budgetColumn.IID, cell.IID, year, month, out calcIID, out d);

                    // Only Data cells can become editable; saving is allowed when both the column
                    // and the cell allow editing.
                    bool _canEdit=false;
                    if (cell.CellType == BudgetCellType.Data)
                    {
                        _canEdit = budgetColumn.CanEdit && cell.CanEdit;
                    }

                    bool _canSave = budgetColumn.CanEdit && cell.CanEdit;
                    // Static columns are never editable, and in region mode they are also never
                    // saved.
                    if (budgetColumn.IsStaticColumn)
                    {
                        _canEdit = false;
                        if (calcRegion)
                        {
                            _canSave = false;
                        }
                    }
                    // Calc cells override the earlier rules: never editable, always savable.
                    if (cell.CellType == BudgetCellType.Calc)
                    {
                        _canEdit = false;
                        _canSave = true;

                    }
                    // Sign multiplier: -1 when IsNegative is 1, otherwise 1.
                    int a = cell.IsNegative == 1 ? -1 : 1;
                    // A fixed cell with no stored row gets a default only when one of its fixed
                    // departments is selected and one of its fixed locations is selected (or
                    // equals the current location in region mode). For example, Formula "1200"
                    // with a base multiple of 12 and IsNegative 1 gives -100.0000. With no match,
                    // the value stays 0 and the entry is not savable.
                    if (cell.CellIsFixedDepAndLoc() && calcIID.Equals(Guid.Empty))
                    {
                        decimal _value = string.IsNullOrEmpty(cell.Formula) ? decimal.Zero : Convert.ToDecimal(cell.Formula);
                        // FixedFilter must have the form "departments|locations"; without a '|',
                        // _s[1] throws.
                        string[] _s = cell.FixedFilter.Split(new char[] { '|' });
                        List<string> _dep = _s[0].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        List<string> _lcs = _s[1].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        bool hasValidDep = false;
                        foreach (string _p in _dep)
                        {
                            if (Departments.Exists(t => t.Equals(_p, StringComparison.OrdinalIgnoreCase)))
                            {
                                foreach (string _l in _lcs)
                                {
                                    if (calcRegion)
                                    {
                                        // In region mode, the match is against the single member
                                        // location being computed, not the whole selection.
                                        if (!new List<string>{loc}.Exists(t => t.Equals(_l, StringComparison.OrdinalIgnoreCase)))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (!Locations.Exists(t => t.Equals(_l, StringComparison.OrdinalIgnoreCase)))
                                        {
                                            continue;
                                        }
                                    }
                                    hasValidDep = true;
                                    int _base = BudgetDataPush.CalcFixedCellTypeBaseMultiple(cell);
                                    // Repeated matches assign the same value rather than adding to
                                    // it, so overlapping department or location lists do not
                                    // multiply the default.
                                    d = MathExt.Round(Convert.ToDecimal(_value) / _base * a, 4);
                                }
                            }
                        }
                        if (!hasValidDep)
                        {
                            _canSave = false;
                        }
                    }
                    else if (calcIID.Equals(Guid.Empty) && cell.CellType == BudgetCellType.Formula)
                    {
                        d = string.IsNullOrEmpty(cell.Formula) ? decimal.Zero : Convert.ToDecimal(cell.Formula) * a;
                    }
                    // An unsavable formula cell is shown as zero.
                    if (cell.CellType == BudgetCellType.Formula && !_canSave)
                    {
                        d = 0;
                    }
                    // This runs after the zeroing above, so in region mode a formula value still
                    // goes into the total but is not marked savable.
                    if (cell.CellType == BudgetCellType.Formula && calcRegion)
                    {
                        _canSave = false;
                    }
                    
                    // lockObject is static, so this serializes adding entries and updating the
                    // region dictionary across all calculator instances, not just this one.
                    lock (lockObject)
                    {

                        if (calcRegion)
                        {
                            string keyHead = cell.IID.ToString() + "|" + budgetColumn.IID + "|" + budgetColumn.OrderIndex + "|" + cell.OrderIndex + "|" + month + "|" + year + "|" + _canEdit + "|";
                            string keyTail = "|" + (cell.IsNegative == 1);
                            string otherKey = keyHead + !_canSave + keyTail;
                            if (dicRegionEntry.ContainsKey(otherKey))
                            {
                                // The save flag of a fixed cell can differ per location; the
                                // regional total is saved when any location saves it.
                                d += dicRegionEntry[otherKey];
                                dicRegionEntry.Remove(otherKey);
                                _canSave = true;
                            }
                            // For example, location A saves 10 under a True key. Location B, not
                            // savable, with 5, finds that True key as otherKey, takes 15, removes
                            // it and adds 15 back under True. Both locations end in one savable
                            // total of 15.
                            string key = keyHead + _canSave + keyTail;
                            if (!dicRegionEntry.ContainsKey(key))
                            {
                                dicRegionEntry.Add(key, d);
                            }
                            else
                            {
                                dicRegionEntry[key] += d;
                            }
                            // In region mode, nothing is added to DataEntries here;
                            // FillRegionDataEntrys builds the entries later from the dictionary.
                            continue;
                        }
                        // The entry reuses the stored row's IID when one exists and gets a new
                        // Guid otherwise.
                        BudgetDataEntry ent = new BudgetDataEntry
                        {
                            BudgetCellIID = cell.IID,
                            BudgetColumnIID = budgetColumn.IID,
                            BudgetData = d,
                            ColumnIndex = budgetColumn.OrderIndex,
                            RowIndex = cell.OrderIndex,
                            BudgetIID = budget.IID,
                            BudgetMonth = month,
                            BudgetYear = year,
                            BudgetDepartment = dep,
                            BudgetLocation=loc,
                            IID=calcIID == Guid.Empty ? Guid.NewGuid() : calcIID,
                            CanEdit=_canEdit,
                            CanSave=_canSave,
                            IsNegative=cell.IsNegative==1
							
                        };
						
                        budget.DataEntries.Add(ent);
                    }
                }
            }
        }
        static object lockObject = new object();

        /// <summary>
        /// Copies the title texts of the language matching LgId onto each column, and the
        /// description onto each cell. With no break in the loop, the last matching entry wins when
        /// codes repeat.
        /// </summary>
        public void InitLanguage(BudgetInfo budget)
        {
            // Init Column Title
            for (int i = 0; i < budget.Columns.Count; i++)
            {
                if (budget.Columns[i].Languages != null && budget.Columns[i].Languages.Any())
                {
                    for (int j = 0; j < budget.Columns[i].Languages.Count; j++)
                    {
                        if (budget.Columns[i].Languages[j].LanguageCode.Equals(LgId, StringComparison.OrdinalIgnoreCase))
                        {
                            budget.Columns[i].Description = budget.Columns[i].Languages[j].Description;
                            budget.Columns[i].Title1 = budget.Columns[i].Languages[j].Title1;
                            budget.Columns[i].Title2 = budget.Columns[i].Languages[j].Title2;
                            budget.Columns[i].Title3 = budget.Columns[i].Languages[j].Title3;
                        }
                    }
                }
            }

            for (int i = 0; i < budget.Cells.Count; i++)
            {
                if (budget.Cells[i].Languages != null && budget.Cells[i].Languages.Any())
                {
                    for (int j = 0; j < budget.Cells[i].Languages.Count; j++)
                    {
                        if (budget.Cells[i].Languages[j].LanguageCode.Equals(LgId, StringComparison.OrdinalIgnoreCase))
                        {
                            budget.Cells[i].Description = budget.Cells[i].Languages[j].Description;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each column's department and branch filters are expanded to ID lists through the static
        /// caches. A column whose list shares no ID with the selection is removed when needRemove
        /// is true, or made read-only otherwise. An empty filter never restricts. Every column that
        /// is kept then gets its titles filled, falling back to "en-us" when LgId has no language
        /// entry.
        /// </summary>
        private void FilterColumns(BudgetInfo budget, bool needRemove)
        {
            for (int j = 0; j < budget.Columns.Count; j++)
            {
                BudgetColumn col = budget.Columns[j];
                List<string> pIDs_dep = new List<string>() { col.DepartmentFilter };
                List<string> pIDs_loc = new List<string>() { col.BranchFilter };
                if (!string.IsNullOrEmpty(col.DepartmentFilter) && !SelectDepartmentIsIn(GetLeafNodeDepartmentIDsWithCache(pIDs_dep)))
                {
                    if (needRemove)
                    {
                        // After RemoveAt, the next column has moved into slot j, so j is stepped
                        // back to avoid skipping it.
                        budget.Columns.RemoveAt(j);
                        j--;
                        continue;
                    }
                    else
                    {
                        col.CanEdit = false;
                    }
                }
                if (!string.IsNullOrEmpty(col.BranchFilter) && !SelectLocationIsIn(GetLeafNodeLocationIDsWithCache(pIDs_loc)))
                {
                    if (needRemove)
                    {
                        budget.Columns.RemoveAt(j);
                        j--;
                        continue;
                    }
                    else
                    {
                        col.CanEdit = false;
                    }
                }
                int languageIndex = FindDefaultLanguageIndex(col.Languages, LgId, "en-us");
                FillColumnTitle(col, languageIndex);
            }
        }
        /// <summary>
        /// With index -1, placeholders are expanded inside the column's current three titles.
        /// Otherwise the three titles are taken from that language entry and expanded, and its
        /// Description is copied unchanged. The loops with a switch amount to those assignments in
        /// sequence.
        /// </summary>
        public void FillColumnTitle(BudgetColumn col, int languageIndex)
        {
            if (languageIndex == -1)//无语言情况
            {
                for (int i = 0; i < 3; i++)
                {
                    switch (i)
                    {
                        case 0:
                            col.Title1 = GetColumnTitle(col, col.Title1);
                            break;
                        case 1:
                            col.Title2 = GetColumnTitle(col, col.Title2);
                            break;
                        default:
                            col.Title3 = GetColumnTitle(col, col.Title3);
                            break;
                    }

                }
            }
            else//有语言情况
            {
                BudgetColumnLanguage language = col.Languages[languageIndex];
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            col.Title1 = GetColumnTitle(col, language.Title1);
                            break;
                        case 1:
                            col.Title2 = GetColumnTitle(col, language.Title2);
                            break;
                        case 2:
                            col.Title3 = GetColumnTitle(col, language.Title3);
                            break;
                        default:
                            col.Description = language.Description;
                            break;
                    }

                }
            }
        }

        static int FiscalPeriodOffset
        {
            get
            {
                return FRSParam.FrsPeriodOffset;
            }
        }

        private string GetColumnTitle(BudgetColumn col, string title)
        {
            string text = StringExtend.Replace(title, "@Company", FRSParam.FrsCompanyDisplayName);
            text = StringExtend.Replace(text, "@Year", GetColumnTitleYear(col));
            text = StringExtend.Replace(text, "@Month", GetColumnTitleMonth(col));
            text = StringExtend.Replace(text, "@FYear", GetColumnTitleFYear(col));
            text = StringExtend.Replace(text, "@FMonth", GetColumnTitleFMonth(col));
            text = StringExtend.Replace(text, "@Period", GetColumnTitlePeriod(col));
            text = StringExtend.Replace(text, "@FPeriod", GetColumnTitleFPeriod(col));
            text = StringExtend.Replace(text, "@DepartmentNumber", GetColumnTitleDepartmentID(col));
            text = StringExtend.Replace(text, "@LocationNumber", GetColumnTitleLocationID(col));
            text = StringExtend.Replace(text, "@Department", GetColumnTitleDepartment(col));
            text = StringExtend.Replace(text, "@Location", GetColumnTitleLocation(col));
            return StringExtend.Replace(text, "@Today", GetTodayString());
        }

        /// <summary>
        /// Reads the end year-month string as four year digits followed by two month digits, then
        /// shifts back by FiscalPeriodOffset. For example, an offset of 3 and an end month of 2
        /// give month 11 of the previous year, and that year is returned.
        /// </summary>
        private string GetColumnTitleYear(BudgetColumn col)
        {
            string from;
            string to;
            GetColDate(col, out from, out to);
            int year = Convert.ToInt32(to.Substring(0, 4));
            int month = Convert.ToInt32(to.Substring(4, 2));
            DateTime dt = new DateTime(year, month, 1);
            dt = dt.AddMonths(-1 * FiscalPeriodOffset);
            return dt.Year.ToString();
        }

        /// <summary>
        /// Short name of the end month after the FiscalPeriodOffset shift.
        /// </summary>
        private string GetColumnTitleMonth(BudgetColumn col)
        {
            RptDateConvert rdc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromYear;
            int fromMonth;
            int toYear;
            int toMonth;
            rdc.GetMTDDate(col.BaseMonth, col.BaseMonth, out fromYear, out fromMonth, out toYear, out toMonth);
            DateTime dt = new DateTime(toYear, toMonth, 1);
            dt = dt.AddMonths(-1 * FiscalPeriodOffset);
            return string.Format("{0}", RptDateConvert.GetShortMonthString(dt.Month)); 
        }

        private void GetColDate(BudgetColumn col,out string fromym,out string toym)
        {
            RptDateConvert rdc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromYear;
            int fromMonth;
            int toYear;
            int toMonth;
            rdc.GetMTDDate(col.BaseMonth, col.BaseMonth, out fromYear, out fromMonth, out toYear, out toMonth);
            fromym = RptDateConvert.ConvertYMString(fromYear, fromMonth);
            toym = RptDateConvert.ConvertYMString(toYear, toMonth);
        }

        /// <summary>
        /// Uses the start of the range that RptDateConvert returns for the column's BaseMonth;
        /// CalcDataEntry and InitCellData take their year and month from here.
        /// </summary>
        private void GetColDate(BudgetColumn col,out int year,out int month)
        {
            RptDateConvert rdc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromYear;
            int fromMonth;
            int toYear;
            int toMonth;
            rdc.GetMTDDate(col.BaseMonth, col.BaseMonth, out fromYear, out fromMonth, out toYear, out toMonth);
            year=Convert.ToInt32(fromYear);
            month=Convert.ToInt32(fromMonth);
        }

        private string GetColumnTitleFYear(BudgetColumn col)
        {
            string from;
            string to;
            GetColDate(col, out from, out to);
            return to.Substring(0,4);
        }

        /// <summary>
        /// End month number without the shift.
        /// </summary>
        private string GetColumnTitleFMonth(BudgetColumn col)
        {
            RptDateConvert rdc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromYear;
            int fromMonth;
            int toYear;
            int toMonth;
            rdc.GetMTDDate(col.BaseMonth, col.BaseMonth, out fromYear, out fromMonth, out toYear, out toMonth);
            return toMonth.ToString(); ;
        }

        /// <summary>
        /// Shifted period as "M/YYYY", or "M/YYYY - M/YYYY" when the shifted start and end differ;
        /// for example, start and end both month 4 give "4/" followed by the year.
        /// </summary>
        private string GetColumnTitlePeriod(BudgetColumn col)
        {
            RptDateConvert rdc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromYear;
            int fromMonth;
            int toYear;
            int toMonth;
            rdc.GetMTDDate(col.BaseMonth, col.BaseMonth, out fromYear, out fromMonth, out toYear, out toMonth);
            DateTime fromDt = new DateTime(fromYear, fromMonth, 1);
            DateTime toDt = new DateTime(toYear, toMonth, 1);
            fromDt = fromDt.AddMonths(-1 * FiscalPeriodOffset);
            toDt = toDt.AddMonths(-1 * FiscalPeriodOffset);
            if (fromDt.Year == toDt.Year && fromDt.Month == toDt.Month)
            {
                return string.Format("{0}/{1}", fromDt.Month, fromDt.Year);
            }
            return string.Format("{0}/{1} - {2}/{3}", fromDt.Month, fromDt.Year, toDt.Month,toDt.Year);
        }

        private string GetColumnTitleFPeriod(BudgetColumn col)
        {
            RptDateConvert rdc = new RptDateConvert(FromYear, FromMonth, ToYear, ToMonth);
            int fromYear;
            int fromMonth;
            int toYear;
            int toMonth;
            rdc.GetMTDDate(col.BaseMonth, col.BaseMonth, out fromYear, out fromMonth, out toYear, out toMonth);
            if (fromYear == toYear && fromMonth == toMonth)
            {
                return string.Format("{0}/{1}", fromMonth, fromYear);
            }
            return string.Format("{0}/{1} - {2}/{3}", fromMonth, fromYear, toMonth, toYear);
        }

        /// <summary>
        /// An explicit column filter is shown as written; an empty filter or the literal
        /// "NullForAuto" falls back to the selected departments' IDs, or "All". DepartmentFilter
        /// must not be null here, since Trim is called on it.
        /// </summary>
        private string GetColumnTitleDepartmentID(BudgetColumn col)
        {
            string txt = "All";
			
            if (col.DepartmentFilter.Trim() != "" && col.DepartmentFilter.Trim() != "NullForAuto")
            {
                txt = col.DepartmentFilter.Trim();
            }
            else
            {
                txt = GetTitleDepartmentID();
            }
            return txt;
        }
		
        private string GetTitleDepartmentID()
        {
            string txt = GetLeafNodeDepartmentID(Departments);
            if (txt == "")
            {
                txt = "All";
            }
            return txt;
        }

        /// <summary>
        /// A row is a leaf when no row in its own subtree table names it as PID. For example, A
        /// with children B and C yields "B,C". IDs already collected are skipped, and an empty
        /// input or no rows gives "".
        /// </summary>
        private string GetLeafNodeDepartmentID(List<string> pidList)
        {
            if (pidList == null || pidList.Count <= 0)
            {
                return "";
            }
            string txt = "";

            foreach (string pid in pidList)
            {
                DataTable dt = FRPTService.GetDepartmentsTreeDataWithAllChild(pid);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Wrapping both sides in commas makes the duplicate check whole-ID, so ID
                        // "1" is not found inside "11".
                        if (dt.Select("PID='" + dr["ID"].ToString() + "'").Length == 0 && ("," + txt + ",").IndexOf("," + dr["ID"].ToString() + ",") < 0)
                        {
                            txt = txt + "," + dr["ID"].ToString();
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(txt))
            {
                // Drops the leading comma left by the first append.
                txt = txt.Substring(1);
            }

            return txt;
        }

		
        private string GetColumnTitleLocationID(BudgetColumn col)
        {
            string txt = "All";
			
            if (col.BranchFilter.Trim() != "" && col.BranchFilter.Trim() != "NullForAuto")
            {
                txt = col.BranchFilter.Trim();
            }
            else
            {
                txt = GetTitleLocationID();
            }
            return txt;
        }
		
        private string GetTitleLocationID()
        {
            string txt = GetLeafNodeLocationID(Locations);
            if (txt == "")
            {
                txt = "All";
            }
            return txt;
        }

        /// <summary>
        /// Same leaf search as the department version, over location subtree tables.
        /// </summary>
        private string GetLeafNodeLocationID(List<string> pidList)
        {
            if (pidList == null || pidList.Count <= 0)
            {
                return "";
            }
            string txt = "";

            foreach (string pid in pidList)
            {
                DataTable dt = FRPTService.GetLocationsTreeDataWithAllChild(pid);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dt.Select("PID='" + dr["ID"].ToString() + "'").Length == 0 && ("," + txt + ",").IndexOf("," + dr["ID"].ToString() + ",") < 0)
                        {
                            txt = txt + "," + dr["ID"].ToString();
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(txt))
            {
                txt = txt.Substring(1);
            }

            return txt;
        }



        /// <summary>
        /// Shows the name of the column's own department filter, or otherwise the joined names of
        /// the selection.
        /// </summary>
        private string GetColumnTitleDepartment(BudgetColumn col)
        {
            string txt = "All";

            if (col.DepartmentFilter.Trim() != "" && col.DepartmentFilter.Trim() != "NullForAuto")
            {
                txt = FRPTService.GetDepartmentName(col.DepartmentFilter.Trim());
            }
            else
            {
                txt = GetTitleDepartment();
            }
            return txt;
        }
        /// <summary>
        /// Joins the names of the non-blank selected departments with commas; when none are usable
        /// it returns "All".
        /// </summary>
        private string GetTitleDepartment()
        {
            string txt = "";
            foreach (string d in Departments)
            {
                if (d.Trim() != "")
                {
                    txt = txt + "," + FRPTService.GetDepartmentName(d.Trim());
                }
            }
            if (txt != "")
            {
                return txt.Substring(1);
            }
            return "All";
        }
        private string GetColumnTitleLocation(BudgetColumn col)
        {
            string txt = "All";

            if (col.BranchFilter.Trim() != "" && col.BranchFilter.Trim() != "NullForAuto")
            {
                txt = FRPTService.GetLocationName(col.BranchFilter.Trim());
            }
            else
            {
                txt = GetTitleLocation();
            }
            return txt;
        }
        /// <summary>
        /// Joins the names of the non-blank selected locations with commas, or returns "All".
        /// </summary>
        private string GetTitleLocation()
        {
            string txt = "";
            foreach (string l in Locations)
            {
                if (l.Trim() != "")
                {
                    txt = txt + "," + FRPTService.GetLocationName(l.Trim());
                }
            }
            if (txt != "")
            {
                return txt.Substring(1);
            }
            return "All";
        }
        /// <summary>
        /// Result looks like "&lt;month name&gt; 5, &lt;year&gt;", built from GetMonthString and
        /// the offset-adjusted day and year.
        /// </summary>
        private string GetTodayString()
        {
            // UtcOffset is in minutes and is subtracted from the current UTC time.
            DateTime dt = DateTime.UtcNow;
            dt = dt.AddMinutes(-1 * UtcOffset);
            string month = RptDateConvert.GetMonthString(dt.Month);
            return string.Format("{0} {1}, {2}", month, dt.Day, dt.Year);
        }

        /// <summary>
        /// 取得末级子节点部门ID列表
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<string> GetLeafNodeDepartmentIDsWithCache(List<string> list)
        {
            // Despite the name, every ID in each subtree table is returned, parents included, with
            // no leaf filtering. "ALL" uses the linked-child query. Results are cached per key,
            // case-insensitively, in a static dictionary shared by all instances. AddRange copies
            // the cached IDs, so callers cannot change the cache through the returned list, and
            // the same ID can appear twice when the keys overlap.
            List<string> returnVal = new List<string>();
            if (list == null || list.Count <= 0)
            {
                return returnVal;
            }

            foreach (string pid in list)
            {
                if (pid != null)
                {
                    List<string> tempVal = null;
                    // The static lock makes the check-then-load step atomic, so two threads cannot
                    // both query and store the same key.
                    lock (lockObj)
                    {
                    if (_DepartmentIDs == null) _DepartmentIDs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                    if (_DepartmentIDs.ContainsKey(pid))
                    {
                        tempVal = _DepartmentIDs[pid];
                    }
                    else
                    {
                        tempVal = new List<string>();
                        DataTable dt;
                        if (pid.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                        {
                            dt = FrsCalculator.FRPTService.GetDepartmentsTreeDataWithAllLinkedChild();
                        }
                        else
                        {
                            dt = FrsCalculator.FRPTService.GetDepartmentsTreeDataWithAllChild(pid);
                        }
                        if (dt != null)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                tempVal.Add(dr["ID"].ToString());
                            }
                        }
                        _DepartmentIDs[pid] = tempVal;
                    }
                    }
                    returnVal.AddRange(tempVal);
                    
                }
            }
            return returnVal;
        }

        /// <summary>
        /// 取得末级地点ID列表
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<string> GetLeafNodeLocationIDsWithCache(List<string> list)
        {
            // Same lookup and caching as the department version, against the static _LocationIDs
            // dictionary.
            List<string> returnVal = new List<string>();
            if (list == null || list.Count <= 0)
            {
                return returnVal;
            }
            foreach (string pid in list)
            {
                if (pid != null)
                {
                    List<string> tempVal = null;
                    if (_LocationIDs == null) _LocationIDs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                    if (_LocationIDs.ContainsKey(pid))
                    {
                        tempVal = _LocationIDs[pid];
                    }
                    else
                    {
                        tempVal = new List<string>();
                        DataTable dt;
                        if (pid.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                        {
                            dt = FrsCalculator.FRPTService.GetLocationsTreeDataWithAllLinkedChild();
                        }
                        else
                        {
                            dt = FrsCalculator.FRPTService.GetLocationsTreeDataWithAllChild(pid);
                        }
                        if (dt != null)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                tempVal.Add(dr["ID"].ToString());
                            }
                        }
                        _LocationIDs[pid] = tempVal;
                    }
                    returnVal.AddRange(tempVal);
                    
                }
            }
            return returnVal;
        }


        /// <summary>
        /// The first exact match for code wins. Failing that, the last defaultCode entry seen is
        /// used, and with neither it returns -1. For example, [fr, en-us, de] gives 2 for "de", 1
        /// for "ja", and -1 for a null list.
        /// </summary>
        int FindDefaultLanguageIndex(List<BudgetColumnLanguage> list, string code, string defaultCode)
        {
            int index = -1;
            int defaultIndex = -1;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    var item = list[i];
                    //语言优先级，指定语言，en-us
                    if (item.LanguageCode.Equals(defaultCode))
                    {
                        if (index == -1)
                        {
                            defaultIndex = i;
                        }
                    }
                    if (item.LanguageCode.Equals(code))
                    {
                        index = i;
                        break;
                    }

                }
            }
            if (index == -1 && defaultIndex != -1)
            {
                index = defaultIndex;
            }
            return index;
        }



        /// <summary>
        /// True when the selection is exactly one "ALL", when the filter expanded to nothing, or
        /// when any selected location appears in p, compared case-insensitively.
        /// </summary>
        private bool SelectLocationIsIn(List<string> p)
        {
            if (Locations.Count == 1 && Locations[0].Equals("ALL", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (p.Count == 0)
            {
                return true;
            }
            foreach (string d in Locations)
            {
                foreach (string v in p)
                {
                    if (v.Equals(d, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as SelectLocationIsIn, applied to Departments.
        /// </summary>
        private bool SelectDepartmentIsIn(List<string> p)
        {
            if (Departments.Count == 1 && Departments[0].Equals("ALL", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (p.Count == 0)
            {
                return true;
            }
            foreach (string d in Departments)
            {
                foreach (string v in p)
                {
                    if (v.Equals(d, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fixed department and location cells have their filters cleared first, so they are never
        /// restricted here; CalcDataEntry checks them against FixedFilter instead. Other cells are
        /// removed or made read-only by the same rule as columns.
        /// </summary>
        private void FilterCells(BudgetInfo budget, bool needRemove)
        {
            for (int j = 0; j < budget.Cells.Count; j++)
            {
                BudgetCell col = budget.Cells[j];
                if (col.CellIsFixedDepAndLoc())
                {
                    col.DepartmentFilter = col.BranchFilter = String.Empty;
                }
                List<string> pIDs_dep = new List<string>() { col.DepartmentFilter };
                List<string> pIDs_loc = new List<string>() { col.BranchFilter };
                if (!string.IsNullOrEmpty(col.DepartmentFilter) && !SelectDepartmentIsIn(GetLeafNodeDepartmentIDsWithCache(pIDs_dep)))
                {
                    if (needRemove)
                    {
                        budget.Cells.RemoveAt(j);
                        j--;
                        continue;
                    }
                    else
                    {
                        col.CanEdit = false;
                    }
                }
                if (!string.IsNullOrEmpty(col.BranchFilter) && !SelectLocationIsIn(GetLeafNodeLocationIDsWithCache(pIDs_loc)))
                {
                    if (needRemove)
                    {
                        budget.Cells.RemoveAt(j);
                        j--;
                        continue;
                    }
                    else
                    {
                        col.CanEdit = false;
                    }
                }
            }
        }



        /// <summary>
        /// A lone "ALL" is replaced by the user's budget departments and locations when a user IID
        /// is given. Both lists are then expanded through the trees before the detail fill.
        /// </summary>
        private void GetDataEntrys(BudgetInfo budget, string userIID)
        {
            if (Departments != null && Departments.Count == 1 && Departments[0].Equals("ALL", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(userIID))
            {
                Departments = FrsCalculator.FRPTService.GetUserBudgetDepartment(userIID);
            }
            if (Locations != null && Locations.Count == 1 && Locations[0].Equals("ALL", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(userIID))
            {
                Locations = FrsCalculator.FRPTService.GetUserBudgetLocation(userIID);
            }

            List<string> deps = GetLeafNodeDepartmentIDs(Departments, DepartmentTree);
            List<string> locs = GetLeafNodeLocationIDs(Locations, LocationTree);
            if (deps == null)
            {
                return;
            }
            if (locs == null)
            {
                return;
            }
            FillDetailDataEntrys(budget, deps, locs);
        }

        /// <summary>
        /// "ALL" assigns the tree's own ListLinked list, dropping IDs gathered for earlier entries.
        /// Later entries are then added into that same list through the ref parameter.
        /// </summary>
        public static List<string> GetLeafNodeDepartmentIDs(List<string> list, DLTreeNode department)
        {
            List<string> returnVal = new List<string>();
            if (list == null || list.Count <= 0)
            {
                return returnVal;
            }

            foreach (string pid in list)
            {
                if (pid!=null)
                {
                    if (pid.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                    {
                        returnVal = department.ListLinked;
                    }
                    else
                    {
                        department.FindChildLinkedNodes(new List<string>() { pid }, ref returnVal);
                    }
                }

            }
            return returnVal;
        }

        /// <summary>
        /// Same expansion as the department version, over the location tree.
        /// </summary>
        public static List<string> GetLeafNodeLocationIDs(List<string> list, DLTreeNode location)
        {
            List<string> returnVal = new List<string>();
            if (list == null || list.Count <= 0)
            {
                return returnVal;
            }
            foreach (string pid in list)
            {
                if (pid != null)
                {
                    if (pid.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                    {
                        returnVal = location.ListLinked;
                    }
                    else
                    {
                        location.FindChildLinkedNodes(new List<string>() { pid }, ref returnVal);
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Loads stored values for all expanded departments and locations, plus the per-cell
        /// account splits; an empty list leaves that condition out. It then queues one InitCellData
        /// per calculated column and polls until all have finished. DataEntries is left empty, and
        /// the results are held in CacheNumberDataEntrys.
        /// </summary>
        private void FillDetailDataEntrys(BudgetInfo budget, List<string> deps, List<string> locs)
        {
           
            budget.DataEntries = new List<BudgetDataEntry>();
            
            DataTable dtData = bm.GetBudgetAllDataEntrys(budget.IID, deps, locs);
            string sql = string.Format("select * from BudgetDepAndLocAccount where budgetiid='{0}'", budget.IID);
            if (deps.Count > 0)
            {
                sql += string.Format(" and departmentid in ({0})", bm.GetListSQL(deps));
            }
            if (locs.Count > 0)
            {
                sql += string.Format(" and locationid in ({0})", bm.GetListSQL(locs));
            }
            DataTable dtAccounts = FrsCalculator.FRPTService.GetDataTableBySQL(sql);
            budget.CacheNumberDataEntrys = new Dictionary<long, Dictionary<string, decimal>>();
            // Stored before the workers start, because InitCellData and the rendering code read
            // the budget through _budget.
            _budget = budget;
            foreach (var col in budget.Columns)
            {
                if (col.NeedCalcColumn)
                {
                    // Incremented before queuing so the polling loop cannot see zero while items
                    // are still pending.
                    System.Threading.Interlocked.Increment(ref _initCellCount);
                    InitCellParam param = new InitCellParam();
                    param.dtData = dtData;
                    param.dtAccounts = dtAccounts;
                    param.budgetColumn = col;
                    System.Threading.ThreadPool.QueueUserWorkItem(InitCellData, param);
                }
            }
            while (_initCellCount > 0)
            {
                System.Threading.Thread.Sleep(RENDER_THREADS);
            }

        }
        /// <summary>
        /// Passed to the thread pool boxed as object and unboxed in InitCellData.
        /// </summary>
        private struct InitCellParam
        {
            public DataTable dtData { get; set; }
            public BudgetColumn budgetColumn { get; set; }
            public DataTable dtAccounts { get; set; }
        }
        private int _initCellCount=0;
        /// <summary>
        /// For each stored row of this column, it finds the account split for that department,
        /// location, cell and month. If no split rows exist, it uses the cell's own accounts,
        /// memoized per key for this call. Each split adds value × percentage / 100, rounded to 2
        /// places, under its FullAccount. For example, 1000 split 60 and 40 adds 600.00 and 400.00;
        /// Calc cells are summed whole under one key.
        /// </summary>
        private void InitCellData(object obj)
        {
            InitCellParam param = (InitCellParam)obj;
            DataTable dtData = param.dtData;
            BudgetColumn col = param.budgetColumn;
            DataTable dtAccounts = param.dtAccounts;
            int year;
            int month;
            GetColDate(col, out year, out month);
            // Month is zero-padded to two digits, so month 3 gives the year followed by "03",
            // matching the AYM column in dtAccounts.
            string aym = year.ToString() + month.ToString().PadLeft(2, '0');
            Dictionary<string, List<BudgetAccount>> dicCache = new Dictionary<string, List<BudgetAccount>>();
            foreach (var cell in _budget.Cells)
            {
                if (bm.CellHasAccount(cell) || cell.CellType == BudgetCellType.Calc)
                {
                    foreach (DataRow dr in dtData.Select(string.Format("BUDGETCOLUMNIID='{0}' AND BUDGETCELLIID='{1}' AND BudgetYear={2} AND BudgetMonth={3}", col.IID, cell.IID, year, month)))
                    {
                        List<BudgetAccount> accounts = new List<BudgetAccount>();
                        decimal d = (decimal)dr["BudgetData"];
                        
                        if (cell.CellType != BudgetCellType.Calc)
                        {
                            string dep = dr["BudgetDepartment"].ToString();
                            string loc = dr["BudgetLocation"].ToString();
                            string key = dep + "@" + loc + "@" + cell.IID.ToString() + "@" + aym;
                            if (!dicCache.ContainsKey(key))
                            {
                                
                                DataRow[] rows = dtAccounts.Select(string.Format("BudgetCellIID='{0}' and DepartmentID='{1}' and LocationID='{2}' and AYM='{3}'", cell.IID, dep, loc, aym));
                                if (rows.Length > 0)
                                {
                                    accounts = new List<BudgetAccount>();
                                    foreach (DataRow drr in rows)
                                    {
                                        BudgetAccount ent = new BudgetAccount
                                        {
                                            Account = drr["Account"].ToString(),
                                            SubAccount = drr["SubAccount"].ToString(),
                                            FullAccount = drr["FullAccount"].ToString(),
                                            Percentages = drr["Percentages"].ToString(),
                                            BudgetCellIID = new Guid(drr["BudgetCellIID"].ToString())
                                        };
                                        accounts.Add(ent);
                                    }
                                }
                                else
                                {
                                    accounts = cell.Accounts;
                                }
                                dicCache.Add(key, accounts);
                            }
                            else
                            {
                                accounts = dicCache[key];
                            }

                        }

                        Guid cellIID = (Guid)dr["BudgetCellIID"];
                        Guid budgetColumnIID = (Guid)dr["BudgetColumnIID"];
                        long pKey = BudgetFormula.GetHashKey(cellIID, budgetColumnIID);

                        Dictionary<string, decimal> valueDic = null;
                        // The lock only guards creating the inner dictionary. Each worker handles
                        // one column, and pKey includes the column IID from rows selected for that
                        // column, so each inner dictionary is filled by one worker.
                        lock (lockObj)
                        {
                            if (!_budget.CacheNumberDataEntrys.TryGetValue(pKey, out valueDic))
                            {
                                valueDic = new Dictionary<string, decimal>();
                                _budget.CacheNumberDataEntrys.Add(pKey, valueDic);
                            }
                        }
                        if (cell.CellType == BudgetCellType.Calc)
                        {
                            // Calc cells have no accounts, so their value is keyed by month,
                            // column and cell together.
                            string fullAccount = aym + budgetColumnIID.ToString() + cellIID.ToString();
                            if (!valueDic.ContainsKey(fullAccount))
                            {
                                valueDic.Add(fullAccount, d);
                            }
                            else
                            {
                                valueDic[fullAccount] += d;
                            }
                        }
                        else
                        {
                            foreach (BudgetAccount acc in accounts)
                            {
                                string fullAccount = acc.FullAccount;
                                // Percentages is stored as text such as "33.333", giving 0.33333;
                                // a 1000 value then contributes 333.33.
                                decimal percentage = Convert.ToDecimal(acc.Percentages) / 100;
                                decimal v = Math.Round(d * percentage, 2);
                                if (!valueDic.ContainsKey(fullAccount))
                                {
                                    valueDic.Add(fullAccount, v);
                                }
                                else
                                {
                                    valueDic[fullAccount] += v;
                                }
                            }
                        }
                    }
                }
            }
            // Tells the polling loop in FillDetailDataEntrys that this column is done.
            System.Threading.Interlocked.Decrement(ref _initCellCount);
        }
        #endregion

        #region Pre Init Cell Data

        /// <summary>
        /// Same as GetColDate, but measured from the current local month instead of the
        /// calculator's range.
        /// </summary>
        public static void GetColumnDate(int baseMonth, out int year, out int month)
        {
            RptDateConvert rdc = new FI.FIC.FrsCalculator.RptDateConvert(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Month);
            int fromYear;
            int fromMonth;
            int toYear;
            int toMonth;
            rdc.GetMTDDate(baseMonth, baseMonth, out fromYear, out fromMonth, out toYear, out toMonth);
            year = Convert.ToInt32(fromYear);
            month = Convert.ToInt32(fromMonth);
        }
        #endregion

        #region summary table
        BudgetInfo _budget;
        public List<HtmlTableRow> Rows { get; set; }
        public List<BudgetRow> Added { get; set; }
        /// <summary>
        /// When zero or above, rows whose cell Level is greater than this value are hidden and
        /// their parent's toggle shows the expand image.
        /// </summary>
        public int Level { get; set; }
        public string AccountLabel { get; set; }
        public bool HasAccount { get; set; }
        public List<int> Levels { get; set; }
        public int MaxLevel { get; set; }
       

        /// <summary>
        /// Needs _budget from a detail load. It attaches sorted department and location accounts to
        /// each cell, limits the render lists to the selection, and renders the visible cells in
        /// parallel. It then appends the collected rows to Rows, sorted by RowIndex and SubIndex,
        /// adding indentation and collapse controls. Rows, Added, Levels and MaxLevel are reset on
        /// each call.
        /// </summary>
        public List<HtmlTableRow> GetBudgetHtmlRows()
        {
            Rows = new List<HtmlTableRow>();
            Added = new List<BudgetRow>();
            HasAccount = false;
            Levels = new List<int>();
            MaxLevel = -1;
            List<BudgetDepAndLocAccount> accounts = BudgetManager.GetDepAndLocAccounts(_budget.IID);
            var g = accounts.GroupBy(m => m.BudgetCellIID);

            foreach (var cell in _budget.Cells)
            {
                var c = g.FirstOrDefault(m => m.Key == cell.IID);
                cell.DepAndLocAccounts.Clear();
                if (c != null)
                {
                    cell.DepAndLocAccounts.AddRange(c.OrderBy(m => m.Account).ThenBy(m => m.SubAccount).ToList());
                }
                if (cell.Accounts != null)
                {
                    var acc = cell.Accounts.OrderBy(m => m.Account).ThenBy(m => m.SubAccount).ToList();
                    cell.Accounts.Clear();
                    cell.Accounts.AddRange(acc);
                }
            }
            // The render lists come from saved account rows. They are narrowed to the selection
            // unless it contains "ALL" anywhere, a looser rule than the single-"ALL" check in
            // SelectDepartmentIsIn.
            RenderDepartments = accounts.Select(m => m.DepartmentID).Distinct().ToList();
            RenderLocations = accounts.Select(m => m.LocationID).Distinct().ToList();
            if (Departments != null && !Departments.Contains("ALL", StringComparer.OrdinalIgnoreCase))
            {
                RenderDepartments = RenderDepartments.Intersect(Departments, StringComparer.OrdinalIgnoreCase).ToList();
            }
            if (Locations != null && !Locations.Contains("ALL", StringComparer.OrdinalIgnoreCase))
            {
                RenderLocations = RenderLocations.Intersect(Locations, StringComparer.OrdinalIgnoreCase).ToList();
            }

            // Built from the reversed cell list, so Pop returns cells in budget order.
            Stack<BudgetCell> cells = new Stack<BudgetCell>(_budget.Cells.Reverse<BudgetCell>());

            Stack<System.Threading.Thread> stacks = new Stack<System.Threading.Thread>();
            int row = 0;
            //读取服务端数据
            DLTreeNode department = DLTreeNode.LoadFromDataTable(FRPTService.GetAllDepartment());
            DLTreeNode location = DLTreeNode.LoadFromDataTable(FRPTService.GetAllLocation());

            // One cache instance is shared by all render threads.
            BudgetCache cache = new BudgetCache();

			for (int i = 0; i < RENDER_THREADS; i++)
            {
                System.Threading.Thread t = new System.Threading.Thread(() =>
                {
                    // This Count check runs outside the lock; the check inside the lock decides
                    // whether a cell is actually taken.
                    while (cells.Count > 0)
                    {
                        BudgetCell r = null;
                        int rowNo = 0;
                        lock (cells)
                        {
                            if (cells.Count > 0)
                            {
                                r = cells.Pop();
                                // The row number is taken inside the lock, so each popped cell
                                // gets its own increasing number, and FillRow receives that copy.
                                rowNo = System.Threading.Interlocked.Increment(ref row);
                            }
                        }
                        // Hidden cells still take a row number, so numbering follows the cell
                        // position rather than the visible row count.
                        if (r != null && r.Visible == 1)
                        {
                            FillRow(r, rowNo, department, location, cache);
                        }
                    }
                });
                stacks.Push(t);
                t.Start();
            }
            // Waits for every render thread before Added is read and sorted.
            while (stacks.Count > 0)
            {
                stacks.Pop().Join();
            }

            // The list is sorted ascending and then reversed into a stack, so pops come back in
            // ascending order.
            Stack<BudgetRow> orderedAdded = new Stack<BudgetRow>(Added.OrderBy(m => m.RowIndex).ThenBy(m => m.SubIndex).ToList().Reverse<BudgetRow>());
            for (int i = 0; i < RENDER_THREADS; i++)
            {
                System.Threading.Thread t = new System.Threading.Thread(() =>
                {
                    while (orderedAdded.Count > 0)
                    {
                        BudgetRow br = null;
                        lock (orderedAdded)
                        {
                            if (orderedAdded.Count > 0)
                            {
                                br = orderedAdded.Pop();
                                // Rows are appended inside the lock so Rows keeps the sorted order,
                                // and the indent work below runs in the same order.
                                Rows.Add(br.Row);
                            }
                            if (br != null)
                            {
                                if (br.RowSpan > 0 || br.Cell != null)
                                {
                                    AddIndentAndLevel(br.Cell, br.RenderRow, br.RowSpan, br.RowIndex, out br.LastCollapse);
                                }
                            }
                        }
                    }
                });
                stacks.Push(t);
                t.Start();
            }
            while (stacks.Count > 0)
            {
                stacks.Pop().Join();
            }

            Levels.Sort();
            return Rows;
        }


        int rowThreadCount;
        /// <summary>
        /// Creates a renderer for the row, passing this calculator, the budget, both trees and the
        /// shared cache.
        /// </summary>
        private void FillRow(BudgetCell r, int row, DLTreeNode department, DLTreeNode location, BudgetCache cache)
        {
            BudgetRender brender = new BudgetRender(this, _budget, department, location);
            brender.FillRowBegin(row, r, cache);
            System.Threading.Interlocked.Decrement(ref rowThreadCount);
        }

        /// <summary>
        /// Prepends an indent span (cell.Indent px) to the first table cell. When no row is given,
        /// it uses the highest SubIndex row for that RowIndex. It inserts a leading cell spanning
        /// rowSpan rows, records the level, and hides rows deeper than Level. For example, Level 1
        /// hides a level-2 row and switches the parent's toggle to the expand image. A row without
        /// cells is left unchanged.
        /// </summary>
        private void AddIndentAndLevel(BudgetCell cell, HtmlTableRow row, int rowSpan, int _currentRow, out HtmlImage _lastCollapse)
        {
            HtmlGenericControl d = new HtmlGenericControl("span");
            d.Style["padding-left"] = cell.Indent.ToString() + "px";
            HtmlTableRow r = row;
            if (r == null)
            {
                r = Added.Where(m => m.RowIndex == _currentRow).OrderByDescending(m => m.SubIndex).First().Row;
            }
            if (r.Cells.Count > 0)
            {
                r.Cells[0].Controls.AddAt(0, d);
                HtmlTableCell c = new HtmlTableCell();
                c.RowSpan = rowSpan;
                // The level attribute must be set before AddPrevLevel, which reads it from this
                // row and from the previous one.
                r.Attributes["level"] = cell.Level.ToString();
                AddPrevLevel(r, out _lastCollapse);
                r.Controls.AddAt(0, c);
                if (this.Level >= 0 && cell.Level > this.Level)
                {
                    r.Style["display"] = "none";

                    if (_lastCollapse != null)
                    {
                        _lastCollapse.Src = "../image/expand1.gif";
                    }

                }
                else
                {
                    r.Style["display"] = "";
                }
            }
            else
            {
                _lastCollapse = null;
            }


        }



        /// <summary>
        /// When the previous row is shallower, adds a clickable collapse image to that row's first
        /// cell, indented prevLevel × 16 px (level 2 gives 32px). The image is returned so the
        /// caller can switch it to expand.
        /// </summary>
        private void AddPrevLevel(HtmlTableRow row, out HtmlImage _lastCollapse)
        {
            _lastCollapse = null;
            HtmlTableRow prevRow = GetPrevRow(row);
            if (prevRow != null)
            {
                int prevLevel = Convert.ToInt32(prevRow.Attributes["level"]);
                int currentLevel = Convert.ToInt32(row.Attributes["level"]);
                if (prevLevel < currentLevel)
                {

                    HtmlTableCell c = prevRow.Cells[0];
                    HtmlGenericControl div = new HtmlGenericControl("div");
                    div.Style["padding-left"] = (prevLevel * 16).ToString() + "px";
                    _lastCollapse = new HtmlImage();
                    _lastCollapse.Src = "../image/collapse1.gif";
                    _lastCollapse.Attributes["onclick"] = "OnExpandCollapse(this)";
                    div.Controls.Add(_lastCollapse);

                    c.Controls.Add(div);

                }
            }
        }

        /// <summary>
        /// Walks Added in RowIndex order and returns the last row before this one whose related
        /// attribute is not "1". It returns null when the row is first or not in Added; OrderBy is
        /// stable, so rows with equal RowIndex keep their insertion order.
        /// </summary>
        private HtmlTableRow GetPrevRow(HtmlTableRow row)
        {
            HtmlTableRow prevRow = null;
            bool findIt = false;
            foreach (var r in Added.OrderBy(m => m.RowIndex).ToList())
            {
                var ro = r.Row;
                if (ro != row)
                {
                    if (ro.Attributes["related"] != "1")
                    {
                        prevRow = ro;
                    }
                }
                else
                {
                    findIt = true;
                    break;
                }
            }
            if (findIt)
            {
                return prevRow;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Process-wide caches of expanded IDs per filter key, shared by all instances and compared
        /// case-insensitively.
        /// </summary>
        static Dictionary<string, List<string>> _DepartmentIDs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        static Dictionary<string, List<string>> _LocationIDs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Static lock guarding the department cache and the creation of inner
        /// CacheNumberDataEntrys dictionaries across all instances.
        /// </summary>
        static readonly object lockObj = new object();
    }
}
