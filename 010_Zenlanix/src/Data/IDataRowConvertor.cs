using System.Data;

namespace Zenlanix.Data
{
    /// <summary>
    /// 数据库数据行转换对象接口
    /// </summary>
    public interface IDataRowConvertor
    {
        /// <summary>
        /// 从数据库数据集转入数据
        /// </summary>
        /// <param name="reader">数据库数据集对象</param>
        void FillFromDataRow(IDataReader reader);

        /// <summary>
        /// 从数据行类型对象中转入数据
        /// </summary>
        /// <param name="row">数据行</param>
        void FillFromDataRow(DataRow row);
    }
}
