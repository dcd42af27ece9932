/*
 * Defines the four characters the condition-expression parser treats as operators ('+', '*' and
 * the two parentheses) and ranks the two arithmetic ones for the infix-to-postfix conversion.
 * Compare turns the ranks from GetPripority into -1, 0 or 1. The bracket tests let callers keep
 * parentheses out of Compare, which throws for them.
 */
using System;

namespace FI.FIC.DataProviders.ResolveConditionHelper
{
    /// <summary>
    /// 操作符定义
    /// </summary>
    public class OperatorString
    {
        public const char Plug = '+';
        public const char Multply = '*';
        public const char LChar = '(';
        public const char RChar = ')';

        /// <summary>
        /// 比较括号为空
        /// 返回0 oper1= oper2
        ///       1 oper1 > oper2
        ///      -1 oper1 < oper2
        /// </summary>
        /// <param name="oper1"></param>
        /// <param name="oper2"></param>
        /// <returns></returns>
        public static int Compare(char oper1, char oper2)
        {
            var pripority1 = GetPripority(oper1);
            var pripority2 = GetPripority(oper2);
            int result = 0;
            // Example: Compare('+', '*') compares rank -1 with rank 1 and returns -1; Compare('*',
            // '*') returns 0.
            if (pripority1 > pripority2)
                result = 1;
            else if (pripority1 < pripority2)
                result = -1;
            return result;
        }

        /// <summary>
        /// 获得优先级别，数字越大，优先级别越高
        /// </summary>
        /// <returns></returns>
        private static int GetPripority(char oper1)
        {
            if (IsChar(oper1))
            {
                throw new Exception("括号不能参与比较");
            }
            // Any character other than '*' or '+' that is not a bracket keeps the default rank 1,
            // the same as '*'.
            int operPripority1 = 1;
            switch (oper1)
            {
                case Multply:
                    operPripority1 = 1;
                    break;
                case Plug:
                    operPripority1 = -1;
                    break;
            }
            return operPripority1;
        }

        /// <summary>
        /// 是左括号
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool IsLeftChar(char c)
        {
            return c == LChar;
        }

        /// <summary>
        /// 是右括号
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool IsRightChar(char c)
        {
            return c == RChar;
        }

        /// <summary>
        /// 是括号
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool IsChar(char c)
        {
            return c == RChar || c == LChar;
        }

        /// <summary>
        /// 是操作符
        /// </summary>
        public static bool IsOperator(char opr)
        {
            // Only these four characters count; the parser treats every other non-space character
            // as an operand, including letters, digits, '-' and '/'.
            bool retValue = false;
            switch (opr)
            {
                case LChar:
                case RChar:
                case Multply:
                case Plug:
                    retValue = true;
                    break;
            }
            return retValue;
        }
    }
}
