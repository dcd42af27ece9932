using System.ServiceModel;

namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// 程序服务入口契约
    /// </summary>
    [ServiceContract(Namespace = "FISVCMODEL")]
    public interface IWcfProcessEntry
    {
        /// <summary>
        /// 处理请求的操作
        /// </summary>
        /// <param name="buffer">数据缓存</param>
        [OperationContract]
        byte[] ProcessRequest(byte[] buffer);
    }
}
