using System.Collections.Generic;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 节点类，提供名称，ID，父ID，子节点。
    /// </summary>
    public class Nodes
    {
        /// <summary>
        /// 节点名称
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 父节点ID
        /// </summary>
        public string PID { get; set; }

        /// <summary>
        /// 节点ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 是否挂接ID
        /// </summary>
        public string isLinkedID { get; set; }

        /// <summary>
        /// 子节点
        /// </summary>
        public List<Nodes> SubData { get; set; }

        /// <summary>
        /// 无参构造函数
        /// </summary>
        public Nodes()
        {
        }
    }
}
