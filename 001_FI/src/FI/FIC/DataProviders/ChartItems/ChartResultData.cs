/*
 * Carries one chart load result between the data providers, the result cache and the client. It
 * holds the data with its refresh time, an expiry flag, optional OptionInfo entries, pivot values,
 * scatter targets and error details. X, Z and ZNotLevel are typed views over the Options
 * dictionary, reached through a private two-part key.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.BaseObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.BLObject;
using FIC_Chart = FI.FIC.Contracts.DataObjects.Chart;

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// Chart data loading result.
    /// </summary>
    [JsonObject]
    public class ChartResultData
    {
        public ChartResultData()
        {
        }

        /// <summary>
        /// Chart data loading time.
        /// </summary>
        public DateTime DataTableLastRefreshDateTime { get; set; }

        /// <summary>
        /// Chart data.
        /// </summary>
        [JsonConverter(typeof(DataConverter))]
        public object Data { get; set; }

        /// <summary>
        /// 指示当前ChartResultData是否需要重新加载
        /// </summary>
        public bool CacheExpired { get; set; }

        /// <summary>
        /// Null while no option is set. The indexer below creates the dictionary on first store and
        /// sets it back to null when the last entry is removed, so it never leaves it empty.
        /// </summary>
        private Dictionary<string, OptionInfo> _options = null;
        /// <summary>
        /// 图表内嵌数据
        /// </summary>
        public Dictionary<string, OptionInfo> Options
        {
            get { return _options; }
            set { _options = value; }
        }

        /// <summary>
        /// Y轴字段
        /// </summary>
        public string YFieldName
        {
            get;
            set;
        }

        public GaugeResult GaugeScaleValue { get; set; }

        public string SecondGetIdentitifer { get; set; }

        [JsonConverter(typeof(DictionaryConverter))]
        public Dictionary<PivotValue, PivotValueResult> PivotValues { get; set; }

        public Dictionary<string, decimal> ScatterTargetData { get; set; }

        /// <summary>
        /// Ignored by JSON because the value already travels inside Options, here under key "X",
        /// since the name part is empty.
        /// </summary>
        [JsonIgnore]
        public OptionInfo X { get { return this["X", string.Empty]; } set { this["X", string.Empty] = value; } }
        [JsonIgnore]
        public OptionInfo Z { get { return this["Z", string.Empty]; } set { this["Z", string.Empty] = value; } }
        [JsonIgnore]
        public OptionInfo ZNotLevel { get { return this["ZNotLevel", string.Empty]; } set { this["ZNotLevel", string.Empty] = value; } }

        /// <summary>
        /// Returns the type alone when name is null or empty, otherwise type, an underscore and the
        /// lower-cased name. Example: ("Y", "Sales") gives "Y_sales"; ("X", "") gives "X".
        /// </summary>
        private string ToKey(string type, string name)
        {
            return type + (string.IsNullOrEmpty(name) ? string.Empty : ("_" + name.ToLower()));
        }

        /// <summary>
        /// Reading gives null when Options is null or lacks the key. Writing null removes the key,
        /// while writing a value creates Options if needed and overwrites any existing entry.
        /// </summary>
        private OptionInfo this[string type, string name]
        {
            get
            {
                if (_options == null)
                    return null;
                OptionInfo r;
                if (!_options.TryGetValue(ToKey(type, name), out r))
                {
                    return null;
                }
                return r;
            }
            set
            {
                if (value == null)
                {
                    if (_options != null)
                    {
                        _options.Remove(ToKey(type, name));
                        if (_options.Count == 0)
                        {
                            _options = null;
                        }
                    }
                }
                else
                {
                    if (_options == null)
                    {
                        _options = new Dictionary<string, OptionInfo>();
                    }
                    _options[ToKey(type, name)] = value;
                }
            }
        }

        /// <summary>
        /// 加载图表数据的过程出现错误
        /// 这个属性代表了加载图表的数据翻牌加载失败的错误码
        /// 客户端进行显示的时候必须判断该属性
        /// </summary>
        public uint ErrorCode { get; set; }
        /// <summary>
        /// 获取加载图表失败的错误信息
        /// 客户端进行显示的时候必须判断该属性
        /// </summary>
        public String ErrorMsg { get; set; }
        public Boolean ErrorCanBeDisplayed { get; set; }
    }
}
