/*
 * Models one operand of a cell formula. It is a cell reference when RowIndex or ColumnIndex is
 * positive, and otherwise a constant held in Value. Multiple and Divide fold two operands into one
 * result that keeps at most one cell position. In that result, Value is the accumulated constant
 * factor and Opr says how Value combines with the cell: Multiple means cell × Value, Divide means
 * Value ÷ cell, and None means no operation is pending. Chaining the calls collapses an expression
 * such as R4C5/10*2 into one cell and one factor.
 */
using System;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 单元格公式参数（格式除法与乘法）
    /// </summary>
    [Serializable]
    public class FormulaParamInfo_1 : FormulaParamInfo
    {
        /// <summary>
        /// 单元格之间运算参数
        /// </summary>
        public OprType Opr = OprType.None;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        public FormulaParamInfo_1(int row, int col)
            : base(row, col)
        {
        }

        /// <summary>
        /// 是否为常数、，用于单元格做运算
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        internal static Boolean IsConstant(FormulaParamInfo_1 f)
        {
            // An operand is a constant when both indices are zero or negative, which is the
            // reverse of the base IsFormula test. Results built here use -1, -1 to mark a
            // constant.
            return f.RowIndex <= 0 && f.ColumnIndex <= 0;
        }

        /// <summary>
        /// 单元格乘法运算
        /// </summary>
        /// <param name="f1"></param>
        /// <param name="f2"></param>
        /// <returns></returns>
        public static FormulaParamInfo_1 Multiple(FormulaParamInfo_1 f1, FormulaParamInfo_1 f2)
        {
            FormulaParamInfo_1 param = null;

            // If either operand is null, the result is null.
            if (f1 != null && f2 != null)
            {
                param = new FormulaParamInfo_1(-1, -1);

                // When both operands are cells, this branch takes f1's position and f2's position
                // is dropped.
                if (!IsConstant(f1))
                {
                    param.RowIndex = f1.RowIndex;
                    param.ColumnIndex = f1.ColumnIndex;

                    if (f1.Opr == OprType.None)
                    {
                        // A bare cell has no factor yet, so the other operand's Value becomes the
                        // factor. For example, R4C5 × 3 gives R4C5 with Value 3 and Opr Multiple.
                        param.Value = f2.Value;
                        param.Opr = OprType.Multiple;
                    }
                    else
                    {
                        // An existing factor is scaled and its operation is kept. For example, R×3
                        // then ×2 gives Value 6, and 6÷R ×2 gives 12÷R.
                        param.Value = f1.Value * f2.Value;
                        param.Opr = f1.Opr;
                    }
                }
                else if (!IsConstant(f2))
                {
                    param.RowIndex = f2.RowIndex;
                    param.ColumnIndex = f2.ColumnIndex;

                    if (f2.Opr == OprType.None)
                    {
                        param.Value = f1.Value;
                        param.Opr = OprType.Multiple;
                    }
                    else
                    {
                        param.Value = f1.Value * f2.Value;
                        param.Opr = f2.Opr;
                    }
                }
                else
                {
                    // Two constants simply multiply, and the result stays a constant.
                    param.Value = f1.Value * f2.Value;
                }
            }

            return param;
        }

        /// <summary>
        /// 此方法用于，在表格计算公式中，单元格进行除法操作，不能暂时屏蔽，不然报表取值时，会出现错误
        /// 例如:
        /// 表格单元格公式：R4C5/10
        /// 解析的时候格式为R4C5*0.1
        /// </summary>
        /// <param name="f1">为存储被除数格式的实体（比如R4C5/10，则f1为R4C5的格式）</param>
        /// <param name="f2">为存储除数格式的实体：比如R4C5/10，则f2为10的格式</param>
        /// <returns></returns>
        public static FormulaParamInfo_1 Divide(FormulaParamInfo_1 f1, FormulaParamInfo_1 f2)
        {
            FormulaParamInfo_1 param = null;

            if (f1 != null && f2 != null)
            {
                #region 对除数或者被除数中是常数的判断
                //除数或被除数中至少有一个为常数
                if (IsConstant(f1) || IsConstant(f2))
                {
                    param = new FormulaParamInfo_1(-1, -1);

                    if (!IsConstant(f1))
                    {
                        param.RowIndex = f1.RowIndex;
                        param.ColumnIndex = f1.ColumnIndex;

                        if (f1.Opr == OprType.None)//比如：单元格的值是100的情况 此时Opr是None
                        {
                            // R4C5/10 becomes R4C5 with Value 0.1 and Opr Multiple. Decimal
                            // division throws DivideByZeroException if f2.Value is zero, as it
                            // does on every division below.
                            param.Value = decimal.One / f2.Value;
                            param.Opr = OprType.Multiple;
                        }
                        else//比如：单元格的值是含有加乘减除的公式的
                        {
                            // Dividing a pending result scales its factor. For example, R×6 ÷ 2
                            // gives R×3, and 6÷R ÷ 2 gives 3÷R.
                            param.Value = f1.Value / f2.Value;
                            param.Opr = f1.Opr;
                        }
                    }
                    else
                    {
                        if (!IsConstant(f2))
                        {
                            param.RowIndex = f2.RowIndex;
                            param.ColumnIndex = f2.ColumnIndex;
                            switch (f2.Opr)
                            {
                                case OprType.Multiple:
                                    // c ÷ (R × v) equals (c ÷ v) ÷ R, so the result now divides by
                                    // the cell.
                                    param.Value = f1.Value / f2.Value;
                                    param.Opr = OprType.Divide;
                                    break;
                                case OprType.Divide:
                                    // c ÷ (v ÷ R) equals (c ÷ v) × R, so the operation flips to
                                    // Multiple.
                                    param.Value = f1.Value / f2.Value;//因为param.Value在后续操作中是作为除数 运算的时候所以这里要做如下处理转为乘法
                                    param.Opr = OprType.Multiple;
                                    break;
                                default:
                                    // A bare cell as divisor gives c ÷ R, with the constant stored
                                    // as Value.
                                    param.Value = f1.Value;
                                    param.Opr = OprType.Divide;
                                    break;
                            }
                        }
                        else//除数为常数
                        {
                            // Two constants divide to give a constant.
                            param.Value = f1.Value / f2.Value;
                        }
                    }
                }
                #endregion
            }

            return param;
        }
    }
}
