using System;
using System.Data;
using System.Collections.Generic;
using FI.FIC;

namespace FI.FIC.Extention
{
    /// <summary>
    /// 数据提供程序
    /// </summary>
    public interface IExtDataTable
    {
        #region Properties

        /// <summary>
        /// 本程序的唯一ID（编码）
        /// </summary>
        string ID { get; }

        /// <summary>
        /// 本程序的显示名称
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 本程序的说明
        /// </summary>
        string Description { get; }

        /// <summary>
        /// 本程序版本号
        /// </summary>
        string Version { get; }

        #endregion

        #region Methods

        /// <summary>
        /// 初始化数据提供程序，传递FIC运行上下文
        /// </summary>
        /// <param name="context"></param>
        void Init(FICContext context);

        /// <summary>
        /// 本程序支持的可用的参数（按描述的顺序依次传给服务） 
        /// </summary>
        ExtDataTableParameter[] AvailableParameters { get; }

        /// <summary>
        /// 获取数据服务的架构
        /// （注意：注意返回的表格数据必须可以被DataTable.Serializable方法所序列化和并通过网络传输，虽然回返回整个数据表的结构，请加上WHERE1=2的限制使服务器返回空数据）
        /// </summary>
        /// <returns></returns>
        DataTable GetSchemaTable();

        /// <summary>
        /// 服务支持的获取数据方法
        /// </summary>
        /// <param name="maxrows">返回的最大行数</param>
        /// <param name="parameters">参数清单（参数清单的输入）</param>
        /// <returns></returns>
        DataTable GetData(int maxrows, KeyValuePair<string, Object>[] parameters);

        #endregion
    }
}
