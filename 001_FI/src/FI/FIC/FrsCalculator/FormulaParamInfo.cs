/*
 * Represents one operand of a report formula: either a reference to a cell, given by a 1-based
 * column and row, or a constant decimal. The derived class adds an operator that folds a constant
 * factor into a reference. Its Multiple and Divide combine two operands so that a product or
 * quotient with at most one reference stays a single operand. With Opr None a reference stands for
 * the cell itself, with Multiple for Value times the cell, and with Divide for Value divided by
 * the cell. The formula parser builds these operands and calls Multiple and Divide while it
 * reduces a formula.
 */
namespace FI.FIC.FrsCalculator
{
    public class FormulaParamInfo
    {
        /// <summary>
        /// Protected, so operands are created through the derived class; the parser passes -1, -1
        /// to start a constant.
        /// </summary>
        protected FormulaParamInfo(int row, int col)
        {
            RowIndex = row;
            ColumnIndex = col;
        }

        #region Member Variables
        /// <summary>
        /// 当IsFormula=true时，RowIndex表示引用行标签所在的行号 eg:"E10"则:RowIndex= 10,在RowIndex>0的时候,它就>=1;
        /// </summary>
        public int RowIndex;
        /// <summary>
        /// 当IsFormula=true时，ColumnIndex表示引用列标签所在的列号（从1开始）eg:"D2"则:ColumnIndex=4,在ColumnIndex>0的时候,它就>=1;
        /// </summary>
        public int ColumnIndex;
        /// <summary>
        /// 当IsFormula=false时，Value表示常量值
        /// </summary>
        public decimal Value;
        #endregion

        #region Properties
        /// <summary>
        /// 是否引用了行或列标签．true: RowIndex &gt; 0 || ColumnIndex &gt; 0 false: 常量
        /// </summary>
        public bool IsFormula
        {
            get { return RowIndex > 0 || ColumnIndex > 0; }
        }
        #endregion
    }


    public class FormulaParamInfo_1: FormulaParamInfo
    {
        /// <summary>
        /// None means a reference stands for the cell alone, and its Value is then ignored by
        /// Multiple and Divide.
        /// </summary>
        public OprType Opr = OprType.None;
        public FormulaParamInfo_1(int row, int col) : base(row, col)
        {

        }
        /// <summary>
        /// The exact complement of IsFormula: a row or a column above 0 makes the operand a
        /// reference.
        /// </summary>
        internal static bool IsConstant(FormulaParamInfo_1 f)
        {
            return f.RowIndex <= 0 && f.ColumnIndex <= 0;
        }

        /// <summary>
        /// Returns null if either input is null. Constant times constant gives a constant holding
        /// the product. A plain reference times a constant c keeps the reference, with Value c and
        /// Opr Multiple. An already scaled reference has its factor multiplied, so (2·B3)×3 gives
        /// Value 6 with the same Opr. When f1 is a reference its cell wins, and f2 is read only for
        /// its Value.
        /// </summary>
        public static FormulaParamInfo_1 Multiple(FormulaParamInfo_1 f1, FormulaParamInfo_1 f2)
        {
            FormulaParamInfo_1 f3 = null;

            if (f1 != null && f2 != null)
            {
                f3 = new FormulaParamInfo_1(-1,-1);
                if (!IsConstant(f1))
                {
                    f3.RowIndex = f1.RowIndex;
                    f3.ColumnIndex = f1.ColumnIndex;
                    if (f1.Opr == OprType.None)
                    {
                        f3.Value = f2.Value;
                        f3.Opr=OprType.Multiple;
                    }
                    else
                    {
                        f3.Value = f1.Value * f2.Value;
                        f3.Opr = f1.Opr;
                    }

                }
                else if (!IsConstant(f2))
                {
                    f3.RowIndex = f2.RowIndex;
                    f3.ColumnIndex = f2.ColumnIndex;
                    if (f2.Opr == OprType.None)
                    {
                        f3.Value = f1.Value;
                        f3.Opr = OprType.Multiple;
                    }
                    else
                    {
                        f3.Value = f1.Value * f2.Value;
                        f3.Opr = f2.Opr;
                    }
                }
                else
                {
                    f3.Value = f1.Value * f2.Value;
                }
            }
            return f3;
        }
        /// <summary>
        /// Returns null if either input is null, or if neither input is a constant, since a
        /// quotient of two references has no single-operand form. A decimal division by a zero
        /// Value throws DivideByZeroException.
        /// </summary>
        public static FormulaParamInfo_1 Divide(FormulaParamInfo_1 f1, FormulaParamInfo_1 f2)
        {
            FormulaParamInfo_1 f3 = null;

            if (f1 != null && f2 != null)
            {
                if (IsConstant(f1) || IsConstant(f2))
                {
                    f3 = new FormulaParamInfo_1(-1, -1);
                    if (!IsConstant(f1))
                    {
                        f3.RowIndex = f1.RowIndex;
                        f3.ColumnIndex = f1.ColumnIndex;
                        if (f1.Opr == OprType.None)
                        {
                            // B3 divided by 4 becomes B3 scaled by 0.25.
                            f3.Value = 1 / f2.Value;
                            f3.Opr = OprType.Multiple;
                        }
                        else
                        {
                            // A scaled reference keeps its operator: for both (k·B3)/c and
                            // (k/B3)/c only the factor is divided by c.
                            f3.Value = f1.Value / f2.Value;
                            f3.Opr = f1.Opr;
                        }

                    }
                    else if (!IsConstant(f2))
                    {
                        f3.RowIndex = f2.RowIndex;
                        f3.ColumnIndex = f2.ColumnIndex;
                        // A constant c divided by a reference: c/B3 gives Value c with Divide,
                        // c/(k·B3) gives c/k with Divide, and c/(k/B3) gives (c/k)·B3, hence
                        // Multiple.
                        switch (f2.Opr)
                        {
                            case OprType.Multiple:
                                f3.Value = f1.Value / f2.Value;
                                f3.Opr = OprType.Divide;
                                break;
                            case OprType.Divide:
                                f3.Value = f1.Value / f2.Value;
                                f3.Opr = OprType.Multiple;
                                break;
                            default:
                                f3.Value = f1.Value;
                                f3.Opr = OprType.Divide;
                                break;
                        }
                    }
                    else
                    {
                        f3.Value = f1.Value / f2.Value;
                    }
                }

            }
            return f3;
        }
    }
}
