namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// 客户端创建网络通道的提供者.
    /// </summary>
    public interface IClientChannelProvider
    {
        /// <summary>
        /// 创建网络通道实例.
        /// </summary>
        /// <param name="serviceaddress">服务的URL地址.</param>
        /// <param name="timeout">超时时间.</param>
        /// <returns></returns>
        INetChannel CreateNetChannel(string serviceaddress, int timeout);
    }
}
