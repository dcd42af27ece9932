namespace FI.FIC
{
    /// <summary>
    /// 在客户系统中预定义的筛选器
    /// </summary>
    public class SpecialGlobalFilterInfo
    {
        /// <summary>
        /// 筛选器的内部编码
        /// </summary>
        public string IID
        {
            // String key. GetSpecialGlobalFilterValuesByUser takes it as filterid.
            get;
            set;
        }
        /// <summary>
        /// 筛选器显示的名称
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// 筛选器的说明文字
        /// </summary>
        public string Description
        {
            get;
            set;
        }
        /// <summary>
        /// 筛选器的数据类型
        /// </summary>
        public FilterDataType DataType
        {
            get;
            // Defaults to dtString when the host does not set it.
            set;
        } = FilterDataType.dtString;
    }

    /// <summary>
    /// 筛选器模板的信息
    /// </summary>
    public class FilterTemplateInfo
    {
        /// <summary>
        /// 筛选器在数据库中保存的内部ID
        /// </summary>
        public int IID
        {
            // Int database key. GetFilterValues takes it as filterid.
            get;
            set;
        }
        /// <summary>
        /// 筛选器的显示名称
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// 筛选器的数据类型
        /// </summary>
        public FilterDataType DataType
        {
            get;
            set;
        } = FilterDataType.dtString;
    }

    /// <summary>
    /// 筛选器的数据类型
    /// </summary>
    public enum FilterDataType
    {
        /// <summary>
        /// 字符串
        /// </summary>
        dtString = 1,
        /// <summary>
        /// 整数值
        /// </summary>
        dtInteger = 2,
        /// <summary>
        /// 浮点数
        /// </summary>
        dtFloat = 3,
        /// <summary>
        /// 日期和时间
        /// </summary>
        dtDate = 4,
        /// <summary>
        /// 布尔值
        /// </summary>
        dtBoolean = 5,
        /// <summary>
        /// GUID编码
        /// </summary>
        dtGuid = 6,
        /// <summary>
        /// A set of values (the host's special global filters: the assets or jobsites a user can see)
        /// </summary>
        Collection = 7
    }
}
