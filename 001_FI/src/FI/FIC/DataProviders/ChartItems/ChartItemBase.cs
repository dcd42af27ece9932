/*
 * Holds the shared lifecycle of a chart item. A caller first calls PrepareForLoadData, which
 * stores the load arguments and user. For items not derived from CustomizedChartItem, it also
 * resolves the load conditions and computes a condition hash. Only after that may LoadData,
 * GetDataTable or GetWaitToken run; each raises the same FIError otherwise. The hash becomes the
 * wait token, and LoadCachedData adds a fixed suffix to that token to look up a ChartResultData in
 * ChartResultCacheManager. It then turns JSON array data back into a DataTable and asks the
 * subclass whether the entry has expired.
 */
using System;
using System.Linq;
using System.Text;

using System.Data;
using Newtonsoft.Json.Linq;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Models;

namespace FI.FIC.DataProviders.ChartItems
{
    internal abstract class ChartItemBase : IChartItem
    {
        /// <summary>
        /// Passes the fixed string "ChartItemBase" between source and message, so subclasses log
        /// under that name rather than their own.
        /// </summary>
        protected static void WriteLog(string logtype, string source, string message, string detail)
        {
            FICHostEnvironment.WriteLogAsyc(logtype, source, "ChartItemBase", message, detail);
        }
        #region Private members

        private readonly BaseChartStructure _ItemData;
        private LoadChartDataParameter _formatedCondition = new LoadChartDataParameter();
        protected LoadChartDataArgument _Args;
        private Guid _usrIID;
        /// <summary>
        /// Stays null for CustomizedChartItem subclasses, whose wait token then becomes a random
        /// GUID.
        /// </summary>
        private String _ConditionHashCode;
        private Boolean _prepared = false;
        private ChartResultData _result = null;
        /// <summary>
        /// Holds the refresh time of the last cache hit, or DateTime.MinValue after a miss;
        /// CacheExpired hands it to CachedResultExpired.
        /// </summary>
        private DateTime _CacheDataLoadTime;
        /// <summary>
        /// Memoized wait token: once set, it is kept even if PrepareForLoadData is called again on
        /// the same instance.
        /// </summary>
        private String _token = null;
        private FICUserInfo _User;
        #endregion

        #region Abstract members

        protected abstract LoadChartDataParameter ResolveLoadDataConditions(string languageCode);
        protected abstract string GetConditionHashCode();
        protected abstract ChartResultData DoLoadData();
        protected abstract DataTable DoLoadDataTable();
        protected abstract Boolean CachedResultExpired(DateTime cacheTime);

        #endregion

        #region Internal processes

        protected ChartItemBase(BaseChartStructure ItemData)
        {
            _ItemData = ItemData;
        }

        protected BaseChartStructure Data
        {
            get { return this._ItemData; }
        }

        protected Guid UserIID
        {
            get { return this._usrIID; }
        }
        /// <summary>
        /// Loaded from FICHostEnvironment on first access and reused afterwards; a null lookup
        /// result is not kept, so the lookup repeats on the next access.
        /// </summary>
        protected FICUserInfo User
        {
            get
            {
                if (this._User == null)
                {
                    _User = FICHostEnvironment.GetUserByIID(this._usrIID.ToString());
                }
                return this._User;
            }
        }
        protected LoadChartDataArgument Args
        {
            get
            {
                return _Args;
            }
        }

        protected LoadChartDataParameter FormatedParameter
        {
            get { return _formatedCondition; }
        }

        protected Boolean CacheExpired
        {
            get
            {
                return this.CachedResultExpired(_CacheDataLoadTime);
            }
        }

        protected virtual void DoPrepareForLoadData()
        {

        }

        protected string Token
        {
            get { return this.GetWaitToken(); }
        }


        protected ChartResultData CachedResult
        {
            get
            {
                return _result;
            }
        }

        public LoadChartDataArgument GetArgs()
        {
            return Args;
        }

