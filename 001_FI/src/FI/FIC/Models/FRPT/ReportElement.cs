/*
 * Abstract base for report elements that holds shared display and filter settings and loads them
 * from a database row. A constructor given a non-empty ID loads the element through LoadData.
 * LoadData asks the derived class for its main row via GetMainDataTable, copies the columns in
 * InitObjData, attaches account filters and then runs DoOtherDataLoad. Account filters are keyed
 * by report, row and column IDs, and derived classes supply the row and column IDs through
 * GetRowInnerID and GetColInnerID. FillAccountTable writes the filters back into a table shaped by
 * CreateAccountTable, using the same column names the loaders read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml.Serialization;
using System.Data.OracleClient;
using FI.FIC.FrsCalculator;
using FI.FIC.Contracts.DataObjects.FRS;
using System.Web;
using System.Linq.Expressions;
using FI.Fifrs.DataProviders.Common;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 该类是个抽象基类，定义并实现了报表元素共有的属性与方法。
    /// </summary>
    [Serializable]
    public abstract class ReportElement
    {
        //以下为此类的私有成员

        #region Fields

        private Guid _InnerID = Guid.Empty;
        /// <summary>
        /// Starts equal to InnerID and is only reset by the constructors and by a failed load.
        /// Setting InnerID does not change it.
        /// </summary>
        private Guid _OldInnerID = Guid.Empty;

        private bool _Visible = true;
        private string _Formula = "";
        private string _BranchFilter = "";
        private string _DepartmentFilter = "";
        private string _Description = "";

        private List<AccountFilter> _AccountFilters = new List<AccountFilter>();

        /// <summary>
        /// Defaults to 1 for new elements; a successful load replaces it with the stored
        /// OrderIndex.
        /// </summary>
        protected int _OrderIndex = 1;
      
        protected Report _Owner;
        /// <summary>
        /// Stays true until LoadData(DataRow) finishes all of its steps.
        /// </summary>
        protected bool _IsNew = true;

        #endregion Fields

        #region Construtors

        /// <summary>
        /// Creates a new, unsaved element with a fresh GUID; nothing is read from storage.
        /// </summary>
        protected internal ReportElement(Report owner)
        {
            _Owner = owner;
            _IsNew = true;
            _InnerID = Guid.NewGuid();
            _OldInnerID = _InnerID;
        }

        /// <summary>
        /// An empty GUID marks the element as new without any query, and any other ID is loaded at
        /// once. LoadData calls GetMainDataTable and other virtual members from here, so derived
        /// overrides run before the derived constructor body. Those overrides can only rely on
        /// state that exists before this base constructor runs.
        /// </summary>
        protected internal ReportElement(Report owner, Guid innerid)
        {
            _Owner = owner;

            _InnerID = innerid;
            _OldInnerID = _InnerID;

            Guid oid = Guid.Empty ;
            if (oid.Equals(innerid))
            {
                _IsNew = true;
            }
            else
            {
                LoadData();
            }
        }

        /// <summary>
        /// Leaves _Owner null unless a derived class sets it. LoadAccountFilters and
        /// FillAccountTable read Owner, so they need it set first.
        /// </summary>
        protected internal ReportElement()
        {
        }

        /// <summary>
        /// Works like the ID constructor, but the caller supplies the row, so no main-table query
        /// is made. A null row resets the element to new with an empty ID.
        /// </summary>
        protected internal ReportElement(Report owner, Guid innerid, DataRow datarow)
        {
            _Owner = owner;

            _InnerID = innerid;
            _OldInnerID = _InnerID;

            Guid oid = Guid.Empty;
            if (oid.Equals(innerid))
            {
                _IsNew = true;
            }
            else
            {
                LoadData(datarow);
            }
        }
        
        #endregion Construtors

        //以下为此类的公积成员

        #region Properties

        public Report Owner
        {
            get { return _Owner; }
        }

        public Guid InnerID
        {
            get { return _InnerID; }
            set { _InnerID = value; }
        }

        public Guid OldInnerID
        {
            get { return _OldInnerID; }
            set { _OldInnerID = value; }
        }

        public string BranchFilter
        {
            get { return _BranchFilter; }
            set { _BranchFilter = value; }
        }

        public string DepartmentFilter
        {
            get { return _DepartmentFilter; }
            set { _DepartmentFilter = value; }
        }

        public List<AccountFilter> AccountFilters
        {
            get { return _AccountFilters; }
        }

        public string Formula
        {
            // The setter upper-cases and trims, so "a+b " is stored as "A+B". A null value throws
            // because ToUpper is called on it. InitObjData writes the field directly, so loaded
            // formulas keep their stored case and the getter only trims them.
            get { return _Formula.Trim(); }
            set { _Formula = value.ToUpper().Trim(); }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public bool Visible
        {
            get { return _Visible; }
            set { _Visible = value; }
        }

        public int OrderIndex
        {
            get { return _OrderIndex; }
            set { _OrderIndex = value; }
        }

        public bool IsNew
        {
            get { return _IsNew; }
        }

        #endregion Properties

        //以下为此类的方法

        #region 数据存取有关的方法

        protected abstract DataTable GetMainDataTable();

        protected virtual DataTable GetAccountFiltersDataTable() 
        {
            // Fallback query used only when the owning report has no preloaded
            // AccountsFilterTable. It selects the filters for this element's report, column and
            // row IDs.
            return FRPTService.GetDataTableBySQL(string.Format("select * from AccountsFilter where RptInnerID='{0}' and ColInnerID='{1}' and RowInnerID='{2}' order by FromAccount,FromSubAccount,ToAccount,ToSubAccount", Owner.InnerID.ToString(), GetColInnerID().ToString(), GetRowInnerID().ToString()));
        }

        /// <summary>
        /// Maps the stored columns onto the fields. DepartmentFilter comes from the DeptFilter
        /// column, and DisplayFormat is stored as an integer that is cast to RPTDigitalFormat.
        /// Overrides need to call this base version or set these fields themselves.
        /// </summary>
        protected virtual void InitObjData(DataRow dr)
        {
            //由附录类或继承的虚拟行或虚拟列类实现
            _Formula = RPTPubFun.GetFieldStringValue(dr["Formula"]);
            _BranchFilter = RPTPubFun.GetFieldStringValue(dr["BranchFilter"]);
            _DepartmentFilter = RPTPubFun.GetFieldStringValue(dr["DeptFilter"]);
            _Description = RPTPubFun.GetFieldStringValue(dr["Description"]);
            _OrderIndex = RPTPubFun.GetFieldIntValue(dr["OrderIndex"]);
            _Visible = RPTPubFun.GetFieldBoolValue(dr["Visible"]);
            _DisplayFormat = (RPTDigitalFormat)(RPTPubFun.GetFieldIntValue(dr["DisplayFormat"]));
        }

        /// <summary>
        /// Hook that runs last in LoadData(DataRow): after the filters are loaded and before the
        /// element is marked as not new.
        /// </summary>
        protected virtual void DoOtherDataLoad()
        {
            //由附录类或继承的虚拟行或虚拟列类实现
        }


        protected void LoadData()
        {
            DataTable datatable = GetMainDataTable();
            // A missing or empty result means the ID is not stored. The element then becomes new
            // with empty InnerID and OldInnerID, so callers detect the miss through IsNew or
            // InnerID. Only the first row is used.
            if ((datatable == null) || (datatable.Rows.Count == 0))
            {
                _IsNew = true;
                _InnerID = Guid.Empty;
                _OldInnerID = _InnerID;
                return;
            }

            LoadData(datatable.Rows[0]);
        }

        protected void LoadData(DataRow dr)
        {
            //由附录类或继承的虚拟行或虚拟列类实现
            if (dr == null)
            {
                _IsNew = true;
                _InnerID = Guid.Empty;
                _OldInnerID = _InnerID;
                return;
            }

            // Fields are set first, then filters, then the extra hook. _IsNew turns false only
            // after all three steps, so an exception in any of them leaves it true.
            InitObjData(dr);

            //加载科目过滤信息
            LoadAccountFilters();

            DoOtherDataLoad();

            _IsNew = false;
        }

        protected void LoadAccountFilters()
        {
            // When present, the report-wide table is shared by all elements and filtered in
            // memory, which avoids one query per element.
            DataTable tb = Owner.AccountsFilterTable;
            if (tb == null)
                tb = GetAccountFiltersDataTable();

            string colid = GetColInnerID().ToString();
            string rowid = GetRowInnerID().ToString();
            // With the base defaults both IDs are Guid.Empty, so the filter matches only rows
            // whose RowInnerID and ColInnerID hold the empty GUID.
            string filetr = "RowInnerID='" + rowid + "' and ColInnerID='" + colid + "'";
            DataRow[] drs = tb.Select(filetr);
            foreach (DataRow dr in drs)
            {
                AddAccountFilter(RPTPubFun.GetFieldStringValue(dr["FromAccount"]),
                    RPTPubFun.GetFieldStringValue(dr["FromSubAccount"]),
                    RPTPubFun.GetFieldStringValue(dr["ToAccount"]),
                    RPTPubFun.GetFieldStringValue(dr["ToSubAccount"]));
            }
        }

        /// <summary>
        /// Adds every row of the given table without filtering by row or column ID.
        /// </summary>
        private void LoadAccountFilters(DataTable tb)
        {
            foreach (DataRow dr in tb.Rows)
            {
                AddAccountFilter(RPTPubFun.GetFieldStringValue(dr["FromAccount"]),
                    RPTPubFun.GetFieldStringValue(dr["FromSubAccount"]),
                    RPTPubFun.GetFieldStringValue(dr["ToAccount"]),
                    RPTPubFun.GetFieldStringValue(dr["ToSubAccount"]));
            }
        }

        #endregion 数据存取有关的方法

        #region AccountFilter 管理

        public bool ExistsAccountFilter(AccountFilter af)
        {
            // Null never matches; filters are compared with AccountFilter.Equals.
            if (af == null)
                return false;

            foreach (AccountFilter afg in this.AccountFilters)
            {
                if (afg.Equals(af))
                    return true;
            }
            return false;
        }

        public bool ExistsAccountFilter(string fromaccount, string fromsubaccount, string toaccount, string tosubaccount)
        {
            // Returns early on an empty list, before building a probe filter.
            if (this.AccountFilters.Count == 0)
                return false;

            AccountFilter af = new AccountFilter();
            af.FromAccount = fromaccount;
            af.FromSubAccount = fromsubaccount;
            af.ToAccount = toaccount;
            af.ToSubAccount = tosubaccount;

            return this.ExistsAccountFilter(af);
        }

        /// <summary>
        /// Builds a probe filter and returns the stored instance equal to it, or null. Because the
        /// result is the instance held in the list, changing it changes the element's filters.
        /// </summary>
        public AccountFilter GetAccountFilter(string fromaccount, string fromsubaccount, string toaccount, string tosubaccount)
        {
            AccountFilter af = new AccountFilter();
            af.FromAccount = fromaccount;
            af.FromSubAccount = fromsubaccount;
            af.ToAccount = toaccount;
            af.ToSubAccount = tosubaccount;

            foreach (AccountFilter afg in this.AccountFilters)
            {
                if (afg.Equals(af))
                    return afg;
            }

            return null;
        }

        public AccountFilter AddAccountFilter(AccountFilter af)
        {
            if (af == null)
                return null;

            // If any of the four parts fails IsValidAccount, the argument is returned unchanged
            // and not added.
            if (!AccountFilter.IsValidAccount(af.FromAccount) ||
                !AccountFilter.IsValidAccount(af.FromSubAccount) ||
                !AccountFilter.IsValidAccount(af.ToAccount) ||
                !AccountFilter.IsValidAccount(af.ToSubAccount))
                return af;

            AccountFilter afg = this.GetAccountFilter(af.FromAccount, af.FromSubAccount, af.ToAccount, af.ToSubAccount);
            // When an equal filter already exists, that stored instance is returned instead of the
            // argument, so the list never holds two equal filters.
            if (afg != null)
                return afg;

            this.AccountFilters.Add(af);
            return af;
        }

        public AccountFilter AddAccountFilter(string fromaccount, string fromsubaccount, string toaccount, string tosubaccount)
        {
            AccountFilter af = new AccountFilter();
            af.FromAccount = fromaccount;
            af.FromSubAccount = fromsubaccount;
            af.ToAccount = toaccount;
            af.ToSubAccount = tosubaccount;

            return AddAccountFilter(af);
        }

        /// <summary>
        /// The base returns Guid.Empty for both row and column. Overrides in derived elements
        /// decide under which row and column IDs filters are looked up and saved.
        /// </summary>
        protected virtual Guid GetRowInnerID()
        {
            return Guid.Empty;
        }

        protected virtual Guid GetColInnerID()
        {
            return Guid.Empty;
        }

        /// <summary>
        /// The base writes nothing to the destination table.
        /// </summary>
        protected internal virtual void FillSaveTable(DataTable dest)
        {
            //二级抽象类自己实现，分别填报表、行与列的信息
        }

        /// <summary>
        /// Defines the schema that FillAccountTable writes and whose column names
        /// LoadAccountFilters reads. FullFrom and FullTo hold the AccountFilter From and To values.
        /// </summary>
        internal static DataTable CreateAccountTable()
        {
            DataTable dest = new DataTable("AccountsFilter");
            dest.Columns.Add("InnerID", typeof(Guid));
            dest.Columns.Add("RptInnerID", typeof(Guid));

            dest.Columns.Add("RowInnerID", typeof(Guid));
            dest.Columns.Add("ColInnerID", typeof(Guid));

            dest.Columns.Add("FromAccount", typeof(string));
            dest.Columns.Add("FromSubAccount", typeof(string));
            dest.Columns.Add("ToAccount", typeof(string));
            dest.Columns.Add("ToSubAccount", typeof(string));

            dest.Columns.Add("FullFrom", typeof(string));
            dest.Columns.Add("FullTo", typeof(string));

            return dest;
        }

        protected internal void FillAccountTable(DataTable dest)
        {
            foreach (AccountFilter af in this.AccountFilters)
            {
                // Filters whose IsEmpty is true are not written to the table.
                if (!af.IsEmpty)
                {
                    DataRow dr = dest.NewRow();
                    // Each call generates fresh row IDs, so filling the same element twice gives
                    // rows with different InnerIDs.
                    dr["InnerID"] = Guid.NewGuid().ToString();
                    dr["RptInnerID"] = Owner.InnerID.ToString();
                    dr["RowInnerID"] = GetRowInnerID().ToString();
                    dr["ColInnerID"] = GetColInnerID().ToString();
                    dr["FromAccount"] = af.FromAccount;
                    dr["FromSubAccount"] = af.FromSubAccount;
                    dr["ToAccount"] = af.ToAccount;
                    dr["ToSubAccount"] = af.ToSubAccount;
                    dr["FullFrom"] = af.From;
                    dr["FullTo"] = af.To;

                    dest.Rows.Add(dr);
                }
            }
        }

        #endregion AccountFilter 管理

        #region 公积成员

        /// <summary>
        /// Set from the DisplayFormat column in InitObjData; new elements keep the enum's default
        /// value.
        /// </summary>
        private RPTDigitalFormat _DisplayFormat;
        public RPTDigitalFormat DisplayFormat
        {
            get { return _DisplayFormat; }
            set { _DisplayFormat = value; }
        }

        #endregion 公积成员

    }

}
