using System;

namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// 科目表、费用项目表等对象的基础类
    /// </summary>
    public class ObjectBaseInfo
    {
        /// <summary>
        /// 内部编码
        /// </summary>
        public string IID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 转换成字符串
        /// </summary>
        /// <returns></returns>
        public string ConvertToString()
        {
            // Format is IID, then the character with code 200, then Name. A null IID throws.
            string str = string.Empty;
            char split = Convert.ToChar(200);

            return str + IID.ToString() + split.ToString() + Name;
        }

    }

}