        public void PrepareForLoadData(LoadChartDataArgument loadArgs, Guid usrIID, string languageCode)
        {

            this._Args = loadArgs;
            this._usrIID = usrIID;
            // Items derived from CustomizedChartItem stop here, after only storing arguments and
            // user. No hook, condition resolution or hash runs, so FormatedParameter keeps its
            // initial empty parameter.
            if (this.GetType().IsSubclassOf(typeof(CustomizedChartItem)))
            {
                this._prepared = true;
                return;
            }
            this.DoPrepareForLoadData();
            this._formatedCondition = this.ResolveLoadDataConditions(languageCode);
            // The hash is computed after FormatedParameter has been set. If it throws, a random
            // GUID takes its place, so no other load's cache key matches this one.
            try
            {
                this._ConditionHashCode = this.GetConditionHashCode();
            }
            catch
            {
                _ConditionHashCode = Guid.NewGuid().ToString();
            }

            _prepared = true;
        }

        public ChartResultData LoadData()
        {
            // LoadData, GetDataTable and GetWaitToken share this guard: calling any of them before
            // PrepareForLoadData raises this error.
            if (!_prepared) throw FIError.Exception(1694662672u);
            return this.DoLoadData();
        }

        public DataTable GetDataTable()
        {
            if (!_prepared) throw FIError.Exception(1694662672u);
            return this.DoLoadDataTable();
        }

        public string GetWaitToken()
        {
            // Computed once, from the condition hash if present and otherwise a new GUID. Example:
            // with hash "abc" the token is "abc", and every later call returns "abc" even after
            // re-preparation.
            if (String.IsNullOrEmpty(this._token))
            {
                if (!_prepared) throw FIError.Exception(1694662672u);
                _token = _ConditionHashCode == null ? Guid.NewGuid().ToString() : _ConditionHashCode.ToString();
            }
            return _token;
        }

        /// <summary>
        /// Result and load time are reset first, so after a miss CachedResult is null and the load
        /// time is DateTime.MinValue.
        /// </summary>
        public ChartResultData LoadCachedData()
        {
            _result = null;
            object cachedObject;
            String token = this.GetWaitToken();
            ChartCacheToken(ref token);
            _CacheDataLoadTime = DateTime.MinValue;
            cachedObject = ChartResultCacheManager.GetData(token);
            if (cachedObject != null)
            {
                _result = cachedObject as ChartResultData;
                // Data held as a JArray is rebuilt into a DataTable before the result is returned.
                if (_result.Data is JArray)
                {
                    _result.Data = ConvertJArrayToDatatable(_result.Data as JArray);
                }
                _CacheDataLoadTime = _result.DataTableLastRefreshDateTime;
                _result.CacheExpired = this.CacheExpired;
            }
            return _result;
        }

        /// <summary>
        /// Builds an all-string DataTable. Columns come from the property names of the first array
        /// element, and each value is stored as its token text. Example: [{"a":1,"b":"x"}] yields
        /// columns a and b with one row "1","x". A null or empty array returns null.
        /// </summary>
        private static DataTable ConvertJArrayToDatatable(JArray array)
        {
            DataTable dtNew = null;
            if (array == null || array.Count <= 0) { return dtNew; }
            StringBuilder sb = new StringBuilder();
            dtNew = new DataTable();

            JObject jsonObject = array[0] as JObject;
            foreach (JProperty jProperty in jsonObject.AsJEnumerable())
            {
                string columnName = jProperty.Name;
                sb.Append(columnName + ",");

                dtNew.Columns.Add(columnName);
            }

            for (int i = 0; i < array.Count; i++)
            {
                var dr = dtNew.NewRow();

                jsonObject = array[i] as JObject;
                foreach (JProperty jProperty in jsonObject.AsJEnumerable())
                {
                    string columnName = jProperty.Name;
                    string jVaue = jProperty.Value.ToString();

                    dr[columnName] = jVaue;
                }

                dtNew.Rows.Add(dr);
            }

            return dtNew;
        }


        /// <summary>
        /// Appends a fixed suffix in place, turning a wait token into the cache key that
        /// LoadCachedData looks up.
        /// </summary>
        public static void ChartCacheToken(ref string token)
        {
            token += "G5CacheKey";
        }
        #endregion
    }
}
