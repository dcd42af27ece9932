namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// 服务上下文接口，实现IWcfProcessEntry契约的类型可通过继承本接口实现
    /// </summary>
    public interface IServiceContext
    {
        /// <summary>
        /// 客户端上下文
        /// </summary>
        ClientContext ClientContext { get; set; }
    }
}
