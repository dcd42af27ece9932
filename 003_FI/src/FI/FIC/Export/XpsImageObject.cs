namespace FI.FIC.Export
{
    /// <summary>
    /// 每张图片对象
    /// </summary>
    public class XpsImageObject : XpsObject
    {
        /// <summary>
        /// 图片数据
        /// </summary>
        public byte[] Data { get; set; }
    }
}
