using System.Data;

namespace FI.FIC.DataProviders.DataTableProvider.Extended
{
    #region IExternalDataTable接口

    /// <summary>
    /// 设置值的操作类型
    /// </summary>
    public enum EMSetValue
    {
        /// <summary>
        /// Tells SetValue whether the parameters add, change or remove a value.
        /// </summary>
        Add,
        Modify,
        Delete
    }

    /// <summary>
    /// 外部数据类型接口
    /// </summary>
    public interface IExternalDataTable
    {
        /// <summary>
        /// 业务数据类型，用户自已实现
        /// </summary>
        /// <param name="parameters">取数据参数</param> 
        /// <param name="ExtendParamter">扩展属性类</param> 
        /// <returns></returns>
        DataTable GetExternalDataTable(EmbedExtendParamter ExtendParamter, RelationParameters parameters);

        /// <summary>
        /// 获取数据类型
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        DataTable GetExternalDataTableSchema(RelationParameters parameters);

        /// <summary>
        /// 只树数据设置值，用户自己实现
        /// </summary>
        /// <param name="parameters"></param>       
        void SetValue(RelationParameters parameters, EMSetValue type);

        /// <summary>
        /// 取期待的结果集
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="cmdType"></param>
        /// <returns></returns>
        string GetExpectResult(RelationParameters parameters, string cmdType);
    }

    #endregion
}
