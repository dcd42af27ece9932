using System;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 单元格公式参数（格式除法与乘法）
    /// </summary>
    [Serializable]
    public class FormulaParamInfo
    {
        /// <summary>
        /// 行
        /// </summary>
        public int RowIndex;

        /// <summary>
        /// 列
        /// </summary>
        public int ColumnIndex;

        /// <summary>
        /// 值
        /// </summary>
        public decimal Value;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        public FormulaParamInfo(int row, int col)
        {
            this.RowIndex = row;
            this.ColumnIndex = col;
        }

        /// <summary>
        /// 是否为单元格格式
        /// </summary>
        public Boolean IsFormula
        {
            get
            {
                // A parameter with both indexes at zero or below holds a constant Value rather
                // than a cell reference; a single positive index is enough to count as a cell.
                if (this.RowIndex <= 0 && this.ColumnIndex <= 0)
                {
                    return false;
                }
                return true;
            }
        }
    }
}
